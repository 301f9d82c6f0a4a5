using System;

namespace ZalvaTro.WebServicesShared
{
	/// <summary>
	/// Carries the failure that ended a web service operation.
	/// </summary>
	public class ErrorEventArgs : EventArgs
	{
		public ErrorEventArgs(Exception error)
		{
			Error = error;
		}

		public Exception Error { get; private set; }
	}
}
