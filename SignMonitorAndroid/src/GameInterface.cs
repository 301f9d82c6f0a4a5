using System;
using System.Diagnostics.Contracts;
using System.Drawing;
using System.Reflection;
using System.Resources;
using CommonShared;
using log4net;
using log4net.Appender;
using RENRORIX;
using RENRORIX.Contracts;
using RENRORIX.Engine;
using Microsoft.Xna.Framework.Graphics;
using SignMonitor.Menus;
using Vector2=Microsoft.Xna.Framework.Vector2;

namespace SignMonitor
{
	/// <summary>
	/// Plugin entry point. Initialize stores this instance in MyInterface so the static members
	/// below can reach the engine and display.
	/// </summary>
	public class GameInterface : RENRORIX.RENRORIXGameInterface
	{
       	public const string SignMonitorConfigName	= "SignMonitorConfig.xml";
        public static SignMonitorConfig SignMonitorConfiguration;
		public override string FriendlyName
		{
			get {
				return "Sign Monitor Plugin";
			}
		}

		protected log4net.ILog _Log;

        private static Texture2D _UtilityButton_Texture;
		public static Texture2D UtilityButton_Texture
		{
			get
			{
				// The texture is created lazily on first read once an engine exists. Before
				// Initialize it returns null and tries again on the next read.
				if (_UtilityButton_Texture == null)
                {
				    if (MyInterface?._Engine != null)
				    {
				        _UtilityButton_Texture = Common.MenuCreation.StyleSettings.CreateUtilityButtonTexture(MyInterface._Engine.GraphicsDevice);
				    }
				}
				return _UtilityButton_Texture;
			}
		}
        public const int DefaultWidth					= 1920;
        public const int DefaultHeight					= 1080;

        private Vector2 HeaderSize_Landscape = Vector2.Zero;
        private Vector2 HeaderSize_Portrait = Vector2.Zero;

        public Vector2 GetHeaderSize(bool portait)
        {
            // Header sizes are read from the data store only while either one is still zero. Once
            // both are non-zero they are cached for the plugin's lifetime. A missing entry makes
            // every call query the store again.
            if(HeaderSize_Landscape == Vector2.Zero || HeaderSize_Portrait == Vector2.Zero)
            {
                if(_PluginServices != null)
                {
                    IDataStore dStore = _PluginServices.GlobalServiceContainer.GetService(typeof(IDataStore)) as IDataStore;
                    if(dStore != null)
                    {
                        IDSItem dsItem;
                        dStore.GetItem("HeaderSize_Landscape", out dsItem);
                        // The payload must be a boxed Vector2. Any other type leaves the cached
                        // size at zero.
                        if(dsItem != null && dsItem.Payload != null && dsItem.Payload is Vector2)
                            HeaderSize_Landscape = (Vector2)dsItem.Payload;
                        dsItem = null;
                        dStore.GetItem("HeaderSize_Portrait", out dsItem);
                        if (dsItem != null && dsItem.Payload != null && dsItem.Payload is Vector2)
                            HeaderSize_Portrait = (Vector2)dsItem.Payload;
                    }
                }
            }
            Vector2 retVal = HeaderSize_Landscape;
            if (portait)
                retVal = HeaderSize_Portrait;
            return retVal;
        }

        /// <summary>
        /// Returns the longer default side when the display is wider than tall, otherwise the
        /// shorter one. For example, a 1080x1920 display gives 1080, and a square display counts as
        /// portrait. Without an engine it assumes landscape.
        /// </summary>
        public static int Width
        {
            get
            {
                if ((MyInterface != null) && (MyInterface._Engine != null))
                {
                    if ((MyInterface._Engine as RENRORIXGameEngine).Display.Width > (MyInterface._Engine as RENRORIXGameEngine).Display.Height)
                    {
                        return DefaultWidth;
                    }
                    return DefaultHeight;
                }
                return DefaultWidth;		// default landscape
            }
        }


        /// <summary>
        /// Mirror of Width. A 1080x1920 display gives 1920.
        /// </summary>
        public static int Height
        {
            get
            {
                if ((MyInterface != null) && (MyInterface._Engine != null))
                {
                    if ((MyInterface._Engine as RENRORIXGameEngine).Display.Width > (MyInterface._Engine as RENRORIXGameEngine).Display.Height)
                    {
                        return DefaultHeight;
                    }
                    return DefaultWidth;
                }
                return DefaultHeight;		// default landscape
            }
        }

