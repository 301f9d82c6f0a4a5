/*
 * Holds a script's data (script-wide variables, resource and font instructions, asset URLs,
 * regions keyed by string, and qualifications) and renders it as a debug text dump. The
 * constructor creates every collection empty. ScriptWideVariables starts null, so the dump checks
 * it before printing.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using RENRORIX.Contracts;
using RENRORIX.ScriptEngineLib.Instructions;

namespace RENRORIX.ScriptEngineLib
{
    public class ScriptData
    {
        public IVariableContainer ScriptWideVariables = null;

        public List<ScriptInstruction> ResourcesCollection;
        public List<FontInstruction> FontsCollection;
        public string ScriptFileName = string.Empty;
        public string StartupRegionName = string.Empty;
        public List<IAssetUrl> ResourceUrls;
        public ConcurrentDictionary<string, ScriptRegion> RegionCollection;
        public Dictionary<string, IContentQualification> Qualifications = null;

        #region public methods

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptData"/> class.
        /// </summary>
        public ScriptData()
        {
            ResourcesCollection = new List<ScriptInstruction>();
            FontsCollection = new List<FontInstruction>();
            ResourceUrls = new List<IAssetUrl>();
            RegionCollection = new ConcurrentDictionary<string, ScriptRegion>();
            Qualifications = new Dictionary<string, IContentQualification>();
        }

        /// <summary>
        /// Prints the script data for debug.
        /// </summary>
        /// <returns></returns>
        public string PrintScriptDataForDebug()
        {
            var strB = new StringBuilder();
            // The trailing three spaces indent whatever the variable printout appends next.
            strB.AppendFormat("Script file name:  \"{0}\"\nStartup region name:  \"{1}\"\nScript Wide Variables:\n   ", ScriptFileName, StartupRegionName);
            if (ScriptWideVariables != null)
            {
                strB.Append(ScriptWideVariables.PrintVariables());
            }

            // Append adds no newline, so the leading \n puts the heading on its own line after the
            // variables.
            strB.AppendLine("\nResource List");
            const string indent = "--  ";
            // Resources and then fonts print under the one heading with the same indent.
            foreach (var item in ResourcesCollection)
            {
                item.PrintInstruction(strB, indent);
            }
            foreach (var item in FontsCollection)
            {
                item.PrintInstruction(strB, indent);
            }

            // Regions format their own statements. RegionCollection is a ConcurrentDictionary, so
            // their order follows its enumeration, not the order they were added.
            foreach (var item in RegionCollection)
            {
                item.Value.PrintStatements(strB);
            }
            return strB.ToString();
        }
        #endregion
    }
}
