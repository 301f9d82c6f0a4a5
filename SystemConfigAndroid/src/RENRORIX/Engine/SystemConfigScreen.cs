/*
 * Hosts the system-configuration menu on Android: it builds a header/navigation panel and a menu
 * manager, and keeps an "InPortraitMode" flag in the shared data store. The constructor creates
 * the header first, because the menu manager is given the header's panel, and it subscribes to
 * display size changes. On each size change the screen resizes itself and re-reads the device
 * orientation. It then looks for engine screens that sit under a SystemConfigScreen and asks the
 * MenuBase ones to reposition for the current orientation. Update advances the menu manager every
 * frame, and Dispose removes the size handler and disposes the manager.
 */
using System.Diagnostics;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using RENRORIX;
using RENRORIX.Engine;
using RENRORIX.Contracts;

using Android.Content.Res;

namespace RENRORIX.Engine
{
    public class SystemConfigScreen : GameScreen
    {
        /// <summary>
        /// Game application mode
        /// </summary>
        private bool _InPortraitMode;

        /// <summary>
        /// Storage of plugin services passed into this plugin instance
        /// </summary>
        private IPluginServices _PluginServices;

        /// <summary>
        /// Instance of data store item used for holding InPortraitMode value
        /// </summary>
        private IDSItem _PortraitModeItem;

        #region Members
        // The main menu's navigation and header panel
        public SystemConfig.Navigation.HeaderAndNav MainMenuHeader;

        // The navigation / menu system.
        public SystemConfig.Navigation.MenuManager NavigationManager;

        #endregion

        public SystemConfigScreen(SystemConfig.GameInterface instance, IPluginServices pluginServices, RENRORIXGameEngine engine, IMCPContentMgr contentManager, string Name, PanelScaler parentscaler = null, int startingwidth = 0, int startingheight = 0)
            : base(engine, contentManager, Name, parentscaler, startingwidth, startingheight)
        {
            // The panel won't be drawn, only the child components of it
            Panel.BackgroundColor = Color.Transparent;
            // Marked initialized before the child header and menu manager are built, since they
            // are given this screen as their parent.
            Initialized = true;
            _PluginServices = pluginServices;

            

            // Built at a 1920x1080 design size with no parent scaler, the same size the panel is
            // reset to after every resize.
            MainMenuHeader = new SystemConfig.Navigation.HeaderAndNav(instance, this, contentManager, null,1920, 1080);

            // Set up the navigation manager.
            NavigationManager = new SystemConfig.Navigation.MenuManager(_Engine, pluginServices, contentManager, MainMenuHeader.Panel, this, _Engine.DebugLogger);
            

            // Registration is paired with removal in Dispose; otherwise the engine would keep
            // calling OnDisplaySizeChanged on a disposed screen.
            _Engine.AddDisplaySizeChangedHandler(OnDisplaySizeChanged);

            // Without plugin services or a registered IDataStore, the portrait flag is kept only
            // in this instance.
            if (_PluginServices != null && _PluginServices.GlobalServiceContainer != null &&
                       _PluginServices.GlobalServiceContainer.ContainsService(typeof(IDataStore)))
            {
                IDataStore DSMgr = (IDataStore)_PluginServices.GlobalServiceContainer.GetService(typeof(IDataStore));

                if (DSMgr != null)
                {
                    // At construction _InPortraitMode still holds its default false, so an
                    // existing item is overwritten to false and a missing one is created as false.
                    // This holds until the first size change re-reads the orientation.
                    DSMgr.GetItem("InPortraitMode", out _PortraitModeItem, false);
                    if (_PortraitModeItem == null)
                    {
                        _PortraitModeItem = new DSItem(_InPortraitMode);
                        DSMgr.AddItem("InPortraitMode", ref _PortraitModeItem);
                    }
                    else
                        _PortraitModeItem.Payload = _InPortraitMode;
                }
            }

            Depth = 0.5f;
            OverrideUpdateBlocked = true;
        }

