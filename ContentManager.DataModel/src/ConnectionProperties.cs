using System;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

using ContentManager.Util;
using ContentManager.Util.Misc;

namespace ContentManager.DataModel
{
    /// <summary>
    /// This class holds the connection properties needed to make a proper connection with the telnet server.  It is serializable.
    /// </summary>
    public abstract class ConnectionPropertiesBase : BaseLevel
    {
        #region Properties

        /// <summary>
        /// The name we use to encrypt the passwords.
        /// </summary>
        private const string _susageP = "susageP";

        /// <summary>
        /// Holds the value for Hostname.
        /// </summary>
        string _hostname = String.Empty;

        /// <summary>
        /// Holds the value for Username.
        /// </summary>
        string _username = String.Empty;

        /// <summary>
        /// Holds the value for Password.
        /// </summary>
        string _password = String.Empty;

        /// <summary>
        /// Holds the value for Port.
        /// </summary>
        int _port = (int)PortNumber.Ssh;

        /// <summary>
        /// This property doesn't need to be serialized because I know the name of this instance by the file name of the parent directory.
        /// </summary>
        [XmlIgnore]
        public override string Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }

        /// <summary>
        /// Gets/sets the hostname.
        /// </summary>
        [ExternalProperty("property_server")]
        public virtual string Hostname
        {
            get { return _hostname; }
            set { _hostname = value; }
        }

