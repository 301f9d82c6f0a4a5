/*
 * Runs a full-screen menu for editing the deployment entries of the system configuration. It
 * covers the deployment list, the URL fields of the selected deployment, its additional key/value
 * parameters, basic-authentication credentials, the retrieval method and the deployment status
 * symbol toggle. Every edit goes into _SystemConfigCopy, the working copy from SystemCfgHandler,
 * and is handed back through UpdateDeploymentData and SaveAndNotifyChanges when OnSavePressed
 * runs. Text fields open one shared VirtualKeyboard: LastPressedButton records which field opened
 * it, and KeyBoardCallBack uses that value to route the typed string into the copy. List buttons
 * carry their list index as ButtonID, and the click handlers parse it back into positions in
 * CachedDeploymentData or AdditionalParameters. SetVisibleView swaps the DefaultView and
 * DetailParameterView component sets, and Update reloads everything when SystemConfigUpdateEvent
 * is signalled.
 */
using System;
using System.Collections.Generic;
using CommonAndroid;
using CommonShared;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using RENRORIX;
using RENRORIX.Component;
using RENRORIX.ContentItem;
using Common.MenuCreation;
using RENRORIX.Contracts;
using System.Linq;
using System.Text;
using Common.Engine;

namespace SystemConfig {
	/// <summary>
	/// class DeploymentDataMenu.
	/// </summary>
	public class DeploymentDataMenu : MenuBase {

		#region Class Variables
		/// <summary>
		/// Scratch pair edited in the parameter detail view. Keyboard input for key and value lands
		/// here, and OnEditDonePressed copies it into the visible deployment's
		/// AdditionalParameters. It is set to null after Done or Cancel.
		/// </summary>
		private ParameterPair _PairToEdit;
		/// <summary>
		/// The entry taken out of AdditionalParameters when an existing pair is opened for editing.
		/// OnEditCancelPressed re-adds it if it is not already in the list. It is null for a brand
		/// new pair, so cancelling a new pair adds nothing back.
		/// </summary>
		private ParameterPair _OriginalPair;

		/// <summary>
		/// Everything shown in the default view: header buttons, deployment list, URL fields and
		/// labels. SetVisibleView flips the Visible flag of every member in one pass, so a
		/// component missing from this list keeps whatever visibility it had.
		/// </summary>
		private List<ScreenComponent> DefaultView = new List<ScreenComponent>();
		/// <summary>
		/// Components of the parameter detail view (key, value, encrypt toggle, Done and Cancel).
		/// They are hidden whenever the default view is shown.
		/// </summary>
		private List<ScreenComponent> DetailParameterView = new List<ScreenComponent>();

		/// <summary>
		/// Selects which of the two component lists is on screen. OnBackButtonClicked reads the
		/// current value to discard a parameter edit before leaving.
		/// </summary>
		enum ActiveView {
			DEFAULT,
			PARAMETER_DETAILS,
		}

		/// <summary>
		/// Written only by SetVisibleView.
		/// </summary>
		private ActiveView _ActiveView;

		/// <summary>
		/// Update intervals are stored in milliseconds but shown and typed in minutes. For example,
		/// a stored "300000" displays as 5, and typing 5 stores "300000".
		/// </summary>
		private const int MilliSecondsPerMinute = 60 * 1000; // One minute

		/// <summary>
		/// Working copy that every edit in this menu changes. It is replaced in
		/// ReloadSystemConfigAndButtons and again after a save. The result of GetNewWorkingCopy is
		/// cast with "as", so this field is null if that object is not a CommonShared.SystemConfig.
		/// </summary>
		private CommonShared.SystemConfig _SystemConfigCopy;

		/// <summary>
		/// Save/discard popup shown on back when the copy no longer matches the stored
		/// configuration. ShowExitWarning disposes any earlier instance before building a new one.
		/// </summary>
		private PopupWindow _WarningDialog;


		/// <summary>
		/// Text Buttons.
		/// 
		/// Increment as we add button
		/// </summary>
		private List<InputFieldButton> TextBoxButtons = new List<InputFieldButton>();

		/// <summary>
		/// All labels in creation order. The stored label indices (_DirectoryNdx, _DatabaseNdx and
		/// the basic-auth ones) are positions in this list, so labels must only ever be appended.
		/// </summary>
		private List<TextComponent> Lbls = new List<TextComponent>();

		/// <summary>
		/// Positions in Lbls of the two basic-authentication headers. SetVisibleData shows or hides
		/// each of them together with its input field.
		/// </summary>
		private int _BasicAuthLabelUsernameNdx;
		private int _BasicAuthLabelPasswordNdx;

		/// <summary>
		/// Positions in Lbls of the Directory and Database labels. SetVisibleData hides them with
		/// their fields when the deployment retrieves through ZalvatroServices.
		/// </summary>
		private int _DirectoryNdx;
		private int _DatabaseNdx;

		// Enumeration for the text buttons.
		enum TextButtons {
			NULL = -1,              // Enum value for not pressed
			/// <summary>
			/// Each value is also the index of its field in TextBoxButtons, so the order here fixes
			/// every slot. Inserting a member shifts all later slots.
			/// </summary>
			Deployment_Name = 0,
			Deployment_Address,
			Deployment_Database,
			Deployment_Directory,
			Deployment_UriScheme,
			Deployment_Update_Interval,
			Deployment_BasicAuthentication_Username,
			Deployment_BasicAuthentication_Password,
			Parameter_Key,
			Parameter_Value,
			Parameter_Encrypted,
			Deploy_ZalvatroServices,

			/// <summary>
			/// Number of slots. The constructor pre-fills TextBoxButtons with this many entries,
			/// and SetVisibleData only runs when the list has exactly this length.
			/// </summary>
			TOTALTEXTBUTTONS
		}

		/// <summary>
		/// Single message line near the bottom of the screen. Most handlers clear it before acting
		/// and set it when input is rejected.
		/// </summary>
		private TextComponent _ErrorMessage;

		/// <summary>
		/// One keyboard serves every text field. Which field it is editing is known only through
		/// LastPressedButton.
		/// </summary>
		private VirtualKeyboard keyboard;


		/// <summary>
		/// Left panel, 800 by 750: URL fields, status symbol toggle, additional-parameter list,
		/// auth fields and retrieval method.
		/// </summary>
		private PanelScaler _URLPanel;
		/// <summary>
		/// Right panel, 800 by 680, holding the deployment list and its NEW button.
		/// </summary>
		private PanelScaler _DeploymentPanel;

		/// <summary>
		/// Center panel holding the parameter detail view. Its fields sit at x = 200 with width
		/// 400, so they span 200 to 600 of its 800 width.
		/// </summary>
		private PanelScaler _MainPanel;

		// Save last key pressed
		private TextButtons LastPressedButton = TextButtons.NULL;

		// Deployment info panel variables
		private IconButton _ToggleDeploymentButton;
		/// <summary>
		/// DeploymentStatusIconEnabled as it was when the copy was last loaded or saved.
		/// CheckDeploymentStatusSymbolChanged compares against it to decide whether to raise
		/// DeploymentStatusSymbolChange.
		/// </summary>
		private bool _InitialDeploymentIconStatus;

		/// <summary>
		/// Entry of _SystemConfigCopy.CachedDeploymentData whose values fill the URL fields.
		/// Keyboard input and toggles write straight into it. It can be null before any deployment
		/// is found.
		/// </summary>
		private DeploymentDataConfig _CurrentlyVisibleDeployment;
		/// <summary>
		/// Each button in this list has its index in CachedDeploymentData as ButtonID. The list is
		/// rebuilt whenever entries are added or removed so that the indices stay correct.
		/// </summary>
		private ScrollingDropDown _DeploymentList = null;
		/// <summary>
		/// Size of one deployment row, read from the list after setup so new buttons match it.
		/// </summary>
		private Vector2 _DeploymentSize = Vector2.Zero;

		// Parameter List
		private ScrollingDropDown _ParametersList = null;
		/// <summary>
		/// Size of one parameter row, used for every button PopulateParameterList creates.
		/// </summary>
		private Vector2 _ParametersListSize = Vector2.Zero;

		// Prepare variable for the save button
		private IconButton _SaveButton = null;

		/// <summary>
		/// Redeploy button. It only acts when the copy equals the saved configuration.
		/// </summary>
		private IconButton _RedployButton = null;

		/// <summary>
		/// Looked up through the engine's global service provider. Every use goes through ?.
		/// because the lookup may yield null.
		/// </summary>
		private IFWIToastService _ToastService;

		#endregion


		#region Events
		/// <summary>
		/// Assigned through the SystemConfigUpdateEvent subscription in the constructor. Update
		/// polls its wait handle each frame.
		/// </summary>
		protected IMCPSystemEvent _SystemConfigUpdateEvent;

