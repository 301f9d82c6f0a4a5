/*
 * Uploads a local file or stream to the file-transfer web service in chunks, driven by
 * asynchronous completion callbacks. An upload first asks the service for its maximum request
 * length. It then keeps reading a buffer from the local stream and appending it at the current
 * position, moving forward only after each chunk is acknowledged. Every callback takes the shared
 * _lock and checks that the FileState and timer cookie in its user state are still current,
 * ignoring stale completions. On cancel or error the state is detached under the lock, disposed
 * outside it, and Canceled or Error is raised; at end of stream the upload is verified or
 * finalized.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.IO;
using System.Threading;
using System.Web.Services.Protocols;

using ZalvaTro.WebServicesClient.filetransfer;
using ZalvaTro.WebServicesShared;

using log4net;

namespace ZalvaTro.WebServicesClient
{
	public class FileUploader : FileTransferBase
	{
		/// <summary>
		/// Assigned to the service's Timeout when an upload starts, so it governs all service calls
		/// of that upload.
		/// </summary>
		private int _serviceUploadTimeout = 30000;

		/// <summary>
		/// Request size limit in bytes; until a server value arrives it caps MaxChunkSize at 16384
		/// - 2048 = 14336.
		/// </summary>
		private int _maxRequestLength = 16384;

		public FileUploader(FileTransferService service)
		: base(service)
		{
			// Subscribed once for the uploader's lifetime, unlike GetMaxRequestLengthCompleted,
			// which is added per upload and removed when it fires.
			_fileService.AppendChunkCompleted += FileService_AppendChunkCompleted;
		}


		public int ServiceUploadTimeout
		{
			get
			{
				lock (_lock)
				{
					return _serviceUploadTimeout;
				}
			}
			set
			{
				lock (_lock)
				{
					_serviceUploadTimeout = value;
				}
			}
		}


		public int MaxRequestLength
		{
			get
			{
				lock (_lock)
				{
					return _maxRequestLength;
				}
			}
			private set
			{
				// Raising anything below 4096 to 4096 keeps the MaxRequestLength - 2048 term in
				// MaxChunkSize at 2048 bytes or more.
				if (value < 4096)
				{
					value = 4096;
				}

				Contract.Assume(value >= 4096);

				lock (_lock)
				{
					_maxRequestLength = value;
				}
			}
		}

		public override int MaxChunkSize
		{
			get
			{
				Contract.Ensures(Contract.Result<int>() <= PreferredMaxChunkSize);
				Contract.Ensures(Contract.Result<int>() <= MaxRequestLength);

				// Keeps 2048 bytes of each request free of chunk data; e.g. MaxRequestLength
				// 4194304 gives a cap of 4192256 before the preferred size is applied.
				return Math.Min(PreferredMaxChunkSize, MaxRequestLength - 2048);
			}
		}


		public void UploadFileAsync(string localPath, DirectoryChoice serverDirectoryChoice, string serverFileName)
		{
			UploadFileInternal(localPath, null, serverDirectoryChoice, serverFileName);
		}

		public void UploadFileAsync(Stream localStream, DirectoryChoice serverDirectoryChoice, string serverFileName)
		{
			UploadFileInternal(null, localStream, serverDirectoryChoice, serverFileName);
		}

		private void UploadFileInternal(string localPath, Stream localStream, DirectoryChoice serverDirectoryChoice,
				string serverFileName
		)
		{
			try
			{
				lock (_lock)
				{
					// Checked before _state is replaced, so a new upload cannot overwrite the
					// state of a running one.
					AssertNotBusy();

					_state = new FileState
					{
						LocalPath = localPath,
						LocalStream = localStream,
						ServerDirectoryChoice = serverDirectoryChoice,
						ServerFileName = serverFileName
					};

					Contract.Assume(_fileService != null);

					_fileService.Timeout = ServiceUploadTimeout;
					// The cookie travels with the request in its user state; completion handlers
					// compare it to _timerCookie to drop results of calls that are no longer
					// current.
					var timerCookie = StartTimer();

					// Added per upload and removed in the handler, so repeated uploads do not
					// stack duplicate subscriptions.
					_fileService.GetMaxRequestLengthCompleted += FileService_GetMaxRequestLengthCompleted;

					_fileService.GetMaxRequestLengthAsync(
							new Tuple<FileState, object>(_state, timerCookie));
				}
			}
			catch (Exception e)
			{
				// A failure before the request is sent detaches and disposes the new state, so
				// _state is null again, then reports the exception through OnError.
				FileState state;
				lock (_lock)
				{
					state = _state;
					_state = null;
				}
				if (state != null)
				{
					state.Dispose();
				}

				OnError(new ZalvaTro.WebServicesShared.ErrorEventArgs(e));
			}
		}


		private void FileService_GetMaxRequestLengthCompleted(object sender, GetMaxRequestLengthCompletedEventArgs e)
		{
			FileState state;
			ZalvaTro.WebServicesShared.ErrorEventArgs errorArgs;

			lock (_lock)
			{
				// A null cookie means no max-length call is awaited, so a late result is dropped.
				if (IsDisposed || _timerCookie == null)
				{
					return;
				}

				var tuple = (Tuple<FileState, object>)e.UserState;

				if (tuple.Item2 != _timerCookie)
				{
					Logging.Logger.Warn("FileTransferBase.GetMaxRequestLengthCompleted: timer cookie mismatch. (For tracking purposes -- should not affect performance.)");
					return;
				}

				if (_state == null)
				{
					Logging.Logger.Error("FileTransferBase.GetMaxRequestLengthCompleted: _state was null.");
					return;
				}

				if (_state != tuple.Item1)
				{
					Logging.Logger.Error("FileTransferBase.GetMaxRequestLengthCompleted: _state doesn't match e.UserState.");
					return;
				}

				// Unsubscribing and clearing the cookie and timer before any other work means a
				// second completion for this call fails the cookie check.
				if (_fileService != null)
				{
					_fileService.GetMaxRequestLengthCompleted -= FileService_GetMaxRequestLengthCompleted;
				}

				_timerCookie = null;

				if (_timer != null)
				{
					_timer.Dispose();
					_timer = null;
				}

				if (e.Cancelled)
				{
					errorArgs = null;
				}
				else
				{
					ZalvatroServicesException ex;
					if ((ex = e.CheckForCustomError()) != null)
					{
						errorArgs = new ZalvaTro.WebServicesShared.ErrorEventArgs(ex);
					}
					else if (e.Error != null)
					{
						errorArgs = new ZalvaTro.WebServicesShared.ErrorEventArgs(e.Error);
					}
					else
					{
						try
						{
							Contract.Assume(_state.LocalStream != null || _state.LocalPath != null);
							Contract.Assume(PreferredMaxChunkSize > 0);
							Contract.Assume(InitialChunkSize > 0);

							// The result is scaled by 1024 into bytes; e.g. 4 gives 4096, and 2
							// gives 2048, which the setter raises to 4096.
							MaxRequestLength = e.Result * 1024;
							// The first read buffer is the smaller of the preferred maximum and
							// the initial chunk size.
							_state.Buffer = new byte[Math.Min(PreferredMaxChunkSize, InitialChunkSize)];

							if (_state.LocalStream == null)
							{
								// With a path, the file is opened only now, after the limit is
								// known; a stream passed in is used as given.
								_state.OpenLocalPathForUploading();
							}

							_state.BeginRead(UploadFileLocalStreamBeginReadCallback);
							errorArgs = null;
						}
						catch (Exception ex2)
						{
							Logging.Logger.ErrorFormat("Error after GetMaxRequestLength completed for {0}.",
									_state.FileNameForLogging
							);

							errorArgs = new ZalvaTro.WebServicesShared.ErrorEventArgs(ex2);
						}
					}
				}

				// Only a canceled or failed start detaches the state; on success it stays current
				// for the read callback.
				if (e.Cancelled || errorArgs != null)
				{
					state = _state;
					_state = null;
				}
				else
				{
					state = null;
				}
			}

			// Disposal and the Canceled/Error events run after the lock is released, so handler
			// code never runs while _lock is held.
			if (state != null)
			{
				state.Dispose();
			}

			if (e.Cancelled)
			{
				OnCanceled(EventArgs.Empty);
			}
			else if (errorArgs != null)
			{
				OnError(errorArgs);
			}
		}

		private void UploadFileLocalStreamBeginReadCallback(IAsyncResult ar)
		{
			Stream localStream;
			lock (_lock)
			{
				if (IsDisposed)
				{
					return;
				}

				if (_state == null)
				{
					Logging.Logger.Error("FileUploader.BeginReadCallback: _state was null.");
					return;
				}

				// The FileState passed to BeginRead returns as AsyncState; a different one means
				// the read belongs to a transfer that is no longer current.
				var state = (FileState)ar.AsyncState;
				if (state != _state)
				{
					Logging.Logger.Error("FileUploader.BeginReadCallback: _state doesn't match IAsyncResult state.");
					return;
				}

				localStream = state.LocalStream;
			}

			Contract.Assume(localStream != null);
			bool finalizeFileUpload = false;
			try
			{
				// EndRead runs outside the lock, so waiting for the read does not hold _lock.
				int readCount = localStream.EndRead(ar);

				lock (_lock)
				{
					if (IsDisposed)
					{
						return;
					}

					// End of stream after at least one chunk completes the upload. An empty stream
					// reads 0 at Position 0 and takes the else branch, which sends one zero-length
					// chunk whose completion then verifies or finalizes.
					if (readCount == 0 && _state.Position > 0)
					{
						if (VerifyUponCompletion)
						{
							VerifyTransferredFileAsync();
						}
						else
						{
							finalizeFileUpload = true;
						}
					}
					else
					{
						// A short read shrinks the buffer to the bytes read, so only those are
						// appended and Position later advances by exactly that count.
						if (readCount != _state.Buffer.Length)
						{
							Array.Resize(ref _state.Buffer, readCount);
						}

						UploadChunkAsync();
					}
				}
			}
			catch (Exception e)
			{
				FileState state;
				lock (_lock)
				{
					state = _state;
					_state = null;
				}
				if (state != null)
				{
					state.Dispose();
				}

				OnError(new ZalvaTro.WebServicesShared.ErrorEventArgs(e));
				return;
			}

			if (finalizeFileUpload)
			{
				FinalizeFileUpload();
			}
		}


		/// <summary>
		/// Callers hold _lock and have _state set; the current buffer is sent for offset
		/// _state.Position with a fresh timer cookie that the completion handler checks.
		/// </summary>
		private void UploadChunkAsync()
		{
			var timerCookie = StartTimer();
			_fileService.AppendChunkAsync(
					_state.ServerDirectoryChoice, _state.ServerFileName, _state.Buffer, _state.Position,
					new Tuple<FileState, object>(_state, timerCookie)
			);
		}


		/// <param name="e.UserState">
		/// A <c>Tuple&lt;FileState, object&gt;</c>:
		/// <list type="number">
		/// <item>
		/// <description>The FileState</description>
		/// </item>
		/// <item>
		/// <description>The timer cookie</description>
		/// </item>
		/// </list>
		/// </param>
		private void FileService_AppendChunkCompleted(object sender, AsyncCompletedEventArgs e)
		{
			ZalvaTro.WebServicesShared.ErrorEventArgs errorArgs;
			FileTransferBase.ProgressEventArgs progressArgs = null;
			bool finalizeFileUpload = false;

			FileState state;
			lock (_lock)
			{
				if (IsDisposed || _timerCookie == null)
				{
					return;
				}

				var tuple = (Tuple<FileState, object>)e.UserState;

				if (tuple.Item2 != _timerCookie)
				{
					Logging.Logger.Warn("FileUploader.UploadChunkCompleted: timer cookie mismatch. (For tracking purposes -- should not affect performance.)");
					return;
				}

				if (_state == null)
				{
					Logging.Logger.Error("FileUpload.UploadChunkCompleted: _state was null.");
					return;
				}

				if (_state != tuple.Item1)
				{
					Logging.Logger.Error("FileUploader.UploadChunkCompleted: _state doesn't match e.UserState.");
					return;
				}

				_timerCookie = null;

				if (_timer != null)
				{
					_timer.Dispose();
					_timer = null;
				}


				if (e.Cancelled)
				{
					Logging.Logger.InfoFormat("Upload canceled for {0}.",
							_state.FileNameForLogging
					);

					errorArgs = null;
				}
				else
				{
					ZalvatroServicesException ex;
					if ((ex = e.CheckForCustomError()) != null)
					{
						Logging.Logger.ErrorFormat("Error uploading {0}.",
								_state.FileNameForLogging
						);

						errorArgs = new ZalvaTro.WebServicesShared.ErrorEventArgs(ex);
					}
					else if (e.Error != null)
					{
						// Post-increment: with MaxRetryCount 3, failures at counts 0, 1 and 2
						// resend the chunk and the fourth failure reports the error, logging 3
						// retries. Custom service errors above are never retried.
						if (_state.RetryCount++ >= MaxRetryCount)
						{
							Logging.Logger.ErrorFormat("Error uploading {0} after {1} retries.",
									_state.FileNameForLogging, _state.RetryCount - 1
							);

							errorArgs = new ZalvaTro.WebServicesShared.ErrorEventArgs(e.Error);
						}
						else
						{
							Logging.Logger.InfoFormat("Retrying upload of {0} (retry count={1}).",
									_state.FileNameForLogging, _state.RetryCount
							);

							try
							{
								// Buffer and Position are unchanged, so the same bytes are resent
								// to the same offset.
								UploadChunkAsync();
								errorArgs = null;
							}
							catch (Exception ex2)
							{
								Logging.Logger.ErrorFormat("Error while uploading {0}.",
										_state.FileNameForLogging
								);

								errorArgs = new ZalvaTro.WebServicesShared.ErrorEventArgs(ex2);
							}
						}
					}
					else
					{
						try
						{
							// A zero-length buffer is the single chunk sent for an empty stream,
							// so nothing more is read.
							if (_state.Buffer.Length == 0)
							{
								if (VerifyUponCompletion)
								{
									VerifyTransferredFileAsync();
								}
								else
								{
									finalizeFileUpload = true;
								}
							}
							else
							{
								// Position advances only after the server acknowledges the chunk;
								// progress is reported against the local stream with totalSize -1.
								_state.Position += _state.Buffer.Length;
								progressArgs = new FileTransferBase.ProgressEventArgs(_state.LocalStream, totalSize:-1);

								CheckChunkSizeCalibration();

								// The next read is started while still under the lock; its
								// callback continues the loop.
								++_state.IterationCount;
								_state.BeginRead(UploadFileLocalStreamBeginReadCallback);
							}
							errorArgs = null;
						}
						catch (Exception ex2)
						{
							Logging.Logger.ErrorFormat("Error after append chunk completed for {0}.",
									_state.FileNameForLogging
							);

							errorArgs = new ZalvaTro.WebServicesShared.ErrorEventArgs(ex2);
						}
					}
				}

				if (e.Cancelled || errorArgs != null)
				{
					state = _state;
					_state = null;
				}
				else
				{
					state = null;
				}
			}

			if (state != null)
			{
				state.Dispose();
			}

			// At most one of Canceled, Error, Progress or FileUploaded is raised per completion,
			// always outside the lock.
			if (e.Cancelled)
			{
				OnCanceled(EventArgs.Empty);
				return;
			}

			if (errorArgs != null)
			{
				OnError(errorArgs);
				return;
			}

			if (progressArgs != null)
			{
				OnProgress(progressArgs);
			}

			if (finalizeFileUpload)
			{
				FinalizeFileUpload();
			}
		}


		protected override void HandleTransferredFileVerified()
		{
			// A verified upload ends through the same finalization as an unverified one.
			FinalizeFileUpload();
		}

		private void FinalizeFileUpload()
		{
			FileState state;
			lock (_lock)
			{
				// Taking _state and setting it to null under the lock lets finalization run at
				// most once per upload.
				if (IsDisposed || _state == null)
				{
					return;
				}

				state = _state;
				_state = null;
			}

			Stream localStream = state.LocalStream;
			// The stream is taken out of the state before Dispose so it can be handed to
			// FileUploaded. It is rewound to 0 so handlers read it from the start.
			state.LocalStream = null;
			state.Dispose();

			localStream.Seek(0, SeekOrigin.Begin);
			OnFileUploaded(new StreamEventArgs(localStream));
		}


		public event EventHandler<FileTransferBase.StreamEventArgs> FileUploaded;


		protected virtual void OnFileUploaded(FileTransferBase.StreamEventArgs e)
		{
			// Copying the delegate first means a handler removed between the null check and the
			// call cannot cause a null invocation.
			EventHandler<FileTransferBase.StreamEventArgs> handlers = FileUploaded;
			if (handlers != null)
			{
				handlers(this, e);
			}
		}
	}
}
