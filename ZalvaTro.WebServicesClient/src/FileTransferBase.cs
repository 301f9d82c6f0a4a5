/*
 * Provides the shared machinery for client-side file transfers over a web service: per-transfer
 * state holding a local stream and a chunk buffer, adaptive chunk sizing, a one-shot timeout
 * timer, and hash-based checks of partial and completed files. One transfer at a time lives in
 * _state, and IsBusy is true while it is set. Each verification starts a background thread that
 * hashes the local stream while an async service call fetches the server's hash. The completion
 * handler joins that thread, compares the two hashes ignoring case, and then either calls a
 * virtual hook or tears the state down and raises Error or Canceled. A cookie object ties each
 * async reply to the timer started for it. The timer callback, both completion handlers and
 * Dispose claim the timer and state under _lock, so a reply that arrives after a timeout or after
 * disposal is ignored.
 */
using System;
using System.Linq;
using System.Threading;
using System.IO;
using System.Security.Cryptography;
using System.Web.Services;
using ZalvaTro.WebServicesShared;
using ZalvaTro.WebServicesClient.filetransfer;
using ErrorEventArgs = ZalvaTro.WebServicesShared.ErrorEventArgs;

namespace ZalvaTro.WebServicesClient
{
    // This class exists primarily so DownloadFile and UploadFile can share common functionality.
    public class FileTransferBase : IDisposable
    {
        #region Types

        /// <summary>
        /// Wraps a stream so it can be handed to event handlers.
        /// </summary>
        public class StreamEventArgs : EventArgs
        {
            public readonly Stream Stream;

            public StreamEventArgs(Stream stream)
            {
                Stream = stream;
            }
        }//eofnestedclass

        public class ProgressEventArgs : EventArgs
        {
            public readonly Stream Stream;
            public readonly long TotalSize;

            /// <summary>
            /// The one-argument form sets TotalSize to -1.
            /// </summary>
            public ProgressEventArgs(Stream stream) : this(stream, -1) { }
            public ProgressEventArgs(Stream stream, long totalSize)
            {
                Stream = stream;
                TotalSize = totalSize;
            }
        }//eofnestedclass

        /// <summary>
        /// Holds the state of a single transfer: the local file, the server target, the open local
        /// stream, and a chunk buffer whose length is the current chunk size. It also holds the
        /// byte position, counters and a helper thread. Dispose aborts the thread and closes the
        /// stream; callers hold _lock around it.
        /// </summary>
        protected class FileState : IDisposable
        {
            public string LocalPath;
            public DirectoryChoice ServerDirectoryChoice;
            public string ServerFileName;
            public Stream LocalStream;
            public byte[] Buffer;

            /// <summary>
            /// Stays false until the StartTime setter runs, so the construction-time default in
            /// _startTime is never treated as a calibration start.
            /// </summary>
            private bool _hasStartTime = false;
            public bool HasStartTime
            {
                get { return _hasStartTime; }
            }

            private DateTime _startTime = DateTime.UtcNow;
            public DateTime StartTime
            {
                get
                {
                    return _startTime;
                }
                set
                {
                    _startTime = value;
                    _hasStartTime = true;
                }
            }

            /// <summary>
            /// Byte offset reached in the local file; when resuming, OpenLocalPathForDownloading
            /// sets it to the existing file length.
            /// </summary>
            public long Position;
            /// <summary>
            /// Read modulo ChunkSizeSampleInterval by CheckChunkSizeCalibration to decide when to
            /// start and when to finish a timing sample; it is not incremented in this class.
            /// </summary>
            public int IterationCount;
            public int RetryCount;
            /// <summary>
            /// Hashing thread started by the verify methods and joined by their completion
            /// handlers; Dispose aborts it if it is still set.
            /// </summary>
            public Thread Thread;

            public FileState() { }

            /// <summary>
            /// Opens the file read-only from the start of the file; the sharing flags let other
            /// processes read, write or delete it during the upload.
            /// </summary>
            public void OpenLocalPathForUploading()
            {
                // FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite|FileShare.Delete)-- allow other IO reads and writes and maintenance.
                LocalStream = new FileStream(LocalPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite|FileShare.Delete);
            }

