// Stand-in for Android.Graphics.Color: a 32-bit ARGB colour.
namespace Android.Graphics
{
    public partial struct Color
    {
        public Color(int r, int g, int b) : this(r, g, b, 255)
        {
        }

        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public byte A { get; set; }

        public static Color Transparent
        {
            get { return new Color(0, 0, 0, 0); }
        }

        public int ToArgb()
        {
            return A << 24 | R << 16 | G << 8 | B;
        }

        public static bool operator ==(Color a, Color b)
        {
            return a.ToArgb() == b.ToArgb();
        }

        public static bool operator !=(Color a, Color b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Color && (Color)obj == this;
        }

        public override int GetHashCode()
        {
            return ToArgb();
        }
    }
}