		/// <summary>
		/// Constructor for DeploymentDataMenu
		/// </summary>
		/// <param name="serviceContainer"></param>
		/// <param name="parentScreen"></param>
		/// <param name="contentManager"></param>
		/// <param name="panel"></param>
		public DeploymentDataMenu(IPluginServices serviceContainer, IGameScreen parentScreen,
			IMCPContentMgr contentManager, PanelScaler panel)
			: base(serviceContainer, parentScreen, contentManager, panel, "Deployment Menu", 1920, 1080, true) {

			// Handled by engine below us. Cleaner.
			var sysEvent = serviceContainer.GlobalServiceContainer.GetService<IMCPSystemEventNotify>();
			// The subscription is skipped when no IMCPSystemEventNotify service is registered.
			if(sysEvent != null) {
				sysEvent.Subscribe("SystemConfigUpdateEvent", out _SystemConfigUpdateEvent);
			}

			// Makes a local copy of the system config for editing.
			_SystemConfigCopy = SystemCfgHandler.GetNewWorkingCopy() as CommonShared.SystemConfig;

			MenuBackgroundColor = CustomColors.Background_Light;

			// Set together with OnBackButtonClicked, which decides whether to prompt before
			// removing the menu.
			_CustomExitLogic = true;

			// Replaces the panel passed to the constructor with a 1920 by 1080 child of the base
			// scaler. All sub-panels below are children of it.
			_Panel = new PanelScaler(this, _ContentManager, (PanelScaler)base.Scaler, "Deployment Data", 1920, 1080);

			// The keyboard's parent is the main app screen rather than this menu.
			keyboard = new VirtualKeyboard(_Engine.MainAppScreen, _ContentManager, _Engine.MainAppScreen);

			// Fills one null per TextButtons slot so the indexed assignments below can use enum
			// values as positions. Indexing past the end of a List would throw.
			for(var i = 0; i < (int)TextButtons.TOTALTEXTBUTTONS; i++) {
				TextBoxButtons.Add(null);
			}

			// Save is placed at the header's right edge below it: x = header width − margin −
			// button width, y = header height + margin.
			var headerSize = GameInterface.MainMenuHeader.GetHeaderSize(_InPortraitMode);
			_SaveButton = new IconButton("SAVE", this, _ContentManager, Panel, new Vector2(
				headerSize.X - StyleSettings.UtilityButton_Margin - StyleSettings.UtilityButton_Size.X, headerSize.Y +
				StyleSettings.UtilityButton_Margin), StyleSettings.UtilityButton_Size.X, StyleSettings.UtilityButton_Size.Y,
				ButtonBase.OSButtonState.RoundedCorners, ButtonBase.ButtonType.Basic, GameInterface.UtilityButton_Texture,
				GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture);
			_SaveButton.SetUpButton("icon-save.xnb", "SAVE", StyleSettings.UtilityButton_ContentColor,
				StyleSettings.UtilityButton_ContentColor, StyleSettings.UtilityButton_TextHeightScale,
				StyleSettings.UtilityButton_IconGap, StyleSettings.UtilityButton_Padding,
				IconButton.ContentAlignment.CenterLeft, Microsoft.Xna.Framework.Color.White,
				StyleSettings.UtilityButton_DownColor, true, true);
			// Save writes the copy back, saves, refreshes the copy and redeploys. See
			// OnSavePressed.
			_SaveButton.OnButtonReleased = OnSavePressed;
			DefaultView.Add(_SaveButton);

			// Redeploy sits one button width plus one margin to the left of Save, on the same row.
			_RedployButton = new IconButton("REDEPLOY", this, _ContentManager, Panel,
				new Vector2(_SaveButton.Position.X - StyleSettings.UtilityButton_Margin - StyleSettings.UtilityButton_Size.X,
				headerSize.Y + StyleSettings.UtilityButton_Margin), StyleSettings.UtilityButton_Size.X, StyleSettings.UtilityButton_Size.Y,
				ButtonBase.OSButtonState.RoundedCorners, ButtonBase.ButtonType.Basic, GameInterface.UtilityButton_Texture,
				GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture);
			_RedployButton.SetUpButton("icon-rocket.xnb", "REDEPLOY", StyleSettings.UtilityButton_ContentColor,
				StyleSettings.UtilityButton_ContentColor, StyleSettings.UtilityButton_TextHeightScale,
				StyleSettings.UtilityButton_IconGap, StyleSettings.UtilityButton_Padding,
				IconButton.ContentAlignment.CenterLeft, Microsoft.Xna.Framework.Color.White,
				StyleSettings.UtilityButton_DownColor, true, true);
			_RedployButton.OnButtonReleased = OnRedeployPressed;
			DefaultView.Add(_RedployButton);

			// All three sub-panels use depth 0. CalculateRotatedPositions places them for
			// landscape or portrait.
			_URLPanel = new PanelScaler(this, _ContentManager, Panel, "Deployment Menu - Left Panel", 800, 750);
			_URLPanel.Depth = 0f;
			_DeploymentPanel = new PanelScaler(this, _ContentManager, Panel, "Deployment Menu - Right Panel", 800, 680);
			_DeploymentPanel.Depth = 0f;
			_MainPanel = new PanelScaler(this, _ContentManager, Panel, "Deployment Menu - Center Panel", 800, 680);
			_MainPanel.Depth = 0f;

			// Placed at y = 94 so it starts below the two header labels; its height is 574.
			_DeploymentList = new ScrollingDropDown(this, contentManager, _DeploymentPanel, new Vector2(0, 94),
				800, 550 + 24, "Deployment List Drop Down", Depth);

			_DeploymentList.SetUpScrollingList(50, CustomColors.Background_Light_Accent, CustomColors.Background_Light_Accent,
				CustomColors.DarkenColor(CustomColors.Background_Light_Accent, 1f), 2, 2, true, false, false, true);
			_DeploymentList.SetUpGroupHeaderInformation(true, true, true, Color.Black, CustomColors.LightColor(
				CustomColors.Background_Light_Accent, 1f));
			// Read after SetUpScrollingList, which sets the row size that ItemSize reports.
			_DeploymentSize = new Vector2(_DeploymentList.ItemSize.X, _DeploymentList.ItemSize.Y);
			DefaultView.Add(_DeploymentList);


			// URL PANEL SETUP
			Lbls.Add(CreateNewLabel(_DeploymentPanel, Vector2.Zero, 700, StyleSettings.Font_HeaderSize,
				"Deployments in system config file", CenterMode.CenterLeft, CustomColors.Header_Color, true, false, true));
			// Subheader placed one header-font height below the header.
			Lbls.Add(CreateNewLabel(_DeploymentPanel, new Vector2(0, StyleSettings.Font_HeaderSize), 700, StyleSettings.Font_SubHeaderSize,
				"Select a deployment to make it active", CenterMode.CenterLeft, CustomColors.Sub_Header_Color, true, false, false));

			// Count − 1 is the subheader just added and Count − 2 is the header before it, so both
			// labels join DefaultView.
			DefaultView.Add(Lbls[Lbls.Count - 1]);
			DefaultView.Add(Lbls[Lbls.Count - 2]); 


			// One 110 by 46 bordered texture is reused for all four states of both NEW buttons.
			var backDropTexture = RoundedRectangle.CreateBorderedRectangle(_Engine.GraphicsDevice, 110, 46, 2, 1,
				CustomColors.DarkenColor(CustomColors.Info, 1f), CustomColors.Info);
			// At x = 690 with width 110, the button ends at 800, the right edge of the deployment
			// panel.
			var plusIcon = new IconButton("New Deployment", this, _ContentManager, _DeploymentPanel, new Vector2(690, 0), 110, 46,
				ButtonBase.OSButtonState.RoundedCorners, ButtonBase.ButtonType.Basic, backDropTexture, backDropTexture, backDropTexture,
				backDropTexture);
			plusIcon.SetUpButton("icon-plus.xnb", "NEW", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White, 0.5f, 10,
				new Vector4(10), IconButton.ContentAlignment.CenterLeft, Microsoft.Xna.Framework.Color.White,
				CustomColors.DarkenColor(Microsoft.Xna.Framework.Color.White, 1f), true, true);
			// Creates a blank deployment; see CreateNewDeployment.
			plusIcon.OnButtonReleased = OnCreateNewClicked;
			plusIcon.AddComponent(this);
			DefaultView.Add(plusIcon);


			// Layout cursor for the left column. Each label goes at loc, its field one sub-header
			// font height plus gap lower, and loc then moves to the field's bottom plus gap.
			var gap = StyleSettings.Label_InputGap;
			var loc = new Vector2(32, 0);
			Lbls.Add(CreateNewLabel(_URLPanel, new Vector2(loc.X, 0), 352,
				StyleSettings.Font_HeaderSize, "Deployment URL Items", CenterMode.CenterMiddle,
				CustomColors.Header_Color, true, false, true));
			DefaultView.Add(Lbls[Lbls.Count - 1]);
			// Moves the cursor below the section header before the first field.
			loc.Y += Lbls[Lbls.Count - 1].Height + gap;

			Lbls.Add(CreateNewLabel(_URLPanel, loc, 352,
				StyleSettings.Font_SubHeaderSize, "Name", CenterMode.CenterMiddle,
				CustomColors.Label_Color, true, false, true));
			// The ButtonID of each field is its enum name. OnToggleRetrievalClicked relies on this
			// to find the retrieval toggle.
			TextBoxButtons[(int)TextButtons.Deployment_Name] = new InputFieldButton(this, _ContentManager, _URLPanel,
				TextButtons.Deployment_Name.ToString(), new Vector2(loc.X, loc.Y + StyleSettings.Font_SubHeaderSize + gap),
				352, StyleSettings.InputField_Height, _FontName, String.Empty, 1,
				StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background,
				CustomColors.InputField_Font, CenterMode.CenterMiddle);
			TextBoxButtons[(int)TextButtons.Deployment_Name].FontSize = StyleSettings.Font_SubHeaderSize;
			TextBoxButtons[(int)TextButtons.Deployment_Name].OnButtonReleased = DeploymentNameClicked;
			// The next label starts one gap below the bottom edge of this field.
			loc = new Vector2(loc.X, TextBoxButtons[(int)TextButtons.Deployment_Name].Position.Y +
				TextBoxButtons[(int)TextButtons.Deployment_Name].Height + gap);
			DefaultView.Add(Lbls[Lbls.Count - 1]);
			DefaultView.Add(TextBoxButtons[(int)TextButtons.Deployment_Name]);

			Lbls.Add(CreateNewLabel(_URLPanel, loc, 352,
				StyleSettings.Font_SubHeaderSize, "Address", CenterMode.CenterMiddle,
				CustomColors.Label_Color, true, false, true));
			TextBoxButtons[(int)TextButtons.Deployment_Address] = new InputFieldButton(this, _ContentManager, _URLPanel,
				TextButtons.Deployment_Address.ToString(), new Vector2(loc.X, loc.Y + StyleSettings.Font_SubHeaderSize + gap),
				352, StyleSettings.InputField_Height, _FontName, String.Empty, 1,
				StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background,
				CustomColors.InputField_Font, CenterMode.CenterMiddle);
			TextBoxButtons[(int)TextButtons.Deployment_Address].FontSize = StyleSettings.Font_SubHeaderSize;
			TextBoxButtons[(int)TextButtons.Deployment_Address].OnButtonReleased = DeploymentAddressClicked;
			loc = new Vector2(loc.X, TextBoxButtons[(int)TextButtons.Deployment_Address].Position.Y +
				TextBoxButtons[(int)TextButtons.Deployment_Address].Height + gap);
			DefaultView.Add(Lbls[Lbls.Count - 1]);
			DefaultView.Add(TextBoxButtons[(int)TextButtons.Deployment_Address]);

			// The label indexes are recorded so SetVisibleData can hide directory and database for
			// ZalvatroServices.
			_DirectoryNdx = Lbls.Count;
			Lbls.Add(CreateNewLabel(_URLPanel, loc, 352, StyleSettings.Font_SubHeaderSize, "Directory",
				CenterMode.CenterMiddle, CustomColors.Label_Color, true, false, true));
			TextBoxButtons[(int)TextButtons.Deployment_Directory] = new InputFieldButton(this, _ContentManager, _URLPanel,
				TextButtons.Deployment_Directory.ToString(), new Vector2(loc.X, loc.Y + StyleSettings.Font_SubHeaderSize + gap),
				352, StyleSettings.InputField_Height, _FontName, String.Empty, 1,
				StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background,
				CustomColors.InputField_Font, CenterMode.CenterMiddle);
			TextBoxButtons[(int)TextButtons.Deployment_Directory].FontSize = StyleSettings.Font_SubHeaderSize;
			TextBoxButtons[(int)TextButtons.Deployment_Directory].OnButtonReleased = DeploymentDirectoryClicked;
			loc = new Vector2(loc.X, TextBoxButtons[(int)TextButtons.Deployment_Directory].Position.Y +
				TextBoxButtons[(int)TextButtons.Deployment_Directory].Height + gap);
			DefaultView.Add(Lbls[Lbls.Count - 1]);
			DefaultView.Add(TextBoxButtons[(int)TextButtons.Deployment_Directory]);

			// Read before the Add, so Count equals the index the Database label is about to take.
			_DatabaseNdx = Lbls.Count;
			Lbls.Add(CreateNewLabel(_URLPanel, loc, 352, StyleSettings.Font_SubHeaderSize, "Database",
				CenterMode.CenterMiddle, CustomColors.Label_Color, true, false, true));
			TextBoxButtons[(int)TextButtons.Deployment_Database] = new InputFieldButton(this, _ContentManager, _URLPanel,
				TextButtons.Deployment_Database.ToString(), new Vector2(loc.X, loc.Y + StyleSettings.Font_SubHeaderSize + gap),
				352, StyleSettings.InputField_Height, _FontName, String.Empty, 1,
				StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background,
				CustomColors.InputField_Font, CenterMode.CenterMiddle);
			TextBoxButtons[(int)TextButtons.Deployment_Database].FontSize = StyleSettings.Font_SubHeaderSize;
			TextBoxButtons[(int)TextButtons.Deployment_Database].OnButtonReleased = DeploymentDatabaseClicked;
			loc = new Vector2(loc.X, TextBoxButtons[(int)TextButtons.Deployment_Database].Position.Y +
				TextBoxButtons[(int)TextButtons.Deployment_Database].Height + gap);
			DefaultView.Add(Lbls[Lbls.Count - 1]);
			DefaultView.Add(TextBoxButtons[(int)TextButtons.Deployment_Database]);

			Lbls.Add(CreateNewLabel(_URLPanel, loc, 352,
				StyleSettings.Font_SubHeaderSize, "Uri Scheme", CenterMode.CenterMiddle,
				CustomColors.Label_Color, true, false, true));
			// The options are the names of SupportedUriSchemes, starting at the name of value 0.
			// The assignment into TextBoxButtons compiles, so ToggleOptionsFieldButton is an
			// InputFieldButton; code that needs toggling casts back.
			TextBoxButtons[(int)TextButtons.Deployment_UriScheme] = new ToggleOptionsFieldButton(this, _ContentManager,
				_URLPanel, TextButtons.Deployment_UriScheme.ToString(), new List<string>(Enum.GetNames(typeof(DeploymentDataComponents.SupportedUriSchemes))),
				new Vector2(loc.X, loc.Y + StyleSettings.Font_SubHeaderSize + gap),
				352, StyleSettings.InputField_Height, _FontName, Enum.GetName(typeof(DeploymentDataComponents.SupportedUriSchemes), 0), 1,
				StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background,
				CustomColors.InputField_Font, CenterMode.CenterMiddle);
			// Clicking toggles through the options rather than opening the keyboard; see
			// DeploymentUriSchemeClicked.
			TextBoxButtons[(int)TextButtons.Deployment_UriScheme].FontSize = StyleSettings.Font_SubHeaderSize;
			TextBoxButtons[(int)TextButtons.Deployment_UriScheme].OnButtonReleased = DeploymentUriSchemeClicked;
			loc = new Vector2(loc.X, TextBoxButtons[(int)TextButtons.Deployment_UriScheme].Position.Y +
				TextBoxButtons[(int)TextButtons.Deployment_UriScheme].Height + gap);
			DefaultView.Add(Lbls[Lbls.Count - 1]);
			DefaultView.Add(TextBoxButtons[(int)TextButtons.Deployment_UriScheme]);

			Lbls.Add(CreateNewLabel(_URLPanel, loc, 352, StyleSettings.Font_SubHeaderSize,
				"Deployment Update Interval (minutes)", CenterMode.CenterMiddle,
				CustomColors.Label_Color, true, false, true));
			TextBoxButtons[(int)TextButtons.Deployment_Update_Interval] = new InputFieldButton(this, _ContentManager, _URLPanel,
				TextButtons.Deployment_Update_Interval.ToString(), new Vector2(loc.X, loc.Y + StyleSettings.Font_SubHeaderSize + gap),
				352, StyleSettings.InputField_Height, _FontName, String.Empty, 1,
				StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background,
				CustomColors.InputField_Font, CenterMode.CenterMiddle);
			TextBoxButtons[(int)TextButtons.Deployment_Update_Interval].FontSize = StyleSettings.Font_SubHeaderSize;
			TextBoxButtons[(int)TextButtons.Deployment_Update_Interval].OnButtonReleased = DeploymentUpdateIntervalClicked;
			loc = new Vector2(loc.X, TextBoxButtons[(int)TextButtons.Deployment_Update_Interval].Position.Y +
				TextBoxButtons[(int)TextButtons.Deployment_Update_Interval].Height + gap);
			DefaultView.Add(Lbls[Lbls.Count - 1]);
			DefaultView.Add(TextBoxButtons[(int)TextButtons.Deployment_Update_Interval]);

			// Header for the status-symbol toggle, left-aligned and 400 wide, placed at the cursor
			// below the update interval field.
			Lbls.Add(CreateNewLabel(_URLPanel, loc, 400, StyleSettings.Font_HeaderSize, "Deployment Status Symbol",
				CenterMode.CenterLeft, CustomColors.Header_Color, true, false, true));
			DefaultView.Add(Lbls[Lbls.Count - 1]);

			// Offsets the toggle by a sub-header font height plus gap below the header.
			loc = new Vector2(loc.X, loc.Y + StyleSettings.Font_SubHeaderSize + gap);
			// The toggle's size comes from this 300 by 46 texture through backPlate.Width and
			// backPlate.Height.
			var backPlate = RoundedRectangle.CreateBorderedRectangle(_Engine.GraphicsDevice, 300, 46, 2, 1,
				CustomColors.DarkenColor(Microsoft.Xna.Framework.Color.White, 1f), Microsoft.Xna.Framework.Color.White);
			_ToggleDeploymentButton = new IconButton("DEPLOYMENTSYMBOL", this, _ContentManager, _URLPanel, loc,
				backPlate.Width, backPlate.Height, ButtonBase.OSButtonState.RoundedCorners, ButtonBase.ButtonType.Basic,
				backPlate, backPlate, backPlate,
				backPlate);
			_ToggleDeploymentButton.SetUpButton("icon-visible.xnb", "TOGGLE DEPLOYMENT SYMBOL", Microsoft.Xna.Framework.Color.White,
				Microsoft.Xna.Framework.Color.White, 0.5f, 10,
				new Vector4(10), IconButton.ContentAlignment.CenterLeft, Microsoft.Xna.Framework.Color.White,
				CustomColors.DarkenColor(Microsoft.Xna.Framework.Color.White, 1f), true, true);
			_ToggleDeploymentButton.OnButtonReleased = OnToggleSymbolPressed;
			_ToggleDeploymentButton.AddComponent(this);
			DefaultView.Add(_ToggleDeploymentButton);
			// Called with the default false, so the button first shows its ENABLE state.
			// PopulateButtonsAndData applies the real value from the copy.
			AdjustDeploymentSymbolButton();


			// Second column of the left panel starts at x = 416.
			loc = new Vector2(416, 0);
			Lbls.Add(CreateNewLabel(_URLPanel, new Vector2(loc.X, 0), 352, StyleSettings.Font_HeaderSize, "Additional URL Items",
				CenterMode.CenterMiddle, CustomColors.Header_Color, true, false, true));
			DefaultView.Add(Lbls[Lbls.Count - 1]);
			loc.X = 700;

			// The second NEW button adds a parameter pair instead of a deployment; see
			// OnCreateNewAdditionalItem.
			plusIcon = new IconButton("New Item", this, _ContentManager, _URLPanel, loc, 110, 46,
				ButtonBase.OSButtonState.RoundedCorners, ButtonBase.ButtonType.Basic, backDropTexture, backDropTexture, backDropTexture,
				backDropTexture);
			plusIcon.SetUpButton("icon-plus.xnb", "NEW", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White, 0.5f, 10,
				new Vector4(10), IconButton.ContentAlignment.CenterLeft, Microsoft.Xna.Framework.Color.White,
				CustomColors.DarkenColor(Microsoft.Xna.Framework.Color.White, 1f), true, true);
			plusIcon.OnButtonReleased = OnCreateNewAdditionalItem;
			plusIcon.AddComponent(this);
			DefaultView.Add(plusIcon);

			// The parameter list sits at (416, 94) in the left panel, 400 by 314.
			loc.Y = 94;
			loc.X = 416;
			_ParametersList = new ScrollingDropDown(this, contentManager, _URLPanel, loc,
				400, 314, "Parameter List Drop Down", Depth);

			_ParametersList.SetUpScrollingList(50, CustomColors.Background_Light_Accent, CustomColors.Background_Light_Accent,
				CustomColors.DarkenColor(CustomColors.Background_Light_Accent, 1f), 2, 2, false, false, true, true);
			// Row size read after setup, as for the deployment list.
			_ParametersListSize = new Vector2(_ParametersList.ItemSize.X, _ParametersList.ItemSize.Y);
			DefaultView.Add(_ParametersList);


			// Add the http authentication boxs first.
			loc = new Vector2(416, 438);
			// Auth fields start at y = 438, below the parameter list (94 + 314 = 408, plus
			// margin).
			Lbls.Add(CreateNewLabel(_URLPanel, loc, 400, StyleSettings.Font_HeaderSize,
				"HTTP Basic Authentication Username", CenterMode.CenterLeft, CustomColors.Header_Color, true, false, true));
			TextBoxButtons[(int)TextButtons.Deployment_BasicAuthentication_Username] = new InputFieldButton(this, _ContentManager, _URLPanel,
				TextButtons.Deployment_BasicAuthentication_Username.ToString(), new Vector2(loc.X, loc.Y +
				StyleSettings.Font_SubHeaderSize + gap),
				352, StyleSettings.InputField_Height, _FontName, String.Empty, 1,
				StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background,
				CustomColors.InputField_Font, CenterMode.CenterMiddle);
			TextBoxButtons[(int)TextButtons.Deployment_BasicAuthentication_Username].FontSize = StyleSettings.Font_SubHeaderSize;
			TextBoxButtons[(int)TextButtons.Deployment_BasicAuthentication_Username].OnButtonReleased = DeploymentUriUsernameClicked;
			loc = new Vector2(loc.X, TextBoxButtons[(int)TextButtons.Deployment_BasicAuthentication_Username].Position.Y +
				TextBoxButtons[(int)TextButtons.Deployment_BasicAuthentication_Username].Height + gap);
			DefaultView.Add(Lbls[Lbls.Count - 1]);
			DefaultView.Add(TextBoxButtons[(int)TextButtons.Deployment_BasicAuthentication_Username]);

			// Keeps track of this to show/make visible.
			_BasicAuthLabelUsernameNdx = Lbls.Count - 1;
			// Both auth rows start hidden. SetVisibleData decides their visibility for each
			// deployment.
			Lbls[_BasicAuthLabelUsernameNdx].Visible = false;
			TextBoxButtons[(int)TextButtons.Deployment_BasicAuthentication_Username].Visible = false;

			Lbls.Add(CreateNewLabel(_URLPanel, loc, 400, StyleSettings.Font_HeaderSize,
				"HTTP Basic Authentication Password", CenterMode.CenterLeft, CustomColors.Header_Color, true, false, true));
			TextBoxButtons[(int)TextButtons.Deployment_BasicAuthentication_Password] = new InputFieldButton(this, _ContentManager, _URLPanel,
				TextButtons.Deployment_BasicAuthentication_Password.ToString(), new Vector2(loc.X,
				loc.Y + StyleSettings.Font_SubHeaderSize + gap),
				352, StyleSettings.InputField_Height, _FontName, String.Empty, 1,
				StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background,
				CustomColors.InputField_Font, CenterMode.CenterMiddle);
			TextBoxButtons[(int)TextButtons.Deployment_BasicAuthentication_Password].FontSize = StyleSettings.Font_SubHeaderSize;
			TextBoxButtons[(int)TextButtons.Deployment_BasicAuthentication_Password].OnButtonReleased = DeploymentUriPasswordClicked;
			DefaultView.Add(Lbls[Lbls.Count - 1]);
			DefaultView.Add(TextBoxButtons[(int)TextButtons.Deployment_BasicAuthentication_Password]);

			// Keeps track of this to show/make visible.
			_BasicAuthLabelPasswordNdx = Lbls.Count - 1;
			// The password row is hidden the same way. The next cursor position is computed only
			// after this.
			Lbls[_BasicAuthLabelPasswordNdx].Visible = false;
			TextBoxButtons[(int)TextButtons.Deployment_BasicAuthentication_Password].Visible = false;

			// The retrieval method row goes below the password field.
			loc = new Vector2(loc.X, TextBoxButtons[(int)TextButtons.Deployment_BasicAuthentication_Password].Position.Y +
				TextBoxButtons[(int)TextButtons.Deployment_BasicAuthentication_Password].Height + gap);
			Lbls.Add(CreateNewLabel(_URLPanel, loc, 400, StyleSettings.Font_HeaderSize, "Retrieval Method",
				CenterMode.CenterLeft, CustomColors.Header_Color, true, false, true));
			// Two options. OnToggleRetrievalClicked copies the selected text into
			// RetrievalServerStr and then reads IsZalvatroService to decide which fields to clear
			// and hide.
			TextBoxButtons[(int)TextButtons.Deploy_ZalvatroServices] = new ToggleOptionsFieldButton(this, _ContentManager,_URLPanel,
				TextButtons.Deploy_ZalvatroServices.ToString(), new List<string> { "CmWeb", "ZalvatroServices" },
				new Vector2(loc.X, loc.Y+StyleSettings.Font_SubHeaderSize + gap), 352, StyleSettings.InputField_Height, _FontName,
				String.Empty, 1, StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background,
				CustomColors.InputField_Font, CenterMode.CenterMiddle);
			TextBoxButtons[(int)TextButtons.Deploy_ZalvatroServices].FontSize = StyleSettings.Font_SubHeaderSize;
			TextBoxButtons[(int)TextButtons.Deploy_ZalvatroServices].OnButtonReleased = OnToggleRetrievalClicked;
			(TextBoxButtons[(int)TextButtons.Deploy_ZalvatroServices] as ToggleOptionsFieldButton)?.SetSelectedOption("CmWeb");
			DefaultView.Add(Lbls[Lbls.Count - 1]);
			DefaultView.Add(TextBoxButtons[(int)TextButtons.Deploy_ZalvatroServices]);
			// Unlike the auth rows, the retrieval row is visible from the start.
			Lbls[Lbls.Count - 1].Visible = true;
			// Keeps track of this to show/make visible.
			TextBoxButtons[(int)TextButtons.Deploy_ZalvatroServices].Visible = true;

			// Deal with main panel.
			loc = new Vector2(200, 0);
			// Parameter detail fields are centered in the 800-wide main panel at x = 200 with
			// width 400.
			Lbls.Add(CreateNewLabel(_MainPanel, loc, 400, StyleSettings.Font_SubHeaderSize, "Parameter Name/Key",
				CenterMode.CenterMiddle, CustomColors.Label_Color, true, false, true));
			TextBoxButtons[(int)TextButtons.Parameter_Key] = new InputFieldButton(this, _ContentManager, _MainPanel,
				TextButtons.Parameter_Key.ToString(), new Vector2(loc.X, loc.Y + StyleSettings.Font_SubHeaderSize + gap),
				400, StyleSettings.InputField_Height, _FontName, String.Empty, 1,
				StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background,
				CustomColors.InputField_Font, CenterMode.CenterMiddle);
			TextBoxButtons[(int)TextButtons.Parameter_Key].FontSize = StyleSettings.Font_SubHeaderSize;
			TextBoxButtons[(int)TextButtons.Parameter_Key].OnButtonReleased = OnEditNamePressed;
			loc = new Vector2(loc.X, TextBoxButtons[(int)TextButtons.Parameter_Key].Position.Y +
				TextBoxButtons[(int)TextButtons.Parameter_Key].Height + gap);
			// Added to DetailParameterView, not DefaultView, so these fields only appear while a
			// pair is being edited.
			DetailParameterView.Add(TextBoxButtons[(int)TextButtons.Parameter_Key]);
			DetailParameterView.Add(Lbls[Lbls.Count - 1]);

			Lbls.Add(CreateNewLabel(_MainPanel, loc, 400, StyleSettings.Font_SubHeaderSize, "Parameter Value",
				CenterMode.CenterMiddle, CustomColors.Label_Color, true, false, true));
			TextBoxButtons[(int)TextButtons.Parameter_Value] = new InputFieldButton(this, _ContentManager, _MainPanel,
				TextButtons.Parameter_Value.ToString(), new Vector2(loc.X, loc.Y + StyleSettings.Font_SubHeaderSize + gap),
				400, StyleSettings.InputField_Height, _FontName, String.Empty, 1,
				StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background,
				CustomColors.InputField_Font, CenterMode.CenterMiddle);
			TextBoxButtons[(int)TextButtons.Parameter_Value].FontSize = StyleSettings.Font_SubHeaderSize;
			TextBoxButtons[(int)TextButtons.Parameter_Value].OnButtonReleased = OnEditValuePressed;
			loc = new Vector2(loc.X, TextBoxButtons[(int)TextButtons.Parameter_Value].Position.Y +
				TextBoxButtons[(int)TextButtons.Parameter_Value].Height + gap);
			DetailParameterView.Add(TextBoxButtons[(int)TextButtons.Parameter_Value]);
			DetailParameterView.Add(Lbls[Lbls.Count - 1]);

			// Green 110 by 46 texture for Done, placed on the cursor row below the value field.
			var backPlateTexture = RoundedRectangle.CreateBorderedRectangle(_Engine.GraphicsDevice, 110, 46, 2, 1,
				CustomColors.DarkenColor(CustomColors.Success, 1f), CustomColors.Success);
			var doneBtn = new IconButton("Edit Done", this, _ContentManager, _MainPanel, loc, 110, 46,
				ButtonBase.OSButtonState.RoundedCorners, ButtonBase.ButtonType.Basic, backPlateTexture, backPlateTexture, backPlateTexture,
				backPlateTexture);
			doneBtn.SetUpButton("icon-check.xnb", "DONE", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White, 0.5f, 10,
				new Vector4(10), IconButton.ContentAlignment.CenterLeft, Microsoft.Xna.Framework.Color.White,
				CustomColors.DarkenColor(Microsoft.Xna.Framework.Color.White, 1f), true, true);
			doneBtn.OnButtonReleased = OnEditDonePressed;
			doneBtn.AddComponent(this);
			DetailParameterView.Add(doneBtn);

			// With the 800-wide main panel this gives 800 − 200 − 110 = 490, so Cancel's right
			// edge at 600 lines up with the fields' right edge.
			loc.X = _MainPanel.Width - 200 - backPlateTexture.Width;

			var backPlateTexture2 = RoundedRectangle.CreateBorderedRectangle(_Engine.GraphicsDevice, 110, 46, 2, 1,
				CustomColors.DarkenColor(CustomColors.Accent_Orange, 1f), CustomColors.Accent_Orange);
			var cancelBtn = new IconButton("Edit Cancel", this, _ContentManager, _MainPanel, loc, 110, 46,
				ButtonBase.OSButtonState.RoundedCorners, ButtonBase.ButtonType.Basic, backPlateTexture2, backPlateTexture2, backPlateTexture2,
				backPlateTexture2);
			cancelBtn.SetUpButton("icon-plus.xnb", "CANCEL", Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White, 0.5f, 10,
				new Vector4(10), IconButton.ContentAlignment.CenterLeft, Microsoft.Xna.Framework.Color.White,
				CustomColors.DarkenColor(Microsoft.Xna.Framework.Color.White, 1f), true, true);
			// Rotates the plus icon by π/4 (45°) so it reads as a cross for Cancel.
			cancelBtn.SetIconRotation(0.7853982f);
			cancelBtn.OnButtonReleased = OnEditCancelPressed;
			cancelBtn.AddComponent(this);
			DetailParameterView.Add(cancelBtn);

			// Option texts for the encrypt toggle. OnEncryptParameterClicked compares against
			// "true" ignoring case.
			var values = new List<string>();
			values.Add("true");
			values.Add("false");

			// Encrypt sits 150 right of Cancel, at x = 640 and y = 97, beside the value field.
			loc.X += 150;
			loc.Y = 50 + 47;
			Lbls.Add(CreateNewLabel(_MainPanel, loc, 352, StyleSettings.Font_SubHeaderSize, "Encrypt",
				CenterMode.CenterMiddle, CustomColors.Label_Color, true, false, true));
			// Narrow 75-wide toggle that shows only the option text.
			TextBoxButtons[(int)TextButtons.Parameter_Encrypted] = new ToggleOptionsFieldButton(this, _ContentManager, _MainPanel,
				TextButtons.Parameter_Encrypted.ToString(), values, new Vector2(loc.X, loc.Y + StyleSettings.Font_SubHeaderSize + gap),
				75, StyleSettings.InputField_Height, _FontName, String.Empty, 1,
				StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background,
				CustomColors.InputField_Font, CenterMode.CenterMiddle);
			TextBoxButtons[(int)TextButtons.Parameter_Encrypted].FontSize = StyleSettings.Font_SubHeaderSize;
			TextBoxButtons[(int)TextButtons.Parameter_Encrypted].OnButtonReleased = OnEncryptParameterClicked;
			DetailParameterView.Add(Lbls[Lbls.Count - 1]);
			DetailParameterView.Add(TextBoxButtons[(int)TextButtons.Parameter_Encrypted]);


			// Every slot was filled above; a null slot would throw here. Each field loses focus
			// highlighting and is registered with this menu.
			foreach(var item in TextBoxButtons) {
				item.FocusHighlight = false;
				item.AddComponent(this);
			}

			// The message label spans the screen width minus 32 on each side, in the bottom 64
			// pixels. CalculateRotatedPositions moves it when the orientation changes.
			_ErrorMessage = CreateNewLabel(new Vector2(32, Height - 64),
				Width - 64, 64, string.Empty, CenterMode.TopLeft, CustomColors.Error,
				true, true, true);
			// Long messages shrink to fit the 64-pixel height instead of overflowing.
			_ErrorMessage.AutoShrink = true;

			// Passes force = true. The positioning block in the override also requires
			// _Initialized.
			CalculateRotatedPositions(_InPortraitMode, true);

			// Null-conditional lookup: the field stays null if the provider or the toast service
			// is absent.
			_ToastService = (_Engine.RENRORIXGlobalServiceProvider
				?.GetService(typeof(IFWIToastService))
				as IFWIToastService);

			this.Visible = true;
			Initialized = true;

			// While this menu is shown, it blocks draw, input and update for whatever lies beneath
			// it.
			BlocksDraw = true;
			BlocksInput = true;
			BlocksUpdate = true;

			// Registers both scrolling lists as components.
			_DeploymentList.AddComponent();
			_ParametersList.AddComponent();
		}

