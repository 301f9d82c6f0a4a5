using System.Collections.Generic;
using ContentManager.DataModel;
using RENRORIX.RENRORIXDownload;
using RENRORIX.RENRORIXDownload.ZalvaTroScripting;
using RENRORIX.RenrorixDownload.ZalvaTroScripting.Handlers;
using RENRORIX.Tests.RENRORIXScriptEngineLibTests;
using Xunit;
using ZalvaTro.Contracts.Players;

namespace RENRORIX.Tests.RENRORIXDownloadTests
{
    public class ScriptExecutorTests
    {
        /// <summary>
        /// Records each call as Method(arg|arg) and always reports success.
        /// </summary>
        private class LedScripting : IExpandedScriptHandler
        {
            public readonly List<string> Calls = new List<string>();

            public bool ExecuteScript(IPlaylistPlayer playlistPlayer, IScriptStatement statement)
            {
                Calls.Add(statement.Method + "(" + string.Join("|", statement.Args) + ")");
                return true;
            }
        }

        [Fact]
        public void BehaviourScriptReachesThePlayerAndThePluginHandlerWithResolvedArguments()
        {
            var calls = new List<string>();
            IPlaylistPlayer player = Fake.Of<IPlaylistPlayer>((m, a) => { calls.Add(m + "(" + string.Join("|", a) + ")"); return true; });
            var led = new LedScripting();
            // Registered under the same name the script uses as its command prefix; the
            // registration stays in the depot that GetInstance returns.
            ExpandedScriptHandlerDepot.GetInstance().Register("Player.LedControl", led);
            var row = new Event();
            row.SetValue("name", "Ann");
            var resolver = new RENRORIXTextResolver(new ZalvaTro.Download.LiveDataContainer(new BasicContext()) { Event = row });

            // The quoted argument holds a comma and a semicolon and must stay whole; the
            // statements are separated by a newline and indentation.
            new Signage.ScriptExecutor("Player.SetVariable(Greeting, \"Hi, {name}; welcome\");\n  Player.LedControl.SetColor('FF0000')",
                new PlaylistScriptHandler(player, ExpandedScriptHandlerDepot.GetInstance())).Execute(resolver);

            // Quotes are removed and {name} is resolved from the current row.
            Assert.Equal(new[] { "SetVariable(Greeting|Hi, Ann; welcome)" }, calls);
            Assert.Equal(new[] { "SetColor(FF0000)" }, led.Calls);
        }

        [Fact]
        public void MalformedStatementAndUnknownCommandFailWithoutReachingThePlayer()
        {
            Logging.SetLogger(log4net.LogManager.GetLogger(typeof(ScriptExecutorTests)));
            var calls = new List<string>();
            IPlaylistPlayer player = Fake.Of<IPlaylistPlayer>((m, a) => { calls.Add(m); return true; });
            var handler = new PlaylistScriptHandler(player, ExpandedScriptHandlerDepot.GetInstance());

            // The closing parenthesis is missing.
            Assert.False(new Signage.ScriptExecutor("Player.SetVariable(Greeting, \"Hi\"", handler).Execute(null));
            Assert.False(new Signage.ScriptExecutor("Player.NoSuchCommand(1)", handler).Execute(null));
            // Neither failure reaches the player.
            Assert.Empty(calls);
        }
    }
}
