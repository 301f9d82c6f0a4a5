/*
 * Remote connection settings: protocol and path here, host, port, user and password in the base.
 * The Find methods take a channel's own valid properties, or else walk its parent locations and
 * stop at the first valid set. URLs are built from the protocol's scheme and parsed back through
 * the same scheme table. Validate decides per protocol which fields are required. Equals and
 * GetHashCode cover the base fields plus Path and Protocol, while Matches compares the fields one
 * by one, Password included.
 */
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
namespace ContentManager.DataModel
{
    using System;
    using System.Collections.Generic;
    using RENRORIX.Engine;
    using System.Xml.Serialization;
    using ContentManager.Util;

    [Serializable()]
    public class SftpConnectionProperties : ConnectionPropertiesBase
    {
        
        /// <summary>
        /// Find the most appropriate properties for the channel, given that it might inherit its
        /// properties from an ancestor.
        /// </summary>
        /// <param name="channel"></param>
        /// <returns>The connection properties, or else null if it cannot find any.</returns>
        public static SftpConnectionProperties FindRemoteConnectionProperties(Channel channel)
        {
            SftpConnectionProperties props = null;

            // The channel's own properties win when they pass IsValid. Ancestors are consulted
            // only otherwise.
            if (IsValid(channel.SftpConnectionProperties))
            {
                props = channel.SftpConnectionProperties;
            }
            else
            {
                // The callback stops the walk at the first location the iteration yields with
                // valid properties. props stays null if none has any.
                channel.IterateParentLocations ((Location loc, out bool keepGoing) =>
                {
                    keepGoing = true;
                    if (IsValid(loc.SftpConnectionProperties))
                    {
                        props = loc.SftpConnectionProperties;
                        keepGoing = false;
                    }
                });
            }

            return props;
        }

        /// <summary>
        /// Find the most appropriate properties for this channel, given that it might inherit its 
        /// properties from an ancestor.
        /// </summary>
        /// <param name="channel"></param>
        /// <returns>The connection properties, or else null if it cannot find any.</returns>
        public static SftpConnectionProperties FindZalvatroServicesConnectionProperties(Channel channel)
        {
            SftpConnectionProperties props = null;

            if (IsValid(channel.ZalvatroServicesConnectionProperties))
            {
                props = channel.ZalvatroServicesConnectionProperties;
            }
            else
            {
                // Same walk as above, but reading each location's services properties instead.
                channel.IterateParentLocations((Location loc, out bool keepGoing) =>
                {
                    keepGoing = true;
                    if (IsValid(loc.ZalvatroServicesConnectionProperties))
                    {
                        props = loc.ZalvatroServicesConnectionProperties;
                        keepGoing = false;
                    }
                });
            }

            return props;
        }

        /// <summary>
        /// New connections default to the Zalvatro protocol.
        /// </summary>
        private Protocol _protocol = Protocol.Zalvatro;
        
        [ExternalPropertyAttribute("property_protocol")]
        public virtual Protocol Protocol
        {
            get { return _protocol; }
            set { _protocol = value; }
        }

        [XmlIgnore()]
        public virtual string ProtocolString
        {
            get { return this.Protocol.ToString(); }
            set
            {
                // SFTP to Sftp
                if (value == "SFTP")
                {
                    value = "Sftp";
                }

                this.Protocol = (Protocol)Enum.Parse(typeof(Protocol), value);
            }
        }

        /// <summary>
        /// Defaults to empty rather than null.
        /// </summary>
        private string _path = string.Empty;
        [ExternalPropertyAttribute("property_directory")]
        public virtual string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        public static string ProtocolScheme(Protocol p)
        {
            // This one table maps protocols to URL schemes and is used both to build URLs and,
            // through TryParseScheme, to read them back. Any value not listed throws.
            switch (p)
            {
                case Protocol.Ftp: return "ftp";
                case Protocol.Sftp: return "sftp";
                case Protocol.Zalvatro: return "ZalvaTro";
                case Protocol.Lan: return "file";
                case Protocol.Http: return "http";
                case Protocol.DigitalChannels: return "https";
                default: throw new ArgumentException("Unknown protocol: " + p, "p");
            }
        }

        public static bool TryParseScheme(string scheme, out Protocol result)
        {
            // Matching ignores case, so "SFTP" gives Sftp and "https" gives DigitalChannels. Enum
            // values are tried in declaration order, and the first match wins.
            foreach (Protocol p in Enum.GetValues(typeof(Protocol)))
            {
                if (string.Equals(ProtocolScheme(p), scheme, StringComparison.OrdinalIgnoreCase))
                {
                    result = p;
                    return true;
                }
            }
            // Ftp is only a placeholder for the out parameter when the method returns false.
            result = Protocol.Ftp;
            return false;
        }

