using System.Collections.Generic;
using System.Linq;
using Signage.Wayfinding;
using Xunit;
using ZalvaTro.Base;
using ZalvaTro.Wayfinding;

namespace RENRORIX.Tests.ContentManagerUtilTests
{
    public class RoutingTests
    {
        /// <summary>
        /// Coordinates come as x,y pairs, so an odd count reads past the end and throws. Invalidate
        /// is called once all points are in.
        /// </summary>
        private static Path MakePath(string name, int floor, params double[] xy)
        {
            var path = new Path { Name = name, FloorIndex = floor };
            for (int i = 0; i < xy.Length; i += 2)
            {
                path.AddPoint(new PointD(xy[i], xy[i + 1]));
            }
            path.Invalidate();
            return path;
        }

        [Fact]
        public void BestRouteTurnsAtTheCrossingOfTwoPaths()
        {
            // An east-west corridor crossed by a north-south one at (10,0).
            var paths = new List<Path> { MakePath("EW", 0, 0, 0, 20, 0), MakePath("NS", 0, 10, -10, 10, 10) };
            var graph = new Graph(paths, DefaultCostCalculator.Instance, null, null);
            var wayfinder = new Wayfinder(graph);

            // The comparer the map component builds from the default optimization method.
            var route = wayfinder.BestRoute(new MapLocation(0, 0), new MapLocation(10, 10), new DefaultCostComparer(default(RouteOptimizationMethod)));

            Assert.NotNull(route);
            // The weight of 20 is 10 along EW to the crossing plus 10 up NS, so the route must
            // turn at (10,0).
            Assert.Equal(20.0, route.Cost.Weight, 6);
            Assert.Contains(route.Points, p => p.Location.Position == new PointD(10, 0));
            Assert.Equal(new PointD(10, 10), route.Points.Last().Location.Position);
        }

        [Fact]
        public void LoopPathWithoutCrossingsCanBeRouted()
        {
            // A closed corridor round a square, crossed by no other path.
            var paths = new List<Path> { MakePath("Loop", 0, 0, 0, 10, 0, 10, 10, 0, 10, 0, 0) };
            var wayfinder = new Wayfinder(new Graph(paths, DefaultCostCalculator.Instance, null, null));

            // Going back to (0,0) and up is 5 + 5 = 10; the other way round the square is 30.
            var route = wayfinder.BestRoute(new MapLocation(5, 0), new MapLocation(0, 5), new DefaultCostComparer(RouteOptimizationMethod.Shortest));

            Assert.NotNull(route);
            Assert.Equal(10.0, route.Cost.Weight, 6);
        }

        [Fact]
        public void FloorsJoinOnlyThroughMatchingEgresses()
        {
            var paths = new List<Path> { MakePath("Ground", 0, 0, 0, 10, 0), MakePath("Upper", 1, 0, 0, 10, 0) };
            var from = new MapLocation(0, 0, 0);
            var to = new MapLocation(0, 0, 1);
            var comparer = new DefaultCostComparer(RouteOptimizationMethod.LeastFloorHops);

            // With no egress assets the floors share no link, so no route exists and null comes
            // back.
            Assert.Null(new Wayfinder(new Graph(paths, DefaultCostCalculator.Instance, null, null)).BestRoute(from, to, comparer));

            // The two EgressIds differ only in case and still join the floors.
            var egresses = new[]
            {
                new Asset { Location = new MapLocation(10, 0, 0), EgressId = "Lift" },
                new Asset { Location = new MapLocation(10, 0, 1), EgressId = "lift" },
            };
            var route = new Wayfinder(new Graph(paths, DefaultCostCalculator.Instance, null, egresses)).BestRoute(from, to, comparer);

            Assert.NotNull(route);
            Assert.Equal(1, route.Cost.FloorMagnitude);
            // The weight is 10 along Ground to the lift at (10,0) plus 10 back along Upper; the
            // floor change counts as one hop.
            Assert.Equal(20.0, route.Cost.Weight, 6);
        }

        [Fact]
        public void SortRoutesPutsTheCheapestFirst()
        {
            var paths = new List<Path> { MakePath("EW", 0, 0, 0, 100, 0) };
            var wayfinder = new Wayfinder(new Graph(paths, DefaultCostCalculator.Instance, null, null));
            // A null comparer is accepted when only one route is wanted.
            var far = wayfinder.BestRoute(new MapLocation(0, 0), new MapLocation(90, 0), null);
            var near = wayfinder.BestRoute(new MapLocation(0, 0), new MapLocation(30, 0), null);

            var sorted = wayfinder.SortRoutes(new List<Route> { far, near }, new DefaultCostComparer(RouteOptimizationMethod.Shortest));

            // near costs 30 and far costs 90.
            Assert.Same(near, sorted[0]);
        }

        [Fact]
        public void CoordinateExpressionMapsPixelsToActualAndBack()
        {
            // Pixel (0,0)-(200,100) spans actual (0,0)-(50,25); no rotation.
            var definition = new CoordinateSystemExpression("0,0,200,100,0,0,50,25").CreateDefinition(System.Globalization.CultureInfo.InvariantCulture);
            var system = new CoordinateSystem(definition);

            // The scale is 50/200 = 0.25 across and 25/100 = 0.25 down, so (100,40) maps to
            // (25,10).
            var actual = system.PixelsToActual(new PointD(100, 40));
            Assert.Equal(25.0, actual.X, 6);
            Assert.Equal(10.0, actual.Y, 6);

            var pixels = system.ActualToPixels(actual);
            Assert.Equal(100.0, pixels.X, 6);
            Assert.Equal(40.0, pixels.Y, 6);
        }

        [Fact]
        public void PolygonsAreBuiltFromTopologyArcs()
        {
            var area = new Area(new[] { "Cafe" });
            var square = Arc.CreatePolygon(new[] { new PointD(0, 0), new PointD(0, 10), new PointD(10, 10), new PointD(10, 0) }, area);

            var polygon = new PolygonGenerator(new Topology(new List<Arc> { square }, new[] { "Name" })).CreatePolygons().Single();

            // Attribute 0 is "Name", the first topology attribute, and it takes the area's first
            // value.
            Assert.Equal("Cafe", polygon.AttributeValueAt(0));
            Assert.True(polygon.Contains(new PointD(5, 5)));
            Assert.False(polygon.Contains(new PointD(15, 5)));
        }
    }
}
