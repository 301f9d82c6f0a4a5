namespace CommonShared
{
    /// <summary>
    /// A screen position in pixels.
    /// </summary>
    public struct RenrorixVector
    {
        public float X;
        public float Y;

        public RenrorixVector(float x, float y)
        {
            X = x;
            Y = y;
        }
    }
}
