/*
 * Holds what is needed to draw one leg of a route on one floor: its feature sets, the path and
 * egress appearances, and some display settings. The constructor checks and stores the required
 * parts. The label, animation, annotation flag and last-floor index can still be set afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel.Wayfinding;
using ZalvaTro.Download.Wayfinding;

namespace AlvoNo.Wayfinding.Routing
{
    public class RouteLegData
    {
        private readonly List<RouteLegFeatureSet> _RouteLegFeatureSets = new List<RouteLegFeatureSet>();
        public int FloorIndex { get; }
        public bool IsMasterRoute { get; }
        /// <summary>
        /// Each read returns a new array, so callers cannot change the leg's own list through it.
        /// </summary>
        public IEnumerable<RouteLegFeatureSet> RouteLegFeatureSets => _RouteLegFeatureSets.ToArray();
        public RouteAppearance RoutePathAppearance { get; }
        public RouteAppearance RouteEgressAppearance { get; }
        public string WayfindingLabel { get; set; }
        public RouteAnimation RouteAnimationSettings { get; set; }
        public bool DrawAnnotatedDataOnly { get; set; }
        public int IndexOfLastFloorOnRoute { get; set; }

        public RouteLegData(bool isMasterRoute, int floorIndex, IEnumerable<RouteLegFeatureSet> routeLegFeatureSets, RouteAppearance routePathAppearance, RouteAppearance routeEgressAppearance)
        {
            if (routeLegFeatureSets == null)
            {
                throw new ArgumentNullException(nameof(routeLegFeatureSets));
            }

            if (routePathAppearance == null)
            {
                throw new ArgumentNullException(nameof(routePathAppearance));
            }

            if (routeEgressAppearance == null)
            {
                throw new ArgumentNullException(nameof(routeEgressAppearance));
            }

            IsMasterRoute = isMasterRoute;
            FloorIndex = floorIndex;
            // The items are copied in now, so later changes to the caller's sequence do not reach
            // this leg.
            _RouteLegFeatureSets.AddRange(routeLegFeatureSets);
            RoutePathAppearance = routePathAppearance;
            RouteEgressAppearance = routeEgressAppearance;
        }
    }
}