		/// <summary>
		/// Toggles the retrieval method between CmWeb and ZalvatroServices, stores the result in
		/// the visible deployment and refreshes the fields. The toggle is found by ButtonID, so
		/// nothing happens if no field carries the Deploy_ZalvatroServices name.
		/// </summary>
		private void OnToggleRetrievalClicked(Keys k) {
			ToggleOptionsFieldButton okObj = null;

			// Linear search by ButtonID. The fixed index would find the same field.
			foreach(var item in TextBoxButtons) {
				if(item.ButtonID == TextButtons.Deploy_ZalvatroServices.ToString()) {
					okObj = (ToggleOptionsFieldButton)item;
					break;
				}
			}

			// LastPressedButton is set even though no keyboard opens. The next KeyBoardCallBack
			// resets it.
			if(okObj != null) {
				LastPressedButton = TextButtons.Deploy_ZalvatroServices;
				okObj.ToggleSelectedOption();
				// This writes the toggled option straight into the model.
				// The write is skipped when no deployment is visible.
				if(_CurrentlyVisibleDeployment != null) {
					_CurrentlyVisibleDeployment.RetrievalServerStr = okObj.Text;
				}
				// Switching to ZalvatroServices clears directory and database in both DeploymentURL and
				// DeploymentResources, so the two stay in step. Switching back does not restore
				// them.
				if(_CurrentlyVisibleDeployment?.IsZalvatroService ?? false) {
					_CurrentlyVisibleDeployment.DeploymentURL.ServiceDirectory = String.Empty;
					_CurrentlyVisibleDeployment.DeploymentURL.DatabaseName = String.Empty;
					_CurrentlyVisibleDeployment.DeploymentResources.ServiceDirectory = String.Empty;
					_CurrentlyVisibleDeployment.DeploymentResources.DatabaseName = String.Empty;
				}
				// Redraws the fields so directory, database and the auth rows follow the new
				// retrieval method.
				SetVisibleData();
			}
		}

