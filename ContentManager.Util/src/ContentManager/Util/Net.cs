/*
 * Network helpers: Windows mpr.dll P/Invoke declarations, plus classifiers that turn WebException,
 * SocketException and WNet return codes into a status code, a log decision or a network-down flag.
 * Two routines pick a local address to bind to, one over .NET NetworkInterface data and one over
 * Java NetworkInterface data. Both take the first usable address when none is given, stop on an
 * exact match, and otherwise fall back to the address sharing the most leading bytes with the
 * requested one. TrustAllCertificates replaces the process-wide certificate callback on
 * ServicePointManager.
 */
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using System;
using System.Linq;
using System.Text;
using Java.Util;

namespace ContentManager.Util
{
	public static class Net
	{
		/// <summary>
		/// Win32 error codes returned by the WNet functions below. ShouldLogNetError treats two of
		/// them, along with success, as not worth logging.
		/// </summary>
		public enum NetErrorCodes
		{
			ERROR_BAD_NETPATH = 53,
			ERROR_ALREADY_ASSIGNED = 85,
			ERROR_SESSION_CREDENTIAL_CONFLICT = 1219,
		}
		/// <summary>
		/// P/Invoke bindings into the Windows networking library. Each returns a Win32 error code,
		/// with 0 for success, and they resolve only where mpr.dll exists.
		/// </summary>
		[DllImport("mpr.dll",CharSet=CharSet.Auto)]
		public static extern int WNetAddConnection(string remoteName,string password,string localName);
		[DllImport("mpr.dll",CharSet=CharSet.Auto)]
		public static extern int WNetAddConnection2(NETRESOURCE NetResource,string Password,string UserName,uint Flags);
		[DllImport("mpr.dll",CharSet=CharSet.Auto)]
		public static extern int WNetAddConnection3(IntPtr owner, NETRESOURCE NetResource,string Password,string UserName,uint Flags);
		[DllImport("mpr.dll",CharSet=CharSet.Auto)]
		public static extern int WNetCancelConnection(string Name,bool Force);
		[DllImport("mpr.dll",CharSet=CharSet.Auto)]
		public static extern int WNetCancelConnection2(string Name,int Flags,bool Force);
		[DllImport("mpr.dll",CharSet=CharSet.Auto)]
		public static extern int WNetGetConnection([MarshalAs(UnmanagedType.LPTStr)]string LocalName,[MarshalAs(UnmanagedType.LPTStr)]StringBuilder RemoteName, ref int Length);
		[DllImport("mpr.dll",CharSet=CharSet.Auto)]
		public static extern int WNetUseConnection(IntPtr Owner, NETRESOURCE NetResource,string UserID,string Password,int Flags,ref StringBuilder AccessName,ref int BufferSize,ref int Result);
		[DllImport("mpr.dll",CharSet=CharSet.Auto)]
		public static extern int WNetConnectionDialog(IntPtr hwnd, int Type);
		[DllImport("mpr.dll",CharSet=CharSet.Auto)]
		public static extern int WNetDisconnectDialog(IntPtr hwnd,int Type);
		[DllImport("mpr.dll",CharSet=CharSet.Auto)]
		public static extern int WNetConnectionDialog1(IntPtr ConnDlgStruct);
		[DllImport("mpr.dll",CharSet=CharSet.Auto)]
		public static extern int WNetDisconnectDialog1(IntPtr DisConnDlgStruct);
		[DllImport("mpr.dll",CharSet=CharSet.Auto)]
		public static extern int WNetOpenEnum(int scope, int type, int usage, NETRESOURCE rsc, out IntPtr handle);
		[DllImport("mpr.dll",CharSet=CharSet.Auto)]
		public static extern int WNetEnumResource(IntPtr handle, ref int count, IntPtr NetResource, ref int size);
		[DllImport("mpr.dll",CharSet=CharSet.Auto)]
		public static extern int WNetCloseEnum(IntPtr handle);
		[DllImport("mpr.dll",CharSet=CharSet.Auto)]
		public static extern int WNetGetUser(string DeviceName,StringBuilder Username, ref int Length);
		[DllImport("mpr.dll",CharSet=CharSet.Auto)]
		public static extern int WNetGetLastError(out int Error,[MarshalAs(UnmanagedType.LPTStr)]StringBuilder ErrorBuf,int ErrorBufSize,[MarshalAs(UnmanagedType.LPTStr)]StringBuilder NameBuf,int NameBufSize);
		[DllImport("mpr.dll",CharSet=CharSet.Auto)]
		public static extern int MultinetGetConnectionPerformance(NETRESOURCE NetResource, out IntPtr InfoStructure);

