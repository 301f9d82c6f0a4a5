using System;
using DisplayPhilips;
using DisplayPhilips.Communication;
using RENRORIX.RENRORIXDownload.ZalvaTroScripting;
using RENRORIX.RenrorixDownload.ZalvaTroScripting.Handlers;
using Signage;
using Microsoft.Xna.Framework;
using RENRORIX.Contracts;
using Xunit;

namespace RENRORIX.Tests.DisplayPhilipsAndroidTests
{
    public class PhilipsPacketTests
    {
        [Fact]
        public void LedPacketsCarryTheColourAndTheXorChecksum()
        {
            Assert.Equal(new byte[] { 0x09, 0x01, 0x00, 0xF3, 0x01, 0xFF, 0x00, 0x00, 0x05 },
                PhilipsMessageCreation.CreateSetLedPkt(0xFF, 0x00, 0x00));
            Assert.Equal(new byte[] { 0x09, 0x01, 0x00, 0xF3, 0x01, 0x00, 0x00, 0x00, 0xFA },
                PhilipsMessageCreation.CreateSetLedPkt(0x00, 0x00, 0x00));
            Assert.Equal(new byte[] { 0x09, 0x01, 0x00, 0xF3, 0x00, 0xFF, 0xFF, 0xFF, 0x04 },
                PhilipsMessageCreation.CreateLedOffPkt());
        }
    }

    // One class, as the display's address is a process-wide setting.
    public class PhilipsDisplayTests
    {
        /// <summary>
        /// A started machine's first packet is the set-LED packet for black.
        /// </summary>
        private static readonly byte[] Black = PhilipsMessageCreation.CreateSetLedPkt(0, 0, 0);

        /// <summary>
        /// The system event notifier is registered before Init, and Start begins the sending loop
        /// that the listener receives.
        /// </summary>
        private static PhilipsStateMachine StartMachine()
        {
            var services = new RENRORIXServiceContainer(null);
            services.AddService(typeof(IMCPSystemEventNotify), new RENRORIXSystemEventNotify());
            var machine = new PhilipsStateMachine();
            machine.Init(services);
            machine.Start();
            return machine;
        }

        [Fact]
        public void RefusedRepliesAreRetriedAndAnAcceptedOneEndsTheSending()
        {
            // Disposing the listener frees the shared display address for the next test.
            using (var display = new DisplayListener())
            {
                PhilipsStateMachine machine = StartMachine();

                // A NACK and a reply whose length byte is wrong both fail, so the packet is sent again.
                Assert.Equal(Black, display.Receive(DisplayListener.Nack));
                Assert.Equal(Black, display.Receive(new byte[] { 0x05, 0x01, 0x00, 0x00, 0x06, 0x01 }));
                Assert.Equal(Black, display.Receive(DisplayListener.Ack));
                // After an ACK, nothing is resent within 1.2 s.
                Assert.Null(display.Receive(DisplayListener.Ack, 1200));

                machine.SetColor(Color.Red);
                Assert.Equal(PhilipsMessageCreation.CreateSetLedPkt(0xFF, 0, 0), display.Receive(DisplayListener.Ack));
                machine.TurnOff();
                Assert.Equal(PhilipsMessageCreation.CreateLedOffPkt(), display.Receive(DisplayListener.Ack));

                // Stop ends the loop, so later colours are not sent.
                machine.Stop();
                machine.SetColor(Color.Blue);
                Assert.Null(display.Receive(DisplayListener.Ack, 300));
            }
        }

        [Fact]
        public void ADisplayThatNeverAnswersIsSentToAgainAndStopStillEndsTheSender()
        {
            using (var display = new DisplayListener())
            {
                PhilipsStateMachine machine = StartMachine();
                // A null reply means the listener does not answer at all.
                Assert.Equal(Black, display.Receive(null));
                // The unanswered send times out and is retried a second later.
                Assert.Equal(Black, display.Receive(null, 8000));
                machine.Stop();
                // After Stop, no retry arrives within 1.5 s.
                Assert.Null(display.Receive(DisplayListener.Ack, 1500));
            }
        }

        [Fact]
        public void PluginStartRegistersLedControlAndScriptsDriveTheDisplay()
        {
            using (var display = new DisplayListener())
            {
                // A depot of its own: the shared instance holds other tests' handlers, and the first that accepts wins.
                var depot = (IExpandedScriptHandlerDepot)Activator.CreateInstance(typeof(ExpandedScriptHandlerDepot), true);
                var services = new RENRORIXServiceContainer(null);
                services.AddService(typeof(IMCPSystemEventNotify), new RENRORIXSystemEventNotify());
                services.AddService(typeof(IExpandedScriptHandlerDepot), depot);
                var plugin = new GameInterface();
                // Initialize starts the sender and registers LedControl in the depot passed in.
                plugin.Initialize(new PluginServices { GlobalServiceContainer = services });

                // The sender's first packet and the component's starting colour are both black.
                Assert.Equal(Black, display.Receive(DisplayListener.Ack));
                Assert.Equal(Black, display.Receive(DisplayListener.Ack));

                // The handler resolves Player.LedControl through this test's own depot.
                var handler = new PlaylistScriptHandler(null, depot);
                new ScriptExecutor("Player.LedControl.SetGroupColor(0, Red)", handler).Execute(null);
                Assert.Equal(PhilipsMessageCreation.CreateSetLedPkt(0xFF, 0, 0), display.Receive(DisplayListener.Ack));
                new ScriptExecutor("Player.LedControl.TurnOff()", handler).Execute(null);
                Assert.Equal(PhilipsMessageCreation.CreateLedOffPkt(), display.Receive(DisplayListener.Ack));

                // Only group 0 exists.
                new ScriptExecutor("Player.LedControl.SetGroupColor(1, Blue)", handler).Execute(null);
                Assert.Null(display.Receive(DisplayListener.Ack, 300));
                // Stop comes inside the using block, so the sender ends before the listener
                // closes.
                plugin.Stop();
            }
        }
    }
}
