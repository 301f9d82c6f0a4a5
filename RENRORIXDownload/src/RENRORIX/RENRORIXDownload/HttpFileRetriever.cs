using System;
using System.IO;
using System.Net;
using System.Threading;

using ContentManager.DataModel;

using MiscUtilityFunctions = CommonShared.MiscUtilityFunctions;

using static Logging;

using RENRORIX.RENRORIXDownload.Assets;

using ContentManager.Util;

using Java.IO;

namespace RENRORIX.RENRORIXDownload
{
    /// <summary>Summary description for HttpFileRetriever.</summary>
    public class HttpFileRetriever : IHttpAssetRetriever
    {
        #region IHttpAssetRetriever Members
        /// <summary>_MaxHttpBandwidth</summary>
        private long _MaxHttpBandwidth = 0;
        /// <summary>MaxHttpBandwidth</summary>
        public long MaxHttpBandwidth
        {
            // Also pushed to a live downloader so a change takes effect during a transfer.
            get { return _MaxHttpBandwidth; }
            set 
            { 
                _MaxHttpBandwidth = value;
                if (_downloader != null)
                {
                    _downloader.MaxBandwidthDownload = value;
                }
            }
        }

        /// <summary>
        /// Used when no timeout is configured and when a configured value cannot be turned into a
        /// TimeSpan.
        /// </summary>
        private static readonly TimeSpan _DefaultHttpFailureTimeoutDuration = TimeSpan.FromSeconds(30);
        private TimeSpan _HttpFailureTimeoutDuration  = _DefaultHttpFailureTimeoutDuration; 
        private int _maxAllowedConsecutiveFailures = 3;
        private DateTime _lastCheckTime = DateTime.MinValue;
        private DateTime _lastFailedUpdateTime = DateTime.MinValue;
        private readonly object _lock = new object();

        private bool _Connected = false;
        /// <summary>
        /// Static fields are initialised before instance fields, so the buffer is already set here
        /// despite being declared below. The result is 30 s + 5 s = 35 s.
        /// </summary>
        private TimeSpan _RetrieverTimeoutDuration = _DefaultHttpFailureTimeoutDuration + _RetrieverTimeoutDurationBuffer;
        private static readonly TimeSpan _RetrieverTimeoutDurationBuffer = TimeSpan.FromSeconds(5);
        private string _mimeType;
        /// <summary>
        /// Reset to zero on any success and increased by one on each failure.
        /// RemainingFailureTimeoutDuration compares it with _maxAllowedConsecutiveFailures.
        /// </summary>
        private int _consecutiveFailureCount;
        private bool _lastUpdateSuccessful;

        private string _localPath;

        private int _status = -1;

        /// <summary>
        /// Refreshed by the Progress event. IsInFailureTimeout measures stalls from this value, so
        /// it starts at construction time.
        /// </summary>
        private DateTime _ProgressTime = DateTime.UtcNow;

        /// <summary>_Disposed</summary>
        protected bool _Disposed;

        DynamicUrlDownloader _downloader = null;

        public string MimeType
        {
            get
            {
                // Written under the same lock in UpdateStatistics from the downloader's event
                // thread.
                lock (_lock)
                {
                    return _mimeType;
                }
            }
        }

        /// <summary>HttpFailureTimeout</summary>
        public double HttpFailureTimeout
        {
            get
            {
                return _HttpFailureTimeoutDuration.TotalSeconds;
            }
            // Keeps the retriever timeout five seconds longer than the HTTP timeout. For example,
            // 10 gives 10 s for the request and 15 s for the retriever.
            set
            {
                TimeSpan tt;
                try
                {
                    // TimeSpan.FromSeconds throws for NaN or values beyond TimeSpan's range. The
                    // catch below turns those into the 30 s default.
                    tt = TimeSpan.FromSeconds(value);
                }
                catch
                {
                    tt = _DefaultHttpFailureTimeoutDuration;
                }
                _HttpFailureTimeoutDuration = tt;
                _RetrieverTimeoutDuration = tt + _RetrieverTimeoutDurationBuffer;
            }
        }
        /// <summary>LastModified</summary>
        public DateTime? LastModified
        {
            get;
            set;
        }
        /// <summary>LastUpdateSuccessful</summary>
        public bool LastUpdateSuccessful
        {
            get
            {
                lock (_lock)
                {
                    return _lastUpdateSuccessful;
                }
            }
        }
        /// <summary>LocalStorage</summary>
        public CachedAssetStorage LocalStorage
        {
            get;
            set;
        }
        /// <summary>Url</summary>
        public AssetUrl Url
        {
            get;
            set;
        }
        /// <summary>Success</summary>
        public bool? Success
        {
            get;
            protected set;
        }
        /// <summary>StatusCode</summary>
        public int StatusCode
        {
            get
            {
                return _status;
            }
            protected set
            {
                _status = value;
            }
        }
        
