/*
 * Collects the downloadable resources referenced by a deployment into a list of string-keyed
 * attribute dictionaries (NAME, DYNAMICURL, RETRIEVAL, ADDITIONALRESOURCE, UPDATEINTERVAL,
 * ENGINEDOWNLOAD), and hands callers asset references of the form indicator + name + indicator to
 * embed. Entry points filter URLs through UrlNeedsDownloading, build names from an item counter
 * and a per-item index, and go through AddResource to GetNewOrUpdatePostResource. That method
 * reuses an entry with the same URL text and matching interval zero-ness, or builds a new one.
 * Relative GET file URLs are first rewritten into a download query on ResourceServer. Calling
 * TranslateNextItem between items keeps generated names distinct.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace RENRORIX.RENRORIXDownload
{
    using ContentManager.DataModel;
    using Common.DataManagement;
    using Assets;
    using CommonShared;

    /// <summary>
    /// This class loops through a deployment and obtains all the different resources for a TV, and stores
    /// them in a List of attribute Dictionaries.
    /// </summary>
    internal class TranslateDeploymentResources
    {
        #region Variable Data

        /// <summary>
        /// Shared with subclasses; entries are only appended, though a reused entry's
        /// UPDATEINTERVAL can be lowered in place when a later request needs a shorter interval.
        /// </summary>
        protected readonly List<SortedDictionary<string, string>> _ResourceList =
            new List<SortedDictionary<string, string>>();

        /// <summary>
        /// Prefix for content-store download URLs; the setter ignores null or empty values, so it
        /// keeps a non-empty value.
        /// </summary>
        string _ResourceServer = "http://devtest.example/cmWeb/WebResourceHandler.ashx";
        /// <summary>
        /// Item counter, starting at 0 and bumped by TranslateNextItem; it is the first number in
        /// generated names.
        /// </summary>
        private int _ResNameItemIndicator;
        /// <summary>
        /// Per-item counter, reset to 1 for each item and incremented each time a name is taken; it
        /// is the second number in generated names.
        /// </summary>
        private int _ResNameIndex;
        #endregion

        #region Common Properties
        public List<SortedDictionary<string, string>> ResourceAttributeCollection
        {
            get
            {
                return _ResourceList;
            }
        }

        public string ResourceServer
        {
            get { return _ResourceServer; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                    _ResourceServer = value;
            }
        }

        /// <summary>
        /// When true, GET URLs marked DeploymentBehavior.DontDownload are not treated as
        /// content-store resources.
        /// </summary>
        public bool IsZalvatroServicesDeployment { get; set; }

        #endregion

        #region Common Translation Functions
        protected const bool ResourceLink = true;
        protected const bool ContentLink = false;
        
        public TranslateDeploymentResources()
        {
            _ResNameItemIndicator = 0;
            _ResNameIndex = 1;
        }

        /// <summary>
        /// Starts a new naming group: after names X_0_1 and X_0_2, the next generated name becomes
        /// X_1_1.
        /// </summary>
        public void TranslateNextItem()
        {
            _ResNameItemIndicator++;
            _ResNameIndex = 1;
        }

        /// <summary>
        /// Returns an asset reference when the URL needs downloading, the plain HTTP path
        /// otherwise, and an empty string for a null URL or an empty Path. Names are
        /// UniqueId_item_index, taken from the scheduled content, else the content, else a Resource
        /// prefix. For example, content with UniqueId abc and counters 2 and 3 gives abc_2_3.
        /// </summary>
        public string GetUrlFilename(ScheduledContent scheduled, Content content, DynamicUrl url, 
            BasicContext context, Contracts.RetrievalType retrievalType, bool addedResource)
        {
            var urlString = string.Empty;
            if (string.IsNullOrEmpty(url?.Path))
                return urlString;

            if (UrlNeedsDownloading(url, context))
            {
                // Without content there is no UpdateInterval to copy, so a 24-hour interval is
                // used.
                var intervalTime = content != null ? content.UpdateInterval : new TimeSpan(24, 0, 0);
                string attributeName;
                if (scheduled != null)
                    attributeName = string.Format("{2}_{0}_{1}", _ResNameItemIndicator, _ResNameIndex, scheduled.UniqueId);
                else if (content != null)
                    attributeName = string.Format("{2}_{0}_{1}", _ResNameItemIndicator, _ResNameIndex, content.UniqueId);
                else
                    attributeName = string.Format("Resource_{0}_{1}", _ResNameItemIndicator, _ResNameIndex);

                // Advanced even when AddResource ends up reusing an existing entry's name, so
                // index numbers can have gaps.
                _ResNameIndex++;
                urlString = AddResource(attributeName, url, context, intervalTime, retrievalType, addedResource);
            }
            else
            {
                urlString = GetHttpPath(url, context);
            }
            return urlString;
        }

        /// <summary>
        /// Adds each of the content's additional resources as an additional entry with the
        /// content's UpdateInterval; the returned references are discarded.
        /// </summary>
        public void TranslateAdditionalResources(Content content, BasicContext context)
        {
            if (content == null)
                return;

            if (content.AdditionalResources != null && content.AdditionalResources.Any())
            {
                foreach (var url in content.AdditionalResources)
                {
                    GetUrlFilename(null, content, url, context, Contracts.RetrievalType.Unknown, true);
                }
            }
        }

        /// <summary>
        /// TranslateNextItem runs before the loop, so every non-null call starts a new naming
        /// group, even for an empty sequence.
        /// </summary>
        public void TranslateResourceDataSources(IEnumerable<ResourceDataSource> resourceDataSources,
                                                        BasicContext context)
        {
            if (resourceDataSources == null)
                return;

            //loop through all resources 
            TranslateNextItem();
            foreach (var res in resourceDataSources)
            {
                TranslateResourceDataSource(res, context);
            }
        }

        /// <summary>
        /// Exposes AddResource publicly with the same arguments and result.
        /// </summary>
        public string TestAddResource(string name, DynamicUrl url, BasicContext context,
            TimeSpan updateInterval, Contracts.RetrievalType retrievalType, bool addedResource)
        {
            return AddResource(name, url, context, updateInterval, retrievalType, addedResource);
        }
        #endregion

        #region Internal Translation Helper Functions

        /// <summary>
        /// A null URL gives an empty string and adds nothing; otherwise an asset reference is
        /// returned even when no new entry was added.
        /// </summary>
        protected string AddResource(string name, DynamicUrl url, BasicContext context,
            TimeSpan updateInterval, Contracts.RetrievalType retrievalType, bool addedResource)
        {
            if (url == null)
                return string.Empty;

            return AddPostResource(name, url, context, updateInterval, retrievalType, addedResource);
        }

        protected string AddPostResource(string name, DynamicUrl url, BasicContext context,
            TimeSpan updateInterval, Contracts.RetrievalType native, bool addedResource)
        {
            // name may come back changed to an existing entry's NAME; a null dictionary means the
            // URL is already listed, so nothing is appended.
            var attriDictionary = GetNewOrUpdatePostResource(ref name, url, context, updateInterval, native, addedResource);
            if (attriDictionary != null)
            {
                AddResourceToList(attriDictionary);
            }
            return string.Format("{0}{1}{0}", VariableContainer.AssetIndicator, name);
        }

        /// <summary>
        /// Returns a new dictionary for the caller to append, or null when a matching entry is
        /// reused, with name set to that entry's NAME. A match whose stored interval is longer than
        /// a non-zero request has its UPDATEINTERVAL lowered in place; a match whose stored
        /// interval is not longer is reused unchanged. Content-store URLs are handled by
        /// GetContentStoreResource instead.
        /// </summary>
        protected SortedDictionary<string, string> GetNewOrUpdatePostResource(ref string name, DynamicUrl url, BasicContext context, TimeSpan updateInterval, Contracts.RetrievalType native, bool addedResource)
        {
            SortedDictionary<string, string> attriDictionary;
            if (IsInContentStore(url, context))
            {
                attriDictionary = GetContentStoreResource(ref name, url, context, updateInterval, native, addedResource, true);
            }
            else
            {
                // Resets the database id, row version and row token on the caller's own DynamicUrl
                // object before it is resolved and serialized; the change stays on that object.
                url.DatabaseId = 0;
                url.RowVersion = 0;
                url.RowToken = 0;

                // Resolves against a wrapping context; any events collected in its event
                // collection mark the resource for resend.
                var innerContext = new VarNameContext(context);
                DynamicUrl resolvedUrl = url.GetResolved(innerContext);

                bool newResend = innerContext._EventCollection?.Events != null && innerContext._EventCollection.Events.Any();

                // Serialized form of the unresolved URL; this text is the key compared, ignoring
                // case, with DYNAMICURL in existing entries.
                var urlData = MiscUtilityFunctions.ToXmlNoDbIds(url, true, true);

                // Only create a resource event and add if variables unresolved 
                // in life data.
                string checkForEvents;
                // When events already forced resend, the resolved text is not computed and stays
                // empty; otherwise resend is also set when resolving changed the URL text, such as
                // a variable that the context replaced.
                if (newResend)
                {
                    checkForEvents = string.Empty;
                }
                else
                {
                    checkForEvents = MiscUtilityFunctions.ToXmlNoDbIds(resolvedUrl, true, true);
                }
                if (!string.IsNullOrEmpty(checkForEvents))
                {
                    if (!checkForEvents.Equals(urlData, StringComparison.CurrentCultureIgnoreCase))
                    {
                        newResend = true;
                    }
                }
                var createAttri = true;
                // The second argument makes a zero interval match only zero-interval entries, and
                // a non-zero one match only non-zero entries; for example, an entry stored with
                // 60000 is not reused for a request with interval 0.
                attriDictionary = FindResourceDynamicUrl(urlData, ((int)updateInterval.TotalMilliseconds != 0));
                if (attriDictionary != null)
                {
                    var intervalTime = Convert.ToDouble(attriDictionary["UPDATEINTERVAL"]);
                    if (updateInterval.TotalMilliseconds < intervalTime)
                    {
                        if ((int)updateInterval.TotalMilliseconds != 0 && (int)intervalTime != 0)
                        {
                            attriDictionary["UPDATEINTERVAL"] = updateInterval.TotalMilliseconds.ToString(CultureInfo.InvariantCulture);
                            createAttri = false;
                            name = attriDictionary["NAME"];
                        }
                    }
                    else
                    {
                        name = attriDictionary["NAME"];
                        createAttri = false;
                    }
                    // Nulled so that the caller appends nothing when an existing entry was reused.
                    attriDictionary = null;
                }
                if (createAttri)
                {
                    attriDictionary = TranslateDeploymentData.CreateDictionary();
                    attriDictionary["NAME"] = name;
                    attriDictionary["DYNAMICURL"] = urlData;
                    attriDictionary["RETRIEVAL"] = Enum.GetName(typeof(Contracts.RetrievalType), native);
                    attriDictionary["ADDITIONALRESOURCE"] = addedResource.ToString(CultureInfo.InvariantCulture);
                    attriDictionary["UPDATEINTERVAL"] = updateInterval.TotalMilliseconds.ToString(CultureInfo.InvariantCulture);
                }
                if (attriDictionary != null)
                {
                    // An empty resolved text, or one containing the marker string, also forces
                    // resend.
                    if (string.IsNullOrEmpty(checkForEvents) || checkForEvents.Contains("dsapp"))
                        newResend = true;
                    // ENGINEDOWNLOAD is set only on new dictionaries, so a reused entry keeps the
                    // value computed when it was first added.
                    attriDictionary["ENGINEDOWNLOAD"] = DemeanorFactory.EngineDownload(url, (int)updateInterval.TotalMilliseconds, native, addedResource, newResend).ToString(CultureInfo.InvariantCulture);
                }
            }

            return attriDictionary;
        }

        /// <summary>
        /// Follows the same reuse rules as GetNewOrUpdatePostResource, but the lookup key is the
        /// serialized download URL built by GetContentStoreUrlPath rather than the original URL
        /// text. Resend is forced only when that path is empty or contains the marker string.
        /// </summary>
        protected SortedDictionary<string, string> GetContentStoreResource(ref string name, DynamicUrl url, BasicContext context, TimeSpan updateInterval, Contracts.RetrievalType native, bool addedResource, bool contentStore)
        {
            var newResend = false;
            var urlPath = GetContentStoreUrlPath(url, context);

            var createAttri = true;

            // The resource is fetched from the content store's address, which also names it in
            // the list.
            var assetUrl = new AssetUrl();
            assetUrl.UpdatedUrl(new DynamicUrl(urlPath));
            SortedDictionary<string, string> attriDictionary = FindResourceDynamicUrl(assetUrl.DynamicUrlString, ((int)updateInterval.TotalMilliseconds != 0));
            if (attriDictionary != null)
            {
                var intervalTime = Convert.ToDouble(attriDictionary["UPDATEINTERVAL"]);
                if (updateInterval.TotalMilliseconds < intervalTime)
                {
                    if ((int)updateInterval.TotalMilliseconds != 0 && (int)intervalTime != 0)
                    {
                        attriDictionary["UPDATEINTERVAL"] = updateInterval.TotalMilliseconds.ToString(CultureInfo.InvariantCulture);
                        createAttri = false;
                        name = attriDictionary["NAME"];
                    }
                }
                else
                {
                    createAttri = false;
                    name = attriDictionary["NAME"];
                }

                attriDictionary = null;
            }
            if (createAttri)
            {
                attriDictionary = TranslateDeploymentData.CreateDictionary();
                attriDictionary["NAME"] = name;
                attriDictionary["DYNAMICURL"] = assetUrl.DynamicUrlString;
                attriDictionary["RETRIEVAL"] = Enum.GetName(typeof(Contracts.RetrievalType), native);
                attriDictionary["ADDITIONALRESOURCE"] = addedResource.ToString(CultureInfo.InvariantCulture);
                attriDictionary["UPDATEINTERVAL"] = updateInterval.TotalMilliseconds.ToString(CultureInfo.InvariantCulture);
            }
            if (attriDictionary != null)
            {
                if (string.IsNullOrEmpty(urlPath) || urlPath.Contains("dsapp"))
                    newResend = true;
                attriDictionary["ENGINEDOWNLOAD"] = DemeanorFactory.EngineDownload(url, (int)updateInterval.TotalMilliseconds, native, addedResource, newResend).ToString(CultureInfo.InvariantCulture);
            }
    
            return attriDictionary;
        }

        /// <summary>
        /// Returns true only for GET file URLs whose text has no percent sign or brace and that
        /// resolve to a relative URI or an unrooted local path. Any exception, including one from a
        /// null URL inside the try, is logged and gives false.
        /// </summary>
        protected bool IsInContentStore(DynamicUrl url, BasicContext context)
        {
            var isInContentStore = false;
            try
            {
                var fullPath = url.ToString();
                //if we have %'s or {'s then we don't want to check it
                if (fullPath.Contains("%") || fullPath.Contains("{"))
                    return false;

                if (url.Method != DynamicUrl.RequestMethod.Get ||
                    (IsZalvatroServicesDeployment && url.DeploymentBehavior == DeploymentBehavior.DontDownload))
                    return false;

                Uri uriResult;
                if (url.IsFile(context, out uriResult))
                {
                    //The content store is identified by urls being a relative path so relative urls must be saved absolutely at the edit level
                    isInContentStore = !uriResult.IsAbsoluteUri || !Path.IsPathRooted(uriResult.LocalPath);
                }
            }
            catch (Exception e)
            {
                AssetManager.Log.Warn("Exception determining if content is in the content store.", e);
                isInContentStore = false;
            }

            return isInContentStore;
        }

        /// <summary>
        /// Returns the first listed entry whose DYNAMICURL equals urlData ignoring case and whose
        /// UPDATEINTERVAL, truncated to whole milliseconds, is non-zero exactly when nonZeroUpdate
        /// is true. Gives null for empty urlData or no match, and scans the whole list on each
        /// call.
        /// </summary>
        protected SortedDictionary<string,string> FindResourceDynamicUrl(string urlData, bool nonZeroUpdate)
        {
            if (!string.IsNullOrEmpty(urlData))
            {
                var result = from aPair in _ResourceList
                       where ((aPair.TryGetValue("DYNAMICURL", out string currValue) && !string.IsNullOrEmpty(currValue) && currValue.Equals(urlData, StringComparison.CurrentCultureIgnoreCase))
                              && ((aPair.TryGetValue("UPDATEINTERVAL", out string updateIntervalValue) && ((((int)System.Convert.ToDouble(updateIntervalValue)) != 0) == nonZeroUpdate))))
                       select aPair;

                var resultItems = result as SortedDictionary<string, string>[] ?? result.ToArray();
                if (resultItems.Any() && resultItems != null)
                {
                    return resultItems[0];
                }
            }
            return null;
        }

        /// <summary>
        /// Dumps variables for debugging only when the context is a BasicContextRENRORIX holding a
        /// Common.DataManagement.VariableContainer; otherwise it does nothing.
        /// </summary>
        protected void PrintVariables(BasicContext context)
        {
            var contextRENRORIX = context as BasicContextRENRORIX;
            if (contextRENRORIX != null && contextRENRORIX.VariableContainer is Common.DataManagement.VariableContainer)
            {
                var variableContainer = (Common.DataManagement.VariableContainer)contextRENRORIX.VariableContainer;
                variableContainer.DebugPrintVariables();
            }
        }

        protected string GetContentStoreUrlPath(DynamicUrl url, BasicContext context)
        {
            try
            {
                string urlPath;
                // property_path gets the absolute URI when the URL resolves to one, else the raw
                // Path.
                var uriResult = url.UriOrNull(context);
                if (uriResult != null && uriResult.IsAbsoluteUri)
                    urlPath = uriResult.AbsoluteUri;
                else
                    urlPath = url.Path;

                // Builds a download query for the resource server; values other than the user name and
                // password are inserted unescaped, and any failure building the URI falls back to the
                // plain HTTP path.
                var path = 
                $"?op=download&location={{\"type\":\"ContentManager.DataModel.DynamicUrl\",\"property_path\":\"{urlPath}\",\"cacheData\":{url.CacheData.ToString().ToLower(CultureInfo.InvariantCulture)}," +
                $"\"useUploadData\":{url.UseUploadData.ToString().ToLower(CultureInfo.InvariantCulture)},\"uploadData\":\"{url.UploadData}\"," +
                $"\"property_method\":\"{url.MethodString}\",\"property_userName\":\"{Uri.EscapeDataString(url.Username ?? string.Empty)}\",\"property_password\":\"{Uri.EscapeDataString(url.Password)}\"," +
                $"\"property_domain\":\"{url.Domain}\",\"connectionString\":\"{url.ConnectionString}\",\"commandText\":\"{url.CommandText}\"," +
                $"\"property_deploymentBehavior\":{{\"value\":\"{url.DeploymentBehavior}\"}}}}";

                // The query is appended to ResourceServer and must form an absolute URI, or Uri
                // throws. Any throw, such as EscapeDataString receiving a null Password, is logged
                // and the plain HTTP path is returned instead.
                var newUrl = new Uri(string.IsNullOrEmpty(_ResourceServer) ? path : _ResourceServer + path, UriKind.Absolute);
                return newUrl.AbsoluteUri;
            }
            catch (Exception e)
            {
                AssetManager.Log.Warn("Exception creating content store url.", e);
            }
            return GetHttpPath(url, context);
        }

        /// <summary>
        /// Returns PathAndQueryString for a non-empty Path, else an empty string. An exception,
        /// including one from a null url, is caught and also gives an empty string.
        /// </summary>
        public static string GetHttpPath(DynamicUrl url, BasicContext context)
        {
            var httpPath = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(url.Path))
                {
                    httpPath = url.PathAndQueryString(context, url.Path);
                }
            }
            catch (Exception)
            {
                httpPath = string.Empty;
            }
            return httpPath;
        }

        /// <summary>
        /// True when Path is non-empty, or when the URL resolves to an absolute URI whose scheme is
        /// not file; false for a null URL. UriOrNull runs outside the try, so an exception there
        /// reaches the caller.
        /// </summary>
        protected bool UrlNeedsDownloading(DynamicUrl url, BasicContext context)
        {
            if (url == null)
                return false;

            Uri uriResult = url.UriOrNull(context);
            bool result = false;
            try
            {
                result = (!string.IsNullOrEmpty(url.Path) || ((uriResult != null) && uriResult.IsAbsoluteUri && (uriResult.Scheme != Uri.UriSchemeFile)));
            }
            catch (Exception e)
            {
                AssetManager.Log.Warn("Exception parsing url.", e); 
            }
            return result;
        }

        /// <summary>
        /// Skips sources without a URL path. Names take the form ResourceData_item_index; for
        /// example, ResourceData_3_1 is the first source after the third TranslateNextItem. The
        /// index is consumed even if an existing entry's name is reused.
        /// </summary>
        protected void TranslateResourceDataSource(ResourceDataSource res, BasicContext context)
        {
            if (string.IsNullOrEmpty(res?.ResourcesUrl?.Path))
                return;

            if (UrlNeedsDownloading(res.ResourcesUrl, context))
            {
                var updateInterval = res.UpdateInterval;
                var name = string.Format("ResourceData_{0}_{1}", _ResNameItemIndicator, _ResNameIndex++);
                AddResource(name, res.ResourcesUrl, context, updateInterval, Contracts.RetrievalType.Unknown, true);
            }
        }

        protected void AddResourceToList(SortedDictionary<string, string> attriDictionary)
        {
            _ResourceList.Add(attriDictionary); 
        }

        #endregion
    }
}
