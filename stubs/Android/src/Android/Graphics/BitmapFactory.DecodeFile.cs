// Stand-in for Android.Graphics.BitmapFactory: decodes image files, optionally only their size or down-sampled.
using SkiaSharp;

namespace Android.Graphics
{
    public partial class BitmapFactory : Java.Lang.Object
    {
        public partial class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }

            /// <summary>Decode every n-th pixel in each direction (1 = full size).</summary>
            public int InSampleSize { get; set; }

            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        /// <summary>Returns null when the file cannot be decoded, or always when only the bounds are asked for.</summary>
        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            using (SKCodec codec = SKCodec.Create(pathName))
            {
                if (codec == null)
                {
                    if (opts != null)
                    {
                        opts.OutWidth = -1;
                        opts.OutHeight = -1;
                    }
                    return null;
                }
                SKImageInfo info = codec.Info;
                // Any sample size is used as given; Android rounds it down to a power of two.
                int sample = opts != null && opts.InSampleSize > 1 ? opts.InSampleSize : 1;
                if (opts != null)
                {
                    opts.OutWidth = info.Width / sample;
                    opts.OutHeight = info.Height / sample;
                    if (opts.InJustDecodeBounds)
                        return null;
                }
                SKBitmap full = SKBitmap.Decode(codec, new SKImageInfo(info.Width, info.Height, SKColorType.Bgra8888, SKAlphaType.Premul));
                if (full == null)
                    return null;
                if (sample == 1)
                    return new Bitmap(full);
                SKBitmap scaled = full.Resize(new SKImageInfo(info.Width / sample, info.Height / sample, SKColorType.Bgra8888, SKAlphaType.Premul),
                    new SKSamplingOptions(SKFilterMode.Linear));
                full.Dispose();
                return scaled == null ? null : new Bitmap(scaled);
            }
        }

        public static Bitmap DecodeFile(string pathName)
        {
            return DecodeFile(pathName, null);
        }
    }
}
