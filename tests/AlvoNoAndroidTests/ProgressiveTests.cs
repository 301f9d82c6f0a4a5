/*
 * Tests of the AlvoNo progressive receiver on a 640x360 engine. Each test sends jackpot XML as a
 * UDP datagram to a multicast group through the loopback interface, then checks the data store,
 * where level A's meter appears as item "A". The constructor gives the engine a fresh DataStore
 * and one event notifier shared by its local and global containers. Dispose removes the engine's
 * registration from the shared Graphics services. The tests cover meter updates, the stale-feed
 * timeout, rebuilding a receiver after its last listener is removed, and freeing the port when the
 * factory is disposed.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AlvoNo;
using log4net;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using RENRORIX.Contracts;
using RENRORIX.Tests.GameContent;
using RENRORIX.Tests.GPSServicesTests;
using Xunit;

namespace RENRORIX.Tests.AlvoNoAndroidTests
{
    /// <summary>
    /// The progressive receiver on an engine, fed by jackpot packets multicast on the loopback interface.
    /// </summary>
    [Collection("Graphics")]
    public class ProgressiveTests : IDisposable
    {
        private readonly GraphicsFixture _Graphics;
        private readonly RENRORIXGameEngine _Engine;
        /// <summary>
        /// A new store for each test instance, so a meter found in it came from this test's
        /// packets.
        /// </summary>
        private readonly DataStore _Store = new DataStore(null);

        public ProgressiveTests(GraphicsFixture graphics)
        {
            _Graphics = graphics;
            HostActivity.Use();
            Logging.SetLogger(LogManager.GetLogger(typeof(ProgressiveTests)));
            GlobalServicesHelper.InitServiceContainer(null);
            var events = new RENRORIXSystemEventNotify();
            var local = new RENRORIXServiceContainer(null);
            var global = new RENRORIXServiceContainer(null);
            local.AddService(typeof(IDataStore), _Store);
            local.AddService(typeof(IMCPSystemEventNotify), events);
            // The same notifier sits in both containers, so events raised through either reach the
            // same subscribers.
            global.AddService(typeof(IMCPSystemEventNotify), events);
            _Engine = new RENRORIXGameEngine(_Store, null, _Graphics.Services, local, global, _Graphics.Window);
            _Engine.SetupEngine(_Graphics.Device, _Graphics.Services, new CommonShared.Display(), 640, 360, null, typeof(ProgressiveTests).Assembly);
        }

        public void Dispose()
        {
            _Graphics.Services.RemoveService(typeof(IMCPGameEngine));
        }

        private static void Send(int amount)
        {
            // One packet carries a single MeterUpdate for level A, with empty hit and clear lists.
            string xml = "<ProgressiveJackpots><MeterUpdates><MeterUpdate><Level>A</Level><Amount>" + amount +
                "</Amount></MeterUpdate></MeterUpdates><JackpotHits /><JackpotClears /></ProgressiveJackpots>";
            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                // Multicast leaves through the loopback interface, which is where the receivers
                // below listen.
                socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Loopback.GetAddressBytes());
                socket.SendTo(Encoding.UTF8.GetBytes(xml), new IPEndPoint(IPAddress.Parse("239.1.16.60"), 21660));
            }
        }

        private object Meter()
        {
            IDSItem item;
            // Gives the payload stored under "A", or null while no packet has been stored.
            return _Store.GetItem("A", out item, false) ? item.Payload : null;
        }

        private static bool WaitFor(Func<bool> condition)
        {
            // Checks at most 100 times, 50 ms apart, about 5 seconds in all, then returns the
            // condition's last value for the caller to assert.
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            return condition();
        }

        [Fact]
        public void JackpotPacketOfTheDefaultMessageTypeUpdatesTheMeterAndAStaleFeedTimesOut()
        {
            // The message type an item has when its script names none.
            var component = new ProgressiveReceiverComponent(_Engine.MainAppScreen, _Engine.GlobalContentMgr, 21660, IPAddress.Loopback, 0,
                IPAddress.Parse("239.1.16.60"), NetIncomingMessageType.RawPacket) { MulticastTimeout = 500 };
            try
            {
                // The test first waits for a stored meter, then checks its value.
                Send(1500);
                Assert.True(WaitFor(() => Meter() != null), "no packet");
                // The payload converts to the amount that was sent.
                Assert.Equal(1500u, Convert.ToUInt32(Meter()));

                Send(2500);
                // Each poll runs an Update before reading, until the meter shows the second
                // amount.
                Assert.True(WaitFor(() => { component.Update(new GameTime(TimeSpan.FromSeconds(1), TimeSpan.Zero)); return Convert.ToUInt32(Meter()) == 2500; }));

                // With no packet for longer than the timeout, the next freshness check zeroes the meter.
                Thread.Sleep(600);
                // After 600 ms of real time, longer than the 500 ms timeout, three updates at 5
                // seconds of game time must set the meter to 0.
                for (int i = 0; i < 3; i++)
                    component.Update(new GameTime(TimeSpan.FromSeconds(5), TimeSpan.Zero));
                Assert.Equal(0, Convert.ToInt32(Meter()));
            }
            finally
            {
                // Disposing the component frees the port for the other tests.
                component.Dispose();
            }
        }

        [Fact]
        public void AReceiverReleasedByItsLastUserIsMadeAgainWhenItsAddressIsAskedForOnceMore()
        {
            var factory = new ProgressiveComponentFactory(_Engine.MainAppScreen, _Engine.GlobalContentMgr);
            IPAddress group = IPAddress.Parse("239.1.16.60");
            factory.AddProgressiveComponent(21660, IPAddress.Loopback, 0, group, NetIncomingMessageType.RawPacket);
            // The listener id is the AppIdentifier of the receiver's config.
            string id = factory.ProgressiveComponent._Config.AppIdentifier;
            factory.RemoveListener(id);
            // Removing the only listener leaves the factory with no receivers.
            Assert.Equal(0, factory.Count);

            // Asking for the same address again must build a new receiver, which a packet then
            // reaches.
            factory.AddProgressiveComponent(21660, IPAddress.Loopback, 0, group, NetIncomingMessageType.RawPacket);
            try
            {
                Send(1500);
                Assert.True(WaitFor(() => Meter() != null), "no packet");
            }
            finally
            {
                // Releasing the new receiver frees the port.
                factory.RemoveListener(id);
            }
        }

        [Fact]
        public void DisposingTheFactoryClosesTheListenersOfItsReceivers()
        {
            var factory = new ProgressiveComponentFactory(_Engine.MainAppScreen, _Engine.GlobalContentMgr);
            factory.AddProgressiveComponent(21660, IPAddress.Loopback, 0, IPAddress.Parse("239.1.16.60"), NetIncomingMessageType.RawPacket);
            // Disposing the factory must close the listener that was just added.
            factory.Dispose();

            // The receiver's port is free again.
            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                // Bind throws a SocketException if the port is still held, so a bind that succeeds
                // shows the listener is closed.
                socket.Bind(new IPEndPoint(IPAddress.Any, 21660));
            }
        }
    }
}
