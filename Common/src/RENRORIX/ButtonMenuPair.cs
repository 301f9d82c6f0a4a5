using RENRORIX.Contracts;

/// <summary>
/// Pairs a menu with a button that will offset to that menu.  Call back method will set the previous menu
/// to the current and display the other menu.
/// </summary>
namespace RENRORIX
{
    /// <summary>
    /// A button paired with either a menu instance or a game interface, plus a menu selection
    /// number.
    /// </summary>
    public class ButtonMenuPair
    {
        public int MenuSelection;
        public OnScreenButton Button;
        public MenuBase Menu;
        /// <summary>
        /// Set only by the game-interface constructor; stays null in the others.
        /// </summary>
        public readonly IMCPGameInterface GameInterface;
        public ButtonMenuPair() { }

        #region Pairs Menu With Button

        public ButtonMenuPair(IMCPGameInterface gameInterface,OnScreenButton btn, int menuType)
        {
            Button = btn;
            GameInterface = gameInterface;
            MenuSelection = menuType;
        }


        public ButtonMenuPair(OnScreenButton btn, MenuBase menu, int menuType)
        {
            Button = btn;
            this.Menu = menu;
            MenuSelection = menuType;
        }

        public ButtonMenuPair(OnScreenButton btn, MenuBase menu)
        {
            Button = btn;
            this.Menu = menu;
        }
        #endregion
    }
}
