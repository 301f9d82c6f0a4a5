using System;
using System.IO;
using AlvoNo;
using Xunit;

namespace RENRORIX.Tests.AlvoNoAndroidTests
{
    public class PluginTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own temp folder, so tests running side by side never share
        /// PluginList.xml or AlvoNoConfig.xml.
        /// </summary>
        private readonly string _Root = Path.Combine(Path.GetTempPath(), "alvonoandroidtests-" + Guid.NewGuid().ToString("N"));

        static PluginTests()
        {
            // Leaves in place a logger another test class has already set.
            if (Logging.Logger == null)
            {
                Logging.SetLogger(log4net.LogManager.GetLogger(typeof(PluginTests)));
            }
        }

        public PluginTests()
        {
            Directory.CreateDirectory(_Root);
        }

        public void Dispose()
        {
            Directory.Delete(_Root, true);
        }

        [Fact]
        public void PluginLoaderFindsTheAlvoNoGameInterface()
        {
            string file = Path.Combine(_Root, "PluginList.xml");
            File.WriteAllText(file, "<PluginList><ActiveGame>RENRORIX</ActiveGame>" +
                "<Plugin><DLLName>AlvoNoAndroid</DLLName><Enabled>true</Enabled></Plugin></PluginList>");

            PluginLoader loader = new PluginLoader().LoadPluginList(file);

            Assert.IsType<GameInterface>(loader.FindPlugin("AlvoNoAndroid"));
        }

        [Fact]
        public void MissingConfigIsWrittenWithDefaultsThenRead()
        {
            // The folder starts empty, so ReadConfig writes the defaults first and then returns
            // them: progressive on, min-max off.
            AlvoNoConfig created = AlvoNoConfig.ReadConfig(_Root, "AlvoNoConfig.xml");
            Assert.True(created.ProgressiveEnabled);
            Assert.False(created.MinMaxEnabled);
            Assert.True(File.Exists(Path.Combine(_Root, "AlvoNoConfig.xml")));

            created.MinMaxEnabled = true;
            created.StaleTimeout = 2500;
            // Save takes no path, so it writes back to the folder and name the config was read
            // from.
            created.Save();

            AlvoNoConfig read = AlvoNoConfig.ReadConfig(_Root, "AlvoNoConfig.xml");
            Assert.True(read.MinMaxEnabled);
            // StaleTimeout is unsigned, hence the 2500u.
            Assert.Equal(2500u, read.StaleTimeout);
        }
    }
}
