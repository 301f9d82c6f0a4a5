/*
 * Holds a computed route as arrays of vertices, edges and route points, together with the cost
 * calculator used to price it. Cost is computed from the point locations on first read and then
 * cached. The + operator joins two routes into a new one, dropping the duplicated junction element
 * from each array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalvaTro.Wayfinding {
    public class Route {
        public RoutePoint[] Points { get; private set; }
        public ICostCalculator CostCalculator { get; private set; }
        public Cost Cost {
            get {
                if (null == _cost) {
                    // Points is set only in the constructor, so the cached cost stays valid for
                    // the life of the route.
                    _cost = CostCalculator.CostOf(Points.Select(x => x.Location));
                }
                return _cost;
            }
        }

        public Route(MapLocation[] vertices, Edge[] edges, RoutePoint[] points, ICostCalculator costCalculator) {
            if (null == costCalculator) throw new ArgumentNullException("costCalculator");

            _vertices = vertices;
            _edges = edges;
            Points = points;
            CostCalculator = costCalculator;
        }

        //Simple concatenation wont work, because last point of one route is the same
        //as first point of the second.
        public static Route operator +(Route x, Route y) {
            MapLocation[] vertices = SmartJoin(x._vertices, y._vertices);
            Edge[] edges = SmartJoin(x._edges, y._edges);
            RoutePoint[] points = SmartJoin(x.Points, y.Points);
            // The joined route keeps x's cost calculator; y's is not used.
            return new Route(vertices, edges, points, x.CostCalculator);
        }
        /// <summary>
        /// Null or empty arrays count as empty. If x's last element Equals y's first, y[0] is
        /// skipped: [A,B] joined with [B,C] gives [A,B,C], while [A,B] joined with [C,D] gives
        /// [A,B,C,D].
        /// </summary>
        private static T[] SmartJoin<T>(T[] x, T[] y) {
            List<T> temp = new List<T>();
            if (null != x && x.Length > 0) {
                temp.AddRange(x);
            }
            if (null != y && y.Length > 0) {
                if (temp.Count > 0 && temp[temp.Count - 1].Equals(y[0])) {
                    for (int i = 1; i < y.Length; ++i) { //Start at 1 to skip [0]
                        temp.Add(y[i]);
                    }
                }
                else {
                    temp.AddRange(y);
                }
            }
            return temp.ToArray();
        }

        private readonly MapLocation[] _vertices;
        private readonly Edge[] _edges;
        private Cost _cost;
    }
}
