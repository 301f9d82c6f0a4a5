/*
 * Drives the push-notification plug-in end to end inside a real game engine built on the shared
 * graphics fixture. The plug-in registers its item type with a depot, and the test builds that
 * type by reflection under a region parent and initializes it from script attributes.
 * Initialization must subscribe the listed topics with the registration service. A tapped message
 * raised through FCMService is acted on at the component's next Update, which sends
 * Player.SetVariable statements to the region's handler and the click behavior as one command to
 * the notify interface. Services answer through delegates keyed on the called member's name.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using CloudMessaging;
using ContentManager.DataModel;
using Contracts.Notifications;
using log4net;
using Microsoft.Xna.Framework;
using PushNotificationPluginAndroid;
using RENRORIX.Contracts;
using RENRORIX.ScriptEngineLib;
using RENRORIX.ScriptEngineLib.Commands;
using RENRORIX.Tests.GameContent;
using RENRORIX.Tests.RENRORIXScriptEngineLibTests;
using Xunit;

namespace RENRORIX.Tests.PushNotificationPluginAndroidTests
{
    /// <summary>
    /// Tests in the Graphics collection share one GraphicsFixture and do not run in parallel with
    /// each other, so the device and window are built once.
    /// </summary>
    [Collection("Graphics")]
    public class PushNotificationItemTests
    {
        private readonly GraphicsFixture _Graphics;

        public PushNotificationItemTests(GraphicsFixture graphics)
        {
            _Graphics = graphics;
        }

        /// <summary>
        /// Puts the one behavior in a BehaviorSerializingHelper and serializes it under a
        /// ClickBehaviors root with no XML declaration, which gives the text the CLICKBEHAVIORS
        /// attribute is set to; the writer is disposed before ToString so its buffered output
        /// reaches the StringWriter.
        /// </summary>
        private static string ClickBehaviors(InteractiveClickBehavior behavior)
        {
            var behaviors = new BehaviorSerializingHelper();
            behaviors.InnerContent.Add(behavior);
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                new XmlSerializer(typeof(BehaviorSerializingHelper), new XmlRootAttribute("ClickBehaviors")).Serialize(writer, behaviors);
            }
            return text.ToString();
        }

        [Fact]
        public void PluginItemSubscribesItsTopicsAndATappedNotificationRunsItsClickBehaviors()
        {
            Logging.SetLogger(LogManager.GetLogger(typeof(PushNotificationItemTests)));
            GlobalServicesHelper.InitServiceContainer(null);
            var global = new RENRORIXServiceContainer(null);
            var local = new RENRORIXServiceContainer(null);
            local.AddService(typeof(IMCPSystemEventNotify), new RENRORIXSystemEventNotify());
            List<string> subscribed = null;
            // Keeps the topic list passed to Subscribe and reports IsRunning as true; every other
            // call returns null.
            global.AddService(typeof(IPNRegistrationService), Fake.Of<IPNRegistrationService>((m, a) =>
            {
                if (m == "Subscribe")
                {
                    subscribed = (List<string>)a[0];
                }
                return m == "get_IsRunning" ? true : null;
            }));
            var engine = new RENRORIXGameEngine(new DataStore(null), null, _Graphics.Services, local, global, _Graphics.Window);
            var commands = new List<IScriptEngineCommand>();
            // Every command passed to NotifyCommand is kept, so the test can check that a tap
            // yields exactly one.
            var notify = Fake.Of<IContentItemNotify>((m, a) =>
            {
                if (m == "NotifyCommand")
                {
                    commands.Add((IScriptEngineCommand)a[0]);
                }
                return null;
            });
            try
            {
                engine.SetupEngine(_Graphics.Device, _Graphics.Services, new CommonShared.Display(), 640, 360, null, typeof(PushNotificationItemTests).Assembly);
                // The plug-in registers the item type, which the script's depot then builds.
                Type registered = null;
                // Keeps the type passed when PushNotification is registered with a screen-parent
                // constructor; any other call leaves registered as it was.
                local.AddService(typeof(IContentItemDepot), Fake.Of<IContentItemDepot>((m, a) => registered = m == "RegisterContentItem" && (string)a[0] == "PushNotification"
                    && (ContentItemConstructorType)a[2] == ContentItemConstructorType.WithScreenParent ? (Type)a[1] : registered));
                var plugin = new GameInterface();
                // The depot is added to local before this call, and registered is read only after
                // it.
                plugin.Initialize(Fake.Of<IPluginServices>((m, a) => m switch
                {
                    "get_GameScreen" => engine.MainAppScreen,
                    "get_RENRORIXGameEngine" => engine,
                    "get_LocalContentManager" => engine.GlobalContentMgr,
                    "get_LocalServiceContainer" => local,
                    _ => null
                }));
                // Under a region, whose handler takes the item's Player statements.
                var statements = new List<string>();
                // Each statement passed to Execute is kept as text for the variable checks below.
                var region = Fake.Of<ZalvaTro.Contracts.Players.IRegionScriptHandler>((m, a) =>
                {
                    if (m == "Execute")
                    {
                        statements.Add(a[0].ToString());
                    }
                    return null;
                });
                // The parent answers ScriptHandler with the region and the engine interface with
                // the engine; every other member returns null.
                var parent = Fake.Of<IContentItem>((m, a) => m == "get_ScriptHandler" ? region : m == "get_RENRORIXGameEngineInterface" ? engine : null);
                // Built through the constructor taking screen, parent, notify and content manager;
                // if the plug-in never registered the type, registered is null and CreateInstance
                // throws.
                var item = (PNContentItem)Activator.CreateInstance(registered, engine.MainAppScreen, parent, notify, plugin.LocalContentManager);
                // The topic list "News, Sport" must reach Subscribe as the two names without the
                // space, as the next assertion checks.
                item.Initialize(new ConcurrentDictionary<string, IScriptAttribute>
                {
                    ["NAME"] = new ScriptAttribute { Value = "Push" },
                    ["ENABLED"] = new ScriptAttribute { Value = "true" },
                    ["INITIALSUBSCRIPTIONLIST"] = new ScriptAttribute { Value = "News, Sport" },
                    ["TRIGGERTOUCHONNOTIFICATION"] = new ScriptAttribute { Value = "true" },
                    ["CLICKBEHAVIORS"] = new ScriptAttribute
                    {
                        Value = ClickBehaviors(new PlayContentClickBehavior { Address = new ContentAddress { TemplateId = "T", RegionId = "R", ContentId = "Offer" } })
                    },
                });
                Assert.Equal(new[] { "News", "Sport" }, subscribed);

                var component = (PNComponent)item.GetComponent();
                // An Update before any tap sends no command.
                component.Update(new GameTime());
                Assert.Empty(commands);

                // The data keys appear upper-cased in the variable names, and a value holding a
                // semicolon and spaces passes through whole.
                FCMService.TriggerOnClickEvent(new FCMNotification { Title = "Sale", Data = new Dictionary<string, string> { ["offer"] = "42", ["note"] = "Half price; today" } },
                    engine.RENRORIXSystemEventNotify, engine.LocalDataStore);
                // The tap is acted on only at this Update.
                component.Update(new GameTime());
                // The tapped message's fields and data become the script's variables.
                Assert.Contains("Player.SetVariable(_LASTPUSHNOTIFICATION_TITLE, Sale)", statements);
                Assert.Contains("Player.SetVariable(_LASTPUSHNOTIFICATION_OFFER, 42)", statements);
                Assert.Contains("Player.SetVariable(_LASTPUSHNOTIFICATION_NOTE, Half price; today)", statements);
                // The PlayContentClickBehavior becomes a PlayRegionContentCommand whose region
                // list is the template id then the region id.
                var play = Assert.IsType<PlayRegionContentCommand>(Assert.Single(commands));
                Assert.Equal(new[] { "T", "R" }, play.RegionList);
                Assert.Equal("Offer", play.ContentName);
                item.Dispose();
            }
            finally
            {
                // Runs even if setup throws, so later tests in the collection find the fixture's
                // services without the engine entry.
                _Graphics.Services.RemoveService(typeof(IMCPGameEngine));
            }
        }
    }
}