        public override string ToString()
        {
            string result;

            if (this.Protocol == Protocol.Zalvatro)
            {
                result = String.IsNullOrEmpty(Username) ? string.Empty : Username + "@";
                result += "ZalvaTro";
                if (! String.IsNullOrEmpty(Hostname))
                {
                    result += ":" + Hostname;
                }
            }
            else if (this.Protocol == Protocol.Lan)
            {
                result = String.IsNullOrEmpty(Username) ? string.Empty : Username + "@";
                result += Path;
            }
            else
            {
                result = String.IsNullOrEmpty(Username) ? string.Empty : Username + "@";
                // Path follows a "/" unchanged, so a Path of "/dir" gives "//dir". ToUrlString
                // strips that leading slash.
                result = result + ProtocolScheme(this.Protocol) + Uri.SchemeDelimiter + Hostname + ":" + Port + "/" + Path;
            }

            return result;
        }

        public virtual string ToUrlString()
        {
            string urlPrefix = ProtocolScheme(Protocol) + Uri.SchemeDelimiter;

            string alteredHostname = Hostname;
            if (alteredHostname.StartsWith(urlPrefix))
            {
                alteredHostname = alteredHostname.Substring(urlPrefix.Length);
            }

            if (alteredHostname.EndsWith("/"))
            {
                alteredHostname = alteredHostname.Substring(0, alteredHostname.Length - 1);
            }

            string alteredPath = Path;
            if (alteredPath.StartsWith("/"))
            {
                alteredPath = alteredPath.Substring(1);
            }

            return urlPrefix + alteredHostname + ":" + Port + "/" + alteredPath;
        }

        /// <summary>
        /// From a single-string representation, create remote connection properties.
        /// </summary>
        /// <param name="url"></param>
        /// <param name="result"></param>
        /// <returns>True, iff the properties are created.</returns>
        public static bool TryParse(string url, out SftpConnectionProperties result)
        {
            Uri uri;
            // Only absolute URIs are accepted, so a bare host or relative path fails here.
            bool success = Uri.TryCreate(url, UriKind.Absolute, out uri);
            if (! success)
            {
                result = null;
                return false;
            }

            // The result is allocated before the scheme is checked and reset to null if the check
            // fails.
            result = new SftpConnectionProperties();
            Protocol protocol;
            bool goodScheme = TryParseScheme (uri.Scheme, out protocol);
            if (! goodScheme)
            {
                result = null;
                return false;
            }

            result.Protocol = protocol;


            if (result.Protocol == Protocol.Lan)
            {
                // Lan keeps the entire original url string as Path. Hostname and Port are left
                // unset.
                result.Path = url;
            }
            else
            {
                result.Hostname = uri.Host;
                result.Path = uri.PathAndQuery;
                if (uri.Port >= 0)
                {
                    result.Port = uri.Port;
                }
            }
            return true;
        }

        public override bool Equals (object obj)
        {
            SftpConnectionProperties that = obj as SftpConnectionProperties;
            if (that == null)
            {
                return false;
            }
            
            if (this == obj)
            {
                return true;
            }

            // Equality adds Path and Protocol to the base comparison. GetHashCode combines the
            // base hash with the same two values, so equal objects hash alike.
            return base.Equals(obj) &&
                   this.Path == that.Path &&
                   this.Protocol == that.Protocol;
        }

        public override int GetHashCode()
        {
            return HashHelper.GetHashCode<int, Enum, string>(base.GetHashCode(), Protocol, this.Path);
        }

        public override void Assign (object source)
        {
            if (!object.ReferenceEquals(this, source))
            {
                base.Assign (source);
                // The cast throws if source is not SftpConnectionProperties, after base.Assign has
                // already run.
                SftpConnectionProperties that = (SftpConnectionProperties)source;
                Path = that.Path;
                Protocol = that.Protocol;
            }
        }

        public virtual bool Matches(SftpConnectionProperties that)
        {
            // Compares the connection fields directly, Password included, instead of going through
            // Equals. A null argument never matches.
            return
                that != null &&
                this.Hostname == that.Hostname &&
                this.Password == that.Password &&
                this.Path == that.Path &&
                this.Port == that.Port &&
                this.Protocol == that.Protocol &&
                this.Username == that.Username;
        }
        
