using System;
using System.IO;
using System.Linq;
using CommonShared;
using ContentManager.DataModel;
using ContentManager.DataModel.Wayfinding;
using Xunit;
using ZalvaTro.Base;
using MapLocation = ContentManager.DataModel.Wayfinding.MapLocation;
using Path = ContentManager.DataModel.Wayfinding.Path;

namespace RENRORIX.Tests.ContentManagerDataModelTests
{
    public class DeploymentXmlTests
    {
        static DeploymentXmlTests()
        {
            if (Logging.Logger == null)
            {
                Logging.SetLogger(log4net.LogManager.GetLogger(typeof(DeploymentXmlTests)));
            }
        }

        [Fact]
        public void DeploymentReadsBackAsItWasWritten()
        {
            var data = new DeploymentData { Company = new Company { Name = "Acme" } };
            var machine = new Machine { Name = "Lobby" };
            data.Company.AddPlayer(machine);
            // The machine gets a data format and the channel gets none, so the round trip must
            // keep both a value and a null.
            machine.ResourcesDataFormat = new CsvDataFormat();
            data.Company.AddChannel(0, new Channel { Name = "Plain" });

            var template = new FormatTemplate { Name = "Main" };
            var scheduled = new ScheduledFormatTemplate { Content = template };
            var recurrence = new Recurrence
            {
                Range = new EternalRange { StartDate = new DateTime(2024, 1, 1) },
                Pattern = new WeeklyRecurrencePattern { HumanReadableDays = { "Monday", "Tuesday" } }
            };
            // Starts at 9:00 and lasts 8 hours, so it runs from 9:00 to 17:00 on the listed days.
            recurrence.SetStartTimeAndDuration(TimeSpan.FromHours(9), TimeSpan.FromHours(8));
            scheduled.AddRecurrence(recurrence);
            machine.Playlist.AddScheduledTemplate(scheduled);
            var app = new ContentManager.DataModel.Apps.SignApp { Name = "Clock app" };
            machine.Playlist.AddScheduledApp(new ContentManager.DataModel.Apps.ScheduledSignApp { Content = app });
            // The available lists hold the very objects the playlist schedules, so the read items
            // must refer to them by UniqueId.
            data.AvailableTemplates = new[] { template };
            data.AvailableApps = new[] { app };
            // Four content subtypes, so each must keep its runtime type through the serializer.
            data.AvailableContent = new Content[] { new ImageContent { Name = "img" }, new DocumentContent { Name = "doc" }, new PdfContent { Name = "pdf" }, Map() };

            var serializer = SerializerBuilder.GetSerializer(typeof(DeploymentData), "DeploymentData");
            var text = new StringWriter();
            serializer.Serialize(text, data);
            var read = (DeploymentData)serializer.Deserialize(new StringReader(text.ToString()));

            // The playlist's templates follow its scheduled items in the file and must not replace them.
            var playlist = read.FindMachine().Playlist;
            // Two scheduled items: one template and one app.
            Assert.Equal(2, playlist.ScheduledItems.Count());
            Assert.Single(playlist.ScheduledApps);
            var item = Assert.Single(playlist.ScheduledFormatTemplates);
            Assert.Equal(template.UniqueId, item.ContentUniqueId);
            // The first time is a Monday at 10:00, inside the window; the second is the Sunday
            // before, which is not a listed day.
            Assert.True(Recurrence.ScheduleOccursOn(item.Recurrences, new DateTime(2024, 6, 3, 10, 0, 0)));
            Assert.False(Recurrence.ScheduleOccursOn(item.Recurrences, new DateTime(2024, 6, 2, 10, 0, 0)));

            Assert.Equal(new[] { "DocumentContent", "ImageContent", "MapContent", "PdfContent" },
                         read.AvailableContent.Select(c => c.GetType().Name).OrderBy(n => n));
            Assert.IsType<CsvDataFormat>(read.FindMachine().ResourcesDataFormat);
            Assert.Null(read.Company.Channels.Single(c => c.Name == "Plain").ResourcesDataFormat);

            // The map's floor data feeds the route graph, the markers and the floor views.
            var floorData = read.AvailableContent.OfType<MapContent>().Single().FloorData;
            var office = Assert.Single(floorData.AssetsOnFloor(1));
            // Attribute names match in any case. "101" was added first, so it belongs to the first
            // name, "room".
            Assert.Equal("101", floorData.AttributeValue(office.ToImpl(), "ROOM"));
            // An attribute name that is not defined gives null.
            Assert.Null(floorData.AttributeValue(office.ToImpl(), "phone"));
            // Only the asset with an EgressId counts as an egress.
            Assert.Equal("exit", Assert.Single(floorData.AllEgresses()).EgressId);
            Assert.Equal(FloorData.MultiplePathDrawBehavior.DrawAll, floorData.PathDrawBehavior);
            Assert.Single(floorData.GetTopology(0).Arcs);
            // Only topology 0 exists; asking past the end gives null, not an exception.
            Assert.Null(floorData.GetTopology(1));
            Assert.Equal("expr0", floorData.GetCoordinateSystemExpr(0));
            // Built from the read paths, intersections and egresses, so the graph must accept them
            // as they come back.
            var graph = new ZalvaTro.Wayfinding.Graph(floorData.Paths.Select(p => p.ToImpl()).ToList(), ZalvaTro.Wayfinding.DefaultCostCalculator.Instance,
                                                      floorData.Intersections.Select(x => x.ToImpl()).ToList(), floorData.AllEgresses().Select(e => e.ToImpl()).ToList());
            Assert.NotEmpty(graph.IntersectionRefs);
        }

