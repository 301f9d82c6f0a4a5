/*
 * Provides a settings menu for cached-resource download limits, file-failure timing, the file
 * storage preference and the ordered list of config folder paths. All edits go into a working copy
 * of the system config and a copy of the paths object; nothing reaches the shared config until
 * OnSavePressed. Save copies the relevant fields back, writes the storage preference to shared
 * preferences, and stores the paths file on disk and in the data store. It then offers a restart
 * when a changed value needs one. The screen has two views, toggled by component visibility lists.
 * A single virtual keyboard serves every text field, with LastPressedButton recording which field
 * the callback should update.
 */
using Android.Content;
using Android.Content.PM;
using Common.Engine;
using Common.MenuCreation;
using RENRORIX;
using RENRORIX.Component;
using RENRORIX.ContentItem;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.IO;

namespace SystemConfig
{
    /// <summary>
    /// Every component is built once in the constructor. Each time the menu is added again, the
    /// Add/AddComponent overrides call ReloadSystemConfigAndButtons, which discards unsaved edits
    /// and refreshes the fields from the current config.
    /// </summary>
    public class CachedResourcesMenu : MenuBase
    {
        #region -- Private --

        /// <summary>
        /// Working copy that every field edit writes into. It is replaced by a fresh copy on reload
        /// and right after a save, so unsaved edits only live here until OnSavePressed transfers
        /// them to SystemCfgHandler.SystemConfigMain.
        /// </summary>
        private CommonShared.SystemConfig _SystemConfigCopy;
        /// <summary>
        /// Warning for destructive actions done to this menu, such as restarting warning.
        /// </summary>
        private PopupWindow _WarningDialog;

        /// <summary>
        /// Main user input box for this menu.
        /// </summary>
        private VirtualKeyboard keyboard;

        // Menu Components
        private IconButton _SaveButton;
        /// <summary>
        /// The cached, file-failure, hierarchy and device panels make up the main view and are
        /// arranged in CalculateRotatedPositions. The edit panel is centered on its own and shown
        /// only in the edit view.
        /// </summary>
        private PanelScaler _CachedPanel, _HierarchyPanel, _DevicePathPanel, _EditPanel, _FileFailurePanel;
        private IconButton _ClearCacheButton;
        /// <summary>
        /// _CheckList shows the preferred config path first, then the alternate paths. Its display
        /// order is the list that MovePathsListItem reorders. _PossibleDeviceList shows storage
        /// roots that can be used to start a new entry.
        /// </summary>
        private ScrollingDropDown _CheckList, _PossibleDeviceList;
        /// <summary>
        /// Only one of these labels is visible at a time, chosen by orientation. SetErrorText
        /// writes the same text to both so the message survives a rotation.
        /// </summary>
        private TextComponent _ErrorMessagePortrait, _ErrorMessageLandscape;

        /// <summary>
        /// Private copy made with GetCopy from the data store item. Reordering, deleting and
        /// editing change only this object until OnSavePressed writes it to disk and puts it back
        /// as the store payload.
        /// </summary>
        private ContractsAndroid.IPaths _LocalPathsFile;
        /// <summary>
        /// When the paths file changes, should restart (unless during 'Edit Entry' menu)
        /// </summary>
        private bool _PathsFileChanged = false;

        /// <summary>
        /// Selects which component list SetVisibleView makes visible.
        /// </summary>
        private enum Views
        {
            /// <summary>
            /// Hierarchy list, possible device list, cached/hierarchy/device panels and save button.
            /// </summary>
            MAIN = 0,
            /// <summary>
            /// Editing the paths file with ability to: Create entries and Save/Cancel button
            /// </summary>
            EDIT
        }
        /// <summary>
        /// Updated only by SetVisibleView.
        /// </summary>
        private Views _ActiveView = Views.MAIN;
        /// <summary>
        /// Each value is an index into TextBoxButtons, and TOTAL_TEXTBUTTONS sets how many slots
        /// that list gets. NULL means no keyboard entry is pending.
        /// </summary>
        private enum TextButtons
        {
            NULL = -1,

            /// <summary>
            /// Cached textbox
            /// </summary>
            MaxConcurrentDownloads = 0,
            /// <summary>
            /// Cached textbox
            /// </summary>
            UpdateExpiration = 1,
            /// <summary>
            /// Cached textbox
            /// </summary>
            CleanupInterval = 2,
            /// <summary>
            /// Cached textbox
            /// </summary>
            Linger = 3,

            /// <summary>
            /// This slot holds a ToggleOptionsFieldButton that cycles through the storage
            /// preference names instead of opening the keyboard.
            /// </summary>
            FilePreference = 4,

            /// <summary>
            /// This field belongs to the edit view and holds the path being created or changed.
            /// </summary>
            EditPath = 5,

            /// <summary>
            /// These four failure settings are numeric in the config and are written as numbers by
            /// KeyBoardCallBack, unlike the string-valued cached fields above.
            /// </summary>
            MaxProbationCount = 6,
            ProbationTime = 7,
            JailTime = 8,
            HttpFailureTimeout = 9,

            TOTAL_TEXTBUTTONS,
        }
        /// <summary>
        /// Pre-filled with nulls in the constructor up to TOTAL_TEXTBUTTONS so that each field can
        /// be stored by its enum index regardless of build order.
        /// </summary>
        private List<InputFieldButton> TextBoxButtons = new List<InputFieldButton>();
        private List<TextComponent> Lbls = new List<TextComponent>();
        /// <summary>
        /// Set by a field's click handler just before the keyboard opens, and read then reset to
        /// NULL by KeyBoardCallBack. Because one keyboard is shared, this value is what routes the
        /// typed text to the correct field.
        /// </summary>
        private TextButtons LastPressedButton = TextButtons.NULL;

        /// <summary>
        /// Item sizes are read from each scrolling list after SetUpScrollingList and reused for
        /// every item created in CreatePathInList and CreatePossibleDeviceInList.
        /// </summary>
        private Vector2 _CheckListItemSize = Vector2.Zero;
        private Vector2 _PossibleDeviceItemSize = Vector2.Zero;

        /// <summary>
        /// The hierarchy legend labels use these colors, and PopulateButtonsAndData applies
        /// lightened versions of them to the matching list items.
        /// </summary>
        readonly Color _PathsColors_Current = CustomColors.Success;
        readonly Color _PathsColor_NotFound = CustomColors.Error;

        /// <summary>
        /// Snapshot of the stored preference taken in ReloadSystemConfigAndButtons.
        /// OnBackButtonClicked and OnSavePressed compare the toggle's current text against it to
        /// detect a change.
        /// </summary>
        private CommonShared.SystemConfig.StoragePreferences _OriginalFilePreference;

        /// <summary>
        /// Raised by a changed max-concurrent-downloads entry, by TransferRelevantSystemConfigInfo,
        /// by a changed storage preference or by a saved paths file. OnSavePressed consumes it to
        /// open the restart dialog and then clears it.
        /// </summary>
        private bool _RequiresRestart = false;
        /// <summary>
        /// True when OnSavePressed opened the restart dialog. ExitCallback checks it so it does not
        /// remove the menu while that dialog still decides between restart and cancel.
        /// </summary>
        private bool _ShowWarningDialog = false;

        /// <summary>
        /// Components in neither list, such as the error labels, keep their own visibility
        /// whichever view is active.
        /// </summary>
        private List<ScreenComponent> View_Main = new List<ScreenComponent>();
        private List<ScreenComponent> View_Edit = new List<ScreenComponent>();

        /// <summary>
        /// Text of the list entry being edited, or empty when the edit view was opened to add a new
        /// entry. OnEditDonePressed uses it to decide between replacing an entry and appending one.
        /// </summary>
        private string _EntryBeingEdited = string.Empty;
        #endregion

        #region -- Public --

