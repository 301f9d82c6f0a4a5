using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CommonShared
{
    /// <summary>
    /// Current deployment data
    /// </summary>
    [XmlType(TypeName = "DeploymentData")]
    public class DeploymentDataConfig
    {
        /// <summary>
        /// Value used for encrypting the password to appear identical to that encrypted by the router/server.
        /// </summary>
        internal const string _susageP = "ENCRYPTION_KEY_PLACEHOLDER";

        /// <summary>
        /// Specifies a value that represents one of the many retrieval servers for a deployment.
        /// </summary>
        public const string RetrievalServerCmWeb = "CmWeb";

        /// <summary>
        /// Specifies a value that represents one of the many retrieval servers for a deployment.
        /// </summary>
        public const string RetrievalServerZalvatroServices = "ZalvatroServices";

        /// <summary>
        /// Property backing data field for the "Portion" of the UpdateInterval string value.
        /// </summary>
        protected int _UpdateInterval = 3600 * 1000; // 1 hour === 3600 seconds * 1000 milliseconds (One Hour)

        /// <summary>
        /// The interval to retrieve new versions of the menu cache from the router/server.
        /// </summary>
        [XmlElement("UpdateInterval")]
        public string UpdateIntervalStr = "3600000";

        /// <summary>
        /// Retrieval Server string: CmWeb or ZalvatroServices
        /// </summary>
        private string _RetrievalServerStr = RetrievalServerCmWeb;

        /// <summary>
        /// Retrieval server
        /// </summary>
        [XmlElement("RetrievalServer")]
        public string RetrievalServerStr
        {
            get { return _RetrievalServerStr; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // Matching ignores case but the canonical constant is stored, so IsZalvatroService
                    // and serialization see one spelling.
                    if (RetrievalServerCmWeb.Equals(value, System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        // An unrecognized or empty value leaves the current server unchanged,
                        // which starts as CmWeb.
                        _RetrievalServerStr = RetrievalServerCmWeb;
                    }
                    else if (RetrievalServerZalvatroServices.Equals(value, System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        _RetrievalServerStr = RetrievalServerZalvatroServices;
                    }
                }
            }
        }

        /// <summary>
        /// Flag that indicates whether retrieval server is ZalvatroServices.
        /// </summary>
        [XmlIgnoreAttribute]
        public bool IsZalvatroService
        {
            get
            {
                // Anything other than ZalvatroServices, in any case, counts as CmWeb.
                return (!string.IsNullOrEmpty(_RetrievalServerStr) && (RetrievalServerZalvatroServices.Equals(_RetrievalServerStr, System.StringComparison.InvariantCultureIgnoreCase)));
            }
        }

        /// <summary>
        /// Flag that determines whether pulling ads from deployed menu cache is active.
        /// NOTE: Not used, can be deleted in future development
        /// </summary>
        public bool Active = false;

        /// <summary>
        /// Router/server user that has permissions for the host site.
        /// </summary>
        public string User;

        // Section for in-app security fields
        /// <summary>
        /// Password associated with "User" that has permissions
        /// for the host site.
        /// </summary>
        private string _password = string.Empty;

        /// <summary>
        /// Wrapper for xml serialization of the _password. If no password
        /// stored then this will return String.Empty so that the password
        /// string will not be set for the element.
        ///
        /// Any password set will get encypted with the _susageP key
        /// so that the password will be identical to that encrypted
        /// by the router/server.
        /// </summary>
        [XmlElement("ExtendedProperties")]
        public string ExtendedProperties
        {
            get
            {
                // An empty password writes an empty element instead of encrypting an empty string.
                if (!String.IsNullOrEmpty(_password))
                {
                    // Encrypted on every read, so each serialization calls Crypto again.
                    return Crypto.Encrypt(_password, _susageP);
                }

                return String.Empty;
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    _password = String.Empty;
                    return;
                }

                // A value that fails to decrypt, such as one made with another key, is logged and
                // leaves no password rather than aborting deserialization.
                try
                {
                    _password = Crypto.Decrypt(value, _susageP);
                }
                catch (System.Exception ex)
                {
                    // The null-conditional skips logging when no "DebugLog" logger is found.
                    MiscUtilityFunctions.GetLogger("DebugLog")?.Info("Could not decrypt password.", ex);
                    _password = String.Empty;
                }
            }
        }

        /// <summary>
        /// Wrapper for encrypting the _password.
        /// </summary>
        [XmlIgnore]
        public string Password
        {
            get { return _password; }
            // Plain text is held in memory; only the ExtendedProperties form is encrypted.
            set { _password = value; }
        }



        /// <summary>
        /// This is the deployment information of the router/server.
        /// </summary>
        [XmlElement("DeploymentURL")]
        public DeploymentUrl DeploymentURL = new DeploymentUrl();

        /// <summary>
        /// This is the deployment information for resources from the router/server.
        /// </summary>
        [XmlElement("DeploymentResources")]
        public DeploymentResources DeploymentResources = new DeploymentResources();

        /// <summary>
        /// Additional deployment URL data used to customize each request.
        ///
        /// <AdditionalParameters>
        ///  <ParameterPair>
        ///   <Key>userName</Key>
        ///   <Value>00001234</Value>
        ///  </ParameterPair>
        /// </AdditionalParameters>
        ///
        /// IMPORTANT!!! DO NOT change the name of this element,
        /// newer versions of the router "Table Assignment" function call this by name.
        ///
        /// NOTE: This is currently only supported for CM Server.
        /// </summary>
        [XmlElement("AdditionalParameters")]
        public List<ParameterPair> AdditionalParameters = new List<ParameterPair>();

        /// <summary>
        /// Helper for overwriting the existing interface services data with
        /// new data from the router. This is called from the MenuRetrieval
        /// module when it receives new interface services data.
        /// </summary>
        /// <param name="newData"></param>
        public void SetData(DeploymentDataConfig newData)
        {
            // A null update keeps all current settings.
            if (newData == null)
            {
                return;
            }

            #region Set Data
            Active = newData.Active;
            UpdateIntervalStr = newData.UpdateIntervalStr;

            // Reads the backing field directly; the setter keeps the current server if the value
            // is empty or unknown.
            RetrievalServerStr = newData._RetrievalServerStr;

            // Clear any old username, if we've been sent a new one from the router/server.
            // I reversed the logical flow because any time the data is empty it will
            // crash the program
            if (!string.IsNullOrEmpty(newData.User))
            {
                User = newData.User;
            }
            else
            {
                // A missing user clears the old one, so an update always replaces credentials
                // rather than merging them.
                User = null;
            }

            // Clear any old password, if we've been sent a new one from the router/server.
            // I reversed the logical flow because any time the data is empty it will
            // crash the program
            if (!string.IsNullOrEmpty(newData.Password))
            {
                Password = newData.Password;
            }
            else
            {
                // Password may become null here, while ExtendedProperties still writes an empty
                // string for it.
                Password = null;
            }

            // Copies field by field into the existing objects instead of taking newData's
            // instances, so the two configs never share them; a null DeploymentResources or
            // DeploymentURL in newData throws here.
            DeploymentResources.SetResourceData(newData.DeploymentResources.ResourcePage,
                                                newData.DeploymentResources.UriScheme,
                                                newData.DeploymentResources.ServerAddress,
                                                newData.DeploymentResources.DatabaseName,
                                                newData.DeploymentResources.ServiceDirectory);

            DeploymentURL.SetDeploymentURLData(newData.DeploymentURL.DeploymentName,
                                               newData.DeploymentURL.UriScheme,
                                               newData.DeploymentURL.ServerAddress,
                                               newData.DeploymentURL.DatabaseName,
                                               newData.DeploymentURL.ServiceDirectory);

            // Reset the additional parameters and set their data if there is any.
            AdditionalParameters = new List<ParameterPair>();
            if ((newData.AdditionalParameters != null) && (newData.AdditionalParameters.Count > 0))
            {
                foreach (ParameterPair pp in newData.AdditionalParameters)
                {
                    var pp2 = new ParameterPair(pp.Key, pp.Value);
                    // EncryptedValue is copied separately because the constructor takes only the
                    // key and value.
                    pp2.EncryptedValue = pp.EncryptedValue;
                    AdditionalParameters.Add(pp2);
                }
            }
            #endregion
        }

    }
}
