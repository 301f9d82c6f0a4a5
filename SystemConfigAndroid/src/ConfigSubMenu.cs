/*
 * Builds a settings menu of nine large buttons, and each button's release handler asks
 * GameInterface.NavigationManager to show one MenuManager.Menus page. The constructor creates a
 * main panel below the main menu header. It then builds the buttons into _Buttons at provisional
 * positions, adds them as components and calls CalculateRotatedPositions with force set. When
 * forced and _Initialized, that override resizes the panel for the current orientation. It then
 * lays the buttons out in a centred grid, five per row in landscape and three in portrait, in
 * _Buttons order, and it always ends with the base version.
 */
namespace SystemConfig
{
  using System;

  using System.Collections.Generic;
  using Common.MenuCreation;
  using RENRORIX;
  using RENRORIX.Component;
  using RENRORIX.Contracts;

  using Microsoft.Xna.Framework;
  using Microsoft.Xna.Framework.Graphics;
  using Microsoft.Xna.Framework.Input;

  using SystemConfig.Navigation;

  /// <summary>
  /// Application configurations sub-menu.
  /// </summary>
  public class ConfigSubMenu : RENRORIX.MenuBase
  {
      #region Enum

      /// <summary>
      /// Possible menu selection types.
      /// </summary>
      public enum MenuSelectionTypes 
      { 
          /// <summary>
          /// Depoyment data
          /// </summary>
          DeploymentData,

          /// <summary>
          /// Startup data
          /// </summary>
          StartUpData,

          /// <summary>
          /// DIsplay data
          /// </summary>
          DisplayData,

          /// <summary>
          /// Plugin list
          /// </summary>
          PluginList,

          /// <summary>
          /// Network
          /// </summary>
          NetworkConfiguration,

          /// <summary>
          /// Logger.
          /// </summary>
          LoggerConfig,

          /// <summary>
          /// Cached resources.
          /// </summary>
          CachedResources,

          /// <summary>
          /// Pinpad
          /// </summary>
          Pinpad, 

          /// <summary>
          /// Persistent Data.
          /// </summary>
          PersistentData, 

          /// <summary>
          /// Total Types.
          /// </summary>
          TOTAL_TYPES };

      #endregion

      #region Vars

      protected bool _GameButtonsAdded;

      /// <summary>
      /// Parent panel for every button. It fills the menu below the header and is resized and moved
      /// whenever the forced layout runs.
      /// </summary>
      private PanelScaler _MainPanel;
      /// <summary>
      /// Insertion order is grid order: the layout fills rows left to right in this sequence, so
      /// reordering the Add calls moves buttons on screen.
      /// </summary>
      private List<BigMenuButton> _Buttons = new List<BigMenuButton>();

      #endregion

      #region Constructors