        /// <summary>
        /// Gets/sets the username to use when connecting to the server.
        /// </summary>
        [ExternalProperty("property_userName")]
        public virtual string Username
        {
            get { return _username; }
            set { _username = value; }
        }
        /// <summary>
        /// Gets/sets the password to use when connecting to the server.
        /// </summary>
        [XmlIgnore]
        [ExternalProperty("property_password")]
        public virtual string Password
        {
            get { return _password; }
            set { _password = value; }
        }
        /// <summary>
        /// Gets/sets the password to use when connecting to the server as an extended property for versioned database communications.
        /// </summary>
        public virtual string ExtendedProperties
        {
            get
            {
                // Password is XmlIgnore, so this encrypted form is how it persists. An empty
                // password gives an empty string and is never encrypted.
                if (!String.IsNullOrEmpty(_password))
                    return CryptDeprecated.Encrypt(_password, _susageP);
                return String.Empty;
            }
            set
            {
                // Null or empty input clears the password.
                if (String.IsNullOrEmpty(value))
                    _password = String.Empty;
                else
                {
                    try
                    {
                        // Decrypt uses the same _susageP name as Encrypt above, and a value
                        // encrypted with anything else is expected to fail here.
                        _password = CryptDeprecated.Decrypt(value, _susageP);
                    }
                    catch (Exception e)
                    {
                        // A value that cannot be decrypted is logged at info level and leaves the
                        // password empty, so loading continues instead of throwing.
                        Logging.Logger.Info("Could not decrypt password.", e);
                        _password = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Gets/sets the port to connect into at the remote server.
        /// </summary>
        [ExternalProperty("property_port")]
        public virtual int Port
        {
            get { return _port; }
            set { _port = value; }
        }
        #endregion

        #region Copy-On-Demand

        /// <summary>
        /// Overrides the default equality method to treat this instance as a value type.
        /// </summary>
        /// <param name="obj">The object we are testing against.</param>
        /// <returns>True if we are equal or false otherwise.</returns>
        public override bool Equals(object obj)
        {
            ConnectionPropertiesBase connPropsObj = obj as ConnectionPropertiesBase;
            if (connPropsObj == null)
                return false;

            if (this == obj) return true;

            // All four fields, including Password, take part. GetHashCode combines the same four,
            // so equal instances hash alike.
            return Hostname == connPropsObj.Hostname && Username == connPropsObj.Username && Port == connPropsObj.Port && Password == connPropsObj.Password;
        }
        /// <summary>
        /// Overrides the hash method to get a uniform hash code.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            return HashHelper.GetHashCode(Hostname, Username, Port, Password);
        }
        /// <summary>
        /// This method assigns values from the source object to this object (when they are not equal).
        /// </summary>
        /// <param name="source">The source object to assign fields from.</param>
        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);

                ConnectionPropertiesBase trueSource = (ConnectionPropertiesBase)source;
                Hostname = trueSource.Hostname;
                // Password is copied in plain form through its property, not through
                // ExtendedProperties.
                Password = trueSource.Password;
                Port = trueSource.Port;
                Username = trueSource.Username;
            }
        }
        #endregion
    }

    /// <summary>
    /// This class holds the connection properties needed to make a proper connection with the SMTP server.  It is serializable.
    /// </summary>
    [Serializable]
    public class SmtpConnectionProperties : ConnectionPropertiesBase
    {
        /// <summary>
        /// Constructs a connection properties instance with port 25 as default.
        /// </summary>
        public SmtpConnectionProperties() : base()
        {
            // This runs after the base field initializer, replacing its Ssh default with the SMTP
            // port.
            Port = (int)PortNumber.Smtp;
        }

        /// <summary>
        /// Gets/sets whether to use a secure connection to the SMTP server.
        /// </summary>
        public virtual bool UseSecureConnection
        {
            get { return _useSecureConnection; }
            set { _useSecureConnection = value; }
        }
        /// <summary>
        /// Holds the value for UseSecureConnection.
        /// </summary>
        bool _useSecureConnection = false;

        /// <summary>
        /// Gets/sets the source email address to use.
        /// </summary>
        public virtual string SourceEmailAddress
        {
            get { return _sourceEmailAddress; }
            set { _sourceEmailAddress = value; }
        }
        /// <summary>
        /// Holds the value for SourceEmailAddress.
        /// </summary>
        string _sourceEmailAddress = null;

        /// <summary>
        /// Determines if the parameter passed in is a valid connection.
        /// </summary>
        public static bool IsValid(SmtpConnectionProperties props)
        {
            // The null and blank checks come first. That way the regex is never given null, which
            // Regex.IsMatch would reject with ArgumentNullException.
            return props != null && !string.IsNullOrWhiteSpace(props.Hostname) && !string.IsNullOrWhiteSpace(props.SourceEmailAddress) &&
                IsValidEmailAddress(props.SourceEmailAddress);
        }
        /// <summary>
        /// Returns whether the address string is a conforming email address.
        /// </summary>
        public static bool IsValidEmailAddress(string address)
        {
            return Regex.IsMatch(address, @"\S+@\S+\.\S+");
        }
        #region Copy-On-Demand

        /// <summary>
        /// Overrides the default equality method to treat this instance as a value type.
        /// </summary>
        /// <param name="obj">The object we are testing against.</param>
        /// <returns>True if we are equal or false otherwise.</returns>
        public override bool Equals(object obj)
        {
            SmtpConnectionProperties compareTo = obj as SmtpConnectionProperties;
            if (compareTo == null)
                return false;

            if (this == obj) return true;

            // base.Equals compares the four shared connection fields, and then the two SMTP-only
            // fields are compared.
            return base.Equals(obj) && UseSecureConnection == compareTo.UseSecureConnection && SourceEmailAddress == compareTo.SourceEmailAddress;
        }
        /// <summary>
        /// Overrides the hash method to get a uniform hash code.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // The base hash is combined with the two SMTP fields, matching what Equals compares.
            return HashHelper.GetHashCode(base.GetHashCode(), UseSecureConnection, SourceEmailAddress);
        }
        /// <summary>
        /// This method assigns values from the source object to this object (when they are not equal).
        /// </summary>
        /// <param name="source">The source object to assign fields from.</param>
        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);

                SmtpConnectionProperties compareFrom = (SmtpConnectionProperties)source;
                UseSecureConnection = compareFrom.UseSecureConnection;
                // The cast follows base.Assign, so a source that is not an
                // SmtpConnectionProperties throws after the base fields are copied.
                SourceEmailAddress = compareFrom.SourceEmailAddress;
            }
        }
        #endregion
    }
}
