using System.Collections.Generic;
using ContentManager.DataModel;
using Xunit;

namespace RENRORIX.Tests.ContentManagerDataModelTests
{
    /// <summary>
    /// GetResolved's result must give the same string as the live URL under a context with no
    /// machine, and must leave the original Path with its placeholders.
    /// </summary>
    public class DynamicUrlTests
    {
        [Fact]
        public void UrlResolvesWithVariablesOfChannelAndLocation()
        {
            var company = new Company { Name = "Acme", Variables = new Dictionary<string, string> { { "host", "cms.example" } } };
            var machine = new Machine { Name = "Lobby" };
            company.AddPlayer(machine);
            machine.Variables = new Dictionary<string, string> { { "sign", "lobby1" } };
            var url = new DynamicUrl("http://%host%/signs/%sign%/%missing%.xml");
            url.Query["day"] = new DynamicUrlLiteral("mon");
            url.Query["who"] = new DynamicUrlMachineAttribute("sign");
            var context = new BasicContext(machine, null);

            // The unknown %missing% stays in the path and is percent-encoded as %25missing%25; the
            // query values come from a literal and from the machine's sign variable.
            Assert.Equal("http://cms.example/signs/lobby1/%25missing%25.xml?day=mon&who=lobby1", url.ToUrlString(context));

            // The resolved copy no longer depends on the player's variables; unknown names stay as they are.
            var resolved = url.GetResolved(context);
            Assert.Equal("http://cms.example/signs/lobby1/%missing%.xml", resolved.Path);
            Assert.Equal(url.ToUrlString(context), resolved.ToUrlString(new BasicContext()));
            Assert.Equal("http://%host%/signs/%sign%/%missing%.xml", url.Path);
        }
    }
}