        /// <summary>
        /// Lays out against a 1920x1080 design size. Every component is created here, then the
        /// first view is shown and the two scrolling lists are registered.
        /// </summary>
        public CachedResourcesMenu(RENRORIX.Contracts.IPluginServices serviceContainer, RENRORIX.Contracts.IGameScreen parentScreen, RENRORIX.Contracts.IMCPContentMgr contentManager, PanelScaler panel)
            : base(serviceContainer, parentScreen, contentManager, panel, "Cached Resources Menu", 1920, 1080, true)
        {
            MenuBackgroundColor = CustomColors.Background_Light;
            _CustomExitLogic = true;

            // Taken here so the fields have data during construction. It is taken again whenever
            // the menu is added.
            _SystemConfigCopy = SystemCfgHandler.GetNewWorkingCopy() as CommonShared.SystemConfig;

            // The menu's own panel is replaced by a new PanelScaler parented to the base scaler,
            // and every component below is positioned relative to it.
            _Panel = new PanelScaler(parentScreen, base._ContentManager, base.Scaler as PanelScaler, "Cached Resources Menu Panel", 1920, 1080);

            keyboard = new VirtualKeyboard(base.RENRORIXGameEngine.MainAppScreen, contentManager, base.RENRORIXGameEngine.MainAppScreen);

            // Must run before SetVisibleView at the end of the constructor, because that call
            // fills the hierarchy list from _LocalPathsFile.
            ReloadPathsFile();

            #region Header

            // Places the save button at the right edge, just under the header.
            // CalculateRotatedPositions recomputes this position for the current orientation's
            // width.
            Vector2 headerSize = GameInterface.MainMenuHeader.GetHeaderSize(_InPortraitMode);
            _SaveButton = new IconButton("SAVE",
                this,
                _ContentManager,
                Panel,
                new Vector2(headerSize.X - StyleSettings.UtilityButton_Margin - StyleSettings.UtilityButton_Size.X, headerSize.Y + StyleSettings.UtilityButton_Margin),
                StyleSettings.UtilityButton_Size.X,
                StyleSettings.UtilityButton_Size.Y,
                OnScreenButton.OSButtonState.UP,
                ButtonBase.ButtonType.OneShot,
                GameInterface.UtilityButton_Texture,
                GameInterface.UtilityButton_Texture,
                GameInterface.UtilityButton_Texture,
                GameInterface.UtilityButton_Texture);

            _SaveButton.SetUpButton("icon-save.xnb",
                "SAVE",
                StyleSettings.UtilityButton_ContentColor,
                StyleSettings.UtilityButton_ContentColor,
                StyleSettings.UtilityButton_TextHeightScale,
                StyleSettings.UtilityButton_IconGap,
                StyleSettings.UtilityButton_Padding,
                IconButton.ContentAlignment.Center,
                Color.White,
                StyleSettings.UtilityButton_DownColor,
                true,
                true);
            _SaveButton.OnButtonReleased = OnSavePressed;

            // The save button belongs to the main view, so it is hidden while the edit view is
            // open.
            View_Main.Add(_SaveButton);
            #endregion            

            #region Cached Panel Components

            // Creates the null placeholders so indexed assignment such as
            // TextBoxButtons[(int)TextButtons.Linger] is in range.
            for (int i = 0; i < (int)TextButtons.TOTAL_TEXTBUTTONS; i++)
                TextBoxButtons.Add(null);

            int gap = StyleSettings.Label_InputGap;

            // The cached, device, edit and file-failure panels are 400 wide and the hierarchy
            // panel is 550 wide. All five are 680 tall, and CalculateRotatedPositions uses these
            // widths to center them.
            _CachedPanel = new PanelScaler(
                this,
                _ContentManager,
                Panel,
                "Resources/File Menu - Cached Panel",
                400,
                680)
            {
                Depth = 0f
            };

            _HierarchyPanel = new PanelScaler(
                this,
                _ContentManager,
                Panel,
                "Resources/File Menu - Hierarch Panel",
                550,
                680)
            {
                Depth = 0f
            };

            _DevicePathPanel = new PanelScaler(
                this,
                _ContentManager,
                Panel,
                "Resources/File Menu - Device Path Panel",
                400,
                680)
            {
                Depth = 0f
            };

            _EditPanel = new PanelScaler(
                this,
                _ContentManager,
                Panel,
                "Resources/File Menu - Edit Panel",
                400,
                680);

            _FileFailurePanel = new PanelScaler(
                this,
                _ContentManager,
                Panel,
                "Resources/File Menu - File Failure Panel",
                400,
                680)
            {
                Depth = 0f
            };

            // Field rows start 94 units down, below the header and sub-header labels. Each row's
            // label sits at posCached and its input field sits one sub-header height plus the gap
            // below that.
            Vector2 posCached = new Vector2(0, 94);

            Lbls.Add(CreateNewLabel(_CachedPanel, new Vector2(0, 0), 400, StyleSettings.Font_HeaderSize, "Cached Resources", CenterMode.Center, CustomColors.Header_Color, true, false));
            Lbls.Add(CreateNewLabel(_CachedPanel, new Vector2(0, StyleSettings.Font_HeaderSize), 400, StyleSettings.Font_SubHeaderSize, "This controls data that is downloaded.", CenterMode.Center, CustomColors.Sub_Header_Color, true, false));

            // Picks the two labels just added by counting back from the end of Lbls, so it must
            // run before any further label is added.
            View_Main.Add(Lbls[Lbls.Count - 1]);
            View_Main.Add(Lbls[Lbls.Count - 2]);

            Lbls.Add(CreateNewLabel(_CachedPanel,
                new Vector2(posCached.X, posCached.Y),
                400,
                StyleSettings.Font_SubHeaderSize,
                "Max Concurrent Downloads",
                CenterMode.CenterXOnly,
                CustomColors.Label_Color));

            // This is the pattern repeated for every numeric field. The field is named after its
            // enum value, starts empty, and is filled later by PopulateButtonsAndData. Its release
            // handler opens the shared keyboard.
            TextBoxButtons[(int)TextButtons.MaxConcurrentDownloads] = new InputFieldButton(this,
                _ContentManager,
                _CachedPanel,
                TextButtons.MaxConcurrentDownloads.ToString(),
                new Vector2(posCached.X, posCached.Y + StyleSettings.Font_SubHeaderSize + gap),
                400,
                StyleSettings.InputField_Height,
                _FontName,
                string.Empty,
                1,
                StyleSettings.Border_Radius,
                CustomColors.InputField_Border,
                CustomColors.InputField_Background,
                CustomColors.InputField_Font,
                CenterMode.CenterXOnly,
                Keys.None,
                "")
            {
                FontSize = StyleSettings.Font_SubHeaderSize,
                OnButtonReleased = OnConcurrentDownloadsClick
            };

            View_Main.Add(TextBoxButtons[(int)TextButtons.MaxConcurrentDownloads]);
            View_Main.Add(Lbls[Lbls.Count - 1]);

            // The next row begins one gap below the bottom of the field just created, so the rows
            // stack without fixed offsets.
            posCached = new Vector2(posCached.X, TextBoxButtons[(int)TextButtons.MaxConcurrentDownloads].Position.Y + TextBoxButtons[(int)TextButtons.MaxConcurrentDownloads].Height + gap);

            Lbls.Add(CreateNewLabel(_CachedPanel,
                posCached,
                400,
                StyleSettings.Font_SubHeaderSize,
                "Update Expiration",
                CenterMode.CenterXOnly,
                CustomColors.Label_Color));

            TextBoxButtons[(int)TextButtons.UpdateExpiration] = new InputFieldButton(this,
                _ContentManager,
                _CachedPanel,
                TextButtons.UpdateExpiration.ToString(),
                new Vector2(posCached.X, posCached.Y + StyleSettings.Font_SubHeaderSize + gap),
                400,
                StyleSettings.InputField_Height,
                _FontName,
                string.Empty,
                1,
                StyleSettings.Border_Radius,
                CustomColors.InputField_Border,
                CustomColors.InputField_Background,
                CustomColors.InputField_Font,
                CenterMode.CenterXOnly,
                Keys.None,
                "")
            {
                FontSize = StyleSettings.Font_SubHeaderSize,
                OnButtonReleased = OnUpdateExpirationClick
            };

            View_Main.Add(TextBoxButtons[(int)TextButtons.UpdateExpiration]);
            View_Main.Add(Lbls[Lbls.Count - 1]);
            posCached = new Vector2(posCached.X, TextBoxButtons[(int)TextButtons.UpdateExpiration].Position.Y + TextBoxButtons[(int)TextButtons.UpdateExpiration].Height + gap);

            Lbls.Add(CreateNewLabel(_CachedPanel,
                posCached,
                400,
                StyleSettings.Font_SubHeaderSize,
                "Clean Up Interval",
                CenterMode.CenterXOnly,
                CustomColors.Label_Color));

            TextBoxButtons[(int)TextButtons.CleanupInterval] = new InputFieldButton(this,
                _ContentManager,
                _CachedPanel,
                TextButtons.CleanupInterval.ToString(),
                new Vector2(posCached.X, posCached.Y + StyleSettings.Font_SubHeaderSize + gap),
                400,
                StyleSettings.InputField_Height,
                _FontName,
                string.Empty,
                1,
                StyleSettings.Border_Radius,
                CustomColors.InputField_Border,
                CustomColors.InputField_Background,
                CustomColors.InputField_Font,
                CenterMode.CenterXOnly,
                Keys.None,
                "")
            {
                FontSize = StyleSettings.Font_SubHeaderSize,
                OnButtonReleased = OnCleanupIntervalClick
            };

            View_Main.Add(TextBoxButtons[(int)TextButtons.CleanupInterval]);
            View_Main.Add(Lbls[Lbls.Count - 1]);
            posCached = new Vector2(posCached.X, TextBoxButtons[(int)TextButtons.CleanupInterval].Position.Y + TextBoxButtons[(int)TextButtons.CleanupInterval].Height + gap);

            Lbls.Add(CreateNewLabel(_CachedPanel,
                posCached,
                400,
                StyleSettings.Font_SubHeaderSize,
                "Linger",
                CenterMode.CenterXOnly,
                CustomColors.Label_Color));

            TextBoxButtons[(int)TextButtons.Linger] = new InputFieldButton(this,
                _ContentManager,
                _CachedPanel,
                TextButtons.Linger.ToString(),
                new Vector2(posCached.X, posCached.Y + StyleSettings.Font_SubHeaderSize + gap),
                400,
                StyleSettings.InputField_Height,
                _FontName,
                string.Empty,
                1,
                StyleSettings.Border_Radius,
                CustomColors.InputField_Border,
                CustomColors.InputField_Background,
                CustomColors.InputField_Font,
                CenterMode.CenterXOnly,
                Keys.None,
                "")
            {
                FontSize = StyleSettings.Font_SubHeaderSize,
                OnButtonReleased = OnLingerClick
            };

            View_Main.Add(TextBoxButtons[(int)TextButtons.Linger]);
            View_Main.Add(Lbls[Lbls.Count - 1]);
            posCached = new Vector2(posCached.X, TextBoxButtons[(int)TextButtons.Linger].Position.Y + TextBoxButtons[(int)TextButtons.Linger].Height + gap);

            Lbls.Add(CreateNewLabel(_CachedPanel,
                posCached,
                400,
                StyleSettings.Font_SubHeaderSize,
                "File Storage Preference",
                CenterMode.CenterXOnly,
                CustomColors.Label_Color));

            // The options are every name in StoragePreferences, with Best as the initial text.
            // SetInitialFilePreferencesTextBox selects the stored value, and
            // GetCurrentTextBoxFileStoragePreference parses the displayed text back to the enum.
            TextBoxButtons[(int)TextButtons.FilePreference] = new ToggleOptionsFieldButton(
                this,
                _ContentManager,
                _CachedPanel,
                TextButtons.FilePreference.ToString(),
                new List<string>(Enum.GetNames(typeof(CommonShared.SystemConfig.StoragePreferences))),
                new Vector2(posCached.X, posCached.Y + StyleSettings.Font_SubHeaderSize + gap),
                400,
                StyleSettings.InputField_Height,
                _FontName,
                Enum.GetName(typeof(CommonShared.SystemConfig.StoragePreferences), CommonShared.SystemConfig.StoragePreferences.Best),
                1,
                StyleSettings.Border_Radius,
                CustomColors.InputField_Border,
                CustomColors.InputField_Background,
                CustomColors.InputField_Font,
                CenterMode.CenterXOnly,
                Keys.None)
            {
                FontSize = StyleSettings.Font_SubHeaderSize,
                OnButtonReleased = OnFilePreferenceClicked
            };

            View_Main.Add(Lbls[Lbls.Count - 1]);
            View_Main.Add(TextBoxButtons[(int)TextButtons.FilePreference]);


            // posCached still points at the storage-preference label. Adding a field height, one
            // sub-header height and four gaps puts the clear button below the toggle with extra
            // space above it.
            posCached = new Vector2(posCached.X, posCached.Y + TextBoxButtons[(int)TextButtons.CleanupInterval].Height + StyleSettings.Font_SubHeaderSize + gap * 4);

            // One bordered 400x46 texture is shared by all four button states. The visible color
            // is set in SetUpButton instead.
            Texture2D resetBackgroundTexture = RoundedRectangle.CreateBorderedRectangle(_Engine.GraphicsDevice, 400, 46, 2, 1, CustomColors.DarkenColor(Color.White, 1f), Color.White);
            _ClearCacheButton = new IconButton("CLEAR",
                this,
                _ContentManager,
                _CachedPanel,
                posCached,
                400,
                46,
                OnScreenButton.OSButtonState.UP,
                ButtonBase.ButtonType.OneShot,
                resetBackgroundTexture,
                resetBackgroundTexture,
                resetBackgroundTexture,
                resetBackgroundTexture);

            // The caption and colors given here are temporary, because
            // AdjustResetCacheMapOnRestartButton replaces them to match ClearCacheMapOnNextRun on
            // every reload and toggle.
            _ClearCacheButton.SetUpButton("icon-trash.xnb",
                "CLEAR CACHE ON RESTART",
                Color.White,
                Color.White,
                0.5f,
                10,
                new Vector4(10),
                IconButton.ContentAlignment.Center,
                Color.White,
                CustomColors.DarkenColor(Color.White, 1f),
                true,
                true);
            _ClearCacheButton.OnButtonReleased = OnClearCacheMap;
            _ClearCacheButton.AddComponent(this);
            View_Main.Add(_ClearCacheButton);
            #endregion            

            #region File Failure Panel Components
            // The file-failure column restarts at the same 94-unit offset and uses the same
            // label-then-field stacking as the cached panel.
            posCached = new Vector2(0, 94);

            Lbls.Add(CreateNewLabel(_FileFailurePanel, new Vector2(0, 0), 400, StyleSettings.Font_HeaderSize, "File Failure Settings", CenterMode.Center, CustomColors.Header_Color, true, false));
            Lbls.Add(CreateNewLabel(_FileFailurePanel, new Vector2(0, StyleSettings.Font_HeaderSize), 400, StyleSettings.Font_SubHeaderSize, "This controls the intervals related to file failure.", CenterMode.Center, CustomColors.Sub_Header_Color, true, false));

            View_Main.Add(Lbls[Lbls.Count - 1]);
            View_Main.Add(Lbls[Lbls.Count - 2]);
            Lbls.Add(CreateNewLabel(_FileFailurePanel,
                new Vector2(posCached.X, posCached.Y),
                400,
                StyleSettings.Font_SubHeaderSize,
                "Max Probation Count",
                CenterMode.CenterXOnly,
                CustomColors.Label_Color));

            TextBoxButtons[(int)TextButtons.MaxProbationCount] = new InputFieldButton(this,
                _ContentManager,
                _FileFailurePanel,
                TextButtons.MaxProbationCount.ToString(),
                new Vector2(posCached.X, posCached.Y + StyleSettings.Font_SubHeaderSize + gap),
                400,
                StyleSettings.InputField_Height,
                _FontName,
                string.Empty,
                1,
                StyleSettings.Border_Radius,
                CustomColors.InputField_Border,
                CustomColors.InputField_Background,
                CustomColors.InputField_Font,
                CenterMode.CenterXOnly,
                Keys.None,
                "")
            {
                FontSize = StyleSettings.Font_SubHeaderSize,
                OnButtonReleased = OnMaxProbationCountClick
            };

            View_Main.Add(TextBoxButtons[(int)TextButtons.MaxProbationCount]);
            View_Main.Add(Lbls[Lbls.Count - 1]);

            posCached = new Vector2(posCached.X, TextBoxButtons[(int)TextButtons.MaxProbationCount].Position.Y + TextBoxButtons[(int)TextButtons.MaxProbationCount].Height + gap);

            Lbls.Add(CreateNewLabel(_FileFailurePanel,
                posCached,
                400,
                StyleSettings.Font_SubHeaderSize,
                "Probation Time (minutes)",
                CenterMode.CenterXOnly,
                CustomColors.Label_Color));

            TextBoxButtons[(int)TextButtons.ProbationTime] = new InputFieldButton(this,
                _ContentManager,
                _FileFailurePanel,
                TextButtons.ProbationTime.ToString(),
                new Vector2(posCached.X, posCached.Y + StyleSettings.Font_SubHeaderSize + gap),
                400,
                StyleSettings.InputField_Height,
                _FontName,
                string.Empty,
                1,
                StyleSettings.Border_Radius,
                CustomColors.InputField_Border,
                CustomColors.InputField_Background,
                CustomColors.InputField_Font,
                CenterMode.CenterXOnly,
                Keys.None,
                "")
            {
                FontSize = StyleSettings.Font_SubHeaderSize,
                OnButtonReleased = OnProbationTimeClick
            };

            View_Main.Add(TextBoxButtons[(int)TextButtons.ProbationTime]);
            View_Main.Add(Lbls[Lbls.Count - 1]);

            posCached = new Vector2(posCached.X, TextBoxButtons[(int)TextButtons.ProbationTime].Position.Y + TextBoxButtons[(int)TextButtons.ProbationTime].Height + gap);

            Lbls.Add(CreateNewLabel(_FileFailurePanel,
                posCached,
                400,
                StyleSettings.Font_SubHeaderSize,
                "Jail Time (minutes)",
                CenterMode.CenterXOnly,
                CustomColors.Label_Color));

            TextBoxButtons[(int)TextButtons.JailTime] = new InputFieldButton(this,
                _ContentManager,
                _FileFailurePanel,
                TextButtons.JailTime.ToString(),
                new Vector2(posCached.X, posCached.Y + StyleSettings.Font_SubHeaderSize + gap),
                400,
                StyleSettings.InputField_Height,
                _FontName,
                string.Empty,
                1,
                StyleSettings.Border_Radius,
                CustomColors.InputField_Border,
                CustomColors.InputField_Background,
                CustomColors.InputField_Font,
                CenterMode.CenterXOnly,
                Keys.None,
                "")
            {
                FontSize = StyleSettings.Font_SubHeaderSize,
                OnButtonReleased = OnJailTimeClick
            };

            View_Main.Add(TextBoxButtons[(int)TextButtons.JailTime]);
            View_Main.Add(Lbls[Lbls.Count - 1]);

            posCached = new Vector2(posCached.X, TextBoxButtons[(int)TextButtons.JailTime].Position.Y + TextBoxButtons[(int)TextButtons.JailTime].Height + gap);

            Lbls.Add(CreateNewLabel(_FileFailurePanel,
                posCached,
                400,
                StyleSettings.Font_SubHeaderSize,
                "Http Failure Timeout (seconds)",
                CenterMode.CenterXOnly,
                CustomColors.Label_Color));

            TextBoxButtons[(int)TextButtons.HttpFailureTimeout] = new InputFieldButton(this,
                _ContentManager,
                _FileFailurePanel,
                TextButtons.HttpFailureTimeout.ToString(),
                new Vector2(posCached.X, posCached.Y + StyleSettings.Font_SubHeaderSize + gap),
                400,
                StyleSettings.InputField_Height,
                _FontName,
                string.Empty,
                1,
                StyleSettings.Border_Radius,
                CustomColors.InputField_Border,
                CustomColors.InputField_Background,
                CustomColors.InputField_Font,
                CenterMode.CenterXOnly,
                Keys.None,
                "")
            {
                FontSize = StyleSettings.Font_SubHeaderSize,
                OnButtonReleased = OnHttpFailureTimeoutClick
            };

            View_Main.Add(TextBoxButtons[(int)TextButtons.HttpFailureTimeout]);
            View_Main.Add(Lbls[Lbls.Count - 1]);

            posCached = new Vector2(posCached.X, TextBoxButtons[(int)TextButtons.HttpFailureTimeout].Position.Y + TextBoxButtons[(int)TextButtons.HttpFailureTimeout].Height + gap);
            #endregion

            #region Hierarchy Panel Components
            posCached = new Vector2(0, 94);

            // The hierarchy panel has three header lines, and the third sits 1.5 header heights
            // down. All three go into View_Main, which is why three entries are taken from the end
            // of Lbls.
            Lbls.Add(CreateNewLabel(_HierarchyPanel, new Vector2(0, 0), 400, StyleSettings.Font_HeaderSize, "Load Hierarchy(Order)", CenterMode.Center, CustomColors.Header_Color, true, false));
            Lbls.Add(CreateNewLabel(_HierarchyPanel, new Vector2(0, StyleSettings.Font_HeaderSize), 400, StyleSettings.Font_SubHeaderSize, "Determines where then main file path is for CP.", CenterMode.Center, CustomColors.Sub_Header_Color, true, false));
            Lbls.Add(CreateNewLabel(_HierarchyPanel, new Vector2(0, StyleSettings.Font_HeaderSize * 1.5f), 400, StyleSettings.Font_SubHeaderSize, "Will go through list until a successful load.", CenterMode.Center, CustomColors.Sub_Header_Color, true, false));

            View_Main.Add(Lbls[Lbls.Count - 1]);
            View_Main.Add(Lbls[Lbls.Count - 2]);
            View_Main.Add(Lbls[Lbls.Count - 3]);

            Vector2 posCheckList = new Vector2(0, posCached.Y);

            // A 550x424 scrolling list that fills the width of the hierarchy panel.
            _CheckList = new ScrollingDropDown(this,
                contentManager,
                _HierarchyPanel,
                posCheckList,
                550,
                424,
                "Check List Drop Down", Depth);

            _CheckList.SetUpScrollingList(50, CustomColors.Background_Light_Accent, CustomColors.Background_Light_Accent, CustomColors.DarkenColor(CustomColors.Background_Light_Accent, 1f));

            // The item size is copied here because CreatePathInList runs later, on every refresh,
            // and needs the size to build items that match the list.
            _CheckListItemSize = new Vector2(_CheckList.ItemSize.X, _CheckList.ItemSize.Y);
            View_Main.Add(_CheckList);

            // The color legend sits 10 units below the list's bottom edge. Its two lines are 1.5
            // sub-header heights apart.
            posCheckList = new Vector2(0, _CheckList.Position.Y + _CheckList.Height + 10);

            Lbls.Add(CreateNewLabel(_HierarchyPanel, posCheckList, 400, StyleSettings.Font_SubHeaderSize, "Green = Currently running path", CenterMode.Center, _PathsColors_Current, true, false));
            Lbls.Add(CreateNewLabel(_HierarchyPanel, new Vector2(posCheckList.X, posCheckList.Y + (StyleSettings.Font_SubHeaderSize * 1.5f)), 400, StyleSettings.Font_SubHeaderSize, "Red = Directory not found", CenterMode.Center, _PathsColor_NotFound, true, false));
            View_Main.Add(Lbls[Lbls.Count - 1]);
            View_Main.Add(Lbls[Lbls.Count - 2]);
            #endregion

            #region Device Path Panel Components
            posCached = new Vector2(0, 94);

            Lbls.Add(CreateNewLabel(_DevicePathPanel, new Vector2(0, 0), 400, StyleSettings.Font_HeaderSize, "List of Possible Root Locations", CenterMode.Center, CustomColors.Header_Color, true, false));
            Lbls.Add(CreateNewLabel(_DevicePathPanel, new Vector2(0, StyleSettings.Font_HeaderSize), 400, StyleSettings.Font_SubHeaderSize, "Lists possible root locations for this device", CenterMode.Center, CustomColors.Sub_Header_Color, true, false));
            Lbls.Add(CreateNewLabel(_DevicePathPanel, new Vector2(0, StyleSettings.Font_HeaderSize * 1.5f), 400, StyleSettings.Font_SubHeaderSize, "This includes: external SD cards & USB drives.", CenterMode.Center, CustomColors.Sub_Header_Color, true, false));

            View_Main.Add(Lbls[Lbls.Count - 1]);
            View_Main.Add(Lbls[Lbls.Count - 2]);
            View_Main.Add(Lbls[Lbls.Count - 3]);

            // Created at the shared 94 offset inside the device panel. It is refilled from
            // GetDistinctListOfPossibleDevices each time PopulateButtonsAndData runs.
            _PossibleDeviceList = new ScrollingDropDown(this,
                contentManager,
                _DevicePathPanel,
                posCached,
                400,
                424,
                "Possible Device Drop Down List",
                Depth);

            _PossibleDeviceList.SetUpScrollingList(50, CustomColors.Background_Light_Accent, CustomColors.Background_Light_Accent, CustomColors.DarkenColor(CustomColors.Background_Light_Accent, 1f));

            _PossibleDeviceItemSize = new Vector2(_PossibleDeviceList.ItemSize.X, _PossibleDeviceList.ItemSize.Y);
            View_Main.Add(_PossibleDeviceList);

            #endregion

            #region Edit Panel Components
            posCached = new Vector2(0, 94);

            // Everything from here to the cancel button goes into View_Edit, so these components
            // appear only while an entry is being edited or created.
            Lbls.Add(CreateNewLabel(_EditPanel, new Vector2(0, 0), 400, StyleSettings.Font_HeaderSize, "Edit/Create File Location", CenterMode.Center, CustomColors.Header_Color, true, false));
            Lbls.Add(CreateNewLabel(_EditPanel, new Vector2(0, StyleSettings.Font_HeaderSize), 400, StyleSettings.Font_SubHeaderSize, "This controls data that is downloaded.", CenterMode.Center, CustomColors.Sub_Header_Color, true, false));

            View_Edit.Add(Lbls[Lbls.Count - 1]);
            View_Edit.Add(Lbls[Lbls.Count - 2]);

            Lbls.Add(CreateNewLabel(_EditPanel,
                new Vector2(posCached.X, posCached.Y),
                400,
                StyleSettings.Font_SubHeaderSize,
                "Device and Folder Path",
                CenterMode.CenterXOnly,
                CustomColors.Label_Color));

            View_Edit.Add(Lbls[Lbls.Count - 1]);
            // PopulateButtonsAndData never touches this field. That lets handlers set its text
            // just before switching to the edit view without the text being overwritten.
            TextBoxButtons[(int)TextButtons.EditPath] = new InputFieldButton(this,
                _ContentManager,
                _EditPanel,
                TextButtons.EditPath.ToString(),
                new Vector2(posCached.X, posCached.Y + StyleSettings.Font_SubHeaderSize + gap),
                400,
                StyleSettings.InputField_Height,
                _FontName,
                string.Empty,
                1,
                StyleSettings.Border_Radius,
                CustomColors.InputField_Border,
                CustomColors.InputField_Background,
                CustomColors.InputField_Font,
                CenterMode.CenterXOnly,
                Keys.None,
                "")
            {
                FontSize = StyleSettings.Font_SubHeaderSize,
                OnButtonReleased = OnEditPathTextBoxClick
            };

            View_Edit.Add(TextBoxButtons[(int)TextButtons.EditPath]);
            posCached = new Vector2(posCached.X, TextBoxButtons[(int)TextButtons.EditPath].Position.Y + TextBoxButtons[(int)TextButtons.EditPath].Height + gap);

            // The done and cancel buttons share one row and are both 110 wide. Done is
            // left-aligned, and cancel is right-aligned at the panel width minus its own width.
            int editDoneWidth = 110;
            Texture2D editDoneTexture = RoundedRectangle.CreateBorderedRectangle(_Engine.GraphicsDevice, editDoneWidth, 46, 2, 1, CustomColors.DarkenColor(CustomColors.Success, 1f), CustomColors.Success);
            IconButton editDoneBtn = new IconButton("Edit Done",
                this,
                _ContentManager,
                _EditPanel,
                posCached,
                editDoneWidth,
                46,
                OnScreenButton.OSButtonState.UP,
                ButtonBase.ButtonType.OneShot,
                editDoneTexture,
                editDoneTexture,
                editDoneTexture,
                editDoneTexture);

            editDoneBtn.SetUpButton("icon-check.xnb",
                "SAVE",
                Color.White,
                Color.White,
                0.5f,
                10,
                new Vector4(10),
                IconButton.ContentAlignment.Center,
                Color.White,
                CustomColors.DarkenColor(Color.White, 1f),
                true,
                true);
            editDoneBtn.OnButtonReleased = OnEditDonePressed;
            editDoneBtn.AddComponent(this);
            View_Edit.Add(editDoneBtn);

            posCached.X = _EditPanel.Width - editDoneBtn.Width;
            Texture2D cancelTexture = RoundedRectangle.CreateBorderedRectangle(_Engine.GraphicsDevice, editDoneWidth, 46, 2, 1, CustomColors.DarkenColor(CustomColors.Accent_Orange, 1f), CustomColors.Accent_Orange);
            IconButton cancelBtn = new IconButton("Edit Cancel",
                this,
                _ContentManager,
                _EditPanel,
                posCached,
                editDoneWidth,
                46,
                OnScreenButton.OSButtonState.UP,
                ButtonBase.ButtonType.OneShot,
                cancelTexture,
                cancelTexture,
                cancelTexture,
                cancelTexture);

            cancelBtn.SetUpButton("icon-plus.xnb",
                "CANCEL",
                Color.White,
                Color.White,
                0.5f,
                10,
                new Vector4(10),
                IconButton.ContentAlignment.Center,
                Color.White,
                CustomColors.DarkenColor(Color.White, 1f),
                true,
                true);

            // Rotating the plus icon by 45 degrees makes it appear as a cross for the cancel
            // action.
            cancelBtn.SetIconRotation(MathHelper.ToRadians(45f));
            cancelBtn.OnButtonReleased = OnEditCancelPressed;
            View_Edit.Add(cancelBtn);
            cancelBtn.AddComponent(this);

            #endregion

            // The landscape error strip spans the bottom of the 1920x1080 layout, and the portrait
            // one sits low in the taller layout. Neither label is in a view list, so errors stay
            // visible in both views.
            _ErrorMessageLandscape = CreateNewLabel(new Vector2(32, 1016),
                1856,
                64,
                string.Empty,
                CenterMode.CenterAll,
                CustomColors.Error);
            _ErrorMessageLandscape.AutoShrink = true;

            _ErrorMessagePortrait = CreateNewLabel(new Vector2(0, 1792),
                1080,
                128,
                string.Empty,
                CenterMode.CenterAll,
                Color.Red,
                true,
                true);
            _ErrorMessagePortrait.AutoShrink = true;

            Lbls.Add(_ErrorMessageLandscape);
            Lbls.Add(_ErrorMessagePortrait);

            // Turns off focus highlighting and registers each field with this screen. The null
            // check skips any slot left unassigned.
            foreach (InputFieldButton btn in TextBoxButtons)
            {
                if (btn != null)
                {
                    btn.FocusHighlight = false;
                    btn.AddComponent(this);
                }
            }

            CalculateRotatedPositions(_InPortraitMode, true);
            // Makes the main components visible and fills every field and list from the working
            // copy and paths copy.
            SetVisibleView(Views.MAIN);
            Visible = true;
            Initialized = true;
            BlocksDraw = true;
            BlocksInput = true;
            BlocksUpdate = true;

            // The scrolling lists are registered last and without a parent argument, unlike the
            // buttons above, which were registered with this menu as their parent.
            _CheckList.AddComponent();
            _PossibleDeviceList.AddComponent();
        }

