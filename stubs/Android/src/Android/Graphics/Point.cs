// Stands in for Android.Graphics.Point: two integer coordinates.
namespace Android.Graphics
{
    public partial class Point : Java.Lang.Object
    {
        public Point()
        {
        }

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }
        public int Y { get; set; }
    }
}
