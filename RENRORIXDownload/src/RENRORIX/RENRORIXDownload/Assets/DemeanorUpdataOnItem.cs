/*
 * Decides which demeanor a URL gets and holds the per-item updating demeanor. Create builds a
 * demeanor object from IAssetUrl flags. GetType maps the equivalent DynamicUrl inputs to a
 * DemeanorType, choosing Startup variants when variables is false. Both test native first, then
 * resource, then CopySource, then UseLocation, then the default download rules. In those last
 * rules, CacheData and UpdateInterval choose between update-on-item, continuous update,
 * download-on-item and update-while-active.
 */
using System;
using ContentManager.DataModel;
using RENRORIX.Contracts;

namespace RENRORIX.RENRORIXDownload.Assets
{
    public class DemeanorFactory
    {
        /// <summary>
        /// EngineDownload returns true for exactly the three Startup values; GetType only produces
        /// them when variables is false.
        /// </summary>
        public enum DemeanorType
        {
            DownloadOnceStartup,
            DownloadOnce,
            DownloadOnItem,
            UpdateOnItemStartup,
            UpdateOnItem,
            ContinueUpdateStartup,
            ContinueUpdate,
            Native,
            UpdateWhileRun,
            Indeterminate,
        };

        /// <summary>
        /// For URLs that reach the UseLocation or default helpers, the table is as follows.
        /// CacheData true with UpdateInterval 0 gives DemeanorUpdateOnItem, and with a nonzero
        /// interval gives DemeanorContinueUpdate. CacheData false with 0 gives
        /// DemeanorDownloadOnItem, and with a nonzero interval gives DemeanorUpdateWhileActive. The
        /// final ?? acts only if a helper returns null.
        /// </summary>
        public static IAssetDemeanor Create(CachedAsset cachedAsset, IAssetUrl url)
        {
            IAssetDemeanor retVal = null; 
            // The native test comes first, so a native resource URL still gets DemeanorNative.
            if (url.IsNativeUrl)
            {
                retVal = new DemeanorNative(cachedAsset);
            }
            else if (url.IsResource )
            {
                retVal = CreateResourceDemeanor(cachedAsset, url);
            }
            else if (url.BehaviorInt == (int) DeploymentBehavior.CopySource )
            {
                retVal = CreateCopySourceDemeanor(cachedAsset, url);
            }
            else if( url.BehaviorInt == (int) DeploymentBehavior.UseLocation )
            {
                retVal = CreateUseLocationDemeanor(cachedAsset, url);
            }
            else
            {
                retVal = CreateDownloadDemeanor(cachedAsset, url);
            }

            return retVal ?? new DemeanorDownloadOnce(cachedAsset);
        }

        /// <summary>
        /// Resources ignore UpdateInterval: cached ones download once, uncached ones download per
        /// item.
        /// </summary>
        private static IAssetDemeanor CreateResourceDemeanor(CachedAsset cachedAsset, IAssetUrl url)
        {
            IAssetDemeanor retVal;
            if (url.CacheData)
            {
                retVal = new DemeanorDownloadOnce(cachedAsset);
            }
            else
            {
                retVal = new DemeanorDownloadOnItem(cachedAsset);
            }

            return retVal;
        }

        /// <summary>
        /// CopySource always downloads once, whatever CacheData or UpdateInterval say.
        /// </summary>
        private static IAssetDemeanor CreateCopySourceDemeanor(CachedAsset cachedAsset, IAssetUrl url)
        {
            IAssetDemeanor retVal;
            retVal = new DemeanorDownloadOnce(cachedAsset);

            return retVal;
        }

        /// <summary>
        /// Uses the same CacheData and UpdateInterval table as CreateDownloadDemeanor.
        /// </summary>
        private static IAssetDemeanor CreateUseLocationDemeanor(CachedAsset cachedAsset, IAssetUrl url)
        {
            IAssetDemeanor retVal;
            if (url.CacheData)
            {
                if (url.UpdateInterval == 0)
                {
                    retVal = new DemeanorUpdateOnItem(cachedAsset);
                }
                else
                {
                    retVal = new DemeanorContinueUpdate(cachedAsset);
                }
            }
            else if (url.UpdateInterval == 0)
            {
                retVal = new DemeanorDownloadOnItem(cachedAsset);
            }
            else
            {
                retVal = new DemeanorUpdateWhileActive(cachedAsset);
            }

            return retVal;
        }

