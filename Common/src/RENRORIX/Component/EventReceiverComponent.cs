using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Lidgren.Network;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using System.Net;
using System.Threading;

namespace RENRORIX.Component
{
    /// <summary>
    /// Represents an object that raises an event when events
    /// get sent from an event sender with the matching eventname
    /// and correct IP address.
    /// </summary>
    public class EventReceiverComponent : IOEventComponent
    {
        /// <summary>
        /// A delegate for an asyncronous message receive event
        /// </summary>
        /// <param name="message">The message received from a remote endpoint</param>
        public delegate void MessageReceivedEventDelegate(String message);

        /// <summary>
        /// Represents the delegate used for the Raw Packet UDP callback 
        /// </summary>
        /// <param name="message">The message that was received from the remote endpoint</param>
        public delegate void MessageReceivedRawPacketDelegate(Byte[] message);

        /// <summary>
        /// Null when the server failed to start; Dispose and the callback registration check for
        /// this.
        /// </summary>
        private NetServer _NetServer;

        private List<IPAddress> _ReslovedSourceIPAddresses = new List<IPAddress>();

        /// <summary>
        /// The value must not be null. It is split on semicolons, commas and spaces with empty
        /// parts dropped, so "a;b, c" gives three names. Names that fail to resolve are logged and
        /// skipped.
        /// </summary>
        public String SourceIpAddresses
        {
            get
            {
                return _SourceIpAddress;
            }
            set
            {
                if(_SourceIpAddress != value)
                {
                    StatusCode = (int)StatusCodes.CHANGEDSETTINGS;
                }
                _SourceIpAddress = value;
                String[] delimiters = { ";", ",", " "};
                String[] splitstring = value.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                _ReslovedSourceIPAddresses.Clear();
                foreach (String ipa in splitstring)
                {
                    IPAddress resolved = NetUtility.Resolve(ipa);
                    if (resolved == null)
                    {
                        _Log.Error("Could not resolve source address: " + ipa);
                        continue;
                    }
                    _ReslovedSourceIPAddresses.Add(resolved);
                }

                // Endpoints use the port held now. The set is built in full before it replaces the
                // old one, so a concurrent reader never sees it half filled. If no name resolves,
                // the set is empty, and an empty set accepts every sender.
                ConcurrentBag<IPEndPoint> endpoints = new ConcurrentBag<IPEndPoint>();
                foreach (IPAddress ipa in _ReslovedSourceIPAddresses)
                {
                    endpoints.Add(new IPEndPoint(ipa, _Port));
                }
                _SourceEndpoints = endpoints;
            }
        }

        public MessageReceivedEventDelegate OnMessageReceived;
        public MessageReceivedRawPacketDelegate OnRawPacketReceived;

        private int _Port;

        private String _SourceIpAddress = String.Empty;
        private ConcurrentBag<IPEndPoint> _SourceEndpoints = new ConcurrentBag<IPEndPoint>();

        private SendOrPostCallback _Callback;

        private bool _UseEncryption;
        private INetEncryption _EncryptionAlgorithm;

        /// <summary>
        /// Creates a network event receiver
        /// </summary>
        /// <param name="parentScreen">no default. Must have a valid, non-null value.</param>
        /// <param name="contentManager">no default. Must have a valid, non-null value.</param>
        /// <param name="port">no default.</param>
        /// <param name="networkInterface">no default.</param>
        /// <param name="timeout">no default.</param>
        /// <param name="multicastIPAddress">no default.</param>
        /// <param name="useEncryption">no default.</param>
        /// <param name="encryptionAlgorithm">no default.</param>
        /// <param name="messageType">no default.</param>
        public EventReceiverComponent(IGameScreen parentScreen, IMCPContentMgr contentManager, int port, IPAddress networkInterface,
            float timeout, IPAddress multicastIPAddress, bool useEncryption, INetEncryption encryptionAlgorithm, NetIncomingMessageType messageType)
                : base(parentScreen, contentManager)
        {
            _UseEncryption = useEncryption;
            _EncryptionAlgorithm = encryptionAlgorithm;
            // Kept in a field so Dispose unregisters the same delegate instance that was
            // registered.
            _Callback = new SendOrPostCallback(peerMessage => MessageReceivedMethod(peerMessage));
            _Port = port;

            // Create new config
            NetPeerConfiguration config = new NetPeerConfiguration("EventReceiver");
            config.SetMessageTypeEnabled(messageType, true);

            IPAddress anyIpAddress = new IPAddress(0);
            if (networkInterface.ToString() != anyIpAddress.ToString())
            {
                config.LocalAddress = networkInterface;
            }
            config.Port = port;
            config.MulticastAddress = multicastIPAddress;
            // Set config
            if (timeout > 0.0f)
            {
                config.ConnectionTimeout = timeout;
            }            

            // Create new client, with previously created configuration
            _NetServer = new NetServer(config);
            // There is no fallback start here. After a failure the component stays in ERROR and
            // receives nothing.
            try
            {
                // Start it
                _NetServer.Start();
                StatusCode = (int)StatusCodes.WORKING;
            }
            catch(Exception ex)
            {
                _Log.Error(String.Format("Network Client could not start. Probably bad configuration. NetworkInterface: {0}", networkInterface.ToString()), ex);
                _NetServer.Shutdown("Failed to start, shutting down. try default configuration");
                _NetServer = null;
                // These values differ from EventSenderComponent.StatusCodes, where ERROR is 0, so
                // a raw StatusCode must be read with the owning class's enum.
                StatusCode = (int)StatusCodes.ERROR;
            }

            if (_NetServer != null)
            {
                _NetServer.RegisterReceivedCallback(_Callback);
            }
		}

