/*
 * Builds and runs the top header strip of the system-configuration screen: two stacked colour
 * bars, a logo, a menu title label, exit and restart buttons, a navigation bar, a user drop-down
 * opened from a login icon, and a music-volume slider wired to Android's AudioManager. The
 * constructor lays these out from the top bar downward, then publishes fixed landscape and
 * portrait header sizes into the global data store so content below can offset itself. Each frame,
 * Update polls a subscribed system-config event to resync the slider, and Input routes releases to
 * the nav bar, the open drop-down or the base menu. CalculateRotatedPositions re-anchors the
 * right-aligned controls to the current orientation's width. The drop-down's user label is filled
 * from the local data store's "ActiveLogin" item.
 */
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Provider;
using CommonShared;
using RENRORIX;
using RENRORIX.Component;
using RENRORIX.ContentItem;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.IO;
using Common.Engine;
using Common.MenuCreation;

namespace SystemConfig.Navigation
{
    /// <summary>
    /// Passes a fixed 1920x1080 design size to MenuBase; the constructor's width argument only
    /// sizes the bars and places the right-aligned controls at creation, and the height argument is
    /// not read.
    /// </summary>
    public class HeaderAndNav : MenuBase
    {
        /// <summary>
        /// Set to fixed constants in the constructor and copied into the matching data-store items
        /// there and on every GetHeaderSize call.
        /// </summary>
        private Vector2 _CompleteHeaderSize_Landscape = Vector2.Zero;
        private Vector2 _CompleteHeaderSize_Portrait = Vector2.Zero;

        // Visuals
        SpriteAnimation _Header_TopMost = null;
        SpriteAnimation _Header_BottomMost = null;
        SpriteAnimation _ZALVATRO_Logo = null;
        TextComponent _Menu_Header = null;

        // Navigation
        IconButton _Restart_Button = null;
        IconButton _Exit_Button = null;
        NavigationBar _NavBar = null;

        // User Menu
        IconButton _LoginButton = null;
        DropDown _UserMenu = null;
        IconButton _LoggedInAs = null;
        IconButton _ManageUsers = null;
        IconButton _LogOut = null;

        /// <summary>
        /// While true, OnVolumeSliderMoved passes AllowRingerModes instead of PlaySound to
        /// SetStreamVolume; it is raised only around the constructor's initial volume sync.
        /// </summary>
        bool _ChangeSoundMuted = false;
        /// <summary>
        /// Starts at -1 so the first in-range value (0 or more) always differs from it and gets
        /// applied.
        /// </summary>
        private int _LastSetVolume = -1;


        // Slider for volume
        private Slider _VolumeSlider = null;
        private TextComponent _VolumeIndicator = null;
        private SpriteAnimation _VolumeIcon = null;

        /// <summary>
        /// Stays null if the volume setup in the constructor throws before it is assigned, which
        /// turns OnVolumeSliderMoved into a no-op.
        /// </summary>
        private AudioManager _AudioManager = null;

        // The size of the header region that the rest of the world below the header
        // should treat this component as the size of the header. This is necessary because
        // this component includes more than just the header - it also coincidentally stores
        // a bunch of other components -
        private IDSItem _CompleteHeaderDSItem_Landscape;
        private IDSItem _CompleteHeaderDSItem_Portrait;

        /// <summary>
        /// Assigned only when the event-notify service exists; Update polls its wait handle every
        /// frame.
        /// </summary>
        protected IMCPSystemEvent _SystemConfigUpdateEvent;

        /// <summary>
        /// Set by OnLoginClicked and cleared at the end of each Input pass, so the outside-release
        /// check that closes the user menu is skipped for the pass after the login button fires.
        /// </summary>
        private bool _UserLoginPressedThisUpdate = false;

