/*
 * Scores a route by summing the costs of each consecutive pair of map locations, where a pair
 * costs floors crossed, a zone change and, on one floor only, straight-line distance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalvaTro.Base;

namespace ZalvaTro.Wayfinding {
	public class DefaultCostCalculator : ICostCalculator {

		private DefaultCostCalculator() { }

		public Cost CostOf(IEnumerable<MapLocation> locations) {
			Cost total = Cost.Zero;

			// With fewer than two locations there is no step, so the total stays Cost.Zero.
			if (locations.Count() > 1) {
				MapLocation previous = locations.First();

				foreach (MapLocation location in locations.Skip(1)) {
					total = total + CostOf(previous, location);
					previous = location;
				}
			}

			return total;
		}

		public Cost CostOf(MapLocation location1, MapLocation location2) {
			int verticalDistance = Math.Abs(location1.FloorIndex - location2.FloorIndex);
			int walkingDistance = location1.IsSameZone(location2) ? 0 : 1;
			// Changing floors drops horizontal distance entirely: floors 2 and 5 give vertical 3,
			// horizontal 0.
			double walkingHorizontalDistance = verticalDistance == 0 ? MathUtil.Distance(location1.Position, location2.Position) : 0;
			return new Cost(walkingHorizontalDistance, verticalDistance, walkingDistance);
		}


		private static DefaultCostCalculator _instance;
		public static ICostCalculator Instance {
			get {
				// The single instance is created on first access and reused afterwards.
				if (_instance == null) {
					_instance = new DefaultCostCalculator();
				}
				return _instance;
			}
		}
	}
}
