/*
 * A menu screen for viewing and editing the plugin list stored in PluginList.xml in the system
 * config's plugin directory. Two lists are loaded from that file: a working list that every edit
 * changes in memory, and a baseline that CheckPluginListForChange compares against to spot unsaved
 * changes. The Main view shows a scrolling list of plugin buttons, coloured by status, with a
 * colour key beside it. The Edit view shows a name field, a friendly-name field and two True/False
 * toggles for the plugin that is selected. Presses on a plugin, its pencil option or its trash
 * option resolve the button text to a plugin through GetDLLName and set the shared
 * _SelectedPlugin. The edit, done, cancel and delete handlers then act on that plugin. Saving
 * writes the file, refreshes the baseline and offers a restart. The back button offers Save or
 * Discard when the working list differs from the baseline.
 */
namespace SystemConfig
{
    #region Using Statements
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common.Engine;
    using Common.MenuCreation;
    using CommonShared;
    using log4net;
    using RENRORIX;
    using RENRORIX.Component;
    using RENRORIX.Contracts;
    using RENRORIX.Engine;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using ContentItem = RENRORIX.ContentItem;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Input.Touch;
    #endregion

    public class PluginListMenu : MenuBase
    {
        #region Enumerations
        /// <summary>
        /// None is the default value of _activeView, so the constructor's first SetActiveView(Main)
        /// counts as a change and applies visibility.
        /// </summary>
        private enum MenuViews { None, Main, Edit }

        /// <summary>
        /// Each value indexes TextBoxButtons: Name 0, FriendlyName 1, Status 2, ShowInMenu 3.
        /// TOTALTEXTBUTTONS equals the count, 4, and NULL (-1) means no field is waiting for
        /// keyboard text.
        /// </summary>
        private enum Inputs { NULL = -1, Name, FriendlyName, Status, ShowInMenu, TOTALTEXTBUTTONS }
        #endregion

        #region Fields
        /// <summary>
        /// The Status and ShowInMenu slots hold ToggleOptionsFieldButton instances, and the
        /// handlers cast them back to that type. The list starts with capacity 4 but holds no items
        /// until the constructor adds four nulls.
        /// </summary>
        private List<RENRORIX.InputFieldButton> TextBoxButtons = new List<RENRORIX.InputFieldButton>(4);

        /// <summary>
        /// Labels are appended in creation order, so the constructor picks the newest ones with
        /// Count - 1 and Count - 2 to place them in a view.
        /// </summary>
        private List<ContentItem.TextComponent> Lbls = new List<ContentItem.TextComponent>();

        /// <summary>
        /// Flipped by Show All. When false, SetUpPluginsInList lists only plugins whose ShowInMenu
        /// is true.
        /// </summary>
        private bool _ShowHidden;

        /// <summary>
        /// Used for FullPluginConfigDirectory, which locates PluginList.xml for every load and
        /// save. It is replaced with a fresh working copy on each reload.
        /// </summary>
        private CommonShared.SystemConfig _SystemConfigCopy;

        /// <summary>
        /// One popup slot is shared by the save/discard exit dialog and the restart dialog. Any
        /// previous dialog is hidden and disposed before a new one takes its place.
        /// </summary>
        private PopupWindow _WarningDialog;

        private MenuViews _activeView;

        private Common.MenuCreation.ScrollingDropDown _PluginList;

        private Common.MenuCreation.IconButton _SaveButton;

        /// <summary>
        /// Components shown only in the Main view; SetActiveView sets their visibility as a group.
        /// </summary>
        private List<ScreenComponent> View_Main = new List<ScreenComponent>();

        /// <summary>
        /// Components shown only in the Edit view: the four fields, their labels, and the Done and
        /// Cancel buttons.
        /// </summary>
        private List<ScreenComponent> View_Edit = new List<ScreenComponent>();

        private PanelScaler _MainPanel;

        private PanelScaler _Legend;

        /// <summary>
        /// The entry in the working list that the Done and Cancel handlers change in place. Because
        /// it is that list's own entry, a change shows in the list and in the change check without
        /// a copy step.
        /// </summary>
        private IPluginInfo _SelectedPlugin;

        /// <summary>
        /// The drop-down item size is cached in the constructor so CreatePlugin gives each plugin
        /// button the list's item size.
        /// </summary>
        private Vector2 _PluginSize = Vector2.Zero;

        /// <summary>
        /// The button drawn in selectedColor; UpdateButtonColorsByStatus compares each button to
        /// this reference.
        /// </summary>
        private Common.MenuCreation.IconButton _SelectedPluginButton;

        private VirtualKeyboard keyboard;

        /// <summary>
        /// Tells KeyBoardCallBack which field gets the typed text. It is set before the keyboard
        /// opens and reset to NULL after the callback.
        /// </summary>
        private Inputs LastPressedButton = Inputs.NULL;

        /// <summary>
        /// The four colours below are used both by the legend labels and by the plugin buttons, so
        /// the key always matches the list.
        /// </summary>
        private Color enabledColor = CustomColors.LightColor(CustomColors.Info);

         private Color disabledColor = CustomColors.LightColor(CustomColors.Warning);

         private Color notLoaded = CustomColors.LightColor(CustomColors.Error);

         private Color selectedColor = CustomColors.LightColor(CustomColors.Success);

        /// <summary>
        /// The working plugin list that every edit, add and delete changes. Only SavePluginList
        /// writes it to disk.
        /// </summary>
        private PluginList _PluginLoader;

        /// <summary>
        /// The baseline loaded from the same file. It is reloaded after each save so the next
        /// change check compares against what was just written.
        /// </summary>
        private PluginList _PluginLoaderOriginal;

        /// <summary>
        /// Error line across the bottom of the screen. It is in neither view list, so it stays
        /// visible in both views.
        /// </summary>
        private ContentItem.TextComponent _ErrorMessage;

        /// <summary>
        /// OldEdit_Name, OldEdit_FriendlyName, _OldShowInMenu and OldEdit_Status hold the selected
        /// plugin's values from when editing began. OnEditCancelPressed writes them back.
        /// OldEdit_Name keeps the full DLLName, while the Name field shows it without its
        /// extension.
        /// </summary>
        private string OldEdit_Name = string.Empty;

        private string OldEdit_FriendlyName = string.Empty;

        private bool _OldShowInMenu;

        /// <summary>
        /// True while the Edit view is showing an entry just added by NEW. Cancel then deletes the
        /// entry instead of restoring old values.
        /// </summary>
        private bool wasNewCreated;

        private bool OldEdit_Status;
        #endregion

