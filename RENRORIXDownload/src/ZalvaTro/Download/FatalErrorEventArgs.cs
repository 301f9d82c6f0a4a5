using System;

namespace ZalvaTro.Download
{
	/// <summary>
	/// The error that ended a transfer.
	/// </summary>
	public class FatalErrorEventArgs : EventArgs
	{
		/// <summary>
		/// A null exception gives a null Message instead of throwing.
		/// </summary>
		public FatalErrorEventArgs(Exception exception)
			: this(exception?.Message, exception)
		{
		}

		public FatalErrorEventArgs(string message, Exception exception)
		{
			Message = message;
			Exception = exception;
		}

		public string Message { get; private set; }

		public Exception Exception { get; private set; }
	}
}
