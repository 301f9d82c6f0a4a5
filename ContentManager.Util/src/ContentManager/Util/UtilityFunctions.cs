using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Java.Net;
using log4net;
using CommonShared;
using Easy.Logger;
using System.Threading;
using Java.Nio.Channels;
using System.IO;

// stuff in here that's common between all of the RENRORIX tools

namespace ContentManager.Util
{
	public static class UtilityFunctions
	{
		public static ILog Logger
		{
			get
			{
				// IDEALLY we'd want our build/release config to choose the appropriate implementation, and set our logger accordingly
				// we could also put this into a static variable
				var logger = Log4NetService.Instance.GetLogger("DebugLog") ?? Log4NetService.Instance.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
				return new EasyLogWrapper(logger);
			}
		}
		
		public static void ValidateIpAddress(ref IPAddress address)
		{
			byte[] macAddress = new byte[16];
			string networkBindAddress = address.ToString();
			if (!FindNetworkAdapter(false, ref networkBindAddress, ref macAddress))
			{
				networkBindAddress = String.Empty;
				GetDefaultAdapter(ref networkBindAddress);
			}
			IPAddress detectedIp = new IPAddress(0);
			// The caller's address is replaced only when the detected text parses and differs from
			// it.
			if (IPAddress.TryParse(networkBindAddress, out detectedIp) && address.ToString() != detectedIp.ToString())
			{
				address = detectedIp;
			}
		}

		public static bool GetDefaultAdapter(ref string networkBindAddress)
		{
			// unimplemented
			return false;
		}

		public static bool FindNetworkAdapter(bool mcastOnlyBind, ref string networkBindAddress, ref byte[] macAddress)
		{
			bool foundValidAdapter = false;
			try
			{
				var eNetworkInterfaces = NetworkInterface.NetworkInterfaces;

				if (!eNetworkInterfaces.HasMoreElements)
				{
					return foundValidAdapter;
				}
				
				string bestAppropriateIp = null;
				int bestSimilarity = -1;

				// index through the enumeration, and find the interface that should be used
				bool addressFound = false;
				while (eNetworkInterfaces.HasMoreElements && !addressFound)
				{
					var netInterface = (NetworkInterface) eNetworkInterfaces.NextElement();

					// Down interfaces are always skipped; multicast support is required only when
					// mcastOnlyBind is set.
					if (!netInterface.IsUp || !(netInterface.SupportsMulticast() || !mcastOnlyBind))
					{
						continue;
					}

					var interfaceAddresses = netInterface.InterfaceAddresses;
					for (int j = 0; j < interfaceAddresses.Count; j++)
					{
						var interfaceAddress = interfaceAddresses[j];
						if (interfaceAddress == null)
						{
							// A null entry ends the whole search at once and returns false, even
							// if an earlier adapter had produced a candidate.
							return foundValidAdapter;
						}
						if (interfaceAddress.Address.IsAnyLocalAddress)
						{
							continue;
						}
						// An empty bind address means any adapter with a broadcast address will
						// do; the first one found wins and its address is written back through the
						// ref parameter.
						if (networkBindAddress.Length == 0)
						{
							if (interfaceAddress.Broadcast == null)
								continue;

							networkBindAddress = interfaceAddress.Address.HostAddress;
							macAddress = netInterface.GetHardwareAddress();
							foundValidAdapter = true;
							break;

						}

						// An exact match stops the outer loop as well; networkBindAddress is left
						// unchanged and only the hardware address is updated.
						if (interfaceAddress.Address.HostAddress == networkBindAddress)
						{
							addressFound = true;
							macAddress = netInterface.GetHardwareAddress();
							foundValidAdapter = true;
							break;
						}
						
						// else - decide on the closest association
						IPAddress specifiedInterface;
						if (!IPAddress.TryParse(networkBindAddress, out specifiedInterface))
							continue;

						var interfaceByteIp = interfaceAddress.Address.GetAddress();
						var specifiedByteIp = specifiedInterface.GetAddressBytes();
							
						for (int i = 0; i < 4; i++)
						{
							if (interfaceByteIp[i] == specifiedByteIp[i])
							{
								if (i > bestSimilarity && (i == 3 || interfaceByteIp[i + 1] != specifiedByteIp[i + 1]))
								{
									bestAppropriateIp = interfaceAddress.Address.HostAddress;
									bestSimilarity = i;
									macAddress = netInterface.GetHardwareAddress();
									break;    // i index
								}
							}
							else
							{
								// Only the first octet can take this path: with no closer match
								// yet, the configured address itself is kept as the fallback, so
								// an adapter whose address has changed still leaves a usable bind
								// address.
								if (bestSimilarity == -1 && i == 0 && bestAppropriateIp == null)
								{
									// default case that we failed to find an appropriate adapter with an identical IP - just
									// in case this changed in the mean time, we still want a valid configuration, so save off the specified IP so we don't break :)
									bestAppropriateIp = specifiedInterface.ToString();  // must use a ToString() implementation here in order for this check to not break during debug mode
									macAddress = netInterface.GetHardwareAddress();
								}
								else
								{
									break;    // i index
								}
							}
							
						}
					}
				}

				// A closest-match result is written back only when no direct hit occurred, and it
				// is then reported as success.
				if (!foundValidAdapter && bestAppropriateIp != null)
				{
					networkBindAddress = bestAppropriateIp;
					foundValidAdapter = true;
				}

			}
			catch (Exception e)
			{
				Logger?.Error("Unknown exception while trying to retrieve network interface information", e);
			}

			return foundValidAdapter;
		}