            /// <summary>
            /// Resume takes precedence over overwrite. For example, canResume false with
            /// canOverwrite false on an existing file selects CreateNew, and the FileStream
            /// constructor throws IOException.
            /// </summary>
            public void OpenLocalPathForDownloading(bool canResume, bool canOverwrite = true)
            {
                FileMode openMode;

                if (canResume)
                {
                    // Use OpenOrCreate for resuming interrupted transfers.
                    openMode = FileMode.OpenOrCreate;
                }
                else if (canOverwrite)
                {
                    // Use Create instead of CreateNew in case we're overwriting, in which
                    // case we definitely don't want to resume an interrupted transfer.
                    openMode = FileMode.Create;
                }
                else
                {
                    // Use CreateNew so we throw an IOException if this file exists already.
                    openMode = FileMode.CreateNew;
                }

                // Opened for both reading and writing regardless of the chosen mode.
                LocalStream = new FileStream(LocalPath, openMode, FileAccess.Write | FileAccess.Read);

                // Example: resuming over a 300,000-byte partial file seeks to byte 300000 and sets
                // Position to 300000, so new chunks append after the existing data.
                if (canResume)
                {
                    // Position will be set to the file length if in 
                    // append mode, so we don't want to SetLength to 0.
                    LocalStream.Seek(0, SeekOrigin.End);
                    Position = LocalStream.Position;
                }
                else
                {
                    Position = 0;
                }
            }

            /// <summary>
            /// Opens the file read-only with Position reset to 0; the hashing thread seeks the
            /// stream back to the start itself.
            /// </summary>
            public void OpenLocalPathForVerifying()
            {
                LocalStream = new FileStream(LocalPath, FileMode.Open, FileAccess.Read);
                Position = 0;
            }

            /// <summary>
            /// Reads up to Buffer.Length bytes at offset 0 and passes this FileState as the async
            /// state, so the callback can get it back from IAsyncResult.AsyncState.
            /// </summary>
            public void BeginRead(AsyncCallback callback)
            {
                LocalStream.BeginRead(Buffer, 0, Buffer.Length, callback, this);
            }

            /// <summary>
            /// Writes Buffer.Length bytes from offset 0, so the buffer's current length decides how
            /// many bytes go out.
            /// </summary>
            public void BeginWrite(AsyncCallback callback)
            {
                LocalStream.BeginWrite(Buffer, 0, Buffer.Length, callback, this);
            }

            /// <summary>
            /// Uses the local path when one is set and falls back to a "server file:" label
            /// otherwise.
            /// </summary>
            public string FileNameForLogging
            {
                get
                {
                    if (String.IsNullOrWhiteSpace(LocalPath))
                    {
                        return "server file: " + ServerFileName;
                    }
                    else
                    {
                        return LocalPath;
                    }
                }
            }

            #region IDisposable

            /// <summary>
            /// Closes the stream and aborts the thread now, then suppresses the finalizer.
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// The finalizer path only aborts the thread; it skips DisposeLocalStream because the
            /// stream may already have been finalized.
            /// </summary>
            ~FileState()
            {
                Dispose(false);
            }

            /// <summary>
            /// Any exception from Abort is swallowed, and Thread is nulled so a second Dispose
            /// skips it.
            /// </summary>
            void Dispose(bool disposing)
            {
                // Locking is external to this method.
                if (Thread != null)
                {
                    try
                    {
                        Thread.Abort();
                    }
                    catch { }
                    Thread = null;
                }
                if (disposing)
                {
                    DisposeLocalStream();
                }
            }

            /// <summary>
            /// Public so the completion handlers can close the stream after hashing while the
            /// FileState itself stays alive. Failures are swallowed, and the field is nulled so
            /// repeated calls do nothing.
            /// </summary>
            public void DisposeLocalStream()
            {
                // Locking is external to this method.
                if (LocalStream != null)
                {
                    try
                    {
                        LocalStream.Dispose();
                    }
                    catch { }
                    LocalStream = null;
                }
            }

