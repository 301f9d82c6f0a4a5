/*
 * Plugs the system configuration menu into the engine as a plugin. Initialize records the single
 * instance in MyInterface, builds a content manager over this assembly's embedded resources and
 * looks up the toast service. Start then creates the shared SystemConfigScreen, publishes it in
 * the engine data store, adds it to the engine and stacks a MainConfig menu on it. Other classes
 * reach the screen, header and navigation through this type's static members. Stop removes the
 * menu and the screen, but the static screen reference is kept and reused by a later Start.
 */
using System.Reflection;
using System.Collections.Generic;
using System.Resources;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using RENRORIX;
using RENRORIX.Engine;
using RENRORIX.Contracts;
using SystemConfig.Navigation;
using CommonShared;

namespace SystemConfig
{
    /// <summary>
    /// Implements RENRORIXGameInterface and creates any required menu into the game engines
    /// main stack of GameScreens. It will cleanup after itself if needed.
    /// </summary>
    public class GameInterface : RENRORIXGameInterface
    {
        /// <summary>
        /// Set by Initialize; the static Width and Height read the engine through it and fall back
        /// to landscape defaults while it or its engine is null.
        /// </summary>
        public static GameInterface MyInterface;

        /// <summary>
        /// Created once by Start and not cleared by Stop, so a restart reuses the same menu object.
        /// </summary>
        protected MainConfig _MenuGame;
        private IFWIToastService _ToastService;

        // Default Values
        public const int DefaultWidth = 1920;
        public const int DefaultHeight = 1080;
        /// <summary>
        /// The 16:9 ratio GetScreenConfig reports in both orientations.
        /// </summary>
        public const int HorizAspect = 16;
        public const int VertAspect = 9;
        public const bool ConstrainProportions = false;

        public override int LoadContent() { return 0; }
        public override int UnloadContent() { return 0; }

        public override string FriendlyName
        {
            get
            {
                return "System Config Plugin";
            }
        }

        // Screen Width
        public static int Width
        {
            // Swaps the defaults by orientation: a display wider than tall gives 1920, otherwise
            // 1080. For example, an 800x1280 portrait display reports Width 1080 and Height 1920.
            get 
            {
                if (MyInterface != null && MyInterface._Engine != null)
                {
                    if ((MyInterface._Engine as RENRORIXGameEngine).Display.Width > (MyInterface._Engine as RENRORIXGameEngine).Display.Height)
                    {
                        return DefaultWidth;
                    }
                    return DefaultHeight;
                }
                return DefaultWidth;
            }
        }
        
        // Screen Height
        public static int Height
        {
            // Mirror of Width: 1080 when the display is wider than tall, 1920 when it is square or
            // taller, and 1080 before the engine is known.
            get 
            {
                if (MyInterface != null && MyInterface._Engine != null)
                {
                    if ((MyInterface._Engine as RENRORIXGameEngine).Display.Width > (MyInterface._Engine as RENRORIXGameEngine).Display.Height)
                    {
                        return DefaultHeight;
                    }
                    return DefaultWidth;
                }
                return DefaultHeight;
            }
        }

        /// <summary>
        /// Built once in Initialize from the engine's graphics device and shared through this
        /// static field.
        /// </summary>
        public static Texture2D UtilityButton_Texture;

        /// <summary>
        /// Game Screen responsible for calling the update/input/draw of the game screen
        /// </summary>
        protected static SystemConfigScreen _SystemCfgScreen;
        /// <summary>
        /// Data-store entry that exposes the current screen under the key SystemConfigScreen; see
        /// ConfigureSystemConfigScreen.
        /// </summary>
        private static IDSItem _SystemCfgScreenItem;
        public static SystemConfigScreen SystemCfgScreen { get { return _SystemCfgScreen; } }

        /// <summary>
        /// Both return null until Start has created the screen. MainConfig's constructor reads
        /// MainMenuHeader, so the screen must exist before any MainConfig is built.
        /// </summary>
        public static HeaderAndNav MainMenuHeader { get { return _SystemCfgScreen != null ? _SystemCfgScreen.MainMenuHeader : null; } }
        public static MenuManager NavigationManager { get { return _SystemCfgScreen != null ? _SystemCfgScreen.NavigationManager : null; } }

