/*
 * Drives the script engine through a host that loads a script file, steps it frame by frame, and
 * logs every item create, alter and destroy in order. Most tests step a fixed number of frames, or
 * step until the engine reports the end of the script, and then compare the log. Commands are fed
 * to the host's notifier between frames. The SideOn flag and the millisecond argument to Frame
 * toggle a qualified region and let timed waits run out. The last test builds an action stack on
 * the host's region stack to check a single wait on its own.
 */
using RENRORIX.Contracts;
using RENRORIX.ScriptEngineLib;
using RENRORIX.ScriptEngineLib.Commands;
using RENRORIX.ScriptEngineLib.Instructions;
using RENRORIX.ScriptEngineLib.StatementStacks;
using Xunit;

namespace RENRORIX.Tests.RENRORIXScriptEngineLibTests
{
    public class ScriptEngineTests
    {
        [Fact]
        public void ScriptRunsItsBlocksRegionsAndEventsInOrderThenLoops()
        {
            var host = new ScriptHost("TwoRegions.xml");
            var result = ScriptRunResults.ScriptReady;
            // Capped at 100 frames, so a script that never ends fails the assertion below instead
            // of hanging the test.
            for (int frame = 0; frame < 100 && result != ScriptRunResults.EndOfScript; frame++)
            {
                result = host.Frame();
            }

            Assert.Equal(ScriptRunResults.EndOfScript, result);
            Assert.Equal(string.Join(", ", new[]
            {
                "create MAIN", "create BACK", "create SIDE", "alter SIDE",
                "create PIC", "create TICK", "destroy PIC", "alter BACK", "create GONE", "destroy GONE",
            }), string.Join(", ", host.Log));

            // The host restarts an ended script, which tears it down and runs CONSTRUCT again.
            host.Log.Clear();
            host.Engine.Reset();
            host.Frame();
            // After Reset, one frame destroys BACK, TICK, SIDE and MAIN before MAIN and BACK are
            // created again; entries after the first six are not checked.
            Assert.Equal("destroy BACK, destroy TICK, destroy SIDE, destroy MAIN, create MAIN, create BACK",
                string.Join(", ", host.Log.GetRange(0, 6)));
        }

        [Fact]
        public void ItemFailureRunsTheErrorBlock()
        {
            var host = new ScriptHost("ErrorBlock.xml");
            // Thirty frames gives the failing item time to fail and the ERROR block time to create
            // its item.
            for (int frame = 0; frame < 30; frame++)
            {
                host.Frame();
            }

            // An unknown item type is only logged; a failing item sends the region to its ERROR block.
            Assert.Equal(new[] { "create MAIN", "create BROKEN", "destroy BROKEN", "create SHOWN" }, host.Log.GetRange(0, 4));
            // SKIPPED must not appear anywhere in the thirty frames' log.
            Assert.DoesNotContain("create SKIPPED", host.Log);
        }

        [Fact]
        public void ScriptWithParseErrorIsNotLoaded()
        {
            var host = new ScriptHost("ParseError.xml");

            // The first frame already reports the parse error, and no item is ever created.
            Assert.Equal(ScriptRunResults.ParseError, host.Frame());
            Assert.Empty(host.Log);
        }

        [Fact]
        public void QualificationSwitchesRegionOffAndOn()
        {
            var host = new ScriptHost("Qualified.xml");
            host.Frame();
            Assert.Contains("create TICK", host.Log);

            host.Log.Clear();
            host.SideOn = false;
            // One frame of 20001 ms followed by a normal frame is enough for the new qualification
            // to take effect; after that the only log entry is TICK's destruction.
            host.Frame(20001);
            host.Frame();
            Assert.Equal(new[] { "destroy TICK" }, host.Log);

            host.Log.Clear();
            host.SideOn = true;
            host.Frame(20001);
            host.Frame();
            // Switching the flag back on recreates TICK the same way, with nothing else logged.
            Assert.Equal(new[] { "create TICK" }, host.Log);
        }
    
        [Fact]
        public void RegionCommandsFromOutsideSteerTheRegionsContent()
        {
            var host = new ScriptHost("Commands.xml");
            host.Frame();
            host.Frame();
            // ^1 is the last log entry: after two frames the PLAY region shows its first content,
            // C1.
            Assert.Equal("create C1", host.Log[^1]);

            // Commands are routed by the region's FORMATGUID from an item of the main region.
            string Send(IScriptEngineCommand command)
            {
                // Clears the log, hands the command to the host's notifier and steps two frames so
                // the command is applied, then returns what those frames logged.
                host.Log.Clear();
                host.Notify.NotifyCommand(command);
                host.Frame();
                host.Frame();
                return string.Join(", ", host.Log);
            }

            var play = new[] { "PLAY" };
            // In each content change the new content is created before the old one is destroyed.
            // The sequence goes C1 to C2, back to C1, then to C3 by name.
            Assert.Equal("create C2, destroy C1", Send(new AdvanceRegionContentCommand { RegionList = play, CanWrap = true }));
            Assert.Equal("create C1, destroy C2", Send(new RewindRegionContentCommand { RegionList = play, CanWrap = true }));
            Assert.Equal("create C3, destroy C1", Send(new PlayRegionContentCommand { RegionList = play, ContentName = "C3" }));
            // Stop destroys the current content and alters the region. Start alters the region
            // again and begins from C1. Restart does both in one command, so its log joins the
            // two.
            Assert.Equal("destroy C3, alter PLAY", Send(new StopRegionCommand { RegionList = play }));
            Assert.Equal("alter PLAY, create C1", Send(new StartRegionCommand { RegionList = play }));
            Assert.Equal("create C2, destroy C1", Send(new AdvanceRegionContentCommand { RegionList = play, CanWrap = true }));
            Assert.Equal("destroy C2, alter PLAY, alter PLAY, create C1", Send(new RestartRegionCommand { RegionList = play }));
        }
    
