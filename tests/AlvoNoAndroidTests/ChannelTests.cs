/*
 * Tests of channel activation and of the shared channel service. An activation rule read from a
 * local XML file switches a channel on and off. The service plays a group's active channel and
 * signals the group's done event once that channel turns off. An undeployed channel's content is
 * not found, and a SetChannel script command plays a channel for a set time. Each test registers
 * its channel with ChannelService.Instance under a new GUID-based id and removes it in a finally
 * block, so no channel stays in the shared service. The fakes answer each call by member name, so
 * property reads arrive as get_ names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Threading;
using AlvoNo.Channels;
using ContentManager.DataModel;
using RENRORIX.Contracts;
using RENRORIX.Contracts.Channels;
using RENRORIX.Behaviors.Players;
using RENRORIX.ContentItem;
using RENRORIX.RENRORIXDownload;
using RENRORIX.RENRORIXDownload.ZalvaTroScripting;
using RENRORIX.RenrorixDownload.ZalvaTroScripting.Handlers;
using RENRORIX.Tests.RENRORIXScriptEngineLibTests;
using Xunit;
using ZalvaTro.Contracts.Players;

namespace RENRORIX.Tests.AlvoNoAndroidTests
{
    public class ChannelTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own temp file, which
        /// Dispose deletes.
        /// </summary>
        private readonly string _File = Path.Combine(Path.GetTempPath(), "alvonoandroidtests-activation-" + Guid.NewGuid().ToString("N") + ".xml");

        public void Dispose()
        {
            // File.Delete does not throw for a missing file, so tests that never write it still
            // dispose without error.
            File.Delete(_File);
        }

        [Fact]
        public void ActivationRuleSwitchesTheChannelOnAndOff()
        {
            IMCPSystemEvent updated;
            // Subscribe hands back the named event; the test raises it itself after each write
            // instead of waiting for a file watcher.
            new RENRORIXSystemEventNotify().Subscribe("ActivationFile", out updated);
            // The activation file is kept in local storage and its update event is raised when it changes.
            IAssetTicket ticket = new BaseAssetTicket(new AssetStorage(AssetStorageMedium.LocalStorage) { Path = _File }, updated, _File, false);
            // Only an ExpandFile call for a DynamicUrl is answered: the third argument (the out
            // ticket) is filled with the local-file ticket and true is returned, and every other
            // call gets null.
            var helper = Fake.Of<IExpandingDataHelper>((m, a) =>
            {
                if (m != "ExpandFile" || !(a[0] is DynamicUrl))
                    return null;
                a[2] = ticket;
                return true;
            });
            // The rule compares the text at /Status/Open with "yes", so the content written in the
            // loop alone decides whether the channel should be on.
            var channel = new Channel
            {
                ActivationUrl = new DynamicUrl(_File),
                ActivationXPath = "/Status/Open",
                ActivationOperator = EventListFilterOperator.Equal,
                ActivationValue = "yes",
            };
            // The two callbacks write here, and the loop reads it to tell which one fired.
            string state = null;
            var activation = new ChannelActivation { DataHelper = helper };
            activation.OnChannelActivated = () => state = "on";
            activation.OnChannelDeactivated = () => state = "off";
            // Initialize binds the channel and its rule before any Update call.
            activation.Initialize(channel, null);
            try
            {
                // The sequence yes, no, yes checks both transitions and that a channel can come
                // back on after going off.
                foreach (string open in new[] { "yes", "no", "yes" })
                {
                    File.WriteAllText(_File, "<Status><Open>" + open + "</Open></Status>");
                    updated.TriggerLocalEvent();
                    // State is cleared after the event is raised, so only a callback fired by the
                    // Update calls below counts.
                    state = null;
                    // Polls at most 500 times, 20 ms apart, about 10 seconds in all, and stops as
                    // soon as a callback sets state.
                    for (int i = 0; i < 500 && state == null; i++)
                    {
                        activation.Update();
                        Thread.Sleep(20);
                    }
                    // "yes" must end in the on callback, and anything else in the off callback.
                    Assert.Equal(open == "yes" ? "on" : "off", state);
                }
            }
            finally
            {
                // Disposing in finally releases the activation even when an assertion fails
                // mid-loop.
                activation.Dispose();
            }
        }

        [Fact]
        public void ServicePlaysTheActiveChannelAndEndsItsGroupWhenItTurnsOff()
        {
            string group = "GROUP-" + Guid.NewGuid().ToString("N");
            bool active = true, playing = false;
            var calls = new List<string>();
            // The fake reads active and playing from locals the test flips, and records each Play
            // and Stop call in order.
            var channel = Fake.Of<IRenrorixChannel>((m, a) =>
            {
                switch (m)
                {
                    // Reference, group and done-event name share one value, so the event
                    // subscribed under the group name is the one the service signals.
                    case "get_ReferenceId": case "get_GroupId": case "get_GroupDoneEventName": return group;
                    case "get_DeploymentId": return "CH1";
                    case "get_IsActive": return active;
                    case "get_IsPlaying": return playing;
                    case "Play": playing = true; calls.Add("play"); return null;
                    case "Stop": playing = false; calls.Add("stop"); return null;
                }
                return null;
            });
            IMCPSystemEvent done;
            RENRORIX.GlobalServicesHelper.GetGlobalEventNotify().Subscribe(group, out done);
            // A fresh reference is not on the watch list yet, so adding it must succeed.
            Assert.True(ChannelService.Instance.TryAddChannelToWatchList(channel));
            try
            {
                // A change of the channel's active state makes the service choose again within its group.
                ChannelService.Instance.PrioritizeAndPlayChannel(group);
                // The active channel is played once, and its group is not done.
                Assert.Equal(new[] { "play" }, calls);
                // WaitOne(0) only checks whether the event is set, without waiting.
                Assert.False(done.Event.WaitOne(0));

                // With the channel inactive, choosing again stops it and sets the group's done
                // event.
                active = false;
                ChannelService.Instance.PrioritizeAndPlayChannel(group);
                Assert.Equal(new[] { "play", "stop" }, calls);
                Assert.True(done.Event.WaitOne(0));
            }
            finally
            {
                // The group id doubles as the reference, so this removes the channel added above.
                ChannelService.Instance.RemoveChannelFromWatchList(group);
            }
        }

        [Fact]
        public void ContentOfAChannelIsNotFoundBeforeItsDeploymentIsRetrieved()
        {
            string reference = "REF-" + Guid.NewGuid().ToString("N");
            // The connection-properties fake answers null to every call.
            var channel = new ChannelComponent(null, null, reference, "DEP", Fake.Of<RENRORIX.Engine.IZalvatroServicesConnectionProperties>((m, a) => null));
            Assert.True(ChannelService.Instance.TryAddChannelToWatchList(channel));
            try
            {
                // An item of the channel asks for its file before the channel's first update.
                IAssetUrl url;
                // Before any update has retrieved the deployment, the lookup fails and the out url
                // is null.
                Assert.False(ChannelService.Instance.TryGetWatchedChannelContentUrl(reference, new AssetUrl { PathServer = "a.png" }, out url));
                Assert.Null(url);
            }
            finally
            {
                ChannelService.Instance.RemoveChannelFromWatchList(reference);
                // The component is disposed after it leaves the watch list.
                channel.Dispose();
            }
        }

        [Fact]
        public void SetChannelCommandPlaysTheChannelForItsDurationThenReturnsToItsRule()
        {
            string group = "GROUP-" + Guid.NewGuid().ToString("N");
            bool playing = false;
            var calls = new List<string>();
            // An inactive channel: its rule keeps it off.
            var channel = Fake.Of<IRenrorixChannel>((m, a) =>
            {
                switch (m)
                {
                    // All four ids share one value, so the ChannelId in the command below names
                    // this channel.
                    case "get_ReferenceId": case "get_GroupId": case "get_GroupDoneEventName": case "get_DeploymentId": return group;
                    case "get_IsPlaying": return playing;
                    case "Play": playing = true; calls.Add("play"); return null;
                    case "Stop": playing = false; calls.Add("stop"); return null;
                }
                return null;
            });
            // The container registers itself as IServiceProvider and holds the channel service, so
            // the handler can reach IChannelService through the manager's Services.
            var services = new ServiceContainer();
            services.AddService(typeof(IServiceProvider), services);
            services.AddService(typeof(IChannelService), ChannelService.Instance);
            var manager = Fake.Of<IBehaviorManager>((m, a) => m == "get_Services" ? services : null);
            // The panel exposes only the manager and a fresh variable set.
            var panel = Fake.Of<IPanelCollectionItem>((m, a) => m == "get_Manager" ? manager : m == "get_Variables" ? Vars.Create() : null);
            var handler = new PlaylistScriptHandler(new PlaylistPlayerImpl(panel), ExpandedScriptHandlerDepot.GetInstance());
            IMCPSystemEvent done;
            RENRORIX.GlobalServicesHelper.GetGlobalEventNotify().Subscribe(group, out done);
            Assert.True(ChannelService.Instance.TryAddChannelToWatchList(channel));
            try
            {
                // Execute must return true for the SetChannel command with a 1500 duration.
                Assert.True(new Signage.ScriptExecutor("Player.Command(SetChannel, ChannelId=" + group + ", Duration=1500)", handler).Execute(null));
                // The command plays the channel at once.
                Assert.Equal(new[] { "play" }, calls);
                // Within the first 500 ms, which is less than the 1500 duration, the group must
                // not be done yet.
                Assert.False(done.Event.WaitOne(500));

                // When the time is up the channel stops and, being inactive, its group is done.
                Assert.True(done.Event.WaitOne(5000));
                Assert.Equal(new[] { "play", "stop" }, calls);
            }
            finally
            {
                // Removes the channel by its group id in case the test fails before the service
                // ends it.
                ChannelService.Instance.RemoveChannelFromWatchList(group);
            }
        }
    }
}