        public string LocalPath
        {
            get { return _localPath; }
        }

        /// <summary>HttpErrorStatusCodeError</summary>
        protected HttpStatusCode _HttpErrorStatusCode = HttpStatusCode.RequestTimeout;
        public HttpStatusCode HttpErrorStatusCode
        {
            get { return _HttpErrorStatusCode; }
        }

        /// <summary>_ShutdownEventHttp</summary>
        protected ManualResetEvent _ShutdownEventHttp = null;
        /// <summary>_FailedDownloadEvent</summary>
        protected ManualResetEvent _FailedDownloadEvent = null;

        #region PendingLocalCopy
        /// <summary>
        /// Represents a pending move of a cached HTTP response to local storage or similar permanent location.
        /// Temporary files are managed internally to maximize efficiency.
        /// </summary>
        private class PendingLocalCopy : IDisposable
        {
            /// <summary>
            /// Initializes a new <see cref="PendingLocalCopy"/> instance.
            /// </summary>
            /// <param name="downloader">The downloader used to retrieve the HTTP response.</param>
            /// <param name="e">Information about the completed download.</param>
            /// <param name="rawFileName">The raw name of the file, as reported by the server or parsed from the URL.</param>
            /// <param name="localFileName">The desired local name of the file, or null to keep the original.</param>
            /// <param name="isFromContentDisposition">True if <paramref name="rawFileName"/> was derived from a Content-Disposition header provided by the server; otherwise, false.</param>
            /// <param name="canStoreOnDisk">True if we can store the file on the local disk; otherwise, false if we need to only create a pending local copy.</param>
            /// <exception cref="ArgumentException">Either <paramref name="rawFileName"/> or <paramref name="localFileName"/> contains invalid characters.</exception>
            public PendingLocalCopy(DynamicUrlDownloader downloader, DynamicUrlDownloaderCompletedEventArgs e, string rawFileName, string localFileName, bool isFromContentDisposition, bool canStoreOnDisk)
            {
                _rawFileName = rawFileName;
                _localFileName = localFileName;
                _isFromContentDisposition = isFromContentDisposition;
                // A copy is only possible when it may go to disk, or when the server named the
                // file through Content-Disposition. Otherwise no other fields are set, and Commit
                // and Dispose treat the object as inert.
                _isValid = canStoreOnDisk || _isFromContentDisposition;
                if (!_isValid)
                {
                   // not able to store on disk and can't use a permanent file as content, nothing further to do in this class
                   return;
                }

                // A separately named file is made only when the name came from the server but
                // direct storage is not allowed.
                _independentFileRequired = (!canStoreOnDisk && _isFromContentDisposition);
                _mimeType = e.MimeType;
                _lastModifiedDate = e.LastModifiedDate;
                if (!string.IsNullOrEmpty(e.TempPath))
                {
                    _sourcePath = e.TempPath;
                    _isTempFile = true;

                    // close stream to make sure it's released:
                    e.Stream.Close();

                    // make sure our WebClientEx doesn't attempt to delete the file:
                    downloader.RetainTempFile = true;
                }
                else
                {
                    // If we received a FileStream instead of MemoryStream, we can
                    // reference that file instead of creating another temporary
                    // file. Otherwise, this object's Open method will need to create a
                    // FileStream on demand from a MemoryStream, and that will incur
                    // greater overhead.

                    // Note that while we can use the stream's Name property as a path in
                    // this case, we COULD have just saved ourselves from creating a
                    // temporary file by using our own removable method to store the
                    // file on disk. It's additional work and over-development, though,
                    // so let's instead rely on the fact that we currently probably won't
                    // be requesting a file the server forcibly puts on disk.
                    // If that situation emerges, it's worth re-visiting this decision.
                    if (e.Stream is FileStream)
                    {
                        _sourcePath = ((FileStream)e.Stream).Name;
                        // The stream's own file is referenced in place. Marking it not temporary
                        // keeps Dispose from deleting it.
                        _isTempFile = false;

                        // close the stream to make sure the file can be moved:
                        e.Stream.Close();
                    }
                    else
                    {
                        // An in-memory response is written to a new random temp file so that
                        // Commit can always work on a path.
                        _sourcePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                        _isTempFile = true;
                        using (System.IO.Stream outputStream = new FileStream(_sourcePath, FileMode.Create))
                        {
                            e.Stream.CopyTo(outputStream);
                        }
                    }
                }
            }

            /// <summary>
            /// Gets a value indicating whether the provided information is valid for creating a pending local copy.
            /// </summary>
            public bool IsValid
            {
                get
                {
                    return _isValid;
                }
            }
            /// <summary>
            /// Gets the path of the source.
            /// </summary>
            public string SourcePath
            {
                get
                {
                    return _sourcePath;
                }
            }
            /// <summary>
            /// Gets the MIME type of the source.
            /// </summary>
            public string MimeType
            {
                get
                {
                    return _mimeType;
                }
            }
            /// <summary>
            /// Gets the last modified date of the source.
            /// </summary>
            public DateTime? LastModifiedDate
            {
                get
                {
                    return _lastModifiedDate;
                }
            }