		/// <summary>
		/// Installs, for every later HTTPS request in the process, a callback that accepts a server
		/// certificate only when SslPolicyErrors is None.
		/// </summary>
		public static void TrustAllCertificates()
		{
			ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => {
				return sslPolicyErrors == SslPolicyErrors.None;
			};
		}

		/// <summary>
		/// Returns true only when ex is a WebException carrying an HttpWebResponse, with code set
		/// to its status. Connect and name-resolution failures set code to RequestTimeout but still
		/// return false, and every other case leaves BadRequest and false.
		/// </summary>
		public static bool TryGetHttpResponseStatusCode(Exception ex, out HttpStatusCode code)
		{
			bool worked = false;
			code = HttpStatusCode.BadRequest; // "self-described" I guess
			WebException webex = ex as WebException;
			
			if (webex == null)
			{
				return worked;
			}
			if (webex.Status == WebExceptionStatus.ConnectFailure ||
				webex.Status == WebExceptionStatus.NameResolutionFailure)
			{
				code = HttpStatusCode.RequestTimeout;
				return worked;
			}

			HttpWebResponse httpResponse = webex.Response as HttpWebResponse;

			if (httpResponse == null)
			{
				return worked;
			}

			code = httpResponse.StatusCode;

			// The response is disposed after its status is read, so callers must not use
			// webex.Response afterwards.
			httpResponse.Dispose();

			worked = true;

			return worked;
		}

		/// <summary>
		/// Success (0), an already assigned local device (85) and a credential conflict (1219) are
		/// not logged; every other code is.
		/// </summary>
		public static bool ShouldLogNetError(int rc)
		{
			switch(rc)
			{
				case 0:
				case ((int)NetErrorCodes.ERROR_ALREADY_ASSIGNED):
				case ((int)NetErrorCodes.ERROR_SESSION_CREDENTIAL_CONFLICT):
				{
					return false;
				}
			}
			return true;
		}

		public static bool IsNetworkDown(SocketException se)
		{
			// Takes the native Windows Sockets code from the exception and checks it against the
			// network-down values.
			return IsNetworkDown(se.ErrorCode);
		}

		// http://msdn.microsoft.com/en-us/library/system.runtime.interopservices.comexception.errorcode(v=VS.100).aspx
		// http://msdn.microsoft.com/en-us/library/ms713795.aspx
		public static bool IsNetworkDown(int errorCode)
		{
			// Only NetworkIsDown (10050), HostUnreachable (10065) and HostNotFound (11001) count
			// as down, so a refused or timed-out connection gives false.
			switch(errorCode)
			{
				case ((int)SocketErrorCodes.NetworkIsDown):
				case ((int)SocketErrorCodes.HostUnreachable):
				case ((int)SocketErrorCodes.HostNotFound):
				{
					return true;
				}
			}
			return false;
		}

		// http://msdn.microsoft.com/en-us/library/windows/desktop/ms740668(v=vs.85,d=hv.2).aspx
		public enum SocketErrorCodes
		{
			/// <summary>
			/// Windows Sockets error values compared with SocketException.ErrorCode; IsNetworkDown
			/// reads three of them.
			/// </summary>
			InterruptedFunctionCall = 10004,
			PermissionDenied = 10013,
			BadAddress = 10014,
			InvalidArgument = 10022,
			TooManyOpenFiles = 10024,
			ResourceTemporarilyUnavailable = 10035,
			OperationNowInProgress = 10036,
			OperationAlreadyInProgress = 10037,
			SocketOperationOnNonSocket = 10038,
			DestinationAddressRequired = 10039,
			MessgeTooLong = 10040,
			WrongProtocolType = 10041,
			BadProtocolOption = 10042,
			ProtocolNotSupported = 10043,
			SocketTypeNotSupported = 10044,
			OperationNotSupported = 10045,
			ProtocolFamilyNotSupported = 10046,
			AddressFamilyNotSupported = 10047,
			AddressInUse = 10048,
			AddressNotAvailable = 10049,
			NetworkIsDown = 10050,
			NetworkIsUnreachable = 10051,
			NetworkReset = 10052,
			ConnectionAborted = 10053,
			ConnectionResetByPeer = 10054,
			NoBufferSpaceAvailable = 10055,
			AlreadyConnected = 10056,
			NotConnected = 10057,
			CannotSendAfterShutdown = 10058,
			ConnectionTimedOut = 10060,
			ConnectionRefused = 10061,
			HostIsDown = 10064,
			HostUnreachable = 10065,
			TooManyProcesses = 10067,
			NetworkSubsystemIsUnavailable = 10091,
			UnsupportedVersion = 10092,
			NotInitialized = 10093,
			ShutdownInProgress = 10101,
			ClassTypeNotFound = 10109,
			HostNotFound = 11001,
			HostNotFoundTryAgain = 11002,
			NonRecoverableError = 11003,
			NoDataOfRequestedType = 11004,
		}

