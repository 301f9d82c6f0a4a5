using System;
using System.ComponentModel;

namespace ZalvaTro.WebServicesClient.filetransfer
{
	// Results of the asynchronous FileTransferService calls. Reading Result after a failed or
	// canceled call throws, as AsyncCompletedEventArgs does for any result.

	public class GetMaxRequestLengthCompletedEventArgs : AsyncCompletedEventArgs
	{
		private readonly int _result;

		/// <summary>
		/// Internal, so only this assembly creates these results.
		/// </summary>
		internal GetMaxRequestLengthCompletedEventArgs(int result, Exception error, bool cancelled, object userState)
			: base(error, cancelled, userState)
		{
			_result = result;
		}

		/// <summary>The largest request the server accepts, in kilobytes.</summary>
		public int Result { get { RaiseExceptionIfNecessary(); return _result; } }
	}

	public class FileListFilteredCompletedEventArgs : AsyncCompletedEventArgs
	{
		private readonly WebFileInfo[] _result;

		internal FileListFilteredCompletedEventArgs(WebFileInfo[] result, Exception error, bool cancelled, object userState)
			: base(error, cancelled, userState)
		{
			_result = result;
		}

		/// <summary>
		/// The array is handed out as stored, not copied; every reader shares one instance.
		/// </summary>
		public WebFileInfo[] Result { get { RaiseExceptionIfNecessary(); return _result; } }
	}

	public class GetFileSizeCompletedEventArgs : AsyncCompletedEventArgs
	{
		/// <summary>
		/// Sizes are long because files can exceed int.MaxValue bytes.
		/// </summary>
		private readonly long _result;

		internal GetFileSizeCompletedEventArgs(long result, Exception error, bool cancelled, object userState)
			: base(error, cancelled, userState)
		{
			_result = result;
		}

		public long Result { get { RaiseExceptionIfNecessary(); return _result; } }
	}

	public class DownloadChunkCompletedEventArgs : AsyncCompletedEventArgs
	{
		private readonly byte[] _result;
		/// <summary>
		/// Held apart from the bytes because a missing file and an empty chunk both give no data.
		/// </summary>
		private readonly bool _fileNotFound;

		internal DownloadChunkCompletedEventArgs(byte[] result, bool fileNotFound, Exception error, bool cancelled, object userState)
			: base(error, cancelled, userState)
		{
			_result = result;
			_fileNotFound = fileNotFound;
		}

		/// <summary>The bytes read at the requested offset; empty past the end of the file.</summary>
		public byte[] Result { get { RaiseExceptionIfNecessary(); return _result; } }

		/// <summary>The service's out parameter: true when the remote file does not exist.</summary>
		public bool fileNotFound { get { RaiseExceptionIfNecessary(); return _fileNotFound; } }
	}

	public class FileHashCompletedEventArgs : AsyncCompletedEventArgs
	{
		private readonly string _result;

		internal FileHashCompletedEventArgs(string result, Exception error, bool cancelled, object userState)
			: base(error, cancelled, userState)
		{
			_result = result;
		}

		public string Result { get { RaiseExceptionIfNecessary(); return _result; } }
	}

	public class FileHashPartialSparseCompletedEventArgs : AsyncCompletedEventArgs
	{
		private readonly string _result;

		internal FileHashPartialSparseCompletedEventArgs(string result, Exception error, bool cancelled, object userState)
			: base(error, cancelled, userState)
		{
			_result = result;
		}

		public string Result { get { RaiseExceptionIfNecessary(); return _result; } }
	}

	/// <summary>
	/// Has no Result; Error and Cancelled carry the whole outcome.
	/// </summary>
	public class ProcessLogArchiveCompletedEventArgs : AsyncCompletedEventArgs
	{
		internal ProcessLogArchiveCompletedEventArgs(Exception error, bool cancelled, object userState)
			: base(error, cancelled, userState)
		{
		}
	}
}