		/// <summary>
		/// Initializes positions for landscape or portrait based upon if the display is rotated.
		/// Overrides MenuBase version as there is no addition custom logic needed.
		/// </summary>
		/// <param name="_PortraitMode">True if rotated.</param>
		/// <param name="force">Ignore flags and force new positions.</param>
		public override void CalculateRotatedPositions(bool _PortraitMode, bool force)
		{
			// The mode is stored even when repositioning is skipped.
			_InPortraitMode = _PortraitMode;
			// Positions are recomputed only when forced and after initialization. Otherwise only
			// the base class runs.
			if (force && _Initialized)
			{
				// Size_Portrait replaces the landscape size when rotated.
				var width = Size_LandScape.X;
				var height = Size_LandScape.Y;
				if(_InPortraitMode) {
					width = Size_Portrait.X;
					height = Size_Portrait.Y;
				}

				// The header height sets the y of the utility buttons in both orientations.
				var headerSize = GameInterface.MainMenuHeader.GetHeaderSize(_InPortraitMode);

				// Here Save is right-aligned to the screen width, while the constructor used the
				// header width.
				_SaveButton.Position = new Vector2(width - StyleSettings.UtilityButton_Margin -
					StyleSettings.UtilityButton_Size.X, headerSize.Y + StyleSettings.UtilityButton_Margin);
				_RedployButton.Position = new Vector2(_SaveButton.Position.X - StyleSettings.UtilityButton_Margin -
					StyleSettings.UtilityButton_Size.X, headerSize.Y + StyleSettings.UtilityButton_Margin);

				_ErrorMessage.Width = width - 64;
				_ErrorMessage.Position = new Vector2(32, height - 64);

				// Centers the main panel. For example, with a width of 1920: 960 − 400 = 560.
				_MainPanel.Position = new Vector2(width / 2 - _MainPanel.Width / 2, StyleSettings.Panel_TopPosition);
				if(InPortraitMode == false) {
					var yPos = StyleSettings.Panel_TopPosition - 50;
					// Landscape: the two 800-wide panels sit side by side at x = 44 and x = 924,
					// 50 pixels higher than the standard panel top.
					_URLPanel.Position = new Vector2(44, yPos);
					_DeploymentPanel.Position = new Vector2(924, yPos);
				} else {
					// Portrait: the left panel is centered and the deployment panel is stacked
					// below it with a small gap.
					_URLPanel.Position = new Vector2(width / 2 - _URLPanel.Width / 2, StyleSettings.Panel_TopPosition);
					_DeploymentPanel.Position = new Vector2(_URLPanel.Position.X, _URLPanel.Position.Y + _URLPanel.Height +
						StyleSettings.General_Spacing_Small);
				}
			}

			// The base class always runs, with the stored mode.
			base.CalculateRotatedPositions(_InPortraitMode, force);
		}
		#endregion

		#region Data
		/// <summary>
		/// This method starts a chain to update the UI based on the cached data.
		/// </summary>
		private void PopulateButtonsAndData() {
			// Rebuilds the deployment list from the copy, picks the active deployment, and
			// refreshes fields, parameters and the symbol toggle. With a null copy it only resets
			// the view.
			if(_SystemConfigCopy != null) {
				if(_DeploymentList != null) {
					_DeploymentList.ClearData();

					// With no cached deployments the list stays cleared and
					// _CurrentlyVisibleDeployment is not touched.
					if(_SystemConfigCopy.CachedDeploymentData != null && _SystemConfigCopy.CachedDeploymentData.Count > 0) {

						// Find the first one that is active.
						var activeDep = _SystemConfigCopy.CachedDeploymentData.Find(a => a.Active.Equals(true));

						// If no entry is active, the previously visible deployment stays selected.
						if(activeDep != null) {
							_CurrentlyVisibleDeployment = activeDep;
						}

						// A null argument clears the parameter list because there is no active
						// entry.
						PopulateParameterList(activeDep?.AdditionalParameters);

						var loc = 0;
						foreach(var item in _SystemConfigCopy.CachedDeploymentData) {
							// Buttons are numbered by their position in CachedDeploymentData.
							// Every handler that parses ButtonID depends on this. Each button also
							// carries its database name and shows the check icon if it is the
							// active entry.
							CreateDeploymentInList(loc, item.DeploymentURL.DeploymentName, (activeDep != null && item == activeDep),
								item.DeploymentURL.DatabaseName);
							loc++;
						}
						// Clearing and refilling the list resets scrolling, so the previous top
						// index is applied again.
						_DeploymentList.SetTopItem(_DeploymentList.TopMostItemIndex);

						SetVisibleData();
					}
				}
				// Syncs the toggle's label and color with the flag in the copy.
				AdjustDeploymentSymbolButton(_SystemConfigCopy.DeploymentStatusIconEnabled);
			}

			// Always returns to the default view, which calls SetVisibleData again.
			SetVisibleView(ActiveView.DEFAULT);
		}


		/// <summary>
		/// Builds one deployment row. Its ButtonID is the index, the check icon marks the active
		/// entry, and duplicate and delete options are attached, both keyed by the deployment name.
		/// </summary>
		private AdvancedIconButton CreateDeploymentButton(int locationInList, string depName, bool isActive) {
			// Create main button
			AdvancedIconButton button = new AdvancedIconButton(locationInList.ToString(), _DeploymentList, _ContentManager,
				_DeploymentList, Microsoft.Xna.Framework.Vector2.Zero, (int)(_DeploymentSize.X), (int)(_DeploymentSize.Y),
				ButtonBase.ButtonType.Basic, ButtonBase.OSButtonState.RoundedCorners);
			// Rows take the menu's depth so they draw at the same layer.
			button.Depth = Depth;
			// Clicking the row itself selects and activates the deployment.
			button.OnButtonReleased += OnClickedDeployment;

			// Setup button text and icon
			button.SetUpButton("icon-check.xnb", depName, CustomColors.Text_Main_Dark, CustomColors.Text_Main_Dark, 0.5f, 10,
				new Vector4(13), IconButton.ContentAlignment.Left, Microsoft.Xna.Framework.Color.White, 
				CustomColors.Light_Blue_Highlight, false, true);

			// set top level button icons
			button.SetUpAdvancedIconButton(new Vector4(8), Microsoft.Xna.Framework.Color.White,
				CustomColors.Background_Light_Accent, CustomColors.Background_Light_Accent, CustomColors.Background_Light, 8);

			// Add in duplicate and delete
			button.AddOptionToOptions(depName, "icon-duplicate.xnb", OnCreateCopyClicked);
			// The duplicate and delete handlers do not receive the row. They search the list for
			// the button whose option reports WasOptionPressed.
			button.AddOptionToOptions(depName, "icon-trash.xnb", OnDeleteClicked);

			// The check icon marks the active deployment.
			if(isActive) {
				button.ToggleIconVisibility(true);
			}
			else {
				button.ToggleIconVisibility(false);
			}

			return button;
		}

		/// <summary>
		/// The database name is passed to AddItem together with the row.
		/// </summary>
		private void CreateDeploymentInList(int locationInList, string depName, bool isActive, string database) {
			_DeploymentList.AddItem(CreateDeploymentButton(locationInList, depName, isActive), database);
		}

		/// <summary>
		/// Clears and rebuilds the parameter rows from the given list. A null or empty list leaves
		/// the list empty.
		/// </summary>
		private void PopulateParameterList(List<ParameterPair> list) {
			if(_ParametersList != null) {
				// Cleared before the null check, so passing null empties the list.
				_ParametersList.ClearData();
				// Row i represents list[i]. ButtonID and both option IDs are i as text, and
				// OnEditPairClick and OnDeletePairClick match on that.
				if(list != null && list.Count > 0) {
					int i = 0;
					foreach(var item in list) {
						// Create main button
						AdvancedIconButton button = new AdvancedIconButton(i.ToString(), _ParametersList, _ContentManager,
							_ParametersList, Microsoft.Xna.Framework.Vector2.Zero, (int)(_ParametersListSize.X),
							(int)(_ParametersListSize.Y), ButtonBase.ButtonType.Basic, ButtonBase.OSButtonState.RoundedCorners);
						// Same depth as the menu, as for deployment rows.
						button.Depth = Depth;

						// Setup button text and icon
						button.SetUpButton(String.Empty, item.ToString(), CustomColors.Text_Main_Dark, CustomColors.Text_Main_Dark, 0.5f, 
							10, new Vector4(13), IconButton.ContentAlignment.Left, Microsoft.Xna.Framework.Color.White,
							CustomColors.Light_Blue_Highlight, false, true);

						// set top level button icons
						button.SetUpAdvancedIconButton(new Vector4(8), Microsoft.Xna.Framework.Color.White,
							CustomColors.Background_Light_Accent, CustomColors.Background_Light_Accent, CustomColors.Background_Light, 8);

						// Add in edit and delete
						button.AddOptionToOptions(i.ToString(), "icon-pencil.xnb", OnEditPairClick);
						// Edit and delete options, each tagged with the row index.
						button.AddOptionToOptions(i.ToString(), "icon-trash.xnb", OnDeletePairClick);

						// No group header argument here, unlike deployment rows.
						_ParametersList.AddItem(button);
						i++;
					}
				}
			}
		}


		/// <summary>
		/// Triggered on click. Duplicates current active list item.
		/// </summary>
		/// <param name="a"></param>
		private void OnCreateCopyClicked(Keys a) {
			// Duplicates the deployment whose duplicate option was pressed.
			CreateNewDeployment(true);
		}

		/// <summary>
		/// Triggered on trash button click.
		/// Deletes current object in the list and its corresponding DeploymentDataConfig-like data in the 
		/// _SystemConfigCopy.CachedDeploymentData
		/// </summary>
		/// <param name="a"></param>
		private void OnDeleteClicked(Keys a) {
			// Finds the row whose trash option was pressed, removes that entry from the copy,
			// moves the selection if needed and rebuilds the list. The row's ButtonID gives the
			// index into CachedDeploymentData.
			int intName = 0;
			bool found = false;
			// The first row with a pressed option wins.
			foreach(var item in _DeploymentList.GetAllNonHeaderDropDownItems()) {
				var i = (AdvancedIconButton)item;
				if(i.WasOptionPressed()) {
					// A ButtonID that is not a number ends the search with found still false, so
					// nothing is deleted.
					if(!int.TryParse(i.ButtonID, out intName)) {
						break;
					}
					found = true;
					break;
				}
			}

			if(found) {
				DeploymentDataConfig deploymentEntryCopy = null;
				// An index past the end leaves deploymentEntryCopy null.
				if(intName < _SystemConfigCopy.CachedDeploymentData.Count) {
					deploymentEntryCopy = _SystemConfigCopy.CachedDeploymentData[intName];
				}

				// The index is also checked against the number of rows in the list.
				if(intName < _DeploymentList.GetAllNonHeaderDropDownItems().Count) {
					// Removal is by reference, so the index is only used to look the entry up.
					_SystemConfigCopy.CachedDeploymentData.Remove(deploymentEntryCopy);

					// The list is never left empty: deleting the last deployment adds a default
					// DeploymentDataConfig in its place.
					if(_SystemConfigCopy.CachedDeploymentData.Count == 0) {
						_SystemConfigCopy.CachedDeploymentData.Add(new DeploymentDataConfig());
					}

					// If the visible deployment was deleted, the one before it takes over. For
					// example, deleting index 2 selects the entry now at index 1; deleting index 0
					// selects the new first entry.
					if(deploymentEntryCopy == _CurrentlyVisibleDeployment) {
						if(intName - 1 < 0) {
							_CurrentlyVisibleDeployment =
								_SystemConfigCopy.CachedDeploymentData[0];
						}
						else {
							_CurrentlyVisibleDeployment = _SystemConfigCopy.CachedDeploymentData[intName - 1];
						}
						SetNewActiveDeployment(_CurrentlyVisibleDeployment);
					}

					// PopulateButtonsAndData resets scrolling, so the top row is saved first and
					// restored after the rebuild.
					var tempIdx = _DeploymentList.TopMostItemIndex;
					// Rebuilding renumbers the ButtonIDs to the entries' new positions after the
					// removal.
					PopulateButtonsAndData();
					_DeploymentList.SetTopItem(tempIdx);
					// Fields and check icons are refreshed after the rebuild so they show the
					// selected entry.
					SetVisibleData();
					UpdateDeployList();
				}
			}
		}

