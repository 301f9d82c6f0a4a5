using System;
using System.Collections.Generic;
using System.Linq;
using ZalvaTro.Base;

namespace ZalvaTro.Wayfinding
{
    /// <summary>
    /// Arc that lies between two <see cref="Node"/>s in a graph.
    /// </summary>
    public class Arc
    {
        /// <summary>
        /// Contains points that lie between this instance's <see cref="From"/> and <see cref="To"/>
        /// nodes. Does not contain the <see cref="From"/> or <see cref="To"/> points.
        /// </summary>
        private readonly List<PointD> _innerPoints;

        /// <summary>
        /// Gets the first point of this instance's path.
        /// </summary>
        public Node From
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the last point of this instance's path.
        /// </summary>
        public Node To
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the points that lie between this instance's <see cref="From"/>
        /// and <see cref="To"/> nodes. Does not contain the <see cref="From"/>
        /// or <see cref="To"/> points.
        /// </summary>
        public IEnumerable<PointD> InnerPoints
        {
            get
            {
                return _innerPoints;
            }
            // Replaces the contents in place, so the list instance stays the same for anyone
            // holding it.
            internal set
            {
                List<PointD> points = value.ToList();
                if(IsClosed && points.Count < 2)
                {
                    throw new ArgumentException("Invalid arc: from and to nodes are the same, indicating a closed figure, but there is/are only " + points.Count + " inner point(s).", "value");
                }
                _innerPoints.Clear();
                _innerPoints.AddRange(points);
            }
        }

        /// <summary>
        /// Returns a new instance of this class that is identical to this instance.
        /// </summary>
        public Arc Copy()
        {
            // Nodes and areas are shared with the copy, and only the inner-point list is new.
            // Moving a node through one arc also moves it in the other.
            return new Arc(From, To, _innerPoints, LeftArea, RightArea);
        }

        /// <summary>
        /// Returns a new instance of this class that is identical to this instance,
        /// except its points have been reversed. Useful for changing a clockwise
        /// polygon into a counter-clockwise polyline.
        /// </summary>
        public Arc Reverse()
        {
            // Swapping the ends also swaps left and right, so each area stays on the same
            // geometric side.
            return new Arc(To, From, _innerPoints.Reverse<PointD>(), RightArea, LeftArea);
        }

        /// <summary>
        /// Gets or sets the area that lies to the left side of this instance's
        /// path. Returns null if there is no left side, or if not specified.
        /// </summary>
        public Area LeftArea
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets or sets the area that lies to the right side of this instance's
        /// path. Returns null if there is no right side, or if not specified.
        /// </summary>
        public Area RightArea
        {
            get;
            internal set;
        }

        /// <summary>
        /// Returns the number of points in <see cref="AllPoints"/>.
        /// </summary>
        public int AllPointsCount
        {
            get
            {
                // From and To always count as two points, even on a closed arc where they are the
                // same node.
                return _innerPoints.Count + 2;
            }
        }

        /// <summary>
        /// Returns all of this instance's points, including <see cref="From"/>
        /// and <see cref="To"/>. I.e. all "exposed" points of this arc.
        /// </summary>
        public IEnumerable<PointD> AllPoints
        {
            get
            {
                return Enumerable.Repeat(From.Location, 1).Concat(_innerPoints).Concat(Enumerable.Repeat(To.Location, 1));
            }
        }

        /// <summary>
        /// Gets the point in <see cref="AllPoints"/> at the given <paramref name="pointIndex"/>.
        /// </summary>
        public PointD PointAt(int pointIndex)
        {
            if(IsFrom(pointIndex))
            {
                return From.Location;
            }
            if(IsTo(pointIndex))
            {
                return To.Location;
            }
            // Index 0 is From and the last index is To, so inner points are offset by one.
            return _innerPoints[pointIndex - 1];
        }

        /// <summary>
        /// Returns the number of points <see cref="DistinctPoints"/>.
        /// </summary>
        public int DistinctPointsCount
        {
            get
            {
                // A closed arc counts its shared node once. For example, a closed arc with 3 inner
                // points has 4 distinct points and 5 points in AllPoints.
                int result = _innerPoints.Count + 1;
                if(!IsClosed)
                {
                    ++result;
                }
                return result;
            }
        }

