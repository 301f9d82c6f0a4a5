/*
 * Statistics menu page whose only entry is a Back button, stored in SubMenus at the index given by
 * MenuSelectionTypes. The constructor builds and attaches the button. Update either polls for a
 * press or waits for an opened submenu to exit before accepting another.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using RENRORIX;
using RENRORIX.Contracts;
using RENRORIX.Component;

namespace SystemConfig.Logs
{
	public class StatsMenu : MenuBase
	{
        #region Menu Section Enum

        /// <summary>
        /// Values double as SubMenus indices, and TOTAL_TYPES equals the number of entries.
        /// </summary>
        public enum MenuSelectionTypes
        {
            Back,
            TOTAL_TYPES,
        }

        #endregion Menu Section Enum

        public StatsMenu(IPluginServices serviceContainer, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
			: base(serviceContainer, parentScreen, contentManager, panel, "Statistics Menu", GameInterface.Width, GameInterface.Height, false)
        {
            PageHeader = "Statistics Menu";
			PageHeaderColor = new Color(128, 140, 147);

            // Create the menus.
            SubMenus = new List<ButtonMenuPair>(1);

            // Back has a null Menu, so the submenu blocking settings in the loop below skip it.
            ButtonMenuPair backPair = new ButtonMenuPair(new OnScreenButton(this, _ContentManager, null, new Vector2(10, 10), 230, 128, _FontName, "Back", new Color(248, 151, 29)), null);
            this.SubMenus.Insert((int)MenuSelectionTypes.Back, backPair);
            backPair.Button.FocusHighlight = true;

            // Configure the buttons.
            foreach (ButtonMenuPair pairs in SubMenus)
            {
                pairs.Button.FocusHighlight = false;
                // Shrinks the button label to 60 percent of its current scale.
                pairs.Button.TextScale *= 0.6f;
                pairs.Button.AddComponent();
                
                if (pairs.Menu != null)
                {
                    pairs.Menu.BlocksDraw = true;
                    pairs.Menu.BlocksInput = true;
                    pairs.Menu.BlocksUpdate = true;
                }
            }

            BlocksDraw = true;
            BlocksInput = true;
            BlocksUpdate = true;
		}

		/// <summary>
		/// With no selection pending, it checks for presses. A selected index above 0 stays pending
		/// until its submenu reports Exited. Index 0, where Back sits, takes the last branch, which
		/// only clears the flag.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
            if (!_SelectionMade)
                CheckForButtonPress();
            else if (_SelectedButton > 0)
            {
                if (SubMenus[_SelectedButton].Menu.Exited)
                    _SelectionMade = false;
            }
            else
                _SelectionMade = false;

            base.Update(gameTime);
		}
    }
}
