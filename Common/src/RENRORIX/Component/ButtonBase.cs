/*
 * Implements a screen button that takes input from a keyboard hotkey, a gamepad button for player
 * one and the left mouse button, and draws the texture that matches its state. LoadContent loads
 * up to four textures and works out the scale and source rectangle from the first one that loaded.
 * Input runs once per frame: it clears the one-frame triggers, handles key, gamepad and mouse
 * edges, and then calls the press and release delegates. Momentary buttons return to Up on
 * release, while Toggle buttons flip on each press. Draw reads _BtnImgState, which every state
 * change keeps equal to _BtnState.
 */
using System;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;

namespace RENRORIX.Component
{
    /// <summary>
    /// This class implements a UI button for a screen
    /// </summary>
    public class ButtonBase : ScreenComponent
    {
        /// <summary>
        /// Only Down and Up are distinct values, so MaxBtnStates equals 2, which is the number of
        /// real states; Draw handles only Up and Down.
        /// </summary>
        public enum OSButtonState
        {
            Down,
            Up,
            MaxBtnStates,

            // Other names callers give the starting state: pressed is down, the rest mean a
            // button shown up (ready, not pressed).
            Pressed = Down,
            DOWN = Down,
            UP = Up,
            up = Up,
            Normal = Up,
            NORMAL = Up,
            ENABLED = Up,
            Active = Up,
            On = Up,
            Operational = Up,
            EnabledWithBorders = Up,
            RoundedCorners = Up,
            PC = Up,
            LEFT_FIXED = Up,
            TEXT_ONLY = Up,
            MINIMIZED = Up,
            /// <summary>
            /// Disabled is an alias of Up, so a button started with it is drawn as Up; the greyed
            /// look comes from IsDisabled, not from this value.
            /// </summary>
            Disabled = Up
        }

        /// <summary>
        /// Input and Draw test only Toggle and Momentary, and every alias below equals one of them,
        /// so a value picks one of exactly two behaviours.
        /// </summary>
        public enum ButtonType
        {
            Momentary,
            Toggle,

            // Other names callers use: the toggle kinds latch, every other kind is a plain
            // momentary button.
            TOGGLEBUTTON = Toggle,
            TOGGLE_BUTTON = Toggle,
            OnOff = Toggle,
            Round_Arrow_Button = Toggle,
            Button = Momentary,
            TEXT_BUTTON = Momentary,
            TEXT = Momentary,
            Basic = Momentary,
            Standard = Momentary,
            STANDARDBUTTON = Momentary,
            NORMAL = Momentary,
            Regular = Momentary,
            Completely_Normal = Momentary,
            SimpleButton = Momentary,
            MOMENTARY_BUTTON = Momentary,
            CLICKONCE = Momentary,
            ClickOnly = Momentary,
            OneShot = Momentary,
            Radio = Momentary,
            Null = Momentary,
            NONE = Momentary,
            Insensitive = Momentary,
            VISUAL_BUTTON = Momentary,
            BUTTON_LARGE = Momentary,
            BUTTON_A = Momentary,
            Rectangle_Border_Selection = Momentary,
            Flat = Momentary,
            IMAGE = Momentary,
            Round_Button = Momentary,
            PushButton = Momentary,
            Selectable = Momentary
        }
        
        /// <summary>
        /// Target size in pixels; a zero component is replaced by the loaded texture's size in
        /// LoadContent, and the result drives Scale.
        /// </summary>
        protected Vector2 _WidthHeight;
        /// <summary>
        /// Source rectangle covering the whole sizing texture, or Rectangle.Empty when no texture
        /// loaded.
        /// </summary>
        protected Rectangle _TextureRect;

        protected Texture2D _UpButtonTexture;
        protected Texture2D _DownButtonTexture;
        protected Texture2D _HighlightButtonTexture;
        protected Texture2D _DisabledButtonTexture;

