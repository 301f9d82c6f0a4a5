/*
 * Tracks one cached asset through a download state machine, decides on each scheduler pass whether
 * to update, wait or remove it, and publishes results to client tickets. CheckStatus reads the
 * active state. When the result is Update, ConfigureForDownload has already chosen a target path,
 * built a retriever and passed the asset to DownloadFactory. DownloadAction then runs that
 * retriever and routes the outcome to the new-file, not-modified, failed or exception handler.
 * DownloadAssetStorage receives each attempt, and _TicketAssetStorage, which is handed to every
 * ticket, changes only by a transfer or by setting its path and status code. NextActionTime, set
 * by interval, error-retry and expiration rules, drives both CheckStatus and the CompareTo
 * ordering.
 */
using System;
using System.IO;
using RENRORIX.Contracts;
using static Logging;
using System.Globalization;
using System.Text;

namespace RENRORIX.RENRORIXDownload.Assets
{
    /// <summary>
    /// Implements IComparable so a priority queue can order assets through CompareTo. Dispose only
    /// drops the demeanor reference.
    /// </summary>
    public class CachedAsset : IDisposable, IComparable
    {
        /// <summary>
        /// Static counter shared by all instances. The constructor pre-increments it, so the first
        /// asset's event name is Asset_1, the second Asset_2, and so on.
        /// </summary>
        protected static uint _InstanceNumber = 0;
        /// <summary>
        /// Milliseconds. CalcNextUpdateTime raises any nonzero interval below this to it: an
        /// interval of 500 gives a next action 3000 ms after the last download.
        /// </summary>
        public int MinimumUpdateInterval { get; } = 3000;
        /// <summary>
        /// DetermineFinalPath keeps only the last this-many characters of the original file name
        /// when building a cache file name.
        /// </summary>
        private const int MaxOriginalNameLength = 20;
        #region Variables
        /// <summary>
        /// Created by ConfigureForDownload and set back to null after DownloadAction or after a
        /// failed configuration. It is non-null only between those two calls.
        /// </summary>
        public IAssetRetriever _Retriever;                               // Retriever used by the download process
        private State _ActiveState;
        /// <summary>
        /// Set by ForceNewUpdate. It makes the not-modified, failed and exception handlers fire the
        /// update event even when the ticket data did not change. DownloadAction clears it after
        /// each attempt.
        /// </summary>
        private bool _SignalDownloadEvenOnNoChange;
        public AssetUrl OriginalUrl { get; set; }             // Original url of the asset, without dynamic url parameters filled in
        /// <summary>
        /// The constructor picks the Native or File medium. A new download fills it by
        /// TransferLocalData, while not-modified and failed downloads only reset its Path and
        /// StatusCode.
        /// </summary>
        public AssetStorage _TicketAssetStorage;                    // Remains with the CachedAsset object, gets copied to client tickets on demand
        protected IMCPSystemEventNotify _EventNotify;                    // Interface for triggering events
        /// <summary>
        /// Stays null for native demeanors or when no notifier was given, which is why every
        /// trigger uses the null-conditional call.
        /// </summary>
        protected IMCPSystemEvent _AssetUpdatedEvent;                     // Interface for connecting a callback
        /// <summary>
        /// Built once in the constructor from OriginalUrl. Dispose sets it to null.
        /// </summary>
        public IAssetDemeanor _Demeanor;                              // Contains behavior type
        protected object _DataLockObject = new object();          // Use lock around data operations
        // calc next action -  wait copy download all cause this and need the same state
        public static object ActiveStateLock = new object();
        /// <summary>
        /// Named CompareTo results. A negative value sorts this asset ahead, and a positive value
        /// sorts the other asset ahead.
        /// </summary>
        private const int ThisAssetFirst = -1;
        private const int OtherAssetFirst = 1;
        private const int AssetsEqual = 0;
        /// <summary>
        /// Counts consecutive failures that got the short retry delay. It is reset to zero after
        /// any successful download, and after two failures CalcNextUpdateTimeAfterError switches to
        /// jail or probation delays.
        /// </summary>
        private int _ErrorRetryCount = 0;
        /// <summary>
        /// Starts at DateTime.MinValue, but the constructor immediately sets it to the current UTC
        /// time.
        /// </summary>
        private DateTime _nextActionTime = new DateTime();
        /// <summary>
        /// Start of the current expiration countdown. SetActiveState moves it to now on a state
        /// change unless the asset is leaving WaitExpiration or DownloadingExpiration, so a
        /// download during expiration does not restart the countdown.
        /// </summary>
        private DateTime _WaitExpireStartTime = DateTime.UtcNow;
        /// <summary>
        /// Path of the last download accepted as new content. Not-modified and failed downloads
        /// point the ticket back at it. When it is empty or the file is gone, HTTP downloads drop
        /// the stored modification time.
        /// </summary>
        private string _LastSuccessfulFile = string.Empty;
        #endregion Variables

        #region Property
        protected State ActiveState
        {
            // Reads are not locked; only the setter takes the static ActiveStateLock.
            get { return _ActiveState; }
            set { lock (ActiveStateLock) { _ActiveState = value; } }
        }
        /// <summary>
        /// Working storage for the download in progress. For the File medium, ConfigureForDownload
        /// gives it a fresh unique path on every attempt.
        /// </summary>
        public CachedAssetStorage DownloadAssetStorage { get; set; }                // For downloader process
        /// <summary>
        /// Unique per instance, from the static counter. Both the update event and each ticket's
        /// event subscribe under this name.
        /// </summary>
        protected string _SystemEventName { get; set; }
        public bool IsDownloadAction
        {
            // True while a download is configured and not yet returned to a wait state.
            get { return (ActiveState == State.DownloadingExpiration || ActiveState == State.Downloading); }
        }    // Currently downloading
        public AssetStorage SaveAssetStorage => _TicketAssetStorage;                      // load tickets file data
        public AssetUrl SaveUrlData => OriginalUrl;
        public string SaveKey { get; set; }                      // cache map lookup key
        /// <summary>
        /// True when the transport is unknown or a GET request and the total path looks like a
        /// local, relative or device path (see IsFile). ConfigureForDownload keeps the file
        /// extension only in that case.
        /// </summary>
        public bool IsFileSystemDownload => (OriginalUrl.IsTransportUnknown() ||
                                             OriginalUrl.IsTransportGetRequest()) &&
                                            IsFile(OriginalUrl.PathTotal);

