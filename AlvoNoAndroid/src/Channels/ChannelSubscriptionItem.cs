using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Common.DataManagement;
using Common.Engine;
using ContentManager.DataModel;
using RENRORIX.Contracts;
using RENRORIX.RENRORIXDownload.Deployments;

namespace AlvoNo.Channels
{
    /// <summary>
    /// This class handles the data bucket item for invoking channel group event names.
    /// The item looks up its channel subscription in the deployment data model and
    /// hands it to a ChannelSubscriptionComponent.
    /// </summary>
    public class ChannelSubscriptionItem : AlvoNoContentItem
    {
        #region Data Member Variables

        private const string TypeName = "ChannelSubscriptionItem";

        /// <summary>
        /// The unique Id of the channel subscription object in the data model.
        /// </summary>
        private String _SubscriptionId;

        /// <summary>
        /// Just the parsed _SubscriptionId can be used to lookup the subscription object in the DataModel.
        /// However, the channel deployment ID is also needed to prevent two or more subscriptions that exist
        /// in different deployments from accidentally referencing the same channel subscription.
        /// </summary>
        private String _ChannelDeploymentId;

        /// <summary>
        /// The member variable _Component is considered the 'brains' of this attribute item.  The _Component
        /// will contain a reference to the correct ContentManager.DataModel.Subscription object found in the data model.
        /// </summary>
        private ChannelSubscriptionComponent _Component;
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="gameScreen"></param>
        /// <param name="parent"></param>
        /// <param name="notify"></param>
        /// <param name="mgr"></param>
        public ChannelSubscriptionItem(IGameScreen gameScreen, IContentItem parent, IContentItemNotify notify, IMCPContentMgr mgr)
            : base(gameScreen, parent, notify, mgr)
        {
            this.ContentItemCategory = ContentItemCategories.IOEVENT_ContentItem;
        }
        #endregion

        #region Method override for IClonableGC

        public override IMCPGameComponent GetComponent()
        {
            return this._Component;
        }

        #endregion

        #region Methods
        /// <summary>
        /// This method WILL be called to initialize the content object the first time or when AlterContent() is
        /// called and at least one Attribute has changed.  the key in the dictionary is the attribute name and the value is the value of the attribute
        /// </summary>
        /// <param name="attributelist">List of attributes</param>
        /// <returns>The parsing result status</returns>
        public override ParseAttributeStatus Initialize(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            ParseAttributeStatus result = ParseAttributeStatus.Success;
            this.ResetSortedAttributes();

            // Create a new component which essentially is the brains of this attribute item
            this._Component = new ChannelSubscriptionComponent(this.AttachedScreen, this._ContentMgr)
            {
                DataHelper = this.DataHelper
            };

            // The loop stops at the first attribute that returns Failed; later attributes are not
            // parsed, but the component above already exists so CHANNEL* cases never dereference
            // null.
            for (int i = 0; i < attributelist.Count && result != ParseAttributeStatus.Failed; i++)
            {
                IScriptAttribute attrib = attributelist.ElementAt(i).Value;
                // Keys are upper-cased here so that the case labels in ParseAttribute match
                // regardless of how the script spelled them.
                result = this.ParseAttribute(attributelist.ElementAt(i).Key.ToUpper(), attrib);
            }

            // Apply default attributes
            if (String.IsNullOrEmpty(this.Name))
            {
                this.Name = System.Guid.NewGuid().ToString();
            }

            // This runs after all attributes are parsed because the data model lookup needs both
            // _SubscriptionId and _ChannelDeploymentId, which may arrive in any order.
            this.ProcessSortedAttributes();
            return result;
        }

        /// <summary>
        /// This method WILL be called to alter the content object and at least one Attribute has changed. This will not reset() the content object, it will see what has changed and make just those updates. the key in the dictionary is the attribute name and the value is the value of the attribute
        /// </summary>
        /// <param name="attributelist">List of attributes</param>
        /// <returns>The parsing result status</returns>
        public override ParseAttributeStatus Alter(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            // Alter starts at PartialSuccess, so an empty attribute list reports PartialSuccess
            // rather than Success.
            ParseAttributeStatus result = ParseAttributeStatus.PartialSuccess;
            this.ResetSortedAttributes();

            for (int i = 0; i < attributelist.Count && result != ParseAttributeStatus.Failed; i++)
            {
                IScriptAttribute attrib = attributelist.ElementAt(i).Value;
                String attribName = attributelist.ElementAt(i).Key;

                // NAME is skipped so an alter never renames an item; unlike Initialize, keys here
                // are passed through without upper-casing, so only keys already in upper case
                // reach the named cases.
                if (attribName != "NAME")
                {
                    result = this.ParseAttribute(attribName, attrib);
                }
            }
            this.ProcessSortedAttributes();

            return result;
        }

