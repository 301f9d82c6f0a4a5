/*
 * Shows ticker text from one of three sources: a live data payload given as a string, a text
 * content item, or the item's own field data, with variable expansion applied to resolved content
 * and field text. Payloads enter through UpdateLiveDataInformation, and content enters through
 * UpdateContentFeedInformation or UpdateCategoryFeedInformation. _TextContent is the shared state
 * that decides which source a later refresh resolves from. Change watchers are registered with
 * ECHelper under the keys "DataFormField", "DataContentField" and "BackgroundImageField". Their
 * callbacks re-resolve with addWatcher false, so a refresh leaves the existing registration in
 * place.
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

using System.Reflection;

namespace AlvoNo.LiveData
{
    /// <summary>
    /// A content item of type ticker.
    /// </summary>
    public class TickerShim : RENRORIX.ContentItem.TickerComponent, IContentShim
    {        
        /// <summary>
        /// Set by the content path and cleared by the payload path. While it is null,
        /// UpdateFieldValue resolves from field data and UpdateFromContentData marks the ticker
        /// done.
        /// </summary>
        private ContentManager.DataModel.TextContent _TextContent;
        /// <summary>
        /// Created lazily by UpdateBackgroundImage and released by DisposeBackground, which is also
        /// called when content arrives without a BackgroundUrl.
        /// </summary>
        protected RENRORIX.Component.ImageComponent _BackgroundImage;
        /// <summary>
        /// Supplies font setup, event duration, collection merging and content initialisation. It
        /// is nulled in Dispose.
        /// </summary>
        private ShimHelper _ShimHelper;

        protected ZalvaTro.Download.ITextResolver _TextResolver
        {
            get
            {
                // Read through _CreationData on every access, so it throws if _CreationData is
                // null and otherwise returns the resolver the creation data holds at that moment.
                return _CreationData.LocalTextResolver;
            }
        }

        protected ContentManager.DataModel.FreeFormItemData _Data;

        protected ComponentCreationData _CreationData;

        #region Constructors
        /// <summary>
        /// The base call dereferences creationdata.LiveDataComponent before the body runs, so
        /// creationdata and its LiveDataComponent must both be non-null.
        /// </summary>
        public TickerShim(ComponentCreationData creationdata, ContentManager.DataModel.FreeFormItemData data)
            : base(creationdata.AttachedScreen, creationdata.LiveDataComponent.ContentMgr,
                creationdata.ParentPanel, "Open_Sans.xnb")
        {
            _CreationData = creationdata;
            _Data = data;

            _ShimHelper = new ShimHelper(this, _CreationData, _Data);
        }
        #endregion


        #region Shim Specific
        /// <summary>
        /// A null result is passed straight to TickerText, unlike TextShim, which converts it to an
        /// empty string.
        /// </summary>
        private void UpdateShimTextFromFormData(string resolvedString, IMCPSystemEventCollection evtCollection, bool addEventWatcher)
        {
            TickerText = resolvedString;
            WatchFormDataEvents(evtCollection, addEventWatcher);
        }


        /// <summary>
        /// Tries sources in order: content text parsed by the resolver's markup parser, literal
        /// content text, then the item's field data. Example: content with IsMarkup false and Text
        /// "Hi" resolves to "Hi", and that string then goes on to variable expansion.
        /// </summary>
        private string UpdateFieldValue(out IMCPSystemEventCollection evtCollection)
        {
            string resolvedString;
            IMCPSystemEventCollection variablesDataCollection = null;

            // The literal-text branch never assigns this, so for plain content text only events
            // from variable expansion can reach the watcher.
            evtCollection = null;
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

            // The expansion is used only when it is non-empty. Otherwise the unexpanded text is
            // kept.
            if (!String.IsNullOrEmpty(resolvedString))
            {
                string variableResolvedString = _CreationData?.Variables?.ExpandedValue(resolvedString, out variablesDataCollection);
                if (!String.IsNullOrEmpty(variableResolvedString))
                {
                    resolvedString = variableResolvedString;
                }
            }
            // Events from resolution and from expansion are merged, so one watcher refreshes the
            // text when either changes.
            evtCollection = _ShimHelper.CombineCollections(evtCollection, variablesDataCollection);
            return resolvedString;
        }
        #endregion

        #region IContentShim Members
        /// <summary>
        /// The payload is shown as given, null included. Any failure marks the ticker done.
        /// </summary>
        public void UpdateLiveDataInformation(object payloadData, IMCPSystemEventCollection evtCollection)
        {
            // Duration is determined before any text is set. Clearing _TextContent means later
            // form-field refreshes resolve from field data, not from stale content.
            _ShimHelper.DetermineEventDuration(true);

            _TextContent = null;
            try
            {
                // Font setup sits inside the try, so a failure there also marks the ticker done.
                _ShimHelper.ConfigureFont();
                UpdateShimTextFromFormData(payloadData as String, evtCollection, true);
            }
            catch (Exception e)
            {
                _Done = true;
                Logging.Logger.Error("Problem Updating Ticker", e);
            }
        }

        public void UpdateCategoryFeedInformation(Content content, IMCPSystemEventCollection evtCollection)
        {
            UpdateContentFeedInformation(content, evtCollection);
        }

        public void UpdateContentFeedInformation(Content content, IMCPSystemEventCollection evtCollection)
        {
            // Content that is not a TextContent becomes null here, which clears the ticker and
            // marks it done.
            UpdateViaContent(content as TextContent, evtCollection);
        }

        private void UpdateViaContent(TextContent contentIn, IMCPSystemEventCollection evtCollection)
        {
            _TextContent = contentIn;
            
            // The form field watcher is reset before the null check, so a null content still drops
            // the old watcher.
            WatchFormDataEvents(evtCollection, true);

            if (_TextContent == null)
            {
                TickerText = string.Empty;
                _Done = true;
                return;
            }
            try
            {
                if (_TextContent.BackgroundUrl != null)
                {
                    // true registers the background watcher; later refreshes come only through the
                    // callback with false.
                    UpdateBackgroundImage(true);
                }
                else
                {
                    DisposeBackground();
                }
                // Text is resolved after the background is handled. InitializeContentBasedShim
                // runs only if neither step threw.
                UpdateFromContentData(addWatcher: true);
                _ShimHelper.InitializeContentBasedShim(_TextContent);
            }
            catch (Exception e)
            {
                Logging.Logger.Error("Problem updating image via content item", e);
            }

        }

        /// <summary>
        /// Returns true when the file source controls the text or a read failed. A failed read also
        /// marks the ticker done.
        /// </summary>
        private bool ProcessFileNameAttr(out IMCPSystemEventCollection filenameEventCollection)
        {
            IAssetTicket ticket = null;
            filenameEventCollection = new Common.Engine.RENRORIXSystemEventCollection();
            // ExpandFile may set ticket and fills filenameEventCollection with the events the file
            // name depends on.
            _CreationData.DataHelper.ExpandFile(_TextContent.TextUrl, _TextContent.UpdateInterval.TotalMilliseconds, 
                                                ref ticket, filenameEventCollection);

            // Example: with no ticket, retcode stays 1 and no failure is reported. If Read returns
            // -1, the ticker is marked done and true is returned, so the caller does not overwrite
            // the text with a field value.
            int retcode = 1;
            if (ticket != null)
            {
                retcode = Read(ticket);
            }
            // if we really tried to Read and we failed, stop the content                    
            if (retcode < 0)
            {
                _Done = true;
                _Log.DebugFormat("TickerShim Unable to Read text file or ticket");
                return true;
            }
            // Example: no ticket and no file name events returns false, so the caller resolves the
            // text from content or field data instead.
            return (ticket != null || (filenameEventCollection.Events != null && filenameEventCollection.Events.Any()));
        }

        private void UpdateBackgroundImage(bool addWatcher)
        {
            IAssetTicket ticket = null;
            IMCPSystemEventCollection imageEventCollection = new Common.Engine.RENRORIXSystemEventCollection();
            _CreationData.DataHelper.ExpandFile(_TextContent.BackgroundUrl, _TextContent.UpdateInterval.TotalMilliseconds, 
                                                ref ticket, imageEventCollection);

            // Registered only on the first call. Refresh callbacks pass false, which avoids
            // duplicate registration.
            if (addWatcher && imageEventCollection.Events.Any())
            {
                ECHelper.Add("BackgroundImageField", imageEventCollection, OnBackgroundFieldVarCallback);
            }

            if (ticket != null)
            {
                if (_BackgroundImage == null)
                {
                    // Built once with this ticker's geometry at that moment and reused afterwards.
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
                // Attached on every refresh that yields a ticket, which re-adds an image detached
                // by an earlier refresh that had no ticket.
                _BackgroundImage.AddComponent(Parent);

                _BackgroundImage.Read(ticket);
            }
            else
            {
                // Detached but kept for reuse if a later ticket appears.
                if (_BackgroundImage != null)
                {
                    _BackgroundImage.RemoveComponent();
                }
            }
        }

        /// <summary>
        /// Passes false so the background watcher stays registered exactly as before.
        /// </summary>
        private void OnBackgroundFieldVarCallback(IMCPSystemEventCollection collection)
        {
            UpdateBackgroundImage(false);
        }

        /// <summary>
        /// With addWatcher false the current registration is left untouched. A null or empty
        /// collection removes "DataFormField" so stale events stop triggering refreshes.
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

        /// <summary>
        /// Re-resolves from the current _TextContent or field data and writes the result to
        /// TickerText. The form-field callback calls this with false.
        /// </summary>
        public void RestartFormDataUpdate(bool addWatcher)
        {
            IMCPSystemEventCollection evtCollection;
            string resolvedString = UpdateFieldValue(out evtCollection);
            UpdateShimTextFromFormData(resolvedString, evtCollection, addWatcher);
        }

        /// <summary>
        /// When no file source applies, text comes from content or field data, and its events
        /// replace the file name events for the content watcher.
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
                // Reassigns the out collection, so the content watcher tracks the text's own
                // events rather than the file name's.
                TickerText = UpdateFieldValue(out filenameEventCollection);
            }
            // An empty collection here removes "DataContentField", so a content item with no
            // events stops being refreshed.
            WatchContentEvents(filenameEventCollection, addWatcher);
        }

        private void OnFormFieldChangedCallback(IMCPSystemEventCollection collection)
        {
            RestartFormDataUpdate(addWatcher: false);
        }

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
        /// Re-runs file and field resolution without re-registering, so the watcher that fired
        /// stays in place.
        /// </summary>
        private void OnContentFieldChangedCallback(IMCPSystemEventCollection collection)
        {
            UpdateFromContentData(addWatcher: false);
        }

        #endregion

        #region IMCPGameComponent Members

        /// <summary>
        /// _ShimHelper is set to null, so calling Dispose again would throw.
        /// </summary>
        public override void Dispose()
        {
            // The helper is disposed before the background image, and both before the base
            // component.
            _ShimHelper.Dispose();
            _ShimHelper = null;
            DisposeBackground();
            base.Dispose();

        }

        private void DisposeBackground()
        {
            if (_BackgroundImage != null)
            {
                // Detached from its parent before disposal and then nulled, so the next
                // UpdateBackgroundImage builds a fresh image.
                _BackgroundImage.RemoveComponent();
                _BackgroundImage.Dispose();
                _BackgroundImage = null;
            }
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
        /// An unknown or non-public property still returns true; false means only that the set
        /// threw.
        /// </summary>
        public bool SetPropertyValue(string propName, Object propValue)
        {
            bool setSucceeded = false;
            try
            {
                // GetType returns the runtime type, so public properties declared on a derived
                // type can also be set.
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
        /// On success propValue holds the boxed property value. A missing property returns true
        /// with propValue unchanged, and false means only that the get threw.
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
