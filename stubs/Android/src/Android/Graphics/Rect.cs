// Stand-in for Android.Graphics.Rect: an integer rectangle given by its edges.
namespace Android.Graphics
{
    public partial class Rect : Java.Lang.Object
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public int Width()
        {
            return Right - Left;
        }

        public int Height()
        {
            return Bottom - Top;
        }
    }
}