        public HeaderAndNav(GameInterface gameInstance,
            IGameScreen parentScreen,
            IMCPContentMgr contentManager,
            PanelScaler panel,
            int width,
            int height) :
            base(gameInstance.PluginServices, parentScreen, contentManager, panel, $"Header and Navigation", 1920, 1080, true)
        {
            // Subscribes to the shared config-change event; Update later resets it after each
            // signal it handles.
            if(gameInstance.PluginServices.GlobalServiceContainer.GetService<IMCPSystemEventNotify>() is IMCPSystemEventNotify sysEv)
                sysEv.Subscribe("SystemConfigUpdateEvent", out _SystemConfigUpdateEvent);

            // The header draws its own bars, so the base menu's background is turned off.
            _DrawBackgroundInMenuBase = false;
            this.Depth = .1f;

            _Header_TopMost = new SpriteAnimation(this, contentManager, panel);
            _Header_TopMost.LoadNewSprite("Pixel.xnb");
            _Header_TopMost.Width = width;
            _Header_TopMost.Height = 78;
            _Header_TopMost.Depth = .2f;
            _Header_TopMost.ScreenComponentColor = CustomColors.ZALVATRO_DarkBlueGray;

            // Add second layer
            _Header_BottomMost = new SpriteAnimation(this, contentManager, panel);
            _Header_BottomMost.LoadNewSprite("Pixel.xnb");
            _Header_BottomMost.Width = width;
            _Header_BottomMost.Height = 75;
            // Stacks directly under the top bar: y = 0 + 78 = 78, so it spans 78 to 153 and the
            // nav bar starts at 153.
            _Header_BottomMost.Position = new Vector2(0, _Header_TopMost.Position.Y + _Header_TopMost.Height);
            _Header_BottomMost.Depth = .2f;
            _Header_BottomMost.ScreenComponentColor = CustomColors.ZALVATRO_DarkerBlueGray;

            // Add navigation bar before depth auto increments logo
            _NavBar = new NavigationBar(this, contentManager, Panel, new Vector2(0, _Header_BottomMost.Position.Y + _Header_BottomMost.Height), width, 66, OnDropDownStateChanged, .25f);

            // Load logo
            _ZALVATRO_Logo = new SpriteAnimation(this, contentManager, panel);
            _ZALVATRO_Logo.LoadNewSprite("logo-header.xnb");
            // At (16,16) and 51 tall, the logo ends at y = 67, inside the 78-pixel top bar.
            _ZALVATRO_Logo.Position = new Vector2(16, 16);
            _ZALVATRO_Logo.Width = 216;
            _ZALVATRO_Logo.Height = 51;
            _ZALVATRO_Logo.Depth = .19f;
            _ZALVATRO_Logo.ScreenComponentColor = CustomColors.Background_Light;


            // Header Text
            int menuHeaderHeight = 42;
            // Vertically centred in the bottom bar with integer division: 78 + 75/2 - 42/2 = 78 +
            // 37 - 21 = 94.
            _Menu_Header = CreateNewLabel(panel, new Vector2(15, _Header_BottomMost.Position.Y + (_Header_BottomMost.Height / 2) - (menuHeaderHeight / 2)),
                width - 200, menuHeaderHeight,
                string.Empty,
                CenterMode.WholeMiddleLeft, CustomColors.Background_Light, true, false, true);

            // Depth just below the logo's .19f and the bars' .2f so the title is ordered among
            // them.
            _Menu_Header.Depth = .189f;

            // Exit button
            Vector4 _Exit_R_Padding = new Vector4(0, 14, 5, 14);
            // Right-aligned in the bottom bar: for width 1920, x = 1920 - 130 - 5 = 1785, y = 78 +
            // 14 = 92, height = 75 - 28 = 47.
            _Exit_Button = new IconButton("Exit", this, contentManager, panel,
                new Vector2(width - 130 - (int)_Exit_R_Padding.Z, _Header_BottomMost.Position.Y + (int)_Exit_R_Padding.Y),
                130, (int)(_Header_BottomMost.Height - _Exit_R_Padding.Y * 2));
            _Exit_Button.SetUpButton("icon-square-exit.xnb", "EXIT", CustomColors.Background_Light, CustomColors.Background_Light, 0.75f, 27, new Vector4(10),
                IconButton.ContentAlignment.CENTER, Color.Transparent, CustomColors.ZALVATRO_DarkBlueGray, false, true);
            _Exit_Button.Depth = 0.19f;
            _Exit_Button.OnButtonReleased = OnExitClicked;

            // Restart button
            _Restart_Button = new IconButton("Restart", this, contentManager, panel,
                new Vector2(_Exit_Button.Position.X - (int)_Exit_R_Padding.Z - 170, _Exit_Button.Position.Y),
                170, _Exit_Button.Height);
            // Placed 5 px left of Exit with the same y and height: x = 1785 - 5 - 170 = 1610 for
            // width 1920.
            _Restart_Button.SetUpButton("icon-restart.xnb", "RESTART", CustomColors.Background_Light, CustomColors.Background_Light, 0.75f, 27, new Vector4(10),
                IconButton.ContentAlignment.CENTER, Color.Transparent, CustomColors.ZALVATRO_DarkBlueGray, false, true);
            _Restart_Button.Depth = 0.19f;
            _Restart_Button.OnButtonReleased = OnRestartClicked;

            int iconPadding = 10;
            // A square of side 78 - 2*10 = 58, used below as both the normal and pressed
            // background of the login button.
            var loginButtonBackground = RoundedRectangle.CreateRectangle(_Engine.GraphicsDevice,
                (_Header_TopMost.Height - iconPadding * 2), 
                _Header_TopMost.Height - iconPadding * 2,
                100,
                Color.White);
            // Positioned from the Width property rather than the width argument: for 1920, x =
            // 1920 - 58 - 10 = 1852, y = 10.
            _LoginButton = new IconButton("Login", this, contentManager, panel,
                    new Vector2(Width - (_Header_TopMost.Height - iconPadding * 2) - iconPadding , iconPadding),
                    _Header_TopMost.Height - iconPadding * 2, _Header_TopMost.Height - iconPadding * 2, ButtonBase.OSButtonState.Disabled, ButtonBase.ButtonType.Flat,
                    loginButtonBackground, loginButtonBackground, null, null);
            _LoginButton.SetUpButton("icon-user.xnb", string.Empty, Color.Transparent, Color.White, 0,
                new Vector4(13), CustomColors.ZALVATRO_DarkBlueGray, CustomColors.Stroke_Light);

            // Depth 0 so the drop-down can sit just behind it at 0.01.
            _LoginButton.Depth = 0;
            _LoginButton.OnButtonReleased = OnLoginClicked;

            // Each drop-down row is 300 wide and as tall as the login button (58).
            Vector2 ddMenuItemSize = new Vector2(300, _LoginButton.Height);
            int ddMenuBorder = 2;
            // Gets this header's own depth (.1f); it is moved to just behind the login button
            // below.
            _UserMenu = new DropDown(this, _ContentManager, Panel, "User Menu Drop Down", Depth);

            // Add the component so it can be updated
            _UserMenu.AddComponent();

            _UserMenu.SetUpDropDown(ddMenuItemSize, CustomColors.Stroke_Light, ddMenuBorder);

            _LoggedInAs = new IconButton("LoggedInAs", _UserMenu, _ContentManager, _UserMenu, Vector2.Zero, (int)ddMenuItemSize.X, (int)ddMenuItemSize.Y);
            _LoggedInAs.SetUpButton(null, "USER", CustomColors.Text_Main_Dark, Color.White, 0.5f, 0, new Vector4(10),
                IconButton.ContentAlignment.TOP_LEFT, Color.White, Color.White, true, true);

            _ManageUsers = new IconButton("ManageUsers", _UserMenu, _ContentManager, _UserMenu, Vector2.Zero, (int)ddMenuItemSize.X, (int)ddMenuItemSize.Y);
            _ManageUsers.SetUpButton("icon-paragraph.xnb", "MANAGE USERS", CustomColors.Text_Main_Dark, CustomColors.Text_Main_Dark, 0.5f, 10, new Vector4(10),
                IconButton.ContentAlignment.TOP_LEFT, Color.White, CustomColors.DarkenColor(Color.White, 1f), true, true);
            _ManageUsers.OnButtonReleased = OnManageUsersClicked;

            _LogOut = new IconButton("LogOut", _UserMenu, _ContentManager, _UserMenu, Vector2.Zero, (int)ddMenuItemSize.X, (int)ddMenuItemSize.Y);
            _LogOut.SetUpButton("icon-hex-exit.xnb", "LOGOUT", CustomColors.Text_Main_Dark, CustomColors.Text_Main_Dark, 0.5f, 10, new Vector4(10),
                IconButton.ContentAlignment.TOP_LEFT, Color.White, CustomColors.DarkenColor(Color.White, 1f), true, true);
            _LogOut.OnButtonReleased = OnLogOutClicked;

            _UserMenu.AddItem(_LoggedInAs);
            _UserMenu.AddItem(_ManageUsers);
            _UserMenu.AddItem(_LogOut);

            _UserMenu.Depth = _LoginButton.Depth + .01f;
            // Right-aligns the menu under the login icon: x = 1852 + 58 + 5 - 300 - 2 = 1613, y =
            // 10 - 5 = 5; CalculateRotatedPositions repeats this using ItemSize and BorderSize.
            _UserMenu.Position = new Vector2(_LoginButton.Position.X + _LoginButton.Width + 5 - ddMenuItemSize.X - ddMenuBorder, _LoginButton.Position.Y - 5);
            // Starts hidden; OnLoginClicked toggles it and the outside-release check in Input
            // closes it.
            _UserMenu.HideDropDown();

            // Initialize volume slider
            try
            {
                // Any exception from here to the end of the block is logged and skips the rest of
                // the audio setup, leaving later audio fields null.
                _AudioManager = (AudioManager)Game.Activity.GetSystemService(Context.AudioService);

                _VolumeSlider = new Slider(this, _ContentManager, Panel);
                _VolumeSlider.Depth = _UserMenu.Depth + 0.001f;

                // Slider range is 0 to the device's maximum music-stream volume, 200 wide and 58
                // tall.
                _VolumeSlider.InitializeSliders(0, _AudioManager.GetStreamMaxVolume(Android.Media.Stream.Music),
                    CustomColors.Background_Light_Accent, CustomColors.Background_Light, 200,
                    _LoginButton.Height, 9, 1, stopperHeight: 5);

                // Starts from the saved configuration volume, not the device's current level.
                _VolumeSlider.SetSliderValue(SystemCfgHandler.SystemConfigMain.Volume, true);
                _VolumeSlider.AddOnValueChangedListener(OnVolumeSliderMoved);

                // Chained leftward from the login icon: for width 1920, slider x = 1852 - 200 - 80
                // = 1572; the icon follows at 1572 - 30 - 10 = 1532, y = 10 + (58 - 30)/2 = 24,
                // and the indicator at 1572 + 200 + 15 = 1787.
                _VolumeSlider.Position = new Vector2(_LoginButton.Position.X - _VolumeSlider.Width - 80, _LoginButton.Position.Y);
                _VolumeIcon = new SpriteAnimation(this, _ContentManager, Panel);
                _VolumeIcon.LoadNewSprite("icon-volume.xnb");
                _VolumeIcon.Depth = _VolumeSlider.Depth;
                _VolumeIcon.Width = 30;
                _VolumeIcon.Height = 30;
                _VolumeIcon.Position = new Vector2(_VolumeSlider.Position.X - _VolumeIcon.Width - 10, _VolumeSlider.Position.Y + (_VolumeSlider.Height - _VolumeIcon.Height) / 2);
                _VolumeIcon.AddComponent(this);

                _VolumeIndicator = new TextComponent(this, _ContentManager, Panel);
                _VolumeIndicator.Depth = _VolumeSlider.Depth;
                _VolumeIndicator.Width = 50;
                _VolumeIndicator.Height = _LoginButton.Height;
                _VolumeIndicator.Position = new Vector2(_VolumeSlider.Position.X + _VolumeSlider.Width + 15, _LoginButton.Position.Y);
                _VolumeIndicator.TextCenterMode = CenterMode.WholeMiddleLeft;
                _VolumeIndicator.FontSize = 16;

                // OnVolumeSliderMoved rounds the slider's CurrentValue rather than its argument,
                // so this call shows and, when ControlAudio is on, applies the configured volume,
                // with the flag swapping PlaySound for AllowRingerModes.
                _ChangeSoundMuted = true;
                OnVolumeSliderMoved(_AudioManager.GetStreamVolume(Android.Media.Stream.Music));
                _ChangeSoundMuted = false;
            }
            catch (Exception e)
            {
                // Logged only; the header still finishes building without a working slider.
                _Log.Error($"Failed to initialize audio configuration slider: {e.Message}");
            }

            // Fills the drop-down's user row from the current active login.
            UpdateLoginInfo();

            // The header blocks nothing beneath it, and the override flags let it keep drawing,
            // updating and taking input while other screens are blocking.
            this.BlocksDraw = false;
            this.BlocksInput = false;
            this.BlocksUpdate = false;

            this.OverrideDrawBlocked = true;
            this.OverrideUpdateBlocked = true;
            this.OverrideInputBlocked = true;

            // Update the complete header size so external
            // sources know how much to offset their content by
            CalculateRotatedPositions(_InPortraitMode, true);

            // Landscape height is the two bars plus the nav bar: 78 + 75 + 66 = 219.
            _CompleteHeaderSize_Landscape = new Vector2(1920, 219);
            _CompleteHeaderSize_Portrait = new Vector2(1080, 285);

            // For each orientation an existing data-store item is reused and its payload
            // overwritten, otherwise a new item is added; the kept references let GetHeaderSize
            // refresh the payloads later.
            if(_PluginServices != null &&
                _PluginServices.GlobalServiceContainer != null &&
                _PluginServices.GlobalServiceContainer.GetService(typeof(IDataStore)) is DataStore ds)
            {
                ds.GetItem("HeaderSize_Landscape", out _CompleteHeaderDSItem_Landscape);
                if (_CompleteHeaderDSItem_Landscape != null)
                {
                    _CompleteHeaderDSItem_Landscape.Payload = _CompleteHeaderSize_Landscape;
                }
                else
                {
                    _CompleteHeaderDSItem_Landscape = new DSItem(_CompleteHeaderSize_Landscape);
                    ds.AddItem("HeaderSize_Landscape", ref _CompleteHeaderDSItem_Landscape);
                }

                ds.GetItem("HeaderSize_Portrait", out _CompleteHeaderDSItem_Portrait);
                if (_CompleteHeaderDSItem_Portrait != null)
                {
                    _CompleteHeaderDSItem_Portrait.Payload = _CompleteHeaderSize_Portrait;
                }
                else
                {
                    _CompleteHeaderDSItem_Portrait = new DSItem(_CompleteHeaderSize_Portrait);
                    ds.AddItem("HeaderSize_Portrait", ref _CompleteHeaderDSItem_Portrait);
                }
            }

            // Called last, after every child component exists.
            Initialize();
        }

