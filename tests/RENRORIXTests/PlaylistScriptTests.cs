/*
 * Runs player script statements through PlaylistScriptHandler and checks what reaches the rest of
 * the player. The template test loads a deployment from the test data and edits two names in it.
 * It then wires a chain of fakes so that every PlayRegionContentCommand sent to the notify item is
 * collected for the assertions. The text test builds a TextContentItem without its constructor and
 * captures the statement its behavior manager hands to the script handler. The launch test
 * captures the Android intent that a LaunchApp statement starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using Android.Content;
using CommonShared;
using ContentManager.DataModel;
using RENRORIX.Behaviors.Players;
using RENRORIX.ContentItem;
using RENRORIX.Contracts;
using RENRORIX.RENRORIXDownload;
using RENRORIX.RENRORIXDownload.Deployments;
using RENRORIX.RENRORIXDownload.ZalvaTroScripting;
using RENRORIX.RenrorixDownload.ZalvaTroScripting.Handlers;
using RENRORIX.ScriptEngineLib.Commands;
using RENRORIX.Tests.RENRORIXScriptEngineLibTests;
using Xunit;
using ZalvaTro.Contracts.Players;

namespace RENRORIX.Tests.RENRORIXTests
{
    public class PlaylistScriptTests
    {
        [Fact]
        public void ReaderIdAndPlayTemplateStatementsPlayTheDeploymentsTemplate()
        {
            Logging.SetLogger(log4net.LogManager.GetLogger(typeof(PlaylistScriptTests)));
            DeploymentData deployment;
            using (var reader = File.OpenRead(Path.Combine(AppContext.BaseDirectory, "RENRORIXDownloadTests", "Data", "Deployment", "deployment.xml")))
                deployment = (DeploymentData)SerializerBuilder.GetSerializer(typeof(DeploymentData), "DeploymentData").Deserialize(reader);
            TranslateDeploymentData.ConfigureScheduledContent(deployment);
            // The bar code is the same value that the script's SENDREADERID command sends as
            // ReaderId.
            deployment.AvailableContent.First(c => c.Name == "Welcome").BarCodes = new List<string> { "4711" };
            // The machine's first scheduled item gets the same name as the template the script
            // plays, Main.
            deployment.Company.Machines.First().Playlist.ScheduledItems.First().Name = "Main";
            // The deployment reaches the handler only through this info object, which the fake
            // data helper below returns.
            var info = new CacheDeploymentInfo(null) { DataModel = deployment };

            var commands = new List<PlayRegionContentCommand>();
            // Each call on the notify fake is taken to carry a PlayRegionContentCommand as its
            // first argument, and the commands are recorded in call order.
            var notify = Fake.Of<IContentItemNotify>((m, a) => { commands.Add((PlayRegionContentCommand)a[0]); return null; });
            // The fakes answer by member name: the panel yields the data helper and the manager,
            // the manager yields the notify item, and the helper yields the deployment info; any
            // other member returns null.
            var manager = Fake.Of<IBehaviorManager>((m, a) => m == "get_NotifyItem" ? notify : null);
            var helper = Fake.Of<IExpandingDataHelper>((m, a) => m == "GetDeploymentInfo" ? info : null);
            var panel = Fake.Of<IPanelCollectionItem>((m, a) => m == "get_DataHelper" ? helper : m == "get_Manager" ? manager : (object)null);
            var handler = new PlaylistScriptHandler(new PlaylistPlayerImpl(panel), ExpandedScriptHandlerDepot.GetInstance());

            // Both statements run as one script, and together they send the two commands counted
            // below.
            Assert.True(new Signage.ScriptExecutor("Player.Command(SENDREADERID, \"ReaderId=4711\"); Player.PlayTemplate(Main)", handler).Execute(null));
            // A template name that matches nothing makes Execute return false, and the count below
            // shows it sends no command.
            Assert.False(new Signage.ScriptExecutor("Player.PlayTemplate(Nowhere)", handler).Execute(null));

            var template = deployment.AvailableTemplates.First(t => t.Name == "Main");
            Assert.Equal(2, commands.Count);
            // The first command names the playlist region, the template's id and its first
            // region's id, and asks to switch to that template; the second names only the region
            // and carries the template id as its content name.
            Assert.Equal(new[] { "PLAYLISTREGION", template.UniqueId.ToString(), template.Regions.First().UniqueId.ToString() }, commands[0].RegionList);
            Assert.True(commands[0].SwitchToThisTemplate);
            Assert.Equal(new[] { "PLAYLISTREGION" }, commands[1].RegionList);
            Assert.Equal(template.UniqueId.ToString(), commands[1].ContentName);
        }

        [Fact]
        public void TypedTextWithACommaAndQuotesReachesTheVariableWhole()
        {
            string[] args = null;
            // GetUninitializedObject runs no constructor, so the only state in place is the field
            // set below.
            var item = (TextContentItem)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(TextContentItem));
            // The private field is declared on ScreenContentItem, so it is looked up there; its
            // handler records the Args of the statement it is given and reports success.
            typeof(ScreenContentItem).GetField("_BehaviorManager", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(item, new RENRORIX.Behaviors.BehaviorManager { Handler = Fake.Of<IScriptHandler>((m, a) => { args = ((IScriptStatement)a[0]).Args; return true; }) });

            // The value holds a comma and quotes, and the test expects exactly two args, the name
            // and the value unsplit.
            item.SetNewVariable("NAME", "\"Smith\", John", false);
            Assert.Equal(new[] { "NAME", "\"Smith\", John" }, args);
        }
    }

    // A launch statement hands its intent to the game's activity, which keeps it here.
    [Collection("Graphics")]
    public class LaunchAppScriptTests
    {
        /// <summary>
        /// Overriding StartActivity keeps the intent instead of starting anything, so its data and
        /// extras can be read afterwards.
        /// </summary>
        private class LaunchActivity : Microsoft.Xna.Framework.AndroidGameActivity
        {
            public Intent Started;

            public override void StartActivity(Intent intent) => Started = intent;
        }

        [Fact]
        public void LaunchAppPassesTheAddressesAndTheTimeZoneWhole()
        {
            var handler = new PlaylistScriptHandler(new PlaylistPlayerImpl(null), ExpandedScriptHandlerDepot.GetInstance());
            var activity = new LaunchActivity();

            // The values hold an ampersand and a hash, which would cut the URI's query short
            // unless encoded; parsing the query must give them back unchanged.
            Assert.True(new Signage.ScriptExecutor("Player.LaunchApp(MAP, \"startAddress=Smith & Sons\", \"endAddress=Gate #2\")", handler).Execute(null));
            var query = HttpUtility.ParseQueryString(new Uri(activity.Started.Data.ToString()).Query);
            Assert.Equal("Smith & Sons", query["origin"]);
            Assert.Equal("Gate #2", query["destination"]);

            // The time zone holds a slash and must arrive as the eventTimezone extra exactly as
            // written.
            Assert.True(new Signage.ScriptExecutor("Player.LaunchApp(CALENDAR, \"title=Opening\", \"timeZone=Europe/Berlin\")", handler).Execute(null));
            Assert.Equal("Europe/Berlin", activity.Started.Extras.GetString("eventTimezone"));
        }
    }
}
