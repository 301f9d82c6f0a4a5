using System;
using System.Globalization;

namespace ZalvaTro.Base
{
    /// <summary>
    /// A point of double-precision coordinates. X and Y are settable so the point can be read and
    /// written by the XML serializer.
    /// </summary>
    public struct PointD : IEquatable<PointD>
    {
        public static readonly PointD Empty = new PointD();

        public PointD(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }

        /// <summary>
        /// Straight-line distance to another point.
        /// </summary>
        public double Distance(PointD other)
        {
            return MathUtil.Distance(this, other);
        }

        /// <summary>
        /// Offsets a point by a size, e.g. (1,2) plus (3,4) gives (4,6).
        /// </summary>
        public static PointD Add(PointD p, SizeD size)
        {
            return new PointD(p.X + size.Width, p.Y + size.Height);
        }

        public static explicit operator PointD(PointI p)
        {
            return new PointD(p.X, p.Y);
        }

        public static bool operator ==(PointD a, PointD b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(PointD a, PointD b)
        {
            return !(a == b);
        }

        public bool Equals(PointD other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is PointD && this == (PointD)obj;
        }

        public override int GetHashCode()
        {
            return ContentManager.Util.HashHelper.GetHashCode(X, Y);
        }

        public override string ToString()
        {
            return "{X=" + X.ToString(CultureInfo.CurrentCulture) + ",Y=" + Y.ToString(CultureInfo.CurrentCulture) + "}";
        }
    }
}
