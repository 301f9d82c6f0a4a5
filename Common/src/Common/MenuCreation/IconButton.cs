using CommonShared;
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RENRORIX.Contracts;
using RENRORIX.Component;
using RENRORIX;
using XnaColor = Microsoft.Xna.Framework.Color;
using XnaVector2 = Microsoft.Xna.Framework.Vector2;
using XnaVector4 = Microsoft.Xna.Framework.Vector4;

namespace Common.MenuCreation
{
    public class IconButton : ButtonBase
    {
        #region Class Vars

        private string defaultFont = "Open_Sans.xnb";
        private string defaultBoldFont = "Open_Sans_Bold.xnb";
        protected string _Button_Icon_Location;
        protected XnaVector2 _Button_Text_Position = XnaVector2.Zero;
        protected SpriteAnimation _Button_Icon;

        protected SpriteFont _Font = null;
        protected XnaVector2 _FontScale;
        protected XnaColor _Button_Text_Color = XnaColor.White;

        protected string _Button_Text;

        public bool TruncateExcessiveText;

        private bool _Bold = false;

        protected int _AvailableTextHeight = 0;

        protected XnaColor _UpColor;
        protected XnaColor _DownColor;

        protected Texture2D _PlainTexture;
        protected Rectangle _PlainTextureRect;

        protected int _IconAndTextGap = 0;
        protected XnaVector4 _Padding;

        public enum ContentAlignment
        {
            LEFT, CENTER, RIGHT,

            // Other names callers use: the icon always comes first, so the "icon then text" and
            // left-hand names pack the content at the left, the centred ones in the middle.
            Left = LEFT, TopLeft = LEFT, TOP_LEFT = LEFT, MidLeft = LEFT, CenterLeft = LEFT, LeftCentered = LEFT, IconLeft = LEFT,
            ICON_THEN_TEXT = LEFT, ICON_COMES_BEFORE_TEXT = LEFT,
            Center = CENTER, Centered = CENTER, CenterContent = CENTER, MIDDLE = CENTER, TEXT_THEN_ICON = CENTER
        };
        protected ContentAlignment _ContentAlignment = ContentAlignment.CENTER;

        /// <value> If font size is 1.0, the text takes up the whole button height. It should never be 0. Limited 
        /// between 0.1 and 1.0. Example: if you want 50% of the button height to be the font, use 0.5f</value>
        protected float fontSizeHeightPercent = 0.5f;

        protected bool _NeedToCalculateTextPositionAndSize = false;
        private bool _NeedToUpdateFont = false;
        private bool _HideIcon = false;
        public string Button_Icon_Location
        {
            get { return _Button_Icon_Location; }
            set
            {
                if (_Button_Icon_Location != value)
                {
                    _Button_Icon_Location = value;
                    if (_Button_Icon != null)
                    {
                        _Button_Icon.LoadNewSprite(_Button_Icon_Location, 1, 1);
                    }
                }
            }
        }

        public string Button_Text
        {
            get { return _Button_Text; }
            set
            {
                if (_Button_Text != value)
                {
                    _Button_Text = value;
                    _NeedToCalculateTextPositionAndSize = true;
                }
            }
        }

        /// <summary>
        /// This is the width left for text after horizontal padding, the gap and a visible icon. It
        /// can be zero or negative on narrow buttons.
        /// </summary>
        protected virtual float GetAvailableTextWidth()
        {
            float ret = (float)_Width - Padding.X - Padding.Z - (float)_IconAndTextGap;

            if (_Button_Icon != null && _Button_Icon.Visible)
                ret -= (float)_Button_Icon.Width;

            return ret;
        }