		/// <summary>
		/// Triggers with the new button is release.
		/// Creates and duplicates a new deployment entry in the _SystemConfigCopy.CachedDeploymentData
		/// </summary>
		private void OnCreateNewClicked(Keys a) {
			// No copy is made. The name starts as "NEWPLAYER" unless a row option is reported
			// pressed; see CreateNewDeployment.
			CreateNewDeployment();
		}

		/// <summary>
		/// Triggers when clicking on a deployment in the list.
		/// Makes the selected deployment active.
		/// </summary>
		/// <param name="X"></param>
		private void OnClickedDeployment(Keys X) {
			// Selecting a row both shows it and marks it active in the copy.
			_ErrorMessage.Text = string.Empty;
			string name = String.Empty;
			// The clicked row is the one whose ReleaseTrigger is set. If none is, name stays
			// empty.
			foreach(var q in _DeploymentList.GetAllNonHeaderDropDownItems()) {
				var item = q as AdvancedIconButton;
				if(item.ReleaseTrigger) {
					name = item.ButtonID;
					break;
				}
			}

			var selectedWasFound = -1;
			// An empty or non-numeric ButtonID fails to parse, and the click is ignored.
			if(Int32.TryParse(name, out selectedWasFound)) {
				// An out-of-range index keeps the current deployment but still refreshes the view.
				if(selectedWasFound < _SystemConfigCopy.CachedDeploymentData.Count) {
					_CurrentlyVisibleDeployment = _SystemConfigCopy.CachedDeploymentData[selectedWasFound];
				}
				SetVisibleData();
				// Clears every Active flag and sets this one.
				SetNewActiveDeployment(_CurrentlyVisibleDeployment);
			}
		}

		/// <summary>
		/// Shows/Makes visible and required data for the desired gui.
		/// </summary>
		/// <param name="view"></param>
		private void SetVisibleView(ActiveView view) {
			// Records the view so the back button knows whether an edit is open.
			_ActiveView = view;
			// The default view shows the list and URL fields and hides the detail view.
			if(view == ActiveView.DEFAULT) {
				foreach(var item in DefaultView) {
					item.Visible = true;
				}
				foreach(var item in DetailParameterView) {
					item.Visible = false;
				}
				// Visibility flags were just set to true for all of DefaultView. SetVisibleData
				// then hides the rows that do not apply, such as directory and database for
				// ZalvatroServices.
				SetVisibleData();
			}
			else {
				foreach(var item in DefaultView) {
					item.Visible = false;
				}
				foreach(var item in DetailParameterView) {
					item.Visible = true;
				}
				// Loads the pair into the detail fields. A null pair leaves the previous texts in
				// place.
				if(_PairToEdit != null) {
					TextBoxButtons[(int)TextButtons.Parameter_Key].Text = _PairToEdit.Key;
					(TextBoxButtons[(int)TextButtons.Parameter_Encrypted] as ToggleOptionsFieldButton).SetSelectedOption(_PairToEdit.EncryptedValue.ToString());
					// An encrypted value is never shown; the field displays the fixed mask "****".
					if(_PairToEdit.EncryptedValue) {
						TextBoxButtons[(int)TextButtons.Parameter_Value].Text = "****";
					}
					else {
						TextBoxButtons[(int)TextButtons.Parameter_Value].Text = _PairToEdit.Value;
					}
				}
			}
		}


		/// <summary>
		/// Chain method.
		/// This method makes the proper buttons on screen visible with the correct information.
		/// </summary>
		private void SetVisibleData() {
			// Runs only once all field slots exist.
			if(TextBoxButtons != null && TextBoxButtons.Count == (int)TextButtons.TOTALTEXTBUTTONS) {
				// A null deployment counts as not using ZalvatroServices.
				var isZalvatroService = _CurrentlyVisibleDeployment?.IsZalvatroService ?? false;

				// With no visible deployment, the ?. chain sets the field texts to null.
				TextBoxButtons[(int)TextButtons.Deployment_Address].Text = _CurrentlyVisibleDeployment?.DeploymentURL.ServerAddress;
				// Retrieval through ZalvatroServices has no directory or database, so both fields show
				// empty and are hidden further down; the underlying values are cleared in
				// OnToggleRetrievalClicked.
				TextBoxButtons[(int)TextButtons.Deployment_Directory].Text = isZalvatroService ? String.Empty :
					_CurrentlyVisibleDeployment?.DeploymentURL.ServiceDirectory;
				TextBoxButtons[(int)TextButtons.Deployment_Database].Text = isZalvatroService ? String.Empty :
					_CurrentlyVisibleDeployment?.DeploymentURL.DatabaseName;
				// The name is shown as stored. Edits to it go through KeyBoardCallBack.
				TextBoxButtons[(int)TextButtons.Deployment_Name].Text = _CurrentlyVisibleDeployment?.DeploymentURL.DeploymentName;

				// SetSelectedOption returns false when the stored scheme is not one of the
				// options, for example null or an unknown name. The negation turns that into
				// resetBackToHttp.
				var resetBackToHttp = !(TextBoxButtons[(int)TextButtons.Deployment_UriScheme] as
					ToggleOptionsFieldButton).SetSelectedOption(_CurrentlyVisibleDeployment?.DeploymentURL.UriScheme);

				// An unmatched scheme is replaced in the model by the first SupportedUriSchemes
				// name, so the copy matches the toggle.
				if(resetBackToHttp && _CurrentlyVisibleDeployment != null) {
					_CurrentlyVisibleDeployment.DeploymentURL.UriScheme = Enum.GetName(typeof(DeploymentDataComponents.SupportedUriSchemes), 0);
				}
				// The field text is taken from the model after any reset.
				TextBoxButtons[(int)TextButtons.Deployment_UriScheme].Text =
					_CurrentlyVisibleDeployment?.DeploymentURL.UriScheme;

				// Also rebuilds the parameter list for the visible deployment.
				SetVisibleUpdate();

				// Directory and database rows are hidden for ZalvatroServices and shown otherwise.
				Lbls[_DirectoryNdx].Visible = !isZalvatroService;
				TextBoxButtons[(int)TextButtons.Deployment_Directory].Visible = !isZalvatroService;
				Lbls[_DatabaseNdx].Visible = !isZalvatroService;
				TextBoxButtons[(int)TextButtons.Deployment_Database].Visible = !isZalvatroService;

				TextBoxButtons[(int)TextButtons.Deployment_BasicAuthentication_Username].Text =
					_CurrentlyVisibleDeployment?.User;

				// A stored password always shows as the fixed mask "****", whatever its length.
				// Right after typing, KeyBoardCallBack shows one star per character instead.
				TextBoxButtons[(int)TextButtons.Deployment_BasicAuthentication_Password].Text = 
					!String.IsNullOrEmpty(_CurrentlyVisibleDeployment?.Password) ? "****" : String.Empty;

				// Outside ZalvatroServices the auth fields stay hidden until a value exists. With
				// ZalvatroServices they are always shown.
				if(!isZalvatroService && String.IsNullOrEmpty(TextBoxButtons[(int)TextButtons.Deployment_BasicAuthentication_Password].Text)) {
					Lbls[_BasicAuthLabelPasswordNdx].Visible = false;
					TextBoxButtons[(int)TextButtons.Deployment_BasicAuthentication_Password].Visible = false;
				}
				else {
					Lbls[_BasicAuthLabelPasswordNdx].Visible = true;
					TextBoxButtons[(int)TextButtons.Deployment_BasicAuthentication_Password].Visible = true;
				}

				// Same rule as the password row. The click handlers for both auth fields only open
				// the keyboard while the field is visible.
				if(!isZalvatroService && String.IsNullOrEmpty(TextBoxButtons[(int)TextButtons.Deployment_BasicAuthentication_Username].Text)) {
					Lbls[_BasicAuthLabelUsernameNdx].Visible = false;
					TextBoxButtons[(int)TextButtons.Deployment_BasicAuthentication_Username].Visible = false;
				}
				else {
					Lbls[_BasicAuthLabelUsernameNdx].Visible = true;
					TextBoxButtons[(int)TextButtons.Deployment_BasicAuthentication_Username].Visible = true;
				}

				// Shows the retrieval method stored in the model.
				TextBoxButtons[(int)TextButtons.Deploy_ZalvatroServices].Text =
					_CurrentlyVisibleDeployment?.RetrievalServerStr;
			}
		}

		/// <summary>
		/// Formats the update variable for the UI.
		/// </summary>
		private void SetVisibleUpdate() {
			// Converts the stored millisecond interval to minutes for display. Any value under one
			// minute, or one that does not parse, becomes 60 minutes and is written back.
			if(_CurrentlyVisibleDeployment != null) {
				// int.TryParse sets temp to 0 on failure, so the initial 1 never survives an
				// unparsable string.
				int temp = 1;
				// Integer division truncates. For example, "90000" shows as 1 and "30000" becomes
				// 0.
				if(int.TryParse(_CurrentlyVisibleDeployment.UpdateIntervalStr, out temp)) {
					temp /= MilliSecondsPerMinute;
				}

				// For example, "30000" or "abc" both end here: the display becomes 60 and the
				// model is rewritten to "3600000".
				if(temp < 1) {
					temp = 60;
					_CurrentlyVisibleDeployment.UpdateIntervalStr = (temp * MilliSecondsPerMinute).ToString();
				}

				// Shows whole minutes.
				TextBoxButtons[(int)TextButtons.Deployment_Update_Interval].Text = temp.ToString();
			}

			// Runs even for a null deployment, which clears the parameter list.
			PopulateParameterList(_CurrentlyVisibleDeployment?.AdditionalParameters);
		}


		/// <summary>
		/// Triggered on click of Deployment Name.
		/// Triggers VK.
		/// 
		/// Setting the last button pressed is important for the VK callback.
		/// </summary>
		private void DeploymentNameClicked(Keys a) {
			// Opens the keyboard with a string layout.
			EditBoxClicked(TextButtons.Deployment_Name, "Deployment Name", "Enter the new deployment name.");
		}


		/// <summary>
		/// Triggered on click of Deployment Server Address.
		/// Triggers VK.
		/// 
		/// Setting the last button pressed is important for the VK callback.
		/// </summary>
		private void DeploymentAddressClicked(Keys a) {
			// Uses the Domain keyboard layout.
			EditBoxClicked(TextButtons.Deployment_Address, "Deployment Server Address", "Enter the deployment server address", KeyboardTypes.Domain);
		}

		/// <summary>
		/// Triggered on click of Deployment Directory.
		/// Triggers VK.
		/// 
		/// Setting the last button pressed is important for the VK callback.
		/// </summary>
		private void DeploymentDirectoryClicked(Keys a) {
			// Opens the keyboard for the directory. The value goes to both DeploymentURL and
			// DeploymentResources in KeyBoardCallBack.
			EditBoxClicked(TextButtons.Deployment_Directory, "Deployment Service Directory", "Enter the deployment service directory");
		}

		/// <summary>
		/// Trigger on click of Deployment Database.
		/// Triggers VK.
		/// 
		/// Setting the last button pressed is important for the VK callback.
		/// </summary>
		private void DeploymentDatabaseClicked(Keys a) {
			// Opens the keyboard for the database name. The value goes to both DeploymentURL and
			// DeploymentResources in KeyBoardCallBack.
			EditBoxClicked(TextButtons.Deployment_Database, "Deployment Database Name", "Enter the deployment database name");
		}


		/// <summary>
		/// Cycles the URI scheme to the next option and writes it into the visible deployment right
		/// away. No keyboard is involved.
		/// </summary>
		private void DeploymentUriSchemeClicked(Keys a) {
			// Requires at least one cached deployment and a visible one. Otherwise the error line
			// asks the user to pick or create one.
			if(_SystemConfigCopy.CachedDeploymentData != null && _SystemConfigCopy.CachedDeploymentData.Count > 0 &&
				_CurrentlyVisibleDeployment != null) {
				// Recorded for consistency with keyboard fields. No callback follows for toggles.
				LastPressedButton = TextButtons.Deployment_UriScheme;

				if(TextBoxButtons != null && (int)TextButtons.Deployment_UriScheme < TextBoxButtons.Count &&
					TextBoxButtons[(int)TextButtons.Deployment_UriScheme] is ToggleOptionsFieldButton) {
					ToggleOptionsFieldButton thing = (ToggleOptionsFieldButton)TextBoxButtons[(int)TextButtons.Deployment_UriScheme];
					// The button advances its own selection, and its Text then holds the new
					// option.
					thing.ToggleSelectedOption();
					// Only DeploymentURL.UriScheme is written; DeploymentResources.UriScheme keeps
					// its value.
					_CurrentlyVisibleDeployment.DeploymentURL.UriScheme = thing.Text;
				}
			}
			else {
				_ErrorMessage.Text = "Either select a Deployment or create a new one";
			}
		}


		/// <summary>
		/// Toggles encryption of the pair being edited. Turning it on encrypts the current value in
		/// place; turning it off clears the value, because an encrypted value cannot be shown
		/// again.
		/// </summary>
		private void OnEncryptParameterClicked(Keys a) {
			if(_SystemConfigCopy.CachedDeploymentData != null && _SystemConfigCopy.CachedDeploymentData.Count > 0 &&
				_CurrentlyVisibleDeployment != null) {
				// Recorded like the other toggles. No keyboard opens.
				LastPressedButton = TextButtons.Parameter_Encrypted;

				if(TextBoxButtons != null && (int)TextButtons.Parameter_Encrypted < TextBoxButtons.Count &&
					TextBoxButtons[(int)TextButtons.Parameter_Encrypted] is ToggleOptionsFieldButton) {
					ToggleOptionsFieldButton thing = (ToggleOptionsFieldButton)TextBoxButtons[(int)TextButtons.Parameter_Encrypted];
					thing.ToggleSelectedOption();
					// Compared ignoring case against the option texts "true" and "false".
					if(String.Equals(thing.Text, "true", StringComparison.CurrentCultureIgnoreCase)) {
						// Encrypts only once. A pair that is already encrypted is left as is.
						if(_PairToEdit != null && !_PairToEdit.EncryptedValue) {
							_PairToEdit.EncryptValue();
							TextBoxButtons[(int)TextButtons.Parameter_Value].Text = "****";
						}
					}
					else {
						// Switching to false wipes the value, so the user has to enter it again in
						// plain text.
						_PairToEdit.Value = "";
						_PairToEdit.EncryptedValue = false;
						TextBoxButtons[(int)TextButtons.Parameter_Value].Text = String.Empty;
					}
				}
			}
			else {
				_ErrorMessage.Text = "First select a Deployment or create a new one";
			}
		}

