using System.Linq;

using log4net;

using RENRORIX;
using RENRORIX.Contracts;
using RENRORIX.Engine;
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;

namespace SystemConfig.Navigation
{
    //The menu manager controls the showing and removing of menus to allow for threaded loading of menu resources.
    public class MenuManager : IDisposable
    {
        #region enums

        /// <summary>
        /// Menu ids double as indexes into _Menus, so the order here fixes each menu's slot. NULL
        /// is -1 so it never lands on a slot, and TOTAL_CONSISTENT_MENUS sets how many slots the
        /// constructor pre-creates.
        /// </summary>
        public enum Menus
        {
            NULL = -1,
            MAIN_CONFIG,
            CREDITS,
            APP_CONFIGURATION,
            DEPLOYMENT,
            STARTUP,
            DISPLAY,
            PLUGIN,
            NETWORK,
            LOGGER,
            CACHED_RESOURCES,
            PINPAD,
            PERSISTENT_DATA,
            SYSTEM_TESTS,
            BRIGHTNESS_COLOR_TEST,
            ALIGNMENT_TEST,
            TOUCH_TEST,
            SOUNDS_TEST,
            NETWORK_TEST,
            KEYBOARD_TEST,
            SYSTEM_LOGS,
            CONTENT_PLAYER_LOG,
            PROOF_OF_PLAY_LOG,
            REPORT_DATA_LOG,
            CONNECTED_PLUGINS,
            /// <summary>
            /// CUSTOM_PLUGIN gets a slot in _Menus but is never stored there. Plugin menus are
            /// cached in _PluginMenus by friendly name, and this value only routes CreateMenu and
            /// OnLoadMenuCompleted to that path.
            /// </summary>
            CUSTOM_PLUGIN,
            TOTAL_CONSISTENT_MENUS
        }
        #endregion

        #region delegates
        public delegate void OnBackButtonReleased();

        #endregion

        #region member variables

        //plugin services
        private PluginServices _PluginServices = null;

        /// <summary>
        /// Static, so every MenuManager instance shares the menu being loaded. The loading thread
        /// reads it in RunLoading, and UpdateManager later uses it to decide which cache slot the
        /// result fills.
        /// </summary>
        private static Menus _CurrentlyLoadingMenu = Menus.NULL;
        /// <summary>
        /// Only meaningful while _CurrentlyLoadingMenu is CUSTOM_PLUGIN. It is cleared back to
        /// empty once the plugin menu is stored or the load gives up.
        /// </summary>
        private static string _CurrentlyLoadingPlugin = string.Empty;

        //contains all menus for quick access
        private List<MenuBase> _Menus = new List<MenuBase>();

        //Content Mgr
        private RENRORIXContentMgr _ContentManager = null;

        //Canvas we're allowed to use
        private PanelScaler _Panel = null;

        //Parent screen we give ownership to if we create any Modal Menus
        private GameScreen _ParentScreen = null;

        private RENRORIXGameEngine _Engine = null;

        //Log
        private ILog _Log = null;

        //Flag that we're already loading a new menu. Only load one menu at a time
        private bool _IsLoadingMenu = false;

        //Stores a custom back button logic so menus can 
        private OnBackButtonReleased BackButtonPressedEvent;

        //mutex Lock
        private object _MenuThreadLock = new object();

        //Interfaces to connected plugins
        private Dictionary<string, RENRORIXGameInterface> _PluginInterfaces = new Dictionary<string, RENRORIXGameInterface>();

        //Menus to connected plugin screens. Currently standardizes on only one menu per plugin
        private Dictionary<string, MenuBase> _PluginMenus = new Dictionary<string, MenuBase>();

        //Events
        protected IMCPSystemEvent _MenuExitedEvent;

        //Threading variables. 
        private Thread _LoadingMenuThread = null;
        /// <summary>
        /// True from the moment InitializeThread starts the loader until RunLoading finishes. While
        /// it or _IsLoadingMenu is set, ShowMenu and ShowPluginMenu refuse a new request.
        /// </summary>
        private bool _threadRunning = false;
        /// <summary>
        /// Holds the new menu while the old one plays its slide-out. OnOldMenuRemoved shows it when
        /// the removal callback fires, and it is nulled when no callback will come.
        /// </summary>
        private MenuBase _MenuToShowAfterDelayedRemoval = null;
        //Mutex lock to set ResetEvents
        private object _ResetEventsLock = new object();
        /// <summary>
        /// Set by the loader thread and polled on the main thread in UpdateManager. The menu is
        /// then shown from the update loop rather than from the worker.
        /// </summary>
        private ManualResetEvent _MenuLoadCompleted = null;
        /// <summary>
        /// Handoff slot between the loader thread and UpdateManager. It is written and read only
        /// under _ResetEventsLock.
        /// </summary>
        private MenuBase _MenuLoaded = null;
        /// <summary>
        /// Set by the loader thread when CreateMenu returns null or throws. UpdateManager reacts by
        /// retrying the load on the main thread.
        /// </summary>
        private ManualResetEvent _MenuLoadFailed = null;
        #endregion

        #region constructor/destructor

