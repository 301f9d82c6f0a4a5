/*
 * Runs one background thread that owns the asset cache. The thread loads the cache map for
 * AssetCacheFolder and keeps only the cached assets whose files still match their recorded size.
 * It then starts the cleanup worker and the deployment state machine and loops, waiting on eight
 * events and a timer. Each wake-up is dispatched by handle index to start pending updates, resort
 * assets, save the cache map, react to a new main deployment, flush the cache or trigger cleanup.
 * The instance is a process-wide singleton reached through static methods, and SetHostServices
 * overwrites most static tuning fields from the data store and system config. SetHostServices has
 * to run before Start, because the thread reads the events, service container and log it sets up.
 */
using MiscUtilityFunctions = CommonShared.MiscUtilityFunctions;
using static Logging;
using log4net;
using RENRORIX.Contracts;
using RENRORIX.RENRORIXDownload.Assets;
using RENRORIX.RENRORIXDownload.Deployments;
using RENRORIX.RENRORIXDownload.ZalvaTroScripting;
using RENRORIX.Engine;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;


namespace RENRORIX.RENRORIXDownload
{
    public class AssetManager : IAssetDownloadManager, IDisposable
    {
        #region Constants
        /// <summary>
        /// The timer part of the wait loop is this bound minus the time a handler took: a handler
        /// that ran 300 ms leaves a 700 ms wait.
        /// </summary>
        private const uint MAX_UPDATE_INTERVAL = 1000;    // every second
        #endregion // Constants


        #region Public/Statics - Members
        /// <summary>
        /// Set once from the _ASSET_MESSAGES_VERBOSE variable by the first manager constructed; see
        /// GetDebugVerbosity.
        /// </summary>
        public static bool ASSET_MESSAGES_VERBOSE = false;
        /// <summary>
        /// Static, so the variable is read only once per process, even when Stop and GetInstance
        /// later build a new manager.
        /// </summary>
        protected static bool _DebugVerbosityRetrieved = false;

        /// <summary>
        /// Null before the asset thread loads the map and again after Dispose.
        /// </summary>
        public static CacheMapHandler CacheMappedFiles;
        /// <summary>
        /// Passed to DownloadFactory.Initialize; the MaxConcurrentDownloads data store item
        /// replaces it only when its payload is an int.
        /// </summary>
        public static int MaximumConcurrentUpdates = 5;
        public static int UpdateExpirationMinutes = 10;
        public static int RemoveStaleAfterMinutes = 2;
        /// <summary>
        /// SetHostServices replaces this from the CleanupInterval item, given in minutes and
        /// clamped to at least one minute.
        /// </summary>
        public static int AssetCleanupIntervalMs = 60 * 60 * 1000; // every hour
        /// <summary>
        /// Besides the Linger setting, Dispose uses this to decide whether the cache map file is
        /// old enough to need a save.
        /// </summary>
        public static int DelayCleanupMinutes = 10;
        public static int MinAppRunningMinutesBeforeStale = 10;
        /// <summary>
        /// Taken when the type is initialised, so the minimum running time counts from the first
        /// use of AssetManager, not from Start.
        /// </summary>
        private static readonly DateTime _StartTime = DateTime.UtcNow;
        /// <summary>
        /// Latch for MinimumAppRunningExpired: once it is true it is never recomputed.
        /// </summary>
        private static bool MinAppRunningExpired = false;
        /// <summary>
        /// These four keep their defaults unless SetHostServices finds an ISystemConfigHandler and
        /// copies its cached-resource settings over them.
        /// </summary>
        public static double HttpFailureTimeout = 30.0;
        public static int MaxProbationCount = 5;
        public static int ProbationTime = 1; // in minutes
        public static int JailTime = 5; // in minutes
        public static int NormalErrorRetryTimeMs = 100;
        #endregion // Public/Statics - Members


        #region Public/Statics - Properties
        public static string CacheMapPath
        {
            get
            {
                return CacheMapHandler.CacheMapFile;
            }
        }

        public static log4net.ILog Log
        {
            get;
            set;
        }

        public static string AssetCacheFolder
        {
            get;
            set;
        }

        public static string ScriptFolder
        {
            get;
            set;
        }

        public static string ScriptCacheFolder
        {
            get;
            set;
        }