        //this handles the painting of the custom cursor
        public override int Start()
        {
            // Find the basic cursor from the engine, if it's there. 
            BasicCursor engineCursor = (BasicCursor)PluginServices.GlobalServiceContainer.GetService(typeof(BasicCursor));
            // The custom cursor is built once, and only when the engine registered a BasicCursor.
            // It uses that cursor's user-interface screen and panel together with this plugin's
            // content manager.
            if (engineCursor != null && _CustomCursor == null)
            {
                _CustomCursor = new SystemCursor(engineCursor.RENRORIXGameEngine.UserInterfaceScreen, _LocalContentMgr, engineCursor.Panel);
            }
            base.Start();

            // Native dimensions are always the landscape defaults, whatever the current
            // orientation.
            _Engine.SetNativeGameScreenDimensions((uint)DefaultWidth, (uint)DefaultHeight);
            // Must run before MainConfig is constructed below, because its constructor reads
            // MainMenuHeader from this screen.
            ConfigureSystemConfigScreen(_PluginServices);

            _Engine.AddGameScreen(_SystemCfgScreen);

            if (_MenuGame == null)
            {
                _MenuGame = new MainConfig(this, _SystemCfgScreen, _LocalContentMgr, null);
            }

            // Reports ALERADY_STARTED while the menu is still on the engine's stack, skipping the
            // wiring below.
            if (_Engine.ContainsGameScreen(_MenuGame))
            {
                return (int)RESULT.ALERADY_STARTED;
            }

            // Connect the game screen to the game interface, and show it as the bottom menu the
            // navigation goes back to.
            _MenuGame.AddComponent(_SystemCfgScreen);
            _MenuGame.Add();
            // HACK: Turn on the header.
            _SystemCfgScreen.MainMenuHeader.SetHeaderVisibility(true);
            // Apply Calc engine info.
            _Engine.GetGameScreenInfo(this);

            return (int)RESULT.RETURN_SUCCESS;
        }

        public override int Stop()
        {
            // The menu is removed before the screen that hosts it. The null checks let Stop run
            // even if Start never did.
            if (_MenuGame != null)
                _MenuGame.Remove();

            if (_SystemCfgScreen != null)
                _SystemCfgScreen.Remove();

            // Continue stop operation as usual.
            base.Stop();
            return (int)RESULT.RETURN_SUCCESS;
        }

        /// <summary>
        /// Resets only the menu; the screen and its data-store entry stay as they are.
        /// </summary>
        public override int Reset()
        {
            // Also reset the menu.
            _MenuGame.Reset();
            return (int)RESULT.RETURN_SUCCESS;
        }

        public override string Description
        {
            get
            {
                return "RENRORIXConfig - RENRORIX game platform configuration library.";
            }
        }

        /// <summary>
        /// Always returns true. Width and height follow the current orientation through Width and
        /// Height, the ratio is fixed at 16:9, and proportions are not constrained.
        /// </summary>
        public override bool GetScreenConfig(out int width, out int height, out int horizAspect, out int vertAspect, out bool constrainProportions)
        {
            width = Width;
            height = Height;
            horizAspect = HorizAspect;
            vertAspect = VertAspect;
            constrainProportions = ConstrainProportions;
            return true;
        }

