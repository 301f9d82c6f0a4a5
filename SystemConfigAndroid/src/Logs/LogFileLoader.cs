/*
 * Loads one day's log through a LogReader_Debug on a background thread, filters the loaded entries
 * by level, and exposes counts, progress and copies of the filtered entries. LoadLogEntries is the
 * entry point: for a new date or a forced reload it replaces the reader, opens the file for the
 * date and RollOverIndex, and starts a thread that reads segments until the reader reports it is
 * done, then filters. OnLoadLogFileComplete is raised after filtering, after a failed open, and
 * after a load error, and on the loaded path it runs on the loading thread. The flags
 * _LoggerFullyLoaded and _AbortLoggerLoading are shared between the caller's thread and the
 * loading thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using log4net;
using CommonShared;
using Common.Engine;

namespace SystemConfig.Logs
{
    public class LogFileLoader
    {
        public delegate void LoadLogFileCompleteDelegate();
        public LoadLogFileCompleteDelegate OnLoadLogFileComplete;
        /// <summary>
        /// Level filter that FilterLogs applies; LoadLogEntries overwrites it on every call, and
        /// Verbose and None both produce an empty filtered list.
        /// </summary>
        public FilterTypes CurrentFilter = FilterTypes.None;
        List<LogReader_Debug.LogEntry> _FilteredEntries = new List<LogReader_Debug.LogEntry>();
        /// <summary>
        /// Starts at the current UTC time, so the first LoadLogEntries call for any other value
        /// counts as a new date; the comparison is exact, so values one tick apart are treated as
        /// different dates.
        /// </summary>
        DateTime _LastLoadedDateTime = DateTime.UtcNow;
        public DateTime LastLoadedDateTime { get { return _LastLoadedDateTime; } }
        /// <summary>
        /// Passed to OpenFile along with the date when LoadLogEntries opens a reader; setting it
        /// has no effect until the next reload.
        /// </summary>
        int _RollOverIndex = 0;
        public int RollOverIndex { get { return _RollOverIndex; } set { _RollOverIndex = value; } }
        Thread _LoadingThread;
        LogReader_Debug _LogReader;
        ILog _Log;
        string _LogFolderLocation;

        /// <summary>
        /// Set by the loading thread once LoadSegment reports completion and cleared whenever the
        /// thread is disposed; entry loading, filtered results and refiltering all wait on it.
        /// </summary>
        bool _LoggerFullyLoaded = false;
        public bool LoggerFullyLoaded {  get { return _LoggerFullyLoaded; } }
        /// <summary>
        /// Checked by the loading loop between segments, so setting it lets the thread leave after
        /// its current LoadSegment call returns.
        /// </summary>
        bool _AbortLoggerLoading = false;
        public bool AbortLoggerLoading {  get { return _AbortLoggerLoading; } }

        public LogFileLoader(ILog logger, string folderLocation)
        {
            _Log = logger;
            _LogFolderLocation = folderLocation;
        }

        /// <summary>
        /// Acts as a toggle: with no thread or a stopped one it starts a new thread, but a thread
        /// in any other state is disposed and nothing starts. LoadLogEntries disposes the thread
        /// just before calling this, so on that path _LoadingThread is null and a thread always
        /// starts.
        /// </summary>
        void StartLogFileLoading()
        {
            if (_LoadingThread == null || _LoadingThread.ThreadState == ThreadState.Stopped)
                StartLogFileLoadingThread();
            else
                DisposeLogFileLoadingThread();
        }

        public void StopLogLoading()
        {
            DisposeLogFileLoadingThread();
        }

        #region events

        private void StartLogFileLoadingThread()
        {
            try
            {
                // Cleared before the thread starts, since DisposeLogFileLoadingThread leaves it
                // set and LoadLogs would otherwise exit at once.
                _AbortLoggerLoading = false;
                _LoadingThread = new Thread(new ParameterizedThreadStart(LogLoaderThreadFunc));
                _LoadingThread.Name = "Log Loading Thread";
                // A background thread does not keep the process alive if loading is still running
                // at shutdown.
                _LoadingThread.IsBackground = true;
                _LoadingThread.Priority = ThreadPriority.Normal;
                _LoadingThread.Start(this);
            }
            catch (Exception e)
            {
                if (_Log != null)
                    _Log.Error(e);
            }
        }

        /// <summary>
        /// Static entry point for the thread; the loader arrives as the start argument, and any
        /// other argument is ignored.
        /// </summary>
        static void LogLoaderThreadFunc(object instance)
        {
            var loader = instance as LogFileLoader;
            if (loader != null)
                loader.RunLoadLogs();
        }

        void RunLoadLogs()
        {
            LoadLogs();
        }

        void LoadLogs()
        {
            var hasCompletedLoading = false;
            try
            {
                // Each pass reads one segment; the loop ends on the pass after LoadSegment returns
                // true, or when an abort is requested between segments.
                while (!_AbortLoggerLoading && !hasCompletedLoading)
                {
                    if (!_LoggerFullyLoaded)
                        _LoggerFullyLoaded = _LogReader.LoadSegment();
                    else
                        hasCompletedLoading = true;
                }

                // Filtering runs on the loading thread, so OnLoadLogFileComplete fires from there
                // when loading finished normally; an aborted load skips it.
                if (_LoggerFullyLoaded)
                {
                    FilterLogs();
                }

                // An aborted load releases the reader's file here; a completed load does not close
                // it in this method.
                if (_AbortLoggerLoading)
                    _LogReader.CloseFile();
            }
            catch (Exception e)
            {
                if (_Log != null)
                    _Log.Error("Could not load Content Player Log", e);
                if (_LogReader != null)
                    _LogReader.CloseFile();
                // The callback is raised for a failure only when no abort was requested and
                // loading had not already finished.
                if (!_AbortLoggerLoading && !_LoggerFullyLoaded && OnLoadLogFileComplete != null)
                    OnLoadLogFileComplete();
                // Marks the loader as aborted after a failure; the next StartLogFileLoadingThread
                // clears it again.
                _AbortLoggerLoading = true;
            }
        }

        /// <summary>
        /// Stops the current load: raises the abort flag, gives the thread 100 ms to leave its
        /// loop, and aborts it if it is still alive after that. An Unstarted thread is skipped
        /// because Join needs a started thread. _LoggerFullyLoaded is cleared both before and after
        /// the wait, so a segment finishing during the join cannot leave it set.
        /// </summary>
        void DisposeLogFileLoadingThread()
        {
            _LoggerFullyLoaded = false;
            _AbortLoggerLoading = true;

            if (_LoadingThread != null && _LoadingThread.ThreadState != ThreadState.Unstarted)
            {
                try
                {
                    var res = _LoadingThread.Join(100);
                    if (!res && _LoadingThread.IsAlive)
                        _LoadingThread.Abort();
                }
                catch (Exception ex)
                {
                    if (_Log != null)
                        _Log.ErrorFormat("Could not dispose test connection thread of ZalvatroServicesConnectionMenu class. {0}", ex.Message);
                }
            }
            _LoggerFullyLoaded = false;
            _LoadingThread = null;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Creates the reader if none exists yet, then asks it about the file for dateTime at index
        /// 0; the out value is reduced by one and floored at zero, so a reported 3 returns 2 and a
        /// reported 0 returns 0.
        /// </summary>
        public int FindMaxOverFlowIndex(DateTime dateTime)
        {
            int maxRollOver = 0;

            if (_LogReader == null)
                _LogReader = new LogReader_Debug(_LogFolderLocation, _Log);
            _LogReader.DoesFileExist(dateTime, 0, out maxRollOver);
            --maxRollOver;
            if (maxRollOver < 0)
                maxRollOver = 0;

            return maxRollOver;
        }

        /// <summary>
        /// Returns true only when a reload was started, even if the file then failed to open. A
        /// same-date call without forceDateReload returns false and only refilters, and does
        /// nothing if loading has not finished. For example, a second call with the same date and a
        /// new filter type reapplies the filter to the entries already read.
        /// </summary>
        public bool LoadLogEntries(DateTime date, FilterTypes filterType = FilterTypes.All, bool forceDateReload = false)
        {
            bool pRes = false;
            CurrentFilter = filterType;
            bool isDayAlreadyLoaded = false;

            if (_LastLoadedDateTime.CompareTo(date) == 0)
                isDayAlreadyLoaded = true;
            else
                _LastLoadedDateTime = date;

            if (forceDateReload || !isDayAlreadyLoaded)
            {
                // The old thread is stopped before its reader is disposed, so the loop is not
                // partway through a segment on a reader that is going away.
                DisposeLogFileLoadingThread();
                if (_LogReader != null)
                {
                    _LogReader.Dispose();
                    _LogReader = null;
                }

                _LogReader = new LogReader_Debug(_LogFolderLocation, _Log);
                _FilteredEntries.Clear();

                // When OpenFile fails no thread starts; the filtered list stays empty and the
                // callback fires at once on the calling thread.
                if (_LogReader.OpenFile(date, _RollOverIndex))
                    StartLogFileLoading();
                else
                {
                    _FilteredEntries.Clear();
                    if (OnLoadLogFileComplete != null)
                        OnLoadLogFileComplete();
                }

                pRes = true;
            }
            else if (_LoggerFullyLoaded)
                FilterLogs(true);

            return pRes;
        }

        /// <summary>
        /// Rebuilds _FilteredEntries from the reader's entries for CurrentFilter, then raises
        /// OnLoadLogFileComplete; with forceReload false the list is left as it is and only the
        /// callback fires. Returns false without a callback when no reader exists.
        /// </summary>
        bool FilterLogs(bool forceReload = true)
        {
            if (_LogReader == null)
                return false;

            if (forceReload)
            {
                _FilteredEntries.Clear();

                switch (CurrentFilter)
                {
                    case FilterTypes.All:
                        // All takes a new copy of the reader's list, so the reader's own list is
                        // not shared with callers.
                        _FilteredEntries = new List<LogReader_Debug.LogEntry>(_LogReader.Entries);
                        break;
                    case FilterTypes.Error:
                        // The per-level count lets a level with no entries skip the scan; the
                        // match is an exact, case-sensitive comparison with the level text.
                        if (_LogReader.ErrorCount != 0)
                        {
                            for (int i = 0; i < _LogReader.Entries.Count; ++i)
                            {
                                if (_LogReader.Entries[i].Level == "ERROR")
                                    _FilteredEntries.Add(_LogReader.Entries[i]);
                            }
                        }
                        break;
                    case FilterTypes.Warning:
                        if (_LogReader.WarningCount != 0)
                        {
                            for (int i = 0; i < _LogReader.Entries.Count; ++i)
                            {
                                if (_LogReader.Entries[i].Level == "WARN")
                                    _FilteredEntries.Add(_LogReader.Entries[i]);
                            }
                        }
                        break;
                    case FilterTypes.Debug:
                        if (_LogReader.DebugCount != 0)
                        {
                            for (int i = 0; i < _LogReader.Entries.Count; ++i)
                            {
                                if (_LogReader.Entries[i].Level == "DEBUG")
                                    _FilteredEntries.Add(_LogReader.Entries[i]);
                            }
                        }
                        break;
                    case FilterTypes.Fatal:
                        if (_LogReader.FatalCount != 0)
                        {
                            for (int i = 0; i < _LogReader.Entries.Count; ++i)
                            {
                                if (_LogReader.Entries[i].Level == "FATAL")
                                    _FilteredEntries.Add(_LogReader.Entries[i]);
                            }
                        }
                        break;
                    case FilterTypes.Info:
                        if (_LogReader.InfoCount != 0)
                        {
                            for (int i = 0; i < _LogReader.Entries.Count; ++i)
                            {
                                if (_LogReader.Entries[i].Level == "INFO")
                                    _FilteredEntries.Add(_LogReader.Entries[i]);
                            }
                        }
                        break;
                    // Verbose and None add nothing, so GetFilteredEntries returns an empty list
                    // for them.
                    case FilterTypes.Verbose:
                        break;
                    case FilterTypes.None:
                        break;
                }
            }

            if (OnLoadLogFileComplete != null)
                OnLoadLogFileComplete();
            return true;
        }

        public void LoadEntry(LogReader_Debug.LogEntry entry)
        {
            // Forwarded only once loading has finished and the reader holds at least one entry.
            if (_LoggerFullyLoaded && _LogReader != null && _LogReader.Entries != null && _LogReader.Entries.Count > 0)
                if (_LogReader != null)
                    _LogReader.LoadEntry(entry);
        }

        public void UnloadEntry(LogReader_Debug.LogEntry entry)
        {
            if (_LoggerFullyLoaded && _LogReader != null)
                _LogReader.UnloadEntry(entry);
        }

        /// <summary>
        /// Progress comes straight from the reader and is 0 when there is no reader, as before the
        /// first load.
        /// </summary>
        public float GetLoadPercent()
        {
            float res = 0;
            if (_LogReader != null)
                res = _LogReader.GetLoadPercent();
            return res;
        }

        /// <summary>
        /// Each count getter returns 0 when there is no reader and otherwise the reader's own
        /// value.
        /// </summary>
        public int GetAllEntriesCount()
        {
            int res = 0;
            if (_LogReader != null && _LogReader.Entries.Count != 0)
                res = _LogReader.Entries.Count;
            return res;
        }

        public int GetErrorCount()
        {
            int res = 0;
            if (_LogReader != null && _LogReader.ErrorCount != 0)
                res = _LogReader.ErrorCount;
            return res;
        }

        public int GetWarningCount()
        {
            int res = 0;
            if (_LogReader != null && _LogReader.WarningCount != 0)
                res = _LogReader.WarningCount;
            return res;
        }

        public int GetDebugCount()
        {
            int res = 0;
            if (_LogReader != null && _LogReader.DebugCount != 0)
                res = _LogReader.DebugCount;
            return res;
        }

        public int GetFatalCount()
        {
            int res = 0;
            if (_LogReader != null && _LogReader.FatalCount != 0)
                res = _LogReader.FatalCount;
            return res;
        }

        public int GetInfoCount()
        {
            int res = 0;
            if (_LogReader != null && _LogReader.InfoCount != 0)
                res = _LogReader.InfoCount;
            return res;
        }

        /// <summary>
        /// Returns an empty list until loading finishes, then a fresh copy of each filtered entry
        /// made through CopyTo, so callers can change results without touching the loader's
        /// entries. The as cast yields the list only when T is LogReader_Debug.LogEntry; for any
        /// other T the result is null.
        /// </summary>
        public List<T> GetFilteredEntries<T>()
        {
            List<LogReader_Debug.LogEntry> res = new List<LogReader_Debug.LogEntry>();
            if (_LoggerFullyLoaded)
            {
                foreach (LogReader_Debug.LogEntry entry in _FilteredEntries)
                {
                    LogReader_Debug.LogEntry copyEntry = new LogReader_Debug.LogEntry();
                    entry.CopyTo(copyEntry);
                    res.Add(copyEntry);
                }
            }
            return res as List<T>;
        }

        #endregion
    }
}