        /// <summary> Takes text and returns a truncated and ... suffixed text that fits horizontally 
        /// in the button, if the truncate option is set to be true and conditions satisfy. </summary>
        protected string CalculateTextTruncation(string text)
        {
            string truncated = text;
            if (TruncateExcessiveText && _Font != null && !string.IsNullOrEmpty(text))
            {
                XnaVector2 textSize = _Font.MeasureString(text);
                // Width is estimated at the scale used for drawing, where the text takes
                // fontSizeHeightPercent of the button height.
                float initialYScale = (Height / textSize.Y) * fontSizeHeightPercent;
                float textWidth = textSize.X * initialYScale;
                float availableTextWidth = GetAvailableTextWidth();
                if (textWidth >= availableTextWidth)
                {
                    // The overflow is turned into a count of characters using the average width
                    // per character. Three more are cut to make room for the "..." suffix.
                    // Example: text of 10 characters that is 300 wide with 240 available overflows
                    // by 60. At 30 per character that is 2 characters, plus 3, so 5 are dropped.
                    float textLengthWhyAvailable = textWidth - availableTextWidth;
                    float widthPerChar = textWidth / text.Length;
                    int charsToMakeRoomFor = (int)(Math.Ceiling(textLengthWhyAvailable / widthPerChar) + 3);//width of "...";
                    // At least one original character must remain before the suffix. Otherwise
                    // only the ellipsis is shown.
                    if (text.Length - charsToMakeRoomFor >= 1)
                    {
                        truncated = string.Format("{0}...", text.Substring(0, text.Length - charsToMakeRoomFor));
                    }
                    else
                    {
                        truncated = "...";
                    }
                }
            }

            return truncated;
        }

        public float FontSizeHeightPercent
        {
            get { return fontSizeHeightPercent; }
            set
            {
                // Negative values become 0.1, but an exact 0 passes unchanged.
                if (value < 0)
                    value = 0.1f;
                if (value > 1)
                    value = 1f;

                if (fontSizeHeightPercent != value)
                {
                    fontSizeHeightPercent = value;
                    _NeedToCalculateTextPositionAndSize = true;
                }
            }
        }

        public bool Bold
        {
            get { return _Bold; }
            set
            {
                if (value != _Bold)
                {
                    _Bold = value;
                    _NeedToUpdateFont = true;
                }
            }
        }

        public bool UsePremultipliedAlpha { get; set; }

        public XnaColor UpColor { get { return _UpColor; } set { _UpColor = value; } }

        public XnaColor DownColor { get { return _DownColor; } set { _DownColor = value; } }


        public int IconAndTextGap
        {
            get { return _IconAndTextGap; }
            set
            {
                if (value < 0)
                    value = 0;
                _IconAndTextGap = value;
            }
        }

        public XnaVector4 Padding
        {
            get { return _Padding; }
            set
            {
                if (value.X < 0)
                    value.X = 0;
                if (value.Y < 0)
                    value.Y = 0;
                if (value.Z < 0)
                    value.Z = 0;
                if (value.W < 0)
                    value.W = 0;
                if (_Padding != value)
                {
                    _Padding = value;
                    _NeedToCalculateTextPositionAndSize = true;
                }
            }
        }

        public override bool Visible
        {
            get { return base.Visible; }
            set
            {
                base.Visible = value;
                if (_Button_Icon != null)
                {
                    _Button_Icon.Visible = value;
                }
            }
        }

        /// <summary> Sets the screen position to draw this button at. </summary>
        public override Vector2 Position
        {
            get { return base.Position; }
            set
            {
                // Layout is only recomputed when the position really moves, and it is recomputed
                // at once instead of being deferred to Update.
                if (base.Position.X != value.X || base.Position.Y != value.Y)
                {
                    base.Position = value;
                    CalculateTextAndIconPositionSize();
                }
            }
        }

        public ContentAlignment Alignment
        {
            get { return _ContentAlignment; }
            set { _ContentAlignment = value; }
        }

        public override float Depth
        {
            get
            {
                return base.Depth;
            }
            set
            {
                base.Depth = value;

                if (_Button_Icon != null)
                {
                    // The icon sits 0.001 in front of the button, kept within the 0..1 depth
                    // range. The text uses the same offset in Draw.
                    float iconDepth = Math.Max(base.Depth - 0.001f, 0f);
                    iconDepth = Math.Min(iconDepth, 1f);
                    _Button_Icon.Depth = iconDepth;
                }
            }
        }


        #endregion


        #region Constructors

