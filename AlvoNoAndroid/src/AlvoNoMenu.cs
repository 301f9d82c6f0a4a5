/*
 * Builds a full-screen menu with two large buttons that open a progressive-information submenu and
 * a min/max-data submenu. The constructor creates a main panel below a header strip, creates and
 * registers the buttons, then calls CalculateRotatedPositions to lay them out. Layout only runs
 * when that call is forced and _Initialized is set, so if _Initialized is still false the buttons
 * keep their Vector2.Zero positions until a later forced call. Each button's release handler
 * builds its submenu on first use and shows it on the engine.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using RENRORIX.Contracts;
using RENRORIX;
using Common.MenuCreation;
using RENRORIX.Component;

namespace AlvoNo
{
  public class AlvoNoMenu : MenuBase
  {
    private PanelScaler _MainPanel;

    List<BigMenuButton> _Buttons = new List<BigMenuButton>();

    AlvoNoMinMaxMenu _AlvoNoMinMaxMenu;
    AlvoNoProgressiveMenu _AlvoNoProgressiveMenu;
    private AlvoNoConfig _PluginConfig;

    /// <summary>
    /// Default header strip size, replaced by GameInterface's header size on each forced layout;
    /// with it the main panel starts at 1080 - 250 = 830 high.
    /// </summary>
    Vector2 _headerSize = new Vector2(1920, 250);

    public AlvoNoMenu(IPluginServices serviceContainer, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel, int width, int height, AlvoNoConfig pluginConfig)
        : base(serviceContainer, parentScreen, contentManager, panel, "AlvoNo Menu", 1920, 1080, true)
    {
      MenuBackgroundColor = CustomColors.Background_Light;

      _Panel = new PanelScaler(parentScreen, contentManager, Scaler as PanelScaler, "AlvoNo Menu", Width, Height);
      _PluginConfig = pluginConfig;

      _MainPanel = new PanelScaler(this, _ContentManager, Panel, "AlvoNo Menu - Main Panel", 1920, 1080 - (int)_headerSize.Y);

      // Buttons are created at 305 x 392 at the origin; their final positions come from
      // CalculateRotatedPositions, which spaces them using StyleSettings button sizes.
      int buttonHeight = 392;
      BigMenuButton btn = new BigMenuButton("PROGRESSIVE INFO", this, contentManager, _MainPanel,
          Vector2.Zero, 305, buttonHeight, RENRORIX.Component.ButtonBase.ButtonType.BUTTON_LARGE, RENRORIX.Component.ButtonBase.OSButtonState.Normal);
      btn.SetUpBigMenuButton("icon-paragraph.xnb",
                             "PROGRESSIVE INFO",
                             CustomColors.Background_Light,
                             CustomColors.Text_Main_Dark,
                             .50f,
                             new Vector4(50),
                             CustomColors.Accent_Gray,
                             CustomColors.Stroke_Dark,
                             CustomColors.Stroke_Light,
                             Microsoft.Xna.Framework.Color.White, true);

      btn.OnButtonReleased = OnAlvoNoProgressiveMenuClicked;
      _Buttons.Add(btn);

      btn = new BigMenuButton("MIN/MAX DATA", this, contentManager, _MainPanel,
          Vector2.Zero, 305, buttonHeight, RENRORIX.Component.ButtonBase.ButtonType.BUTTON_LARGE, RENRORIX.Component.ButtonBase.OSButtonState.Normal);
      btn.SetUpBigMenuButton("icon-pinpad.xnb",
                             "MIN/MAX DATA",
                             CustomColors.Background_Light,
                             CustomColors.Text_Main_Dark,
                             .50f,
                             new Vector4(50),
                             CustomColors.Accent_Gray,
                             CustomColors.Stroke_Dark,
                             CustomColors.Stroke_Light,
                             Microsoft.Xna.Framework.Color.White, true);

      btn.OnButtonReleased = OnAlvoNoMinMaxMenuClicked;
      _Buttons.Add(btn);

      foreach (var button in _Buttons)
      {
        button.AddComponent();
      }

      CalculateRotatedPositions(_InPortraitMode, true);

      // Normally we want this set to true because these popups (menus) should block input below them.
      BlocksDraw = true;
      BlocksInput = true;
      BlocksUpdate = true;
    }

    public override void CalculateRotatedPositions(bool _PortraitMode, bool force)
    {
      _InPortraitMode = _PortraitMode;

      // Without force, or before the menu is initialized, only the portrait flag is stored and the
      // base class does the rest.
      if (force && _Initialized)
      {
        int width = Size_LandScape.X;
        int height = Size_LandScape.Y;

        if (_InPortraitMode)
        {
          width = Size_Portrait.X;
          height = Size_Portrait.Y;
        }

        _headerSize = GameInterface.MyInterface.GetHeaderSize(_InPortraitMode);
        // The main panel fills the area below the header: in landscape with a 1080 height and a
        // 250-high header it is 830 high and placed at y = 250.
        _MainPanel.ResetOriginalSize(width, height - (int)_headerSize.Y);
        _MainPanel.Width = width;
        _MainPanel.Height = height - (int)_headerSize.Y;
        _MainPanel.Position = new Vector2(0, (int)_headerSize.Y);

        // Buttons form a grid two columns wide; with the two buttons here rowsCount is 2 / 2 = 1,
        // so the vertical gap term (rowsCount - 1) is zero and the row is centred on the panel's
        // midline.
        int colsCount = 2;
        int rowsCount = _Buttons.Count / colsCount;

        int row = 0;
        int column = 0;
        // startingPos centres the whole grid: half the panel size minus half the total button
        // extent minus half the gaps between buttons.
        Vector2 startingPos = new Vector2(_MainPanel.Width / 2 - (StyleSettings.BigButton_Width * colsCount) / 2 - (StyleSettings.General_Spacing_Small * (colsCount - 1)) / 2,
          _MainPanel.Height / 2 - (StyleSettings.BigButton_Height * rowsCount) / 2 - (StyleSettings.General_Spacing_Small * (rowsCount - 1)) / 2);

        foreach (var button in _Buttons)
        {
          button.Position = new Vector2(startingPos.X + (StyleSettings.BigButton_Width + StyleSettings.General_Spacing_Small) * column, startingPos.Y + (StyleSettings.BigButton_Height + StyleSettings.General_Spacing_Small) * row);

          column++;
          // After every second button the column wraps to 0 and the row advances, so the first
          // button sits at column 0 and the second one button width plus a small spacing to its
          // right.
          if (column % colsCount == 0)
          {
            row++;
            column = 0;
          }
        }
      }

      base.CalculateRotatedPositions(_InPortraitMode, force);
    }

    void OnAlvoNoMinMaxMenuClicked(Keys k)
    {
      // The submenu is built on the first click and the same instance is reused afterwards.
      if (_AlvoNoMinMaxMenu == null)
      {
        _AlvoNoMinMaxMenu = new AlvoNoMinMaxMenu(_PluginServices, this, _ContentManager, Panel, Width, Height, _PluginConfig);
      }
      // If the submenu is already on the engine it is removed first, so a repeated click re-adds
      // the same instance instead of adding it twice.
      if (_Engine.ContainsGameScreen(_AlvoNoMinMaxMenu))
        _AlvoNoMinMaxMenu.Remove();
      _AlvoNoMinMaxMenu.Add();
    }

    void OnAlvoNoProgressiveMenuClicked(Keys k)
    {
      // Same build-once and remove-then-add sequence as the min/max handler, for the progressive
      // submenu.
      if (_AlvoNoProgressiveMenu == null)
      {
        _AlvoNoProgressiveMenu = new AlvoNoProgressiveMenu(_PluginServices, this, _ContentManager, Panel, Width, Height, _PluginConfig);
      }
      if (_Engine.ContainsGameScreen(_AlvoNoProgressiveMenu))
        _AlvoNoProgressiveMenu.Remove();
      _AlvoNoProgressiveMenu.Add();
    }
  }
}
