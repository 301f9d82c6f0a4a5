using System;
using System.IO;
using ZalvaTro.WebServicesClient.filetransfer;
using ZalvaTro.WebServicesShared;
using ErrorEventArgs = ZalvaTro.WebServicesShared.ErrorEventArgs;

namespace ZalvaTro.WebServicesClient
{
  public class FileDownloader : FileTransferBase
  {
    public static readonly Int32 ServiceDownloadTimeoutMillis = 30000;

    private String _LocalFilePath;
    private Boolean _RetainLocalFile = true;
    private Boolean _CanOverwrite;


    public FileDownloader(FileTransferService service)
      : base(service)
    {
      _fileService.DownloadChunkCompleted += FileService_DownloadChunkCompleted;
    }


    /// <summary>
    /// Asynchronously downloads the specified file from the server, without overwriting if the file already exists.
    /// </summary>
    /// <param name="localPath">The path of the local file into which the downloaded contents should be written.  The file must not already exist.</param>
    /// <param name="serverDirectoryChoice">The server directory from which the bits should be downloaded.</param>
    /// <param name="serverFileName">The server file from which the bits should be downloaded.  This path should be relative to the directory specified by serverDirectoryChoice.</param>
    /// <param name="canResume">Indicates whether or not downloading can resume where it left off from a partial (interrupted) previous download (indicated by the presence of a local file at localPath).</param>
    public void DownloadFileAsync(string localPath, DirectoryChoice serverDirectoryChoice, String serverFileName, Boolean canResume)
    {
      DownloadFileInternal(localPath, null, serverDirectoryChoice, serverFileName, 0, canResume, false);
    }


    /// <summary>
    /// Asynchronously downloads the specified file from the server.
    /// </summary>
    /// <param name="localPath">The path of the local file into which the downloaded contents should be written.</param>
    /// <param name="serverDirectoryChoice">The server directory from which the bits should be downloaded.</param>
    /// <param name="serverFileName">The server file from which the bits should be downloaded.  This path should be relative to the directory specified by serverDirectoryChoice.</param>
    /// <param name="canResume">Indicates whether or not downloading can resume where it left off from a partial (interrupted) previous download (indicated by the presence of a local file at localPath).</param>
    /// <param name="canOverwrite">Indicates whether or not the method can overwrite an existing local file at localPath in the case where canResume is false ... if canResume is true and a partial file already exists at localPath, the result will depend on whether or not the bits of the existing file are actually the same as those of the server file:  if the bits are the same, downloading will ultimately complete as if no error occurred; if the bits are different and canOverwrite is true, the local file gets overwritten; if the bits are different and canOverwrite is false, an InvalidOperationException is raised.</param>
    public void DownloadFileAsync(string localPath, DirectoryChoice serverDirectoryChoice, String serverFileName, Boolean canResume, Boolean canOverwrite)
    {
      DownloadFileInternal(localPath, null, serverDirectoryChoice, serverFileName, 0, canResume, canOverwrite);
    }


    protected override void HandlePartialFileVerificationCompleted(Boolean verified)
    {
      lock (_lock)
      {
        if (IsDisposed)
          return;

        DownloadAfterVerifyingPartial(verified, _CanOverwrite);
      }
    }


    private void DownloadAfterVerifyingPartial(Boolean verified, Boolean canOverwrite)
    {
      _state.OpenLocalPathForDownloading(verified, canOverwrite);
      DownloadChunkAsync();
    }



    /// <summary>
    /// Asynchronously downloads the entire specified file from the server, and seeks to position 0 relative to the beginning of the stream once downloading is complete.
    /// </summary>
    /// <param name="localStream">The local stream into which the downloaded file bits should be written.  The stream must support writing and seeking.</param>
    /// <param name="serverDirectoryChoice">The server directory from which the bits should be downloaded.</param>
    /// <param name="serverFileName">The server file from which the bits should be downloaded.  This path should be relative to the directory specified by serverDirectoryChoice.</param>
    public void DownloadFileAsync(Stream localStream, DirectoryChoice serverDirectoryChoice, String serverFileName)
    {
      DownloadFileAsync(localStream, serverDirectoryChoice, serverFileName, 0);
    }


