using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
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
using RENRORIX.Tests.Part007;
using RENRORIX.Tests.Part017;
using Signage.Regions;
using Signage.Templates;
using Xunit;
using ZalvaTro.Contracts.Players;

namespace RENRORIX.Tests.Part008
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
        private readonly Dictionary<string, Type> _Types = new Dictionary<string, Type>();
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
            local.AddService(typeof(IMCPSystemEventNotify), events);
            global.AddService(typeof(IMCPSystemEventNotify), events);
            global.AddService(typeof(IDataStore), store);
            _Notify = Fake.Of<IContentItemNotify>((m, a) =>
            {
                if (m == "NotifyCommand")
                    _Commands.Enqueue((IScriptEngineCommand)a[0]);
                return null;
            });
            _Engine = new RENRORIXGameEngine(store, null, _Graphics.Services, local, global, _Graphics.Window);
            _Engine.SetupEngine(_Graphics.Device, _Graphics.Services, new CommonShared.Display(), 640, 360, null, typeof(LocationItemTests).Assembly);
            local.AddService(typeof(IContentItemDepot), Fake.Of<IContentItemDepot>((m, a) =>
            {
                if (m == "RegisterContentItem")
                    _Types[(string)a[0]] = (Type)a[1];
                return null;
            }));
            _Plugin.Initialize(Fake.Of<IPluginServices>((m, a) => m switch
            {
                "get_RalvaLorcreen" => _Engine.MainAppScreen,
                "get_RENRORIXGameEngine" => _Engine,
                "get_LocalContentManager" => _Engine.GlobalContentMgr,
                "get_LocalServiceContainer" => local,
                "get_GlobalServiceContainer" => global,
                _ => null
            }));
        }

        public void Dispose()
        {
            _Graphics.Services.RemoveService(typeof(IMCPGameEngine));
        }

        private IContentItem Item(string type, IContentItem parent, params string[] attributes)
        {
            var item = (IContentItem)Activator.CreateInstance(_Types[type], _Engine.MainAppScreen, parent, _Notify, _Plugin.LocalContentManager);
            var list = new ConcurrentDictionary<string, IScriptAttribute>();
            for (int i = 0; i < attributes.Length; i += 2)
                list[attributes[i]] = new ScriptAttribute { Value = attributes[i + 1] };
            item.Initialize(list);
            return item;
        }

        private static string ClickBehaviors(string contentId)
        {
            var behaviors = new BehaviorSerializingHelper();
            behaviors.InnerContent.Add(new PlayContentClickBehavior { Address = new ContentAddress { TemplateId = "T", RegionId = "R", ContentId = contentId } });
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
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
                item.GetComponent().Update(new GameTime());
                IScriptEngineCommand command;
                return _Commands.TryDequeue(out command) ? command : null;
            });
        }

        [Fact]
        public void GeofenceEnterAndExitAndABeaconInItsRegionRunTheItemsClickBehaviors()
        {
            var geofence = Item("Geofence", null, "NAME", "Fence", "CLICKBEHAVIORS", ClickBehaviors("Welcome"),
                "FWIGEOFENCES", "[{\"Key\":\"DOOR\",\"Latitude\":52.3731,\"Longitude\":4.8926,\"MeterRadius\":60,\"ListenForEntry\":true,\"ListenForExit\":true}]");
            File.AppendAllText(HostActivity.Current.LocationFeed, "gps 52.3733 4.8929 accuracy=5\n");
            Assert.Equal("Welcome", Assert.IsType<PlayRegionContentCommand>(Next(geofence)).ContentName);
            File.AppendAllText(HostActivity.Current.LocationFeed, "gps 52.3800 4.8926 accuracy=5\n");
            Assert.IsType<PlayRegionContentCommand>(Next(geofence));
            geofence.Dispose();

            var beacon = Item("Beacon", null, "NAME", "Beacons", "CLICKBEHAVIORS", ClickBehaviors("Offer"),
                "FWIBEACONREGIONS", "[{\"UniqueId\":\"shop floor\",\"Id1\":\"e2c56db5-dffb-48d2-b060-d0f5a71096e0\"}]",
                "FWISTARTMONITORINGONBEACONSERVICECONNECT", "true");
            File.AppendAllText(HostActivity.Current.BeaconFeed, "e2c56db5-dffb-48d2-b060-d0f5a71096e0 4 2 1.2\n");
            Assert.Equal("Offer", Assert.IsType<PlayRegionContentCommand>(Next(beacon)).ContentName);
            beacon.Dispose();
        }

        [Fact]
        public void LocationFixAndProviderStatusSetThePlayersGpsVariables()
        {
            var variables = new ConcurrentDictionary<string, string>();
            var playlist = new PlaylistScriptHandler(Fake.Of<IPlaylistPlayer>((m, a) =>
            {
                if (m == "SetVariable")
                    variables[(string)a[0]] = (string)a[1];
                return true;
            }), null);
            var template = new TemplateScriptHandler(playlist, Fake.Of<ITemplatePlayer>((m, a) => m == "get_FriendlyName" ? "T" : null));
            var region = new RegionScriptHandler(template, Fake.Of<IRegionPlayer>((m, a) => m == "get_FriendlyName" ? "R" : null));
            var parent = Fake.Of<IContentItem>((m, a) => m switch
            {
                "get_ScriptHandler" => region,
                "get_RENRORIXGameEngineInterface" => _Engine,
                _ => null
            });

            var location = Item("Location", parent, "NAME", "Here", "FWIMINTIMEINTERVALMS", "1000");
            try
            {
                File.AppendAllText(HostActivity.Current.LocationFeed, "gps 40.4168 -3.7038 speed=1.5\nnetwork disabled\n");
                Assert.NotNull(HostActivity.Wait(() => variables.TryGetValue("_LASTGPS_LONGITUDE", out var lon) && lon == "-3.7038" ? lon : null));
                Assert.Equal("40.4168", variables["_LASTGPS_LATITUDE"]);
                Assert.NotNull(HostActivity.Wait(() => variables.TryGetValue("_LASTGPS_STATUS_WIFI", out var status) ? status : null));
                Assert.Equal("UNAVAILABLE", variables["_LASTGPS_STATUS_WIFI"]);
            }
            finally
            {
                File.AppendAllText(HostActivity.Current.LocationFeed, "network enabled\n");
                location.Dispose();
            }
        }
    }
}
