using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using ContentManager.DataModel;
using log4net;
using LocationServices;
using Microsoft.Xna.Framework;
using RENRORIX.Contracts;
using RENRORIX.ScriptEngineLib;
using RENRORIX.ScriptEngineLib.Commands;
using RENRORIX.Tests.GameContent;
using RENRORIX.Tests.Part007;
using RENRORIX.Tests.Part017;
using Xunit;

namespace RENRORIX.Tests.Part008
{
    [Collection("Graphics")]
    public class LocationItemTests
    {
        private readonly GraphicsFixture _Graphics;

        public LocationItemTests(GraphicsFixture graphics)
        {
            _Graphics = graphics;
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
        private static IScriptEngineCommand Next(IMCPGameComponent component, ConcurrentQueue<IScriptEngineCommand> commands)
        {
            return HostActivity.Wait(() =>
            {
                component.Update(new GameTime());
                IScriptEngineCommand command;
                return commands.TryDequeue(out command) ? command : null;
            });
        }

        [Fact]
        public void PluginItemsRunTheirClickBehaviorsOnGeofenceEnterAndExitAndOnABeaconInTheirRegion()
        {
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
            var engine = new RENRORIXGameEngine(store, null, _Graphics.Services, local, global, _Graphics.Window);
            var commands = new ConcurrentQueue<IScriptEngineCommand>();
            var notify = Fake.Of<IContentItemNotify>((m, a) =>
            {
                if (m == "NotifyCommand")
                    commands.Enqueue((IScriptEngineCommand)a[0]);
                return null;
            });
            try
            {
                engine.SetupEngine(_Graphics.Device, _Graphics.Services, new CommonShared.Display(), 640, 360, null, typeof(LocationItemTests).Assembly);
                var types = new Dictionary<string, Type>();
                local.AddService(typeof(IContentItemDepot), Fake.Of<IContentItemDepot>((m, a) =>
                {
                    if (m == "RegisterContentItem")
                        types[(string)a[0]] = (Type)a[1];
                    return null;
                }));
                var plugin = new GameInterface();
                plugin.Initialize(Fake.Of<IPluginServices>((m, a) => m switch
                {
                    "get_RalvaLorcreen" => engine.MainAppScreen,
                    "get_RENRORIXGameEngine" => engine,
                    "get_LocalContentManager" => engine.GlobalContentMgr,
                    "get_LocalServiceContainer" => local,
                    "get_GlobalServiceContainer" => global,
                    _ => null
                }));

                var geofence = (IContentItem)Activator.CreateInstance(types["Geofence"], engine.MainAppScreen, null, notify, plugin.LocalContentManager);
                geofence.Initialize(new ConcurrentDictionary<string, IScriptAttribute>
                {
                    ["NAME"] = new ScriptAttribute { Value = "Fence" },
                    ["FWIGEOFENCES"] = new ScriptAttribute { Value = "[{\"Key\":\"DOOR\",\"Latitude\":52.3731,\"Longitude\":4.8926,\"MeterRadius\":60,\"ListenForEntry\":true,\"ListenForExit\":true}]" },
                    ["CLICKBEHAVIORS"] = new ScriptAttribute { Value = ClickBehaviors("Welcome") },
                });
                File.AppendAllText(HostActivity.Current.LocationFeed, "gps 52.3733 4.8929 accuracy=5\n");
                var enter = Assert.IsType<PlayRegionContentCommand>(Next(geofence.GetComponent(), commands));
                Assert.Equal("Welcome", enter.ContentName);
                File.AppendAllText(HostActivity.Current.LocationFeed, "gps 52.3800 4.8926 accuracy=5\n");
                Assert.IsType<PlayRegionContentCommand>(Next(geofence.GetComponent(), commands));
                geofence.Dispose();

                var beacon = (IContentItem)Activator.CreateInstance(types["Beacon"], engine.MainAppScreen, null, notify, plugin.LocalContentManager);
                beacon.Initialize(new ConcurrentDictionary<string, IScriptAttribute>
                {
                    ["NAME"] = new ScriptAttribute { Value = "Beacons" },
                    ["FWIBEACONREGIONS"] = new ScriptAttribute { Value = "[{\"UniqueId\":\"shop floor\",\"Id1\":\"e2c56db5-dffb-48d2-b060-d0f5a71096e0\"}]" },
                    ["FWISTARTMONITORINGONBEACONSERVICECONNECT"] = new ScriptAttribute { Value = "true" },
                    ["CLICKBEHAVIORS"] = new ScriptAttribute { Value = ClickBehaviors("Offer") },
                });
                File.AppendAllText(HostActivity.Current.BeaconFeed, "e2c56db5-dffb-48d2-b060-d0f5a71096e0 4 2 1.2\n");
                var offer = Assert.IsType<PlayRegionContentCommand>(Next(beacon.GetComponent(), commands));
                Assert.Equal("Offer", offer.ContentName);
                beacon.Dispose();
            }
            finally
            {
                _Graphics.Services.RemoveService(typeof(IMCPGameEngine));
            }
        }
    }
}
