using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel.Security
{
    /// <summary>
    /// A user whose group membership comes from federated sign-in groups, not from directory
    /// groups.
    /// </summary>
    public class FederatedUser: User
    {
        private List<Guid> _federatedGroupIds = new List<Guid>();
        [XmlIgnore]
        public virtual IEnumerable<Guid> FederatedGroupIds
        {
            get { return _federatedGroupIds; }
            set
            {
                // The list is cleared first, so setting null leaves it empty, never null.
                _federatedGroupIds.Clear();
                if (value != null)
                    _federatedGroupIds.AddRange(value);
            }
        }

        public FederatedUser()
        { }

        /// <summary>
        /// Constructor for passing a FederatedUser with Name and aggregated Groups. 
        /// </summary>
        /// <param name="identityName">User identity having name of the Oidc.</param>
        /// <param name="groups">Collection of Oidc membership.</param>
        public FederatedUser(string identityName, List<Group> groups)
        {
            if (identityName == null)
            {
                throw new ArgumentNullException("identityName");
            }

            Name = identityName;
            // The setter copies the ids at once, so later changes to groups have no effect.
            FederatedGroupIds = groups == null ? null : from g in groups select g.UniqueId;
        }
    }
}
