/*
 * Configures SerializingHelper for TriggeredBehavior elements whose type attribute, if any, is
 * TriggeredBehavior, compared ignoring case.
 */
using System.Collections.Generic;

namespace ContentManager.DataModel
{
    public class TriggeredBehaviorSerializingHelper : SerializingHelper<TriggeredBehavior>
    {
        private static readonly List<string> _AcceptableTypes = new List<string> {
                "TriggeredBehavior"
            };

        public TriggeredBehaviorSerializingHelper()
        {
            _AcceptedTypes = _AcceptableTypes;
            _MainElementName = "TriggeredBehavior";
        }
    }
}
