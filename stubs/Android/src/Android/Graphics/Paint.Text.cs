// Stand-in for Android.Graphics.Paint: text size, face, colour and anti-aliasing used to measure and draw text.
using SkiaSharp;

namespace Android.Graphics
{
    public partial class Paint : Java.Lang.Object
    {
        private Typeface _Typeface;
        private SKFont _Font;

        public Paint()
        {
            _Font = new SKFont(Typeface.Default.Face, 12f);
            Color = new Color(0, 0, 0, 255);
        }

        public Paint(Paint paint) : this()
        {
            if (paint != null)
            {
                // The shadow layer is not copied, unlike Android's copy constructor, which copies
                // all attributes.
                SetTypeface(paint.Typeface);
                TextSize = paint.TextSize;
                Color = paint.Color;
                AntiAlias = paint.AntiAlias;
                SubpixelText = paint.SubpixelText;
            }
        }

        public Color Color { get; set; }

        /// <summary>The alpha of Color, 0 to 255.</summary>
        public int Alpha
        {
            get { return Color.A; }
            set { Color c = Color; c.A = (byte)value; Color = c; }
        }

        public bool AntiAlias { get; set; }

        public bool SubpixelText
        {
            get { return _Font.Subpixel; }
            set { _Font.Subpixel = value; }
        }

        public float TextSize
        {
            get { return _Font.Size; }
            set { _Font.Size = value; }
        }

        public Typeface Typeface
        {
            get { return _Typeface; }
        }

        /// <summary>Recommended distance between baselines.</summary>
        public float FontSpacing
        {
            get { return _Font.Spacing; }
        }

        public Typeface SetTypeface(Typeface typeface)
        {
            _Typeface = typeface;
            _Font.Typeface = (typeface ?? Typeface.Default).Face;
            return typeface;
        }

        /// <summary>Distance above the baseline (negative).</summary>
        public float Ascent()
        {
            return _Font.Metrics.Ascent;
        }

        /// <summary>Distance below the baseline (positive).</summary>
        public float Descent()
        {
            return _Font.Metrics.Descent;
        }

        public float MeasureText(string text)
        {
            return string.IsNullOrEmpty(text) ? 0f : _Font.MeasureText(text);
        }

        /// <summary>Width of text[start..end).</summary>
        public float MeasureText(string text, int start, int end)
        {
            return MeasureText(text.Substring(start, end - start));
        }

        /// <summary>Number of characters, from the start (or back from the end), whose width fits maxWidth.</summary>
        public int BreakText(string text, bool measureForwards, float maxWidth, float[] measuredWidth)
        {
            int low = 0, high = text.Length;
            while (low < high)
            {
                int mid = (low + high + 1) / 2;
                string part = measureForwards ? text.Substring(0, mid) : text.Substring(text.Length - mid);
                if (MeasureText(part) <= maxWidth)
                    low = mid;
                else
                    high = mid - 1;
            }
            if (measuredWidth != null && measuredWidth.Length > 0)
                measuredWidth[0] = MeasureText(measureForwards ? text.Substring(0, low) : text.Substring(text.Length - low));
            return low;
        }

        /// <summary>Smallest rectangle, relative to the origin on the baseline, enclosing text[start..end).</summary>
        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            SKRect rect;
            _Font.MeasureText(text.Substring(start, end - start), out rect);
            bounds.Left = (int)System.Math.Floor(rect.Left);
            bounds.Top = (int)System.Math.Floor(rect.Top);
            bounds.Right = (int)System.Math.Ceiling(rect.Right);
            bounds.Bottom = (int)System.Math.Ceiling(rect.Bottom);
        }

        internal SKFont Font
        {
            get { return _Font; }
        }

        internal SKPaint MakeSkPaint()
        {
            Color c = Color;
            return new SKPaint { Color = new SKColor(c.R, c.G, c.B, c.A), IsAntialias = AntiAlias };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _Font != null)
            {
                _Font.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
