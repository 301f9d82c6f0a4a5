using System;
using System.Collections.Generic;
using System.IO;

using FileTransferBase = ZalvaTro.WebServicesClient.FileTransferBase;
using ErrorEventArgs = ZalvaTro.WebServicesShared.ErrorEventArgs;
using ZalvaTro.WebServicesClient.filetransfer;
using ZalvaTro.WebServicesShared;

namespace ZalvaTro.WebServicesClient
{
    /// <summary>
    /// Uploads LOG files to the ZalvaTro Services.
    /// 
    /// User must call methods in order.
    /// Call <see cref="StartAsync"/> to start a transaction.
    /// Then call <see cref="UploadFilesAsync"/>.
    /// </summary>
    public class LogClient : IDisposable
    {
        // API events are raised by background threads.  Make sure API
        // calling code synchronizes on these events:
        //      Ready
        //      Canceled
        //      Error
        
        ZalvaTro.WebServicesShared.PlayerProfile _playerProfile;

        FileTransferService _fileService;

        private string _zipPath;
        private string _serverFileName;
        private FileUploader _uploader;

        // Changed via Dispose().
        private bool _isDisposed = false;

        // Sync using this.
        private readonly object _lock = new object();

        public LogClient(string zalvatroServicesUrl, ZalvatroCredentials credentials)
        {
            if (string.IsNullOrWhiteSpace(zalvatroServicesUrl)) { throw new ArgumentNullException("zalvatroServicesUrl"); }
            if (credentials == null) { throw new ArgumentNullException("credentials"); }

            _fileService = ClientUtils.CreateFileTransferService(zalvatroServicesUrl);
            _fileService.ZalvatroCredentialsValue = credentials;
        }

        /// <summary>
        /// Begin an asynchronous upload transaction.  After some error checking,
        /// the. if there is an error checking, the operation will likely raise one
        /// of these events on the background thread:
        ///     1. Error.
        ///     2. Canceled.  
        ///     3. Ready - wait for this event to proceed with <see href="UploadFilesAsync"/>.
        /// This method may raise an exception immediately if parameterization checks fail.
        /// </summary>
        /// <param name="playerProfile">Profile information about the player.</param>
        public void StartAsync(PlayerProfile playerProfile)
        {
            if (playerProfile == null) { throw new ArgumentNullException("playerProfile"); }

            // PublicId is later sent with the archive-processing request and Name builds the
            // server file name, so both must be set before any work starts.
            if (playerProfile.PublicId == Guid.Empty)
            {
                throw new ArgumentException("Supplied profile didn't include PublicId.");
            }
            if (string.IsNullOrWhiteSpace(playerProfile.Name))
            {
                throw new ArgumentException("Supplied profile didn't include Name.");
            }

            // Holding the lock across the dispose check and the call keeps Dispose from nulling
            // _fileService in between.
            lock (_lock)
            {
                if (_isDisposed) { throw new ObjectDisposedException("LogClient"); }

                _playerProfile = playerProfile;

                try
                {
                    // Get the server's max receive size before uploading files.
                    // That will help avoid sending more data than
                    // the server can receive in one request therby avoiding the
                    // 404 NOT FOUND error in WCF.  If that happens, the server
                    // never raises a chunk timeout event.

                    _fileService.GetMaxRequestLengthCompleted += this.FileService_GetMaxRequestLengthCompleted;
                    // The service instance is passed as the user state, and the result arrives on
                    // the completion handler, usually on a background thread.
                    _fileService.GetMaxRequestLengthAsync(_fileService);
                }
                catch (Exception ex)
                {
                    // A failure to start the request is reported through Error rather than thrown,
                    // and here Error runs on the calling thread while the lock is held.
                    OnError(new ErrorEventArgs(ex));
                }
            }
        }

