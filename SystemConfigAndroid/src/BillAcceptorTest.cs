/*
 * Builds a test screen holding a single Back button, bound to the Back key, with no submenu behind
 * it. Update polls for a button press until a selection is made, then clears the selection once it
 * is handled so further presses are picked up.
 */
using System.Collections.Generic;
using Common.Engine;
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
    /// Event handling for the Bill Acceptor Test screen.
    /// </summary>
    public class BillAcceptorTest : MenuBase
    {
        /// <summary>
        /// Values double as indexes into SubMenus. TOTAL_TYPES is the count (1) and sets the list
        /// capacity.
        /// </summary>
        public enum MenuSelectionTypes
        {
            Back,

            TOTAL_TYPES
        }

        public BillAcceptorTest(IPluginServices serviceContainer, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel) :
            base(serviceContainer, parentScreen, contentManager, panel, "Bill Acceptor Test", GameInterface.Width, GameInterface.Height, false)
        {
            PageHeader = "Bill Acceptor Test";
            PageHeaderColor = new Color(128, 140, 147, 255);

            SubMenus = new List<ButtonMenuPair>((int)MenuSelectionTypes.TOTAL_TYPES);

            ButtonMenuPair toAdd;
            toAdd = new ButtonMenuPair(new OnScreenButton(this, _ContentManager, null, new Vector2(100f, 960), 192, 128, _FontName,
                                         "Back", new Color(255, 75, 75, 255), ButtonBase.ButtonType.Regular,
                                         ButtonBase.OSButtonState.EnabledWithBorders, Keys.Back), null);
            // Inserted at its enum index so that SubMenus[(int)MenuSelectionTypes.Back] finds it.
            // The null menu marks a button with no screen behind it.
            SubMenus.Insert((int)MenuSelectionTypes.Back, toAdd);

            // Back button highlighted
            toAdd.Button.FocusHighlight = true;

            // Need to re-initialize the positions/scale for each button
            foreach (ButtonMenuPair p in SubMenus)
            {
                p.Button.FocusHighlight = false;
                // Shrinks each button's label to 60% of its current text scale.
                p.Button.TextScale *= 0.6f;
                p.Button.AddComponent();

                // Only entries that own a submenu get these flags set. Back has none and is
                // skipped.
                if (p.Menu != null)
                {
                    p.Menu.BlocksDraw = true;
                    p.Menu.BlocksInput = true;
                    p.Menu.BlocksUpdate = true;
                }
            }

            BlocksDraw = true;
            BlocksInput = true;
            BlocksUpdate = true;
        }

        public override void Update(GameTime gameTime)
        {
            if (_SelectionMade == false)
            {
                CheckForButtonPress();
            }
            else if (_SelectedButton > 0)
            {
                // Reached only for an index above 0, meaning a button with a submenu. The
                // selection stays set until that submenu reports it has exited.
                if (SubMenus[_SelectedButton].Menu.Exited)
                {
                    _SelectionMade = false;
                }
            }
            else
            {
                // Index 0 is Back, which has no submenu to wait on, so the selection is cleared at
                // once.
                _SelectionMade = false;
            }

            base.Update(gameTime);
        }
    }
}
