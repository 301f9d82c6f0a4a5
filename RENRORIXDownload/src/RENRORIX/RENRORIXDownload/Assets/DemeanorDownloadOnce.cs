/*
 * Makes an asset download once and stay cached. After AssetWasDownloaded, UpdateRequired stays
 * false until FlushCache or ForceUpdate marks the download invalid again. Cleanup eligibility
 * follows references only for assets that have not downloaded yet.
 */
using ContentManager.DataModel;
using RENRORIX.Contracts;

namespace RENRORIX.RENRORIXDownload.Assets
{
    public class DemeanorDownloadOnce : IAssetDemeanor
    {
        protected CachedAsset _Asset;

        protected bool _ValidDownload;

        public bool StoreInCacheMap { get; protected set; } = true;

        public DemeanorDownloadOnce(CachedAsset asset)
        {
            _Asset = asset;
        }

        public bool NotifyOnResetContent => false;

        public void ReferenceDecrement()
        {
            // Losing its last reference does not make a downloaded asset eligible for cleanup;
            // only FlushCache with zero references does that.
            if (_ValidDownload == false && _Asset._TicketAssetStorage.ReferenceCount == 0)
            {
                EligibleForCleanup = true;
            }
        }

        public bool RegisteredThisDeployment { get; protected set; }

        public void RequestedTicket()
        {
            EligibleForCleanup = false;
            RegisteredThisDeployment = true;
        }

        public void AssetWasDownloaded()
        {
            _ValidDownload = true;
        }

        public bool UpdateRequired()
        {
            if (_ValidDownload)
            {
                return false;
            }

            // An asset marked for cleanup is not fetched, even if it never downloaded.
            if (EligibleForCleanup)
            {
                return false;
            }

            return true;
        }

        public bool EligibleForCleanup { get; protected set; }

        public bool ReleaseOnItemDestroy => false;

        public void FlushCache()
        {
            if (_Asset._TicketAssetStorage.ReferenceCount == 0)
            {
                EligibleForCleanup = true; 
                _Asset.SignalCleanup();
                return;
            }


            _ValidDownload = false;
            _Asset.SignalReevaluation(StoreInCacheMap );
        }

        /// <summary>
        /// Ignored while eligible for cleanup, until a new ticket request clears that state.
        /// </summary>
        public void ForceUpdate()
        {
            if (EligibleForCleanup == false)
            {
                _ValidDownload = false;
                _Asset.SignalReevaluation(StoreInCacheMap);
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
