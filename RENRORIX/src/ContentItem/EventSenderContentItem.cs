/*
 * Sends named events over the network through an EventSenderComponent. Parsed attributes set the
 * target address and the timeout, and a change to either one requests a new component.
 * ProcessSortedAttributes builds that component, hooks its status callback and adds it to the
 * engine's default screen. Initialize and Alter hand any pending EventName to the component and
 * then clear it, so each named event goes out once.
 */
using RENRORIX.Component;
using RENRORIX.Contracts;
using RENRORIX.Contracts.BaseClasses;
using RENRORIX.RENRORIXDownload;
using System.Collections.Concurrent;
using System.Globalization;

namespace RENRORIX.ContentItem
{
    /// <summary>
    /// Reports itself done at once, so sending does not hold up whatever waits on it.
    /// </summary>
    public class EventSenderContentItem : IOEventItem
    {
        protected float _Timeout;
        protected EventSenderComponent _EventSenderComponent;
        protected string _SendToIPAddress = string.Empty;

        public string SendToIPAddress
        {
            get { return this._SendToIPAddress.ToString(); }
            set 
            {
                // A null value is stored as an empty string, so the getter's ToString never runs
                // on null.
                this._SendToIPAddress = string.Empty;
                if (!string.IsNullOrEmpty(value))
                {
                    _SendToIPAddress = value;
                }
            }
        }

        public float Timeout
        {
            get { return this._Timeout; }
            set { this._Timeout = value; }
        }

        public EventSenderContentItem(IGameScreen gameScreen, IContentItem parent, IContentItemNotify notify, IMCPContentMgr contentMgr)
            : base(gameScreen, parent, notify, contentMgr)
        {
        }

        public override bool Done
        {
            //Always done
            get
            {
                return true;
            }
        }

        public override ParseAttributeStatus ParseCustomAttribute(string name, IScriptAttribute attribute)
        {
            ParseAttributeStatus pStat = ParseAttributeStatus.IN_ERROR;

            if (!ValidAttributeValue(this.GetType().ToString(), name, attribute))
            {
                return pStat;
            }

            switch (name)
            {
                case "SENDTOIPADDRESS":
                    if (!string.IsNullOrEmpty(attribute.Value))
                    {
                        // The address is a constructor argument, so a changed value requests a new
                        // component.
                        if (this.SendToIPAddress != attribute.Value)
                        {
                            this.SendToIPAddress = attribute.Value;
                            this._RecreateComponent = true;
                        }

                        pStat = ParseAttributeStatus.PARSED;
                    }
                    break;
                case "TIMEOUT":
                    float timeout;

                    // Parsed with the invariant culture, so "2.5" is accepted in any locale and
                    // "2,5" is rejected, which leaves pStat at IN_ERROR.
                    if (float.TryParse(attribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out timeout))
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
            ParseAttributeStatus pStat = base.Initialize(attributelist);

            //always done with initialize
            this._EventSenderComponent.Initialized = true;

            if (!string.IsNullOrEmpty(EventName))
            {
                // Clearing EventName after handing it over means a later Alter sends only an event
                // that was set again.
                _EventSenderComponent.SetEvent = EventName;
                EventName = string.Empty;
            }
            return pStat;
        }

        public override ParseAttributeStatus Alter(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            ParseAttributeStatus pStat = base.Alter(attributelist);

            if (!string.IsNullOrEmpty(EventName))
            {
                // The same hand-over as in Initialize, so each Alter that names an event sends it
                // once.
                _EventSenderComponent.SetEvent = EventName;
                EventName = string.Empty;
            }
            return pStat;
        }

        public override ParseAttributeStatus Transition(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            throw new System.NotImplementedException();
        }

        public override IMCPGameComponent GetComponent()
        {
            return this._EventSenderComponent;
        }

        public override void Dispose()
        {
            if (_EventSenderComponent != null)
            {
                _EventSenderComponent.Dispose();
            }
            _EventSenderComponent = null;

            base.Dispose();
        }

        protected override void ResetSortedAttributes()
        {
            base.ResetSortedAttributes();

            // Clears the rebuild request; a changed SENDTOIPADDRESS or TIMEOUT sets it again.
            this.RecreateComponent = false;
        }

        protected override void ProcessSortedAttributes()
        {
            base.ProcessSortedAttributes();

            if (RecreateComponent || this._EventSenderComponent == null)
            {
                if (this._EventSenderComponent != null)
                {
                    // The old component is disposed before the replacement is created.
                    this._EventSenderComponent.Dispose();
                    this._EventSenderComponent = null;
                }

                // EventName is passed here as well, so a rebuilt component gets the event that is
                // pending at that moment.
                this._EventSenderComponent =
                    new EventSenderComponent(AttachedScreen,
                                                _ContentMgr, Port,
                                               _SendToIPAddress, EventName, NetworkInterface, Timeout, MulticastIPAddress, UseEncryption, EncryptionAlgorithm);
                // Made after the status hook was set, so hooked here and told the status its
                // constructor set.
                this._EventSenderComponent.StatusUpdate = StatusUpdateFunction;
                StatusUpdateFunction(this._EventSenderComponent);

                // Added to the engine's DefaultScreen, as the receiver is.
                this._EventSenderComponent.AddComponent(RENRORIXGameEngine.DefaultScreen);
            }
        }

        public override void StatusUpdateFunction(GameComponent gc)
        {
            if (gc is RENRORIX.Component.EventSenderComponent)
            {
                // EndStatus closes the proof-of-play entry and ClearStatus opens one. Opening
                // reads ParentItem and its ParentItem, so both must be set while logging is on.
                switch (gc.StatusCode)
                {
                    case RENRORIX.Contracts.StatusCodes.EndStatus:
                        if (LogContentPlay)
                        {
                            _ProofOfPlayLog.WriteItemEndLog(Name);
                        }
                        break;

                    case RENRORIX.Contracts.StatusCodes.ClearStatus:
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
