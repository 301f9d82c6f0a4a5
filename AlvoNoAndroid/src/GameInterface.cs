/*
 * Loads this plugin into a host game engine that drives it through its lifecycle overrides:
 * Initialize, GetScreenConfig, GetMenu, Start, Stop and Reset. Initialize must run first. It
 * stores the instance in the static MyInterface, reads the plugin configuration, builds a local
 * content manager, registers each content-item type with the content item depot under a string
 * key, and publishes the channel service. The static Width and Height read the engine display
 * through MyInterface to swap the 1920 and 1080 defaults by orientation. GetHeaderSize and GetMenu
 * both read from the shared IDataStore, falling back to defaults when an entry is missing or has
 * the wrong type.
 */
using Common.Engine;
using AlvoNo.Channels;
using AlvoNo.ChildScriptEngine;
using AlvoNo.Rss;
using AlvoNo.Wayfinding;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Common.DataManagement;
using CommonShared;
using ContentManager.DataModel;
using AlvoNo.Web;
using log4net;
using RENRORIX;
using RENRORIX.RENRORIXDownload;
using System.Collections.Concurrent;
using System.Reflection;
using System.Resources;
using System.Xml.Serialization;
using RENRORIX.Contracts;
using CommonItem;

namespace AlvoNo
{
	/// <summary>
	/// Core plugin class. Instantiate here all your game objects and initialize your plugin.
	/// </summary>
	public class GameInterface : RENRORIX.RENRORIXGameInterface
	{
		#region Interface Constants

		/// <summary>
		/// These strings are the keys passed to RegisterContentItem in Initialize, each paired
		/// there with the content-item type that handles it; AlvoNoInterfaceClock is a mutable
		/// static field rather than a const, but it is used the same way.
		/// </summary>
		private const string AlvoNoInterfaceProgressive = "ZalvaTroProgressive";
		public const string AlvoNoInterfaceLiveData = "ZalvaTroLiveData";
        public static string AlvoNoInterfaceClock = "ZalvaTroClock";
		private const string AlvoNoInterfaceTextWindowRss = "ZalvaTroRssText";
		private const string AlvoNoInterfaceTickerRss = "ZalvaTroRssTicker";
        public const string AlvoNoInterfacePad = "ZalvaTroControlPad";
        public const string AlvoNoInterfaceContentFeed = "ZalvaTroContentFeed";
        public const string AlvoNoInterfaceHtml = "ZalvaTroHtml";
        public const string AlvoNoInterfaceWayFind = "ZalvaTroWayFind";
		public const string AlvoNoInterfaceScriptEngine = "ScriptEngine";
		public const string AlvoNoInterfaceChannelSubscription = "ZalvaTroChannelSubscription";
        #endregion

        /// <summary>
        /// The name of the configuration file that contains configuration data provided by the plugin.
        /// </summary>
        public const string ZalvaTroConfigName = "AlvoNoConfig.xml";

        /// <summary>
        /// The plugin configuration info. This information is plugin provided data that was contained in the configuration file.
        /// </summary>
        public static AlvoNoConfig AlvoNoConfigInfo;

		/// <summary>
		/// Reset forwards to this screen only when it is non-null.
		/// </summary>
		protected GameScreen MainGameScreen;

		/// <summary>
		/// Width and Height swap these two values by orientation, while GetMenu passes them
		/// unswapped, so the menu always gets 1920 by 1080.
		/// </summary>
		public const int DefaultWidth = 1920;
        public const int DefaultHeight = 1080;
        public const int HorizAspect = 16;
        public const int VertAspect = 9;
        public const bool ConstrainProportions = false;

        /// <summary>
        /// Returns the long side when the display is wider than tall and the short side otherwise,
        /// so a square display counts as portrait because the comparison is strict. Example: a
        /// 1080x1920 display gives Width 1080 and Height 1920. Before Initialize has set
        /// MyInterface, or while the engine is null, the landscape value is returned.
        /// </summary>
        public static int Width
        {
            get
            {
                if (MyInterface != null && MyInterface._Engine != null)
                {
                    // The engine is expected to be a RENRORIXGameEngine, because the result of the
                    // as-cast is dereferenced with no null check.
                    if ((MyInterface._Engine as RENRORIXGameEngine).Display.Width > (MyInterface._Engine as RENRORIXGameEngine).Display.Height)
                    {
                        return DefaultWidth;
                    }
                    else
                    {
                        return DefaultHeight;
                    }
                }
                else
                {
                    return DefaultWidth;
                }
            }
        }

