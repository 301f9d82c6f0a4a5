/*
 * Holds the same settings as the SFTP properties class and is serialized to and from XML the same
 * way, except that the password is written only in encrypted form. ExtendedProperties encrypts the
 * in-memory password with a fixed class key when serialized and decrypts it when read back. If
 * decryption fails, the failure is logged and the password is left empty, so the rest of the
 * settings still load.
 */
using System;
using System.Xml.Serialization;
using RENRORIX.Engine;

namespace CommonShared
{
    [XmlRoot]
    public class ZalvatroServicesConnectionProperties : IZalvatroServicesConnectionProperties
    {
        private long _databaseId = 0;
        private const string _susageP = "PLACEHOLDER_ENCRYPTION_KEY"; // This shouldn't change ever because this is what is used to encrypt the password. 

        private string _name = "ZalvatroServicesConnectionProperties";
        private string _companyName = string.Empty;
        /// <summary>
        /// Unlike the SFTP class, the hostname starts empty, so the host must come from XML or
        /// code.
        /// </summary>
        private string _hostname = string.Empty;
        private int _port = 22;
        private string _username = string.Empty;
        private string _password = string.Empty;
        private string _protocol = "Sftp";
        private string _path = string.Empty;
        #region Constructors
        /// <summary>
        /// Default Constructor for Serializing to and from .XML
        /// </summary>
        public ZalvatroServicesConnectionProperties() { }
        #endregion
        #region Properties

        [XmlElement("Name")]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [XmlElement("Company")]
        public string Company
        {
            get { return _companyName; }
            set { _companyName = value; }
        }

        /// <summary>
        /// Never serialized, so it stays 0 after loading from XML.
        /// </summary>
        [XmlIgnore]
        public long DatabaseId
        {
            get { return _databaseId; }
            set { _databaseId = value; }
        }

        /// <summary>
        /// Hostname/IP Address of ZALVATROServices
        /// </summary>
        [XmlElement("Hostname")]
        public string Hostname
        {
            get { return _hostname; }
            set { _hostname = value; }
        }

        /// <summary>
        /// Port to attempt to connect to
        /// </summary>
        [XmlElement("Port")]
        public int Port
        {
            get { return _port; }
            set { _port = value; }
        }

        /// <summary>
        /// Username for Authenticating 
        /// </summary>
        [XmlElement("Username")]
        public string Username
        {
            get { return _username; }
            set { _username = value; }
        }

        /// <summary>
        /// Password for Authenticating
        /// </summary>
        [XmlIgnore]
        public string Password
        {
            // Holds plain text in memory only. XmlIgnore keeps it out of the file, where
            // ExtendedProperties stands in for it.
            get { return _password; }
            set { _password = value; }
        }

        [XmlElement("ExtendedProperties")]
        public string ExtendedProperties
        {
            get
            {
                if (string.IsNullOrEmpty(_password) == false)
                {
                    // Encrypts on every read of the property, so each serialization calls
                    // Crypto.Encrypt with the key constant; Decrypt in the setter uses the same
                    // constant to recover the text.
                    return Crypto.Encrypt(_password, _susageP);
                }
                return string.Empty;
            }
            set
            {
                if (string.IsNullOrEmpty(value) == true)
                {
                    _password = string.Empty;
                    return;
                }

                try
                {
                    // Any exception thrown by Crypto.Decrypt is caught below, so deserialization
                    // of the rest of the object continues.
                    _password = Crypto.Decrypt(value, _susageP);
                }
                catch (Exception ex)
                {
                    // Logging is skipped when no logger named DebugLog is returned; either way the
                    // password ends up empty.
                    var log = MiscUtilityFunctions.GetLogger("DebugLog");
                    if (log != null)
                    {
                        log.Info("Could not decrypt password.", ex);
                    }
                    _password = string.Empty;
                }
            }
        }

        [XmlElement("Protocol")]
        public string Protocol
        {
            get { return _protocol; }
            set { _protocol = value; }
        }

        [XmlElement("Path")]
        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        #endregion
    }
}
