using AlvoNo.Behaviors.Players;
using AlvoNo.Labeling;
using AlvoNo.Wayfinding.Popups;
using Common.Component.Labeling;
using Common.DataManagement;
using Common.Engine;
using ContentManager.DataModel;
using ContentManager.DataModel.Wayfinding;
using RENRORIX;
using RENRORIX.Component;
using RENRORIX.Contracts;
using RENRORIX.RENRORIXDownload.Deployments;
using Microsoft.Xna.Framework.Input;
using Signage.Contents;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace AlvoNo.Wayfinding
{
    /// <summary>
    /// Region item that hosts the wayfinding component, forwards script commands to it and writes
    /// proof-of-play entries from its status codes.
    /// </summary>
    public class WayfindingItem : AlvoNoScreenContentItem
    {
        #region Fields

        /// <summary>Wayfinding component.</summary>
        private WayfindingComponent _Component;

        /// <summary>General Content Guid to match in the DeploymentMachine data model state.</summary>
        private string _GeneralContentGuid;

        /// <summary>Query Container which holds data that can be used in the URL argument to determine what is actually selected in the Way application.</summary>
        private QueryContainer _Arguments;

        /// <summary>The MapContent pulled from the DeploymentData.</summary>
        private MapContent _MapContent;

        #endregion

        #region IScriptHandlerAccessor Implementation

        public override ZalvaTro.Contracts.Players.IScriptHandler ScriptHandler
        {
            get
            {
                if (_ScriptHandler == null)
                {
                    // Parent handler is optional; without a parent the content handler is created
                    // with a null region handler.
                    ZalvaTro.Contracts.Players.IScriptHandler regionScriptHandler = (ParentItem != null) ? ParentItem.ScriptHandler : null;

                    ZalvaTro.Contracts.Players.IContentPlayer player = new WayFindingPlayerImpl(this);
                    player.FriendlyName = FriendlyName;

                    // Created lazily on first access and marked as owned by this item.
                    _ScriptHandler = new ContentScriptHandler(regionScriptHandler as ZalvaTro.Contracts.Players.IRegionScriptHandler, player);
                    _OwnScriptHandler = true;
                }

                return _ScriptHandler;
            }
            protected set
            {
                _ScriptHandler = value;
            }
        }

        #endregion

        #region Constructors

        public WayfindingItem(IGameScreen gameScreen, IContentItem parent, IContentItemNotify notify, IMCPContentMgr mgr)
           : base(gameScreen, parent, notify, mgr)
        {
            _Component = new WayfindingComponent(AttachedScreen, _ContentMgr, Scaler as PanelScaler);
        }

        #endregion

        #region Methods

        public override IMCPGameComponent GetComponent()
        {
            return _Component;
        }

        public override ParseAttributeStatus Alter(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            // RESETCONTENT only needs to be present as a key; its value is ignored, and the reset
            // runs before the base class applies the rest of the list.
            if (attributelist.ContainsKey("RESETCONTENT"))
            {
                this.ResetContent();
            }

            return base.Alter(attributelist);
        }

        public override ParseAttributeStatus ParseCustomAttribute(string name, IScriptAttribute attribute)
        {
            // We want to use the helper method to assign the custom attribute.
            // We don't want duplicate code.

            ParseAttributeStatus retVal = ParseAttributeStatus.Valid;

            if (!ValidAttributeValue(GetType().ToString(), name, attribute))
            {
                retVal = ParseAttributeStatus.Invalid;
                return retVal;
            }


            switch (name)
            {
                case "GENERALCONTENTGUID":
                    _GeneralContentGuid = attribute.Value;
                    break;
                case "ARGUMENTS":
                    // A fresh container replaces any earlier one, so ARGUMENTS does not merge with
                    // previous pairs.
                    _Arguments = new QueryContainer();

                    try
                    {
                        _Arguments.DbSerializablePairs = attribute.Value; // updates Pairs
                    }
                    catch (System.Runtime.Serialization.SerializationException ex)
                    {
                        // On a deserialization failure the component still receives the assignment
                        // below, so its previous arguments are cleared to null.
                        _Arguments = null;
                        retVal = ParseAttributeStatus.Invalid;
                        _Log.Error(string.Format("WayfindingItem.ParseCustomAttribute: Error deserializing ARGUMENTS attribute value into QueryContainer.Pairs.  attribute.value: {0}", attribute.Value), ex);
                    }

                    _Component.Arguments = _Arguments;
                    break;
                default:
                    // Names other than the two handled here are reported as unsupported so they
                    // can be dealt with elsewhere.
                    retVal = ParseAttributeStatus.UnSupported;
                    break;
            }

            return retVal;
        }

        public override void Dispose()
        {
            _Component?.Dispose();
            _Component = null;

            base.Dispose();
        }

        /// <summary>
        /// Handles the screen transitions.
        /// </summary>
        /// <param name="effect"></param>
        /// <param name="attributelist"></param>
        /// <returns></returns>
        public override ParseAttributeStatus ProcessCustomTransition(string effect, ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            // No custom transition effects are handled; every effect is reported as unsupported.
            ParseAttributeStatus retValue = ParseAttributeStatus.UnSupported;

            return retValue;
        }

        public override void StatusUpdateFunction(GameComponent gc)
        {
            if ((gc is WayfindingComponent))
            {
                switch (gc.StatusCode)
                {
                    case 1: // Load
                        // A load first closes any open play entry before starting a new one, so a
                        // reload without an unload does not leave an entry open. ParentItem and
                        // its parent must both exist when logging is on.
                        if (LogContentPlay)
                        {
                            _ProofOfPlayLog.WriteItemEndLog(Name);
                            _ProofOfPlayLog.WriteItemStartLog(Name, _FriendlyName, ParentItem.Name,
                                ParentItem.ParentItem.Name);
                        }
                        break;
                    case 4: //unload
                        if (LogContentPlay)
                        {
                            _ProofOfPlayLog.WriteItemEndLog(Name);
                        }
                        break;
                    default:
                        // Do Nothing
                        break;
                }
            }

            // Call the base class implementation.
            base.StatusUpdateFunction(gc);
        }

        /// <summary>Gets the Deployment data model using some basic search criteria.  If not found right away, a subscription to future changes to the deployment is established.</summary>
        public void ProcessDataModel()
        {
            // Get the deployment information.
            CacheDeploymentInfo info = DataHelper.GetDeploymentInfo();

            // Failed to load yet...try again when a deployment happens.
            if (info == null)
            {
                // With no deployment yet, a listener is registered and this method runs again when
                // the deployment event fires.
                SubscribeToDataModelEvent();
                return;
            }

            // Attempt to parse a "uid" in the _GeneralContentGuid data member.
            Guid generalContentGuid;
            if (Guid.TryParse(_GeneralContentGuid, out generalContentGuid))
            {
                // Get the DataModel's General Content.
                _MapContent = info.DataModel.FindContentByGuid(generalContentGuid) as MapContent;
            }

            // Reached when the guid does not parse or no MapContent exists with that guid; with an
            // unparsable guid the logged id is the empty Guid.
            if (_MapContent == null)
            {
                _Log.Error(string.Format("WayfindingItem.ProcessDataModel: MapContent with unique Id '{0}' could not be found in the deployment.", generalContentGuid));
                return;
            }

            // Assign the map content to the component.
            _Component.MapContent = _MapContent;

            // If the component has not been initialized.
            if (!_Component.Initialized)
            {
                // Initialize is called only once; later deployments just swap the map content.
                _Component.Initialize();
            }
        }

        /// <summary>Establishes a subscription to future changes to the deployment.</summary>
        public void SubscribeToDataModelEvent()
        {
            // Without the event notifier or a DeployMachine variable no subscription is made, so
            // the map never loads in that case.
            if ((this.AttachedScreen?.Engine?.RENRORIXSystemEventNotify == null) || !DataHelper.Variables.TryGet("DeployMachine", out string deploymentMachine))
            {
                return;
            }

            string eventName = "DSMDataModel_" + deploymentMachine;
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }

            // Subscribe to changes to the deployment when it arrives.
            IMCPSystemEvent sysevent;
            this.AttachedScreen.Engine.RENRORIXSystemEventNotify.Subscribe(eventName, out sysevent);

            // If an event is available to subscribe to.
            if (sysevent != null)
            {
                // Add it to a collection...
                RENRORIXSystemEventCollection eventCollection = new RENRORIXSystemEventCollection();
                eventCollection.Add(sysevent);

                // and link it to a listener.
                _Component.ECHelper.Add("DeploymentField", eventCollection, this.DeploymentChanged);
            }
        }

        /// <summary>
        /// Initializes the Wayfinding map arguments.
        /// </summary>
        /// <param name="args">Arguments to use.</param>
        /// <returns>True if successful. False otherwise.</returns>
        public bool SetWayfindingArgument(string[] args)
        {
            // Returns false and leaves the component's arguments unchanged when no usable
            // key=value pair is found.
            var success = false;

            // Build a query container from the values.
            if ((args != null) && args.Any())
            {
                QueryContainer container = new QueryContainer();

                Dictionary<string, string> keyValuePairs = GetKeyValuePairs(args);

                if ((keyValuePairs != null) && keyValuePairs.Any())
                {
                    container.Pairs = keyValuePairs;
                    _Component.Arguments = container;
                    success = true;
                }
            }

            return success;
        }

        public bool ShowPopup(string regionName, string x, string y, string breadcrumbIndex, string alignment, string offsetX, string offsetY)
        {
            var popupMgr = _Component.PopupManager;

            if (popupMgr == null)
            {
                _Log.Error(string.Format("WayfindingItem.ShowPopup: Property '{0}' returned null.", nameof(WayfindingComponent.PopupManager)));
                return false;
            }

            var popupData = PopupCommandData.Create(regionName, x, y, breadcrumbIndex, alignment, offsetX, offsetY);

            // A null popupData means the arguments could not be turned into a popup; this returns
            // false without calling the manager.
            return ((popupData != null) && popupMgr.ShowPopup(popupData));
        }

        public bool HidePopup(string regionName)
        {
            var popupMgr = _Component.PopupManager;

            if (popupMgr == null)
            {
                _Log.Error(string.Format("WayfindingItem.HidePopup: {0} returned null.", nameof(WayfindingComponent.PopupManager)));
                return false;
            }

            return popupMgr.HidePopup(regionName);
        }

        public bool ClearRoute()
        {
            return (_Component.ClearRoute());
        }

        public bool PauseRoute()
        {
            // With no current floor there is nothing to pause, so the result is false.
            return _Component.CurrentFloor?.PauseRoute() ?? false;
        }

        public bool ResumeRoute()
        {
            return _Component.CurrentFloor?.ResumeRoute() ?? false;
        }

        #endregion

        #region Private/Internal methods

        protected override void ProcessSortedAttributes()
        {
            // These must be set before the data model is processed, because Initialize may run
            // inside ProcessDataModel.
            _Component.DataHelper = this.DataHelper;
            _Component.ItemTextResolver = ItemTextResolver;
            _Component.BehaviorManager = Manager;

            // Map content is looked up only once; after it has been found later attribute passes
            // skip the lookup.
            if (_MapContent == null)
            {
                // Establish a subscription to future changes to the deployment if the data model is not complete.
                ProcessDataModel();
            }

            // Call the base class implementation.
            base.ProcessSortedAttributes();
        }

        /// <summary>Handler for changes to the deployment.</summary>
        private void DeploymentChanged(IMCPSystemEventCollection collection)
        {
            // Remove listener.
            _Component.ECHelper.Remove("DeploymentField");

            // Process the data model.
            ProcessDataModel();
        }

        private Dictionary<string, string> GetKeyValuePairs(string[] args)
        {
            Dictionary<string, string> source = null;

            if ((args != null) && args.Any())
            {
                source = new Dictionary<string, string>();

                foreach (string item in args)
                {
                    if (string.IsNullOrEmpty(item))
                        continue;

                    // Get the index of the '=' character.
                    int delimiterIndex = item.IndexOf('=');
                    // An index of 0 would give an empty key, so entries like "=5" are skipped
                    // along with entries that have no '='.
                    if (delimiterIndex <= 0)
                        continue; // No delimiter found or at the beginning of the string.

                    try
                    {
                        string key = item.Substring(0, delimiterIndex).Trim();
                        // Only the first '=' separates the parts, so "a=b=c" gives key "a" and
                        // value "b=c".
                        string value = item.Substring(delimiterIndex + 1).Trim();

                        // When a key repeats, the first occurrence wins and later ones are
                        // ignored. Keys are compared case-sensitively.
                        if (!source.ContainsKey(key))
                        {
                            source.Add(key, value);
                        }
                    }
                    catch
                    {
                        // String.Substring may throw an exception...ignore it.
                        // We do not want to break the loop.
                    }
                }
            }

            return source;
        }

        #endregion
    }
}