      /// <summary>
      /// Initializes a new instance of the <see cref="ConfigSubMenu"/> class.
      /// </summary>
      /// <param name="serviceContainer">The service container object.</param>
      /// <param name="parentScreen">The parent game screen.</param>
      /// <param name="contentManager">The content manager.</param>
      /// <param name="panel">The parent panel.</param>
      public ConfigSubMenu(IPluginServices serviceContainer, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
          : base(serviceContainer, parentScreen, contentManager, panel, "Application Configurations Sub-Menu", 1920, 1080, true)
      {
          #region Background

          // Light background from the shared palette; the same colour is also each button's first
          // colour argument below.
          this.MenuBackgroundColor = Common.MenuCreation.CustomColors.Background_Light;

          #endregion

          #region Constants

          // Gap used only for the provisional constructor placements; the grid layout reads
          // StyleSettings.General_Spacing_Small directly.
          int buttonSpace = StyleSettings.General_Spacing_Small;

          #endregion

          #region Variables

          // Passed to every button as its width and height. The grid in CalculateRotatedPositions
          // steps by StyleSettings.BigButton_Width and BigButton_Height instead, so changing this
          // value does not move the grid cells.
          Point buttonSize = new Point(305, 392);
          Vector2 buttonHeaderSize = GameInterface.MainMenuHeader.GetHeaderSize(_InPortraitMode);

          #endregion

          #region Main Panel

          // The panel is the menu's Width by its Height minus the header height, and the next line
          // places it at y equal to the header height. For a header 100 high, it spans Height −
          // 100 starting at y = 100.
          _MainPanel = new PanelScaler(this, _ContentManager, this.Panel, "Main Menu - Main Panel",
              this.Width, this.Height - (int)GameInterface.MainMenuHeader.GetHeaderSize(_InPortraitMode).Y);
          this._MainPanel.Position = new Vector2(0, (int)GameInterface.MainMenuHeader.GetHeaderSize(_InPortraitMode).Y);

          #endregion

          #region Setup first set of buttons

          // Provisional placement cursor: buttons go in pairs per row, advancing X by width plus
          // gap and then dropping Y below the last button. These positions are replaced whenever
          // the forced layout in CalculateRotatedPositions runs.
          Vector2 tPos = new Vector2(0, 0);

          BigMenuButton button = new BigMenuButton("DEPLOYMENT DATA", this, contentManager, 
              _MainPanel, tPos, buttonSize.X, buttonSize.Y,
              ButtonBase.ButtonType.Button, ButtonBase.OSButtonState.Normal);

          // Sets the icon asset, label text and colour scheme. The nine buttons differ only in
          // icon, label, handler and, for three of them, ScreenComponentColor.
          button.SetUpBigMenuButton("icon-rocket.xnb", "DEPLOYMENT DATA",
              Common.MenuCreation.CustomColors.Background_Light, Common.MenuCreation.CustomColors.Text_Main_Dark, 0.5f, new Vector4(50f),
              Common.MenuCreation.CustomColors.Accent_Blue, Common.MenuCreation.CustomColors.Stroke_Dark, Common.MenuCreation.CustomColors.Stroke_Light, Color.White,
              true);
          // Assigned with =, so this replaces any release delegate the button already had; each
          // button gets its own navigation handler.
          button.OnButtonReleased = new ButtonBase.ButtonEventDelegate(OnDeploymentDataClicked);
          _Buttons.Add(button);
          // The next button in the same row starts one button width plus one gap to the right.
          tPos.X += buttonSpace + button.Width;

          button = new BigMenuButton("STARTUP", this, contentManager,
              _MainPanel, tPos, buttonSize.X, buttonSize.Y, ButtonBase.ButtonType.Button, ButtonBase.OSButtonState.Normal);
          button.SetUpBigMenuButton("icon-power.xnb", "STARTUP",
              Common.MenuCreation.CustomColors.Background_Light, Common.MenuCreation.CustomColors.Text_Main_Dark, 0.5f, new Vector4(50f),
              Common.MenuCreation.CustomColors.Accent_Blue, Common.MenuCreation.CustomColors.Stroke_Dark, Common.MenuCreation.CustomColors.Stroke_Light, Color.White,
              true);
          button.OnButtonReleased = new ButtonBase.ButtonEventDelegate(OnStartUpClicked);
          _Buttons.Add(button);

          tPos.X = 0;
          // Starts a new row: X goes back to zero and Y moves to just below the previous button
          // plus the gap.
          tPos.Y = button.Position.Y + button.Height + buttonSpace;

          button = new BigMenuButton("DISPLAY", this, contentManager,
              _MainPanel, tPos, buttonSize.X, buttonSize.Y, ButtonBase.ButtonType.Button, ButtonBase.OSButtonState.Normal);
          button.SetUpBigMenuButton("icon-display.xnb", "DISPLAY",
              Common.MenuCreation.CustomColors.Background_Light, Common.MenuCreation.CustomColors.Text_Main_Dark, 0.5f, new Vector4(50f),
              Common.MenuCreation.CustomColors.Accent_Blue, Common.MenuCreation.CustomColors.Stroke_Dark, Common.MenuCreation.CustomColors.Stroke_Light, Color.White,
              true);
          button.OnButtonReleased = new ButtonBase.ButtonEventDelegate(OnDisplayClicked);
          _Buttons.Add(button);
          tPos.X += buttonSpace + button.Width;

          button = new BigMenuButton("PLUGIN", this, contentManager,
              _MainPanel, tPos, buttonSize.X, buttonSize.Y, ButtonBase.ButtonType.Button, ButtonBase.OSButtonState.Normal);
          button.SetUpBigMenuButton("icon-plugin.xnb", "PLUGIN",
              Common.MenuCreation.CustomColors.Background_Light, Common.MenuCreation.CustomColors.Text_Main_Dark, 0.5f, new Vector4(50f),
              Common.MenuCreation.CustomColors.Accent_Blue, Common.MenuCreation.CustomColors.Stroke_Dark, Common.MenuCreation.CustomColors.Stroke_Light, Color.White,
              true);
          button.OnButtonReleased = new ButtonBase.ButtonEventDelegate(OnPluginClicked);
          // Only PLUGIN, PINPAD and PERSISTENTDATA get ScreenComponentColor set to red; the other
          // six keep the default.
          button.ScreenComponentColor = Color.Red;
          _Buttons.Add(button);
          #endregion

          #region Setup Second set of buttons

          // The second set restarts the cursor at the origin, so its provisional positions
          // coincide with the first set's until the grid layout runs.
          tPos = Vector2.Zero;

          button = new BigMenuButton("NETWORK", this, contentManager,
              _MainPanel, tPos, buttonSize.X, buttonSize.Y, ButtonBase.ButtonType.Button, ButtonBase.OSButtonState.Normal);
          button.SetUpBigMenuButton("icon-network.xnb", "NETWORK",
              Common.MenuCreation.CustomColors.Background_Light, Common.MenuCreation.CustomColors.Text_Main_Dark, 0.5f, new Vector4(50f),
              Common.MenuCreation.CustomColors.Accent_Blue, Common.MenuCreation.CustomColors.Stroke_Dark, Common.MenuCreation.CustomColors.Stroke_Light, Color.White,
              true);
          button.OnButtonReleased = new ButtonBase.ButtonEventDelegate(OnNetworkClicked);
          _Buttons.Add(button);
          tPos.X += buttonSpace + button.Width;

          button = new BigMenuButton("LOGGER", this, contentManager,
              _MainPanel, tPos, buttonSize.X, buttonSize.Y, ButtonBase.ButtonType.Button, ButtonBase.OSButtonState.Normal);
          button.SetUpBigMenuButton("icon-logger.xnb", "LOGGER",
              Common.MenuCreation.CustomColors.Background_Light, Common.MenuCreation.CustomColors.Text_Main_Dark, 0.5f, new Vector4(50f),
              Common.MenuCreation.CustomColors.Accent_Blue, Common.MenuCreation.CustomColors.Stroke_Dark, Common.MenuCreation.CustomColors.Stroke_Light, Color.White,
              true);
          button.OnButtonReleased = new ButtonBase.ButtonEventDelegate(OnLoggerClicked);
          _Buttons.Add(button);
          
          tPos.X = 0;
          tPos.Y = button.Position.Y + button.Height + buttonSpace;
          
          button = new BigMenuButton("CACHED RESOURCES", this, contentManager,
              _MainPanel, tPos, buttonSize.X, buttonSize.Y, ButtonBase.ButtonType.Button, ButtonBase.OSButtonState.Normal);
          button.SetUpBigMenuButton("icon-file.xnb", "CACHED RESOURCES",
              Common.MenuCreation.CustomColors.Background_Light, Common.MenuCreation.CustomColors.Text_Main_Dark, 0.5f, new Vector4(50f),
              Common.MenuCreation.CustomColors.Accent_Blue, Common.MenuCreation.CustomColors.Stroke_Dark, Common.MenuCreation.CustomColors.Stroke_Light, Color.White,
              true);
          button.OnButtonReleased = new ButtonBase.ButtonEventDelegate(OnCachedResourcesClicked);
          _Buttons.Add(button);
          tPos.X += buttonSpace + button.Width;

          button = new BigMenuButton("PINPAD", this, contentManager,
              _MainPanel, tPos, buttonSize.X, buttonSize.Y, ButtonBase.ButtonType.Button, ButtonBase.OSButtonState.Normal);
          button.SetUpBigMenuButton("icon-pinpad.xnb", "PINPAD",
              Common.MenuCreation.CustomColors.Background_Light, Common.MenuCreation.CustomColors.Text_Main_Dark, 0.5f, new Vector4(50f),
              Common.MenuCreation.CustomColors.Accent_Blue, Common.MenuCreation.CustomColors.Stroke_Dark, Common.MenuCreation.CustomColors.Stroke_Light, Color.White,
              true);
          button.OnButtonReleased = new ButtonBase.ButtonEventDelegate(OnPinPadClicked);
          button.ScreenComponentColor = Color.Red;
          _Buttons.Add(button);
          tPos.X += buttonSpace + button.Width;

          // The first constructor argument here is PERSISTENTDATA with no space, while the label
          // passed just below reads PERSISTENT DATA.
          button = new BigMenuButton("PERSISTENTDATA", this, contentManager,
              _MainPanel, tPos, buttonSize.X, buttonSize.Y, ButtonBase.ButtonType.Button, ButtonBase.OSButtonState.Normal);
          button.SetUpBigMenuButton("icon-pencil.xnb", "PERSISTENT DATA",
              Common.MenuCreation.CustomColors.Background_Light, Common.MenuCreation.CustomColors.Text_Main_Dark, 0.5f, new Vector4(50f),
              Common.MenuCreation.CustomColors.Accent_Blue, Common.MenuCreation.CustomColors.Stroke_Dark, Common.MenuCreation.CustomColors.Stroke_Light, Color.White,
              true);
          button.OnButtonReleased = new ButtonBase.ButtonEventDelegate(OnPersistentDataClicked);
          button.ScreenComponentColor = Color.Red;
          _Buttons.Add(button);

          #endregion

          #region Add components

          // Buttons are added as components and made visible in one pass once all nine exist, in
          // _Buttons order.
          foreach (BigMenuButton b in _Buttons)
          {
              b.AddComponent();
              b.Visible = true;
          }

          #endregion

          #region Position

          // Forced layout call into the override below. Its grid block takes effect only if
          // _Initialized is already set; otherwise only the base version runs.
          this.CalculateRotatedPositions(_InPortraitMode, true);

          #endregion

          #region Menu Adjustment Settings

          // Marks this menu as blocking draw, input and update, as the other two menus here also
          // do.
          this.BlocksDraw = true;
          this.BlocksInput = true;
          this.BlocksUpdate = true;

          #endregion
      }

      #endregion

      #region Methods

      /// <summary>
      /// Calculate the rotated positions of the menu components when device is rotated.
      /// </summary>
      /// <param name="_PortraitMode">True to use the default width and height for portrait.</param>
      /// <param name="force">True to force a recalculation of the rotation and resize settings.</param>
      public override void CalculateRotatedPositions(bool _PortraitMode, bool force)
      {
          // Orientation is stored first so that the layout and the base call both see the new
          // value, even when force is false and no layout happens.
          _InPortraitMode = _PortraitMode;
          // Layout is skipped unless a recalculation is forced and the menu is initialized; the
          // base call at the end runs either way.
          if (force && _Initialized)
          {
              #region Main Panel

              // Landscape size is the default, and portrait size replaces it when the menu is in
              // portrait.
              int newWidth = this.Size_LandScape.X;
              int newHeight = this.Size_LandScape.Y;

              if (_InPortraitMode)
              {

                  newWidth = this.Size_Portrait.X;
                  newHeight = this.Size_Portrait.Y;
              }

              int headHeight = (int)(GameInterface.MainMenuHeader.GetHeaderSize(_InPortraitMode).Y);
              // Sets both the original size and the current Width and Height to the area under the
              // header, then moves the panel down by the header height to match the constructor's
              // placement.
              this._MainPanel.ResetOriginalSize(newWidth, newHeight - headHeight);
              _MainPanel.Width = newWidth;
              _MainPanel.Height = newHeight - headHeight;
              _MainPanel.Position = new Vector2(0, headHeight);

              #endregion

              #region Buttons

              // Buttons per row
              int xCount = 5;
              // Five columns in landscape, three in portrait. This reads the InPortraitMode
              // property, while the rest of the method reads the _InPortraitMode field set above.
              if (this.InPortraitMode)
              {
                  xCount = 3;
              }

              // Row count rounds up: the nine buttons give ceil(9 / 5) = 2 rows in landscape and
              // ceil(9 / 3) = 3 in portrait.
              int yCount = (int)Math.Ceiling((float)_Buttons.Count / (float)xCount);

              int rowCounter = 0;
              int colCounter = 0;
              // Top-left corner that centres the grid in the panel: half the panel size, minus
              // half the buttons' total extent, minus half the gaps between them, all in integer
              // division. For example, a 1920-wide panel with buttons 300 wide and a 20 gap in
              // five columns gives 960 − 750 − 40 = 170.
              Vector2 buttonAlignPos = new Vector2((_MainPanel.Width / 2) - (StyleSettings.BigButton_Width * xCount / 2) - (StyleSettings.General_Spacing_Small * (xCount - 1) / 2),
                  (_MainPanel.Height / 2) - (StyleSettings.BigButton_Height * yCount / 2) - (StyleSettings.General_Spacing_Small * (yCount - 1) / 2));
              foreach (BigMenuButton button in _Buttons)
              {
                     // Each cell is offset from that corner by one button size plus one gap per
                     // column and per row.
                     button.Position = new Vector2(buttonAlignPos.X + ((StyleSettings.BigButton_Width + StyleSettings.General_Spacing_Small) * colCounter),
                         buttonAlignPos.Y + ((StyleSettings.BigButton_Height + StyleSettings.General_Spacing_Small) * rowCounter));

                     colCounter++;
                     // After every xCount buttons the column resets and the row advances. In
                     // landscape, the second row holds the remaining four buttons, starting at the
                     // grid's left edge rather than centred on its own.
                     if (colCounter % xCount == 0)
                     {
                         rowCounter++;
                         colCounter = 0;
                     }

              }

              #endregion
          }

          // The base version always runs, with the stored orientation and the caller's force flag.
          base.CalculateRotatedPositions(_InPortraitMode, force);
      }

      #region Event Delegates

      /// <summary>
      /// On Button Delegate to handle button release and call deployment data button delegate.
      /// </summary>
      public void OnDeploymentDataClicked(Keys k)
      {
          // Each release handler only asks the navigation manager for one menu page. The Keys
          // argument is ignored and exists to match ButtonBase.ButtonEventDelegate.
          GameInterface.NavigationManager.ShowMenu(MenuManager.Menus.DEPLOYMENT);
      }

      /// <summary>
      /// On Button Delegate to handle button release and call Start-Up data button delegate.
      /// </summary>
      public void OnStartUpClicked(Keys k)
      {
          GameInterface.NavigationManager.ShowMenu(MenuManager.Menus.STARTUP);
      }

      /// <summary>
      /// On Button Delegate to handle button release and call Display data button delegate.
      /// </summary>
      public void OnDisplayClicked(Keys k)
      {
          GameInterface.NavigationManager.ShowMenu(MenuManager.Menus.DISPLAY);
      }

      /// <summary>
      /// On Button Delegate to handle button release and call Plugin data button delegate.
      /// </summary>
      public void OnPluginClicked(Keys k)
      {
          GameInterface.NavigationManager.ShowMenu(MenuManager.Menus.PLUGIN);
      }

      /// <summary>
      /// On Button Delegate to handle button release and call Network data button delegate.
      /// </summary>
      public void OnNetworkClicked(Keys k)
      {
          GameInterface.NavigationManager.ShowMenu(MenuManager.Menus.NETWORK);
      }

      /// <summary>
      /// On Button Delegate to handle button release and call Logger data button delegate.
      /// </summary>
      public void OnLoggerClicked(Keys k)
      {
          GameInterface.NavigationManager.ShowMenu(MenuManager.Menus.LOGGER);
      }

      /// <summary>
      /// On Button Delegate to handle button release and call Cached Resources button delegate.
      /// </summary>
      public void OnCachedResourcesClicked(Keys k)
      {
          GameInterface.NavigationManager.ShowMenu(MenuManager.Menus.CACHED_RESOURCES);
      }

      /// <summary>
      /// On Button Delegate to handle button release and call Pinpad button delegate.
      /// </summary>
      public void OnPinPadClicked(Keys k)
      {
          GameInterface.NavigationManager.ShowMenu(MenuManager.Menus.PINPAD);
      }

      /// <summary>
      /// On Button Delegate to handle button release and call Persistent Data button delegate.
      /// </summary>
      public void OnPersistentDataClicked(Keys k)
      {
          GameInterface.NavigationManager.ShowMenu(MenuManager.Menus.PERSISTENT_DATA);
      }

      #endregion

      #endregion
  }
}