        public const int HorizAspect		= 16;
        public const int VertAspect			= 9;

        public const bool ConstrainProportions	= false;

        public static GameInterface MyInterface;

        protected GameScreen _MainGameScreen;

        protected SignMonitorMenu _MenuGame;

        public RENRORIX.Contracts.IMCPContentMgr LocalContentManager
        {
            get { return _LocalContentMgr; }
        }
        
        /// <summary>
        /// MyInterface is set before base.Initialize so the static members work while the base
        /// runs. The content manager loads this assembly's embedded resources but shares the host's
        /// root directory.
        /// </summary>
        public override int Initialize(IPluginServices pluginServices)
		{
			_PluginServices = pluginServices;

			MyInterface = this;

			int returnCode = base.Initialize (pluginServices);

		    var contentMgr = new RENRORIXContentMgr(pluginServices.GameScreen.Engine.GraphicsDevice,
                                               pluginServices.GameScreen.Engine.GameServices,
                                               pluginServices.GameScreen.Engine.DebugLogger,
                                               Assembly.GetExecutingAssembly(),
                                               new ResourceManager("SignMonitorAndroid.Resources",Assembly.GetExecutingAssembly()));
		    contentMgr.RootDirectory = pluginServices.LocalContentManager.RootDirectory;
		    _LocalContentMgr = contentMgr;

            _Log = pluginServices.RENRORIXGameEngine.DebugLogger;

            // Only the concrete SystemConfig is accepted. With any other implementation the config
            // file is not read and SignMonitorConfig keeps its defaults.
            SystemConfig systemConfig = pluginServices.GlobalServiceContainer.GetService (typeof (ISystemConfig)) as SystemConfig;

            SignMonitorConfiguration = new SignMonitorConfig(_Log);

            if ((systemConfig != null))
            {
                SignMonitorConfiguration.ReadConfig(systemConfig.FullPluginConfigDirectory,SignMonitorConfigName);
            }

            // A failure to create or start the monitor is only logged. The value returned comes
            // from base.Initialize alone.
            try
            {
                
                if (SignMonitorConfiguration.Configuration.MonitoringEnabled)
                {
                    int startReturnCode;
                    _SignMonitor = new SignMonitoring(_PluginServices, out startReturnCode);

                    // A negative code means the constructor failed. The monitor is then disposed
                    // and nulled, so Stop and the hardware ID lookup take their empty paths.
                    if (startReturnCode >= 0)
                    {
                        _SignMonitor.StartSignMonitor();
                    }
                    else
                    {
                        _Log.DebugFormat("Failed trying to create SignMonitor. return code: {0}", startReturnCode);
                        _SignMonitor.Dispose();
                        _SignMonitor = null;
                    }

                }
            }
            catch (Exception e)
            {
                _Log.Error("Exception trying to create or start SignMonitor", e);
            }

		    // The toast service is optional. When it is absent, ShowDataSavedToast does nothing.
		    _ToastService = _Engine.RENRORIXGlobalServiceProvider?.GetService(typeof (IFWIToastService)) as IFWIToastService;

            return returnCode;

		}

		public override int LoadContent()
		{
			return 0;
		}

		public override int UnloadContent()
		{
			return 0;
		}

		public override int Start()
		{
			base.Start ();

			return 0;
		}

		/// <summary>
		/// The monitor is stopped before the proof-of-play log is flushed and before base.Stop
		/// runs.
		/// </summary>
		public override int Stop()
		{
			if (_SignMonitor != null)
			{
				_SignMonitor.Stop ();
			}

            _Engine?.ProofOfPlayLogger?.Flush();

			base.Stop ();

			return (0);
		}

		public override int Reset()
		{
			if (_MainGameScreen != null)
			{
				_MainGameScreen.Reset ();
			}
			return 0;
		}

		public override string Description 
		{
			get {
				return "SignMonitor - provides external way to communicate and control main app. Also provides connectivity to ZalvaTro services.";
			}
		}

		/// <summary>
		/// Always returns true. Width and height follow the display orientation at the moment of
		/// the call.
		/// </summary>
		public override bool GetScreenConfig (out int width, out int height, out int horizAspect, out int vertAspect, out bool constrainProportions)
        {

                width = Width;
                height = Height;

                horizAspect = HorizAspect;
                vertAspect = VertAspect;

                constrainProportions = ConstrainProportions;
            

            return true;
        }

