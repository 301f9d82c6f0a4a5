/*
 * Wraps a FileTransferService web client as a layer for remote file operations, reporting every
 * result through events and never through return values. OpenConnection runs on a background task:
 * it builds or reuses the service, attaches either an SSO access token or company/user/password
 * credentials, then asks the server for its maximum request length. Each single request (delete,
 * rename, create directory, list, file size) starts a one-shot timer whose fresh cookie object
 * travels as the call's user state. The matching completion handler checks that cookie,
 * unsubscribes itself, stops the timer and raises Canceled, FatalError or a success event; if the
 * timer fires first, it raises FatalError with a TimeoutException. Transfers go through a
 * FileDownloader or FileUploader that is created once per connection and whose events are relayed.
 * All shared fields are guarded by _lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Security;
using System.Security.Authentication;

using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ZalvaTro.WebServicesShared;
using ZalvaTro.WebServicesClient;
using ZalvaTro.WebServicesClient.filetransfer;
using static Logging;
using ErrorEventArgs = ZalvaTro.WebServicesShared.ErrorEventArgs;

namespace ZalvaTro.Download.Layers
{
	/// <summary>
	/// ZalvaTro webservices file transfer protocol.
	/// </summary>
	public class ZalvatroLayer : ILayer, IDisposable
	{
		#region Data

		/// <summary>
		/// Single lock for every field below. StartTimer takes it again while callers already hold
		/// it, which works because Monitor locks are reentrant.
		/// </summary>
		private readonly object _lock = new object();
		private bool _isDisposed;
		/// <summary>
		/// Starts at 16 KB and is replaced once GetMaxRequestLength completes.
		/// </summary>
		private long _maxRequestLength = 16384; // 16KB
		/// <summary>
		/// Stays -1 until UploadFile finds the local file. It is reported as the total size in
		/// upload progress, and UploadStream called on its own does not update it.
		/// </summary>
		private long _uploadFileLengthInBytes = -1;
		/// <summary>
		/// Cleared and refilled on each directory listing. CurrentFileList returns this same
		/// instance, not a copy.
		/// </summary>
		private readonly List<LayerFileInfo> _currentFileList = new List<LayerFileInfo>();
		private FileDownloader _downloader;
		private FileUploader _uploader;
		private FileTransferService _fileService;
		private bool _didTimeout;
		private bool _destroySocketsOnTimeout;
		/// <summary>
		/// One-shot timer for the single outstanding request. StartTimer refuses to start a new
		/// request while it is non-null.
		/// </summary>
		private Timer _timer;
		/// <summary>
		/// Identifies the outstanding request by reference. Null means nothing is awaited, so late
		/// completions and late timer callbacks return without acting.
		/// </summary>
		private object _timerCookie;
		/// <summary>
		/// Used when no downloader exists yet, and copied into each new downloader.
		/// </summary>
		private bool _RetainDownloadedFile = true;
		/// <summary>
		/// Used by ReadRootDirectory and prefixed to upload paths. Download, delete, rename and
		/// create-directory paths are sent without it.
		/// </summary>
		private string _rootDirectory = string.Empty;

		#endregion

		#region Connection properties

		/// <summary>
		/// Used for each request timer, and copied into the downloader and uploader only when they
		/// are created.
		/// </summary>
		public TimeSpan Timeout
		{
			get
			{
				lock (_lock)
					return _timeout;
			}
			set
			{
				lock (_lock)
					_timeout = value;
			}
		}
		private TimeSpan _timeout = TimeSpan.FromSeconds(60);

		/// <summary>
		/// Set by the request timer or by a downloader TimeoutException. Nothing in this class
		/// clears it again.
		/// </summary>
		public bool DidTimeout
		{
			get
			{
				lock (_lock)
					return _didTimeout;
			}
		}

		public bool DestroySocketsOnTimeout
		{
			get
			{
				lock (_lock)
					return _destroySocketsOnTimeout;
			}
			set
			{
				lock (_lock)
					_destroySocketsOnTimeout = value;
			}
		}

		/// <summary>
		/// Only the downloader receives this value.
		/// </summary>
		public TimeSpan PreferredChunkTransferDuration
		{
			get
			{
				lock (_lock)
					return _preferredChunkTransferDuration;
			}
			set
			{
				lock (_lock)
					_preferredChunkTransferDuration = value;
			}
		}
		private TimeSpan _preferredChunkTransferDuration = TimeSpan.FromSeconds(1.5);

		public int PreferredMaxChunkSize
		{
			get
			{
				lock (_lock)
					return _preferredMaxChunkSize;
			}
			set
			{
				lock (_lock)
					_preferredMaxChunkSize = value;
			}
		}
		/// <summary>
		/// Equals 4194304 − 2048 bytes, the same figure the connection code computes from a server
		/// result of 4096.
		/// </summary>
		private int _preferredMaxChunkSize = 4192256;

		public int InitialChunkSize
		{
			get
			{
				lock (_lock)
					return _initialChunkSize;
			}
			set
			{
				lock (_lock)
					_initialChunkSize = value;
			}
		}
		/// <summary>
		/// 128 KiB.
		/// </summary>
		private int _initialChunkSize = 131072;

		public int ChunkSizeSampleInterval
		{
			get
			{
				lock (_lock)
					return _chunkSizeSampleInterval;
			}
			set
			{
				lock (_lock)
					_chunkSizeSampleInterval = value;
			}
		}
		private int _chunkSizeSampleInterval = 15;

		/// <summary>
		/// The setter trims the value, so assigning null throws NullReferenceException. The host is
		/// read only when a new service must be created.
		/// </summary>
		public string HostName
		{
			get
			{
				lock (_lock)
					return _hostName;
			}
			set
			{
				lock (_lock)
					_hostName = value.Trim();
			}
		}
		private string _hostName;

		public int Port
		{
			get
			{
				lock (_lock)
					return _port;
			}
			set
			{
				lock (_lock)
					_port = value;
			}
		}
		private int _port = 80;

		public bool UseSsoCredentials
		{
			get
			{
				lock (_lock)
					return _useSsoCredentials;
			}
			set
			{
				lock (_lock)
					_useSsoCredentials = value;
			}
		}
		private bool _useSsoCredentials;

		/// <summary>
		/// Trimmed like HostName, so null throws. The value is split into domain and user when the
		/// connection opens.
		/// </summary>
		public string UserName
		{
			get
			{
				lock (_lock)
					return _userName;
			}
			set
			{
				lock (_lock)
					_userName = value.Trim();
			}
		}
		private string _userName;

		/// <summary>
		/// Stored untrimmed, unlike UserName.
		/// </summary>
		public string Password
		{
			get
			{
				lock (_lock)
					return _password;
			}
			set
			{
				lock (_lock)
					_password = value;
			}
		}
		private string _password;

		public List<LayerFileInfo> CurrentFileList
		{
			get
			{
				lock (_lock)
					return _currentFileList;
			}
		}

		/// <summary>
		/// The getter prefers the live downloader's setting. The setter updates both the field and
		/// any live downloader, so a downloader created later also gets the value.
		/// </summary>
		public bool RetainDownloadedFile
		{
			get
			{
				lock (_lock)
					return _downloader?.RetainLocalFile ?? _RetainDownloadedFile;
			}
			set
			{
				lock (_lock)
				{
					_RetainDownloadedFile = value;
					if (_downloader != null)
						_downloader.RetainLocalFile = value;
				}
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// Each On* method copies the delegate to a local first, so an unsubscribe between the null
		/// check and the call cannot leave a null delegate to invoke.
		/// </summary>
		public event EventHandler ConnectionOpened;
		protected virtual void OnConnectionOpened(EventArgs e)
		{
			var handler = ConnectionOpened;
			if (handler != null)
				handler(this, e);
		}

		public event EventHandler ConnectionClosed;
		protected virtual void OnConnectionClosed(EventArgs e)
		{
			var handler = ConnectionClosed;
			if (handler != null)
				handler(this, e);
		}

		public event EventHandler DirectoryChanged;
		protected virtual void OnDirectoryChanged(EventArgs e)
		{
			var handler = DirectoryChanged;
			if (handler != null)
				handler(this, e);
		}

		public event EventHandler DirectoryChecked;
		protected virtual void OnDirectoryChecked(EventArgs e)
		{
			var handler = DirectoryChecked;
			if (handler != null)
				handler(this, e);
		}

		public event EventHandler DirectoryCreated;
		protected virtual void OnDirectoryCreated(EventArgs e)
		{
			var handler = DirectoryCreated;
			if (handler != null)
				handler(this, e);
		}

		public event EventHandler DirectoryListReceived;
		protected virtual void OnDirectoryListReceived(EventArgs e)
		{
			var handler = DirectoryListReceived;
			if (handler != null)
				handler(this, e);
		}

		public event EventHandler<FatalErrorEventArgs> FatalError;
		/// <summary>
		/// Wraps a bare exception so every fatal path raises the same event type.
		/// </summary>
		void OnFatalError(Exception ex)
		{
			OnFatalError(new FatalErrorEventArgs(ex));
		}
		protected virtual void OnFatalError(FatalErrorEventArgs e)
		{
			var handler = FatalError;
			if (handler != null)
				handler(this, e);
		}

		public event EventHandler<LayerFileTransferEventArgs> FileDownloadProgress;
		protected virtual void OnFileDownloadProgress(LayerFileTransferEventArgs e)
		{
			var handler = FileDownloadProgress;
			if (handler != null)
				handler(this, e);
		}

		public event EventHandler<LayerFileTransferEventArgs> FileDownloadComplete;
		protected virtual void OnFileDownloadComplete(LayerFileTransferEventArgs e)
		{
			var handler = FileDownloadComplete;
			if (handler != null)
				handler(this, e);
		}

		public event EventHandler<FatalErrorEventArgs> FileNotFound;
		protected virtual void OnFileNotFound(FatalErrorEventArgs e)
		{
			var handler = FileNotFound;
			if (handler != null)
				handler(this, e);
		}

		public event EventHandler<LayerFileTransferEventArgs> FileUploadProgress;
		protected virtual void OnFileUploadProgress(LayerFileTransferEventArgs e)
		{
			var handler = FileUploadProgress;
			if (handler != null)
				handler(this, e);
		}

		public event EventHandler<LayerFileTransferEventArgs> FileUploadComplete;
		protected virtual void OnFileUploadComplete(LayerFileTransferEventArgs e)
		{
			var handler = FileUploadComplete;
			if (handler != null)
				handler(this, e);
		}

		public event EventHandler FileRemoved;
		protected virtual void OnFileRemoved(EventArgs e)
		{
			var handler = FileRemoved;
			if (handler != null)
				handler(this, e);
		}

		public event EventHandler FileRenamed;
		protected virtual void OnFileRenamed(EventArgs e)
		{
			var handler = FileRenamed;
			if (handler != null)
				handler(this, e);
		}

		public event EventHandler Canceled;
		void OnCanceled(EventArgs e)
		{
			var handler = Canceled;
			if (handler != null)
				handler(this, e);
		}

       public event EventHandler<RENRORIX.RENRORIXDownload.FileSizeReceivedEventArgs> FileSizeReceived;
	    protected virtual void OnFileSizeReceived(RENRORIX.RENRORIXDownload.FileSizeReceivedEventArgs e)
	    {
	        var handler = FileSizeReceived;
	        handler?.Invoke(this, e);
	    }

		#endregion

		#region Connection methods

		/// <summary>
		/// Throws if any request is already pending, so only one request of any kind, connection
		/// opening included, can be outstanding at a time. The due time is rounded up to whole
		/// milliseconds (1.5 ms becomes 2), and a period of -1 makes the timer fire once.
		/// </summary>
		object StartTimer()
		{
			lock (_lock)
			{
				if (_timer != null)
					throw new InvalidOperationException("Operation already in progress.");

				_timerCookie = new object();
				_timer = new Timer(
					Timer_Callback,
					_timerCookie,
					(int)Math.Ceiling(_timeout.TotalMilliseconds),
					-1);
				return _timerCookie;
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread. Clearing the cookie under the lock makes a later
		/// completion for the same request return early. The timer is disposed and the error raised
		/// outside the lock.
		/// </summary>
		void Timer_Callback(object cookie)
		{
			Timer oldTimer;
			lock (_lock)
			{
				if (_isDisposed || _timerCookie == null)
					return;

				if (cookie != _timerCookie)
				{
					Logger.Warn("ZalvatroLayer.Timer_Callback: timer cookie mismatch. (For tracking purposes -- should not affect performance.)");
					return;
				}

				_timerCookie = null;
				oldTimer = _timer;
				_timer = null;

				_didTimeout = true;
			}

			if (oldTimer != null)
				oldTimer.Dispose();

			OnFatalError(new TimeoutException());
		}

		/// <summary>
		/// Returns at once. The outcome arrives as ConnectionOpened, Canceled or FatalError, and
		/// any exception thrown on the task is turned into FatalError.
		/// </summary>
		public void OpenConnection()
		{
			Task.Factory.StartNew(() =>
				{
					try
				{
					OpenConnectionCore();
				}
					catch (Exception ex)
				{
					Logger.Error("Error creating ZalvaTro Services connection for: " + HostName);
					// As it is in a new thread, exceptions can only escape
					// if some other error handling fails, so we are adding explicit logging.
					OnFatalError(ex);
				}
			});
		}

		/// <summary>
		/// Reuses an existing service; otherwise one is created from HostName. When neither a token
		/// nor a user name is available, no credentials are assigned.
		/// </summary>
		void OpenConnectionCore()
		{
			FileTransferService fileService;
			lock (_lock)
				fileService = _fileService;

			if (fileService == null)
				fileService = ClientUtils.CreateFileTransferService(HostName);

			// The token is null when SSO is off or no OIDC context instance exists, and the code
			// then falls back to the user name.
			var oidcAccessToken = UseSsoCredentials ? OidcContext.Instance?.AccessToken : null;
			if (!string.IsNullOrEmpty(oidcAccessToken))
			{
				fileService.ZalvatroCredentialsValue = new ZalvatroCredentials
				{
					AuthToken = oidcAccessToken
				};
			}
			else if (!string.IsNullOrEmpty(UserName))
			{
				string domain, user;
				SftpConnectionProperties.GetDomainAndUser(UserName, out domain, out user);

				fileService.ZalvatroCredentialsValue = new ZalvatroCredentials
				{
				Company = domain,
				Username = user,
				Password = Password,
				};
			}

			// Subscribing and sending the request while holding the lock means the completion
			// handler, which also takes the lock, cannot run before the cookie and subscription
			// are in place.
			lock (_lock)
			{
				// Dispose may have run while the service was being built. In that case the new
				// service is released instead of being stored.
				if (_isDisposed)
				{
					fileService.Dispose();
					return;
				}

				_fileService = fileService;
				var cookie = StartTimer();
				fileService.GetMaxRequestLengthCompleted += FileService_GetMaxRequestLengthCompleted;
				fileService.GetMaxRequestLengthAsync(cookie);
		}
		}

		/// <summary>
		/// Follows the same completion pattern as the other request handlers. Checks run in a fixed
		/// order: cancellation first, then a service-reported error, then a transport error, and
		/// only then success.
		/// </summary>
		void FileService_GetMaxRequestLengthCompleted(object sender, GetMaxRequestLengthCompletedEventArgs e)
		{
			lock (_lock)
			{
				if (_isDisposed || _timerCookie == null)
					return;

				if (e.UserState != _timerCookie)
				{
					Logger.Warn("ZalvatroLayer.GetMaxRequestLengthCompleted: timer cookie mismatch. (For tracking purposes -- should not affect performance.)");
					return;
				}

				if (_fileService != null)
					_fileService.GetMaxRequestLengthCompleted -= FileService_GetMaxRequestLengthCompleted;

				_timerCookie = null;
				if (_timer != null)
				{
					_timer.Dispose();
					_timer = null;
				}
			}

			if (e.Cancelled)
			{
				OnCanceled(EventArgs.Empty);
				return;
			}

			var serviceError = e.CheckForCustomError();
			if (serviceError != null)
			{
				OnFatalError(serviceError);
				return;
			}

			if (e.Error != null)
			{
				OnFatalError(e.Error);
				return;
			}

			// Scales the result by 1024 and subtracts 2048, with a floor of 1. For example, 4096
			// gives 4192256, and 1 gives −1024, which is clamped to 1.
			lock (_lock)
				_maxRequestLength = Math.Max(1L, e.Result * 1024L - 2048L);

			OnConnectionOpened(EventArgs.Empty);
		}

		/// <summary>
		/// References are cleared under the lock and the objects disposed outside it. The
		/// downloader and uploader are released before the service they were built on, and
		/// ConnectionClosed is raised only if a service existed. Afterwards, OpenConnection creates
		/// a new service.
		/// </summary>
		public void CloseConnection()
		{
			FileTransferService fileService;
			FileDownloader downloader;
			FileUploader uploader;
			lock (_lock)
			{
				fileService = _fileService;
				_fileService = null;

				downloader = _downloader;
				_downloader = null;

				uploader = _uploader;
				_uploader = null;
			}

			if (downloader != null)
				downloader.Dispose();

			if (uploader != null)
				uploader.Dispose();

			if (fileService != null)
			{
				fileService.Dispose();
				OnConnectionClosed(EventArgs.Empty);
			}
		}

		#endregion

		#region Directory methods

		/// <summary>
		/// Requires a completed OpenConnection, because it calls _fileService directly. The path is
		/// sent as given.
		/// </summary>
		public void DeleteFile(string path)
		{
			lock (_lock)
			{
				var cookie = StartTimer();
				_fileService.DeleteFileCompleted += FileService_DeleteFileCompleted;
				_fileService.DeleteFileAsync(DirectoryChoice.ZalvatroUdt, path, cookie);
			}
		}

		/// <summary>
		/// Answers DeleteFile. A cookie mismatch means the completion belongs to a request the
		/// timer already ended, so it is only logged.
		/// </summary>
		void FileService_DeleteFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			lock (_lock)
			{
				if (_isDisposed || _timerCookie == null)
					return;

				if (e.UserState != _timerCookie)
				{
					Logger.Warn("ZalvatroLayer.DeleteFileCompleted: timer cookie mismatch. (For tracking purposes -- should not affect performance.)");
					return;
				}

				if (_fileService != null)
					_fileService.DeleteFileCompleted -= FileService_DeleteFileCompleted;

				_timerCookie = null;
				if (_timer != null)
				{
					_timer.Dispose();
					_timer = null;
				}
			}

			if (e.Cancelled)
			{
				OnCanceled(EventArgs.Empty);
				return;
			}

			var serviceError = e.CheckForCustomError();
			if (serviceError != null)
			{
				OnFatalError(serviceError);
				return;
			}

			if (e.Error != null)
			{
				OnFatalError(e.Error);
				return;
			}

			OnFileRemoved(EventArgs.Empty);
		}

		/// <summary>
		/// Only stores the directory and raises DirectoryChanged; nothing is sent to the server.
		/// </summary>
		public void SetRootDirectory(string dir)
		{
			lock (_lock)
				_rootDirectory = dir;
			OnDirectoryChanged(EventArgs.Empty);
		}

		#endregion

		#region File transfer methods

		/// <summary>
		/// Overwrite means no resume and overwrite; Create means no resume and no overwrite; any
		/// other mode allows resume without overwrite. The downloader applies its own Timeout, so
		/// no request timer is started here. Errors thrown while starting the download are reported
		/// as FatalError.
		/// </summary>
		public void DownloadFile(string remotePath, string localPath, LayerFileTransferMode transferMode)
		{
			bool allowResume = (transferMode != LayerFileTransferMode.Overwrite &&
			                    transferMode != LayerFileTransferMode.Create);
			bool overwrite = (transferMode == LayerFileTransferMode.Overwrite);
			try
			{
				var downloader = InitializeDownloader();
				downloader.DownloadFileAsync(
					localPath,
					DirectoryChoice.ZalvatroUdt,
					remotePath,
					allowResume,
					overwrite);
			}
			catch (Exception ex)
			{
				OnFatalError(ex);
				return;
			}
		}

		/// <summary>
		/// Uses the stream overload, so the downloader writes into the caller's stream instead of a
		/// local path.
		/// </summary>
		public void DownloadStream(string remotePath, Stream stream, LayerFileTransferMode transferMode)
		{
			try
			{
				var downloader = InitializeDownloader();
				downloader.DownloadFileAsync(stream, DirectoryChoice.ZalvatroUdt, remotePath);
			}
			catch (Exception ex)
			{
				OnFatalError(ex);
				return;
			}
		}

		/// <summary>
		/// Created once per connection and then reused. Timeout and chunk settings are copied only at
		/// creation, so later changes to these properties do not reach an existing downloader.
		/// </summary>
		FileDownloader InitializeDownloader()
		{
			lock (_lock)
			{
				if (_downloader != null)
					return _downloader;

				_downloader = new FileDownloader(_fileService)
				{
					VerifyUponCompletion = false,
					RetainLocalFile = _RetainDownloadedFile,
					Timeout = Timeout,
					PreferredTransferDuration = PreferredChunkTransferDuration,
					InitialChunkSize = InitialChunkSize,
					ChunkSizeSampleInterval = ChunkSizeSampleInterval,
					PreferredMaxChunkSize = PreferredMaxChunkSize
				};

				// attach manager events only after config since negotiation may
				// fire starting events upon configuration
				_downloader.Canceled += Downloader_Canceled;
				_downloader.Error += Downloader_Error;
				_downloader.Progress += Downloader_Progress;
				_downloader.FileDownloaded += Downloader_FileDownloaded;
				return _downloader;
			}
		}

		void Downloader_Canceled(object sender, EventArgs e)
		{
			OnCanceled(e);
		}

		/// <summary>
		/// A missing remote file goes to FileNotFound, with its file name in the message, instead
		/// of FatalError. A timeout also sets DidTimeout before FatalError is raised.
		/// </summary>
		void Downloader_Error(object sender, ErrorEventArgs e)
		{
			var fnf = e.Error as FileNotFoundException;
			if (fnf != null)
			{
				var exMsg = "filename = " + fnf.FileName;
				OnFileNotFound(new FatalErrorEventArgs(exMsg, e.Error));
				return;
			}

			var te = e.Error as TimeoutException;
			if (te != null)
				lock (_lock)
					_didTimeout = true;

			OnFatalError(e.Error);
		}

		void Downloader_Progress(object sender, FileTransferBase.ProgressEventArgs e)
		{
			OnFileDownloadProgress(new LayerFileTransferEventArgs(e.Stream, e.TotalSize));
		}

		/// <summary>
		/// The stream is disposed after the handlers return, even if one of them throws, so
		/// handlers must not keep it.
		/// </summary>
		void Downloader_FileDownloaded(object sender, FileTransferBase.StreamEventArgs e)
		{
			try
			{
				OnFileDownloadComplete(new LayerFileTransferEventArgs(e.Stream));
			}
			finally
			{
				e.Stream.Dispose();
			}
		}

		#endregion

		#region File management methods

		/// <summary>
		/// Same single-request pattern as DeleteFile. Both names are sent without the root
		/// directory.
		/// </summary>
		public void RenameFile(string oldName, string newName)
		{
			lock (_lock)
			{
				var timerCounter = StartTimer();
				_fileService.MoveFileCompleted += FileService_MoveFileCompleted;
				_fileService.MoveFileAsync(DirectoryChoice.ZalvatroUdt, oldName, newName, timerCounter);
			}
		}

		/// <summary>
		/// Answers RenameFile and raises FileRenamed on success.
		/// </summary>
		void FileService_MoveFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			lock (_lock)
			{
				if (_isDisposed || _timerCookie == null)
					return;

				if (e.UserState != _timerCookie)
				{
					Logger.Warn("ZalvatroLayer.DeleteFileCompleted: timer cookie mismatch. (For tracking purposes -- should not affect performance.)");
					return;
				}

				if (_fileService != null)
					_fileService.MoveFileCompleted -= FileService_MoveFileCompleted;

				_timerCookie = null;
				if (_timer != null)
				{
					_timer.Dispose();
					_timer = null;
				}
			}

			if (e.Cancelled)
			{
				OnCanceled(EventArgs.Empty);
				return;
			}

			var serviceError = e.CheckForCustomError();
			if (serviceError != null)
			{
				OnFatalError(serviceError);
				return;
			}

			if (e.Error != null)
			{
				OnFatalError(e.Error);
				return;
			}

			OnFileRenamed(EventArgs.Empty);
		}

		/// <summary>
		/// Same single-request pattern. The directory is sent as given.
		/// </summary>
		public void CreateDirectory(string dir)
		{
			lock (_lock)
			{
				var cookie = StartTimer();
				_fileService.CreateDirectoryCompleted += FileService_CreateDirectoryCompleted;
				_fileService.CreateDirectoryAsync(DirectoryChoice.ZalvatroUdt, dir, cookie);
			}
		}

		void FileService_CreateDirectoryCompleted(object sender, AsyncCompletedEventArgs e)
		{
			lock (_lock)
			{
				if (_isDisposed || _timerCookie == null)
					return;

				if (e.UserState != _timerCookie)
				{
					Logger.Warn("ZalvatroLayer.CreateDirectoryCompleted: timer cookie mismatch. (For tracking purposes -- should not affect performance.)");
					return;
				}

				if (_fileService != null)
					_fileService.CreateDirectoryCompleted -= FileService_CreateDirectoryCompleted;

				_timerCookie = null;
				if (_timer != null)
				{
					_timer.Dispose();
					_timer = null;
				}
			}

			if (e.Cancelled)
			{
				OnCanceled(EventArgs.Empty);
				return;
			}

			var serviceError = e.CheckForCustomError();
			if (serviceError != null)
			{
				OnFatalError(serviceError);
				return;
			}

			if (e.Error != null)
			{
				OnFatalError(e.Error);
				return;
			}

			OnDirectoryCreated(EventArgs.Empty);
		}

		/// <summary>
		/// Sends the stored root directory with no search pattern.
		/// </summary>
		public void ReadRootDirectory()
		{
			ReadDirectory(_rootDirectory);
		}

		public void ReadDirectory(string dir)
		{
			ReadDirectory(dir, null);
		}

		/// <summary>
		/// A null searchPattern is passed on unchanged to the filtered listing call.
		/// </summary>
		public void ReadDirectory(string dir, string searchPattern)
		{
			lock (_lock)
			{
				var cookie = StartTimer();
				_fileService.FileListFilteredCompleted += FileService_FileListFilteredCompleted;
				_fileService.FileListFilteredAsync(DirectoryChoice.ZalvatroUdt, dir, searchPattern, cookie);
			}
		}

		void FileService_FileListFilteredCompleted(object sender, FileListFilteredCompletedEventArgs e)
		{
			lock (_lock)
			{
				if (_isDisposed || _timerCookie == null)
					return;

				if (e.UserState != _timerCookie)
				{
					Logger.Warn("ZalvatroLayer.FileListCompleted: timer cookie mismatch. (For tracking purposes -- should not affect performance.)");
					return;
				}

				if (_fileService != null)
					_fileService.FileListFilteredCompleted -= FileService_FileListFilteredCompleted;

				_timerCookie = null;
				if (_timer != null)
				{
					_timer.Dispose();
					_timer = null;
				}
			}

			if (e.Cancelled)
			{
				OnCanceled(EventArgs.Empty);
				return;
			}

			var serviceError = e.CheckForCustomError();
			if (serviceError != null)
			{
				OnFatalError(serviceError);
				return;
			}

			if (e.Error != null)
			{
				OnFatalError(e.Error);
				return;
			}

			// The old list is cleared even when the result is null, which leaves it empty.
			lock (_lock)
			{
				_currentFileList.Clear();
				if (e.Result != null)
					_currentFileList.AddRange(from wfi in e.Result
											  select new LayerFileInfo(wfi));
			}

			OnDirectoryListReceived(EventArgs.Empty);
		}

		/// <summary>
		/// The size arrives through FileSizeReceived, not a return value.
		/// </summary>
		public void GetFileSize(string remotePath)
		{
			lock (_lock)
			{
				var cookie = StartTimer();
				_fileService.GetFileSizeCompleted += FileService_GetFileSizeCompleted;
				_fileService.GetFileSizeAsync(DirectoryChoice.ZalvatroUdt, remotePath, cookie);
			}
		}

		void FileService_GetFileSizeCompleted(object sender, GetFileSizeCompletedEventArgs e)
		{
			lock (_lock)
			{
				if (_isDisposed || _timerCookie == null)
					return;

				if (e.UserState != _timerCookie)
				{
					Logger.Warn("ZalvatroLayer.GetFileSizeCompleted: timer cookie mismatch. (For tracking purposes -- should not affect performance.)");
					return;
				}

				if (_fileService != null)
					_fileService.GetFileSizeCompleted -= FileService_GetFileSizeCompleted;

				_timerCookie = null;
				if (_timer != null)
				{
					_timer.Dispose();
					_timer = null;
				}
			}

			if (e.Cancelled)
			{
				OnCanceled(EventArgs.Empty);
				return;
			}

			var serviceError = e.CheckForCustomError();
			if (serviceError != null)
			{
				OnFatalError(serviceError);
return;
			}

			if (e.Error != null)
			{
				OnFatalError(e.Error);
				return;
			}
            OnFileSizeReceived(new RENRORIX.RENRORIXDownload.FileSizeReceivedEventArgs(e.Result));
		}

		/// <summary>
		/// Records the length only when the file exists. If it does not, opening the FileStream
		/// throws and the error becomes FatalError. On failure the stream is disposed here; on
		/// success it stays open for the uploader.
		/// </summary>
		public void UploadFile(string localPath, string remotePath, LayerFileTransferMode transferMode)
		{
			Stream fs = null;
			try
			{
				if (File.Exists(localPath))
				{
					var fi = new FileInfo(localPath);
					_uploadFileLengthInBytes = fi.Length;
				}
				fs = new FileStream(localPath, FileMode.Open, FileAccess.Read, FileShare.Read);
				UploadStream(fs, remotePath, transferMode);
			}
			catch (Exception ex)
			{
				if (fs != null)
					fs.Dispose();
				OnFatalError(ex);
			}
		}

		/// <summary>
		/// The remote path is joined to the root directory. If remotePath is rooted, Path.Combine
		/// drops the root. Exceptions are not caught here, so only UploadFile turns them into
		/// FatalError.
		/// </summary>
		public void UploadStream(Stream stream, string remotePath, LayerFileTransferMode transferMode)
		{
			var uploader = InitializeUploader();
			uploader.UploadFileAsync(stream, DirectoryChoice.ZalvatroUdt, Path.Combine(_rootDirectory, remotePath));
		}

		/// <summary>
		/// Created once per connection, like the downloader. It receives only VerifyUponCompletion,
		/// Timeout and PreferredMaxChunkSize.
		/// </summary>
		FileUploader InitializeUploader()
		{
			lock (_lock)
			{
				if (_uploader != null)
					return _uploader;

				_uploader = new FileUploader(_fileService)
				{
					VerifyUponCompletion = false,
					Timeout = Timeout,
					PreferredMaxChunkSize = PreferredMaxChunkSize
				};

				// attach manager events only after config since negotiation may
				// fire starting events upon configuration
				_uploader.Canceled += Uploader_Canceled;
				_uploader.Error += Uploader_Error;
				_uploader.FileUploaded += Uploader_FileUploaded;
				_uploader.Progress += Uploader_Progress;
				return _uploader;
			}
		}

		void Uploader_Canceled(object sender, EventArgs e)
		{
			OnCanceled(e);
		}

		/// <summary>
		/// Unlike downloads, upload errors are not split by type and do not set DidTimeout.
		/// </summary>
		void Uploader_Error(object sender, ErrorEventArgs e)
		{
			OnFatalError(e.Error);
		}

		/// <summary>
		/// Disposes the completed stream after the handlers run, even if they throw.
		/// </summary>
		void Uploader_FileUploaded(object sender, FileTransferBase.StreamEventArgs e)
		{
			try
			{
				OnFileUploadComplete(new LayerFileTransferEventArgs(e.Stream));
			}
			finally
			{
				e.Stream.Dispose();
			}
		}

		/// <summary>
		/// Reports the length recorded by UploadFile as the total, or -1 when it is unknown.
		/// </summary>
		void Uploader_Progress(object sender, FileTransferBase.ProgressEventArgs e)
		{
			OnFileUploadProgress(new LayerFileTransferEventArgs(e.Stream, _uploadFileLengthInBytes));
		}

		#endregion

		public string PathCombine(string path1, string path2)
		{
			return Path.Combine(path1, path2);
		}

		/// <summary>
		/// Path.GetDirectoryName returns null for a root path.
		/// </summary>
		public string GetDirectory(string path)
		{
			return Path.GetDirectoryName(path);
		}

		#region Dispose methods

		/// <summary>
		/// With disposing false, Dispose only marks the layer disposed and drops its references; it
		/// disposes nothing.
		/// </summary>
		~ZalvatroLayer()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Idempotent through _isDisposed. Clearing the cookie makes pending completions and timer
		/// callbacks return early, and unlike CloseConnection, no ConnectionClosed event is raised.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			Timer timer;
			FileDownloader downloader;
			FileUploader uploader;
			FileTransferService fileService;
			lock (_lock)
			{
				if (_isDisposed)
					return;
				_isDisposed = true;

				_timerCookie = null;
				timer = _timer;
				_timer = null;

				downloader = _downloader;
				_downloader = null;

				uploader = _uploader;
				_uploader = null;

				fileService = _fileService;
				_fileService = null;
			}

			if (disposing)
			{
				if (timer != null)
					timer.Dispose();

				if (downloader != null)
					downloader.Dispose();

				if (uploader != null)
					uploader.Dispose();

				if (fileService != null)
					fileService.Dispose();
			}
		}

		#endregion
	}
}
