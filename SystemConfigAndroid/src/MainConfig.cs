/*
 * Builds and lays out the top-level configuration menu. It has a header titled with the menu's
 * name, a panel below the header with four large buttons that each ask the navigation manager for
 * a submenu, and a bottom-left info button that toggles a drop-down of app and device details. The
 * constructor gathers those details from the assembly, the Android build and the engine data
 * store, creates every component, then calls CalculateRotatedPositions to place the panel, buttons
 * and info controls for portrait or landscape. While the drop-down is open, Input sends input only
 * to it and its button, and closes it on a release outside both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using RENRORIX;
using RENRORIX.Component;
using RENRORIX.ContentItem;
using RENRORIX.Contracts;
using Common.MenuCreation;
using SystemConfig.Navigation;
using CommonShared;

namespace SystemConfig 
{
    public class MainConfig : MenuBase 
    {
        /// <summary>
        /// Each value indexes one slot of _Buttons and TOTAL_TYPES gives the slot count. A new menu
        /// entry needs a value placed before TOTAL_TYPES and a button assigned to its slot.
        /// </summary>
        private enum MenuSelectionTypes
        {
            AppConfiguration,
            SystemTests,
            SystemLogs,
            ConnectedPlugins,      
            //Last Entry
            TOTAL_TYPES
        }


        protected GameInterface _GameInstance;
        /// <summary>
        /// The constructor fills this with null placeholders, then assigns a button to each slot.
        /// Every slot must be filled before the loop that calls AddComponent on each entry.
        /// </summary>
        private List<BigMenuButton> _Buttons = new List<BigMenuButton>();
        public ConfigSubMenu _configSubMenu;

        private IconButton _DeviceInfoButton;
        private DropDown _DeviceInfoPopUp;

        /// <summary>
        /// Info button positions for the closed and the open drop-down. The open position sits just
        /// above the drop-down, so the button stays reachable while the list is shown.
        /// </summary>
        private Vector2 _InfoPosClosed;
        private Vector2 _InfoPosOpen;

        private PanelScaler _MainPanel;

        /// <summary>
        /// GameInterface.MainMenuHeader must already exist, because the header title and the main
        /// panel's size and offset come from it. GameInterface.Start configures the screen before
        /// building this menu.
        /// </summary>
        public MainConfig(GameInterface gameInstance, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
            : base(gameInstance.PluginServices, parentScreen, contentManager, panel, "Application Configuration Menu", GameInterface.DefaultWidth, GameInterface.DefaultHeight, true)
        {
            MenuBackgroundColor = CustomColors.Background_Light;
            GameInterface.MainMenuHeader.SetMenuHeader(this.Name);

            // Create Child Panels.
            _MainPanel = new PanelScaler(this, _ContentManager, this.Panel, "Main Menu - Main Panel", this.Width, this.Height - (int)GameInterface.MainMenuHeader.GetHeaderSize(_InPortraitMode).Y);
            // The main panel fills the menu below the header. For example, with a 100-high header
            // on the 1080-high menu, the panel is 980 high and starts at y 100.
            _MainPanel.Position = new Vector2(0, (int)GameInterface.MainMenuHeader.GetHeaderSize(_InPortraitMode).Y);

            // The drop-down rows start with this assembly's name and version, followed by Android
            // build details and data-store values, one row per list entry.
            Assembly cpAssembly = CommonShared.MiscUtilityFunctions.GetAssembly();

            // Create list of strings for app info. Version, Environment Info, etc.
            List<string> appInformation = new List<string>() { cpAssembly.GetName().Name, "Content Player Version: " + cpAssembly.GetName().Version };
            string targetSDKVersion = string.Empty;
            string currentSDKVersion = string.Empty;

            // Both SDK reads are wrapped, so a failure is only logged at debug level and leaves
            // the value empty for the fallbacks below to replace.
            try
            {
                currentSDKVersion = Android.OS.Build.VERSION.SdkInt.ToString();
                targetSDKVersion = Android.App.Application.Context.ApplicationInfo.TargetSdkVersion.ToString();
            }
            catch (Exception e)
            {
                _Log.Debug(e);
            }

            //Set information that would not produce meaningful data if empty, or fails
            if (string.IsNullOrEmpty(targetSDKVersion))
            { targetSDKVersion = "Unavailable"; }
            //Must use Sdk due to min sdk being older than 17.
            if (string.IsNullOrEmpty(currentSDKVersion))
            { currentSDKVersion = Android.OS.Build.VERSION.Sdk; }

            // Release, hardware, manufacturer, model and product are read directly and are not
            // checked for empty values.
            appInformation.Add("App Target SDK: " + targetSDKVersion);
            appInformation.Add("Current OS SDK: " + currentSDKVersion);
            appInformation.Add("Release: " + Android.OS.Build.VERSION.Release);
            appInformation.Add("Hardware: " + Android.OS.Build.Hardware);
            appInformation.Add("Manufacturer: " + Android.OS.Build.Manufacturer);
            appInformation.Add("Model: " + Android.OS.Build.Model);
            appInformation.Add("Product: " + Android.OS.Build.Product);

            // The unique device ID is stored as a byte array. Older IDs carry 8 trailing zero bytes,
            // which are trimmed before the ID is shown.
            IDataStore dataStore = (DataStore)_PluginServices.GlobalServiceContainer.GetService(typeof(IDataStore));
            // Without a data store, the hardware ID, start time and admin class name rows are all
            // left out.
            if (dataStore != null)
            {
                IDSItem uniqueDeviceID;
                if (dataStore.GetItem("UniqueDeviceID", out uniqueDeviceID) && uniqueDeviceID.Payload != null)
                {
                    try
                    {   // Convert unique Hardware ID to string
                        // BitConverter writes each byte as two hex digits joined by dashes. After
                        // the dashes are removed and the case lowered, a 16-byte ID becomes 32
                        // characters, and characters 16 to 31 hold its last 8 bytes. A payload
                        // that is not a byte array throws, and the catch below logs it without
                        // adding the row.
                        string deviceID = BitConverter.ToString((byte[])uniqueDeviceID.Payload).Replace("-", "").ToLower();

                        // If the last 8 bytes are zero, remove them.
                        ulong testValueForOldDeviceID;
                        // ulong.TryParse reads decimal digits only, so the tail parses only when
                        // all 16 hex characters are digits, and the ID is cut only when the parsed
                        // value is 0. A tail of sixteen '0' characters keeps just the first 16
                        // characters, while a tail like 00000000000000ab fails to parse and all 32
                        // characters stay.
                        if (deviceID.Length >= 32 && ulong.TryParse(deviceID.Substring(16, 16), out testValueForOldDeviceID) && testValueForOldDeviceID == 0)
                        {   // deviceID passed without error, so this is an old device ID that needs to be squashed
                            deviceID = deviceID.Substring(0, 16);
                        }

                        appInformation.Add($"Hardware ID: {deviceID}");
                    }
                    catch (Exception ex)
                    {
                       _Log?.Error($"Could not convert Unique Device ID to string for main page, {ex.Message}", ex);
                    }
                }
                // The same out variable is reused for the start-time entry, whose payload is shown
                // through its string conversion.
                if (dataStore.GetItem("ApplicationStartTime", out uniqueDeviceID) && uniqueDeviceID.Payload != null)
                {
                    // Inserted at index 1 so the start time sits between the assembly name and the
                    // version, giving name, App Started, version, App Target SDK, and so on.
                    appInformation.Insert(1, $"App Started: {uniqueDeviceID.Payload}");                          
                }

                if (_PluginServices?.GlobalServiceContainer != null)
                {
                    // A missing ICosuService or an empty name adds nothing. Otherwise the label
                    // and the name take two separate rows, so the name gets a full row to itself.
                    string cosuAdminClassName = (_PluginServices.GlobalServiceContainer.GetService(typeof(ICosuService)) as ICosuService)?.GetAdminClassName();
                    if (!string.IsNullOrEmpty(cosuAdminClassName))
                    {
                        appInformation.Add("Admin Class Name: ");
                        appInformation.Add(cosuAdminClassName);
                    }
                }
            }

            // Create the device information popup.
            Vector2 deviceInfoPopUpSize = new Vector2(650, 40);
            // A 50x50 toggle button whose release handler switches the drop-down between shown and
            // hidden.
            _DeviceInfoButton = new IconButton("InfoButton", this, _ContentManager, Panel, Vector2.Zero, 50, 50, ButtonBase.ButtonType.TOGGLE_BUTTON, ButtonBase.OSButtonState.ENABLED, null);
            _DeviceInfoButton.SetUpButton("icon-information.xnb", string.Empty, Color.Transparent, CustomColors.Text_Main_Dark, 0f, Vector4.Zero, Color.Transparent, Color.Transparent);
            // Bottom-left, 10 pixels from the left and bottom edges of the 1080-high landscape
            // layout, so a 50-high button sits at y 1020. CalculateRotatedPositions later uses the
            // orientation's height instead.
            _InfoPosClosed = new Vector2(10, 1080 - _DeviceInfoButton.Height - 10);
            _DeviceInfoButton.Position = _InfoPosClosed;
            _DeviceInfoButton.Depth = 0.200f; // Middle
            _DeviceInfoButton.OnButtonReleased = OnDeviceInfoButtonClicked;

            _DeviceInfoPopUp = new DropDown(this, _ContentManager, Panel, "Device Info Drop Down", this.Depth - 0.001f); // Above
            _DeviceInfoPopUp.BlocksInput = false;
            _DeviceInfoPopUp.AddComponent();
            _DeviceInfoPopUp.SetUpDropDown(deviceInfoPopUpSize, CustomColors.Info, 2, 0);

            // Create the right amount of text items, for the right amount of length.
            int i = 0;
            // Each info string becomes one white-backed label, 650 wide and 40 high, left-aligned
            // and vertically centered. Only the first row, the assembly name, gets the tap handler
            // that opens the credits menu.
            foreach (string item in appInformation)
            {
                TextComponent text = CreateNewLabel(_DeviceInfoPopUp, _DeviceInfoPopUp, Vector2.Zero, (int)deviceInfoPopUpSize.X, (int)deviceInfoPopUpSize.Y, item, CenterMode.MIDDLE_LEFT, CustomColors.Text_Main_Dark);
                text.BackgroundColor = Color.White;
                _DeviceInfoPopUp.AddItem(text);
                // Special action
                if (i == 0)
                {
                    text.OnTouchGesture += OnCreditsClicked;
                }
                i++;
            }

            // Replaces the depth given at creation with the button's depth plus 0.010.
            _DeviceInfoPopUp.Depth = _DeviceInfoButton.Depth + 0.010f;
            _DeviceInfoPopUp.Position = Vector2.Zero;
            // The drop-down's bottom edge sits 5 pixels below the button's bottom, and its left
            // edge 5 pixels left of the button. With the button at y 1020 and 50 high, a drop-down
            // of height H starts at 1075 - H.
            _DeviceInfoPopUp.Position = new Vector2(_DeviceInfoButton.Position.X - 5, _DeviceInfoButton.Position.Y + 5 + _DeviceInfoButton.Height - _DeviceInfoPopUp.Height);
            // The open button y is (1075 - H) - 5 - 50 = 1020 - H, so opening lifts the button by
            // exactly the drop-down's height and leaves it 5 pixels above the list.
            _InfoPosOpen = new Vector2(_InfoPosClosed.X, _DeviceInfoPopUp.Position.Y - 5 - _DeviceInfoButton.Height);

            // Starts hidden, matching the closed button position and the button's up state.
            _DeviceInfoPopUp.HideDropDown();

            // Create the right amount of buttons based on the enum.
            for (int i2 = 0; i2 < (int)MenuSelectionTypes.TOTAL_TYPES; i2++)
            {
                _Buttons.Add(null);
            }

            _GameInstance = gameInstance;

            // The initial positions and the 305x392 size are literal values.
            // CalculateRotatedPositions places the grid again using the StyleSettings button size
            // and spacing.
            BigMenuButton button = new BigMenuButton("APP CONFIGURATIONS",
                                                  this,
                                                  contentManager,
                                                  _MainPanel,
                                                  new Vector2(205, 420),
                                                  305,
                                                  392,
                                                  ButtonBase.ButtonType.MOMENTARY_BUTTON,
                                                  ButtonBase.OSButtonState.ENABLED,
                                                  null);

            button.SetUpBigMenuButton("icon-sliders.xnb", "APP CONFIGURATIONS", CustomColors.Background_Light, CustomColors.Text_Main_Dark, 0.5f, new Vector4(50), CustomColors.Accent_Blue, CustomColors.Stroke_Dark, CustomColors.Stroke_Light, Color.White, true);
            button.OnButtonReleased = OnAppConfigurationClicked;
            _Buttons[(int)MenuSelectionTypes.AppConfiguration] = button;

            button = new BigMenuButton("SYSTEM TESTS",
                                          this,
                                          contentManager,
                                          _MainPanel,
                                          new Vector2(606, 420),
                                          305,
                                          392,
                                          ButtonBase.ButtonType.MOMENTARY_BUTTON,
                                          ButtonBase.OSButtonState.ENABLED,
                                          null);

            button.SetUpBigMenuButton("icon-cog.xnb", "SYSTEM TESTS", CustomColors.Background_Light, CustomColors.Text_Main_Dark, 0.5f, new Vector4(50), CustomColors.Accent_Green, CustomColors.Stroke_Dark, CustomColors.Stroke_Light, Color.White, true);
            button.OnButtonReleased = OnSystemTestClicked;
            _Buttons[(int)MenuSelectionTypes.SystemTests] = button;

            button = new BigMenuButton("SYSTEM LOGS",
                                                    this,
                                                    contentManager,
                                                    _MainPanel,
                                                    new Vector2(1007, 420),
                                                    305,
                                                    392,
                                                    ButtonBase.ButtonType.MOMENTARY_BUTTON,
                                                    ButtonBase.OSButtonState.ENABLED,
                                                    null);

            button.SetUpBigMenuButton("icon-books.xnb", "SYSTEM LOGS", CustomColors.Background_Light, CustomColors.Text_Main_Dark, 0.5f, new Vector4(50), CustomColors.Accent_Orange, CustomColors.Stroke_Dark, CustomColors.Stroke_Light, Color.White, true);
            button.OnButtonReleased = OnSystemLogClicked;
            _Buttons[(int)MenuSelectionTypes.SystemLogs] = button;

            button = new BigMenuButton("CONNECTED PLUGINS",
                                          this,
                                          contentManager,
                                          _MainPanel,
                                          new Vector2(1408, 420),
                                          305,
                                          392,
                                          ButtonBase.ButtonType.MOMENTARY_BUTTON,
                                          ButtonBase.OSButtonState.ENABLED,
                                          null);

            button.SetUpBigMenuButton("icon-plugin.xnb", "CONNECTED PLUGINS", CustomColors.Background_Light, CustomColors.Text_Main_Dark, 0.5f, new Vector4(50), CustomColors.Accent_Gray, CustomColors.Stroke_Dark, CustomColors.Stroke_Light, Color.White, true);
            button.OnButtonReleased = OnConnectedPluginClicked;
            button.ScreenComponentColor = Color.Red;
            _Buttons[(int)MenuSelectionTypes.ConnectedPlugins] = button;
            //
            // Add all the buttons to this game menu.
            //
            foreach (var buttonItem in _Buttons)
            {
                // Every button is attached to this menu and made visible, so each slot must hold a
                // button by now.
                buttonItem.AddComponent(this);
                buttonItem.Visible = true;
            }

            // Forced layout pass so the positions match the current orientation once all
            // components exist.
            CalculateRotatedPositions(_InPortraitMode, true);

            // Set Blocking
            BlocksDraw = true;
            BlocksInput = true;
            BlocksUpdate = true;
        }

        /// <summary>
        /// Sets handled to report the gesture as consumed after the credits menu is requested.
        /// </summary>
        private void OnCreditsClicked(GestureSample gesture, ref bool handled)
        {
            GameInterface.NavigationManager.ShowMenu(MenuManager.Menus.CREDITS);
            handled = true;
        }

        /// <summary>
        /// Always records the orientation, but rebuilds the layout only when forced and already
        /// initialized. The menu panel takes its parent's size, the main panel takes the
        /// orientation's size minus the header height, the big buttons form a centered grid, and
        /// the info button and drop-down are anchored to the new bottom edge. The base
        /// implementation is called in every case.
        /// </summary>
        public override void CalculateRotatedPositions(bool _PortraitMode, bool force)
        {
            _InPortraitMode = _PortraitMode;

            if (force && _Initialized)
            {
                this.Panel.ResetOriginalSize(Panel.ParentScaler.Width, Panel.ParentScaler.Height);

                int width = Size_LandScape.X;
                int height = Size_LandScape.Y;

                if (_InPortraitMode)
                {
                    width = Size_Portrait.X;
                    height = Size_Portrait.Y;
                }

                int menuHeaderHeight = (int)GameInterface.MainMenuHeader.GetHeaderSize(_InPortraitMode).Y;

                _MainPanel.ResetOriginalSize(width, height - menuHeaderHeight);
                _MainPanel.Position = new Vector2(0, menuHeaderHeight);

                int numPerRow = 0;
                if (base.InPortraitMode)
                {
                    numPerRow = 2;
                }
                else
                {
                    numPerRow = 4;
                }

                // Integer division gives 4 / 4 = 1 row in landscape and 4 / 2 = 2 rows in
                // portrait.
                int numRows = _Buttons.Count / numPerRow;

                int r = 0;
                int n = 0;

                // Centers the grid by taking half the panel, minus half the total button width,
                // minus half the gaps. For illustration, a 1920-wide landscape panel with 305-wide
                // buttons and spacing 96 gives X = 960 - 610 - 144 = 206.
                Vector2 startPos = new Vector2((_MainPanel.Width / 2) - (StyleSettings.BigButton_Width * numPerRow / 2) - (StyleSettings.General_Spacing_Small * (numPerRow - 1) / 2), (_MainPanel.Height / 2) - (StyleSettings.BigButton_Height * numRows / 2) - (StyleSettings.General_Spacing_Small * (numRows - 1) / 2));

                foreach (var button in _Buttons)
                {
                    // n is the column and r the row. After each button, n advances, then wraps to
                    // 0 at numPerRow while r increases, so in portrait buttons 0 and 1 fill row 0
                    // and buttons 2 and 3 fill row 1.
                    button.Position = new Vector2(startPos.X + (StyleSettings.BigButton_Width + StyleSettings.General_Spacing_Small) * n, (startPos.Y + (StyleSettings.BigButton_Height + StyleSettings.General_Spacing_Small) * r));
                    n++;

                    if (n % numPerRow == 0)
                    {
                        r++;
                        n = 0;
                    }
                }

                // Same anchoring as in the constructor, but using the orientation's height instead
                // of the fixed 1080. The open position is recomputed from the drop-down's current
                // height.
                _InfoPosClosed = new Vector2(10, height - _DeviceInfoButton.Height - 10);
                _DeviceInfoButton.Position = _InfoPosClosed;

                _DeviceInfoPopUp.Position = new Vector2(_DeviceInfoButton.Position.X - 5, _DeviceInfoButton.Position.Y + 5 + _DeviceInfoButton.Height - _DeviceInfoPopUp.Height);
                _InfoPosOpen = new Vector2(_InfoPosClosed.X, _DeviceInfoPopUp.Position.Y - 5 - _DeviceInfoButton.Height);
            }

            base.CalculateRotatedPositions(_InPortraitMode, force);
        }

        /// <summary>
        /// Uses the drop-down's visibility as the toggle state and keeps the button's up or down
        /// look and its position in step with it.
        /// </summary>
        private void OnDeviceInfoButtonClicked(Keys key)
        {
            if (_DeviceInfoPopUp.Visible)
            {
                _DeviceInfoPopUp.HideDropDown();
                _DeviceInfoButton.Up();
                _DeviceInfoButton.Position = _InfoPosClosed;
            }
            else
            {
                _DeviceInfoPopUp.ShowDropDown();
                _DeviceInfoButton.Down();
                _DeviceInfoButton.Position = _InfoPosOpen;
            }
        }

        /// <summary>
        /// Each big button only asks the navigation manager for its submenu. This needs
        /// GameInterface.NavigationManager to be non-null, which holds once Start has built the
        /// screen.
        /// </summary>
        private void OnAppConfigurationClicked(Keys key)
        {
            GameInterface.NavigationManager.ShowMenu(MenuManager.Menus.APP_CONFIGURATION);
        }

        private void OnSystemTestClicked(Keys key)
        {
            GameInterface.NavigationManager.ShowMenu(MenuManager.Menus.SYSTEM_TESTS);
        }

        private void OnSystemLogClicked(Keys key)
        {
            GameInterface.NavigationManager.ShowMenu(MenuManager.Menus.SYSTEM_LOGS);
        }

        private void OnConnectedPluginClicked(Keys key)
        {
            GameInterface.NavigationManager.ShowMenu(MenuManager.Menus.CONNECTED_PLUGINS);
        }

        public override void Add()
        {
            // Sets the title each time the menu is added, so the shared header shows this menu's
            // name whatever another menu set before.
            GameInterface.MainMenuHeader.SetMenuHeader(this.Name);

            base.Add();
        }

        /// <summary>
        /// While the drop-down is open, only the info button and the drop-down receive input and
        /// base.Input is skipped, so the big buttons cannot be pressed behind it.
        /// </summary>
        public override void Input() 
        {
            if (_DeviceInfoPopUp != null && _DeviceInfoPopUp.Visible && _DeviceInfoButton != null)
            {
                _DeviceInfoButton.Input();
                // The pop-up's first line takes the tap that opens the credits.
                _DeviceInfoPopUp.Input();

                // On a new touch or left-mouse release, the current mouse position is tested
                // against the drop-down and button rectangles. A release outside both closes the
                // drop-down and resets the button, while a release on the button is left to its
                // own toggle handler.
                if (_Engine.InputMgr.IsNewTouchRelease() || _Engine.InputMgr.IsNewLeftMouseRelease())
                {
                    MouseState currentState = _Engine.InputMgr.GetCurrentMouseState(this);

                    Rectangle bounds = new Rectangle((int)_DeviceInfoPopUp.Position.X, (int)_DeviceInfoPopUp.Position.Y,
                                              _DeviceInfoPopUp.Width,
                                              _DeviceInfoPopUp.Height);

                    Rectangle bounds2 = new Rectangle((int)_DeviceInfoButton.Position.X, (int)_DeviceInfoButton.Position.Y,
                                          _DeviceInfoButton.Width,
                                          _DeviceInfoButton.Height);

                    Point currentPoint = new Point(currentState.X, currentState.Y);

                    // Clears the input if its on or not.
                    if (!bounds.Contains(currentPoint) && !bounds2.Contains(currentPoint))
                    {
                        _DeviceInfoPopUp.HideDropDown();
                        _DeviceInfoButton.Up();
                        _DeviceInfoButton.Position = _InfoPosClosed;
                    }
                }
            }
            else
            {
                base.Input();
            }
        }
    }
}