        /// <summary>
        /// For a closed figure, returns all distinct points of the figure. One of the
        /// points will be duplicated and used as both fromPoint() and toPoint(). All
        /// points are included in this sequence.
        /// 
        /// For an open figure, returns the same points as AllPoints.
        /// </summary>
        public IEnumerable<PointD> DistinctPoints
        {
            get
            {
                IEnumerable<PointD> result = Enumerable.Repeat(From.Location, 1).Concat(_innerPoints);
                if(!IsClosed)
                {
                    result = result.Concat(Enumerable.Repeat(To.Location, 1));
                }
                return result;
            }
        }

        /// <summary>
        /// Initializes an instance of this class from the given points.
        /// </summary>
        /// <param name="allPoints">All points of the path. Must have at least two elements.
        /// The first element is the From point, and the last element is the To point.</param>
        /// <exception cref="System.ArgumentException">If <paramref name="allPoints"/> contains less than two points.</exception>
        public Arc(IEnumerable<PointD> allPoints)
        {
            // The sequence is enumerated several times. Pass a materialized collection if
            // enumerating it is costly or has side effects.
            if(allPoints.Count() < 2)
            {
                throw new ArgumentException("Arc ctor: must provide at least two points.", "allPoints");
            }

            From = new Node(allPoints.First());
            To = new Node(allPoints.Last());
            _innerPoints = allPoints.Skip(1).Take(allPoints.Count() - 2).ToList();
        }

        /// <summary>
        /// Initializes an instance of this class from the given nodes.
        /// </summary>
        public Arc(Node from, Node to)
            : this(from, to, Enumerable.Empty<PointD>())
        { }

        /// <summary>
        /// Initializes an instance of this class from the given nodes and inner points.
        /// </summary>
        public Arc(Node from, Node to, IEnumerable<PointD> innerPoints)
            : this(from, to, innerPoints, null, null)
        { }

        /// <summary>
        /// Initializes an instance of this class from the given nodes and inner points.
        /// </summary>
        public Arc(Node from, Node to, IEnumerable<PointD> innerPoints, Area leftArea, Area rightArea)
        {
            From = from;
            To = to;
            _innerPoints = innerPoints.ToList();

            //An arc that joins the same node at both ends is an error when there are fewer than two inner points.
            if(IsClosed && _innerPoints.Count < 2)
            {
                throw new ArgumentException("Invalid arc: from and to nodes are the same, indicating a closed figure, but there is/are only " + _innerPoints.Count + " inner point(s).", "innerPoints");
            }

            LeftArea = leftArea;
            RightArea = rightArea;
        }

        /// <summary>
        /// True if <see cref="From"/> and <see cref="To"/> are the same node, indicating
        /// a closed figure.
        /// </summary>
        public bool IsClosed
        {
            get
            {
                // Compares references, so two separate nodes at the same location do not make a
                // closed arc.
                return From == To;
            }
        }

        public bool IsNodeAt(int arcPointIndex)
        {
            return IsFrom(arcPointIndex) || IsTo(arcPointIndex);
        }
        public bool IsInnerPointAt(int arcPointIndex)
        {
            return arcPointIndex > 0 && arcPointIndex < AllPointsCount - 1;
        }

        private bool IsFrom(int arcPointIndex)
        {
            return arcPointIndex == 0;
        }

        private bool IsTo(int arcPointIndex)
        {
            return arcPointIndex == AllPointsCount - 1;
        }

        /// <summary>
        /// Returns the number of segments in the path formed by this instance's points. May be less than the
        /// number of points in this instance if the arc is closed.
        /// </summary>
        public int SegmentCount
        {
            get
            {
                // This is AllPointsCount - 1, so a closed arc also has a segment that returns to
                // its start.
                return _innerPoints.Count + 1;
            }
        }

        /// <summary>
        /// Complete list of this instance's segments. This list may have fewer
        /// segments than this instance has points if the arc is closed.
        /// </summary>
        public IEnumerable<ArcSegment> Segments
        {
            get
            {
                IEnumerable<PointD> points = AllPoints;
                PointD prevPoint = points.First();
                foreach(PointD currPoint in points.Skip(1))
                {
                    yield return new ArcSegment(prevPoint, currPoint);
                    prevPoint = currPoint;
                }
            }
        }

        /// <summary>
        /// Return the <see cref="ArcSegment"/> at the given index.
        /// </summary>
        public ArcSegment SegmentAt(int segmentIndex)
        {
            if(segmentIndex < 0 || segmentIndex >= SegmentCount)
            {
                throw new ArgumentOutOfRangeException("segmentIndex");
            }

            IEnumerable<PointD> points = AllPoints;
            // AllPoints is enumerated again for each ElementAt, so each call costs time
            // proportional to the number of points.
            return new ArcSegment(points.ElementAt(segmentIndex), points.ElementAt(segmentIndex + 1));
        }

