namespace AlvoNo
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Xml.Serialization;
    using CommonShared;
    using ZalvaTro.Download;
    using Lidgren.Network;
    using log4net;
    using RENRORIX;
    using RENRORIX.Contracts;
    using RENRORIX.RENRORIXDownload;
    using AlvoNo.Behaviors;
    using ContentManager.DataModel;
    using ContentManager.DataModel.Progressive;
    using RENRORIX.RENRORIXDownload.Deployments;
    using Microsoft.Xna.Framework;

    /// <summary>
    /// Component responsible for processing progressive information coming from Fortissimo Serial Adapter,
    /// e.g. JackpotHits and MeterUpdates. This file also performs specified PlayContent rules based on progressive info received.
    /// Uses Lidgren library for network communications.
    /// </summary>
    public class ProgressiveReceiverComponent : RENRORIX.GameComponent
    {
        #region member variables
        /// <summary>
        /// Counter used to assign component ids.
        /// </summary>
        private static int _ComponentCounter = 1;

        /// <summary>
        /// A lock used to protect the list of pending wins.
        /// </summary>
        private readonly object _LockWinList = new object();

        /// <summary>
        /// A lock used to protect the list of meter values.
        /// </summary>
        private readonly object _LockMeterList = new object();

        /// <summary>
        /// Expanding data helper.
        /// </summary>
        protected IExpandingDataHelper _DataHelper;

        /// <summary>
        /// Event signalled when the data model is updated.
        /// </summary>
        protected IMCPSystemEvent _DataModelUpdateEvent;

        /// <summary>
        /// Content notification object.
        /// </summary>
        private IContentItemNotify _Notify;

        /// <summary>
        /// Progressive rules used to trigger content.
        /// </summary>
        private ProgressiveRules _Rules;

        /// <summary>
        /// Items added (pairs) to be processed from msg packet received for jackpots.
        /// </summary>
        protected List<PendingWinPair> _PendingWinList = new List<PendingWinPair>();

        /// <summary>
        /// Signals that a freshness check is pending.
        /// </summary>
        protected ManualResetEvent _FreshnessChecked = new ManualResetEvent(false);

        /// <summary>
        /// Resend script events.
        /// </summary>
        protected IMCPSystemEvent _ResendScriptEvents;

        /// <summary>
        /// Ident of the component.
        /// </summary>
        private int _ComponentId = _ComponentCounter++;

        /// <summary>
        /// Network peer configuration.
        /// </summary>
        public NetPeerConfiguration _Config;

        /// <summary>
        /// The time the packet was received.
        /// </summary>
        private DateTime? _PacketReceivedTime;

        /// <summary>
        /// The timeout for no communications in seconds.
        /// </summary>
        private TimeSpan _NoCommunicationTimeout = new TimeSpan(0, 0, 10);

        /// <summary>
        /// The time after which a level is considered stale.
        /// </summary>
        private TimeSpan _TimeSpanFreshLevel = new TimeSpan(0, 0, 10);

        /// <summary>
        /// Data store on screen for coordination of progressive meters.
        /// </summary>
        private IDataStore _DataStore;

        /// <summary>
        /// The app internal state.
        /// </summary>
        protected State _InternalState = State.NoListener;

        /// <summary>
        /// Time value indicating freshness check was last done.
        /// </summary>
        private double _LevelFreshnessCheckedTime;

        /// <summary>
        /// Time value indicating when a listener was created
        /// </summary>
        private double _ListenerCreateAttemptTime;

        /// <summary>
        /// List of meter updates to be processed.
        /// </summary>
        protected List<MeterDatePair> _MeterList = new List<MeterDatePair>();

        /// <summary>
        /// Network Server
        /// </summary>
        private NetServer _NetServer;

        /// <summary>
        /// Port number to listen on.
        /// </summary>
        private int _Port;

        /// <summary>
        /// Indicates meter has been updated.
        /// </summary>
        private bool _MeterUpdates;

        /// <summary>
        /// Indicates progressive win has come in.
        /// </summary>
        private bool _ProgressiveWins;

        /// <summary>
        /// The resolved source ip addresses (when hostname is given)
        /// </summary>
        private List<IPAddress> _ReslovedSourceIPAddresses = new List<IPAddress>();

        /// <summary>
        /// The IP address of the source.
        /// </summary>
        private string _SourceIpAddress = string.Empty;

        /// <summary>
        /// Bool indicating whether a listener create has been attempted
        /// </summary>
        private bool _ListenerCreatedAttempt = false;

        /// <summary>
        /// The message type for msg received
        /// </summary>
        private NetIncomingMessageType _MessageType;
        
        /// <summary>
        /// The multicast IPAddress for comparison reason
        /// </summary>
        private IPAddress _MulticastIPAddress;

        /// <summary>
        /// The timeout value
        /// </summary>
        private float _Timeout;

        /// <summary>
        /// The callback for the the network
        /// </summary>
        private System.Threading.SendOrPostCallback _Callback;

        /// <summary>
        /// The endpoints for the Source IP Addresses
        /// </summary>
        private ConcurrentBag<IPEndPoint> _SourceEndpoints = new ConcurrentBag<IPEndPoint>();

        /// <summary>
        /// The TextResolver for resolving PlayContent rule data.
        /// </summary>
        private ITextResolver _TextResolver;
        #endregion

        /// <summary>
        /// Gets or sets the data helper.
        /// </summary>
        /// <value>
        /// Data helper.
        /// </value>
        /// <remarks>Default: null</remarks>
        /// <remarks>Range: n/a</remarks>
        /// <remarks>
        /// Setting the data helper subscribes to the data model update event.
        /// </remarks>
        public IExpandingDataHelper DataHelper
        {
            get
            {
                return this._DataHelper;
            }
            set
            {
                // The helper must be stored before subscribing, because SubscribeToDataModelEvent
                // reads the DeployMachine variable through it.
                this._DataHelper = value;
                this.SubscribeToDataModelEvent();
            }
        }

        /// <summary>
        /// Gets or sets the deployment.
        /// </summary>
        /// <value>
        /// Deployment.
        /// </value>
        /// <remarks>Default: null</remarks>
        /// <remarks>Range: n/a</remarks>
        /// <remarks>
        /// Set the When either a DownloadTemplateItem (either as a nested element of a ContentItem,
        /// or top-level of Initialize WorldItem) is loaded or download template changes
        /// </remarks>
        public CacheDeploymentInfo Deployment { get; set; }

        /// <summary>
        /// Sets the multicast timeout.
        /// </summary>
        /// <value>
        /// The multicast timeout.
        /// </value>
        /// <remarks>Default: 0</remarks>
        /// <remarks>Range: 0..</remarks>
        /// <remarks>
        /// Timeout for dropping multicast packets.
        /// </remarks>
        public uint MulticastTimeout { 
            set
            {
                try
                {
                    // The value is taken as milliseconds; for example, 2500 gives a 2.5 s
                    // fresh-level timeout.
                    TimeSpan time = new TimeSpan(0, 0, 0, 0, (int)value);
                    _TimeSpanFreshLevel = time;

                    // Check to see if 'm on the datastore
                    IDSItem anItem;
                    // The timeout is published under a fixed datastore key. The item is created on
                    // first use and only its payload is replaced afterwards.
                    if (_DataStore.GetItem("ZalvatroProgressiveMCastTimeout", out anItem, false) == false)
                    {
                        // It isn't - so create the structure
                        anItem = new DSItem(_TimeSpanFreshLevel);
                        _DataStore.AddItem("ZalvatroProgressiveMCastTimeout", ref anItem);
                    }
                    else
                    {
                        anItem.Payload = _TimeSpanFreshLevel;
                    }
                }
                catch (ArgumentOutOfRangeException aore)
                {
                    _Log.Error("unable to set multicast timeout, value is not within valid range", aore);
                }
            } 
        }

        /// <summary>
        /// Sets the source address(es) to only listen and parse messages from.
        /// </summary>
        /// <value>
        /// Source IP address.
        /// </value>
        /// <remarks>Default: 0.0.0.0</remarks>
        /// <remarks>Range: 0.0.0.0..255.255.255.255</remarks>
        /// <remarks>
        /// The IP address of a source computer to only listen to packets.
        /// </remarks>
        public string SourceIpAddresses
        {
            get
            {
                return _SourceIpAddress;
            }

            set
            {
                _SourceIpAddress = value;
                char[] delimiterChars = { ' ', ',', ';' };

                // resolve host names
                var hostAddressStrings = value.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);

                _ReslovedSourceIPAddresses.Clear();
                foreach (var address in hostAddressStrings)
                {
                    var resolved = NetUtility.Resolve(address);
                    // Names that cannot be resolved are logged and skipped. If every name fails,
                    // the list ends up empty and ValidateSender accepts all senders.
                    if (resolved == null)
                    {
                        _Log.Error("Could not resolve source address: " + address);
                        continue;
                    }
                    _ReslovedSourceIPAddresses.Add(resolved);
                }
                
                // A new bag is filled and then swapped in, so the network callback never iterates
                // a half-built set.
                var endpoints = new ConcurrentBag<IPEndPoint>();
                foreach (var ipAddress in _ReslovedSourceIPAddresses)
                {
                    endpoints.Add(new IPEndPoint(ipAddress, _Port));
                }
                _SourceEndpoints = endpoints;
            }
        }

        /// <summary>
        /// The state of the component.
        /// </summary>
        public enum State
        {
            /// <summary>
            /// Unknown state.
            /// </summary>
            Unknown = -1,

            /// <summary>
            /// Freshness check state.
            /// </summary>
            FreshnessCheck = 0,

            /// <summary>
            /// Meter updates state.
            /// </summary>
            MeterUpdates,

            /// <summary>
            /// Exit.
            /// </summary>
            Exit,

            /// <summary>
            /// Idle.
            /// </summary>
            Idle,

            /// <summary>
            /// Win Event.
            /// </summary>
            WinEvent,

            /// <summary>
            /// Clearing flag for pending wins.
            /// </summary>
            Clear,
            
            /// <summary>
            /// Listener has not been successfully created
            /// </summary>
            NoListener,

            /// <summary>
            /// Resending all wins to recreate content
            /// </summary>
            ReSendAllWins,

            /// <summary>
            /// Total number of states.
            /// </summary>
            TOTAL_STATES
        } // end enum

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressiveReceiverComponent" /> class.
        /// </summary>
        /// <param name="parentScreen">Parent RENRORIX game screen.</param>
        /// <param name="contentManager">RENRORIX content manager.</param>
        /// <param name="port">port number to listen on.</param>
        /// <param name="networkInterface">network interface to use to listen on specific port.</param>
        /// <param name="timeout">timeout to use for connect based methods</param>
        /// <param name="multicastIPAddress">The multicast IP address.</param>
        /// <param name="messageType">The message type.</param>
        public ProgressiveReceiverComponent(IGameScreen parentScreen, IMCPContentMgr contentManager, int port, IPAddress networkInterface, float timeout, IPAddress multicastIPAddress, NetIncomingMessageType messageType)
            : base(parentScreen, contentManager)
        {
            this._Engine.RENRORIXSystemEventNotify.Subscribe("ResendScriptEvents", out _ResendScriptEvents);
            _DataStore = _Engine.RENRORIXLocalServiceProvider.GetService(typeof(IDataStore)) as IDataStore;
            _Callback = delegate(object peer) { this.MessageReceivedMethod(peer); };
            _Port = port;
            // The multicast address, port and interface form the app identifier. Dispose echoes it
            // in the shutdown reason.
            var netConfigString = multicastIPAddress.ToString() + ":" + port.ToString() + "," + networkInterface.ToString();
            _Config = new NetPeerConfiguration(netConfigString);
            _MessageType = messageType;
            _Config.SetMessageTypeEnabled(messageType, true);
            IPAddress nullAddress = new IPAddress(0);
            if (networkInterface.ToString() != nullAddress.ToString())
            {
                _Config.LocalAddress = networkInterface;
            }

            _MulticastIPAddress = multicastIPAddress;
            _Config.Port = port;
            _Config.MulticastAddress = multicastIPAddress;
            
            _Timeout = timeout;
            // The connection timeout is applied only when it is positive; otherwise Lidgren's
            // default stands.
            if (timeout > 0.0f)
            {
                _Config.ConnectionTimeout = timeout;
            }

            // The listener is created last, once the configuration is complete.
            this.CreateListener();
        }

        /// <summary>
        /// Create the network listener
        /// </summary>
        private void CreateListener()
        {
            _Log.Info("Progressive Receiver Component - trying to start listener");

            try
            {
                // On success the component goes to Idle. On failure the half-started server is
                // shut down and dropped, and the state becomes NoListener so Update can retry.
                _NetServer = new NetServer(_Config);
                _NetServer.Start();
                _NetServer.RegisterReceivedCallback(_Callback);
                this._InternalState = State.Idle;
            }
            catch (Exception e)
            {
                _Log.Error(string.Format("Network Client could not start. Probably bad configuration. NetworkInterface: {0}", _Config.LocalAddress.ToString()), e);

                if (_NetServer != null)
                {
                    _NetServer.Shutdown("Failed to start, shutting down to try again later");
                    _NetServer = null;
                }

                this._InternalState = State.NoListener;
            }
        }

        /// <summary>
        /// Method is called when a message is received and then determines which method
        /// should be fired for processing a message
        /// </summary>
        /// <param name="eventMessage">The object message.</param>
        public void MessageReceivedMethod(object eventMessage)
        {
            // This is the Lidgren received callback, and it can run off the game thread. Pending
            // wins and meters are touched from here only under their locks.
            var peer = eventMessage as NetPeer;
            List<NetIncomingMessage> messages = new List<NetIncomingMessage>();

            // ReadMessages drains every queued message, so one callback can handle a batch.
            peer.ReadMessages(messages);

            foreach (var netIncomingMessage in messages)
            {
                switch (netIncomingMessage.MessageType)
                {
                    case NetIncomingMessageType.DiscoveryRequest:
                        {
                            // The discovery response carries no payload.
                            _NetServer.SendDiscoveryResponse(null, netIncomingMessage.SenderEndPoint);
                            break;
                        }

                    case NetIncomingMessageType.VerboseDebugMessage:
                    case NetIncomingMessageType.DebugMessage:
                    case NetIncomingMessageType.WarningMessage:
                    case NetIncomingMessageType.ErrorMessage:
                        Console.WriteLine(netIncomingMessage.ReadString());
                        break;

                    case NetIncomingMessageType.StatusChanged:
                        {
                            // The status byte is read only to consume it.
                            netIncomingMessage.ReadByte();

                            break;
                        }
                    case NetIncomingMessageType.UnconnectedData:
                        {
                            byte[] RawPacket;
                            // The whole payload is taken as raw bytes, and MessageReceived expects
                            // it to be ProgressiveJackpots XML.
                            netIncomingMessage.ReadBytes(netIncomingMessage.LengthBytes, out RawPacket);

                            if (RawPacket != null)
                            {
                                // Senders are checked by address only; the port in
                                // _SourceEndpoints is ignored.
                                if (ValidateSender(netIncomingMessage.SenderEndPoint))
                                {
                                    this.MessageReceived(RawPacket);
                                }
                                else
                                {
                                    _Log.Info("Received Message was not sent from a valid sender: " + netIncomingMessage.SenderEndPoint.ToString() + " validsenders:" + _SourceIpAddress);
                                }
                                
                            }
                            else
                            {
                                _Log.Info("Received Message switch - RawPacket. Message is null");
                            }

                            break;
                        }

                    case NetIncomingMessageType.Data:
                        break;

                    default:
                        _Log.Debug("NetIncomingMessageType unhandled type: " + netIncomingMessage.MessageType);
                        break;
                }
            }
        }

        /// <summary>
        /// Parses the received message into progressive jackpots and processes them.
        /// </summary>
        /// <param name="message">The message.</param>
        public void MessageReceived(byte[] message)
        {
            TextReader reader = null;
            ProgressiveJackpots pj = null;

            try
            {
                // parsing packet into object

                // Create Serializer
                using (MemoryStream stream = new MemoryStream(message))
                {
                    XmlSerializer Serializer = SerializerBuilder.GetSerializer(typeof(ProgressiveJackpots), "ProgressiveJackpots");
                    reader = new StreamReader(stream);
                    pj = (ProgressiveJackpots)Serializer.Deserialize(reader);
                }

                // _NoCommunicationTimeout is copied from the fresh-level timeout only on the first
                // packet after start-up or after a lost-contact event. A MulticastTimeout change
                // therefore affects lost-contact detection only once communication next resumes.
                if (_PacketReceivedTime.HasValue == false)
                {
                    _NoCommunicationTimeout = _TimeSpanFreshLevel;
                }

                _PacketReceivedTime = DateTime.UtcNow;

                // Check to see if 'm on the datastore
                IDSItem anItem;
                // The latest parsed packet is kept on the datastore in the same way: the item is
                // created once and its payload replaced on each packet.
                if (_DataStore.GetItem("ZalvaTroProgressivePacket", out anItem, false) == false)
                {
                    // It isn't - so create the structure
                    anItem = new DSItem(pj);
                    _DataStore.AddItem("ZalvaTroProgressivePacket", ref anItem);
                }
                else
                {
                    anItem.Payload = pj;
                }

                // process ProgressiveJackpots
                this.ProccessProgressiveJackpots(pj);
            }
            catch (Exception e)
            {
                _Log.Error("progressive packet message error", e);
                string message_in_string = string.Empty;

                // A non-null reader means the payload got as far as deserialisation. The bytes are
                // then re-read as text so the offending message appears in the log.
                if (reader != null)
                {
                    using (MemoryStream stream = new MemoryStream(message))
                    {
                        reader = new StreamReader(stream);
                        message_in_string = reader.ReadToEnd();
                    }
                }

                _Log.Error("message received string: " + message_in_string);
            }
        }

        /// <summary>
        /// Processes progressive jackpot object.
        /// </summary>
        /// <param name="pj">Instance of progressive jackpots.</param>
        private void ProccessProgressiveJackpots(ProgressiveJackpots pj)
        {
            // Hits are de-duplicated by Txn, so a packet repeated by the multicast source does not
            // queue the same win twice.
            lock (_LockWinList)
            {
                if (pj.JackpotHits.Count > 0)
                {
                    // Add win to win list..
                    foreach (JackpotHit jackpot in pj.JackpotHits)
                    {
                        if (_PendingWinList.Find(delegate(PendingWinPair win) { return win.Jackpot.Txn == jackpot.Txn; }) == null)
                        {
                            _PendingWinList.Add(new PendingWinPair(jackpot, false));
                        }
                    }

                    _ProgressiveWins = true;
                }
            }

            lock (_LockMeterList)
            {
                // Update meter list..
                if (pj.MeterUpdates.Count > 0)
                {
                    foreach (MeterUpdate meterIn in pj.MeterUpdates)
                    {
                        // Meters are keyed by Level. An update replaces the stored meter and
                        // refreshes its timestamp, and an unseen level is added.
                        MeterDatePair meter = _MeterList.Find(delegate(MeterDatePair meter1) { return meter1.Meter.Level == meterIn.Level; });

                        if (meter == null)
                        {
                            _MeterList.Add(new MeterDatePair(_Engine, meterIn, DateTime.Now));
                        }
                        else
                        {
                            meter.Meter = meterIn;
                            meter.FreshenessDate = DateTime.Now;
                        }
                    }

                    _MeterUpdates = true;
                }
            }

            lock (_LockWinList)
            {
                // Clear jackpots..
                foreach (JackpotClear jackpotClear in pj.JackpotClears)
                {
                    bool winFound = false;
                    int index = 0;
                    for (index = 0; index < _PendingWinList.Count; index++)
                    {
                        // Clears match on Txn, and only the first matching pending win is removed
                        // per clear.
                        if (string.Equals(_PendingWinList[index].Jackpot.Txn, jackpotClear.Txn))
                        {
                            winFound = true;
                            break;
                        }
                    }

                    if (winFound)
                    {
                        MeterDatePair meter =
                            _MeterList.Find(
                                delegate(MeterDatePair meter1)
                                {
                                    // The meter is found by comparing its Level to the win's
                                    // Jackpot Id. Clearing JackpotHitPending lets
                                    // UpdateMetersInDatastore resume writing live amounts for that
                                    // level.
                                    return meter1.Meter.Level == _PendingWinList[index].Jackpot.Id;
                                });

                        if (meter != null && meter.JackpotHitPending == true)
                        {
                            meter.JackpotHitPending = false;
                            _Log.Info(string.Format("AlvoNo ProcessJackpot - clearing Win, Level:{0}, setting JackpotHitPending to false for the meter", meter.Meter.Level));
                        }

                        _Log.Info("Progressive event Cleared: Clear_" + _PendingWinList[index].Jackpot.Id);
                        _PendingWinList.RemoveAt(index);
                    }
                }
            }
        }

        /// <summary>
        /// Method to check if the sender IP address is in the list of valid senders
        /// if _SourceEndpoints has no entries, return true to indicate no security set
        /// </summary>
        /// <param name="sender">The ip address of the sender</param>
        /// <returns>The bool value for whether the sender is valid</returns>
        private bool ValidateSender(IPEndPoint sender)
        {
            bool valid = false;

            // An empty list means no source addresses were configured or none resolved, and then
            // every sender is accepted.
            if (_SourceEndpoints.Count > 0)
            {
                // check to see if the sender is in the list of permitted sources
                foreach (IPEndPoint source in _SourceEndpoints)
                {
                    if (source.Address.Equals(sender.Address))
                    {
                        valid = true;
                        break;
                    }
                }
            }
            else
            {
                //no sources defined, so allow via
                valid = true;
            }

            return valid;
        }

        /// <summary>
        /// Disposes of the resource.
        /// </summary>
        public override void Dispose()
        {
            // Meters are disposed under their lock, so a callback cannot add to the list mid-loop.
            lock (_LockMeterList)
            {
                foreach (MeterDatePair meter in _MeterList)
                {
                    meter.Dispose();
                }
            }

            if (_NetServer != null)
            {
                try
                {
                    // The callback is unregistered before shutdown so no message is handled during
                    // teardown. Errors here are swallowed so that base.Dispose always runs.
                    _NetServer.UnregisterReceivedCallback(_Callback);
                    _NetServer.Shutdown("Shutdown: " + _NetServer.Configuration.AppIdentifier);
                }
                catch (Exception)
                {
                }
            }

            base.Dispose();
        }

        /// <summary>
        /// Allow the progressive receiver component to update.
        /// </summary>
        /// <param name="gameTime">The engine game time.</param>
        public override void Update(GameTime gameTime)
        {
            if (_Callback == null)
            {
                base.Update(gameTime);
                return;
            }

            this.UpdateIfDataModelChange();

            // Global 2 sec update..
            double elapsedFromFreshLevelCheck = gameTime.TotalGameTime.TotalSeconds - _LevelFreshnessCheckedTime;

            // Only one action runs per Update call, and each working state returns to Idle. From
            // Idle the priority is: resend request, meter updates, freshness check (more than 2 s
            // since the last one), and then wins. A win can therefore wait several frames behind
            // meter traffic.
            switch (_InternalState)
            {
                case State.ReSendAllWins:
                    TriggerWins("ALL");
                    _InternalState = State.Idle;
                    break;

                case State.MeterUpdates:
                    UpdateMetersInDatastore();
                    _InternalState = State.Idle;
                    break;

                case State.WinEvent:
                    // Each WinEvent triggers only the first untriggered win. Because
                    // _ProgressiveWins has already been cleared, any other untriggered wins wait
                    // until a later packet carrying hits sets the flag again.
                    SendPendingWinTriggers();
                    _InternalState = State.Idle;
                    break;

                case State.Idle:
                    // WaitOne(0) polls without blocking. The reset makes one resend request
                    // produce exactly one ReSendAllWins pass.
                    if (_ResendScriptEvents.Event.WaitOne(0))
                    {
                        _ResendScriptEvents.Event.Reset();
                        _InternalState = State.ReSendAllWins;
                    }
                    else if (_MeterUpdates == true)
                    {
                        _MeterUpdates = false;
                        _InternalState = State.MeterUpdates;
                    }
                    else if (elapsedFromFreshLevelCheck > 2.0)
                    {
                        // Indicates its time to do a freshness check..
                        if (!_FreshnessChecked.WaitOne(0))
                        {
                            _InternalState = State.FreshnessCheck;
                            _FreshnessChecked.Set();
                        }
                    }
                    else if (_ProgressiveWins == true)
                    {
                        _ProgressiveWins = false;
                        _InternalState = State.WinEvent;
                    }

                    break;

                case State.FreshnessCheck:

                    if (_FreshnessChecked.WaitOne(0))
                    {
                        _LevelFreshnessCheckedTime = gameTime.TotalGameTime.TotalSeconds;
                        _FreshnessChecked.Reset();
                        _InternalState = State.Idle;
                        this.CheckForExpiredMetersInDatastore();
                    }

                    break;

                case State.Unknown:
                    _InternalState = State.Idle;
                    break;

                case State.NoListener:
                {
                    // A zero time means no attempt has been timed yet, for example when the
                    // constructor failed to start the listener. The 10 s wait is measured from the
                    // first NoListener frame.
                    if (_ListenerCreateAttemptTime == 0.0)
                    {
                        _ListenerCreateAttemptTime = gameTime.TotalGameTime.TotalSeconds;
                    }
                    
                    // figure out how long since we tried to start a listener
                    double timeSinceListenerCreateAttempt = gameTime.TotalGameTime.TotalSeconds - _ListenerCreateAttemptTime;

                    // a listener start was attempted, restart the wait
                    if (_ListenerCreatedAttempt)
                    {
                        _ListenerCreateAttemptTime = gameTime.TotalGameTime.TotalSeconds;
                        _ListenerCreatedAttempt = false;
                    }

                    // if it's been more than 10 seconds, we will see if we have a valid
                    // network adapter that matches the interface we were given
                    if (timeSinceListenerCreateAttempt > 10.0 && _ListenerCreatedAttempt == false)
                    {
                        _ListenerCreatedAttempt = true;
                        string ipAddressForInterface = this._Config.LocalAddress.ToString();
                        
                        // check to see if there's an adapter on the box
                        byte[] ip_address = null;
                        bool hasMultipleAdapters;
                        // The interface string is passed by reference and compared afterwards, so
                        // this call may replace it with the address of the adapter that was found.
                        MiscUtilityFunctions.FindNetworkAdapter(true, ref ipAddressForInterface, ref ip_address, out hasMultipleAdapters);

                        IPAddress parsedIpAddress;
                        if (IPAddress.TryParse(ipAddressForInterface, out parsedIpAddress))
                        {
                            // if the NIC changed, we will reload the configuration
                            if (parsedIpAddress.ToString() != _Config.LocalAddress.ToString())
                            {
                                // reload the entire config with the correct information
                                var netConfigString = _Config.MulticastAddress.ToString() + ":" + _Port.ToString() + "," + parsedIpAddress.ToString();
                                _Config = new NetPeerConfiguration(netConfigString);
                                _Config.SetMessageTypeEnabled(_MessageType, true);
                                IPAddress nullAddress = new IPAddress(0);
                                if (parsedIpAddress.ToString() != nullAddress.ToString())
                                {
                                    _Config.LocalAddress = parsedIpAddress;
                                }

                                _Config.Port = _Port;
                                _Config.MulticastAddress = _MulticastIPAddress;
                            
                                if (  _Timeout > 0.0f)
                                {
                                    _Config.ConnectionTimeout = _Timeout;
                                }
                            }
                        }

                        // attempt to start the listener
                        this.CreateListener();
                    }

                    break;
                }
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Sends the pending win list triggers.
        /// </summary>
        private void SendPendingWinTriggers()
        {
            lock (_LockWinList)
            {
                foreach (var pendingWin in _PendingWinList)
                {
                    if (pendingWin.Triggered == false)
                    {
                        this.CheckJackpotHitRules(pendingWin.Jackpot.Id);
                        pendingWin.Triggered = true;
                        _Log.Info("Progressive event triggered: Win_" + pendingWin.Jackpot.Id);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Sends the pending win list triggers.
        /// </summary>
        private void ReSendAllPendingWinTriggers()
        {
            lock (_LockWinList)
            {
                foreach (var pendingWin in _PendingWinList)
                {
                    // Only wins that have already been triggered once are resent; untriggered ones
                    // are left for SendPendingWinTriggers.
                    if (pendingWin.Triggered == true)
                    {
                        this.CheckJackpotHitRules(pendingWin.Jackpot.Id);
                        _Log.Info("Progressive event triggered: Win_" + pendingWin.Jackpot.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the next win trigger in the list list triggers.
        /// </summary>
        private void ReSendNextPendingWinTrigger()
        {
            lock (_LockWinList)
            {
                foreach (var pendingWin in _PendingWinList)
                {
                    if (pendingWin.Triggered == true)
                    {
                        this.CheckJackpotHitRules(pendingWin.Jackpot.Id);
                        _Log.Info("Progressive event triggered: Win_" + pendingWin.Jackpot.Id);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Sends win of a specific level to be re-sent.
        /// </summary>
        /// <param name="level">Level (i.e. 'A','B','C', or 'D') representing requested win to re-send.</param>
        private void ReSendPendingWinTrigger(string level)
        {
            lock (_LockWinList)
            {
                foreach (var pendingWin in _PendingWinList)
                {
                    int result = string.Compare(pendingWin.Jackpot.Id, level);

                    if (pendingWin.Triggered == true && result == 0)
                    {
                        this.CheckJackpotHitRules(pendingWin.Jackpot.Level);
                        pendingWin.Triggered = true;
                        _Log.Info("Progressive event triggered: Win_" + pendingWin.Jackpot.Id);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Checks to see if any packets were received.
        /// </summary>
        private void NoCommunicationAtAllCheck()
        {
            if (_PacketReceivedTime.HasValue == true)
            {
                if (DateTime.UtcNow - _PacketReceivedTime.Value > _NoCommunicationTimeout)
                {
                    this.CheckLostContactRules();
                    _Log.Info("Progressive event - no communication timeout");
                    // Clearing the timestamp makes the lost-contact rules fire once per silence.
                    // The next packet re-arms the check. Until then TriggerWins ignores resend
                    // requests.
                    _PacketReceivedTime = null;
                }
            }
        }

        /// <summary>
        /// Checks to see if any meters are expired
        /// </summary>
        private void CheckForExpiredMetersInDatastore()
        {
            this.NoCommunicationAtAllCheck();

            lock (_LockMeterList)
            {
                foreach (var meter in _MeterList)
                {
                    lock (_LockWinList)
                    {
                        // A meter counts as stale once it has gone longer than _TimeSpanFreshLevel
                        // without an update (10 s by default, or MulticastTimeout). Checks run
                        // roughly every 2 s, so with a 5000 ms timeout a meter last updated 5.5 s
                        // ago may be zeroed anywhere up to about 7 s after that update. Both
                        // timestamps use DateTime.Now; do not mix them with the UtcNow values kept
                        // for _PacketReceivedTime.
                        if (DateTime.Now - meter.FreshenessDate > _TimeSpanFreshLevel)
                        {
                            IDSItem anItem;

                            // if it was waiting on a win, clear the win
                            if (meter.JackpotHitPending == true)
                            {
                                // A stale meter drops its pending hit, and the first pending win
                                // whose Id equals the meter level is removed. A later packet
                                // carrying the same Txn would then be treated as a new win.
                                meter.JackpotHitPending = false;
                                bool winFound = false;
                                int index = 0;

                                for (index = 0; index < _PendingWinList.Count; index++)
                                {
                                    if (string.Equals(_PendingWinList[index].Jackpot.Id, meter.Meter.Level))
                                    {
                                        winFound = true;
                                        break;
                                    }
                                }

                                if (winFound)
                                {
                                    _Log.Info("Progressive event Cleared due to timeout: Clear_" + _PendingWinList[index].Jackpot.Id);
                                    _PendingWinList.RemoveAt(index);
                                }
                            }

                            // Check to see if 'm on the datastore
                            if (_DataStore.GetItem(meter.Meter.Level, out anItem, false))
                            {
                                // The level's displayed value is zeroed. UpdateMetersInDatastore
                                // reads payloads back with Convert.ToInt64, so this int payload
                                // and the ulong payloads written elsewhere are both accepted.
                                anItem.Payload = 0;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the meters to the data store.
        /// </summary>
        private void UpdateMetersInDatastore()
        {
            // Lock order is always _LockMeterList first, then _LockWinList.
            // CheckForExpiredMetersInDatastore uses the same order, and
            // ProccessProgressiveJackpots never holds both at once. Keep this order in any new
            // code that takes both locks, or the game thread and the network callback can
            // deadlock.
            lock (_LockMeterList)
            {
                lock (_LockWinList)
                foreach (var win in _PendingWinList)
                {
                    // Get the meter meterPair from the list at the index..
                    MeterDatePair meterPair = _MeterList.Find(delegate(MeterDatePair meter1) { return meter1.Meter.Level == win.Jackpot.Id; });

                    // A pending win for a level freezes its meter. The meter is marked
                    // JackpotHitPending, the hit rules fire, and the datastore shows the won
                    // amount instead of the live meter. The flag is set even when the level has no
                    // datastore item, in which case no rule fires and nothing is shown.
                    if (meterPair != null)
                    {
                        if (meterPair.JackpotHitPending == false)
                        {
                            // The meterPair is set to note that a hit is pending..
                            meterPair.JackpotHitPending = true;

                            // Check to see if 'm on the datastore
                            IDSItem anItem;
                            if (_DataStore.GetItem(meterPair.Meter.Level, out anItem, false))
                            {
                                this.CheckJackpotHitRules(meterPair.Meter.Level);
                                anItem.Payload = Convert.ToUInt64(win.Jackpot.Amount);
                            }
                        }
                    }
                }

                foreach (var dataMeterPair in _MeterList)
                {
                    IDSItem anItem;

                    // Meters with a hit pending are skipped so the won amount stays on screen. A
                    // matching clear or a freshness timeout releases them.
                    if (dataMeterPair.JackpotHitPending == true)
                    {
                        continue;
                    }

                    // Check to see if 'm on the datastore
                    if (_DataStore.GetItem(dataMeterPair.Meter.Level, out anItem, false))
                    {
                        long currentAmount = Convert.ToInt64(anItem.Payload);
                        long newAmount = Convert.ToInt64(dataMeterPair.Meter.Amount);

                        // The threshold is compared against the value currently in the datastore,
                        // before it is overwritten. The order of these two lines matters, because
                        // after the write both values would be the same.
                        this.CheckThresholdRules(currentAmount, newAmount, dataMeterPair.Meter.Level);

                        anItem.Payload = Convert.ToUInt64(dataMeterPair.Meter.Amount);
                    }
                }
            }
        }

        /// <summary>
        /// checking on jackpot hit rules
        /// </summary>
        /// <param name="level">the level for the jackpot hit.</param>
        private void CheckJackpotHitRules(string level)
        {
            // With no rules parsed, every rule check does nothing.
            if (_Rules == null)
                return;

            foreach (RuleWrapper wrapper in _Rules.Rules)
            {
                SlotTopperRule rule = wrapper.Rule as SlotTopperRule;
                if (rule != null &&
                    rule.RuleEvent == SlotTopperRuleEvent.OnJackpotHit)
                {
                    // Levels is matched as a substring (ordinal, case-sensitive), so a rule with
                    // Levels "A,C" fires for level "C". "Any" in any letter case matches every
                    // level.
                    if (rule.Levels.Contains(level) || string.Equals(rule.Levels, "Any", StringComparison.OrdinalIgnoreCase))
                    {
                        _Log.Debug(string.Format("rule contains level: {0}, rule.Levels: {1}", level, rule.Levels));
                        _Log.Debug(string.Format("trigger rule Jackpot Hit TRIGGER: {0}", wrapper.TriggerName));
                        this.TriggerRule(rule);    
                    }
                }
            }
        }

        /// <summary>
        /// checking on threshold rules
        /// </summary>
        /// <param name="currentValue">the current jackpot value</param>
        /// <param name="newValue">the new jackpot value</param>
        /// <param name="level">the level for the jackpot</param>
        private void CheckThresholdRules(long currentValue, long newValue, string level)
        {
            if (_Rules == null)
                return;

            foreach (RuleWrapper wrapper in _Rules.Rules)
            {
                SlotTopperRule rule = wrapper.Rule as SlotTopperRule;
                if (rule != null &&
                    rule.RuleEvent == SlotTopperRuleEvent.OnThresholdReached)
                {
                    if (rule.Levels.Contains(level) || string.Equals(rule.Levels, "Any", StringComparison.OrdinalIgnoreCase))
                    {
                        _Log.Debug(string.Format("rule contains level: {0}, rule.Levels: {1}", level, rule.Levels));
                        // This fires only on an upward crossing. With MinimumValue 1000, a change
                        // from 950 to 1020 fires, 1020 to 1100 does not, and a drop to 900
                        // followed by a rise past 1000 fires again.
                        if (currentValue <= rule.MinimumValue && newValue > rule.MinimumValue)
                        {
                            _Log.Debug(string.Format("trigger rule High Meter TRIGGER: {0}", wrapper.TriggerName));
                            this.TriggerRule(rule);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// checking the lost connection rule
        /// </summary>
        private void CheckLostContactRules()
        {
            if (_Rules == null)
                return;

            foreach (RuleWrapper wrapper in _Rules.Rules)
            {
                SlotTopperRule rule = wrapper.Rule as SlotTopperRule;
                if (rule != null &&
                    rule.RuleEvent == SlotTopperRuleEvent.OnLostContact)
                {
                    _Log.Debug(string.Format("trigger rule Lost Contact: {0}", wrapper.TriggerName));
                    this.TriggerRule(rule);
                }
            }
        }

        /// <summary>
        /// looking up template index and triggering rule (content item view in properties window)
        /// </summary>
        /// <param name="rule">the rule with which RegionId is content's scheduled guid, and ContentId is scheduled content item's guid</param>
        private void TriggerRule(SlotTopperRule rule)
        {
            int index = -1;
            ScheduledFormatTemplate scheduledTemplate = null;
           
            // The index starts at -1 because FindTemplateIndex adds one for every item whose
            // ContentUniqueId matches the rule's content template, walking depth first, and stops
            // at the one whose UniqueId also matches. The result is therefore the zero-based
            // occurrence of that template in the playlist. For example, if the target is the third
            // place the same template is scheduled, index ends at 2.
            if (FindTemplateIndex(this.FindPlaylistContents(), rule.TemplateId, rule.ContentUniqueTemplateId, ref index, ref scheduledTemplate))
            {
                PlayContentClickBehavior behavior = new PlayContentClickBehavior();
                ContentAddress address = new ContentAddress(rule.ContentUniqueTemplateId){TemplateIndex = index};
                behavior.Address = address;

                var scheduledContent = scheduledTemplate.FindScheduledContent(rule.RegionId);
                if (scheduledContent != null)
                {
                    behavior.Address.RegionId = scheduledContent.ContentUniqueId.ToString();

                    ScheduledContent innerScheduledContent = scheduledContent.FindScheduledContent(rule.ContentId);
                    if (innerScheduledContent != null)
                    {
                        behavior.Address.ContentId = innerScheduledContent.ContentUniqueId.ToString();
                    }
                }

                this.PlayContentHandler(behavior);
            }
        }

        /// <summary>
        /// Finding rule template based on the rule's template and content ids (find index as well so we can pass it to rule's scheduledTemplate). This function is recursive
        /// </summary>
        /// <param name="scheduledContents">the scheduledContents to look through</param>
        /// <param name="schedueldGuid">the schedueldGuid (rule's templateId in this case)</param>
        /// <param name="contentGuid">the contentGuid (rule's contentId in this case)</param>
        /// <param name="indexFound">the returned found index that points to rule's target template in the playlist</param>
        /// <param name="scheduledTemplate">the rule's found scheduled template</param>
        /// <returns>true if found false otherwise</returns>
        private bool FindTemplateIndex(IEnumerable<ScheduledContent> scheduledContents, Guid schedueldGuid, Guid contentGuid, ref int indexFound, ref ScheduledFormatTemplate scheduledTemplate)
        {
            if (scheduledContents == null)
            {
                return false;
            }

            // The sequence is materialised once so that Any() and the loop do not enumerate it
            // twice.
            ScheduledContent[] content = scheduledContents as ScheduledContent[] ?? scheduledContents.ToArray();

            if(!content.Any())
            {
                return false;
            }

            bool indexFoundBool = false;

            // Each item is checked before its children, and indexFound is shared by reference
            // through the recursion. The occurrence count therefore follows a depth-first walk of
            // the whole tree, not the position within one level.
            foreach (var item in content)
            {
                if (item.ContentUniqueId == contentGuid)
                {
                    indexFound++;

                    if (item.UniqueId == schedueldGuid)
                    {
                        scheduledTemplate = item as ScheduledFormatTemplate;
                        indexFoundBool = true;
                        break;
                    }
                }

                if (FindTemplateIndex(item.ScheduledContents, schedueldGuid, contentGuid, ref indexFound, ref scheduledTemplate))
                {
                    indexFoundBool = true;
                    break;
                }
            }

            return indexFoundBool;
        }
        
        /// <summary>
        /// Send pending win trigger from queue that was previously processed.
        /// </summary>
        /// <param name="winToTrigger">"ALL", "NEXT" or the level of the win to re-send.</param>
        public void TriggerWins(string winToTrigger)
        {
            _Log.Debug(string.Format("TriggerWins from progressive receiver ID = {0}", _ComponentId));
            if (_PacketReceivedTime != null)
            {
                // "all" and "next" are accepted in any case. Any other text is treated as a win
                // level.
                switch (winToTrigger.ToUpper())
                {
                    case "ALL":
                        this.ReSendAllPendingWinTriggers();
                        break;

                    case "NEXT":
                        this.ReSendNextPendingWinTrigger();
                        break;

                    default:
                        this.ReSendPendingWinTrigger(winToTrigger);
                        break;
                }
            }
        }

        /// <summary>
        /// Signals the ticket of item reset.
        /// </summary>
        public override void SignalTicketOfItemReset()
        {
        }

        /// <summary>
        /// allow external property setter to set share rules for progressive receiver component
        /// </summary>
        public void SetRules(string progressiveRules)
        {
            this._Rules = this.ParseProgressiveRules(progressiveRules);
        }

        /// <summary>
        /// turn XmlString (sessionLevelSynchronized) back into rules
        /// </summary>
        /// <param name="xml">xml string</param>
        /// <returns>returns progressive rules back constructed from string</returns>
        public ProgressiveRules ParseProgressiveRules(string xml)
        {
            // Empty input or a parse failure gives null rules, which turns off all rule-driven
            // content.
            ProgressiveRules progRules = null;

            try
            {
                if (!String.IsNullOrEmpty(xml))
                {
                    progRules = ZalvatroXmlAttributeParsingHelper<ProgressiveRules>.DeserializeXmlToClass("ProgressiveRules", xml, _Log);
                }
            }
            catch (Exception e)
            {
                _Log.Error("Parsing progressive rules failed.", e);
            }

            return progRules;
        }

        /// <summary>
        /// Sets the shared script machine and script handlers for Zalvatro script events.
        /// </summary>
        public void SetScriptHandler(IContentItemNotify notify, ITextResolver textResolver)
        {
            this._TextResolver = textResolver;
            this._Notify = notify;
        }

        /// <summary>
        /// Performs a playcontent action..
        /// </summary>
        /// <param name="behavior">The behavior to process.</param>
        public void PlayContentHandler(InteractiveClickBehavior behavior)
        {
            // A new executer is made per call, so it always uses the current notify object and
            // text resolver. _Notify is null until SetScriptHandler has been called.
            PlayContentExecuter playContentExecuter = new PlayContentExecuter(this._Notify)
            {
                TextResolverLocal = _TextResolver
            };

            playContentExecuter.Process(behavior);
        }
        
        /// <summary>
        /// Sets the Deployment property if an update occurs..
        /// </summary>
        protected void UpdateIfDataModelChange()
        {
            // The event is polled without blocking and reset, so each data model update reloads
            // Deployment once.
            if (_DataModelUpdateEvent != null && _DataModelUpdateEvent.Event.WaitOne(0))
            {
                _DataModelUpdateEvent.Event.Reset();
                this.Deployment = this.DataHelper.GetDeploymentInfo();
            }
        }

        /// <summary>
        /// Subscribes to the data model update event of the deploy machine.
        /// </summary>
        public void SubscribeToDataModelEvent()
        {
            string machineName;

            // The subscription happens only once, and only when a DeployMachine variable exists.
            // Setting DataHelper again does not subscribe twice.
            if (_DataModelUpdateEvent == null && _Engine.RENRORIXSystemEventNotify != null &&
                this.DataHelper.Variables.TryGet("DeployMachine", out machineName))
            {
                string renrorixEventName = "DSMDataModel_" + machineName;

                if (string.IsNullOrEmpty(renrorixEventName) == false)
                {
                    _Engine.RENRORIXSystemEventNotify.Subscribe(renrorixEventName, out _DataModelUpdateEvent);
                }

                if (_DataModelUpdateEvent != null)
                {
                    // The event is raised locally so the first Update loads Deployment straight
                    // away, without waiting for an external data model change.
                    _DataModelUpdateEvent.TriggerLocalEvent();
                }
            }
        }

        /// <summary>
        /// Finds the playlist contents.
        /// </summary>
        /// <returns>return playlist contents</returns>
        public IEnumerable<ScheduledContent> FindPlaylistContents()
        {
            IEnumerable<ScheduledContent> schedContents = null;

            IEnumerable<Machine> machines = ((BaseDataLookupHelper)Deployment.DataModel)?.Company?.Machines;
            if(machines != null)
            {
                var localMachines = Deployment.DataModel.Company.Machines.ToList();

                if (!localMachines.Any())
                {
                    return null;
                }

                // Only the first machine's playlist is searched; with no machines the result is
                // null.
                schedContents = localMachines[0].Playlist.ScheduledItems;
            }

            return schedContents;
        }
    }
}
