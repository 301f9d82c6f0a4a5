/*
 * Shows proof-of-play log entries for one date and rollover index, a page at a time. It also lets
 * the user open a play's details, pick another date and request a log upload. The constructor
 * builds the panels, a scrolling list of row buttons, the date and page fields, and hidden detail
 * labels; CalculateRotatedPositions lays them out and rebuilds the rows, which fixes the page
 * size. LoadLogEntries reads a file through the log reader, writes its date into the fields and
 * sets the page range, and ShowPage fills the rows. Paging past either end calls GoForwardOrBack,
 * and ToggleVisibleMode swaps the list and detail views.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using RENRORIX;
using RENRORIX.Contracts;
using RENRORIX.Component;
using RENRORIX.ContentItem;

using Common.Enums;
using Common.Engine;
using Common.MenuCreation;

using CommonShared;


namespace SystemConfig.Logs
{
    public partial class ProofOfPlayLogMenu : MenuBase
    {
        /// <summary>
        /// Values index FilterBtns; NULL marks that no keyboard entry is pending, and TOTAL_TYPES
        /// is the slot count.
        /// </summary>
        public enum FilterTypes { NULL = -1, Page, Month, Day, Year, Rollover, TOTAL_TYPES }
        /// <summary>
        /// Values index Lbls; TransactionID through SignStatus occupy indices 1 to 10, which the
        /// constructor's font loop depends on.
        /// </summary>
        public enum LabelTypes { Max, TransactionID, TransactionGUID, ContentID, ContentName, StartWhen, 
                EndWhen, TemplateID, RegionID, Action, SignStatus, Day, Month, Year, Rollover, TOTAL_TYPES }

        /// <summary>
        /// When true, LoadLogEntries opens page 0 instead of the last page; only GoForwardOrBack
        /// sets it, true when stepping forward and false when stepping back.
        /// </summary>
        private bool _ShowFirstPage;

        /// <summary>
        /// Working copy of the system configuration; here it only supplies the log directory for
        /// the reader.
        /// </summary>
        private CommonShared.SystemConfig _SystemConfigCopy;
        /// <summary>
        /// Holds the Apply Filter button so that ToggleVisibleMode hides it together with the list
        /// view.
        /// </summary>
        private List<IconButton> OtherButtons = new List<IconButton>();
        /// <summary>
        /// One slot per LabelTypes value; the constructor fills every slot, which ToggleVisibleMode
        /// needs because it dereferences each one.
        /// </summary>
        private List<TextComponent> Lbls = new List<TextComponent>();
        /// <summary>
        /// One slot per FilterTypes value; the constructor's AddComponent loop and
        /// ToggleVisibleMode both touch every slot.
        /// </summary>
        private List<InputFieldButton> FilterBtns = new List<InputFieldButton>();
        /// <summary>
        /// Records which field opened the shared keyboard, so OnKeyboardReturn knows where the
        /// typed value goes; it is reset to NULL afterwards.
        /// </summary>
        private FilterTypes LastButtonPressed = FilterTypes.NULL;

        /// <summary>
        /// True while the detail panels replace the list; only ToggleVisibleMode flips it.
        /// </summary>
        private bool IsEntryBeingShown;

        // Properties
        private const string _FileName = "Plays";

        // Log Data.
        private LogReader_ProofOfPlay _Logger;
        /// <summary>
        /// Zero-based page numbers; the page field shows CurrentPage + 1 and the max label shows
        /// LastPage + 1.
        /// </summary>
        private int CurrentPage;
        private int LastPage;
        /// <summary>
        /// Rows per page. InitializeList replaces the 18 with the number of positions the list can
        /// show, so page arithmetic follows the list's current size.
        /// </summary>
        private int MAX_ENTRIES = 18;

        /// <summary>
        /// One keyboard is shared by all input fields; LastButtonPressed tells the return handler
        /// which field is active.
        /// </summary>
        private VirtualKeyboard keyboard;

        // Log List
        private PanelScaler _LogPanel;
        /// <summary>
        /// The date panel holds the month, day, year and rollover fields plus Apply Filter; the
        /// page panel holds the page field and the max label.
        /// </summary>
        private PanelScaler _FilterDatePanel;
        private PanelScaler _PageNumPanel;
        private PanelScaler _ExamSide1Panel;
        private PanelScaler _ExamSide2Panel;
        /// <summary>
        /// Each row button is a slot within the current page, not a scroll position in the whole
        /// file.
        /// </summary>
        private ScrollingDropDown _LogList;
        /// <summary>
        /// Row button size, copied from the list after setup; InitializeList uses it for every row
        /// it creates.
        /// </summary>
        private Vector2 _LogItemSize = Vector2.Zero;

        /// <summary>
        /// The upload button is not in OtherButtons, so ToggleVisibleMode does not flip its
        /// visibility.
        /// </summary>
        private IconButton _UploadLogsButton = null;
        /// <summary>
        /// Game time of the last successful upload trigger; Update compares it against
        /// _UploadCooldown.
        /// </summary>
        private TimeSpan _LastUploadTime = TimeSpan.Zero;
        private int _UploadCooldown = 10;   // in seconds

        // Used for filtering logs on a rollover and by specified date
        private int _RollOverIndex = 0;

        public ProofOfPlayLogMenu(IPluginServices serviceContainer, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
            : base(serviceContainer, parentScreen, contentManager, panel, "Proof of Play Log", 1920, 1080, true)
        {
            MenuBackgroundColor = CustomColors.Background_Light;
            _CustomExitLogic = true;

            _SystemConfigCopy = (SystemCfgHandler.GetNewWorkingCopy() as CommonShared.SystemConfig);
            // The reader points at the directory from the config copy; entries are only read when
            // LoadLogEntries runs.
            _Logger = new LogReader_ProofOfPlay(_SystemConfigCopy.FullProofOfPlayLogDirectory, Engine.DebugLogger);

            // Generate the keyboard that will be needed
            keyboard = new VirtualKeyboard(_Engine.MainAppScreen, _ContentManager, _Engine.MainAppScreen);

            // A List indexer can only replace existing elements, so each slot is pre-filled with
            // null before controls are assigned by enum index.
            for (int i = 0; i < (int)FilterTypes.TOTAL_TYPES; i++)
                FilterBtns.Add(null);

            for (int i = 0; i < (int)LabelTypes.TOTAL_TYPES; i++)
                Lbls.Add(null);

            /**
             *  Step 1: Create the log panel
             */
            _LogPanel = new PanelScaler(this, _ContentManager, Panel, "Pop Log - Log Panel", 1400, 830);
            _LogPanel.Depth = 0.0f;

            _FilterDatePanel = new PanelScaler(this, _ContentManager, Panel, "Pop Log - Date Panel", 430, 260);

            _PageNumPanel = new PanelScaler(this, _ContentManager, Panel, "Pop Log - Page Number Panel", 200, 40);

            #region PoP
            // These panels hold the detail labels, which stay hidden until an entry is opened.
            _ExamSide1Panel = new PanelScaler(this, _ContentManager, Panel, "Pop Log - Exam Side 1 Panel", 800, 800);
            _ExamSide2Panel = new PanelScaler(this, _ContentManager, Panel, "Pop Log - Exame Side 2 Panel", 800, 800);
            #endregion

            #region Log Table
            // The same three numbers are repeated in CalculateRotatedPositions and must stay in
            // step with it.
            int msgCount = 29;
            int headerSize = 212;
            int spacer = 1;
            // Integer arithmetic: with a panel height of 830 this gives (830 - 212) / 30 - 1 = 20
            // - 1 = 19.
            int ItemHeight = (_LogPanel.Height - headerSize) / (msgCount + spacer) - spacer;
            GameInterface.MainMenuHeader.GetHeaderSize(_InPortraitMode);

            _UploadLogsButton = new IconButton("UPLOAD", this, _ContentManager, Panel, Vector2.Zero, StyleSettings.UtilityButton_Size.X, StyleSettings.UtilityButton_Size.Y,
                ButtonBase.OSButtonState.LEFT_FIXED, ButtonBase.ButtonType.VISUAL_BUTTON, GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture);
            _UploadLogsButton.SetUpButton("icon-up-globe.xnb", "UPLOAD LOGS", CustomColors.Label_Color, CustomColors.Label_Color, StyleSettings.UtilityButton_TextHeightScale, StyleSettings.UtilityButton_IconGap - 2,
                StyleSettings.UtilityButton_Padding - new Vector4(2), IconButton.ContentAlignment.TEXT_THEN_ICON, Color.White, Color.White, true, true);
            _UploadLogsButton.OnButtonReleased = OnUploadClicked;

            // Create the log display
            _LogList = new ScrollingDropDown(this, contentManager, _LogPanel, new Vector2(0, 0),
                _LogPanel.Width, ItemHeight * (msgCount + spacer) - spacer + headerSize, "Log List Drop Down", Depth);
            // The list created above is ItemHeight * 30 - 1 + 212 tall, which is 19 * 30 - 1 + 212
            // = 781 for the 830 example.
            _LogList.SetUpScrollingList(msgCount, CustomColors.Background_Light_Accent, CustomColors.Background_Light_Accent,
                CustomColors.DarkenColor(CustomColors.Background_Light_Accent, 1f),
                2, 1, true, true, false, false);
            // Copied now because InitializeList sizes its row buttons from it, including the
            // rebuilds after each rotation.
            _LogItemSize = new Vector2(_LogList.ItemSize.X, _LogList.ItemSize.Y);
            // The list's paging buttons are routed to this menu, so they move by log page, and
            // across files at either end, instead of scrolling.
            _LogList.OverridePageUpPageDownButtons(OnPageUp, OnPageDown);
            _LogList.OverrideTopDownButtons(OnTop, OnBottom);
            _LogList.SetCanScrollWithoutContent(true);
            #endregion

            /**
             *  Step 2: Create the Paging Buttons and panel to contain them
             */
            int MarginOfError = StyleSettings.Label_InputGap;

            #region PoP
            // Page box and label, also the rightmost panel of three
            Vector2 NewPos = new Vector2(_PageNumPanel.Width / 4, 0);
            // Page
            FilterBtns[(int)FilterTypes.Page] = new InputFieldButton(this, _ContentManager, _PageNumPanel, FilterTypes.Page.ToString(), NewPos, _PageNumPanel.Width / 2,
                StyleSettings.InputField_Height, _FontName, string.Empty, 1, StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.HORIZONTAL);
            FilterBtns[(int)FilterTypes.Page].FontSize = StyleSettings.Font_SubHeaderSize;
            FilterBtns[(int)FilterTypes.Page].OnButtonReleased = OnPage;
            // The max label sits just right of the page field and shows "/#" until the first
            // ShowPage writes the page count.
            Lbls[(int)LabelTypes.Max] = CreateNewLabel(_PageNumPanel, new Vector2(FilterBtns[(int)FilterTypes.Page].Position.X + FilterBtns[(int)FilterTypes.Page].Width + 3, FilterBtns[(int)FilterTypes.Page].Position.Y),
                _PageNumPanel.Width / 2, 40, string.Format("/{0}", "#"), CenterMode.HORIZONTAL, CustomColors.Label_Color, true, false, true);
            // Shrinks the page panel's height so it ends at the bottom of the page field.
            _PageNumPanel.ResetOriginalSize(_PageNumPanel.Width, (int)(FilterBtns[(int)FilterTypes.Page].Position.Y + FilterBtns[(int)FilterTypes.Page].Height));
            #endregion

            #region PoP
            #region Date
            // Month
            NewPos = Vector2.Zero;
            int DateHeight = 50;
            RoundedRectangle.CreateBorderedRectangle(Engine.GraphicsDevice, _FilterDatePanel.Width, DateHeight, 3, 1, CustomColors.DarkenColor(Color.White, 1f), Color.White);
            // Each date label is a quarter of the panel plus 15 wide, while its field starts at
            // the quarter mark, so the two overlap by 15.
            int LabelWidth = 15;
            float labelfontscale = 0.8f;
            // The date labels use 0.8 of the normal label font size.
            Lbls[(int)LabelTypes.Month] = CreateNewLabel(_FilterDatePanel, NewPos, _FilterDatePanel.Width / 4 + LabelWidth, StyleSettings.InputField_Height, "Month:   ", CenterMode.ALLPADINGVERTICAL, CustomColors.Label_Color, true, false, true);
            Lbls[(int)LabelTypes.Month].FontSize *= labelfontscale;
            NewPos = new Vector2(_FilterDatePanel.Width / 4, NewPos.Y);
            // The month, day and year fields start at today's date; LoadLogEntries overwrites them
            // with the date of each file it loads.
            FilterBtns[(int)FilterTypes.Month] = new InputFieldButton(this, _ContentManager, _FilterDatePanel, FilterTypes.Month.ToString(), NewPos, _FilterDatePanel.Width / 2,
                StyleSettings.InputField_Height, _FontName, DateTime.Now.Month.ToString(), 1, StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.HORIZONTAL);
            FilterBtns[(int)FilterTypes.Month].FontSize = StyleSettings.Font_SubHeaderSize;
            FilterBtns[(int)FilterTypes.Month].OnButtonReleased = OnMonth;

            // Day
            NewPos = new Vector2(0, NewPos.Y + FilterBtns[(int)FilterTypes.Month].Height + MarginOfError);
            Lbls[(int)LabelTypes.Day] = CreateNewLabel(_FilterDatePanel, NewPos, _FilterDatePanel.Width / 4 + LabelWidth, StyleSettings.InputField_Height, "Day:   ", CenterMode.ALLPADINGVERTICAL, CustomColors.Label_Color, true, false, true);
            Lbls[(int)LabelTypes.Day].FontSize *= labelfontscale;
            NewPos = new Vector2(_FilterDatePanel.Width / 4, NewPos.Y);
            FilterBtns[(int)FilterTypes.Day] = new InputFieldButton(this, _ContentManager, _FilterDatePanel, FilterTypes.Day.ToString(), NewPos, _FilterDatePanel.Width / 2,
                StyleSettings.InputField_Height, _FontName, DateTime.Now.Day.ToString(), 1, StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.HORIZONTAL);
            FilterBtns[(int)FilterTypes.Day].FontSize = StyleSettings.Font_SubHeaderSize;
            FilterBtns[(int)FilterTypes.Day].OnButtonReleased = OnDay;

            // Year
            NewPos = new Vector2(0, NewPos.Y + FilterBtns[(int)FilterTypes.Day].Height + MarginOfError);
            Lbls[(int)LabelTypes.Year] = CreateNewLabel(_FilterDatePanel, NewPos, _FilterDatePanel.Width / 4 + LabelWidth, StyleSettings.InputField_Height, "Year:   ", CenterMode.ALLPADINGVERTICAL, CustomColors.Label_Color, true, false, true);
            Lbls[(int)LabelTypes.Year].FontSize *= labelfontscale;
            NewPos = new Vector2(_FilterDatePanel.Width / 4, NewPos.Y);
            FilterBtns[(int)FilterTypes.Year] = new InputFieldButton(this, _ContentManager, _FilterDatePanel, FilterTypes.Year.ToString(), NewPos, _FilterDatePanel.Width / 2,
                StyleSettings.InputField_Height, _FontName, DateTime.Now.Year.ToString(), 1, StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.HORIZONTAL);
            FilterBtns[(int)FilterTypes.Year].FontSize = StyleSettings.Font_SubHeaderSize;
            FilterBtns[(int)FilterTypes.Year].OnButtonReleased = OnYear;

            // Rollover
            NewPos = new Vector2(0, NewPos.Y + FilterBtns[(int)FilterTypes.Year].Height + MarginOfError);
            Lbls[(int)LabelTypes.Rollover] = CreateNewLabel(_FilterDatePanel, NewPos, _FilterDatePanel.Width / 4 + LabelWidth, StyleSettings.InputField_Height, "Rollover:   ", CenterMode.ALLPADINGVERTICAL, CustomColors.Label_Color, true, false, true);
            Lbls[(int)LabelTypes.Rollover].FontSize *= labelfontscale;
            NewPos = new Vector2(_FilterDatePanel.Width / 4, NewPos.Y);
            FilterBtns[(int)FilterTypes.Rollover] = new InputFieldButton(this, _ContentManager, _FilterDatePanel, FilterTypes.Rollover.ToString(), NewPos, _FilterDatePanel.Width / 2,
                StyleSettings.InputField_Height, _FontName, _RollOverIndex.ToString(), 1, StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.HORIZONTAL);
            FilterBtns[(int)FilterTypes.Rollover].FontSize = StyleSettings.Font_SubHeaderSize;
            FilterBtns[(int)FilterTypes.Rollover].OnButtonReleased = OnRollOver;

            // Apply Filter goes under the rollover field and is aligned with the fields' left
            // edge.
            NewPos = new Vector2(FilterBtns[(int)FilterTypes.Rollover].Position.X, NewPos.Y + FilterBtns[(int)FilterTypes.Rollover].Height + MarginOfError);
            // The texture is half the panel wide and DateHeight tall, matching the button's own
            // size.
            Texture2D btn_tex = RoundedRectangle.CreateBorderedRectangle(Engine.GraphicsDevice, _FilterDatePanel.Width / 2, DateHeight, 3, 1, 
                CustomColors.DarkenColor(CustomColors.Success, 1f), CustomColors.Success);
            IconButton btn = new IconButton("Apply Filter", this, _ContentManager, _FilterDatePanel, NewPos,
                _FilterDatePanel.Width / 2, DateHeight, ButtonBase.OSButtonState.LEFT_FIXED, ButtonBase.ButtonType.VISUAL_BUTTON, 
                btn_tex, btn_tex, btn_tex, btn_tex);
            btn.SetUpButton("icon-check.xnb", "Apply Filter", Color.White, Color.White, 
                0.5f, 10, 
                new Vector4(10), IconButton.ContentAlignment.ICON_THEN_TEXT, Color.White, CustomColors.DarkenColor(Color.White, 1f), false, true);
            // OnFilter reads all four fields and loads the matching file.
            btn.OnButtonReleased = OnFilter;
            OtherButtons.Add(btn);

            // Trims the panel height so it ends at the button's bottom.
            _FilterDatePanel.ResetOriginalSize(_FilterDatePanel.Width, (int)(btn.Position.Y + btn.Height));
            #endregion

            #region PoP Side 1 / 2
            // PoP -- Resist the urge to create a method for generating these as it may require messy code
            // Side 1
            Lbls[(int)LabelTypes.ContentName] = CreateNewLabel(_ExamSide1Panel, new Vector2(0, 0), 626, 32, "Content Name: ", CenterMode.LEFT, Color.Black, false, true, false);
            // The detail labels are created hidden while the filter labels are visible.
            // ToggleVisibleMode flips them all, so these opposite starting states are what makes
            // it swap views.
            Lbls[(int)LabelTypes.StartWhen] = CreateNewLabel(_ExamSide1Panel, new Vector2(0, 40), 626, 32, "Started: ", CenterMode.LEFT, Color.Black, false, true, false);
            Lbls[(int)LabelTypes.EndWhen] = CreateNewLabel(_ExamSide1Panel, new Vector2(0, 80), 626, 32, "Ended: ", CenterMode.LEFT, Color.Black, false, true, false);
            Lbls[(int)LabelTypes.Action] = CreateNewLabel(_ExamSide1Panel, new Vector2(0, 120), 626, 32, "Action: ", CenterMode.LEFT, Color.Black, false, true, false);
            Lbls[(int)LabelTypes.SignStatus] = CreateNewLabel(_ExamSide1Panel, new Vector2(0, 160), 626, 32, "Sign Status: ", CenterMode.LEFT, Color.Black, false, true, false);

            // Side 2
            Lbls[(int)LabelTypes.TransactionID] = CreateNewLabel(_ExamSide2Panel, new Vector2(0, 0), 1126, 32, "Transaction ID: ", CenterMode.LEFT, Color.Black, false, true, false);
            Lbls[(int)LabelTypes.TransactionGUID] = CreateNewLabel(_ExamSide2Panel, new Vector2(0, 40), 1126, 32, "Transaction GUID: ", CenterMode.LEFT, Color.Black, false, true, false);
            Lbls[(int)LabelTypes.ContentID] = CreateNewLabel(_ExamSide2Panel, new Vector2(0, 80), 1126, 32, "Content ID: ", CenterMode.LEFT, Color.Black, false, true, false);
            Lbls[(int)LabelTypes.TemplateID] = CreateNewLabel(_ExamSide2Panel, new Vector2(0, 120), 1126, 32, "Template ID: ", CenterMode.LEFT, Color.Black, false, true, false);
            Lbls[(int)LabelTypes.RegionID] = CreateNewLabel(_ExamSide2Panel, new Vector2(0, 160), 1126, 32, "Region ID: ", CenterMode.LEFT, Color.Black, false, true, false);
            // Indices 1 to 10 are exactly TransactionID through SignStatus, the ten detail labels;
            // reordering LabelTypes would change which labels get the smaller font.
            for (int i = 1; i <= 10; i++)
                Lbls[i].FontSize = 25f;
            #endregion
            #endregion

            // Creates the row buttons for the list's current size, which also sets MAX_ENTRIES.
            InitializeList();

            // Every slot must be non-null here, or the loop throws.
            foreach (InputFieldButton b in FilterBtns)
                b.AddComponent(this);
            foreach (IconButton b in OtherButtons)
                b.AddComponent(this);

            Visible = true;
            // Set before the layout call below, because CalculateRotatedPositions only lays out
            // when the menu is initialized and force is true.
            Initialized = true;

            _LogList.AddComponent();

            // Call after all items above are created, to make sure all items are updated with current size coordinates
            CalculateRotatedPositions(_InPortraitMode, true);

            BlocksDraw = true;
            BlocksInput = true;
            BlocksUpdate = true;
            _LogList.Visible = true;
        }

        /// <summary>
        /// Stores the mode; the full layout runs only when force is set and the menu is
        /// initialized. The base implementation is called in every case.
        /// </summary>
        public override void CalculateRotatedPositions(bool _PortraitMode, bool force)
        {
            _InPortraitMode = _PortraitMode;
            if (force && _Initialized)
            {
                int _W, _H = 0;

                // Screen width and height come from the menu's portrait or landscape size.
                if (_InPortraitMode)
                {
                    _W = Size_Portrait.X;
                    _H = Size_Portrait.Y;
                }
                else
                {
                    _W = Size_LandScape.X;
                    _H = Size_LandScape.Y;
                }

                #region Log Table Renderer

                // These must match the constructor's numbers so the list height is computed the
                // same way.
                int msgCount = 29;
                int headerSize = 212;
                int spacer = 1;

                GameInterface.MainMenuHeader.GetHeaderSize(_InPortraitMode);
                // Pins the upload button to the bottom-left corner, 5 pixels in from the left and
                // bottom edges.
                _UploadLogsButton.Position = new Vector2(5, _H - 5 - _UploadLogsButton.Height);
                #endregion

                if (!InPortraitMode)
                {
                    _LogPanel.ResetOriginalSize(1400, 830);
                    // As with ItemHeight in the constructor, this is a row height despite its
                    // name: an 830-high panel gives (830 - 212) / 30 - 1 = 19, and the list
                    // becomes 19 * 30 - 1 + 212 = 781 high.
                    int rowCount = (_LogPanel.Height - headerSize) / (msgCount + spacer) - spacer;
                    _LogList.Height = rowCount * (msgCount + spacer) - spacer + headerSize;
                    _LogList.Width = _LogPanel.Width;
                    // Resets the drop-down to the new width minus both borders, keeping the
                    // current row height and colors.
                    _LogList.SetUpDropDown(new Vector2(_LogList.Width - _LogList.BorderSize * 2, _LogList.ItemSize.Y), _LogList.AccentColor, _LogList.BorderSize, _LogList.Padding);
                    _LogList.SetUpScrollingList((int)_LogList.ItemSize.Y, _LogList.AccentColor, _LogList.ScrollBtn_UpColor, _LogList.ScrollBtn_DnColor, _LogList.BorderSize, _LogList.Padding, true, true, false, false);
                    #region PoP LandScape

                    // The log and filter panels form one row centred on screen at y 250, separated
                    // by the large spacing. The filter panel sits 350 plus spacing below the log
                    // panel's top, and the page panel sits under the filter panel.
                    _LogPanel.Position = new Vector2(_W / 2 - (_LogPanel.Width + _FilterDatePanel.Width + StyleSettings.General_Spacing_Large) / 2, 250);
                    _FilterDatePanel.Position = new Vector2(_LogPanel.Position.X + _LogPanel.Width + StyleSettings.General_Spacing_Large, _LogPanel.Position.Y + StyleSettings.General_Spacing_Large + 350);
                    _PageNumPanel.Position = new Vector2(_FilterDatePanel.Position.X, _FilterDatePanel.Position.Y + _FilterDatePanel.Height + StyleSettings.General_Spacing_Large);
                    // The detail panels sit side by side and meet at the screen centre, with half
                    // the large spacing on each side.
                    _ExamSide1Panel.Position = new Vector2(_W / 2 - StyleSettings.General_Spacing_Large / 2 - _ExamSide1Panel.Width, StyleSettings.Panel_TopPosition);
                    _ExamSide2Panel.Position = new Vector2(_W / 2 + StyleSettings.General_Spacing_Large / 2, StyleSettings.Panel_TopPosition);
                    #endregion
                }
                else
                {
                    // Portrait uses a taller, narrower log panel: (1200 - 212) / 30 - 1 = 31, so
                    // the list is 31 * 30 - 1 + 212 = 1141 high.
                    _LogPanel.ResetOriginalSize(950, 1200);
                    int rowCount = (_LogPanel.Height - headerSize) / (msgCount + spacer) - spacer;
                    _LogList.Height = rowCount * (msgCount + spacer) - spacer + headerSize;
                    _LogList.Width = _LogPanel.Width;
                    #region PoP Portrait

                    // The log panel is centred and pushed down by the filter panel's height. That
                    // leaves room above it for the filter panel, left-aligned, and the page panel,
                    // right-aligned.
                    _LogPanel.Position = new Vector2(_W / 2 - _LogPanel.Width / 2, StyleSettings.Panel_TopPosition + _FilterDatePanel.Height + StyleSettings.General_Spacing_Large);
                    _LogList.SetUpScrollingList((int)_LogList.ItemSize.Y, _LogList.AccentColor, _LogList.ScrollBtn_UpColor, _LogList.ScrollBtn_DnColor, _LogList.BorderSize, _LogList.Padding, true, true, false, false);
                    _PageNumPanel.Position = new Vector2(_LogPanel.Position.X + _LogPanel.Width - _PageNumPanel.Width, _LogPanel.Position.Y - StyleSettings.General_Spacing_Large - _PageNumPanel.Height);
                    _FilterDatePanel.Position = new Vector2(_LogPanel.Position.X, _LogPanel.Position.Y - StyleSettings.General_Spacing_Large - _FilterDatePanel.Height);
                    // The detail panels are stacked vertically and centred.
                    _ExamSide1Panel.Position = new Vector2(_W / 2 - _ExamSide1Panel.Width / 2, StyleSettings.Panel_TopPosition);
                    _ExamSide2Panel.Position = new Vector2(_ExamSide1Panel.Position.X, _ExamSide1Panel.Position.Y + _ExamSide1Panel.Height + StyleSettings.General_Spacing_Large);
                    #endregion
                }

                // The rows are rebuilt because the list size changed; this can change MAX_ENTRIES
                // and with it which entries each page holds.
                InitializeList();
                // The list's TopMostItemIndex is passed as the page number. ShowPage leaves the
                // rows unchanged when that value is outside 0 to LastPage, but it still rewrites
                // the page and max labels.
                ShowPage(_LogList.TopMostItemIndex);
            }

            base.CalculateRotatedPositions(_InPortraitMode, force);
        }

        /// <summary>
        /// Rebuilds the row buttons from scratch, one per position the list can show; it returns
        /// early if the list does not exist yet.
        /// </summary>
        private void InitializeList()
        {
            if (_LogList == null)
                return;
            _LogList.ClearDropDownItems();
            // One update lets the list recompute its layout, so TotalItemPositions reflects its
            // current size when it is read.
            _LogList.Update(_Engine.CurrentGameTime);
            // The page size now equals the visible rows. LoadLogEntries computes LastPage from
            // MAX_ENTRIES, so LastPage reflects the new value only after the next load.
            MAX_ENTRIES = _LogList.TotalItemPositions;

            // Now create the buttons themselves
            for (int i = 0; i < MAX_ENTRIES; i++)
            {
                // Rows are created with empty text; ShowPage fills them.
                IconButton btn = new IconButton(i.ToString(), _LogList, _ContentManager, _LogList, Vector2.Zero, (int)_LogItemSize.X, (int)_LogItemSize.Y, ButtonBase.ButtonType.VISUAL_BUTTON, ButtonBase.OSButtonState.LEFT_FIXED);
                btn.SetUpButton(null, string.Empty, Color.Black, Color.Black, 
                    0.9f, 5, new Vector4(2), IconButton.ContentAlignment.ICON_THEN_TEXT, Color.White, 
                    CustomColors.DarkenColor(Color.White, 1f), true, true);
                // All rows share one handler, and OnLogEntryClicked finds the pressed row by its
                // ReleaseTrigger.
                btn.OnButtonReleased = OnLogEntryClicked;
                btn.TruncateExcessiveText = true;
                _LogList.AddItem(btn);
            }
        }

        public override void Add()
        {
            // Every way of showing the menu reloads today's log first, so the list is current when
            // it appears.
            ReloadCurrentLog();
            base.Add();
        }

        public override bool AddComponent()
        {
            ReloadCurrentLog();
            return base.AddComponent();
        }

        public override bool AddComponent(GameScreen parent)
        {
            ReloadCurrentLog();
            return base.AddComponent(parent);
        }

        private void ReloadCurrentLog()
        {
            // Uses the current date but keeps _RollOverIndex as it is; it is not reset to 0 here.
            LoadLogEntries(DateTime.Now);
        }
        
        public override void Remove()
        {
            // The detail view is closed first, so the menu shows the list when it comes back.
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
            // Back first leaves the detail view; only a back press from the list marks the menu
            // exited and removes it.
            if (IsEntryBeingShown)
            {
                HideEntry();
            }
            else
            {
                Exited = true;
                _SelectionMade = false;
                Remove();
            }
        }

        public override void Update(GameTime gameTime)
        {
            // While disabled after an upload, the button is enabled again once more than
            // _UploadCooldown seconds of game time have passed. For example, after an upload at
            // 100 s it comes back on the first update past 110 s.
            if (_UploadLogsButton.IsDisabled)
                if (_Engine.CurrentGameTime.TotalGameTime.TotalSeconds - _LastUploadTime.TotalSeconds > _UploadCooldown)
                    _UploadLogsButton.IsDisabled = false;            

            base.Update(gameTime);
        }

        /// <summary>
        /// Builds a row's one-line text from the entry at EntryNumber. It returns empty for an
        /// index outside Entries or for any message type other than the four handled.
        /// </summary>
        private string GetEntryMessage(int EntryNumber)
        {
            string message = string.Empty;

            // Rows past the end of the loaded entries are blanked.
            if (_Logger != null && _Logger.Entries != null && EntryNumber >= 0 && EntryNumber < _Logger.Entries.Count)
            {
                LogReader_ProofOfPlay.BaseLogMessage entry = _Logger.Entries[EntryNumber];
                LogReader_ProofOfPlay.PlayLogItem item = entry as LogReader_ProofOfPlay.PlayLogItem;
                // Each format left-aligns the timestamp in a 20-character column so the rows line
                // up.
                switch (entry.MessageType)
                {
                    case Common.Enums.LogMessageType.SYSTEM_START:
                        message = string.Format("{0,-20} - App Started", entry.When);
                        break;
                    case Common.Enums.LogMessageType.SYSTEM_END:
                        message = string.Format("{0,-20} - App Ended", entry.When);
                        break;
                    // START and END rows read their transaction and content fields from the
                    // PlayLogItem view of the entry.
                    case Common.Enums.LogMessageType.START:
                        message = string.Format("{0,-20} - Start - {1} - {2}", entry.When, item.TransactionId, item.ContentName);
                        break;
                    case Common.Enums.LogMessageType.END:
                        message = string.Format("{0,-20} - End   - {1}", entry.When, item.TransactionId);
                        break;
                }
            }

            return message;
        }

        /// <summary>
        /// Fills every row for a zero-based page: row r shows entry Page * MAX_ENTRIES + r, so with
        /// 18 rows page 2 shows entries 36 to 53. Rows past the last entry get empty text.
        /// </summary>
        private void ShowPage(int Page)
        {
            // An out-of-range page changes nothing in the rows, but the two labels below are still
            // refreshed.
            if (Page <= LastPage && Page >= 0)
            {
                CurrentPage = Page;
                int Index = Page * MAX_ENTRIES;
                foreach (ScreenComponent sc in _LogList.GetAllNonHeaderDropDownItems())
                {
                    (sc as IconButton).Button_Text = GetEntryMessage(Index);
                    Index++;
                }
            }

            // The page field always shows the current page; this also overwrites an invalid page
            // number the user typed.
            FilterBtns[(int)FilterTypes.Page].Text = (CurrentPage + 1).ToString();
            // Shows the page count, one more than the zero-based LastPage.
            Lbls[(int)LabelTypes.Max].Text = string.Format("/{0}", (LastPage + 1).ToString());
        }

        /// <summary>
        /// Opens the detail view for a START or END entry with a positive TransactionId. It pairs
        /// the entry with the START and END of the same transaction, fills the labels and then
        /// switches the view.
        /// </summary>
        private void ShowEntry(int Entry)
        {
            // Ignored while details are already shown, because toggling again would flip back to
            // the list.
            if (IsEntryBeingShown)
                return;

            // An index past the loaded entries, such as a blank row after the end, does nothing.
            if (_Logger.Entries == null || _Logger.Entries.Count <= Entry)
            {
                return;
            }

            if (_Logger.Entries[Entry].MessageType == Common.Enums.LogMessageType.END ||
                _Logger.Entries[Entry].MessageType == Common.Enums.LogMessageType.START)
            {
                LogReader_ProofOfPlay.PlayLogItem item = (_Logger.Entries[Entry] as LogReader_ProofOfPlay.PlayLogItem);

                // A zero or negative transaction id opens no details.
                if (item.TransactionId <= 0)
                {
                    return;
                }

                // Labels from file.
                string StartTime = "";
                string EndTime = "";
                LogReader_ProofOfPlay.PlayLogItem ItemToJudgeBy = null;
                LogReader_ProofOfPlay.PlayLogItem ItemToJudgeBy2 = null;

                // Find start item
                if (item.MessageType == Common.Enums.LogMessageType.START)
                {
                    ItemToJudgeBy = item;
                    StartTime = item.When.ToString();
                }
                else
                {
                    ItemToJudgeBy2 = item;
                    EndTime = item.When.ToString();
                }

                // Start Time item is null, we need to search for it, otherwise start is what we are looking at
                int i = 0;
                // For an END entry the search walks backward from Entry. A START with the same id
                // becomes the start; reaching a SYSTEM_START first ends the search, and that
                // entry's time is used as the start on an otherwise blank item.
                if (ItemToJudgeBy == null)
                {
                    i = Entry;
                    for (; i >= 0; --i)
                    {
                        if (_Logger.Entries[i] == null)
                            continue;

                        if (_Logger.Entries[i].MessageType == Common.Enums.LogMessageType.START)
                        {
                            LogReader_ProofOfPlay.PlayLogItem plI = _Logger.Entries[i] as LogReader_ProofOfPlay.PlayLogItem;
                            // START entries of other transactions are stepped over.
                            if (plI.TransactionId != item.TransactionId)
                                continue;

                            ItemToJudgeBy = plI;
                            StartTime = plI.When.ToString();
                            break;
                        }

                        if (_Logger.Entries[i].MessageType == Common.Enums.LogMessageType.SYSTEM_START)
                        {
                            ItemToJudgeBy = new LogReader_ProofOfPlay.PlayLogItem();
                            ItemToJudgeBy.When = _Logger.Entries[i].When;
                            StartTime = _Logger.Entries[i].When.ToString();
                            break;
                        }
                    }
                }

                // End Time item is null, we need to search for it, otherwise end is what we are looking at
                if (ItemToJudgeBy2 == null)
                {
                    // For a START entry the search walks forward from the next entry to the END
                    // with the same id, or stops at a SYSTEM_END and uses its time as the end.
                    for (i = Entry + 1; i < _Logger.Entries.Count; ++i)
                    {
                        if (_Logger.Entries[i] == null)
                            continue;

                        if (_Logger.Entries[i].MessageType == Common.Enums.LogMessageType.END)
                        {
                            LogReader_ProofOfPlay.PlayLogItem plI = _Logger.Entries[i] as LogReader_ProofOfPlay.PlayLogItem;
                            if (plI.TransactionId != item.TransactionId)
                                continue;

                            ItemToJudgeBy2 = plI;
                            EndTime = plI.When.ToString();
                            break;
                        }

                        if (_Logger.Entries[i].MessageType == Common.Enums.LogMessageType.SYSTEM_END)
                        {
                            ItemToJudgeBy2 = new LogReader_ProofOfPlay.PlayLogItem();
                            ItemToJudgeBy2.When = _Logger.Entries[i].When;
                            EndTime = _Logger.Entries[i].When.ToString();
                            break;
                        }
                    }
                }

                // We found no item. Lets just try to fill them out with something;
                if (ItemToJudgeBy == null)
                {
                    // If a search found nothing, blank items keep the label code below from
                    // dereferencing null, and their fields show default values.
                    ItemToJudgeBy = new LogReader_ProofOfPlay.PlayLogItem();                  
                }
                if (ItemToJudgeBy2 == null)
                {
                    ItemToJudgeBy2 = new LogReader_ProofOfPlay.PlayLogItem();
                }

                // Every field except the two times comes from the start side. When the start came
                // from a SYSTEM_START, these show a blank item's values.
                Lbls[(int)LabelTypes.Action].Text = string.Format("Action: {0}", ItemToJudgeBy.Action);
                Lbls[(int)LabelTypes.ContentID].Text = string.Format("Content ID: {0}", ItemToJudgeBy.ContentId);
                Lbls[(int)LabelTypes.ContentName].Text = string.Format("Content Name: {0}", ItemToJudgeBy.ContentName);
                Lbls[(int)LabelTypes.RegionID].Text = string.Format("Region ID: {0}", ItemToJudgeBy.RegionId);
                Lbls[(int)LabelTypes.EndWhen].Text = string.Format("End Time: {0}", EndTime);
                Lbls[(int)LabelTypes.SignStatus].Text = string.Format("Sign Status: {0}", ItemToJudgeBy.SignStatus);
                Lbls[(int)LabelTypes.StartWhen].Text = string.Format("Start Time: {0}", StartTime);
                Lbls[(int)LabelTypes.TemplateID].Text = string.Format("Template ID: {0}", ItemToJudgeBy.TemplateId);
                Lbls[(int)LabelTypes.TransactionGUID].Text = string.Format("Transaction GUID: {0}", ItemToJudgeBy.TransactionGuid);
                Lbls[(int)LabelTypes.TransactionID].Text = string.Format("Transaction ID: {0}", ItemToJudgeBy.TransactionId);
                // Hides the list and shows the filled labels.
                ToggleVisibleMode();
            }
        }

        private void HideEntry()
        {
            // Returns to the list only when details are showing; otherwise it does nothing.
            if (!IsEntryBeingShown)
                return;

            ToggleVisibleMode();
        }

        /// <summary>
        /// Flips the visibility of the rows, the Apply Filter button, every label, every input
        /// field and the list itself. This works only because the detail labels start hidden while
        /// the rest start visible; setting any of them visible elsewhere would leave both views
        /// partly shown.
        /// </summary>
        public void ToggleVisibleMode()
        {
            // Make all the items that can be hid hidden
            foreach (ScreenComponent sc in _LogList.GetAllNonHeaderDropDownItems())
                sc.Visible = !sc.Visible;

            IsEntryBeingShown = !IsEntryBeingShown;
            foreach (IconButton b in OtherButtons)
                b.Visible = !b.Visible;
            foreach (TextComponent t in Lbls)
                t.Visible = !t.Visible;
            foreach (InputFieldButton b in FilterBtns)
                b.Visible = !b.Visible;
            _LogList.Visible = !_LogList.Visible;
        }

        /// <summary>
        /// Returns the highest rollover index for the given date: the value DoesFileExist reports
        /// through MaxIndex, minus one, floored at zero. A report of 3 gives 2, and a report of 0,
        /// or no reader, gives 0.
        /// </summary>
        public int FindMaxOverFlowIndex(DateTime dateTime)
        {
            int MaxIndex = 0;
            if (_Logger != null)
            {
                _Logger.DoesFileExist(_FileName, dateTime, 0, out MaxIndex);
            }
            MaxIndex--;
            if(MaxIndex < 0)
                MaxIndex = 0;
            return MaxIndex;
        }

        #region Event Handling
        /// <summary>
        /// Asks the service provider for the system event notifier and raises "LogUploadEvent".
        /// Only when that succeeds is the time stored and the button disabled; if the service is
        /// missing, the press does nothing.
        /// </summary>
        private void OnUploadClicked(Keys X)
        {
            if(_UploadLogsButton.IsDisabled)
                return;

            if (_Engine.RENRORIXLocalServiceProvider != null)
            {
                IMCPSystemEventNotify _Notify = _Engine.RENRORIXLocalServiceProvider.GetService(typeof(IMCPSystemEventNotify)) as IMCPSystemEventNotify;

                if (_Notify != null)
                {
                    _Notify.TriggerEvent("LogUploadEvent");
                    _LastUploadTime = _Engine.CurrentGameTime.TotalGameTime;
                    _UploadLogsButton.IsDisabled = true;
                }
            }
           
        }

        private void OnPage(Keys T)
        {
            // Remembered so that OnKeyboardReturn treats the typed number as a page.
            LastButtonPressed = FilterTypes.Page;

            // The numeric keyboard opens pre-filled with the field's current text.
            keyboard.ShowKeyBoard(OnKeyboardReturn, FilterBtns[(int)FilterTypes.Page], FilterBtns[(int)FilterTypes.Page],
                "Page", "Enter the page number of the current date that you wish to jump to", FilterBtns[(int)FilterTypes.Page].Text,
                string.Empty, KeyboardTypes.NUMERICAL, 0f);

            BlocksInput = true;
        }

        private void OnTop(Keys T)
        {
            // Jumps to the first page of the loaded file without changing the file.
            ShowPage(0);
        }
        private void OnPageUp(Keys PageUp)
        {
            // On the first page, page up moves to the previous rollover or day instead.
            if (CurrentPage == 0)
            {
                GoForwardOrBack(false);
                return;
            }
            ShowPage(CurrentPage - 1);
        }
        private void OnPageDown(Keys PageDown)
        {
            // On the last page, page down moves to the next rollover or to the next day.
            if (CurrentPage == LastPage)
            {
                GoForwardOrBack(true);
                return;
            }
            ShowPage(CurrentPage + 1);
        }
        private void OnBottom(Keys B)
        {
            // Jumps to the last page of the loaded file.
            ShowPage(LastPage);
        }
        /// <summary>
        /// Finds the row whose ReleaseTrigger is set, clears the flag and opens the entry under it.
        /// Row i on page p is entry p * MAX_ENTRIES + i; for example, row 4 on page 1 with 18 rows
        /// is entry 22.
        /// </summary>
        private void OnLogEntryClicked(Keys X)
        {
            int i = 0;
            foreach (ButtonBase sc in _LogList.GetAllNonHeaderDropDownItems())
            {
                if (sc.ReleaseTrigger)
                {
                    sc.ReleaseTrigger = false;
                    ShowEntry(CurrentPage * MAX_ENTRIES + i);
                }
                i++;
            }
        }

        private void OnMonth(Keys A)
        {
            LastButtonPressed = FilterTypes.Month;

            // The ranges in the hint text are only shown to the user; OnKeyboardReturn does the
            // actual range checks.
            keyboard.ShowKeyBoard(OnKeyboardReturn, FilterBtns[(int)FilterTypes.Month], FilterBtns[(int)FilterTypes.Month],
                "Month", "Enter a value 1-12 indicating the month of the log file", FilterBtns[(int)FilterTypes.Month].Text,
                string.Empty, KeyboardTypes.NUMERICAL, 0f);

            BlocksInput = true;
        }
        private void OnDay(Keys A)
        {
            LastButtonPressed = FilterTypes.Day;

            keyboard.ShowKeyBoard(OnKeyboardReturn, FilterBtns[(int)FilterTypes.Day], FilterBtns[(int)FilterTypes.Day],
                "Day", "Enter a value 1-31* indicating the day of the log file", FilterBtns[(int)FilterTypes.Day].Text,
                string.Empty, KeyboardTypes.NUMERICAL, 0f);

            BlocksInput = true;
        }
        private void OnYear(Keys A)
        {
            LastButtonPressed = FilterTypes.Year;

            keyboard.ShowKeyBoard(OnKeyboardReturn, FilterBtns[(int)FilterTypes.Year], FilterBtns[(int)FilterTypes.Year],
                "Year", "Enter a value indicating the year of the log file", FilterBtns[(int)FilterTypes.Year].Text,
                string.Empty, KeyboardTypes.NUMERICAL, 0f);

            BlocksInput = true;
        }
        /// <summary>
        /// Loads the file for the typed date and rollover. If any of the four fields fails to
        /// parse, nothing loads and _RollOverIndex stays unchanged.
        /// </summary>
        private void OnFilter(Keys A)
        {
            int year, month, day, rollover;
            bool FailedIntParse = false;
            if (!int.TryParse(FilterBtns[(int)FilterTypes.Year].Text, out year))
                FailedIntParse = true;
            if (!int.TryParse(FilterBtns[(int)FilterTypes.Month].Text, out month))
                FailedIntParse = true;
            if (!int.TryParse(FilterBtns[(int)FilterTypes.Day].Text, out day))
                FailedIntParse = true;
            if (!int.TryParse(FilterBtns[(int)FilterTypes.Rollover].Text, out rollover))
                FailedIntParse = true;

            if (!FailedIntParse)
            {
                // Set before loading, because LoadLogEntries reads _RollOverIndex to pick the
                // file.
                _RollOverIndex = rollover;
                // A day past the end of the month, such as day 31 of a 30-day month, is moved to
                // the month's last day, because the keyboard check only limits the day to 1-31.
                LoadLogEntries(new DateTime(year, month, Math.Min(day, DateTime.DaysInMonth(year, month))));
            }
        }
        private void OnRollOver(Keys A)
        {
            LastButtonPressed = FilterTypes.Rollover;

            keyboard.ShowKeyBoard(OnKeyboardReturn, FilterBtns[(int)FilterTypes.Rollover], FilterBtns[(int)FilterTypes.Rollover],
                "RollOver", "A file may rollover if it's max size is met. Enter the index (1-#)", FilterBtns[(int)FilterTypes.Rollover].Text,
                string.Empty, KeyboardTypes.NUMERICAL, 0f);

            BlocksInput = true;
        }

        /// <summary>
        /// Applies the typed number to the field that opened the keyboard. Unparsable input becomes
        /// -1, which every range check below rejects, so a date field falls back to today's value
        /// and a rollover to 0.
        /// </summary>
        private void OnKeyboardReturn()
        {
            int Input = -1;
            keyboard.HideKeyBoard();

            if (!int.TryParse(keyboard.InputString, out Input))
                Input = -1;

            if (LastButtonPressed == FilterTypes.Day)
            {
                if (Input < 1 || Input > 31)
                    Input = DateTime.Now.Day;
                // The day is only stored in the field; nothing loads until Apply Filter, which
                // also corrects days past the month's end.
                FilterBtns[(int)FilterTypes.Day].Text = Input.ToString();
            }
            else if (LastButtonPressed == FilterTypes.Month)
            {
                if (Input < 1 || Input > 12)
                    Input = DateTime.Now.Month;
                FilterBtns[(int)FilterTypes.Month].Text = Input.ToString();
            }
            else if (LastButtonPressed == FilterTypes.Year)
            {
                // Years outside 2000-9999 fall back to the current year, as DateTime accepts
                // years only up to 9999.
                if (Input < 2000 || Input > 9999)
                    Input = DateTime.Now.Year;
                FilterBtns[(int)FilterTypes.Year].Text = Input.ToString();
            }
            else if (LastButtonPressed == FilterTypes.Page)
            {
                int NewPage = 0;
                // Typed pages are 1-based, so ShowPage gets NewPage - 1 and ignores anything
                // outside the loaded range. Typing 0, or a page past the last, only restores the
                // field text.
                if (int.TryParse(keyboard.InputString, out NewPage))
                    ShowPage(NewPage - 1);
            }
            else if(LastButtonPressed == FilterTypes.Rollover)
            {
                if (Input < 0)
                    Input = 0;
                // Stored at once, though no file loads until Apply Filter or paging.
                _RollOverIndex = Input;
                FilterBtns[(int)FilterTypes.Rollover].Text = Input.ToString();
            }

            // Cleared so that a later keyboard return is not applied to a stale field.
            LastButtonPressed = FilterTypes.NULL;
        }
        #endregion

        #region Formatting

        /// <summary>
        /// The bold argument is not passed on, so labels from this overload are always non-bold,
        /// and their size is always set to 32.
        /// </summary>
        protected override TextComponent CreateNewLabel(Vector2 position, int width, int height, string text, CenterMode alignment, Color fontcolor, bool visible = true, bool wordWrap = false, bool bold = false)
        {
            TextComponent label = base.CreateNewLabel(position, width, height, text, alignment, fontcolor, visible, wordWrap, false);
            label.FontSize = 32f;
            return label;
        }
        #endregion

        /// <summary>
        /// Loads the log file associated with the passed in date. 
        /// </summary>
        /// <param name="date">date of the log you wish to load</param>
        private bool LoadLogEntries(DateTime date)
        {
            // Without a reader nothing changes and it returns false; otherwise it returns true
            // whether or not the file had entries.
            if (_Logger == null)
                return false;

            // The file is chosen by base name, date and the current _RollOverIndex, so callers set
            // the index first.
            _Logger.LoadFile(_FileName, date, _RollOverIndex);

            // The fields are synced to the loaded date, so GoForwardOrBack can later read the date
            // back from them.
            FilterBtns[(int)FilterTypes.Day].Text = date.Day.ToString();
            FilterBtns[(int)FilterTypes.Month].Text = date.Month.ToString();
            FilterBtns[(int)FilterTypes.Year].Text = date.Year.ToString();
            FilterBtns[(int)FilterTypes.Rollover].Text = _RollOverIndex.ToString();

            if (_Logger.Entries != null && _Logger.Entries.Count > 0)
            {
                // Integer division gives the zero-based index of the page holding the last entry.
                // With MAX_ENTRIES 18, 36 entries give LastPage 1.
                LastPage = ((_Logger.Entries.Count - 1) / (MAX_ENTRIES));
            }
            else LastPage = 0;
            // Opens on the last page, which holds the newest entries, unless _ShowFirstPage asks
            // for page 0. With no entries LastPage is 0 and every row is blank.
            CurrentPage = LastPage;
            if (_ShowFirstPage)
                CurrentPage = 0;
            ShowPage(CurrentPage);
            return true;
        }

        /// <summary>
        /// Used for Page Up or Page Down buttons. 
        /// If trying to page up beyond file rollovers, attempt to load in existing file.
        /// This function also keeps increasing the date (Day,Month,Year) until the file
        /// defined by filename + date stamp is found. If after searching until that date
        /// passes the date of the app running, the page down or up action will simply
        /// be aborted.
        /// </summary>
        private void GoForwardOrBack(bool forward)
        {
            // The date is read back from the fields, which LoadLogEntries keeps in step with the
            // loaded file.
            int year;
            int.TryParse(FilterBtns[(int)FilterTypes.Year].Text, out year);
            int month;
            int.TryParse(FilterBtns[(int)FilterTypes.Month].Text, out month);
            int day;
            int.TryParse(FilterBtns[(int)FilterTypes.Day].Text, out day);
            int rollover;
            int.TryParse(FilterBtns[(int)FilterTypes.Rollover].Text, out rollover);

            // A day field holding a value too large for the month, such as 31 for month 2, is
            // moved to the month's last day. Day entry only checks the 1-31 range.
            day = Math.Min(day, DateTime.DaysInMonth(year, month));
            DateTime original = new DateTime(year, month, day);
            // The highest rollover index for the current date bounds forward steps within that
            // date.
            int LastIndexMatched = FindMaxOverFlowIndex(new DateTime(year, month, day));

            // A current date after today is left alone and nothing reloads.
            if (original.CompareTo(DateTime.Today) > 0)
                return;

            if (forward)
            {
                // Forward within a date steps to the next rollover index: with LastIndexMatched 2,
                // index 1 becomes 2 and the same date loads again.
                if(_RollOverIndex <= LastIndexMatched)
                    _RollOverIndex++;
                // Past the last index, the day advances with month and year carry; for example, 31
                // December 2023 becomes 1 January 2024, and the new day starts at rollover 0.
                if (_RollOverIndex > LastIndexMatched)
                {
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
                    DateTime DateTest = new DateTime(year, month, day);
                    // If the next day is after today there is nothing newer, so the index goes
                    // back to the last rollover and the original date reloads on its last page.
                    if (DateTest.CompareTo(DateTime.Today) > 0)
                    {
                        _RollOverIndex = LastIndexMatched;
                        _ShowFirstPage = false;
                        LoadLogEntries(original);
                        return;
                    }
                    int max = FindMaxOverFlowIndex(DateTest);
                    _RollOverIndex = 0;
                }
                // Forward moves show the new file from its first page.
                _ShowFirstPage = true;
                DateTime NewDate = new DateTime(year, month, day);
                LoadLogEntries(NewDate);
            }
            else
            {
                bool DecreaseData = false;
                // Backward steps to the previous rollover index; at index 0 the day goes back
                // instead.
                if (_RollOverIndex <= 0)
                {
                    DecreaseData = true;
                }
                else if (_RollOverIndex >= 1)
                    _RollOverIndex--;
                if (DecreaseData)
                {
                    day--;
                    // The day before the 1st is the previous month's last day, with year carry: 1
                    // March 2024 becomes 29 February 2024, and 1 January 2024 becomes 31 December
                    // 2023.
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
                    // The previous day starts at its highest rollover index, so paging back
                    // continues from that day's last file.
                    _RollOverIndex = FindMaxOverFlowIndex(new DateTime(year, month, day));
                }
                // Backward moves open the file on its last page, so paging back continues from the
                // end of the earlier file.
                _ShowFirstPage = false;
                DateTime NewDate = new DateTime(year, month, day);
                LoadLogEntries(NewDate);
            }
        }
    }
}
