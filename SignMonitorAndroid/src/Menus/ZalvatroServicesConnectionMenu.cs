/*
 * Runs a settings menu where the user edits service login details (company, hostname, username,
 * password) and a deployment ID on a working copy of the system configuration, then copies them
 * into the main configuration on save. Each text field opens one shared virtual keyboard and
 * records itself in _LastPressedButton, so KeyBoardCallBack knows which field and which config
 * property receive the typed string. Every time the menu is shown, the working copy is fetched
 * again and the fields are refilled, so unsaved edits from an earlier visit are dropped. A check
 * button ties the deployment ID to this device's hex hardware ID. A test button sends the current
 * working-copy credentials to a connection tester whose response fills a status label. Leaving
 * with unsaved changes opens a save/discard dialog instead of closing.
 */
using System;
using System.Collections.Generic;
using Common.Engine;
using Common.MenuCreation;
using CommonShared;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using static RENRORIX.Component.ButtonBase;
using RENRORIX;
using RENRORIX.Component;
using RENRORIX.ContentItem;
using RENRORIX.Contracts;

using System.Linq;
using System.Text;

namespace SignMonitor.Menus
{
    /// <summary>
    /// The menu holds two 400-wide panels: the left one has the login fields, the test button and
    /// the status label, and the right one has the deployment ID field and its checkbox.
    /// AdjustPanelPositions arranges the two panels side by side or stacked, depending on
    /// orientation.
    /// </summary>
    public class ZalvatroServicesConnectionMenu : MenuBase
    {
        #region Constants
        /// <summary>
        /// Enum values are used as indexes into _TextBoxButtons, so their order must match the list
        /// slots. Null (-1) means no keyboard entry is pending, and TotalTextbuttons (5) is the
        /// count used to size the list.
        /// </summary>
        private enum TextButtons
        {
            Null = -1,
            Company,
            Hostname,
            Username,
            Password,
            DeploymentId,
            TotalTextbuttons
        }
        /// <summary>
        /// Indexes into _UneditableLbls in the same way; TotalLabels is 1, so the list has a single
        /// slot.
        /// </summary>
        private enum UneditableLabels
        {
            TestConnection,
            TotalLabels
        }
        #endregion

        #region Member Variables
        // Buttons
        private readonly TestZalvaTroServicesConnection _TestZalvatroServices = new TestZalvaTroServicesConnection();
        /// <summary>
        /// Filled with null placeholders in the constructor so each field can be assigned by enum
        /// index rather than by insertion order.
        /// </summary>
        private readonly List<InputFieldButton> _TextBoxButtons = new List<InputFieldButton>();
        private readonly List<TextComponent> _UneditableLbls = new List<TextComponent>();

        /// <summary>
        /// True while the working copy's DeploymentId equals _UniqueDeviceId; it decides whether
        /// the checkbox shows its check icon and is flipped on each checkbox press.
        /// </summary>
        private bool _DeviceIdMatchesUniqueId;
        /// <summary>
        /// Lowercase hex form of the device's stored hardware ID; it stays null if the data store
        /// has no such item.
        /// </summary>
        private string _UniqueDeviceId;
        private readonly IconButton _DeploymentIdButton;
        /// <summary>
        /// Working copy that every edit writes into; the main configuration only changes when
        /// TransferRelevantSystemConfigInfo runs on save.
        /// </summary>
        private SystemConfig _SystemConfigCopy;
        private PopupWindow _WarningDialog;
        /// <summary>
        /// Records which field opened the keyboard so KeyBoardCallBack can route the result; it is
        /// set back to Null after every callback.
        /// </summary>
        private TextButtons _LastPressedButton = TextButtons.Null;
        private readonly VirtualKeyboard _Keyboard;

