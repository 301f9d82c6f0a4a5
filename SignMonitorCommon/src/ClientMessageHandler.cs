/*
 * Dispatches received buffers to callbacks by the four-byte message id at their start, covering
 * status, configuration, plugin, kiosk and restart requests plus heartbeat responses.
 * HandleIncomingMessage picks the struct type for each id, and ProcessCommunication maps the
 * buffer onto it, copies up to 1000 trailing bytes as a payload and invokes the delegate field
 * assigned for that id. The handler also keeps per-instance state: a machine id set by a default
 * Set_ID callback wired in the constructor, a 16-byte hardware id, and two lock-protected counters
 * that hand out increasing sequence and transaction numbers.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using log4net;
using SignMonitorCommon;
using static SignMonitorCommon.SignMonitorMessagePackets;
using static SignMonitorCommon.SignMonitorHelpers;

namespace SignMonitorCommon
{
	public class ClientMessageHandler
	{
		public static ILog Logger { get; set; }

		/// <summary>
		/// Stays -1 until a Set_ID_Request is decoded and handled by ProcessSetIdRequest.
		/// </summary>
		protected int _AssignedMachineId = -1;

		/// <summary>
		/// Also nulls SetIdRequestDelegate, removing the default ProcessSetIdRequest hook, so
		/// AssignedMachineId stops updating until a handler is attached again.
		/// </summary>
		public void UnhookAllDelegates()
		{
			StatusRequestDelegate = null;
			ConfigRequestDelegate = null;
			AssemblyRequestDelegate = null;
			SetConfigRequestDelegate = null;
			SetIdRequestDelegate = null;
			NudgeDeploymentRequestDelegate = null;
			NudgeScreenshotRequestDelegate = null;
			RebootRequestDelegate = null;
			RestartAppRequestDelegate = null;
			HeartbeatResponseDelegate = null;
			TerminateAppRequestDelegate = null;
			FlushContentCacheRequestDelegate = null;
			NudgeUploadLogsRequestDelegate = null;
			NudgeUploadStatusRequestDelegate = null;
			ProfileStatusRequestDelegate = null;
			SetProfileStatusRequestDelegate = null;
			GetKioskModeRequestDelegate = null;
			SetKioskModeRequestDelegate = null;
			GetPluginListRequestDelegate = null;
			SetPluginListRequestDelegate = null;
			GetPluginConfigRequestDelegate = null;
			SetPluginConfigRequestDelegate = null;
			InvalidMessageDelegate = null;
		}

		public int AssignedMachineId
		{
			get { return _AssignedMachineId; }
		}

		private readonly object _MsgSeqLock = new object();
		private uint _MsgSequence;
		/// <summary>
		/// Each read increments and then returns under a lock, so the first read gives 1 and
		/// concurrent readers get distinct values; merely reading the property consumes a number.
		/// In the default unchecked context the count wraps to 0 after uint.MaxValue.
		/// </summary>
		public uint SequenceNumber
		{
			get
			{
				lock (_MsgSeqLock)
				{
					return ++_MsgSequence;
				}
			}
		}
		private readonly object _TransactionLock = new object();
		public readonly int BytesForInt = 4;
		private uint _Transaction;
		/// <summary>
		/// Same scheme as SequenceNumber but with its own lock and counter, so the two sequences
		/// advance independently.
		/// </summary>
		public uint Transaction
		{
			get
			{
				lock (_TransactionLock)
				{
					return ++_Transaction;
				}
			}
		}

		/// <summary>
		/// Always exactly 16 bytes; the setter copies into this array instead of replacing it.
		/// </summary>
		protected byte[] _HardwareMachineId = new byte[16];
		public byte[] HardwareMachineId
		{
			// Returns the stored array itself, so a caller writing into it changes the held id.
			get { return _HardwareMachineId; }
			set
			{
				// A null value is ignored. Longer input is truncated to 16 bytes and shorter input
				// is padded with spaces: a 10-byte value fills bytes 0 to 9 and bytes 10 to 15
				// become 0x20.
				if (value != null)
				{
					int copyLength = Math.Min(value.Length, _HardwareMachineId.Length);
					Buffer.BlockCopy(value, 0, _HardwareMachineId, 0, copyLength);

					for (int i = copyLength; i < _HardwareMachineId.Length; i++)
					{
						_HardwareMachineId[i] = (byte)' ';
					}
				}
			}
		}

		public ClientMessageHandler()
		{
			// Wired with +=, so a caller who also uses += gets both handlers run, and the
			// multicast call returns the result of the last one added; assigning with = replaces
			// the default and AssignedMachineId no longer follows Set_ID requests.
			SetIdRequestDelegate += ProcessSetIdRequest;
		}

		public virtual bool HandleIncomingMessage(byte[] receivedData, int receivedLength, IPEndPoint senderEndpoint)
		{
			// Buffers that are null, or four bytes or shorter, return false without reaching
			// InvalidMessageDelegate.
			if ((receivedData != null) && (receivedLength > BytesForInt))
			{
				int messageId = BitConverter.ToInt32(receivedData, 0);

				switch (messageId)
				{
				// By default only this id has a handler; the other ids decode and return true
				// while their delegate is unset.
				case (int)SignMessageType.Set_ID_Request:
					return ProcessCommunication<SignRequest>(receivedData, receivedLength, senderEndpoint, SetIdRequestDelegate);

				case (int)SignMessageType.Sign_Heartbeat_Response:
					return ProcessCommunication<HeartbeatResponse>(receivedData, receivedLength, senderEndpoint, HeartbeatResponseDelegate);

				case (int)SignMessageType.Get_Status_Request:
					return ProcessCommunication<SignRequest>(receivedData, receivedLength, senderEndpoint, StatusRequestDelegate);

				case (int)SignMessageType.Get_Config_Request:
					return ProcessCommunication<SignRequest>(receivedData, receivedLength, senderEndpoint, ConfigRequestDelegate);

				case (int)SignMessageType.Set_Config_Request:
					return ProcessCommunication<SignPayloadRequest>(receivedData, receivedLength, senderEndpoint, SetConfigRequestDelegate);

				case (int)SignMessageType.Get_Drivers_Request:
					return ProcessCommunication<SignRequest>(receivedData, receivedLength, senderEndpoint, AssemblyRequestDelegate);

				case (int)SignMessageType.Nudge_Deployment_Request:
					return ProcessCommunication<SignRequest>(receivedData, receivedLength, senderEndpoint, NudgeDeploymentRequestDelegate);
					
				case (int)SignMessageType.Nudge_Screenshot_Request:
					return ProcessCommunication<SignRequest>(receivedData, receivedLength, senderEndpoint, NudgeScreenshotRequestDelegate);
					
				case (int)SignMessageType.Reboot_Sign_Request:
					return ProcessCommunication<SignRequest>(receivedData, receivedLength, senderEndpoint, RebootRequestDelegate);
					
				case (int)SignMessageType.Restart_App_Request:
					return ProcessCommunication<SignRequest>(receivedData, receivedLength, senderEndpoint, RestartAppRequestDelegate);
					
				case (int)SignMessageType.Terminate_App_Request:
					return ProcessCommunication<SignRequest>(receivedData, receivedLength, senderEndpoint, TerminateAppRequestDelegate);
					
				case (int)SignMessageType.Flush_Content_Cache_Request:
					return ProcessCommunication<SignRequest>(receivedData, receivedLength, senderEndpoint, FlushContentCacheRequestDelegate);
					
				case (int)SignMessageType.Nudge_Upload_Logs_Request:
					return ProcessCommunication<SignRequest>(receivedData, receivedLength, senderEndpoint, NudgeUploadLogsRequestDelegate);

				case (int)SignMessageType.Nudge_Upload_Status_Request:
					return ProcessCommunication<SignRequest>(receivedData, receivedLength, senderEndpoint, NudgeUploadStatusRequestDelegate);

				case (int)SignMessageType.Profile_Update_Request:
					return ProcessCommunication<SignRequest>(receivedData, receivedLength, senderEndpoint, ProfileStatusRequestDelegate);

				case (int)SignMessageType.Set_Profile_Update_Request:
					return ProcessCommunication<SignPayloadRequest>(receivedData, receivedLength, senderEndpoint, SetProfileStatusRequestDelegate);

				case (int)SignMessageType.Get_Kiosk_Mode_Request:
					return ProcessCommunication<SignRequest>(receivedData, receivedLength, senderEndpoint, GetKioskModeRequestDelegate);

				case (int)SignMessageType.Set_Kiosk_Mode_Request:
					return ProcessCommunication<SignPayloadRequest>(receivedData, receivedLength, senderEndpoint, SetKioskModeRequestDelegate);

				case (int)SignMessageType.Get_Plugin_List_Request:
					return ProcessCommunication<SignRequest>(receivedData, receivedLength, senderEndpoint, GetPluginListRequestDelegate);

				case (int)SignMessageType.Set_Plugin_List_Request:
					return ProcessCommunication<SignPayloadRequest>(receivedData, receivedLength, senderEndpoint, SetPluginListRequestDelegate);

				case (int)SignMessageType.Get_Plugin_Config_Request:
					return ProcessCommunication<SignPayloadRequest>(receivedData, receivedLength, senderEndpoint, GetPluginConfigRequestDelegate);

				case (int)SignMessageType.Set_Plugin_Config_Request:
					return ProcessCommunication<SignPayloadRequest>(receivedData, receivedLength, senderEndpoint, SetPluginConfigRequestDelegate);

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
				var warning = String.Format("Invalid packet length processing communication packet of type {0} in ClientMessageHandler. ", typeof(T).Name);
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

				// The payload cap here is 1000 bytes, below the 1472 used by the CM handlers: a
				// 1200-byte buffer with a 48-byte struct leaves 1152 trailing bytes, of which the
				// first 1000 are copied.
				if ((receivedLength > messageLength))
				{
					var payloadLen = Math.Min(1000, (receivedLength - messageLength));
					info.SignMessagePayload = new byte[payloadLen];
					Buffer.BlockCopy(receivedData, messageLength, info.SignMessagePayload, 0, payloadLen);
				}

				if (func != null) return func(info);
			}
			catch (Exception x)
			{
				// Exceptions from decoding or from the delegate are logged, not reported to
				// InvalidMessageDelegate, and the method still returns true.
				var warning = String.Format("Exception processing communication packet of type {0} in ClientMessageHandler. \n", typeof(T).Name);
				if ((Logger != null)) Logger.Error(warning, x);
			}
			return true;
		}

        #region Delegates

	    public delegate bool ProcessMessageDelegate<T>(SignMonitorPacket<T> info);
		public delegate void ProcessInvalidSignMonitorMessage(byte[] receivedData, int receivedLength, IPEndPoint senderEndpoint);

		#endregion Delegates

		public ProcessMessageDelegate<SignRequest> SetIdRequestDelegate;
		public ProcessMessageDelegate<HeartbeatResponse> HeartbeatResponseDelegate;
		public ProcessMessageDelegate<SignRequest> StatusRequestDelegate;
		public ProcessMessageDelegate<SignRequest> ConfigRequestDelegate;
		public ProcessMessageDelegate<SignPayloadRequest> SetConfigRequestDelegate;
		public ProcessMessageDelegate<SignRequest> AssemblyRequestDelegate;
		public ProcessMessageDelegate<SignRequest> NudgeDeploymentRequestDelegate;
		public ProcessMessageDelegate<SignRequest> NudgeScreenshotRequestDelegate;
		public ProcessMessageDelegate<SignRequest> RebootRequestDelegate;
		public ProcessMessageDelegate<SignRequest> RestartAppRequestDelegate;
		public ProcessMessageDelegate<SignRequest> TerminateAppRequestDelegate;
		public ProcessMessageDelegate<SignRequest> FlushContentCacheRequestDelegate;
		public ProcessMessageDelegate<SignRequest> NudgeUploadLogsRequestDelegate;
		public ProcessMessageDelegate<SignRequest> NudgeUploadStatusRequestDelegate;
		public ProcessMessageDelegate<SignRequest> ProfileStatusRequestDelegate;
		public ProcessMessageDelegate<SignPayloadRequest> SetProfileStatusRequestDelegate;
		public ProcessMessageDelegate<SignRequest> GetKioskModeRequestDelegate;
		public ProcessMessageDelegate<SignPayloadRequest> SetKioskModeRequestDelegate;
		public ProcessMessageDelegate<SignRequest> GetPluginListRequestDelegate;
		public ProcessMessageDelegate<SignPayloadRequest> SetPluginListRequestDelegate;
		public ProcessMessageDelegate<SignPayloadRequest> GetPluginConfigRequestDelegate;
		public ProcessMessageDelegate<SignPayloadRequest> SetPluginConfigRequestDelegate;

		public ProcessInvalidSignMonitorMessage InvalidMessageDelegate;

		#region Default packet processors

		/// <summary>
		/// Copies the decoded request's AssignedMachineId into this handler and always returns
		/// true.
		/// </summary>
		public bool ProcessSetIdRequest(SignMonitorPacket<SignRequest> info)
		{
			_AssignedMachineId = info.SignMessage.AssignedMachineId;
			return true;
		}

		#endregion
	}
}