        public static void GetDomainAndUser(string fullUsername, out string domain, out string user)
        {
            if (string.IsNullOrEmpty (fullUsername))
            {
                domain = string.Empty;
                user = string.Empty;
                return;
            }

            string[] parts = fullUsername.Split (new char[]{'\\'}, 2);
            if (parts.Length == 2)
            {
                domain = parts[0];
                user = parts[1];
            }
            else if (parts.Length == 1)
            {
                domain = string.Empty;
                user = parts[0];
            }
            else
            {
                domain = string.Empty;
                user = string.Empty;
            }
        }

        public virtual void GetDomainAndUser(out string domain, out string user)
        {
            GetDomainAndUser(this.Username, out domain, out user);
        }

        /// <summary>
        /// Per-field validity flags. IsValid is true only when all three are true.
        /// </summary>
        public class Validity
        {
            public readonly bool IsHostnameValid;
            public readonly bool IsUsernameValid;
            public readonly bool IsPathValid;
            
            public Validity (bool isHostnameValid, bool isUsernameValid, bool isPathValid)
            {
                this.IsHostnameValid = isHostnameValid;
                this.IsUsernameValid = isUsernameValid;
                this.IsPathValid = isPathValid;
            }
            
            public bool IsValid
            { 
                get { return this.IsHostnameValid && this.IsUsernameValid && this.IsPathValid; }
            }        
        }
        
        public static bool IsValid(SftpConnectionProperties props)
        {
            return props != null && IsValid(props.Protocol, props.Username, props.Hostname, props.Path);
        }
        
        public static bool IsValid(Protocol protocol, string username, string hostname, string path)
        {
            return SftpConnectionProperties.Validate(protocol, username, hostname, path).IsValid;
        }
        
        public static SftpConnectionProperties.Validity Validate (Protocol protocol, string username, string hostname, string path)
        {
            bool hostnameValid = true;
            bool usernameValid = true;
            bool pathValid = true;
            
            // A hostname is required for Ftp, Sftp, Zalvatro and Http. A username is required only
            // for Ftp and Sftp. A path is required only for Lan, where whitespace counts as
            // missing. Fields a protocol does not require stay valid. For example, Lan with no
            // hostname and a path of "  " fails on the path alone.
            if (protocol == Protocol.Ftp || protocol == Protocol.Sftp || protocol == Protocol.Zalvatro || protocol == Protocol.Http)
            {
                if (string.IsNullOrEmpty(hostname))
                {
                    hostnameValid = false;
                }
            }
            
            if (protocol == Protocol.Ftp || protocol == Protocol.Sftp)
            {
                if (string.IsNullOrEmpty(username))
                {
                    usernameValid = false;
                }
            }
            
            if (protocol == Protocol.Lan)
            {
                if (string.IsNullOrWhiteSpace (path))
                {
                    pathValid = false;
                }
            }
            
            return new Validity (hostnameValid, usernameValid, pathValid);
        }

        public IZalvatroServicesConnectionProperties ToZalvatroServicesConnectionProperties()
        {
            string domain;
            string user;
            // The base username is split so the domain part can be sent as Company and only the
            // user part as Username.
            GetDomainAndUser (out domain, out user);

            // Protocol is sent as the enum name from ProtocolString, not as the URL scheme.
            var result = new CommonShared.ZalvatroServicesConnectionProperties()
            {
                Name = Name,
                DatabaseId = DatabaseId,
                Protocol = ProtocolString,
                Hostname = Hostname,
                Port = Port,
                Path = Path,
                Company = domain,
                Username = user,
                Password = Password
            };

            return result;
        }
    }

    public class SftpConnectionPropertiesComparer : IEqualityComparer<SftpConnectionProperties>
    {
        /// <summary>
        /// A shared instance. The private constructor allows no other.
        /// </summary>
        public static readonly SftpConnectionPropertiesComparer Default = new SftpConnectionPropertiesComparer();

        private SftpConnectionPropertiesComparer()
        {
        }

        #region IEqualityComparer<SftpConnectionProperties> Members

        public bool Equals(SftpConnectionProperties x, SftpConnectionProperties y)
        {
            // Two nulls are equal, and null against non-null is not. Otherwise the overridden
            // Equals decides. A null value hashes to 0.
            return ((x == null && y == null) ||
                    (x != null && y != null && x.Equals(y)));
        }

        public int GetHashCode(SftpConnectionProperties obj)
        {
            return obj == null ? 0 : obj.GetHashCode();
        }

        #endregion
    }
}