        /// <summary>
        /// Finds the first segment within this instance's path that is intersected by <paramref name="segment"/>.
        /// </summary>
        /// <param name="segment">Segment to find first intersection of.</param>
        /// <returns>Segment index of the intersected segment, or -1 if no segments are intersected.</returns>
        public int FindIntersectingSegment(ArcSegment segment)
        {
            int result = -1;
            int segmentIndex = 0;
            foreach(ArcSegment currSegment in Segments)
            {
                if(ArcSegment.Intersection(currSegment, segment) != IntersectionType.None)
                {
                    result = segmentIndex;
                    break;
                }
                ++segmentIndex;
            }
            return result;
        }

        /// <summary>
        /// Finds the first segment which has the nearest distance to <paramref name="p"/>.
        /// </summary>
        /// <param name="p">Find the segment that is closest to this point.</param>
        /// <returns>Segment index whose distance is closest to <paramref name="p"/>, or -1 if there are no segments.</returns>
        public int FindNearestSegment(PointD p, out double distance)
        {
            distance = Double.MaxValue;
            int result = -1;
            int segmentIndex = 0;
            foreach(ArcSegment segment in Segments)
            {
                double thisDistance = segment.Distance(p);
                if(thisDistance < distance)
                {
                    result = segmentIndex;
                    distance = thisDistance;
                }
                ++segmentIndex;
            }
            return result;
        }

        /// <summary>
        /// Finds the first point within this instance's path that is nearest to <paramref name="point"/>.
        /// </summary>
        /// <param name="point">Point to find.</param>
        /// <returns>Index of the nearest point, or -1 if there are no points.</returns>
        public int FindNearestPoint(PointD point, out double distance2)
        {
            int index = -1;
            distance2 = Double.MaxValue;
            int pointIndex = 0;
            foreach(PointD p in DistinctPoints)
            {
                double dx = point.X - p.X;
                double dy = point.Y - p.Y;
                // Squared distance is enough for comparing, and it avoids a square root. The out
                // value is also squared.
                double thisDistance2 = (dx * dx) + (dy * dy);
                if(thisDistance2 < distance2)
                {
                    index = pointIndex;
                    distance2 = thisDistance2;
                }
                ++pointIndex;
            }
            return index;
        }