        /// <summary>
        /// Zero turns off keyboard handling in Input.
        /// </summary>
        protected Keys _Hotkey;
        /// <summary>
        /// Zero skips the gamepad block in Input.
        /// </summary>
        protected Buttons _HotButton;

        /// <summary> This is the state of button maintained by the input mgr or controlling data </summary>
        protected OSButtonState _BtnState;
        /// <summary> The state of the button maintained by the button class caller can control this as well 
        /// but it will not affect input callback...</summary>
        protected OSButtonState _BtnImgState;

        /// <summary>
        /// Momentary buttons go back to Up on release; Toggle buttons flip between Up and Down on
        /// each new press.
        /// </summary>
        public ButtonType BtnType;
        /// <summary>
        /// Set on a press edge and cleared on release, so a later release only counts
        /// (ReleaseTrigger, OnButtonReleased) if a press was seen first.
        /// </summary>
        public bool IsPressed;
        /// <summary>
        /// PressTrigger and ReleaseTrigger are reset at the start of every Input call, so each is
        /// true for one frame only.
        /// </summary>
        public bool PressTrigger;
        public bool ReleaseTrigger;
        public bool IsDisabled;

        /// <summary>
        /// Both delegates receive _Hotkey even when the mouse or gamepad caused the event, so with
        /// no hotkey set they receive 0.
        /// </summary>
        public delegate void ButtonEventDelegate(Keys k);
        public ButtonEventDelegate OnButtonPressed;
        public ButtonEventDelegate OnButtonReleased;

        public Keys Hotkey
        {
            get { return _Hotkey; }
            set { _Hotkey = value; }
        }

        /// <summary>
        /// The setter writes both the logical and the drawn state so Draw shows the new state at
        /// once.
        /// </summary>
        public OSButtonState BtnState
        {
            get { return _BtnState; }
            set
            {
                _BtnImgState = value;
                _BtnState = value;
            }
        }

        public string UpTextureName { get; protected set; }

        public string DownTextureName { get; protected set; }

        public string HighlightTextureName { get; protected set; }

        public string DisabledTextureName { get; protected set; }

        public string ButtonID { get; protected set; }

        /// <summary>
        /// Creates a new instance of class ButtonBase
        /// </summary>
        /// <param name="id">No default.</param>
        /// <param name="parentScreen">No default.</param>
        /// <param name="contentManager">No default.</param>
        /// <param name="panel">No default.</param>
        /// <param name="position">No default.</param>
        /// <param name="width">No default.</param>
        /// <param name="height">No default.</param>
        /// <param name="btnColor">No default.</param>
        /// <param name="btntype">No default.</param>
        /// <param name="startingstate">No default.</param>
        /// <param name="hotkey">defaults to 0</param>
        /// <param name="loadConentImmediate">defaults to true</param>
        /// <param name="upTextureName">No default.</param>
        /// <param name="downTextureName">No default.</param>
        /// <param name="highlightTextureName">No default.</param>
        /// <param name="disabledTextureName">No default.</param>
        public ButtonBase(String id, IGameScreen parentScreen, IMCPContentMgr contentManager,
            PanelScaler panel, Vector2 position, int width, int height, Color btnColor, ButtonType btntype,
            OSButtonState startingstate, String upTextureName, String downTextureName, String highlightTextureName, 
            String disabledTextureName, Keys hotkey = 0, bool loadConentImmediate = true)
            : base(parentScreen, contentManager, panel)
        {
            // Keyboard and gamepad input need nothing from the content manager; only the textures,
            // scale and source rectangle wait for LoadContent.
            ButtonID = id;
            Position = position;
            _WidthHeight.X = width;
            _WidthHeight.Y = height;
            BtnType = btntype;
            _BtnState = startingstate;
            _BtnImgState = _BtnState;
            _Hotkey = 0;
            Scale = Vector2.One;
            UpTextureName = upTextureName;
            DownTextureName = downTextureName;
            HighlightTextureName = highlightTextureName;
            DisabledTextureName = disabledTextureName;
            Visible = true;
            _Hotkey = hotkey;
            // Width and Height keep the constructor values and set the mouse hit box, even when
            // _WidthHeight is later filled in from a texture.
            Width = width;
            Height = height;

            // Both gesture events go to the same handler, which marks taps as handled.
            OnTouchGesture += OnButtonTouched;
            OnOtherGesture += OnButtonTouched;

            // With false, the caller must call LoadContent before Draw, or no textures are drawn
            // and Scale stays at one.
            if (loadConentImmediate)
            {
                LoadContent();
            }
        }

