/*
 * Shows the Switches and Lights Test page, whose only control defined here is a Back button placed
 * at (100, 960). The constructor registers that button as the single SubMenus entry and sets the
 * blocking flags. Update uses the inherited button check and clears the selection once Back has
 * been pressed.
 */
using System.Collections.Generic;
using System.Drawing;

using Android.OS;

using Common.MenuCreation;
using RENRORIX;
using RENRORIX.Component;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Color = Microsoft.Xna.Framework.Color;

namespace SystemConfig
{
    public class SwitchesAndLightsTest : MenuBase
    {
        #region Constructor

        public SwitchesAndLightsTest(IPluginServices serviceContainer, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
            : base(serviceContainer, parentScreen, contentManager, panel, "Switches and Lights Test", GameInterface.Width, GameInterface.Height, false)
        {
            PageHeader = "Switches and Lights Test";
            PageHeaderColor = new Color(128, 140, 147, 255);

            // Prepare submenus
            SubMenus = new List<ButtonMenuPair>(1);

            //Back button and submenu
            ButtonMenuPair backButton = new ButtonMenuPair(new OnScreenButton(this, _ContentManager, null, new Vector2(100, 960), 192, 128,
                _FontName, "Back", new Color(255, 75, 75, 255), ButtonBase.ButtonType.Rectangle_Border_Selection, ButtonBase.OSButtonState.TEXT_ONLY, Keys.Back), null, (int)MenuSelectionTypes.Back);
            // Inserted at index 0 so SubMenus lines up with MenuSelectionTypes.Back; the pair has
            // no submenu.
            SubMenus.Insert((int)MenuSelectionTypes.Back, backButton);

            //Highlight the back button
            backButton.Button.FocusHighlight = true;
            foreach (ButtonMenuPair pairButton in SubMenus)
            {
                pairButton.Button.FocusHighlight = false;
                // Button text is shrunk to 60% before the button is registered as a component.
                pairButton.Button.TextScale *= .6f; //Shrink down menu text
                pairButton.Button.AddComponent();

                if (pairButton.Menu != null)
                {
                    pairButton.Menu.BlocksDraw = true;
                    pairButton.Menu.BlocksInput = true;
                    pairButton.Menu.BlocksUpdate = true;
                }
            }

            BlocksDraw = true;
            BlocksInput = true;
            BlocksUpdate = true;
            
        }

        #endregion
        
        #region Properties
        #endregion
        #region UI Methods

        public override void Update(GameTime gameTime)
        {
            if (_SelectionMade == false)
            {
                CheckForButtonPress();
            }
            else
            {
                // Only indices above Back have submenus to wait for; a Back selection is cleared
                // right away.
                if (_SelectedButton > (int)MenuSelectionTypes.Back)
                {
                    if (SubMenus[_SelectedButton].Menu.Exited == true)
                    {
                        _SelectionMade = false;
                    }
                }
                else
                {
                    _SelectionMade = false;
                }
            }
            
            base.Update(gameTime);
        }
        #endregion
        #region Event Handling 
        #endregion
        #region Variables

        /// <summary>
        /// Back is index 0 in SubMenus, and TOTAL_TYPES counts the entries.
        /// </summary>
        public enum MenuSelectionTypes
        {
            Back,
            TOTAL_TYPES
        }

        #endregion
    }
}
