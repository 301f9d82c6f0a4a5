/*
 * Shows HTML content for a free-form item, fed either by a form field value or by a content item's
 * dynamic URL. Both paths build an AssetUrl and end in SetContentFile, which asks the data helper
 * for an asset ticket. A local file or inline data is read directly; other storage is parsed into
 * HtmlContent, whose DynamicUrl is then followed through UpdateFromContentData. Event collections
 * gathered along the way are registered with ECHelper under the keys DataFormField and
 * DataContentField, and their callbacks rerun the matching update with watcher registration turned
 * off. A missing resolver, payload, content, URL or ticket sets _Done.
 */
using System;
using System.Linq;
using Common.Engine;
using ContentManager.DataModel;
using ZalvaTro.Download;
using static Logging;
using AlvoNo.Web;
using RENRORIX;
using RENRORIX.Contracts;
using RENRORIX.RENRORIXDownload;
using Microsoft.Xna.Framework;
using System.Reflection;

namespace AlvoNo.LiveData
{
    public class HtmlShim : HtmlComponent, IContentShim
    {
        private ShimHelper _ShimHelper;
        /// <summary>
        /// Invoked when a fetched ticket reports a changed content type; it is set through
        /// SetContentNeedsToUpdateCallback and released on Dispose.
        /// </summary>
        private HybridShim.ContentTypeNeedsToChange _ContentNeedsToChangeCallback;
        private HtmlContent _HtmlContent;
        /// <summary>
        /// Read from the creation data on every access, so it follows whatever resolver is current
        /// there.
        /// </summary>
        private ITextResolver TextResolver => _CreationData.LocalTextResolver;

        #region constructor

        protected FreeFormItemData _Data;
        protected ComponentCreationData _CreationData;
        public HtmlShim(ComponentCreationData creationdata, FreeFormItemData data) : base(creationdata.AttachedScreen, creationdata.LiveDataComponent.ContentMgr, creationdata.ParentPanel)
        {
            _CreationData = creationdata;
            _Data = data;
            _ShimHelper = new ShimHelper(this, _CreationData, data);
        }
        #endregion

        #region IShimBase
        public void UpdateLiveDataInformation(object payloadData, IMCPSystemEventCollection evtCollection)
        {
            _ShimHelper.DetermineEventDuration(true);

            // A payload that is not a string becomes null here and is treated the same as an empty
            // one.
            var resolvedString = payloadData as string;
            if (TextResolver == null || _Data == null || string.IsNullOrEmpty(resolvedString))
            {
                // The item ends, but the form-field events are still watched, so a later change to
                // the field can rerun the update through RestartFormDataUpdate.
                _Done = true;
                WatchFormDataEvents(evtCollection, true);
                return;
            }
            try
            {
                UpdateShimFromFormData(resolvedString, evtCollection, true);
                Initialized = true;
            }
            catch (Exception ex) { Logger.Error("Problem updating Html shim", ex); }
        }

        /// <summary>
        /// Recomputes the field value and its events from scratch; the form-field callback uses it
        /// with addWatcher false.
        /// </summary>
        public void RestartFormDataUpdate(bool addWatcher)
        {
            IMCPSystemEventCollection outCollection;
            var val = UpdateFieldValue(out outCollection);
            UpdateShimFromFormData(val, outCollection, addWatcher);
        }

        private string UpdateFieldValue(out IMCPSystemEventCollection evtCollection)
        {
            // The evaluator also fills evtCollection with the events that the field value depends
            // on.
            var val = LiveDataEvaluator.FieldDataValue(FreeFormItemData, TextResolver, out evtCollection);

            // check for variables
            IMCPSystemEventCollection varOutCollection = null;
            if (!string.IsNullOrEmpty(val))
            {
                // there are replace with variables inside our string, do that now
                var newStr = CreationData?.Variables?.ExpandedValue(val, out varOutCollection);
                // An empty or null expansion keeps the unexpanded value instead of blanking it.
                if (!string.IsNullOrEmpty(newStr))
                    val = newStr;
            }

            // combine the collections so that we have a link back to variables, a link back to field, and
            // a link to the asset ticket
            evtCollection = _ShimHelper.CombineCollections(evtCollection, varOutCollection);
            return val;
        }