        [Fact]
        public void EmptyScheduledItemIsPassedOver()
        {
            const string text = "<ScheduledContents xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">"
                + "<ScheduledContent xsi:type=\"ScheduledFormatTemplateRegion\" />"
                + "<ScheduledContent xsi:type=\"ScheduledFormatTemplateRegion\"><Name>Top</Name></ScheduledContent>"
                + "</ScheduledContents>";
            var serializer = SerializerBuilder.GetSerializer(typeof(ScheduledContentSerializingHelper), "ScheduledContents");

            // The deserializer runs on a task with a 20 s wait, so a reader that loops on the
            // empty element fails the test instead of hanging it.
            var reading = System.Threading.Tasks.Task.Run(() => (ScheduledContentSerializingHelper)serializer.Deserialize(new StringReader(text)));

            Assert.True(reading.Wait(TimeSpan.FromSeconds(20)));
            // The empty element yields no item; only "Top" is kept.
            Assert.Equal("Top", Assert.Single(reading.Result.InnerContent).Name);
        }

        private static MapContent Map()
        {
            var map = new MapContent { Name = "map" };
            var floorData = map.FloorData;
            // Names are stored lower case; the lookup above uses "ROOM".
            floorData.AssetAttributeNames = new[] { "room", "kind" };
            // The third argument is the floor that AssetsOnFloor(1) finds. The exit asset is on
            // floor 0.
            var office = new Asset { Location = new MapLocation(10, 20, 1, "north") };
            office.AddAttribute("101");
            office.AddAttribute("office");
            floorData.Assets = new[] { office, new Asset { Location = new MapLocation(5, 5, 0), EgressId = "exit" } };
            // A horizontal path along y = 0 and a vertical one along x = 5 cross at (5, 0), where
            // the intersection is placed.
            var across = new Path();
            across.AddPoint(new PointD(0, 0));
            across.AddPoint(new PointD(10, 0));
            var down = new Path();
            down.AddPoint(new PointD(5, -5));
            down.AddPoint(new PointD(5, 5));
            floorData.Paths = new[] { across, down };
            floorData.Intersections = new[] { new IntersectionRef(new MapLocation(5, 0), 0, 0, 1, 0) };
            floorData.Topologies = new[]
            {
                new TopologyRef
                {
                    Nodes = new[] { new NodeRef { Location = new PointD(0, 0) }, new NodeRef { Location = new PointD(1, 1) } },
                    Areas = new[] { new AreaRef { AttributeValues = new[] { "hall" } } },
                    Arcs = new[] { new ArcRef { FromNodeIndex = 0, ToNodeIndex = 1, InnerPoints = new PointD[0], LeftAreaIndex = 0, RightAreaIndex = -1 } },
                    AreaAttributeNames = new[] { "name" }
                }
            };
            // One expression, for topology index 0.
            floorData.CoordinateSystemExprs = new[] { "expr0" };
            floorData.PathDrawBehavior = FloorData.MultiplePathDrawBehavior.DrawAll;
            return map;
        }
    }
}
