#region Using

using System;
using System.Collections.Generic;
using System.Linq;

using ContentManager.DataModel;
using ContentManager.DataModel.Wayfinding;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Download.Wayfinding;
using ZalvaTro.Wayfinding;
using Asset = ZalvaTro.Wayfinding.Asset;
using MapLocation = ZalvaTro.Wayfinding.MapLocation;

#endregion

namespace ZalvaTro.Download.Wayfinding
{
	/// <summary>
	/// Retrieves map nodes (wayfinder routing solutions) and event data.
	/// </summary>
	public class MapDataRetriever
	{
#region Query support data

#region Argument data

		/// <summary>
		/// Query argument keys; only the presence of the reset key is checked, never its value.
		/// </summary>
		private const string ArgumentKeyReset = "_reset";

		private const string ArgumentKeyOptimize = "_optimize";

		private const string ArgumentKeyPathDraw = "_draw";

		public const string ArgumentKeyOnLoad = "_onload";

#endregion

#region XML data

		/// <summary>
		/// Name of X XML tag.
		/// </summary>
		public const string MapLocationXNodeName = "X";
		
		/// <summary>
		/// Name of Y XML tag.
		/// </summary>
		public const string MapLocationYNodeName = "Y";
		
		/// <summary>
		/// Name of Zone XML tag.
		/// </summary>
		public const string MapLocationZoneNodeName = "Zone";
		
		/// <summary>
		/// Name of Floor XML tag.
		/// </summary>
		public const string MapLocationFloorNodeName = "Floor";

		/// <summary>
		/// Name of Egress XML tag.
		/// </summary>
		public const string MapLocationEgressNodeName = "Egress";

		/// <summary>
		/// Name of Weight Cost XML tag.
		/// </summary>
		public const string MapLocationWeightCostNodeName = "WeightCost";

		/// <summary>
		/// Name of Floor Cost XML tag.
		/// </summary>
		public const string MapLocationFloorCostNodeName = "FloorCost";

		/// <summary>
		/// Name of Zone Cost XML tag.
		/// </summary>
		public const string MapLocationZoneCostNodeName = "ZoneCost";

#endregion
#endregion

#region Properties

		/// <summary>
		/// Contains references to the map content and embedded event specs.
		/// </summary>
		public MapContent Content
		{
			get;
		}

		/// <summary>
		/// Contains known locations for this map.
		/// </summary>
		public FloorData FloorData
		{
			get;
		}

		/// <summary>
		/// Contains player context.
		/// </summary>
		/// <remarks>
		/// This is used for culture specific event data.
		/// <c>null</c> if player context not available (like the admin app).
		/// </remarks>
		public IPlayerContext Context
		{
			get;
		}

		/// <summary>
		/// Gets or sets the wayfinder's cost comparer (route sorter).
		/// If not set, this defaults to <see cref="DefaultCostComparer(RouteOptimizationMethod)"/>
		/// with <see cref="MapContent.OptimizationMethod"/>.
		/// </summary>
		public IComparer<Cost> CostComparer
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the cost calculator.
		/// </summary>
		public ICostCalculator CostCalculator
		{
			get
			{
				return _costCalculator;
			}
			set
			{
				// Swapping the calculator drops the cached wayfinder so the next route rebuilds
				// its graph with the new costs.
				if (_costCalculator != value)
				{
					_costCalculator = value;
					this._wayfinder = null;
				}
			}
		}