        #region Constructors
        /// <summary>
        /// Builds every component once, in order: panels, Save, headers, NEW and Show All, the
        /// plugin list, the edit fields, Done and Cancel, the error line and the legend. It then
        /// registers the field buttons, lays everything out for the current orientation and
        /// switches to the Main view.
        /// </summary>
        public PluginListMenu(IPluginServices serviceContainer, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel) : base(serviceContainer, parentScreen, contentManager, panel, "Plugin List Menu", 1920, 1080, true)
        {
            this.MenuBackgroundColor = CustomColors.Background_Light;
            this._CustomExitLogic = true;
            // The working copy is cast to SystemConfig so its plugin config directory can locate
            // PluginList.xml.
            this._SystemConfigCopy = SystemCfgHandler.GetNewWorkingCopy() as CommonShared.SystemConfig;

            // The same file is loaded twice. The second load is the baseline that
            // CheckPluginListForChange compares the edited first one against.
            this._PluginLoader = PluginList.LoadPluginList(System.IO.Path.Combine(this._SystemConfigCopy.FullPluginConfigDirectory, "PluginList.xml"));
            this._PluginLoaderOriginal = PluginList.LoadPluginList(System.IO.Path.Combine(this._SystemConfigCopy.FullPluginConfigDirectory, "PluginList.xml"));

            // The menu's own panel is replaced by a full 1920x1080 panel, which is the parent of
            // the Save button and header labels.
            this._Panel = new PanelScaler(parentScreen, this._ContentManager, this.Scaler as PanelScaler, "Plugin List Config Menu", 1920, 1080);
            this.keyboard = new VirtualKeyboard(this._Engine.MainAppScreen, this._ContentManager, this._Engine.MainAppScreen);

            // An 800x680 centre panel holds the headers, list, buttons and edit fields.
            // CalculateRotatedPositions centres it horizontally.
            this._MainPanel = new PanelScaler(this, this._ContentManager, this.Panel, "Plugin Menu - Center Panel", 800, 680);
            this._MainPanel.Depth = 0f;
            
            this._Legend = new PanelScaler(this, this._ContentManager, this.Panel, "Plugin Menu - Legend Panel", 400, 400);
            
            // Four nulls raise Count to 4 so the indexed assignments below are valid. Setting
            // index 0 of an empty list would throw ArgumentOutOfRangeException even with capacity
            // 4.
            for (int i = 0; i < 4; i++)
            {
                this.TextBoxButtons.Add(null);
            }

            // The Save button sits just below the header at the right edge.
            // CalculateRotatedPositions recomputes this from the header height for the current
            // orientation.
            Vector2 headerSize = GameInterface.MainMenuHeader.GetHeaderSize(this._InPortraitMode);

            this._SaveButton = new IconButton("SAVE", this, this._ContentManager, this.Panel, new Vector2(headerSize.X - StyleSettings.UtilityButton_Margin - StyleSettings.UtilityButton_Size.X, headerSize.Y + StyleSettings.UtilityButton_Margin), StyleSettings.UtilityButton_Size.X, StyleSettings.UtilityButton_Size.Y, ButtonBase.OSButtonState.ENABLED, ButtonBase.ButtonType.ClickOnly, GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture);
            this._SaveButton.SetUpButton("icon-save.xnb", "SAVE", StyleSettings.UtilityButton_ContentColor, StyleSettings.UtilityButton_ContentColor, StyleSettings.UtilityButton_TextHeightScale, StyleSettings.UtilityButton_IconGap, StyleSettings.UtilityButton_Padding, IconButton.ContentAlignment.Center, Color.White, StyleSettings.UtilityButton_DownColor, true, true);
            this._SaveButton.OnButtonReleased = OnSavePressed;
            this.View_Main.Add(this._SaveButton);

            this.Lbls.Add(this.CreateNewLabel(this._MainPanel, Vector2.Zero, 800, StyleSettings.Font_HeaderSize, "Plugin List", CenterMode.None, CustomColors.Header_Color, true, false, true));
            this.Lbls.Add(this.CreateNewLabel(this._MainPanel, new Vector2(0, StyleSettings.Font_HeaderSize), 800, StyleSettings.Font_SubHeaderSize, "Modify the list of plugins. Changes will take effect after a reset.", CenterMode.None, CustomColors.Sub_Header_Color, true, false, true));
            // The subheader is the last label added (Count - 1) and the header is the one before
            // it (Count - 2).
            this.View_Main.Add(this.Lbls[this.Lbls.Count - 1]);
            this.View_Main.Add(this.Lbls[this.Lbls.Count - 2]);

            // One bordered 110x46 texture serves all four button states of both NEW and Show All.
            Texture2D create = RoundedRectangle.CreateBorderedRectangle(_Engine.GraphicsDevice, 110, 46, 2, 1, CustomColors.DarkenColor(CustomColors.Info, 1f), CustomColors.Info);
            // X = 690 = 800 - 110 puts NEW flush with the centre panel's right edge. Show All at
            // 560 sits 20 pixels to its left.
            var createPlugin = new IconButton("New Deployment", this, this._ContentManager, this._MainPanel, new Vector2(690, 0), 110, 46, ButtonBase.OSButtonState.ENABLED, ButtonBase.ButtonType.ClickOnly, create, create, create, create);
            createPlugin.SetUpButton("icon-plus.xnb", "NEW", Color.White, Color.White, 0.5f, 10, new Vector4(10f), IconButton.ContentAlignment.Center, Color.White, CustomColors.DarkenColor(Color.White));
            createPlugin.OnButtonReleased = OnCreateNewPressed;
            createPlugin.AddComponent(this);
            this.View_Main.Add(createPlugin);

            var showAll = new IconButton("Show All", this, this._ContentManager, this._MainPanel, new Vector2(560, 0), 110, 46, ButtonBase.OSButtonState.ENABLED, ButtonBase.ButtonType.ClickOnly, create, create, create, create);
            showAll.SetUpButton("icon-plus.xnb", "Show All", Color.White, Color.White, 0.5f, 10, new Vector4(10f), IconButton.ContentAlignment.Center, Color.White, CustomColors.DarkenColor(Color.White));
            showAll.OnButtonReleased = OnShowAll;
            showAll.AddComponent(this);
            this.View_Main.Add(showAll);


            // The list starts at Y = 100, below the two headers. With a height of 574 it ends at
            // 674, inside the 680-high centre panel.
            this._PluginList = new Common.MenuCreation.ScrollingDropDown(this, this._ContentManager, this._MainPanel, new Vector2(0, 100), 800, 574, "Plugin Drop Down List", this.Depth);         
            this._PluginList.SetUpScrollingList(50, CustomColors.Background_Light_Accent, CustomColors.Background_Light_Accent, CustomColors.DarkenColor(CustomColors.Background_Light_Accent));
            this._PluginSize = new Vector2(this._PluginList.ItemSize.X, this._PluginList.ItemSize.Y);
            this.View_Main.Add(this._PluginList);

            // The edit column starts at X = 200 and is 400 wide, which centres it in the 800 panel
            // (200 + 400 + 200). Each row stacks a label, a gap, the field and another gap.
            int gap = StyleSettings.Label_InputGap;
            Vector2 offset = new Vector2(200, 0);
            this.Lbls.Add(this.CreateNewLabel(this._MainPanel, offset, 400, StyleSettings.Font_SubHeaderSize, "DLLName", CenterMode.AlignLeft, CustomColors.Label_Color, true, false, true));
            this.TextBoxButtons[(int)Inputs.Name] = new InputFieldButton(this, this._ContentManager, this._MainPanel, Inputs.Name.ToString(), new Vector2(offset.X, offset.Y + StyleSettings.Font_SubHeaderSize + gap), 400, StyleSettings.InputField_Height, this._FontName, string.Empty, 1, StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.AlignLeft, 0);
            this.TextBoxButtons[(int)Inputs.Name].FontSize = StyleSettings.Font_SubHeaderSize;
            this.TextBoxButtons[(int)Inputs.Name].OnButtonReleased = this.OnEditNamePressed;
            // The next row starts below this field: its Y plus its height plus the gap.
            offset = new Vector2(offset.X, this.TextBoxButtons[(int)Inputs.Name].Position.Y + this.TextBoxButtons[(int)Inputs.Name].Height + gap);
            this.View_Edit.Add(this.TextBoxButtons[(int)Inputs.Name]);
            this.View_Edit.Add(this.Lbls[this.Lbls.Count - 1]);
            this.Lbls.Add(this.CreateNewLabel(this._MainPanel, offset, 400, StyleSettings.Font_SubHeaderSize, "Friendly Name", CenterMode.AlignLeft, CustomColors.Label_Color, true, false, true));
            this.TextBoxButtons[(int)Inputs.FriendlyName] = new InputFieldButton(this, this._ContentManager, this._MainPanel, Inputs.FriendlyName.ToString(), new Vector2(offset.X, offset.Y + StyleSettings.Font_SubHeaderSize + gap), 400, StyleSettings.InputField_Height, this._FontName, string.Empty, 1, StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.AlignLeft, 0);
            this.TextBoxButtons[(int)Inputs.FriendlyName].FontSize = StyleSettings.Font_SubHeaderSize;
            this.TextBoxButtons[(int)Inputs.FriendlyName].OnButtonReleased = this.OnEditFriendlyNamePressed;
            offset = new Vector2(offset.X, this.TextBoxButtons[(int)Inputs.FriendlyName].Position.Y + this.TextBoxButtons[(int)Inputs.FriendlyName].Height + gap);
            this.View_Edit.Add(this.TextBoxButtons[(int)Inputs.FriendlyName]);
            this.View_Edit.Add(this.Lbls[this.Lbls.Count - 1]);
            

            this.Lbls.Add(this.CreateNewLabel(this._MainPanel, offset, 400, StyleSettings.Font_SubHeaderSize, "Enabled on application start up", CenterMode.AlignLeft, CustomColors.Label_Color, true, false, true));


            // The toggle choices are the strings "True" and "False" from bool.ToString, which
            // bool.TryParse in OnEditDonePressed reads back.
            this.TextBoxButtons[(int)Inputs.Status] = new ToggleOptionsFieldButton(this, this._ContentManager, this._MainPanel, Inputs.Status.ToString(), new List<String>() { true.ToString(), false.ToString() }, new Vector2(offset.X, offset.Y + StyleSettings.Font_SubHeaderSize + gap), 400, StyleSettings.InputField_Height, this._FontName, string.Empty, 1, StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.AlignLeft, 0);
            this.TextBoxButtons[(int)Inputs.Status].FontSize = StyleSettings.Font_SubHeaderSize;
            this.TextBoxButtons[(int)Inputs.Status].OnButtonReleased = this.OnStatusPressed;
            offset = new Vector2(offset.X, this.TextBoxButtons[(int)Inputs.Status].Position.Y + this.TextBoxButtons[(int)Inputs.Status].Height + gap);
            this.View_Edit.Add(this.TextBoxButtons[(int)Inputs.Status]);
            this.View_Edit.Add(this.Lbls[this.Lbls.Count - 1]);


            this.Lbls.Add(this.CreateNewLabel(this._MainPanel, offset, 400, StyleSettings.Font_SubHeaderSize, "Show in Menu", CenterMode.AlignLeft, CustomColors.Label_Color, true, false, true));
            this.TextBoxButtons[(int)Inputs.ShowInMenu] = new ToggleOptionsFieldButton(this, this._ContentManager, this._MainPanel, Inputs.ShowInMenu.ToString(), new List<String>() { true.ToString(), false.ToString() }, new Vector2(offset.X, offset.Y + StyleSettings.Font_SubHeaderSize + gap), 400, StyleSettings.InputField_Height, this._FontName, string.Empty, 1, StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.AlignLeft, 0);
            this.TextBoxButtons[(int)Inputs.ShowInMenu].FontSize = StyleSettings.Font_SubHeaderSize;
            this.TextBoxButtons[(int)Inputs.ShowInMenu].OnButtonReleased = this.OnShowInMenuPressed;
            offset = new Vector2(offset.X, this.TextBoxButtons[(int)Inputs.ShowInMenu].Position.Y + this.TextBoxButtons[(int)Inputs.ShowInMenu].Height + gap);
            this.View_Edit.Add(this.TextBoxButtons[(int)Inputs.ShowInMenu]);
            this.View_Edit.Add(this.Lbls[this.Lbls.Count - 1]);


            // Done goes at the column's left edge, directly below the ShowInMenu field.
            Texture2D ok = RoundedRectangle.CreateBorderedRectangle(_Engine.GraphicsDevice, 110, 46, 2, 1, CustomColors.DarkenColor(CustomColors.Success, 1), CustomColors.Success);
            var editDone = new IconButton("Edit Done", this, this._ContentManager, this._MainPanel, offset, 110, 46, ButtonBase.OSButtonState.ENABLED, ButtonBase.ButtonType.ClickOnly, ok, ok, ok, ok);
            editDone.SetUpButton("icon-check.xnb", "DONE", Color.White, Color.White, 0.5f, 10, new Vector4(10f), IconButton.ContentAlignment.Center, Color.White, CustomColors.DarkenColor(Color.White));
            editDone.OnButtonReleased = OnEditDonePressed;
            editDone.AddComponent(this);
            this.View_Edit.Add(editDone);

            // With the panel's 800 width and the 110-wide texture, X becomes 490. Cancel then
            // shares Done's row and its right edge meets the fields' right edge at 600.
            offset.X = this._MainPanel.Width - 200 - ok.Width;

            Texture2D cancel = RoundedRectangle.CreateBorderedRectangle(_Engine.GraphicsDevice, 110, 46, 2, 1, CustomColors.DarkenColor(CustomColors.Accent_Orange, 1), CustomColors.Accent_Orange);  

            var editCancel = new IconButton("Edit Cancel", this, this._ContentManager, this._MainPanel, offset, 110, 46, ButtonBase.OSButtonState.ENABLED, ButtonBase.ButtonType.ClickOnly, cancel, cancel, cancel, cancel);
            editCancel.SetUpButton("icon-plus.xnb", "CANCEL", Color.White, Color.White, 0.5f, 10, new Vector4(10f), IconButton.ContentAlignment.Center, Color.White, CustomColors.DarkenColor(Color.White));
            // Rotating the plus icon by a quarter of pi (45 degrees) makes it appear as a cross on
            // the Cancel button.
            editCancel.SetIconRotation(MathHelper.PiOver4);
            editCancel.OnButtonReleased = OnEditCancelPressed;
            editCancel.AddComponent(this);
            this.View_Edit.Add(editCancel);

            // This call matches the override below, so the 64-high label gets a font size of 64 *
            // 0.8 = 51.2. At Y = 1016 it fills the last 64 pixels of the 1080-high screen.
            this._ErrorMessage = this.CreateNewLabel(new Vector2(0, 1016), 1920, 64, "", CenterMode.HorizontalOnly, Color.Red, true);

            offset = Vector2.Zero;
            // The colour key labels go in the legend panel and stack down from Y = 0, each below
            // the previous label's height plus the input gap.
            this.Lbls.Add(this.CreateNewLabel(this._Legend, offset, 500, StyleSettings.Font_HeaderSize, "Color Key", CenterMode.AlignLeft, CustomColors.Label_Color, true, true, false));
            offset = new Vector2(offset.X, offset.Y + this.Lbls[this.Lbls.Count - 1].Height + StyleSettings.Label_InputGap);
            this.View_Main.Add(this.Lbls[this.Lbls.Count - 1]);
            this.Lbls.Add(this.CreateNewLabel(this._Legend, offset, 500, 35, "Enabled", CenterMode.AlignLeft, enabledColor, true, true, false));
            offset = new Vector2(offset.X, offset.Y + this.Lbls[this.Lbls.Count - 1].Height + StyleSettings.Label_InputGap);
            this.View_Main.Add(this.Lbls[this.Lbls.Count - 1]);
            this.Lbls.Add(this.CreateNewLabel(this._Legend, offset, 500, 35, "Selected", CenterMode.AlignLeft, selectedColor, true, true, false));
            offset = new Vector2(offset.X, offset.Y + this.Lbls[this.Lbls.Count - 1].Height + StyleSettings.Label_InputGap);
            this.View_Main.Add(this.Lbls[this.Lbls.Count - 1]);
            this.Lbls.Add(this.CreateNewLabel(this._Legend, offset, 500, 35, "Disabled", CenterMode.AlignLeft, disabledColor, true, true, false));
            offset = new Vector2(offset.X, offset.Y + this.Lbls[this.Lbls.Count - 1].Height + StyleSettings.Label_InputGap);
            this.View_Main.Add(this.Lbls[this.Lbls.Count - 1]);
            this.Lbls.Add(this.CreateNewLabel(this._Legend, offset, 500, 35, "Not Loaded", CenterMode.AlignLeft, notLoaded, true, true, false));
            offset = new Vector2(offset.X, offset.Y + this.Lbls[this.Lbls.Count - 1].Height + StyleSettings.Label_InputGap);
            this.View_Main.Add(this.Lbls[this.Lbls.Count - 1]);


            // All four slots were filled above, so none is null here. Focus highlighting is turned
            // off and each field is registered with this screen.
            foreach (RENRORIX.InputFieldButton button in this.TextBoxButtons)
            {
                button.FocusHighlight = false;
                button.AddComponent(this);

            }

            this.Visible = true;
            this.Initialized = true;

            // Runs after Initialized is set, because CalculateRotatedPositions only moves
            // components when force is true and the menu is initialized.
            this.CalculateRotatedPositions(this._InPortraitMode, true);

            this.BlocksDraw = true;
            this.BlocksInput = true;
            this.BlocksUpdate = true;

            this._PluginList.AddComponent();
            

            // Starts in the Main view, which hides the edit fields built above.
            this.SetActiveView(MenuViews.Main);
        }
        #endregion

