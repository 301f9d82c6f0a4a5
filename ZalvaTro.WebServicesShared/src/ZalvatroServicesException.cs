using System;

namespace ZalvaTro.WebServicesShared
{
	/// <summary>
	/// An error the ZalvaTro Services reported in a fault's detail, with its error code.
	/// </summary>
	public class ZalvatroServicesException : Exception
	{
		public ZalvatroServicesException(string errorCode, string message)
			: base(message)
		{
			ErrorCode = errorCode;
		}

		public string ErrorCode { get; private set; }
	}

	/// <summary>
	/// The services refused the credentials (error code "Authentication").
	/// </summary>
	public class AuthenticationException : ZalvatroServicesException
	{
		public AuthenticationException(string errorCode, string message)
			: base(errorCode, message)
		{
		}
	}
}