        /// <summary>
        /// Initialize the plugin
        /// </summary>
        public override int Initialize(IPluginServices pluginServices)
        {
            // Set before anything else so the static members and the toast lookup below can reach
            // this instance. Start depends on this method having run, since it uses MyInterface
            // and the content manager created here.
            MyInterface = this;
            int result = base.Initialize(pluginServices);

            // Loads content from this assembly, with embedded resources read from the
            // SystemConfigAndroid.Resources set, and shares the root directory of the plugin's
            // local content manager.
            IMCPContentMgr contentMgr = new RENRORIXContentMgr(pluginServices.RENRORIXGameEngine.GraphicsDevice,
                                                          pluginServices.RENRORIXGameEngine.GameServices,
                                                          pluginServices.RENRORIXGameEngine.DebugLogger,
                                                          Assembly.GetExecutingAssembly(),
                                                          new ResourceManager("SystemConfigAndroid.Resources", Assembly.GetExecutingAssembly()));
            contentMgr.RootDirectory = pluginServices.LocalContentManager.RootDirectory;
            _LocalContentMgr = contentMgr;

            // Extract button texture.
            UtilityButton_Texture = Common.MenuCreation.StyleSettings.CreateUtilityButtonTexture(_Engine.GraphicsDevice);
            // The toast service is optional. A missing provider or service leaves the field null,
            // and ShowDataSavedToast then does nothing.
            _ToastService = MyInterface._Engine.RENRORIXGlobalServiceProvider?.GetService(typeof(IFWIToastService)) as IFWIToastService;
            return result;
        }

        /// <summary>
        /// Static helper that returns the same orientation-dependent pair as GetScreenConfig.
        /// </summary>
        public static void GetScreenWidthHeight(out int width, out int height)
        {
            width = Width;
            height = Height;
        }

        public override bool ContainsAdditionalMenu()
        {
            return false;
        }

        /// <summary>
        /// Acts only when the custom cursor is a SystemCursor. The BUSY state turns engine input
        /// off and any other state turns it back on, so a caller must set a non-BUSY state to
        /// restore input.
        /// </summary>
        public void SetCustomCursorState(SystemCursor.AnimationStates sequence)
        {
            if (_CustomCursor != null && _CustomCursor is SystemCursor)
            {
                (_CustomCursor as SystemCursor).SetNewCursorState(sequence);

                // Block Input if the cursor is set to BUSY while saving.
                if (sequence == SystemCursor.AnimationStates.BUSY)
                {
                    (_Engine as RENRORIXGameEngine).InputMgr.IsInputEnabled = false;
                }
                else
                {
                    (_Engine as RENRORIXGameEngine).InputMgr.IsInputEnabled = true;
                }
            }
        }

        /// <summary>
        /// On the first call only, creates the shared screen at the default 1920x1080 size. When a
        /// data store is registered, it then publishes the screen there: an existing
        /// SystemConfigScreen entry has its payload replaced, otherwise a new entry is added. The
        /// screen is built from the _PluginServices field, while the data store comes from the
        /// parameter.
        /// </summary>
        private void ConfigureSystemConfigScreen(IPluginServices pluginServices)
        {
            // If it's new, set it up.
            if (_SystemCfgScreen == null)
            {
                // Create the screen.
                _SystemCfgScreen = new SystemConfigScreen(this,
                                                          _PluginServices,
                                                          _Engine as RENRORIXGameEngine,
                                                          _LocalContentMgr,
                                                          "System Config Screen",
                                                          null,
                                                          DefaultWidth,
                                                          DefaultHeight);
            }

            // If included, write an entry to and engine ObjectStorage.
            if (pluginServices.GlobalServiceContainer.ContainsService(typeof(IDataStore)))
            {
                // If we didn't pass a dataStore explicitly, get the engine's...
                IDataStore myDataStore = (IDataStore)pluginServices.GlobalServiceContainer.GetService(typeof(IDataStore));
                if (myDataStore != null)
                {
                    myDataStore.GetItem("SystemConfigScreen", out _SystemCfgScreenItem);

                    if (_SystemCfgScreenItem == null)
                    {
                        _SystemCfgScreenItem = new DSItem(_SystemCfgScreen);
                        myDataStore.AddItem("SystemConfigScreen", ref _SystemCfgScreenItem);
                    }
                    else
                    {
                        _SystemCfgScreenItem.Payload = _SystemCfgScreen;
                    }
                }
            }
        }

        public void ShowDataSavedToast()
        {
            _ToastService?.ShowToast("Saved", ZALVATROToastPosition.BOTTOM_CENTER);
        }
    }
}
