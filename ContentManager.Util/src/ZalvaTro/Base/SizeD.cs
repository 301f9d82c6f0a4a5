namespace ZalvaTro.Base
{
    /// <summary>
    /// A width and height of double precision.
    /// </summary>
    public struct SizeD
    {
        public SizeD(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }
    }
}
