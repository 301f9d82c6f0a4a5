/*
 * Carries the connection settings for a transfer endpoint as an XML-serializable object. Each
 * property reads or writes one backing field, defaults are set on the fields, and the XML
 * attributes decide what is written. DatabaseId and Password are excluded from XML; the password
 * is written and read through ExtendedProperties instead, which here holds it as the same text.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using RENRORIX.Engine;

namespace CommonShared
{
    [XmlRoot]
    public class SftpConnectionProperties : IZalvatroServicesConnectionProperties
    {
        private long _databaseId = 0;

        private string _name = "SftpConnectionProperties";
        private string _companyName = string.Empty;
        private string _hostname = "http://devtest2.example/services";
        /// <summary>
        /// 22 is the usual SSH/SFTP port, which matches the Sftp protocol default below.
        /// </summary>
        private int _port = 22;
        private string _username = string.Empty;
        private string _password = string.Empty;
        private string _protocol = "Sftp";
        private string _path = string.Empty;
        #region Constructors
        /// <summary>
        /// Default Constructor for Serializing to and from .XML
        /// </summary>
        public SftpConnectionProperties() { }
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
        /// Not written to or read from XML, so it stays 0 after deserialization until it is set in
        /// code.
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
            // Excluded from XML directly; ExtendedProperties carries the same value so it survives
            // a round trip.
            get { return _password; }
            set { _password = value; }
        }

        [XmlElement("ExtendedProperties")]
        public string ExtendedProperties
        {
            get
            {
                // Returns the stored password unchanged, or an empty string when it is null or
                // empty, so a null password serializes as empty text.
                if (string.IsNullOrEmpty(_password) == false)
                {
                    return _password;
                }
                return string.Empty;
            }
            set
            {
                // A missing or empty element clears the password to empty rather than leaving the
                // previous value.
                if (string.IsNullOrEmpty(value) == true)
                {
                    _password = string.Empty;
                    return;
                }

                try
                {
                    // The value is stored as read, with no transformation, so the text the getter
                    // writes comes back identical.
                    _password = value;
                }
                catch (Exception)
                {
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
