/*
 * Orders Cost values for route selection. Which components are compared, and in what order,
 * depends on the optimization method chosen at construction, and MaxValue sorts after everything
 * else.
 */
using System;
using System.Collections.Generic;

namespace ZalvaTro.Wayfinding
{
	public class DefaultCostComparer : IComparer<Cost>
	{
		private readonly RouteOptimizationMethod _method;

		public DefaultCostComparer (RouteOptimizationMethod method)
		{
			_method = method;
		}

		public int Compare (Cost x, Cost y)
		{
			// Cost has no == overload, so only the shared MaxValue instance itself counts as the
			// largest; an equal-valued Cost built separately is compared normally.
			if (x == Cost.MaxValue && y == Cost.MaxValue)
				return 0;
			else if (x == Cost.MaxValue)
				return 1;
			else if (y == Cost.MaxValue)
				return -1;

			int ret;

			// Compares floors, then zones, then weight. Example: x (floor 1, weight 500) against y
			// (floor 2, weight 10) is -1 here, but +1 under Shortest.
			if (_method == RouteOptimizationMethod.LeastFloorHops)
			{
				ret = x.FloorMagnitude.CompareTo(y.FloorMagnitude);
				if (ret == 0) 
				{
					ret = x.ZoneMagnitude.CompareTo (y.ZoneMagnitude);
					if (ret == 0)
						ret = x.Weight.CompareTo(y.Weight);
				}
			}
			else if (_method == RouteOptimizationMethod.Shortest)
				ret = x.Weight.CompareTo(y.Weight);
			else 
				throw new ArgumentException ("Unknown RouteOptimzationMethod value: " + _method);

			return ret;
		}
	}
}
