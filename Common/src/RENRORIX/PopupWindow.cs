/*
 * Shows an input-blocking panel with an ok button at bottom left and a cancel button at bottom
 * right, fades it in and out, and reports the choice through the Callback event. Button presses
 * reach ButtonEventTrigger, which sets the internal state. Update then turns ExitOK or ExitCancel
 * into Exiting, waits for the fade-out to finish, and in Remove calls the callback with the chosen
 * button's text and ReturnCode (0 for ok, -1 for cancel) before taking the window off screen and
 * out of its parent. LoadContent builds the buttons and text components that
 * CalculateRotatedPositions lays out, so it must run first. Show resets and re-adds the window
 * when the engine does not already hold it, and AutoExit can force an ok after a delay.
 */
using Common.Engine;
using Common.MenuCreation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using RENRORIX.Contracts;
using  RENRORIX.Component;
using RENRORIX.ContentItem;

namespace RENRORIX {
    public class PopupWindow : PopupWindowBase {
        /// <summary>
        /// Drives Update: ExitOK and ExitCancel last one frame each, Exiting waits for the fade,
        /// and Remove fires the callback and resets to WaitForChoice.
        /// </summary>
        protected enum State {
            Uninitialized = -1,
            WaitForChoice,
            Exiting,
            ExitOK,
            ExitCancel,
            Remove,
            TOTAL_STATES
        }

        /// <summary>
        /// Tracked apart from State; Input only fades a hidden window back in when this is
        /// NotVisible.
        /// </summary>
        protected enum FadeStatus {
            FadingIn,
            Visible,
            FadingOut,
            NotVisible
        }

        /// <summary>
        /// Values index Btns, so Back is slot 0 and Enter slot 1; TOTAL_MENU_BUTTONS is the loop
        /// bound in LoadContent.
        /// </summary>
        protected enum MenuButtons {
            Back = 0,
            Enter,
            TOTAL_MENU_BUTTONS
        }

        /// <summary>
        /// A button text that matches one of these names exactly, case included, gets an icon from
        /// GetMatchingIconLocation; the default texts "ok" and "cancel" do not match.
        /// </summary>
        public enum PresetButtonTypes {
            Ok,
            Save,
            Discard,
            Restart,
            Cancel
        }

        /// <summary>
        /// Receives the text of the chosen button and ReturnCode, 0 for ok and -1 for cancel.
        /// </summary>
        public delegate void CallbackEventHandler(string btnText, int returnCode);

        protected const long IDLE_FADE_TIMEOUT = 4000;

        protected GameTime _LastUpdateTime;
        protected PopupWindow.State _InternalState;
        /// <summary>
        /// Stays -1 unless an ok exit sets it to 0; Reset puts it back to -1.
        /// </summary>
        private int _ReturnCode = -1;

        /// <summary>
        /// A zero duration means no auto-exit is pending; Update sets it back to zero once it
        /// fires.
        /// </summary>
        private TimeSpan _AutoExitDuration = TimeSpan.Zero;
        private TimeSpan _AutoExitStartTime = TimeSpan.Zero;

        private string _ButtonTextOK = "ok";
        private string _ButtonTextCancel = "cancel";

        /// <summary>
        /// Slots are indexed by MenuButtons and filled in LoadContent, so they are null before
        /// then.
        /// </summary>
        public IconButton[] Btns = new IconButton[2];
        /// <summary>
        /// When false, Reset makes the window fully opaque at once instead of leaving it at alpha 0
        /// for a fade-in.
        /// </summary>
        public bool FadeInOut = true;
        protected FadeStatus _FadeStatus = FadeStatus.NotVisible;

        public event CallbackEventHandler Callback;

        protected string _DefaultWindowText = "Changes May Require Restart";
        private Vector2 _DefaultWindowTextPosition = new Vector2(0);
        private TextComponent _HeaderTextComponent;
        private TextComponent _DefaultTextComponent;

        public int ReturnCode {
            get {
                return _ReturnCode;
            }
        }

        public string DefaultWindowText {
            get {
                return _DefaultWindowText;
            }
            // Null is ignored and the previous text kept.
            set {
                if (value != null) {
                    _DefaultWindowText = value;
                }
            }
        }