        /// <summary>
        /// Mirrors Width: it gives the short side in landscape, the long side in portrait or
        /// square, and the landscape height as the fallback.
        /// </summary>
        public static int Height
        {
            get
            {
                if (MyInterface != null && MyInterface._Engine != null)
                {
                    if ((MyInterface._Engine as RENRORIXGameEngine).Display.Width > (MyInterface._Engine as RENRORIXGameEngine).Display.Height)
                    {
                        return DefaultHeight;
                    }
                    else
                    {
                        return DefaultWidth;
                    }
                }
                else
                {
                    return DefaultHeight;
                }

            }
        }

		/// <summary>
		/// Set in Initialize; the static Width, Height and GetScreenWidthHeight depend on it to
		/// reach the engine display.
		/// </summary>
		public static GameInterface MyInterface;

        /// <summary>
        /// Vector2.Zero means not loaded yet; GetHeaderSize fills these from the data store on
        /// first use.
        /// </summary>
        private Vector2 HeaderSize_Landscape = Vector2.Zero;
        private Vector2 HeaderSize_Portrait = Vector2.Zero;

        /// <summary>
        /// Loads both header sizes lazily and caches them. While either one is still zero, both
        /// entries are queried again, so a missing or non-Vector2 entry makes every call return to
        /// the data store. For that orientation the result stays Vector2.Zero.
        /// </summary>
        public Vector2 GetHeaderSize(bool portait)
        { 
            if (HeaderSize_Landscape == Vector2.Zero || HeaderSize_Portrait == Vector2.Zero)
            {
                if (_PluginServices != null)
                {

                    IDataStore dataStore = _PluginServices.GlobalServiceContainer.GetService(typeof(IDataStore)) as IDataStore;

                    if (dataStore != null)
                    {
                        IDSItem dsItem;

                        dataStore.GetItem("HeaderSize_Landscape", out dsItem);
                        if (dsItem != null && dsItem.Payload != null && dsItem.Payload is Vector2)
                        {
                            HeaderSize_Landscape = (Vector2)dsItem.Payload;
                        }

                        dsItem = null;

                        dataStore.GetItem("HeaderSize_Portrait", out dsItem);
                        if (dsItem != null && dsItem.Payload != null && dsItem.Payload is Vector2)
                        {
                            HeaderSize_Portrait = (Vector2)dsItem.Payload;
                        }
                    }
                }
            }


            // Picks the landscape size by default and the portrait size when portait is true.
            Vector2 result = HeaderSize_Landscape;
            if (portait)
            {
                result = HeaderSize_Portrait;
            }

            return result;
        }

        #region Plugin Setup Functions

		/// <summary>
		/// The plugin name.
		/// </summary>
		public override string FriendlyName
		{
			get
			{

				return "AlvoNo";
			}
		}

		/// <summary>
		/// Called when the plugin needs to load the game content.
		/// </summary>
		/// <returns></returns>
		public override int LoadContent()
		{
			return 0;
		}

		/// <summary>
		/// Called when the plugin needs to unload the game content.
		/// </summary>
		/// <returns></returns>
		public override int UnloadContent()
		{
			return 0;
		}

		/// <summary>
		/// Called when the plugin is started.
		/// </summary>
		/// <returns></returns>

		public override int Start()
		{
			base.Start();
			return 0;
		}

		/// <summary>
		/// Called when the plugin is stopped.
		/// </summary>
		/// <returns></returns>
		public override int Stop()
		{
			IContentItemDepot depot = GetContentItemDepot();

			base.Stop();

			return 0;
		}

