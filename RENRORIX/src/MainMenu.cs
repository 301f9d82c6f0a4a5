using Common.DataManagement;
using System;
using System.IO;
using RENRORIX.Component;
using RENRORIX.Contracts;
using CommonShared;
using RENRORIX.Engine;
using RENRORIX.Menu;
using System.Linq;
using RENRORIX.ContentItem;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace RENRORIX
{
    /// <summary>
    /// The main menu class.  Endless possibilities here.
    /// </summary>
    public class MainMenu : GameScreen
    {
        // UI Access Button
        private OnScreenButton _ConfigAccessButton;

        /// <summary>
        /// An event that notifies if the config access button changes positions.
        /// </summary>
        protected IMCPSystemEvent _AccessButtonPositionChanged;

        // Pin Pad
        private PinPad _LoginPinPad;
        private IDSItem _ActiveLogin;
        private IDSItem _LoginRequired;
        
        // Position of the pin pad
        /// <summary>
        /// Position of the security pinpad used for config access.
        /// </summary>
        protected Vector2 _PinPadPosition = Vector2.Zero;

        /// <summary>
        /// Indicates that the security pinpad width.
        /// </summary>
        protected int _PinpadWidth = 600;
        /// <summary>
        /// Indicates that the security pinpad height.
        /// </summary>
        protected int _PinpadHeight = 800;

        private IMCPSystemEvent _MainAppLoaded;
        private DeploymentStatusSymbol _DeploymentNotificationSprite;

        /// <summary>
        /// An event that indicates the visible state of the deployment status symbol has changed.
        /// </summary>
        protected IMCPSystemEvent _DeploymentStatusSymbolChanged;

        /// <summary>
        /// //Current screenInstance used to play/destroy scripts.
        /// </summary>
        protected ScriptScreenInstance _ScreenInstance;

        /// <summary>
        /// Number of seconds to play the startup script for
        /// </summary>
        protected int _StartupScriptPlayTime;

        /// <summary>
        /// Time that startup script actually starts playing
        /// </summary>
        protected TimeSpan _StartupScriptStartTime;

        /// <summary>
        /// Indicates that the main menu state is MainMenu.Unknown.
        /// </summary>
        protected State _InternalState = State.Unknown;

        /// <summary>
        /// Shared variable indicating the gameplay state.
        /// </summary>
        protected IDSItem _MainGameState;
        /// <summary>
        /// Shared variable indicating authorization level for pin pad.
        /// </summary>
        protected IDSItem _PinAuthorizationLevel;

        /// <summary>
        /// Event that is triggered when a new deployment has been downloaded.
        /// </summary>
        protected IMCPSystemEvent _DeploymentEvent;

        /// <summary>
        /// Event that is triggered when a deployment check will be requested.
        /// </summary>
        protected IMCPSystemEvent _DeploymentCheckEvent;

        /// <summary>
        /// //Event that is triggered when a button to access the config pin pad is being pressed.
        /// </summary>
        protected IMCPSystemEvent _ConfigButtonEvent;

        private GameMain _GameMain;
        private bool _WasLoggedOut = true;  // grants one shot from within Update to check for a successful pin entry

        /// <summary>
        /// The warning dialog for safe mode
        /// </summary>
        protected PopupWindow _WarningDialog;

        private TextComponent _SystemMessage;

        /// <summary>
        /// sets Initialized to true
        /// </summary>
        /// <param name="gameMain">Reference to game plugin</param>
        /// <param name="engine">Reference to the game engine.</param>
        /// <param name="contentManager">Reference to the RENRORIX content manager.</param>
        public MainMenu(GameMain gameMain, RENRORIXGameEngine engine, IMCPContentMgr contentManager)
            : base(engine, contentManager, name: "Main Menu")
        {
            _GameMain = gameMain;

            _ScreenInstance = new ScriptScreenInstance(_Engine);

            //Load the content for the main menu
            LoadContent();

            // The shared data store items exist only when a pin pad was created. On slave displays
            // LoadContent creates none, so these keys are not registered there.
            if (_LoginPinPad != null)
            {
                _PinAuthorizationLevel = new DSItem(_LoginPinPad.AuthorizationLevel);
                GlobalServicesHelper.GlobalDataStore.AddItem("AuthorizationLevel", ref _PinAuthorizationLevel);

                _ActiveLogin = new DSItem(_LoginPinPad.GetLastLoginEntry());
                GlobalServicesHelper.GlobalDataStore.AddItem("ActiveLogin", ref _ActiveLogin);
               
                _LoginRequired = new DSItem(_LoginPinPad.LoginRequired);  
                GlobalServicesHelper.GlobalDataStore.AddItem("RequiredLogin", ref _LoginRequired);              
            }

            // The same event is triggered once a startup or default script begins playing and
            // after a config access press.
            GlobalServicesHelper.GlobalEventSystem.Subscribe("MainAppDoneLoadingEvent", out _MainAppLoaded);                       

            _Engine.AddDisplaySizeChangedHandler(OnDisplaySizeChanged);
        }

        private void RecalculateAccessButtonPosition()
        {
            //Get button access button data from the system config
            int buttonWidth, buttonHeight, buttonLocX, buttonLocY;
            Vector2 desiredScreenPosition = Vector2.Zero;
            ConfigurationAccess.AccessButtonLocations accessLocation; // 1 = Top Right, 2 = Bottom Left, 3 = Bottom Right
            AppMain.SystemConfigInfo.ConfigAccess.GetAccessButtonData(out accessLocation, out buttonLocY, out buttonLocX, out buttonWidth, out buttonHeight);


            switch (accessLocation)
            {
                case ConfigurationAccess.AccessButtonLocations.TOP_RIGHT:
                    // The position is worked out in screen pixels. For example, on a 1920-wide
                    // display a 100-wide top-right button starts at X = 1820.
                    desiredScreenPosition.X = _Engine.DisplayDimensions.X - buttonWidth;
                    break;
                case ConfigurationAccess.AccessButtonLocations.BOT_LEFT:
                    desiredScreenPosition.Y = _Engine.DisplayDimensions.Y - buttonHeight;
                    break;
                case ConfigurationAccess.AccessButtonLocations.BOT_RIGHT:
                    desiredScreenPosition.X = _Engine.DisplayDimensions.X - buttonWidth;
                    desiredScreenPosition.Y = _Engine.DisplayDimensions.Y - buttonHeight;
                    break;
                default:  // Leaving for coding redundancy, but this shouldn't get hit unless 0 is entered.
                    desiredScreenPosition = Vector2.Zero;
                    break;
            }

                // get the desired screen position of the button.
            Vector2 newPos = _Engine.ScreenToLocalCoord(null, desiredScreenPosition);
            // The size is converted by mapping the far corner and subtracting. For example, at a
            // local scale of 0.5 a 100-pixel button becomes 50 wide.
            Vector2 refPoint = new Vector2(desiredScreenPosition.X + buttonWidth, desiredScreenPosition.Y + buttonHeight);
            Vector2 farPoint = _Engine.ScreenToLocalCoord(null, refPoint);



            int newWidth = (int)(farPoint.X - newPos.X);
            int newHeight = (int)(farPoint.Y - newPos.Y);
            
            // process with updating the width and height and positon of the button.     
            if (_ConfigAccessButton != null)
            {
                _ConfigAccessButton.Width = newWidth;
                _ConfigAccessButton.Height = newHeight;
                _ConfigAccessButton.Position = newPos;

                // The resolved screen position is written back to the config, so later reads of
                // the button data return coordinates rather than the original offsets.
                AppMain.SystemConfigInfo.ConfigAccess.SetAccessButtonData((int)desiredScreenPosition.X, (int)desiredScreenPosition.Y, buttonWidth, buttonHeight, (int)accessLocation);
            }
        }


        private void ScreenDimensionsChanged(uint windowWidth, uint windowHeight)
        {
            //Scale to fit the screen
            var panelWidth = _Engine.DisplayDimensions.X;
            var panelHeight = _Engine.DisplayDimensions.Y;

            if (_Engine.ConstrainScreenProportions)
            {
                float windowAspectRatio = (windowWidth / (float)windowHeight);
                float panelAspectRatio = (panelWidth / (float)panelHeight);
                // The panel keeps its own aspect ratio by growing past the window on one axis and
                // centring. For example, a 1920x1080 panel (1.78) in a 1280x1024 window (1.25)
                // becomes 1820 wide at X = -270, so the sides fall outside the window.
                if (panelAspectRatio > windowAspectRatio)
                {
                    int newWidth = (int)(windowWidth * (panelAspectRatio / windowAspectRatio));
                    Panel.ResetOriginalSize(newWidth, (int)windowHeight);
                    // uint minus int widens to long, so a negative offset stays negative here
                    // instead of wrapping around.
                    Panel.Position = new Vector2((windowWidth - newWidth) / 2, 0);
                }
                else
                {
                    int newHeight = (int)(windowHeight * (windowAspectRatio / panelAspectRatio));
                    Panel.ResetOriginalSize((int)windowWidth, newHeight);
                    Panel.Position = new Vector2(0, (windowHeight - newHeight) / 2);
                }
            }
            else
            {
                Panel.Position = Vector2.Zero;
                Panel.ResetOriginalSize((int)windowWidth, (int)windowHeight);
            }

            RecalculateAccessButtonPosition();
            // The button and pin pad positions depend on the new display dimensions, so they are
            // recalculated after the panel is resized.
            RecalculatePinPadPosition();

            if (_DeploymentNotificationSprite != null)
            {
                _DeploymentNotificationSprite.Position = new Vector2(0, _Engine.DisplayDimensions.Y - _DeploymentNotificationSprite.FrameSize.Y);
            }
        }

        //Event handler for something that changes the window size.
        //This is only specialized for MainMenu, and NOT for MainApp!
        /// <summary>
        /// Resizes the main menu and its panel when the display size changes.
        /// </summary>
        /// <param name="width">New display width.</param>
        /// <param name="height">New display height.</param>
        /// <param name="rotation">Display rotation.</param>
        protected virtual void OnDisplaySizeChanged(uint width, uint height, uint rotation)
        {
            Point newScreenSize = CalculateNewScreenSize(width, height);

            Width = newScreenSize.X;
            Height = newScreenSize.Y;

            // ScreenDimensionsChanged resets the panel size again from the window size, so the
            // size set here is only the starting point.
            Panel.ResetOriginalSize(Width, Height);
            ScreenDimensionsChanged(width, height);
        }

        private void CreateConfigButtonAccessedEvent()
        {
            if (_ConfigButtonEvent == null && _Engine.RENRORIXSystemEventNotify != null)
            {
                _Engine.RENRORIXSystemEventNotify.Subscribe("ConfigButtonPressedEvent", out _ConfigButtonEvent);
            }
        }
       

       private bool _PinPadContentLoaded;
        public void OnConfigAccessBtn(Keys D)
        {
            // The pin pad content is loaded lazily on the first button press and only once.
            if(!_PinPadContentLoaded)
            {
                _PinPadContentLoaded = true;

                _LoginPinPad.LoadContent();
            }
            _ConfigButtonEvent.TriggerEvent();

            // This only applies when the shared level was set to NONE elsewhere while the pad
            // still holds a login. The pad is reset to match and the one-shot login check in
            // MasterDisplayUpdate is re-armed.
            if (((KeypadPinCategory)_PinAuthorizationLevel.Payload != _LoginPinPad.AuthorizationLevel) && ((KeypadPinCategory)_PinAuthorizationLevel.Payload == KeypadPinCategory.NONE))
            {
                _LoginPinPad.Reset();            
                _WasLoggedOut = true;
                _PinAuthorizationLevel.Payload = _LoginPinPad.AuthorizationLevel;
            }

            if ((bool)_LoginRequired.Payload)
            {
                _LoginPinPad.SetLoginRequired(true);

                bool contains = _Engine.UserInterfaceScreen.Contains(_LoginPinPad);

                if (_LoginPinPad != null)
                {
                    // The pad is only shown when nobody is logged in and it is not already on
                    // screen. An existing login goes straight to service mode.
                    if ((_LoginPinPad.AuthorizationLevel <= KeypadPinCategory.NONE) && !contains)
                    {
                        _LoginPinPad.Reset();
                        if (!_Engine.UserInterfaceScreen.Contains(_LoginPinPad))
                        {
                            _LoginPinPad.AddComponent(_Engine.UserInterfaceScreen);                            
                        }
                        _LoginPinPad.FadeIn();
                    }
                    else if (_LoginPinPad.AuthorizationLevel > KeypadPinCategory.NONE)
                    {
                        _ActiveLogin.Payload = _LoginPinPad.GetLastLoginEntry();
                        _GameMain.EnterServiceMode();
                    }
                }
            }
            else
            {
                // Without a required login, service mode opens immediately. Any stored login is
                // cleared and the one-shot login check is re-armed.
                _LoginPinPad.Reset();
               _LoginPinPad.SetLoginRequired(false);
                _WasLoggedOut = true;
                _ActiveLogin.Payload = null;
                _GameMain.EnterServiceMode();
            }

            _MainAppLoaded?.TriggerEvent();  
        }

        #region public methods

        /// <summary>
        /// Dispose the game component.
        /// </summary>
        public override void Dispose()
        {
            // Unhooking the display handler stops the engine from calling back into a disposed
            // menu.
            if (_Engine != null)
            {
                _Engine.RemoveDisplaySizeChangedHandler(OnDisplaySizeChanged);
            }
            if (_WarningDialog != null)
            {
                _WarningDialog.Visible = false;
                _WarningDialog.Dispose();
                _WarningDialog = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// Override of the base class Input() method to handle the mouse clicks and keyboard input
        /// </summary>
        public override void Input()
        {
            switch (_InternalState)
            {
                case State.PlayStartupScript:
                    // While the pad holds a login during the script and waiting states, service
                    // mode entry is checked on every input pass. The game-playing states skip it.
                    if ((_LoginPinPad != null) && (_LoginPinPad.AuthorizationLevel > KeypadPinCategory.NONE))
                    {
                        _GameMain.CheckForServiceModeentry();
                    }
                    break;
                case State.LoadDefaultScript:
                    if ((_LoginPinPad != null) && (_LoginPinPad.AuthorizationLevel > KeypadPinCategory.NONE))
                    {
                        _GameMain.CheckForServiceModeentry();
                    }
                    break;
                case State.PlayDefaultScript:
                    if ((_LoginPinPad != null) && (_LoginPinPad.AuthorizationLevel > KeypadPinCategory.NONE))
                    {
                        _GameMain.CheckForServiceModeentry();
                    }
                    break;
                case State.DefaultGameWaitingForPlay:
                    if ((_LoginPinPad != null) && (_LoginPinPad.AuthorizationLevel > KeypadPinCategory.NONE))
                    {
                        _GameMain.CheckForServiceModeentry();
                    }
                    break;
                case State.DefaultGamePlaying:
                    break;
                case State.DefaultGameClose:
                    break;
                default:
                    break;
            }
            base.Input();
        }

        private void CreatePinPad()
        {
            // Create the pin pad content
            if (_LoginPinPad == null)
            {
                _LoginPinPad = new PinPad(_GameMain.PluginService, _Engine.UserInterfaceScreen, _Engine.GlobalContentMgr as RENRORIXContentMgr, "RENRORIX.PinPad", 
                    AppMain.SystemConfigInfo.Pins);
               _LoginPinPad.SetLoginRequired(AppMain.SystemConfigInfo.LoginRequired);
                _LoginPinPad.Depth = 0.1f;
                _LoginPinPad.Visible = true;
                CommonShared.RenrorixVector pinPos;
                AppMain.SystemConfigInfo.ConfigAccess.GetAccessPinPadData(out pinPos, out _PinpadWidth, out _PinpadHeight);
                _PinPadPosition = new Vector2(pinPos.X, pinPos.Y);

                // scale the pin pad up on high density displays
                if (_Engine.DisplayDPI > 240)
                {
                    _PinpadWidth = (int)(_PinpadWidth * (_Engine.DisplayDPI / 240f));
                    _PinpadHeight = (int)(_PinpadHeight * (_Engine.DisplayDPI / 240f));
                    if (_PinpadWidth > _Engine.NativeGameScreenWidth)
                    {
                        _PinpadWidth = _Engine.NativeGameScreenWidth;
                    }
                    if (_PinpadHeight > _Engine.NativeGameScreenHeight)
                    {
                        _PinpadHeight = _Engine.NativeGameScreenHeight;
                    }
                }
            }
        }

        private void RecalculatePinPadPosition()
        {
            // get the desired screen position of the pinpad w/height and width.
            Vector2 newPos = _Engine.ScreenToLocalCoord(null, _PinPadPosition);
            Vector2 refPoint = new Vector2(_PinPadPosition.X + _PinpadWidth, _PinPadPosition.Y + _PinpadHeight);
            Vector2 farPoint = _Engine.ScreenToLocalCoord(null, refPoint);

            int newWidth = (int)(farPoint.X - newPos.X);
            int newHeight = (int)(farPoint.Y - newPos.Y);

            if (_LoginPinPad != null)
            {
                _LoginPinPad.Position = newPos;
                _LoginPinPad.Width = newWidth;
                _LoginPinPad.Height = newHeight;
            }
        }

        /// <summary>
        /// Load the content for the main menu.
        /// </summary>
        /// <returns></returns>
        public override bool LoadContent()
        {
            // Only on master display
            if (_Engine.InputDisabled == false)
            {
                //Create the config access button
                _ConfigAccessButton = new OnScreenButton(_Engine.UserInterfaceScreen, _ContentManager, _Engine.UserInterfaceScreen, Vector2.Zero,
                    100, 100, new Color(255, 75, 75, 255),
                    RENRORIX.Component.ButtonBase.ButtonType.NONE, RENRORIX.Component.ButtonBase.OSButtonState.NORMAL,
                    Keys.None, btnText: "here");

                _ConfigAccessButton.Depth = 0.1f;
                _ConfigAccessButton.Origin = Vector2.Zero;
                _ConfigAccessButton.OnButtonPressed = OnConfigAccessBtn;
                _ConfigAccessButton.IsDisabled = AppMain.SystemConfigInfo.ConfigAccess.IsDisabled;

                _Engine.RENRORIXSystemEventNotify.Subscribe("AccessButtonPositionChange", out _AccessButtonPositionChanged);
                    
                CreateConfigButtonAccessedEvent();

                //Create pin pad
                CreatePinPad();

                //Create Sprite for translation arrived indicator
                _DeploymentNotificationSprite = new DeploymentStatusSymbol(_Engine.UserInterfaceScreen, _ContentManager, _Engine.UserInterfaceScreen, GlobalServicesHelper.GlobalServiceContainer);
                _DeploymentNotificationSprite.Depth = 0.1f;
                // The symbol starts fully transparent.
                _DeploymentNotificationSprite.ScreenComponentColor = new Color(255, 255, 255, 0);
                    _Engine.RENRORIXSystemEventNotify.Subscribe("DeploymentStatusSymbolChange", out _DeploymentStatusSymbolChanged);
                if (AppMain.SystemCfgHandler.SystemConfigMain.DeploymentStatusIconEnabled)
                {
                    _DeploymentNotificationSprite.AddComponent(_Engine.UserInterfaceScreen);
                }
                else
                {
                    _DeploymentNotificationSprite.RemoveComponent();
                }
            }

            //Set the first script to play
            _InternalState = State.LoadStartupScript;

            _StartupScriptPlayTime = AppMain.SystemConfigInfo.StartupScriptPlayTime;

            Initialized = true;

            return base.LoadContent();
        }

        /// <summary>
        /// Override of the base class Add() method to add this game component to the game engine
        /// </summary>
        public override void Add()
        {
            base.Add();

            if (_Engine.InputDisabled == false)    //On master display
            {
                _MainGameState = new DSItem(_InternalState);
                GlobalServicesHelper.GlobalDataStore.AddItem("MAINGAMESTATE", ref _MainGameState);
            }
        }

        /// <summary>
        /// Override of the bas class Remove() method to remove this game component from the game engine
        /// </summary>
        public override void Remove()
        {
            // Destroying the script screen and removing the pad here keeps neither on screen after
            // the menu leaves the engine.
            if (_ScreenInstance != null)
            {
                _ScreenInstance.DestroyScreen();
            }

            if (_LoginPinPad != null)
            {
                _LoginPinPad.Remove();
                // The pad is reset as well as removed, so a login does not survive removal of the
                // menu.
                _LoginPinPad.Reset();
            }
            base.Remove();
        }


        /// <summary>
        /// Override of the base class Update method. Process queries, update screen(s)  
        /// </summary>
        /// <param name="gameTime">a game time object reference</param>
        public override void Update(GameTime gameTime)
        {
            if (_DeploymentNotificationSprite != null)
            {
                if (_DeploymentStatusSymbolChanged != null)
                {
                    //We can poll the _DeploymentStatusSymbolChanged since it automatically resets after a WaitOne on it with a 0 waitTime
                    if (_DeploymentStatusSymbolChanged.Event.WaitOne(0))
                    {
                        //If we're turning it ON, well, turn it ON, otherwise turn it OFF
                        if ((AppMain.SystemCfgHandler.SystemConfigMain != null) && AppMain.SystemCfgHandler.SystemConfigMain.DeploymentStatusIconEnabled)
                        {
                            _DeploymentNotificationSprite.AddComponent(_Engine.UserInterfaceScreen);
                        }
                        else
                        {
                            _DeploymentNotificationSprite.RemoveComponent();
                        }
                    }
                }
            }

            if (_ConfigAccessButton != null )
            {
                // see if the button has changed, if not, do nothing.
                if(_AccessButtonPositionChanged != null)
                {
                    // This is a zero-timeout poll. The button is only recalculated on frames where
                    // the position event was signalled.
                    if (_AccessButtonPositionChanged.Event.WaitOne(0))  // no waiting, just polling to reset.
                    {

                        RecalculateAccessButtonPosition();
                    }
                }
            }

            if (_Engine.InputDisabled)
            {
                //Master state has not been received, can't do anything just return
                if ((_MainGameState == null) && !GlobalServicesHelper.GlobalDataStore.GetItem("MAINGAMESTATE", out _MainGameState, false))
                {
                    return;
                }
                SlaveDisplayUpdate(gameTime);
            }
            else
            {
                MasterDisplayUpdate(gameTime);
                //Set the state for the slave displays.
                _MainGameState.Payload = _InternalState;
            }
            base.Update(gameTime);
        }

        #endregion public methods


        #region protected methods

        //Main display is responsible for state management
        protected void MasterDisplayUpdate(GameTime gameTime)
        {
            // Any authorization level other than -1 (none) means we're logged in.
            if (_WasLoggedOut)
            {
                // While logged out, the shared level is refreshed every frame from the pad. The
                // first frame with a level other than NONE clears the flag and opens service
                // access once through the same path as a button press.
                _PinAuthorizationLevel.Payload = _LoginPinPad.AuthorizationLevel;

                if (_LoginPinPad.AuthorizationLevel != KeypadPinCategory.NONE)
                {
                    _WasLoggedOut = false;
                    OnConfigAccessBtn(Keys.C);
                }
            }
            var localScripts = AppMain.SystemConfigInfo.Scripts;

            //Main menu state machine
            switch (_InternalState)
            {
                case State.LoadStartupScript:
                    // This branch runs every time the state machine re-enters LoadStartupScript.
                    // CreateDeploymentEvent only subscribes once because it checks for an existing
                    // event.
                    _Engine.RENRORIXSystemEventNotify.Subscribe("ReDeploymentEventTrigger", out _DeploymentCheckEvent);
                    CreateDeploymentEvent(localScripts);
                    if (AppMain.SystemConfigInfo.StartUpScriptEnabled)
                    {
                        //Create the screen container for the non interactive game content
                        _ScreenInstance.CreateNewScreen();
                        _ScreenInstance.Screen.AddComponent(_Engine.MainAppScreen);

                        bool verticalDisplay = false;
                        if ((_Engine != null) && (_Engine.NativeGameScreenHeight > _Engine.NativeGameScreenWidth))
                        {
                            verticalDisplay = true;
                        }

                        //If StartupScript.text file doesn't exit, create it
                        if (!File.Exists(Path.Combine(AppMain.SystemConfigInfo.FullScriptDirectory, AppMain.SystemConfigInfo.StartupScript)))
                        {
                            SystemConfig.CreateDefaultStartUpScripts(AppMain.SystemConfigInfo.FullScriptDirectory,
                                AppMain.SystemConfigInfo.StartupScript, AppMain.SystemConfigInfo.StartupScriptIntro);
                        }
                        //Paint the intro screen
                        if ((verticalDisplay && _ScreenInstance.Read(AppMain.SystemConfigInfo.StartupScript_Vertical) >= 0)
                            || _ScreenInstance.Read(AppMain.SystemConfigInfo.StartupScript) >= 0)
                        {
                            _StartupScriptStartTime = gameTime.TotalGameTime;
                            _InternalState = State.PlayStartupScript;
                            _MainAppLoaded?.TriggerEvent();
                        }
                        else
                        {
                            _InternalState = State.WaitForDeploymentScript;
                        }
                    }
                    else
                    {
                        _InternalState = State.WaitForDeploymentScript;
                    }
                    // This check runs after the startup script choice and overrides it. A low
                    // LastExitCode with automatic safe mode enabled parks the menu even when the
                    // startup script has already started.
                    if (_GameMain.LastExitCode < -3 && AppMain.SystemConfigInfo.AutomaticSafeModeEnabled)
                    {
                        _InternalState = State.DefaultScriptParkedDueToCrashes;
                        _MainAppLoaded?.TriggerEvent();
                        break;
                    }
                    break;

                case State.PlayStartupScript:
                    //If startupscript has been played for the configured time move on
                    if ((int)(gameTime.TotalGameTime - _StartupScriptStartTime).TotalSeconds >= _StartupScriptPlayTime)
                    {
                        _InternalState = State.WaitForDeploymentScript;
                    }
                    break;

                case State.WaitForDeploymentScript:
                    //Wait for the next poll file to appear
                    if (_DeploymentEvent != null && !_DeploymentEvent.Event.WaitOne(0))
                    {
                        break;
                    }

                    AppMain.SystemConfigInfo.TurnOffIntroStartUpScript();

                    if (_DeploymentEvent != null)
                    {
                        // The event is cleared explicitly after the poll so the same deployment is
                        // not seen again in PlayDefaultScript.
                        _DeploymentEvent.Event.Reset();
                    }

                    _InternalState = State.LoadDefaultScript;
                    break;

                case State.LoadDefaultScript:

                    if (_LoginPinPad.AuthorizationLevel != KeypadPinCategory.NONE)
                    {
                        _PinAuthorizationLevel.Payload = _LoginPinPad.AuthorizationLevel;
                    }

                    // This is a little redundant, but I wanted to err on the side on caution for NULL
                    if ((localScripts == null) || (localScripts.Scripts == null) || ((localScripts.LastPlayedScript == null) && (localScripts.Scripts[0].FileName == null)))
                    {
                        break;
                    }
                    else
                    {
                        if (localScripts.LastPlayedScript != null)
                        {
                            // The break inside this loop only leaves the for loop, and the break
                            // after it leaves the switch. If no FriendlyName matches
                            // LastPlayedScript, the state stays LoadDefaultScript and the search
                            // is repeated every frame.
                            for (int index = 0; index < localScripts.Scripts.Length; index++) {
                                if (localScripts.Scripts[index].FriendlyName == localScripts.LastPlayedScript)
                                {
                                    _ScreenInstance.CreateNewScreen();
                                    _ScreenInstance.Screen.AddComponent(_Engine.MainAppScreen);
                                    _ScreenInstance.Read(AppMain.SystemConfigInfo.Scripts.Scripts[index].FileName);
                                    _InternalState = State.PlayDefaultScript;
                                    _MainAppLoaded?.TriggerEvent();
                                    break;
                                }
                            }
                            break;
                        }
                        else if (localScripts.Scripts[0].FileName != null)
                        {
                            _ScreenInstance.CreateNewScreen();
                            _ScreenInstance.Screen.AddComponent(_Engine.MainAppScreen);
                            _ScreenInstance.Read(AppMain.SystemConfigInfo.Scripts.Scripts[0].FileName);
                            _InternalState = State.PlayDefaultScript;
                            _MainAppLoaded?.TriggerEvent();
                            break;
                        }
                        else //We should never get here
                        {
                            break;
                        }
                    }

                case State.PlayDefaultScript:
                    //Wait for next poll event

                    if (_LoginPinPad.AuthorizationLevel != KeypadPinCategory.NONE)
                    {
                        _PinAuthorizationLevel.Payload = _LoginPinPad.AuthorizationLevel;
                        _InternalState = State.DefaultGameOpen;
                    }

                    if (_DeploymentEvent != null && _DeploymentEvent.Event.WaitOne(0))
                    {
                        _DeploymentEvent.Event.Reset();
                        //Reload the default script if it is the one currently playing
                        if (string.Equals(localScripts.Scripts[0].FileName, _ScreenInstance.GetPlayingScript()))
                        {
                            _InternalState = State.LoadDefaultScript;
                        }
                    }

                    break;

                case State.DefaultGameOpen:

                    // StartDefaultGame is retried every frame until it returns true. The script
                    // screen is destroyed only once the game has started.
                    if (_GameMain.StartDefaultGame())
                    {
                        _InternalState = State.DefaultGameWaitingForPlay;
                        if (_ScreenInstance != null)
                        {
                            _ScreenInstance.DestroyScreen();
                        }
                    }
                    else if (_DeploymentEvent != null && _DeploymentEvent.Event.WaitOne(0))
                    {
                        _DeploymentEvent.Event.Reset();
                        //Reload the default script if it is the one currently playing
                        if (string.Equals(localScripts.Scripts[0].FileName, _ScreenInstance.GetPlayingScript()))
                        {
                            _InternalState = State.LoadDefaultScript;
                        }
                    }
                    else if (_DeploymentCheckEvent != null && _DeploymentCheckEvent.Event.WaitOne(0) && string.IsNullOrEmpty(DeploymentStoreEntry.GetMainStoreEntry(GlobalServicesHelper.GlobalDataStore).UrlPath))
                    {
                        _InternalState = State.PlayStartupScript;
                        _ScreenInstance.Read(AppMain.SystemConfigInfo.StartupScript);
                        _StartupScriptStartTime = gameTime.TotalGameTime;
                    }

                    break;

                case State.DefaultGameWaitingForPlay:
                    // If the game failed to start (bad scripts, missing assets, etc.), stop it
                    // so it does not stay in an invisible state.
                    if ((_GameMain.ActiveGame != null) && _GameMain.ActiveGame.IsStarted == false)
                    {
                        _GameMain.ActiveGame.Stop();

                        _LoginPinPad.Reset();
                        _PinAuthorizationLevel.Payload = _LoginPinPad.AuthorizationLevel;

                        _InternalState = State.DefaultGameClose;
                    }

                    break;

                case State.DefaultGameClose:
                    // DefaultGameClose lasts one frame. MAINGAMESTATE carries it for that update
                    // before the menu reloads the default script.
                    _InternalState = State.LoadDefaultScript;
                    break;


                // This case runs once: the state moves to WaitForRestart, which has no case, so
                // the menu stays there until the app restarts.
                case State.DefaultScriptParkedDueToCrashes:
                    CreateSystemMessage();
                    _SystemMessage.Text = "Safe Mode Enabled. Restart app to enable deployment.";
                    _SystemMessage.Visible = true;
                    _SystemMessage.AddComponent(_Engine.MainAppScreen);

                    _WarningDialog = new PopupWindow(_GameMain.PluginService, _Engine.UserInterfaceScreen, _Engine.GlobalContentMgr as RENRORIXContentMgr,
                        _Engine.UserInterfaceScreen.Panel, "Oops!", "Oh my!", "Gotcha!",
                                "Content Player has stopped unexpectedly several times in a row.\nCheck your current deployment and configuration as a possible cause of the problem.", (int)(_Engine.NativeGameScreenWidth / 2.5f), (int)(_Engine.NativeGameScreenHeight / 2.5f));
                    _WarningDialog.LoadContent();
                    _WarningDialog.Show();
                    _InternalState = MainMenu.State.WaitForRestart;
                    break;
                default:
                    break;
            }
        }

        private void okBtn_Click()
        { }


        private void CreateDeploymentEvent(ScriptList s)
        {
            //Create corresponding event only if both the event does not already exist and
            // we have a legit scripts with a deployment URL.
            if (s?.Scripts != null && s.Scripts.Any() && s.Scripts[0].DeploymentUrl != null
                && _DeploymentEvent == null && _Engine.RENRORIXSystemEventNotify != null)
            {
                DeploymentStoreEntry deploymentEntry = DeploymentStoreEntry.GetMainStoreEntry(GlobalServicesHelper.GlobalDataStore);
                string eventName = deploymentEntry.ModificationEventName;

                if (!string.IsNullOrEmpty(eventName))
                {
                    _Engine.RENRORIXSystemEventNotify.Subscribe(eventName, out _DeploymentEvent);                    
                }
                else
                {
                    // don't have an event name, so just dream one up
                    _Engine.RENRORIXSystemEventNotify.Subscribe("DSMTranslation_Main", out _DeploymentEvent);
                }
                  
                // set the event if it was already done at startup.
                if (_DeploymentEvent != null)
                {
                    // A modification that was signalled before this subscription is carried over,
                    // so a deployment finished at startup is not missed.
                    if (deploymentEntry.ModificationInitialEvent?.Event != null && deploymentEntry.ModificationInitialEvent.Event.WaitOne(0))
                    {
                        _DeploymentEvent.Event.Set();
                    }
                }
            }
        }

        //Slave Screen State Management
        protected void SlaveDisplayUpdate(GameTime gameTime)
        {
            switch (_InternalState)
            {                
                case State.LoadStartupScript:
                    _StartupScriptStartTime = gameTime.TotalGameTime;
                    _InternalState = State.PlayStartupScript;
                    break;

                case State.PlayStartupScript:
                    //If startupscript has been played for the configured time move on
                    if ((int)(gameTime.TotalGameTime - _StartupScriptStartTime).TotalSeconds >= _StartupScriptPlayTime)
                    {
                        _InternalState = State.LoadDefaultScript;
                    }
                    break;

                case State.LoadDefaultScript:
                    if (_ScreenInstance != null)
                    {
                        _ScreenInstance.CreateNewScreen();
                    }
                    _ScreenInstance.Screen.AddComponent(_Engine.MainAppScreen);

                    //If the first file name is not null
                    if (AppMain.SystemConfigInfo.Scripts.Scripts[0].FileName != null)
                    {
                        string LocalFileName = AppMain.SystemConfigInfo.Scripts.Scripts[0].FileName;
                        _ScreenInstance.Read(LocalFileName);
                    }
                    _InternalState = State.PlayDefaultScript;
                    break;

                case State.PlayDefaultScript:
                    //wait for next poll event                    
                    if ((State)_MainGameState.Payload >= State.DefaultGameOpen && (State)_MainGameState.Payload < State.DefaultGameClose)
                    {
                        _InternalState = State.DefaultGameOpen;
                    }
                    break;

                case State.DefaultGameOpen:
                    if (_ScreenInstance != null)
                    {
                        _ScreenInstance.DestroyScreen();
                    }
                    break;

                case State.DefaultGameClose:
                    _InternalState = State.LoadDefaultScript;
                    break;

                default:
                    break;
            }
        }

        private void CreateSystemMessage()
        {
            // The message is built once and reused. Later calls leave its text and visibility to
            // the caller.
            if (_SystemMessage == null)
            {
                _SystemMessage = new TextComponent(this, _ContentManager, Panel);
                // The message covers 95% of the native screen and is centred. For example, on a
                // 1920-wide screen it is 1824 wide at X = 48.
                _SystemMessage.Width = (int)(_Engine.NativeGameScreenWidth * .95f);
                _SystemMessage.Height = (int)(_Engine.NativeGameScreenHeight * .95f);
                _SystemMessage.TextCenterMode = CenterMode.BOTH;
                _SystemMessage.FontSize = 26;
                _SystemMessage.Position = new Vector2((_Engine.NativeGameScreenWidth - _SystemMessage.Width) / 2, (_Engine.NativeGameScreenHeight - _SystemMessage.Height) / 2);
                _SystemMessage.Visible = false;
                _SystemMessage.ScreenComponentColor = Microsoft.Xna.Framework.Color.White;
                _SystemMessage.Depth = 0f;                
                    _SystemMessage.RemoveComponent();                
            }            
        }
        #endregion protected methods

        #region sub-classes

        /// <summary>
        /// Enumerates the state of the main menu.
        /// </summary>
        public enum State
        {
            Unknown = -1,
            LoadStartupScript = 0,                      //initial state
            PlayStartupScript = 1,                      //Playing startup script
            WaitForDeploymentScript,                    //Waiting for first deployment script
            LoadDefaultScript,                          //Loading the default script
            PlayDefaultScript,                          //playing the default script
            PINEntryBegin,                              //Config access button clicked, create pin pad
            PINEntrySuccess,                            //Pin pad input was verified
            PINEntryFail,                               //Pin pad input failed, inform the user or just fade the pad out?
            DefaultGameOpen,                            //Game is open for play
            DefaultGameWaitingForPlay,                  //Game is loaded waiting for play
            DefaultGamePlaying,                         //Game is playing
            DefaultGameClose,                           //Game is closing
            DefaultScriptParkedDueToCrashes,
            WaitForRestart,
            /// <summary>
            /// This counts the members after Unknown: LoadStartupScript is 0, so TOTAL_STATES is
            /// 14. Append new states before it so the numeric order other code compares against
            /// stays intact.
            /// </summary>
            TOTAL_STATES,                               //Total available number of states in this enum
        }

        #endregion
    }
}
