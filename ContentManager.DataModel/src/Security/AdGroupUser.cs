using System;
using System.Collections.Generic;
using System.Linq;

using ContentManager.Util;

namespace ContentManager.DataModel.Security
{
    /// <summary>
    /// Active Directory User.
    /// </summary>
    public class AdGroupUser : User
    {
        /// <summary>
        /// Property whose set &amp; get methods will be used by a DataContext as set/get access methods.
        /// </summary>
        private string _domainName;
        public string DomainName
        {
            get { return _domainName; }
            set { _domainName = value; }
        }

        public AdGroupUser()
        { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="identityName">User identity in form of 'domain\name'.</param>
        /// <param name="groups">Collection of group membership.</param>
        public AdGroupUser(string identityName,
            List<Group> groups)
        {
            if (identityName == null)
            {
                throw new ArgumentNullException("identityName");
            }

            // Needs exactly one backslash; "a\b\c" or a name with no domain throws.
            var domainAndName = identityName.Split('\\');
            if (domainAndName.Length != 2)
            {
                throw new ArgumentException("Format of identityName should be domain\\name", "identityName");
            }

            Name = domainAndName[1];
            DomainName = domainAndName[0];
            // The query is deferred, so group ids are read each time AdGroupIds is enumerated, not
            // now.
            AdGroupIds = groups == null ? null : from g in groups select g.UniqueId;
        }

        /// <summary>
        /// Literally identity in form of 'domain\name'.
        /// </summary>
        public override string ToString()
        {
            return DomainName + '\\' + Name;
        }
    }
}
