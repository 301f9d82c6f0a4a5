using System;

namespace ZalvaTro.Base
{
    /// <summary>
    /// A point of integer coordinates, used for pixel positions.
    /// </summary>
    public struct PointI : IEquatable<PointI>
    {
        public PointI(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }
        public int Y { get; set; }

        /// <summary>
        /// Rounds each coordinate to the nearest integer; halves round away from zero, so (1.5,-2.5)
        /// gives (2,-3).
        /// </summary>
        public static PointI Round(PointD p)
        {
            return new PointI((int)Math.Round(p.X, MidpointRounding.AwayFromZero), (int)Math.Round(p.Y, MidpointRounding.AwayFromZero));
        }

        public static bool operator ==(PointI a, PointI b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(PointI a, PointI b)
        {
            return !(a == b);
        }

        public bool Equals(PointI other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is PointI && this == (PointI)obj;
        }

        public override int GetHashCode()
        {
            return ContentManager.Util.HashHelper.GetHashCode(X, Y);
        }

        public override string ToString()
        {
            return "{X=" + X + ",Y=" + Y + "}";
        }
    }
}