        /// <summary>
        /// The casts to the concrete types yield null if other implementations are passed. The
        /// constructor then fails on _PluginServices when it subscribes to the exit event and loads
        /// plugins.
        /// </summary>
        public MenuManager(RENRORIXGameEngine engine, IPluginServices pluginServices, IMCPContentMgr contentMgr, PanelScaler panel, IGameScreen parentScreen, ILog log)
        {
            _Engine = engine;

            _PluginServices = pluginServices as PluginServices;

            _ContentManager = contentMgr as RENRORIXContentMgr;

            _Panel = panel;

            _ParentScreen = parentScreen as GameScreen;

            _Log = log;

            //Pre-create a null holder
            for (int i = 0; i < (int)Menus.TOTAL_CONSISTENT_MENUS; i++)
            {
                // Fill one null slot per menu id so _Menus[(int)menu] can be indexed directly. A
                // null slot means that menu has not been created yet.
                _Menus.Add(null);
            }

            //Thread helper events
            _MenuLoadCompleted = new ManualResetEvent(false);
            _MenuLoadFailed = new ManualResetEvent(false);

            //Load connected plugins
            LoadConnectedPlugins();
            // Fired from RemoveMenu when the main config menu is removed with removeMainMenu set.
            _PluginServices.RENRORIXGameEngine.RENRORIXSystemEventNotify.Subscribe("ConfigMenuExitedEvent", out _MenuExitedEvent);
        }

        /// <summary>
        /// Must be called every frame on the main thread, because this is the only place a finished
        /// background load gets shown or a failed one gets retried. WaitOne(0) only checks the
        /// event and never blocks the frame.
        /// </summary>
        public void UpdateManager()
        {
            //Set events for menu load success or failure
            lock (_ResetEventsLock)
            {
                if (_MenuLoadCompleted != null && _MenuLoadCompleted.WaitOne(0))
                {
                    if (_Log != null)
                    {
                        _Log.Info("SYSTEM CONFIG - Menu Loader: Menu loaded. Showing menu. Attempting to display...");
                    }
                    // Reset before showing, so the same load is not handled twice on the next
                    // frame.
                    _MenuLoadCompleted.Reset();
                    OnLoadMenuCompleted(_MenuLoaded);
                    _MenuLoaded = null;
                }
                if (_MenuLoadFailed != null && _MenuLoadFailed.WaitOne(0))
                {
                    if (_Log != null)
                    {
                        _Log.Error(string.Format("MENU MANAGER: Failed to create/load menu. {0}", _CurrentlyLoadingMenu));
                    }
                    // OnLoadMenuFailed retries by creating the menu synchronously on this thread.
                    _MenuLoadFailed.Reset();
                    OnLoadMenuFailed();
                }
            }
        }

        /// <summary>
        /// Aborts any in-flight loader and closes both events. The loader uses ?.Set(), so events
        /// that were nulled while it was finishing are simply skipped.
        /// </summary>
        public void Dispose()
        {
            BackButtonPressedEvent = null;

            lock (_MenuThreadLock)
            {
                CleanUpOldThread();
                _threadRunning = false;
                _IsLoadingMenu = false;

                if (_MenuLoadFailed != null)
                {
                    _MenuLoadFailed.Close();
                    _MenuLoadFailed.Dispose();
                    _MenuLoadFailed = null;
                }

                if (_MenuLoadCompleted != null)
                {
                    _MenuLoadCompleted.Close();
                    _MenuLoadCompleted.Dispose();
                    _MenuLoadCompleted = null;
                }
            }
        }
        #endregion


        #region methods

        //Called when the host engine changes Parent Screen and Panel Scaler. 
        //Allows those to be updated.
        public void SetNewParentInformation(GameScreen parentScreen, PanelScaler panel)
        {

            _Panel = panel;
            _ParentScreen = parentScreen;

        }

        //Back button that runs after menu is closed. BackButtonPressedEvent is
        //subscribed to the menu's OnBackButtonClicked function when the menu is 
        //shown
        public void OnBackButton()
        {
            // When a menu supplied custom back logic, run it first, then rebind the handler to
            // whatever menu is now on top. That menu might not use custom logic.
            if (BackButtonPressedEvent != null)
            {
                BackButtonPressedEvent.Invoke();

                MenuBase visMenu = GetVisibleMenu();
                if (visMenu != null)
                {
                    GameInterface.MainMenuHeader.SetMenuHeader(visMenu.Name);
                    // Cleared before rebinding, so a menu without custom exit logic falls through
                    // to plain removal on the next press.
                    BackButtonPressedEvent = null;
                    if (visMenu.CustomExitLogic)
                    {
                        BackButtonPressedEvent = new OnBackButtonReleased(visMenu.OnBackButtonClicked);
                    }
                }
            }
            else
            {
                //No custom back button logic. Let's just remove this menu
                MenuBase currMenu = GameInterface.NavigationManager.GetVisibleMenu();
                // This relies on a visible menu existing; GetVisibleMenu returns null when none is
                // on screen.
                if (currMenu.CustomExitLogic)
                {
                    currMenu.OnBackButtonClicked();
                }
                else
                {
                    // The one-argument-free overload passes removeMainMenu = true. Backing out of
                    // the main config menu therefore exits the configuration screen.
                    GameInterface.NavigationManager.RemoveVisibleMenu();
                }
            }
        }

        //Returns a loaded menu. May load a new menu if it's not loaded yet.
        public MenuBase GetMenu(Menus _menu, bool _ForceThreadlessLoad)
        {
            MenuBase retVal = null;
            // A menu request made while another is loading always returns null here.
            if (!_IsLoadingMenu && _Menus != null && (int)_menu < _Menus.Count)
            {
                //Try to load menu if it doesn't exist
                if (_Menus[(int)_menu] != null)
                {
                    retVal = _Menus[(int)_menu];
                }
                else if (!_ForceThreadlessLoad)
                {
                    lock (_MenuThreadLock)
                    {
                        //Start up thread for loading the needed menu
                        if (InitializeThread())
                        {
                            _threadRunning = true;
                            _IsLoadingMenu = true;
                        }
                        else
                        {
                            _threadRunning = false;
                            _IsLoadingMenu = false;
                        }
                    }
                }
                else
                {
                    retVal = CreateMenu(_menu);
                }
            }
            return retVal;
        }

