/*
 * Shows a paged, filterable view of one debug log file per day and rollover index, plus a detail
 * view for a single entry and a button that asks for a log upload. The constructor builds the
 * panels, filter buttons, date inputs and scrolling list. CalculateRotatedPositions lays them out
 * and calls InitializeList, which fills the list with empty row buttons and sets a flag so the
 * next Update runs OnFilterDate and starts a load through LogFileLoader. When the loader raises
 * its completion event, OnLogFileLoadComplete takes the filtered entries, works out LastPage and
 * calls ShowPage. At the first or last page, the page buttons call GoForwardOrBack, which steps
 * through rollover files and days. CurrentPage, LastPage, MAX_ENTRIES, _CurrentFilter,
 * _ShowFirstPage and _IsEntryBeingShown are shared by all of these handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonShared;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using RENRORIX;
using RENRORIX.Contracts;
using RENRORIX.Component;
using RENRORIX.ContentItem;
using Common.Engine;
using static Common.Engine.LogReader_Debug;
using Common.MenuCreation;

namespace SystemConfig.Logs
{
    /// <summary>
    /// Menu that switches between a list mode (filters, date inputs, paged rows) and an entry mode
    /// (nine detail labels on two panels). The loader owns the file data, and this class only maps
    /// pages to rows and keeps the inputs in step with what was loaded.
    /// </summary>
    public class ContentPlayerLogMenu : MenuBase
    {
        //The current filter that we are on, setting will need to reload the log file
        private CommonShared.FilterTypes _CurrentFilter = FilterTypes.All;

        //Whether the first page is shown after a log file loads, otherwise the last page is shown
        private bool _ShowFirstPage;
        /// <summary>
        /// Working copy taken in the constructor; the code here reads only FullDebugLogDirectory
        /// from it, to tell the loader where the log files are.
        /// </summary>
        private CommonShared.SystemConfig _SystemConfigCopy;
        /// <summary>
        /// Holds the current date's entries, the rollover index, the last loaded date and the
        /// per-level counts, and raises the completion event that drives every page refresh here.
        /// </summary>
        private LogFileLoader _LogFileLoader;
        /// <summary>
        /// True while the detail labels replace the list. ToggleVisibleMode flips it and
        /// ToggleVisibleComponentsForLoading forces it false. The back button checks it first, so
        /// the first press closes an entry instead of the menu.
        /// </summary>
        private bool _IsEntryBeingShown;

        //The current page and last page index of the entries being display
        private int CurrentPage, LastPage;

        //Various buttons necessary for this screen
        #region Conditional Buttons

        private VirtualKeyboard keyboard;

        //Panels to hold the components
        private PanelScaler _FilterPanel, _LogPanel, _FilterDatePanel, 
                            _PageNumPanel, _ExamSide1Panel, _ExamSide2Panel;

        //DropDowns and Buttons that will be utilized for log jumping
        private ScrollingDropDown _LogList;

        //Lock used while building the log entry list
        private readonly System.Object _ListLock = new object();

        /// <summary>
        /// Holds only the Apply Filter button; it is kept in a list so the visibility loops can
        /// treat it like the other controls.
        /// </summary>
        private List<IconButton> _OtherButtons = new List<IconButton>();
        /// <summary>
        /// Indexed by LabelTypes (page maximum plus the four date captions); its five slots are
        /// pre-filled with null in the constructor before being assigned.
        /// </summary>
        private List<TextComponent> _Lbls = new List<TextComponent>();
        /// <summary>
        /// Indexed by EntryLabelTypes; these nine labels are visible only while an entry is shown.
        /// </summary>
        private List<TextComponent> _EntryLbls = new List<TextComponent>();

        //The input fields for filtering
        private List<InputFieldButton> _FilterInputButtons = new List<InputFieldButton>();

        //The icon buttons for filtering
        private List<IconButton> _FilterIconButtons = new List<IconButton>();

        //Holds the components that are hidden while a log file is loading
        private List<ScreenComponent> _HiddenDuringLoad = new List<ScreenComponent>();

        //The color for marking the selected filter type button
        private Color _Filter_Selected = new Color(119, 192, 67, 255),
                      _Filter_NoEntries = CustomColors.Accent_Gray;

        //Holds the last input field filter press selected, allows us to overlap the keyboard button functionality
        private CommonShared.FilterTypes _LastFilterButtonPressed = FilterTypes.NULL;

        //Button for uploading logs to the server
        private IconButton _UploadLogsButton;
        #endregion

        //Holds all of the filtered entries and total page counts
        private List<LogEntry> FilteredEntries = new List<LogEntry>();

        //the total amount of entries we want to show at a time
        private int MAX_ENTRIES = 18;

        //holds the header size values
        private Vector2 _LogItemSize = Vector2.Zero;

        //controls uploading spam
        private TimeSpan _LastUploadTime;

        /// <summary>
        /// Compared in Update against the seconds since _LastUploadTime; the button is re-enabled
        /// only once the gap is strictly greater than this value.
        /// </summary>
        private int _UploadCooldown = 10;//seconds (10 seconds)

        /// <summary>
        /// Set by InitializeList after the row buttons are rebuilt and consumed by the next Update,
        /// which reloads using whatever the date inputs hold at that moment.
        /// </summary>
        private bool _NeedToReloadDate = false;

        /// <summary>
        /// Constrcutor for the ContentPlayerLogMenu
        /// </summary>
        /// <param name="serviceContainer">The service container for services</param>
        /// <param name="parentScreen">The parent screen that will hold this menu</param>
        /// <param name="contentManager">The content manager that has all of the components required for this menu</param>
        /// <param name="panel">The menu's panel, used for scaling</param>
        public ContentPlayerLogMenu(RENRORIX.Contracts.IPluginServices serviceContainer, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
            : base(serviceContainer, parentScreen, contentManager, panel, "Content Player Log", 1920, 1080, true)
        {
            // The background colour is read back in Draw, which paints the background itself
            // because _DrawBackgroundInMenuBase is turned off at the end of the constructor.
            MenuBackgroundColor = CustomColors.Background_Light;

            _CustomExitLogic = true;

            // One keyboard serves all five numeric inputs; OnKeyboardReturn decides which field
            // receives the typed value from _LastFilterButtonPressed.
            keyboard = new VirtualKeyboard(_Engine.MainAppScreen, _ContentManager, _Engine.MainAppScreen);

            // The as-cast yields null if the working copy is some other type, and the next
            // statement dereferences it, so the handler must return a CommonShared.SystemConfig
            // here.
            _SystemConfigCopy = SystemCfgHandler.GetNewWorkingCopy() as CommonShared.SystemConfig;

            // Subscribing before any load is requested ensures no completion is missed;
            // OnLogFileLoadComplete is the only place that fills FilteredEntries.
            _LogFileLoader = new LogFileLoader(_Engine.DebugLogger, _SystemConfigCopy.FullDebugLogDirectory);
            _LogFileLoader.OnLoadLogFileComplete += OnLogFileLoadComplete;

            #region Size Zone Components

            //Create the size zones for the utility buttons
            for (int I = 0; I < 5; I++)
            {
                // The lists are padded with nulls so the enum-indexed assignments below can write
                // into existing slots. The counts (5, 6, 5, 9) match TOTAL_TYPES of each enum, and
                // every slot must be filled before the AddComponent and visibility loops run, or
                // those loops hit a null.
                _FilterInputButtons.Add(null);
            }
            for (int I = 0; I < 6; I++)
            {
                _FilterIconButtons.Add(null);
            }
            for (int I = 0; I < 5; I++)
            {
                _Lbls.Add(null);
            }
            for (int I = 0; I < 9; I++)
            {
                _EntryLbls.Add(null);
            }

            //Get the header size 
            Vector2 HeaderSize = GameInterface.MainMenuHeader.GetHeaderSize(_InPortraitMode);

            #region Upload Logs DropDown

            //The upload utility button
            _UploadLogsButton = new IconButton("UPLOAD", this, _ContentManager, this.Panel, Vector2.Zero,
                                                                StyleSettings.UtilityButton_Size.X, StyleSettings.UtilityButton_Size.Y,
                                                                ButtonBase.OSButtonState.UP, ButtonBase.ButtonType.TEXT_BUTTON, GameInterface.UtilityButton_Texture,
                                                                GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture,
                                                                GameInterface.UtilityButton_Texture);

            // The upload button is a text-and-globe utility button. Its position is set only in
            // CalculateRotatedPositions, at the bottom-left corner.
            _UploadLogsButton.SetUpButton("icon-up-globe.xnb", "UPLOAD LOGS", CustomColors.Label_Color,
                                            CustomColors.Label_Color, StyleSettings.UtilityButton_TextHeightScale,
                                            StyleSettings.UtilityButton_IconGap - 2, StyleSettings.UtilityButton_Padding - new Vector4(2),
                                            IconButton.ContentAlignment.IconLeft, Color.White, Color.White, true, true);

            // A release calls OnUploadClicked, which ignores presses while the cooldown keeps the
            // button disabled.
            _UploadLogsButton.OnButtonReleased = new ButtonBase.ButtonEventDelegate(OnUploadClicked);

            #endregion

            #region Create the panels

            // Only sizes are given here; every panel position is computed in
            // CalculateRotatedPositions, and some heights are shrunk later with ResetOriginalSize
            // to fit their contents.
            _FilterPanel = new PanelScaler(this, _ContentManager, this.Panel, "Content Player Log - Filter Type Panel", 360, 400);

            _LogPanel = new PanelScaler(this, _ContentManager, this.Panel, "Content Player Log - Log Panel", 1400, 830);
            _LogPanel.Depth = 0;//in front of everything

            _FilterDatePanel = new PanelScaler(this, _ContentManager, this.Panel, 
                                                    "Content Player Log - Date Panel", 430, 260);

            _PageNumPanel = new PanelScaler(this, _ContentManager, this.Panel, 
                                                "Content Player Log - Page Number Panel", 200, 40);

            _ExamSide1Panel = new PanelScaler(this, _ContentManager, this.Panel, 
                                                "Content Player Log - Exam Side 1 Panel", 800, 800);

            _ExamSide2Panel = new PanelScaler(this, _ContentManager, this.Panel, 
                                                "Content Player Log - Exame Side 2 Panel", 800, 800);
            #endregion

            #region Log Entry List

            #region Create the List Part of the Menu with the Input Fields

            //This number of ESPs are needed, 30 each less 1 top, and 1 bottom for page up page down
            int MaxESP = 29;
            //Offset is the size of the font setting, title, plus the button height for page up or page down
            int Offset = 212;
            //The border size of each item in the list
            int BorderSize = 1;
            //the box height, capped by the panel object, or by max ESP
            //Note: Shrink size incase panel max is too large
            int BoxHeight = (_LogPanel.Height - Offset) / (MaxESP + BorderSize) - BorderSize;
            #endregion

            #region Create The Log List

            // With the 1400x830 log panel, BoxHeight is (830 - 212) / 30 - 1 = 20 - 1 = 19 in
            // integer arithmetic, so the list height is 19 * 30 - 1 + 212 = 781. The same formula
            // is repeated for each orientation in CalculateRotatedPositions.
            _LogList = new ScrollingDropDown(this, contentManager, _LogPanel, new Vector2(0, 0),
                                                _LogPanel.Width, (BoxHeight) * (MaxESP + BorderSize) - BorderSize + Offset,
                                                "CP Log List Drop Down", this.Depth);

            // The first argument here is MaxESP (29); the later layout calls pass the current item
            // height in that position instead.
            _LogList.SetUpScrollingList(MaxESP, CustomColors.Background_Light_Accent, CustomColors.Background_Light_Accent,
                                        CustomColors.DarkenColor(CustomColors.Background_Light_Accent), 2, 1,
                                        true, true,
                                        false, false);
            //Set the log item size
            _LogItemSize = new Vector2(_LogList.ItemSize.X, _LogList.ItemSize.Y);

            //Overide the default up and down button action for the list
            _LogList.OverridePageUpPageDownButtons(OnPageUp, OnPageDown);
            // Page up/down and top/bottom are routed to this menu's handlers, so scrolling moves
            // through log pages (and, at the ends, through files and days) rather than through the
            // list's own items.
            _LogList.OverrideTopDownButtons(OnTop, OnBottom);
            // Allows the list controls to act even when there are no rows to scroll, so OnPageUp
            // and OnPageDown can still reach neighbouring files when the current file is empty.
            _LogList.SetCanScrollWithoutContent(true);
            #endregion

            #endregion

            #region Create the filter buttons on the front end

            #region Create Page Number Input
            // Used both as the vertical gap between stacked filter buttons and date rows, and as
            // the offset that starts each next row.
            int padding = StyleSettings.Label_InputGap;

            // The page input is centred in its panel: at x = width / 4 with width / 2, that is x
            // 50 and width 100 for the 200-wide panel. It shows the 1-based current page written
            // by ShowPage.
            _FilterInputButtons[(int)InputFieldFilterTypes.Page] = new InputFieldButton(this, _ContentManager, _PageNumPanel, FilterTypes.Page.ToString(), new Vector2(_PageNumPanel.Width / 4, 0),
                                                                                _PageNumPanel.Width / 2, StyleSettings.InputField_Height, _FontName, string.Empty, 1, StyleSettings.Border_Radius, CustomColors.InputField_Border,
                                                                                CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.Center, Keys.None, "");
            _FilterInputButtons[(int)InputFieldFilterTypes.Page].FontSize = StyleSettings.Font_SubHeaderSize;

            _FilterInputButtons[(int)InputFieldFilterTypes.Page].OnButtonReleased =
                                                                    new ButtonBase.ButtonEventDelegate(OnPage);

            // Placed 3 px to the right of the page input; the "/#" placeholder is replaced by
            // ShowPage with "/" plus the page count.
            _Lbls[(int)LabelTypes.Max] = CreateNewLabel(_PageNumPanel, new Vector2(_FilterInputButtons[(int)InputFieldFilterTypes.Page].Position.X + _FilterInputButtons[(int)InputFieldFilterTypes.Page].Width + 3,
                                                                                _FilterInputButtons[(int)InputFieldFilterTypes.Page].Position.Y), 
                                                                                _PageNumPanel.Width / 2, StyleSettings.InputField_Height, "/#",
                                                                                CenterMode.Center, CustomColors.Label_Color, true, false, true);
            // Shrinks the page panel to end at the bottom of the input, so layouts that stack
            // panels use the real height.
            _PageNumPanel.ResetOriginalSize(_PageNumPanel.Width, (int)(_FilterInputButtons[(int)InputFieldFilterTypes.Page].Position.Y + _FilterInputButtons[(int)InputFieldFilterTypes.Page].Height));

            #endregion

            #region DebugFilterTypes
            // BtnLoc walks down the filter panel; each button is placed at its current Y, and then
            // Y advances by padding plus the 50 px button height.
            Vector2 BtnLoc = Vector2.Zero;
            //The height of the buttons is 50
            int FilterBtnHeight = 50;

            // One bordered texture is shared by all six filter buttons; their colours come from
            // the up/down tints given to SetUpButton and changed later by AdjustVisibleFilters.
            Texture2D DefaultButton = RoundedRectangle.CreateBorderedRectangle(_Engine.GraphicsDevice,
                                                                                _FilterPanel.Width, FilterBtnHeight,
                                                                                3,
                                                                                1,
                                                                                CustomColors.DarkenColor(Color.White, 1), Color.White);

            #region All

            // The button text set below ("ALL", "ERROR", and so on) is what OnFilter and
            // AdjustVisibleFilters switch on, so any change to these texts must be made in all
            // three places.
            _FilterIconButtons[(int)ButtonFilterTypes.All_Messages] = new IconButton(FilterTypes.All.ToString(), this, _ContentManager, _FilterPanel, BtnLoc, _FilterPanel.Width, FilterBtnHeight, 
                                                                            ButtonBase.OSButtonState.UP, ButtonBase.ButtonType.TEXT_BUTTON, 
                                                                            DefaultButton, DefaultButton, DefaultButton, DefaultButton);
            _FilterIconButtons[(int)ButtonFilterTypes.All_Messages].SetUpButton("icon-lock.xnb", "ALL", Color.White, Color.Transparent, 0.5f, 10, new Vector4(10), IconButton.ContentAlignment.Left,
                                                                            CustomColors.LightColor(CustomColors.ZALVATRO_BrightBlue), CustomColors.ZALVATRO_BrightBlue, false, true);

            // All six filter buttons share OnFilter, which finds the pressed one through its
            // ReleaseTrigger.
            _FilterIconButtons[(int)ButtonFilterTypes.All_Messages].OnButtonReleased = OnFilter;
            _FilterIconButtons[(int)ButtonFilterTypes.All_Messages].AddComponent(this);

            // Advances to the next slot; with padding P, the k-th button (0-based) sits at Y = k *
            // (P + 50).
            BtnLoc.Y += padding + FilterBtnHeight;

            #endregion

            #region Error

            _FilterIconButtons[(int)ButtonFilterTypes.Error_Messages] = new IconButton(FilterTypes.Error.ToString(), this,
                                                                            _ContentManager,
                                                                            _FilterPanel, BtnLoc, 
                                                                            _FilterPanel.Width, FilterBtnHeight, ButtonBase.OSButtonState.UP,
                                                                            ButtonBase.ButtonType.TEXT_BUTTON, 
                                                                            DefaultButton, DefaultButton,
                                                                            DefaultButton, DefaultButton);
            _FilterIconButtons[(int)ButtonFilterTypes.Error_Messages].SetUpButton("icon-hex-exit.xnb", "ERROR", Color.White, Color.White, 0.5f, 10, new Vector4(10), IconButton.ContentAlignment.Left,
                                                                            CustomColors.LightColor(CustomColors.Error),  CustomColors.Error, false, true);

            _FilterIconButtons[(int)ButtonFilterTypes.Error_Messages].OnButtonReleased = OnFilter;
            _FilterIconButtons[(int)ButtonFilterTypes.Error_Messages].AddComponent(this);

            BtnLoc.Y += padding + FilterBtnHeight;

            #endregion

            #region Warning

            _FilterIconButtons[(int)ButtonFilterTypes.Warning_Messages] = new IconButton(FilterTypes.Warn.ToString(), this,
                                                                            _ContentManager, _FilterPanel, 
                                                                            BtnLoc, _FilterPanel.Width, FilterBtnHeight, 
                                                                            ButtonBase.OSButtonState.UP, ButtonBase.ButtonType.TEXT_BUTTON, 
                                                                            DefaultButton, DefaultButton, 
                                                                            DefaultButton, DefaultButton);
            _FilterIconButtons[(int)ButtonFilterTypes.Warning_Messages].SetUpButton("icon-warning.xnb", "WARNING", Color.White, Color.White, 0.5f, 10, new Vector4(10), IconButton.ContentAlignment.Left,
                                                                            CustomColors.LightColor(CustomColors.Warning), CustomColors.Warning, false, true);

            _FilterIconButtons[(int)ButtonFilterTypes.Warning_Messages].OnButtonReleased = OnFilter;
            _FilterIconButtons[(int)ButtonFilterTypes.Warning_Messages].AddComponent(this);

            BtnLoc.Y += padding + FilterBtnHeight;

            #endregion

            #region Debug

            _FilterIconButtons[(int)ButtonFilterTypes.Debug_Messages] = new IconButton(FilterTypes.Debug.ToString(), this,
                                                                            _ContentManager, _FilterPanel,
                                                                            BtnLoc, _FilterPanel.Width, 
                                                                            FilterBtnHeight, ButtonBase.OSButtonState.UP, ButtonBase.ButtonType.TEXT_BUTTON,
                                                                            DefaultButton, DefaultButton, DefaultButton,
                                                                            DefaultButton);

            _FilterIconButtons[(int)ButtonFilterTypes.Debug_Messages].SetUpButton("icon-browse.xnb", "DEBUG", Color.White, Color.White, 0.5f, 10, new Vector4(10), IconButton.ContentAlignment.Left,
                                                                            CustomColors.LightColor(CustomColors.Accent_Green), CustomColors.Accent_Green, false, true);

            _FilterIconButtons[(int)ButtonFilterTypes.Debug_Messages].OnButtonReleased = OnFilter;
            _FilterIconButtons[(int)ButtonFilterTypes.Debug_Messages].AddComponent(this);

            BtnLoc.Y += padding + FilterBtnHeight;

            #endregion

            #region Fatal

            _FilterIconButtons[(int)ButtonFilterTypes.Fatal_Messages] = new IconButton(FilterTypes.Fatal.ToString(), this,
                                                                            _ContentManager, _FilterPanel, BtnLoc, _FilterPanel.Width,
                                                                            FilterBtnHeight, ButtonBase.OSButtonState.UP, 
                                                                            ButtonBase.ButtonType.TEXT_BUTTON, 
                                                                            DefaultButton, DefaultButton, 
                                                                            DefaultButton, DefaultButton);
            _FilterIconButtons[(int)ButtonFilterTypes.Fatal_Messages].SetUpButton("icon-bang.xnb", "FATAL", Color.White, Color.White, 0.5f, 10, new Vector4(10), IconButton.ContentAlignment.Left,
                                                                            CustomColors.LightColor(CustomColors.Error),  CustomColors.DarkenColor(CustomColors.Error), false, true);

            _FilterIconButtons[(int)ButtonFilterTypes.Fatal_Messages].OnButtonReleased = OnFilter;
            _FilterIconButtons[(int)ButtonFilterTypes.Fatal_Messages].AddComponent(this);

            BtnLoc.Y += padding + FilterBtnHeight;

            #endregion

            #region Info

            _FilterIconButtons[(int)ButtonFilterTypes.Info_Messages] = new IconButton(FilterTypes.Info.ToString(), this, 
                                                                            _ContentManager, _FilterPanel, 
                                                                            BtnLoc, _FilterPanel.Width, FilterBtnHeight,
                                                                            ButtonBase.OSButtonState.UP, ButtonBase.ButtonType.TEXT_BUTTON, 
                                                                            DefaultButton, DefaultButton, 
                                                                            DefaultButton, DefaultButton);
            _FilterIconButtons[(int)ButtonFilterTypes.Info_Messages].SetUpButton("icon-information.xnb", "INFO", Color.White, Color.White, 0.5f, 10, new Vector4(10), IconButton.ContentAlignment.Left,
                                                                            CustomColors.LightColor(CustomColors.Info),  CustomColors.DarkenColor(CustomColors.Info), false, true);

            _FilterIconButtons[(int)ButtonFilterTypes.Info_Messages].OnButtonReleased = OnFilter;
            _FilterIconButtons[(int)ButtonFilterTypes.Info_Messages].AddComponent(this);

            BtnLoc.Y += padding;

            // The filter panel height becomes the bottom of the Info button, which is 5 * (P + 50)
            // + 50 for padding P, so the last padding step above does not add height.
            _FilterPanel.ResetOriginalSize(_FilterPanel.Width, (int)(_FilterIconButtons[(int)ButtonFilterTypes.Info_Messages].Position.Y + _FilterIconButtons[(int)ButtonFilterTypes.Info_Messages].Height));
            #endregion

            #endregion

            #endregion

            #region Filter Date Inputs

            // Shrinks the date captions relative to the size that CreateNewLabel gives them.
            float fontScale = 0.78f;
            BtnLoc = Vector2.Zero;

            // Captions take a quarter of the panel minus 5: 430 / 4 = 107 in integer division, so
            // 102 px wide. Right-aligned, they end 5 px before the inputs, which start at x 107.
            int labelweaken = -5;

            int labelwidth = (_FilterDatePanel.Width / 4) + labelweaken;

            #region Month Input
            _Lbls[(int)LabelTypes.Month] = CreateNewLabel(_FilterDatePanel, BtnLoc, labelwidth, StyleSettings.InputField_Height, "Month:", CenterMode.Right_Center, CustomColors.Label_Color, true, false, true);
            _Lbls[(int)LabelTypes.Month].FontSize *= fontScale;

            BtnLoc = new Vector2(_FilterDatePanel.Width / 4, BtnLoc.Y);

            // Month, Day and Year start out holding today's values and RollOver holds the loader's
            // current index, so the first deferred load in Update targets today.
            _FilterInputButtons[(int)InputFieldFilterTypes.Month] = new InputFieldButton(this, _ContentManager, _FilterDatePanel, FilterTypes.Month.ToString(), BtnLoc,
                                                                                _FilterDatePanel.Width / 2, StyleSettings.InputField_Height, _FontName, DateTime.Now.Month.ToString(), 1, StyleSettings.Border_Radius, CustomColors.InputField_Border,
                                                                                CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.Center, Keys.None, "");
            _FilterInputButtons[(int)InputFieldFilterTypes.Month].FontSize = StyleSettings.Font_SubHeaderSize;

            _FilterInputButtons[(int)InputFieldFilterTypes.Month].OnButtonReleased =
                                                                    new ButtonBase.ButtonEventDelegate(OnMonth);

            #endregion

            #region Day Input
            // Each date row starts below the previous input by its height plus padding; the
            // caption sits at x 0 and the input at a quarter of the width.
            BtnLoc = new Vector2(0, BtnLoc.Y + _FilterInputButtons[(int)InputFieldFilterTypes.Month].Height + padding);
            _Lbls[(int)LabelTypes.Day] = CreateNewLabel(_FilterDatePanel, BtnLoc, labelwidth, StyleSettings.InputField_Height, "Day:", CenterMode.Right_Center, CustomColors.Label_Color, true, false, true);
            _Lbls[(int)LabelTypes.Day].FontSize *= fontScale;
            
            BtnLoc = new Vector2(_FilterDatePanel.Width / 4, BtnLoc.Y);

            _FilterInputButtons[(int)InputFieldFilterTypes.Day] = new InputFieldButton(this, _ContentManager, _FilterDatePanel, FilterTypes.Day.ToString(), BtnLoc,
                                                                                _FilterDatePanel.Width / 2, StyleSettings.InputField_Height, _FontName, DateTime.Now.Day.ToString(), 1, StyleSettings.Border_Radius, CustomColors.InputField_Border,
                                                                                CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.Center, Keys.None, "");
            _FilterInputButtons[(int)InputFieldFilterTypes.Day].FontSize = StyleSettings.Font_SubHeaderSize;

            _FilterInputButtons[(int)InputFieldFilterTypes.Day].OnButtonReleased =
                                                                    new ButtonBase.ButtonEventDelegate(OnDay);
            #endregion

            #region Year Input
            BtnLoc = new Vector2(0, BtnLoc.Y + _FilterInputButtons[(int)InputFieldFilterTypes.Day].Height + padding);
            _Lbls[(int)LabelTypes.Year] = CreateNewLabel(_FilterDatePanel, BtnLoc, labelwidth, StyleSettings.InputField_Height, "Year:", CenterMode.Right_Center, CustomColors.Label_Color, true, false, true);
            _Lbls[(int)LabelTypes.Year].FontSize *= fontScale;

            BtnLoc = new Vector2(_FilterDatePanel.Width / 4, BtnLoc.Y);

            _FilterInputButtons[(int)InputFieldFilterTypes.Year] = new InputFieldButton(this, _ContentManager, _FilterDatePanel, FilterTypes.Year.ToString(), BtnLoc,
                                                                                _FilterDatePanel.Width / 2, StyleSettings.InputField_Height, _FontName, DateTime.Now.Year.ToString(), 1, StyleSettings.Border_Radius, CustomColors.InputField_Border,
                                                                                CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.Center, Keys.None, "");
            _FilterInputButtons[(int)InputFieldFilterTypes.Year].FontSize = StyleSettings.Font_SubHeaderSize;

            _FilterInputButtons[(int)InputFieldFilterTypes.Year].OnButtonReleased =
                                                                    new ButtonBase.ButtonEventDelegate(OnYear);
            #endregion

            #region RollOver Input
            BtnLoc = new Vector2(0, BtnLoc.Y + _FilterInputButtons[(int)InputFieldFilterTypes.Year].Height + padding);
            _Lbls[(int)LabelTypes.RollOver] = CreateNewLabel(_FilterDatePanel, BtnLoc, labelwidth, StyleSettings.InputField_Height, "Rollover:", CenterMode.Right_Center, CustomColors.Label_Color, true, false, true);
            _Lbls[(int)LabelTypes.RollOver].FontSize *= fontScale;

            BtnLoc = new Vector2(_FilterDatePanel.Width / 4, BtnLoc.Y);

            // Seeded from the loader's RollOverIndex rather than a date part; OnKeyboardReturn
            // writes both this text and the loader index when it is edited.
            _FilterInputButtons[(int)InputFieldFilterTypes.RollOver] = new InputFieldButton(this, _ContentManager, _FilterDatePanel, FilterTypes.RollOver.ToString(), BtnLoc,
                                                                                _FilterDatePanel.Width / 2, StyleSettings.InputField_Height, _FontName, _LogFileLoader.RollOverIndex.ToString(), 1, StyleSettings.Border_Radius, CustomColors.InputField_Border,
                                                                                CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.Center, Keys.None, "");
            _FilterInputButtons[(int)InputFieldFilterTypes.RollOver].FontSize = StyleSettings.Font_SubHeaderSize;

            _FilterInputButtons[(int)InputFieldFilterTypes.RollOver].OnButtonReleased =
                                                                    new ButtonBase.ButtonEventDelegate(OnRollOver);
            #endregion


            // Apply sits under the RollOver input, lined up with the inputs' left edge and
            // matching their half-panel width.
            BtnLoc = new Vector2(_FilterInputButtons[(int)InputFieldFilterTypes.RollOver].Position.X, BtnLoc.Y + _FilterInputButtons[(int)InputFieldFilterTypes.RollOver].Height + padding);
            Texture2D SuccessButton = RoundedRectangle.CreateBorderedRectangle(_Engine.GraphicsDevice,
                                                                                _FilterDatePanel.Width/2, FilterBtnHeight,
                                                                                3,
                                                                                1,
                                                                                CustomColors.DarkenColor(CustomColors.Success),
                                                                                CustomColors.Success);
            
            IconButton Apply = new IconButton("Apply Filter", this, _ContentManager, _FilterDatePanel, BtnLoc,
                                                                            _FilterDatePanel.Width / 2, FilterBtnHeight, ButtonBase.OSButtonState.UP, ButtonBase.ButtonType.TEXT_BUTTON,
                                                                            SuccessButton, SuccessButton, SuccessButton, SuccessButton);
            Apply.SetUpButton("icon-check.xnb", "Apply Filter", Color.White, Color.White, 0.5f, 10, new Vector4(10), IconButton.ContentAlignment.Left,
                                                                            Color.White, CustomColors.DarkenColor(Color.White), false, true);

            // Apply and the deferred reload in Update both go through OnFilterDate, which reads
            // all four date inputs.
            Apply.OnButtonReleased = OnFilterDate;
            _OtherButtons.Add(Apply);

            // The date panel height ends at the Apply button's bottom edge.
            _FilterDatePanel.ResetOriginalSize(_FilterDatePanel.Width, (int)(Apply.Position.Y + Apply.Height));
            #endregion

            #region Create The Exam Side 1 Panel
            //Put In the other labels
            _EntryLbls[(int)EntryLabelTypes.TimeStamp] = CreateNewLabel(_ExamSide1Panel, new Vector2(0, 0), 800, 32, "Time Stamp: ", CenterMode.UpLeft, CustomColors.Label_Color, false, true, false);
            // Side 1 labels are stacked at 40 px steps with 32 px heights; Message gets 200 px and
            // Data 400 px, and Throwable fills all of side 2. They start hidden and are shown only
            // in entry mode.
            _EntryLbls[(int)EntryLabelTypes.Level] = CreateNewLabel(_ExamSide1Panel, new Vector2(0, 40), 800, 32, "Level: ", CenterMode.UpLeft, CustomColors.Label_Color, false, true, false);
            _EntryLbls[(int)EntryLabelTypes.Thread] = CreateNewLabel(_ExamSide1Panel, new Vector2(0, 80), 800, 32, "Thread: ", CenterMode.UpLeft, CustomColors.Label_Color, false, true, false);
            _EntryLbls[(int)EntryLabelTypes.Class] = CreateNewLabel(_ExamSide1Panel, new Vector2(0, 120), 800, 32, "Class: ", CenterMode.UpLeft, CustomColors.Label_Color, false, true, false);
            _EntryLbls[(int)EntryLabelTypes.Method] = CreateNewLabel(_ExamSide1Panel, new Vector2(0, 160), 800, 32, "Method: ", CenterMode.UpLeft, CustomColors.Label_Color, false, true, false);
            _EntryLbls[(int)EntryLabelTypes.Line] = CreateNewLabel(_ExamSide1Panel, new Vector2(0, 200), 800, 32, "Line: ", CenterMode.UpLeft, CustomColors.Label_Color, false, true, false);
            _EntryLbls[(int)EntryLabelTypes.Message] = CreateNewLabel(_ExamSide1Panel, new Vector2(0, 240), 800, 200, "Message: ", CenterMode.UpLeft, CustomColors.Label_Color, false, true, false);
            _EntryLbls[(int)EntryLabelTypes.Data] = CreateNewLabel(_ExamSide1Panel, new Vector2(0, 440), 800, 400, "Data: ", CenterMode.UpLeft, CustomColors.Label_Color, false, true, false);
            _EntryLbls[(int)EntryLabelTypes.Throwable] = CreateNewLabel(_ExamSide2Panel, new Vector2(0, 0), 800, 800, "Throwable: ", CenterMode.UpLeft, CustomColors.Label_Color, false, true, false);

            // Uses Throwable as the last index, so all nine entry labels get a font size of 25 and
            // the sizes from label creation are replaced.
            for (int I = 0; I <= (int)EntryLabelTypes.Throwable; I++)
            {
                _EntryLbls[I].FontSize = 25f;
            }
            #endregion

            #region Create Hidden Components

            //Add parts that should be hidden during loading but possesed outside of MenuBase.cs
            _HiddenDuringLoad.Add(_Lbls[(int)LabelTypes.Month]);
            // These labels are not in the lists that ToggleVisibleComponentsForLoading walks
            // directly, so they are gathered here to be hidden while a file loads.
            _HiddenDuringLoad.Add(_Lbls[(int)LabelTypes.Day]);
            _HiddenDuringLoad.Add(_Lbls[(int)LabelTypes.Year]);
            _HiddenDuringLoad.Add(_Lbls[(int)LabelTypes.Max]);
            _HiddenDuringLoad.Add(_Lbls[(int)LabelTypes.RollOver]);

            #endregion

            #region Add Screen Components

            // Registers every input and filter button with this menu; a slot left null by the
            // padding loops would throw here.
            foreach (var a in _FilterInputButtons)
            {
                a.AddComponent(this);
            }

            foreach (var a in _FilterIconButtons)
            {
                a.AddComponent(this);
            }

            foreach (var a in _OtherButtons)
            {
                a.AddComponent(this);
            }

            // The list registers itself; its rows are only created later, in InitializeList.
            _LogList.AddComponent();
            #endregion

            #endregion

            // Layout runs with force set, but the branch that positions panels and rebuilds rows
            // needs _Initialized to be true at this moment.
            CalculateRotatedPositions(_InPortraitMode, true);

            // The menu blocks drawing, input and updates of what lies beneath it.
            this.Visible = true;
            this.Initialized = true;
            this.BlocksDraw = true;
            this.BlocksInput = true;
            this.BlocksUpdate = true;
            // Draw paints the background itself, so the base must not draw it again.
            _DrawBackgroundInMenuBase = false;
        }
        /// <summary>
        /// This method is used to calculate the setting positions and rotated positions for a menu
        /// </summary>
        /// <param name="_PortraitMode">Whether or not the screen is in portrait mode</param>
        /// <param name="force">Whether or not to calculate positions if the menu is initialized</param>
        public override void CalculateRotatedPositions(bool _PortraitMode, bool force)
        {
            // Stored first so every size and header lookup below uses the new orientation.
            _InPortraitMode = _PortraitMode;

            // Panel layout and row rebuilding happen only when forced on an initialized menu; the
            // base call at the end always runs.
            if (force)
            {
                if (_Initialized)
                {
                    // Width and height are the base menu's landscape or portrait size and anchor
                    // all the centring below.
                    int width = base.Size_LandScape.X;
                    int height = base.Size_LandScape.Y;
                    if (_InPortraitMode)
                    {
                        width = base.Size_Portrait.X;
                        height = base.Size_Portrait.Y;
                    }

                    #region Upload Logs DropDown

                    //The upload utility button
                    Vector2 HeaderSize = GameInterface.MainMenuHeader.GetHeaderSize(_InPortraitMode);

                    // Keeps the upload button 5 px from the left and bottom edges in both
                    // orientations.
                    _UploadLogsButton.Position = new Vector2(5, height - 5 - _UploadLogsButton.Height);
                    #endregion

                    //This number of ESPs are needed, 30 each less 1 top, and 1 bottom for page up page down
                    int MaxESP = 29;
                    //Y offset for the controls buttons
                    int Offset = 212;
                    //The border size of each item in the list
                    int BorderSize = 1;

                    // Landscape puts the log list on the left and stacks the filter, date and page
                    // panels in a column to its right.
                    if (!base.InPortraitMode)
                    {
                        //Set the size of the log panel
                        _LogPanel.ResetOriginalSize(1400, 830);

                        //Set the log panel and filter panel to sit in the center
                        //the left side
                        int BoxHeight = (_LogPanel.Height - Offset) / (MaxESP + BorderSize) - BorderSize;
                        // The list height is rebuilt from the panel height so that the 29 rows
                        // plus borders and the 212 px of controls fit exactly (781 for an 830
                        // panel).
                        _LogList.Height = (BoxHeight) * (MaxESP + BorderSize) - BorderSize + Offset;
                        _LogList.Width = _LogPanel.Width;
                        //Set the size
                        _LogList.SetUpDropDown(new Vector2(_LogList.Width - _LogList.BorderSize * 2, _LogList.ItemSize.Y),
                                                _LogList.AccentColor, _LogList.BorderSize, _LogList.Padding);
                        //Set button sizes
                        _LogList.SetUpScrollingList((int)_LogList.ItemSize.Y, _LogList.AccentColor, _LogList.ScrollBtn_UpColor,
                                                        _LogList.ScrollBtn_DnColor, _LogList.BorderSize, _LogList.Padding,
                                                        true,true, false, false);
                        //Set the log item size
                        _LogItemSize = new Vector2(_LogList.ItemSize.X, _LogList.ItemSize.Y);

                        // Centres the log panel plus filter column as one block at Y 250. For a
                        // 1920 screen and a spacing of 40, X = 960 - (1400 + 360 + 40) / 2 = 60.
                        _LogPanel.Position = new Vector2((width / 2) - ((_LogPanel.Width +
                             _FilterPanel.Width + StyleSettings.General_Spacing_Large) / 2), 250);
                        
                        //The middle, filter panel
                        _FilterPanel.Position = new Vector2(_LogPanel.Position.X + _LogPanel.Width + StyleSettings.General_Spacing_Large,
                                                                   _LogPanel.Position.Y);

                        // The date panel goes under the filter panel, and the page panel under
                        // that, each separated by the large spacing.
                        _FilterDatePanel.Position = new Vector2(_FilterPanel.Position.X, _FilterPanel.Position.Y + _FilterPanel.Height + StyleSettings.General_Spacing_Large);

                        _PageNumPanel.Position = new Vector2(_FilterPanel.Position.X, _FilterDatePanel.Position.Y + _FilterDatePanel.Height + StyleSettings.General_Spacing_Large);

                        // The two detail panels sit side by side, split around the centre line by
                        // half the large spacing on each side.
                        _ExamSide1Panel.Position = new Vector2((width / 2) - StyleSettings.General_Spacing_Large / 2 - _ExamSide1Panel.Width,
                                                                    StyleSettings.Panel_TopPosition);

                        _ExamSide2Panel.Position = new Vector2((width / 2) + StyleSettings.General_Spacing_Large / 2,
                                                                     StyleSettings.Panel_TopPosition);
                    }
                    else
                    {
                        //Set the size of the log panel
                        _LogPanel.ResetOriginalSize(950, 1200);

                        //Set the log panel and filter panel to sit in the center
                        //the left side
                        int BoxHeight = (_LogPanel.Height - Offset) / (MaxESP + BorderSize) - BorderSize;
                        _LogList.Height = (BoxHeight) * (MaxESP + BorderSize) - BorderSize + Offset;
                        _LogList.Width = _LogPanel.Width;
                        
                        // The log panel is centred horizontally and pushed down by the filter
                        // panel's height so the controls fit above it.
                        _LogPanel.Position = new Vector2((width/2) - _LogPanel.Width / 2,
                                                            StyleSettings.Panel_TopPosition + _FilterPanel.Height + 
                                                             StyleSettings.General_Spacing_Small);

                        //Set button sizes
                        _LogList.SetUpScrollingList((int)_LogList.ItemSize.Y, _LogList.AccentColor, _LogList.ScrollBtn_UpColor,
                                                        _LogList.ScrollBtn_DnColor, _LogList.BorderSize, _LogList.Padding,
                                                        true,true,false, false);
                        //Set the log item size
                        _LogItemSize = new Vector2(_LogList.ItemSize.X, _LogList.ItemSize.Y);

                        // Above the log panel, the filter buttons sit on the left, the page input
                        // on the right and the date inputs next to the filters.
                        _FilterPanel.Position = new Vector2(_LogPanel.Position.X,
                                                                   _LogPanel.Position.Y - StyleSettings.General_Spacing_Large - _FilterPanel.Height);

                        _PageNumPanel.Position = new Vector2(_LogPanel.Position.X + _LogPanel.Width - _PageNumPanel.Width,
                                                                    _LogPanel.Position.Y - StyleSettings.General_Spacing_Large - _PageNumPanel.Height);

                        //The middle, filter panel
                        _FilterDatePanel.Position = new Vector2(_FilterPanel.Position.X + _FilterPanel.Width + StyleSettings.General_Spacing_Small,
                                                                     _LogPanel.Position.Y - StyleSettings.General_Spacing_Large - _FilterDatePanel.Height);

                        // The detail panels are stacked vertically and centred, with side 2 below
                        // side 1.
                        _ExamSide1Panel.Position = new Vector2(width / 2 - _ExamSide1Panel.Width/2,
                                                                     StyleSettings.Panel_TopPosition);

                        _ExamSide2Panel.Position = new Vector2(_ExamSide1Panel.Position.X,
                                                                     _ExamSide1Panel.Position.Y + _ExamSide1Panel.Height + StyleSettings.General_Spacing_Large);
                    }

                    // Rows must be rebuilt after any size change because the number of visible
                    // rows, and with it MAX_ENTRIES and the page mapping, depends on the new item
                    // size.
                    InitializeList();
                }
            }
            base.CalculateRotatedPositions(_InPortraitMode, force);
        }

        /// <summary>
        /// Jumps to today's newest rollover file: the loader index is set to the highest overflow
        /// index for today, the inputs are rewritten to match, and a load starts with the current
        /// filter.
        /// </summary>
        private void ReloadDate()
        {
            _NeedToReloadDate = false;

            DateTime today = DateTime.Now;

            _LogFileLoader.RollOverIndex = _LogFileLoader.FindMaxOverFlowIndex(today);

            ResetDateButtons(today);

            ToggleVisibleComponentsForLoading(true);

            _LogFileLoader.LoadLogEntries(today, _CurrentFilter, true);
        }

        #region List Methods

        /// <summary>
        /// Used to construct the list of ESP objects based on the menu's state
        /// </summary>
        private void InitializeList()
        {
            // Guards the clear-and-refill of rows so two rebuilds cannot interleave on the same
            // list.
            lock (_ListLock)
            {
                if (_LogList != null)
                {
                    //Clear out the drop down first - display may or may not overlap
                    _LogList.ClearDropDownItems();

                    //Update the list before getting the total amount of positions 
                    _LogList.Update(_Engine.CurrentGameTime);

                    //Get the total amount of positions from the ScrollingDropDown
                    MAX_ENTRIES = _LogList.TotalItemPositions;

                    //This number of ESPs are needed
                    for (int I = 0; I < MAX_ENTRIES; I++)
                    {
                        // Each row is a blank text button named by its index; ShowPage fills in
                        // its text and OnLogEntryClicked recovers the entry from its position in
                        // the list.
                        IconButton ESP = new IconButton(I.ToString(), _LogList, _ContentManager, _LogList, Vector2.Zero,//position might need to be set
                                                            (int)_LogItemSize.X, (int)_LogItemSize.Y, ButtonBase.ButtonType.TEXT_BUTTON,
                                                             ButtonBase.OSButtonState.UP, null, null, null, null);

                        ESP.SetUpButton(null, string.Empty, Color.Black, Color.Black, 0.9f, 5, new Vector4(2), IconButton.ContentAlignment.Left,
                                                                        Color.White, CustomColors.DarkenColor(Color.White, 1), true,
                                                                        true);

                        // All rows share one handler, which scans for the row whose ReleaseTrigger
                        // is set.
                        ESP.OnButtonReleased = OnLogEntryClicked;

                        // Long messages are cut to the row width instead of overflowing.
                        ESP.TruncateExcessiveText = true;

                        _LogList.AddItem(ESP);
                    }

                    // MAX_ENTRIES may have changed, so the current pages are stale; the next
                    // Update reloads with the current date inputs.
                    _NeedToReloadDate = true;
                }
            }
        }

        /// <summary>
        /// Used to perform the event necessary to back out/Remove this menu from the parent IGameScreen
        /// </summary>
        public override void OnBackButtonClicked()
        {
            // While an entry is shown, back only returns to the list; the menu closes on the next
            // press.
            if (_IsEntryBeingShown)
            {
                HideEntry();
                return;
            }
            //Set that we can Exit this Menu, note that the sender will close this menu
            _LogFileLoader.StopLogLoading();
            this.Exited = true;
            this.Remove();
        }

        /// <summary>
        /// Used to update the menu, logic is performed here
        /// </summary>
        /// <param name="gameTime">The current XNA game time</param>
        public override void Update(GameTime gameTime)
        {
            // The deferred reload runs here, inside the update cycle, after InitializeList has
            // replaced the rows. The key argument is ignored by OnFilterDate.
            if (_NeedToReloadDate)
            {
                OnFilterDate(Keys.A);
                _NeedToReloadDate = false;
            }

            #region Upload

            // Re-enables the upload button once the cooldown has passed: after an upload at 100.0
            // s game time, the first update after 110.0 s enables it.
            if (_UploadLogsButton.IsDisabled)
            {
                if ((_Engine.CurrentGameTime.TotalGameTime.TotalSeconds - _LastUploadTime.TotalSeconds) > _UploadCooldown)
                {
                    _UploadLogsButton.IsDisabled = false;
                }
            }
            #endregion

            base.Update(gameTime);
        }
        /// <summary>
        /// The Draw(spriteBatch) inherited method, used to draw the child components only
        /// </summary>
        /// <param name="doNotBlendList">Outs the objects that are not able to be blended from the SortedList</param>
        /// <param name="renderType">The enum component type that is able to be rendered for this object</param>
        public override void Draw(out SortedList<float, RENRORIX.Contracts.IDrawingObject> doNotBlendList, RENRORIX.Contracts.ComponentType renderType = RENRORIX.Contracts.ComponentType.Both)
        {
            // Set to null first so the out parameter is assigned even when the menu is hidden;
            // base.Draw replaces it otherwise.
            doNotBlendList = null;

            if (this.Visible && this.Initialized)
            {
                //Build a blendable list internally of the 
                //object currently being rendered - DO NOT ADD to the list provided
                this.BeginDraw(true);

                // Draw The Background
                _Engine.DrawSpriteObject(Panel, MenuBackground, Vector2.Zero, null, MenuBackgroundColor, 0f, Vector2.Zero, BackgroundImageScale, SpriteEffects.None, this.Depth + 0.0001f, null, false, false, true, null);

                //Draw the Page Header Always
                _Engine.DrawStringObject(Panel, ConsoleFont, PageHeader, PageHeaderPosition, PageHeaderColor, 0f, Vector2.Zero, PageHeaderScale, SpriteEffects.None, this.Depth, null, false, true, null);
                
                // While the loader is neither finished nor aborted, the list is hidden and a
                // progress bar is drawn instead.
                if (!_LogFileLoader.LoggerFullyLoaded  && !_LogFileLoader.AbortLoggerLoading)
                {
                    _LogList.Visible = false;
                    //Find the landscape width
                    int LandScapeWidth = base.Size_LandScape.X;
                    if (_InPortraitMode)
                    {
                        //Find the correct portrait edge
                        LandScapeWidth = base.Size_Portrait.X;
                    }

                    float LoadPercent = _LogFileLoader.GetLoadPercent();

                    // On a 1920-wide screen the margin is 192, so the black frame is 1536 x 56 at
                    // (192, 683). The fill is inset 3 px, at most 1530 x 50, and scaled by the
                    // load fraction.
                    int spacing = (int)(LandScapeWidth * 0.1f);

                    _Engine.DrawRectObject(Panel, new Vector2(spacing, 683), LandScapeWidth - spacing * 2, 56,
                                            Color.Black, 0f, Vector2.Zero, Vector2.One, 0.1f, null, false, true, null);

                    // The fill goes from red to green as loading progresses: at 0.5 the colour is
                    // (127, 127, 0).
                    _Engine.DrawRectObject(Panel, new Vector2(spacing + 3, 686),
                                            (int)((LandScapeWidth - spacing * 2 - 6) * LoadPercent), 50,
                                            new Color((int)(255 - (255 * LoadPercent)),
                                                      (int)((255) * LoadPercent), 0),
                                            0f, Vector2.Zero, Vector2.One, 0f, null, false, true, null);
                }
                else
                {
                    // Once loading stops, the list shows only when no entry is open.
                    _LogList.Visible = !_IsEntryBeingShown;
                }
                //Add the blendable objects and go ahead and draw the
                //do not blend list objects
                this.EndDraw();

                //Call the base draw object to draw all child components, uses
                //internal blending list
                base.Draw(out doNotBlendList, renderType);
            }
        }

        /// <summary>
        /// Removes this menu, hiding any shown entry and stopping the log loading
        /// </summary>
        public override void Remove()
        {
            // HideEntry restores list mode first if needed, loading is stopped, and then the menu
            // is taken down.
            HideEntry();
            AbortLoading();
            ForceRemove();
        }

        /// <summary>
        /// Does the same as Remove, so either removal path leaves no open entry and no running
        /// load.
        /// </summary>
        public override void RemoveComponent()
        {
            HideEntry();
            AbortLoading();
            ForceRemove();
        }
        
        /// <summary>
        /// Shared by both removal paths; the back button calls StopLogLoading directly.
        /// </summary>
        private void AbortLoading()
        {
            _LogFileLoader.StopLogLoading();
        }

        /// <summary>
        /// Gets a log entries message format
        /// </summary>
        /// <param name="EntryNumber">The entry to get the message from</param>
        /// <returns>The entry message</returns>
        private string GetEntryMessage(int EntryNumber)
        {
            // Returns an empty string for a null list, an index out of range, a null entry, or an
            // entry that does not take the not-loaded branch; ShowPage writes that empty text to
            // surplus rows.
            string message = string.Empty;

            if (FilteredEntries != null)
            {
                if (FilteredEntries.Count > EntryNumber && EntryNumber > -1)
                {
                    LogEntry Entry = FilteredEntries[EntryNumber];
                    string longEntry = string.Empty;
                    string level = string.Empty;;
                    DateTime time = new DateTime();
                    if (Entry != null)
                    {
                        // Text is built only on the branch where the entry is not yet loaded;
                        // ShowPage calls UnloadEntry on the same entry right before asking for its
                        // text.
                        if (!Entry.IsLoaded)
                        {
                            _LogFileLoader.LoadEntry(Entry);
                            longEntry = Entry.Message;
                            level = Entry.Level;
                            time = Entry.TimeStamp;
                            // Line breaks are turned into spaces so a multi-line message fits on
                            // one row; the order matters, because replacing "\n" first would leave
                            // "\r\n" as two spaces.
                            longEntry = longEntry.Trim().Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ");
                            // Pads the level to 7 characters and the time to 20, so the columns
                            // line up: level "WARN" and message "Disk\r\nfull" become "WARN",
                            // three padding spaces, " - ", the padded time, " - Disk full".
                            message = string.Format("{0,-7} - {1,-20} - {2}", level, time, longEntry).Trim();
                        }
                    }
                }
            }

            return message;
        }

        /// <summary>
        /// Shows a page of values based on the MAX_ENTRIES and the page number
        /// </summary>
        /// <param name="Page">The page number to show, 0-#</param>
        private void ShowPage(int Page)
        {
            // An out-of-range page changes nothing in the rows, but the page and maximum labels
            // below are still rewritten from the existing CurrentPage and LastPage.
            if (Page <= LastPage && Page >= 0)
            {
                CurrentPage = Page;
                // The first entry of a page is Page * MAX_ENTRIES; with 29 rows, page 2 starts at
                // entry 58, and rows past the end of the list get empty text.
                int entry = Page * MAX_ENTRIES;
                foreach (IconButton EntryButton in _LogList.GetAllNonHeaderDropDownItems())
                {
                    if (FilteredEntries.Count() > entry)
                    {
                        //Unload the entry in the background
                        _LogFileLoader.UnloadEntry(FilteredEntries[entry]);
                    }
                    //Get the message
                    EntryButton.Button_Text = GetEntryMessage(entry);

                    //go on to the next entry
                    entry++;
                }
            }
            //Display the page text
            _FilterInputButtons[(int)InputFieldFilterTypes.Page].Text = (CurrentPage + 1).ToString();
            //Display the label max amount of pages
            _Lbls[(int)LabelTypes.Max].Text = string.Format("/{0}", (LastPage + 1).ToString());
        }

        /// <summary>
        /// Opens the entry at an absolute index into FilteredEntries. Nothing happens if an entry
        /// is already open, the index is past the end, or the entry has no message, which keeps
        /// blank rows from opening.
        /// </summary>
        private void ShowEntry(int Entry)
        {
            if (!_IsEntryBeingShown)
            {
                if (FilteredEntries != null)
                {
                    if (FilteredEntries.Count > Entry)
                    {
                        if (!string.IsNullOrEmpty(FilteredEntries[Entry].Message))
                        {
                            _EntryLbls[(int)EntryLabelTypes.Class].Text = string.Format("Class: {0}", FilteredEntries[Entry].Class);
                            _EntryLbls[(int)EntryLabelTypes.Level].Text = string.Format("Level: {0}", FilteredEntries[Entry].Level);
                            _EntryLbls[(int)EntryLabelTypes.Line].Text = string.Format("Line: {0}", FilteredEntries[Entry].Line);
                            _EntryLbls[(int)EntryLabelTypes.Message].Text = string.Format("Message: {0}", FilteredEntries[Entry].Message);
                            _EntryLbls[(int)EntryLabelTypes.Method].Text = string.Format("Method: {0}", FilteredEntries[Entry].Method);
                            _EntryLbls[(int)EntryLabelTypes.Thread].Text = string.Format("Thread: {0}", FilteredEntries[Entry].Thread);
                            _EntryLbls[(int)EntryLabelTypes.TimeStamp].Text = string.Format("Time: {0}", FilteredEntries[Entry].TimeStamp.ToString());
                            // The Throwable label is cleared when there is none, so text from a
                            // previously opened entry does not remain.
                            if (!string.IsNullOrEmpty(FilteredEntries[Entry].Throwable))
                            {
                                _EntryLbls[(int)EntryLabelTypes.Throwable].Text = string.Format("Throwable: {0}", FilteredEntries[Entry].Throwable);
                            }
                            else
                            {
                                _EntryLbls[(int)EntryLabelTypes.Throwable].Text = "";
                            }

                            // The Data line is filled only when at least one of machine, host,
                            // user or app is set; the empty ones still take part in the format, so
                            // they appear as extra spaces.
                            bool visble = false;
                            var machine = FilteredEntries[Entry].MachineName;
                            var host = FilteredEntries[Entry].HostName;
                            var user = FilteredEntries[Entry].UserName;
                            var app = FilteredEntries[Entry].App;

                            if (!string.IsNullOrEmpty(machine))
                            {
                                machine = string.Format("Machine Name: {0}", machine);
                                visble = true;
                            }

                            if (!string.IsNullOrEmpty(host))
                            {
                                host = string.Format("Host Name: {0}", host);
                                visble = true;
                            }

                            if (!string.IsNullOrEmpty(user))
                            {
                                user = string.Format("User Name: {0}", user);
                                visble = true;
                            }

                            if (!string.IsNullOrEmpty(app))
                            {
                                app = string.Format("App: {0}", app);
                                visble = true;
                            }

                            if (visble)
                            {
                                _EntryLbls[(int)EntryLabelTypes.Data].Text = string.Format("Data:      {0} {1} {2} {3}", machine, host, user, app);
                            }
                            else
                            {
                                _EntryLbls[(int)EntryLabelTypes.Data].Text = "";
                            }

                            // Switches to entry mode only after all labels hold the new entry's
                            // text.
                            ToggleVisibleMode();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Toggles only when an entry is open, so it can be called at any time; the removal paths
        /// rely on that.
        /// </summary>
        private void HideEntry()
        {
            if (_IsEntryBeingShown)
            {
                ToggleVisibleMode();
            }
        }

        /// <summary>
        /// Flips between list mode and entry mode, making every list-mode control the opposite of
        /// the entry labels.
        /// </summary>
        public void ToggleVisibleMode()
        {
            _IsEntryBeingShown = !_IsEntryBeingShown;

            // Filter buttons are first shown or hidden all together; when returning to the list,
            // AdjustVisibleFilters then hides the ones with zero entries again and recolours the
            // selected one, so this order matters.
            foreach(var a in _FilterIconButtons)
            {
                a.Visible = !_IsEntryBeingShown;
            }

            if(!_IsEntryBeingShown)
            {
                AdjustVisibleFilters();
            }
            _LogList.Visible = !_IsEntryBeingShown;
            foreach (var a in _FilterInputButtons)
            {
                a.Visible = !_IsEntryBeingShown;
            }

            foreach (var a in _Lbls)
            {
                a.Visible = !_IsEntryBeingShown;
            }

            foreach (var a in _EntryLbls)
            {
                a.Visible = _IsEntryBeingShown;
            }

            foreach (var a in _OtherButtons)
            {
                a.Visible = !_IsEntryBeingShown;
            }
        }

        #endregion

        #region Methods In Response to Events

        /// <summary>
        /// Raises a "LogUploadEvent" through the system event service. The cooldown starts only
        /// when that service is found; without it the button stays enabled and nothing is sent.
        /// </summary>
        private void OnUploadClicked(Keys A)
        {
            if (!_UploadLogsButton.IsDisabled)
            {
                if (_Engine.RENRORIXLocalServiceProvider != null)
                {
                    RENRORIX.Contracts.IMCPSystemEventNotify events = _Engine.RENRORIXLocalServiceProvider.GetService(typeof(RENRORIX.Contracts.IMCPSystemEventNotify)) as RENRORIX.Contracts.IMCPSystemEventNotify;

                    if (events != null)
                    {
                        events.TriggerEvent("LogUploadEvent");
                        _LastUploadTime = _Engine.CurrentGameTime.TotalGameTime;
                        _UploadLogsButton.IsDisabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Event Listener - OnPage
        /// Use: This method is called when the user wants to input a page number
        /// </summary>
        /// <param name="A">The xna keys that invoked the event</param>
        private void OnPage(Keys A)
        {
            // Records which field the shared keyboard belongs to; OnKeyboardReturn reads this to
            // decide which field gets the typed value.
            _LastFilterButtonPressed = FilterTypes.Page;
            keyboard.ShowKeyBoard(OnKeyboardReturn, _FilterInputButtons[(int)InputFieldFilterTypes.Page], _FilterInputButtons[(int)InputFieldFilterTypes.Page], "Page", "Enter the page number of the current date that you wish to jump to", _FilterInputButtons[(int)InputFieldFilterTypes.Page].Text, string.Empty, KeyboardTypes.Numerical_Keyboard, 0f);
            this.BlocksInput = true;
        }

        /// <summary>
        /// Event Listener - OnTop
        /// Use: This method is called when the user wants to go to top/page 1 of the current filter
        /// </summary>
        /// <param name="T">The xna keys that invoked the event</param>
        private void OnTop(Keys T)
        {
            // Shows page 0 of the current file without changing file or date.
            ShowPage(0);
        }

        /// <summary>
        /// Event Listener - OnPageUp
        /// Use: This method is called when the user wants to go to a page upj from the current page they are on
        /// </summary>
        /// <param name="PageUp">The xna keys that invoked the event</param>
        private void OnPageUp(Keys PageUp)
        {
            // On the first page, moving up goes to the previous rollover file or day instead of
            // staying on the same page.
            if (CurrentPage == 0)
            {
                GoForwardOrBack(false);
                return;
            }
            ShowPage(CurrentPage - 1);
        }

        /// <summary>
        /// Event Listener - OnPageDown
        /// Use: This method is called when the user wants to go to a page down from the current page they are on
        /// </summary>
        /// <param name="PageDown">The xna keys that invoked the event</param>
        private void OnPageDown(Keys PageDown)
        {
            // On the last page, moving down goes to the next rollover file or day; GoForwardOrBack
            // then opens that file on its first page.
            if (CurrentPage == LastPage)
            {
                GoForwardOrBack(true);
                return;
            }
            ShowPage(CurrentPage + 1);
        }

        /// <summary>
        /// Event Listener - OnBottom
        /// Use: This method is called when the user wants to go to the last page of the current category. This will still show the last page, but will fill the unused positions with blanck entries
        /// </summary>
        /// <param name="B">The xna keys that invoked the event</param>
        private void OnBottom(Keys B)
        {
            // Shows the last page, whose surplus rows are left blank by ShowPage.
            ShowPage(LastPage);
        }

        /// <summary>
        /// Event Listener - OnFilter
        /// Use: This method is called when the user wants to change the filter from the filter buttons on the left side of the menu
        /// </summary>
        /// <param name="K">The xna keys that invoked the event</param>
        private void OnFilter(Keys K)
        {
            // Finds the pressed button by its ReleaseTrigger and clears the trigger so the same
            // press is not handled twice.
            foreach (var a in _FilterIconButtons)
            {
                if (a.ReleaseTrigger)
                {
                    ToggleVisibleComponentsForLoading(true);
                    a.ReleaseTrigger = false;
                    switch (a.Button_Text)
                    {
                        case "ALL":
                            // Reloads the date last loaded with the new filter; the assignment
                            // inside the argument also records the filter for later loads and for
                            // AdjustVisibleFilters. _ShowFirstPage is left as it is, so the page
                            // shown afterwards follows the last navigation.
                            _LogFileLoader.LoadLogEntries(_LogFileLoader.LastLoadedDateTime, _CurrentFilter = FilterTypes.All, false);
                            break;
                        case "ERROR":
                            _LogFileLoader.LoadLogEntries(_LogFileLoader.LastLoadedDateTime, _CurrentFilter = FilterTypes.Error, false);
                            break;
                        case "WARNING":
                            _LogFileLoader.LoadLogEntries(_LogFileLoader.LastLoadedDateTime, _CurrentFilter = FilterTypes.Warn, false);
                            break;
                        case "DEBUG":
                            _LogFileLoader.LoadLogEntries(_LogFileLoader.LastLoadedDateTime, _CurrentFilter = FilterTypes.Debug, false);
                            break;
                        case "FATAL":
                            _LogFileLoader.LoadLogEntries(_LogFileLoader.LastLoadedDateTime, _CurrentFilter = FilterTypes.Fatal, false);
                            break;
                        case "INFO":
                            _LogFileLoader.LoadLogEntries(_LogFileLoader.LastLoadedDateTime, _CurrentFilter = FilterTypes.Info, false);
                            break;
                    }
                }
            }
        }

        private void OnLogEntryClicked(Keys X)
        {
            // Id is the row's position among the non-header rows, matching the order in which
            // ShowPage filled them.
            int Id = 0;
            foreach (IconButton a in _LogList.GetAllNonHeaderDropDownItems())
            {
                if (a.ReleaseTrigger)
                {
                    a.ReleaseTrigger = false;
                    // Maps a row back to its entry in the same way ShowPage does: on page 1 with
                    // 29 rows, the third row (Id 2) opens entry 31.
                    ShowEntry((CurrentPage * MAX_ENTRIES) + Id);
                }
                Id++;
            }
        }

        /// <summary>
        /// Event Listener - OnMonth
        /// Use: This method is called when the user wants to change the month input
        /// </summary>
        /// <param name="A">The xna keys that invoked the event</param>
        private void OnMonth(Keys A)
        {
            // Month is checked to 1-12 when the keyboard returns, so OnFilterDate can build a
            // DateTime from it.
            _LastFilterButtonPressed = FilterTypes.Month;
            keyboard.ShowKeyBoard(OnKeyboardReturn, _FilterInputButtons[(int)InputFieldFilterTypes.Month], _FilterInputButtons[(int)InputFieldFilterTypes.Month], "Month", "Enter a value 1-12 indicating the month of the log file", _FilterInputButtons[(int)InputFieldFilterTypes.Month].Text, string.Empty, KeyboardTypes.Numerical_Keyboard, 0f);
            this.BlocksInput = true;
        }

        /// <summary>
        /// Event Listener - OnDay
        /// Use: This method is called when the user wants to change the day input
        /// </summary>
        /// <param name="A">The xna keys that invoked the event</param>
        private void OnDay(Keys A)
        {
            // OnKeyboardReturn only checks 1-31 here; OnFilterDate later clamps the day to the
            // length of the month.
            _LastFilterButtonPressed = FilterTypes.Day;
            keyboard.ShowKeyBoard(OnKeyboardReturn, _FilterInputButtons[(int)InputFieldFilterTypes.Day], _FilterInputButtons[(int)InputFieldFilterTypes.Day], "Day", "Enter a value 1-31* indicating the day of the log file", _FilterInputButtons[(int)InputFieldFilterTypes.Day].Text, string.Empty, KeyboardTypes.Numerical_Keyboard, 0f);
            this.BlocksInput = true;
        }

        /// <summary>
        /// Loads the file named by the four date inputs. Any field that is not a number cancels the
        /// load and logs which of the four failed to parse.
        /// </summary>
        private void OnFilterDate(Keys A)
        {
            //Validate that all inputs contain at least numbers
            int year, month, day, rollOver;
            bool yearWrongyear = false, month1 = false, day1 = false, mo2 = false;
            //Validate
            if(!int.TryParse(_FilterInputButtons[(int)InputFieldFilterTypes.Year].Text, out year))
            {
                yearWrongyear = true;
            }
            if(!int.TryParse(_FilterInputButtons[(int)InputFieldFilterTypes.Month].Text, out month))
            {
                month1 = true;
            }
            if (!int.TryParse(_FilterInputButtons[(int)InputFieldFilterTypes.Day].Text, out day))
            {
                day1 = true;
            }

            if (!int.TryParse(_FilterInputButtons[(int)InputFieldFilterTypes.RollOver].Text, out rollOver))
            {
                mo2 = true;
            }

            // Clamps the day to the month: day 31 with month 4 gives April 30, and day 30 in
            // February 2023 gives the 28th.
            if (!yearWrongyear && !month1 && !day1 && !mo2)
            {
                //Get the Date Time
                DateTime date = new DateTime(year, month, Math.Min(day, DateTime.DaysInMonth(year, month)));
                //Get the max over flow index with the maximum value being the entered value
                int currentMaxOverFlowIndex = _LogFileLoader.FindMaxOverFlowIndex(date);

                //maxOverFlow is the biggest file in the series, not the next file to start at index 0, i.e user starts at index 3
                //user starts at 0
                if (rollOver > currentMaxOverFlowIndex)
                {
                    // A rollover above the highest existing index is clamped to it: with files up
                    // to index 2, entering 5 loads index 2. Either way the file opens on its last
                    // page.
                    _LogFileLoader.RollOverIndex = currentMaxOverFlowIndex;
                    _ShowFirstPage = false;
                    ToggleVisibleComponentsForLoading(true);
                    _LogFileLoader.LoadLogEntries(date, _CurrentFilter, true);
                }
                else
                {
                    _LogFileLoader.RollOverIndex = rollOver;
                    _ShowFirstPage = false;
                    ToggleVisibleComponentsForLoading(true);
                    _LogFileLoader.LoadLogEntries(date, _CurrentFilter, true);
                }
            }
            else
            {
                _Log.DebugFormat("OnFilterDate Failed to parse - year: {0}, month: {1}, day: {2}, RollOver: {3}", yearWrongyear, month1, day1, mo2);
            }
        }

        /// <summary>
        /// Returns true when the target date or the loader's rollover index differs from the text
        /// in the inputs. Since the inputs are rewritten to the loaded date after each load, this
        /// tells whether a step actually leads somewhere new.
        /// </summary>
        private bool DifferentDateOrRollover(DateTime date)
        {
            //return true if its new
            bool newData = false;
            //month.RollOverindex changed OR date is different
            if (_FilterInputButtons[(int)InputFieldFilterTypes.Day].Text != date.Day.ToString() ||
                _FilterInputButtons[(int)InputFieldFilterTypes.Month].Text != date.Month.ToString() ||
                _FilterInputButtons[(int)InputFieldFilterTypes.Year].Text != date.Year.ToString() ||
                _FilterInputButtons[(int)InputFieldFilterTypes.RollOver].Text != _LogFileLoader.RollOverIndex.ToString())
            {
                newData = true;
            }
            
            return newData; 
        }

        /// <summary>
        /// Event Listener - OnYear
        /// Use: This method is called when the user wants to change the year input
        /// </summary>
        /// <param name="A">The xna keys that invoked the event</param>
        private void OnYear(Keys A)
        {
            // The year range of 2000-9999 is enforced when the keyboard returns.
            _LastFilterButtonPressed = FilterTypes.Year;
            keyboard.ShowKeyBoard(OnKeyboardReturn, _FilterInputButtons[(int)InputFieldFilterTypes.Year], _FilterInputButtons[(int)InputFieldFilterTypes.Year], "Year", "Enter a value indicating the year of the log file", _FilterInputButtons[(int)InputFieldFilterTypes.Year].Text, string.Empty, KeyboardTypes.Numerical_Keyboard, 0f);
            this.BlocksInput = true;
        }

        /// <summary>
        /// Event Listener - OnRollOver
        /// Use: This method is called when the user wants to change the RollOver input
        /// </summary>
        /// <param name="A">The xna keys that invoked the event</param>
        private void OnRollOver(Keys A)
        {
            // The value entered here is written to the loader's RollOverIndex right away when the
            // keyboard returns, not only when Apply is pressed.
            _LastFilterButtonPressed = FilterTypes.RollOver;
            keyboard.ShowKeyBoard(OnKeyboardReturn, _FilterInputButtons[(int)InputFieldFilterTypes.RollOver], _FilterInputButtons[(int)InputFieldFilterTypes.RollOver], "RollOver", "A file may rollover if it's max size is met. Enter the index (1-#)", _FilterInputButtons[(int)InputFieldFilterTypes.RollOver].Text, string.Empty, KeyboardTypes.Numerical_Keyboard, 0f);
            this.BlocksInput = true;
        }

        /// <summary>
        /// Derives the font size from the label height, so a 40 px label gets a 32 px font; the
        /// bold argument is not passed on to the base.
        /// </summary>
        protected override TextComponent CreateNewLabel(Vector2 position, int width, int height, string text, CenterMode alignment, Color fontcolor, bool visible, bool wordWrap, bool bold = false)
        {
            TextComponent newComp = base.CreateNewLabel(position, width, height, text, alignment, fontcolor, visible, wordWrap);
            newComp.FontSize = height * 0.8f;
            return newComp;
        }

        //Used for resetting the button if its re-opened or screen, rollover index matches, the values must have changed
        private void ResetDateButtons(DateTime date)
        {
            // Called after each load completes, so the inputs show the date and rollover index
            // that were actually loaded and DifferentDateOrRollover compares against them.
            _FilterInputButtons[(int)InputFieldFilterTypes.Day].Text = date.Day.ToString();
            _FilterInputButtons[(int)InputFieldFilterTypes.Month].Text = date.Month.ToString();
            _FilterInputButtons[(int)InputFieldFilterTypes.Year].Text = date.Year.ToString();
            _FilterInputButtons[(int)InputFieldFilterTypes.RollOver].Text = _LogFileLoader.RollOverIndex.ToString();
        }

        /// <summary>
        /// Used to dispose of the object clearing out the anonymous delegate and inherited components
        /// </summary>
        public override void Dispose()
        {
            // The entry list is cleared and dropped before the base tears down the components.
            FilteredEntries.Clear();
            FilteredEntries = null;
            
            base.Dispose();
        }

        private void OnKeyboardReturn()
        {
            // A failed parse leaves -1, which falls outside every valid range below and so takes
            // each field's default.
            int value = -1;

            keyboard.HideKeyBoard();

            if (!int.TryParse(keyboard.InputString, out value))
            {
                value = -1;
            }

            if (_LastFilterButtonPressed == FilterTypes.Day)
            {
                // A day outside 1-31, or text that is not a number, becomes today's day.
                if (value < 1 || value > 31)
                {
                    value = DateTime.Now.Day;
                }
                _FilterInputButtons[(int)InputFieldFilterTypes.Day].Text = value.ToString();
            }
            else if (_LastFilterButtonPressed == FilterTypes.Month)
            {
                // A month outside 1-12 becomes the current month, so OnFilterDate and
                // GoForwardOrBack can build a DateTime from it.
                if (value < 1 || value > 12)
                {
                    value = DateTime.Now.Month;
                }
                _FilterInputButtons[(int)InputFieldFilterTypes.Month].Text = value.ToString();
            }
            else if (_LastFilterButtonPressed == FilterTypes.Year)
            {
                // Only years 2000-9999 are accepted; anything else falls back to the current
                // year.
                if (value > 9999 || value < 2000)
                {
                    value = DateTime.Now.Year;
                }
                _FilterInputButtons[(int)InputFieldFilterTypes.Year].Text = value.ToString();
            }
            else if (_LastFilterButtonPressed == FilterTypes.RollOver)
            {
                // Negative or unparsed values become 0 and are written to the loader at once; the
                // upper bound is applied later by OnFilterDate.
                if (value < 0)
                {
                    value = 0;
                }
                _LogFileLoader.RollOverIndex = value;
                _FilterInputButtons[(int)InputFieldFilterTypes.RollOver].Text = value.ToString();
            }
            else if (_LastFilterButtonPressed == FilterTypes.Page)
            {
                int page = 0;
                // The typed page is 1-based, so it is converted to 0-based here; values such as 0
                // or one past the page count are ignored by ShowPage, which only refreshes the
                // labels.
                if (int.TryParse(keyboard.InputString, out page))
                {
                    ShowPage(page - 1);
                }
            }

            // Reset so a later keyboard return with no field chosen changes nothing.
            _LastFilterButtonPressed = FilterTypes.NULL;
        }

        #region Correct Date Validation

        /// <summary>
        /// Moves to the next or previous log file. Each day may have several rollover files, these are stepped
        /// through first before moving on to the next or previous day. Dates after today are not loaded.
        /// </summary>
        /// <param name="forward">True to move to the next log file, false to move to the previous one</param>
        private void GoForwardOrBack(bool forward)
        {
            // Parse failures leave 0; a month or year of 0 would make DaysInMonth throw, so this
            // relies on the inputs holding values that OnKeyboardReturn or ResetDateButtons wrote.
            int year, month, day;
            int.TryParse(_FilterInputButtons[(int)InputFieldFilterTypes.Year].Text, out year);
            int.TryParse(_FilterInputButtons[(int)InputFieldFilterTypes.Month].Text, out month);
            int.TryParse(_FilterInputButtons[(int)InputFieldFilterTypes.Day].Text, out day);

            day = Math.Min(day, DateTime.DaysInMonth(year, month));
            DateTime currentDate = new DateTime(year, month, day);
            // The highest rollover index that exists for the current date decides when a step
            // leaves the day.
            int maxOverFlowIndex = _LogFileLoader.FindMaxOverFlowIndex(currentDate);

            //Never go past today
            if (currentDate.CompareTo(DateTime.Today) > 0)
            {
                return;
            }

            if (forward)
            {
                // Steps to the next rollover file of the same day: with a maximum of 2, index 0
                // goes to 1, and index 2 goes to 3, which then triggers the move to the next day.
                if (_LogFileLoader.RollOverIndex <= maxOverFlowIndex)
                {
                    _LogFileLoader.RollOverIndex++;
                }

                //Past the last rollover file of the day, move on to the next day
                if (_LogFileLoader.RollOverIndex > maxOverFlowIndex)
                {
                    // Rolls the day over month and year ends: January 31 becomes February 1, and
                    // December 31, 2023 becomes January 1, 2024.
                    day++;
                    if (day > DateTime.DaysInMonth(year, month))
                    {
                        day = 1;
                        month++;
                        if (month > 12)
                        {
                            month = 1;
                            year++;
                        }
                    }

                    DateTime nextDate = new DateTime(year, month, day);
                    // If the next day would be after today, stays on today's last file and reloads
                    // it on its last page.
                    if (nextDate.CompareTo(DateTime.Today) > 0)
                    {
                        //Stay on the last file of the current day
                        _LogFileLoader.RollOverIndex = maxOverFlowIndex;
                        _ShowFirstPage = false;
                        ToggleVisibleComponentsForLoading(true);
                        _LogFileLoader.LoadLogEntries(currentDate, _CurrentFilter, true);
                        return;
                    }

                    _LogFileLoader.FindMaxOverFlowIndex(nextDate);
                    // A new day always starts at its first rollover file.
                    _LogFileLoader.RollOverIndex = 0;
                }

                // Moving forward opens the file on its first page; the load happens only if the
                // date or index differs from what the inputs show.
                _ShowFirstPage = true;
                DateTime forwardDate = new DateTime(year, month, day);
                if (DifferentDateOrRollover(forwardDate))
                {
                    ToggleVisibleComponentsForLoading(true);
                    _LogFileLoader.LoadLogEntries(forwardDate, _CurrentFilter, true);
                    return;
                }
            }
            else
            {
                bool previousDay = false;
                // At index 0 the step moves to the previous day; otherwise it moves to the
                // previous rollover file of the same day.
                if (_LogFileLoader.RollOverIndex <= 0)
                {
                    previousDay = true;
                }
                else if (_LogFileLoader.RollOverIndex >= 1)
                {
                    _LogFileLoader.RollOverIndex--;
                }

                //Before the first file of the day, move back to the last rollover file of the previous day
                if (previousDay)
                {
                    // Rolls back over month and year ends: March 1 becomes the last day of
                    // February, and January 1 becomes December 31 of the previous year. The index
                    // jumps to that day's highest rollover file.
                    day--;
                    if (day < 1)
                    {
                        month--;
                        if (month < 1)
                        {
                            month = 12;
                            year--;
                        }
                        day = DateTime.DaysInMonth(year, month);
                    }
                    _LogFileLoader.RollOverIndex = _LogFileLoader.FindMaxOverFlowIndex(new DateTime(year, month, day));
                }

                // Moving back opens the file on its last page, so page-up continues from the end
                // of the earlier file.
                _ShowFirstPage = false;
                DateTime backDate = new DateTime(year, month, day);
                if (DifferentDateOrRollover(backDate))
                {
                    ToggleVisibleComponentsForLoading(true);
                    _LogFileLoader.LoadLogEntries(backDate, _CurrentFilter, true);
                }
            }
        }
        #endregion 
        #endregion

        #region UI Methods

        private void AdjustVisibleFilters()
        {
            // Colours the selected filter green and keeps it visible even with no entries; each
            // other filter gets its own tint and is hidden when the loader counts none of that
            // level. The cases must match the button texts set in the constructor.
            foreach(var a in _FilterIconButtons)
            {
                switch(a.Button_Text)
                {
                    case "ALL":
                        a.Visible = true;
                        if (_CurrentFilter == FilterTypes.All)
                        {
                            a.UpColor = _Filter_Selected;
                            a.DownColor = CustomColors.DarkenColor(_Filter_Selected);
                        }
                        else
                        {
                            a.UpColor = CustomColors.LightColor(CustomColors.ZALVATRO_BrightBlue);
                            a.DownColor = CustomColors.ZALVATRO_BrightBlue;
                            if (_LogFileLoader.GetAllEntriesCount() == 0)
                            {
                                a.Visible = false;
                            }
                        }
                        break;
                    case "ERROR":
                        a.Visible = true;
                        if (_CurrentFilter == FilterTypes.Error)
                        {
                            a.UpColor = _Filter_Selected;
                            a.DownColor = CustomColors.DarkenColor(_Filter_Selected);
                        }
                        else
                        {
                            a.UpColor = CustomColors.LightColor(CustomColors.Error);
                            a.DownColor = CustomColors.Error;
                            if (_LogFileLoader.GetErrorCount() == 0)
                            {
                                a.Visible = false;
                            }
                        }
                        break;
                    case "WARNING":
                        a.Visible = true;
                        if (_CurrentFilter == FilterTypes.Warn)
                        {
                            a.UpColor = _Filter_Selected;
                            a.DownColor = CustomColors.DarkenColor(_Filter_Selected);
                        }
                        else
                        {
                            a.UpColor = CustomColors.LightColor(CustomColors.Warning);
                            a.DownColor = CustomColors.Warning;
                            if (_LogFileLoader.GetWarningCount() == 0)
                            {
                                a.Visible = false;
                            }
                        }
                        break;
                    case "DEBUG":
                        a.Visible = true;
                        if (_CurrentFilter == FilterTypes.Debug)
                        {
                            a.UpColor = _Filter_Selected;
                            a.DownColor = CustomColors.DarkenColor(_Filter_Selected);
                        }
                        else
                        {
                            a.UpColor = CustomColors.LightColor(CustomColors.Accent_Green);
                            a.DownColor = CustomColors.Accent_Green;
                            if (_LogFileLoader.GetDebugCount() == 0)
                            {
                                a.Visible = false;
                            }
                        }
                        break;
                    case "FATAL":
                        a.Visible = true;
                        if (_CurrentFilter == FilterTypes.Fatal)
                        {
                            a.UpColor = _Filter_Selected;
                            a.DownColor = CustomColors.DarkenColor(_Filter_Selected);
                        }
                        else
                        {
                            a.UpColor = CustomColors.LightColor(CustomColors.Error);
                            a.DownColor = CustomColors.DarkenColor(CustomColors.Error);
                            if (_LogFileLoader.GetFatalCount() == 0)
                            {
                                a.Visible = false;
                            }
                        }
                        break;
                    case "INFO":
                        a.Visible = true;
                        if (_CurrentFilter == FilterTypes.Info)
                        {
                            a.UpColor = _Filter_Selected;
                            a.DownColor = CustomColors.DarkenColor(_Filter_Selected);
                        }
                        else
                        {
                            a.UpColor = CustomColors.LightColor(CustomColors.Info);
                            a.DownColor = CustomColors.Info;
                            if (_LogFileLoader.GetInfoCount() == 0)
                            {
                                a.Visible = false;
                            }
                        }
                        break;
                }
            }
        }

        private void OnLogFileLoadComplete()
        {
            // Runs when the loader finishes. It shows the controls again, takes the filtered list,
            // rewrites the inputs to the date actually loaded and refreshes the filter buttons
            // before paging.
            ToggleVisibleComponentsForLoading(false);
            FilteredEntries = _LogFileLoader.GetFilteredEntries<LogEntry>();

            //Reset the date to the last loaded date time
            ResetDateButtons(_LogFileLoader.LastLoadedDateTime);

            AdjustVisibleFilters();

            if (FilteredEntries != null)
            {
                if (FilteredEntries.Count != 0)
                {
                    // Computes the 0-based last page: with 60 entries and 29 rows it is 59 / 29 =
                    // 1... rounded down to 2 pages of full rows plus one, giving (60 - 1) / 29 =
                    // 2, so pages 0-2 with 2 entries on the last; 58 entries give 1.
                    LastPage = (FilteredEntries.Count - 1) / MAX_ENTRIES;
                }
                else
                {
                    LastPage = 0;
                }
            }
            else
            {
                LastPage = 0;
            }

            // Opens on the last page unless a forward step asked for the first.
            CurrentPage = LastPage;

            if (_ShowFirstPage)
            {
                CurrentPage = 0;
            }
            ShowPage(CurrentPage);
        }

        private void ToggleVisibleComponentsForLoading(bool isLoading)
        {
            // Hides or shows every list-mode control as one group while a file loads; the entry
            // labels are not touched.
            if (_LogList != null)
            {
                _LogList.Visible = !isLoading;
            }

            foreach (var item in _FilterIconButtons)
            {
                item.Visible = !isLoading;
            }

            // Clears the entry flag directly, so after a load the back button exits the menu
            // instead of trying to close an entry.
            _IsEntryBeingShown = false;

            foreach (var item in _FilterInputButtons)
            {
                item.Visible = !isLoading;
            }

            foreach (var item in _OtherButtons)
            {
                item.Visible = !isLoading;
            }

            foreach (var item in _HiddenDuringLoad)
            {
                item.Visible = !isLoading;
            }
        }
        #endregion

        #region Declare Enumerations
        /// <summary>
        /// Indexes _FilterIconButtons; TOTAL_TYPES (6) is the number of slots the constructor
        /// pre-fills.
        /// </summary>
        public enum ButtonFilterTypes
        {
            NULL = -1,
            All_Messages,
            Error_Messages,
            Warning_Messages,
            Debug_Messages,
            Fatal_Messages,
            Info_Messages,
            TOTAL_TYPES
        }
        /// <summary>
        /// Indexes _FilterInputButtons; its order differs from LabelTypes, so each list must be
        /// indexed only with its own enum.
        /// </summary>
        public enum InputFieldFilterTypes
        {
            NULL = -1,
            Day,
            Month,
            Year,
            Page,
            RollOver,
            TOTAL_TYPES
        }
        /// <summary>
        /// Indexes _Lbls, where Max is the "/N" page count label beside the page input.
        /// </summary>
        public enum LabelTypes
        {
            Max,
            Day,
            Month,
            Year,
            RollOver,
            TOTAL_TYPES
        }
        /// <summary>
        /// Indexes _EntryLbls; Throwable is the last real value and is used as the loop bound when
        /// setting the font sizes.
        /// </summary>
        public enum EntryLabelTypes
        {
            TimeStamp, 
            Level, 
            Thread, 
            Class, 
            Method, 
            Line, 
            Message, 
            Data, 
            Throwable, 
            TOTAL_TYPES
        }
        #endregion
        
    }
}
