/*
 * Builds and runs a settings screen for sign monitoring. A left panel shows the active server, the
 * client port, the hardware ID and the live monitor state, a right panel lists connection presets,
 * and a center panel edits one preset. All edits go to a private working copy of the
 * configuration, _LocalConfiguration. Each time the menu is added, that copy is reloaded from disk
 * and from the shared GameInterface configuration. It is copied back into the shared configuration
 * and saved only when Save is pressed. Preset rows are matched to presets by their "name -
 * address" text, and the active preset is tracked by server address; leaving with pending changes
 * raises a Save/Discard dialog, and saving a server or monitoring change raises a Restart/Cancel
 * dialog.
 */
using CommonShared;
using RENRORIX;
using RENRORIX.Component;
using RENRORIX.ContentItem;
using RENRORIX.Contracts;
using System;
using System.Collections.Generic;
using System.Net;
using Common.Engine;
using Common.MenuCreation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SignMonitor.Menus;

namespace SignMonitor.Menus
{
    /// <summary>
    /// Every widget is created once in the constructor and is afterwards only shown, hidden or
    /// refilled. The preset rows are the exception: they are rebuilt from the working configuration
    /// each time the list is set up.
    /// </summary>
    public class StatusMonitoringMenu : MenuBase
    {
        /// <summary>
        /// Each value is an index into ActiveLbls, the read-only value labels of the left panel.
        /// TOTAL_LABELS is the count used to pre-size that list, so any new label needs a value
        /// below it.
        /// </summary>
        private enum ActiveLabels
        {
            Name = 0, Address = 1, Port = 2, HardwareID = 3, LastChange = 4,
            CurrentState = 5,
            TOTAL_LABELS = 6,
        }

        /// <summary>
        /// Each value indexes TextBoxButtons and is also the name given to that input field. NULL
        /// marks that no keyboard entry is pending, and TOTALTEXTBUTTONS sizes the list.
        /// </summary>
        private enum TextButtons
        {
            NULL = -1,
            ClientSourcePort = 0, EditServerName = 1, EditServerAddress = 2, EditServerPort = 3,
            TOTALTEXTBUTTONS = 4,
        }

        /// <summary>
        /// None is only the starting value. Because it differs from both real views, the
        /// constructor's first SetActiveView(Main) actually runs its hide/show switch.
        /// </summary>
        private enum MenuViews
        { None = 0, Main, Edit, };

        private MenuViews _activeView = MenuViews.None;

        /// <summary>
        /// At most one dialog is kept here. ShowExitWarning and OnSavePressed both dispose the
        /// previous one before creating a new Save/Discard or Restart/Cancel window.
        /// </summary>
        private PopupWindow _WarningDialog = null;
        /// <summary>
        /// Set by edits (keyboard entries, Done, delete, monitoring toggle) and cleared on reload
        /// and on save. OnBackButtonClicked may also set it while deciding whether to warn.
        /// </summary>
        private bool _NeedToSave = false;
        /// <summary>
        /// Working copy of the sign monitor configuration that every edit touches. Only
        /// OnSavePressed writes it into GameInterface.SignMonitorConfiguration.
        /// </summary>
        private SignMonitorConfig _LocalConfiguration;
        private VirtualKeyboard keyboard = null;
        private IconButton _SaveButton;
        /// <summary>
        /// Pre-filled in the constructor with one null per TextButtons value, so that entries can
        /// be assigned by enum index.
        /// </summary>
        private List<RENRORIX.InputFieldButton> TextBoxButtons = new List<InputFieldButton>(4);
        private List<RENRORIX.ContentItem.TextComponent> Lbls = new List<TextComponent>();
        /// <summary>
        /// Pre-filled with one null per ActiveLabels value for the same enum-indexed assignment.
        /// </summary>
        private List<RENRORIX.ContentItem.TextComponent> ActiveLbls = new List<TextComponent>();
        /// <summary>
        /// Components shown only in the main view. SetActiveView switches the visibility of this
        /// list and of View_Edit, each as a whole.
        /// </summary>
        private List<RENRORIX.ScreenComponent> View_Main = new List<RENRORIX.ScreenComponent>();
        private List<RENRORIX.ScreenComponent> View_Edit = new List<RENRORIX.ScreenComponent>();
        /// <summary>
        /// Separates name and address in each preset row's text. GetPresetButtonTextString uses it
        /// both to build rows and to match them back, so any change applies to both sides at once.
        /// </summary>
        private string nameToAddressDeliminator = " - ";                // deliminator for button text.

        /// <summary>
        /// Evaluated once in the constructor from the shared configuration and never recomputed.
        /// Most methods that read presets return early when it is false, and the preset list then
        /// stays empty.
        /// </summary>
        protected bool IsSignMonitorConfigurationFullyLoaded = false;
        /// <summary>
        /// The preset currently selected in the list. Its ServerAddress is the key compared against
        /// the configuration and the rows, and it may be null until FindActivePreset or a selection
        /// sets it.
        /// </summary>
        protected MonitorConnectionPreset _ActivePreset = null;

        /// <summary>
        /// Placed beneath all panels and added to neither view list, so it stays visible in both
        /// the main and the edit view. Most handlers clear it on entry.
        /// </summary>
        protected RENRORIX.ContentItem.TextComponent _ErrorMessage;

        /// <summary>
        /// Subscription handle for the state-change notification, created on the first reload only.
        /// Update polls its wait handle every frame.
        /// </summary>
        private IMCPSystemEvent _StateChangedEvent;
        /// <summary>
        /// Data store item fetched once. Its Payload, read as a string, is shown as the current
        /// monitor state.
        /// </summary>
        private IDSItem _CurrentState;

        private PanelScaler _LeftPanel, _RightPanel, _CenterPanel;
        private ScrollingDropDown _PresetList;

        private Color _highlightPresetColor = CustomColors.Light_Blue_Highlight;
        private Color _regularPresetColor = Color.White;
        /// <summary>
        /// Preset count captured after each reload. OnBackButtonClicked treats any difference from
        /// the current count as an unsaved change.
        /// </summary>
        private int _InitialPresetCount = 0;
        /// <summary>
        /// KeyBoardCallBack takes no arguments, so it routes the entered text by this value. It is
        /// set by each field's press handler and reset to NULL after every callback.
        /// </summary>
        private TextButtons LastPressedButton = TextButtons.NULL;
        /// <summary>
        /// Taken from the list after SetUpScrollingList, so every preset row created later matches
        /// the list's item size.
        /// </summary>
        private Vector2 _PresetSize = Vector2.Zero;
        /// <summary>
        /// Stays zero until CalculateRotatedPositions reads the header size. The save button's
        /// initial Y in the constructor therefore ignores the header until that method repositions
        /// it.
        /// </summary>
        private Vector2 _headerSize = Vector2.Zero;

        private IconButton _ToggleMonitoringButton;
        /// <summary>
        /// Set by the monitoring toggle, or by OnSavePressed when the server changes. OnSavePressed
        /// consumes it to show the restart dialog and then clears it.
        /// </summary>
        private bool _RequiresRestart = false;