        /// <summary>
        /// Rounds the slider's current value, always updates the indicator, then applies it only if
        /// it lies within 0 to the stream maximum and differs from the last applied value. Example:
        /// max 15, slider at 7.6 gives 8; with last value 7 it is applied and stored. Any
        /// exception, including from the indicator, is swallowed.
        /// </summary>
        private void OnVolumeSliderMoved(float newValue)
        {
            try {
                if (_AudioManager != null && _VolumeSlider != null) {
                    int oldValue = _LastSetVolume;
                    int friendlyNewValue = (int)Math.Round(_VolumeSlider.CurrentValue);

                    _VolumeIndicator.Text = friendlyNewValue.ToString();

                    if (friendlyNewValue >= 0 && friendlyNewValue <= _AudioManager.GetStreamMaxVolume(Android.Media.Stream.Music) &&
                        friendlyNewValue != oldValue) {

                        // With ControlAudio off, the device volume is left alone but
                        // _LastSetVolume still advances, so that value is not applied later unless
                        // the slider moves.
                        if(SystemCfgHandler.SystemConfigMain.ControlAudio)
                        {
                            // PlaySound is used only outside the constructor's initial sync, so
                            // user drags request the audible feedback flag.
                            var flags = _ChangeSoundMuted ? VolumeNotificationFlags.AllowRingerModes : VolumeNotificationFlags.PlaySound;
                            try {
                                //Method is sketchy when trying to remove UI flags, but does it anwyway, so must try catch in the meantime
                                _AudioManager.SetStreamVolume(Android.Media.Stream.Music, friendlyNewValue, flags);
                            }
                            catch (Exception e) {
                                Console.WriteLine(e);
                            }
                        }
                        // Recorded after the in-range check so the duplicate filter above compares
                        // against the last accepted value.
                        _LastSetVolume = friendlyNewValue;
                        
                    }
                }
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Polls the config event each frame without blocking, WaitOne(0), and resets it so each
        /// signal moves the slider to the saved volume once.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Check if a system configuration value changed. In this context, the only value that could have changed is volume
            if(_SystemConfigUpdateEvent.Event.WaitOne(0))
            {
                _SystemConfigUpdateEvent.Event.Reset();
                _VolumeSlider.SetSliderValue(SystemCfgHandler.SystemConfigMain.Volume, false);
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Update the positions of the elements in the header, based on which mode the menu is showing
        /// </summary>
        public override void CalculateRotatedPositions(bool _PortraitMode, bool force)
        {
            // The mode is stored even when not yet initialized, so a later call uses it.
            _InPortraitMode = _PortraitMode;

            if(_Initialized)
            {
                // Size_LandScape or Size_Portrait supplies the width and height used for every
                // position below.
                int widthToUse = Size_LandScape.X;
                int heightToUse = Size_LandScape.Y;
                if (_InPortraitMode)
                {
                    widthToUse = Size_Portrait.X;
                    heightToUse = Size_Portrait.Y;
                }

                // The panel is reset to the parent scaler's current size before anything is
                // repositioned against it.
                Panel.ResetOriginalSize(Panel.ParentScaler.Width, Panel.ParentScaler.Height);
                _Header_TopMost.Width = widthToUse;
                _Header_BottomMost.Width = widthToUse;

                // Nav bar internally adjusts its width and height based on a parameter which is always portrait mode
                _NavBar.RecalculateNavBar(_InPortraitMode, widthToUse, heightToUse);

                // Exit button
                Vector4 _Exit_R_Padding = new Vector4(0, 14, 5, 14);
                // Same formulas as the constructor with the orientation width: for 1080, Exit x =
                // 1080 - 130 - 5 = 945, Restart x = 945 - 5 - 170 = 770.
                _Exit_Button.Position = new Vector2(widthToUse - 130 - (int)_Exit_R_Padding.Z, _Header_BottomMost.Position.Y + (int)_Exit_R_Padding.Y);
                _Restart_Button.Position = new Vector2(_Exit_Button.Position.X - (int)_Exit_R_Padding.Z - 170,
                    _Exit_Button.Position.Y);

                int iconPadding = 10;
                // For width 1080 the login icon lands at x = 1080 - 58 - 10 = 1012, y = 10.
                _LoginButton.Position = new Vector2((widthToUse - (_Header_TopMost.Height - iconPadding * 2) - iconPadding), iconPadding);

                // Uses the drop-down's stored row size and border, matching the constructor's 300
                // and 2.
                _UserMenu.Position = new Vector2(_LoginButton.Position.X + _LoginButton.Width + 5 - _UserMenu.ItemSize.X - _UserMenu.BorderSize, _LoginButton.Position.Y - 5);

                // Slider, icon and indicator are re-chained from the new login position with the
                // same offsets as in the constructor.
                _VolumeSlider.Position = new Vector2(_LoginButton.Position.X - _VolumeSlider.Width - 80, _LoginButton.Position.Y);
                _VolumeIcon.Position = new Vector2(_VolumeSlider.Position.X - _VolumeIcon.Width - 10, _VolumeSlider.Position.Y + (_VolumeSlider.Height - _VolumeIcon.Height) / 2);
                _VolumeIndicator.Position = new Vector2(_VolumeSlider.Position.X + _VolumeSlider.Width + 15, _LoginButton.Position.Y);
            }

            base.CalculateRotatedPositions(_InPortraitMode, true);
        }

        /// <summary>
        /// Invoked by the nav bar when its drop-down state changes; while a real main button is
        /// selected (neither the NULL nor the TOTAL_MAIN_NAV_BUTTONS sentinel), the header blocks
        /// input to screens beneath it.
        /// </summary>
        private void OnDropDownStateChanged()
        {
            if(_NavBar != null)
            {
                if (_NavBar.SelectedNavButton != NavigationBar.MainNavButtons.NULL &&
                    _NavBar.SelectedNavButton != NavigationBar.MainNavButtons.TOTAL_MAIN_NAV_BUTTONS)
                {
                    this.BlocksInput = true;
                    
                }else
                {
                    this.BlocksInput = false;
                }

            }
        }

        /// <summary>
        /// Handle input for the header
        /// </summary>
        public override void Input()
        {
            // Nothing in the header reacts while a dialog popup is open, not even the nav bar or
            // Back.
            if (GameInterface.SystemCfgScreen.NavigationManager.IsDialogPopupOpen()) return;

            // The nav bar always sees input first, before the user-menu check.
            _NavBar?.Input();
            bool overridenInput = false;

            // If the user menu is open and we release the screen outside of it, then close it
            if (_UserMenu != null && _UserMenu.Visible && !_UserLoginPressedThisUpdate)
            {
                // A new release while the menu is open either closes it (outside the menu, or on
                // the login icon) or is passed to the menu; both cases skip base.Input so no other
                // header button acts on that release.
                if (_Engine.InputMgr.IsNewTouchRelease() || _Engine.InputMgr.IsNewLeftMouseRelease()) {
                    MouseState mouseState = _Engine.InputMgr.GetCurrentMouseState(this);
                    if (_UserMenu != null && _LoginButton != null) {
                        // The menu's hit area is its position plus Width and Height; a release on
                        // the login icon counts as closing even when inside this area.
                        Rectangle userRect = new Rectangle((int)_UserMenu.Position.X, (int)_UserMenu.Position.Y, _UserMenu.Width, _UserMenu.Height);
                        Rectangle buttonRect = new Rectangle((int)_LoginButton.Position.X, (int)_LoginButton.Position.Y, _LoginButton.Width, _LoginButton.Height);
                        Point mouseP = new Point(mouseState.X, mouseState.Y);

                        if (!userRect.Contains(mouseP) || buttonRect.Contains(mouseP)) {
                            _UserMenu.HideDropDown();
                            _LoginButton.Up();
                        }
                        else {
                            // The release goes to the menu's own items only.
                            _UserMenu.Input();
                        }

                        overridenInput = true;
                    }
                }
            }

            // Cleared after the check so the skip from OnLoginClicked lasts a single pass.
            _UserLoginPressedThisUpdate = false;

            // Handle back button click
            if (_Engine.InputMgr.IsNewButtonPress(Buttons.Back) && !_Engine.InputMgr.WasButtonInputProcessed(Buttons.Back))
            {
                // Marked processed before navigating so other screens do not also act on the same
                // Back press.
                _Engine.InputMgr.SetButtonInputProcessed(Buttons.Back);
                GameInterface.NavigationManager?.OnBackButton();
            }

            if (!overridenInput)
                base.Input();
        }

        /// <summary>
        /// Handler for when the exit button is released
        /// </summary>
        private void OnExitClicked(Keys k)
        {
            // Clears the restart state before ending the process; Exit and Restart differ only in
            // the flag passed to KillProcess.
            _Engine.ClearRestartStateInformation();
            MiscUtilityFunctions.KillProcess(_Log, false);
        }

        /// <summary>
        /// Handler for when the restart button is released
        /// </summary>
        private void OnRestartClicked(Keys k)
        {
            _Engine.ClearRestartStateInformation();
            MiscUtilityFunctions.KillProcess(_Log, true);
        }

        /// <summary>
        /// Handle login button touch
        /// </summary>
        private void OnLoginClicked(Keys k)
        {
            // Makes the next Input pass skip the outside-release check so this release does not
            // immediately close the menu just opened.
            _UserLoginPressedThisUpdate = true;

            if(_UserMenu != null) {
                // Toggles the menu and keeps the login icon's pressed look in step with it.
                if(_UserMenu.Visible)
                {
                    _LoginButton.Up();
                    _UserMenu.HideDropDown();
                }else
                {
                    _LoginButton.Down();
                    _UserMenu.ShowDropDown();
                }
            }
           

        }

        /// <summary>
        /// Sets the title text and turns the label white, replacing the lighter colour it was
        /// created with.
        /// </summary>
        public void SetMenuHeader(string header)
        {
            _Menu_Header.Text = header;
            _Menu_Header.ScreenComponentColor = Color.White;
        }

        /// <summary>
        /// Toggle the visibility of this object
        /// </summary>
        /// <param name="visible"></param>
        public void SetHeaderVisibility(bool visible)
        {
            // Locks the engine's screen list for the whole change; showing removes and re-adds
            // this header so it ends up last in the list, and hiding removes it, then the list is
            // flagged as changed.
            lock(_Engine.GameScreens)
            {
                if(visible)
                {
                    if (_Engine.GameScreens.Contains(this))
                    {
                        _Engine.GameScreens.Remove(this);
                    }

                    _Engine.GameScreens.Add(this);

                    this.Visible = true;
                }
                else
                {
                    _Engine.GameScreens.Remove(this);
                    this.Visible = false;
                }

                _Engine.GameScreens.SetListHasChanged();
            }
        }

        /// <summary>
        /// Landscape returns the cached landscape size; portrait returns 1080x285, the same value
        /// as the portrait constant. Each call also writes both cached sizes back into their
        /// data-store items, overwriting any other payload.
        /// </summary>
        public Vector2 GetHeaderSize(bool portait) {
            Vector2 outVect = _CompleteHeaderSize_Landscape;

            if (portait) {
                outVect = new Vector2(1080, 285);
            }

            if (_CompleteHeaderDSItem_Landscape != null) {
                _CompleteHeaderDSItem_Landscape.Payload = _CompleteHeaderSize_Landscape;
            }
            if (_CompleteHeaderDSItem_Portrait != null) {
                _CompleteHeaderDSItem_Portrait.Payload = _CompleteHeaderSize_Portrait;
            }

            return outVect;
        }

        /// <summary>
        /// Closes the user menu before showing the PIN pad menu.
        /// </summary>
        private void OnManageUsersClicked(Keys k)
        {
            _LoginButton.Up();
            _UserMenu.HideDropDown();
            GameInterface.NavigationManager.ShowMenu(MenuManager.Menus.PINPAD);
        }

        /// <summary>
        /// Closes the user menu, removes visible menus until RemoveVisibleMenu(false) returns
        /// false, resets AuthorizationLevel to UNKNOWN when it holds a KeypadPinCategory, then
        /// makes one more RemoveVisibleMenu call with default arguments.
        /// </summary>
        private void OnLogOutClicked(Keys k)
        {
            _LoginButton.Up();
            _UserMenu.HideDropDown();

            // Remove all visible menus
            while(GameInterface.NavigationManager.RemoveVisibleMenu(false)) {
            }

            // Logged in as can never be admin
            if(GameInterface.MyInterface.PluginServices.GlobalServiceContainer.GetService<IDataStore>() is IDataStore ds)
            {
                ds.GetItem("AuthorizationLevel", out IDSItem item);
                if (item != null && item.Payload is KeypadPinCategory kpc)
                    item.Payload = KeypadPinCategory.UNKNOWN;
            }

            GameInterface.NavigationManager.RemoveVisibleMenu();
        }

        /// <summary>
        /// Update the login information that the user is presented with
        /// </summary>
        public void UpdateLoginInfo()
        {
            // Reads "ActiveLogin" from the engine's local data store; if the item or its payload
            // is missing the label keeps its previous text ("USER" at start), and a payload that
            // is not a PinEntry makes the cast throw.
            if(_Engine.LocalDataStore is DataStore ds)
            {
                ds.GetItem("ActiveLogin", out IDSItem item);
                if(item != null && item.Payload != null)
                {
                    PinEntry pe = (PinEntry)item.Payload;
                    
                    if(_LoggedInAs != null)
                    {
                        if (pe != null)
                        {
                            _LoggedInAs.Button_Text = pe.PINID;
                        }
                        else
                        {
                            _LoggedInAs.Button_Text = "NOT LOGGED IN";
                        }
                    }
                }
            }
        }
    }
}
