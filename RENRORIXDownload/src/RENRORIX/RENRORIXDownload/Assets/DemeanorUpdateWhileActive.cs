/*
 * Gives an uncached asset a behaviour of updating for as long as it is referenced.
 * AssetWasDownloaded leaves _DownloadAgain alone, so once a ticket request sets it, UpdateRequired
 * stays true until the last reference goes or FlushCache finds no references. Ticket requests
 * signal reevaluation at most once per MinimumUpdateInterval milliseconds unless the URL is POST.
 * StoreInCacheMap defaults to false, and ReleaseOnItemDestroy is true.
 */
using System;
using ContentManager.DataModel;

namespace RENRORIX.RENRORIXDownload.Assets
{
    public class DemeanorUpdateWhileActive : IAssetDemeanor
    {
        private readonly TimeSpan _UpdateDelayInterval;
        protected CachedAsset _Asset;
        private DateTime _NextAllowedUpdateTime = DateTime.UtcNow;
        protected bool _DownloadAgain;

        public DemeanorUpdateWhileActive(CachedAsset asset)
        {
            if (asset != null)
            {
                _UpdateDelayInterval = new TimeSpan(0, 0, 0, 0, asset.MinimumUpdateInterval);
                _NextAllowedUpdateTime = DateTime.UtcNow + _UpdateDelayInterval;
            }

            _Asset = asset;
        }

        public bool StoreInCacheMap { get; protected set; }

        public bool NotifyOnResetContent => false;

        public void ReferenceDecrement()
        {
            if (_Asset?._TicketAssetStorage.ReferenceCount == 0)
            {
                // The last reference ending stops updates and allows cleanup at the same time.
                _DownloadAgain = false;
                EligibleForCleanup = true;
            }
        }

        public bool RegisteredThisDeployment { get; protected set; }

        public void RequestedTicket()
        {
            _DownloadAgain = true;
            RegisteredThisDeployment = true;
            EligibleForCleanup = false;

            if (DateTime.UtcNow > _NextAllowedUpdateTime || _Asset?.OriginalUrl.Method == DynamicUrl.RequestMethod.POST )
            {
                _NextAllowedUpdateTime = DateTime.UtcNow + _UpdateDelayInterval;
                _Asset?.SignalReevaluation(false);
            }
        }

        /// <summary>
        /// Does nothing, which is what keeps UpdateRequired true after each download.
        /// </summary>
        public void AssetWasDownloaded()
        {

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
            // Ignored while eligible for cleanup, until a new ticket request clears that state.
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

        public void ItemReset()
        {
            return;
        }
    }
}
