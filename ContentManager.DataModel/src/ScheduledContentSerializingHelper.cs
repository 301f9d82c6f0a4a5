/*
 * Configures SerializingHelper for ScheduledContent items in ScheduledContent elements; on
 * reading, only ScheduledFormatTemplate, ScheduledFormatTemplateRegion and ScheduledCategory are
 * accepted, compared ignoring case, and items typed otherwise are skipped.
 */
using System.Collections.Generic;

namespace ContentManager.DataModel
{
    public class ScheduledContentSerializingHelper : SerializingHelper<ScheduledContent>
    {
        private static readonly List<string> _AcceptableTypes = new List<string> 
                                                                    {
                                                                        "ScheduledFormatTemplate", 
                                                                        "ScheduledFormatTemplateRegion", 
                                                                        "ScheduledCategory"
                                                                    };

        public ScheduledContentSerializingHelper()
        {
            _AcceptedTypes = _AcceptableTypes;
            _MainElementName = "ScheduledContent";
        }
    }
}
