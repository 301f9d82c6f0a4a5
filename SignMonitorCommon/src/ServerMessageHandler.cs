/*
 * Decodes received byte buffers by their leading 4-byte message type and routes each one to a
 * delegate assigned by the caller. HandleIncomingMessage reads the type and picks the packet
 * struct for it. It then calls ProcessCommunication, which checks the length against that struct's
 * marshalled size, deserializes the header, copies up to 1000 trailing bytes as payload and calls
 * the delegate. Types not in the switch go to InvalidMessageDelegate. The delegates are public
 * fields set by the owner and cleared together by UnhookAllDelegates, which the finalizer also
 * calls.
 */
using System;
using System.Linq;
using SignMonitorCommon;
using System.Net;
using System.Runtime.InteropServices;


namespace SignMonitorCommon
{
    public class ServerMessageHandler : IServerMessageHandler
    {
        public static log4net.ILog Logger { get; set; }
        /// <summary>
        /// Width of the leading message type field; HandleIncomingMessage needs strictly more bytes
        /// than this before it reads anything.
        /// </summary>
        public readonly int BytesForInt = 4;

        /// <summary>
        /// A handler gets the decoded packet with its raw bytes, sender and payload; its bool
        /// becomes HandleIncomingMessage's result.
        /// </summary>
        public delegate bool ProcessMessageDelegate<T>(SignMonitorPacket<T> info);
        /// <summary>
        /// Gets the raw input of a message whose type matched no case.
        /// </summary>
        public delegate void ProcessInvalidSignMonitorMessage(byte[] receivedData, int receivedLength, IPEndPoint senderEndpoint);

        /// <summary>
        /// Each field serves one message type. Several share the SignPayloadResponse or
        /// SignResponse struct and are told apart only by which case picked them. A null field
        /// means the message is decoded and dropped, with true returned.
        /// </summary>
        public ProcessMessageDelegate<SignMonitorMessagePackets.Heartbeat> AliveStatusDelegate;
        public ProcessMessageDelegate<SignMonitorMessagePackets.HeartbeatWithRequest> AliveStatusRequestDelegate;
        public ProcessMessageDelegate<SignMonitorMessagePackets.NeedIdRequest> NeedIdRequestDelegate;
        public ProcessMessageDelegate<SignMonitorMessagePackets.SignPayloadResponse> SetIdResponseDelegate;
        public ProcessMessageDelegate<SignMonitorMessagePackets.SignPayloadResponse> StatusResponseDelegate;
        public ProcessMessageDelegate<SignMonitorMessagePackets.SignPayloadResponse> ConfigResponseDelegate;
        public ProcessMessageDelegate<SignMonitorMessagePackets.SignResponse> SetConfigResponseDelegate;
        public ProcessMessageDelegate<SignMonitorMessagePackets.SignPayloadResponse> AssemblyResponseDelegate;
        public ProcessMessageDelegate<SignMonitorMessagePackets.SignResponse> NudgeDeploymentResponseDelegate;
        public ProcessMessageDelegate<SignMonitorMessagePackets.SignResponse> NudgeScreenshotResponseDelegate;
        public ProcessMessageDelegate<SignMonitorMessagePackets.SignResponse> RebootResponseDelegate;
        public ProcessMessageDelegate<SignMonitorMessagePackets.SignResponse> RestartAppResponseDelegate;
        public ProcessMessageDelegate<SignMonitorMessagePackets.SignResponse> TerminateAppResponseDelegate;
        public ProcessMessageDelegate<SignMonitorMessagePackets.SignResponse> FlushContentCacheResponseDelegate;
        public ProcessMessageDelegate<SignMonitorMessagePackets.SignResponse> NudgeUploadLogsResponseDelegate;
        public ProcessMessageDelegate<SignMonitorMessagePackets.SignResponse> NudgeUploadStatusResponseDelegate;
        public ProcessMessageDelegate<SignMonitorMessagePackets.SignPayloadResponse> ProfileStatusResponseDelegate;
        public ProcessMessageDelegate<SignMonitorMessagePackets.SignResponse> SetProfileStatusResponseDelegate;
        public ProcessMessageDelegate<SignMonitorMessagePackets.SignResponse> GetKioskModeResponseDelegate;
        public ProcessMessageDelegate<SignMonitorMessagePackets.SignResponse> SetKioskModeResponseDelegate;
        public ProcessMessageDelegate<SignMonitorMessagePackets.SignPayloadResponse> GetPluginListResponseDelegate;
        public ProcessMessageDelegate<SignMonitorMessagePackets.SignResponse> SetPluginListResponseDelegate;
        public ProcessMessageDelegate<SignMonitorMessagePackets.SignPayloadResponse> GetPluginConfigResponseDelegate;
        public ProcessMessageDelegate<SignMonitorMessagePackets.SignResponse> SetPluginConfigResponseDelegate;

