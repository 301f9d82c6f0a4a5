/*
 * Account record built on Subject: e-mail, password hash, administrator flag and a list of group
 * ids, with each scalar change routed through ProcessChange. The legacy UserName and FullName
 * elements map onto the inherited Name and Description, and group ids are persisted through
 * GroupRefs as an array because AdGroupIds itself is ignored by XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ContentManager.DataModel.Security;

namespace ContentManager.DataModel
{
    [XmlInclude(typeof(AdGroupUser))]
    public class User : Subject
    {
        private string _emailAddress;
        private string _passwordHash;
        private bool _isAdministrator;

        public virtual string EmailAddress
        {
            get { return _emailAddress; }
            set
            {
                ProcessChange(ref _emailAddress, value,
                              "E-mail");
            }
        }

        public virtual string PasswordHash
        {
            get { return _passwordHash; }
            set
            {
                ProcessChange(ref _passwordHash, value,
                              "Password", Changed);
            }
        }

        public virtual bool IsAdministrator
        {
            get { return _isAdministrator; }
            set
            {
                ProcessChange(ref _isAdministrator, value,
                              "Administrator");
            }
        }

        // These are legacy properties, provided for backwards compatibility.
        [XmlElement("UserName")]
        public virtual string LegacyUserName
        {
            get { return Name; }
            set { Name = value; }
        }

        // These are legacy properties, provided for backwards compatibility.
        [XmlElement("FullName")]
        public virtual string LegacyFullName
        {
            get { return Description; }
            set { Description = value; }
        }

        /// <summary>
        /// The list instance is created once and never replaced; AdGroupIds and GroupRefs only
        /// clear and refill it.
        /// </summary>
        private List<Guid> _adGroupIds = new List<Guid>();

        [XmlIgnore]
        public virtual IEnumerable<Guid> AdGroupIds
        {
            get { return _adGroupIds; }
            set
            {
                // Clearing before adding makes assignment replace the contents, and null leaves
                // the list empty.
                _adGroupIds.Clear();
                if (null != value) _adGroupIds.AddRange(value);
            }
        }

        public override string ToString ()
        {
        		string nameText = Name;
 		        string fullName = Description;
 		        // A name "admin" with the description "Site Admin" gives "Site Admin (admin)"; an
 		        // empty description gives just the name.
 		        if (!string.IsNullOrEmpty(fullName))
 		        {
 		            nameText = fullName + " (" + nameText + ")";
 		        }

 		        return nameText;
        }

        public override void Assign(object source)
        {
            if (ReferenceEquals(this, source))
                return;

            base.Assign(source);

            // The source must be a User; the cast throws otherwise.
            User sourceObj = (User) source;
            EmailAddress = sourceObj.EmailAddress;
            IsAdministrator = sourceObj.IsAdministrator;
            PasswordHash = sourceObj.PasswordHash;
        }

        #region Serialization methods
        public virtual Guid[] GroupRefs
        {
            get { return AdGroupIds == null ? new Guid[0] : AdGroupIds.ToArray(); }
            // A null array reaches the AdGroupIds setter as null and ends with an empty list;
            // otherwise the ids are copied in.
            set { AdGroupIds = value != null ? new System.Collections.Generic.List<Guid>(value) : null; }
        }

        #endregion
    }
}
