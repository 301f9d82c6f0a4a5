/*
 * Sets SerializingHelper up for InteractiveClickBehavior items written as elements named
 * InteractiveClickBehavior; on reading, an item whose type attribute names anything outside the
 * seven listed behaviors is skipped.
 */
using System.Collections.Generic;

namespace ContentManager.DataModel
{
    public class BehaviorSerializingHelper : SerializingHelper<InteractiveClickBehavior>
    {
        private static readonly List<string> _AcceptableTypes = new List<string> {
                "PlayContentClickBehavior",
                "ListClickBehavior",
                "PopupDirectoryListClickBehavior",
                "KeyboardEventBehavior",
                "PlayerCommandBehavior",
                "ExecuteScriptBehavior",
                "RestartClickBehavior"
            };

        public BehaviorSerializingHelper()
        {
            _AcceptedTypes = _AcceptableTypes;
            _MainElementName = "InteractiveClickBehavior";
        }
    }
}