        [Fact]
        public void RegionDoneLoopDurationEventPriorityGotoAndEdge()
        {
            var host = new ScriptHost("Events.xml");
            // Forty frames cover every wait, loop duration and event in the script; the whole log
            // is compared in order.
            for (int frame = 0; frame < 40; frame++)
            {
                host.Frame();
            }

            // REGIONDONE ends the wait on the side region; the loop runs for its duration; a
            // higher priority event takes over, a lower one and a threshold event already running
            // are ignored, GOTO skips the rest of its block and an EDGE event restarts its block.
            Assert.Equal(string.Join(", ", new[]
            {
                "create MAIN", "create SIDE", "alter SIDE", "create SHOWN",
                "create TICK", "destroy TICK", "create TICK", "destroy TICK", "create TICK", "destroy TICK",
                "destroy SHOWN", "destroy SIDE", "create LOW", "destroy LOW", "create HIGH", "destroy HIGH",
                "create LAST", "destroy LAST", "create LAST", "destroy LAST", "create LAST",
            }), string.Join(", ", host.Log));
        }

        [Fact]
        public void AnInstructionWithSubElementsButNoAttributesKeepsTheInstructionsAfterIt()
        {
            var host = new ScriptHost("SubElements.xml");
            // One frame creates MAIN, BACK and SHOWN, so the instructions after the one with
            // sub-elements still run.
            host.Frame();

            Assert.Equal(new[] { "create MAIN", "create BACK", "create SHOWN" }, host.Log);
        }

        [Fact]
        public void LowerCaseElementNamesPlayOnADeviceSetToTurkish()
        {
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // Under tr-TR, culture-aware upper-casing maps 'i' to the dotted capital 'İ', so
            // lower-case element names would not match upper-case ones if they were compared that
            // way. The script must still play.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("tr-TR");
            try
            {
                var host = new ScriptHost("LowerCase.xml");
                host.Frame();

                Assert.Equal(new[] { "create MAIN", "create SHOWN" }, host.Log);
            }
            finally
            {
                // Restores the thread's culture so that later tests on the same thread run under
                // the original one.
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ContentPlayedFromAGroupIsFollowedByTheContentAfterTheGroup()
        {
            var host = new ScriptHost("Group.xml");
            host.Frame();
            host.Frame();
            Assert.Equal("create C1", host.Log[^1]);

            host.Log.Clear();
            host.Notify.NotifyCommand(new PlayRegionContentCommand { RegionList = new[] { "PLAY" }, ContentName = "C3" });
            host.Frame();
            host.Frame();
            Assert.Equal("create C3, destroy C1", string.Join(", ", host.Log));

            host.Log.Clear();
            // An 8001 ms frame lets C3 finish; the content that follows it is C4, the one after
            // the group.
            host.Frame(8001);
            host.Frame();
            Assert.Equal("destroy C3, create C4", string.Join(", ", host.Log));
        }

        [Fact]
        public void AnItemWaitTurnedIntoATransitionWaitWithoutADurationWaitsForTheTransition()
        {
            var host = new ScriptHost("SubElements.xml");
            host.Frame();
            bool done = false;
            // A fake item whose DoneTransition getter returns the local done flag; every other
            // member returns null.
            var item = Fake.Of<IContentItem>((m, a) => m == "get_DoneTransition" ? done : null);
            var stack = new ActionStack((RegionStack)host.Notify);
            var wait = stack.Add(null, new WaitInstruction { WaitType = WaitInstruction.WaitObjectType.Item });
            // Invoked by reflection, this turns the plain item wait into a wait on the fake item's
            // transition. With no duration, the stack keeps waiting until DoneTransition reports
            // true.
            wait.GetType().GetMethod("BypassNormalParsingForItemTransition").Invoke(wait, new object[] { item });

            Assert.Equal(ScriptRunResults.ScriptWaiting, stack.Step());
            done = true;
            // Once done is true, the same wait lets the stack's next step go on.
            Assert.Equal(ScriptRunResults.ScriptReady, stack.Step());
        }
    }
}
