/*
 * An RSS component that doubles as a content shim and takes its feed from two paths. Live data
 * strings go through UpdateByRssTextConverter, which reads the given URL and then sets event
 * duration and pinch-and-zoom. Syndicated content items go through UpdateViaContent, which copies
 * the display options, initializes the shared ShimHelper and reads with a watcher registered. Both
 * paths end in ProcessFileNameAttr, which falls back to the content's DynamicUrl when no ticket
 * comes from the path. Missing input or a failed read marks the component done through _Done.
 */
using AlvoNo.LiveData;
using System.Linq;
using Common.Engine;
using ContentManager.DataModel;
using log4net;
using RENRORIX;
using RENRORIX.ContentItem;
using RENRORIX.Contracts;
using System.Collections.Concurrent;
using System.Reflection;

namespace AlvoNo.Rss
{
    public class RssWebShim : RssWebComponent, IContentShim
    {
        /// <summary>
        /// Built once in the constructor from this shim, the creation data and the item data; it
        /// handles content initialization, event duration and pinch-and-zoom.
        /// </summary>
        private readonly ShimHelper _ShimHelper;
        /// <summary>
        /// Last content given to UpdateViaContent; when it is non-null, ProcessFileNameAttr falls
        /// back to its DynamicUrl.
        /// </summary>
        private SyndicatedContent _SyndicatedContent;
        protected FreeFormItemData _Data;

        protected ComponentCreationData _CreationData;
        public ComponentCreationData CreationData
        {
            get { return _CreationData; }
        }

        public FreeFormItemData FreeFormItemData
        {
            get { return _Data; }
        }

        /// <summary>
        /// creationdata must be non-null and carry a LiveDataComponent, because the base call reads
        /// them before the body runs.
        /// </summary>
        public RssWebShim(ComponentCreationData creationdata, FreeFormItemData data) : base(
            creationdata.AttachedScreen, creationdata.LiveDataComponent.ContentMgr, creationdata.ParentPanel)
        {
            _CreationData = creationdata;
            _Data = data;

            _ShimHelper = new ShimHelper(this, _CreationData, _Data);
        }
        
        /// <summary>
        /// Handle Event that the LiveData changed and we should update for it
        /// </summary>
        /// <param name="payloadData">New live data</param>
        public virtual void UpdateLiveDataInformation(object payloadData, IMCPSystemEventCollection evtCollection)
        {
            // A payload that is not a string arrives as null and is handled as missing data.
            UpdateByRssTextConverter(payloadData as string);
        }

        public void UpdateCategoryFeedInformation(Content content,
            IMCPSystemEventCollection evtCollection)
        {
            // Category feeds take the same path as content feeds.
            UpdateContentFeedInformation(content, evtCollection);
        }

        public void UpdateContentFeedInformation(Content content, IMCPSystemEventCollection evtCollection)
        {
            UpdateViaContent(content as SyndicatedContent);
        }

        /// <summary>
        /// Update the component based on live data string
        /// </summary>
        private void UpdateByRssTextConverter(string urlString)
        {
            // A missing resolver, item data or URL ends the component at once instead of
            // attempting a read.
            if (_CreationData?.LocalTextResolver == null || _Data == null || string.IsNullOrEmpty(urlString))
            {
                _Done = true;
                return;
            }

            try
            {
                // Process filename attribute
                ProcessFileNameAttr(false, urlString);
                // These run only after the read returns; if it throws they are skipped and the
                // error is logged.
                _ShimHelper.DetermineEventDuration(true);
                _ShimHelper.DeterminePinchAndZoom(true);
            }
            catch (System.Exception ex)
            {
                Logging.Logger.Error("Problem Updating RssTicker", ex);
            }
        }

        private void UpdateViaContent(Content content)
        {
            // Assigned before the null check, so content that is not syndicated also clears the
            // earlier content and its DynamicUrl fallback.
            _SyndicatedContent = content as SyndicatedContent;
            if (_SyndicatedContent == null)
            {
                _Done = true;
                return;
            }

            try
            {
                // ShowScrollBars is turned into its string form because the component property
                // takes a string.
                ShowScrollbars = _SyndicatedContent.ShowScrollBars.ToString();
                ShowTitleRss = _SyndicatedContent.UseTitle;
                ShowDescriptionRss = _SyndicatedContent.UseDescription;
                ShowPublicationDateRss = _SyndicatedContent.UsePubDate;
                SyndicatedDateFormatRss = _SyndicatedContent.PubDateFormat;

                _ShimHelper.InitializeContentBasedShim(content);
                _ShimHelper.DeterminePinchAndZoom(true);
                // Unlike the live data path, this registers a watcher, and with no urlPath the
                // DynamicUrl fallback supplies the ticket.
                ProcessFileNameAttr(true);
            }
            catch (System.Exception ex)
            {
                Logging.Logger.Error("Problem updating RssTicker via content item", ex);
            }
        }

        private void ProcessFileNameAttr(bool addWatcher, string urlPath = null)
        {
            IMCPSystemEventCollection evtCollection = new RENRORIXSystemEventCollection();
            IAssetTicket ticket = null;

            string fileName = _CreationData.DataHelper.ExpandFile(urlPath, ref ticket, evtCollection);
            if (ticket == null && _SyndicatedContent != null)
            {
                // The update interval goes in as milliseconds, so a 5-minute interval passes
                // 300000.
                _CreationData.DataHelper.ExpandFile(_SyndicatedContent.DynamicUrl,
                    _SyndicatedContent.UpdateInterval.TotalMilliseconds, ref ticket, evtCollection);
            }

            if (addWatcher && evtCollection.Events.Any())
            {
                ECHelper.Add("FilenameField", evtCollection, OnFilenameFieldVarCallback);
            }

            // Starts positive so that having neither a ticket nor a path is not a failure; only a
            // negative read result sets _Done.
            int result = 1;
            if (ticket != null)
            {
                result = Read(ticket);
            }
            else if (!string.IsNullOrEmpty(fileName))
            {
                result = Read(fileName);
            }

            if (result < 0)
            {
                _Done = true;
                _Log.DebugFormat("WebShim Unable to Read text file or ticket");
            }
        }

        private void OnFilenameFieldVarCallback(IMCPSystemEventCollection collection)
        {
            ProcessFileNameAttr(false);
        }

        public bool SetPropertyValue(string propName, object propValue)
        {
            bool valueSet = false;
            try
            {
                // Looks up a public property by exact name; an unknown name changes nothing but
                // still returns true, and false comes only from an exception such as a type
                // mismatch.
                PropertyInfo prop = GetType().GetProperty(propName);

                if (prop != null)
                {
                    prop.SetValue(this, propValue, null);
                }

                valueSet = true;
            }
            catch (System.Exception)
            {
            }

            return valueSet;
        }

        public bool GetPropertyValue(string propName, ref object propValue)
        {
            bool valueFound = false;
            try
            {
                // Same pattern: an unknown name leaves propValue as passed in and still returns
                // true.
                PropertyInfo prop = GetType().GetProperty(propName);

                if (prop != null)
                {
                    propValue = prop.GetValue(this, null);
                }

                valueFound = true;
            }
            catch (System.Exception)
            {
            }

            return valueFound;
        }
    }
}
