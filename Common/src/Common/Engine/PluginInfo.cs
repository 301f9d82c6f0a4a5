/*
 * One entry of the plugin list file. XmlSerializer reads and writes the plain properties, while
 * the XmlIgnore ones hold runtime state and are never saved.
 */
using System.Xml.Serialization;
using RENRORIX.Contracts;

namespace Common.Engine
{
    public class PluginInfo :  IPluginInfo
    {
        public string DLLName { get; set; }

        [XmlIgnore]
        public string Description { get; set; }

        /// <summary>
        /// Stays true when the file omits it.
        /// </summary>
        public bool Enabled { get; set; } = true;

        public bool ShowInMenu { get; set; } = true;

        [XmlIgnore]
        public IMCPGameInterface GameInterface { get; set; }

        public string FriendlyName { get; set; }

        [XmlIgnore]
        public bool Loaded { get; set; }

        [XmlIgnore]
        public bool FileExists { get; set; }
    }
}