		/// <summary>
		/// Triggered on click of HTTP Authentication Username.
		/// Triggers VK.
		/// 
		/// Setting the last button pressed is important for the VK callback.
		/// </summary>
		private void DeploymentUriUsernameClicked(Keys a) {
			// A hidden auth field cannot open the keyboard.
			if(TextBoxButtons[(int)TextButtons.Deployment_BasicAuthentication_Username].Visible) {
				EditBoxClicked(TextButtons.Deployment_BasicAuthentication_Username, "Deployment Username",
					"Username for Basic Authentication");
			}
		}


		/// <summary>
		/// Triggered on click of HTTP Authentication Password.
		/// Triggers VK.
		/// 
		/// Setting the last button pressed is important for the VK callback.
		/// </summary>
		private void DeploymentUriPasswordClicked(Keys a) {
			// Same visibility guard as the username field.
			if(TextBoxButtons[(int)TextButtons.Deployment_BasicAuthentication_Password].Visible) {
				EditBoxClicked(TextButtons.Deployment_BasicAuthentication_Password, "Deployment Password",
					"Password for Basic Authentication");
			}
		}


		/// <summary>
		/// Uses the Integer layout. KeyBoardCallBack still validates the result.
		/// </summary>
		private void DeploymentUpdateIntervalClicked(Keys a) {
			EditBoxClicked(TextButtons.Deployment_Update_Interval, "Deployment Update Interval",
				"How often the deployment redownloads and updates (minutes).", KeyboardTypes.Integer);
		}

		/// <summary>
		/// Opens the shared keyboard for one field. It prefills the field's current text and
		/// records the field so KeyBoardCallBack knows where the input goes.
		/// </summary>
		private void EditBoxClicked(TextButtons buttonPressed, string title, string description,
			KeyboardTypes keyboardType = KeyboardTypes.String) {

			// The enum value is the slot in TextBoxButtons.
			var index = (int)buttonPressed;

			InputFieldButton txtBttn = null;

			// With no cached deployments the keyboard is not shown and an error message appears
			// instead.
			if(_SystemConfigCopy.CachedDeploymentData != null && _SystemConfigCopy.CachedDeploymentData.Count > 0) {
				var buttonText = "";
				// An out-of-range index leaves txtBttn null and the prefill empty.
				if(TextBoxButtons != null && index < TextBoxButtons.Count) {
					txtBttn = TextBoxButtons[index];
					buttonText = TextBoxButtons[index].Text;
				}
				// Must be set before the keyboard appears, because KeyBoardCallBack branches on
				// it.
				LastPressedButton = buttonPressed;

				// The field is passed twice, and its current text is the starting input.
				keyboard.ShowKeyBoard(new CallBack(KeyBoardCallBack), txtBttn, txtBttn, title, description,
					buttonText, String.Empty, keyboardType);
			}
			else {
				_ErrorMessage.Text = "Either select a Deployment or create a new one";
			}
		}

		/// <summary>
		/// Used to creat new key pairs.
		/// </summary>
		/// <param name="a"></param>
		private void OnCreateNewAdditionalItem(Keys a) {
			// A new pair has no original, so Cancel restores nothing.
			_OriginalPair = null;
			// Opens the detail view with an empty key and value.
			_PairToEdit = new ParameterPair();
			SetVisibleView(ActiveView.PARAMETER_DETAILS);	
		}

		/// <summary>
		/// Set up to edit pair.
		/// </summary>
		/// <param name="a"></param>
		private void OnEditPairClick(Keys a) {
			// Opens the pair whose edit option was pressed. It works on a copy and takes the
			// original out of the list until Done or Cancel.
			if(_CurrentlyVisibleDeployment != null && _CurrentlyVisibleDeployment.AdditionalParameters != null) {

				var i = 0;
				var found = false;
				// i counts rows in display order, and a row matches only if its ButtonID equals
				// its position.
				foreach(var item in _ParametersList.GetAllNonHeaderDropDownItems()) {
					var but = item as AdvancedIconButton;
					// The first row with a pressed option and a matching ID is used.
					if(but.WasOptionPressed() && but.ButtonID.Equals(i.ToString())) {
						found = true;
						break;
					}
					i++;
				}

				if(found) {
					// Guards against the list having fewer pairs than rows.
					if(_CurrentlyVisibleDeployment.AdditionalParameters.Count > i) {
						var key = _CurrentlyVisibleDeployment.AdditionalParameters[i].Key;
						var value = _CurrentlyVisibleDeployment.AdditionalParameters[i].Value;
						// Edits go to this new object, so the list entry stays untouched if the
						// user cancels.
						_PairToEdit = new ParameterPair(key, value);
						_PairToEdit.EncryptedValue = _CurrentlyVisibleDeployment.AdditionalParameters[i].EncryptedValue;
						// Kept so Cancel can put the same object back.
						_OriginalPair = _CurrentlyVisibleDeployment.AdditionalParameters[i];
						// With the original out of the list, OnEditDonePressed's duplicate-key
						// check does not match the pair against itself. Done then appends the
						// edited pair at the end. For example, editing the first of [a, b, c]
						// gives [b, c, a'].
						_CurrentlyVisibleDeployment.AdditionalParameters.Remove(_CurrentlyVisibleDeployment.AdditionalParameters[i]);

						SetVisibleView(ActiveView.PARAMETER_DETAILS);
					}
				}
			}
		}

		/// <summary>
		/// Set up to delete pair
		/// </summary>
		/// <param name="a"></param>
		private void OnDeletePairClick(Keys a) {
			// Deletes the pair whose trash option was pressed. Rows are found the same way as in
			// OnEditPairClick.
			if(_CurrentlyVisibleDeployment != null && _CurrentlyVisibleDeployment.AdditionalParameters != null) {

				var i = 0;
				var found = false;
				// Row position and ButtonID must agree, as in OnEditPairClick.
				foreach(var item in _ParametersList.GetAllNonHeaderDropDownItems()) {
					var but = item as AdvancedIconButton;
					if(but.WasOptionPressed() && but.ButtonID.Equals(i.ToString())) {
						found = true;
						break;
					}
					i++;
				}

				if(found) {
					if(_CurrentlyVisibleDeployment.AdditionalParameters.Count > i) {
						// Removed by index, which matches the row number.
						_CurrentlyVisibleDeployment.AdditionalParameters.RemoveAt(i);
						// Rebuilding renumbers the remaining rows from 0.
						PopulateParameterList(_CurrentlyVisibleDeployment.AdditionalParameters);
					}
				}
			}
		}

		/// <summary>
		/// Sets up to call VK and pump data into the pair.
		/// </summary>
		/// <param name="a"></param>
		private void OnEditNamePressed(Keys a) {
			// Keyboard input for the key goes to the field and to _PairToEdit.
			EditBoxClicked(TextButtons.Parameter_Key, "Parameter Name/Key", "Enter the new key");
		}

		/// <summary>
		/// Sets up to call VK and pump data into the pair
		/// </summary>
		/// <param name="a"></param>
		private void OnEditValuePressed(Keys a) {
			// A plain value is edited through EditBoxClicked with its text prefilled.
			if(_PairToEdit != null && !_PairToEdit.EncryptedValue) {
				EditBoxClicked(TextButtons.Parameter_Value, "Parameter Value", "Enter the new value of the key");
			}
			else {
				// An encrypted value (or no pair) opens the keyboard directly with an empty
				// prefill, so the stored value is never shown. This path skips EditBoxClicked's
				// deployment check.
				LastPressedButton = TextButtons.Parameter_Value;
				if(keyboard.ShowKeyBoard(new CallBack(KeyBoardCallBack), TextBoxButtons[(int)LastPressedButton],
					TextBoxButtons[(int)LastPressedButton], "Parameter Value", "Enter the new value of the key", string.Empty)) {
					// Input blocking is reasserted only when the keyboard reports it was shown.
					BlocksInput = true;
				}
			}
		}

		/// <summary>
		/// Adds new pair to list.
		/// Triggers validation of pair.
		/// </summary>
		/// <param name="a"></param>
		private void OnEditDonePressed(Keys a) {
			// Despite its name, true here means the pair is rejected and stays in the detail view.
			bool createNewParam = false;
			_ErrorMessage.Text = String.Empty;
			// An empty or null key is rejected before the duplicate check.
			if(!String.IsNullOrEmpty(_PairToEdit?.Key)) {
				if(_CurrentlyVisibleDeployment != null && _CurrentlyVisibleDeployment.AdditionalParameters != null && _PairToEdit != null) {
					foreach(var item in _CurrentlyVisibleDeployment.AdditionalParameters) {
						// Keys are compared exactly, with case counted. "Id" and "ID" can coexist.
						if(item.Key.Equals(_PairToEdit.Key)) {
							createNewParam = true;
							_ErrorMessage.Text = "Key value must be unique. Key name already exists in additional item list.";
							break;
						}
					}
				}
				else {
					// Reached when the visible deployment or its parameter list is missing.
					_ErrorMessage.Text = "Unknow error. Please reload the menu by exiting and re-entering it. System config might have changed externally.";
					createNewParam = true;
				}
			}
			else {
				// Rejected for an empty key; the detail view stays open.
				createNewParam = true;
				_ErrorMessage.Text = "Key value cannot be empty. Must be a valid key.";
			}

			// Only a pair that passed every check is added.
			if(!createNewParam) {
				// A fresh object is added, so _PairToEdit can be dropped without affecting the
				// list.
				var pair = new ParameterPair(_PairToEdit.Key, _PairToEdit.Value);
				pair.EncryptedValue = _PairToEdit.EncryptedValue;
				_CurrentlyVisibleDeployment.AdditionalParameters.Add(pair);
				// Clears the edit. The new pair is at the end of AdditionalParameters.
				_PairToEdit = null;
				SetVisibleView(ActiveView.DEFAULT);
			}
		}

		/// <summary>
		/// Discards.
		/// </summary>
		/// <param name="a"></param>
		private void OnEditCancelPressed(Keys a) {
			// Drops the edited copy and puts the original pair back if it was taken out.
			_PairToEdit = null;
			// Checks whether the original is already back in the list, so it is never added twice.
			bool found = _CurrentlyVisibleDeployment?.AdditionalParameters.Contains(_OriginalPair) ?? false;
			// The original is re-added at the end, not at its old position.
			if(_OriginalPair != null && _CurrentlyVisibleDeployment != null && !found) {
				_CurrentlyVisibleDeployment.AdditionalParameters.Add(_OriginalPair);
			}
			// Returns to the default view, which also rebuilds the parameter list.
			SetVisibleView(ActiveView.DEFAULT);
		}


