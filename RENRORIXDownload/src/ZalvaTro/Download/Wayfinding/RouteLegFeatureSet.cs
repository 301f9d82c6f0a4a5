/*
 * Collects a route leg's point feature sets in the order they are added, tagged with the floor
 * index and zone the leg lies in.
 */
using System.Collections.Generic;

namespace ZalvaTro.Download.Wayfinding
{
	public class RouteLegFeatureSet
	{
		public int Floor { get; private set; }

		public string Zone { get; private set; }

		private List<RoutePointFeatureSet> _points = new List<RoutePointFeatureSet>();

		public IEnumerable<RoutePointFeatureSet> Points { get { return _points; } }

		public RouteLegFeatureSet(int floor, string zone)
		{
			Floor = floor;
			Zone = zone;
		}

		public void AddPoint(RoutePointFeatureSet point)
		{
			_points.Add(point);
		}
	}
}
