/*
 * Shows a menu of three large buttons, each opening one log viewer through the navigation manager,
 * laid out as a centered grid below the main menu header. The constructor builds the buttons on a
 * panel sized to the space under the header and registers them. CalculateRotatedPositions resizes
 * that panel and recomputes the grid for portrait or landscape, then hands on to the base class.
 */
using System;
using System.Collections.Generic;

using Common.Engine;
using Common.MenuCreation;
using CommonShared;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using RENRORIX.Component;
using RENRORIX.Contracts;
using RENRORIX;

namespace SystemConfig.Logs
{
    public class LogMenu : MenuBase
    {
        #region member fields

        PanelScaler _MainPanel;
        List<BigMenuButton> _Buttons = new List<BigMenuButton>();

        #endregion

        public LogMenu(IPluginServices serviceContainer, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
            : base(serviceContainer, parentScreen, contentManager, panel, "Log Menu", 1920, 1080, true)
        {
            MenuBackgroundColor = CustomColors.Background_Light;
            Point buttonSize = new Point(305, 392);
            // The header height for the current orientation is taken off the 1080 height, so the
            // panel starts just below the header.
            Vector2 appVersionSize = GameInterface.MainMenuHeader.GetHeaderSize(_InPortraitMode);

            _MainPanel = new PanelScaler(this, _ContentManager, Panel, "Test Menu - Main Panel", 1920, 1080 - (int)appVersionSize.Y);
            _MainPanel.Position = new Vector2(0, (int)appVersionSize.Y);

            // Buttons start at Vector2.Zero; their real positions come from
            // CalculateRotatedPositions.
            BigMenuButton button = new BigMenuButton("CONTENT", this, contentManager, _MainPanel, Vector2.Zero, buttonSize.X, buttonSize.Y, ButtonBase.ButtonType.Completely_Normal, ButtonBase.OSButtonState.Normal);
            button.SetUpBigMenuButton("icon-log.xnb",
                "CONTENT PLAYER LOG",
                CustomColors.Background_Light,
                CustomColors.Text_Main_Dark,
                .5f,
                new Vector4(50f),
                CustomColors.Accent_Orange,
                CustomColors.Stroke_Dark,
                CustomColors.Stroke_Light,
                Color.White,
                true);
            // Each button's release handler opens its own log menu, and the handlers ignore the
            // key they receive.
            button.OnButtonReleased = new ButtonBase.ButtonEventDelegate(OnContentLogClicked);
            _Buttons.Add(button);

            button = new BigMenuButton("POP", this, contentManager, _MainPanel, Vector2.Zero, buttonSize.X, buttonSize.Y, ButtonBase.ButtonType.Completely_Normal, ButtonBase.OSButtonState.Normal);
            button.SetUpBigMenuButton("icon-log.xnb",
                "PROOF OF PLAY LOG",
                CustomColors.Background_Light,
                CustomColors.Text_Main_Dark,
                .5f,
                new Vector4(50f),
                CustomColors.Accent_Orange,
                CustomColors.Stroke_Dark,
                CustomColors.Stroke_Light,
                Color.White,
                true);
            button.OnButtonReleased = new ButtonBase.ButtonEventDelegate(OnPopLogClicked);
            _Buttons.Add(button);

            button = new BigMenuButton("LRP", this, contentManager, _MainPanel, Vector2.Zero, buttonSize.X, buttonSize.Y, ButtonBase.ButtonType.Completely_Normal, ButtonBase.OSButtonState.Normal);
            button.SetUpBigMenuButton("icon-log.xnb",
                "LOG REPORT DATA",
                CustomColors.Background_Light,
                CustomColors.Text_Main_Dark,
                .5f,
                new Vector4(50f),
                CustomColors.Accent_Orange,
                CustomColors.Stroke_Dark,
                CustomColors.Stroke_Light,
                Color.White,
                true);
            button.OnButtonReleased = new ButtonBase.ButtonEventDelegate(OnReportDataLogClicked);
            _Buttons.Add(button);

            foreach (var button1 in _Buttons)
            {
                button1.AddComponent();
            }

            // Lays out the buttons straight away with force set; whether anything moves depends on
            // _Initialized, which the layout checks.
            CalculateRotatedPositions(_InPortraitMode, true);

            BlocksDraw = true;
            BlocksInput = true;
            BlocksUpdate = true;
        }

        #region overrides

        /// <summary>
        /// Only a forced call on an initialized menu recomputes sizes and positions; otherwise only
        /// the orientation flag is stored before the base call.
        /// </summary>
        public override void CalculateRotatedPositions(bool _PortraitMode, bool force)
        {
            _InPortraitMode = _PortraitMode;
            if (force && _Initialized)
            {
                int nSizeX = Size_LandScape.X;
                int nSizeY = Size_LandScape.Y;
                if (_InPortraitMode)
                {
                    nSizeX = Size_Portrait.X;
                    nSizeY = Size_Portrait.Y;
                }

                // The panel keeps the full width but loses the header height, and that height also
                // becomes its Y offset.
                int appVersionVerticalSpace = (int)GameInterface.MainMenuHeader.GetHeaderSize(_InPortraitMode).Y;
                _MainPanel.ResetOriginalSize(nSizeX, nSizeY - appVersionVerticalSpace);
                _MainPanel.Width = nSizeX;
                _MainPanel.Height = nSizeY - appVersionVerticalSpace;
                _MainPanel.Position = new Vector2(0, appVersionVerticalSpace);

                // Portrait fits two buttons per row and landscape three, so the three buttons form
                // one row in landscape and two rows in portrait, with the third alone on the
                // second row.
                int nNumButtonsPerRow = 0;
                if (InPortraitMode)
                {
                    nNumButtonsPerRow = 2;
                }
                else
                {
                    nNumButtonsPerRow = 3;
                }

                // Rounding up counts a partly filled row: 3 buttons at 2 per row gives ceil(1.5) =
                // 2 rows.
                int nNumRows = (int)Math.Ceiling(_Buttons.Count / (double)nNumButtonsPerRow);
                int row = 0;
                int col = 0;
                // The start point centers the block: half the panel size, less half the total
                // button extent and half the gaps between buttons. With three per row, button
                // width W and spacing S, X starts at about width/2 - 3W/2 - S.
                Vector2 startPosition = new Vector2(
                    (_MainPanel.Width / 2) - ((StyleSettings.BigButton_Width * nNumButtonsPerRow) / 2) - (StyleSettings.General_Spacing_Small * (nNumButtonsPerRow - 1) / 2),
                    (_MainPanel.Height / 2) - ((StyleSettings.BigButton_Height * nNumRows) / 2) - (StyleSettings.General_Spacing_Small * (nNumRows - 1) / 2)
                    );
                foreach (var button in _Buttons)
                {
                    button.Position = new Vector2(
                        startPosition.X + (StyleSettings.BigButton_Width + StyleSettings.General_Spacing_Small) * col,
                        startPosition.Y + (StyleSettings.BigButton_Height + StyleSettings.General_Spacing_Small) * row
                        );

                    // col wraps to 0 and row advances each time a row fills, so in portrait the
                    // (col, row) positions go (0,0), (1,0), then (0,1).
                    col += 1;
                    if (col % nNumButtonsPerRow == 0)
                    {
                        row += 1;
                        col = 0;
                    }
                }
            }
            // The base implementation runs on every call, forced or not.
            base.CalculateRotatedPositions(_InPortraitMode, force);
        }

        #endregion

        #region events

        public void OnContentLogClicked(Keys k)
        {
            GameInterface.NavigationManager.ShowMenu(Navigation.MenuManager.Menus.CONTENT_PLAYER_LOG);
        }

        public void OnPopLogClicked(Keys k)
        {
            GameInterface.NavigationManager.ShowMenu(Navigation.MenuManager.Menus.PROOF_OF_PLAY_LOG);
        }

        public void OnReportDataLogClicked(Keys k)
        {
            GameInterface.NavigationManager.ShowMenu(Navigation.MenuManager.Menus.REPORT_DATA_LOG);
        }
        #endregion
    }
}