        /// <summary>
        /// Overridden to run ProcessDataModel() when all of the key parsing variables have been
        /// initialized.
        /// </summary>
        protected override void ProcessSortedAttributes()
        {
            // The lookup runs only once per component: after a subscription is linked, later Alter
            // calls leave it in place even if the GUID or channel id attributes change.
            if ((null != this._Component) && 
                (null == this._Component.Subscription) && 
                (!String.IsNullOrEmpty(this._SubscriptionId)) &&
                (!String.IsNullOrEmpty(this._ChannelDeploymentId)) )
            {
                this.ProcessDataModel();
            }
            base.ProcessSortedAttributes();
        }

        /// <summary>
        /// This method WILL be called to transition the content object from one pass to the next. the key in the dictionary is the attribute name and the value is the value of the attribute
        /// </summary>
        /// <param name="attributelist">List of attributes</param>
        /// <returns>The parsing result status</returns>
        public override ParseAttributeStatus Transition(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            return ParseAttributeStatus.Success;
        }

        /// <summary>
        /// Parses a single attribute of this item
        /// </summary>
        /// <param name="attribname">Name of the attribute</param>
        /// <param name="attribvalue">Actual value of the attribute.</param>
        /// <returns>Process result status</returns>
        public override ParseAttributeStatus ParseAttribute(String attribname, IScriptAttribute attribvalue)
        {
            ParseAttributeStatus result = ParseAttributeStatus.NotProcessed;

            switch (attribname)
            {
                case "NAME":
                    {
                        // The name is stored upper-cased; a null value clears it, and Initialize
                        // then replaces it with a GUID.
                        this.Name = attribvalue.Value != null ? attribvalue.Value.ToUpper() : null;
                        break;
                    }
                case "CHANNELSUBSCRIPTIONGUID":
                    {
                        this._SubscriptionId = attribvalue.Value;
                        break;
                    }
                case "CHANNELEVENTNAME":
                    {
                        // These cases write straight into _Component, so ParseAttribute must not
                        // be called before Initialize has created it.
                        this._Component.StartPlayingChannelEventName = attribvalue.Value;
                        break;
                    }
                case "CHANNELID":
                    {
                        this._ChannelDeploymentId = attribvalue.Value;
                        break;
                    }
                case "CHANNELDONEEVENTNAME":
                    {
                        // The same value feeds both the group id and the done event name.
                        this._Component.ChannelGroupId = attribvalue.Value;
                        this._Component.ChannelGroupDoneEventName = attribvalue.Value;
                        break;
                    }
                case "CHANNELREFERENCEID":
                    {
                        this._Component.ChannelReferenceId = attribvalue.Value;
                        break;
                    }
                case "TYPE":
                    {
                        // TYPE is accepted and ignored so it does not fall through to
                        // ParseCustomAttribute.
                        break;
                    }
                default:
                    {
                        result = this.ParseCustomAttribute(attribname, attribvalue);
                        break;
                    }
            }
            return result;
        }



        /// <summary>
        /// Parses an attribute that is not handled by ParseAttribute().
        /// </summary>
        /// <param name="name">Name of the attribute</param>
        /// <param name="attribute">Actual value of the attribute.</param>
        /// <returns>Process result status</returns>
        public override ParseAttributeStatus ParseCustomAttribute(String name, IScriptAttribute attribute)
        {
            return ParseAttributeStatus.Success;
        }

