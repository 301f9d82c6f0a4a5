#define _CONFIG
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RENRORIX.Contracts;
using CommonShared;

namespace RENRORIX
{
    /// <summary>
    /// Base class for loaded plugin "System" game module.
    /// These plugin modules can be laoded by custom main games.
    /// </summary>
    public class RENRORIXGameInterface : IMCPGameInterface
    {
        protected IMCPGameEngine _Engine;
        protected IMCPContentMgr _LocalContentMgr;
        protected IPluginServices _PluginServices;
        protected bool IsContentLoaded = false;
        public bool IsInitialized = false;


        protected Microsoft.Xna.Framework.Point _OriginalScreenDimensions;
        protected bool _OriginalConstrainedProportions;

        protected IMenuBase _Menu;
        public const string _DefaultFriendlyName = "Plugin";

        protected BasicCursor _CustomCursor;
     
        public virtual string FriendlyName
        {
            get { return _DefaultFriendlyName; }
        }

        public virtual List<string> RequiredPermissions
        {
            get
            {
                return null;
            }
        }

        public IPluginServices PluginServices
        {
            get
            {
                return _PluginServices;
            }
        }

        public RENRORIXGameInterface()
        {
            IsContentLoaded = false;
            IsInitialized = false;
        }
        #region IMCPGameInterface Members
        /**
         * The plugin/game needs to keep track of the state of the game, typically it would use
         * IsStarted which would at any time, tell us whether the game is currently going or not
         * even after a pause and resume, if they are already playing.
         */
        protected bool _IsStarted = false;
        public bool IsStarted
        {
            get
            {
                return _IsStarted;
            }
            set
            {
                _IsStarted = value;
            }
        }

        /**
        * This method is used to allow the developer to set up any of the text/images/sounds that will be needed for the game. We also need
        * to pass in the engine for cross referencing that we may need later.  We also need to pass in the GraphicsDevice, used later to set up
        * Textures for Texture2D's we will be working with.  We also need to set up the content manager, so we can load the images, etc.
        * we will grab later, we also need to set up the data store for use later, if we need to grab any MasterConfig data.  Set up and
        * menus needed.
        */
        public virtual int Initialize(IPluginServices pluginServices)
        {
            _Engine = pluginServices.RENRORIXGameEngine;
            _LocalContentMgr = pluginServices.LocalContentManager;
            IsInitialized = true;
            _PluginServices = pluginServices;
            return 0;
        }

        /**
         * This method is used to load the content for the plugin.  So if Initialize was called before, and they are doing a reset
         * this method will need to then load in all the content that will then be referenced later in the game.
        */
        public virtual int LoadContent()
        {
            return 0;
        }

        public virtual int UnloadContent()
        {
            return 0;
        }

        /**
         * This method is used to reset any variables back to default settings before starting up the game again. Like Setting up the Denoms
         * or any actors etc.
         */
        public virtual int Reset()
        {
            return 0;
        }

#if _CONFIG
		/**
         * This method is used to call the plugin's config function
         */
        public virtual int Config()
        {
            return 0;
        }
#endif

        public virtual bool ContainsAdditionalMenu()
        {
            return true;
        }
        public virtual IMenuBase GetMenu(IMCPGameEngine engine)
        {
            return _Menu;
        }

        public virtual string Description
        {
            get { return "RENRORIXGameInterface base class description."; }
        }

        public virtual Texture2D[] GetMenuAnimFrames()
        {
            return null;
        }

        /// <summary>
        /// This should return an array of all available denominations that the game
        /// is able to handle.  The array MUST be null terminated.
        /// </summary>
        /// <returns>an array of integers representing the denomination of each denom available.
        /// the array is null terminated.</returns>
        public virtual uint[] GetTotalDenoms()
        {
            return null;
        }

        /// <summary>
        /// This should return an array of denominations that are currently active in the game.  The
        /// number should be from the IMCPGameInterface.GetTotalDenoms() set and the array must be null
        /// terminated.
        /// </summary>
        /// <returns></returns>
        public virtual uint[] GetActiveDenoms()
        {
            return null;
        }

        public virtual int SetActiveDenoms(uint[] denoms)
        {
            return 0;
        }

