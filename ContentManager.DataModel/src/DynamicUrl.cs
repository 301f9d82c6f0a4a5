/*
 * Describes where content comes from: an HTTP, file, SQL, UDP or other endpoint, with its path,
 * query parameters whose values may depend on a player context, credentials, headers and SQL
 * connection and command. Setting Path on an absolute non-file URI splits it into a bare path and
 * parsed Query entries. GetResolved, PathAndQueryString and UriOrNull expand %variables% from the
 * context or the environment and re-encode query values to build a Uri. Password is kept encrypted
 * in its field, while connection string and command text are encrypted only in their serialized
 * forms. A lock-guarded static list of search paths lets FindFile locate relative files.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using ContentManager.Util;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Serialized to XML through paired properties: the XmlIgnore members are the typed view, and
    /// the XmlElement or XmlArray members carry the stored form of the same fields.
    /// </summary>
    [Serializable]
    public class DynamicUrl : BaseLevel
    {
        /// <summary>
        /// The upper-case members share values with Get, Post, WebDAV and Sql, so parsing either
        /// spelling yields the same value and checks such as Method == RequestMethod.Sql hold for
        /// both.
        /// </summary>
        public enum RequestMethod
        {
            Get,
            Post,
            WebDAV,
            Sql,
            Udp,
            Photon,
            ftp,
            GET = Get,
            POST = Post,
            SEARCH = WebDAV,
            SQL = Sql
        }

        /// <summary>
        /// These separators are used both to split incoming query strings and to join outgoing ones
        /// in QueryParams and PathAndQueryString.
        /// </summary>
        public static readonly char QuerySeparator = '?';
        public static readonly char QueryPairSeparator = '&';
        public static readonly char NameValueSeparator = '=';

        private string _domain = String.Empty;
        private string _uploadData;
        private bool _useUploadData;
        private RequestMethod _method;
        private string _path = String.Empty;
        /// <summary>
        /// Query keys use the default case-sensitive string comparer, unlike _headers, which uses
        /// Event.Comparer.
        /// </summary>
        private IDictionary<string, DynamicUrlValue> _query = new Dictionary<string, DynamicUrlValue>();
        private string _username = String.Empty;
        private string _password = String.Empty;
        private IDictionary<string, string> _headers = new Dictionary<string, string>(Event.Comparer);
        private bool _cacheData = true;
        /// <summary>
        /// Values that start with this prefix are decrypted with CryptNew; any other stored field
        /// that GetFieldAsClearText reads is treated as the deprecated format and decrypted with
        /// CryptDeprecated.
        /// </summary>
        private const string ENCRYPTED_FIELD_PREFIX = "FW\u007F";
        private const string ENCRYPTED_FIELD_PREFIX_DEPRECATED = "ZALVATRO\u007F";
        /// <summary>
        /// Passed as the key argument to every CryptNew and CryptDeprecated call in this class.
        /// </summary>
        private const string _developers = "ENCRYPTION_KEY_PLACEHOLDER";
        private string _connectionString;
        private string _commandText;
        private DeploymentBehavior _deploymentBehavior;
        private string _deploymentBehaviorVariableName;


        /// <summary>
        /// Assigns through the Path setter, so an absolute URL's query part is parsed into Query
        /// rather than kept in the path.
        /// </summary>
        public DynamicUrl(string path)
        {
            Path = path;
        }

        public DynamicUrl()
            : this(String.Empty)
        {
        }

        /// <summary>
        /// Path stays at its initializer value String.Empty and Method at its default, Get, because
        /// the Path setter is not run here.
        /// </summary>
        public DynamicUrl(DeploymentBehavior behavior)
        {
            _deploymentBehavior = behavior;
        }

        /// <summary>
        /// Overridden only to add XmlIgnore, so the base name is not written to XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public override string Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }

        [ExternalProperty("property_cacheData")]
        public virtual bool CacheData
        {
            get { return _cacheData; }
            set { _cacheData = value; }
        }


        [ExternalProperty("property_path")]
        public virtual string Path
        {
            get { return _path; }
            set
            {
                if (value != null)
                {
                    value = value.Trim();
                }

                if (!String.IsNullOrEmpty(value) && !String.Equals(value, _path))
                {
                    Uri uri;
                    if (Uri.TryCreate(value, UriKind.Absolute, out uri))
                    {
                        if (uri.IsFile)
                        {
                            _path = value;
                        }
                        else
                        {
                            _path = uri.GetComponents(UriComponents.SchemeAndServer | UriComponents.UserInfo | UriComponents.Path | UriComponents.Fragment, UriFormat.Unescaped);
                            string queryString = uri.GetComponents(UriComponents.Query, UriFormat.UriEscaped);
                            ParseQueryString(uri.Scheme, queryString);
                        }
                    }
                    else
                    {
                        _path = value;
                    }
                }
                else if (String.IsNullOrEmpty(value))
                {
                    _path = String.Empty;
                }
            }
        }


        /// <summary>
        /// Rebuilds Query from an escaped query string and returns whether every pair was well
        /// formed and unique. An empty string returns true and leaves Query as it was.
        /// </summary>
        private bool ParseQueryString(string scheme, string qs)
        {
            // This flag is true when the query parsed cleanly and false once a duplicate or
            // malformed pair is seen.
            bool queryIsValid = true;
            if (!String.IsNullOrEmpty(qs))
            {
                // Clears the existing entries first, so the parsed query replaces Query entirely
                // instead of merging with it.
                IDictionary<string, DynamicUrlValue> d = Query;
                d.Clear();

                string[] pairs = qs.Split(QueryPairSeparator);
                MarkChanged("Query");
                foreach (string pair in pairs)
                {
                    string[] nameValue = SplitNameValue(pair);
                    if (nameValue.Length == 1 || nameValue.Length == 2)
                    {
                        string name = Uri.UnescapeDataString(nameValue[0]);
                        if (nameValue.Length == 2)
                        {
                            if (Uri.UriSchemeHttp == scheme || Uri.UriSchemeHttps == scheme)
                            {
                                // For http and https, '+' in a value is form-encoded space, so it
                                // becomes %20 before unescaping: "q=a+b" yields "a b". Other
                                // schemes keep a literal '+', and names are never converted.
                                nameValue[1] = nameValue[1].Replace("+", "%20");
                            }
                        }
                        // A pair with no '=' gets an empty value, so "flag" becomes {flag:""}.
                        string value = nameValue.Length < 2 ? String.Empty : Uri.UnescapeDataString(nameValue[1]);

                        // The first definition of a name wins; later duplicates are logged and
                        // dropped, and the result is marked invalid.
                        if (!d.ContainsKey(name))
                        {
                            d[name] = new DynamicUrlLiteral(value);
                        }
                        else
                        {
                            queryIsValid = false;
                            Logging.Logger.Warn("Query string \"" + qs + "\" is invalid. Parameter \"" +
                                                            name + "\" is already defined in query string. Ignoring subsequent definitions, including \"" +
                                                            pair + "\".");
                        }
                    }
                    else
                    {
                        queryIsValid = false;
                        Logging.Logger.Warn("Query string \"" + qs + "\" is invalid, the part \"" + pair + "\" in particular.");
                    }
                }
            }

            return queryIsValid;
        }


        /// <summary>
        /// Not written to XML directly; SerializedNameValuePairs carries the entries, and the
        /// setter hands the new dictionary to ProcessDictionaryChange together with the current
        /// one.
        /// </summary>
        [ExternalProperty("property_queryParameters")]
        [System.Xml.Serialization.XmlIgnore]
        public virtual IDictionary<string, DynamicUrlValue> Query
        {
            get { return _query; }
            set
            {
                this.ProcessDictionaryChange(_query, value);
            }
        }


        /// <summary>
        /// The XML form of Query, written as an array under the element "Query".
        /// </summary>
        [System.Xml.Serialization.XmlArray("Query")]
        public virtual DynamicUrlNameValuePair[] SerializedNameValuePairs
        {
            get
            {
                IDictionary<string, DynamicUrlValue> d = Query;
                // The array is sized from Count and filled in dictionary enumeration order.
                DynamicUrlNameValuePair[] l = new DynamicUrlNameValuePair[d.Count];
                int i = 0;
                foreach (string name in d.Keys)
                {
                    DynamicUrlNameValuePair nvp = new DynamicUrlNameValuePair(name, d[name]);
                    l[i] = nvp;
                    ++i;
                }
                return l;
            }

            set
            {
                // Clears and refills the existing Query dictionary in place; for a repeated name
                // in the array, the last entry wins.
                IDictionary<string, DynamicUrlValue> d = Query;
                d.Clear();
                if (value != null)
                {
                    foreach (DynamicUrlNameValuePair nvp in value)
                    {
                        d[nvp.Name] = nvp.Value;
                    }
                }
            }
        }


        /// <summary>
        /// Compared by Matches and added to GetDescriptiveFileName only when UseUploadData is set.
        /// </summary>
        [ExternalProperty("property_uploadData")]
        public virtual string UploadData
        {
            get { return _uploadData; }
            set { _uploadData = value; }
        }

        [ExternalProperty("property_useUploadData")]
        public virtual bool UseUploadData
        {
            get { return _useUploadData; }
            set { _useUploadData = value; }
        }

        /// <summary>
        /// Enum.Parse throws on an unknown name, whereas MethodString ignores one.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public virtual string SerializableMethod
        {
            get { return _method.ToString(); }
            set { _method = (RequestMethod) Enum.Parse(typeof (RequestMethod), value); }
        }

        [ExternalProperty("property_method")]
        [System.Xml.Serialization.XmlIgnore]
        public virtual RequestMethod Method
        {
            get { return _method; }
            set { _method = value; }
        }

        /// <summary>
        /// The XML element "Method". Parsing is case-sensitive, so "POST" sets Post, while "post"
        /// or an unknown name leaves the current method unchanged.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "Method")]
        public string MethodString
        {
            get { return _method.ToString(); }
            set
            {
                try
                {
                    RequestMethod scaleModeValue;
                    if (Enum.TryParse(value, false, out scaleModeValue))
                    {
                        _method = scaleModeValue;
                    }
                }
                catch (Exception ex)
                {
                    Logging.Logger.Error("set MethodString: Unexpected exception.", ex);
                }
            }
        }

        [ExternalProperty("property_userName")]
        public virtual string Username
        {
            get { return _username; }
            set { _username = value; }
        }

        /// <summary>
        /// The getter returns the stored ciphertext; callers that need the plain password use
        /// GetPasswordAsClearText. The setter stores null as empty.
        /// </summary>
        [ExternalProperty("property_password")]
        public virtual string Password
        {
            get { return _password; }
            set { _password = EncryptedValue(value); }
        }

        /// <summary>
        /// Returns null as empty and returns already-prefixed values unchanged, so a value copied
        /// from another instance's Password getter is not encrypted twice. Other values become the
        /// new prefix plus CryptNew output.
        /// </summary>
        private static string EncryptedValue(string value)
        {
            string encryptedValue = value == null ? String.Empty : value;
            if (!String.IsNullOrEmpty(value) && !IsEncrypted(value))
            {
                encryptedValue = ENCRYPTED_FIELD_PREFIX + CryptNew.Encrypt(value, _developers);
            }
            return encryptedValue;
        }

        public virtual string GetPasswordAsClearText()
        {
            return GetFieldAsClearText(_password, "password");
        }

        /// <summary>
        /// A field without the new prefix is decrypted as the deprecated format after skipping that
        /// prefix's length. Any decryption failure is logged and gives an empty string, so callers
        /// never see an exception from here.
        /// </summary>
        private string GetFieldAsClearText(string field, string fieldName)
        {
            string clearText = String.Empty;

            try
            {
                if (!String.IsNullOrEmpty(field))
                {
                    clearText =
                        field.StartsWith(ENCRYPTED_FIELD_PREFIX) ?
                        CryptNew.Decrypt(field.Substring(ENCRYPTED_FIELD_PREFIX.Length), _developers) :
                        CryptDeprecated.Decrypt(field.Substring(ENCRYPTED_FIELD_PREFIX_DEPRECATED.Length), _developers);
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error while trying to decrypt " + fieldName + ". Possibly a hacker foolin' around!", ex);
                clearText = String.Empty;
            }

            return clearText;
        }

        /// <summary>
        /// Checks only for either prefix; plain text that happens to start with one also counts as
        /// encrypted.
        /// </summary>
        public static bool IsEncrypted(string value)
        {
            return value != null && (value.StartsWith(ENCRYPTED_FIELD_PREFIX) || value.StartsWith(ENCRYPTED_FIELD_PREFIX_DEPRECATED));
        }

        /// <summary>
        /// Null is ignored and keeps the previous domain, so Domain never becomes null through this
        /// setter.
        /// </summary>
        [ExternalProperty("property_domain")]
        public virtual string Domain
        {
            get { return _domain; }
            set
            {
                if (value != null)
                {
                    _domain = value;
                }
            }
        }

        /// <summary>
        /// Equality is Matches with its default case-insensitive comparison; GetHashCode is kept
        /// consistent with that.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is DynamicUrl))
                return false;
            if (this == obj)
                return true;
            return Matches((DynamicUrl) obj);
        }

        /// <summary>
        /// Held in memory as clear text; only EncryptedConnectionString and
        /// SerializableConnectionString expose it encrypted.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [ExternalProperty("property_connectionString")]
        public virtual string ConnectionString
        {
            get
            {
                return _connectionString;
            }
            set
            {
                _connectionString = value;
            }
        }

        /// <summary>
        /// The getter encrypts on every read. The setter decrypts prefixed input and keeps plain
        /// input as it is, so either form can be assigned.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public virtual string EncryptedConnectionString
        {
            get
            {
                return EncryptedValue(_connectionString);
            }
            set
            {
                ConnectionString = IsEncrypted(value) ? GetFieldAsClearText(value, "connection string") : value;
            }
        }

        /// <summary>
        /// The XML element "ConnectionString". It always writes ciphertext, and on read the setter
        /// sets the field directly instead of going through the virtual ConnectionString property.
        /// </summary>
        [System.Xml.Serialization.XmlElement("ConnectionString")]
        public virtual string SerializableConnectionString
        {
            get
            {
                return EncryptedValue(_connectionString);
            }
            set
            {
                _connectionString = IsEncrypted(value) ? GetFieldAsClearText(value, "connection string") : value;
            }
        }

        /// <summary>
        /// Held in clear text like ConnectionString; the Encrypted and Serializable variants below
        /// wrap it the same way.
        /// </summary>
        [ExternalProperty("property_commandText")]
        [System.Xml.Serialization.XmlIgnore]
        public virtual string CommandText
        {
            get
            {
                return _commandText;
            }
            set
            {
                _commandText = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public virtual string EncryptedCommandText
        {
            get
            {
                return EncryptedValue(_commandText);
            }
            set
            {
                CommandText = IsEncrypted(value) ? GetFieldAsClearText(value, "connection string") : value;
            }
        }

        /// <summary>
        /// The XML element "CommandText". It is encrypted on write and decrypted on read when the
        /// prefix is present.
        /// </summary>
        [System.Xml.Serialization.XmlElement("CommandText")]
        public virtual string SerializableCommandText
        {
            get
            {
                return EncryptedValue(_commandText);
            }
            set
            {
                _commandText = IsEncrypted(value) ? GetFieldAsClearText(value, "command text") : value;
            }
        }

        /// <summary>
        /// Matches compares strings case-insensitively by default, so this hash is case-insensitive
        /// and uses only the fields that Matches compares for the method.
        /// </summary>
        public override int GetHashCode()
        {
            // Path and SQL strings are hashed case-insensitively to agree with the default
            // Matches. Username, password and query keys are hashed case-sensitively, like the ==
            // and TryGetValue checks there. Summing the terms makes the result independent of
            // dictionary order; for example, SQL URLs whose connection strings differ only in case
            // hash alike.
            StringComparer ci = StringComparer.InvariantCultureIgnoreCase;
            int hashCode = Method.GetHashCode() + (_cacheData ? 17 : 0);
            if (RequestMethod.Sql == Method)
            {
                return hashCode
                       + (_connectionString == null ? 0 : ci.GetHashCode(_connectionString))
                       + (_commandText == null ? 0 : ci.GetHashCode(_commandText));
            }
            hashCode += (_path == null ? 0 : ci.GetHashCode(_path))
                        + (_username == null ? 0 : _username.GetHashCode())
                        + (_password == null ? 0 : _password.GetHashCode());
            foreach (KeyValuePair<string, DynamicUrlValue> kvp in _query)
            {
                hashCode += kvp.Key.GetHashCode() + kvp.Value.GetHashCode();
            }

            return hashCode;
        }

        /// <summary>
        /// SQL URLs have no path, so they count as empty when their connection string is empty; all
        /// other methods are judged by Path.
        /// </summary>
        public static bool IsNullOrEmpty(DynamicUrl url)
        {
            if (url == null)
            {
                return true;
            }
            if (url._method == RequestMethod.Sql)
            {
                return String.IsNullOrEmpty(url._connectionString);
            }
            return String.IsNullOrEmpty(url.Path);
        }

        /// <summary>
        /// Resolves where no player context is available, against DummyContext.
        /// </summary>
        public virtual DynamicUrl GetResolved()
        {
            return GetResolved(DummyContext);
        }

        /// <summary>
        /// Works on a clone so the source keeps its variables. Expanding _path goes through the
        /// Path setter, which re-parses any query in the expanded URL. Every Query value is then
        /// replaced by a literal holding its value in context, so resolving the result again
        /// changes nothing.
        /// </summary>
        public virtual DynamicUrl GetResolved(IPlayerContext context)
        {
            DynamicUrl resolved = (DynamicUrl) Clone();
            
            // Resolve path
            resolved.Path = ExpandedPath(_path, context);

            // Resolve query values.
            NameValueCollection qsc = QueryCollection(context);
            foreach (string key in qsc.Keys)
            {
                resolved.Query[key] = new DynamicUrlLiteral(qsc[key]);
            }

            // Resolve properties:
            resolved.ResolveDeploymentBehaviorFromVariables(context);

            return resolved;
        }

        /// <summary>
        /// Escapes each name and value and joins the pairs with '&amp;'. '=' is written only when
        /// both are non-empty, so {x:"a b", y:""} gives "x=a%20b&amp;y". No leading '?' is added
        /// here.
        /// </summary>
        private string QueryParams(IPlayerContext context)
        {
            StringBuilder builder = new StringBuilder();
            bool first = true;
            foreach (string name in Query.Keys)
            {
                DynamicUrlValue param = Query[name];
                string eName = Uri.EscapeDataString(name);
                string value = param.Value(context);
                string eValue = String.Empty;
                if (!String.IsNullOrEmpty(value))
                {
                    eValue = Uri.EscapeDataString(value);
                }
                if (first)
                {
                    first = false;
                }
                else
                {
                    builder.Append(QueryPairSeparator);
                }
                builder.Append(eName);
                if (!String.IsNullOrEmpty(eName) && !String.IsNullOrEmpty(eValue))
                {
                    builder.Append(NameValueSeparator);
                }
                builder.Append(eValue);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Evaluates each query value against the context. Values are not escaped, and the
        /// collection is sized to the key count.
        /// </summary>
        public virtual NameValueCollection QueryCollection(IPlayerContext context)
        {
            NameValueCollection c = new NameValueCollection(Query.Keys.Count);
            foreach (string name in Query.Keys)
            {
                string value = Query[name].Value(context);
                c.Add(name, value);
            }
            return c;
        }

        /// <summary>
        /// The count limit of 2 keeps later '=' characters in the value: "a=b=c" yields ["a",
        /// "b=c"], and "a" yields ["a"].
        /// </summary>
        public static string[] SplitNameValue(string s)
        {
            return s.Split(new[] { NameValueSeparator }, 2);
        }

        /// <summary>
        /// Same as UriOrNull, but failure throws ApplicationException with ToString in the message
        /// instead of returning null.
        /// </summary>
        public virtual Uri ToUri(IPlayerContext context)
        {
            Uri ret = UriOrNull(context);
            if (ret == null)
            {
                throw new ApplicationException("Invalid Dynamic URL: " +  this);
            }
            return ret;
        }

        /// <summary>
        /// Absolute non-file URIs are rendered by Uri.ToString, and file or relative ones by their
        /// original string. The result is empty when no URI can be built.
        /// </summary>
        public virtual string ToUrlString(IPlayerContext context)
        {
            string ret = String.Empty;
            Uri uri = UriOrNull(context);
            if (uri != null)
            {
                ret = uri.IsAbsoluteUri && !uri.IsFile ? 
                    uri.ToString() :
                    uri.OriginalString;
            }
            return ret;
        }

        /// <summary>
        /// An empty path gives null. Other paths get their expansion and query first, and
        /// RelativeOrAbsolute lets plain relative paths such as "data/x.xml" succeed.
        /// </summary>
        public virtual Uri UriOrNull(IPlayerContext context)
        {
            Uri location = null;
            string path = Path;
            if (!String.IsNullOrEmpty(path))
            {
                path = PathAndQueryString(context, path);
                if (!Uri.TryCreate(path, UriKind.RelativeOrAbsolute, out location))
                {
                    location = null;
                }
            }
            return location;
        }

        public string PathAndQueryString(IPlayerContext context, string path)
        {
            // Expansion is skipped for DummyContext and null, so ToString and the context-free
            // overloads show %variables% unexpanded.
            if (!ReferenceEquals(context, DummyContext) && context != null)
            {
                path = ExpandedPath(path, context);
            }
            string qs = QueryParams(context);
            if (!string.IsNullOrEmpty(qs) && Method == RequestMethod.Get && qs.IndexOf(QuerySeparator) < 0)
            {
                qs = QuerySeparator + qs;
            }
            return path + (qs ?? String.Empty);
        }

        /// <summary>
        /// Returns the name part of LocalPath without its extension. LocalPath throws for relative
        /// URIs, and the empty catch turns that, like any other failure, into an empty string.
        /// </summary>
        public static string ToFileName(DynamicUrl durl)
        {
            string s = String.Empty;
            if (durl != null)
            {
                Uri u = durl.UriOrNull(DummyContext);
                if (u != null)
                {
                    try
                    {
                        s = System.IO.Path.GetFileNameWithoutExtension(u.LocalPath);
                    }
                    catch
                    {
                    }
                }
            }
            return s;
        }

        public static string ToString(DynamicUrl durl)
        {
            if (durl != null)
            {
                return durl.ToString();
            }
            return String.Empty;
        }

        /// <summary>
        /// Non-file Get URLs include their query parameters, unexpanded; file URLs and other
        /// methods return only Path.
        /// </summary>
        public override string ToString()
        {
            if (!IsFile() && Method == RequestMethod.Get)
            {
                return PathAndQueryString(DummyContext, Path);
            }
            return Path;
        }

        /// <summary>
        /// Returns connection properties for sftp.
        /// </summary>
        public virtual SftpConnectionProperties ToRemoteConnectionProperties(IPlayerContext context)
        {
            SftpConnectionProperties props = null;
            Uri uri = UriOrNull(context);
            if (uri != null)
            {
                props = new SftpConnectionProperties();
                if (uri.IsAbsoluteUri)
                {
                    props.Hostname = uri.Host;
                    props.Path = uri.GetComponents(UriComponents.Path, UriFormat.Unescaped);
                }
                else
                {
                    string[] hostPort = uri.OriginalString.Split(new [] { '/' }, 2);
                    props.Hostname = hostPort[0];
                    if (hostPort.Length > 1)
                    {
                        props.Path = hostPort[1];
                    }
                }
                props.Username = Username;
                props.Password = GetPasswordAsClearText();
            }
            return props;
        }

        [System.Xml.Serialization.XmlIgnore]
        [ExternalProperty("property_deploymentBehavior")]
        public virtual DeploymentBehavior DeploymentBehavior
        {
            get { return _deploymentBehavior; }
            set { _deploymentBehavior = value; }
        }

        /// <summary>
        /// The XML element "DeploymentBehavior". Parsing is case-sensitive, and unknown names leave
        /// the current behavior unchanged.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "DeploymentBehavior")]
        public string ScaleModeString
        {
            get { return _deploymentBehavior.ToString(); }
            set
            {
                try
                {
                    DeploymentBehavior scaleModeValue;
                    if (Enum.TryParse(value, false, out scaleModeValue))
                    {
                        _deploymentBehavior = scaleModeValue;
                    }
                }
                catch (Exception ex)
                {
                    Logging.Logger.Error("set ScaleModeString: Unexpected exception.", ex);
                }
            }
        }

        /// <summary>
        /// When set, GetResolved looks this variable up in the context and, if its value parses,
        /// uses it in place of DeploymentBehavior.
        /// </summary>
        [ExternalProperty("property_deploymentBehaviorVariable")]
        public virtual string DeploymentBehaviorVariableName
        {
            get { return _deploymentBehaviorVariableName; }
            set { _deploymentBehaviorVariableName = value; }
        }

        /// <summary>
        /// Enum.Parse throws on unknown names, unlike ScaleModeString.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public virtual string SerializableDeploymentBehavior
        {
            get { return this.DeploymentBehavior.ToString(); }
            set { _deploymentBehavior = (DeploymentBehavior)Enum.Parse(typeof(DeploymentBehavior), value); }
        }

        /// <summary>
        /// Keys compare with Event.Comparer, which is fixed when the field is created; the setter
        /// passes the new dictionary to ProcessDictionaryChange.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [ExternalProperty("property_requestHeaders")]
        public virtual IDictionary<string, string> Headers
        {
            get { return _headers; }
            set
            {
                this.ProcessDictionaryChange(_headers, value, "Headers");
            }
        }

        /// <summary>
        /// The JSON form of the headers; the setter deserializes into the existing _headers
        /// dictionary instead of replacing it.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public virtual string DbSerializableHeaders
        {
            get
            {
                return JsonDictionarySerializer.Serialize(_headers);
            }
            set
            {
                JsonDictionarySerializer.Deserialize(value, _headers);
            }
        }

        [System.Xml.Serialization.XmlElement("Headers")]
        public virtual SerializableDictionary<string, string> SerializableHeaders
        {
            // The getter returns a new SerializableDictionary built from Headers.
            get { return new SerializableDictionary<string, string>(Headers); }
            set
            {
                // Refills the existing dictionary. Dictionary.Add throws on a key that is already
                // present under Event.Comparer, so the source must not hold keys that compare
                // equal.
                _headers.Clear();
                if (value != null)
                {
                    foreach (KeyValuePair<string, string> nvp in value)
                    {
                        _headers.Add(nvp.Key, nvp.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Copies every field from another DynamicUrl; the cast throws InvalidCastException for
        /// other types.
        /// </summary>
        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);

                DynamicUrl sourceDUrl = (DynamicUrl)source;

                Method = sourceDUrl.Method;
                // Writes _path directly, bypassing the Path setter, so the source's Query,
                // assigned next, is not overwritten by re-parsing a query in the path.
                _path = sourceDUrl.Path;
                // When Cloning is set the query values are copied through CloneDictionary;
                // otherwise the source dictionary itself goes to the Query setter.
                Query = Cloning ? this.CloneDictionary(sourceDUrl.Query) : sourceDUrl.Query;
                Username = sourceDUrl.Username;
                // The source getter returns ciphertext, and EncryptedValue leaves prefixed values
                // alone, so the password is not encrypted twice.
                Password = sourceDUrl.Password;
                CacheData = sourceDUrl.CacheData;
                DeploymentBehavior = sourceDUrl.DeploymentBehavior;
                DeploymentBehaviorVariableName = sourceDUrl.DeploymentBehaviorVariableName;
                Domain = sourceDUrl.Domain;
                Headers = sourceDUrl.Headers;
                ConnectionString = sourceDUrl.ConnectionString;
                CommandText = sourceDUrl.CommandText;
                UploadData = sourceDUrl.UploadData;
                UseUploadData = sourceDUrl.UseUploadData;
            }
        }

        /// <summary>
        /// Leaves DeploymentBehavior unchanged when the name is blank, the context is null or the
        /// variable is missing. A value that fails the case-sensitive parse is logged and ignored.
        /// </summary>
        private void ResolveDeploymentBehaviorFromVariables(IPlayerContext context)
        {
            string dbVar = DeploymentBehaviorVariableName;

            if (!String.IsNullOrWhiteSpace(dbVar))
            {
                string dbVarVal;
                if (context != null && context.TryGetVariableValue(dbVar, out dbVarVal))
                {
                    DeploymentBehavior parsedVal;
                    if (Enum.TryParse<DeploymentBehavior>(dbVarVal, out parsedVal))
                    {
                        DeploymentBehavior = parsedVal;
                    }
                    else
                    {
                        Logging.Logger.WarnFormat("Failure parsing deployment behavior variable: name={0}, value={1}", dbVar, dbVarVal);
                    }
                }
            }
        }

        /// <summary>
        /// The default comparison is invariant and case-insensitive; it applies only to path,
        /// connection string and command text.
        /// </summary>
        public virtual bool Matches(DynamicUrl location)
        {
            return Matches(location, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Method, behavior and behavior variable name must agree first, the name by ordinal ==.
        /// SQL URLs then compare only connection string, command text and cache flag.
        /// </summary>
        public virtual bool Matches(DynamicUrl location, StringComparison comparisonType)
        {
            bool matches = false;
            if (location != null)
            {
                if (Method == location.Method &&
                    DeploymentBehavior == location.DeploymentBehavior &&
                    DeploymentBehaviorVariableName == location.DeploymentBehaviorVariableName)
                {
                    if (RequestMethod.Sql == Method)
                    {
                        matches = String.Equals(ConnectionString, location.ConnectionString, comparisonType);
                        matches = matches && String.Equals(CommandText, location.CommandText, comparisonType);
                        matches = matches && _cacheData == location._cacheData;
                    }
                    else
                    {
                        if (Path.Equals(location.Path, comparisonType) &&
                                 _useUploadData == location._useUploadData &&
                                 _cacheData == location._cacheData &&
                                 _uploadData == location._uploadData &&
                                 _query.Count == location._query.Count &&
                                 Username == location.Username &&
                                 Password == location.Password &&
                                 Domain == location.Domain)
                        {
                            matches = true;

                            // With equal counts, each key must exist in the other query and have
                            // an Equals value, so the order of entries does not matter.
                            foreach (KeyValuePair<string, DynamicUrlValue> kvp in _query)
                            {
                                DynamicUrlValue param;
                                if (!location._query.TryGetValue(kvp.Key, out param) || !kvp.Value.Equals(param))
                                {
                                    matches = false;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return matches;
        }

        /// <summary>
        /// Evaluated without a player context, so %variables% in the path stay unexpanded.
        /// </summary>
        public virtual bool IsFile()
        {
            return IsFile(DummyContext);
        }

        public virtual bool IsFile(IPlayerContext context)
        {
            Uri uri;
            return IsFile(context, out uri);
        }

        public virtual bool IsFile(IPlayerContext context, out Uri uri)
        {
            if (context == null)
            {
                context = DummyContext;
            }

            foreach (char c in System.IO.Path.GetInvalidPathChars())
            {
                if (this.Path.IndexOf(c) >= 0)
                {
                    uri = null;
                    return false;
                }
            }
            uri = UriOrNull(context);
            if (uri == null)
            {
                string s = Path;
                return !string.IsNullOrEmpty(s) && s.StartsWith("\\\\.");
            }
            if (string.IsNullOrEmpty(uri.OriginalString))
            {
                return false;
            }
            return _method != RequestMethod.Sql && (!uri.IsAbsoluteUri || uri.IsFile);
        }


        /// <summary>
        /// Discards the address and port that the full overload also reports.
        /// </summary>
        public virtual bool IsUdp(IPlayerContext localContext, out bool isMulticast)
        {
            IPAddress hostIpAddress;
            ushort udpPort;
            return IsUdp(localContext, out isMulticast, out hostIpAddress, out udpPort);
        }

        /// <summary>
        /// Recognizes udp, rtp and rtsp paths whose host is an IP literal; host names give false.
        /// Because udpPort starts at 0 and is set only by a successful parse, a missing or
        /// unreadable port leaves it at 0.
        /// </summary>
        public virtual bool IsUdp(IPlayerContext context, out bool isMulticast, out IPAddress ipAddress, out ushort udpPort)
        {
            string uriStr = String.Empty;
            ipAddress = null;
            udpPort = 0;

            try
            {
                isMulticast = false;
                bool udp = false;

                if (String.IsNullOrEmpty(Path))
                {
                    return false;
                }

                uriStr = Path.ToUpper();
                uriStr = uriStr.Trim();
                uriStr = uriStr.Replace("\\", "/");

                if ( uriStr.StartsWith("UDP://", StringComparison.InvariantCultureIgnoreCase) || 
                     uriStr.StartsWith("RTP://", StringComparison.InvariantCultureIgnoreCase) || 
                     uriStr.StartsWith("RTSP://", StringComparison.InvariantCultureIgnoreCase))
                {
                    int doubleSlash = uriStr.IndexOf("//");
                    if (doubleSlash > -1)
                    {
                        // The host runs from after "//" to the next ':'. Without a ':', the rest
                        // of the string is the host and a trailing '/' is removed.
                        int colonIndex = uriStr.IndexOf(":", doubleSlash + 1);

                        string hostName;
                        if (colonIndex > -1)
                        {
                            hostName = uriStr.Substring(doubleSlash + 2, colonIndex - (doubleSlash + 2));
                        }
                        else
                        {
                            //no colon
                            hostName = uriStr.Substring(doubleSlash + 2);
                            if (hostName.Length > 1 && hostName.EndsWith("/"))
                            {
                                // With no port, a trailing '/' is dropped.
                                hostName = hostName.Substring(0, hostName.Length - 1);
                            }
                        }


                        if (IPAddress.TryParse(hostName, out ipAddress))
                        {
                            //see if it is a multicast address
                            //This particular address range is used for media servers.
                            byte[] ip = ipAddress.GetAddressBytes();
                            // A first byte of 224 to 239 is the IPv4 multicast block, for example
                            // 239.1.2.3.
                            if (ip[0] > 223 && ip[0] < 240)
                            {
                                isMulticast = true;
                            }

                            udp = true;

                            if (colonIndex > -1)
                            {
                                //there is a port
                                ushort port;
                                if (ushort.TryParse(uriStr.Substring(colonIndex + 1).Replace("/", String.Empty), out port))
                                {
                                    //udp port
                                    udpPort = port;
                                }
                            }
                        }

                        //if the host name didn't parse to an IP address
                        //it is unlikely that it is a valid hostname.
                    }
                    else
                    {
                        //couldn't find the double slash
                        //missing the server name
                        udp = false;
                    }
                }

                return udp;
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as not UDP, with isMulticast reset to
                // false.
                Logging.Logger.Error(String.Format("IsUdp() unexpected exception. \nPath: {0}\n converted uri: {1}",
                    Path.ToUpper(), uriStr), ex);
                isMulticast = false;
                return false;
            }
        }

        /// <summary>
        /// Replaces each %name% with the context variable, treating a null value as empty, then
        /// falls back to the environment variable. Unknown names stay as "%name%", "%%" becomes a
        /// single '%', and an unclosed "%abc" is kept as written. For example, "%ROOT%\a%%b" with
        /// ROOT=C:\r gives "C:\r\a%b". The shared static builders make every call wait on
        /// _ExpandedValueLockObj.
        /// </summary>
        public static string ExpandedPath(string path, IPlayerContext context)
        {
            bool isVariable = false;
            lock (_ExpandedValueLockObj)
            {
                _ExpandedValueBuilder.Clear();
                _VariableBuilder.Clear();
                for (int i = 0; i < path.Length; i++)
                {
                    if (path[i] == '%')
                    {
                        if (!isVariable)
                        {
                            _VariableBuilder.Clear();
                            isVariable = true;
                        }
                        else
                        {
                            if (_VariableBuilder.Length == 0)
                            {
                                isVariable = false;
                                _ExpandedValueBuilder.Append('%');
                            }
                            else
                            {
                                string varExpr = _VariableBuilder.ToString();
                                string varValue;
                                bool found;
                                // The context is asked first, so a player variable hides an
                                // environment variable of the same name; a null context means only
                                // the environment is consulted.
                                if (context != null && context.TryGetVariableValue(varExpr, out varValue))
                                {
                                    found = true;

                                    if (varValue == null)
                                    {
                                        varValue = string.Empty;                                        
                                    }
                                }
                                else
                                {
                                    varValue = Environment.GetEnvironmentVariable(varExpr);
                                    found = varValue != null;
                                }
                                if (found)
                                {
                                    _ExpandedValueBuilder.Append(varValue);
                                }
                                else
                                {
                                    _ExpandedValueBuilder.Append("%" + varExpr + "%");
                                }
                                isVariable = false;
                            }
                        }
                    }
                    else
                    {
                        if (!isVariable)
                        {
                            _ExpandedValueBuilder.Append(path[i]);
                        }
                        else
                        {
                            _VariableBuilder.Append(path[i]);
                        }
                    }
                }
                if (isVariable)
                {
                    _ExpandedValueBuilder.Append("%" + _VariableBuilder);
                }
                return _ExpandedValueBuilder.ToString();
            }
        }

        /// <summary>
        /// Returns non-file URLs unchanged and null for empty input. A file path is returned as a
        /// full path if it exists; otherwise the search paths are tried with the path as given,
        /// then with its file name alone, and null results if nothing is found.
        /// </summary>
        private static string UncheckedFindPath(string path, bool canFindFile, bool canFindDirectory)
        {
            string foundPath = null;
            if (!string.IsNullOrEmpty(path))
            {
                if (ContentManager.Util.IO.IsUrlAFile(path))
                {
                    string absolutePath = System.IO.Path.GetFullPath(path);
                    if (canFindFile && File.Exists(absolutePath) || canFindDirectory && Directory.Exists(absolutePath))
                    {
                        foundPath = absolutePath;
                    }
                    else
                    {
                        foundPath = FindPartialPath(path, canFindFile, canFindDirectory);
                        if (foundPath == null)
                        {
                            foundPath = FindPartialPath(System.IO.Path.GetFileName(absolutePath), canFindFile, canFindDirectory);
                        }
                    }
                }
                else
                {
                    foundPath = path;
                }
            }

            return foundPath;
        }

        /// <summary>
        /// Tries search paths in list order and returns the first combination that exists.
        /// Path.Combine returns relativePath itself when it is rooted.
        /// </summary>
        private static string FindPartialPath(string relativePath, bool canFindFile, bool canFindDirectory)
        {
            string foundPath = null;

            lock (_searchPaths)
            {
                foreach (string searchPath in _searchPaths)
                {
                    string testPath = System.IO.Path.Combine(searchPath, relativePath);
                    if (canFindFile && File.Exists(testPath) || canFindDirectory && Directory.Exists(testPath))
                    {
                        foundPath = testPath;
                        break;
                    }
                }
            }
            return foundPath;
        }

        /// <summary>
        /// Finds a file relative to path. Uses search paths to find dynamic path.
        /// </summary>
        /// <param name="context">May be null</param>
        public virtual string FindFile(IPlayerContext context)
        {
            return FindFileOrDirectory(this.Path, context, true, false);
        }

        public virtual string FindFileOrDirectory(IPlayerContext context)
        {
            return FindFileOrDirectory(Path, context, true, true);
        }

        /// <summary>
        /// Expands variables before searching. Any exception is logged and gives null, the same
        /// result as not found.
        /// </summary>
        public static string FindFileOrDirectory(string path, IPlayerContext context, bool canFindFile, bool canFindDirectory)
        {
            string foundPath = null;
            try
            {
                path = ExpandedPath(path, context);
                foundPath = UncheckedFindPath(path, canFindFile, canFindDirectory);
            }

            catch (Exception ex)
            {
                Logging.Logger.Error("Unexpected exception.", ex);
            }

            return foundPath;
        }

        /// <summary>
        /// Shared by every instance; this list object is also the lock for all search-path access.
        /// </summary>
        private static readonly List<string> _searchPaths = new List<string>();
        public static readonly string UriSchemeSftp = "sftp";
        public static readonly string UriSchemeContent = "content";
        public static readonly string ContentPrefix = UriSchemeContent + Uri.SchemeDelimiter;

        /// <summary>
        /// The current directory "." is always the first search path unless it is removed or
        /// cleared.
        /// </summary>
        static DynamicUrl()
        {
            AddSearchPath(".");
        }

        /// <summary>
        /// Matching is ordinal and case-insensitive. The lock is re-entrant, so RemoveSearchPath
        /// and InsertSearchPath can call this while already holding it.
        /// </summary>
        private static int IndexOfSearchPath(string path)
        {
            lock (_searchPaths)
            {
                return _searchPaths.FindIndex(test => String.Equals(test, path, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Appends at the end, giving the lowest priority. Only existing directories that are not
        /// yet listed under a case-insensitive comparison are added.
        /// </summary>
        public static void AddSearchPath(string path)
        {
            if (!String.IsNullOrEmpty(path) && IndexOfSearchPath(path) < 0 && Directory.Exists(path))
            {
                lock (_searchPaths)
                {
                    _searchPaths.Add(path);
                }
            }
        }

        public static void RemoveSearchPath(string path)
        {
            if (String.IsNullOrEmpty(path))
            {
                return;
            }
            lock (_searchPaths)
            {
                int index = IndexOfSearchPath(path);
                if (index >= 0)
                {
                    _searchPaths.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Unlike AddSearchPath, this does not check that the directory exists. A path already
        /// listed moves only to an earlier index: with [".", "A", "B"], inserting "b" at 0 gives
        /// ["b", ".", "A"], while inserting it at a later index changes nothing.
        /// </summary>
        public static void InsertSearchPath(int index, string path)
        {
            if (String.IsNullOrEmpty(path))
            {
                return;
            }
            lock (_searchPaths)
            {
                int oldIndex = IndexOfSearchPath(path);
                if (oldIndex >= 0)
                {
                    if (index < oldIndex)
                    {
                        _searchPaths.RemoveAt(oldIndex);
                        _searchPaths.Insert(index, path);
                    }
                }
                else
                {
                    _searchPaths.Insert(index, path);
                }
            }
        }

        public static void ClearSearchPaths()
        {
            lock (_searchPaths)
            {
                _searchPaths.Clear();
            }
        }

        /// <summary>
        /// A string form starting with "sftp." in any case counts as SFTP without parsing a URI.
        /// Otherwise the URI must be absolute with the sftp scheme, matched case-insensitively.
        /// </summary>
        public virtual bool IsSftp(IPlayerContext context)
        {
            bool isSftp = true;

            string fileHarnessSchemeThenDot = UriSchemeSftp + "."; // i.e. "sftp."
            bool isFileHarness = this.ToString().StartsWith(fileHarnessSchemeThenDot, true, null);
            
            if (!isFileHarness)
            {
                Uri uri = UriOrNull(context);
                isSftp = uri != null && uri.IsAbsoluteUri && String.Equals(UriSchemeSftp, uri.Scheme, StringComparison.OrdinalIgnoreCase);  //Only interpret as SFTP if it uses the "sftp" scheme (case-insensitive)                               
            }

            return isSftp;
        }

        public virtual bool IsContent
        {
            get
            {
                return this.ToString().StartsWith(ContentPrefix, true, null); 
            }
        }


        /// <summary>
        /// Builds a cache file name from the resolved method, path, connection string, command
        /// text, query "key_value" pairs and, when used, upload data. DetermineValidFileName
        /// shortens and cleans that text. Resolution is skipped for a null context, so values are
        /// then taken as stored.
        /// </summary>
        public virtual string GetDescriptiveFileName(IPlayerContext context, string containingDir, out string extension)
        {
            DynamicUrl resolvedDurl;
            if (context != null)
            {
                resolvedDurl = GetResolved(context);
            }
            else
            {
                resolvedDurl = this;
            }
            StringBuilder builder = new StringBuilder();
            builder.Append(resolvedDurl.Method.ToString());
            if (resolvedDurl.Path != null)
            {
                builder.Append(resolvedDurl.Path);
            }
            if (resolvedDurl.ConnectionString != null)
            {
                builder.Append(resolvedDurl.ConnectionString);
            }
            if (resolvedDurl.CommandText != null)
            {
                builder.Append(resolvedDurl.CommandText);
            }
            foreach (KeyValuePair<string, DynamicUrlValue> param in resolvedDurl.Query)
            {
                if (param.Key != null)
                {
                    builder.Append(param.Key + "_");
                }
                if (param.Value != null)
                {
                    builder.Append(param.Value.ToString());
                }
            }
            if (resolvedDurl.UseUploadData && resolvedDurl.UploadData != null)
            {
                builder.Append(resolvedDurl.UploadData);
            }
            string fileName = resolvedDurl.DetermineValidFileName(containingDir, builder.ToString());

            // Split of extension if present
            extension = String.Empty;
            int i = 0;
            if (!String.IsNullOrEmpty(resolvedDurl.Path))
            {
                int j = resolvedDurl.Path.LastIndexOf('.');
                i = j;
                if (j > 0)
                {
                    if (i < (resolvedDurl.Path.Length - 1))
                    {
                        extension = resolvedDurl.Path.Substring(i);

                        // Sanity check extension
                        foreach (char c in System.IO.Path.GetInvalidFileNameChars())
                        {
                            if (extension.IndexOf(c) >= 0)
                            {
                                extension = String.Empty;
                                break;
                            }
                        }
                    }
                }
            }
            return fileName;
        }

        public string DetermineValidFileName(string containingDir, string text)
        {
            // Many items can get prefixed or appended to fileName, so we need to be careful not to allow the fileName to get too long.
            int maxFileNameLength = 100;  // arbitrary
            if (containingDir != null)
            {
                // A containing directory lowers the limit below 100: a 200-character directory
                // gives 248 - 200 = 48. Below 5, the directory is rejected with ArgumentException.
                const int MaxPathLength = 248;  //http://social.msdn.microsoft.com/Forums/en-NZ/clr/thread/def740e9-77d8-4fd0-ba7c-522d2b6dfea4
                maxFileNameLength = Math.Min(maxFileNameLength, MaxPathLength - containingDir.Length);
                if (maxFileNameLength < 5)  //it's all relative: allow at least one hashing character
                {
                    throw new ArgumentException("The fully qualified path length of the containing directory \"" + containingDir + "\" is too long.");
                }
            }

            // Scrub file name
            text = ScrubFileName(text);

            // Deal with extension if present
            string fileName = System.IO.Path.GetFileNameWithoutExtension(text);
            string extension = System.IO.Path.GetExtension(text);
            int nonExtensionFilenameMaximumCharacters = maxFileNameLength - 22;  //We need room for hashing stuff (see below).
            // A very long extension or a stem under two characters makes the whole text count as
            // the stem, and the extension is dropped.
            if (extension.Length > nonExtensionFilenameMaximumCharacters || fileName.Length < 2)  //We don't really want the extension to be longer than the filename.
            {
                extension = String.Empty;
                fileName = text;
            }
            else
            {
                maxFileNameLength -= extension.Length;
            }

            // Scrub and chop off file name
            if (fileName.Length > maxFileNameLength)
            {
                try
                {
                    // Each end keeps size characters and is replaced by its hash, and the middle
                    // is kept as is. For a 150-character stem and a limit of 100: size = ceil(72 /
                    // 2) = 36, middle = 78 characters, result "file_" + hash + middle + hash.
                    int size = (int)Math.Ceiling((fileName.Length + 22 - maxFileNameLength) / 2.0);
                    string beginning = fileName.Substring(0, size);
                    int middleSize = fileName.Length - (2 * size);
                    string middle = middleSize > 0 ? fileName.Substring(size, middleSize) : String.Empty;
                    string end = fileName.Substring(fileName.Length - size);
                    fileName = "file_" + beginning.GetHashCode() + middle + end.GetHashCode(); // Hash *entire* parameter, not just truncated segment.
                    text = fileName + extension;
                }
                catch (Exception)
                {
                    //do nothing, just leave them mangled.
                }
            }

            return text;
        }

        /// <summary>
        /// Each invalid character becomes 'A' plus its code modulo 26: '/' (47) becomes 'V', ':'
        /// (58) becomes 'G' and '?' (63) becomes 'L'. The result is deterministic but not
        /// reversible.
        /// </summary>
        private static string ScrubFileName(string text)
        {
            char[] invalidChars = System.IO.Path.GetInvalidFileNameChars();

            StringBuilder builder = new StringBuilder();
            foreach (char c in text)
            {
                if (invalidChars.Contains(c))
                {
                    builder.Append((char) ((c % ('Z' - 'A' + 1)) + 'A'));
                }
                else
                {
                    builder.Append(c);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Adds the query values to the base list so they are persisted together with this URL.
        /// </summary>
        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                List<ILevel> deps = new List<ILevel>(base.DependentPersistentItems);
                deps.AddRange(Query.Values);
                return deps;
            }
        }

        #region Preserved variable values for expanded path

        /// <summary>
        /// Shared by all ExpandedPath calls and used only while _ExpandedValueLockObj is held.
        /// </summary>
        private static StringBuilder _ExpandedValueBuilder = new StringBuilder();
        private static StringBuilder _VariableBuilder = new StringBuilder();
        private static object _ExpandedValueLockObj = new object();

        #endregion

        /// <summary>
        /// The shared context used by the context-free overloads and ToString; PathAndQueryString
        /// recognizes it by reference and skips path expansion for it.
        /// </summary>
        private static readonly IPlayerContext DummyContext = new BasicContext(new Channel(), null);
    }
}