        public override int Reset()
        {
            // Nothing is reset when no main screen has been assigned.
            if (MainGameScreen != null)
            {
                MainGameScreen.Reset();
            }
            return 0;
        }

		/// <summary>
		/// The plugin description.
		/// </summary>
		public override string Description
		{
			get
			{
				return "AlvoNo - interface library.";
			}
		}

		/// <summary>
		/// Requests the height-width aspect of the screen.
		/// </summary>
		/// <param name="width"></param>
		/// <param name="height"></param>
		/// <param name="horizAspect"></param>
		/// <param name="vertAspect"></param>
		/// <param name="constrainProportions"></param>
		/// <returns></returns>
		public override bool GetScreenConfig(out int width, out int height, out int horizAspect, out int vertAspect, out bool constrainProportions)
		{
            // Size follows the current orientation, but the aspect stays 16:9 even in portrait,
            // and the method always reports true.
            width = Width;
            height = Height;
            horizAspect = HorizAspect;
            vertAspect = VertAspect;
            constrainProportions = ConstrainProportions;

			return true;
		}

		/// <summary>
		/// When the plugin first loads, this method will provide you important information with parameters that you can then use in creating your UI.
		/// </summary>
		public override int Initialize(IPluginServices pluginServices)
		{
			// The system config and MyInterface are set before the config read and base
			// initialization. If the config is not a SystemConfig, the ?. passes a null directory
			// to ReadConfig.
			_ISystemConfig = pluginServices.GlobalServiceContainer.GetService(typeof(ISystemConfig)) as ISystemConfig;

			GameInterface.MyInterface = this;

			// Reads the plugin configuration information.
			AlvoNoConfigInfo = AlvoNoConfig.ReadConfig((this._ISystemConfig as SystemConfig)?.FullPluginConfigDirectory, ZalvaTroConfigName);

			// This base result is what Initialize returns, unchanged by the later steps.
			var result = base.Initialize(pluginServices);

			// The plugin's own content manager loads from the executing assembly and its named
			// resource set, and shares the root directory of the host's local content manager. It
			// replaces _LocalContentMgr, which GetMenu passes to the menu.
			IMCPContentMgr contentManager = new RENRORIX.Engine.RENRORIXContentMgr(pluginServices.RENRORIXGameEngine.GraphicsDevice, pluginServices.RENRORIXGameEngine.GameServices, pluginServices.RENRORIXGameEngine.DebugLogger, Assembly.GetExecutingAssembly(), new ResourceManager("PrileVex.Resources", Assembly.GetExecutingAssembly()));
			contentManager.RootDirectory = pluginServices.LocalContentManager.RootDirectory;
			_LocalContentMgr = contentManager;

			// If no depot is found, no content types are registered and initialization continues.
			// Several keys map to the same ZalvaTroLiveDataItem type, and only the progressive and
			// channel-subscription keys use the Persistent constructor type.
			IContentItemDepot depot = GetContentItemDepot();
			if (depot != null)
			{
				depot.RegisterContentItem(AlvoNoInterfaceProgressive, typeof(ZalvaTroProgressiveItem), ContentItemConstructorType.Persistent);
				depot.RegisterContentItem(AlvoNoInterfaceLiveData, typeof(ZalvaTroLiveDataItem), ContentItemConstructorType.Fleeting);
                depot.RegisterContentItem(AlvoNoInterfaceClock, typeof(ZalvaTroLiveDataItem), ContentItemConstructorType.Fleeting);
				depot.RegisterContentItem(AlvoNoInterfacePad, typeof(ZalvaTroLiveDataItem), ContentItemConstructorType.Fleeting);
                depot.RegisterContentItem(AlvoNoInterfaceContentFeed, typeof(ZalvaTroLiveDataItem), ContentItemConstructorType.Fleeting);
				depot.RegisterContentItem(AlvoNoInterfaceTextWindowRss, typeof(RssWebItem), ContentItemConstructorType.Fleeting);
				depot.RegisterContentItem(AlvoNoInterfaceTickerRss, typeof(RssTickerItem), ContentItemConstructorType.Fleeting);
				depot.RegisterContentItem(AlvoNoInterfaceHtml, typeof(HtmlItem), ContentItemConstructorType.Fleeting);
				depot.RegisterContentItem(AlvoNoInterfaceWayFind, typeof(WayfindingItem), ContentItemConstructorType.Fleeting);
				depot.RegisterContentItem(AlvoNoInterfaceScriptEngine, typeof(EngineItem), ContentItemConstructorType.Fleeting);
				depot.RegisterContentItem(AlvoNoInterfaceChannelSubscription, typeof(ChannelSubscriptionItem), ContentItemConstructorType.Persistent);
			}

			// A single static texture, shared by every user of UtilityButton_Texture and built on
			// the engine's graphics device.
			UtilityButton_Texture = Common.MenuCreation.StyleSettings.CreateUtilityButtonTexture(_Engine.GraphicsDevice);

			// This may be null, and ShowDataSavedToast tolerates that.
			_ToastService = pluginServices.GlobalServiceContainer?.GetService(typeof(IFWIToastService)) as IFWIToastService;

            var serviceContainer = pluginServices.GlobalServiceContainer;
            // Without a global container the channel service is not published, but the base result
            // is still returned.
            if (serviceContainer == null) return result;

            // Other components look up the ChannelService singleton through the IChannelService
            // contract.
            serviceContainer.AddService(typeof(RENRORIX.Contracts.Channels.IChannelService), ChannelService.Instance);

            return result;
		}