        private void WatchFormDataEvents(IMCPSystemEventCollection evtCollection, bool addWatcher)
        {
            // Callbacks pass false here, so a change does not register again the watcher it came
            // from.
            if (!addWatcher)
                return;

            // A null or empty collection removes any earlier watcher under this key, so a field
            // that no longer depends on anything stops triggering updates.
            if (evtCollection != null && evtCollection.Events.Any())
            {
                ECHelper.Add("DataFormField", evtCollection, OnFormFieldChangedCallback);
            }
            else
            {
                ECHelper.Remove("DataFormField");
            }
        }

        private void OnFormFieldChangedCallback(IMCPSystemEventCollection collection)
        {
            this.RestartFormDataUpdate(false);
        }

        private void UpdateShimFromFormData(string resolvedString, IMCPSystemEventCollection evtCollection, bool addEventWatcher)
        {
            try
            {
                if (_Data != null)
                {
                    // The defaults are asynchronous deployment with caching; the helper may change
                    // either one through ref, and it returns the update interval string kept in
                    // UrlUpdateInterval.
                    var behavior = DeploymentBehavior.Asynchronously;
                    var cache = true;
                    UrlUpdateInterval = _ShimHelper.GetConverterUpdateAndBehavior(ref behavior, ref cache, evtCollection);

                    // PathTotal carries the already resolved field value as the asset path.
                    AssetUrl url = new AssetUrl
                    {
                        Behavior = behavior,
                        UpdateIntervalString = UrlUpdateInterval,
                        PathTotal = resolvedString,
                        CacheData = cache
                    };
                    SetContentFile(url, evtCollection, addEventWatcher);
                }
            }
            catch (Exception ex) { Logger.Error("Problem updating movie", ex); }
        }

        /// <summary>
        /// Ask our data helper to expand the file, but set the eventcollection in the case that
        /// we are supposed to update because of it
        /// </summary>
        /// <param name="url"></param>
        /// <param name="evtCollection"></param>
        /// <param name="addWatcher"></param>
        private void SetContentFile(AssetUrl url, IMCPSystemEventCollection evtCollection, bool addWatcher)
        {
            IAssetTicket ticket = null;
            // Retrieval is forced to asynchronous, whatever the caller set on the url.
            url.Retrieval = RetrievalType.Asynchronous;
            // ExpandFile fills ticket by ref; if it leaves ticket null or without storage, the
            // item ends below.
            _CreationData.DataHelper.ExpandFile(url, ref ticket, evtCollection);
            if (ticket?.Storage != null)
            {
                // if this is a local file we go ahead and just continue here, download check what the actual
                // content is first
                if (ticket.Storage.Medium == AssetStorageMedium.FilePath || ticket.Storage.Medium == AssetStorageMedium.Data)
                {
                    Read(ticket);
                }
                else
                {
                    // Other storage is parsed as HtmlContent, which replaces _HtmlContent, and its
                    // DynamicUrl is then followed with the same addWatcher flag.
                    _HtmlContent = GetContentFromTicket(ticket);
                    UpdateFromContentData(addWatcher);
                }
            }
            else
            {
                _Done = true;
            }
        }

        private HtmlContent GetContentFromTicket(IAssetTicket ticket)
        {
            bool changedType;
            // When changedType is set, the owner is told through the callback, and the content
            // returned is still stored and used.
            var content = _ShimHelper.GetContentFromTicket<HtmlContent>(ticket, out changedType);
            if (changedType)
                _ContentNeedsToChangeCallback?.Invoke();

            return content;
        }

        public void UpdateCategoryFeedInformation(Content content, IMCPSystemEventCollection evtCollection)
        {
            UpdateContentFeedInformation(content, evtCollection);
        }

        public void UpdateContentFeedInformation(Content content, IMCPSystemEventCollection evtCollection)
        {
            // Duration and pinch-and-zoom settings are taken before any content is applied.
            _ShimHelper.DetermineEventDuration(true);
            _ShimHelper.DeterminePinchAndZoom(true);
            // Content of any other type casts to null and ends the item in UpdateViaContent.
            UpdateViaContent(content as HtmlContent, evtCollection);
        }

