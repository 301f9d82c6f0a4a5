/*
 * Listens for network messages through an EventReceiverComponent and turns each message into a
 * script event. Parsed attributes set the source filter, the awaited event, the scope and the
 * timeout. ProcessSortedAttributes builds the component, or rebuilds it when the timeout changes,
 * and wires its status and message callbacks. Every message, whether it arrives as a string or as
 * raw bytes, goes through ProcessMessage. That method raises the event and marks the item done on
 * the first match.
 */
using Common.Engine;
using Lidgren.Network;
using RENRORIX.Component;
using RENRORIX.Contracts;
using RENRORIX.Contracts.BaseClasses;
using RENRORIX.RENRORIXDownload;
using System;
using System.Collections.Concurrent;
using System.Text;

namespace RENRORIX.ContentItem
{
    /// <summary>
    /// Done stays true after the first matching message until a RESETDONE of "true" clears it.
    /// </summary>
    public class EventReceiverItem : IOEventItem
    {
        protected float _Timeout;
        protected bool _GlobalEvent;
        protected EventReceiverComponent _EventReceiverComponent;
        /// <summary>
        /// Done state that the item keeps for itself, set in ProcessMessage and cleared by
        /// RESETDONE.
        /// </summary>
        private bool _Done;

        public float Timeout
        {
            get { return this._Timeout; }
            set { this._Timeout = value; }
        }

        public string EventString
        {
            get { return _EventToListen; }
        }

        /// <summary>
        /// Held here so that a component rebuilt later receives the same filter.
        /// </summary>
        private string _SourceIpAddresses = string.Empty;
        /// <summary>
        /// An empty value means any message finishes the item.
        /// </summary>
        private string _EventToListen = string.Empty;

        public EventReceiverItem(IGameScreen gameScreen, IContentItem parent, IContentItemNotify notify, IMCPContentMgr contentMgr)
            : base(gameScreen, parent, notify, contentMgr)
        {
        }

        public override bool Done
        {
            get
            {
                return this._Done;
            }
        }

        public override ParseAttributeStatus ParseCustomAttribute(string name, IScriptAttribute attribute)
        {
            ParseAttributeStatus pStat = ParseAttributeStatus.IN_ERROR;

            // A null or empty value returns IN_ERROR here, before any case runs.
            if (!ValidAttributeValue(this.GetType().ToString(), name, attribute))
            {
                return pStat;
            }

            switch (name)
            {
                case "SOURCEIPADDRESSES":
                    if (!string.IsNullOrEmpty(attribute.Value))
                    {
                        // The stored value is upper-cased only for this comparison, so the live
                        // component is updated whenever the new value differs from that form.
                        if (this._SourceIpAddresses.ToUpper() != attribute.Value)
                        {
                            this._SourceIpAddresses = attribute.Value;
                            if (this._EventReceiverComponent != null)
                            {
                                // Pushed to the live component directly, so this change does not
                                // need a rebuild.
                                this._EventReceiverComponent.SourceIpAddresses = this._SourceIpAddresses;
                            }
                        }
                        pStat = ParseAttributeStatus.PARSED;
                    }
                    break;
                case "WAITEVENT":
                    if (!string.IsNullOrEmpty(attribute.Value))
                    {
                        if (this._EventToListen != attribute.Value)
                        {
                            // Only ProcessMessage reads this, so the component is not touched.
                            this._EventToListen = attribute.Value;
                        }
                        pStat = ParseAttributeStatus.PARSED;
                    }
                    break;
                // "true" re-arms the item so it can finish again on the next matching message.
                case "RESETDONE":
                    bool reset = false;
                    // A value that is not a boolean, such as "yes", leaves pStat at IN_ERROR;
                    // "false" parses but changes nothing.
                    if (Boolean.TryParse(attribute.Value, out reset))
                    {
                        if (reset) this._Done = false;
                        pStat = ParseAttributeStatus.PARSED;
                    }
                    break;
                // "global" or "true" makes events global; any other value keeps them on the screen.
                case "SCOPE":
                    this._GlobalEvent = string.Equals(attribute.Value, "GLOBAL", StringComparison.OrdinalIgnoreCase) || string.Equals(attribute.Value, "TRUE", StringComparison.OrdinalIgnoreCase);
                    pStat = ParseAttributeStatus.PARSED;
                    break;
                case "TIMEOUT":
                    UInt32 timeout;

                    // Only whole non-negative numbers parse: "30" is accepted, while "1.5" or "-1"
                    // leave pStat at IN_ERROR. A changed value requests a new component, because
                    // the timeout is a constructor argument.
                    if (UInt32.TryParse(attribute.Value, out timeout))
                    {
                        if (this.Timeout != timeout)
                        {
                            this.Timeout = timeout;
                            this.RecreateComponent = true;
                        }

                        pStat = ParseAttributeStatus.PARSED;
                    }
                    break;
                default:
                    pStat = ParseAttributeStatus.NOT_PARSED;
                    break;
            }

            return pStat;
        }

