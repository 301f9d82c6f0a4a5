/*
 * Routes received network buffers to caller-supplied callbacks by the message id in their first
 * four bytes. HandleIncomingMessage checks the buffer and sender and picks the struct type for the
 * id. ProcessCommunication then maps the leading bytes onto that struct, copies any trailing bytes
 * as a payload and invokes the matching public delegate field. Unknown ids, and decodes that
 * throw, are passed to InvalidMessageDelegate when it is set.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using log4net;
using SignMonitorCommon;
using static SignMonitorCommon.SignMonitorMessagePackets;

namespace SignMonitorCommon
{
	public class CMClientMessageHandler : IServerMessageHandler
	{
		public static ILog Logger { get; set; }

		public readonly int BytesForInt = 4;

		/// <summary>
		/// Nulls the callback fields listed here, so later messages of those kinds are still
		/// decoded but no longer passed on; the finalizer also calls it.
		/// </summary>
		public void UnhookAllDelegates()
		{
			SessionResponseDelegate = null;
			ActivityResponseDelegate = null;
			SignInfoResponseDelegate = null;
			RoutedSignResponseDelegate = null;
			SignActivityUpdateDelegate = null;
			SignListInfoResponseDelegate = null;
			InvalidMessageDelegate = null;
		}

		public virtual bool HandleIncomingMessage(byte[] receivedData, int receivedLength, IPEndPoint senderEndpoint)
		{
			// The length must exceed four bytes so the id can be read. ValidSender runs only after
			// the null and length tests pass, and any failure here returns false without calling
			// InvalidMessageDelegate.
			if ((receivedData != null) && (receivedLength > BytesForInt) && ValidSender(senderEndpoint))
			{
				// BitConverter reads the id in the machine's byte order, so both ends must agree
				// on it.
				int messageId = BitConverter.ToInt32(receivedData, 0);

				switch (messageId)
				{
				case (int)CMMessageType.Session_Response:
					return ProcessCommunication<CMSessionResponse>(receivedData, receivedLength, senderEndpoint, SessionResponseDelegate);
				case (int)CMMessageType.Activity_Response:
					return ProcessCommunication<CMClientDataResponse>(receivedData, receivedLength, senderEndpoint, ActivityResponseDelegate);
				case (int)CMMessageType.Sign_Info_Response:
					return ProcessCommunication<CMClientDataResponse>(receivedData, receivedLength, senderEndpoint, SignInfoResponseDelegate);
				case (int)CMMessageType.Sign_Response:
					return ProcessCommunication<CMSignResponse>(receivedData, receivedLength, senderEndpoint, RoutedSignResponseDelegate);
				case (int)CMMessageType.Sign_Activity_Update:
					return ProcessCommunication<CMClientLargeDataRequest>(receivedData, receivedLength, senderEndpoint, SignActivityUpdateDelegate);
				case (int)CMMessageType.Sign_Removal_Response:
					return ProcessCommunication<CMClientDataResponse>(receivedData, receivedLength, senderEndpoint, RemovedSignsResponseDelegate);
				case (int)CMMessageType.Sign_List_Info_Response:
					return ProcessCommunication<CMClientDataResponse>(receivedData, receivedLength, senderEndpoint, SignListInfoResponseDelegate);
				// Unknown ids go to InvalidMessageDelegate, if set, and return false; an exception
				// from that delegate is not caught here.
				default:
					if ((InvalidMessageDelegate != null)) InvalidMessageDelegate(receivedData, receivedLength, senderEndpoint);
					return false;
				}
			}
			return false;
		}

		// Derived classes should override this function to manage client authentication via whatever means they are capable.
		// The default accepts all packets regardless of the IP they are sent from.
		protected virtual bool ValidSender(IPEndPoint senderEndpoint)
		{
			return true;
		}

		/// <summary>
		/// Returns false only when the buffer is shorter than T's unmanaged size. Otherwise it
		/// returns the delegate's result, or true when no delegate is set or when decoding or the
		/// delegate throws.
		/// </summary>
		protected bool ProcessCommunication<T>(byte[] receivedData, int receivedLength, IPEndPoint senderEndpoint, ProcessMessageDelegate<T> func) where T : struct
		{
			int messageLength = Marshal.SizeOf(typeof(T));
			if (receivedLength < messageLength)
			{
				var warning = String.Format("Invalid packet length processing communication packet of type {0} in CMClientMessageHandler. ", typeof(T).Name);
				if (Logger != null) Logger.Debug(warning);
				return false;
			}

			// Set once the struct and payload are built, so InvalidMessageDelegate is called only
			// for exceptions raised while decoding, not for ones thrown by the delegate.
			bool foundMessageType = false;
			try
			{
				var info = new SignMonitorPacket<T>()
				{
					NetworkMessage = receivedData,
					SenderEndpoint = senderEndpoint,
					NetworkMessageLength = receivedLength,
					SignMessage = SignMonitorMessagePackets.DeserializeMsgHdr<T>(receivedData, messageLength),
				};

				// Trailing bytes are copied into a separate array capped at 1472 bytes; e.g. 2000
				// received bytes with a 100-byte struct leave 1900, of which 1472 are copied. With
				// no trailing bytes SignMessagePayload stays unset.
				if ((receivedLength > messageLength))
				{
					var payloadLen = Math.Min(1472, (receivedLength - messageLength));
					info.SignMessagePayload = new byte[payloadLen];
					Buffer.BlockCopy(receivedData, messageLength, info.SignMessagePayload, 0, payloadLen);
				}
				foundMessageType = true;

				if (func != null) return func(info);
			}
			catch (Exception x)
			{
				var warning = String.Format("Exception processing communication packet of type {0} in CMClientMessageHandler. \n", typeof(T).Name);
				if ((Logger != null)) Logger.Error(warning, x);

				if (InvalidMessageDelegate != null && !foundMessageType)
				{
					// An exception from the invalid-message callback is logged and swallowed so it
					// cannot escape this catch block.
					try
					{
						InvalidMessageDelegate(receivedData, receivedLength, senderEndpoint);
					}
					catch (Exception xx)
					{
						warning = String.Format("Exception processing invalid message for packet of type {0} in CMClientMessageHandler. \n{1}", typeof(T).Name, xx.Message);
						if ((Logger != null)) Logger.Error(warning, xx);
					}
				}
			}
			return true;
		}

		#region Delegates

		public delegate bool ProcessMessageDelegate<T>(SignMonitorPacket<T> info);
		public delegate void ProcessInvalidSignMonitorMessage(byte[] receivedData, int receivedLength, IPEndPoint senderEndpoint);

		#endregion Delegates

		public ProcessMessageDelegate<CMSessionResponse> SessionResponseDelegate;
		public ProcessMessageDelegate<CMClientDataResponse> ActivityResponseDelegate;
		public ProcessMessageDelegate<CMClientDataResponse> SignInfoResponseDelegate;
		public ProcessMessageDelegate<CMSignResponse> RoutedSignResponseDelegate;
		public ProcessMessageDelegate<CMClientLargeDataRequest> SignActivityUpdateDelegate;
		public ProcessMessageDelegate<CMClientDataResponse> RemovedSignsResponseDelegate;
		public ProcessMessageDelegate<CMClientDataResponse> SignListInfoResponseDelegate;

		public ProcessInvalidSignMonitorMessage InvalidMessageDelegate;

		~CMClientMessageHandler()
		{
			// unhook delegates in case of deferred gc
			UnhookAllDelegates();
		}
	}
}
