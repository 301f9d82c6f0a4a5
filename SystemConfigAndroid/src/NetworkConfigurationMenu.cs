using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using Common.Engine;
using Common.MenuCreation;
using RENRORIX;
using RENRORIX.Contracts;
using ContentItem = RENRORIX.ContentItem;

namespace SystemConfig
{
    /// <summary>
    /// Network settings of the system config: the adapter address the event senders and receivers
    /// bind to, the TTLs, and the encryption used for event messages. Edits go into a working copy
    /// and reach the main config on save.
    /// </summary>
    public class NetworkConfigurationMenu : MenuBase
    {
        #region Private Members

        /// <summary>
        /// All edits go into this copy. The main config changes only in OnSavePressed.
        /// </summary>
        private CommonShared.SystemConfig _SystemConfigCopy;

        private PopupWindow _WarningDialog;
        /// <summary>
        /// Each value except NULL indexes TextBoxButtons, and TOTALTEXTBUTTONS is the count. A new
        /// field needs a value before TOTALTEXTBUTTONS and an AddField call, or its empty slot
        /// makes the constructor's foreach throw. NULL means no keyboard edit is pending.
        /// </summary>
        private enum TextButtons
        {
            NULL = -1,
            BindAddress,
            MulticastOnlyBind,
            BroadcastTTL,
            MulticastTTL,
            UseEncryption,
            EncryptionAlgorithm,
            EncryptionKey,
            TOTALTEXTBUTTONS
        };

        // The names the event items accept for the encryption algorithm.
        private static readonly List<string> EncryptionAlgorithms = new List<string>() { "AES", "XTEA", "DES", "TRIPLEDES", "RC2", "XOR" };

        private VirtualKeyboard keyboard;
        private IconButton _SaveButton;
        private PanelScaler _LeftPanel, _RightPanel;
        List<ContentItem.TextComponent> Lbls = new List<ContentItem.TextComponent>();
        List<InputFieldButton> TextBoxButtons = new List<InputFieldButton>();
        TextButtons LastPressedButton = TextButtons.NULL;

        #endregion Private Members

        #region Constructor

