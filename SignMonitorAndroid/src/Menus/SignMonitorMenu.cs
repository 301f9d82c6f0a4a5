/*
 * Builds a full-screen menu with two large buttons under a header strip, each button opening a
 * sub-menu. The constructor creates a main panel below the header, builds and registers the
 * buttons, then lays them out through CalculateRotatedPositions. That method recomputes the header
 * height, the panel size and a centered grid of buttons for portrait or landscape. Each button's
 * release handler creates its sub-menu on first use, keeps it in a field, and adds it to the
 * engine, removing it first if it is already there.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System.Threading;

using RENRORIX;
using RENRORIX.Component;
using RENRORIX.Contracts;
using Common.MenuCreation;

namespace SignMonitor.Menus
{
    public class SignMonitorMenu : MenuBase
    {
        #region Private members

        /// <summary>
        /// Area below the header that holds the buttons; its size and position are reset on every
        /// forced layout.
        /// </summary>
        private PanelScaler _MainPanel;

        /// <summary>
        /// Created on the first press of the matching button and reused afterwards, so a sub-menu
        /// object survives between openings.
        /// </summary>
        private ZalvatroServicesConnectionMenu _ServicesMenu;
        private StatusMonitoringMenu _SignMonitorMenu;
        /// <summary>
        /// Buttons are placed in the order they are added, filling rows of two from left to right.
        /// </summary>
        private List<BigMenuButton> _Buttons = new List<BigMenuButton>();

        /// <summary>
        /// Only the Y component is used, as the height reserved at the top; the default is replaced
        /// in the constructor by the interface's value for the current orientation.
        /// </summary>
        private Vector2 _headerSize = new Vector2(1920, 250);

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SignMonitor.Menus.SignMonitorMenu"/> class.
        /// </summary>
        public SignMonitorMenu(IPluginServices pluginServices, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel) : 
                base(pluginServices, parentScreen, contentManager, panel, "Sign Monitor Menu", 1920, 1080, true)
        {
            MenuBackgroundColor = CustomColors.Background_Light;

            _headerSize = GameInterface.MyInterface.GetHeaderSize(_InPortraitMode);

            // size of this panel should never be changed
            _Panel = new PanelScaler(parentScreen, contentManager, Scaler as PanelScaler, "Sign Monitor Menu Panel", Width, Height);

            // size of this panel should never be changed
            _MainPanel = new PanelScaler(this, _ContentManager, Panel, "Test Menu - Main Panel", 1920, 1080 - (int)_headerSize.Y);

            // Vector2.Zero is only a placeholder position; the real position is assigned by
            // CalculateRotatedPositions.
            BigMenuButton button = new BigMenuButton("STATUS MONITOR",
                                                      this,
                                                      contentManager,
                                                      _MainPanel,
                                                      Vector2.Zero,
                                                      305,
                                                      392);
            button.SetUpBigMenuButton("icon-signal.xnb", "STATUS MONITOR",
                                        CustomColors.Background_Light,
                                        CustomColors.Text_Main_Dark,
                                        0.5f,
                                        new Vector4(50),
                                        CustomColors.Accent_Gray,
                                        CustomColors.Stroke_Dark,
                                        CustomColors.Stroke_Light,
                                        Color.White,
                                        true);

            // This handler opens the status monitoring sub-menu.
            button.OnButtonReleased = OnConfigureClicked;
            _Buttons.Add(button);

            button = new BigMenuButton("ZALVATRO SERVICES",
                                                      this,
                                                      contentManager,
                                                      _MainPanel,
                                                      Vector2.Zero,
                                                      305,
                                                      392);
            button.SetUpBigMenuButton("icon-network.xnb", "ZALVATRO SERVICES",
                                        CustomColors.Background_Light,
                                        CustomColors.Text_Main_Dark,
                                        0.5f,
                                        new Vector4(50),
                                        CustomColors.Accent_Gray,
                                        CustomColors.Stroke_Dark,
                                        CustomColors.Stroke_Light,
                                        Color.White,
                                        true);

            button.OnButtonReleased = OnServicesClicked;
            _Buttons.Add(button);

            // Buttons are registered only after both are configured, and the layout call below
            // then positions them.
            foreach (var b in _Buttons)
            {
                b.AddComponent();
            }

            // Forced so the panel and grid are computed for the orientation known at construction.
            CalculateRotatedPositions(_InPortraitMode, true);

            BlocksDraw = true;
            BlocksInput = true;
            BlocksUpdate = true;
        }

        #region Overridden methods

        public override void CalculateRotatedPositions(bool _PortraitMode, bool force)
        {
            _InPortraitMode = _PortraitMode;

            // Layout runs only on a forced call once the menu reports itself initialized;
            // otherwise only the orientation flag is stored, and the base call still runs.
            if (force && _Initialized)
            {
                _headerSize = GameInterface.MyInterface.GetHeaderSize(_InPortraitMode);
                
                // Starts from the landscape size and switches to the portrait size when needed;
                // the panel gets the full width and that height minus the header, and is placed
                // directly under the header.
                int w = Size_LandScape.X;
                int h = Size_LandScape.Y;
                if (_InPortraitMode)
                {
                    w = Size_Portrait.X;
                    h = Size_Portrait.Y;
                }

                _MainPanel.ResetOriginalSize(w, h - (int)_headerSize.Y);
                _MainPanel.Width = w;
                _MainPanel.Height = h - (int)_headerSize.Y;
                _MainPanel.Position = new Vector2(0, (int)_headerSize.Y);

                int numInRow = 2;
                // Integer division: with the two buttons added in the constructor, numRows is 2 /
                // 2 = 1, so the grid is a single row of two.
                int numRows = _Buttons.Count / numInRow;

                int row = 0;
                int num = 0;
                // Centers the grid: X is half the panel width minus half the total button width
                // minus half the gaps between columns, and Y does the same with rows. Example: a
                // 1920-wide panel with button width W and spacing S gives X = 960 - W - S/2, so
                // the two buttons and their single gap straddle the center.
                Vector2 startPoint = new Vector2(_MainPanel.Width / 2 - StyleSettings.BigButton_Width * numInRow / 2 - StyleSettings.General_Spacing_Small * (numInRow - 1) / 2, _MainPanel.Height / 2 - StyleSettings.BigButton_Height * numRows / 2 - StyleSettings.General_Spacing_Small * (numRows - 1) / 2);
                foreach (BigMenuButton button in _Buttons)
                {
                    // Each button moves right by one button width plus spacing per column and down
                    // by one height plus spacing per row; when a row fills, num resets to 0 and
                    // row advances.
                    button.Position = new Vector2(startPoint.X + ((StyleSettings.BigButton_Width + StyleSettings.General_Spacing_Small) * num), startPoint.Y + ((StyleSettings.BigButton_Height + StyleSettings.General_Spacing_Small) * row));
                    num++;
                    if (num % numInRow == 0)
                    {
                        row++;
                        num = 0;
                    }
                }
            }

            // The base call runs on every path, forced or not.
            base.CalculateRotatedPositions(_InPortraitMode, force);
        }

        #endregion

        private void OnConfigureClicked(Keys k)
        {
            // The sub-menu is built once, sized to this menu's Width and Height and placed in the
            // shared Panel.
            if (_SignMonitorMenu == null)
            {
                _SignMonitorMenu = new StatusMonitoringMenu(_PluginServices, this, _ContentManager, Panel, Width, Height);
            }

            // Removing before adding means a repeated press leaves the engine holding the screen
            // once rather than twice.
            if (_Engine.ContainsGameScreen(_SignMonitorMenu))
            {
                _SignMonitorMenu.Remove();
            }

            _SignMonitorMenu.Add();
        }

        /// <summary>
        /// Uses the same create-once, remove-then-add pattern as OnConfigureClicked, for the
        /// services connection sub-menu, whose constructor takes no size.
        /// </summary>
        private void OnServicesClicked(Keys k)
        {
            if (_ServicesMenu == null)
            {
                _ServicesMenu = new ZalvatroServicesConnectionMenu(_PluginServices, this, _ContentManager, Panel);
            }

            if (_Engine.ContainsGameScreen(_ServicesMenu))
            {
                _ServicesMenu.Remove();
            }

            _ServicesMenu.Add();
        }
    }
}