        /// <summary>
        /// Builds every widget in a fixed order: the save button, three panels, the error label,
        /// the right-panel preset list, the left-panel status labels and client port field, then
        /// the center-panel edit fields with Done and Cancel. Each row's Y is chained from the
        /// bottom of the previous widget plus labelGap, so inserting a widget shifts everything
        /// placed after it. The constructor ends by laying out for the current orientation and
        /// switching to the main view.
        /// </summary>
        public StatusMonitoringMenu(IPluginServices pluginServices, IGameScreen parent, IMCPContentMgr contentMgr, PanelScaler panel, int width, int height) : base(pluginServices, parent, contentMgr, panel, "Sign Monitoring Menu", width, height, true)
        {
            PageHeader = "Sign Monitoring";
            PageHeaderColor = CustomColors.Header_Color;
            Depth = 0.75f;
            MenuBackgroundColor = CustomColors.Background_Light;

            _CustomExitLogic = true;

            // Checks only that the shared configuration and its preset list exist.
            IsSignMonitorConfigurationFullyLoaded = GameInterface.SignMonitorConfiguration.Configuration != null && GameInterface.SignMonitorConfiguration.Configuration.ConnectionPresets != null;
            
            _Panel = new PanelScaler(parent, _ContentManager, Scaler as PanelScaler, "Start Up Script Menu", 1920, 1080);
            // One keyboard instance serves all four input fields. LastPressedButton tracks which
            // field it is serving.
            keyboard = new VirtualKeyboard(_Engine.MainAppScreen, _ContentManager, _Engine.MainAppScreen);

           
            int left = 0, right = 0;
            Texture2D icon_border;
            IconButton iconButton;
            // labelSpacing.X is the left margin used in the left panel, and labelSpacing.Y is the
            // first field row in the center panel. The same 94 is the preset list's offset below
            // the right panel's titles.
            Vector2 labelSpacing = new Vector2(0, 94);
            TextComponent title;


            // create input field buttons and active label fields
            for (int i = 0; i < (int)TextButtons.TOTALTEXTBUTTONS; ++i) { TextBoxButtons.Add(null); }
            // These placeholders must exist before the enum-indexed assignments below, because
            // setting a List index that does not exist yet throws.
            for (int i = 0; i < (int)ActiveLabels.TOTAL_LABELS; ++i) { ActiveLbls.Add(null); }

            // create save button
            _SaveButton = new IconButton("SAVE", this, _ContentManager, Panel, new Vector2(Width - StyleSettings.UtilityButton_Margin - StyleSettings.UtilityButton_Size.X, StyleSettings.UtilityButton_Margin + _headerSize.Y), StyleSettings.UtilityButton_Size.X, StyleSettings.UtilityButton_Size.Y, ButtonBase.OSButtonState.NORMAL, ButtonBase.ButtonType.CLICKONCE, GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture);
            _SaveButton.SetUpButton("icon-save.xnb", "SAVE", StyleSettings.UtilityButton_ContentColor,
              StyleSettings.UtilityButton_ContentColor, StyleSettings.UtilityButton_TextHeightScale, StyleSettings.UtilityButton_IconGap, StyleSettings.UtilityButton_Padding, IconButton.ContentAlignment.CENTER, Color.White,
              StyleSettings.UtilityButton_DownColor, true, true);
            _SaveButton.OnButtonReleased = OnSavePressed;
            _SaveButton.AddComponent(this);
            View_Main.Add(_SaveButton);

            // left and right panels
            _LeftPanel = new PanelScaler(this, _ContentManager, Panel, "Status Monitor Menu - Left Panel", 400, 800);
            _RightPanel = new PanelScaler(this, _ContentManager, Panel, "Status Monitor Menu - Right Panel", 800, 680);
            _RightPanel.Depth = 0;
            _CenterPanel = new PanelScaler(this, _ContentManager, Panel, "Status Monitor Menu - Center Panel", 400, 680);


            // 1. error message text label that will appear beneath the preview window when an error occurs. We don't have enough room for the error text so we must have this below the panel.
            _ErrorMessage = this.CreateNewLabel(new Vector2(0, 1080 - 50), 1920, 50,
                "", CenterMode.HORIZONTAL, CustomColors.Error, true, true, false);
            Lbls.Add(_ErrorMessage);
            // When the shared configuration or its presets were missing, this warning is set once
            // and stays until a handler clears the label.
            if (!IsSignMonitorConfigurationFullyLoaded)
            {   // didn't get settings properly. set error message
                _ErrorMessage.Text = "Did not load sign monitor configuration properly. See log for details. Changes might not save.";
            }

            // 2. Setup Right Panel
            title = this.CreateNewLabel(_RightPanel, Vector2.Zero, 700, StyleSettings.Font_HeaderSize, "Connection Presets",
                CenterMode.VERTICAL, CustomColors.Header_Color, true, false, true);
            Lbls.Add(title);
            // Each label is appended to Lbls and then placed into a view by taking the last entry.
            // A label must therefore be added to Lbls immediately before it is placed.
            View_Main.Add(Lbls[Lbls.Count - 1]);

            Lbls.Add(this.CreateNewLabel(_RightPanel, new Vector2(0, StyleSettings.Font_HeaderSize), 700, StyleSettings.Font_SubHeaderSize,
                "Select/Create a preset for monitoring", CenterMode.VERTICAL, CustomColors.Sub_Header_Color, true, false, false));
            View_Main.Add(Lbls[Lbls.Count - 1]);

            Texture2D new_preset_tex = RoundedRectangle.CreateBorderedRectangle(_Engine.GraphicsDevice, 110, 46, 2, 1, CustomColors.DarkenColor(CustomColors.Info), CustomColors.Info);

            IconButton createNewPreset_button = new IconButton("New Preset", this, _ContentManager, _RightPanel, new Vector2(690, 0), 110, 46, ButtonBase.OSButtonState.NORMAL, ButtonBase.ButtonType.CLICKONCE,
                new_preset_tex, new_preset_tex, new_preset_tex, new_preset_tex);
            createNewPreset_button.SetUpButton("icon-plus.xnb", "NEW", Color.White, Color.White, 0.5f, 10, new Vector4(10), IconButton.ContentAlignment.CENTER, Color.White,
                CustomColors.DarkenColor(Color.White, 1), true, true);
            createNewPreset_button.OnButtonReleased = OnCreateNewPressed;
            createNewPreset_button.AddComponent(this);
            View_Main.Add(createNewPreset_button);

            // ** Scrolling DropDown list***
            _PresetList = new ScrollingDropDown(this, _ContentManager, _RightPanel, new Vector2(0, 94),
                800, 574, "Preset List Drop Down", Depth);
            _PresetList.SetUpScrollingList(50, CustomColors.Background_Light_Accent, CustomColors.Background_Light_Accent, CustomColors.DarkenColor(CustomColors.Background_Light_Accent, 1f), 
                2, 2, false, false, true, false);
            // Rows created later in CreatePresetInList are sized from this value.
            _PresetSize = new Vector2(_PresetList.ItemSize.X, _PresetList.ItemSize.Y);
            View_Main.Add(_PresetList);

            //3. Left Panel
            int labelGap = StyleSettings.Label_InputGap;
            // left stays 0 for the whole left panel. right is used as the running vertical offset,
            // not as a horizontal position.
            left = (int)labelSpacing.X;
            right = 0;
            // Active Settings title
            Lbls.Add(this.CreateNewLabel(_LeftPanel, new Vector2(left, right), 400, StyleSettings.Font_HeaderSize, "Active Sign Monitor Settings", CenterMode.BOTH,
                CustomColors.Header_Color, true, false, true));
            View_Main.Add(Lbls[Lbls.Count - 1]);
            // The next row starts below the previous widget's bottom plus the gap. For example, a
            // title at Y 0 with height 40 and a gap of 10 puts the next caption at Y 50.
            right = (int)Lbls[Lbls.Count - 1].Position.Y + Lbls[Lbls.Count - 1].Height + labelGap;

            // Active Settings labels and active label fields
            Lbls.Add(this.CreateNewLabel(_LeftPanel, new Vector2(left, right), 400, StyleSettings.Font_SubHeaderSize, "Name", CenterMode.BOTH, 
                CustomColors.Label_Color, true, false, true));
            // Each value label sits one sub-header height plus the gap below its caption. The next
            // caption is then placed below this value label, not below the caption.
            ActiveLbls[(int)ActiveLabels.Name] = this.CreateNewLabel(_LeftPanel, new Vector2(left, right + StyleSettings.Font_SubHeaderSize + labelGap), 400, StyleSettings.Font_SubHeaderSize, "", CenterMode.BOTH, 
                CustomColors.Label_Color, true, false, true);
            View_Main.Add(Lbls[Lbls.Count - 1]);
            View_Main.Add(ActiveLbls[(int)ActiveLabels.Name]);


            right = (int)ActiveLbls[(int)ActiveLabels.Name].Position.Y + ActiveLbls[(int)ActiveLabels.Name].Height + labelGap;
            Lbls.Add(this.CreateNewLabel(_LeftPanel, new Vector2(left, right), 400, StyleSettings.Font_SubHeaderSize, "Server Address", CenterMode.BOTH, 
                CustomColors.Label_Color, true, false, true));
            ActiveLbls[(int)ActiveLabels.Address] = this.CreateNewLabel(_LeftPanel, new Vector2(left, right + StyleSettings.Font_SubHeaderSize + labelGap), 400, StyleSettings.Font_SubHeaderSize, "", CenterMode.BOTH, 
                CustomColors.Label_Color, true, false, true);
            View_Main.Add(Lbls[Lbls.Count - 1]);
            View_Main.Add(ActiveLbls[(int)ActiveLabels.Address]);


            right = (int)ActiveLbls[(int)ActiveLabels.Address].Position.Y + ActiveLbls[(int)ActiveLabels.Address].Height + labelGap;
            Lbls.Add(this.CreateNewLabel(_LeftPanel, new Vector2(left, right), 400, StyleSettings.Font_SubHeaderSize, "Server Port", CenterMode.BOTH, 
                CustomColors.Label_Color, true, false, true));
            ActiveLbls[(int)ActiveLabels.Port] = this.CreateNewLabel(_LeftPanel, new Vector2(left, right + StyleSettings.Font_SubHeaderSize + labelGap), 400, StyleSettings.Font_SubHeaderSize, "", CenterMode.BOTH, 
                CustomColors.Label_Color, true, false, true);
            View_Main.Add(Lbls[Lbls.Count - 1]);
            View_Main.Add(ActiveLbls[(int)ActiveLabels.Port]);


            right = (int)ActiveLbls[(int)ActiveLabels.Port].Position.Y + ActiveLbls[(int)ActiveLabels.Port].Height + labelGap;
            right += 50;        // a bit of spacing to separate these from the active settings

            // Other Settings title
            Lbls.Add(this.CreateNewLabel(_LeftPanel, new Vector2(left, right), 400, StyleSettings.Font_HeaderSize, "Other Settings/Info", CenterMode.BOTH, 
                CustomColors.Header_Color, true, false, true));
            View_Main.Add(Lbls[Lbls.Count - 1]);
            right = (int)Lbls[Lbls.Count - 1].Position.Y + Lbls[Lbls.Count - 1].Height + labelGap;

            // Other Settings settings labels and input fields
            Lbls.Add(this.CreateNewLabel(_LeftPanel, new Vector2(left, right), 400, StyleSettings.Font_SubHeaderSize, "Client Port", CenterMode.BOTH, 
                CustomColors.Label_Color, true, false, true));
            // This is the only editable field in the left panel. SetVisibleData fills its text,
            // and KeyBoardCallBack writes the validated result straight into the working
            // configuration.
            TextBoxButtons[(int)TextButtons.ClientSourcePort] = new InputFieldButton(this, _ContentManager, _LeftPanel, TextButtons.ClientSourcePort.ToString(), new Vector2(left, right + StyleSettings.Font_SubHeaderSize + labelGap),
                        400, StyleSettings.InputField_Height, base._FontName, string.Empty, 1, StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font);
            TextBoxButtons[(int)TextButtons.ClientSourcePort].FontSize = StyleSettings.Font_SubHeaderSize;
            TextBoxButtons[(int)TextButtons.ClientSourcePort].OnButtonReleased = OnClientPortPressed;
            View_Main.Add(Lbls[Lbls.Count - 1]);
            View_Main.Add(TextBoxButtons[(int)TextButtons.ClientSourcePort]);

            right = (int)TextBoxButtons[(int)TextButtons.ClientSourcePort].Position.Y + TextBoxButtons[(int)TextButtons.ClientSourcePort].Height + labelGap;

            // store the label that will contain the hardware ID is the active label list since it cannot change during runtime.
            Lbls.Add(this.CreateNewLabel(_LeftPanel, new Vector2(left, right), 400, StyleSettings.Font_SubHeaderSize, "Connection Hardware ID", CenterMode.BOTH, 
                CustomColors.Label_Color, true, false, true));
            ActiveLbls[(int)ActiveLabels.HardwareID] = this.CreateNewLabel(_LeftPanel, new Vector2(left, right + StyleSettings.Font_SubHeaderSize + labelGap), 400, StyleSettings.Font_SubHeaderSize, "", CenterMode.BOTH, 
                CustomColors.Label_Color, true, false, true);
            View_Main.Add(Lbls[Lbls.Count - 1]);
            View_Main.Add(ActiveLbls[(int)ActiveLabels.HardwareID]);

            right = (int)ActiveLbls[(int)ActiveLabels.HardwareID].Position.Y + ActiveLbls[(int)ActiveLabels.HardwareID].Height + labelGap;
            // Must follow the creation of the hardware ID label, because this call writes into it.
            UpdateUniqueHardWareID(true);       // read and update the hardware value.
            // store these labels in the active label list since they change at runtime.
            Lbls.Add(this.CreateNewLabel(_LeftPanel, new Vector2(left, right), 400, StyleSettings.Font_SubHeaderSize, "Current Sign Monitor State", CenterMode.BOTH, 
                CustomColors.Label_Color, true, false, true));
            // The state and last-change labels stay empty until ReloadSystemConfigAndButtons or
            // Update fills them from the data store item.
            ActiveLbls[(int)ActiveLabels.CurrentState] = this.CreateNewLabel(_LeftPanel, new Vector2(left, right + StyleSettings.Font_SubHeaderSize + labelGap), 400, StyleSettings.Font_SubHeaderSize, "", CenterMode.BOTH, 
                CustomColors.Label_Color, true, false, true);
            View_Main.Add(Lbls[Lbls.Count - 1]);
            View_Main.Add(ActiveLbls[(int)ActiveLabels.CurrentState]);

            right = (int)ActiveLbls[(int)ActiveLabels.CurrentState].Position.Y + ActiveLbls[(int)ActiveLabels.CurrentState].Height + labelGap;
            Lbls.Add(this.CreateNewLabel(_LeftPanel, new Vector2(left, right), 400, StyleSettings.Font_SubHeaderSize, "Last State Change", CenterMode.BOTH, 
                CustomColors.Label_Color, true, false, true));
            ActiveLbls[(int)ActiveLabels.LastChange] = this.CreateNewLabel(_LeftPanel, new Vector2(left, right + StyleSettings.Font_SubHeaderSize + labelGap), 400, StyleSettings.Font_SubHeaderSize, "", CenterMode.BOTH, 
                CustomColors.Label_Color, true, false, true);
            View_Main.Add(Lbls[Lbls.Count - 1]);
            View_Main.Add(ActiveLbls[(int)ActiveLabels.LastChange]);

            right = (int)ActiveLbls[(int)ActiveLabels.LastChange].Position.Y + ActiveLbls[(int)ActiveLabels.LastChange].Height + labelGap;

            // toggle monitoring enabled button.
            icon_border = RoundedRectangle.CreateBorderedRectangle(_Engine.GraphicsDevice, 300, 46, 2, 1,
                CustomColors.DarkenColor(Color.White), Color.White);
            // AdjustSignMonitorEnabledButton replaces this caption and these colours on every
            // reload and toggle, so the setup below is only the initial look.
            _ToggleMonitoringButton = new IconButton("SM_ENABLEDBUTTON", this, _ContentManager, _LeftPanel, new Vector2(left, right), icon_border.Width, icon_border.Height, ButtonBase.OSButtonState.NORMAL, ButtonBase.ButtonType.CLICKONCE, icon_border, icon_border, icon_border, icon_border);
            _ToggleMonitoringButton.SetUpButton("icon-visible.xnb", "TOGGLE SIGN MONITOR ENABLED", Color.White, Color.White, 0.5f, 10, new Vector4(10), IconButton.ContentAlignment.CENTER, Color.White,
                CustomColors.DarkenColor(Color.White, 1), true, true);
            _ToggleMonitoringButton.OnButtonReleased = OnToggleSymbolPressed;
            _ToggleMonitoringButton.AddComponent(this);
            View_Main.Add(_ToggleMonitoringButton);


            //4. Center Panel - This is where we create new/edit existing preset information
            left = 0; right = (int)labelSpacing.Y;
            Lbls.Add(this.CreateNewLabel(_CenterPanel, Vector2.Zero, 400, StyleSettings.Font_HeaderSize, "Create/Edit Existing Preset", CenterMode.VERTICAL,
                CustomColors.Header_Color, true, false, true));
            View_Edit.Add(Lbls[Lbls.Count - 1]);

            Lbls.Add(this.CreateNewLabel(_CenterPanel, new Vector2(left, right), 400, StyleSettings.Font_SubHeaderSize, "Name",
                CenterMode.BOTH, CustomColors.Label_Color, true, false, true));

            // OnEditPressed fills the three edit fields and OnEditDonePressed reads them back.
            // Keyboard results change only the field text until Done is pressed.
            TextBoxButtons[(int)TextButtons.EditServerName] = new InputFieldButton(this, _ContentManager, _CenterPanel, TextButtons.EditServerName.ToString(), new Vector2(left, right + StyleSettings.Font_SubHeaderSize + labelGap),
                        400, StyleSettings.InputField_Height, base._FontName, string.Empty, 1, StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font);
            TextBoxButtons[(int)TextButtons.EditServerName].FontSize = StyleSettings.Font_SubHeaderSize;
            TextBoxButtons[(int)TextButtons.EditServerName].OnButtonReleased = OnEditNamePressed;
            right = (int)TextBoxButtons[(int)TextButtons.EditServerName].Position.Y + TextBoxButtons[(int)TextButtons.EditServerName].Height + labelGap;
            View_Edit.Add(TextBoxButtons[(int)TextButtons.EditServerName]);
            View_Edit.Add(Lbls[Lbls.Count - 1]);        // label

            Lbls.Add(this.CreateNewLabel(_CenterPanel, new Vector2(left, right), 400, StyleSettings.Font_SubHeaderSize, "Server Address",
                CenterMode.BOTH, CustomColors.Label_Color, true, false, true));
            TextBoxButtons[(int)TextButtons.EditServerAddress] = new InputFieldButton(this, _ContentManager, _CenterPanel, TextButtons.EditServerAddress.ToString(), new Vector2(left, right + StyleSettings.Font_SubHeaderSize + labelGap),
                        400, StyleSettings.InputField_Height, base._FontName, string.Empty, 1, StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font);
            TextBoxButtons[(int)TextButtons.EditServerAddress].FontSize = StyleSettings.Font_SubHeaderSize;
            TextBoxButtons[(int)TextButtons.EditServerAddress].OnButtonReleased = OnEditAddressPressed;
            right = (int)TextBoxButtons[(int)TextButtons.EditServerAddress].Position.Y + TextBoxButtons[(int)TextButtons.EditServerAddress].Height + labelGap;
            View_Edit.Add(TextBoxButtons[(int)TextButtons.EditServerAddress]);
            View_Edit.Add(Lbls[Lbls.Count - 1]);

            Lbls.Add(this.CreateNewLabel(_CenterPanel, new Vector2(left, right), 400, StyleSettings.Font_SubHeaderSize, "Server Port",
                CenterMode.BOTH, CustomColors.Label_Color, true, false, true));

            TextBoxButtons[(int)TextButtons.EditServerPort] = new InputFieldButton(this, _ContentManager, _CenterPanel, TextButtons.EditServerPort.ToString(), new Vector2(left, right + StyleSettings.Font_SubHeaderSize + labelGap),
                        400, StyleSettings.InputField_Height, base._FontName, string.Empty, 1, StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font);
            TextBoxButtons[(int)TextButtons.EditServerPort].FontSize = StyleSettings.Font_SubHeaderSize;
            TextBoxButtons[(int)TextButtons.EditServerPort].OnButtonReleased = OnEditPortPressed;
            right = (int)TextBoxButtons[(int)TextButtons.EditServerPort].Position.Y + TextBoxButtons[(int)TextButtons.EditServerPort].Height + labelGap;
            View_Edit.Add(TextBoxButtons[(int)TextButtons.EditServerPort]);
            View_Edit.Add(Lbls[Lbls.Count - 1]);


            icon_border = RoundedRectangle.CreateBorderedRectangle(_Engine.GraphicsDevice, 110, 46, 2, 1,
                CustomColors.DarkenColor(CustomColors.Success), CustomColors.Success);
            iconButton = new IconButton("Edit Done", this, _ContentManager, _CenterPanel, new Vector2(left, right), 110, 46, ButtonBase.OSButtonState.NORMAL, ButtonBase.ButtonType.CLICKONCE,
                icon_border, icon_border, icon_border, icon_border);
            iconButton.SetUpButton("icon-check.xnb", "DONE", Color.White, Color.White, 0.5f, 10, new Vector4(10), IconButton.ContentAlignment.CENTER, Color.White,
                CustomColors.DarkenColor(Color.White, 1), true, true);
            iconButton.OnButtonReleased = OnEditDonePressed;
            iconButton.AddComponent(this);
            View_Edit.Add(iconButton);

            // Right-aligns Cancel on the same row as Done. For example, a 400-wide panel and a
            // 110-wide button put it at X 290.
            left = _CenterPanel.Width - iconButton.Width;
            icon_border = RoundedRectangle.CreateBorderedRectangle(_Engine.GraphicsDevice, 110, 46, 2, 1,
                CustomColors.DarkenColor(CustomColors.Accent_Orange), CustomColors.Accent_Orange);
            iconButton = new IconButton("Edit Cancel", this, _ContentManager, _CenterPanel, new Vector2(left, right), 110, 46, ButtonBase.OSButtonState.NORMAL, ButtonBase.ButtonType.CLICKONCE,
                icon_border, icon_border, icon_border, icon_border);
            iconButton.SetUpButton("icon-plus.xnb", "CANCEL", Color.White, Color.White, 0.5f, 10, new Vector4(10), IconButton.ContentAlignment.CENTER, Color.White,
                CustomColors.DarkenColor(Color.White, 1), true, true);
            // Rotating the plus icon by a quarter turn of pi/2, i.e. 45 degrees, makes it a cross
            // for Cancel.
            iconButton.SetIconRotation(MathHelper.PiOver4);
            iconButton.OnButtonReleased = OnEditCancelPressed;
            iconButton.AddComponent(this);
            View_Edit.Add(iconButton);

            // The input fields are registered in one pass only after all four slots have been
            // filled; a null placeholder left here would throw.
            foreach (RENRORIX.InputFieldButton inputfieldbutton in TextBoxButtons) { inputfieldbutton.AddComponent(this); }

            Visible = true;
            Initialized = true;
            // Must run after Initialized is set, because CalculateRotatedPositions repositions
            // only when it is both forced and initialized.
            CalculateRotatedPositions(_InPortraitMode, true);

            BlocksDraw = true;
            BlocksInput = true;
            BlocksUpdate = true;

            _PresetList.AddComponent();
            // _activeView is still None here, so this call hides the edit widgets and shows the
            // main ones.
            SetActiveView(MenuViews.Main);
        }