        /// <summary>
        /// Writes the message to both orientation labels. An empty string clears it, which is how
        /// SetVisibleView and several handlers dismiss an old error.
        /// </summary>
        private void SetErrorText(string txt)
        {
            _ErrorMessageLandscape.Text = txt;
            _ErrorMessagePortrait.Text = txt;
        }

        /// <summary>
        /// With force set and the menu initialized, this places the panels for the orientation and
        /// shows the matching error label. Landscape sets all four panels in one row. Their total
        /// width is 400+400+550+400 plus four small spacings, and the row is centered. For example,
        /// with a width of 1920 and a spacing of 20, the total is 1830 and the row starts at
        /// 960-915=45. The base call runs in every case.
        /// </summary>
        public override void CalculateRotatedPositions(bool _PortraitMode, bool force)
        {
            _InPortraitMode = _PortraitMode;
            if (force && _Initialized)
            {
                int width = Size_LandScape.X;
                if (_InPortraitMode == true)
                    width = Size_Portrait.X;

                int headerHeight = (int)GameInterface.MainMenuHeader.GetHeaderSize(_InPortraitMode).Y;
                _SaveButton.Position = new Vector2(width - StyleSettings.UtilityButton_Margin - StyleSettings.UtilityButton_Size.X,
                    headerHeight + StyleSettings.UtilityButton_Margin);
                // The edit panel is centered horizontally in both orientations. For a width of
                // 1920 it sits at 960-200=760.
                _EditPanel.Position = new Vector2((width / 2) - (_EditPanel.Width / 2), StyleSettings.Panel_TopPosition);

                _ErrorMessageLandscape.Visible = !InPortraitMode;
                _ErrorMessagePortrait.Visible = InPortraitMode;

                if (_PortraitMode == true)
                {
                    // Portrait uses two rows. Hierarchy and device sit side by side, centered as a
                    // 550+spacing+400 block. Cached and file-failure sit below them, placed either
                    // side of the vertical midline.
                    int sectionWidthPortrait = _HierarchyPanel.Width + StyleSettings.General_Spacing_Small + _DevicePathPanel.Width;

                    // Shift to center horizontal based on width/totalSectionWidth
                    _HierarchyPanel.Position = new Vector2((width / 2) - (sectionWidthPortrait / 2), StyleSettings.Panel_TopPosition);
                    _DevicePathPanel.Position = new Vector2(_HierarchyPanel.Position.X + _HierarchyPanel.Width + StyleSettings.General_Spacing_Small, _HierarchyPanel.Position.Y);

                    _CachedPanel.Position = new Vector2((width / 2) - _CachedPanel.Width - (StyleSettings.General_Spacing_Small / 2), _DevicePathPanel.Position.Y + _DevicePathPanel.Height);
                    _FileFailurePanel.Position = new Vector2(_CachedPanel.Position.X + _CachedPanel.Width + StyleSettings.General_Spacing_Small, _CachedPanel.Position.Y);
                }
                else
                {
                    int sectionWidthLandscape = _FileFailurePanel.Width + _HierarchyPanel.Width + StyleSettings.General_Spacing_Small + _DevicePathPanel.Width + _CachedPanel.Width + (StyleSettings.General_Spacing_Small * 3);

                    // Shift to center horizontal based on width/totalSectionWidth
                    _CachedPanel.Position = new Vector2((width / 2) - (sectionWidthLandscape / 2), StyleSettings.Panel_TopPosition);
                    _FileFailurePanel.Position = new Vector2(_CachedPanel.Position.X + _CachedPanel.Width + StyleSettings.General_Spacing_Small, StyleSettings.Panel_TopPosition);
                    _HierarchyPanel.Position = new Vector2(_FileFailurePanel.Position.X + _FileFailurePanel.Width + StyleSettings.General_Spacing_Small, StyleSettings.Panel_TopPosition);
                    _DevicePathPanel.Position = new Vector2(_HierarchyPanel.Position.X + _HierarchyPanel.Width + StyleSettings.General_Spacing_Small, StyleSettings.Panel_TopPosition);

                }
            }

            base.CalculateRotatedPositions(_InPortraitMode, force);
        }

