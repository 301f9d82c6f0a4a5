/*
 * Provides a full-screen menu for editing logging settings: three logger panels (layout, level,
 * root directory, type and a delete-all button) and three option panels for file size and backups,
 * directory limits and upload intervals. Each time the menu is added, a fresh working copy of the
 * system configuration is taken and its values are pushed into the fields. Keyboard and toggle
 * handlers validate input and write accepted values back into that copy. LastPressedButton links
 * the field that opened the on-screen keyboard to KeyBoardCallBack, which dispatches to the
 * matching setter. Saving copies the logger-related values into the main configuration, persists
 * them, and offers a restart when the configuration hash showed a change. Leaving with unsaved
 * changes prompts the user to save or discard.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using Common.MenuCreation;
using CommonShared;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using RENRORIX;
using RENRORIX.Component;
using RENRORIX.ContentItem;
using RENRORIX.Contracts;

#endregion Using Directives

namespace SystemConfig
{
    #region Classes

    #region Public Classes
    /// <summary>
    ///     Menu for viewing and editing the logger configuration
    /// </summary>
    public class LoggerConfigMenu : MenuBase
    {
        /// <summary>
        /// Indices into TextBoxButtons. The first twelve members must stay in four-member blocks
        /// (Layout, Level, LogRoot, LogType) ordered like LogOrder, because the constructor
        /// computes slots as 4 * logger + offset. For example, ProofOfPlay (1) with offset 2 gives
        /// slot 6, which is ProofOfPlay_LogRoot.
        /// </summary>
        enum TextButtons
        {
            /// <summary>
            /// Marks that no field has a pending keyboard or toggle press. Being -1, it lies
            /// outside every valid list slot.
            /// </summary>
            NULL = -1,
            Debug_Layout,
            Debug_Level,
            Debug_LogRoot,
            Debug_LogType,
            ProofOfPlay_Layout,
            ProofOfPlay_Level,
            ProofOfPlay_LogRoot,
            ProofOfPlay_LogType,
            ReportData_Layout,
            ReportData_Level,
            ReportData_LogRoot,
            ReportData_LogType,
            LogMaxSize,
            LogMaxBackups,
            LogAgeLimitDays,
            LogDirectorySizeLimit,
            LogDirectorySizeUnits,
            LogUploadInterval,
            StatusUploadInterval,
            /// <summary>
            /// Count of the real members (19), used to pre-size TextBoxButtons; it must stay last.
            /// </summary>
            TOTALTEXTBUTTONS
        }

        /// <summary>
        /// Logger order shared by the panels, the constructor's loop counter and _DeleteButtons,
        /// whose entries are added in this order.
        /// </summary>
        enum LogOrder
        {
            Debug,
            ProofOfPlay,
            ReportData,
            /// <summary>
            /// Number of loggers (3). LogMaxSize (12) divided by this gives the block width of 4
            /// used for the per-logger slots.
            /// </summary>
            TOTAL_LOGS
        };

        /// <summary>
        /// Used as a millisecond value in two ways. It is the floor for the status interval, and it
        /// is the milliseconds-per-second factor when minutes are converted, so minutes * 60 * 1000
        /// gives milliseconds.
        /// </summary>
        private const int MIN_STATUS_UPLOAD_INTERVAL = 1000;

        /// <summary>
        /// Working copy that every handler edits. It is compared by hash against the main
        /// configuration, transferred into it only on save, and replaced by a new copy on every
        /// Add.
        /// </summary>
        private CommonShared.SystemConfig _SystemConfigCopy = null;
        /// <summary>
        /// Single popup reused for the delete confirmation, the restart prompt and the
        /// save-or-discard prompt. Whichever dialog exists is hidden and disposed before a new one
        /// is created, so only one is alive at a time.
        /// </summary>
        private PopupWindow _WarningDialog;
        /// <summary>
        /// Indexed by TextButtons, so slot position, not insertion order, decides which control is
        /// which. It holds both plain input fields and ToggleOptionsFieldButton instances, which
        /// callers cast back when they need toggle behaviour.
        /// </summary>
        List<InputFieldButton> TextBoxButtons = new List<InputFieldButton>();
        List<TextComponent> UneditableButtons = new List<TextComponent>();
        List<OnScreenButton> LoggerConfigButtons = new List<OnScreenButton>();
        /// <summary>
        /// Every label created in the constructor; all of them are attached to the menu in one pass
        /// once creation is finished.
        /// </summary>
        List<TextComponent> Lbls = new List<TextComponent>();
        VirtualKeyboard keyboard;
        /// <summary>
        /// Set by the handler that opens the keyboard or toggle, so KeyBoardCallBack knows which
        /// setter to run. It is reset to NULL once the callback finishes.
        /// </summary>
        TextButtons LastPressedButton = TextButtons.NULL;

        private IconButton _SaveButton;
        private PanelScaler _DebugPanel, _PopPanel, _ReportDataPanel;
        private PanelScaler _FileOptionsPanel, _DirectoryOptionsPanel, _UploadOptionsPanel;
        /// <summary>
        /// One delete button per logger, in LogOrder order. AdjustDeleteButtonPositions relies on
        /// that order to pair each button with its logger's fields.
        /// </summary>
        private List<IconButton> _DeleteButtons = new List<IconButton>();
        /// <summary>
        /// Log family name chosen in OnLogDeletebutton and consumed by DeleteLog once the
        /// confirmation returns. An empty value means there is nothing to delete.
        /// </summary>
        private string _LastLogDeleteString;
        /// <summary>
        /// True only while the restart prompt opened by OnSavePressed is up. ExitCallback reads it
        /// to keep the menu open.
        /// </summary>
        private bool _ShowWarningDialog = false;

        #region Constructors

        /// <summary>
        ///     Create the Menu object
        /// </summary>
        /// <param name="serviceContainer">The Plugin Services for getting access to the larger game</param>
        /// <param name="parentScreen"></param>
        /// <param name="contentManager">The content Manager</param>
        /// <param name="panel">The panel that the menu should use for drawing</param>
        public LoggerConfigMenu(
                IPluginServices serviceContainer,
                IGameScreen parentScreen,
                IMCPContentMgr contentManager,
                PanelScaler panel)
                : base(serviceContainer, parentScreen, contentManager, panel,
                "Logger Congfiguration Menu", 1920, 1080, true)
        {
            // set the colors
            MenuBackgroundColor = CustomColors.Background_Light;


            _CustomExitLogic = true;

            // Initial working copy. Add and both AddComponent overloads replace it with a fresh
            // one before the fields are filled, so this copy only serves construction.
            _SystemConfigCopy = SystemCfgHandler.GetNewWorkingCopy() as CommonShared.SystemConfig;
            //Let's create our panel
            _Panel = new PanelScaler(parentScreen, _ContentManager, Scaler as PanelScaler,
                "Logger Congfiguration", 1920, 1080);


            // One keyboard instance serves every text field. Each handler passes the shared
            // callback along with its own target field and prompt text.
            keyboard = new VirtualKeyboard(_Engine.MainAppScreen,
                    _ContentManager, _Engine.MainAppScreen);

            /// Add Buttons
            //  Save Buttons
            Vector2 headerSize = GameInterface.MainMenuHeader.GetHeaderSize(_InPortraitMode);
            // Placed at the right edge just under the header. CalculateRotatedPositions recomputes
            // the same position from the width of the current orientation.
            _SaveButton = new IconButton(
                "SAVE",
                this,
                _ContentManager,
                Panel,
                new Vector2(headerSize.X - StyleSettings.UtilityButton_Margin - StyleSettings.UtilityButton_Size.X, headerSize.Y + StyleSettings.UtilityButton_Margin),
                StyleSettings.UtilityButton_Size.X,
                StyleSettings.UtilityButton_Size.Y,
                ButtonBase.OSButtonState.MINIMIZED,
                ButtonBase.ButtonType.TEXT,
                GameInterface.UtilityButton_Texture,
                GameInterface.UtilityButton_Texture,
                GameInterface.UtilityButton_Texture,
                GameInterface.UtilityButton_Texture);

            // Set the button textures and properties
            _SaveButton.SetUpButton("icon-save.xnb",
                    "SAVE",
                    StyleSettings.UtilityButton_ContentColor,
                    StyleSettings.UtilityButton_ContentColor,
                    StyleSettings.UtilityButton_TextHeightScale,
                    StyleSettings.UtilityButton_IconGap,
                    StyleSettings.UtilityButton_Padding,
                    IconButton.ContentAlignment.MIDDLE,
                    Color.White,
                    StyleSettings.UtilityButton_DownColor);

            // Saving happens only through this button or through the Save choice of the exit
            // prompt, which calls the same handler.
            _SaveButton.OnButtonReleased = OnSavePressed;
            #region Panel Setup
            // The three logger panels share one starting size. Each panel's height is later
            // trimmed to fit its last field.
            _DebugPanel = new PanelScaler(this, _ContentManager, Panel, "Logger Menu - Debug Panel", 400, 680);
            _PopPanel = new PanelScaler(this, _ContentManager, Panel, "Logger Menu - Proof of PLay Panel", 400, 680);
            _ReportDataPanel = new PanelScaler(this, _ContentManager, Panel, "Logger Menu - Report Data Panel", 400, 680);
            // The three option panels are short rows that sit along the bottom in landscape and
            // stack on the right in portrait.
            _FileOptionsPanel = new PanelScaler(this, _ContentManager, Panel, "Logger Menu - File Options Panel", 400, 128);
            _DirectoryOptionsPanel = new PanelScaler(this, _ContentManager, Panel, "Logger Menu - Directory Options Panel", 400, 128);
            _UploadOptionsPanel = new PanelScaler(this, _ContentManager, Panel, "Logger Menu - Upload Options Panel", 400, 128);
            #endregion
            #region Labels and additional display
            // fill the list with needed
            for (int i = 0; i < (int)TextButtons.TOTALTEXTBUTTONS; i++)
            {
                // A List<T> indexer cannot grow the list, so every slot is filled with null first.
                // The code below then assigns controls by TextButtons index instead of by Add.
                TextBoxButtons.Add(null);
            }

            // A header and a description label are added for each logger panel, two per panel,
            // before any fields.
            Lbls.Add(CreateNewLabel(_DebugPanel,
                                Vector2.Zero,
                                400,
                                StyleSettings.Font_HeaderSize,
                                "Debug Logger",
                                CenterMode.X,
                                CustomColors.Header_Color,
                                true,
                                false,
                                true));

            Lbls.Add(CreateNewLabel(_DebugPanel,
                                new Vector2(0, StyleSettings.Font_HeaderSize),
                                400,
                                StyleSettings.Font_SubHeaderSize,
                                "This logger records all system and background events.",
                                CenterMode.X,
                                CustomColors.Sub_Header_Color,
                                true,
                                false,
                                true));

            Lbls.Add(CreateNewLabel(_PopPanel,
                                Vector2.Zero,
                                400,
                                StyleSettings.Font_HeaderSize,
                                "Proof of Play Logger",
                                CenterMode.X,
                                CustomColors.Header_Color,
                                true,
                                false,
                                true));

            Lbls.Add(CreateNewLabel(_PopPanel,
                                new Vector2(0, StyleSettings.Font_HeaderSize),
                                400,
                                StyleSettings.Font_SubHeaderSize,
                                "Records content item events like start and stop.",
                                CenterMode.X,
                                CustomColors.Sub_Header_Color,
                                true,
                                false,
                                true));

            Lbls.Add(CreateNewLabel(_ReportDataPanel,
                                Vector2.Zero,
                                400,
                                StyleSettings.Font_HeaderSize,
                                "Report Data Logger",
                                CenterMode.X,
                                CustomColors.Header_Color,
                                true,
                                false,
                                true));

            Lbls.Add(CreateNewLabel(_ReportDataPanel,
                                new Vector2(0, StyleSettings.Font_HeaderSize),
                                400,
                                StyleSettings.Font_SubHeaderSize,
                                "Records sign report data via scripting",
                                CenterMode.X,
                                CustomColors.Sub_Header_Color,
                                true,
                                false,
                                true));
            #endregion
            #region LOGGER SET UPS
            // Vertical gap between a label and its field. It is also reused as the gap between
            // rows.
            int posY = StyleSettings.Label_InputGap;
            // Block width of each logger's slots: 12 / 3 = 4.
            int iteration = (int)TextButtons.LogMaxSize / (int)LogOrder.TOTAL_LOGS;
            // Create Debug Logger Info
            PanelScaler currentPanel = _DebugPanel;
            // One bordered orange rectangle texture is built once and shared by all three delete
            // buttons.
            Texture2D deleteTexture = Common.Engine.RoundedRectangle.CreateBorderedRectangle(_Engine.GraphicsDevice,
                110, 46, 2, 1,
                CustomColors.DarkenColor(CustomColors.Accent_Orange, 1.0f),
                CustomColors.Accent_Orange);

            // Each pass builds one logger's four rows on currentPanel. The counter is advanced at
            // the bottom of the body, where the next panel is chosen.
            for (int j = 0; j < (int)LogOrder.TOTAL_LOGS; )
            {
                // create layout
                Vector2 pos = new Vector2(0, 65);

                Lbls.Add(CreateNewLabel(currentPanel,
                                pos,
                                400,
                                StyleSettings.Font_SubHeaderSize,
                                "Layout",
                                CenterMode.NONE,
                                CustomColors.Label_Color,
                                true,
                                false,
                                true));

                // Slot for this logger's Layout field: 4 * j + 0, which gives 0, 4 and 8.
                int index = iteration * j + 0;
                TextBoxButtons[index] = new InputFieldButton(this,
                                                    _ContentManager,
                                                    currentPanel,
                                                    Enum.GetName(typeof(TextButtons), TextButtons.Debug_Layout).ToString(),
                                                    new Vector2(pos.X,
                                                                pos.Y + StyleSettings.Font_SubHeaderSize + posY),
                                                    400,
                                                    StyleSettings.InputField_Height,
                                                    _FontName,
                                                    string.Empty,
                                                    1,
                                                    StyleSettings.Border_Radius,
                                                    CustomColors.InputField_Border,
                                                    CustomColors.InputField_Background,
                                                    CustomColors.InputField_Font);
                TextBoxButtons[index].FontSize = StyleSettings.Font_SubHeaderSize;
                // Layout is shown but cannot be edited.
                TextBoxButtons[index].SetInputEnabled(false);

                // The next row is placed under the Debug panel's layout field. Each panel puts its
                // layout field at the same coordinates, so the offset is the same for all three
                // panels.
                pos = new Vector2(pos.X,
                        TextBoxButtons[0].Position.Y +
                        TextBoxButtons[0].Height +
                        posY);

                Lbls.Add(CreateNewLabel(currentPanel,
                                pos,
                                400,
                                StyleSettings.Font_SubHeaderSize,
                                "Level",
                                CenterMode.NONE,
                                CustomColors.Label_Color,
                                true,
                                false,
                                true));

                // Level slot: 4 * j + 1, which gives 1, 5 and 9.
                index = iteration * j + 1;
                // create level
                TextBoxButtons[index] = new ToggleOptionsFieldButton(this,
                                                    _ContentManager,
                                                    currentPanel,
                                                    Enum.GetName(typeof(TextButtons), (TextButtons)j).ToString(),
                                                    new List<string>() { "DEBUG", "INFO", "WARN", "ERROR", "FATAL", "OFF" },
                                                    new Vector2(pos.X,
                                                                 pos.Y + StyleSettings.Font_SubHeaderSize + posY),
                                                    400,
                                                    StyleSettings.InputField_Height,
                                                    _FontName,
                                                    string.Empty,
                                                    1,
                                                    StyleSettings.Border_Radius,
                                                    CustomColors.InputField_Border,
                                                    CustomColors.InputField_Background,
                                                    CustomColors.InputField_Font);
                TextBoxButtons[index].FontSize = StyleSettings.Font_SubHeaderSize;
                // All three level toggles share OnLevelClick, which works out the pressed one from
                // ReleaseTrigger.
                TextBoxButtons[index].OnButtonReleased = OnLevelClick;

                pos = new Vector2(pos.X,
                        TextBoxButtons[1].Position.Y +
                        TextBoxButtons[1].Height +
                        posY);

                Lbls.Add(CreateNewLabel(currentPanel,
                                pos,
                                400,
                                StyleSettings.Font_SubHeaderSize,
                                "Log Root",
                                CenterMode.NONE,
                                CustomColors.Label_Color,
                                true,
                                false,
                                true));

                // Log root slot: 4 * j + 2, which gives 2, 6 and 10. This is the only free-text
                // field for each logger.
                index = iteration * j + 2;
                TextBoxButtons[index] = new InputFieldButton(this,
                                                    _ContentManager,
                                                    currentPanel,
                                                    Enum.GetName(typeof(TextButtons), (TextButtons)(2 * j)).ToString(),
                                                    new Vector2(pos.X,
                                                                 pos.Y + StyleSettings.Font_SubHeaderSize + posY),
                                                    400,
                                                    StyleSettings.InputField_Height,
                                                    _FontName,
                                                    string.Empty,
                                                    1,
                                                    StyleSettings.Border_Radius,
                                                    CustomColors.InputField_Border,
                                                    CustomColors.InputField_Background,
                                                    CustomColors.InputField_Font);
                TextBoxButtons[index].FontSize = StyleSettings.Font_SubHeaderSize;
                TextBoxButtons[index].SetInputEnabled(true);
                // Each logger's root gets its own handler, so the keyboard prompt and
                // LastPressedButton name the right logger.
                if (j == 0)
                    TextBoxButtons[index].OnButtonReleased = OnLogRootDebugChanged;
                else if (j == 1)
                    TextBoxButtons[index].OnButtonReleased = OnLogRootPoPChanged;
                else if (j == 2)
                    TextBoxButtons[index].OnButtonReleased = OnLogRootReportDataChanged;


                // The following rows are chained the same way, each from the matching Debug field,
                // so the row spacing matches across panels.
                pos = new Vector2(pos.X,
                        TextBoxButtons[2].Position.Y +
                        TextBoxButtons[2].Height +
                        posY);
                Lbls.Add(CreateNewLabel(currentPanel,
                                pos,
                                400,
                                StyleSettings.Font_SubHeaderSize,
                                "Log Type",
                                CenterMode.NONE,
                                CustomColors.Label_Color,
                                true,
                                false,
                                true));

                // Log type slot: 4 * j + 3, which gives 3, 7 and 11. It is shown but cannot be
                // edited.
                TextBoxButtons[iteration * j + 3] = new InputFieldButton(this,
                                                    _ContentManager,
                                                    currentPanel,
                                                    Enum.GetName(typeof(TextButtons), (TextButtons)(3 * j)).ToString(),
                                                    new Vector2(pos.X,
                                                                 pos.Y + StyleSettings.Font_SubHeaderSize + posY),
                                                    400,
                                                    StyleSettings.InputField_Height,
                                                    _FontName,
                                                    string.Empty,
                                                    1,
                                                    StyleSettings.Border_Radius,
                                                    CustomColors.InputField_Border,
                                                    CustomColors.InputField_Background,
                                                    CustomColors.InputField_Font);
                TextBoxButtons[iteration * j + 3].FontSize = StyleSettings.Font_SubHeaderSize;
                TextBoxButtons[iteration * j + 3].SetInputEnabled(false);

                // create delete confirmation button
                pos = new Vector2(pos.X,
                        TextBoxButtons[3].Position.Y +
                        TextBoxButtons[3].Height +
                        posY);

                // ButtonID is the LogOrder name (Debug, ProofOfPlay or ReportData), which
                // OnLogDeletebutton matches to pick the log family. The position given here is
                // replaced by AdjustDeleteButtonPositions.
                IconButton sButton = new IconButton(Enum.GetName(typeof(LogOrder), j).ToString(),
                                                this,
                                                _ContentManager,
                                                currentPanel,
                                                new Vector2(690, 0),
                                                150,
                                                46,
                                                ButtonBase.OSButtonState.MINIMIZED,
                                                ButtonBase.ButtonType.TEXT,
                                                deleteTexture,
                                                deleteTexture,
                                                deleteTexture,
                                                deleteTexture);

                sButton.SetUpButton("icon-plus.xnb",
                        "Delete All",
                        Color.White,
                        Color.White,
                        0.5f,
                        10,
                        new Vector4(10),
                        IconButton.ContentAlignment.MIDDLE,
                        Color.White,
                        CustomColors.DarkenColor(Color.White, 1f));

                // Rotating the plus icon by pi/4 (45 degrees) draws it as a cross.
                sButton.SetIconRotation((float)(Math.PI / 4));
                sButton.OnButtonReleased = OnLogDeletebutton;

                // The button is registered with the menu here. Delete buttons are not in
                // TextBoxButtons, so the attach loop below does not reach them.
                sButton.AddComponent(this);

                _DeleteButtons.Add(sButton);

                // The panel height is trimmed to the bottom of this logger's Log Type field.
                currentPanel.ResetOriginalSize(currentPanel.Width,
                                (int)(TextBoxButtons[iteration * j + 3].Position.Y +
                                        TextBoxButtons[iteration * j + 3].Height));
                // After the increment, j picks the next panel. After the third logger j is 3, the
                // panel is cleared and the loop condition ends the loop.
                j++;
                if (j == (int)LogOrder.ProofOfPlay)
                    currentPanel = _PopPanel;
                else if (j == (int)LogOrder.ReportData)
                    currentPanel = _ReportDataPanel;
                else
                {
                    currentPanel = null;
                }
            }

            // Slots 5 and 9 are the Proof of Play and Report Data level toggles. With input
            // disabled, OnLevelClick leaves them unchanged, so only the Debug level can be changed
            // here.
            TextBoxButtons[5].SetInputEnabled(false);
            TextBoxButtons[9].SetInputEnabled(false);
            #endregion
            #region File Options
            // The option panels use a grid of columns, with a label on one row and its field on
            // the row below.
            Vector2 calcPos = new Vector2(0, 0);
            int firstColumnWidth = 200;
            int secondColumnWidth = 125;
            int thridColumnWidth = 50;
            int space = 5;

            Lbls.Add(CreateNewLabel(_FileOptionsPanel,
                            calcPos,
                            400,
                            StyleSettings.Font_HeaderSize,
                            "File Logging Options:",
                            CenterMode.X,
                            CustomColors.Header_Color,
                            true,
                            true,
                            false));

            // First Column
            calcPos = new Vector2(0, StyleSettings.Font_HeaderSize + posY);
            // Labels sit one gap below the panel header.
            Lbls.Add(CreateNewLabel(_FileOptionsPanel,
                            calcPos,
                            firstColumnWidth,
                            StyleSettings.Font_SubHeaderSize,
                            "Max Log File Size:",
                            CenterMode.NONE,
                            CustomColors.Label_Color));

            // Field row: header height plus two gaps plus one label height.
            calcPos = new Vector2(0, StyleSettings.Font_HeaderSize + posY * 2 + StyleSettings.Font_SubHeaderSize);
            TextBoxButtons[(int)TextButtons.LogMaxSize] = new InputFieldButton(this,
                                                _ContentManager,
                                                _FileOptionsPanel,
                                                TextButtons.LogMaxSize.ToString(),
                                                calcPos,
                                                firstColumnWidth,
                                                StyleSettings.InputField_Height,
                                                _FontName,
                                                string.Empty,
                                                1,
                                                StyleSettings.Border_Radius,
                                                CustomColors.InputField_Border,
                                                CustomColors.InputField_Background,
                                                CustomColors.InputField_Font);
            TextBoxButtons[(int)TextButtons.LogMaxSize].FontSize = StyleSettings.Font_SubHeaderSize;
            // The keyboard handler opens a text keyboard because sizes carry a unit suffix.
            TextBoxButtons[(int)TextButtons.LogMaxSize].OnButtonReleased = OnMaxLogSizeClick;

            // Second Column
            calcPos = new Vector2(16 + firstColumnWidth, StyleSettings.Font_HeaderSize + posY);
            // The second column starts at 200 + 16 = 216.
            Lbls.Add(CreateNewLabel(_FileOptionsPanel,
                            calcPos,
                            firstColumnWidth,
                            StyleSettings.Font_SubHeaderSize,
                            "Max Log Backups:",
                            CenterMode.NONE,
                            CustomColors.Label_Color));

            calcPos = new Vector2(calcPos.X, StyleSettings.Font_HeaderSize + posY * 2 + StyleSettings.Font_SubHeaderSize);
            TextBoxButtons[(int)TextButtons.LogMaxBackups] = new InputFieldButton(this,
                                                _ContentManager,
                                                _FileOptionsPanel,
                                                TextButtons.LogMaxBackups.ToString(),
                                                calcPos,
                                                firstColumnWidth,
                                                StyleSettings.InputField_Height,
                                                _FontName,
                                                string.Empty,
                                                1,
                                                StyleSettings.Border_Radius,
                                                CustomColors.InputField_Border,
                                                CustomColors.InputField_Background,
                                                CustomColors.InputField_Font);
            TextBoxButtons[(int)TextButtons.LogMaxBackups].FontSize = StyleSettings.Font_SubHeaderSize;
            // Backups use a numeric keyboard; SetLogMaximumNumberOfBackups accepts only positive
            // integers.
            TextBoxButtons[(int)TextButtons.LogMaxBackups].OnButtonReleased = OnMaxBackupsClick;

            #endregion

            /// Upload Options

            #region Upload Options
            calcPos = new Vector2(0, 0);
            Lbls.Add(CreateNewLabel(_UploadOptionsPanel,
                    calcPos,
                    400,
                    StyleSettings.Font_HeaderSize,
                    "Upload Intervals:",
                    CenterMode.X,
                    CustomColors.Header_Color,
                    true,
                    true,
                    false));

            // First Column
            calcPos = new Vector2(calcPos.X, StyleSettings.Font_HeaderSize + posY);
            Lbls.Add(CreateNewLabel(_UploadOptionsPanel,
                    calcPos,
                    firstColumnWidth,
                    StyleSettings.Font_SubHeaderSize,
                    "Log Upload Interval (min):",
                    CenterMode.NONE,
                    CustomColors.Label_Color));

            calcPos = new Vector2(calcPos.X, StyleSettings.Font_HeaderSize + posY * 2 + StyleSettings.Font_SubHeaderSize);
            // Shows whole minutes; SetVisibleData converts from the stored milliseconds.
            TextBoxButtons[(int)TextButtons.LogUploadInterval] = new InputFieldButton(this,
                                                _ContentManager,
                                                _UploadOptionsPanel,
                                                TextButtons.LogUploadInterval.ToString(),
                                                calcPos,
                                                firstColumnWidth,
                                                StyleSettings.InputField_Height,
                                                _FontName,
                                                string.Empty,
                                                1,
                                                StyleSettings.Border_Radius,
                                                CustomColors.InputField_Border,
                                                CustomColors.InputField_Background,
                                                CustomColors.InputField_Font);
            TextBoxButtons[(int)TextButtons.LogUploadInterval].FontSize = StyleSettings.Font_SubHeaderSize;
            TextBoxButtons[(int)TextButtons.LogUploadInterval].OnButtonReleased = OnLogUploadInterval;

            // Second Column
            calcPos = new Vector2(calcPos.X + firstColumnWidth + 16, StyleSettings.Font_HeaderSize + posY);
            // The second column starts at 0 + 200 + 16 = 216, matching the file options panel.
            Lbls.Add(CreateNewLabel(_UploadOptionsPanel,
                    calcPos,
                    firstColumnWidth,
                    StyleSettings.Font_SubHeaderSize,
                    "Status Upload Interval (min):",
                    CenterMode.NONE,
                    CustomColors.Label_Color));

            calcPos = new Vector2(calcPos.X, StyleSettings.Font_HeaderSize + posY * 2 + StyleSettings.Font_SubHeaderSize);
            TextBoxButtons[(int)TextButtons.StatusUploadInterval] = new InputFieldButton(this,
                                                _ContentManager,
                                                _UploadOptionsPanel,
                                                TextButtons.StatusUploadInterval.ToString(),
                                                calcPos,
                                                firstColumnWidth,
                                                StyleSettings.InputField_Height,
                                                _FontName,
                                                string.Empty,
                                                1,
                                                StyleSettings.Border_Radius,
                                                CustomColors.InputField_Border,
                                                CustomColors.InputField_Background,
                                                CustomColors.InputField_Font);
            TextBoxButtons[(int)TextButtons.StatusUploadInterval].FontSize = StyleSettings.Font_SubHeaderSize;
            TextBoxButtons[(int)TextButtons.StatusUploadInterval].OnButtonReleased = OnStatusUploadInterval;
            #endregion

            /// Directory Options
            #region Directory Options
            calcPos = new Vector2(0, 0);
            Lbls.Add(CreateNewLabel(_DirectoryOptionsPanel,
                            calcPos,
                            400,
                            StyleSettings.Font_HeaderSize,
                            "Log Directory Options:",
                            CenterMode.X,
                            CustomColors.Header_Color,
                            true,
                            true,
                            false));

            // First Column 200
            calcPos = new Vector2(calcPos.X, StyleSettings.Font_HeaderSize + posY);
            Lbls.Add(CreateNewLabel(_DirectoryOptionsPanel,
                            calcPos,
                            firstColumnWidth,
                            StyleSettings.Font_SubHeaderSize,
                            "Max Dir Size:",
                            CenterMode.NONE,
                            CustomColors.Label_Color));

            calcPos = new Vector2(calcPos.X, StyleSettings.Font_HeaderSize + posY * 2 + StyleSettings.Font_SubHeaderSize);
            // The size field is narrower (125) so the unit toggle fits beside it.
            TextBoxButtons[(int)TextButtons.LogDirectorySizeLimit] = new InputFieldButton(this,
                                                _ContentManager,
                                                _DirectoryOptionsPanel,
                                                TextButtons.LogDirectorySizeLimit.ToString(),
                                                calcPos,
                                                secondColumnWidth,
                                                StyleSettings.InputField_Height,
                                                _FontName,
                                                string.Empty,
                                                1,
                                                StyleSettings.Border_Radius,
                                                CustomColors.InputField_Border,
                                                CustomColors.InputField_Background,
                                                CustomColors.InputField_Font);
            TextBoxButtons[(int)TextButtons.LogDirectorySizeLimit].FontSize = StyleSettings.Font_SubHeaderSize;
            TextBoxButtons[(int)TextButtons.LogDirectorySizeLimit].OnButtonReleased = OnLogDirectorySizeLimit;

            // Second Column
            calcPos = new Vector2(calcPos.X + secondColumnWidth + space, StyleSettings.Font_HeaderSize + posY);
            // The unit column starts at 125 + 5 = 130.
            Lbls.Add(CreateNewLabel(_DirectoryOptionsPanel,
                            calcPos,
                            thridColumnWidth,
                            StyleSettings.Font_SubHeaderSize,
                            "Unit:",
                            CenterMode.NONE,
                            CustomColors.Label_Color));

            calcPos = new Vector2(calcPos.X, StyleSettings.Font_HeaderSize + posY * 2 + StyleSettings.Font_SubHeaderSize);
            // The unit toggle steps Bytes, KB, MB, GB, TB. Its text is appended to the typed
            // number to form the stored limit string.
            TextBoxButtons[(int)TextButtons.LogDirectorySizeUnits] = new ToggleOptionsFieldButton(this,
                                                _ContentManager,
                                                _DirectoryOptionsPanel,
                                                TextButtons.LogDirectorySizeUnits.ToString(),
                                                new List<string>() { "Bytes", "KB", "MB", "GB", "TB" },
                                                calcPos,
                                                thridColumnWidth,
                                                StyleSettings.InputField_Height,
                                                _FontName,
                                                string.Empty,
                                                1,
                                                StyleSettings.Border_Radius,
                                                CustomColors.InputField_Border,
                                                CustomColors.InputField_Background,
                                                CustomColors.InputField_Font);
            TextBoxButtons[(int)TextButtons.LogDirectorySizeUnits].FontSize = StyleSettings.Font_SubHeaderSize;
            TextBoxButtons[(int)TextButtons.LogDirectorySizeUnits].OnButtonReleased = OnLogDirectorySizeUnits;

            // Third Column
            calcPos = new Vector2(calcPos.X + thridColumnWidth + 32, StyleSettings.Font_HeaderSize + posY);
            // The third column starts at 130 + 50 + 32 = 212.
            Lbls.Add(CreateNewLabel(_DirectoryOptionsPanel,
                            calcPos,
                            firstColumnWidth,
                            StyleSettings.Font_SubHeaderSize,
                            "Log Age Limit (days):",
                            CenterMode.NONE,
                            CustomColors.Label_Color));

            calcPos = new Vector2(calcPos.X, StyleSettings.Font_HeaderSize + posY * 2 + StyleSettings.Font_SubHeaderSize);
            TextBoxButtons[(int)TextButtons.LogAgeLimitDays] = new InputFieldButton(this,
                                                _ContentManager,
                                                _DirectoryOptionsPanel,
                                                TextButtons.LogAgeLimitDays.ToString(),
                                                calcPos,
                                                firstColumnWidth,
                                                StyleSettings.InputField_Height,
                                                _FontName,
                                                string.Empty,
                                                1,
                                                StyleSettings.Border_Radius,
                                                CustomColors.InputField_Border,
                                                CustomColors.InputField_Background,
                                                CustomColors.InputField_Font);
            TextBoxButtons[(int)TextButtons.LogAgeLimitDays].FontSize = StyleSettings.Font_SubHeaderSize;
            TextBoxButtons[(int)TextButtons.LogAgeLimitDays].OnButtonReleased = OnLogAgeLimit;
            #endregion

            // Attaches every field and toggle to the menu with focus highlighting turned off.
            foreach (InputFieldButton tb in TextBoxButtons)
            {
                if (tb != null)
                {
                    tb.FocusHighlight = false;
                    tb.AddComponent(this);
                }
            }

            // Attaches every label, including the option-panel labels created after the logger
            // loop.
            foreach (TextComponent txtBox in Lbls)
            {
                txtBox.AddComponent(this);
            }

            // Initialized must already be true here, because CalculateRotatedPositions lays out
            // panels only when it is forced and the menu is initialized.
            Visible = true;
            Initialized = true;

            // A forced layout now that every panel and delete button exists.
            CalculateRotatedPositions(_InPortraitMode, true);

            // While shown, the menu blocks drawing, input and update for what lies beneath it.
            BlocksDraw = true;
            BlocksInput = true;
            BlocksUpdate = true;
        }
        #endregion Constructors

        #region Overrides
        /// <summary>
        /// Adjust menu in accordance with rotation
        /// </summary>
        /// <param name="_PortraitMode"></param>
        /// <param name="force">Overrides the internal bool.. to recalculate in case of force.  Useful if a system volume has changed.</param>
        public override void CalculateRotatedPositions(bool _PortraitMode, bool force)
        {
            // The orientation is stored before the layout branch reads it, and it is kept even
            // when the layout is not recomputed.
            _InPortraitMode = _PortraitMode;

            // Layout is recomputed only when forced and after construction has finished. Otherwise
            // only the base class reacts.
            if (force && _Initialized)
            {

                // Screen size for the current orientation, chosen from the landscape or portrait
                // dimensions.
                int width = Size_LandScape.X;
                int height = Size_LandScape.Y;
                if (_InPortraitMode)
                {
                    width = Size_Portrait.X;
                    height = Size_Portrait.Y;
                }

                int headerHeight = (int)GameInterface.MainMenuHeader.GetHeaderSize(_InPortraitMode).Y;
                // Keeps the save button under the header at the right edge of the current width.
                _SaveButton.Position = new Vector2(width - StyleSettings.UtilityButton_Margin - StyleSettings.UtilityButton_Size.X, headerHeight + StyleSettings.UtilityButton_Margin);

                // Setup Panel Positions //

                if (!InPortraitMode)
                {
                    // Landscape places the three logger panels in a centred row with gaps of 1.5
                    // small spacings s. For width 1920 and panel width 400: Debug X = 960 - 600 -
                    // 1.5s, Proof of Play X = 760, and Report Data X = 1160 + 1.5s, so each gap is
                    // 1.5s.
                    _DebugPanel.Position = new Vector2(((width / 2) - (_DebugPanel.Width * 1.5f) -
                            (StyleSettings.General_Spacing_Small * 1.5f)),
                            StyleSettings.Panel_TopPosition);
                    _PopPanel.Position = new Vector2(((width / 2) - (_PopPanel.Width / 2)), StyleSettings.Panel_TopPosition);
                    _ReportDataPanel.Position = new Vector2(((width / 2) + (_ReportDataPanel.Width * 0.5f) + (StyleSettings.General_Spacing_Small * 1.5f)),
                                                StyleSettings.Panel_TopPosition);
                    // The option panels reuse the same three X positions and sit 16 units above
                    // the bottom edge.
                    _FileOptionsPanel.Position = new Vector2(((width / 2) - (_FileOptionsPanel.Width * 1.5f) -
                            (StyleSettings.General_Spacing_Small * 1.5f)),
                            height - _FileOptionsPanel.Height - 16);

                    _DirectoryOptionsPanel.Position = new Vector2(((width / 2) - (_DirectoryOptionsPanel.Width / 2)),
                            height - _DirectoryOptionsPanel.Height - 16);

                    _UploadOptionsPanel.Position = new Vector2(((width / 2) + (_UploadOptionsPanel.Width * 0.5f) +
                            (StyleSettings.General_Spacing_Small * 1.5f)),
                            height - _UploadOptionsPanel.Height - 16);
                }
                else
                {
                    // Portrait centres Debug on the left quarter and Report Data on the right
                    // quarter. Proof of Play goes below them on the left, and the option panels
                    // stack in the right column.
                    _DebugPanel.Position = new Vector2((width / 4 - _DebugPanel.Width / 2),
                        StyleSettings.Panel_TopPosition);

                    _ReportDataPanel.Position = new Vector2((width - width / 4 - _DebugPanel.Width / 2),
                        StyleSettings.Panel_TopPosition);

                    // Proof of Play's Y comes from Report Data's bottom edge, so Report Data must
                    // be placed first.
                    _PopPanel.Position = new Vector2(_DebugPanel.Position.X,
                         _ReportDataPanel.Position.Y + _ReportDataPanel.Height + StyleSettings.General_Spacing_Large * 2);

                    // File options starts just below Proof of Play's top, in Report Data's column.
                    _FileOptionsPanel.Position = new Vector2(_ReportDataPanel.Position.X,
                        _PopPanel.Position.Y + StyleSettings.General_Spacing_Small);

                    // Each later option panel stacks under the previous one with a small gap, so
                    // this order of assignments is required.
                    _DirectoryOptionsPanel.Position = new Vector2(_ReportDataPanel.Position.X,
                        _FileOptionsPanel.Position.Y + _FileOptionsPanel.Height + StyleSettings.General_Spacing_Small);

                    _UploadOptionsPanel.Position = new Vector2(_ReportDataPanel.Position.X,
                        _DirectoryOptionsPanel.Position.Y + _DirectoryOptionsPanel.Height + StyleSettings.General_Spacing_Small);
                }

                // Setup Delete Button Positions //
                AdjustDeleteButtonPositions();

            }
            // The base class runs on every call, forced or not.
            base.CalculateRotatedPositions(_InPortraitMode, force);
        }

        /// <summary>
        /// Copies the working config into the fields.
        /// </summary>
        private void SetVisibleData()
        {
            #region Display Data
            // Without a copy, the logger and file fields keep whatever text they had.
            if (_SystemConfigCopy != null)
            {
                // set all the buttons to the SystemConfig Copy
                TextBoxButtons[(int)TextButtons.LogMaxBackups].Text = _SystemConfigCopy.LogMaxBackups;
                TextBoxButtons[(int)TextButtons.LogMaxSize].Text = _SystemConfigCopy.LogMaxSize;

                // Each logger block is skipped if that logger is missing, which leaves its fields
                // as they were.
                Logger log = null;

                if (_SystemConfigCopy.Loggers.LoggerDebug != null)
                {
                    log = _SystemConfigCopy.Loggers.LoggerDebug;

                    TextBoxButtons[(int)TextButtons.Debug_Layout].Text = log.Layout;
                    TextBoxButtons[(int)TextButtons.Debug_LogType].Text = log.LogType;
                    TextBoxButtons[(int)TextButtons.Debug_LogRoot].Text = log.LogRoot;
                    ToggleOptionsFieldButton button = (ToggleOptionsFieldButton)TextBoxButtons[(int)TextButtons.Debug_Level];
                    // ALL is not one of the toggle's options (DEBUG to OFF), so the toggle shows
                    // its first option, DEBUG, while the copy keeps ALL.
                    button.SetSelectedOption(log.Level);
                }

                // The same filling is repeated for Proof of Play and for Report Data.
                if (_SystemConfigCopy.Loggers.LoggerProofOfPlay != null)
                {
                    log = _SystemConfigCopy.Loggers.LoggerProofOfPlay;

                    TextBoxButtons[(int)TextButtons.ProofOfPlay_Layout].Text = log.Layout;
                    TextBoxButtons[(int)TextButtons.ProofOfPlay_LogType].Text = log.LogType;
                    TextBoxButtons[(int)TextButtons.ProofOfPlay_LogRoot].Text = log.LogRoot;
                    ToggleOptionsFieldButton button = (ToggleOptionsFieldButton)TextBoxButtons[(int)TextButtons.ProofOfPlay_Level];
                    button.SetSelectedOption(log.Level);
                }

                if (_SystemConfigCopy.Loggers.LoggerReportData != null)
                {
                    log = _SystemConfigCopy.Loggers.LoggerReportData;
                    TextBoxButtons[(int)TextButtons.ReportData_Layout].Text = log.Layout;
                    TextBoxButtons[(int)TextButtons.ReportData_LogType].Text = log.LogType;
                    TextBoxButtons[(int)TextButtons.ReportData_LogRoot].Text = log.LogRoot;
                    ToggleOptionsFieldButton button = (ToggleOptionsFieldButton)TextBoxButtons[(int)TextButtons.ReportData_Level];
                    button.SetSelectedOption(log.Level);
                }
            }
            // Stored milliseconds are turned into whole minutes by integer division: 300000 / 1000
            // / 60 = 5, while 90000 truncates to 1.
            TextBoxButtons[(int)TextButtons.LogUploadInterval].Text =
                  (_SystemConfigCopy.Loggers.LoggerDebug.LogUploadInterval / MIN_STATUS_UPLOAD_INTERVAL / 60).ToString();
            // The status interval is converted the same way.
            TextBoxButtons[(int)TextButtons.StatusUploadInterval].Text =
                (_SystemConfigCopy.StatusUploadInterval / MIN_STATUS_UPLOAD_INTERVAL / 60).ToString();

            TextBoxButtons[(int)TextButtons.LogAgeLimitDays].Text = _SystemConfigCopy.LogAgeLimitDays;

            long tmpLong = 0;

            // A value that parses as a plain number is a byte count, so it is shown with the Bytes
            // unit.
            if (long.TryParse(_SystemConfigCopy.LogDirectorySizeLimit, out tmpLong))
            {
                TextBoxButtons[(int)TextButtons.LogDirectorySizeLimit].Text = _SystemConfigCopy.LogDirectorySizeLimit;
                TextBoxButtons[(int)TextButtons.LogDirectorySizeUnits].Text = MiscUtilityFunctions.SizeUnits.Bytes.ToString();
            }
            else
            {
                // Otherwise the value is split into a number part and a unit part, e.g. "500MB".
                // Parts 0 and 1 are read, and an exception from either read is logged while the
                // default is kept.
                string[] tmpStr = MiscUtilityFunctions.SplitStringWithSizeUnits(_SystemConfigCopy.LogDirectorySizeLimit);

                // Fallbacks shown when the unit or the number cannot be read.
                string size = "10000000";
                string units = "Bytes";
                try
                {
                    // Enum.Parse throws on a name that is not a SizeUnits member, which leaves
                    // units at Bytes. The parsed value itself serves only as the check.
                    MiscUtilityFunctions.SizeUnits sUnits =
                        (MiscUtilityFunctions.SizeUnits)Enum.Parse(typeof(MiscUtilityFunctions.SizeUnits),
                            tmpStr[1]);
                    units = tmpStr[1];
                }
                catch (Exception e)
                {
                    _Log.Debug(e);
                }
                try
                {
                    long tmp = 0;
                    // A non-numeric number part keeps the default size, while a valid unit is
                    // still shown.
                    if (long.TryParse(tmpStr[0], out tmp))
                    {
                        size = tmpStr[0];
                    }

                }
                catch (Exception e)
                {
                    _Log.Debug(e);
                }

                TextBoxButtons[(int)TextButtons.LogDirectorySizeLimit].Text = size;
                TextBoxButtons[(int)TextButtons.LogDirectorySizeUnits].Text = units;
            }
            #endregion
        }

        /// <summary>
        /// Right-aligns each delete button under its logger's Log Type field (slots 3, 7 and 11),
        /// one Label_InputGap below it. Buttons 0, 1 and 2 are paired with Debug, Proof of Play and
        /// Report Data, matching the order in which the constructor added them.
        /// </summary>
        private void AdjustDeleteButtonPositions()
        {
            if (_DeleteButtons != null && _DeleteButtons.Count > 0)
            {
                _DeleteButtons[0].Position = new Vector2(TextBoxButtons[3].Position.X + TextBoxButtons[3].Width - _DeleteButtons[0].Width,
                    TextBoxButtons[3].Position.Y + TextBoxButtons[3].Height + StyleSettings.Label_InputGap * 1);
                _DeleteButtons[1].Position = new Vector2(TextBoxButtons[3+4].Position.X + TextBoxButtons[3+4].Width - _DeleteButtons[1].Width,
                    TextBoxButtons[3 + 4].Position.Y + TextBoxButtons[3 + 4].Height + StyleSettings.Label_InputGap * 1);
                _DeleteButtons[2].Position = new Vector2(TextBoxButtons[3+8].Position.X + TextBoxButtons[3+8].Width - _DeleteButtons[2].Width,
                    TextBoxButtons[3 + 8].Position.Y + TextBoxButtons[3 + 8].Height + StyleSettings.Label_InputGap * 1);
            }
        }

        /// <summary>
        /// Every way of showing the menu reloads the working copy first. Edits left from an earlier
        /// visit without saving are dropped, and the fields show the saved configuration.
        /// </summary>
        public override void Add()
        {
            ReloadSystemConfigAndButtons();
            base.Add();
        }

        /// <summary>
        /// The same reload as Add, for this entry point.
        /// </summary>
        public override bool AddComponent()
        {
            ReloadSystemConfigAndButtons();
            return base.AddComponent();
        }

        /// <summary>
        /// The same reload as Add, for the overload that takes a parent screen.
        /// </summary>
        public override bool AddComponent(GameScreen parent)
        {
            ReloadSystemConfigAndButtons();
            return base.AddComponent(parent);
        }

        /// <summary>
        /// Reset runs before the copy is replaced, and the fields are refilled from the new copy
        /// last.
        /// </summary>
        private void ReloadSystemConfigAndButtons()
        {
            Reset();
            _SystemConfigCopy = SystemCfgHandler.GetNewWorkingCopy() as CommonShared.SystemConfig;
            SetVisibleData();
        }

        /// <summary>
        ///     If the back Button is clicked do the following
        /// </summary>
        public override void OnBackButtonClicked()
        {
            // A hash that differs from the main configuration means there are unsaved edits. The
            // save-or-discard prompt then decides whether and how to leave.
            if (SystemCfgHandler.CheckForChange(_SystemConfigCopy.GetSystemConfigHash()))
            {
                ShowExitWarning();
            }
            else
            {
                // Remove this menu
                Exited = true;
                // With no changes the menu is removed at once.
                _SelectionMade = false;
                GameInterface.NavigationManager.RemoveMenu(this, false);
            }
        }

        #endregion Overrides

        #region Methods

        /// <summary>
        /// Opens the keyboard prefilled with the current Debug root. The entered text reaches
        /// SetDebugLogRoot through KeyBoardCallBack, chosen by the LastPressedButton value set
        /// here.
        /// </summary>
        private void OnLogRootDebugChanged(Keys K)
        {
            LastPressedButton = TextButtons.Debug_LogRoot;
            string defaultText = TextBoxButtons[(int)TextButtons.Debug_LogRoot].Text;
            if (keyboard.ShowKeyBoard(KeyBoardCallBack,
                        TextBoxButtons[(int)TextButtons.Debug_LogRoot], TextBoxButtons[(int)TextButtons.Debug_LogRoot],
                        "Debug Log root", "Enter a new root directory for the Debug logs", defaultText,
                        string.Empty, Common.Engine.KeyboardTypes.URL, 0 * 0.2f))
            {
                // Input is blocked only if the keyboard actually opened.
                BlocksInput = true;
            }
        }
        /// <summary>
        /// Same flow as the Debug root, ending in SetPlaysLogRoot.
        /// </summary>
        private void OnLogRootPoPChanged(Keys K)
        {
            LastPressedButton = TextButtons.ProofOfPlay_LogRoot;
            string defaultText = TextBoxButtons[(int)TextButtons.ProofOfPlay_LogRoot].Text;
            if (keyboard.ShowKeyBoard(KeyBoardCallBack,
                        TextBoxButtons[(int)TextButtons.ProofOfPlay_LogRoot], TextBoxButtons[(int)TextButtons.ProofOfPlay_LogRoot],
                        "Plays Log root", "Enter a new root directory for the Proof of Play logs", defaultText,
                        string.Empty, Common.Engine.KeyboardTypes.URL, 0 * 0.2f))
            {
                BlocksInput = true;
            }
        }
        /// <summary>
        /// Same flow as the Debug root, ending in SetReportDataLog.
        /// </summary>
        private void OnLogRootReportDataChanged(Keys K)
        {
            LastPressedButton = TextButtons.ReportData_LogRoot;
            string defaultText = TextBoxButtons[(int)TextButtons.ReportData_LogRoot].Text;
            if (keyboard.ShowKeyBoard(KeyBoardCallBack,
                        TextBoxButtons[(int)TextButtons.ReportData_LogRoot], TextBoxButtons[(int)TextButtons.ReportData_LogRoot],
                        "Report Data Log root", "Enter a new root directory for the Report Data logs", defaultText,
                        string.Empty, Common.Engine.KeyboardTypes.URL, 0 * 0.2f))
            {
                BlocksInput = true;
            }
        }
        /// <summary>
        /// All three level toggles share this handler, so the one whose ReleaseTrigger is set is
        /// taken as pressed. They are checked in Debug, Proof of Play, Report Data order, and the
        /// first match wins.
        /// </summary>
        private void OnLevelClick(Keys K)
        {
            LastPressedButton = TextButtons.NULL;
            if (TextBoxButtons[(int)TextButtons.Debug_Level].ReleaseTrigger)
            {
                LastPressedButton = TextButtons.Debug_Level;
            }
            else if (TextBoxButtons[(int)TextButtons.ProofOfPlay_Level].ReleaseTrigger)
            {
                LastPressedButton = TextButtons.ProofOfPlay_Level;
            }
            else if (TextBoxButtons[(int)TextButtons.ReportData_Level].ReleaseTrigger)
            {
                LastPressedButton = TextButtons.ReportData_Level;
            }

            if (LastPressedButton != TextButtons.NULL)
            {
                ToggleOptionsFieldButton tog = (ToggleOptionsFieldButton)TextBoxButtons[(int)LastPressedButton];

                // Disabled toggles (Proof of Play and Report Data, set in the constructor) are
                // left unchanged.
                if (tog.IsInputEnabled)
                {
                    // Advances to the next level name and writes it straight into the matching
                    // logger of the working copy. Level changes need no keyboard step.
                    tog.ToggleSelectedOption();
                    if (_SystemConfigCopy != null)
                    {
                        if (LastPressedButton == TextButtons.Debug_Level)
                        {
                            _SystemConfigCopy.Loggers.LoggerDebug.Level = tog.GetSelectedOption();
                        }
                        else if (LastPressedButton == TextButtons.ProofOfPlay_Level)
                        {
                            _SystemConfigCopy.Loggers.LoggerProofOfPlay.Level = tog.GetSelectedOption();
                        }
                        else if (LastPressedButton == TextButtons.ReportData_Level)
                        {
                            _SystemConfigCopy.Loggers.LoggerReportData.Level = tog.GetSelectedOption();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Opens a text keyboard because sizes carry a unit letter. Parsing and normalising happen
        /// in SetLogsMaximumSize.
        /// </summary>
        private void OnMaxLogSizeClick(Keys K)
        {
            LastPressedButton = TextButtons.LogMaxSize;

            string defaultText = "";
            defaultText = TextBoxButtons[(int)TextButtons.LogMaxSize].Text;
            if (keyboard.ShowKeyBoard(KeyBoardCallBack,
                        TextBoxButtons[(int)TextButtons.LogMaxSize], TextBoxButtons[(int)TextButtons.LogMaxSize],
                        "Max Log Size", "Enter the new log size (100MB)", defaultText,
                        "", Common.Engine.KeyboardTypes.TEXT, 0 * 0.2f))
            {
                BlocksInput = true;
            }
        }
        /// <summary>
        /// Opens a numeric keyboard; the count is checked in SetLogMaximumNumberOfBackups.
        /// </summary>
        private void OnMaxBackupsClick(Keys K)
        {
            LastPressedButton = TextButtons.LogMaxBackups;

            string defaultText = "";
            defaultText = TextBoxButtons[(int)TextButtons.LogMaxBackups].Text;
            if (keyboard.ShowKeyBoard(KeyBoardCallBack,
                        TextBoxButtons[(int)TextButtons.LogMaxBackups], TextBoxButtons[(int)TextButtons.LogMaxBackups],
                        "Max Log Backups", "Enter the new amount of log backups (ie. 100)", defaultText,
                                            string.Empty, Common.Engine.KeyboardTypes.NUMERICINTEGERS, 0 * 0.2f))
            {
                BlocksInput = true;
            }
        }

        /// <summary>
        /// The value is typed in minutes; SetLogsUploadInterval converts it to milliseconds.
        /// </summary>
        private void OnLogUploadInterval(Keys k)
        {
            LastPressedButton = TextButtons.LogUploadInterval;

            string defaultText = "";
            defaultText = TextBoxButtons[(int)TextButtons.LogUploadInterval].Text;
            if (keyboard.ShowKeyBoard(KeyBoardCallBack,
                        TextBoxButtons[(int)TextButtons.LogUploadInterval],
                        TextBoxButtons[(int)TextButtons.LogUploadInterval],
                        "Log Upload Interval", "Enter how often the log should upload (minutes)",
                        defaultText, string.Empty, Common.Engine.KeyboardTypes.NUMERICINTEGERS, 0 * 0.2f))
            {
                BlocksInput = true;
            }
        }

        /// <summary>
        /// The value is typed in minutes; SetStatusUploadInterval converts it to milliseconds.
        /// </summary>
        private void OnStatusUploadInterval(Keys k)
        {
            LastPressedButton = TextButtons.StatusUploadInterval;

            string defaultText = "";
            defaultText = TextBoxButtons[(int)TextButtons.StatusUploadInterval].Text;
            if (keyboard.ShowKeyBoard(KeyBoardCallBack,
                        TextBoxButtons[(int)TextButtons.StatusUploadInterval],
                        TextBoxButtons[(int)TextButtons.StatusUploadInterval],
                        "Status Upload Interval", "Enter how often the status should upload (minutes)",
                        defaultText, string.Empty, Common.Engine.KeyboardTypes.NUMERICINTEGERS, 0 * 0.2f))
            {
                BlocksInput = true;
            }
        }

        /// <summary>
        /// Only the number is typed; the unit comes from the toggle beside it.
        /// </summary>
        private void OnLogDirectorySizeLimit(Keys k)
        {
            LastPressedButton = TextButtons.LogDirectorySizeLimit;

            string defaultText = "";
            defaultText = TextBoxButtons[(int)TextButtons.LogDirectorySizeLimit].Text;
            if (keyboard.ShowKeyBoard(KeyBoardCallBack,
                        TextBoxButtons[(int)TextButtons.LogDirectorySizeLimit],
                        TextBoxButtons[(int)TextButtons.LogDirectorySizeLimit],
                        "Log Directory Size Limit", "Enter the Maximum size limit for the Log file directory",
                        defaultText, string.Empty, Common.Engine.KeyboardTypes.NUMERICINTEGERS, 0 * 0.2f))
            {
                BlocksInput = true;
            }
        }

        /// <summary>
        /// Toggling the unit rebuilds the stored limit at once from the size field's text and the
        /// new unit, e.g. "500" with KB gives "500KB". Any exception is logged, and the copy then
        /// keeps its previous limit.
        /// </summary>
        private void OnLogDirectorySizeUnits(Keys k)
        {
            LastPressedButton = TextButtons.LogDirectorySizeUnits;
            try
            {
                ToggleOptionsFieldButton tog = (ToggleOptionsFieldButton)TextBoxButtons[(int)LastPressedButton];

                if (tog.IsInputEnabled)
                {
                    tog.ToggleSelectedOption();
                }
                if (_SystemConfigCopy != null)
                {
                    string str = TextBoxButtons[(int)TextButtons.LogDirectorySizeLimit].Text;
                    _SystemConfigCopy.LogDirectorySizeLimit = str + tog.GetSelectedOption();
                }
            }
            catch (Exception e)
            {
                _Log.Debug(e);
            }
        }

        /// <summary>
        /// Opens a numeric keyboard; SetLogAgeLimit accepts zero or more.
        /// </summary>
        private void OnLogAgeLimit(Keys k)
        {
            LastPressedButton = TextButtons.LogAgeLimitDays;

            string defaultText = "";
            defaultText = TextBoxButtons[(int)TextButtons.LogAgeLimitDays].Text;
            if (keyboard.ShowKeyBoard(KeyBoardCallBack,
                        TextBoxButtons[(int)TextButtons.LogAgeLimitDays], TextBoxButtons[(int)TextButtons.LogAgeLimitDays],
                        "Log file Age Limit (days)", "Enter how many days log files can be kept, if there is space available", defaultText,
                                            string.Empty, Common.Engine.KeyboardTypes.NUMERICINTEGERS, 0 * 0.2f))
            {
                BlocksInput = true;
            }
        }

        /// <summary>
        /// Finds the released delete button and maps its LogOrder ButtonID to the family name found
        /// in log file names: PlayerLog, Plays or ReportDataLog. The scan stops at the first
        /// released button even if its ID matches none of them.
        /// </summary>
        private void OnLogDeletebutton(Keys k)
        {
            string delLogType = string.Empty;
            if (_DeleteButtons != null && _DeleteButtons.Count > 0)
            {
                foreach (IconButton itm in _DeleteButtons)
                {
                    if (itm.ReleaseTrigger)
                    {
                        if (itm.ButtonID == LogOrder.Debug.ToString())
                        {
                            delLogType = "PlayerLog";
                            break;
                        }
                        else if (itm.ButtonID == LogOrder.ProofOfPlay.ToString())
                        {
                            delLogType = "Plays";
                            break;
                        }
                        else if (itm.ButtonID == LogOrder.ReportData.ToString())
                        {
                            delLogType = "ReportDataLog";
                            break;
                        }
                        break;
                    }
                }
            }
            // Cleared first, so a press that matches no button leaves nothing pending for
            // DeleteLog.
            _LastLogDeleteString = string.Empty;
            if (!string.IsNullOrEmpty(delLogType))
            {
                _LastLogDeleteString = delLogType;
                // Any earlier dialog is hidden and disposed before the confirmation replaces it.
                if (_WarningDialog != null)
                {
                    _WarningDialog.Visible = false;
                    _WarningDialog.Dispose();
                    _WarningDialog = null;
                }

                _WarningDialog = PopupWindowHelper.CreateOkCancelWindow(this,
                    string.Format(
                    "Are you sure you want to delete all logging files that are related to \"{0}\" except for today's log? " +
                    "This cannot be undone.",
                    delLogType));
                // DeleteLog runs when the user answers, and _LastLogDeleteString carries the
                // chosen family to it.
                _WarningDialog.Callback += DeleteLog;

                _WarningDialog.LoadContent();
                _WarningDialog.Show();
            }
        }

        /// <summary>
        /// On Ok, deletes every file in the family's log directory and in its UploadedLogs
        /// subfolder whose name contains the family name, except a file named exactly that name.
        /// Cancel and other answers only log.
        /// </summary>
        private void DeleteLog(string btnText, int returnCode)
        {
            _Log.DebugFormat("DeleteLog, Return Code: {0}, button Text {1}", returnCode, btnText);

            // Save Changes
            if (string.Compare(btnText, "Ok", StringComparison.OrdinalIgnoreCase) == 0)
            {
                if (!string.IsNullOrEmpty(_LastLogDeleteString))
                {
                    {
                        _Log.Debug("Delete Logs related to: " + _LastLogDeleteString);

                        try
                        {
                            // The chosen log family's directory and its UploadedLogs subfolder
                            // are searched.
                            string directoryPath = _SystemConfigCopy.FullDebugLogDirectory;
                            // Debug is the default directory; Plays and ReportDataLog switch to
                            // their own directories.
                            if (_LastLogDeleteString == "Plays")
                                directoryPath = _SystemConfigCopy.FullProofOfPlayLogDirectory;
                            else if (_LastLogDeleteString == "ReportDataLog")
                                directoryPath = _SystemConfigCopy.FullReportDataLogDirectory;

                            DirectoryInfo dirInfo = new DirectoryInfo(directoryPath);

                            foreach (FileInfo file in dirInfo.GetFiles())
                            {
                                // Matching is a case-sensitive substring test. With family
                                // "Plays", files "Plays.1" and "old-Plays.log" are removed, but a
                                // file named just "Plays" is kept.
                                if (file.Name.Contains(_LastLogDeleteString) && (!file.Name.Equals(_LastLogDeleteString)))
                                {
                                    _Log.Debug(string.Format("Deleting: {0}", file.Name));
                                    file.Delete();
                                }
                            }

                            // Get uploaded logs
                            string movedDirectoryPath = Path.Combine(directoryPath, "UploadedLogs");

                            // The subfolder is optional; without it only the main directory is
                            // cleaned.
                            if (Directory.Exists(movedDirectoryPath))
                            {
                                DirectoryInfo movedDirInfo = new DirectoryInfo(movedDirectoryPath);
                                foreach (FileInfo file in movedDirInfo.GetFiles())
                                {
                                    if (file.Name.Contains(_LastLogDeleteString) && (!file.Name.Equals(_LastLogDeleteString)))
                                    {
                                        _Log.Debug(string.Format("Deleting: {0}", file.Name));
                                        file.Delete();
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Any failure, such as a missing directory, stops the remaining
                            // deletions, and files already deleted stay deleted.
                            _Log.Error(string.Format("Failed to delete files or get associated files with {0}. Error: {1}",
                                _LastLogDeleteString,
                                e.Message));
                        }
                        // Cleared so that a later Ok without a new selection deletes nothing.
                        _LastLogDeleteString = string.Empty;
                    }

                }
                else
                {
                    _Log.Debug("Cannot delete logs");
                }
            }
            // Discard Changes
            else if (string.Compare(btnText, "Cancel", StringComparison.OrdinalIgnoreCase) == 0)
            {
                _Log.Debug("Cancel selected");
            }
            else
            {
                _Log.DebugFormat("Unknown return code: {0}", returnCode);
            }
        }

        private void OnSavePressed(Keys X)
        {
            _ShowWarningDialog = false;
            bool restartApp = false;
            // The change check runs before the transfer, because the transfer rewrites the main
            // configuration that the hash is compared against.
            if (SystemCfgHandler.CheckForChange(_SystemConfigCopy.GetSystemConfigHash()))
            {
                restartApp = true;
            }
            // Only logger-related fields are copied into the main configuration before it is saved
            // and changes are announced.
            TransferRelevantSystemConfigInfo(_SystemConfigCopy, SystemCfgHandler.SystemConfigMain);
            SystemCfgHandler.SaveAndNotifyChanges();
            // A new working copy is taken so that later edits and the back button compare against
            // the just-saved state.
            _SystemConfigCopy = SystemCfgHandler.GetNewWorkingCopy() as CommonShared.SystemConfig;
            GameInterface.MyInterface.ShowDataSavedToast();

            // Ask to restart to take affect
            if (restartApp)
            {
                // Any earlier dialog is disposed before the restart prompt replaces it.
                if (_WarningDialog != null)
                {
                    _WarningDialog.Visible = false;
                    _WarningDialog.Dispose();
                    _WarningDialog = null;
                }

                _WarningDialog = PopupWindowHelper.CreateRestartCancelWindow(this);
                _WarningDialog.Callback += RestartCallback;
                _WarningDialog.LoadContent();
                _WarningDialog.Show();
                // Tells ExitCallback not to close the menu while the restart prompt is up.
                _ShowWarningDialog = true;
            }
        }

        /// <summary>
        /// A non-negative return code restarts by ending the process. A negative one only closes
        /// the menu, with the changes already saved but not yet applied.
        /// </summary>
        private void RestartCallback(string btnText, int returnCode)
        {
            if (returnCode >= 0)
            {
                _Log.Debug("Logger configuration changed, restarting app");
                MiscUtilityFunctions.KillProcess(_Log, true);
            }
            // Ask to save changes
            else if (returnCode < 0)
            {
                _Log.Debug("Cancel selected");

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
        /// Runs when the keyboard closes. Empty input is ignored, leaving both field and copy
        /// unchanged; otherwise the setter chosen by LastPressedButton validates
        /// keyboard.InputString. Level and unit presses fall to the default case, because toggles
        /// apply their changes in their own handlers.
        /// </summary>
        private void KeyBoardCallBack()
        {
            keyboard.HideKeyBoard();
            bool ignore = false;

            if (string.IsNullOrEmpty(keyboard.InputString))
            {
                ignore = true;
            }

            if (!ignore)
            {
                switch (LastPressedButton)
                {
                    case TextButtons.LogMaxBackups:
                        SetLogMaximumNumberOfBackups();
                        break;

                    case TextButtons.LogMaxSize:
                        SetLogsMaximumSize();
                        break;

                    case TextButtons.LogUploadInterval:
                        SetLogsUploadInterval();
                        break;
                    case TextButtons.StatusUploadInterval:
                        SetStatusUploadInterval();
                        break;

                    case TextButtons.LogDirectorySizeLimit:
                        SetLogDirectorySizeLimit();
                        break;

                    case TextButtons.LogAgeLimitDays:
                        SetLogAgeLimit();
                        break;
                    case TextButtons.Debug_LogRoot:
                        SetDebugLogRoot();
                        break;
                    case TextButtons.ProofOfPlay_LogRoot:
                        SetPlaysLogRoot();
                        break;
                    case TextButtons.ReportData_LogRoot:
                        SetReportDataLog();
                        break;

                    default:
                        break;
                }
            }
            // Reset after every callback, so a later keyboard close cannot apply text to this
            // field.
            LastPressedButton = TextButtons.NULL;
        }

        /// <summary>
        /// The new root is written into the copy first because FullReportDataLogDirectory is
        /// derived from it. If constructing a DirectoryInfo on that path throws, for example on
        /// invalid path characters, the old root is restored. The directory does not need to exist.
        /// </summary>
        private void SetReportDataLog()
        {
            string orgVal = _SystemConfigCopy.Loggers.LoggerReportData.LogRoot;
            _SystemConfigCopy.Loggers.LoggerReportData.LogRoot = keyboard.InputString;
            bool couldSet = false;

            // Massage input
            try
            {
                DirectoryInfo test = new DirectoryInfo(_SystemConfigCopy.FullReportDataLogDirectory);
                couldSet = true;
            }
            catch (Exception E)
            {
                _Log?.Error(E);
            }

            if (couldSet)
            {
                TextBoxButtons[(int)TextButtons.ReportData_LogRoot].Text = keyboard.InputString;
                _SystemConfigCopy.Loggers.LoggerReportData.LogRoot = keyboard.InputString;
            }
            else
            {
                _SystemConfigCopy.Loggers.LoggerReportData.LogRoot = orgVal;
                TextBoxButtons[(int)TextButtons.ReportData_LogRoot].Text = orgVal;
            }
        }

        /// <summary>
        /// Same check as SetReportDataLog, applied to the Proof of Play root and its derived full
        /// directory.
        /// </summary>
        private void SetPlaysLogRoot()
        {
            string orgVal = _SystemConfigCopy.Loggers.LoggerProofOfPlay.LogRoot;
            _SystemConfigCopy.Loggers.LoggerProofOfPlay.LogRoot = keyboard.InputString;
            bool couldSet = false;

            // Massage input
            try
            {
                DirectoryInfo test = new DirectoryInfo(_SystemConfigCopy.FullProofOfPlayLogDirectory);
                couldSet = true;
            }
            catch (Exception E)
            {
                _Log?.Error(E);
            }

            if (couldSet)
            {
                TextBoxButtons[(int)TextButtons.ProofOfPlay_LogRoot].Text = keyboard.InputString;
                _SystemConfigCopy.Loggers.LoggerProofOfPlay.LogRoot = keyboard.InputString;
            }
            else
            {
                _SystemConfigCopy.Loggers.LoggerProofOfPlay.LogRoot = orgVal;
                TextBoxButtons[(int)TextButtons.ProofOfPlay_LogRoot].Text = orgVal;
            }
        }

        /// <summary>
        /// Same check as SetReportDataLog, applied to the Debug root and its derived full
        /// directory.
        /// </summary>
        private void SetDebugLogRoot()
        {
            string orgVal = _SystemConfigCopy.Loggers.LoggerDebug.LogRoot;
            _SystemConfigCopy.Loggers.LoggerDebug.LogRoot = keyboard.InputString;
            bool couldSet = false;

            // Massage input
            try
            {
                DirectoryInfo test = new DirectoryInfo(_SystemConfigCopy.FullDebugLogDirectory);
                couldSet = true;
            }
            catch (Exception E)
            {
                _Log?.Error(E);
            }

            if (couldSet)
            {
                TextBoxButtons[(int)TextButtons.Debug_LogRoot].Text = keyboard.InputString;
                _SystemConfigCopy.Loggers.LoggerDebug.LogRoot = keyboard.InputString;
            }
            else
            {
                _SystemConfigCopy.Loggers.LoggerDebug.LogRoot = orgVal;
                TextBoxButtons[(int)TextButtons.Debug_LogRoot].Text = orgVal;
            }
        }

        /// <summary>
        /// Accepts only integers above zero. Input such as "0", "-3" or "ten" leaves both field and
        /// copy unchanged. The typed string is stored as given.
        /// </summary>
        private void SetLogMaximumNumberOfBackups()
        {
            int tmp = 0;
            if ((int.TryParse(keyboard.InputString, out tmp)) && (tmp > 0))
            {
                TextBoxButtons[(int)TextButtons.LogMaxBackups].Text = keyboard.InputString;

                _SystemConfigCopy.LogMaxBackups = keyboard.InputString;
            }
        }

        /// <summary>
        /// Zero is accepted here, unlike the backup count.
        /// </summary>
        private void SetLogAgeLimit()
        {
            int tmp = 0;
            if ((int.TryParse(keyboard.InputString, out tmp)) && (tmp >= 0))
            {
                TextBoxButtons[(int)TextButtons.LogAgeLimitDays].Text = keyboard.InputString;

                if (_SystemConfigCopy != null)
                {
                    _SystemConfigCopy.LogAgeLimitDays = keyboard.InputString;
                }
            }
        }

        /// <summary>
        /// Stored as the number followed by the unit toggle's text, e.g. "250" and MB give "250MB".
        /// With Bytes the result "250Bytes" does not parse as a plain number, so SetVisibleData
        /// reads it back through its split path.
        /// </summary>
        private void SetLogDirectorySizeLimit()
        {
            long tmp = 0;
            if ((long.TryParse(keyboard.InputString, out tmp)) && (tmp >= 0))
            {
                TextBoxButtons[(int)TextButtons.LogDirectorySizeLimit].Text = keyboard.InputString;

                if (_SystemConfigCopy != null)
                {
                    string str = TextBoxButtons[(int)TextButtons.LogDirectorySizeUnits].Text;
                    _SystemConfigCopy.LogDirectorySizeLimit = keyboard.InputString + str;
                }
            }
        }

        /// <summary>
        /// Converts minutes to milliseconds: 5 gives 5 * 60 * 1000 = 300000. Positive input yields
        /// at least 60000, so the first branch applies unless the int product wraps for inputs
        /// above 35791. A product that wraps below the floor stores 1000 and leaves the field text
        /// unchanged.
        /// </summary>
        private void SetStatusUploadInterval()
        {
            int tmp = 0;
            if ((int.TryParse(keyboard.InputString, out tmp)) && (tmp > 0))
            {
                int tmpUpInter = tmp * 60 * MIN_STATUS_UPLOAD_INTERVAL;
                if ((tmpUpInter >= MIN_STATUS_UPLOAD_INTERVAL))
                {
                    TextBoxButtons[(int)TextButtons.StatusUploadInterval].Text = keyboard.InputString;
                    _SystemConfigCopy.StatusUploadInterval = tmpUpInter;
                }
                else if (tmpUpInter < MIN_STATUS_UPLOAD_INTERVAL)
                {
                    _SystemConfigCopy.StatusUploadInterval = MIN_STATUS_UPLOAD_INTERVAL;
                }
            }
        }

        /// <summary>
        /// Uses the same minute-to-millisecond conversion, with Logger.MIN_LOG_UPLOAD_INTERVAL as
        /// the floor. The value is stored only on the Debug logger, which is also where
        /// SetVisibleData and TransferRelevantSystemConfigInfo read it.
        /// </summary>
        private void SetLogsUploadInterval()
        {
            int tmp = 0;
            if ((int.TryParse(keyboard.InputString, out tmp)) && (tmp > 0))
            {
                int tmpUpInter = tmp * 60 * MIN_STATUS_UPLOAD_INTERVAL;
                if ((tmpUpInter >= Logger.MIN_LOG_UPLOAD_INTERVAL))
                {
                    TextBoxButtons[(int)TextButtons.LogUploadInterval].Text = keyboard.InputString;
                    _SystemConfigCopy.Loggers.LoggerDebug.LogUploadInterval = tmpUpInter;
                }
                else if (tmpUpInter < Logger.MIN_LOG_UPLOAD_INTERVAL)
                {
                    _SystemConfigCopy.Loggers.LoggerDebug.LogUploadInterval = Logger.MIN_LOG_UPLOAD_INTERVAL;
                }
            }
        }

        /// <summary>
        /// A bare integer gets MB appended: "100" becomes "100MB". Otherwise the first non-digit
        /// must be K, M or G in any case; the text from there is replaced by that letter plus B,
        /// and the digits before it must parse. So "50k" becomes "50KB", while "abc", "1.5G" and
        /// "M" are rejected and nothing changes.
        /// </summary>
        private void SetLogsMaximumSize()
        {
            string txt = keyboard.InputString;

            int txtInt = 100;
            bool goodInput = true;

            if (int.TryParse(txt, out txtInt))
            {
                txt = txtInt.ToString() + "MB";
            }
            else
            {
                // make sure the last two characters are M, G, or K
                char u = ' ';
                // The scan stops at the first non-digit, so anything after a valid K, M or G is
                // dropped: "10MBextra" becomes "10MB".
                for (int i = 0; i < txt.Length; i++)
                {
                    if ((txt[i] < '0' || txt[i] > '9'))
                    {
                        u = Char.ToUpper(txt[i]);
                        if (u == 'K' || u == 'G' || u == 'M')
                        {
                            // Remove the last two letters of txt
                            txt = txt.Substring(0, i).ToString();
                            // Add the B for the unit format
                            txt = string.Format("{0}{1}B", txt, u);
                            // now check the start of txt to make sure it is int.tryparse
                            if (int.TryParse(txt.Substring(0, txt.IndexOf(u)), out txtInt))
                            {
                                goodInput = true;
                                break;
                            }
                            else
                            {
                                goodInput = false;
                                break;
                            }
                        }
                        goodInput = false;
                        break;
                    }
                }
            }

            // goodInput starts true, and only a rejected letter or number part clears it.
            if (goodInput)
            {
                TextBoxButtons[(int)TextButtons.LogMaxSize].Text = txt;
                _SystemConfigCopy.LogMaxSize = txt;
            }
        }

        /// <summary>
        /// Save runs the normal save handler. If that opened the restart prompt, the menu stays
        /// until the prompt is answered. Discard closes without transferring anything, and the next
        /// Add loads a fresh copy.
        /// </summary>
        private void ExitCallback(string btnText, int returnCode)
        {
            _Log.DebugFormat("ExitCallback, Return Code: {0}, button Text {1}", returnCode, btnText);

            // Save Changes
            if (string.Compare(btnText, "Save", StringComparison.OrdinalIgnoreCase) == 0)
            {
                _Log.Debug("Save Deployment Changes");
                OnSavePressed(Keys.Enter);
                // Don't navigate away from warning if we check if we need to restart
                if (!_ShowWarningDialog)
                {
                    // Remove this menu
                    Exited = true;
                    _SelectionMade = false;
                    GameInterface.NavigationManager.RemoveMenu(this, false);
                }
            }
            // Discard Changes
            else if (string.Compare(btnText, "Discard", StringComparison.OrdinalIgnoreCase) == 0)
            {
                _Log.Debug("Discard selected");
                // Remove this menu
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
        /// Replaces any open dialog with a Save/Discard prompt whose answer is handled by
        /// ExitCallback.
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
        /// Copies only the logger-related fields from the working copy into the target, creating
        /// any missing logger entries in the target first so they can be assigned. It then pushes
        /// both upload intervals into the data store as TimeSpans.
        /// </summary>
        private void TransferRelevantSystemConfigInfo(CommonShared.SystemConfig fromSys, CommonShared.SystemConfig toSys)
        {
            if (fromSys == null || toSys == null)
            {
                // Nothing is copied if either side is null.
                return;
            }

            if (toSys.Loggers == null)
            {
                toSys.Loggers = new LoggerConfig();
            }

            if (toSys.Loggers.LoggerReportData == null)
            {
                toSys.Loggers.LoggerReportData = new Logger();
            }
            toSys.Loggers.LoggerReportData.Layout = fromSys.Loggers.LoggerReportData.Layout;
            toSys.Loggers.LoggerReportData.Level = fromSys.Loggers.LoggerReportData.Level;
            toSys.Loggers.LoggerReportData.LogRoot = fromSys.Loggers.LoggerReportData.LogRoot;
            toSys.Loggers.LoggerReportData.LogType = fromSys.Loggers.LoggerReportData.LogType;

            if (toSys.Loggers.LoggerDebug == null)
            {
                toSys.Loggers.LoggerDebug = new Logger();
            }
            toSys.Loggers.LoggerDebug.Layout = fromSys.Loggers.LoggerDebug.Layout;
            toSys.Loggers.LoggerDebug.Level = fromSys.Loggers.LoggerDebug.Level;
            toSys.Loggers.LoggerDebug.LogRoot = fromSys.Loggers.LoggerDebug.LogRoot;
            toSys.Loggers.LoggerDebug.LogType = fromSys.Loggers.LoggerDebug.LogType;

            if (toSys.Loggers.LoggerProofOfPlay == null)
            {
                toSys.Loggers.LoggerProofOfPlay = new Logger();
            }
            toSys.Loggers.LoggerProofOfPlay.Layout = fromSys.Loggers.LoggerProofOfPlay.Layout;
            toSys.Loggers.LoggerProofOfPlay.Level = fromSys.Loggers.LoggerProofOfPlay.Level;
            toSys.Loggers.LoggerProofOfPlay.LogRoot = fromSys.Loggers.LoggerProofOfPlay.LogRoot;
            toSys.Loggers.LoggerProofOfPlay.LogType = fromSys.Loggers.LoggerProofOfPlay.LogType;

            toSys.LogMaxBackups = fromSys.LogMaxBackups;
            toSys.LogMaxSize = fromSys.LogMaxSize;
            // Only the Debug logger carries the log upload interval.
            toSys.Loggers.LoggerDebug.LogUploadInterval = fromSys.Loggers.LoggerDebug.LogUploadInterval;
            toSys.StatusUploadInterval = fromSys.StatusUploadInterval;

            toSys.LogAgeLimitDays = fromSys.LogAgeLimitDays;
            toSys.LogDirectorySizeLimit = fromSys.LogDirectorySizeLimit;

            // Update parsed and cached values
            if (_PluginServices != null)
            {
                // The data store holds the intervals as TimeSpan items. Existing items get a new
                // payload, and missing ones are added under the same key.
                IDataStore ds = (IDataStore)_PluginServices.GlobalServiceContainer.GetService(typeof(IDataStore));
                if (ds != null)
                {
                    IDSItem item;
                    if (ds.GetItem("StatusUploadInterval", out item, false))
                    {
                        // Intervals are stored in milliseconds, so TimeSpan(0, 0, 0, 0, 300000) is
                        // five minutes.
                        item.Payload = new TimeSpan(0, 0, 0, 0, toSys.StatusUploadInterval);
                    }
                    else
                    {
                        item = new DSItem(new TimeSpan(0, 0, 0, 0, toSys.StatusUploadInterval));
                        ds.AddItem("StatusUploadInterval", ref item);
                    }

                    if (ds.GetItem("LogUploadInterval", out item, false))
                    {
                        item.Payload = new TimeSpan(0, 0, 0, 0,
                                                    toSys.Loggers.LoggerDebug.LogUploadInterval);
                    }
                    else
                    {
                        item = new DSItem(new TimeSpan(0, 0, 0, 0,
                                                    toSys.Loggers.LoggerDebug.LogUploadInterval));
                        ds.AddItem("LogUploadInterval", ref item);
                    }
                }
            }
        }

        #endregion Methods
    }
    #endregion Public Classes

    #endregion Classes
}
