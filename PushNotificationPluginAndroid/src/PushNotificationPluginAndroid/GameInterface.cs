/*
 * Plugin entry point that makes the push notification content item available to the host.
 * Initialize runs the base setup and builds a content manager of its own from this assembly's
 * resources, using the host's root directory. It then registers PNContentItem under
 * "PushNotification" with the content item depot found in the plugin's service containers. The
 * other lifecycle overrides do no work of their own and report Success.
 */
using RENRORIX;
using RENRORIX.Contracts;
using System.Resources;
using System.Reflection;
using Contracts.Notifications;

namespace PushNotificationPluginAndroid
{
	public class GameInterface : RENRORIX.RENRORIXGameInterface
	{
		const string PushNotificationInterface = "ZALVATROPushNotifiation";
		const string PushNotificationContentItemInterface = "PushNotification";

		public IMCPContentMgr LocalContentManager{
			get{
				return _LocalContentMgr;
			}
		}

		public override string FriendlyName {
			get {
				return "Push Notification Services Plugin";
			}
		}

		public override int Initialize( RENRORIX.Contracts.IPluginServices pluginServices)
		{
			int result = base.Initialize( pluginServices);

			// make sure we have a content manager for basic game interface plugin type interface & basic screen
			IMCPContentMgr contentMgr;
			// Reads resources named "PushNotificationPluginAndroid.Resources" from this assembly.
			// pluginServices.GameScreen.Engine must be non-null.
			var basicContentMgr = new RENRORIX.Engine.RENRORIXContentMgr( pluginServices.GameScreen.Engine.GraphicsDevice, pluginServices.GameScreen.Engine.GameServices, pluginServices.GameScreen.Engine.DebugLogger, Assembly.GetExecutingAssembly (), new ResourceManager ("PushNotificationPluginAndroid.Resources", Assembly.GetExecutingAssembly ()));
			// Uses the host manager's root directory, so relative asset paths resolve the same way
			// in both managers.
			basicContentMgr.RootDirectory = pluginServices.LocalContentManager.RootDirectory;
			contentMgr = basicContentMgr;
			
			_LocalContentMgr = contentMgr;
			
			IContentItemDepot contentItemDistributor = GetContentItemDepot();
			// Without a depot nothing is registered, yet Initialize still returns the base result.
			if(contentItemDistributor != null)
			{
				_Engine.DebugLogger.Info("RegisterContentItem typeof PNContentItem");
				contentItemDistributor.RegisterContentItem(PushNotificationContentItemInterface, typeof(PNContentItem), ContentItemConstructorType.WithScreenParent);
			}

			return result;
		}

		/// <summary>
		/// Looks in the local container first and falls back to the global one. Returns null when
		/// PluginServices or both containers are null.
		/// </summary>
		private IContentItemDepot GetContentItemDepot()
		{
			IContentItemDepot result = null;

			if (this.PluginServices != null)
			{
				if (this.PluginServices.LocalServiceContainer != null)
				{
					result = this.PluginServices.LocalServiceContainer.GetService<IContentItemDepot>();
				}

				if (result == null && this.PluginServices.GlobalServiceContainer != null)
				{
					result = this.PluginServices.GlobalServiceContainer.GetService<IContentItemDepot>();			
				}
			}

			return result;
		}

		public override int LoadContent()
		{
			return (int)RENRORIX.Contracts.ParseAttributeStatus.Success;
		}

		public override int UnloadContent()
		{
			return (int)RENRORIX.Contracts.ParseAttributeStatus.Success;
		}

		/// <summary>
		/// Start this instance.
		/// </summary>
		public override int Start ()
		{
			// The base result is dropped, so Start always reports Success. Stop below does the
			// same.
			base.Start ();
			return (int)RENRORIX.Contracts.ParseAttributeStatus.Success;
		}

		/// <summary>
		/// Stop this instance.
		/// </summary>
		public override int Stop ()
		{
			base.Stop ();
			return (int)RENRORIX.Contracts.ParseAttributeStatus.Success;
		}

		/// <summary>
		///  GameInterface;  Implement if Game Component has other internal functions to call to restart
		///  if no other functions exist, call Initialize, RENRORIXStop & RENRORIXStart
		/// </summary>
		public override int Reset ()
		{
			// Does nothing, so the content manager and the registration from Initialize stay in
			// place.
			return (int)RENRORIX.Contracts.ParseAttributeStatus.Success;
		}

		public override string Description {
			get {
				return "Push Notifiation Services Plugin only contains the necessary content item types for push notification functionality in Android Player.";
			}
		}

		public override bool ContainsAdditionalMenu ()
		{
			return false;
		}

		public override IMenuBase GetMenu (IMCPGameEngine engine)
		{
			return null;
		}
	}
}
