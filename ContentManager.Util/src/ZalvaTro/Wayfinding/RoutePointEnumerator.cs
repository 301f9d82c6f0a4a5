/*
 * Walks a route's points as a window [start, end) over Route.Points. A caller can shrink the end
 * to the current floor or zone run and then move the start to the next run. A floor run is a
 * stretch of consecutive points sharing FloorIndex; a zone run lasts while GraphKey.Matches holds
 * against the run's first location. The advance methods move only the start, so after
 * AdvanceNextFloor the window is empty until RestrictToCurrentFloor is called again. Clone copies
 * the window, letting a caller look ahead without disturbing this one.
 */
using System;
using System.Collections.Generic;

namespace ZalvaTro.Wayfinding {
    public class RoutePointEnumerator : ICloneable {
        private RoutePoint[] Points { get { return _route.Points; } }

        public IEnumerable<RoutePoint> RawPoints { get { return Points; } }

        public RoutePointEnumerator(Route route) {
            if (null == route) throw new ArgumentNullException("route");
            _route = route;
            // Reset makes the window the whole route.
            Reset();
        }

        public ICostCalculator CostCalculator { get { return _route.CostCalculator; } }

        public void Reset() {
            _startIndex = 0;
            _endIndex = Points.Length;
        }

        /// <summary>
        /// IsComplete means the start has run off the end; HasMorePoints means the window stops
        /// before the last point, so a later run exists.
        /// </summary>
        public bool IsComplete { get { return _startIndex >= Points.Length; } }
        public bool HasMorePoints { get { return _endIndex < Points.Length; } }
        public RoutePoint StartPoint {
            get {
                if (IsComplete) throw new InvalidOperationException("Route enumerator is complete; no current point.");
                return Points[_startIndex];
            } 
        }
        public IEnumerable<RoutePoint> CurrentPoints {
            get {
                if (IsComplete) yield break;
                for (int i = _startIndex; i < _endIndex; ++i) {
                    yield return Points[i];
                }
            }
        }

        public void RestrictToCurrentFloor() {
            if (!IsComplete) _endIndex = NextFloorIndex;
        }
        public void AdvanceNextFloor() {
            if (!IsComplete) _startIndex = NextFloorIndex;
        }
        /// <summary>
        /// Example: floors [1,1,2,2,1] from start 0 give 2; from start 4 give 5, which is
        /// Points.Length. When complete, returns start unchanged.
        /// </summary>
        private int NextFloorIndex {
            get {
                if (IsComplete) {
                    return _startIndex;
                }
                int nextIdx = _startIndex;

                RoutePoint rp = Points[nextIdx];
                int floor = rp.Location.FloorIndex;

                do {
                    ++nextIdx;
                    if (nextIdx >= Points.Length) break;
                    rp = Points[nextIdx];
                } while (rp.Location.FloorIndex == floor);

                return nextIdx;
            }
        }

        public void RestrictToCurrentZone() {
            if (!IsComplete) _endIndex = NextZoneIndex;
        }
        public void AdvanceNextZone() {
            if (!IsComplete) _startIndex = NextZoneIndex;
        }
        private int NextZoneIndex {
            get {
                if (IsComplete) {
                    return _startIndex;
                }
                int nextIdx = _startIndex;

                RoutePoint rp = Points[nextIdx];
                MapLocation initialLoc = rp.Location;

                do {
                    ++nextIdx;
                    if (nextIdx >= Points.Length) break;
                    rp = Points[nextIdx];
                } while (GraphKey.Matches(rp.Location, initialLoc));

                return nextIdx;
            }
        }

        public void SeekToLastFloor() {
            _startIndex = LastFloorIndex;
        }
        /// <summary>
        /// Scans back from the last point to the first index of the final floor run: floors [1,2,2]
        /// give 1, all on one floor gives 0. Requires a non-empty route, and the end index is left
        /// as it was.
        /// </summary>
        private int LastFloorIndex {
            get {
                int floorIdx = Points.Length - 1;

                RoutePoint rp = Points[floorIdx];
                int floor = rp.Location.FloorIndex;

                do {
                    --floorIdx;
                    if (floorIdx < 0) break;
                    rp = Points[floorIdx];
                } while (rp.Location.FloorIndex == floor);

                return floorIdx + 1;
            }
        }

        public bool TryAdvanceToFloor(int floor) {
            if (IsComplete) return false;
            int floorIdx = FloorIndex(floor);
            if (floorIdx < Points.Length) {
                _startIndex = floorIdx;
                return true;
            }
            return false;
        }
        /// <summary>
        /// The search starts at the point after start, so the start point is not tested: floors
        /// [2,3,2] from start 0 with floor 2 give 2. Returns Points.Length when nothing matches,
        /// which TryAdvanceToFloor turns into false with start unchanged.
        /// </summary>
        private int FloorIndex(int floor) {
            if (IsComplete) {
                return _startIndex;
            }
            int floorIdx = _startIndex;
            
            RoutePoint rp = Points[floorIdx];
            
            do {
                ++floorIdx;
                if (floorIdx >= Points.Length) break;
                rp = Points[floorIdx];
            } while (rp.Location.FloorIndex != floor);
            
            return floorIdx;
        }

        /// <summary>
        /// The -1 is replaced when the constructor calls Reset.
        /// </summary>
        private int _endIndex = -1;
        private int _startIndex;
        private readonly Route _route;
        public object Clone() {
            // The constructor calls Reset first, then the initializer restores the copied window.
            return new RoutePointEnumerator(_route) { _endIndex = _endIndex, _startIndex = _startIndex };
        }
    }
}
