using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using RENRORIX.Contracts.BaseClasses;

namespace CommonShared
{
    /// <summary>
    /// The scripts the player can run (ScriptList.xml in the scripts folder). The first entry is
    /// the default script.
    /// </summary>
    [XmlRoot(XmlMainName)]
    public class ScriptList : XmlReadHelper
    {
        private const string XmlMainName = "ScriptList";

        public class RENRORIXScriptInfo
        {
            public string DeploymentUrl;
            public string Description;
            public string FileName;
            public string FriendlyName;
        }

        /// <summary>
        /// Friendly name of the script played last, or null.
        /// </summary>
        public string LastPlayedScript;

        public RENRORIXScriptInfo[] Scripts;

        protected override string XmlName => XmlMainName;

        /// <summary>
        /// Deserializes the file; null when it cannot be read.
        /// </summary>
        public static ScriptList Load(string path)
        {
            try
            {
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return (ScriptList)SerializerBuilder.GetSerializer(typeof(ScriptList), XmlMainName).Deserialize(fs);
                }
            }
            catch (Exception ex)
            {
                MiscUtilityFunctions.GetLogger("DebugLog")?.Error($"Unable to load script list: {path}", ex);
                return null;
            }
        }

        /// <summary>
        /// Reads the file with the element reader. A missing or unreadable file gives an empty
        /// list, never null.
        /// </summary>
        public static ScriptList ReadConfig(string path)
        {
            // Created before the try, so a missing or broken file still returns an object, and any
            // entries read before an error stay in it.
            var scriptList = new ScriptList();
            try
            {
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var xmlReader = new XmlTextReader(stream);
                    // With no resolver, a DOCTYPE or external entity in the file is never fetched
                    // from disk or network while reading.
                    xmlReader.XmlResolver = null;
                    scriptList.InternalReadConfig(xmlReader);
                }
            }
            catch (Exception ex)
            {
                MiscUtilityFunctions.GetLogger("DebugLog")?.Error($"Unable to read script list: {path}", ex);
            }

            return scriptList;
        }

        public void Save(string path)
        {
            // FileMode.Create truncates an existing file, so a failed serialize leaves it short or
            // empty.
            using (var fs = new FileStream(path, FileMode.Create))
            {
                var xml = new XmlTextWriter(fs, Encoding.UTF8);
                xml.Formatting = Formatting.Indented;
                xml.Indentation = 4;
                SerializerBuilder.GetSerializer(typeof(ScriptList), XmlMainName).Serialize(xml, this);
                // The writer is never disposed, so this flush is what pushes its buffered output
                // into fs before fs closes.
                xml.Flush();
            }
        }

        protected override void ReadMainElements(int depth, object ob)
        {
            switch (_XmlReader.Name)
            {
                case "LastPlayedScript":
                    LastPlayedScript = ReadChildString();
                    break;

                case "Scripts":
                    ReadChildElements(depth + 1, ReadScript);
                    break;
            }
        }

        /// <summary>
        /// Each RENRORIXScriptInfo element adds one entry at the end of Scripts.
        /// </summary>
        private void ReadScript(int depth, object ob)
        {
            // Any other element under Scripts is skipped.
            if (_XmlReader.Name != nameof(RENRORIXScriptInfo))
            {
                return;
            }

            var info = new RENRORIXScriptInfo();
            ReadChildElements(depth + 1, ReadScriptInfo, info);

            // Scripts is null until the first entry arrives. Growing by one keeps the file order,
            // so the first entry read stays Scripts[0], the default.
            var scripts = Scripts ?? new RENRORIXScriptInfo[0];
            Array.Resize(ref scripts, scripts.Length + 1);
            scripts[scripts.Length - 1] = info;
            Scripts = scripts;
        }

        private void ReadScriptInfo(int depth, object ob)
        {
            // ob is the info object handed in by ReadScript.
            var info = (RENRORIXScriptInfo)ob;
            switch (_XmlReader.Name)
            {
                case "DeploymentUrl":
                    info.DeploymentUrl = ReadChildString();
                    break;

                case "Description":
                    info.Description = ReadChildString();
                    break;

                case "FileName":
                    info.FileName = ReadChildString();
                    break;

                case "FriendlyName":
                    info.FriendlyName = ReadChildString();
                    break;
            }
        }
    }
}