        /// <summary>
        /// Records the orientation, and repositions panels only when force is true and the menu is
        /// initialized; otherwise it goes straight to the base class. Landscape places the left and
        /// right panels side by side, centred as a pair, while portrait stacks the right panel
        /// under the left one. The center panel is always centred horizontally; it holds the edit
        /// view, which SetActiveView never shows together with the other two.
        /// </summary>
        public override void CalculateRotatedPositions(bool _PortraitMode, bool force)
        {
            _InPortraitMode = _PortraitMode;

            if (force && _Initialized)
            {
                int width = Size_LandScape.X, height = Size_LandScape.Y;
                if (_InPortraitMode) { width = Size_Portrait.X; height = Size_Portrait.Y; }
                // The header size is refreshed first because every panel's Y below depends on it.
                _headerSize = GameInterface.MyInterface.GetHeaderSize(_InPortraitMode);

                _SaveButton.Position = new Vector2(width - StyleSettings.UtilityButton_Margin - StyleSettings.UtilityButton_Size.X, StyleSettings.UtilityButton_Margin + _headerSize.Y);
                _ErrorMessage.Position = new Vector2(0, height - 50);
                _ErrorMessage.Width = width - 64;
                // For example, a width of 1920 and a 400-wide panel give X 760. Every panel starts
                // 50 below the header.
                _CenterPanel.Position = new Vector2(width / 2 - _CenterPanel.Width / 2, _headerSize.Y + 50);

                if (!base.InPortraitMode)
                {
                    // The pair is centred on its combined width of left + spacing + right. With a
                    // width of 1920, panels of 400 and 800 and a spacing of 20, the left X is 960
                    // - 610 = 350 and the right X is 770.
                    _LeftPanel.Position = new Vector2(((width / 2) - (_LeftPanel.Width + StyleSettings.General_Spacing_Small + _RightPanel.Width) / 2), _headerSize.Y + 50);
                    _RightPanel.Position = new Vector2(_LeftPanel.Position.X + _LeftPanel.Width + StyleSettings.General_Spacing_Small, _headerSize.Y + 50);
                    _ErrorMessage.WrapText = false;
                    _ErrorMessage.FontSize = 30;
                }
                else
                {
                    _LeftPanel.Position = new Vector2(((width / 2) - _LeftPanel.Width / 2), _headerSize.Y + 50);
                    // In portrait the right panel starts below the full height of the left panel
                    // plus the spacing.
                    _RightPanel.Position = new Vector2((width / 2) - _RightPanel.Width / 2, _LeftPanel.Position.Y + _LeftPanel.Height + StyleSettings.General_Spacing_Small);
                    _ErrorMessage.WrapText = true;
                    _ErrorMessage.FontSize = 30;
                }
            }

            // The base call runs in every case, including when the repositioning above is skipped.
            base.CalculateRotatedPositions(_InPortraitMode, force);
        }


