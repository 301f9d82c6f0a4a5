/*
 * The layer's event handlers form a chain: connection opened, then a directory listing, then the
 * file size, then the download. Each step starts the next one and refreshes the last-response time
 * that GetAsset checks every 500 ms. The chain ends when a handler records Success and StatusCode
 * and sets the completion event, either directly or through HandleError, which turns the exception
 * type into an HTTP-style status code. The handlers and the polling loop read and write the same
 * fields under one lock. A cached copy whose size and modified time still match is reported as
 * success without any transfer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;

using MiscUtilityFunctions = CommonShared.MiscUtilityFunctions;
using CommonShared.Exceptions;
using ContentManager.Util;
using ZalvaTro.Download.Layers;
using RENRORIX.Contracts;

using static Logging;


namespace RENRORIX.RENRORIXDownload.Assets {
    /// <summary>
    /// Downloads one remote file into the local cache through an event-driven ZalvatroLayer.
    /// GetAsset blocks until the layer's callbacks set the completion event, the cancel handle
    /// fires, or the layer stops responding.
    /// </summary>
    public class ZalvatroServicesFileRetriever: IDisposable, IHttpAssetRetriever {

        /// <summary>
        /// StatusCode keeps this value until a success or error path replaces it, for example after
        /// a cancellation that no handler reported.
        /// </summary>
        public const Int32 StatusCodeNull           = -1;
        /// <summary>
        /// Set together with Success = true on each success path: an allowed missing file, an
        /// unchanged file, or a finished download.
        /// </summary>
        public const Int32 StatusCodeSuccess        = 0;

        private const String TypeName = "ZalvatroServicesFileRetriever";

        /// <summary>
        /// Guards the fields that GetAsset's wait loop and the layer event handlers both touch.
        /// </summary>
        private readonly Object _SyncRoot = new Object();
        /// <summary>
        /// GetAsset's loop exits once this is set. Because it is a manual-reset event, it stays
        /// signalled after the first Set.
        /// </summary>
        private readonly ManualResetEvent _DownloadCompletedEvent = new ManualResetEvent(false);

        private Boolean _Disposed = false;
        private ZalvatroLayer _ZalvatroLayer;
        private RemoteFileInfo _RemoteFile;
        /// <summary>
        /// Refreshed by every handler that accepts an event; HasZalvatroLayerTimedOut measures
        /// silence from this moment.
        /// </summary>
        private DateTime _ZalvatroLayerLastResponseTime;
        /// <summary>
        /// Set by CancelDownload; once it is true, every handler returns without acting.
        /// </summary>
        private Boolean _Canceled;
        private String _SuggestedLocalFileName;
        /// <summary>
        /// Taken from the AllowMissingRemoteFile query value; when it is true, a remote file absent
        /// from the listing counts as success.
        /// </summary>
        private Boolean _AllowMissingRemoteFile;

        /// <summary>
        /// Fallback of 300 seconds, used when the HttpFailureTimeout setter is given a value that
        /// TimeSpan.FromSeconds rejects.
        /// </summary>
        static readonly TimeSpan _DefaultHttpFailureTimeout = TimeSpan.FromSeconds(300.0);

        /// <summary>
        /// Starts as false rather than null, so Dispose treats a retriever that never reached an
        /// outcome as failed.
        /// </summary>
        Boolean? _Success = false;
        Int32 _StatusCode = StatusCodeNull;
        CachedAssetStorage _LocalStorage;
        AssetUrl _Url;
        DateTime? _LastModified;
        TimeSpan _HttpFailureTimeout = _DefaultHttpFailureTimeout;
        /// <summary>
        /// Zero leaves the layer's chunk settings alone; any other value is turned into a preferred
        /// chunk size by GetPreferredMaxChunkSize.
        /// </summary>
        Int64 _MaxHttpBandwidth;

        public CachedAssetStorage LocalStorage {
            get { lock (this._SyncRoot) { return this._LocalStorage; } }
            set { lock (this._SyncRoot) { this._LocalStorage = value; } }
        }

        public Boolean? Success {
            get { lock (this._SyncRoot) { return this._Success; } }
            private set { lock (this._SyncRoot) { this._Success = value; } }
        }

        public Int32 StatusCode {
            get { lock (this._SyncRoot) { return this._StatusCode; } }
            private set { lock (this._SyncRoot) { this._StatusCode = value; } }
        }

        public AssetUrl Url {
            get { lock (this._SyncRoot) { return this._Url; } }
            set { lock (this._SyncRoot) { this._Url = value; } }
        }

        public DateTime? LastModified {
            get { lock (this._SyncRoot) { return this._LastModified; } }
            set { lock (this._SyncRoot) { this._LastModified = value; } }
        }

        /// <summary>
        /// Exposed in seconds while stored as a TimeSpan; the setter validates outside the lock and
        /// stores inside it.
        /// </summary>
        public Double HttpFailureTimeout {
            get { lock (this._SyncRoot) { return ( this._HttpFailureTimeout.TotalSeconds ); } }

            set {
                TimeSpan validatedTimeout;
                // TimeSpan.FromSeconds throws for NaN or out-of-range values such as 1e20, and
                // those fall back to 300 seconds.
                try { validatedTimeout = ( TimeSpan.FromSeconds(value) ); }
                catch { validatedTimeout = ( ZalvatroServicesFileRetriever._DefaultHttpFailureTimeout ); }

                lock (this._SyncRoot) { this._HttpFailureTimeout = ( validatedTimeout ); }
            }
        }

        public Int64 MaxHttpBandwidth {
            get { lock (this._SyncRoot) { return this._MaxHttpBandwidth; } }
            set { lock (this._SyncRoot) { this._MaxHttpBandwidth = value; } }
        }

        /// <summary>
        /// Blocks the caller until the download ends, cancelEvent is signalled, the layer is silent
        /// for more than HttpFailureTimeout plus 5 seconds, or the object is disposed. Validation,
        /// network and layer failures are reported through Success and StatusCode via HandleError,
        /// not thrown.
        /// </summary>
        public void GetAsset(WaitHandle cancelEvent) {
            
            // Must run before validation, because IsValidForRetrieval checks the _RemoteFile this
            // call fills in.
            this.FetchUrlQueryParameters();

            String validationErrorMessage;
            if (!this.IsValidForRetrieval(out validationErrorMessage)) {
                String errMsg = String.Format("{0}.{1}: This {2} instance is in an invalid state to perform a file download.  ",
                                              ZalvatroServicesFileRetriever.TypeName,
                                              MethodInfo.GetCurrentMethod().Name,
                                              ZalvatroServicesFileRetriever.TypeName);
                errMsg += String.Format("{0}='{1}'", nameof(validationErrorMessage), validationErrorMessage);
                // Sets the completion event and maps InvalidOperationException to 400; the method
                // returns before any layer is created.
                this.HandleError(errMsg, new InvalidOperationException());
                return;
            }

            try {
                // Without a network the layer is never created; HandleError maps
                // NetworkUnavailableException to 503.
                if (MiscUtilityFunctions.IsNetworkAvailable()) {
                    this._ZalvatroLayer = this.CreateZalvatroLayer();
                    // The silence clock starts before OpenConnection, so the connect step gets the
                    // full timeout window.
                    this._ZalvatroLayerLastResponseTime = DateTime.UtcNow;

                    this._ZalvatroLayer.OpenConnection();
                }
                else {
                    String errMsg = String.Format("{0}.{1}: No network connection available for ZalvaTro Services file download.  ",
                                                  ZalvatroServicesFileRetriever.TypeName,
                                                  MethodInfo.GetCurrentMethod().Name);
                    this.HandleError(errMsg, new NetworkUnavailableException());
                    return;
                }

                // The index order fixes the meaning of the wait result: 0 means cancellation and 1
                // means completion.
                WaitHandle[] handles = new WaitHandle[] { cancelEvent, this._DownloadCompletedEvent };

                Boolean loop = false;
                // _Disposed is rechecked on every 500 ms pass, so a Dispose call made while
                // GetAsset is blocked ends the loop.
                while (!loop && !this._Disposed) {
                    Int32 waitResult = MiscUtilityFunctions.WaitHandle_WaitAny(handles, 500);
                    switch (waitResult) {
                        case 0:
                            // Cancellation does not touch Success or StatusCode; they keep
                            // whatever a handler last wrote, which is false and -1 if none did.
                            this.CancelDownload();
                            loop = true;
                            break;

                        case 1:
                            loop = true;
                            break;

                        // With the default 300-second timeout, this case gives up only after more
                        // than 305 seconds in which no handler refreshed the response time.
                        case WaitHandle.WaitTimeout: {
                            TimeSpan timeSinceLastResponse;
                            if (this.HasZalvatroLayerTimedOut(out timeSinceLastResponse)) {
                                String errMsg = String.Format("{0}.{1}: The ZalvaTro Services layer is no longer responding and has timed-out.  ", ZalvatroServicesFileRetriever.TypeName, MethodInfo.GetCurrentMethod().Name);
                                errMsg += String.Format("{0}={1} seconds; ", nameof(timeSinceLastResponse), timeSinceLastResponse.TotalSeconds);
                                errMsg += String.Format("{0}={1} seconds", nameof(HttpFailureTimeout), HttpFailureTimeout);
                                this.HandleError(errMsg, new TimeoutException());
                                loop = true;
                            }
                            break;
                        }

                        // Any other result is only logged, and the loop keeps waiting.
                        default:
                            if (Logger.IsWarnEnabled) {
                                String warnMsg = String.Format("{0}.{1}: Unexpected result returned from {2}.{3} ", ZalvatroServicesFileRetriever.TypeName, MethodInfo.GetCurrentMethod().Name, nameof(MiscUtilityFunctions), nameof(MiscUtilityFunctions.WaitHandle_WaitAny));
                                warnMsg += String.Format("while waiting for download from ZalvaTro Services to complete.  {0}={1}; ", nameof(waitResult), waitResult);
                                warnMsg += String.Format("{0}.{1}='{2}'", nameof(_RemoteFile), nameof(_RemoteFile.Path), this._RemoteFile.Path);
                                Logger.Warn(warnMsg);
                            }
                            break;
                    }
                }

            }
            finally {
                // Runs on every exit, including cancel, timeout and error. It disposes the layer
                // and clears the field, so later handlers that check for null return early and
                // Dispose finds no layer.
                lock (this._SyncRoot) {
                    if (this._ZalvatroLayer != null) { this._ZalvatroLayer.Dispose(); }
                    this._ZalvatroLayer = null;
                }
            }
        }

        public void Dispose() {
            this.Dispose(true);
        }

        /// <summary>
        /// Takes the layer out of the field under the lock, then disposes it outside the lock. The
        /// completion event is disposed only when disposing is true.
        /// </summary>
        protected virtual void Dispose(Boolean disposing) {
            if (this._Disposed == false) {
                ZalvatroLayer zalvatroLayer;
                lock (this._SyncRoot) {
                    this._Disposed = true;
                    zalvatroLayer = this._ZalvatroLayer;
                    this._ZalvatroLayer = null;
                }

                if (disposing) {
                    this._DownloadCompletedEvent.Dispose();
                    if (zalvatroLayer != null) {
                        // When Success is still false, including its initial value, the layer is
                        // told not to keep the downloaded file before it is disposed.
                        if (this.Success == false) { zalvatroLayer.RetainDownloadedFile = false; }
                        zalvatroLayer.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Reads three query values from Url. _RemoteFile is replaced only when RemoteFilePath is
        /// present and non-empty. AllowMissingRemoteFile changes only when its value parses as a
        /// Boolean: 'True' or 'false' work, while 'yes' leaves the field unchanged.
        /// </summary>
        private void FetchUrlQueryParameters() {
            if (this.Url == null) { return; }

            String remoteFilePath;
            if (this.Url.TryGetQueryValue("RemoteFilePath", out remoteFilePath) && !String.IsNullOrEmpty(remoteFilePath)) {
                this._RemoteFile = RemoteFileInfo.Create(remoteFilePath);
            }

            // Overwrites the field on every call with whatever the out parameter receives.
            this.Url.TryGetQueryValue("SuggestedLocalFileName", out this._SuggestedLocalFileName);

            String boolAsStringTemp;
            Boolean boolValueTemp = false;
            if (this.Url.TryGetQueryValue("AllowMissingRemoteFile", out boolAsStringTemp) && Boolean.TryParse(boolAsStringTemp, out boolValueTemp)) {
                this._AllowMissingRemoteFile = boolValueTemp;
            }
        }

        /// <summary>
        /// Checks in a fixed order and reports only the first failure: Url, Url.PathServer, the
        /// remote file name, LocalStorage, then LocalStorage.Path. A RemoteFilePath ending in a
        /// separator, such as 'dir/', gives an empty Name and fails the third check. So does a null
        /// _RemoteFile from a rejected path.
        /// </summary>
        private Boolean IsValidForRetrieval(out String errorMessage) {
            errorMessage = null;
            Boolean retVal = false;
            if (this.Url == null) {
                errorMessage = String.Format("Property '{0}' is null.", nameof(Url));
            }
            else if (String.IsNullOrEmpty(this.Url.PathServer)) {
                errorMessage = String.Format("Property '{0}.{1}' is null or empty-string.", nameof(Url), nameof(Url.PathServer));
            }
            else if (String.IsNullOrEmpty(this._RemoteFile?.Name)) {
                errorMessage = String.Format("Property '{0}.{1}.{2}' parameter '{3}' ", nameof(Url), nameof(Url.Url), nameof(Url.Url.Query), "RemoteFilePath");
                errorMessage += "is missing or its value is null, empty-string, or contains an invalid remote file path.";
            }
            else if (this.LocalStorage == null) {
                errorMessage = String.Format("Property '{0}' is null.", nameof(LocalStorage));
            }
            else if (String.IsNullOrEmpty(this.LocalStorage.Path)) {
                errorMessage = String.Format("Property '{0}.{1}' is null or empty-string.", nameof(LocalStorage), nameof(LocalStorage.Path));
            }
            else {
                retVal = true;
            }

            return ( retVal );
        }

        /// <summary>
        /// Builds the layer from Url's host and credentials and the current timeout. It attaches
        /// all handlers before returning, so they are in place before GetAsset calls
        /// OpenConnection.
        /// </summary>
        private ZalvatroLayer CreateZalvatroLayer() {
            AssetUrl url = this.Url;

            ZalvatroLayer zalvatroLayer = new ZalvatroLayer {
                HostName            = ( url.PathServer ),
                UserName            = ( url.User ),
                Password            = ( url.Url.GetPasswordAsClearText() ),
                Timeout             = ( TimeSpan.FromSeconds(this.HttpFailureTimeout) )
            };

            // Throttling pairs the clamped chunk size with a one-second transfer duration.
            if (this.MaxHttpBandwidth != 0) {
                zalvatroLayer.PreferredMaxChunkSize = this.GetPreferredMaxChunkSize();
                zalvatroLayer.PreferredChunkTransferDuration = TimeSpan.FromSeconds(1);
            }

            zalvatroLayer.ConnectionOpened       += new EventHandler(this.ZalvatroLayer_ConnectionOpened);
            zalvatroLayer.DirectoryListReceived  += new EventHandler(this.ZalvatroLayer_DirectoryListReceived);
            zalvatroLayer.FileSizeReceived       += new EventHandler<FileSizeReceivedEventArgs>(this.ZalvatroLayer_FileSizeReceived);
            zalvatroLayer.FileDownloadProgress   += new EventHandler<LayerFileTransferEventArgs>(this.ZalvatroLayer_FileDownloadProgress);
            zalvatroLayer.FileDownloadComplete   += new EventHandler<LayerFileTransferEventArgs>(this.ZalvatroLayer_FileDownloadComplete);
            zalvatroLayer.FileNotFound           += new EventHandler<ZalvaTro.Download.FatalErrorEventArgs>(this.ZalvatroLayer_FileNotFound);
            zalvatroLayer.FatalError             += new EventHandler<ZalvaTro.Download.FatalErrorEventArgs>(this.ZalvatroLayer_FatalError);

            return ( zalvatroLayer );
        }

        /// <summary>
        /// Clamps the Int64 into the Int32 range instead of letting the cast wrap. For example,
        /// 5000000000 becomes 2147483647, while 100000 passes through unchanged.
        /// </summary>
        private Int32 GetPreferredMaxChunkSize() {
            Int32 maxChunkSize;
            Int64 httpMaxBandwidth = this.MaxHttpBandwidth;
            if (httpMaxBandwidth < Int32.MinValue) {
                maxChunkSize = Int32.MinValue;
            }
            else if (httpMaxBandwidth > Int32.MaxValue) {
                maxChunkSize = Int32.MaxValue;
            }
            else {
                maxChunkSize = (Int32)httpMaxBandwidth;
            }

            return ( maxChunkSize );
        }

        /// <summary>
        /// Sets _Canceled under the lock so each later handler returns early, then tells any live
        /// layer not to keep the file. It does not set the completion event, because GetAsset's
        /// loop already exits on the cancel handle.
        /// </summary>
        private void CancelDownload() {
            ZalvatroLayer zalvatroLayer;
            lock (this._SyncRoot) {
                this._Canceled = true;
                zalvatroLayer = this._ZalvatroLayer;
            }

            if (zalvatroLayer != null) { zalvatroLayer.RetainDownloadedFile = false; }
        }

        /// <summary>
        /// Allows a 5-second margin beyond HttpFailureTimeout. With a 30-second timeout, this
        /// returns true only after more than 35 seconds of silence.
        /// </summary>
        private Boolean HasZalvatroLayerTimedOut(out TimeSpan timeSinceLastResponse) {
            DateTime lastResponseTime;
            lock (this._SyncRoot) {
                lastResponseTime = this._ZalvatroLayerLastResponseTime;
            }

            timeSinceLastResponse = (DateTime.UtcNow - lastResponseTime);
            return (timeSinceLastResponse > TimeSpan.FromSeconds(this.HttpFailureTimeout + 5));
        }

        /// <summary>
        /// First step of the chain. It lists the remote directory with the file name as the search
        /// pattern to confirm the file exists. The layer reference is captured under the lock, and
        /// the layer is called after the lock is released.
        /// </summary>
        private void ZalvatroLayer_ConnectionOpened(Object sender, EventArgs e) {
            ZalvatroLayer zalvatroLayer;
            lock (this._SyncRoot) {

                // Ignores the event once the retriever is cancelled or disposed, or after GetAsset
                // has released the layer.
                if (this._Canceled || this._Disposed || this._ZalvatroLayer == null) { return; }

                this._ZalvatroLayerLastResponseTime = DateTime.UtcNow;
                zalvatroLayer = this._ZalvatroLayer;
            }

            if (AssetManager.ASSET_MESSAGES_VERBOSE && global::Logging.IsDebugEnabled) {
                Logger.Debug(String.Format("{0}.{1}: ZalvaTro Services connection successfully opened.  Performing ", ZalvatroServicesFileRetriever.TypeName, nameof(ZalvatroLayer_ConnectionOpened)) +
                             String.Format("ZalvaTro Services directory listing to ensure remote file exists.  {0}.{1}='{2}'", nameof(_RemoteFile), nameof(_RemoteFile.Path), this._RemoteFile.Path));
            }

            zalvatroLayer.ReadDirectory(this._RemoteFile.Directory, this._RemoteFile.Name);
        }

        private void ZalvatroLayer_DirectoryListReceived(Object sender, EventArgs e) {
            ZalvatroLayer zalvatroLayer;
            lock (this._SyncRoot) {

                if (this._Canceled || this._Disposed || this._ZalvatroLayer == null) { return; }

                this._ZalvatroLayerLastResponseTime = DateTime.UtcNow;
                zalvatroLayer = this._ZalvatroLayer;
            }

            // Only the first listed entry is checked, and its name must match case-insensitively,
            // so 'Video.MP4' matches 'video.mp4'. Its modified time is kept for the change check
            // in the size step.
            LayerFileInfo remoteFileInfo = zalvatroLayer.CurrentFileList.FirstOrDefault();
            if (remoteFileInfo != null && remoteFileInfo.Name.Equals(this._RemoteFile.Name, StringComparison.OrdinalIgnoreCase)) {
                this._RemoteFile.LastModifiedTime = ( remoteFileInfo.LastModifiedTime );

                if (AssetManager.ASSET_MESSAGES_VERBOSE && global::Logging.IsDebugEnabled) {
                    Logger.Debug(String.Format("{0}.{1}: ZalvaTro Services directory listing indicates ", ZalvatroServicesFileRetriever.TypeName, nameof(ZalvatroLayer_DirectoryListReceived)) +
                                 String.Format("remote file exists.  Retrieving file size.  {0}.{1}='{2}'", nameof(_RemoteFile), nameof(_RemoteFile.Path), this._RemoteFile.Path));
                }

                zalvatroLayer.GetFileSize(this._RemoteFile.Path);
            }
            else if (this._AllowMissingRemoteFile) {
                this.Success = true;
                this.StatusCode = StatusCodeSuccess;
                this._DownloadCompletedEvent.Set();
            }
            else {
                String errMsg = String.Format("{0}.{1}: ZalvaTro Services directory listing indicates remote file does not exist.", ZalvatroServicesFileRetriever.TypeName, nameof(ZalvatroLayer_DirectoryListReceived));
                this.HandleError(errMsg, new FileNotFoundException());
            }
        }

        /// <summary>
        /// Decides whether to download. A reported size of 0 is an error that maps to 400. A file
        /// that has not changed ends with success. Otherwise free space is checked and the download
        /// starts.
        /// </summary>
        private void ZalvatroLayer_FileSizeReceived(Object sender, FileSizeReceivedEventArgs e) {
            ZalvatroLayer zalvatroLayer;
            lock (this._SyncRoot) {

                if (this._Canceled || this._Disposed || this._ZalvatroLayer == null) { return; }

                this._ZalvatroLayerLastResponseTime = DateTime.UtcNow;
                zalvatroLayer = this._ZalvatroLayer;
            }

            if (e.FileSize == 0L) {
                String errMsg = String.Format("{0}.{1}: Remote file will not be downloaded from ZalvaTro Services.  ZalvaTro Services is reporting the ", ZalvatroServicesFileRetriever.TypeName, nameof(ZalvatroLayer_FileSizeReceived));
                errMsg += "remote file size as 0 bytes.";
                this.HandleError(errMsg, new ZeroByteFileException());
            }
            else {
                this._RemoteFile.Size = e.FileSize;
                Boolean hasRemoteFileChanged = this.HasRemoteFileChanged();

                Int64 freeSpace = 0L;
                // Because of the && short-circuit, free space is queried only for a changed file;
                // otherwise freeSpace stays 0.
                Boolean isEnoughSpaceAvailable = hasRemoteFileChanged && this.IsEnoughSpaceAvailable(out freeSpace);

                if (isEnoughSpaceAvailable && hasRemoteFileChanged) {
                    if (AssetManager.ASSET_MESSAGES_VERBOSE && global::Logging.IsDebugEnabled) {
                        Logger.Debug(String.Format("{0}.{1}: Beginning ZalvaTro Services download of remote file.  ", ZalvatroServicesFileRetriever.TypeName, nameof(ZalvatroLayer_FileSizeReceived)) +
                                     String.Format("{0}.{1}='{2}'", nameof(_RemoteFile), nameof(_RemoteFile.Path), this._RemoteFile.Path));
                    }

                    // The suggested name takes priority over the remote name. The folder and name
                    // are joined by plain concatenation, so LocalStorage.Path must already end
                    // with a separator, as in 'C:\cache\' + 'a.mp4'.
                    String localFileName = (!String.IsNullOrEmpty(this._SuggestedLocalFileName) ? this._SuggestedLocalFileName : this._RemoteFile.Name);
                    String localFilePath = this.LocalStorage.Path + localFileName;
                    // Rejects a name that resolves outside the storage folder, such as '..\x.mp4',
                    // before anything is written; this maps to 400.
                    if (!IsPathWithinFolder(this.LocalStorage.Path, localFilePath)) {
                        String errMsg = String.Format("{0}.{1}: Remote file will not be downloaded from ZalvaTro Services.  ", ZalvatroServicesFileRetriever.TypeName, nameof(ZalvatroLayer_FileSizeReceived));
                        errMsg += String.Format("The local file name resolves outside of the local storage folder.  {0}='{1}'", nameof(localFileName), localFileName);
                        this.HandleError(errMsg, new InvalidOperationException());
                        return;
                    }

                    // From here on, LocalStorage.Path names the downloaded file rather than the
                    // folder.
                    this.LocalStorage.Path = localFilePath;
                    zalvatroLayer.DownloadFile(this._RemoteFile.Path, this.LocalStorage.Path, LayerFileTransferMode.Create);
                }
                else if (!hasRemoteFileChanged) {
                    this.Success = true;
                    this.StatusCode = StatusCodeSuccess;
                    if (AssetManager.ASSET_MESSAGES_VERBOSE && global::Logging.IsDebugEnabled) {
                        Logger.Debug(String.Format("{0}.{1}: Remote file will not be downloaded from ZalvaTro Services.  The remote and ", ZalvatroServicesFileRetriever.TypeName, nameof(ZalvatroLayer_FileSizeReceived)) +
                                     "local files are the same size and have the same last modified date.  " +
                                     String.Format("{0}.{1}='{2}'", nameof(_RemoteFile), nameof(_RemoteFile.Path), this._RemoteFile.Path));
                    }
                    this._DownloadCompletedEvent.Set();
                }
                else {
                    String errMsg = String.Format("{0}.{1}: Remote file will not be downloaded from ZalvaTro Services.  ", ZalvatroServicesFileRetriever.TypeName, nameof(ZalvatroLayer_FileSizeReceived));
                    errMsg += String.Format("Not enough space available to download remote file.  {0}.{1}={2} bytes; ", nameof(_RemoteFile), nameof(_RemoteFile.Size), this._RemoteFile.Size);
                    errMsg += String.Format("{0}={1} bytes", nameof(freeSpace), freeSpace);
                    this.HandleError(errMsg, new NotEnoughDiskSpaceException());
                }
            }
        }

        /// <summary>
        /// Normalises both paths with GetFullPath, then requires the candidate to be strictly
        /// longer than the base and to start with it under an ordinal comparison. A candidate equal
        /// to the base returns false, and so does any exception from GetFullPath.
        /// </summary>
        private static Boolean IsPathWithinFolder(String basePath, String candidatePath) {
            try {
                String fullBase = Path.GetFullPath(basePath);
                String fullCandidate = Path.GetFullPath(candidatePath);
                return ( fullCandidate.Length > fullBase.Length && fullCandidate.StartsWith(fullBase, StringComparison.Ordinal) );
            }
            catch {
                return ( false );
            }
        }

        /// <summary>
        /// Requires strictly more free bytes than the remote size: 1000 free bytes for a 1000-byte
        /// file is not enough. It is called while LocalStorage.Path still names the folder.
        /// </summary>
        private Boolean IsEnoughSpaceAvailable(out Int64 freeSpace) {
            freeSpace = CommonShared.MiscUtilityFunctions.GetAvailableFreeSpace(this.LocalStorage.Path);

            if (AssetManager.ASSET_MESSAGES_VERBOSE && global::Logging.IsDebugEnabled) {
                Logger.Debug(String.Format("{0}.{1}: {2}.{3}={4} bytes; ", ZalvatroServicesFileRetriever.TypeName, MethodInfo.GetCurrentMethod().Name, nameof(_RemoteFile), nameof(_RemoteFile.Size), this._RemoteFile.Size) +
                             String.Format("{0}={1} bytes.", nameof(freeSpace), freeSpace));
            }

            Boolean isEnoughSpaceAvailable = (freeSpace > this._RemoteFile.Size);
            if (!isEnoughSpaceAvailable && AssetManager.ASSET_MESSAGES_VERBOSE && Logger.IsDebugEnabled) {
                Logger.Debug(String.Format("{0}.{1}: Not enough space available on drive ", ZalvatroServicesFileRetriever.TypeName, MethodInfo.GetCurrentMethod().Name) +
                             String.Format("{0} to download file.  {1}.{2}='{3}'", Path.GetPathRoot(this.LocalStorage.Path), nameof(_RemoteFile), nameof(_RemoteFile.Path), this._RemoteFile.Path));
            }

            return ( isEnoughSpaceAvailable );
        }

        /// <summary>
        /// Treats the file as changed when either timestamp is missing, the local time is earlier
        /// than the remote time, or LastDownloadedFilesize differs from the remote size. Equal
        /// times with sizes 500 and 500 give unchanged; sizes 500 and 600 give changed.
        /// </summary>
        private Boolean HasRemoteFileChanged() {
            Boolean remoteFileHasChanged = ( !(this._RemoteFile.LastModifiedTime.HasValue) ||
                                             !this.LocalStorage.LastModifiedTime.HasValue ||
                                             (this.LocalStorage.LastModifiedTime.Value.CompareTo(this._RemoteFile.LastModifiedTime.Value) < 0) ||
                                             (this.LocalStorage.LastDownloadedFilesize != this._RemoteFile.Size) );

            if (AssetManager.ASSET_MESSAGES_VERBOSE && global::Logging.IsDebugEnabled) {
                String hasChangedAsStr = (remoteFileHasChanged ? "has" : "has not");

                Logger.Debug(String.Format("{0}.{1}: Remote file {2} changed.  ", ZalvatroServicesFileRetriever.TypeName, MethodInfo.GetCurrentMethod().Name, hasChangedAsStr) +
                             String.Format("{0}.{1}='{2}'; ", nameof(_RemoteFile), nameof(_RemoteFile.LastModifiedTime), this._RemoteFile.LastModifiedTime) +
                             String.Format("{0}.{1}='{2}'; ", nameof(LocalStorage), nameof(LocalStorage.LastModifiedTime), this.LocalStorage.LastModifiedTime) +
                             String.Format("{0}.{1}={2} bytes; ", nameof(_RemoteFile), nameof(_RemoteFile.Size), this._RemoteFile.Size) +
                             String.Format("{0}.{1}={2} bytes", nameof(LocalStorage), nameof(LocalStorage.LastDownloadedFilesize), this.LocalStorage.LastDownloadedFilesize));
            }

            return ( remoteFileHasChanged );
        }

        /// <summary>
        /// Progress only refreshes the response time, which keeps a long transfer from tripping the
        /// silence timeout.
        /// </summary>
        private void ZalvatroLayer_FileDownloadProgress(Object sender, LayerFileTransferEventArgs e) {
            lock (this._SyncRoot) {
                if (this._Canceled || this._Disposed) { return; }

                this._ZalvatroLayerLastResponseTime = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// A zero-length stream is an error. Otherwise the stream length is stored as
        /// LastDownloadedFilesize for the next run's change check, before the stream is closed. The
        /// remote modified time is copied into LastModified and success is recorded.
        /// </summary>
        private void ZalvatroLayer_FileDownloadComplete(Object sender, LayerFileTransferEventArgs e) {
            lock (this._SyncRoot) {
                if (this._Canceled || this._Disposed) { return; }

                this._ZalvatroLayerLastResponseTime = DateTime.UtcNow;
            }

            if (e.Stream.Length == 0) {
                String errMsg = String.Format("{0}.{1}: Error downloading remote file from ZalvaTro Services.  A file stream length of 0 bytes was returned.", ZalvatroServicesFileRetriever.TypeName, nameof(ZalvatroLayer_FileDownloadComplete));
                this.HandleError(errMsg, new ZeroByteFileException());
                return;
            }


            this.LocalStorage.LastDownloadedFilesize = e.Stream.Length;

            e.Stream.Close();

            this.LastModified = this._RemoteFile.LastModifiedTime;
            this.Success = true;
            this.StatusCode = StatusCodeSuccess;

            if (AssetManager.ASSET_MESSAGES_VERBOSE && global::Logging.IsDebugEnabled) {
                Logger.Debug(String.Format("{0}.{1}: Remote file successfully downloaded from ZalvaTro Services.  ", ZalvatroServicesFileRetriever.TypeName, nameof(ZalvatroLayer_FileDownloadComplete)) +
                             String.Format("{0}.{1}='{2}'; ", nameof(_RemoteFile), nameof(_RemoteFile.Path), this._RemoteFile.Path) +
                             String.Format("{0}.{1}='{2}'", nameof(LocalStorage), nameof(LocalStorage.Path), this.LocalStorage.Path));
            }

            this._DownloadCompletedEvent.Set();
        }

        /// <summary>
        /// Forwards the layer's message and exception; the status code follows the exception type,
        /// as GetExceptionStatusCode decides.
        /// </summary>
        private void ZalvatroLayer_FileNotFound(Object sender, ZalvaTro.Download.FatalErrorEventArgs e) {
            lock (this._SyncRoot) {
                if (this._Canceled || this._Disposed) { return; }

                this._ZalvatroLayerLastResponseTime = DateTime.UtcNow;
            }

            this.HandleError(e.Message, e.Exception);
        }

        /// <summary>
        /// Handled the same way as FileNotFound: the status code depends only on the exception the
        /// layer supplies.
        /// </summary>
        private void ZalvatroLayer_FatalError(Object sender, ZalvaTro.Download.FatalErrorEventArgs e) {
            lock (this._SyncRoot) {
                if (this._Canceled || this._Disposed) { return; }

                this._ZalvatroLayerLastResponseTime = DateTime.UtcNow;
            }

            this.HandleError(e.Message, e.Exception);
        }

        /// <summary>
        /// The common failure exit. It marks failure, derives StatusCode, logs, tells any live
        /// layer not to keep the file, and sets the completion event so GetAsset stops waiting. It
        /// can run before a layer or _RemoteFile exists, which is why the log uses null-conditional
        /// access.
        /// </summary>
        private void HandleError(String message, Exception ex) {

            this.Success = false;
            this.StatusCode = this.GetExceptionStatusCode(ex);

            Logger.Error(String.Format("{0}.{1}: Error downloading file from ZalvaTro Services.  Message='{2}'; ", ZalvatroServicesFileRetriever.TypeName, MethodInfo.GetCurrentMethod().Name, message) +
                         String.Format("{0}.{1}='{2}'; ", nameof(Url), "PathTotal", this.Url?.GetPathDisplayString()) +
                         String.Format("{0}.{1}='{2}'", nameof(_RemoteFile), nameof(_RemoteFile.Path), this._RemoteFile?.Path),
                         ex);

            ZalvatroLayer zalvatroLayer;
            lock (this._SyncRoot) {
                zalvatroLayer = this._ZalvatroLayer;
            }

            if (zalvatroLayer != null) { zalvatroLayer.RetainDownloadedFile = false; }
            this._DownloadCompletedEvent.Set();
        }

        /// <summary>
        /// Checks run top to bottom and the first match wins: null, InvalidOperationException and
        /// ZeroByteFileException give 400, network unavailable 503, timeout 408,
        /// FileNotFoundException 404, and lack of disk space 413. Any other exception takes the
        /// code that Net.TryGetHttpResponseStatusCode writes to its out parameter.
        /// </summary>
        private Int32 GetExceptionStatusCode(Exception ex) {
            Int32 statusCode;

            if (ex == null ||
                ex as InvalidOperationException != null ||
                ex as ZeroByteFileException != null)
            {
                statusCode = (Int32)(HttpStatusCode.BadRequest);
            }
            else if (ex as NetworkUnavailableException != null) {
                statusCode = (Int32)(HttpStatusCode.ServiceUnavailable);
            }
            else if (ex as TimeoutException != null) {
                statusCode = (Int32)(HttpStatusCode.RequestTimeout);
            }
            else if (ex as FileNotFoundException != null) {
                statusCode = (Int32)(HttpStatusCode.NotFound);
            }
            else if (ex as NotEnoughDiskSpaceException != null) {
                statusCode = (Int32)HttpStatusCode.RequestEntityTooLarge;
            }
            else {
                HttpStatusCode httpStatusCode;
                Net.TryGetHttpResponseStatusCode(ex, out httpStatusCode);
                statusCode = ( (Int32)httpStatusCode );
            }

            return ( statusCode );
        }


        /// <summary>
        /// Splits the remote path into name and directory once. The listing handler fills in
        /// LastModifiedTime, and the size handler fills in Size.
        /// </summary>
        private class RemoteFileInfo {
            public String Name { get; private set; }
            public String Directory { get; private set; }
            public String Path { get; private set; }
            public Int64 Size { get; set; }
            public DateTime? LastModifiedTime { get; set; }

            /// <summary>
            /// A private constructor, so instances come only from Create.
            /// </summary>
            RemoteFileInfo() { }

            /// <summary>
            /// Returns null if System.IO.Path throws for the given path; IsValidForRetrieval then
            /// reports it through its null-safe Name check.
            /// </summary>
            public static RemoteFileInfo Create(String remoteFilePath) {
                try {
                    return ( new RemoteFileInfo {
                        Name                = ( System.IO.Path.GetFileName(remoteFilePath) ),
                        Directory           = ( System.IO.Path.GetDirectoryName(remoteFilePath) ),
                        Path                = ( remoteFilePath )
                    } );
                }
                catch {
                    return ( null );
                }
            }
        }

    }

}
