using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalvaTro.Wayfinding
{
    /// <summary>
    /// Answers route queries over one graph and ranks routes by their cost.
    /// </summary>
    public class Wayfinder
    {
        public Wayfinder(Graph graph)
        {
            if (graph == null) { throw new ArgumentNullException("graph"); }
            _graph = graph;
        }

        /// <summary>
        /// The cheapest route between two locations, or null when none exists. A null comparer
        /// ranks costs by floor changes, then zone changes, then distance.
        /// </summary>
        public Route BestRoute(MapLocation from, MapLocation to, IComparer<Cost> costComparer)
        {
            return _graph.Route(from, to, costComparer ?? DefaultComparer);
        }

        /// <summary>
        /// Returns the routes cheapest first; routes of equal cost keep their order.
        /// </summary>
        public IList<Route> SortRoutes(IList<Route> routes, IComparer<Cost> costComparer)
        {
            var comparer = costComparer ?? DefaultComparer;
            return routes.OrderBy(route => route.Cost, comparer).ToList();
        }

        private static readonly IComparer<Cost> DefaultComparer = new DefaultCostComparer(RouteOptimizationMethod.LeastFloorHops);

        private readonly Graph _graph;
    }
}
