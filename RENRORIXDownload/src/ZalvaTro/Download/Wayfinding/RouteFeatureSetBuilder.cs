/*
 * Walks a RoutePointEnumerator zone by zone and turns each zone's points into a
 * RouteLegFeatureSet, collecting them into a RouteFeatureSet. For each point it first adds the
 * cost of the step from the previous point. It then completes the previous point's features with
 * intersection fields, since the next point is now known. Last, it creates features for the
 * current point if the behavior includes it. The previous point, its features and the running
 * totals are fields shared across all legs of one CreateRouteFeatureSet call, so points at a zone
 * boundary link to the prior leg.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ZalvaTro.Wayfinding;
using ContentManager.DataModel;
using ZalvaTro.Download.Markup;

namespace ZalvaTro.Download.Wayfinding
{
	public class RouteFeatureSetBuilder
	{
		private readonly RoutePointEnumerator _enumerator;
		private readonly ICostCalculator _costCalculator;
		private readonly IPlayerContext _context;

		public RouteFeatureSetBuilderBehavior Behavior { get; set; }

		/// <summary>
		/// Running totals are reset at the start of each CreateRouteFeatureSet call. _legCost is
		/// also reset for each zone, while _prevPoint and _prevPointFeatures carry over between
		/// zones.
		/// </summary>
		private Cost _totalCost;
		private Cost _legCost = Cost.Zero;
		private RoutePoint _prevPoint = null;
		private RoutePointFeatureSet _prevPointFeatures = null;

		private const string FeatureFieldFromPathName = "from";
		private const string FeatureFieldToPathName = "to";
		private const string FeatureFieldPathName = "path";
		private const string FeatureFieldLegWeightCostName = "legweightcost";
		private const string FeatureFieldTotWeightCostName = "weightcost";
		private const string FeatureFieldFloorCostName = "floorcost";
		private const string FeatureFieldZoneCostName = "zonecost";

		public RouteFeatureSetBuilder(RoutePointEnumerator enumerator, ICostCalculator costCalculator, IPlayerContext context)
		{
			if (enumerator == null)
			{
				throw new ArgumentNullException("enumerator");
			}
			_enumerator = enumerator;
			_costCalculator = costCalculator;
			_context = context;
		}

		public RouteFeatureSet CreateRouteFeatureSet()
		{
			_legCost = Cost.Zero;
			_totalCost = Cost.Zero;
			_prevPoint = null;
			_prevPointFeatures = null;

			var legs = new List<RouteLegFeatureSet>();

			// Each pass restricts the enumerator to the current zone, builds that zone's leg, then
			// moves to the next zone. This order must hold, since the leg reads the enumerator's
			// current points.
			while (!_enumerator.IsComplete)
			{
				_enumerator.RestrictToCurrentZone();
				legs.Add(CreateLegFeaturesForCurrentZone());
				_enumerator.AdvanceNextZone();
			}

			return new RouteFeatureSet(legs, _totalCost);
		}

		private RouteLegFeatureSet CreateLegFeaturesForCurrentZone()
		{
			_legCost = Cost.Zero;
			var legPoints = _enumerator.CurrentPoints.ToList();
			// The leg takes its floor and zone from its first point, so each zone must yield at
			// least one point or First throws.
			var location = legPoints.First().Location;
			var legFeatures = new RouteLegFeatureSet(location.FloorIndex, location.Zone);
			var includedPointCount = IncludedPointCount(legPoints.Count);
			for (int i = 0; i < includedPointCount; i++)
			{
				UpdateCosts(legPoints, i);

				var currPoint = legPoints[i];
				ComputeIntersectionFeatures(currPoint);

				// Points are kept either under AllRoutePoints or when their location has
				// variables. Otherwise the previous features are cleared, so the next point adds
				// no intersection fields to a point that was left out.
				if (Behavior == RouteFeatureSetBuilderBehavior.AllRoutePoints || currPoint.Location.HasVariables)
				{
					CreatePrevPointFeatures(currPoint);
					legFeatures.AddPoint(_prevPointFeatures);
				}
				else
				{
					_prevPointFeatures = null;
				}
				_prevPoint = currPoint;
			}

			return legFeatures;
		}

		/// <summary>
		/// For example, with ExcludeConnectionPoints a five-point zone followed by more points
		/// includes four, while the last zone keeps all five.
		/// </summary>
		private int IncludedPointCount(int pointCount)
		{
			if (Behavior == RouteFeatureSetBuilderBehavior.ExcludeConnectionPoints)
			{
				//Must exclude connection point features because they are on the wrong side (zone is reversed)
				if (_enumerator.HasMorePoints)
					return pointCount - 1;
				else
					return pointCount;
			}
			else
			{
				return pointCount;
			}
		}

		private void UpdateCosts(IList<RoutePoint> points, int i)
		{
			// The very first point of the route has no predecessor and adds no cost.
			if (_prevPoint == null)
			{
				return;
			}
			var prevLoc = _prevPoint.Location;
			var currPoint = points[i];
			var currLoc = currPoint.Location;
			var cost = _costCalculator.CostOf(prevLoc, currLoc);

			// With a non-null _prevPoint, i == 0 only happens in a later leg, where the step comes
			// from the last point the previous leg looped over. Its weight is dropped but floor
			// and zone magnitudes still count: a step costing weight 8, floor 1, zone 1 adds (0,
			// 1, 1).
			if (i == 0)
			{
				//Zero-out the weight - the initial location-to-first-vertex distance is not part of the nav cost
				cost = new Cost(0, cost.FloorMagnitude, cost.ZoneMagnitude);
			}
			_legCost += cost;
			_totalCost += cost;
		}

		private void ComputeIntersectionFeatures(RoutePoint currPoint)
		{
			if (_prevPointFeatures == null)
			{
				return;
			}
			var prevPoint = _prevPointFeatures.Point;
			// Intersection fields only apply when the previous point is a vertex. They record the
			// path names on both sides and each breadcrumb's intersection value between the two
			// points.
			if (!prevPoint.IsVertex)
			{
				return;
			}
			_prevPointFeatures.SetFieldValue(FeatureFieldFromPathName, prevPoint.PathName);
			_prevPointFeatures.SetFieldValue(FeatureFieldToPathName, currPoint.PathName);

			if (prevPoint.Breadcrumbs != null)
			{
				foreach (var bc in prevPoint.Breadcrumbs)
				{
					var val = bc.IntersectionValue(prevPoint, currPoint);
					if (val != null)
					{
						_prevPointFeatures.SetBreadcrumbValue(bc.Name, val);
					}
				}
			}
		}

		/// <summary>
		/// Creates features for the current point; they become the previous features on the next
		/// iteration. The cost fields hold, as strings, the leg and total weight and the total
		/// floor and zone magnitudes, up to and including the step into this point.
		/// </summary>
		private void CreatePrevPointFeatures(RoutePoint currPoint)
		{
			_prevPointFeatures = new RoutePointFeatureSet(currPoint, _context);

			_prevPointFeatures.SetFieldValue(FeatureFieldPathName, currPoint.PathName);

			_prevPointFeatures.SetFieldValue(FeatureFieldLegWeightCostName, _legCost.Weight.ToString());
			_prevPointFeatures.SetFieldValue(FeatureFieldTotWeightCostName, _totalCost.Weight.ToString());
			_prevPointFeatures.SetFieldValue(FeatureFieldFloorCostName, _totalCost.FloorMagnitude.ToString());
			_prevPointFeatures.SetFieldValue(FeatureFieldZoneCostName, _totalCost.ZoneMagnitude.ToString());

			if (currPoint.Breadcrumbs != null)
			{
				foreach (var bc in currPoint.Breadcrumbs)
				{
					var val = bc.PathValue(currPoint);
					if (val != null)
					{
						_prevPointFeatures.SetBreadcrumbValue(bc.Name, val);
					}
				}
			}
		}
	}

	/// <summary>
	/// Pairs a leg with one of its point feature sets.
	/// </summary>
	public class RouteFeatureSetBuilderPointEventArgs : EventArgs
	{
		public RouteLegFeatureSet LegFeatures { get; private set; }

		public RoutePointFeatureSet PointFeatures { get; private set; }

		public RouteFeatureSetBuilderPointEventArgs(RouteLegFeatureSet legFeatures, RoutePointFeatureSet pointFeatures)
		{
			LegFeatures = legFeatures;
			PointFeatures = pointFeatures;
		}
	}
}
