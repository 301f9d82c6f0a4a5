/*
 * Gives an asset a behaviour that is always due for an update, since UpdateRequired returns true
 * on every call. It starts eligible for cleanup. A ticket request clears that and marks the asset
 * registered this deployment, and the last reference dropping makes it eligible again. FlushCache
 * either signals cleanup when no references remain, or marks the download invalid and asks the
 * asset to reevaluate while keeping it in the cache map.
 */
namespace RENRORIX.RENRORIXDownload.Assets
{
    public class DemeanorContinueUpdate : IAssetDemeanor
    {
        protected CachedAsset _Asset;

        protected bool _ValidDownload;

        public bool StoreInCacheMap { get; protected set; } = true;

        public bool EligibleForCleanup { get; protected set; } = true;

        public DemeanorContinueUpdate(CachedAsset asset)
        {
            _Asset = asset;
        }

        public bool NotifyOnResetContent => false;

        public void ReferenceDecrement()
        {
            if (_Asset._TicketAssetStorage.ReferenceCount == 0)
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
            return true;
        }

        public bool ReleaseOnItemDestroy => false;

        public void FlushCache()
        {
            // With zero references the asset is cleaned up rather than fetched again.
            if (_Asset._TicketAssetStorage.ReferenceCount == 0)
            {
                EligibleForCleanup = true;
                _Asset.SignalCleanup();
                return;
            }



            _ValidDownload = false;
            _Asset.SignalReevaluation(StoreInCacheMap );
        }

        public void ForceUpdate()
        {
            _ValidDownload = false;
            _Asset.SignalReevaluation(StoreInCacheMap);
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