        #region Properties

        #endregion

        #region Methods

        #region Public
        /// <summary>
        /// Recomputes the positions of the Save button, centre panel and legend for the given
        /// orientation, then lets the base class finish. Example: at a landscape width of 1920 the
        /// centre panel's X is 960 - 400 = 560.
        /// </summary>
        public override void CalculateRotatedPositions(bool _PortraitMode, bool force)
        {
            this._InPortraitMode = _PortraitMode;

            // Positions change only on a forced pass once the menu is initialized. Otherwise only
            // the orientation flag is stored before the base call.
            if (force && _Initialized)
            {
                int width = this.Size_LandScape.X;

                if (this._InPortraitMode)
                {
                    width = this.Size_Portrait.X;
                }

                int filler = (int)GameInterface.MainMenuHeader.GetHeaderSize(this._InPortraitMode).Y;

                this._SaveButton.Position = new Vector2(width - StyleSettings.UtilityButton_Margin - StyleSettings.UtilityButton_Size.X, filler + StyleSettings.UtilityButton_Margin);

                this._MainPanel.Position = new Vector2(width / 2 - this._MainPanel.Width / 2, StyleSettings.Panel_TopPosition);

                // In landscape the legend sits right of the centre panel, level with the top of
                // the plugin list. In portrait it moves below the panel, separated by the large
                // spacing.
                if (!this.InPortraitMode)
                {
                    this._Legend.Position = new Vector2(this._MainPanel.Position.X + this._MainPanel.Width + StyleSettings.Label_InputGap, this._MainPanel.Position.Y  + this._PluginList.Position.Y);
                }
                else
                {
                    this._Legend.Position = new Vector2(this._MainPanel.Position.X, this._MainPanel.Position.Y + this._MainPanel.Height + StyleSettings.General_Spacing_Large);
                }
            }
            base.CalculateRotatedPositions(_PortraitMode, force);
        }

