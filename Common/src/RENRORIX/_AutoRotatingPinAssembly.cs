/*
 * Provides two pieces of on-screen text entry: an abstract keyboard screen that holds the state
 * every keyboard variant shares, and a single-line input field. VirtualKeyBoardBase keeps the
 * callback, the field being edited, the title, description and typed text, and the colour scheme.
 * Its subclasses supply the showing and hiding; removal hides the keyboard first, and disposal
 * drops the callback. InputFieldButton draws a rounded, bordered background texture built in its
 * constructor, with its text on top. It recomputes the text's scale and offset whenever the text
 * or font size changes, and again once LoadContent has loaded the font. An empty field shows grey
 * placeholder text, and a disabled field draws its background with a separate tint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CommonShared;

namespace RENRORIX
{
    public abstract class VirtualKeyBoardBase : GameScreen, Common.Engine.IVirtualKeyboard
    {
        /// <summary>
        /// Dispose sets this to null, so a disposed keyboard holds no reference back to the caller.
        /// </summary>
        protected Common.Engine.CallBack _CallBackMethod;
        protected string _KeyboardFont;

        protected Microsoft.Xna.Framework.Color _InputArea_BackgroundColor;
        protected Microsoft.Xna.Framework.Color _InputArea_Foregroundcolor;

        protected Microsoft.Xna.Framework.Color _KeyboardBackgroundColor;
        protected Microsoft.Xna.Framework.Color _KeyBackgroundColor_Up;
        protected Microsoft.Xna.Framework.Color _KeyBackgroundColor_Down;

        protected Microsoft.Xna.Framework.Color _KeyForegroundColor;

        protected Microsoft.Xna.Framework.Color _TitleColor;
        protected Microsoft.Xna.Framework.Color _DescriptionColor;

        protected RENRORIX.Contracts.ITextField _CurrentTextField;

        /// <summary>
        /// Shows keyboard and swipes to the new singup field
        /// </summary>
        /// <param name="_callBackMethod">the callback method</param>
        /// <param name="field">the field we are interefacing with</param>
        /// <param name="componentTooverlay">the component to overlay</param>
        /// <param name="title">The title of the modal box.</param>
        /// <param name="description">The description of the modal box.</param>
        /// <param name="currentString">Value input from the sign-up form, to be displayed in the target text box area of the keyboard.</param>
        /// <param name="placeholder">Value input from the sign-up form, to be displayed in the target text box area of the keyboard if currentString is empty.</param>
        /// <returns></returns>
        public abstract bool ShowKeyBoard(Common.Engine.CallBack _callBackMethod, RENRORIX.Contracts.ITextField field, ScreenComponent componentTooverlay, string title, string description, string currentString, string placeholder, Common.Engine.KeyboardTypes keyboardtype = Common.Engine.KeyboardTypes.TEXT, float fontSizeOverride = 0.0f);

        /// <summary>
        /// Shows keyboard and swipes to the new singup field
        /// </summary>
        /// <param name="_callBackMethod">the callback method</param>
        /// <param name="field">the field we are interefacing with</param>
        /// <param name="componentTooverlay">the component to overlay</param>
        /// <returns></returns>
        public abstract bool ShowKeyBoard(Common.Engine.CallBack _callBackMethod, RENRORIX.Contracts.ITextField field, ScreenComponent componentTooverlay, string _currentString, Common.Engine.KeyboardTypes keyboardtype = Common.Engine.KeyboardTypes.TEXT, float fontSizeOverride = 0.0f);

        /// <summary>
        /// Shows keyboard and swipes to the new singup field
        /// </summary>
        /// <param name="_callBackMethod">the callback method</param>
        /// <param name="field">the field we are interefacing with</param>
        /// <param name="componentTooverlay">the component to overlay</param>
        /// <returns></returns>
        public abstract bool ShowKeyBoard(Common.Engine.CallBack _callBackMethod, RENRORIX.Contracts.ITextField field, ScreenComponent componentTooverlay, Common.Engine.KeyboardTypes keyboardtype = Common.Engine.KeyboardTypes.TEXT, float fontSizeOverride = 0.0f);

        /// <summary>
        /// Shows the keyboard with the default option based on current language
        /// </summary>
        /// <param name="_callBackMethod"></param>
        /// <returns></returns>
        public abstract bool ShowKeyBoard(Common.Engine.CallBack _callBackMethod);

        /// <summary>
        /// Hides the keybiard, does not trigger the callback
        /// </summary>
        /// <returns></returns>
        public abstract bool HideKeyBoard();

        /// <summary>
        /// Hides the keyboard, triggers callback conditionally
        /// </summary>
        /// <param name="triggerCallBack"></param>
        /// <returns></returns>
        public abstract bool HideKeyBoard(bool triggerCallBack);

        #region Settings/Properties
        /// <summary>
        /// Reads the same backing field as RawInputString with leading and trailing white space
        /// removed, so "  abc " comes back as "abc". Setting either property replaces the raw text.
        /// </summary>
        public virtual string InputString
        {
            get
            {
                return _RawInputString.Trim();
            }
            protected set
            {
                _RawInputString = value;
            }
        }

        /// <summary>
        /// Returns the text exactly as typed, spaces included.
        /// </summary>
        public virtual string RawInputString
        {
            get
            {
                return _RawInputString;
            }
            protected set
            {
                _RawInputString = value;
            }
        }

        public virtual string TitleString
        {
            get
            {
                return _TitleString;
            }
            protected set
            {
                _TitleString = value;
            }
        }

        public virtual string DescriptionString
        {
            get
            {
                return _DescriptionString;
            }
            protected set
            {
                _DescriptionString = value;
            }
        }

        /// <summary>
        /// Each colour property only stores its value in the protected field. The live colours
        /// start as Color's default, with every channel zero, until something sets them.
        /// </summary>
        public virtual Microsoft.Xna.Framework.Color InputArea_BackgroundColor
        {
            get
            {
                return _InputArea_BackgroundColor;
            }
            set
            {
                _InputArea_BackgroundColor = value;
            }
        }

        public virtual Microsoft.Xna.Framework.Color InputArea_Foregroundcolor
        {
            get
            {
                return _InputArea_Foregroundcolor;
            }
            set
            {
                _InputArea_Foregroundcolor = value;
            }
        }

        public virtual Microsoft.Xna.Framework.Color KeyboardBackgroundColor
        {
            get
            {
                return _KeyboardBackgroundColor;
            }
            set
            {
                _KeyboardBackgroundColor = value;
            }
        }

        public virtual Microsoft.Xna.Framework.Color KeyBackgroundColor_Up
        {
            get
            {
                return _KeyBackgroundColor_Up;
            }
            set
            {
                _KeyBackgroundColor_Up = value;
            }
        }

        public virtual Microsoft.Xna.Framework.Color KeyBackgroundColor_Down
        {
            get
            {
                return _KeyBackgroundColor_Down;
            }
            set
            {
                _KeyBackgroundColor_Down = value;
            }
        }

        public virtual Microsoft.Xna.Framework.Color KeyForegroundColor
        {
            get
            {
                return _KeyForegroundColor;
            }
            set
            {
                _KeyForegroundColor = value;
            }
        }

        public virtual Microsoft.Xna.Framework.Color TitleColor
        {
            get
            {
                return _TitleColor;
            }
            set
            {
                _TitleColor = value;
            }
        }

        public virtual Microsoft.Xna.Framework.Color DescriptionColor
        {
            get
            {
                return _DescriptionColor;
            }
            set
            {
                _DescriptionColor = value;
            }
        }

        /// <summary>
        /// Starts as an empty string, so InputString can trim it before anything has been typed.
        /// </summary>
        protected string _RawInputString = "";
        protected string _TitleString = string.Empty;
        protected string _DescriptionString = string.Empty;

        /// <summary>
        /// These defaults are kept apart from the live colours; SetKeyboardColors writes only the
        /// live ones.
        /// </summary>
        protected Microsoft.Xna.Framework.Color _DefaultInputArea_BackgroundColor = new Microsoft.Xna.Framework.Color(220, 220, 220, 255); // Gainesboro
        protected Microsoft.Xna.Framework.Color _DefaultInputArea_Foregroundcolor = new Microsoft.Xna.Framework.Color(000, 000, 000, 255); // Black

        protected Microsoft.Xna.Framework.Color _DefaultKeyboardBackgroundColor = new Microsoft.Xna.Framework.Color(128, 128, 128, 255); // Gray
        protected Microsoft.Xna.Framework.Color _DefaultKeyBackgroundColor_Up = new Microsoft.Xna.Framework.Color(169, 169, 169, 255); // Dark Gray
        protected Microsoft.Xna.Framework.Color _DefaultKeyBackgroundColor_Down = new Microsoft.Xna.Framework.Color(211, 211, 211, 255); // Light Gray

        protected Microsoft.Xna.Framework.Color _DefaultKeyForegroundColor = new Microsoft.Xna.Framework.Color(000, 000, 000, 255); // Black

        protected Microsoft.Xna.Framework.Color _DefaultTitleColor = new Microsoft.Xna.Framework.Color(255, 255, 255, 255);// White
        protected Microsoft.Xna.Framework.Color _DefaultDescriptionColor = new Microsoft.Xna.Framework.Color(200, 200, 200, 255);
        #endregion

        #region Interface_Functions
        /// <summary>
        /// Starts hidden at depth 0.1 and is sized to the engine's reference display. Only input is
        /// marked as blocked; drawing and updating stay unblocked.
        /// </summary>
        public VirtualKeyBoardBase(RENRORIX.Contracts.IGameScreen parentScreen, RENRORIX.Contracts.IMCPContentMgr contentManager,PanelScaler panel)
            : base(parentScreen, contentManager, "RENRORIX Keyboard", panel,Common.Engine.EngineSettings.ReferenceDisplayWidth,Common.Engine.EngineSettings.ReferenceDisplayHeight)
        {
            Visible = false;
            Depth = 0.1f;

            // The base constructor sets Panel; giving it the screen's depth makes the two values
            // equal from the start.
            Panel.Depth = Depth;
            BlocksDraw = false;
            BlocksInput =  true;
            BlocksUpdate = false;
        }

        /// <summary>
        /// Clears the callback and the initialized flag before the base class disposes, so the
        /// instance reads as uninitialized afterwards.
        /// </summary>
        public override void Dispose()
        {
            _CallBackMethod = null;
            _Initialized = false;
            base.Dispose();
        }

        /// <summary>
        /// Passes false, so hiding as part of removal does not ask for the callback.
        /// </summary>
        public override void Remove()
        {
            HideKeyBoard(false);
            base.Remove();
        }

        /// <summary>
        /// Same as Remove: the keyboard is hidden without the callback before the component goes
        /// away.
        /// </summary>
        public override void RemoveComponent()
        {
            HideKeyBoard(false);
            base.RemoveComponent();
        }

        /// <summary>
        /// The parameters are not in property order. _keyColorUp and _keyColorDown set the key
        /// background colours, and _fontColor sets the key text colour. The two _InputString values
        /// set the input area's background and text. Each value goes through the virtual property,
        /// so a subclass override sees the change.
        /// </summary>
        public virtual void SetKeyboardColors(Microsoft.Xna.Framework.Color _keyboardBackgroundColor, Microsoft.Xna.Framework.Color _keyColorUp, Microsoft.Xna.Framework.Color _keyColorDown, Microsoft.Xna.Framework.Color _fontColor, Microsoft.Xna.Framework.Color _InputStringBackgroundColor, Microsoft.Xna.Framework.Color _InputStringFontColor, Microsoft.Xna.Framework.Color _titleColor, Microsoft.Xna.Framework.Color _descriptionColor)
        {
            KeyboardBackgroundColor = _keyboardBackgroundColor;
            KeyBackgroundColor_Down = _keyColorDown;
            KeyBackgroundColor_Up = _keyColorUp;
            KeyForegroundColor = _fontColor;
            InputArea_BackgroundColor = _InputStringBackgroundColor;
            InputArea_Foregroundcolor = _InputStringFontColor;
            TitleColor = _titleColor;
            DescriptionColor = _descriptionColor;
        }
        #endregion
    }
}

namespace RENRORIX
{
    /// <summary>
    /// An area which displays text between a border. The text should be a single line.
    /// </summary>
    public class InputFieldButton : OnScreenButton, RENRORIX.Contracts.ITextField
    {
        /// <summary>
        /// The distance from Position to the top-left corner of the text. CalcTextSize recomputes
        /// it, and Draw adds it to Position.
        /// </summary>
        private Vector2 textPositionScaleOffset = new Vector2(0, 0);
        public RENRORIX.Contracts.CenterMode TextCenterMode { get; set; }
        
        /// <summary>
        /// Only the constructor sets the backing field, and it does so after Text has been
        /// assigned. The first layout pass therefore runs without the placeholder; LoadContent's
        /// reassignment of Text lays the field out again with it.
        /// </summary>
        private string _PlaceHolderText;
        public string PlaceHolderText
        {
            get
            {
                return _PlaceHolderText;
            }
            private set
            {
                _PlaceHolderText = value;
            }
        }

        /// <summary>
        /// Every assignment reruns CalcTextSize, which also turns null into an empty string.
        /// </summary>
        public override string Text
        {
            get
            {
                return _BtnText;
            }
            set
            {
                _BtnText = value;
                CalcTextSize();
            }
        }

        /// <summary>
        /// Below 1, the text is fitted to the field height; from 1 up, it is the height the scaled
        /// text should reach. LoadContent truncates it to choose a system font, so a later change
        /// rescales the text but does not reload the font.
        /// </summary>
        private float _FontSize;
        public float FontSize
        {
            get
            {
                return _FontSize;
            }
            set
            {
                _FontSize = value;
                CalcTextSize();
            }
        }

        /// <summary>
        /// The constructor sets this to true; when it is false, Draw shows only the background in
        /// both states.
        /// </summary>
        public bool TextVisible
        {
            get;
            set;
        }

        /// <summary>
        /// A read-only view of ScreenComponentColor, which the constructor and SetColors set from
        /// the font colour.
        /// </summary>
        public Color FontColor
        {
            get
            {
                return ScreenComponentColor;
            }
        }

        /// <summary>
        /// These are stored only. Draw uses the background texture built in the constructor, so
        /// changing them later does not change the border on screen.
        /// </summary>
        public Color BorderColor;
        public int BorderWidth;

        public bool TextCensored { get; set; }

        /// <summary>
        /// assumes font is set
        /// </summary>
        private void CalcTextSize()
        {
            // Stays zero when no font is loaded, and the vertical offset then reduces to half the
            // height.
            Vector2 pos = Vector2.Zero;
            string testString = _BtnText;

            // A null text is stored back as an empty string. An empty field is then measured by
            // its placeholder, so the placeholder is fitted the same way as real text.
            if (string.IsNullOrEmpty(_BtnText))
            {
                _BtnText = "";
                if (!string.IsNullOrEmpty(_PlaceHolderText))
                {
                    testString = _PlaceHolderText;
                }
                else
                {
                    testString = _BtnText;
                }
            }

            if (_BtnFont != null)
            {
                pos = _BtnFont.MeasureString(testString);
            }

            // Worked example with _WidthHeight at 200 by 40 and the string measuring 150 by 20.
            // The width ratio is 200 × 0.98 / 150 ≈ 1.307. The height ratio is 40 × 0.98 / 20 =
            // 1.96 with FontSize 0, or 30 / 20 = 1.5 with FontSize 30. The smaller ratio, 1.307,
            // wins, so the text fills 98% of the width.
            if (_BtnFont != null)
            {
                // Figure out which ratio is smaller
                float sizeByWidth = this._WidthHeight.X * 0.98f / _BtnFont.MeasureString(testString).X;
                float sizeByHigh;
                if (  FontSize < 1)
                {
                    sizeByHigh = this._WidthHeight.Y * 0.98f / _BtnFont.MeasureString(testString).Y;
                }
                else
                {
                    sizeByHigh = FontSize / _BtnFont.MeasureString(testString).Y;
                }

                if (sizeByHigh > sizeByWidth)
                {
                    this.TextScale = sizeByWidth;
                }
                else
                {
                    this.TextScale = sizeByHigh;
                }
            }

            // With a zero origin, the offsets below place the text's top-left corner, and the
            // rotation and scaling in Draw pivot on that corner.
            this._FontOrigin = Vector2.Zero;

            
            // Every mode, Upper and Bottom included, centres the text vertically. With Height 40,
            // text 20 high and a scale of 1.5, the offset is 20 - 15 = 5.
            textPositionScaleOffset.Y = this.Height / 2 - (pos.Y * this.TextScale / 2);

            switch (this.TextCenterMode)
            {
                case RENRORIX.Contracts.CenterMode.UpperLeft:
                case RENRORIX.Contracts.CenterMode.Middle_Left:
                case RENRORIX.Contracts.CenterMode.BottomLeft:
                    // Left modes start the text 2% of the width in from the left edge, which is 4
                    // units on a field 200 wide.
                    textPositionScaleOffset.X = this.Width * 0.02f;
                    break;
                case RENRORIX.Contracts.CenterMode.UpperCenter:
                case RENRORIX.Contracts.CenterMode.MiddleCenter:
                case RENRORIX.Contracts.CenterMode.BottomCenter:
                    // The font origin is zero, so half the scaled text width is taken off mid-width
                    // to centre the text there.
                    textPositionScaleOffset.X = this.Width / 2 - (pos.X * this.TextScale / 2);
                    break;
                case RENRORIX.Contracts.CenterMode.UpperRight:
                case RENRORIX.Contracts.CenterMode.Middle_Right:
                case RENRORIX.Contracts.CenterMode.BottomRight:
                    // Right modes end the text 2% short of the right edge. A width of 200 and
                    // scaled text 150 wide give 196 - 150 = 46.
                    textPositionScaleOffset.X = this.Width * 0.98f - (pos.X * this.TextScale);
                    break;
            }
        }

        /// <summary>
        /// Starts true and changes only through SetInputEnabled; IsInputEnabled exposes it
        /// read-only.
        /// </summary>
        private bool inputEnabled = true;
        public bool IsInputEnabled
        {
            get
            {
                return inputEnabled;
            }
        }

        /// <summary>
        /// The tint for the background while input is disabled; the constructor sets it to Gray.
        /// </summary>
        public Color DisabledColor;
        /// <summary>
        /// Built once in the constructor and may be null, in which case Draw skips the background.
        /// </summary>
        private Texture2D _Background;
        private Rectangle _Background_Rect;

        /// <summary>
        /// The base receives Color.White as its colour, and the field's own colours are applied
        /// afterwards.
        /// </summary>
        public InputFieldButton(RENRORIX.Contracts.IGameScreen parentScreen, RENRORIX.Contracts.IMCPContentMgr contentManager, PanelScaler panel, string buttonID, Vector2 position, int width, int height, string fontname, string btntext, int borderWidth, int radius, Color borderColor, Color fillColor, Color fontColor, RENRORIX.Contracts.CenterMode textalignment = RENRORIX.Contracts.CenterMode.UpperLeft, Keys hotkey = Keys.None, string placeholderText = "")
            : base(parentScreen, contentManager, panel, position, width, height, fontname, btntext, Color.White, ButtonType.Momentary, OSButtonState.Up, hotkey)
        {
            this.TextVisible = true;

            this.ButtonID = buttonID;
            
            textPositionScaleOffset = new Vector2(0, 0);
            ScreenComponentColor = fontColor;
            TextCenterMode = textalignment;
            Text = btntext;
            BorderColor = borderColor;
            // A negative border width is stored as 0.
            BorderWidth = borderWidth < 0? 0 : borderWidth;
            DisabledColor = Color.Gray;
            _PlaceHolderText = placeholderText;
            Origin = Vector2.Zero;
            
            // Sized from Width and Height at construction. The source rectangle covers the whole
            // texture, so the texture is drawn in full.
            this._Background = Common.Engine.RoundedRectangle.CreateBorderedRectangle(_Engine.GraphicsDevice, Width, Height, radius, borderWidth, borderColor, fillColor);
            if (_Background != null)
            {
                this._Background_Rect = new Rectangle(0, 0, _Background.Width, _Background.Height);
            }
            
        }

        /// <summary>
        /// Loads the content.
        /// </summary>
        /// <returns></returns>
        public override bool LoadContent()
        {
            // Without a content manager no font can load, so the method returns false before
            // loading anything.
            if (_ContentManager == null)
                { return false; }

            try
            {
                // Get System Font which most closely matches the desired size
                if (this._FontName == DefaultTexture)
                {
                    // The requested size is FontSize truncated to an int, which is 0 unless
                    // FontSize was set first.
                    _BtnFont = _ContentManager.Load<SpriteFont>(this,MiscUtilityFunctions.GetSystemFontNameCloseToSize((int)_FontSize, "Open_Sans_Bold.xnb"));
                }
                else if (_FontName != null)
                {
                    _BtnFont = _ContentManager.Load<SpriteFont>(this,MiscUtilityFunctions.GetSystemFontNameCloseToSize((int)_FontSize, _FontName));
                }
                // The scale is recalculated first. Text is then assigned to itself only to rerun
                // CalcTextSize now that the font exists, and this pass also picks up the
                // placeholder.
                CalculateScale();
                this.Text = this.Text;
                this.Initialized = true;
                return true;
            }
            catch (System.Exception ex)
            {
                // Any load failure is printed, leaves the field uninitialized and returns false.
                Console.WriteLine("Catching unknown exception: {0} in TextBoxButton::LoadContent()\n", ex.Message);
                this.Initialized = false;
                return false; 
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void Draw()
        {
            if (!Visible)
            {
                return;
            }

            // The offset comes from the last CalcTextSize run and is not recomputed each frame, so
            // moving Position moves the text with it.
            Vector2 currentPosition = Position + textPositionScaleOffset;

            #region enabled
            if (this.inputEnabled)
            {
                if (_Background != null)
                {
                    // The background's depth sits a tiny step above the text's Depth, which keeps
                    // the two layers in a fixed order; _BtnColor tints it.
                    _Engine.DrawSpriteObject(Panel, this._Background, Position, _Background_Rect, _BtnColor, Rotation, Vector2.Zero, Scale, SpriteEffects.None, this.Depth + 0.0000001f);
                }

                if (_BtnFont != null && _BtnText != null)
                {
                    // Because the origin is zero, the 5% pressed shrink pulls the text toward its
                    // top-left corner, not its centre.
                    float scale = 1;

                    if (_BtnImgState == OSButtonState.Down)
                    {
                        scale = .95f; // A 5% scaling to give the illusion that the textbox/button is beening pushed down
                    }
                    if (this.TextVisible)
                    {
                        if (!string.IsNullOrEmpty(_BtnText))
                        {
                            _Engine.DrawStringObject(Panel, _BtnFont, _BtnText, currentPosition, ScreenComponentColor, Rotation, _FontOrigin, this.TextScale * scale * Scale, SpriteEffects.None, Depth);
                        }
                        else if (!string.IsNullOrEmpty(this._PlaceHolderText))
                        {
                            // The placeholder is drawn in a fixed mid grey of (150, 150, 150) that
                            // keeps only the font colour's alpha, so it fades along with the text.
                            _Engine.DrawStringObject(Panel, _BtnFont, this._PlaceHolderText, currentPosition, new Color((byte)150, (byte)150, (byte)150, ScreenComponentColor.A), Rotation, _FontOrigin, this.TextScale * scale * Scale, SpriteEffects.None, Depth);
                        }
                    }
                }
            }
            #endregion
            #region disabled
            else
            {
                #region Draw_Background  
                if (_Background != null)
                {
                    // Disabled look: the background is tinted with DisabledColor instead of
                    // _BtnColor.
                    _Engine.DrawSpriteObject(Panel, this._Background, Position, _Background_Rect, this.DisabledColor, Rotation, Vector2.Zero, Scale, SpriteEffects.None, this.Depth + 0.0000001f);
                }
                #endregion

                #region Draw_Text
                if (this.TextVisible)
                {
                    // In the disabled state the text is drawn without the pressed shrink and
                    // without a placeholder fallback.
                    _Engine.DrawStringObject(Panel, _BtnFont, _BtnText, currentPosition, ScreenComponentColor, Rotation, _FontOrigin, TextScale * Scale, SpriteEffects.None, Depth);
                }
                #endregion
            }
            #endregion

        }

        /// <summary>
        /// Set the colors.
        /// </summary>
        /// <param name="borderColor"></param>
        /// <param name="backgroundColor"></param>
        /// <param name="fontColor"></param>
        /// <param name="disabledColor"></param>
        public void SetColors(Color borderColor, Color backgroundColor, Color fontColor, Color disabledColor)
        {
            // _BtnColor is the tint Draw applies to the enabled background; BorderColor is stored
            // only.
            BorderColor = borderColor;
            _BtnColor = backgroundColor;
            ScreenComponentColor = fontColor;
            DisabledColor = disabledColor;
        }

        /// <summary>
        /// A new field takes input; with false it draws in its disabled look.
        /// </summary>
        public void SetInputEnabled(bool enabled)
        {
            // Draw reads this flag on each call, so the change shows on the next draw.
            inputEnabled = enabled;
        }
    }
}
