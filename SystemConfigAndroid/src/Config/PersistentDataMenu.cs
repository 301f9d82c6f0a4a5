/*
 * Lets the user view and edit the app's Android shared-preference entries. The entries appear as a
 * scrolling list of "key = value" buttons, and a second view holds an edit form with Name and
 * Value fields. Every add, edit, delete and clear changes only the working dictionary _NewList,
 * which is reread from the preferences each time the menu is added. Nothing is stored until Save:
 * it clears the stored preferences, writes every working entry as a string, commits, and notifies
 * the variable container for each old and new key. Keys in a fixed list are drawn in gray and
 * survive "Clear Non-System Data". Backing out of the main view with unsaved differences opens a
 * save/discard popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Common.Engine;
using Common.MenuCreation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using RENRORIX;
using RENRORIX.Component;
using RENRORIX.Contracts;
using ContentItem = RENRORIX.ContentItem;
using log4net;

namespace SystemConfig.Config
{
	/// <summary>
	/// Full-screen menu that blocks draw, input and update beneath it. Its components are split
	/// into a main view and an edit view, and only one of the two is visible at a time.
	/// </summary>
	public sealed class PersistentDataMenu : MenuBase
	{
		/// <summary>
		/// Told about every key written or removed by SavePersistentList, so that listeners can
		/// react to the new values.
		/// </summary>
		private readonly IVariableContainer _SystemVariableContainer;

		private PopupWindow _WarningDialog;

		/// <summary>
		/// Exactly two entries: index 0 is the Name/Key field and index 1 is the Value field. They
		/// are seeded with nulls so the constructor can assign them by index.
		/// </summary>
		private readonly List<InputFieldButton> _TextBoxButtons;

		private readonly List<ContentItem.TextComponent> _Lbls;

		/// <summary>
		/// Components shown only in the list view. SetActiveView toggles their Visible flags
		/// against _ViewEdit.
		/// </summary>
		private readonly List<ScreenComponent> _ViewMain;

		/// <summary>
		/// Components shown only in the edit form: both input fields, their labels, and the Done
		/// and Cancel buttons.
		/// </summary>
		private readonly List<ScreenComponent> _ViewEdit;

		private readonly ISharedPreferences _PreferencesManager;

		/// <summary>
		/// Recreated on every reload. It stays null when no preferences service was found, so every
		/// write through it is skipped.
		/// </summary>
		private ISharedPreferencesEditor _PreferencesEditor;

		/// <summary>
		/// Working copy of the key/value pairs that the menu edits. It is compared against the
		/// stored preferences to detect unsaved changes and is only written back on save.
		/// </summary>
		private IDictionary<string, object> _NewList;

		/// <summary>
		/// Starts at the enum default None, so the first SetActiveView(MenuViews.Main) really
		/// switches and sets visibility.
		/// </summary>
		private MenuViews _ActiveView;

		private readonly ScrollingDropDown _PersistentList;

		/// <summary>
		/// Size of one list row, copied from the scrolling list after it is set up. It sizes every
		/// entry button.
		/// </summary>
		private Vector2 _PeristentItemSize;

		private readonly IconButton _SaveButton;

		private readonly PanelScaler _MainPanel;

		private readonly PanelScaler _Legend;

		/// <summary>
		/// Key and value of the entry chosen by a tap or an option press. Edit and delete read
		/// them.
		/// </summary>
		private string _SelectedKey;

		private string _SelectedValue;

		private readonly VirtualKeyboard _Keyboard;

		/// <summary>
		/// Remembers which input field opened the virtual keyboard, so KeyBoardCallBack knows where
		/// to put the typed text.
		/// </summary>
		private Inputs _LastPressedButton;

		private readonly ContentItem.TextComponent _ErrorMessageLandscape;

		private readonly ContentItem.TextComponent _ErrorMessagePortrait;

		private readonly Color _SystemColor;

		private readonly Color _RegularColor;

		/// <summary>
		/// True while the edit form is adding a new entry rather than changing an existing one.
		/// Done, Cancel, Delete and the switch back to the main view reset it.
		/// </summary>
		private bool _WasNewCreated;

		/// <summary>
		/// Key name that the entry had when editing began. If the Name field ends up different,
		/// Done removes the entry stored under this name.
		/// </summary>
		private string _OldEditName;

		/// <summary>
		/// Keys treated as system data: they are drawn in _SystemColor and kept by "Clear
		/// Non-System Data". Matching is exact and case-sensitive.
		/// </summary>
		private readonly List<string> _KnownSystemKeys;

		public IconButton SelectedDataButton { get; private set; }

		/// <summary>
		/// Builds every component once, for a 1920x1080 design surface. Layout positions are then
		/// recomputed by CalculateRotatedPositions. The preference services are fetched last, and
		/// the data itself is only loaded when the menu is added.
		/// </summary>
		public PersistentDataMenu(IPluginServices serviceContainer, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel) : base(serviceContainer, parentScreen, contentManager, panel, "Persistent Data Menu", 1920, 1080, true)
		{
			_TextBoxButtons = new List<InputFieldButton>(2);

			_Lbls = new List<ContentItem.TextComponent>();

			_ViewMain = new List<ScreenComponent>();

			_ViewEdit = new List<ScreenComponent>();

			_LastPressedButton = Inputs.Null;

			_SystemColor = CustomColors.LightColor(CustomColors.Accent_Gray);

			_RegularColor = Color.White;

			_OldEditName = string.Empty;

			_KnownSystemKeys = new List<string>
			{
				"Exit_Code",
				"RequestedBasicPermissions",
				"INTERNAL_EXPANSION_LOADED_ONCE",
				"POP_TRANSACTION_ID",
				"Watchdog Enabled",
				"LAST_KNOWN_STORAGE_PREFERENCE"
			};
			MenuBackgroundColor = CustomColors.Background_Light;
			_CustomExitLogic = true;
			_Panel = new PanelScaler(_Engine, _ContentManager, (Scaler as PanelScaler), "Persistent Data List Config Menu", 1920, 1080);
			_Keyboard = new VirtualKeyboard(_Engine.MainAppScreen, _ContentManager, _Engine.MainAppScreen);
			_MainPanel = new PanelScaler(this, _ContentManager, panel, "Persistent Menu - Center Panel", 800, 680)
			{
				Depth = 0
			};
			_Legend = new PanelScaler(this, _ContentManager, panel, "Persistent Menu - Legend Panel", 400, 400);


			// Fill both slots so that _TextBoxButtons[0] and [1] can be assigned below; assigning
			// by index into an empty list would throw.
			for (int i = 0; i < 2; i++)
			{
				_TextBoxButtons.Add(null);
			}
			Vector2 headerSize = GameInterface.MainMenuHeader.GetHeaderSize(_InPortraitMode);
			// Places the Save button at the right edge of the header area, one margin in from the
			// side and one margin below the header.
			_SaveButton = new IconButton("SAVE", this, _ContentManager, panel, new Vector2(headerSize.X - StyleSettings.UtilityButton_Margin - StyleSettings.UtilityButton_Size.X, headerSize.Y + (float)StyleSettings.UtilityButton_Margin), StyleSettings.UtilityButton_Size.X, StyleSettings.UtilityButton_Size.Y, ButtonBase.OSButtonState.Pressed, ButtonBase.ButtonType.Null, GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture);

			_SaveButton.SetUpButton("icon-save.xnb", "SAVE", StyleSettings.UtilityButton_ContentColor, StyleSettings.UtilityButton_ContentColor, StyleSettings.UtilityButton_TextHeightScale, StyleSettings.UtilityButton_IconGap, StyleSettings.UtilityButton_Padding, IconButton.ContentAlignment.Centered, Color.White, StyleSettings.UtilityButton_DownColor, true);
			_SaveButton.OnButtonReleased = OnSavePressed;

			_ViewMain.Add(_SaveButton);
			_Lbls.Add(base.CreateNewLabel(_MainPanel, Vector2.Zero, 800, StyleSettings.Font_HeaderSize, "Persistent Data List", CenterMode.HORIZONTAL, CustomColors.Header_Color, true, false, true));
			_Lbls.Add(base.CreateNewLabel(_MainPanel, new Vector2(0f, StyleSettings.Font_HeaderSize), 800, StyleSettings.Font_SubHeaderSize, "Modify the list of persistent data values and keys. Some changes may require a restart.", CenterMode.HORIZONTAL, CustomColors.Sub_Header_Color, true, false, true));
			// The sub-header was added last, so Count - 1 is the sub-header and Count - 2 is the
			// title.
			_ViewMain.Add(_Lbls[_Lbls.Count - 1]);
			_ViewMain.Add(_Lbls[_Lbls.Count - 2]);


			Texture2D tx_newButton = RoundedRectangle.CreateBorderedRectangle(_Engine.GraphicsDevice, 110, 46, 2, 1, CustomColors.DarkenColor(CustomColors.Info), CustomColors.Info);
			IconButton myNewButton = new IconButton("New Data", this, _ContentManager, _MainPanel, new Vector2(690f, 0f), tx_newButton.Width, tx_newButton.Height, ButtonBase.OSButtonState.Pressed, ButtonBase.ButtonType.Null, tx_newButton, tx_newButton, tx_newButton, tx_newButton);

			myNewButton.SetUpButton("icon-plus.xnb", "NEW", Color.White, Color.White, 0.5f, 10, new Vector4(10), IconButton.ContentAlignment.Centered, Color.White, CustomColors.DarkenColor(Color.White), true);
			myNewButton.OnButtonReleased = OnCreateNewPressed;
			myNewButton.AddComponent(this);

			_ViewMain.Add(myNewButton);

			// The list sits 100 units below the panel top and is 574 high, so together with its
			// offset it nearly fills the 680-high center panel.
			_PersistentList = new ScrollingDropDown(this, contentManager, _MainPanel, new Vector2(0f, 100f), 800, 574, "Persistent Drop Down List", Depth);
			_PersistentList.SetUpScrollingList(50, CustomColors.Background_Light_Accent, CustomColors.Background_Light_Accent, CustomColors.DarkenColor(CustomColors.Background_Light_Accent), 2, 2, false, false, true, false);
			_PeristentItemSize = new Vector2(_PersistentList.ItemSize.X, _PersistentList.ItemSize.Y);
			_ViewMain.Add(_PersistentList);

			Texture2D tx_deleteButton = RoundedRectangle.CreateBorderedRectangle(_Engine.GraphicsDevice, 220, 46, 2, 1, CustomColors.DarkenColor(CustomColors.Warning), CustomColors.Warning);
			// The clear button is placed just under the list: its Y is the list's Y plus the list
			// height plus the large spacing. At X 580 and 220 wide, it ends at the panel's 800
			// right edge.
			IconButton _clearListButton = new IconButton("Clear Non-System Data", this, _ContentManager, _MainPanel, new Vector2(580f, _PersistentList.Position.Y + _PersistentList.Height + StyleSettings.General_Spacing_Large), 220, 46, ButtonBase.OSButtonState.Pressed, ButtonBase.ButtonType.Null, tx_deleteButton, tx_deleteButton, tx_deleteButton, tx_deleteButton);
			_clearListButton.SetUpButton("icon-trash.xnb", "Clear Non-System Data", Color.White, Color.White, 0.5f, 10, new Vector4(10), IconButton.ContentAlignment.Centered, Color.White, CustomColors.DarkenColor(Color.White), true);
			_clearListButton.OnButtonReleased = OnClearNonSystemData;
			_clearListButton.AddComponent(this);
			_ViewMain.Add(_clearListButton);
			
			// The edit form stacks downward from (200, 0). Each label sits at vector, its field
			// starts one sub-header height plus this gap lower, and vector then moves below that
			// field for the next row.
			int num = StyleSettings.Label_InputGap;
			Vector2 vector = new Vector2(200f, 0f);
			_Lbls.Add(base.CreateNewLabel(_MainPanel, vector, 400, StyleSettings.Font_SubHeaderSize, "Name/Key", CenterMode.LEFT, CustomColors.Label_Color, true, false, true));
			_TextBoxButtons[0] = new InputFieldButton(this, _ContentManager, _MainPanel, "Name", new Vector2(vector.X, vector.Y + StyleSettings.Font_SubHeaderSize + num), 400, StyleSettings.InputField_Height, _FontName, string.Empty, 1, StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.LEFT, Keys.None, "")
			{
				FontSize = StyleSettings.Font_SubHeaderSize
			};
			_TextBoxButtons[0].OnButtonReleased = OnEditNamePressed;
			vector = new Vector2(vector.X, _TextBoxButtons[0].Position.Y + (float)_TextBoxButtons[0].Height + (float)num);
			_ViewEdit.Add(_TextBoxButtons[0]);
			_ViewEdit.Add(_Lbls[_Lbls.Count - 1]);
			_Lbls.Add(base.CreateNewLabel(_MainPanel, vector, 400, StyleSettings.Font_SubHeaderSize, "Value", CenterMode.LEFT, CustomColors.Label_Color, true, false, true));
			_TextBoxButtons[1] = new InputFieldButton(this, _ContentManager, _MainPanel, "Value", new Vector2(vector.X, vector.Y + StyleSettings.Font_SubHeaderSize + num), 400, StyleSettings.InputField_Height, _FontName, string.Empty, 1, StyleSettings.Border_Radius, CustomColors.InputField_Border, CustomColors.InputField_Background, CustomColors.InputField_Font, CenterMode.LEFT, Keys.None, "")
			{
				FontSize = StyleSettings.Font_SubHeaderSize
			};
			_TextBoxButtons[1].OnButtonReleased = OnEditValuePressed;
			vector = new Vector2(vector.X, _TextBoxButtons[1].Position.Y + (float)_TextBoxButtons[1].Height + (float)num);
			_ViewEdit.Add(_TextBoxButtons[1]);
			_ViewEdit.Add(_Lbls[_Lbls.Count - 1]);


			Texture2D tx_doneButton = RoundedRectangle.CreateBorderedRectangle(_Engine.GraphicsDevice, 110, 46, 2, 1, CustomColors.DarkenColor(CustomColors.Success), CustomColors.Success);
			IconButton myDoneButton = new IconButton("Edit Done", this, _ContentManager, _MainPanel, vector, 110, 46, ButtonBase.OSButtonState.Pressed, ButtonBase.ButtonType.Null, tx_doneButton, tx_doneButton, tx_doneButton, tx_doneButton);

			myDoneButton.SetUpButton("icon-check.xnb", "DONE", Color.White, Color.White, 0.5f, 10, new Vector4(10), IconButton.ContentAlignment.Centered, Color.White, CustomColors.DarkenColor(Color.White), true);
			myDoneButton.OnButtonReleased = OnEditDonePressed;
			myDoneButton.AddComponent(this);

			_ViewEdit.Add(myDoneButton);

			// Puts Cancel on the same row as Done. With an 800-wide panel this is 800 - 200 - 110
			// = 490, so Cancel's right edge lines up with the 400-wide fields that start at 200.
			vector.X = _MainPanel.Width - 200 - tx_newButton.Width;

			Texture2D tx_cancelButton = RoundedRectangle.CreateBorderedRectangle(_Engine.GraphicsDevice, 110, 46, 2, 1, CustomColors.DarkenColor(CustomColors.Accent_Orange), CustomColors.Accent_Orange);
			IconButton myCancelButton = new IconButton("Edit Cancel", this, _ContentManager, _MainPanel, vector, 110, 46, ButtonBase.OSButtonState.Pressed, ButtonBase.ButtonType.Null, tx_cancelButton, tx_cancelButton, tx_cancelButton, tx_cancelButton);

			myCancelButton.SetUpButton("icon-plus.xnb", "CANCEL", Color.White, Color.White, 0.5f, 10, new Vector4(10), IconButton.ContentAlignment.Centered, Color.White, CustomColors.DarkenColor(Color.White), true);
			// The plus icon turned 45 degrees reads as a cross.
			myCancelButton.SetIconRotation((float)Math.PI / 4);
			myCancelButton.OnButtonReleased = OnEditCancelPressed;
			myCancelButton.AddComponent(this);

			_ViewEdit.Add(myCancelButton);

			// One error label per orientation, placed at the bottom edge: 1016 + 64 = 1080 for
			// landscape and 1792 + 128 = 1920 for portrait. CalculateRotatedPositions shows only
			// the one that matches.
			_ErrorMessageLandscape = CreateNewLabel(new Vector2(0f, 1016f), 1920, 64, "", CenterMode.VERTICAL, Color.Red, true, false, true);
			_ErrorMessagePortrait = CreateNewLabel(new Vector2(0f, 1792f), 1080, 128, "", CenterMode.VERTICAL, Color.Red, true, true, false);

			vector = Vector2.Zero;
			_Lbls.Add(base.CreateNewLabel(_Legend, vector, 500, StyleSettings.Font_HeaderSize, "Color Key", CenterMode.LEFT, CustomColors.Label_Color, true, true, false));
			vector = new Vector2(vector.X, vector.Y + _Lbls[_Lbls.Count - 1].Height + StyleSettings.Label_InputGap);
			_ViewMain.Add(_Lbls[_Lbls.Count - 1]);
			_Lbls.Add(base.CreateNewLabel(_Legend, vector, 500, 35, "System Data", CenterMode.LEFT, _SystemColor, true, true, false));
			_ViewMain.Add(_Lbls[_Lbls.Count - 1]);

			// Runs after both fields exist, so neither slot is still null here.
			foreach (InputFieldButton inputFieldButton in _TextBoxButtons)
			{
				inputFieldButton.FocusHighlight = false;
				inputFieldButton.AddComponent(this);
			}

			Visible = true;
			Initialized = true;
			// Layout only happens when forced and already initialized, so it is called after
			// Initialized is set.
			CalculateRotatedPositions(_InPortraitMode, true);
			BlocksDraw = true;
			BlocksInput = true;
			BlocksUpdate = true;
			SetActiveView(MenuViews.Main);
			_PersistentList.AddComponent();
			// If the preferences service is missing, both the editor and the later _NewList stay
			// null, and the list simply stays empty.
			_PreferencesManager = _PluginServices.GlobalServiceContainer.GetService<ISharedPreferences>();
			_PreferencesEditor = _PreferencesManager?.Edit();
			_SystemVariableContainer = _PluginServices.GlobalServiceContainer.GetService<IVariableContainer>();
		}

		/// <summary>
		/// Lays out for the current orientation. It only repositions anything when force is set and
		/// the menu is initialized; the base call always runs. For a width of 1920 in landscape,
		/// the center panel's X is 960 - 400 = 560 and it is raised 100 units, and the legend sits
		/// to its right, level with the top of the list. In portrait, the legend goes below the
		/// panel instead.
		/// </summary>
		public override void CalculateRotatedPositions(bool portraitMode, bool force)
		{
			_InPortraitMode = portraitMode;
			if (force && _Initialized)
			{
				int num = Size_LandScape.X;
				if (_InPortraitMode)
				{
					num = Size_Portrait.X;
				}
				int num2 = (int)GameInterface.MainMenuHeader.GetHeaderSize(_InPortraitMode).Y;
				_SaveButton.Position = new Vector2((float)(num - StyleSettings.UtilityButton_Margin - StyleSettings.UtilityButton_Size.X), (float)(num2 + StyleSettings.UtilityButton_Margin));
				_MainPanel.Position = new Vector2((float)(num / 2 - _MainPanel.Width / 2), (float)StyleSettings.Panel_TopPosition);
				_ErrorMessageLandscape.Visible = !InPortraitMode;
				_ErrorMessagePortrait.Visible = InPortraitMode;
				if (!InPortraitMode)
				{
					_MainPanel.Position = new Vector2((float)(num / 2 - _MainPanel.Width / 2), (float)(StyleSettings.Panel_TopPosition - 100));
					_Legend.Position = new Vector2(_MainPanel.Position.X + _MainPanel.Width + StyleSettings.Label_InputGap, _MainPanel.Position.Y + _PersistentList.Position.Y);
				}
				else
				{
					_Legend.Position = new Vector2(_MainPanel.Position.X, _MainPanel.Position.Y + _MainPanel.Height + StyleSettings.General_Spacing_Large);
				}
			}
			base.CalculateRotatedPositions(_InPortraitMode, force);
		}

		/// <summary>
		/// Each way of putting the menu on screen first reloads the data, so the list always starts
		/// from what is currently stored.
		/// </summary>
		public override void Add()
		{
			ReloadPersistentDataAndButtons();
			base.Add();
		}

		public override bool AddComponent()
		{
			ReloadPersistentDataAndButtons();
			return base.AddComponent();
		}

		public override bool AddComponent(GameScreen parent)
		{
			ReloadPersistentDataAndButtons();
			return base.AddComponent(parent);
		}

		/// <summary>
		/// Resets the base menu, takes a fresh editor, rereads all stored preferences into
		/// _NewList, rebuilds the list buttons and returns to the main view, so any unsaved working
		/// edits are dropped.
		/// </summary>
		private void ReloadPersistentDataAndButtons()
		{
			Reset();
			_PreferencesEditor = _PreferencesManager?.Edit();
			_NewList = _PreferencesManager?.All;
			SetUpPersistentDataItems();
			SetActiveView(MenuViews.Main);
		}

		public override bool LoadContent()
		{
			Initialized = true;
			return base.LoadContent();
		}

		/// <summary>
		/// In the edit view, Back acts as Cancel. In the main view it either asks to save or
		/// discard when there are unsaved differences, or removes the menu right away.
		/// </summary>
		public override void OnBackButtonClicked()
		{
			if (_ActiveView == MenuViews.Main)
			{
				if (CheckPersistentDataForChanges())
				{
					ShowExitWarning();
					return;
				}
				Exited = true;
				_SelectionMade = false;
				GameInterface.NavigationManager.RemoveMenu(this, false);
				return;
			}
			else
			{
				// The key argument is ignored by the cancel handler.
				OnEditCancelPressed(Keys.A);
			}
		}

		/// <summary>
		/// Scales the font to 80% of the label height, so for example the 64-high landscape error
		/// label gets a 51.2 font size.
		/// </summary>
		protected override ContentItem.TextComponent CreateNewLabel(Vector2 position, int width, int height, string text, CenterMode alignment, Color fontcolor, bool visible = true, bool wordWrap = true, bool bold = false)
		{
			ContentItem.TextComponent result = base.CreateNewLabel(position, width, height, text, alignment, fontcolor, visible, wordWrap, bold);
			result.FontSize = (float)height * 0.8f;
			return result;
		}

		/// <summary>
		/// Rebuilds every list row from _NewList in key order. A null value is shown as empty text.
		/// When _NewList is null, the existing rows are left in place.
		/// </summary>
		private void SetUpPersistentDataItems()
		{
			if (_NewList != null)
			{
				_PersistentList.ClearDropDownItems();
				foreach (string text in _NewList.Keys)
				{
					CreatePersistentDataItem(text, _NewList[text] != null ? _NewList[text].ToString() : string.Empty);
				}
			}
		}

		/// <summary>
		/// Creates one row whose ButtonID is the key and whose text is "key = value". The pencil
		/// and trash options route to the edit and delete handlers. Empty or null keys get no row.
		/// </summary>
		private void CreatePersistentDataItem(string key, string val)
		{
			if (!string.IsNullOrEmpty(key))
			{
				bool flag = _KnownSystemKeys.Contains(key);
				string text = string.Format("{0} = {1}", key, val);
				AdvancedIconButton advancedIconButton = new AdvancedIconButton(key, _PersistentList, _ContentManager, _PersistentList, Vector2.Zero, (int)_PeristentItemSize.X, (int)_PeristentItemSize.Y, ButtonBase.ButtonType.Null, ButtonBase.OSButtonState.Pressed, null, null, null, null)
				{
					Depth = Depth
				};
				advancedIconButton.OnButtonReleased += OnPersistentDataPressed;
				Color color = flag ? _SystemColor : _RegularColor;
				advancedIconButton.SetUpButton(string.Empty, text, CustomColors.Text_Main_Dark, CustomColors.Text_Main_Dark, 0.5f, 10, new Vector4(13), IconButton.ContentAlignment.Left, color, CustomColors.DarkenColor(color), false, true);
				advancedIconButton.SetUpAdvancedIconButton(new Vector4(8), Color.White, CustomColors.Background_Light_Accent, CustomColors.Background_Light_Accent, CustomColors.Background_Light, 8);
				advancedIconButton.AddOptionToOptions(key, "icon-pencil.xnb", OnEditPressed);
				advancedIconButton.AddOptionToOptions(key, "icon-trash.xnb", OnDeletePressed);
				_PersistentList.AddItem(advancedIconButton);
			}
		}

		/// <summary>
		/// Finds the row whose ButtonID equals key and records its button, key and current value. A
		/// null key leaves the selection as it is. If no row matches, SelectedDataButton ends up
		/// null while _SelectedKey and _SelectedValue keep their earlier values.
		/// </summary>
		private void SetSelectedPersistentData(string key)
		{
			if (key != null)
			{
				SelectedDataButton = null;
				foreach (IconButton iconButton in _PersistentList.GetAllNonHeaderDropDownItems())
				{
					if (iconButton.ButtonID == key)
					{
						SelectedDataButton = iconButton;
						_SelectedKey = key;
						_SelectedValue = _NewList[key].ToString();
						break;
					}
				}
			}
		}

		/// <summary>
		/// Does nothing when the view is already active. Otherwise it hides one component group and
		/// shows the other. Entering the main view also clears the new-entry flag.
		/// </summary>
		private void SetActiveView(MenuViews menuView)
		{
			if (_ActiveView != menuView)
			{
				_ActiveView = menuView;
				switch (menuView)
				{
				case MenuViews.Main:
					foreach (ScreenComponent screenComponent in _ViewEdit)
					{
						screenComponent.Visible = false;
					}
					foreach (ScreenComponent screenComponent2 in _ViewMain)
					{
						screenComponent2.Visible = true;
					}
					SetSelectedPersistentData(null);
					_WasNewCreated = false;
					break;
				case MenuViews.Edit:
					foreach (ScreenComponent screenComponent3 in _ViewEdit)
					{
						screenComponent3.Visible = true;
					}
					foreach (ScreenComponent screenComponent4 in _ViewMain)
					{
						screenComponent4.Visible = false;
					}
					break;
				}
			}
		}

		/// <summary>
		/// Disposes any earlier popup so that only one save/discard window exists. ExitCallback
		/// receives the button the user picked.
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
			_WarningDialog.Callback += ExitCallback;
			_WarningDialog.LoadContent();
			_WarningDialog.Show();
		}

		/// <summary>
		/// Collects the stored keys before clearing them, so listeners can be told about entries
		/// that were removed. Every working entry is then written as a string and committed once.
		/// For example, a stored integer 3 comes back as "3". A key that is both removed and
		/// rewritten is notified twice, once before and once after the commit.
		/// </summary>
		private void SavePersistentList()
		{
			if (_NewList != null)
			{
				List<string> list = new List<string>();
				foreach (KeyValuePair<string, object> keyValuePair in _PreferencesManager.All)
				{
					list.Add(keyValuePair.Key);
				}
				_PreferencesEditor?.Clear();
				foreach (string property in list)
				{
					_SystemVariableContainer.TriggerVariableChange(property, null);
				}
				List<string> list2 = new List<string>();
				foreach (string text in _NewList.Keys)
				{
					_PreferencesEditor?.PutString(text, _NewList[text].ToString());
					list2.Add(text);
				}
				_PreferencesEditor?.Commit();
				foreach (string property2 in list2)
				{
					_SystemVariableContainer.TriggerVariableChange(property2, null);
				}
				ReloadPersistentDataAndButtons();
			}
		}

		/// <summary>
		/// Reports a change when the entry counts differ, or when a stored key is missing from
		/// _NewList or its value text differs. The comparison ignores case, so "True" and "true"
		/// count as equal. It returns false when either side is null.
		/// </summary>
		private bool CheckPersistentDataForChanges()
		{
			bool result = false;
			if (_PreferencesManager != null && _NewList != null)
			{
				if (_PreferencesManager.All.Count != _NewList.Count)
				{
					result = true;
				}
				else
				{
					foreach (string key in _PreferencesManager.All.Keys)
					{
						if (_NewList.ContainsKey(key))
						{
							if (string.Compare(_NewList[key].ToString(), _PreferencesManager.All[key].ToString(), StringComparison.CurrentCultureIgnoreCase) == 0)
							{
								continue;
							}
							result = true;
							break;
						}
						else
						{
							result = true;
							break;
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Chooses by button text, ignoring case. Save stores the data and then closes the menu;
		/// Discard just closes it. Any other text is only logged and the menu stays open.
		/// </summary>
		private void ExitCallback(string btnText, int returnCode)
		{
			_Log.DebugFormat("ExitCallback, Return Code: {0}, button Text {1}", returnCode, btnText);
			if (string.Compare(btnText, "Save", StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				_Log.Debug("Save persistent data");
				OnSavePressed(Keys.Enter);
				Exited = true;
				_SelectionMade = false;
				GameInterface.NavigationManager.RemoveMenu(this, false);
				return;
			}
			if (string.Compare(btnText, "Discard", StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				_Log.Debug("Cancel selected");
				Exited = true;
				_SelectionMade = false;
				GameInterface.NavigationManager.RemoveMenu(this, false);
				return;
			}
			_Log.DebugFormat("Unknown return code: {0}", returnCode);
		}

		/// <summary>
		/// The keys to remove are collected first, because removing from the dictionary while
		/// enumerating its Keys would break the enumeration. The list is rebuilt even when nothing
		/// was removed.
		/// </summary>
		private void DeletePersistentEntries(bool deleteSystemEntriesToo = false)
		{
			if (_NewList != null && _NewList.Count > 0)
			{
				if (deleteSystemEntriesToo)
				{
					_NewList.Clear();
				}
				else
				{
					List<string> list = new List<string>();
					foreach (string text in _NewList.Keys)
					{
						if (!_KnownSystemKeys.Contains(text))
						{
							list.Add(text);
						}
					}
					foreach (string key in list)
					{
						_NewList.Remove(key);
					}
				}
			}
			SetUpPersistentDataItems();
		}

		private void OnClearNonSystemData(Keys key)
		{
			DeletePersistentEntries(false);
		}

		/// <summary>
		/// With no differences from stored data, nothing is written and no toast is shown.
		/// </summary>
		private void OnSavePressed(Keys key)
		{
			if (!CheckPersistentDataForChanges())
			{
				return;
			}
			SavePersistentList();
			GameInterface.MyInterface.ShowDataSavedToast();
			ReloadPersistentDataAndButtons();
		}

		/// <summary>
		/// Handles two cases. For a new entry, it opens the form blank with the name editable. For
		/// an existing entry, it selects the row whose pencil was pressed, fills both fields, and
		/// locks the name. With no selection, it stays in the main view and shows an error.
		/// </summary>
		private void OnEditPressed(Keys key)
		{
			SetErrorText(string.Empty);
			if (_WasNewCreated)
			{
				_TextBoxButtons[0].Text = string.Empty;
				_TextBoxButtons[1].Text = string.Empty;
				_TextBoxButtons[0].SetInputEnabled(true);
				SetActiveView(MenuViews.Edit);
				return;
			}
			foreach (AdvancedIconButton advancedIconButton in _PersistentList.GetAllNonHeaderDropDownItems())
			{
				if (advancedIconButton.WasOptionPressed())
				{
					SetSelectedPersistentData(advancedIconButton.ButtonID);
					break;
				}
			}
			if (!string.IsNullOrEmpty(_SelectedKey))
			{
				_TextBoxButtons[0].Text = _SelectedKey;
				_OldEditName = _SelectedKey;
				_TextBoxButtons[0].SetInputEnabled(false);
				_TextBoxButtons[1].Text = _SelectedValue;
				SetActiveView(MenuViews.Edit);
				return;
			}
			SetErrorText("Must select a plugin to edit.");
		}

		/// <summary>
		/// Sets the new-entry flag before reusing the edit path, so OnEditPressed opens a blank
		/// form. The key argument is not used.
		/// </summary>
		private void OnCreateNewPressed(Keys key)
		{
			SetErrorText(string.Empty);
			_WasNewCreated = true;
			OnEditPressed(Keys.K);
		}

		/// <summary>
		/// Opens the virtual keyboard prefilled with the current value. KeyBoardCallBack later
		/// writes the result into the Value field.
		/// </summary>
		private void OnEditValuePressed(Keys key)
		{
			SetErrorText(string.Empty);
			string inputValue = _TextBoxButtons[1].Text;
			_LastPressedButton = Inputs.Value;
			if (_Keyboard.ShowKeyBoard(KeyBoardCallBack, _TextBoxButtons[1], _TextBoxButtons[1], "Value", "Enter the value of the key.", inputValue, "", KeyboardTypes.Empty, 0f))
			{
				BlocksInput = true;
			}
		}

		/// <summary>
		/// The current text becomes _OldEditName, so a later Done treats a changed name as a rename
		/// of this key.
		/// </summary>
		private void OnEditNamePressed(Keys key)
		{
			SetErrorText(string.Empty);
			string inputValue = _TextBoxButtons[0].Text;
			_LastPressedButton = Inputs.Name;
			_OldEditName = inputValue;
			if (_Keyboard.ShowKeyBoard(KeyBoardCallBack, _TextBoxButtons[0], _TextBoxButtons[0], "Set Key Name", "Enter the key", inputValue, "", KeyboardTypes.Empty, 0f))
			{
				BlocksInput = true;
			}
		}

		/// <summary>
		/// A plain tap on a row selects it by finding the row whose release trigger is set.
		/// </summary>
		private void OnPersistentDataPressed(Keys key)
		{
			foreach (IconButton iconButton in _PersistentList.GetAllNonHeaderDropDownItems())
			{
				if (iconButton.ReleaseTrigger)
				{
					SetSelectedPersistentData(iconButton.ButtonID);
					break;
				}
			}
		}

		/// <summary>
		/// Validates before changing anything. The key must not be empty, and a new key must not
		/// already exist. For an existing entry whose name changed, the old key is removed first,
		/// so renaming "A" to "B" leaves only "B" with the form's value. On success, the list is
		/// rebuilt, the selection is cleared, and the list scrolls to the top.
		/// </summary>
		private void OnEditDonePressed(Keys key)
		{
			SetErrorText(string.Empty);
			string text = _TextBoxButtons[0].Text;
			string text2 = _TextBoxButtons[1].Text;
			bool flag = false;
			if (string.IsNullOrEmpty(text))
			{
				flag = true;
				SetErrorText("Persistent Data must have a Key value.");
			}
			else if (_WasNewCreated)
			{
				if (_NewList != null && _NewList.ContainsKey(text))
				{
					flag = true;
					SetErrorText("A key/value pair with this name already exists.");
				}
			}
			else if (!string.Equals(_OldEditName, text) && _NewList.ContainsKey(_OldEditName))
			{
				_NewList.Remove(_OldEditName);
			}
			// On a validation error the edit view stays open with the message, and the new-entry
			// flag is kept so a retry is still checked as a new entry.
			if (!flag)
			{
				if (_WasNewCreated)
				{
					if (_NewList != null)
					{
						_NewList.Add(text, text2);
					}
				}
				else if (_NewList != null && _NewList.ContainsKey(text))
				{
					_NewList[text] = text2;
				}
				else if (_NewList != null)
				{
					_NewList.Add(text, text2);
				}
				SetUpPersistentDataItems();
				_SelectedKey = string.Empty;
				_SelectedValue = string.Empty;
				SelectedDataButton = null;
				_PersistentList.SetTopItem(0);
				SetActiveView(MenuViews.Main);
				SetErrorText(string.Empty);
				_WasNewCreated = false;
			}
		}

		/// <summary>
		/// Drops whatever was typed in the form, since nothing from the fields has touched
		/// _NewList, and returns to the main view.
		/// </summary>
		private void OnEditCancelPressed(Keys key)
		{
			_SelectedKey = string.Empty;
			_SelectedValue = string.Empty;
			SelectedDataButton = null;
			SetUpPersistentDataItems();
			SetErrorText(string.Empty);
			SetActiveView(MenuViews.Main);
			_WasNewCreated = false;
		}

		/// <summary>
		/// Selects the row whose trash option was pressed and removes its key from _NewList. The
		/// scroll position is saved before the rebuild and restored after it.
		/// </summary>
		private void OnDeletePressed(Keys key)
		{
			SetErrorText(string.Empty);
			foreach (AdvancedIconButton advancedIconButton in _PersistentList.GetAllNonHeaderDropDownItems())
			{
				if (advancedIconButton.WasOptionPressed())
				{
					SetSelectedPersistentData(advancedIconButton.ButtonID);
					break;
				}
			}
			if (_NewList.ContainsKey(_SelectedKey))
			{
				_NewList.Remove(_SelectedKey);
			}
			// Read before the rebuild, because rebuilding clears and re-adds every row.
			int topMostItemIndex = _PersistentList.TopMostItemIndex;
			SetUpPersistentDataItems();
			_PersistentList.SetTopItem(topMostItemIndex);
			SetActiveView(MenuViews.Main);
			_WasNewCreated = false;
		}

		/// <summary>
		/// Hides the keyboard, then copies its text into the field that opened it. An empty name is
		/// rejected with an error and the field keeps its old text. A value may be empty.
		/// </summary>
		private void KeyBoardCallBack()
		{
			_Keyboard.HideKeyBoard();
			string inputString = _Keyboard.InputString;
			switch (_LastPressedButton)
			{
			case Inputs.Name:
				if (!string.IsNullOrEmpty(_Keyboard.InputString))
				{
					_TextBoxButtons[0].Text = inputString;
				}
				else
				{
					SetErrorText("Key cannot be empty.");
				}
				break;
			case Inputs.Value:
				_TextBoxButtons[1].Text = inputString;
				break;
			}
			_LastPressedButton = Inputs.Null;
		}

		/// <summary>
		/// Sets both labels, because CalculateRotatedPositions decides which one is visible.
		/// </summary>
		private void SetErrorText(string txt)
		{
			_ErrorMessageLandscape.Text = txt;
			_ErrorMessagePortrait.Text = txt;
		}

		/// <summary>
		/// Null means no field is waiting for keyboard input.
		/// </summary>
		private enum Inputs
		{
			Null = -1,
			Name,
			Value,
			Totaltextbuttons
		}

		/// <summary>
		/// None is never chosen on purpose. As the default, it makes the first switch to Main take
		/// effect.
		/// </summary>
		private enum MenuViews
		{
			None,
			Main,
			Edit
		}
	}
}
