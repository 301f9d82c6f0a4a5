using ContentManager.DataModel;
using Xunit;
using ZalvaTro.Serialization;

namespace RENRORIX.Tests.RENRORIXDownloadTests
{
    public class JsonTests
    {
        static JsonTests()
        {
            // Sets a logger only if none is set yet, so a logger another test class already set is
            // kept.
            if (Logging.Logger == null)
                Logging.SetLogger(log4net.LogManager.GetLogger(typeof(JsonTests)));
        }

        [Fact]
        public void DynamicUrlSurvivesJsonTextWithHeadersQueryAndQuotes()
        {
            // The path has a space and double quotes, so the JSON text must escape them and read
            // them back unchanged.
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

        [Fact]
        public void TextFormatSizeReadsTheSameOnADeviceWithACommaDecimalSeparator()
        {
            var format = new TextFormat { FamilyName = "Open Sans", SizeInPoints = 10.5f };
            string json = format.ToJson().ToString();
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // The text is written before the switch and read after it; under de-DE the decimal
            // separator is a comma, so 10.5 reads back only if parsing ignores the current
            // culture.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.True(ConverterHelper.ConvertTextFormatValueToTextFormatInstance(json, out TextFormat read));
                Assert.Equal(10.5f, read.SizeInPoints);
            }
            finally
            {
                // Restored in finally so later tests on this thread keep the original culture.
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
