/*
 * Resolves display settings for one live data component from its creation data, variables and
 * field data, then pushes them onto the component: pinch-to-zoom, event duration, text format and
 * font, and image converter options. Values that come from variables register change watchers,
 * either through the ScreenComponent's ECHelper or through the text format label set. Their
 * callbacks rerun the same resolution with watching turned off. Duration setters share a postpone
 * flag so a batch of assignments ends in one CheckDurationVars pass. Text formatting chooses the
 * label format, then the variable format, then the default, applies label color overrides, and
 * then raises OnFontDataChangedEvent.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using ContentManager.DataModel;
using Common;
using Common.Component.Labeling;
using Common.DataManagement;
using Common.Engine;
using CommonShared;
using ZalvaTro.Download;
using ZalvaTro.Serialization;
using RENRORIX;
using RENRORIX.Contracts;
using RENRORIX.RENRORIXDownload;
using Microsoft.Xna.Framework;

namespace AlvoNo.LiveData
{
    /// <summary>
    /// Built either from full creation data, or for early initialization from bare variables and a
    /// data helper, in which case _CreationData and _Data stay null.
    /// </summary>
    internal class ShimHelper : IDisposable
    {
        /// <summary>
        /// Named true/false values that suit the addWatcher parameters of the Determine methods.
        /// </summary>
        public const bool AddEventWatcher = true;
        public const bool NoEventWatcher = false;

        /// <summary>
        /// Null when the early-initialization constructor was used; DeterminePinchAndZoom,
        /// DetermineEventDuration and DetermineContentBasedDuration return early in that case.
        /// </summary>
        protected ComponentCreationData _CreationData;
        protected FreeFormItemData _Data;                   //the free form data of a live data recevier component
        protected IMCPGameComponent _Component;
        protected IVariableContainer _Variables;
        protected IExpandingDataHelper _IDataHelper;

        /// <summary>
        /// While true, CheckDurationVars returns at once, so the Duration and DurationVariable
        /// setters called during a batch do not each recompute the effective duration.
        /// </summary>
        private bool _PostponeDurationCalculations;
        private bool _ExactDuration;
        private string _DurationVariable;
        /// <summary>
        /// Base duration in milliseconds: content durations arrive through TotalMilliseconds and
        /// the fallback is 30000. Overrides from variables go only to EffectiveDuration, never back
        /// into this field.
        /// </summary>
        private double _Duration;
        private bool _UsePageDuration;

        #region Text format and font info

        public IFontComponent _FontComponent;                                   //the component used for label and text format stuff
        protected TextFormat _VariableFormat;                                   //the text format taken from a variable
        protected TextFormat _LabelFormat;
        /// <summary>
        /// Lowest-precedence format, used when neither a label format nor a variable format
        /// resolves.
        /// </summary>
        protected TextFormat _DefaultTextFormat;
        /// <summary>
        /// The format that won the label, variable and default precedence on the last pass; null
        /// means the loose default attribute strings were applied instead.
        /// </summary>
        protected TextFormat _ConfiguredFormat;
        /// <summary>
        /// Events of the label-prefixed TextFormat variable, kept so
        /// ApplyLabelSpecificFormatChanges can merge them into the label color watchers.
        /// </summary>
        protected IMCPSystemEventCollection _LabelTextFormatCollection;
        protected string TextFormatVariableName;                                //name of the variable holding the text format
        protected string LabelTextFormatName;                                   //name of the label used for the text format
        protected BasicTextFormatLabelSet _TextFormatLabelSet;                  //the labeling class using the storage from the selected services

        protected const string HexSymbol = "#";

        /// <summary>
        /// These strings are applied only when no TextFormat object resolves at all; colors are hex
        /// text, sizes are invariant-culture floats and autosize is a bool string.
        /// </summary>
        protected string _DefaultAttrFontColor;
        protected string _DefaultAttrFontWeight;
        protected string _DefaultAttrFontStyle;
        protected string _DefaultAttrFontStretch;
        protected string _DefaultAttrFontSize;
        protected string _DefaultAttrFontPointSize;
        protected string _DefaultAttrFontAlignment;
        protected string _DefaultAttrFontAutosize;
        protected string _DefaultAttrEffectData;
        protected string _DefaultAttrFontFamily;

        protected Type _LastConfiguredFrameType;                                //information which type of frame drawn using this component
        protected Color _LastConfiguredFrameBackColor = Color.Transparent;      //information which background color of the frame drawn using this component
        protected Color _LastConfiguredFrameBorderColor = Color.Transparent;    //information which border color of the frame drawn using this component
        protected int _LastConfiguredFrameBorderThickness = 0;                  //information which border thinkess (0|1) of the frame drawn using this component

        public delegate void OnFontDataChanged();
        /// <summary>
        /// Invoked at the end of every ProcessTextFormatOrFontChanges pass, after label overrides,
        /// so listeners see the final font state.
        /// </summary>
        public OnFontDataChanged OnFontDataChangedEvent;

        //if true the font has to listen for frame changes
        protected bool _ListeningForFrameChanges;
        #endregion

        /// <summary>
        /// Fixed at construction; decides whether the cache setting can switch the deployment
        /// behavior to SEQUENTIAL.
        /// </summary>
        protected readonly bool IsVideoComponent;

        /// <summary>
        /// Returns null after Dispose, so every component-syncing setter then only updates its
        /// backing field.
        /// </summary>
        public IMCPGameComponent GetComponent()
        {
            return _Component;
        }

        #region Expiration
        /// <summary>
        /// Prefix for the label-specific duration variable read by CheckDurationVars.
        /// </summary>
        public string Label { get; private set; }

        /// <summary>
        /// Changing the label does not recompute the duration; a later Determine call or a duration
        /// setter is needed for the new prefix to take effect.
        /// </summary>
        public void SetNewLabelSet(string newLabel)
        {
            Label = newLabel;
        }

        #endregion

        #region Pinch-To-Zoom
        /// <summary>
        /// Write-only; it has no effect when the component is not a ScreenComponent.
        /// </summary>
        public bool CanPinchAndZoom
        {
            set
            {
                var ls = GetComponent() as ScreenComponent;
                if (ls != null)
                    ls.CanPinchAndZoom = value;
            }
        }

        /// <summary>
        /// Reads the _ENABLE_PINCH_TO_ZOOM variable; when it is missing or does not parse,
        /// pinch-to-zoom is turned off rather than left unchanged.
        /// </summary>
        public void DeterminePinchAndZoom(bool addWatcher)
        {
            if (_CreationData?.LocalTextResolver == null)
                return;

            IMCPSystemEventCollection eventCollection;
            string pinchAndZoomText;
            bool canPtZ;
            if (GetCanPinchAndZoom(out eventCollection, out pinchAndZoomText, out canPtZ))
                CanPinchAndZoom = canPtZ;
            else
                CanPinchAndZoom = false;

            // GetCanPinchAndZoom always hands back a non-null collection, so with addWatcher true
            // a watcher is registered even when the variable was not found.
            WatchPinchZoomVariables(addWatcher, eventCollection);
        }

        private void WatchPinchZoomVariables(bool addWatcher, IMCPSystemEventCollection evtColl)
        {
            if (addWatcher && evtColl != null)
                (GetComponent() as ScreenComponent)?.ECHelper.Add("PinchAndZoomField", evtColl,
                                                                  OnPinchAndZoomChangedCallback);
        }

        /// <summary>
        /// Passes false so re-evaluating after a change does not register the same watcher again.
        /// </summary>
        private void OnPinchAndZoomChangedCallback(IMCPSystemEventCollection collection)
        {
            DeterminePinchAndZoom(false);
        }

        protected bool GetCanPinchAndZoom(out IMCPSystemEventCollection evtColl, out string canPinchZoomText,
                                          out bool canPinchZoom)
        {
            evtColl = new RENRORIXSystemEventCollection();
            canPinchZoom = false;
            bool bResult = false;

            IMCPSystemEvent evtPinch;
            // bool.TryParse ignores case, so "True" or "true" enables the feature; a value like
            // "1" leaves it false, yet the method still reports success because the variable
            // exists.
            if (_CreationData.Variables.TryGet("_ENABLE_PINCH_TO_ZOOM", out canPinchZoomText, out evtPinch))
            {
                bResult = true;
                if (evtPinch != null)
                    evtColl.Add(evtPinch);

                bool bCanPtZ = false;
                if (bool.TryParse(canPinchZoomText, out bCanPtZ))
                {
                    canPinchZoom = bCanPtZ;
                }
            }

            return bResult;
        }
        #endregion

        #region Event Durations

        /// <summary>
        /// The property pattern used here: a ScreenComponent, when present, is the source of truth
        /// and refreshes the backing field on every get; otherwise the cached field is returned.
        /// </summary>
        public virtual bool ExactDuration
        {
            get
            {
                var ls = GetComponent() as ScreenComponent;
                if (ls != null)
                    _ExactDuration = ls.ExactDuration;

                return _ExactDuration;
            }
            set
            {
                _ExactDuration = value;

                var ls = GetComponent() as ScreenComponent;
                if (ls != null)
                    ls.ExactDuration = _ExactDuration;
            }
        }

        public virtual string DurationVariable
        {
            get
            {
                var ls = GetComponent() as ScreenComponent;
                if (ls != null)
                    _DurationVariable = ls.DurationVariable;

                return _DurationVariable;
            }
            set
            {
                _DurationVariable = value;

                var ls = GetComponent() as ScreenComponent;
                if (ls != null)
                    ls.DurationVariable = _DurationVariable;

                // Returns at once while _PostponeDurationCalculations is set; otherwise recomputes
                // and registers watchers.
                CheckDurationVars(true);
            }
        }

        public virtual double Duration
        {
            get
            {
                var ls = GetComponent() as ScreenComponent;
                if (ls != null)
                    _Duration = ls.Duration;

                return _Duration;
            }
            set
            {
                _Duration = value;

                var ls = GetComponent() as ScreenComponent;
                if (ls != null)
                    ls.Duration = _Duration;

                CheckDurationVars(true);
            }
        }

        /// <summary>
        /// Write-only; receives the result of CheckDurationVars, which can differ from Duration
        /// when a variable overrides it.
        /// </summary>
        public virtual double EffectiveDuration
        {
            set
            {
                var ls = GetComponent() as ScreenComponent;
                if (ls != null)
                    ls.EffectiveDuration = value;
            }
        }

        /// <summary>
        /// Syncs only with a LiveDataReceiverComponent, a different cast from the other duration
        /// properties.
        /// </summary>
        public virtual bool UsePageDuration
        {
            get
            {
                LiveDataReceiverComponent ls = GetComponent() as LiveDataReceiverComponent;
                if (ls != null)
                {
                    _UsePageDuration = ls.UsePageDuration;
                }

                return _UsePageDuration;
            }
            set
            {
                _UsePageDuration = value;

                LiveDataReceiverComponent ls = GetComponent() as LiveDataReceiverComponent;
                if (ls != null)
                {
                    ls.UsePageDuration = _UsePageDuration;
                }

                CheckDurationVars(true);
            }
        }

        /// <summary>
        /// Example: if the duration field text parses to 10000, DurationVariable is set to that
        /// same text and Duration to 10000; CheckDurationVars then looks up the text as a variable
        /// name, finds none and sets EffectiveDuration to 10000.
        /// </summary>
        public void DetermineEventDuration(bool addWatcher)
        {
            if (_CreationData?.LocalTextResolver == null)
                return;

            // Prevents the DurationVariable and Duration setters below from each triggering a
            // premature CheckDurationVars.
            _PostponeDurationCalculations = true;

            IMCPSystemEventCollection evtColl;
            string durationText;
            int duration;
            if (GetEventDuration(out evtColl, out durationText, out duration))
            {
                // Both branches reset ExactDuration to false; only DetermineContentBasedDuration
                // takes it from data.
                ExactDuration = false;
                DurationVariable = durationText;
                Duration = duration;
            }
            else
            {
                ExactDuration = false;
                DurationVariable = string.Empty;
                // Without a parsable duration field the base falls back to 30000 ms and the
                // duration variable is cleared.
                Duration = 30000;
            }

            // The flag is cleared once all values are set, so a single CheckDurationVars pass
            // applies label or variable overrides, and later setter changes recalculate.
            _PostponeDurationCalculations = false;
            CheckDurationVars(addWatcher);

            WatchDurVariables(addWatcher, evtColl);
        }

        /// <summary>
        /// Returns false with a null collection when there is no text resolver or when the field
        /// text is empty or does not parse; the collection can still hold the field's own events
        /// after a failed parse.
        /// </summary>
        protected bool GetEventDuration(out IMCPSystemEventCollection evtColl, out string durationText, out int duration)
        {
            evtColl = null;
            durationText = null;
            duration = 0;

            if (_CreationData.LocalTextResolver == null)
                return false;

            bool bResult = false;
            durationText = LiveDataEvaluator.FieldDataValue(TypicalDataFields.DurationField, _CreationData.LocalTextResolver, out evtColl);

            IMCPSystemEventCollection evtDurationColl;
            // TryParseDuration may itself depend on variables, so its events are merged in to
            // watch both the field and whatever it refers to.
            if (!string.IsNullOrEmpty(durationText) && _CreationData.Variables.TryParseDuration(durationText, out duration, out evtDurationColl))
            {
                bResult = true;
                if (evtDurationColl != null && evtDurationColl.Events.Any())
                {
                    // When the field produced no collection, the duration collection is used
                    // directly instead of creating a new one.
                    if (evtColl != null)
                        evtColl.Add(evtDurationColl);
                    else
                        evtColl = evtDurationColl;
                }
            }

            return bResult;
        }

        private void WatchDurVariables(bool addWatcher, IMCPSystemEventCollection durationColl)
        {
            if (addWatcher && durationColl != null)
                (GetComponent() as ScreenComponent)?.ECHelper.Add("DurationField", durationColl,
                                                                  OnDurationChangedCallback);
        }

        /// <summary>
        /// Precedence: a label-prefixed Duration variable that parses, then the DurationVariable
        /// value that parses, then Duration. Example: Duration 30000, no label, DurationVariable
        /// holds text parsing to 8000, so EffectiveDuration becomes 8000 while Duration stays
        /// 30000.
        /// </summary>
        private void CheckDurationVars(bool addWatcher)
        {
            if (_PostponeDurationCalculations) return;

            try
            {
                // Read through the property so a ScreenComponent's current value is used as the
                // starting point.
                var newDuration = Duration;

                bool durationReplaced = false;
                RENRORIXSystemEventCollection evtDurationColl = new RENRORIXSystemEventCollection();
                IMCPSystemEvent evtDuration = null;

                if (string.IsNullOrEmpty(Label) == false)
                {
                    string newDurVal;
                    // The prefixed name comes from the label set's naming rule; an empty result
                    // skips the label lookup.
                    string newDurVarName = BaseLabelSet.GetNameWithLabelPrefix(Label, "Duration");
                    if (!string.IsNullOrEmpty(newDurVarName) &&
                        _CreationData.Variables.TryGet(newDurVarName, out newDurVal, out evtDuration))
                    {
                        int parsedDuration;
                        if (_CreationData.Variables.TryParseDuration(newDurVal, out parsedDuration))
                        {
                            newDuration = parsedDuration;
                            durationReplaced = true;
                        }
                    }

                    // The label variable is watched even when its value fails to parse, so a later
                    // valid value triggers recalculation.
                    if (addWatcher && evtDuration != null)
                    {
                        evtDurationColl.Add(evtDuration);
                    }
                }

                // Once the label override has parsed, the duration variable is neither read nor
                // watched.
                if (!durationReplaced && string.IsNullOrEmpty(DurationVariable) == false)
                {
                    var durVal = string.Empty;
                    bool found = _CreationData.Variables.TryGet(DurationVariable, out durVal, out evtDuration);

                    // Watched even when the variable is absent or unparsable, as long as TryGet
                    // supplied an event.
                    if (addWatcher && evtDuration != null)
                    {
                        evtDurationColl.Add(evtDuration);
                    }

                    int parsedDuration;
                    if (found && _CreationData.Variables.TryParseDuration(durVal, out parsedDuration))
                    {
                        newDuration = parsedDuration;
                    }
                }

                // Only registers when at least one event was collected; with addWatcher false, as
                // from the change callback, nothing is re-registered.
                if (addWatcher && evtDurationColl.Events != null && evtDurationColl.Events.Any())
                {
                    WatchDurVariables(true, evtDurationColl);
                }

                EffectiveDuration = newDuration;
            }
            catch (Exception)
            {

            }
        }

        #region Callback

        /// <summary>
        /// Passes false so the recalculation reuses the existing watchers.
        /// </summary>
        private void OnDurationChangedCallback(IMCPSystemEventCollection collection)
        {
            CheckDurationVars(false);
        }
        #endregion
        #endregion

        #region ContentBasedDuration
        /// <summary>
        /// Unlike DetermineEventDuration, this keeps running without a text resolver;
        /// GetEventDuration then returns false and the content's own duration is used.
        /// </summary>
        public void DetermineContentBasedDuration(Content content)
        {
            if (_CreationData == null)
                return;

            _PostponeDurationCalculations = true; //dont calculate yet

            // ExactDuration and UsePageDuration come from the content; UsePageDuration only for
            // EventListContent, otherwise it keeps its previous value.
            ExactDuration = content.UseExactDuration;

            EventListContent ec = content as EventListContent;
            if (ec != null)
            {
                UsePageDuration = ec.UsePageDuration;
            }

            // Set before the duration value; the postpone flag keeps this setter from
            // recalculating with a stale Duration.
            DurationVariable = content.DurationVariableName;

            IMCPSystemEventCollection evtColl;
            string durationText;
            int duration;
            // A parsable duration field on the component takes priority over the duration stored
            // in the content.
            if (GetEventDuration(out evtColl, out durationText, out duration))
            {
                Duration = duration;
            }
            else
            {
                //pass duration value
                Duration = content.Duration.TotalMilliseconds;
            }

            _PostponeDurationCalculations = false;

            // Always registers watchers here; no event collection from GetEventDuration is
            // watched, only the label and variable events that CheckDurationVars collects.
            CheckDurationVars(true);
        }
        #endregion

        #region Font Formatting
        /// <summary>
        /// The item's own TextFormat wins over the region's; the label name comes from the item
        /// data.
        /// </summary>
        public void ConfigureFont()
        {
            var fmt = _Data?.TextFormat;
            if (fmt == null)
            {
                fmt = _CreationData?.LiveDataComponent?.RegionTextFormat;
            }

            var defaultTextFormat = fmt;

            ConfigureFont(defaultTextFormat, _Data?.Label);
        }

        /// <summary>
        /// The format is kept as the lowest-precedence default, and its VariableName names the
        /// variable that can override it; frame listening is always on along this path.
        /// </summary>
        public void ConfigureFont(TextFormat defaultTextFormat, string labelToUse)
        {
            SetDefaultAttributeValues(defaultTextFormat);
            ConfigureFont(defaultTextFormat?.VariableName, labelToUse, true);
        }

        /// <summary>
        /// The label set is rebuilt only when the label name changes, but the variable format is
        /// re-read and the font reapplied on every call.
        /// </summary>
        public void ConfigureFont(string textFormatVariable, string labelTextFormatName, bool listenForFrameChanges = false)
        {
            _ListeningForFrameChanges = listenForFrameChanges;

            TextFormatVariableName = textFormatVariable;
            if (labelTextFormatName != LabelTextFormatName)
            {
                LabelTextFormatName = labelTextFormatName;

                // The old label set is disposed before it is replaced, which drops its listeners.
                _TextFormatLabelSet?.Dispose();
                if (string.IsNullOrEmpty(labelTextFormatName) == false)
                {
                    _ListeningForFrameChanges = listenForFrameChanges;
                    // A FrameTextFormatLabelSet is used when frame colors must also be tracked;
                    // otherwise a BasicTextFormatLabelSet.
                    if (_ListeningForFrameChanges == true)
                    {
                        _TextFormatLabelSet = new FrameTextFormatLabelSet(LabelTextFormatName, OnTextFormatLabelDataChanged, (GetComponent() as ScreenComponent)?.ECHelper);
                    }
                    else
                    {
                        _TextFormatLabelSet = new BasicTextFormatLabelSet(LabelTextFormatName, OnTextFormatLabelDataChanged, (GetComponent() as ScreenComponent)?.ECHelper);
                    }
                }
                else
                {
                    _TextFormatLabelSet = null;
                }

                // Runs only after the label set is replaced, because DetermineLabelFormat builds
                // its variable name from _TextFormatLabelSet.
                DetermineLabelFormat(true);
            }
            DetermineVariableFormat(true);

            // Applies the result; must come after both Determine calls since it reads _LabelFormat
            // and _VariableFormat.
            ProcessTextFormatOrFontChanges(true);
        }

        public void SetDefaultAttributeValues(TextFormat format)
        {
            _DefaultTextFormat = format;
        }

        /// <summary>
        /// These attributes take effect only when no TextFormat resolves;
        /// SetDefaultAttributeValues(TextFormat) with a non-null format makes them unused.
        /// </summary>
        public void SetDefaultAttributeValues(string fontfamily, string weight, string style, string stretch, string fontcolor, string fontsize, string fontPointsize, string alignment, string autosize, string effectData)
        {
            _DefaultAttrFontFamily = fontfamily;
            _DefaultAttrFontWeight = weight;
            _DefaultAttrFontStyle = style;
            _DefaultAttrFontStretch = stretch;
            _DefaultAttrEffectData = effectData;
            _DefaultAttrFontAlignment = alignment;
            _DefaultAttrFontAutosize = autosize;
            _DefaultAttrFontColor = fontcolor;
            _DefaultAttrFontSize = fontsize;
            _DefaultAttrFontPointSize = fontPointsize;
        }

        /// <summary>
        /// Order matters: the base format first, then label overrides on top, then the change
        /// notification.
        /// </summary>
        protected void ProcessTextFormatOrFontChanges(bool addWatcher)
        {
            // determine and apply base config
            DetermineAndApplyConfiguredFormat();

            // apply label specific settings
            ApplyLabelSpecificFormatChanges(addWatcher);

            if (OnFontDataChangedEvent != null)
            {
                OnFontDataChangedEvent();
            }
        }

        /// <summary>
        /// A label change re-reads only the label format; the variable format from the previous
        /// pass is kept.
        /// </summary>
        protected void OnTextFormatLabelDataChanged(string name)
        {
            if (string.IsNullOrEmpty(name) == false)
            {
                // determine label only changed
                DetermineLabelFormat(false);
                ProcessTextFormatOrFontChanges(false);
            }
        }

        /// <summary>
        /// A change of the font variable re-reads only the variable format; the label format is
        /// kept.
        /// </summary>
        private void OnFontConfigureChangeCallback(IMCPSystemEventCollection collection)
        {
            // determine all changed
            DetermineVariableFormat(false);
            ProcessTextFormatOrFontChanges(false);
        }

        /// <summary>
        /// Returns null when the variable is missing or its value does not convert, yet still
        /// returns the event collection so a later valid value can be picked up.
        /// </summary>
        protected TextFormat LookUpTextFormatFromVarName(string varFormat, out IMCPSystemEventCollection collection)
        {
            collection = null;
            TextFormat lookupFormat = null;

            if (_Variables != null && string.IsNullOrEmpty(varFormat) == false)
            {
                string varVal;
                IMCPSystemEvent evt;
                if (_Variables.TryGet(varFormat, out varVal, out evt))
                {
                    TextFormat varTextFormat;
                    // Conversion failure is reported only through a null out value, not an
                    // exception.
                    ConverterHelper.ConvertTextFormatValueToTextFormatInstance(varVal, out varTextFormat);
                    if (varTextFormat != null)
                    {
                        lookupFormat = varTextFormat;
                    }
                }

                if (evt != null)
                {
                    collection = new RENRORIXSystemEventCollection();
                    collection.Add(evt);
                }
            }

            return lookupFormat;
        }

        /// <summary>
        /// Both results are cleared first, so a label set without a name leaves no stale label
        /// format.
        /// </summary>
        protected void DetermineLabelFormat(bool addWatcher)
        {
            _LabelFormat = null;
            _LabelTextFormatCollection = null;
            if (string.IsNullOrEmpty(_TextFormatLabelSet?.LabelName) == false)
            {
                _LabelFormat = LookUpTextFormatFromVarName(_TextFormatLabelSet.GetNameWithLabelPrefix("TextFormat"),
                                                           out _LabelTextFormatCollection);
                if (addWatcher == true)
                {
                    if (_LabelTextFormatCollection?.Events != null &&
                        _LabelTextFormatCollection.Events.Any())
                    {
                        // Registered under the key "TextFormat"; ApplyLabelSpecificFormatChanges
                        // registers a combined collection under the same key when watching.
                        _TextFormatLabelSet.ListenForCollectionChanges("TextFormat", _LabelTextFormatCollection);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the previous variable format first so an emptied variable name falls back to the
        /// label or default format.
        /// </summary>
        protected void DetermineVariableFormat(bool addWatcher)
        {
            _VariableFormat = null;
            if (string.IsNullOrEmpty(TextFormatVariableName) == false)
            {
                IMCPSystemEventCollection variableFormatCollection;
                _VariableFormat = LookUpTextFormatFromVarName(TextFormatVariableName, out variableFormatCollection);

                if (addWatcher)
                {
                    // Registered under "FontVariableField", the key Dispose removes.
                    if (variableFormatCollection != null &&
                        variableFormatCollection.Events.Any())
                    {
                        (GetComponent() as ScreenComponent)?.ECHelper.Add("FontVariableField", variableFormatCollection, OnFontConfigureChangeCallback);
                    }
                }
            }
        }

        protected void DetermineAndApplyConfiguredFormat()
        {
            // Precedence: label format, then variable format, then default.
            _ConfiguredFormat = _LabelFormat ?? _VariableFormat ?? _DefaultTextFormat;

            // apply base config text format, or init with defaults
            if (_ConfiguredFormat != null)
            {
                ConfigureTextFormat();
            }
            else
            {
                // When reached from here _DefaultTextFormat is already null, so the loose default
                // attribute strings are what get applied.
                ConfigureTextDataFromDefaultAttributes();
                RequestFontFile(_DefaultAttrFontFamily, _DefaultAttrFontWeight, _DefaultAttrFontStyle, _DefaultAttrFontStretch);
            }

            DetermineLastKnownFrameColors();
        }

        /// <summary>
        /// Only updated while frame changes are tracked; otherwise the last frame values stay as
        /// they were.
        /// </summary>
        private void DetermineLastKnownFrameColors()
        {
            if (_ListeningForFrameChanges == true)
            {
                if (_ConfiguredFormat != null && _ConfiguredFormat.Frame != null)
                {
                    var frame = _ConfiguredFormat.Frame;
                    _LastConfiguredFrameType = frame.GetType();
                    _LastConfiguredFrameBackColor = new Color(frame.BackColor.R, frame.BackColor.G, frame.BackColor.B, frame.BackColor.A);
                    _LastConfiguredFrameBorderColor = new Color(frame.BorderColor.R, frame.BorderColor.G, frame.BorderColor.B, frame.BorderColor.A);
                    // Border thickness is derived, not read: any border alpha above zero gives 1,
                    // a fully transparent border gives 0.
                    if (_LastConfiguredFrameBorderColor.A != 0)
                        _LastConfiguredFrameBorderThickness = 1;
                    else
                        _LastConfiguredFrameBorderThickness = 0;
                }
                else
                {
                    _LastConfiguredFrameType = null;
                    _LastConfiguredFrameBackColor = Color.Transparent;
                    _LastConfiguredFrameBorderColor = Color.Transparent;
                    _LastConfiguredFrameBorderThickness = 0;
                }
            }
        }

        /// <summary>
        /// Overrides from label-prefixed TextFormat.TextColor, BackColor and BorderColor variables;
        /// an empty value keeps the base setting, while an unparsable value becomes Transparent.
        /// </summary>
        protected void ApplyLabelSpecificFormatChanges(bool addWatcher)
        {
            // apply label specific settings
            if (_TextFormatLabelSet != null && string.IsNullOrEmpty(_TextFormatLabelSet.LabelName) == false)
            {
                string varVal;
                IMCPSystemEvent evt;
                string varname;
                IMCPSystemEventCollection collection = new RENRORIXSystemEventCollection();

                // Held only for this block and cleared after it.
                _FontComponent = GetComponent() as IFontComponent;
                if (_FontComponent != null)
                {
                    varname = _TextFormatLabelSet.GetNameWithLabelPrefix("TextFormat.TextColor");
                    if (_Variables.TryGet(varname, out varVal, out evt))
                    {
                        if (string.IsNullOrEmpty(varVal) == false)
                        {
                            Color color;
                            if (MiscUtilityFunctions.TryParseColor(varVal, out color) == false)
                            {
                                color = Color.Transparent;
                            }
                            _FontComponent.SetFontColor(color);
                        }
                    }
                    if (addWatcher && evt != null)
                    {
                        collection.Add(evt);
                    }
                }
                _FontComponent = null;

                // Back and border colors are only stored for GetLastConfiguredFrameInformation;
                // nothing is pushed to the component here.
                if (_ListeningForFrameChanges == true)
                {
                    varname = _TextFormatLabelSet.GetNameWithLabelPrefix("TextFormat.BackColor");
                    if (_Variables.TryGet(varname, out varVal, out evt))
                    {
                        if (string.IsNullOrEmpty(varVal) == false)
                        {
                            Color color;
                            if (MiscUtilityFunctions.TryParseColor(varVal, out color) == false)
                            {
                                color = Color.Transparent;
                            }
                            _LastConfiguredFrameBackColor = color;
                        }
                    }
                    if (addWatcher && evt != null)
                    {
                        collection.Add(evt);
                    }

                    varname = _TextFormatLabelSet.GetNameWithLabelPrefix("TextFormat.BorderColor");
                    if (_Variables.TryGet(varname, out varVal, out evt))
                    {
                        if (string.IsNullOrEmpty(varVal) == false)
                        {
                            Color color;
                            if (MiscUtilityFunctions.TryParseColor(varVal, out color) == false)
                            {
                                color = Color.Transparent;
                            }
                            _LastConfiguredFrameBorderColor = color;

                            // Recomputed with the same alpha rule as
                            // DetermineLastKnownFrameColors, so an override to a transparent
                            // border drops the thickness to 0.
                            _LastConfiguredFrameBorderThickness = 0;
                            if (_LastConfiguredFrameBorderColor.A != 0)
                                _LastConfiguredFrameBorderThickness = 1;
                        }
                    }
                    if (addWatcher && evt != null)
                    {
                        collection.Add(evt);
                    }
                }
                if (addWatcher)
                {
                    // Merged with the label TextFormat events so a single "TextFormat"
                    // registration covers the format and all three colors.
                    collection = CombineCollections(collection, _LabelTextFormatCollection);
                    _TextFormatLabelSet.ListenForCollectionChanges("TextFormat", collection);
                }
            }
        }

        /// <summary>
        /// Fills the font component field by field, and only from attributes that are set, so
        /// missing attributes leave the component's current values.
        /// </summary>
        protected void ConfigureTextDataFromDefaultAttributes()
        {
            if (_DefaultTextFormat != null)
            {
                _ConfiguredFormat = _DefaultTextFormat;
                ConfigureTextFormat();
            }
            else
            {
                _FontComponent = GetComponent() as IFontComponent;
                if (_FontComponent != null)
                {
                    if (string.IsNullOrEmpty(_DefaultAttrFontFamily) == false)
                    {
                        _FontComponent.FontName = _DefaultAttrFontFamily;
                    }
                    if (string.IsNullOrEmpty(_DefaultAttrFontWeight) == false)
                    {
                        _FontComponent.Weight = _DefaultAttrFontWeight;
                    }
                    if (string.IsNullOrEmpty(_DefaultAttrFontStyle) == false)
                    {
                        _FontComponent.Style = _DefaultAttrFontStyle;
                    }
                    if (string.IsNullOrEmpty(_DefaultAttrFontStretch) == false)
                    {
                        _FontComponent.Stretch = _DefaultAttrFontStretch;
                    }

                    uint color;
                    // Parsed as hex into XNA's packed value, where the lowest byte is red:
                    // "FF0000FF" gives opaque red. A leading "#" does not parse, and the color is
                    // then left unchanged.
                    if (uint.TryParse(_DefaultAttrFontColor, NumberStyles.HexNumber, null, out color))
                    {
                        var fontColor = new Color { PackedValue = color };
                        _FontComponent.SetFontColor(fontColor);
                    }

                    float fSize;
                    // Invariant culture, so "12.5" parses and "12,5" does not.
                    if (float.TryParse(_DefaultAttrFontPointSize, NumberStyles.Float, CultureInfo.InvariantCulture, out fSize))
                    {
                        _FontComponent.FontPointSize = fSize;
                    }
                    if (float.TryParse(_DefaultAttrFontSize, NumberStyles.Float, CultureInfo.InvariantCulture, out fSize))
                    {
                        _FontComponent.FontSize = fSize;
                    }
                    SetTextAlignment(_DefaultAttrFontAlignment);
                    bool autoShrink;
                    if (bool.TryParse(_DefaultAttrFontAutosize, out autoShrink))
                    {
                        _FontComponent.AutoShrink = autoShrink;
                    }

                    // Malformed effect XML yields null inside ParseEffectData, and no effect is
                    // set.
                    EffectData effectData = ParseEffectData(_DefaultAttrEffectData);
                    if (effectData != null)
                    {
                        _FontComponent.SetEffectData(effectData.Name, effectData.Attributes);
                    }

                    // Released so _FontComponent is non-null only during a configure pass.
                    _FontComponent = null;
                }
            }
        }

        /// <summary>
        /// Sets _FontComponent for the whole pass so ConfigureFontStyles and SetTextAlignment can
        /// use it; it is cleared at the end.
        /// </summary>
        protected void ConfigureTextFormat()
        {
            _FontComponent = GetComponent() as IFontComponent;

            if (_ConfiguredFormat != null && _FontComponent != null)
            {
                _FontComponent.FontName = _ConfiguredFormat.FamilyName;
                _FontComponent.FontPointSize = _ConfiguredFormat.SizeInPoints;
                // Called while _FontComponent is held, so RequestFontFile sees it as non-null and
                // does not clear it before SetTextAlignment runs.
                ConfigureFontStyles();
                SetTextAlignment(_ConfiguredFormat.AlignmentString);
                _FontComponent.AutoShrink = _ConfiguredFormat.AutoSize;

                Color color = Color.Transparent;
                // A ForeColorHtml that does not parse leaves the font color unchanged.
                if (UiUtilityFunctions.TryParseColor(_ConfiguredFormat.ForeColorHtml, ref color))
                {
                    _FontComponent.SetFontColor(color);
                }

                if (_ConfiguredFormat.Effect != null)
                {
                    _FontComponent.SetEffectData(_ConfiguredFormat.Effect.Name, _ConfiguredFormat.Effect.Attributes);
                }
            }
            _FontComponent = null;
        }


        /// <summary>
        /// Only acts during a configure pass, while _FontComponent is held; an unknown alignment
        /// string leaves the mode unchanged.
        /// </summary>
        protected void SetTextAlignment(string alignmentString)
        {
            CenterMode mode;
            if (_FontComponent != null && TryParsTextAlignment(alignmentString, out mode))
            {
                _FontComponent.TextCenterMode = mode;
            }
        }

        /// <summary>
        /// Case-insensitive match of the nine grid positions: "middleCenter" gives MiddleCenter and
        /// true. Anything else returns false with mode TopRight.
        /// </summary>
        public static bool TryParsTextAlignment(string alignmentString, out CenterMode mode)
        {
            mode = CenterMode.TopRight;
            var result = false;

            if (string.IsNullOrEmpty(alignmentString) == false)
            {
                switch (alignmentString.ToUpper())
                {
                    case "TOPLEFT":
                        mode = CenterMode.TopLeft;
                        result = true;
                        break;
                    case "TOPCENTER":
                        mode = CenterMode.TopCenter;
                        result = true;
                        break;
                    case "TOPRIGHT":
                        mode = CenterMode.TopRight;
                        result = true;
                        break;
                    case "MIDDLELEFT":
                        mode = CenterMode.MiddleLeft;
                        result = true;
                        break;
                    case "MIDDLECENTER":
                        mode = CenterMode.MiddleCenter;
                        result = true;
                        break;
                    case "MIDDLERIGHT":
                        mode = CenterMode.MiddleRight;
                        result = true;
                        break;
                    case "BOTTOMLEFT":
                        mode = CenterMode.BottomLeft;
                        result = true;
                        break;
                    case "BOTTOMCENTER":
                        mode = CenterMode.BottomCenter;
                        result = true;
                        break;
                    case "BOTTOMRIGHT":
                        mode = CenterMode.BottomRight;
                        result = true;
                        break;
                }
            }

            return result;
        }

        private void ConfigureFontStyles()
        {
            string weight, style, stretch;
            UiUtilityFunctions.GetTextFormatStyleAndWeightAndStretch(_ConfiguredFormat, out style, out weight, out stretch);
            if (_FontComponent != null)
            {
                _FontComponent.Weight = weight;
                _FontComponent.Style = style;
                _FontComponent.Stretch = stretch;
            }

            // The font file is requested even when the component is not a font component;
            // RequestFontFile then fetches the component itself.
            RequestFontFile(_ConfiguredFormat?.FamilyName, weight, style, stretch);
        }

        /// <summary>
        /// Works whether or not a pass already holds _FontComponent: it fetches the component only
        /// when the field is null and releases it only in that case.
        /// </summary>
        private void RequestFontFile(string familyname, string weight, string style, string stretch)
        {
            bool shouldRelease = _FontComponent == null;
            if (shouldRelease)
                _FontComponent = GetComponent() as IFontComponent;

            if (_FontComponent != null && string.IsNullOrEmpty(familyname) == false)
            {
                // A null URL means no font file is known for this family and style combination,
                // and nothing is loaded.
                var fontfile = FontsContainer.Instance.GetFontUrl(familyname, weight, style, stretch, false);
                if (fontfile != null)
                {
                    IAssetTicket ticket = null;
                    IMCPSystemEventCollection eventColl = new RENRORIXSystemEventCollection();

                    // ExpandFile fills the ticket; the font is read only when a ticket comes back.
                    _IDataHelper.ExpandFile(fontfile, ref ticket, eventColl);
                    if (ticket != null)
                    {
                        _FontComponent?.ReadFont(ticket);
                    }
                }
            }
            if (shouldRelease)
                _FontComponent = null;

        }

        /// <summary>
        /// Empty input and deserialization errors both return null.
        /// </summary>
        private EffectData ParseEffectData(string effectXml)
        {
            EffectData effectData = null;
            try
            {
                if (string.IsNullOrEmpty(effectXml) == false)
                {
                    effectData = ZalvatroXmlAttributeParsingHelper<EffectData>.DeserializeXmlToClass("EffectData", effectXml, null);
                }
            }
            catch (Exception)
            {
            }

            return effectData;
        }

        /// <summary>
        /// Returns the frame values from the last configure pass, including label overrides; the
        /// defaults are null type, transparent colors and thickness 0.
        /// </summary>
        public void GetLastConfiguredFrameInformation(out Type frameType, out Color backColor, out Color borderColor, out int borderThickness)
        {
            frameType = _LastConfiguredFrameType;
            backColor = _LastConfiguredFrameBackColor;
            borderColor = _LastConfiguredFrameBorderColor;
            borderThickness = _LastConfiguredFrameBorderThickness;
        }


        #endregion Font Formatting

        #region Converters
        /// <summary>
        /// The last ImageTextConverter in the list wins. Returns "0" when there is none, leaving
        /// behavior and cache untouched. Example: a converter with a 1.5 s UpdateInterval and no
        /// update field gives "1500".
        /// </summary>
        public string GetConverterUpdateAndBehavior(ref DeploymentBehavior behavior, ref bool cache, IMCPSystemEventCollection evtCollection)
        {
            string updatetime = "0";

            if (_Data?.Converters != null)
            {
                foreach (TextConverter converter in _Data.Converters)
                {
                    if (converter is ImageTextConverter)
                    {
                        ImageTextConverter imageconverter = converter as ImageTextConverter;
                        string updateinterval;
                        // A parsable update field overrides the converter's interval; callers must
                        // pass a non-null evtCollection for the field events to be collected.
                        if (GetUpdateParameter(out updateinterval, evtCollection))
                        {
                            updatetime = updateinterval;
                        }
                        else
                        {
                            updatetime = imageconverter.UpdateInterval.TotalMilliseconds.ToString(CultureInfo.InvariantCulture);
                        }
                        // cache always comes from the converter, even when a cache field changes
                        // the deployment behavior.
                        cache = imageconverter.IsCached;
                        behavior = GetBehaviorFromConverter(imageconverter, evtCollection);
                    }
                }
            }

            return updatetime;
        }

        /// <summary>
        /// Only video components vary: uncached gives SEQUENTIAL and cached gives PERSISTENT, with
        /// the cache field taking priority over the converter. Every other component gets
        /// PERSISTENT.
        /// </summary>
        private DeploymentBehavior GetBehaviorFromConverter(ImageTextConverter converter, IMCPSystemEventCollection evtCollection)
        {
            if (IsVideoComponent)
            {
                bool cache;
                if (GetCacheParameter(out cache, evtCollection) == false)
                {
                    cache = converter.IsCached;
                }

                if (cache == false)
                {
                    return DeploymentBehavior.SEQUENTIAL;
                }
                else
                {
                    return DeploymentBehavior.PERSISTENT;
                }
            }
            else
            {
                return DeploymentBehavior.PERSISTENT;
            }
        }

        private bool GetCacheParameter(out bool cache, IMCPSystemEventCollection evtCollection)
        {
            IMCPSystemEventCollection fieldeventColl;
            string cacheVal = LiveDataEvaluator.FieldDataValue(TypicalDataFields.CacheField, _CreationData.LocalTextResolver, out fieldeventColl);
            // The merge happens in place on evtCollection; the returned collection is not kept, so
            // nothing is collected when evtCollection is null.
            CombineCollections(evtCollection, fieldeventColl);
            return BasicContext.TryGetBoolean(cacheVal, out cache);
        }

        /// <summary>
        /// On success updateInterval is replaced by the parsed duration as an integer string; on
        /// failure it keeps the raw field text, which the caller then ignores.
        /// </summary>
        private bool GetUpdateParameter(out string updateInterval, IMCPSystemEventCollection evtCollection)
        {
            var result = false;
            IMCPSystemEventCollection fieldeventColl;
            updateInterval = LiveDataEvaluator.FieldDataValue(TypicalDataFields.UpdateIntervalField, _CreationData.LocalTextResolver, out fieldeventColl);
            CombineCollections(evtCollection, fieldeventColl);
            // Reset so a stale collection from the field lookup is not merged a second time if
            // TryParseDuration leaves its out value null.
            fieldeventColl = null;
            int duration;
            if (!string.IsNullOrEmpty(updateInterval) && _CreationData.Variables.TryParseDuration(updateInterval, out duration, out fieldeventColl))
            {
                updateInterval = duration.ToString();
                result = true;
            }

            CombineCollections(evtCollection, fieldeventColl);
            return result;
        }

        /// <summary>
        /// Content-feed converters are skipped and the last remaining image converter wins;
        /// Enum.GetName returns null for an undefined value, which falls back to defaultVal.
        /// </summary>
        public string GetConverterScaleMode(ImageScaleMode defaultVal)
        {
            string scalemode = null;

            if (_Data.Converters != null)
            {
                foreach (TextConverter converter in _Data.Converters)
                {
                    if (converter is ImageTextConverter && !(converter is ContentFeedImageTextConverter))
                    {
                        scalemode = Enum.GetName(typeof(ImageScaleMode), (converter as ImageTextConverter).ScaleMode);
                    }
                }
            }
            if (string.IsNullOrEmpty(scalemode))
            {
                scalemode = Enum.GetName(typeof(ImageScaleMode), defaultVal);
            }

            return scalemode;
        }

        /// <summary>
        /// Same selection as GetConverterScaleMode: the last image converter that is not a
        /// content-feed converter decides, otherwise defaultVal.
        /// </summary>
        public bool GetConverterMute(bool defaultVal)
        {
            var result = defaultVal;
            if (_Data.Converters != null)
            {
                foreach (var converter in _Data.Converters)
                {
                    if (converter is ImageTextConverter && (converter is ContentFeedImageTextConverter) == false)
                    {
                        result = ((ImageTextConverter)converter).IsMuted;
                    }
                }
            }

            return result;
        }
        #endregion


        #region ctors

        /// <summary>
        /// creationdata must be non-null, since its Variables and DataHelper are read here.
        /// </summary>
        public ShimHelper(IMCPGameComponent component, ComponentCreationData creationdata, FreeFormItemData data)
        {
            _Component = component;
            _CreationData = creationdata;
            _Data = data;
            _Variables = _CreationData.Variables;
            _IDataHelper = _CreationData.DataHelper;

            IsVideoComponent = _Component is VideoComponent;
        }

        //used for early initialization...
        public ShimHelper(IMCPGameComponent component, IVariableContainer variables, IExpandingDataHelper dataHelper)
        {
            _Component = component;
            // With no creation data, the pinch-to-zoom and duration methods return early, while
            // font configuration works from _Variables alone.
            _CreationData = null;
            _Data = null;
            _Variables = variables;
            _IDataHelper = dataHelper;

            IsVideoComponent = _Component is VideoComponent;
        }
        #endregion


        #region content based init
        /// <summary>
        /// Needs the full constructor because _Data and _CreationData are dereferenced. Without
        /// content, the region label is not used and the label is cleared.
        /// </summary>
        public virtual void InitializeContentBasedShim(Content content)
        {
            if (content != null)
            {
                //this configure font goes here, not in default shim
                ConfigureFont(_Data.TextFormat ?? _CreationData.LiveDataComponent.RegionTextFormat, _CreationData.LiveDataComponent.RegionTextFormatLabel);
                // Set before the duration pass so CheckDurationVars can find the label-prefixed
                // Duration variable.
                SetNewLabelSet(content.Label);
                DetermineContentBasedDuration(content);
            }
            else
            {
                ConfigureFont(_Data.TextFormat ?? _CreationData.LiveDataComponent.RegionTextFormat, null);
                SetNewLabelSet(null);
            }
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Removes the duration and font variable watchers and drops all references, so the
        /// component-syncing setters stop reaching the component.
        /// </summary>
        public void Dispose()
        {
            (GetComponent() as ScreenComponent)?.ECHelper.Remove("DurationField");
            (GetComponent() as ScreenComponent)?.ECHelper.Remove("FontVariableField");

            _CreationData = null;
            _Component = null;
            _Data = null;
            _Variables = null;
            _IDataHelper = null;
            OnFontDataChangedEvent = null;
        }

        #endregion

        #region help

        /// <summary>
        /// The content object a ticket holds, either as an object or as serialized Content XML.
        /// contentTypeMismatch is set when the ticket holds content of another type; null is then returned.
        /// </summary>
        public T GetContentFromTicket<T>(IAssetTicket ticket, out bool contentTypeMismatch) where T : Content
        {
            Content content = null;
            try
            {
                // An in-memory object takes priority; the XML text is only deserialized when
                // ObjectData is null.
                if (ticket?.Storage?.ObjectData != null)
                {
                    content = ticket.Storage.ObjectData as Content;
                }
                else if (!string.IsNullOrWhiteSpace(ticket?.Storage?.Data))
                {
                    using (var reader = new System.Xml.XmlTextReader(new System.IO.StringReader(ticket.Storage.Data)))
                    {
                        content = SerializerBuilder.GetSerializer(typeof(Content), "Content").Deserialize(reader) as Content;
                    }
                }
            }
            catch (Exception ex)
            {
                // Read and deserialization errors are logged at debug level and give null with
                // contentTypeMismatch false.
                Logging.Logger?.Debug(ex);
            }
            contentTypeMismatch = content != null && !(content is T);
            return content as T;
        }

        /// <summary>
        /// Merges coll2 into coll1 in place. When coll1 is null, coll2 itself is returned, so the
        /// result can be the caller's second collection rather than a new one.
        /// </summary>
        public IMCPSystemEventCollection CombineCollections(IMCPSystemEventCollection coll1, IMCPSystemEventCollection coll2)
        {
            if (coll1 == null)
            {
                coll1 = coll2;
            }
            else if (coll2 != null)
            {
                coll1.Add(coll2);
            }
            return coll1;
        }

        /// <summary>
        /// A new collection is created only when there is an event to add; with a null event, coll1
        /// is returned as is, even if it is null.
        /// </summary>
        public IMCPSystemEventCollection CombineCollections(IMCPSystemEventCollection coll1, IMCPSystemEvent evt)
        {
            if (evt != null)
            {
                if (coll1 == null)
                {
                    coll1 = new RENRORIXSystemEventCollection();
                }
                coll1.Add(evt);
            }
            return coll1;
        }
        #endregion
    }
}