        //Returns a loaded plugin menu. May load a new plugin menu if it's not loaded yet.
        public MenuBase GetPluginMenu(string _friendlyName, bool _ForceThreadlessLoad)
        {
            MenuBase retVal = null;
            if (_PluginInterfaces != null && _PluginMenus.ContainsKey(_friendlyName))
            {
                //Try to load menu if it doesn't exist
                if (_PluginMenus[_friendlyName] != null)
                {
                    retVal = _PluginMenus[_friendlyName];
                }
                else if (!_ForceThreadlessLoad)
                {
                    lock (_MenuThreadLock)
                    {
                        //Start up thread for loading the needed menu
                        if (InitializeThread())
                        {
                            _threadRunning = true;
                            _IsLoadingMenu = true;
                        }
                        else
                        {
                            _threadRunning = false;
                            _IsLoadingMenu = false;
                        }
                    }
                }
                else
                {
                    retVal = CreatePluginMenu(_friendlyName);
                }
            }
            return retVal;
        }

        //Gets the menu that is currently visible.
        public MenuBase GetVisibleMenu()
        {
            MenuBase retVal = null;
            if (_Engine != null)
            {
                // The screen list is locked because the engine may change it while this is
                // scanned.
                lock (_Engine.GameScreens)
                {
                    for (int i = _Engine.GameScreens.Count - 1; i >= 0; i--)
                    {
                        if (_Engine.GameScreens[i] != null && !(_Engine.GameScreens[i] is HeaderAndNav) &&
                            !(_Engine.GameScreens[i] is PopupWindowBase) && !(_Engine.GameScreens[i] is PinPad) && _Engine.GameScreens[i] is MenuBase)
                        {
                            retVal = _Engine.GameScreens[i] as MenuBase;
                            break;
                        }
                    }
                }
            }
            return retVal;
        }