            /// <summary>
            /// Opens the pending copy.
            /// </summary>
            /// <returns>
            /// A <see cref="System.IO.Stream"/> object that can be used to read the downloaded data,
            /// or null if the downloaded data is empty.
            /// </returns>
            /// <exception cref="System.ObjectDisposedException">This instance has been disposed.</exception>
            /// <exception cref="System.InvalidOperationException"><see cref="IsValid"/> is false.</exception>
            public System.IO.Stream Open()
            {
                // FileShare.ReadWrite lets the file be opened while another handle, such as the
                // downloader's, may still write to it.
                return new FileStream(_sourcePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }

            /// <summary>
            /// Commits the copy to local storage.
            /// </summary>
            /// <param name="localPath">The local path of the stored file.</param>
            /// <param name="isTemp">Receives a value indicating whether the file at <paramref name="localPath"/> is temporary and should be deleted after use.</param>
            /// <param name="localStoragePath">The path to use as local storage.</param>
            /// <exception cref="System.ObjectDisposedException">This instance has been disposed.</exception>
            /// <exception cref="System.InvalidOperationException"><see cref="IsValid"/> is false.</exception>
            public void Commit(out string localPath, out bool isTemp, string localStoragePath)
            {
                if (!_isValid)
                {
                    throw new InvalidOperationException("Attempted to commit an invalid pending local copy.");
                }

                // Normally the storage path is the destination. The branch below may replace it
                // with a file next to the temp file.
                localPath = localStoragePath;
                isTemp = false;

                if (_isTempFile)
                {
                #region when temp file is used
                    // we have a temporary file, we can move it:

                    if (_independentFileRequired)
                    {
                        // the file needs to be named, that is: localPath must already be an independent file.
                        // For instance, it is rendered in an access-once TextReader, so we cannot make
                        // further requests for information about the file, except that we assume its MIME
                        // type was provided and/or we can use it to determine the MIME type. Therefore, to
                        // provide other consumers with the original name as well as the appropriate
                        // extension, we save the file as a new temporary file with the server-provided name.
                        string dir = Path.GetDirectoryName(_sourcePath);
                        // Keeps the temp file's random base name but takes the extension from the
                        // desired local name. For example, a temp file "/tmp/ab12.tmp" with local
                        // name "clip.mp4" becomes "/tmp/ab12.mp4".
                        string name = Path.GetFileNameWithoutExtension(_sourcePath);
                        string ext = Path.GetExtension(_localFileName);
                        localPath = Path.Combine(dir, name + ext);
                        isTemp = true;
                    }

                    #region debug code
                    if (AssetManager.Log.IsDebugEnabled)
                    {
                        AssetManager.Log.Debug("CachedDocument: Committing pending local copy: Move " + _sourcePath + " => " + localPath);
                    }
                    #endregion
                    // move restores the temporary file's read-writability
                    IO.MoveFile(_sourcePath, localPath, true, true);
                #endregion
                }
                else
                {
                #region when temp file is not used
                    // we have a permanent file, we mustn't move it, but we can create a copy:
                    #region debug code
                    if (AssetManager.Log.IsDebugEnabled)
                    {
                        AssetManager.Log.Debug("CachedDocument: (not backed by temp file) Committing pending local copy: Copy " + _sourcePath + " => " + localPath);
                    }
                    #endregion
                    // don't restore the permanent file's read-writability
                    IO.MoveFile(_sourcePath, localPath, true, false);
                #endregion
                }

                // The server's modification date is stamped on the stored file so later
                // file-system reads see the server's time.
                if (_lastModifiedDate != null)
                {
                    if (_lastModifiedDate != null)
                    {
                        AssetManager.Log.Debug(_lastModifiedDate.ToString());
                        Java.IO.File temp = new Java.IO.File(localPath);
                        // Java expects milliseconds since the Unix epoch
                        DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                        // Converts to milliseconds since 1970-01-01 UTC. For example, 1970-01-01
                        // 00:00:01 UTC becomes 1000.
                        temp.SetLastModified((long)(_lastModifiedDate.Value.ToUniversalTime() - unixEpoch).TotalMilliseconds);
                    }
                }
                
            }
            /// <summary>
            /// Finalizer
            /// </summary>
            ~PendingLocalCopy()
            {
                // Runs only when Dispose was never called, and still removes an owned temp file.
                Dispose(false);
            }
            /// <summary>
            /// Releases any resources held by this <see cref="PendingLocalCopy"/>.
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            private void Dispose(bool disposing)
            {
                // Guards against a second delete from both Dispose and the finalizer.
                if (_isDisposed)
                {
                    return;
                }
                _isDisposed = true;
                // An invalid copy never took ownership of any file.
                if (!_isValid)
                {
                    return;
                }
                if (_isTempFile)
                {
                    // temporary files must be removed:
                    try
                    {
                        // A temp file already moved by Commit is no longer at _sourcePath. The
                        // delete then finds nothing to remove.
                        System.IO.File.Delete(_sourcePath);
                    }
                    catch (Exception e)
                    {
                        AssetManager.Log.Warn("CachedDocument: Error deleting temporary file \"" + _sourcePath + "\".", e);
                    }
                }
            }
            /// <summary>Indicates whether this object is valid.</summary>
            private readonly bool _isValid;
            /// <summary>The path of the source.</summary>
            private readonly string _sourcePath;
            /// <summary>True if the source is a temporary file; otherwise, false.</summary>
            private readonly bool _isTempFile;
            /// <summary>The raw name of the file, as reported by the server or parsed from the URL.</summary>
            private readonly string _rawFileName;
            /// <summary>The desired local name of the file, or null to keep the original.</summary>
            private readonly string _localFileName;
            /// <summary>True if <see cref="_rawFileName"/> was derived from a Content-Disposition header provided by the server; otherwise, false.</summary>
            private readonly bool _isFromContentDisposition;
            /// <summary>True when we need an independent file because we cannot store the file directly.</summary>
            private readonly bool _independentFileRequired;
            /// <summary>The MIME type of the source.</summary>
            private readonly string _mimeType;
            /// <summary>The last modified date of the source.</summary>
            private readonly DateTime? _lastModifiedDate;
            /// <summary>Indicates whether this object has been disposed.</summary>
            private bool _isDisposed;
        }
        #endregion
        /// <summary>_pendingLocalCopy</summary>
        private PendingLocalCopy _pendingLocalCopy;

