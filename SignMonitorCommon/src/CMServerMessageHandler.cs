/*
 * Routes received buffers to callbacks by the four-byte message id at their start, covering
 * request, heartbeat and session message kinds. HandleIncomingMessage selects the struct type for
 * the id, and ProcessCommunication maps the buffer onto it, copies trailing bytes as a payload and
 * calls the delegate field set for that id. Unlike CMClientMessageHandler there is no sender
 * check, and decode exceptions are only logged, never passed to InvalidMessageDelegate. The file
 * also declares PacketSequenceFragment, a plain record of three unsigned fields.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using log4net;
using SignMonitorCommon;
using static SignMonitorCommon.SignMonitorMessagePackets;

namespace SignMonitorCommon
{
	public class CMServerMessageHandler : IServerMessageHandler
	{
		public static ILog Logger { get; set; }

		public readonly int BytesForInt = 4;

		public virtual bool HandleIncomingMessage(byte[] receivedData, int receivedLength, IPEndPoint senderEndpoint)
		{
			// A null buffer, or one of four bytes or fewer, returns false without reaching
			// InvalidMessageDelegate.
			if ((receivedData != null) && (receivedLength > BytesForInt))
			{
				// The id is read in the machine's byte order from offset zero.
				int messageId = BitConverter.ToInt32(receivedData, 0);

				switch (messageId)
				{
				case (int)CMMessageType.Activity_Request:
					return ProcessCommunication<CMClientDataRequest>(receivedData, receivedLength, senderEndpoint, ActivityRequestDelegate);

				case (int)CMMessageType.Alive_Message:
					return ProcessCommunication<CMHeartbeat>(receivedData, receivedLength, senderEndpoint, AliveStatusDelegate);

				case (int)CMMessageType.Session_Request:
					return ProcessCommunication<CMSessionRequest>(receivedData, receivedLength, senderEndpoint, SessionRequestDelegate);

				case (int)CMMessageType.Sign_Info_Request:
					return ProcessCommunication<CMClientDataRequest>(receivedData, receivedLength, senderEndpoint, SignInformationRequestDelegate);

				case (int)CMMessageType.Sign_Request:
					return ProcessCommunication<CMSignRequest>(receivedData, receivedLength, senderEndpoint, SignRequestDelegate);

				case (int)CMMessageType.Sign_Removal_Request:
					return ProcessCommunication<CMClientDataRequest>(receivedData, receivedLength, senderEndpoint, SignRemovalRequestDelegate);

				case (int)CMMessageType.Sign_List_Info_Request:
					return ProcessCommunication<CMClientDataRequest>(receivedData, receivedLength, senderEndpoint, SignListInfoRequestDelegate);

				// Unknown ids go to InvalidMessageDelegate, if set, and return false; its
				// exceptions are not caught here.
				default:
					if ((InvalidMessageDelegate != null)) InvalidMessageDelegate(receivedData, receivedLength, senderEndpoint);
					return false;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns false only when the buffer is shorter than T's unmanaged size; otherwise it
		/// returns the delegate's result, or true when no delegate is set or an exception was
		/// caught.
		/// </summary>
		protected bool ProcessCommunication<T>(byte[] receivedData, int receivedLength, IPEndPoint senderEndpoint, ProcessMessageDelegate<T> func) where T : struct
		{
			int messageLength = Marshal.SizeOf(typeof(T));
			if (receivedLength < messageLength)
			{
				var warning = String.Format("Invalid packet length processing communication packet of type {0} in ServerMessageHandler. ", typeof(T).Name);
				if (Logger != null) Logger.Debug(warning);
				return false;
			}

			try
			{
				var info = new SignMonitorPacket<T>()
				{
					NetworkMessage = receivedData,
					SenderEndpoint = senderEndpoint,
					NetworkMessageLength = receivedLength,
					SignMessage = SignMonitorMessagePackets.DeserializeMsgHdr<T>(receivedData, messageLength),
				};

				// Trailing bytes are capped at 1472; e.g. a 1600-byte buffer with a 100-byte
				// struct copies 1472 of its 1500 trailing bytes into SignMessagePayload.
				if ((receivedLength > messageLength))
				{
					var payloadLen = Math.Min(1472, (receivedLength - messageLength));
					info.SignMessagePayload = new byte[payloadLen];
					Buffer.BlockCopy(receivedData, messageLength, info.SignMessagePayload, 0, payloadLen);
				}

				if (func != null) return func(info);
			}
			catch (Exception x)
			{
				// Exceptions from decoding and from the delegate alike are logged here, and the
				// method falls through to return true.
				var warning = String.Format("Exception processing communication packet of type {0} in ServerMessageHandler. \n", typeof(T).Name);
				if ((Logger != null)) Logger.Error(warning, x);
			}

			return true;
		}

		/// <summary>
		/// Clears the heartbeat, session and activity callback fields; the finalizer calls it too.
		/// </summary>
		public void UnhookAllDelegates()
		{
			AliveStatusDelegate = null;
			SessionRequestDelegate = null;
			ActivityRequestDelegate = null;
		}

		#region Delegates

		public delegate bool ProcessMessageDelegate<T>(SignMonitorPacket<T> info);
		public delegate void ProcessInvalidSignMonitorMessage(byte[] receivedData, int receivedLength, IPEndPoint senderEndpoint);

		#endregion Delegates

		public ProcessMessageDelegate<CMClientDataRequest> ActivityRequestDelegate;
		public ProcessMessageDelegate<CMHeartbeat> AliveStatusDelegate;
		public ProcessMessageDelegate<CMSessionRequest> SessionRequestDelegate;
		public ProcessMessageDelegate<CMClientDataRequest> SignInformationRequestDelegate;
		public ProcessMessageDelegate<CMSignRequest> SignRequestDelegate;
		public ProcessMessageDelegate<CMClientDataRequest> SignRemovalRequestDelegate;
		public ProcessMessageDelegate<CMClientDataRequest> SignListInfoRequestDelegate;

		public ProcessInvalidSignMonitorMessage InvalidMessageDelegate;

		~CMServerMessageHandler()
		{
			// unhook delegates in case of deferred gc
			UnhookAllDelegates();
		}
	}


	public class PacketSequenceFragment
	{
		public uint PacketIndex;
		public uint StartIndex;
		public uint FragmentLength;
	}
}