        /// <summary>
        /// Method that handles received event messages
        /// </summary>
        /// <param name="eventMessage">The event message received</param>
        public void MessageReceivedMethod(Object eventMessage)
        {
            NetPeer cli = eventMessage as NetPeer;

            var messages = new List<NetIncomingMessage>();
            cli.ReadMessages(messages);
            foreach(NetIncomingMessage msg in messages)
            {
                switch (msg.MessageType)
                {
                    case NetIncomingMessageType.DiscoveryRequest:
                        // Discovery is answered without the sender check.
                        _NetServer.SendDiscoveryResponse(null, msg.SenderEndPoint);
                        break;
                    case NetIncomingMessageType.Data:
                        {
                            // Senders not on the list are dropped without a log entry.
                            if (!ValidateSender(msg.SenderEndPoint))
                            {
                                break;
                            }
                            string resulthold = String.Empty;
                            try
                            {
                                if (_UseEncryption)
                                {
                                    // When decryption fails, the handler still runs, with an empty
                                    // string.
                                    if (msg.Decrypt(_EncryptionAlgorithm))
                                    {
                                        resulthold = msg.ReadString();
                                    }
                                }
                                else
                                {
                                    resulthold = msg.ReadString();
                                }
                                String resultToUse = resulthold;
                                // Copied to a local so an unsubscribe between the null check and
                                // the call cannot null it.
                                MessageReceivedEventDelegate messageEvent = OnMessageReceived;
                                if (messageEvent != null)
                                {
                                    messageEvent(resultToUse);
                                }
                            }
                            catch(Exception ex)
                            {
                                _Log.Error("Received Message Exception.\nMessage: " + resulthold + "\nUse Encryption: " + _UseEncryption + "\nEncryption Algorithm: " + _EncryptionAlgorithm, ex);
                            }
                            
                            break;
                        }
                    
                    case NetIncomingMessageType.Error:
                        // The payload byte is read and ignored.
                        msg.ReadByte();
                        break;
                    case NetIncomingMessageType.VerboseDebugMessage:
                    case NetIncomingMessageType.DebugMessage:
                    case NetIncomingMessageType.WarningMessage:
                    case NetIncomingMessageType.ErrorMessage:
                            Console.WriteLine(msg.ReadString());
                        break;
                    case NetIncomingMessageType.Receipt:
                        break;
                    // The whole payload is passed on as raw bytes, without decryption or string
                    // decoding, and only to OnRawPacketReceived.
                    case NetIncomingMessageType.UnconnectedData:
                        //data will be handled here
                        if (ValidateSender(msg.SenderEndPoint))
                        {
                            Byte[] result;
                            msg.ReadBytes(msg.LengthBytes, out result);
                            if (result != null)
                            {
                                if(OnRawPacketReceived != null)
                                {
                                    OnRawPacketReceived(result);
                                }
                            }
                            else
                            {
                                _Log.Info("Received Message switch - RawPacket. Message is null");
                            }
                        }
                        break;
                    default:
                        _Log.Error("NetIncomingMessageType unhandled type: " + msg.MessageType);
                        break;
                }
            }
        }

        /// <summary>
        /// Called when the object is unloaded/disposing
        /// </summary>
        public override void Dispose()
        {
            if (_NetServer != null)
            {
                _NetServer.UnregisterReceivedCallback(_Callback);
                _NetServer.Shutdown("Event Receiver Exit");
            }
            base.Dispose();
        }

        public override void SignalTicketOfItemReset()
        {
        }

        /// <summary>
        /// Returns true if the endpoint is in our list of partners 
        /// or if the list is empty (meaning, any source works)
        /// </summary>
        /// <param name="sender"></param>
        /// <returns></returns>
        private bool ValidateSender(IPEndPoint sender)
        {
            // Matches on address only; the port is ignored.
            bool result = false;
            if(_SourceEndpoints.Count <= 0)
            {
                result = true;
            }
            else
            {
                foreach(IPEndPoint ep in _SourceEndpoints)
                {
                    if(ep.Address.Equals(sender.Address))
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Status Codes indicating what routine is currently being carried out
        /// </summary>
        public enum StatusCodes
        {
            /// <summary>
            /// Initalized, but not yet started
            /// </summary>
            NULL = -1,
            /// <summary>
            /// Updateable parameter has been changed (needs to restart client) 
            /// </summary>
            CHANGEDSETTINGS = 0,
            /// <summary>
            /// Exit, something went wrong
            /// </summary>
            ERROR = 1,
            /// <summary>
            /// Device is working correctly
            /// </summary>
            WORKING = 2,
        }
    }
}
