// Stands in for Android.Graphics.Point: a pair of integer coordinates.
namespace Android.Graphics
{
    public partial class Point : Java.Lang.Object
    {
        public int X;
        public int Y;
    }
}
