using System;
using RENRORIX.Contracts;
using RENRORIX;
using System.Collections.Concurrent;
using System.Linq;
using LocationServices.Behaviors;
using Microsoft.Xna.Framework.Input.Touch;
using ZalvaTro.Contracts.Players;

namespace LocationServices
{
    public abstract class LocationServicesBaseContentItem : BaseContentItem
    {
        protected IBehaviorManager _BehaviorManager;
        public override IBehaviorManager Manager
        {
            get
            {
                // Created lazily on first access, so the component must exist by then; later
                // changes to the component are not picked up.
                if (null == _BehaviorManager)
                {
                    _BehaviorManager = new LocationServices.Behaviors.BehaviorManager
                    {
                        NotifyItem = _Notify,
                        Services = RENRORIXGameEngine.RENRORIXLocalServiceProvider,
                        Component = GetComponent() as LocationServicesBaseComponent,
                        Handler = ScriptHandler,
                        TextResolverLocal = ItemTextResolver
                    };
                }
                return _BehaviorManager;
            }
        }

        public override ParseAttributeStatus Alter(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            ParseAttributeStatus status = ParseAttributeStatus.ERROR;

            ResetSortedAttributes();

            // Parsing stops at the first INVALID attribute, and the method returns the status of
            // the last attribute parsed, not the worst one.
            for (int i = 0; i < attributelist.Count && status != ParseAttributeStatus.INVALID; i++)
            {
                var attrib = attributelist.ElementAt(i).Value;
                string attribname = attributelist.ElementAt(i).Key.ToUpper();

                // A rename is not allowed during Alter, so NAME is skipped here.
                if (attribname != "NAME")
                {
                    status = ParseAttribute(attribname, attrib);
                }
            }

            ProcessSortedAttributes();

            // Play behaviours run after all attributes are processed, and only when this alter set
            // contains PLAYBEHAVIORS.
            if (attributelist.Any(a => a.Key.Equals("PLAYBEHAVIORS")))
            {
                TriggerPlayBehavior();
            }

            return status;
        }

        protected void TriggerPlayBehavior()
        {
            var component = GetComponent() as LocationServicesBaseComponent;
            if (component != null)
            {
                component.TriggerPlayBehavior();
            }
        }

        #region Constructors
        public LocationServicesBaseContentItem(RENRORIX.Contracts.IGameScreen gameScreen, IContentItem parent, IContentItemNotify notify, IMCPContentMgr mgr)
          : base(gameScreen, parent, notify, mgr)
        {
        }
        #endregion

        #region IItemInspector Interface

        public override ParseAttributeStatus Transition(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            return ParseAttributeStatus.IGNORED;
		}

		public override ParseAttributeStatus Initialize(ConcurrentDictionary<string, IScriptAttribute> attributelist)
		{
			// Loop through all Attributes.
			ParseAttributeStatus status = ParseAttributeStatus.IGNORED;
            ResetSortedAttributes();

            IScriptAttribute val;
            if (attributelist.TryGetValue("NAME", out val))
            {
                Name = val.Value;
                status = ParseAttributeStatus.PARSED;
            }

            // NAME is parsed a second time in this loop and is then uppercased, which overrides
            // the raw value set above.
            for (int i = 0; (i < attributelist.Count) && (status != ParseAttributeStatus.INVALID); i++)
			{
				// Get the next attribute.
				var attrib = attributelist.ElementAt(i).Value;
				// Keys are uppercased here, so Initialize matches attribute names
				// case-insensitively, as Alter does.
				status = ParseAttribute(attributelist.ElementAt(i).Key.ToUpper(), attrib);
			}

			// A GUID name keeps an unnamed item from clashing with other named items in the
			// catalog.
			if (string.IsNullOrEmpty(_Name))
			{
				// This can happen if the data type and name are not specified when calling the script that creates this item. 
				// In this case, we don't know how to parse things like visual attributes so we'll assign a random name 
				// If the associated data is not provided, no resource will be found, so the item will 
				// simply not show up on the screen. Since the item will be discarded at will by the garbage collector then
				// it's ok to use a random name to make sure it won't conflict with any other named item already stored in the catalog
				// (another item originally having the exact same name would are likely to cause issues unless it has been properly destroyed (and removed from the item catalog) at this time.
				_Name = Guid.NewGuid().ToString();
			}

			ProcessSortedAttributes();
			return status;
		}

		public override ParseAttributeStatus ParseAttribute(string attribname, IScriptAttribute attribvalue)
		{
			var status = ParseAttributeStatus.INVALID;
			switch (attribname)
			{
				case "PARENT":
					status = ParseAttributeStatus.PARSED;
					break;

				case "NAME":
                    Name = attribvalue.Value.ToUpper();
					status = ParseAttributeStatus.PARSED;
					break;

				case "FRIENDLYNAME":
                    _FriendlyName = attribvalue.Value;
					status = ParseAttributeStatus.PARSED;
					break;

				case "FORMATGUID":
                    _FormatGuid = attribvalue.Value;
					status = ParseAttributeStatus.PARSED;
					break;

				case "QUALIFICATION":
                    status = ParseAttributeStatus.PARSED;
					break;

                case "LOGCONTENTPLAY":
                    bool logContent;
                    if (!bool.TryParse(attribvalue.Value, out logContent))
                    {
                        // A value that is not a boolean leaves the status INVALID, which stops
                        // parsing in the caller.
                        break;
                    }
                    _LogContentPlay = logContent;
                    status = ParseAttributeStatus.PARSED;
                    break;

                case "PLAYBEHAVIORS":
                    Manager.SetPlayBehaviors(attribvalue.Value);
                    var component = GetComponent() as LocationServicesBaseComponent;
                    if (component != null)
                    {
                        // The component clears its once-only flag so the new play behaviours can
                        // run.
                        component.PlayTriggersUpdated();
                    }
                    status = ParseAttributeStatus.PARSED;
                    break;

                case "CLICKBEHAVIORS":
                    Manager.SetClickBehaviors(attribvalue.Value);
                    status = ParseAttributeStatus.PARSED;
                    break;

                default:
					status = ParseCustomAttribute(attribname, attribvalue);
						break;
			}
			return status;
		}

        public override void Dispose()
        {
            LocationServicesBaseComponent component = GetComponent() as LocationServicesBaseComponent;

            if (LogContentPlay && _ProofOfPlayLog != null)
            {
                _ProofOfPlayLog.WriteItemEndLog(Name);
            }

            if (_BehaviorManager != null)
            {
                _BehaviorManager.Dispose();
                _BehaviorManager = null;
            }

            if (component != null)
            {
                // The item owns its component, so disposing the item also disposes the component
                // and stops its geofencing.
                component.Dispose();
            }
            base.Dispose();
        }
        #endregion
    }
}
