/*
 * A script-driven content item that owns a push notification component and configures it from
 * attribute dictionaries. Initialize and Alter both reset the base class's sorted attributes, then
 * pass entries to ParseAttribute until one fails, then call ProcessSortedAttributes.
 * ProcessSortedAttributes pushes the enabled, persistence, touch and initial subscription settings
 * into the component before handing over to the base. Those settings live in fields that persist
 * between calls, so an Alter naming a single attribute still re-sends the values set earlier.
 * GetComponent exposes the component built in the constructor.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using RENRORIX;
using RENRORIX.Contracts;

namespace PushNotificationPluginAndroid
{
	public class PNContentItem : PNBaseContentItem
	{
        protected PNComponent _PNComponent;
        /// <summary>
        /// INITIALSUBSCRIPTIONLIST replaces this list as a whole; it starts empty, so the component
        /// gets a list even when that attribute is never given.
        /// </summary>
        private List<string> _InitialSubscriptions = new List<string>();
        /// <summary>
        /// These flags stay false until a matching attribute parses successfully.
        /// </summary>
        private bool _Enabled = false;
        private bool _SubscriptionsPersistent = false;
        private bool _TriggerInteractivityOnTouch = false;

        #region Public Override Functions
        public override ParseAttributeStatus Alter(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            ParseAttributeStatus r = ParseAttributeStatus.Undone;

            this.ResetSortedAttributes();

            // The loop stops after the first Failed status. r holds only the last attribute's
            // status, so an earlier Undone or Unknown is overwritten, and an empty dictionary
            // returns Undone.
            for (int i = 0; i < attributelist.Count && r != ParseAttributeStatus.Failed; i++)
            {
                IScriptAttribute attribute = attributelist.ElementAt(i).Value;
                string name = attributelist.ElementAt(i).Key.ToUpper();

                // NAME is skipped here, so an item keeps the name it received in Initialize.
                if (name != "NAME")
                {
                    r = ParseAttribute(name, attribute);
                }
            }

            this.ProcessSortedAttributes();

            // This key check is case-sensitive, unlike the upper-cased names passed to
            // ParseAttribute. Only the exact key "PLAYBEHAVIORS" triggers playback, and it runs
            // after the component has been re-initialized.
            if (attributelist.Any(a => a.Key.Equals("PLAYBEHAVIORS")))
            {
                this.TriggerPlayBehavior();
            }
            return r;
        }

        public override IMCPGameComponent GetComponent()
        {
            return this._PNComponent;
        }
        #endregion

		#region Public Non-Override Functions
        public PNContentItem(IGameScreen gameScreen, IContentItem parent, IContentItemNotify notify, IMCPContentMgr mgr):
            base(gameScreen, parent, notify, mgr)
		{
            // The component is created once per item, and GetComponent returns this same instance.
            this._PNComponent = new PNComponent(this.AttachedScreen, mgr);
		}

		public override ParseAttributeStatus Initialize(ConcurrentDictionary<string, IScriptAttribute> attributelist)
		{
            ParseAttributeStatus r = ParseAttributeStatus.Unknown;

            this.ResetSortedAttributes();

			IScriptAttribute attribute;
			// The exact-key lookup sets Name before the loop. The loop still passes NAME to
			// ParseAttribute, and that status replaces Completed.
			if (attributelist.TryGetValue("NAME", out attribute))
			{
				this.Name = attribute.Value;
				r = ParseAttributeStatus.Completed;
			}

			for (int i = 0; i < attributelist.Count && r != ParseAttributeStatus.Failed; i++)
			{
				attribute = attributelist.ElementAt(i).Value;

				r = ParseAttribute(attributelist.ElementAt(i).Key.ToUpper(), attribute);
			}

			// An item left without a name, for example when no NAME attribute is given, gets a
			// random GUID string.
			if (String.IsNullOrEmpty(this._Name))
			{
				this._Name = Guid.NewGuid().ToString();
			}

			this.ProcessSortedAttributes();

			return r;
		}
        #endregion

		#region Protected Overridable Virtual Functions
        public override ParseAttributeStatus ParseCustomAttribute(string name, IScriptAttribute attribute)
		{
            ParseAttributeStatus result = ParseAttributeStatus.Undone;

            // A value rejected by the validator returns Undone and leaves every field untouched.
            if (!ValidAttributeValue(this.GetType().ToString(), name, attribute))
            {
                return result;
            }

            switch (name)
            {
                case "ENABLED":
                    bool enabledValue = false;
                    // Boolean.TryParse accepts "true" or "false" in any letter case. Other text
                    // such as "1" or "yes" keeps the old value and returns Undone.
                    if(Boolean.TryParse(attribute.Value, out enabledValue))
                    {
                        this._Enabled = enabledValue;
                        result = ParseAttributeStatus.Completed;
                    }
                    break;
                case "SUBSCRIPTIONSPERSISTENT":
                    bool subscriptionsPersistentValue = false;
                    if (Boolean.TryParse(attribute.Value, out subscriptionsPersistentValue))
                    {
                        this._SubscriptionsPersistent = subscriptionsPersistentValue;
                        result = ParseAttributeStatus.Completed;
                    }
                    break;
                case "INITIALSUBSCRIPTIONLIST":
                    // This always completes; an empty or null value yields an empty list.
                    this._InitialSubscriptions = SubscriptionsHelper.GetSubscriptionsFromString(attribute.Value);
                    result = ParseAttributeStatus.Completed;
                    break;
                case "TRIGGERTOUCHONNOTIFICATION":
                    bool triggerTouchValue = false;
                    if (Boolean.TryParse(attribute.Value, out triggerTouchValue))
                    {
                        this._TriggerInteractivityOnTouch = triggerTouchValue;
                        result = ParseAttributeStatus.Completed;
                    }
                    break;
                default:
                    // Unknown reports that this class does not handle the name.
                    result = ParseAttributeStatus.Unknown;
                    break;
            }

			return result;
		}

        protected override void ProcessSortedAttributes()
        {
            if(this._PNComponent != null)
            {
                // The full current state is sent on every call, so each Alter re-initializes the
                // component with the accumulated values.
                this._PNComponent.InitializePushNotifications(this.Manager, this._Enabled, this._InitialSubscriptions, this._SubscriptionsPersistent, this._TriggerInteractivityOnTouch);
            }

            base.ProcessSortedAttributes();
        }
        #endregion
	}
}