        public static void GetScreenWidthHeight(out int width, out int height)
        {

            width = Width;
            height = Height;

        }

        private RENRORIX.Contracts.IFWIToastService _ToastService;

        /// <summary>
        /// The menu returns to the system configuration screen when the data store holds one,
        /// otherwise to the plugin's own game screen.
        /// </summary>
        public override RENRORIX.Contracts.IMenuBase GetMenu(RENRORIX.Contracts.IMCPGameEngine engine)
        {
            RENRORIX.Contracts.IGameScreen backscreen = _PluginServices.GameScreen;
            if (_PluginServices.GlobalServiceContainer.ContainsService(typeof(RENRORIX.Contracts.IDataStore)))
            {
                RENRORIX.Contracts.IDSItem dsItem;
                (_PluginServices.GlobalServiceContainer.GetService(typeof(RENRORIX.Contracts.IDataStore)) as RENRORIX.Contracts.IDataStore).GetItem("SystemConfigScreen", out dsItem, false);
                if (dsItem != null && dsItem.Payload != null && dsItem.Payload is RENRORIX.Contracts.IGameScreen)
                    backscreen = dsItem.Payload as RENRORIX.Contracts.IGameScreen;
            }
            return new SignMonitorMenu(_PluginServices, backscreen, _LocalContentMgr, null);
        }

	    private SignMonitoring _SignMonitor;
        /// <summary>
        /// Gets the resolution of the screen this player instance is on.  Really, may be the same on devices with one display.
        /// </summary>
        /// <param name="playerInstance">The instance of the player session (if there are more then one player).  0 if there is only one.</param>
        /// <param name="width">A return value containing the width of the total active screen area that the player session is sharing.</param>
        /// <param name="height">A return value containing the height of the total active screen area that the player session is sharing</param>
        public void GetScreenResolution(int playerInstance, out int width, out int height)
        {
            // Uses the default display of the activity, so playerInstance has no effect.
            var displayManager = Microsoft.Xna.Framework.Game.Activity.WindowManager.DefaultDisplay;
            var size = new Android.Graphics.Point();
            displayManager.GetSize(size);
            width = size.X;
            height = size.Y;
        }

        /// <summary>
        /// Gets the hardwere vendor Id for the current graphics driver.
        /// </summary>
        /// <param name="playerInstance">The instance of the player session (if there are more then one player).  0 if there is only one.</param>        
        /// <param name="vendorID">A return value containing the hardware vendor Id</param>
        public void GetGraphicsDeviceVendorId(int playerInstance, out int vendorID)
        {
            // Always -1. SignInformation maps any vendor id that is not a defined
            // MachineDisplayType to -1.
            vendorID = -1;
        }


        /// <summary>
        /// Gets the position and size of the designated player within a multi-sceen environment.
        /// </summary>
        /// <param name="playerInstance">The instance of the player session (if there are more then one player).  0 if there is only one.</param>
        /// <param name="top">A return value containing the top Y coordinate of the player session (after window adjustments are made, if in use)</param>
        /// <param name="left">A return value containing the left X coordinate of the player session (after window adjustments are made, if in use)</param>
        /// <param name="width">A return value containing the width of the player session (after window adjustments are made, if in use)</param>
        /// <param name="height">A return value containing the height of the player session (after window adjustments are made, if in use)</param>
        public void GetPlayerBounds(int playerInstance, out int top, out int left, out int width, out int height)
        {
            // playerInstance is ignored. The bounds come from the graphics device's presentation
            // parameters.
            top = _Engine.GraphicsDevice.PresentationParameters.Bounds.Y;
            left = _Engine.GraphicsDevice.PresentationParameters.Bounds.X;
            width = _Engine.GraphicsDevice.PresentationParameters.Bounds.Width;
            height = _Engine.GraphicsDevice.PresentationParameters.Bounds.Height;
        }

        /// <summary>
        /// Gets sign monitor unique hardware id as a string. This was originally used to provide the player
        /// command interface with the sign's unique hardware id.
        /// </summary>
        /// <returns></returns>
        public string GetSignMonitorHardwareIDAsString()
        {
            // Returns an empty string when monitoring is disabled or failed to start.
            if(_SignMonitor != null)
            {
                return _SignMonitor.GetUniqueHardwareIDAsString();
            }
            return string.Empty;
        }

        public void ShowDataSavedToast()
        {
            _ToastService?.ShowToast("Saved", ZALVATROToastPosition.Bottom);
        }
	}
}