        void FileService_GetMaxRequestLengthCompleted(object sender, GetMaxRequestLengthCompletedEventArgs e)
        {
            lock (_lock)
            {
                // A cancelled or post-dispose completion raises no event at all, so callers see
                // neither Ready nor Error for it.
                if (_isDisposed || e.Cancelled) { return; }

                // Unsubscribing here means a later StartAsync subscribes once again rather than
                // stacking handlers that would raise Ready twice.
                _fileService.GetMaxRequestLengthCompleted -= this.FileService_GetMaxRequestLengthCompleted;
            }

            // Events are raised outside the lock, so a handler that blocks or waits on another
            // thread does not hold up calls into this client.
            var wsEx = SharedUtils.CheckForCustomError(e);
            if (wsEx != null)
            {
                OnError(new ErrorEventArgs(wsEx));
            }
            else if (e.Error == null)
            {
                OnReady(EventArgs.Empty);
            }
            else
            {
                OnError(new ErrorEventArgs(e.Error));
            }
        }

        public event EventHandler Ready;

        protected virtual void OnReady(EventArgs e)
        {
            // Copying the delegate first means an unsubscribe between the null check and the call
            // can't cause a NullReferenceException.
            var readyEvent = Ready;

            if (readyEvent != null) { readyEvent(this, e); }
        }

        /// <summary>
        /// Raised when the user cancels one of the asynchronous
        /// methods with <see cref="ZalvaTro.WebServicesClient.FileUploader.CancelOperation"/>.
        /// </summary>
        public event EventHandler Canceled;

        private void OnCanceled()
        {
            var canceledEvent = Canceled;

            // Handlers receive null rather than EventArgs.Empty and must not dereference it.
            if (canceledEvent != null) { canceledEvent(this, null); }
        }

        /// <summary>
        /// Raised when the file upload completes successfully.
        /// </summary>
        public event EventHandler FileUploaded;

        protected virtual void OnFileUploaded(EventArgs e)
        {
            var uploadedEvent = FileUploaded;

            if (uploadedEvent != null) { uploadedEvent(this, e); }
        }

        /// <summary>
        /// Raised when any error occurs during the transaction.
        /// </summary>
        public event EventHandler<ErrorEventArgs> Error;

        protected virtual void OnError(ErrorEventArgs e)
        {
            var errorEvent = Error;

            if (errorEvent != null) { errorEvent(this, e); }
        }

        /// <summary>
        /// Sends Log files to the WCF Services in a single compressed archive zip.
        /// Call this once the <see cref="Ready"/> event is raised.
        /// </summary>
        /// <param name="logsToUpload">List of file names to zip and upload.</param>
        /// <param name="pathToFiles">Path to the log files to upload.</param>
        public void UploadFilesAsync(List<string> logsToUpload, string pathToFiles)
        {
            lock (_lock)
            {
                // This implementation zips all requested LOG files into a single
                // zip. Then the zip file is uploaded to the server.  Since the
                // zip is typically small
                // (1000 files * 5 MB/file = 5 GB, but often is less than 5 MB),
                // the server need not do any combining or concatenation of file segments.
                // Also, clients may dispose of old LOGs as soon as the zip is done.

                // This implementation preserves the same API as if each file were uploaded
                // individually.  Essentially, only one call, here, to UploadFileAsync happens.
                // Hence, the client in this case has no advantage in uploading
                // multiple files in one call because the user sees only one event for 
                // the uploaded zip with all the logs in one archive.
                // This is mostly a server-side feature to avoid subsequent file combining tasks.

                _zipPath = Path.GetTempFileName();
                // _zipPath now names an empty temp file, so the failure path below must delete it.
                var logPaths = logsToUpload.ConvertAll(name => Path.Combine(pathToFiles ?? string.Empty, name));
                var packer = new ZipWriter(logPaths, _zipPath);

                try
                {
                    packer.Execute();
                }
                catch (Exception ex)
                {
                    OnError(new ErrorEventArgs(ex));
                    // On a packing failure no upload starts and the temp archive is removed after
                    // Error is raised.
                    DeleteTempFile();
                    return;
                }

                // This relies on StartAsync having stored _playerProfile; without it the file name
                // step throws.
                UploadAsync();
            }
        }

