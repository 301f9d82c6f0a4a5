/*
 * Runs a numeric PIN keypad panel drawn over a screen. Twelve on-screen buttons (ten digits, Clear
 * and Enter) and the matching keyboard keys feed ButtonEventTrigger, which builds the pin, shows
 * it as asterisks, and on Enter checks it against a table keyed by pin number to set an
 * authorization level. Each Update drives two state machines in turn: the fade status fades the
 * pad in on input and out after IDLE_FADE_TIMEOUT ms without input, and the internal state fades
 * the pad out after a match, removes it and returns to WaitForPin so it can be reused. LoadContent
 * must run before the pad can draw, since it loads the texture and font and creates the buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Security.Cryptography;
using System.Collections;
using System.Xml.Serialization;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using CommonShared;

using RENRORIX.Contracts;
using RENRORIX.Component;

namespace RENRORIX
{
    public class PinPad : MenuBase
    {

        #region Variables

        #region enums

        /// <summary>
        /// Each value is also the index of its button in KeypadBtns, and TOTAL_KEYPAD_BUTTONS (12)
        /// sizes that array and bounds the LoadContent loop.
        /// </summary>
        protected enum _KeypadButtons
        {
            Down0,
            Down1,
            Down2,
            Down3,
            Down4,
            Down5,
            Down6,
            Down7,
            Down8,
            Down9,
            DownClear,
            DownEnter,
            TOTAL_KEYPAD_BUTTONS
        };

        /// <summary>
        /// Aliases share the numeric value of the member they name, so Idle and RUNNING are the
        /// same value as WaitForPin; a switch cannot list an alias and its target as separate
        /// cases, and a case for one also matches the other.
        /// </summary>
        protected enum State
        {
            Uninitialized = -1,
            WaitForPin,
            AuthorizePin,           // Player has entered in a pin number and has authorization level assigned.
            AuthorizeFail,          // Player has entered invalid pin number.
            AuthorizeSuccessFadeOut,   // Pin has authorized.
            RemovePinPad,

            // Names used by pads built on this one: not in use, waiting for input, on the way in,
            // on the way out, and leaving the screen.
            Starting,
            NotUsed = Uninitialized,
            IDLE = Uninitialized,
            Idle = WaitForPin,
            RUNNING = WaitForPin,
            FADING_IN = Starting,
            Finished = AuthorizeSuccessFadeOut,
            FADING_OUT = AuthorizeSuccessFadeOut,
            Removed = RemovePinPad,
            EXITING_WINDOW = RemovePinPad
        };

        /// <summary>
        /// NotFading and FADIN_COMPLETE equal Visible, so code testing either one sees a fully
        /// shown pad.
        /// </summary>
        protected enum FadeStatus
        {
            FadingIn,
            Visible,
            FadingOut,
            NotVisible,

            // Other names for a pad shown in full.
            NotFading = Visible,
            FADIN_COMPLETE = Visible
        };

        #endregion

        /// <summary>
        /// Keyed by PINNumber so AttemptAuthorize can look up the typed pin directly; LoadPins
        /// fills it and rejects duplicate pin numbers.
        /// </summary>
        private Dictionary<string, PinEntry> PinEntryTable = new Dictionary<string, PinEntry>();

        /// <summary>
        /// Casts the raw level as it is, so before any match it returns the value -1.
        /// </summary>
        public KeypadPinCategory AuthorizationLevel
        {
            get
            {
                return (KeypadPinCategory)this._AuthorizationLevel;
            }
        }

        /// <summary>
        /// Set to -1 by Reset and before each lookup; a match sets it from PINCategory, which
        /// LoadPins limits to 0 through 2.
        /// </summary>
        protected int _AuthorizationLevel = -1;

        protected string _DefaultPINWindowText = "Please Login";

        /// <summary>
        /// A non-null value also recomputes the horizontal font scale so the default text fills
        /// PIN_TEXT_MAX_WIDTH, but it does not change the text currently shown; null restores the
        /// built-in default text.
        /// </summary>
        public string DefaultPINWindowText
        {
            get
            {
                return this._DefaultPINWindowText;
            }
            set
            {
                if (value != null)
                {
                    this._DefaultPINWindowText = value;
                    // Example: 338 / a measured width of 169 gives an X scale of 2.0. Before
                    // LoadContent the font is null, the width counts as 1 and the scale becomes
                    // 338, which LoadContent recomputes.
                    this._PinFontScale.X = this.PIN_TEXT_MAX_WIDTH / this.GetPinTextWidth(this._DefaultPINWindowText);
                    return;
                }
                this.ResetDefaultPINWindowText();
            }
        }

        // Create textures and buttons
        public OnScreenButton[] KeypadBtns = new OnScreenButton[(int)_KeypadButtons.TOTAL_KEYPAD_BUTTONS];

        /// <summary>
        /// Tint for every button and for the pin-window text.
        /// </summary>
        private Color ButtonColor = Color.White;

        //----------------------------------------------------
        //-- X-NA Text Stuff
        //----------------------------------------------------
        protected string _PinWindowFontName = "Arial";
        /// <summary>
        /// Null until LoadContent; Draw skips the whole pad while it is null.
        /// </summary>
        protected SpriteFont _PinWindowFont = null;
        /// <summary>
        /// Y is the vertical scale that makes a text line _FONT_HEIGHT tall; X is the horizontal
        /// scale, fitted to the text width.
        /// </summary>
        protected Vector2 _PinFontScale;
        protected const float _FONT_HEIGHT = 80.0f;
        /// <summary>
        /// Offset of the pin text inside the panel, in panel coordinates.
        /// </summary>
        protected Vector2 _PinTextPosition = new Vector2(26.0f, 53.0f);
        protected float PIN_TEXT_MAX_WIDTH = 338.0f;
        /// <summary>
        /// Every assignment rescales the text horizontally to fit the pin window.
        /// </summary>
        protected string PinWindowString
        {
            get
            {
                return this._PinWindowString;
            }
            set
            {
                this._PinWindowString = value;

                // Do NOT reset off of the text size. It is really annoying to the user when the font size changes based of their password
                // Instead, check to see if the text is too big to fit in the box, and if so, scale the text to fit inside the box.
                float pinTextWidth = this.GetPinTextWidth(this._PinWindowString);
                // X is the smaller of Y and what fits the width. With Y = 2.0, text 200 wide gives
                // 338/200 = 1.69; text 100 wide gives 3.38, capped to 2.0 so short text keeps its
                // proportions.
                this._PinFontScale.X = Math.Min(this._PinFontScale.Y, this.PIN_TEXT_MAX_WIDTH / pinTextWidth);
            }
        }

        /// <summary>
        /// Never returns 0 or less, so callers can divide by the result: with no font, or a width
        /// of at most 0.0001 (as for an empty string), it returns 1.
        /// </summary>
        private float GetPinTextWidth(string text)
        {
            float result = this._PinWindowFont != null ? this._PinWindowFont.MeasureString(text).X : 1.0f;
            if (result <= 0.0001)
            {
                return 1.0f;
            }
            return result;
        }
        /// <summary>
        /// Digits typed so far; only asterisks of the same length are ever displayed.
        /// </summary>
        protected string _Pin = "";

        private bool _UseDarkTheme;
        /// <summary>
        /// Milliseconds without input before Update starts fading a fully visible pad out.
        /// </summary>
        protected const long IDLE_FADE_TIMEOUT = 4000L;
        /// <summary>
        /// Down-state texture name bases; the theme suffix and ".xnb" are appended in LoadContent
        /// and SetThemeColor.
        /// </summary>
        private const string Clear_Enter_DownState_Base = "LoginKeypad_clear_enter_downstate";
        private const string Number_DownState_Base = "LoginKeypad_number_downstate";

        //------------------------
        //-- TIMER START
        //------------------------
        protected GameTime _LastUpdateTime;
        /// <summary>
        /// -1 means "not stamped yet"; the first Update replaces it with the current game time so
        /// the idle countdown starts there.
        /// </summary>
        protected double _LastDigitEntryTime = -1.0;

        private const string PinPad_Base = "LoginKeypad_Upstate";
        private const string _LightTheme_Append = "_Light";
        private const string _DarkTheme_Append = "_Dark";
        /// <summary>
        /// Background texture loaded for the current theme; Draw requires it to be non-null.
        /// </summary>
        public Texture2D KeypadBase;
        /// <summary>
        /// Base size of the pad, passed to MenuBase by every constructor.
        /// </summary>
        private const int PinPad_BaseWidth = 600;
        private const int PinPad_BaseHeight = 800;

        /// <summary>
        /// Also caps typed input in AppendNumberToLogin; MIN_PIN_LENGTH is enforced only when
        /// loading pins, so a shorter typed pin simply finds no match.
        /// </summary>
        public const int MAX_PIN_LENGTH = 28;
        public const int MIN_PIN_LENGTH = 4;

        /// <summary>
        /// When false, Reset shows the pad fully opaque at once and Update never starts the idle
        /// fade-out.
        /// </summary>
        public bool FadeInOut = true;
        public bool FixedSize = true;
        private Rectangle _fixedSizeBounds = new Rectangle(0, 0, PinPad_BaseWidth, PinPad_BaseHeight);
        protected string _PinWindowString = "";
        /// <summary>
        /// When false, AttemptAuthorize accepts any input without a table lookup.
        /// </summary>
        protected bool _LoginRequired = true;

        public bool LoginRequired
        {
            get
            {
                return this._LoginRequired;
            }

            private set
            {
                this._LoginRequired = value;
            }
        }
        /// <summary>
        /// Entry of the last successful match; cleared by Reset and by authorizing without login.
        /// GetLastLoginEntry hands out copies of it.
        /// </summary>
        protected PinEntry _LastLogin;

        protected FadeStatus _FadeStatus = FadeStatus.NotVisible;
        //------------------------
        //-- TIMER END
        //------------------------

        //-- State Machine Variables --
        protected State _InternalState;

        /// <summary>
        /// PinPad Default Public Constructor.
        /// </summary>
        public PinPad(IPluginServices serviceContainer, IGameScreen parentScreen, IMCPContentMgr contentManager, string Name, List<PinEntry> pins, string defaultPinWindowText = null, bool _darkTheme = false)
            :
            base(serviceContainer, parentScreen, contentManager, (PanelScaler) parentScreen.Scaler, Name, PinPad_BaseWidth, PinPad_BaseHeight, false)
        {
            // Stored before anything else reads the theme; LoadContent picks textures from it.
            this._UseDarkTheme = _darkTheme;

            // Validates and loads the given pins, replacing any previous table contents.
            this.LoadPins(pins);

            // If no config pins were loaded use the default pins.
            if (this.PinEntryTable.Count == 0)
            {
                // Also reached when every given entry failed validation, not only when the list is
                // empty.
                this.LoadPins(SystemConfig.GetDefaultPins());
            }

            // Every constructor subscribes this handler, which takes no action on resize.
            this._Engine.ScreenDimensionsChanged += new RENRORIXGameEngine.ScreenDimensionsChangedDelegate(this.ScreenDimensionsChanged);
            // Stays Uninitialized until LoadContent or Reset sets WaitForPin.
            this._InternalState = State.Uninitialized;

            this.Depth = .10f; // Make the Depth value high.

            // Hidden until a caller makes it visible.
            this.Visible = false;

            // Going through the property also sets the horizontal scale, but the font is not
            // loaded yet, so LoadContent recomputes it from this text.
            if (defaultPinWindowText != null)
            {
                this.DefaultPINWindowText = defaultPinWindowText;
            }

            _DrawBackgroundInMenuBase = false;
        }

        /// <summary>
        /// PinPad Default Public Constructor.
        /// </summary>
        /// <param name="serviceContainer"></param>
        /// <param name="parentScreen"></param>
        /// <param name="contentManager"></param>
        /// <param name="Name"></param>
        public PinPad(IPluginServices serviceContainer, IGameScreen parentScreen, IMCPContentMgr contentManager, string Name, string defaultPinWindowText = null, bool _darkTheme = false)
             :
             base(serviceContainer, parentScreen, contentManager, (PanelScaler) parentScreen.Scaler, Name, PinPad_BaseWidth, PinPad_BaseHeight, false)
        {
            this._UseDarkTheme = _darkTheme;

            // Always uses the default pins; this overload takes no pin list.
            this.LoadPins(SystemConfig.GetDefaultPins());

            this._Engine.ScreenDimensionsChanged += new RENRORIXGameEngine.ScreenDimensionsChangedDelegate(this.ScreenDimensionsChanged);
            this._InternalState = State.Uninitialized;

            this.Depth = .10f; // Make the Depth value high.

            this.Visible = false;

            if (defaultPinWindowText != null)
            {
                this.DefaultPINWindowText = defaultPinWindowText;
            }

            _DrawBackgroundInMenuBase = false;
        }

        /// <summary>
        /// PinPad Non-Mode Public Constructor.
        /// </summary>
        /// <param name="serviceContainer"></param>
        /// <param name="parentScreen"></param>
        /// <param name="contentManager"></param>
        /// <param name="panel"></param>
        /// <param name="Name"></param>
        public PinPad(IPluginServices serviceContainer, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel, string Name, string defaultPinWindowText = null, bool _darkTheme = false)
            :
            base(serviceContainer, parentScreen, contentManager, panel, Name, PinPad_BaseWidth, PinPad_BaseHeight, false)
        {
            // This overload loads no pins, so the table stays empty and the base AttemptAuthorize
            // changes nothing when login is required, unless a derived class calls LoadPins.
            this._UseDarkTheme = _darkTheme;

            this._Engine.ScreenDimensionsChanged += new RENRORIXGameEngine.ScreenDimensionsChangedDelegate(this.ScreenDimensionsChanged);
            this._InternalState = State.Uninitialized;

            this.Depth = .10f; // Make the Depth value high.

            this.Visible = false;

            if (defaultPinWindowText != null)
            {
                this.DefaultPINWindowText = defaultPinWindowText;
            }

            _DrawBackgroundInMenuBase = false;
        }

        private void ScreenDimensionsChanged(uint width, uint height)
        {
        }

        public override void Initialize()
        {
            base.Initialize();
            // Blocks input for components below the pad while its own update and drawing continue.
            BlocksInput = true;
            BlocksUpdate = false; // This allows the custom code to run when all the other objects are blocked.
            BlocksDraw = false;

            this.OverrideUpdateBlocked = true;
        }

        /// <summary>
        /// Returns the pad to an empty pin, transparent, WaitForPin and all buttons up, so a shown
        /// pad starts fresh; with FadeInOut off it is made opaque immediately instead.
        /// </summary>
        public override void Reset()
        {
            _LastLogin = null;
            BlocksInput = true;
            BlocksUpdate = false; // This allows the custom code to run when all the other objects are blocked.
            BlocksDraw = false;

            this._LastDigitEntryTime = -1.0;
            this._FadeStatus = FadeStatus.NotVisible;
            // Alpha 0 so the pad is invisible until a fade-in raises it; the colour channels are
            // kept.
            ScreenComponentColor = new Color(ScreenComponentColor.R, ScreenComponentColor.G, ScreenComponentColor.B, (byte)0x00); // Make Transparent
            _Pin = string.Empty;
            // Going through the property also rescales the text for the empty string.
            PinWindowString = string.Empty;
            _AuthorizationLevel = -1;

            // Ready for input regardless of the state the pad was left in.
            _InternalState = State.WaitForPin;
            if (!this.FadeInOut)
            {
                this._FadeStatus = FadeStatus.Visible;
                // Cancels any running fade so it cannot override the opaque colour set next.
                TransHelper.CancelTransitions();
                ScreenComponentColor = new Color(ScreenComponentColor.R, ScreenComponentColor.G, ScreenComponentColor.B, (byte)0xFF); // Make Opaque
            }

            // Reset all the buttons to UP.
            for (int x = 0; x < KeypadBtns.Count(); x++)
            {
                // Reset can run before LoadContent creates the buttons, so empty slots are
                // skipped.
                if (KeypadBtns[x] != null)
                {
                    KeypadBtns[x].BtnState = ButtonBase.OSButtonState.Up;
                }
            }
        }

        /// <summary>
        /// Stamps the idle timer with the engine's current time, so the 4 s countdown starts now,
        /// and seeds _LastUpdateTime so fade calls have a time even before the first Update. Starts
        /// the fade with target 0xFF and duration argument 500.
        /// </summary>
        public void FadeIn()
        {
            this._LastDigitEntryTime = this._Engine.CurrentGameTime.TotalGameTime.TotalMilliseconds;
            this._LastUpdateTime = this._Engine.CurrentGameTime;
            TransHelper.FadeIn(this._LastUpdateTime, (float)0xff, 500);
            this._FadeStatus = FadeStatus.FadingIn;
        }

        /// <summary>
        /// While the pad is not visible, a mouse click, a digit key, Enter or Back fades it back
        /// in; only a digit key also calls base.Input in that frame, so that digit is processed as
        /// well. Once the pad is showing or fading, all input goes to base.Input.
        /// </summary>
        public override void Input()
        {
            if (_FadeStatus == FadeStatus.NotVisible)
            {
                // Reset the fadeout timer with button events.
                // Fade in on any key or button event.
                if (_Engine.InputMgr.IsNewLeftMousePress())
                {
                    _LastDigitEntryTime = this._LastUpdateTime.TotalGameTime.TotalMilliseconds;
                    TransHelper.FadeIn(_LastUpdateTime, (float)0xff, 500);
                    _FadeStatus = FadeStatus.FadingIn;
                }

                for (int x = 0; x < 10; x++)
                {
                    // Keys.D0 through Keys.D9 are consecutive values in XNA, so D0 + x covers
                    // digits 0 to 9.
                    if (_Engine.InputMgr.IsNewKeyPress((Keys)(x + (int)Keys.D0)))
                    {
                        _LastDigitEntryTime = this._LastUpdateTime.TotalGameTime.TotalMilliseconds;
                        TransHelper.FadeIn(_LastUpdateTime, (float)0xff, 500);
                        _FadeStatus = FadeStatus.FadingIn;

                        // process digit input.
                        base.Input();
                        // Stops after the first digit found so base.Input runs once per frame.
                        break;
                    }
                }

                // check for other keys.
                if (_Engine.InputMgr.IsNewKeyPress(Keys.Enter) || _Engine.InputMgr.IsNewKeyPress(Keys.Back))
                {
                    _LastDigitEntryTime = this._LastUpdateTime.TotalGameTime.TotalMilliseconds;
                    TransHelper.FadeIn(_LastUpdateTime, (float)0xff, 500);
                    _FadeStatus = FadeStatus.FadingIn;
                }
            }
            else
            {
                base.Input();
            }
        }

        /// <summary>
        /// Runs the fade status first, then the internal state, then MenuBase; a fade-out finishing
        /// here sets RemovePinPad, which the second switch handles in the same call.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Kept for Input and ButtonEventTrigger, which have no GameTime of their own.
            _LastUpdateTime = gameTime;

            if (this._LastDigitEntryTime == -1.0)
            {
                _LastDigitEntryTime = gameTime.TotalGameTime.TotalMilliseconds;
            }

            switch (this._FadeStatus)
            {
                case FadeStatus.Visible:
                    // After 4 seconds fade out unless there is recent input activity.
                    if ((gameTime.TotalGameTime.TotalMilliseconds - this._LastDigitEntryTime) > PinPad.IDLE_FADE_TIMEOUT && this.FadeInOut)
                    {
                        TransHelper.FadeOut(_LastUpdateTime, (float)0x00, (uint)1000);
                        _FadeStatus = FadeStatus.FadingOut;
                    }
                    break;
                case FadeStatus.FadingIn:
                    if (TransHelper.IsTransitionOfTypeDone("FADE"))
                    {
                        _FadeStatus = FadeStatus.Visible;
                    }
                    break;
                case FadeStatus.FadingOut:
                    if (TransHelper.IsTransitionOfTypeDone("FADE"))
                    {
                        _FadeStatus = FadeStatus.NotVisible;
                        // An idle fade-out also removes the pad, the same as a successful login
                        // does.
                        _InternalState = State.RemovePinPad;
                    }
                    break;
                case FadeStatus.NotVisible:
                    break;
            }

            switch (this._InternalState)
            {
                case State.AuthorizePin:
                    // A match starts a 1000 fade-out toward alpha 0; removal waits for that fade
                    // to finish.
                    this._InternalState = State.AuthorizeSuccessFadeOut;
                    TransHelper.FadeOut(gameTime, 0.0f, 1000);
                    break;
                case State.AuthorizeFail:
                    // The fail state lasts only until this Update, so anything reading it must do
                    // so between AttemptAuthorize and the next Update.
                    this._InternalState = State.WaitForPin;
                    break;
                case State.AuthorizeSuccessFadeOut:
                    if (TransHelper.IsTransitionOfTypeDone("FADE"))
                    {
                        this._InternalState = State.RemovePinPad;
                    }
                    break;
                case State.RemovePinPad:
                    // Remove() takes the pad out of the screen object list; the parent's component
                    // list is handled on the next line.
                    Remove();
                    // A pad shown as a component of a screen leaves that screen too, so it takes no
                    // more keys until it is added again.
                    Parent?.Components.Remove(this);
                    this._InternalState = State.WaitForPin; // so that the PIN Pad can be reused.
                    break;
                case State.WaitForPin:
                    break;
            }
            // MenuBase updates after this pad has settled its own states.
            base.Update(gameTime);
        }

        //-- Stop the rendering of the base class, MenuBase. Render PinPad instead. --
        public override void Draw(out SortedList<float, IDrawingObject> doNotBlendList, ComponentType renderType = ComponentType.DrawAlways)
        {
            // Stays null whenever nothing is drawn.
            doNotBlendList = null;
            // Nothing draws until LoadContent has supplied the texture and font and the pad is
            // visible and initialized.
            if (this.Visible && this.Initialized && this.KeypadBase != null && this._PinWindowFont != null)
            {
                if (_AlreadyDrawn)
                {
                    return;
                }

                BeginDraw(true);

                // Drawn with ScreenComponentColor so fade changes to its alpha show on the
                // background; depths here are 0.1 for the background, 0.09 for the text and 0.05
                // for the buttons.
                this._Engine.DrawSpriteObject(this.Panel, this.KeypadBase, Vector2.Zero, null, this.ScreenComponentColor, 0.0f, Vector2.Zero, Vector2.One, SpriteEffects.None, .1f);

                // Draw pin-window text.
                this._Engine.DrawStringObject(this.Panel, this._PinWindowFont, this.PinWindowString, this._PinTextPosition, this.ButtonColor, 0.0f, Vector2.Zero, this._PinFontScale, SpriteEffects.None, 0.09f);

                EndDraw();
                // MenuBase drawing follows only after this pad's own sprites.
                base.Draw(out doNotBlendList, renderType);
            }
        }

        /// <summary>
        /// Override to the explicitly set the dafault pin window text.
        /// </summary>
        protected virtual void ResetDefaultPINWindowText()
        {
            // Also fits the horizontal scale to the restored text, as the DefaultPINWindowText
            // setter does.
            this._DefaultPINWindowText = "Please Login";
            this._PinFontScale.X = this.PIN_TEXT_MAX_WIDTH / this.GetPinTextWidth(this._DefaultPINWindowText);
        }

        /// <summary>
        /// PinPad - LoadContent()
        /// Loads resources.
        /// </summary>
        /// <returns></returns>
        public override bool LoadContent()
        {
            // Load art.
            string keypadThemeXNB = string.Format("{0}.xnb", PinPad._LightTheme_Append);
            if (this._UseDarkTheme)
            {
                keypadThemeXNB = string.Format("{0}.xnb", PinPad._DarkTheme_Append);
            }
            this.KeypadBase = _ContentManager.Load<Texture2D>(this, string.Format("{0}{1}", PinPad.PinPad_Base, keypadThemeXNB));
            this._PinWindowFont = _ContentManager.Load<SpriteFont>(this, this._PinWindowFontName);

            if (this._PinWindowFont != null)
            {
                // Measures a long reference string only to get a representative line height; its
                // width is then replaced on the next lines.
                this._PinFontScale = this._PinWindowFont.MeasureString("AaBbCcDdEeFfGgHhIiJjKkLlMmNnOoPpQqRrSsTtUuVvWwXxYyZz!@#$%^&*()1234567890()-+=");
                // Example: a measured height of 40 gives Y = 80 / 40 = 2.0; a height of 0.001 or
                // less counts as 1 to avoid dividing by zero.
                this._PinFontScale.Y = _FONT_HEIGHT / (this._PinFontScale.Y > 0.001f ? this._PinFontScale.Y : 1.0f);
                // Here X is fitted to the default text without the cap at Y that the
                // PinWindowString setter applies.
                this._PinFontScale.X = this.PIN_TEXT_MAX_WIDTH / this.GetPinTextWidth(this._DefaultPINWindowText);
            }
            else
                this._PinFontScale = Vector2.Zero;

            string downStateButton = string.Format("{0}{1}", PinPad.Number_DownState_Base, keypadThemeXNB);
            string clearEnterDownStateButton = string.Format("{0}{1}", PinPad.Clear_Enter_DownState_Base, keypadThemeXNB);
            // Make Buttons
            KeypadBtns[(int)_KeypadButtons.Down0] = new OnScreenButton(this, this._ContentManager, this.Panel, new Vector2(190f, 322), 0, 0, ButtonColor, ButtonBase.ButtonType.Momentary, ButtonBase.OSButtonState.Up, Keys.D0, downTextureName: downStateButton, fontName: this._PinWindowFontName, btnText: "0");
            KeypadBtns[(int)_KeypadButtons.Down1] = new OnScreenButton(this, this._ContentManager, this.Panel, new Vector2(0f, 132), 0, 0, ButtonColor, ButtonBase.ButtonType.Momentary, ButtonBase.OSButtonState.Up, Keys.D1, downTextureName: downStateButton, fontName: this._PinWindowFontName, btnText: "1");
            KeypadBtns[(int)_KeypadButtons.Down2] = new OnScreenButton(this, this._ContentManager, this.Panel, new Vector2(95f, 132), 0, 0, ButtonColor, ButtonBase.ButtonType.Momentary, ButtonBase.OSButtonState.Up, Keys.D2, downTextureName: downStateButton, fontName: this._PinWindowFontName, btnText: "2");
            KeypadBtns[(int)_KeypadButtons.Down3] = new OnScreenButton(this, this._ContentManager, this.Panel, new Vector2(190f, 132), 0, 0, ButtonColor, ButtonBase.ButtonType.Momentary, ButtonBase.OSButtonState.Up, Keys.D3, downTextureName: downStateButton, fontName: this._PinWindowFontName, btnText: "3");
            KeypadBtns[(int)_KeypadButtons.Down4] = new OnScreenButton(this, this._ContentManager, this.Panel, new Vector2(285f, 132), 0, 0, ButtonColor, ButtonBase.ButtonType.Momentary, ButtonBase.OSButtonState.Up, Keys.D4, downTextureName: downStateButton, fontName: this._PinWindowFontName, btnText: "4");
            KeypadBtns[(int)_KeypadButtons.Down5] = new OnScreenButton(this, this._ContentManager, this.Panel, new Vector2(0f, 227), 0, 0, ButtonColor, ButtonBase.ButtonType.Momentary, ButtonBase.OSButtonState.Up, Keys.D5, downTextureName: downStateButton, fontName: this._PinWindowFontName, btnText: "5");
            KeypadBtns[(int)_KeypadButtons.Down6] = new OnScreenButton(this, this._ContentManager, this.Panel, new Vector2(95f, 227), 0, 0, ButtonColor, ButtonBase.ButtonType.Momentary, ButtonBase.OSButtonState.Up, Keys.D6, downTextureName: downStateButton, fontName: this._PinWindowFontName, btnText: "6");
            KeypadBtns[(int)_KeypadButtons.Down7] = new OnScreenButton(this, this._ContentManager, this.Panel, new Vector2(190f, 227), 0, 0, ButtonColor, ButtonBase.ButtonType.Momentary, ButtonBase.OSButtonState.Up, Keys.D7, downTextureName: downStateButton, fontName: this._PinWindowFontName, btnText: "7");
            KeypadBtns[(int)_KeypadButtons.Down8] = new OnScreenButton(this, this._ContentManager, this.Panel, new Vector2(285f, 227), 0, 0, ButtonColor, ButtonBase.ButtonType.Momentary, ButtonBase.OSButtonState.Up, Keys.D8, downTextureName: downStateButton, fontName: this._PinWindowFontName, btnText: "8");
            KeypadBtns[(int)_KeypadButtons.Down9] = new OnScreenButton(this, this._ContentManager, this.Panel, new Vector2(95f, 322), 0, 0, ButtonColor, ButtonBase.ButtonType.Momentary, ButtonBase.OSButtonState.Up, Keys.D9, downTextureName: downStateButton, fontName: this._PinWindowFontName, btnText: "9");
            KeypadBtns[(int)_KeypadButtons.DownClear] = new OnScreenButton(this, this._ContentManager, this.Panel, new Vector2(0f, 417), 0, 0, ButtonColor, ButtonBase.ButtonType.Momentary, ButtonBase.OSButtonState.Up, Keys.Back, downTextureName: clearEnterDownStateButton, fontName: this._PinWindowFontName, btnText: "Clear");
            KeypadBtns[(int)_KeypadButtons.DownEnter] = new OnScreenButton(this, this._ContentManager, this.Panel, new Vector2(190f, 417), 0, 0, ButtonColor, ButtonBase.ButtonType.Momentary, ButtonBase.OSButtonState.Up, Keys.Enter, downTextureName: clearEnterDownStateButton, fontName: this._PinWindowFontName, btnText: "Enter");

            // Setup on Button Event Triggers
            for (int x = 0; x < (int)_KeypadButtons.TOTAL_KEYPAD_BUTTONS; x++)
            {
                // Every slot was filled just above, so no null check is needed; all buttons share
                // one depth and one press handler.
                KeypadBtns[x].Depth = 0.05f;
                KeypadBtns[x].OnButtonPressed = (ButtonBase.ButtonEventDelegate)ButtonEventTrigger;
            }

            // Ready for input as soon as content is loaded.
            _InternalState = State.WaitForPin;

            // Make the ScreenComponentColor Transparent.
            ScreenComponentColor = new Color(ScreenComponentColor.R, ScreenComponentColor.G, ScreenComponentColor.B, (byte)0x00); // Make the Screen Component Color Transparent.

            return base.LoadContent();
        }

        /// <summary>
        /// Add the Component back into the Screen Object List.
        /// </summary>
        public override bool AddComponent()
        {
            // If the component was previously visible set the fade in a new one and set the Screen Component Color to Transparent.
            if (this.Visible)
            {
                // Make Transparent.
                Color screenComponentColor = this.ScreenComponentColor;
                // A pad re-added while marked visible starts fully transparent rather than at its
                // previous opacity.
                this.ScreenComponentColor = new Color(screenComponentColor.R, screenComponentColor.G, screenComponentColor.B, (byte)0x00); // Make the Screen Component Color Transparent.

                if(!FadeInOut)
                {
                    // FadeIn.
                    TransHelper.FadeIn(this._LastUpdateTime, (float)0xff, 500);
                    this._FadeStatus = FadeStatus.FadingIn;
                }
            }

            return base.AddComponent();
        }

        /// <summary>
        /// Add the component back and put it at the top of the screen object list.
        /// </summary>
        public override void Add()
        {
            // If the component was previously visible set the fade in procedure and set the Screen Component Color to Transparent.
            if (this.Visible)
            {
                Color screenComponentColor = ScreenComponentColor;
                this.ScreenComponentColor = new Color(screenComponentColor.R, screenComponentColor.G, screenComponentColor.B, (byte)0x00); // Make the Screen Component Color Transparent.

                if (!this.FadeInOut)
                {
                    // FadeIn.
                    TransHelper.FadeIn(this._LastUpdateTime, (float)0xff, 500);
                    this._FadeStatus = FadeStatus.FadingIn;
                }
            }

            base.Add();
        }

        // Overridden in INI Pin Pad with DIALOG Success/Fail.
        public virtual void ButtonEventTrigger(Keys K)
        {
            this._LastDigitEntryTime = this._LastUpdateTime.TotalGameTime.TotalMilliseconds;

            if (this._FadeStatus != FadeStatus.FadingIn ||
                this._FadeStatus != FadeStatus.Visible)
            {
                TransHelper.FadeIn(this._LastUpdateTime, (float)0xff, 500);
                this._FadeStatus = FadeStatus.FadingIn;
            }

            // Process Button Event Triggers.
            if (K == Keys.Back)
            {
                this._Pin = string.Empty;
                // The default text replaces the asterisks, so a cleared pad reads the same as a
                // fresh one.
                this.PinWindowString = this._DefaultPINWindowText;
            }
            else if (K == Keys.Enter)
            {
                // A failed attempt clears the pin; the digit switch below does not handle Enter,
                // so nothing more happens for this key.
                this.AttemptAuthorize();
            }

            switch (K)
            {
                case Keys.D0:
                    this.AppendNumberToLogin("0");
                    break;
                case Keys.D1:
                    this.AppendNumberToLogin("1");
                    break;
                case Keys.D2:
                    this.AppendNumberToLogin("2");
                    break;
                case Keys.D3:
                    this.AppendNumberToLogin("3");
                    break;
                case Keys.D4:
                    this.AppendNumberToLogin("4");
                    break;
                case Keys.D5:
                    this.AppendNumberToLogin("5");
                    break;
                case Keys.D6:
                    this.AppendNumberToLogin("6");
                    break;
                case Keys.D7:
                    this.AppendNumberToLogin("7");
                    break;
                case Keys.D8:
                    this.AppendNumberToLogin("8");
                    break;
                case Keys.D9:
                    this.AppendNumberToLogin("9");
                    break;
            }
        }

        /// <summary>
        /// Digits past MAX_PIN_LENGTH are dropped silently. The display is rebuilt from the length,
        /// e.g. "1234" shows as "****", and the first digit replaces the default text.
        /// </summary>
        public virtual void AppendNumberToLogin(string s)
        {
            if (_Pin.Length < MAX_PIN_LENGTH)
            {
                _Pin += s;
                this.PinWindowString = new string('*', _Pin.Length);
            }
        }

        /// <summary>
        /// Override to set your custom security keys (if your custom PinPad uses them at all).
        /// </summary>
        protected virtual void UpdateSecurityKeys()
        {
        }

        /// <summary>
        /// With login required and a non-empty table, a matching pin sets the level and stored
        /// entry and moves to AuthorizePin, while a miss clears the pin and moves to AuthorizeFail.
        /// With an empty table it changes nothing and the typed pin is kept. Example: the table
        /// maps "1234" to category 1, so typing 1, 2, 3, 4 and Enter gives level 1 and
        /// AuthorizePin, then AuthorizeSuccessFadeOut on the next Update.
        /// </summary>
        public virtual void AttemptAuthorize()
        {
            UpdateSecurityKeys();
            if (this._LoginRequired)
            {
                if (PinEntryTable != null && PinEntryTable.Count > 0)
                {
                    // If the pin number is in the pin number dictionary set as the internal stat is set to AuthorizePin.
                    // The client will be responsible for awaiting dialog input success or failure.
                    if (PinEntryTable.ContainsKey(this._Pin))
                    {
                        _AuthorizationLevel = -1;
                        PinEntry pinEntry;
                        PinEntryTable.TryGetValue(_Pin, out pinEntry);

                        if (pinEntry != null)
                        {
                            this._AuthorizationLevel = pinEntry.PINCategory;

                            // Stored categories are 0 to 2, so a table entry always passes this
                            // check.
                            if (_AuthorizationLevel != -1)
                            {
                                _InternalState = State.AuthorizePin;
                                this._LastLogin = pinEntry;
                            }
                        }
                    }
                    else
                    {
                        this._Pin = string.Empty;
                        PinWindowString = this._DefaultPINWindowText;
                        _InternalState = State.AuthorizeFail;
                    }
                }
            }
            else
            {
                this._LastLogin = null;

                // No lookup and no stored entry; the authorization level keeps whatever value it
                // had.
                _InternalState = State.AuthorizePin;
            }
        }

        /// <summary>
        /// Load the dictionary of pin numbers. Clear the dictionary of all entries ahead of time.
        /// </summary>
        protected virtual void LoadPins(List<PinEntry> pins)
        {
            PinEntryTable.Clear();
            foreach (PinEntry pinEntry in pins)
            {
                if (!String.IsNullOrEmpty(pinEntry.PINID) && !String.IsNullOrEmpty(pinEntry.PINNumber) && pinEntry.PINNumber.Length <= MAX_PIN_LENGTH && pinEntry.PINNumber.Length >= MIN_PIN_LENGTH)
                {
                    if (!PinEntryTable.ContainsKey(pinEntry.PINNumber) && pinEntry.PINCategory >= 0 && pinEntry.PINCategory <= 2)
                    {
                        PinEntryTable.Add(pinEntry.PINNumber, pinEntry);
                    }
                    else
                    {
                        if (_Log != null)
                        {
                            _Log.Debug("PINPAD: Failed to add pin. The pin already exists or the category (access) is not valid.");
                        }
                    }
                }
                else
                {
                    if (_Log != null)
                    {
                        _Log.Debug($"PINPAD: Failed to add pin. The pinid or pinnumber are invalid. Ensure pin numbers are between {MIN_PIN_LENGTH} and {MAX_PIN_LENGTH}");
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new PinEntry built from the stored fields, so callers cannot change the pad's
        /// record; null when no pin has matched since the last Reset.
        /// </summary>
        public PinEntry GetLastLoginEntry()
        {
            PinEntry result = null;

            if(this._LastLogin != null)
            {
                result = new PinEntry(this._LastLogin.PINID, this._LastLogin.PINNumber, this._LastLogin.PINCategory);
            }

            return result;
        }

        /// <summary>
        /// Public route to the LoginRequired value, whose own setter is private.
        /// </summary>
        public void SetLoginRequired(bool state)
        {
            this._LoginRequired = state;
        }

        /// <summary>
        /// Does nothing when the theme is unchanged. Otherwise it reloads the background and gives
        /// every button the theme's down-state texture, with digits 0 to 9 at indexes 0 to 9 and
        /// Clear and Enter using the wider down-state name. Null checks let it run before
        /// LoadContent has created the buttons.
        /// </summary>
        public void SetThemeColor(bool dark)
        {
            if(this._UseDarkTheme != dark)
            {
                this._UseDarkTheme = dark;

                //make changes
                string darkTheme = string.Format("{0}.xnb", _LightTheme_Append);
                if (this._UseDarkTheme)
                {
                    darkTheme = string.Format("{0}.xnb", _DarkTheme_Append);
                }

                this.KeypadBase = _ContentManager.Load<Texture2D>(this, string.Format("{0}{1}", PinPad_Base, darkTheme));

                string downStateButton = string.Format("{0}{1}", PinPad.Number_DownState_Base, darkTheme);
                string clearEnterDownStateButton = string.Format("{0}{1}", PinPad.Clear_Enter_DownState_Base, darkTheme);

                if (this.KeypadBtns != null && this.KeypadBtns.Length > 0)
                {
                    for (int i = 0; i < 10; i++)
                    {
                        if (this.KeypadBtns[i] != null)
                        {
                            this.KeypadBtns[i].ChangeTextures(downTextureName: downStateButton, fontName: "!Default");
                        }
                    }

                    if (this.KeypadBtns[(int)_KeypadButtons.DownClear] != null)
                    {
                        this.KeypadBtns[(int)_KeypadButtons.DownClear].ChangeTextures(downTextureName: clearEnterDownStateButton, fontName: "!Default");
                    }

                    if (this.KeypadBtns[(int)_KeypadButtons.DownEnter] != null)
                    {
                        this.KeypadBtns[(int)_KeypadButtons.DownEnter].ChangeTextures(downTextureName: clearEnterDownStateButton, fontName: "!Default");
                    }
                }
            }
        }

        #endregion
    }
}