        public HttpFileRetriever()
        {
            _Disposed = false;
            Success = null;
            Url = new AssetUrl();
            LocalStorage = new CachedAssetStorage(Contracts.AssetStorageMedium.Memory);

            // Signalled by CompleteUpdate and Dispose to end the wait loop in GetAsset.
            _ShutdownEventHttp = new ManualResetEvent(false);
            // Signalled by FatalError and by GetAsset itself when no request can be made.
            _FailedDownloadEvent = new ManualResetEvent(false);
        }

        /// <summary>Retrieves a asset from the web</summary>
        public void GetAsset(WaitHandle cancelEvent)
        {
            //set up wait handles
            WaitHandle[] waitHandles;
            if (cancelEvent != null)
            {
                // The order fixes the WaitAny indices used below: 0 is shutdown, 1 is download
                // failure, and 2 is the caller's cancel.
                waitHandles = new WaitHandle[] { _ShutdownEventHttp, _FailedDownloadEvent, cancelEvent };
            }
            else
            {
                waitHandles = new WaitHandle[] { _ShutdownEventHttp, _FailedDownloadEvent };
            }
            bool exit = false;

            // When the network is unavailable, no downloader is created. The failure event is set
            // so the loop ends on its first wait.
            if (MiscUtilityFunctions.IsNetworkAvailable())
            {
                DynamicUrl requestUrl = GetRetrieveUrl();

                // Cannot request an empty network URL. Also, the timeout is meaningless in this scenario.
                // It would be no small feat to pre-emptively check whether the Native App is supposed to provide this resource,
                // so we don't do it yet. We could check against the "app/" and/or "~/" prefixes if we're being stingy with
                // outbound requests. It does not currently provide much benefit over letting the app handle the proper resource
                // request downstream, or at least find and serve the appropriate superseding resource.
                if (string.IsNullOrEmpty(requestUrl.Path))
                {
                    // An empty path is reported as 404 without making a request.
                    _HttpErrorStatusCode = HttpStatusCode.NotFound;
                    StatusCode = (int)_HttpErrorStatusCode;
                    Success = false;
                    Logger.ErrorFormat("Http download error trying to retrieve empty Url.Path. LocalStorage: {0}", LocalStorage.Path);
                    _FailedDownloadEvent.Set(); // Don't try to retrieve the empty URL.
                }
                else
                {
                    // A downloader left from a previous call is reused and is not restarted.
                    if (_downloader == null)
                    {
                        _downloader = new DynamicUrlDownloader(requestUrl, LocalStorage);
                        _downloader.Completed += new EventHandler<DynamicUrlDownloaderCompletedEventArgs>(Downloader_Completed);
                        _downloader.FatalError += new EventHandler<DynamicUrlDownloaderErrorEventArgs>(Downloader_FatalError);
                        _downloader.Connected += new EventHandler(Downloader_Connected);
                        _downloader.Progress += _downloader_Progress;

                        // Limits are applied before ExecuteAsyncCore so they cover the whole
                        // transfer.
                        _downloader.MaxBandwidthDownload = MaxHttpBandwidth;
                        _downloader.HttpRequestTimeout = _HttpFailureTimeoutDuration;

                        // Runs asynchronously. The result arrives through the Completed,
                        // FatalError and Progress handlers, which signal the events waited on
                        // below.
                        _downloader.ExecuteAsyncCore();
                    }
                }                
            }
            else
            {
                _HttpErrorStatusCode = HttpStatusCode.RequestTimeout;
                StatusCode = (int)_HttpErrorStatusCode;
                Success = false;
                Logger.ErrorFormat("Http download error trying to retrieve: {0}\n{1}", GetRetrieveUrl().Path, "No network connection currently available");
                _FailedDownloadEvent.Set();
            }

            //while not complete
            while (!_Disposed && !exit)
            {
                //waut for a response following a timeout
                var waitResult = MiscUtilityFunctions.WaitHandle_WaitAny(waitHandles, 500);
                switch (waitResult)
                {
                    //termination event
                    case 0:
                        // The download completed or the retriever was disposed. The status was
                        // already set by the handler.
                        exit = true;
                        break;

                    //downloaded file is bad or retrieval was cancelled
                    case 1:
                    case 2:
                        // The failure status was already set by the handler. The caller's cancel
                        // keeps whatever status was current.
                        exit = true;
                        if (_downloader != null)
                        {
                            _downloader.CancelAsync();
                        }
                        break;

                    //timeout
                    case WaitHandle.WaitTimeout:
                        //if the downloaded is disposed or couldn't be started then exit with error
                        if (_downloader == null || IsInFailureTimeout(DateTime.UtcNow))
                        {
                            exit = true;
                            if (_downloader == null)
                            {
                                StatusCode = (int)HttpStatusCode.BadRequest;
                            }
                            else
                            {
                                StatusCode = (int)HttpStatusCode.RequestTimeout;
                                if (_downloader != null)
                                {
                                    _downloader.CancelAsync();
                                }
                            }
                        }
                        break;

                    default:
                        Logger.ErrorFormat("Hit a default option in httpFileRetriever, waitResutlt: {0}", waitResult);
                        break;
                }
            }

            //release downloader
            if (_downloader != null)
            {
                // Reached on every exit so the downloader and its event subscriptions are released
                // even after a timeout or cancel.
                DisposeDownloader(_downloader, true);
                _downloader = null;
            }
        }

