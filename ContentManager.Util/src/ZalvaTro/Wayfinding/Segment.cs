using System;
using ContentManager.Util;
using ZalvaTro.Base;

namespace ZalvaTro.Wayfinding {
    /// <summary>
    /// A directed segment between two map locations; equality compares places, so order matters.
    /// </summary>
    public class Segment {
        public readonly MapLocation P1;
        public readonly MapLocation P2;

        public Segment(MapLocation p1, MapLocation p2) {
            if (p1 == null) throw new ArgumentNullException("p1");
            if (p2 == null) throw new ArgumentNullException("p2");
            P1 = p1;
            P2 = p2;
        }

        public override bool Equals(object obj) {
            Segment seg = obj as Segment;
            return null != seg && P1.IsSamePlace(seg.P1) && P2.IsSamePlace(seg.P2);
        }

        public override int GetHashCode() {
            return HashHelper.GetHashCode(P1.GetPlaceHashCode(), P2.GetPlaceHashCode());
        }

        public PointD Vector { get { return new PointD(P2.Position.X - P1.Position.X, P2.Position.Y - P1.Position.Y); } }

        //'out' params clarify where point lies on segment (rather than duplicated calcs).
        public double Distance(PointD p, out MapLocation segmentP, out SegmentPointType type) {
            PointD diff = new PointD(p.X-P1.X, p.Y-P1.Y);
            PointD vector = Vector;
            double dot = MathUtil.Dot(diff, vector);
            if (dot <= 0.0) {
                segmentP = P1;
                type = SegmentPointType.P1;
            }
            else {
                double lengthSquared = MathUtil.Dot(vector, vector);
                // Comparing dot to length squared tests t>=1 without dividing; it also covers a
                // zero-length segment.
                if (lengthSquared <= dot) {
                    segmentP = P2;
                    type = SegmentPointType.P2;
                }
                else {
                    double t = dot / lengthSquared;
                    segmentP = new MapLocation(P1.X + t * vector.X,
                                               P1.Y + t * vector.Y, P1.FloorIndex, P1.Zone);
                    type = SegmentPointType.Between;
                }
            }
            return MathUtil.Distance(p, segmentP.Position);
        }

        /// <summary>
        /// Checks only the range along x, or along y for a vertical segment; it assumes p is
        /// already on the segment's line.
        /// </summary>
        public bool Contains(MapLocation p) {
            if (P1.X != P2.X) {
                if ((P1.X <= p.X) && (p.X <= P2.X)) { return true; }
                if ((P1.X >= p.X) && (p.X >= P2.X)) { return true; }
            }
            else {
                if ((P1.Y <= p.Y) && (p.Y <= P2.Y)) { return true; }
                if ((P1.Y >= p.Y) && (p.Y >= P2.Y)) { return true; }
            }
            return false;
        }

        //Line intersection calculation algorithm comes from:
        //http://geomalgorithms.com/a05-_intersect-1.html
        public static IntersectionType Intersection(Segment s1, Segment s2) {
            MapLocation IntersectionAnswer; // out
            MapLocation EndPoint; // out, only for overlaps
            return Intersection(s1, s2, out IntersectionAnswer, out EndPoint);
        }

