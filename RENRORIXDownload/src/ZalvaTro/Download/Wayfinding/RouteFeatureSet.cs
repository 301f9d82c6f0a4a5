/*
 * Holds the result of building a route: its per-zone leg feature sets in route order and the cost
 * totalled over all legs.
 */
using System.Collections.Generic;

using ZalvaTro.Wayfinding;

namespace ZalvaTro.Download.Wayfinding
{
	public class RouteFeatureSet
	{
		public IEnumerable<RouteLegFeatureSet> Legs { get; private set; }

		public Cost TotalCost { get; private set; }

		public RouteFeatureSet(IEnumerable<RouteLegFeatureSet> legFeatureSets, Cost totalCost)
		{
			Legs = legFeatureSets;
			TotalCost = totalCost;
		}
	}
}
