/*
 * Shows one large button per connected plugin key reported by GameInterface.NavigationManager, and
 * opens that plugin's menu when its button is released. The constructor creates one button per key
 * at the origin, adds them as components and forces a layout. CalculateRotatedPositions then sizes
 * the panel under the header and centres the buttons in a grid whose column count depends on how
 * many buttons there are. All buttons share one release handler, which finds the released button
 * by its ReleaseTrigger flag.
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
  /// Menu listing the connected plugins.
  /// </summary>
  public class ConnectedPluginMenu : RENRORIX.MenuBase
  {
      #region Members

      private PanelScaler _MainPanel;
      /// <summary>
      /// Filled only in the constructor, in the order the navigation manager returned the keys.
      /// </summary>
      private List<BigMenuButton> _Buttons = new List<BigMenuButton>();

      #endregion

      #region Constructors

      /// <summary>
      /// Initializes a new instance of the <see cref="ConnectedPluginMenu"/> class.
      /// </summary>
      /// <param name="serviceContainer">The service container object.</param>
      /// <param name="parentScreen">The parent game screen.</param>
      /// <param name="contentManager">The content manager.</param>
      /// <param name="panel">The parent panel.</param>
      public ConnectedPluginMenu(IPluginServices serviceContainer, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
          : base(serviceContainer, parentScreen, contentManager, panel, "Connected Plugin Menu", 1920, 1080, true)
      {
          #region Background

          this.MenuBackgroundColor = Common.MenuCreation.CustomColors.Background_Light;

          #endregion

          #region Variables

          Point buttonSize = new Point(305, 392);
          Vector2 buttonHeaderSize = GameInterface.MainMenuHeader.GetHeaderSize(_InPortraitMode);

          #endregion

          #region Main Panel

          // Fixed at 1920 wide by 1080 minus the header height. No position is set here; the
          // forced layout below is what places it at y equal to the header height.
          _MainPanel = new PanelScaler(this, _ContentManager, this.Panel, "Connected Plugin - Main Panel",
              1920, 1080 - (int)GameInterface.MainMenuHeader.GetHeaderSize(_InPortraitMode).Y);

          #endregion

          #region Setup Navigation

          // Keys are read once here. Each key becomes a button's first constructor argument and,
          // upper-cased, its label.
          List<string> _ConnectedPluginKeys = GameInterface.NavigationManager.GetConnectedPluginKeys();

          // Setup Buttons
          foreach (string key in _ConnectedPluginKeys)
          {
              // Every button starts at the origin; real positions come only from the grid layout.
              BigMenuButton button = new BigMenuButton(key, this, contentManager, 
                  _MainPanel, Vector2.Zero, buttonSize.X, buttonSize.Y,
                  ButtonBase.ButtonType.Button, ButtonBase.OSButtonState.Normal);
              button.SetUpBigMenuButton("icon-plugin.xnb", key.ToUpper(),
                  Common.MenuCreation.CustomColors.Background_Light, Common.MenuCreation.CustomColors.Text_Main_Dark, 0.5f, new Vector4(50f),
                  Common.MenuCreation.CustomColors.Accent_Gray, Common.MenuCreation.CustomColors.Stroke_Dark, Common.MenuCreation.CustomColors.Stroke_Light, Color.White,
                  true);
              // All buttons share this handler, so the handler itself works out which one was
              // released.
              button.OnButtonReleased = new ButtonBase.ButtonEventDelegate(OnPluginClicked);
              _Buttons.Add(button);
          }

          // Add components
          foreach (BigMenuButton button in _Buttons)
          {
              button.AddComponent();
          }

          #endregion

          #region Position

          // Forced layout; the grid work only happens if _Initialized is already set.
          this.CalculateRotatedPositions(_InPortraitMode, true);

          #endregion

          #region Menu Adjustment Settings

          this.BlocksDraw = true;
          this.BlocksInput = true;
          this.BlocksUpdate = true;

          #endregion
      }

      #endregion

      #region Methods

      /// <summary>
      /// Calculate the rotated positions of the components when device is rotated.
      /// </summary>
      /// <param name="_PortraitMode">True to use the default width and height for portrait.</param>
      /// <param name="force">True to force a recalculation of the rotation and resize settings.</param>
      public override void CalculateRotatedPositions(bool _PortraitMode, bool force)
      {
          _InPortraitMode = _PortraitMode;
          if (force && _Initialized)
          {
              #region Main Panel

              int newWidth = this.Size_LandScape.X;
              int newHeight = this.Size_LandScape.Y;

              if (_InPortraitMode)
              {

                  newWidth = this.Size_Portrait.X;
                  newHeight = this.Size_Portrait.Y;
              }

              int headHeight = (int)(GameInterface.MainMenuHeader.GetHeaderSize(_InPortraitMode).Y);
              this._MainPanel.ResetOriginalSize(newWidth, newHeight - headHeight);
              _MainPanel.Width = newWidth;
              _MainPanel.Height = newHeight - headHeight;
              _MainPanel.Position = new Vector2(0, headHeight);

              #endregion

              #region Buttons

              // Buttons per row
              int xCount = 0;
              // Column count depends on the button count so that small sets stay on one row.
              // Portrait puts up to three on one row and otherwise three per row. Landscape puts
              // up to four on one row, five or six at three per row, and seven or more at five per
              // row.
              if (this.InPortraitMode)
              {
                  if (_Buttons.Count <= 3)
                  {
                      xCount = _Buttons.Count;
                  }
                  else
                  {
                      xCount = 3;
                  }
              }
              else
              {
                  if (_Buttons.Count <= 4)
                  {
                      xCount = _Buttons.Count;
                  }
                  else if (_Buttons.Count <= 6)
                  {
                      xCount = 3;
                  }
                  else
                  {
                      xCount = 5;
                  }
              }

              // For example, seven buttons in landscape give xCount 5 and ceil(7 / 5) = 2 rows,
              // five above two; six buttons give xCount 3 and two full rows.
              int yCount = (int)Math.Ceiling((float)_Buttons.Count / (float)xCount);

              int rowCounter = 0;
              int colCounter = 0;
              // Centres the grid: half the panel size, minus half the total button extent, minus
              // half the gaps, with integer division.
              Vector2 buttonAlignPos = new Vector2((_MainPanel.Width / 2) - (StyleSettings.BigButton_Width * xCount / 2) - (StyleSettings.General_Spacing_Small * (xCount - 1) / 2),
                  (_MainPanel.Height / 2) - (StyleSettings.BigButton_Height * yCount / 2) - (StyleSettings.General_Spacing_Small * (yCount - 1) / 2));
              foreach (BigMenuButton button in _Buttons)
              {
                  button.Position = new Vector2(buttonAlignPos.X + ((StyleSettings.BigButton_Width + StyleSettings.General_Spacing_Small) * colCounter),
                      buttonAlignPos.Y + ((StyleSettings.BigButton_Height + StyleSettings.General_Spacing_Small) * rowCounter));

                  colCounter++;
                  // After every xCount buttons the row advances and the column resets; a short
                  // last row starts at the grid's left edge.
                  if (colCounter % xCount == 0)
                  {
                      rowCounter++;
                      colCounter = 0;
                  }
              }

              #endregion
          }

          base.CalculateRotatedPositions(_InPortraitMode, force);
      }

      #region Event Delegates

      /// <summary>
      /// On Button Delegate to handle button release and call Plugin screen delegate.
      /// </summary>
      public void OnPluginClicked(Keys k)
      {
          // Opens the plugin menu for the first button in list order whose ReleaseTrigger is set,
          // passing its ButtonID. The return ensures one release opens only one menu, and if no
          // flag is set nothing happens.
          foreach (BigMenuButton item in _Buttons) 
          {
              if (item.ReleaseTrigger)
              {
                  GameInterface.NavigationManager.ShowPluginMenu(item.ButtonID);
                  return;
              }
          }
      }

      #endregion

      #endregion
  }
}
