/*
 * Shows an image chosen either from a resolved form-field string or from an ImageContent item.
 * Both paths build an AssetUrl and pass it to SetContentFile, which asks the creation data's
 * DataHelper for a ticket. A local ticket is read as a file; a remote ticket is turned back into
 * content and re-enters the content path. Event collections registered under "DataFormField" and
 * "DataContentField" rerun the matching path when they fire. With automatic pagination, Update
 * steps a field index and re-resolves the field. When the item data is PaginationData, the
 * component also acts as a forward or back button whose visibility and touch handling follow
 * whether the live-data component can move that way.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Common.Component;
using Common.DataManagement;
using ContentManager.DataModel;
using ZalvaTro.Download;
using static Logging;
using RENRORIX;
using RENRORIX.Component;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using RENRORIX.RENRORIXDownload;
using Common.Engine;
namespace AlvoNo.LiveData
{
    public class ImageShim : ImageComponent, IContentShim
    {
        /// <summary>
        /// True after the content-feed path configured the image and false after the payload path;
        /// SetContentFile does not change it.
        /// </summary>
        protected bool ConfiguredFromContentItem = false;
        /// <summary>
        /// Content item currently driving the image; SetContentFile also fills it from a remote
        /// ticket, so a form-data update can end up on the content path.
        /// </summary>
        protected ImageContent _ImageContent = null;
        /// <summary>
        /// Set only by ShowPagination and HidePagination; ProcessNavigationTouch acts only while it
        /// is true.
        /// </summary>
        protected bool _ContainsValidNavigation = false;
        /// <summary>
        /// Created only when the item's pagination is FreeFormItemPaginationAutomatic; being
        /// non-null is what turns on field-index cycling in UpdateFieldValue and Update.
        /// </summary>
        private readonly AutoPaginationData _AutoPaginationData;
        private ShimHelper _ShimHelper;
        /// <summary>
        /// Invoked when a ticket resolves to content that is not of the ImageContent type.
        /// </summary>
        private HybridShim.ContentTypeNeedsToChange _ContentNeedsToChangeCallback;

        protected FreeFormItemData _Data;
        protected ComponentCreationData _CreationData;

        /// <summary>
        /// A null resolver sends UpdateLiveDataInformation down the plain-file path.
        /// </summary>
        private ITextResolver _TextResolver
        {
            get { return _CreationData.LocalTextResolver; }
        }

        public ImageShim(ComponentCreationData creationdata, FreeFormItemData  data)
            : base(creationdata.AttachedScreen, creationdata.LiveDataComponent.ContentMgr, creationdata.ParentPanel)
        {
            _CreationData = creationdata;
            _Data = data;
            // ScaleMode is given the enum member's name as a string, so the default is "File"
            // until a converter mode replaces it.
            ScaleMode = Enum.GetName(typeof(ScaleModeEnum), ScaleModeEnum.File);
            _CreationData.DataHelper.AllowExpandToContent = true;
            _ShimHelper = new ShimHelper(this, _CreationData, _Data);
            if (_Data?.Pagination is FreeFormItemPaginationAutomatic)
            {
                FreeFormItemPaginationAutomatic page = (FreeFormItemPaginationAutomatic) _Data.Pagination;
                // The page duration comes from the automatic pagination settings, and the
                // live-data component is passed along with it.
                _AutoPaginationData = new AutoPaginationData(page.PageDuration,_CreationData.LiveDataComponent);
            }

            if (_Data is PaginationData)
            {
                if (_CreationData?.LiveDataComponent != null)
                {
                    // Page changes re-evaluate whether this navigation button should show;
                    // ConfigureNavigation then sets its starting visibility.
                    _CreationData.LiveDataComponent.OnCurrentPageVisibleDataChanged += OnPaginationDataNeedsToUpdate;
                    ConfigureNavigation();
                }
            }
        }
        #region IContentShim Implementation
        /// <summary>
        /// The payload is treated as a string. If the resolver, the item data or that string is
        /// missing, the string (possibly null or empty) is read straight as a file and the shim is
        /// marked done. Otherwise, under automatic pagination, the payload and the passed event
        /// collection are both replaced by the field value resolved at the current index.
        /// </summary>
        public virtual void UpdateLiveDataInformation(object payloadData, IMCPSystemEventCollection evtCollection)
        {
            _ShimHelper.DetermineEventDuration(true);
            string data = payloadData as string;
            // Clears content-path state so that only a remote ticket from this update can set
            // _ImageContent again.
            ConfiguredFromContentItem = false;
            _ImageContent = null;
            if (_TextResolver == null || _Data == null || String.IsNullOrEmpty(data))
            {
                ReadFile(data);
                _Done = true;
                WatchFormDataEvents(evtCollection, true);
            }
            else
            {
                if (_AutoPaginationData != null)
                {
                    data = UpdateFieldValue(out evtCollection);
                }
                try
                {
                    UpdateShimFromFormData(data, evtCollection, true);
                    // Set only after UpdateShimFromFormData returns without throwing.
                    Initialized = true;
                }

                catch (Exception e)
                {
                    Logger.Error("Problem updating image", e);
                }
            }
        }
        /// <summary>
        /// Category feeds take exactly the same path as content feeds.
        /// </summary>
        public void UpdateCategoryFeedInformation(Content content, IMCPSystemEventCollection evtCollection)
        {
            UpdateContentFeedInformation(content, evtCollection);
        }
        public void UpdateContentFeedInformation(Content content, IMCPSystemEventCollection evtCollection)
        {
            _ShimHelper.DetermineEventDuration(true);
            // The as cast yields null for non-image content, which UpdateViaContent treats as done
            // with no image.
            UpdateViaContent(content as ImageContent, evtCollection);
        }

        private void UpdateViaContent(ImageContent content, IMCPSystemEventCollection evtCollection)
        {
            ConfiguredFromContentItem = true;
            _ImageContent = content;
            _Initialized = true;
            // Runs before the null check, so a null item still replaces or removes the
            // "DataFormField" registration.
            WatchFormDataEvents(evtCollection, true);
            if (content == null)
            {
                _Done = true;
            }
            else
            {
                try
                {
                    // True registers the content events that are collected while the image loads.
                    UpdateImageFromContentData(true);
                    _ShimHelper.InitializeContentBasedShim(content);
                }
                catch (Exception e)
                {
                   Logger.Error("Problem updating image via content item", e);
                }
            }
        }

        /// <summary>
        /// Builds an AssetUrl from DynamicUrl with the update interval in milliseconds. A fresh
        /// event collection is filled by SetContentFile and then watched under "DataContentField".
        /// If the ticket is remote again, SetContentFile calls back into this method. With no
        /// content or no DynamicUrl the shim is only marked done.
        /// </summary>
        private void UpdateImageFromContentData(bool addWatcher)
        {
            if (_ImageContent?.DynamicUrl == null)
            {
                _Done = true;
            }
            else
            {
                try
                {
                    AssetUrl url = new AssetUrl()
                    {
                        UpdateIntervalString = _ImageContent.UpdateInterval.TotalMilliseconds.ToString(CultureInfo.InvariantCulture),
                    };
                    url.UpdatedUrl(_ImageContent.DynamicUrl);
                    ScaleMode = _ShimHelper.GetConverterScaleMode(_ImageContent.ScaleMode);
                    IMCPSystemEventCollection evtCollection = new RENRORIXSystemEventCollection();
                    SetContentFile(url, evtCollection, addWatcher);
                    WatchContentEvents(evtCollection, addWatcher);
                }
                catch (Exception e)
                {
                   Logger.Error("Problem updating image via content item", e);
                }
            }
        }

        /// <summary>
        /// Resolves the item's field value. Under automatic pagination it starts at
        /// UpdateFieldIndex and stores the index the evaluator ends on as CurrentFieldIndex. A
        /// non-empty value is then run through variable expansion, and the event collections from
        /// both steps are merged into evtCollection.
        /// </summary>
        private string UpdateFieldValue(out IMCPSystemEventCollection evtCollection)
        {
            string data;
            IMCPSystemEventCollection eventCollection;
            IMCPSystemEventCollection variablesEventCollection = null;
            if (_AutoPaginationData == null)
            {
                data = LiveDataEvaluator.FieldDataValue(FreeFormItemData, _TextResolver, out eventCollection);
            }
            else
            {
                int updateFieldIndex = _AutoPaginationData.UpdateFieldIndex;
                data = LiveDataEvaluator.FieldDataValue(FreeFormItemData, _TextResolver, ref updateFieldIndex, out eventCollection);
                _AutoPaginationData.CurrentFieldIndex = updateFieldIndex;
            }
            if (!String.IsNullOrEmpty(data))
            {
                // With no Variables the result is null, so data is kept and
                // variablesEventCollection stays null.
                var variableString = _CreationData?.Variables?.ExpandedValue(data, out variablesEventCollection);
                if (!String.IsNullOrEmpty(variableString))
                {
                    data = variableString;
                }
            }

            evtCollection = _ShimHelper.CombineCollections(eventCollection, variablesEventCollection);
            return data;
        }
        /// <summary>
        /// Called from Update with true and from the form-field callback with false; false leaves
        /// the current watcher registration as it is.
        /// </summary>
        public void RestartFormDataUpdate(bool addWatcher)
        {
            IMCPSystemEventCollection evtCollection;
            var data = UpdateFieldValue(out evtCollection);
            UpdateShimFromFormData(data, evtCollection, addWatcher);
        }

        /// <summary>
        /// The behavior and the cache flag start as Default and true, and the shim helper may
        /// change both; the scale mode falls back to Stretch. The watcher update sits outside the
        /// try, so events are still registered when loading the image throws.
        /// </summary>
        private void UpdateShimFromFormData(string resolvedString, IMCPSystemEventCollection evtCollection, bool addEventWatcher)
        {
            try
            {
                if (_Data != null)
                {
                    DeploymentBehavior behavior = DeploymentBehavior.Default;
                    bool cacheData = true;
                    string updateInterval = _ShimHelper.GetConverterUpdateAndBehavior(ref behavior, ref cacheData, evtCollection);
                    ScaleMode = _ShimHelper.GetConverterScaleMode(ImageScaleMode.Stretch);
                    AssetUrl url = new AssetUrl()
                    {
                        Behavior = behavior,
                        UpdateIntervalString = updateInterval,
                        PathTotal = resolvedString,
                        CacheData  = cacheData
                    };
                    SetContentFile(url, evtCollection, addEventWatcher);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Problem Updating Image", e);
            }
            WatchFormDataEvents(evtCollection, addEventWatcher);
        }
        #endregion

        /// <summary>
        /// Exceptions from advancing pagination are swallowed so that base.Update always runs.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            try
            {
                if (_AutoPaginationData != null)
                {
                    if (_AutoPaginationData.IsDataReadyForUpdate())
                    {
                        // The index is advanced first, so RestartFormDataUpdate resolves the next
                        // field rather than the current one.
                        _AutoPaginationData.AdvancePaginationData();
                        RestartFormDataUpdate(true);
                    }
                }
            }
            catch (Exception)
            {
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// DataHelper fills the ticket from the URL. A local ticket is read directly, and an empty
        /// local path first resets the image content. A remote ticket becomes ImageContent and goes
        /// through UpdateImageFromContentData. With no ticket or no storage, an empty file is read
        /// and the shim is done.
        /// </summary>
        private void SetContentFile(AssetUrl url, IMCPSystemEventCollection evtCollection, bool addWatcher)
        {
            IAssetTicket ticket = null;
            _CreationData.DataHelper.ExpandFile(url, ref ticket, evtCollection);
            if (ticket?.Storage != null)
            {
                if (ticket.Storage.Medium == AssetStorageMedium.Local)
                {
                    if (ticket.Storage.Path == string.Empty)
                    {
                        ResetImageContent();
                    }
                    ReadInternal(ticket);
                }
                else
                {
                    _ImageContent = GetContentFromTicket(ticket);
                    UpdateImageFromContentData(addWatcher);
                }
            }
            else
            {
                ReadFile(string.Empty);
                _Done = true;
            }
        }

        /// <summary>
        /// The content is returned even when the types mismatch; the callback only signals the
        /// owner.
        /// </summary>
        private ImageContent GetContentFromTicket(IAssetTicket ticket)
        {
            bool contentTypeMismatch;
            ImageContent content = _ShimHelper.GetContentFromTicket<ImageContent>(ticket, out contentTypeMismatch);
            if (contentTypeMismatch)
            {
                _ContentNeedsToChangeCallback?.Invoke();
            }
            return content;
        }

        public override void Dispose()
        {
            // Both watcher keys are removed before the helper is disposed.
            ECHelper.Remove("DataFormField");
            ECHelper.Remove("DataContentField");
            _ShimHelper.Dispose();
            _ShimHelper = null;
            _ContentNeedsToChangeCallback = null;
            base.Dispose();
        }

        /// <summary>
        /// Only a real change triggers ConfigureNavigation. For pagination data this can undo the
        /// assignment: setting true on a Forward button that cannot advance ends with base.Visible
        /// false.
        /// </summary>
        public override bool Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
                if (base.Visible != value)
                {
                    base.Visible = value;
                    ConfigureNavigation();
                }
            }
        }
    
        public override void ResetContentTiming()
        {
            // Passes the resolver container's event, or null when the resolver or container is
            // missing.
            _AutoPaginationData?.ResetPaginationData(_TextResolver?.Container?.Event);
            base.ResetContentTiming();
        }

        public void SetContentNeedsToUpdateCallback(HybridShim.ContentTypeNeedsToChange callback)
        {
            _ContentNeedsToChangeCallback = callback;
        }

        /// <summary>
        /// When addWatcher is false, nothing changes. When it is true, a collection with events is
        /// registered under "DataFormField", and a null or empty one removes that key.
        /// </summary>
        private void WatchFormDataEvents(IMCPSystemEventCollection evtCollection, bool addWatcher)
        {
            if (addWatcher)
            {
                if (evtCollection!= null && evtCollection.Events.Any())
                {
                    ECHelper.Add("DataFormField",evtCollection, OnFormFieldChangedCallback);
                }
                else
                {
                    ECHelper.Remove("DataFormField");
                }
            }
        }
        private void OnFormFieldChangedCallback(IMCPSystemEventCollection collection)
        {
            // Re-resolves the field without replacing the registration that fired.
            RestartFormDataUpdate(false);
        }

        /// <summary>
        /// Same rules as WatchFormDataEvents, using the "DataContentField" key.
        /// </summary>
        private void WatchContentEvents(IMCPSystemEventCollection evtCollection, bool addWatcher)
        {
            if (addWatcher)
            {
                if (evtCollection != null && evtCollection.Events.Any())
                {
                    ECHelper.Add("DataContentField", evtCollection, OnContentFieldChangedCallback);
                }
                else
                {
                    ECHelper.Remove("DataContentField");
                }
            }
        }
        private void OnContentFieldChangedCallback(IMCPSystemEventCollection collection)
        {
            // Reloads from the current content item and leaves the watcher registration unchanged.
            UpdateImageFromContentData(false);
        }
        #region Navigation Support

        private void HidePagination()
        {
            // Writes base.Visible so the Visible override, and with it ConfigureNavigation, is not
            // entered again.
            base.Visible=  false;
            _ContainsValidNavigation = false;
            //disable touch gesture processing
            OnTouchGesture -= ProcessNavigationTouch;
        }

        private void ShowPagination()
        {
            // Writes base.Visible for the same reason as in HidePagination.
            base.Visible=  true;
            _ContainsValidNavigation = true;
            //enable touch gesture processing
            OnTouchGesture -= ProcessNavigationTouch;
            // Removing first keeps ProcessNavigationTouch from being added twice. Rebuilding the
            // delegate puts it at the front: existing handlers [A, B] become
            // [ProcessNavigationTouch, A, B], so it sets handled before A and B run.
            TouchGestureDelegate existingHandler = OnTouchGesture;
            OnTouchGesture = null;
            OnTouchGesture += ProcessNavigationTouch;
            if (existingHandler != null)
            {
                foreach (Delegate handler in existingHandler.GetInvocationList())
                {
                    OnTouchGesture += handler as TouchGestureDelegate;
                }
            }
        }

        private void OnPaginationDataNeedsToUpdate(int newPage)
        {
            ConfigureNavigation();
        }

        //if the can navigate returns true then we should turn on pagination
        private void ConfigureNavigation()
        {
            // Kinds other than Forward and Backward, or a missing live-data component, leave
            // visibility and touch handling unchanged.
            PaginationData data = _Data as PaginationData;
            if (data != null)
            {
                if (_CreationData?.LiveDataComponent != null)
                {
                    if (data.Kind == PaginationKind.Backward)
                    {
                        if (_CreationData.LiveDataComponent.CanRewindPage())
                        {
                            ShowPagination();
                        }
                        else
                        {
                            HidePagination();
                        }
                    }
                    else if (data.Kind == PaginationKind.Forward)
                    {
                        if (_CreationData.LiveDataComponent.CanAdvancePage())
                        {
                            ShowPagination();
                        }
                        else
                        {
                            HidePagination();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The page is moved through the live-data component, whose page-change event then calls
        /// ConfigureNavigation. handled becomes true whenever the component exists, even for a kind
        /// that moves no page.
        /// </summary>
        public void ProcessNavigationTouch(GestureSample gesture, ref bool handled)
        {
            if (_ContainsValidNavigation)
            {
                PaginationData paginationData = _Data as PaginationData;
                if (paginationData != null)
                {
                    if (_CreationData != null)
                    {
                        if (_CreationData.LiveDataComponent != null)
                        {
                            if (paginationData.Kind == PaginationKind.Forward)
                            {
                                _CreationData.LiveDataComponent.AdvancePage();
                            }
                            else if (paginationData.Kind == PaginationKind.Backward)
                            {
                                _CreationData.LiveDataComponent.RewindPage();
                            }
                            handled = true;
                        }
                    }
                }
            }
        }
        #endregion
        #region IContentShim Interface

        #region Properties
        public FreeFormItemData FreeFormItemData { get {return _Data;} }
        public ComponentCreationData CreationData {get { return _CreationData;}}

        #endregion

        #region Methods
        /// <summary>
        /// Looks up a public instance property of the runtime type by name. The result is true even
        /// when no such property exists; it is false only when the lookup or the set throws, for
        /// example on a value of the wrong type.
        /// </summary>
        public bool SetPropertyValue(string propName, object propValue)
        {
            bool processed = false;

            try
            {
                PropertyInfo property = GetType().GetProperty(propName);
                if (property != null)
                {
                    property.SetValue(this, propValue, null);
                }
                processed = true;
            }
            catch (Exception)
            {

            }
            return processed;
        }
        /// <summary>
        /// When the property is not found, propValue is left unchanged and the method still returns
        /// true.
        /// </summary>
        public bool GetPropertyValue(string propName, ref object propValue)
        {
            bool processed = false;

            try
            {
                PropertyInfo property = GetType().GetProperty(propName);
                if (property != null)
                {
                    propValue = property.GetValue(this, null);
                }
                processed = true;
            }
            catch (Exception)
            {

            }
            return processed;
        }
        #endregion
        #endregion
    }
}