    /// <summary>
    /// Asynchronously downloads the specified file from the server, and writes it to the specified stream beginning at the indicated local stream position.  Once downloading is complete, seeks to the original local position (which means if the local stream insertion position was non-zero -- say 100 -- and the size of the file does not indicate what the 100 bytes up to the insertion position should be, then when downloading is complete the stream may be seeked to position 0 but the local stream writing position will still be 100).
    /// </summary>
    /// <param name="localStream">The local stream into which the downloaded file bits should be written.  The stream must support writing and seeking.</param>
    /// <param name="serverDirectoryChoice">The server directory from which the bits should be downloaded.</param>
    /// <param name="serverFileName">The server file from which the bits should be downloaded.  This path should be relative to the directory specified by serverDirectoryChoice.</param>
    /// <param name="position">The local stream position at which the downloaded file bits should be written, relative to the start of the stream (not to the original location of the stream's Position property).</param>
    public void DownloadFileAsync(Stream localStream, DirectoryChoice serverDirectoryChoice, String serverFileName, long position)
    {
      DownloadFileInternal(null, localStream, serverDirectoryChoice, serverFileName, position, false, false);
    }


    /// <summary>
    /// Exactly one of localPath and localStream is non-null. Any failure while starting disposes
    /// the new state, clears it and raises Error rather than throwing to the caller.
    /// </summary>
    private void DownloadFileInternal(string localPath, Stream localStream, DirectoryChoice serverDirectoryChoice, String serverFileName, long position, Boolean canResume, Boolean canOverwrite)
    {
      try
      {
        lock (_lock)
        {
          AssertNotBusy();

          _fileService.Timeout = ServiceDownloadTimeoutMillis;
          _CanOverwrite = canOverwrite;

          _state = new FileState
          {
            LocalPath = localPath,
            LocalStream = localStream,
            Position = localStream == null ? 0 : position,
            ServerDirectoryChoice = serverDirectoryChoice,
            ServerFileName = serverFileName,
            Buffer = new byte[Math.Min(PreferredMaxChunkSize, InitialChunkSize)]
          };

          if (localPath != null)
          {
            LocalFilePath = localPath;

            // If VerifyPartialFileAsync returns true, opening and downloading continue from
            // HandlePartialFileVerificationCompleted once verification finishes.
            if (canResume && VerifyPartialFileAsync())
              return;

            DownloadAfterVerifyingPartial(false, canOverwrite);
          }
          else
          {
            DownloadChunkAsync();
          }
        }
      }
      catch (Exception ex)
      {
        FileState fileState;
        lock (_lock)
        {
          fileState = _state;
          _state = null;
        }

        if (fileState != null)
          fileState.Dispose();

        OnError(new ErrorEventArgs(ex));
      }
    }


    /// <summary>
    /// Every request carries the current state and a fresh timer cookie, so a completion can be
    /// matched to the request that is still live.
    /// </summary>
    private void DownloadChunkAsync()
    {
      Object timerCookie = StartTimer();

      _fileService.DownloadChunkAsync(_state.ServerDirectoryChoice, _state.ServerFileName, _state.Position, _state.Buffer.Length, new Tuple<FileState, Object>(_state, timerCookie));
    }


