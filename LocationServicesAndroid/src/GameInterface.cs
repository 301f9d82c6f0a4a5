using System.Collections.Generic;

using Microsoft.Xna.Framework;

using RENRORIX.Engine;
using RENRORIX.Contracts;

using ZalvaTro.Contracts.Players;

using Android.App;
using Android.Content.PM;

namespace LocationServices
{
    public class GameInterface : RENRORIX.RENRORIXGameInterface
    {
        //
        // plugin specific content item names to register
        //
        const string                            LocationServicesInterface = "ZALVATROLocationServices";
        const string                            BeaconContentItemInterface = "Beacon";
        const string                            GeofenceContentItemInterface = "Geofence";
        const string                            LocationContentItemInterface = "Location";
        const string                            MapContentItemInterface = "Map";

        static GameInterface                    _Instance                   = null;
       
        /// <summary>
        /// Content item used to access our plugin specific content and content interactivity
        /// </summary>
        public IMCPContentMgr                   LocalContentManager
        {
            get
            {
                return this._LocalContentMgr;
            }
        }

        /// <summary>
        /// Friendly name to be displayed in engine menu and channel dialog items, and plugin management popup "Plugins"
        /// </summary>
        public override string                  FriendlyName
        {
            get
            {
                return "Location Services Plugin";
            }
        }

        /// <summary>
        /// returns all permissions required by this plugin.
        /// </summary>
        public override List<string> RequiredPermissions
        {
            get
            {
                List<string> permissions = new List<string>();

                permissions.Add("android.permission.ACCESS_COARSE_LOCATION");
                permissions.Add("android.permission.ACCESS_FINE_LOCATION");

                return permissions;
            }
        }

        /// <summary>
        /// Manually implementing the ability to access all GameInterface objects created. Needed when implementing
        /// custom content item types that need to access DLL's provided funcitonality.
        /// </summary>
        /// <returns>current static instance of the game interface object for this DLL.</returns>
        public static GameInterface             Instance()
        {
            return _Instance;
        }

        /// <summary>
        /// Pause the game dll
        /// </summary>
        public override void Pause()
        {
            GPSServices.Beaconing.ZALVATROBeaconServiceFactory.PauseAllServices();

            // base
            base.Pause();
        }

        /// <summary>
        /// Resume functionality
        /// </summary>
        public override void Resume()
        {
            GPSServices.Beaconing.ZALVATROBeaconServiceFactory.ResumeAllServices();

            // base
            base.Resume();
        }

        /// <summary>
        /// Initialize the game dll interface
        /// </summary>
        /// <param name="pluginServices">object that contains plugin services for entire engine</param>
        /// <returns>-1 if execution fails, 0 if successful</returns>
        public override int Initialize(IPluginServices pluginServices)
        {
            int returnVal = 0;

            GameInterface._Instance = this;

            // base
            returnVal = base.Initialize(pluginServices);

            // init Content
            IMCPContentMgr contentMgr = new RENRORIXContentMgr(
                pluginServices.GameScreen.Engine.GraphicsDevice, 
                pluginServices.GameScreen.Engine.GameServices,
                pluginServices.GameScreen.Engine.DebugLogger, 
                this.GetType().Assembly, 
                new System.Resources.ResourceManager("LocationServicesAndroid.Resources", this.GetType().Assembly));

            // start up our local content manager utilizing the static root content directory provided by the engine local to the dll.
            contentMgr.RootDirectory = pluginServices.LocalContentManager.RootDirectory;

            this._LocalContentMgr = contentMgr;

            IContentItemDepot contentItemDepot = GetContentItemDepot();
            if (null != contentItemDepot)
            {
                this._Engine.DebugLogger.Info("RegisterContentItem typeof BeaconContentItem");
                contentItemDepot.RegisterContentItem(BeaconContentItemInterface, typeof(BeaconContentItem), ContentItemConstructorType.IContentCategoryParent);

                this._Engine.DebugLogger.Info("RegisterContentItem typeof GeofenceContentItem");
                contentItemDepot.RegisterContentItem(GeofenceContentItemInterface, typeof(GeofenceContentItem), ContentItemConstructorType.IContentCategoryParent);

                this._Engine.DebugLogger.Info("RegisterContentItem typeof LocationContentItem");
                contentItemDepot.RegisterContentItem(LocationContentItemInterface, typeof(LocationContentItem), ContentItemConstructorType.IContentCategoryParent);

                this._Engine.DebugLogger.Info("RegisterContentItem typeof MapContentItem");
                contentItemDepot.RegisterContentItem(MapContentItemInterface, typeof(MapContentItem), ContentItemConstructorType.IUIComponentParent);
            }

            return returnVal;
        }

        /// <summary>
        /// Retrieve the content item depot
        /// </summary>
        /// <returns>content item depot from either the plugin services, or the engine services.  Returns null if neither is available for the current game.</returns>
        private IContentItemDepot GetContentItemDepot()
        {
            IContentItemDepot returnValue = null;

            if (null != this.PluginServices)
            {
                if (null != this.PluginServices.LocalServiceContainer)
                {
                    returnValue = this.PluginServices.LocalServiceContainer.GetService<IContentItemDepot>();
                }

                if (null == returnValue)
                {
                    if (null != this.PluginServices.GlobalServiceContainer)
                    {
                        returnValue = this.PluginServices.GlobalServiceContainer.GetService<IContentItemDepot>();
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Load content for the game dll
        /// </summary>
        /// <returns>-1 if execution fail, 0 if successful</returns>
        public override int LoadContent()
        {
            return 0;
        }

        /// <summary>
        /// Unload content for the game dll
        /// </summary>
        /// <returns>-1 if execution fail, 0 if successful</returns>
        public override int UnloadContent()
        {
            return 0;
        }

        /// <summary>
        /// Start up functionality (not really used in most games)
        /// </summary>
        /// <returns>-1 if execution fails, 0 if successful</returns>
        public override int Start()
        {
            int                                 returnVal                   = 0;

            // base
            base.Start();

            return returnVal;
        }


        /// <summary>
        /// Stop functionality (not really used in most games)
        /// </summary>
        /// <returns>-1 if execution fails, 0 if successful</returns>
        public override int Stop()
        {
            int                                 returnVal                   = 0;

            // base
            base.Stop();

            return returnVal;
        }

        /// <summary>
        /// Reset the application for each play
        /// </summary>
        /// <returns>-1 if execution fails, 0 if successful</returns>
        public override int Reset()
        {
            return 0;
        }

        /// <summary>
        /// Description of the plugin (what it does)
        /// </summary>
        public override string Description
        {
            get { return "Location Services contains geofencing, beaconing, and location content items."; }
        }

        /// <summary>
        /// flag designating that this plugin contains additional menu options
        /// </summary>
        public override bool ContainsAdditionalMenu()
        {
            return false;
        }

        /// <summary>
        /// Retrieve the menu based on the RENRORIX engine object
        /// </summary>
        /// <param name="engine">RENRORIX engine object that contains the services to access engine neutral functionality</param>
        /// <returns>RENRORIX engine object from the RENRORIXGameEngine object contained in the engine</returns>
        public override IMenuBase GetMenu(IMCPGameEngine engine)
        {
            return null;
        }       
    }
}
