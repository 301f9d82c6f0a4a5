/*
 * A Subject whose membership is a set of user ids, with a legacy User list kept beside it for the
 * obsolete Users property and for XML. Contains answers membership for AccessControlList. When the
 * group and the user are both Active Directory objects, it looks for this group's id in the user's
 * AdGroupIds; otherwise it checks the id set. GetUsers turns the ids back into User objects
 * through IDataLookupHelper and skips ids it cannot find.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using ContentManager.Util;

namespace ContentManager.DataModel.Security
{
    public class Group: Subject
    {
        private const string IsMemberKey = "IsMember";

        private ISet<Guid>  _userIds = new HashSet<Guid>();

        /// <summary>
        /// Users belonging to the Group - use only UserIds.
        /// </summary>
        [XmlIgnore]
        [Obsolete("Use UserIds only.")]
        public virtual IList<User> Users
        {
            get{ return _users; }
            set
            {
                _users = new List<User>(value);
                // Ids are taken from the list only while the id set is empty, so a group that
                // already has ids keeps them and only the legacy list is replaced.
                if (_userIds.Count == 0)
                {
                    foreach (User user in value)
                    {
                        _userIds.Add(user.UniqueId);
                    }
                }
            }
        }

        [XmlArray("Users")]
        public virtual User[] SerializableUsers
        {
            get{ return _users.ToArray(); }
            set
            {
                // Deserializing the legacy array only seeds ids, and again only when none exist;
                // the legacy list is not touched, so the getter keeps returning the previous
                // users.
                if (_userIds.Count == 0)
                {
                    foreach (User user in value)
                    {
                        _userIds.Add(user.UniqueId);
                    }
                }
            }
        }

        /// <summary>
        /// User ids belonging to the Group
        /// </summary>
        [XmlIgnore]
        public virtual IEnumerable<Guid> UserIds
        {
            get { return _userIds; }
            protected internal set { this.ReplaceItems(_userIds, value); }
        }

        /// <summary>
        /// Serializable representation of UserIds
        /// </summary>
        [XmlArray("UserIds")]
        public virtual string[] SerializableUserIds
        {
            get
            {
                var ids = new string[_userIds.Count];
                var i = 0;
                foreach (var id in _userIds)
                {
                    ids[i++] = id.ToString();
                }
                return ids;
            }

            set
            {
                // Replaces the whole id set; each string must parse as a Guid, or new Guid throws
                // FormatException.
                _userIds.Clear();
                foreach (var id in value)
                {
                    _userIds.Add(new Guid(id));
                }
            }
        }

        public virtual bool Contains(User user)
        {
            bool contains = false;
            if (IsActiveDirectoryObject && user.IsActiveDirectoryObject)
            {
                // FirstOrDefault yields default(Guid) when no id matches, so a non-default result
                // means the user lists this group.
                contains = user.AdGroupIds.FirstOrDefault(s => s.Equals(UniqueId)) != default(Guid);
            }
            else
            {
                contains = Contains(user.UniqueId);
            }

            return contains;
        }

        private bool Contains(Guid userId)
        {
            return _userIds.Contains(userId);
        }
 
        public virtual void AddUser(User user)
        {
            // A user whose id is already present is ignored and no change is marked; otherwise
            // both the legacy list and the id set grow.
            if (!_userIds.Contains(user.UniqueId))
            {
                _users.Add(user);
                _userIds.Add(user.UniqueId);

                MarkChanged("Users");
            }
        }

        public virtual void DeleteUser(User user)
        {
            this.Delete(user.UniqueId, _userIds, "Users");
        }

        /// <summary>
        /// Convert a collection of user ids to User objects.
        /// </summary>
        public virtual IList<User> GetUsers(IDataLookupHelper dataHelper)
        {
            // Ids that the helper cannot resolve are dropped, so the result can be shorter than
            // UserIds.
            IList<User> users = new List<User>(_userIds.Count);
            foreach (var userId in _userIds)
            {
                var user = dataHelper.FindUser(userId);
                if (user != null )
                {
                    users.Add(user);
                }
            }
            return users;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// IAssign implementation.
        /// </summary>
        /// <param name="source"></param>
        public override void Assign(object source)
        {
			if (this != source)
			{
                base.Assign(source);

				var group = (Group)source;
                // Ids are copied through the protected setter; the legacy user list is not copied.
                UserIds = group.UserIds;
                IsActiveDirectoryObject = group.IsActiveDirectoryObject;
                AdsPath = group.AdsPath;
			}
		}

        /// <summary>
        /// Get users is now deprecated - use only UserIds.
        /// </summary>
        private IList<User>  _users = new List<User>();
    }
}