        public override void Dispose()
        {
            // The component is disposed and cleared before the base class so GetComponent returns
            // null afterwards.
            if (null != this._Component)
            {
                this._Component.Dispose();
                this._Component = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// This method will be called to initialize the MVC model/data associated for
        /// this attribute item and its corresponding component.  If the deployment data model
        /// is not available yet, wait for it with a call to SubscribeToDataModelEvent().
        /// And if the data model does contain the subscription, then initialize the _Component with
        /// a subscription object.
        /// </summary>
        private void ProcessDataModel()
        {
            CacheDeploymentInfo cacheDeploymentInfo = this.DataHelper.GetDeploymentInfo();
            // No deployment info yet means the model is not loaded; the item waits for the model
            // event and retries from its callback instead of failing.
            if (cacheDeploymentInfo == null)
            {
                this.SubscribeToDataModelEvent();
                return;
            }
            Guid subscriptionGuid;
            // A value that is not a GUID is logged and the item stays unlinked; nothing retries
            // unless attributes are processed again.
            if (Guid.TryParse(this._SubscriptionId, out subscriptionGuid))
            {
                Subscription subscriptionToLink = null;
                int subscriptionIndex = 0;
                // Either a missing machine or a machine without subscriptions yields null, and the
                // lifted comparison below is then false, so the loop body never runs.
                List<Subscription> subscriptions = cacheDeploymentInfo.DataModel.FindMachineByName(cacheDeploymentInfo.DeployMachineName)?.Subscriptions?.ToList();
                // subscriptionIndex keeps its value after the loop, so on a match it is the
                // position of the linked subscription in the machine's list.
                for (; subscriptionIndex < subscriptions?.Count; subscriptionIndex++)
                {
                    // Both the GUID and the deployment id must match; the deployment id comparison
                    // ignores case, e.g. "abc" matches "ABC".
                    if (subscriptionGuid.Equals(subscriptions[subscriptionIndex].UniqueId)
                        && _ChannelDeploymentId.Equals(subscriptions[subscriptionIndex].DeploymentId, StringComparison.CurrentCultureIgnoreCase))
                    {
                        subscriptionToLink = subscriptions[subscriptionIndex];
                        break;
                    }
                }

                if (null != subscriptionToLink)
                {
                    //----------------------
                    // The model was found correctly 
                    //----------------------
                    try
                    {
                        this._Component.Subscription = subscriptionToLink;
                        // The index is set before InitializeComponent so the component has both
                        // values when it initializes.
                        this._Component.SubscriptionIndex = subscriptionIndex;
                        this._Component.InitializeComponent();
                        this._Component.RetrieveChannelDeployment();
                    }
                    catch (Exception ex)
                    {
                        this._Log.Error(
                            $"{ChannelSubscriptionItem.TypeName}.{nameof(ProcessDataModel)}: Error initializing {nameof(ChannelSubscriptionComponent)} or retrieving channel deployment.  "
                            + $"{nameof(this._SubscriptionId)}='{this._SubscriptionId}'; {nameof(this._ChannelDeploymentId)}='{this._ChannelDeploymentId}'", ex);
                    }
                }
                else
                {
                    //----------------------
                    // A channel subscription could not be found in the deployment data model
                    //----------------------
                    this._Log.Error($"{ChannelSubscriptionItem.TypeName}.{nameof(ProcessDataModel)}: A channel {nameof(Subscription)} with unique Id '{this._SubscriptionId}' could not "
                        + $"be found in the deployment data model.");
                }

            }
            else
            {
                this._Log.Error(
                $"{ChannelSubscriptionItem.TypeName}.{nameof(this.ProcessDataModel)}: Failed to convert {nameof(this._SubscriptionId)} to a {nameof(Guid)}.  Therefore a lookup cannot be "
                + $"performed to find a corresponding {nameof(Subscription)} in the deployment data model.  {nameof(this._SubscriptionId)}='{this._SubscriptionId}'");
            }
        }



        /// <summary>
        /// Subscribes to the RENRORIXSystemEvent that will be triggered when the deployment data model
        /// has been updated.
        /// </summary>
        private void SubscribeToDataModelEvent()
        {
            String renrorixEventkey = null;

            String deployMachine = null;
            // Without a DeployMachine variable there is no event key to wait on, so the item
            // silently stays unlinked.
            if (this.DataHelper.Variables.TryGet("DeployMachine", out deployMachine))
            {
                // The event key is per machine, e.g. machine "M1" gives "DSMDataModel_M1".
                renrorixEventkey = "DSMDataModel_" + deployMachine;
            }

            if (String.IsNullOrEmpty(renrorixEventkey))
            {
                return;
            }
            IMCPSystemEvent e;
            RENRORIXGameEngine.RENRORIXSystemEventNotify.Subscribe(renrorixEventkey, out e);

            if (null == e) return;

            RENRORIXSystemEventCollection events = new RENRORIXSystemEventCollection();
            events.Add(e);

            // The callback removes its own registration before retrying so the retry, which may
            // register again when the model is still missing, does not collide with the old entry.
            this._Component.ECHelper.Add("DataModelEventCollection", events,
                delegate (IMCPSystemEventCollection sec)
                {
                    this._Component.ECHelper.Remove("DataModelEventCollection");
                    this.ProcessDataModel();
                });
        }
        #endregion
    }
}