        /// <summary>
        /// Write-only: the value is forwarded to DownloadFactory and nothing is stored here.
        /// </summary>
        public static int MaxHttpBandwidth
        {
            set
            {
                DownloadFactory.MaxHttpBandwidth = value;
            }
        }
        #endregion // Public/Statics - Properties


        #region Protected/Internals - Members
        /// <summary>
        /// Holds every cached asset. The asset thread drives its updates, while public methods
        /// register tickets in it and report finished assets to it.
        /// </summary>
        private readonly CachedAssetLists _AssetList = new CachedAssetLists();
        protected static AssetManager        _Mgr;                    // Singleton
        /// <summary>
        /// Created by StartAssetManager, signalled by Dispose or by the global exit event, and
        /// closed by the asset thread as it leaves.
        /// </summary>
        protected ManualResetEvent _ShutdownEvent;  // For stand alone shutting down
        protected ManualResetEvent _AssetChange;    // Signaling a change to the asset list
        protected ManualResetEvent _AssetDone;      // An asset is done downloading
        protected IMCPSystemEvent  _FlushCachedAssetsEvent; // Signaling a the asset cache for flush
        protected ManualResetEvent _ForceCleanup;           // Signaling a force cleanup of downloaded assets
        protected IMCPSystemEvent  _GlobalShutDownEvent;    // For global shutdown format (will stop asset manager)
        protected IMCPSystemEvent  _MainDeploymentChgEvent; // For Main deployment updates
        
        private Thread _AssetThread;
        protected bool   _Disposed;

        private AssetCleanup _AssetCleanup;

        public const int UNKNOWN_DOWNLOAD_ERROR_CODE = -492;

        protected IMCPServiceContainer _GlobalServiceContainer;
        protected IMCPSystemEventNotify _SystemEventNotify;
        protected IDataStore _DataStore;
        #endregion // Protected/Internals - Members


        #region Constructors (1 constructors)
        /// <summary>
        /// Protected, so instances come from GetInstance. It only reads the verbosity setting;
        /// StartAssetManager creates the events and the thread.
        /// </summary>
        protected AssetManager()
        {
            _Disposed = false;
            GetDebugVerbosity();
        }

        /// <summary>
        /// Only a value that bool.TryParse accepts, such as "True" or "false", changes
        /// ASSET_MESSAGES_VERBOSE. A missing container, a missing variable or unparsable text
        /// leaves it as it was. The flag is set before the lookup, so a failed lookup is not
        /// retried.
        /// </summary>
        private void GetDebugVerbosity()
        {
            if (!_DebugVerbosityRetrieved)
            {
                _DebugVerbosityRetrieved = true;
                IVariableContainer environment = GlobalServicesHelper.GlobalServiceContainer.GetService<IVariableContainer>();

                string val = string.Empty;
                environment?.TryGet("_ASSET_MESSAGES_VERBOSE", out val);
                bool bres;
                if (!string.IsNullOrEmpty(val) && bool.TryParse(val, out bres))
                {
                    ASSET_MESSAGES_VERBOSE = bres;
                }
            }
        }

        #endregion // Constructors (1 constructors)


        #region Public/Statics - Methods
        /// <summary>
        /// Access to the asset manager singelton.
        /// </summary>
        /// <returns>THE DownlodManager.</returns>
        public static AssetManager GetInstance()
        {
            // Creates the instance lazily on the first call. Once Stop clears _Mgr, the next call
            // builds a new manager that has not been started.
            return _Mgr ?? (_Mgr = new AssetManager());
        }

        /// <summary>
        /// Starts the asset manager and its download thread.
        /// </summary>
        public static void Start()
        {
            // Calling this on an already started instance does nothing, because StartAssetManager
            // only runs while _AssetChange is still null.
            GetInstance().StartAssetManager();
        }

        /// <summary>
        /// Stops all updates and file downloads (cancelling any active downloads), then performs shut down actions for downloads. Afterwards,
        /// needs to be reset with start to allow any further downloads and updates.
        /// </summary>
        public static void Stop()
        {
            // Clearing _Mgr after disposal makes the static helpers report a stopped state.
            if (_Mgr != null)
            {
                _Mgr.Dispose();
                _Mgr = null;
            }
        }