        public IconButton(string id, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel, Vector2 position, int width, int height, ButtonType btntype = ButtonType.Momentary, OSButtonState startingstate = OSButtonState.Up,
                     string upTextureName = null, string downTextureName = null, string highlightTextureName = null, string disabledTextureName = null)
            : base(id, parentScreen, contentManager, panel, position, width, height, XnaColor.White, btntype, startingstate, upTextureName, downTextureName, highlightTextureName, disabledTextureName, Microsoft.Xna.Framework.Input.Keys.None, true)
        {
            Initialize();
            Width = width;
            Height = height;
            _AvailableTextHeight = Height;
        }
        public IconButton(string id, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel, Vector2 position, int width, int height, OSButtonState startingstate, ButtonType btntype,
             Texture2D upTexture, Texture2D downTexture, Texture2D highlightTexture, Texture2D disabledTexture)
            : base(id, parentScreen, contentManager, panel, position, width, height, XnaColor.White, btntype, startingstate, null, null, null, null, Microsoft.Xna.Framework.Input.Keys.None, true)
        {
            Initialize();
            Width = width;
            Height = height;
            _AvailableTextHeight = Height;
            _UpButtonTexture = upTexture;
            _DownButtonTexture = downTexture;
            _HighlightButtonTexture = highlightTexture;
            _DisabledButtonTexture = disabledTexture;
            // Textures are passed in rather than by name, so content is loaded here once the
            // textures are assigned.
            LoadContent();
        }
        public IconButton(String id, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel, Vector2 position, int width, int height, ButtonType btntype, OSButtonState startingstate,
            string upTextureName, string downTextureName, string highlightTextureName, string disabledTexturename, Microsoft.Xna.Framework.Input.Keys hotkey)
            : base(id, parentScreen, contentManager, panel, position, width, height, XnaColor.White, btntype, startingstate, upTextureName, downTextureName, highlightTextureName, disabledTexturename, hotkey, true)
        {
            Initialize();
            Width = width;
            Height = height;
            _AvailableTextHeight = Height;
        }

        #endregion

        #region Init

        protected virtual void Initialize()
        {
            _PlainTexture = _ContentManager.Load<Texture2D>(this, "Pixel.xnb");

            if (_PlainTexture != null)
            {
                _PlainTextureRect = new Rectangle(0, 0, _PlainTexture.Width, _PlainTexture.Height);
            }

            // The icon always exists after construction, even with no image. Layout uses its
            // position as the text anchor.
            _Button_Icon = new SpriteAnimation(this.Parent, _ContentManager, this.Panel);
            _Button_Text = string.Empty;
            Bold = false;
            _IconAndTextGap = 5;
            _Padding = new Vector4(5f, 5f, 5f, 5f);
            _UpColor = XnaColor.White;
            _DownColor = XnaColor.White;
            // Re-applies depth so the new icon is layered relative to the button.
            Depth = _Depth;
        }

        private void UpdateOrCreateFontToUse()
        {
            if (_ContentManager != null && (_Font == null || _NeedToUpdateFont))
            {
                _NeedToUpdateFont = false;
                if (_Bold)
                    _Font = _ContentManager.Load<SpriteFont>(this, MiscUtilityFunctions.GetSystemFontNameCloseToSize(_AvailableTextHeight, defaultBoldFont));
                else
                    _Font = _ContentManager.Load<SpriteFont>(this, MiscUtilityFunctions.GetSystemFontNameCloseToSize(_AvailableTextHeight, defaultFont));

                _NeedToCalculateTextPositionAndSize = true;
            }
        }

        /// <summary> Initialize Method that forwards to a more full method. </summary>
        /// <param name="text"> The text to display on the button. </param>
        /// <param name="textColor"> The text color. </param>
        /// <param name="fontHeightPercent"> The font height in relation to the button. </param>
        /// <param name="padding"> The button padding. </param>
        /// <param name="bold"> Whether to use the bold font. </param>
        public void SetUpButton(string iconLocation, string text, XnaColor textColor, XnaColor iconColor, float fontHeightPercent,
            Vector4 padding, bool bold = false)
        {
            SetUpButton(iconLocation, text, textColor, iconColor, fontHeightPercent, padding, _UpColor, _DownColor, bold);
        }

        /// <summary> Initialize Method that forwards to a more full method. </summary>
        /// <param name="text"> The text to display on the button. </param>
        /// <param name="textColor"> The text color. </param>
        /// <param name="fontHeightPercent"> The font height in relation to the button. </param>
        /// <param name="padding"> The button padding. </param>
        /// <param name="upColor"> The up color. </param>
        /// <param name="downColor"> The down color. </param>
        /// <param name="bold"> Whether to use the bold font. </param>
        public void SetUpButton(string iconLocation, string text, XnaColor textColor, XnaColor iconColor, float fontHeightPercent,
            Vector4 padding, XnaColor upColor, XnaColor downColor, bool bold = false)
        {
            SetUpButton(iconLocation, text, textColor, iconColor, fontHeightPercent, _IconAndTextGap, padding, _ContentAlignment, upColor, downColor, bold);
        }