        public virtual int Start()
        {
            if (_IsStarted)
            {
                return -1;
            }
            else
            {
                // Get the screen Dimensions and save them for Stop 
                _Engine.GetNativeGameScreenDimensions(out _OriginalScreenDimensions.X, out _OriginalScreenDimensions.Y);

                _OriginalConstrainedProportions = _Engine.ConstrainScreenProportions;
                _IsStarted = true;
                ToggleCustomCursor(true);
                return 0;
            }
        }

        public virtual int Stop()
        {
            bool retrievalSuccess = false;
            // The plugin may have changed the screen dimensions and re-wired aspect ratios, so 
            // set them back to what they were before the plugin started.
            if (_PluginServices != null)
            {
                SystemConfig systemConfig = (SystemConfig)_PluginServices.GlobalServiceContainer.GetService(typeof(ISystemConfig));
                if (systemConfig != null && systemConfig.Displays != null
                    && systemConfig.Displays.Displays != null
                    && systemConfig.Displays.Displays[0] != null)
                {
                    _Engine.ConstrainScreenProportions = systemConfig.Displays.Displays[0].ConstrainProportions;
                    retrievalSuccess = true;
                }
            }
            if(!retrievalSuccess && _Engine != null)
            {
                _Engine.ConstrainScreenProportions = _OriginalConstrainedProportions;
            }
            _Engine?.SetNativeGameScreenDimensions((uint)_OriginalScreenDimensions.X, (uint)_OriginalScreenDimensions.Y);



            _IsStarted = false;
            if (_Engine != null)
            {
                ToggleCustomCursor(false);
            }

            return 0;
        }
        /// <summary>
        /// Function to supply the changes, if any, to the width/height information
        /// that the game itself will be grabing for us.  By default, this function
        /// returns false saying that it isn't doing any changes to the width and height, and
        /// will not be touched within the game itself.
        /// </summary>
        /// <param name="width">the width of the window</param>
        /// <param name="height">the height of the window</param>
        /// <param name="horizAspect">if there is a change, the horizontal aspect</param>
        /// <param name="vertAspect">if there is a change, the vertical aspect</param>
        /// <param name="constrainProportions">if there is a change, will we constrain proportions</param>
        public virtual bool GetScreenConfig(out int width, out int height, out int horizAspect, out int vertAspect, out bool constrainProportions)
        {
            width = 0;
            height = 0;
            horizAspect = 0;
            vertAspect = 0;
            constrainProportions = false;
            return false;
        }

        public virtual void Pause()
        {

        }

        public virtual void Resume()
        {

        }

        /// <summary>
        /// This function is used to switch back and forth between the game's custom cursor
        /// and the original cursor.  At most, the cursor should be switched twice while the
        /// game is running, as we turn it off while the core base game is running as well.
        /// </summary>
        /// <param name="customEnabled">switch to custom on or off.</param>
        public void ToggleCustomCursor(bool customEnabled)
        {
            // Turn off the base cursor if it exists and utilize a custom one we've built.
            BasicCursor baseCursor = (BasicCursor)_PluginServices.GlobalServiceContainer.GetService(typeof(BasicCursor));
            if (customEnabled)
            {
                // Turn on our custom cursor.
                if (_CustomCursor == null && baseCursor != null)
                {
                    PanelScaler parentPanel = null;
                    if (baseCursor != null)
                    {
                        parentPanel = baseCursor.Panel;
                    }
                    _CustomCursor = new BasicCursor(baseCursor.RENRORIXGameEngine.UserInterfaceScreen,
                        this._LocalContentMgr, parentPanel);
                }
                if (baseCursor != null)
                {
                    baseCursor.RemoveComponent();
                    baseCursor.SetState(RENRORIX.Component.SpriteAnimation.PlayState.STOP);

                    _CustomCursor.AddComponent(baseCursor.RENRORIXGameEngine.UserInterfaceScreen);
                }
            }
            else
            {
                // Turn off our custom cursor.
                if (_CustomCursor != null)
                {
                    _CustomCursor.RemoveComponent();
                }
                if (baseCursor != null && baseCursor.Enabled)
                {
                    baseCursor.AddComponent(baseCursor.RENRORIXGameEngine.UserInterfaceScreen);
                    baseCursor.SetState(RENRORIX.Component.SpriteAnimation.PlayState.PLAY);
                    baseCursor.Visible = true;
                }
            }
        }
        #endregion
    }
}