        private static IAssetDemeanor CreateDownloadDemeanor(CachedAsset cachedAsset, IAssetUrl url)
        {
            IAssetDemeanor retVal;
            if (url.CacheData)
            {
                if (url.UpdateInterval == 0)
                {
                    retVal = new DemeanorUpdateOnItem(cachedAsset);
                }
                else
                {
                    retVal = new DemeanorContinueUpdate(cachedAsset);
                }
            }
            else if (url.UpdateInterval == 0)
            {
                retVal = new DemeanorDownloadOnItem(cachedAsset);
            }
            else
            {
                retVal = new DemeanorUpdateWhileActive(cachedAsset);
            }

            return retVal;
        }

        /// <summary>
        /// For example, a CopySource URL with variables false gives DownloadOnceStartup and so
        /// returns true. The same URL with variables true gives DownloadOnce and returns false.
        /// </summary>
        public static bool EngineDownload(DynamicUrl url, int updateInterval, RetrievalType native, bool addedResource, bool variables)
        {
            var behavoir = GetType(url, updateInterval, native, addedResource, variables);
            switch (behavoir)
            {
                case DemeanorType.DownloadOnceStartup:
                case DemeanorType.UpdateOnItemStartup:
                case DemeanorType.ContinueUpdateStartup: 
                        return true;
            }

            return false;
        }

        /// <summary>
        /// Native applies when it is forced, or when native is only preferred and
        /// AssetUrl.IsUrlNative agrees. Uncached URLs never get a Startup value.
        /// </summary>
        public static DemeanorType GetType(DynamicUrl url, int updateInterval, RetrievalType native, bool addedResource, bool variables)
        {
            DemeanorType retVal;
            if (native == RetrievalType.FORCE_NATIVE || (native == RetrievalType.NATIVE_WHERE_POSSIBLE && AssetUrl.IsUrlNative(url)))
            {
                retVal = DemeanorType.Native;
            }
            else if (addedResource)
            {
                retVal = CreateResourceType(url.CacheData, variables);
            }
            else if (url.DeploymentBehavior == DeploymentBehavior.CopySource)
            {
                retVal =  variables ? DemeanorType.DownloadOnce : DemeanorType.DownloadOnceStartup;
            }
            else if (url.DeploymentBehavior == DeploymentBehavior.UseLocation)
            {
                retVal = CreateUseLocationType(url.CacheData, variables, updateInterval);
            }
            else
            {
                retVal = CreateDownloadDemeanor(url.CacheData, variables, updateInterval);
            }

            return retVal;
        }

        /// <summary>
        /// Uncached resources give DownloadOnItem whether or not variables is set.
        /// </summary>
        private static DemeanorType CreateResourceType(bool cache, bool variables)
        {
            DemeanorType retVal;
            if (cache)
            {
                retVal = variables ? DemeanorType.DownloadOnce  :  DemeanorType.DownloadOnceStartup;
            }
            else
            {
                retVal = DemeanorType.DownloadOnItem;
            }

            return retVal;
        }

        /// <summary>
        /// Example: cache true, interval 0 and variables false give UpdateOnItemStartup; cache
        /// false with interval 30 gives UpdateWhileRun whatever variables is.
        /// </summary>
        private static DemeanorType CreateUseLocationType(bool cache, bool variables, int updateInterval)
        {
            DemeanorType retVal;
            if (cache)
            {
                if (updateInterval == 0)
                {
                    retVal = variables ? DemeanorType.UpdateOnItem  : DemeanorType.UpdateOnItemStartup;
                }
                else
                {
                    retVal = variables ? DemeanorType.ContinueUpdate : DemeanorType.ContinueUpdateStartup;
                }
            }
            else if (updateInterval == 0)
            {
                retVal = DemeanorType.DownloadOnItem;
            }
            else
            {
                retVal =  DemeanorType.UpdateWhileRun;
            }

            return retVal;
        }