        /// <summary> Initialize Method that defaults the rotation to 0 and forwards to a more full method. </summary>
        public void SetUpButton(string iconLocation, string text, XnaColor textColor, XnaColor iconColor, float fontHeightPercent,
            int iconTextGap, Vector4 padding, ContentAlignment alignment, XnaColor upColor, XnaColor downColor, bool bold = false, bool usePremultipliedAlpha = true)
        {
            SetUpButton(iconLocation, text, textColor, iconColor, fontHeightPercent, iconTextGap, padding, 0.0f, alignment, upColor, downColor, bold, usePremultipliedAlpha);
        }

        /// <summary> Sets up the button with the parmaters passed from the caller. </summary>
        /// <remarks> Set whatever parameters either one wants to use to generate the button. </remarks>
        /// <param name="iconLocation"> The texture name for the icon texture being passed in to be used for the button. </param>
        /// <param name="text"> The text intended to appear on the button. </param>
        /// <param name="textColor"> The text color, all text will be this color. </param>
        /// <param name="iconColor"> The color intended for hte icon, the icon will be this color. </param>
        /// <param name="fontHeightPercent"> The font height, negative values become .1 and values above 1 become 1.
        ///                                                   EG: If you input .5f, Font height will be half of the button height. </param>
        /// <param name="iconTextGap"> The icon text gap, the gap that exists between the icon and the text. </param>
        /// <param name="padding"> The button padding (Vector4). </param>
        /// <param name="rotation"> The rotation of the icon. </param>
        /// <param name="alignment"> The alignment of the content, Left, Center or Right. </param>
        /// <param name="upColor"> The Up Color, color of the button. </param>
        /// <param name="downColor"> The Down Color, will appear when you press on the button, color of the button when pressed. </param>
        /// <param name="bold"> Whether to use the bold font. </param>
        /// <param name="usePremultipliedAlpha"> Not used. </param>
        public void SetUpButton(string iconLocation, string text, XnaColor textColor, XnaColor iconColor, float fontHeightPercent,
            int iconTextGap, Vector4 padding, float rotation, ContentAlignment alignment, XnaColor upColor, XnaColor downColor, bool bold = false, bool usePremultipliedAlpha = true)
        {
            if (fontHeightPercent < 0)
                fontHeightPercent = 0.1f;
            if (fontHeightPercent > 1)
                fontHeightPercent = 1f;
            fontSizeHeightPercent = fontHeightPercent;

            // The font height is only derived once, while it still equals the full height set by
            // the constructors. Later calls keep the first derived value, so changing the percent
            // afterwards does not pick a different font size.
            if (_AvailableTextHeight == Height)
                _AvailableTextHeight = (int)((float)Height * fontHeightPercent);

            ScreenComponentColor = XnaColor.White;
            _Button_Icon_Location = iconLocation;
            _Button_Icon.LoadNewSprite(iconLocation, 1, 1);
            _Button_Icon.ScreenComponentColor = iconColor;
            _Button_Icon.Rotation = rotation;
            _Button_Icon.RemoveComponent();
            _Button_Text_Color = textColor;
            _IconAndTextGap = iconTextGap;
            // The field is set directly, so the negative clamping in Padding is skipped here. Gap
            // and alignment are also set directly.
            _Padding = padding;
            _ContentAlignment = alignment;
            _UpColor = upColor;
            _DownColor = downColor;
            Bold = bold;
            // Assigning Depth to itself re-runs the setter, so the newly loaded icon is placed
            // just in front of the button.
            Depth = Depth;
            Button_Text = text;

            // Forces a reload even when Bold did not change, because _AvailableTextHeight may have
            // changed above.
            _NeedToUpdateFont = true;
            UpdateOrCreateFontToUse();
            _NeedToCalculateTextPositionAndSize = true;
        }

