using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using RENRORIX.Contracts;
using CommonShared;
using ContentManager.Util;
using log4net;

namespace RENRORIX.RENRORIXDownload
{
    /// <summary>
    /// This object handles cleaning out the local cache. It manages its own thread that queues up files and cleans them
    /// after a timeout.
    /// </summary>
    internal class AssetCleanup : IDisposable
    {
        public bool FinishedCacheDirCleanup;
        public ICacheDataManager DataManager { get; set; }

        protected class ObsoleteFileElement
        {
            public string OldFile;
            public DateTime ObsoleteTime;
            public ObsoleteFileElement(string file)
            {
                OldFile = file;
                ObsoleteTime = DateTime.UtcNow;
            }
        }
        protected ConcurrentQueue<ObsoleteFileElement> _ObsoleteFiles = new ConcurrentQueue<ObsoleteFileElement>();
        /// <summary>
        /// The boolean flag used to determine if the Dispose method has been called.
        /// </summary>
        protected bool _Disposed;
        /// <summary>
        /// The event used to signal that the manager has been disposed and no further work should be done.
        /// </summary>
        protected ManualResetEvent _ShutdownEvent;
        /// <summary>
        /// The event used to signal that the cleanup thread should start cleaning files now.
        /// </summary>
        protected ManualResetEvent _CleanupNowEvent;
        /// <summary>
        /// The thread dedicated to cleaning asset files and cached data.
        /// </summary>
        private Thread _CleanupThread;
        /// <summary>
        /// The most recent time to clean up files. If a file is queued for deletion after this time, it will not be
        /// deleted.
        /// </summary>
        private DateTime _CleanCutoffTime;
        protected enum CleanupState
        {
            AssetFiles = 1,
            CachedData = 2,
        }

        /// <summary>
        /// Which cleanup runs next
        /// </summary>
        protected CleanupState _CleanupState = CleanupState.AssetFiles;
        private const int OneMinuteInMs = 1000 * 60;
        /// <summary>
        /// Cleanup frequency for Cached Data
        /// </summary>
        private const double DataCleanupIntervalMs = OneMinuteInMs * 1;
        /// <summary>
        /// Next time to delete a file
        /// </summary>
        protected DateTime _NextFileCleanupTime = DateTime.UtcNow;
        /// <summary>
        /// Next time to cleanup cached data
        /// </summary>
        protected DateTime _NextDataCleanupTime = DateTime.UtcNow;

        /// <summary>
        /// Queue a file to be deleted at the next cleanup time
        /// </summary>
        public void AddFile(String file)
        {
            // Only paths inside the asset cache folder are accepted, so queued deletes can never
            // reach other locations.
            if(!String.IsNullOrEmpty(file) && !_Disposed && file.StartsWith(AssetManager.AssetCacheFolder))
                _ObsoleteFiles.Enqueue(new ObsoleteFileElement(file));
        }

        /// <summary>
        /// Perform cleanup now
        /// </summary>
        public void TriggerCleanup()
        {
            if(_CleanupNowEvent != null)
                _CleanupNowEvent.Set();
        }

        /// <summary>
        /// Start the cleanup thread
        /// </summary>
        internal void Start(ManualResetEvent shutdownEvent)
        {
            _ShutdownEvent = shutdownEvent;
            _CleanupNowEvent = new ManualResetEvent(false);
            _CleanupThread = new Thread(CleanupThreadFunc) { Name = "Asset Cleanup Thread", Priority = ThreadPriority.BelowNormal };
            _CleanupThread.Start();
        }

        /// <summary>
        /// The thread function for the asset cleanup thread. This thread cleans the local asset cache of stale files.
        /// </summary>
        protected void CleanupThreadFunc()
        {
            // The thread is named in Start, so this only applies when the function is run on some
            // other thread.
            if(Thread.CurrentThread.Name == null)
                Thread.CurrentThread.Name = "Asset Cleanup Thread";

            WaitHandle[] handles = new WaitHandle[] { _ShutdownEvent, _CleanupNowEvent };
            var mustExit = false;
            #region Initial cache cleanup
            //This method removes the script cache files
            ClearScriptCache();
            // A missing cache map means no cached file can be matched to an entry, so the whole
            // asset cache is emptied instead of laundered.
            if(!File.Exists(AssetManager.CacheMapPath))
            {
                RemoveEntireCache();
            }
            else
                LaunderCacheDir();
            #endregion

            #region Event-driven and Timed Maintenance method
            try
            {
                // Dispose sets _CleanupNowEvent, which wakes the wait so this flag is seen
                // promptly.
                while(!_Disposed && !mustExit)
                {
                    int waitMilliseconds = DetermineWaitTime();
                    switch(MiscUtilityFunctions.WaitHandle_WaitAny(handles, waitMilliseconds))
                    {
                        //When the user or program closes out, _ShutdownEvent is triggered.
                        case 0:
                            mustExit = true;
                            break;
                        //When a cleanup is requested, _CleanupNowEvent is triggered.
                        case 1:
                            // The event is manual reset, so without Reset the wait would return at
                            // once and cleanup would run in a tight loop.
                            if(_CleanupNowEvent != null)
                                _CleanupNowEvent.Reset();
                            Cleanup(false);
                            break;
                        //Otherwise, the wait timed out and the scheduled cleanup runs
                        case WaitHandle.WaitTimeout:
                            // The state was chosen by DetermineWaitTime just before the wait, so
                            // the timeout runs whichever job that wait was timed for.
                            if(_CleanupState == CleanupState.AssetFiles)
                                Cleanup(true);
                            else
                                CleanupCachedData();
                            break;
                    }
                }
            }
            catch(Exception ex)
            {
                AssetManager.Log.Error("Exception in AssetCleanup CleanupThreadFunc", ex);
            }
            #endregion
        }