        protected Vector2 DefaultWindowTextPosition {
            get {
                return _DefaultWindowTextPosition;
            }
            set {
                _DefaultWindowTextPosition = value;
            }
        }

        /// <summary>
        /// For Programmers Use; Do Not Call This Unless You Understand How It Works.
        /// Uses The Scaler From The Screen, So Non-Default Resolutions Will Still Work
        /// </summary>
        public PopupWindow( RENRORIX.Contracts.IPluginServices plugin, RENRORIX.Contracts.IGameScreen parentScreen, RENRORIX.Contracts.IMCPContentMgr contentManager, string Name, string defaultWindowText = null , int width = 0, int height = 0)
         : base( plugin, parentScreen , contentManager , (PanelScaler) parentScreen.Scaler, Name, width, height) {

            // Stays Uninitialized until LoadContent moves it to WaitForChoice.
            _InternalState = PopupWindow.State.Uninitialized;
            Depth = 0f;
            Visible = true;
        
            if (defaultWindowText != null) {
                DefaultWindowText = defaultWindowText;
            }
        }

        /// <summary>
        /// Unlike the other constructor, this takes the scaler directly and lets the caller choose
        /// both button texts, which also decide the button icons.
        /// </summary>
        public PopupWindow( RENRORIX.Contracts.IPluginServices plugin, RENRORIX.Contracts.IGameScreen parentScreen, RENRORIX.Contracts.IMCPContentMgr contentManager, PanelScaler panel, string Name, string buttonTextOk = "ok", string buttonTextCancel = "cancel", string defaultWindowText = null, int width = 0, int height = 0)
         : base(plugin, parentScreen, contentManager, panel, Name, width, height)
        {
            _ButtonTextOK = buttonTextOk;
            _ButtonTextCancel = buttonTextCancel;
            // The setter ignores null, so a null argument keeps the default text.
            DefaultWindowText = defaultWindowText;

            _InternalState = PopupWindow.State.Uninitialized;
            Depth = 0f;
            Visible = true;
            
            if (defaultWindowText != null) {
                DefaultWindowText = defaultWindowText;
            }
        }

        /// <summary>
        /// The popup takes the input but lets the screens beneath it keep updating and drawing.
        /// </summary>
        public override void Initialize() {
            base.Initialize();
            BlocksInput = true;
            BlocksUpdate = false;
            BlocksDraw = false;
        }

        /// <summary>
        /// Prepares for a reshow: it clears the return code and starts fully transparent so a
        /// fade-in can raise the alpha, or with FadeInOut off cancels transitions and shows at full
        /// alpha.
        /// </summary>
        public override void Reset() {
            _ReturnCode = -1;
            BlocksInput = true;
            BlocksUpdate = false;
            BlocksDraw = false;
            _FadeStatus = FadeStatus.NotVisible;

            ScreenComponentColor = new Color(ScreenComponentColor.R, ScreenComponentColor.G, ScreenComponentColor.B, (byte)0);

            if (!FadeInOut) {
                _FadeStatus = FadeStatus.Visible;
                TransHelper.CancelTransitions();
                ScreenComponentColor = new Color(ScreenComponentColor.R, ScreenComponentColor.G, ScreenComponentColor.B, (byte)255);
            }
        }

        /// <summary>
        /// Starts a fade of the alpha to 255 over 500 from the last known game time; Update marks
        /// the window Visible once the FADE transition reports done.
        /// </summary>
        public void FadeIn() {
            _LastUpdateTime = _Engine.CurrentGameTime;
            TransHelper.FadeIn(_LastUpdateTime, 255, 500);
            _FadeStatus = FadeStatus.FadingIn;
        }