        /// <summary>
        /// Notify the asset manager that a cached asset is done updating and has changed.
        /// </summary>
        /// <param name="asset"></param>
        public static void NotifyAssetDone(CachedAsset asset)
        {
            if (_Mgr != null)
            {
                // Records the finished asset first, then wakes the asset thread, which resets
                // _AssetDone and resorts the list.
                _Mgr._AssetList.NotifyAssetDone(asset);
                _Mgr._AssetDone?.Set();
            }
        }

        /// <summary>
        /// Update the given Cached Asset info in the cache map.
        /// </summary>
        /// <param name="ca">cache asset</param>
        public static void UpdateCachedMap(CachedAsset ca)
        {
            CacheMappedFiles?.UpdateCachedMap(ca);
        }

        #region Testing E/S

        /// <summary>
        /// Returns true when no manager exists, so waiting code treats a missing manager like one
        /// that is shutting down.
        /// </summary>
        public static bool ShuttingDown()
        {
            bool res = true;
            if (_Mgr != null)
            {
                res = _Mgr._Disposed;
            }
            return res;
        }

        public static WaitHandle ShutDownEvent()
        {
            ManualResetEvent res;
            if (_Mgr != null)
            {
                res = _Mgr._ShutdownEvent;
            }
            else
            {
                // Without a manager, a new event that is already set is returned, so a wait on it
                // returns at once.
                res = new ManualResetEvent(false);
                res.Set();
            }
            return res;
        }
        #endregion // Testing E/S

        public static bool MinimumAppRunningExpired()
        {
            if (!MinAppRunningExpired)
            {
                // Example: with MinAppRunningMinutesBeforeStale at 10, a call 10.5 minutes after
                // _StartTime sets the latch, and every later call returns true without reading the
                // clock.
                MinAppRunningExpired = (DateTime.UtcNow - _StartTime).TotalMinutes > MinAppRunningMinutesBeforeStale;
            }
            return MinAppRunningExpired;
        }

        public static DateTime GetMinimumAppRunTime()
        {
            return _StartTime.AddMinutes(MinAppRunningMinutesBeforeStale);
        }

        public static void RemoveAssetFromCacheMap(CachedAsset assetToRemove)
        {
            // Requires the cache map to be loaded, since the call goes straight to
            // CacheMappedFiles.
            CacheMappedFiles.Remove(assetToRemove);
        }
        #endregion // Public/Statics - Methods


        #region Public/Statics - Methods
        // we need to support the ICacheHandler.GetPathsOfCachedFiles call
        public List<string> GetPathsOfCachedFiles()
        {
            // Returns null before the cache map is loaded and after Dispose.
            return CacheMappedFiles?.GetNamesOfCachedFiles();
        }

        public int GetUpdateIntervalOfTicket(IAssetTicket ticket)
        {
            return _AssetList.GetUpdateIntervalOfTicket(ticket);
        }
        #endregion // Public/Statics - Methods


        #region Protected/Internals - Methods
        public void StartAssetManager()
        {
            // Runs at most once per instance and never after Dispose. The events must exist before
            // the thread starts, because AssetThreadFunc puts them in its wait array.
            if (!_Disposed && _AssetChange == null)
            {
                _ShutdownEvent = new ManualResetEvent(false);
                _AssetChange = new ManualResetEvent(false);
                _AssetDone = new ManualResetEvent(false);
                _ForceCleanup = new ManualResetEvent(false);

                _AssetThread = new Thread(AssetThreadFunc);
                _AssetThread.Name = "Asset Download Thread";
                _AssetThread.Start();
            }
        }