        #region UI Functions
        /// <summary>
        /// Creates one list row whose caption, and therefore its lookup key, is the given text.
        /// Tapping the row body goes to OnPresetButtonPressed. Its pencil and trash options go to
        /// OnEditPressed and OnDeletePressed, which find the row through WasOptionPressed.
        /// UpdateColors later shows or hides the row's check icon.
        /// </summary>
        private void CreatePresetInList(string text)
        {
            AdvancedIconButton button = button = new AdvancedIconButton(text, _PresetList, _ContentManager, _PresetList, Vector2.Zero, (int)_PresetSize.X, (int)_PresetSize.Y,
                    ButtonBase.ButtonType.CLICKONCE, ButtonBase.OSButtonState.NORMAL, null, null, null, null);
            button.Depth = Depth;
            button.OnButtonReleased += OnPresetButtonPressed;
            button.SetUpButton("icon-check.xnb", text, CustomColors.Text_Main_Dark, CustomColors.Text_Main_Dark, 0.5f, 10, new Vector4(13), IconButton.ContentAlignment.LEFT, Color.White, CustomColors.Light_Blue_Highlight, false, true);
            button.SetUpAdvancedIconButton(new Vector4(8), Color.White, CustomColors.Background_Light_Accent, CustomColors.Background_Light_Accent, CustomColors.Background_Light, 8);
            button.AddOptionToOptions(text, "icon-pencil.xnb", new ButtonBase.ButtonEventDelegate(OnEditPressed));
            button.AddOptionToOptions(text, "icon-trash.xnb", new ButtonBase.ButtonEventDelegate(OnDeletePressed));
            _PresetList.AddItem(button);
        }
        /// <summary>
        /// Clears the rows and rebuilds one per preset of the working configuration, in list order,
        /// then recolours them. If the preset list is empty, an unnamed preset copying the current
        /// server address and port is added first, so a loaded configuration always has at least
        /// one row. When the configuration did not load, the list is left empty.
        /// </summary>
        private void SetUpListOfMonitorPresets()
        {
            _PresetList.ClearDropDownItems();

            if (!IsSignMonitorConfigurationFullyLoaded) { return; } // if we don't have the config file data bail.

            if (_LocalConfiguration.Configuration.ConnectionPresets.Count == 0)
            {   // this shouldn't happen. 
                MonitorConnectionPreset newPreset = new MonitorConnectionPreset();
                newPreset.FriendlyName = "";
                newPreset.ServerAddress = _LocalConfiguration.Configuration.ServerAddress;
                newPreset.ServerPort = _LocalConfiguration.Configuration.ServerPort;
                _LocalConfiguration.Configuration.ConnectionPresets.Add(newPreset);
            }


            foreach (MonitorConnectionPreset preset in _LocalConfiguration.Configuration.ConnectionPresets)
            {
                CreatePresetInList(GetPresetButtonTextString(preset.FriendlyName, preset.ServerAddress));
            }
            UpdateColors();
        }
        /// <summary>
        /// Refreshes the left panel from the working configuration. It resolves the active preset
        /// first, which may append a preset (see FindActivePreset), then writes the preset's name,
        /// address and port into the value labels. The client port field is filled whether or not a
        /// preset was found.
        /// </summary>
        private void SetVisibleData()
        {
            if (TextBoxButtons == null || TextBoxButtons.Count == 0) { return; }    // if we don't have buttons yet, we can't set their data.
            if (!IsSignMonitorConfigurationFullyLoaded) { return; }                 // if we don't have the connection data, we can't set the text.



            // make sure the values are up to date with the active preset
            FindActivePreset();
            if (_ActivePreset != null)
            {
                ActiveLbls[(int)ActiveLabels.Address].Text = _ActivePreset.ServerAddress;
                ActiveLbls[(int)ActiveLabels.Name].Text = _ActivePreset.FriendlyName;
                ActiveLbls[(int)ActiveLabels.Port].Text = _ActivePreset.ServerPort;
            }

            TextBoxButtons[(int)TextButtons.ClientSourcePort].Text = _LocalConfiguration.Configuration.ClientSourcePort;
            UpdateColors();
        }
        /// <summary>
        /// Marks the active preset's row. Each row is looked up by its text; if the preset's
        /// address equals the active one's, the row shows the check icon and the highlight colour,
        /// otherwise the icon is hidden and the colour is white. Rows whose text matches no preset
        /// keep their previous look. With no active preset, every row is reset to the plain style,
        /// and the pressed colour is always a darkened copy of the normal one.
        /// </summary>
        private void UpdateColors()
        {
            if (_PresetList != null)
            {
                if (_ActivePreset != null)
                { 
                    MonitorConnectionPreset preset = null;
                    foreach (AdvancedIconButton button in _PresetList.GetAllNonHeaderDropDownItems())
                    {
                        preset = GetPresetByButtonText(button.Button_Text);
                        if (preset != null)
                        {
                            // Rows are compared by address, not by object, which is why
                            // OnEditDonePressed refuses two presets with the same address.
                            if (preset.ServerAddress == _ActivePreset.ServerAddress)
                            {
                                button.ToggleIconVisibility(true);
                                button.UpColor = _highlightPresetColor;
                                button.DownColor = CustomColors.DarkenColor(button.UpColor);
                            }
                            else
                            {
                                button.ToggleIconVisibility(false);
                                button.UpColor = _regularPresetColor;
                                button.DownColor = CustomColors.DarkenColor(button.UpColor);
                            }
                        }
                    }
                }
                else
                {
                    foreach (ScreenComponent screenComponent in _PresetList.GetAllNonHeaderDropDownItems())
                    {
                        IconButton button = (AdvancedIconButton)screenComponent;
                        button.ToggleIconVisibility(false);
                        button.UpColor = _regularPresetColor;
                        button.DownColor = CustomColors.DarkenColor(button.UpColor);
                    }
                }
            }
        }
        /// <summary>
        /// Sets _ActivePreset to the first preset whose address equals the working configuration's
        /// ServerAddress. When nothing matches, an already set _ActivePreset is kept unchanged.
        /// Only when none is set, or the list is empty, does it append an unnamed preset built from
        /// the configured address and port and make that one active. If the working configuration
        /// and its list exist, _ActivePreset is therefore non-null after this call.
        /// </summary>
        private void FindActivePreset()
        {
            if (!IsSignMonitorConfigurationFullyLoaded) { return; } // if we don't have the config file data bail.
            if (_LocalConfiguration.Configuration != null && _LocalConfiguration.Configuration.ConnectionPresets != null)
            {
                foreach (MonitorConnectionPreset preset in _LocalConfiguration.Configuration.ConnectionPresets)
                {
                    if (preset.ServerAddress == _LocalConfiguration.Configuration.ServerAddress)
                    {
                        _ActivePreset = preset;
                        break;
                    }
                }
                if (_ActivePreset == null || _LocalConfiguration.Configuration.ConnectionPresets.Count == 0)
                {   // this shouldn't happen. 
                    MonitorConnectionPreset newPreset = new MonitorConnectionPreset();
                    newPreset.FriendlyName = "";
                    newPreset.ServerAddress = _LocalConfiguration.Configuration.ServerAddress;
                    newPreset.ServerPort = _LocalConfiguration.Configuration.ServerPort;
                    _LocalConfiguration.Configuration.ConnectionPresets.Add(newPreset);
                    _ActivePreset = _LocalConfiguration.Configuration.ConnectionPresets[_LocalConfiguration.Configuration.ConnectionPresets.Count - 1];
                }

            }
        }