		/// <summary>
		/// Called by the keyboard when input finishes. It writes keyboard.InputString into the
		/// field named by LastPressedButton and into the visible deployment or the pair being
		/// edited, then re-marks the visible deployment as active.
		/// </summary>
		private void KeyBoardCallBack() {
			var doAction = 0;
			_ErrorMessage.Text = String.Empty;
			if(doAction == 0) {
				// LastPressedButton was set by the handler that opened the keyboard. Toggle
				// handlers also set it, but they never open the keyboard.
				switch(LastPressedButton) {
					case TextButtons.Deployment_Name: {
							// Empty input or an unchanged name is ignored.
							if(!String.IsNullOrEmpty(keyboard.InputString) &&
								!_CurrentlyVisibleDeployment.DeploymentURL.DeploymentName.Equals(keyboard.InputString)) {

								// The other three identifying values come from the field texts, so
								// the check tests the combination that would result.
								if(IsUniqueDeploymentInfo(keyboard.InputString, TextBoxButtons[(int)TextButtons.Deployment_Address].Text,
									TextBoxButtons[(int)TextButtons.Deployment_Database].Text,
									TextBoxButtons[(int)TextButtons.Deployment_Directory].Text)) {
									_CurrentlyVisibleDeployment.DeploymentURL.DeploymentName = keyboard.InputString;
									TextBoxButtons[(int)TextButtons.Deployment_Name].Text = keyboard.InputString;
								}
								else {
									_ErrorMessage.Text = "The Deployment Data entered is exactly like another. Cannot have duplicates.";
								}
								// The list is rebuilt whether or not the name was accepted, so the
								// rows show the stored names.
								PopulateButtonsAndData();
								ScrollToActiveDeployment();
							}
						}
						break;

					case TextButtons.Deployment_Database: {
							// Uniqueness is tested with the new database and the other three
							// current field values.
							if(IsUniqueDeploymentInfo(TextBoxButtons[(int)TextButtons.Deployment_Name].Text,
								TextBoxButtons[(int)TextButtons.Deployment_Address].Text, keyboard.InputString,
								TextBoxButtons[(int)TextButtons.Deployment_Directory].Text)) {
								TextBoxButtons[(int)TextButtons.Deployment_Database].Text = keyboard.InputString;
								var reloadList = false;

								// The list is rebuilt only when the name actually changed, because
								// each row carries the database name.
								if(_CurrentlyVisibleDeployment.DeploymentURL.DatabaseName != keyboard.InputString) {
									reloadList = true;
								}
								// Both URL and resource settings keep the same database name.
								_CurrentlyVisibleDeployment.DeploymentURL.DatabaseName = keyboard.InputString;
								_CurrentlyVisibleDeployment.DeploymentResources.DatabaseName = keyboard.InputString;

								if(reloadList) {
									PopulateButtonsAndData();
								}
							}
							else {
								_ErrorMessage.Text = "The Deployment Data entered is exactly like another. Cannot have duplicates.";
							}
						}
						break;

					case TextButtons.Deployment_Update_Interval: {
							// Accepts only a positive whole number of minutes. For example, "5" is
							// stored as "300000", while "0", "-3" or "1.5" are rejected.
							if(Int32.TryParse(keyboard.InputString, out int val) && val > 0) {
								TextBoxButtons[(int)TextButtons.Deployment_Update_Interval].Text = keyboard.InputString;
								// The field shows minutes and the model stores milliseconds.
								_CurrentlyVisibleDeployment.UpdateIntervalStr = (val * MilliSecondsPerMinute).ToString();
							}
							else {
								_ErrorMessage.Text = "Value entered for update interval is invalid. Must be greater than 0 and be a whole number.";
							}
						}
						break;

					case TextButtons.Deployment_Directory: {
							// Uniqueness is tested with the new directory and the other three
							// current field values.
							if(IsUniqueDeploymentInfo(TextBoxButtons[(int)TextButtons.Deployment_Name].Text,
								TextBoxButtons[(int)TextButtons.Deployment_Address].Text,
								TextBoxButtons[(int)TextButtons.Deployment_Database].Text, keyboard.InputString)) {
								TextBoxButtons[(int)TextButtons.Deployment_Directory].Text = keyboard.InputString;

								// Both URL and resource settings get the directory.
								_CurrentlyVisibleDeployment.DeploymentURL.ServiceDirectory = keyboard.InputString;
								_CurrentlyVisibleDeployment.DeploymentResources.ServiceDirectory = keyboard.InputString;
							}
							else {
								_ErrorMessage.Text = "The Deployment Data entered is exactly like another. Cannot have duplicates.";
							}
						}
						break;

					case TextButtons.Deployment_Address: {
							// Uniqueness is tested with the new address and the other three
							// current field values.
							if(IsUniqueDeploymentInfo(TextBoxButtons[(int)TextButtons.Deployment_Name].Text, keyboard.InputString,
								TextBoxButtons[(int)TextButtons.Deployment_Database].Text,
								TextBoxButtons[(int)TextButtons.Deployment_Directory].Text)) {
								TextBoxButtons[(int)TextButtons.Deployment_Address].Text = keyboard.InputString;
								// Both URL and resource settings get the address.
								_CurrentlyVisibleDeployment.DeploymentURL.ServerAddress = keyboard.InputString;
								_CurrentlyVisibleDeployment.DeploymentResources.ServerAddress = keyboard.InputString;
							}
							else {
								_ErrorMessage.Text = "The Deployment Data entered is exactly like another. Cannot have duplicates.";
							}
						}
						break;

					case TextButtons.Deployment_BasicAuthentication_Username: {
							// Stored as typed, with no validation; empty is allowed.
							var username = keyboard.InputString;
							TextBoxButtons[(int)TextButtons.Deployment_BasicAuthentication_Username].Text = username;
							_CurrentlyVisibleDeployment.User = username;
						}
						break;

					case TextButtons.Deployment_BasicAuthentication_Password: {
							var password = keyboard.InputString;
							// Empty or whitespace-only input is shown as typed.
							if(String.IsNullOrWhiteSpace(password)) {
								TextBoxButtons[(int)TextButtons.Deployment_BasicAuthentication_Password].Text = password;
							}
							else {
								// One star per character. For example, "abc" shows as "***".
								var hiddenPass = new StringBuilder();
								foreach(var item in password) {
									hiddenPass.Append('*');
								}
								TextBoxButtons[(int)TextButtons.Deployment_BasicAuthentication_Password].Text = hiddenPass.ToString();
							}
							// The model always receives the real input, including empty.
							_CurrentlyVisibleDeployment.Password = password;
						}
						break;

					// The key is not checked here; uniqueness and emptiness are checked on Done.
					case TextButtons.Parameter_Key: {
							TextBoxButtons[(int)TextButtons.Parameter_Key].Text = keyboard.InputString;
							if(_PairToEdit != null) {
								_PairToEdit.Key = keyboard.InputString;
							}
						}
						break;

					// Without a pair being edited, the input is discarded.
					case TextButtons.Parameter_Value: {
							if(_PairToEdit != null) {
								_PairToEdit.Value = keyboard.InputString;
								// The value is stored first and then encrypted in place. The field
								// shows only the mask.
								if(_PairToEdit.EncryptedValue) {
									TextBoxButtons[(int)TextButtons.Parameter_Value].Text = "****";
									_PairToEdit.EncryptValue();
								}
								else {
									TextBoxButtons[(int)TextButtons.Parameter_Value].Text = keyboard.InputString;
								}
							}
						}
						break;

					default:
						break;
				}

				// Every completed input re-marks the visible deployment as active and refreshes
				// the check icons and parameter rows.
				if(_SystemConfigCopy != null) {
					SetNewActiveDeployment(_CurrentlyVisibleDeployment);
				}
				// Cleared so a later callback with no matching field falls through to default.
				LastPressedButton = TextButtons.NULL;
			}
		}


		/// <summary>
		/// Chain method.
		/// Sets the _Currently active deployment to Active == true in the  list.
		/// </summary>
		/// <param name="activeDeployment"></param>
		private void SetNewActiveDeployment(DeploymentDataConfig activeDeployment) {
			// Clears every Active flag first, so at most one entry is active afterwards.
			foreach(var item in _SystemConfigCopy.CachedDeploymentData) {
				item.Active = false;
			}

			// If the active deployment is not in the copied dataset.
			if(!_SystemConfigCopy.CachedDeploymentData.Contains(activeDeployment)) {
				// Attempt to find it.
				var active = _SystemConfigCopy.CachedDeploymentData.Find(a => {
						// For an object not in the copy, the entry with the same name, database,
						// address and directory is activated. These comparisons count case, unlike
						// DeploymentsMatch.
						return a.DeploymentURL.DeploymentName.Equals(activeDeployment.DeploymentURL.DeploymentName) &&
							a.DeploymentURL.DatabaseName.Equals(activeDeployment.DeploymentURL.DatabaseName) &&
							a.DeploymentURL.ServerAddress.Equals(activeDeployment.DeploymentURL.ServerAddress) &&
							a.DeploymentURL.ServiceDirectory.Equals(activeDeployment.DeploymentURL.ServiceDirectory);
					});
				// If no entry matches, all entries stay inactive.
				if(active != null) {
					active.Active = true;
				}
			}
			else {
				// The usual path: the object is in the copy and is marked directly.
				activeDeployment.Active = true;
			}

			// Moves the check icon to the visible deployment.
			UpdateDeployList();
		}

		/// <summary>
		/// Update the main list element so it has the correct ticker visible.
		/// </summary>
		private void UpdateDeployList() {
			// Resets every row, then highlights the row whose ButtonID equals the visible
			// deployment's index in the copy, and rebuilds the parameter list.
			var list = _DeploymentList.GetAllNonHeaderDropDownItems();
			// With no visible deployment or no rows, only the parameter list is refreshed.
			if(_CurrentlyVisibleDeployment != null && list != null && list.Count > 0) {
				var loc = 0;
				// Finds the index by reference. If the object is not in the copy, loc ends at
				// Count.
				foreach(var item in _SystemConfigCopy.CachedDeploymentData) {
					if(item == _CurrentlyVisibleDeployment) {
						break;
					}
					loc++;
				}

				// Every row loses its check icon and highlight and is set to the up state.
				foreach(var item in list) {
					var temp = (AdvancedIconButton)item;
					temp.ToggleIconVisibility(false);
					temp.UpColor = Microsoft.Xna.Framework.Color.White;
					temp.Up();

				}

				// An index past the rows means no match, so no row is highlighted.
				if(loc < list.Count) {
					foreach(var item in list) {
						var icon = (AdvancedIconButton)item;
						// The row is matched by ButtonID rather than by position in the list.
						if(icon.ButtonID == loc.ToString()) {
							icon.ToggleIconVisibility(true);
							icon.UpColor = CustomColors.Light_Blue_Highlight;
							break;
						}
					}
				}
			}
			// Shows the visible deployment's pairs, or nothing when it is null.
			PopulateParameterList(_CurrentlyVisibleDeployment?.AdditionalParameters);
		}

		private void ScrollToActiveDeployment() {
			// Scrolls the deployment list to the first entry flagged Active, then refreshes the
			// check icons.
			var savedDataObject = _SystemConfigCopy.CachedDeploymentData.Find(a => a.Active.Equals(true));
			if(savedDataObject != null) {
				// The entry's index in the copy equals its row's ButtonID.
				var connIdx = _SystemConfigCopy.CachedDeploymentData.IndexOf(savedDataObject);
				var searchText = connIdx.ToString();

				AdvancedIconButton foundButton = null;

				// Searches the rows for that ID.
				foreach(var item in _DeploymentList.GetAllNonHeaderDropDownItems()) {
					var temp = (AdvancedIconButton)item;
					if(temp.ButtonID == searchText) {
						foundButton = temp;
						break;
					}
				}

				// The row is found, so it is scrolled into view with an offset of −3.
				if(foundButton != null) {
					_DeploymentList.SetTopItem(foundButton, -3);
				}
				else {
					// Without a matching row, the list scrolls by index instead.
					_DeploymentList.SetTopItem(connIdx);
				}
			}
			// Runs even when no entry is active.
			UpdateDeployList();
		}
		#endregion


		#region Menu Events

		/// <summary>
		/// Triggers when the menu is added to the active list for rendering.
		/// </summary>
		public override void Add() {
			// Each time the menu is added it starts from a fresh copy, discarding unsaved edits.
			ReloadSystemConfigAndButtons();
			base.Add();
		}

		/// <summary>
		/// Component Version of add.
		/// </summary>
		/// <returns></returns>
		public override bool AddComponent() {
			// Same reload as Add, for the component path.
			ReloadSystemConfigAndButtons();
			return base.AddComponent();
		}


		/// <summary>
		/// Component Version of add.
		/// </summary>
		/// <param name="parent"></param>
		/// <returns></returns>
		public override bool AddComponent(GameScreen parent) {
			// Same reload, for the component path with a parent.
			ReloadSystemConfigAndButtons();
			return base.AddComponent(parent);
		}

		/// <summary>
		/// Reload System Config and make sure all data is copied correctly to the backup copy that this menu works with.
		/// </summary>
		private void ReloadSystemConfigAndButtons() {
			// Discards any unsaved edits by fetching a new copy, records the symbol flag as the
			// new baseline, and rebuilds the whole menu.
			if(_ErrorMessage != null) {
				_ErrorMessage.Text = String.Empty;
			}

			// Base reset runs before the new copy is loaded.
			Reset();

			// The previous copy and every edit in it are dropped here.
			_SystemConfigCopy = SystemCfgHandler.GetNewWorkingCopy() as CommonShared.SystemConfig;

			if(_SystemConfigCopy != null) {
				// Later symbol-change checks compare against this value.
				_InitialDeploymentIconStatus = _SystemConfigCopy.DeploymentStatusIconEnabled;
			}

			// Rebuilds from the new copy, then scrolls to its active deployment.
			PopulateButtonsAndData();
			ScrollToActiveDeployment();
		}

		/// <summary>
		/// On HARD back button, triggers check if the saved copy has changed.
		/// IF hash changed, show warning dialog
		/// ELSE close.
		/// </summary>
		public override void OnBackButtonClicked() {
			// An open parameter edit is discarded first so the original pair is back in the list.
			if(_ActiveView == ActiveView.PARAMETER_DETAILS) {
				OnEditCancelPressed(Keys.Escape);
			}
			// CheckForChange compares the copy's hash with the stored one. A difference shows the
			// save/discard popup instead of leaving.
			if(SystemCfgHandler.CheckForChange(_SystemConfigCopy.GetSystemConfigHash())) {
				ShowExitWarning();
			}
			else {
				// No changes: the menu closes right away.
				Exited = true;
				_SelectionMade = false;
				GameInterface.NavigationManager.RemoveMenu(this);
			}
		}
		/// <summary>
		/// Triggers save / discard changed popup.
		/// </summary>
		private void ShowExitWarning() {
			// Only one warning exists at a time; the old one is hidden and disposed.
			if(_WarningDialog != null) {
				_WarningDialog.Visible = false;
				_WarningDialog.Dispose();
				_WarningDialog = null;
			}

			// The popup's buttons report their text to ExitCallback.
			_WarningDialog = PopupWindowHelper.CreateSaveDiscardWindow(this);
			_WarningDialog.Callback += ExitCallback;

			// This will force the loading of gui content.
			_WarningDialog.LoadContent();
			// Shown after LoadContent so its graphics are ready.
			_WarningDialog.Show();
		}

		/// <summary>
		/// Triggers with button press in save/discard window.
		/// </summary>
		/// <param name="btnText"></param>
		/// <param name="returnCode"></param>
		private void ExitCallback(string btnText, int returnCode) {
			// Handles the save/discard popup. "Save" saves and closes, "Discard" closes without
			// saving, and any other text leaves the menu open.
			_Log.DebugFormat("ExitCallback, Return Code: {0}, button Text {1}", returnCode, btnText);
			// Button texts are compared ignoring case.
			if(String.Compare(btnText, "Save", StringComparison.OrdinalIgnoreCase) == 0) {
				_Log.Debug("Save Deployment Changes");

				// Save data first.
				OnSavePressed(Keys.Enter);

				Exited = true;
				_SelectionMade = false;
				GameInterface.NavigationManager.RemoveMenu(this);
			}
			else if(String.Compare(btnText, "Discard", StringComparison.OrdinalIgnoreCase) == 0) {
				// Discard just closes the menu. The unsaved copy is dropped with it.
				_Log.Debug("Discard selected");
				Exited = true;
				_SelectionMade = false;
				GameInterface.NavigationManager.RemoveMenu(this);
			}
			else {
				// Any other button keeps the menu open.
				_Log.DebugFormat("Unknown return code: {0}", returnCode);
			}
		}

		/// <summary>
		/// Copies entries so that data can be saved easily into general data model.
		/// </summary>
		private void TransferRelevantSystemConfigInfo(CommonShared.SystemConfig fromSys) {
			// Hands the whole edited copy to SystemCfgHandler.UpdateDeploymentData.
			SystemCfgHandler.UpdateDeploymentData(fromSys);
		}

		/// <summary>
		/// Save Button Click Trigger
		/// 
		/// Triggers data models to update and a write out to file.
		/// 
		/// Only needed to trigger on save.
		/// </summary>
		/// <param name="X"></param>
		private void OnSavePressed(Keys X) {
			// Saving runs in a fixed order: transfer the copy, save, fetch a fresh copy, show a
			// toast, check the symbol flag, redeploy.
			if(_ErrorMessage != null) {
				_ErrorMessage.Text = String.Empty;
			}

			// The copy must be transferred before SaveAndNotifyChanges, or the save would not
			// include these edits.
			TransferRelevantSystemConfigInfo(_SystemConfigCopy);
			// Writes the configuration out and notifies listeners.
			SystemCfgHandler.SaveAndNotifyChanges();
			// A fresh copy makes later hash comparisons start from the saved state.
			_SystemConfigCopy = SystemCfgHandler.GetNewWorkingCopy() as CommonShared.SystemConfig;

			// A toast confirms the save to the user.
			GameInterface.MyInterface.ShowDataSavedToast();
			
			// Compares the flag in the fresh copy against the baseline from the last load or save.
			CheckDeploymentStatusSymbolChanged();

			// Every save ends with a redeploy of the active deployment.
			RedeployActiveDeployment();
		}

