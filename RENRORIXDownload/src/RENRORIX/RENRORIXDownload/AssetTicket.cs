/*
 * Ties a download ticket to its cached asset through a weak reference, so a ticket never keeps the
 * asset alive. Reset notifications, observer counting and the update interval are forwarded to the
 * asset only while it still exists. Disposal releases the ticket's storage reference before
 * telling the asset that a ticket is going away.
 */
using RENRORIX.Contracts;
using System;
using RENRORIX.RENRORIXDownload.Assets;
using System.Net.Http;


namespace RENRORIX.RENRORIXDownload
{
    /// <summary>
    /// Asset Download Ticket
    /// </summary>
    public class AssetTicket : BaseAssetTicket
    {
        /// <summary>
        /// Weak, so TryGetTarget fails once the asset is collected; every use here checks for that.
        /// </summary>
        public WeakReference<CachedAsset> CacheAssetWeakRef;


        /// <summary>
        /// Notify date for Content Stale - ProfileCache
        /// </summary>
        public bool NotifyOnResetContent { get; set; }


        /// <summary>
        /// Constructor for Tickets
        /// </summary>
        public AssetTicket(AssetStorage storage, IMCPSystemEvent assetUpdateEvent, string originalurl, bool releaseOnDestroy)
            : base(storage, assetUpdateEvent, originalurl, releaseOnDestroy)
        {
        }

        public override void ItemReset()
        {
            CachedAsset cachedAsset;
            // Forwarded only when the ticket opted in through NotifyOnResetContent.
            if (NotifyOnResetContent && CacheAssetWeakRef != null && CacheAssetWeakRef.TryGetTarget(out cachedAsset))
            {
                cachedAsset.ItemReset();
            }
        }

        public override void Dispose()
        {
            if (_IsObserverOnly)
            {
                ChangeObserver(false);
                _IsObserverOnly = false;
            }

            CachedAsset cachedAsset = null;
            // The asset is fetched before anything is cleared, and this local keeps it reachable
            // until TicketReleasing runs after the storage reference is released.
            CacheAssetWeakRef?.TryGetTarget(out cachedAsset);

            if (_Storage != null)
            {
                _Storage.Release();
                _Storage = null;
            }

            cachedAsset?.TicketReleasing();

            CacheAssetWeakRef = null;
        }

        protected override void ChangeObserver(bool addReference)
        {
            CachedAsset cachedAsset;
            if (CacheAssetWeakRef != null && CacheAssetWeakRef.TryGetTarget(out cachedAsset))
            {
                if (addReference)
                {
                    cachedAsset.AddObserverReference();
                }
                else
                {
                    cachedAsset.RemoveObserverReference();
                }
            }
            // The base class is updated even when the asset is gone.
            base.ChangeObserver(addReference);
        }

        public int GetUpdateInterval()
        {
            // -1 means the asset is no longer available.
            int saveInt = -1;
            CachedAsset cachedAsset;
            if (CacheAssetWeakRef != null && CacheAssetWeakRef.TryGetTarget(out cachedAsset))
            { 
                saveInt = cachedAsset.OriginalUrl.UpdateInterval;
            }

            return saveInt;
        }
    }
}