        #endregion

        #region MenuBase OverRides
        /// <summary>
        /// Reloads the configuration and rows before the base class adds the menu, so each showing
        /// starts from the saved state. Both AddComponent overloads do the same.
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
        /// Returns the menu to the saved state. It resets the base menu, subscribes once to the
        /// state-change notification and reads the current-state item once. It then reloads the
        /// working configuration from SignMonitorConfig.xml in the plugin config directory and
        /// overlays the shared in-memory configuration onto it. Finally it rebuilds the rows,
        /// refreshes the left panel and records the preset count and monitoring flag that later
        /// decide whether anything changed.
        /// </summary>
        private void ReloadSystemConfigAndButtons()
        {
            Reset();

            if (_StateChangedEvent == null)
            {
                IMCPSystemEventNotify eventNotifyService = _PluginServices.GlobalServiceContainer.GetService<IMCPSystemEventNotify>();
                if (eventNotifyService != null)
                {
                    // The handle comes back through the out parameter. If the service is missing,
                    // the handle stays null and Update never polls it.
                    eventNotifyService.Subscribe("SignMonitorStateChangeEvent", out _StateChangedEvent);
                }
            }

            if (_CurrentState == null)
            {
                IDataStore dataStore = _PluginServices.GlobalServiceContainer.GetService<IDataStore>();
                // When the item exists, the labels are filled at once and stamped with the time
                // the menu read it.
                if (dataStore.GetItem("SignMonitorCurrentState", out _CurrentState, false))
                {
                    ActiveLbls[(int)ActiveLabels.LastChange].Text = DateTime.Now.ToString();
                    ActiveLbls[(int)ActiveLabels.CurrentState].Text = _CurrentState.Payload as string;
                }
            }

            if (_LocalConfiguration == null)
            {
                _LocalConfiguration = new SignMonitorConfig();
            }


            if (_PluginServices != null)
            {
                SystemConfig systemCfg = _PluginServices.GlobalServiceContainer.GetService<ISystemConfig>() as SystemConfig;
                // The file is loaded first and the shared configuration is then copied over it.
                // For the transferred fields and presets, the in-memory shared values therefore
                // win over the file.
                _LocalConfiguration.LoadConfiguration(systemCfg.FullPluginConfigDirectory, "SignMonitorConfig.xml");
                TransferRelevantSystemConfigInfo(GameInterface.SignMonitorConfiguration, _LocalConfiguration);
                // The reload itself does not count as an edit.
                _NeedToSave = false;
                SetUpListOfMonitorPresets();
                SetVisibleData();
            }

            // remember the preset count and monitor enabled setting
            if (_LocalConfiguration.Configuration != null)
            {
                if (_LocalConfiguration.Configuration.ConnectionPresets != null)
                {
                    // Captured after SetVisibleData, so any preset that FindActivePreset appended
                    // is already included in the count.
                    _InitialPresetCount = _LocalConfiguration.Configuration.ConnectionPresets.Count;
                }

                if (_LocalConfiguration.Configuration != null) { AdjustSignMonitorEnabledButton(_LocalConfiguration.Configuration.MonitoringEnabled); }
            }

        }

        /// <summary>
        /// Polls the state-change handle each frame without blocking. When it is signalled, the
        /// handle is reset first, so one signal updates the labels once. The state text is then
        /// re-read from the stored item's Payload and stamped with the local time the menu noticed
        /// the signal.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // updates status monitoring labels. updates them when we detect state changed event.
            if (_StateChangedEvent != null && _StateChangedEvent.Event.WaitOne(0))
            {
                _StateChangedEvent.Event.Reset();
                if (_CurrentState != null)
                {
                    ActiveLbls[(int)ActiveLabels.LastChange].Text = DateTime.Now.ToString();
                    ActiveLbls[(int)ActiveLabels.CurrentState].Text = _CurrentState.Payload as string;
                }
            }
            
            base.Update(gameTime);
        }
        #endregion

        #region MenuBase Override
        /// <summary>
        /// Leaves the edit view, or warns about unsaved changes before exiting the menu.
        /// </summary>
        public override void OnBackButtonClicked()
        {
            #region Active View Check
            // In the edit view, back behaves like Cancel: the edited fields are dropped, the main
            // view returns, and the unsaved-change check is skipped.
            if (_activeView == MenuViews.Edit)
            {   // save away edit changes
                OnEditCancelPressed(Keys.A);
                return;
            }
            #endregion

            #region Save Settings Check
            // Besides _NeedToSave, two comparisons count as unsaved changes: a selected preset
            // whose address or port differs from the saved server, and a preset count that differs
            // from the one captured on reload. For example, adding then deleting a preset restores
            // the count, but _NeedToSave set by those edits still triggers the warning.
            if (_ActivePreset != null)
            {
                if (!_ActivePreset.ServerAddress.Equals(GameInterface.SignMonitorConfiguration.Configuration.ServerAddress) || !_ActivePreset.ServerPort.Equals(GameInterface.SignMonitorConfiguration.Configuration.ServerPort))
                {
                    _NeedToSave = true;
                }
            }
            if (_LocalConfiguration.Configuration != null && 
                _LocalConfiguration.Configuration.ConnectionPresets != null &&
                _InitialPresetCount != _LocalConfiguration.Configuration.ConnectionPresets.Count)
            {
                _NeedToSave = true;
            }


            if (_NeedToSave)
            {   // alert user that they have missed some critical info.
                ShowExitWarning();
                return;
            }
            #endregion

            // The menu closes directly only when nothing is pending.
            Exited = true;
            _SelectionMade = false;
            Remove();
        }
        #endregion

        #region Callbacks - Buttons

        /// <summary>
        /// Copies the working configuration into the shared one, saves it and shows a toast,
        /// keeping the menu open. Only ExitCallback removes the menu after a save. A Restart/Cancel
        /// dialog follows when the server changed or monitoring was toggled.
        /// </summary>
        private void OnSavePressed(Keys key)
        {
            _ErrorMessage.Text = "";
            _NeedToSave = false;

            // This test must run before the copy below, because afterwards the shared address and
            // port would always equal the active preset's.
            if (_ActivePreset != null && (!_ActivePreset.ServerAddress.Equals(GameInterface.SignMonitorConfiguration.Configuration.ServerAddress) || !_ActivePreset.ServerPort.Equals(GameInterface.SignMonitorConfiguration.Configuration.ServerPort)))
            {   // if swapping servers, restart app.
                _RequiresRestart = true;
            }

            // After this call the shared configuration matches the working copy, including removed
            // presets.
            TransferRelevantSystemConfigInfo(_LocalConfiguration, GameInterface.SignMonitorConfiguration);
            GameInterface.SignMonitorConfiguration.Save();
            GameInterface.MyInterface.ShowDataSavedToast();

            if (_RequiresRestart)
            {
                _RequiresRestart = false;
                if (_WarningDialog != null)
                {
                    _WarningDialog.Visible = false;
                    _WarningDialog.Dispose();
                    _WarningDialog = null;
                }
                // The user's choice arrives in RestartCallback.
                _WarningDialog = PopupWindowHelper.CreateRestartCancelWindow(this);
                _WarningDialog.Callback += RestartCallback;
                _WarningDialog.LoadContent();
                _WarningDialog.Show();            
            }
        }