        private readonly IconButton _SaveButton;
        private readonly PanelScaler _LeftSide;
        private readonly PanelScaler _RightSide;
        /// <summary>
        /// Header height for the current orientation, filled in by AdjustPanelPositions and used to
        /// place the save button just below the header.
        /// </summary>
        private Vector2 _HeaderSize;
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor Of the Menu. Menu Is built with the passed in Panel as the base frame.
        /// </summary>
        /// <param name="serviceContainer"></param>
        /// <param name="parentScreen"></param>
        /// <param name="contentManager"></param>
        /// <param name="panel"></param>
        public ZalvatroServicesConnectionMenu(IPluginServices serviceContainer, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
            : base(serviceContainer, parentScreen, contentManager, panel, "Zalvatro Services Menu", 1920,
                1080, true)
        {
            PageHeader = "Zalvatro Services Configuration";
            PageHeaderColor = CustomColors.Header_Color;
            Depth = 0.75f;
            MenuBackgroundColor = CustomColors.Background_Light;

            _CustomExitLogic = true;

            // The `as` cast yields null if the handler returns another type, which is why the
            // handlers check _SystemConfigCopy before writing to it.
            _SystemConfigCopy = SystemCfgHandler.GetNewWorkingCopy() as SystemConfig;

            _Panel = new PanelScaler(parentScreen, _ContentManager, base.Scaler as PanelScaler, "Zalvatro Services Menu", 1920,
                1080);

            _Keyboard = new VirtualKeyboard(_Engine.MainAppScreen, _ContentManager, _Engine.MainAppScreen);

            // Five null slots, one per TextButtons value from Company to DeploymentId.
            for (int i = 0; i < (int) TextButtons.TotalTextbuttons; i++)
            {
                _TextBoxButtons.Add(null);
            }
            for (int i = 0; i < (int) UneditableLabels.TotalLabels; i++)
            {
                _UneditableLbls.Add(null);
            }

            // Both panels are 400 by 680 design units; their final positions are set later by
            // AdjustPanelPositions.
            _LeftSide = new PanelScaler(this, _ContentManager, panel, "ZalvaTro Services Connection Menu - Left Panel", 400, 680);
            _RightSide = new PanelScaler(this, _ContentManager, panel, "ZalvaTro Services Connection Menu - Right Panel", 400, 680);

            // Top-right placement: x is the panel width minus the margin and button width, and y
            // is the margin plus header height.
            _SaveButton = new IconButton("SAVE", this, _ContentManager, panel,
                new Vector2(panel.Width - (StyleSettings.UtilityButton_Margin + StyleSettings.UtilityButton_Size.X), StyleSettings.UtilityButton_Margin + _HeaderSize.Y),
                StyleSettings.UtilityButton_Size.X, StyleSettings.UtilityButton_Size.Y,
                OSButtonState.Normal, ButtonType.PushButton, GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture,
                GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture);

            // Save button 
            _SaveButton.SetUpButton("icon-save.xnb", "SAVE", StyleSettings.UtilityButton_ContentColor, StyleSettings.UtilityButton_ContentColor,
                StyleSettings.UtilityButton_TextHeightScale, StyleSettings.UtilityButton_IconGap, StyleSettings.UtilityButton_Padding,
                IconButton.ContentAlignment.CenterContent, Color.White, StyleSettings.UtilityButton_DownColor, true, true);
            // Saving copies the working copy into the main configuration; see OnSavePressed.
            _SaveButton.OnButtonReleased = OnSavePressed;
            _SaveButton.AddComponent(this);

            // Vertical gap placed between a label and its input field, and between a field and the
            // next label.
            var yPos = StyleSettings.Label_InputGap;

            // SECTION 1 -- TEXTBOXES
            var headerPosition = new Vector2(0, 94);
            
            // header section
            CreateNewLabel(_LeftSide, Vector2.Zero, 400, StyleSettings.Font_HeaderSize, "ZALVATRO Services Configuration", CenterMode.Stretch,
                CustomColors.Header_Color);
            // The subheader sits directly under the header, offset by one header font height.
            CreateNewLabel(_LeftSide, new Vector2(0,StyleSettings.Font_HeaderSize), 400, StyleSettings.Font_SubHeaderSize, 
                "Login information for ZALVATRO services.", CenterMode.Stretch, CustomColors.Sub_Header_Color);

            // Company Name
            CreateNewLabel(_LeftSide, headerPosition, 400, StyleSettings.Font_SubHeaderSize, "Company",
                CenterMode.MaintainWidth, CustomColors.Label_Color);
            // Fields are stacked from y = 94: the label sits at headerPosition, the input one
            // subheader height plus the gap below it, and the next label starts at the input's
            // bottom plus the gap. With font f, gap g and field height h, the first input sits at
            // 94+f+g and the next label at 94+f+g+h+g.
            _TextBoxButtons[(int)TextButtons.Company] = new InputFieldButton(this, _ContentManager, _LeftSide,
                TextButtons.Company.ToString(), new Vector2(headerPosition.X, headerPosition.Y + StyleSettings.Font_SubHeaderSize + yPos), 400,
                StyleSettings.InputField_Height,
                _FontName, string.Empty, 1, StyleSettings.Border_Radius, CustomColors.InputField_Border,
                CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.MaintainWidth, Keys.None, "ie. ZALVATRO")
            {
                FontSize = StyleSettings.Font_SubHeaderSize
            };
            // Each field's release handler opens the keyboard for that field only.
            _TextBoxButtons[(int)TextButtons.Company].OnButtonReleased = OnCompanyClick;

            // Hostname for zalvatro services
            headerPosition = new Vector2(headerPosition.X,
                _TextBoxButtons[(int) TextButtons.Company].Position.Y + _TextBoxButtons[(int) TextButtons.Company].Height + yPos);
            CreateNewLabel(_LeftSide, headerPosition, 400, StyleSettings.Font_SubHeaderSize, "Hostname", CenterMode.MaintainWidth, CustomColors.Label_Color);
            // The placeholder shows the expected URL shape when the field is empty.
            _TextBoxButtons[(int)TextButtons.Hostname] = new InputFieldButton(this, _ContentManager, _LeftSide,
                TextButtons.Hostname.ToString(), new Vector2(headerPosition.X, headerPosition.Y + StyleSettings.Font_SubHeaderSize + yPos), 400,
                StyleSettings.InputField_Height, _FontName, string.Empty, 1,
                StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font,
                CenterMode.MaintainWidth, Keys.None, "ie. http://[HOSTURLHERE]/fwiservices")
            {
                FontSize = StyleSettings.Font_SubHeaderSize
            };
            _TextBoxButtons[(int)TextButtons.Hostname].OnButtonReleased = OnHostnameClick;

            // Username
            headerPosition = new Vector2(headerPosition.X,
                _TextBoxButtons[(int)TextButtons.Hostname].Position.Y + _TextBoxButtons[(int)TextButtons.Hostname].Height + yPos);
            CreateNewLabel(_LeftSide, headerPosition, 400, StyleSettings.Font_SubHeaderSize, "Username", CenterMode.MaintainWidth,
                CustomColors.Label_Color);
            _TextBoxButtons[(int)TextButtons.Username] = new InputFieldButton(this, _ContentManager, _LeftSide,
                TextButtons.Username.ToString(), new Vector2(headerPosition.X, headerPosition.Y + StyleSettings.Font_SubHeaderSize + yPos), 400,
                StyleSettings.InputField_Height, _FontName, string.Empty, 1,
                StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background,
                CustomColors.InputField_Font, CenterMode.MaintainWidth, Keys.None, string.Empty)
            {
                FontSize = StyleSettings.Font_SubHeaderSize
            };
            _TextBoxButtons[(int)TextButtons.Username].OnButtonReleased = OnUsernameClick;

            // Password
            headerPosition = new Vector2(headerPosition.X,
                _TextBoxButtons[(int)TextButtons.Username].Position.Y + _TextBoxButtons[(int)TextButtons.Username].Height + yPos);
            CreateNewLabel(_LeftSide, headerPosition, 400, StyleSettings.Font_SubHeaderSize, "Password", CenterMode.MaintainWidth, CustomColors.Label_Color, true);
            // TextCensored hides the characters in the field; KeyBoardCallBack also masks what it
            // writes here.
            _TextBoxButtons[(int)TextButtons.Password] = new InputFieldButton(this, _ContentManager, _LeftSide,
                TextButtons.Password.ToString(), new Vector2(headerPosition.X, headerPosition.Y + StyleSettings.Font_SubHeaderSize + yPos), 400,
                StyleSettings.InputField_Height, _FontName, string.Empty, 1,
                StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font,
                CenterMode.MaintainWidth, Keys.None, string.Empty)
            {
                FontSize = StyleSettings.Font_SubHeaderSize,
                TextCensored = true
            };
            _TextBoxButtons[(int)TextButtons.Password].OnButtonReleased = OnPasswordClick;

            // Test button
            headerPosition = new Vector2(headerPosition.X,
                _TextBoxButtons[(int)TextButtons.Password].Position.Y + _TextBoxButtons[(int)TextButtons.Password].Height + yPos*2);
            // The 220x46 bordered background texture is reused for all four button states, so the
            // button looks the same when pressed.
            var testButtonBg = RoundedRectangle.CreateBorderedRectangle(_Engine.GraphicsDevice, 220, 46, 2, 1,
                CustomColors.DarkenColor(CustomColors.Info, 1), CustomColors.Info);
            var testButton = new IconButton("TEST", this, _ContentManager, _LeftSide, headerPosition, testButtonBg.Width, testButtonBg.Height,
                OSButtonState.Normal, ButtonType.PushButton, testButtonBg, testButtonBg, testButtonBg, testButtonBg);
            testButton.SetUpButton("icon-arrow.xnb", "TEST CONNECTION", Color.White, Color.White, 0.5f, 10, new Vector4(10), 
                IconButton.ContentAlignment.CenterContent, Color.White, CustomColors.DarkenColor(Color.White, 1), true, true);

            // Pressing the button sends the working-copy credentials, including unsaved edits, to
            // the tester.
            testButton.OnButtonReleased = OnTestConnectionPressed;

            // Connection status label, bottom of panel
            headerPosition = new Vector2(headerPosition.X, testButton.Position.Y + testButton.Height + yPos*2);
            testButton.AddComponent(this);

            // Kept in _UneditableLbls so PopulateButtonsAndData can reset it to "unverified" and
            // OnTestConnectResponse can show each result.
            _UneditableLbls[(int)UneditableLabels.TestConnection] = CreateNewLabel(_LeftSide, headerPosition, 400, StyleSettings.Font_SubHeaderSize,
                "<ZalvaTro Services Connection>", CenterMode.MaintainWidth, CustomColors.Label_Color, true, true, false);

            // SECTION 2 -- Network monitor SITE CONFIGURATION

            // header section
            headerPosition = new Vector2(0, 94);
            // The right panel restarts its layout from y = 94, independent of the left column.
            CreateNewLabel(_RightSide, Vector2.Zero, 400, StyleSettings.Font_HeaderSize, "Network Monitor Configuration", CenterMode.Stretch,
                CustomColors.Header_Color);
            CreateNewLabel(_RightSide, new Vector2(0, StyleSettings.Font_HeaderSize), 400, StyleSettings.Font_HeaderSize + 5, 
                "Get value from player properties in Content Manager. Leave blank to use Active Deployment name.", CenterMode.Stretch, CustomColors.Sub_Header_Color);
            
            // Deployment ID
            CreateNewLabel(_RightSide, headerPosition, 400, StyleSettings.Font_SubHeaderSize, "Deployment ID",
                CenterMode.MaintainWidth, CustomColors.Label_Color);
            _TextBoxButtons[(int)TextButtons.DeploymentId] = new InputFieldButton(this, _ContentManager, _RightSide,
                TextButtons.DeploymentId.ToString(), new Vector2(headerPosition.X, headerPosition.Y + StyleSettings.Font_SubHeaderSize + yPos), 400,
                StyleSettings.InputField_Height,
                _FontName, String.Empty, 1, StyleSettings.Border_Radius, CustomColors.InputField_Border,
                CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.MaintainWidth, Keys.None, "")
            {
                FontSize = StyleSettings.Font_SubHeaderSize
            };
            _TextBoxButtons[(int)TextButtons.DeploymentId].OnButtonReleased = OnDeploymentIdClick;
            
            // Use Device ID For Deployment ID
            headerPosition = new Vector2(headerPosition.X,
                _TextBoxButtons[(int)TextButtons.DeploymentId].Position.Y + _TextBoxButtons[(int)TextButtons.DeploymentId].Height + (yPos*2));

            // Extra subheader-height spacing before the checkbox section header.
            headerPosition.Y += StyleSettings.Font_SubHeaderSize;
            CreateNewLabel(_RightSide, headerPosition, 400, StyleSettings.Font_HeaderSize, "Use Machine Name as Deployment ID", CenterMode.Stretch,
                CustomColors.Header_Color);
            // The returned label's position becomes the anchor for the checkbox below it.
            headerPosition = CreateNewLabel(_RightSide, new Vector2(headerPosition.X, headerPosition.Y + StyleSettings.Font_HeaderSize), 400, StyleSettings.Font_SubHeaderSize,
                "Use the Unique ID name for this device as the Deployment ID.", CenterMode.Stretch, CustomColors.Sub_Header_Color).Position;

            // Use Device ID checkbox
            var deploymentIdButtunBg = RoundedRectangle.CreateBorderedRectangle(_Engine.GraphicsDevice, 50, 46, 2, 1,
                CustomColors.DarkenColor(Color.White, 1), Color.White);
            // The checkbox is placed 150 units right of the anchor and one subheader height plus
            // the gap below it; its state is shown only by hiding or showing the check icon.
            _DeploymentIdButton = new IconButton("Deployment ID", this, _ContentManager, _RightSide,
                new Vector2(headerPosition.X + 150,
                    headerPosition.Y + StyleSettings.Font_SubHeaderSize + yPos), deploymentIdButtunBg.Width,
                deploymentIdButtunBg.Height, OSButtonState.Normal, ButtonType.PushButton, deploymentIdButtunBg,
                deploymentIdButtunBg, deploymentIdButtunBg, deploymentIdButtunBg);
            // The empty text string leaves only the check icon as content, and
            // ToggleIconVisibility shows or hides it.
            _DeploymentIdButton.SetUpButton("icon-check.xnb", "", CustomColors.Text_Main_Dark, CustomColors.Text_Main_Dark,
                0.5f, 10, new Vector4(10), IconButton.ContentAlignment.CenterContent, Color.White,
                CustomColors.DarkenColor(Color.White, 1), true, true);
            _DeploymentIdButton.OnButtonReleased = OnDeploymentIdPressed;
            _DeploymentIdButton.AddComponent(this);

            // Add Components
            foreach (var button in _TextBoxButtons)
            {
                // All five fields are attached here, after they have been built and positioned.
                button.AddComponent(this);
            }
            
            // Only moves the panels when force is set and _Initialized is true; the orientation
            // field is stored either way.
            AdjustPanelPositions(_InPortraitMode, true);
            // These three flags are set on the menu as it is built.
            BlocksDraw = true;
            BlocksInput = true;
            BlocksUpdate = true;

            // Every test response is written straight into the status label.
            _TestZalvatroServices.OnTestConnectionResponse += OnTestConnectResponse;
            // The device ID is read once here; later checks compare DeploymentId against this
            // cached value.
            GetUniqueDeviceId();
        }

        /// <summary>
        /// Looks up the "UniqueDeviceID" item in the global data store. If the store or the item is
        /// missing, _UniqueDeviceId keeps its current value. If the payload is not a byte array,
        /// the cast gives null and the ID becomes an empty string.
        /// </summary>
        private void GetUniqueDeviceId()
        {
            IDSItem item;
            var dataStore = _PluginServices.GlobalServiceContainer.GetService<IDataStore>();
            if (dataStore != null && dataStore.GetItem("UniqueDeviceID", out item, false) && item != null)
            {
                var bytes = item.Payload as byte[];
                _UniqueDeviceId = GetUniqueHardwareIdAsString(bytes);
            }
        }
        /// <summary>
        /// Turns the bytes into lowercase hex without dashes, so bytes 0x0A,0xFF become "0aff".
        /// With 16 bytes (32 hex chars) whose last 8 bytes are all zero, only the first 16 chars
        /// are returned. A null array returns an empty string.
        /// </summary>
        public string GetUniqueHardwareIdAsString(byte[] deviceIdBytes)
        {
            var retString = string.Empty;
            if (deviceIdBytes != null)
            {
                // Convert to a hex string
                retString = BitConverter.ToString(deviceIdBytes).Replace("-", "").ToLower();
                // Determine if the last 8 bytes are "0000000000000000", which should be NULL
                ulong lastnum;
                // The tail is parsed as a decimal number, so it only counts as zero when all
                // sixteen chars are '0'. A tail that contains hex letters such as 'a' fails to
                // parse, and the full string is kept.
                if (retString.Length >= 32 && ulong.TryParse(retString.Substring(16, 16), out lastnum) && lastnum == 0)
                {
                    // Rebuild it to the 16 byte hex string representation
                    retString = retString.Substring(0, 16);
                }
            }
            return retString;
        }

        private void OnDeploymentIdPressed(Keys k)
        {
            // Flips the flag first, then applies it to both the field and the working copy.
            _DeviceIdMatchesUniqueId = !_DeviceIdMatchesUniqueId;
            AdjustDeploymentIdButton(_DeviceIdMatchesUniqueId);
         }

        /// <summary>
        /// When enabled, copies _UniqueDeviceId into both the displayed field and the working
        /// copy's DeploymentId. When disabled, sets both to empty, which the right panel's hint
        /// text treats as "use the active deployment name". Does nothing while the working copy is
        /// null.
        /// </summary>
        private void AdjustDeploymentIdButton(bool enabled)
        {
            if (_SystemConfigCopy != null)
            {
                if (enabled)
                {
                    if (_DeploymentIdButton != null)
                    {
                        _DeploymentIdButton.ToggleIconVisibility(true);
                    }
                    _TextBoxButtons[(int) TextButtons.DeploymentId].Text = _UniqueDeviceId;
                    _SystemConfigCopy.DeploymentId = _UniqueDeviceId;
                }
                else
                {
                    if (_DeploymentIdButton != null)
                    {
                        _DeploymentIdButton.ToggleIconVisibility(false);
                    }
                    _TextBoxButtons[(int)TextButtons.DeploymentId].Text = string.Empty;
                    _SystemConfigCopy.DeploymentId = string.Empty;
                }
            }
        }

        /// <summary>
        /// Panels are moved first, then the base handles its own rotation using the orientation
        /// that AdjustPanelPositions just stored.
        /// </summary>
        public override void CalculateRotatedPositions(bool portraitMode, bool force)
        {
            AdjustPanelPositions(portraitMode, force);
            base.CalculateRotatedPositions(_InPortraitMode, force);
        }

        /// <summary>
        /// Positions Panels within the margins of the base panel. Fires in CalculateRotated positions
        /// </summary>
        /// <param name="portraitMode"></param>
        private void AdjustPanelPositions(bool portraitMode, bool force)
        {
            // Stored before the force check so the base call in CalculateRotatedPositions sees the
            // new orientation even when no repositioning happens.
            _InPortraitMode = portraitMode; // set up _InPortraitMode for use within this method.
            
            // Calculate Panel Positions, calculation is method based, so NO call to base necessary.
            if(force && _Initialized)
            {
                // Width comes from the landscape or portrait size and drives the save button's x
                // and the portrait centring.
                int width = Size_LandScape.X;
                if (_InPortraitMode)
                {
                    width = Size_Portrait.X;
                }
                _HeaderSize = GameInterface.MyInterface.GetHeaderSize(_InPortraitMode);
                _SaveButton.Position = new Vector2(width - (StyleSettings.UtilityButton_Margin + StyleSettings.UtilityButton_Size.X), StyleSettings.UtilityButton_Margin + _HeaderSize.Y);


                // In landscape the 400-wide panels sit at fixed x 544 and 976, leaving a 32-unit
                // gap between them (544+400=944).
                if (!InPortraitMode)
                {
                    _LeftSide.Position = new Vector2(544, StyleSettings.Panel_TopPosition);
                    _RightSide.Position = new Vector2(976, StyleSettings.Panel_TopPosition);
                }
                else
                {
                    // In portrait the left panel is centred (width 1080 gives 540-200=340) and the
                    // right panel is stacked under it with small spacing.
                    _LeftSide.Position = new Vector2(width/2 - _LeftSide.Width/2, StyleSettings.Panel_TopPosition);
                    _RightSide.Position = new Vector2(_LeftSide.Position.X,
                        _LeftSide.Position.Y + _LeftSide.Height + StyleSettings.General_Spacing_Small);
                }
            }
        }

        /// <summary>
        /// Copies the working copy's values into the fields. The password field shows a fixed
        /// "****" mask rather than the stored value. The check flag is recomputed by comparing
        /// DeploymentId with _UniqueDeviceId as strings.
        /// </summary>
        private void PopulateButtonsAndData()
        {
            if (_TextBoxButtons != null)
            {
                if (_SystemConfigCopy != null)
                {
                    _TextBoxButtons[(int)TextButtons.Company].Text = _SystemConfigCopy.ZalvatroServicesConnectionProperties.Company;
                    _TextBoxButtons[(int)TextButtons.Hostname].Text = _SystemConfigCopy.ZalvatroServicesConnectionProperties.Hostname;
                    _TextBoxButtons[(int)TextButtons.Username].Text = _SystemConfigCopy.ZalvatroServicesConnectionProperties.Username;
                    _TextBoxButtons[(int)TextButtons.Password].Text = "****";
                    // Default Unverified Label
                    _UneditableLbls[(int)UneditableLabels.TestConnection].Text = "unverified";

                    _TextBoxButtons[(int)TextButtons.DeploymentId].Text = _SystemConfigCopy.DeploymentId;
                    _DeviceIdMatchesUniqueId = _SystemConfigCopy.DeploymentId == _UniqueDeviceId;
                    if (_DeploymentIdButton != null)
                    {
                        _DeploymentIdButton.ToggleIconVisibility(_DeviceIdMatchesUniqueId);
                    }
                }
            }
        }
        
        /// <summary>
        /// Creates a new label with prescribed settings.
        /// </summary>
        /// <param name="position">Position of label</param>
        /// <param name="width">Self explanatory.</param>
        /// <param name="height">Self explanatory.</param>
        /// <param name="text">Text to be displayed on label.</param>
        /// <param name="alignment">Alignment of content IN label.</param>
        /// <param name="visible">Visibility flag.</param>
        /// <param name="fontcolor">Font color Color.</param>
        /// <param name="wordWrap">Bool flag if content wraps to fit text.</param>
        /// <returns>Text Component containing provided settings.</returns>
        protected override TextComponent CreateNewLabel(Vector2 position, int width, int height, string text,
            CenterMode alignment, Color fontcolor, bool visible = true, bool wordWrap = true, bool bold = false)
        {
            // Builds a transparent-background label on the menu's Panel with a font size of 80% of
            // the height, so a height of 40 gives a 32-point font.
            return new TextComponent(this, _ContentManager, Panel)
            {
                BackgroundColor = Color.Transparent,
                ScreenComponentColor = fontcolor,
                Depth = Depth,
                FontName = _FontName,
                Height = height,
                Width = width,
                Position = position,
                TextCenterMode = alignment,
                FontSize = height * .80f,
                Text = text
            };
        }
        #endregion
                
        /// <summary>
        /// This virtual/override is on all code called when we show the current menu page
        /// </summary>
        public override void Add()
        {
            // Reloads before the base shows the menu, so the fields reflect the current saved
            // configuration.
            ReloadSystemConfigAndButtons();
            base.Add();
        }

        public override bool AddComponent()
        {
            // Same reload as Add, for when the menu is attached as a component.
            ReloadSystemConfigAndButtons();
            return base.AddComponent();
        }
        
        public override bool AddComponent(GameScreen parent)
        {
            ReloadSystemConfigAndButtons();
            return base.AddComponent(parent);
        }

        /// <summary>
        /// Discards any unsaved working copy: it resets the screen, fetches a new copy and
        /// repopulates the fields from it, so the fields match the fresh copy.
        /// </summary>
        private void ReloadSystemConfigAndButtons()
        {
            // force a reset of all screen and script elements
            Reset();
            _SystemConfigCopy = SystemCfgHandler.GetNewWorkingCopy() as SystemConfig;
            PopulateButtonsAndData();
        }

        #region Button Methods
        /// <summary>
        /// Pressed Callback for Company textbox button. Verifies that a copy has been created (something may fail) 
        /// and calls to display keyboard for input.
        /// </summary>
        /// <param name="k">Keyboard Key pressed (ignored)</param>
        private void OnCompanyClick(Keys k)
        {
            // Ensure that all setup is completed and valid.
            if (_SystemConfigCopy == null) { return; }
            // Recorded before the keyboard opens so the Enter callback writes the result into
            // Company.
            _LastPressedButton = TextButtons.Company;
            // Set up virtual keyboard and then show it.
            _Keyboard.ShowKeyBoard(KeyBoardCallBack, _TextBoxButtons[(int)TextButtons.Company],
                   _TextBoxButtons[(int)TextButtons.Company], "Company", "Enter the Company name for zalvatro service connection", _TextBoxButtons[(int)TextButtons.Company].Text,
                   _TextBoxButtons[(int)TextButtons.Company].PlaceHolderText, KeyboardTypes.TextBox_Words);
        }

        /// <summary>
        /// Pressed Callback for Hostname textbox button. calls to display keyboard for input.
        /// </summary>
        /// <param name="k">Keyboard Key pressed (ignored)</param>
        private void OnHostnameClick(Keys k)
        {
            // Unlike Company, this handler does not check the working copy; KeyBoardCallBack still
            // checks it before writing.
            _LastPressedButton = TextButtons.Hostname;
            // Set up virtual keyboard and then show it.
            _Keyboard.ShowKeyBoard(KeyBoardCallBack, _TextBoxButtons[(int)TextButtons.Hostname],
                   _TextBoxButtons[(int)TextButtons.Hostname], "Hostname", "Enter the URL to zalvatro services (http://www.services-host.example/fwiservices)", _TextBoxButtons[(int)TextButtons.Hostname].Text,
                   _TextBoxButtons[(int)TextButtons.Hostname].PlaceHolderText, KeyboardTypes.TextBox_Words);
        }


        /// <summary>
        /// Pressed Callback for Username textbox button. calls to display keyboard for input.
        /// </summary>
        /// <param name="k">Keyboard Key pressed (ignored)</param>
        private void OnUsernameClick(Keys k)
        {
            // The keyboard starts with the field's current text and an empty placeholder.
            _LastPressedButton = TextButtons.Username;
            // Set up virtual keyboard and then show it.
            _Keyboard.ShowKeyBoard(KeyBoardCallBack, _TextBoxButtons[(int)TextButtons.Username],
                   _TextBoxButtons[(int)TextButtons.Username], "Username", "Enter the Username", _TextBoxButtons[(int)TextButtons.Username].Text,
                   "", KeyboardTypes.TextBox_Words);
        }

        /// <summary>
        /// Pressed Callback for Password textbox button. calls to display keyboard for input.
        /// </summary>
        /// <param name="k">Keyboard Key pressed (ignored)</param>
        private void OnPasswordClick(Keys k)
        {
            // The keyboard starts empty instead of showing the current masked text, so the user
            // always types the full password again.
            _LastPressedButton = TextButtons.Password;
            // Set up virtual keyboard and then show it.
            _Keyboard.ShowKeyBoard(KeyBoardCallBack, _TextBoxButtons[(int)TextButtons.Password],
                   _TextBoxButtons[(int)TextButtons.Password], "Password", "Enter a valid (non encrypted) password.", "",
                   "", KeyboardTypes.TextBox_Words);
        }
        

        /// <summary>
        /// Back button pressed handler.
        /// </summary>
        public override void OnBackButtonClicked()
        {
            // The hash of the working copy is compared with the saved configuration. If it
            // differs, a save/discard dialog opens and the menu stays open until the user chooses.
            if (SystemCfgHandler.CheckForChange(_SystemConfigCopy.GetSystemConfigHash()))
            {
                ShowExitWarning();
                return;
            }
            // With no changes, any running connection test is stopped before the menu is marked
            // exited and removed.
            _TestZalvatroServices.StopTestConnection();
            Exited = true;
            _SelectionMade = false;
            Remove();
        }
        /// <summary>
        /// Save Button pressed Handler, saves info and shows a saved notification.
        /// </summary>
        /// <param name="x"></param>
        private void OnSavePressed(Keys x)
        {
            // Only the five edited values are copied into the main configuration before it is
            // saved and the toast is shown.
            TransferRelevantSystemConfigInfo(_SystemConfigCopy, SystemCfgHandler.SystemConfigMain);
            SystemCfgHandler.SaveAndNotifyChanges();
            GameInterface.MyInterface.ShowDataSavedToast();
        }
        private void OnDeploymentIdClick(Keys k)
        {
            // This field uses the Rotations keyboard layout rather than the word layout used by
            // the login fields.
            _LastPressedButton = TextButtons.DeploymentId;
            // Set up virtual keyboard and then show it.
            _Keyboard.ShowKeyBoard(KeyBoardCallBack, _TextBoxButtons[(int)TextButtons.DeploymentId],
                   _TextBoxButtons[(int)TextButtons.DeploymentId], "Deployment ID", "Used to match a player in the network tree within Content Manager",
                   _TextBoxButtons[(int)TextButtons.DeploymentId].Text, string.Empty, KeyboardTypes.Rotations);
        }

        /// <summary>
        /// Callback called when hitting Enter on the Virtual keyboard.
        /// </summary>
        private void KeyBoardCallBack()
        {
            // Hides the keyboard first, then writes the typed text to both the field and the
            // working copy for whichever field was last pressed. _LastPressedButton is reset even
            // when the working copy is null, so a stale value never routes a later entry.
            _Keyboard.HideKeyBoard();
            if (_SystemConfigCopy != null)
            {
                switch (_LastPressedButton)
                {
                    case TextButtons.Company:
                        var company = _Keyboard.InputString;
                        _TextBoxButtons[(int)TextButtons.Company].Text = company;
                        _SystemConfigCopy.ZalvatroServicesConnectionProperties.Company = company;
                        break;
                    case TextButtons.Hostname:
                        var hostname = _Keyboard.InputString;
                        _TextBoxButtons[(int)TextButtons.Hostname].Text = hostname;
                        _SystemConfigCopy.ZalvatroServicesConnectionProperties.Hostname = hostname;
                        break;
                    case TextButtons.Username:
                        var username = _Keyboard.InputString;
                        _TextBoxButtons[(int)TextButtons.Username].Text = username;
                        _SystemConfigCopy.ZalvatroServicesConnectionProperties.Username = username;
                        break;
                    case TextButtons.Password:
                        var password = _Keyboard.InputString;
                        // A blank or whitespace entry is shown as typed. Any other entry is shown
                        // as one '*' per character, so "abc" appears as "***", while the plain
                        // text is stored in the working copy.
                        if (string.IsNullOrWhiteSpace(password))
                        {
                            _TextBoxButtons[(int)TextButtons.Password].Text = password;
                        }
                        else
                        {
                            var stringBuilder = new StringBuilder();
                            for (int i = 0; i < password.Length; i++)
                            {
                                stringBuilder.Append('*');
                            }
                            _TextBoxButtons[(int)TextButtons.Password].Text = stringBuilder.ToString();
                        }
                        _SystemConfigCopy.ZalvatroServicesConnectionProperties.Password = password;
                        break;
                    case TextButtons.DeploymentId:
                        // The typed deployment ID is stored as is. Recomputing the flag ticks the
                        // checkbox when the typed value happens to equal the device ID.
                        var fileName = _Keyboard.InputString;
                        _TextBoxButtons[(int)TextButtons.DeploymentId].Text = fileName;
                        _SystemConfigCopy.DeploymentId = fileName;
                        _DeviceIdMatchesUniqueId = _SystemConfigCopy.DeploymentId == _UniqueDeviceId;
                        if (_DeploymentIdButton != null)
                        {
                            _DeploymentIdButton.ToggleIconVisibility(_DeviceIdMatchesUniqueId);
                        }
                        break;
                }
            }
            _LastPressedButton = TextButtons.Null;
        }

        #region TestButtons
        /// <summary>
        /// Test connection pressed handler copies information into the object and start the sendPing that sends the
        /// actual ping using the correct object.
        /// </summary>
        /// <param name="k"></param>
        private void OnTestConnectionPressed(Keys k)
        {
            // The tester gets the working copy's values, so unsaved edits can be tested before
            // saving.
            _TestZalvatroServices.Company = _SystemConfigCopy.ZalvatroServicesConnectionProperties.Company;
            _TestZalvatroServices.UserName = _SystemConfigCopy.ZalvatroServicesConnectionProperties.Username;
            _TestZalvatroServices.Password = _SystemConfigCopy.ZalvatroServicesConnectionProperties.Password;
            _TestZalvatroServices.Url = _SystemConfigCopy.ZalvatroServicesConnectionProperties.Hostname;
            // The result comes back through OnTestConnectResponse, which was subscribed in the
            // constructor.
            _TestZalvatroServices.StartTestConnection();
        }
                
        #endregion
        #endregion
        #region SavedExitCallbacks
        /// <summary>
        /// Exit Callback. Determines what to do with the warning pop-up Save/Discard/OK window on exit.
        /// </summary>
        /// <param name="btnText">The text of the button pressed.</param>
        /// <param name="returnCode">Value of the button pressed.</param>
        private void ExitCallback(string btnText, int returnCode)
        {
            // Matches the pressed button's text case-insensitively. "Save" saves and then exits,
            // "Discard" exits without saving, and any other text is only logged, leaving the menu
            // open.
            _Log.DebugFormat("ExitCallback, Return Code: {0}, button Text {1}", returnCode, btnText);
            switch (string.Compare(btnText, "Save", StringComparison.InvariantCultureIgnoreCase))
            {
                case 0:
                    _Log.Debug("Save Deployment Changes");
                    // Saving runs before Remove, so the main configuration is written while the
                    // working copy still exists.
                    OnSavePressed(Keys.Enter); // Save Now.
                    Exited = true; // Send to base Class to exit.
                    _SelectionMade = false; // Show Popup on Exit
                    Remove(); // Call Remove.
                    return; // done block.
            }
            switch (string.Compare(btnText, "Discard", StringComparison.InvariantCultureIgnoreCase))
            {
                case 0:
                    _Log.Debug("Discard selected");
                    Exited = true; // Send to base Class to exit.
                    _SelectionMade = false; // Show Popup on Exit
                    Remove(); // Call Remove.
                    return; // Done block.
            }

            _Log.DebugFormat("Unknown return code: {0}", returnCode);
        }
        /// <summary>
        /// Opens a pop-up with option to save/discard.
        /// </summary>
        private void ShowExitWarning()
        {
            // Any earlier dialog is hidden and disposed first, so only one dialog with one
            // ExitCallback subscription is live at a time.
            if (_WarningDialog != null) // remove previous warning dialog instance
            {
                _WarningDialog.Visible = false;
                _WarningDialog.Dispose();
                _WarningDialog = null;
            }
            // The new dialog routes its button choice to ExitCallback, then its content is loaded
            // and it is shown.
            _WarningDialog = PopupWindowHelper.CreateSaveDiscardWindow(this);
            _WarningDialog.Callback += ExitCallback;
            _WarningDialog.LoadContent();
            _WarningDialog.Show();
        }

        #endregion

        /// <summary>
        /// Copies the four connection properties and the deployment ID from one configuration to
        /// another. If either configuration is null, nothing is copied.
        /// </summary>
        private void TransferRelevantSystemConfigInfo(SystemConfig fromSys, SystemConfig toSys)
        {
            if (fromSys == null || toSys == null)
            {
                return;
            }
            toSys.ZalvatroServicesConnectionProperties.Company = fromSys.ZalvatroServicesConnectionProperties.Company;
            toSys.ZalvatroServicesConnectionProperties.Username = fromSys.ZalvatroServicesConnectionProperties.Username;
            toSys.ZalvatroServicesConnectionProperties.Password = fromSys.ZalvatroServicesConnectionProperties.Password;
            toSys.ZalvatroServicesConnectionProperties.Hostname = fromSys.ZalvatroServicesConnectionProperties.Hostname;
            toSys.DeploymentId = fromSys.DeploymentId;
        }
        private void OnTestConnectResponse(string response)
        {
            // The tester's response string is shown verbatim, replacing "unverified" or the
            // previous result.
            _UneditableLbls[(int)UneditableLabels.TestConnection].Text = response;
        }
    }

}
