/*
 * Renders a text string into a texture on a background thread and draws it as a screen component,
 * with font selection, opacity, pinch-zoom and an optional on-screen keyboard for editing. Setting
 * Text, size, wrapping or centering only flags a redraw; Update then builds an AndroidTextScaler
 * job sized by the enhancement downscale and queues it on AndroidTextThread. On a later frame
 * Update copies the job's pixels into a back-buffer texture and swaps it into _RenderTarget, which
 * Draw renders through the zoom panel. Font face and height changes requested while a job runs are
 * staged in _PaintUpgrade and applied only after it finishes. Text and font files arrive by path
 * or through asset tickets whose events Update polls, and CheckDone uses StatusCode and timing to
 * decide when content has been shown long enough.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

using Android.Graphics;

using CommonAndroid.Android;
using CommonAndroid.Component;

using Common.Engine;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using RENRORIX.Contracts;

using Color = Microsoft.Xna.Framework.Color;
using Graphics = Android.Graphics;
using Math = System.Math;
using Paint = Android.Graphics.Paint;
using Point = Microsoft.Xna.Framework.Point;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Typeface = Android.Graphics.Typeface;
using Vector2 = Microsoft.Xna.Framework.Vector2;


namespace RENRORIX.ContentItem
{
    /// <summary>
    /// Holds two textures: _RenderTarget, the one drawn, and _RenderTargetBackBuffer, the one
    /// filled by the current raster job; every dispose path compares the two references before
    /// disposing the back buffer.
    /// </summary>
    public class TextComponent : ScreenComponent, ITextField, IFontComponent, IZoomCommandHandler
    {
        /// <summary>
        /// class for storing text lines and their dimensions
        /// </summary>
        public class TextLine
        {
            public Vector2 dimensions;
            public string textString;
            public TextLine()
            {
            }
        }
        /// <summary>
        /// DRAWING takes the next value, 2; Draw sets it once a texture has been drawn, and
        /// CheckDone treats EMPTY, NEWTEXT and DRAWING alike.
        /// </summary>
        public enum StatusCodes
        {
            UNKNOWN = -1,
            EMPTY = 0,
            NEWTEXT = 1,
            DRAWING
        }
        public enum SwitchType
        {
            FADE,
            OFFSCREEN_LEFT,
            OFFSCREEN_RIGHT,
            OFFSCREEN_TOP,
            OFFSCREEN_BOTTOM,
            TYPING
        }

        /// <summary>
        /// Holds font face and height changes until ApplyPaintChanges copies them onto _FontPaint;
        /// its DelayPaintUpdate flag decides whether the FontSize setters stage a value or apply it
        /// at once.
        /// </summary>
        FontPaintUpgrade _PaintUpgrade = new FontPaintUpgrade();

        // Set variables here to default values
        private AndroidTextScaler _TextCalculation;
        protected float _switchValue;
        public SwitchType switchType = SwitchType.FADE;
        protected bool _switch2NewImage = true;
        /// <summary>
        /// Multiplied by the scale from DetermineScale to get the paint text size; for example a
        /// scale of 1.5 gives 192.
        /// </summary>
        protected const float FontScaleFactor = 128f;
        public const float DefaultTextSize = 96f;


        // FontScale is what we need to scale the Text generated from the general font before we render it.
        protected Vector2 _FontScale = Vector2.One;

        protected Typeface _FontTypeface;
        
        protected Color _BackgroundColor = Color.Transparent;

        /// <summary>
        /// Starts equal to DefaultTextSize; FontSize and FontPointSize both read and write it.
        /// </summary>
        protected float _textHeight = 96.0f;                // number of pixels for text Height...

        /// <summary>
        /// Size of the current typeface measured by DetermineFontHeight; only Y feeds
        /// DetermineScale. The default of one makes DetermineScale return 1.
        /// </summary>
        protected Vector2 _fontFileSize = Vector2.One;

        /// <summary>
        /// Paint size recorded by SetPaintTextSize; Update multiplies it by the enhancement
        /// downscale when the size was set externally, because Update itself overwrites
        /// _FontPaint.TextSize.
        /// </summary>
        protected float _OriginalTextSize;
        /// <summary>
        /// Frames Draw keeps showing the previous texture after a raster job starts; see Draw.
        /// </summary>
        protected int _DelayUpdateCount;
        protected const int ResetUpdateCount = 30;

        protected Paint _FontPaint = new Graphics.Paint();
        protected string _originalText = string.Empty;
        protected bool _originalTextChanged = true;

        /// <summary>
        /// Width and Height are stored here rather than in the base class; Update compares them
        /// with the zoom panel size to detect a resize.
        /// </summary>
        protected int _NewWidth;
        protected int _NewHeight;

        /// <summary>
        /// Multiplies the component color's alpha in CalculateRenderColor; 255 leaves it unchanged.
        /// </summary>
        private byte _Opacity = 255;
        /// <summary>
        /// Color used by every sprite draw; recomputed whenever ScreenComponentColor or Opacity
        /// changes, so Draw does no color math per frame.
        /// </summary>
        private Color _FinalRenderColor;

        private bool _AutoShrink = true;
        protected bool _wrapText = true;

        protected CenterMode _TextCenterMode;

        /// <summary>
        /// Together with _FontName these form the font identifier; each setter flags the face for
        /// recalculation only when the value changes.
        /// </summary>
        private string _Weight = string.Empty, _Style = string.Empty, _Stretch = string.Empty;

        protected Texture2D _RenderTarget, _RenderTargetBackBuffer;
        /// <summary>
        /// Set by TextChanged and by resizes, cleared by Update when it starts a raster job;
        /// starting true makes the first visible Update rasterize.
        /// </summary>
        private bool _redraw = true;

        /// <summary>
        /// Supplies the downscale applied before rasterizing and FinalEnhancedScale applied when
        /// drawing; the Origin and Scale setters refresh its vectors.
        /// </summary>
        private TextEnhancementData _TextEnhancementData;


        public TextComponent(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
            : base(parentScreen, contentManager, panel)
        {
            // Position, Origin and RelativeOrigin delegate to this panel and all drawing goes
            // through it, so it is built first in the body; it starts at the panel's size and
            // Update resizes it to Width and Height.
            _ZoomPanelScaler = new PanelScaler(parentScreen, contentManager, Panel, Panel.Name + "-ZoomTextPanel", Panel.Width, Panel.Height);
            _ZoomPanelScaler.SupportsZoomableControls = true;

            TextVisible = true;

            _TextEnhancementData = new TextEnhancementData(_Engine);

            // Setting the name flags the face, so the first Update resolves the DEFAULT typeface
            // through TypeFaceFactory and stages it for ApplyPaintChanges.
            FontName = "DEFAULT";
            _FontPaint.SetTypeface(_FontTypeface);

            TextCenterMode = CenterMode.CENTEREDBOTH;
            _FontPaint.Color = new Graphics.Color(255, 255, 255);
            // Also records 96 as _OriginalTextSize.
            SetPaintTextSize(DefaultTextSize);
            _FontPaint.AntiAlias = true;
            _FontPaint.SubpixelText = true;

            Initialized = true;
        }

        public Paint FontPaint
        {
            get { return _FontPaint; }
        }
        
        public bool ClearBufferOnTextChange { get; set; }

        public bool TextVisible { get; set; }

        public Color FontColor
        {
            get { return ScreenComponentColor; }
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
        /// The incoming alpha becomes Opacity instead of replacing the component alpha, so the two
        /// multiply; alpha 128 on a component alpha of 255 gives a final alpha of 128.
        /// </summary>
        public void SetFontColor(Color color)
        {
            _Opacity = (byte)MathHelper.Clamp(color.A, 0, 255);
            ScreenComponentColor = new Color(color.R, color.G, color.B, ScreenComponentColor.A);
        }

        public byte Opacity
        {
            get { return _Opacity; }
            set
            {
                _Opacity = (byte)MathHelper.Clamp((int)value, 0, 255);
                CalculateRenderColor();
            }
        }
        /// <summary>
        /// Example: component alpha 200 and opacity 128 give 200 * 128 / 255 = 100.39, truncated to
        /// 100. At opacity 255 the component alpha is used unchanged.
        /// </summary>
        private void CalculateRenderColor()
        {
            _FinalRenderColor = ScreenComponentColor;
            if (_Opacity != 255)
            {
                _FinalRenderColor.A = (byte)((float)ScreenComponentColor.A * _Opacity / 255f);
            }
        }
        /// <summary>
        /// A change only flags a redraw; the new mode reaches the next AndroidTextScaler job.
        /// </summary>
        public CenterMode TextCenterMode
        {
            get { return _TextCenterMode; }
            set
            {
                if (value != _TextCenterMode)
                {
                    _TextCenterMode = value;
                    TextChanged();
                }
            }
        }
        /// <summary>
        /// Passed to each AndroidTextScaler job, so a change shows only after the next redraw.
        /// </summary>
        public bool AutoShrink
        {
            get { return _AutoShrink; }
            set { _AutoShrink = value; }
        }

        /// <summary>
        /// Called by SetFont with the new face's measured size; DetermineScale returns equal X and
        /// Y, so using X here matches setFontHeight's use of Y.
        /// </summary>
        protected void setFontFileSize(Vector2 size)
        {
            _fontFileSize = size;
            _FontScale = DetermineScale(_fontFileSize.Y, _textHeight);
            SetPaintTextSize(_FontScale.X * FontScaleFactor);
        }
        /// <summary>
        /// Example: with a face measuring 64 high at DefaultTextSize and h = 96, the scale is 1.5
        /// and the paint size becomes 192.
        /// </summary>
        protected void setFontHeight(float h)
        {
            _textHeight = h;

            _FontScale = DetermineScale(_fontFileSize.Y, _textHeight);
            SetPaintTextSize(_FontScale.Y * FontScaleFactor);
        }
        protected void SetPaintTextSize(float size)
        {
            _FontPaint.TextSize = size;
            _OriginalTextSize = _FontPaint.TextSize;
        }
        /// <summary>
        /// Returns textHeight / fontFileHeight on both axes. A fontFileHeight of one or less, as
        /// from a null paint, yields 1; results under 0.01 are raised to 0.01, so a zero or
        /// negative textHeight still gives a positive size.
        /// </summary>
        private Vector2 DetermineScale(float fontFileHeight, float textHeight)
        {
            float tempScaleFactor = 1f;
            if (fontFileHeight > 1f)
            {
                tempScaleFactor = textHeight / fontFileHeight;
            }

            if (tempScaleFactor < 0.01f)
                tempScaleFactor = 0.01f; // can't let it hit zero, we'll get an error

            return (new Vector2(tempScaleFactor, tempScaleFactor));
        }

        /// <summary>
        /// A change flags a redraw; Update then resizes the zoom panel and rasterizes at the new
        /// size. While either size is zero, Update and Draw do nothing.
        /// </summary>
        public override int Width
        {
            get { return _NewWidth; }
            set
            {
                if (value != _NewWidth)
                {
                    _NewWidth = value;
                    TextChanged();
                }
            }
        }
        public override int Height
        {
            get { return _NewHeight; }
            set
            {
                if (value != _NewHeight)
                {
                    _NewHeight = value;
                    TextChanged();
                }
            }
        }

        public override Vector2 Position
        {
            get { return _ZoomPanelScaler.Position; }
            set { _ZoomPanelScaler.Position = value; }
        }
        /// <summary>
        /// The enhancement vectors depend on Origin and Scale, so both setters refresh them.
        /// </summary>
        public override Vector2 Origin
        {
            get { return _ZoomPanelScaler.Origin; }
            set
            {
                _ZoomPanelScaler.Origin = value;
                _TextEnhancementData?.RecalculateRenderVectors(Origin, Scale);
            }
        }
        public override Vector2 RelativeOrigin
        {
            get { return _ZoomPanelScaler.RelativeOrigin; }
            set { _ZoomPanelScaler.RelativeOrigin = value; }
        }
        public override Vector2 Scale
        {
            get { return base.Scale; }
            set
            {
                base.Scale = value;
                _TextEnhancementData?.RecalculateRenderVectors(Origin, Scale);
            }
        }
        public override float Depth
        {
            get { return base.Depth; }
            set
            {
                base.Depth = value;
                _ZoomPanelScaler.Depth = value;
            }
        }

        /// <summary>
        /// Setting it either way also sets the panel's maximum zoom to 2; with no panel the getter
        /// reports false and the setter does nothing.
        /// </summary>
        public override bool CanPinchAndZoom
        {
            get { return (_ZoomPanelScaler != null) && (_ZoomPanelScaler.CanUserPinchZoomPan); }
            set
            {
                if (_ZoomPanelScaler != null)
                {
                    _ZoomPanelScaler.MaxZoom = 2;
                    _ZoomPanelScaler.CanUserPinchZoomPan = value;
                }
            }
        }
        public bool CanPinchRotate
        {
            get { return (_ZoomPanelScaler != null) && (_ZoomPanelScaler.CanUserPinchRotate); }
            set
            {
                if (_ZoomPanelScaler != null)
                {
                    _ZoomPanelScaler.CanUserPinchRotate = value;
                }
            }
        }

        /// <summary>
        /// Tickets for text and font files delivered later; Update polls their events each frame.
        /// </summary>
        protected IAssetTicket _TextAssetTicket;
        protected IAssetTicket _FontAssetTicket;

        protected string _Filename;
        /// <summary>
        /// Setting the name reads the file at once through Read, dropping any text ticket.
        /// </summary>
        public string Filename
        {
            get { return _Filename; }
            set
            {
                _Filename = value;
                Read(_Filename);
            }
        }

        protected string _FontFilename;
        /// <summary>
        /// Setting the name reads the font at once through ReadFont, dropping any font ticket.
        /// </summary>
        public string FontFilename
        {
            get { return _FontFilename; }
            set
            {
                _FontFilename = value;
                ReadFont(_FontFilename);
            }
        }

        public override void Update(GameTime gameTime)
        {
            // WaitOne(0) tests the event without blocking; ReadFileTicket resets it, so each
            // delivery is read once.
            if ((_TextAssetTicket != null) && (_TextAssetTicket.AssetUpdatEvent.Event.WaitOne(0)))
            {
                ReadFileTicket();
            }
            if ((_FontAssetTicket != null) && (_FontAssetTicket.AssetUpdatEvent.Event.WaitOne(0)))
            {
                // Reset before reading so the same delivery is not processed again next frame.
                _FontAssetTicket.AssetUpdatEvent.Event.Reset();
                if (!string.IsNullOrEmpty(_FontAssetTicket.Storage.Path))
                {
                    ReadFontFile(_FontAssetTicket.Storage.Path);
                }
            }

            // Resolves a pending name, weight, style or stretch change; the face is staged in
            // _PaintUpgrade, not applied here.
            if (_NeedToCalculateFontFace)
            {
                CalculateFontFace();
            }

            CheckDone();

            // Nothing is rasterized while hidden or while either size is zero; flagged work waits
            // for a frame where all three hold.
            if (Visible && _NewWidth > 0 && _NewHeight > 0)
            {
                // A size change forces a new raster at the new size.
                if ((_NewWidth != _ZoomPanelScaler.Width) || (_NewHeight != _ZoomPanelScaler.Height))
                {
                    _redraw = true;
                    _ZoomPanelScaler.ResetOriginalSize(_NewWidth, _NewHeight);
                }

                // A non-null _TextCalculation means a raster job is in flight; while it runs, no
                // new job starts and staged font changes wait.
                if (_TextCalculation != null)
                {
                    if ((_TextCalculation.DoneEvent != null) && (_TextCalculation.DoneEvent.WaitOne(0)))
                    {
                        // The pixels go into the back buffer created alongside the job at the same
                        // downscaled size.
                        _RenderTargetBackBuffer.SetData<int>(_TextCalculation.BitMapPixels);

                        // The old drawn texture is disposed only when it is a separate object from
                        // the new one.
                        if ((_RenderTarget != null) && (_RenderTarget != _RenderTargetBackBuffer))
                        {
                            _RenderTarget.Dispose();
                        }

                        // A reset requested through ResetScaleOnNextTextUpdate applies only when
                        // new text is ready, so the old text is never shown at the reset scale.
                        if (_ResetScaleOnNextTextUpdate)
                        {
                            Scale = Vector2.One;
                            _ResetScaleOnNextTextUpdate = false;
                        }

                        // Swap: the back buffer becomes the drawn texture and the field is cleared
                        // so later dispose paths do not dispose it twice.
                        _RenderTarget = _RenderTargetBackBuffer;
                        _RenderTargetBackBuffer = null;

                        if (_TextCalculation != null)
                        {
                            _TextCalculation.Dispose();
                            _TextCalculation = null;
                            // Now that the job no longer uses the paint, changes staged during it
                            // are applied; this can call TextChanged and so start another raster
                            // on a later frame.
                            ApplyPaintChanges();
                        }

                        // When the actual start time still equals the exact-duration start time,
                        // the first finished raster moves it to now, so CheckDone counts from when
                        // text first appears.
                        if (_ActualContentStartTime == _ExactDurationStartTime)
                        {
                            _ActualContentStartTime = _Engine.CurrentGameTime.TotalGameTime;
                        }
                    }
                }
                else
                {
                    // With no job running, a staged face change is applied immediately.
                    if (_PaintUpgrade.ChangesToFont)
                    {
                        ApplyPaintChanges();
                    }

                    if (_redraw)
                    {
                        _redraw = false;

                        // Refreshed first so the downscale used below reflects the current Origin
                        // and Scale.
                        _TextEnhancementData?.RecalculateRenderVectors(Origin, Scale);

                        // An externally set size scales the recorded paint size; otherwise a fixed
                        // 48, half of DefaultTextSize, is used, matching MeasureText's default.
                        if (_FontSizeSetExternally)
                        {
                            _FontPaint.TextSize = _OriginalTextSize * _TextEnhancementData.TextEnhancementDownScale.Y;
                        }
                        else
                        {
                            _FontPaint.TextSize = 48f * _TextEnhancementData.TextEnhancementDownScale.Y;
                        }

                        // From here until the job finishes, FontSize setters stage their value in
                        // _PaintUpgrade instead of changing the paint the job holds.
                        _PaintUpgrade.DelayPaintUpdate = true;

                        // An unchanged empty text is skipped; a change to empty still runs so old
                        // textures are released.
                        if (_originalTextChanged || !string.IsNullOrEmpty(_originalText))
                        {
                            _originalTextChanged = false;
                            _TextCalculation?.Dispose();


                            string tempString = _originalText;
                            if (_IsTextSecure && !string.IsNullOrEmpty(tempString))
                            {
                                // Secure fields render a fixed mask of eight characters instead of
                                // the text, whatever its length.
                                tempString = "********";
                            }

                            // Raster size is the component size times the downscale; 400 x 100 at
                            // a downscale of 0.5 gives a 200 x 50 texture.
                            int width = (int)(Width * _TextEnhancementData.TextEnhancementDownScale.X);
                            int height = (int)(Height * _TextEnhancementData.TextEnhancementDownScale.Y);

                            if (!string.IsNullOrEmpty(tempString))
                            {
                                // A back buffer left from an earlier job is freed unless it is
                                // also the drawn texture.
                                if ((_RenderTargetBackBuffer != null) && (_RenderTarget != _RenderTargetBackBuffer))
                                {
                                    _RenderTargetBackBuffer.Dispose();
                                }
                                _RenderTargetBackBuffer = new Texture2D(_Engine.GraphicsDevice, width, height, false, SurfaceFormat.Color);
                                _TextCalculation = new AndroidTextScaler(_Log, tempString, TextCenterMode, width, height, WrapText, _FontPaint, AutoShrink, false, false);
                                // The job runs on AndroidTextThread; its DoneEvent is polled in
                                // the branch above on later frames.
                                AndroidTextThread.Add(_TextCalculation);
                            }
                            else if (_RenderTarget != _RenderTargetBackBuffer)
                            {
                                // Empty text with two distinct textures: both are disposed.
                                _RenderTargetBackBuffer?.Dispose();
                                _RenderTarget?.Dispose();
                            }
                            else
                            {
                                // Both fields hold the same texture or are both null, so it is
                                // disposed once and both fields are cleared.
                                _RenderTargetBackBuffer?.Dispose();
                                _RenderTargetBackBuffer = null;
                                _RenderTarget = null;
                            }
                            // Restarts Draw's countdown for how long the old texture stays
                            // visible.
                            _DelayUpdateCount = ResetUpdateCount;
                        }
                    }
                }
            }
            base.Update(gameTime);
        }

        public override void Draw()
        {
            if (Width > 0 && Height > 0 && _RenderTarget != null)
            {
                // While a job is in flight the previous texture keeps drawing for a limited time:
                // _DelayUpdateCount starts at 30, frames where the decrement leaves 29 down to 1
                // still draw, and from the frame it reaches 0 nothing is drawn until the new
                // texture is swapped in.
                if (_TextCalculation != null)
                {
                    if (--_DelayUpdateCount <= 0)
                    {
                        _DelayUpdateCount = 0;
                        return;
                    }
                }

                // A fully transparent background is skipped; otherwise the rectangle goes through
                // the zoom panel at a depth a tiny step from the text's.
                if (_BackgroundColor.A != 0)
                {
                    _Engine.DrawRectObject(_ZoomPanelScaler, Vector2.Zero, Width, Height, _BackgroundColor, Rotation, Vector2.Zero, Vector2.One, Depth + 0.0000001f);
                }

                if (_RenderTarget != null && TextVisible)
                {
                    // A configured effect replaces the plain draw.
                    if (_ZalvaTroEffectHelper.EffectID != ZalvaTroEffectHelper.EffectIds.NoEffect)
                    {
                        DrawWithEffects(_ZalvaTroEffectHelper.EffectID);
                    }
                    else
                    {
                        _Engine.DrawSpriteObject(_ZoomPanelScaler, _RenderTarget, Vector2.Zero, null, _FinalRenderColor, Rotation, Vector2.Zero, _TextEnhancementData.FinalEnhancedScale, SpriteEffects.None, Depth);
                    }
                }                

                // The first drawn frame moves the status to DRAWING.
                if (StatusCode != (int)StatusCodes.DRAWING)
                {
                    StatusCode = (int)StatusCodes.DRAWING;
                }
            }
        }

        protected void DrawWithEffects(ZalvaTroEffectHelper.EffectIds effectId)
        {
            // Effect data depends on texture size, so it is refreshed only when the texture
            // dimensions change.
            if ((_RenderTarget != null) && (_RenderTarget.Width > 0) && (_RenderTarget.Height > 0))
            {
                if ((_ZalvaTroEffectHelper.TextureWidth != _RenderTarget.Width) || (_ZalvaTroEffectHelper.TextureHeight != _RenderTarget.Height))
                {
                    _ZalvaTroEffectHelper.TextureWidth = _RenderTarget.Width;
                    _ZalvaTroEffectHelper.TextureHeight = _RenderTarget.Height;
                    _ZalvaTroEffectHelper.RefreshEffectData();
                }
            }

            switch (effectId)
            {
                // Blur draws the text once through the first parsed effect.
                case ZalvaTroEffectHelper.EffectIds.Blur:
                    _Engine.DrawSpriteObject(_ZoomPanelScaler, _RenderTarget, Vector2.Zero, null, _FinalRenderColor, Rotation, Vector2.Zero, _TextEnhancementData.FinalEnhancedScale, SpriteEffects.None, Depth, _ZalvaTroEffectHelper.ParsedEffects[0]);
                    break;

                // Drop shadow draws the texture twice: first at the shadow offset in the shadow
                // color, derived from _FinalRenderColor, at Depth + 0.001 through the effect, then
                // the normal text at Depth without it.
                case ZalvaTroEffectHelper.EffectIds.DropShadow:
                    {
                        _ZalvaTroEffectHelper.UpdateFinalParentRenderColor(_FinalRenderColor);
                        _Engine.DrawSpriteObject(_ZoomPanelScaler, _RenderTarget, _ZalvaTroEffectHelper.DropShadowOffset, null, _ZalvaTroEffectHelper.DropShadowColor, Rotation, Vector2.Zero, _TextEnhancementData.FinalEnhancedScale, SpriteEffects.None, Depth + 0.001f, _ZalvaTroEffectHelper.ParsedEffects[0]);
                        _Engine.DrawSpriteObject(_ZoomPanelScaler, _RenderTarget, Vector2.Zero, null, _FinalRenderColor, Rotation, Vector2.Zero, _TextEnhancementData.FinalEnhancedScale, SpriteEffects.None, Depth);
                    }
                    break;
            }
        }

        /// <summary>
        /// Marks content done once it has been shown longer than its duration, in milliseconds
        /// since _ActualContentStartTime: the three known states use EffectiveDuration, any other
        /// code MinContentLoadTime. A duration of zero or less never marks done here; in this class
        /// only NewReadBegin clears _Done again. Example: 5000 ms starting at 10 s marks done on
        /// the first Update after 15 s.
        /// </summary>
        protected override void CheckDone()
        {
            if (!_Done)
            {
                double effectiveDuration = 0;
                switch (StatusCode)
                {
                    case (int)StatusCodes.EMPTY:
                    case (int)StatusCodes.NEWTEXT:
                    case (int)StatusCodes.DRAWING:
                        effectiveDuration = EffectiveDuration;
                        break;

                    default:
                        effectiveDuration = MinContentLoadTime;
                        break;
                }

                if (effectiveDuration > 0)
                {

                    if (((_Engine.CurrentGameTime.TotalGameTime - _ActualContentStartTime).TotalMilliseconds) > effectiveDuration)
                    {
                        _Done = true;
                    }
                }
            }
        }

        private bool _ResetScaleOnNextTextUpdate = false;
        /// <summary>
        /// Requests that Scale return to one when the next raster job finishes; see Update.
        /// </summary>
        public void ResetScaleOnNextTextUpdate()
        {
            _ResetScaleOnNextTextUpdate = true;
        }

        #region text to raster final prep functions
        /// <summary>
        /// Turns staging off first so the FontSize assignment applies straight to the paint; the
        /// face is applied after the height, so SetFont recomputes the scale from the new face's
        /// measured height and the height just set. Each step flags a redraw only if it changes
        /// something.
        /// </summary>
        private void ApplyPaintChanges()
        {
            _PaintUpgrade.DelayPaintUpdate = false;
            if (_PaintUpgrade.ChangesToFontHeight)
            {
                FontSize = _PaintUpgrade.GetFontHeight();
            }
            if (_PaintUpgrade.ChangesToFont)
            {
                SetFont(_PaintUpgrade.GetFontFace());
            }
            _PaintUpgrade.ResetData();
        }

        /// <summary>
        /// Only flags work; the raster happens on the next visible Update.
        /// </summary>
        public void TextChanged()
        {
            _redraw = true;
        }
        /// <summary>
        /// Disposes the job, then the back buffer only if it is a separate object from the drawn
        /// texture, then the drawn texture, so nothing is disposed twice.
        /// </summary>
        private void ClearRenderTargetsAndCalculations()
        {
            _TextCalculation?.Dispose();
            _TextCalculation = null;

            if (_RenderTargetBackBuffer != _RenderTarget)
            {
                _RenderTargetBackBuffer?.Dispose();
                _RenderTargetBackBuffer = null;
            }

            _RenderTarget?.Dispose();
            _RenderTarget = null;
        }
        #endregion

        /// <summary>
        /// Y is the bounding height of the string of character codes 32 to 127 measured at
        /// DefaultTextSize, and the argument's TextSize is restored afterwards; X is that string's
        /// width measured by _FontPaint at its current size. A null paint gives (1, 1), which
        /// DetermineScale treats as scale 1.
        /// </summary>
        protected Vector2 DetermineFontHeight(Paint fontPaint)
        {
            Vector2 tempSize;
            if (fontPaint == null)
            {
                tempSize = Vector2.One;
            }
            else
            {
                StringBuilder fullFontInfo = new StringBuilder(96);

                for (int i = 32; i <= 127; ++i) // this is the font spectrum we will use. Can set it to other values later.
                {
                    fullFontInfo.Append((char)i);
                }

                string wholeFontString = fullFontInfo.ToString();

                Rect rc = new Rect();

                var temp = fontPaint.TextSize;
                fontPaint.TextSize = DefaultTextSize;

                fontPaint.GetTextBounds(wholeFontString, 0, wholeFontString.Length, rc);

                fontPaint.TextSize = temp;

                tempSize = new Vector2(_FontPaint.MeasureText(wholeFontString), rc.Height());
            }

            return tempSize;
        }

        /// <summary>
        /// Releases the job before the textures, disposes the back buffer only when it is not the
        /// drawn texture, then tickets, paint, keyboard and the zoom panel before the base class.
        /// </summary>
        public override void Dispose()
        {
            if (_TextCalculation != null)
            {
                _TextCalculation.Dispose();
                _TextCalculation = null;
            }

            if ((_RenderTargetBackBuffer != null) && (_RenderTarget != _RenderTargetBackBuffer))
            {
                _RenderTargetBackBuffer.Dispose();
                _RenderTargetBackBuffer = null;
            }

            if (_RenderTarget != null)
            {
                _RenderTarget.Dispose();
                _RenderTarget = null;
            }

            RemoveComponent();

            ClearTicket(ref _FontAssetTicket);
            ClearTicket(ref _TextAssetTicket);

            if (_FontPaint != null)
            {
                _FontPaint.Dispose();
                _FontPaint = null;
            }

            DisposeKeyboard();

            if (_ZoomPanelScaler != null)
            {
                _ZoomPanelScaler.RemoveComponent();
                _ZoomPanelScaler.Dispose();
                _ZoomPanelScaler = null;
            }

            base.Dispose();
        }

        public override void SignalTicketOfItemReset()
        {
        }
        /// <summary>
        /// Takes the field by ref so the caller's field is nulled after disposal; a null ticket is
        /// ignored.
        /// </summary>
        protected void ClearTicket(ref IAssetTicket ticket)
        {
            if (ticket != null)
            {
                ticket.Dispose();
                ticket = null;
            }
        }

        /// <summary>
        /// Parameters go straight to the helper; Draw picks the effect up through its EffectID.
        /// </summary>
        public override void SetEffectData(string name, IDictionary<string, string> effectDictionary)
        {
            _ZalvaTroEffectHelper.SetEffectData(name, effectDictionary);
        }

        #region Measuring text
        /// <summary>
        /// This code should calculate the size of the string unique to the text component 
        /// so that it may be parsed in the same manner as the text component
        /// </summary>
        /// <returns></returns>
        public Vector2 MeasureText()
        {
            // Mirrors the raster sizing on a copy of the paint; empty text measures as zero.
            if (string.IsNullOrEmpty(_originalText))
            {
                return Vector2.Zero;
            }

            // Working on a copy leaves _FontPaint, which a running job may hold, untouched; the
            // using block disposes the copy.
            using (var tempPaint = new Paint(_FontPaint))
            {
                Typeface tempTypeface = null;

                // A staged face takes priority; otherwise a pending attribute change is resolved
                // here without clearing the flag or staging the face.
                if (_PaintUpgrade.ChangesToFont)
                {
                    tempTypeface = _PaintUpgrade.GetFontFace();
                }
                else if (_NeedToCalculateFontFace)
                {
                    string finalFontFaceIdentifier = CommonShared.MiscUtilityFunctions.GetUniqueIdentifierForFont(_FontName, _Weight, _Style, _Stretch);
                    tempTypeface = CalculateFontFace(finalFontFaceIdentifier);
                }


                if (tempTypeface != null)
                {
                    tempPaint.SetTypeface(tempTypeface);
                }

                // determine font height

                float finalTextHeight;
                // Without an externally set size, 48 is used, the same base Update uses when
                // rasterizing.
                if (_FontSizeSetExternally)
                {
                    finalTextHeight = _PaintUpgrade.ChangesToFontHeight ? _PaintUpgrade.GetFontHeight() : _textHeight;
                }
                else
                {
                    finalTextHeight = DefaultTextSize / 2;
                }

                // Example: a face 64 high at DefaultTextSize and a height of 48 give scale 0.75
                // and a paint size of 96.
                var fontFileHeight = DetermineFontHeight(tempPaint);
                var finalScale = DetermineScale(fontFileHeight.Y, finalTextHeight);
                var scaledFontSize = finalScale.X * FontScaleFactor;
                tempPaint.TextSize = scaledFontSize;

                // Lines are split only on Environment.NewLine; secure text measures as the single
                // masked line.
                var lineCollection = (_IsTextSecure ? "********" : _originalText).Split(new[] { Environment.NewLine }, System.StringSplitOptions.None);

                // Width is the widest line; height is line count times the paint's line spacing,
                // so three lines at spacing 20 give 60.
                var width = lineCollection.Select(l => tempPaint.MeasureText(l, 0, l.Length)).Max();
                var height = lineCollection.Length * tempPaint.FontSpacing;

                return new Vector2(width, height);
            }
        }
        #endregion

        #region font object properties
        public bool TextCensored => _IsTextSecure;
        /// <summary>
        /// Set when any font attribute changes; CalculateFontFace clears it before resolving, so a
        /// failure is logged once and not retried until the next change.
        /// </summary>
        private bool _NeedToCalculateFontFace;
        private string _FinalFontFaceIdentifier;
        protected string _FontName;
        /// <summary>
        /// Resolves lazily so the identifier reflects the latest attributes; reading it while a
        /// change is pending also stages the new face.
        /// </summary>
        public string FinalFontFaceIdentifier
        {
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
        /// The resolved face goes into _PaintUpgrade and reaches the paint through
        /// ApplyPaintChanges, in Update right away when no job runs or after the running job
        /// finishes.
        /// </summary>
        private void CalculateFontFace()
        {
            _NeedToCalculateFontFace = false;
            try
            {
                _FinalFontFaceIdentifier = CommonShared.MiscUtilityFunctions.GetUniqueIdentifierForFont(_FontName, _Weight, _Style, _Stretch);
                var newTypeFace = CalculateFontFace(_FinalFontFaceIdentifier);
                _PaintUpgrade.SetFontFace(newTypeFace);
            }
            catch (Exception ex)
            {
                _Log?.Error($"Failed to set Font. Could not create font typeface. {ex.Message}");
            }
        }
        /// <summary>
        /// A null identifier falls back to the DEFAULT entry.
        /// </summary>
        private Typeface CalculateFontFace(string fontFaceIdentifier)
        {
            Typeface tmpTypeface;
            if (fontFaceIdentifier == null)
            {
                TypeFaceFactory.Get("DEFAULT", out tmpTypeface);
            }
            else
            {
                TypeFaceFactory.Get(fontFaceIdentifier, out tmpTypeface);
            }
            return tmpTypeface;
        }
        /// <summary>
        /// Once any size is assigned, rasters and measuring use _OriginalTextSize and _textHeight
        /// instead of the fixed 48.
        /// </summary>
        private bool _FontSizeSetExternally;

        public string FontName
        {
            get { return _FontName; }
            set
            {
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
                if (_Style != value)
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
                if (_Stretch != value)
                {
                    _Stretch = value;
                    _NeedToCalculateFontFace = true;
                }
            }
        }
        /// <summary>
        /// While a job runs the value is staged and applied after it; otherwise an unchanged value
        /// does nothing. Either way the size counts as externally set from then on.
        /// </summary>
        public float FontSize
        {
            get { return _textHeight; }
            set
            {
                _FontSizeSetExternally = true;
                if (_PaintUpgrade.DelayPaintUpdate)
                {
                    _PaintUpgrade.SetFontHeight(value);
                }
                else if (_textHeight != value)
                {
                    setFontHeight(value);
                    TextChanged();
                }
            }
        }

        /// <summary>
        /// Same behavior as FontSize; both share _textHeight.
        /// </summary>
        public float FontPointSize 
        {
            get { return _textHeight; }
            set
            {
                _FontSizeSetExternally = true;
                if (_PaintUpgrade.DelayPaintUpdate)
                {
                    _PaintUpgrade.SetFontHeight(value);
                }
                else if (_textHeight != value)
                {
                    setFontHeight(value);
                    TextChanged();
                }
            }
        }

        /// <summary>
        /// Read in Draw each frame, so a change shows without a new raster.
        /// </summary>
        public Color BackgroundColor
        {
            get { return _BackgroundColor; }
            set { _BackgroundColor = value; }
        }

        /// <summary>
        /// Ignores null and the current face. Measuring the new face resets the paint size for the
        /// current height and flags a redraw.
        /// </summary>
        protected void SetFont(Typeface newTypeface)
        {
            if ((newTypeface != null) && (newTypeface != _FontTypeface))
            {
                _FontTypeface = newTypeface;
                _FontPaint.SetTypeface(_FontTypeface);
                _FontPaint.AntiAlias = true;
                _FontPaint.SubpixelText = true;
                setFontFileSize(DetermineFontHeight(_FontPaint));
                TextChanged();
            }
        }

        #endregion
        #region getting text content

        /// <summary>
        /// Drops any previous text ticket; a null ticket returns -1 and leaves _Done false.
        /// Otherwise the file is read at once if already available, and Update reads it later if
        /// not.
        /// </summary>
        public int Read(IAssetTicket textTicket)
        {
            NewReadBegin();
            ClearTicket(ref _TextAssetTicket);
            int results = -1;
            if (textTicket != null)
            {
                _TextAssetTicket = textTicket;
                results = ReadFileTicket();
            }
            return results;
        }
        /// <summary>
        /// Returns 0 on success and -1 if the file is missing or unreadable; see ReadFile.
        /// </summary>
        public int Read(string filename)
        {
            NewReadBegin();
            ClearTicket(ref _TextAssetTicket);
            return ReadFile(filename);
        }
        /// <summary>
        /// A missing file marks the content done and leaves the text unchanged; a read error shows
        /// the error message as the text and also marks it done.
        /// </summary>
        protected int ReadFile(string filename)
        {
            NewReadBegin();
            int results = -1;
            try
            {
                if (System.IO.File.Exists(filename))
                {
                    Text = System.IO.File.ReadAllText(filename);
                    results = 0;
                }
                else
                {
                    _Done = true;
                }
            }
            catch (Exception e)
            {
                string errorMessage = $"Unable to read text file: {filename}";
                Text = errorMessage;
                _Log.Error(errorMessage, e);
                _Done = true;
            }
            return results;
        }
        /// <summary>
        /// Resets the event before reading so Update does not process the same delivery twice. An
        /// empty path without an error returns -1 and leaves _Done false, so Update retries on the
        /// next signal; a storage error marks the content done.
        /// </summary>
        protected int ReadFileTicket()
        {
            NewReadBegin();
            int results = -1;
            _TextAssetTicket.AssetUpdatEvent.Event.Reset();
            if (!string.IsNullOrEmpty(_TextAssetTicket.Storage.Path))
            {
                results = ReadFile(_TextAssetTicket.Storage.Path);
            }
            else if (_TextAssetTicket.Storage.IsError())
            {
                _Done = true;
            }
            return results;
        }
        /// <summary>
        /// Each new read clears _Done so CheckDone times the new content.
        /// </summary>
        private void NewReadBegin()
        {
            _Done = false;
        }

        /// <summary>
        /// When the factory reports the face under the current identifier was updated, that face is
        /// staged, and the file is then registered through ReadFontFile. Returns -1 when the ticket
        /// is null or has no path yet; Update reads the file once its event fires.
        /// </summary>
        public int ReadFont(IAssetTicket fontTicket)
        {
            int results = -1;
            ClearTicket(ref _FontAssetTicket);
            if (fontTicket != null)
            {
                _FontAssetTicket = fontTicket;
                _FontAssetTicket.AssetUpdatEvent.Event.Reset();

                if (!string.IsNullOrEmpty(_FontAssetTicket.Storage.Path))
                {
                    Typeface tmpTypeFace = null;
                    if (TypeFaceFactory.TryGet(FinalFontFaceIdentifier, out tmpTypeFace) == TypeFaceFactory.ErrorCodes.SuccessFontUpdated)
                    {
                        if (tmpTypeFace != null)
                        {
                            _PaintUpgrade.SetFontFace(tmpTypeFace);
                        }
                    }
                    results = ReadFontFile(_FontAssetTicket.Storage.Path);
                }
            }
            return results;
        }
        /// <summary>
        /// Any font ticket is dropped before reading the file directly.
        /// </summary>
        public int ReadFont(string filename)
        {
            ClearTicket(ref _FontAssetTicket);
            return ReadFontFile(filename);
        }
        /// <summary>
        /// Registers the file under the current font identifier; if that identifier already has a
        /// file, the existing face is fetched instead. Returns 0 and sets Initialized when a face
        /// was obtained, -1 otherwise.
        /// </summary>
        protected int ReadFontFile(string filename)
        {
            int results = -1;
            Typeface tempTypeface = null;

            if (TypeFaceFactory.AddFontFile(FinalFontFaceIdentifier, filename, out tempTypeface) == TypeFaceFactory.ErrorCodes.ErrorFileAlreadyExists)
            {
                TypeFaceFactory.TryGet(FinalFontFaceIdentifier, out tempTypeface);
            }

            if ((tempTypeface != null))
            {
                try
                {
                    _PaintUpgrade.SetFontFace(tempTypeface);
                }
                catch (Exception e)
                {
                    string errorMessage = "Unable to set new font file: " + filename;
                    Text = errorMessage;
                    _Log.Error(errorMessage, e);
                }
                Initialized = true;
                results = 0;
            }
            return results;
        }

        public string Text
        {
            get { return _originalText; }
            set
            {
                // Only a real change sets _originalTextChanged, which Update needs to process a
                // change to empty.
                if (!string.Equals(_originalText, value))
                {
                    _originalTextChanged = true;
                    _originalText = value;
                    if (string.IsNullOrEmpty(_originalText))
                    {
                        // Empty text releases the textures and any job at once, so nothing stale
                        // is drawn.
                        ClearRenderTargetsAndCalculations();
                    }
                    else
                    {
                        // Otherwise the old texture keeps drawing until the new one is ready,
                        // unless ClearBufferOnTextChange asks for an immediate clear.
                        if (ClearBufferOnTextChange)
                        {
                            ClearRenderTargetsAndCalculations();
                        }
                        TextChanged();
                    }

                    if (string.IsNullOrEmpty(value))
                    {
                        StatusCode = (int)StatusCodes.EMPTY;
                    }
                    else
                    {
                        StatusCode = (int)StatusCodes.NEWTEXT;
                    }
                }
                else if (value == string.Empty)
                {
                    // Assigning empty to already empty text still reports EMPTY.
                    StatusCode = (int)StatusCodes.EMPTY;
                }
                // The clear flag is one-shot: any assignment to Text resets it.
                ClearBufferOnTextChange = false;
            }
        }        
        /// <summary>
        /// A change flags a redraw; the value reaches the next raster job.
        /// </summary>
        public bool WrapText
        {
            get { return _wrapText; }
            set
            {
                if (_wrapText != value)
                {
                    _wrapText = value;
                    TextChanged();
                }
            }
        }
        #endregion
        #region Pinch Zooming 
        /// <summary>
        /// Also the surface that text and background are drawn through, so zoom, pan and rotate
        /// apply to both.
        /// </summary>
        private PanelScaler _ZoomPanelScaler;
        /// <summary>
        /// Returns false when there is no panel.
        /// </summary>
        public bool HandleNewCommand(ZoomCommands command, object data, ZoomAnimationData animationData)
        {
            bool retVal = false;

            if (_ZoomPanelScaler != null)
            {
                retVal = _ZoomPanelScaler.HandleNewCommand(command, data, animationData);
            }

            return retVal;
        }

        public void SetForcedEnhancementMultiple(float multiplier)
        {
            _TextEnhancementData?.SetForcedScaleEnhancement(multiplier);
        }

        /// <summary>
        /// Reports success when there is no panel, so callers treat the argument as accepted.
        /// </summary>
        public bool PassPinchZoomArgument(string name, string value)
        {
            return ((_ZoomPanelScaler == null) || (_ZoomPanelScaler.SetArgument(name, value)));
        }

        #endregion

        #region Keyboard Stuff!

        /// <summary>
        /// Callback signature for an edited value: variable name, new value and whether to persist
        /// it.
        /// </summary>
        public delegate void SetReturningVariable(string varname, string varvalue, bool persistent);

        public const string KEYBOARD_TEXTONPRESS = "_FWITEXTDISPLAYSKEYBOARD";
        public const string KEYBOARD_TEXTSECURE = "_FWITEXTISSECURE";
        public const string KEYBOARD_TEXTVALUENAME = "_FWIFIELDVALUENAME";
        public const string KEYBOARD_TEXTVALUEPERSISTENT = "_FWIFIELDVALUEPERSISTENT";
        public const string KEYBOARD_TEXTCLEARONEDIT = "_FWICLEARTEXTONEDIT";
        public const string KEYBOARD_INPUTTYPE = "_FWIINPUTTYPE";
        public const string KEYBOARD_TEXTHINT = "_FWITEXTHINT";

        private VirtualKeyboard _Keyboard;
        protected bool _ShowKeyboardOnPress;
        protected bool _IsStoredValuePersistent;
        protected bool _ClearTextOnEdit;
        protected KeyboardTypes _KeyboardInputType;
        protected bool _IsTextSecure;
        protected string _ValueStorageVar = string.Empty;
        protected string _KeyboardHintText = string.Empty;
        /// <summary>
        /// Called from KeyboardCallback after an edit when a storage variable name is set;
        /// DisposeKeyboard clears it.
        /// </summary>
        public SetReturningVariable SetNewVariableValue;

        /// <summary>
        /// Only stores the settings; secure also makes Update and MeasureText use the mask, and the
        /// keyboard itself is created on the first ShowKeyboard.
        /// </summary>
        public void SetupKeyboard(bool enabled, bool secure, string storageVar, bool valueStoredPersistent, bool cleartextonedit, string hintText, KeyboardTypes keyboardType)
        {
            _ShowKeyboardOnPress = enabled;
            _IsTextSecure = secure;
            _ValueStorageVar = storageVar;
            _IsStoredValuePersistent = valueStoredPersistent;
            _ClearTextOnEdit = cleartextonedit;
            _KeyboardHintText = hintText;
            _KeyboardInputType = keyboardType;
        }

        /// <summary>
        /// Does nothing unless enabled in SetupKeyboard, or while the keyboard is visible. It opens
        /// with the current text, or empty when clear-on-edit is set, using the component's face
        /// and FontSize scaled by the engine's height scale.
        /// </summary>
        public void ShowKeyboard()
        {
            if (_ShowKeyboardOnPress)
            {
                if (_Keyboard == null)
                {
                    _Keyboard = new VirtualKeyboard(RENRORIXGameEngine.MainAppScreen, _ContentManager, RENRORIXGameEngine.MainAppScreen);
                }

                if (!_Keyboard.Visible)
                {
                    _Keyboard.SetFont(_FontTypeface);
                    _Keyboard.ShowKeyBoard(KeyboardCallback, this, this, string.Empty, string.Empty, _ClearTextOnEdit ? string.Empty : Text, _KeyboardHintText, _KeyboardInputType, FontSize * _Engine.ScaleHeight);
                }
            }
        }

        /// <summary>
        /// A null input string leaves the text and stored variable unchanged; otherwise Text is
        /// replaced, which flags a redraw, and the value is forwarded.
        /// </summary>
        protected void KeyboardCallback()
        {
            if (_Keyboard != null)
            {
                _Keyboard.HideKeyBoard();
                if (_Keyboard.RawInputString != null)
                {
                    Text = _Keyboard.RawInputString;
                    if (SetNewVariableValue != null && !string.IsNullOrEmpty(_ValueStorageVar))
                    {
                        SetNewVariableValue(_ValueStorageVar, _Keyboard.RawInputString, _IsStoredValuePersistent);
                    }
                }

            }
        }

        /// <summary>
        /// Removes and disposes the keyboard and drops the callback so it is not called after
        /// disposal.
        /// </summary>
        private void DisposeKeyboard()
        {
            if (_Keyboard != null)
            {
                _Keyboard.Remove();
                _Keyboard.Dispose();
                _Keyboard = null;
            }
            _Keyboard = null;
            SetNewVariableValue = null;
        }
        #endregion
    }
}