        /// <summary>
        /// Callback event when the client port button is pressed. Sets up the virtual keyboard.
        /// </summary>
        /// <param name="key"></param>
        private void OnClientPortPressed(Keys key)
        {
            _ErrorMessage.Text = "";
            // The current text becomes the keyboard's starting value.
            string prevPort = TextBoxButtons[(int)TextButtons.ClientSourcePort].Text;
            // Recorded before the keyboard opens, so KeyBoardCallBack validates the result as a
            // client port and stores it in the working configuration.
            LastPressedButton = TextButtons.ClientSourcePort;
            if (keyboard.ShowKeyBoard(new CallBack(KeyBoardCallBack), TextBoxButtons[(int)TextButtons.ClientSourcePort], TextBoxButtons[(int)TextButtons.ClientSourcePort],
                "Client Source Port", "Enter the new client port for the device.", prevPort, string.Empty, KeyboardTypes.STANDARD))
            {
                BlocksInput = true;
            }
        }

        /// <summary>
        /// Handles a row's pencil option. It selects the preset of the row whose option was
        /// pressed, falling back to the first preset if the text matches none, copies that preset
        /// into the three edit fields and switches to the edit view. If no row reports a pressed
        /// option, the previously active preset is edited. Selecting here changes only which preset
        /// is active in the list; the configured server is rewritten if Done is pressed.
        /// </summary>
        private void OnEditPressed(Keys key)
        {
            foreach(AdvancedIconButton button in _PresetList.GetAllNonHeaderDropDownItems())
            {
                if (button.WasOptionPressed())
                {
                    SetSelectedPreset(button.Button_Text);
                    break;
                }
            }

            _ErrorMessage.Text = "";
            if (_ActivePreset != null)
            {
                TextBoxButtons[(int)TextButtons.EditServerName].Text = _ActivePreset.FriendlyName;
                TextBoxButtons[(int)TextButtons.EditServerAddress].Text = _ActivePreset.ServerAddress;
                TextBoxButtons[(int)TextButtons.EditServerPort].Text = _ActivePreset.ServerPort;
                SetActiveView(MenuViews.Edit);
            }
            else
            {
                _ErrorMessage.Text = "Must select a preset to edit.";
            }
        }

        /// <summary>
        /// Appends a preset named "New Preset" with the default values of a fresh
        /// MonitorConnectionPreset. If an existing preset already has that same default address, it
        /// adds nothing and the error label asks the user to edit that preset. After adding, the
        /// rows are rebuilt, the still-active preset is re-marked, and the list is given a large
        /// top index. The new preset is not made active; it is edited through its own pencil
        /// option.
        /// </summary>
        private void OnCreateNewPressed(Keys key)
        {
            _ErrorMessage.Text = "";
            bool doStop = false;
            MonitorConnectionPreset newPreset = new MonitorConnectionPreset();

            foreach (IMonitorConnectionPreset preset in _LocalConfiguration.Configuration.ConnectionPresets)
            {
                if (preset.ServerAddress == newPreset.ServerAddress)
                {
                    _ErrorMessage.Text = string.Format("A preset with address value {0} already exists. Edit the existing new value.", preset.ServerAddress);
                    doStop = true;
                    break;
                }
            }

            if (!doStop)
            {
                newPreset.FriendlyName = "New Preset";
                if (_LocalConfiguration.Configuration.ConnectionPresets.Count > 0)
                {
                    _LocalConfiguration.Configuration.ConnectionPresets.Add(newPreset);
                }
                else
                {
                    _LocalConfiguration.Configuration.ConnectionPresets.Add(newPreset);
                }
                SetUpListOfMonitorPresets();
                if (_ActivePreset != null)
                {
                    SetSelectedPreset(GetPresetButtonTextString(_ActivePreset.FriendlyName, _ActivePreset.ServerAddress));
                }
                _PresetList.SetTopItem(100000);
            }

        }

        private void OnEditNamePressed(Keys key)
        {
            _ErrorMessage.Text = "";
            string prevName = TextBoxButtons[(int)TextButtons.EditServerName].Text;
            // As with every edit field, the typed text only changes the field until Done copies it
            // into the preset.
            LastPressedButton = TextButtons.EditServerName;
            if (keyboard.ShowKeyBoard(new CallBack(KeyBoardCallBack), TextBoxButtons[(int)TextButtons.EditServerName], TextBoxButtons[(int)TextButtons.EditServerName],
                "Edit Friendly Name", "Enter a recognizable name for the current preset.", prevName, string.Empty, KeyboardTypes.STANDARD))
            {
                BlocksInput = true;
            }
        }

        private void OnEditAddressPressed(Keys key)
        {
            _ErrorMessage.Text = "";
            string prevAddress = TextBoxButtons[(int)TextButtons.EditServerAddress].Text;
            LastPressedButton = TextButtons.EditServerAddress;
            // The address field opens the SERVER_EDIT keyboard layout and the port field opens
            // NUMERIC, while name and client port use STANDARD. KeyBoardCallBack checks each
            // result.
            if (keyboard.ShowKeyBoard(new CallBack(KeyBoardCallBack), TextBoxButtons[(int)TextButtons.EditServerAddress], TextBoxButtons[(int)TextButtons.EditServerAddress],
                "Edit Server Address", "Enter the server address for the selected preset.", prevAddress, string.Empty, KeyboardTypes.SERVER_EDIT))
            {
                BlocksInput = true;
            }
        }

        private void OnEditPortPressed(Keys key)
        {
            _ErrorMessage.Text = "";
            string prevPort = TextBoxButtons[(int)TextButtons.EditServerPort].Text;
            LastPressedButton = TextButtons.EditServerPort;
            if (keyboard.ShowKeyBoard(new CallBack(KeyBoardCallBack), TextBoxButtons[(int)TextButtons.EditServerPort], TextBoxButtons[(int)TextButtons.EditServerPort],
                "Edit Server Port", "Enter the server port for the selected preset.", prevPort, string.Empty, KeyboardTypes.NUMERIC))
            {
                BlocksInput = true;
            }
        }

        /// <summary>
        /// Handles a tap on a row body. The row whose ReleaseTrigger is set is selected, and
        /// SetSelectedPresetToActivePreset then makes that preset the configured server in the
        /// working copy and updates the left panel. No change flag is set here; OnBackButtonClicked
        /// detects the change by comparing with the shared configuration.
        /// </summary>
        private void OnPresetButtonPressed(Keys key)
        {
            _ErrorMessage.Text = "";
            foreach(AdvancedIconButton button in _PresetList.GetAllNonHeaderDropDownItems())
            {
                if (button.ReleaseTrigger)
                {
                    SetSelectedPreset(button.Button_Text);
                    break;
                }
            }

            SetSelectedPresetToActivePreset();
        }

        /// <summary>
        /// Applies the three edit fields to the active preset. The address must not equal that of
        /// any other preset, because presets and rows are matched by address; on a clash the error
        /// is shown and the edit view stays open. Otherwise the working configuration's server
        /// address and port and the left-panel labels take the new values, and the preset itself is
        /// updated. The rows are then rebuilt and the edited preset is reselected before the main
        /// view returns.
        /// </summary>
        private void OnEditDonePressed(Keys key)
        {
            _ErrorMessage.Text = "";
            string name = TextBoxButtons[(int)TextButtons.EditServerName].Text;
            string address = TextBoxButtons[(int)TextButtons.EditServerAddress].Text;
            string port = TextBoxButtons[(int)TextButtons.EditServerPort].Text;

            bool doStop = false;
            // References are compared, so the preset being edited may keep its own address.
            foreach (MonitorConnectionPreset preset in _LocalConfiguration.Configuration.ConnectionPresets)
            {
                if (_ActivePreset != preset && preset.ServerAddress == address)
                {
                    doStop = true;
                    _ErrorMessage.Text = "A preset with this ip Address already exists.";
                    break;
                }        
            }

            if (!doStop)
            {
                if (_ActivePreset.ServerAddress == _ActivePreset.ServerAddress)
                {
                    _LocalConfiguration.Configuration.ServerAddress = address;
                    _LocalConfiguration.Configuration.ServerPort = port;
                    ActiveLbls[(int)ActiveLabels.Name].Text = name;
                    ActiveLbls[(int)ActiveLabels.Address].Text = address;
                    ActiveLbls[(int)ActiveLabels.Port].Text = port;
                }

                _ActivePreset.FriendlyName = name;
                _ActivePreset.ServerAddress = address;
                _ActivePreset.ServerPort = port;
                SetUpListOfMonitorPresets();
                // Reselecting by the new name and address works because the rows were just rebuilt
                // from the updated preset.
                SetSelectedPreset(GetPresetButtonTextString(name, address));
                SetActiveView(MenuViews.Main);
                _NeedToSave = true;
            }
        }

        /// <summary>
        /// The edit fields keep the discarded text; OnEditPressed overwrites it the next time.
        /// </summary>
        private void OnEditCancelPressed(Keys key)
        {
            _ErrorMessage.Text = "";
            SetActiveView(MenuViews.Main);
        }