        /// <summary>
        /// While the window is shown, input goes to the base class and on to the buttons; once it
        /// is NotVisible, a new left click or Enter or Back key fades it back in from the last
        /// update time.
        /// </summary>
        public override void Input() {
            if (_FadeStatus != FadeStatus.NotVisible) {
                base.Input();
                return;
            }

            if (_Engine.InputMgr.IsNewLeftMousePress()) {
                TransHelper.FadeIn(_LastUpdateTime, 255, 500);
                _FadeStatus = FadeStatus.FadingIn;
            }
            if (_Engine.InputMgr.IsNewKeyPress(Keys.Enter) || _Engine.InputMgr.IsNewKeyPress(Keys.Back)) {
                TransHelper.FadeIn(_LastUpdateTime, 255, 500);
                _FadeStatus = FadeStatus.FadingIn;
            }
        }

        public override void Update(GameTime gameTime) {
            // Saved so FadeIn, Input, ButtonEventTrigger and the add methods can start transitions
            // from this frame's time.
            _LastUpdateTime = gameTime;

            // Checked before the state switch so the forced ExitOK is handled in this same Update.
            // Example: AutoExit of 3 seconds called at 10 s of total game time fires on the first
            // Update past 13 s, and clearing the duration makes it fire once.
            if (_AutoExitDuration != TimeSpan.Zero) {
                if ((gameTime.TotalGameTime - _AutoExitStartTime) > _AutoExitDuration) {
                    _InternalState = PopupWindow.State.ExitOK;
                    _AutoExitDuration = TimeSpan.Zero;
                }
            }

            switch (_FadeStatus) {
                case FadeStatus.FadingIn:
                    // Both this case and the Exiting state below wait on the same FADE transition
                    // type.
                    if (TransHelper.IsTransitionOfTypeDone("FADE")) {
                        _FadeStatus = FadeStatus.Visible;
                    }
                    break;
                case FadeStatus.FadingOut:
                    if (TransHelper.IsTransitionOfTypeDone("FADE")) {
                        _FadeStatus = FadeStatus.NotVisible;
                        _InternalState = PopupWindow.State.Remove;
                    }
                    break;
                case FadeStatus.NotVisible:
                    break;
            }

            bool _TransitionOnGoing = false;
            switch (_InternalState) {
                case PopupWindow.State.ExitCancel:
                    // Each exit case lasts one frame: it records the return code, starts a fade to
                    // alpha 0 over 1000 and moves to Exiting.
                    _ReturnCode = -1;
                    _InternalState = PopupWindow.State.Exiting;
                    TransHelper.FadeOut(gameTime, 0, 1000);
                    break;
                case PopupWindow.State.ExitOK:
                    _ReturnCode = 0;
                    _InternalState = PopupWindow.State.Exiting;
                    TransHelper.FadeOut(gameTime, 0, 1000);
                    break;
                case PopupWindow.State.Exiting:
                    if (TransHelper.IsTransitionOfTypeDone("FADE")) {
                        _InternalState = PopupWindow.State.Remove;
                    }
                    break;
                case PopupWindow.State.Remove:
                    // The callback runs before removal; a negative ReturnCode reports the Back
                    // button's text, otherwise the Enter button's.
                    if (Callback != null) {
                        string returnString = Btns[(int) PopupWindow.MenuButtons.Enter].Button_Text;
                        if (ReturnCode < 0) {
                            returnString = Btns[(int) PopupWindow.MenuButtons.Back].Button_Text;
                        }
                        Callback(returnString,  ReturnCode);
                    }
                    Remove();
                    // A popup shown as a component of its menu leaves the menu too, so it blocks
                    // the menu's input no more.
                    Parent?.Components.Remove(this);
                    // Skips base.Update for this frame because the window has just been removed.
                    _TransitionOnGoing = true;
                    // Going back to WaitForChoice lets a later Show reuse the window without
                    // replaying the exit.
                    _InternalState = PopupWindow.State.WaitForChoice;
                    break;
                case PopupWindow.State.WaitForChoice:
                    break;
            }
            if (!_TransitionOnGoing) {
                base.Update(gameTime);
            }
        }