        // Checks the activity's orientation to determine portrait or landscape and stores in _InPortraitMode
        private void DeterminePortraitMode()
        {
            // The previous value is kept so that the data store is written only when the
            // orientation actually flips.
            bool Old = _InPortraitMode;

            if (_Engine != null && _Engine.Display != null)
            {
                
                // Orientations other than Landscape or Portrait leave the flag at its previous
                // value.
                if (Microsoft.Xna.Framework.Game.Activity.Resources.Configuration.Orientation == Orientation.Landscape)
                {
                    _InPortraitMode = false;
                }
                else
                {
                    if (Microsoft.Xna.Framework.Game.Activity.Resources.Configuration.Orientation == Orientation.Portrait)
                    {
                        _InPortraitMode = true;
                    }
                }

                if (Old != _InPortraitMode)
                {
                    if (_PluginServices != null && _PluginServices.GlobalServiceContainer != null &&
                       _PluginServices.GlobalServiceContainer.ContainsService(typeof(IDataStore)))
                    {
                        IDataStore DSMgr = (IDataStore)_PluginServices.GlobalServiceContainer.GetService(typeof(IDataStore));
                        if (DSMgr != null)
                        {
                            IDSItem Out;
                            // This only updates an item that already exists and has a non-null
                            // payload. A missing item is not recreated here; the constructor is
                            // where it is added.
                            DSMgr.GetItem("InPortraitMode", out Out, false);
                            if (Out != null)
                            {
                                if (Out.Payload != null)
                                {
                                    Out.Payload = _InPortraitMode;
                                }
                            }
                        }
                    }
                }
            }

        }

        protected virtual void OnDisplaySizeChanged(uint width, uint height, uint rotation)
        {
            var newScreenSize = CalculateNewScreenSize(width, height);
            Width = newScreenSize.X;
            Height = newScreenSize.Y;

            Panel.ResetOriginalSize(Width, Height);
            // This must run before the MenuBase loop below, which is passed the refreshed
            // _InPortraitMode.
            DeterminePortraitMode();


            List<GameScreen> FoundScreens = new List<GameScreen>();
            // The walk checks at most five ancestors. A screen whose parent is a
            // SystemConfigScreen is found on the first check, while one whose SystemConfigScreen
            // is its sixth ancestor is not.
            int MaxTreeDepth = 5;
            int TreeDepth = 0;

            RENRORIX.GameScreen temp = null;
            // Screens are scanned from last to first. The break after a match adds each screen at
            // most once.
            for (int i = _Engine.GameScreens.Count - 1; i >= 0; --i)
            {
                RENRORIX.GameScreen CurScreen = _Engine.GameScreens[i];

                temp = CurScreen;

                TreeDepth = 0;

                if (temp != null)
                {
                    while ((temp.Parent != null) && (TreeDepth < MaxTreeDepth))
                    {
                        if (temp.Parent is SystemConfigScreen)
                        {
                            FoundScreens.Add(CurScreen);
                            break;
                        }
                        temp = temp.Parent;
                        TreeDepth++;
                    }
                }
            }
           
            foreach (GameScreen gs in FoundScreens)
            {
                // Only MenuBase screens are repositioned; other matches are collected but ignored.
                if ((gs is RENRORIX.MenuBase) && gs != null)
                {

                    RENRORIX.MenuBase md = gs as RENRORIX.MenuBase;

                    if (md != null)
                        md.CalculateRotatedPositions(_InPortraitMode, true);
                }
            }

           
            // Reset the main panel to its design size after a resize
            Panel.Width = 1920;
            Panel.Height = 1080;


        }

        #region Update and Draw Methods
        public override void Update(GameTime gameTime)
        {

            // The null-conditional skips the update if the menu manager is absent.
            NavigationManager?.UpdateManager();

            base.Update(gameTime);
        }
        public override void Dispose()
        {
            if (_Engine != null)
            {
                _Engine.RemoveDisplaySizeChangedHandler(OnDisplaySizeChanged);
            }

            NavigationManager?.Dispose();


            base.Dispose();
        }
        #endregion
    }
}