        /// <summary> Sets the rotation of the icon. </summary>
        public void SetIconRotation(float rot)
        {
            if (_Button_Icon != null)
            {
                _Button_Icon.Rotation = rot;
            }
        }

        /// <summary> Calculates the text and icon position and size. /remarks Depends on the visibility of the icon and text in this iconbutton instance. </summary>
        protected virtual void CalculateTextAndIconPositionSize()
        {
            // The flag is cleared first so Draw can run after this pass.
            _NeedToCalculateTextPositionAndSize = false;

            float availableWidth = Width - _Padding.X - _Padding.Z;
            float availableHeight = Height - _Padding.Y - _Padding.W;

            float contentWidth = 0.0f;

            if (_Button_Icon != null)
            {
                // The icon is a square with a side equal to the padded height, centred inside the
                // left padding.
                _Button_Icon.Height = (int)availableHeight;
                _Button_Icon.Width = (int)availableHeight;
                // Both origin components use FrameSize.X, which assumes a square frame.
                _Button_Icon.Origin = new XnaVector2(_Button_Icon.FrameSize.X / 2f, _Button_Icon.FrameSize.X / 2f);
                _Button_Icon.Position = new XnaVector2(Position.X + Padding.X + _Button_Icon.Width / 2, Position.Y + Padding.Y + _Button_Icon.Height / 2);
			
                // An icon only takes up width when a location is set.
                if (!string.IsNullOrEmpty(_Button_Icon_Location))
                {
                    contentWidth += (float)_Button_Icon.Width;
                }

                if (_Button_Text != null && !string.IsNullOrEmpty(_Button_Text) && _Font != null)
                {
                    float availableTextWidth = GetAvailableTextWidth();
                    // The truncated result replaces the stored text, so the characters that were
                    // cut are lost. Each later recalculation measures the already shortened
                    // string.
                    _Button_Text = CalculateTextTruncation(_Button_Text);
                    XnaVector2 textSize = _Font.MeasureString(_Button_Text);
                    // Scale is the smaller of two ratios, one that makes the text fill the width
                    // left beside the icon and one that makes it fontSizeHeightPercent of the
                    // button height. This keeps the aspect ratio. Example: 200 units of free width
                    // and text 400 wide give 0.5. A 60 high button, text 30 high and a percent of
                    // 0.5 give 1.0, so 0.5 is used.
                    _FontScale = new XnaVector2(availableTextWidth / textSize.X, (Height / textSize.Y) * fontSizeHeightPercent);
                    if (_FontScale.X < _FontScale.Y)//choose the smallest to fit the width and height
                        _FontScale.Y = _FontScale.X;
                    else
                        _FontScale.X = _FontScale.Y;

                    if (!string.IsNullOrEmpty(_Button_Icon_Location))
                    {
                        _Button_Text_Position = new XnaVector2(_Button_Icon.Position.X + _Button_Icon.Width / 2 + _IconAndTextGap, Position.Y + Height / 2 - textSize.Y * _FontScale.Y / 2);
                    }
                    else
                    {
                        // Without an icon location, text starts where the icon centre would be.
                        _Button_Text_Position = new XnaVector2(_Button_Icon.Position.X, Position.Y + Height / 2 - textSize.Y * _FontScale.Y / 2);
                    }

                    contentWidth += _Font.MeasureString(_Button_Text).X * _FontScale.X;
                    // The gap only counts when the text has a measurable width.
                    if (textSize.X > 0)
                    {
                        contentWidth += (float)_IconAndTextGap;
                    }
                }
            }

            float horizontalContentOffset = 0.0f;
            switch (_ContentAlignment)
            {
                case ContentAlignment.CENTER:
                    // The offset can be negative when the content is wider than the space, so the
                    // content then spills left.
                    horizontalContentOffset = (availableWidth - contentWidth) / 2.0f;
                    break;
                case ContentAlignment.RIGHT:
                    horizontalContentOffset = availableWidth - contentWidth;
                    break;
                case ContentAlignment.LEFT:
                default:

                    break;
            }
            // The shift is applied after both positions are computed, so the icon and text move
            // together.
            if (_Button_Text != null && _Button_Icon != null)
            {
                _Button_Text_Position = new XnaVector2(_Button_Text_Position.X + horizontalContentOffset, _Button_Text_Position.Y);
                _Button_Icon.Position = new XnaVector2(_Button_Icon.Position.X + horizontalContentOffset, _Button_Icon.Position.Y);
            }
        }

