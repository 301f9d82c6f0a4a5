/*
 * Loads typed game assets by name from several sources in turn and caches them with per-component
 * reference counts. Load takes a lock and answers from the cache when it can. Otherwise it tries
 * an XNB file on disc, then a decoded image file for texture types, then embedded resources, and
 * last the content manager in the service container. It reaches that manager through
 * LoadNoRecurse, so the chain ends there. Names found nowhere are cached as NOT_FOUND so repeat
 * requests stop early. CleanupResources, run before disc and image loads, disposes unreferenced
 * entries that have not been requested for a while, and the Unload methods dispose everything or
 * one name.
 */
#region Using

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace RENRORIX.Engine
{
    public class RENRORIXContentMgr : RENRORIX.Contracts.IMCPContentMgr
    {
        #region Classes Fileds & Accessors

        /// <summary>
        /// Seconds an entry with zero references must go unrequested before CleanupResources
        /// removes it; for example, a last request 200 s ago means removal, while 100 s ago means
        /// it is kept.
        /// </summary>
        protected const int STALE_DURATION_SECONDS = 180;
        /// <summary>
        /// Static, so the verbose setting read once from preferences applies to every instance; it
        /// gates most debug logging in the load paths.
        /// </summary>
        protected static bool _MCPCONTENT_MESSAGES_VERBOSE = false;
        /// <summary>
        /// Static and set on first construction, so the preference lookup runs once per process.
        /// </summary>
        protected static bool _DebugVerbosityRetrieved = false;
        private   log4net.ILog _Log;

        // May be null if ContentMgr used in different engine contexts!
        protected RENRORIXGameEngine _Engine;

        protected GraphicsDevice _GraphicsDevice;
        /// <summary>
        /// Serializes Load calls; LoadNoRecurse does not take it.
        /// </summary>
        protected object _LoaderLock = new object();
        /// <summary>
        /// Stays null unless a ResourceManager was passed to the constructor, and while null the
        /// embedded-resource step is skipped.
        /// </summary>
        protected RENRORIXResourceContentManager _ResourceContentManager;
        /// <summary>
        /// Root passed to each disc ContentManager, and prefixed in LoadTextureFromFile to names
        /// not found as given.
        /// </summary>
        protected string _RootDirectory = string.Empty;
        protected GameServiceContainer _ServiceContainer;

        /// <summary>
        /// Static: every instance passes this lifetime to new cache entries, so setting
        /// ContentLifeTimeMinutes on one manager changes it for all of them.
        /// </summary>
        private static int _ContentLifeTimeMinutes = 60;
        /// <summary>
        /// When false, nothing is stored in or served from the cache, NOT_FOUND markers included,
        /// so every Load searches the sources again.
        /// </summary>
        public bool PreserveAssets = true;
        /// <summary>
        /// Assets disposed by Unload and UnloadAsset alongside the cache entries.
        /// </summary>
        private List<IDisposable> disposable = new List<IDisposable>();

        /// <summary>
        /// Cache keyed by the asset name exactly as passed, using the default ordinal string
        /// comparer, so differently cased or rooted names get separate entries. It is concurrent,
        /// so CleanupResources can remove entries while enumerating.
        /// </summary>
        private ConcurrentDictionary<string, Common.Engine.LoadInformation> loaded = new ConcurrentDictionary<string, Common.Engine.LoadInformation>();

        public string RootDirectory
        {
            get { return _RootDirectory; }
            set
            {
                _RootDirectory = value;
            }
        }

        public int ContentLifeTimeMinutes { get { return _ContentLifeTimeMinutes; } set { _ContentLifeTimeMinutes = value; } }

        #endregion Classes Fileds & Accessors

        #region Classes Construction

        /// <summary>
        /// The engine is looked up in the given container and cast, so that container must hold a
        /// RENRORIXGameEngine, or nothing, under IMCPGameEngine; assembly is used only when
        /// resourceMgr is given.
        /// </summary>
        public RENRORIXContentMgr(GraphicsDevice graphicsDevice, GameServiceContainer contentServices, log4net.ILog log, System.Reflection.Assembly assembly = null, System.Resources.ResourceManager resourceMgr = null)
        {
            _GraphicsDevice = graphicsDevice;
            _ServiceContainer = contentServices;
            _Engine = (RENRORIXGameEngine)_ServiceContainer.GetService(typeof(RENRORIX.Contracts.IMCPGameEngine));

            if (!_DebugVerbosityRetrieved) { GetDebugVerbosity(); }

            if (resourceMgr != null)
            {
                _ResourceContentManager = new RENRORIXResourceContentManager(contentServices, assembly, resourceMgr);
            }
            
            _Log = log;
        }
        #endregion Classes Construction

        #region Classes Methods

        /// <summary>
        /// Reads a boolean from the Android shared preferences in the global container; a missing
        /// preferences object or an unparsable value leaves verbose logging off.
        /// </summary>
        private void GetDebugVerbosity()
        {
            // Set before the lookup, so a lookup that throws is not retried by later instances.
            _DebugVerbosityRetrieved = true;

            var prefs = GlobalServicesHelper.GlobalServiceContainer.GetService<Android.Content.ISharedPreferences>();

            try
            {
                bool verboseDebug = false;
                // With no preferences, TryParse receives null and fails, so the flag keeps its
                // default.
                if (bool.TryParse((prefs != null ? prefs.GetString("_VIDEO_MESSAGES_VERBOSE", bool.FalseString) : null), out verboseDebug))
                {
                    _MCPCONTENT_MESSAGES_VERBOSE = verboseDebug;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Checks all cached resources and removes those that have no remaining references and have not been requested recently.
        /// </summary>
        public void CleanupResources()
        {
            Common.Engine.ResourceMessage.Msg("RESOURCE CLEANUP STARTED");

            // Check all used resources to see if anything is out of reference. If so, we remove it from our collection.
            DateTime now = DateTime.UtcNow;

            Common.Engine.ResourceMessage.Msg("Checking resources for existing references.");
            // Enumerating a ConcurrentDictionary while TryRemove runs on it is allowed; the loop
            // simply may or may not see other threads' changes.
            foreach (KeyValuePair<string, Common.Engine.LoadInformation> kvp in loaded)
            {
                Common.Engine.ResourceMessage.Msg("Checking :{0}", kvp.Value.AssetName);
                Common.Engine.LoadInformation loadInformation = kvp.Value;
                if (loadInformation != null)
                {
                    // The count that Cleanup returns decides removal; an entry that is still
                    // referenced is kept whatever its age.
                    int refCount = loadInformation.Cleanup();
                    var timespanSinceLastRequest = now - loadInformation.LastRequestTime;
                    if (refCount == 0)
                    {
                        string key = kvp.Key;
                        if (timespanSinceLastRequest.TotalSeconds > STALE_DURATION_SECONDS)
                        {
                            Common.Engine.LoadInformation info;
                            // Disposed only if this call actually removed it; info stays null when
                            // the key is already gone.
                            loaded.TryRemove(key, out info);
                            info?.Dispose();
                            Common.Engine.ResourceMessage.Msg("Removed {0}. It had no remaining references, and was last requested {1} seconds ago", key, timespanSinceLastRequest.TotalSeconds);
                        }
                        else
                        {
                            Common.Engine.ResourceMessage.Msg("{0} has no remaining references, but was last requested {1} seconds ago, so we're letting it sit for now.", key, timespanSinceLastRequest.TotalSeconds);
                        }
                    }
                    else
                    {
                        Common.Engine.ResourceMessage.Msg("It has {0} remaining references.", refCount);
                    }
                }
            }
            Common.Engine.ResourceMessage.Msg("RESOURCE CLEANUP COMPLETE");
        }

        /// <summary>
        /// Adds a new cache entry holding one reference from the component, or, if the name is
        /// already cached, only adds the component reference and ignores the passed resource. Null
        /// resources are stored only when allowNullResource is set, which is how NOT_FOUND markers
        /// get in.
        /// </summary>
        protected void StoreNewLoadedAsset(string assetName, object resource,
            RENRORIX.Contracts.IScreenComponent referenceScreenComponent, Common.Engine.LoadInformation.LoadLocations location, 
            bool allowNullResource = false)
        {
            // Nothing is stored when caching is off or the name is empty, so such loads are never
            // reference counted.
            if ((loaded != null && (resource != null || allowNullResource)) && PreserveAssets && !string.IsNullOrEmpty(assetName))
            {
                if (!(loaded.ContainsKey(assetName)))
                {
                    // The entry carries the shared lifetime in minutes and its source;
                    // HandleLoadedAsset's expiry check and MASTER branch depend on these.
                    Common.Engine.LoadInformation loadInfo = new Common.Engine.LoadInformation(assetName, resource, _ContentLifeTimeMinutes, location);
                    loadInfo.AddComponentReference(referenceScreenComponent);
                    loaded.TryAdd(assetName, loadInfo);
                }
                else
                {
                    Common.Engine.LoadInformation loadInformation = null;
                    if (loaded.TryGetValue(assetName, out loadInformation))
                    {
                        loadInformation.AddComponentReference(referenceScreenComponent);
                    }
                }
            }
        }

        /// <summary>
        /// Loads an asset that has been processed by the Content Pipeline. Reference counts for, and caches previously 
        /// loaded assets automatically. Will first check Disk (File System) content, then image files,
        /// then the RENRORIX.Engine.RENRORIXResourceContentManager, and finally the master content manager.
        /// </summary>
        /// <typeparam name="T">The type to read the asset as.</typeparam>
        /// <param name="assetName">Root relative path to the asset to be loaded, or the name of a resource asset.</param>
        /// <returns>
        /// Null, or an instance of Type T as requested by the caller.
        /// </returns>
        public T Load<T>(RENRORIX.Contracts.IScreenComponent screenComponent, string assetName)
        {
            // Changed only by a source step that ran; the master fallback below runs only while it
            // is NULL or MASTER.
            Common.Engine.LoadInformation.LoadLocations location = Common.Engine.LoadInformation.LoadLocations.NULL;
            T result = default(T);

            // Empty names return default(T) without touching the lock or the cache.
            if (string.IsNullOrEmpty(assetName))
            {
                return result;
            }

            // A worker holding the lock may be waiting for the game thread to create its texture,
            // so the game thread runs that queued work while it waits for the lock.
            while (!System.Threading.Monitor.TryEnter(_LoaderLock, 5)) RunQueuedGameThreadWork();
            // TryEnter took the lock once and lock re-enters it, for a count of two; the Exit
            // below drops it to one, so leaving this block releases it fully.
            lock (_LoaderLock)
            {
                System.Threading.Monitor.Exit(_LoaderLock);
                try
                {
                    // HandleLoadedAsset may return the cached asset, or remove an expired or
                    // vanished entry, in which case the search below starts fresh.
                    if (PreserveAssets && loaded.ContainsKey(assetName))
                    {
                        result = this.HandleLoadedAsset<T>(screenComponent, assetName);
                        // A NOT_FOUND marker returns default immediately; the ContainsKey check is
                        // needed because HandleLoadedAsset may have just removed the entry, and
                        // the indexer would then throw.
                        if (result != null || ((loaded.ContainsKey(assetName)) && (loaded[assetName].LoadLocation == Common.Engine.LoadInformation.LoadLocations.NOT_FOUND)))
                        {
                            return result;
                        }
                    }

                    // Try disc first ...
                    if (result == null)
                    {
                        try
                        {
                            // Only existing files reach the disc load; the XNB branch takes names
                            // with no extension or .xnb in any case, so an image file skips it and
                            // falls through to the texture step.
                            if (File.Exists(assetName))
                            {
                                // Cleanup runs before the disc read, so stale entries are freed
                                // before new content is loaded.
                                CleanupResources();

                                var fileExt = Path.GetExtension(assetName);

                                // Load asset from disc...
                                if (string.IsNullOrEmpty(fileExt) || (string.Compare(fileExt, ".XNB", StringComparison.OrdinalIgnoreCase) == 0))
                                {
                                    // A fresh ContentManager is built for each disc load from this
                                    // manager's services and root directory.
                                    result = new Microsoft.Xna.Framework.Content.ContentManager(_ServiceContainer, _RootDirectory).Load<T>(assetName);
                                    location = Common.Engine.LoadInformation.LoadLocations.DISC_CONTENT;
                                }
                            }
                            else if (_MCPCONTENT_MESSAGES_VERBOSE)
                            {
                                _Log.Debug(string.Format("Disc Content Manager could not locate file: {0}", assetName.ToString()));
                            }
                        }
                        catch (ContentLoadException) { }
                        catch (Exception exc)
                        {
                            if (_MCPCONTENT_MESSAGES_VERBOSE)
                            {
                                _Log.Debug(string.Format("Exception trying to load resource from the DiskContentManager: {0}. Will Try LoadTextureFromFile next, if it is a Texture2D", assetName), exc);
                            }
                        }
                    }
                    // Each later step runs only while result is still null, so the first source
                    // that yields an asset wins.
                    if (result == null)
                    {
                        Type typeOfT = typeof(T);
                        // Image decoding applies only when T is exactly Texture2D or
                        // Texture2DEnhanced; other types go straight to the embedded resources.
                        if (typeOfT == typeof(Texture2D) || typeOfT == typeof(Common.Engine.Texture2DEnhanced))
                        {
                            try
                            {
                                // Runs even when the name is not an existing path, because
                                // LoadTextureFromFile also tries it under RootDirectory.
                                CleanupResources();
                                // Load the asset direct from the disc, as an image file....
                                result = (T)((object)LoadTextureFromFile(assetName));
                                if (result != null)
                                {
                                    location = Common.Engine.LoadInformation.LoadLocations.LOCAL_FILE;
                                }
                            }
                            catch (Exception)
                            {
                                if (_MCPCONTENT_MESSAGES_VERBOSE)
                                {
                                    _Log.Debug(string.Format("Failed to load LoadTextureFromFile, will see if it's a resource file {0}", assetName));
                                }
                            }
                        }
                    }
                    if (result == null)
                    {
                        try
                        {
                            // Skipped when no ResourceManager was supplied at construction.
                            if (_ResourceContentManager != null)
                            {
                                result = _ResourceContentManager.Load<T>(assetName);
                                if (_MCPCONTENT_MESSAGES_VERBOSE)
                                {
                                    _Log.Debug(string.Format("Loaded resource: {0}", assetName));
                                }
                                if (result != null)
                                {
                                    location = Common.Engine.LoadInformation.LoadLocations.RESOURCE;
                                }
                            }
                        }
                        catch (FileNotFoundException) { }
                        catch (ArgumentNullException) { }
                        catch (ContentLoadException)
                        {
                            if (_MCPCONTENT_MESSAGES_VERBOSE)
                            {
                                _Log.Debug(string.Format("Failed to load resource from the ResourceContentManager: {0}", assetName));
                            }
                        }
                        catch (Exception exc)
                        {
                            if (_MCPCONTENT_MESSAGES_VERBOSE)
                            {
                                _Log.Debug(string.Format("Exception while trying to load resource: {0}", assetName), exc);
                            }
                        }
                    }

                    // Stores only a non-null result; a miss is handled by the master and not-found
                    // steps after the lock body.
                    StoreNewLoadedAsset(assetName, result, screenComponent, location);
                }
                catch (ContentLoadException) { }
                catch (Exception exc)
                {
                    // Any other exception inside the lock is swallowed, leaving result as it was,
                    // so the master and not-found steps still run.
                    if (_MCPCONTENT_MESSAGES_VERBOSE)
                    {
                        _Log?.Debug(string.Format("Exception thrown in RENRORIXContentMgr::Load: {0}", assetName), exc);
                    }
                }

                // Try taking it from the master SharedContionManager next...
                if (result == null)
                {
                    // The master is tried when no earlier source claimed the name;
                    // LoadResourceFromMaster goes through LoadNoRecurse, which never reaches this
                    // fallback, so managers cannot recurse into each other.
                    if ((location == Common.Engine.LoadInformation.LoadLocations.NULL) || (location == Common.Engine.LoadInformation.LoadLocations.MASTER))
                    {
                        // See if the service Content Manager has the asset...
                        result = LoadResourceFromMaster<T>(screenComponent, assetName);
                    }
                }

                // If we did not ever find content, mark it as such and add to our cache so the system stops trying that request...
                if (result == null)
                {
                    // Drops any entry left under this name first, since StoreNewLoadedAsset would
                    // otherwise only add a reference to the old entry instead of storing the
                    // marker.
                    if (loaded.ContainsKey(assetName))
                    {
                        loaded[assetName].Dispose();
                        Common.Engine.LoadInformation loadInformation;
                        loaded.TryRemove(assetName, out loadInformation);
                    }

                    // Stores a null-resource NOT_FOUND marker, so the next Load of this name
                    // returns at the cache check without searching; the marker goes through the
                    // same expiry and cleanup as other entries.
                    StoreNewLoadedAsset(assetName, result, screenComponent, Common.Engine.LoadInformation.LoadLocations.NOT_FOUND, true);
                    // Logged as an error whatever the verbose setting.
                    _Log.Error(string.Format("Resource not found in any Content Manager: {0}", assetName));
                }

                // default(T) when every source missed.
                return result;
            }
        }

        /// <summary>
        /// Same source order as Load but without the lock, the empty-name check, the master
        /// fallback or not-found markers, so it can serve another manager's master lookup. It also
        /// differs in detail: a cached entry is returned only if non-null, any existing file is
        /// read as XNB whatever its extension, and the image step runs only for exactly Texture2D
        /// and only when the file exists.
        /// </summary>
        public T LoadNoRecurse<T>(RENRORIX.Contracts.IScreenComponent screenComponent, string assetName)
        {
            Common.Engine.LoadInformation.LoadLocations location = Common.Engine.LoadInformation.LoadLocations.NULL;

            T result = default(T);
            try
            {
                if (PreserveAssets && loaded.ContainsKey(assetName))
                {
                    result = this.HandleLoadedAsset<T>(screenComponent, assetName);
                    if (result != null)
                    {
                        return result;
                    }
                }

                // Try disc first ...
                if (result == null)
                {
                    // location is NULL on entry and is set only by a step that ran, so each guard
                    // passes unless an earlier step already set it.
                    if ((location == Common.Engine.LoadInformation.LoadLocations.NULL) || (location == Common.Engine.LoadInformation.LoadLocations.DISC_CONTENT))
                    {
                        Common.Engine.ResourceMessage.Msg("LOADNORECURSE ON A NEW ASSET STARTED");

                        try
                        {
                            if (File.Exists(assetName))
                            {
                                Common.Engine.ResourceMessage.Msg("PRELIMINARY CLEANUP BEING DONE");
                                CleanupResources();
                                // Load asset from disc...
                                result = new Microsoft.Xna.Framework.Content.ContentManager(_ServiceContainer, _RootDirectory).Load<T>(assetName);
                                location = Common.Engine.LoadInformation.LoadLocations.DISC_CONTENT;
                            }
                            else if (_MCPCONTENT_MESSAGES_VERBOSE)
                            {
                                _Log.Debug(string.Format("RENRORIX Content Manager could not locate file: {0}", assetName.ToString()));
                            }
                        }
                        catch (ContentLoadException) { }
                        catch (Exception exc)
                        {
                            if (_MCPCONTENT_MESSAGES_VERBOSE)
                            {
                                _Log.Debug(string.Format("Exception trying to load resource from the ContentManager: {0}. Will Try LoadTextureFromFile next, if it is a Texture2D", assetName), exc);
                            }
                        }
                    }
                }

                if (result == null)
                {
                    if ((location == Common.Engine.LoadInformation.LoadLocations.NULL) ||
                        (location == Common.Engine.LoadInformation.LoadLocations.LOCAL_FILE))
                    {
                        if (typeof(T) == typeof(Texture2D))
                        {
                            try
                            {
                                if (File.Exists(assetName))
                                {
                                    Common.Engine.ResourceMessage.Msg("PRELIMINARY CLEANUP BEING DONE");
                                    CleanupResources();

                                    // Load the asset direct from the disc, as an image file....
                                    result = (T)((object)LoadTextureFromFile(assetName));
                                    if (result != null)
                                    {
                                        location = Common.Engine.LoadInformation.LoadLocations.LOCAL_FILE;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                if (_MCPCONTENT_MESSAGES_VERBOSE)
                                {
                                    _Log.Debug(string.Format("Failed to load LoadTextureFromFile, will see if it's a resource file {0}", assetName));
                                }
                            }
                        }
                    }
                }

                if (result == null)
                {
                    if ((location == Common.Engine.LoadInformation.LoadLocations.NULL) ||
                        (location == Common.Engine.LoadInformation.LoadLocations.RESOURCE))
                    {
                        try
                        {
                            if (_ResourceContentManager != null)
                            {
                                result = _ResourceContentManager.Load<T>(assetName);
                                if (_MCPCONTENT_MESSAGES_VERBOSE)
                                {
                                    _Log.Debug(string.Format("Loaded resource: {0}", assetName));
                                }
                                if (result != null)
                                {
                                    location = Common.Engine.LoadInformation.LoadLocations.RESOURCE;
                                }
                            }
                        }
                        catch (FileNotFoundException) { }
                        catch (ArgumentNullException) { }
                        catch (ContentLoadException)
                        {
                            if (_MCPCONTENT_MESSAGES_VERBOSE)
                            {
                                _Log.Debug(string.Format("Failed to load resource from the ResourceContentManager: {0}", assetName));
                            }
                        }
                        catch (Exception exc)
                        {
                            if (_MCPCONTENT_MESSAGES_VERBOSE)
                            {
                                _Log.Debug(string.Format("Exception while trying to load resource: {0}", assetName), exc);
                            }
                        }
                    }
                }
                
                // Caches a found asset together with its source; a miss stores nothing here and
                // leaves the caller to decide.
                StoreNewLoadedAsset(assetName, result, screenComponent, location);
            }
            catch (ContentLoadException) { }
            catch (Exception exc)
            {
                if (_MCPCONTENT_MESSAGES_VERBOSE)
                {
                    _Log?.Debug(string.Format("Exception thrown in RENRORIXContentMgr::Load: {0}", assetName), exc);
                }
            }

            return result;
        }

        /// <summary>
        /// Asks the IMCPContentMgr registered in this manager's service container through
        /// LoadNoRecurse, and records a hit locally as MASTER. Exceptions are caught and give
        /// default(T).
        /// </summary>
        private T LoadResourceFromMaster<T>(RENRORIX.Contracts.IScreenComponent screenComponent, string assetName)
        {
            T result = default(T);
            try
            {
                // See if the service Content Manager has the asset...
                RENRORIX.Contracts.IMCPContentMgr serviceContentManager = (RENRORIX.Contracts.IMCPContentMgr)_ServiceContainer.GetService(typeof(RENRORIX.Contracts.IMCPContentMgr));
                if (serviceContentManager != null)
                {
                    result = serviceContentManager.LoadNoRecurse<T>(screenComponent, assetName);
                    // An existing entry is left alone, so a repeat hit through HandleLoadedAsset
                    // does not add a second reference here.
                    if (result != null && !(loaded.ContainsKey(assetName)))
                    {
                        StoreNewLoadedAsset(assetName, result, screenComponent, Common.Engine.LoadInformation.LoadLocations.MASTER);
                    }
                }
            }
            catch (ContentLoadException) { }
            catch (Exception exc)
            {
                if (_MCPCONTENT_MESSAGES_VERBOSE)
                {
                    _Log?.Debug(string.Format("Exception thrown in RENRORIXContentMgr::LoadFromMaster: {0}", assetName), exc);
                }
            }
            return result;
        }

        /// <summary>
        /// Serves a cached entry in one of three ways: an expired entry is disposed and removed,
        /// and default(T) is returned so Load searches again; a MASTER entry is fetched from the
        /// master again; any other entry gains the component's reference and returns its stored
        /// object. The name must be cached, or the indexer throws.
        /// </summary>
        private T HandleLoadedAsset<T>(RENRORIX.Contracts.IScreenComponent screenComponent, string assetName)
        {
            T result = default(T);

            Common.Engine.LoadInformation loadInfo = loaded[assetName];

            if (loadInfo.IsExpired())
            {
                loadInfo.Dispose();
                Common.Engine.LoadInformation loadInformation;
                loaded.TryRemove(assetName, out loadInformation);
                return result;
            }
            else if (loadInfo.LoadLocation == Common.Engine.LoadInformation.LoadLocations.MASTER)
            {
                // Asking the master again keeps its own references and lifetime current; if it no
                // longer has the asset, the local entry is dropped and the component's reference
                // is removed from it.
                result = LoadResourceFromMaster<T>(screenComponent, assetName);
                if (result == null)
                {
                    Common.Engine.LoadInformation loadInformation;
                    loadInfo = null;
                    loaded.TryRemove(assetName, out loadInformation);
                    loadInformation?.RemoveComponentReference(screenComponent);
                }
                else
                {
                    // LastRequestTime feeds the stale check in CleanupResources.
                    loadInfo.LastRequestTime = DateTime.UtcNow;
                    loadInfo.AddComponentReference(screenComponent);
                    return result;
                }
            }
            else
            {
                // A NOT_FOUND marker lands here too and yields its null object.
                loadInfo.AddComponentReference(screenComponent);
                return (T)loadInfo.ObjectData;
            }
            
            return result;
        }

        /// <summary>
        /// Drops one component's reference to a cached asset and returns what the entry reports, or
        /// false when the name is not cached. The entry stays until CleanupResources finds it
        /// unreferenced and stale.
        /// </summary>
        public bool RemoveComponentReference(RENRORIX.Contracts.IScreenComponent screenComponent, string assetName)
        {
            if (loaded != null && loaded.ContainsKey(assetName))
            {
                return loaded[assetName].RemoveComponentReference(screenComponent);
            }

            return false;
        }

        // MonoGame's desktop build creates textures on the game thread only: other threads queue
        // the work there and wait, and the game thread runs the queue between frames.
        private static readonly Type _XnaThreading = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading");
        /// <summary>
        /// Uses reflection because the type is not public; off the game thread the call does
        /// nothing. Load calls it after each failed 5 ms wait for the lock.
        /// </summary>
        private static void RunQueuedGameThreadWork()
        {
            const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
            if ((bool)_XnaThreading.GetMethod("IsOnUIThread", flags).Invoke(null, null))
                _XnaThreading.GetMethod("Run", flags).Invoke(null, null);
        }

        // Use to preview images, etc.?? If it fails, return null
        protected Common.Engine.Texture2DEnhanced LoadTextureFromFile(string assetName)
        {
            // Returns a cached texture if the name, as given or joined to RootDirectory, is
            // already cached. Otherwise it decodes the image at a reduced sample size and wraps it
            // with the original pixel size. Failures are logged and give null.
            Common.Engine.Texture2DEnhanced retTexture = null;
            try
            {
                // The cast expects a cached entry under this name to hold a Texture2DEnhanced.
                if (PreserveAssets && loaded.ContainsKey(assetName))
                {
                    return (Common.Engine.Texture2DEnhanced)loaded[assetName].ObjectData;
                }

                if (!File.Exists(assetName))
                {
                    // Names not found as given are retried under RootDirectory; the rewritten name
                    // is used for the rest of this method only.
                    assetName = Path.Combine(_RootDirectory, assetName);
                    if (PreserveAssets && loaded.ContainsKey(assetName))
                    {
                        return (Common.Engine.Texture2DEnhanced)loaded[assetName].ObjectData;
                    }
                }

                if (File.Exists(assetName))
                {
                    Android.Graphics.Bitmap bmp = null;
                    try
                    {
                        // Decode bounds and determine size...
                        Android.Graphics.BitmapFactory.Options opt = new Android.Graphics.BitmapFactory.Options();
                        // The first pass reads only the dimensions, without allocating pixels, so
                        // the sample size can be chosen before the real decode.
                        opt.InJustDecodeBounds = true;
                        Android.Graphics.BitmapFactory.DecodeFile(assetName, opt);
                        int width = opt.OutWidth;
                        int height = opt.OutHeight;

                        // Decode with inSampleSize
                        int REQUIRED_SIZE = 2048;

                        if (_Engine != null)
                        {
                            // The target becomes the longer side of the display, for example 1920
                            // for a 1080x1920 display, in place of the 2048 used when there is no
                            // engine.
                            REQUIRED_SIZE = Math.Max(_Engine.DisplayDimensions.X, _Engine.DisplayDimensions.Y);
                        }

                        // Calculate inSampleSize
                        opt.InSampleSize = CalculateInSampleSize(opt, REQUIRED_SIZE, REQUIRED_SIZE);

                        // Decode bitmap with inSampleSize set
                        opt.InJustDecodeBounds = false;

                        bmp = Android.Graphics.BitmapFactory.DecodeFile(assetName, opt);

                        if (bmp != null)
                        {
                            Texture2D newTexture = Microsoft.Xna.Framework.Graphics.Texture2D.FromStream(_GraphicsDevice, bmp);

                            if (newTexture != null)
                            {
                                // Width and height come from the bounds pass, not from the sampled
                                // bitmap, so the wrapper keeps the source image's full size.
                                retTexture = new Common.Engine.Texture2DEnhanced(newTexture, width, height);
                            }

                            // The Android bitmap is released once the texture has been built from
                            // it.
                            bmp.Recycle();
                        }
                        else
                        {
                            _Log.Error(string.Format("Unable to decode the image: {0}. Image may be corrupt or is an unsupported format.", assetName));
                        }
                    }
                    catch (Exception exc)
                    {
                        _Log.Debug(string.Format("Content Manager threw exception trying to read file: {0}", assetName.ToString()), exc);
                        if (bmp != null)
                        {
                            bmp.Recycle();
                        }
                        return retTexture;
                    }
                }
                else
                {
                    if (_MCPCONTENT_MESSAGES_VERBOSE)
                    {
                        _Log.Debug(string.Format("Content Manager could not locate file: {0}", assetName.ToString()));
                    }
                }
            }
            catch (Exception exc) { _Log.Debug("Content Manager failed to LoadTextureFromFile", exc); }

            return retTexture;
        }

        private void RecordIDisposable(IDisposable asset)
        {
            if (PreserveAssets)
            {
                disposable.Add(asset);
            }
        }

        /// <summary>
        /// Unloads all created resources from this local Content Manager
        /// </summary>
        public void Unload()
        {
            // Assets recorded in the disposable list and all cache entries are disposed before
            // both are cleared.
            foreach (IDisposable doomed in disposable)
            {
                doomed.Dispose();
            }
            // Entries are disposed even when components still reference them.
            foreach (KeyValuePair<string, Common.Engine.LoadInformation> kvp in loaded)
            {
                kvp.Value?.Dispose();
            }
            loaded.Clear();
            disposable.Clear();
        }

        /// <summary>
        /// Disposes the asset whether or not it was in the list; cache entries are left untouched.
        /// </summary>
        public void UnloadAsset(IDisposable asset)
        {
            disposable.Remove(asset);
            asset.Dispose();
        }

        /// <summary>
        /// Clears the engine reference and unloads the embedded-resource manager; the cache and the
        /// disposable list are left to Unload.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            _Engine = null;

            if (_ResourceContentManager != null)
                _ResourceContentManager.Unload();
        }

        /// <summary>
        /// Removes one name from the cache and disposes its entry, also taking that entry out of
        /// the disposable list if it is there. Names that are not cached are ignored.
        /// </summary>
        public void Unload(string assetName)
        {
            if (loaded.ContainsKey(assetName))
            {
                Common.Engine.LoadInformation loadInformation;
                if (loaded[assetName] != null && disposable.Contains(loaded[assetName]))
                {
                    IDisposable doomed = disposable[disposable.IndexOf(loaded[assetName])];
                    doomed.Dispose();
                    disposable.Remove(doomed);
                }
                loaded.TryRemove(assetName, out loadInformation);
                loadInformation?.Dispose();
            }
        }

        /// <summary>
        /// Picks a whole-number downscale factor so that both sides fit the requested size,
        /// rounding each ratio up by adding 0.99 before flooring. Example: a 4000x3000 image with
        /// 1920 requested gives widthRatio floor(2.083+0.99)=3 and heightRatio
        /// floor(1.5625+0.99)=2, so the factor is 3. Images already within the limit keep 1.
        /// </summary>
        private int CalculateInSampleSize(Android.Graphics.BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            // Raw height and width of image
            int height = options.OutHeight;
            int width = options.OutWidth;

            double inSampleSize = 1;
            if (height > reqHeight || width > reqWidth)
            {
                // Calculate ratios of height and width to requested height and width
                double heightRatio = Math.Floor((double)((float)height / (float)reqHeight + 0.99f));
                double widthRatio = Math.Floor((double)((float)width / (float)reqWidth + 0.99f));

                // Choose the larger ratio as inSampleSize value, so that both dimensions
                // of the final image fit within the requested height and width.
                inSampleSize = heightRatio > widthRatio ? heightRatio : widthRatio;

                if (_MCPCONTENT_MESSAGES_VERBOSE)
                {
                    _Log.Debug(string.Format("RENRORIXContentMgr Scaling down image: {0}x{1}, View Port: {2}x{3}, ratio size: {4}x{5}, sample size: {6}",
                                                width, height, reqWidth, reqHeight, widthRatio, heightRatio, inSampleSize));
                }
            }

            // The truncation loses nothing, since both ratios are already whole numbers.
            return (int)inSampleSize;
        }

        [StructLayout(LayoutKind.Explicit)]
        private struct pixformat
        {
            [FieldOffset(0)]
            public byte b;

            [FieldOffset(1)]
            public byte g;

            [FieldOffset(2)]
            public byte r;

            [FieldOffset(3)]
            public byte a;

            [FieldOffset(0)]
            public uint argb;
        }
        #endregion Classes Methods
    }
}