        private void UploadAsync()
        {
            var uploader = new FileUploader(_fileService)
            {
                ServiceUploadTimeout = 300000,
                VerifyUponCompletion = false // For now we don't do byte-by-byte verification.
            };

            uploader.Canceled += this.Uploader_Canceled;
            uploader.Error += this.Uploader_Error;
            uploader.FileUploaded += this.Uploader_FileUploaded;

            // The name is kept because the same name must be given to the server when asking it to
            // process the archive.
            _serverFileName = SharedUtils.GenerateLogUploadServerFilename(_playerProfile.Name);

            _uploader = uploader;

            _uploader.UploadFileAsync(_zipPath, DirectoryChoice.Upload, _serverFileName);
        }

        private void DisposeUploader()
        {
            lock (_lock)
            {
                // The null check makes this safe to call from each uploader handler and again from
                // Dispose.
                if (_uploader != null)
                {
                    _uploader.Dispose();
                    _uploader = null;
                }

                DeleteTempFile();
            }
        }

        void Uploader_Canceled(object sender, EventArgs e)
        {
            // Resources are released before Canceled is raised, so a handler may dispose this
            // client or start again.
            DisposeUploader();
            OnCanceled();
        }

        private void Uploader_FileUploaded(object sender, FileTransferBase.StreamEventArgs e)
        {
            // The stream handed over by the uploader is closed here before the temp archive is
            // deleted.
            e.Stream.Dispose();
            DisposeUploader();

            lock (_lock)
            {
                // Dispose may have run on another thread while the uploader was torn down, leaving
                // _fileService null.
                if (_isDisposed) { return; }

                _fileService.ProcessLogArchiveCompleted += this.FileService_ProcessLogArchiveCompleted;
                // The server is told which uploaded file to process and which player it belongs
                // to.
                _fileService.ProcessLogArchiveAsync(_serverFileName, _playerProfile.PublicId.ToString(), _fileService);
            }
        }

        private void FileService_ProcessLogArchiveCompleted(object sender, ProcessLogArchiveCompletedEventArgs e)
        {
            lock (_lock)
            {
                if (_isDisposed) { return; }

                _fileService.ProcessLogArchiveCompleted -= this.FileService_ProcessLogArchiveCompleted;

                if (e.Cancelled) { return; }
            }

            var wsEx = ZalvaTro.WebServicesShared.SharedUtils.CheckForCustomError(e);
            if (wsEx != null)
            {
                OnError(new ErrorEventArgs(wsEx));
            }
            else if (e.Error == null)
            {
                OnFileUploaded(EventArgs.Empty);
            }
            else
            {
                OnError(new ErrorEventArgs(e.Error));
            }
        }

        void Uploader_Error(object source, ErrorEventArgs e)
        {
            DisposeUploader();
            OnError(e);
        }

        #region IDisposable implementation

        /// <summary>
        /// Gets whether the object has been disposed of.
        /// Use this property instead of <see href="_isDisposed"/>.
        /// That is because <see href="IsDisposed"/> is thread safe.
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                lock (_lock)
                {
                    return _isDisposed;
                }
            }
        }

        public void Dispose()
        {
            this.Dispose(true);            
            GC.SuppressFinalize(this);
        }

        ~LogClient()
        {
            Dispose(false);
        }

        private void DeleteTempFile()
        {
            lock (_lock)
            {
                if (!string.IsNullOrWhiteSpace(_zipPath))
                {
                    try
                    {
                        File.Delete(_zipPath);
                        // The path is cleared only after a successful delete, so a later call
                        // tries the delete again.
                        _zipPath = null;
                    }
                    catch
                    {
                        // Ignore; user can take care of temp files..
                    }
                }
            }
        }

        /// <summary>
        /// Dispose of the uploader, the file service and the temporary archive.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (_lock)
            {
                // Repeated Dispose calls return here, so teardown runs once.
                if (_isDisposed) { return; }

                // Setting the flag first makes completion handlers that arrive during teardown
                // return early.
                _isDisposed = true;

                // Cancel can't be called from an Event handler.
                DisposeUploader();

                if (_fileService != null)
                {
                    _fileService.Dispose();
                    _fileService = null;
                }

                DeleteTempFile();
            }
        }
        #endregion IDisposable implementation
    }
}
