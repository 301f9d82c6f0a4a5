/*
 * Builds a full-screen audits menu whose only entry is a Back button, and tracks its selection
 * state each frame. The constructor fills SubMenus so each entry's index matches its
 * MenuSelectionTypes value, then scales and registers every button. Update polls for a press while
 * nothing is selected; once _SelectionMade is set, it waits for the chosen entry's submenu to
 * exit, or clears the flag at once for index 0.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;

using RENRORIX;
using RENRORIX.Component;
using RENRORIX.Contracts;


namespace SystemConfig.Logs
{
    public class AuditsMenu : MenuBase
    {
        #region Public Enumerations
        /// <summary>
        /// Values double as indexes into SubMenus, and TOTAL_TYPES counts the entries.
        /// </summary>
        public enum MenuSelectionTypes
        {
            Back,
            TOTAL_TYPES
        }
        #endregion

        #region Constructors
        public AuditsMenu(IPluginServices serviceContainer, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel) :
            base(serviceContainer, parentScreen, contentManager, panel, "Audits Menu", GameInterface.Width, GameInterface.Height, false)
        {
            PageHeader = "Audits Menu";
            PageHeaderColor = new Color(128, 140, 147);
            SubMenus = new List<ButtonMenuPair>(1);

            //Create back button.
            ButtonMenuPair temp = new ButtonMenuPair(new OnScreenButton(this, _ContentManager, null, new Vector2(10, 10), 230, 128, _FontName,
                "Back", new Color(248, 151, 29), ButtonBase.ButtonType.BUTTON_A, ButtonBase.OSButtonState.NORMAL, Keys.Back), null, 0);
            // Inserting at the enum value keeps SubMenus indexes aligned with MenuSelectionTypes.
            SubMenus.Insert((int)MenuSelectionTypes.Back, temp);
            temp.Button.FocusHighlight = true;

            foreach (ButtonMenuPair menuSelection in SubMenus)
            {
                menuSelection.Button.FocusHighlight = false;
                menuSelection.Button.TextScale *= 0.6f;
                menuSelection.Button.AddComponent();
                // Back carries a null menu, so only entries with a submenu get the blocking flags.
                if (menuSelection.Menu != null)
                {
                    menuSelection.Menu.BlocksDraw = true;
                    menuSelection.Menu.BlocksInput = true;
                    menuSelection.Menu.BlocksUpdate = true;
                }
            }

            BlocksDraw = true;
            BlocksInput = true;
            BlocksUpdate = true;
        }
        #endregion

        #region Overridden Methods
        public override void Update(GameTime gameTime)
        {
            if (!_SelectionMade)
            {
                CheckForButtonPress();
            }
            else if (_SelectedButton > 0)
            {
                // A submenu selection stays active until that submenu reports it has exited.
                if (SubMenus[_SelectedButton].Menu.Exited)
                {
                    _SelectionMade = false;
                }
            }
            else
            {
                // Index 0 is Back, which has no submenu to wait on, so the selection is cleared
                // here.
                _SelectionMade = false;
            }
            base.Update(gameTime);
        }
        #endregion

    }
}
