/*
 * Shows rows of live data fed by a collector that is shared by component name, pages through them
 * on a timer and reports when it is done. Reading the Collector property creates the collector on
 * first use, subscribes to its update event and starts its parsing thread; layout changes arrive
 * through VisualLayoutChanged and are picked up by Update, which builds the title band, table
 * screen and footer band. UpdateLiveData then polls the update event and the time since the last
 * page change to advance, refresh or reset pages. It copies events into the local container as it
 * does so. Empty or failed data switches to alternate content, found by guid in the deployment
 * data model and shown through a HybridShim. A lazily recomputed effective page duration drives
 * both paging and the choice of done signal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Serialization;

using Android.Content;

using CommonShared;

using ContentManager.DataModel;
using ContentManager.Util;

using Common.Component;
using Common.Component.Labeling;
using Common.DataManagement;
using Common.Engine;

using ZalvaTro.Contracts.Players;
using ZalvaTro.Download;

using log4net;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using RENRORIX.Component;
using RENRORIX.Contracts;
using RENRORIX.RENRORIXDownload.Deployments;

using RENRORIX.RENRORIXDownload;


using RENRORIX;

using static RENRORIX.GlobalServicesHelper;

namespace AlvoNo
{
    using EventListContent = ContentManager.DataModel.EventListContent;

    public class LiveDataReceiverComponent : GameScreen, IParentOfMediaControlledFields, ISeekableContent
    {
        /// <summary>
        /// Result of DetermineDoneIndication. DoneList and DonePage set done only when it returns
        /// List or Page; Time means neither of them fires, which leaves the exact-duration check in
        /// CheckNormalDone as the remaining timed route.
        /// </summary>
        public enum DoneIndicationType
        {
            List,
            Page,
            Time
        }

        /// <summary>
        /// Records which source CalculateEffectivePageDuration took its value from, so
        /// DetermineDoneIndication can decide whether the end of the list, a page change or elapsed
        /// time ends the content.
        /// </summary>
        protected enum PageDurationReason
        {
            Unknown,
            Page,
            Duration,
            InvalidTime
        }

        /// <summary>
        /// Written into the base StatusCode as integers by SetDone, by the first successful load in
        /// UpdateLiveData and by Dispose; the explicit values keep those casts stable.
        /// </summary>
        public enum StatusCodes
        {
            Unknown = -1,
            LoadedOnce = 0,
            DoneList = 1,
            DonePage = 2,
            DoneDuration = 3,
            DoneTimeout = 4,
            DoneAlternateContent = 5,
            DoneError = 6,
            DoneEmptyList = 7
        }

        /// <summary>
        /// Key under which the page-duration variable watchers are registered with ECHelper, both
        /// from the PageDurationVariable setter and from CalculateEffectivePageDuration.
        /// </summary>
        private const string PageDurationField = "PageDurationField";
        /// <summary>
        /// Key under which CalculateBackgroundColor registers the watcher on the label's
        /// background-color variable.
        /// </summary>
        private const string BackgroundColorField = "BackgroundColorField";
        /// <summary>
        /// Static, so one setting covers every instance; GetDebugVerbosity fills it from shared
        /// preferences the first time any instance is built, and _DebugVerbosityRetrieved stops
        /// later constructors from reading the preferences again.
        /// </summary>
        protected static Boolean LIVE_DATA_MESSAGES_VERBOSE = false;
        protected static Boolean _DebugVerbosityRetrieved = false;
        /// <summary>
        /// Half a second added to elapsed time in HasActualContentTimeElapsed, so a duration counts
        /// as elapsed up to 500 ms before it fully has.
        /// </summary>
        private static readonly TimeSpan _MarginOfError = new TimeSpan(0, 0, 0, 0, 500);
        /// <summary>
        /// Matches a hash followed by exactly eight hex digits, the only form GetColorFromString
        /// reads as a packed ARGB integer; anything else goes to the ColorConverter path.
        /// </summary>
        private static readonly Regex _ColorExpression = new Regex("^#[a-fA-F0-9]{8}$");
        public TextFormat RegionTextFormat = new TextFormat();
        /// <summary>
        /// Starts as InvalidTime so DetermineDoneIndication answers List until the first
        /// calculation sets a real reason.
        /// </summary>
        private PageDurationReason _PageDurationReason = PageDurationReason.InvalidTime;
        /// <summary>
        /// Dirty flag for the lazy page-duration calculation. It starts true, so the first read of
        /// EffectivePageDuration always recalculates, and setters of the inputs set it again.
        /// </summary>
        private Boolean _RecalculateEffectivePageDuration = true;
        private EventListContent.PagingType _PagingType = EventListContent.PagingType.None;
        protected String _EventListBackgroundHtmlColor;
        public Color DefaultBackgroundColor;
        private LiveData.HybridShim _AlternateContentShim;
        public Content _AlternateContent;
        protected Guid _AltContentGuid;
        public String RegionTextFormatLabel;
        protected IMCPSystemEvent _UpdatedCollectorEvents;
        protected IMCPSystemEvent _DataModelUpdateEvent;
        protected RENRORIX.Component.ImageComponent _LayoutBackgroundImageComponent;
        private Double _DefaultPageDuration;
        private String _PageDurVariable;
        private String _LabelPageDurationVar;
        private String _LabelBackgroundColorVar;
        private String _Label;
        /// <summary>
        /// 30,000 ms fallback page duration when no valid duration exists; IsContentLoaded also
        /// uses it as the time limit for the first load.
        /// </summary>
        private const Double PageDurationNotSet = (30 * 1000);
        private Double _EffectivePageDuration;
        protected TransitionData _InTransitionData;
        protected TransitionData _OutTransitionData;
        protected Boolean _CopyTransitionIn;
        protected LiveDataBand _TitleBand;
        protected LiveDataBand _FooterBand;
        protected ILiveDataTableScreen _TableScreen;
        public OnCurrentPageIndexChangedDelegate OnCurrentPageVisibleDataChanged;
        protected LiveDataContainer _LiveDataContainer;
        protected ITextResolver _LocalTextResolver;
        /// <summary>
        /// Becomes true only when the first usable event list arrives in UpdateLiveData; it gates
        /// paging, done indicators and ResetDoneFlag.
        /// </summary>
        protected Boolean _LoadedOnce = false;
        private Boolean _StoreLastScrollPosition = false;
        public int HighlightTimeout = 2000;
        public int HighlightInterval = 5000;
        /// <summary>
        /// Snapshot of game time at the last page reset; UpdateLiveData subtracts it from the
        /// current time to decide when the page duration has passed.
        /// </summary>
        protected GameTime _LastChangeDataTime = new GameTime();
        protected AlvoNo.LiveData.LiveDataCollector _Collector;
        protected IExpandingDataHelper _DataHelper;
        public Boolean AutoHightlight;
        public Boolean InteractivityOnHighlight = false;
        public Boolean AcceptDoneIndicators = false;
        /// <summary>
        /// Set by VisualLayoutChanged and tested without blocking in Update, so a layout
        /// notification is handled on the next frame whatever thread raised it.
        /// </summary>
        protected ManualResetEvent _LayoutChangedEvent = new ManualResetEvent(false);
        protected Boolean _ParsedLayout;
        /// <summary>
        /// Set whenever the Done getter reports false; SetDone then pauses table-screen updating on
        /// the transition to done, and ResetContentTiming clears it.
        /// </summary>
        protected Boolean _PauseOnNextDone = false;
        /// <summary>
        /// Set by ResetContent so the Update after a reset skips UpdateLiveData once, giving the
        /// reset state one frame before paging resumes.
        /// </summary>
        private Boolean ResetContentSkipNextUpdate;
        private Boolean _ShowBackgroundColor = false;
        /// <summary>
        /// Compared with StartupState values in Startup; moves to Complete once an engine is
        /// available.
        /// </summary>
        protected Int32 _RunStartupState;
        private IScriptHandler _ScriptHandler;

        /// <summary>
        /// Guid.Empty means no alternate content; HaveAlternateContent tests exactly that before
        /// any deployment lookup.
        /// </summary>
        public Guid AlternateContentGuid
        {
            get { return _AltContentGuid; }
            set { _AltContentGuid = value; }
        }

        /// <summary>
        /// Default duration of each screen of live data.
        /// </summary>
        public Double DefaultPageDuration
        {
            get { return _DefaultPageDuration; }
            set
            {
                _DefaultPageDuration = value;
                _RecalculateEffectivePageDuration = true;
            }
        }

        /// <summary>
        /// Use given fixed time to roll screens.
        /// </summary>
        public Double PageDuration { get; set; }

        /// <summary>
        /// Flag variable to indicate PageDuration value should be used
        /// </summary>
        public Boolean UsePageDuration { get; set; }

        /// <summary>
        /// Acts only when the name actually changes. It parses the named variable just to obtain
        /// its event collection and registers a watcher, so later changes to the variable trigger
        /// OnPageDurationFieldVarCallback; the parsed number itself is read again in
        /// CalculateEffectivePageDuration.
        /// </summary>
        public String PageDurationVariable
        {
            get { return _PageDurVariable; }
            set
            {
                if (_PageDurVariable != value)
                {
                    _PageDurVariable = value;
                    _RecalculateEffectivePageDuration = true;
                    if (!string.IsNullOrEmpty(_PageDurVariable))
                    {
                        int valueT = 0;
                        this.DataHelper.Variables.TryParseDurationVariable(_PageDurVariable, out valueT, out var evtCollection);
                        if (evtCollection != null && evtCollection.Events.Any())
                        {
                            this.ECHelper.Add(LiveDataReceiverComponent.PageDurationField, evtCollection, this.OnPageDurationFieldVarCallback);
                        }
                        _RecalculateEffectivePageDuration = true;
                    }
                }
            }
        }

        /// <summary>
        /// Changing the label renames the collector and derives two label-prefixed variable names,
        /// PageDuration and BackColor, read by the page-duration and background-color calculations.
        /// Reading Collector here creates the collector if it does not exist yet.
        /// </summary>
        public String Label
        {
            get { return _Label; }
            set
            {
                if (_Label != value)
                {
                    _Label = value;
                    Collector?.SetNewCollectorLabel(_Label);
                    if (!String.IsNullOrEmpty(_Label))
                    {
                        _LabelPageDurationVar = BaseLabelSet.GetNameWithLabelPrefix( _Label, "PageDuration" );
                        _LabelBackgroundColorVar = BaseLabelSet.GetNameWithLabelPrefix(_Label, "BackColor");
                    }
                    else
                    {
                        // Clearing the label drops the background-color watcher and blanks both
                        // derived names, so the calculations that follow fall back to the
                        // non-label sources.
                        ECHelper?.Remove(_LabelBackgroundColorVar);
                        _LabelPageDurationVar = String.Empty;
                        _LabelBackgroundColorVar = String.Empty;
                    }
                    // Recalculated at once with watchers so new label variables take effect and
                    // are watched right away rather than on the next read.
                    _RecalculateEffectivePageDuration = true;
                    DetermineCorrectPageDuration(true);
                    this.CalculateBackgroundColor(true);
                }
            }

            
        }

        /// <summary>
        /// Lower bound in ms for the effective page duration, set by ParseLayoutEventList from
        /// automatic free-form pagination so a page lasts long enough for its bands to page
        /// through; 0 disables the bound.
        /// </summary>
        public Int32 BandPaginationTime { get; set; }

        /// <summary>
        /// Actual time each screen of live data should display for, 
        /// derived internally from PageDuration, EffectiveDuration.
        /// </summary>
        protected Double EffectivePageDuration
        {
            // Each read recomputes first if the dirty flag is set, so the 15,000 ms set in the
            // constructor is replaced on the first read because the flag starts true.
            get
            {
                DetermineCorrectPageDuration(true);
                return _EffectivePageDuration;
            }
            set
            {
                // Writes the value directly without touching the dirty flag, so a pending
                // recalculation still overrides it on the next read.
                _EffectivePageDuration = value;
            }
        }

        private void DetermineCorrectPageDuration(Boolean addwatchers)
        {   
            if (_RecalculateEffectivePageDuration )
            {
                CalculateEffectivePageDuration(addwatchers);
                _RecalculateEffectivePageDuration = false;
            }
        }

        /// <summary>
        /// Precedence when UsePageDuration is on: PageDuration first, then a positive label
        /// variable, then a positive PageDurationVariable; the reason stays Page for all three. A
        /// result of 0 or less falls back to EffectiveDuration if valid, else 30,000 ms with reason
        /// InvalidTime. Example: PageDuration 0, no variables, invalid EffectiveDuration gives
        /// 30,000 and InvalidTime.
        /// </summary>
        private void CalculateEffectivePageDuration(Boolean addwatchers)
        {
            if (UsePageDuration == true)
            {
                try
                {
                    Int32 valueT = 0;
                    IMCPSystemEventCollection labelPageDuration = null;
                    var labelPageDurationSet = false;
                    _PageDurationReason = PageDurationReason.Page;
                    _EffectivePageDuration = PageDuration;
                    // The label variable is checked first and wins whenever it parses to a
                    // positive value; labelPageDurationSet then stops the general variable from
                    // overriding it.
                    if (!String.IsNullOrEmpty(_LabelPageDurationVar) && DataHelper.Variables.TryParseDurationVariable(_LabelPageDurationVar, out valueT, out labelPageDuration))
                    {
                        if (valueT > 0)
                        {
                            labelPageDurationSet = true;
                            _EffectivePageDuration = valueT;
                        }
                    }
                    IMCPSystemEventCollection pageDurationVariable = null;
                    if (!labelPageDurationSet && !String.IsNullOrEmpty(this.PageDurationVariable) && DataHelper.Variables.TryParseDurationVariable(this.PageDurationVariable, out valueT, out pageDurationVariable))
                    {
                        if (valueT > 0)
                        {
                            labelPageDurationSet = true;
                            _EffectivePageDuration = valueT;
                        }
                    }
                    
                    // Both variables' events go into one collection under PageDurationField, so a
                    // change to either one runs the callback.
                    if (addwatchers)
                    {
                        IMCPSystemEventCollection evcoll = new RENRORIXSystemEventCollection();
                        if (labelPageDuration != null)
                        {
                            evcoll.Events.AddRange(labelPageDuration.Events);
                        }
                        if (pageDurationVariable != null)
                        {
                            evcoll.Events.AddRange(pageDurationVariable.Events);
                        }
                        ECHelper?.Add(LiveDataReceiverComponent.PageDurationField, evcoll, OnPageDurationFieldVarCallback);
                    }
                }
                catch (Exception)
                {
                }
                // Reached with 0 when PageDuration is 0 and neither variable gave a positive
                // value.
                if (_EffectivePageDuration <= 0)
                {
                    // if user specifies page duration variable we can not use exactduration or duration
                    // we must use Time ro List Default
                    if (!IsValidEffectiveDuration())
                    {
                        _EffectivePageDuration = PageDurationNotSet;
                        _PageDurationReason = PageDurationReason.InvalidTime;
                    }
                    else
                    {
                        _EffectivePageDuration = EffectiveDuration;
                        _PageDurationReason = PageDurationReason.Duration;
                    }
                }
            }
            else
            {
                // Without UsePageDuration the content's own duration is the page duration, even
                // when it is 0.
                _EffectivePageDuration = EffectiveDuration;
                _PageDurationReason = PageDurationReason.Duration;
            }

            // Raises short pages to the band pagination time. Example: 5,000 ms with
            // BandPaginationTime 8,005 becomes 8,005. A zero duration is left at zero, and
            // BandPaginationTime 0 has no effect.
            if (_EffectivePageDuration < BandPaginationTime && BandPaginationTime > 0 && Math.Abs(_EffectivePageDuration) > 0.001)
            {
                _EffectivePageDuration = BandPaginationTime;
            }
            _RecalculateEffectivePageDuration = false;
        }

        /// <summary>
        /// Passes false so watchers are not registered again from inside their own change callback.
        /// </summary>
        private void OnPageDurationFieldVarCallback(IMCPSystemEventCollection collection)
        {
            CalculateEffectivePageDuration(false);
        }

        /// <summary>
        /// Builds the color in layers: the default, then the layout's HTML color, then the label's
        /// BackColor variable. A non-empty variable value that does not parse gives transparent,
        /// while an empty value leaves the layout or default color in place.
        /// </summary>
        private void CalculateBackgroundColor(Boolean addwatcher)
        {
            BackgroundColor = DefaultBackgroundColor;
            if (!String.IsNullOrEmpty(_EventListBackgroundHtmlColor))
            {
                this.BackgroundColor = GetColorFromString(this._EventListBackgroundHtmlColor);
            }
            if (!String.IsNullOrEmpty(_LabelBackgroundColorVar))
            {
                IMCPSystemEvent evt = null;
                if (_DataHelper != null && _DataHelper.Variables != null &&
                    _DataHelper.Variables.TryGet(_LabelBackgroundColorVar, out var strval,
                        out evt))
                {
                    if (!String.IsNullOrEmpty(strval))
                    {
                        if (!MiscUtilityFunctions.TryParseColor(strval, out Microsoft.Xna.Framework.Color color))
                        {
                            color = Color.Transparent;
                        }
                        this.BackgroundColor = color;
                    }
                }
                // A watcher is added only when asked to and when the variable has an event to
                // watch; the callback passes false so it never adds another.
                if (addwatcher && evt != null)
                {
                    var eventcoll = new RENRORIXSystemEventCollection();
                    eventcoll.Add(evt);
                    this.ECHelper?.Add(LiveDataReceiverComponent.BackgroundColorField, eventcoll, OnBackgroundColorFieldVarCallback);
                }
            }
        }

        private void OnBackgroundColorFieldVarCallback(IMCPSystemEventCollection collection)
        {
            CalculateBackgroundColor(false);
        }

        /// <summary>
        /// Marks the page duration dirty because CalculateEffectivePageDuration falls back to this
        /// value.
        /// </summary>
        public override Double EffectiveDuration
        {
            get { return base.EffectiveDuration; }
            set
            {
                base.EffectiveDuration = value;
                _RecalculateEffectivePageDuration = true;
            }
        }

        /// <summary>
        /// Reads through Collector, so asking for the layout creates the collector if needed; null
        /// until the collector has a layout.
        /// </summary>
        public BaseLevel VisualLayout
        {
            get { return Collector?.VisualLayout; }
        }

        /// <summary>
        /// Stored here and passed to the table screen only when it is a LiveDataTableScreen;
        /// CreateItemScreen also copies the stored value into a new non-paging table screen.
        /// </summary>
        public TransitionData TransitionIn
        {
            get { return _InTransitionData; }
            set
            {
                if (_TableScreen as LiveDataTableScreen  is var tableScreen && tableScreen != null)
                {
                    tableScreen.TransitionIn = value;
                }
                _InTransitionData = value;
            }

        }

        public TransitionData TransitionOut
        {
            get { return _OutTransitionData; }
            set
            {
                _OutTransitionData = value;
                if( _TableScreen as LiveDataTableScreen  is var tableScreen && tableScreen != null)
                {
                    tableScreen.TransitionOut = value;
                }
            }
        }

        public Boolean TransitionOutIsCopyOfIn
        {
            get { return _CopyTransitionIn; }
            set
            {
                _CopyTransitionIn = value;
                if ( _TableScreen as LiveDataTableScreen  is var tableScreen && tableScreen != null)
                {
                    tableScreen.TransitionOutIsCopyOfIn = value;
                }
            }
        }

        public Boolean ResetToFirstPage { get; set; }

        protected ITextResolver LocalTextResolver
        {
            get { return _LocalTextResolver; }
        }

        protected Boolean LoadedOnce
        {
            get { return _LoadedOnce; }
            set { _LoadedOnce = value; }
        }

        public IMCPContentMgr ContentMgr
        {
            get { return _ContentManager; }
        }

        /// <summary>
        /// Forwarded to an existing table screen on change; CreateItemScreen copies it into a
        /// paging table screen created later.
        /// </summary>
        public Boolean StoreLastScrollPosition
        {
            get { return _StoreLastScrollPosition; }
            set
            {
                if (_StoreLastScrollPosition != value)
                {
                    _StoreLastScrollPosition = value;
                    if (_TableScreen != null)
                    {
                        _TableScreen.StoreLastScrollPosition = _StoreLastScrollPosition;
                    }
                }
            }
        }

        /// <summary>
        /// Factory returned reference to internal collector component.
        /// </summary>
        protected LiveData.LiveDataCollector Collector
        {
            // Lazy creation. The collector is obtained from the factory by component name, its
            // external filter and sort parameters are reset, and the layout callback is attached
            // before StartParsingThread. That way a layout the parsing thread produces right away
            // still raises the notification.
            get
            {
                if (_Collector == null)
                {
                    _UpdatedCollectorEvents = SubscribeToCollectorUpdateEvent();                    // Subscribe before returned collector assigned to ptr() to avoid race condition.
                    _Collector = CollectorFactory.CaptureDataCollector(Name, RENRORIXGameEngine.RENRORIXLocalServiceProvider, this.DataHelper);
                    _Collector.ResetExternalParameters();
                    _Collector.VisualLayoutChangeNotify += VisualLayoutChanged;
                    _Collector.StartParsingThread();
                }

                return _Collector;
            }
        }

        /// <summary>
        /// Releases the collector together with the callback so the factory can detach it; nulling
        /// the field means the next Collector read creates a fresh one.
        /// </summary>
        public override void RemoveComponent()
        {
            if (_Collector != null)
            {
                CollectorFactory.ReleaseDataCollector(_Collector, VisualLayoutChanged);
            }
            _Collector = null;
            base.RemoveComponent();
        }

        /// <summary>
        /// Interface to external logging.
        /// </summary>
        public ILog Log
        {
            get { return _Log; }
        }

        public IExpandingDataHelper DataHelper
        {
            get { return _DataHelper; }
            // The new helper's context is pushed into the container, and the data-model change
            // subscription is tried again now that variables are available.
            set
            {
                _DataHelper = value;
                if (this._LiveDataContainer != null && this._DataHelper
                    != null)
                {
                    this._LiveDataContainer.Context = this._DataHelper.Context;
                }
                SubscribeToDataModelEvent();
            }
        }

        public CacheDeploymentInfo Deployment { get; set; }

        public Guid FormatGuid { get; set; }

        /// <summary>
        /// Base Constructor
        /// </summary>
        /// <param name="parentScreen"></param>
        /// <param name="contentManager"></param>
        /// <param name="parent"></param>
        /// <param name="name"></param>
        /// <param name="startingwidth"></param>
        /// <param name="startingheight"></param>
        public LiveDataReceiverComponent(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler parent,
            String name, Int32 startingwidth, Int32 startingheight)
            : this(parentScreen, contentManager, parent, name, startingwidth, startingheight, true)
        {
            // The chained constructor has already run the same check, so by this point the flag is
            // normally set.
            if (_DebugVerbosityRetrieved == false)
            {
                GetDebugVerbosity();
            }
        }

        /// <summary>
        /// Full constructor.
        /// </summary>
        /// <param name="parentScreen"></param>
        /// <param name="contentManager"></param>
        /// <param name="parent"></param>
        /// <param name="name"></param>
        /// <param name="startingwidth"></param>
        /// <param name="startingheight"></param>
        /// <param name="createContainers"></param>
        public LiveDataReceiverComponent(IGameScreen parentScreen, IMCPContentMgr contentManager,
            PanelScaler parent, String name,
            Int32 startingwidth, Int32 startingheight, Boolean createContainers)
            : base(parentScreen, contentManager, name, parent, startingwidth, startingheight)
        {
            if (_DebugVerbosityRetrieved == false)
            {
                GetDebugVerbosity();
            }
            // Band pagination bound and done state start cleared; layout parsing fills
            // BandPaginationTime in later.
            BandPaginationTime = 0;
            _Done = false;
            ClipToRegion = true;
            _Initialized = false;

            // Placeholder only; the dirty flag is still set, so the first read of
            // EffectivePageDuration recalculates it.
            EffectivePageDuration = (15 * 1000);

            // Without containers _LiveDataContainer and _LocalTextResolver stay null,
            // PlayerContext returns null and UpdateComponents returns before touching any bands.
            if (createContainers) // Set to 'false' for simpler mode of operation.
            {
                // CurrentIndex -1 makes GetCurrentVisibleEvents return an empty list until the
                // table screen moves the index to a real row.
                _LiveDataContainer = new LiveDataContainer(PlayerContext) { CurrentIndex = -1 };
                _LocalTextResolver = new RENRORIX.RENRORIXDownload.RENRORIXTextResolver(_LiveDataContainer);
            }

            if (Panel != null)
            {
                Panel.SupportsZoomableControls = true;
            }
            // Calls the base reset directly, skipping this class's override, which would reset the
            // collector and page timer during construction.
            base.ResetContent();
        }

        /// <summary>
        /// Gets the list of events of the current visible page (depends on the pagenumber)
        /// </summary>
        /// <returns></returns>
        public List<Event> GetCurrentVisibleEvents()
        {
            // Returns null rather than an empty list when there are no events. Otherwise it takes
            // VisibleRowCount rows from CurrentIndex, cut off at the list's end. Example: index 4,
            // 3 visible rows, 6 events gives rows 4 and 5; a negative index gives an empty list.
            List<Event> tmpEvtList = null;
            if (_LiveDataContainer != null && _LiveDataContainer.EventList != null &&
                _LiveDataContainer.EventList.Any())
            {
                tmpEvtList = new List<Event>();
                for (int i = _LiveDataContainer.CurrentIndex;
                    i < _LiveDataContainer.CurrentIndex + _LiveDataContainer.VisibleRowCount
                    && i < _LiveDataContainer.EventList.Count && i >= 0;
                    i++)
                {
                    tmpEvtList.Add(_LiveDataContainer.EventList[i]);
                }
            }
            return tmpEvtList;
        }

        public override Color BackgroundColor
        {
            // Transparent while the data graphics are hidden; ShowDataGraphics and
            // HideDataGraphics switch _ShowBackgroundColor so the stored color shows only with the
            // data.
            get
            {
                if (!_ShowBackgroundColor)
                {
                    return Color.Transparent;
                }
                return base.BackgroundColor;
            }
            set { base.BackgroundColor = value; }
        }

        /// <summary>
        /// Get the Computed player context for queries.
        /// </summary>
        public IPlayerContext PlayerContext
        {
            get { return _LiveDataContainer?.Context; }
        }

        protected void ResetFilterSortIfAny()
        {
            _Collector?.ResetExternalParameters();
        }

        /// <summary>
        /// Any gesture handled by a child restarts content timing and unpauses the table screen.
        /// </summary>
        public override void OnChildComponentProcessedAnyGesture(ScreenComponent triggeringComponent)
        {
            ResetContentTiming();
        }

        #region IDisposable Members

        /// <summary>
        /// Release resources.
        /// </summary>
        public override void Dispose()
        {
            // Status goes to Unknown before teardown. The collector is released with the same
            // callback used at creation, then layout objects, the alternate shim and the layout
            // event are disposed and the page-change delegate cleared before the base dispose.
            StatusCode = (int)StatusCodes.Unknown;

            CollectorFactory.ReleaseDataCollector(_Collector, VisualLayoutChanged);
            _Collector = null;

            DisposeLayoutObjects();
            if (_AlternateContentShim != null)
            {
                _AlternateContentShim.Dispose();
                _AlternateContentShim = null;
            }

            if (_LayoutChangedEvent != null)
            {
                _LayoutChangedEvent.Dispose();
                _LayoutChangedEvent = null;
            }
            
            OnCurrentPageVisibleDataChanged = null;

            base.Dispose();
        }

        #endregion

        /// <summary>
        /// Used at the start of ParseLayout so a new layout rebuilds everything. Fields are nulled
        /// because CreateItemScreen builds a table screen only when the field is null.
        /// </summary>
        protected void DisposeLayoutObjects()
        {
            if (_TitleBand != null)
            {
                _TitleBand.Dispose();
                _TitleBand = null;
            }

            if (_FooterBand != null)
            {
                _FooterBand.Dispose();
                _FooterBand = null;
            }

            if (_TableScreen != null)
            {
                _TableScreen.Dispose();
                _TableScreen = null;
            }

            if (_LayoutBackgroundImageComponent != null)
            {
                _LayoutBackgroundImageComponent.Dispose();
                _LayoutBackgroundImageComponent = null;
            }
        }

        /// <summary>
        /// Subscribed in CreateItemScreen. Band text is refreshed for the new page before outside
        /// listeners hear of the change.
        /// </summary>
        private void OnTableScreenPageChanged(Int32 newPage)
        {
            if (_TitleBand != null)
            {
                _TitleBand.UpdateEventData(LocalTextResolver);
            }

            if (_FooterBand != null)
            {
                _FooterBand.UpdateEventData(LocalTextResolver);
            }
            OnCurrentPageVisibleDataChanged?.Invoke(newPage);

        }

        public override void Update(GameTime gameTime)
        {
            // Data-model changes are handled before the collector runs so a new deployment is in
            // place first.
            UpdateIfDataModelChange();
            // Force the collector to update if uninitialized.  
            // Components using the same name will share collectors
            Collector.ComponentUpdate();
            // Until the layout is parsed, a layout notification takes priority. Next comes an
            // update signal while the collector is empty, which switches to alternate content;
            // otherwise only done is checked.
            if (!_ParsedLayout)
            {
                if (_LayoutChangedEvent != null && _LayoutChangedEvent.WaitOne(0))
                {
                    _LayoutChangedEvent.Reset();
                    ParseLayout();
                }
                else if (_UpdatedCollectorEvents.Event.WaitOne(0) &&
                         Collector.StatusCode == (Int32) LiveData.LiveDataCollector.StatusCodes.Empty)
                        // If collector has no data notify collector we hae gotten the message.
                {
                    // Resetting consumes the empty-data notification so the alternate content is
                    // not shown again on every frame.
                    _UpdatedCollectorEvents.Event.Reset();
                    UseAlternateContent();
                }
                else
                {
                    CheckDone(); // NOTE:  If data never arrives, we never get done.
                }
            }
            else if (ResetContentSkipNextUpdate)
            {
                ResetContentSkipNextUpdate = false;
            }
            else
                UpdateLiveData(gameTime);
            // The base update runs on every frame whichever branch was taken.
            base.Update(gameTime);
        }

        /// <summary>
        /// Startup returns true until the collector has its update events, and this method stops
        /// there. Once loaded, it picks a wait and an update type, and compares the time since the
        /// last page change with the wait. Before the first load it waits for the update signal and
        /// then loads the list, switches to alternate content or reports an error.
        /// </summary>
        protected virtual void UpdateLiveData(GameTime gameTime)
        {
            UpdateIfDataModelChange();
            // Quick hack to make sure that we check done for headlines since the CheckDone in update never gets run for headlines..
            CheckDone();
            if (Startup())
            {
                return;
            }
            
            if (_LoadedOnce)
            {
                // Check for duration to see if we should do a wrap to the next page
                LiveDataTableScreen.UpdateEventsType updateType = LiveDataTableScreen.UpdateEventsType.UpdateNextPage;
                bool shouldCheckPage = false; // Do page change when TRUE, else update with new data.

                // Durations under 100 ms turn off timed paging; -1 can never be reached, so the
                // page stays put. New data sets the wait to 1 ms so the single page refreshes and
                // its duration restarts.
                var doNotIncrement = DonotIncrementEvents();
                Double pageDurationForUpdate = EffectivePageDuration;
                if (doNotIncrement)
                {
                    pageDurationForUpdate = -1;
                    updateType = LiveDataTableScreen.UpdateEventsType.UpdateCurrentPageResetDuration;
                    // Once we get an update to the data paginate the single page
                    if (_UpdatedCollectorEvents.Event.WaitOne(0))
                    {
                        pageDurationForUpdate = 1;
                    }
                }
                else if (_UpdatedCollectorEvents.Event.WaitOne(0))
                {
                    pageDurationForUpdate = 0;
                    updateType = LiveDataTableScreen.UpdateEventsType.UpdateCurrentPage;
                    if (Collector.ResetDisplayEventList())
                    {
                        updateType = LiveDataTableScreen.UpdateEventsType.ResetToFirstPage;
                    }
                }

                // Example: wait 15,000 ms and 15,200 ms since the last change gives true; any
                // negative wait gives false whatever time has passed.
                shouldCheckPage = (gameTime.TotalGameTime - _LastChangeDataTime.TotalGameTime).TotalMilliseconds >= pageDurationForUpdate && pageDurationForUpdate >= 0.0;

                // A pending ResetToFirstPage forces an update even when no wait has passed.
                if (shouldCheckPage || ResetToFirstPage)
                {
                    if (ResetToFirstPage)
                    {
                        updateType = LiveDataTableScreen.UpdateEventsType.ResetToFirstPage;
                    }
                    else if (updateType == LiveDataTableScreen.UpdateEventsType.UpdateNextPage)
                    {
                        DonePage();
                    }
                    // With new data pending, events are copied in before the bands update;
                    // otherwise the bands work from the current list.
                    if (_UpdatedCollectorEvents.Event.WaitOne(0))
                    {
                        UseNewEventList(gameTime, updateType);
                    }
                    else
                    {
                        UpdateComponents(gameTime, updateType);
                    }
                }
            }
            else // Load the first time only when data is parsed and ready
            {
                if (_UpdatedCollectorEvents.Event.WaitOne(0))
                {
                    // The first load is accepted when the collector reports success or has events
                    // anyway; the done flag is cleared so content that timed out before loading
                    // can run.
                    if (Collector.StatusCode == (Int32) LiveData.LiveDataCollector.StatusCodes.Success || Collector.HasEvents)
                    {
                        _LoadedOnce = true;
                        StatusCode = (Int32) StatusCodes.LoadedOnce;
                        ResetDoneFlag();
                        UseNewEventList(gameTime, LiveDataTableScreen.UpdateEventsType.UpdateNextPage);
                    }
                    else
                    {
                        // The signal is consumed. While the collector is still processing nothing
                        // else happens; once it stops, alternate content is used if any exists,
                        // otherwise done with DoneError.
                        _UpdatedCollectorEvents.Event.Reset();
                        if (!Collector.IsNewDataProcessing )
                        {
                            if (FindAlternateContentInDeployment())
                            {
                                UseAlternateContent();
                            }
                            else
                            {
                                SetDone(StatusCodes.DoneError);
                            }
                        }
                    }
                }
                else
                {
                    // Runs on every frame while waiting for the first data.
                    UpdateBeforeParsing();
                }
            }
        } //Update

        /// <summary>
        /// The event comes from SubscribeToDataModelEvent. The deployment info is always refreshed,
        /// but the current page is redrawn only once data has loaded and an engine exists; Update
        /// and UpdateLiveData both call this, and the event reset makes the second call a no-op for
        /// the same signal.
        /// </summary>
        protected void UpdateIfDataModelChange()
        {
            if (_DataModelUpdateEvent != null && _DataModelUpdateEvent.Event.WaitOne(0))
            {
                _DataModelUpdateEvent.Event.Reset();
                Deployment = DataHelper.GetDeploymentInfo();
                if (Deployment != null && LoadedOnce && _Engine != null)
                {
                    UseNewEventList(_Engine.CurrentGameTime, LiveDataTableScreen.UpdateEventsType.UpdateCurrentPage);
                }

            }
        }

        /// <summary>
        /// While waiting for the first data, an empty container switches to alternate content when
        /// the collector has not reported success or _ContentNotLoaded is false.
        /// </summary>
        private void UpdateBeforeParsing()
        {
            if (_ContentNotLoaded == false ||
                ((Int32) LiveData.LiveDataCollector.StatusCodes.Success) != Collector.StatusCode)
            {
                //if the data file no longer exist after the receiver is inited or data in the pipeline is empty..
                if (_LiveDataContainer.EventList.Count <= 0 && FindAlternateContentInDeployment())
                {

                    UseAlternateContent();
                }
            }
        }


        protected void UseNewEventList(GameTime gameTime, LiveDataTableScreen.UpdateEventsType updateType)
        {
            // Consumes the update signal so the same data is not transferred again on the next
            // frame.
            if (_UpdatedCollectorEvents.Event.WaitOne(0))
            {
                _UpdatedCollectorEvents.Event.Reset();
            }
            // Events move from the shared collector into this component's container, and the table
            // screen is told its resolver's list changed.
            Collector.TransferEvents(_LiveDataContainer);
            _TableScreen?.UpdatedResolverEventList();
            if (LIVE_DATA_MESSAGES_VERBOSE)
            {
                Logging.Logger.InfoFormat("{2} useNewEventList, event count: {0}, Collector StatusCode: {1}", _LiveDataContainer.EventList.Count, _Collector.StatusCode, Name);
                foreach (var ev in _LiveDataContainer.EventList)
                {
                    _Log.Debug(ev.ToString());
                }
            }

            // Base hook called after the transfer and before visibility is decided.
            LoadingContent();

            // A non-success collector with alternate content available has its list emptied, so
            // the empty-list handling here and in UpdateComponents shows the alternate content.
            if (Collector.StatusCode !=     (Int32)LiveData.LiveDataCollector.StatusCodes.Success
                && FindAlternateContentInDeployment())
            {
                _LiveDataContainer.EventList.Clear();
            }

            Deployment = DataHelper.GetDeploymentInfo();

            // Data graphics and background color are shown only when there is at least one event.
            if (_LiveDataContainer.EventList.Count <= 0)
            {
                HideDataGraphics();
                if (LIVE_DATA_MESSAGES_VERBOSE)
                {
                    Logging.Logger.InfoFormat("Hide Data graphics since no events.");
                }
            }
            else
            {
                ShowDataGraphics();
            }

            UpdateComponents(gameTime, updateType);
            // Listeners get the table's current page, or 0 when there is no table screen.
            OnCurrentPageVisibleDataChanged?.Invoke(_TableScreen == null? 0 : _TableScreen.CurrentVisiblePage);
        }

        /// <summary>
        /// Uses the shim when alternate content exists; otherwise ends the content. Failure gives
        /// DoneError; success with data parsed at least once and nothing processing gives
        /// DoneEmptyList; anything else waits for a later call.
        /// </summary>
        private void UseAlternateContent()
        {
            // If we have a shim created then visibility becomes the issue.
            if (_AlternateContentShim == null && FindAlternateContentInDeployment())
            {
                CreateAltContentShim();
            }
            if (_AlternateContentShim != null)
            {
                // The data graphics are hidden only on the switch, so repeated calls while the
                // shim is showing change nothing.
                if (!_AlternateContentShim.Visible)
                {
                    HideDataGraphics();
                    _AlternateContentShim.Visible = true;
                }
            }
            else
            {
                if (Collector.StatusCode != (Int32) LiveData.LiveDataCollector.StatusCodes.Success)
                {
                    SetDone(StatusCodes.DoneError);
                }
                else if (Collector.WasDataParsedOnce() && !Collector.IsNewDataProcessing)
                {
                    SetDone(StatusCodes.DoneEmptyList);
                }
            }
        }

        public void ShowDataGraphics()
        {
            if (_LayoutBackgroundImageComponent != null)
            {
                _LayoutBackgroundImageComponent.Visible = true;
            }

            if (_TitleBand != null)
            {
                _TitleBand.Show();
            }

            if (_FooterBand != null)
            {
                _FooterBand.Show();
            }

            if (_TableScreen != null)
            {
                _TableScreen.Visible = true;
            }

            _ShowBackgroundColor = true;

        }

        private void HideDataGraphics()
        {
            if (_LayoutBackgroundImageComponent != null)
            {
                _LayoutBackgroundImageComponent.Visible = false;
            }

            if (_TitleBand != null)
            {
                _TitleBand.Hide();
            }

            if (_FooterBand != null)
            {
                _FooterBand.Hide();
            }

            if (_TableScreen != null)
            {
                _TableScreen.Visible = false;
            }

            _ShowBackgroundColor = false;
        }

        /// <summary>
        /// Builds a one-item shim at full component size whose URL field is drawn by an image
        /// converter with aspect-to-fill scaling. Depth sits just below this component's value, the
        /// shim starts hidden, and any earlier shim is disposed before the new one replaces it.
        /// </summary>
        private void CreateAltContentShim()
        {
            LiveData.ComponentCreationData data = new LiveData.ComponentCreationData(
                this, this, Panel, 1, 0, 0, Width, Height, LocalTextResolver, true);
            // Set up backup container and add it to the local container
            // Make the URI the serial field so this will do the alternate content
            Int32 height = _StartingHeight;
            Int32 width = _StartingWidth;
            FreeFormFieldData field = new FreeFormFieldData
            {
                Converter = new LiveData.ContentFeedImageTextConverter() {ScaleMode = ImageScaleMode.AspectToFill},
                X = 0,
                Y = 0,
                Width = width,
                Height = height,
                FieldName = "URL",
                TextFormat = null,
            };

            // Looks up how the alternate content is scheduled in the current region; that schedule
            // is used to set up the shim's behaviors.
            ScheduledContent schedAltContent = data.FindScheduledContentInCurrentRegion(_AlternateContent);
            if (_AlternateContentShim != null)
            {
                _AlternateContentShim.Dispose();
            }

            _AlternateContentShim = new LiveData.HybridShim(data, field)
            {
                Visible = false, Depth = (Depth - 0.00001f)
            };

            _AlternateContentShim.AddComponent(this);
            _AlternateContentShim.Initialized = true;
            _AlternateContentShim.UpdateContentFeedInformation(_AlternateContent, null);
            _AlternateContentShim.ConfigureBehaviors(schedAltContent);
        }

        /// <summary>
        /// Passes overrideDoNotIncrement so a manual page step works even when a short page
        /// duration would turn it into a reset; timing restarts afterward.
        /// </summary>
        public void AdvancePage()
        {
            UpdateComponents(_Engine.CurrentGameTime, LiveDataTableScreen.UpdateEventsType.UpdateNextPage, true);
            ResetContentTiming();
        }

        public bool CanAdvancePage()
        {
            // False when no table screen or container exists, or when already on the last visible
            // page.
            return _TableScreen != null && _LiveDataContainer != null && _TableScreen.CurrentVisiblePage < _TableScreen.LastVisiblePage;
        }

        public void RewindPage()
        {
            UpdateComponents(_Engine.CurrentGameTime, LiveDataTableScreen.UpdateEventsType.UpdatePreviousPage, true);
            ResetContentTiming();
        }

        public bool CanRewindPage()
        {
            return _TableScreen != null && _TableScreen.CurrentVisiblePage > 0;
        }

        /// <summary>
        /// Refreshes band text and restarts timing without changing the page.
        /// </summary>
        public void ResetPage()
        {
            _TitleBand?.UpdateEventData(LocalTextResolver);
            _FooterBand?.UpdateEventData(LocalTextResolver);
            ResetContentTiming();
        }

        /// <summary>
        /// Clears the one-time ResetToFirstPage request. A non-success collector with alternate
        /// content, or an empty list with nothing processing, shows the alternate content.
        /// Otherwise any visible shim is torn down and the data shown again before the bands
        /// update. Exceptions are logged, not thrown.
        /// </summary>
        protected virtual void UpdateComponents(GameTime gameTime, LiveDataTableScreen.UpdateEventsType updateType, Boolean overrideDoNotIncrement = false)
        {
            try
            {
                ResetToFirstPage = false;
                // The page timer restarts for page moves and forced duration resets, but not for
                // refreshes of the current page, so new data does not lengthen the running page.
                if (updateType == LiveDataTableScreen.UpdateEventsType.UpdateNextPage || 
                    updateType == LiveDataTableScreen.UpdateEventsType.UpdateCurrentPageResetDuration || 
                    updateType == LiveDataTableScreen.UpdateEventsType.UpdatePreviousPage)
                {
                    ResetPageTimer();
                }
                if (Collector.StatusCode != (Int32)LiveData.LiveDataCollector.StatusCodes.Success && FindAlternateContentInDeployment())
                {
                    UseAlternateContent();
                    return;
                }
                if (_LiveDataContainer.EventList.Count <= 0 && !_Collector.IsNewDataProcessing)
                {
                    UseAlternateContent();
                }
                else
                {
                    // The shim is disposed, not just hidden, so a later failure builds it again
                    // from the deployment.
                    if (_AlternateContentShim != null && _AlternateContentShim.Visible)
                    {
                        _AlternateContentShim.Visible = false;
                        if (_AlternateContentShim != null)
                        {
                            _AlternateContentShim.Dispose();
                            _AlternateContentShim = null;

                        }
                        ShowDataGraphics();
                    }
                    // Without a text resolver (no containers) nothing bound to data can be
                    // updated.
                    if (LocalTextResolver == null)
                    {
                        return;
                    }
                    UpdateComponentsEventList(gameTime, updateType, overrideDoNotIncrement);
                }
            }
            catch (Exception ex)
            {
                if (_Log != null)
                {
                    _Log.Error("Error updating the Live Data components.", ex);
                }
            }
        }

        protected void UpdateComponentsEventList(GameTime gameTime, LiveDataTableScreen.UpdateEventsType updateType, Boolean overrideDoNotIncrement = false)
        {
            if (_TableScreen != null)
            {
                // DoneList and DonePage are ignored while the bands update, unless this is a
                // next-page advance; acceptance is turned back on once the update finishes.
                AcceptDoneIndicators = (updateType == LiveDataTableScreen.UpdateEventsType.UpdateNextPage);
                // check and see if the user asked to auto highlight the bands
                if (!overrideDoNotIncrement && DonotIncrementEvents())
                {
                    // reset the screen to reset the timer and texts.
                    updateType = LiveDataTableScreen.UpdateEventsType.ResetToFirstPage;
                }
                _TableScreen.UpdateBands(gameTime, updateType);
                AcceptDoneIndicators = true;
            }

            if (_TitleBand != null)
            {
                _TitleBand.UpdateEventData(LocalTextResolver);
            }

            if (_FooterBand != null)
            {
                _FooterBand.UpdateEventData(LocalTextResolver);
            }
        }

        protected virtual void ParseLayout()
        {
            // Consumes the layout signal even when there is no layout yet.
            if (this._LayoutChangedEvent != null)
            {
                _LayoutChangedEvent.Reset();
            }

            // Returns without setting _ParsedLayout, so Update keeps waiting for another layout
            // notification.
            if (VisualLayout == null)
            {
                return;
            }

            DisposeLayoutObjects();

            if (LIVE_DATA_MESSAGES_VERBOSE)
            {
                Log.DebugFormat("Parse Layout - " + Name);
            }

            // Clock and event-list layouts build objects; any other layout type is still marked
            // parsed but builds nothing.
            if (VisualLayout is ClockLayout)
            {
                ParseLayoutClock((ClockLayout) VisualLayout);
            }
            else if (VisualLayout is EventListLayout)
            {
                ParseLayoutEventList((EventListLayout) VisualLayout);
            }
            
            _ParsedLayout = true;
        }

        /// <summary>
        /// Builds in order: background color, background image, title band at the top, the item
        /// table, then the footer band at the bottom. Free-form layouts give their own band width;
        /// other layouts use this component's width.
        /// </summary>
        protected void ParseLayoutEventList(EventListLayout eventListLayout)
        {
            Single offsetX = 0f;
            Single offsetY = 0f;

            if (!string.IsNullOrEmpty(eventListLayout.BackColorHtml))
            {
                this._EventListBackgroundHtmlColor = eventListLayout.BackColorHtml;
                this.CalculateBackgroundColor(false);
            }

            if (eventListLayout.Background != null)
            {
                this.CreateLayoutBackgroundImage(eventListLayout.Background, false);

                // The footer height is passed only when the image is the layout-background kind.
                if (this._LayoutBackgroundImageComponent is LayoutBackgroundImageComponent layoutBackgroundImageComponent)
                {
                    layoutBackgroundImageComponent.FooterHeight = eventListLayout.FooterHeight;
                }
            }
            var bandWidth = 0;
            if ( eventListLayout is FreeFormEventListLayout freeFormLayout )
            {
                bandWidth = freeFormLayout.BandWidth;
            }
            else
            {
                bandWidth = this.Width;
            }
            if (eventListLayout.TitleData != null && eventListLayout.TitleData.Any())
            {
                if (_TitleBand != null)
                {
                    _TitleBand.Dispose();
                }
                _TitleBand = CreateBand(eventListLayout.TitleData, offsetX, offsetY, eventListLayout.TitleHeight, bandWidth, "Title Band");
            }

            // Control pad components get no item table.
            if (eventListLayout.ItemData != null && !(this is AlvoNo.LiveData.ControlPadComponent))
            {
                if (eventListLayout is FreeFormEventListLayout)
                {
                    ParseLayoutFreeForm((FreeFormEventListLayout) eventListLayout);
                    // Band pagination time becomes the largest automatic page duration plus 5.
                    // Example: items with 3,000 and 8,000 give 3,005 then 8,005; a later 8,003
                    // leaves 8,005 because it is not larger.
                    BandPaginationTime = 0;
                    foreach (var item in eventListLayout.ItemData)
                    {
                        var fmt = item.Pagination as FreeFormItemPaginationAutomatic;
                        if (fmt != null && BandPaginationTime < fmt.PageDuration)
                        {
                            BandPaginationTime = fmt.PageDuration + 5;
                        }
                    }
                }
                else
                {
                    ParseLayoutGeneralForm(eventListLayout);
                }
            }

            offsetX = 0;
            // The footer band's top edge is the component height minus the footer height.
            offsetY = Height - eventListLayout.FooterHeight;
            if (eventListLayout.FooterData != null && eventListLayout.FooterData.Any())
            {
                _FooterBand = CreateBand(eventListLayout.FooterData, offsetX, offsetY, eventListLayout.FooterHeight, bandWidth, "Footer Band");
            }

            // Band containers remain hidden until the table screen is populated, so hide screens until we show them.
            HideDataGraphics();

        }

        /// <summary>
        /// Expands the URL with a 24-hour expiry; no ticket disposes and clears the image.
        /// normalImage picks the plain image component (clock layouts) over the layout-background
        /// kind (event lists). The image fills the component with Fit scaling at a depth just above
        /// the parent's; on any exception the image is logged, disposed and cleared.
        /// </summary>
        protected void CreateLayoutBackgroundImage(DynamicUrl url, bool normalImage)
        {
            try
            {
                if (url == null || DataHelper == null)
                {
                    return;
                }

                IAssetTicket assetTicket = null;
                var expire = new TimeSpan(24, 0, 0);
                DataHelper.ExpandFile(url, expire.TotalMilliseconds, ref assetTicket, null);
                if (assetTicket == null)
                {
                    if (_LayoutBackgroundImageComponent != null)
                    {
                        _LayoutBackgroundImageComponent.Dispose();
                    }
                    _LayoutBackgroundImageComponent = null;
                    return;
                }

                if (normalImage)
                {
                    _LayoutBackgroundImageComponent = new RENRORIX.Component.ImageComponent(this, ContentMgr, Panel);
                }
                else
                {
                    _LayoutBackgroundImageComponent = new LayoutBackgroundImageComponent(this, ContentMgr, Panel);

                }
                var imagePos = Vector2.Zero;
                _LayoutBackgroundImageComponent.Position = imagePos;
                _LayoutBackgroundImageComponent.ScaleMode = Enum.GetName(typeof (ScaleModeEnum), ScaleModeEnum.Fit);
                _LayoutBackgroundImageComponent.Width = Width;
                _LayoutBackgroundImageComponent.Height = Height;

                if (_LayoutBackgroundImageComponent != null)
                {
                    _LayoutBackgroundImageComponent.Read(assetTicket);
                    _LayoutBackgroundImageComponent.Depth = Parent.Depth + 0.01f;
                    _LayoutBackgroundImageComponent.Initialized = true;
                    _LayoutBackgroundImageComponent.Visible = true;
                }
            }
            catch (Exception e)
            {
                Logging.Logger.Error("problem creating Layout background image", e);
                if (_LayoutBackgroundImageComponent != null)
                {
                    _LayoutBackgroundImageComponent.Dispose();
                }
                _LayoutBackgroundImageComponent = null;
            }
        }

        /// <summary>
        /// Returns null when there is no item data. The items become an array whose length sets the
        /// creation count; the band spans this component's width at the given height and offset,
        /// and the requested size is stored on the band.
        /// </summary>
        protected LiveDataBand CreateBand(IEnumerable<FreeFormItemData> eventListLayout, Single offsetX, Single offsetY, 
            Int32 bandHeight, Int32 bandWidth, String bandName)
        {
            LiveDataBand retBand = null;
            if (eventListLayout != null)
            {
                // Need to turn this into a 1-D array for packaging to the container
                var organizedArray = eventListLayout as FreeFormItemData[] ?? eventListLayout.ToArray();
                LiveData.ComponentCreationData creationData = new LiveData.ComponentCreationData(
                    this,
                    this,
                    Panel,
                    organizedArray.Length,
                    offsetX,
                    offsetY,
                    Width,
                    bandHeight,
                    LocalTextResolver,
                    true);
                
                retBand = new LiveDataBand(bandName, creationData, false)
                {
                    RegularItemData = organizedArray,
                    OriginalBandSize = new Vector2(bandHeight, bandWidth),
                };

                retBand.DepthChanged();
            }
            return retBand;
        }

        /// <summary>
        /// Table height is the starting height less footer, title and title gap, at least 1.
        /// Example: 600 − 50 − (40 + 10) = 500; a larger footer gives 1.
        /// </summary>
        protected void ParseLayoutFreeForm(FreeFormEventListLayout layout)
        {
            var titleHeight = layout.TitleHeight + layout.TitleGapHeight;
            var width = _StartingWidth;
            Int32 height = (_StartingHeight - layout.FooterHeight - titleHeight);
            if (height < 1)
            {
                height = 1;
            }

            CreateItemScreen(width, height, new Vector2(0, titleHeight));
            if (_TableScreen != null)
            {
                _TableScreen.ParseLayoutFreeForm(layout, width, height);
            }
        }

        /// <summary>
        /// Width is reduced by both margins, height by footer, title and gap; no lower bound is
        /// applied here. The table is placed under the title.
        /// </summary>
        protected void ParseLayoutGeneralForm(EventListLayout layout)
        {
            Single titleHeight = layout.TitleHeight + layout.TitleGapHeight;

            // Setup the place holder screen for the component
            Int32 width = _StartingWidth - layout.RightMargin - layout.LeftMargin;
            Int32 height = _StartingHeight - layout.FooterHeight - (Int32)titleHeight;

            CreateItemScreen(width, height, new Vector2(0, titleHeight));

            // Fill the place holder screen with our table formatted data
            LiveDataTableScreen tableScreen = _TableScreen as LiveDataTableScreen;
            if (tableScreen != null)
            {
                tableScreen.ParseLayoutGeneralForm(layout);
            }
        }

        /// <summary>
        /// Builds a table screen only when none exists, so a changed paging style takes effect only
        /// after DisposeLayoutObjects. Transitions are passed only to the non-paging kind, and the
        /// page-change handler is attached after SetupScreen.
        /// </summary>
        protected void CreateItemScreen(Int32 width, Int32 height, Vector2 position)
        {
            if (_TableScreen == null)
            {
                if (_PagingType != EventListContent.PagingType.None)
                {
                    // Setup the regular screen infrastructure        
                    _TableScreen = new LiveDataPagingTableScreen(this, ContentMgr, Name + "_PagingTable", _PagingType,
                        Panel, width, height)
                    {
                        Position = position,
                        LiveDataComponent = this,
                        LiveDataTextResolver = LocalTextResolver,
                        StoreLastScrollPosition = _StoreLastScrollPosition,
                    };
                }
                else
                {
                    _TableScreen = new LiveDataTableScreen(this, ContentMgr, Name + "_Table", Panel, width, height)
                    {
                        Position = position,
                        LiveDataComponent = this,
                        LiveDataTextResolver = LocalTextResolver,
                        TransitionIn = TransitionIn,
                        TransitionOut = TransitionOut,
                        TransitionOutIsCopyOfIn = TransitionOutIsCopyOfIn
                    };
                }
                _TableScreen.SetupScreen();
                _TableScreen.OnCurrentPageChanged += OnTableScreenPageChanged;
            }
        }

        /// <summary>
        /// Clock layouts get background color, a centered image and their items in a zero-height
        /// title band; there is no table screen or footer.
        /// </summary>
        protected void ParseLayoutClock(ClockLayout layout)
        {
            if (!string.IsNullOrEmpty(layout.BackColorHtml))
            {
                this._EventListBackgroundHtmlColor = layout.BackColorHtml;
                this.CalculateBackgroundColor(false);
            }
            if (layout.Background != null)
            {
                CreateLayoutBackgroundImage(layout.Background, true);
                if (_LayoutBackgroundImageComponent != null)
                {
                    _LayoutBackgroundImageComponent.ScaleMode =
                        ScaleModeEnum.Center.ToString();
                }
            }

            if (layout.ItemData != null)
            {
                _TitleBand = CreateBand(layout.ItemData, 0, 0, 0, 1, "Title Band");
            }
        }

        public Boolean ScrollsText { get; set; }

        public IContentItemNotify ItemNotify { get; set; }

        public IScriptHandler ScriptHandler
        {
            get { return _ScriptHandler; }
            set { this._ScriptHandler = value; }
        }

        /// <summary>
        /// On the first call with an engine it marks startup complete and resolves alternate
        /// content once. It returns true, which makes UpdateLiveData stop, while no engine exists
        /// or the collector has no update events yet.
        /// </summary>
        protected virtual Boolean Startup()
        {
            if( _RunStartupState == StartupState.Uninitialized && _Engine != null )
            {
                _RunStartupState = StartupState.Complete;

                FindAlternateContentInDeployment();
            }

            if( _RunStartupState == StartupState.Complete )
            {
                return( _Collector?._UpdatedEvents == null );
            }

            return true;
        }

        /// <summary>
        /// Caches the content once found; while not found it retries the deployment lookup on every
        /// call, and only when the guid is non-empty.
        /// </summary>
        protected Boolean FindAlternateContentInDeployment()
        {
            if (_AlternateContent == null && HaveAlternateContent())
            {
                Deployment = DataHelper.GetDeploymentInfo();
                if (Deployment?.DataModel != null)
                {
                    _AlternateContent = Deployment.DataModel.FindContentByGuid(AlternateContentGuid);
                }
            }
            return _AlternateContent != null;
        }

        /// <summary>
        /// Determine if the guid in the AlternateContentGuid represents definition for alternate content.
        /// </summary>
        /// <returns>true is there is value in AlternateContentGuid.</returns>
        private Boolean HaveAlternateContent()
        {
            return AlternateContentGuid.CompareTo(Guid.Empty) != 0;
        }

        /// <summary>
        /// Check to see if we have a duration and that the effective duration is too small
        /// </summary>
        /// <returns></returns>
        protected Boolean DonotIncrementEvents()
        {
            return EffectivePageDuration < 100;
        }

        /// <summary>
        /// Reading Collector creates the collector if needed; the collector parses the XML as an
        /// EventListLayout and then raises the layout change callback.
        /// </summary>
        public virtual void SetLayoutXml(String xmlData)
        {
            if (Collector != null)
            {
                Collector.SetVisualLayout<EventListLayout>(xmlData);
            }
        }

        /// <summary>
        /// A null animation leaves the previous highlight settings unchanged.
        /// </summary>
        public virtual void SetAnimation(EventListAnimation animation)
        {
            if(animation is not null)
            {
                AutoHightlight = animation.HighlightBands;
                HighlightInterval = animation.HighlightBandsInterval;
                HighlightTimeout = animation.HighlightBandsTimeout;
                InteractivityOnHighlight = animation.HighlightBandsInteractive;
            }
        }

        public virtual void SetDataFormat(String xmlData)
        {
            if (Collector != null)
            {
                Collector.SetDataFormat(xmlData);
            }
        }

        public virtual void SetJoinText(String xmlData)
        {
            if (Collector != null)
            {
                Collector.SetJoins(xmlData);
            }
        }

        /// <summary>
        /// Empty input or a parse exception clears the transition, but a parse that returns null
        /// keeps the previous one.
        /// </summary>
        public virtual void SetInTransition(String xmlData)
        {
            try
            {
                if (!String.IsNullOrEmpty(xmlData))
                {
                    var transitionIn =
                        ZalvatroXmlAttributeParsingHelper<TransitionData>.DeserializeXmlToClass("InTransition", xmlData, Log);
                    if (transitionIn != null)
                    {
                        TransitionIn = transitionIn;
                    }
                }
                else
                {
                    TransitionIn = null;
                }
            }
            catch (Exception)
            {
                TransitionIn = null;
            }
        }

        /// <summary>
        /// Same rules as SetInTransition, reading the OutTransition element.
        /// </summary>
        public virtual void SetOutTransition(String xmlData)
        {
            try
            {
                if (!String.IsNullOrEmpty(xmlData))
                {
                    var transitionOut =
                        ZalvatroXmlAttributeParsingHelper<TransitionData>.DeserializeXmlToClass("OutTransition", xmlData, Log);
                    if (transitionOut != null)
                    {
                        TransitionOut = transitionOut;
                    }
                }
                else
                {
                    TransitionOut = null;
                }
            }
            catch (Exception)
            {
                TransitionOut = null;
            }
        }

        #region Subscribers

        /// <summary>
        /// Subscribes only once, and only when a notify service exists and the DeployMachine
        /// variable can be read. The event name is built from that variable; triggering it locally
        /// makes the next update load deployment info right away.
        /// </summary>
        public void SubscribeToDataModelEvent()
        {
            if (_DataModelUpdateEvent == null && _Engine.RENRORIXSystemEventNotify != null && DataHelper.Variables.TryGet("DeployMachine", out var devicename))
            {
                var eventName = "DSMDataModel_" + devicename;
                
                if (!String.IsNullOrEmpty(eventName))
                {
                    _Engine.RENRORIXSystemEventNotify.Subscribe(eventName, out _DataModelUpdateEvent);
                }
                _DataModelUpdateEvent?.TriggerLocalEvent();
            }

        }

        /// <summary>
        /// The event name is the component name, the same key the collector factory shares
        /// collectors by. Returns null when the local service provider or notifier cannot be
        /// resolved.
        /// </summary>
        private IMCPSystemEvent SubscribeToCollectorUpdateEvent()
        {
            IMCPSystemEvent retValue = null;

            if (_Engine.RENRORIXLocalServiceProvider?.GetService(typeof(IServiceProvider)) is IServiceProvider localProvider)
            {
                if (localProvider.GetService(typeof(IMCPSystemEventNotify)) is IMCPSystemEventNotify notifier)
                {
                    notifier.Subscribe(Name, out retValue);
                    if (LIVE_DATA_MESSAGES_VERBOSE)
                    {
                        Log.DebugFormat($"Live data Receiver, {Name}, is subscribing to event notification from collector.");
                    }
                }
            }

            return retValue;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// An eight-digit hex string is read as packed ARGB. Example: "#80FF0000" gives A 0x80, R
        /// 0xFF, G 0, B 0; the uint to int cast keeps the bits. Other strings go through
        /// ColorConverter, and failure of both yields transparent.
        /// </summary>
        private Color GetColorFromString(String htmlColor)
        {
            var retValue = Color.Transparent;
            var color1 = new System.Drawing.Color();
            var hasDrawingColors = false;
            try
            {
                if (_ColorExpression.IsMatch(htmlColor))
                {
                    if (uint.TryParse(htmlColor.Substring(1), System.Globalization.NumberStyles.HexNumber, null, out var result))
                    {
                        color1 = System.Drawing.Color.FromArgb((int) result);
                        hasDrawingColors = true;
                    }
                }

                if (!String.IsNullOrEmpty(htmlColor) && !hasDrawingColors)
                {
                    var converter = new System.Drawing.ColorConverter();
                    var convertedColor = converter.ConvertFrom(htmlColor);
                    if (convertedColor != null)
                    {
                        color1 = (System.Drawing.Color)convertedColor;
                        hasDrawingColors = true;
                    }
                }

                if (hasDrawingColors)
                {
                    retValue.A = color1.A;
                    retValue.B = color1.B;
                    retValue.G = color1.G;
                    retValue.R = color1.R;
                }
            }
            catch (Exception)
            {
            }

            return retValue;
        }

        /// <summary>
        /// Method will get called by the collector when our visual layout changes, if you want to pass anything down to this method
        /// you need to cast to BaseLevel which is a super class of Eventlist, chart groups, etc.
        /// </summary>
        /// <param name="visualLayout"></param>
        public void VisualLayoutChanged(BaseLevel visualLayout)
        {
            if (_LayoutChangedEvent != null)
            {
                _LayoutChangedEvent.Set();
            }
        }

        #endregion

        #region Done

        /// <summary>
        /// Checks the exact-duration timeout only while not done, not showing alternate content and
        /// already loaded; IsContentLoaded can set done itself through its load timeout.
        /// </summary>
        protected override void CheckDone()
        {
            if (!_Done && UseNormalContentDone() && IsContentLoaded())
            {
                CheckNormalDone();
            }
        }

        /// <summary>
        /// Side effect: while the shim is visible, its done state becomes this component's done
        /// with DoneAlternateContent.
        /// </summary>
        protected Boolean UseNormalContentDone()
        {
            Boolean retValue = true;
            if (_AlternateContentShim != null && _AlternateContentShim.Visible)
            {
                retValue = false;

                if( _AlternateContentShim.Done == true )
                {
                    SetDone(StatusCodes.DoneAlternateContent);
                }
            }
            return retValue;
        }

        /// <summary>
        /// Because of the 500 ms margin the load timeout fires after about 29.5 seconds without
        /// data.
        /// </summary>
        private Boolean IsContentLoaded()
        {
            // if 'PageDurationNotSet' has elapsed and we haven't loaded, we are done, regardless of options.
            if (!LoadedOnce && HasActualContentTimeElapsed(PageDurationNotSet) )
            {
                DoneTimeout();
            }
            return LoadedOnce;
        }

        /// <summary>
        /// Ends by timeout only with ExactDuration set and a valid EffectiveDuration.
        /// </summary>
        protected void CheckNormalDone()
        {
            if (ExactDuration && IsValidEffectiveDuration() && HasExactContentTimeElapsed(EffectiveDuration) )
            {
                SetDone(StatusCodes.DoneTimeout);
            }
        }

        /// <summary>
        /// Only clears done once loaded, so a timeout or error set before the first load stays in
        /// place.
        /// </summary>
        public virtual void ResetDoneFlag()
        {
            if (_LoadedOnce )
            {
                _Done = false;
            }
        }

        /// <summary>
        /// Each gate must hold: done signals accepted, not yet done, loaded, not on alternate
        /// content, and the computed indication is List.
        /// </summary>
        public virtual void DoneList()
        {
            if (AcceptDoneIndicators && !_Done && _LoadedOnce && UseNormalContentDone() && DetermineDoneIndication() == DoneIndicationType.List)
            {
                SetDone(StatusCodes.DoneList);
            }
        }

        public virtual void DonePage()
        {
            if (AcceptDoneIndicators && !_Done && _LoadedOnce && UseNormalContentDone() && DetermineDoneIndication() == DoneIndicationType.Page)
            {
                SetDone(StatusCodes.DonePage);
            }
        }

        /// <summary>
        /// InvalidTime gives List. An invalid EffectiveDuration or ExactDuration gives Time. Reason
        /// Page gives Page once EffectiveDuration has elapsed, else Time. Reason Duration gives
        /// List. Example: 60,000 ms content with 45,000 ms elapsed gives Time; past about 59,500 ms
        /// it gives Page.
        /// </summary>
        private DoneIndicationType DetermineDoneIndication()
        {
            DoneIndicationType retType;
            if (_PageDurationReason == PageDurationReason.InvalidTime)
            {
                retType = DoneIndicationType.List;
            }
            else if (!IsValidEffectiveDuration())
            {
                retType = DoneIndicationType.Time;
            }
            else if (ExactDuration)
            {
                retType = DoneIndicationType.Time;
            }
            else if (_PageDurationReason == PageDurationReason.Page)
            {
                if (HasActualContentTimeElapsed(EffectiveDuration))
                {
                    retType = DoneIndicationType.Page;
                }
                else // we haven't paginated the current page enough
                {
                    retType = DoneIndicationType.Time;
                }
            }
            else
            {
                retType = DoneIndicationType.List;
            }
            return retType;
        }

        protected virtual void DoneTimeout()
        {
            SetDone(StatusCodes.DoneTimeout);
        }

        /// <summary>
        /// Set the done flag to 'true' and update the status code based on the recieved code.
        /// </summary>
        /// <param name="code"></param>
        protected void SetDone(StatusCodes code)
        {
            // Table updating pauses only on the transition into done, and only if Done was read as
            // false since the last timing reset.
            if (!_Done && _PauseOnNextDone && _TableScreen != null)
            {
                _TableScreen.PauseUpdating = true;
            }

            _Done = true;
            StatusCode = (Int32) code;
        }

        /// <summary>
        /// Setting done enables or disables updating of the page.  If we have hit the done indicator we
        /// want to pause until it gets reset
        /// </summary>
        public override Boolean Done
        {
            // Reading Done while it is false arms the pause, so the first SetDone after such a
            // read freezes the table screen.
            get
            {
                Boolean retValue = base.Done;
                if (retValue == false)
                {
                    _PauseOnNextDone = true;
                }
                return retValue;
            }
        }

        /// <summary>
        /// Check whether the given duration has elapsed, allowing for a margin of error.
        /// </summary>
        /// <param name="compareDuration"></param>
        /// <returns></returns>
        protected override Boolean HasActualContentTimeElapsed( Double compareDuration )
        {
            // Example: 29,600 ms since content start plus 500 ms is 30,100, greater than 30,000,
            // so true.
            TimeSpan timePassed = _Engine.CurrentGameTime.TotalGameTime - _ActualContentStartTime;
            timePassed = timePassed.Add( _MarginOfError );
            return( timePassed.TotalMilliseconds > compareDuration );
        }

        #endregion Done

        /// <summary>
        /// Reset everything to the beginning of the component
        /// </summary>
        public override void ResetContentTiming()
        {

            // Disarms the pause, restarts table updating and resets the shim's timing before the
            // base reset.
            _PauseOnNextDone = false;
            if (_TableScreen != null)
            {
                _TableScreen.PauseUpdating = false;
            }

            if (_AlternateContentShim != null)
            {
                _AlternateContentShim.ResetContentTiming();
            }

            base.ResetContentTiming();
        }

        /// <summary>
        /// Sets the arguments for the receiver to parse and react to.
        /// </summary>
        /// <param name="argumentList"></param>
        public virtual void SetArgumentString(String argumentList)
        {
            // Deserializes a JSON object of key/value strings; a failing key is logged and the
            // remaining keys are still applied.
            try
            {
                IDictionary<String, String> arguments = new Dictionary<String, String>();
                JsonDictionarySerializer.Deserialize(argumentList, arguments);
                if (arguments != null && arguments.Any())
                {
                    foreach (var itr in arguments)
                    {
                        try
                        {
                            ProcessArgument(itr.Key, itr.Value);
                        }
                        catch (Exception e)
                        {
                            Log.Error( $"Argument parsing exception for key = {itr.Key}, Value = {itr.Value}.", e );
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Parsing Item parameters failed.", e );
            }
        }

        /// <summary>
        /// Restarts the exact-duration start, the content start time and the page timer, so a
        /// filter, sort or distinct change restarts every countdown.
        /// </summary>
        public void ResetDurationsDueToInteraction()
        {
            ResetExactDurationStartTime();
            _ActualContentStartTime = _Engine.CurrentGameTime.TotalGameTime;
            ResetPageTimer();
        }

        public void ResetPageTimer()
        {
            // Builds a new GameTime from the engine's current values rather than keeping the
            // engine's object, so the stored time is a snapshot.
            _LastChangeDataTime = new GameTime( new TimeSpan( _Engine.CurrentGameTime.TotalGameTime.Ticks ), new TimeSpan(_Engine.CurrentGameTime.ElapsedGameTime.Ticks), _Engine.CurrentGameTime.IsRunningSlowly );
        }

        private void ProcessArgument(String key, String valueData)
        {
            // Keys are matched case-insensitively through ToUpper. Filter, sort and distinct go to
            // the collector and reset the timers; any other key goes to the panel.
            switch (key.ToUpper())
            {
                case "FILTER":
                    if (Collector != null)
                    {
                        ResetDurationsDueToInteraction();
                        Collector.FilterData = valueData;
                        return;
                    }
                    break;
                case "SORT":
                    if (Collector != null)
                    {
                        ResetDurationsDueToInteraction();
                        Collector.SortData = valueData;
                        return;
                    }
                    break;
                case "DISTINCT":
                    if (Collector != null)
                    {
                        ResetDurationsDueToInteraction();
                        Collector.DistinctData = valueData;
                        return;
                    }
                    break;
                default:
                    Panel?.SetArgument(key, valueData);
                    break;
            }
        }

        public void SetArgumentFromScript( String key, String valueData )
        {
            ProcessArgument( key, valueData );
        }

        public void HighlightRowsFromScript(String[] args)
        {
            _TableScreen?.HighlightRowsFromScript(args);
        }

        public void SetPagingStyle(String valueData)
        {
            // Names must match exactly and case-sensitively; unknown names give None. The style is
            // read only when CreateItemScreen builds a table screen.
            switch (valueData)
            {
                case "None":
                    _PagingType = EventListContent.PagingType.None;
                    break;
                case "Horizontal":
                    _PagingType = EventListContent.PagingType.Horizontal;
                    break;
                case "HorizontalContinuous":
                    _PagingType = EventListContent.PagingType.HorizontalContinuous;
                    break;
                case "Vertical":
                    _PagingType = EventListContent.PagingType.Vertical;
                    break;
                case "VerticalContinuous":
                    _PagingType = EventListContent.PagingType.VerticalContinuous;
                    break;
                default:
                    _PagingType = EventListContent.PagingType.None;
                    break;
            }
        }

        /// <summary>
        /// Reading Collector here creates the collector on first use.
        /// </summary>
        public void SetFileName(String filenameAttr)
        {
            Collector.SetDataFile(filenameAttr);            
        }

        public void SetDataFile(DynamicUrl dataFile, double updateInterval)
        {
            Collector.SetDataFile(dataFile, updateInterval);
        }

        public override Boolean IsStarted
        {
            // Counts as started once data has loaded or an alternate content shim exists.
            get { return LoadedOnce || _AlternateContentShim != null; }
        }

        public override void ResetContent()
        {
            if (LIVE_DATA_MESSAGES_VERBOSE)
            {
                _Log.Info("LiveData Receiver Component Reset content");
            }
            // Queues a jump to the first page, clears collector filter and sort, restarts the page
            // timer and skips the next live-data update before resetting the table, the shim and
            // the base.
            ResetToFirstPage = true;
            ResetFilterSortIfAny();
            ResetPageTimer();
            ResetContentSkipNextUpdate = true;
            _TableScreen?.ResetItemContent();
            _AlternateContentShim?.ResetContent();
            base.ResetContent();

        }

        /// <summary>
        /// The table screen gets the command when it exists. Otherwise the title band gets it
        /// without the band list, which is the case for clock layouts; returns false only when
        /// neither exists or the table screen declines.
        /// </summary>
        public bool PassMediaCommandToFieldInBands( String label, MediaCommands command, Object data, Int32[] bands )
        {
            Boolean fieldWasSent = false;
            if (_TableScreen != null)
            {
                fieldWasSent = _TableScreen.PassMediaCommandToBands( label, command, data, bands );
            }
            else if( _TitleBand != null )
            {
                _TitleBand.PassMediaCommandToField( label, command, data );
                fieldWasSent = true;
            }

            return fieldWasSent;
        }

        private void GetDebugVerbosity()
        {
            // Set before reading the preference so a failure is not retried; a missing preference
            // reads as the false string.
            _DebugVerbosityRetrieved = true;
            var prefs = GlobalServiceContainer.GetService<ISharedPreferences>();
            try
            {
                if (Boolean.TryParse(prefs?.GetString("_LIVE_DATA_MESSAGES_VERBOSE", Boolean.FalseString), out var verbosity))
                {
                    LIVE_DATA_MESSAGES_VERBOSE = verbosity;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Passes the reset on to the collector and every owned visual part before the base.
        /// </summary>
        public override void SignalTicketOfItemReset()
        {
            _Collector?.SignalItemReset();
            _AlternateContentShim?.SignalTicketOfItemReset();
            _LayoutBackgroundImageComponent?.SignalTicketOfItemReset();
            _TitleBand?.SignalTicketOfItemReset();
            _FooterBand?.SignalTicketOfItemReset();
            _TableScreen?.SignalTicketOfItemReset();
            base.SignalTicketOfItemReset();
        }

        #region ISeekableContent implementation

        public bool SeekFromScript(ISeekEventArgs args)
        {
            var seekHappened = false;
            // Returns true whenever the table, container, list and arguments exist, even for
            // operations that do nothing.
            if (_TableScreen != null && _LiveDataContainer != null && _LiveDataContainer.EventList != null && args != null)
            {
                seekHappened = true;
                switch (args.Operation)
                {
                    case SeekOperation.SeekByField:
                        SeekFieldNameValuePairs(args.FieldNameValuePairs);
                        break;

                    case SeekOperation.MoveFirst:
                        _TableScreen.ChangePageTo(0);
                        break;

                    case SeekOperation.MoveLast:
                        _TableScreen.ChangePageTo(_TableScreen.LastVisiblePage);
                        break;

                    case SeekOperation.MoveNext:
                        _TableScreen.ChangePageBy(1, args.CanWrap);
                        break;

                    case SeekOperation.MovePrevious:
                        _TableScreen.ChangePageBy(-1, args.CanWrap);
                        break;

                    case SeekOperation.MoveToPosition:
                        _TableScreen.ChangePageTo(args.PageNumber);
                        break;

                    default:
                        break;
                }
            }
            return seekHappened;
        }

        /// <summary>
        /// Moves to the first event whose every given field equals the event's localized value,
        /// ignoring case under the current culture; a null event value never matches. An empty
        /// dictionary matches the first event. With no match the table goes back to page 0.
        /// </summary>
        private void SeekFieldNameValuePairs(IDictionary<string, string> fieldNameValuePairs)
        {
            if (_LiveDataContainer != null && _LiveDataContainer.EventList != null)
            {
                var eventFound = false;
                var eventIndex = -1;
                for (var i = 0; i < _LiveDataContainer.EventList.Count; i++)
                {
                    var ev = _LiveDataContainer.EventList[i];
                    var eventMatch = true;
                    foreach (var key in fieldNameValuePairs.Keys)
                    {
                        var fieldValue = fieldNameValuePairs[key];
                        var eventValue = ev.ValueI18n(key, _LiveDataContainer.Context);
                        eventMatch &= eventValue != null && string.Equals(fieldValue, eventValue, StringComparison.CurrentCultureIgnoreCase);
                        if (!eventMatch)
                        {
                            break;
                        }
                    }

                    if (eventMatch)
                    {
                        eventFound = true;
                        eventIndex = i;
                        break;
                    }
                }

                if (eventFound)
                {
                    _TableScreen.ChangePositionToEventIndex(eventIndex);
                }
                else
                {
                    // Go to first if event not found.
                    _TableScreen.ChangePageTo(0);
                }
            }
        }

        #endregion ISeekableContent implementation
    }
}
