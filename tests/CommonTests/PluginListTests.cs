using System;
using System.IO;
using System.Linq;
using Common.Engine;
using Xunit;

namespace RENRORIX.Tests.CommonTests
{
    public class PluginListTests : IDisposable
    {
        private readonly string _Root = Path.Combine(Path.GetTempPath(), "commontests-" + Guid.NewGuid().ToString("N"));

        public PluginListTests()
        {
            Directory.CreateDirectory(_Root);
        }

        public void Dispose()
        {
            Directory.Delete(_Root, true);
        }

        [Fact]
        public void ReadsRepairsAndSavesThePluginList()
        {
            string file = Path.Combine(_Root, "PluginList.xml");
            // The extra element inside Plugin and the unknown element with children are skipped,
            // not treated as errors.
            File.WriteAllText(file,
                "<PluginList><ActiveGame>RENRORIX</ActiveGame>" +
                "<Plugin><DLLName>Plugins/AlvoNoAndroid.dll</DLLName><Enabled>false</Enabled><Extra>x</Extra></Plugin>" +
                "<Unknown><Deep/></Unknown></PluginList>");

            // As the plugin loader does: read, add the missing built-ins, save when something changed.
            PluginList list = PluginList.ReadPluginList(file);
            Assert.Equal("RENRORIX", list.DefaultPluginName);
            // The ".dll" extension is dropped and the separator becomes the platform's.
            Assert.Equal(Path.Combine("Plugins", "AlvoNoAndroid"), list.Plugins[0].DLLName);
            Assert.False(list.Plugins[0].Enabled);
            // True means built-ins were added. SystemConfigAndroid comes in enabled and
            // GPSServices disabled.
            Assert.True(PluginList.CheckForMissingPlugins(list));
            Assert.Contains(list.Plugins, p => p.DLLName == "SystemConfigAndroid" && p.Enabled);
            Assert.Contains(list.Plugins, p => p.DLLName == "GPSServices" && !p.Enabled);
            // Saved only because the check above changed the list.
            Assert.True(list.SavePluginList(file));

            PluginList reread = PluginList.ReadPluginList(file);
            // Order and enabled flags survive the save.
            Assert.Equal(list.Plugins.Select(p => p.DLLName + p.Enabled), reread.Plugins.Select(p => p.DLLName + p.Enabled));
            // A saved list has nothing left to add, so the check returns false.
            Assert.False(PluginList.CheckForMissingPlugins(reread));
            Assert.Equal(file, reread.LastLoadLocation);
        }

        [Fact]
        public void CorruptListIsReplacedByDefaults()
        {
            string file = Path.Combine(_Root, "PluginList.xml");
            // The defaults, in the order the readers produce them.
            string[] defaults = { "SystemConfigAndroid", "SignMonitorAndroid", "AlvoNoAndroid", "DisplayPhilipsAndroid" };

            // The hand-written reader rewrites the file with the defaults.
            File.WriteAllText(file, "<PluginList><Plugin><DLLName>Broken");
            // The first read rewrites the file with the defaults.
            Assert.Equal(defaults, PluginList.ReadPluginList(file).Plugins.Select(p => p.DLLName));
            // The second read gets the same list from the rewritten file.
            Assert.Equal(defaults, PluginList.ReadPluginList(file).Plugins.Select(p => p.DLLName));

            // The serializer path (the plugin menu) first keeps the broken file as .bac.
            File.WriteAllText(file, "<PluginList><Plugin><DLLName>Broken");
            Assert.Equal(defaults, PluginList.LoadPluginList(file).Plugins.Select(p => p.DLLName));
            // The backup replaces the extension: PluginList.xml becomes PluginList.bac.
            Assert.Equal("<PluginList><Plugin><DLLName>Broken", File.ReadAllText(Path.Combine(_Root, "PluginList.bac")));
        }

        [Fact]
        public void ListTheStartCannotReadIsKeptBeforeTheDefaultsReplaceIt()
        {
            string file = Path.Combine(_Root, "PluginList.xml");
            string broken = "<PluginList><ActiveGame>RENRORIX</ActiveGame><Plugin><DLLName>MyPlugin</DLLName>";
            File.WriteAllText(file, broken);

            // As the plugin loader reads it at start: the user's list is moved aside, not lost.
            Assert.Equal("SystemConfigAndroid", PluginList.ReadPluginList(file).Plugins[0].DLLName);
            // The start-up reader also keeps the unreadable list as .bac before writing the
            // defaults.
            Assert.Equal(broken, File.ReadAllText(Path.Combine(_Root, "PluginList.bac")));
        }
    }
}