        /// <summary>
        /// Handles a row's trash option. The row whose option was pressed becomes the active
        /// preset, and when at least two presets exist, the first preset with that address is
        /// removed. The first remaining preset then becomes active and is written as the configured
        /// server. The rows are rebuilt at the previous scroll position and the main view returns.
        /// With a single preset, the error label explains that one must remain.
        /// </summary>
        private void OnDeletePressed(Keys key)
        {
            foreach (AdvancedIconButton button in _PresetList.GetAllNonHeaderDropDownItems())
            {
                if (button.WasOptionPressed())
                {
                    SetSelectedPreset(button.Button_Text);
                    break;
                }
            }

            _ErrorMessage.Text = "";
        
            bool doStop = false;
            
            if (IsSignMonitorConfigurationFullyLoaded)
            {
                if (!doStop)
                {
                    // For example, with presets A and B, deleting B leaves A, which becomes
                    // active; with only A, nothing is removed.
                    if (_LocalConfiguration.Configuration.ConnectionPresets.Count < 2)
                    {
                        _ErrorMessage.Text = "Cannot delete the only existing preset. A preset must exist at all times.";
                        doStop = true;
                    }
                }

                if (!doStop)
                {   // now we can delete.
                    // Matches are collected first and removed afterwards, because removing from
                    // the preset list while enumerating it would throw.
                    List<IMonitorConnectionPreset> targetPresets = new List<IMonitorConnectionPreset>();
                    foreach (IMonitorConnectionPreset preset in _LocalConfiguration.Configuration.ConnectionPresets)
                    {
                        if (preset.ServerAddress == _ActivePreset.ServerAddress)
                        {
                            targetPresets.Add(preset);
                            break;
                        }
                    }
                    foreach (MonitorConnectionPreset preset in targetPresets)
                    {
                        _LocalConfiguration.Configuration.ConnectionPresets.Remove(preset);
                    }

                    _ActivePreset = _LocalConfiguration.Configuration.ConnectionPresets[0];   // Just add the first one as active preset
                    _ActivePreset = _LocalConfiguration.Configuration.ConnectionPresets[0];   // Just add the first one as active preset
                    SetSelectedPresetToActivePreset();

                    // Captured before the rebuild clears the rows, so the list can be scrolled
                    // back to the same place.
                    int prevTopItem = _PresetList.TopMostItemIndex;
                    SetUpListOfMonitorPresets();
                    SetVisibleData();


                    _PresetList.SetTopItem(prevTopItem);
                    SetActiveView(MenuViews.Main);
                    _NeedToSave = true;
                }
            }
        }

        #endregion

        #region Helper Functions
        /// <summary>
        /// Runs when the shared virtual keyboard finishes. An empty result changes nothing. Any
        /// other result marks the menu as changed, even when it equals the previous text, and is
        /// routed by LastPressedButton. Client port results are validated and written to both the
        /// field and the working configuration, while name, address and port results fill only
        /// their edit fields.
        /// </summary>
        private void KeyBoardCallBack()
        {
            // return from virtual keyboard
            keyboard.HideKeyBoard();

            // make sure results are not null
            if (!string.IsNullOrEmpty(keyboard.InputString))
            {
                string results = keyboard.InputString;
                _NeedToSave = true;

                switch (LastPressedButton)
                {
                    case TextButtons.ClientSourcePort:
                        _ErrorMessage.Text = ValidatePortResult(ref results, true);
                        TextBoxButtons[(int)TextButtons.ClientSourcePort].Text = results;
                        _LocalConfiguration.Configuration.ClientSourcePort = results;
                        break;
                    case TextButtons.EditServerAddress:
                        // Text that is not IPv4 is resolved through DNS only to report an IPv4
                        // address in the error label. The field keeps the typed text either way,
                        // so a host name stays a host name. The lookup is synchronous, so the menu
                        // waits for it.
                        if (!MiscUtilityFunctions.IsIPv4(results))
                        {
                            bool foundIPv4 = false;
                            try
                            {
                                IPAddress[] ipAddrAr = Dns.GetHostAddresses(results);
                                if (ipAddrAr.Length > 0)
                                {
                                    foreach (IPAddress ip in ipAddrAr)
                                    {
                                        string stringResult = ip.ToString();
                                        if (MiscUtilityFunctions.IsIPv4(stringResult))
                                        {
                                            foundIPv4 = true;
                                            _ErrorMessage.Text = string.Format("Server address: {0}, has been resolved to: {1}", results, stringResult);
                                            break;
                                        }
                                    }

                                    if (!foundIPv4)
                                    { _ErrorMessage.Text = "Server IP Address could not find a valid IPv4 address"; }
                                }
                                else
                                { _ErrorMessage.Text = "Server IP Address could not be resolved by Dns.GetHostAddresses at this time"; }


                            }
                            catch (Exception e)
                            {
                                // Resolution failures are reported and logged but do not reject
                                // the entry.
                                _ErrorMessage.Text = string.Format("Server IP: {0}, exception trying to GetHostAddress", results);
                                Logging.Logger?.Debug(e);
                            }
                        }
                        TextBoxButtons[(int)TextButtons.EditServerAddress].Text = results;
                        break;
                    case TextButtons.EditServerName:
                        TextBoxButtons[(int)TextButtons.EditServerName].Text = results;
                        break;
                    case TextButtons.EditServerPort:
                        _ErrorMessage.Text = ValidatePortResult(ref results);
                        TextBoxButtons[(int)TextButtons.EditServerPort].Text = results;
                        break;
                }
            }
            // Cleared on every return, so a later callback with no pressed field matches no case.
            LastPressedButton = TextButtons.NULL;
        }
        /// <summary>
        /// Normalizes a keyboard port entry in place and returns a message for the error label,
        /// empty when the entry is accepted. Integers pass unchanged, except that client ports 1
        /// through 1024 become "Any". The text "any" in any letter case also passes, and anything
        /// else becomes "Any". For example, client "80" gives "Any" with a warning, client "5000"
        /// and server "80" pass, and "abc" gives "Any".
        /// </summary>
        private string ValidatePortResult(ref string keyboardResult, bool clientPort = false)
        {
            string errorMsg = string.Empty;
            int port = 0;

            if (int.TryParse(keyboardResult, out port))
            {
                if (clientPort)
                {
                    if (port >= 1 && port <= 1024)
                    {
                        errorMsg = "Client port should be greater than 1024, defaulting any available port";
                        keyboardResult = "Any";
                    }
                }
            }
            else if(!keyboardResult.Equals("any", StringComparison.CurrentCultureIgnoreCase))
            {
                keyboardResult = "Any";
                errorMsg = "value was not parsable as int, use any available port";
            }

            return errorMsg;
        }
        /// <summary>
        /// Returns the first preset whose address occurs within the given string, or null when the
        /// configuration did not load or has no presets. Matching is by containment, not equality.
        /// </summary>
        private MonitorConnectionPreset GetPresetByAddress(string ipAddress)
        {
            MonitorConnectionPreset preset = null;

            if (!IsSignMonitorConfigurationFullyLoaded) { return preset; } // if we don't have the config file data bail.
            if (_LocalConfiguration.Configuration.ConnectionPresets.Count == 0) { return preset; }
            foreach (MonitorConnectionPreset tempPreset in _LocalConfiguration.Configuration.ConnectionPresets)
            {
                if (ipAddress.Contains(tempPreset.ServerAddress))
                {
                    preset = tempPreset;
                    break;
                }
            }

            return preset;
        }
        /// <summary>
        /// Finds the preset whose rebuilt row text equals the given text exactly; for example, name
        /// "Lobby" and address "hostA" give "Lobby - hostA". If two presets share both name and
        /// address, the first wins. Returns null when nothing matches or when the configuration did
        /// not load.
        /// </summary>
        private MonitorConnectionPreset GetPresetByButtonText(string text)
        {
            MonitorConnectionPreset preset = null;
            if (!IsSignMonitorConfigurationFullyLoaded) { return preset; } // if we don't have the config file data bail.
            if (_LocalConfiguration.Configuration.ConnectionPresets.Count == 0) { return preset; }
            string temp = string.Empty;
            foreach (MonitorConnectionPreset tempPreset in _LocalConfiguration.Configuration.ConnectionPresets)
            {
                temp = GetPresetButtonTextString(tempPreset.FriendlyName, tempPreset.ServerAddress);
                if (text == temp)
                {
                    preset = tempPreset;
                    break;
                }
            }

            return preset;
        }
        /// <summary>
        /// Returns the first row whose text contains the address, or null when the list has no
        /// rows. Each row is cast to OnScreenButton.
        /// </summary>
        private OnScreenButton GetPresetButtonByAddress(string ipAddress)
        {
            OnScreenButton button = null;
            if (_PresetList.GetAllNonHeaderDropDownItems() == null || _PresetList.GetAllNonHeaderDropDownItems().Count == 0) { return button; }
            foreach (ScreenComponent screenComponent in _PresetList.GetAllNonHeaderDropDownItems())
            {
                OnScreenButton tempButton = (OnScreenButton)screenComponent;
                if (tempButton.Text.Contains(ipAddress))
                {
                    button = tempButton;
                    break;
                }
            }

            return button;
        }
        /// <summary>
        /// Makes the preset behind a row's text active, falling back to the first preset when the
        /// text matches none and presets exist, then recolours the rows. It changes the selection
        /// only, not the configured server.
        /// </summary>
        private void SetSelectedPreset(string buttonText)
        {
            _ActivePreset = GetPresetByButtonText(buttonText);
            if (_ActivePreset == null && IsSignMonitorConfigurationFullyLoaded && _LocalConfiguration.Configuration.ConnectionPresets.Count != 0)
            { _ActivePreset = _LocalConfiguration.Configuration.ConnectionPresets[0]; }

            UpdateColors();
        }