        /// <summary>
        /// Each way of attaching the menu reloads the config and rebuilds the list first, so the
        /// menu shows current data each time it is added.
        /// </summary>
        public override void Add()
        {
            this.ReloadSystemConfigAndButtons();
            base.Add();
        }

        public override bool AddComponent()
        {
            this.ReloadSystemConfigAndButtons();
            return base.AddComponent();
        }

        public override bool AddComponent(GameScreen parent)
        {
            this.ReloadSystemConfigAndButtons();
            return base.AddComponent(parent);
        }

        /// <summary>
        /// Resets through the base class, takes a fresh working config copy, rebuilds the plugin
        /// buttons from _PluginLoader and returns to the Main view. _PluginLoader itself is not
        /// reloaded here, so earlier in-memory edits are still shown.
        /// </summary>
        private void ReloadSystemConfigAndButtons()
        {
            this.Reset();
            this._SystemConfigCopy = SystemCfgHandler.GetNewWorkingCopy() as CommonShared.SystemConfig;
            
            this.SetUpPluginsInList();

            this.SetActiveView(MenuViews.Main);
            
        }

        public override bool LoadContent()
        {
            this.Initialized = true;
            return base.LoadContent();
        }

        /// <summary>
        /// In the Main view, leaving with unsaved differences opens the save/discard dialog.
        /// Otherwise the menu is removed at once. In the Edit view, back acts as Cancel.
        /// </summary>
        public override void OnBackButtonClicked()
        {
            if (this._activeView == MenuViews.Main)
            {

                if (CheckPluginListForChange())
                {
                    this.ShowExitWarning();
                }
                else
                {
                    this.Exited = true;
                    this._SelectionMade = false;
                    GameInterface.NavigationManager.RemoveMenu(this, false);
                }
            }
            else
            {
                // OnEditCancelPressed does not read its key argument.
                this.OnEditCancelPressed(Keys.A);
            }
        }

        /// <summary>
        /// Sets the label's font size to 80% of its height, for example 35 gives 28. Only calls
        /// that pass a position first use this overload; the constructor's calls that pass a panel
        /// first use another one.
        /// </summary>
        protected override ContentItem.TextComponent CreateNewLabel(Vector2 position, int width, int height, string text, CenterMode alignment, Color fontcolor, bool visible = true, bool wordWrap = false, bool bold = false)
        {
            ContentItem.TextComponent component = base.CreateNewLabel(position, width, height, text, alignment, fontcolor, visible, wordWrap);
            component.FontSize = height * 0.8f;
            return component;
        }
        #endregion

        #region Private
        /// <summary>
        /// Reset the plugin list and grab all the plugins from the plugin config file
        /// </summary>
        private void SetUpPluginsInList()
        {
            // Clears the drop-down, then adds one button for each plugin in the working list. The
            // SystemConfigAndroid entry is never listed. Colours are refreshed even when the list
            // or loader is missing.
            if (this._PluginLoader != null && this._PluginList != null)
            {
                this._PluginList.ClearDropDownItems();

                if (this._PluginLoader.Plugins != null)
                {
                    foreach (Common.Engine.PluginInfo plugin in this._PluginLoader.Plugins)
                    {
                        if (plugin.DLLName != "SystemConfigAndroid")
                        {
                            if (this._ShowHidden)
                            {
                                // Find returns the first entry with this DLLName. When hidden
                                // plugins are filtered out and that entry has ShowInMenu false,
                                // Find returns null and CreatePlugin adds nothing.
                                this.CreatePlugin(this._PluginLoader.Plugins.Find(a => a.DLLName.Equals(plugin.DLLName)));
                            }
                            else
                            {
                                this.CreatePlugin(this._PluginLoader.Plugins.Find(a => a.DLLName.Equals(plugin.DLLName) && a.ShowInMenu));
                            }
                        }
                    }
                }
                
               

            }
            this.UpdateButtonColorsByStatus();
        }