        void _downloader_Progress(object sender, DynamicUrlDownloaderProgressEventArgs e)
        {
            // Any progress extends the stall deadline used in IsInFailureTimeout.
            _ProgressTime = DateTime.UtcNow;
        }

        private DynamicUrl GetRetrieveUrl()
        {
            // Works on a copy so the request cannot change the URL held in Url.
            return Url.Url.Clone() as ContentManager.DataModel.DynamicUrl;
        }

        /// <summary>Dispose</summary>
        public void Dispose()
        {
            if (!_Disposed)
            {
                if (_downloader != null)
                {
                    DisposeDownloader(_downloader, true);
                    _downloader = null;
                }
                _Disposed = true;
                // Wakes a GetAsset loop that is still waiting so it exits promptly.
                _ShutdownEventHttp.Set();                
            }
        }

        /// <summary>Handles completion of a content update.</summary>
        private void Downloader_Completed(object sender, DynamicUrlDownloaderCompletedEventArgs e)
        {
            bool success = true;  // assume success until proven otherwise
            // Success codes are set before processing. An exception in processing is passed to the
            // statistics, but the update still completes as successful.
            StatusCode = 0;
            _HttpErrorStatusCode = 0;

            if (_downloader != null)
            {
                Exception error = null;
                string mimeType = null;
                DateTime? lastModifiedDate = null;
                lock (_lock)
                {

                    try
                    {
                        DynamicUrlDownloader downloader = (DynamicUrlDownloader)sender;
                        ProcessDownloadedStream(downloader, e);

                        mimeType = e.MimeType;
                        lastModifiedDate = e.LastModifiedDate;

                        Success = success;
                    }
                    catch (Exception exception)
                    {
                        error = exception;
                    }
                }

                // update statistics and notify of success (or error):
                UpdateStatisticsAndNotify(Success, error, mimeType, lastModifiedDate);
            }

            CompleteUpdate(success);
        }

        /// <summary>Occurs when a connection with the server is first established.</summary>
        private void Downloader_Connected(object sender, EventArgs e)
        {
            _Connected = true;
        }

