/*
 * Shows report-data log entries for a chosen date and rollover index in a paged scrolling list,
 * read through LogReader_ReportData. The constructor builds the panels, the filter fields, the
 * labels and the list rows, and CalculateRotatedPositions lays them out for landscape or portrait.
 * Each add path reloads today's log through LoadLogEntries, which sets LastPage and calls ShowPage
 * to fill the rows starting at Page * MAX_ENTRIES. Clicking a row shows that entry full size;
 * ToggleVisibleMode swaps between list view and entry view. Paging past either end of a file moves
 * to the next or previous rollover file or day through GoForwardOrBack. The upload button fires a
 * system event, and Update re-enables it after a cooldown.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RENRORIX;
using RENRORIX.ContentItem;
using RENRORIX.Component;
using Common.Engine;
using Common.MenuCreation;
using static SystemConfig.GameInterface;
using CommonShared;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework.Input;

namespace SystemConfig.Logs
{
    /// <summary>
    /// A menu whose state is spread over fields shared by the layout code, the paging code and the
    /// keyboard callbacks, so the order of calls in the constructor matters.
    /// </summary>
    public class ReportDataLogMenu : RENRORIX.MenuBase
    {
        //---------------------------------
        // Enums & Const
        public enum FilterTypes { NULL = -1, Page, Month, Day, Year, Rollover, TOTAL_TYPES };
        /// <summary>
        /// Indexes the Lbls list. TOTAL_TYPES is 6 and sets how many slots the constructor
        /// reserves.
        /// </summary>
        public enum LabelTypes { DisplayValue, Day, Month, Year, Rollover, Max, TOTAL_TYPES };
        /// <summary>
        /// The log name passed to both LoadFile and DoesFileExist, so both look up the same set of
        /// files.
        /// </summary>
        private const string _FileName = "ReportDataLog";

        //---------------------------------
        // Members
        private Common.Engine.LogReader_ReportData _Logger;
        #region Members

        /// <summary>
        /// When true, LoadLogEntries opens page 0 instead of the last page. Only GoForwardOrBack
        /// sets it, and ReloadCurrentLog does not reset it, so the value left by the last day step
        /// also applies to the next reload.
        /// </summary>
        private bool _ShowFirstPage;
        /// <summary>
        /// A working copy of the system settings; here it is read only for the report-data log
        /// directory.
        /// </summary>
        private CommonShared.SystemConfig _SystemConfigCopy;
        /// <summary>
        /// True while one entry is shown full size. It is flipped only inside ToggleVisibleMode, so
        /// it always matches the visibility state of the controls.
        /// </summary>
        private bool IsEntryBeingShown;

        /// <summary>
        /// Holds the scrolling list; its size changes between landscape and portrait.
        /// </summary>
        private PanelScaler _LogPanel;
        /// <summary>
        /// Holds the month, day, year and rollover fields and the Apply Filter button.
        /// </summary>
        private PanelScaler _FilterDatePanel;
        /// <summary>
        /// Holds the page number field and its "/N" label.
        /// </summary>
        private PanelScaler _PageNumPanel;
        /// <summary>
        /// Holds the full-size entry label shown by ShowEntry.
        /// </summary>
        private PanelScaler _ExamSide1Panel;
        /// <summary>
        /// Shows one page of entries. Its row count becomes MAX_ENTRIES, and its page and
        /// top/bottom buttons are routed to this class's paging handlers.
        /// </summary>
        private ScrollingDropDown _LogList;
        private IconButton _UploadLogsButton;
        /// <summary>
        /// Game time of the last upload that fired an event; Update compares against it to end the
        /// cooldown.
        /// </summary>
        private TimeSpan _LastUploadTime;
        /// <summary>
        /// Which rollover file of the chosen day is loaded; 0 is the first. LoadLogEntries passes
        /// it to LoadFile and writes it back into the Rollover field.
        /// </summary>
        private int _RollOverIndex;

        /// <summary>
        /// Buttons flipped together with the labels and fields by ToggleVisibleMode; here it holds
        /// only the Apply Filter button.
        /// </summary>
        private List<IconButton> OtherButtons = new List<IconButton>();
        /// <summary>
        /// Filled by enum index, so every LabelTypes slot must hold a label before
        /// ToggleVisibleMode runs, because it dereferences each one.
        /// </summary>
        private List<TextComponent> Lbls = new List<TextComponent>();
        /// <summary>
        /// Filled by FilterTypes index. Every slot from Page to Rollover is set in the constructor,
        /// which ToggleVisibleMode and the add loop rely on.
        /// </summary>
        private List<InputFieldButton> FilterBtns = new List<InputFieldButton>();

        /// <summary>
        /// Zero-based page numbers. The Page field shows CurrentPage + 1 and the Max label shows
        /// LastPage + 1.
        /// </summary>
        private int CurrentPage;
        private int LastPage;
        /// <summary>
        /// Starts at 18 but is replaced by the list's row count each time InitializeList runs, so
        /// paging follows the current layout.
        /// </summary>
        private int MAX_ENTRIES = 18;

        /// <summary>
        /// Tells OnKeyboardReturn which field the open keyboard is editing. It is reset to NULL
        /// after each return.
        /// </summary>
        private FilterTypes LastButtonPressed = FilterTypes.NULL;
        private VirtualKeyboard keyboard;

        /// <summary>
        /// Row size captured from the list after its first setup and reused for every row button
        /// that InitializeList creates.
        /// </summary>
        private Vector2 _LogItemSize = Vector2.Zero;
        /// <summary>
        /// Cooldown length in seconds, compared against total game seconds in Update.
        /// </summary>
        private int _UploadCooldown = 10;
        #endregion // Members


        #region ZFramework Menu

        //---------------------------------
        // ZFramework Menu Functions

        public ReportDataLogMenu(RENRORIX.Contracts.IPluginServices serviceContainer, RENRORIX.Contracts.IGameScreen parentScreen, RENRORIX.Contracts.IMCPContentMgr contentManager, RENRORIX.PanelScaler panel)
            : base(serviceContainer, parentScreen, contentManager, panel, "Report Data Log", 1920, 1080, true)
        {
            // The menu base is sized 1920 by 1080, and the layout code positions the panels inside
            // that size.
            MenuBackgroundColor = CustomColors.Background_Light ;

            _CustomExitLogic = true;

            // The 'as' cast yields null for any other settings type, and the next line reads a
            // directory from the result.
            _SystemConfigCopy = (SystemCfgHandler.GetNewWorkingCopy() as CommonShared.SystemConfig);
            _Logger = new Common.Engine.LogReader_ReportData(_SystemConfigCopy.FullReportDataLogDirectory, _Engine.DebugLogger);

            // Create Keyboard
            keyboard = new VirtualKeyboard(_Engine.MainAppScreen, _ContentManager, _Engine.MainAppScreen);

            // List indexers need existing elements, so null placeholders are added first to allow
            // assignment by enum index below.
            for (int T = 0; T < (int)FilterTypes.TOTAL_TYPES; T++)
            {
                FilterBtns.Add(null);
            }

            // The same placeholder step for the labels, one slot per LabelTypes value.
            for (int i = 0; i < (int)LabelTypes.TOTAL_TYPES; i++)
            {
                Lbls.Add(null);
            }

            // The log panel starts at landscape size; CalculateRotatedPositions resets it for each
            // orientation.
            _LogPanel = new PanelScaler(this, _ContentManager, Panel, "Report Data Log - Log Panel", 1400, 830);
            _LogPanel.Depth = 0f;

            _FilterDatePanel = new PanelScaler(this, _ContentManager, Panel, "Report Data Log - Date Panel", 430, 250 + 10);
            _PageNumPanel = new PanelScaler(this, _ContentManager, Panel, "Report Data Log - Page Number Panel", 200, 40);
            _ExamSide1Panel = new PanelScaler(this, _ContentManager, Panel, "Report Data Log - Exam Side 1 Panel", 1000, 800);

            //Calculate enough space for the items + scroll buttons on side
            int dropDownSpacing = 1;
            int extraBuffer = 212;
            int panelHeight = _LogPanel.Height;
            int maxItemSize = 29;
            // Fits as many rows of 29 pixels plus 1 pixel of spacing as the panel allows after
            // reserving 212 pixels. For a height of 830: (830 - 212) / 30 - 1 = 20 - 1 = 19 rows.
            int listLength = (panelHeight - extraBuffer) / (maxItemSize + dropDownSpacing) - dropDownSpacing;

            int topbarSize = (int)MainMenuHeader.GetHeaderSize(_InPortraitMode).Y;

            // Created at position zero; CalculateRotatedPositions later pins it to the bottom-left
            // corner.
            _UploadLogsButton = new IconButton("UPLOAD", this, _ContentManager,
                Panel, Vector2.Zero, Common.MenuCreation.StyleSettings.UtilityButton_Size.X, Common.MenuCreation.StyleSettings.UtilityButton_Size.Y,
                ButtonBase.OSButtonState.Operational, ButtonBase.ButtonType.Insensitive,
                GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture,
                GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture);

            _UploadLogsButton.SetUpButton("icon-up-globe.xnb", "UPLOAD LOGS",
                CustomColors.Label_Color, CustomColors.Label_Color,
                Common.MenuCreation.StyleSettings.UtilityButton_TextHeightScale,
                Common.MenuCreation.StyleSettings.UtilityButton_IconGap - 2,
                Common.MenuCreation.StyleSettings.UtilityButton_Padding - new Vector4(2), //Textures are a bit too spacious, hence the extra -2
                IconButton.ContentAlignment.Center, Color.White, Color.White);

            // Clicks go to OnUploadClicked, which ignores them while the button is disabled.
            _UploadLogsButton.OnButtonReleased = OnUploadClicked;

            // Turns the row count back into pixels. With 19 rows: 19 * 30 - 1 + 212 = 781, which
            // is kept at or below the panel height.
            _LogList = new ScrollingDropDown(this, contentManager, _LogPanel, new Vector2(0f, 0), _LogPanel.Width, listLength * (maxItemSize + dropDownSpacing) - dropDownSpacing + extraBuffer,"Report Data List Drop Down",Depth);
            _LogList.SetUpScrollingList(maxItemSize,
                CustomColors.Background_Light_Accent, CustomColors.Background_Light_Accent,
                CustomColors.DarkenColor(CustomColors.Background_Light_Accent), 2, 1, true, true, false, false);

            // Read after SetUpScrollingList, so the size reflects the list's configured item
            // height.
            _LogItemSize = new Vector2(_LogList.ItemSize.X, _LogList.ItemSize.Y);

            // Replaces the list's own scrolling with page-based paging; the page buttons can also
            // cross to other files or days.
            _LogList.OverridePageUpPageDownButtons(OnPageUp, OnPageDown);
            _LogList.OverrideTopDownButtons(OnTop, OnBottom);
            // Keeps the scroll buttons usable when a page is empty, so the user can still step to
            // a neighbouring day.
            _LogList.SetCanScrollWithoutContent(true);

            int yOff = StyleSettings.Label_InputGap;

            // Centers a field half the panel's width by starting it at one quarter of the width.
            Vector2 tempPos = new Vector2(_PageNumPanel.Width / 4, 0);
            FilterBtns[(int)FilterTypes.Page] = new InputFieldButton(this, _ContentManager, _PageNumPanel, FilterTypes.Page.ToString(), tempPos, _PageNumPanel.Width / 2, StyleSettings.InputField_Height,
                _FontName, string.Empty, 1, StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background,
                CustomColors.InputField_Font, CenterMode.Vert, Keys.None, "");
            FilterBtns[(int)FilterTypes.Page].FontSize = StyleSettings.Font_SubHeaderSize;
            FilterBtns[(int)FilterTypes.Page].OnButtonReleased = OnPage;

            // "/#" is a placeholder; ShowPage replaces it with "/" plus the page count.
            Lbls[(int)LabelTypes.Max] = CreateNewLabel(_PageNumPanel,
                new Vector2(FilterBtns[(int)FilterTypes.Page].Position.X + FilterBtns[(int)FilterTypes.Page].Width + 3, FilterBtns[(int)FilterTypes.Page].Position.Y), 
                _PageNumPanel.Width / 2, 40, "/#", CenterMode.Vert, CustomColors.Label_Color, true, false, true);

            // Since the page can change now, this is a neat trick to make the panel's size to just include the inner content
            _PageNumPanel.ResetOriginalSize(_PageNumPanel.Width, (int)(FilterBtns[(int)FilterTypes.Page].Position.Y + FilterBtns[(int)FilterTypes.Page].Height));

            // Each filter row starts with a label at x = 0 and a field at one quarter of the
            // width. After each field, y advances by the field height plus Label_InputGap.
            tempPos = Vector2.Zero;

            int filterBtnHeight = 50;

            // FILTER DATE PANEL
            #region Filter Date Panel
            RoundedRectangle.CreateBorderedRectangle(_Engine.GraphicsDevice, _FilterDatePanel.Width, filterBtnHeight, 3, 1, CustomColors.DarkenColor(Color.White), Color.White);

            int offset = 15;
            float scale = 0.8f;

            // Each label is made 15 pixels wider than the quarter of the panel, and its
            // right-aligned text has trailing spaces to keep it off the field.
            Lbls[(int)LabelTypes.Month] = CreateNewLabel(_FilterDatePanel, tempPos, _FilterDatePanel.Width / 4 + offset, StyleSettings.InputField_Height, "Month:   ", CenterMode.Right, CustomColors.Label_Color, true, false, true);
            Lbls[(int)LabelTypes.Month].FontSize *= scale;

            tempPos.X = _FilterDatePanel.Width / 4;
            // Starts with today's month. LoadLogEntries overwrites the field with the date
            // actually loaded.
            FilterBtns[(int)FilterTypes.Month] = new InputFieldButton(this, _ContentManager, _FilterDatePanel, FilterTypes.Month.ToString(), tempPos, _FilterDatePanel.Width / 2, StyleSettings.InputField_Height,
                _FontName, DateTime.Now.Month.ToString(), 1, StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background,
                CustomColors.InputField_Font, CenterMode.Vert, Keys.None, "");
            FilterBtns[(int)FilterTypes.Month].FontSize = StyleSettings.Font_SubHeaderSize;
            FilterBtns[(int)FilterTypes.Month].OnButtonReleased = OnMonth;

            tempPos.X = 0;
            tempPos.Y += FilterBtns[(int)FilterTypes.Month].Height + yOff;

            Lbls[(int)LabelTypes.Day] = CreateNewLabel(_FilterDatePanel, tempPos, _FilterDatePanel.Width / 4 + offset, StyleSettings.InputField_Height, "Day:   ", CenterMode.Right, CustomColors.Label_Color, true, false, true);
            Lbls[(int)LabelTypes.Day].FontSize *= scale;

            tempPos.X = _FilterDatePanel.Width / 4;
            FilterBtns[(int)FilterTypes.Day] = new InputFieldButton(this, _ContentManager, _FilterDatePanel, FilterTypes.Day.ToString(), tempPos, _FilterDatePanel.Width / 2, StyleSettings.InputField_Height,
                _FontName, DateTime.Now.Day.ToString(), 1, StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background,
                CustomColors.InputField_Font, CenterMode.Vert, Keys.None, "");
            FilterBtns[(int)FilterTypes.Day].FontSize = StyleSettings.Font_SubHeaderSize;
            FilterBtns[(int)FilterTypes.Day].OnButtonReleased = OnDay;

            tempPos.X = 0;
            tempPos.Y += FilterBtns[(int)FilterTypes.Day].Height + yOff;

            Lbls[(int)LabelTypes.Year] = CreateNewLabel(_FilterDatePanel, tempPos, _FilterDatePanel.Width / 4 + offset, StyleSettings.InputField_Height, "Year:   ", CenterMode.Right, CustomColors.Label_Color, true, false, true);
            Lbls[(int)LabelTypes.Year].FontSize *= scale;

            tempPos.X = _FilterDatePanel.Width / 4;
            FilterBtns[(int)FilterTypes.Year] = new InputFieldButton(this, _ContentManager, _FilterDatePanel, FilterTypes.Year.ToString(), tempPos, _FilterDatePanel.Width / 2, StyleSettings.InputField_Height,
                _FontName, DateTime.Now.Year.ToString(), 1, StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background,
                CustomColors.InputField_Font, CenterMode.Vert, Keys.None, "");
            FilterBtns[(int)FilterTypes.Year].FontSize = StyleSettings.Font_SubHeaderSize;
            FilterBtns[(int)FilterTypes.Year].OnButtonReleased = OnYear;

            tempPos.X = 0;
            tempPos.Y += FilterBtns[(int)FilterTypes.Year].Height + yOff;

            Lbls[(int)LabelTypes.Rollover] = CreateNewLabel(_FilterDatePanel, tempPos, _FilterDatePanel.Width / 4 + offset, StyleSettings.InputField_Height, "Rollover:   ", CenterMode.Right, CustomColors.Label_Color, true, false, true);
            Lbls[(int)LabelTypes.Rollover].FontSize *= scale;

            tempPos.X = _FilterDatePanel.Width / 4;
            // At construction _RollOverIndex still holds its default of 0, so the field starts at
            // 0.
            FilterBtns[(int)FilterTypes.Rollover] = new InputFieldButton(this, _ContentManager, _FilterDatePanel, FilterTypes.Rollover.ToString(), tempPos, _FilterDatePanel.Width / 2, StyleSettings.InputField_Height,
                _FontName, _RollOverIndex.ToString(), 1, StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background,
                CustomColors.InputField_Font, CenterMode.Vert, Keys.None, "");
            FilterBtns[(int)FilterTypes.Rollover].FontSize = StyleSettings.Font_SubHeaderSize;
            FilterBtns[(int)FilterTypes.Rollover].OnButtonReleased = OnRollOver;

            // Places the Apply Filter button under the fields, at the same x.
            tempPos.X = FilterBtns[(int)FilterTypes.Rollover].Position.X;
            tempPos.Y += FilterBtns[(int)FilterTypes.Rollover].Height + yOff;

            // A separate texture is built at half the panel's width for the apply button's states.
            Texture2D generic = RoundedRectangle.CreateBorderedRectangle(_Engine.GraphicsDevice, _FilterDatePanel.Width / 2, filterBtnHeight, 3, 1, CustomColors.DarkenColor(CustomColors.Success), CustomColors.Success);
            IconButton searchForLogsBtn = new IconButton("Apply Filter", this, _ContentManager, _FilterDatePanel,
                tempPos, _FilterDatePanel.Width / 2, filterBtnHeight,
                ButtonBase.OSButtonState.Operational, ButtonBase.ButtonType.Insensitive,
                generic, generic, generic, generic);

            searchForLogsBtn.SetUpButton("icon-check.xnb", "Apply Filter",
                Color.White, Color.White,
                0.5f, 10, new Vector4(10),
                IconButton.ContentAlignment.Left, Color.White, CustomColors.DarkenColor(Color.White), false);
            // OnFilter reads all four filter fields, validates them together, then loads that
            // file.
            searchForLogsBtn.OnButtonReleased = OnFilter;

            OtherButtons.Add(searchForLogsBtn);

            // Shrinks the panel so its height ends at the bottom of the apply button.
            _FilterDatePanel.ResetOriginalSize(_FilterDatePanel.Width, (int)(searchForLogsBtn.Position.Y + searchForLogsBtn.Height));

            #endregion // Filter Date Panel

            Vector2 verPos = Vector2.Zero;
            // The full-entry label is created hidden, while every other label is visible. Because
            // ToggleVisibleMode flips each label, one toggle shows only this label and a second
            // restores the list view.
            Lbls[(int)LabelTypes.DisplayValue] = CreateNewLabel(_ExamSide1Panel, verPos, 1000, 800, string.Empty, RENRORIX.Contracts.CenterMode.Left, Color.Black, false, true, false);
            Lbls[(int)LabelTypes.DisplayValue].FontSize = 25f;

            // Rows must exist before AddComponent and CalculateRotatedPositions. The latter calls
            // ShowPage, which writes into the rows.
            InitializeList();

            // Relies on every FilterBtns slot having been filled above; a remaining null
            // placeholder would be dereferenced here.
            foreach (InputFieldButton b in FilterBtns)
                b.AddComponent(this);
            foreach (IconButton ib in OtherButtons)
                ib.AddComponent(this);

            // Initialized must be true before the forced layout below, because
            // CalculateRotatedPositions lays things out only when force and Initialized are both
            // true.
            this.Visible = true;
            this.Initialized = true;

            _LogList.AddComponent();

            //Force page to became visible
            CalculateRotatedPositions(_InPortraitMode, true);

            // The menu blocks draw, input and update, as set in the next three lines.
            this.BlocksDraw = true;
            this.BlocksInput = true;
            this.BlocksUpdate = true;
            _LogList.Visible = true;

        }

        /// <summary>
        /// When the menu becomes visible, first load the logs
        /// </summary>
        public override void Add()
        {
            // The log is loaded before the base add, so the rows already hold text when the menu
            // appears.
            ReloadCurrentLog();
            base.Add();
        }

        /// <summary>
        /// When the menu becomes visible, first load the logs
        /// </summary>
        /// <returns></returns>
        public override bool AddComponent()
        {
            ReloadCurrentLog();
            return base.AddComponent();
        }


        /// <summary>
        /// When the menu becomes visible, first load the logs
        /// </summary>
        /// <returns></returns>
        public override bool AddComponent(GameScreen parent)
        {
            ReloadCurrentLog();
            return base.AddComponent(parent);
        }

        /// <summary>
        /// Reads the log file and shows the latest day
        /// </summary>
        private void ReloadCurrentLog()
        {
            // Loads the current date with whatever _RollOverIndex is set, because that index is
            // not reset here.
            LoadLogEntries(DateTime.Now);
        }

        public override void Remove()
        {
            // Leaving entry view first restores the list and control visibility, so the menu comes
            // back in list mode next time.
            HideEntry();
            base.Remove();
        }

        public override void RemoveComponent()
        {
            HideEntry();
            base.RemoveComponent();
        }

        public override void OnBackButtonClicked()
        {
            // Back works in two steps: it first closes an open entry, and only a second press
            // leaves the menu.
            if(IsEntryBeingShown == true)
            {
                HideEntry();
            }
            else
            {
                // Flags the menu as exited with no selection before removing it.
                Exited = true;
                _SelectionMade = false;
                Remove();
            }
        }


        #endregion //ZFramework Menu


        #region Override Methods

        public override void CalculateRotatedPositions(bool _PortraitMode, bool force)
        {
            // The orientation is stored even when no layout happens, so a later forced call uses
            // it.
            _InPortraitMode = _PortraitMode;
            if (force == true && Initialized == true)
            {

                // Starts from landscape dimensions and switches to portrait ones when needed.
                int sizeX = Size_LandScape.X;
                int sizeY = Size_LandScape.Y;

                if (_InPortraitMode == true)
                {
                    sizeX = Size_Portrait.X;
                    sizeY = Size_Portrait.Y;
                }

                int topbarSize = (int)MainMenuHeader.GetHeaderSize(_InPortraitMode).Y;

                int dropDownSpacing = 1;
                int extraBuffer = 212;
                int maxItemSize = 29;

                // Pins the upload button 5 pixels from the left and bottom edges in both
                // orientations.
                _UploadLogsButton.Position = new Vector2(5, sizeY - 5 - _UploadLogsButton.Height);

                if (_InPortraitMode == false)
                {
                    // Landscape uses 1400 by 830, giving 19 rows by the formula below.
                    _LogPanel.ResetOriginalSize(1400, 830);

                    int listLength = (_LogPanel.Height - extraBuffer) / (maxItemSize + dropDownSpacing) - dropDownSpacing;
                    _LogList.Height = listLength * (maxItemSize + dropDownSpacing) - dropDownSpacing + extraBuffer;
                    _LogList.Width = _LogPanel.Width;

                    // Only the landscape branch re-applies the drop-down item width, set to the
                    // list width minus both borders.
                    _LogList.SetUpDropDown(new Vector2(_LogList.Width - _LogList.BorderSize * 2, _LogList.ItemSize.Y), _LogList.AccentColor, _LogList.BorderSize, _LogList.Padding);
                    _LogList.SetUpScrollingList((int)_LogList.ItemSize.Y, _LogList.AccentColor, _LogList.ScrollBtn_UpColor, _LogList.ScrollBtn_DnColor, _LogList.BorderSize, _LogList.Padding, true, true, false, false);

                    // Centers the log panel and the filter panel side by side at y = 250. The
                    // filter panel is lowered by 350 plus spacing, and the page panel sits under
                    // it.
                    _LogPanel.Position = new Vector2(sizeX / 2 - (_LogPanel.Width + _FilterDatePanel.Width + StyleSettings.General_Spacing_Large) / 2, 250);
                    _FilterDatePanel.Position = new Vector2(_LogPanel.Position.X + _LogPanel.Width + StyleSettings.General_Spacing_Large, _LogPanel.Position.Y + StyleSettings.General_Spacing_Large + 350);
                    _PageNumPanel.Position = new Vector2(_FilterDatePanel.Position.X, _FilterDatePanel.Position.Y + _FilterDatePanel.Height + StyleSettings.General_Spacing_Large);
                    _ExamSide1Panel.Position = new Vector2(sizeX / 2 - _ExamSide1Panel.Width / 2, (StyleSettings.Panel_TopPosition) - 100);
                }
                else
                {
                    // Portrait uses 950 by 1200: (1200 - 212) / 30 - 1 = 31 rows, so the list is
                    // 31 * 30 - 1 + 212 = 1141 pixels tall.
                    _LogPanel.ResetOriginalSize(950, 1200);

                    int listLength = (_LogPanel.Height - extraBuffer) / (maxItemSize + dropDownSpacing) - dropDownSpacing;
                    _LogList.Height = listLength * (maxItemSize + dropDownSpacing) - dropDownSpacing + extraBuffer;
                    _LogList.Width = _LogPanel.Width;

                    // In portrait the filter panel and the page panel sit above the log panel. The
                    // page panel is right-aligned to it.
                    _LogPanel.Position = new Vector2((sizeX / 2) - (_LogPanel.Width / 2), StyleSettings.Panel_TopPosition + _FilterDatePanel.Height + StyleSettings.General_Spacing_Large);
                    _LogList.SetUpScrollingList((int)_LogList.ItemSize.Y, _LogList.AccentColor, _LogList.ScrollBtn_UpColor, _LogList.ScrollBtn_DnColor, _LogList.BorderSize, _LogList.Padding, true, true, false, false);
                    _PageNumPanel.Position = new Vector2(_LogPanel.Position.X + _LogPanel.Width - _PageNumPanel.Width, _LogPanel.Position.Y - StyleSettings.General_Spacing_Large - _PageNumPanel.Height);
                    _FilterDatePanel.Position = new Vector2(_LogPanel.Position.X, _LogPanel.Position.Y - StyleSettings.General_Spacing_Large - _FilterDatePanel.Height);
                    _ExamSide1Panel.Position = new Vector2(sizeX / 2 - _ExamSide1Panel.Width / 2, (StyleSettings.Panel_TopPosition) - 50);
                }

                    
                    // Have to fully reset the list to re-position all the elements and fields to be drawn properly
                    InitializeList();
                    // Attempt to stay on the same page, so resize doesn't jump you anywhere
                    ShowPage(_LogList.TopMostItemIndex);
            }
            
            // The base call runs whether or not the layout above was applied.
            base.CalculateRotatedPositions(_InPortraitMode, force);
        }

        #endregion //Override Methods


        #region Private Methods

        /// <summary>
        /// Rebuilds every row button, so any text the rows held is lost until ShowPage fills them
        /// again.
        /// </summary>
        private void InitializeList()
        {
            if (_LogList == null)
                return;

            // The list is cleared and updated once before its row count is read. MAX_ENTRIES takes
            // that count, and ShowPage, OnLogEntryClicked and LoadLogEntries all page by it.
            _LogList.ClearDropDownItems();
            _LogList.Update(_Engine.CurrentGameTime);

            MAX_ENTRIES = _LogList.TotalItemPositions;
            // The rows are rebuilt each time this runs, including after every forced layout
            // change in CalculateRotatedPositions.
            for (int x = 0; x < MAX_ENTRIES; x++)
            {
                // Each row is named by its position and parented to the list. Its text stays empty
                // until ShowPage runs.
                IconButton btn = new IconButton(x.ToString(), _LogList, _ContentManager, _LogList, Vector2.Zero, (int)_LogItemSize.X, (int)_LogItemSize.Y,
                    ButtonBase.ButtonType.Insensitive, ButtonBase.OSButtonState.Operational, null, null, null, null);
                btn.SetUpButton(null, string.Empty, Color.Black,
                    Color.Black, 0.9f, 5, new Vector4(2),
                    IconButton.ContentAlignment.Left, Color.White, CustomColors.DarkenColor(Color.White));
                // All rows share one handler, which finds the pressed row through its
                // ReleaseTrigger flag.
                btn.OnButtonReleased = OnLogEntryClicked;
                btn.TruncateExcessiveText = true;

                _LogList.AddItem(btn);
            }
        }

        /// <summary>
        /// Any label made through this overload is never bold and uses a 32-point font, whatever
        /// the caller asks for. The constructor's calls pass a panel first, so they resolve to a
        /// different overload.
        /// </summary>
        protected override TextComponent CreateNewLabel(Vector2 position, int width, int height, string text, RENRORIX.Contracts.CenterMode alignment,
            Color fontcolor, bool visible = true, bool wordWrap = false, bool bold = false)
        {
            TextComponent curLabel = base.CreateNewLabel(position, width, height, text, alignment, fontcolor, visible, wordWrap, false);
            curLabel.FontSize = 32f;
            return curLabel;
        }


        /// <summary>
        /// Does nothing while the cooldown holds. The timestamp and the disable happen only when
        /// the event service is found and the event is triggered.
        /// </summary>
        private void OnUploadClicked(Keys X)
        {
            if (_UploadLogsButton.IsDisabled == true)
                return;

            if (_Engine.RENRORIXLocalServiceProvider != null)
            {
                IMCPSystemEventNotify SystemEvent = _Engine.RENRORIXLocalServiceProvider.GetService(typeof(IMCPSystemEventNotify)) as IMCPSystemEventNotify;
                if (SystemEvent != null)
                {
                    SystemEvent.TriggerEvent("LogUploadEvent");
                    _LastUploadTime = _Engine.CurrentGameTime.TotalGameTime;
                    _UploadLogsButton.IsDisabled = true;
                }
            }
        }

        #endregion // Private Methods


        #region Public Methods

        /// <summary>
        /// Uses the engine's game time rather than the parameter. For example, an upload at 100.0
        /// seconds re-enables the button on the first frame after 110.0 seconds.
        /// </summary>
        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            if (_UploadLogsButton.IsDisabled == true)
            {
                if (_Engine.CurrentGameTime.TotalGameTime.TotalSeconds - _LastUploadTime.TotalSeconds > _UploadCooldown)
                {
                    _UploadLogsButton.IsDisabled = false;
                }
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Returns an empty string for any index outside the loaded entries, which blanks the
        /// unused rows on the last page.
        /// </summary>
        private string GetEntryMessage(int EntryNumber)
        {
            string message = "";

            if (_Logger != null && _Logger.Entries != null && EntryNumber >= 0 && EntryNumber < _Logger.Entries.Count)
            {
                message = _Logger.Entries[EntryNumber];
            }

            return message;
        }

        /// <summary>
        /// An out-of-range page leaves CurrentPage and the rows unchanged, but the Page field and
        /// the Max label are still rewritten. For example, entering 0 asks for page -1, and the
        /// field snaps back to the current page.
        /// </summary>
        private void ShowPage(int Page)
        {
            if (Page <= LastPage
                    && Page >= 0)
            {
                CurrentPage = Page;
                // The first entry of the page. With 19 rows, page 2 starts at entry 38; with 40
                // entries, rows 38 and 39 get text and the other 17 are blanked.
                int count = Page * MAX_ENTRIES;

                // Rows are filled in list order, so a row's position matches its offset from the
                // page's first entry.
                foreach (ScreenComponent sc in _LogList.GetAllNonHeaderDropDownItems())
                {
                    (sc as IconButton).Button_Text = GetEntryMessage(count);
                    count++;
                }
            }

            // Displays one-based page numbers.
            FilterBtns[(int)FilterTypes.Page].Text = (CurrentPage + 1).ToString();
            Lbls[(int)LabelTypes.Max].Text = String.Format("/{0}", (LastPage + 1).ToString());
        }

        /// <summary>
        /// Shows one entry full size
        /// </summary>
        /// <param name="Entry"></param>
        private void ShowEntry(int Entry)
        {
            // Ignored while an entry is already shown. Clicking a blank row past the end fails the
            // Count check and does nothing.
            if (IsEntryBeingShown == false
                    && _Logger.Entries != null
                    && _Logger.Entries.Count > Entry)
            {
                // Copies the full entry into the large label, then switches every control to entry
                // view.
                Lbls[(int)LabelTypes.DisplayValue].Text = String.Format("{0}", _Logger.Entries[Entry]);
                // This call sets IsEntryBeingShown to true.
                ToggleVisibleMode();
            }
        }

        /// <summary>
        /// Toggles only when an entry is shown, so Remove, RemoveComponent and the back button
        /// never flip the list view into entry view.
        /// </summary>
        private void HideEntry()
        {
            if (IsEntryBeingShown == true)
            {
                ToggleVisibleMode();
            }
        }

        /// <summary>
        /// Toggles all labels between visible and hidden
        /// </summary>
        public void ToggleVisibleMode()
        {
            // Every control is inverted rather than set, so the two views stay correct only while
            // the toggles alternate from the constructor's starting state.
            foreach (IconButton y in _LogList.GetAllNonHeaderDropDownItems())
            {
                y.Visible = !y.Visible;
            }

            IsEntryBeingShown = !IsEntryBeingShown;

            foreach (IconButton ib in OtherButtons)
            {
                ib.Visible = !ib.Visible;
            }

            foreach (TextComponent tc in Lbls)
            {
                tc.Visible = !tc.Visible;
            }

            foreach (InputFieldButton txtField in FilterBtns)
            {
                txtField.Visible = !txtField.Visible;
            }
            // The list itself is flipped too, which hides its scroll buttons in entry view.
            _LogList.Visible = !_LogList.Visible;
        }

        /// <summary>
        /// Returns the rollover count reported by DoesFileExist minus one, with a floor of 0. A
        /// reported 3 gives 2; a reported 0, or no logger, gives 0.
        /// </summary>
        public int FindMaxOverFlowIndex(DateTime dateTime)
        {
            int MaxOverFlowIndex = 0;
            if (_Logger != null)
                _Logger.DoesFileExist(_FileName, dateTime, 0, out MaxOverFlowIndex);

            MaxOverFlowIndex--;
            if (MaxOverFlowIndex < 0)
                MaxOverFlowIndex = 0;
            return MaxOverFlowIndex;
        }

        #endregion //Public Methods

        #region Interactive Methods

        /// <summary>
        /// Opens a number keyboard prefilled with the field's text. The result comes back in
        /// OnKeyboardReturn, which uses LastButtonPressed to know which field was being edited.
        /// </summary>
        private void OnPage(Keys T)
        {
            LastButtonPressed = FilterTypes.Page;
            keyboard.ShowKeyBoard(OnKeyboardReturn, FilterBtns[(int)FilterTypes.Page], FilterBtns[(int)FilterTypes.Page], LastButtonPressed.ToString(), "Enter the page number of the current date that you wish to jump to",
                FilterBtns[(int)FilterTypes.Page].Text, string.Empty, KeyboardTypes.Numbers);
            BlocksInput = true;
        }

        /// <summary>
        /// Jumps to the first page of the loaded file only; it never changes the day.
        /// </summary>
        private void OnTop(Keys T)
        {
            ShowPage(0);
        }

        /// <summary>
        /// On the first page, paging up steps back to the previous rollover file or day instead of
        /// stopping.
        /// </summary>
        private void OnPageUp(Keys PageUp)
        {
            if (CurrentPage == 0)
            {
                GoForwardOrBack(false);
            }
            else
            {
                ShowPage(CurrentPage - 1);
            }
        }

        /// <summary>
        /// On the last page, paging down steps forward to the next rollover file or day.
        /// </summary>
        private void OnPageDown(Keys PageDown)
        {
            if (CurrentPage == LastPage)
            {
                GoForwardOrBack(true);
            }
            else
            {
                ShowPage(CurrentPage + 1);
            }
        }

        /// <summary>
        /// Jumps to the last page of the loaded file.
        /// </summary>
        private void OnBottom(Keys B)
        {
            ShowPage(LastPage);
        }

        /// <summary>
        /// Maps the pressed row to an entry as page * rows + row position. With 19 rows, the third
        /// row on page 2 is entry 2 * 19 + 2 = 40.
        /// </summary>
        private void OnLogEntryClicked(Keys X)
        {
            int index = 0;
            foreach (IconButton ib in _LogList.GetAllNonHeaderDropDownItems())
            {
                if (ib.ReleaseTrigger == true)
                {
                    // The flag is cleared so the same press is not handled again.
                    ib.ReleaseTrigger = false;
                    ShowEntry((CurrentPage * MAX_ENTRIES) + index);
                }

                index++;
            }
        }

        /// <summary>
        /// Month entry is clamped to 1 to 12 in OnKeyboardReturn. Nothing loads until Apply Filter
        /// is pressed.
        /// </summary>
        private void OnMonth(Keys A)
        {
            LastButtonPressed = FilterTypes.Month;
            keyboard.ShowKeyBoard(OnKeyboardReturn, FilterBtns[(int)FilterTypes.Month], FilterBtns[(int)FilterTypes.Month], "Month", "Enter a value 1-12 indicating the month of the log file",
                FilterBtns[(int)FilterTypes.Month].Text, string.Empty, KeyboardTypes.Numbers);
            BlocksInput = true;
        }

        /// <summary>
        /// Day entry is clamped to 1 to 31 in OnKeyboardReturn; the check against the month happens
        /// later, in OnFilter.
        /// </summary>
        private void OnDay(Keys A)
        {
            LastButtonPressed = FilterTypes.Day;
            keyboard.ShowKeyBoard(OnKeyboardReturn, FilterBtns[(int)FilterTypes.Day], FilterBtns[(int)FilterTypes.Day], "Day", "Enter a value 1-31* indicating the day of the log file",
                FilterBtns[(int)FilterTypes.Day].Text, string.Empty, KeyboardTypes.Numbers);
            BlocksInput = true;
        }

        /// <summary>
        /// Year entry outside 2000 to 9999 is replaced with the current year in OnKeyboardReturn.
        /// </summary>
        private void OnYear(Keys A)
        {
            LastButtonPressed = FilterTypes.Year;
            keyboard.ShowKeyBoard(OnKeyboardReturn, FilterBtns[(int)FilterTypes.Year], FilterBtns[(int)FilterTypes.Year], "Year", "Enter a value indicating the year of the log file",
                FilterBtns[(int)FilterTypes.Year].Text, string.Empty, KeyboardTypes.Numbers);
            BlocksInput = true;
        }

        /// <summary>
        /// All four fields must parse, and the date must exist, before anything loads; on any
        /// failure the press does nothing.
        /// </summary>
        private void OnFilter(Keys A)
        {
            int result1, result2, result3, result4;

            bool general_fail = false;

            if (!int.TryParse(FilterBtns[(int)FilterTypes.Year].Text, out result1))
            {
                general_fail = true;
            }

            if (!int.TryParse(FilterBtns[(int)FilterTypes.Month].Text, out result2))
            {
                general_fail = true;
            }

            if (!int.TryParse(FilterBtns[(int)FilterTypes.Day].Text, out result3))
            {
                general_fail = true;
            }

            if (!int.TryParse(FilterBtns[(int)FilterTypes.Rollover].Text, out result4))
            {
                general_fail = true;
            }

            // The range checks come first, so DaysInMonth only sees a valid year and month. For a
            // February with 29 days, day 30 fails the last test and nothing loads.
            if (general_fail == false
                    && (result1 < 1 || result1 > 9999 || result2 < 1 || result2 > 12
                        || result3 < 1 || result3 > DateTime.DaysInMonth(result1, result2)))
            {
                general_fail = true;
            }

            if (general_fail == false)
            {
                // Stored before loading, because LoadLogEntries reads _RollOverIndex to pick the
                // file.
                _RollOverIndex = result4;
                LoadLogEntries(new DateTime(result1, result2, result3));
            }
        }

        /// <summary>
        /// The entered value is stored in _RollOverIndex as soon as the keyboard returns, with
        /// negatives raised to 0.
        /// </summary>
        private void OnRollOver(Keys A)
        {
            LastButtonPressed = FilterTypes.Rollover;
            keyboard.ShowKeyBoard(OnKeyboardReturn, FilterBtns[(int)FilterTypes.Rollover], FilterBtns[(int)FilterTypes.Rollover], "RollOver", "A file may rollover if it's max size is met. Enter the index (1-#)",
                FilterBtns[(int)FilterTypes.Rollover].Text, string.Empty, KeyboardTypes.Numbers);
            BlocksInput = true;
        }



        /// <summary>
        /// Unparsable input becomes -1, which then falls outside every field's range and takes that
        /// field's fallback.
        /// </summary>
        private void OnKeyboardReturn()
        {
            int result = -1;
            keyboard.HideKeyBoard();
            if (!int.TryParse(keyboard.InputString, out result))
                result = -1;

            if (LastButtonPressed == FilterTypes.Day)
            {
                // Any day from 1 to 31 is accepted here, whatever the month.
                if (result < 1 || result > 31)
                    result = DateTime.Now.Day;

                FilterBtns[(int)FilterTypes.Day].Text = result.ToString();
            }
            else if (LastButtonPressed == FilterTypes.Month)
            {
                if (result < 1 || result > 12)
                    result = DateTime.Now.Month;

                FilterBtns[(int)FilterTypes.Month].Text = result.ToString();
            }
            else if (LastButtonPressed == FilterTypes.Year)
            {
                
                // Years outside 2000 to 9999 become the current year.
                if(result < 2000 || result > 9999)
                    result = DateTime.Now.Year;

                FilterBtns[(int)FilterTypes.Year].Text = result.ToString();
            }
            else if (LastButtonPressed == FilterTypes.Page)
            {
                // Page parses the input separately and converts it to zero-based. Entering 3 shows
                // page 2; input that does not parse leaves the page unchanged.
                int count = 0;
                if (int.TryParse(keyboard.InputString, out count))
                {
                    ShowPage(count - 1);
                }

            }
            else if(LastButtonPressed == FilterTypes.Rollover)
            {
                // Negative or unparsable input becomes 0. The index is stored immediately, unlike
                // the date fields, which take effect only through Apply Filter or paging.
                if (result < 0)
                    result = 0;

                _RollOverIndex = result;
                FilterBtns[(int)FilterTypes.Rollover].Text = result.ToString();
            }



            // Cleared so a later keyboard return with no field chosen changes nothing.
            LastButtonPressed = FilterTypes.NULL;

        }

        #endregion // Interactive Methods


        /// <summary>
        /// Returns false only when there is no logger; otherwise it loads the file and refreshes
        /// the paging whether or not entries were found.
        /// </summary>
        private bool LoadLogEntries(DateTime date)
        {
            if (_Logger == null)
                return false;

            // Loads the file for the given date at the current rollover index; the result is read
            // from _Logger.Entries.
            _Logger.LoadFile(_FileName, date, _RollOverIndex);

            // Show the dates that were loaded
            FilterBtns[(int)FilterTypes.Day].Text = date.Day.ToString();
            FilterBtns[(int)FilterTypes.Month].Text = date.Month.ToString();
            FilterBtns[(int)FilterTypes.Year].Text = date.Year.ToString();
            FilterBtns[(int)FilterTypes.Rollover].Text = _RollOverIndex.ToString();
           
            // If nothing was found what-so-ever, the last page is 0
            if (_Logger.Entries != null && _Logger.Entries.Count != 0)
                LastPage = (_Logger.Entries.Count - 1) / MAX_ENTRIES;
            else
                LastPage = 0;

            // Show the last page, or the first page when requested
            CurrentPage = LastPage;
            // Day steps forward land on the first page and steps back land on the last page, so
            // the entries read as one continuous sequence.
            if (_ShowFirstPage == true)
                CurrentPage = 0;

            ShowPage(CurrentPage);

            return true;
        }

        /// <summary>
        /// Steps one rollover file forward or back, crossing into the next or previous day when the
        /// index runs out. The date is read back from the filter fields.
        /// </summary>
        private void GoForwardOrBack(bool forward)
        {
            int year;
            int.TryParse(FilterBtns[(int)FilterTypes.Year].Text, out year);
            int month;
            int.TryParse(FilterBtns[(int)FilterTypes.Month].Text, out month);
            int day;
            int.TryParse(FilterBtns[(int)FilterTypes.Day].Text, out day);
            int indexRoll;
            int.TryParse(FilterBtns[(int)FilterTypes.Rollover].Text, out indexRoll);

            // Day, month and year are read back from the filter fields instead of a stored date,
            // because LoadLogEntries always writes the loaded date into those fields. A day typed
            // past the end of the month, such as 31 for month 2, is moved to the month's last day.
            day = Math.Min(day, DateTime.DaysInMonth(year, month));
            DateTime entryDateTime = new DateTime(year, month, day);
            // The highest rollover index for the date currently shown, used as the upper bound
            // when stepping.
            int MaxOverFlowIndex = FindMaxOverFlowIndex(new DateTime(year, month, day));

            // Future dates are refused before anything changes, so paging never leaves today or an
            // earlier day.
            if (entryDateTime.CompareTo(DateTime.Today) > 0)
                return;

            if (forward)
            {
                // Example with a maximum of 2: index 1 becomes 2 and stays on the same day; index
                // 2 becomes 3, which exceeds the maximum and moves to the next day.
                if(_RollOverIndex <= MaxOverFlowIndex)
                    _RollOverIndex++;

                if (_RollOverIndex > MaxOverFlowIndex)
                {
                    day++;
                    // Rolls the date forward with month and year carry: day 31 of month 12 becomes
                    // day 1 of month 1 in the next year.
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

                    DateTime newDateForward = new DateTime(year, month, day);

                    // Block future dates from overflowing
                    if (newDateForward.CompareTo(DateTime.Today) > 0)
                    {
                        // The next day would be in the future, so the index goes back to the last
                        // file of the current day, which reloads at its last page.
                        _RollOverIndex = MaxOverFlowIndex;
                        _ShowFirstPage = false;
                        LoadLogEntries(entryDateTime);
                        return;
                    }

                    FindMaxOverFlowIndex(newDateForward);
              
                    // A new day always starts at its first rollover file.
                    _RollOverIndex = 0;
                }


                // Forward steps show the first page of the newly loaded file.
                _ShowFirstPage = true;
                
                DateTime newDate = new DateTime(year, month, day);
                LoadLogEntries(newDate);
            }
            else
            {
                // Going back decrements the rollover index. At index 0 it crosses to the previous
                // day instead.
                bool forceConversion = false;
                // Cross to previous day if max time index has been met
                if (_RollOverIndex <= 0)
                    forceConversion = true;
                else if (_RollOverIndex >= 1)
                {                   
                    _RollOverIndex--;
                }
                
                if (forceConversion == true)
                {
                    // Rolls the date back with carry: day 1 of month 1 becomes day 31 of month 12
                    // in the previous year, via DaysInMonth.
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
                    // The previous day opens at its highest rollover file, so stepping back
                    // continues from that day's latest entries.
                    _RollOverIndex = FindMaxOverFlowIndex(new DateTime(year, month, day));
                }

                // Backward steps show the last page of the loaded file.
                _ShowFirstPage = false;
                DateTime newDate = new DateTime(year, month, day);
                LoadLogEntries(newDate);
            }
        }
    }
}