        //Creates a menu based on the "Menu" enum.
        //The purpose of this function is so it can be run inside a thread.
        //If the system crashes during this, it's probably a resource loading issue.
        public MenuBase CreateMenu(Menus _menu)
        {
            MenuBase retVal = null;
            //If loading a custom plugin menu, handle it differently, otherwise, we have a hardcoded menuthat we can goback to
            //e.g. Tests, Logs, Network Config, etc.
            if (_menu == Menus.CUSTOM_PLUGIN)
            {
                if (_Log != null)
                {
                    _Log.Info(string.Format("SYSTEM CONFIG - Menu loader: Creating custom plugin menu: {0}", _CurrentlyLoadingPlugin));
                }
                //Return created custom plugin menu
                return CreatePluginMenu(_CurrentlyLoadingPlugin);
            }

            if (_Log != null)
            {
                _Log.Info(string.Format("SYSTEM CONFIG - Menu loader: Creating non-plugin menu: {0}", _menu.ToString()));
            }
            //Create the selected menu. THIS TAKES TIME. That's why it's in the background thread.
            try
            {
                switch (_menu)
                {
                    case Menus.APP_CONFIGURATION:
                        retVal = new ConfigSubMenu(_PluginServices, _ParentScreen, _ContentManager, null); //App Configration Menu
                        break;
                    case Menus.CREDITS:
                        retVal = new Credits.CreditsScreen(_PluginServices, _ParentScreen, _ContentManager, null); //Credits screen
                        break;
                    case Menus.DEPLOYMENT:
                        retVal = new DeploymentDataMenu(_PluginServices, _ParentScreen, _ContentManager, null); //Deployment Config Menu
                        break;
                    case Menus.STARTUP:
                        retVal = new StartUpDataMenu(_PluginServices, _ParentScreen, _ContentManager, null); //StartUp Data Config Menu
                        break;
                    case Menus.DISPLAY:
                        retVal = new DisplayDataMenu(_PluginServices, _ParentScreen, _ContentManager, null); //Display Data Config Menu
                        break;
                    case Menus.PLUGIN:
                        retVal = new PluginListMenu(_PluginServices, _ParentScreen, _ContentManager, null); //Plugin Config Menu
                        break;
                    case Menus.NETWORK:
                        retVal = new NetworkConfigurationMenu(_PluginServices, _ParentScreen, _ContentManager, null); //Network Config Screen
                        break;
                    case Menus.LOGGER:
                        retVal = new LoggerConfigMenu(_PluginServices, _ParentScreen, _ContentManager, null); //Logger Data Config Menu
                        break;
                    case Menus.CACHED_RESOURCES:
                        retVal = new CachedResourcesMenu(_PluginServices, _ParentScreen, _ContentManager, null); //Cached Resources Screen
                        break;
                    case Menus.PINPAD:
                        retVal = new PinPadMenu(_PluginServices, _ParentScreen, _ContentManager, null); //Pin Pad Screen
                        break;
                    case Menus.PERSISTENT_DATA:
                        retVal = new Config.PersistentDataMenu(_PluginServices, _ParentScreen, _ContentManager, null); //Persistent Data Screen
                        break;
                    case Menus.SYSTEM_TESTS:
                        retVal = new TestsMenu(_PluginServices, _ParentScreen, _ContentManager, null); //System tests menu for testing hardware and communications.
                        break;
                    case Menus.BRIGHTNESS_COLOR_TEST:
                        retVal = new BrightnessColorTest(_PluginServices, _ParentScreen, _ContentManager, null); //Brightness and color test
                        break;
                    case Menus.ALIGNMENT_TEST:
                        retVal = new AlignmentTest(_PluginServices, _ParentScreen, _ContentManager, null); //alignment test
                        break;
                    case Menus.TOUCH_TEST:
                        retVal = new TouchScreenTest(_PluginServices, _ParentScreen, _ContentManager, null); //touch screen test
                        break;
                    case Menus.SOUNDS_TEST:
                        retVal = new SoundTest(_PluginServices, _ParentScreen, _ContentManager, null); //sounds test
                        break;
                    case Menus.NETWORK_TEST:
                        retVal = new NetworkTest(_PluginServices, _ParentScreen, _ContentManager, null); //network test
                        break;
                    case Menus.KEYBOARD_TEST:
                        retVal = new KeyboardTest(_PluginServices, _ParentScreen, _ContentManager, null); //keyboard test
                        break;
                    case Menus.SYSTEM_LOGS:
                        retVal = new Logs.LogMenu(_PluginServices, _ParentScreen, _ContentManager, null); //System log menu
                        break;
                    case Menus.CONTENT_PLAYER_LOG:
                        retVal = new Logs.ContentPlayerLogMenu(_PluginServices, _ParentScreen, _ContentManager, null); //Content player log menu
                        break;
                    case Menus.PROOF_OF_PLAY_LOG:
                        retVal = new Logs.ProofOfPlayLogMenu(_PluginServices, _ParentScreen, _ContentManager, null); //Proof of Play log menu
                        break;
                    case Menus.REPORT_DATA_LOG:
                        retVal = new Logs.ReportDataLogMenu(_PluginServices, _ParentScreen, _ContentManager, null); //Report Data log menu
                        break;
                    case Menus.CONNECTED_PLUGINS:
                        retVal = new ConnectedPluginMenu(_PluginServices, _ParentScreen, _ContentManager, null); //Created a connected plugins menu. A catalog of plugins and which ones have configs or not
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                if (_Log != null)
                {
                    _Log.Error(string.Format(
                    "SYSTEM CONFIG - Menu Loader: Failed to initialize loading non-plugin menu: {0}. Error: {1}",
                    _CurrentlyLoadingMenu,
                    e.Message));
                }
                retVal = null;
            }

            return retVal;
        }

        /// <summary>
        /// Create Plugin Menu. Creates the additional config menu if the plugin has one. 
        /// Menu wouldn't even exist as an option if it didn't have one
        /// </summary>
        /// <param name="_friendlyName"></param>
        public MenuBase CreatePluginMenu(string _friendlyName)
        {
            MenuBase retVal = null;
            //Create the selected menu. THIS TAKES TIME. That's why it's in the background thread.
            try
            {
                if (_PluginInterfaces != null && _PluginInterfaces.Count > 0 && _PluginInterfaces.ContainsKey(_friendlyName) && _PluginInterfaces[_friendlyName] != null)
                {
                    //Trigger plugin to send us their config menu if they have one.
                    //If they don't have one, this would have never been called since
                    //the customer would not be shown this menu if they don't have one
                    IMenuBase menu = _PluginInterfaces[_friendlyName].GetMenu(_Engine);
                    if (menu != null)
                    {
                        retVal = menu as MenuBase;
                    }
                }
            }
            catch (Exception e)
            {
                if (_Log != null)
                {
                    _Log.Error(string.Format(
                    "SYSTEM CONFIG - Menu Loader: Failed to initialize loading plugin menu: {0}. Error: {1}",
                    _friendlyName,
                    e.Message));
                }
                retVal = null;
            }

            return retVal;
        }

        //Is a popup present on the screen
        public bool IsDialogPopupOpen()
        {
            bool retVal = false;
            if (_Engine != null)
            {
                lock (_Engine.GameScreens)
                {
                    for (int i = _Engine.GameScreens.Count - 1; i >= 0; i--)
                    {
                        if (_Engine.GameScreens[i] != null && _Engine.GameScreens[i] is PopupWindowBase)
                        {
                            retVal = true;
                            break;
                        }
                    }
                }
            }
            return retVal;
        }

        //Play a menu. Start a thread to load it that way or show the menu when completed.
        public bool ShowMenu(Menus _menu)
        {
            bool retVal = false;

            lock (_MenuThreadLock)
            {
                //Check if we're not running a thread to create a menu or current menu exists            
                if (!_threadRunning && !_IsLoadingMenu)
                {
                    if (_Log != null)
                    {
                        _Log.Info(string.Format("SYSTEM CONFIG - Menu Loader: Attempting to show new menu: {0}", _menu.ToString()));
                    }
                    // Set before GetMenu, because the loader thread and OnLoadMenuCompleted both
                    // read it to know which slot to fill.
                    _CurrentlyLoadingMenu = _menu;

                    //Set busy state
                    GameInterface.MyInterface.SetCustomCursorState(SystemCursor.AnimationStates.BUSY);

                    // GetMenu is called with _MenuThreadLock already held. Re-entering the lock is
                    // allowed since Monitor locks are reentrant on the same thread, and the new
                    // thread blocks in RunLoading until this method returns.
                    GameScreen menu = GetMenu(_menu, false);

                    // Menu already loaded or created on main thread
                    if (menu != null)
                    {
                        GameInterface.MyInterface.SetCustomCursorState(SystemCursor.AnimationStates.NORMAL);

                        //Already visible. Nothing to do
                        if (menu != GetVisibleMenu())
                        {
                            if (_Log != null)
                            {
                                _Log.Info("SYSTEM CONFIG - Menu Loader: Menu already loaded. Attempting to display...");
                            }
                            OnLoadMenuCompleted(menu);
                        }
                        else
                        {
                            if (_Log != null)
                            {
                                _Log.Warn(string.Format("SYSTEM CONFIG - Menu Loader: Menu already visible. Doing nothing: {0}", _menu.ToString()));
                            }
                        }

                        retVal = true;
                    }
                    //We'll show it as soon as it's done loading.
                    else if (menu == null && _threadRunning)
                    {
                        if (_Log != null)
                        {
                            _Log.Warn(string.Format("SYSTEM CONFIG - Menu Loader: Menu not loaded yet. Waiting for menu to load and disabling input. Menu: {0}", _menu.ToString()));
                        }
                        retVal = true;
                    }
                    else
                    {
                        GameInterface.MyInterface.SetCustomCursorState(SystemCursor.AnimationStates.NORMAL);

                        if (_Log != null)
                        {
                            _Log.Warn(string.Format("SYSTEM CONFIG - Menu Loader: Menu failed to start loading thread and menu was still null. {0}", _menu.ToString()));
                        }
                        retVal = false;
                        // Clears the pending id so a later failure retry does not target this
                        // menu.
                        _CurrentlyLoadingMenu = Menus.NULL;
                    }
                }
                //We're already busy loading another menu
                else
                {
                    if (_Log != null)
                    {
                        _Log.Info(string.Format("SYSTEM CONFIG - Menu Loader: Cannot attempt to show another menu ({0}). Already loading menU: ({1}).", _menu.ToString(), _CurrentlyLoadingMenu));
                    }
                    GameInterface.MyInterface.SetCustomCursorState(SystemCursor.AnimationStates.BUSY);
                    retVal = true;
                }
            }
            return retVal;
        }

        //Plug a plugin configuration menu into the systemconfig swimlane
        public bool ShowPluginMenu(string _FriendlyName)
        {
            bool retVal = false;

            lock (_MenuThreadLock)
            {
                //Check if we're not running a thread to create a menu or current menu exists            
                if (!_threadRunning && !_IsLoadingMenu)
                {
                    if (_Log != null)
                    {
                        _Log.Info(string.Format("SYSTEM CONFIG - Menu Loader: Attempting to show new plugin menu: {0}", _FriendlyName));
                    }
                    // CUSTOM_PLUGIN plus _CurrentlyLoadingPlugin together tell the loader and the
                    // completion code which plugin menu is meant.
                    _CurrentlyLoadingMenu = Menus.CUSTOM_PLUGIN;
                    _CurrentlyLoadingPlugin = _FriendlyName;
                    GameInterface.MyInterface.SetCustomCursorState(SystemCursor.AnimationStates.BUSY);

                    GameScreen menu = GetPluginMenu(_FriendlyName, false);

                    // Menu already loaded or created on main thread
                    if (menu != null)
                    {
                        GameInterface.MyInterface.SetCustomCursorState(SystemCursor.AnimationStates.NORMAL);

                        //Already visible. Nothing to do
                        if (menu != GetVisibleMenu())
                        {
                            if (_Log != null)
                            {
                                _Log.Info("SYSTEM CONFIG - Menu Loader: Menu already loaded. Attempting to display...");
                            }
                            OnLoadMenuCompleted(menu);
                        }
                        else
                        {
                            if (_Log != null)
                            {
                                _Log.Warn(string.Format("SYSTEM CONFIG - Menu Loader: Menu already visible. Doing nothing: {0}", _FriendlyName));
                            }
                        }

                        retVal = true;
                    }
                    //We'll show it as soon as it's done loading.
                    else if (menu == null && _threadRunning)
                    {
                        if (_Log != null)
                        {
                            _Log.Warn(string.Format("SYSTEM CONFIG - Menu Loader: Plugin menu not loaded yet. Waiting for Plugin menu to load and disabling input. Menu: {0}", _FriendlyName));
                        }
                        retVal = true;
                    }
                    else
                    {
                        GameInterface.MyInterface.SetCustomCursorState(SystemCursor.AnimationStates.NORMAL);
                        if (_Log != null)
                        {
                            _Log.Warn(string.Format("SYSTEM CONFIG - Menu Loader: Menu failed to start loading thread and menu was still null. {0}", _FriendlyName));
                        }
                        retVal = false;
                        _CurrentlyLoadingPlugin = string.Empty;
                        _CurrentlyLoadingMenu = Menus.NULL;
                    }
                }
                //We're already busy loading another menu
                else
                {
                    if (_Log != null)
                    {
                        _Log.Info(string.Format("SYSTEM CONFIG - Menu Loader: Cannot attempt to show another plugin menu ({0}). Already loading plugin menU: ({1}).", _FriendlyName, _CurrentlyLoadingPlugin));
                    }
                    GameInterface.MyInterface.SetCustomCursorState(SystemCursor.AnimationStates.BUSY);
                    retVal = true;
                }
            }
            return retVal;
        }

        /// <summary>
        /// This means the menu was created not that it was added to the screen
        /// </summary>
        private void OnLoadMenuCompleted(GameScreen screen)
        {
            MenuBase menu = null;
            if (screen != null && (screen is MenuBase))
            {
                menu = screen as MenuBase;
            }

            if (menu != null)
            {
                //Add the menu to the array of menus so we have them for navigation
                if (_CurrentlyLoadingMenu != Menus.CUSTOM_PLUGIN) // Don't store them if they are in the plugin
                {
                    // Only an empty slot is filled, so an existing cached instance is never
                    // replaced.
                    if (_Menus != null && (int)_CurrentlyLoadingMenu < _Menus.Count && _Menus[(int)_CurrentlyLoadingMenu] == null)
                    {
                        _Menus[(int)_CurrentlyLoadingMenu] = menu;
                    }
                }
                else
                {
                    if (_PluginMenus != null && !string.IsNullOrEmpty(_CurrentlyLoadingPlugin) && _PluginMenus.ContainsKey(_CurrentlyLoadingPlugin) && _PluginMenus[_CurrentlyLoadingPlugin] == null)
                    {
                        _PluginMenus[_CurrentlyLoadingPlugin] = menu;
                    }
                    _CurrentlyLoadingPlugin = string.Empty;
                }

                // Set menu as currently loading as null after we store it in the dictionary.
                _CurrentlyLoadingMenu = Menus.NULL;

                // Captured before the new menu is added, so it still refers to the menu being
                // replaced.
                MenuBase oldMenu = GetVisibleMenu();
                //Show the new menu. Don't remove the old one until it's completely offscreen.
                ShowMenu(menu);
                menu.Parent = _ParentScreen;
                
                _MenuToShowAfterDelayedRemoval = menu;
                // The main config menu stays beneath every other menu and is never removed when a
                // new menu opens.
                if (oldMenu != null && !( oldMenu is MainConfig))
                {
                    // When removing, it runs a slide out animation so don't remove until the callback
                    oldMenu.Remove();
                    // After Remove(), an old menu still in the screen list is animating out. Its
                    // removal callback then shows the new menu again; if it is already gone, there
                    // is nothing to wait for.
                    lock (_Engine.GameScreens)
                    {
                        if (_Engine.GameScreens.Contains(oldMenu))
                        {
                            oldMenu.OnMenuRemoved = OnOldMenuRemoved;
                            // RemoveMenu is given the new menu, not oldMenu. It calls Remove() on
                            // it and then shows it again once oldMenu's removal callback fires.
                            RemoveMenu(menu);
                        }
                        else
                        {
                            // ForceRemove was used. This avoids the callback
                            _MenuToShowAfterDelayedRemoval = null;
                        }
                    }
                }
                else
                {
                    _MenuToShowAfterDelayedRemoval = null;
                }
            }
            // Reached on both paths, so a null or non-menu screen still releases the busy state.
            _IsLoadingMenu = false;
            GameInterface.MyInterface.SetCustomCursorState(SystemCursor.AnimationStates.NORMAL);
        }

        //This is called when the Remove() function is finishing removing
        //the old menu. This allows us to wait until an animation is completed
        //to 
        private void OnOldMenuRemoved()
        {
            ShowMenu(_MenuToShowAfterDelayedRemoval);
            _MenuToShowAfterDelayedRemoval = null;
            
        }

        #region Show Menu helpers
        /// <summary>
        /// Rebinds the back button to this menu if it has custom exit logic, then re-adds it.
        /// ForceRemove comes before Add so a menu already in the screen list is not added twice.
        /// </summary>
        private void ShowMenu(MenuBase menu)
        {
            if (menu != null && menu != null)
            {
                BackButtonPressedEvent = null;
                MenuBase loadedMenu = menu;
                if (loadedMenu != null)
                {
                    BackButtonPressedEvent = null;
                    if (loadedMenu.CustomExitLogic)
                    {
                        BackButtonPressedEvent = new OnBackButtonReleased(loadedMenu.OnBackButtonClicked);
                    }
                }
                menu.Visible = true;
                menu.BlocksDraw = true;
                menu.BlocksInput = true;
                menu.BlocksUpdate = true;
                // Removal without the slide-out animation, so no OnMenuRemoved callback fires for
                // this step.
                menu.ForceRemove();
                menu.Add();

                GameInterface.MainMenuHeader.SetMenuHeader(menu.Name);
                GameInterface.MainMenuHeader.SetHeaderVisibility(true);
            }
        }


        #endregion

        //Failed to load workload
        private void OnLoadMenuFailed()
        {
            //Restore cursor
            GameInterface.MyInterface.SetCustomCursorState(SystemCursor.AnimationStates.NORMAL);
            try
            {
                //Attempt to load the menu one more time since creating it on a thread failed.
                _IsLoadingMenu = false;
                if (_CurrentlyLoadingMenu != Menus.CUSTOM_PLUGIN)
                {
                    if (_Log != null)
                    {
                        _Log.Warn(string.Format("SYSTEM CONFIG - Menu Loader: Failed to load non-plugin menu. Attempting threadless load: {0}", _CurrentlyLoadingMenu));
                    }
                    // _CurrentlyLoadingMenu may be NULL here, in which case the cast gives -1,
                    // which passes this check and then indexes out of range. The catch below logs
                    // that.
                    if (_Menus != null && (int)_CurrentlyLoadingMenu < _Menus.Count)
                    {
                        if (_Menus[(int)_CurrentlyLoadingMenu] == null)
                        {
                            _Menus[(int)_CurrentlyLoadingMenu] = GetMenu(_CurrentlyLoadingMenu, true);
                        }
                        if (_Menus[(int)_CurrentlyLoadingMenu] == null)
                        {
                            if (_Log != null)
                            {
                                _Log.Warn("Failed to show menu and will not show menu. Threadless load failed as well.");
                            }
                        }
                        else
                        {
                            // Passes the cached instance. OnLoadMenuCompleted sees the slot
                            // already filled and only shows the menu.
                            OnLoadMenuCompleted(_Menus[(int)_CurrentlyLoadingMenu]);
                        }
                        // Cleared only after OnLoadMenuCompleted, because that method reads it to
                        // pick the cache slot.
                        _CurrentlyLoadingMenu = Menus.NULL;
                    }
                }
                else if (_CurrentlyLoadingMenu == Menus.CUSTOM_PLUGIN)
                {
                    if (_Log != null)
                    {
                        _Log.Warn(string.Format("SYSTEM CONFIG - Menu Loader: Failed to load plugin menu. Attempting threadless load: {0}", _CurrentlyLoadingMenu));
                    }

                    if (_PluginMenus != null && !string.IsNullOrEmpty(_CurrentlyLoadingPlugin) && _PluginMenus.ContainsKey(_CurrentlyLoadingPlugin))
                    {
                        if (_PluginMenus[_CurrentlyLoadingPlugin] == null)
                        {
                            _PluginMenus[_CurrentlyLoadingPlugin] = GetPluginMenu(_CurrentlyLoadingPlugin, true);
                        }

                        if (_PluginMenus[_CurrentlyLoadingPlugin] == null)
                        {
                            if (_Log != null)
                            {
                                _Log.Warn("Failed to show menu and will not show menu. Threadless load failed as well.");
                            }
                        }
                        else
                        {
                            OnLoadMenuCompleted(_PluginMenus[_CurrentlyLoadingPlugin]);
                        }
                        _CurrentlyLoadingMenu = Menus.NULL;
                        _CurrentlyLoadingPlugin = string.Empty;
                    }
                }
            }
            catch (Exception e)
            {
                if (_Log != null)
                {
                    _Log.Error(string.Format("SYSTEM CONFIG - Menu Loader: Failed to load menu. Failed to execute threadless load. Menu will not show. {0}", e.Message));
                }
            }
            finally
            {
                // Left false even if the retry threw, so later menu requests are not locked out.
                _IsLoadingMenu = false;
            }
        }

        /// <summary>
        /// Removing MainConfig happens only with removeMainMenu; it stops the interface, hides the
        /// header and raises ConfigMenuExitedEvent. Any other menu is removed, and the header and
        /// back button are rebound to the menu that is then on top.
        /// </summary>
        public bool RemoveMenu(MenuBase menuBase, bool removeMainMenu = false)
        {
            bool retval = false;
            if (menuBase != null)
            {
                if (menuBase is MainConfig)
                {
                    //Remove the main menu, and exit
                    if (removeMainMenu)
                    {
                        GameInterface.MyInterface.Stop();
                        GameInterface.MainMenuHeader.SetHeaderVisibility(false);
                        _MenuExitedEvent.TriggerEvent();
                        retval = true;
                    }
                }
                //Don't allow us to remove the last menu.
                //Otherwise just remove the current menu and
                //update nav header
                else
                {
                    // Remove() may run a slide-out animation, so the menu can still be in the
                    // screen list just after this call.
                    menuBase.Remove();
                    retval = true;

                    // get the visible menu after removing the current menu
                    menuBase = GetVisibleMenu();

                    // Make sure the back button information is saved
                    BackButtonPressedEvent = null;

                    if (menuBase != null)
                    {
                        GameInterface.MainMenuHeader.SetMenuHeader(menuBase.Name);
                        if (menuBase.CustomExitLogic)
                        {
                            BackButtonPressedEvent = new OnBackButtonReleased(menuBase.OnBackButtonClicked);
                        }
                    }

                    // Show the header if the new menu should show the header
                    GameInterface.MainMenuHeader.SetHeaderVisibility(true);
                    // menuBase is null when no menu is left beneath, so this call needs a visible
                    // menu to remain.
                    GameInterface.MainMenuHeader.SetMenuHeader(menuBase.Name);
                }
            }
            return retval;
        }

        public bool RemoveVisibleMenu()
        {
            return RemoveVisibleMenu(true);
        }

        public bool RemoveVisibleMenu(bool removeMainMenu)
        {
            //Check if we're exiting the current menu
            MenuBase currMenu = GetVisibleMenu();

            return RemoveMenu(currMenu, removeMainMenu);
        }

        #region Thread Helper functions

        /// <summary>
        /// Thread.Abort stops the loader wherever it is. Failures are logged and the thread state
        /// is cleared regardless.
        /// </summary>
        private void CleanUpOldThread()
        {
            lock (_MenuThreadLock)
            {
                try
                {
                    if (_LoadingMenuThread != null)
                    {
                        _LoadingMenuThread.Abort();
                    }
                }
                catch (Exception e)
                {
                    if (_Log != null)
                    {
                        _Log.Error("Failed to clean up old menu manager thread information. " + e.Message);
                    }
                }
                finally
                {
                    _LoadingMenuThread = null;
                    _threadRunning = false;
                }
            }
        }

        /// <summary>
        /// Returns true if a loader is running or was just started. On a start failure it runs the
        /// threadless retry straight away, while the caller's _MenuThreadLock is still held.
        /// </summary>
        private bool InitializeThread()
        {
            bool retVal = false;
            lock (_MenuThreadLock)
            {
                retVal = _threadRunning;
                if (!_threadRunning)
                {
                    try
                    {
                        if (_Log != null)
                        {
                            _Log.Debug("MENU MANAGER: Creating thread to load requested menu");
                        }
                        // Any leftover thread is aborted before a new one is created, so only one
                        // loader exists at a time.
                        CleanUpOldThread();
                        _LoadingMenuThread = new Thread(new ParameterizedThreadStart(LoadingThreadFunc));
                        _LoadingMenuThread.Priority = System.Threading.ThreadPriority.Highest;
                        _LoadingMenuThread.Name = "Menu Loading Thread";
                        _LoadingMenuThread.Start(this);
                        retVal = true;
                    }
                    catch (Exception e)
                    {
                        if (_Log != null)
                        {
                            _Log.Debug(string.Format("MENU MANAGER: Failed to create thread to load menu. {0}", e.Message));
                        }
                        OnLoadMenuFailed();
                        CleanUpOldThread();
                        retVal = false;
                    }
                }
            }
            return retVal;
        }


        /// <summary>
        /// Static entry point; the instance comes in through ParameterizedThreadStart.
        /// </summary>
        private static void LoadingThreadFunc(object instance)
        {
            MenuManager menuManager = instance as MenuManager;
            if (menuManager != null)
            {
                menuManager.RunLoading();
            }
        }

        private void RunLoading()
        {
            // Holds _MenuThreadLock for the whole build. This makes the thread wait until the
            // ShowMenu call that started it releases the lock, and it blocks other callers of this
            // lock until the menu is built.
            lock (_MenuThreadLock)
            {
                try
                {
                    _threadRunning = true;
                    // Built from the static _CurrentlyLoadingMenu, which the requester set before
                    // starting this thread.
                    MenuBase workload = CreateMenu(_CurrentlyLoadingMenu);
                    //Run the creation logic
                    lock (_ResetEventsLock)
                    {
                        if (workload != null)
                        {
                            _MenuLoaded = workload;
                            _MenuLoadCompleted?.Set();
                        }
                        else
                        {
                            _MenuLoadFailed?.Set();
                        }
                    }
                    _threadRunning = false;
                }
                catch (Exception e)
                {
                    if (_Log != null)
                    {
                        _Log.Error(string.Format("MENU MANAGER: Failed to create/load menu. {0}", e.Message));
                    }
                    _threadRunning = false;
                    lock (_ResetEventsLock)
                    {
                        _MenuLoadFailed?.Set();
                    }
                }
            }
        }
        #endregion

        #region Connected Plugins Helpers

        //Loads all connected plugins into their dictionaries so we can call
        //their GetMenu function.
        private void LoadConnectedPlugins()
        {
            // Every registered plugin is read once at construction, so plugins that connect later
            // are not listed.
            List<IPluginInfo> plugins = _PluginServices.GlobalServiceContainer.GetService<List<IPluginInfo>>();

            //Load each plugin into the plugins dictionary
            foreach (IPluginInfo plugin in plugins)
            {
                string friendlyName;
                //try getting friendly name
                if (!string.IsNullOrEmpty(plugin.FriendlyName) && !plugin.FriendlyName.Equals("Plugin"))
                {
                    friendlyName = plugin.FriendlyName;

                    //prevent systemconfig from listing itself
                    if (friendlyName == GameInterface.MyInterface.FriendlyName)
                    {
                        continue;
                    }
                }
                else
                {
                    //use dllname
                    try
                    {
                        friendlyName = Path.GetFileNameWithoutExtension(plugin.DLLName);
                    }
                    catch (Exception e)
                    {
                        // If the name cannot be parsed as a path, it is used unchanged.
                        friendlyName = plugin.DLLName; //we saved a .dllname that wasn't a path. just set it to whatever the name is
                        if (_Log != null)
                        {
                            _Log.Error(string.Format("plugin.dll name was not a path, just set it to whatever the name is: {0}", plugin.DLLName), e);
                        }
                    }

                    //Filter android plugin.
                    if (String.Equals(friendlyName, "SystemConfigAndroid", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                }
                
                // Plugins whose interface is not an RENRORIXGameInterface are left out, since their
                // menu cannot be requested.
                RENRORIXGameInterface pluginInterface = plugin.GameInterface as RENRORIXGameInterface;

                if (pluginInterface != null)
                {
                    AddPluginToList(friendlyName, pluginInterface);
                }
            }
        }

        //adds the plugin to the PluginInterfaces and PluginMenus dictionaries
        private void AddPluginToList(string friendlyName, RENRORIXGameInterface pluginInterface)
        {
            // The first plugin with a given friendly name wins; later duplicates are ignored. Both
            // dictionaries get the same keys, and the menu entry starts null to mean not yet
            // loaded.
            if (_PluginInterfaces != null && !_PluginInterfaces.ContainsKey(friendlyName) && !_PluginMenus.ContainsKey(friendlyName))
            {
                _PluginInterfaces.Add(friendlyName, pluginInterface);
                _PluginMenus.Add(friendlyName, null);
            }
        }


        //Returns the plugin keys for all connect plugins
        public List<string> GetConnectedPluginKeys()
        {
            // Null only if _PluginMenus is null. With no plugins this returns an empty list.
            List<string> retVal = null;
            if (_PluginMenus != null)
            {                
                retVal = _PluginMenus.Keys.ToList();
            }
            return retVal;
        }

        //Does the indexed plugin have a menu to show
        public bool DoesPluginHaveMenu(string pluginName)
        {
            bool retVal = false;
            //Loads the needed plugin from the dictionary, then returns if it has a custom menu or not.
            // This is a virtual call not a real config menu yet.
            RENRORIXGameInterface pluginInterface;
            // An unknown name or a null interface returns false. The check asks the interface and
            // does not build the menu.
            if (_PluginInterfaces != null && _PluginInterfaces.TryGetValue(pluginName, out pluginInterface))
                return pluginInterface != null && pluginInterface.ContainsAdditionalMenu();

            return retVal;
        }
        #endregion

        #endregion
    }
}