        /// <summary>
        /// Looks up the "SystemPathsData" item and, if its payload is an IPaths object, stores a
        /// copy in _LocalPathsFile. When the service, the item or the payload is missing, the
        /// previous _LocalPathsFile is kept, which may still be null.
        /// </summary>
        private void ReloadPathsFile()
        {
            ContractsAndroid.IPaths tempPaths = null;

            if (_PluginServices != null && _PluginServices.GlobalServiceContainer != null && _PluginServices.GlobalServiceContainer.ContainsService(typeof(RENRORIX.Contracts.IDataStore)))
            {
                RENRORIX.Contracts.IDataStore dataStore = _PluginServices.GlobalServiceContainer.GetService(typeof(RENRORIX.Contracts.IDataStore)) as RENRORIX.Contracts.IDataStore;
                if (dataStore != null)
                {
                    RENRORIX.Contracts.IDSItem temp;
                    dataStore.GetItem("SystemPathsData", out temp, false);

                    if (temp != null && temp.Payload != null && temp.Payload is ContractsAndroid.IPaths)
                    {
                        tempPaths = temp.Payload as ContractsAndroid.IPaths;
                        _LocalPathsFile = tempPaths.GetCopy();
                    }
                }
            }
        }

        /// <summary>
        /// Loads current SystemConfig information
        /// </summary>
        private void PopulateButtonsAndData()
        {
            // Fills every field and both lists from the working copy and paths copy. The cached
            // settings are strings assigned as they are, and the failure settings are numbers
            // shown through ToString. It runs on every view switch and after every list change, so
            // it must stay free of side effects on the data.
            if (TextBoxButtons != null && _SystemConfigCopy != null)
            {
                TextBoxButtons[(int)TextButtons.MaxConcurrentDownloads].Text = _SystemConfigCopy.CachedResourcesData.MaxConcurrentDownloads;
                TextBoxButtons[(int)TextButtons.UpdateExpiration].Text = _SystemConfigCopy.CachedResourcesData.UpdateExpiration;
                TextBoxButtons[(int)TextButtons.CleanupInterval].Text = _SystemConfigCopy.CachedResourcesData.CleanupInterval;
                TextBoxButtons[(int)TextButtons.Linger].Text = _SystemConfigCopy.CachedResourcesData.Linger;

                TextBoxButtons[(int)TextButtons.MaxProbationCount].Text = _SystemConfigCopy.CachedResourcesData.MaxProbationCount.ToString();
                TextBoxButtons[(int)TextButtons.ProbationTime].Text = _SystemConfigCopy.CachedResourcesData.ProbationTime.ToString();
                TextBoxButtons[(int)TextButtons.JailTime].Text = _SystemConfigCopy.CachedResourcesData.JailTime.ToString();
                TextBoxButtons[(int)TextButtons.HttpFailureTimeout].Text = _SystemConfigCopy.CachedResourcesData.HttpFailureTimeout.ToString();

                SetInitialFilePreferencesTextBox();

                // The hierarchy list is cleared and rebuilt each time. The preferred path goes
                // first, then the alternate paths that are not empty and not already present,
                // compared in upper case. For example, preferred "/a" with alternates ["/A", "/b"]
                // shows "/a" and "/b".
                _CheckList.ClearDropDownItems();
                if (_LocalPathsFile != null)
                {
                    List<string> addedConfigPath = new List<string>();

                    // Adding the current config path of the application
                    if (_LocalPathsFile.PreferredSystemConfigPath != null)
                    {
                        CreatePathInList(_LocalPathsFile.PreferredSystemConfigPath);
                        addedConfigPath.Add(_LocalPathsFile.PreferredSystemConfigPath.ToUpper());
                    }
                    if (_LocalPathsFile.AltConfigPaths != null && _LocalPathsFile.AltConfigPaths.Count > 0)
                    {
                        foreach (string path in _LocalPathsFile.AltConfigPaths)
                        {
                            if (!string.IsNullOrEmpty(path) && !addedConfigPath.Contains(path.ToUpper()))
                            {
                                CreatePathInList(path);
                                addedConfigPath.Add(path.ToUpper());
                            }
                        }
                    }
                    // Sort button text colors per status
                    foreach (AdvancedIconButton btn in _CheckList.GetAllNonHeaderDropDownItems())
                    {
                        //// Check if item is current configuration path for the game
                        if (btn.Button_Text.Equals(_LocalPathsFile.CurrentConfigPath, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // An entry matching CurrentConfigPath without regard to case is tinted
                            // with the success color. The directory check below is skipped for it.
                            btn.UpColor = CustomColors.LightColor(_PathsColors_Current, 1f);
                        }
                        //// Check if paths is found
                        else if (!Directory.Exists(btn.Button_Text))
                        {
                            // Entries whose text is not an existing directory are tinted with the
                            // error color. Entries that exist and are not current keep the default
                            // color.
                            btn.UpColor = CustomColors.LightColor(_PathsColor_NotFound, 1f);
                        }
                    }
                }
                // The device list is rebuilt from scratch as well, so storage that was mounted
                // since the last refresh appears.
                _PossibleDeviceList.ClearDropDownItems();
                List<string> possibleDeviceList = GetDistinctListOfPossibleDevices();

                foreach (string device in possibleDeviceList)
                {
                    CreatePossibleDeviceInList(device);
                }
            }
        }

        /// <summary>
        /// Collects candidate storage roots. Internal storage is added when it is not empty.
        /// External storage and the values of five environment variables are added only when both
        /// read and write external storage permissions are granted. The environment values are
        /// skipped if empty or already present, using case-sensitive matching.
        /// </summary>
        private List<string> GetDistinctListOfPossibleDevices()
        {
            List<string> distinctList = new List<string>();

            string temp = null;
            temp = CommonShared.MiscUtilityFunctions.GetAndroidInternalStorage();
            if (!string.IsNullOrEmpty(temp))
                distinctList.Add(temp);

            // If permission to access external storage is allowed, get this info
            if (Game.Activity.ApplicationContext.CheckCallingOrSelfPermission(Android.Manifest.Permission.ReadExternalStorage) == Android.Content.PM.Permission.Granted
                && Game.Activity.ApplicationContext.CheckCallingOrSelfPermission(Android.Manifest.Permission.WriteExternalStorage) == Android.Content.PM.Permission.Granted)
            {
                // External
                temp = CommonShared.MiscUtilityFunctions.GetAndroidExternalStorage();
                if (!string.IsNullOrEmpty(temp))
                    distinctList.Add(temp);

                // Second External
                temp = Java.Lang.JavaSystem.Getenv("SECOND_VOLUME_STORAGE");
                if (!string.IsNullOrEmpty(temp))
                {
                    if (!distinctList.Contains(temp))
                        distinctList.Add(temp);
                }

                // Third External
                temp = Java.Lang.JavaSystem.Getenv("THIRD_VOLUME_STORAGE");
                if (!string.IsNullOrEmpty(temp))
                {
                    if (!distinctList.Contains(temp))
                        distinctList.Add(temp);
                }

                temp = Java.Lang.JavaSystem.Getenv("HOST_STORAGE_DIRECTORY_EXTERN_0");
                if (!string.IsNullOrEmpty(temp))
                {
                    if (!distinctList.Contains(temp))
                        distinctList.Add(temp);
                }

                temp = Java.Lang.JavaSystem.Getenv("HOST_STORAGE_DIRECTORY_EXTERN_1");
                if (!string.IsNullOrEmpty(temp))
                {
                    if (!distinctList.Contains(temp))
                        distinctList.Add(temp);
                }

                temp = Java.Lang.JavaSystem.Getenv("HOST_STORAGE_DIRECTORY_EXTERN_2");
                if (!string.IsNullOrEmpty(temp))
                {
                    if (!distinctList.Contains(temp))
                        distinctList.Add(temp);
                }
            }

            return distinctList;
        }

        /// <summary>
        /// Builds a device row whose text is the path itself. Its single plus option calls
        /// OnCreateFromDeviceClick, which finds the row by the pressed option and copies
        /// Button_Text into the edit field.
        /// </summary>
        private void CreatePossibleDeviceInList(string devicePath)
        {
            AdvancedIconButton item = new AdvancedIconButton(
                devicePath,
                _PossibleDeviceList,
                _ContentManager,
                _PossibleDeviceList,
                Vector2.Zero, // Pos auto updates
                (int)_PossibleDeviceItemSize.X,
                (int)_PossibleDeviceItemSize.Y)
            {
                Depth = this.Depth
            };

            item.SetUpButton("",
                devicePath,
                CustomColors.Text_Main_Dark,
                CustomColors.Text_Main_Dark,
                0.5f,
                10,
                new Vector4(13),
                IconButton.ContentAlignment.LeftCentered,
                Color.White,
                CustomColors.Light_Blue_Highlight,
                false,
                true);

            item.SetUpAdvancedIconButton(new Vector4(8),
                Color.White,
                CustomColors.Background_Light_Accent,
                CustomColors.Background_Light_Accent,
                CustomColors.Background_Light,
                8);

            // Each option receives the device path as its first argument, while the handler works
            // out which row was used through WasOptionPressed.
            item.AddOptionToOptions(devicePath, "icon-plus.xnb", OnCreateFromDeviceClick);// Create edit screen already populated

            _PossibleDeviceList.AddItem(item);
        }

        /// <summary>
        /// Builds a hierarchy row whose text is the full path. The move, edit and delete handlers
        /// identify the row by WasOptionPressed and then look the path up by this text, so the text
        /// has to equal the stored path.
        /// </summary>
        private void CreatePathInList(string fullPath)
        {
            AdvancedIconButton item = new AdvancedIconButton(
                fullPath,
                _CheckList,
                _ContentManager,
                _CheckList,
                Vector2.Zero, // Pos auto updates
                (int)_CheckListItemSize.X,
                (int)_CheckListItemSize.Y)
            {
                Depth = this.Depth
            };

            item.SetUpButton("",
                fullPath,
                CustomColors.Text_Main_Dark,
                CustomColors.Text_Main_Dark,
                0.5f,
                10,
                new Vector4(13),
                IconButton.ContentAlignment.LeftCentered,
                Color.White,
                CustomColors.Light_Blue_Highlight,
                false,
                true);

            item.SetUpAdvancedIconButton(new Vector4(8),
                Color.White,
                CustomColors.Background_Light_Accent,
                CustomColors.Background_Light_Accent,
                CustomColors.Background_Light,
                8);

            // One arrow icon serves both move options, rotated 270 degrees to point up and 90
            // degrees to point down.
            item.AddOptionToOptions(fullPath, "icon-arrow.xnb", MathHelper.ToRadians(270), OnMovePathUpClick);
            item.AddOptionToOptions(fullPath, "icon-arrow.xnb", MathHelper.ToRadians(90), OnMovePathDownClick);
            item.AddOptionToOptions(fullPath, "icon-pencil.xnb", OnEditPathClick);
            item.AddOptionToOptions(fullPath, "icon-trash.xnb", OnDeletePathClick);

            _CheckList.AddItem(item);
        }

        /// <summary>
        /// Forwards to the base label factory with bold forced to false, then sets the font to 80%
        /// of the reserved height. For example, a height of 64 gives a font size of 51.2.
        /// </summary>
        protected override TextComponent CreateNewLabel(Vector2 position, int width, int height, string text, CenterMode alignment, Color fontcolor, bool visible = true, bool wordWrap = false, bool bold = false)
        {
            TextComponent ret = base.CreateNewLabel(position, width, height, text, alignment, fontcolor, visible, wordWrap, false);
            ret.FontSize = height * 0.8f; // Little smaller than actual reserved space/size
            return ret;
        }

        /// <summary>
        /// Handles changing which view to display.
        /// This simply toggles what is/isn't visible.
        /// Everything is already set.
        /// </summary>
        /// <param name="view"></param>
        private void SetVisibleView(Views view)
        {
            // Clears any error, hides both component lists, then shows only the chosen one.
            // Because hiding comes first, a component in both lists would end up visible only for
            // the chosen view. The last step refreshes all data with PopulateButtonsAndData.
            SetErrorText(string.Empty);
            foreach (var screenComponent in View_Main)
                screenComponent.Visible = false;
            foreach (var screenComponent in View_Edit)
                screenComponent.Visible = false;

            _ActiveView = view;
            switch (_ActiveView)
            {
                case Views.MAIN:
                    {
                        foreach (var screenComponent in View_Main)
                            screenComponent.Visible = true;
                        // Returning to the main view forgets the edited entry. The next time the
                        // edit view opens without OnEditPathClick, it therefore means adding a new
                        // entry.
                        _EntryBeingEdited = string.Empty;
                    }
                    break;
                case Views.EDIT:
                    {
                        foreach (var screenComponent in View_Edit)
                            screenComponent.Visible = true;
                    }
                    break;
            }
            PopulateButtonsAndData();
        }
        #endregion

        #region -- Event driven functions: add,active,visble,callback,key pressed --
        /// <summary>
        /// Each of the three ways of adding the menu reloads first, so the menu never reopens
        /// showing stale edits from an earlier visit.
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
        /// Copies the current version of local system config information into the working copy
        /// and loads the information into the current buttons.
        /// </summary>
        private void ReloadSystemConfigAndButtons()
        {
            // Clears the pending restart, resets the base menu, takes a new config copy and
            // reloads the paths copy before showing the main view. The storage preference snapshot
            // is taken last, from shared preferences, so later comparisons measure changes made
            // during this visit only.
            _RequiresRestart = false;
            Reset();
            _SystemConfigCopy = SystemCfgHandler.GetNewWorkingCopy() as CommonShared.SystemConfig;
            ReloadPathsFile();
            SetVisibleView(Views.MAIN);
            PopulateButtonsAndData();
            AdjustResetCacheMapOnRestartButton();

            _OriginalFilePreference = GetFileStoragePreference();
        }
        /// <summary>
        /// Shows the save/discard dialog if the working copy's hash differs from the stored config,
        /// the paths copy was changed, or the toggle differs from the snapshot. Otherwise the menu
        /// closes directly without saving.
        /// </summary>
        public override void OnBackButtonClicked()
        {
            if (SystemCfgHandler.CheckForChange(_SystemConfigCopy.GetSystemConfigHash()) || _PathsFileChanged
                || _OriginalFilePreference != GetCurrentTextBoxFileStoragePreference())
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

        /// <summary>
        /// Flips ClearCacheMapOnNextRun in the working copy only. The notice is shown when the flag
        /// turns on and cleared when it turns off, then the button caption is updated to match.
        /// </summary>
        private void OnClearCacheMap(Keys k)
        {
            if (_SystemConfigCopy != null)
            {
                _SelectionMade = false;
                SetErrorText(string.Empty);
                _SystemConfigCopy.CachedResourcesData.ClearCacheMapOnNextRun = !_SystemConfigCopy.CachedResourcesData.ClearCacheMapOnNextRun;
                if (_SystemConfigCopy.CachedResourcesData.ClearCacheMapOnNextRun)
                {
                    SetErrorText("Cached will be cleared upon save and restart.");
                }
                AdjustResetCacheMapOnRestartButton();
            }
        }

        /// <summary>
        /// Sets the caption and color from the working copy's flag. When a clear is pending, the
        /// button offers to cancel it in blue; otherwise it offers to schedule a clear in orange.
        /// </summary>
        private void AdjustResetCacheMapOnRestartButton()
        {
            if (_ClearCacheButton != null)
            {
                if (_SystemConfigCopy.CachedResourcesData.ClearCacheMapOnNextRun)
                {
                    _ClearCacheButton.SetUpButton("icon-trash.xnb",
                        "DO NOT CLEAR CACHE ON NEXT RESTART",
                        Color.White,
                        Color.White,
                        0.5f,
                        10,
                        new Vector4(10),
                        IconButton.ContentAlignment.Center,
                        CustomColors.Accent_Blue,
                        CustomColors.Accent_Blue,
                        true,
                        true);
                }
                else
                {
                    _ClearCacheButton.SetUpButton("icon-trash.xnb",
                        "CLEAR CACHE ON NEXT RESTART",
                        Color.White,
                        Color.White,
                        0.5f,
                        10,
                        new Vector4(10),
                        IconButton.ContentAlignment.Center,
                        CustomColors.Accent_Orange,
                        CustomColors.Accent_Orange,
                        true,
                        true);
                }
            }
        }

        /// <summary>
        /// The numeric field handlers share one pattern. Each records its field in
        /// LastPressedButton and opens the numbers-only keyboard, passing the field's current text
        /// as the starting input. KeyBoardCallBack then validates and stores the value.
        /// </summary>
        private void OnMaxProbationCountClick(Keys K)
        {
            if (_SystemConfigCopy != null)
            {
                _SelectionMade = false;

                LastPressedButton = TextButtons.MaxProbationCount;
                keyboard.ShowKeyBoard(this.KeyBoardCallBack,
                    TextBoxButtons[(int)TextButtons.MaxProbationCount],
                    TextBoxButtons[(int)TextButtons.MaxProbationCount],
                    "Max Probation Count",
                    "Enter the maximum amount of times a file can be put on probation before being jailed.",
                    TextBoxButtons[(int)TextButtons.MaxProbationCount].Text,
                    string.Empty,
                    KeyboardTypes.PopupNumbersOnly);
            }
        }
        private void OnProbationTimeClick(Keys K)
        {
            if (_SystemConfigCopy != null)
            {
                _SelectionMade = false;

                LastPressedButton = TextButtons.ProbationTime;
                keyboard.ShowKeyBoard(this.KeyBoardCallBack,
                    TextBoxButtons[(int)TextButtons.ProbationTime],
                    TextBoxButtons[(int)TextButtons.ProbationTime],
                    "Probation Time",
                    "Enter the time in minutes a file is put on probation after failing (won't try again until timer is up)",
                    TextBoxButtons[(int)TextButtons.ProbationTime].Text,
                    string.Empty,
                    KeyboardTypes.PopupNumbersOnly);

            }
        }
        private void OnJailTimeClick(Keys K)
        {
            if (_SystemConfigCopy != null)
            {
                _SelectionMade = false;

                LastPressedButton = TextButtons.JailTime;
                keyboard.ShowKeyBoard(this.KeyBoardCallBack,
                    TextBoxButtons[(int)TextButtons.JailTime],
                    TextBoxButtons[(int)TextButtons.JailTime],
                    "Jail Time",
                    "Enter the time (in minutes) that a file is jailed from attempting to be downloaded after it reaches max probation count.",
                    TextBoxButtons[(int)TextButtons.JailTime].Text,
                    string.Empty,
                    KeyboardTypes.PopupNumbersOnly);

            }
        }
        private void OnHttpFailureTimeoutClick(Keys K)
        {
            if (_SystemConfigCopy != null)
            {
                _SelectionMade = false;

                LastPressedButton = TextButtons.HttpFailureTimeout;
                keyboard.ShowKeyBoard(this.KeyBoardCallBack,
                    TextBoxButtons[(int)TextButtons.HttpFailureTimeout],
                    TextBoxButtons[(int)TextButtons.HttpFailureTimeout],
                    "Http Failure Timeout",
                    "Enter the maximum time (in seconds) that a resource will wait for a response from a http web server before giving up",
                    TextBoxButtons[(int)TextButtons.HttpFailureTimeout].Text,
                    string.Empty,
                    KeyboardTypes.PopupNumbersOnly);

            }
        }

        private void OnConcurrentDownloadsClick(Keys K)
        {
            if (_SystemConfigCopy != null)
            {
                _SelectionMade = false;

                LastPressedButton = TextButtons.MaxConcurrentDownloads;
                keyboard.ShowKeyBoard(this.KeyBoardCallBack,
                    TextBoxButtons[(int)TextButtons.MaxConcurrentDownloads],
                    TextBoxButtons[(int)TextButtons.MaxConcurrentDownloads],
                    "Max Concurrent Downloads",
                    "Enter maximum number of files that can be downloaded at the same time.",
                    TextBoxButtons[(int)TextButtons.MaxConcurrentDownloads].Text,
                    string.Empty,
                    KeyboardTypes.PopupNumbersOnly);

            }
        }
        /// <summary>
        /// Opens the keyboard without checking _SystemConfigCopy. KeyBoardCallBack still ignores
        /// the input if the copy is null.
        /// </summary>
        private void OnUpdateExpirationClick(Keys X)
        {
            _SelectionMade = false;

            LastPressedButton = TextButtons.UpdateExpiration;
            keyboard.ShowKeyBoard(this.KeyBoardCallBack,
                TextBoxButtons[(int)TextButtons.UpdateExpiration],
                TextBoxButtons[(int)TextButtons.UpdateExpiration],
                "Update Expiration",
                "The number of minutes before a file stops updating after not being requested at least once.",
                TextBoxButtons[(int)TextButtons.UpdateExpiration].Text,
                string.Empty,
                KeyboardTypes.PopupNumbersOnly);
        }
        private void OnCleanupIntervalClick(Keys A)
        {
            _SelectionMade = false;

            LastPressedButton = TextButtons.CleanupInterval;
            keyboard.ShowKeyBoard(this.KeyBoardCallBack,
                TextBoxButtons[(int)TextButtons.CleanupInterval],
                TextBoxButtons[(int)TextButtons.CleanupInterval],
                "Cleanup Interval",
                "Minutes before the removal of no longer needed resources.",
                TextBoxButtons[(int)TextButtons.CleanupInterval].Text,
                string.Empty,
                KeyboardTypes.PopupNumbersOnly);
        }

        /// <summary>
        /// Path entry uses the PopupDomain keyboard type instead of numbers-only, since a path
        /// contains letters and separators.
        /// </summary>
        private void OnEditPathTextBoxClick(Keys a)
        {
            _SelectionMade = false;

            LastPressedButton = TextButtons.EditPath;
            keyboard.ShowKeyBoard(KeyBoardCallBack,
                TextBoxButtons[(int)TextButtons.EditPath],
                TextBoxButtons[(int)TextButtons.EditPath],
                "Edit Path",
                "The path to the main Application folder for stored data.",
                TextBoxButtons[(int)TextButtons.EditPath].Text,
                string.Empty,
                KeyboardTypes.PopupDomain);
        }
        private void OnLingerClick(Keys A)
        {
            _SelectionMade = false;

            LastPressedButton = TextButtons.Linger;
            keyboard.ShowKeyBoard(this.KeyBoardCallBack,
                TextBoxButtons[(int)TextButtons.Linger],
                TextBoxButtons[(int)TextButtons.Linger],
                "Linger",
                "Number of minutes a file should be preserved after an update to prevent modification/removal.",
                TextBoxButtons[(int)TextButtons.Linger].Text,
                string.Empty,
                KeyboardTypes.PopupNumbersOnly);
        }

        /// <summary>
        /// Advances the toggle to its next storage option. Nothing is written to the config copy
        /// here; the displayed text is read back when the menu saves or exits.
        /// </summary>
        private void OnFilePreferenceClicked(Keys a)
        {
            if (TextBoxButtons != null)
            {
                LastPressedButton = TextButtons.FilePreference;
                if ((int)TextButtons.FilePreference < TextBoxButtons.Count && TextBoxButtons[(int)TextButtons.FilePreference] is ToggleOptionsFieldButton)
                {
                    (TextBoxButtons[(int)TextButtons.FilePreference] as ToggleOptionsFieldButton).ToggleSelectedOption();
                }
            }
        }

        /// <summary>
        /// Saves the current file storage preference selected from the text boxes
        /// </summary>
        private void SaveStoragePreferences()
        {
            // Use the preferences service
            if (TextBoxButtons != null && TextBoxButtons.Count > 0 && TextBoxButtons.Count > (int)TextButtons.FilePreference)
            {
                // Whatever text the toggle shows is written under "LAST_KNOWN_STORAGE_PREFERENCE"
                // in the default shared preferences. Any exception while editing or committing is
                // caught and dropped, so a failed write leaves the previous stored value.
                InputFieldButton fileStorageButton = TextBoxButtons[(int)TextButtons.FilePreference];
                if (fileStorageButton != null)
                {
                    ISharedPreferences prefs = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Game.Activity.ApplicationContext);
                    try
                    {
                        ISharedPreferencesEditor editor = prefs.Edit();
                        editor.PutString("LAST_KNOWN_STORAGE_PREFERENCE", fileStorageButton.Text);
                        editor.Commit();
                    }
                    catch (Exception)
                    {
                        // Catch any errors trying to save
                    }
                }
            }
        }

        /// <summary>
        /// Populates the File Storage Preferences text box based on what the current setting is for the system config
        /// </summary>
        private void SetInitialFilePreferencesTextBox()
        {
            // Selects the toggle option whose name matches the stored preference, which is Best
            // when nothing valid is stored.
            if (TextBoxButtons != null && TextBoxButtons.Count > 0 && TextBoxButtons.Count > (int)TextButtons.FilePreference)
            {
                ToggleOptionsFieldButton fileStorageButton = TextBoxButtons[(int)TextButtons.FilePreference] as ToggleOptionsFieldButton;
                if (fileStorageButton != null)
                {
                    fileStorageButton.SetSelectedOption(GetFileStoragePreference().ToString());
                }
            }
        }

        /// <summary>
        /// Gets the current setting that is stored in the file storage preferences
        /// text box on the cached resource menu
        /// </summary>
        /// <returns></returns>
        private CommonShared.SystemConfig.StoragePreferences GetCurrentTextBoxFileStoragePreference()
        {
            // Returns the enum parsed from the toggle's text. Best is returned only when the
            // toggle button cannot be found.
            CommonShared.SystemConfig.StoragePreferences prefResults = CommonShared.SystemConfig.StoragePreferences.Best;
            if (TextBoxButtons != null && TextBoxButtons.Count > 0 && TextBoxButtons.Count > (int)TextButtons.FilePreference)
            {
                ToggleOptionsFieldButton fileStorageButton = TextBoxButtons[(int)TextButtons.FilePreference] as ToggleOptionsFieldButton;
                if (fileStorageButton != null)
                {
                    Enum.TryParse(fileStorageButton.Text, out prefResults);
                }
            }
            return prefResults;
        }

        /// <summary>
        /// Gets the actual file storage preference that the app should be using
        /// </summary>
        /// <returns></returns>
        private CommonShared.SystemConfig.StoragePreferences GetFileStoragePreference()
        {
            // Reads the preference from the ISharedPreferences service in the global container. If
            // the service is missing, GetString is not called, parsing null fails, and Best is
            // returned. If reading throws, the error is logged and the key is removed so the next
            // read falls back to Best.
            CommonShared.SystemConfig.StoragePreferences prefResults = CommonShared.SystemConfig.StoragePreferences.Best;

            var prefs = RENRORIX.GlobalServicesHelper.GlobalServiceContainer?.GetService<ISharedPreferences>();
            try
            {
                CommonShared.SystemConfig.StoragePreferences prefValueRetrieved;
                // Read prefs
                if (Enum.TryParse<CommonShared.SystemConfig.StoragePreferences>(prefs?.GetString("LAST_KNOWN_STORAGE_PREFERENCE", null), out prefValueRetrieved))
                {
                    prefResults = prefValueRetrieved;
                }
            }
            catch (Exception ex)
            {
                _Log?.Error(ex);
                // Must have some issue with this value, clear it, so defaults to Best later on
                ISharedPreferencesEditor edit = prefs?.Edit();
                edit?.Remove("LAST_KNOWN_STORAGE_PREFERENCE");
                edit?.Commit();
            }
            return prefResults;
        }

        #region Edit Menu Buttons
        /// <summary>
        /// Validates and applies the edit field. A value that differs, ignoring case, from the
        /// original entry is rejected if it matches the preferred path or any alternate path.
        /// Otherwise the value replaces the preferred path when that was the edited entry, replaces
        /// the first alternate that equals the edited entry exactly, or is appended as a new
        /// alternate. On success the view returns to main. On error it stays in the edit view with
        /// the message shown.
        /// </summary>
        private void OnEditDonePressed(Keys A)
        {
            string err = string.Empty;
            string newEntryValue = TextBoxButtons[(int)TextButtons.EditPath].Text;

            if (_LocalPathsFile != null)
            {
                if (!newEntryValue.Equals(_EntryBeingEdited, StringComparison.InvariantCultureIgnoreCase)
                    && _LocalPathsFile != null)
                {
                    List<string> pathsToCheck = new List<string>();
                    pathsToCheck.Add(_LocalPathsFile.PreferredSystemConfigPath);
                    if (_LocalPathsFile.AltConfigPaths != null && _LocalPathsFile.AltConfigPaths.Count > 0)
                    {
                        pathsToCheck.AddRange(_LocalPathsFile.AltConfigPaths);
                    }

                    foreach (string entry in pathsToCheck)
                    {
                        if (entry.Equals(newEntryValue, StringComparison.InvariantCultureIgnoreCase))
                        {
                            err = "This entry already exists. Hit cancel or change the path.";
                            break;
                        }
                    }
                }

                // Save off value
                if (string.IsNullOrEmpty(err))
                {
                    bool addNewEntry = false;
                    // This comparison is case-sensitive, unlike the duplicate check above. While
                    // adding, _EntryBeingEdited is empty, so the preferred path matches only if it
                    // is empty too.
                    if (_LocalPathsFile.PreferredSystemConfigPath == _EntryBeingEdited)
                    {
                        _LocalPathsFile.PreferredSystemConfigPath = newEntryValue;
                    }
                    else
                    {
                        // Counts up to the index of the first alternate equal to the edited entry.
                        // If none matches, the loop ends with matchFound false and the value is
                        // appended below. For example, editing "/b" in ["/a","/b"] stops at index
                        // 1.
                        int itemToUpdate = 0;
                        bool matchFound = false;
                        foreach (string path in _LocalPathsFile.AltConfigPaths)
                        {
                            if (path.Equals(_EntryBeingEdited))
                            {
                                matchFound = true;
                                break;
                            }
                            itemToUpdate++;
                        }

                        if (matchFound)
                        {
                            _LocalPathsFile.AltConfigPaths[itemToUpdate] = newEntryValue;
                        }
                        else
                            addNewEntry = true; // We must of been adding a new file and not editing an exist line. Add new line
                    }

                    if (addNewEntry == true && _LocalPathsFile.AltConfigPaths != null)
                    {
                        _LocalPathsFile.AltConfigPaths.Add(newEntryValue);
                    }

                    // Marks the paths copy as changed so that leaving triggers the save prompt and
                    // saving writes the file and asks for a restart.
                    _PathsFileChanged = true;
                    PopulateButtonsAndData();

                    // Return to previous menu
                    SetVisibleView(Views.MAIN);
                }
            }
            else
            {
                SetVisibleView(Views.MAIN);
            }
            // Runs after any view switch, because SetVisibleView clears the error text. An empty
            // err clears the label, and a duplicate message stays on screen.
            SetErrorText(err);
        }
        /// <summary>
        /// Leaves the paths copy untouched. Switching to main clears _EntryBeingEdited and
        /// refreshes the lists.
        /// </summary>
        private void OnEditCancelPressed(Keys a)
        {
            SetErrorText(string.Empty);
            PopulateButtonsAndData();
            SetVisibleView(Views.MAIN);
        }
        #endregion
        /// <summary>
        /// Finds the row whose option was just pressed and moves its path one place earlier. If no
        /// row reports a press, nothing moves.
        /// </summary>
        private void OnMovePathUpClick(Keys A)
        {
            string val = string.Empty;
            bool foundVal = false;
            foreach (AdvancedIconButton btn in _CheckList.GetAllNonHeaderDropDownItems())
            {
                if (btn.WasOptionPressed())
                {
                    val = btn.Button_Text;
                    foundVal = true;
                    break;
                }
            }

            if (foundVal)
            {
                MovePathsListItem(val, -1);
            }
        }

        /// <summary>
        /// Same as moving up, with an offset of +1, so the path moves one place later in the load
        /// order.
        /// </summary>
        private void OnMovePathDownClick(Keys A)
        {

            string val = string.Empty;
            bool foundVal = false;
            foreach (AdvancedIconButton btn in _CheckList.GetAllNonHeaderDropDownItems())
            {
                if (btn.WasOptionPressed())
                {
                    val = btn.Button_Text;
                    foundVal = true;
                    break;
                }
            }

            if (foundVal)
            {
                MovePathsListItem(val, 1);
            }
        }
        /// <summary>
        /// Remembers the row's text as the entry being edited and copies it into the edit field
        /// before switching views. The order matters: SetVisibleView(EDIT) keeps _EntryBeingEdited,
        /// while switching to main would clear it.
        /// </summary>
        private void OnEditPathClick(Keys a)
        {
            AdvancedIconButton activeBtn = null;
            foreach (AdvancedIconButton btn in _CheckList.GetAllNonHeaderDropDownItems())
            {
                if (btn.WasOptionPressed())
                {
                    activeBtn = btn;
                    break;
                }
            }

            if (activeBtn != null)
            {
                _EntryBeingEdited = activeBtn.Button_Text;
                TextBoxButtons[(int)TextButtons.EditPath].Text = activeBtn.Button_Text;
                SetVisibleView(Views.EDIT);
            }
        }

        /// <summary>
        /// Finds the pressed row's path and removes its first case-insensitive match from the
        /// combined list, where the preferred path comes first and the alternates follow. Deletion
        /// is refused when only one path remains. Removing index 0 promotes the first alternate;
        /// for example, deleting "/a" from ["/a","/b","/c"] leaves preferred "/b" and alternates
        /// ["/c"].
        /// </summary>
        private void OnDeletePathClick(Keys a)
        {
            string val = string.Empty;
            foreach (AdvancedIconButton btn in _CheckList.GetAllNonHeaderDropDownItems())
            {
                if (btn.WasOptionPressed())
                {
                    val = btn.Button_Text;
                    break;
                }
            }

            // Find item to delete
            int itemToDelete = 0;
            bool matchFound = false;
            List<string> totalList = new List<string>();
            totalList.Add(_LocalPathsFile.PreferredSystemConfigPath);
            if (_LocalPathsFile.AltConfigPaths != null && _LocalPathsFile.AltConfigPaths.Count > 0)
                totalList.AddRange(_LocalPathsFile.AltConfigPaths);

            foreach (string path in totalList)
            {
                if (path.Equals(val, StringComparison.InvariantCultureIgnoreCase))
                {
                    matchFound = true;
                }
                // The index stops growing at the first match, so it points at that entry. If
                // nothing matches it ends equal to the list length and the condition below rejects
                // the delete.
                if (!matchFound)
                    itemToDelete++;
            }

            if (matchFound && totalList.Count > itemToDelete && totalList.Count > 1 && itemToDelete > -1)
            {
                totalList.RemoveAt(itemToDelete);
                TransferNewListToPaths(totalList);
                PopulateButtonsAndData();
            }
        }

        /// <summary>
        /// Copies the chosen device root into the edit field and opens the edit view.
        /// _EntryBeingEdited is still empty from the main view, so Edit Done appends the result as
        /// a new alternate path.
        /// </summary>
        private void OnCreateFromDeviceClick(Keys a)
        {
            string val = string.Empty;
            foreach (AdvancedIconButton btn in _PossibleDeviceList.GetAllNonHeaderDropDownItems())
            {
                if (btn.WasOptionPressed())
                {
                    val = btn.Button_Text;
                    break;
                }
            }

            TextBoxButtons[(int)TextButtons.EditPath].Text = val;

            // Display Edit Menu
            SetVisibleView(Views.EDIT);
        }

        /// <summary>
        /// Saves in a fixed order. The relevant cached fields go to the main config, which may flag
        /// a restart. Then comes the save, a fresh working copy and the storage preference write.
        /// The paths copy is written to disk and into the data store. A restart dialog opens if any
        /// step flagged one.
        /// </summary>
        private void OnSavePressed(Keys X)
        {
            _ShowWarningDialog = false;

            // Save off file storage preferences
            TransferRelevantSystemConfigInfo(_SystemConfigCopy, SystemCfgHandler.SystemConfigMain);
            SystemCfgHandler.SaveAndNotifyChanges();
            _SystemConfigCopy = SystemCfgHandler.GetNewWorkingCopy() as CommonShared.SystemConfig;
            SaveStoragePreferences();

            // A changed storage preference flags a restart, comparing the toggle text against the
            // snapshot taken on reload.
            if (_OriginalFilePreference != GetCurrentTextBoxFileStoragePreference())
            {
                _RequiresRestart = true;
            }

            GameInterface.MyInterface.ShowDataSavedToast();

            if (_PathsFileChanged)
            {
                _PathsFileChanged = false;
                // Save off paths and restart
                // Data Saver would save it off for us, but to speed save/restart process
                // For user being quick, save here..
                if (_LocalPathsFile != null)
                {
                    // Path.GetDirectoryName takes the parent of the preferred app directory. For
                    // example, "/x/y/App" gives "/x/y/Paths.xml".
                    string _LastKnownLocationPathsFile = Path.Combine(Path.GetDirectoryName(CommonShared.MiscUtilityFunctions.GetPreferredAppDirectory()), "Paths.xml");

                    _LocalPathsFile.Save(_LastKnownLocationPathsFile);

                    // New way to save data with new save architecture
                    if (_PluginServices != null && _PluginServices.GlobalServiceContainer != null && _PluginServices.GlobalServiceContainer.ContainsService(typeof(RENRORIX.Contracts.IDataStore)))
                    {
                        RENRORIX.Contracts.IDataStore dataStore = _PluginServices.GlobalServiceContainer.GetService(typeof(RENRORIX.Contracts.IDataStore)) as RENRORIX.Contracts.IDataStore;
                        if (dataStore != null)
                        {
                            RENRORIX.Contracts.IDSItem temp;
                            dataStore.GetItem("SystemPathsData", out temp, false);

                            if (temp != null && temp.Payload != null && temp.Payload is ContractsAndroid.IPaths)
                            {
                                // The stored item's payload is replaced by the local copy object
                                // itself, and only when an IPaths payload already exists.
                                temp.Payload = _LocalPathsFile;
                            }
                        }
                    }
                    _RequiresRestart = true;
                }
            }

            // Restart Game to allow Paths File change or Transfer mode,
            // Save Screen always pops asking to restart
            if (_RequiresRestart)
            {
                // The flag is cleared before any earlier dialog is disposed, so the new restart
                // dialog is the only one left with a live callback.
                _RequiresRestart = false;
                if (_WarningDialog != null)
                {
                    _WarningDialog.Visible = false;
                    _WarningDialog.Dispose();
                    _WarningDialog = null;
                }
                _WarningDialog = PopupWindowHelper.CreateRestartCancelWindow(this);
                _WarningDialog.Callback += this.RestartCallback;
                _WarningDialog.LoadContent();
                _WarningDialog.Show();

                // Tells ExitCallback that RestartCallback will decide how the menu closes.
                _ShowWarningDialog = true;
            }
        }

        /// <summary>
        /// Input from virtual operated keyboard
        /// </summary>
        private void KeyBoardCallBack()
        {
            // Hides the keyboard and stores the typed text in the field recorded by
            // LastPressedButton. Input is ignored when there is no working copy.
            keyboard.HideKeyBoard();
            bool skip = false;
            if (_SystemConfigCopy == null)
            {
                skip = true;
            }
            if (!skip)
            {
                switch (LastPressedButton)
                {
                    case TextButtons.MaxConcurrentDownloads:
                        string inputText = keyboard.InputString;
                        int intTest = 0;
                        // The four cached fields accept only whole numbers above zero; anything
                        // else, such as "0" or "abc", is dropped without a message. Only max
                        // concurrent downloads flags a restart, and only when the new text differs
                        // from the old one.
                        if (int.TryParse(inputText, out intTest) && intTest > 0)
                        {
                            string origValue = _SystemConfigCopy.CachedResourcesData.MaxConcurrentDownloads;
                            TextBoxButtons[(int)TextButtons.MaxConcurrentDownloads].Text = inputText;
                            _SystemConfigCopy.CachedResourcesData.MaxConcurrentDownloads = inputText;

                            if (!origValue.Equals(inputText))
                                _RequiresRestart = true;
                        }
                        break;
                    case TextButtons.UpdateExpiration:
                        inputText = keyboard.InputString;
                        intTest = 0;
                        if (int.TryParse(inputText, out intTest) && intTest > 0)
                        {
                            TextBoxButtons[(int)TextButtons.UpdateExpiration].Text = inputText;
                            _SystemConfigCopy.CachedResourcesData.UpdateExpiration = inputText;
                        }
                        break;
                    case TextButtons.CleanupInterval:
                        inputText = keyboard.InputString;
                        intTest = 0;
                        if (int.TryParse(inputText, out intTest) && intTest > 0)
                        {
                            TextBoxButtons[(int)TextButtons.CleanupInterval].Text = inputText;
                            _SystemConfigCopy.CachedResourcesData.CleanupInterval = inputText;
                        }
                        break;
                    case TextButtons.Linger:
                        inputText = keyboard.InputString;
                        intTest = 0;
                        if (int.TryParse(inputText, out intTest) && intTest > 0)
                        {
                            TextBoxButtons[(int)TextButtons.Linger].Text = inputText;
                            _SystemConfigCopy.CachedResourcesData.Linger = inputText;
                        }
                        break;
                    case TextButtons.EditPath:
                        // Path text is stored without validation. Checking happens later in
                        // OnEditDonePressed.
                        TextBoxButtons[(int)TextButtons.EditPath].Text = keyboard.InputString;
                        break;

                    case TextButtons.MaxProbationCount:
                        inputText = keyboard.InputString;
                        int serviceTest = 0;
                        // Max probation count must be a whole number above zero. Probation and
                        // jail time below accept zero. Failures show an error and leave the config
                        // copy unchanged.
                        if (int.TryParse(inputText, out serviceTest))
                        {
                            if (serviceTest > 0)
                            {
                                TextBoxButtons[(int)TextButtons.MaxProbationCount].Text = inputText;
                                _SystemConfigCopy.CachedResourcesData.MaxProbationCount = serviceTest;
                            }
                            else
                            {
                                SetErrorText("Value must be greater than 0.");
                            }
                        }
                        else
                        {
                            SetErrorText("Value must be a whole number.");
                        }
                        break;
                    case TextButtons.ProbationTime:
                        inputText = keyboard.InputString;
                        serviceTest = 0;
                        if (int.TryParse(inputText, out serviceTest))
                        {
                            if (serviceTest >= 0)
                            {
                                TextBoxButtons[(int)TextButtons.ProbationTime].Text = inputText;
                                _SystemConfigCopy.CachedResourcesData.ProbationTime = serviceTest;
                            }
                            else
                            {
                                SetErrorText("Value must be greater than or equal to 0.");
                            }
                        }
                        else
                        {
                            SetErrorText("Value must be a whole number.");
                        }
                        break;
                    case TextButtons.JailTime:
                        inputText = keyboard.InputString;
                        serviceTest = 0;
                        if (int.TryParse(inputText, out serviceTest))
                        {
                            if (serviceTest >= 0)
                            {
                                TextBoxButtons[(int)TextButtons.JailTime].Text = inputText;
                                _SystemConfigCopy.CachedResourcesData.JailTime = serviceTest;
                            }
                            else
                            {
                                SetErrorText("Value must be greater than or equal to 0.");
                            }
                        }
                        else
                        {
                            SetErrorText("Value must be a whole number.");
                        }
                        break;
                    case TextButtons.HttpFailureTimeout:
                        inputText = keyboard.InputString;
                        double httpTest = 0;
                        // The HTTP timeout is parsed as a double, so "2.5" is accepted. Negative
                        // values are rejected.
                        if (double.TryParse(inputText, out httpTest))
                        {
                            if (httpTest >= 0)
                            {
                                TextBoxButtons[(int)TextButtons.HttpFailureTimeout].Text = inputText;
                                _SystemConfigCopy.CachedResourcesData.HttpFailureTimeout = httpTest;
                            }
                            else
                            {
                                SetErrorText("Value must be greater than or equal to 0.");
                            }
                        }
                        else
                        {
                            SetErrorText("Value must be a whole number.");
                        }
                        break;
                }
            }

            // Cleared so that a later callback with no pending field changes nothing.
            LastPressedButton = TextButtons.NULL;
        }

        /// <summary>
        /// Handles the save/discard dialog. "Save" runs the full save and closes the menu only if
        /// no restart dialog was opened. "Discard" closes without saving, and the edits are dropped
        /// on the next reload. Any other text is only logged.
        /// </summary>
        private void ExitCallback(string btnText, int returnCode)
        {
            _Log.DebugFormat("ExitCallback, Return Code: {0}, button Text {1}", returnCode, btnText);

            if (string.Compare(btnText, "Save", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                _Log.Debug("Save Deployment Changes");
                this.OnSavePressed(Keys.Enter);

                // Check for restart, other callback will trigger menu exiting since restarting
                if (!_ShowWarningDialog)
                {
                    Exited = true;
                    _SelectionMade = false;
                    GameInterface.NavigationManager.RemoveMenu(this, false);
                }
            }
            else if (string.Compare(btnText, "Discard", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                _Log.Debug("Discard selected");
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
        /// Any non-negative return code ends the process through KillProcess with its restart flag
        /// set. A negative code closes the menu, and the changes stay saved.
        /// </summary>
        private void RestartCallback(string btnText, int returnCode)
        {
            _Log.DebugFormat("RestartCallback, Return Code: {0}, button text: {1}", returnCode, btnText);
            _Log.DebugFormat("Warning Dialog Done: return code: {0}", returnCode);
            if (returnCode >= 0)
            {
                _Log.Debug("restart app");
                CommonShared.MiscUtilityFunctions.KillProcess(_Log, true);
            }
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
        #endregion

        /// <summary>
        /// The save/discard/exit window
        /// </summary>
        private void ShowExitWarning()
        {
            // Any earlier dialog is hidden and disposed before the new one is created, so only one
            // ExitCallback subscription is live at a time.
            if (_WarningDialog != null)
            {
                _WarningDialog.Visible = false;
                _WarningDialog.Dispose();
                _WarningDialog = null;
            }
            _WarningDialog = PopupWindowHelper.CreateSaveDiscardWindow(this);
            _WarningDialog.Callback += this.ExitCallback;
            _WarningDialog.LoadContent();
            _WarningDialog.Show();
        }

        /// <summary>
        /// Transfers only relevant sections of the System Config
        /// </summary>
        /// <param name="fromSys"></param>
        /// <param name="toSys"></param>
        private void TransferRelevantSystemConfigInfo(CommonShared.SystemConfig fromSys, CommonShared.SystemConfig toSys)
        {
            // Copies only the cached-resource settings from the working copy to the target. The
            // four cached string fields are copied every time without flagging a restart. Each
            // failure setting flags a restart only when its value changed. A pending cache clear
            // also flags a restart.
            if (fromSys == null || toSys == null)
            {
                return;
            }

            toSys.CachedResourcesData.MaxConcurrentDownloads = fromSys.CachedResourcesData.MaxConcurrentDownloads;
            toSys.CachedResourcesData.UpdateExpiration = fromSys.CachedResourcesData.UpdateExpiration;
            toSys.CachedResourcesData.CleanupInterval = fromSys.CachedResourcesData.CleanupInterval;
            toSys.CachedResourcesData.Linger = fromSys.CachedResourcesData.Linger;

            if (toSys.CachedResourcesData.MaxProbationCount != fromSys.CachedResourcesData.MaxProbationCount)
            {
                toSys.CachedResourcesData.MaxProbationCount = fromSys.CachedResourcesData.MaxProbationCount;
                _RequiresRestart = true;
            }
            if (toSys.CachedResourcesData.ProbationTime != fromSys.CachedResourcesData.ProbationTime)
            {
                toSys.CachedResourcesData.ProbationTime = fromSys.CachedResourcesData.ProbationTime;
                _RequiresRestart = true;
            }
            if (toSys.CachedResourcesData.JailTime != fromSys.CachedResourcesData.JailTime)
            {
                toSys.CachedResourcesData.JailTime = fromSys.CachedResourcesData.JailTime;
                _RequiresRestart = true;
            }
            if (toSys.CachedResourcesData.HttpFailureTimeout != fromSys.CachedResourcesData.HttpFailureTimeout)
            {
                toSys.CachedResourcesData.HttpFailureTimeout = fromSys.CachedResourcesData.HttpFailureTimeout;
                _RequiresRestart = true;
            }

            toSys.CachedResourcesData.ClearCacheMapOnNextRun = fromSys.CachedResourcesData.ClearCacheMapOnNextRun;
            // OR-ing keeps a restart already flagged by an earlier field, and adds one whenever a
            // clear is scheduled.
            _RequiresRestart |= toSys.CachedResourcesData.ClearCacheMapOnNextRun;
        }

        /// <summary>
        /// Moves the specified paths list item (from the check list) up or down
        /// If value goes out of bounds, state will not change
        /// </summary>
        /// <param name="itemValue">Item to move, expects unique entry in list</param>
        /// <param name="offsetValue">Will move based on offset value from the current index</param>
        private void MovePathsListItem(string itemValue, int offsetValue)
        {
            // Works only when the paths copy has at least one alternate path. The list is rebuilt
            // from the check list's display order, so index 0 is the preferred path. For example,
            // moving "/b" up in ["/a","/b","/c"] swaps indexes 1 and 0, and "/b" becomes the
            // preferred path.
            if (_LocalPathsFile != null && _LocalPathsFile.AltConfigPaths.Count > 0)
            {
                // Find entry
                int currentIndex = 0;
                bool matchFound = false;
                List<string> totalList = new List<string>();
                foreach (AdvancedIconButton btn in _CheckList.GetAllNonHeaderDropDownItems())
                {
                    totalList.Add(btn.Button_Text);
                    if (btn.Button_Text.Equals(itemValue, StringComparison.InvariantCultureIgnoreCase))
                    {
                        matchFound = true;
                    }
                    // Stops counting at the first case-insensitive match. If there is none, the
                    // index equals the list count and SwapListItems rejects it.
                    if (!matchFound)
                        currentIndex++;
                }
                if (totalList.Count > 1)
                {
                    // An out-of-range target, such as moving the first entry up to -1, leaves the
                    // order unchanged. The list is still written back by TransferNewListToPaths,
                    // which sets _PathsFileChanged.
                    SwapListItems(ref totalList, currentIndex, currentIndex + offsetValue);

                    TransferNewListToPaths(totalList);
                }
                PopulateButtonsAndData();
            }
        }

        /// <summary>
        /// Swap list items in the paths list
        /// </summary>
        /// <param name="list"></param>
        /// <param name="index1"></param>
        /// <param name="index2"></param>
        private void SwapListItems(ref List<string> list, int index1, int index2)
        {

            // Swaps only when both indexes are within range and distinct. Otherwise the list is
            // left as it is and the changed flag stays untouched.
            if (list != null && list.Count > 1 && index1 != index2 && index1 < list.Count && index1 >= 0 && index2 < list.Count && index2 >= 0)
            {
                string temp = list[index1];
                list[index1] = list[index2];
                list[index2] = temp;
                _PathsFileChanged = true;
            }
        }

        /// <summary>
        /// Takes the new list of paths (with new ordering) and transfers the items to the current
        /// local paths file
        /// </summary>
        /// <param name="totalList"></param>
        private void TransferNewListToPaths(List<string> totalList)
        {
            // Index 0 becomes the preferred path and the rest become the alternates. The passed
            // list loses its first item and is assigned as the alternate list itself, so the
            // caller's list changes. With one entry, the alternates become a new empty list.
            if (totalList != null && totalList.Count > 0 && _LocalPathsFile != null)
            {
                _LocalPathsFile.PreferredSystemConfigPath = totalList[0];
                if (totalList.Count > 1)
                {
                    totalList.RemoveAt(0);
                    _LocalPathsFile.AltConfigPaths = totalList;
                }
                else
                    _LocalPathsFile.AltConfigPaths = new List<string>();

                _PathsFileChanged = true;
            }
        }
    }
}
