using GPSServices;
using RENRORIX;
using RENRORIX.Contracts;
using RENRORIX.Engine;

namespace GPSServices
{
// *** INHERITANCE/INTERFACE NOTES ***
// Main Interface for plugin into core game engine.

	public class GameInterface : RENRORIXGameInterface
	{

		/// <summary>
		/// Set on each Initialize, so Instance() returns null until the engine has initialized this
		/// plugin and then reflects the most recent call.
		/// </summary>
		static GameInterface _Instance;
		public IMCPContentMgr LocalContentManager { get { return _LocalContentMgr; } }

		public override string FriendlyName { get { return "GPS Services Plugin"; } }

		public static GameInterface Instance() { return _Instance; }

		// entry point for all plugins:
		// - pluginServices, engine start/end callbacks, content manager, existing global IOC container
		public override int Initialize(IPluginServices pluginServices)
		{
			// Assigned before base.Initialize so the static accessor is already valid during base
			// initialization.
			_Instance = this;
			int nRet = base.Initialize(pluginServices);
			// Plugin-local content manager built over this assembly's resources, sharing the
			// engine's device, services and logger.
			var lcm = new RENRORIXContentMgr(pluginServices.GameScreen.Engine.GraphicsDevice, pluginServices.GameScreen.Engine.GameServices, pluginServices.GameScreen.Engine.DebugLogger, System.Reflection.Assembly.GetExecutingAssembly(), new System.Resources.ResourceManager("GPSServicesAndroid.Resources", System.Reflection.Assembly.GetExecutingAssembly()));
			// Root directory is copied from the host content manager so relative asset paths
			// resolve the same way.
			lcm.RootDirectory = pluginServices.LocalContentManager.RootDirectory;
			_LocalContentMgr = lcm;
			return nRet;
		}

		/// <summary>
		/// Local container first, then global; returns null when PluginServices is null or neither
		/// container offers a depot.
		/// </summary>
		private IContentItemDepot GetContentItemDepot()
		{
			IContentItemDepot itemsource = null;
			if (PluginServices != null)
			{
				if (PluginServices.LocalServiceContainer != null)
					itemsource = PluginServices.LocalServiceContainer.GetService<IContentItemDepot>();
				if (itemsource == null)
				{
					// see if a root service exists
					// this call will return null if none exist
					if (PluginServices.GlobalServiceContainer != null)
						itemsource = PluginServices.GlobalServiceContainer.GetService<IContentItemDepot>();
				}

			}
			return itemsource;
		}

		// load game content, main game content should have already been loaded
		public override int LoadContent()
		{
			return 0;
		}

		// unload content loaded in by plugin
		public override int UnloadContent()
		{
			return 0;
		}

		// at this point all plugins have been loaded, and all are being issued start
		public override int Start()
		{
			base.Start();
			return 0;
		}

		// issued to stop/terminate the game.
		// this is before unload of core assembly comes
		public override int Stop()
		{
			base.Stop();
			return 0;
		}

		public override int Reset()
		{
			return 0;
		}

		public override string Description
		{
			get { return "GPS Services contains native functionality for gps, geofencing, beaconing."; }
		}

		public override bool ContainsAdditionalMenu()
		{
			// this plugin provides no menu of its own
			return false;
		}

		public override IMenuBase GetMenu(IMCPGameEngine engine)
		{
			return null;
		}
	}
}