        /// <summary>
        /// Same table as CreateUseLocationType; this overload returns an enum value, unlike the
        /// object-building helper of the same name.
        /// </summary>
        private static DemeanorType CreateDownloadDemeanor(bool cache, bool variables, int updateInterval)
        {
            DemeanorType retVal;
            if (cache)
            {
                if (updateInterval == 0)
                {
                    retVal = variables ? DemeanorType.UpdateOnItem : DemeanorType.UpdateOnItemStartup;
                }
                else
                {
                    retVal = variables ? DemeanorType.ContinueUpdate : DemeanorType.ContinueUpdateStartup;
                }
            }
            else if (updateInterval == 0)
            {
                retVal = DemeanorType.DownloadOnItem;
            }
            else
            {
                retVal = DemeanorType.UpdateWhileRun;
            }

            return retVal;
        }
    }

    /// <summary>
    /// Gives a cached asset a behaviour of being fetched again whenever an item asks for it. Each
    /// ticket request sets _DownloadAgain and signals reevaluation at most once per
    /// MinimumUpdateInterval milliseconds, except for POST URLs. AssetWasDownloaded clears the
    /// flag.
    /// </summary>
    public class DemeanorUpdateOnItem : IAssetDemeanor
    {
        private readonly TimeSpan _UpdateDelayInterval;
        protected CachedAsset _Asset;
        private DateTime _NextAllowedUpdateTime = DateTime.UtcNow;
        /// <summary>
        /// Starts false, so nothing downloads until the first ticket request.
        /// </summary>
        protected bool _DownloadAgain;

        public bool StoreInCacheMap { get; protected set; } = true;

        public DemeanorUpdateOnItem(CachedAsset asset)
        {
            if (asset != null)
            {
                _UpdateDelayInterval = new TimeSpan(0, 0, 0, 0, asset.MinimumUpdateInterval);
                _NextAllowedUpdateTime = DateTime.UtcNow + _UpdateDelayInterval;
            }

            _Asset = asset;
        }

        public bool NotifyOnResetContent => true;

        /// <summary>
        /// Losing the last reference stops further fetches but, unlike DemeanorDownloadOnItem, does
        /// not make the asset eligible for cleanup; only FlushCache does that.
        /// </summary>
        public void ReferenceDecrement()
        {
            if (_Asset?._TicketAssetStorage.ReferenceCount == 0)
            {
                _DownloadAgain = false;
            }
        }

        public bool RegisteredThisDeployment { get; protected set; }

        public void RequestedTicket()
        {
            _DownloadAgain = true;
            RegisteredThisDeployment = true;
            EligibleForCleanup = false;

            // Example with 2000 ms: a GET request 1 s after construction sets _DownloadAgain
            // without signalling. A request at 3 s signals and moves the window to 5 s.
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

        public bool ReleaseOnItemDestroy => false;

        public void FlushCache()
        {
            // With no references the asset is cleaned up instead of fetched again.
            if (_Asset?._TicketAssetStorage.ReferenceCount == 0)
            {
                _DownloadAgain = false;
                EligibleForCleanup = true;
                _Asset?.SignalCleanup();

                return;
            }


            // Signals only when no download is pending, so repeated flushes do not signal again.
            if (_DownloadAgain == false)
            {
                _DownloadAgain = true;
                _Asset?.SignalReevaluation(StoreInCacheMap);
            }
        }

        public void ForceUpdate()
        {
            if (EligibleForCleanup == false)
            {
                _DownloadAgain = true;
                // Passes false here, whereas FlushCache passes StoreInCacheMap, which is true.
                _Asset?.SignalReevaluation(false);
            }
        }

        public void AddObserverReference() { }

        public void RemoveObserverReference() { }

        public void DeploymentReset()
        {
            RegisteredThisDeployment = false;
        }

        /// <summary>
        /// An item reset forces a fresh fetch unless the asset is already eligible for cleanup.
        /// </summary>
        public void ItemReset()
        {
            ForceUpdate();
        }
    }
}