        private void UpdateViaContent(HtmlContent content, IMCPSystemEventCollection evtCollection)
        {
            _HtmlContent = content;
            // The feed's events are watched before the null check, so an item that ends straight
            // away can still be retried when those events fire.
            WatchFormDataEvents(evtCollection, true);
            if (content == null)
            {
                _Done = true;
                return;
            }
            // The content is applied first, then the shared shim initialization runs on it.
            UpdateFromContentData(true);
            _ShimHelper.InitializeContentBasedShim(content);
        }

        private void UpdateFromContentData(bool addWatcher)
        {
            if (_HtmlContent?.DynamicUrl == null)
            {
                _Done = true;
                return;
            }

            try
            {
                // this should add any events for variable swapping
                IMCPSystemEventCollection outCollection = new RENRORIXSystemEventCollection();
                var behavior = DeploymentBehavior.Asynchronously;
                var cache = true;
                // The interval this returns is discarded here; the content's own UpdateInterval is
                // used instead, for example 30 seconds gives "30000".
                _ShimHelper.GetConverterUpdateAndBehavior(ref behavior, ref cache, outCollection);

                // now we should have a new behavior if we have to download or maybe still the old one if
                // the variable in the url does not exist

                UrlUpdateInterval = _HtmlContent.UpdateInterval.TotalMilliseconds.ToString();

                AssetUrl url = new AssetUrl
                {
                    UpdateIntervalString = UrlUpdateInterval,
                    Behavior = behavior,
                    CacheData = cache
                };
                // The dynamic URL is set through UpdatedUrl, whereas the form-data path puts its
                // value in PathTotal.
                url.UpdatedUrl(_HtmlContent.DynamicUrl);
                SetContentFile(url, outCollection, addWatcher);
                // Events gathered while resolving the URL are watched under DataContentField;
                // their callback reruns this method with addWatcher false.
                WatchContentEvents(outCollection, addWatcher);
            }
            catch (Exception ex)
            {
                _Done = true;
                Logger.Error("Problem updating videoshim via content item", ex);
            }
        }

        private void WatchContentEvents(IMCPSystemEventCollection evtCollection, bool addWatcher)
        {
            if (!addWatcher)
                return;

            if (evtCollection != null && evtCollection.Events.Any())
            {
                ECHelper.Add("DataContentField", evtCollection, OnContentFieldChangedCallback);
            }
            else
            {
                ECHelper.Remove("DataContentField");
            }
        }

        private void OnContentFieldChangedCallback(IMCPSystemEventCollection collection)
        {
            UpdateFromContentData(false);
        }
        public void SetContentNeedsToUpdateCallback(HybridShim.ContentTypeNeedsToChange callback)
        {
            // A later call replaces the stored callback; GetContentFromTicket invokes it only when
            // the ticket reports a changed type.
            _ContentNeedsToChangeCallback = callback;
        }
        #endregion
        public FreeFormItemData FreeFormItemData => _Data;

        public ComponentCreationData CreationData => _CreationData;

        /// <summary>
        /// True unless the lookup or the setter throws, even when no property has that name.
        /// </summary>
        public bool SetPropertyValue(string propName, object propValue)
        {
            bool bRet = false;
            try
            {
                PropertyInfo propInfo = this.GetType().GetProperty(propName);
                if (propInfo != null)
                    propInfo.SetValue(this, propValue);

                bRet = true;
            }
            catch (Exception)
            {
            }
            return bRet;
        }

        /// <summary>
        /// propValue is left as passed in when the name matches no property, and the result is
        /// still true.
        /// </summary>
        public bool GetPropertyValue(string propName, ref object propValue)
        {
            bool bRet = false;
            try
            {
                PropertyInfo propInfo = this.GetType().GetProperty(propName);
                if (propInfo != null)
                    propValue = propInfo.GetValue(this);

                bRet = true;
            }
            catch (Exception)
            {
            }
            return bRet;
        }

        /// <summary>
        /// Releases the owner's callback and the helper before the base component is disposed.
        /// </summary>
        public override void Dispose()
        {
            _ContentNeedsToChangeCallback = null;
            _ShimHelper.Dispose();
            _ShimHelper = null;

            base.Dispose();
        }
    }
}