        /// <summary>
        /// Add a given plugin to the drop down list.
        /// </summary>
        /// <param name="plugin"></param>
        private void CreatePlugin(IPluginInfo plugin)
        {
            // Null input adds nothing. The button label is the friendly name unless it is empty or
            // exactly "Plugin"; otherwise it is the DLLName without extension, so "Foo.dll" shows
            // as "Foo". The handlers later map this label back to a plugin with GetDLLName.
            if (plugin != null)
            {
                string tag = plugin.DLLName;

                if (!string.IsNullOrEmpty(plugin.FriendlyName) && !plugin.FriendlyName.Equals("Plugin"))
                {
                    tag = plugin.FriendlyName;
                }
                else
                {
                    tag = GetDLLlessName(plugin.DLLName);
                }


                // The scrolling list is both the parent screen and the panel of each plugin
                // button, so the buttons lay out and scroll inside it.
                AdvancedIconButton icon = new AdvancedIconButton(tag, this._PluginList, this._ContentManager, this._PluginList, Vector2.Zero, (int)this._PluginSize.X, (int)_PluginSize.Y, ButtonBase.ButtonType.ClickOnly);
                icon.Depth = this.Depth;
                icon.OnButtonReleased += this.OnPluginPressed;
                
                
                icon.SetUpButton("icon-plugin.xnb", tag, CustomColors.Text_Main_Dark, CustomColors.Text_Main_Dark, 0.5f, 10, new Vector4(13f), IconButton.ContentAlignment.Left, Color.White, CustomColors.DarkenColor(Color.White), false, true);
                icon.SetUpAdvancedIconButton(new Vector4(8f), Color.White, CustomColors.Background_Light_Accent, CustomColors.Background_Light_Accent, CustomColors.Background_Light, 8);
                // The pencil and trash options open editing and deletion. Those handlers find the
                // pressed button with WasOptionPressed rather than reading the DLLName passed
                // here.
                icon.AddOptionToOptions(plugin.DLLName, "icon-pencil.xnb", this.OnEditPressed);
                icon.AddOptionToOptions(plugin.DLLName, "icon-trash.xnb", this.OnDeletePressed);

                this._PluginList.AddItem(icon);                
            }

            
        }

        /// <summary>
        /// Update the selected plugin button to be the same as the given plugin
        /// </summary>
        /// <param name="dllName"></param>
        private void SetSelectedPluginButton(string dllName)
        {
            // A null name skips the search and only recolours, so the current selection stays as
            // it is. Otherwise the name is normalised to a DLL-less DLL name, and the first button
            // whose text resolves to that name becomes selected.
            if (dllName != null)
            {
                dllName = this.GetDLLlessName(this.GetDLLName(dllName));

                // Cleared before searching, so a name matching no button leaves no button
                // highlighted. _SelectedPlugin keeps its previous value in that case.
                this._SelectedPluginButton = null;
                foreach(Common.MenuCreation.IconButton button in this._PluginList.GetAllNonHeaderDropDownItems())
                {
                    if (this.GetDLLName(button.Button_Text) == dllName)
                    {
                        this._SelectedPluginButton = button;
                        this._SelectedPlugin = this.GetPluginByButtonText(dllName);
                        break;
                    }
                }
            }
            this.UpdateButtonColorsByStatus();            
        }

        /// <summary>
        /// Colours each list button by priority. Buttons labelled SystemConfigAndroid or Plugin are
        /// gray. The selected button is selectedColor. Any other button starts at enabledColor and
        /// becomes disabledColor if its plugin is disabled, or gray if no plugin matches. notLoaded
        /// overrides these last two when the plugin appears in the loaded-plugin service list with
        /// Loaded false.
        /// </summary>
        private void UpdateButtonColorsByStatus()
        {
            List<IPluginInfo> loadedPlugins = new List<IPluginInfo>();
            if (_PluginServices != null)
            {
                // The loaded-plugin list comes from the global service container. If it is not
                // registered the cast gives null, which the check at the lookup below allows for.
                loadedPlugins = (List<IPluginInfo>)_PluginServices.GlobalServiceContainer.GetService(typeof(List<IPluginInfo>));
            }

            if (this._PluginList != null)
            {
                foreach (Common.MenuCreation.IconButton button in this._PluginList.GetAllNonHeaderDropDownItems())
                {
                    if (button.Button_Text == "SystemConfigAndroid" || button.Button_Text == "Plugin")
                    {
                        button.UpColor = Color.Gray;
                        button.DownColor = CustomColors.DarkenColor(button.UpColor);
                    }
                    else if (button == this._SelectedPluginButton)
                    {
                        button.UpColor = this.selectedColor;
                        button.DownColor = CustomColors.DarkenColor(button.UpColor);
                    }
                    else
                    {
                        IPluginInfo plugin = GetPluginByButtonText(button.Button_Text);
                        Color up = enabledColor;

                        bool loaded = false;
                        bool found = false;

                        if (loadedPlugins != null && plugin != null)
                        {
                            foreach (IPluginInfo p in loadedPlugins)
                            {
                                if (p.DLLName == plugin.DLLName)
                                {
                                    found = true;
                                    loaded = p.Loaded;
                                    break;
                                }
                            }
                        }
                        
                        if (plugin != null)
                        {
                            if (!plugin.Enabled)
                            {
                                up = disabledColor;
                            }
                        }
                        else {
                            up = Color.Gray;
                        }

                        // Example: a plugin disabled in the list that is also reported as not
                        // loaded ends up notLoaded, not disabledColor, because this check runs
                        // last.
                        if (found && !loaded)
                        {
                            up = notLoaded;
                        }

                        button.UpColor = up;
                        button.DownColor = CustomColors.DarkenColor(button.UpColor);
                    }
                }
            }
        }