        #endregion Property

        #region New

        public CachedAsset(IAssetUrl url, IMCPSystemEventNotify eventNotify)
        {
            // Runs before any subscription so that Subscribe and later GetNewTicketInternal calls
            // all use the same name.
            _SystemEventName = string.Format("Asset_{0}", ++_InstanceNumber);
            SetNextActionNow();
            // The field already defaults to NotStarted, so this call changes neither the state nor
            // _WaitExpireStartTime.
            SetActiveState(State.NotStarted);
            OriginalUrl = new AssetUrl(url);
            _EventNotify = eventNotify;
            // The demeanor is chosen from the copied URL, and that choice decides whether the
            // asset is ever downloaded.
            _Demeanor = DemeanorFactory.Create(this, OriginalUrl);
            if (typeof(DemeanorNative) == _Demeanor.GetType())
            { // Lazy! skips AssetRetrieverFactory.cs switch and all that it calls including RENRORIX.WebServiceClient 
                // If url is an IAssetUrl that is not an AssetUrl, path is null and the native
                // storage gets a null path.
                string path = (url as AssetUrl)?.PathTotal;
                _TicketAssetStorage = new AssetStorage(AssetStorageMedium.Native) { Path = path, StatusCode = 0 };
                // Native assets start directly in WaitInterval with status 0. They never
                // subscribe, so _AssetUpdatedEvent stays null for them.
                SetActiveState(State.WaitInterval);
            }
            else
            {
                // With no notifier nothing is subscribed and update events are skipped silently.
                _EventNotify?.Subscribe(_SystemEventName, out _AssetUpdatedEvent);
                _TicketAssetStorage = new AssetStorage(AssetStorageMedium.File);
            }

            // The download storage is built from the ticket storage, so both start with the same
            // medium.
            DownloadAssetStorage = new CachedAssetStorage(_TicketAssetStorage);
        }

        protected string DetermineFinalPath(string expandedPath, bool noFileExtension)
        {
            string shortOriginalName;
            try
            {
                if (string.IsNullOrEmpty(expandedPath))
                {
                    // With no path there is no original name, so a second random name stands in
                    // for it.
                    shortOriginalName = Path.GetFileNameWithoutExtension(Path.GetRandomFileName());
                }
                else
                {
                    // Relative strings also parse here. Uri.LocalPath throws
                    // InvalidOperationException for a relative Uri, which sends those to the
                    // ToString fallback.
                    if (Uri.TryCreate(expandedPath, UriKind.RelativeOrAbsolute, out var result) == true)
                    {
                        try
                        {
                            shortOriginalName = Path.GetFileName(result.LocalPath);
                        }
                        catch (InvalidOperationException)
                        {
                            shortOriginalName = Path.GetFileName(result.ToString());
                        }
                    }
                    else
                    {
                        // Strings that are not URIs at all are treated as plain file paths.
                        shortOriginalName = Path.GetFileName(expandedPath);
                    }
                }
            }
            catch (Exception)
            {
                shortOriginalName = Path.GetFileNameWithoutExtension(Path.GetRandomFileName());
            }
            // If the path ends in a separator, the name is empty here and the result is just the
            // random prefix plus the underscore.
            if (shortOriginalName.Length > MaxOriginalNameLength)
            {
                // Takes the end of the name rather than the start so that the extension survives
                // truncation.
                shortOriginalName = shortOriginalName.Substring(shortOriginalName.Length - MaxOriginalNameLength, MaxOriginalNameLength);
            }
            string finalFileName = Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + "_" + shortOriginalName;
            if (noFileExtension)
            {
                // Removes everything after the last dot, so the original extension is dropped but
                // the random prefix stays.
                finalFileName = Path.GetFileNameWithoutExtension(finalFileName);
            }
            return Path.Combine(AssetManager.AssetCacheFolder, finalFileName);

        }
        #endregion New

