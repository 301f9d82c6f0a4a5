/*
 * Builds a full-screen settings menu for startup-script, scheduled-restart, audio-control,
 * watchdog and automatic-safe-mode options. Edits go into a working copy of the system
 * configuration, while the kiosk and device-owner controls act on the COSU service directly. The
 * constructor lays out three panels of labels, fields and toggle buttons, and
 * PopulateButtonsAndData fills them from _SystemConfigCopy; each time the menu is added again,
 * ReloadSystemConfigAndButtons takes a fresh copy and refills them. Toggles write straight into
 * the copy, while text fields open the shared virtual keyboard and record LastPressedButton so
 * KeyBoardCallBack knows where typed text belongs. Saving copies this menu's fields into
 * SystemCfgHandler.SystemConfigMain and applies the watchdog at once; backing out with unsaved
 * changes raises a save/discard popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Common.MenuCreation;
using RENRORIX;

using Common.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using RENRORIX.Contracts;
using Common;
using static RENRORIX.Component.ButtonBase;
using ContentItem = RENRORIX.ContentItem;

using Android.Preferences;

namespace SystemConfig
{
	/// <summary>
	/// A 1920x1080 MenuBase screen. Edits stay in _SystemConfigCopy until OnSavePressed copies them
	/// into SystemCfgHandler.SystemConfigMain, so backing out or re-adding the menu without saving
	/// drops them.
	/// </summary>
	public class StartUpDataMenu : MenuBase
	{
		#region Private Members

		/// <summary>
		/// Working copy that every field handler writes into. It is replaced on each reload and
		/// after each save, and OnBackButtonClicked passes its hash to
		/// SystemCfgHandler.CheckForChange to decide whether to warn before closing.
		/// </summary>
		private CommonShared.SystemConfig _SystemConfigCopy;

        /// <summary>
        /// Holds whichever popup is currently open, either the save/discard exit warning or the
        /// device-owner removal warning. Opening one disposes any dialog still held here first, so
        /// at most one is kept.
        /// </summary>
        private PopupWindow _WarningDialog; //this dialog will check for appswitch, destroy, and night mode
        /// <summary>
        /// Each value is both an index into TextBoxButtons and, through ToString, the ButtonID of
        /// its field, which every handler matches on. NULL (-1) means no keyboard entry is pending,
        /// and TOTALTEXTBUTTONS (6) sizes the list.
        /// </summary>
        private enum TextButtons
        {
            NULL = -1,
            StartupScript,
            StartupScriptPlayTime,
            StartScriptEnabled,
            RestartEnabled,
            RestartTime,
            ControlAudio,
            TOTALTEXTBUTTONS
        };
        private enum MenuButtons
        {
            Save
        }
        /// <summary>
        /// One keyboard is shared by the startup script, play time and restart time fields; all
        /// three use KeyBoardCallBack, which relies on LastPressedButton to route the result.
        /// </summary>
        private VirtualKeyboard keyboard;
        private IconButton _SaveButton;
        /// <summary>
        /// Left holds the startup settings (400x500), middle the scheduled restart (400x350) and
        /// right the watchdog, safe-mode and kiosk buttons (400x450); CalculateRotatedPositions
        /// places them.
        /// </summary>
        private PanelScaler _LeftPanel, _RightPanel, _MiddlePanel;
        private IconButton _WatchdogButton;
        private IconButton _AutoSafeModeButton;
        /// <summary>
        /// These two buttons are created only when _CosuSupported is true; otherwise they stay null
        /// and their Adjust methods do nothing.
        /// </summary>
        private IconButton _CosuServiceButton;
        private IconButton _RemoveAppDeviceOwnerButton;
        /// <summary>
        /// Set once in the constructor from ICosuService.IsCosuServiceSupported; false when the
        /// service container or the service is missing. It gates both the kiosk UI and the polling
        /// in Update.
        /// </summary>
        private bool _CosuSupported;
        /// <summary>
        /// Counted in Update calls, not seconds. Because Update pre-decrements and tests for below
        /// zero, a count starting at 15 reaches -1 on the 16th call, so the kiosk and owner buttons
        /// refresh every 16th update.
        /// </summary>
        private const int CHECK_STATUS_INTERVAL = 15;
        private int _CheckStatusTimer = CHECK_STATUS_INTERVAL;
        /// <summary>
        /// Every label created, in order. The right panel places each button relative to
        /// Lbls[Lbls.Count - 2], which is the section header just added, because the subheader is
        /// the last entry.
        /// </summary>
        List<ContentItem.TextComponent> Lbls = new List<ContentItem.TextComponent>();
        List<InputFieldButton> TextBoxButtons = new List<InputFieldButton>();
        /// <summary>
        /// Which keyboard-driven field the pending keyboard result belongs to; set before
        /// ShowKeyBoard and reset to NULL at the end of KeyBoardCallBack.
        /// </summary>
        TextButtons LastPressedButton = TextButtons.NULL;

        #endregion Private Members

        #region Constructor

        /// <summary>
        /// Order matters here: the working copy is taken first, all six fields are created, then
        /// PopulateButtonsAndData fills them, and Initialized is set before the forced layout pass.
        /// </summary>
        public StartUpDataMenu(IPluginServices serviceContainer, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
            : base(serviceContainer, parentScreen, contentManager, panel, "Startup Script Menu", 1920, 1080, true)
        {
            // Taken before any control exists because PopulateButtonsAndData, called near the end,
            // reads every field from it.
            _SystemConfigCopy = SystemCfgHandler.GetNewWorkingCopy() as CommonShared.SystemConfig;
            
            this.MenuBackgroundColor = CustomColors.Background_Light; //background for this menu will be white
            _CustomExitLogic = true; //make sure base does not disipate this screen, it will be disposed elsewhere
            // The panel passed in is replaced by a new 1920x1080 PanelScaler parented to the base
            // Scaler; the three column panels are parented to this one.
            _Panel = new PanelScaler(parentScreen, _ContentManager, (Scaler as PanelScaler), "Startup Script Menu", 1920, 1080);
            keyboard = new VirtualKeyboard(_Engine.MainAppScreen, _ContentManager, _Engine.MainAppScreen);

            // Fills the six slots with null so the fields below can be stored by index in any
            // order.
            for (int i = 0; i < (int)TextButtons.TOTALTEXTBUTTONS; i++)
                TextBoxButtons.Add(null);

            Vector2 headerSize = GameInterface.MainMenuHeader.GetHeaderSize(_InPortraitMode);


            //Save Button
            _SaveButton = new IconButton("SAVE", this, _ContentManager, Panel,
                new Vector2(headerSize.X - StyleSettings.UtilityButton_Margin - StyleSettings.UtilityButton_Size.X, headerSize.Y + StyleSettings.UtilityButton_Margin),
                StyleSettings.UtilityButton_Size.X, StyleSettings.UtilityButton_Size.Y, RENRORIX.Component.ButtonBase.OSButtonState.Active, RENRORIX.Component.ButtonBase.ButtonType.OnOff,
                GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture);
            // The constructor places the button at the header's right edge, and
            // CalculateRotatedPositions recomputes that spot from the current orientation.
            _SaveButton.SetUpButton("icon-save.xnb", "SAVE", StyleSettings.UtilityButton_ContentColor, StyleSettings.UtilityButton_ContentColor, StyleSettings.UtilityButton_TextHeightScale,
                StyleSettings.UtilityButton_IconGap, StyleSettings.UtilityButton_Padding, IconButton.ContentAlignment.Center, Color.White, StyleSettings.UtilityButton_DownColor, true, true);
            // Saving fires on release, and the same method is reused by the exit dialog's Save
            // choice.
            _SaveButton.OnButtonReleased = OnSavePressed;

            //Panels
            _LeftPanel = new PanelScaler(this, _ContentManager, this.Panel, "Startup Menu - Left Panel", 400, 500);
            _MiddlePanel = new PanelScaler(this, _ContentManager, this.Panel, "Startup Menu - Middle Panel", 400, 350);
            _RightPanel = new PanelScaler(this, _ContentManager, this.Panel, "Startup Menu - Right Panel", 400, 450);
            // Each field follows the same layout pattern: label at workingPosition, field at label
            // Y + Font_SubHeaderSize + gap, then the next label at field Y + field height + gap.
            int standardLabelGap = StyleSettings.Label_InputGap;

            // Starting at Y 94 leaves room for the header at 0 and the subheader at
            // Font_HeaderSize. With gap g, subheader size s and field height h, the first field
            // sits at 94+s+g and the next label at 94+s+2g+h.
            Vector2 workingPosition = new Vector2(0, 94);
            //Left Panel - start up scripts
            Lbls.Add(CreateNewLabel(_LeftPanel, Vector2.Zero, 400, StyleSettings.Font_HeaderSize, "Application Start Up Settings", CenterMode.Left, CustomColors.Header_Color));
            Lbls.Add(CreateNewLabel(_LeftPanel, new Vector2(0, StyleSettings.Font_HeaderSize), 400, StyleSettings.Font_SubHeaderSize, "Pre-deployment settings of the app.", CenterMode.Left, CustomColors.Sub_Header_Color));
            
            Lbls.Add(CreateNewLabel(_LeftPanel, workingPosition, 400, StyleSettings.Font_SubHeaderSize, "Startup Script", CenterMode.Center, CustomColors.Label_Color));
            // A plain input field; pressing it opens the file-type keyboard rather than editing in
            // place.
            TextBoxButtons[(int)TextButtons.StartupScript] = new InputFieldButton(this, _ContentManager, _LeftPanel, TextButtons.StartupScript.ToString(), new Vector2(workingPosition.X, workingPosition.Y + StyleSettings.Font_SubHeaderSize + standardLabelGap), 400, StyleSettings.InputField_Height, _FontName, string.Empty, 1, StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.Center);
            TextBoxButtons[(int)TextButtons.StartupScript].FontSize = StyleSettings.Font_SubHeaderSize;
            TextBoxButtons[(int)TextButtons.StartupScript].OnButtonReleased = OnStartUpScriptFilePressed;
            workingPosition = new Vector2(workingPosition.X, TextBoxButtons[(int)TextButtons.StartupScript].Position.Y + TextBoxButtons[(int)TextButtons.StartupScript].Height + standardLabelGap);

            Lbls.Add(CreateNewLabel(_LeftPanel, workingPosition, 400, StyleSettings.Font_SubHeaderSize, "Startup Script Play Time", CenterMode.Center, CustomColors.Label_Color));
            TextBoxButtons[(int)TextButtons.StartupScriptPlayTime] = new InputFieldButton(this, _ContentManager, _LeftPanel, TextButtons.StartupScriptPlayTime.ToString(), new Vector2(workingPosition.X, workingPosition.Y + StyleSettings.Font_SubHeaderSize + standardLabelGap), 400, StyleSettings.InputField_Height, _FontName, string.Empty, 1, StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.Center);
            TextBoxButtons[(int)TextButtons.StartupScriptPlayTime].FontSize = StyleSettings.Font_SubHeaderSize;
            TextBoxButtons[(int)TextButtons.StartupScriptPlayTime].OnButtonReleased = OnStartUpTimePressed;
            workingPosition = new Vector2(workingPosition.X, TextBoxButtons[(int)TextButtons.StartupScriptPlayTime].Position.Y + TextBoxButtons[(int)TextButtons.StartupScriptPlayTime].Height + standardLabelGap);

            Lbls.Add(CreateNewLabel(_LeftPanel, workingPosition, 400, StyleSettings.Font_SubHeaderSize, "Startup Script Enabled", CenterMode.Center, CustomColors.Label_Color));
            // A toggle field is stored in the InputFieldButton list, so ToggleOptionsFieldButton
            // derives from it. Its options "True" and "False" match bool.ToString, so
            // SetSelectedOption(bool.ToString()) and bool.TryParse(GetSelectedOption())
            // round-trip.
            TextBoxButtons[(int)TextButtons.StartScriptEnabled] = new ToggleOptionsFieldButton(this, _ContentManager, _LeftPanel, TextButtons.StartScriptEnabled.ToString(), new List<string>() {"True", "False"}, new Vector2(workingPosition.X, workingPosition.Y + StyleSettings.Font_SubHeaderSize + standardLabelGap), 400, StyleSettings.InputField_Height, _FontName, string.Empty, 1, StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.Center);
            TextBoxButtons[(int)TextButtons.StartScriptEnabled].FontSize = StyleSettings.Font_SubHeaderSize;
            TextBoxButtons[(int)TextButtons.StartScriptEnabled].OnButtonReleased = OnEnabledPressed;
            workingPosition = new Vector2(workingPosition.X, TextBoxButtons[(int)TextButtons.StartScriptEnabled].Position.Y + TextBoxButtons[(int)TextButtons.StartScriptEnabled].Height + standardLabelGap);

            Lbls.Add(CreateNewLabel(_LeftPanel, workingPosition, 400, StyleSettings.Font_SubHeaderSize, "App Controls Audio", CenterMode.Center, CustomColors.Label_Color));
            // Last field in the left panel, so workingPosition is not advanced afterwards.
            TextBoxButtons[(int)TextButtons.ControlAudio] = new ToggleOptionsFieldButton(this, _ContentManager, _LeftPanel, TextButtons.ControlAudio.ToString(), new List<string>() { "True", "False" }, new Vector2(workingPosition.X, workingPosition.Y + StyleSettings.Font_SubHeaderSize + standardLabelGap), 400, StyleSettings.InputField_Height, _FontName, string.Empty, 1, StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.Center);
            TextBoxButtons[(int)TextButtons.ControlAudio].FontSize = StyleSettings.Font_SubHeaderSize;
            TextBoxButtons[(int)TextButtons.ControlAudio].OnButtonReleased = OnControlAudioPressed;

            //Right Panel
          
            workingPosition = Vector2.Zero;
            // Each right-panel section adds a header and a subheader, then puts its button 94
            // units below the header's top.
            Lbls.Add(CreateNewLabel(_RightPanel, workingPosition, 400, StyleSettings.Font_HeaderSize, "Watchdog Service Status", CenterMode.Left, CustomColors.Header_Color));
            Lbls.Add(CreateNewLabel(_RightPanel, new Vector2(workingPosition.X, workingPosition.Y + StyleSettings.Font_HeaderSize), 400, StyleSettings.Font_SubHeaderSize, "Restarts the app if wrongly exited/crashed.", CenterMode.Left, CustomColors.Sub_Header_Color));

            //Watchdog On/Off Button
            workingPosition = new Vector2(workingPosition.X, Lbls[Lbls.Count - 2].Position.Y + 94);

            // One 300x46 bordered texture serves every state of all four right-panel buttons, and
            // each button's width and height are taken from it.
            var image = Common.Engine.RoundedRectangle.CreateBorderedRectangle(_Engine.GraphicsDevice, 300, 46, 2, 1, CustomColors.DarkenColor(Color.White, 1.0f), Color.White);
            _WatchdogButton = new IconButton("WATCHDOG", this, _ContentManager, _RightPanel,
                workingPosition, image.Width, image.Height, RENRORIX.Component.ButtonBase.OSButtonState.Active, RENRORIX.Component.ButtonBase.ButtonType.OnOff,
                image, image,
                image, image);
            // This first label and colour are overwritten straight away by AdjustWatchDogButton.
            _WatchdogButton.SetUpButton("icon-visible.xnb", "TOGGLE WATCHDOG", Color.White, Color.White, 0.5f, 10,
                new Vector4(10, 10, 10, 10), IconButton.ContentAlignment.Center, Color.White, CustomColors.DarkenColor(Color.White, 1.0f), true, true);
            _WatchdogButton.OnButtonReleased = OnWatchdogPressed;
            _WatchdogButton.AddComponent(this);
            workingPosition = new Vector2(workingPosition.X, _WatchdogButton.Position.Y + _WatchdogButton.Height + StyleSettings.General_Spacing_Large);
            AdjustWatchDogButton(false);

            
            Lbls.Add(CreateNewLabel(_RightPanel, workingPosition, 400, StyleSettings.Font_HeaderSize, "Automatic Safe Mode", CenterMode.Left, CustomColors.Header_Color));
            Lbls.Add(CreateNewLabel(_RightPanel, new Vector2(workingPosition.X, workingPosition.Y + StyleSettings.Font_HeaderSize), 400, StyleSettings.Font_SubHeaderSize, "Upon 3 non-user exits, safe mode is enabled.", CenterMode.Left, CustomColors.Sub_Header_Color));

            //Automatic Safe Mode On/Off
            workingPosition = new Vector2(workingPosition.X, Lbls[Lbls.Count - 2].Position.Y + 94);
            _AutoSafeModeButton = new IconButton("ERROR", this, _ContentManager, _RightPanel,
                workingPosition, image.Width, image.Height, RENRORIX.Component.ButtonBase.OSButtonState.Active, RENRORIX.Component.ButtonBase.ButtonType.OnOff,
                image, image,
                image, image);
            _AutoSafeModeButton.SetUpButton("icon-visible.xnb", "TOGGLE PROMPT", Color.White, Color.White, 0.5f, 10,
                new Vector4(10, 10, 10, 10), IconButton.ContentAlignment.Center, Color.White, CustomColors.DarkenColor(Color.White, 1.0f), true, true);
            _AutoSafeModeButton.OnButtonReleased = OnAutoSafeModeButtonPressed;
            _AutoSafeModeButton.AddComponent(this);
            workingPosition = new Vector2(workingPosition.X, _AutoSafeModeButton.Position.Y + _AutoSafeModeButton.Height + StyleSettings.General_Spacing_Large);
            // Same placeholder styling as the watchdog button; PopulateButtonsAndData later
            // applies AutomaticSafeModeEnabled from the copy.
            AdjustAutomaticSafeModeButton(false);

            // Kiosk mode On/Off
            if (_PluginServices != null && _PluginServices.GlobalServiceContainer != null)
            {
                // Looked up at construction only for the supported flag; the kiosk handlers look
                // the service up again on each use.
                ICosuService cosuService = _PluginServices.GlobalServiceContainer.GetService(typeof(ICosuService)) as ICosuService;
                if (cosuService != null)
                {
                    _CosuSupported = cosuService.IsCosuServiceSupported();
                }
            }

            // Without COSU support the right panel ends after the safe-mode button, and Update
            // skips its polling.
            if (_CosuSupported)
            {
                Lbls.Add(CreateNewLabel(_RightPanel, workingPosition, 400, StyleSettings.Font_HeaderSize, "Kiosk Mode", CenterMode.Left, CustomColors.Header_Color));
                Lbls.Add(CreateNewLabel(_RightPanel, new Vector2(workingPosition.X, workingPosition.Y + StyleSettings.Font_HeaderSize), 400, StyleSettings.Font_SubHeaderSize, "Forces this application on top and from exiting.", CenterMode.Left, CustomColors.Sub_Header_Color));

                //Kiosk mode On/Off
                workingPosition = new Vector2(workingPosition.X, Lbls[Lbls.Count - 2].Position.Y + 94);
                _CosuServiceButton = new IconButton("ERROR", this, _ContentManager, _RightPanel,
                    workingPosition, image.Width, image.Height, RENRORIX.Component.ButtonBase.OSButtonState.Active, RENRORIX.Component.ButtonBase.ButtonType.OnOff,
                    image, image,
                    image, image);
                _CosuServiceButton.SetUpButton("icon-visible.xnb", "TOGGLE PROMPT", Color.White, Color.White, 0.5f, 10,
                    new Vector4(10, 10, 10, 10), IconButton.ContentAlignment.Center, Color.White, CustomColors.DarkenColor(Color.White, 1.0f), true, true);
                _CosuServiceButton.OnButtonReleased = OnCosuButtonPressed;
                _CosuServiceButton.AddComponent(this);
                // Small spacing keeps the owner-removal button tight under the kiosk button as one
                // group.
                workingPosition = new Vector2(workingPosition.X, _CosuServiceButton.Position.Y + _CosuServiceButton.Height + StyleSettings.General_Spacing_Small);

                // Styled from the live service state, not from the working copy, because kiosk
                // mode is not part of the saved configuration.
                AdjustCosuServiceButton();

                // Remove device ownership
                _RemoveAppDeviceOwnerButton = new IconButton("ERROR", this, _ContentManager, _RightPanel,
                    workingPosition, image.Width, image.Height, RENRORIX.Component.ButtonBase.OSButtonState.Active, RENRORIX.Component.ButtonBase.ButtonType.OnOff,
                    image, image,
                    image, image);
                _RemoveAppDeviceOwnerButton.SetUpButton("icon-visible.xnb", "TOGGLE PROMPT", Color.White, Color.White, 0.5f, 10,
                    new Vector4(10, 10, 10, 10), IconButton.ContentAlignment.Center, Color.White, CustomColors.DarkenColor(Color.White, 1.0f), true, true);
                _RemoveAppDeviceOwnerButton.OnButtonReleased = OnDeviceOwnerButtonPressed;
                _RemoveAppDeviceOwnerButton.AddComponent(this);
                workingPosition = new Vector2(workingPosition.X, _RemoveAppDeviceOwnerButton.Position.Y + _RemoveAppDeviceOwnerButton.Height + StyleSettings.General_Spacing_Large);

                // Hides the removal button unless the app is currently device owner.
                AdjustDeviceOwnerButton();
            }

            // Resets the layout cursor to the same Y 94 start used by the left panel.
            workingPosition = new Vector2(0, 94);
            //Auto Restart Settings - Center Panel
            Lbls.Add(CreateNewLabel(_MiddlePanel, Vector2.Zero, 400, StyleSettings.Font_HeaderSize, "Auto Scheduled Restart", CenterMode.Left, CustomColors.Header_Color));
            Lbls.Add(CreateNewLabel(_MiddlePanel, new Vector2(0, StyleSettings.Font_HeaderSize), 400, StyleSettings.Font_SubHeaderSize, "Settings for restarting the application automatically", CenterMode.Left, CustomColors.Sub_Header_Color));

            Lbls.Add(CreateNewLabel(_MiddlePanel, workingPosition, 400, StyleSettings.Font_SubHeaderSize, "Automatic Restart Enabled", CenterMode.Center, CustomColors.Label_Color));
            // RestartEnabled uses the same True/False toggle pattern as the left-panel switches.
            TextBoxButtons[(int)TextButtons.RestartEnabled] = new ToggleOptionsFieldButton(this, _ContentManager, _MiddlePanel, TextButtons.RestartEnabled.ToString(), new List<string>() { "True", "False" }, new Vector2(workingPosition.X, workingPosition.Y + StyleSettings.Font_SubHeaderSize + standardLabelGap), 400, StyleSettings.InputField_Height, _FontName, string.Empty, 1, StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.Center);
            TextBoxButtons[(int)TextButtons.RestartEnabled].FontSize = StyleSettings.Font_SubHeaderSize;
            TextBoxButtons[(int)TextButtons.RestartEnabled].OnButtonReleased = OnRestartEnabledPressed;
            workingPosition = new Vector2(workingPosition.X, TextBoxButtons[(int)TextButtons.RestartEnabled].Position.Y + TextBoxButtons[(int)TextButtons.RestartEnabled].Height + standardLabelGap);

            Lbls.Add(CreateNewLabel(_MiddlePanel, workingPosition, 400, StyleSettings.Font_SubHeaderSize, "Restart Time (24 hour format)", CenterMode.Center, CustomColors.Label_Color));
            // Restart time is kept as the raw text typed; it goes into ScheduledRestartTime
            // without parsing.
            TextBoxButtons[(int)TextButtons.RestartTime] = new InputFieldButton(this, _ContentManager, _MiddlePanel, TextButtons.RestartTime.ToString(), new Vector2(workingPosition.X, workingPosition.Y + StyleSettings.Font_SubHeaderSize + standardLabelGap), 400, StyleSettings.InputField_Height, _FontName, string.Empty, 1, StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.Center);
            TextBoxButtons[(int)TextButtons.RestartTime].FontSize = StyleSettings.Font_SubHeaderSize;
            TextBoxButtons[(int)TextButtons.RestartTime].OnButtonReleased = OnRestartTimePressed;

            // Runs only after all six slots are filled; an empty slot would throw when it is
            // dereferenced.
            PopulateButtonsAndData();
            foreach (InputFieldButton i in TextBoxButtons)
            {
                // Focus highlight is turned off for every field, including the toggles, before
                // each is registered with this screen.
                i.FocusHighlight = false;
                i.AddComponent(this);
            }
            Visible = true;
            // Must be true before the next call, since CalculateRotatedPositions lays out panels
            // only when force is set and the menu is initialized.
            Initialized = true;
            CalculateRotatedPositions(_InPortraitMode, true);

            //stop input to deployment menu from gestures
            BlocksDraw = true;
            // Together these stop the screens underneath from drawing, updating or taking gestures
            // while this menu is open.
            BlocksInput = true;
            BlocksUpdate = true;
        }

        /// <summary>
        /// Stores the orientation every time, but moves the save button and panels only when forced
        /// after initialization; the base call always runs.
        /// </summary>
        public override void CalculateRotatedPositions(bool _PortraitMode, bool force)
        {
            this._InPortraitMode = _PortraitMode;
            //it should only calculate when it has been asked to
            if (force && _Initialized)
            {
                // Width falls back to the landscape size unless portrait is active.
                int width = this.Size_LandScape.X;
                int height = this.Size_LandScape.Y;

                if (_InPortraitMode)
                {
                    width = this.Size_Portrait.X;
                    height = this.Size_Portrait.Y;
                }
                Vector2 headerSize = GameInterface.MainMenuHeader.GetHeaderSize(_InPortraitMode);
                int headerHeight = (int)(headerSize.Y);

                // Right-aligned: x = width - margin - button width, just below the header.
                _SaveButton.Position = new Vector2((width - StyleSettings.UtilityButton_Margin - StyleSettings.UtilityButton_Size.X), headerHeight + StyleSettings.UtilityButton_Margin);

                if (!_PortraitMode)
                {
                    // Three columns around the centre. For a width of 1920, 400-wide panels and
                    // margin m: left x = 360-2m, middle x = 760, right x = 1160+2m, giving a 2m
                    // gap on each side of the middle panel.
                    _LeftPanel.Position = new Vector2((width / 2) - _LeftPanel.Width - (_RightPanel.Width / 2) - (StyleSettings.UtilityButton_Margin * 2), StyleSettings.Panel_TopPosition);
                    _MiddlePanel.Position = new Vector2((width / 2) - (_RightPanel.Width / 2), StyleSettings.Panel_TopPosition);
                    _RightPanel.Position = new Vector2((width / 2) + (StyleSettings.UtilityButton_Margin * 2) + (_RightPanel.Width / 2), StyleSettings.Panel_TopPosition);
                }
                else
                {
                    // Portrait stacks the panels centred with 20-unit gaps. With heights 500 and
                    // 350, the middle starts 520 below the left's top and the right starts 890
                    // below it.
                    _LeftPanel.Position = new Vector2((width / 2) - (_LeftPanel.Width / 2), StyleSettings.Panel_TopPosition);
                    _MiddlePanel.Position = new Vector2((width / 2) - (_MiddlePanel.Width / 2), _LeftPanel.Position.Y + _LeftPanel.Height + 20);
                    _RightPanel.Position = new Vector2((width / 2) - (_RightPanel.Width / 2), _MiddlePanel.Position.Y + _MiddlePanel.Height + 20);
                }
            }

            // Runs whether or not the panels moved, passing on the stored orientation.
            base.CalculateRotatedPositions(_InPortraitMode, force);
        }

        /// <summary>
        /// Copies the working copy into the controls by matching each field's ButtonID. The three
        /// toggle IDs are cast to ToggleOptionsFieldButton, so those slots must hold toggles.
        /// </summary>
        private void PopulateButtonsAndData()
        {
            if (TextBoxButtons != null)
            {
                foreach (InputFieldButton ifb in TextBoxButtons)
                {
                    if (ifb.ButtonID == TextButtons.StartupScript.ToString())
                    {
                        ifb.Text = _SystemConfigCopy.StartupScript;
                    }
                    else if (ifb.ButtonID == TextButtons.StartupScriptPlayTime.ToString())
                    {
                        // The integer play time is shown as its decimal text, for example 10
                        // becomes "10".
                        ifb.Text = _SystemConfigCopy.StartupScriptPlayTime.ToString();
                    }
                    else if (ifb.ButtonID == TextButtons.StartScriptEnabled.ToString())
                    {
                        ((ToggleOptionsFieldButton)ifb).SetSelectedOption(_SystemConfigCopy.StartUpScriptEnabled.ToString());
                    }
                    else if (ifb.ButtonID == TextButtons.RestartEnabled.ToString())
                    {
                        ((ToggleOptionsFieldButton)ifb).SetSelectedOption(_SystemConfigCopy.ScheduledRestartEnabled.ToString());
                    }
                    else if (ifb.ButtonID == TextButtons.RestartTime.ToString())
                    {
                        ifb.Text = _SystemConfigCopy.ScheduledRestartTime;
                    }
                    else if(ifb.ButtonID == TextButtons.ControlAudio.ToString())
                    {
                        ((ToggleOptionsFieldButton)ifb).SetSelectedOption(_SystemConfigCopy.ControlAudio.ToString());
                    }
                }
            }

            // The watchdog and safe-mode buttons are not in TextBoxButtons, so their look is
            // applied separately from the same copy.
            if (_SystemConfigCopy != null)
            {
                AdjustWatchDogButton(_SystemConfigCopy.WatchdogEnabled);
                AdjustAutomaticSafeModeButton(_SystemConfigCopy.AutomaticSafeModeEnabled);
            }
        }


        //Use this instead of CreateNewLabel(), it will take care of the change sizes for you....please
        protected override ContentItem.TextComponent CreateNewLabel(Vector2 position, int width, int height, string text, CenterMode alignment, Color fontcolor, bool visible = true, bool wordWrap = false, bool bold = false)
        {
            // Text is never bold through this override: false is passed to the base whatever bold
            // holds.
            ContentItem.TextComponent tc = base.CreateNewLabel(position, width, height, text, alignment, fontcolor, visible, wordWrap, false);
            // For a height of 40 the font size becomes 32.
            tc.FontSize = ((float)height * 0.8f); //the 0.8 fixes the padding change from base.CreateNewLabel()

            return tc;
        }
        #endregion Constructor

        /// <summary>
        /// Every way of putting the menu back on screen, whether Add or either AddComponent,
        /// reloads first, so unsaved edits from an earlier visit are dropped.
        /// </summary>
        public override void Add()
        {
            ReloadSystemConfigAndButtons();
            base.Add();
        }

        public override bool AddComponent()
        {
            ReloadSystemConfigAndButtons();
            return base.AddComponent();
        }

        public override bool AddComponent(GameScreen parent)
        {
            ReloadSystemConfigAndButtons();
            return base.AddComponent(parent);
        }

        /// <summary>
        /// Base Reset runs first, then a new working copy is taken and the controls are refilled
        /// from it.
        /// </summary>
        private void ReloadSystemConfigAndButtons()
        {
            this.Reset();
            _SystemConfigCopy = SystemCfgHandler.GetNewWorkingCopy() as CommonShared.SystemConfig;
            PopulateButtonsAndData();
        }

        public override void OnBackButtonClicked()
        {
            // A change is reported by comparing the working copy's hash; if changed, the menu
            // stays open until the save/discard dialog is answered.
            if (SystemCfgHandler.CheckForChange(_SystemConfigCopy.GetSystemConfigHash()))
            {
                ShowExitWarning();
            }
            else
            {
                //close this window
                Exited = true;
                // Exit flags are set before RemoveMenu, matching the close sequence in
                // ExitCallback.
                _SelectionMade = false;
                GameInterface.NavigationManager.RemoveMenu(this, false);
            }
        }

        /// <summary>
        /// LastPressedButton is set before the keyboard opens so KeyBoardCallBack can route the
        /// text back to this field; input is blocked only if ShowKeyBoard reports it opened.
        /// </summary>
        private void OnStartUpScriptFilePressed(Keys X)
        {
            InputFieldButton currentBtn = null;
            foreach (InputFieldButton i in TextBoxButtons)
            {
                if (i.ButtonID == TextButtons.StartupScript.ToString())
                {
                    currentBtn = i;
                    break;
                }
            }
            LastPressedButton = TextButtons.StartupScript;
            // The current field text seeds the keyboard, and the field is passed twice as the two
            // control arguments ShowKeyBoard takes.
            if (keyboard.ShowKeyBoard(new CallBack(KeyBoardCallBack), currentBtn, currentBtn, "Startup Script", "Enter the new startup script location (.xml)", currentBtn.Text, string.Empty, KeyboardTypes.File))
            {
                BlocksInput = true;
            }
        }

        private void OnStartUpTimePressed(Keys A)
        {
            InputFieldButton currentBtn = null;
            foreach (InputFieldButton i in TextBoxButtons)
            {
                if (i.ButtonID == TextButtons.StartupScriptPlayTime.ToString())
                {
                    currentBtn = i;
                    break;
                }
            }
            LastPressedButton = TextButtons.StartupScriptPlayTime;
            // The number-only keyboard is used for play time; the result is parsed in
            // KeyBoardCallBack.
            if (keyboard.ShowKeyBoard(new CallBack(KeyBoardCallBack), currentBtn, currentBtn, "Startup Script Play Time", "How long do you want the start up script to play before loading the deployments? (positive whole number)", currentBtn.Text, string.Empty, KeyboardTypes.NumberOnly))
            {
                BlocksInput = true;
            }
        }

        /// <summary>
        /// Toggles need no keyboard: the option flips and the parsed result is written straight
        /// into the working copy.
        /// </summary>
        private void OnRestartEnabledPressed(Keys A)
        {
            ToggleOptionsFieldButton currentBtn = null;
            foreach (InputFieldButton i in TextBoxButtons)
            {
                if (i.ButtonID == TextButtons.RestartEnabled.ToString())
                {
                    currentBtn = i as ToggleOptionsFieldButton;
                    break;
                }
            }
            if (currentBtn != null)
            {
                LastPressedButton = TextButtons.RestartEnabled;
                currentBtn.ToggleSelectedOption();

               // bool.TryParse writes false into the copy if the option text is not a boolean;
               // with the True/False options it mirrors the toggle.
               bool.TryParse(currentBtn.GetSelectedOption(), out _SystemConfigCopy.ScheduledRestartEnabled);
            }
        }

        /// <summary>
        /// Reads the field text up front and opens the time keyboard seeded with it; the typed
        /// value is stored in KeyBoardCallBack.
        /// </summary>
        private void OnRestartTimePressed(Keys X)
        {
            string CurrentValue = "";
            InputFieldButton currentBtn = null;
            foreach (InputFieldButton i in TextBoxButtons)
            {
                if (i.ButtonID == TextButtons.RestartTime.ToString())
                {
                    CurrentValue = i.Text;
                    currentBtn = i;
                    break;
                }
            }
            LastPressedButton = TextButtons.RestartTime;
            if (keyboard.ShowKeyBoard(new CallBack(KeyBoardCallBack), currentBtn, currentBtn, "Restart Time", "Enter a time for the automatic restart (ie. 3:00 or 15:00)", CurrentValue, string.Empty, KeyboardTypes.Time))
            {
                BlocksInput = true;
            }
        }

        /// <summary>
        /// Same pattern as OnRestartEnabledPressed, applied to StartUpScriptEnabled.
        /// </summary>
        private void OnEnabledPressed(Keys A)
        {
            ToggleOptionsFieldButton currentBtn = null;
            foreach (InputFieldButton i in TextBoxButtons)
            {
                if (i.ButtonID == TextButtons.StartScriptEnabled.ToString())
                {
                    currentBtn = i as ToggleOptionsFieldButton;
                    break;
                }
            }
            if (currentBtn != null)
            {
                LastPressedButton = TextButtons.StartScriptEnabled;
                currentBtn.ToggleSelectedOption();

                // The out argument writes the parsed option directly into the copy's
                // StartUpScriptEnabled field.
                bool.TryParse(currentBtn.GetSelectedOption(), out _SystemConfigCopy.StartUpScriptEnabled);
            }
        }

        /// <summary>
        /// Same toggle pattern, writing the parsed option into the copy's ControlAudio field.
        /// </summary>
        private void OnControlAudioPressed(Keys A)
        {
            ToggleOptionsFieldButton currentBtn = null;
            foreach (InputFieldButton i in TextBoxButtons)
            {
                if (i.ButtonID == TextButtons.ControlAudio.ToString())
                {
                    currentBtn = i as ToggleOptionsFieldButton;
                    break;
                }
            }
            if (currentBtn != null)
            {
                LastPressedButton = TextButtons.StartScriptEnabled;
                currentBtn.ToggleSelectedOption();

                bool.TryParse(currentBtn.GetSelectedOption(), out _SystemConfigCopy.ControlAudio);
            }
        }

        /// <summary>
        /// Order matters: copy fields into main, save, take a new working copy, then apply the
        /// watchdog from main. The new copy makes later change checks compare against what was just
        /// saved.
        /// </summary>
        private void OnSavePressed(Keys X)
        {
            //THIS IS NEW for 3.0.09. on save pressed, only move the changed elements over to the main,
            // not the entire database.
            TransferRelevantSystemConfigInfo(_SystemConfigCopy, SystemCfgHandler.SystemConfigMain);
            // Saving acts on SystemConfigMain, so the transfer above must run first or the edits
            // would not be included.
            SystemCfgHandler.SaveAndNotifyChanges();
            // Because this copy is taken after the save, an immediate back press finds no change
            // and closes without warning.
            _SystemConfigCopy = SystemCfgHandler.GetNewWorkingCopy() as CommonShared.SystemConfig;
            //watchdog applies key immediately. no need to save and restart app.
            ApplyWatchDogChanges(SystemCfgHandler.SystemConfigMain.WatchdogEnabled);
            GameInterface.MyInterface.ShowDataSavedToast();
        }

        /// <summary>
        /// The keyboard is hidden first; an empty or null result leaves the field and the copy
        /// unchanged. Only the three keyboard fields have cases, and any other LastPressedButton
        /// value does nothing.
        /// </summary>
        private void KeyBoardCallBack()
        {
            keyboard.HideKeyBoard();
            if (!string.IsNullOrEmpty(keyboard.InputString))
            {
                switch (this.LastPressedButton)
                {
                    case TextButtons.StartupScript:
                        foreach (InputFieldButton i in TextBoxButtons)
                        {
                            if (i.ButtonID == TextButtons.StartupScript.ToString())
                            {
                                string newText = keyboard.InputString;
                                // ".xml" is appended only when absent: "intro" becomes
                                // "intro.xml". Contains is case-sensitive, so "intro.XML" becomes
                                // "intro.XML.xml".
                                if (!newText.Contains(".xml"))
                                {
                                    newText = string.Format("{0}.xml", newText);
                                }
                                i.Text = newText;
                                _SystemConfigCopy.StartupScript = newText;
                                break;
                            }

                        }
                        break;

                    case TextButtons.StartupScriptPlayTime:
                        foreach (InputFieldButton i in TextBoxButtons)
                        {
                            if (i.ButtonID == TextButtons.StartupScriptPlayTime.ToString())
                            {
                                i.Text = keyboard.InputString;
                                // If the text does not parse, TryParse sets the play time to 0
                                // while the field still shows the typed text.
                                int.TryParse(keyboard.InputString, out _SystemConfigCopy.StartupScriptPlayTime);
                                break;
                            }
                        }
                        break;
                    case TextButtons.RestartTime:
                        foreach (InputFieldButton i in TextBoxButtons)
                        {
                            if (i.ButtonID == TextButtons.RestartTime.ToString())
                            {
                                // Stored as typed, then shown from the copy so the field and the
                                // copy hold the same string.
                                _SystemConfigCopy.ScheduledRestartTime = keyboard.InputString;
                                i.Text = _SystemConfigCopy.ScheduledRestartTime;
                                break;
                            }
                        }
                        break;
                }


            }
            // Cleared whether or not any text was accepted, so a later callback cannot reuse a
            // stale target.
            LastPressedButton = TextButtons.NULL;
        }

        /// <summary>
        /// Flips only the working copy; the watchdog service itself changes only when OnSavePressed
        /// runs ApplyWatchDogChanges.
        /// </summary>
        private void OnWatchdogPressed(Keys a)
        {
            if (_SystemConfigCopy != null)
            {
                _SystemConfigCopy.WatchdogEnabled = !_SystemConfigCopy.WatchdogEnabled;
               
                AdjustWatchDogButton(_SystemConfigCopy.WatchdogEnabled);
            }
        }

        /// <summary>
        /// The label names the action a press would take: enabled shows "DISABLE WATCHDOG" in blue
        /// with the visible icon; disabled shows "ENABLE WATCHDOG" in orange with the invisible
        /// icon.
        /// </summary>
        private void AdjustWatchDogButton(bool enabled = false)
        {
            if (_WatchdogButton != null)
            {
                if (enabled)
                {
                    _WatchdogButton.SetUpButton("icon-visible.xnb", "DISABLE WATCHDOG", Color.White, Color.White, 0.5f, 10,
                new Vector4(10, 10, 10, 10), IconButton.ContentAlignment.Center, CustomColors.Accent_Blue, CustomColors.Accent_Blue, true, true);
                }
                else
                {
                    _WatchdogButton.SetUpButton("icon-invisible.xnb", "ENABLE WATCHDOG", Color.White, Color.White, 0.5f, 10,
                     new Vector4(10, 10, 10, 10), IconButton.ContentAlignment.Center, CustomColors.Accent_Orange, CustomColors.Accent_Orange, true, true);
                }
            }
        }

        /// <summary>
        /// Flips only the working copy; the safe-mode counter is reset at save time if the value
        /// differs from main.
        /// </summary>
        private void OnAutoSafeModeButtonPressed(Keys a)
        {
            if (_SystemConfigCopy != null)
            {
                _SystemConfigCopy.AutomaticSafeModeEnabled = !_SystemConfigCopy.AutomaticSafeModeEnabled;

                AdjustAutomaticSafeModeButton(_SystemConfigCopy.AutomaticSafeModeEnabled);
            }
        }

        /// <summary>
        /// Same two-state styling as the watchdog button: blue "DISABLE" when on, orange "ENABLE"
        /// when off.
        /// </summary>
        private void AdjustAutomaticSafeModeButton(bool enabled = false)
        {
            if (_AutoSafeModeButton != null)
            {
                if (enabled)
                {
                    _AutoSafeModeButton.SetUpButton("icon-visible.xnb", "DISABLE AUTO-SAFE MODE", Color.White, Color.White, 0.5f, 10,
                new Vector4(10, 10, 10, 10), IconButton.ContentAlignment.Center, CustomColors.Accent_Blue, CustomColors.Accent_Blue, true, true);
                }
                else
                {
                    _AutoSafeModeButton.SetUpButton("icon-invisible.xnb", "ENABLE AUTO-SAFE MODE", Color.White, Color.White, 0.5f, 10,
                     new Vector4(10, 10, 10, 10), IconButton.ContentAlignment.Center, CustomColors.Accent_Orange, CustomColors.Accent_Orange, true, true);
                }
            }
        }

        /// <summary>
        /// Acts at once on the service, not on the working copy, so kiosk mode is neither saved nor
        /// counted by the back-button change check. The new state is the inverse of the service's
        /// current Enabled().
        /// </summary>
        private void OnCosuButtonPressed(Keys a)
        {
            ICosuService cosuService = _PluginServices?.GlobalServiceContainer?.GetService(typeof(ICosuService)) as ICosuService;
            if (cosuService != null)
            {
                cosuService.SetLockTaskMode(!cosuService.Enabled());
            }
            // Restyles from the service even when no service was found; in that case the button
            // shows the enable state.
            AdjustCosuServiceButton();
        }

        /// <summary>
        /// Queries the service on each call. When the service is missing or reports disabled, the
        /// button offers "ENABLE KIOSK MODE".
        /// </summary>
        private void AdjustCosuServiceButton()
        {
            if (_CosuServiceButton != null)
            {
                ICosuService cosuService = _PluginServices?.GlobalServiceContainer?.GetService(typeof(ICosuService)) as ICosuService;
                if (cosuService != null && cosuService.Enabled())
                {
                    _CosuServiceButton.SetUpButton("icon-visible.xnb", "DISABLE KIOSK MODE", Color.White, Color.White, 0.5f, 10,
                new Vector4(10, 10, 10, 10), IconButton.ContentAlignment.Center, CustomColors.Accent_Blue, CustomColors.Accent_Blue, true, true);
                }
                else
                {
                    _CosuServiceButton.SetUpButton("icon-invisible.xnb", "ENABLE KIOSK MODE", Color.White, Color.White, 0.5f, 10,
                     new Vector4(10, 10, 10, 10), IconButton.ContentAlignment.Center, CustomColors.Accent_Orange, CustomColors.Accent_Orange, true, true);
                }
            }
        }

        /// <summary>
        /// A press only opens the confirmation dialog when the app is device owner; the actual
        /// removal happens in OwnerRemovalWarningCallback after "Ok".
        /// </summary>
        private void OnDeviceOwnerButtonPressed(Keys a)
        {
            ICosuService cosuService = _PluginServices?.GlobalServiceContainer?.GetService(typeof(ICosuService)) as ICosuService;
            if (cosuService != null && cosuService.IsAppDeviceOwner())
            {
                ShowOwnerRemovalWarning();
            }
            // The callback does not restyle this button, so it is hidden later by the polling in
            // Update once IsAppDeviceOwner returns false.
            AdjustDeviceOwnerButton();
        }

        /// <summary>
        /// Visible only while the service reports the app as device owner; a missing service counts
        /// as not owner and hides the button.
        /// </summary>
        private void AdjustDeviceOwnerButton()
        {
            if (_RemoveAppDeviceOwnerButton != null)
            {
                bool isDeviceOwner = false;
                ICosuService cosuService = _PluginServices?.GlobalServiceContainer?.GetService(typeof(ICosuService)) as ICosuService;
                if (cosuService != null)
                {
                    isDeviceOwner = cosuService.IsAppDeviceOwner();
                }

                if (isDeviceOwner)
                {
                    _RemoveAppDeviceOwnerButton.SetUpButton("icon-visible.xnb", "REMOVE APP AS OWNER", Color.White, Color.White, 0.5f, 10,
                        new Vector4(10, 10, 10, 10), IconButton.ContentAlignment.Center, CustomColors.Accent_Blue, CustomColors.Accent_Blue, true, true);
                    _RemoveAppDeviceOwnerButton.Visible = true;
                }
                else
                {
                    _RemoveAppDeviceOwnerButton.Visible = false;
                }
            }
        }

        /// <summary>
        /// Called only from TransferRelevantSystemConfigInfo when the safe-mode setting changes;
        /// any exception from the preferences is swallowed, so saving continues.
        /// </summary>
        private void ResetSafeModeCounter()
        {
            //Do not want to do this everytime, but when the safe mode is toggled. Otherwise the crash will always happen even when disabled.
            //but when it's disabled already, in the settings, then no need to do this.
            try
            {
                // Uses the default shared preferences of the game's Android activity and writes
                // "0" under the key "Exit_Code".
                ISharedPreferencesEditor editor = PreferenceManager.GetDefaultSharedPreferences(Microsoft.Xna.Framework.Game.Activity).Edit();
                editor.PutString("Exit_Code", "0");
                editor.Commit();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Any dialog still held is hidden and disposed before the new one replaces it; LoadContent
        /// must run before Show.
        /// </summary>
        private void ShowExitWarning()
        {
            if (_WarningDialog != null)
            {
                _WarningDialog.Visible = false;
                _WarningDialog.Dispose();
                _WarningDialog = null;
            }
            _WarningDialog = PopupWindowHelper.CreateSaveDiscardWindow(this);
            _WarningDialog.Callback += ExitCallback;
            _WarningDialog.LoadContent();
            _WarningDialog.Show();
        }

        /// <summary>
        /// Button text is compared case-insensitively. "Save" saves and closes, "Discard" closes
        /// and leaves the working copy to be replaced on the next add, and anything else only logs
        /// while the menu stays open.
        /// </summary>
        private void ExitCallback(string btnText, int returnCode)
        {
            _Log.DebugFormat("ExitCallback, Return Code: {0}, button Text {1}", returnCode, btnText);
            if (string.Compare(btnText, "Save", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // take changes from workingcopy and save those to prefs.. then refresh screen
                _Log.Debug("Save Deployment Changes");
                // OnSavePressed runs before closing so the edits reach SystemConfigMain and the
                // watchdog is applied.
                OnSavePressed(Keys.Enter);

                //close this window
                Exited = true;
                _SelectionMade = false;
                GameInterface.NavigationManager.RemoveMenu(this, false);
            }
            else if (string.Compare(btnText, "Discard", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // throw away changes and refresh
                _Log.Debug("Discard selected");

                //close this window
                Exited = true;
                _SelectionMade = false;
                GameInterface.NavigationManager.RemoveMenu(this, false);
            }
            else
            {
                _Log.DebugFormat("Unknown return code: {0}", returnCode);
            }
        }

        /// <summary>
        /// Uses the same single-dialog slot as the exit warning, so opening it disposes any exit
        /// dialog still held.
        /// </summary>
        private void ShowOwnerRemovalWarning()
        {
            if (_WarningDialog != null)
            {
                _WarningDialog.Visible = false;
                _WarningDialog.Dispose();
                _WarningDialog = null;
            }
            _WarningDialog = PopupWindowHelper.CreateOkCancelWindow(this, "WARNING: Once the app has been removed as device owner, it cannot be added back from within this app. This cannot be undone. External access from another NFC device or IT/Support access will be required. Removing ownership will prevent features such as Kiosk mode from working. Do you wish to continue removing ownership?");
            _WarningDialog.Callback += OwnerRemovalWarningCallback;
            _WarningDialog.LoadContent();
            _WarningDialog.Show();
        }

        /// <summary>
        /// Only "Ok" calls RemoveAppDeviceOwner, and only when the container and service exist;
        /// "Cancel" and unknown text just log.
        /// </summary>
        private void OwnerRemovalWarningCallback(string btnText, int returnCode)
        {
            _Log.DebugFormat("OwnerRemovalWarning, Return Code: {0}, button Text {1}", returnCode, btnText);
            if (string.Compare(btnText, "Ok", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                _Log.Debug("Ok to removing app as owner was pressed.");
                if (_PluginServices?.GlobalServiceContainer != null)
                {
                    (_PluginServices.GlobalServiceContainer.GetService(typeof(ICosuService)) as ICosuService)?.RemoveAppDeviceOwner();
                }
            }
            else if (string.Compare(btnText, "Cancel", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                _Log.Debug("Removing app as owner was canceled");
            }
            else
            {
                _Log.DebugFormat("Unknown return code: {0}", returnCode);
            }
        }

        /// <summary>
        /// Returns silently if either side is null. Only the fields this menu edits are copied, so
        /// other settings in the target keep their values.
        /// </summary>
        private void TransferRelevantSystemConfigInfo(CommonShared.SystemConfig fromSys, CommonShared.SystemConfig toSys)
        {
            if (fromSys == null || toSys == null)
                return;

            //transfer everything except alarmData, start screen, saverset, resolution, and override resolution
            toSys.StartupScript = fromSys.StartupScript;
            toSys.StartupScriptPlayTime = fromSys.StartupScriptPlayTime;
            toSys.StartUpScriptEnabled = fromSys.StartUpScriptEnabled;
            toSys.WatchdogEnabled = fromSys.WatchdogEnabled;
            toSys.ScheduledRestartEnabled = fromSys.ScheduledRestartEnabled;
            toSys.ScheduledRestartTime = fromSys.ScheduledRestartTime;
            toSys.ControlAudio = fromSys.ControlAudio;

            // The comparison must come before the assignment below; once toSys is overwritten the
            // two values always match and the counter would never be reset.
            if (toSys.AutomaticSafeModeEnabled != fromSys.AutomaticSafeModeEnabled)
            {
                ResetSafeModeCounter();
            }
            toSys.AutomaticSafeModeEnabled = fromSys.AutomaticSafeModeEnabled;
        }

        /// <summary>
        /// Looks the watchdog service up on each call; with no container or no service nothing is
        /// applied.
        /// </summary>
        private void ApplyWatchDogChanges(bool enabled)
        {

            if (_PluginServices != null && _PluginServices.GlobalServiceContainer != null)
            {
                //Now get watchdog service from the mainapp screen
                IMCPWatchdog watchdog = _PluginServices.GlobalServiceContainer.GetService(typeof(IMCPWatchdog)) as IMCPWatchdog;
                if (watchdog != null)
                {
                    if (enabled)
                        watchdog.EnableWatchdog();
                    else
                        watchdog.DisableWatchdog();
                }
            }
        }

        /// <summary>
        /// Polling keeps the kiosk and owner buttons in step with changes made outside this menu,
        /// such as an accepted owner removal.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Short-circuit evaluation means the timer counts down only while COSU is supported.
            if (_CosuSupported && --_CheckStatusTimer < 0)
            {
                AdjustDeviceOwnerButton();
                AdjustCosuServiceButton();
                _CheckStatusTimer = CHECK_STATUS_INTERVAL;
            }

            // Base update runs every frame whether or not the status refresh ran.
            base.Update(gameTime);
        }
    }
}