    /// <summary>
    /// Completions arrive on a service thread. All checks and state changes happen under the lock,
    /// but disposal and events run after it is released so handlers can call back in without
    /// deadlocking.
    /// </summary>
    void FileService_DownloadChunkCompleted(object sender, DownloadChunkCompletedEventArgs e)
    {
      ErrorEventArgs errEventArgs;
      ProgressEventArgs progEventArgs = null;
      Boolean finalizeDownload = false;

      FileState fileState;

      lock (_lock)
      {
        //
        // It's theoretically possible we've been disposed before this method can even be entered
        // by a WebClient thread that was just completing.
        //
        if (IsDisposed || _timerCookie == null)
          return;


        Tuple<FileState, Object> cookies = (Tuple<FileState, Object>)e.UserState;
        // A stale reply, such as one arriving after a timeout restarted the request, no longer
        // owns the timer cookie. It is dropped so it cannot write or advance the position.
        if (cookies.Item2 != _timerCookie)
        {
          Logging.Logger.Warn("FileDownloader.DownloadChunkCompleted: timer cookie mismatch. (For tracking purposes -- should not affect performance.)");
          return;
        }

        if (_state == null)
        {
          Logging.Logger.Error("FileDownloader.DownloadChunkCompleted: _state was null.");
          return;
        }

        if (_state != cookies.Item1)
        {
          Logging.Logger.Error("FileDownloader.DownloadChunkCompleted: _state doesn't match e.UserState.");
          return;
        }


        // Clearing the cookie first makes any later completion carrying the old cookie return
        // early.
        _timerCookie = null;
        if (_timer != null)
        {
          _timer.Dispose();
          _timer = null;
        }


        ZalvatroServicesException customError;
        if (e.Cancelled)
        {
          Logging.Logger.InfoFormat("Download canceled for {0}.", _state.ServerFileName);
          errEventArgs = null;
        }
        else
        if ((customError = SharedUtils.CheckForCustomError(e)) != null)
        {
          Logging.Logger.ErrorFormat("Error downloading {0}.", _state.ServerFileName);
          errEventArgs = new ErrorEventArgs(customError);
        }
        else
        if (e.Error != null  ||  (e.fileNotFound && _state.Position > 0))
        {
          // Post-increment compares the old count. With MaxRetryCount 3, attempts with counts 0, 1
          // and 2 retry, and the fourth failure reports an error, so three retries are logged.
          if (_state.RetryCount++ >= MaxRetryCount)
          {
            Logging.Logger.ErrorFormat("Error downloading {0} after {1} retries.", _state.ServerFileName, (_state.RetryCount - 1));
            errEventArgs = new ErrorEventArgs(e.Error);
          }
          else
          {
            Logging.Logger.InfoFormat("Retrying download of {0} (retry count={1}).", _state.ServerFileName, _state.RetryCount);

            try
            {
              DownloadChunkAsync();
              errEventArgs = null;
            }
            catch (Exception retryEx)
            {
              Logging.Logger.ErrorFormat("Error while downloading {0}.", _state.ServerFileName);
              errEventArgs = new ErrorEventArgs(retryEx);
            }
          }
        }
        else
        if (e.fileNotFound && _state.Position == 0)
        {
          errEventArgs = new ErrorEventArgs(new FileNotFoundException("File not found", _state.ServerFileName));
        }
        else
        {
          // At this point, there is no Exception, either reported or thrown.

          try
          {
            // An empty chunk marks end of file. The download either verifies first or finalizes
            // right away.
            if (e.Result.Length == 0)
            {
              // Downloading complete.
              if (VerifyUponCompletion)
              {
                VerifyTransferredFileAsync();
              }
              else
              {
                finalizeDownload = true;
              }
            }
            else
            {
              // Subsequent chunk -- write it locally.
              progEventArgs = new ProgressEventArgs(_state.LocalStream, e.Result.Length);
              // The returned array replaces the buffer, so the next request size and the position
              // advance both equal the bytes actually received.
              _state.Buffer = e.Result;
              _state.BeginWrite(DownloadFileLocalStreamBeginWriteCallback);
            }
            errEventArgs = null;
          }
          catch (Exception processEx)
          {
            Logging.Logger.ErrorFormat("Error after DownloadChunk completed for {0}.", _state.ServerFileName);
            errEventArgs = new ErrorEventArgs(processEx);
          }
        }


        // Only a cancel or an error ends the transfer here. Success paths keep _state alive for
        // the write callback, verification or finalization.
        if (e.Cancelled || errEventArgs != null)
        {
          //
          // Dispose of local variable _state and set member _state to null.
          //
          fileState = _state;
          _state = null;
        }
        else
        {
          fileState = null;
        }
      }

      if (fileState != null)
        fileState.Dispose();

      if (e.Cancelled)
      {
        OnCanceled(EventArgs.Empty);
        return;
      }

      if (errEventArgs != null)
      {
        OnError(errEventArgs);
        return;
      }

      if (progEventArgs != null)
        OnProgress(progEventArgs);

      if (finalizeDownload)
        FinalizeFileDownload();
    }