        public override bool LoadContent()
        {
            // Returns false without touching Initialized when there is no content manager.
            if (_ContentManager == null)
            {
                return false;
            }

            try
            {
                // A texture is loaded only when its name is non-null and non-empty; otherwise its
                // field keeps its previous value, which starts as null.
                if( ( DownTextureName != null) && (DownTextureName.Length > 0) )
                {
                    _DownButtonTexture = _ContentManager.Load<Texture2D>(this, DownTextureName);
                }

                if( ( UpTextureName != null) && (UpTextureName.Length > 0) )
                {
                    _UpButtonTexture = _ContentManager.Load<Texture2D>(this, UpTextureName);
                }

                if( ( HighlightTextureName != null) && (HighlightTextureName.Length > 0) )
                {
                    _HighlightButtonTexture = _ContentManager.Load<Texture2D>(this, HighlightTextureName);
                }

                if( ( DisabledTextureName != null) && (DisabledTextureName.Length > 0) )
                {
                    _DisabledButtonTexture = _ContentManager.Load<Texture2D>(this, DisabledTextureName);
                }

                // A zero origin makes Position the top-left corner, the same corner the mouse hit
                // box in Input starts from.
                Origin = Vector2.Zero;

                // handles button texture loading failures. 
                Texture2D customSizingTexture = null;
                // Sizing uses the first loaded texture in the order up, down, highlight, disabled,
                // so one failed load does not leave the button unsized.
                if (_UpButtonTexture != null)
                {
                    customSizingTexture = _UpButtonTexture;
                }
                else if (_DownButtonTexture != null)
                {
                    customSizingTexture = _DownButtonTexture;
                }
                else if (_HighlightButtonTexture != null)
                {
                    customSizingTexture = _HighlightButtonTexture;
                }
                else if (_DisabledButtonTexture != null)
                {
                    customSizingTexture = _DisabledButtonTexture;
                }

                // A texture with a zero width or height is ignored here, which also keeps the
                // division below from dividing by zero.
                if ((customSizingTexture != null) && (customSizingTexture.Width > 0) && (customSizingTexture.Height > 0))
                {
                    // A zero width means the texture width is used; for example a 64x32 texture
                    // with width 128 and height 0 gives _WidthHeight (128, 32).
                    if (_WidthHeight.X == 0)
                    {
                        _WidthHeight.X = customSizingTexture.Width;
                    }
                    if (_WidthHeight.Y == 0)
                    {
                        _WidthHeight.Y = customSizingTexture.Height;
                    }

                    // _WidthHeight holds floats, so this is a float division; the example above
                    // gives Scale (2, 1), and every texture is drawn with this one scale and
                    // source rectangle.
                    Scale = new Vector2(_WidthHeight.X / customSizingTexture.Width, _WidthHeight.Y / customSizingTexture.Height);
                    _TextureRect = new Rectangle(0, 0, customSizingTexture.Width, customSizingTexture.Height);
                }
                else
                {
                    Scale = Vector2.One;
                    // No usable texture: no scaling, and an empty source rectangle.
                    _TextureRect = Rectangle.Empty;
                }

                Initialized = true;
                return true;
            }
            catch (Exception e)
            {
                // Any failure while loading marks the button uninitialized and returns false;
                // textures loaded before the failure stay assigned.
                Console.WriteLine("Catching unknown exception: {0} in ButtonBase::LoadContent()\nStack Trace:{1}\n", e.Message, e.StackTrace);
                Initialized = false;
                return false;
            }
        }

