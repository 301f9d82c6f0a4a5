using System.Linq;
using ContentManager.DataModel.Wayfinding;
using ZalvaTro.Download.Wayfinding;
using Signage.Wayfinding;
using Xunit;
using ZalvaTro.Base;
using ZalvaTro.Wayfinding;
using MapLocation = ContentManager.DataModel.Wayfinding.MapLocation;
using Path = ContentManager.DataModel.Wayfinding.Path;

namespace RENRORIX.Tests.RENRORIXDownloadTests
{
    /// <summary>
    /// Routes over a map's floor data as the map item asks for them: two floors joined by an
    /// elevator, a destination on each floor and one on a path that joins nothing.
    /// </summary>
    public class MapRouteTests
    {
        /// <summary>
        /// Takes x,y pairs in order; an odd count throws on the last x.
        /// </summary>
        private static Path MakePath(int floor, params double[] xy)
        {
            var path = new Path();
            for (int i = 0; i < xy.Length; i += 2)
                path.AddPoint(new PointD(xy[i], xy[i + 1]));
            path.FloorIndex = floor;
            return path;
        }

        private static MapDataRetriever Retriever()
        {
            // A route can cross floors only through the two Elevator assets, which share one
            // position.
            var floorData = new FloorData
            {
                // Ground: a corridor with the elevator up a side passage; upper: the elevator
                // down to a corridor leading to the cafe, and a storeroom on its own.
                Paths = new[]
                {
                    MakePath(0, 10, 30, 50, 30, 80, 30), MakePath(0, 80, 30, 80, 10), MakePath(0, 50, 10, 50, 50),
                    MakePath(1, 80, 10, 80, 40, 20, 40), MakePath(1, 20, 40, 20, 15), MakePath(1, 60, 20, 70, 20),
                },
                Assets = new[]
                {
                    new ContentManager.DataModel.Wayfinding.Asset { Location = new MapLocation(80, 10, 0), EgressId = "Elevator" },
                    new ContentManager.DataModel.Wayfinding.Asset { Location = new MapLocation(80, 10, 1), EgressId = "Elevator" },
                },
                CoordinateSystemExprs = new[] { "0,0,1000,600,0,0,100,60", "0,0,1000,600,0,0,100,60" },
            };
            // Every route starts at (10,30) on floor 0, one end of the ground corridor.
            var content = new MapContent { YouAreHereLocation = new MapLocation(10, 30, 0), FloorData = floorData };
            return new MapDataRetriever(content, null);
        }

        [Fact]
        public void BestRouteToTheUpperFloorTakesTheElevator()
        {
            var retriever = Retriever();
            var cafe = new ZalvaTro.Wayfinding.MapLocation(20, 15, 1);

            // One destination with DrawFirst gives exactly one route, so Single fails if none or
            // several come back.
            var route = retriever.Routes(new[] { cafe }, retriever.CostComparer, FloorData.MultiplePathDrawBehavior.DrawFirst).Single();

            // 70 along the ground corridor, 20 to the elevator, 30 + 60 + 25 upstairs.
            Assert.Equal(205.0, route.Cost.Weight, 6);
            // One floor change, ground to upper.
            Assert.Equal(1, route.Cost.FloorMagnitude);
            // The elevator point appears on both floors, so the route crossed by the elevator.
            Assert.Contains(route.Points, p => p.Location.FloorIndex == 0 && p.Location.Position == new PointD(80, 10));
            Assert.Contains(route.Points, p => p.Location.FloorIndex == 1 && p.Location.Position == new PointD(80, 10));
            Assert.Equal(cafe.Position, route.Points.Last().Location.Position);
        }

        [Fact]
        public void UnreachableDestinationGivesNoRoute()
        {
            var retriever = Retriever();
            // (65,20) lies on the upper path from (60,20) to (70,20), which touches no other path
            // and no elevator.
            var storeroom = new ZalvaTro.Wayfinding.MapLocation(65, 20, 1);

            // Unreachable gives null from Route and an empty list from Routes, even with DrawAll.
            Assert.Null(retriever.Route(storeroom, retriever.CostComparer));
            Assert.Empty(retriever.Routes(new[] { storeroom }, retriever.CostComparer, FloorData.MultiplePathDrawBehavior.DrawAll));
        }

        [Fact]
        public void FloorCoordinateSystemMapsTheElevatorToItsPixel()
        {
            var expression = new CoordinateSystemExpression(Retriever().FloorData.GetCoordinateSystemExpr(1));
            var system = new CoordinateSystem(expression.CreateDefinition(System.Globalization.CultureInfo.InvariantCulture));

            var pixel = system.ActualToPixels(new PointD(80, 10));

            // (80,10) lands at pixel (800,100), ten pixels per unit on both axes.
            Assert.Equal(800.0, pixel.X, 6);
            Assert.Equal(100.0, pixel.Y, 6);
        }
    }
}