        /// <summary>
        /// Called once on the asset thread after the cache map loads. Entries that fail the checks
        /// below are removed from the map, and SignalSave at the end persists the result.
        /// </summary>
        protected void ReCreateCachedAssets()
        {
            // traverse the cache map in reverse order to recreate cached assets to maintain consistent
            // memory references to cache map entries
            foreach (CacheMapFileEntry cacheMapEntry in CacheMappedFiles.CacheMapInstance.FileList.AsEnumerable().Reverse())
            {
                // setup an asset storage to check upon
                AssetStorage storage = CacheMapHandler.CreateStorageFromParams(cacheMapEntry);
                // An entry is kept only if its storage resolves, the file exists and the file's
                // length equals LastDownloadedFilesize. For example, a recorded 2048 bytes against
                // 1500 on disk drops the entry and queues the file for deletion.
                if (storage != null && File.Exists(storage.Path))
                {
                    var fileCacheMapFileInfo = new FileInfo(storage.Path); // Get size of file from disk to ensure it is complete
                    if (cacheMapEntry.LastDownloadedFilesize == fileCacheMapFileInfo.Length)
                    {
                        // create this asset and put it in an available state.
                        var asset = new CachedAsset(CacheMapHandler.CreateAssetFromParamsAndUpdateEntryUrl(cacheMapEntry), _SystemEventNotify);
                        asset.StartupCreate(storage);
                        _AssetList.Add(asset);
                    }
                    else
                    {
                        CacheMappedFiles.Remove(cacheMapEntry);
                        // OldFile queues the path only once the cleanup worker exists, which is
                        // why cleanup is started before this method runs.
                        OldFile(storage.Path); // the file may be corrupt or incomplete so delete it
                    }
                }
                else
                {
                    // The file is not there. Clean it from the cacheMap.
                    CacheMappedFiles.Remove(cacheMapEntry);
                }
            }

            // save the cache map with the recreated assets
            CacheMappedFiles.SignalSave();
        }

        /// <summary>
        /// Starts the cleanup worker on the shared shutdown event and publishes its data manager as
        /// ICacheDataManager. It then polls FinishedCacheDirCleanup every 100 ms for at most 50
        /// rounds, about five seconds. The method continues whether or not cleanup has finished.
        /// </summary>
        protected void StartCleanupThread()
        {
            _AssetCleanup = new AssetCleanup();
            _AssetCleanup.DataManager = CacheDataManager.CreateInstance();
            _GlobalServiceContainer.AddService(typeof(ICacheDataManager), _AssetCleanup.DataManager);
            _AssetCleanup.Start(_ShutdownEvent);
            var waitHandle = new AutoResetEvent(false);
            var retryCount = 0;
            do
            {
                if (_AssetCleanup.FinishedCacheDirCleanup)
                {
                    waitHandle.Set();
                }

                retryCount++;
                if (retryCount > 50)
                {
                    Log.Debug("AssetManager StartDeployment() - retry count exceeded waiting for AssetCleanup - LaunderCacheDir");
                }
            }
            while (!waitHandle.WaitOne(100) && retryCount < 50);

            waitHandle.Dispose();
        }

        protected void StartDeployment()
        {
            Log.Debug("AssetManager start StartDeployment()");
            DeploymentStateFactory.Start();
        }

        /// <summary>
        /// The order is fixed. Downloads are configured before any asset exists, cleanup starts
        /// before ReCreateCachedAssets so rejected files can be queued, the first ProcessUpdate
        /// starts updates for the recreated assets, and the deployment starts last.
        /// </summary>
        private void PrepareAssetsAndStartDeployment()
        {
            Log.Debug("AssetManager start PrepareAssetsAndStartDeployment()");
            IDSItem maxDownloadsItem;
            // Only an int payload replaces the default; a missing data store, a missing item or
            // any other payload type keeps MaximumConcurrentUpdates.
            if (_DataStore != null && _DataStore.GetItem("MaxConcurrentDownloads", out maxDownloadsItem) && maxDownloadsItem != null && maxDownloadsItem.Payload is int)
            {
                MaximumConcurrentUpdates = (int)maxDownloadsItem.Payload;
            }

            DownloadFactory.Initialize(MaximumConcurrentUpdates);
            CacheMappedFiles = CacheMapHandler.LoadCacheMap(AssetCacheFolder, null);
            StartCleanupThread();
            ReCreateCachedAssets();
            ProcessUpdate();
            StartDeployment();
        }

        /// <summary>
        /// All preparation runs here on the asset thread, off the caller's thread, before the first
        /// wait.
        /// </summary>
        protected void AssetThreadFunc()
        {
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = "Asset Download Thread";
            }

