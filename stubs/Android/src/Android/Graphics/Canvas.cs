// Stand-in for Android.Graphics.Canvas: draws text and fills onto a Bitmap.
using SkiaSharp;

namespace Android.Graphics
{
    public partial class Canvas : Java.Lang.Object
    {
        private readonly SKCanvas _Canvas;

        public Canvas(Bitmap bitmap)
        {
            _Canvas = new SKCanvas(bitmap.Native);
        }

        public void DrawColor(Color color, PorterDuff.Mode mode)
        {
            // Modes other than Clear and Src draw as SrcOver here.
            SKBlendMode blend = mode == PorterDuff.Mode.Clear ? SKBlendMode.Clear
                : mode == PorterDuff.Mode.Src ? SKBlendMode.Src : SKBlendMode.SrcOver;
            _Canvas.DrawColor(new SKColor(color.R, color.G, color.B, color.A), blend);
            _Canvas.Flush();
        }

        /// <summary>Draws text with its baseline starting at (x, y).</summary>
        public void DrawText(string text, float x, float y, Paint paint)
        {
            using (SKPaint skPaint = paint.MakeSkPaint())
                _Canvas.DrawText(text, x, y, SKTextAlign.Left, paint.Font, skPaint);
            _Canvas.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            _Canvas.Dispose();
            base.Dispose(disposing);
        }
    }
}