        /// <summary>
        /// This method is here because the plugin, not the main program is the thing that must define the type of device on which it will be run.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public static void GetScreenWidthHeight(out int width, out int height)
        {
            // Static form of the orientation-aware size, for callers that have no GameInterface
            // instance.
            width = Width;
            height = Height;
        }

        #endregion

		private ISystemConfig _ISystemConfig;

		IFWIToastService _ToastService;

		public static Texture2D UtilityButton_Texture;

		#region Preview Support
		/// <summary>
		/// Looks in the local service container first and falls back to the global one; returns
		/// null if neither holds a depot.
		/// </summary>
		private IContentItemDepot GetContentItemDepot()
		{
			IContentItemDepot depot = null;

			if (PluginServices != null)
			{
				if (PluginServices.LocalServiceContainer != null)
				{
					depot = PluginServices.LocalServiceContainer.GetService<IContentItemDepot>();
				}

				if (depot == null)
				{
					if (PluginServices.GlobalServiceContainer != null)
					{
						depot = PluginServices.GlobalServiceContainer.GetService<IContentItemDepot>();
					}
				}
			}

			return depot;
		}

		/// <summary>
		/// Uses PluginServices.GameScreen by default, but a "SystemConfigScreen" entry in the data
		/// store takes precedence when its payload is an IGameScreen.
		/// </summary>
		public override IMenuBase GetMenu(IMCPGameEngine engine)
		{
			IGameScreen screen = PluginServices.GameScreen;

            // Checks for the service first, so a missing data store just keeps the default screen.
            if (this.PluginServices.GlobalServiceContainer.ContainsService(typeof(IDataStore)))
            {
                IDSItem dsItem;
				IDataStore dataStore = PluginServices.GlobalServiceContainer.GetService(typeof(IDataStore)) as IDataStore;
				if (dataStore != null)
				{
					dataStore.GetItem("SystemConfigScreen", out dsItem);

					if ((dsItem != null)
						&& (dsItem.Payload != null)
						&& (dsItem.Payload is IGameScreen))
					{
						screen = dsItem.Payload as IGameScreen;
					}
				}
            }

			// The menu gets the plugin's own content manager and the static config read in
			// Initialize.
			return new AlvoNoMenu(PluginServices, 
				screen, 
				_LocalContentMgr, 
				null, 
				DefaultWidth, 
				DefaultHeight, 
				AlvoNoConfigInfo);
		}

        #endregion

        public void ShowDataSavedToast()
        {
            // Does nothing when no toast service was found during Initialize.
            _ToastService?.ShowToast("Saved", RENRORIX.Contracts.ZALVATROToastPosition.Bottom);
        }
	}
}
