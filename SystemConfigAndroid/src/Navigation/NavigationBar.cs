/*
 * Builds a navigation bar from a background strip, a back arrow and four toggle buttons, each
 * paired by list index with a drop-down of sub-menu buttons. Clicks on a main button go through
 * SetSelectedNavBar, which raises the old button and hides its drop-down, then presses the new
 * button and shows its drop-down, calling the delegate passed to the constructor each time.
 * Sub-menu clicks clear the selection and ask NavigationManager to open a menu. Input runs each
 * frame and closes an open drop-down when a release lands outside both it and its button.
 * RecalculateNavBar lays the buttons out in one row in landscape or two rows of two in portrait,
 * and places each drop-down under its button. The connected-plugins drop-down is filled the first
 * time its button is clicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using RENRORIX;
using RENRORIX.Contracts;
using RENRORIX.Component;

using Contracts;
using Common;
using Common.MenuCreation;
using Common.Engine;

using static SystemConfig.GameInterface;

namespace SystemConfig.Navigation
{
    internal class NavigationBar : ScreenComponent
    {
        /// <summary>
        /// Main Container for all the Navigation Options
        /// </summary>
        public enum MainNavButtons
        {
            /// <summary>
            /// NULL means no drop-down is open; it is never used as a list index.
            /// </summary>
            NULL = -1,


            #region Standard Options
            /// <summary>
            /// Each value 0 to 3 is also the index of its button in _MainNavButtons and its
            /// drop-down in _SubNavButtons, and the order sets the left-to-right layout.
            /// </summary>
            APP_CONFIGURATION = 0,
            SYSTEM_TESTS,
            SYSTEM_LOGS,
            CONNECTED_PLUGINS,
            #endregion

            /// <summary>
            /// Equals the number of options (4) and sizes the lists and the layout; the selection
            /// checks treat it like NULL.
            /// </summary>
            TOTAL_MAIN_NAV_BUTTONS,
        }

        #region Public Accessors
        /// <summary>
        /// Reads NULL whenever no drop-down is open, including right after RecalculateNavBar.
        /// </summary>
        public MainNavButtons SelectedNavButton
        {
            get { return _SelectedNavButton; }
        }
        #endregion

        /// <summary>
        /// Public OnDrop Down delegate for changing screens and respecting the system.
        /// </summary>
        public delegate void OnDropDownStateChanged();
        #region Private Members
        /// <summary>
        /// A single-pixel sprite scaled to the bar's width and height so it fills the bar exactly.
        /// </summary>
        private SpriteAnimation _Background;

        // Main Nav Buttons
        private IconButton _BackArrow;
        private MainNavButtons _SelectedNavButton           = MainNavButtons.NULL;
        /// <summary>
        /// Both lists are padded with TOTAL_MAIN_NAV_BUTTONS nulls in the constructor so entries
        /// can be assigned by enum index; entry i of one list pairs with entry i of the other.
        /// </summary>
        private List<IconButton> _MainNavButtons            = new List<IconButton>();
        private List<DropDown> _SubNavButtons               = new List<DropDown>();
        /// <summary>
        /// Set by Input when a release lands inside the open drop-down; the main-button handlers
        /// read it and ignore the click.
        /// </summary>
        private bool _DropDownClickedThisCycle;

        // Menus
        private OnDropDownStateChanged DropDownStateChangedEvent;

        // Plugins
        private IGameScreen _ParentScreen;
        /// <summary>
        /// False until RecalculateNavBar is called with true, so the constructor always lays out in
        /// landscape.
        /// </summary>
        private bool _InPortraitMode;
        private bool _PluginsLoaded;
        #endregion

        /// <summary>
        /// Keeps child components just in front of the bar: buttons and back arrow at Depth -
        /// 0.001, background at Depth. Drop-downs are not touched here.
        /// </summary>
        public override float Depth
        {
            get { return base.Depth; }
            set
            {
                base.Depth = value;
                // The constructor sets Depth before the back arrow and background exist and while
                // the button list is still empty, so each child is null-checked.
                if (this._MainNavButtons != null)
                {
                    foreach (IconButton ib in this._MainNavButtons)
                    {
                        ib.Depth = this.Depth - 0.001f;
                    }
                }
                if (this._BackArrow != null)
                {
                    this._BackArrow.Depth = this.Depth - 0.001f;
                }
                if (this._Background != null)
                {
                    this._Background.Depth = this.Depth;
                }
            }
        }

        #region Interface
        /// <summary>
        /// The steps depend on their order: Depth first so children can derive from it, lists
        /// padded before indexed assignment, the delegate stored before layout, and base.Initialize
        /// last.
        /// </summary>
        public NavigationBar(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel, Vector2 position, int width, int height, OnDropDownStateChanged _dropdownChangedEvent, float _depth)
            : base(parentScreen, contentManager, panel)
        {
            this.Depth = _depth;
            this._ParentScreen = parentScreen;
            this.Position = position;
            this.Height = height;
            this.Width = width;


            this._Background = new SpriteAnimation(parentScreen, contentManager, this.Panel);
            // A 1x1 sprite, so Scale equals the size in pixels.
            this._Background.LoadNewSprite("Pixel.xnb", 1, 1, 0);
            this._Background.Scale = new Vector2(this.Width, this.Height);
            this._Background.ScreenComponentColor = CustomColors.Background_Light_Accent;
            this._Background.Position = this.Position;
            this._Background.Depth = this.Depth;


            // The arrow is a Height x Height square at the bar's top-left corner;
            // RecalculateNavBar does not move it.
            this._BackArrow = new IconButton("BackButton", parentScreen,
            contentManager, this.Panel,
            this.Position,
            this.Height, this.Height,
            ButtonBase.ButtonType.STANDARDBUTTON, ButtonBase.OSButtonState.PC);
            this._BackArrow.SetUpButton("icon-arrow.xnb", "",
                                        CustomColors.Text_Main_Dark,
                                        CustomColors.Text_Main_Dark,
                                        1.0f,
                                        0,
                                        new Vector4(17),
                                        IconButton.ContentAlignment.CENTER,
                                        Color.Transparent,
                                        Color.White,
                                        false);
            this._BackArrow.SetIconRotation(3.14f);
            this._BackArrow.OnButtonReleased = OnBackArrowClicked;
            // When the Depth setter ran above, _BackArrow was still null, so this is the arrow's
            // only depth assignment during construction.
            this._BackArrow.Depth = this.Depth - 0.01f;

            // Fills both lists to length 4 so the [(int)enum] assignments below are in range.
            for (int x = 0; x < (int)MainNavButtons.TOTAL_MAIN_NAV_BUTTONS; x++)
            {
                this._MainNavButtons.Add(null);
                this._SubNavButtons.Add(null);
            }

            // Every main button is 330 wide. RecalculateNavBar reads only button 0's width and
            // height for all of them, so the buttons must share one size.
            int totalWidth = 330;
            #region Main Nav Buttons
            // Every main button starts at the bar's Position; RecalculateNavBar sets its real
            // position.
            IconButton tempButton = new IconButton("APP CONFIGURATIONS", parentScreen,
                                                    contentManager, this.Panel,
                                                    this.Position,
                                                    totalWidth, this.Height, 
                                                    ButtonBase.ButtonType.TOGGLEBUTTON, ButtonBase.OSButtonState.PC);
            tempButton.SetUpButton("icon-sliders.xnb", "APP CONFIGURATIONS",
                                        CustomColors.Text_Main_Dark,
                                        CustomColors.Text_Main_Dark,
                                        0.5f,
                                        5,
                                        new Vector4(10),
                                        IconButton.ContentAlignment.CENTER,
                                        Color.Transparent,
                                        CustomColors.Accent_Blue, false);
            tempButton.OnButtonReleased = OnAppConfigurationClicked;
            this._MainNavButtons[(int)MainNavButtons.APP_CONFIGURATION] = tempButton;

            tempButton = new IconButton("SYSTEM TESTS", parentScreen,
                                                    contentManager, this.Panel,
                                                    this.Position,
                                                    totalWidth, this.Height, 
                                                    ButtonBase.ButtonType.TOGGLEBUTTON, ButtonBase.OSButtonState.PC);
            tempButton.SetUpButton("icon-cog.xnb", "SYSTEM TESTS",
                                        CustomColors.Text_Main_Dark,
                                        CustomColors.Text_Main_Dark,
                                        0.5f,
                                        5,
                                        new Vector4(10),
                                        IconButton.ContentAlignment.CENTER,
                                        Color.Transparent,
                                        CustomColors.Accent_Green, false);
            tempButton.OnButtonReleased = OnSystemTestClicked;
            this._MainNavButtons[(int)MainNavButtons.SYSTEM_TESTS] = tempButton;

            tempButton = new IconButton("SYSTEM LOGS", parentScreen,
                                                    contentManager, this.Panel,
                                                    this.Position,
                                                    totalWidth, this.Height, 
                                                    ButtonBase.ButtonType.TOGGLEBUTTON, ButtonBase.OSButtonState.PC);
            tempButton.SetUpButton("icon-books.xnb", "SYSTEM LOGS",
                                        CustomColors.Text_Main_Dark,
                                        CustomColors.Text_Main_Dark,
                                        0.5f,
                                        5,
                                        new Vector4(10),
                                        IconButton.ContentAlignment.CENTER,
                                        Color.Transparent,
                                        CustomColors.Accent_Orange, false);
            tempButton.OnButtonReleased = OnSystemLogsClicked;
            this._MainNavButtons[(int)MainNavButtons.SYSTEM_LOGS] = tempButton;

            tempButton = new IconButton("CONNECTED PLUGINS", parentScreen,
                                                    contentManager, this.Panel,
                                                    this.Position,
                                                    totalWidth, this.Height, 
                                                    ButtonBase.ButtonType.TOGGLEBUTTON, ButtonBase.OSButtonState.PC);
            tempButton.SetUpButton("icon-plugin.xnb", "CONNECTED PLUGINS",
                                        CustomColors.Text_Main_Dark,
                                        CustomColors.Text_Main_Dark,
                                        0.5f,
                                        5,
                                        new Vector4(10),
                                        IconButton.ContentAlignment.CENTER,
                                        Color.Transparent,
                                        CustomColors.Accent_Gray, false);
            tempButton.OnButtonReleased = OnConnectedPluginClicked;
            this._MainNavButtons[(int)MainNavButtons.CONNECTED_PLUGINS] = tempButton;
            #endregion


            #region Sub Nav Buttons
            // The drop-downs block no input, so the bar's own buttons still close or switch them.
            DropDown tempDropDown = null;
            #region Drop Down 1
            // Drop-downs are created behind the bar; their depth is set again below.
            tempDropDown = new DropDown(parentScreen, contentManager, this.Panel, "Sub Nav Drop Down",
                                                  this.Depth - 0.1f);
            tempDropDown.AddComponent();
            tempDropDown.SetUpDropDown(new Vector2(460, 68), 
                                                   CustomColors.Accent_Blue,
                                                   2, 2);

            // Each call appends one 460 x 68 item to the drop-down, matching the item size given
            // to SetUpDropDown.
            this.CreateIconButtonForDropDown( tempDropDown, "icon-rocket.xnb", "DEPLOYMENT", this.OnDeploymentClicked);
            this.CreateIconButtonForDropDown( tempDropDown, "icon-power.xnb", "STARTUP", this.OnStartUpClicked);
            this.CreateIconButtonForDropDown( tempDropDown, "icon-display.xnb", "DISPLAY", this.OnDisplayClicked );
            this.CreateIconButtonForDropDown(tempDropDown, "icon-plugin.xnb", "PLUGIN", this.OnPluginClicked);
            this.CreateIconButtonForDropDown(tempDropDown, "icon-network.xnb", "NETWORK", this.OnNetworkClicked);
            this.CreateIconButtonForDropDown(tempDropDown, "icon-logger.xnb", "LOGGER", this.OnLoggerClicked);
            this.CreateIconButtonForDropDown(tempDropDown, "icon-file.xnb", "CACHED RESOURCES", this.OnCachedResourcesClicked);
            this.CreateIconButtonForDropDown(tempDropDown, "icon-pinpad.xnb", "PINPAD", this.OnPinpadClicked);
            this.CreateIconButtonForDropDown(tempDropDown, "icon-pencil.xnb", "PERSISTENT DATA", this.OnPersistentDataClicked);

            // Stored under its main button's index; SetSelectedNavBar, Input and RecalculateNavBar
            // all rely on this pairing.
            this._SubNavButtons[(int)MainNavButtons.APP_CONFIGURATION] = tempDropDown;
            #endregion

            #region Drop Down 2
            tempDropDown = new DropDown(parentScreen, contentManager, this.Panel, "System Info Drop Down",
                                                  this.Depth - 0.1f);
            tempDropDown.AddComponent();
            tempDropDown.SetUpDropDown(new Vector2(460, 68), 
                                                   CustomColors.Accent_Green,
                                                   2, 2);

            this.CreateIconButtonForDropDown(tempDropDown, "icon-brightness.xnb", "BRIGHTNESS/COLOR", this.OnBrightnessColorTestClicked);
            this.CreateIconButtonForDropDown(tempDropDown, "icon-grid.xnb", "ALIGNMENT", this.OnAlignmentTestClicked);
            this.CreateIconButtonForDropDown(tempDropDown, "icon-hand.xnb", "TOUCH", this.OnTouchTestClicked);
            this.CreateIconButtonForDropDown(tempDropDown, "icon-volume.xnb", "SOUNDS", this.OnSoundsTestClicked);
            this.CreateIconButtonForDropDown(tempDropDown, "icon-network.xnb", "NETWORK", this.OnNetworkTestsClicked);
            this.CreateIconButtonForDropDown(tempDropDown, "icon-keyboard.xnb", "KEYBOARD", this.OnKeyboardTestsClicked);

            this._SubNavButtons[(int)MainNavButtons.SYSTEM_TESTS] = tempDropDown;
            #endregion

            #region Drop Down 3
            tempDropDown = new DropDown(parentScreen, contentManager, this.Panel, "System Logs Drop Down",
                                                  this.Depth - 0.1f);
            tempDropDown.AddComponent();
            tempDropDown.SetUpDropDown(new Vector2(460, 68), 
                                                   CustomColors.Accent_Orange,
                                                   2, 2);

            this.CreateIconButtonForDropDown(tempDropDown, "icon-log.xnb", "CONTENT PLAYER LOG", OnContentPlayerLogClicked);
            this.CreateIconButtonForDropDown(tempDropDown, "icon-log.xnb", "PROOF OF PLAY LOG", OnProofOfPlayLogClicked);
            this.CreateIconButtonForDropDown(tempDropDown, "icon-log.xnb", "REPORT DATA LOG", OnReportDataLogClicked);

            this._SubNavButtons[(int)MainNavButtons.SYSTEM_LOGS] = tempDropDown;
            #endregion

            #region Drop Down 4
            // The plugins drop-down starts with no items; CreatePluginsDropDown fills it on the
            // first click of its button.
            tempDropDown = new DropDown(parentScreen, contentManager, this.Panel, "Plugins Drop Down",
                                                  this.Depth - 0.1f);
            tempDropDown.AddComponent();
            tempDropDown.SetUpDropDown(new Vector2(460,68), 
                                                   CustomColors.Accent_Gray,
                                                   2, 2);
            this._SubNavButtons[(int)MainNavButtons.CONNECTED_PLUGINS] = tempDropDown;
            #endregion

            #endregion

            // This replaces the depths set earlier: main buttons sit at the bar's own depth and
            // drop-downs 0.2 behind it. Every entry is non-null at this point, since all four
            // slots were assigned.
            foreach (IconButton iButton in this._MainNavButtons)
            {
                iButton.Depth = this.Depth;
            }
            foreach (DropDown tButton in this._SubNavButtons)
            {
                tButton.Depth = this.Depth - 0.2f;
            }

            // Stored after construction is done, so none of the setup above calls the delegate.
            this.DropDownStateChangedEvent = _dropdownChangedEvent;

            // _InPortraitMode is still false here, so the first layout is a single row.
            this.RecalculateNavBar(_InPortraitMode, this.Width, this.Height);
            base.Initialize(null);
        }

        /// <summary>
        /// Called again when the screen size or orientation changes. It resets the selection to
        /// NULL, raises every button and hides every drop-down without calling
        /// DropDownStateChangedEvent. It does nothing until button 0 exists.
        /// </summary>
        public void RecalculateNavBar(bool _portraitMode, int screenWidth, int screenHeight)
        {
            this._InPortraitMode = _portraitMode;
            this._SelectedNavButton = MainNavButtons.NULL;
            if (this._MainNavButtons != null && this._MainNavButtons.Count > 0 && this._MainNavButtons[0] != null && this._SubNavButtons != null)
            {
                this.Width = screenWidth;


                bool squareButtons = !this._InPortraitMode;
                int totalButtonComponentWidth;
                int spaceBetweenButtons = 75;

                if (squareButtons)
                {
                    // Landscape row width for four 330-wide buttons and three 75 gaps: 4 x 330 + 3
                    // x 75 = 1545.
                    totalButtonComponentWidth = this._MainNavButtons[0].Width * (int)MainNavButtons.TOTAL_MAIN_NAV_BUTTONS;
                    totalButtonComponentWidth += (((int)MainNavButtons.TOTAL_MAIN_NAV_BUTTONS - 1) * spaceBetweenButtons);
                }
                else
                {
                    // Portrait uses two columns: 2 x 330 + 75 = 735.
                    totalButtonComponentWidth = this._MainNavButtons[0].Width * 2;
                    totalButtonComponentWidth += (1 * spaceBetweenButtons);
                }

                // Centres the buttons. For example, a 1920 width gives (1920 - 1545) / 2 = 187
                // after integer division. The value goes negative when the screen is narrower than
                // the buttons.
                int leftMostPoint = ((this.Width - totalButtonComponentWidth) / 2);
                int yVal = 0;
                Vector2 newPos = new Vector2(this.Position.X + leftMostPoint, this.Position.Y);
                foreach (IconButton iButton in this._MainNavButtons)
                {
                    // Raises any pressed button, since the selection was just reset.
                    iButton.Up();
                    iButton.Position = newPos;
                    // yVal is the index of the current button, so it also picks the drop-down
                    // paired with it.
                    if (yVal < this._SubNavButtons.Count)
                    {
                        AlignDropDownToButton(this._SubNavButtons[yVal], iButton);
                    }
                    yVal++;
                    // In portrait, after every second button the next position wraps to the left
                    // edge one button height lower. For example, after button 1 (yVal = 2), button
                    // 2 starts row two. The wrap after the last button is never used.
                    if (!squareButtons && (yVal % 2) == 0)
                    {
                        newPos = new Vector2(this.Position.X + leftMostPoint, this.Position.Y + this._MainNavButtons[0].Height);
                    }
                    else
                    {
                        newPos = new Vector2(newPos.X + iButton.Width + spaceBetweenButtons, newPos.Y);
                    }
                }

                // Height is the gap between the first and last button rows plus one button height.
                // With buttons of height 80, landscape gives 0 + 80 = 80 and portrait gives 80 +
                // 80 = 160.
                this.Height = (int)this._MainNavButtons[(int)MainNavButtons.CONNECTED_PLUGINS].Position.Y - (int)this._MainNavButtons[(int)MainNavButtons.APP_CONFIGURATION].Position.Y + this._MainNavButtons[0].Height;
                this._Background.Scale = new Vector2(this.Width, this.Height);

                // Closes all drop-downs to match the NULL selection set above.
                foreach (DropDown dd in this._SubNavButtons)
                {
                    dd.HideDropDown();
                }
            }
        }
        #endregion

        /// <summary>
        /// Adds one 460 x 68 left-aligned item to the drop-down, parented to the drop-down and
        /// drawn in front of it. When enabledButton is false, only the resting colour is darkened;
        /// the callback is still attached.
        /// </summary>
        private void CreateIconButtonForDropDown(DropDown dd, string imageLocation, string text, ButtonBase.ButtonEventDelegate callBack, bool enabledButton = true)
        {
            if (dd != null)
            {
                    IconButton iconButton = new IconButton(string.Empty, dd, this._ContentManager, dd,
                                                           Vector2.Zero,
                                                           460, 68, 
                                                           ButtonBase.ButtonType.STANDARDBUTTON, ButtonBase.OSButtonState.PC);
                    iconButton.Depth = dd.Depth - 0.1f;
                    Color unhighlightedButtonEnabled = enabledButton ? new Color(222, 222, 222, 255) : CustomColors.DarkenColor(new Color(222, 222, 222, 255));
                    iconButton.SetUpButton(imageLocation, text,
                                                     CustomColors.Text_Main_Dark,
                                                     CustomColors.Text_Main_Dark,
                                                     0.5f,
                                                     10,
                                                     new Vector4(10),
                                                     IconButton.ContentAlignment.LEFT,
                                                     unhighlightedButtonEnabled,
                                                     Color.White, false);
                    iconButton.OnButtonReleased = callBack;
                    dd.AddItem(iconButton);
        }
        }

        #region Button Callbacks
        /// <summary>
        /// Passes back navigation to NavigationManager and does not change the bar's selection.
        /// </summary>
        private void OnBackArrowClicked(Keys key)
        {
            NavigationManager.OnBackButton();
        }

        /// <summary>
        /// The flag stops a release inside the open drop-down from also toggling a main button
        /// under it. In portrait, a drop-down opened from the top row lies over the second-row
        /// buttons.
        /// </summary>
        private void OnAppConfigurationClicked(Keys key)
        {
            if (!_DropDownClickedThisCycle)
            {
                this.SetSelectedNavBar(MainNavButtons.APP_CONFIGURATION);
        }
        }

        private void OnSystemTestClicked(Keys key)
        {
            if (!_DropDownClickedThisCycle)
            {
                this.SetSelectedNavBar(MainNavButtons.SYSTEM_TESTS);
        }
        }

        private void OnSystemLogsClicked(Keys key)
        {
            if (!_DropDownClickedThisCycle)
            {
                this.SetSelectedNavBar(MainNavButtons.SYSTEM_LOGS);
        }
        }

        /// <summary>
        /// The plugin list is built before the flag check, so even an ignored click loads it. It is
        /// built only once, even when no plugins are returned.
        /// </summary>
        private void OnConnectedPluginClicked(Keys key)
        {
            if (!this._PluginsLoaded)
            {
                this.CreatePluginsDropDown();
            }
            if (!_DropDownClickedThisCycle)
            {
                this.SetSelectedNavBar(MainNavButtons.CONNECTED_PLUGINS);
        }
        }

        /// <summary>
        /// Each sub-item handler follows the same pattern: clear the selection first, which closes
        /// the drop-down and raises the change event, then open the menu.
        /// </summary>
        private void OnDeploymentClicked(Keys key)
        {
            this.SetSelectedNavBar(MainNavButtons.NULL);
            NavigationManager.ShowMenu(MenuManager.Menus.DEPLOYMENT);
        }

        private void OnStartUpClicked(Keys key)
        {
            this.SetSelectedNavBar(MainNavButtons.NULL);
            NavigationManager.ShowMenu(MenuManager.Menus.STARTUP);
        }

        private void OnDisplayClicked(Keys key)
        {
            this.SetSelectedNavBar(MainNavButtons.NULL);
            NavigationManager.ShowMenu(MenuManager.Menus.DISPLAY);
        }
        private void OnPluginClicked(Keys key)
        {
            this.SetSelectedNavBar(MainNavButtons.NULL);
            NavigationManager.ShowMenu(MenuManager.Menus.PLUGIN);
        }
        private void OnNetworkClicked(Keys key)
        {
            this.SetSelectedNavBar(MainNavButtons.NULL);
            NavigationManager.ShowMenu(MenuManager.Menus.NETWORK);
        }
        private void OnLoggerClicked(Keys key)
        {
            this.SetSelectedNavBar(MainNavButtons.NULL);
            NavigationManager.ShowMenu(MenuManager.Menus.LOGGER);
        }
        private void OnCachedResourcesClicked(Keys key)
        {
            this.SetSelectedNavBar(MainNavButtons.NULL);
            NavigationManager.ShowMenu(MenuManager.Menus.CACHED_RESOURCES);
        }
        private void OnPinpadClicked(Keys key)
        {
            this.SetSelectedNavBar(MainNavButtons.NULL);
            NavigationManager.ShowMenu(MenuManager.Menus.PINPAD);
        }
        private void OnPersistentDataClicked(Keys key)
        {
            this.SetSelectedNavBar(MainNavButtons.NULL);
            NavigationManager.ShowMenu(MenuManager.Menus.PERSISTENT_DATA);
        }
        private void OnBrightnessColorTestClicked(Keys key)
        {
            this.SetSelectedNavBar(MainNavButtons.NULL);
            NavigationManager.ShowMenu(MenuManager.Menus.BRIGHTNESS_COLOR_TEST);
        }
        private void OnAlignmentTestClicked(Keys key)
        {
            this.SetSelectedNavBar(MainNavButtons.NULL);
            NavigationManager.ShowMenu(MenuManager.Menus.ALIGNMENT_TEST);
        }
        private void OnTouchTestClicked(Keys key)
        {
            this.SetSelectedNavBar(MainNavButtons.NULL);
            NavigationManager.ShowMenu(MenuManager.Menus.TOUCH_TEST);
        }
        private void OnSoundsTestClicked(Keys key)
        {
            this.SetSelectedNavBar(MainNavButtons.NULL);
            NavigationManager.ShowMenu(MenuManager.Menus.SOUNDS_TEST);
        }
        private void OnNetworkTestsClicked(Keys key)
        {
            this.SetSelectedNavBar(MainNavButtons.NULL);
            NavigationManager.ShowMenu(MenuManager.Menus.NETWORK_TEST);
        }
        private void OnKeyboardTestsClicked(Keys key)
        {
            this.SetSelectedNavBar(MainNavButtons.NULL);
            NavigationManager.ShowMenu(MenuManager.Menus.KEYBOARD_TEST);
        }
        private void OnContentPlayerLogClicked(Keys key)
        {
            this.SetSelectedNavBar(MainNavButtons.NULL);
            NavigationManager.ShowMenu(MenuManager.Menus.CONTENT_PLAYER_LOG);
        }
        private void OnProofOfPlayLogClicked(Keys key)
        {
            this.SetSelectedNavBar(MainNavButtons.NULL);
            NavigationManager.ShowMenu(MenuManager.Menus.PROOF_OF_PLAY_LOG);
        }
        private void OnReportDataLogClicked(Keys key)
        {
            this.SetSelectedNavBar(MainNavButtons.NULL);
            NavigationManager.ShowMenu(MenuManager.Menus.REPORT_DATA_LOG);
        }
        /// <summary>
        /// All plugin items share this handler, so it finds the clicked one by scanning for the
        /// item whose ReleaseTrigger is set, and uses that item's text as the plugin key. Items
        /// created as disabled still reach this handler and show the popup instead of a menu.
        /// </summary>
        private void OnCustomPluginClicked(Keys key)
        {
            this.SetSelectedNavBar(MainNavButtons.NULL);
            if (this._SubNavButtons != null && (int)MainNavButtons.CONNECTED_PLUGINS < this._SubNavButtons.Count &&
                this._SubNavButtons[(int)MainNavButtons.CONNECTED_PLUGINS] != null && this._SubNavButtons[(int)MainNavButtons.CONNECTED_PLUGINS].GetAllNonHeaderDropDownItems() != null)
            {
                foreach (IconButton iButton in this._SubNavButtons[(int)MainNavButtons.CONNECTED_PLUGINS].GetAllNonHeaderDropDownItems())
                {
                    if (iButton.ReleaseTrigger)
            {
                        if(NavigationManager.DoesPluginHaveMenu(iButton.Button_Text))
                        {
                            NavigationManager.ShowPluginMenu(iButton.Button_Text);
                        }
                        else
                        {
                            AndroidDialogPopup popup = new AndroidDialogPopup(30000);
                            popup.SetTitle("No configurable menu for plugin: " + iButton.Button_Text);
                            popup.Show();
                        }
                    }
                }
            }
            }
        #endregion

        /// <summary>
        /// Only acts while a drop-down is open. A release outside both the drop-down and its main
        /// button closes it. A release on the main button is left to that button's own handler,
        /// which toggles it. A release inside the drop-down sets the flag. The flag is cleared at
        /// the start of each frame, before base.Input.
        /// </summary>
        public override void Input()
        {
            this._DropDownClickedThisCycle = false;
            if (this._SelectedNavButton != MainNavButtons.NULL && this._SelectedNavButton != MainNavButtons.TOTAL_MAIN_NAV_BUTTONS)
            {
            // If the window is open and the user clicked somewhere else, get rid of the window
                if (_Engine.InputMgr.IsNewTouchRelease() || _Engine.InputMgr.IsNewLeftMouseRelease())
                {
                    // Get the location of their finger or mouse
                    MouseState mouse = _Engine.InputMgr.GetCurrentMouseState(this);
                    // Get the respective sub nav button container and its accompanying button
                    DropDown tempDropDown = null;
                    IconButton tempButton = null;
                    if (this._SubNavButtons != null && (int)this._SelectedNavButton < this._SubNavButtons.Count)
                    {
                        tempDropDown = this._SubNavButtons[(int)this._SelectedNavButton];
                    }
                    if (this._MainNavButtons != null && (int)this._SelectedNavButton < this._MainNavButtons.Count)
                    {
                        tempButton = this._MainNavButtons[(int)this._SelectedNavButton];
                    }
                    if (tempDropDown != null && tempButton != null)
                    {
                        // Hit tests use the components' position and size; the same mouse state is
                        // read for both touch and mouse releases.
                        Rectangle ddRect = new Rectangle((int)tempDropDown.Position.X, (int)tempDropDown.Position.Y, tempDropDown.Width, tempDropDown.Height);
                        Rectangle butRect = new Rectangle((int)tempButton.Position.X, (int)tempButton.Position.Y, tempButton.Width, tempButton.Height);
                        Point mPos = new Point(mouse.X, mouse.Y);

                    // If it's not in the window, and it's not in the button, get rid of it.
                        if (!ddRect.Contains(mPos))
                        {
                            if (!butRect.Contains(mPos))
                        {
                                this.SetSelectedNavBar(MainNavButtons.NULL);
                            }
                        }
                        else
                        {
                            _DropDownClickedThisCycle = true;
                        }
                    }
                }
            }
            base.Input();
        }

        /// <summary>
        /// Adds one item per non-empty plugin key. An item is enabled only if NavigationManager
        /// reports a menu for that plugin. _PluginsLoaded is set even when the list is null, empty
        /// or the drop-down is missing, so the load is never retried.
        /// </summary>
        private void CreatePluginsDropDown()
        {
            // The plugin keys are copied into the drop-down items' text and are later passed back
            // to NavigationManager unchanged.
            List<string> _PluginKeys = NavigationManager.GetConnectedPluginKeys();
            // Get the container to add to
            DropDown tempDropDown = null;
            if (this._SubNavButtons != null && (int)MainNavButtons.CONNECTED_PLUGINS < this._SubNavButtons.Count)
            {
                tempDropDown = this._SubNavButtons[(int)MainNavButtons.CONNECTED_PLUGINS];
            }

            if (_PluginKeys != null && _PluginKeys.Count > 0 && tempDropDown != null)
            {

                foreach(string plugin in _PluginKeys)
                {
                    if(!string.IsNullOrEmpty(plugin))
                    {
                        this.CreateIconButtonForDropDown( tempDropDown, "icon-plugin.xnb", plugin, OnCustomPluginClicked, NavigationManager.DoesPluginHaveMenu(plugin));
                    }
                }
            }
            this._PluginsLoaded = true;
        }

        /// <summary>
        /// Acts as a toggle. Choosing the open option closes it, choosing another option swaps
        /// which one is open, and choosing NULL closes everything. The change delegate can fire
        /// twice per call: selecting B while A is open fires once for closing A and once for
        /// opening B; selecting A while A is open fires once on close and once on reset to NULL.
        /// </summary>
        private void SetSelectedNavBar(MainNavButtons _Selection)
        {
            if (this._MainNavButtons != null && this._SubNavButtons != null)
            {
            // Unselect the old one
                if (this._SelectedNavButton != MainNavButtons.NULL && this._SelectedNavButton != MainNavButtons.TOTAL_MAIN_NAV_BUTTONS)
                {
                    int curSelection = (int)this._SelectedNavButton;
                    if (curSelection < this._MainNavButtons.Count && this._MainNavButtons[curSelection] != null &&
                        curSelection < this._SubNavButtons.Count && this._SubNavButtons[curSelection] != null)
                    {
                        // Up, Down and the drop-down visibility are set explicitly so the toggle
                        // button's look always matches the selection.
                        this._MainNavButtons[curSelection].Up();
                        this._SubNavButtons[curSelection].HideDropDown();
                        if (DropDownStateChangedEvent != null)
                        {
                            DropDownStateChangedEvent();
                        }
                    }
                }
                else
                {
                    if (DropDownStateChangedEvent != null)
                    {
                        DropDownStateChangedEvent();
                    }
                }
            // Set the new one
                if (this._SelectedNavButton != _Selection)
                {
                    this._SelectedNavButton = _Selection;
                    if (this._SelectedNavButton != MainNavButtons.NULL && this._SelectedNavButton != MainNavButtons.TOTAL_MAIN_NAV_BUTTONS)
                    {
                        int curSelection = (int)this._SelectedNavButton;
                        if (curSelection < this._MainNavButtons.Count && this._MainNavButtons[curSelection] != null &&
                            curSelection < this._SubNavButtons.Count && this._SubNavButtons[curSelection] != null)
                        {
                            this._MainNavButtons[curSelection].Down();
                            this._SubNavButtons[curSelection].ShowDropDown();
                            if (DropDownStateChangedEvent != null)
                            {
                                DropDownStateChangedEvent();
                            }
                    }
                }
                    else
                    {
                        // we're setting it to null, reset everything
                        foreach (IconButton ib in this._MainNavButtons)
                        {
                            ib.Up();
                        }
                        foreach (DropDown dd in this._SubNavButtons)
                        {
                            dd.HideDropDown();
                }
                        if (DropDownStateChangedEvent != null)
                        {
                            DropDownStateChangedEvent();
                        }
            }
                }
                else
                {
                    // Selecting the already-open option lands here, so a second click on the same
                    // main button closes its drop-down.
                    this._SelectedNavButton = NavigationBar.MainNavButtons.NULL;
                    if (DropDownStateChangedEvent != null)
                {
                        DropDownStateChangedEvent();
                }
            }
        }
        }

        public override void SignalTicketOfItemReset()
        {
        }

        /// <summary>
        /// Places the drop-down directly under the button's bottom edge. If its right edge would
        /// pass the bar's Width, it is shifted left so the right edge lines up with Width. For
        /// example, with Width 1600, leftMostPoint is 27 and the fourth button's X is 27 + 3 x 405
        /// = 1242. A 460-wide drop-down would end at 1702, so it moves to 1242 - 102 = 1140.
        /// </summary>
        private void AlignDropDownToButton(DropDown dropdown, IconButton button)
        {
            if (dropdown != null && button != null)
            {
                Vector2 buttonPosition = new Vector2(button.Position.X, button.Position.Y + button.Height);
                if (buttonPosition.X + dropdown.Width > this.Width)
                {
                    buttonPosition.X = buttonPosition.X + (this.Width - (buttonPosition.X + dropdown.Width));
                }
                dropdown.Position = buttonPosition;
            }
        }
    }
}
