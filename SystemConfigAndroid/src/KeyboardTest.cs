using System.Collections.Generic;
using System.Linq;
using Common;
using Common.Engine;
using Common.MenuCreation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using RENRORIX;
using RENRORIX.Component;
using RENRORIX.ContentItem;
using RENRORIX.Contracts;

namespace SystemConfig
{
    /// <summary>
    /// Screen for testing the on-screen keyboard with an input field.
    /// </summary>
    public class KeyboardTest : MenuBase
    {
        private VirtualKeyboard keyboard;
        private PanelScaler _MiddlePanel;
        private List<TextComponent> Lbls = new List<TextComponent>();
        private InputFieldButton KeyboardInputField;

        public KeyboardTest(IPluginServices serviceContainer, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel) :
            base(serviceContainer, parentScreen, contentManager, panel, "Keyboard Test", 1920, 1080, true)
        {
            MenuBackgroundColor = CustomColors.Background_Light;
            keyboard = new VirtualKeyboard(_Engine.MainAppScreen, _ContentManager, _Engine.MainAppScreen);


            _MiddlePanel = new PanelScaler(this, _ContentManager, Panel, "Keyboard - Main Panel", 800, 400);

            // Title/Header - Main - Middle Panel
            Lbls.Add(CreateNewLabel(_MiddlePanel, Vector2.Zero, 800, StyleSettings.Font_HeaderSize,
                                   "Keyboard Test", CenterMode.Horizontal, CustomColors.Header_Color));
            // Sub Header - Main - Middle Panel
            Lbls.Add(CreateNewLabel(_MiddlePanel, new Vector2(0, StyleSettings.Font_HeaderSize), 800, StyleSettings.Font_SubHeaderSize,
                                   "Test the keyboard by clicking the input below and typing.", CenterMode.Horizontal, CustomColors.Sub_Header_Color));

            // Y 94 places the field under the header and sub-header labels inside the 800x400
            // panel.
            KeyboardInputField = new InputFieldButton(this, _ContentManager, _MiddlePanel, "Keyboard Test Field", new Vector2(0, 94),
                          800, StyleSettings.InputField_Height, _FontName, string.Empty, 1, StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.CenterSelf);
            KeyboardInputField.FontSize = StyleSettings.Font_SubHeaderSize;
            KeyboardInputField.OnButtonReleased = OnKeyboardPressed;

            // Forced here, but the branch only runs when _Initialized is set; otherwise only the
            // base positions are applied.
            CalculateRotatedPositions(_InPortraitMode, true);

            BlocksDraw = true;
            BlocksInput = true;
            BlocksUpdate = true;
        }

        /// <summary>
        /// Centres the middle panel for the current orientation: in landscape it sits in the space
        /// below the header, in portrait at a fixed top position.
        /// </summary>
        public override void CalculateRotatedPositions(bool _PortraitMode, bool force)
        {
            // Set the flip mode to be the same as InPortraitMode
            _InPortraitMode = _PortraitMode;

            // Before initialization the base screen orientation is not applied yet, so the panel
            // is positioned only after that.
            if (force && _Initialized)
            {
                // This forces the scaling to be applied using the application flip setting, whereas on the 
                // first screen, the base screen flip has not been applied at the time of initialization
                int width = Size_LandScape.X;
                int height = Size_LandScape.Y;

                if (_InPortraitMode)
                {
                    width = Size_Portrait.X;
                    height = Size_Portrait.Y;
                }

                int iMainMenuHeader = (int)GameInterface.MainMenuHeader.GetHeaderSize(_InPortraitMode).Y;

                //  Set Panel Offset as usual (would work for landscape and portrait mode if our scaling was all set up for portrait mode)

                if (InPortraitMode == false)
                {
                    // Height: TopOfScreen + 1/2 BottomSpace, 
                    _MiddlePanel.Position = new Vector2((width / 2) - (_MiddlePanel.Width / 2), iMainMenuHeader + ((height - iMainMenuHeader) / 2) - (_MiddlePanel.Height / 2));
                }
                else
                {
                    _MiddlePanel.Position = new Vector2((width / 2) - (_MiddlePanel.Width / 2), StyleSettings.Panel_TopPosition);
                }
            }

            // Runs after the panel offset is set, whether or not the branch above ran.
            base.CalculateRotatedPositions(_InPortraitMode, force);
        }

        private void OnKeyboardPressed(Keys k)
        {
            // Input is only claimed when the keyboard actually opens; if ShowKeyBoard returns
            // false, nothing changes.
            if (keyboard.ShowKeyBoard(KeyBoardCallBack, KeyboardInputField, KeyboardInputField, KeyboardTypes.All))
            {
                BlocksInput = true;
            }
        }

        private void KeyBoardCallBack()
        {
            // Hidden before the text is copied into the field, and this happens even when the
            // field is null.
            keyboard.HideKeyBoard();

            // Update the input field with the typed text
            if (KeyboardInputField != null)
            {
                KeyboardInputField.Text = keyboard.InputString;
            }
        }
    }
}