            #endregion//disposal

        }//eofnestedclass

        #endregion//types

        #region Fields

        // IMPORTANT: Perspective is from what DownloadFile() does internally.
        private int _preferredMaxChunkSize = _maxChunkSize;
        
        /// <summary>
        /// Lower clamp for both PreferredMaxChunkSize and InitialChunkSize, and the floor for
        /// calibrated chunk sizes; it is virtual so derived classes can change it.
        /// </summary>
        protected virtual int MinChunkSize { get { return 4 * 1024; } }     // 4096 - 4K
        /// <summary>
        /// Upper clamp for PreferredMaxChunkSize.
        /// </summary>
        public virtual int MaxChunkSize { get { return _maxChunkSize; } }
        
        // IMPORTANT: Perspective is from what DownloadFile() does internally.
        public int PreferredMaxChunkSize
        {
            get
            {
                lock (_lock)
                {
                    return _preferredMaxChunkSize;
                }
            }
            // The value is clamped to the range [MinChunkSize, MaxChunkSize] before storing. With
            // the defaults, 1000 becomes 4096 and 10,000,000 becomes 4192256.
            set
            {
                if (value < MinChunkSize) { value = MinChunkSize; }
                if (value > MaxChunkSize) { value = MaxChunkSize; }
                lock (_lock)
                {
                    _preferredMaxChunkSize = value;
                }
            }
        }

        /// <summary>
        /// Starting buffer size of 131072 bytes; the setter clamps it only from below, to
        /// MinChunkSize.
        /// </summary>
        private int _initialChunkSize = 128 * 1024; // 128K
        // IMPORTANT: Perspective is from what DownloadFile() does internally.
        public int InitialChunkSize
        {
            get
            {
                lock (_lock)
                {
                    return _initialChunkSize;
                }
            }
            set
            {
                if (value < MinChunkSize) { value = MinChunkSize; }
                lock (_lock)
                {
                    _initialChunkSize = value;
                }
            }
        }

        /// <summary>For use in locking threads.</summary>
        protected readonly object _lock = new object();
		
        private bool _autoSetChunkSize = true;
        /// <summary>
        /// Target time for one chunk; calibration scales the buffer so a chunk takes roughly this
        /// long.
        /// </summary>
        private TimeSpan _preferredTransferDuration = TimeSpan.FromMilliseconds(1500);
        private int _maxRetryCount = 10;
        /// <summary>
        /// Length of a calibration cycle in iterations; iteration 0 of each cycle records the start
        /// time.
        /// </summary>
        private int _chunkSizeSampleInterval = 15;
        /// <summary>
        /// Position within each cycle at which the elapsed time is measured; kept in the range 1 to
        /// interval-1 by its setter.
        /// </summary>
        private int _chunkSizeSampleCount = 1;

        private bool _verifyUponCompletion = true;
        private TimeSpan _timeout = TimeSpan.FromSeconds(60);
        
        /// <summary>
        /// Default and upper bound for PreferredMaxChunkSize.
        /// </summary>
        private const int _maxChunkSize = 4192256;
        /// <summary>
        /// Non-null while a transfer is active. Whichever path ends the transfer (a handler, the
        /// timer or Dispose) sets it to null under _lock.
        /// </summary>
        protected FileState _state;
        protected readonly FileTransferService _fileService;
        /// <summary>
        /// One-shot timeout timer; StartTimer refuses to create a second one while this is set.
        /// </summary>
        protected System.Threading.Timer _timer;
        /// <summary>
        /// Identity token for the current timer. A callback or service reply carrying a different
        /// cookie, or arriving after this is nulled, is ignored.
        /// </summary>
        protected object _timerCookie;
        /// <summary>
        /// Written by the hashing thread under _lock and read by the handlers only after
        /// Thread.Join.
        /// </summary>
        private string _localFileHash;
        /// <summary>
        /// The service's own Timeout saved before a full-file hash call, and restored when the
        /// reply is handled.
        /// </summary>
        private int _prevFileServiceTimeout;
        /// <summary>
        /// The same limit is passed to the local sparse hash and to the server's sparse hash call,
        /// so both sides hash under the same bound.
        /// </summary>
        private const int MaxBytesToHash = 20000;
        
