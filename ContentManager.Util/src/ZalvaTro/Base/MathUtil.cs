using System;
using Microsoft.Xna.Framework;

namespace ZalvaTro.Base
{
    /// <summary>
    /// Vector and segment arithmetic shared by the wayfinding geometry.
    /// </summary>
    public static class MathUtil
    {
        public static double Dot(PointD a, PointD b)
        {
            return (a.X * b.X) + (a.Y * b.Y);
        }

        /// <summary>
        /// The z part of the 2D cross product (the perp product); zero when a and b are parallel.
        /// </summary>
        public static double Cross(PointD a, PointD b)
        {
            return (a.X * b.Y) - (a.Y * b.X);
        }

        public static double Distance(PointD a, PointD b)
        {
            double dx = b.X - a.X;
            double dy = b.Y - a.Y;
            return Math.Sqrt((dx * dx) + (dy * dy));
        }

        /// <summary>
        /// number * numerator / denominator with a 64-bit intermediate, rounded to the nearest
        /// integer (halves away from zero), so 3 * 1 / 2 gives 2.
        /// </summary>
        public static int MulDiv(int number, int numerator, int denominator)
        {
            long product = (long)number * numerator;
            long half = Math.Abs((long)denominator) / 2;
            bool negative = (product < 0) != (denominator < 0);
            long quotient = (Math.Abs(product) + half) / Math.Abs((long)denominator);
            return (int)(negative ? -quotient : quotient);
        }

        /// <summary>
        /// Angle in radians of the direction from one point to another, measured from the positive
        /// X axis towards positive Y, so drawing along (cos, sin) of it runs from <paramref name="from"/>
        /// to <paramref name="to"/>.
        /// </summary>
        public static float AngleBetween(Vector2 from, Vector2 to)
        {
            return (float)Math.Atan2(to.Y - from.Y, to.X - from.X);
        }

        /// <summary>
        /// Intersects segment (x1,y1)-(x2,y2) with segment (x3,y3)-(x4,y4). A crossing gives Point
        /// and its position in (x,y); collinear segments sharing a stretch give Overlap, from (x,y)
        /// to (endX,endY), both on the second segment.
        /// </summary>
        public static IntersectionType Intersection(double x1, double y1, double x2, double y2,
                                                    double x3, double y3, double x4, double y4,
                                                    out double x, out double y, out double endX, out double endY)
        {
            x = y = endX = endY = 0;
            PointD u = new PointD(x2 - x1, y2 - y1);
            PointD v = new PointD(x4 - x3, y4 - y3);
            PointD w = new PointD(x1 - x3, y1 - y3);
            double d = Cross(u, v);

            if (Math.Abs(d) < 1e-8)
            {
                // Parallel: only collinear segments can meet.
                if (Cross(u, w) != 0.0 || Cross(v, w) != 0.0)
                {
                    return IntersectionType.Disjoint;
                }

                double du = Dot(u, u);
                double dv = Dot(v, v);
                if (du == 0.0 && dv == 0.0)
                {
                    if (x1 != x3 || y1 != y3)
                    {
                        return IntersectionType.Disjoint;
                    }
                    x = x1;
                    y = y1;
                    return IntersectionType.Point;
                }
                if (du == 0.0 || dv == 0.0)
                {
                    // One segment is a single point: it meets the other only where the other passes
                    // through it.
                    double px = du == 0.0 ? x1 : x3;
                    double py = du == 0.0 ? y1 : y3;
                    double ax = du == 0.0 ? x3 : x1, ay = du == 0.0 ? y3 : y1;
                    double bx = du == 0.0 ? x4 : x2, by = du == 0.0 ? y4 : y2;
                    bool within = (ax != bx)
                        ? (ax <= px && px <= bx) || (ax >= px && px >= bx)
                        : (ay <= py && py <= by) || (ay >= py && py >= by);
                    if (!within)
                    {
                        return IntersectionType.Disjoint;
                    }
                    x = px;
                    y = py;
                    return IntersectionType.Point;
                }

                // Positions of the first segment's ends along the second, as fractions of it.
                double t0, t1;
                if (v.X != 0.0)
                {
                    t0 = w.X / v.X;
                    t1 = (x2 - x3) / v.X;
                }
                else
                {
                    t0 = w.Y / v.Y;
                    t1 = (y2 - y3) / v.Y;
                }
                if (t0 > t1)
                {
                    double t = t0; t0 = t1; t1 = t;
                }
                if (t0 > 1 || t1 < 0)
                {
                    return IntersectionType.Disjoint;
                }
                t0 = t0 < 0 ? 0.0 : t0;
                t1 = t1 > 1 ? 1.0 : t1;

                x = x3 + (t0 * v.X);
                y = y3 + (t0 * v.Y);
                if (t0 == t1)
                {
                    return IntersectionType.Point;
                }
                endX = x3 + (t1 * v.X);
                endY = y3 + (t1 * v.Y);
                return IntersectionType.Overlap;
            }

            // Skew segments: they cross where both fractions lie within 0..1.
            double sI = Cross(v, w) / d;
            if (sI < 0 || sI > 1)
            {
                return IntersectionType.Disjoint;
            }
            double tI = Cross(u, w) / d;
            if (tI < 0 || tI > 1)
            {
                return IntersectionType.Disjoint;
            }
            x = x1 + (sI * u.X);
            y = y1 + (sI * u.Y);
            return IntersectionType.Point;
        }
    }
}