        public override ParseAttributeStatus Initialize(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            // Dereferenced without a null check, so the component must exist once base.Initialize
            // returns; ProcessSortedAttributes is the method that builds it.
            ParseAttributeStatus pStat = base.Initialize(attributelist);

            //always done with initialize
            this._EventReceiverComponent.Initialized = true;

            return pStat;
        }

        public override ParseAttributeStatus Alter(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            return base.Alter(attributelist);
        }

        public override ParseAttributeStatus Transition(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            throw new NotImplementedException();
        }

        public override IMCPGameComponent GetComponent()
        {
            return this._EventReceiverComponent;
        }

        public override void Dispose()
        {
            if (_EventReceiverComponent != null)
            {
                _EventReceiverComponent.Dispose();
            }
            _EventReceiverComponent = null;

            base.Dispose();
        }

        protected override void ResetSortedAttributes()
        {
            base.ResetSortedAttributes();

            // Clears the rebuild request; a TIMEOUT change in ParseCustomAttribute sets it again,
            // and ProcessSortedAttributes reads it.
            this.RecreateComponent = false;
        }

        protected override void ProcessSortedAttributes()
        {
            base.ProcessSortedAttributes();

            if (RecreateComponent || this._EventReceiverComponent == null)
            {
                if (this._EventReceiverComponent != null)
                {
                    // The old component is disposed before the new one is created.
                    this._EventReceiverComponent.Dispose();
                    this._EventReceiverComponent = null;
                }

                // Error is taken to mean that no message type was set, and UnconnectedData
                // replaces it.
                if (this.MessageType == NetIncomingMessageType.Error) // If this is not defined
                {
                    this.MessageType = NetIncomingMessageType.UnconnectedData; // Default the message type
                }

                this._EventReceiverComponent =
                    new EventReceiverComponent(AttachedScreen, _ContentMgr, Port, NetworkInterface, Timeout, MulticastIPAddress, UseEncryption, EncryptionAlgorithm, MessageType);
                // Made after the status hook was set, so hooked here and told the status its
                // constructor set.
                this._EventReceiverComponent.StatusUpdate = StatusUpdateFunction;
                StatusUpdateFunction(this._EventReceiverComponent);

                // Reapplies the stored filter, because a new component starts without it.
                this._EventReceiverComponent.SourceIpAddresses = this._SourceIpAddresses;

                // Adds the receiver to the engine's DefaultScreen rather than to AttachedScreen.
                this._EventReceiverComponent.AddComponent(RENRORIXGameEngine.DefaultScreen);

                // Both callbacks lead to ProcessMessage, whichever form the packet arrives in.
                this._EventReceiverComponent.OnMessageReceived = MessageReceived;
                this._EventReceiverComponent.OnRawPacketReceived = MessageReceivedinBytes;
            }
        }

        public void MessageReceived(string message)
        {
            ProcessMessage(message);
        }

        public void MessageReceivedinBytes(byte[] messageInBytes)
        {
            string message = string.Empty;
            try
            {
                // Decoded with the system default code page. A packet that fails to decode is
                // logged and dropped, and no event is raised for it.
                message = Encoding.Default.GetString(messageInBytes);
            }
            catch (Exception e)
            {
                _Log.Debug("could not convert incoming packet to string", e);
                return;
            }

            ProcessMessage(message);
        }

        private void ProcessMessage(string message)
        {
            ConcurrentBag<IScriptEventData> events = new ConcurrentBag<IScriptEventData>();

            // The message text becomes the event name. The constructor's Global is overwritten by
            // the initializer, so the scope follows SCOPE.
            events.Add(
                new ScriptEventDataImpl(ScopeType.Global)
                {
                    Name = message,
                    Scope = (this._GlobalEvent == true) ? ScopeType.Global : ScopeType.Screen
                });

            if (!_Done)
            {
                // The match ignores case, so with WAITEVENT "start" a message "START" finishes the
                // item. The event is raised whether or not the item is already done.
                if (string.IsNullOrEmpty(this._EventToListen) || string.Equals(message, this._EventToListen, StringComparison.InvariantCultureIgnoreCase))
                {
                    this._Done = true;
                }
            }

            // _Notify must still be set here; Dispose clears it.
            this._Notify.TriggerEvents(events);

            _Log.Info(string.Format("Processing Receive Event: \"{0}\".", message));
        }

        public override void StatusUpdateFunction(GameComponent gc)
        {
            if (gc is RENRORIX.Component.EventReceiverComponent)
            {
                // ClearStatus closes the proof-of-play entry and StartStatus opens it. Opening
                // reads ParentItem and its ParentItem, so both must be set whenever logging is on.
                switch (gc.StatusCode)
                {
                    case RENRORIX.Contracts.StatusCodes.ClearStatus:
                        if (LogContentPlay)
                        {
                            _ProofOfPlayLog.WriteItemEndLog(Name);
                        }
                        break;

                    case RENRORIX.Contracts.StatusCodes.StartStatus:
                        if (LogContentPlay)
                        {
                            _ProofOfPlayLog.WriteItemStartLog(Name, _FriendlyName,
                                                                ParentItem.Name, ParentItem.ParentItem.Name);
                        }
                        break;
                };
            }

            base.StatusUpdateFunction(gc);
        }
    }
}