        /// <summary>
        /// Not called for input that is null or 4 bytes or shorter; those return false without
        /// notice.
        /// </summary>
        public ProcessInvalidSignMonitorMessage InvalidMessageDelegate;

        #region Overridable Members
        /// <summary>
        /// Returns false for null, too-short or unrecognised input, otherwise
        /// ProcessCommunication's result; being virtual, a subclass can replace this routing.
        /// </summary>
        public virtual bool HandleIncomingMessage(byte[] receivedData, int receivedLength, IPEndPoint senderEndpoint)
        {
            if (receivedData != null && receivedLength > BytesForInt)
            {
                // BitConverter reads the first four bytes in the machine's byte order; the bytes
                // 07 00 00 00 read as 7 on a little-endian machine.
                int MessageType = BitConverter.ToInt32(receivedData, 0);

                // Each case pairs a type with the struct to unmarshal and the delegate to call; a
                // new message needs a case here, a field above and a line in UnhookAllDelegates.
                switch (MessageType)
                {
                    case (int)eSignMonitorMessages.SignMonitor_Heartbeat:
                        return ProcessCommunication<SignMonitorMessagePackets.Heartbeat>(receivedData, receivedLength, senderEndpoint, AliveStatusDelegate);

                    case (int)eSignMonitorMessages.SignMonitor_HeartbeatResponse:
                        return ProcessCommunication<SignMonitorMessagePackets.HeartbeatWithRequest>(receivedData, receivedLength, senderEndpoint, AliveStatusRequestDelegate);
                    case (int)eSignMonitorMessages.SignMonitor_NeedIDResponse:
                        return ProcessCommunication<SignMonitorMessagePackets.NeedIdRequest>(receivedData, receivedLength, senderEndpoint, NeedIdRequestDelegate);
                    case (int)eSignMonitorMessages.SignMonitor_SetIDResponse:
                        return ProcessCommunication<SignMonitorMessagePackets.SignPayloadResponse>(receivedData, receivedLength, senderEndpoint, SetIdResponseDelegate);
                    case (int)eSignMonitorMessages.SignMonitor_StatusResponse:
                        return ProcessCommunication<SignMonitorMessagePackets.SignPayloadResponse>(receivedData, receivedLength, senderEndpoint, StatusResponseDelegate);
                    case (int)eSignMonitorMessages.SignMonitor_ConfigResponse:
                        return ProcessCommunication<SignMonitorMessagePackets.SignPayloadResponse>(receivedData, receivedLength, senderEndpoint, ConfigResponseDelegate);
                    case (int)eSignMonitorMessages.SignMonitor_SetConfigResponse:
                        return ProcessCommunication<SignMonitorMessagePackets.SignResponse>(receivedData, receivedLength, senderEndpoint, SetConfigResponseDelegate);
                    case (int)eSignMonitorMessages.SignMonitor_AssemblyResponse:
                        return ProcessCommunication<SignMonitorMessagePackets.SignPayloadResponse>(receivedData, receivedLength, senderEndpoint, AssemblyResponseDelegate);
                    case (int)eSignMonitorMessages.SignMonitor_NudgeDeploymentResponse:
                        return ProcessCommunication<SignMonitorMessagePackets.SignResponse>(receivedData, receivedLength, senderEndpoint, NudgeDeploymentResponseDelegate);
                    case (int)eSignMonitorMessages.SignMonitor_NudgeScreenshotResponse:
                        return ProcessCommunication<SignMonitorMessagePackets.SignResponse>(receivedData, receivedLength, senderEndpoint, NudgeScreenshotResponseDelegate);
                    case (int)eSignMonitorMessages.SignMonitor_RebootResponse:
                        return ProcessCommunication<SignMonitorMessagePackets.SignResponse>(receivedData, receivedLength, senderEndpoint, RebootResponseDelegate);
                    case (int)eSignMonitorMessages.SignMonitor_RestartAppResponse:
                        return ProcessCommunication<SignMonitorMessagePackets.SignResponse>(receivedData, receivedLength, senderEndpoint, RestartAppResponseDelegate);
                    case (int)eSignMonitorMessages.SignMonitor_TerminateAppResponse:
                        return ProcessCommunication<SignMonitorMessagePackets.SignResponse>(receivedData, receivedLength, senderEndpoint, TerminateAppResponseDelegate);
                    case (int)eSignMonitorMessages.SignMonitor_FlushContentCacheResponse:
                        return ProcessCommunication<SignMonitorMessagePackets.SignResponse>(receivedData, receivedLength, senderEndpoint, FlushContentCacheResponseDelegate);
                    case (int)eSignMonitorMessages.SignMonitor_NudgeUploadLogsResponse:
                        return ProcessCommunication<SignMonitorMessagePackets.SignResponse>(receivedData, receivedLength, senderEndpoint, NudgeUploadLogsResponseDelegate);
                    case (int)eSignMonitorMessages.SignMonitor_NudgeUploadStatusResponse:
                        return ProcessCommunication<SignMonitorMessagePackets.SignResponse>(receivedData, receivedLength, senderEndpoint, NudgeUploadStatusResponseDelegate);

                    case (int)eSignMonitorMessages.SignMonitor_ProfileStatusResponse:
                        return ProcessCommunication<SignMonitorMessagePackets.SignPayloadResponse>(receivedData, receivedLength, senderEndpoint, ProfileStatusResponseDelegate);
                    case (int)eSignMonitorMessages.SignMonitor_SetProfileStatusResponse:
                        return ProcessCommunication<SignMonitorMessagePackets.SignResponse>(receivedData, receivedLength, senderEndpoint, SetProfileStatusResponseDelegate);
                    case (int)eSignMonitorMessages.SignMonitor_GetKioskModeResponse:
                        return ProcessCommunication<SignMonitorMessagePackets.SignResponse>(receivedData, receivedLength, senderEndpoint, GetKioskModeResponseDelegate);
                    case (int)eSignMonitorMessages.SignMonitor_SetKioskModeResponse:
                        return ProcessCommunication<SignMonitorMessagePackets.SignResponse>(receivedData, receivedLength, senderEndpoint, SetKioskModeResponseDelegate);
                    case (int)eSignMonitorMessages.SignMonitor_GetPluginListResponse:
                        return ProcessCommunication<SignMonitorMessagePackets.SignPayloadResponse>(receivedData, receivedLength, senderEndpoint, GetPluginListResponseDelegate);
                    case (int)eSignMonitorMessages.SignMonitor_SetPluginListResponse:
                        return ProcessCommunication<SignMonitorMessagePackets.SignResponse>(receivedData, receivedLength, senderEndpoint, SetPluginListResponseDelegate);
                    case (int)eSignMonitorMessages.SignMonitor_GetPluginConfigResponse:
                        return ProcessCommunication<SignMonitorMessagePackets.SignPayloadResponse>(receivedData, receivedLength, senderEndpoint, GetPluginConfigResponseDelegate);
                    case (int)eSignMonitorMessages.SignMonitor_SetPluginConfigResponse:
                        return ProcessCommunication<SignMonitorMessagePackets.SignResponse>(receivedData, receivedLength, senderEndpoint, SetPluginConfigResponseDelegate);
                }


               
                // Reached only when no case matched, since every case returns.
                if (InvalidMessageDelegate != null)
                    InvalidMessageDelegate(receivedData, receivedLength, senderEndpoint);
            }

            return false;
        }

