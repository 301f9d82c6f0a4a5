// Stand-in for Android.Graphics.Color.Black.
namespace Android.Graphics
{
    public partial struct Color
    {
        public static Color Black
        {
            get { return new Color(0, 0, 0, 255); }
        }
    }
}