            PrepareAssetsAndStartDeployment();
            // The order of this array is the contract with the case labels in CheckThreadHandles:
            // index 0 is the local shutdown, 1 the global exit event, and so on up to 7 for forced
            // cleanup. Inserting a handle shifts every case. The exit, main deployment and flush
            // events come from SetHostServices.
            WaitHandle[] handles = {
                                        _ShutdownEvent,
                                        _GlobalShutDownEvent.Event,
                                        _AssetChange,
                                        _AssetDone,
                                        CacheMappedFiles.GetSignalEvent(),
                                        _MainDeploymentChgEvent.Event,
                                        _FlushCachedAssetsEvent.Event,
                                        _ForceCleanup
                                    };

            bool shutdown = false;
            while (!_Disposed && !shutdown)
            {
                int nextInterval = DetermineWaitTime();
                // A wait time below -1 is not a valid timeout, so it is turned into -1, which
                // means wait without limit.
                if (nextInterval < -1)
                {
                    nextInterval = -1;
                }

                try
                {
                    // The inner loop continues while handlers ask for the timer. It ends on
                    // shutdown, on a forced cleanup or on an unexpected result, and the outer loop
                    // then takes a fresh wait time from the asset list.
                    while (!shutdown && CheckThreadHandles(handles, ref nextInterval, out shutdown))
                    {
                        int newNext = DetermineWaitTime();
                        // Keeps the larger of the rest of the second and the list's wait. After a
                        // 300 ms handler nextInterval is 700, so a list wait of 200 still waits
                        // 700, while 5000 waits 5000. A -1 from the list never replaces a
                        // non-negative value.
                        if (newNext > nextInterval)
                        {
                            nextInterval = newNext;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception from a handler ends the thread; it is not retried.
                    shutdown = true;
                    Logger.Error("Leaving AssetManager - Asset Download Thread with exception", e);
                }
            }

            Logger.WarnFormat("Leaving AssetManager - Asset Download Thread");

            // cleanup
            _ShutdownEvent.Close();
            _ShutdownEvent = null;
        }

        /// <summary>
        /// Waits once, runs the handler for the signalled index, and returns whether the caller
        /// should keep looping with the recomputed timer. shutdown is set for indexes 0 and 1 and
        /// for any unexpected result.
        /// </summary>
        private bool CheckThreadHandles(
            WaitHandle[] handles,
            ref int nextInterval,
            out bool shutdown)
        {
            bool timerSet = false;

            // Returns the index of a signalled handle, or WaitHandle.WaitTimeout when nextInterval
            // elapses.
            int result = CommonShared.MiscUtilityFunctions.WaitHandle_WaitAny(handles, nextInterval);

            // The timestamp is taken after the wait, so only the handler's own run time is
            // subtracted below.
            var timeTaken = DateTime.UtcNow;
            shutdown = false;
            switch (result)
            {
                case 0: // ShutdownEvent
                    shutdown = true;
                    CacheMappedFiles.SaveCacheMap();
                    break;
                case 1: // GlobalShutDownEvent
                    _ShutdownEvent.Set(); // kick CMSManager thread out of its loop
                    shutdown = true;
                    CacheMappedFiles.SaveCacheMap();
                    break;
                case 2: // Asset Change Event
                    timerSet = true;
                    // Manual-reset events stay signalled until reset, so these handlers reset
                    // before doing the work; otherwise the next wait would return the same index
                    // at once. A Set that arrives during the work is kept for the next wait.
                    _AssetChange.Reset();
                    ProcessUpdate();
                    break;
                case 3: // An asset is done.
                    timerSet = true;
                    _AssetDone.Reset();
                    SortAssets();
                    break;
                case 4: // CacheMapSignalEvent
                    timerSet = true;
                    CacheMappedFiles.SaveCacheMap();
                    break;
                case 5: // Main Deployment Change Event
                    timerSet = true;
                    // signal will trigger only if there is a new deployment signaled main - otherwise set to false - null check needed for unit tests
                    // which will not always sent the deployment stuff
                    if(_MainDeploymentChgEvent != null && _MainDeploymentChgEvent.Event != null)
                        _MainDeploymentChgEvent.Event.Reset(); // clear change flag
                    // The first-download state of the assets is reset before ProcessUpdate starts
                    // updates, and the deployment factory is told only after that.
                    _AssetList.ResetAssetsFirstDownloadSinceNewDeployment();
                    ProcessUpdate();
                    DeploymentStateFactory.MainDeploymentUpdated();
                    break;
                case 6: // Flush cached assets event
                    timerSet = true;
                    // reset flush event
                    if (_FlushCachedAssetsEvent.Event.WaitOne(0))
                    {
                        _FlushCachedAssetsEvent.Event.Reset();
                    }

                    FlushCachedAssets();
                    break;
                case 7: // Force Cleanup
                    // This case leaves timerSet false, so the caller exits the inner loop and
                    // recomputes the wait from the asset list.
                    _ForceCleanup.Reset();
                    _AssetCleanup.TriggerCleanup();
                    break;
                // The timer elapsed with no event signalled, so pending updates are started on
                // schedule.
                case WaitHandle.WaitTimeout: // wait timed out
                    ProcessUpdate();
                    timerSet = true;
                    break;
                default:
                    // Any result other than the listed indexes and the timeout stops the thread.
                    shutdown = true;
                    Logger.ErrorFormat("Hit a default option in AssetManager - CheckThreadHandles, waitResutlt: {0}.", result);
                    break;
            }
            
            TimeSpan time = (DateTime.UtcNow - timeTaken);
            // Example: a handler that ran 1200 ms gives 0, which means an immediate next check;
            // one that ran 250 ms gives 750.
            if (time.TotalMilliseconds > MAX_UPDATE_INTERVAL)
            {
                nextInterval = 0;
            }
            else
            {
                nextInterval = (int)(MAX_UPDATE_INTERVAL - (uint)time.TotalMilliseconds);
            }
            return timerSet;
        }

        /// <summary>
        /// Flushing, requeueing and then setting _ForceCleanup means the cleanup runs on a later
        /// pass of the wait loop, after the updates have started.
        /// </summary>
        private void FlushCachedAssets()
        {
            _AssetList.FlushCachedAssets();
            ProcessUpdate(); // immediately re-queue assets and refresh
            _ForceCleanup.Set(); // trigger cleanup after completed updates
        }

        /// <summary>
        /// Organize the asset list so that active assets are at the top. Inactive assets go to the bottom.
        /// </summary>
        protected void SortAssets()
        {
            try
            {
                // Exceptions from sorting are logged and swallowed, so a failed sort does not end
                // the asset thread through the loop's catch.
                _AssetList?.SortAssets();
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        /// <summary>
        /// Starts the pending updates of the asset list and removes the assets it drops from the cache map.
        /// </summary>
        protected void ProcessUpdate()
        {
            // start our updates
            List<CachedAsset> toRemove;
            // toRemove may come back null, and the cache map is null until the thread loads it, so
            // both are checked.
            _AssetList.ProcessUpdate(out toRemove);
            // Remove any old cached assets in our local map
            if (toRemove != null && CacheMappedFiles != null)
            {
                Log.Debug(string.Format("AssetManager ProcessUpdate() - removing {0} cached assets", toRemove.Count));
                foreach (CachedAsset asset in toRemove)
                {
                    CacheMappedFiles.Remove(asset);
                }
            }
        }

        protected int DetermineWaitTime()
        {
            // Without an asset list, -1 makes the thread wait for an event with no timeout.
            int res = -1;
            if(_AssetList != null)
                res = _AssetList.DetermineWaitTime();
            return res;
        }
        #endregion // Protected/Internals - Methods


        #region Global/Internals - Methods
        /// <summary>
        /// Has no effect until StartCleanupThread has created the cleanup worker.
        /// </summary>
        public void OldFile(string file)
        {
            if (_AssetCleanup != null)
            {
                _AssetCleanup.AddFile(file);
            }
        }

        /// <summary>
        /// Runs only once. _Disposed is set first so the wait loop stops at its next check, and
        /// then the shutdown event wakes the loop.
        /// </summary>
        public void Dispose()
        {
            if (!_Disposed)
            {
                _Disposed = true;

                try
                {
                    if (_ShutdownEvent != null)
                    {
                        _ShutdownEvent.Set();
                    }
                }
                catch (System.Exception)
                {
                    // do nothing - just attempting to make sure signal is set
                }

                // Signal a save of the cache map if the file is missing or older than the cleanup delay
                var timeBeforeStale = DateTime.UtcNow.AddMinutes(-DelayCleanupMinutes);
                DateTime lastWriteTime = File.GetLastWriteTimeUtc(CacheMapPath);
                int comparisonResult = DateTime.Compare(timeBeforeStale, lastWriteTime);
                // Example: with DelayCleanupMinutes at 10, a map written 15 minutes ago compares
                // as older and a save is signalled, while one written 3 minutes ago is left alone.
                if (!File.Exists(AssetManager.CacheMapPath) || comparisonResult >= 0)
                {
                    if (CacheMappedFiles != null)
                    {
                        CacheMappedFiles.SignalSave();
                    }
                }

                // The deployment state machine is stopped before waiting on the asset thread.
                DeploymentStateFactory.Stop();

                if (_AssetThread != null && _AssetThread.ThreadState != ThreadState.Stopped)
                {
                    try
                    {
                        // Waits up to one second for the thread and aborts it only when its state
                        // allows. Exceptions are ignored so disposal continues.
                        if (!_AssetThread.Join(1000))
                        {
                            if (MiscUtilityFunctions.CanThreadStateBeAborted(_AssetThread.ThreadState))
                            {
                                _AssetThread.Abort();
                            }
                        }
                    }
                    catch (System.Exception)
                    {
                        // do nothing - just attempting to make sure signal is set
                    }
                }

                // Dispose of all the things that are dispose-able
                _AssetList.Dispose();
                if (_AssetCleanup != null)
                {
                    _AssetCleanup.Dispose();
                }

                // Clearing the singleton here lets GetInstance build a new manager even when
                // Dispose was called directly rather than through Stop.
                _Mgr = null;
                if (CacheMappedFiles != null) // Can be null when deployment aborts because cms or assetmanager fail to open
                {
                    CacheMappedFiles.Dispose();
                    CacheMappedFiles = null;
                }
            }
        }

        /// <summary>
        /// Parse a dictionary of scripting attributes into an IAssetUrl - for use in deployment of a scripting object
        /// </summary>
        public IAssetUrl ParseScriptingAttributes(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            return AssetFactory.ParseScriptingAttributes(attributelist);
        }

        public IAssetUrl ParseScriptingAttributes(ConcurrentDictionary<string, string> attributelist)
        {
            return AssetFactory.ParseScriptingAttributes(attributelist);
        }

        /// <summary>
        /// Calls the cleanup worker directly rather than signalling the asset thread through
        /// _ForceCleanup.
        /// </summary>
        public void TriggerCleanup()
        {
            if (_AssetCleanup != null)
            {
                _AssetCleanup.TriggerCleanup();
            }
        }

        /// <summary>
        /// The exit and main deployment events stay null without a service container or an event
        /// service. AssetThreadFunc reads their Event property, so these subscriptions must succeed
        /// before the thread starts.
        /// </summary>
        public void ConfigureGlobalShutDownEvent()
        {
            IMCPSystemEventNotify eventSys = null;
            if (_GlobalServiceContainer != null)
            {
                eventSys = _GlobalServiceContainer.GetService<IMCPSystemEventNotify>();
            }

            if (eventSys != null)
            {
                eventSys.Subscribe("ApplicationExitingEvent", out _GlobalShutDownEvent);
                eventSys.Subscribe("DSMTranslation_Main", out _MainDeploymentChgEvent);
            }
        }

        /// <summary>
        /// Stores the host services and subscribes the flush, exit and main deployment events. It
        /// also picks a logger and overwrites the static tuning values, so it must be called before
        /// Start.
        /// </summary>
        public void SetHostServices(IMCPServiceContainer globalServiceContainer)
        {
            _GlobalServiceContainer = globalServiceContainer;
            DeploymentStateFactory.SGlobalServiceContainer = globalServiceContainer;

            _SystemEventNotify = _GlobalServiceContainer.GetService<IMCPSystemEventNotify>();
            _DataStore = _GlobalServiceContainer.GetService<IDataStore>();
            if (_SystemEventNotify != null)
            {
                _SystemEventNotify.Subscribe("FlushContentCache", out _FlushCachedAssetsEvent);
            }

            // Uses the container's DebugLog logger when one is registered, otherwise a logger of
            // the same name from the helper.
            Log = (ILog)_GlobalServiceContainer.GetService(typeof(ILog), "DebugLog");
            if (Log == null)
            {
                Log = MiscUtilityFunctions.GetLogger("DebugLog");
            }

            IDSItem valueItem;

            if (_DataStore.GetItem("UpdateExpiration", out valueItem) && valueItem != null)
            {
                if (valueItem.Payload is int)
                {
                    var alarmUpDateInterval = (int)valueItem.Payload;
                    // Values below one are raised to one minute, so a payload of 0 gives
                    // UpdateExpirationMinutes 1. A non-int payload keeps the default.
                    if (alarmUpDateInterval < 1)
                    {
                        alarmUpDateInterval = 1;
                    }
                    UpdateExpirationMinutes = alarmUpDateInterval;
                }
            }

            if (_DataStore.GetItem("CleanupInterval", out valueItem) && valueItem != null)
            {
                if (valueItem.Payload is int)
                {
                    var cleanupInterval = (int)valueItem.Payload;
                    if (cleanupInterval < 1)
                    {
                        cleanupInterval = 1; // 1 min minimum
                    }
                    // Stored in milliseconds: a payload of 5 becomes 300000.
                    AssetCleanupIntervalMs = cleanupInterval * 60 * 1000;
                }
            }

            if (_DataStore.GetItem("Linger", out valueItem) && valueItem != null)
            {
                if (valueItem.Payload is int)
                {
                    var delayCleanupTimeMinutes = (int)valueItem.Payload;
                    if (delayCleanupTimeMinutes < 1)
                    {
                        delayCleanupTimeMinutes = 1; // 1 min minimum
                    }
                    DelayCleanupMinutes = delayCleanupTimeMinutes;
                }
            }
            ConfigureGlobalShutDownEvent();

            // Default installer for caching deployment items
            globalServiceContainer.AddService(typeof(IQualificationFactory), new QualificationFactory());
            globalServiceContainer.AddService(typeof(IExpandedScriptHandlerDepot), ExpandedScriptHandlerDepot.GetInstance());

            // The cast expects the registered ISystemConfigHandler to be a SystemConfigHandler;
            // any other implementation throws InvalidCastException, and a null service skips the
            // copy.
            var systemConfigHandler = (SystemConfigHandler)globalServiceContainer.GetService<ISystemConfigHandler>();

            if (systemConfigHandler != null)
            {
                HttpFailureTimeout = systemConfigHandler.SystemConfigMain.CachedResourcesData.HttpFailureTimeout;
                MaxProbationCount = systemConfigHandler.SystemConfigMain.CachedResourcesData.MaxProbationCount;
                ProbationTime = systemConfigHandler.SystemConfigMain.CachedResourcesData.ProbationTime;
                JailTime = systemConfigHandler.SystemConfigMain.CachedResourcesData.JailTime;
            }
            TestDemeanorFactory.RunDemeanorFactoryTests();
        }
		#endregion // Global/Internals - Methods


		#region Testing E/S - Methods (1 methods)
		public void UpdateAssetCommanded(IAssetTicket ticket)
        {
            _AssetList.UpdateAssetCommanded(ticket);
        }
		#endregion // Testing E/S - Methods (1 methods)


		#region Helpers - Methods (1 methods)
		/// <summary>
		/// Does nothing before StartAssetManager creates the event; after that it wakes the thread,
		/// which runs ProcessUpdate.
		/// </summary>
		public void AssetChanged()
        {
            _AssetChange?.Set();
        }
		#endregion // Helpers - Methods (1 methods)


		#region IAssetDownloadManager Members (1 methods)
        /// <summary>
        /// Registers the URL with the asset list and returns a ticket. With forceUpdateNow, an
        /// update is commanded only when the ticket's storage already has a path or reports an
        /// error.
        /// </summary>
        public void Register(IAssetUrl url, out IAssetTicket ticket, bool forceUpdateNow = false)
        {
            _AssetList.Register(_SystemEventNotify, url, out ticket);
            if (forceUpdateNow)
            {
                if (!string.IsNullOrEmpty(ticket.Storage.Path) || ticket.Storage.IsError())
                {
                    UpdateAssetCommanded(ticket);
                }
            }
        }
		#endregion // IAssetDownloadManager Members (1 methods)
    }
}
