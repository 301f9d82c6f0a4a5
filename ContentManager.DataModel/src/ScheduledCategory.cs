/*
 * A playlist item holding a play order that refines conflict checks against a database copy. When
 * the base check finds a conflict and the database node is also a category, the conflict is marked
 * ignore-only if the two child lists differ by unique id, and this is logged. Expired-content
 * collection is handed to CheckAndAddExpiredScheduledContent.
 */
using System;
using System.Collections.Generic;
using static global::Logging;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Represents an item in a playlist.
    /// </summary>
    public class ScheduledCategory : ScheduledContent
    {
        private PlayOrder _playOrder;
        public virtual PlayOrder PlayOrder
        {
            get
            {
                return _playOrder;
            }
            set
            {
                _playOrder = value;
            }
        }

        /// <summary>
        /// Returns true if the current scheduled category is already in conflict with
        /// an existing database item.
        /// </summary>
        /// <param name="dbNode">node in the database</param>
        public override bool IsInConflict(ExternallyReferencedLevel dbNode, out bool ignoreOnly)
        {
            ignoreOnly = false;
            bool inConflict = base.IsInConflict(dbNode, out ignoreOnly);

            if (inConflict)
            {
                ScheduledCategory dbItem = dbNode as ScheduledCategory;
                if (dbItem != null)
                {
                    // Children are compared only by UniqueId, so edits inside a child don't count.
                    // A different child list sets ignoreOnly. When dbNode is not a category, the
                    // base's ignoreOnly is kept.
                    ignoreOnly = !EqualsHelpers.ListEquals(ScheduledContents, dbItem.ScheduledContents, (x, y) => { return x.UniqueId == y.UniqueId; });
                    if (ignoreOnly)
                    {
                        Logger.Info(String.Format("Logging ignore-only conflict for a dirty scheduled item '{0}' whose set of children were changed by another user.", dbNode));
                    }
                }
            }

            // The conflict result is always the base's. This override only refines ignoreOnly.
            return inConflict;
        }

        public override void AddExpiredScheduledContent(DateTime expireDate, IList<ScheduledContent> expiredContent)
        {
            CheckAndAddExpiredScheduledContent(expireDate, expiredContent);
        }
    }
}