        /// <summary>
        /// Draws the background texture, or an Aquamarine rectangle when there is none, tinted with
        /// the current fade alpha, and then lets the base draw the children. Nothing of its own is
        /// drawn until the window is initialized and has a font, and a window already drawn in this
        /// pass returns before the base draw.
        /// </summary>
        public override void Draw(out SortedList<float, IDrawingObject> doNotBlendList, ComponentType renderType = ComponentType.All) {
            doNotBlendList = null;

            if (Visible && Initialized && MenuBackground != null && Font != null) {
                if (_AlreadyDrawn) {
                    return;
                }
                this.BeginDraw(true);
               
                _Engine.DrawSpriteObject(Panel, MenuBackground, Vector2.Zero, null, ScreenComponentColor, 0f, Vector2.Zero, this.BackgroundImageScale, SpriteEffects.None, 0.1f, null, false, false, true);

                this.EndDraw();
            } else if (Visible && Initialized && MenuBackground == null && Font != null) {
                if (_AlreadyDrawn) {
                    return;
                }
                this.BeginDraw(true);
                Color defaultColor = Microsoft.Xna.Framework.Color.Aquamarine;
                // Copying the alpha keeps the fallback rectangle fading with the rest of the
                // window.
                defaultColor.A = ScreenComponentColor.A;
                _Engine.DrawRectObject(Panel, Vector2.Zero, this.Width, this.Height, defaultColor, 0f, Vector2.Zero, Vector2.One, 0.1f, null, false, true, null);
               
                this.EndDraw();
            }
            base.Draw(out doNotBlendList, renderType);
        }

        /// <summary>
        /// With a landscape size of 800 by 600, the header gets line height 100 and font size 90
        /// through ConfigureTextComponent, and the 250 by 85 buttons land at (535, 500) for Back
        /// and (15, 500) for Enter.
        /// </summary>
        public override void CalculateRotatedPositions(bool _PortraitMode, bool force) {
            _InPortraitMode = _PortraitMode;

            //Recalc only if forced.
            if (force) {
                // from is the width and to the height of the size for the current orientation.
                int from = Size_LandScape.X;
                int to = Size_LandScape.Y;

                if (_InPortraitMode) {
                    from = Size_Portrait.X;
                    to = Size_Portrait.Y;
                }

                // The background texture is rebuilt at the new size on every forced layout.
                MenuBackground = RoundedRectangle.CreateBorderedRectangle(_Engine.GraphicsDevice, from , to , 10, 5, CustomColors.Warning, CustomColors.Stroke_Light);

                if (_HeaderTextComponent != null) {
                    ConfigureTextComponent(_HeaderTextComponent, (to / 6), (from - 20), new Vector2(10, 10), 0.0f, CenterMode.CENTER_X);
                    _HeaderTextComponent.Text = Name;
                }

                if (_DefaultTextComponent != null) {
                    var xOffset = 5;
                    // The vertical offset comes from the window's Height rather than from to.
                    var yOffset = Height / 4;
                    // A font size of 36 is fixed here, while the header passes 0 to get a size
                    // derived from its line height.
                    ConfigureTextComponent(_DefaultTextComponent, (to / 2), (from - 10), new Vector2(xOffset, yOffset), 36.0f, CenterMode.CENTER_X);
                    _DefaultTextComponent.Text = _DefaultWindowText;
                }

                if (Btns[(int) PopupWindow.MenuButtons.Back] != null) {
                    Btns[(int) PopupWindow.MenuButtons.Back].Position = new Vector2(from - Btns[(int) PopupWindow.MenuButtons.Back].Width - 15, to - Btns[(int) PopupWindow.MenuButtons.Back].Height - 15);
                }
                if (Btns[(int) PopupWindow.MenuButtons.Enter] != null) {
                    Btns[(int) PopupWindow.MenuButtons.Enter].Position = new Vector2(15, to - Btns[(int) PopupWindow.MenuButtons.Enter].Height - 15);
                }
            }
            base.CalculateRotatedPositions(_PortraitMode, force);
        }

