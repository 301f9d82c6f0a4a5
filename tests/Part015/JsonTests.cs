using ContentManager.DataModel;
using Xunit;
using ZalvaTro.Serialization;

namespace RENRORIX.Tests.Part015
{
    public class JsonTests
    {
        static JsonTests()
        {
            if (Logging.Logger == null)
                Logging.SetLogger(log4net.LogManager.GetLogger(typeof(JsonTests)));
        }

        [Fact]
        public void DynamicUrlSurvivesJsonTextWithHeadersQueryAndQuotes()
        {
            var url = new DynamicUrl("http://127.0.0.1/feed \"today\".xml") { Username = "user" };
            url.Headers["Accept"] = "text/xml";
            url.Query["sign"] = new DynamicUrlLiteral("lobby");
            string json = url.ToJson().ToString();

            Assert.True(JsonSerializer.TryParseJsonString(json, out DynamicUrl read));
            Assert.Equal(url.Path, read.Path);
            Assert.Equal("user", read.Username);
            Assert.Equal("text/xml", read.Headers["Accept"]);
            Assert.Equal("lobby", read.QueryCollection(null)["sign"]);
        }
    }
}