        /// <summary>
        /// Returns false when the input is shorter than T, the delegate's result when one is set,
        /// and true when the delegate is null or an exception was caught and logged.
        /// </summary>
        protected bool ProcessCommunication<T>(byte[] receivedData, int receivedLength, IPEndPoint senderEndpoint, ProcessMessageDelegate<T> func) where T : struct
        {
            // The unmanaged size of T, which is taken as the header's length on the wire; anything
            // past it is payload.
            int packetSize = Marshal.SizeOf(typeof(T));
            if (receivedLength < packetSize)
            {
                var message = String.Format("Invalid packet length processing communication packet of type {0} in ServerMessageHandler. ", typeof(T).Name);
                if (Logger != null)
                    Logger.Debug(message);
                return false;
            }
            try
            {
                var signMessage = new SignMonitorPacket<T>()
                {
                    NetworkMessage = receivedData,
                    SenderEndpoint = senderEndpoint,
                    NetworkMessageLength = receivedLength,
                    SignMessage = SignMonitorMessagePackets.DeserializeMsgHdr<T>(receivedData, packetSize)
                };
                // Payload is set only when bytes follow the header; input exactly the header's
                // size leaves SignMessagePayload as the packet type's default.
                if (receivedLength > packetSize)
                {
                    // Payload is capped at 1000 bytes: 1200 bytes received after a 40-byte header
                    // leaves 1160 trailing, of which only the first 1000 are copied and the rest
                    // dropped.
                    int payloadSize = Math.Min(1000, receivedLength - packetSize);
                    signMessage.SignMessagePayload = new byte[payloadSize];
                    Buffer.BlockCopy(receivedData, packetSize, signMessage.SignMessagePayload, 0, payloadSize);
                }
                // With no delegate assigned, control falls through to return true.
                if (func != null)
                    return func(signMessage);
            }
            catch (Exception e)
            {
                // Exceptions from deserializing or from the delegate itself are logged with the
                // type name and swallowed, after which the method returns true.
                var message = String.Format("Exception processing communication packet of type {0} in ServerMessageHandler. \n", typeof(T).Name);
                if (Logger != null)
                    Logger.Error(message, e);
            }
            return true;
        }
        #endregion Overridable Members