        /// <summary>
        /// Both states change together so the drawn image follows at once.
        /// </summary>
        public virtual void Up()
        {
            _BtnState = OSButtonState.Up;
            _BtnImgState = _BtnState;
        }

        public virtual void Down()
        {
            _BtnState = OSButtonState.Down;
            _BtnImgState = _BtnState;
        }

        public override void Input()
        {
            // The triggers are cleared first so that each one lasts a single frame.
            ReleaseTrigger = false;
            PressTrigger = false;
            // A disabled or hidden button drops any press in progress and fires no delegates, but
            // base.Input still runs.
            if (IsDisabled || !Visible)
            {
                IsPressed = false;
                base.Input();
                return;
            }

            // Keyboard input
            if (_Hotkey != 0)
            {
                // Handles only the frame the key goes down, so holding it does not repeat the
                // press.
                if (_Engine != null && _Engine.InputMgr.IsNewKeyPress(_Hotkey))
                {
                    if (_Engine.InputMgr.CurrentKeyboardState.IsKeyDown(_Hotkey))
                    {
                        // Toggle flips between Up and Down on each new press; Momentary goes Down
                        // until release.
                        if (BtnType == ButtonType.Toggle)
                        {
                            if (_BtnState == OSButtonState.Up)
                            {
                                _BtnState = OSButtonState.Down;
                                _BtnImgState = _BtnState;
                            }
                            else
                            {
                                _BtnState = OSButtonState.Up;
                                _BtnImgState = _BtnState;
                            }
                        }
                        else if (BtnType == ButtonType.Momentary)
                        {
                            _BtnState = OSButtonState.Down;
                            _BtnImgState = _BtnState;
                        }
                        IsPressed = true;
                    }
                    // The pressed delegate is called on every new key press, outside the IsKeyDown
                    // check above.
                    if (OnButtonPressed != null)
                    {
                        OnButtonPressed(_Hotkey);
                    }
                }

                // The release branch runs on the frame the key goes up.
                if (_Engine != null && _Engine.InputMgr.IsNewKeyRelease(_Hotkey))
                {
                    // ReleaseTrigger and the released delegate need a press recorded by IsPressed.
                    if (IsPressed)
                    {
                        IsPressed = false;
                        ReleaseTrigger = true;
                        if (OnButtonReleased != null)
                        {
                            OnButtonReleased(_Hotkey);
                        }
                    }
                    else
                    {
                        ReleaseTrigger = false;
                    }
                    IsPressed = false;
                    // Only Momentary returns to Up on release; a Toggle keeps the state set by the
                    // press.
                    if (BtnType == ButtonType.Momentary)
                    {
                        _BtnState = OSButtonState.Up;
                        _BtnImgState = _BtnState;
                    }
                }
            }

            //Button Input
            if (_HotButton != 0)
            {
                // The gamepad path follows the same rules as the keyboard path, but reads only
                // player one.
                if (_Engine != null)
                {
                    if (_Engine.InputMgr.IsNewButtonPress(_HotButton, PlayerIndex.One))
                    {
                        if (BtnType == ButtonType.Toggle)
                        {
                            if (_BtnState == OSButtonState.Up)
                            {
                                _BtnState = OSButtonState.Down;
                                _BtnImgState = _BtnState;
                            }
                            else
                            {
                                _BtnState = OSButtonState.Up;
                                _BtnImgState = _BtnState;
                            }
                        }
                        else if (BtnType == ButtonType.Momentary)
                        {
                            _BtnState = OSButtonState.Down;
                            _BtnImgState = _BtnState;
                        }
                        IsPressed = true;
                        if (OnButtonPressed != null)
                        {
                            OnButtonPressed(_Hotkey);
                        }
                    }
                    if (_Engine.InputMgr.IsNewButtonRelease(_HotButton, PlayerIndex.One))
                    {
                        if (IsPressed)
                        {
                            IsPressed = false;
                            ReleaseTrigger = true;
                            if (OnButtonReleased != null)
                            {
                                OnButtonReleased(_Hotkey);
                            }
                        }
                        if (BtnType == ButtonType.Momentary)
                        {
                            _BtnState = OSButtonState.Up;
                            _BtnImgState = _BtnState;
                        }
                    }
                }
            }

            // Mouse Input
            if(_Engine != null)
            {
                // The mouse state is read once, and both the release and press checks below test
                // that same position.
                MouseState mouseState = _Engine.InputMgr.GetCurrentMouseState(this);

                // The release is handled before the press, so if both edges come in one frame the
                // press wins.
                if (_Engine.InputMgr.IsNewLeftMouseRelease())
                {
                    // The hit box is Position plus Width and Height, not the scaled texture size,
                    // and the <= tests include the right and bottom edges.
                    Rectangle buttonMouseBounds = new Rectangle((int)Position.X, (int)Position.Y, Width, Height);
                    if (mouseState.X >= buttonMouseBounds.Left &&
                        mouseState.X <= buttonMouseBounds.Right &&
                        mouseState.Y >= buttonMouseBounds.Top &&
                        mouseState.Y <= buttonMouseBounds.Bottom)
                    {
                        if (IsPressed)
                        {
                            ReleaseTrigger = true;
                            IsPressed = false;
                            // Only the image is synced here; a Toggle keeps the state it got from
                            // the press.
                            _BtnImgState = _BtnState;
                            if (OnButtonReleased != null)
                            {
                                OnButtonReleased(_Hotkey);
                            }
                        }
                    }
                    else
                    {
                        // Releasing outside the button pops a Momentary back to Up without a
                        // release event; a Toggle keeps its state.
                        if (BtnType != ButtonType.Toggle)
                        {
                            ReleaseTrigger = false;
                            Up();
                        }
                    }
                    // Any left release ends the press, inside or outside the button.
                    IsPressed = false;
                    _BtnImgState = _BtnState;
                }

                if (_Engine != null && _Engine.InputMgr.IsNewLeftMousePress())
                {
                    Rectangle buttonMouseBounds = new Rectangle((int)Position.X, (int)Position.Y, Width, Height);
                    if (mouseState.X >= buttonMouseBounds.Left &&
                        mouseState.X <= buttonMouseBounds.Right &&
                        mouseState.Y >= buttonMouseBounds.Top &&
                        mouseState.Y <= buttonMouseBounds.Bottom)
                    {
                        // A press inside the button sets PressTrigger, which the keyboard and
                        // gamepad paths do not set.
                        PressTrigger = true;
                        IsPressed = true;
                        if (BtnType == ButtonType.Toggle)
                        {
                            if (_BtnState == OSButtonState.Up)
                            {
                                _BtnState = OSButtonState.Down;
                                _BtnImgState = _BtnState;
                            }
                            else
                            {
                                _BtnState = OSButtonState.Up;
                                _BtnImgState = _BtnState;
                            }
                           
                        }
                        else if (BtnType == ButtonType.Momentary)
                        {
                            _BtnState = OSButtonState.Down;
                            _BtnImgState = _BtnState;
                        }
                        if (OnButtonPressed != null)
                        {
                            OnButtonPressed(_Hotkey);
                        }
                    }
                    else
                    {
                        // A press outside a Momentary button only clears IsPressed; a Toggle is
                        // left as it is.
                        if (BtnType != ButtonType.Toggle)
                        {
                            IsPressed = false;
                            _BtnImgState = _BtnState;
                        }
                    }
                }
                
                // While the left button is up, a Momentary that is not pressed is forced to Up
                // each frame, so a Down state cannot stick after a release is missed.
                if (mouseState.LeftButton == ButtonState.Released)
                {
                    if (BtnType == ButtonType.Momentary)
                    {
                        if (!IsPressed)
                        {
                            _BtnState = OSButtonState.Up;
                            _BtnImgState = _BtnState;
                        }
                    }
                }
            }

            // Base input runs last, after this button's state is final for the frame.
            base.Input();
        }

