/*
 * Builds two-button popup windows for a menu, each titled "Attention". All three methods pass the
 * same argument shape to the PopupWindow constructor: the menu's plugin services, the menu in two
 * positions, the engine's global content manager, two button labels, a message and a centre point.
 * Each method returns the new window.
 */
using Common;
using RENRORIX.Contracts;
using RENRORIX.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using RENRORIX;
using Common.Engine;

namespace RENRORIX
{
    /// <summary>
    /// Set of uility functions for creating commonly used popup windows.
    /// </summary>
    public class PopupWindowHelper
    {
        #region Public Static methods
        /// <summary>
        /// The popup is centred on the menu's panel. A panel 800 wide and 480 high gives the
        /// position (400, 240).
        /// </summary>
        public static PopupWindow CreateSaveDiscardWindow( MenuBase menu )
        {
            PopupWindow pw;
            string descString =
                "Configuration changes have not been saved. Select Save to save " +
                "changes now, or Select Discard to undo changes and exit the menu";
            // Integer division rounds odd sizes down, so a panel 801 wide still centres at x 400.
            pw = new PopupWindow( menu._PluginServices,
                menu, ( menu.Engine.GlobalContentMgr as RENRORIXContentMgr ), menu,
                "Attention", "Save", "Discard", descString, menu.Panel.Width / 2, menu.Panel.Height / 2 );
            return pw;
        }

        /// <summary>
        /// Creates the restart cancel window.
        /// </summary>
        /// <returns>The restart cancel window.</returns>
        /// <param name="menu">Menu.</param>
        public static PopupWindow CreateRestartCancelWindow( MenuBase menu )
        {
            PopupWindow pw;
            string descString =
                "Configuration changes will require app restart. Select " +
                "Restart to restart app now. Select Cancel to restart later";
            // The as cast gives null rather than throwing when the global content manager is some
            // other type.
            pw = new PopupWindow( menu._PluginServices,
                menu, ( menu.Engine.GlobalContentMgr as RENRORIXContentMgr ), menu,
                "Attention", "Restart", "Cancel", descString, menu.Panel.Width / 2, menu.Panel.Height / 2 );
            return pw;
        }

        public static PopupWindow CreateOkCancelWindow( MenuBase menu, string message )
        {
            PopupWindow pw;
            // Centres on the menu's own Width and Height rather than its panel, so a 640 by 360
            // menu gives (320, 180). The message comes from the caller.
            pw = new PopupWindow( menu._PluginServices,
                menu, ( menu.Engine.GlobalContentMgr as RENRORIXContentMgr ), menu, "Attention",
                "Ok", "Cancel", message, menu.Width / 2, menu.Height / 2 );
            return pw;
        }
        #endregion
    }
}
