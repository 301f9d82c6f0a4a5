/*
 * A full-screen settings menu for keypad PIN users, built on a working copy of the system
 * configuration that holds the users, the login-required flag and the access-button placement. The
 * constructor lays out three side-by-side panels for the main view and a shared edit panel for the
 * view, create and change-password views; SetVisibleView swaps which component list is shown and
 * then refills the fields through AdjustVisibleData. Edits reach the working copy through the
 * virtual keyboard, the pin pad and the toggle buttons. Nothing reaches the main configuration
 * until OnSavePressed copies the working copy over and saves it. Leaving with unsaved changes
 * raises a Save/Discard dialog, and saving after user edits can raise a restart dialog.
 */
using Common;
using Common.MenuCreation;
using CommonShared;
using RENRORIX;
using RENRORIX.Component;
using RENRORIX.ContentItem;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SystemConfig
{
    /// <summary>
    /// Each time the menu is added, the working copy and the cached active login are reloaded, so
    /// edits left unsaved from an earlier visit are dropped. All rights checks compare PINCategory
    /// integers, and a higher number counts as more access.
    /// </summary>
    public class PinPadMenu : MenuBase
    {
        #region enums

        /// <summary>
        /// Each value except NULL and TOTALTEXTBUTTONS is an index into TextBoxButtons. Each
        /// handler and callback finds its field by casting one of these values to int.
        /// </summary>
        private enum TextButtons
        {
            /// <summary>
            /// Marks that no field is waiting for keyboard or pin-pad input. It is -1 so that the
            /// first real field gets index 0.
            /// </summary>
            NULL = -1,

            LoggedInAs_Name,
            LoggedInAs_Access,
            LoggedInAs_Password,

            Settings_DeviceLocked,

            View_Name,
            View_Password,
            View_Access,

            Access_Location,
            Access_SizeWidth,
            Access_SizeHeight,

            Edit_Oldpw,
            Edit_Newpw,
            Edit_NewConfirmpw,

            /// <summary>
            /// Used as the count of field slots: the constructor adds this many null entries to
            /// TextBoxButtons and then fills each one. Any member added above this line needs a
            /// button created for it, because the later loop over TextBoxButtons dereferences every
            /// slot.
            /// </summary>
            TOTALTEXTBUTTONS
        }

        /// <summary>
        /// View and Create both use the View_View components and differ only in which fields
        /// AdjustVisibleData enables. Change uses View_Change, and Main uses View_Main.
        /// </summary>
        private enum Views
        {
            Main, View, Create, Change
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Holds every label built in the constructor, including the error message. Most code reads
        /// only the last entry, right after adding it, to register that label with a view list.
        /// </summary>
        private List<TextComponent> Lbls = new List<TextComponent>();
        /// <summary>
        /// Indexed by (int)TextButtons, so the list order must follow the enum, not the order in
        /// which fields are created. The toggle fields are stored here as their base type and cast
        /// back to ToggleOptionsFieldButton when an option has to be read or set.
        /// </summary>
        private List<InputFieldButton> TextBoxButtons = new List<InputFieldButton>();

        //For Switching between different views, need to keep track of all the elements in each different view, then drawable/updatable is synced up to visible.
        private List<ScreenComponent> View_Main = new List<ScreenComponent>();
        /// <summary>
        /// Visibility of these lists is switched as a whole by SetVisibleView; a component added to
        /// none of them is never hidden or shown by a view change.
        /// </summary>
        private List<ScreenComponent> View_View = new List<ScreenComponent>();
        private List<ScreenComponent> View_Change = new List<ScreenComponent>();

        /// <summary>
        /// Read by the handlers to tell apart viewing an existing user from creating one, because
        /// both share the same fields and Done button.
        /// </summary>
        private Views _ActiveView = Views.Create;
        /// <summary>
        /// Set just before the keyboard or pin pad opens and read by the shared callbacks to know
        /// which field the entry belongs to. Every callback resets it to NULL when it finishes.
        /// </summary>
        private TextButtons _LastPressedButton = TextButtons.NULL;

        /// <summary>
        /// All edits land here first. It is replaced with a fresh copy from SystemCfgHandler on
        /// each reload and after each save, so references into the old copy's Pins go stale at
        /// those points.
        /// </summary>
        CommonShared.SystemConfig _SystemConfigCopy;

        //Popup dialog used to show save warnings. 
        PopupWindow _WarningDialog;
        /// <summary>
        /// One keyboard instance is shared by the name field and the two access-size fields, and
        /// _LastPressedButton says which one it is serving.
        /// </summary>
        private VirtualKeyboard keyboard;

        private Color DisabledColor = CustomColors.LightColor(CustomColors.Accent_Orange, 1.0f);
        private Color EnabledColor = CustomColors.LightColor(CustomColors.Info, 1.0f);
        private Color HighlightColor = CustomColors.LightColor(CustomColors.Success, 1.0f);
        private Color CancelColor = CustomColors.Accent_Orange;

        /// <summary>
        /// Sits between a user's id and category name in each list item. GetPinEntryByButtonText
        /// rebuilds the same string to find the entry behind an item, so both must use this value.
        /// </summary>
        private string _DisplayDeliminator = " - ";
        /// <summary>
        /// Taken from the user list after it is set up, so that each user button created later in
        /// AddUserToList matches the list's item size.
        /// </summary>
        private Vector2 _UserItemSize = Vector2.Zero;

        /// <summary>
        /// When set, the next Update replaces _ActiveLogin with a fresh copy from the local data
        /// store and clears the flag.
        /// </summary>
        private bool _NeedToRefreshLoginInfo = false;
        /// <summary>
        /// Set by deleting a user, creating a user or changing the active user's pin. OnSavePressed
        /// clears it and opens the restart dialog.
        /// </summary>
        private bool _RequiresRestart = false;
        /// <summary>
        /// Kept hidden until ShowPinPad. Its OnEnter callback is reassigned on each show, so one
        /// pad serves the create and change-password fields.
        /// </summary>
        private PasswordPinPad _EntryPinPad = null;
        /// <summary>
        /// A copy of the logged-in entry, not the stored object, because GetActiveLogin is always
        /// called with true here. Renames and pin changes made to it stay local until save.
        /// </summary>
        private PinEntry _ActiveLogin;
        /// <summary>
        /// Set by pressing a user item or one of its view/delete options. PopulateButtonsAndData
        /// clears both selection fields whenever the list is rebuilt.
        /// </summary>
        private AdvancedIconButton _SelectedUserButton = null;
        private PinEntry _SelectedUserPinEntry = null;
        /// <summary>
        /// Shared by every validation path; each new check clears it or overwrites it, so it only
        /// ever shows the latest message.
        /// </summary>
        private TextComponent _ErrorMessage;

        private PanelScaler _LeftPanel;
        private PanelScaler _CenterPanel;
        private PanelScaler _RightPanel;
        private PanelScaler _EditPanel;
        private IconButton _SaveButton;

        //User List
        private ScrollingDropDown _UserList;

        //Flags
        bool _LastSet_IsLoginRequired = false;
        /// <summary>
        /// Records that the access button's location or size changed in the working copy, so that a
        /// save fires the position-change event. Cleared on reload and after it fires.
        /// </summary>
        private bool _NeedToTriggerAccessChange = false;

        #endregion

        #region Constructor
        /// <summary>
        /// Builds every component once, up front. Fields sit in four panels: left for login info
        /// and the lock setting, centre for the user list, right for the access hotspot and edit
        /// for the sub-views. Each component is registered with exactly one view list and then
        /// hidden; the Main view is only shown later, when Add or AddComponent calls
        /// ReloadSystemConfigAndButtons.
        /// </summary>
        public PinPadMenu( IPluginServices pluginServices, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel )
            : base( pluginServices, parentScreen, contentManager, panel, "PinPad Menu", 1920, 1080, true )
        {
            MenuBackgroundColor = CustomColors.Background_Light;
            _CustomExitLogic = true;

            // A first working copy is taken here so that fields are never bound to a null config;
            // ReloadSystemConfigAndButtons replaces it before the menu is shown.
            _SystemConfigCopy = SystemCfgHandler.GetNewWorkingCopy() as CommonShared.SystemConfig;

            //Panel to show all the components of the pinpad menu.
            _Panel = new PanelScaler( this, _ContentManager, Scaler as PanelScaler, "PinPad Menu", 1920, 1080 );

            keyboard = new VirtualKeyboard( _Engine.MainAppScreen, _ContentManager, _Engine.MainAppScreen );

            // Fills the list with placeholders so that the indexed assignments below work in any
            // order; assigning by index into an empty List<T> would throw.
            for( int i = 0; i < (int)TextButtons.TOTALTEXTBUTTONS; i++ )
            {
                TextBoxButtons.Add( null );
            }

            int iTextBoxHeight = 46;

            int saveBtnWidth = 110;
            int addBtnWidth = 220;

            // The save button is placed just below the header at the right edge, inset by the
            // utility margin. CalculateRotatedPositions repeats the same formula with the current
            // screen width.
            Vector2 headerSize = GameInterface.MainMenuHeader.GetHeaderSize( _InPortraitMode );

            _SaveButton = new IconButton( "SAVE", this, _ContentManager, Panel, new Vector2( headerSize.X - StyleSettings.UtilityButton_Margin - StyleSettings.UtilityButton_Size.X, headerSize.Y + StyleSettings.UtilityButton_Margin ), StyleSettings.UtilityButton_Size.X, StyleSettings.UtilityButton_Size.Y,
                ButtonBase.OSButtonState.Active, ButtonBase.ButtonType.Standard, GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture );
            _SaveButton.SetUpButton( "icon-save.xnb", "SAVE", StyleSettings.UtilityButton_ContentColor, StyleSettings.UtilityButton_ContentColor, (float)StyleSettings.UtilityButton_TextHeightScale, StyleSettings.UtilityButton_IconGap,
                StyleSettings.UtilityButton_Padding, IconButton.ContentAlignment.MidLeft, Color.White, StyleSettings.UtilityButton_DownColor, true, true );
            _SaveButton.OnButtonReleased = OnSavePressed;
            View_Main.Add( _SaveButton );

            //Panels
            _LeftPanel = new PanelScaler( this, _ContentManager, Panel, "Pinpad Menu - Left Panel", 400, 680 );
            _CenterPanel = new PanelScaler( this, _ContentManager, Panel, "Pinpad Menu - Center Panel", 600, 680 );
            _RightPanel = new PanelScaler( this, _ContentManager, Panel, "Pinpad Menu - Right Panel", 400, 400 );
            _EditPanel = new PanelScaler( this, _ContentManager, Panel, "Pinpad Menu - Center Panel", 400, 680 );

            // Puts the user list's panel at depth 0; the other panels keep their default depth.
            _CenterPanel.Depth = 0;


            //Current Login Information
            int Gap = StyleSettings.Label_InputGap;
            // Every field row advances this cursor. The label sits at the cursor, the field
            // Font_SubHeaderSize + Gap below it, and the cursor then moves to the field's bottom
            // plus Gap. For instance, with a 24 font size, gap 8 and field height 46, a row
            // starting at 94 puts its field at 126 and the next row at 180.
            Vector2 currentPosition = new Vector2( 0, 94 );

            Lbls.Add( CreateNewLabel( _LeftPanel, new Vector2( currentPosition.X, 0 ), 352,
                StyleSettings.Font_HeaderSize, "Current Login Information", RENRORIX.Contracts.CenterMode.Horizontal, CustomColors.Header_Color, true, false, true ) );
            View_Main.Add( Lbls[Lbls.Count - 1] );

            Lbls.Add( CreateNewLabel( _LeftPanel, currentPosition, 400, StyleSettings.Font_SubHeaderSize,
                "Name", RENRORIX.Contracts.CenterMode.Horizontal, CustomColors.Label_Color, true, false, true ) );

            TextBoxButtons[(int)TextButtons.LoggedInAs_Name] = new InputFieldButton( this, _ContentManager, _LeftPanel, TextButtons.LoggedInAs_Name.ToString(),
                new Vector2( currentPosition.X, currentPosition.Y + StyleSettings.Font_SubHeaderSize + Gap ),
                400, StyleSettings.InputField_Height, _FontName, string.Empty, 1, StyleSettings.Border_Radius,
                CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, RENRORIX.Contracts.CenterMode.Horizontal, Keys.None, "" );
            TextBoxButtons[(int)TextButtons.LoggedInAs_Name].FontSize = StyleSettings.Font_SubHeaderSize;
            // The logged-in fields only display data, so input is turned off; AdjustVisibleData
            // writes their text directly.
            TextBoxButtons[(int)TextButtons.LoggedInAs_Name].SetInputEnabled( false );
            currentPosition = new Vector2( currentPosition.X, (int)TextBoxButtons[(int)TextButtons.LoggedInAs_Name].Position.Y + TextBoxButtons[(int)TextButtons.LoggedInAs_Name].Height + Gap );
            View_Main.Add( TextBoxButtons[(int)TextButtons.LoggedInAs_Name] );
            View_Main.Add( Lbls[Lbls.Count - 1] );

            Lbls.Add( CreateNewLabel( _LeftPanel, currentPosition, 400, StyleSettings.Font_SubHeaderSize,
                "Access", RENRORIX.Contracts.CenterMode.Horizontal, CustomColors.Label_Color, true, false, true ) );

            TextBoxButtons[(int)TextButtons.LoggedInAs_Access] = new InputFieldButton( this, _ContentManager, _LeftPanel, TextButtons.LoggedInAs_Access.ToString(),
                new Vector2( currentPosition.X, currentPosition.Y + StyleSettings.Font_SubHeaderSize + Gap ), 400,
                StyleSettings.InputField_Height, _FontName, string.Empty, 1, StyleSettings.Border_Radius, CustomColors.InputField_Border,
                CustomColors.InputField_Background, CustomColors.InputField_Font, RENRORIX.Contracts.CenterMode.Horizontal, Keys.None, "" );
            TextBoxButtons[(int)TextButtons.LoggedInAs_Access].FontSize = StyleSettings.Font_SubHeaderSize;
            TextBoxButtons[(int)TextButtons.LoggedInAs_Access].SetInputEnabled( false );
            currentPosition = new Vector2( currentPosition.X, (int)TextBoxButtons[(int)TextButtons.LoggedInAs_Access].Position.Y + TextBoxButtons[(int)TextButtons.LoggedInAs_Access].Height + Gap );
            View_Main.Add( TextBoxButtons[(int)TextButtons.LoggedInAs_Access] );
            View_Main.Add( Lbls[Lbls.Count - 1] );

            Lbls.Add( CreateNewLabel( _LeftPanel, currentPosition, 400, StyleSettings.Font_SubHeaderSize,
                "Password", RENRORIX.Contracts.CenterMode.Horizontal, CustomColors.Label_Color, true, false, true ) );

            TextBoxButtons[(int)TextButtons.LoggedInAs_Password] = new InputFieldButton( this, _ContentManager, _LeftPanel, TextButtons.LoggedInAs_Password.ToString(),
                new Vector2( currentPosition.X, currentPosition.Y + StyleSettings.Font_SubHeaderSize + Gap ), 400,
                StyleSettings.InputField_Height, _FontName, string.Empty, 1, StyleSettings.Border_Radius, CustomColors.InputField_Border,
                CustomColors.InputField_Background, CustomColors.InputField_Font, RENRORIX.Contracts.CenterMode.Horizontal, Keys.None, "" );
            TextBoxButtons[(int)TextButtons.LoggedInAs_Password].FontSize = StyleSettings.Font_SubHeaderSize;
            TextBoxButtons[(int)TextButtons.LoggedInAs_Password].SetInputEnabled( false );
            // X is set so that the 220-wide change-password button ends at the right edge of the
            // 400-wide left panel: 400 - 220 = 180. Y continues below the password field.
            currentPosition = new Vector2( _LeftPanel.Width - addBtnWidth, TextBoxButtons[(int)TextButtons.LoggedInAs_Password].Position.Y + TextBoxButtons[(int)TextButtons.LoggedInAs_Password].Height + Gap );
            View_Main.Add( TextBoxButtons[(int)TextButtons.LoggedInAs_Password] );
            View_Main.Add( Lbls[Lbls.Count - 1] );

            Texture2D changePassBackGround = Common.Engine.RoundedRectangle.CreateBorderedRectangle( _Engine.GraphicsDevice, addBtnWidth, iTextBoxHeight, 2, 1,
                CustomColors.DarkenColor( CustomColors.Info, 1 ), CustomColors.Info );
            IconButton changePass = new IconButton( "CHANGE PASSWORD", this, _ContentManager, _LeftPanel,  currentPosition, addBtnWidth, iTextBoxHeight,
                ButtonBase.OSButtonState.Active, ButtonBase.ButtonType.Standard, changePassBackGround, changePassBackGround, changePassBackGround, changePassBackGround );
            changePass.SetUpButton( "icon-lock.xnb", "CHANGE PASSWORD", Color.White, Color.White, 0.5f, 10,
                new Vector4( 10 ), IconButton.ContentAlignment.MidLeft, Color.White, CustomColors.DarkenColor( Color.White, 1 ), true, true );
            // Opens the change-password view only when someone is logged in, see
            // OnPasswordChangePressed.
            changePass.OnButtonReleased = OnPasswordChangePressed;
            changePass.AddComponent( this );
            View_Main.Add( changePass );


            // Leaves a 100-unit gap between the change-password button and the General Settings
            // header.
            currentPosition = new Vector2( 0, currentPosition.Y + 100 );

            //General Settings
            Lbls.Add( CreateNewLabel( _LeftPanel, currentPosition, 400, StyleSettings.Font_HeaderSize,
                "General Settings", RENRORIX.Contracts.CenterMode.Horizontal, CustomColors.Header_Color, true, false, true ) );
            View_Main.Add( Lbls[Lbls.Count - 1] );
            currentPosition = new Vector2( 0, currentPosition.Y + 94 );

            Lbls.Add( CreateNewLabel( _LeftPanel, currentPosition, 352, StyleSettings.Font_SubHeaderSize,
                "Device Password Locked", RENRORIX.Contracts.CenterMode.Horizontal, CustomColors.Label_Color, true, false, true ) );


            // The lock toggle's options are the framework's "True" and "False" strings, so
            // OnDeviceLockedPressed can read the selection back with bool.TryParse and
            // AdjustVisibleData can select it with bool.ToString.
            List<string> ToggleOptions = new List<string>();
            ToggleOptions.Add( bool.TrueString );
            ToggleOptions.Add( bool.FalseString );

            TextBoxButtons[(int)TextButtons.Settings_DeviceLocked] = new ToggleOptionsFieldButton( this, _ContentManager, _LeftPanel, TextButtons.Settings_DeviceLocked.ToString(),
                ToggleOptions, new Vector2( currentPosition.X, currentPosition.Y + StyleSettings.Font_SubHeaderSize + Gap ),
                400, StyleSettings.InputField_Height, _FontName, string.Empty, 1, StyleSettings.Border_Radius,
                CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, RENRORIX.Contracts.CenterMode.Horizontal, Keys.None );
            TextBoxButtons[(int)TextButtons.Settings_DeviceLocked].FontSize = StyleSettings.Font_SubHeaderSize;
            // The lock field has no text entry; pressing it runs the rights check in
            // OnDeviceLockedPressed before the selection changes.
            TextBoxButtons[(int)TextButtons.Settings_DeviceLocked].OnButtonReleased = OnDeviceLockedPressed;
            currentPosition = new Vector2( currentPosition.X, TextBoxButtons[(int)TextButtons.Settings_DeviceLocked].Position.Y + TextBoxButtons[(int)TextButtons.Settings_DeviceLocked].Height + Gap );
            View_Main.Add( TextBoxButtons[(int)TextButtons.Settings_DeviceLocked] );
            View_Main.Add( Lbls[Lbls.Count - 1] );

            //Center Panel;
            //Users In List
            Lbls.Add( CreateNewLabel( _CenterPanel, Vector2.Zero, 400, StyleSettings.Font_HeaderSize,
                "Users", RENRORIX.Contracts.CenterMode.Left, CustomColors.Header_Color, true, false, true ) );
            View_Main.Add( Lbls[Lbls.Count - 1] );
            Lbls.Add( CreateNewLabel( _CenterPanel, new Vector2( 0, StyleSettings.Font_HeaderSize ), 400, StyleSettings.Font_SubHeaderSize,
                "Accounts/Users listed in the system.", RENRORIX.Contracts.CenterMode.Left, CustomColors.Sub_Header_Color, true, false, false ) );
            View_Main.Add( Lbls[Lbls.Count - 1] );

            Texture2D addUserBackGround = Common.Engine.RoundedRectangle.CreateBorderedRectangle( _Engine.GraphicsDevice, saveBtnWidth, iTextBoxHeight, 2, 1,
                CustomColors.DarkenColor( CustomColors.Info, 1 ), CustomColors.Info );
            // The NEW button is right-aligned in the 600-wide centre panel at x = 600 - 110 = 490,
            // on the same row as the Users header.
            IconButton addUser = new IconButton( "New Pinpad", this, _ContentManager, _CenterPanel, new Vector2( _CenterPanel.Width - saveBtnWidth, 0 ), saveBtnWidth,
                iTextBoxHeight, ButtonBase.OSButtonState.Active, ButtonBase.ButtonType.Standard, addUserBackGround, addUserBackGround, addUserBackGround,
                addUserBackGround );
            addUser.SetUpButton( "icon-plus.xnb", "NEW", Color.White, Color.White, 0.5f, 10,
                new Vector4( 10 ), IconButton.ContentAlignment.MidLeft, Color.White, CustomColors.DarkenColor( Color.White, 1 ), true, true );
            addUser.OnButtonReleased = OnCreatePressed;
            addUser.AddComponent( this );
            View_Main.Add( addUser );

            // The list starts at y 94 and is 574 tall, so it ends at 668 inside the 680-tall
            // centre panel. Its items are created later by AddUserToList.
            _UserList = new ScrollingDropDown( this, contentManager, _CenterPanel, new Vector2( 0, 94 ), 600, 574, "User List Drop Down", Depth );
            _UserList.SetUpScrollingList( 50, CustomColors.Background_Light_Accent, CustomColors.Background_Light_Accent, CustomColors.DarkenColor( CustomColors.Background_Light_Accent, 1 ), 2, 2, false, false, true, false );
            _UserItemSize = new Vector2( _UserList.ItemSize.X, _UserList.ItemSize.Y );
            View_Main.Add( _UserList );

            List<string> accessLocations = new List<string>();
            // Builds the location names by casting 0, 1, 2, … to the enum, which gives the right
            // names only while the enum's values run from 0 without gaps. OnAccessLocationPressed
            // parses these names back into enum values.
            for( int i = 0; i < Enum.GetValues( typeof( CommonShared.ConfigurationAccess.AccessButtonLocations ) ).Length; i++ )
            {
                accessLocations.Add( ( (CommonShared.ConfigurationAccess.AccessButtonLocations)i ).ToString() );
            }

            currentPosition = new Vector2( 0, 94 );
            Lbls.Add( CreateNewLabel( _RightPanel, new Vector2( currentPosition.X, 0 ), 352,
                StyleSettings.Font_HeaderSize, "Pinpad/Menu Hotspot", RENRORIX.Contracts.CenterMode.Horizontal, CustomColors.Header_Color, true, false, true ) );
            View_Main.Add( Lbls[Lbls.Count - 1] );

            Lbls.Add( CreateNewLabel( _RightPanel, currentPosition, 400, StyleSettings.Font_SubHeaderSize,
                "Location", RENRORIX.Contracts.CenterMode.Horizontal, CustomColors.Label_Color, true, false, true ) );
            // The right panel starts its own row cursor at 94 under the Pinpad/Menu Hotspot
            // header. Location is a cycling toggle, while width and height open the numeric
            // keyboard.
            TextBoxButtons[(int)TextButtons.Access_Location] = new ToggleOptionsFieldButton( this, _ContentManager, _RightPanel, TextButtons.Access_Location.ToString(),
                accessLocations, new Vector2( currentPosition.X, currentPosition.Y + StyleSettings.Font_SubHeaderSize + Gap ),
                400, StyleSettings.InputField_Height, _FontName, string.Empty, 1, StyleSettings.Border_Radius, CustomColors.InputField_Border,
                CustomColors.InputField_Background, CustomColors.InputField_Font, RENRORIX.Contracts.CenterMode.Horizontal, Keys.None );
            TextBoxButtons[(int)TextButtons.Access_Location].FontSize = StyleSettings.Font_SubHeaderSize;
            TextBoxButtons[(int)TextButtons.Access_Location].OnButtonReleased = OnAccessLocationPressed;
            currentPosition = new Vector2( currentPosition.X, TextBoxButtons[(int)TextButtons.Access_Location].Position.Y + TextBoxButtons[(int)TextButtons.Access_Location].Height + Gap );
            View_Main.Add( TextBoxButtons[(int)TextButtons.Access_Location] );
            View_Main.Add( Lbls[Lbls.Count - 1] );

            Lbls.Add( CreateNewLabel( _RightPanel, currentPosition, 400, StyleSettings.Font_SubHeaderSize,
                "Width", RENRORIX.Contracts.CenterMode.Horizontal, CustomColors.Label_Color, true, false, true ) );
            TextBoxButtons[(int)TextButtons.Access_SizeWidth] = new InputFieldButton( this, _ContentManager, _RightPanel, TextButtons.Access_SizeWidth.ToString(),
                new Vector2( currentPosition.X, currentPosition.Y + StyleSettings.Font_SubHeaderSize + Gap ), 400,
                StyleSettings.InputField_Height, _FontName, string.Empty, 1, StyleSettings.Border_Radius, CustomColors.InputField_Border,
                CustomColors.InputField_Background, CustomColors.InputField_Font, RENRORIX.Contracts.CenterMode.Horizontal, Keys.None, "" );
            TextBoxButtons[(int)TextButtons.Access_SizeWidth].FontSize = StyleSettings.Font_SubHeaderSize;
            TextBoxButtons[(int)TextButtons.Access_SizeWidth].OnButtonReleased = OnAccessWidthPressed;
            currentPosition = new Vector2( currentPosition.X, TextBoxButtons[(int)TextButtons.Access_SizeWidth].Position.Y + TextBoxButtons[(int)TextButtons.Access_SizeWidth].Height + Gap );
            View_Main.Add( TextBoxButtons[(int)TextButtons.Access_SizeWidth] );
            View_Main.Add( Lbls[Lbls.Count - 1] );

            Lbls.Add( CreateNewLabel( _RightPanel, currentPosition, 400, StyleSettings.Font_SubHeaderSize,
                "Height", RENRORIX.Contracts.CenterMode.Horizontal, CustomColors.Label_Color, true, false, true ) );
            TextBoxButtons[(int)TextButtons.Access_SizeHeight] = new InputFieldButton( this, _ContentManager, _RightPanel, TextButtons.Access_SizeHeight.ToString(),
                new Vector2( currentPosition.X, currentPosition.Y + StyleSettings.Font_SubHeaderSize + Gap ), 400,
                StyleSettings.InputField_Height, _FontName, string.Empty, 1, StyleSettings.Border_Radius, CustomColors.InputField_Border,
                CustomColors.InputField_Background, CustomColors.InputField_Font, RENRORIX.Contracts.CenterMode.Horizontal, Keys.None, "" );
            TextBoxButtons[(int)TextButtons.Access_SizeHeight].FontSize = StyleSettings.Font_SubHeaderSize;
            TextBoxButtons[(int)TextButtons.Access_SizeHeight].OnButtonReleased = OnAccessHeightPressed;
            currentPosition = new Vector2( currentPosition.X, TextBoxButtons[(int)TextButtons.Access_SizeHeight].Position.Y + TextBoxButtons[(int)TextButtons.Access_SizeHeight].Height + Gap );
            View_Main.Add( TextBoxButtons[(int)TextButtons.Access_SizeHeight] );
            View_Main.Add( Lbls[Lbls.Count - 1] );

            // The view/create and change-password sections both start at y 94 on the same edit
            // panel; only one of the two lists is ever visible, so their fields can overlap.
            currentPosition = new Vector2( 0, 94 );

            //User View Section
            Lbls.Add( CreateNewLabel( _EditPanel, Vector2.Zero, 400, StyleSettings.Font_HeaderSize,
                "View Selected User", RENRORIX.Contracts.CenterMode.Left, CustomColors.Header_Color, true, false, true ) );
            View_View.Add( Lbls[Lbls.Count - 1] );

            //Name
            Lbls.Add( CreateNewLabel( _EditPanel, currentPosition, 400, StyleSettings.Font_SubHeaderSize,
                "Name", RENRORIX.Contracts.CenterMode.Horizontal, CustomColors.Label_Color, true, false, true ) );
            TextBoxButtons[(int)TextButtons.View_Name] = new InputFieldButton( this, _ContentManager, _EditPanel, TextButtons.View_Name.ToString(),
                new Vector2( currentPosition.X, currentPosition.Y + StyleSettings.Font_SubHeaderSize + Gap ), 400,
                StyleSettings.InputField_Height, _FontName, string.Empty, 1, StyleSettings.Border_Radius, CustomColors.InputField_Border,
                CustomColors.InputField_Background, CustomColors.InputField_Font, RENRORIX.Contracts.CenterMode.Horizontal, Keys.None, "" );
            TextBoxButtons[(int)TextButtons.View_Name].FontSize = StyleSettings.Font_SubHeaderSize;
            // Disabled by default; AdjustVisibleData turns it on in Create mode, or in View mode
            // when the logged-in user's category is at least the selected user's.
            TextBoxButtons[(int)TextButtons.View_Name].SetInputEnabled( false );
            TextBoxButtons[(int)TextButtons.View_Name].OnButtonReleased = OnViewNamePressed;
            currentPosition = new Vector2( currentPosition.X, TextBoxButtons[(int)TextButtons.View_Name].Position.Y + TextBoxButtons[(int)TextButtons.View_Name].Height + Gap );
            View_View.Add( TextBoxButtons[(int)TextButtons.View_Name] );
            View_View.Add( Lbls[Lbls.Count - 1] );

            //Password
            Lbls.Add( CreateNewLabel( _EditPanel, currentPosition, 400, StyleSettings.Font_SubHeaderSize,
                "Password", RENRORIX.Contracts.CenterMode.Horizontal, CustomColors.Label_Color, true, false, true ) );
            TextBoxButtons[(int)TextButtons.View_Password] = new InputFieldButton( this, _ContentManager, _EditPanel, TextButtons.View_Password.ToString(),
                new Vector2( currentPosition.X, currentPosition.Y + StyleSettings.Font_SubHeaderSize + Gap ), 400,
                StyleSettings.InputField_Height, _FontName, string.Empty, 1, StyleSettings.Border_Radius, CustomColors.InputField_Border,
                CustomColors.InputField_Background, CustomColors.InputField_Font, RENRORIX.Contracts.CenterMode.Horizontal, Keys.None, "" );
            TextBoxButtons[(int)TextButtons.View_Password].FontSize = StyleSettings.Font_SubHeaderSize;
            TextBoxButtons[(int)TextButtons.View_Password].SetInputEnabled( false );
            TextBoxButtons[(int)TextButtons.View_Password].OnButtonReleased = OnViewPasswordPressed;
            currentPosition = new Vector2( currentPosition.X, TextBoxButtons[(int)TextButtons.View_Password].Position.Y + TextBoxButtons[(int)TextButtons.View_Password].Height + Gap );
            View_View.Add( TextBoxButtons[(int)TextButtons.View_Password] );
            View_View.Add( Lbls[Lbls.Count - 1] );

            //Access
            List<string> ToggleOptionsPin = new List<string>();
            // The access options are the category names for the integers 0 up to
            // TOTAL_PIN_CATEGORIES - 1. OnViewDonePressed parses the chosen name back and accepts
            // only values strictly between None and TOTAL_PIN_CATEGORIES.
            for( int i = 0; i < (int)KeypadPinCategory.TOTAL_PIN_CATEGORIES; i++ )
            {
                ToggleOptionsPin.Add( ( (KeypadPinCategory)i ).ToString() );
            }
            Lbls.Add( CreateNewLabel( _EditPanel, currentPosition, 400, StyleSettings.Font_SubHeaderSize,
                "Access Type", RENRORIX.Contracts.CenterMode.Horizontal, CustomColors.Label_Color, true, false, true ) );
            TextBoxButtons[(int)TextButtons.View_Access] = new ToggleOptionsFieldButton( this, _ContentManager, _EditPanel, TextButtons.View_Access.ToString(),
                ToggleOptionsPin, new Vector2( currentPosition.X, currentPosition.Y + StyleSettings.Font_SubHeaderSize + Gap ),
                400, StyleSettings.InputField_Height, _FontName, string.Empty, 1, StyleSettings.Border_Radius,
                CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, RENRORIX.Contracts.CenterMode.Horizontal, Keys.None );
            TextBoxButtons[(int)TextButtons.View_Access].FontSize = StyleSettings.Font_SubHeaderSize;
            TextBoxButtons[(int)TextButtons.View_Access].SetInputEnabled( false );
            TextBoxButtons[(int)TextButtons.View_Access].OnButtonReleased = OnViewAccessPressed;
            currentPosition = new Vector2( currentPosition.X, TextBoxButtons[(int)TextButtons.View_Access].Position.Y + TextBoxButtons[(int)TextButtons.View_Access].Height + Gap );
            View_View.Add( TextBoxButtons[(int)TextButtons.View_Access] );
            View_View.Add( Lbls[Lbls.Count - 1] );


            // These two textures are reused for the Done and Cancel buttons of the change-password
            // section further down.
            Texture2D DoneButtonDefault = Common.Engine.RoundedRectangle.CreateBorderedRectangle( _Engine.GraphicsDevice, saveBtnWidth, iTextBoxHeight, 2, 1,
                CustomColors.DarkenColor( CustomColors.Success, 1 ), CustomColors.Success );
            IconButton DoneButton = new IconButton( "Edit Done", this, _ContentManager, _EditPanel, currentPosition, saveBtnWidth, iTextBoxHeight,
                ButtonBase.OSButtonState.Active, ButtonBase.ButtonType.Standard, DoneButtonDefault, DoneButtonDefault, DoneButtonDefault, DoneButtonDefault );
            DoneButton.SetUpButton( "icon-check.xnb", "DONE", Color.White, Color.White, 0.5f, 10,
                new Vector4( 10 ), IconButton.ContentAlignment.MidLeft,
                Color.White, CustomColors.DarkenColor( Color.White, 1 ), true, true );
            // The same Done button serves both View and Create; OnViewDonePressed branches on
            // _ActiveView.
            DoneButton.OnButtonReleased = OnViewDonePressed;
            DoneButton.AddComponent( this );
            View_View.Add( DoneButton );

            // Cancel is right-aligned on the Done row: with a 400-wide edit panel and a 110-wide
            // Done button it starts at x 290.
            currentPosition.X = _EditPanel.Width - DoneButton.Width;

            Texture2D CancelButtonDefault = Common.Engine.RoundedRectangle.CreateBorderedRectangle( _Engine.GraphicsDevice, saveBtnWidth, iTextBoxHeight, 2, 1,
                CustomColors.DarkenColor( CustomColors.Accent_Orange, 1 ), CustomColors.Accent_Orange );
            IconButton CancelButton = new IconButton( "Edit Cancel", this, _ContentManager, _EditPanel, currentPosition, saveBtnWidth,
                iTextBoxHeight, ButtonBase.OSButtonState.Active, ButtonBase.ButtonType.Standard, CancelButtonDefault, CancelButtonDefault, CancelButtonDefault,
                CancelButtonDefault );
            CancelButton.SetUpButton( "icon-plus.xnb", "CANCEL", Color.White, Color.White, 0.5f, 10,
                new Vector4( 10 ), IconButton.ContentAlignment.MidLeft,
                Color.White, CustomColors.DarkenColor( Color.White, 1 ), true, true );
            // Rotating the plus icon by π/4, which is 45 degrees, turns it into a cross for
            // Cancel.
            CancelButton.SetIconRotation( MathHelper.PiOver4 );
            CancelButton.OnButtonReleased = OnViewCancelPressed;
            CancelButton.AddComponent( this );
            View_View.Add( CancelButton );

            //User Change Password Section
            currentPosition = new Vector2( 0, 94 );

            // The change-password fields have input enabled but open the pin pad instead of the
            // keyboard, through their OnEdit…Pressed handlers.
            Lbls.Add( CreateNewLabel( _EditPanel, currentPosition, 400, StyleSettings.Font_SubHeaderSize,
                "Old Password", RENRORIX.Contracts.CenterMode.Horizontal, CustomColors.Label_Color, true, false, true ) );
            TextBoxButtons[(int)TextButtons.Edit_Oldpw] = new InputFieldButton( this, _ContentManager, _EditPanel, TextButtons.Edit_Oldpw.ToString(),
                new Vector2( currentPosition.X, currentPosition.Y + StyleSettings.Font_SubHeaderSize + Gap ), 400,
                StyleSettings.InputField_Height, _FontName, string.Empty, 1, StyleSettings.Border_Radius, CustomColors.InputField_Border,
                CustomColors.InputField_Background, CustomColors.InputField_Font, RENRORIX.Contracts.CenterMode.Horizontal, Keys.None, "" );
            TextBoxButtons[(int)TextButtons.Edit_Oldpw].FontSize = StyleSettings.Font_SubHeaderSize;
            TextBoxButtons[(int)TextButtons.Edit_Oldpw].OnButtonReleased = OnEditOldPasswordPressed;
            currentPosition = new Vector2( currentPosition.X, TextBoxButtons[(int)TextButtons.Edit_Oldpw].Position.Y + TextBoxButtons[(int)TextButtons.Edit_Oldpw].Height + Gap );
            View_Change.Add( TextBoxButtons[(int)TextButtons.Edit_Oldpw] );
            View_Change.Add( Lbls[Lbls.Count - 1] );

            Lbls.Add( CreateNewLabel( _EditPanel, currentPosition, 400, StyleSettings.Font_SubHeaderSize,
                "New Password", RENRORIX.Contracts.CenterMode.Horizontal, CustomColors.Label_Color, true, false, true ) );
            TextBoxButtons[(int)TextButtons.Edit_Newpw] = new InputFieldButton( this, _ContentManager, _EditPanel, TextButtons.Edit_Newpw.ToString(),
                new Vector2( currentPosition.X, currentPosition.Y + StyleSettings.Font_SubHeaderSize + Gap ), 400,
                StyleSettings.InputField_Height, _FontName, string.Empty, 1, StyleSettings.Border_Radius, CustomColors.InputField_Border,
                CustomColors.InputField_Background, CustomColors.InputField_Font, RENRORIX.Contracts.CenterMode.Horizontal, Keys.None, "" );
            TextBoxButtons[(int)TextButtons.Edit_Newpw].FontSize = StyleSettings.Font_SubHeaderSize;
            TextBoxButtons[(int)TextButtons.Edit_Newpw].OnButtonReleased = OnEditNewPasswordPressed;
            currentPosition = new Vector2( currentPosition.X, TextBoxButtons[(int)TextButtons.Edit_Newpw].Position.Y + TextBoxButtons[(int)TextButtons.Edit_Newpw].Height + Gap );
            View_Change.Add( TextBoxButtons[(int)TextButtons.Edit_Newpw] );
            View_Change.Add( Lbls[Lbls.Count - 1] );

            Lbls.Add( CreateNewLabel( _EditPanel, currentPosition, 400, StyleSettings.Font_SubHeaderSize,
                "Confirm New Password", RENRORIX.Contracts.CenterMode.Horizontal, CustomColors.Label_Color, true, false, true ) );
            TextBoxButtons[(int)TextButtons.Edit_NewConfirmpw] = new InputFieldButton( this, _ContentManager, _EditPanel, TextButtons.Edit_NewConfirmpw.ToString(),
                new Vector2( currentPosition.X, currentPosition.Y + StyleSettings.Font_SubHeaderSize + Gap ), 400,
                StyleSettings.InputField_Height, _FontName, string.Empty, 1, StyleSettings.Border_Radius, CustomColors.InputField_Border,
                CustomColors.InputField_Background, CustomColors.InputField_Font, RENRORIX.Contracts.CenterMode.Horizontal, Keys.None, "" );
            TextBoxButtons[(int)TextButtons.Edit_NewConfirmpw].FontSize = StyleSettings.Font_SubHeaderSize;
           TextBoxButtons[(int)TextButtons.Edit_NewConfirmpw].OnButtonReleased = OnEditNewConfirmPasswordPressed;
            currentPosition = new Vector2( currentPosition.X, TextBoxButtons[(int)TextButtons.Edit_NewConfirmpw].Position.Y + TextBoxButtons[(int)TextButtons.Edit_NewConfirmpw].Height + Gap );
            View_Change.Add( TextBoxButtons[(int)TextButtons.Edit_NewConfirmpw] );
            View_Change.Add( Lbls[Lbls.Count - 1] );

            // The DoneButton and CancelButton locals are reused for new button objects. The view
            // section's buttons are already stored in View_View, so overwriting the locals does
            // not lose them.
            DoneButton = new IconButton( "Password Done", this, _ContentManager, _EditPanel, currentPosition, saveBtnWidth, iTextBoxHeight,
                ButtonBase.OSButtonState.Active, ButtonBase.ButtonType.Standard, DoneButtonDefault, DoneButtonDefault, DoneButtonDefault, DoneButtonDefault );
            DoneButton.SetUpButton( "icon-check.xnb", "DONE", Color.White, Color.White, 0.5f, 10,
                new Vector4( 10 ), IconButton.ContentAlignment.MidLeft,
                Color.White, CustomColors.DarkenColor( Color.White, 1 ), true, true );
            DoneButton.OnButtonReleased = OnEditDonePressed;
            DoneButton.AddComponent( this );
            View_Change.Add( DoneButton );

            currentPosition.X = _EditPanel.Width - DoneButton.Width;

            CancelButton = new IconButton( "Password Cancel", this, _ContentManager, _EditPanel, currentPosition, saveBtnWidth, iTextBoxHeight,
                ButtonBase.OSButtonState.Active, ButtonBase.ButtonType.Standard, CancelButtonDefault, CancelButtonDefault, CancelButtonDefault,
                CancelButtonDefault );
            CancelButton.SetUpButton( "icon-plus.xnb", "CANCEL", Color.White, Color.White, 0.5f, 10,
                new Vector4( 10 ), IconButton.ContentAlignment.MidLeft,
                Color.White, CustomColors.DarkenColor( Color.White, 1 ), true, true );
            CancelButton.SetIconRotation( MathHelper.PiOver4 );
            CancelButton.OnButtonReleased = OnEditCancelPressed;
            CancelButton.AddComponent( this );
            View_Change.Add( CancelButton );

            // The pin pad is centred horizontally on the menu and vertically within the area below
            // the header: y = header + (panelHeight - header) / 2 - padHeight / 2.
            _EntryPinPad = new PasswordPinPad( pluginServices, this, contentManager, "PinPad Menu PinPad" );
            _EntryPinPad.Position = new Vector2( Panel.Width / 2 - _EntryPinPad.Width / 2, headerSize.Y + ( ( Panel.Height - headerSize.Y ) / 2 ) - _EntryPinPad.Height / 2 );
            _EntryPinPad.BlocksInput = true;
            _EntryPinPad.BlocksUpdate = true;
            _EntryPinPad.LoadContent();
            _EntryPinPad.Depth = 0;
            _EntryPinPad.Visible = false;
            // 28 matches the upper length bound in VerifyValidPassword, so the pad cannot produce
            // a pin that fails only for being too long.
            _EntryPinPad.SetMaxNumberLength( 28 );

            #region Error Message

            // The error label belongs to the menu itself, not to a panel, and spans the bottom 64
            // units with a 32-unit side margin; CalculateRotatedPositions refits it to the current
            // width and height.
            _ErrorMessage = CreateNewLabel( new Vector2( 32, Height - 64 ), Width - 64, 64, string.Empty,
                RENRORIX.Contracts.CenterMode.Both, CustomColors.Error, true, false, true );
            _ErrorMessage.AutoShrink = true;
            Lbls.Add( _ErrorMessage );

            #endregion

            // Needs every slot in TextBoxButtons to hold a button; a null slot left from the
            // placeholder fill would throw here.
            foreach( InputFieldButton button in TextBoxButtons )
            {
                button.FocusHighlight = false;
                button.AddComponent( this );
            }

            // Initialized must be true before the CalculateRotatedPositions call below, because
            // that method only moves the panels when force and _Initialized are both set.
            Visible = true;
            Initialized = true;

            // Everything starts hidden so nothing flashes before ReloadSystemConfigAndButtons
            // shows the Main view on Add.
            foreach( ScreenComponent component in View_Change )
            {
                component.Visible = false;
            }

            foreach( ScreenComponent component in View_Main )
            {
                component.Visible = false;
            }

            foreach( ScreenComponent component in View_View )
            {
                component.Visible = false;
            }

            CalculateRotatedPositions( _InPortraitMode, true );
            BlocksDraw = true;
            BlocksInput = true;
            BlocksUpdate = true;

            _UserList.AddComponent();
        }

        #endregion

        #region Overriding Methods

        /// <summary>
        /// Repositions the panels, the save button and the error label for the current orientation,
        /// but only on a forced call after initialisation; the base call always runs afterwards.
        /// </summary>
        public override void CalculateRotatedPositions( bool _PortraitMode, bool force )
        {
            _InPortraitMode = _PortraitMode;
            //Scroll Button For Lists are automatically set based on the height and width provided in the constructor
            if( force && _Initialized )
            {
                int width = Size_LandScape.X;
                int height = Size_LandScape.Y;

                if( _InPortraitMode )
                {
                    width = Size_Portrait.X;
                    height = Size_Portrait.Y;
                }

                // The save button keeps its header-relative spot: x is width minus the margin and
                // button width, y is the header height plus the margin.
                int headerHeight = (int)GameInterface.MainMenuHeader.GetHeaderSize( _InPortraitMode ).Y;
                _SaveButton.Position = new Vector2( width - StyleSettings.UtilityButton_Margin - StyleSettings.UtilityButton_Size.X, headerHeight + StyleSettings.UtilityButton_Margin );

                _ErrorMessage.Width = width - 64;
                _ErrorMessage.Position = new Vector2( 32, height - 64 );

                if( !InPortraitMode )
                {
                    // Centres the three main panels as one row. If, for example,
                    // General_Spacing_Small were 20 on a 1920-wide screen, the row is 400 + 20 +
                    // 600 + 20 + 400 = 1440 wide, the left panel starts at 960 - 720 = 240, the
                    // centre panel at 660 and the right panel at 1280.
                    _LeftPanel.Position = new Vector2( ( width / 2 ) - ( _LeftPanel.Width + StyleSettings.General_Spacing_Small * 2 + _CenterPanel.Width + _RightPanel.Width ) / 2, StyleSettings.Panel_TopPosition );
                    _CenterPanel.Position = new Vector2( _LeftPanel.Position.X + _LeftPanel.Width + StyleSettings.General_Spacing_Small, StyleSettings.Panel_TopPosition );
                    _RightPanel.Position = new Vector2( _CenterPanel.Position.X + _CenterPanel.Width + StyleSettings.General_Spacing_Small, StyleSettings.Panel_TopPosition );

                    _EditPanel.Position = new Vector2( ( width / 2 ) - ( _EditPanel.Width / 2 ), StyleSettings.Panel_TopPosition );
                }
                // Portrait Mode
                else
                {
                    // In portrait the left and right panels sit on either side of the screen
                    // centre, and the user list panel moves below the left panel, separated by the
                    // large spacing.
                    _LeftPanel.Position = new Vector2( ( width / 2 ) - _LeftPanel.Width - StyleSettings.General_Spacing_Small, StyleSettings.Panel_TopPosition );
                    _RightPanel.Position = new Vector2( ( width / 2 ) + StyleSettings.General_Spacing_Small / 2, StyleSettings.Panel_TopPosition );
                    _CenterPanel.Position = new Vector2( ( width / 2 ) - ( _CenterPanel.Width / 2 ), _LeftPanel.Position.Y + _LeftPanel.Height + StyleSettings.General_Spacing_Large );

                    _EditPanel.Position = new Vector2( ( width / 2 ) - ( _EditPanel.Width / 2 ), StyleSettings.Panel_TopPosition );
                }
            }
            base.CalculateRotatedPositions( _PortraitMode, force );
        }

        #endregion

        #region Display Functions

        /// <summary>
        /// Rebuilds the user list from the working copy and reloads the access-button fields. It
        /// clears the current selection first, because the old list items are discarded. An empty
        /// or null Pins list leaves the list empty.
        /// </summary>
        private void PopulateButtonsAndData()
        {
            _SelectedUserButton = null;
            _SelectedUserPinEntry = null;

            _UserList.ClearDropDownItems();
            if( _SystemConfigCopy != null )
            {
                if( _SystemConfigCopy.Pins != null && _SystemConfigCopy.Pins.Count > 0 )
                {
                    foreach( PinEntry pin in _SystemConfigCopy.Pins )
                    {
                        AddUserToList( pin.PINID, pin.PINCategory );
                    }
                }

                if( _SystemConfigCopy.ConfigAccess != null )
                {
                    // Called before reading the data back, so the location and size that
                    // GetAccessButtonData returns reflect the values stored in the working copy.
                    _SystemConfigCopy.ConfigAccess.ConvertAccessData();

                    int top, left, width, height;
                    CommonShared.ConfigurationAccess.AccessButtonLocations location;

                    _SystemConfigCopy.ConfigAccess.GetAccessButtonData( out location, out top, out left, out width, out height );

                    ( TextBoxButtons[(int)TextButtons.Access_Location] as ToggleOptionsFieldButton ).SetSelectedOption( location.ToString() );
                    TextBoxButtons[(int)TextButtons.Access_SizeWidth].Text = width.ToString();
                    TextBoxButtons[(int)TextButtons.Access_SizeHeight].Text = height.ToString();
                }
            }
        }

        /// <summary>
        /// Creates one list item for a user. Each item carries two option icons, view and delete,
        /// whose handlers find the item again by asking every item whether its option was pressed.
        /// The item whose id equals the active login's PINID gets the highlight colour and a
        /// visible icon.
        /// </summary>
        public void AddUserToList( string id, int category )
        {
            if( _UserList != null )
            {
                // This display text is also the lookup key that GetPinEntryByButtonText uses later
                // to map the item back to its PinEntry.
                string displayString = GetButtonStringForPinUser( id, category );

                AdvancedIconButton tempBtn = new AdvancedIconButton( displayString, _UserList, _ContentManager, _UserList, Vector2.Zero, (int)_UserItemSize.X, (int)_UserItemSize.Y, ButtonBase.ButtonType.Standard );
                tempBtn.Depth = Depth;
                tempBtn.OnButtonReleased += OnUserPressed;
                tempBtn.SetUpButton( "icon-user.xnb", displayString, CustomColors.Text_Main_Dark, CustomColors.Text_Main_Dark,
                    0.5f, 10, new Vector4( 13 ), IconButton.ContentAlignment.TopLeft,
                    Color.White, CustomColors.Light_Blue_Highlight, false, true );
                tempBtn.SetUpAdvancedIconButton( new Vector4( 8 ), Color.White, CustomColors.Background_Light_Accent, CustomColors.Background_Light_Accent, CustomColors.Background_Light, 8 );

                tempBtn.AddOptionToOptions( displayString, "icon-visible.xnb", OnViewPressed );
                tempBtn.AddOptionToOptions( displayString, "icon-trash.xnb", OnDeletePressed );

                _UserList.AddItem( tempBtn );

                if( _ActiveLogin != null && _ActiveLogin.PINID == id )
                {
                    tempBtn.ToggleIconVisibility( true );
                    tempBtn.UpColor = CustomColors.Light_Blue_Highlight;
                }
                else
                {
                    tempBtn.ToggleIconVisibility( false );
                    tempBtn.UpColor = Color.White;
                }
            }
        }

        /// <summary>
        /// Refreshes the fields of the view that has just become active and clears the error
        /// message. Switching to Main also resets _LastSet_IsLoginRequired to the working copy's
        /// value, so an unsaved lock choice is dropped whenever the user returns from a sub-view.
        /// Nothing happens when the working copy is null.
        /// </summary>
        private void AdjustVisibleData()
        {
            _ErrorMessage.Text = string.Empty;

            if( _SystemConfigCopy != null )
            {
                switch( _ActiveView )
                {
                    case Views.Main:
                        // Placeholders remain when nobody is logged in; otherwise they are
                        // replaced by the active login's id, category name and a censored pin.
                        TextBoxButtons[(int)TextButtons.LoggedInAs_Name].Text = "<Name>";
                        TextBoxButtons[(int)TextButtons.LoggedInAs_Access].Text = "<Access>";
                        TextBoxButtons[(int)TextButtons.LoggedInAs_Password].Text = "<Password>";

                        if( _ActiveLogin != null )
                        {
                            TextBoxButtons[(int)TextButtons.LoggedInAs_Name].Text = _ActiveLogin.PINID;
                            TextBoxButtons[(int)TextButtons.LoggedInAs_Access].Text = GetPinCategoryFromInt( _ActiveLogin.PINCategory ).ToString();
                            TextBoxButtons[(int)TextButtons.LoggedInAs_Password].Text = CommonShared.MiscUtilityFunctions.CensorCenterCharacters( _ActiveLogin.PINNumber, '*' );
                        }

                        ( TextBoxButtons[(int)TextButtons.Settings_DeviceLocked] as ToggleOptionsFieldButton ).SetSelectedOption( _SystemConfigCopy.LoginRequired.ToString() );
                        _LastSet_IsLoginRequired = _SystemConfigCopy.LoginRequired;
                        break;
                    case Views.View:
                        // All three fields start disabled and blank, so a stale value from a
                        // previous selection or from Create mode never shows when the selected
                        // entry is missing.
                        TextBoxButtons[(int)TextButtons.View_Name].SetInputEnabled( false );
                        TextBoxButtons[(int)TextButtons.View_Password].SetInputEnabled( false );
                        TextBoxButtons[(int)TextButtons.View_Access].SetInputEnabled( false );
                        TextBoxButtons[(int)TextButtons.View_Name].Text = string.Empty;
                        TextBoxButtons[(int)TextButtons.View_Password].Text = string.Empty;
                        TextBoxButtons[(int)TextButtons.View_Access].Text = string.Empty;

                        if( _SelectedUserButton != null )
                        {
                            // The entry is looked up again from the button text, so a rename or
                            // deletion since the selection is noticed here rather than shown with
                            // old data.
                            _SelectedUserPinEntry = GetPinEntryByButtonText( _SelectedUserButton.Button_Text );

                            //Set Up Name
                            if( _SelectedUserPinEntry != null )
                            {

                                TextBoxButtons[(int)TextButtons.View_Name].Text = _SelectedUserPinEntry.PINID;
                                TextBoxButtons[(int)TextButtons.View_Password].Text = CommonShared.MiscUtilityFunctions.CensorCenterCharacters( _SelectedUserPinEntry.PINNumber, '*' );
                                ( TextBoxButtons[(int)TextButtons.View_Access] as ToggleOptionsFieldButton ).SetSelectedOption( GetPinCategoryFromInt( _SelectedUserPinEntry.PINCategory ).ToString() );

                                // Example: an active login with category 3 can rename a selected
                                // user of category 2 or 3, but not one of category 4. Only the
                                // name is ever enabled in this view; password and access stay
                                // read-only.
                                if( _ActiveLogin != null && _ActiveLogin.PINCategory >= _SelectedUserPinEntry.PINCategory ) //Allow to edit if the user has equal or lesser rights to the active user.
                                {
                                    TextBoxButtons[(int)TextButtons.View_Name].SetInputEnabled( true );
                                }
                            }
                        }
                        break;
                    case Views.Create:
                        // Without a login the fields stay in whatever input state they had.
                        // OnCreatePressed only opens this view when someone is logged in, and the
                        // final rights check happens in OnViewDonePressed.
                        if( _ActiveLogin != null )
                        {
                            TextBoxButtons[(int)TextButtons.View_Access].SetInputEnabled( true );
                            TextBoxButtons[(int)TextButtons.View_Name].SetInputEnabled( true );
                            TextBoxButtons[(int)TextButtons.View_Password].SetInputEnabled( true );
                        }
                        TextBoxButtons[(int)TextButtons.View_Name].Text = string.Empty;
                        TextBoxButtons[(int)TextButtons.View_Password].Text = string.Empty;
                        TextBoxButtons[(int)TextButtons.View_Access].Text = string.Empty;
                        ( TextBoxButtons[(int)TextButtons.View_Access] as ToggleOptionsFieldButton ).SetSelectedOption( KeypadPinCategory.Users.ToString() );
                        break;
                    case Views.Change:
                        TextBoxButtons[(int)TextButtons.Edit_Oldpw].Text = string.Empty;
                        TextBoxButtons[(int)TextButtons.Edit_Newpw].Text = string.Empty;
                        TextBoxButtons[(int)TextButtons.Edit_NewConfirmpw].Text = string.Empty;
                        break;
                    default:
                        break;
                }

             
            }

        }


        #endregion

        #region Display Methods

        /// <summary>
        /// Each way of adding this menu to the screen reloads the working copy first, so the menu
        /// always opens on the Main view with the current saved state.
        /// </summary>
        public override void Add()
        {
            ReloadSystemConfigAndButtons();

            base.Add();
        }

        public override bool AddComponent()
        {
            ReloadSystemConfigAndButtons();

            return base.AddComponent();
        }

        public override bool AddComponent( GameScreen parent )
        {
            ReloadSystemConfigAndButtons();

            return base.AddComponent( parent );
        }

        /// <summary>
        /// The order matters: the working copy and the active login have to be in place before
        /// SetVisibleView runs AdjustVisibleData, which reads both. PopulateButtonsAndData then
        /// rebuilds the list and clears the selection, and AdjustVisibleData runs once more over
        /// the refreshed fields.
        /// </summary>
        private void ReloadSystemConfigAndButtons()
        {
            _NeedToRefreshLoginInfo = true;
            _NeedToTriggerAccessChange = false;
            _SystemConfigCopy = SystemCfgHandler.GetNewWorkingCopy() as CommonShared.SystemConfig;
            _ActiveLogin = GetActiveLogin( true );

            SetVisibleView( Views.Main );
            PopulateButtonsAndData();
            AdjustVisibleData();
        }

        public override void Remove()
        {
            // Marks the cached login as stale, so the next Update reads it again from the data
            // store.
            _NeedToRefreshLoginInfo = true;
            base.Remove();
        }

        public override void Reset()
        {
            _ErrorMessage.Text = "";
            _NeedToRefreshLoginInfo = true;

            foreach( InputFieldButton Btn in TextBoxButtons )
            {
                // Turns off focus highlighting on every field, as the constructor does, so a field
                // that had focus does not reopen highlighted.
                Btn.FocusHighlight = false;
            }

            BlocksDraw = true;
            BlocksInput = true;
            BlocksUpdate = true;
            base.Reset();
        }

        /// <summary>
        /// The user has pressed the back arrow button in the navigation bar
        /// </summary>
        public override void OnBackButtonClicked()
        {
            // The lock choice is only written into the working copy on save, so it is compared
            // separately from the config hash; either difference counts as unsaved and raises the
            // Save/Discard dialog. Otherwise the menu is removed right away.
            if( SystemCfgHandler.CheckForChange( _SystemConfigCopy.GetSystemConfigHash() ) || _LastSet_IsLoginRequired != _SystemConfigCopy.LoginRequired )
            {
                ShowExitWarning();
            }
            else
            {
                Exited = true;
                _SelectionMade = false;
                _NeedToRefreshLoginInfo = true;
                GameInterface.NavigationManager.RemoveMenu( this, false );
            }
        }

        public override void Update( GameTime gameTime )
        {
            // Reloads the cached copy of the login at most once per flag set, at the start of the
            // frame, before the base update runs the components.
            if( _NeedToRefreshLoginInfo )
            {
                _ActiveLogin = GetActiveLogin( true );
                _NeedToRefreshLoginInfo = false;
            }

            base.Update( gameTime );
        }

        #endregion

        #region Input Methods

        /// <summary>
        /// Applies the pending lock choice to the working copy and to the data store's
        /// "RequiredLogin" item, which is updated only when it already exists with a payload. It
        /// then copies the working copy into the main config, saves, and takes a fresh working
        /// copy. After that it fires the access-button event if the location or size changed, and
        /// opens the restart dialog if users changed.
        /// </summary>
        private void OnSavePressed( Keys x )
        {
            // Apply the last selected login requirement.
            if (_LastSet_IsLoginRequired != _SystemConfigCopy.LoginRequired)
            {
                // Until this point the lock choice lives only in _LastSet_IsLoginRequired; this
                // line makes it part of the data that gets transferred and saved.
                _SystemConfigCopy.LoginRequired = _LastSet_IsLoginRequired;

                if (_PluginServices != null)
                {
                    DataStore loginStore = _PluginServices.GlobalServiceContainer.GetService( typeof( IDataStore ) ) as DataStore;
                    if (loginStore != null)
                    {
                        IDSItem loginRequiredDataStoreItem;
                        loginStore.GetItem( "RequiredLogin", out loginRequiredDataStoreItem, false );
                        if (loginRequiredDataStoreItem != null && loginRequiredDataStoreItem.Payload != null)
                        {
                            loginRequiredDataStoreItem.Payload = _SystemConfigCopy.LoginRequired;
                        }
                    }
                }
            }

            _ErrorMessage.Text = string.Empty;
            // Transfer Relevant Information to the system Configuration
            TransferRelevantSystemConfigInfo(_SystemConfigCopy, SystemCfgHandler.SystemConfigMain);
            // The working copy is replaced just after saving, so later edits start from the saved
            // state and the config hash compares equal again.
            SystemCfgHandler.SaveAndNotifyChanges();

            // Reload the system configuration version.
            _SystemConfigCopy = SystemCfgHandler.GetNewWorkingCopy() as CommonShared.SystemConfig;
           
            GameInterface.MyInterface.ShowDataSavedToast();

            if (_NeedToTriggerAccessChange)
            {
                _NeedToTriggerAccessChange = false;
                TriggerAccessButtonChange();
            }

            if (_RequiresRestart)
            {
                _RequiresRestart = false;
                // Any earlier dialog is hidden and disposed before a new one is created, so only
                // one warning or restart window exists at a time.
                if (_WarningDialog != null)
                {
                    _WarningDialog.Visible = false;
                    _WarningDialog.Dispose();
                    _WarningDialog = null;
                }
                //Set up popup input field and show it
                _WarningDialog = PopupWindowHelper.CreateRestartCancelWindow(this);
                _WarningDialog.Callback += RestartCallback;
                _WarningDialog.LoadContent();
                _WarningDialog.Show();
            }
        }

        private void OnPasswordChangePressed(Keys x)
        {
            if (_ActiveLogin != null)
            {
                SetVisibleView(Views.Change);
            }
            else
            {
                _ErrorMessage.Text = "Must be logged in to change a password";
            }
        }

        /// <summary>
        /// Unlocking needs a logged-in user whose category is at least Users; locking needs
        /// nothing. When unlocking is refused, the block at the end still lets an unsaved lock be
        /// undone. Example: the saved value is False and the user switched to True without saving;
        /// a later press without rights finds the pending value differs from the saved one,
        /// switches back to False and clears the error.
        /// </summary>
        private void OnDeviceLockedPressed( Keys x )
        {
            ToggleOptionsFieldButton buttonLocked = (ToggleOptionsFieldButton)TextBoxButtons[(int)TextButtons.Settings_DeviceLocked];
            string selOption= buttonLocked.GetSelectedOption();
            bool wasLocked = true;

            // An option that fails to parse makes the press do nothing; with only the True/False
            // strings set in the constructor, parsing always succeeds.
            if( bool.TryParse( selOption, out wasLocked ) )
            {
                if( !wasLocked )
                {
                    buttonLocked.ToggleSelectedOption();
                    // After a switch from False, the pending value becomes true, meaning login
                    // required.
                    _LastSet_IsLoginRequired = !wasLocked;
                }
                else
                {
                    bool foundValidUser = false;
                    if( _ActiveLogin != null )
                    {
                        if( _ActiveLogin.PINCategory >= (int)KeypadPinCategory.Users )
                        {
                            buttonLocked.ToggleSelectedOption();
                            _LastSet_IsLoginRequired = !wasLocked;
                            foundValidUser = true;
                        }
                        else
                        {
                            _ErrorMessage.Text = "You do not have the access rights to unlock the device.";
                        }
                    }
                    else
                    {
                        _ErrorMessage.Text = "Must be logged in to unlock the device.";
                    }

                    if( !foundValidUser )
                    {
                        // Reverts only a lock that was made in this session and not saved; a lock
                        // already saved stays in place.
                        if( _LastSet_IsLoginRequired != _SystemConfigCopy.LoginRequired )
                        {
                            buttonLocked.ToggleSelectedOption();
                            _LastSet_IsLoginRequired = !wasLocked;
                            _ErrorMessage.Text = string.Empty;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the item whose view option was pressed, selects it and looks up its entry; the
        /// View view opens only when someone is logged in and the entry still exists.
        /// </summary>
        private void OnViewPressed( Keys x )
        {
            foreach( AdvancedIconButton temp in _UserList.GetAllNonHeaderDropDownItems() )
            {
                if( temp.WasOptionPressed() )
                {
                    _SelectedUserButton = temp;
                    _SelectedUserPinEntry = GetPinEntryByButtonText( temp.Button_Text );
                    break;
                }
            }

            // A selection from an earlier press can remain when no option was pressed now, because
            // the loop only overwrites the selection on a match.
            if( _ActiveLogin != null && _SelectedUserButton != null && _SelectedUserPinEntry != null )
            {
                SetVisibleView( Views.View );
            }
            else
            {
                _ErrorMessage.Text = "Must be logged in and a user must be selected for viewing.";
            }
        }

        private void OnCreatePressed( Keys x )
        {
            if( _ActiveLogin != null )
            {
                SetVisibleView( Views.Create );
            }
            else
            {
                // The message mentions a selected user, although only a login is required to open
                // Create.
                _ErrorMessage.Text = "Must be logged in and a user must be selected for viewing.";
            }
        }

        /// <summary>
        /// Finds the item whose delete option was pressed, then goes through the checks in order.
        /// The entry must still exist and must not be the active login, matched by pin. The active
        /// login must be at least Users and rank strictly above the entry. Example: category 3 may
        /// delete category 2 but not another category 3.
        /// </summary>
        private void OnDeletePressed( Keys x )
        {
            foreach( AdvancedIconButton temp in _UserList.GetAllNonHeaderDropDownItems() )
            {
                if( temp.WasOptionPressed() )
                {
                    _SelectedUserButton = temp;
                    _SelectedUserPinEntry = GetPinEntryByButtonText( temp.Button_Text );
                    break;
                }
            }

            if( _SelectedUserButton != null ) //Also, the selected user could theoretically be null if inconsistent updates were done during runtime when user pressed button.
            {
                if( _SelectedUserPinEntry != null )
                {
                    if( _ActiveLogin == null || _ActiveLogin.PINNumber != _SelectedUserPinEntry.PINNumber ) //cant delete themselves.
                    {
                        if( _ActiveLogin != null && _ActiveLogin.PINCategory >= (int)KeypadPinCategory.Users )
                        {
                            if( _ActiveLogin.PINCategory > _SelectedUserPinEntry.PINCategory ) //can not remove a person with equal or greater rights then the current login.
                            {

                                bool TempHolder = false;
                                //Ensure that a user with the same or greater access level remains before deleting the selected user.
                                foreach( PinEntry userEntry in _SystemConfigCopy.Pins )
                                {
                                    if( userEntry.PINCategory >= _SelectedUserPinEntry.PINCategory ) //If there is anyone with the same level of access or greater still then it is acceptable to remove it.
                                    {
                                        TempHolder = true;
                                        break;
                                    }
                                }

                                if( TempHolder ) //If true, found at least one user with greater or equal access to the user being deleted so it is okay to delete.
                                {
                                    // Removes the entry from the working copy only; the main
                                    // config loses it when TransferRelevantSystemConfigInfo trims
                                    // the extra entries on save.
                                    _SystemConfigCopy.Pins.Remove( _SelectedUserPinEntry );
                                    PopulateButtonsAndData();
                                   
                                    //Return to dropdown list to top.
                                    _UserList.SetTopItem( 0 );
                                    _ErrorMessage.Text = string.Empty;
                                    _RequiresRestart = true;
                                }
                                else
                                {
                                    _ErrorMessage.Text = "A user with greater or equal access must exist to the selected. Cannot remove.";
                                }
                            }
                            else
                            {
                                _ErrorMessage.Text = "Cannot delete users with greater or equal ranking.";
                            }
                        }
                        else
                        {
                            _ErrorMessage.Text = "Not logged in. Cannot delete users.";
                        }
                    }
                    else
                    {
                        _ErrorMessage.Text = "Cannot delete the user currently logged in.";
                    }
                }
                else
                {
                    _ErrorMessage.Text = "Please refresh the application. The user no longer exists.";
                    // The entry behind the item is gone from the working copy, so the list scrolls
                    // back to the top and the stale item stays until the next rebuild.
                    _UserList.SetTopItem( 0 );
                }
            }
            else
            {
                _ErrorMessage.Text = "Must select a user to remove";
            }
        }

        /// <summary>
        /// A plain press on a user item selects it. ReleaseTrigger is reset when found, so that the
        /// same item is not taken again on a later press meant for another item.
        /// </summary>
        private void OnUserPressed( Keys x )
        {
            foreach( AdvancedIconButton temp in _UserList.GetAllNonHeaderDropDownItems() )
            {
                if( temp.ReleaseTrigger )
                {
                    temp.ReleaseTrigger = false;
                    _SelectedUserButton = temp;

                    _SelectedUserPinEntry = GetPinEntryByButtonText( temp.Button_Text );
                    break;
                }
            }
        }

        /// <summary>
        /// Moves to the next location option and stores it in the working copy as the enum's
        /// integer value written as a string. For example, an option whose enum value is 2 is
        /// stored as "2". If the name does not parse, TryParse leaves the default value, 0.
        /// </summary>
        private void OnAccessLocationPressed( Keys key )
        {
            ToggleOptionsFieldButton temp = (ToggleOptionsFieldButton)TextBoxButtons[(int)TextButtons.Access_Location];
            temp.ToggleSelectedOption();
            CommonShared.ConfigurationAccess.AccessButtonLocations btnLocation;
            Enum.TryParse<CommonShared.ConfigurationAccess.AccessButtonLocations>( temp.GetSelectedOption(), out btnLocation );
            _SystemConfigCopy.ConfigAccess.AccessButtonLocation = ( (int)btnLocation ).ToString();


            // Converts the stored strings right away, so that GetAccessButtonData in the keyboard
            // callback reads the new location.
            _SystemConfigCopy.ConfigAccess.ConvertAccessData();
            _NeedToTriggerAccessChange = true;
        }

        private void OnAccessWidthPressed( Keys key )
        {
            // Opens the numeric keyboard; the value is checked and applied in KeyBoardCallBack,
            // which needs _LastPressedButton set by EditBoxClicked.
            EditBoxClicked( TextButtons.Access_SizeWidth, "Set the Access Button Width", "50 - ???", Common.Engine.KeyboardTypes.Numbers_Pad );
        }

        private void OnAccessHeightPressed( Keys key )
        {
            EditBoxClicked( TextButtons.Access_SizeHeight, "Set the Access Button Width", "50 - ???", Common.Engine.KeyboardTypes.Numbers_Pad );
        }

        #region User View Methods

        /// <summary>
        /// In View mode, Done only returns to Main. In Create mode, it validates the new user step
        /// by step: a valid access category, a unique name, a logged-in creator ranking strictly
        /// above the new user, then a valid unique pin. Only if all pass is the user added to the
        /// working copy. Each failure leaves an error message and keeps the Create view open.
        /// </summary>
        private void OnViewDonePressed( Keys x )
        {
            switch( _ActiveView )
            {
                case Views.View:
                    //Nothing else needs saving in this view; name changes are applied as soon as they are entered.
                    SetVisibleView( Views.Main );
                    break;
                case Views.Create:
                    bool foundErrorInCreate = false;
                    KeypadPinCategory category = KeypadPinCategory.None;
                    // Parses the access field's displayed text, which AdjustVisibleData sets to
                    // the Users option when Create opens.
                    if( Enum.TryParse<KeypadPinCategory>( TextBoxButtons[(int)TextButtons.View_Access].Text, out category ) )
                    {
                        if( (int)category > (int)KeypadPinCategory.None && (int)category < (int)KeypadPinCategory.TOTAL_PIN_CATEGORIES )
                        {
                            _ErrorMessage.Text = string.Empty;
                        }
                        else
                        {
                            foundErrorInCreate = true;
                            _ErrorMessage.Text = "Selected access level is not valid.";
                        }
                    }
                    else //Failed trying to find the key type.
                    {
                        foundErrorInCreate = true;
                        _ErrorMessage.Text = "Invalid Access Type.";
                    }

                    // The entry is built even when the category failed, but it is only added if
                    // every later check also passes.
                    PinEntry newEntry = new PinEntry( TextBoxButtons[(int)TextButtons.View_Name].Text, TextBoxButtons[(int)TextButtons.View_Password].Text, (int)category );

                    if( !foundErrorInCreate && !VerifyValidName( newEntry.PINID ) )
                    {
                        foundErrorInCreate = true;
                    }

                    if( !foundErrorInCreate )
                    {
                        if( _ActiveLogin == null )
                        {
                            foundErrorInCreate = true;
                            _ErrorMessage.Text = "Must be logged in to create a user.";
                        }
                        else if( _ActiveLogin.PINCategory <= newEntry.PINCategory ) //can not give equal or greater access then the level of the person logged in.
                        {
                            foundErrorInCreate = true;
                            _ErrorMessage.Text = "Must be logged in and cannot create a new user of equal or greater access than your own.";
                        }
                    }
                    if( !foundErrorInCreate && !VerifyValidPassword( newEntry.PINNumber ) )
                    {
                        foundErrorInCreate = true;
                    }

                    if( !foundErrorInCreate )
                    {
                        _SystemConfigCopy.Pins.Add( newEntry );
                        PopulateButtonsAndData();
                      
                        //Return dropdown list to the bottom; clicking new adds to the bottom.
                        _UserList.SetTopItem( 1000 );
                        SetVisibleView( Views.Main );
                        _RequiresRestart = true;
                    }
               
                    break;
                default:
                    break;
            }
        }

        private void OnViewCancelPressed( Keys x )
        {
            SetVisibleView( Views.Main );
        }

        /// <summary>
        /// Name entry uses the full keyboard and is allowed only when AdjustVisibleData enabled the
        /// field; BlocksInput is set only when the keyboard actually opened.
        /// </summary>
        private void OnViewNamePressed( Keys x )
        {
            if( TextBoxButtons[(int)TextButtons.View_Name].IsInputEnabled )
            {
                string varContent = TextBoxButtons[(int)TextButtons.View_Name].Text;
                _LastPressedButton = TextButtons.View_Name;
                if( keyboard.ShowKeyBoard( View_KeyboardCallBack, TextBoxButtons[(int)TextButtons.View_Name], TextBoxButtons[(int)TextButtons.View_Name], "Name", "Enter your new identification name. This is for display/recognition only.", varContent, "", Common.Engine.KeyboardTypes.Full_ASCII, 0 ) )
                {
                    BlocksInput = true;
                }
            }
        }

        private void OnViewPasswordPressed( Keys x )
        {
            // Pin entry from this view works only in Create mode; in View mode the field stays
            // disabled so an existing pin cannot be changed here.
            if( TextBoxButtons[(int)TextButtons.View_Password].IsInputEnabled && _ActiveView == Views.Create )
            {
                _LastPressedButton = TextButtons.View_Password;
                ShowPinPad( "Enter New Pin", View_PinPadCallBack );
            }
        }
        
        private void OnViewAccessPressed( Keys x )
        {
            if( TextBoxButtons[(int)TextButtons.View_Access].IsInputEnabled && _ActiveView == Views.Create )
            {
                ((ToggleOptionsFieldButton)TextBoxButtons[(int)TextButtons.View_Access]).ToggleSelectedOption();
            }
        }

        /// <summary>
        /// The keyboard is hidden before the input is handled. In Create mode a valid name only
        /// fills the field and is stored on Done. In View mode the trimmed name is written at once
        /// to the matching entry in the working copy; the list is then rebuilt and the header
        /// refreshed.
        /// </summary>
        private void View_KeyboardCallBack()
        {
            keyboard.HideKeyBoard( false );


            switch( _LastPressedButton )
            {
                case TextButtons.View_Name:
                    if( _ActiveView == Views.Create )
                    {
                        if( VerifyValidName( keyboard.InputString ) )
                        {
                            TextBoxButtons[(int)TextButtons.View_Name].Text = keyboard.InputString;
                        }
                    }
                    else if( _ActiveView == Views.View )
                    {
                        string updatedString = keyboard.InputString.Trim();
                        string originalStr = TextBoxButtons[(int)TextButtons.View_Name].Text;

                        if( VerifyValidName( updatedString ) )
                        {
                            // When the logged-in user is the one renamed, the active login copy is
                            // renamed first, so VerifyValidName's self-skip and later lookups follow
                            // the new name.
                            if( _ActiveLogin.PINID == originalStr )
                            {
                                _ActiveLogin.PINID = updatedString;
                            }
                            //find pin. 

                            PinEntry tempEntry = null;
                            // The entry is found by the name shown in the field, which at this
                            // point is still the old name.
                            foreach( PinEntry entry in _SystemConfigCopy.Pins )
                            {
                                if( entry.PINID == originalStr )
                                {
                                    tempEntry = entry;
                                    break;
                                }
                            }

                            if( tempEntry != null ) //Update the pin entry only if it still exists.
                            {
                                tempEntry.PINID = updatedString;
                                TextBoxButtons[(int)TextButtons.View_Name].Text = updatedString;
                                PopulateButtonsAndData();

                                GameInterface.MainMenuHeader.UpdateLoginInfo();
                            }
                        }
                    }
                    break;
                // This branch is kept for keyboard input, but password entry from the view goes
                // through the pin pad and View_PinPadCallBack.
                case TextButtons.View_Password:
                    if( VerifyValidPassword( keyboard.InputString ) )
                    {
                        TextBoxButtons[(int)TextButtons.View_Password].Text = keyboard.InputString;
                    }
                    break;
                default:
                    break;
            }
            _LastPressedButton = TextButtons.NULL;
        }

        /// <summary>
        /// Accepts the pad's pin only if it passes the length, uniqueness and digit checks. The pad
        /// is hidden whether or not the pin was accepted.
        /// </summary>
        private void View_PinPadCallBack()
        {
            switch( _LastPressedButton )
            {
                case TextButtons.View_Password:
                    string pin = _EntryPinPad.PinString;
                    if (VerifyValidPassword(pin))
                    {
                        TextBoxButtons[(int)TextButtons.View_Password].Text = pin;
                    }
                    break;
                default:
                    break;
            }
            HidePinPad();
            _LastPressedButton = TextButtons.NULL;
        }

        #endregion

        #region User Change Password Methods

        /// <summary>
        /// The three change-password fields share Edit_PinPadCallBack; _LastPressedButton tells it
        /// which field to fill.
        /// </summary>
        private void OnEditOldPasswordPressed( Keys x )
        {
            _LastPressedButton = TextButtons.Edit_Oldpw;
            ShowPinPad( "Enter Current Pin", Edit_PinPadCallBack );
        }

        private void OnEditNewPasswordPressed( Keys x )
        {
            _LastPressedButton = TextButtons.Edit_Newpw;
            ShowPinPad( "Enter New Pin", Edit_PinPadCallBack );
        }

        private void OnEditNewConfirmPasswordPressed( Keys x )
        {
            _LastPressedButton = TextButtons.Edit_NewConfirmpw;
            ShowPinPad( "Confirm New Pin", Edit_PinPadCallBack );
        }

        /// <summary>
        /// Changes the logged-in user's pin. The old pin must equal the active login's pin, the new
        /// pin must pass VerifyValidPassword and the confirmation must match. The change is applied
        /// to the active login copy and to the first working-copy entry that has the old pin. If
        /// the new pin is invalid, VerifyValidPassword's own message stays on screen.
        /// </summary>
        private void OnEditDonePressed( Keys x )
        {
            _ErrorMessage.Text = string.Empty;
            if( _ActiveLogin.PINNumber == TextBoxButtons[(int)TextButtons.Edit_Oldpw].Text )
            {
                if( VerifyValidPassword( TextBoxButtons[(int)TextButtons.Edit_Newpw].Text ) )
                {
                    if( TextBoxButtons[(int)TextButtons.Edit_NewConfirmpw].Text == TextBoxButtons[(int)TextButtons.Edit_Newpw].Text )
                    {
                        string newPin = TextBoxButtons[(int)TextButtons.Edit_Newpw].Text;
                        string oldPin = _ActiveLogin.PINNumber;
                        _ActiveLogin.PINNumber = newPin;

                        // The entry is matched by pin, not by id; pins are kept unique by
                        // VerifyValidPassword, so at most one entry matches.
                        foreach( PinEntry entry in _SystemConfigCopy.Pins )
                        {
                            if( entry.PINNumber == oldPin )
                            {
                                entry.PINNumber = newPin;
                                _RequiresRestart = true;
                                break;
                            }
                        }

                        SetVisibleView( Views.Main );
                    }
                    else
                    {
                        _ErrorMessage.Text = ( "The new Pin and confirmation do not match." );
                    }
                }
            }
            else
            {
                _ErrorMessage.Text = ( "Please enter the correct old Pin." );
            }
        }

        private void OnEditCancelPressed( Keys x )
        {
            SetVisibleView( Views.Main );
        }

        private void Edit_PinPadCallBack()
        {
            switch( _LastPressedButton )
            {
                case TextButtons.Edit_Oldpw:
                    string oldPin = _EntryPinPad.PinString;
                    // Uniqueness is skipped for the old pin because it necessarily matches an
                    // existing entry and would otherwise always be rejected; only length and
                    // digits are checked.
                    if( VerifyValidPassword( oldPin, false ) )
                    {
                        TextBoxButtons[(int)TextButtons.Edit_Oldpw].Text = oldPin;
                    }
                    break;
                case TextButtons.Edit_Newpw:
                    string newPin = _EntryPinPad.PinString;
                    if( VerifyValidPassword( newPin ) )
                    {
                        TextBoxButtons[(int)TextButtons.Edit_Newpw].Text = newPin;
                    }
                    break;
                case TextButtons.Edit_NewConfirmpw:
                    string newConfirmPin = _EntryPinPad.PinString;
                    if( VerifyValidPassword( newConfirmPin ) )
                    {
                        TextBoxButtons[(int)TextButtons.Edit_NewConfirmpw].Text = newConfirmPin;
                    }
                    break;
                default:
                    break;
            }
            HidePinPad();
            _LastPressedButton = TextButtons.NULL;
        }

        #endregion

        #region Normal Methods

        /// <summary>
        /// Applies a numeric width or height entered for the access button. It reads the current
        /// data first so that the other three values and the location are written back unchanged.
        /// Example: entering "40" for width calls SetAccessButtonData(top, left, 40, height,
        /// location); "25" or "abc" is rejected with the error message.
        /// </summary>
        private void KeyBoardCallBack()
        {
            _ErrorMessage.Text = string.Empty;

            switch( _LastPressedButton )
            {
                case TextButtons.Access_SizeWidth:
                    int intInput;
                    // The bound is exclusive, so 26 is the smallest accepted size.
                    if( int.TryParse( keyboard.InputString, out intInput ) && intInput > 25 )
                    {
                        int top, left, width, height;
                        CommonShared.ConfigurationAccess.AccessButtonLocations location;
                        _SystemConfigCopy.ConfigAccess.GetAccessButtonData( out location, out top, out left, out width, out height );

                        TextBoxButtons[(int)TextButtons.Access_SizeWidth].Text = keyboard.InputString;
                        _SystemConfigCopy.ConfigAccess.SetAccessButtonData( top, left, intInput, height, (int)location );
                        _NeedToTriggerAccessChange = true;
                    }
                    else
                    {
                        _ErrorMessage.Text = "Value entered for update interval is invalid. Must be greater than " + 25 + " and be a whole number.";
                    }
                    break;
                case TextButtons.Access_SizeHeight:


                    intInput = 0;
                    if( int.TryParse( keyboard.InputString, out intInput ) && intInput > 25 )
                    {
                        int top, left, width, height;
                        CommonShared.ConfigurationAccess.AccessButtonLocations location;
                        _SystemConfigCopy.ConfigAccess.GetAccessButtonData( out location, out top, out left, out width, out height );

                        TextBoxButtons[(int)TextButtons.Access_SizeHeight].Text = keyboard.InputString;
                        _SystemConfigCopy.ConfigAccess.SetAccessButtonData( top, left, width, intInput, (int)location );
                        _NeedToTriggerAccessChange = true;
                    }
                    else
                    {
                        _ErrorMessage.Text = "Value entered for update interval is invalid. Must be greater than " + 25 + " and be a whole number.";
                    }
                    break;
                default:
                    break;
            }
            _LastPressedButton = TextButtons.NULL;
        }

        #endregion

        #endregion

        #region Helper Methods

        /// <summary>
        /// Hides all three component lists, then shows the one for the new view, with View and
        /// Create sharing one list. It sets _ActiveView before AdjustVisibleData runs, because that
        /// method branches on it.
        /// </summary>
        private void SetVisibleView( Views view )
        {
            foreach( ScreenComponent comp in View_Change )
            {
                comp.Visible = false;
            }

            foreach( ScreenComponent comp in View_Main )
            {
                comp.Visible = false;
            }

            foreach( ScreenComponent comp in View_View )
            {
                comp.Visible = false;
            }

            _ActiveView = view;

            switch( view )
            {
                case Views.Change:
                    foreach( ScreenComponent comp in View_Change )
                    {
                        comp.Visible = true;
                    }
                    break;
                case Views.Main:
                    foreach( ScreenComponent comp in View_Main )
                    {
                        comp.Visible = true;
                    }
                    break;
                case Views.View:
                case Views.Create:
                    foreach( ScreenComponent comp in View_View )
                    {
                        comp.Visible = true;
                    }
                    break;
                default:
                    break;
            }

            AdjustVisibleData();
        }

        /// <summary>
        /// Returns the string displayed in the user list: the user's id and access category.
        /// </summary>
        /// <param name="pinID"></param>
        /// <param name="category"></param>
        /// <returns></returns>
        private string GetButtonStringForPinUser( string pinID, int category )
        {
            // Example: id "A1" with the integer for Users gives "A1 - Users"; a category value
            // that is not defined in the enum shows as None.
            string pinCategory = KeypadPinCategory.None.ToString();

            if( Enum.IsDefined( typeof( KeypadPinCategory ), category ) )
            {
                pinCategory = ( (KeypadPinCategory)category ).ToString();
            }

            return string.Format( "{0}{1}{2}", pinID, _DisplayDeliminator, pinCategory );
        }

        /// <summary>
        /// Optional copy of original.
        /// </summary>
        /// <param name="copyOfOriginal"></param>
        /// <returns></returns>
        private PinEntry GetActiveLogin( bool copyOfOriginal )
        {
            // Reads the "ActiveLogin" item from the engine's local data store. With copyOfOriginal
            // true it returns a new PinEntry with the same three fields, so changes made through
            // this menu do not touch the stored object. It returns null when the store or the
            // payload is absent.
            PinEntry entry = null;

            DataStore _LocalStore = (DataStore)_Engine.LocalDataStore;
            if( _LocalStore != null )
            {
                RENRORIX.Contracts.IDSItem loginInformation;
                _LocalStore.GetItem( "ActiveLogin", out loginInformation, false );

                if( loginInformation != null && loginInformation.Payload != null )
                {
                    PinEntry globalLogin = (PinEntry)( loginInformation.Payload );

                    if( copyOfOriginal && globalLogin != null ) //Getting a copy of each.
                    {
                        entry = new PinEntry();
                        entry.PINCategory = globalLogin.PINCategory;
                        entry.PINID = globalLogin.PINID;
                        entry.PINNumber = globalLogin.PINNumber;

                    }
                    else
                    {
                        entry = globalLogin; //Return the original reference.
                    }
                }

            }

            return entry;
        }

        private KeypadPinCategory GetPinCategoryFromInt( int cat )
        {
            // Undefined integers map to None, so a stored category outside the enum still displays
            // and compares as a known value.
            KeypadPinCategory pinCategory = KeypadPinCategory.None;

            if( Enum.IsDefined( typeof( KeypadPinCategory ), cat ) )
            {
                pinCategory = (KeypadPinCategory)cat;
            }

            return pinCategory;
        }

        /// <summary>
        /// Rebuilds each entry's display string and returns the first exact match, or null. This
        /// depends on ids staying unique, which VerifyValidName enforces case-insensitively.
        /// </summary>
        private PinEntry GetPinEntryByButtonText( string text )
        {
            PinEntry entry = null;

            if( _SystemConfigCopy != null && _SystemConfigCopy.Pins != null )
            {
                foreach( PinEntry pin in _SystemConfigCopy.Pins )
                {
                    if( GetButtonStringForPinUser( pin.PINID, pin.PINCategory ) == text )
                    {
                        entry = pin;
                        break;
                    }
                }
            }

            return entry;
        }

        /// <summary>
        /// Only one pin-pad request is served at a time: if the pad is already visible, or no
        /// callback is given, the call does nothing and the earlier callback stays in place.
        /// </summary>
        private void ShowPinPad( string DisplayText, PasswordPinPad.OnEnterDelegate _CallBack )
        {
            if( !_EntryPinPad.Visible && _CallBack != null )
            {
                _EntryPinPad.Add();
                _EntryPinPad.OnEnter = _CallBack;
                _EntryPinPad.DefaultPINWindowText = DisplayText;
                _EntryPinPad.Visible = true;
                _EntryPinPad.BlocksInput = true;
                _EntryPinPad.BlocksUpdate = true;
            }
        }

        /// <summary>
        /// Removes the pad from the screen and hides it; the callbacks call this after reading
        /// PinString.
        /// </summary>
        private void HidePinPad()
        {
            if( _EntryPinPad.Visible )
            {
                _EntryPinPad.Remove();
                _EntryPinPad.Visible = false;
            }
        }


        /// <summary>
        /// Obtains the named system event and fires it so that other code can reposition the access
        /// button; nothing happens if no event comes back.
        /// </summary>
        private void TriggerAccessButtonChange()
        {
            RENRORIX.Contracts.IMCPSystemEvent systemEvent;
            _Engine.RENRORIXSystemEventNotify.Subscribe( "AccessButtonPositionChange", out systemEvent );
            if( systemEvent != null )
            {
                systemEvent.TriggerEvent();
            }
        }

        /// <summary>
        /// Finds the field by enum index, records which field is being edited and opens the
        /// keyboard pre-filled with the field's text. KeyBoardCallBack receives the result.
        /// </summary>
        private void EditBoxClicked( TextButtons buttonPressed, string title, string description, Common.Engine.KeyboardTypes type )
        {
            int buttonIdx = (int)buttonPressed;

            InputFieldButton button = null;

            if( TextBoxButtons != null && buttonIdx < TextBoxButtons.Count )
            {
                button = TextBoxButtons[buttonIdx];
            }

            _LastPressedButton = buttonPressed;
            if( keyboard.ShowKeyBoard( KeyBoardCallBack, button, button, title, description, button.Text, string.Empty, type, 0 ) )
            {
                BlocksInput = true;
            }
        }

        /// <summary>
        /// Clears the error first, then rejects a null or empty name or one that equals another
        /// user's id when both are upper-cased. Example: with "FRONT" stored, "front" is rejected.
        /// Entries whose id equals the active login's id are skipped, so renaming the logged-in
        /// user to a new casing of the same name passes.
        /// </summary>
        public bool VerifyValidName( string name )
        {
            bool valid = true;
            _ErrorMessage.Text = string.Empty;

            if( !string.IsNullOrEmpty( name ) )
            {
                string tempName = name.ToUpper();

                foreach( PinEntry entry in _SystemConfigCopy.Pins )
                {
                    if( entry.PINID != _ActiveLogin.PINID ) //Ignores itself if that is what was changed.
                    {
                        if( entry.PINID.ToUpper() == tempName )
                        {
                            valid = false;
                            _ErrorMessage.Text = "Similar name already exists. Name must be unique. (Case-Insensitive)";
                            break;
                        }
                    }
                }
            }
            else
            {
                valid = false;
                _ErrorMessage.Text = "Name cannot be empty.";
            }

            return valid;
        }

        public bool VerifyValidPassword( string password )
        {
            return VerifyValidPassword( password, true );
        }
        
        /// <summary>
        /// Runs three checks in order: length 4 to 28, uniqueness among all pins when mustBeUnique
        /// is set, then digits only. A later failure overwrites an earlier message. Example: "12a"
        /// fails the length check and then the digit check, so only "Pin may only contain whole
        /// numbers." is shown.
        /// </summary>
        public bool VerifyValidPassword( string password, bool mustBeUnique )
        {
            bool valid = true;
            _ErrorMessage.Text = string.Empty;

            if( password.Length < 4 || password.Length > 28 )
            {
                valid = false;
                _ErrorMessage.Text = string.Format( "Pin must be between {0} and {1} digits long", 4.ToString(), 28.ToString() );
            }

            if( mustBeUnique )
            {
                foreach( PinEntry entry in _SystemConfigCopy.Pins )
                {
                    if( entry.PINNumber == password )
                    {
                        valid = false;
                        _ErrorMessage.Text = "Invalid Pin, please try a new pin";
                        break;
                    }
                }
            }

            for( int i = 0; i < password.Length; i++ )
            {
                if( password[i] < '0' || password[i] > '9' )
                {
                    valid = false;
                    _ErrorMessage.Text = "Pin may only contain whole numbers.";
                    break;
                }
            }

            return valid;
        }

        #region Exit Dialog

        /// <summary>
        /// Callback function for the dialog shown when leaving with unsaved changes.
        /// "Save" saves and exits, "Discard" exits without saving.
        /// </summary>
        /// <param name="btnText">text of the pressed button</param>
        /// <param name="returnCode">return code of the dialog</param>
        private void ExitCallback( string btnText, int returnCode )
        {
            _Log.DebugFormat( "ExitCallback, Return Code: {0}, button Text {1}", returnCode, btnText );

            // Button text is compared case-insensitively; any other text only logs and leaves the
            // menu open.
            if( String.Compare( btnText, "Save", StringComparison.InvariantCultureIgnoreCase ) == 0 )
            {
                _Log.Debug( "Save Deployment Changes" );
                // Saving may open the restart dialog in place of this exit dialog; the menu is
                // still removed straight afterwards.
                OnSavePressed(Keys.Enter);
                Exited = true;
                _SelectionMade = false;
                GameInterface.NavigationManager.RemoveMenu( this, false );
                _NeedToRefreshLoginInfo = true;
            }
            else if( String.Compare( btnText, "Discard", StringComparison.InvariantCultureIgnoreCase ) == 0 )
            {
                _Log.Debug( "Discard selected" );
                Exited = true;
                _SelectionMade = false;
                GameInterface.NavigationManager.RemoveMenu( this, false );
                _NeedToRefreshLoginInfo = true;
            }
            else
            {
                _Log.DebugFormat( "Unknown return code: {0}", returnCode );
            }
        }

        /// <summary>
        /// Pops up an input field window to inform the user of potential settings change loss and verify change should happen
        /// </summary>
        private void ShowExitWarning()
        {
            //Ensure popup window is clear.
            if( _WarningDialog != null )
            {
                // Hides and disposes the old dialog before creating a new one, so repeated back
                // presses never stack windows.
                _WarningDialog.Visible = false;
                _WarningDialog.Dispose();
                _WarningDialog = null;
            }
            //Set up popup input field and show it
            _WarningDialog = PopupWindowHelper.CreateSaveDiscardWindow(this);
            _WarningDialog.Callback += ExitCallback;
            _WarningDialog.LoadContent();
            _WarningDialog.Show();
        }
        #endregion

        #region Data Transfer Methods

        /// <summary>
        /// Copies the login requirement, the pins and the access button settings from the working copy to the main system config.
        /// </summary>
        /// <param name="fromSys">copy of the current settings</param>
        /// <param name="toSys">the main system config</param>
        private void TransferRelevantSystemConfigInfo( CommonShared.SystemConfig fromSys, CommonShared.SystemConfig toSys )
        {
            // A null config on either side skips the whole transfer, so nothing is saved for the
            // user settings.
            if( fromSys == null || toSys == null ) //Force to never have a null ref error.
            {
                return;
            }

            toSys.LoginRequired = fromSys.LoginRequired;

            int idx = 0;

            // Copies the fields onto the main config's existing PinEntry objects by position
            // rather than replacing the objects, and adds new entries when the working copy is
            // longer.
            foreach( PinEntry entrySendTo in fromSys.Pins )
            {
                if( toSys.Pins.Count <= idx )
                {
                    toSys.Pins.Add( new PinEntry() );
                }
                toSys.Pins[idx].PINCategory = entrySendTo.PINCategory;
                toSys.Pins[idx].PINID = entrySendTo.PINID;
                toSys.Pins[idx].PINNumber = entrySendTo.PINNumber;
                idx++;
            }

            //Account for a potential removal of a pin.
            if( toSys.Pins.Count > idx )
            {
                // Example: 3 working entries and 5 main entries overwrite indexes 0 to 2 and then
                // remove 2 entries from index 3, which is how deletions reach the main config.
                toSys.Pins.RemoveRange( idx, toSys.Pins.Count - idx );
            }


            toSys.ConfigAccess.AccessBtnHeight = fromSys.ConfigAccess.AccessBtnHeight;
            toSys.ConfigAccess.AccessBtnLeft = fromSys.ConfigAccess.AccessBtnLeft;
            toSys.ConfigAccess.AccessBtnTop = fromSys.ConfigAccess.AccessBtnTop;
            toSys.ConfigAccess.AccessBtnWidth = fromSys.ConfigAccess.AccessBtnWidth;
            toSys.ConfigAccess.AccessButtonLocation = fromSys.ConfigAccess.AccessButtonLocation;

            // Converts after copying, so the main config's access data matches the stored values
            // before SaveAndNotifyChanges runs.
            toSys.ConfigAccess.ConvertAccessData();

        }

        /// <summary>
        /// Callback of the restart dialog shown after user changes were saved.
        /// A non-negative return code restarts the application, a negative one cancels.
        /// </summary>
        /// <param name="btnText">text of the pressed button</param>
        /// <param name="returnCode">return code of the dialog</param>
        private void RestartCallback( string btnText, int returnCode )
        {
            _Log.DebugFormat( "RestartCallback, Return Code: {0}, button text: {1}", returnCode, btnText );
            _Log.DebugFormat( "Warning Dialog Done: return code: {0}", returnCode );

            //A non-negative return code is the restart option.
            if( returnCode >= 0 )
            {
                _Log.Debug( "restart app" );
                // Ends the process through the shared utility. The true argument and what follows
                // the kill are decided inside that utility.
                CommonShared.MiscUtilityFunctions.KillProcess( _Log, true );
            }
            else
            {
                _Log.Debug( "Cancel selected" );
            }

        }

        #endregion

        #endregion
    }
}
