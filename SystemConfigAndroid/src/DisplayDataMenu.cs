/*
 * Shows and edits the settings of the first display in a working copy of the system configuration,
 * along with the mouse cursor flag, as three panels of labelled input and toggle fields. The
 * constructor builds every field into TextBoxButtons at the index of its TextButtons value, then
 * fills them from the copy through PopulateButtonsAndData and SetVisibleData. Toggle clicks write
 * straight into CurrentlyVisibleDisplay, which is an element of the copy. Rotation changes are
 * applied to the engine and then read back into the copy. Numeric fields open a shared virtual
 * keyboard, and KeyBoardCallBack uses LastPressedButton to route the typed text. Save pushes the
 * copy into the main configuration, while leaving with unsaved changes shows a save or discard
 * popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Content;
using CommonShared;
using Common.Engine;
using RENRORIX;
using RENRORIX.Component;
using RENRORIX.ContentItem;
using RENRORIX.Contracts;

using Common.MenuCreation;

namespace SystemConfig
{
	/// <summary>
	/// Fields are reached by index into TextBoxButtons and identified by their enum name, so the
	/// enum order, the slot each control is stored in, and the ButtonID given to it must stay in
	/// step.
	/// </summary>
	public class DisplayDataMenu : RENRORIX.MenuBase
	{
		/// <summary>
		/// Holds one slot per real TextButtons value, 13 in all, indexes 0 to 12. The constructor
		/// assigns every slot, and later loops dereference each entry without a null check, so a
		/// new enum member needs a control created in the constructor.
		/// </summary>
		List<RENRORIX.InputFieldButton> TextBoxButtons = new List<RENRORIX.InputFieldButton>();
		List<RENRORIX.OnScreenButton> DisplayButtons = new List<RENRORIX.OnScreenButton>();
		/// <summary>
		/// Every label the constructor creates. SetVisibleData and SwitchWindowedWidthAndHeight
		/// look up the width and height labels here by their exact text, so changing a label's text
		/// must be matched in those lookups.
		/// </summary>
		List<RENRORIX.ContentItem.TextComponent> Lbls = new List<RENRORIX.ContentItem.TextComponent>();

		/// <summary>
		/// Filled by the subscription at the end of the constructor and fired by OnFullScreenClick;
		/// the null-conditional call there tolerates it staying null.
		/// </summary>
		RENRORIX.Contracts.IMCPSystemEvent _ToggleFullScreenEvent = null;

        /// <summary>
        /// All edits go into this copy and not into SystemCfgHandler.SystemConfigMain. It is
        /// replaced on reload, save and discard, and CurrentlyVisibleDisplay must be re-pointed at
        /// the new copy each time, which PopulateButtonsAndData or
        /// UpdateSystemConfigWithEngineChanges does.
        /// </summary>
        CommonShared.SystemConfig _SystemConfigCopy = null;
        /// <summary>
        /// The save or discard popup; ShowExitWarning hides and disposes any earlier one before
        /// making a new one.
        /// </summary>
        PopupWindow _WarningDialog = null;

		/// <summary>
		/// One keyboard serves every numeric field, so only one pending edit is tracked at a time,
		/// through LastPressedButton.
		/// </summary>
		VirtualKeyboard keyboard = null;

		/// <summary>
		/// Each value is both an index into TextBoxButtons and, through ToString, the ButtonID of
		/// its control, which SetVisibleData and OnCursorEnabledPressed compare against.
		/// </summary>
		enum TextButtons
		{
			/// <summary>
			/// Marks that no field is waiting for keyboard input; KeyBoardCallBack always returns
			/// to this value when it finishes.
			/// </summary>
			NULL = -1,
			DisplayIndex = 0,
			Width,
			Height,
			HorizontalAspectRatio,
			VerticalAspectRatio,
			Rotation,
			InputDisabled,
			FullScreen,
			ToggleProportions,
			LockRotation,
			CursorEnabled,
            WidthFS,
            HeightFS,
			/// <summary>
			/// Count of real fields, 13, used to size TextBoxButtons; it must stay the last member
			/// so the count stays right.
			/// </summary>
			TOTALTEXTBUTTONS

		}

		/// <summary>
		/// Set by a click handler before the keyboard opens, so that KeyBoardCallBack knows which
		/// field and which display property the typed string belongs to.
		/// </summary>
		private TextButtons LastPressedButton = TextButtons.NULL;

		/// <summary>
		/// Display is a class, so this is a reference to an element of
		/// _SystemConfigCopy.Displays.Displays, and writing through it, including the out arguments
		/// of TryParse, edits the working copy directly.
		/// </summary>
		private CommonShared.Display CurrentlyVisibleDisplay = null;
		/// <summary>
		/// Positioned at the top right under the header, both here and again in
		/// CalculateRotatedPositions for the current orientation.
		/// </summary>
		IconButton _SaveButton = null;

		PanelScaler _LeftPanel = null;
		PanelScaler _MiddlePanel = null;
		PanelScaler _RightPanel = null;

		/// <summary>
		/// Empty until UpdateRotateNotification sets the message shown when the device refuses
		/// rotation changes.
		/// </summary>
		TextComponent _RotateError = null;
		/// <summary>
		/// Last value read from _Engine.CanDeviceRotate; UpdateRotateNotification compares against
		/// it so that it only acts when the capability changes or when forced.
		/// </summary>
		bool _DeviceAllowsRotation = false;

		/// <summary>
		/// Builds the whole layout once. Each field's Y is the previous field's bottom plus
		/// labelVertGap, so inserting a field means moving the pos update that follows it as well.
		/// </summary>
		public DisplayDataMenu(RENRORIX.Contracts.IPluginServices serviceContainer, 
								RENRORIX.Contracts.IGameScreen parentScreen, 
								RENRORIX.Contracts.IMCPContentMgr contentManager,
                                RENRORIX.PanelScaler panel) :
			base(serviceContainer, parentScreen, contentManager, panel, "Display Data Menu", 1920, 1080, true)
		{
			// Taken before any control exists because PopulateButtonsAndData, called later in this
			// constructor, reads every value from it.
			_SystemConfigCopy = SystemCfgHandler.GetNewWorkingCopy() as CommonShared.SystemConfig;
			MenuBackgroundColor = CustomColors.Background_Light;
			_CustomExitLogic = true;

            _Panel = new PanelScaler(parentScreen, _ContentManager, this.Scaler as PanelScaler, "Display Data", 1920, 1080);
			keyboard = new VirtualKeyboard(_Engine.MainAppScreen, _ContentManager, _Engine.MainAppScreen);

            Vector2 headerSize = GameInterface.MainMenuHeader.GetHeaderSize(_InPortraitMode);
            // X is the header width minus the margin minus the button width. With a header 1920
            // wide, a margin of 20 and a button 160 wide, X is 1920 - 20 - 160 = 1740, so the
            // button's right edge sits one margin from the header's edge.
            _SaveButton = new IconButton("SAVE", this, _ContentManager, this.Panel,
                new Vector2(headerSize.X - Common.MenuCreation.StyleSettings.UtilityButton_Margin - Common.MenuCreation.StyleSettings.UtilityButton_Size.X, headerSize.Y + Common.MenuCreation.StyleSettings.UtilityButton_Margin),
                    Common.MenuCreation.StyleSettings.UtilityButton_Size.X, Common.MenuCreation.StyleSettings.UtilityButton_Size.Y,
                    ButtonBase.OSButtonState.NORMAL, ButtonBase.ButtonType.IMAGE, GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture);

            _SaveButton.SetUpButton("icon-save.xnb", "SAVE",
                Common.MenuCreation.StyleSettings.UtilityButton_ContentColor, Common.MenuCreation.StyleSettings.UtilityButton_ContentColor,
                Common.MenuCreation.StyleSettings.UtilityButton_TextHeightScale, Common.MenuCreation.StyleSettings.UtilityButton_IconGap,
                Common.MenuCreation.StyleSettings.UtilityButton_Padding, IconButton.ContentAlignment.LEFT, Color.White, Common.MenuCreation.StyleSettings.UtilityButton_DownColor,
                true, true);
			// Releasing the save button runs OnSavePressed, the same path ExitCallback takes when
			// Save is chosen in the exit popup.
			_SaveButton.OnButtonReleased = OnSavePressed;

            // All three panels are 400 wide, which CalculateRotatedPositions relies on when it
            // centres them; the left panel's height is reset once its fields are laid out.
            _LeftPanel = new PanelScaler(this, _ContentManager, this.Panel, "Display Menu - Left Panel", 400, 680);
            _MiddlePanel = new PanelScaler(this, _ContentManager, this.Panel, "Display Menu - Middle Panel", 400, 680);
            _RightPanel = new PanelScaler(this, _ContentManager, this.Panel, "Startup Menu - Right Panel", 400, 350);

			// Pre-filling with nulls lets the slots below be assigned by index out of order, for
			// example 5, 9, 7 and 8 before 1.
			for (int i = 0; i < (int)TextButtons.TOTALTEXTBUTTONS; ++i)
				TextBoxButtons.Add(null);

			int labelVertGap = Common.MenuCreation.StyleSettings.Label_InputGap;
			// Y 94 leaves room for the header and subheader labels at the top of each panel; every
			// panel's field column starts again from this Y.
			Vector2 pos = new Vector2(0, 94);
            Lbls.Add(CreateNewLabel(_LeftPanel, Vector2.Zero, 400, Common.MenuCreation.StyleSettings.Font_HeaderSize, "Rotation and Proportions", CenterMode.LEFT, CustomColors.Header_Color, true, false, true));
            Lbls.Add(CreateNewLabel(_LeftPanel, new Vector2(0, Common.MenuCreation.StyleSettings.Font_HeaderSize), 400, Common.MenuCreation.StyleSettings.Font_SubHeaderSize, "Modify rotation and constraints.", CenterMode.LEFT, CustomColors.Sub_Header_Color, true, false, true));

            Lbls.Add(CreateNewLabel(_LeftPanel, pos, 400, Common.MenuCreation.StyleSettings.Font_SubHeaderSize, "Display Index", CenterMode.CENTERXY, CustomColors.Label_Color, true, false, true));  // Display Index
			// Slot 0 is disabled further down, so this field only displays the index unless it is
			// enabled elsewhere.
			TextBoxButtons[0] = new RENRORIX.InputFieldButton(this, _ContentManager, _LeftPanel, TextButtons.DisplayIndex.ToString(), 
                new Vector2(pos.X, pos.Y + Common.MenuCreation.StyleSettings.Font_SubHeaderSize + labelVertGap), 400, Common.MenuCreation.StyleSettings.InputField_Height, 
                _FontName, string.Empty, 1, Common.MenuCreation.StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.CENTERXY, Keys.None, "");
            TextBoxButtons[0].FontSize = Common.MenuCreation.StyleSettings.Font_SubHeaderSize;
			TextBoxButtons[0].OnButtonReleased = OnDisplayIndexClick;
            // The next label goes one gap below the bottom of this field. With the field at Y 140,
            // a height of 60 and a gap of 10, the next label lands at 210.
            pos = new Vector2(pos.X, TextBoxButtons[0].Position.Y + TextBoxButtons[0].Height + labelVertGap);
            
            Lbls.Add(CreateNewLabel(_LeftPanel, pos, 400, Common.MenuCreation.StyleSettings.Font_SubHeaderSize, "Rotation Setting", CenterMode.CENTERXY, CustomColors.Label_Color, true, false, true));
            // Slot 5 is TextButtons.Rotation. The options "0" to "3" are parsed as a ushort and
            // cast to RENRORIX.DisplayRotationAngles in OnRotationClick, so each option text must parse
            // as a number.
            TextBoxButtons[5] = new RENRORIX.ToggleOptionsFieldButton(this, _ContentManager, _LeftPanel, TextButtons.Rotation.ToString(), new List<String>() { "0", "1", "2", "3" },
                new Vector2(pos.X, pos.Y + Common.MenuCreation.StyleSettings.Font_SubHeaderSize + labelVertGap), 400, Common.MenuCreation.StyleSettings.InputField_Height, 
                _FontName, string.Empty, 1, Common.MenuCreation.StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.CENTERXY, Keys.None);
            TextBoxButtons[5].FontSize = Common.MenuCreation.StyleSettings.Font_SubHeaderSize;
            TextBoxButtons[5].OnButtonReleased = OnRotationClick;
            pos = new Vector2(pos.X, TextBoxButtons[5].Position.Y + TextBoxButtons[5].Height + labelVertGap);
           
            Lbls.Add(CreateNewLabel(_LeftPanel, pos, 400, Common.MenuCreation.StyleSettings.Font_SubHeaderSize, "Lock Rotation", CenterMode.CENTERXY, CustomColors.Label_Color, true, false, true));  // Rotation
			// Slot 9. Its options are read back with bool.TryParse, which needs "True" or "False"
			// in any letter case, so the option texts must stay parseable as booleans.
			TextBoxButtons[9] = new RENRORIX.ToggleOptionsFieldButton(this, _ContentManager, _LeftPanel, TextButtons.LockRotation.ToString(), new List<String>() { "True", "False" },
                new Vector2(pos.X, pos.Y + Common.MenuCreation.StyleSettings.Font_SubHeaderSize + labelVertGap), 400, Common.MenuCreation.StyleSettings.InputField_Height,
                _FontName, string.Empty, 1, Common.MenuCreation.StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.CENTERXY, Keys.None);
            TextBoxButtons[9].FontSize = Common.MenuCreation.StyleSettings.Font_SubHeaderSize;
            TextBoxButtons[9].OnButtonReleased = OnLockRotationClick;
            pos = new Vector2(pos.X, TextBoxButtons[9].Position.Y + TextBoxButtons[9].Height + labelVertGap);
            
            Lbls.Add(CreateNewLabel(_LeftPanel, pos, 400, Common.MenuCreation.StyleSettings.Font_SubHeaderSize, "Full Screen", CenterMode.CENTERXY, CustomColors.Label_Color, true, false, true));  // Rotation
			// Slot 7 is disabled further down, so OnFullScreenClick returns at its first check
			// unless the field is enabled elsewhere.
			TextBoxButtons[7] = new RENRORIX.ToggleOptionsFieldButton(this, _ContentManager, _LeftPanel, TextButtons.FullScreen.ToString(), new List<String>() { "True", "False" },
                new Vector2(pos.X, pos.Y + Common.MenuCreation.StyleSettings.Font_SubHeaderSize + labelVertGap), 400, Common.MenuCreation.StyleSettings.InputField_Height,
                _FontName, string.Empty, 1, Common.MenuCreation.StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.CENTERXY, Keys.None);
            TextBoxButtons[7].FontSize = Common.MenuCreation.StyleSettings.Font_SubHeaderSize;
            TextBoxButtons[7].OnButtonReleased = OnFullScreenClick;
            pos = new Vector2(pos.X, TextBoxButtons[7].Position.Y + TextBoxButtons[7].Height + labelVertGap);

            Lbls.Add(CreateNewLabel(_LeftPanel, pos, 400, Common.MenuCreation.StyleSettings.Font_SubHeaderSize, "Constrain Proportions", CenterMode.CENTERXY, CustomColors.Label_Color, true, false, true));  // Rotation
			// Slot 8. Its handler does not check IsInputEnabled and only changes the working copy;
			// nothing here sends the value to the engine.
			TextBoxButtons[8] = new RENRORIX.ToggleOptionsFieldButton(this, _ContentManager, _LeftPanel, TextButtons.ToggleProportions.ToString(), new List<String>() { "True", "False" },
                new Vector2(pos.X, pos.Y + Common.MenuCreation.StyleSettings.Font_SubHeaderSize + labelVertGap), 400, Common.MenuCreation.StyleSettings.InputField_Height,
                _FontName, string.Empty, 1, Common.MenuCreation.StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.CENTERXY, Keys.None);
            TextBoxButtons[8].FontSize = Common.MenuCreation.StyleSettings.Font_SubHeaderSize;
            TextBoxButtons[8].OnButtonReleased = OnConstrainProportionsClick;
            
            // Shrinks the left panel to the bottom of its last field, so the portrait layout in
            // CalculateRotatedPositions stacks the middle panel right under the real content and
            // not under the 680 design height.
            _LeftPanel.ResetOriginalSize(_LeftPanel.Width, (int)(TextBoxButtons[8].Position.Y + TextBoxButtons[8].Height));
                        
            Lbls.Add(CreateNewLabel(_MiddlePanel, Vector2.Zero, 400, Common.MenuCreation.StyleSettings.Font_HeaderSize, "Sizing, Proportions, and Input", CenterMode.LEFT, CustomColors.Header_Color, true, false, true));
            Lbls.Add(CreateNewLabel(_MiddlePanel, new Vector2(0, Common.MenuCreation.StyleSettings.Font_HeaderSize), 400, Common.MenuCreation.StyleSettings.Font_SubHeaderSize, "Screen size, aspect ratio, and toggle input.", CenterMode.LEFT, CustomColors.Sub_Header_Color, true, false, true));
            
            // The middle panel's column restarts at the same Y as the left one.
            pos = new Vector2(0, 94);
            Lbls.Add(CreateNewLabel(_MiddlePanel, pos, 400, Common.MenuCreation.StyleSettings.Font_SubHeaderSize, "Width", CenterMode.CENTERXY, CustomColors.Label_Color, true, false, true));  // Width TB1
			TextBoxButtons[1] = new RENRORIX.InputFieldButton(this, _ContentManager, _MiddlePanel, TextButtons.Width.ToString(), 
                new Vector2(pos.X, pos.Y + Common.MenuCreation.StyleSettings.Font_SubHeaderSize + labelVertGap), 400, Common.MenuCreation.StyleSettings.InputField_Height, 
                _FontName, string.Empty, 1, Common.MenuCreation.StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.CENTERXY, Keys.None, "");
            TextBoxButtons[1].FontSize = Common.MenuCreation.StyleSettings.Font_SubHeaderSize;
			TextBoxButtons[1].OnButtonReleased = OnWidthClick;

            //WidthFS
            Lbls.Add(CreateNewLabel(_MiddlePanel, pos, 400, Common.MenuCreation.StyleSettings.Font_SubHeaderSize, "Width Full Screen", CenterMode.CENTERXY, CustomColors.Label_Color, true, false, true));
            // Slot 11 sits at the same position as slot 1. SetVisibleData and
            // SwitchWindowedWidthAndHeight show only one of the pair, the windowed field when
            // FullScreen is false and this one when it is true, so the two never show at once. It
            // is read-only, starts from the screen's width, and is updated by DisplaySizeChanged.
            TextBoxButtons[11] = new RENRORIX.InputFieldButton(this, _ContentManager, _MiddlePanel, TextButtons.WidthFS.ToString(), 
                new Vector2(pos.X, pos.Y + Common.MenuCreation.StyleSettings.Font_SubHeaderSize + labelVertGap), 400, Common.MenuCreation.StyleSettings.InputField_Height, 
                _FontName, string.Empty, 1, Common.MenuCreation.StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.CENTERXY, Keys.None, "");
            TextBoxButtons[11].FontSize = Common.MenuCreation.StyleSettings.Font_SubHeaderSize;
            TextBoxButtons[11].SetInputEnabled(false);
			// Seeded from the parent screen's current width; after this only DisplaySizeChanged
			// writes it, and SetVisibleData never does.
			TextBoxButtons[11].Text = parentScreen.Width.ToString();

            // Slots 1 and 11 share Y and height, so advancing from slot 1 places the next label
            // below both of them.
            pos = new Vector2(pos.X, TextBoxButtons[1].Position.Y + TextBoxButtons[1].Height + labelVertGap);
            
            Lbls.Add(CreateNewLabel(_MiddlePanel, pos, 400, Common.MenuCreation.StyleSettings.Font_SubHeaderSize, "Height", CenterMode.CENTERXY, CustomColors.Label_Color, true, false, true));  // Height TB2
			TextBoxButtons[2] = new RENRORIX.InputFieldButton(this, _ContentManager, _MiddlePanel, TextButtons.Height.ToString(), new Vector2(pos.X, pos.Y + Common.MenuCreation.StyleSettings.Font_SubHeaderSize + labelVertGap), 400, Common.MenuCreation.StyleSettings.InputField_Height,
				_FontName, string.Empty, 1, Common.MenuCreation.StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.CENTERXY, Keys.None, "");
            TextBoxButtons[2].FontSize = Common.MenuCreation.StyleSettings.Font_SubHeaderSize;
			TextBoxButtons[2].OnButtonReleased = OnHeightClick;

            //HeightFS
            Lbls.Add(CreateNewLabel(_MiddlePanel, pos, 400, Common.MenuCreation.StyleSettings.Font_SubHeaderSize, "Height Full Screen", CenterMode.CENTERXY, CustomColors.Label_Color, true, false, true));
            // Slot 12 mirrors slot 2 in the same way slot 11 mirrors slot 1.
            TextBoxButtons[12] = new RENRORIX.InputFieldButton(this, _ContentManager, _MiddlePanel, TextButtons.HeightFS.ToString(), 
                new Vector2(pos.X, pos.Y + Common.MenuCreation.StyleSettings.Font_SubHeaderSize + labelVertGap), 400, Common.MenuCreation.StyleSettings.InputField_Height, 
                _FontName, string.Empty, 1, Common.MenuCreation.StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.CENTERXY, Keys.None, "");
            TextBoxButtons[12].FontSize = Common.MenuCreation.StyleSettings.Font_SubHeaderSize;
            TextBoxButtons[12].SetInputEnabled(false);
			TextBoxButtons[12].Text = parentScreen.Height.ToString();

            // Slot 12 has the same Y and height as slot 2, so advancing from either one gives the
            // same next position.
            pos = new Vector2(pos.X, TextBoxButtons[12].Position.Y + TextBoxButtons[12].Height + labelVertGap);
            Lbls.Add(CreateNewLabel(_MiddlePanel, pos, 400, Common.MenuCreation.StyleSettings.Font_SubHeaderSize, "Horizontal Aspect Ratio", CenterMode.CENTERXY, CustomColors.Label_Color, true, false, true));  // Horizontal Aspect TB3
			TextBoxButtons[3] = new RENRORIX.InputFieldButton(this, _ContentManager, _MiddlePanel, TextButtons.HorizontalAspectRatio.ToString(), new Vector2(pos.X, pos.Y + Common.MenuCreation.StyleSettings.Font_SubHeaderSize + labelVertGap), 400, Common.MenuCreation.StyleSettings.InputField_Height,
				_FontName, string.Empty, 1, Common.MenuCreation.StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.CENTERXY, Keys.None, "");
            TextBoxButtons[3].FontSize = Common.MenuCreation.StyleSettings.Font_SubHeaderSize;
			TextBoxButtons[3].OnButtonReleased = OnHorizontalClick;

            pos = new Vector2(pos.X, TextBoxButtons[3].Position.Y + TextBoxButtons[3].Height + labelVertGap);
            Lbls.Add(CreateNewLabel(_MiddlePanel, pos, 400, Common.MenuCreation.StyleSettings.Font_SubHeaderSize, "Vertical Aspect Ratio", CenterMode.CENTERXY, CustomColors.Label_Color, true, false, true));  // Vertical Aspect TB4
			TextBoxButtons[4] = new RENRORIX.InputFieldButton(this, _ContentManager, _MiddlePanel, TextButtons.VerticalAspectRatio.ToString(), new Vector2(pos.X, pos.Y + Common.MenuCreation.StyleSettings.Font_SubHeaderSize + labelVertGap), 400, Common.MenuCreation.StyleSettings.InputField_Height,
				_FontName, string.Empty, 1, Common.MenuCreation.StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.CENTERXY, Keys.None, "");
			TextBoxButtons[4].FontSize = Common.MenuCreation.StyleSettings.Font_SubHeaderSize;
			TextBoxButtons[4].OnButtonReleased = OnVerticalClick;

            pos = new Vector2(pos.X, TextBoxButtons[4].Position.Y + TextBoxButtons[4].Height + labelVertGap);
            Lbls.Add(CreateNewLabel(_MiddlePanel, pos, 400, Common.MenuCreation.StyleSettings.Font_SubHeaderSize, "Input Disabled", CenterMode.CENTERXY, CustomColors.Label_Color, true, false, true));  // Input Disabled
			// Slot 6. OnInputDisabledClick decides on each click whether this field may change,
			// based on the other displays.
			TextBoxButtons[6] = new RENRORIX.ToggleOptionsFieldButton(this, _ContentManager, _MiddlePanel, TextButtons.InputDisabled.ToString(), new List<String>() { "True", "False" }, 
                new Vector2(pos.X, pos.Y + Common.MenuCreation.StyleSettings.Font_SubHeaderSize + labelVertGap), 400, Common.MenuCreation.StyleSettings.InputField_Height,
                _FontName, string.Empty, 1, Common.MenuCreation.StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.CENTERXY, Keys.None);
            TextBoxButtons[6].FontSize = Common.MenuCreation.StyleSettings.Font_SubHeaderSize;
            TextBoxButtons[6].OnButtonReleased = OnInputDisabledClick;


            
            pos = new Vector2(pos.X, TextBoxButtons[6].Position.Y + TextBoxButtons[6].Height + labelVertGap);
            Lbls.Add(CreateNewLabel(_RightPanel, Vector2.Zero, 400, Common.MenuCreation.StyleSettings.Font_HeaderSize, "Mouse Cursor Settings", CenterMode.LEFT, CustomColors.Header_Color, true, false, true));
            Lbls.Add(CreateNewLabel(_RightPanel, new Vector2(0, Common.MenuCreation.StyleSettings.Font_HeaderSize), 400, Common.MenuCreation.StyleSettings.Font_SubHeaderSize, "Mouse Cursor visibility, app window only.", CenterMode.LEFT, CustomColors.Sub_Header_Color, true, false, true));
            
            pos = new Vector2(0, 94);
            Lbls.Add(CreateNewLabel(_RightPanel, pos, 400, StyleSettings.Font_SubHeaderSize, "Cursor Enabled", CenterMode.CENTERXY, CustomColors.Label_Color, true, false, true));
			// Slot 10 reflects _SystemConfigCopy.MouseCursorEnabled rather than a display
			// property, and it stays enabled.
			TextBoxButtons[10] = new RENRORIX.ToggleOptionsFieldButton(this, _ContentManager, _RightPanel, TextButtons.CursorEnabled.ToString(), new List<String>() { "True", "False" }, 
                new Vector2(pos.X, pos.Y + Common.MenuCreation.StyleSettings.Font_SubHeaderSize + labelVertGap), 400, Common.MenuCreation.StyleSettings.InputField_Height,
				_FontName, string.Empty, 1, Common.MenuCreation.StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.CENTERXY, Keys.None);
            TextBoxButtons[10].FontSize = Common.MenuCreation.StyleSettings.Font_SubHeaderSize;
			TextBoxButtons[10].OnButtonReleased = OnCursorEnabledPressed;
            pos = new Vector2(pos.X, TextBoxButtons[10].Position.Y + TextBoxButtons[10].Height + StyleSettings.General_Spacing_Large);

			// The handlers for these fields check IsInputEnabled, so while disabled the fields
			// only display values. OnInputDisabledClick can enable slot 6 again, and the rotation
			// pair is managed by UpdateRotateNotification and AdjustRotationSettingLock.
			TextBoxButtons[0].SetInputEnabled(false);
			TextBoxButtons[7].SetInputEnabled(false);
			TextBoxButtons[2].SetInputEnabled(false);
			TextBoxButtons[3].SetInputEnabled(false);
			TextBoxButtons[4].SetInputEnabled(false);
			TextBoxButtons[1].SetInputEnabled(false);
			TextBoxButtons[6].SetInputEnabled(false);

            // A 1000 by 64 label centred on X, placed near the bottom by CalculateRotatedPositions
            // and left empty until rotation is found to be unavailable.
            _RotateError = CreateNewLabel(Vector2.Zero, 1000, 64, string.Empty, CenterMode.CENTERX, CustomColors.Error, true, true, true);

			// This must run after every slot is assigned, because SetVisibleData loops over all of
			// TextBoxButtons and dereferences each entry.
			PopulateButtonsAndData();
			
			// Every field is registered as a component of this menu with focus highlighting turned
			// off; ReloadSystemConfigAndButtons adds them again each time the menu is shown.
			foreach(var button in TextBoxButtons)
            {
                button.FocusHighlight = false;
                button.AddComponent(this);
            }

            Visible = true;

			// Set before the forced layout call below, because CalculateRotatedPositions positions
			// nothing unless _Initialized is true and force is set.
			Initialized = true;

            // Forced so the rotation fields and the error text are set on the first pass even when
            // CanDeviceRotate is false, which already equals the initial _DeviceAllowsRotation and
            // would otherwise be skipped.
            UpdateRotateNotification(true);
            CalculateRotatedPositions(_InPortraitMode, true);
            BlocksDraw = true;
            BlocksInput = true;
            BlocksUpdate = true;

			// The out argument receives the event handle that OnFullScreenClick fires after it
			// changes full screen.
			RENRORIX.GlobalServicesHelper.GlobalEventSystem.Subscribe("TOGGLE_FULL_SCREEN", out _ToggleFullScreenEvent);
		}

        /// <summary>
        /// Registered in Add and removed in OnBackButtonClicked. In full screen only the read-only
        /// FS fields follow the window; in windowed mode both the fields and
        /// CurrentlyVisibleDisplay take the new size. The uint to ushort cast keeps the low 16 bits
        /// in an unchecked context, so 70000 would become 4464.
        /// </summary>
        private void DisplaySizeChanged(uint windowWidth, uint windowHeight, uint displayRotation)
        {
            if (_SystemConfigCopy.Displays.Displays[0].FullScreen)
            {
                TextBoxButtons[11].Text = windowWidth.ToString();
                TextBoxButtons[12].Text = windowHeight.ToString();
            }
            else
            {
                TextBoxButtons[1].Text = windowWidth.ToString();
                TextBoxButtons[2].Text = windowHeight.ToString();
                CurrentlyVisibleDisplay.Width = (ushort)windowWidth;
                CurrentlyVisibleDisplay.Height = (ushort)windowHeight;
            }
        }

        /// <summary>
        /// Places the save button, the error label and the three panels for the given orientation,
        /// but only when forced and after initialisation. The base call runs in every case.
        /// </summary>
        public override void CalculateRotatedPositions(bool _PortraitMode, bool force)
        {
            _InPortraitMode = _PortraitMode;
            if (force && _Initialized)
            {
                var size = this.Size_LandScape;
                int vertSeparationNarrow = 20;

                if (_InPortraitMode)
                {
                    size = this.Size_Portrait;
                }
                int headerHeight = (int)GameInterface.MainMenuHeader.GetHeaderSize(_InPortraitMode).Y;

                // Same right-aligned formula as the constructor, recomputed against the header
                // height for the current orientation.
                _SaveButton.Position = new Vector2(size.X - StyleSettings.UtilityButton_Margin - StyleSettings.UtilityButton_Size.X, headerHeight + StyleSettings.UtilityButton_Margin);

				// Centred horizontally and 5 pixels above the bottom edge. With a width of 1920
				// and a label width of 1000, X is 960 - 500 = 460.
				_RotateError.Position = new Vector2(size.X / 2 - _RotateError.Width / 2, size.Y - _RotateError.Height - 5);
                if (!_InPortraitMode)
                {
                    // Show 3 columns
                    _LeftPanel.Position = new Vector2(size.X / 2 - _LeftPanel.Width - _RightPanel.Width / 2 - StyleSettings.UtilityButton_Margin * 2, StyleSettings.Panel_TopPosition);
                    // The middle panel is centred: with a width of 1920 and 400-wide panels, X is
                    // 960 - 200 = 760. With a margin of 20, the left panel sits at 960 - 400 - 200
                    // - 40 = 320 and the right at 960 + 40 + 200 = 1200, leaving a 40-pixel gap on
                    // each side of the middle panel.
                    _MiddlePanel.Position = new Vector2(size.X / 2 - _RightPanel.Width / 2, StyleSettings.Panel_TopPosition);
                    _RightPanel.Position = new Vector2(size.X / 2 + StyleSettings.UtilityButton_Margin * 2 + _RightPanel.Width / 2, StyleSettings.Panel_TopPosition);
                }
                else
                {
                    // Show 1 column, 3 stacked vertically
                    _LeftPanel.Position = new Vector2(size.X / 2 - _LeftPanel.Width / 2, StyleSettings.Panel_TopPosition);
                    // Each panel starts 20 pixels below the bottom of the one above, so the left
                    // panel's reset height directly decides where the middle panel starts.
                    _MiddlePanel.Position = new Vector2(size.X / 2 - _MiddlePanel.Width / 2, _LeftPanel.Position.Y + _LeftPanel.Height + vertSeparationNarrow);
                    _RightPanel.Position = new Vector2(size.X / 2 - _RightPanel.Width / 2, _MiddlePanel.Position.Y + _MiddlePanel.Height + vertSeparationNarrow);
                }
            }
            base.CalculateRotatedPositions(_InPortraitMode, force);
        }

        /// <summary>
        /// Only display 0 is ever edited, even when the configuration holds more displays.
        /// </summary>
        private void PopulateButtonsAndData()
        {
			if (_SystemConfigCopy.Displays.DisplayCount > 0)
			{
				CurrentlyVisibleDisplay = _SystemConfigCopy.Displays.Displays[0];
			}
      
			SetVisibleData();
        }

		/// <summary>
		/// Matches each field by ButtonID, not by index. Toggle fields get both their selected
		/// option and their Text. The windowed size fields and their labels show only when
		/// FullScreen is false, and the full-screen pair only when it is true. The rotation lock
		/// rule is applied last.
		/// </summary>
		private void SetVisibleData()
		{
			if (TextBoxButtons != null)
			{
				foreach (RENRORIX.InputFieldButton textBox in TextBoxButtons)
				{
					if (textBox.ButtonID == TextButtons.DisplayIndex.ToString())
					{
						TextBoxButtons[0].Text = CurrentlyVisibleDisplay.DisplayIndex.ToString();
					}
					else if (textBox.ButtonID == TextButtons.Rotation.ToString())
					{
						(textBox as RENRORIX.ToggleOptionsFieldButton).SetSelectedOption(CurrentlyVisibleDisplay.Rotation.ToString());
                        // Rotation is a ushort, so its text is a plain number such as "2", which
                        // matches one of the options "0" to "3".
                        textBox.Text = CurrentlyVisibleDisplay.Rotation.ToString();
					}
					else if (textBox.ButtonID == TextButtons.InputDisabled.ToString())
					{
						(textBox as RENRORIX.ToggleOptionsFieldButton).SetSelectedOption(CurrentlyVisibleDisplay.InputDisabled.ToString());
						// bool.ToString gives "True" or "False", which matches the option texts
						// exactly.
						textBox.Text = CurrentlyVisibleDisplay.InputDisabled.ToString();
					}
					else if (textBox.ButtonID == TextButtons.LockRotation.ToString())
					{
						(textBox as RENRORIX.ToggleOptionsFieldButton).SetSelectedOption(CurrentlyVisibleDisplay.LockRotation.ToString());
						textBox.Text = CurrentlyVisibleDisplay.LockRotation.ToString();
					}
					else if (textBox.ButtonID == TextButtons.FullScreen.ToString())
                    {
                        (textBox as RENRORIX.ToggleOptionsFieldButton).SetSelectedOption(CurrentlyVisibleDisplay.FullScreen.ToString());
                        textBox.Text = CurrentlyVisibleDisplay.FullScreen.ToString();
                    }
					else if (textBox.ButtonID == TextButtons.ToggleProportions.ToString())
					{
						(textBox as RENRORIX.ToggleOptionsFieldButton).SetSelectedOption(CurrentlyVisibleDisplay.ConstrainProportions.ToString());
						textBox.Text = CurrentlyVisibleDisplay.ConstrainProportions.ToString();
					}
					else if (textBox.ButtonID == TextButtons.Width.ToString())
                    {
                        textBox.Text = CurrentlyVisibleDisplay.Width.ToString();
                        textBox.Visible = !CurrentlyVisibleDisplay.FullScreen;

						// Found by exact text, so a label renamed in the constructor would
						// silently stop following its field here.
						TextComponent widthLbl = Lbls.Find(a => a.Text == "Width");
						if (widthLbl != null)
						{
							widthLbl.Visible = textBox.Visible;
						}
                    }
					else if (textBox.ButtonID == TextButtons.Height.ToString())
                    {
                        textBox.Text = CurrentlyVisibleDisplay.Height.ToString();
                        textBox.Visible = !CurrentlyVisibleDisplay.FullScreen;

						TextComponent heightLbl = Lbls.Find(a => a.Text == "Height");
						if (heightLbl != null)
						{
							heightLbl.Visible = textBox.Visible;
						}
                    }
                    else if (textBox.ButtonID == TextButtons.WidthFS.ToString())
                    {
                        // No Text is set for the full-screen fields here; their values come only
                        // from the constructor and DisplaySizeChanged.
                        textBox.Visible = CurrentlyVisibleDisplay.FullScreen;

						TextComponent widthFSLbl = Lbls.Find(a => a.Text == "Width Full Screen");
						if (widthFSLbl != null)
						{
							widthFSLbl.Visible = textBox.Visible;
						}
                    }
                    else if (textBox.ButtonID == TextButtons.HeightFS.ToString())
                    {
                        textBox.Visible = CurrentlyVisibleDisplay.FullScreen;

						TextComponent heightFSLbl = Lbls.Find(a => a.Text == "Height Full Screen");
						if (heightFSLbl != null)
						{
							heightFSLbl.Visible = textBox.Visible;
						}
                    }
					else if (textBox.ButtonID == TextButtons.HorizontalAspectRatio.ToString())
					{
						textBox.Text = CurrentlyVisibleDisplay.HorizontalAspect.ToString();
					}
					else if (textBox.ButtonID == TextButtons.VerticalAspectRatio.ToString())
					{
						textBox.Text = CurrentlyVisibleDisplay.VerticalAspect.ToString();
					}
					else if (textBox.ButtonID == TextButtons.CursorEnabled.ToString())
					{
						(textBox as RENRORIX.ToggleOptionsFieldButton).SetSelectedOption(_SystemConfigCopy.MouseCursorEnabled.ToString());
					}
				}

                // Runs after the fields are refreshed, so the rotation field's enabled state
                // follows the LockRotation value just loaded.
                AdjustRotationSettingLock();
            }
		}

		#region Base Overrides

        /// <summary>
        /// Hooks size changes before reloading, so the fields follow window resizes while the menu
        /// is open; OnBackButtonClicked unhooks it.
        /// </summary>
        public override void Add()
        {		
            _Engine.AddDisplaySizeChangedHandler(DisplaySizeChanged);
            ReloadSystemConfigAndButtons();
            base.Add();
        }

        /// <summary>
        /// Each overload reloads, so showing the menu again starts from the stored configuration
        /// and drops edits that were never saved.
        /// </summary>
        public override bool AddComponent()
		{
			ReloadSystemConfigAndButtons();
			
			return base.AddComponent();
		}

		public override bool AddComponent(GameScreen parent)
		{
			ReloadSystemConfigAndButtons();

			return base.AddComponent(parent);
		}

        /// <summary>
        /// Calls Reset, takes a fresh working copy, refills the fields from it, and re-adds every
        /// field button as a component of the menu.
        /// </summary>
        private void ReloadSystemConfigAndButtons()
        {
			Reset();

			_SystemConfigCopy = SystemCfgHandler.GetNewWorkingCopy() as CommonShared.SystemConfig;
			PopulateButtonsAndData();

			foreach (var button in TextBoxButtons)
			{
				button.AddComponent();
			}
		}

		/// <summary>
		/// CheckForChange is given the hash of the working copy. On a change, the popup handles
		/// leaving through ExitCallback; otherwise the menu is removed at once. The size handler is
		/// removed in both branches.
		/// </summary>
		public override void OnBackButtonClicked()
        {
            if (SystemCfgHandler.CheckForChange(_SystemConfigCopy.GetSystemConfigHash()))
            {
                ShowExitWarning();
            }
            else
            {
                Exited = true;
                _SelectionMade = false;
                GameInterface.NavigationManager.RemoveMenu(this);
            }

            if (_Engine != null)
            {
                _Engine.RemoveDisplaySizeChangedHandler(DisplaySizeChanged);
            }
        }

        /// <summary>
        /// CanDeviceRotate is polled every frame, but UpdateRotateNotification only changes the
        /// text and field state when the value flips.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            UpdateRotateNotification();
            base.Update(gameTime);
        }

        #endregion

		#region Fields

		private void OnDisplayIndexClick(Microsoft.Xna.Framework.Input.Keys K)
        {
			if (TextBoxButtons[3].IsInputEnabled)
            {
                string LastInputted = "";


				LastInputted = TextBoxButtons[0].Text;
                LastPressedButton = TextButtons.DisplayIndex;
                // The keyboard opens with the field's current text. BlocksInput is set only if
                // ShowKeyBoard reports that the keyboard opened, and KeyBoardCallBack applies the
                // typed value.
                if (keyboard.ShowKeyBoard(new CallBack(KeyBoardCallBack), TextBoxButtons[0], TextBoxButtons[0], "Display Index", "Enter the monitor that you want the application to run on.", LastInputted, string.Empty, KeyboardTypes.Numerical, 0))
				{
					BlocksInput = true;
				}
            }
        }

		/// <summary>
		/// ToggleSelectedOption moves to another option, which is parsed straight into the
		/// display's Rotation. On a failed parse TryParse stores 0 and the engine is not called. On
		/// success the rotation goes to the engine, and the engine's state is then copied back,
		/// which re-points CurrentlyVisibleDisplay and refreshes every field.
		/// </summary>
		private void OnRotationClick(Microsoft.Xna.Framework.Input.Keys K)
        {
            LastPressedButton = TextButtons.Rotation;
			RENRORIX.ToggleOptionsFieldButton tb = TextBoxButtons[5] as RENRORIX.ToggleOptionsFieldButton;
			if (tb.IsInputEnabled)
			{
				tb.ToggleSelectedOption();
				if (ushort.TryParse(tb.GetSelectedOption(), out CurrentlyVisibleDisplay.Rotation))
				{
					_Engine.ApplyScreenRotation((RENRORIX.DisplayRotationAngles)CurrentlyVisibleDisplay.Rotation, CurrentlyVisibleDisplay.LockRotation);
					UpdateSystemConfigWithEngineChanges();
				}
			}
        }

		private void OnInputDisabledClick(Microsoft.Xna.Framework.Input.Keys K)
		{
			// If this is the only window making input, disallow turning this off until there is another window that accepts input
			if (_SystemConfigCopy != null && !CurrentlyVisibleDisplay.InputDisabled)
			 {
				// With one display or fewer the field is disabled, so input cannot be turned off
				// on the only display. Turning it back on from True is never blocked, because this
				// check runs only while InputDisabled is false.
				if (_SystemConfigCopy.Displays.Displays.Length <= 1)
				 {
					TextBoxButtons[6].SetInputEnabled((false));
				 }
				 else
				 {
					// Disabled first, then enabled again as soon as another display is found that
					// still accepts input. With three displays where the other two already have
					// input disabled, the field stays disabled.
					TextBoxButtons[6].SetInputEnabled((false));
					foreach (CommonShared.Display otherDisp in _SystemConfigCopy.Displays.Displays)
					 {
						 if (otherDisp != CurrentlyVisibleDisplay && !otherDisp.InputDisabled)
						 {
							TextBoxButtons[6].SetInputEnabled((true));
							break;
						 }
					 }
				 } 
			}

			LastPressedButton = TextButtons.InputDisabled;
			if (TextBoxButtons[6].IsInputEnabled)
			{
				RENRORIX.ToggleOptionsFieldButton fieldButton = (RENRORIX.ToggleOptionsFieldButton)(TextBoxButtons[6]);
				fieldButton.ToggleSelectedOption();
				// A failed parse stores false through the out argument, which leaves input enabled
				// on the display.
				bool.TryParse(fieldButton.GetSelectedOption(), out CurrentlyVisibleDisplay.InputDisabled);
			}
		}

		/// <summary>
		/// Toggles the lock, applies the current rotation with the new lock to the engine, and
		/// reads the engine's state back into the copy.
		/// </summary>
		private void OnLockRotationClick(Microsoft.Xna.Framework.Input.Keys K)
        {
            LastPressedButton = TextButtons.LockRotation;
			RENRORIX.ToggleOptionsFieldButton tb = TextBoxButtons[9] as RENRORIX.ToggleOptionsFieldButton;
			if (tb.IsInputEnabled)
			{
				tb.ToggleSelectedOption();
				bool.TryParse(tb.GetSelectedOption(), out CurrentlyVisibleDisplay.LockRotation);

				_Engine.ApplyScreenRotation((RENRORIX.DisplayRotationAngles)CurrentlyVisibleDisplay.Rotation, CurrentlyVisibleDisplay.LockRotation);
				UpdateSystemConfigWithEngineChanges();

				// Called again directly because UpdateSystemConfigWithEngineChanges only refreshes
				// the fields, which includes this rule, when the engine display and the config
				// displays exist.
				AdjustRotationSettingLock();
			}
        }

		/// <summary>
		/// Toggles full screen in the copy, swaps which pair of size fields is visible, and fires
		/// the full-screen event.
		/// </summary>
		private void OnFullScreenClick(Microsoft.Xna.Framework.Input.Keys K)
        {
			if (TextBoxButtons[7].IsInputEnabled)
            {
                LastPressedButton = TextButtons.FullScreen;
                RENRORIX.ToggleOptionsFieldButton fieldButton = (RENRORIX.ToggleOptionsFieldButton)TextBoxButtons[7];
                fieldButton.ToggleSelectedOption();
                bool.TryParse(fieldButton.GetSelectedOption(), out CurrentlyVisibleDisplay.FullScreen);

                // Keeps display 0 of the copy in step, since DisplaySizeChanged reads its
                // FullScreen flag to decide which fields a resize updates.
                _SystemConfigCopy.Displays.Displays[0].FullScreen = CurrentlyVisibleDisplay.FullScreen;

                SwitchWindowedWidthAndHeight(CurrentlyVisibleDisplay.FullScreen);

                _ToggleFullScreenEvent?.TriggerEvent();
            }
        }

        /// <summary>
        /// Changes only the working copy; the value is stored when Save copies ConstrainProportions
        /// across in TransferRelevantSystemConfigInfo.
        /// </summary>
        private void OnConstrainProportionsClick(Microsoft.Xna.Framework.Input.Keys K)
        {
            LastPressedButton = TextButtons.ToggleProportions;
            RENRORIX.ToggleOptionsFieldButton fieldButton = (RENRORIX.ToggleOptionsFieldButton)TextBoxButtons[8];
            fieldButton.ToggleSelectedOption();
            bool.TryParse(fieldButton.GetSelectedOption(), out CurrentlyVisibleDisplay.ConstrainProportions);

        }

        /// <summary>
        /// When the device cannot rotate, both rotation fields are disabled. Otherwise Rotation is
        /// editable only while LockRotation is true and the lock field is left as it is; with
        /// LockRotation false the Rotation toggle does nothing.
        /// </summary>
        private void AdjustRotationSettingLock()
        {
            if (!_DeviceAllowsRotation)
            {
                TextBoxButtons[9].SetInputEnabled(false);
                TextBoxButtons[5].SetInputEnabled(false);
                return;
            }

            TextBoxButtons[5].SetInputEnabled(CurrentlyVisibleDisplay.LockRotation);
        }
		private void OnWidthClick(Microsoft.Xna.Framework.Input.Keys K)
        {
			// This shouldn't ever get called because the input was disabled
            if (TextBoxButtons[1].IsInputEnabled)
            {
                string LastInputted = "";
                LastInputted = TextBoxButtons[1].Text;
                LastPressedButton = TextButtons.Width;
                if (keyboard.ShowKeyBoard(new CallBack(KeyBoardCallBack), TextBoxButtons[1], TextBoxButtons[1], "Display Width", "Enter the new width (whole number)", LastInputted, string.Empty, KeyboardTypes.Numerical, 0))
				{
					BlocksInput = true;
				}
            }
        }

		private void OnHeightClick(Microsoft.Xna.Framework.Input.Keys K)
        {
			// This shouldn't ever get called because the input was disabled
			if (TextBoxButtons[2].IsInputEnabled)
            {
                string LastInputted = "";
                LastInputted = TextBoxButtons[2].Text;
                LastPressedButton = TextButtons.Height;
                if (keyboard.ShowKeyBoard(new CallBack(KeyBoardCallBack), TextBoxButtons[2], TextBoxButtons[2], "Display Height", "Enter the new height (whole number)", LastInputted, string.Empty, KeyboardTypes.Numerical, 0))
				{
					BlocksInput = true;
				}
            } 
        }

		private void OnHorizontalClick(Microsoft.Xna.Framework.Input.Keys K)
        {
			if (TextBoxButtons[3].IsInputEnabled)
            {
                string LastInputted = "";
                LastInputted = TextBoxButtons[3].Text;
                LastPressedButton = TextButtons.HorizontalAspectRatio;
                if (keyboard.ShowKeyBoard(new CallBack(KeyBoardCallBack), TextBoxButtons[3], TextBoxButtons[3], "Display Horizontal Aspect Ratio", "Enter the new Horizontal Aspect Ratio (whole number)", LastInputted, string.Empty, KeyboardTypes.Numerical, 0))
				{
					BlocksInput = true;
				}
            }
        }

		private void OnVerticalClick(Microsoft.Xna.Framework.Input.Keys K)
        {
			if (TextBoxButtons[4].IsInputEnabled)
            {
                String LastInputted = "";
                LastInputted = TextBoxButtons[4].Text;
                LastPressedButton = TextButtons.VerticalAspectRatio;
                if (keyboard.ShowKeyBoard(new CallBack(KeyBoardCallBack), TextBoxButtons[4], TextBoxButtons[4], "Display Vertical Aspect Ratio", "Enter the new vertical aspect ratio (whole number)", LastInputted, string.Empty, KeyboardTypes.Numerical, 0))
				{
					BlocksInput = true;
				}
            }
        }

		/// <summary>
		/// Looks the field up by ButtonID. A successful parse is applied at once to the BasicCursor
		/// service, so the cursor changes before any save.
		/// </summary>
		private void OnCursorEnabledPressed(Microsoft.Xna.Framework.Input.Keys C)
		{
			var tb = TextBoxButtons.FirstOrDefault(a => a.ButtonID == TextButtons.CursorEnabled.ToString());
			if (tb != null)
			{
				LastPressedButton = TextButtons.CursorEnabled;
				var toggleButtons = tb as RENRORIX.ToggleOptionsFieldButton;
				toggleButtons.ToggleSelectedOption();
				if (bool.TryParse(toggleButtons.GetSelectedOption(), out _SystemConfigCopy.MouseCursorEnabled))
				{
					((BasicCursor)_PluginServices.GlobalServiceContainer.GetService(typeof(BasicCursor))).Enabled = _SystemConfigCopy.MouseCursorEnabled;
				}
			}
		}

        /// <summary>
        /// Copies the working copy into the main configuration, saves it, then takes a new copy.
        /// After this, the hash check in OnBackButtonClicked finds no change until more edits are
        /// made.
        /// </summary>
        private void OnSavePressed(Keys X)
        {
			TransferRelevantSystemConfigInfo(_SystemConfigCopy, SystemCfgHandler.SystemConfigMain);
            SystemCfgHandler.SaveAndNotifyChanges();
			_SystemConfigCopy = SystemCfgHandler.GetNewWorkingCopy() as CommonShared.SystemConfig;
			PopulateButtonsAndData();

			// Confirms the save to the user after the fields have been refilled from the new copy.
			GameInterface.MyInterface.ShowDataSavedToast();
        }

		/// <summary>
		/// Hides the keyboard and ignores an empty entry, then uses LastPressedButton to pick the
		/// property to update. Numeric cases parse into a ushort. Text that fails to parse,
		/// including values over 65535, yields 0 and fails the size checks, so the field and the
		/// display keep their old value. LastPressedButton is cleared on every path.
		/// </summary>
		private void KeyBoardCallBack()
        {
			keyboard.HideKeyBoard();
            bool inputClear = false;
            if (string.IsNullOrEmpty(keyboard.InputString))
            {
                inputClear = true;
            }
            if (!inputClear)
            {
                switch(LastPressedButton)
                {
                    case TextButtons.DisplayIndex:
                        ushort temp = 0;
                        ushort.TryParse(keyboard.InputString, out temp);
                        // The value must lie from 1 to DisplayCount minus one and must not already
                        // be used by any display. With 3 displays only 1 or 2 can pass, and only
                        // if no display already has that index.
                        if (temp>0 && temp < _SystemConfigCopy.Displays.DisplayCount)
                        {
							bool dispIndexExists = false;
							// Make sure this display doesn't already exist
							foreach (var disp in _SystemConfigCopy.Displays.Displays)
							{
								if (disp.DisplayIndex == temp)
								{
									dispIndexExists = true;
									break;
								}
							}
							
							if (!dispIndexExists)
							{
								TextBoxButtons[0].Text = keyboard.InputString;
								CurrentlyVisibleDisplay.DisplayIndex = temp;
							}
                        }
                        break;
                    case TextButtons.Width:
                        ushort w = 0;
                        ushort.TryParse(keyboard.InputString, out w);
                        // Width must be at least 2: "1" or "0" is ignored and "2" is accepted. The
                        // field keeps the typed string, not the parsed number.
                        if (w > 1)
                        {
                            TextBoxButtons[1].Text = keyboard.InputString;
                            CurrentlyVisibleDisplay.Width = w;
                        }
                        break;
                    case TextButtons.Height:
                        ushort h = 0;
                        ushort.TryParse(keyboard.InputString, out h);
                        // The same rule as width: heights below 2 are ignored.
                        if (h > 1)
                        {
                            TextBoxButtons[2].Text = keyboard.InputString;
                            CurrentlyVisibleDisplay.Height = h;
                        }
                        break;
                    case TextButtons.HorizontalAspectRatio:
                        ushort ar = 0;
                        ushort.TryParse(keyboard.InputString, out ar);
                        // Horizontal aspect values below 2 are ignored, so a ratio part of 1
                        // cannot be entered here.
                        if (ar > 1)
                        {
                            TextBoxButtons[3].Text = keyboard.InputString;
                            CurrentlyVisibleDisplay.HorizontalAspect = ar;
                        }
                        break;
                    case TextButtons.VerticalAspectRatio:
                        ushort ar1 = 0;
                        ushort.TryParse(keyboard.InputString, out ar1);
                        // Vertical aspect follows the same rule, with values below 2 ignored.
                        if (ar1 > 1)
                        {
                            TextBoxButtons[4].Text = keyboard.InputString;
                            CurrentlyVisibleDisplay.VerticalAspect = ar1;
                        }
                        break;
                    case TextButtons.Rotation:
                        ushort r = 0;
                        ushort.TryParse(keyboard.InputString, out r);
                        if (r > 1)
                        {
                            TextBoxButtons[5].Text = keyboard.InputString;
                            CurrentlyVisibleDisplay.Rotation = r;
                        }
                        break;
                    case TextButtons.LockRotation:
						// A failed parse stores false, and the field is rewritten from the parsed
						// value, so any text that is not "true" in some letter case shows as
						// False.
						bool.TryParse(keyboard.InputString, out CurrentlyVisibleDisplay.LockRotation);
						TextBoxButtons[9].Text = CurrentlyVisibleDisplay.LockRotation.ToString();
                        break;
                    case TextButtons.FullScreen:
                        bool.TryParse(keyboard.InputString, out CurrentlyVisibleDisplay.FullScreen);
                        TextBoxButtons[7].Text = CurrentlyVisibleDisplay.FullScreen.ToString();
                        break;
                    case TextButtons.InputDisabled:
                        // Parsed into a local first, so a failed parse sets InputDisabled to
                        // false.
                        bool b = false;
                        bool.TryParse(keyboard.InputString, out b);
                        CurrentlyVisibleDisplay.InputDisabled = b;
						TextBoxButtons[6].Text = CurrentlyVisibleDisplay.InputDisabled.ToString();
                        break;
                }
            }
            LastPressedButton = TextButtons.NULL;
        }

		/// <summary>
		/// Copies nine display properties from the engine into display 0 of the copy, excluding
		/// DisplayIndex, then re-points CurrentlyVisibleDisplay and refreshes every field. It does
		/// nothing unless both the config displays and the engine display exist.
		/// </summary>
		private void UpdateSystemConfigWithEngineChanges()
        {
			if (_SystemConfigCopy.Displays != null && _SystemConfigCopy.Displays.Displays != null && _SystemConfigCopy.Displays.Displays.Length > 0 &&
				_Engine != null && _Engine.Display != null)
			{
				_SystemConfigCopy.Displays.Displays[0].Height = _Engine.Display.Height;
				_SystemConfigCopy.Displays.Displays[0].Width = _Engine.Display.Width;
				_SystemConfigCopy.Displays.Displays[0].ConstrainProportions = _Engine.Display.ConstrainProportions;
				_SystemConfigCopy.Displays.Displays[0].FullScreen = _Engine.Display.FullScreen;
				_SystemConfigCopy.Displays.Displays[0].HorizontalAspect = _Engine.Display.HorizontalAspect;
				_SystemConfigCopy.Displays.Displays[0].VerticalAspect = _Engine.Display.VerticalAspect;
				_SystemConfigCopy.Displays.Displays[0].InputDisabled = _Engine.Display.InputDisabled;
				_SystemConfigCopy.Displays.Displays[0].LockRotation = _Engine.Display.LockRotation;
				_SystemConfigCopy.Displays.Displays[0].Rotation = _Engine.Display.Rotation;

				CurrentlyVisibleDisplay = _SystemConfigCopy.Displays.Displays[0];
				SetVisibleData();
			}
        }
                
        /// <summary>
        /// Compares the popup's button text with no regard to letter case. Save stores and closes.
        /// Discard reloads the stored settings, puts the engine's rotation back to the stored
        /// values and closes. Any other text only logs, and the menu stays open; returnCode is used
        /// only for logging.
        /// </summary>
        void ExitCallback(string btnText, int returnCode)
        {
            _Log.DebugFormat("ExitCallback, Return Code: {0}, button Text {1}", returnCode, btnText);
            if (string.Compare(btnText, "Save", true) == 0)
            {
                _Log.Debug("Save Deployment Changes");
                // The key argument is not read by OnSavePressed, so Keys.Enter only fills the
                // signature.
                OnSavePressed(Keys.Enter);
                Exited = true;
                _SelectionMade = false;
                GameInterface.NavigationManager.RemoveMenu(this);
            }
            else if (string.Compare(btnText, "Discard", true) == 0)
            {
                _Log.Debug("Discard selected");
                Exited = true;
                _SelectionMade = false;

                // A fresh copy drops the edits. The rotation applied just after it undoes any
                // rotation the toggles already sent to the engine while the menu was open.
                _SystemConfigCopy = SystemCfgHandler.GetNewWorkingCopy() as CommonShared.SystemConfig;

				if (_SystemConfigCopy != null && _SystemConfigCopy.Displays != null && _SystemConfigCopy.Displays.Displays != null && _SystemConfigCopy.Displays.Displays.Length > 0)
				{
					_Engine.ApplyScreenRotation((RENRORIX.DisplayRotationAngles)_SystemConfigCopy.Displays.Displays[0].Rotation, _SystemConfigCopy.Displays.Displays[0].LockRotation);
					UpdateSystemConfigWithEngineChanges();
				}

                GameInterface.NavigationManager.RemoveMenu(this);
            }
            else
            {
                _Log.DebugFormat("Unknown return code: {0}", returnCode);
            }
        }

        /// <summary>
        /// The earlier dialog is hidden and disposed before a new one is made. ExitCallback is
        /// attached before LoadContent and Show, so no choice can arrive before it is handled.
        /// </summary>
        private void ShowExitWarning()
        {
            if (_WarningDialog != null)
            {
                _WarningDialog.Visible = false;
                _WarningDialog.Dispose();
                _WarningDialog = null;
            }
            _WarningDialog = PopupWindowHelper.CreateSaveDiscardWindow(this);
            _WarningDialog.Callback += new PopupWindow.CallbackEventHandler(ExitCallback);
            _WarningDialog.LoadContent();
            _WarningDialog.Show();
        }

		/// <summary>
		/// Copies every display by position, then the cursor flag, and returns without copying
		/// anything if either configuration is null. toSys must hold at least as many displays as
		/// fromSys, because it is indexed by the same counter.
		/// </summary>
		void TransferRelevantSystemConfigInfo(CommonShared.SystemConfig fromSys, CommonShared.SystemConfig toSys)
		{
			if (fromSys == null || toSys == null)
			{
				return;
			}

			// Walks in step with the foreach, so fromSys and toSys elements are paired by
			// position.
			int disp = 0;
			foreach (Display localDisp in fromSys.Displays.Displays)
			{
				// SetDisplay takes index, size, aspect, rotation and full screen, while the three
				// flags it does not take are copied one by one below.
				toSys.Displays.Displays[disp].SetDisplay(
					fromSys.Displays.Displays[disp].DisplayIndex,
					fromSys.Displays.Displays[disp].Width,
					fromSys.Displays.Displays[disp].Height,
					fromSys.Displays.Displays[disp].HorizontalAspect,
					fromSys.Displays.Displays[disp].VerticalAspect,
					fromSys.Displays.Displays[disp].Rotation,
					fromSys.Displays.Displays[disp].FullScreen
				);
				toSys.Displays.Displays[disp].LockRotation = fromSys.Displays.Displays[disp].LockRotation;
				toSys.Displays.Displays[disp].ConstrainProportions = fromSys.Displays.Displays[disp].ConstrainProportions;
				toSys.Displays.Displays[disp].InputDisabled = fromSys.Displays.Displays[disp].InputDisabled;

				disp++;
			}
			// Copied after the displays so that Save also stores the cursor setting that
			// OnCursorEnabledPressed already applied live.
			toSys.MouseCursorEnabled = fromSys.MouseCursorEnabled;
		}

        /// <summary>
        /// Acts only when CanDeviceRotate differs from the cached value or force is set. It then
        /// caches the new value, sets or clears the error text, and enables or disables both
        /// rotation fields. When rotation becomes allowed it enables Rotation regardless of
        /// LockRotation; AdjustRotationSettingLock, run from SetVisibleData, is what ties Rotation
        /// to the lock.
        /// </summary>
        private void UpdateRotateNotification(bool force = false)
        {
            if (_DeviceAllowsRotation != _Engine.CanDeviceRotate || force)
            {
                _DeviceAllowsRotation = _Engine.CanDeviceRotate;
                if (_DeviceAllowsRotation)
                {
                    if (_RotateError != null)
                    {
                        _RotateError.Text = string.Empty;
                    }

                    if (TextBoxButtons != null)
                    {
                        // Index checks against Count keep this safe when it runs before every slot
                        // exists; after the constructor all 13 slots are present.
                        if ((int)TextButtons.LockRotation < TextBoxButtons.Count)
                        {
                            TextBoxButtons[(int)TextButtons.LockRotation].SetInputEnabled(true);
                        }

                        if ((int)TextButtons.Rotation < TextBoxButtons.Count)
                        {
                            TextBoxButtons[(int)TextButtons.Rotation].SetInputEnabled(true);
                        }
                    }
                }
                else
                {
                    if (_RotateError != null)
                    {
                        // Shown in the bottom error label, which CalculateRotatedPositions centres
                        // 5 pixels above the bottom edge.
                        _RotateError.Text = "This device does not allow screen orientation settings to be modified from an application. Please go to Android settings to set rotation.";
                    }

                    if (TextBoxButtons != null)
                    {
                        if ((int)TextButtons.LockRotation < TextBoxButtons.Count)
                        {
                            TextBoxButtons[(int)TextButtons.LockRotation].SetInputEnabled(false);
                        }

                        if ((int)TextButtons.Rotation < TextBoxButtons.Count)
                        {
                            TextBoxButtons[(int)TextButtons.Rotation].SetInputEnabled(false);
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Applies the same visibility rule as SetVisibleData, driven by the argument instead of
		/// the display: the windowed size fields show only when fullScreen is false and the
		/// full-screen pair only when it is true. Each label, found by exact text, copies the
		/// visibility of its own field.
		/// </summary>
		private void SwitchWindowedWidthAndHeight(bool fullScreen)
		{
			if (fullScreen)
			{
				TextBoxButtons[1].Visible = false;
				TextBoxButtons[2].Visible = false;
				TextBoxButtons[11].Visible = true;
				TextBoxButtons[12].Visible = true;
			}
			else
			{
				TextBoxButtons[1].Visible = true;
				TextBoxButtons[2].Visible = true;
				TextBoxButtons[11].Visible = false;
				TextBoxButtons[12].Visible = false;
			}

			TextComponent heightLbl = Lbls.Find(a => a.Text == "Height");
			if (heightLbl != null)
			{
				heightLbl.Visible = TextBoxButtons[2].Visible;
			}

			TextComponent heightFSLbl = Lbls.Find(a => a.Text == "Height Full Screen");
			if (heightFSLbl != null)
			{
				heightFSLbl.Visible = TextBoxButtons[12].Visible;
			}

			TextComponent widthLbl = Lbls.Find(a => a.Text == "Width");
			if (widthLbl != null)
			{
				widthLbl.Visible = TextBoxButtons[1].Visible;
			}

			TextComponent widthFSLbl = Lbls.Find(a => a.Text == "Width Full Screen");
			if (widthFSLbl != null)
			{
				widthFSLbl.Visible = TextBoxButtons[11].Visible;
			}
		}
		#endregion
	}
}