        /// <summary>
        /// Returns an icon asset name only when buttonText exactly matches a PresetButtonTypes name
        /// such as "Ok" or "Cancel"; any other text, including the default "ok", yields null.
        /// </summary>
        private string GetMatchingIconLocation(string buttonText) {
            string icon = null;
            if (Enum.IsDefined(typeof(PopupWindow.PresetButtonTypes), buttonText)) {
                PopupWindow.PresetButtonTypes presetButton = PopupWindow.PresetButtonTypes.Cancel;
                if (Enum.TryParse<PopupWindow.PresetButtonTypes>(buttonText, out presetButton)) {
                    switch (presetButton) {
                        case PresetButtonTypes.Cancel:
                            icon = "icon-hex-exit.xnb";
                            break;
                        case PresetButtonTypes.Discard:
                            icon = "icon-square-exit.xnb";
                            break;
                        case PresetButtonTypes.Ok:
                            icon = "icon-check.xnb";
                            break;
                        case PresetButtonTypes.Restart:
                            icon = "icon-restart.xnb";
                            break;
                        case PresetButtonTypes.Save:
                            icon = "icon-save.xnb";
                            break;
                    }
                }

            }


            return icon;
        }

        /// <summary>
        /// Builds both buttons from one shared bordered texture used for every button state, wires
        /// them to ButtonEventTrigger, then creates the text components and forces a layout;
        /// CalculateRotatedPositions must come after all of these, or its null checks skip them.
        /// </summary>
        public override bool LoadContent() {
            //Create Buttons
            int width = 250;
            int height = 85;
            int buffer = 15;

            Texture2D _Btn = RoundedRectangle.CreateBorderedRectangle(this._Engine.GraphicsDevice, width,
                 height, 5, 2, CustomColors.DarkenColor(Color.White, 1f), Color.White);

            // Back carries the cancel text and the Backspace hotkey; its starting position is
            // replaced by the forced layout below.
            Btns[(int) PopupWindow.MenuButtons.Back] = new IconButton(PopupWindow.MenuButtons.Back.ToString(), this,
                this._ContentManager, Panel, new Vector2( this.Width - width - buffer, (this.Height - height - buffer)), width, height, ButtonBase.OSButtonState.Up, ButtonBase.ButtonType.Momentary, _Btn, _Btn, _Btn, _Btn);
            Btns[(int) PopupWindow.MenuButtons.Back].Hotkey = Keys.Back;
            Btns[(int) PopupWindow.MenuButtons.Back].SetUpButton(GetMatchingIconLocation(_ButtonTextCancel), _ButtonTextCancel,
                Color.White, Color.White, 0.6f, buffer, new Vector4(20), IconButton.ContentAlignment.CENTER, CustomColors.Stroke_Dark , CustomColors.DarkenColor(Color.White, 1f), true, true);

            Btns[(int) PopupWindow.MenuButtons.Enter] = new IconButton(PopupWindow.MenuButtons.Enter.ToString(), this,
                this._ContentManager, Panel,  new Vector2( buffer, (this.Height - height - buffer) ), width, height, ButtonBase.OSButtonState.Up, ButtonBase.ButtonType.Momentary, _Btn, _Btn, _Btn, _Btn);
            Btns[(int) PopupWindow.MenuButtons.Enter].SetUpButton(GetMatchingIconLocation(_ButtonTextOK), _ButtonTextOK, Color.White, Color.White, 0.6f,
                buffer, new Vector4(20), IconButton.ContentAlignment.CENTER, CustomColors.Stroke_Dark , CustomColors.DarkenColor(Color.White, 1f), true, true);
            // ButtonEventTrigger treats Keys.Y as ok and Keys.Back as cancel.
            Btns[(int) PopupWindow.MenuButtons.Enter].Hotkey = Keys.Y;

            for (int i = 0; i < (int) PopupWindow.MenuButtons.TOTAL_MENU_BUTTONS; i++) {
                Btns[i].Depth = 0.05f;
                Btns[i].OnButtonPressed = new ButtonBase.ButtonEventDelegate(ButtonEventTrigger);
                // Each button is added under this window with a depth of 0.05, while the
                // background draws at 0.1.
                Btns[i].AddComponent(this);
            }

            _InternalState = PopupWindow.State.WaitForChoice;

            // The window starts fully transparent until a fade-in raises the alpha.
            ScreenComponentColor = new Color(ScreenComponentColor.R, ScreenComponentColor.G, ScreenComponentColor.B, (byte)0);

            _HeaderTextComponent = new TextComponent(this, _ContentManager, Scaler as PanelScaler);
            _DefaultTextComponent = new TextComponent(this, _ContentManager, Scaler as PanelScaler);

            CalculateRotatedPositions(_InPortraitMode, true);

            return base.LoadContent();
        }

