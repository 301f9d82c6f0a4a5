/*
 * Shared command constants, and the command that plays a named piece of content.
 * PlayRegionContentCommand looks up its index path with FindContentByName over all content, not
 * only qualified content. It plays rather than moves, and never marks the region done on its own.
 */
using RENRORIX.Contracts;
using RENRORIX.ScriptEngineLib.StatementStacks;

namespace RENRORIX.ScriptEngineLib.Commands
{
    public class ScriptCommandStrings
    {
        /// <summary>
        /// Compared, ignoring case, with the first region name in
        /// PlayRegionCommand.GetPartialCommand.
        /// </summary>
        public const string ControllingTemplateGuid = "PLAYLISTREGION";
        public const string SCurrentTemplateGuid = "00000000-0000-0000-0000-000000000000";
        public const string ScheduledTemplateFormatGuid = "ScheduledTemplateFormat";
        public const string ScheduledTemplateIndex = "ScheduledTemplateIndex";
        /// <summary>
        /// Default TemplateIndex of the commands until a caller sets one.
        /// </summary>
        public const int UnknownTemplateIndex = -1 ;
    }

    public class PlayRegionContentCommand : PlayRegionCommand
    {
        protected override bool FindQualifiedContentOnly => false;
        protected override bool IsPlayCommand => true;

        public string ContentName { get; set; }
        public int ContentIndex { get; set; }

        public PlayRegionContentCommand()
        {
            RegionDoneOnNoChange = false;
        }

        protected override int[] GetProcedureIndices(LoopStack contentControlLoop)
        {
            return contentControlLoop.FindContentByName(ContentName, ContentIndex);
        }

        protected override bool SignalDoneIfNoContent()
        {
            return false;
        }
    }
}
