// Stand-in for Android.Graphics.Bitmap: an ARGB pixel image that can be read, written, drawn on and saved.
using System;
using System.IO;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace Android.Graphics
{
    public partial class Bitmap : Java.Lang.Object
    {
        public enum Config
        {
            Argb8888,
        }

        public enum CompressFormat
        {
            Png,
            Jpeg,
            Webp,
        }

        internal Bitmap(SKBitmap bitmap)
        {
            Native = bitmap;
        }

        /// <summary>Premultiplied BGRA pixels; Get/SetPixels convert to and from unpremultiplied ARGB ints.</summary>
        internal SKBitmap Native { get; private set; }

        public int Width { get { return Native.Width; } }
        public int Height { get { return Native.Height; } }
        public int ByteCount { get { return Native.ByteCount; } }
        public bool IsRecycled { get { return Native == null; } }

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            var bitmap = new SKBitmap(new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul));
            bitmap.Erase(SKColors.Transparent);
            return new Bitmap(bitmap);
        }

        public static Bitmap CreateBitmap(Bitmap source)
        {
            return new Bitmap(source.Native.Copy());
        }

        /// <summary>Copies pixels of the rectangle (x, y, width, height) into pixels as unpremultiplied ARGB, row r
        /// starting at offset + r * stride.</summary>
        public void GetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            int[] rows = ReadUnpremultiplied();
            for (int r = 0; r < height; r++)
                Array.Copy(rows, (y + r) * Width + x, pixels, offset + r * stride, width);
        }

        /// <summary>Replaces the rectangle (x, y, width, height) by unpremultiplied ARGB pixels, row r read from
        /// offset + r * stride (stride may be negative).</summary>
        public void SetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            int[] rows = ReadUnpremultiplied();
            for (int r = 0; r < height; r++)
                Array.Copy(pixels, offset + r * stride, rows, (y + r) * Width + x, width);
            var info = new SKImageInfo(Width, Height, SKColorType.Bgra8888, SKAlphaType.Unpremul);
            GCHandle handle = GCHandle.Alloc(rows, GCHandleType.Pinned);
            try
            {
                using (var source = new SKPixmap(info, handle.AddrOfPinnedObject(), Width * 4))
                    source.ReadPixels(Native.Info, Native.GetPixels(), Native.RowBytes, 0, 0);
            }
            finally
            {
                handle.Free();
            }
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            SKEncodedImageFormat encoded = format == CompressFormat.Jpeg ? SKEncodedImageFormat.Jpeg
                : format == CompressFormat.Webp ? SKEncodedImageFormat.Webp : SKEncodedImageFormat.Png;
            using (SKData data = SKImage.FromBitmap(Native).Encode(encoded, quality))
            {
                if (data == null)
                    return false;
                data.SaveTo(stream);
                return true;
            }
        }

        /// <summary>The bitmap as a PNG stream, which is how MonoGame's Texture2D.FromStream(GraphicsDevice, Bitmap)
        /// of the Android platform is reached on the desktop.</summary>
        public static implicit operator Stream(Bitmap bitmap)
        {
            var png = new MemoryStream();
            bitmap.Compress(CompressFormat.Png, 100, png);
            png.Position = 0;
            return png;
        }

        public void Recycle()
        {
            if (Native != null)
            {
                Native.Dispose();
                Native = null;
            }
        }

        private int[] ReadUnpremultiplied()
        {
            int[] rows = new int[Width * Height];
            var info = new SKImageInfo(Width, Height, SKColorType.Bgra8888, SKAlphaType.Unpremul);
            GCHandle handle = GCHandle.Alloc(rows, GCHandleType.Pinned);
            try
            {
                Native.PeekPixels().ReadPixels(info, handle.AddrOfPinnedObject(), Width * 4, 0, 0);
            }
            finally
            {
                handle.Free();
            }
            return rows;
        }

        protected override void Dispose(bool disposing)
        {
            Recycle();
            base.Dispose(disposing);
        }
    }
}