		/// <summary>
		/// Flash redeploy method
		/// </summary>
		/// <param name="X"></param>
		private void OnRedeployPressed(Keys X) {
			// Redeploys only when the copy matches the saved configuration. With unsaved edits, a
			// toast asks the user to save first.
			if(!SystemCfgHandler.CheckForChange(_SystemConfigCopy.GetSystemConfigHash())) {
				RedeployActiveDeployment();
				return;
			}
			// Skipped silently if no toast service was found.
			_ToastService?.ShowToast("Need to save first inorder to redeploy.", ZALVATROToastPosition.Bottom);
		}

		/// <summary>
		/// Compares the copied values vs the copied datasets and makes the local event trigger when changed.
		/// Only needed to call on save.
		/// </summary>
		private void CheckDeploymentStatusSymbolChanged() {
			// Raises DeploymentStatusSymbolChange only when the flag differs from the baseline.
			if(_SystemConfigCopy.DeploymentStatusIconEnabled != _InitialDeploymentIconStatus) {
				// The baseline is updated first, so the event fires once per actual change.
				_InitialDeploymentIconStatus = _SystemConfigCopy.DeploymentStatusIconEnabled;

				IMCPSystemEvent sysEvent;

				// Subscribe is used here to get the event handle, which is then triggered if one
				// came back.
				_Engine.RENRORIXSystemEventNotify.Subscribe("DeploymentStatusSymbolChange", out sysEvent);
				if(sysEvent != null) {
					sysEvent.TriggerEvent();
				}
			}
		}

		/// <summary>
		/// Creates a new deployment based upon if copyOfSelected is true or false.
		/// </summary>
		/// <param name="copyOfSelected"></param>
		private void CreateNewDeployment(bool copyOfSelected = false) {

			// Adds a deployment to the end of the copy. It is either blank or a deep copy of the
			// row whose duplicate option was pressed. Names get " - Copy" appended until they are
			// unique, and the new entry becomes visible and active.
			List<ScreenComponent> list = _DeploymentList.GetAllNonHeaderDropDownItems();
			// A null list counts as zero rows.
			var items = list?.Count ?? 0;
			bool noConfigsFound = false;
			string newName = "NEWPLAYER";

			// If the item is not found
			if(items <= 0) {
				copyOfSelected = false; // Set to false because duplicating is impossible
				noConfigsFound = true;  // Definately set to true as there are not entries.
			}

			// The name comes from the first row with a pressed option; otherwise it stays
			// "NEWPLAYER".
			if(list != null) {
				foreach(var item in list) {
					if(((AdvancedIconButton)item).WasOptionPressed()) {
						newName = ((AdvancedIconButton)item).Button_Text;
						break;
					}
				}
			}

			// Make sure name is unique
			var uniqueName = false;
			// Repeats until no entry has exactly this name. For example, with "NEWPLAYER" and
			// "NEWPLAYER - Copy" present, the result is "NEWPLAYER - Copy - Copy".
			while(!uniqueName) {
				uniqueName = true;
				foreach(var item in _SystemConfigCopy.CachedDeploymentData) {
					// Exact, case-sensitive comparison, unlike DeploymentsMatch.
					if(item.DeploymentURL.DeploymentName == newName) {
						uniqueName = false;
						newName = String.Format("{0} - Copy", newName);
						break;
					}
				}
			}

			// Create new DeploymentDataConfig with default data.
			var newConnection = new DeploymentDataConfig();
			// The new entry starts with default values apart from its name.
			newConnection.DeploymentURL.DeploymentName = newName;
			// Appended at the end, so its index equals the old count.
			_SystemConfigCopy.CachedDeploymentData.Add(newConnection);


			// Duplicate data from current item to new object
			if(copyOfSelected) {
				// Initialize this as null, it will be our indicator if the next section fails.
				DeploymentDataConfig origDepData = null;

				// The source row is found again, as the first row with a pressed option.
				var duplciateFromObject = _DeploymentList.GetAllNonHeaderDropDownItems().FirstOrDefault(a => {
					return (a is AdvancedIconButton && (a as AdvancedIconButton).WasOptionPressed());
				}) as AdvancedIconButton;

				// Without a source row, or with an unparsable or out-of-range ID, origDepData
				// stays null and the new entry stays blank.
				if(duplciateFromObject != null) {
					int temp = -1;
					if(int.TryParse(duplciateFromObject.ButtonID, out temp)) {
						if(temp < _SystemConfigCopy.CachedDeploymentData.Count) {
							origDepData = _SystemConfigCopy.CachedDeploymentData[temp];
						}
					}
				}

				// Copy all of the new data values.
				if(origDepData != null) {
					// The name checked above is replaced by the source name plus " - Copy". The
					// loop below makes it unique again.
					newConnection.DeploymentURL.DeploymentName = String.Format("{0} - Copy", origDepData.DeploymentURL.DeploymentName);
					newConnection.DeploymentURL.ServerAddress = origDepData.DeploymentURL.ServerAddress;
					newConnection.DeploymentURL.ServiceDirectory = origDepData.DeploymentURL.ServiceDirectory;
					newConnection.DeploymentURL.UriScheme = origDepData.DeploymentURL.UriScheme;
					newConnection.DeploymentURL.DatabaseName = origDepData.DeploymentURL.DatabaseName;

					newConnection.DeploymentResources.DatabaseName = origDepData.DeploymentResources.DatabaseName;
					newConnection.DeploymentResources.ServerAddress = origDepData.DeploymentResources.ServerAddress;
					newConnection.DeploymentResources.ServiceDirectory = origDepData.DeploymentResources.ServiceDirectory;
					newConnection.DeploymentResources.ResourcePage = origDepData.DeploymentResources.ResourcePage;
					newConnection.DeploymentResources.UriScheme = origDepData.DeploymentResources.UriScheme;

					// Pairs are recreated so the copy and the source do not share pair objects.
					foreach(var item in origDepData.AdditionalParameters) {
						// Really doing it this way to not get a reference of the original object.
						var temptemp = new ParameterPair(item.Key, item.Value);
						temptemp.EncryptedValue = item.EncryptedValue;
						newConnection.AdditionalParameters.Add(temptemp);
					}

					// Credentials are copied as stored.
					newConnection.User = origDepData.User;
					newConnection.Password = origDepData.Password;

					// The retrieval method is copied too.
					newConnection.RetrievalServerStr = origDepData.RetrievalServerStr;

					// Search for duplicates
					uniqueName = false;
					// Loops until a full pass finds no other entry equal on all four identifying
					// fields (ignoring case). Each match appends another " - Copy" to the name.
					while(!uniqueName) {
						uniqueName = true;
						foreach(var item in _SystemConfigCopy.CachedDeploymentData) {
							if(item != newConnection) {
								if(DeploymentsMatch(item, newConnection)) {
									uniqueName = false;
									newConnection.DeploymentURL.DeploymentName = String.Format("{0} - Copy", newConnection.DeploymentURL.DeploymentName);
								}
							}
						}
					}
				}
			}

			// Since we are dealing with a copy of the object, we need to use the UIUpdate functions to update the visible UI data properly.
			// This method starts a string of events that should do just that.
			PopulateButtonsAndData();
			// PopulateButtonsAndData selects the previously active entry, so the new one is
			// selected afterwards.
			_CurrentlyVisibleDeployment = newConnection;
			// With no previous rows, the first deployment is flagged active directly.
			if(noConfigsFound) {
				_CurrentlyVisibleDeployment.Active = true;
			}

			// Shows the new entry's values.
			SetVisibleData();
			// A large index points the list at its end, where the new row was appended.
			_DeploymentList.SetTopItem(10000);
			// Makes the new entry the only active one and moves the check icon.
			SetNewActiveDeployment(_CurrentlyVisibleDeployment);
			// Scrolls to the now-active new row.
			ScrollToActiveDeployment();
		}

		/// <summary>
		/// Sends off redeploy command to service.
		/// </summary>
		private void RedeployActiveDeployment() {
			// Delegates to SystemCfgHandler. Callers decide whether the copy must be saved first.
			SystemCfgHandler.RedeployActiveDeployment();
		}

		/// <summary>
		/// Compares various string variables to the ones stored within currently active DeploymentDataConfig and stored int the
		/// _SystemConfigCopy.CachedDeploymentData
		/// </summary>
		private bool IsUniqueDeploymentInfo(string deploymentName, string serverAddress, string databaseName, string serviceDirectory) {
			// Returns true unless another entry matches all four values ignoring case. A null
			// value counts as not unique, and a copy with at most one entry always counts as
			// unique.
			bool uniqueName = true;

			// With zero or one cached entry there is nothing to clash with.
			if(SystemCfgHandler != null && _SystemConfigCopy != null && _SystemConfigCopy.CachedDeploymentData.Count > 1) {
				// A null field text, for example from a null deployment value, counts as a clash.
				if(deploymentName == null || serverAddress == null || databaseName == null || serviceDirectory == null) {
					uniqueName = false;
				}
				else {
					// A temporary config holds the four values so DeploymentsMatch can compare
					// them.
					var newItem = new DeploymentDataConfig();
					newItem.DeploymentURL.DatabaseName = databaseName;
					newItem.DeploymentURL.DeploymentName = deploymentName;
					newItem.DeploymentURL.ServerAddress = serverAddress;
					newItem.DeploymentURL.ServiceDirectory = serviceDirectory;

					foreach(var item in _SystemConfigCopy.CachedDeploymentData) {
						// The visible deployment is skipped by reference, so an entry never
						// clashes with itself.
						if(_CurrentlyVisibleDeployment != item) {
							if(DeploymentsMatch(item, newItem)) {
								uniqueName = false;
								break;
							}
						}
					}
				}
			}
			// Unique unless a match was found above.
			return uniqueName;
		}


		/// <summary>
		/// Compares different variables to the ones stored within in currently active DeploymentDataConfig and stored into the
		/// _SystemConfigCopy.CachedDeploymentData.
		///  returns the location in the _SystemConfigCopy.CachedDeploymentData
		/// </summary>
		private int GetIntLocOfDeploymentFromList(DeploymentDataConfig data) {
			// Returns the index of the first entry whose name, address, database and directory
			// equal those of data exactly, or −1.
			var found = -1;
			var loc = 0;

			// With no handler or copy, the result is −1.
			if(SystemCfgHandler != null && _SystemConfigCopy != null) {
				foreach(var item in _SystemConfigCopy.CachedDeploymentData) {
					// Case-sensitive, unlike DeploymentsMatch.
					if(item.DeploymentURL.DeploymentName == data.DeploymentURL.DeploymentName &&
					   item.DeploymentURL.ServerAddress == data.DeploymentURL.ServerAddress &&
					   item.DeploymentURL.DatabaseName == data.DeploymentURL.DatabaseName &&
					   data.DeploymentURL.ServiceDirectory == item.DeploymentURL.ServiceDirectory) {
						found = loc;
						break;
					}
					loc++;
				}
			}
			return found;
		}

		/// <summary>
		/// Compares the values stored in each DeploymentDataConfig and returns true if a match is found.
		/// 
		/// This is used to detect duplicates in the list of DeploymentDataConfigs
		/// </summary>
		/// <param name="d1"></param>
		/// <param name="d2"></param>
		/// <returns></returns>
		private bool DeploymentsMatch(DeploymentDataConfig d1, DeploymentDataConfig d2) {
			// Two configs match when name, database, address and directory are all equal ignoring
			// case. For example, "Prod" and "prod" with the other fields equal count as
			// duplicates.
			bool isSame = false;
			if(d1.DeploymentURL.DeploymentName.Equals(d2.DeploymentURL.DeploymentName, StringComparison.OrdinalIgnoreCase) &&
				d1.DeploymentURL.DatabaseName.Equals(d2.DeploymentURL.DatabaseName, StringComparison.OrdinalIgnoreCase) &&
				d1.DeploymentURL.ServerAddress.Equals(d2.DeploymentURL.ServerAddress, StringComparison.OrdinalIgnoreCase) &&
				d1.DeploymentURL.ServiceDirectory.Equals(d2.DeploymentURL.ServiceDirectory, StringComparison.OrdinalIgnoreCase)) {
				isSame = true;
			}
			return isSame;
		}


		/// <summary>
		/// Triggers on button press.
		/// Enables or disables visibile deployment status symbol.
		/// </summary>
		/// <param name="a"></param>
		private void OnToggleSymbolPressed(Keys a) {
			if(_SystemConfigCopy != null) {
				// Changes only the copy. The DeploymentStatusSymbolChange event is raised when the
				// save runs.
				_SystemConfigCopy.DeploymentStatusIconEnabled = !_SystemConfigCopy.DeploymentStatusIconEnabled;
				AdjustDeploymentSymbolButton(_SystemConfigCopy.DeploymentStatusIconEnabled);
			}
		}


		/// <summary>
		/// Ajusts the button to present the current state.
		/// </summary>
		private void AdjustDeploymentSymbolButton(bool enabled = false) {
			// Shows the action the button will perform. While the symbol is enabled the button
			// offers to disable it; while disabled it offers to enable it.
			if(_ToggleDeploymentButton != null) {
				// Enabled: visible icon, blue, "DISABLE" text.
				if(enabled) {
					_ToggleDeploymentButton.SetUpButton("icon-visible.xnb", "DISABLE DEPLOYMENT STATUS SYMBOL",
						Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White, 0.5f, 10,
						new Vector4(10), IconButton.ContentAlignment.CenterLeft,
						CustomColors.Accent_Blue, CustomColors.Accent_Blue, true, true);
				}
				else {
					// Disabled: invisible icon, orange, "ENABLE" text.
					_ToggleDeploymentButton.SetUpButton("icon-invisible.xnb", "ENABLE DEPLOYMENT STATUS SYMBOL",
						Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White, 0.5f, 10,
						new Vector4(10), IconButton.ContentAlignment.CenterLeft,
						CustomColors.Accent_Orange, CustomColors.Accent_Orange, true, true);
				}
			}
		}

		#endregion


		/// <summary>
		/// Update Method.
		/// 
		/// Anything that needs to occur before draw should be put here.
		/// </summary>
		public override void Update(GameTime gameTime) {
            // WaitOne(0) checks the signal without blocking the frame.
            if(_SystemConfigUpdateEvent.Event.WaitOne(0))
            {
                // Reset clears the signal so one notification triggers one reload.
                _SystemConfigUpdateEvent.Event.Reset();
                // An external configuration change discards any unsaved edits in this menu.
                ReloadSystemConfigAndButtons();
            }
            // Base update always runs, after any reload.
            base.Update(gameTime);
		}

	}
}