        #endregion//fields

        #region Public Properties

        /// <summary>
        /// The service is disposed in Dispose(true), so this object takes over its lifetime.
        /// </summary>
        public FileTransferBase(FileTransferService service)
        {
            _fileService = service;
        }

        public bool IsBusy { get { lock (_lock) { return _state != null; } } }

        public bool AutoSetChunkSize { get { lock (_lock) { return _autoSetChunkSize; } } set { lock (_lock) { _autoSetChunkSize = value; } } }
        public TimeSpan PreferredTransferDuration { get { lock (_lock) { return _preferredTransferDuration; } } set { lock (_lock) { _preferredTransferDuration = value; } } }
        /// <summary>
        /// Zero or negative values are ignored and the old value is kept.
        /// </summary>
        public int MaxRetryCount { get { lock (_lock) { return _maxRetryCount; }} set { lock (_lock) { if (value > 0) { _maxRetryCount = value; } } } }
        public int ChunkSizeSampleInterval { get { lock (_lock) { return _chunkSizeSampleInterval; } } set { lock (_lock) { if (value > 0) { _chunkSizeSampleInterval = value; } } } }
        /// <summary>
        /// Clamped to the range [1, ChunkSizeSampleInterval-1] using the interval at the time of
        /// the call. For example, with interval 15, 20 becomes 14 and 0 becomes 1.
        /// </summary>
        public int ChunkSizeSampleCount { get { lock (_lock) { return _chunkSizeSampleCount; } } set { lock (_lock) { if (value < 1) { value = 1; } else if (value >= _chunkSizeSampleInterval) { value = _chunkSizeSampleInterval - 1; } _chunkSizeSampleCount = value; } } }

        public bool VerifyUponCompletion { get { lock (_lock) { return _verifyUponCompletion; } } set { lock (_lock) { _verifyUponCompletion = value; } } }
        /// <summary>
        /// Used by the parameterless StartTimer as the timeout for each service call.
        /// </summary>
        public TimeSpan Timeout { get { lock (_lock) { return _timeout; } } set { lock (_lock) { _timeout = value; } } }

        #endregion//public properties

        #region Functionality

        #region Timer functionality

        protected object StartTimer()
        {
            lock (_lock) // (Re)start timer.
            {
                // Calls the overload while still holding _lock; this works because Monitor locks
                // are re-entrant.
                return StartTimer(_timeout);
            }
        }