        /// <summary>
        /// Set the active view based on the given enum
        /// </summary>
        /// <param name="menuView"></param>
        private void SetActiveView(MenuViews menuView)
        {
            // Does nothing if the view is already active. Otherwise it shows one view's components
            // and hides the other's.
            if (this._activeView != menuView)
            {
                this._activeView = menuView;
                switch (menuView)
                {
                    case MenuViews.Main:
                        foreach (ScreenComponent component in this.View_Edit)
                        {
                            component.Visible = false;
                        }

                        foreach (ScreenComponent component in this.View_Main)
                        {
                            component.Visible = true;
                        }

                        // With null this only recolours the buttons. Leaving the Edit view also
                        // ends any new-plugin session by clearing wasNewCreated.
                        this.SetSelectedPluginButton(null);
                        wasNewCreated = false;
                        break;
                    case MenuViews.Edit:
                        foreach (ScreenComponent component in this.View_Edit)
                        {
                            component.Visible = true;
                        }

                        foreach (ScreenComponent component in this.View_Main)
                        {
                            component.Visible = false;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Creates and displays a warning dialog for exiting
        /// </summary>
        private void ShowExitWarning()
        {
            // Any earlier dialog is hidden and disposed first, so only one popup exists. The new
            // save/discard dialog reports the pressed button to ExitCallback.
            if (this._WarningDialog != null)
            {
                this._WarningDialog.Visible = false;
                this._WarningDialog.Dispose();
                this._WarningDialog = null;
            }

            this._WarningDialog = PopupWindowHelper.CreateSaveDiscardWindow(this);
            this._WarningDialog.Callback += this.ExitCallback;
            this._WarningDialog.LoadContent();

            this._WarningDialog.Show();
        }

        /// <summary>
        /// Save the plugin list
        /// </summary>
        private void SavePluginList()
        {
            // Removes every entry with a null or empty DLLName, such as an unfinished NEW entry,
            // then writes the list back to PluginList.xml. The loop runs backwards so RemoveAt
            // does not shift entries not yet checked: for [A, "", ""], index 2 and then index 1
            // are removed.
            if (this._PluginLoader?.Plugins != null)
            {

                for (int i = this._PluginLoader.Plugins.Count - 1; i >= 0; i--)
                {
                    if (string.IsNullOrEmpty(this._PluginLoader.Plugins[i].DLLName))
                    {
                        this._PluginLoader.Plugins.RemoveAt(i);
                    }
                }

                this._PluginLoader.SavePluginList(System.IO.Path.Combine(this._SystemConfigCopy.FullPluginConfigDirectory, "PluginList.xml"));
            }
        }

        /// <summary>
        /// Discover if the list is different.
        /// </summary>
        /// <returns></returns>
        private bool CheckPluginListForChange()
        {
            // Returns true if the counts differ, or if any working entry has no exact twin in the
            // baseline. DLLName is compared case-sensitively, while Description and FriendlyName
            // ignore case. So renaming "Camera" to "camera" counts as no change, while "cam.dll"
            // to "Cam.dll" does count.
            bool returnValue = false;

            if (this._PluginLoaderOriginal.PluginCount != this._PluginLoader.PluginCount)
            {
                return true;
            }

            foreach (PluginInfo info in this._PluginLoader.Plugins)
            {

                if (this._PluginLoaderOriginal.Plugins.Find(a => string.Compare(a.DLLName, info.DLLName, StringComparison.Ordinal) == 0 &&
                                 string.Compare(a.Description, info.Description, StringComparison.OrdinalIgnoreCase) == 0 &&
                                 string.Compare(a.FriendlyName, info.FriendlyName, StringComparison.OrdinalIgnoreCase) == 0 &&
                                 a.Enabled == info.Enabled &&
                                 a.ShowInMenu == info.ShowInMenu) == null)
                {
                    returnValue = true;

                }
            }

            return returnValue;
        }

        /// <summary>
        /// Callback function for determining what to do after the Warning dialog returns.
        /// </summary>
        /// <param name="returnCode"></param>
        private void RestartCallback(string btnText, int returnCode)
        {
            this._Log.DebugFormat("RestartCallback, Return Code: {0}, button text: {1}", returnCode, btnText);
            this._Log.DebugFormat("Warning Dialog Done: return code: {0}", returnCode);

            if (returnCode >= 0)
            {
                // restart app/reset config editor
                this._Log.Debug("restart app");
                CommonShared.MiscUtilityFunctions.KillProcess(this._Log, true);
            }
            else if (returnCode < 0)
            {
                this._Log.Debug("Cancel selected");
                // do nothing
            }
            else
            {
                this._Log.DebugFormat("Unknown return code: {0}", returnCode);
            }
        }

         /// <summary>
        /// Handles the Exit Warning return
        /// </summary>
        /// <param name="btnText">Text of the button that closed the dialog</param>
        private void ExitCallback(string btnText, int returnCode)
        {
            this._Log.DebugFormat("ExitCallback, Return Code: {0}, button Text {1}", returnCode, btnText);

            if (string.Compare(btnText, "Save", StringComparison.OrdinalIgnoreCase) == 0)
            {
                this._Log.Debug("Save plugin list and restart app");
                // OnSavePressed does not read its key argument. It saves only when the list
                // differs from the baseline, which is why this dialog was shown.
                this.OnSavePressed(Keys.Enter);
                this.Exited = true;
                this._SelectionMade = false;
                GameInterface.NavigationManager.RemoveMenu(this, false);   
            }
            else if (string.Compare(btnText, "Discard", StringComparison.OrdinalIgnoreCase) == 0)
            {
                this._PluginLoader = PluginList.LoadPluginList(System.IO.Path.Combine(this._SystemConfigCopy.FullPluginConfigDirectory, "PluginList.xml"));
                this._Log.Debug("Cancel selected");
                this.Exited = true;
                this._SelectionMade = false;
                GameInterface.NavigationManager.RemoveMenu(this, false);   
            }
            else
            {
                this._Log.DebugFormat("Unknown return code: {0}", returnCode);
            }
        }
        #endregion
        #region Events
        /// <summary>
        /// Save the current state of the plugin list. Updates the Original to make sure only saves once.
        /// </summary>
        /// <param name="key"></param>
        private void OnSavePressed(Keys key)
        {   
            GameInterface.MyInterface.ShowDataSavedToast();

            if (!this.CheckPluginListForChange())
            {
                return;
            }

            this.SavePluginList();
            // Reloading the baseline from disk makes the next change check false, so pressing Save
            // again without edits does not rewrite the file or prompt again.
            this._PluginLoaderOriginal = PluginList.LoadPluginList(System.IO.Path.Combine(this._SystemConfigCopy.FullPluginConfigDirectory, "PluginList.xml"));
            
            if (this._WarningDialog != null)
            {
                this._WarningDialog.Visible = false;
                this._WarningDialog.Dispose();
                this._WarningDialog = null;
            }

            this._WarningDialog = PopupWindowHelper.CreateRestartCancelWindow(this);
            this._WarningDialog.Callback += this.RestartCallback;
            this._WarningDialog.LoadContent();

            this._WarningDialog.Show();
        }

        /// <summary>
        /// Selects the plugin whose pencil option was pressed. When called from NEW, no option is
        /// pressed and the selection made there is kept. It then fills the edit fields from that
        /// plugin, stores the old values for Cancel and switches to the Edit view. With no plugin
        /// selected it shows an error instead.
        /// </summary>
        private void OnEditPressed(Keys key)
        {
            foreach(Common.MenuCreation.AdvancedIconButton button in this._PluginList.GetAllNonHeaderDropDownItems())
            {
                if (button.WasOptionPressed())
                {
                    this.SetSelectedPluginButton(button.Button_Text);
                    break;
                }
            }
            this._ErrorMessage.Text = "";
            
            
            if (this._SelectedPlugin != null)
            {
                // The configuration plugin's own entry cannot be edited, so the view stays on
                // Main.
                if (this._SelectedPlugin.DLLName == "SystemConfigAndroid")
                {
                    this._ErrorMessage.Text = "Cannot edit System Configuration plugin";
                    return;
                }
                // The Name field shows the DLLName without its extension, for example "Foo" for
                // "Foo.dll". OldEdit_Name keeps the full stored value so Cancel restores it
                // exactly.
                this.TextBoxButtons[(int)Inputs.Name].Text = this.GetDLLlessName(this._SelectedPlugin.DLLName);
                this.OldEdit_Name = this._SelectedPlugin.DLLName;
                this.TextBoxButtons[(int)Inputs.FriendlyName].Text = this._SelectedPlugin.FriendlyName ?? string.Empty;
                this.OldEdit_FriendlyName = this._SelectedPlugin.FriendlyName;
                ((ToggleOptionsFieldButton)this.TextBoxButtons[(int)Inputs.Status]).SetSelectedOption(this._SelectedPlugin.Enabled.ToString());
                this.OldEdit_Status = this._SelectedPlugin.Enabled;
                ((ToggleOptionsFieldButton)this.TextBoxButtons[(int)Inputs.ShowInMenu]).SetSelectedOption(this._SelectedPlugin.ShowInMenu.ToString());
                this._OldShowInMenu = this._SelectedPlugin.ShowInMenu;
                this.SetActiveView(MenuViews.Edit);
            }
            else
            {
                this._ErrorMessage.Text = "Must select a plugin to edit.";
            }
        }

        /// <summary>
        /// Flips the hidden-plugin filter and rebuilds the list, so each press switches between all
        /// plugins and only menu-visible ones.
        /// </summary>
        private void OnShowAll(Keys key)
        {
            this._ShowHidden = !this._ShowHidden;
            this.SetUpPluginsInList();
        }

        /// <summary>
        /// Adds one blank entry with an empty DLLName and opens it for editing. Only one such entry
        /// may exist at a time; a second press reports an error until the first is renamed or
        /// removed.
        /// </summary>
        private void OnCreateNewPressed(Keys key)
        {
            this._ErrorMessage.Text = "";
           
            bool foundNew = false;
            PluginInfo newPlugin = new PluginInfo();

            newPlugin.DLLName = string.Empty;

            foreach (PluginInfo info in this._PluginLoader.Plugins)
            {
                if (info.DLLName == newPlugin.DLLName)
                {

                    this._ErrorMessage.Text = "A newly created default plugin already exists. Please edit the existing default plugin.";
                    foundNew = true;
                    break;
                }
            }
            
            if (!foundNew)
            {

                // The entry is added to the working list first so the rebuild creates its button.
                // Scrolling to the top and selecting by the empty name let OnEditPressed find the
                // new entry.
                this._PluginLoader.Plugins.Add(newPlugin);
                this.SetUpPluginsInList();
                this._PluginList.SetTopItem(0);
                this.SetSelectedPluginButton(newPlugin.DLLName);
                // Set before OnEditPressed because switching to the Edit view does not clear it.
                // Cancel then knows to delete the entry.
                wasNewCreated = true;
                this.OnEditPressed(Keys.K);
            }
        }

        /// <summary>
        /// Opens the on-screen keyboard with the current friendly name. LastPressedButton is set
        /// first so KeyBoardCallBack writes the result into this field. Input is blocked only if
        /// the keyboard actually opened.
        /// </summary>
        private void OnEditFriendlyNamePressed(Keys key)
        {
            this._ErrorMessage.Text = "";
            string str = this.TextBoxButtons[(int)Inputs.FriendlyName].Text;
            LastPressedButton = Inputs.FriendlyName;

            if (this.keyboard.ShowKeyBoard(this.KeyBoardCallBack, this.TextBoxButtons[(int)Inputs.FriendlyName], this.TextBoxButtons[(int)Inputs.FriendlyName], "Edit Friendly DLL Name", "Enter the name of the plugin that is easier to recognize", str, "", KeyboardTypes.AlphaNumeric))
            {
                this.BlocksInput = true;
            }
        }

        /// <summary>
        /// Same pattern as the friendly-name field, but the keyboard result goes into the Name
        /// field.
        /// </summary>
        private void OnEditNamePressed(Keys key)
        {   
            this._ErrorMessage.Text = "";
            string str = this.TextBoxButtons[(int)Inputs.Name].Text;
            LastPressedButton = Inputs.Name;

            if (this.keyboard.ShowKeyBoard(this.KeyBoardCallBack, this.TextBoxButtons[(int)Inputs.Name], this.TextBoxButtons[(int)Inputs.Name], "Edit DLL Name", "Enter the name of the plugin", str, "", KeyboardTypes.AlphaNumeric))
            {
                this.BlocksInput = true;
            }
        }

        /// <summary>
        /// The toggles change their shown value directly with no keyboard. OnEditDonePressed reads
        /// the new True/False text when the edit is committed.
        /// </summary>
        private void OnStatusPressed(Keys key)
        {
            LastPressedButton = Inputs.Status;
            ((ToggleOptionsFieldButton)this.TextBoxButtons[(int)Inputs.Status]).ToggleSelectedOption();
        }

        private void OnShowInMenuPressed(Keys key)
        {
            LastPressedButton = Inputs.ShowInMenu;
            ((ToggleOptionsFieldButton)this.TextBoxButtons[(int)Inputs.ShowInMenu]).ToggleSelectedOption();
        }

        /// <summary>
        /// Event handler for button release
        /// </summary>
        /// <param name="key"></param>
        private void OnPluginPressed(Keys key)
        {
            foreach (Common.MenuCreation.IconButton button in this._PluginList.GetAllNonHeaderDropDownItems())
            {
                if (button.ReleaseTrigger == true)
                {
                    this.SetSelectedPluginButton(this.GetDLLName(button.Button_Text));
                    break;
                }
            }
        }

        /// <summary>
        /// Validates the edit fields and, if all checks pass, writes them into the selected plugin
        /// and returns to the Main view. duplicateFound serves as the general reject flag. Checks
        /// run in order: name present, name not reserved, DLLName unique, then friendly name
        /// unique. A later message replaces an earlier one, and success clears the line.
        /// </summary>
        private void OnEditDonePressed(Keys key)
        {
            this._ErrorMessage.Text = "";
            string name = this.TextBoxButtons[(int)Inputs.Name].Text;
            bool duplicateFound = false;

            bool enabledFlag;
            // A toggle text that is not "True" or "False" (any case) falls back to false with a
            // warning, but does not block the commit.
            if (!bool.TryParse(this.TextBoxButtons[(int)Inputs.Status].Text, out enabledFlag))
            {
                enabledFlag = false;
                this._ErrorMessage.Text = "Unable to determine status (enabled or disabled) defaulting to disabled";
            }

            bool showFlag;
            if (!bool.TryParse(this.TextBoxButtons[(int)Inputs.ShowInMenu].Text, out showFlag))
            {
                showFlag = false;
                this._ErrorMessage.Text = "Unable to determine status (enabled or disabled) defaulting to disabled";
            }

            if (string.IsNullOrEmpty(name))
            {
                duplicateFound = true;
                this._ErrorMessage.Text = "Plugin must have a name";
            }

            if (!duplicateFound)
            {
                string noDLLName;
                try
                {
                    // The reserved check ignores the extension: "SystemConfigAndroid.dll" gives
                    // "SystemConfigAndroid" and is rejected. If extracting the file name throws,
                    // the raw name is compared.
                    noDLLName = System.IO.Path.GetFileNameWithoutExtension(name);
                }
                catch (Exception e)
                {
                    Console.WriteLine(string.Format("Could not get DLLless name, {0}", e.Message));
                    noDLLName = name;
                }

                if (noDLLName == "SystemConfigAndroid")
                {
                    duplicateFound = true;
                    this._ErrorMessage.Text = "Cannot name a plugin after a configuration file. It is system reserved.";
                }
            }

            if (!duplicateFound && this._PluginLoader.Plugins != null)
            {
                foreach (IPluginInfo plugin in this._PluginLoader.Plugins)
                {
                    // Reference inequality skips the plugin being edited, so keeping its own name
                    // is not a duplicate. The name match is exact and case-sensitive.
                    if (this._SelectedPlugin != plugin && plugin.DLLName == name)
                    {
                        duplicateFound = true;
                        this._ErrorMessage.Text = "A plugin with this name already exists in the plugins list.";
                        break;
                    }
                }
            }
            String friendlyName = this.TextBoxButtons[(int)Inputs.FriendlyName].Text;
            // An empty friendly name skips the uniqueness check, so many plugins may have none.
            if (!duplicateFound && !string.IsNullOrEmpty(friendlyName) && this._PluginLoader.Plugins != null)
            {
                foreach (IPluginInfo plugin in this._PluginLoader.Plugins)
                {
                    if (this._SelectedPlugin != plugin && plugin.FriendlyName == friendlyName)
                    {
                        duplicateFound = true;
                        this._ErrorMessage.Text = "A plugin with that friendly name already exists.";
                        break;
                    }
                }
            }
            if (!duplicateFound)
            {
                // The values are written into the working list's own entry. Selection is then
                // cleared, the list rebuilt and scrolled to the top.
                this._SelectedPlugin.DLLName = name;
                this._SelectedPlugin.Enabled = enabledFlag;
                this._SelectedPlugin.FriendlyName = friendlyName;
                this._SelectedPlugin.ShowInMenu = showFlag;
                this.SetUpPluginsInList();
                this._SelectedPlugin = null;
                this._SelectedPluginButton = null;
                this._PluginList.SetTopItem(0);
                this.SetActiveView(MenuViews.Main);
                this._ErrorMessage.Text = "";
            }
        }

        /// <summary>
        /// A plugin added by NEW is removed through the delete path. An existing plugin gets its
        /// four saved values back. Either way the list is rebuilt and the Main view returns.
        /// </summary>
        private void OnEditCancelPressed(Keys key)
        {
            if (this._SelectedPlugin != null)
            {
                if (this.wasNewCreated)
                {
                    // No option button was pressed on this path, so OnDeletePressed works on the
                    // current _SelectedPluginButton.
                    this.OnDeletePressed(Keys.A);
                }
                else
                {
                    this._SelectedPlugin.DLLName = this.OldEdit_Name;
                    this._SelectedPlugin.Enabled = this.OldEdit_Status;
                    this._SelectedPlugin.FriendlyName = this.OldEdit_FriendlyName;
                    this._SelectedPlugin.ShowInMenu = this._OldShowInMenu;
                }
            }

            this.SetUpPluginsInList();

            this._ErrorMessage.Text = "";

            this.SetActiveView(MenuViews.Main);
            wasNewCreated = false;
        }

        /// <summary>
        /// Selects the plugin whose trash option was pressed, then finds the first working entry
        /// whose DLLName matches that button's resolved name, ignoring case. Custom plugins are
        /// removed. Other plugins are kept but disabled and hidden from the menu.
        /// </summary>
        private void OnDeletePressed(Keys key)
        {
            this._ErrorMessage.Text = "";
            foreach (Common.MenuCreation.AdvancedIconButton button in this._PluginList.GetAllNonHeaderDropDownItems())
            {
                if (button.WasOptionPressed())
                {
                    this.SetSelectedPluginButton(button.Button_Text);
                    break;
                }
            }

            List<PluginInfo> remove = new List<PluginInfo>();

            for (int i = 0; i < this._PluginLoader.Plugins.Count; i++)
            {
                if (string.Compare(this._PluginLoader.Plugins[i].DLLName, this.GetDLLName(this._SelectedPluginButton.Button_Text), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    remove.Add(this._PluginLoader.Plugins[i]);
                    break;
                }
            }

            foreach (PluginInfo info in remove)
            {
                if (PluginList.IsCustomPlugin(info.DLLName))
                {
                    this._PluginLoader.Plugins.Remove(info);
                }
                else
                {
                    info.Enabled = false;
                    info.ShowInMenu = false;
                }
            }

            // The scroll position is captured before the rebuild and restored after, so deleting
            // while scrolled to item 7 keeps item 7 at the top.
            int i2 = this._PluginList.TopMostItemIndex;
            this.SetUpPluginsInList();
            this._PluginList.SetTopItem(i2);
            this.SetActiveView(MenuViews.Main);
            this.wasNewCreated = false;
        }

        

        /// <summary>
        /// Hides the keyboard and routes its text to the field named by LastPressedButton. Empty
        /// input leaves the Name and toggle fields unchanged. Empty input clears the friendly name,
        /// so it can be removed this way.
        /// </summary>
        private void KeyBoardCallBack()
        {
            this.keyboard.HideKeyBoard();
            string text = this.keyboard.InputString;

            switch (this.LastPressedButton)
            {
                case Inputs.Name:
                    if (!string.IsNullOrEmpty(this.keyboard.InputString))
                    {
                        // Typed DLL names lose their extension, so "Foo.dll" is stored in the
                        // field as "Foo".
                        this.TextBoxButtons[(int)Inputs.Name].Text = this.GetDLLlessName(text);
                    }
                    break;
                case Inputs.FriendlyName:
                    this.TextBoxButtons[(int)Inputs.FriendlyName].Text = text;

                    break;
                case Inputs.Status:
                    if (!string.IsNullOrEmpty(this.keyboard.InputString))
                    {
                        this.TextBoxButtons[(int)Inputs.Status].Text = text;
                    }
                    break;
                case Inputs.ShowInMenu:
                    if (!string.IsNullOrEmpty(this.keyboard.InputString))
                    {
                        this.TextBoxButtons[(int)Inputs.ShowInMenu].Text = text;
                    }
                    break;
            }
            LastPressedButton = Inputs.NULL;
        }


        /// <summary>
        /// Resolves button text or a name to a DLL-less DLL name through GetDLLName. It returns the
        /// first plugin whose stored DLLName equals that text exactly, or null.
        /// </summary>
        private IPluginInfo GetPluginByButtonText(string text)
        {
            IPluginInfo returnValue = null;

            text = this.GetDLLName(text);

            if (this._PluginLoader.Plugins != null)
            {
                foreach (IPluginInfo plugin in this._PluginLoader.Plugins)
                {
                    if (text == plugin.DLLName)
                    {
                        returnValue = plugin;
                        break;
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Drops only the extension and keeps any directory part: "plugins/Foo.dll" gives
        /// "plugins/Foo", and "Foo.dll" gives "Foo" because the empty directory adds nothing. Null
        /// or empty input gives an empty string.
        /// </summary>
        private string GetDLLlessName(string pluginName)
        {
            if (string.IsNullOrEmpty(pluginName))
            {
                return string.Empty;
            }
            string directory = System.IO.Path.GetDirectoryName(pluginName);
            string dLLName = System.IO.Path.GetFileNameWithoutExtension(pluginName);
            return System.IO.Path.Combine(directory, dLLName);
        }

        /// <summary>
        /// Compares the DLL-less form of the input with each entry's DLL-less DLLName and returns
        /// the first match's FriendlyName. It returns an empty string when nothing matches or no
        /// list is loaded.
        /// </summary>
        private string GetDLLNameFromFriendly(string dllName)
        {
            string returnValue = string.Empty;
            dllName = this.GetDLLlessName(dllName);

            if (this._PluginLoader != null)
            {
                if (this._PluginLoader.Plugins != null)
                {
                    foreach (PluginInfo info in this._PluginLoader.Plugins)
                    {

                        if (GetDLLlessName(info.DLLName).Equals(dllName))
                        {
                            returnValue = info.FriendlyName;
                            break;
                        }
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Returns the DLLName of the first entry whose FriendlyName equals the input exactly, or
        /// an empty string.
        /// </summary>
        private string GetFriendlyNameFromDLL(string friendlyName)
        {
            string returnValue = string.Empty;

            if (this._PluginLoader != null)
            {
                if (this._PluginLoader.Plugins != null)
                {

                    foreach (PluginInfo info in this._PluginLoader.Plugins)
                    {
                        if (info.FriendlyName.Equals(friendlyName))
                        {
                            returnValue = info.DLLName;
                            break;
                        }
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Maps a button label or name to a DLL-less DLL name in three passes: a match on an
        /// entry's DLL-less DLLName, then a match on a non-empty FriendlyName, then the input
        /// itself stripped of its extension. Example: for an entry "Cam.dll" with friendly name
        /// "Camera", "Camera" and "Cam" both give "Cam", while an unknown "Other.dll" gives
        /// "Other".
        /// </summary>
        private string GetDLLName(string name)
        {
            string returnValue = string.Empty;
            bool found = false;

            if (this._PluginLoader != null)
            {
                if (this._PluginLoader.Plugins != null)
                {
                    foreach (PluginInfo info in this._PluginLoader.Plugins)
                    {

                        if (this.GetDLLlessName(info.DLLName).Equals(name))
                        {
                            returnValue = this.GetDLLlessName(info.DLLName);
                            found = true;
                            break;
                        }
                    }
                }
            }

            if (!found && this._PluginLoader != null)
            {
                if (this._PluginLoader.Plugins != null)
                {

                    foreach (PluginInfo info in this._PluginLoader.Plugins)
                    {
                        if (!string.IsNullOrEmpty(info.FriendlyName) && info.FriendlyName.Equals(name))
                        {
                            returnValue = this.GetDLLlessName(info.DLLName);
                            found = true;
                            break;
                        }
                    }
                }
            }

            if (!found)
            {
                returnValue = this.GetDLLlessName(name);
            }

            return returnValue;
        }
        #endregion
        #endregion
    }
}
