/*
 * Holds one parsed script region: its named blocks in document order, its global and local events
 * keyed by name, an optional variable container, and the REGION instruction that supplies its
 * name, template, playlist, format and friendly-name values. ScriptParser fills these fields while
 * reading a REGION element, and the class itself offers a text dump for logging and a lookup of
 * blocks by name.
 */
using System;
using System.Collections.Generic;
using log4net;
using RENRORIX.ScriptEngineLib.Instructions;
using System.Text;
using RENRORIX.Contracts;

namespace RENRORIX.ScriptEngineLib
{
    /******************************************************************************
     * CLASS: ScriptRegion
     * 
     * This class represents a script region defined in a script file.
     * 
     ******************************************************************************/
    public class ScriptRegion
    {
        /// <summary>
        /// Named BlockInstructions from the region's SCRIPTBLOCKS, in document order; FindBlock
        /// searches this list.
        /// </summary>
        public List<ScriptInstruction> ProceduralCmdList;
        /// <summary>
        /// Filled by ScriptParser.ParseEvents: GlobalScope events go here and the others go into
        /// LocalEventList, both keyed by event name.
        /// </summary>
        public Dictionary<string, EventInstruction> GlobalEventList;
        public Dictionary<string, EventInstruction> LocalEventList;

        private RegionBlockInstruction _RegionInitializeInstruction;

        /// <summary>
        /// These properties read through to the REGION instruction, so they throw a
        /// NullReferenceException if it has not been set.
        /// </summary>
        public bool Template
        {
            get { return _RegionInitializeInstruction.Template; }
        }

        public bool Playlist
        {
            get { return _RegionInitializeInstruction.Playlist; }
        }

        public String Name
        {
            get { return _RegionInitializeInstruction.Name; }
        }

        public String FormatGuid
        {
            get { return _RegionInitializeInstruction.FormatGuid; }
        }

        public String FriendlyName
        {
            get { return _RegionInitializeInstruction.FriendlyName; }
        }

        /// <summary>
        /// Stays null unless the region had a non-empty VARIABLESBLOCK and a variable factory was
        /// available.
        /// </summary>
        public IVariableContainer Variables;

        internal RegionBlockInstruction RegionInitializeInstruction
        {
            get { return _RegionInitializeInstruction; }
            set { _RegionInitializeInstruction = value; }
        }

        public ScriptRegion()
        {
            ProceduralCmdList = new List<ScriptInstruction>();
            GlobalEventList = new Dictionary<string, EventInstruction>();
            LocalEventList = new Dictionary<string, EventInstruction>();
        }

        /// <summary>
        /// Formats the whole region with PrintStatements and writes it as one Info entry; does
        /// nothing without a log.
        /// </summary>
        public void PrintCmds(ILog log)
        {
            if (log != null)
            {
                StringBuilder builder = new StringBuilder();
                this.PrintStatements(builder);

                log.Info(builder);
            }
        }

        /// <summary>
        /// Appends, in order, a header with the name, template flag and counts, then each global
        /// event, each local event, the REGION instruction, the variables and each block, indenting
        /// events and blocks by six spaces. A null builder is ignored.
        /// </summary>
        public void PrintStatements(StringBuilder builder)
        {
            if (builder == null)
                return;

            builder.AppendFormat("\n\n ------------------------------\n\nRegion: {0}\nTemplate: {1}\nBlock count: {2}\nGlobal Event Count: {3}\n",
                    Name,
                    Template,
                    ProceduralCmdList.Count,
                    GlobalEventList.Count);

            foreach (EventInstruction inst in GlobalEventList.Values)
            {
                inst.PrintInstruction(builder, "      ");
            }

            builder.AppendFormat("\nLocal Event Count: {0}", LocalEventList.Count);

            foreach (EventInstruction inst in LocalEventList.Values)
            {
                inst.PrintInstruction(builder, "      ");
            }

            builder.Append("\n");
            
            if(RegionInitializeInstruction != null)
            {
                RegionInitializeInstruction.PrintInstruction(builder, "");
            }

            builder.AppendLine("Variables:");

            if (Variables != null)
            {
                builder.AppendLine(Variables.PrintVariables());
            }

            foreach (ScriptInstruction inst in ProceduralCmdList)
            {
                inst.PrintInstruction(builder, "      ");
            }
        }

        /// <summary>
        /// Linear search that returns the first BlockInstruction whose BlockName equals name under
        /// a case-sensitive invariant-culture comparison. Returns null for a null or empty name or
        /// when nothing matches. Example: with blocks Init and init, FindBlock("init") returns the
        /// second.
        /// </summary>
        public BlockInstruction FindBlock(string name)
        {
            BlockInstruction foundBlock = null;
            if (!String.IsNullOrEmpty(name) && ProceduralCmdList != null)
            {
                foreach (var item in ProceduralCmdList)
                {
                    BlockInstruction block = item as BlockInstruction;
                    if (block != null && name.Equals(block.BlockName, StringComparison.InvariantCulture))
                    {
                        foundBlock = block;
                        break;
                    }
                }
            }
            return foundBlock;
        }
    }
}
