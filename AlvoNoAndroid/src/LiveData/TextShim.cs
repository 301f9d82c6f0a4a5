/*
 * Shows text on screen from one of three sources: live-data payloads, form-field expressions
 * (optionally auto-paginated across fields), or text content feed items that may point to a file
 * and a background image. The constructor sets up a helper and auto-pagination. When the data is a
 * pagination control, it also subscribes to page changes so the item shows itself only when its
 * Previous/Next move is possible. Each update path resolves a string, sets Text, and registers
 * event watchers through ECHelper under one fixed key per source. Those watchers later call back
 * into the same path with addWatcher false, so they refresh the text without re-registering
 * themselves.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Content;
using System.Timers;
using System.ComponentModel;
using RENRORIX.Contracts;

using ZalvaTro.Download;
using ContentManager.DataModel;


namespace AlvoNo.LiveData
{
    /// <summary>
    /// A content item of type text.
    /// </summary>
    public class TextShim : RENRORIX.ContentItem.TextComponent, IContentShim
    {        
        /// <summary>
        /// Set by UpdateViaContent and cleared by UpdateLiveDataInformation; while non-null and
        /// auto-pagination is off, UpdateFieldValue takes its text instead of evaluating form data.
        /// </summary>
        private ContentManager.DataModel.TextContent _TextContent;
        /// <summary>
        /// Created lazily by UpdateBackgroundImage when the content has a background file ticket;
        /// removed and disposed only through DisposeBackground.
        /// </summary>
        protected RENRORIX.Component.ImageComponent _BackgroundImage;
        /// <summary>
        /// True only between ShowPagination and HidePagination; ProcessNavigationTouch ignores
        /// touches while it is false.
        /// </summary>
        protected bool _ContainsValidNavigation;
        /// <summary>
        /// Non-null only when the item's pagination is FreeFormItemPaginationAutomatic; its
        /// presence makes UpdateFieldValue evaluate by field index and lets Update advance pages on
        /// a timer.
        /// </summary>
        protected AutoPaginationData _AutoPaginationData;
        private ShimHelper _ShimHelper;
        /// <summary>
        /// Event seen on the resolver's container at the last update; compared in
        /// ClearOldTextIfEventChanged to detect a switch to another event.
        /// </summary>
        private Event _LastEvent;

        /// <summary>
        /// Read from the creation data on every access rather than cached, so it follows whatever
        /// resolver the creation data currently holds.
        /// </summary>
        protected ZalvaTro.Download.ITextResolver _TextResolver
        {
            get
            {
                return _CreationData.LocalTextResolver;
            }
        }

        protected ContentManager.DataModel.FreeFormItemData _Data;

        protected ComponentCreationData _CreationData;

        #region Constructors
        /// <summary>
        /// creationdata is dereferenced in the base call, so it must be non-null; data may be null,
        /// which leaves auto-pagination and navigation unset.
        /// </summary>
        public TextShim(ComponentCreationData creationdata, ContentManager.DataModel.FreeFormItemData data)
            : base(creationdata.AttachedScreen, creationdata.LiveDataComponent.ContentMgr,
                creationdata.ParentPanel)
        {
            _CreationData = creationdata;
            _Data = data;
            base.WrapText = true;

            // Built before any update can run; later methods use it without a null check until
            // Dispose sets it to null.
            _ShimHelper = new ShimHelper(this, _CreationData, _Data);

            FreeFormItemPaginationAutomatic paginationAutomatic = _Data?.Pagination as FreeFormItemPaginationAutomatic;
            if (paginationAutomatic != null)
            {
                _AutoPaginationData = new AutoPaginationData(paginationAutomatic.PageDuration, creationdata.LiveDataComponent);
            }

            // Data that is PaginationData turns this item into a Previous/Next control; the
            // handler keeps its visibility in step with page changes, and ConfigureNavigation sets
            // the initial state now. Dispose removes the subscription.
            if (_Data is PaginationData)
            {
                if (_CreationData?.LiveDataComponent != null)
                {
                    _CreationData.LiveDataComponent.OnCurrentPageVisibleDataChanged += OnPaginationDataNeedsToUpdate;
                    ConfigureNavigation();
                }
            }
        }
        #endregion


        #region Configuration
        /// <summary>
        /// Returns false only when the behavior carries the keyboard key: the keyboard settings are
        /// copied from the arguments and the keyboard is shown. Null behavior, null or empty
        /// arguments, or no keyboard key all return true.
        /// </summary>
        public bool IsBehaviorValid(InteractiveClickBehavior behavior)
        {
            bool valid = true;
            if ((null != behavior) && (null != behavior.Arguments) && (null != behavior.Arguments.Pairs) && (behavior.Arguments.Pairs.Count > 0))
            {
                if (behavior.Arguments.Pairs.ContainsKey("_FWITEXTDISPLAYSKEYBOARD"))
                {
                    valid = false;
                    // The key's presence alone decides the result: a value of "false" still
                    // returns false and still reaches ShowKeyboard, and an unparsable value makes
                    // TryParse store false.
                    Boolean.TryParse(behavior.Arguments.Pairs["_FWITEXTDISPLAYSKEYBOARD"], out _ShowKeyboardOnPress);

                    if (behavior.Arguments.Pairs.ContainsKey("_FWITEXTISSECURE"))
                    {
                        Boolean.TryParse(behavior.Arguments.Pairs["_FWITEXTISSECURE"], out _IsTextSecure);
                    }

                    if (behavior.Arguments.Pairs.ContainsKey("_FWIFIELDVALUENAME"))
                    {
                        _ValueStorageVar = behavior.Arguments.Pairs["_FWIFIELDVALUENAME"];
                    }

                    if (behavior.Arguments.Pairs.ContainsKey("_FWIFIELDVALUEPERSISTENT"))
                    {
                        Boolean.TryParse(behavior.Arguments.Pairs["_FWIFIELDVALUEPERSISTENT"], out _IsStoredValuePersistent);
                    }

                    if (behavior.Arguments.Pairs.ContainsKey("_FWICLEARTEXTONEDIT"))
                    {
                        Boolean.TryParse(behavior.Arguments.Pairs["_FWICLEARTEXTONEDIT"], out _ClearTextOnEdit);
                    }

                    if (behavior.Arguments.Pairs.ContainsKey("_FWITEXTHINT"))
                    {
                        _KeyboardHintText = behavior.Arguments.Pairs["_FWITEXTHINT"];
                    }

                    if (behavior.Arguments.Pairs.ContainsKey("_FWIINPUTTYPE"))
                    {
                        // An unrecognised input type makes Enum.TryParse store the enum's default
                        // value.
                        Enum.TryParse<Common.Engine.KeyboardTypes>(behavior.Arguments.Pairs["_FWIINPUTTYPE"], out _KeyboardInputType);                        
                    }

                    ShowKeyboard();
                }
            }
            return valid;
        }
        #endregion

        #region Shim Specific
        /// <summary>
        /// While the keyboard-on-press mode is set, the resolved string is not written, so text the
        /// user typed is not overwritten; watchers are still updated because that call sits outside
        /// the try.
        /// </summary>
        private void UpdateShimTextFromFormData(string resolvedString, IMCPSystemEventCollection evtCollection, bool addEventWatcher)
        {
            try
            {
                if (!_ShowKeyboardOnPress)
                {
                    if (resolvedString == null)
                    {
                        resolvedString = String.Empty;
                    }
                    Text = resolvedString;
                }
            }
            catch (Exception e)
            {
                Logging.Logger.Error("Problem Updating Text", e);
            }
            WatchFormDataEvents(evtCollection, addEventWatcher);
        }


        /// <summary>
        /// Resolution order: with auto-pagination, the field at the pagination index; otherwise
        /// content text (parsed when marked up); otherwise the form field value. Event collections
        /// from resolution and from variable expansion are merged so a change in either triggers a
        /// refresh.
        /// </summary>
        private string UpdateFieldValue(out IMCPSystemEventCollection evtCollection)
        {
            string resolvedString;
            IMCPSystemEventCollection variablesDataCollection = null;

            evtCollection = null;
            if (_AutoPaginationData == null)
            {
                if (_TextContent != null)
                {
                    if (_TextContent.IsMarkup)
                    {
                        resolvedString = _TextResolver.MarkupParser.Value(_TextContent.Text, _TextResolver, out evtCollection);
                    }
                    else
                    {
                        resolvedString = _TextContent.Text;
                    }
                }
                else
                {
                    resolvedString = LiveDataEvaluator.FieldDataValue(FreeFormItemData, _TextResolver, out evtCollection);
                }
            }
            else
            {
                // The index is copied to a local because a property cannot be passed by ref; the
                // evaluator may move it, and the result is stored as CurrentFieldIndex, a
                // different property from the one read.
                int updateFieldIndex = _AutoPaginationData.UpdateFieldIndex;
                resolvedString = LiveDataEvaluator.FieldDataValue(FreeFormItemData, _TextResolver, ref updateFieldIndex, out evtCollection);
                _AutoPaginationData.CurrentFieldIndex = updateFieldIndex;
            }

            if (!String.IsNullOrEmpty(resolvedString))
            {
                // Expansion runs only on non-empty text, and its result replaces the text only
                // when non-empty; with no Variables the null result leaves the resolved string as
                // it was.
                string variableResolvedString = _CreationData?.Variables?.ExpandedValue(resolvedString, out variablesDataCollection);
                if (!String.IsNullOrEmpty(variableResolvedString))
                {
                    resolvedString = variableResolvedString;
                }
            }
            evtCollection = _ShimHelper.CombineCollections(evtCollection, variablesDataCollection);
            return resolvedString;
        }

        /// <summary>
        /// Flags the base to clear its buffer on the next text change, so text from a previous
        /// event is not kept once the container's event differs.
        /// </summary>
        private void ClearOldTextIfEventChanged()
        {
            if (_LastEvent != _TextResolver?.Container?.Event)
            {
                _LastEvent = _TextResolver?.Container?.Event;
                base.ClearBufferOnTextChange = true;
            }
        }
        #endregion

        #region IContentShim Members
        /// <summary>
        /// Live-data path. It blanks the text and marks done when the resolver or data is missing,
        /// or when the payload is empty without auto-pagination. With auto-pagination the payload
        /// is ignored and both the text and evtCollection are recomputed from the current field.
        /// </summary>
        public void UpdateLiveDataInformation(object payloadData, IMCPSystemEventCollection evtCollection)
        {
            ClearOldTextIfEventChanged();
            _ShimHelper.DetermineEventDuration(true);
            _ShimHelper.ConfigureFont();

            // Cleared before UpdateFieldValue can run so stale content text is not chosen over
            // form data.
            _TextContent = null;
            string resolvedString = payloadData as String;

            if (_TextResolver == null || _Data == null || (string.IsNullOrEmpty(resolvedString) && _AutoPaginationData == null))
            {
                Text = string.Empty;
                _Done = true;
                WatchFormDataEvents(evtCollection, true);
                return;
            }
            if (_AutoPaginationData != null)
            {
                resolvedString = UpdateFieldValue(out evtCollection);
            }
            try
            {
                // UpdateShimTextFromFormData catches errors while setting text itself; this catch
                // covers failures during watcher registration.
                UpdateShimTextFromFormData(resolvedString, evtCollection, true);
            }
            catch (Exception e)
            {
                Text = string.Empty;
                _Done = true;
                Logging.Logger.Error("Problem Updating Text", e);
            }
        }

        public void UpdateCategoryFeedInformation(Content content, IMCPSystemEventCollection evtCollection)
        {
            UpdateContentFeedInformation(content, evtCollection);
        }

        public void UpdateContentFeedInformation(Content content, IMCPSystemEventCollection evtCollection)
        {
            // Anything that is not TextContent becomes null here, which blanks the text in
            // UpdateViaContent.
            UpdateViaContent(content as TextContent, evtCollection);
        }

        /// <summary>
        /// Recomputes and applies the text; Update passes true, while the form-field callback
        /// passes false so handling a change does not replace the watcher that reported it.
        /// </summary>
        public void RestartFormDataUpdate(bool addWatcher)
        {
            IMCPSystemEventCollection evtCollection;
            string resolvedString = UpdateFieldValue(out evtCollection);
            UpdateShimTextFromFormData(resolvedString, evtCollection, addWatcher);
        }

        /// <summary>
        /// Acts only while this item is a shown navigation control with a live-data component; Next
        /// advances and Previous rewinds. Handled is set for any pagination kind, even one that
        /// moves nothing.
        /// </summary>
        public void ProcessNavigationTouch(GestureSample gesture, ref bool handled)
        {
            if (_ContainsValidNavigation)
            {
                PaginationData paginationData = _Data as PaginationData;
                if (paginationData != null)
                {
                    if ((_CreationData != null) && (_CreationData.LiveDataComponent != null))
                    {
                        if (paginationData.Kind == PaginationKind.Next)
                        {
                            _CreationData.LiveDataComponent.AdvancePage();
                        }
                        else if (paginationData.Kind == PaginationKind.Previous)
                        {
                            _CreationData.LiveDataComponent.RewindPage();
                        }
                        handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Once per frame, reloads the next auto-paginated field when its duration is up; skipped
        /// for clock components. Exceptions are swallowed so base.Update always runs.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            try
            {
                if ((_TextResolver != null) && !(_CreationData.LiveDataComponent is ClockComponent))
                {
                    if (_AutoPaginationData != null)
                    {
                        if (_AutoPaginationData.IsDataReadyForUpdate())
                        {
                            _AutoPaginationData.AdvancePaginationData();
                            RestartFormDataUpdate(true);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Content path. The caller's watcher is registered before the null check, so a null item
        /// still updates the "DataFormField" watcher. A background URL loads the image, and its
        /// absence removes any old one.
        /// </summary>
        private void UpdateViaContent(TextContent content, IMCPSystemEventCollection evtCollection)
        {
            ClearOldTextIfEventChanged();
            _TextContent = content;
            WatchFormDataEvents(evtCollection, true);

            if (_TextContent == null)
            {
                Text = string.Empty;
                _Done = true;
                return;
            }
            try
            {
                if (_TextContent.BackgroundUrl != null)
                {
                    UpdateBackgroundImage(true);
                }
                else
                {
                    DisposeBackground();
                }
                UpdateFromContentData(addWatcher: true);
                _ShimHelper.InitializeContentBasedShim(_TextContent);
            }
            catch (Exception e)
            {
                Logging.Logger.Error("Problem updating image via content item", e);
            }

        }

        /// <summary>
        /// When ProcessFileNameAttr reports nothing to handle, the text comes from
        /// UpdateFieldValue, which reads the inline content text because _TextContent is set. The
        /// event collection from that call replaces the filename one before watching.
        /// </summary>
        private void UpdateFromContentData(bool addWatcher)
        {
            if (_TextContent == null)
            {
                _Done = true;
                return; ;
            }
            IMCPSystemEventCollection filenameEventCollection;
            if (!ProcessFileNameAttr(out filenameEventCollection))
            {
                Text = UpdateFieldValue(out filenameEventCollection);
            }
            WatchContentEvents(filenameEventCollection, addWatcher);
        }

        /// <summary>
        /// Returns true in three cases: the text URL produced a file ticket, its expansion produced
        /// events, or the read failed. Failure means Read returned below zero, and the item is then
        /// marked done. retcode starts at 1, so having no ticket never counts as a failure.
        /// </summary>
        private bool ProcessFileNameAttr(out IMCPSystemEventCollection filenameEventCollection)
        {
            IAssetTicket ticket = null;
            filenameEventCollection = new Common.Engine.RENRORIXSystemEventCollection();
            _CreationData.DataHelper.ExpandFile(_TextContent.TextUrl, _TextContent.UpdateInterval.TotalMilliseconds, ref ticket, filenameEventCollection);

            int retcode = 1;
            if (ticket != null)
            {
                retcode = Read(ticket);
            }
            // if we really tried to Read and we failed, stop the content                    
            if (retcode < 0)
            {
                _Done = true;
                _Log.DebugFormat("TextShim Unable to Read text file or ticket");
                return true;
            }
            return (ticket != null || (filenameEventCollection.Events != null && filenameEventCollection.Events.Any()));
        }

        /// <summary>
        /// The watcher is added only when addWatcher is true; the callback passes false, so
        /// repeated changes do not register duplicates. Without a ticket the image is detached but
        /// kept for reuse.
        /// </summary>
        private void UpdateBackgroundImage(bool addWatcher)
        {
            IAssetTicket ticket = null;
            IMCPSystemEventCollection imageEventCollection = new Common.Engine.RENRORIXSystemEventCollection();
            _CreationData.DataHelper.ExpandFile(_TextContent.BackgroundUrl, _TextContent.UpdateInterval.TotalMilliseconds, ref ticket, imageEventCollection);

            if (addWatcher && imageEventCollection.Events.Any())
            {
                ECHelper.Add("BackgroundImageField", imageEventCollection, OnBackgroundFieldVarCallback);
            }


            if (ticket != null)
            {
                if (_BackgroundImage == null)
                {
                    _BackgroundImage = new RENRORIX.Component.ImageComponent(Parent, _ContentManager, Panel)
                    {
                        // need to be rendered slightly behind
                        Depth = Depth + 0.001f,
                        Position = Position,
                        Width = Width,
                        Height = Height,
                        Visible = true,
                        ScaleMode = ImageScaleMode.ResizeToFit.ToString()
                    };
                }
                // Added to the parent on every call that has a ticket, including reuse of an
                // existing image.
                _BackgroundImage.AddComponent(Parent);

                _BackgroundImage.Read(ticket);
            }
            else
            {
                _BackgroundImage?.RemoveComponent();
            }
        }

        private void OnBackgroundFieldVarCallback(IMCPSystemEventCollection collection)
        {
            UpdateBackgroundImage(false);
        }
        #endregion

        #region IMCPGameComponent Members

        /// <summary>
        /// Unsubscribes the page handler, releases the background, then disposes and nulls the
        /// helper; any update arriving afterwards would hit the null helper.
        /// </summary>
        public override void Dispose()
        {
            if (_CreationData != null)
            {
                if (_CreationData.LiveDataComponent != null)
                {
                    _CreationData.LiveDataComponent.OnCurrentPageVisibleDataChanged -= OnPaginationDataNeedsToUpdate;
                }
            }
            DisposeBackground();
            _ShimHelper.Dispose();
            _ShimHelper = null;

            base.Dispose();

        }

        private void DisposeBackground()
        {
            if (_BackgroundImage != null)
            {
                _BackgroundImage.RemoveComponent();
                _BackgroundImage.Dispose();
                _BackgroundImage = null;
            }
        }

        /// <summary>
        /// The setter acts only on a real change and then reruns ConfigureNavigation. For
        /// pagination items this may override the value just set, because Show/HidePagination write
        /// base.Visible directly and so avoid re-entering this setter.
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

        /// <summary>
        /// Restarts pagination timing against the resolver's current event before the base resets
        /// its own timing.
        /// </summary>
        public override void ResetContentTiming()
        {            
            _AutoPaginationData?.ResetPaginationData(_TextResolver?.Container?.Event);
            base.ResetContentTiming();
        }
        #endregion

        #region Misc Extensions
        /// <summary>
        /// Hides the control and detaches navigation touch handling so hidden controls cannot page.
        /// </summary>
        private void HidePagination()
        {
            base.Visible = false;
            _ContainsValidNavigation = false;
            OnTouchGesture -= ProcessNavigationTouch;
        }

        /// <summary>
        /// Rebuilds the delegate list so ProcessNavigationTouch runs first and only once. For
        /// example, handlers A, B become ProcessNavigationTouch, A, B, and the early removal keeps
        /// a repeated call from adding it twice.
        /// </summary>
        private void ShowPagination()
        {
            base.Visible = true;
            _ContainsValidNavigation = true;
            OnTouchGesture -= ProcessNavigationTouch;
            TouchGestureDelegate save = OnTouchGesture;
            OnTouchGesture = null;
            OnTouchGesture += ProcessNavigationTouch;
            if (save != null)
            {
                foreach (Delegate del in save.GetInvocationList())
                {
                    OnTouchGesture += (del as TouchGestureDelegate);
                }
            }
        }

        private void OnPaginationDataNeedsToUpdate(int newPage)
        {
            ConfigureNavigation();
        }

        /// <summary>
        /// Shows a Previous item only when a rewind is possible and a Next item only when an
        /// advance is possible; other kinds and non-pagination data are left unchanged.
        /// </summary>
        private void ConfigureNavigation()
        {
            PaginationData paginationData = _Data as PaginationData;
            if (paginationData != null)
            {
                if (_CreationData?.LiveDataComponent != null)
                {
                    if (paginationData.Kind == PaginationKind.Previous)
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
                    else if (paginationData.Kind == PaginationKind.Next)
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
        /// With addWatcher, the single "DataFormField" watcher is replaced by one for these events,
        /// or removed when there are none; with false nothing changes.
        /// </summary>
        private void WatchFormDataEvents(IMCPSystemEventCollection evtCollection, bool addWatcher)
        {
            if (addWatcher)
            {
                if (evtCollection != null && evtCollection.Events.Any())
                {
                    ECHelper.Add("DataFormField", evtCollection, OnFormFieldChangedCallback);
                }
                else
                {
                    ECHelper.Remove("DataFormField");
                }
            }
        }

        private void OnFormFieldChangedCallback(IMCPSystemEventCollection collection)
        {
            RestartFormDataUpdate(addWatcher: false);
        }

        /// <summary>
        /// Same replace-or-remove rule as form data, under its own "DataContentField" key, so
        /// content and form watchers do not overwrite each other.
        /// </summary>
        private void WatchContentEvents(IMCPSystemEventCollection evtCollection, bool addWatcher)
        {
            if (addWatcher)
            {
                if ((evtCollection != null) && (evtCollection.Events.Any()))
                {
                    ECHelper.Add("DataContentField", evtCollection, OnContentFieldChangedCallback);
                }
                else
                {
                    ECHelper.Remove("DataContentField");
                }
            }
        }

        /// <summary>
        /// Re-reads the file or inline text without re-registering the watcher that triggered it.
        /// </summary>
        private void OnContentFieldChangedCallback(IMCPSystemEventCollection collection)
        {
            UpdateFromContentData(addWatcher: false);
        }
        #endregion

        public FreeFormItemData FreeFormItemData
        {
            get
            {
                return _Data;
            }
        }

        public ComponentCreationData CreationData
        {
            get
            {
                return _CreationData;
            }
        }

        /// <summary>
        /// Sets a public property found by name via reflection. It returns true even when no such
        /// property exists and nothing was set; it returns false only when the lookup or the set
        /// throws, for example on a value of the wrong type.
        /// </summary>
        public bool SetPropertyValue(string propName, Object propValue)
        {
            bool setSucceeded = false;
            try
            {
                System.Reflection.PropertyInfo pinfo = this.GetType().GetProperty(propName);
                if (pinfo != null) // can be null for non-public props.
                {
                    pinfo.SetValue(this, propValue, null);
                }
                setSucceeded = true;
            }
            catch (Exception)
            {
            }
            return setSucceeded;
        }

        /// <summary>
        /// Leaves propValue untouched and still returns true when no public property has that name;
        /// it returns false only when the lookup or the read throws.
        /// </summary>
        public bool GetPropertyValue(string propName, ref Object propValue)
        {
            bool getSucceeded = false;
            try
            {
                System.Reflection.PropertyInfo pinfo = this.GetType().GetProperty(propName);
                if (pinfo != null) // can be null for non-public props.
                {
                    propValue = pinfo.GetValue(this, null);
                }
                getSucceeded = true;
            }
            catch (Exception)
            {
            }
            return getSucceeded;
        }
    }
}