        //Can be used in conjunction with IntersectionType.Point to determine the point at which two SEGMENTS intersect.
        //With regard to ContentManager, this is useful for aligning a location that may be 'off-path'.
        public static IntersectionType Intersection(Segment s1, Segment s2, out MapLocation intersectionPoint, out MapLocation intersectionEndpoint) {
            //All variable names based off of notation from http://geomalgorithms.com/a05-_intersect-1.html
            PointD u = s1.Vector;
            PointD v = s2.Vector;
            PointD w = new PointD(s1.P1.X-s2.P1.X, s1.P1.Y-s2.P1.Y);

            // 1.3 Calculation of Segment-Intersect
            double D = MathUtil.Cross(u, v);

            // "segments are parallel" if D is zero...
            if (Math.Abs(D) < 1e-8f) {
                // "they are collinear or degenerate"
                // check if they are disjoint (perp(u,w) != 0 || perp(v,w) != 0)
                if ( (MathUtil.Cross(u, w) != 0.0) || (MathUtil.Cross(v, w) != 0.0) ) {
                    // they are NOT collinear
                    intersectionPoint = null;
                    intersectionEndpoint = null;
                    return IntersectionType.Disjoint;
                }

                // they are collinear or degenerate
                // check if either or both segments degenerate into points
                double du = MathUtil.Dot(u,u);
                double dv = MathUtil.Dot(v,v);

                if ((du == 0.0) && (dv == 0.0)) {
                    // both segments are single points
                    intersectionEndpoint = null;
                    // Compares references, so two distinct locations at the same place count as
                    // different.
                    if (s1.P1 != s2.P1) {
                        // no intersection points
                        intersectionPoint = null;
                        return IntersectionType.Disjoint;
                    }
                    intersectionPoint = s1.P1;  // they are the same point
                    return IntersectionType.Point;
                }

                if (du == 0.0) {   // s1 is a single point
                    intersectionEndpoint = null;
                    if (!s2.Contains(s1.P1)) {
                        intersectionPoint = null;
                        return IntersectionType.Disjoint;
                    }

                    intersectionPoint = s1.P1;  // the point IS contained within s2
                    return IntersectionType.Point;
                }

                if (dv == 0.0) {   // s2 is a single point
                    intersectionEndpoint = null;
                    if (!s1.Contains(s2.P1)) {
                        intersectionPoint = null;
                        return IntersectionType.Disjoint;
                    }
                    
                    intersectionPoint = s2.P1;  // the point IS contained within s1
                    return IntersectionType.Point;
                }

                // they are collinear segments - get overlap (or not)
                double t0, t1;                    // endpoints of s1 in eqn for s2

                //USES naming of w from notation from website, which is different from my calculation (w), above.
                PointD  overlapCheckPoint = new PointD(s1.P2.X-s2.P1.X, s1.P2.Y-s2.P1.Y);
                // Positions of s1's ends along s2 as fractions of s2, e.g. s2 (0,0)-(10,0), s1
                // (5,0)-(15,0) gives 0.5 and 1.5, clipped to 0.5..1.
                if (v.X != 0.0) {
                    t0 = w.X / v.X;
                    t1 = overlapCheckPoint.X / v.X;
                }
                else {        // use Y coord if s2 is vertical
                    t0 = w.Y / v.Y;
                    t1 = overlapCheckPoint.Y / v.Y;
                }

                if (t0 > t1) {                  // must have t0 smaller than t1
                    double t=t0; t0=t1; t1=t;    // swap if not
                }

                if (t0 > 1 || t1 < 0) {
                    intersectionPoint = null;
                    intersectionEndpoint = null;
                    return IntersectionType.Disjoint;     // No overlap
                }

                t0 = t0 < 0 ? 0.0 : t0;             // clip to min 0
                t1 = t1 > 1 ? 1.0 : t1;             // clip to max 1

                PointD tInterceptPoint = PointD.Add(s2.P1.Position, new SizeD(t0*v.X, t0*v.Y));
                intersectionPoint = new MapLocation(tInterceptPoint.X, tInterceptPoint.Y, s2.P1.FloorIndex, s2.P1.Zone);
                if (t0 == t1) {   // intersect is a point
                    intersectionEndpoint = null;
                    return IntersectionType.Point;
                }

                // they are collinear overlapping segments
                PointD  tInterceptPoint2 = PointD.Add(s2.P1.Position, new SizeD(t1*v.X, t1*v.Y));
                intersectionEndpoint = new MapLocation(tInterceptPoint2.X, tInterceptPoint2.Y, s2.P1.FloorIndex, s2.P1.Zone);
                return IntersectionType.Overlap;
            }

            // the segments are skew and may intersect in a point
            // get the intersect parameter for S1
            double sI = MathUtil.Cross(v, w) / D;
            // sI and tI are fractions along s1 and s2; only values in 0..1 lie on both segments.
            if (sI < 0 || sI > 1) {            // no intersect with S1
                intersectionPoint = null;
                intersectionEndpoint = null;
                return IntersectionType.Disjoint;
            }

            // get the intersect parameter for S2
            double tI = MathUtil.Cross(u, w) / D;
            if (tI < 0 || tI > 1) {            // no intersect with S2
                intersectionPoint = null;
                intersectionEndpoint = null;
                return IntersectionType.Disjoint;
            }

            PointD finalInterceptPoint = PointD.Add(s1.P1.Position, new SizeD(sI*u.X, sI*u.Y));
            // The point takes floor and zone from s1, while overlap results above take them from
            // s2.
            intersectionPoint = new MapLocation(finalInterceptPoint.X, finalInterceptPoint.Y, s1.P1.FloorIndex, s1.P1.Zone);
            intersectionEndpoint = null;
            return IntersectionType.Point;
        }
    }
}