        /// <summary>
        /// Sets every delegate field, InvalidMessageDelegate included, to null; later messages are
        /// still decoded but reach no handler.
        /// </summary>
        public void UnhookAllDelegates()
        {
            AliveStatusDelegate = null;
            AliveStatusRequestDelegate = null;
            NeedIdRequestDelegate = null;
            SetIdResponseDelegate = null;
            StatusResponseDelegate = null;
            ConfigResponseDelegate = null;
            AssemblyResponseDelegate = null;
            NudgeDeploymentResponseDelegate = null;
            NudgeScreenshotResponseDelegate = null;
            RebootResponseDelegate = null;
            RestartAppResponseDelegate = null;
            FlushContentCacheResponseDelegate = null;
            NudgeUploadLogsResponseDelegate = null;
            NudgeUploadStatusResponseDelegate = null;
            SetConfigResponseDelegate = null;
            TerminateAppResponseDelegate = null;
            InvalidMessageDelegate = null;
            ProfileStatusResponseDelegate = null;
            SetProfileStatusResponseDelegate = null;
            GetKioskModeResponseDelegate = null;
            SetKioskModeResponseDelegate = null;
            GetPluginListResponseDelegate = null;
            SetPluginListResponseDelegate = null;
            GetPluginConfigResponseDelegate = null;
            SetPluginConfigResponseDelegate = null;
        }

        /// <summary>
        /// Runs on collection and only clears the delegate fields through UnhookAllDelegates.
        /// </summary>
        ~ServerMessageHandler()
        {
            UnhookAllDelegates();
        }


    }
}
