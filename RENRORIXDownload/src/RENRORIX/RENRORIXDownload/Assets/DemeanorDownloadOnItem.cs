/*
 * Gives an uncached asset a per-item download behaviour. A ticket request sets it to download
 * again and asks the asset to reevaluate, throttled by the asset's MinimumUpdateInterval in
 * milliseconds. A finished download clears the flag, and the last reference going away stops
 * further downloads and allows cleanup. StoreInCacheMap defaults to false, and
 * ReleaseOnItemDestroy is true.
 */
using System;
using ContentManager.DataModel;

namespace RENRORIX.RENRORIXDownload.Assets
{
    public class DemeanorDownloadOnItem : IAssetDemeanor
    {
        private readonly TimeSpan _UpdateDelayInterval;
        protected CachedAsset _Asset;
        private DateTime _NextAllowedUpdateTime = DateTime.UtcNow;
        protected bool _DownloadAgain = true;

        public DemeanorDownloadOnItem(CachedAsset asset)
        {
            if (asset != null)
            {
                // A null asset leaves the interval at zero. With 5000 ms, ticket requests in the
                // first five seconds set _DownloadAgain but signal nothing until that window
                // passes.
                _UpdateDelayInterval = new TimeSpan(0, 0, 0, 0, asset.MinimumUpdateInterval);
                _NextAllowedUpdateTime = DateTime.UtcNow + _UpdateDelayInterval;
            }

            _Asset = asset;
        }

        public bool StoreInCacheMap { get; protected set; }

        public bool NotifyOnResetContent => true;

        public void ReferenceDecrement()
        {
            if (_Asset?._TicketAssetStorage.ReferenceCount == 0)
            {
                EligibleForCleanup = true;
                _DownloadAgain = false; 
            }
        }

        public bool RegisteredThisDeployment { get; protected set; }

        public void RequestedTicket()
        {
            _DownloadAgain = true;
            RegisteredThisDeployment = true;
            EligibleForCleanup = false;

            // POST requests skip the throttle and signal on every ticket request.
            if (DateTime.UtcNow > _NextAllowedUpdateTime || _Asset?.OriginalUrl.Method == DynamicUrl.RequestMethod.POST )
            {
                _NextAllowedUpdateTime = DateTime.UtcNow + _UpdateDelayInterval;
                _Asset?.SignalReevaluation(false);
            }
        }

        public void AssetWasDownloaded()
        {
            _DownloadAgain = false;
        }

        public bool UpdateRequired()
        {
            return _DownloadAgain;
        }

        public bool EligibleForCleanup { get; protected set; }

        public bool ReleaseOnItemDestroy => true;

        public void FlushCache()
        {

            if (_Asset?._TicketAssetStorage.ReferenceCount == 0)
            {
                _DownloadAgain = false;
                EligibleForCleanup = true;
                _Asset?.SignalCleanup();
                return;
            }

            if (_DownloadAgain == false)
            {
                _DownloadAgain = true;
                _Asset?.SignalReevaluation(StoreInCacheMap );
            }
        }

        public void ForceUpdate()
        {
            if (EligibleForCleanup == false)
            {
                _DownloadAgain = true;
                _Asset?.SignalReevaluation(StoreInCacheMap);
            }
        }

        public void AddObserverReference() { }

        public void RemoveObserverReference() { }

        public void DeploymentReset()
        {
            RegisteredThisDeployment = false;
        }

        /// <summary>
        /// An item reset re-downloads unless the asset is already eligible for cleanup.
        /// </summary>
        public void ItemReset()
        {
            ForceUpdate();
        }
    }
}