        /// <summary>
        /// Creates a one-shot timer (the period is Infinite) and returns a fresh cookie for the
        /// caller to pass as the service user state. It throws if a timer is still pending. The due
        /// time is rounded up, so 1.5 ms becomes 2 ms.
        /// </summary>
        protected object StartTimer(TimeSpan timeout)
        {
            lock (_lock) // (Re)start timer.
            {
                if (_timer != null) { throw new InvalidOperationException("Operation already in progress."); }
                // Use a new cookie object, this allows us to track the timer when it fires and for debugging purposes.
                _timerCookie = new object();
                _timer = new System.Threading.Timer(
                    Timer_Callback,
                    _timerCookie,
                    (int)Math.Ceiling(timeout.TotalMilliseconds),
                    System.Threading.Timeout.Infinite
                    );
                return _timerCookie;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when the timeout elapses. Under _lock it claims the cookie,
        /// timer and state; if the cookie was already cleared or replaced, a reply or Dispose got
        /// there first and nothing happens.
        /// </summary>
        private void Timer_Callback(object cookie)
        {
            System.Threading.Timer originalTimer;
            FileState originalState;
            lock (_lock)
            {
                if (IsDisposed) { return; }
                // Check if the timer fired because the cookie is null, or because the timer has been Change()-ed.
                if (_timerCookie == null) { return; }
                if (cookie != _timerCookie) { Logging.Logger.Warn("FileTransferBase.Timer_Callback: timer cookie mismatch. (For tracking purposes -- should not affect performance.)"); return; }
                _timerCookie = null;
                originalTimer = _timer;
                _timer = null;
                originalState = _state;
                _state = null;
            }

            // The timer and state are disposed outside the lock. The state's Dispose aborts its
            // hashing thread and closes its stream.
            if (originalTimer != null) { originalTimer.Dispose(); }
            if (originalState != null) { originalState.Dispose(); }

            // A timeout is reported through Error, not Canceled, and is raised on the timer's
            // thread.
            OnError(new ErrorEventArgs(new TimeoutException()));
        }


        #endregion//timer functionality

        #region File Transfer events

        public event EventHandler<ProgressEventArgs> Progress;
        /// <summary>
        /// Protected and virtual so derived classes can raise or extend progress reporting.
        /// </summary>
        protected virtual void OnProgress(ProgressEventArgs e)
        {
            // Copies the delegate to a local first, so an unsubscribe between the null check and
            // the call can't cause a NullReferenceException.
            EventHandler<ProgressEventArgs> h = Progress;
            if (h != null) { h(this, e); }
        }

        public event EventHandler<WebServicesShared.ErrorEventArgs> Error;
        protected virtual void OnError(WebServicesShared.ErrorEventArgs e)
        {
            EventHandler<WebServicesShared.ErrorEventArgs> h = Error;
            if (h != null) { h(this, e); }
        }

        public event EventHandler Canceled;
        protected virtual void OnCanceled(EventArgs e)
        {
            EventHandler h = Canceled;
            if (h != null) { h(this, e); }
        }

        #endregion//file transfer events

        // Threaded.
        private void ComputeLocalFileHash(object arg)
        {
            // Runs on FileState.Thread. It hashes the whole stream from byte 0; on failure it
            // raises Error from this worker thread and stores null as the local hash.
            var file = (Stream)arg;
            string localFileHash;
            try
            {
                file.Seek(0, SeekOrigin.Begin);
                localFileHash = SharedUtils.HashValue(file);
            }
            catch (Exception exc)
            {
                OnError(new WebServicesShared.ErrorEventArgs(exc));
                localFileHash = null;
            }
            lock (_lock)
            {
                _localFileHash = localFileHash;
            }
        }

        // Threaded.
        private void ComputeLocalFileSparseHash(object arg)
        {
            // Same flow as ComputeLocalFileHash, but uses the sparse hash bounded by
            // MaxBytesToHash, matching the server's partial sparse hash.
            var file = (Stream)arg;
            string localFileHash;
            try
            {
                file.Seek(0, SeekOrigin.Begin);
                localFileHash = SharedUtils.SparseHashValue(file, MaxBytesToHash);
            }
            catch (Exception exc)
            {
                OnError(new WebServicesShared.ErrorEventArgs(exc));
                localFileHash = null;
            }
            lock (_lock)
            {
                _localFileHash = localFileHash;
            }
        }

        protected void AssertNotBusy()
        {
            // Derived operations call this before creating a new FileState, so two transfers never
            // share _state.
            if (IsBusy) { throw new InvalidOperationException("Operation in progress."); }
        }

        /// <summary>
        /// Requires a non-null _state with a buffer. It only resizes the buffer; the iteration
        /// counter is advanced elsewhere.
        /// </summary>
        protected void CheckChunkSizeCalibration()
        {
            if (AutoSetChunkSize)
            {
                // Time the download of a chunk. We use the time to download a chunk to determine our chunk size adjustment.
                // The start time is recorded on the first iteration before any download begins. Then on a later iteration
                // (specified by the ChunkSizeSampleCount) we check to see how long the transfer has taken and calculate a new ChunkSize.
                int count = _state.IterationCount % ChunkSizeSampleInterval;
                if (count == 0)
                {
                    _state.StartTime = DateTime.UtcNow;
                }
                else if (count == ChunkSizeSampleCount)
                {
                    if (_state.HasStartTime)
                    {
                        int chunkSize = _state.Buffer.Length;

                        TimeSpan duration = DateTime.UtcNow - _state.StartTime;

                        // Scales the current size by the ratio of the target time to the measured
                        // time. For example, 131072 bytes measured at 3000 ms against a 1500 ms
                        // target gives 65536.
                        int nextChunkSize = (int)((chunkSize / duration.TotalMilliseconds) * PreferredTransferDuration.TotalMilliseconds);
                        // Clamps the new size between MinChunkSize and PreferredMaxChunkSize. For
                        // example, a computed 2000 becomes 4096, and 9,000,000 becomes the
                        // preferred maximum.
                        int maxChunkSize = Math.Min(PreferredMaxChunkSize, Math.Max(MinChunkSize, nextChunkSize));

                        if (maxChunkSize != chunkSize)
                        {
                            // Array.Resize allocates a new array, copies the overlapping bytes and
                            // replaces _state.Buffer; bytes past a smaller length are dropped.
                            Array.Resize(ref _state.Buffer, maxChunkSize);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks existing local file contents against digital signature of server file contents to see if they're the same.
        /// Returns true if a verification was started, false if there is no local file to verify.
        /// </summary>
        protected bool VerifyPartialFileAsync()
        {
            // Only a local file that exists and has at least one byte is checked; otherwise the
            // method returns false without starting a thread or a timer.
            var localFileInfo = new FileInfo(_state.LocalPath);
            if (localFileInfo.Exists && localFileInfo.Length > 0)
            {
                _state.OpenLocalPathForVerifying();

                // Use a thread for hashing to let the UI thread breathe if the hashing takes a while -- because we want all file transfer events to occur on the UI thread.
                _state.Thread = new Thread(ComputeLocalFileSparseHash);
                _state.Thread.Start(_state.LocalStream);

                // Throws InvalidOperationException if a timer is still pending from an earlier
                // call.
                var timerCookie = StartTimer();
                // Subscribes before issuing the call, so the completion can't be raised before the
                // handler is attached.
                _fileService.FileHashPartialSparseCompleted += FileService_FileHashPartialSparseCompleted;
                // Asks the server to sparse-hash bytes 0 to the local length under the same limit.
                // The user state carries the state and the timer cookie for the handler to check.
                _fileService.FileHashPartialSparseAsync(
                    _state.ServerDirectoryChoice,
                    _state.ServerFileName,
                    0,
                    localFileInfo.Length,
                    MaxBytesToHash,
                    Tuple.Create(_state, timerCookie)   // user state
                    );
                return true; // Performing verification.
            }
            return false; // No file to verify.
        }

        /// <summary>
        /// Called only on success. When verified is false, the local file has already been deleted.
        /// </summary>
        protected virtual void HandlePartialFileVerificationCompleted(bool verified)
        {
            // Do nothing here.
        }

        /// <summary>
        /// Under _lock it drops replies that arrive after disposal, after a timeout, or with a
        /// foreign cookie. It then unsubscribes, cancels the timer and takes the state from the
        /// reply's user state.
        /// </summary>
        private void FileService_FileHashPartialSparseCompleted(object sender, FileHashPartialSparseCompletedEventArgs e)
        {
            var userState = (Tuple<FileState, object>)e.UserState;
            FileState state;
            lock (_lock)
            {
                if (IsDisposed || _timerCookie == null) { return; }
                // Check for a timer cookie mismatch - this shouldn't happen (at least, intentionally), but let's check it anyway.
                if (userState.Item2 != _timerCookie) { Logging.Logger.Warn("ZalvatroLayer.FileHashCompleted: timer cookie mismatch. (For tracking purposes -- should not affect performance.)"); return; }
                
                // Disconnect from the event we subscribed.
                if (_fileService != null)
                {
                    _fileService.FileHashPartialSparseCompleted -= FileService_FileHashPartialSparseCompleted;
                }
                _timerCookie = null;    // Remove our only reference to the cookie.
                if (_timer != null) { _timer.Dispose(); _timer = null; }

                state = userState.Item1;
            }
            

            ErrorEventArgs error;
            ZalvatroServicesException customError;
            bool verified = false;
            if (e.Cancelled)
            {
                error = null;
            }
            else if ((customError = SharedUtils.CheckForCustomError(e)) != null) // Check if the custom error from the object is what we're expecting.
            {
                error = new ErrorEventArgs(customError);
            }
            else if ((e.Error != null) && !SharedUtils.IsWebMethodNotFoundError(e.Error))
            {
                error = new ErrorEventArgs(e.Error);
            }
            else
            {
                try
                {
                    // Blocks the handler's thread until local hashing is done, so _localFileHash
                    // holds this file's result.
                    state.Thread.Join();
                    state.Thread = null;
                    string localFileHash;
                    lock (_lock)
                    {
                        if (IsDisposed) { return; }
                        localFileHash = _localFileHash;
                    }
                    // Closes the verifying stream before the file may be deleted below or reopened
                    // by the derived class.
                    state.DisposeLocalStream();
                    // A server without this web method is treated as a match, so the partial file
                    // is kept and not checked.
                    if ((e.Error != null) && SharedUtils.IsWebMethodNotFoundError(e.Error))
                    {
                        // The method isn't supported by the server (likely case: this is an old server version).
                        Logging.Logger.Warn("ZalvaTro Services: Web method FileHashPartialSparse not found. This is likely due to a version mismatch between this client and services. Skipping hash code verification for partial download.");
                        verified = true;
                    }
                    else
                    {
                        // Hashes are compared ignoring case. A mismatch deletes the partial file
                        // but still counts as success, with verified set to false.
                        verified = String.Equals(localFileHash, e.Result, StringComparison.OrdinalIgnoreCase);
                        if (!verified)
                        {
                            Logging.Logger.Error("ZalvaTro Services: Attempted to resume download of content file \"" + state.LocalPath + "\", but integrity verification failed for existing data. Deleting file and re-downloading entire contents.");
                            File.Delete(state.LocalPath);
                        }
                    }
                    error = null;
                }
                catch (Exception exc)
                {
                    error = new ErrorEventArgs(exc);
                }
            }
            // On cancel or error, _state is cleared only if it still refers to this transfer, then
            // the state is disposed and one event is raised.
            if (e.Cancelled || (error != null))
            {
                lock (_lock)
                {
                    if (state == _state) { _state = null; }
                }
                if (state != null) { state.Dispose(); }

                if (e.Cancelled) { OnCanceled(EventArgs.Empty); } else { OnError(error); }
            }
            else
            {
                HandlePartialFileVerificationCompleted(verified);
            }
        }

        // IMPORTANT: When we call this, we MUST have already uploaded everything and we should already have our FileState set up (e.g. LocalPath property setup).
        protected void VerifyTransferredFileAsync()
        {
            // Precondition: _state.LocalStream is open and readable; the hashing thread seeks it
            // back to byte 0 before hashing.
            _state.Thread = new Thread(ComputeLocalFileHash);
            _state.Thread.Start(_state.LocalStream);

            // A full-file hash uses a fixed 10-minute limit instead of the Timeout property.
            TimeSpan timeout = TimeSpan.FromMinutes(10);    // At 128K/s, verifying a 40 minute video should take 5 minutes -- forcing the user to wait that long will cause concern, cancels, and a manual retry - this is bad UX.
            var timerCookie = StartTimer(timeout);
            // The service's own timeout is raised to the same 10 minutes; the previous value is
            // saved so the handler can restore it.
            _prevFileServiceTimeout = _fileService.Timeout;
            _fileService.Timeout = (int)timeout.TotalMilliseconds;

            _fileService.FileHashCompleted += FileService_FileHashCompleted;
            _fileService.FileHashAsync(
                _state.ServerDirectoryChoice, 
                _state.ServerFileName,
                Tuple.Create(_state, timerCookie)   // user state
                );
        }

        /// <summary>
        /// Unlike the partial handler, this also requires the reply's state to be the current
        /// _state. It restores the service timeout when it unsubscribes.
        /// </summary>
        private void FileService_FileHashCompleted(object sender, FileHashCompletedEventArgs e)
        {
            FileState state;
            lock (_lock)
            {
                if (IsDisposed || _timerCookie == null) { return; }
                var userState = (Tuple<FileState, object>)e.UserState;
                // Check for a timer cookie mismatch - this shouldn't happen (at least, intentionally), but let's check it anyway.
                if (userState.Item2 != _timerCookie) { Logging.Logger.Warn("FileTransferBase.FileHashCompleted: timer cookie mismatch. (For tracking purposes -- should not affect performance.)"); return; }
                if (_state == null) { Logging.Logger.Error("FileTransferBase.FileHashCompleted: _state was null."); return; }
                if (_state != userState.Item1) { Logging.Logger.Error("FileTransferBase.FileHashCompleted: _state doesn't match e.UserState."); return; }

                // Disconnect from the event we subscribed.
                if (_fileService != null)
                {
                    _fileService.FileHashCompleted -= FileService_FileHashCompleted;
                    _fileService.Timeout = _prevFileServiceTimeout;
                }
                _timerCookie = null;    // Remove our only reference to the cookie.
                if (_timer != null) { _timer.Dispose(); _timer = null; }

                state = _state;
            }


            ErrorEventArgs error;
            ZalvatroServicesException customError;
            if (e.Cancelled)
            {
                error = null;
            }
            else if ((customError = SharedUtils.CheckForCustomError(e)) != null) // Check if the custom error from the object is what we're expecting.
            {
                error = new ErrorEventArgs(customError);
            }
            else if (e.Error != null)
            {
                error = new ErrorEventArgs(e.Error);
            }
            else
            {
                try
                {
                    state.Thread.Join();
                    state.Thread = null;
                    string localFileHash;
                    lock (_lock)
                    {
                        if (IsDisposed) { return; }
                        localFileHash = _localFileHash;
                    }
                    string remoteFileHash = e.Result;
                    // Equal hashes, ignoring case, mean success; otherwise an error reporting that
                    // the hashes do not match is raised.
                    error = String.Equals(localFileHash, remoteFileHash, StringComparison.OrdinalIgnoreCase) ?
                        null : new ErrorEventArgs(new Exception("File hashes do not match."));
                }
                catch (Exception exc)
                {
                    error = new ErrorEventArgs(exc);
                }
            }
            // Cancel or error clears _state if it is still this transfer, disposes the state, and
            // raises Canceled or Error.
            if (e.Cancelled || (error != null))
            {
                lock (_lock)
                {
                    if (state == _state) { _state = null; }
                }
                if (state != null) { state.Dispose(); }

                if (e.Cancelled) { OnCanceled(EventArgs.Empty); } else { OnError(error); }
            }
            else
            {
                // On success, _state is left set and the derived class decides how to finish the
                // transfer.
                HandleTransferredFileVerified();
            }
        }
        protected virtual void HandleTransferredFileVerified()
        {
            // Do nothing here.
        }

        #endregion//functionality
        #region IDisposable

        protected bool IsDisposed { get { lock (_lock) { return _isDisposed; } } }
        private bool _isDisposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~FileTransferBase()
        {
            Dispose(false);
        }

        /// <summary>
        /// Only the first call does anything. Under _lock it marks the object disposed and takes
        /// the cookie, timer and state, so later timer callbacks and replies see IsDisposed and
        /// return. Only the disposing path disposes the state, the timer and the service.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            FileState originalState;
            System.Threading.Timer originalTimer;
            lock (_lock)
            {
                if (_isDisposed) { return; }
                _isDisposed = true;
                _timerCookie = null;
                originalTimer = _timer;
                _timer = null;
                originalState = _state;
                _state = null;
            }
            if(disposing)
            {
                if (originalState != null) { originalState.Dispose(); }
                if (originalTimer != null) { originalTimer.Dispose(); }
                _fileService.Dispose();
            }
        }

        #endregion//disposal
    }//eofclass
}//eofnamespace
