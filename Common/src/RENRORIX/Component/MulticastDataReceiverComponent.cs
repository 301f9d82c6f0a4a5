/*
 * Listens on a UDP port through a Lidgren NetServer that is given a multicast address, and turns
 * incoming unconnected string messages and raw packets into events and a data-store payload. The
 * constructor builds and starts the server and registers a single callback. Each time that
 * callback runs, it drains every waiting message and drops senders whose address is not in the
 * list set through SourceIpAddresses. For string messages it optionally decrypts, then writes the
 * text to the item created by SetDataSource and raises OnMessageReceived. StatusCode records
 * whether settings changed, start-up failed or the server is running, and Dispose unregisters the
 * callback before shutting the server down.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using Microsoft.Xna.Framework;
using Lidgren.Network;
using RENRORIX.Contracts;
using System.Net;
using System.ComponentModel;

namespace RENRORIX.Component
{
    /// <summary>
    /// A RENRORIX Component that can receive multicast events from an IMCPNetworkEventSourceComponent.
    /// </summary>
    public class MulticastDataReceiverComponent : IOEventComponent
    {
        /// <summary>
        /// StatusCode is an int, so these values are cast when assigned or compared; NULL is -1 and
        /// CHANGEDSETTINGS is 0.
        /// </summary>
        public enum StatusCodes
        {
            NULL = -1,
            CHANGEDSETTINGS = 0,
            ERROR = 1,
            WORKING = 2
        }

        /// <summary>
        /// Handlers receive the text of an UnconnectedData message, or an empty string when
        /// decryption returned false.
        /// </summary>
        public delegate void MessageReceivedEventDelegate(string message);
        /// <summary>
        /// Handlers receive every byte of a ReceivedRawPacket message from an accepted sender.
        /// </summary>
        public delegate void MessageReceivedRawPacketDelegate(byte[] message);

        #region Members
        /// <summary>
        /// Null after a failed Start, which is why callback registration and Dispose check it
        /// first.
        /// </summary>
        private NetServer _NetServer;

        /// <summary>
        /// Holds only the entries that NetUtility.Resolve turned into an address; text it could not
        /// resolve is dropped without logging.
        /// </summary>
        private List<IPAddress> _ReslovedSourceIPAddresses = new List<IPAddress>();
        private string _SourceIpAddress = string.Empty;
        /// <summary>
        /// Setting this replaces the resolved endpoints, so only the new entries are accepted.
        /// </summary>
        [Browsable(false)]
        public string SourceIpAddresses
        {
            get { return _SourceIpAddress; }
            set
            {
                // Settings are flagged as changed only when the text differs. The endpoints are
                // still rebuilt even when the value is the same.
                if (_SourceIpAddress != value)
                {
                    StatusCode = (int)StatusCodes.CHANGEDSETTINGS;
                }

                _SourceIpAddress = value;
                char[] split = { ';', ',', ' ' };
                // Semicolons, commas and spaces all separate entries, and empty pieces are
                // removed, so "a; b,,c" yields three names.
                String[] strs = value.Split(split, System.StringSplitOptions.RemoveEmptyEntries);
                _ReslovedSourceIPAddresses.Clear();
                foreach (string ip in strs)
                {
                    // An entry may be a literal address or a host name. A null result is skipped,
                    // so if nothing resolves the set ends up empty and ValidateSender then accepts
                    // every sender.
                    IPAddress resolved = NetUtility.Resolve(ip);
                    if (resolved != null)
                    {
                        _ReslovedSourceIPAddresses.Add(resolved);
                    }
                }

                // A new bag is filled and then assigned in one step, so ValidateSender enumerates
                // either the old set or the complete new one, never one still being filled.
                ConcurrentBag<IPEndPoint> endpoints = new ConcurrentBag<IPEndPoint>();
                foreach (IPAddress item in _ReslovedSourceIPAddresses)
                {
                    // Only the address is checked, since a sender sends from its own port.
                    endpoints.Add(new IPEndPoint(item, _Port));
                }
                _SourceEndpoints = endpoints;
            }
        }
        /// <summary>
        /// The port the server listens on; it is also stamped on each source endpoint, where it is
        /// never compared.
        /// </summary>
        private int _Port;
        /// <summary>
        /// An empty bag means senders are not filtered at all.
        /// </summary>
        private ConcurrentBag<IPEndPoint> _SourceEndpoints = new ConcurrentBag<IPEndPoint>();
        /// <summary>
        /// These are public delegate fields, so assigning one replaces any earlier handler; each is
        /// checked for null before it is invoked.
        /// </summary>
        public MessageReceivedEventDelegate OnMessageReceived;
        public MessageReceivedRawPacketDelegate OnRawPacketReceived;
       
       
        /// <summary>
        /// Looked up with as in the constructor, so it is null when no IDataStore service exists;
        /// SetDataSource then skips registration.
        /// </summary>
        IDataStore _DataStore;
        /// <summary>
        /// Null until SetDataSource runs; while it is null, received text only goes to
        /// OnMessageReceived.
        /// </summary>
        IDSItem _DsItem;
        /// <summary>
        /// Kept as one instance so Dispose can unregister exactly the delegate the constructor
        /// registered.
        /// </summary>
        SendOrPostCallback _Callback;

        /// <summary>
        /// When true, each UnconnectedData message must decrypt with _EncryptionAlgorithm before
        /// its string is read.
        /// </summary>
        private bool _UseEncryption;
        private INetEncryption _EncryptionAlgorithm;
       
        #endregion
        /// <summary>
        /// Constructor. Specify a port that the Network Event Source Component is also sending on.
        /// </summary>
        public MulticastDataReceiverComponent(IGameScreen parentScreen, IMCPContentMgr contentManager, int port, IPAddress networkInterface, float timeout, IPAddress multicastIPAddress, bool useEncryption, INetEncryption encryptionAlgorithm, NetIncomingMessageType messageType)
            : base(parentScreen, contentManager)
        {
            
            _DataStore = _Engine.RENRORIXLocalServiceProvider.GetService(typeof(IDataStore)) as IDataStore;

            _UseEncryption = useEncryption;
            _EncryptionAlgorithm = encryptionAlgorithm;

            // Adapts MessageReceivedMethod to the SendOrPostCallback form that
            // RegisterReceivedCallback takes; the peer supplies itself as the state object.
            _Callback = (peerMessage) =>
            {
                MessageReceivedMethod(peerMessage);
            };
            _Port = port;
            NetPeerConfiguration config = new NetPeerConfiguration("EventReceiver");

            // Only this one type is switched on here; the receive switch still handles other types
            // that arrive.
            config.SetMessageTypeEnabled(messageType, true);

            //Determine if the passed in IP Address is the Default IPAddress. If so, we don't want to set the local end point network address.
            IPAddress defaultIpAddress = new IPAddress(0);
            if (networkInterface.ToString() != defaultIpAddress.ToString())
            {
                config.LocalAddress = networkInterface;
            }
            config.Port = port;
            config.MulticastAddress = multicastIPAddress;
            // A zero or negative timeout keeps the library's default connection timeout.
            if (timeout > 0)
            {
                config.ConnectionTimeout = timeout;
            }

            _NetServer = new NetServer(config);

            // If Start throws, the server is shut down, the reference is dropped and ERROR is set;
            // the constructor still returns normally.
            try
            {
                _NetServer.Start();
            }
            catch (Exception ex)
            {
                _Log.Error(string.Format("Network Client could not start. Probably bad configuration. NetworkInterface: {0}", networkInterface.ToString()), ex);
                _NetServer.Shutdown("Failed to start, shutting down. try default configuration");
                _NetServer = null;

                StatusCode = (int)StatusCodes.ERROR;
            }

            if (_NetServer != null)
            {
                _NetServer.RegisterReceivedCallback(_Callback);
            }

            // An ERROR set by the catch block is kept; any other value becomes WORKING.
            if (StatusCode != (int)StatusCodes.ERROR)
            {
                StatusCode = (int)StatusCodes.WORKING;
            }

        }

        #region Methods
        /// <summary>
        /// Called by the network peer when received messages are waiting to be read
        /// </summary>
        public void MessageReceivedMethod(object eventMessage)
        {
            // The peer arrives as the callback state, so this cast yields the server whose queue
            // is drained.
            NetPeer netPeer = eventMessage as NetPeer;
            List<NetIncomingMessage> messageList = new List<NetIncomingMessage>();
            // ReadMessages moves every waiting message into the list in one call, so a single
            // callback handles a whole burst.
            netPeer.ReadMessages(messageList);

            foreach (NetIncomingMessage message in messageList)
            {
                switch (message.MessageType)
                {
                    case NetIncomingMessageType.UnconnectedData:
                            // Messages from addresses outside the configured source list are
                            // dropped without logging.
                            if (ValidateSender(message.SenderEndPoint))
                            {
                                string messageToAddToData = "";
                                try
                                {
                                    // If Decrypt returns false the string is never read, so an
                                    // empty payload is stored and raised below.
                                    if (_UseEncryption == true)
                                    {
                                        if (message.Decrypt(_EncryptionAlgorithm))
                                        {
                                            messageToAddToData = message.ReadString();
                                        }
                                    }
                                    else
                                    {
                                        messageToAddToData = message.ReadString();
                                    }

	                                // The data item is updated before handlers run, so a handler
	                                // reading the store sees this message.
	                                if (_DsItem != null)
	                                {
		                                _DsItem.Payload = messageToAddToData;
	                                }

	                                if (OnMessageReceived != null)
	                                {
		                                OnMessageReceived(messageToAddToData);
	                                }
                                }

                                catch (Exception ex)
                                {
                                    // Exceptions from reading or from a handler are logged with
                                    // the text read so far, and the loop goes on with the
                                    // remaining messages.
                                    _Log.Error("Received Message Exception.\nMessage: " + messageToAddToData + "\nUse Encryption: " + _UseEncryption + "\nEncryption Algorithm: " + _EncryptionAlgorithm, ex);
                                }
                            }
                        break;
                    case NetIncomingMessageType.DiscoveryRequest:
                            // Answers a discovery request with a response that carries no payload,
                            // sent back to the requester's endpoint.
                            _NetServer.SendDiscoveryResponse(null, message.SenderEndPoint);
                        break;
                    case NetIncomingMessageType.StatusChanged:
                        // The status byte is read and discarded; connection state is not tracked.
                        message.ReadByte();
                        break;
                    case NetIncomingMessageType.ReceivedRawPacket:
                            if (ValidateSender(message.SenderEndPoint))
                            {
                                byte[] tempBytes = null;
                                // LengthBytes is the full message size, so the whole body is read
                                // in one call.
                                message.ReadBytes(message.LengthBytes, out tempBytes);

                                if (tempBytes != null)
                                {
                                    if (OnRawPacketReceived != null)
                                    {
                                        OnRawPacketReceived(tempBytes);
                                    }
                                }
                                else
                                {
                                    _Log.Info("Received Message switch - RawPacket. Message is null");
                                }
                            }
                        break;

                    //IGNORE THESE MESSAGES
                    case NetIncomingMessageType.Data:
                    case NetIncomingMessageType.VerboseDebugMessage:
                    case NetIncomingMessageType.DebugMessage: //Care. Can be useful
                    case NetIncomingMessageType.WarningMessage:
                    case NetIncomingMessageType.ErrorMessage:
                        break;

                    default:
                        // Any other type that reaches the queue is logged as an error and
                        // otherwise ignored.
                        _Log.Error("NetIncomingMessageType unhandled type: " + message.MessageType);
                        break;
                }

            }
        }

        public override void Dispose()
        {
            if (_NetServer != null)
            {
                // Unregistering first stops further callbacks from reaching a server that is
                // shutting down.
                _NetServer.UnregisterReceivedCallback(_Callback);
                _NetServer.Shutdown("Event Receiver Exit");
            }
            base.Dispose();
        }


        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        /// <summary>
        /// Compares addresses only, so any port on a listed host passes.
        /// </summary>
        private bool ValidateSender(IPEndPoint sender)
        {
            bool returnValue = false;

            //If there are no source IPEndpoints defined, we don't care who the source is
            if (_SourceEndpoints.Count <= 0)
            {
                returnValue = true;
            }
            else
            {
                //If there is a source ipEndpoint defined, make sure this guy is in the list
                foreach (var source in _SourceEndpoints)
                {
                    // IPAddress.Equals compares values rather than references, so separately
                    // resolved instances of the same address match.
                    if (source.Address.Equals(sender.Address))
                    {
                        returnValue = true;
                        break;
                    }
                }
            }

            return returnValue;
        }

        public void SetDataSource(string labelName)
        {
            // Each call replaces the item, so only the latest label receives payloads, while the
            // previous item keeps its last value.
            _DsItem = new DSItem();
            _DsItem.Payload = null;
            if (_DataStore != null)
            {
                // The field is passed by ref, so whatever AddItem leaves in it is the item that
                // later payloads are written to.
                _DataStore.AddItem(labelName, ref _DsItem);
            }
        }

        #endregion


        /// <summary>
        /// Called by the IGameScreen when we need to set the Component back to "like new" state
        /// </summary>
        public override void SignalTicketOfItemReset()
        {
        }

    }
}
