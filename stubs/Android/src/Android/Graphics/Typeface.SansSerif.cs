// Stand-in for Android.Graphics.Typeface.SansSerif: the system's sans-serif family.
using SkiaSharp;

namespace Android.Graphics
{
    public partial class Typeface
    {
        private static Typeface _SansSerif;

        public static Typeface SansSerif
        {
            get
            {
                if (_SansSerif == null)
                {
                    SKTypeface face = SansSerifFace();
                    _SansSerif = face != null ? new Typeface(face) : Default;
                }
                return _SansSerif;
            }
        }
    }
}