        /// <summary>
        /// A fontsize of zero or below is replaced by 90 percent of LineHeight, so a line height of
        /// 100 gives 90. Text is cleared here, so callers set Text after configuring.
        /// </summary>
        private void ConfigureTextComponent(TextComponent textComponent, int LineHeight, int Width, Vector2 position,
            float fontsize, CenterMode centerMode) {
            if (fontsize <= 0) {
                fontsize = (LineHeight * 0.9f);
            }

            textComponent.BackgroundColor = Color.Transparent;
            textComponent.Depth = _Depth;
            textComponent.FontName = _FontName;
            textComponent.Height = LineHeight;
            textComponent.Width = Width;
            textComponent.Position = position;
            textComponent.TextCenterMode = centerMode;
            textComponent.FontSize = fontsize;
            textComponent.Visible = true;
            textComponent.WrapText = true;
            textComponent.Text = string.Empty;
            textComponent.AutoShrink = true;
        }

        /// <summary>
        /// A visible window is zeroed to alpha 0 when added; with FadeInOut off it also starts a
        /// fade-in at once, and with it on the fade waits for FadeIn or Show.
        /// </summary>
        public override bool AddComponent() {
            if (this.Visible) {
                Color ScreenComponentColor = this.ScreenComponentColor;
                this.ScreenComponentColor = new Color(ScreenComponentColor.R, ScreenComponentColor.G,
                    ScreenComponentColor.B, (byte)0);

                if (!FadeInOut) {
                    TransHelper.FadeIn(this._LastUpdateTime, 255, 500);
                    this._FadeStatus = FadeStatus.FadingIn;
                }
            }
            return base.AddComponent();
        }

        /// <summary>
        /// Same alpha and fade handling as AddComponent, for the other way of adding the window.
        /// </summary>
        public override void Add() {
            if (this.Visible) {
                Color ScreenComponentColor = this.ScreenComponentColor;
                this.ScreenComponentColor = new Color(ScreenComponentColor.R, ScreenComponentColor.G,
                    ScreenComponentColor.B, (byte)0);

                if (!FadeInOut) {
                    TransHelper.FadeIn(this._LastUpdateTime, 255, 500);
                    this._FadeStatus = FadeStatus.FadingIn;
                }
            }

            base.Add();
        }

        /// <summary>
        /// Back sets ExitCancel and Y sets ExitOK, which Update then turns into a fade-out and the
        /// callback; any other key leaves the state alone.
        /// </summary>
        public virtual void ButtonEventTrigger(Keys K) {
            if (_FadeStatus != FadeStatus.FadingIn || _FadeStatus != FadeStatus.Visible) {
                TransHelper.FadeIn(_LastUpdateTime, 255, 500);
                _FadeStatus = FadeStatus.FadingIn;
            }

            if (K == Keys.Back) {
                _InternalState = PopupWindow.State.ExitCancel;
                return;
            } else if (K == Keys.Y) {
                _InternalState = PopupWindow.State.ExitOK;
                return;
            }
        }


        /// <summary>
        /// Resets the window and re-adds it to its parent only when the engine's screens do not
        /// contain it, so calling Show on a window already shown only restarts the fade-in.
        /// </summary>
        public void Show() {
            if (!_Engine.GameScreens.Contains(this)) {
                Reset();
                AddComponent(this.Parent);
            }
            
            FadeIn();
        }

        /// <summary>
        /// Timed from the current total game time; Update forces an ok exit once more than
        /// exitTimeout has passed, and passing TimeSpan.Zero turns the timer off.
        /// </summary>
        public void AutoExit(TimeSpan exitTimeout) {
            _AutoExitDuration = exitTimeout;
            _AutoExitStartTime = _Engine.CurrentGameTime.TotalGameTime;
        }
    }
}