        /// <summary>Occurs when the downloader fails with a fatal error.</summary>
        private void Downloader_FatalError(object sender, DynamicUrlDownloaderErrorEventArgs e)
        {
            if (_downloader != null)
            {
                UpdateStatisticsAndNotify(false, e.Error, e.MimeType, e.LastModifiedDate);
            }

            if (e.Error != null)
            {
                if (AssetManager.Log != null)
                {
                    //use the Http status code, if available
                    ContentManager.Util.Net.TryGetHttpResponseStatusCode(e.Error, out _HttpErrorStatusCode);
                    StatusCode = (int)_HttpErrorStatusCode;

                    // Log the failure:
                    string location = string.Empty;
                    string path = string.Empty;
                    string escaped = string.Empty;
                    string filetype = string.Empty;
                    string library = string.Empty;
                    bool isPost = false;
                    DynamicUrl url = GetRetrieveUrl();

                    // Query details are logged only for POST requests, where the parameters travel
                    // in the query object.
                    if (string.Compare(url.MethodString, "post", StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        isPost = true;
                    }

                    // Try grab dynamic url query parameters for logging
                    try
                    {
                        if (url.Path != null && url.Query != null)
                        {
                            if (isPost == true)
                            {
                                #region Log Query
                                var locQuery = url.Query;

                                if (locQuery.ContainsKey("location"))
                                {
                                    location = locQuery["location"].ToString();
                                }

                                if (locQuery.ContainsKey("path"))
                                {
                                    path = locQuery["path"].ToString();
                                }

                                if (locQuery.ContainsKey("escaped"))
                                {
                                    escaped = locQuery["escaped"].ToString();
                                }

                                if (locQuery.ContainsKey("type"))
                                {
                                    filetype = locQuery["type"].ToString();
                                }

                                if (locQuery.ContainsKey("library"))
                                {
                                    library = locQuery["library"].ToString();
                                }

                                #endregion
                            }
                        }
                    }
                    catch (Exception logEx)
                    {
                        Logger.Error(logEx);
                    }

                    if (isPost == true)
                    {
                        Logger.WarnFormat("Http download error trying to retrieve: Url.Path: \"{0}\", \nMethod: \"{1}\", \nlocation: \"{2}\", \npath: \"{3}\",  \nescaped: \"{4}\",  \ntype: \"{5}\",  \nlibrary: \"{6}\"", url.Path, url.MethodString, location, path, escaped, filetype, library, e.Error);
                    }
                    else
                    {
                        Logger.WarnFormat("Http download error trying to retrieve: Url.Path: \"{0}\", \nMethod: \"{1}\"", url.Path, url.MethodString);
                    }
                }
            }

            // Signal the download failure:
            _FailedDownloadEvent.Set();
        }

        /// <summary>Completes the processing of a downloaded stream.</summary>
        private void ProcessDownloadedStream(DynamicUrlDownloader downloader, DynamicUrlDownloaderCompletedEventArgs e)
        {
            // only accumulate downloaded data if it is requested; otherwise, we'll just close the stream
            if (e.Stream != null)
            {
                // commit the contents of the stream to disk
                e.Stream.Flush();
                // Closing releases the downloader's temp file so it can be kept on disk.
                e.Stream.Close();

                // make sure our WebClientEx doesn't attempt to delete the file:
                downloader.RetainTempFile = true;
            }
            else
            {
                // Without a stream there is nothing to keep, so the downloader may remove its temp
                // file.
                downloader.RetainTempFile = false;
            }
        }

        /// <summary>Completes an attempt to update the content.</summary>
        private void CompleteUpdate(bool success)
        {           
            // Release downloader in thread-safe manner
            DynamicUrlDownloader downloader;
            // Swapped out under the lock so that only one caller disposes a given downloader.
            lock (_lock)
            {
                downloader = _downloader;
                _downloader = null;
            }
            DisposeDownloader(downloader, true);

            _ShutdownEventHttp.Set();
        }

        /// <summary>Releases any resources held by a downloader used to asynchronously download a Uri.</summary>
        private void DisposeDownloader(DynamicUrlDownloader downloader, bool disposing)
        {
            if (downloader != null)
            {
                if (disposing)
                {
                    // Unsubscribing stops late events from a disposed downloader from changing
                    // this retriever's state.
                    downloader.Completed -= new EventHandler<DynamicUrlDownloaderCompletedEventArgs>(Downloader_Completed);
                    downloader.FatalError -= new EventHandler<DynamicUrlDownloaderErrorEventArgs>(Downloader_FatalError);
                    downloader.Connected -= new EventHandler(Downloader_Connected);
                }

                downloader.Dispose();
            }
        }

        /// <summary>
        /// Updates statistics for this document and notifies the statistics that an event occurred.
        /// </summary>
        /// <param name="success">True if the event was considered a success; false to indicate failure; or null to neither label the event as a success nor as a failure.</param>
        /// <param name="error">The error value to use if the event was a failure; or null to not build an error.</param>
        /// <param name="mimeType">The MIME type of the event source.</param>
        protected void UpdateStatisticsAndNotify(bool? success, Exception error, string mimeType, DateTime? lastModifiedDate)
        {
            // Events from a downloader that has already been released are ignored.
            if (_downloader == null)
            {
                return;
            }

            // Every call is treated as an attempt, so the last check time is always refreshed.
            string errorParticulars = UpdateStatistics(success == true, mimeType, true, lastModifiedDate);

            // Notify:
            if (error != null && AssetManager.ASSET_MESSAGES_VERBOSE) // Only report failed download messages if asset retrieval message reporting is set
            {
                string message = "CachedDocument: Error downloading or processing content from \"" + Url + "\".";
                if (!string.IsNullOrEmpty(errorParticulars))
                {
                    message += " " + errorParticulars;
                }
                AssetManager.Log.Error(message, error);
            }
        }

        /// <summary>
        /// Gets a value indicating whether an attempt is currently being made to retrieve updated
        /// data for this instance.
        /// </summary>
        protected virtual bool IsRetrieving
        {
            get { return (_downloader != null); }
        }

        /// <summary>
        /// Updates the statistics to indicate that an attempt to update the content was made.
        /// </summary>
        /// <param name="wasSuccessful">True if the attempt was successful; false otherwise.</param>
        /// <param name="mimeType">The MIME type of the content.</param>
        /// <param name="updateLastCheckTime">True to update the <see cref="_lastCheckTime"/> field and MIME type; otherwise, false.</param>
        /// <returns>A string explaining the failure and the count of consecutive failures, if any; otherwise, null.</returns>
        private string UpdateStatistics(bool wasSuccessful, string mimeType, bool updateLastCheckTime, DateTime? lastModifiedDate)
        {
            DateTime now = DateTime.UtcNow;

            string errorParticulars = String.Empty;

            lock (_lock)
            {
                _lastUpdateSuccessful = wasSuccessful;

                if (updateLastCheckTime)
                {
                    _lastCheckTime = now;
                }

                // A success resets the failure streak. MIME type and modification date are only
                // overwritten with non-null values.
                if (wasSuccessful)
                {
                    _consecutiveFailureCount = 0;
                    if (mimeType != null)
                    {
                        _mimeType = mimeType;
                    }

                    if (lastModifiedDate != null)
                    {
                        LastModified = lastModifiedDate.Value;
                    }

                    errorParticulars = string.Empty;
                }
                else
                {
                    // If we tried to update the content, record information
                    // about the failure attempt:
                    if (updateLastCheckTime)
                    {
                        _lastFailedUpdateTime = now;
                    }
                    // Counts every failure in a row. There is no upper cap, and only a success
                    // resets it.
                    _consecutiveFailureCount += 1;

                    errorParticulars = "Failed to update dynamic content at " + _lastFailedUpdateTime +
                        ". Failure count number " + _consecutiveFailureCount + ".";

                    // Stop querying for updates after a certain number of failures
                    // in a row, and start it up again after a certain amount of time.
                    if (IsInFailureTimeout(now))
                    {
                        errorParticulars += " Exceeded maximum allowable consecutive failures. Updates for this document have been disabled.";
                    }
                    // Else (not exceeded maximum allowable consecutive failures): Don't do anything.
                }
            }

            return errorParticulars;
        }
        /// <summary>Determine if the retrieval process timed out and return true if it did</summary>
        /// <param name="now"></param>
        /// <returns></returns>
        private bool IsInFailureTimeout(DateTime now)
        {            
            // Returns true once 35 s by default have passed since the start with no connection
            // made, or since the last progress after a connection.
            bool isInFailureTimeout = false;
            TimeSpan timeSinceStart = TimeSpan.Zero;
            TimeSpan timeSinceProgress = TimeSpan.Zero;
            if (_downloader != null)
            {
                // These are the time left before each deadline, not the time elapsed. They are
                // positive while still within the window.
                timeSinceStart = _downloader.WhenStarted + _RetrieverTimeoutDuration - now;
                timeSinceProgress = _ProgressTime + _RetrieverTimeoutDuration - now;
            }
            // With no downloader both values stay zero, so the result depends only on whether a
            // connection was ever made.
            if (timeSinceStart <= TimeSpan.Zero)
            {
                //if never connected then we shouldn't have started
                if (!_Connected)
                {
                    isInFailureTimeout = true;
                }
                //no progress ts
                else if (timeSinceProgress <= TimeSpan.Zero)
                {
                    isInFailureTimeout = true;
                }
            }

            return isInFailureTimeout;
        }

        /// <summary>
        /// Finds the remaining time until a failure timeout expires if the most recent attempt to update the content
        /// was a failure and the maximum number of consecutive failures was exceeded. Returns null otherwise.
        /// </summary>
        private TimeSpan? RemainingFailureTimeoutDuration(DateTime now)
        {
            lock (_lock)
            {
                System.TimeSpan? remains = null;

                // Applies only after three or more failures in a row. For example, with the last
                // failure at 12:00:00 and now 12:00:20, 15 s of the 35 s remain.
                if (!_lastUpdateSuccessful && (_consecutiveFailureCount >= _maxAllowedConsecutiveFailures))
                {
                    TimeSpan failureTimeoutRemains = (_lastFailedUpdateTime + _RetrieverTimeoutDuration) - now;
                    if (failureTimeoutRemains > TimeSpan.Zero)
                    {
                        remains = failureTimeoutRemains;
                    }
                }
                return remains;
            }
        }

        /// <summary>Locks the content stored locally and sets it atomically using the specified value.</summary>
        /// <param name="newValue">The new value of the content.</param>
        /// <returns>True if the content was set; false to indicate the content could not be altered.</returns>
        private bool SetContent(object newValue)
        {
            return CommitPendingLocalCopy();
        }

        /// <summary>
        /// Commits the pending local copy, if any.
        /// </summary>
        /// <returns>True to indicate either that there is no file to commit or that a commit attempt was successful.</returns>
        private bool CommitPendingLocalCopy()
        {
            PendingLocalCopy pending;
            lock (_lock)
            {
                // The copy is taken and cleared under the lock, but committed outside it so slow
                // file moves do not block other callers.
                pending = _pendingLocalCopy;
                _pendingLocalCopy = null;
            }
            if (pending == null)
            {
                // nothing to commit
                return true;
            }
            try
            {
                string localPath = string.Empty;
                bool isTemp;
                pending.Commit(out localPath, out isTemp, LocalStorage.Path);
                lock (_lock)
                {
                    _localPath = localPath;
                }
                return true;
            }
            catch (Exception e)
            {
                AssetManager.Log.Error("Error committing pending local copy \"" + pending.SourcePath + "\".", e);
                lock (_lock)
                {
                    // re-add the pending copy, so a later attempt may still succeed
                    if (_pendingLocalCopy == null)
                    {
                        _pendingLocalCopy = pending;
                        pending = null;
                    }
                }
                return false;
            }
            finally
            {
                // if pending ended up non-null, something went wrong:
                if (pending != null)
                {
                    pending.Dispose();
                }
            }
        }

        /// <summary>
        /// Creates a pending local copy.
        /// </summary>
        /// <param name="downloader">The downloader used to retrieve the HTTP response.</param>
        /// <param name="e">Information about the completed download.</param>
        /// <param name="rawFileName">The raw name of the file, as reported by the server or parsed from the URL.</param>
        /// <param name="localFileName">The desired local name of the file, or null to keep the original.</param>
        /// <param name="isFromContentDisposition">True if <paramref name="rawFileName"/> was derived from a Content-Disposition header provided by the server; otherwise, false.</param>
        /// <returns>
        /// The created <see cref="PendingLocalCopy"/> object, or null if no such object could be created (that is, if the <see cref="PendingLocalCopy.IsValid"/> property
        /// is false).
        /// </returns>
        private PendingLocalCopy StoreOnDisk(DynamicUrlDownloader downloader, DynamicUrlDownloaderCompletedEventArgs e, string rawFileName, string localFileName, bool isFromContentDisposition)
        {
            try
            {
                // canStoreOnDisk is true here, so the copy is always valid and the else branch is
                // only a guard.
                PendingLocalCopy pending = new PendingLocalCopy(downloader, e, rawFileName, localFileName, isFromContentDisposition, true);
                if (pending.IsValid)
                {
                    RegisterPendingLocalCopy(pending);
                    return pending;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception exception)
            {
                string message = "CachedDocument: Error creating pending local copy for location \"" + downloader.DynamicUrl + "\"";
                if (!string.IsNullOrEmpty(e.TempPath))
                {
                    message += " using temporary file \"" + e.TempPath + "\"";
                }

                AssetManager.Log.Error(message, exception);

                return null;
            }
        }

        /// <summary>
        /// Discards the pending local copy.
        /// </summary>
        private void DiscardPendingLocalCopy()
        {
            RegisterPendingLocalCopy(null);
        }

        /// <summary>
        /// Registers the specified pending local copy (discarding the previous one, if any) in a thread-safe manner.
        /// </summary>
        /// <param name="pending">A  <see cref="PendingLocalCopy"/> object representing the file, or null to discard.</param>
        private void RegisterPendingLocalCopy(PendingLocalCopy pending)
        {
            lock (_lock)
            {
                if (_pendingLocalCopy != null)
                {
                    // Disposing the replaced copy deletes its temp file, so only one pending file
                    // is kept at a time.
                    _pendingLocalCopy.Dispose();
                }
                _pendingLocalCopy = pending;
            }
        }
        #endregion
    }
}
