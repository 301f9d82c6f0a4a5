/*
 * Shows a video clip whose source comes either from a free-form data field or from a content feed
 * item. The clip is read into the base video component, then played or stopped according to
 * converter settings and whether the host allows playback. The form path runs
 * UpdateLiveDataInformation, UpdateShimFromFormData, then SetContentFile. The content path runs
 * UpdateContentFeedInformation, UpdateViaContent, UpdateFromContentData, then SetContentFile.
 * SetContentFile expands the URL into an asset ticket and either reads it or turns it into a
 * VideoContent and re-enters the content path. Watchers keyed "DataFormField" and
 * "DataContentField" re-run these paths, and both SwitchToNewVideoShim overloads compare a freshly
 * resolved path with the loaded one so the caller can decide whether to reuse this element.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework.Graphics;
using RENRORIX;
using RENRORIX.Contracts;
using RENRORIX.RENRORIXDownload;
using Common;
using Common.Engine;
using Common.DataManagement;
using ContentManager.DataModel;
using ZalvaTro.Download;
using RetrievalType = RENRORIX.Contracts.RetrievalType;

namespace AlvoNo.LiveData
{
    /// <summary>
    /// Implements IContentShim so the host can push field or feed data into the element and read or
    /// write its public properties by name.
    /// </summary>
    class VideoShim : VideoComponent, IContentShim
    {
        #region LocalMembers

        /// <summary>
        /// Values are repeats after the first run, matching what GetLoopCount returns: -1 loops
        /// forever and 0 plays once.
        /// </summary>
        enum _RepeatCount
        {
            INFINITE = -1,
            ONETIME = 0,
            REPEATCOUNT_TOTAL = 1,
        }

        protected const string _VideoField = "VideoField";
        /// <summary>
        /// Set by the content path and cleared on each form-data update. While set, it supplies the
        /// loop count and the URL for UpdateFromContentData.
        /// </summary>
        VideoContent _VideoContent = null;
        /// <summary>
        /// Starts as Playing and may be overwritten by image converters. ComponentPlayStateUpdated
        /// and ShimRead read it to choose between Play and Stop.
        /// </summary>
        MediaState _InitialState = MediaState.Playing;
        ShimHelper _ShimHelper = null;
        private const bool SwitchNewComponent = true;
        private const bool ReuseOldComponent = false;
        #endregion

        #region DataMembers

        protected FreeFormItemData _Data;
        protected ComponentCreationData _CreationData;
        /// <summary>
        /// Read through _CreationData on every access, so it follows whatever resolver the creation
        /// data currently holds.
        /// </summary>
        ITextResolver _TextResolver { get { return _CreationData.LocalTextResolver; } }
        #endregion

        /// <summary>
        /// Subscribes to host play-state changes, which Dispose removes again, and applies the
        /// optional "_DisplayPlaybackMetrics" variable.
        /// </summary>
        public VideoShim(ComponentCreationData creationdata, FreeFormItemData data)
            : base(creationdata.AttachedScreen, creationdata.LiveDataComponent.ContentMgr, creationdata.ParentPanel)
        {
            _CreationData = creationdata;
            _Data = data;
            _ShimHelper = new ShimHelper(this, _CreationData, _Data);
            if (_CreationData != null)
            {
                _CreationData.CanContentBePlayingChanged += ComponentPlayStateUpdated;
                string playbackMetricString = string.Empty;
                if (_CreationData.Variables.TryGet("_DisplayPlaybackMetrics", out playbackMetricString))
                {
                    bool showMetrics = false;
                    // TryParse leaves showMetrics false on failure, so a value such as "yes" logs
                    // an error and turns metrics off, while "True" turns them on.
                    if (!bool.TryParse(playbackMetricString, out showMetrics))
                    {
                        _Log?.Error(string.Format("Unable to parse playback metrics variable \"{0}\" into a boolean.", playbackMetricString));
                    }
                    DisplayPlaybackMetrics = showMetrics;
                }
            }
        }

        /// <summary>
        /// Plays only when the host allows playback and the start state is Playing. For example, a
        /// host that allows playback combined with a converter start state other than Playing still
        /// leads to Stop.
        /// </summary>
        private void ComponentPlayStateUpdated(bool playing)
        {
            if (playing && _InitialState == MediaState.Playing)
            {
                Play();
            }
            else
            {
                Stop();
            }
        }

        // IContentShim

        public virtual void UpdateLiveDataInformation(object payloadData, IMCPSystemEventCollection evtCollection)
        {
            _ShimHelper.DetermineEventDuration(true);
            // Cleared so that GetLoopCount falls back to the component defaults instead of a
            // previous feed item's LoopTimes.
            _VideoContent = null;
            string payloadString = payloadData as string;
            // With no resolver, no item data or an empty payload there is nothing to load. The
            // element stops and marks itself done, and the form-field watcher is set up or removed
            // based on the given events.
            if (_TextResolver == null || _Data == null || string.IsNullOrEmpty(payloadString))
            {
                Stop();
                _Done = true;
                WatchFormDataEvents(evtCollection, true);
                return;
            }

            try
            {
                UpdateShimFromFormData(payloadString, evtCollection, true);
                // UpdateShimFromFormData catches its own exceptions, so Initialized becomes true
                // whenever that call returns, even if loading inside it failed.
                this.Initialized = true;
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Problem updating video shim", ex);
            }
        }

        // Allow us to restart this as necessary - restarting does not add watcher
        public void RestartFormDataUpdate(bool addWatcher)
        {
            // Re-resolves the field and reloads. The form-field watcher calls this with false, so
            // the registration that triggered it is left as it is.
            IMCPSystemEventCollection liveDataEventCollection = null;
            var resolvedString = UpdateFieldValue(out liveDataEventCollection);
            UpdateShimFromFormData(resolvedString, liveDataEventCollection, addWatcher);
        }

        /// <summary>
        /// Evaluates the item's field, then expands variables in it. The events from both steps are
        /// merged so the caller can watch everything the value depends on.
        /// </summary>
        private string UpdateFieldValue(out IMCPSystemEventCollection evtCollection)
        {
            IMCPSystemEventCollection liveDataEventCollection = null;
            IMCPSystemEventCollection variableEventCollection = null;
            var resultString = LiveDataEvaluator.FieldDataValue(this.FreeFormItemData, _TextResolver, out liveDataEventCollection);

            // Variables are only expanded on a non-empty field value. An empty expansion keeps the
            // unexpanded value.
            if (!string.IsNullOrEmpty(resultString))
            {
                // If the creation data or its variables are null, expandedString is null and
                // variableEventCollection stays null. The combined collection then holds only the
                // live-data events.
                var expandedString = _CreationData?.Variables?.ExpandedValue(resultString, out variableEventCollection);
                if (!string.IsNullOrEmpty(expandedString))
                {
                    resultString = expandedString;
                }
            }
            // Combines the collections.
            evtCollection = _ShimHelper.CombineCollections(liveDataEventCollection, variableEventCollection);
            return resultString;
        }

        private void UpdateShimFromFormData(string resolvedString, IMCPSystemEventCollection evtCollection, bool addEventWatcher)
        {
            try
            {
                if (_Data != null)
                {
                    // Local deployment with caching is the default. The converter helper may
                    // override either value by reference.
                    DeploymentBehavior behavior = DeploymentBehavior.Local;
                    bool cache = true;
                    // The returned string becomes the URL's update interval. The same call may
                    // change behavior and cache from their defaults.
                    var updateInterval = _ShimHelper.GetConverterUpdateAndBehavior(ref behavior, ref cache, evtCollection);
                    AssetUrl url = new AssetUrl
                    {
                        Behavior = behavior,
                        UpdateIntervalString = updateInterval,
                        PathTotal = resolvedString,
                        CacheData = cache
                    };
                    // Start state and mute must be set before SetContentFile, because ShimRead
                    // reads _InitialState right after the clip is read. On this path mute defaults
                    // to false.
                    SetInitialStateFromConverter();
                    this.Mute = _ShimHelper.GetConverterMute(false);
                    // With _VideoContent cleared, the loop count here is -1, or 0 when the
                    // component is a content feed.
                    SetContentFile(url, GetLoopCount(), evtCollection, addEventWatcher);
                    // Registered after loading, so the watcher uses the events gathered while the
                    // field was resolved and expanded.
                    WatchFormDataEvents(evtCollection, addEventWatcher);
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Problem updating movie", ex);
            }
        }

        /// <summary>
        /// Category feeds take exactly the same path as single content items.
        /// </summary>
        public void UpdateCategoryFeedInformation(Content content, IMCPSystemEventCollection evtCollection)
        {
            UpdateContentFeedInformation(content, evtCollection);
        }

        public void UpdateContentFeedInformation(Content content, IMCPSystemEventCollection evtCollection)
        {
            _ShimHelper.DetermineEventDuration(true);
            // The as cast turns non-video content into null, which UpdateViaContent treats as
            // nothing to show.
            UpdateViaContent(content as VideoContent, evtCollection);
        }

        private void UpdateViaContent(VideoContent content, IMCPSystemEventCollection evtCollection)
        {
            _VideoContent = content;

            // Runs before the null check, so even when the content is null the form-field watcher
            // is set up or removed from the given events.
            WatchFormDataEvents(evtCollection, true);

            if (content == null)
            {
                _Done = true;
                return;
            }

            UpdateFromContentData(true);
            // Runs after the load attempt. UpdateFromContentData catches its own errors, so a
            // failed load still reaches this line.
            _ShimHelper.InitializeContentBasedShim(content);
        }

        // Allow us to reset the content
        private void UpdateFromContentData(bool addWatcher)
        {
            // Without a dynamic URL there is nothing to expand, so the element just marks itself
            // done.
            if (_VideoContent?.DynamicUrl == null)
            {
                _Done = true;
                return;
            }

            try
            {
                // Each refresh collects its own events, and these become the content watcher's
                // trigger set.
                IMCPSystemEventCollection evtCollection = new RENRORIXSystemEventCollection();
                DeploymentBehavior behavior = DeploymentBehavior.Local;
                bool cache = true;
                // The returned interval is discarded here. The interval comes from the content
                // item instead.
                _ShimHelper.GetConverterUpdateAndBehavior(ref behavior, ref cache, evtCollection);
                SetInitialStateFromConverter();
                // The item's AudioMuted value is the default, and a converter may override it.
                this.Mute = _ShimHelper.GetConverterMute(_VideoContent.AudioMuted);
                AssetUrl url = new AssetUrl
                {
                    UpdateIntervalString = _VideoContent.UpdateInterval.TotalMilliseconds.ToString(CultureInfo.InvariantCulture),
                    Behavior = behavior,
                    CacheData = cache
                };
                // The path comes from the content's dynamic URL through UpdatedUrl rather than
                // through PathTotal.
                url.UpdatedUrl(_VideoContent.DynamicUrl);
                SetContentFile(url, GetLoopCount(), evtCollection, addWatcher);
                WatchContentEvents(evtCollection, addWatcher);
            }
            catch (Exception ex)
            {
                _Done = true;
                Logging.Logger.Error("Problem updating videoshim via content item", ex);
            }
        }

        /// <summary>
        /// Called on both update paths before the clip is loaded, so that ShimRead sees the start
        /// state.
        /// </summary>
        private void SetInitialStateFromConverter()
        {
            // The last matching converter wins. A content feed converter forces Playing, while an
            // image converter sets both start state and scale mode. Failures leave the previous
            // values in place.
            try
            {
                if (_Data.Converters != null)
                {
                    foreach (TextConverter tc in _Data.Converters)
                    {
                        if (tc is ContentFeedImageTextConverter)
                        {
                            _InitialState = MediaState.Playing;
                            continue;
                        }

                        if (tc is ImageTextConverter)
                        {
                            ImageTextConverter itc = tc as ImageTextConverter;
                            _InitialState = itc.InitialMediaState;
                            // The scale mode is passed on as the enum member's name.
                            this.ScaleMode = itc.ScaleMode.ToString();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void ShimRead(IAssetTicket ticket, int repeatCount)
        {
            bool reReadContent = true;
            // When the ticket points at the same stored path as the clip already loaded, the
            // element is not re-read. Playback stays where it is and the new ticket is disposed
            // instead.
            if (_VideoAssetTicket != null && ticket != null)
            {
                reReadContent = !string.Equals(_VideoAssetTicket.Storage.Path, ticket.Storage.Path);
            }

            if (reReadContent && ticket?.Storage != null)
            {
                // The repeat count is updated in both branches, so a reload of the same clip still
                // picks up a changed loop count.
                this.RepeatCount = repeatCount;
                // Playback starts only when the start state is Playing and the host currently
                // allows content to play. Otherwise a freshly loaded clip is held stopped.
                Read(ticket);
                if (_InitialState == MediaState.Playing && _CreationData.CanContentBePlaying)
                {
                    Play();
                }
                else
                {
                    Stop();
                }
            }
            else
            {
                this.RepeatCount = repeatCount;
                // A ticket that is not passed to Read is disposed here. This also covers a ticket
                // with no storage.
                ticket?.Dispose();
            }
        }

        /// <summary>
        /// The helper builds a VideoContent from the ticket. When it reports that the scheme must
        /// change, the hybrid owner's callback is invoked, if one was registered.
        /// </summary>
        private VideoContent GetContentFromTicket(IAssetTicket ticket)
        {
            bool needToDoSchemeCallback = false;
            var ret = _ShimHelper.GetContentFromTicket<VideoContent>(ticket, out needToDoSchemeCallback);

            if (needToDoSchemeCallback)
            {
                _ContentNeedsToChangeCallback?.Invoke();
            }
            return ret;
        }

        /// <summary>
        /// Worked values: on a form item with no content this returns -1, which loops forever. On a
        /// content feed component with no content it returns 0 and plays once. A content item with
        /// LoopTimes 3 gives 2 repeats after the first run, and LoopTimes 0 gives -1.
        /// </summary>
        private int GetLoopCount()
        {
            int loopCountMinusFirstRun = (int)_RepeatCount.INFINITE;
            if (CreationData.LiveDataComponent is ContentFeedComponent)
            {
                loopCountMinusFirstRun = (int)_RepeatCount.ONETIME;
            }

            if (_VideoContent != null)
            {
                loopCountMinusFirstRun = _VideoContent.LoopTimes - 1;
            }
            return loopCountMinusFirstRun;
        }

        private void SetContentFile(AssetUrl url, int repeatCount, IMCPSystemEventCollection evtCollection, bool addWatcher)
        {
            IAssetTicket assetTicket = null;
            // Retrieval is forced here, so every call loads with DownloadFirstTime whatever the
            // caller set. TestNewPath does the same, so both resolve paths alike.
            url.Retrieval = RetrievalType.DownloadFirstTime;

            // Fills assetTicket by reference and receives the event collection that the watchers
            // register afterwards.
            _CreationData.DataHelper.ExpandFile(url, ref assetTicket, evtCollection);
            if (assetTicket?.Storage != null)
            {
                // Local and online storage are both read directly. Any other medium is treated as
                // a content reference.
                if (assetTicket.Storage.Medium == AssetStorageMedium.Local)
                {
                    ShimRead(assetTicket, repeatCount);
                }
                else if (assetTicket.Storage.Medium == AssetStorageMedium.Online)
                {
                    ShimRead(assetTicket, repeatCount);
                }
                else
                {
                    // The ticket is turned into a content item and loaded again through the
                    // content path with the same addWatcher flag. A form-sourced element can
                    // therefore end up registering the content watcher as well.
                    _VideoContent = GetContentFromTicket(assetTicket);
                    UpdateFromContentData(addWatcher);
                }
            }
            else
            {
                // With no ticket or no storage, playback stops and the element reports done.
                Stop();
                _Done = true;
            }
        }

        #region Properties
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

        // IContentShim
        public bool SetPropertyValue(string propName, object propValue)
        {
            bool success = false;
            // A missing property still counts as success and leaves the value untouched. Only an
            // exception from setting the value returns false.
            try
            {
                // GetProperty searches the runtime type's public properties. A name such as "Mute"
                // with a bool value sets that property. A wrong value type or an ambiguous name
                // throws, and that exception is swallowed, so the method returns false.
                PropertyInfo pfo = this.GetType().GetProperty(propName);
                if (pfo != null)
                {
                    pfo.SetValue(this, propValue, null);
                }
                success = true;
            }
            catch (Exception)
            { }
            return success;
        }

        public bool GetPropertyValue(string propName, ref object propValue)
        {
            bool success = false;
            // A missing property still reports success, and propValue keeps its incoming value.
            try
            {
                // Uses the same lookup as SetPropertyValue. A getter that throws also leaves
                // success false.
                PropertyInfo pfo = this.GetType().GetProperty(propName);
                if (pfo != null)
                {
                    propValue = pfo.GetValue(this, null);
                }
                success = true;
            }
            catch (Exception)
            { }
            return success;
        }
        #endregion

        /// <summary>
        /// Returns true when the caller should build a new element. That happens when this element
        /// is done or has nothing loaded, or when the newly resolved path differs from the loaded
        /// one. When the check itself throws, the answer is also true.
        /// </summary>
        internal bool SwitchToNewVideoShim(string textString)
        {
            // Uses the Done property, while the update paths set _Done directly.
            if (_TextResolver == null || _Data == null || string.IsNullOrEmpty(_VideoAssetTicket?.Storage.Path) || this.Done)
            {
                return true;
            }

            bool newPath = true;
            try
            {
                AssetUrl url = new AssetUrl();
                IMCPSystemEventCollection liveDataEventCollection = null;
                // Resolves the field the same way UpdateFieldValue does, but uses the expansion
                // overload without events. Both event collections here are used only for
                // resolving, and no watcher is registered from them.
                var resultString = LiveDataEvaluator.FieldDataValue(_Data, _TextResolver, out liveDataEventCollection);
                if (!string.IsNullOrEmpty(resultString))
                {
                    var expandedString = _CreationData?.Variables?.ExpandedValue(resultString);
                    if (!string.IsNullOrEmpty(expandedString))
                    {
                        resultString = expandedString;
                    }
                }
                IMCPSystemEventCollection evtCollection = new RENRORIXSystemEventCollection();
                DeploymentBehavior behavior = DeploymentBehavior.Local;
                bool cache = true;
                // Converter behavior and caching are applied so that the test expansion matches
                // the URL a real load would build.
                url.UpdateIntervalString = _ShimHelper.GetConverterUpdateAndBehavior(ref behavior, ref cache, evtCollection);
                url.Behavior = behavior;
                url.CacheData = cache;

                // Converters are applied here in sequence to get the final path. This keeps the
                // comparison in line with the path the element would actually load. Each image
                // converter also updates the start state.
                if (_Data.Converters != null)
                {
                    foreach (TextConverter tc in _Data.Converters)
                    {
                        // Each converter is applied to the previous converter's output, so their
                        // order decides the final path.
                        resultString = tc.Converted(resultString, _TextResolver.Container.Context);

                        if (tc is ImageTextConverter)
                        {
                            ImageTextConverter itc = tc as ImageTextConverter;
                            // This check also overwrites _InitialState, which later Play or Stop
                            // decisions in this element will use.
                            _InitialState = itc.InitialMediaState;
                        }
                    }
                }
                url.PathTotal = resultString;
                newPath = TestNewPath(url);
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("VideoShim, Problem in SwitchToNewVideoShim", ex);
            }
            return newPath;
        }

        /// <summary>
        /// Expands the URL into a temporary ticket only to compare its stored path with the loaded
        /// ticket's path. A null ticket counts as a new path, and the temporary ticket is always
        /// disposed when one is returned.
        /// </summary>
        private bool TestNewPath(AssetUrl url)
        {
            bool newPath = true;
            IMCPSystemEventCollection evtCollection = new RENRORIXSystemEventCollection();
            IAssetTicket previousTicket = null;
            url.Retrieval = RetrievalType.DownloadFirstTime;
            _CreationData.DataHelper.ExpandFile(url, ref previousTicket, evtCollection);
            if (previousTicket != null)
            {
                if (string.Equals(_VideoAssetTicket.Storage.Path, previousTicket.Storage.Path))
                {
                    newPath = false;
                }
                previousTicket.Dispose();
            }
            return newPath;
        }

        /// <summary>
        /// A content item with a different UniqueId always needs a new element. The path is
        /// compared only for the same item.
        /// </summary>
        public bool SwitchToNewVideoShim(Content content)
        {
            // Each condition means there is nothing comparable loaded or the item itself changed,
            // so reuse is ruled out at once.
            if (content == null || _VideoContent == null ||
                !_VideoContent.UniqueId.Equals(content.UniqueId) || 
                string.IsNullOrEmpty(_VideoAssetTicket?.Storage.Path) || 
                this.Done)
            {
                return true;
            }

            bool newPath = true;
            try
            {
                AssetUrl url = new AssetUrl { UpdateIntervalString = content.UpdateInterval.TotalMilliseconds.ToString(CultureInfo.InvariantCulture) };
                // The dynamic URL is resolved against the text resolver's context before
                // expansion, so the comparison sees concrete values.
                url.UpdatedUrl(content.DynamicUrl.GetResolved(_TextResolver.Container.Context));
                newPath = TestNewPath(url);
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("VideoShim, Problem in SwitchToNewVideoShim", ex);
            }
            return newPath;
        }

        #region ContentBasedChangeSchemeCallback

        /// <summary>
        /// Set by the hybrid owner and invoked from GetContentFromTicket. Dispose clears it so it
        /// is no longer held or invoked afterwards.
        /// </summary>
        private HybridShim.ContentTypeNeedsToChange _ContentNeedsToChangeCallback = null;

        public void SetContentNeedsToUpdateCallback(HybridShim.ContentTypeNeedsToChange callback)
        {
            _ContentNeedsToChangeCallback = callback;
        }

        #endregion

        #region Event Collection
        /// <summary>
        /// With addWatcher false, any existing registration stays untouched. With true, an empty or
        /// null event set removes the "DataFormField" watcher, so a field with no dynamic inputs is
        /// no longer watched.
        /// </summary>
        private void WatchFormDataEvents(IMCPSystemEventCollection evtCollection, bool addWatcher)
        {
            // This is not newed up.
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
        /// The triggering collection is ignored, and the whole field is resolved again from
        /// scratch.
        /// </summary>
        private void OnFormFieldChangedCallback(IMCPSystemEventCollection collection)
        {
            RestartFormDataUpdate(false);
        }

        /// <summary>
        /// Works like WatchFormDataEvents but under the "DataContentField" key, which content
        /// refreshes use.
        /// </summary>
        private void WatchContentEvents(IMCPSystemEventCollection evtCollection, bool addWatcher)
        {
            // This is not newed up.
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
            // Rebuilds the URL from the current content item without registering a new watcher.
            UpdateFromContentData(false);
        }
        #endregion

        #region Cleanup
        /// <summary>
        /// Unsubscribe from the play-state event before disposing the helper, so a late
        /// notification cannot reach a half-disposed element.
        /// </summary>
        public override void Dispose()
        {
            _ContentNeedsToChangeCallback = null;

            if (_CreationData != null)
            {
                _CreationData.CanContentBePlayingChanged -= ComponentPlayStateUpdated;
            }
            _ShimHelper.Dispose();
            // Cleared after disposal so the helper instance is no longer referenced.
            _ShimHelper = null;

            base.Dispose();
        }
        #endregion
    }
}
