/*
 * Builds a full-screen menu of six large buttons, each of which opens a test screen through the
 * navigation manager when released. The constructor creates a main panel below the menu header and
 * creates and styles every button on that panel. It collects them in _Buttons, registers each with
 * the menu, and then calls CalculateRotatedPositions. That method sizes the panel for the current
 * orientation and places the buttons in a centred grid of three per row, following the order of
 * _Buttons. The click handlers ignore their key argument.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;


using RENRORIX.Contracts;
using RENRORIX.Component; using RENRORIX;
using System.Collections.Generic;

using Common.MenuCreation;
using Button = RENRORIX.Component.ButtonBase;

namespace SystemConfig
{
    /// <summary>
    /// Menu listing the device tests, laid out for both landscape and portrait orientation.
    /// </summary>
    public class TestsMenu : MenuBase
    {
        /// <summary>
        /// Area under the header that holds the buttons; it is resized and moved on every forced
        /// layout pass.
        /// </summary>
        private PanelScaler _MainPanel;

        /// <summary>
        /// The order of this list is the grid order, filled row by row: brightness, alignment and
        /// touch on the first row, then sound, network and keyboard.
        /// </summary>
        private List<BigMenuButton> _Buttons = new List<BigMenuButton>();

        public TestsMenu(IPluginServices serviceContainer,
                    IGameScreen parentScreen,
                    IMCPContentMgr contentManager,
                    PanelScaler panel)
            : base(serviceContainer, parentScreen, contentManager, panel, "Tests Menu", 1920, 1080, true)
        {
            this.MenuBackgroundColor = CustomColors.Background_Light;

            // This size is used only when the buttons are built; the grid layout spaces them with
            // StyleSettings.BigButton_Width and BigButton_Height instead.
            Point _StandardButtonSize = new Point(305, 392);

            // MAIN PANEL
            Point _HeaderSize = GameInterface.MainMenuHeader.GetHeaderSize(this._InPortraitMode).ToPoint();

            // The panel takes the whole 1920 width and the 1080 height minus the header height, so
            // it fills the space under the header.
            _MainPanel = new PanelScaler(this, this._ContentManager, this.Panel, "Test Menu - Main Panel",
                1920,
                1080 - (int)GameInterface.MainMenuHeader.GetHeaderSize(this._InPortraitMode).Y);

            // Shifting the panel down by the header height keeps it from overlapping the header.
            _MainPanel.Position = new Vector2(0, (int)GameInterface.MainMenuHeader.GetHeaderSize(this._InPortraitMode).Y);

            // Every button starts at Vector2.Zero; its real position is set only by the layout
            // pass in CalculateRotatedPositions.
            BigMenuButton _BtnBrightness = new BigMenuButton("BRIGHTNESS", this, contentManager, _MainPanel, Vector2.Zero,
                                                        _StandardButtonSize.X, _StandardButtonSize.Y,
                                                        Button.ButtonType.Selectable, Button.OSButtonState.Normal);
            _BtnBrightness.SetUpBigMenuButton("icon-brightness.xnb", "BRIGHTNESS",
                                                   CustomColors.Background_Light, CustomColors.Text_Main_Dark, 0.5f,
                                                   new Vector4(50), CustomColors.Accent_Green,
                                                   CustomColors.Stroke_Dark, CustomColors.Stroke_Light, Color.White, true);

            // Assigning with = rather than += replaces any release handler already set on the
            // button.
            _BtnBrightness.OnButtonReleased = OnBrightnessClicked;

            _Buttons.Add(_BtnBrightness);

            BigMenuButton _BtnAlignment = new BigMenuButton("ALIGNMENT", this, contentManager, _MainPanel, Vector2.Zero,
                                                        _StandardButtonSize.X, _StandardButtonSize.Y,
                                                        Button.ButtonType.Selectable, Button.OSButtonState.Normal);
            _BtnAlignment.SetUpBigMenuButton("icon-grid.xnb", "ALIGNMENT",
                                                   CustomColors.Background_Light, CustomColors.Text_Main_Dark, 0.5f,
                                                   new Vector4(50), CustomColors.Accent_Green,
                                                   CustomColors.Stroke_Dark, CustomColors.Stroke_Light, Color.White, true);

            _BtnAlignment.OnButtonReleased = OnAlignmentClicked;

            _Buttons.Add(_BtnAlignment);

            BigMenuButton _BtnTouch = new BigMenuButton("TOUCH", this, contentManager, _MainPanel, Vector2.Zero,
                                                        _StandardButtonSize.X, _StandardButtonSize.Y,
                                                        Button.ButtonType.Selectable, Button.OSButtonState.Normal);
            _BtnTouch.SetUpBigMenuButton("icon-hand.xnb", "TOUCH",
                                                   CustomColors.Background_Light, CustomColors.Text_Main_Dark, 0.5f,
                                                   new Vector4(50), CustomColors.Accent_Green,
                                                   CustomColors.Stroke_Dark, CustomColors.Stroke_Light, Color.White, true);

            _BtnTouch.OnButtonReleased = OnTouchClicked;

            _Buttons.Add(_BtnTouch);

            BigMenuButton _BtnSound = new BigMenuButton("SOUND", this, contentManager, _MainPanel, Vector2.Zero,
                                                        _StandardButtonSize.X, _StandardButtonSize.Y,
                                                        Button.ButtonType.Selectable, Button.OSButtonState.Normal);
            _BtnSound.SetUpBigMenuButton("icon-volume.xnb", "SOUND",
                                                   CustomColors.Background_Light, CustomColors.Text_Main_Dark, 0.5f,
                                                   new Vector4(50), CustomColors.Accent_Green,
                                                   CustomColors.Stroke_Dark, CustomColors.Stroke_Light, Color.White, true);

            _BtnSound.OnButtonReleased = OnSoundsClicked;

            _Buttons.Add(_BtnSound);

            BigMenuButton _BtnWifi = new BigMenuButton("NETWORK", this, contentManager, _MainPanel, Vector2.Zero,
                                                        _StandardButtonSize.X, _StandardButtonSize.Y,
                                                        Button.ButtonType.Selectable, Button.OSButtonState.Normal);
            _BtnWifi.SetUpBigMenuButton("icon-network.xnb", "NETWORK",
                                                   CustomColors.Background_Light, CustomColors.Text_Main_Dark, 0.5f,
                                                   new Vector4(50), CustomColors.Accent_Green,
                                                   CustomColors.Stroke_Dark, CustomColors.Stroke_Light, Color.White, true);

            _BtnWifi.OnButtonReleased = OnNetworkClicked;

            _Buttons.Add(_BtnWifi);

            BigMenuButton _BtnKeyboard = new BigMenuButton("KEYBOARD", this, contentManager, _MainPanel, Vector2.Zero,
                                                        _StandardButtonSize.X, _StandardButtonSize.Y,
                                                        Button.ButtonType.Selectable, Button.OSButtonState.Normal);
            _BtnKeyboard.SetUpBigMenuButton("icon-keyboard.xnb", "KEYBOARD",
                                                   CustomColors.Background_Light, CustomColors.Text_Main_Dark, 0.5f,
                                                   new Vector4(50), CustomColors.Accent_Green,
                                                   CustomColors.Stroke_Dark, CustomColors.Stroke_Light, Color.White, true);

            _BtnKeyboard.OnButtonReleased = OnKeyboardClicked;

            _Buttons.Add(_BtnKeyboard);

            // Each button is registered with the menu only after all six exist, so the list is
            // complete when the layout pass below walks it.
            foreach (BigMenuButton _Button in _Buttons)
            {
                _Button.AddComponent(this);
            }

            // Called with force set to true so that the buttons, still at Vector2.Zero, get their
            // grid positions here.
            this.CalculateRotatedPositions(this._InPortraitMode, true);

            this.BlocksDraw = true;
            this.BlocksInput = true;
            this.BlocksUpdate = true;

        }

        /// <summary>
        /// Records the orientation and, when force and _Initialized are both true, resizes the
        /// panel and repositions every button; otherwise only the stored orientation changes before
        /// the base call.
        /// </summary>
        public override void CalculateRotatedPositions(bool _PortraitMode, bool force)
        {
            // Check Orientation
            this._InPortraitMode = _PortraitMode;

            if (force && _Initialized)
            {
                // Landscape size is the default, and portrait replaces both the width and the
                // height.
                int w = this.Size_LandScape.X;
                int h = this.Size_LandScape.Y;
                if (this._InPortraitMode)
                {
                    w = this.Size_Portrait.X;
                    h = this.Size_Portrait.Y;
                }

                int HeaderHeight = (int)GameInterface.MainMenuHeader.GetHeaderSize(this._InPortraitMode).Y;

                // MainPanel
                this._MainPanel.ResetOriginalSize(w, h - HeaderHeight);
                this._MainPanel.Width = w;
                this._MainPanel.Height = h - HeaderHeight;
                this._MainPanel.Position = new Vector2(0, HeaderHeight);

                int _ButtonsPerRow = 3;
                // Integer division, so six buttons give 2 rows. A count that is not a multiple of
                // three would leave its last partial row out of the vertical centring.
                int _RowCount = this._Buttons.Count / _ButtonsPerRow;

                int _Row = 0;
                int _Column = 0;

                // Top-left of the grid, with the whole block centred in the panel. X is half the
                // panel width minus half of three button widths and minus half of two gaps. Y does
                // the same with the row count, so two rows subtract one button height and half of
                // one gap.
                Vector2 _Position = new Vector2(this._MainPanel.Width / 2 - (StyleSettings.BigButton_Width * _ButtonsPerRow) / 2 - (StyleSettings.General_Spacing_Small * (_ButtonsPerRow - 1)) / 2,
                                                this._MainPanel.Height / 2 - (StyleSettings.BigButton_Height * _RowCount) / 2 - (StyleSettings.General_Spacing_Small * (_RowCount - 1)) / 2);

                foreach (BigMenuButton _Button in _Buttons)
                {
                    // Each button is offset from the grid origin by whole button-plus-gap steps.
                    // For example, the fifth button has column 1 and row 1, so it sits one
                    // width-plus-gap to the right and one height-plus-gap down.
                    _Button.Position = new Vector2(_Position.X + ((StyleSettings.BigButton_Width + StyleSettings.General_Spacing_Small) * _Column),
                                                   _Position.Y + ((StyleSettings.BigButton_Height + StyleSettings.General_Spacing_Small) * _Row));

                    _Column++;

                    // After the third column the row advances and the column wraps to 0, filling
                    // the grid row by row.
                    if (_Column % _ButtonsPerRow == 0)
                    {
                        _Row++;
                        _Column = 0;
                    }
                }
            }
            // Runs on every call, including when the layout block above is skipped, so the base
            // menu always gets the new orientation.
            base.CalculateRotatedPositions(this._InPortraitMode, force);
        }

        /// <summary>
        /// Each handler opens one test screen by its entry in MenuManager.Menus.
        /// </summary>
        public void OnBrightnessClicked(Keys k)
        {
            GameInterface.NavigationManager.ShowMenu(Navigation.MenuManager.Menus.BRIGHTNESS_COLOR_TEST);
        }

        public void OnAlignmentClicked(Keys k)
        {
            GameInterface.NavigationManager.ShowMenu(Navigation.MenuManager.Menus.ALIGNMENT_TEST);
        }

        public void OnTouchClicked(Keys k)
        {
            GameInterface.NavigationManager.ShowMenu(Navigation.MenuManager.Menus.TOUCH_TEST);
        }

        public void OnSoundsClicked(Keys k)
        {
            GameInterface.NavigationManager.ShowMenu(Navigation.MenuManager.Menus.SOUNDS_TEST);
        }

        public void OnNetworkClicked(Keys k)
        {
            GameInterface.NavigationManager.ShowMenu(Navigation.MenuManager.Menus.NETWORK_TEST);
            // Of the six handlers, only the network handler also calls Reset, and it does so after
            // the network test menu has been requested.
            Reset();
        }

        public void OnKeyboardClicked(Keys k)
        {
            GameInterface.NavigationManager.ShowMenu(Navigation.MenuManager.Menus.KEYBOARD_TEST);
        }
    }

}
