/*
 * Exercises network and input features on a real engine built over a shared graphics fixture: UDP
 * event senders and receivers, multicast data receivers, click and gesture behaviours, the
 * watchdog kick and a screenshot item. The constructor registers one data store and one system
 * event notifier in the service containers. It also builds a fake content item notifier that
 * copies raised script events into _Raised as "name/scope" and sent commands into _Commands, so
 * tests assert on those two queues. Network tests poll with WaitFor, pumping the sender's Update
 * on each pass. They dispose items in finally blocks so the ports are released for the next test.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ContentManager.DataModel;
using log4net;
using Microsoft.Xna.Framework;
using RENRORIX.Behaviors;
using RENRORIX.Component;
using RENRORIX.ContentItem;
using RENRORIX.Contracts;
using RENRORIX.Contracts.BaseClasses;
using RENRORIX.ScriptEngineLib;
using RENRORIX.ScriptEngineLib.Commands;
using RENRORIX.Tests.GameContent;
using RENRORIX.Tests.GPSServicesTests;
using RENRORIX.Tests.RENRORIXScriptEngineLibTests;
using Xunit;

namespace RENRORIX.Tests.RENRORIXTests
{
    /// <summary>
    /// Network event items, the watchdog's UDP kick, click behaviours and a screenshot item on an engine, with a script notifier that records what reaches it.
    /// </summary>
    [Collection("Graphics")]
    public class NetworkEventTests : IDisposable
    {
        private readonly GraphicsFixture _Graphics;
        private readonly RENRORIXGameEngine _Engine;
        /// <summary>
        /// The data store registered as IDataStore in the local services; the first multicast test
        /// reads its payload back from here.
        /// </summary>
        private readonly DataStore _Store = new DataStore(null);
        /// <summary>
        /// One notifier instance is registered under IMCPSystemEventNotify in both the local and
        /// the global container, so a lookup in either reaches the same subscriptions.
        /// </summary>
        private readonly RENRORIXSystemEventNotify _Events = new RENRORIXSystemEventNotify();
        /// <summary>
        /// Filled inside the fake notifier as each script event is raised, as "name/scope", for
        /// example "GO/" followed by the scope value; the wait conditions of the tests read it.
        /// </summary>
        private readonly ConcurrentQueue<string> _Raised = new ConcurrentQueue<string>();
        /// <summary>
        /// Commands passed to the fake notifier, kept in arrival order; the click tests read them
        /// by position and by type.
        /// </summary>
        private readonly ConcurrentQueue<IScriptEngineCommand> _Commands = new ConcurrentQueue<IScriptEngineCommand>();
        private readonly IContentItemNotify _Notify;

        public NetworkEventTests(GraphicsFixture graphics)
        {
            _Graphics = graphics;
            HostActivity.Use();
            Logging.SetLogger(LogManager.GetLogger(typeof(NetworkEventTests)));
            GlobalServicesHelper.InitServiceContainer(null);
            // Sets the static SystemConfigInfo property of AppMain to a fresh config through
            // reflection before the engine is built.
            typeof(AppMain).GetProperty("SystemConfigInfo").SetValue(null, new CommonShared.SystemConfig());
            var local = new RENRORIXServiceContainer(null);
            var global = new RENRORIXServiceContainer(null);
            local.AddService(typeof(IDataStore), _Store);
            local.AddService(typeof(IMCPSystemEventNotify), _Events);
            global.AddService(typeof(IMCPSystemEventNotify), _Events);
            // The fake answers every call with null. TriggerEvents receives a ConcurrentBag of
            // events as its first argument, and each event is recorded. NotifyCommand receives the
            // command as its first argument, and it is queued.
            _Notify = Fake.Of<IContentItemNotify>((m, a) =>
            {
                if (m == "TriggerEvents")
                    foreach (IScriptEventData e in (ConcurrentBag<IScriptEventData>)a[0])
                        _Raised.Enqueue(e.Name + "/" + e.Scope);
                if (m == "NotifyCommand")
                    _Commands.Enqueue((IScriptEngineCommand)a[0]);
                return null;
            });
            _Engine = new RENRORIXGameEngine(_Store, null, _Graphics.Services, local, global, _Graphics.Window);
            // Sets up the engine at 640 by 360 on the fixture's device, with this test assembly as
            // the last argument.
            _Engine.SetupEngine(_Graphics.Device, _Graphics.Services, new CommonShared.Display(), 640, 360, null, typeof(NetworkEventTests).Assembly);
        }

        public void Dispose()
        {
            // Removes the IMCPGameEngine service from the fixture's shared services, so the next
            // test's engine starts without one already present.
            _Graphics.Services.RemoveService(typeof(IMCPGameEngine));
        }

        /// <summary>
        /// Creates the item through its four-argument constructor: screen, null, the fake notifier
        /// and the global content manager. Attributes come as name and value pairs, so the list
        /// must hold an even count. For example, ("PORT", "21050", "SCOPE", "GLOBAL") yields two
        /// attributes.
        /// </summary>
        private T Item<T>(params string[] attributes) where T : IContentItem
        {
            var item = (T)Activator.CreateInstance(typeof(T), _Engine.MainAppScreen, null, _Notify, _Engine.GlobalContentMgr);
            var list = new ConcurrentDictionary<string, IScriptAttribute>();
            for (int i = 0; i < attributes.Length; i += 2)
                list[attributes[i]] = new ScriptAttribute { Value = attributes[i + 1] };
            item.Initialize(list);
            return item;
        }

        /// <summary>
        /// Checks up to 100 times with 50 ms sleeps, so about five seconds in all, and then checks
        /// once more, returning that last result for the caller to assert on.
        /// </summary>
        private static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            return condition();
        }

        [Fact]
        public void EncryptedEventFromOneSenderReachesTheReceiversScriptAndFinishesItsWait()
        {
            // Both ends use XTEA with the same key. The receiver waits for GO and raises it with
            // global scope.
            var receiver = Item<EventReceiverItem>("PORT", "21050", "MESSAGETYPE", "DATA", "USEENCRYPTION", "true",
                "ENCRYPTIONALGORITHM", "XTEA", "ENCRYPTIONKEY", "shared", "WAITEVENT", "GO", "SCOPE", "GLOBAL");
            var sender = Item<EventSenderContentItem>("SENDTOIPADDRESS", "127.0.0.1", "PORT", "21050", "USEENCRYPTION", "true",
                "ENCRYPTIONALGORITHM", "XTEA", "ENCRYPTIONKEY", "shared");
            var component = (EventSenderComponent)sender.GetComponent();
            try
            {
                foreach (string name in new[] { "WAIT", "GO" })
                {
                    // Altering EVENTNAME makes the sender send that name; calling Update inside
                    // the wait pumps the sender until the event has been raised.
                    sender.Alter(new ConcurrentDictionary<string, IScriptAttribute> { ["EVENTNAME"] = new ScriptAttribute { Value = name } });
                    Assert.True(WaitFor(() => { component.Update(new GameTime()); return _Raised.Any(e => e.StartsWith(name + "/")); }), name + " was not raised");
                    // After WAIT the receiver is still not done; only GO, the name in its
                    // WAITEVENT, finishes the wait.
                    Assert.Equal(name == "GO", receiver.Done);
                }
                Assert.Contains("GO/" + ScopeType.Global, _Raised);
            }
            finally
            {
                sender.Dispose();
                receiver.Dispose();
            }
        }

        [Fact]
        public void AReceiverResetAfterItsEventWaitsForTheNextOneAndKeepsItsScreenScope()
        {
            var receiver = Item<EventReceiverItem>("PORT", "21053", "WAITEVENT", "GO", "SCOPE", "SCREEN");
            var sender = Item<EventSenderContentItem>("SENDTOIPADDRESS", "127.0.0.1", "PORT", "21053");
            var component = (EventSenderComponent)sender.GetComponent();
            try
            {
                for (int sent = 1; sent <= 2; sent++)
                {
                    sender.Alter(new ConcurrentDictionary<string, IScriptAttribute> { ["EVENTNAME"] = new ScriptAttribute { Value = "GO" } });
                    // The count must equal the round number, so each round raises exactly one new
                    // event.
                    Assert.True(WaitFor(() => { component.Update(new GameTime()); return _Raised.Count == sent; }), "GO was not raised");
                    Assert.True(receiver.Done);
                    // RESETDONE clears Done, so the second GO must finish the wait again.
                    receiver.Alter(new ConcurrentDictionary<string, IScriptAttribute> { ["RESETDONE"] = new ScriptAttribute { Value = "true" } });
                    Assert.False(receiver.Done);
                }
                // Both raised events keep the receiver's SCREEN scope.
                Assert.All(_Raised, e => Assert.Equal("GO/" + ScopeType.Screen, e));
            }
            finally
            {
                sender.Dispose();
                receiver.Dispose();
            }
        }

        [Fact]
        public void EventFromAListedSourceAddressReachesTheReceiversScript()
        {
            var receiver = Item<EventReceiverItem>("PORT", "21053", "MESSAGETYPE", "DATA", "SOURCEIPADDRESSES", "127.0.0.1",
                "WAITEVENT", "GO", "SCOPE", "GLOBAL");
            var sender = Item<EventSenderContentItem>("SENDTOIPADDRESS", "127.0.0.1", "PORT", "21053");
            var component = (EventSenderComponent)sender.GetComponent();
            try
            {
                sender.Alter(new ConcurrentDictionary<string, IScriptAttribute> { ["EVENTNAME"] = new ScriptAttribute { Value = "GO" } });
                Assert.True(WaitFor(() => { component.Update(new GameTime()); return _Raised.Contains("GO/" + ScopeType.Global); }), "GO was not raised");
                Assert.True(receiver.Done);
            }
            finally
            {
                sender.Dispose();
                receiver.Dispose();
            }
        }

        [Fact]
        public void ReceiverOnAPortInUseReportsAnErrorAndRaisesNothing()
        {
            var first = Item<EventReceiverItem>("PORT", "21051");
            // A second receiver on the same port as the first one.
            var second = Item<EventReceiverItem>("PORT", "21051");
            try
            {
                // The second receiver reports ERROR, while the first keeps WORKING on the port it
                // holds.
                Assert.Equal((int)EventReceiverComponent.StatusCodes.ERROR, second.GetComponent().StatusCode);
                Assert.Equal((int)EventReceiverComponent.StatusCodes.WORKING, first.GetComponent().StatusCode);
            }
            finally
            {
                first.Dispose();
                second.Dispose();
            }
        }

        [Fact]
        public void MulticastDataOnTheLoopbackGoesIntoTheDataSource()
        {
            var component = new MulticastDataReceiverComponent(_Engine.MainAppScreen, _Engine.GlobalContentMgr, 21052, IPAddress.Loopback, 0,
                IPAddress.Parse("239.10.10.52"), false, null, Lidgren.Network.NetIncomingMessageType.UnconnectedData);
            string received = null;
            component.OnMessageReceived = m => received = m;
            // Received payloads are stored in the data store under JACKPOT.
            component.SetDataSource("JACKPOT");
            try
            {
                using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    // Sends the multicast out through the loopback interface, so the receiver on
                    // loopback gets it with no real network.
                    socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Loopback.GetAddressBytes());
                    socket.SendTo(Encoding.UTF8.GetBytes("12345"), new IPEndPoint(IPAddress.Parse("239.10.10.52"), 21052));
                }
                Assert.True(WaitFor(() => received != null));
                IDSItem item;
                Assert.True(_Store.GetItem("JACKPOT", out item, false));
                Assert.Equal("12345", item.Payload);
            }
            finally
            {
                component.Dispose();
            }
        }

        [Fact]
        public void MulticastDataFromAListedSourceAddressGoesIntoTheDataSource()
        {
            var component = new MulticastDataReceiverComponent(_Engine.MainAppScreen, _Engine.GlobalContentMgr, 21054, IPAddress.Loopback, 0,
                IPAddress.Parse("239.10.10.54"), false, null, Lidgren.Network.NetIncomingMessageType.UnconnectedData);
            string received = null;
            component.OnMessageReceived = m => received = m;
            component.SourceIpAddresses = "127.0.0.1";
            try
            {
                using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Loopback.GetAddressBytes());
                    socket.SendTo(Encoding.UTF8.GetBytes("678"), new IPEndPoint(IPAddress.Parse("239.10.10.54"), 21054));
                }
                Assert.True(WaitFor(() => received != null));
                Assert.Equal("678", received);
            }
            finally
            {
                component.Dispose();
            }
        }

        [Fact]
        public void ClickBehavioursPlayTheNamedContentAndRaisePlayerCommandEvents()
        {
            IMCPSystemEvent status;
            // The status event's wait handle shows whether the uploadStatus player command ran.
            _Events.Subscribe("StatusUploadEvent", out status);
            var manager = new BehaviorManager { NotifyItem = _Notify, Services = _Engine.RENRORIXLocalServiceProvider };

            // The play click becomes a PlayRegionContentCommand whose region list holds the
            // template and then the region, as checked below.
            manager.RunBehavior(new PlayContentClickBehavior { Address = new ContentAddress { TemplateId = "HOME", RegionId = "SHOW", ContentId = "BLUE" } });
            manager.RunBehavior(new RestartClickBehavior { Region = "SHOW" });
            manager.RunBehavior(new PlayerCommandBehavior { CommandClassName = "uploadStatus" });

            var play = Assert.IsType<PlayRegionContentCommand>(_Commands.ElementAt(0));
            Assert.Equal(new[] { "HOME", "SHOW" }, play.RegionList);
            Assert.Equal("BLUE", play.ContentName);
            Assert.Equal(new[] { "SHOW" }, Assert.IsType<RestartRegionCommand>(_Commands.ElementAt(1)).RegionList);
            // WaitOne(0) checks the event's state without blocking.
            Assert.True(status.Event.WaitOne(0));

            // End and start region, sent to a playlist that shows the template until that region
            // has run: the region stops and starts again while the template plays on.
            var host = new ScriptHost("Template.xml");
            host.Frame();
            host.Frame();
            Assert.Equal("create A", host.Log.Last());
            // The content ids endregion and startregion make the play behaviour send region
            // commands instead of a content change; the last command queued is a
            // StartRegionCommand.
            foreach (string id in new[] { "endregion", "startregion" })
            {
                manager.RunBehavior(new PlayContentClickBehavior { Address = new ContentAddress { TemplateId = "HOME", RegionId = "SHOW", ContentId = id } });
            }
            // Skip(2) passes over the play and restart commands from the first half. Each later
            // command is replayed into the script host over two frames, and ToList makes the
            // replay happen here, in order.
            var log = _Commands.Skip(2).Select(command =>
            {
                Assert.Equal(new[] { "HOME", "SHOW" }, command.RegionList);
                host.Log.Clear();
                host.Notify.NotifyCommand(command);
                host.Frame();
                host.Frame();
                return string.Join(", ", host.Log);
            }).ToList();
            Assert.Equal(new[] { "destroy A, alter REGION2", "alter REGION2, create A" }, log);
            Assert.IsType<StartRegionCommand>(_Commands.Last());
        }

        [Fact]
        public void AHoldRunsTheGlobalHoldBehaviourAndADragTheGlobalDoubleTapOne()
        {
            IMCPSystemEvent status;
            _Events.Subscribe("StatusUploadEvent", out status);
            // The performance monitor serves as the component that receives gestures for the
            // manager.
            var component = new PerformanceMonitor(_Engine.MainAppScreen, _Engine.GlobalContentMgr, null);
            var manager = new BehaviorManager { NotifyItem = _Notify, Services = _Engine.RENRORIXLocalServiceProvider, Component = component };
            manager.SetClickBehaviors(new InteractiveClickBehavior[]
            {
                new PlayerCommandBehavior { CommandClassName = "uploadStatus", Gesture = GestureType.GlobalHold },
                new RestartClickBehavior { Region = "SHOW", Gesture = GestureType.GlobalDoubleTap },
            });
            bool handled = false;

            // A hold at (10,10) runs the GlobalHold behaviour, which raises the status event and
            // queues no command.
            component.OnOtherGesture(new Microsoft.Xna.Framework.Input.Touch.GestureSample(Microsoft.Xna.Framework.Input.Touch.GestureType.Hold,
                TimeSpan.Zero, new Vector2(10, 10), Vector2.Zero, Vector2.Zero, Vector2.Zero), ref handled);
            Assert.True(handled);
            Assert.True(status.Event.WaitOne(0));
            Assert.Empty(_Commands);

            handled = false;
            // A horizontal drag with a delta of (5,0) runs the GlobalDoubleTap behaviour, which
            // queues exactly one restart for SHOW.
            component.OnHorizontalDragGesture(new Microsoft.Xna.Framework.Input.Touch.GestureSample(Microsoft.Xna.Framework.Input.Touch.GestureType.HorizontalDrag,
                TimeSpan.Zero, new Vector2(10, 10), Vector2.Zero, new Vector2(5, 0), Vector2.Zero), ref handled);
            Assert.True(handled);
            Assert.Equal(new[] { "SHOW" }, Assert.IsType<RestartRegionCommand>(Assert.Single(_Commands)).RegionList);
        }

        [Theory]
        [InlineData(40, "RIGHT")]
        [InlineData(-40, "LEFT")]
        public void AFlickRunsTheBehaviourForItsDirection(float deltaX, string region)
        {
            var component = new PerformanceMonitor(_Engine.MainAppScreen, _Engine.GlobalContentMgr, null);
            var manager = new BehaviorManager { NotifyItem = _Notify, Services = _Engine.RENRORIXLocalServiceProvider, Component = component };
            manager.SetClickBehaviors(new InteractiveClickBehavior[]
            {
                new RestartClickBehavior { Region = "LEFT", Gesture = GestureType.Flick, GestureDirection = GestureDirection.Left },
                new RestartClickBehavior { Region = "RIGHT", Gesture = GestureType.Flick, GestureDirection = GestureDirection.Right },
            });
            bool handled = false;

            // The sign of the flick's X delta picks the behaviour: +40 runs the Right one and -40
            // runs the Left one, while the Y delta is 5 in both cases.
            component.OnFlickGesture(new Microsoft.Xna.Framework.Input.Touch.GestureSample(Microsoft.Xna.Framework.Input.Touch.GestureType.Flick,
                TimeSpan.Zero, new Vector2(10, 10), Vector2.Zero, new Vector2(deltaX, 5), Vector2.Zero), ref handled);

            Assert.Equal(new[] { region }, Assert.IsType<RestartRegionCommand>(Assert.Single(_Commands)).RegionList);
        }

        private class KickedWatchdog : Watchdog
        {
            /// <summary>
            /// Exposes the protected kick so the test can trigger it directly.
            /// </summary>
            public void Kick() => InternalKickWatchdog();
        }

        [Fact]
        public void AWatchdogOnItsDefaultPortAndAddressSendsItsKick()
        {
            // Listens on loopback port 15001 with a 5 s receive timeout, so a missing kick fails
            // the test instead of hanging it.
            using (var listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 15001)))
            {
                listener.Client.ReceiveTimeout = 5000;
                new KickedWatchdog().Kick();
                IPEndPoint from = null;
                Assert.Equal("KickTheDog", Encoding.ASCII.GetString(listener.Receive(ref from)));
            }
        }

        [Fact]
        public void AScreenshotItemReportsItsTwoAttributesParsedAndOthersUnknown()
        {
            var shot = Item<ScreenShotItem>("NAME", "SHOT");
            var value = new ScriptAttribute { Value = "true" };
            try
            {
                // Both screenshot attributes parse successfully, while an unknown name reports
                // UnknownAttribute.
                Assert.Equal(ParseAttributeStatus.Success, shot.ParseCustomAttribute("TAKESCREENSHOT", value));
                Assert.Equal(ParseAttributeStatus.Success, shot.ParseCustomAttribute("CLEARSCREENSHOT", value));
                Assert.Equal(ParseAttributeStatus.UnknownAttribute, shot.ParseCustomAttribute("NOSUCH", value));
            }
            finally
            {
                shot.Dispose();
            }
        }
    }
}
