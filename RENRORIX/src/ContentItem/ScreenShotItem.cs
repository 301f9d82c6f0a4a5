/*
 * Script content item that shows a screenshot component. The constructor builds the component from
 * the attached screen, the content manager and the scaler. Initialize runs the base setup and then
 * marks the component initialized. During parsing, two attribute names trigger component actions
 * at once, and custom transitions are always deferred to other handling.
 */
using Common.Component;
using RENRORIX.Behaviors;
using RENRORIX.Contracts;

namespace RENRORIX.ContentItem
{
	public class ScreenShotItem : ScreenContentItem
	{
		protected ScreenShotComponent _ScreenShotComponent;

		public ScreenShotItem(IGameScreen gameScreen, IContentItem parent, IContentItemNotify notify, IMCPContentMgr mgr)
			: base(gameScreen, parent, notify, mgr)
		{
			// Creation is skipped if the field is already set, so an existing component is kept.
			if (_ScreenShotComponent != null)
				return;
			// The `as` cast passes null when the scaler is not a PanelScaler.
			_ScreenShotComponent = new ScreenShotComponent(AttachedScreen, _ContentMgr, Scaler as PanelScaler);
		}

		public override ParseAttributeStatus Initialize(System.Collections.Concurrent.ConcurrentDictionary<string, IScriptAttribute> attributelist)
		{
			var status = base.Initialize(attributelist);
			// Initialized is set only after the base initialization has returned.
			if (_ScreenShotComponent != null)
				_ScreenShotComponent.Initialized = true;

			return status;
		}

		/// <summary>
		/// Only TAKESCREENSHOT and CLEARSCREENSHOT run an action and report success; an unknown
		/// name reports NOT_PARSED, and an empty value InvalidAttribute.
		/// </summary>
		public override ParseAttributeStatus ParseCustomAttribute(string name, IScriptAttribute attribute)
		{
			var status = ParseAttributeStatus.InvalidAttribute;

			if (!ValidAttributeValue(GetType().ToString(), name, attribute))
			{
				return status;
			}

			// Names are matched exactly as written, so a lowercase name falls to NOT_PARSED.
			switch (name)
			{
				case "TAKESCREENSHOT":
					// The screenshot is taken while the attribute is being parsed, not at a later
					// render step.
					_ScreenShotComponent.TakeScreenShot();
					status = ParseAttributeStatus.AttributeSuccessfullyParsed;
					break;
				case "CLEARSCREENSHOT":
					_ScreenShotComponent.ClearScreenShot();
					status = ParseAttributeStatus.AttributeSuccessfullyParsed;
					break;
				default:
					status = ParseAttributeStatus.NOT_PARSED;
					break;
			}
			return status;
		}

		public override IMCPGameComponent GetComponent()
		{
			return _ScreenShotComponent;
		}

		public override ParseAttributeStatus ProcessCustomTransition(string effect, System.Collections.Concurrent.ConcurrentDictionary<string, IScriptAttribute> attributelist)
		{
			// No transition effect is handled here; every effect gets the deferred status.
			return ParseAttributeStatus.DeferedAttributeParsing;
		}
	}
}
