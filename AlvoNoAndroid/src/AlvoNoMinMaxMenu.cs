/*
 * A full-screen menu for editing a minimum and a maximum money amount, each with an on/off flag,
 * using a pin pad for digit entry. The constructor builds the buttons, labels and pin pad, reads
 * the current values from the IMinMax service, and keeps a copy of them as the "old" snapshot.
 * Each time the menu is added it takes a fresh system config working copy and reloads the values.
 * The Min/Max buttons choose which amount the pin pad's Enter writes. Save pushes the values to
 * both the service and the config copy and refreshes the snapshot. Back compares the values
 * against that snapshot to decide whether to offer a save/discard prompt.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using RENRORIX;
using RENRORIX.Component;
using static RENRORIX.Component.ButtonBase;
using RENRORIX.ContentItem;

using RENRORIX.Contracts;

using CommonShared;
using Common.Engine;
using Common.MenuCreation;
using Microsoft.Xna.Framework.Audio;

namespace AlvoNo
{
	/// <summary>
	/// Menu for configuring the minimum and maximum values.
	/// </summary>
	public class AlvoNoMinMaxMenu : MenuBase
	{
		/// <summary>
		/// Min and Max act as a two-way selector: OnEnterBtn writes the pin pad value into
		/// whichever of the two is in the DOWN state.
		/// </summary>
		private IconButton _MinButton;
		private IconButton _MinEnableButton;
		private IconButton _MinDisableButton;

		private IconButton _MaxButton;
		private IconButton _MaxEnableButton;
		private IconButton _MaxDisableButton;

        private TextComponent _MinMsg;
        private TextComponent _MaxMsg;

		/// <summary>
		/// Snapshot of the flags and amounts as last loaded or saved; OnBackButtonClicked compares
		/// the live fields against it to detect unsaved edits.
		/// </summary>
		private bool _OldMinEnabled;
		private bool _OldMaxEnable;
		private uint _OldMinValue;
		private uint _OldMaxValue;

		/// <summary>
		/// The _ min max
		/// </summary>
		protected bool
			_MinEnable,
			_MaxEnable;
			
		/// <summary>
		/// The _ min max value
		/// </summary>
		protected uint
			_MinValue,
			_MaxValue;
		
		/// <summary>
		/// Service that supplies the stored min/max data in PopulateData and receives it in
		/// OnSavePressed; when it is null, nothing can be saved.
		/// </summary>
		private IMinMax _IMinMax;
		/// <summary>
		/// Working copy of the system config; its MinMaxData gets the same values as the service on
		/// save, before SaveAndNotifyChanges is called.
		/// </summary>
		private SystemConfig _SystemConfigCopy;

		/// <summary>
		/// Initial header size used only for the Save button's first position; the layout pass
		/// replaces it with GetHeaderSize for the current orientation.
		/// </summary>
		private Microsoft.Xna.Framework.Vector2 _headerSize = new Microsoft.Xna.Framework.Vector2(1920, 250);

		/// <summary>
		/// At most one save/discard dialog is kept; ShowExitWarning disposes any previous one
		/// before creating another.
		/// </summary>
		private PopupWindow _WarningDialog;
		private IconButton _SaveButton;
		private IDataStore _DataStore;

		protected MinMaxPinPad _PinPad;

        /// <summary>
        /// Hint line under the pin pad telling the user which amount Enter will set.
        /// </summary>
        private TextComponent _CurrentLabel;
		
		#region Constructors and Initialization

        public AlvoNoMinMaxMenu(IPluginServices serviceContainer,
            IGameScreen parentScreen,
			IMCPContentMgr contentManager,
            PanelScaler panel,
            int width,
            int height, AlvoNoConfig pluginConfig)
            : base(serviceContainer, parentScreen, contentManager, panel, "AlvoNo MinMax Menu", 1920, 1080, true)
		{
			MenuBackgroundColor = CustomColors.Background_Light;
			this.Depth = 0.75f;

			// A private working copy, so edits reach the shared config only through OnSavePressed.
			_SystemConfigCopy = SystemCfgHandler.GetNewWorkingCopy() as SystemConfig;

			// The data store is passed to both SetMinMaxData calls when saving.
			_DataStore = this._PluginServices.GlobalServiceContainer.GetService(typeof(IDataStore)) as IDataStore;

			_PinPad = new MinMaxPinPad(serviceContainer, Parent, _ContentManager, Scaler as PanelScaler, "Plugin PinPad");

			PageHeader = "MinMax Configuration Menu";
			PageHeaderColor = CustomColors.Header_Color;

			_Panel = new PanelScaler(parentScreen, _ContentManager, Scaler as PanelScaler, "Min Max Scaler", 1920, 1080);

			this._SaveButton = new IconButton("SAVE", this, this._ContentManager, this.Panel, 
				new Vector2(this.Width - StyleSettings.UtilityButton_Margin - StyleSettings.UtilityButton_Size.X, StyleSettings.UtilityButton_Margin + (this._headerSize.Y)),
				StyleSettings.UtilityButton_Size.X, StyleSettings.UtilityButton_Size.Y, OSButtonState.UP, ButtonType.Round_Button,
				GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture, GameInterface.UtilityButton_Texture);

			this._SaveButton.SetUpButton("icon-save.xnb", "SAVE", StyleSettings.UtilityButton_ContentColor, StyleSettings.UtilityButton_ContentColor,
				StyleSettings.UtilityButton_TextHeightScale, StyleSettings.UtilityButton_IconGap, StyleSettings.UtilityButton_Padding, IconButton.ContentAlignment.ICON_COMES_BEFORE_TEXT, Color.White, StyleSettings.UtilityButton_DownColor);

			// Save fires on release and goes straight to OnSavePressed, the same path the dialog's
			// "Save" choice uses.
			this._SaveButton.OnButtonReleased = OnSavePressed;
			this._SaveButton.AddComponent(this);


			Color buttonShading = CustomColors.DarkenColor(CustomColors.DarkenColor(Color.White));

			// This pin pad, sized 600x800 and parented to this menu, is the one laid out and
			// added. Its Enter key is routed to OnEnterBtn.
			_PinPad = new MinMaxPinPad(_PluginServices, this, _ContentManager, null, "SystemConfig.MinMaxPinPad");
			_PinPad.LoadContent();
			_PinPad.Width = 600;
			_PinPad.Height = 800;
			_PinPad.Depth = 0.5f;
			_PinPad.Visible = true;
			_PinPad.OnEnter = OnEnterBtn;

			// One 220x46 bordered texture is shared by all six option buttons, so all of them have
			// the same size for layout.
			Texture2D buttonTex = RoundedRectangle.CreateBorderedRectangle(_Engine.GraphicsDevice, 220, 46, 3, 1,
					CustomColors.DarkenColor(CustomColors.Info), CustomColors.Info);

			this._MinEnableButton = new IconButton("ENABLE MIN", this, this._ContentManager, this.Panel, Vector2.Zero, buttonTex.Width, buttonTex.Height, OSButtonState.UP, ButtonType.Round_Arrow_Button,
				buttonTex, buttonTex, buttonTex, buttonTex);
			this._MinEnableButton.SetUpButton("icon-check.xnb", "ENABLE MIN", Color.White, Color.White, 0.5f, 10, new Vector4(7), IconButton.ContentAlignment.ICON_COMES_BEFORE_TEXT, Color.White, buttonShading);

			// Enable/Disable pairs act as radio buttons: each handler presses one button, releases
			// its partner and sets the flag.
			this._MinEnableButton.OnButtonReleased = OnEnableMinBtn;
			this._MinEnableButton.AddComponent(this);

			this._MinDisableButton = new IconButton("DISABLE MIN", this, this._ContentManager, this.Panel, Vector2.Zero, buttonTex.Width, buttonTex.Height, OSButtonState.UP, ButtonType.Round_Arrow_Button,
				buttonTex, buttonTex, buttonTex, buttonTex);
			this._MinDisableButton.SetUpButton("icon-plus.xnb", "DISABLE MIN", Color.White, Color.White, 0.5f, 10, new Vector4(7), IconButton.ContentAlignment.ICON_COMES_BEFORE_TEXT, Color.White, buttonShading);
			// The plus icon turned by 45 degrees is used as the "disable" mark.
			this._MinDisableButton.SetIconRotation(MathHelper.PiOver4);

			this._MinDisableButton.OnButtonReleased = OnDisableMinBtn;
			this._MinDisableButton.AddComponent(this);

			this._MaxEnableButton = new IconButton("ENABLE MAX", this, this._ContentManager, this.Panel, Vector2.Zero, buttonTex.Width, buttonTex.Height, OSButtonState.UP, ButtonType.Round_Arrow_Button,
				buttonTex, buttonTex, buttonTex, buttonTex);
			this._MaxEnableButton.SetUpButton("icon-check.xnb", "ENABLE MAX", Color.White, Color.White, 0.5f, 10, new Vector4(7), IconButton.ContentAlignment.ICON_COMES_BEFORE_TEXT, Color.White, buttonShading);

			this._MaxEnableButton.OnButtonReleased = OnEnableMaxBtn;
			this._MaxEnableButton.AddComponent(this);

			this._MaxDisableButton = new IconButton("DISABLE MAX", this, this._ContentManager, this.Panel, Vector2.Zero, buttonTex.Width, buttonTex.Height, OSButtonState.UP, ButtonType.Round_Arrow_Button,
				buttonTex, buttonTex, buttonTex, buttonTex);
			this._MaxDisableButton.SetUpButton("icon-plus.xnb", "DISABLE MAX", Color.White, Color.White, 0.5f, 10, new Vector4(7), IconButton.ContentAlignment.ICON_COMES_BEFORE_TEXT, Color.White, buttonShading);
			this._MaxDisableButton.SetIconRotation(MathHelper.PiOver4);
			this._MaxDisableButton.OnButtonReleased = OnDisableMaxBtn;
			this._MaxDisableButton.AddComponent(this);

			// When the service is missing, the flags stay false and the amounts stay 0, and the
			// snapshot is not set; Add later retries through PopulateData.
			this._IMinMax = _PluginServices.GlobalServiceContainer.GetService<IMinMax>();
			if (this._IMinMax != null)
			{
				this._IMinMax.GetMinMaxData(out this._MinEnable, out this._MinValue, out this._MaxEnable, out this._MaxValue);

				this._OldMaxValue = this._MaxValue;
				this._OldMinValue = this._MinValue;
				this._OldMinEnabled = this._MinEnable;
				this._OldMaxEnable = this._MaxEnable;
			}
			else
			{
				_Log.Debug("Could not retrieve IMinMax from the GlobalServiceContainer, cannot configure minmax correctly.");
			}

			this._MaxButton = new IconButton("MAX", this, this._ContentManager, this.Panel, Vector2.Zero, buttonTex.Width, buttonTex.Height, OSButtonState.UP, ButtonType.Round_Arrow_Button,
				buttonTex, buttonTex, buttonTex, buttonTex);
			this._MaxButton.SetUpButton("icon-download.xnb", "MAX", Color.White, Color.White, 0.5f, 10, new Vector4(7), IconButton.ContentAlignment.ICON_COMES_BEFORE_TEXT, Color.White, buttonShading);
			this._MaxButton.SetIconRotation(MathHelper.Pi);
			// Min and Max react on press, not release, so the selection and hint text change as
			// soon as the button goes down.
			this._MaxButton.OnButtonPressed = OnMaxBtn;
			this._MaxButton.AddComponent(this);

            // Amounts are stored in hundredths. For example, 2500 is divided by 100 and shown as
            // 25 in the current culture's currency format.
            this._MaxMsg = CreateNewLabel(Vector2.Zero, 600, 128, String.Format("{0:c}", (_MaxValue / 100d)), CenterMode.TopRight,
                CustomColors.ZALVATRO_BrightBlue, true, false, true);
            _CurrentLabel = CreateNewLabel(Vector2.Zero, 400, 64, String.Empty, CenterMode.Center, Color.Black, true, false, true);
            
			this._MinButton = new IconButton("MIN", this, this._ContentManager, this.Panel, Vector2.Zero, buttonTex.Width, buttonTex.Height, OSButtonState.UP, ButtonType.Round_Arrow_Button,
				buttonTex, buttonTex, buttonTex, buttonTex);
			this._MinButton.SetUpButton("icon-download.xnb", "MIN", Color.White, Color.White, 0.5f, 10, new Vector4(7), IconButton.ContentAlignment.ICON_COMES_BEFORE_TEXT, Color.White, buttonShading);
			this._MinButton.OnButtonPressed = OnMinBtn;
			this._MinButton.AddComponent(this);

            this._MinMsg = CreateNewLabel(Vector2.Zero, 600, 128, String.Format("{0:c}", (_MinValue / 100d)),
                CenterMode.CenterRight, CustomColors.ZALVATRO_BrightBlue, true, false,true);    

			// Selects Min as the initial Enter target and fills in the hint text; the key argument
			// is not read.
			OnMinBtn(Keys.A);

			// Requests a forced layout pass; its positioning block runs only when _Initialized is
			// set.
			CalculateRotatedPositions(_InPortraitMode, true);

			Visible = true;
			Initialized = true;
			BlocksDraw = true;
			BlocksInput = true;
			BlocksUpdate = true;
			// Turned off because Draw paints the background and header itself.
			this._DrawBackgroundInMenuBase = false;
		}

		/// <summary>
		/// Called when [Rotation Change].
		/// </summary>
		/// <param name="_PortraitMode">if set to <c>true</c> dialog will be drawn in Portrait Mode.</param>
		/// <param name="force">if set to <c>true</c> the dialog will be forced to re-adjust itself.</param>
		public override void CalculateRotatedPositions(bool _PortraitMode, bool force)
		{
			// The orientation is stored even when no layout is done, so a later forced call uses
			// it.
			this._InPortraitMode = _PortraitMode;
			if (force && this._Initialized)
			{
				int _width = this.Size_LandScape.X;
				if (this._InPortraitMode)
				{
					_width = this.Size_Portrait.X;
				}

				this._headerSize = GameInterface.MyInterface.GetHeaderSize(this._InPortraitMode);
				this._SaveButton.Position = new Vector2(_width - StyleSettings.UtilityButton_Margin - StyleSettings.UtilityButton_Size.X, StyleSettings.UtilityButton_Margin + (this._headerSize.Y));

				int _buttonMargin = 32;
				// Placement uses 63% of the pin pad's size. For example, a 600x800 pad gives
				// 378x504, and with a width of 1920 its X becomes 960 - 189 = 771.
				int _width2 = (int)(this._PinPad.Width * 0.63f);
				int _height = (int)(this._PinPad.Height * 0.63f);

				if (this._InPortraitMode)
				{
                    // Portrait has less room beside the pad, so the amount labels shrink from
                    // 600x128 to 360x64.
                    this._MinMsg.Height = 64;
                    this._MinMsg.Width = 360;
                    this._MaxMsg.Height = 64;
                    this._MaxMsg.Width = 360;
				}
				else
				{
                    this._MinMsg.Height = 128;
                    this._MinMsg.Width = 600;
                    this._MaxMsg.Height = 128;
                    this._MaxMsg.Width = 600;
				}

				this._PinPad.Position = new Vector2((_width / 2) - (_width2 / 2),
					this._headerSize.Y + 50);

				// The hint label sits 10 units under the pad's scaled height, aligned with its
				// left edge.
				this._CurrentLabel.Position = new Vector2(_PinPad.Position.X, _PinPad.Position.Y + _height / _PinPad.Scale.Y + 10);

                // The Min column is right-aligned against the pad's left side with a 32-unit gap:
                // message on top, then the Min button, then Enable 64 below it, then Disable 24
                // below that.
                this._MinMsg.Position = new Vector2(_PinPad.Position.X - _MinMsg.Width - _buttonMargin, _PinPad.Position.Y);

				this._MinButton.Position = new Vector2(_PinPad.Position.X - _MinButton.Width - _buttonMargin,
					_MinMsg.Position.Y + _MinMsg.Height);

				this._MinEnableButton.Position = new Vector2(this._MinButton.Position.X, 
					this._MinButton.Position.Y + _MinButton.Height + (_buttonMargin * 2));

				this._MinDisableButton.Position = new Vector2(this._MinEnableButton.Position.X,
					this._MinEnableButton.Position.Y + this._MinEnableButton.Height + (_buttonMargin * 0.75f));

                // The Max column starts 32 units past the pad's scaled right edge and reuses the
                // Min column's Y positions, so the rows line up.
                this._MaxMsg.Position = new Vector2(_PinPad.Position.X + _width2 / _PinPad.Scale.X + _buttonMargin, _PinPad.Position.Y);

				this._MaxButton.Position = new Vector2(this._MaxMsg.Position.X, this._MinButton.Position.Y);

				this._MaxEnableButton.Position = new Vector2(this._MaxMsg.Position.X, this._MinEnableButton.Position.Y);

				this._MaxDisableButton.Position = new Vector2(this._MaxMsg.Position.X, this._MinDisableButton.Position.Y);
			}

            base.CalculateRotatedPositions(_InPortraitMode, force);
        }

		/// <summary>
		/// Reloads the flags and amounts from the service, resets the snapshot, refreshes both
		/// labels, and drives the toggle pairs through their handlers so that button states match
		/// the loaded flags.
		/// </summary>
		private void PopulateData()
		{
			this._IMinMax = _PluginServices.GlobalServiceContainer.GetService<IMinMax>();
			if (this._IMinMax != null)
			{
				this._IMinMax.GetMinMaxData(out this._MinEnable, out this._MinValue, out this._MaxEnable, out this._MaxValue);

				this._OldMaxValue = this._MaxValue;
				this._OldMinValue = this._MinValue;
				this._OldMinEnabled = this._MinEnable;
				this._OldMaxEnable = this._MaxEnable;
			}
			else
			{
				_Log.Debug("Could not retrieve IMinMax from the GlobalServiceContainer, cannot configure minmax correctly.");
			}

			// Null checks allow a call before the labels exist.
			if (this._MaxMsg != null)
			{
				this._MaxMsg.Text = String.Format("{0:c}", (_MaxValue / 100d));
			}
			if (this._MinMsg != null)
			{
				this._MinMsg.Text = String.Format("{0:c}", (_MinValue / 100d));
			}

			if (this._MinEnable) {
				this.OnEnableMinBtn(Keys.None);
			} else {
				this.OnDisableMinBtn(Keys.None);
			}

			if (this._MaxEnable) {
				this.OnEnableMaxBtn(Keys.None);
			} else {
				this.OnDisableMaxBtn(Keys.None);
			}
		}

		/// <summary>
		/// Base Reset comes first, then a new config copy, then the data. Any unsaved edits from an
		/// earlier visit are dropped this way.
		/// </summary>
		private void  ReloadSystemConfigAndButtons()
		{
			this.Reset();

			this._SystemConfigCopy = SystemCfgHandler.GetNewWorkingCopy() as SystemConfig;

			this.PopulateData();
		}
		
		public override void OnBackButtonClicked()
		{
			// Any difference in either flag or amount counts as unsaved and triggers the prompt;
			// with none, the menu closes at once.
			if (this._OldMinValue != this._MinValue
			|| this._OldMaxValue != this._MaxValue
			|| this._OldMaxEnable != this._MaxEnable
			|| this._OldMinEnabled != this._MinEnable)
			{
				ShowExitWarning();
			}
			else
			{   
				Exited = true;
				_SelectionMade = false;
				this.Remove();
			}
		}

		private void ShowExitWarning()
		{
			if (_WarningDialog != null)
			{
				_WarningDialog.Visible = false;
				_WarningDialog.Dispose();
				_WarningDialog = null;
			}
			// The callback is attached before Show, so the user's choice is always delivered to
			// ExitCallback.
			_WarningDialog = PopupWindowHelper.CreateSaveDiscardWindow(this);
			_WarningDialog.Callback += new PopupWindow.CallbackEventHandler(ExitCallback);
			_WarningDialog.LoadContent();
			_WarningDialog.Show();
		}

		private void ExitCallback(string btnText, int returnCode)
		{
			_Log.DebugFormat("ExitCallback, Return Code: {0}, button Text {1}", returnCode, btnText);
			// Choices are matched by button text, ignoring case. Any other text only logs the
			// code, and the menu stays open.
			if (String.Compare(btnText, "Save", StringComparison.OrdinalIgnoreCase) == 0)
			{
				_Log.Debug("Save Deployment Changes");
				// Saves first, then closes. Closing does not wait for the save to succeed.
				this.OnSavePressed(Keys.Enter);
				Exited = true;
				_SelectionMade = false;
				this.Remove();
			}
			else if (String.Compare(btnText, "Discard", StringComparison.OrdinalIgnoreCase) == 0)
			{
				_Log.Debug("Discard selected");
				Exited = true;
				_SelectionMade = false;
				this.Remove();
			}
			else
			{
				_Log.DebugFormat("Unknown return code: {0}", returnCode);
			}
		}
		/// <summary>
		/// Copies only the four min/max fields between two configs; if either config is null, it
		/// does nothing.
		/// </summary>
		private void TransferRelevantSystemConfigInfo(SystemConfig fromSys, SystemConfig toSys)
		{
			if (fromSys != null && toSys != null)
			{
				toSys.MinMaxData.MaxEnabled = fromSys.MinMaxData.MaxEnabled;
				toSys.MinMaxData.MinEnabled = fromSys.MinMaxData.MinEnabled;
				toSys.MinMaxData.MaxValue = fromSys.MinMaxData.MaxValue;
				toSys.MinMaxData.MinValue = fromSys.MinMaxData.MinValue;
			}
		}

		#region AddRemoveUpdate Overrides
		/// <summary>
		/// Each add path attaches the pin pad as a child of this menu and then reloads config and
		/// values, so every showing starts from stored data.
		/// </summary>
		public override void Add()
		{
			base.Add();
			this._PinPad.AddComponent(this);
			this.ReloadSystemConfigAndButtons();
		}

		public override bool AddComponent()
		{
			bool ret = base.AddComponent();
			this._PinPad.AddComponent(this);
			this.ReloadSystemConfigAndButtons();
			return ret;
		}

		public override bool AddComponent(GameScreen parent)
		{
			bool ret = base.AddComponent(parent);
			this._PinPad.AddComponent(this);
			this.ReloadSystemConfigAndButtons();
			return ret;
		}

		/// <summary>
		/// The pin pad is removed before the menu itself, on both removal paths.
		/// </summary>
		public override void Remove()
		{
			this._PinPad.Remove();
			base.Remove();
		}
		public override void RemoveComponent()
		{
			this._PinPad.Remove();
			base.RemoveComponent();
		}
		#endregion

			

		/// <summary>
		/// The key argument is ignored; PopulateData passes Keys.None to sync the buttons without
		/// user input.
		/// </summary>
		protected void OnEnableMaxBtn(Keys E)
		{
			this._MaxEnableButton.Down();
			this._MaxDisableButton.Up();
			
			this._MaxEnable = true;
		}
		
		protected void OnDisableMaxBtn(Keys D)
		{
			this._MaxEnableButton.Up();
			this._MaxDisableButton.Down();
			
			this._MaxEnable = false;
		}
		
		protected void OnEnableMinBtn(Keys E)
		{
			this._MinEnableButton.Down();
			this._MinDisableButton.Up();
			
			this._MinEnable = true;
		}
		
		protected void OnDisableMinBtn(Keys D)
		{
			this._MinEnableButton.Up();
			this._MinDisableButton.Down();
			
			this._MinEnable = false;
		}
		
		/// <summary>
		/// Only the button state matters here: OnEnterBtn checks BtnState to choose the target.
		/// </summary>
		protected void OnMinBtn(Keys D)
		{
			this._MinButton.Down();
			this._MaxButton.Up();

            this._CurrentLabel.Text = "'Enter' will set Min.";
		}

		protected void OnMaxBtn(Keys D)
		{
			this._MinButton.Up();
			this._MaxButton.Down();

            this._CurrentLabel.Text = "'Enter' will set Max.";
		}

		protected void OnEnterBtn()
		{
			// The pin string is read as whole currency units and multiplied by 100. For example,
			// "12" becomes 1200, shown as 12 in currency format. If parsing fails, for example on
			// empty text, the amount becomes 0.
			if (this._MinButton.BtnState == OSButtonState.DOWN)
			{
                if (!uint.TryParse(this._PinPad.PinString, out this._MinValue))
				{
					this._MinValue = 0;
				}
				this._MinValue = this._MinValue * 100;
                this._MinMsg.Text = String.Format("{0:c}", (this._MinValue / 100d));

				// Setting Min above the current Max raises Max to the same amount, so Max is never
				// left below Min by this path.
				if (this._MaxValue < this._MinValue)
				{
					this._MaxValue = this._MinValue;
                    this._MaxMsg.Text = String.Format("{0:c}", (this._MaxValue / 100d));
				}
			}

			if (this._MaxButton.BtnState == OSButtonState.DOWN)
			{
                if (!uint.TryParse(this._PinPad.PinString, out this._MaxValue))
				{
					this._MaxValue = 0;
				}
				this._MaxValue = this._MaxValue * 100;

				// A Max entered below Min is raised to Min. For example, with Min 1200, entering
				// "5" gives 500, which is replaced by 1200.
				if (this._MaxValue < this._MinValue)
				{
					this._MaxValue = this._MinValue;
				}

                this._MaxMsg.Text = String.Format("{0:c}", (this._MaxValue / 100d));

            }

        }
        
        private void OnSavePressed(Keys k)
		{
			// Both the service and the config copy are required; otherwise only an error is
			// logged, and the values and snapshot stay unchanged.
			if (this._IMinMax != null
			&& this._SystemConfigCopy != null)
			{
				this._IMinMax.SetMinMaxData(this._MinEnable, this._MinValue, this._MaxEnable, this._MaxValue, this._DataStore);
				this._SystemConfigCopy.MinMaxData.SetMinMaxData(this._MinEnable, this._MinValue, this._MaxEnable, this._MaxValue, this._DataStore);

				// Refreshing the snapshot makes a following Back close without the save/discard
				// prompt.
				this._OldMinEnabled = this._MinEnable; 
				this._OldMaxEnable = this._MaxEnable;
				this._OldMaxValue = this._MaxValue;
				this._OldMinValue = this._MinValue; 

                // Writes the config and notifies listeners, then shows the saved toast.
                SystemCfgHandler.SaveAndNotifyChanges();
                GameInterface.MyInterface.ShowDataSavedToast();
			}
			else
			{
				_Engine.DebugLogger.Error("Could not retrieve IMinMax or ISystemConfig from the GlobalServiceContainer, cannot configure minmax correctly.");
			}
		}

		public override void Draw(out SortedList<float, IDrawingObject> doNotBlendList, ComponentType renderType = ComponentType.T_2D)
		{
			doNotBlendList = null;
			// Nothing is drawn, and the do-not-blend list stays null, until the menu is both
			// visible and initialized.
			if (this.Visible && this.Initialized)
			{
				this.BeginDraw();

                // Background and header are drawn with a 0.0001 depth offset between them, and
                // base.Draw then adds the child components.
                this._Engine.DrawSpriteObject(Panel, this.MenuBackground, Vector2.Zero, null, MenuBackgroundColor, 0, Vector2.Zero, BackgroundImageScale, SpriteEffects.None, Depth + 0.0001f);
				this._Engine.DrawStringObject(Panel, _ConsoleFont, PageHeader, PageHeaderPosition, PageHeaderColor, 0, Vector2.Zero, PageHeaderScale, SpriteEffects.None, Depth);

				this.EndDraw();

				base.Draw(out doNotBlendList, renderType);
			}
		}
		#endregion
	}
}