        /// <summary>
        /// Marks taps and double taps as handled without changing the button state; taps on touch
        /// input do not press the button here.
        /// </summary>
        void OnButtonTouched(GestureSample gesture, ref bool handled)
        {
            if ((gesture.GestureType == GestureType.Tap) ||
                (gesture.GestureType == GestureType.DoubleTap))
            {
                handled = true;
            }
        }

        public override void Draw()
        {
            // The depth is capped at .99997 so that adding .00003 below gives at most 1.0.
            float nDepth = Math.Min(.99997f, this.Depth);

            if (!Visible)
            {
                return;
            }

            // When disabled and a disabled texture exists, only that texture is drawn, with the
            // normal color, whatever the button state is.
            if (IsDisabled && _DisabledButtonTexture != null)
            {
                _Engine.DrawSpriteObject(Panel, _DisabledButtonTexture,
                                         Position, _TextureRect, ScreenComponentColor, 0.0f,
                                         Origin,
                                         Scale,
                                         SpriteEffects.None,
                                         nDepth + .00003f);
                return;
            }

            Color localColor = ScreenComponentColor;

            // Without a disabled texture, the normal textures are drawn at half brightness; for
            // example R 200 becomes 100, and alpha is left as it is.
            if(IsDisabled)
            {
                localColor.R /= 2;
                localColor.G /= 2;
                localColor.B /= 2;
            }

            // Draw uses the image state, not the logical state, so callers can change the look
            // through BtnState, Up or Down.
            switch (_BtnImgState)
            {
                case OSButtonState.Up:
                    {
                        if (_UpButtonTexture != null)
                        {
                            _Engine.DrawSpriteObject(Panel, _UpButtonTexture,
                                                    Position, _TextureRect, localColor, 0.0f,
                                                    Origin,
                                                    Scale,
                                                    SpriteEffects.None,
                                                    nDepth + .00003f);
                        }

                        // The highlight is drawn only in the Up state, at full color and at a
                        // depth .00002 lower than the up texture.
                        if (_HighlightButtonTexture != null)
                        {
                            _Engine.DrawSpriteObject(Panel, _HighlightButtonTexture,
                                                    Position, _TextureRect, ScreenComponentColor, 0.0f,
                                                    Origin,
                                                    Scale,
                                                    SpriteEffects.None,
                                                    nDepth + .00001f);
                        }

                        break;
                    }
                // The Down state draws only the down texture, with no highlight.
                case OSButtonState.Down:
                    {
                        if (_DownButtonTexture != null)
                        {
                            _Engine.DrawSpriteObject(Panel, _DownButtonTexture,
                                                    Position, _TextureRect, localColor, 0.0f,
                                                    Origin,
                                                    Scale,
                                                    SpriteEffects.None,
                                                    nDepth + .00003f);
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Unhooks the gesture handlers and clears both delegates so the button holds no references
        /// to its callers after disposal.
        /// </summary>
        public override void Dispose()
        {
            OnTouchGesture -= OnButtonTouched;
            OnOtherGesture -= OnButtonTouched;
            OnButtonPressed = null;
            OnButtonReleased = null;
            base.Dispose();
        }

        /// <summary>
        /// Does nothing; the button keeps its state when an item reset is signalled.
        /// </summary>
        public override void SignalTicketOfItemReset()
        {
        }
    }
}