        /// <summary>
        /// Indicates if the given arc point index refers to a point that will create a self-intersection
        /// if it is used to create a new segment whether appending or insertion.
        /// </summary>
        public bool IsSelfIntersectingAt(int pointIndex)
        {
            bool result = false;
            IEnumerable<int> testSegmentIndices = NeighboringSegmentsOfPointAt(pointIndex);
            // Segments are materialized once so that each test can index into them.
            ArcSegment[] segments = Segments.ToArray();
            foreach(int testSegmentIndex in testSegmentIndices)
            {
                if(DoesSegmentIntersectOwnPath(testSegmentIndex, segments))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Indicates if this instance belongs exclusively to an area. Returns false if the arc is a point,
        /// if it is only referred to by one of more areas, or if there are no areas that refer to this
        /// instance.
        /// </summary>
        public bool IsExclusivelyFor(Area area)
        {
            return (LeftArea == area && RightArea == null) || (LeftArea == null && RightArea == area);
        }

        /// <summary>
        /// Scrubs the given point index to ensure it's value is within the range determined by <see cref="AllPointsCount"/>
        /// and <see cref="DistinctPointsCount"/>.
        /// </summary>
        private int ScrubPointIndex(int pointIndex)
        {
            // On a closed arc, an index past the last distinct point wraps to 0. On an open arc it
            // clamps to the To index.
            if(IsClosed)
            {
                if(pointIndex >= DistinctPointsCount)
                {
                    pointIndex = 0;
                }
            }
            else if(pointIndex >= AllPointsCount)
            {
                pointIndex = AllPointsCount - 1;
            }
            return pointIndex;
        }
        /// <summary>
        /// Returns the segments that lie next to the segment that would be created
        /// if a new point were added at the location specified.
        /// </summary>
        public IEnumerable<int> NeighboringSegmentsOfPointAt(int pointIndex)
        {
            pointIndex = ScrubPointIndex(pointIndex);

            if(pointIndex == 0)
            {
                if(IsClosed)
                {
                    // On a closed arc, node 0 touches both the first segment and the closing
                    // segment.
                    return new int[] { 0, SegmentCount - 1 };
                }
                return Enumerable.Repeat(0, 1);
            }
            else if(pointIndex == AllPointsCount - 1)
            {
                return Enumerable.Repeat(SegmentCount - 1, 1);
            }
            return new int[] { pointIndex - 1, pointIndex };
        }

        /// <summary>
        /// Returns true if <paramref name="testSegmentIndex"/> intersects with a segment
        /// that belongs to the path formed by this instance's points.
        /// </summary>
        private bool DoesSegmentIntersectOwnPath(int testSegmentIndex, ArcSegment[] segments)
        {
            // A segment always shares an endpoint with itself and its neighbours, so those would
            // always report an intersection and are skipped.
            IEnumerable<int> excludedSegments = Enumerable.Repeat(testSegmentIndex, 1).Concat(NeighboringSegmentsOfSegmentAt(testSegmentIndex));
            ArcSegment testSegment = segments[testSegmentIndex];
            for(int segmentIndex = 0; segmentIndex < segments.Length; ++segmentIndex)
            {
                if(!excludedSegments.Contains(segmentIndex))
                {
                    ArcSegment segment = segments[segmentIndex];
                    if(ArcSegment.Intersection(testSegment, segment) != IntersectionType.None)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the indices of the segments that neighbor the given segment.
        /// </summary>
        private IEnumerable<int> NeighboringSegmentsOfSegmentAt(int segmentIndex)
        {
            if(segmentIndex == 0)
            {
                if(IsClosed)
                {
                    // On a closed arc, the first segment also neighbours the closing segment.
                    return new int[] { 1, SegmentCount - 1 };
                }
                else if(SegmentCount > 1)
                {
                    return Enumerable.Repeat(1, 1);
                }
                return Enumerable.Empty<int>();
            }
            else if(segmentIndex >= SegmentCount - 1)
            {
                if(IsClosed)
                {
                    return new int[] { SegmentCount - 2, 0 };
                }
                return Enumerable.Repeat(SegmentCount - 2, 1);
            }
            return new int[] { segmentIndex - 1, segmentIndex + 1 };
        }

        /// <summary>
        /// Inserts a point at the given segment index. The point will be inserted at the
        /// beginning of the segment, thereby shortening the segment and creating a new segment.
        /// </summary>
        /// <param name="value">Insert this value at the given segment index.</param>
        /// <returns>The new arc-point index</returns>
        internal int InsertPointAt(int segmentIndex, PointD value)
        {
            if(segmentIndex < 0 || segmentIndex >= SegmentCount)
            {
                throw new IndexOutOfRangeException("Invalid segmentIndex: " + segmentIndex);
            }

            // The inner index equal to segmentIndex places the point between the segment's two
            // ends. The new point's arc-point index is one higher.
            _innerPoints.Insert(segmentIndex, value);
            return segmentIndex + 1;
        }

        /// <summary>
        /// Replaces the arc-point at the given index.
        /// </summary>
        /// <param name="value">New value of the arc-point at the given index.</param>
        internal void SetPointAt(int arcPointIndex, PointD value)
        {
            if(IsFrom(arcPointIndex))
            {
                // Nodes are changed in place, so the move is seen by every arc that shares the
                // node.
                From.X = value.X;
                From.Y = value.Y;
            }
            else if(IsTo(arcPointIndex))
            {
                To.X = value.X;
                To.Y = value.Y;
            }
            else
            {
                _innerPoints[arcPointIndex - 1] = value;
            }
        }

        /// <summary>
        /// Indicates if the given arc-point index can be removed using
        /// <see cref="RemovePointAt"/>.
        /// </summary>
        /// <param name="pointIndex">Index of an arc-point. When IsClosed is false, <see cref="IsInnerPointAt"/>
        /// must be true; otherwise, <see cref="IsNodeAt"/> or <see cref="IsInnerPointAt"/> must be true.</param>
        public bool CanRemovePointAt(int pointIndex)
        {
            if(IsClosed)
            {
                // A closed arc must keep at least two inner points after removal. The index is not
                // checked here.
                return _innerPoints.Count > 2;
            }
            return IsInnerPointAt(pointIndex);
        }

        /// <summary>
        /// Removes the point at the given arc-point index.
        /// </summary>
        /// <param name="pointIndex">When <see cref="IsClosed"/> is false, a valid inner-point index;
        /// otherwise, it can be either the node-point index or an inner-point index.</param>
        internal void RemovePointAt(int pointIndex)
        {
            if(IsClosed)
            {
                RemovePointFromClosed(pointIndex);
            }
            else
            {
                RemovePointFromOpen(pointIndex);
            }
        }

        /// <summary>
        /// Removes a point from a closed arc.
        /// </summary>
        /// <param name="pointIndex">When IsClosed is true, can be a valid node-point or inner-point index.</param>
        private void RemovePointFromClosed(int pointIndex)
        {
            if(!IsClosed)
            {
                throw new InvalidOperationException("Arc.RemovePointFromClosed: IsClosed is false.");
            }
            // Removing from two inner points would leave too few points for a closed figure.
            if(_innerPoints.Count < 3)
            {
                throw new InvalidOperationException("Arc.RemovePointFromClosed: closed figure only has " + _innerPoints.Count + " inner points, so point cannot be removed.");
            }

            if(IsInnerPointAt(pointIndex))
            {
                RemoveInnerPointAt(pointIndex);
            }
            else if(IsFrom(pointIndex) || IsTo(pointIndex))
            {
                // Removing the node turns the first inner point into a new shared node. Other arcs
                // that referenced the old node keep it.
                From = To = new Node(_innerPoints[0]);
                _innerPoints.RemoveAt(0);
            }
            else
            {
                throw new ArgumentOutOfRangeException("pointIndex", "Arc.RemovePointFromClosed: point index must refer to inner point, From node, or To node.");
            }
        }

        /// <summary>
        /// Removes a point from a open arc.
        /// </summary>
        /// <param name="pointIndex">When IsClosed is false, a valid inner-point index.</param>
        private void RemovePointFromOpen(int pointIndex)
        {
            if(IsClosed)
            {
                throw new InvalidOperationException("Arc.RemovePointFromOpen: IsClosed is true.");
            }

            RemoveInnerPointAt(pointIndex);
        }

        /// <summary>
        /// Removes the inner point at the given arc-point index.
        /// </summary>
        /// <param name="arcPointIndex">Arc-point index of an inner point.</param>
        private void RemoveInnerPointAt(int arcPointIndex)
        {
            int innerPointIndex = arcPointIndex - 1;
            if(innerPointIndex < 0 || innerPointIndex >= _innerPoints.Count)
            {
                throw new ArgumentOutOfRangeException("arcPointIndex", "Arc.RemoveInnerPointAt: point index must refer to inner point.");
            }
            _innerPoints.RemoveAt(innerPointIndex);
        }

        /// <summary>
        /// Indicates if the given points are listed in clockwise order.
        /// </summary>
        public static bool IsClockwise(IEnumerable<PointD> points)
        {
            if(points.Count() < 3)
            {
                throw new ArgumentException("Arc.IsClockwise: must provide at least three points.", "points");
            }

            double sum = 0;
            PointD p = points.Last();
            foreach(PointD p2 in points)
            {
                // This sums (x2-x1)(y2+y1) over all edges, with the last point closing to the
                // first. A positive sum means clockwise when y increases upward. For example,
                // (0,0),(0,1),(1,1) sums to 2.
                sum += (p2.X - p.X) * (p2.Y + p.Y);
                p = p2;
            }
            return sum > 0;
        }

        /// <summary>
        /// Creates a new instance of this class that encompasses the given points.
        /// </summary>
        /// <param name="points">Points of the new polygon. Do not need to be crafted in clockwise order;
        /// they will be reversed if they are not.</param>
        /// <param name="area">Area to the right of the new polygon.</param>
        /// <returns>A new closed instance of this class with the given area on its right side.</returns>
        /// <exception cref="ArgumentException">If points contains less than three points.</exception>
        public static Arc CreatePolygon(IEnumerable<PointD> points, Area area)
        {
            if(points.Count() < 3)
            {
                throw new ArgumentException("Arc.CreatePolygon: must provide at least three points.", "points");
            }

            if(!IsClockwise(points))
            {
                // Reversing makes the points clockwise, so the given area lies on the right.
                points = points.Reverse();
            }

            Node node = new Node(points.First());
            // The first point becomes the shared node, and the rest become inner points.
            return new Arc(node, node, points.Skip(1)) { RightArea = area };
        }
    }
}
