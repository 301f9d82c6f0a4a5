using System.Collections.Generic;
using System.IO;
using System.Xml;
using RENRORIX.Contracts.BaseClasses;
using Xunit;

namespace RENRORIX.Tests.RENRORIXContractsTests
{
    public class XmlReadHelperTests
    {
        // A small reader in the style of the configuration classes.
        private class SampleConfig : XmlReadHelper
        {
            public string Name;
            public bool Enabled;
            /// <summary>
            /// Count starts at -5, so a result of 7 can only come from ReadChildInt's default.
            /// </summary>
            public int Count = -5;
            public readonly List<string> Plugins = new List<string>();
            public readonly List<string> Pins = new List<string>();

            protected override string XmlName => "Sample";

            protected override void ReadMainElements(int depth, object ob)
            {
                switch (_XmlReader.Name)
                {
                    case "Name": Name = ReadChildString(); break;
                    case "Enabled": Enabled = ReadChildBool(); break;
                    // Text that is not a number, such as "abc", yields the default 7.
                    case "Count": Count = ReadChildInt(7); break;
                    // Plugin children are read one level deeper. The test expects "2:", so the
                    // main elements sit at depth 1.
                    case "Plugin": ReadChildElements(depth + 1, ReadPlugin, Plugins); break;
                    case "Pins":
                        // Values come from the attributes. ReadAttributeInt(-1) gives -1 for a
                        // value that is not a number, as with ID="x".
                        for (bool ok = _XmlReader.MoveToFirstAttribute(); ok; ok = _XmlReader.MoveToNextAttribute())
                            if (_XmlReader.Name == "ID") Pins.Add(ReadAttributeString() + ":" + ReadAttributeInt(-1));
                        break;
                    // Unknown elements are skipped together with their children, so Deep is never
                    // seen as a main element.
                    default: _XmlReader.Skip(); break;
                }
            }

            private void ReadPlugin(int depth, object list)
            {
                // Any other child of Plugin, such as Other, is ignored wherever it stands.
                if (_XmlReader.Name == "DLLName")
                    ((List<string>)list).Add(depth + ":" + ReadChildString());
            }
        }

        [Fact]
        public void ReadsChildElementsAttributesAndSkipsWhatIsLeft()
        {
            const string xml = @"<?xml version=""1.0""?>
<Sample>
  <Unknown><Deep>x</Deep></Unknown>
  <Name>Lobby</Name>
  <Pins ID=""12"" />
  <Pins ID=""x"" />
  <Plugin><DLLName>A</DLLName><Other>o</Other></Plugin>
  <Plugin><Other /><DLLName>B</DLLName></Plugin>
  <Enabled>true</Enabled>
  <Count>abc</Count>
</Sample>";
            var config = new SampleConfig();
            config.InternalReadConfig(new XmlTextReader(new StringReader(xml)));

            Assert.Equal("Lobby", config.Name);
            Assert.True(config.Enabled);
            Assert.Equal(7, config.Count);
            Assert.Equal(new[] { "2:A", "2:B" }, config.Plugins);
            Assert.Equal(new[] { "12:12", "x:-1" }, config.Pins);
        }
    }
}
