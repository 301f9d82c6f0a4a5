using ContentManager.Util;
using ZalvaTro.Base;

namespace ZalvaTro.Wayfinding
{
    /// <summary>
    /// Straight line segment between two points of an <see cref="Arc"/>.
    /// </summary>
    public class ArcSegment
    {
        /// <summary>
        /// Start point of the segment.
        /// </summary>
        public readonly PointD P1;

        /// <summary>
        /// End point of the segment.
        /// </summary>
        public readonly PointD P2;

        /// <summary>
        /// Initializes an instance of this class from its two end points.
        /// </summary>
        public ArcSegment(PointD p1, PointD p2)
        {
            P1 = p1;
            P2 = p2;
        }

        public override bool Equals(object obj)
        {
            ArcSegment other = obj as ArcSegment;
            // Direction matters: a segment with its ends swapped is not equal.
            return other != null && P1 == other.P1 && P2 == other.P2;
        }

        public override int GetHashCode()
        {
            return HashHelper.GetHashCode(P1, P2);
        }

        /// <summary>
        /// Gets the vector from <see cref="P1"/> to <see cref="P2"/>.
        /// </summary>
        public PointD Vector
        {
            get
            {
                return new PointD(P2.X - P1.X, P2.Y - P1.Y);
            }
        }

        /// <summary>
        /// Returns the distance from <paramref name="p"/> to the nearest point of this segment.
        /// </summary>
        public double Distance(PointD p)
        {
            PointD segmentP;
            SegmentPointType type;
            return Distance(p, out segmentP, out type);
        }

        /// <summary>
        /// Returns the distance from <paramref name="p"/> to the nearest point of this segment.
        /// </summary>
        /// <param name="segmentP">The nearest point on this segment.</param>
        /// <param name="type">Indicates whether the nearest point is an end point or lies between them.</param>
        public double Distance(PointD p, out PointD segmentP, out SegmentPointType type)
        {
            // The projection of p onto the segment decides whether the nearest point is P1, P2, or
            // between them. This avoids dividing by zero when the segment has zero length.
            PointD toPoint = new PointD(p.X - P1.X, p.Y - P1.Y);
            PointD vector = Vector;
            double projection = MathUtil.Dot(toPoint, vector);
            if(projection <= 0)
            {
                segmentP = P1;
                type = SegmentPointType.P1;
            }
            else
            {
                double lengthSquared = MathUtil.Dot(vector, vector);
                if(lengthSquared <= projection)
                {
                    segmentP = P2;
                    type = SegmentPointType.P2;
                }
                else
                {
                    // This is the fraction of the segment's length, between 0 and 1. For example,
                    // with a vector of (4,0) and p at (1,3) from P1, the ratio is 4/16 = 0.25 and
                    // the nearest point is P1 plus (1,0).
                    double ratio = projection / lengthSquared;
                    segmentP = new PointD(P1.X + ratio * vector.X, P1.Y + ratio * vector.Y);
                    type = SegmentPointType.Between;
                }
            }
            return MathUtil.Distance(p, segmentP);
        }

        /// <summary>
        /// Indicates if <paramref name="p"/> lies within the range of this segment's end points.
        /// </summary>
        public bool Contains(PointD p)
        {
            // Only the X range is checked unless the segment is vertical. The method does not
            // check that p lies on the line.
            if(P1.X != P2.X)
            {
                return (P1.X <= p.X && p.X <= P2.X) || (P1.X >= p.X && p.X >= P2.X);
            }
            return (P1.Y <= p.Y && p.Y <= P2.Y) || (P1.Y >= p.Y && p.Y >= P2.Y);
        }

        /// <summary>
        /// Determines how two segments intersect.
        /// </summary>
        public static IntersectionType Intersection(ArcSegment s1, ArcSegment s2)
        {
            PointD intersectionPoint;
            PointD intersectionEndpoint;
            return Intersection(s1, s2, out intersectionPoint, out intersectionEndpoint);
        }

        /// <summary>
        /// Determines how two segments intersect.
        /// </summary>
        /// <param name="intersectionPoint">The intersection point when the segments cross at a point, otherwise empty.</param>
        /// <param name="intersectionEndpoint">The end of the overlap when the segments overlap, otherwise empty.</param>
        public static IntersectionType Intersection(ArcSegment s1, ArcSegment s2, out PointD intersectionPoint, out PointD intersectionEndpoint)
        {
            double x;
            double y;
            double endX;
            double endY;
            IntersectionType result = MathUtil.Intersection(s1.P1.X, s1.P1.Y, s1.P2.X, s1.P2.Y, s2.P1.X, s2.P1.Y, s2.P2.X, s2.P2.Y, out x, out y, out endX, out endY);
            intersectionPoint = (result == IntersectionType.Point) ? new PointD(x, y) : PointD.Empty;
            intersectionEndpoint = (result == IntersectionType.Overlap) ? new PointD(endX, endY) : PointD.Empty;
            return result;
        }
    }
}
