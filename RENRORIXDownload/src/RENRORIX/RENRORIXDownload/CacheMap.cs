/*
 * Describes cached downloads for XML persistence. CacheMap holds a list of CacheMapFileEntry
 * records, each with a file's cache name, status, timing and size data and its source URL. An
 * entry derives its URL string lazily from Url through AssetUrl, and exposes the retrieval kind as
 * an integer so that it survives serialization. CacheMap presents the same list twice: as an IList
 * for code and as an array for the XML serializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using ContentManager;
using ContentManager.DataModel;
using ContentManager.Util;
using RENRORIX.Contracts;

#pragma warning disable 1591
namespace RENRORIX.RENRORIXDownload
{
    public class CacheMapFileEntry
    {
        #region Member Fields

        /// <summary>
        /// Together with _UpdateUrlString, this caches the text computed from _DynamicUrl; the flag
        /// starts true, so the first read computes it.
        /// </summary>
        string _DynUrlString = string.Empty;
        bool _UpdateUrlString = true;
        DynamicUrl _DynamicUrl;

        #endregion Member Fields

        #region Public Properties

        public string Demeanor { get; set; }

        public string CachedFilename { get; set; }

        public int StatusCode { get; set; }

        public DateTime? LastDownloadedTime { get; set; }

        public int UpdateInterval { get; set; }

        public string UrlFileName { get; set; }

        public DateTime? LastReleaseTime { get; set; }

        public DateTime? LastModifiedTime { get; set; }

        public long LastDownloadedFilesize { get; set; }

        [XmlIgnore]
        public string DynamicUrlString
        {
            get
            {
                if (_UpdateUrlString)
                {
                    _UpdateUrlString = false;
                    // A missing Url falls back to a fresh DynamicUrl with download behavior, so a
                    // value is produced even when Url is null.
                    var dynamicUrl = Url ?? new DynamicUrl(DeploymentBehavior.Download);
                    var assetUrl = new AssetUrl();
                    assetUrl.UpdatedUrl(dynamicUrl);
                    _DynUrlString = assetUrl.DynamicUrlString;
                }
                return _DynUrlString;
            }
            set
            {
                _UpdateUrlString = false; // write trumps read
                _DynUrlString = value;
            }
        }

        public DynamicUrl Url
        {
            get { return _DynamicUrl; }
            set { _DynamicUrl = value; _UpdateUrlString = true; /*lazy evaluate*/ }
        }

        public bool AdditionalResource { get; set; }

        [XmlIgnore]
        public RetrievalType Retrieval { get; set; }

        /// <summary>
        /// Serialized form of Retrieval, which is XML-ignored. Reading casts the enum. Writing maps
        /// any integer that matches none of the four listed members to Url, so an unknown stored
        /// number loads as Url rather than as an undefined enum value.
        /// </summary>
        public int RetrievalId
        {
            get
            {
                return (int)Retrieval;
            }
            set
            {
                switch (value)
                {
                    case (int)RetrievalType.Inline:
                        Retrieval = RetrievalType.Inline;
                        break;
                    case (int)RetrievalType.ProxyNeeded:
                        Retrieval = RetrievalType.ProxyNeeded;
                        break;
                    case (int)RetrievalType.Network:
                        Retrieval = RetrievalType.Network;
                        break;
                    case (int)RetrievalType.Url:
                        Retrieval = RetrievalType.Url;
                        break;
                    default:
                        Retrieval = RetrievalType.Url;
                        break;
                }
            }
        }

        [XmlIgnore]
        public string KeyLookup { get; set; }

        #endregion Public Properties
    }

    [XmlRoot]
    public class CacheMap
    {
        #region Public Properties

        // outside consumers use this
        [XmlIgnore]
        public IList<CacheMapFileEntry> FileList
        {
            get { return _Files; }
            set { _Files = value; }//just in case
        }
        // XmlSerializer uses this
        [XmlElement("CachedFile")]
        public CacheMapFileEntry[] SerializableList
        {
            // Returns a fresh array on each read, so replacing slots in it does not alter _Files.
            get { return _Files.ToArray(); }
            set
            {
                // A null assignment keeps the current list instead of clearing it.
                if (value != null)
                    _Files = new List<CacheMapFileEntry>(value);
            }
        }
        #endregion Public Properties

        #region Member Fields

        // XmlSerializer does not know how to handle IList<T>, so SerializableList
        // is used for the XML serialization.
        private IList<CacheMapFileEntry> _Files = new List<CacheMapFileEntry>();

        #endregion Member Fields
    }
}
