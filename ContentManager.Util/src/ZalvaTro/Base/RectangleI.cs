namespace ZalvaTro.Base
{
    /// <summary>
    /// A rectangle of integer coordinates; Right and Bottom lie just outside it (X + Width and
    /// Y + Height).
    /// </summary>
    public struct RectangleI
    {
        public RectangleI(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public static RectangleI FromLTRB(int left, int top, int right, int bottom)
        {
            return new RectangleI(left, top, right - left, bottom - top);
        }

        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public int Right { get { return X + Width; } }
        public int Bottom { get { return Y + Height; } }
        public PointI Location { get { return new PointI(X, Y); } }
    }
}