        public NetworkConfigurationMenu(IPluginServices serviceContainer, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
            : base(serviceContainer, parentScreen, contentManager, panel, "Network Configuration Menu", 1920, 1080, true)
        {
            // A copy of another type gives null, and PopulateButtonsAndData then leaves the fields
            // empty.
            _SystemConfigCopy = SystemCfgHandler.GetNewWorkingCopy() as CommonShared.SystemConfig;

            this.MenuBackgroundColor = CustomColors.Background_Light;
            _CustomExitLogic = true;
            _Panel = new PanelScaler(parentScreen, _ContentManager, (Scaler as PanelScaler), "Network Configuration Menu", 1920, 1080);
            keyboard = new VirtualKeyboard(_Engine.MainAppScreen, _ContentManager, _Engine.MainAppScreen);

            // The list indexer cannot add entries, so every slot exists before AddField assigns by
            // id.
            for (int i = 0; i < (int)TextButtons.TOTALTEXTBUTTONS; i++)
                TextBoxButtons.Add(null);

            Vector2 headerSize = GameInterface.MainMenuHeader.GetHeaderSize(_InPortraitMode);

            //Save Button
            _SaveButton = new IconButton("SAVE", this, _ContentManager, Panel,
                new Vector2(headerSize.X - StyleSettings.UtilityButton_Margin - StyleSettings.UtilityButton_Size.X, headerSize.Y + StyleSettings.UtilityButton_Margin),
                StyleSettings.UtilityButton_Size.X, StyleSettings.UtilityButton_Size.Y, RENRORIX.Component.ButtonBase.OSButtonState.Up, RENRORIX.Component.ButtonBase.ButtonType.Toggle,
                GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture);
            _SaveButton.SetUpButton("icon-save.xnb", "SAVE", StyleSettings.UtilityButton_ContentColor, StyleSettings.UtilityButton_ContentColor, StyleSettings.UtilityButton_TextHeightScale,
                StyleSettings.UtilityButton_IconGap, StyleSettings.UtilityButton_Padding, IconButton.ContentAlignment.CENTER, Color.White, StyleSettings.UtilityButton_DownColor, true, true);
            _SaveButton.OnButtonReleased = OnSavePressed;

            //Panels
            _LeftPanel = new PanelScaler(this, _ContentManager, this.Panel, "Network Menu - Left Panel", 400, 500);
            _RightPanel = new PanelScaler(this, _ContentManager, this.Panel, "Network Menu - Right Panel", 400, 500);

            //Left Panel - binding and TTLs
            Lbls.Add(CreateNewLabel(_LeftPanel, Vector2.Zero, 400, StyleSettings.Font_HeaderSize, "Network Settings", CenterMode.Left, CustomColors.Header_Color));
            Lbls.Add(CreateNewLabel(_LeftPanel, new Vector2(0, StyleSettings.Font_HeaderSize), 400, StyleSettings.Font_SubHeaderSize, "Adapter and TTLs of network events.", CenterMode.Left, CustomColors.Sub_Header_Color));
            Vector2 workingPosition = new Vector2(0, 94);
            // Each call returns the position for the next label; the last return in a panel is
            // dropped.
            workingPosition = AddField(_LeftPanel, workingPosition, TextButtons.BindAddress, "Network Bind Address", null, OnTextFieldPressed);
            // The options match bool.ToString(), so SetSelectedOption finds the current value and
            // bool.TryParse reads the choice back.
            workingPosition = AddField(_LeftPanel, workingPosition, TextButtons.MulticastOnlyBind, "Multicast Only Bind", new List<string>() { "True", "False" }, OnTogglePressed);
            workingPosition = AddField(_LeftPanel, workingPosition, TextButtons.BroadcastTTL, "Broadcast TTL", null, OnTextFieldPressed);
            AddField(_LeftPanel, workingPosition, TextButtons.MulticastTTL, "Multicast TTL", null, OnTextFieldPressed);

            //Right Panel - encryption
            Lbls.Add(CreateNewLabel(_RightPanel, Vector2.Zero, 400, StyleSettings.Font_HeaderSize, "Event Encryption", CenterMode.Left, CustomColors.Header_Color));
            Lbls.Add(CreateNewLabel(_RightPanel, new Vector2(0, StyleSettings.Font_HeaderSize), 400, StyleSettings.Font_SubHeaderSize, "Encryption of network event messages.", CenterMode.Left, CustomColors.Sub_Header_Color));
            workingPosition = new Vector2(0, 94);
            workingPosition = AddField(_RightPanel, workingPosition, TextButtons.UseEncryption, "Use Encryption", new List<string>() { "True", "False" }, OnTogglePressed);
            workingPosition = AddField(_RightPanel, workingPosition, TextButtons.EncryptionAlgorithm, "Encryption Algorithm", EncryptionAlgorithms, OnTogglePressed);
            AddField(_RightPanel, workingPosition, TextButtons.EncryptionKey, "Encryption Key", null, OnTextFieldPressed);

            // Fields are filled before they are added. The loop assumes every slot was set by
            // AddField.
            PopulateButtonsAndData();
            foreach (InputFieldButton i in TextBoxButtons)
            {
                i.FocusHighlight = false;
                i.AddComponent(this);
            }
            Visible = true;
            Initialized = true;
            // Runs after Initialized is set, because positions are only computed when forced on an
            // initialized menu.
            CalculateRotatedPositions(_InPortraitMode, true);

            BlocksDraw = true;
            BlocksInput = true;
            BlocksUpdate = true;
        }

        /// <summary>
        /// Adds a label and its field under it; a field with options is a toggle. Returns the
        /// position for the next label.
        /// </summary>
        private Vector2 AddField(PanelScaler panel, Vector2 position, TextButtons id, string label, List<string> options, Action<TextButtons> onPressed)
        {
            int gap = StyleSettings.Label_InputGap;
            // The field sits one label height plus a gap below its label. With a sub-header size
            // of 30 and a gap of 10, a label at y 94 puts its field at y 134.
            Vector2 fieldPosition = new Vector2(position.X, position.Y + StyleSettings.Font_SubHeaderSize + gap);
            Lbls.Add(CreateNewLabel(panel, position, 400, StyleSettings.Font_SubHeaderSize, label, CenterMode.Center, CustomColors.Label_Color));
            if (options != null)
            {
                TextBoxButtons[(int)id] = new ToggleOptionsFieldButton(this, _ContentManager, panel, id.ToString(), options, fieldPosition, 400, StyleSettings.InputField_Height, _FontName, string.Empty, 1, StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.Center);
            }
            else
            {
                TextBoxButtons[(int)id] = new InputFieldButton(this, _ContentManager, panel, id.ToString(), fieldPosition, 400, StyleSettings.InputField_Height, _FontName, string.Empty, 1, StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.Center);
            }
            TextBoxButtons[(int)id].FontSize = StyleSettings.Font_SubHeaderSize;
            // Each call captures its own id, so every field reports which one was pressed.
            TextBoxButtons[(int)id].OnButtonReleased = k => onPressed(id);
            // The next label starts one gap below this field's bottom edge.
            return new Vector2(position.X, TextBoxButtons[(int)id].Position.Y + TextBoxButtons[(int)id].Height + gap);
        }

        public override void CalculateRotatedPositions(bool _PortraitMode, bool force)
        {
            this._InPortraitMode = _PortraitMode;
            if (force && _Initialized)
            {
                int width = this.Size_LandScape.X;
                if (_InPortraitMode)
                {
                    width = this.Size_Portrait.X;
                }
                int headerHeight = (int)GameInterface.MainMenuHeader.GetHeaderSize(_InPortraitMode).Y;

                _SaveButton.Position = new Vector2((width - StyleSettings.UtilityButton_Margin - StyleSettings.UtilityButton_Size.X), headerHeight + StyleSettings.UtilityButton_Margin);

                // Landscape with width 1920 and 400-wide panels: the left panel's x is 960 - 400 -
                // margin and the right's is 960 + margin. Portrait with width 1080 puts both at x
                // 340, the right panel 20 below the left.
                if (!_PortraitMode)
                {
                    // Side by side around the centre.
                    _LeftPanel.Position = new Vector2((width / 2) - _LeftPanel.Width - StyleSettings.UtilityButton_Margin, StyleSettings.Panel_TopPosition);
                    _RightPanel.Position = new Vector2((width / 2) + StyleSettings.UtilityButton_Margin, StyleSettings.Panel_TopPosition);
                }
                else
                {
                    // Centred and stacked.
                    _LeftPanel.Position = new Vector2((width / 2) - (_LeftPanel.Width / 2), StyleSettings.Panel_TopPosition);
                    _RightPanel.Position = new Vector2((width / 2) - (_RightPanel.Width / 2), _LeftPanel.Position.Y + _LeftPanel.Height + 20);
                }
            }

            // Runs whether or not the panels moved.
            base.CalculateRotatedPositions(_InPortraitMode, force);
        }

        private void PopulateButtonsAndData()
        {
            if (_SystemConfigCopy == null)
                return;

            TextBoxButtons[(int)TextButtons.BindAddress].Text = _SystemConfigCopy.NetworkBindAddress;
            ((ToggleOptionsFieldButton)TextBoxButtons[(int)TextButtons.MulticastOnlyBind]).SetSelectedOption(_SystemConfigCopy.MulticastOnlyBind.ToString());
            TextBoxButtons[(int)TextButtons.BroadcastTTL].Text = _SystemConfigCopy.BroadcastTTL.ToString();
            TextBoxButtons[(int)TextButtons.MulticastTTL].Text = _SystemConfigCopy.MulticastTTL.ToString();
            ((ToggleOptionsFieldButton)TextBoxButtons[(int)TextButtons.UseEncryption]).SetSelectedOption(_SystemConfigCopy.UseEncryption.ToString());
            // An empty or unknown algorithm shows the first option, AES, which is also what the
            // event items fall back to.
            ((ToggleOptionsFieldButton)TextBoxButtons[(int)TextButtons.EncryptionAlgorithm]).SetSelectedOption(_SystemConfigCopy.EncryptionAlgorithm);
            TextBoxButtons[(int)TextButtons.EncryptionKey].Text = _SystemConfigCopy.EncryptionKey;
        }

        protected override ContentItem.TextComponent CreateNewLabel(Vector2 position, int width, int height, string text, CenterMode alignment, Color fontcolor, bool visible = true, bool wordWrap = false, bool bold = false)
        {
            // Bold is always dropped, and the font is 80% of the row height, e.g. 30 gives 24.
            ContentItem.TextComponent tc = base.CreateNewLabel(position, width, height, text, alignment, fontcolor, visible, wordWrap, false);
            tc.FontSize = ((float)height * 0.8f);
            return tc;
        }
        #endregion Constructor

        /// <summary>
        /// Add and both AddComponent overloads reload, so however the menu is shown it starts from
        /// the handler's config.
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
        /// Every show starts again from the handler's current config; unsaved edits are dropped.
        /// </summary>
        private void ReloadSystemConfigAndButtons()
        {
            this.Reset();
            _SystemConfigCopy = SystemCfgHandler.GetNewWorkingCopy() as CommonShared.SystemConfig;
            PopulateButtonsAndData();
        }

        public override void OnBackButtonClicked()
        {
            // A change reported for the working copy's hash asks whether to save or discard.
            // Otherwise the menu leaves at once.
            if (SystemCfgHandler.CheckForChange(_SystemConfigCopy.GetSystemConfigHash()))
            {
                ShowExitWarning();
            }
            else
            {
                Exited = true;
                _SelectionMade = false;
                GameInterface.NavigationManager.RemoveMenu(this, false);
            }
        }

        private void OnTextFieldPressed(TextButtons pressed)
        {
            InputFieldButton currentBtn = TextBoxButtons[(int)pressed];
            string title = "Network Bind Address";
            string description = "Enter the IP address of the adapter to bind to, or Any";
            KeyboardTypes type = KeyboardTypes.TEXT;
            switch (pressed)
            {
                case TextButtons.BroadcastTTL:
                    title = "Broadcast TTL";
                    description = "Enter the time to live of broadcast messages (positive whole number)";
                    type = KeyboardTypes.NUMBER;
                    break;
                case TextButtons.MulticastTTL:
                    title = "Multicast TTL";
                    description = "Enter the time to live of multicast messages (positive whole number)";
                    type = KeyboardTypes.NUMBER;
                    break;
                case TextButtons.EncryptionKey:
                    title = "Encryption Key";
                    description = "Enter the key used to encrypt network event messages";
                    break;
            }

            // Set before the keyboard opens, because KeyBoardCallBack reads it to know which field
            // the input belongs to.
            LastPressedButton = pressed;
            if (keyboard.ShowKeyBoard(new CallBack(KeyBoardCallBack), currentBtn, currentBtn, title, description, currentBtn.Text, string.Empty, type))
            {
                // Input stays blocked only when the keyboard actually opened.
                BlocksInput = true;
            }
        }

        private void OnTogglePressed(TextButtons pressed)
        {
            ToggleOptionsFieldButton toggle = (ToggleOptionsFieldButton)TextBoxButtons[(int)pressed];
            LastPressedButton = pressed;
            // The selection moves first, so the reads below see the new option.
            toggle.ToggleSelectedOption();
            // The working copy follows the toggle's new selection.
            switch (pressed)
            {
                case TextButtons.MulticastOnlyBind:
                    // The result is written straight into the config field through out. On a
                    // failed parse bool.TryParse stores false.
                    bool.TryParse(toggle.GetSelectedOption(), out _SystemConfigCopy.MulticastOnlyBind);
                    break;
                case TextButtons.UseEncryption:
                    bool.TryParse(toggle.GetSelectedOption(), out _SystemConfigCopy.UseEncryption);
                    break;
                case TextButtons.EncryptionAlgorithm:
                    _SystemConfigCopy.EncryptionAlgorithm = toggle.GetSelectedOption();
                    break;
            }
        }

        private void KeyBoardCallBack()
        {
            // The keyboard hides on every callback, whether or not the input is used.
            keyboard.HideKeyBoard();
            // Empty input leaves the field and the working copy unchanged.
            if (!string.IsNullOrEmpty(keyboard.InputString) && LastPressedButton != TextButtons.NULL)
            {
                InputFieldButton field = TextBoxButtons[(int)LastPressedButton];
                int ttl;
                switch (LastPressedButton)
                {
                    case TextButtons.BindAddress:
                        _SystemConfigCopy.NetworkBindAddress = keyboard.InputString;
                        field.Text = _SystemConfigCopy.NetworkBindAddress;
                        break;
                    case TextButtons.BroadcastTTL:
                        // A value that is not a whole number keeps the previous TTL.
                        if (int.TryParse(keyboard.InputString, out ttl))
                        {
                            _SystemConfigCopy.BroadcastTTL = ttl;
                        }
                        // The field is redrawn from the copy, so rejected text does not stay on
                        // screen.
                        field.Text = _SystemConfigCopy.BroadcastTTL.ToString();
                        break;
                    case TextButtons.MulticastTTL:
                        if (int.TryParse(keyboard.InputString, out ttl))
                        {
                            _SystemConfigCopy.MulticastTTL = ttl;
                        }
                        field.Text = _SystemConfigCopy.MulticastTTL.ToString();
                        break;
                    case TextButtons.EncryptionKey:
                        _SystemConfigCopy.EncryptionKey = keyboard.InputString;
                        field.Text = _SystemConfigCopy.EncryptionKey;
                        break;
                }
            }
            // Cleared so a later callback without a new press changes nothing.
            LastPressedButton = TextButtons.NULL;
        }

        private void OnSavePressed(Keys X)
        {
            // Only the network fields go into the main config before it is saved and change
            // listeners are told.
            TransferRelevantSystemConfigInfo(_SystemConfigCopy, SystemCfgHandler.SystemConfigMain);
            SystemCfgHandler.SaveAndNotifyChanges();
            // A fresh copy makes the change check agree with what was just saved.
            _SystemConfigCopy = SystemCfgHandler.GetNewWorkingCopy() as CommonShared.SystemConfig;
            GameInterface.MyInterface.ShowDataSavedToast();
        }

        private void ShowExitWarning()
        {
            // The old dialog is disposed first, so only one dialog and one ExitCallback
            // subscription exist.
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

        private void ExitCallback(string btnText, int returnCode)
        {
            _Log.DebugFormat("ExitCallback, Return Code: {0}, button Text {1}", returnCode, btnText);
            // Button text is matched case-insensitively. Any other text only logs, and the menu
            // stays open.
            if (string.Compare(btnText, "Save", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // Saves before leaving, so the change check and the main config agree on exit.
                OnSavePressed(Keys.Enter);
                Exited = true;
                _SelectionMade = false;
                GameInterface.NavigationManager.RemoveMenu(this, false);
            }
            else if (string.Compare(btnText, "Discard", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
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
        /// Moves only the network fields from the working copy into the main config.
        /// </summary>
        internal static void TransferRelevantSystemConfigInfo(CommonShared.SystemConfig fromSys, CommonShared.SystemConfig toSys)
        {
            // A null on either side copies nothing. Settings outside the network fields in toSys
            // are never touched.
            if (fromSys == null || toSys == null)
                return;

            toSys.NetworkBindAddress = fromSys.NetworkBindAddress;
            toSys.MulticastOnlyBind = fromSys.MulticastOnlyBind;
            toSys.BroadcastTTL = fromSys.BroadcastTTL;
            toSys.MulticastTTL = fromSys.MulticastTTL;
            toSys.UseEncryption = fromSys.UseEncryption;
            toSys.EncryptionAlgorithm = fromSys.EncryptionAlgorithm;
            toSys.EncryptionKey = fromSys.EncryptionKey;
        }
    }
}
