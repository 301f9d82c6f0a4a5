/*
 * Abstract content item that parses the script attributes shared by push notification items and
 * passes unknown ones to ParseCustomAttribute. Initialize and Alter both reset the sorted
 * attributes, parse attribute by attribute until one fails, and then call ProcessSortedAttributes.
 * The behavior manager is built on first use. Dispose writes the end log, disposes the manager and
 * the component, then calls the base.
 */
using ZalvaTro.Contracts.Players;
using RENRORIX;
using RENRORIX.Contracts;
using System;
using System.Linq;
using System.Collections.Concurrent;

namespace PushNotificationPluginAndroid
{
	public abstract class PNBaseContentItem : BaseContentItem
	{
		protected IBehaviorManager _BehaviorManager;
		public virtual IBehaviorManager Manager {
			get {
				if(_BehaviorManager == null)
				{
					// Needs a non-null RENRORIXGameEngine. Component is null when GetComponent
					// doesn't return a PNComponent.
					_BehaviorManager = new Behaviors.BehaviorManager()
					{ 
						NotifyItem = this._Notify, Services = this.RENRORIXGameEngine.RENRORIXLocalServiceProvider, Component = this.GetComponent() as PNComponent,
						Handler = this.ScriptHandler, TextResolverLocal = this.ItemTextResolver
					};
				}
				
				return _BehaviorManager;
			}
		}

		public override ParseAttributeStatus Alter(ConcurrentDictionary<string, IScriptAttribute> attributelist)
		{
			// An empty list returns Invalid.
			ParseAttributeStatus result = ParseAttributeStatus.Invalid;
			this.ResetSortedAttributes();
			// Stops after the first Failed, so the returned status comes from the last attribute
			// parsed. For {FRIENDLYNAME, LOGCONTENTPLAY="yes"} the loop ends with Failed.
			for(int i = 0; (i < attributelist.Count) && (result != ParseAttributeStatus.Failed); ++i)
			{
				IScriptAttribute attributevalue = attributelist.ElementAt(i).Value;
				string attributename = attributelist.ElementAt(i).Key.ToString();
				// NAME is skipped, so Alter never renames the item. Unlike Initialize, keys are
				// matched without uppercasing.
				if(attributename != "NAME")
				{
					result = this.ParseAttribute(attributename, attributevalue);
				}
			}

			/// Completing any local object @ attribute processing prior to evaluation for any post 'work' on execution
			this.ProcessSortedAttributes ();

			// PLAYBEHAVIORS has already reset the component's run flag during parsing, so the play
			// behavior runs again after the alteration.
			if(attributelist.Any(a => a.Key.Equals("PLAYBEHAVIORS")))
			{
				TriggerPlayBehavior();
			}

			
			return result;
		}
		
		protected void TriggerPlayBehavior()
		{
			PNBaseComponent component = this.GetComponent() as PNBaseComponent;
			if(component != null)
			{
				component.TriggerPlayBehavior();
			}

		}

		public PNBaseContentItem( IGameScreen gameScreen, IContentItem parent, IContentItemNotify notify, IMCPContentMgr mgr) : base( gameScreen, parent, notify, mgr)
		{
		}

		public override ParseAttributeStatus Initialize(ConcurrentDictionary<string, IScriptAttribute> attributelist)
		{
			// Starts as MissingRequiredAttribute, but the loop below overwrites it. With no NAME,
			// {FOO} ends with whatever ParseCustomAttribute returns.
			ParseAttributeStatus result = ParseAttributeStatus.MissingRequiredAttribute;

			this.ResetSortedAttributes();

			IScriptAttribute tempvalue;
			if(attributelist.TryGetValue("NAME", out tempvalue))
			{
				Name = tempvalue.Value;
				result = ParseAttributeStatus.Success;
			}

			for(int i = 0; (i < attributelist.Count) && (result != ParseAttributeStatus.Failed); ++i)
			{
				IScriptAttribute attributevalue = attributelist.ElementAt(i).Value;
				// NAME is parsed here again through the setter, after the direct assignment above.
				result = this.ParseAttribute(attributelist.ElementAt(i).Key.ToUpper(), attributevalue);
			}
			
			if(string.IsNullOrEmpty(_Name))
			{
				// The field is set directly, bypassing the Name setter, so no ContentItemNameAdded
				// notification is sent for a generated name.
				_Name = Guid.NewGuid().ToString();
			}

			/// Completing any local object @ attribute processing prior to evaluation for any post 'work' on execution
			this.ProcessSortedAttributes ();

			return result;
		}


		public override ParseAttributeStatus ParseAttribute(string attribname, IScriptAttribute attribvalue)
		{
			ParseAttributeStatus result = ParseAttributeStatus.Failed;

			switch(attribname) 
			{
				case "PARENT":
					result = ParseAttributeStatus.Success;
					break;
				case "NAME":
					Name = attribvalue.Value.ToUpper();
					result = ParseAttributeStatus.Success;
					break;
				case "FRIENDLYNAME":
					_FriendlyName = attribvalue.Value;
					result = ParseAttributeStatus.Success;
					break;
				case "FORMATGUID":
					_FormatGuid = attribvalue.Value;
					result = ParseAttributeStatus.Success;
					break;
				case "QUALIFICATION":
					result = ParseAttributeStatus.Success;
					break;
				case "LOGCONTENTPLAY":
					bool val = false;
					// Accepts "true" or "false" in any case. A value such as "yes" leaves Failed,
					// which ends the Initialize and Alter loops.
					if(!bool.TryParse(attribvalue.Value, out val))
					{
						break;
					}
					_LogContentPlay = val;
					result = ParseAttributeStatus.Success;
					break;
				case "PLAYBEHAVIORS":
					Manager.SetPlayBehaviors(attribvalue.Value);
					PNBaseComponent component = this.GetComponent() as PNBaseComponent;
					if(component != null)
					{
						// Clears the component's run flag so the new play behaviors can fire.
						component.PlayTriggersUpdated();
					}
					result = ParseAttributeStatus.Success;
					break;
				case "CLICKBEHAVIORS":
					Manager.SetClickBehaviors(attribvalue.Value);
					result = ParseAttributeStatus.Success;
					break;
				default:
					result = ParseCustomAttribute(attribname, attribvalue);
					break;
			}
			return result;
		}

		public override void Dispose()
		{
			// The component is fetched before base.Dispose clears the item's references.
			PNBaseComponent gameComponent = this.GetComponent() as PNBaseComponent;
			
			if ( this.LogContentPlay && _ProofOfPlayLog != null)
			{			
				_ProofOfPlayLog.WriteItemEndLog( this.Name);
			}
			
			if(_BehaviorManager != null)
			{
				_BehaviorManager.Dispose();
				_BehaviorManager = null;
			}

			if(gameComponent != null)
			{
				// Disposing the component also detaches its behavior delegates.
				gameComponent.Dispose();
			}
			

			base.Dispose ();
		}
	}
}