		/// <summary>
		/// Gets or sets the resolved you are here location, meant to be used instead of <see cref="Content.YouAreHereLocation"/> if provided.
		/// </summary>
		public ContentManager.DataModel.Wayfinding.MapLocation ResolvedYouAreHereLocation
		{
			get;
			set;
		}

#endregion

#region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="content">
		/// A <see cref="MapContent"/> ref, containing references
		/// to the map content and embedded event specs.
		/// </param>
		/// <param name="context">
		/// Contains player context.
		/// </param>
		/// <exception cref="ArgumentException">
		/// </exception>
		public MapDataRetriever(MapContent content, IPlayerContext context)
			: this(content, content.FloorData, context)
        {
			// The chained constructor has already run, so this only checks the floor data taken
			// from the content.
			if (FloorData == null)
			{
				throw new ArgumentException(
					"Can't create map data retriever: no floor data associated with content."
					);
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="content">
		/// A <see cref="MapContent"/> ref, containing references
		/// to the map content and embedded event specs.
		/// </param>
		/// <param name="floorData">
		/// A <see cref="FloorData"/> ref, containing information about a map's
		/// paths and points of interest, and egressesd.
		/// </param>
		/// <param name="context">
		/// Contains player context.
		/// </param>
		public MapDataRetriever(MapContent content, FloorData floorData, IPlayerContext context)
		{
			Content = content;
			FloorData = floorData;
			Context = context;

			// A comparer is always set here, so CostComparer is only null if a caller clears it.
			CostComparer = new DefaultCostComparer(content.OptimizationMethod);
		}

#endregion

#region Wayfinder

		/// <summary>
		/// Builds the wayfinder from the floor data if it does not exist yet.
		/// </summary>
		private void EnsureWayfinderExists()
		{
			// The graph is built once and reused; FloorData changes after the first route are not
			// seen unless CostCalculator is replaced.
			if (_wayfinder == null)
			{
				var graph = new ZalvaTro.Wayfinding.Graph(
					FloorData.Paths.Select(path => path.ToImpl()).ToList(),
					_costCalculator,
					FloorData.Intersections.Select(intersection => intersection.ToImpl()).ToList(),
					FloorData.AllEgresses().Select(egress => egress.ToImpl()).ToList()
					);
				_wayfinder = new Wayfinder(graph);
			}
		}

#endregion

#region Query

		/// <summary>
		/// Solves for a route between the map content <see cref="MapContent.YouAreHereLocation"/>
		/// and a given point.
		/// </summary>
		/// <param name="mapLocation">
		/// A <see cref="MapLocation"/> ref, representing a destination.
		/// </param>
		/// <param name="costComparer">
		/// Provides to ability to specify how to compare routes. This can be <c>null</c>
		/// if the trivial case of comparison by cost(<see cref="Wayfinder.BestRoute(MapLocation, MapLocation)"/>) is desired.
		/// </param>
		/// <returns>
		/// The solved route to the map location from the content's <see cref="MapContent.YouAreHereLocation"/>.
		/// </returns>
		/// <remarks>
		/// This will always return null if the map content's <see cref="MapContent.YouAreHereLocation"/>
		/// is <c>null</c>.
		/// </remarks>
		public Route Route(MapLocation mapLocation, IComparer<Cost> costComparer)
		{
			// The resolved location wins over the content's; with neither, no route is attempted
			// and null is returned.
			MapLocation from = ResolvedYouAreHereLocation?.ToImpl() ?? Content.YouAreHereLocation?.ToImpl();

			if (from == null)
				return null;

			return Route(from, mapLocation, costComparer);
		}

		/// <summary>
		/// Solves for a route between two given points.
		/// </summary>
		/// <param name="from">
		/// A <see cref="MapLocation"/> ref, representing a starting point
		/// </param>
		/// <param name="to">
		/// A <see cref="MapLocation"/> ref, representing a destination point.
		/// </param>
		/// <param name="costComparer">
		/// Provides to ability to specify how to compare routes. This can be <c>null</c>
		/// if the trivial case of comparison by cost(<see cref="Wayfinder.BestRoute(MapLocation, MapLocation)"/>) is desired.
		/// </param>
		/// <returns>
		/// The solved route from the first point to the second point.
		/// </returns>
		public Route Route(MapLocation from, MapLocation to, IComparer<Cost> costComparer)
		{
			this.EnsureWayfinderExists();
			return this._wayfinder.BestRoute(from, to, costComparer);
		}

		/// <summary>
		/// Solves for best routes between sets of points.
		/// </summary>
		/// <param name="mapLocations">
		/// An <see cref="IEnumerable{MapLocation}"/> ref, representing many destination points.
		/// </param>
		/// <param name="costComparer">
		/// Provides to ability to specify how to compare routes. This can be <c>null</c>
		/// if the trivial case of comparison by cost(<see cref="Wayfinder.BestRoute(MapLocation, MapLocation)"/>) is desired.
		/// </param>
		/// <param name="pathDrawBehavior">
		/// When there are multiple best-routes, this specifies the number of best routes to
		/// return.
		/// </param>
		/// <returns>
		/// The best routes to all the provided locations.
		/// </returns>
		/// <remarks>
		/// This will always return an empty result set if the map content's
		/// <see cref="MapContent.YouAreHereLocation"/> is <c>null</c>.
		/// </remarks>
		public IEnumerable<Route> Routes(IEnumerable<MapLocation> mapLocations, IComparer<Cost> costComparer,
			FloorData.MultiplePathDrawBehavior pathDrawBehavior)
		{
			this.EnsureWayfinderExists();

			MapLocation from =
				this.ResolvedYouAreHereLocation?.ToImpl() ??
				Content.YouAreHereLocation?.ToImpl();

			if (from == null)
			{
				return Enumerable.Empty<Route>();
			}
			
			// Determine all possible routes
			IList<Route> allBestRoutes = new List<Route>();
			foreach (var mapLocation in mapLocations)
			{
				if (mapLocation == null)
				{
					Logging.Logger.Warn(
						"Marker has null location. Ignoring."
						);
					
					continue;
				}

				// Destinations with no route are left out rather than failing the whole request.
				Route bestRoute = this._wayfinder.BestRoute(from, mapLocation, costComparer);
				if (bestRoute != null)
				{
					allBestRoutes.Add(bestRoute);
				}
			}
			// Sorted best first, so index 0 below is the best route overall.
			allBestRoutes = this._wayfinder.SortRoutes(allBestRoutes, costComparer);

			// Filter best routes
			var desiredBestRoutes = new List<Route>();
			if (allBestRoutes.Any())
			{
				switch (pathDrawBehavior)
				{
					case FloorData.MultiplePathDrawBehavior.DrawFirst:
						desiredBestRoutes.Add(allBestRoutes[0]);
						break;

					case FloorData.MultiplePathDrawBehavior.DrawAll:
						desiredBestRoutes.AddRange(allBestRoutes);
						break;

					case FloorData.MultiplePathDrawBehavior.DrawAllPathsOnMapLocationFloor:
					{
						var bestRoute = allBestRoutes[0];

						// A route's last point is its destination; this assumes every route holds
						// at least one point.
						var locationFloorLocation = bestRoute.Points[bestRoute.Points.Length - 1].Location;
						// Best destination is on the starting floor: draw every route ending on
						// that floor.
						if (locationFloorLocation.IsSameFloor(from))
						{
							foreach (var otherBestRoute in allBestRoutes)
							{
								var otherLocation = otherBestRoute.Points[otherBestRoute.Points.Length - 1].Location;
								if (otherLocation.IsSameFloor(locationFloorLocation))
								{
									desiredBestRoutes.Add(otherBestRoute);
								}
							}
						}
						else
						{
							// Otherwise draw the best route, then for each other destination on
							// its floor join the path up to that floor's entry point with a route
							// from there to the destination.
							var routePointEnumerator = new RoutePointEnumerator(bestRoute);
							routePointEnumerator.SeekToLastFloor();

							MapLocation startLocation = routePointEnumerator.StartPoint.Location;
							// This is the route from the start to the entry point of the
							// destination floor; it is prefixed to each extra route on that floor.
							Route firstFloorRoute = this.Route(startLocation, costComparer);

							desiredBestRoutes.Add(bestRoute);
							foreach (var mapLocation in mapLocations)
							{
								// Skip representative point that we've already added above
								if ((mapLocation != null) && mapLocation.Equals(locationFloorLocation))
									continue;

								if ((mapLocation != null) && mapLocation.IsSameFloor(locationFloorLocation))
								{
									Route newFloorRoute = this.Route(startLocation, mapLocation, costComparer);
									if (newFloorRoute != null)
									{
										desiredBestRoutes.Add(firstFloorRoute + newFloorRoute);
									}
								}
							}
						}
						break;
					}
				}
			}

			return desiredBestRoutes;
		}

		#endregion

		#region Query support

		/// <summary>
		/// Determines whether the request uses the request reset key.
		/// </summary>
		/// <param name="arguments">
		/// Argument keys to values.
		/// </param>
		public static bool IsResetRequest(QueryContainer arguments)
		{
			return (arguments != null)
				&& (arguments.Pairs != null)
				&& arguments.Pairs.ContainsKey(ArgumentKeyReset);
		}

		/// <summary>
		/// Parses argument into a cost comparer.
		/// </summary>
		/// <param name="arguments">
		/// Argument keys to values.
		/// </param>
		/// <returns>
		/// </returns>
		public static IComparer<Cost> CostComparerFromArguments(QueryContainer arguments)
		{
			if ((arguments == null) || (arguments.Pairs == null) || !arguments.Pairs.ContainsKey(ArgumentKeyOptimize))
			{
				return null;
			}

			string optimizationText = arguments.Pairs[ArgumentKeyOptimize];

			try
			{
				// Parsing ignores case; unknown text is logged and treated as if no argument was
				// given.
				return new DefaultCostComparer(
					(RouteOptimizationMethod)Enum.Parse(
						typeof(RouteOptimizationMethod), optimizationText, true
						)
					);
			}
			catch (Exception ex)
			{
				Logging.Logger.Error(
					"Error parsing optimization method text \"" + optimizationText + "\"", ex
					);
				return null;
			}
		}

		/// <summary>
		/// Parses argument into a multiple path draw behavior.
		/// </summary>
		/// <param name="arguments">
		/// Argument keys to values.
		/// </param>
		public static FloorData.MultiplePathDrawBehavior? PathDrawBehaviorFromArguments(QueryContainer arguments)
		{
			if ((arguments == null) || (arguments.Pairs == null) || !arguments.Pairs.ContainsKey(ArgumentKeyPathDraw))
			{
				return null;
			}

			string drawPathBehaviorText = arguments.Pairs[ArgumentKeyPathDraw];

			try
			{
				return (FloorData.MultiplePathDrawBehavior)Enum.Parse(
					typeof(FloorData.MultiplePathDrawBehavior), drawPathBehaviorText, true
					);
			}
			catch (Exception ex)
			{
				Logging.Logger.Error(
					"Error parsing path draw text \"" + drawPathBehaviorText + "\"", ex
					);
				return null;
			}
		}

		#endregion

		#region Different data source generation

		internal void GetAssetData(ZalvaTro.Wayfinding.Asset asset, IDictionary<string, string> data)
		{
			GetAssetData(asset, data, this.FloorData);
		}

		internal static void GetAssetData(ZalvaTro.Wayfinding.Asset asset, IDictionary<string, string> data, FloorData floorData)
		{
			// Numbers use the current culture's ToString, so readers must parse with the same
			// culture.
			data[MapLocationXNodeName] = asset.Location.X.ToString();
			data[MapLocationYNodeName] = asset.Location.Y.ToString();
			data[MapLocationZoneNodeName] = asset.Location.Zone;
			data[MapLocationFloorNodeName] = asset.Location.FloorIndex.ToString();
			data[MapLocationEgressNodeName] = asset.EgressId;

			// Other attributes
			foreach (var assetAttributeName in floorData.AssetAttributeNames)
			{
				string value = floorData.AttributeValue(asset, assetAttributeName);
				if (value == null)
				{
					value = string.Empty;
				}
				// Attributes with no value are written as empty strings so every asset gets the
				// same keys.
				data[assetAttributeName] = value;
			}

			// Other variables
			foreach (var keyValue in asset.Location.Variables)
			{
				// Location variables are written last and overwrite any fixed field or attribute
				// with the same key.
				data[keyValue.Key] = keyValue.Value;
			}
		}

		internal bool GetRouteCostData(Asset asset, IComparer<Cost> costComparer, IDictionary<string, string> data)
		{
			// Routes from the you-are-here location; false means none is set or no route was
			// found, and data is left untouched.
			var route = this.Route(asset.Location, costComparer);

			if (route == null)
			{
				return false;
			}

			data[MapLocationWeightCostNodeName] = route.Cost.Weight.ToString();
			data[MapLocationFloorCostNodeName] = route.Cost.FloorMagnitude.ToString();
			data[MapLocationZoneCostNodeName] = route.Cost.ZoneMagnitude.ToString();

			return true;
		}

		#endregion

		/// <summary>
		/// Converts an event into a marker.
		/// </summary>
		/// <param name="ev">
		/// The event.
		/// </param>
		/// <returns>
		/// A marker, or <c>null</c> if impossible to render map marker.
		/// </returns>
		public GeneratedMapMarkerData MarkerFromEvent(Event ev)
		{
			GeneratedMapMarkerData result = null;
			// Event field names for the axes fall back to x and y when the configured name is
			// missing or absent from the event.
			string xFieldName = FindAxisFieldName(Content.XFieldName, ev, "x");
			string yFieldName = FindAxisFieldName(Content.YFieldName, ev, "y");

			if ((!string.IsNullOrEmpty(xFieldName)) && (!string.IsNullOrEmpty(yFieldName)) &&
				I18n.TryParseDouble(ev.ValueI18n(xFieldName, this.Context), out double x) &&
				I18n.TryParseDouble(ev.ValueI18n(yFieldName, this.Context), out double y))
			{
				string floorText = ev.ValueI18n(FloorData.FloorFieldName, this.Context);
				int floor = 0;
				// A missing or unparsable floor gives floor 0 instead of dropping the marker; only
				// bad coordinates give null.
				if (!(string.IsNullOrEmpty(floorText) || I18n.TryParseInt(floorText, null, out floor)))
				{
					floor = 0;
				}

				string zone = ev.ValueI18n(FloorData.ZoneFieldName, this.Context);

				result = new GeneratedMapMarkerData { Location = new ContentManager.DataModel.Wayfinding.MapLocation(x, y, floor, zone) };
				result.Format = Content.FindMarkerTextFormat();
				result.FieldName = Content.MarkerFieldName;

				result.Source = ev;
			}
			return result;
		}

		private static string FindAxisFieldName(string preferred, Event ev, string defaultFieldName)
		{
			string fieldName = preferred;
			if ((string.IsNullOrEmpty(fieldName)) || !ev.HasFieldName(fieldName))
			{
				fieldName = defaultFieldName;
			}

			// Null means neither the preferred nor the default field exists, so no marker can be
			// made.
			if (!ev.HasFieldName(fieldName))
			{
				fieldName = null;
			}

			return fieldName;
		}

		#region Member data

		/// <summary>
		/// The floor wayfinder we use to service all routing requests.
		/// </summary>
		private Wayfinder _wayfinder;

		/// <summary>
		/// Cost calculator.
		/// </summary>
		private ICostCalculator _costCalculator = DefaultCostCalculator.Instance;

		#endregion
	}
}