        #endregion

        #region Methods

        public override void Update(GameTime gameTime)
        {
            // The font is reloaded before layout because layout measures with the current font.
            if (_NeedToUpdateFont)
            {
                UpdateOrCreateFontToUse();
            }

            if (_NeedToCalculateTextPositionAndSize)
            {
                CalculateTextAndIconPositionSize();
            }

            base.Update(gameTime);
        }

        public override void Draw()
        {
            // Nothing is drawn until Update has loaded the font and done the layout. This avoids a
            // frame drawn with stale positions.
            if (!Visible || _NeedToCalculateTextPositionAndSize || _NeedToUpdateFont)
                return; //We haven't received any updates to make yet.

            XnaColor upColor = _UpColor;
            XnaColor downColor = _DownColor;

            if (IsDisabled)
            {
                // Disabled buttons reuse the normal colours, darkened.
                upColor = CustomColors.DarkenColor(upColor, 1.0f);
                downColor = CustomColors.DarkenColor(downColor, 1.0f);
            }

            switch (_BtnImgState)
            {
                case OSButtonState.Up:
                    if (_UpButtonTexture != null)
                        _Engine.DrawSpriteObject(Panel, _UpButtonTexture, Position, _TextureRect, upColor, 0, Origin, Scale, SpriteEffects.None, Depth, null, false, false, true, null);
                    else if (_UpButtonTexture == null && _PlainTexture != null) // No texture has been set on this button, just draw it in the background.
                        _Engine.DrawSpriteObject(Panel, _PlainTexture, Position, _PlainTextureRect, upColor, 0, Origin, new Vector2((float)Width, (float)Height), SpriteEffects.None, Depth, null, UsePremultipliedAlpha, false, true, null);

                    if (_HighlightButtonTexture != null)
                        _Engine.DrawSpriteObject(Panel, _HighlightButtonTexture, Position, _TextureRect, ScreenComponentColor, 0, Origin, Scale, SpriteEffects.None, Depth + .00001f, null, false, false, true, null);
                    break;
                case OSButtonState.Pressed:
                    if (_DownButtonTexture != null)
                        _Engine.DrawSpriteObject(Panel, _DownButtonTexture, Position, _TextureRect, downColor, 0, Origin, Scale, SpriteEffects.None, Depth, null, UsePremultipliedAlpha, false, true, null);
                    else if (_DownButtonTexture == null && _PlainTexture != null)
                        _Engine.DrawSpriteObject(Panel, _PlainTexture, Position, _PlainTextureRect, downColor, 0, Origin, new Vector2((float)Width, (float)Height), SpriteEffects.None, Depth, null, true, false, true, null);
                    break;
                // Other states draw only the text and icon, with no background.
                default:
                    break;
            }

            if (!string.IsNullOrEmpty(_Button_Text) && _Font != null)
                _Engine.DrawStringObject(Panel, _Font, _Button_Text, _Button_Text_Position, _Button_Text_Color, 0, XnaVector2.Zero, _FontScale, SpriteEffects.None, Depth - .001f, null, false, true, null);

            if (_Button_Icon != null && _Button_Icon.Visible && !_HideIcon)
                _Button_Icon.Draw();
        }

        /// <summary>
        /// Toggle Visibility of the icon
        /// </summary>
        /// <param name="visible"></param>
        public void ToggleIconVisibility(bool visible)
        {
            if (_Button_Icon != null)
            {
                // _HideIcon suppresses drawing even if the Visible setter later shows the icon
                // again.
                _HideIcon = !visible;
                _Button_Icon.Visible = visible;
            }           
        }

        public override void Dispose()
        {
            if (_Button_Icon != null)
            {
                // The icon is detached before disposal and then nulled. Later calls are guarded by
                // the null checks.
                _Button_Icon.RemoveComponent();
                _Button_Icon.Dispose();
                _Button_Icon = null;
            }
            _PlainTexture = null;
            _Font = null;
            base.Dispose();
        }

        public override void RemoveComponent()
        {
            if (_Button_Icon != null) _Button_Icon.RemoveComponent();
            base.RemoveComponent();
        }
        #endregion
    }
}
