/*
 * Keeps the shared collection of cached assets, finds or creates the asset behind each
 * registration, and runs their periodic status checks. Register resolves a URL through
 * GetAssetHolder. That method tries a dictionary keyed by URL and demeanor first, then falls back
 * to linear searches of the list. Register then hands out a ticket from the found or newly added
 * asset. ProcessUpdate checks every asset, drops those that report Remove from both the list and
 * the dictionary, and re-sorts so that DetermineWaitTime can read the first entry. Public members
 * other than Dispose take _ListLock around their list access, and AssetManager hears of adds,
 * resets and forced updates through AssetChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENRORIX.Contracts;

namespace RENRORIX.RENRORIXDownload.Assets
{
    public class CachedAssetLists : IDisposable
    {
        /// <summary>
        /// Kept in the order set by SortAssets at the end of each ProcessUpdate, so index 0 is the
        /// entry DetermineWaitTime reads.
        /// </summary>
        public List<CachedAsset> _Assets;

        /// <summary>
        /// Guards _Assets and _FastAssetLookup. Register and ProcessUpdate call Add and SortAssets
        /// while already holding it, which works because a C# lock is re-entrant on the same
        /// thread.
        /// </summary>
        private readonly object _ListLock = new object();

        /// <summary>
        /// Maps a key built by CacheMapHandler.CreateFastLookupKey from a URL and a demeanor to its
        /// asset. One asset can end up under several keys, because GetAssetHolder adds each key
        /// that found it on a slow search; that is why removal scans by value.
        /// </summary>
        private readonly Dictionary<string, CachedAsset> _FastAssetLookup = new Dictionary<string, CachedAsset>();

        public CachedAssetLists()
        {
            _Assets = new List<CachedAsset>();
        }

        /// <summary>
        /// Calls DeploymentReset on every asset so each demeanor clears RegisteredThisDeployment,
        /// then signals the manager once. An empty list signals nothing, and a null manager is
        /// skipped.
        /// </summary>
        public void ResetAssetsFirstDownloadSinceNewDeployment()
        {
            lock (_ListLock)
            {
                if (_Assets != null && _Assets.Any())
                {
                    foreach (var asset in _Assets)
                    {
                        asset.DeploymentReset();
                    }

                    var manager = AssetManager.GetInstance();
                    manager?.AssetChanged();
                }
            }
        }

        /// <summary>
        /// Copies the list under the lock and calls FlushCache on the copy outside it. The
        /// demeanors' SignalCleanup or SignalReevaluation calls therefore run without _ListLock
        /// held, and the list may change meanwhile without disturbing the loop.
        /// </summary>
        public void FlushCachedAssets()
        {
            CachedAsset[] assets;
            lock (_ListLock)
            {
                assets = _Assets.ToArray();
            }

            foreach (var asset in assets)
            {
                asset.FlushCache();
            }
        }

        /// <summary>
        /// Takes _ListLock before CachedAsset.ActiveStateLock. Other code that takes both must keep
        /// this order, or two threads can end up waiting on each other. The order itself comes from
        /// CachedAsset's own comparison.
        /// </summary>
        public void SortAssets()
        {
            lock (_ListLock)
            {
                lock (CachedAsset.ActiveStateLock)
                {
                    _Assets.Sort();
                }
            }
        }

        /// <summary>
        /// Returns the next action time of the asset sorted first; -1 marks an empty list.
        /// </summary>
        public int DetermineWaitTime()
        {
            int waitTime = -1;
            lock (_ListLock)
            {
                if (_Assets.Count > 0)
                {
                    waitTime = _Assets[0].GetNextActionTime();
                }
            }

            return waitTime;
        }
        
        /// <summary>
        /// Forces a fresh update of the asset a ticket points to. The ticket holds that asset only
        /// through a weak reference, so a collected or never-set target produces a warning instead
        /// of an update. A ticket that is not an AssetTicket returns before the lock is taken.
        /// </summary>
        public void UpdateAssetCommanded(IAssetTicket ticket)
        {
            var assetTicket = ticket as AssetTicket;
            if (assetTicket == null)
            {
                return; 
            }


            lock (_ListLock)
            {
                CachedAsset cachedAsset = null;
                assetTicket.CacheAssetWeakRef?.TryGetTarget(out cachedAsset);
                if (cachedAsset != null)
                {
                    cachedAsset.ForceNewUpdate();
                    AssetManager.GetInstance().AssetChanged();
                }
                else
                {
                    Logging.Logger.Warn(
                        $"No matching asset for ticket: {ticket.OriginalUrl} /n. update processing them all, maybe its there somewhere");
                }
            }
        }

        /// <summary>
        /// Changes the active state under the list lock, so it cannot interleave with a sort or a
        /// status pass over the list.
        /// </summary>
        public void NotifyAssetDone(CachedAsset asset)
        {
            lock (_ListLock)
            {
                asset.SetActiveStateToWait();
            }
        }

        /// <summary>
        /// Reads the interval from the ticket itself, not from the list. Any ticket that is not an
        /// AssetTicket, null included, gives -1.
        /// </summary>
        public int GetUpdateIntervalOfTicket(IAssetTicket ticket)
        {
            int updateTime = -1;
            lock (_ListLock)
            {
                var assetTicket = ticket as AssetTicket;
                if (assetTicket != null)
                {
                    updateTime = assetTicket.GetUpdateInterval();
                }
            }

            return updateTime;
        }

        /// <summary>
        /// Clears the lookup first, then disposes and empties the list, without taking _ListLock.
        /// </summary>
        public void Dispose()
        {
            _FastAssetLookup.Clear();

            if (_Assets != null && _Assets.Any())
            {
                foreach (var asset in _Assets)
                {
                    asset.Dispose();
                }

                _Assets.Clear();
            }
        }

        /// <summary>
        /// Null assets are ignored. The asset enters both the list and the lookup within one hold
        /// of the lock, so readers that take the lock see it in both or in neither.
        /// </summary>
        public void Add(CachedAsset ca)
        {
            if (ca == null)
            {
                return;
            }

            lock (_ListLock)
            {
                _Assets.Add(ca);

                // Add it to the thing we use to find assets directly
                var key = CacheMapHandler.CreateFastLookupKey(ca.OriginalUrl, ca._Demeanor );
                AddAssetToFastLookp(key, ca );
            }
        }

        /// <summary>
        /// Stores the key on the asset as SaveKey before inserting it. If the key is already
        /// present, Dictionary.Add throws, the exception is swallowed and the earlier entry stays
        /// in place.
        /// </summary>
        private void AddAssetToFastLookp(string key, CachedAsset asset )
        {
            if (asset == null)
            {
                return;
            }

            try
            {
                asset.SaveKey = key;
                _FastAssetLookup.Add( key, asset );
            }
            catch ( Exception  )
            {
            }

        }

        /// <summary>
        /// Removes every key that maps to this asset. The matches are copied to an array first,
        /// because removing from a Dictionary while enumerating it throws.
        /// </summary>
        private void RemoveAssetFromFastLookp(CachedAsset asset)
        {
            if (asset == null)
            {
                return;
            }

            try
            {
                var itemsWithAsset =
                    _FastAssetLookup.Where((KeyValuePair<string, CachedAsset> a) => a.Value == asset);
                var itemList = itemsWithAsset as KeyValuePair<string, CachedAsset>[] ?? itemsWithAsset.ToArray();
                if (itemList.Any())
                {
                    foreach (var item in itemList)
                    {
                        _FastAssetLookup.Remove(item.Key);
                    }
                }
            }
            catch (Exception)
            {
                
            }

        }


        public void Register(IMCPSystemEventNotify sysNotify, IAssetUrl url, out IAssetTicket ticket)
        {
            var urlAsset = url as AssetUrl;
            ticket = null;

            var path = urlAsset?.PathServer;
            if (string.IsNullOrEmpty(path) || path.StartsWith("content://"))
            {
                return;
            }

            lock (_ListLock)
            {
                bool foundCachedAsset = false; 
                // The lookup runs inside the lock, so two registrations of the same URL through
                // this method cannot both miss and create two assets.
                var foundAsset = GetAssetHolder(urlAsset);
                if (foundAsset != null)
                {
                    bool stateChanged;
                    // stateChanged is reported by the asset, and the manager is signalled only
                    // when it is true.
                    ticket = foundAsset.GetTicket(urlAsset, out stateChanged);
                    if (stateChanged) {
                        AssetManager.GetInstance().AssetChanged();
                    }
                    foundCachedAsset = true; 
                }

                if (!foundCachedAsset)
                {
                    bool createNewCachedAsset = false;
                    var repairedAssetUrl = new AssetUrl(url);
                    Uri pathUri;
                    if (Uri.TryCreate(repairedAssetUrl.PathTotal, UriKind.RelativeOrAbsolute, out pathUri))
                    {
                        try
                        {
                            // Relative paths and file URIs become plain unescaped paths; other
                            // absolute URIs take their canonical AbsoluteUri form. For example,
                            // the relative path img/a%20b.png becomes img/a b.png.
                            if (pathUri.IsAbsoluteUri == false ||
                                ( pathUri.IsFile  && Uri.UriSchemeFile.Equals(pathUri.Scheme, StringComparison.Ordinal)  ) )
                            {
                                repairedAssetUrl.PathTotal = Uri.UnescapeDataString( pathUri.IsAbsoluteUri ? pathUri.AbsolutePath : pathUri.OriginalString );
                            }
                            else
                            {
                                repairedAssetUrl.PathTotal = pathUri.AbsoluteUri;

                            }
                        }
                        catch (Exception )
                        {
                            // Not a valid URL probably. 
                            Logging.Logger.ErrorFormat(
                                "CachedAssetLists Register() - Asset could not be made into a uri: {0}, name:{1}",
                                url.GetPathDisplayString(), url.Name);

                        }

                    }

                    // If repair throws, PathTotal keeps its constructed value. An empty PathServer
                    // then ends registration with no ticket and only a debug log.
                    if (string.IsNullOrEmpty(repairedAssetUrl.PathServer))
                    {
                        Logging.Logger.DebugFormat("CachedAssetLists Register() - Asset has no path. name: {0}", repairedAssetUrl.Name );
                        ticket = null;
                    }
                    else
                    {
                        createNewCachedAsset = true; 
                    }


                    if (createNewCachedAsset)
                    {
                        // Add re-enters the _ListLock already held here, so the new asset is in
                        // both the list and the lookup before its first ticket is handed out.
                        var newCachedAsset = new CachedAsset(repairedAssetUrl, sysNotify);
                        Add(newCachedAsset);

                        ticket = newCachedAsset.GetNewTicket();
                        AssetManager.GetInstance()
                            .AssetChanged();
                    }
                }
            }


        }

        /// <summary>
        /// Tries the fast path first, using a key that pairs the URL with the demeanor
        /// DemeanorFactory would choose for it, built with no asset. On a miss it searches the list
        /// by GET or POST rules and stores any hit under this key. An empty list, a null URL, an
        /// empty PathTotal or a caught exception all give null.
        /// </summary>
        protected CachedAsset GetAssetHolder(AssetUrl urlAsset)
        {
            CachedAsset holder = null;
            if (_Assets.Count > 0 && urlAsset != null)
            {
                try
                {
                    if (string.IsNullOrEmpty(urlAsset.PathTotal) == false)
                    {
                        // Only the demeanor's class name is used later, so the same URL with a
                        // different behaviour resolves to a different asset.
                        IAssetDemeanor empty = DemeanorFactory.Create(null, urlAsset);
                        var key = CacheMapHandler.CreateFastLookupKey(urlAsset, empty);
                        if (!_FastAssetLookup.TryGetValue( key, out holder ))
                        {
                            if (urlAsset.Method == ContentManager.DataModel.DynamicUrl.RequestMethod.GET)
                            {
                                holder = GetAssetHolderByGet(urlAsset, empty.GetType().Name);

                            }
                            else
                            {
                                holder = GetAssetHolderByPost(urlAsset, empty.GetType().Name);

                            }
                            if (holder != null)
                            {
                                AddAssetToFastLookp(key, holder);
                            }

                        }

                    }
                }
                catch (Exception e)
                {
                    Logging.Logger.Info("Exception looking for asset in asset collection by dynamic url.", e);
                }
            }
            return holder;
        }

        /// <summary>
        /// Tries ever looser forms of PathTotal against assets of the same demeanor class, ignoring
        /// case. The order is the raw string, then the canonical absolute URI, then the unescaped
        /// path of a relative or file URI, then the whole string unescaped. The first match wins,
        /// and an exception gives null.
        /// </summary>
        private CachedAsset GetAssetHolderByGet(AssetUrl urlAsset, string demeanor)
        {
            CachedAsset holder = null;
            var queryString = urlAsset?.PathTotal;
            if (_Assets.Count > 0 && !(string.IsNullOrEmpty(queryString) ))
            {
                try
                {
                    var possibleHolders = _Assets.FindAll(a => a._Demeanor.GetType().Name == demeanor );
                    if (!possibleHolders.Any() )
                    {
                        return null;
                    }

                    holder = possibleHolders.Find((CachedAsset a) => queryString.Equals(a.OriginalUrl.PathTotal, StringComparison.OrdinalIgnoreCase));

                    Uri queryUri;

                    if (holder == null && Uri.TryCreate(queryString, UriKind.Absolute, out queryUri))
                    {
                        String queryString2 = queryUri.AbsoluteUri;
                        if (!string.IsNullOrEmpty(queryString2))
                        {
                            holder = possibleHolders.Find((a) => queryString2.Equals(a.OriginalUrl.PathTotal, StringComparison.OrdinalIgnoreCase));
                        }
                    }

                    if (holder == null && Uri.TryCreate(queryString, UriKind.RelativeOrAbsolute, out queryUri) )
                    {
                        try
                        {
                            if (queryUri.IsAbsoluteUri == false ||
                                (queryUri.IsFile && Uri.UriSchemeFile.Equals(queryUri.Scheme, StringComparison.Ordinal)))
                            {
                                String queryString2 = Uri.UnescapeDataString(queryUri.AbsolutePath);
                                holder = possibleHolders.Find((a) => queryString2.Equals(a.OriginalUrl.PathTotal, StringComparison.OrdinalIgnoreCase));
                            }
                        }
                        catch (Exception ) // invalid uris can be created, so their parts may throw
                        {
                            
                        }
              
                    }

                    // As a last resort the whole string is unescaped, so a stored a b matches a
                    // query of a%20b.
                    if (holder == null)
                    {
                        String queryString2 = Uri.UnescapeDataString(queryString);
                        if (!string.IsNullOrEmpty(queryString2))
                        {
                            holder = possibleHolders.Find((a) => queryString2.Equals(a.OriginalUrl.PathTotal, StringComparison.OrdinalIgnoreCase));
                        }
                    }
                }
                catch (Exception e)
                {
                    Logging.Logger.Warn("Exception looking for asset in asset collection.", e);
                    holder = null;
                }
            }
            return holder;
        }

        /// <summary>
        /// POST assets match on the full DynamicUrlString together with the demeanor class name,
        /// not on PathTotal.
        /// </summary>
        private CachedAsset GetAssetHolderByPost(AssetUrl urlAsset, string demeanor)
        {
            CachedAsset holder = null;
            var urlString = urlAsset.DynamicUrlString;
            if (_Assets.Count > 0 && !(string.IsNullOrEmpty(urlString)))
            {
                try
                {
                    holder = _Assets.Find( (CachedAsset a) => 
                        ( urlAsset.DynamicUrlString.Equals(a.OriginalUrl.DynamicUrlString, StringComparison.OrdinalIgnoreCase) && a._Demeanor.GetType().Name == demeanor) );
                }
                catch (Exception e)
                {
                    Logging.Logger.Warn("Exception looking for asset in asset collection.", e);
                    holder = null;
                }
            }
            return holder;
        }

        /// <summary>
        /// The same tick variable is passed by reference to every CheckStatus call in one pass. The
        /// out list stays null when no asset reports Remove.
        /// </summary>
        public void ProcessUpdate( out List<CachedAsset> removeCachedAssets)
        {
            var tick = DateTime.UtcNow;
            removeCachedAssets = null;
            lock (_ListLock)
            {
                {
                    foreach (var a in _Assets)
                    {
                        var status = a.CheckStatus(ref tick);
                        if (status != CachedAsset.Status.Nothing)
                        {
                            if (status == CachedAsset.Status.Remove)
                            {
                                if (removeCachedAssets == null)
                                {
                                    removeCachedAssets = new List<CachedAsset>();
                                }

                                removeCachedAssets.Add(a);
                            }
                        }
                    }

                    // Removal waits until after the loop because changing a List during foreach
                    // throws. Each removed asset is also dropped from the lookup under every key
                    // it had.
                    if (removeCachedAssets != null)
                    {
                        foreach (var asset in removeCachedAssets)
                        {
                            _Assets.Remove(asset);

                            RemoveAssetFromFastLookp(asset);
                        }
                    }

                    // Re-sorting after removals keeps index 0 current for DetermineWaitTime;
                    // SortAssets takes _ListLock again re-entrantly.
                    SortAssets();
                }
            }
        }

    }
}