		public static bool EnumerateEthernetAdapters(ref Dictionary<int,System.Net.NetworkInformation.UnicastIPAddressInformation> ipAddressList, ref List<string> iPAddressText)
		{
			return false;
		}

		/// <summary>
		/// Returns a new buffer of exactly requiredLength bytes. Longer input is truncated and
		/// shorter input is zero-padded; e.g. 3 bytes with length 5 gives the 3 bytes followed by
		/// 0,0.
		/// </summary>
		public static Byte[] GetByteBuffer(Byte[] originalData, int requiredLength)
		{
			Byte[] buf = new Byte[requiredLength];
			// Copy not more than requiredLength
			int copylength = Math.Min(originalData.Length, requiredLength);
			Buffer.BlockCopy(originalData, 0, buf, 0, copylength);
			// 0 fill up the rest
			for (int i = copylength; i < requiredLength; i++)
				buf[i] = 0;

			return buf;
		}

		public static void EnsureDirectoryExists(String path)
		{
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
		}

		public static void MoveFile(string srcFileName, string destFileName, bool clobber = false, bool inheritPermissions = false, int maxAttempts = 0)
		{
			if (!File.Exists(srcFileName))
				throw new FileNotFoundException("Source file not found.", srcFileName);
			int attempts = 0;

			while (true) {
				attempts++;
				try {
					if (!clobber)
						File.Move(srcFileName, destFileName);
					else {
						// Clobber mode deletes any existing target and then copies through file
						// channels, rather than calling File.Move onto an existing file.
						if (File.Exists(destFileName))
							File.Delete(destFileName);

						FileChannel inputChannel = null;
						FileChannel outputChannel = null;
						try {
							inputChannel = new Java.IO.FileInputStream(srcFileName).Channel;
							outputChannel = new Java.IO.FileOutputStream(destFileName).Channel;
							long dataSize = inputChannel.Size();
							long amountTransferred = outputChannel.TransferFrom(inputChannel, 0, dataSize);	// this should kick us out if it hangs for too long
							// A short transfer removes the partial target and throws, which sends
							// control to the retry logic below.
							if (amountTransferred != dataSize) {
								if (File.Exists(destFileName))
									File.Delete(destFileName);
								Logger.Warn(
									String.Format ("Did not transfer downloaded file {0} correctly. Transferred {1} of {2} total bytes"
										, srcFileName, amountTransferred, dataSize));
								throw new System.IO.IOException("MoveFile() could not transfer downloaded file");
							}
						}
						finally
						{
							inputChannel?.Close();
							outputChannel?.Close();
						}
						// The source is deleted only after every byte has been copied, so a failed
						// copy leaves the source in place for the next attempt.
						File.Delete(srcFileName);
					}
				} catch (Exception e) {
					// With the default maxAttempts of 0, the first failure is rethrown; otherwise
					// attempts are spaced one second apart.
					if (attempts >= maxAttempts) {
						Logger.Warn("Attempted to move file " + attempts + " time(s) from \"" + srcFileName + "\" to \"" + destFileName + "\" but was unsuccessful. Giving up.", e);
						throw e;
					} else {
						Thread.Sleep(1000);
						continue;
					}
				}
				
				break;
			}
		}
	}
}