		/// <summary>
		/// Static state shared by all callers. Starting at MinValue makes the 30-minute test in
		/// LogSocketException pass on its first call.
		/// </summary>
		private static DateTime _whenOutageLastReported = DateTime.MinValue;
		public static void LogSocketException(string message, SocketException se)
		{
			// The timestamp is refreshed only when more than 30 minutes of local time have passed
			// since the last refresh.
			if (DateTime.Now - _whenOutageLastReported > TimeSpan.FromMinutes(30))
			{
				_whenOutageLastReported = DateTime.Now;
			}
		}

		// http://msdn.microsoft.com/en-us/library/system.net.networkinformation.unicastipinformationcollection.aspx
		public static bool GetBestMatchIPAddress(ref string networkBindAddress, out UnicastIPAddressInformation iPInfo)
		{
			// Chooses a local address for networkBindAddress, which must be non-null. An empty
			// value is replaced by the first qualifying address, an exact match is kept, and
			// otherwise the best prefix match replaces it. iPInfo is the last address examined,
			// which is the chosen one after an empty or exact match.
			bool foundMatchIP = false;
			iPInfo = null;

			NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();

			// With no interfaces there is neither a candidate nor a fallback, so the result is
			// false.
			if (nics.Length == 0)
			{
				return foundMatchIP; // still false
			}

			
			int i = 0;
			IPInterfaceProperties props;
			string nonMatchedIPOption = null;
			int iterationMaximumSoFar = -1;
			// Stops after the first interface that produced a match; the inner break alone only
			// ends the address loop.
			while (!foundMatchIP && i < nics.Count())
			{
				props = nics[i].GetIPProperties();

				// http://stackoverflow.com/questions/12115873/differences-between-ethernet-and-network-interface-types
				if (props != null &&
				    (nics[i].NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
				     nics[i].NetworkInterfaceType == NetworkInterfaceType.Wireless80211) &&
				    nics[i].OperationalStatus == OperationalStatus.Up)
				{
					int j = 0;

					while (j < props.UnicastAddresses.Count())
					{
						iPInfo = props.UnicastAddresses[j];

						// A null entry returns at once with the current result and skips the
						// fallback step at the end.
						if (iPInfo == null)
						{
							return foundMatchIP; // shouldn't happen! means parsed binds but got no results
						}
						// Addresses reporting an all-zero IPv4 mask are passed over and can never
						// become the match or the fallback.
						if (iPInfo.IPv4Mask.ToString() != "0.0.0.0")
						{
							if (networkBindAddress.Length == 0)
							{
								networkBindAddress = iPInfo.Address.ToString();
								foundMatchIP = true;
								break;
							}
							else if (iPInfo.Address.ToString() == networkBindAddress)
							{
								foundMatchIP = true;
								break;
							}
							else // approximate match (use subnet mask for when binding fails)
							{
								IPAddress givenIP;
								if (IPAddress.TryParse(networkBindAddress, out givenIP))
								{
									var candidateBytes = iPInfo.Address.GetAddressBytes();
									var givenBytes = givenIP.GetAddressBytes();
									for (int k = 0; k < 4; k++)
									{
										if (candidateBytes[k] == givenBytes[k])
										{
											// Bytes already covered by the best earlier match are
											// stepped over, so a candidate with an equally long
											// prefix never displaces the first one found.
											if (k <= iterationMaximumSoFar)
											{
												continue;
											}
											nonMatchedIPOption = iPInfo.Address.ToString();
											iterationMaximumSoFar = k;
											continue;
										}
										else
										{
											// When the first candidate differs in its first byte
											// and nothing is recorded yet, the given address
											// itself becomes the fallback. A later candidate
											// sharing the first byte still overrides it, because
											// iterationMaximumSoFar is still -1.
											if (iterationMaximumSoFar == -1 &&
											    k == 0 &&
											    nonMatchedIPOption == null) // if bytes are ALL mismatched
											{
												nonMatchedIPOption = givenIP.ToString(); // then set given IP as backup
											}
											break;
										}
									}
								}
							}
						}
						j++;
					}
				}
				i++;
			}

			// Without an empty-or-exact match, any recorded fallback is written back and counted
			// as found. The method therefore returns false only when no qualifying address was
			// compared with a parseable networkBindAddress.
			if (!foundMatchIP)
			{
				if (nonMatchedIPOption != null)
				{
					networkBindAddress = nonMatchedIPOption;
					foundMatchIP = true;
				}
			}

			return foundMatchIP;
		}

