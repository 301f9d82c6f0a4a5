/*
 * Shared base for users and groups that keeps a description plus directory and Kerberos identity
 * fields. Every write goes through ProcessChange so the change is tracked, and Assign copies all
 * five fields through those setters after the base copy.
 */
using System;
using System.Xml.Serialization;

namespace ContentManager.DataModel.Security
{
    [Serializable]
    [XmlInclude(typeof(User))]
    [XmlInclude(typeof(Group))]
    public abstract class Subject : ExternallyReferencedLevel
    {
        private string _description;
        private bool _isActiveDirectoryObject;
        private string _adsPath;
        private bool _isKerberosCredential;
        private string _kerberosServicePrincipal;

        public virtual string Description
        {
            get { return _description; }
            set { ProcessChange(ref _description, value, "Description"); }
        }

        public virtual bool IsActiveDirectoryObject
        {
            get { return _isActiveDirectoryObject; }
            set
            {
                // The boolean setters skip ProcessChange entirely when the value is unchanged.
                if (IsActiveDirectoryObject != value)
                {
                    ProcessChange(ref _isActiveDirectoryObject, value, "Active Directory");
                }
            }
        }

        public virtual string AdsPath
        {
            get { return _adsPath; }
            // The path and principal setters pass Changed to ProcessChange, unlike Description and
            // the boolean setters.
            set { ProcessChange(ref _adsPath, value, "Active Directory Path", Changed); }
        }

        public virtual bool IsKerberosCredential
        {
            get { return _isKerberosCredential; }
            set
            {
                if (IsKerberosCredential != value)
                {
                    ProcessChange(ref _isKerberosCredential, value, "Kerberos Credential");
                }
            }
        }

        public virtual string KerberosServicePrincipal
        {
            get { return _kerberosServicePrincipal; }
            set { ProcessChange(ref _kerberosServicePrincipal, value, "Kerberos Service Principal", Changed); }
        }

        public override void Assign(Object source)
        {
            if (this != source)
            {
                base.Assign(source);
                // Direct cast: a source of another type throws InvalidCastException after
                // base.Assign has already run.
                var s = (Subject)source;
                Description = s.Description;
                IsActiveDirectoryObject = s.IsActiveDirectoryObject;
                AdsPath = s.AdsPath;
                IsKerberosCredential = s.IsKerberosCredential;
                KerberosServicePrincipal = s.KerberosServicePrincipal;
            }
        }
    } // Subject class
} // ContentManager.DataModel.Security namespace