        #region CheckStatus
        ///  @brief CheckStatus decides the next action for the asset.
        ///  @param time OnUpdate - CheckStatus has a side effect of changing the timer those with lower timer always go firsttimer
        ///  @return Update, Remove, Wait 
        /// 
        /// Update is done for the first one of the list with Update.  Then the loop runs through all of the Updates.  Then goes to sleep
        /// Sleep looks for on log entries to be generated by downloads, so if all are "wait", the download use
        /// General concept is a standard update every X.
        /// WaitToExpire waits Y before expiring every X
        /// Expired and stale, are optional.
        /// 
        ///  Decision are based on the asset._Demeanor (see EnumeratedTypes.UpdateBehavior).  The behavior selects the relevant conditions needed to make a decision on the next action (Update,Wait, or Remove).  
        ///	 WaitInterval and WaitExpiration relate to the ActiveState (see internal EnumeratedTypes.State) of the asset and behavior predicate needed to make a decision.
        ///	 The other states are not likely to apply to the conditions for decisions on different updates in the list.  The states define the real situation no matter what the caller things.  Although, it is the caller responsibility to avoid conflicting calls.
        ///	 The NotStarted state does not need an updateRequired predicate.  The reason is that it will be selected on the first call and will never occur later.  All the other choices will have at least a time or update request check needed.
        public Status CheckStatus(ref DateTime compareTime)    // decides if something needs to be downloaded
        {
            // Defaults to Wait. Only the NotStarted, WaitInterval, WaitExpiration and Stale
            // branches can change the result, and compareTime is only read, never changed.
            Status ret = Status.Wait;
            // The whole decision, including ConfigureForDownload and the state changes it makes,
            // runs under the data lock. GetTicket, UpdateNow and the signal methods therefore
            // cannot interleave with it.
            lock (_DataLockObject)
            {
                switch (ActiveState)
                {
                    case State.NotStarted:
                        ret = DetermineWhenNotStated(ref compareTime);
                        break;
                    case State.WaitInterval:
                        // Entering WaitExpiration from WaitInterval restarts _WaitExpireStartTime.
                        // The recalculation then caps the next action at the expiration deadline,
                        // and the update check below already uses that capped time.
                        if (_Demeanor.EligibleForCleanup)
                        {
                            SetActiveState(State.WaitExpiration);
                            CalcNextUpdateTime();
                        }
                        // GetTimeUntilNextUpdate returns 0 once NextActionTime is at or before
                        // compareTime, so Update fires on the first pass at or after the scheduled
                        // time.
                        if (_Demeanor.UpdateRequired() && GetTimeUntilNextUpdate(ref compareTime) == 0)
                        {
                            ret = Status.Update;
                        }
                        break;
                    case State.WaitExpiration:
                        // Whole minutes, truncated: 14.9 minutes counts as 14.
                        int deltaTime = (int)(DateTime.UtcNow - _WaitExpireStartTime).TotalMinutes;
                        if (deltaTime >= AssetManager.UpdateExpirationMinutes)
                        {
                            // On expiry no update is attempted in this pass. Instead the Stale
                            // timer is set either to now or to the point where the app has run
                            // long enough.
                            SetActiveState(State.Stale);
                            if (AssetManager.MinimumAppRunningExpired())
                            {
                                SetNextActionNow();  // sooner than waiting for app to be running for a while
                            }
                            else
                            {
                                SetTimeToAppRunningLongEnough();
                            }
                        }
                        else if (_Demeanor.UpdateRequired() && GetTimeUntilNextUpdate(ref compareTime) == 0)
                        {
                            ret = Status.Update;
                        }
                        break;
                    case State.Stale:
                        // A stale asset is removed only after the minimum app running time has
                        // passed; before that CheckStatus keeps returning Wait.
                        if (AssetManager.MinimumAppRunningExpired())
                        {
                            ret = Status.Remove;
                            if (_TicketAssetStorage.Medium == AssetStorageMedium.File)
                            {
                                AssetManager.GetInstance().OldFile(_TicketAssetStorage.Path);
                                if (AssetManager.ASSET_MESSAGES_VERBOSE)
                                {
                                    Logger.DebugFormat("DCA- Removing Stale Asset: {0}", OriginalUrl);
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
                // Update survives only if ConfigureForDownload moved the state, created a
                // retriever and registered with DownloadFactory. Otherwise the pass reports Wait.
                if (ret == Status.Update && !ConfigureForDownload())
                {
                    ret = Status.Wait;
                }
            }
            return ret;
        }

        public void SetActiveStateToWait()
        {
            // Assets already in the expiration countdown go back to WaitExpiration; every other
            // state goes to WaitInterval.
            if (ActiveState == State.DownloadingExpiration || ActiveState == State.WaitExpiration)
            {
                SetActiveState(State.WaitExpiration);
            }
            else
            {
                SetActiveState(State.WaitInterval);
            }
        }

        protected void SetActiveState(State activeState)
        {
            // Setting the same state is a no-op, so the countdown start is not touched.
            if (!(ActiveState == activeState))
            {
                // Example: WaitInterval to WaitExpiration stamps the start time. WaitExpiration to
                // DownloadingExpiration to WaitExpiration keeps the first stamp, so the expiry is
                // counted from the first entry.
                if (!(ActiveState == State.WaitExpiration || ActiveState == State.DownloadingExpiration))
                {
                    _WaitExpireStartTime = DateTime.UtcNow;
                }
                ActiveState = activeState;
            }
        }

        protected bool ConfigureForDownload()
        {
            bool ret = false;
            try
            {
                if(AssetManager.ASSET_MESSAGES_VERBOSE)
                {
                    Logger.DebugFormat("DCA- Configure for download url: {0}", OriginalUrl.GetPathDisplayString());
                }
                // Expiration-side states download as DownloadingExpiration, so
                // SetActiveStateToWait later returns them to WaitExpiration.
                if (ActiveState == State.WaitExpiration || ActiveState == State.Stale)
                {
                    SetActiveState(State.DownloadingExpiration);
                }
                else if (WaitingForNextAction() || ActiveState == State.NotStarted)
                {
                    SetActiveState(State.Downloading);
                }
                else
                {
                    // Reached in Downloading and DownloadingExpiration, so a second configuration
                    // cannot start while a download is already set up.
                    return (ret);
                }
                string path = OriginalUrl.PathTotal;
                // A File download gets a new unique path each time, so the previous good file in
                // _LastSuccessfulFile is not overwritten before the new result is judged. A
                // Network download has its data cleared instead.
                if (DownloadAssetStorage.Medium == AssetStorageMedium.File)
                {
                    DownloadAssetStorage.Path = DetermineFinalPath(path, !IsFileSystemDownload);
                }
                else if(DownloadAssetStorage.Medium == AssetStorageMedium.Network)
                {
                    DownloadAssetStorage.Data = String.Empty;
                }
                AssetRetrieverFactory create = new AssetRetrieverFactory();
                _Retriever = create.CreateRetriever(this);
                if (_Retriever is IHttpAssetRetriever)
                {
                    // A stored modification time is kept only when a previous good file still
                    // exists. When it is cleared, DownloadAction keeps compareResult at -1, and
                    // any returned LastModified is then treated as new content.
                    if (!DownloadAssetStorage.LastModifiedTime.HasValue || String.IsNullOrEmpty(_LastSuccessfulFile) ||
                        !File.Exists(_LastSuccessfulFile))  // the three checks are assumed to be true for a valid request
                    {
                        DownloadAssetStorage.LastModifiedTime = null;
                    }
                }
                DownloadFactory.UpdateAsset(this);
                ret = true;
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Could not download file, Path: {0}, DynamicURL{1}", OriginalUrl.GetPathDisplayString(), OriginalUrl.GetDynamicUrlDisplayString()), e);
                SetActiveStateToWait();
                CalcNextUpdateTime();
                _Retriever = null;
            }
            return (ret);
        }

        protected bool IsFile(string path)
        {
            bool ret = false;
            // Paths containing invalid path characters are never treated as files.
            char[] invalidPathChars = Path.GetInvalidPathChars();
            if (!string.IsNullOrEmpty(path) && path.IndexOfAny(invalidPathChars) < 0)
            {
                if (Uri.TryCreate(path, UriKind.RelativeOrAbsolute, out var uri2))
                {
                    ret = !uri2.IsAbsoluteUri || uri2.IsFile;
                }
                if (uri2 == null)
                {
                    // When parsing fails, only strings starting with the \\. device prefix count
                    // as files.
                    ret = path.StartsWith("\\\\.");
                }
            }
            return (ret);
        }

        #endregion CheckStatus
        #region DownloadedProcess
        // See EnumeratedTypes.Status cases for documentation
        public void DownloadAction()
        {
            // Runs the retriever that ConfigureForDownload created. Without one, the null
            // reference exception is caught and logged by DownloadFileException as a download with
            // no asset retriever.
            try
            {
                if (AssetManager.ASSET_MESSAGES_VERBOSE)
                {
                    Logger.DebugFormat("DCA- start download for url: {0}", OriginalUrl.GetPathDisplayString());
                }
                DownloadAssetStorage.AssetRetrievalAttempt();
                _Retriever.GetAsset(AssetManager.ShutDownEvent());
                DownloadAssetStorage.StatusCode = _Retriever.StatusCode;
                // A null Success counts as failure.
                if (_Retriever.Success ?? false)
                {
                    _Demeanor.AssetWasDownloaded();
                    DownloadAssetStorage.ResetProbationAndJail();
                    _ErrorRetryCount = 0;
                    // Stays -1 when either time is missing. Example: stored 10:00 and returned
                    // 10:00 gives 0, which counts as new; stored 10:05 and returned 10:00 gives 1,
                    // which counts as not modified. If the retriever returns no LastModified, the
                    // not-modified path is always taken.
                    int compareResult = -1;
                    if (_Retriever.LastModified != null)
                    {
                        if (DownloadAssetStorage.LastModifiedTime != null)
                        {
                            DateTime dt = (DateTime)DownloadAssetStorage.LastModifiedTime;
                            compareResult = dt.CompareTo(_Retriever.LastModified);
                        }
                        // The returned time replaces the stored one before the outcome is chosen,
                        // so the next comparison uses this response's time.
                        DownloadAssetStorage.LastModifiedTime = _Retriever.LastModified;
                    }
                    // Stamped before CalcNextUpdateTime so that the next interval is measured from
                    // this download.
                    DownloadAssetStorage.LastDownloadedTime = DateTime.UtcNow;
                    CalcNextUpdateTime();
                    if (compareResult <= 0 && _Retriever.LastModified != null)
                    {
                        DownloadFileNew();
                    }
                    else
                    {
                        DownloadedFileNotModified();
                    }
                }
                else
                {
                    DownloadFileFailed();
                }
            }
            catch (Exception e)
            {
                DownloadFileException(e);
            }
            finally
            {
                // The retriever is dropped and AssetManager is notified on every outcome,
                // including exceptions.
                _Retriever = null;
                AssetManager.NotifyAssetDone(this);
            }
            // One forced signal covers exactly one download attempt.
            _SignalDownloadEvenOnNoChange = false;
        }

        private void DownloadedFileNotModified()
        {
            if (AssetManager.ASSET_MESSAGES_VERBOSE)
            {
                Logger.DebugFormat("DCA- Download has a not modified status for url: {0}", OriginalUrl.GetPathDisplayString());
            }
            // The download time is copied even when nothing else changes.
            _TicketAssetStorage.LastDownloadedTime = DownloadAssetStorage.LastDownloadedTime;
            // Without a force, the event fires only if the status code changed or the ticket does
            // not already point at the last good file. This avoids repeated notifications for
            // unchanged content.
            if (_SignalDownloadEvenOnNoChange || _TicketAssetStorage.StatusCode != _Retriever.StatusCode ||
                !Equals(_TicketAssetStorage.Path, _LastSuccessfulFile))
            {
                _TicketAssetStorage.Path = _LastSuccessfulFile;
                _TicketAssetStorage.StatusCode = _Retriever.StatusCode;
                _AssetUpdatedEvent?.TriggerEvent();
            }
            if (_Demeanor.StoreInCacheMap)
            {
                AssetManager.UpdateCachedMap(this);
            }
        }

        private void DownloadFileNew()
        {
            if (AssetManager.ASSET_MESSAGES_VERBOSE)
            {
                Logger.DebugFormat("DCA- Download a new file url: {0}", OriginalUrl.GetPathDisplayString());
            }
            // The newly downloaded path becomes the last good file, and the file it replaces is
            // handed to AssetManager.OldFile.
            string oldFilePath = _LastSuccessfulFile;
            _LastSuccessfulFile = DownloadAssetStorage.Path;
            if (_TicketAssetStorage.Medium == AssetStorageMedium.File)
            {
                AssetManager.GetInstance().OldFile(oldFilePath);
                if (AssetManager.ASSET_MESSAGES_VERBOSE)
                {
                    Logger.DebugFormat("DCA- Deleting previous (last good file): {0}", oldFilePath);
                }
            }
            // The whole download storage is copied into the ticket storage before the event fires,
            // so listeners see the new path and status.
            TransferLocalData();
            _AssetUpdatedEvent?.TriggerEvent();
            if (_Demeanor.StoreInCacheMap)
            {
                AssetManager.UpdateCachedMap(this);
            }
        }

        private void DownloadFileFailed()
        {
            if (AssetManager.ASSET_MESSAGES_VERBOSE)
            {
                Logger.DebugFormat("DCA- Download failed for url: {0}", OriginalUrl.GetPathDisplayString());
            }
            // Every failure adds to probation before CalcNextUpdateTimeAfterError decides between
            // quick retry, probation and jail.
            DownloadAssetStorage.PutAssetOnProbation(AssetManager.MaxProbationCount);
            _Retriever.LocalStorage = null;

            int assetTransferStatus = _Retriever.StatusCode;
            // A status code of -1 is reported as AssetManager.UNKNOWN_DOWNLOAD_ERROR_CODE.
            if (assetTransferStatus == -1)
            {
                assetTransferStatus = AssetManager.UNKNOWN_DOWNLOAD_ERROR_CODE;
            }
            // The ticket keeps serving the last good file. Repeated failures with the same status
            // change nothing and raise no event unless forced.
            if (_SignalDownloadEvenOnNoChange || _TicketAssetStorage.StatusCode != assetTransferStatus)
            {
                _TicketAssetStorage.Path = _LastSuccessfulFile;
                _TicketAssetStorage.StatusCode = assetTransferStatus;
                _AssetUpdatedEvent?.TriggerEvent();
            }
            if (AssetManager.ASSET_MESSAGES_VERBOSE)
            {
                Logger.DebugFormat("Asset Failure: status = {0}:  Url = {1} \nDynamicURL: {2}\nUser:{3}",
                     assetTransferStatus,
                     OriginalUrl.GetPathDisplayString(),
                     OriginalUrl.GetDynamicUrlDisplayString(),
                     OriginalUrl.User);
            }
            CalcNextUpdateTimeAfterError();
        }

        private void DownloadFileException(Exception ex)
        {
            if (AssetManager.ASSET_MESSAGES_VERBOSE)
            {
                Logger.DebugFormat("DCA- Download had an exception when processing url: {0}", OriginalUrl.GetPathDisplayString());
            }
            // Same probation and retry scheduling as a failed download. The ticket storage is left
            // as it was, and an event fires only when forced.
            DownloadAssetStorage.PutAssetOnProbation(AssetManager.MaxProbationCount);
            CalcNextUpdateTimeAfterError();
            if (_Retriever != null)
            {
                Logger.Error(string.Format("Could not download file, {0}", _Retriever.Url.GetPathDisplayString()), ex);
            }
            else
            {
                Logger.Error("Could not download file with no asset retriever.", ex);
            }
            if (_SignalDownloadEvenOnNoChange)
            {
                _AssetUpdatedEvent?.TriggerEvent();
            }
        }

        protected void TransferLocalData()
        {
            _TicketAssetStorage.TransferDataFrom(DownloadAssetStorage);
        }

        #endregion DownloadedProcess
        #region DestroyObject

        /// <summary>
        /// Methods that use _Demeanor without a null check, such as CheckStatus and
        /// CalcNextUpdateTime, must not run after this.
        /// </summary>
        public void Dispose()
        {
            _Demeanor = null;
        }

        #endregion DestroyObject
        #region ReOrder
        //
        // Function: CompareTo = orders assets for the priority queue
        //
        // Notes:  Turns out you only want to trigger in the WaitInterval, WaitExpiration, or Stale.  Stale is special because its set to expire.  Do not need to
        // download, but needs to be cleaned up and removed from hold. Worked things out that you do not want to do an update check unless you are in the wait.
        // Earlier every downloading asset was rechecked. STATIC_IMAGE ran two downloads unnecessarily.
        //
        public int CompareTo(object obj) // used for priority queue
        {
            // Order: NotStarted assets first, then waiting assets by earliest NextActionTime, then
            // downloading assets as equal. Example: waiting A due at 10:00 against waiting B due
            // at 10:05 gives -1, so A comes first. A non-CachedAsset argument also gives -1.
            int ret = -1;
            CachedAsset other = obj as CachedAsset;
            if (other == null)
            {
                ret = -1;
            }
            else if (ActiveState == State.NotStarted)
            {
                // Two NotStarted assets are equal. A NotStarted asset against any started asset
                // keeps the default -1.
                if (other.ActiveState == State.NotStarted)
                {
                    ret = 0;
                }
            }
            else
            {
                if (other.ActiveState == State.NotStarted)
                {
                    return (AssetsEqual + OtherAssetFirst); // to calm codacy from being upset
                }
                // A waiting asset sorts ahead of one that is downloading, and a downloading one
                // sorts behind a waiting one.
                if (WaitingForNextAction())
                {
                    if (other.WaitingForNextAction())
                    {
                        ret = NextActionTime.CompareTo(other.NextActionTime);
                    }
                    else
                    {
                        ret = -1;
                    }
                }
                else if (other.WaitingForNextAction())
                {
                    ret = 1;
                }
                else
                {
                    ret = 0;
                }
            }
            return (ret);
        }

        protected bool WaitingForNextAction()
        {
            // Stale counts as waiting because its NextActionTime decides when CheckStatus removes
            // it.
            return (ActiveState == State.WaitInterval || ActiveState == State.WaitExpiration || ActiveState == State.Stale);
        }

        #endregion ReOrder
        #region Interface

        public IAssetTicket GetTicket(IAssetUrl url, out bool changedAsset)
        {
            changedAsset = false;
            IAssetTicket ret;
            lock (_DataLockObject)
            {
                // The ticket is created before any state change, from the storage as it stands
                // now.
                ret = GetNewTicketInternal();
                // Requesting an asset that is expiring or stale revives it: it takes the
                // requester's behavior and interval, becomes due now and returns to WaitInterval.
                if (ActiveState == State.Stale || ActiveState == State.WaitExpiration)
                {
                    OriginalUrl.BehaviorInt = url.BehaviorInt;
                    ModifyUpdateInterval(url.UpdateIntervalString);
                    SetNextActionNow();
                    SetActiveState(State.WaitInterval);
                    changedAsset = true;
                }
                // A download running under expiration is downgraded so that it finishes into
                // WaitInterval instead of WaitExpiration.
                if (ActiveState == State.DownloadingExpiration)
                {
                    SetActiveState(State.Downloading);
                }
                else if (OriginalUrl.UpdateInterval != url.UpdateInterval)
                {
                    // ModifyUpdateInterval locks _DataLockObject again. Monitor allows the same
                    // thread to re-enter the lock.
                    ModifyUpdateInterval(url.UpdateIntervalString);
                    changedAsset = true;
                }
                // The dynamic URL is replaced only when both the stored and the requested URLs
                // have a server path. An empty requested server path is just logged.
                if (!string.IsNullOrEmpty(OriginalUrl.PathServer))
                {
                    if (string.IsNullOrEmpty(url.PathServer))
                    {
                        if (AssetManager.ASSET_MESSAGES_VERBOSE)
                        {
                            Logger.DebugFormat("trying to change original url: {0} to empty url.Path", OriginalUrl.GetPathDisplayString());
                        }
                    }
                    else if (!string.Equals(url.DynamicUrlString, OriginalUrl.DynamicUrlString))
                    {
                        OriginalUrl.DynamicUrlString = url.DynamicUrlString;
                        changedAsset = true;
                    }
                }

            }
            return (ret);
        }
        #endregion Interface

        #region Ticket

        public IAssetTicket GetNewTicket()
        {
            lock (_DataLockObject)
            {
                return (GetNewTicketInternal());
            }
        }

        /// <summary>
        /// Callers must hold _DataLockObject. With a notifier, the demeanor records the request,
        /// and non-native assets get a fresh event subscription for the ticket. Otherwise the
        /// ticket's event is null.
        /// </summary>
        protected IAssetTicket GetNewTicketInternal()
        {
            IMCPSystemEvent clientTicketTriggered = null;
            if (_EventNotify != null)
            {
                _Demeanor.RequestedTicket();
                if( typeof(DemeanorNative) != _Demeanor?.GetType() )
                    _EventNotify.Subscribe(_SystemEventName, out clientTicketTriggered);
            }
            if (AssetManager.ASSET_MESSAGES_VERBOSE)
            {
                Logger.DebugFormat("DCA- New Ticket for original url: {0}", OriginalUrl.GetPathDisplayString());
            }
            // The ticket holds only a weak reference back to this asset, so tickets do not keep it
            // from being collected.
            return new AssetTicket( _TicketAssetStorage, clientTicketTriggered, OriginalUrl?.PathTotal, _Demeanor.ReleaseOnItemDestroy )
            {
                CacheAssetWeakRef = new WeakReference<CachedAsset>(this),
                NotifyOnResetContent = _Demeanor.NotifyOnResetContent
            };
        }

        #endregion Ticket

        #region Time Processing

        public void UpdateNow()                // Asserted by AssetManager.
        {
            lock (_DataLockObject)
            {
                // Only in WaitInterval: clearing the download time makes the next
                // CalcNextUpdateTime measure the interval from now instead of from the last
                // download.
                if (ActiveState == State.WaitInterval)
                {
                    DownloadAssetStorage.LastDownloadedTime = null;   // cause a reevaluation for last modified date
                }
            }
        }

        public void DebugPrint()
        {
            StringBuilder x = new StringBuilder();
            x.Append("Asset Url:  ");
            x.Append(OriginalUrl.GetPathDisplayString());
            x.Append("\n      Active State:");
            x.Append(ActiveState.ToString());
            x.Append("\n      Last download: ");
            // A null download time appends nothing.
            x.Append(DownloadAssetStorage.LastDownloadedTime);
            x.Append("\n      Next download: ");
            x.Append(NextActionTime.ToString(CultureInfo.InvariantCulture));
            Logger.Debug(x.ToString());
        }

        /// <summary>
        /// Seeds the download storage from persisted cache data and records its path as the last
        /// good file. It then runs the NotStarted decision directly, without the data lock, and
        /// discards both results.
        /// </summary>
        public void StartupCreate(AssetStorage cachedStorage)  // used by startup process for initial cache
        {
            DownloadAssetStorage.Path = cachedStorage.Path;
            DownloadAssetStorage.LastDownloadedTime = cachedStorage.LastDownloadedTime;
            DownloadAssetStorage.LastModifiedTime = cachedStorage.LastModifiedTime;
            DownloadAssetStorage.LastDownloadedFilesize = cachedStorage.LastDownloadedFilesize;
            DownloadAssetStorage.ContentDispositionFileName = cachedStorage.ContentDispositionFileName;
            DownloadAssetStorage.StatusCode = cachedStorage.StatusCode;
            _LastSuccessfulFile = cachedStorage.Path;
            DateTime time = DateTime.UtcNow;
            // With a non-empty persisted path this takes the WaitInterval branch. Example:
            // download time 09:00 with interval 60000 gives a next action at 09:01.
            DetermineWhenNotStated(ref time);
            GetTimeUntilNextUpdate(ref time);
        }

        private Status DetermineWhenNotStated(ref DateTime compareTime)
        {
            Status ret = Status.Wait;
            // An asset needing updates that has no content yet is due now; its state stays
            // NotStarted until ConfigureForDownload moves it to Downloading.
            if (_Demeanor.UpdateRequired() && string.IsNullOrEmpty(DownloadAssetStorage.Path))
            {
                SetNextActionNow();
                ret = Status.Update;
            }
            else
            {
                // Existing content, or a demeanor needing no updates, is published to the ticket
                // right away with status 0. The NextActionTime set here is computed while the
                // state is still NotStarted, so no expiration cap is applied.
                CalcNextUpdateTime();
                SetActiveState(State.WaitInterval);
                DownloadAssetStorage.StatusCode = 0;
                TransferLocalData();
                _AssetUpdatedEvent?.TriggerEvent();
                // The state is set to WaitInterval first so that this check uses the WaitInterval
                // rule; if the time has already passed, the first pass returns Update.
                if (GetTimeUntilNextUpdate(ref compareTime) == 0)
                {
                    ret = Status.Update;
                }
            }
            return ret;
        }

        public void ForceNewUpdate()  // in general for needing contents of a file
        {
            lock (_DataLockObject)
            {
                _SignalDownloadEvenOnNoChange = true;
                _Demeanor?.ForceUpdate();
            }
        }
        /// <summary>
        /// Each of these forwards to the demeanor under the data lock. The null-conditional call
        /// makes them no-ops after Dispose.
        /// </summary>
        public void FlushCache()
        {
            lock (_DataLockObject)
            {
                _Demeanor?.FlushCache();
            }
        }
        public void TicketReleasing()
        {
            lock (_DataLockObject)
            {
                _Demeanor?.ReferenceDecrement();
            }
        }
        public void AddObserverReference()
        {
            lock (_DataLockObject)
            {
                _Demeanor?.AddObserverReference();
            }
        }
        public void RemoveObserverReference()
        {
            // Unlike its neighbours, this forwards without taking _DataLockObject.
            _Demeanor?.RemoveObserverReference();
        }
        public void DeploymentReset()
        {
            lock (_DataLockObject)
            {
                _Demeanor?.DeploymentReset();
            }
        }
        public void ItemReset()
        {
            lock (_DataLockObject)
            {
                _Demeanor?.ItemReset();
            }
        }
        public void TestSetDefaultParams()
        {
            // File assets point at a fixed Tester_Good.txt in the cache folder. Any medium then
            // copies the download storage into the ticket storage.
            if (_TicketAssetStorage.Medium == AssetStorageMedium.File)
            {
                DownloadAssetStorage.Path = Path.Combine(AssetManager.AssetCacheFolder, "Tester_Good.txt");
            }
            TransferLocalData();
        }

        #endregion Time Processing
        #region Time Calculation - Private

        protected DateTime NextActionTime
        {
            get { return (_nextActionTime); }
            // As with ActiveState, only writes take the static lock.
            set { lock (ActiveStateLock) { _nextActionTime = value; } }
        }
        protected void CalcNextUpdateTime()
        {
            // Interval 0 means one day after the last download, or after now. Intervals below 3000
            // ms use 3000 ms. Assets needing no updates are pushed 30 days out. Example: interval
            // 300000 with the last download at 08:00 gives 08:05.
            if (_Demeanor.UpdateRequired())
            {
                if (OriginalUrl.UpdateInterval == 0)
                {
                    if (DownloadAssetStorage?.LastDownloadedTime != null)
                    {
                        NextActionTime = DownloadAssetStorage.LastDownloadedTime.Value.AddDays(1);
                    }
                    else
                    {
                        NextActionTime = DateTime.UtcNow.AddDays(1);
                    }
                }
                else if (OriginalUrl.UpdateInterval < MinimumUpdateInterval)
                {
                    AddMillisecondsToNextAction(MinimumUpdateInterval);
                }
                else
                {
                    AddMillisecondsToNextAction(OriginalUrl.UpdateInterval);
                }
            }
            else
            {
                SetNextActionToFarFuture();  // never will be soon enough.  
            }
            // In WaitExpiration the time is capped at the expiration deadline; in Stale it is
            // replaced by the minimum app run time.
            if (ActiveState == State.WaitExpiration)
            {
                CompareWaitExpirationTime();
            }
            else if (ActiveState == State.Stale)
            {
                SetTimeToAppRunningLongEnough();
            }
        }

        protected void CalcNextUpdateTimeAfterError()
        {
            // Note that this calculation is also used for the Probation Policy, since it affects when 
            //  the next item is played (on screens such as full doc/watermark/ticker, which don't retry the minimum number
            //  of times when there is an error).

            if (_Demeanor.UpdateRequired())  // asset will always update
            {
                // The first two consecutive errors retry after NormalErrorRetryTimeMs. From the
                // third error on, the delay is JailTime or ProbationTime minutes until a success
                // resets the counter. When the demeanor needs no updates, NextActionTime is left
                // unchanged.
                if (_ErrorRetryCount < 2)
                {
                    ++_ErrorRetryCount;
                    NextActionTime = DateTime.UtcNow.AddMilliseconds(AssetManager.NormalErrorRetryTimeMs);
                    if (DownloadAssetStorage.OnProbation)
                    {
                        // Decrement probation count if currently on probation
                        DownloadAssetStorage.DecrementProbationCount();
                    }
                }
                else if (DownloadAssetStorage.IsJailed)
                {
                    NextActionTime = DateTime.UtcNow.AddMinutes(AssetManager.JailTime);

                    if (!string.IsNullOrEmpty(OriginalUrl?.PathTotal))
                    {
                        // The logged status code matches this failure's status, because
                        // DownloadFileFailed has already stored it whenever it differed.
                        Logger.ErrorFormat("Exceeded maximum allowable consecutive failures for content url={0}. " +
                            string.Concat("It will not play for ", AssetManager.JailTime, " minute(s). ") +
                            string.Concat("Last Status Code: ", _TicketAssetStorage.StatusCode),
                            OriginalUrl?.GetPathDisplayString());
                    }
                }
                else  // On Error Probation
                {
                    NextActionTime = DateTime.UtcNow.AddMinutes(AssetManager.ProbationTime);

                    if (!string.IsNullOrEmpty(OriginalUrl?.PathTotal))
                    {
                        Logger.ErrorFormat("Registered fatal error for content url={0}. " +
                            string.Concat("It will not play for ", AssetManager.ProbationTime, " minute(s). ") +
                            string.Concat("Probation count ", DownloadAssetStorage.CurrentProbationCount, " of max ", AssetManager.MaxProbationCount, ". ") +
                            string.Concat("Last Status Code: ", _TicketAssetStorage.StatusCode),
                            OriginalUrl?.GetPathDisplayString());
                    }
                }
            }
        }

        public int GetNextActionTime()
        {
            // Milliseconds from now until the next action.
            lock (_DataLockObject)
            {
                DateTime notUsed = DateTime.UtcNow;
                return (GetTimeUntilNextUpdate(ref notUsed));
            }
        }

        protected int GetTimeUntilNextUpdate(ref DateTime compareTime)
        {
            // Returns -1 for the downloading states, and for wait states whose demeanor needs no
            // updates. Otherwise it returns the milliseconds remaining, truncated, or 0 once due.
            int timeNextAction = -1;
            switch (ActiveState)
            {
                case State.NotStarted:
                    timeNextAction = 0;
                    break;
                case State.WaitInterval:
                case State.WaitExpiration:
                    if (_Demeanor.UpdateRequired())
                    {
                        if (NextActionTime > compareTime)
                        {
                            timeNextAction = (int)(NextActionTime - compareTime).TotalMilliseconds;
                        }
                        else
                        {
                            timeNextAction = 0;
                        }
                    }
                    break;
                case State.Stale:
                    // Stale skips the UpdateRequired check because its timer governs removal, not
                    // downloading.
                    if (NextActionTime > compareTime)
                    {
                        timeNextAction = (int)(NextActionTime - compareTime).TotalMilliseconds;
                    }
                    else
                    {
                        timeNextAction = 0;
                    }
                    break;
                default:
                    break;
            }
            return (timeNextAction);
        }

        public void ModifyUpdateInterval(string updateIntervalString)
        {
            lock (_DataLockObject)
            {
                OriginalUrl.UpdateIntervalString = updateIntervalString;
                // Keeps the earlier of the old and new times. Example: old 10:10 with a new
                // computed 10:02 gives 10:02, while a new 10:30 leaves 10:10, so a longer interval
                // never delays an action already scheduled.
                DateTime oldNextActionTime = NextActionTime;
                CalcNextUpdateTime();
                if (oldNextActionTime.CompareTo(NextActionTime) < 0)
                {
                    NextActionTime = oldNextActionTime;
                }
            }
        }

        public void SignalReevaluation(bool removeFromCacheMap)     // state <- (InterruptReevaluating or EligibleForCleanup or UpdateRequired or DownloadAgain)
        {
            lock (_DataLockObject)
            {
                switch (ActiveState)
                {
                    case State.WaitInterval:
                    case State.WaitExpiration:  // wait to expire is done
                        {
                            // A waiting asset is made due now and AssetManager is told, so the
                            // next CheckStatus pass re-evaluates it. Without an update need or
                            // cleanup eligibility nothing happens.
                            if (_Demeanor.UpdateRequired() || _Demeanor.EligibleForCleanup)
                            {
                                SetNextActionNow();
                                if (removeFromCacheMap)
                                {
                                    AssetManager.RemoveAssetFromCacheMap(this);
                                }
                                AssetManager.GetInstance().AssetChanged();
                            }
                            break;
                        }
                    case State.Downloading:
                    case State.DownloadingExpiration:  // downloading expire
                        {
                            // Downloads in progress are not interrupted. If the asset is not
                            // eligible for cleanup, an expiration download finishes into
                            // WaitInterval.
                            if (removeFromCacheMap)
                            {
                                AssetManager.RemoveAssetFromCacheMap(this);
                            }
                            if (!_Demeanor.EligibleForCleanup)
                            {   // see if the asset needs to be kept for possible inspection - next update
                                SetActiveState(State.Downloading);
                            }
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
        }
        /// <summary>
        /// Eligible idle assets go Stale and become due now, so CheckStatus returns Remove once the
        /// minimum app run time has passed. Assets already downloading are only dropped from the
        /// cache map and keep their state.
        /// </summary>
        public void SignalCleanup()
        //state <- remove
        //cache.remove
        // if closed
        //  activestate <- stale
        {
            lock (_DataLockObject)
            {
                switch (ActiveState)
                {
                    case State.NotStarted:
                    case State.WaitInterval:
                    case State.WaitExpiration:  // wait to expire is done
                        {
                            if (_Demeanor.EligibleForCleanup)
                            {
                                SetActiveState(State.Stale);
                                SetNextActionNow();
                                AssetManager.RemoveAssetFromCacheMap(this);
                                AssetManager.GetInstance().AssetChanged();
                            }
                            break;
                        }
                    case State.Downloading:
                        {
                            AssetManager.RemoveAssetFromCacheMap(this);
                            break;
                        }
                    case State.DownloadingExpiration:  // downloading expire
                        {
                            AssetManager.RemoveAssetFromCacheMap(this);
                            if (!_Demeanor.EligibleForCleanup)
                            {
                                SetActiveState(State.Downloading);
                            }
                            break;
                        }
                    case State.Stale:
                        // awaiting downloaders to finish up
                        break;
                    default:
                        {
                            break;
                        }
                }
            }
        }

        private void SetNextActionNow()
        {
            NextActionTime = DateTime.UtcNow;
        }

        private void SetNextActionToFarFuture()
        {
            // Thirty days from now, far enough that an asset needing no updates is never due in
            // normal running.
            NextActionTime = DateTime.UtcNow.AddDays(30);
        }

        private void SetTimeToAppRunningLongEnough()
        {
            // Whatever time AssetManager reports as the minimum app run point, whether that is in
            // the past or the future.
            NextActionTime = AssetManager.GetMinimumAppRunTime();
        }

        private void AddMillisecondsToNextAction(double value)
        {
            // Measured from the last download, so a long-past download can give a time already
            // passed. Example: last download 08:00 with 60000 ms gives 08:01, which is due
            // immediately at 09:00.
            if (DownloadAssetStorage.LastDownloadedTime != null)
            {
                NextActionTime = ((DateTime)DownloadAssetStorage.LastDownloadedTime).AddMilliseconds(value);
            }
            else
            {
                NextActionTime = DateTime.UtcNow.AddMilliseconds(value);
            }
        }

        private void CompareWaitExpirationTime()
        {
            // Example: countdown started at 08:00 with UpdateExpirationMinutes 30 and a next
            // action at 09:00 gives 08:30, so CheckStatus wakes in time to move the asset to
            // Stale.
            var time = _WaitExpireStartTime.AddMinutes(AssetManager.UpdateExpirationMinutes);
            if (NextActionTime.CompareTo(time) > 0)
            {
                NextActionTime = time;
            }
        }

        #endregion Time Calculation - Private

        /// <summary>
        /// The Expiration variants mark assets counting down toward Stale; SetActiveState and
        /// SetActiveStateToWait preserve that mark across downloads.
        /// </summary>
        public enum State
        {
            NotStarted = 0,
            WaitInterval = 1,
            Downloading = 2,
            WaitExpiration = 3,
            DownloadingExpiration = 4,
            Stale = 5,
        }

        /// <summary>
        /// Nothing is an alias with the same value as Wait, so the two compare equal.
        /// </summary>
        public enum Status
        {
            Update = 0,
            Wait = 1,
            Remove = 2,
            // CheckStatus asked for no action.
            Nothing = Wait,
        }
    }
}
