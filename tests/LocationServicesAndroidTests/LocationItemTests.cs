/*
 * Runs the location plug-in's Geofence, Beacon and Location content items on a real engine. It
 * checks the script commands and player variables they produce from feed lines. The constructor
 * initialises the plug-in with faked services, and a faked depot in the local container records
 * each registered type by name. Item instantiates one of those types and initialises it from
 * attribute pairs. Commands sent through _Notify land in _Commands, and variables set on the faked
 * playlist player behind Region land in a dictionary. Next and WaitFor poll the component's Update
 * until that output appears.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using ContentManager.DataModel;
using log4net;
using LocationServices;
using Microsoft.Xna.Framework;
using RENRORIX.Contracts;
using RENRORIX.RenrorixDownload.ZalvaTroScripting.Handlers;
using RENRORIX.ScriptEngineLib;
using RENRORIX.ScriptEngineLib.Commands;
using RENRORIX.Tests.GameContent;
using RENRORIX.Tests.GPSServicesTests;
using RENRORIX.Tests.RENRORIXScriptEngineLibTests;
using Signage.Regions;
using Signage.Templates;
using Xunit;
using ZalvaTro.Contracts.Players;

namespace RENRORIX.Tests.LocationServicesAndroidTests
{
    /// <summary>
    /// The plug-in on an engine whose global services hold the event notifier and data store; its
    /// items are built from the types it registers, as the script's depot does.
    /// </summary>
    [Collection("Graphics")]
    public class LocationItemTests : IDisposable
    {
        private readonly GraphicsFixture _Graphics;
        private readonly RENRORIXGameEngine _Engine;
        private readonly GameInterface _Plugin = new GameInterface();
        /// <summary>
        /// Filled only when the plug-in calls RegisterContentItem on the faked depot during
        /// Initialize. Item fails with KeyNotFoundException for any name the plug-in never
        /// registered.
        /// </summary>
        private readonly Dictionary<string, Type> _Types = new Dictionary<string, Type>();
        /// <summary>
        /// Filled by the notifier's NotifyCommand calls and drained one command at a time by Next.
        /// </summary>
        private readonly ConcurrentQueue<IScriptEngineCommand> _Commands = new ConcurrentQueue<IScriptEngineCommand>();
        private readonly IContentItemNotify _Notify;

        public LocationItemTests(GraphicsFixture graphics)
        {
            _Graphics = graphics;
            HostActivity.Use();
            Logging.SetLogger(LogManager.GetLogger(typeof(LocationItemTests)));
            GlobalServicesHelper.InitServiceContainer(null);
            var events = new RENRORIXSystemEventNotify();
            var store = new DataStore(null);
            var global = new RENRORIXServiceContainer(null);
            var local = new RENRORIXServiceContainer(null);
            // One event notifier instance goes into both containers, so the local and global
            // lookups return the same object.
            local.AddService(typeof(IMCPSystemEventNotify), events);
            global.AddService(typeof(IMCPSystemEventNotify), events);
            global.AddService(typeof(IDataStore), store);
            // As used here, Fake.Of routes each call to the lambda with the member name (property
            // getters as get_ names) and the argument array. This one records only NotifyCommand
            // and returns null for everything.
            _Notify = Fake.Of<IContentItemNotify>((m, a) =>
            {
                if (m == "NotifyCommand")
                    _Commands.Enqueue((IScriptEngineCommand)a[0]);
                return null;
            });
            _Engine = new RENRORIXGameEngine(store, null, _Graphics.Services, local, global, _Graphics.Window);
            _Engine.SetupEngine(_Graphics.Device, _Graphics.Services, new CommonShared.Display(), 640, 360, null, typeof(LocationItemTests).Assembly);
            // The depot must be in the local container before Initialize below, since type
            // registration is captured only through this fake.
            local.AddService(typeof(IContentItemDepot), Fake.Of<IContentItemDepot>((m, a) =>
            {
                if (m == "RegisterContentItem")
                    _Types[(string)a[0]] = (Type)a[1];
                return null;
            }));
            // The plug-in's local content manager is the engine's global one. GlobalContentManager
            // and any other member return null.
            _Plugin.Initialize(Fake.Of<IPluginServices>((m, a) => m switch
            {
                "get_GameScreen" => _Engine.MainAppScreen,
                "get_RENRORIXGameEngine" => _Engine,
                "get_LocalContentManager" => _Engine.GlobalContentMgr,
                "get_LocalServiceContainer" => local,
                "get_GlobalServiceContainer" => global,
                _ => null
            }));
        }

        public void Dispose()
        {
            // Removes IMCPGameEngine from the fixture's shared services, as the other graphics
            // tests do after starting an engine.
            _Graphics.Services.RemoveService(typeof(IMCPGameEngine));
        }

        private IContentItem Item(string type, IContentItem parent, params string[] attributes)
        {
            // Item types are created by reflection with constructor arguments in the order screen,
            // parent, notifier, content manager. A type without such a constructor fails here with
            // MissingMethodException.
            var item = (IContentItem)Activator.CreateInstance(_Types[type], _Engine.MainAppScreen, parent, _Notify, _Plugin.LocalContentManager);
            var list = new ConcurrentDictionary<string, IScriptAttribute>();
            // Attributes come as name, value pairs, so "NAME", "Fence" becomes list["NAME"] with
            // Value "Fence"; an odd count would index past the end on the last name.
            for (int i = 0; i < attributes.Length; i += 2)
                list[attributes[i]] = new ScriptAttribute { Value = attributes[i + 1] };
            item.Initialize(list);
            return item;
        }

        private static string ClickBehaviors(string contentId)
        {
            var behaviors = new BehaviorSerializingHelper();
            // One PlayContentClickBehavior aims at template T, region R and the given content id.
            // The tests later expect that id as the command's ContentName.
            behaviors.InnerContent.Add(new PlayContentClickBehavior { Address = new ContentAddress { TemplateId = "T", RegionId = "R", ContentId = contentId } });
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                // The root is renamed ClickBehaviors and the XML declaration is omitted, giving
                // the form the CLICKBEHAVIORS attribute is given in.
                new XmlSerializer(typeof(BehaviorSerializingHelper), new XmlRootAttribute("ClickBehaviors")).Serialize(writer, behaviors);
            }
            return text.ToString();
        }

        /// <summary>
        /// Updates the component until a command arrives; null after 10 s.
        /// </summary>
        private IScriptEngineCommand Next(IContentItem item)
        {
            return HostActivity.Wait(() =>
            {
                // Updating inside the polled function advances the component only as often as Wait
                // calls it.
                item.GetComponent().Update(new GameTime());
                IScriptEngineCommand command;
                return _Commands.TryDequeue(out command) ? command : null;
            });
        }

        [Fact]
        public void GeofenceEnterAndExitAndABeaconInItsRegionRunTheItemsClickBehaviors()
        {
            // FWIGEOFENCES is a JSON array, here holding one 60 m fence. The first point written
            // is about 30 m from its centre and the second about 770 m north, so they give an
            // enter and then an exit.
            var geofence = Item("Geofence", null, "NAME", "Fence", "CLICKBEHAVIORS", ClickBehaviors("Welcome"),
                "FWIGEOFENCES", "[{\"Key\":\"DOOR\",\"Latitude\":52.3731,\"Longitude\":4.8926,\"MeterRadius\":60,\"ListenForEntry\":true,\"ListenForExit\":true}]");
            File.AppendAllText(HostActivity.Current.LocationFeed, "gps 52.3733 4.8929 accuracy=5\n");
            Assert.Equal("Welcome", Assert.IsType<PlayRegionContentCommand>(Next(geofence)).ContentName);
            File.AppendAllText(HostActivity.Current.LocationFeed, "gps 52.3800 4.8926 accuracy=5\n");
            // Exit runs the same click behaviours, so only the command type is checked.
            Assert.IsType<PlayRegionContentCommand>(Next(geofence));
            geofence.Dispose();

            // Monitoring starts when the beacon service connects, so entering the region runs the
            // click behaviours with no ranging attribute set.
            var beacon = Item("Beacon", null, "NAME", "Beacons", "CLICKBEHAVIORS", ClickBehaviors("Offer"),
                "FWIBEACONREGIONS", "[{\"UniqueId\":\"shop floor\",\"Id1\":\"e2c56db5-dffb-48d2-b060-d0f5a71096e0\"}]",
                "FWISTARTMONITORINGONBEACONSERVICECONNECT", "true");
            File.AppendAllText(HostActivity.Current.BeaconFeed, "e2c56db5-dffb-48d2-b060-d0f5a71096e0 4 2 1.2\n");
            Assert.Equal("Offer", Assert.IsType<PlayRegionContentCommand>(Next(beacon)).ContentName);
            beacon.Dispose();
        }

        /// <summary>
        /// A parent region in a template in a playlist whose player keeps the variables set
        /// (and, when given, every set in order).
        /// </summary>
        private IContentItem Region(ConcurrentDictionary<string, string> variables, ConcurrentQueue<string> sets)
        {
            // The player fake returns true for every member and acts only on SetVariable.
            var playlist = new PlaylistScriptHandler(Fake.Of<IPlaylistPlayer>((m, a) =>
            {
                if (m == "SetVariable")
                {
                    variables[(string)a[0]] = (string)a[1];
                    sets?.Enqueue(a[0] + "=" + a[1]);
                }
                return true;
            }), null);
            // The handlers chain playlist, template and region, with the template and region
            // players reporting FriendlyName T and R.
            var template = new TemplateScriptHandler(playlist, Fake.Of<ITemplatePlayer>((m, a) => m == "get_FriendlyName" ? "T" : null));
            var region = new RegionScriptHandler(template, Fake.Of<IRegionPlayer>((m, a) => m == "get_FriendlyName" ? "R" : null));
            // The returned parent exposes only the region handler and the engine; every other
            // member returns null.
            return Fake.Of<IContentItem>((m, a) => m switch
            {
                "get_ScriptHandler" => region,
                "get_RENRORIXGameEngineInterface" => _Engine,
                _ => null
            });
        }

        /// <summary>
        /// Updates the component until the variable has the value; false after 10 s. With sightings, they are fed again each second, as a beacon keeps sending, so a scan
        /// before monitoring or ranging started does not use them up.
        /// </summary>
        private static bool WaitFor(IContentItem item, ConcurrentDictionary<string, string> variables, string name, string value, string sightings = null)
        {
            int polls = 0;
            return HostActivity.Wait(() =>
            {
                // polls++ % 20 == 0 writes the sightings on polls 0, 20, 40 and so on, not on
                // every poll.
                if (sightings != null && polls++ % 20 == 0)
                    File.AppendAllText(HostActivity.Current.BeaconFeed, sightings);
                item.GetComponent().Update(new GameTime());
                // Returning null until the variable holds exactly the wanted value keeps Wait
                // polling through earlier values, such as ENTER while waiting for EXIT.
                return variables.TryGetValue(name, out var v) && v == value ? v : null;
            }) != null;
        }

        [Fact]
        public void GeofenceEnterThenExitSetTheFenceVariablesOnceEach()
        {
            var variables = new ConcurrentDictionary<string, string>();
            var sets = new ConcurrentQueue<string>();
            var geofence = Item("Geofence", Region(variables, sets), "NAME", "Gate",
                "FWIGEOFENCES", "[{\"Key\":\"GATE\",\"Latitude\":45.4642,\"Longitude\":9.19,\"MeterRadius\":80,\"ListenForEntry\":true,\"ListenForExit\":true}]");
            try
            {
                File.AppendAllText(HostActivity.Current.LocationFeed, "gps 45.4643 9.1901 accuracy=5\ngps 45.4644 9.1902 accuracy=4\n");
                Assert.True(WaitFor(geofence, variables, "_LASTGEOFENCE_TYPE", "ENTER"));
                // 45.4700 lies about 640 m north of the fence centre, well past its 80 m radius.
                File.AppendAllText(HostActivity.Current.LocationFeed, "gps 45.4700 9.19 accuracy=5\ngps 45.4710 9.19 accuracy=4\n");
                Assert.True(WaitFor(geofence, variables, "_LASTGEOFENCE_TYPE", "EXIT"));
                // Twenty more updates give the item a chance to set the variables again. The
                // assertion then requires exactly one key and type pair for each transition, in
                // order.
                for (int i = 0; i < 20; i++)
                    geofence.GetComponent().Update(new GameTime());
                Assert.Equal(new[] { "_LASTGEOFENCE_KEY=GATE", "_LASTGEOFENCE_TYPE=ENTER", "_LASTGEOFENCE_KEY=GATE", "_LASTGEOFENCE_TYPE=EXIT" },
                    sets.Where(v => v.StartsWith("_LASTGEOFENCE_")));
            }
            finally
            {
                geofence.Dispose();
            }
        }

        [Fact]
        public void BeaconRegionIdWithACommaReachesItsVariableWhole()
        {
            var variables = new ConcurrentDictionary<string, string>();
            var beacon = Item("Beacon", Region(variables, null), "NAME", "Shop",
                "FWIBEACONREGIONS", "[{\"UniqueId\":\"SHOP,FRONT\",\"Id1\":\"a1b2c3d4-0000-4000-8000-000000000003\"}]",
                "FWISTARTMONITORINGONBEACONSERVICECONNECT", "true");
            try
            {
                // The region id contains a comma and the variable must hold the whole id, so
                // nothing between the JSON and the variable may split on it.
                Assert.True(WaitFor(beacon, variables, "_LASTBEACONING_REGION_UNIQUEID", "SHOP,FRONT", "a1b2c3d4-0000-4000-8000-000000000003 3 1 2.5\n"));
            }
            finally
            {
                beacon.Dispose();
            }
        }

        [Fact]
        public void RangingSetsEachRegionsClosestBeacon()
        {
            var variables = new ConcurrentDictionary<string, string>();
            var sets = new ConcurrentQueue<string>();
            var beacon = Item("Beacon", Region(variables, sets), "NAME", "Aisles",
                "FWIBEACONREGIONS", "[{\"UniqueId\":\"front\",\"Id1\":\"a1b2c3d4-0000-4000-8000-000000000001\"},{\"UniqueId\":\"back\",\"Id1\":\"a1b2c3d4-0000-4000-8000-000000000002\"}]",
                "FWISTARTMONITORINGONBEACONSERVICECONNECT", "true", "FWISTARTRANGINGONENTERREGION", "true");
            // Region front has beacons at 4.5 and 1.5, and back at 3.5 and 6.5. Only the closest
            // of each, 1.5 and 3.5, is expected, under a name with the region id in upper case.
            string sightings = "a1b2c3d4-0000-4000-8000-000000000001 1 1 4.5\na1b2c3d4-0000-4000-8000-000000000001 1 2 1.5\n" +
                "a1b2c3d4-0000-4000-8000-000000000002 2 1 3.5\na1b2c3d4-0000-4000-8000-000000000002 2 2 6.5\n";
            try
            {
                Assert.True(WaitFor(beacon, variables, "_LASTBEACONING_UPDATETYPE", "MONITOR", sightings));
                Assert.True(WaitFor(beacon, variables, "_LASTBEACONING_RANGE_FRONT", "1.5", sightings));
                Assert.True(WaitFor(beacon, variables, "_LASTBEACONING_RANGE_BACK", "3.5", sightings));
                // Checked over every set in the queue, not just the final values, so a farther
                // distance set even once fails the test.
                Assert.DoesNotContain(sets, v => v.EndsWith("=4.5") || v.EndsWith("=6.5"));
            }
            finally
            {
                beacon.Dispose();
            }
        }

        [Fact]
        public void LocationFixAndProviderStatusSetThePlayersGpsVariables()
        {
            var variables = new ConcurrentDictionary<string, string>();
            var location = Item("Location", Region(variables, null), "NAME", "Here", "FWIMINTIMEINTERVALMS", "1000");
            try
            {
                // "network disabled" is a provider status line, and the Wi-Fi status variable is
                // expected to read UNAVAILABLE for it.
                File.AppendAllText(HostActivity.Current.LocationFeed, "gps 40.4168 -3.7038 speed=1.5\nnetwork disabled\n");
                Assert.NotNull(HostActivity.Wait(() => variables.TryGetValue("_LASTGPS_LONGITUDE", out var lon) && lon == "-3.7038" ? lon : null));
                Assert.Equal("40.4168", variables["_LASTGPS_LATITUDE"]);
                // Waits for the status variable to exist at all before its value is checked.
                Assert.NotNull(HostActivity.Wait(() => variables.TryGetValue("_LASTGPS_STATUS_WIFI", out var status) ? status : null));
                Assert.Equal("UNAVAILABLE", variables["_LASTGPS_STATUS_WIFI"]);
            }
            finally
            {
                // Writing "network enabled" in finally restores the provider status in the shared
                // feed, so later tests do not start with it disabled.
                File.AppendAllText(HostActivity.Current.LocationFeed, "network enabled\n");
                location.Dispose();
            }
        }
    }
}
