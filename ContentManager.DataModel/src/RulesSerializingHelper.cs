/*
 * Configures SerializingHelper for Rule elements, where SlotTopperRule is the only type name
 * accepted on reading.
 */
using System.Collections.Generic;

namespace ContentManager.DataModel
{
    public class RulesSerializingHelper : SerializingHelper<Rule>
    {
        private static readonly List<string> _AcceptableTypes = new List<string> { "SlotTopperRule" };

        public RulesSerializingHelper()
        {
            _AcceptedTypes = _AcceptableTypes;
            _MainElementName = "Rule";
        }
    }
}
