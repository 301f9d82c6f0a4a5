/*
 * Wraps a DynamicUrl that describes one asset request (its path, method, query pairs, credentials
 * and deployment behavior) and exposes it through editable properties and a cached XML form. A
 * setter that changes the wrapped data calls UrlDataChanged, which only raises a dirty flag.
 * DynamicUrlString re-serializes on its next read, and assigning that string deserializes it back
 * into a DynamicUrl. Lookup builds a key for the request: GET requests use the expanded path with
 * query pairs sorted by name, and other methods use the full XML. The file also defines a comparer
 * that puts NAME first and event-argument types for download progress, completion and errors.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Globalization;

using static Logging;

using ContentManager.DataModel;
using RENRORIX.Contracts;
using MiscUtilityFunctions = CommonShared.MiscUtilityFunctions;
using SerializerBuilder = CommonShared.SerializerBuilder;

namespace RENRORIX.RENRORIXDownload
{
    public class AssetUrl : IAssetUrl
    {
        #region Constants
        /// <summary>
        /// Fallback that UpdateInterval returns when the stored interval text is empty or is not an
        /// integer.
        /// </summary>
        public const int DefaultUpdateInterval = 3600001;
        #endregion

        #region Data

        /// <summary>
        /// The wrapped request data; constructors fill it either with BlankUrl or with data
        /// deserialized from a string, and the failure paths also fall back to BlankUrl.
        /// </summary>
        protected DynamicUrl            _UrlData;
        /// <summary>
        /// Kept as raw text and parsed only when UpdateInterval is read, so invalid text is stored
        /// without complaint.
        /// </summary>
        protected string                _UpdateIntervalString;
        #endregion

        // Properties
        #region Behavior Properties


        public DeploymentBehavior Behavior
        {
            get { return _UrlData.DeploymentBehavior; }
            set
            {
                // Null is never stored and becomes Default; assigning the current value leaves the
                // cached XML marked clean.
                if (value.Equals(DeploymentBehavior.Null)) value = DeploymentBehavior.Default;

                if (_UrlData.DeploymentBehavior != value)
                {
                    _UrlData.DeploymentBehavior = value;
                    UrlDataChanged();
                }
            }
        }

        /// <summary>
        /// This integer value relates to the ContentManager.DataModel.DeploymentBehavior enumeration
        /// </summary>
        public int BehaviorInt
        {
            get { return (int) Behavior; }
            set
            {
                // Values between Null and Default go through Behavior, so Null still maps to
                // Default; anything else, for example -5, becomes AlwaysProxy.
                if (value >= (int) DeploymentBehavior.Null && value <= (int) DeploymentBehavior.Default)
                    Behavior = (DeploymentBehavior) value;
                else
                    Behavior = DeploymentBehavior.AlwaysProxy;
            }
        }

        public string BehaviorString
        {
            get { return Behavior.ToString(); }

            set
            {
                DeploymentBehavior enumValue;
                // Text that does not parse leaves the behavior unchanged; parsing is
                // case-sensitive, and numeric text also parses and is passed to Behavior as it is.
                if (Enum.TryParse(value, out enumValue)) Behavior = enumValue;
            }
        }
        #endregion

        #region Transport Properties

        public DynamicUrl.RequestMethod Method
        {
            get { return _UrlData.Method; }
            set
            {
                if (_UrlData.Method != value)
                {
                    _UrlData.Method = value;
                    UrlDataChanged();
                }
            }
        }

        public bool CacheData
        {
            get { return _UrlData.CacheData; }
            set
            {
                if (_UrlData.CacheData != value)
                {
                    _UrlData.CacheData = value;
                    UrlDataChanged();
                }
            }
        }
        #endregion

        #region Path Properties
        public string Name { get; set; }

        public string PathServer
        {
            get { return _UrlData.Path; }

            set
            {
                // This setter marks the data changed even when the path is unchanged, so the XML
                // is rebuilt on the next read.
                _UrlData.Path = value;
                UrlDataChanged();
            }
        }

        public string PathTotal
        {
            // For GET the query pairs are rendered into the returned path; for other methods only
            // the bare path is returned.
            get { return (Method == DynamicUrl.RequestMethod.Get ? _UrlData.PathAndQueryString(null, _UrlData.Path) : _UrlData.Path); }

            set
            {
                // Only the path is written and any query pairs already held are kept, so reading
                // back a GET URL can return more than was set.
                _UrlData.Path = value;
                UrlDataChanged();
            }
        }

        public string Lookup
        {
            get
            {
                var lookup = string.Empty;

                // If the url is a GET, just use the path
                if (_UrlData.Method == DynamicUrl.RequestMethod.Get)
                    lookup = SortedUrl;
                // Otherwise we need the full url data as a string
                else
                    lookup = DynamicUrlString;

                return lookup;
            }
        }

        protected string SortedUrl
        {
            get
            {
                var expandedUrl = DynamicUrl.ExpandedPath(_UrlData.Path, null);

                if (Method == DynamicUrl.RequestMethod.Get)
                {   
                    string queryParams = QueryParams();
                    // The query separator is prefixed only when the rendered pairs don't already
                    // contain it; an empty query adds nothing, so a GET with no pairs yields just
                    // the expanded path.
                    if (!string.IsNullOrEmpty(queryParams) && queryParams.IndexOf(DynamicUrl.QuerySeparator) < 0)
                    {
                        queryParams = DynamicUrl.QuerySeparator + queryParams;   
                    }
                    expandedUrl += queryParams ?? string.Empty;
                }
                
                return expandedUrl;
            }
        }

        private string QueryParams()
        {
            var builder = new StringBuilder();

            var first = true;
            var sortedQuery = _UrlData.SerializedNameValuePairs;
            // In addition to sorting the URL for the lookup, sort the query for lookup concatenation
            Array.Sort(sortedQuery, Comparison);


            foreach (var pair in sortedQuery)
            {
                var val = pair.Value;

                // Names and non-empty values are percent-escaped with Uri.EscapeDataString; a null
                // or empty value renders as nothing.
                var name = System.Uri.EscapeDataString(pair.Name);
                var value = val.Value(null);

                var escValue = string.Empty;
                if (!string.IsNullOrEmpty(value))
                    escValue = System.Uri.EscapeDataString(value);

                if (first)
                    first = false;
                else
                    builder.Append(DynamicUrl.QueryPairSeparator);

                builder.Append(name);

                // The name-value separator is written only when both parts are non-empty, so a
                // pair with an empty value renders as its bare name, for example "flag".
                if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(escValue))
                    builder.Append(DynamicUrl.NameValueSeparator);

                builder.Append(escValue);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Culture-invariant but case-sensitive; Array.Sort is unstable, so pairs with equal names
        /// have no guaranteed relative order.
        /// </summary>
        private int Comparison(DynamicUrlNameValuePair pair1, DynamicUrlNameValuePair pair2)
        {
            return string.Compare(pair1.Name, pair2.Name, StringComparison.InvariantCulture);
        }
        #endregion

        #region Display Flags
        public bool ContainsCensoredInformation { get; set; }        
        #endregion

        #region Authorization
        public string User
        {
            get { return _UrlData.Username; }

            set
            {
                if (!string.Equals(_UrlData.Username, value, StringComparison.InvariantCulture))
                {
                    _UrlData.Username = value;
                    UrlDataChanged();
                }
            }
        }
        public string Password
        {
            get { return _UrlData.Password; }

            set
            {
                if (!string.Equals(_UrlData.Password, value, StringComparison.InvariantCulture))
                {
                    _UrlData.Password = value;
                    UrlDataChanged();
                }
            }
        }
        public string Domain
        {
            get { return _UrlData.Domain; }

            set
            {
                if (!string.Equals(_UrlData.Domain, value, StringComparison.InvariantCulture))
                {
                    _UrlData.Domain = value;
                    UrlDataChanged();
                }
            }
        }
        #endregion

        #region One-way converters

        public string UpdateIntervalString
        {
            get { return _UpdateIntervalString; }
            set { _UpdateIntervalString = value; }
        }

        public int UpdateInterval
        {
            get
            {
                int interval;
                // Example: "" or "abc" gives DefaultUpdateInterval, and "600" gives 600.
                if (string.IsNullOrEmpty(_UpdateIntervalString) || !int.TryParse(_UpdateIntervalString, out interval))
                    interval = DefaultUpdateInterval;

                return interval;
            }
        }
        #endregion

        #region Dynamic Url Properties
        /// <summary>
        /// Dirty flag: true means _DynamicUrlString may not match _UrlData and has to be rebuilt on
        /// the next read.
        /// </summary>
        private bool _DelayedDynamicUrlString;
        private string _DynamicUrlString;

        public string DynamicUrlString
        {
            get
            {
                // The string is rebuilt only when the flag is set and data exists; otherwise the
                // last cached string is returned, which is null before any serialization.
                if (_DelayedDynamicUrlString)
                    if (_UrlData != null)
                    {
                        _DelayedDynamicUrlString = false;
                        _DynamicUrlString = MiscUtilityFunctions.ToXmlNoDbIds(_UrlData, true, true);        
                    }

                return _DynamicUrlString;
            }

            set
            {
                // Reading the getter first brings the cache up to date with the current data, so
                // the comparison below runs against fresh XML.
                var oldDynamicUrlString = DynamicUrlString;

                // If we have an empty string, revert to a default
                if (string.IsNullOrEmpty(value))
                    _UrlData = BlankUrl();
                
                // Otherwise, only replace our URL data if we have a new string
                else if (value.Equals(oldDynamicUrlString, StringComparison.Ordinal) == false)
                    DeserializeUrl(value);

                // Marked dirty on every path, so the next read serializes the data actually held,
                // which differs from the assigned text if that text failed to parse.
                UrlDataChanged();
            }
        }

        [XmlIgnore]
        public DynamicUrl Url { get { return _UrlData; } }

        /// <summary>
        /// Shown in place of the real path or XML when ContainsCensoredInformation is set.
        /// </summary>
        private const string PathCensoredDisplayString = "**URL CONTAINS CENSORED INFORMATION**";
        private const string DynamicUrlCensoredDisplayString = "**DYNAMIC URL CONTAINS CENSORED INFORMATION**";
        #endregion

        #region Constructors
        public AssetUrl()
        {
            Name = string.Empty;
            _UrlData = BlankUrl();
            _UpdateIntervalString = DefaultUpdateInterval.ToString();
            ContainsCensoredInformation = false;
            Retrieval = RetrievalType.Standard;
            IsResource = false;

            // Dirty, so the blank URL is serialized on its first read.
            _DelayedDynamicUrlString = true;
        }

        public AssetUrl(IAssetUrl url)
        {
            Name = url.Name;

            _UpdateIntervalString = url.UpdateIntervalString;
            ContainsCensoredInformation = url.ContainsCensoredInformation;

            // Going through the string setter deserializes into a new DynamicUrl, so the copy does
            // not share the source's data object.
            DynamicUrlString = url.DynamicUrlString;
            Retrieval = url.Retrieval;
            IsResource = url.IsResource;
        }

        private DynamicUrl BlankUrl()
        {
            // Raising the dirty flag here means each caller that swaps in a blank URL doesn't need
            // its own call.
            UrlDataChanged();
            return new DynamicUrl(DeploymentBehavior.Default);
        }

        #endregion

        #region Methods

        private void DeserializeUrl(string urlData)
        {
            try
            {
                using (var reader = new XmlTextReader(new StringReader(urlData)))
                {
                    // With a null XmlResolver, the reader does not resolve external resources that
                    // the text refers to.
                    reader.XmlResolver = null;
                    var serializer = SerializerBuilder.GetSerializer(typeof (DynamicUrl), "DynamicUrl");
                    _UrlData = serializer.Deserialize(reader) as DynamicUrl;
                    // A result that is not a DynamicUrl falls back to blank data rather than
                    // leaving the field null.
                    if (_UrlData == null)
                        _UrlData = BlankUrl();
                }
            }
            catch (Exception e)
            {
                // Any deserialization failure is logged and replaced by a blank URL, and the
                // exception does not reach the caller.
                Logger.Error(e);
                _UrlData = BlankUrl();
            }

            UrlDataChanged();
        }

        public void UpdatedUrl(DynamicUrl url)
        {
            try
            {
                // The clone keeps later changes to the caller's object from reaching this one;
                // null becomes a blank URL.
                _UrlData = url == null ? BlankUrl() : url.Clone() as DynamicUrl;
                _DelayedDynamicUrlString = true;
            }
            catch (Exception)
            {
                // If cloning throws, blank data is used; BlankUrl also raises the dirty flag.
                _UrlData = BlankUrl();
            }
        }

        #endregion

        #region Transport Flags

        public string TransportProtocol
        {
            get { return _UrlData.MethodString; }
            set { _UrlData.MethodString = value; }
        }

        public bool IsTransportUnknown()
        {
            return IsTransportUnknown(this);
        }

        public static bool IsTransportUnknown(AssetUrl url)
        {
            var query = url._UrlData;
            // Any method other than Get, Post and Photon counts as unknown.
            return !(query.Method == DynamicUrl.RequestMethod.Get || query.Method == DynamicUrl.RequestMethod.Post || query.Method == DynamicUrl.RequestMethod.Photon);
        }

        public bool IsTransportGetRequest()
        {
            return _UrlData.Method == DynamicUrl.RequestMethod.Get;
        }

        public string GetPathDisplayString()
        {
            // ToString also goes through here, so printing this object shows the placeholder
            // rather than a censored path.
            return ContainsCensoredInformation ? PathCensoredDisplayString : PathTotal;
        }

        public string GetDynamicUrlDisplayString()
        {
            return ContainsCensoredInformation ? DynamicUrlCensoredDisplayString : DynamicUrlString;
        }

        public override string ToString()
        {
            return GetPathDisplayString();
        }

        private void UrlDataChanged()
        {
            _DelayedDynamicUrlString = true;
        }

        #endregion

        #region Clone

        //Because AssetUrl is not immutable it doesn't implement ICloneable and also is not
        // a struct. Because of that we have to copy by value. This means that the cloned object
        // will be INDEPENDENT of the original object.

        public IAssetUrl Clone()
        {
            return new AssetUrl(this);
        }
        #endregion

        #region Class Helpers

        public bool IsNativeUrl
        {
            get
            {
                // Apart from Deployed, only Native retrieval counts as native; Deployed retrieval
                // decides from the URL data itself.
                var isNative = Retrieval == RetrievalType.Native;
                
                // This would potentially be a deployed url, check to see if it would be considered native at play time
                if (Retrieval == RetrievalType.Deployed)
                {
                    if (_UrlData != null)
                        isNative = IsUrlNative(_UrlData);
                    else if (BehaviorInt == (int) DeploymentBehavior.NativeOnly)
                        isNative = UrlStartCouldBeNative(PathServer);
                }

                return isNative;
            }
        }

        public static bool IsUrlNative(DynamicUrl url)
        {
            var isNative = false;

            if (url != null)
            {
                // Check path first, this will always render the url native regardless of behavior or transport
                if (UrlStartAlwaysNative(url.Path))
                    isNative = true;

                // If we aren't native by path, check the behavior
                else if (url.DeploymentBehavior == DeploymentBehavior.NativeOnly)
                {
                    // Check transport
                    if (url.Method == DynamicUrl.RequestMethod.Get || url.Method == DynamicUrl.RequestMethod.Photon)
                        isNative = UrlStartCouldBeNative(url.Path);
                }
            }
            return isNative;
        }

        public static bool UrlStartCouldBeNative(string path)
        {
            // Lowercasing with the invariant culture makes the prefix test case-insensitive, so
            // "RTSP:" matches as well.
            var lowerPath = path.ToLower(CultureInfo.InvariantCulture);
            return lowerPath.StartsWith("rtp:")
                   || lowerPath.StartsWith("rtsp:")
                   || lowerPath.StartsWith("udp:")
                   || lowerPath.StartsWith("http:")
                   || lowerPath.StartsWith("https:");
        }

        public static bool UrlStartAlwaysNative(string path)
        {
            var lowerPath = path.ToLower(CultureInfo.InvariantCulture);
            return lowerPath.StartsWith("rtp:")
                   || lowerPath.StartsWith("rtsp:")
                   || lowerPath.StartsWith("udp:");
        }
        #endregion

        public RetrievalType Retrieval { get; set; }
        public bool IsResource { get; set; }
        public bool Same(AssetUrl other)
        {
            // Name and credentials are not compared; because PathTotal carries query pairs only
            // for GET, the query data of non-GET URLs is not compared either.
            return other != null && CacheData == other.CacheData && ContainsCensoredInformation == other.ContainsCensoredInformation && IsNativeUrl == other.IsNativeUrl &&
                   IsResource == other.IsResource && Behavior == other.Behavior && PathTotal == other.PathTotal && Method == other.Method && UpdateInterval == other.UpdateInterval &&
                   Retrieval == other.Retrieval;
        }
        public bool TryGetQueryValue(String parameterName, out String parameterValue)
        {
            var queryValueFound = false;
            parameterValue = null;
            DynamicUrlValue value;
            // Blank or whitespace names never match; a found value is returned through its
            // ToString.
            if (!String.IsNullOrWhiteSpace(parameterName) && _UrlData.Query.TryGetValue(parameterName, out value))
            {
                parameterValue = value.ToString();
                queryValueFound = true;
            }
            return queryValueFound;
        }
    }

    /// <summary>
    /// Orders attribute names with NAME first, FRIENDLYNAME second and the rest case-insensitively,
    /// and nulls before everything; for example {"b", "FriendlyName", "name"} sorts to "name",
    /// "FriendlyName", "b".
    /// </summary>
    internal class AttributeCompare : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            if (x == null)
            {
                if (y == null) return 0;
                return -1;
            }
            if (y == null) return 1;

            if (string.Equals("NAME", x, StringComparison.InvariantCultureIgnoreCase))
                return (string.Equals(x, y, StringComparison.InvariantCultureIgnoreCase) ? 0 : -1);
            if (string.Equals("NAME", y, StringComparison.InvariantCultureIgnoreCase))
                return 1;

            if (string.Equals("FRIENDLYNAME", x, StringComparison.InvariantCultureIgnoreCase))
                return (string.Equals(x, y, StringComparison.InvariantCultureIgnoreCase) ? 0 : -1);
            if (string.Equals("FRIENDLYNAME", y, StringComparison.InvariantCultureIgnoreCase))
                return 1;

            return string.Compare(x, y, StringComparison.InvariantCultureIgnoreCase);
        }
    }

    public class DynamicUrlDownloaderProgressEventArgs : System.EventArgs
    {
        public readonly long Current;

        public readonly long Total;

        public readonly object UserState;

        public int PercentComplete
        {
            get
            {
                // Integer percentage: 50 of 200 gives 25, and a zero or negative total reports 0.
                if (Total > 0) return (int)((100 * Current) / Total);
                return 0;
            }
        }

        public DynamicUrlDownloaderProgressEventArgs(long current, long total, object userState)
        {
            this.Current = current;
            this.Total = total;
            this.UserState = userState;
        }
    }

    /// <summary>
    /// Carries the result of a finished download, meaning the response as a stream or data reader,
    /// a temp file path and server metadata, together with the caller's UserState.
    /// </summary>
    public class DynamicUrlDownloaderCompletedEventArgs : System.EventArgs
    {
        public readonly System.IO.Stream Stream;

        public readonly System.Data.IDataReader Reader;
            
        public readonly string TempPath;
            
        public readonly System.Nullable<System.DateTime> LastModifiedDate;

        /// <summary>
        /// The MIME-Type indicated in the response from the server
        /// </summary>
        public readonly string MimeType;

        /// <summary>
        /// Nullable, so a completion without a status code worth reporting carries null.
        /// </summary>
        public readonly System.Nullable<System.Net.HttpStatusCode> InterestingStatusCode;
        
        public readonly object UserState;

        public DynamicUrlDownloaderCompletedEventArgs(System.IO.Stream stream, System.Data.IDataReader reader, string tempPath, System.Nullable<System.DateTime> lastModifiedDate,
            string mimeType, System.Nullable<System.Net.HttpStatusCode> interestingStatusCode, object userState)
        {
            this.Stream = stream;
            this.Reader = reader;
            this.TempPath = tempPath;
            this.LastModifiedDate = lastModifiedDate;
            this.MimeType = mimeType;
            this.InterestingStatusCode = interestingStatusCode;
            this.UserState = userState;
        }
    }

    public class DynamicUrlDownloaderErrorEventArgs : System.EventArgs
    {
        public readonly string Message;
        
        public readonly System.Exception Error;

        public readonly System.Nullable<System.DateTime> LastModifiedDate;

        public readonly string MimeType;
        
        public readonly object UserState;

        public DynamicUrlDownloaderErrorEventArgs(string message, System.Exception error, System.Nullable<System.DateTime> lastModifiedDate, string mimeType, object userState)
        {
            this.Message = message;
            this.Error = error;
            this.LastModifiedDate = lastModifiedDate;
            this.MimeType = mimeType;
            this.UserState = userState;
        }
    }
}
