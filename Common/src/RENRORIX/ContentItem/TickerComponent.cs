/*
 * Scrolls one line of text from right to left inside a screen component, drawing it with XNA
 * textures rasterized through Android paint. Text comes from a data store item signalled by a
 * system event, from a text file, or from an asset ticket. Line breaks are stripped and the text
 * is cut into chunks whose rendered width stays near 1000 pixels. Each chunk is rasterized by an
 * AndroidTextScaler job queued on AndroidTextThread and then uploaded into a Texture2D. Update
 * works through dirty flags in a fixed order: font face, paint, re-splitting, collecting finished
 * jobs, a start-up countdown, scrolling, requesting the next chunk, dropping chunks that have left
 * the view, and resetting once none remain. Draw lays the textures end to end from the leftmost
 * position, and CheckDone decides completion from the status code and elapsed time.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Android.Graphics;

using CommonAndroid.Android;
using CommonAndroid.Component;
using CommonShared;
using RENRORIX.Contracts;

using Color = Microsoft.Xna.Framework.Color;
using Path = System.IO.Path;

namespace RENRORIX.ContentItem
{
    /// <summary>
    /// Screen component whose state is driven by the flags below: setters and readers only raise
    /// flags, and Update acts on them once per frame.
    /// </summary>
    public class TickerComponent: ScreenComponent, IFontComponent
    {
        #region Nested Type(s)

        /// <summary>
        /// Values written into StatusCode. The TickerText setter writes EMPTY or NEWTEXT, Draw
        /// writes DRAWING once a texture is on screen, and CheckDone picks its minimum render time
        /// from the current value.
        /// </summary>
        public enum StatusCodes
        {
            NULL = -1,
            EMPTY = 0,
            NEWTEXT,
            DRAWING
        }

        #endregion Nested Type(s)
        #region Fields

        /// <summary>
        /// Scroll step per frame is this times the elapsed milliseconds: a 16 ms frame moves 2
        /// pixels, and any frame of 34 ms or more is capped at 34, moving 4.25 pixels.
        /// </summary>
        private const float TICKER_SPEED      = 0.125f; // Pixels per millisecond

        /// <summary>
        /// Both set by SetDataSource; Update polls the event only when both are non-null and copies
        /// the item's payload into TickerText.
        /// </summary>
        protected IDSItem        _TickerTextItem;
        protected IMCPSystemEvent _TickerUpdateEvent;

        /// <summary>
        /// Asset tickets for text and font; Update re-reads each when its update event is
        /// signalled, and ClearTicket disposes the old one before any replacement.
        /// </summary>
        protected IAssetTicket   _TextAssetTicket;
        protected IAssetTicket   _FontAssetTicket;

        /// <summary>
        /// Staging area for a new font face and height. CalculateFontFace and ReadFontFile put the
        /// face here, FontSize puts a height here while DelayPaintUpdate is set, and
        /// ApplyPaintChanges moves both into the paint.
        /// </summary>
        private FontPaintUpgrade _PaintUpgrade               = new FontPaintUpgrade();

        /// <summary>
        /// Only LEFT_TOP, LEFT_CENTER or LEFT_BOTTOM are stored by the setters below, which is why
        /// CalculateVerticalOffset handles just those three.
        /// </summary>
        private CenterMode       _TextCenterMode             = CenterMode.LEFT_CENTER;

        /// <summary>
        /// Y offset inside the component that CalculateVerticalOffset computes from the leftmost
        /// texture height; Draw adds it to the position.
        /// </summary>
        private float            _VerticalOffsetToPosition   = 0;

        /// <summary>
        /// Raised when FontName, Weight, Style or Stretch change to a new value; cleared by
        /// CalculateFontFace, which runs from Update or from the FinalFontFaceIdentifier getter.
        /// </summary>
        private bool             _NeedToCalculateFontFace    = false;
        private bool             _AutoShrink                 = true;
        /// <summary>
        /// Identifier returned by MiscUtilityFunctions for the name and its weight, style and
        /// stretch; when null, CalculateFontFace asks the factory for "DEFAULT" instead.
        /// </summary>
        private string           _FinalFontFaceIdentifier;

        protected string         _FontName;
        public Color             BackgroundColor             = Color.Transparent;
        protected string         _TickerText                 = string.Empty;
        /// <summary>
        /// Set only by SetFont. While null, the TickerText setter does not mark the text for
        /// re-splitting and Draw skips the text textures.
        /// </summary>
        protected Typeface       _Font                       = null;
        private string           _Weight                     = string.Empty;
        private string           _Style                      = string.Empty;
        private string           _Stretch                    = string.Empty;
        /// <summary>
        /// TextSize last written by SetPaintTextSize. When the font size was set externally, Update
        /// multiplies it by the downscale to get the rasterizing size.
        /// </summary>
        protected float          _OriginalTextSize;

        protected Paint          _FontPaint                  = new Paint();
        /// <summary>
        /// Width and height of the sample text measured by DetermineTextSize; DetermineScale
        /// divides the requested height by its Y.
        /// </summary>
        protected Vector2        _FontFileSize               = Vector2.One;

        /// <summary>
        /// Color handed to the sprite draw; CalculateRenderColor rebuilds it from
        /// ScreenComponentColor and _Opacity.
        /// </summary>
        private Color            _FinalRenderColor           = Color.White;
        private byte             _Opacity                    = 255;

        public const float       DefaultTextSize             = 96f;
        /// <summary>
        /// Requested text height, returned by both FontSize and FontPointSize.
        /// </summary>
        protected float          _TextHeight                 = DefaultTextSize;

        /// <summary>
        /// Set by any FontSize or FontPointSize assignment; from then on Update sizes the paint
        /// from _OriginalTextSize instead of the fixed 48.
        /// </summary>
        private bool             _FontSizeSetExternally      = false;

        /// <summary>
        /// Overwritten in the constructor when the "TickerSpeed" data store item holds a float.
        /// </summary>
        public float             Speed                       = 0.1f;

        /// <summary>
        /// Raised by ResetTicker when a pass ends and cleared again by Update after the counter
        /// below runs out; CheckDone needs it to finish when the duration is not exact.
        /// </summary>
        private bool             _CycleRecentlyFinished      = false;

        protected Vector2        _TextPos                    = Vector2.Zero;

        #region Split Testing Variables

        /// <summary>
        /// Chunks produced by OptimizeTextRender, in text order; null when the text is empty.
        /// </summary>
        private string[]                _SplitText                      = null;
        /// <summary>
        /// Uploaded chunk textures in screen order; index 0 is the leftmost one, and chunks are
        /// removed from the front as they scroll out.
        /// </summary>
        private List<Texture2D>         _RenderTargets                  = new List<Texture2D>();
        /// <summary>
        /// Same texture as _RenderTargets[0] while set; null means nothing is drawn and no vertical
        /// offset can be computed.
        /// </summary>
        private Texture2D               _LeftMostRenderTarget;

        /// <summary>
        /// Characters per chunk, computed by CalculateOptimizedStringLength and never below 5.
        /// </summary>
        private int                     _Split_MaxSize                  = 600;
        /// <summary>
        /// Leftmost chunk: its index in _SplitText, its width after FinalEnhancedScale, and its X
        /// relative to the component's left edge.
        /// </summary>
        private int                     _Split_CurrentLeftMostIndex     = 0;
        private float                   _Split_LeftMostPixelSize        = 0f;
        private float                   _Split_LeftMostLocalPosition    = 0f;

        /// <summary>
        /// Rightmost chunk: the last index requested or received, the X where it starts, and its
        /// width.
        /// </summary>
        private int                     _Split_RightMostIndex           = 0;
        private float                   _Split_RightMostLocalPosition   = 0f;
        private float                   _Split_RightMostPixelSize       = 0f;

        /// <summary>
        /// Index of the chunk the current job is rasterizing; CheckTextScalarCalculations uses it
        /// to tell the first chunk from later ones.
        /// </summary>
        private int                     _CurrentCalculationIndex        = 0;
        /// <summary>
        /// The in-flight rasterization job. While non-null, no further chunk is requested; it is
        /// disposed and nulled once its bitmap is consumed or the text is re-split.
        /// </summary>
        private AndroidTextScaler       _TextCalculation                = null;

        /// <summary>
        /// Uniform scale from DetermineScale: requested height over measured height, at least 0.01.
        /// </summary>
        private Vector2                 _FontScale                      = Vector2.One;

        /// <summary>
        /// Target width in pixels of one rasterized chunk, used to derive _Split_MaxSize.
        /// </summary>
        private const int               _MAX_RENDERTEXTURE_SIZE         = 1000;
        #endregion Split Testing Variables

        /// <summary>
        /// Update post-decrements this while the cycle flag is up and clears the flag when the old
        /// value is below zero. Starting at 5, the checks see 5, 4, 3, 2, 1, 0, -1, so the flag
        /// lasts seven updates.
        /// </summary>
        private int                    _RecentlyFinishedCounter         = 5;

        /// <summary>
        /// Frame countdown checked with a post-decrement in Update, and also in Draw while a job
        /// runs. From 30 it takes 31 Update calls to expire, during which the first upload is held
        /// back.
        /// </summary>
        protected int                  _DelayUpdateCount                = 0;
        protected const int            ResetUpdateCount                 = 30;
        /// <summary>
        /// Dirty flags consumed by Update. Paint changes are applied, strings re-split, rasterizing
        /// restarted, the vertical offset recomputed, and the ticker reset.
        /// </summary>
        private bool                   _NeedToUpdatePaint               = false;
        private bool                   _NeedToOptimizeStrings           = false;
        private bool                   _NeedToUpdateText                = false;
        private bool                   _NeedToCalculateVerticalOffset   = false;
        private bool                   _NeedToReset                     = false;
        /// <summary>
        /// Supplies TextEnhancementDownScale, which sets the rasterizing size, and
        /// FinalEnhancedScale, which scales the textures when drawn; it is recalculated when Scale
        /// changes or the text is re-split.
        /// </summary>
        private TextEnhancementData    _TextEnhancementData;

        /// <summary>
        /// Gates scrolling, chunk management and reset until the countdown has expired once;
        /// ResetTicker lowers it again.
        /// </summary>
        private bool                   _FirstUpdateDelayDone            = false;

        #endregion Fields
        #region Properties

        public CenterMode TextCenterMode
        {
            get { return _TextCenterMode; }
            set { _TextCenterMode = CenterMode.LEFT_CENTER; }
        }

        /// <summary>
        /// Keeps only the vertical part of the mode and forces the left column, for example
        /// RIGHT_BOTTOM becomes LEFT_BOTTOM and an unknown value becomes LEFT_CENTER. The raised
        /// flag makes Update recompute the offset once a leftmost texture exists.
        /// </summary>
        public CenterMode TextVerticalMode
        {
            get { return _TextCenterMode; }
            set
            {
                switch (value)
                {
                    case CenterMode.LEFT_TOP:
                        _TextCenterMode = CenterMode.LEFT_TOP; break;
                    case CenterMode.MIDDLE_TOP:
                        _TextCenterMode = CenterMode.LEFT_TOP; break;
                    case CenterMode.RIGHT_TOP:
                        _TextCenterMode = CenterMode.LEFT_TOP; break;
                    case CenterMode.LEFT_CENTER:
                        _TextCenterMode = CenterMode.LEFT_CENTER; break;
                    case CenterMode.MIDDLE_CENTER:
                        _TextCenterMode = CenterMode.LEFT_CENTER; break;
                    case CenterMode.RIGHT_CENTER:
                        _TextCenterMode = CenterMode.LEFT_CENTER; break;
                    case CenterMode.LEFT_BOTTOM:
                        _TextCenterMode = CenterMode.LEFT_BOTTOM; break;
                    case CenterMode.MIDDLE_BOTTOM:
                        _TextCenterMode = CenterMode.LEFT_BOTTOM; break;
                    case CenterMode.RIGHT_BOTTOM:
                        _TextCenterMode = CenterMode.LEFT_BOTTOM; break;
                    default: _TextCenterMode = CenterMode.LEFT_CENTER; break;
                }
                _NeedToCalculateVerticalOffset = true;
            }
        }

        public bool AutoShrink
        {
            get { return _AutoShrink; }
            set { _AutoShrink = value; }
        }

        public virtual string TickerText
        {
            get { return _TickerText; }
            // Clears _Done so CheckDone evaluates the new text from scratch.
            set
            {
                _Done = false;

                // A null value yields an empty builder, so null text ends up as the empty string
                // with status EMPTY.
                StringBuilder strBuilder = new StringBuilder(value);
                // Carriage returns and line feeds are removed rather than replaced, so "A\r\nB"
                // becomes "AB" and the ticker stays on one line.
                strBuilder.Replace("\r", string.Empty);
                strBuilder.Replace("\n", string.Empty);

                _TickerText = string.Format("{0}", strBuilder);

                if (string.IsNullOrEmpty(_TickerText))
                {
                    StatusCode = (int)StatusCodes.EMPTY;
                }
                else
                {
                    StatusCode = (int)StatusCodes.NEWTEXT;
                }

                // Without a typeface there is nothing to measure with, so re-splitting waits until
                // SetFont sets _Font, which calls TextChanged itself.
                if (_Font != null)
                {
                    TextChanged();
                }
            }
        }

        public string FinalFontFaceIdentifier
        {
            // Recomputes lazily, so callers such as ReadFontFile see an identifier that matches
            // the current name, weight, style and stretch.
            get
            {
                if (_NeedToCalculateFontFace)
                {
                    CalculateFontFace();
                }
                return _FinalFontFaceIdentifier;
            }
        }

        /// <summary>
        /// Clears the flag before trying, so a failing lookup is logged once and not retried until
        /// one of the four properties changes. The new face is only staged in _PaintUpgrade; it
        /// reaches the paint when a later Update finds _NeedToUpdatePaint raised and
        /// ApplyPaintChanges runs.
        /// </summary>
        private void CalculateFontFace()
        {
            _NeedToCalculateFontFace = false;
            try
            {
                _FinalFontFaceIdentifier = MiscUtilityFunctions.GetUniqueIdentifierForFont(_FontName,
                                                                Weight,
                                                                Style,
                                                                Stretch);
                Typeface newFace = null;
                if (_FinalFontFaceIdentifier == null)
                {
                    Common.Engine.TypeFaceFactory.Get("DEFAULT", out newFace);
                }
                else
                {
                    Common.Engine.TypeFaceFactory.Get(_FinalFontFaceIdentifier, out newFace);
                }
                _PaintUpgrade.SetFontFace(newFace);
            }
            catch(Exception e)
            {
                if (_Log != null)
                {
                    _Log.Error($"Failed to set Font. Could not create font typeface. {e.Message}");
                }
            }
        }

        public string FontName
        {
            get { return _FontName; }
            set
            {
                // Assigning the same value leaves the flag down, so no face lookup happens;
                // Weight, Style and Stretch follow the same rule.
                if (_FontName != value)
                {
                    _FontName = value;
                    _NeedToCalculateFontFace = true;
                }
            }
        }

        public string Weight
        {
            get { return _Weight; }
            set
            {
                if (_Weight != value)
                {
                    _Weight = value;
                    _NeedToCalculateFontFace = true;
                }
            }
        }

        public string Style
        {
            get { return _Style; }
            set
            {
                if(_Style != value)
                {
                    _Style = value;
                    _NeedToCalculateFontFace = true;
                }
            }
        }

        public string Stretch
        {
            get { return _Stretch; }
            set
            {
                if(_Stretch != value)
                {
                    _Stretch = value;
                    _NeedToCalculateFontFace = true;
                }
            }
        }
        /// <summary>
        /// The paint the text is measured and rasterized with; Update rewrites its TextSize before
        /// each rasterizing pass.
        /// </summary>
        public Paint FontPaint { get { return _FontPaint; } }

        public float FontSize
        {
            get
            {
                return _TextHeight;
            }
            // While a paint update is being delayed, the height is only staged and applied later
            // by ApplyPaintChanges. Otherwise it is applied at once, and only when it differs,
            // because SetFontHeight forces a full re-split.
            set
            {
                _FontSizeSetExternally = true;
                if (_PaintUpgrade.DelayPaintUpdate)
                {
                    _PaintUpgrade.SetFontHeight(value);
                    _NeedToUpdatePaint         = true;
                }
                else if (_TextHeight != value)
                {
                    SetFontHeight(value);
                    TextChanged();
                }
            }
        }

        public override Color ScreenComponentColor
        {
            get
            {
                return base.ScreenComponentColor;
            }
            set
            {
                base.ScreenComponentColor = value;
                CalculateRenderColor();
            }
        }

        /// <summary>
        /// The color's alpha becomes the opacity, while RGB replace the component color's and its
        /// existing alpha is kept.
        /// </summary>
        public void SetFontColor(Color color)
        {
            _Opacity = (byte)MathHelper.Clamp(color.A, 0, 255);
            ScreenComponentColor = new Color(color.R, color.G, color.B, ScreenComponentColor.A);
        }

        public Byte Opacity
        {
            get { return _Opacity; }
            set
            {
                _Opacity = (byte)MathHelper.Clamp(value, 0, 255);
                CalculateRenderColor();
            }
        }

        /// <summary>
        /// Premultiplies by the combined alpha. For example, color (200, 100, 50, 255) at opacity
        /// 128 gives alpha 128, a factor of about 0.502, and RGB (100, 50, 25). At opacity 255 the
        /// component color is used as it is.
        /// </summary>
        private void CalculateRenderColor()
        {
            _FinalRenderColor = ScreenComponentColor;
            if (_Opacity != 255)
            {
                _FinalRenderColor.A = (byte)((ScreenComponentColor.A * _Opacity) / 255f);
                float colorBlender = (float)_FinalRenderColor.A/255f;
                _FinalRenderColor = new Color((byte)(_FinalRenderColor.R * colorBlender),
                                              (byte)(_FinalRenderColor.G * colorBlender),
                                              (byte)(_FinalRenderColor.B * colorBlender),
                                              _FinalRenderColor.A);
            }
        }

        public float FontPointSize
        {
            get
            {
                return _TextHeight;
            }
            // Same staging and immediate paths as FontSize, and it writes the same height.
            set
            {
                _FontSizeSetExternally = true;
                if (_PaintUpgrade.DelayPaintUpdate)
                {
                    _PaintUpgrade.SetFontHeight(value);
                    _NeedToUpdatePaint = true;
                }
                else if (_TextHeight != value)
                {
                    SetFontHeight(value);
                    TextChanged();
                }
            }
        }

        public bool CurrentCycleFinished
        {
            // True for a few updates after each pass ends; see _RecentlyFinishedCounter.
            get { return _CycleRecentlyFinished; }
        }

        public override Vector2 Scale
        {
            get
            {
                return base.Scale;
            }

            // The enhancement render vectors depend on Origin and Scale, so they are refreshed on
            // every assignment.
            set
            {
                base.Scale = value;
                _TextEnhancementData?.RecalculateRenderVectors(Origin, Scale);
            }
        }

        #endregion Properties

        #region Constructor(s)

        /// <summary>
        /// Reads the optional speed setting, prepares a white, antialiased paint at 96, and starts
        /// the countdown so the first rasterization waits about 30 frames.
        /// </summary>
        public TickerComponent(IGameScreen parentScreen,
                               IMCPContentMgr contentManager,
                               PanelScaler panel,
                               string fontName = "Open_Sans.xnb") : base(parentScreen, contentManager, panel)
        {
            _TextEnhancementData = new TextEnhancementData(_Engine);
            _FontName = fontName;
            IDSItem setting;
            if (_Engine.LocalDataStore.GetItem("TickerSpeed", out setting) && (setting.Payload is float))
            {
                Speed = (float)(setting.Payload);
            }

            // Goes through the property after _FontName was set from the argument, so the flag is
            // raised whenever the argument differs from "DEFAULT", and the first Update looks up
            // the "DEFAULT" face.
            FontName = "DEFAULT";
            // _Font is still null here; a typeface reaches the paint later through SetFont.
            _FontPaint.SetTypeface(_Font);

            // Passes through the TextCenterMode setter, which stores LEFT_CENTER.
            TextCenterMode = CenterMode.MIDDLE_CENTER;
            _FontPaint.Color = new Android.Graphics.Color(255, 255, 255, 255);
            // Also records 96 as _OriginalTextSize and raises _NeedToUpdatePaint.
            SetPaintTextSize(DefaultTextSize);
            _FontPaint.AntiAlias = true;
            _FontPaint.SubpixelText = true;
            Initialized = true;


            _DelayUpdateCount = ResetUpdateCount;
        }

        #endregion

        #region Method(s)
        /// <summary>
        /// Looks up the named data store item and subscribes to the event of the same name. The
        /// subscription is made even when the lookup fails, but Update reads the payload only when
        /// both are present.
        /// </summary>
        public virtual void SetDataSource(string tickerSource)
        {
            if (!string.IsNullOrEmpty(tickerSource))
            {
                if (_Engine.LocalDataStore.GetItem(tickerSource, out _TickerTextItem, false))
                {
                    _Log.Info(string.Format("Ticker SetDataSource - DataStore Item: {0} found.", tickerSource));
                }
                _Engine.RENRORIXSystemEventNotify.Subscribe(tickerSource, out _TickerUpdateEvent);
            }
        }

        /// <summary>
        /// Only raises a flag, so several changes in one frame cause a single re-split in the next
        /// Update.
        /// </summary>
        protected void TextChanged()
        {
            _NeedToOptimizeStrings = true;
        }

        /// <summary>
        /// Rescales from the new measurement. The paint size is the scale times 128, for example a
        /// height of 48 against a measured height of 64 gives scale 0.75 and TextSize 96.
        /// </summary>
        protected void SetFontFileSize(Vector2 size)
        {
            _FontFileSize = size;
            DetermineScale();
            SetPaintTextSize(_FontScale.X * 128f);
        }

        protected void SetFontHeight(float h)
        {
            _TextHeight = h;
            DetermineScale();
            SetPaintTextSize(_FontScale.Y * 128f);
        }


        protected void SetFont(Typeface newTypeface)
        {


            if (newTypeface != null && newTypeface != _Font)
            {
                _Font = newTypeface;

                _FontPaint.SetTypeface(_Font);
                _FontPaint.AntiAlias = true;
                _FontPaint.SubpixelText = true;

                SetFontFileSize(DetermineTextSize(_FontPaint));
                TextChanged();
            }
        }

        /// <summary>
        /// A measured height of 1 or less, such as the initial Vector2.One, leaves the scale at 1;
        /// otherwise a height of 24 over 96 gives 0.25, and anything under 0.01 is raised to 0.01.
        /// </summary>
        private void DetermineScale()
        {
            float scale = 1f;
            if(_FontFileSize.Y > 1f)
            {
                scale = _TextHeight/_FontFileSize.Y;
            }

            if(scale < 0.01f)
            {
                scale = 0.01f;
            }
            _FontScale = new Vector2(scale, scale);
        }

        /// <summary>
        /// Records the size as the original one, which Update later multiplies by the downscale
        /// when the font size was set externally.
        /// </summary>
        protected void SetPaintTextSize(float size)
        {
            _FontPaint.TextSize = size;
            _OriginalTextSize = _FontPaint.TextSize;
            _NeedToUpdatePaint = true;
        }

        private void ApplyPaintChanges()
        {
            // Cleared first so that the FontSize assignment below takes the immediate path instead
            // of staging the height again.
            _PaintUpgrade.DelayPaintUpdate = false;

            // The height is applied before the face because SetFont measures the new face and
            // derives the paint size from the current _TextHeight.
            if (_PaintUpgrade.ChangesToFontHeight)
            {
                FontSize = _PaintUpgrade.GetFontHeight();
            }

            if (_PaintUpgrade.ChangesToFont)
            {
                SetFont(_PaintUpgrade.GetFontFace());
            }

            // Drops the staged data so the same face and height are not applied again on the next
            // paint update.
            _PaintUpgrade.ResetData();
        }


        /// <summary>
        /// With no test text, measures the 96 characters from 32 to 127. The height comes from
        /// fontPaint's bounds at the fixed size 96, after which its size is restored, and the width
        /// comes from _FontPaint.MeasureText at that paint's current size.
        /// </summary>
        protected Vector2 DetermineTextSize(Paint fontPaint, string textToText = "")
        {
            Vector2 calcSize;
            if (fontPaint == null)
            {
                calcSize = Vector2.One;
            }
            else
            {
                string testString = textToText;
                if (string.IsNullOrEmpty(textToText))
                {
                    StringBuilder testStringBuilder = new StringBuilder((int)DefaultTextSize);
                    for (int i = 32; i <= 127; ++i)
                    {
                        testStringBuilder.Append((char)i);
                    }
                    testString = testStringBuilder.ToString();
                }

                Rect metrics = new Rect();
                float currentTextSize = fontPaint.TextSize;
                fontPaint.TextSize    = DefaultTextSize; // required to get a consistent height estimate
                fontPaint.GetTextBounds(testString,     0, testString.Length, metrics);
                fontPaint.TextSize    = currentTextSize;

                calcSize = new Vector2(_FontPaint.MeasureText(testString), metrics.Height());
            }

            return calcSize;
        }

        public override void Update(GameTime gameTime)
        {
            // Counts down the window during which CurrentCycleFinished and CheckDone still see the
            // finished cycle.
            if (_CycleRecentlyFinished)
            {
                if (_RecentlyFinishedCounter-- < 0)
                {
                    _CycleRecentlyFinished = false;
                    _RecentlyFinishedCounter = 5;
                }
            }

            if (_TickerUpdateEvent != null && _TickerTextItem != null)
            {
                // WaitOne(0) polls without blocking, and resetting the event lets the next store
                // change be seen. The payload is assigned only when it differs, so an unchanged
                // value does not restart the ticker.
                if (_TickerUpdateEvent.Event.WaitOne(0))
                {
                    _TickerUpdateEvent.Event.Reset();
                    if (String.Compare(_TickerText, (string)_TickerTextItem.Payload, StringComparison.InvariantCulture) != 0)
                    {
                        TickerText = (string)_TickerTextItem.Payload;
                    }
                }
            }

            // Each ticket's reader resets its own update event, so a signalled ticket is read once
            // per signal.
            if (_TextAssetTicket != null && _TextAssetTicket.AssetUpdatEvent.Event.WaitOne(0))
            {
                ReadTicket();
            }

            if (_FontAssetTicket != null && _FontAssetTicket.AssetUpdatEvent.Event.WaitOne(0))
            {
                ReadFontTicket();
            }

            if (_NeedToCalculateFontFace)
            {
                CalculateFontFace();
            }

            // Runs before layout so completion is judged on the state left by the previous frame.
            CheckDone();

            if (_NeedToUpdatePaint)
            {
                // The flag is cleared even when no font change is staged; a staged height alone is
                // applied only when a face change is also staged.
                _NeedToUpdatePaint = false;

                if (_PaintUpgrade.ChangesToFont)
                {
                    ApplyPaintChanges();
                    _NeedToOptimizeStrings = true;
                } // ChangesToFont
            } // _NeedToUpdatePaint

            // Any running job belongs to the old layout, so it is disposed before re-splitting.
            // _NeedToUpdateText then makes the countdown branch start rasterizing the new chunks.
            if (_NeedToOptimizeStrings)
            {
                _TextEnhancementData?.RecalculateRenderVectors(Origin, Scale);
                _TextCalculation?.Dispose();
                _TextCalculation = null;
                _NeedToOptimizeStrings = false;
                OptimizeTextRender();
                _NeedToUpdateText = true;
            } // _NeedToOptimizeStrings

            // Picks up a finished job, if any, before the countdown branch may start another.
            CheckTextScalarCalculations();

            // Update Countdown and wait - create etfect of all the textures having time to upload to GPU.
            if (_DelayUpdateCount-- <= 0)
            {
                _DelayUpdateCount = 0;

                _FirstUpdateDelayDone = true;

                // Restart point for a pass: both edges move to the component's right edge and the
                // countdown is rearmed, so the new textures get time to upload before scrolling.
                if (_NeedToUpdateText)
                {
                    _NeedToUpdateText = false;
                    _DelayUpdateCount = ResetUpdateCount;
                    _NeedToCalculateVerticalOffset = true;
                    _Split_LeftMostLocalPosition   = (float)Width;
                    _Split_RightMostLocalPosition  = (float)Width;

                    // For example, an original size of 96 with a downscale of 0.5 rasterizes at
                    // 48; without an external size the base is a fixed 48.
                    if (_FontSizeSetExternally)
                    {
                        _FontPaint.TextSize = _OriginalTextSize * _TextEnhancementData.TextEnhancementDownScale.Y;
                    }
                    else
                    {
                        _FontPaint.TextSize = 48f * _TextEnhancementData.TextEnhancementDownScale.Y;
                    }


                    // Only the first chunk is started here; CheckTextScalarCalculations chains the
                    // second, and HandleMovingSplitOptmizations requests the rest as room opens on
                    // the right.
                    if ((_SplitText != null) && (_SplitText.Length > 0))
                    {
                        _CurrentCalculationIndex = 0;

                        _TextCalculation?.Dispose();
                        _TextCalculation = new AndroidTextScaler(_Log, _SplitText[0], TextCenterMode,
                                                                 (int)(Width * _TextEnhancementData.TextEnhancementDownScale.X),
                                                                 (int)(Height * _TextEnhancementData.TextEnhancementDownScale.Y),
                                                                 false,
                                                                 _FontPaint, AutoShrink, true, true);
                        AndroidTextThread.Add(_TextCalculation);
                    }
                }
            }

            if (_FirstUpdateDelayDone)
            {
                // Deferred until the first texture exists because the offset depends on its
                // height.
                if ((_NeedToCalculateVerticalOffset) && (_LeftMostRenderTarget != null))
                {
                    _NeedToCalculateVerticalOffset = false;
                    CalculateVerticalOffset();
                }


                // Moves both tracked edges by the same step; a 20 ms frame shifts them 2.5 pixels
                // left.
                if (_RenderTargets.Any())
                {
                    float   renderOffset = 0.0f;
                    double  elapsedTime  = gameTime.ElapsedGameTime.Milliseconds;

                    if (elapsedTime < 34)
                    {
                        renderOffset -= (float)(TICKER_SPEED * elapsedTime);
                    }
                    else // fallback
                    {
                        var elapsedTimeOverride = 34;
                        renderOffset -= TICKER_SPEED * elapsedTimeOverride;
                    }

                    _Split_LeftMostLocalPosition  += renderOffset;
                    _Split_RightMostLocalPosition += renderOffset;
                }

                HandleMovingSplitOptmizations();

                // Ends the pass when nothing is drawn, no job is pending, and the left chunk's
                // right edge is past the left side.
                if ((_LeftMostRenderTarget == null) && (_TextCalculation == null) &&
                    ((_Split_LeftMostLocalPosition  + _Split_LeftMostPixelSize) < 0))
                {
                    _NeedToReset = true;
                }

                if (_NeedToReset)
                {
                    _NeedToReset = false;
                    ResetTicker();
                }
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Places the texture top at the component's top, middle or bottom. For example, with a
        /// height of 100 and a 40-pixel texture at scale 1, LEFT_CENTER gives 30 and LEFT_BOTTOM
        /// gives 60; other modes keep 0.
        /// </summary>
        private void CalculateVerticalOffset()
        {
            if (_LeftMostRenderTarget != null)
            {
                _VerticalOffsetToPosition = 0f;
                switch (_TextCenterMode)
                {
                    case CenterMode.LEFT_TOP:
                        _VerticalOffsetToPosition = 0;
                        break;
                    case CenterMode.LEFT_CENTER:
                        _VerticalOffsetToPosition = _Height / 2 - (_LeftMostRenderTarget.Height * _TextEnhancementData.FinalEnhancedScale.Y / 2f);
                        break;
                    case CenterMode.LEFT_BOTTOM:
                        _VerticalOffsetToPosition = _Height     -  _LeftMostRenderTarget.Height * _TextEnhancementData.FinalEnhancedScale.Y ;
                        break;
                }
            }
        }


        /// <summary>
        /// Consumes a finished job only while its index is still inside _SplitText, copies its
        /// pixels into a new texture and appends that texture.
        /// </summary>
        private void CheckTextScalarCalculations()
        {
            if ((_TextCalculation != null) && (_SplitText != null) && (_TextCalculation.DoneEvent != null) &&
                _TextCalculation.DoneEvent.WaitOne(0) && (_CurrentCalculationIndex >= 0) &&
                (_CurrentCalculationIndex < _SplitText.Length))
            {
                Texture2D renderTarget = new Texture2D(_Engine.GraphicsDevice,
                                                       _TextCalculation.FinalBitmapWidth,
                                                       _TextCalculation.FinalBitmapHeight,
                                                       false, SurfaceFormat.Color);
                renderTarget.SetData<int>(_TextCalculation.BitMapPixels);

                _RenderTargets.Add(renderTarget);

                _TextCalculation.Dispose();
                _TextCalculation = null;

                // A result with zero width raises _NeedToUpdateText, so the next expired countdown
                // starts rasterizing from the first chunk again.
                if ((renderTarget.Width > 0) && (renderTarget.Height >= 0))
                {
                    if (_CurrentCalculationIndex == 0)
                    {
                        // The first chunk fixes both tracked edges at the right side of the
                        // component.
                        _LeftMostRenderTarget              = renderTarget;
                        _Split_CurrentLeftMostIndex        = _CurrentCalculationIndex;
                        _Split_LeftMostPixelSize           = renderTarget.Width * _TextEnhancementData.FinalEnhancedScale.X;
                        _Split_LeftMostLocalPosition       = (float)Width;
                        _Split_RightMostLocalPosition      = _Split_LeftMostLocalPosition;
                        _Split_RightMostPixelSize          = _Split_LeftMostPixelSize;
                        _Split_RightMostIndex              = _CurrentCalculationIndex;
                        // The start time is stamped only while it still equals the exact-duration
                        // start, so later passes leave the first stamp in place.
                        if (_ActualContentStartTime == _ExactDurationStartTime)
                        {
                            _ActualContentStartTime = _Engine.CurrentGameTime.TotalGameTime;
                        }

                        // The second chunk is requested at once so it is usually ready before the
                        // first has fully entered the view.
                        if ((_SplitText != null) && (_SplitText.Length > 1) && ((_Split_RightMostIndex + 1) < _SplitText.Length))
                        {
                            _CurrentCalculationIndex = _Split_RightMostIndex + 1;
                            string currentStr = _SplitText[_CurrentCalculationIndex];
                            _TextCalculation = new AndroidTextScaler(_Log, currentStr,
                                                                     TextCenterMode,
                                                                     (int)(Width * _TextEnhancementData.TextEnhancementDownScale.X),
                                                                     (int)(Height * _TextEnhancementData.TextEnhancementDownScale.Y),
                                                                     false, _FontPaint, AutoShrink, true, true);
                            AndroidTextThread.Add(_TextCalculation);
                        }
                    } // == 0
                    else
                    {
                        _Split_RightMostIndex         = _CurrentCalculationIndex;
                        // The next chunk starts where the previous one ended, for example 1280
                        // plus a 900-pixel chunk at scale 1 gives 2180.
                        _Split_RightMostLocalPosition += _Split_RightMostPixelSize * _TextEnhancementData.FinalEnhancedScale.X;
                        _Split_RightMostPixelSize     = renderTarget.Width;
                    } // != 0
                } // Check Final Widths
                else
                {
                    _NeedToUpdateText = true;
                }
            } // _TextCalculcationIndex Valid
        }

        public override void Draw()
        {
            // While a job is pending the countdown also runs down here, so it expires sooner than
            // through Update alone.
            if ((_TextCalculation != null) && (--_DelayUpdateCount <= 0))
            {
                _DelayUpdateCount = 0;
            }

            if ((this.Visible) && (_Width > 0) && (_Height > 0) && (_LeftMostRenderTarget != null))
            {
                // Textures are drawn from the leftmost local X, offset by Position minus Origin,
                // and each one starts where the previous one's scaled width ended.
                Vector2 actualPos      = Position - Origin;
                _TextPos.X             = _Split_LeftMostLocalPosition + actualPos.X;
                _TextPos.Y             = _VerticalOffsetToPosition + actualPos.Y;

                // Render Out Texts
                if ((_Font != null) && (!_Done) && (_LeftMostRenderTarget != null))
                {
                    foreach (Texture2D renderTarget in _RenderTargets)
                    {
                        // A null entry stops the loop, so later textures are not drawn out of
                        // place.
                        if (renderTarget == null)
                        {
                            break;
                        }

                        _Engine.DrawSpriteObject(Panel, renderTarget, _TextPos, null,
                                                 _FinalRenderColor,
                                                 0, Vector2.Zero,
                                                 _TextEnhancementData.FinalEnhancedScale,
                                                 SpriteEffects.None, Depth);

                        _TextPos.X += renderTarget.Width * _TextEnhancementData.FinalEnhancedScale.X;
                    }
                }

                // Draw marks DRAWING once a leftmost texture exists, which switches CheckDone to
                // the full effective duration.
                if (StatusCode != (int)StatusCodes.DRAWING)
                {
                    StatusCode = (int)StatusCodes.DRAWING;
                }



                // The background rectangle is drawn only when its alpha is not zero.
                if (BackgroundColor.A != 0)
                {
                    _Engine.DrawRectObject(Panel,
                                           Position,
                                           Width,
                                           Height,
                                           BackgroundColor, Rotation,
                                           Origin, Scale, Depth + .001f);
                }
            }
        }

        /// <summary>
        /// Chunk length comes from the width of one character on average. For example, a 1900-pixel
        /// sample at downscale 1 is 20 pixels per character, so 1000 / 20 gives 50 characters.
        /// Without a paint it only raises the paint flag.
        /// </summary>
        protected virtual void CalculateOptimizedStringLength()
        {
            if (_FontPaint != null)
            {
                Vector2 textSize = DetermineTextSize(_FontPaint) * _TextEnhancementData.TextEnhancementDownScale;
                float textPixelsPerCharacter = textSize.X / 95f;
                _Split_MaxSize               = (int)((_MAX_RENDERTEXTURE_SIZE / textPixelsPerCharacter));


                if (_Split_MaxSize < 5)
                {
                    _Split_MaxSize = 5;
                }
            }
            else
            {
                _NeedToUpdatePaint = true;
            }
        }

        /// <summary>
        /// Splits _TickerText into consecutive chunks of _Split_MaxSize characters. The last chunk
        /// takes the remainder. Example: 125 characters at 50 give 50, 50, 25. A long text is split
        /// again only when its content or chunk size changed; the textures are always dropped.
        /// </summary>
        protected virtual void OptimizeTextRender()
        {
            // Only the chunk indices and widths are cleared here; the edge positions are set again
            // when rasterizing restarts.
            _Split_CurrentLeftMostIndex = 0;
            _Split_LeftMostPixelSize = 0;
            _Split_RightMostIndex = 0;
            _Split_RightMostLocalPosition = 0;


            CalculateOptimizedStringLength();

            if (!string.IsNullOrEmpty(_TickerText))
            {
                int strLen = _TickerText.Length;
                if (strLen > _Split_MaxSize)
                {
                    int numStrings = strLen / _Split_MaxSize;
                    bool reparse = false;

                    // With no previous chunks the old text is empty, so any new non-empty text
                    // counts as changed, and the index check on _SplitText is never reached.
                    string oldMasterString = String.Empty;
                    if ((_SplitText != null) && _SplitText.Any())
                    {
                        oldMasterString = string.Join(string.Empty, _SplitText);
                    }

                    if (!string.Equals(oldMasterString, _TickerText) || (_SplitText[0].Length != _Split_MaxSize))
                    {
                        reparse = true;
                    }

                    if (reparse)
                    {
                        List<string> splitString = new List<string>();
                        _SplitText = null;
                        bool remainderPulled = false;

                        for (int i = 0; i < numStrings; ++i)
                        {
                            // The last loop step takes the rest of the text. With 100 characters
                            // at 50, two chunks result and the second is taken by Substring(50).
                            if ((((i * _Split_MaxSize) + _Split_MaxSize) < strLen))
                            {
                                splitString.Add(_TickerText.Substring(i * _Split_MaxSize, _Split_MaxSize));
                            }
                            else
                            {

                                splitString.Add(_TickerText.Substring(i * _Split_MaxSize));
                                remainderPulled = true;
                            }
                        }
                        // Adds a remainder only when the loop did not reach the end, as with 125
                        // characters at 50, where the third chunk holds 25.
                        if (!remainderPulled)
                        {
                            splitString.Add(_TickerText.Substring(_Split_MaxSize * numStrings));
                        }
                        _SplitText = splitString.ToArray();
                        DisposeRenderTargets();
                    }
                    else
                    {
                        DisposeRenderTargets();
                    }
                }
                else
                {
                    // Text that fits one chunk is kept whole.
                    _SplitText = new string[] {_TickerText};
                    DisposeRenderTargets();
                }
            }
            else
            {
                _SplitText = null;
                DisposeRenderTargets();
            }
        }


        /// <summary>
        /// Disposes every texture, empties the list and clears the leftmost reference, so Draw
        /// shows nothing until new chunks arrive.
        /// </summary>
        private void DisposeRenderTargets()
        {
            if (_RenderTargets.Any())
            {
                foreach (Texture2D renderTarget in _RenderTargets)
                {
                    renderTarget?.Dispose();
                }
            } // _RenderTargets.Any

            _RenderTargets?.Clear();
            _LeftMostRenderTarget = null;
        }

        /// <summary>
        /// Runs each frame after scrolling. It retires the leftmost chunk when its right edge
        /// passes 0, and requests the next chunk while the rightmost chunk starts within 10 pixels
        /// of the right edge.
        /// </summary>
        private void HandleMovingSplitOptmizations()
        {
            if ((this._SplitText != null) && (this._SplitText.Length > 0) && _RenderTargets.Any() &&
                (_LeftMostRenderTarget != null))
            {
                // Remove when off-screen
                if ((_Split_LeftMostLocalPosition + _Split_LeftMostPixelSize) < 0)
                {
                    _RenderTargets[0]?.Dispose();
                    _RenderTargets.RemoveAt(0);
                    _LeftMostRenderTarget = null;
                    _Split_CurrentLeftMostIndex++;
                    if ((this._Split_CurrentLeftMostIndex < this._SplitText.Length) && _RenderTargets.Any())
                    {
                        // The next chunk's left edge is the old one's right edge, for example -905
                        // plus a width of 900 gives -5.
                        _Split_LeftMostLocalPosition += _Split_LeftMostPixelSize;

                        _LeftMostRenderTarget = _RenderTargets[0];

                        _Split_LeftMostPixelSize = (_LeftMostRenderTarget == null) ? 1 : _LeftMostRenderTarget.Width * _TextEnhancementData.FinalEnhancedScale.X;
                    }
                    else
                    {
                        // No texture is left to promote, so the pass ends on the same frame.
                        _NeedToReset = true;
                    }

                }

                // Add Calculcations when some room, if not already in progress...
                if ((_TextCalculation == null) && (_Split_RightMostIndex >= 0) && (_Split_RightMostIndex < this._SplitText.Length)
                && (_Split_RightMostLocalPosition < (this.Width + 10)))
                {
                    // Incremented even past the last chunk, so after the final request the index
                    // equals Length and no further requests are made.
                    _Split_RightMostIndex++;
                    if (_Split_RightMostIndex < this._SplitText.Length)
                    {
                        _TextCalculation?.Dispose();
                        _CurrentCalculationIndex = _Split_RightMostIndex;
                        string currentStr = _SplitText[_Split_RightMostIndex];
                        _TextCalculation = new AndroidTextScaler(_Log, currentStr, TextCenterMode,
                                                                 (int)(Width * _TextEnhancementData.TextEnhancementDownScale.X),
                                                                 (int)(Height * _TextEnhancementData.TextEnhancementDownScale.Y),
                                                                 false, _FontPaint, AutoShrink, true, true);
                        AndroidTextThread.Add(_TextCalculation);
                    }
                }
            }
        }

        /// <summary>
        /// Returns to the state before a pass: edges at the right side, countdown rearmed, the
        /// cycle flag raised for CheckDone, the running job and all textures disposed, and
        /// rasterizing scheduled again.
        /// </summary>
        private void ResetTicker()
        {
            _Split_CurrentLeftMostIndex = 0;
            _DelayUpdateCount = ResetUpdateCount;
            _CycleRecentlyFinished = true;
            _Split_LeftMostLocalPosition = (float)Width;
            _Split_RightMostLocalPosition = (float)Width;
            _Split_RightMostIndex = 0;
            _NeedToUpdateText = true;

            _FirstUpdateDelayDone = false;

            _TextCalculation?.Dispose();
            _TextCalculation = null;
            DisposeRenderTargets();
        }

        public override void Dispose()
        {
            // ResetTicker schedules a restart, so the flags are cleared afterwards to keep a later
            // Update from rasterizing again.
            ResetTicker();

            _NeedToUpdateText = false;
            _NeedToOptimizeStrings = false;
            _NeedToUpdatePaint = false;

            RemoveComponent();
            ClearTicket(ref _FontAssetTicket);
            ClearTicket(ref _TextAssetTicket);
            
            if (_FontPaint != null)
            {
                _FontPaint.Dispose();
                _FontPaint = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// Picks a minimum time per status. For example, EMPTY with an exact duration of 5000 and
        /// MinContentLoadTime of 2000 gives 2000, while NEWTEXT and DRAWING use the full duration.
        /// With a duration of 0 or less for text, this method never sets _Done.
        /// </summary>
        protected override void CheckDone()
        {
            if (!_Done)
            {
                double minRenderTime;
                switch (StatusCode)
                {
                    case (int)StatusCodes.EMPTY:
                        {
                            if (EffectiveDuration > 0)
                            {
                                if (ExactDuration)
                                {
                                    minRenderTime = Math.Min(EffectiveDuration, MinContentLoadTime);
                                }
                                else
                                {
                                    minRenderTime = MinContentLoadTime;
                                }
                            }
                            else
                            {
                                minRenderTime = MinContentLoadTime;
                            }
                        } break;
                    case (int)StatusCodes.NEWTEXT:
                    case (int)StatusCodes.DRAWING:
                        {
                            minRenderTime = EffectiveDuration;
                        } break;
                    default:
                        {
                            minRenderTime = MinContentLoadTime;
                        } break;
                }

                if (minRenderTime > 0)
                {
                    var timeDifference = TimeSpan.Zero;

                    // Exact durations are measured from the exact start; otherwise from when the
                    // first chunk appeared.
                    if (ExactDuration)
                    {
                        timeDifference = _Engine.CurrentGameTime.TotalGameTime - _ExactDurationStartTime;
                    }
                    else
                    {
                        timeDifference = _Engine.CurrentGameTime.TotalGameTime - _ActualContentStartTime;
                    }

                    if (timeDifference.TotalMilliseconds > minRenderTime)
                    {
                        if (ExactDuration)
                        {
                            _Done = true;
                        }
                        else
                        {
                            // Without an exact duration, the ticker also has to finish a pass,
                            // which is seen through the cycle flag that stays up for a few
                            // updates.
                            if (_CycleRecentlyFinished) // Wait until tickers are done
                            {
                                _Done = true;
                            }
                        }
                    }
                }
            }
        }

        public void SetForcedEnhancementMultiple(float multiplier)
        {
            // Forwards the multiplier to the enhancement data, when it exists.
            _TextEnhancementData?.SetForcedScaleEnhancement(multiplier);
        }

        public override void SetEffectData(string name, IDictionary<string, string> effectDictionary)
        {
            _ZalvaTroEffectHelper.SetEffectData(name, effectDictionary);
        }

        public override void ResetContent()
        {
            // Drops textures and the running job before the base resets its content.
            ResetTicker();
            base.ResetContent();
        }

        public override void SignalTicketOfItemReset()
        {
            // Passes the reset on to both tickets, if present.
            _TextAssetTicket?.ItemReset();
            _FontAssetTicket?.ItemReset();
        }

        #region Read Methods

            /// <summary>
            /// Disposes the previous text ticket first; it returns -1 for a null ticket, otherwise
            /// the result of ReadTicket.
            /// </summary>
            public virtual int Read(IAssetTicket textTicket)
            {
                ClearTicket(ref _TextAssetTicket);

                int retVal = -1;
                if (textTicket != null)
                {
                    _TextAssetTicket = textTicket;

                    retVal = ReadTicket();
                }
                return retVal;
            }

            /// <summary>
            /// Disposes any text ticket, so a later ticket signal cannot overwrite text read from
            /// this file.
            /// </summary>
            public virtual int Read(string filename)
            {
                ClearTicket(ref _TextAssetTicket);

                return ReadFile(filename);
            }

            /// <summary>
            /// Returns 0 when the file exists and was read. The extension test ignores case through
            /// ToUpper, so ".Html" content is decoded, for example "&amp;amp;" becomes "&amp;". A
            /// missing file sets _Done and returns -1.
            /// </summary>
            protected virtual int ReadFile(string filename)
            {
                int retVal = -1;

                try
                {
                    if (File.Exists(filename))
                    {
                        string allText = File.ReadAllText(filename);
                        string extension = Path.GetExtension(filename);

                        if (!string.IsNullOrEmpty(allText) && !string.IsNullOrEmpty(extension))
                        {
                            extension = extension.ToUpper();
                            if (extension == ".XML" || extension == ".HTML" || extension == ".HTM")
                            {
                                TickerText = WebUtility.HtmlDecode(allText);
                            }
                            else
                            {
                                TickerText = allText;
                            }
                        }
                        else
                        {
                            TickerText = allText;
                        }

                        retVal = 0;
                    }
                    else
                    {
                        _Done = true;
                    }

                }
                catch (System.Exception e)
                {
                    string temp = string.Format("Unable to read text file: {0}", filename);
                    // The message is stored in the field directly, so the setter's status and
                    // _Done handling are skipped; TextChanged still makes Update re-split and show
                    // it.
                    _TickerText = temp;
                    TextChanged();
                    _Log.Error(temp, e);
                    _Done = true;
                }

                return retVal;
            }

            /// <summary>
            /// Returns -1 while the ticket has no path yet. A storage error ends the content
            /// instead, and any other state waits for the next signal.
            /// </summary>
            protected virtual int ReadTicket()
            {
                int retVal = -1;
                _TextAssetTicket.AssetUpdatEvent.Event.Reset();
                if ((_TextAssetTicket.Storage != null) && (!string.IsNullOrEmpty(_TextAssetTicket.Storage.Path)))
                {
                    retVal = ReadFile(_TextAssetTicket.Storage.Path);
                }
                else if ((_TextAssetTicket.Storage != null) && _TextAssetTicket.Storage.IsError())
                {
                    _Done = true;
                }

                return retVal;
            }

        #endregion READ Methods

        #region READ Font Methods

            /// <summary>
            /// Same pattern as Read: dispose the old font ticket, keep the new one and read it at
            /// once.
            /// </summary>
            public int ReadFont(IAssetTicket fontTicket)
            {
                int retVal = -1;
                ClearTicket(ref _FontAssetTicket);
                if (fontTicket != null)
                {
                    _FontAssetTicket = fontTicket;
                    retVal = ReadFontTicket();
                }

                return retVal;
            }

            public int ReadFont(string filename)
            {
                ClearTicket(ref _FontAssetTicket);
                return ReadFontFile(filename);
            }

            /// <summary>
            /// Registers the file under the current face identifier, or fetches the face already
            /// registered under it. The face is only staged and applied by Update through
            /// ApplyPaintChanges. It returns 0 whenever the file exists, even when loading failed
            /// and the error was shown as ticker text.
            /// </summary>
            protected int ReadFontFile(string filename)
            {
                int retVal = -1;
                if (File.Exists(filename))
                {
                    try
                    {
                        Typeface newTypeface = null;

                        if ( (!string.IsNullOrEmpty(FinalFontFaceIdentifier)) &&
                             (Common.Engine.TypeFaceFactory.AddFontFile(FinalFontFaceIdentifier,filename, out newTypeface) == Common.Engine.TypeFaceFactory.ErrorCodes.ErrorFileAlreadyExists))
                        {
                            Common.Engine.TypeFaceFactory.TryGet(FinalFontFaceIdentifier, out newTypeface);
                        }

                        if (newTypeface != null)
                        {
                            _PaintUpgrade.SetFontFace(newTypeface);
                            _NeedToUpdatePaint = true;
                        }
                    }
                    catch(System.Exception e)
                    {
                        string temp = string.Format("Unable to read font file: {0}", filename);
                        TickerText = temp;
                        _Log.Error(temp, e);
                    }
                    Initialized = true;
                    retVal = 0;
                }

                return retVal;
            }

            /// <summary>
            /// Resets the ticket's event so Update reads it once per signal; an empty path returns
            /// -1.
            /// </summary>
            protected int ReadFontTicket()
            {
                int retVal = -1;
                _FontAssetTicket.AssetUpdatEvent.Event.Reset();
                if (!string.IsNullOrEmpty(_FontAssetTicket.Storage.Path))
                {
                    retVal = ReadFontFile(_FontAssetTicket.Storage.Path);
                }

                return retVal;
            }

            /// <summary>
            /// Takes the field by reference, so the caller's field is nulled after disposal and the
            /// null checks in Update skip it.
            /// </summary>
            protected void ClearTicket(ref IAssetTicket ticket)
            {
                if (ticket != null)
                {
                    ticket.Dispose();
                    ticket = null;
                }
            }
        #endregion READ Font Methods

        public override int Width
        {
            get { return _Width; }
            set
            {
                _Width = value;
                // Chunk positions start at the width and rasterizing sizes depend on it, so a
                // width change forces a re-split; the Height setter does the same.
                _NeedToOptimizeStrings = true;
            }
        }

        public override int Height
        {
            get { return _Height; }
            set
            {
                _Height = value;
                _NeedToOptimizeStrings = true;
            }
        }


        #endregion Method(s)
    }
}
