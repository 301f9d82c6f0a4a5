/*
 * Models an editable polyline of MapLocations that all share the path's FloorIndex and Zone, plus
 * a lazily built array of segments between consecutive points. Each point-list edit method calls
 * InvalidateSegments so the next read of Segments rebuilds the array, and the FloorIndex and Zone
 * setters push their values into every stored location. Self-intersection is checked only for the
 * segments touching one edited point, each tested against every other segment except itself and
 * its immediate neighbors. Equality and hashing cover locations, egress id, zone, name and floor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.Util;
using ZalvaTro.Base;


namespace ZalvaTro.Wayfinding {
    public class Path : IGraphKey, ICloneable {
        public IEnumerable<MapLocation> Locations {
            get { return _locations; }
            set {
                _locations.Clear();
                if (null != value) _locations.AddRange(value);
            }
        }

        public int LocationCount { get { return _locations.Count; } }

        //Returns Index of inserted point.
        public int AddPoint(PointD p) {
            // New points take the path's current FloorIndex and Zone, so they match the existing
            // locations.
            _locations.Add(new MapLocation(p.X, p.Y, FloorIndex, Zone));
            InvalidateSegments();
            return _locations.Count - 1;
        }
        //Returns Index of inserted point.
        public int InsertPoint(int index, PointD p) {
            // index may equal LocationCount to append; List.Insert throws for any index outside
            // 0..Count.
            _locations.Insert(index, new MapLocation(p.X, p.Y, FloorIndex, Zone));
            InvalidateSegments();
            return index;
        }
        public void RemovePointAt(int index) {
            _locations.RemoveAt(index);
            InvalidateSegments();
        }
        public MapLocation PointAt(int index) { return _locations.ElementAt(index); }
        public void SetPoint(int index, PointD value) {
            // Edits the existing MapLocation in place, so any other holder of that object sees the
            // new position.
            _locations[index].Position = value;
            InvalidateSegments();
        }

        /// <summary>
        /// Segment.Equals matches P1 to P1 and P2 to P2 by place, so a segment given with reversed
        /// endpoints is not found. Reading Segments may rebuild the cache.
        /// </summary>
        public int IndexOfSegment(Segment seg) {
            int result = -1;
            for (int i = 0; i < Segments.Length; i++) {
                if (!Segments[i].Equals(seg)) continue;
                result = i;
                break;
            }
            return result;
        }

        private void InvalidateSegments() { _segments = null; }

        //IMPORTANT
        //Call this whenever fields like FloorIndex, Zone, etc, are modified;
        //This will update any previously created MapLocations.
        public void Invalidate() {
            UpdateLocationZones();
            InvalidateSegments();
        }
        /// <summary>
        /// Stamps the path's floor and zone onto every stored location, keeping them uniform.
        /// </summary>
        private void UpdateLocationZones() {
            foreach (MapLocation p in _locations) {
                p.FloorIndex = FloorIndex;
                p.Zone = Zone;
            }
        }

        public int FloorIndex {
            get { return _floorIndex; }
            set {
                _floorIndex = value;
                UpdateLocationZones();
            }
        }
        public string Zone {
            get { return _zone; }
            set {
                _zone = value;
                UpdateLocationZones();
            }
        }
        
        public string EgressId { get; set; }
        public string Name { get; set; }

        public Segment[] Segments {
            get {
                if (null == _segments) {
                    // n locations give n-1 segments, segment i-1 linking location i-1 to i; 0 or 1
                    // locations give an empty array. Example: 4 locations produce segments 0, 1
                    // and 2, each referencing the live MapLocation objects.
                    Segment[] temp = new Segment[_locations.Count > 0 ? _locations.Count-1 : 0];
                    for (int i = 1; i < _locations.Count; ++i) {
                        Segment seg = new Segment(_locations[i-1], _locations[i]);
                        temp[i-1] = seg;
                    }
                    _segments = temp;
                }
                return _segments;
            }
        }

        /// <summary>
        /// Stops at the first touching segment that crosses, touches or overlaps a non-adjacent
        /// segment; false when fewer than two locations exist.
        /// </summary>
        public bool IsSelfIntersectingAt(int pointIndex) {
            bool result = false;
            foreach (int testSegmentIndex in NeighboringSegmentsOfLocationAt(pointIndex)) {
                if (DoesSegmentIntersectOwnPath(testSegmentIndex)) {
                    result = true;
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Location k ends segment k-1 and starts segment k. Example with 5 locations (segments
        /// 0..3): index 0 gives {0}, index 4 gives {3}, index 2 gives {1,2}.
        /// </summary>
        private IEnumerable<int> NeighboringSegmentsOfLocationAt(int locationIndex) {
            if (_locations.Count < 2) {
                return Enumerable.Empty<int>();
            }
            if (locationIndex == 0) {
                return Enumerable.Repeat(0, 1);
            }
            // Any index at or past the last location clamps to the final segment rather than
            // throwing.
            if (locationIndex >= _locations.Count-1) { // AKA, last segment
                return Enumerable.Repeat(_locations.Count-2, 1);
            }
            else return new[] { locationIndex-1, locationIndex };
        }
        private bool DoesSegmentIntersectOwnPath(int testSegmentIndex) {
            Segment[] segments = Segments;
            // The test segment and its neighbors are skipped because consecutive segments share an
            // endpoint, which Segment.Intersection would report as a Point.
            IEnumerable<int> ignoredSegments = Enumerable.Repeat(testSegmentIndex, 1).Concat(NeighboringSegmentsOfSegmentAt(testSegmentIndex));
            Segment testSegment = segments[testSegmentIndex];
            for (int i = 0; i < segments.Length; i++) {
                if (ignoredSegments.Contains(i)) continue;
                Segment other = segments[i];
                IntersectionType type = Segment.Intersection(testSegment, other);
                // Any result other than Disjoint counts, so a single touching point or a collinear
                // overlap also reports an intersection.
                if (type == IntersectionType.Disjoint) continue;
                return true;
            }
            return false;
        }
        /// <summary>
        /// With segments 0..3: index 0 gives {1}, index 3 gives {2}, index 1 gives {0,2}; a path
        /// with a single segment has no neighbors.
        /// </summary>
        private IEnumerable<int> NeighboringSegmentsOfSegmentAt(int segmentIndex) {
            int segmentCount = _locations.Count - 1;
            if (segmentCount <= 0) {
                return Enumerable.Empty<int>();
            }
            if (segmentIndex == 0) {
                if (segmentCount != 1) {
                    return Enumerable.Repeat(1, 1);
                }
                return Enumerable.Empty<int>();
            }
            if (segmentIndex >= segmentCount-1) {
                return Enumerable.Repeat(segmentCount-2, 1);
            }
            else return new[] { segmentIndex-1, segmentIndex+1 };
        }

        public override bool Equals(object obj) {
            if (this == obj) {
                return true;
            }

            Path path = obj as Path;
            if (path == null) return false;

            return EqualsHelpers.ListEquals(Locations, path.Locations) &&
                   EqualsHelpers.ObjectEquals(EgressId, path.EgressId) &&
                   EqualsHelpers.ObjectEquals(Zone, path.Zone) &&
                   EqualsHelpers.ObjectEquals(Name, path.Name) &&
                   FloorIndex == path.FloorIndex;
        }

        public override int GetHashCode() {
            // The hash covers the same fields as Equals, so mutating a path held in a hash set or
            // dictionary changes its hash.
            return HashHelper.GetHashCode(FloorIndex, EgressId, Zone, Name, HashHelper.GetHashCode(Locations));
        }

        public override string ToString() { return Name; }

        /// <summary>
        /// AddRange in the Locations setter runs the Select at once, so each MapLocation is cloned
        /// a single time and edits to the copy's points never reach this path. Zone is assigned
        /// after Locations, and its setter restamps the cloned locations with this path's floor and
        /// zone. The clone builds its own segment cache on first use.
        /// </summary>
        public object Clone() {
            return new Path {
                EgressId = EgressId,
                FloorIndex = FloorIndex,
                Locations = Locations.Select(loc => (MapLocation) loc.Clone()),
                Name = Name,
                Zone = Zone
            };
        }

        private readonly List<MapLocation> _locations = new List<MapLocation>();
        /// <summary>
        /// Cache behind Segments; null means it must be rebuilt.
        /// </summary>
        private Segment[] _segments;
        private int _floorIndex;
        private string _zone;
    }
}