    /// <summary>
    /// The write completes on a stream thread. EndWrite runs outside the lock so a slow stream does
    /// not block other callers.
    /// </summary>
    private void DownloadFileLocalStreamBeginWriteCallback(IAsyncResult ar)
    {
      Stream localStream;

      lock (_lock)
      {
        if (IsDisposed)
          return;

        if (_state == null)
        {
          Logging.Logger.Error("FileDownloader.BeginWriteCallback: _state was null.");
          return;
        }

        FileState stateFromAsync = (FileState)ar.AsyncState;
        if (stateFromAsync != _state)
        {
          Logging.Logger.Error("FileDownloader.BeginWriteCallback: _state doesn't match IAsyncResult state.");
          return;
        }

        localStream = stateFromAsync.LocalStream;
      }

      try
      {
        localStream.EndWrite(ar);

        // Download the next chunk.
        lock (_lock)
        {
          if (IsDisposed)
            return;

          // The position must advance before the next request; otherwise the same chunk would be
          // fetched again.
          _state.Position += _state.Buffer.Length;
          CheckChunkSizeCalibration();
          _state.IterationCount++;

          DownloadChunkAsync();
        }
      }
      catch (Exception ex)
      {
        //
        // Dispose of local variable _state and set member _state to null.
        //
        FileState fileState;
        lock (_lock)
        {
          fileState = _state;
          _state = null;
        }

        if (fileState != null)
          fileState.Dispose();

        OnError(new ErrorEventArgs(ex));
      }
    }


    protected override void HandleTransferredFileVerified()
    {
      FinalizeFileDownload();
    }


    /// <summary>
    /// The caller's stream outlives the state. It is detached before Dispose and handed to
    /// FileDownloaded rewound to 0.
    /// </summary>
    private void FinalizeFileDownload()
    {
      FileState fileState;
      lock (_lock)
      {
        // If we've been disposed or already handled finalization, do nothing, since
        // an error would have been raised.
        if (IsDisposed || _state == null)
          return;

        //
        // Dispose of local variable _state and set member _state to null.
        //
        fileState = _state;
        _state = null;
      }

      //
      // Get the stream before disposing of the state still holding it,
      // then set its local stream reference to null before disposing it,
      // so that it doesn't get disposed.
      //
      Stream localStream = fileState.LocalStream;
      fileState.LocalStream = null;
      fileState.Dispose();

      localStream.Seek(0, SeekOrigin.Begin);
      OnFileDownloaded(new StreamEventArgs(localStream));
    }


    // Event FileDownloaded

    public event EventHandler<StreamEventArgs> FileDownloaded;

    protected virtual void OnFileDownloaded(StreamEventArgs e)
    {
      var handler = FileDownloaded;
      if (handler != null)
        handler(this, e);
    }


    // Property LocalFilePath

    private String LocalFilePath
    {
      get { lock (_lock) { return _LocalFilePath; } }
      set { lock (_lock) { _LocalFilePath = value; } }
    }


    // Property RetainLocalFile

    public Boolean RetainLocalFile
    {
      get { lock (_lock) { return _RetainLocalFile; } }
      set { lock (_lock) { _RetainLocalFile = value; } }
    }



    /// <summary>
    /// Local file deletion happens only on an explicit Dispose with RetainLocalFile false. The
    /// finalizer path leaves the file alone.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      Boolean retainLocalFile;
      String localFilePath;
      FileState fileState;
      lock (_lock)
      {
        // Don't do anything if already disposed.
        if (IsDisposed)
          return;

        retainLocalFile = RetainLocalFile;
        localFilePath = LocalFilePath;
        fileState = _state;
      }

      if (disposing  &&  !retainLocalFile  &&  !String.IsNullOrWhiteSpace(localFilePath))
        DeleteLocalFile(fileState, localFilePath);

      base.Dispose(disposing);
    }


    private void DeleteLocalFile(FileState fileState, String localFilePath)
    {
      try
      {
        // The state's stream is closed first so the file can be deleted while a download still
        // holds it open.
        if (fileState != null)
          fileState.DisposeLocalStream();

        if (File.Exists(localFilePath))
          File.Delete(localFilePath);
      }
      catch (Exception ex)
      {
        if (Logging.Logger.IsWarnEnabled)
          Logging.Logger.Warn("FileDownloader.DeleteLocalFile: Error attempting to dispose of download file stream and delete local file.  " + String.Format("localFilePath='{0}'", localFilePath), ex);
      }
    }
  }
}
