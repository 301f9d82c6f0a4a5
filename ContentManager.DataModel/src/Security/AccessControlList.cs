/*
 * Holds the access entries attached to one level, identified by LevelId, and answers what access a
 * subject has for an operation. Access picks a resolver by the subject's runtime type. Federated
 * and AD users are matched through the group ids they carry, and a group only through entries that
 * name it directly. A plain user is matched through direct entries and through group membership
 * looked up via IDataLookupHelper. Each resolver scans Entries in list order, so entry order
 * decides the result when several entries match. Equality and hashing use only LevelId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ContentManager.DataModel.Security
{
    [Serializable]
    public class AccessControlList: ExternallyReferencedLevel
    {
        private System.Guid _levelId;
        /// <summary>
        /// The level with which these AccessControlEntries are associated.
        /// </summary>
        [XmlElement("Level")]
        public virtual System.Guid LevelId
        {
            get { return _levelId; }
            set { _levelId = value; }
        }

        /// <summary>
        /// Backing list; the Entries setter replaces its contents through ProcessListChange under
        /// the name "Permissions".
        /// </summary>
        private IList<AccessControlEntry> _entries = new List<AccessControlEntry>();
        [XmlIgnore]
        public virtual IEnumerable<AccessControlEntry> Entries
        {
            get{ return _entries; }
            set{ this.ProcessListChange(_entries, value, "Permissions"); }
        }

        [XmlArray("Entries")]
        public virtual AccessControlEntry[] SerializableEntries
        {
            // The getter copies the entries into a fresh array, and the setter goes through
            // Entries, so a deserialized array takes the same ProcessListChange path.
            get{ return new List<AccessControlEntry>(Entries).ToArray(); }
            set{ Entries = new List<AccessControlEntry>(value); }
        }

        public AccessControlList()
        { }

        public AccessControlList(ExternallyReferencedLevel level)
        {
            LevelId = level.UniqueId;
        }

        private OperationAccess AdGroupUserAccess(AdGroupUser user,
            Operation operation, IDataLookupHelper dataHelper)
        {
            // This rule is shared with FederatedGroupUserAccess: among entries for the operation
            // that name a group the user belongs to, the last one wins until a Deny is seen, and
            // from then on the result stays Deny. Example: entries G1 Allow, G2 Deny, G3 Allow,
            // with the user in all three groups, give Allow, then Deny, then Deny.
            var userAccess = OperationAccess.None;

            // An AD user can be a member of multiple groups, no specific
            // order for groups so use HashSet for efficient Contains lookup
            var idSet = new HashSet<Guid>(user.AdGroupIds);
            foreach (var entry in Entries)
            {
                if (entry.Operation == operation)
                {
                    var subjectId = entry.SubjectId;
                    var group = dataHelper.FindGroup(subjectId);
                    // Groups that are not Active Directory objects are skipped here, even when
                    // their id is in the user's list.
                    if (group != null && group.IsActiveDirectoryObject && 
                        idSet.Contains(group.UniqueId) && userAccess != OperationAccess.Deny)
                    {
                        userAccess = entry.Access;
                    }
                }
            }
            return userAccess;
        }

        private OperationAccess FederatedGroupUserAccess(FederatedUser user,
            Operation operation, IDataLookupHelper dataHelper)
        {
            var userAccess = OperationAccess.None;

            // FederatedUser can be a member of multiple groups, no specific
            // order for groups so use HashSet for efficient Contains lookup
            var idSet = new HashSet<Guid>(user.FederatedGroupIds);
            foreach (var entry in Entries)
            {
                if (entry.Operation == operation)
                {
                    var subjectId = entry.SubjectId;
                    var group = dataHelper.FindGroup(subjectId);
                    // This mirrors the AD case: only groups that are not Active Directory objects
                    // count for a federated user.
                    if (group != null && !group.IsActiveDirectoryObject &&
                        idSet.Contains(group.UniqueId) && userAccess != OperationAccess.Deny)
                    {
                        userAccess = entry.Access;
                    }
                }
            }
            return userAccess;
        }

        private OperationAccess GroupAccess(Group group, Operation operation)
        {
            var groupAccess = OperationAccess.None;

            if (group != null)
            {
                var groupId = group.UniqueId;
                // Unlike the user resolvers, the first entry for this group and operation decides;
                // there is no Deny precedence and no membership check.
                foreach (var entry in Entries)
                {
                    if (entry.Operation == operation && groupId == entry.SubjectId)
                    {
                        groupAccess = entry.Access;
                        break;
                    }
                }
            }
            return groupAccess;
        }

        public override string ToString()
        {
            return base.ToString() + " (level:" + LevelId + ")";
        }

        private OperationAccess UserAccess(IDataLookupHelper dataHelper, User user, Operation operation)
        {
            var userAccess = OperationAccess.None;

            if (user != null)
            {
                var userId = user.UniqueId;
                foreach (var entry in Entries)
                {
                    if (entry.Operation == operation)
                    {
                        var subjectId = entry.SubjectId;
                        // A direct entry for the user wins and ends the scan, even over an earlier
                        // group Deny, so group entries after it are never read.
                        if (userId == subjectId)
                        {
                            // Access for user specifically overrides all.
                            userAccess = entry.Access;
                            break;
                        }

                        // Account for user membership to Group - compare recursively
                        var group = dataHelper.FindGroup(subjectId);
                        // Group entries follow the same last-wins-until-Deny rule as the AD
                        // resolver; Group.Contains decides membership by AD group ids or by stored
                        // user ids.
                        if (group != null && group.Contains(user) && userAccess != OperationAccess.Deny)
                        {
                            userAccess = entry.Access;
                        }
                    }
                }
            }
            return userAccess;
        }

        /// <summary>
        /// Locate the access (Allow, Deny, or None) for a user
        ///   against the entries in this ACL
        /// </summary>
        /// <param name="subject">The user to check</param>
        /// <param name="operation">The operation (task) to check</param>
        /// <returns>Access (Allow, Deny, or None)</returns>
        public virtual OperationAccess Access(Subject subject, Operation operation, IDataLookupHelper dataHelper)
        {
            var access = OperationAccess.None;

            // FederatedGroupUser extends FederatedUser extends User extends Subject
            if (subject is FederatedUser)
            {
                access = FederatedGroupUserAccess((FederatedUser)subject, operation, dataHelper);
            }
            // AdGroupUser extends User extends Subject
            else if (subject is AdGroupUser)
            {
                access = AdGroupUserAccess((AdGroupUser) subject, operation, dataHelper);
            }
            // Group extends Subject
            else if (subject is Group)
            {
                access = GroupAccess((Group) subject, operation);
            }
            // User extends Subject
            else if (subject is User)
            {
                access = UserAccess(dataHelper, (User)subject, operation);
            }

            return access;
        }

        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                // Starts from the base dependents and appends every entry in list order.
                var dependents = new List<ILevel>(base.DependentPersistentItems);
                dependents.AddRange(Entries);

                return dependents;
            }
        }

        /// <summary>
        /// Method for IAssign.
        /// </summary>
        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);

                AccessControlList accessControlList = (AccessControlList) source;
                LevelId = accessControlList.LevelId;
                // When Cloning is set, each entry is copied through CloneEnumerable; otherwise the
                // source's entries are passed to the Entries setter as they are.
                Entries = Cloning ? this.CloneEnumerable(accessControlList.Entries) : accessControlList.Entries;
            }
        }

        public override bool Equals(object obj)
        {
            var equal = false;
            if (obj is AccessControlList)
            {
                var accessControlList = (AccessControlList) obj;
                // Only LevelId counts, matching GetHashCode: two lists for the same level are
                // equal whatever entries they hold.
                equal = LevelId == accessControlList.LevelId;
            }
            return equal;
        }

        public override int GetHashCode()
        {
            return LevelId.GetHashCode();
        }
    }
}