        /// <summary>
        /// Removes files from the asset cache folder that have no entry in the cache map.
        /// </summary>
        public void LaunderCacheDir()
        {
            if(AssetManager.ASSET_MESSAGES_VERBOSE)
                AssetManager.Log.Debug("AssetCleanup start LaunderCacheDir()");
            // Wash the asset cache folder of any file that has no entry in the cachemap.

            try
            {
                var cachedPathsFromMap = AssetManager.GetInstance().GetPathsOfCachedFiles();

                IO.EnsureDirectoryExists(AssetManager.AssetCacheFolder);

                if (!IO.IsDirectoryEmpty(AssetManager.AssetCacheFolder))
                {
                    foreach (FileInfo file in new DirectoryInfo(AssetManager.AssetCacheFolder).GetFiles())
                    {
                        try
                        {
                            // If it's not found in Map, just remove it from the cache folder.
                            var found = false;
                            foreach(var cpath in cachedPathsFromMap)
                            {
                                // Map paths are compared with bare file names, ignoring case, so
                                // entries are expected to hold names only.
                                if(string.Compare(cpath, file.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                                {
                                    found = true;
                                    // No need to keep checking
                                    break;
                                }
                            }

                            // The cache map file itself sits in the folder without a map entry and
                            // must survive laundering.
                            if(!found && string.Compare("CacheMap.xml", file.Name, StringComparison.CurrentCultureIgnoreCase) != 0)
                            {
                                if(AssetManager.ASSET_MESSAGES_VERBOSE)
                                    AssetManager.Log.Debug(string.Format("LaunderCacheDir - Deleting file not found in CacheMap: {0}", file.FullName));
                                file.Delete();
                            }
                        }
                        catch(Exception ex)
                        {
                            AssetManager.Log.Error("Error searching for or deleting the asset: " + file.FullName, ex);
                        }
                    }

                }
            } catch(Exception ex)
            {
                AssetManager.Log.Error("Error cleaning the asset cache folder at " + AssetManager.AssetCacheFolder, ex);
            } finally
            {
                // Set even after a failure so waiters are not held up by an error in laundering.
                this.FinishedCacheDirCleanup = true;
            }
        }

        /// <summary>
        /// This method removes all cached files obtained by the RENRORIXDownload module
        /// </summary>
        void RemoveEntireCache()
        {
            RemoveAllCacheFiles(AssetManager.AssetCacheFolder);
        }

        /// <summary>
        /// This method removes script cached files
        /// </summary>
        void ClearScriptCache()
        {
            RemoveAllCacheFiles(AssetManager.ScriptCacheFolder);
        }

        /// <summary>
        /// This method removes all cached files from an indicate folder
        /// </summary>
        void RemoveAllCacheFiles(string cachFolder)
        {
            try
            {
                IO.EnsureDirectoryExists(cachFolder);

                if (!IO.IsDirectoryEmpty(cachFolder))
                {
                    foreach (FileInfo file in new DirectoryInfo(cachFolder).GetFiles())
                    {
                        try
                        {
                            file.Delete();
                        }
                        catch (Exception ex)
                        {
                            AssetManager.Log.Error("Error deleting the asset: " + file.Name, ex);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                AssetManager.Log.Error("Error cleaning the asset cache folder at " + cachFolder, ex);
            }
        }

        /// <summary>
        /// Cleanup.
        /// </summary>
        private void Cleanup(Boolean delayCleanup)
        {
            // Short configured intervals are honoured as given; any interval of a minute or more
            // is capped to the one minute data interval.
            if(AssetManager.AssetCleanupIntervalMs < OneMinuteInMs)
                _NextFileCleanupTime = DateTime.UtcNow.AddMilliseconds(AssetManager.AssetCleanupIntervalMs);
            else
                _NextFileCleanupTime = DateTime.UtcNow.AddMilliseconds(DataCleanupIntervalMs);
            // A timed run only removes files queued at least DelayCleanupMinutes ago, while a
            // requested run removes everything queued up to now.
            DetermineMostRecentCleanTime(delayCleanup);

            List<ObsoleteFileElement> retryQueue = null;
            ObsoleteFileElement obsFile;
            while (_ObsoleteFiles.TryDequeue(out obsFile))
            {
                if (!RemoveOldFile(obsFile))
                {
                    if (retryQueue == null)
                        retryQueue = new List<ObsoleteFileElement>();
                    retryQueue.Add(obsFile);
                }
            }

            // Failed and too-recent entries go back in only after draining, otherwise TryDequeue
            // would keep handing them back in the same loop.
            if(retryQueue != null)
            {
                foreach (var item in retryQueue)
                    _ObsoleteFiles.Enqueue(item);
            }
        }

        private bool RemoveOldFile(ObsoleteFileElement obsoleteFile)
        {
            Boolean removedFile = false;
            try
            {
                // Files queued after the cutoff are kept and requeued, so a file needs one run
                // after its delay has passed before it is removed.
                if(obsoleteFile.ObsoleteTime.CompareTo(_CleanCutoffTime) < 0)
                {
                    var file = new FileInfo(obsoleteFile.OldFile);
                    if(file.Exists)
                        file.Delete();
                    // A file that is already gone still counts as removed so it leaves the queue.
                    removedFile = true;
                } else if(AssetManager.ASSET_MESSAGES_VERBOSE)
                    AssetManager.Log.Debug(String.Format("File ({0}) is lingering since obsolete time is {1} but removing files obsoleted prior to {2}.", obsoleteFile.OldFile, obsoleteFile.ObsoleteTime.ToLongTimeString(), _CleanCutoffTime.ToLongTimeString()));
            }
            catch(Exception e)
            {
                AssetManager.Log.Error("Error deleting the asset: " + AssetManager.AssetCacheFolder, e);
            }
            return removedFile;
        }

        private void DetermineMostRecentCleanTime(bool delayCleanup)
        {
            if(delayCleanup)
                _CleanCutoffTime = DateTime.UtcNow.AddMinutes(-AssetManager.DelayCleanupMinutes);
            else
                _CleanCutoffTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Determine which cleanup runs next and how long the cleanup thread waits for it.
        /// </summary>
        private int DetermineWaitTime()
        {
            int result;
            DateTime now = DateTime.UtcNow;
            // do asset files first
            if((_ObsoleteFiles.Any()) && (_NextFileCleanupTime <= _NextDataCleanupTime))
            {
                _CleanupState = CleanupState.AssetFiles;
                if(_NextFileCleanupTime > now)
                {
                    // The cast is safe in practice because both next times are at most one minute
                    // ahead, about 60000 ms.
                    result = (Int32)(_NextFileCleanupTime - now).TotalMilliseconds;
                }
                else
                {
                    result = 0;
                }
            }
            // else do data files
            else
            {
                _CleanupState = CleanupState.CachedData;
                if(_NextDataCleanupTime > now)
                {
                    result = (Int32)(_NextDataCleanupTime - now).TotalMilliseconds;
                }
                else
                {
                    result = 0;
                }
            }

            return result;
        }

        /// <summary>
        /// Clean up the cached data.
        /// </summary>
        private void CleanupCachedData()
        {
            // The next upkeep time is set before Maintenance runs so a throwing call does not make
            // the wait time zero forever.
            _NextDataCleanupTime = DateTime.UtcNow.AddMilliseconds(DataCleanupIntervalMs);
            if(DataManager != null)
                DataManager.Maintenance();
        }

        public void Dispose()
        {
            Disposing();
            // The finalizer is skipped once disposal has run, since Disposing would find nothing
            // left to do.
            GC.SuppressFinalize(this);
        }

        ~AssetCleanup()
        {
            Disposing();
        }

        /// <summary>
        /// Distpose of any resources being used.
        /// </summary>
        private void Disposing()
        {
            if(!_Disposed)
            {
                _Disposed = true;
                if(_CleanupNowEvent != null)
                {
                    _CleanupNowEvent.Set();
                    _CleanupNowEvent = null;
                }
                try
                {
                    // The thread gets 100 ms to exit on its own before being aborted, and only in
                    // states that allow abort.
                    if((_CleanupThread != null) && (_CleanupThread.ThreadState != ThreadState.Stopped)
                        && (!_CleanupThread.Join(100)) && MiscUtilityFunctions.CanThreadStateBeAborted(_CleanupThread.ThreadState))
                        _CleanupThread.Abort();
                } catch(Exception)
                {
                }
                _CleanupThread = null;
                // Setting the queue to null means AddFile must not reach it after disposal; the
                // _Disposed check there guards this.
                _ObsoleteFiles = null;
                _ShutdownEvent = null;
            }
        }
    }
}