		/// <summary>
		/// Same selection as the .NET overload, but run over Java network interfaces. Every
		/// interface that is up is searched, whatever its type, and only wildcard addresses are
		/// skipped, instead of those with an all-zero mask.
		/// </summary>
		public static bool GetBestMatchIPAddress(ref string networkBindAddress, out Java.Net.NetworkInterface iPInfo)
		{
			bool foundMatchIP = false;
			iPInfo = null;

			IEnumeration e = Java.Net.NetworkInterface.NetworkInterfaces;

			if (!e.HasMoreElements)
			{
				return foundMatchIP; // still false
			}

			string nonMatchedIPOption = null;
			int iterationMaximumSoFar = -1;
			bool found = false;
			// found ends the interface loop only on an exact match. Adopting the first address for
			// an empty networkBindAddress sets just foundMatchIP, so later interfaces are still
			// compared against the adopted value, without changing the result because the fallback
			// applies only when foundMatchIP is false.
			while (e.HasMoreElements && !found)
			{
				Java.Net.NetworkInterface inf = (Java.Net.NetworkInterface)e.NextElement();

				// NextElement has already advanced the enumeration, so continue moves on to the
				// next interface.
				if (!inf.IsUp)
				{
					continue;
				}
				
				var iaddrs = inf.InterfaceAddresses;
				for(int j = 0; j < iaddrs.Count; j++)
				{
					Java.Net.InterfaceAddress addr = iaddrs[j];

					if (addr == null)
					{
						// A null address returns at once with the current result and skips the
						// fallback step.
						return foundMatchIP; // shouldn't happen! means parsed binds but got no results
					}
					if (addr.Address.IsAnyLocalAddress)
					{
						continue;
					}
					if (networkBindAddress.Length == 0)
					{
						networkBindAddress = addr.Address.HostAddress;
						foundMatchIP = true;
						break;
					}
					else if (addr.Address.HostAddress == networkBindAddress)
					{
						found = true;
						foundMatchIP = true;
						break;
					}
					else // approximate match (use subnet mask for when binding fails)
					{
						IPAddress givenIP;
						if (IPAddress.TryParse(networkBindAddress, out givenIP))
						{
							// Java gives 4 bytes for an IPv4 address and 16 for an IPv6 one; only
							// the first four are compared, with the same prefix rules as the .NET
							// overload.
							var candidateBytes = addr.Address.GetAddress();
							var givenBytes = givenIP.GetAddressBytes();
							for (int k = 0; k < 4; k++)
							{
								if (candidateBytes[k] == givenBytes[k])
								{
									if (k <= iterationMaximumSoFar)
									{
										continue;
									}
									nonMatchedIPOption = addr.Address.HostAddress;
									iterationMaximumSoFar = k;
									continue;
								}
								else
								{
									if (iterationMaximumSoFar == -1 &&
									    k == 0 &&
									    nonMatchedIPOption == null) // if bytes are ALL mismatched
									{
										nonMatchedIPOption = givenIP.ToString(); // then set given IP as backup
									}
									break;
								}
							}
						}
					}
				}
			}

			// Same fallback step as the .NET overload: a recorded prefix match or the given
			// address is written back and counted as found.
			if (!foundMatchIP)
			{
				if (nonMatchedIPOption != null)
				{
					networkBindAddress = nonMatchedIPOption;
					foundMatchIP = true;
				}
			}

			return foundMatchIP;
		}
	}
}
