using Microsoft.Xna.Framework;

namespace RENRORIX.Contracts
{
    /// <summary>
    /// Rectangle with float coordinates, used for sub-pixel source rectangles.
    /// </summary>
    public struct RectangleF
    {
        public float X;
        public float Y;
        public float Width;
        public float Height;

        public RectangleF(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public float Left { get { return X; } }
        public float Top { get { return Y; } }
        /// <summary>
        /// Right and Bottom are computed each time. A negative width gives a Right less than Left.
        /// </summary>
        public float Right { get { return X + Width; } }
        public float Bottom { get { return Y + Height; } }

        /// <summary>
        /// Returns a new vector each time; changing it does not move the rectangle.
        /// </summary>
        public Vector2 Location { get { return new Vector2(X, Y); } }
    }
}
