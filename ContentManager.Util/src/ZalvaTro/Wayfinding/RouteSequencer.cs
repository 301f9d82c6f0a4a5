/*
 * Plays several routes floor by floor, with the first route as master. Each recompute restricts
 * the master to its current floor run and, for every other route, advances to and restricts its
 * next run on the same floor, then replaces CurrentEnumerators and raises CurrentRoutesChanged.
 * Start shows the first floor once, and TransitionToNextFloor moves the master to its next floor
 * before recomputing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalvaTro.Wayfinding {
    public class RouteSequencer {
        public IEnumerable<RoutePointEnumerator> CurrentEnumerators { get; private set; }

        public RouteSequencer(IEnumerable<Route> routes) {
            if (null == routes) throw new ArgumentNullException("routes");
            if (!routes.Any()) {
                throw new ArgumentException("RouteSequencer ctor: must provide at least one route.", "routes");
            }
            _allEnumerators = routes.Select(r=>new RoutePointEnumerator(r)).ToList();
            // Empty until Start, so listeners see nothing before playback begins.
            CurrentEnumerators = Enumerable.Empty<RoutePointEnumerator>();
        }

        private RoutePointEnumerator MasterEnumerator { get { return _allEnumerators[0]; } }

        public bool Started { get; private set; }
        public void Start() {
            if (Started) {
                Logging.Logger.Error("Start: already running. Ignoring request.");
                return;
            }
            Started = true;
            ShowCurrentFloor();
        }

        private void ShowCurrentFloor() {
            RoutePointEnumerator masterEnum = MasterEnumerator;
            // A finished master yields an empty set, and the event is still raised.
            if (masterEnum.IsComplete) {
                CurrentEnumerators = Enumerable.Empty<RoutePointEnumerator>();
            }
            else {
                List<RoutePointEnumerator> currentEnumerators = new List<RoutePointEnumerator>();
                
                masterEnum.RestrictToCurrentFloor();
                // The master's floor decides which run of each other route is shown.
                int floor = masterEnum.StartPoint.Location.FloorIndex;
                currentEnumerators.Add(masterEnum);
                
                foreach (RoutePointEnumerator otherEnum in _allEnumerators.Skip(1)) {
                    // Routes with no later point on this floor are left out and keep their
                    // position.
                    if (otherEnum.TryAdvanceToFloor(floor)) {
                        otherEnum.RestrictToCurrentFloor();
                        currentEnumerators.Add(otherEnum);
                    }
                }
                CurrentEnumerators = currentEnumerators;
            }
            OnCurrentRoutesChanged(EventArgs.Empty);
        }

        public event EventHandler CurrentRoutesChanged;
        protected virtual void OnCurrentRoutesChanged(EventArgs e) {
            if (CurrentRoutesChanged != null) CurrentRoutesChanged(this, e);
        }

        public void TransitionToNextFloor() {
            RoutePointEnumerator masterEnum = MasterEnumerator;
            // Returns when the master's window already reaches the route end, so the last floor
            // stays shown; before Start the window is the whole route, so this returns too.
            if (masterEnum.IsComplete || !masterEnum.HasMorePoints) return;
            masterEnum.AdvanceNextFloor();
            ShowCurrentFloor();
        }

        readonly List<RoutePointEnumerator> _allEnumerators;
    }
}