        /// <summary>
        /// Switches between the two widget groups only when the view actually changes, so repeated
        /// calls do nothing. Showing the main view also draws each main component once. Widgets in
        /// neither list, such as the error label, keep their visibility. Only Main and Edit are
        /// passed here.
        /// </summary>
        private void SetActiveView(MenuViews menuView)
        {
            if (_activeView != menuView)
            {
                _activeView = menuView;
                switch (menuView)
                {
                    default:
                        break;
                    case MenuViews.Main:
                        foreach (ScreenComponent comp in View_Edit) { comp.Visible = false; }
                        foreach (ScreenComponent comp in View_Main) { RENRORIX.GameComponent gComp = comp; gComp.Visible = true; gComp.Draw(); }
                        break;
                    case MenuViews.Edit:
                        foreach (ScreenComponent comp in View_Edit) { comp.Visible = true; }
                        foreach (ScreenComponent comp in View_Main) { comp.Visible = false; }
                        break;
                }
            }
        }

        /// <summary>
        /// This is the format that we want to use to fill in the presets list. Do not want to create just the FriendlyName.
        /// </summary>
        /// <param name="friendlyName"></param>
        /// <param name="serverAddress"></param>
        /// <returns></returns>
        private string GetPresetButtonTextString(string friendlyName, string serverAddress)
        {
            // For example, name "Lobby" and address "hostA" give "Lobby - hostA".
            // GetPresetByButtonText rebuilds the same string to match rows back.
            return string.Format("{0}{1}{2}", friendlyName, nameToAddressDeliminator, serverAddress);
        }
        /// <summary>
        /// Makes the selected preset the configured server of the working copy by copying its
        /// address and port, and mirrors its name, address and port into the left-panel labels.
        /// With no selection it shows an error instead. Rows are recoloured in both cases.
        /// </summary>
        private void SetSelectedPresetToActivePreset()
        {
            _ErrorMessage.Text = "";
            if (_ActivePreset != null)
            {
                _LocalConfiguration.Configuration.ServerAddress = _ActivePreset.ServerAddress;
                _LocalConfiguration.Configuration.ServerPort = _ActivePreset.ServerPort;
                ActiveLbls[(int)ActiveLabels.Name].Text = _ActivePreset.FriendlyName;
                ActiveLbls[(int)ActiveLabels.Address].Text = _ActivePreset.ServerAddress;
                ActiveLbls[(int)ActiveLabels.Port].Text = _ActivePreset.ServerPort;
            }
            else
            {
                _ErrorMessage.Text = "Must select a preset to activate.";
            }
            UpdateColors();
        }

        /// <summary>
        /// Update the unique hardware identifier for this sign monitor.
        /// </summary>
        /// <param name="force">True: update regardless of current content.</param>
        private void UpdateUniqueHardWareID(bool force)
        {
            // Without force, the value is read only while the label is empty, so later calls keep
            // the first value read.
            if (ActiveLbls[(int)ActiveLabels.HardwareID].Text == string.Empty || force)
            {
                ActiveLbls[(int)ActiveLabels.HardwareID].Text = GameInterface.MyInterface.GetSignMonitorHardwareIDAsString();
            }
        }
        #endregion

        #region  Warning Dialog Callback Functions
        /// <summary>
        /// callback function for warning dialog
        /// </summary>
        /// <param name="returnCode"></param>
        private void ExitCallback(string btnText, int returnCode)
        {
            _Log.DebugFormat("ExitCallback, Return Code: {0}, button Text {1}", returnCode, btnText);

            // Button captions are compared case-insensitively. Save runs the normal save path,
            // which may also open the restart dialog, and then leaves. Any caption other than Save
            // or Discard leaves the menu open.
            if (string.Compare(btnText, "Save", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                _Log.Debug("Save Deployment Changes");
                OnSavePressed(Keys.Enter);
                Exited = true;
                _SelectionMade = false;
                Remove();
            }
            else if (string.Compare(btnText, "Discard", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // Discard reloads the working copy from disk and the shared configuration, then
                // picks the active preset again by the saved server address. A failure there is
                // logged, and the menu still exits.
                _NeedToSave = false;
                try
                {
                    ReloadSystemConfigAndButtons();
                    _ActivePreset = GetPresetByAddress(GameInterface.SignMonitorConfiguration.Configuration.ServerAddress);
                }
                catch (Exception ex) { _Log.Debug("Discard selected, could not restore original", ex); }
                _Log.Debug("Discard selected");
                Exited = true;
                _SelectionMade = false;
                Remove();
            }
        }

        /// <summary>
        /// Callback function for the Restart/Cancel menu
        /// </summary>
        /// <param name="returnCode"></param>
        private void RestartCallback(string btnText, int returnCode)
        {
            _Log.DebugFormat("RestartCallback, Return Code: {0}, button text: {1}", returnCode, btnText);
            _Log.DebugFormat("Warning Dialog Done: return code: {0}", returnCode);
            // A non-negative code ends the process through KillProcess; a negative code only logs
            // the cancel and keeps the app running.
            if (returnCode >= 0)
            {
                _Log.Debug("restart app");

                MiscUtilityFunctions.KillProcess(_Log, true);
            }
            else if (returnCode < 0)
            {
                _Log.Debug("Cancel selected");
            }

            else { _Log.DebugFormat("Unknown return code: {0}", returnCode); }
        }
        /// <summary>
        /// Replaces any open dialog with a new Save/Discard window whose choice arrives in
        /// ExitCallback. Its content is loaded before it is shown.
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
        #endregion

        /// <summary>
        /// Copies the client port, platform type, server address and port, monitoring flag, and
        /// each preset's name, address and port from one configuration to the other. Presets are
        /// copied by position into the target's existing objects, adding new ones where the target
        /// is shorter and trimming the surplus afterwards. For example, copying 3 presets onto a
        /// target holding 5 overwrites positions 0 to 2 and removes 2 entries from position 3.
        /// Values are copied into the target's own objects, so edits to the working copy reach the
        /// shared configuration only through this method.
        /// </summary>
        private void TransferRelevantSystemConfigInfo(SignMonitorConfig fromConfig, SignMonitorConfig toConfig)
        {
            if (fromConfig != null && toConfig != null)
            {
                // config item needed to save to xml deployment file
                toConfig.Configuration.ClientSourcePort = fromConfig.Configuration.ClientSourcePort;
                toConfig.Configuration.PlatformType = fromConfig.Configuration.PlatformType;
                toConfig.Configuration.ServerAddress = fromConfig.Configuration.ServerAddress;
                toConfig.Configuration.ServerPort = fromConfig.Configuration.ServerPort;
                toConfig.Configuration.MonitoringEnabled = fromConfig.Configuration.MonitoringEnabled;

                int index = 0;
                foreach (MonitorConnectionPreset Preset in fromConfig.Configuration.ConnectionPresets)
                {
                    if (index >= toConfig.Configuration.ConnectionPresets.Count) { toConfig.Configuration.ConnectionPresets.Add(new MonitorConnectionPreset()); }
                    toConfig.Configuration.ConnectionPresets[index].FriendlyName = Preset.FriendlyName;
                    toConfig.Configuration.ConnectionPresets[index].ServerAddress = Preset.ServerAddress;
                    toConfig.Configuration.ConnectionPresets[index].ServerPort = Preset.ServerPort;
                    index++;
                }

                // remove any additional presets if we removed some
                if (toConfig.Configuration.ConnectionPresets.Count > index)
                {
                    toConfig.Configuration.ConnectionPresets.RemoveRange(index, toConfig.Configuration.ConnectionPresets.Count - index);
                }
            }
        }

        /// <summary>
        /// Flips the monitoring flag in the working copy only; it reaches the shared configuration
        /// on Save. Because it also requests a restart, that Save shows the restart dialog.
        /// Toggling twice still leaves the menu marked as changed.
        /// </summary>
        private void OnToggleSymbolPressed(Keys a)
        {
            if (_LocalConfiguration != null && _LocalConfiguration.Configuration != null)
            {
                _LocalConfiguration.Configuration.MonitoringEnabled = !_LocalConfiguration.Configuration.MonitoringEnabled;
                _NeedToSave = true;
                _RequiresRestart = true;
                AdjustSignMonitorEnabledButton(_LocalConfiguration.Configuration.MonitoringEnabled);
            }
        }

        /// <summary>
        /// The caption names the action a press will take. When monitoring is enabled, the button
        /// offers to disable it with the blue accent colours; otherwise it offers to enable it with
        /// the orange ones. The default of false gives the enable caption.
        /// </summary>
        private void AdjustSignMonitorEnabledButton(bool enabled = false)
        {
            if (_ToggleMonitoringButton != null)
            {
                if (enabled)
                {
                    _ToggleMonitoringButton.SetUpButton("icon-visible.xnb", "DISABLE SIGN MONITORING", Color.White, Color.White, 0.5f, 10, new Vector4(10), IconButton.ContentAlignment.CENTER, CustomColors.Accent_Blue,
                        CustomColors.Accent_Blue, true, true);
                }
                else
                {
                    _ToggleMonitoringButton.SetUpButton("icon-invisible.xnb", "ENABLE SIGN MONITORING", Color.White, Color.White, 0.5f, 10, new Vector4(10), IconButton.ContentAlignment.CENTER, CustomColors.Accent_Orange,
                                            CustomColors.Accent_Orange, true, true);
                }
            }
        }
    }
}
