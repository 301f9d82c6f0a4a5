/*
 * Gathers event data for a layout on its own background thread and hands the result to listeners.
 * Callers stage new values (data file, data format, joins, sort, filter, distinct, visual layout)
 * into temporary slots under _TempSourceLock and raise _UpdateTempInformation. ComponentUpdate
 * then promotes that flag to _UpdateSourceInformation, which the thread waits on along with
 * shutdown, item reset and data-change handles. The thread applies staged values in
 * UpdateSourceInfo, rebuilds the asset ticket, format, joins and parser as needed, and reparses in
 * ParseData, also at every UTC minute boundary. Results and a status code land in
 * _NewEventContainer; the update event fires only at the end of each loop pass, and Dispose stops
 * the thread before releasing everything else.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ContentManager.DataModel;
using System.Xml;
using System.IO;
using System.Xml.XPath;
using ZalvaTro.Download;
using CommonShared;
using RENRORIX.Contracts;
using Common.Engine;
using Common.Component.Labeling;
using RENRORIX.RENRORIXDownload;


namespace AlvoNo.LiveData
{
    /// <summary>
    /// Keeps track of LiveDataContainers
    /// </summary>
    public class LiveDataCollector : IDisposable
{
	#region CommonMembers
    /// <summary>
    /// The four fixed handles fill indices 0 to 3 of _WaitHandles: collector shutdown, application
    /// exit, source update and item reset. Any index from 4 up is a data-related handle that leads
    /// to ProcessNewData. Adding a fixed slot means changing this count, CreateHandleCollection and
    /// the switch in ParseThreadFunc together.
    /// </summary>
    private const int FirstFileHandle = 4;

        /// <summary>
        /// Collector status values: Success when the data was read, Empty when no data could be read.
        /// </summary>
        public enum StatusCodes
        {
            /// <summary>
            /// Values come from the parser's own constants, so a status taken from
            /// _DataReader.StatusCode can be compared directly with these after an int cast.
            /// </summary>
            Success = LiveDataParser.DataSuccess,
            Empty = LiveDataParser.DataReadError
        }
        /// <summary>
        /// Signature of VisualLayoutChangeNotify, which is called whenever VisualLayout is assigned
        /// or an unchanged layout is re-announced.
        /// </summary>
        public delegate void VisualLayoutChanged(BaseLevel layout);
        public string Name { get; set;}
        /// <summary>
        /// Subscribed under the collector's Name when it is built. HandleDelayedTrigger fires it
        /// both as a system event and as a local event to announce new events or a new status.
        /// DisposeEvents sets it to null, after which SignalEventUpdate no longer schedules
        /// triggers.
        /// </summary>
        public RENRORIX.Contracts.IMCPSystemEvent _UpdatedEvents = null;

        /// <summary>
        /// Handle 0 of the wait array. Shutdown sets it, and so does the thread when the
        /// application exit event arrives. ParseData, DetermineDisplayData and
        /// DetermineDisplayReshuffleData poll it with WaitOne(0) to skip work once shutdown has
        /// begun.
        /// </summary>
        protected ManualResetEvent _ShutdownEvent = null;
        /// <summary>
        /// Set by TriggerTempDataChange whenever something is staged. The thread never waits on it;
        /// only ComponentUpdate reads it and converts it into _UpdateSourceInformation, so staged
        /// data stays unapplied until the owner calls ComponentUpdate.
        /// </summary>
        public ManualResetEvent _UpdateTempInformation = null;
        /// <summary>
        /// Handle 2 of the wait array; when signaled the thread runs UpdateSourceInfo, which resets
        /// it inside the lock after taking its snapshot.
        /// </summary>
        public ManualResetEvent _UpdateSourceInformation = null;
        /// <summary>
        /// Handle 3 of the wait array; SignalItemReset sets it and the thread resets it before
        /// forwarding the reset to the ticket, format and joins.
        /// </summary>
        public ManualResetEvent _ItemResetEvent = null;

        /// <summary>
        /// Holds the events last produced for listeners. It is written by both
        /// SetEventListAndStatus overloads and read by TransferEvents, HasEvents and the StatusCode
        /// setter, all under _TempSourceLock.
        /// </summary>
        private readonly LiveDataContainer _NewEventContainer = new LiveDataContainer(null);  //Target update container

        /// <summary>
        /// Becomes true the first time a trigger is scheduled; NewListener re-announces data only
        /// after that, so a new listener is not woken before any result exists.
        /// </summary>
        protected bool _UpdatedEventsOnce = false;


        /// <summary>
        /// Created once by StartParsingThread and cleared by DisposeThread.
        /// </summary>
        private System.Threading.Thread    _ParsingThread = null;
        /// <summary>
        /// Rebuilt by CreateHandleCollection whenever _RecreateHandleCollection is set; positions
        /// below FirstFileHandle have fixed meanings.
        /// </summary>
        private WaitHandle[]               _WaitHandles = null;
        
        /// <summary>
        /// Subscribed lazily by GetAppShutdownEvent and kept for the collector's lifetime so the
        /// subscription is made only once.
        /// </summary>
        private RENRORIX.Contracts.IMCPSystemEvent _AppShutdownEvent = null;

        protected bool                     _Shutdown   = false;
        protected IServiceProvider         _LocalServiceContainer = null;
        /// <summary>
        /// ParseData rebuilds this parser whenever the data files are marked unparsed or no parser
        /// exists; format changes and Dispose dispose it.
        /// </summary>
        private LiveDataParser             _DataReader = null;
        /// <summary>
        /// Each new parser gets a new resolver; its Container receives the parsed event list that
        /// FetchEventList hands to listeners.
        /// </summary>
        private ITextResolver              _TextResolver = null;

        /// <summary>
        /// False means the next ParseData must build a new parser. The ticket, format and join
        /// setters clear it, and so do signaled asset or join handles. ParseData sets it after
        /// building a parser, and the minute-flip timeout sets it so that a timeout reprocesses
        /// records with the existing parser instead of rebuilding it.
        /// </summary>
        private bool                       _DataFilesParsed = false;
        /// <summary>
        /// Set together with _DataFilesParsed when a parser is built and reported by
        /// WasDataParsedOnce; a data format change clears it again.
        /// </summary>
        private bool                       _DataFilesParsedOnce = false;
        /// <summary>
        /// Checked at the top of each loop pass so the wait array is rebuilt before the next wait;
        /// starts true so the first pass always builds it.
        /// </summary>
        private bool                       _RecreateHandleCollection = true;
    

        /// <summary>
        /// Optional callback, invoked outside the lock with the new or re-announced layout.
        /// </summary>
        public VisualLayoutChanged  VisualLayoutChangeNotify = null;
        /// <summary>
        /// Guards the staged values, the status code, the event container and the write of
        /// _VisualLayout. It is held only briefly, so setters on other threads never wait on
        /// parsing.
        /// </summary>
        private readonly Object     _TempSourceLock = new Object();
        /// <summary>
        /// Null means no new layout was staged. UpdateSourceInfo takes the value and clears it, so
        /// each staged layout is applied once.
        /// </summary>
        internal StorageVisualLayout _TempVisualLayoutData = null;
        /// <summary>
        /// XML of the layout last applied; ParseVisualLayout compares against it to skip
        /// deserializing identical XML.
        /// </summary>
        protected string            _VisualLayoutXml = null;
        protected BaseLevel         _VisualLayout = null;

        /// <summary>
        /// The first assignment is stored as is; later assignments are merged into this instance
        /// through UpdatingItem (see the DataHelper property).
        /// </summary>
        private IExpandingDataHelper _DataHelper = null;
        /// <summary>
        /// Created lazily from the layout's CursorProperties. When present, FetchEventList pages
        /// through the data with the cursor instead of handing over the whole container.
        /// </summary>
        private LiveDataCursor    _DataCursor = null;

        /// <summary>
        /// Last values read from the label's DataFormatType and XMLDataFormatXPath variables; both
        /// go back to empty when no label or helper is available.
        /// </summary>
        private string _LastKnownLabelFormat = String.Empty;
        private string _LastKnownLabelXPath  = String.Empty;
        /// <summary>
        /// Set through SetNewCollectorLabel and read when label variables are looked up under the
        /// label's prefix.
        /// </summary>
        private string _LabelName = null;
        /// <summary>
        /// Guards the label name, the last known label values and _NeedToRecalculateDataFormat,
        /// which are shared between the setter thread and the parsing thread.
        /// </summary>
        private Object                     _LabelInformationLock = new Object();
        /// <summary>
        /// Set when a label value changes and consumed exactly once by UpdateDataFormat, which then
        /// rebuilds the source format even if the format XML is unchanged.
        /// </summary>
        private bool                       _NeedToRecalculateDataFormat = false;

        /// <summary>
        /// Written in ParseData only when the format needs files; SignalEventUpdate uses it to
        /// decide whether the processing flag may be cleared.
        /// </summary>
        protected bool                     _HaveAllFiles = false;
        /// <summary>
        /// Wait handles registered by the joins; stays null when no join returns a handle, and is
        /// placed first among the data handles.
        /// </summary>
        private WaitHandle[]               _JoinHandles = null;


        #region LastKnownFormats
        /// <summary>
        /// Keys compared with the label's DataFormatType value in CreateProperSourceDataFormat; any
        /// other value falls back to the format described by the XML.
        /// </summary>
        private const string XmlDataFormat = "xml";
        private const string CsvDataFormat = "csv";
        private const string RssDataFormat = "rss";
        private const string JsonDataFormat = "json";
        #endregion

        /// <summary>
        /// Each wrapper moves through stages: a setter writes the temp XML, UpdateSourceInfo moves
        /// temp to transfer under the lock, and the matching Update method finalizes the transfer
        /// into the last processed data and builds Item.
        /// </summary>
        protected LDCDataWrapper<BooleanValue> _ExternalFilter = new LDCDataWrapper<BooleanValue>();
        protected LDCDataWrapper<IEnumerable<EventListSortRule>> _Sort = new LDCDataWrapper<IEnumerable<EventListSortRule>>();
        protected LDCDataWrapper<IEnumerable<string>> _Distinct = new LDCDataWrapper<IEnumerable<string>>();

        /// <summary>
        /// The format and joins wrappers follow the same staging as the settings above, but their
        /// Item is built by UpdateDataFormat and UpdateJoins.
        /// </summary>
        protected LDCDataWrapper<DataFormatWrapper>    _DataFormat = new LDCDataWrapper<DataFormatWrapper>();
        protected LDCDataWrapper<LiveDataJoin[]>       _DataJoins = new LDCDataWrapper<LiveDataJoin[]>();
        

        /// <summary>
        /// Name must be assigned before InitializeEvents, because the update event is subscribed
        /// under it. The background thread does not run until StartParsingThread is called.
        /// </summary>
        public LiveDataCollector(string name, IServiceProvider localServiceProvider)
        {
            this.Name = name;
            _LocalServiceContainer = localServiceProvider;
            this.InitializeEvents();
        }

		/// <summary>
		/// Get the event container
		/// </summary>
        protected LiveDataContainer NewEventContainer
        {
            // Returns the live container itself, so callers must hold _TempSourceLock while using
            // it.
            get { return _NewEventContainer; }
        }

        protected int _StatusCode = 0;

        /// <summary>
        /// Assigning a status discards any pending events, so an update is announced when either
        /// the value changes or events were waiting. For example, setting Success while Success is
        /// already set and three events are pending clears them and triggers; with no pending
        /// events it triggers nothing.
        /// </summary>
        public int StatusCode
        {
            set
            {                
                bool TriggerEvent;
                lock (_TempSourceLock)
                {
                    TriggerEvent = ((this._StatusCode != value)||(((this._NewEventContainer.EventList != null)&&(this._NewEventContainer.EventList.Any()))));
                    this._StatusCode = value;
                    if (_NewEventContainer.EventList != null)
                    {
                        this._NewEventContainer.EventList.Clear();  //some issues currently if the EventList isn't cleared
                    }
				}
                if (TriggerEvent)
                {
                    this.SignalEventUpdate();
                }
            }
            get 
            {
                lock (_TempSourceLock)
                {
                    return this._StatusCode; 
                }
            }
        }
        
        /// <summary>
        /// True only when the container has a non-null, non-empty list, read under the same lock
        /// the writers use.
        /// </summary>
        public bool HasEvents
        {
            get 
            {
                //StatusCode sets to zero if events delivered
                bool returnResult = false;
                lock (_TempSourceLock)
                {
                    if (this._NewEventContainer.EventList != null)
                    {
                        returnResult = this._NewEventContainer.EventList.Any();
                    }
                }
                return returnResult;
            }
        }

        /// <summary>
        /// Used by TimeUntilNextMinute to turn the current second and millisecond into the wait
        /// until the next minute boundary.
        /// </summary>
        private const double MilliSecondsPerMinute = 60000;
        /// <summary>
        /// Set by TriggerTempDataChange as soon as anything is staged. SignalEventUpdate clears it
        /// once all files are present or the status is not Success; Dispose and a failed thread
        /// also clear it.
        /// </summary>
        private bool _IsNewDataProcessing = false;

        /// <summary>
        /// Moves the container's events into _NewEventContainer. A null container keeps the
        /// previous events but still updates the status and schedules a notification.
        /// </summary>
        protected void SetEventListAndStatus(LiveDataContainer container, int status)
        {
            lock (_TempSourceLock)
            {
                if (container != null)
                {
                    _NewEventContainer.TransferEventData(container);
                }
                _StatusCode = status;
            }

            //Default to true because we're going to reuse previous data
            SignalEventUpdate();
        }

        /// <summary>
        /// Replaces the list reference directly; used for the page of events returned by the
        /// cursor.
        /// </summary>
        protected void SetEventListAndStatus(List<Event> evList, int status)
        {
            lock (_TempSourceLock)
            {
                _NewEventContainer.EventList = evList;
                _StatusCode = status;
            }
            //Default to true because we're going to reuse previous data
            SignalEventUpdate();
        }

        
        /// <summary>
        /// Copies the collected events into the caller's container under the lock, so the parsing
        /// thread cannot replace the list mid-transfer.
        /// </summary>
        public void TransferEvents(LiveDataContainer container)
        {
            lock (_TempSourceLock)
            {
                container.TransferEventData(NewEventContainer);
            }
        }

		/// <summary>
		/// Create signaling events
		/// </summary>
        private void InitializeEvents()
        {
            //Create Events
            _ShutdownEvent = new ManualResetEvent(false);

            
            // Either subscription can come back null when the service provider lacks the notify
            // service; with a null update event no notifications are ever scheduled.
            _UpdatedEvents = SubscribeToCollectorUpdateEvent();
            _UpdateSourceInformation = new ManualResetEvent(false);
            _UpdateTempInformation = new ManualResetEvent(false);

            _ItemResetEvent = new ManualResetEvent(false);
        }

		/// <summary>
		/// Starts up the internal thread for update processing
		/// </summary>
        public void StartParsingThread()
        {
            // Only one thread is started while _ParsingThread is set; repeated calls do nothing.
            if (_ParsingThread == null)
            {
                _ParsingThread = new System.Threading.Thread(ParsingThreadStart);
                _ParsingThread.Name = "LiveData Update Thread";
                _ParsingThread.Start(this);
            }
        }

        /// <summary>
        /// Static thread entry: the collector arrives as the untyped start argument and is cast
        /// back before running the loop.
        /// </summary>
        public static void ParsingThreadStart(Object component)
        {
            ((LiveDataCollector)component).ParseThreadFunc();
        }

        private bool _DelayTrigger = false;

        /// <summary>
        /// Loops until _Shutdown is set. Each pass optionally rebuilds the wait array, waits for a
        /// handle or the next minute boundary, handles what arrived and then fires any notification
        /// that was scheduled during the pass.
        /// </summary>
        protected void ParseThreadFunc()
        {
            // Forces the wait array to be built on the first pass, since handle sources may have
            // changed before the thread started.
            _RecreateHandleCollection = true;
            try
            {
                while (!_Shutdown)
                {
                    if (_RecreateHandleCollection)
                    {
                        _RecreateHandleCollection = false;
                        CreateHandleCollection();
                    }
                    // Example: at 12:00:45.300 UTC the timeout is 60000 - 45300 = 14700 ms, so a
                    // parse happens right at 12:01:00 even if no handle is signaled.
                    int msUntilMinuteFlip=TimeUntilNextMinute();
                    // Returns the index of a signaled handle or WaitHandle.WaitTimeout; the fixed
                    // handles sit at the low indices.
                    int signaledHandle = MiscUtilityFunctions.WaitHandle_WaitAny(_WaitHandles, msUntilMinuteFlip);
                    switch (signaledHandle)
                    {
                        case 0:  // first handle is the Shutdown- might have to change this if we want to add ManualResetEvents on top of that.
                            _Shutdown = true;
                            break;
                        case 1: //App won't shutdown until all plugins are out of with this thread.
                            // Setting the collector's own shutdown event also makes the WaitOne(0)
                            // checks in the parse methods see the shutdown.
                            _ShutdownEvent.Set();
                            _Shutdown = true;
                            break;
                        case 2:
                            this.UpdateSourceInfo();
                            break;
                        case 3:
                            // Resetting before ItemReset means a new reset request that arrives
                            // while the current one is forwarded stays signaled for the next pass.
                            _ItemResetEvent?.Reset();
                            ItemReset();
                            break;
                        case WaitHandle.WaitTimeout:
                            _DataFilesParsed = true;  //minute flip
                            // Because _DataFilesParsed was just set, ParseData keeps the existing
                            // parser and only reapplies settings and reprocesses records, unless
                            // no parser exists yet.
                            ParseData();
                            break;
                        default:
                            // Indices from FirstFileHandle to the end are data handles; any other
                            // value ends the loop.
                            if ((signaledHandle >= FirstFileHandle) && (signaledHandle < _WaitHandles.Length))
                            {
                                ProcessNewData();
                            }
                            else
                            {
                                _Shutdown = true;
                            }
                            break;
                    }
                    // Runs after the work of the pass, so listeners are woken only once the data
                    // they will read is already stored.
                    HandleDelayedTrigger();
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop for good. The status becomes Empty, which schedules a
                // notification, and the trigger is fired at once because no further pass will do
                // it.
                Logging.Logger.Error("Live Data Parsing thread had and exception and exiting the thread.", ex);
                this._IsNewDataProcessing = false;
                this.StatusCode = (int)StatusCodes.Empty;
                HandleDelayedTrigger();
            }
        }

        /// <summary>
        /// Result ranges from 1 to 60000 ms, measured on UTC time.
        /// </summary>
        private int TimeUntilNextMinute()
        {
            var time = DateTime.UtcNow;
            return (int)(MilliSecondsPerMinute - (time.Second*1000 + time.Millisecond));
        }

        /// <summary>
        /// Data handles are added in a fixed order: join handles, data file variable events, label
        /// variable events, parser filter events, the asset update event (skipped if already
        /// present), then the format's handles. They follow the four fixed handles. On any
        /// exception the array falls back to the four fixed handles, so shutdown, source updates
        /// and item resets still work.
        /// </summary>
        private void CreateHandleCollection()
        {
            try{
                List<WaitHandle> allHandles = new List<WaitHandle>();
                if (_JoinHandles != null)
                {
                    if (_JoinHandles.Any())
                    {
                        allHandles.AddRange(_JoinHandles);
                    }
                }

                AddEvtCollectionToArray(_DataVarEventCollection, allHandles);
                AddEvtCollectionToArray(_LabelVarEventCollection, allHandles);
                if (_DataReader?.FilterEvents != null)
                {
                    AddEvtCollectionToArray(_DataReader.FilterEvents, allHandles);
                }
                // The asset update event is added only if no other collection already contributed
                // the same handle.
                if (( DataAssetTicket?.AssetUpdatEvent?.Event != null)&&(!allHandles.Contains(DataAssetTicket.AssetUpdatEvent.Event)))
                {
                    allHandles.Add(DataAssetTicket.AssetUpdatEvent.Event);
                }
                if (SourceDataFormat != null)
                {
                    WaitHandle[] formatHandles = SourceDataFormat.HandleList;
                    if (formatHandles != null)
                    {
                        if (formatHandles.Any())
                        {
                            allHandles.AddRange(formatHandles);
                        }
                    }
                }
                
                // Sized for the four fixed handles plus every collected handle; the order of the
                // assignments below must match the switch in ParseThreadFunc.
                _WaitHandles = new WaitHandle[FirstFileHandle+allHandles.Count()];
                int i = 0;

                _WaitHandles[(i++)] = _ShutdownEvent;
                _WaitHandles[(i++)] = GetAppShutdownEvent();
                _WaitHandles[(i++)] = _UpdateSourceInformation;
                _WaitHandles[(i++)] = _ItemResetEvent;
                foreach(var handle in allHandles)
                {
                   _WaitHandles[i++]=handle;
                }
            }
            catch(Exception ex)
            {
                Logging.Logger.Error("Exception creating handle list in LiveData Collector.",ex);
                _WaitHandles = new WaitHandle[] {_ShutdownEvent, GetAppShutdownEvent(), _UpdateSourceInformation,_ItemResetEvent };
            }
        }

        /// <summary>
        /// Appends each event's handle; a null collection or null event list adds nothing, and
        /// duplicates are not filtered here.
        /// </summary>
        private static void AddEvtCollectionToArray(IMCPSystemEventCollection evtCollection, List<WaitHandle> handleList)
        {
            if (evtCollection?.Events != null)
            {
                if (evtCollection.Events.Any())
                {
                    foreach (var evt in evtCollection.Events)
                    {
                        handleList.Add(evt.Event);
                    }
                }
            }
        }

        /// <summary>
        /// Read without a lock; it reports whether staged data is still waiting to produce a
        /// result.
        /// </summary>
        public bool IsNewDataProcessing
        {
            get
            {
                return _IsNewDataProcessing;
            }
        }
        
        private bool _ResetDisplayEventList = false;
        /// <summary>
        /// Read-and-clear: returns true once after a sort, filter or distinct change or a cursor
        /// fetch, then false until something sets it again.
        /// </summary>
        public bool ResetDisplayEventList()
        {
            var retVal=_ResetDisplayEventList;
            _ResetDisplayEventList = false;
            return retVal;
        }

        /// <summary>
        /// Applies everything staged since the last update, on the parsing thread. The order
        /// matters: label values feed the format rebuild, the format decides whether files are
        /// needed for the ticket rebuild, and layout, joins and the external settings follow.
        /// </summary>
        private void UpdateSourceInfo()
        {
            StorageVisualLayout visualLayout = null; //null is different than data not set.
            String lastFileName =null;
            DynamicUrl lastFileNameSource = null;
            double lastDataCheckedTime = 0;
            
            lock (this._TempSourceLock)
            {
                // The snapshot is taken under the lock: each wrapper moves its temp data to its
                // transfer slot, and the staged layout and file name are taken and cleared so
                // later setters stage fresh values. The file URL and interval are only read.
                this._DataJoins.TransferTempData();
                this._Sort.TransferTempData();
                this._ExternalFilter.TransferTempData();
                this._DataFormat.TransferTempData();
                this._Distinct.TransferTempData();
                visualLayout = this._TempVisualLayoutData;
                this._TempVisualLayoutData = null;

                lastFileName = this._TempLastFileName;
                this._TempLastFileName = null;

                lastFileNameSource = this._TempLastFileNameUrl;

                lastDataCheckedTime = this._TempUpdateInterval;
                
                // Reset after the snapshot and inside the lock, so a later ComponentUpdate can
                // signal another round.
                this._UpdateSourceInformation.Reset();
            }

            bool needToRecreateHandleList = false;
            bool clearOldEvents = false;

            
            // Label values are read first because they set _NeedToRecalculateDataFormat, which
            // UpdateDataFormat consumes on the next line.
            _LabelVarEventCollection = null;
            needToRecreateHandleList |= DetermineLabelDataFormatValues(out _LabelVarEventCollection);
            // A rebuilt or removed format sets clearOldEvents, which discards the parser and
            // events further down.
            needToRecreateHandleList |= UpdateDataFormat(ref clearOldEvents);
            // Runs after the format update because it only rebuilds the ticket when the new format
            // needs files.
            needToRecreateHandleList |= UpdateFileChanged(lastFileName,lastFileNameSource, lastDataCheckedTime);
            // Only event list and clock layouts are parsed; a staged layout of any other type is
            // ignored.
            if (visualLayout != null)
            {
                if (visualLayout.LayoutType == typeof(EventListLayout))
                {
                    needToRecreateHandleList |= this.ParseVisualLayout<EventListLayout>(visualLayout.XmlData);
                }
                else if (visualLayout.LayoutType == typeof(ClockLayout))
                {
                    needToRecreateHandleList |= this.ParseVisualLayout<ClockLayout>(visualLayout.XmlData);
                }
            }
            // Changed join XML or signaled join variables both lead to registering the join files
            // again and rebuilding the wait array with their handles.
            if ((UpdateJoins() == true)||(_JoinVarsChanged))
            {
                _JoinVarsChanged = false;
                needToRecreateHandleList = true;
                GetJoinHandles();
            }
            // Changes to sort, filter or distinct are remembered in isEventChanged, which
            // ResetDisplayEventList reports to the display.
            bool isEventChanged = false;
            if (this.UpdateSort()==true)
            {
                isEventChanged = true;
                needToRecreateHandleList = true;
            }
            if (this.UpdateFilter()==true)
            {
                isEventChanged = true;
                needToRecreateHandleList = true;
            }
            if (this.UpdateDistinct()==true)
            {
                isEventChanged = true;
                needToRecreateHandleList = true;
            }
            
            // Recomputed after every source update because the ticket, format and joins may all
            // have been replaced above.
            CheckSingleUseCollector();

            // OR-ed so that a pending reset not yet read by the display is kept.
            _ResetDisplayEventList |= isEventChanged;
            //This has to be done somewhere
            if (clearOldEvents==true)
            {
                // Changing the format makes the old parser and its events meaningless, so both are
                // dropped. The status is set to Success, which also clears pending events and
                // schedules a notification, and the data is marked as never parsed.
                this.DisposeDataReader();
                
                if (this._TextResolver?.Container != null)
                {
                    this._TextResolver.Container.EventList = new List<Event>(); //Clear events on a data change.
                }
                this.StatusCode = (int)StatusCodes.Success;
                this._DataFilesParsedOnce = false;
            }
           
            // When any handle source changed, the wait array is rebuilt on the next pass and the
            // data is processed now. Otherwise the existing parser is reprocessed, and if there is
            // none, listeners are still signaled so they see the current status.
            if (needToRecreateHandleList == true)
            {
                this._RecreateHandleCollection = true;
                this.ProcessNewData(); //no need to recheck the data.
            }
            else if (this.DetermineDisplayReshuffleData()==false)
            {
                SignalEventUpdate();
            }
        }

        /// <summary>
        /// The first source that reports its asset is released on item destroy wins: the ticket is
        /// checked first, then the format, then the joins.
        /// </summary>
        private void CheckSingleUseCollector()
        {
            SingleUse = false;
            if (!SingleUse)
            {
                if (DataAssetTicket != null)
                {
                    SingleUse = DataAssetTicket.IsAssetReleasedOnItemDestroy();
                }
            }
            if (!SingleUse)
            {
                if (SourceDataFormat != null)
                {
                    SingleUse = SourceDataFormat.IsAssetReleasedOnItemDestroy();
                }
            }
            // Join results are taken only while no earlier source has set SingleUse and a source
            // format is present.
            if (_DataJoins?.Item != null)
            {
                foreach (var join in _DataJoins.Item)
                {
                    if (!SingleUse)
                    {
                        if (SourceDataFormat != null)
                        {
                            SingleUse = join.IsAssetReleasedOnItemDestroy();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears signaled data handles first. If that showed that the ticket variables or join
        /// variables changed, a staged update is raised, so the ticket or joins are rebuilt through
        /// ComponentUpdate and UpdateSourceInfo; otherwise the data is reparsed directly.
        /// </summary>
        private void ProcessNewData()
        {
            ClearWaitHandles();
            
            if ((_DataAssetVarsChanged)||(_JoinVarsChanged))
            {
                this.TriggerTempDataChange();
            }
            else
            {
                ParseData();
            }
            
        }
        

        /// <summary>
        /// Each kind of signal is consumed here and turned into flags. Join signals mark joins
        /// changed and force a reparse; the asset update forces a reparse; file or label variable
        /// signals force a ticket rebuild and a new wait array; filter events are only reset; newer
        /// format files force a reparse.
        /// </summary>
        private void ClearWaitHandles()
        {
            //Temporarily we need to make sure what we are about to call our parsing routine doesn't have unprocessed handles or it will not wait for them.
            if ((_JoinHandles != null)&&(_JoinHandles.Any()))
            {
                // A zero timeout only tests the handles without blocking.
                if (MiscUtilityFunctions.WaitHandle_WaitAny(_JoinHandles,0)!=WaitHandle.WaitTimeout)
                {
                    foreach (var join in _DataJoins.Item)
                    {
                        join.ResetEvents();
                    }
                    _DataFilesParsed = false;
                    _JoinVarsChanged = true;
                    // Checked again after asking the joins to reset their events; any handle still
                    // signaled is reset directly when it is a ManualResetEvent.
                    if (MiscUtilityFunctions.WaitHandle_WaitAny(_JoinHandles,0)!=WaitHandle.WaitTimeout)
                    {
                        foreach (var waitHandle in _JoinHandles)
                        {
                            if ((waitHandle as ManualResetEvent)!=null)
                            {
                                ((ManualResetEvent)waitHandle).Reset();
                            }
                        }
                    }
                }
            }
            // A signaled asset update means the main file changed, so the parser is rebuilt on the
            // next ParseData.
            if ((DataAssetTicket != null) && (DataAssetTicket.AssetUpdatEvent != null) && (DataAssetTicket.AssetUpdatEvent.Event != null))
            {
                if (DataAssetTicket.AssetUpdatEvent.Event.WaitOne(0))
                {
                    _DataFilesParsed = false;
                    DataAssetTicket.AssetUpdatEvent.Event.Reset();
                }
            }
            // Variable events mean the file name or label expands differently, so the ticket must
            // be recreated; both collections are reset together so one signal is not handled
            // twice.
            if (((_DataVarEventCollection != null)&&(_DataVarEventCollection.WaitAny(0)!=WaitHandle.WaitTimeout))||
                ((_LabelVarEventCollection!=null)&&(_LabelVarEventCollection.WaitAny(0)!=WaitHandle.WaitTimeout)))
            {
                _RecreateHandleCollection = true;
                _DataAssetVarsChanged = true;
                _DataFilesParsed = false;
                _DataVarEventCollection?.ResetAll();
                _LabelVarEventCollection?.ResetAll();

            }

            // Filter events are only reset; the following ParseData still reprocesses records with
            // the new filter values.
            if (_DataReader?.FilterEvents != null)
            {
                if (_DataReader.FilterEvents.WaitAny(0)!=WaitHandle.WaitTimeout)
                {
                    _DataReader.FilterEvents.ResetAll();
                }
            }

            // Newer format files require the parser to be rebuilt.
            if (SourceDataFormat != null)
            {
                if (SourceDataFormat.HaveNewerFileHandles() == true)
                {
                    _DataFilesParsed = false;
                }
            }
        }

        /// <summary>
        /// Asks the local container for an inner IServiceProvider, then for the notify service and
        /// data store, and subscribes to the main store entry's modification event. It returns null
        /// when a service is missing or the event name is empty.
        /// </summary>
        public IMCPSystemEvent GetScriptChangeEvent()
        {
            IMCPSystemEvent evt = null;
            IServiceProvider sp = (_LocalServiceContainer != null) ? _LocalServiceContainer.GetService(typeof(IServiceProvider)) as IServiceProvider : null;
            if (sp != null)
            {
                IMCPSystemEventNotify evNotify = sp.GetService(typeof(IMCPSystemEventNotify)) as IMCPSystemEventNotify;
                IDataStore store = sp.GetService(typeof(IDataStore)) as IDataStore;
                if ((evNotify != null) && (store != null))
                {
                    // The event name comes from the main deployment store entry, not from this
                    // collector.
                    string script = Common.DataManagement.DeploymentStoreEntry.GetMainStoreEntry(store).ModificationEventName;
                    if (!string.IsNullOrEmpty(script))
                    {
                        evNotify.Subscribe(script, out evt);
                    }
                }
            }
            return evt;
        }

        /// <summary>
        /// May return null when the subscription fails, and it is asked for again each time the
        /// wait array is built until a subscription succeeds.
        /// </summary>
        private WaitHandle GetAppShutdownEvent()
        {
            if (_AppShutdownEvent==null)
            {
                _AppShutdownEvent = this.SubscribeToEvent("ApplicationExitingEvent");
            }
            return _AppShutdownEvent?.Event;
        }

        private IMCPSystemEvent SubscribeToCollectorUpdateEvent()
        {
            return SubscribeToEvent(Name);
        }

        /// <summary>
        /// The local container supplies an inner IServiceProvider, which supplies the notify
        /// service; null is returned when either is missing.
        /// </summary>
        private IMCPSystemEvent SubscribeToEvent(string eventName)
        {
            RENRORIX.Contracts.IMCPSystemEvent evt = null;
            // The extra lookup means the local container must register an IServiceProvider of its
            // own for any subscription to work.
            IServiceProvider sp = ((_LocalServiceContainer!=null) ? _LocalServiceContainer.GetService(typeof(IServiceProvider)) : null) as IServiceProvider;
            if (sp != null)
            {
                IMCPSystemEventNotify evNotify = sp.GetService(typeof(IMCPSystemEventNotify)) as IMCPSystemEventNotify;
                if (evNotify!=null)
                {
                    evNotify.Subscribe(eventName, out evt);
                }
            }
            return evt;
        }


        #region ParserOfDataSource

        /// <summary>
        /// Files are assumed to be required when no format or no Format object exists; only a
        /// format whose RequiresUrl is false turns the requirement off.
        /// </summary>
        private bool SourceDataFormatRequiresFiles()
        {
            // If SourceDataFormat is set to null, we will not parse a data object.  This is for processing queue components
            // that don't really have a source, just values passed in.
            bool returnResult = true;
            if (SourceDataFormat != null)
            {
                if (SourceDataFormat.Format != null)
                {
                    returnResult = SourceDataFormat.Format.RequiresUrl;
                }
            }
            return returnResult;
        }

        /// <summary>
        /// Checks the main file, then the format's extra files when the format needs them, then
        /// every join; each later check runs only if the earlier ones passed.
        /// </summary>
        private bool HaveAllFiles()
        {
            bool returnResult = false;
            returnResult = HaveMainDataFile();
            if (returnResult)
            {
                if (SourceDataFormat != null)
                {
                    if (SourceDataFormat.NeedFiles())
                    {
                        returnResult = SourceDataFormat.Ready();
                        if (returnResult == false)
                        {
                            Logging.Logger.Debug("Do not  have source format data file for collector.");
                        }
                    }
                }
            }
            if (returnResult)
            {
                if (_DataJoins != null)
                {
                    if (_DataJoins.Item != null)
                    {
                        // All on an empty join array returns true, so a collector without joins
                        // passes this check.
                        returnResult = _DataJoins.Item.All(liveDataJoin =>
                            {
                                return liveDataJoin.ReadyForJoin();
                            });
                        if (returnResult == false)
                        {
                            Logging.Logger.Debug("Do not  have join data file for collector.");
                        }
                    }
                }
            }
            return returnResult;
        }

        /// <summary>
        /// True without a ticket when the format needs no files. Otherwise the ticket's storage
        /// must carry data for its medium: a path for file storage, text for static storage, or an
        /// object for object storage. Any other medium counts as missing.
        /// </summary>
        private bool HaveMainDataFile()
        {
            bool returnResult = false;
            if (SourceDataFormatRequiresFiles())
            {
                if (DataAssetTicket != null)
                {
                    // Example: file storage with an empty path gives false, so ParseData falls
                    // back to CollectorFileStatus.
                    returnResult = (
                                        ((DataAssetTicket.Storage.Medium == AssetStorageMedium.FileMedium)&&(!string.IsNullOrEmpty(DataAssetTicket.Storage.Path)))||
                                        ((DataAssetTicket.Storage.Medium == AssetStorageMedium.StaticMedium)&&(!string.IsNullOrEmpty(DataAssetTicket.Storage.Data)))||
                                        ((DataAssetTicket.Storage.Medium == AssetStorageMedium.ObjectMedium)&&(DataAssetTicket.Storage.ObjectData != null))  
                                    );
                }
            }
            else
            {
                returnResult = true;
            }
            return returnResult;
        }


        /// <summary>
        /// Parses only for event list layouts and never while shutting down. When files are
        /// required they must all be present; the parser is then rebuilt if needed, external
        /// settings are reapplied and records are processed. Otherwise the status comes from
        /// CollectorFileStatus.
        /// </summary>
        protected void ParseData()
        {
            try
            {
                // A clock layout or a missing layout makes the cast null, so nothing is parsed and
                // only a file status is reported.
                var layout = this.VisualLayout as EventListLayout;
                var dataFormatRequiresFiles = SourceDataFormatRequiresFiles();
                bool dataParsed = false;
                if ((_ShutdownEvent.WaitOne(0) == false) && (layout!=null))
                {
                    if (this.SourceDataFormat?.Format != null)
                    {

                        // _HaveAllFiles is assigned only when files are required, so collectors
                        // whose format needs no files keep its previous value.
                        if (((dataFormatRequiresFiles == true)&&((_HaveAllFiles=HaveAllFiles()) == true)) || (dataFormatRequiresFiles==false))
                        {
                        
                            // A minute flip sets _DataFilesParsed, so this rebuild happens only
                            // after something marked the data unparsed or when no parser exists.
                            if (!_DataFilesParsed || (_DataReader == null))
                            {
                                if ((_DataCursor == null) && (layout.CursorProperties != null))
                                {
                                    _DataCursor = new LiveDataCursor(layout.CursorProperties);
                                }
                            
                                // The previous parser's event list is passed to the new parser
                                // before the old one is disposed.
                                List<Event> oldList=null;
                                if (this._DataReader!=null)
                                {
                                    oldList=this._DataReader.EventList;
                                }
                                this.DisposeDataReader();

                                // Each parser gets a resolver over a new container built with the
                                // current Context, so old and new results never share a container.
                                this._TextResolver = new RENRORIX.RENRORIXDownload.RENRORIXTextResolver(new LiveDataContainer(Context));

                                // Built from the current ticket, source format and layout; if any
                                // of these changes later, the data must be marked unparsed for it
                                // to take effect.
                                _DataReader = new LiveDataParser(this._TextResolver, DataAssetTicket, SourceDataFormat?.Format , layout);
                                _DataReader.SaveOldEventList(oldList);
                        
                                _DataFilesParsedOnce = _DataFilesParsed = true;

                            }


                            // Runs on every parse, not only after a rebuild, so changed sort,
                            // filter or distinct values reach an existing parser.
                            this.ConfigureExternallySetData();
                            DetermineDisplayData();
                            dataParsed = true;
                        }
                    }
                }
                // Reached for a missing layout, missing format, missing files or a shutdown; the
                // file status tells listeners why no data came.
                if (!dataParsed)
                {
                    StatusCode = CollectorFileStatus();
                }
            }
            catch (Exception)
            {
                // Any exception, including one rethrown by DetermineDisplayData, leaves the
                // collector with an Empty status and a scheduled notification.
                this.StatusCode = (int)StatusCodes.Empty;
            }

            // The flag is cleared after every parse attempt so a change seen in this pass does not
            // carry over into the next.
            if (_DataReader != null)
            {
                if (_DataReader.FilteredEventsChanged == true)
                {
                    _DataReader.FilteredEventsChanged = false;
                }
            }
        }

        /// <summary>
        /// Priority order: a configured file name or URL without a ticket gives Empty; a ticket
        /// storage error gives the storage's code; otherwise the format's code, then the first
        /// non-zero join code. It returns 0 when nothing reports a status.
        /// </summary>
        private int CollectorFileStatus()
        {
            int returnResult = 0;
            // An empty file name and a null URL mean no source was configured, so a missing ticket
            // is not reported in that case.
            if ((DataAssetTicket == null)&&((!string.IsNullOrEmpty(_LastFileName))||(_LastFileNameUrl != null)))
            {
                returnResult = (int)StatusCodes.Empty;
                return returnResult;
            }

            // Storage errors take precedence over format and join codes.
            if ((DataAssetTicket != null)&&(DataAssetTicket.Storage.IsError()))
            {
                returnResult = DataAssetTicket.Storage.StatusCode;
            }
            else
            {
                // Example: format code 0 and join codes 0, 7, 3 give 7, because only the first
                // non-zero join code is taken.
                if (SourceDataFormat != null)
                {
                    returnResult = SourceDataFormat.GetStatusCode();
                }
                if (returnResult == 0)
                {
                    if (_DataJoins != null)
                    {
                        if (_DataJoins.Item != null)
                        {
                            foreach(var join in _DataJoins.Item)
                            {
                                if (returnResult == 0)
                                {
                                    returnResult=join.GetStatusCode();
                                }
                            }
                        }
                    }
                }
            }
            
            return returnResult;
        }


        /// <summary>
        /// Configure any data from external sources.
        /// </summary>
        protected void ConfigureExternallySetData()
        {
            // External values win over the layout's own values; when a wrapper's Item is null the
            // layout's filter, sort rules or distinct fields are used instead.
            if (this._DataReader != null)
            {
                var layout = this.VisualLayout as EventListLayout;
                // This is why clearing an external filter (Item set to null) brings back the
                // layout's filter on the next parse.
                _DataReader.SetFilter(_ExternalFilter?.Item ?? layout?.Filter);
                _DataReader.SetSort(_Sort?.Item ?? layout?.SortRules);
                _DataReader.SetDistinct(_Distinct?.Item ?? layout?.DistinctFields);
            }
        }

        /// <summary>
        /// Processes the parser's records with the current joins and, when that reports a result,
        /// hands the events on. Errors are logged, turned into an Empty status and rethrown to the
        /// caller.
        /// </summary>
        protected void DetermineDisplayData()
        {
            try
            {
                if ((_ShutdownEvent.WaitOne(0) == false) && (_DataReader != null))
                {  
                    // Events are fetched only when ProcessRecords returns true, so unchanged data
                    // does not replace what listeners already hold.
                    if (_DataReader.ProcessRecords(this._DataJoins.Item, true) == true)
                    {
                        FetchEventList();
                    }
                    // A changed filtered event set can change the parser's filter events, so the
                    // wait array is rebuilt on the next pass.
                    if (_DataReader.FilteredEventsChanged==true)
                    {
                        _DataReader.FilteredEventsChanged = false;
                        _RecreateHandleCollection = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Live data display data computation failed.", ex);
                this.StatusCode = (int)StatusCodes.Empty;
                throw;
            }
        }

        /// <summary>
        /// With a cursor, the resolver's full list and its hash are given to the cursor, which is
        /// positioned and possibly shuffled, and only the fetched page is published; the display is
        /// told to reset. Without a cursor, the whole resolver container is transferred.
        /// </summary>
        private void FetchEventList()
        {
            if (this._DataCursor != null)
            {
                // The data hash lets CurserData tell new data from a repeat of the same data.
                LiveDataEventArgs eArgs = new LiveDataEventArgs(this._TextResolver.Container.EventList, null, true, _DataReader.DataHashCode);
                var shuffle = (VisualLayout as EventListLayout)?.ShuffleProperties;
                CurserData(eArgs, shuffle);
                // The parser's status is published together with the page so listeners see both in
                // one update.
                SetEventListAndStatus(_DataCursor.Fetch(), _DataReader.StatusCode);
                _ResetDisplayEventList = true;
            }
            else
            {
                SetEventListAndStatus(_TextResolver.Container, _DataReader.StatusCode);
            }
        }

        /// <summary>
        /// Returns true only when a parser exists, no shutdown is pending and processing succeeded;
        /// UpdateSourceInfo falls back to a plain notification on false.
        /// </summary>
        protected bool DetermineDisplayReshuffleData()
        {
            bool returnResult = false;
            try
            {
                if ((_ShutdownEvent.WaitOne(0) == false) && (_DataReader != null))
                {
                    // Reprocesses with the current settings and then fetches again, so a cursor
                    // moves on even when ProcessRecords reported no new result.
                    DetermineDisplayData();
                    FetchEventList();
                    returnResult = true;
                }
            }
            catch(Exception ex)
            {
                Logging.Logger.Error("Live data processing reshuffle display data failed.", ex);
                returnResult = false;
            }
            return returnResult;
        }

        /// <summary>
        /// Positions the cursor for the next fetch. New data (no stored hash or a different hash)
        /// is loaded and the cursor reset; at end of data with unchanged data the cursor restarts
        /// unless wrapping is allowed with no shuffle. A shuffle follows every reset when shuffle
        /// properties exist.
        /// </summary>
        protected void CurserData(LiveDataEventArgs e, ShuffleProperties shuffleProperties)
        {
            // Example: cursor hash 17, data hash 17 and not at end of data means nothing changes
            // and the cursor simply continues.
            bool newSource = (!_DataCursor.DataHashCode.HasValue) || (e.DataHashCode != _DataCursor.DataHashCode.Value);
            if (newSource || (_DataCursor.Eod))
            {
                bool doReset = false;
                if (newSource)
                {
                    _DataCursor.SetData(e.Data, e.DataHashCode);
                    _DataCursor.Reset();
                    doReset = true;
                }
                else
                { //Only doesn't happen if wrapping is on and there is no shuffle.                    
                    // Wrapping without a shuffle lets the cursor continue on its own, so no reset
                    // is forced.
                    if ((_DataCursor.Properties.CanWrap == false)||(shuffleProperties!=null))
                    {
                        _DataCursor.Reset();
                        doReset = true;
                    }
                }
                // Shuffling only after a reset keeps the order stable while one pass through the
                // data is still running.
                if ((doReset) && (shuffleProperties != null))
                {
                    _DataCursor.Shuffle(shuffleProperties);
                }
            }
        }

        /// <summary>
        /// Only a different label stages a change; the label variables themselves are read later on
        /// the parsing thread.
        /// </summary>
        public void SetNewCollectorLabel(String label)
        {
            lock (_LabelInformationLock)
            {
                // Comparison and assignment happen under the label lock, so a concurrent read of
                // the label name sees either the old or the new value.
                if (_LabelName!=label)
                {
                    _LabelName = label;
                    this.ForceChangeViaLabelChanges();
                }
            }
        }

        /// <summary>
        /// Reads the label's format type and XPath variables under the label prefix and returns
        /// true when either differs from the last known value. The change events of both variables
        /// are returned so the thread wakes when they change. Without a helper, variables or label,
        /// both values are reset to empty, and a change is reported only if they were not empty
        /// before.
        /// </summary>
        private bool DetermineLabelDataFormatValues(out IMCPSystemEventCollection  outCollection)
        {
            bool returnResult = false;
            outCollection = null;
            lock (_LabelInformationLock)
            {
                // All three must be present; otherwise the label cannot supply any values.
                if ((_DataHelper!=null)&&(_DataHelper.Variables != null)&&(!string.IsNullOrEmpty(_LabelName)))
                {
                    outCollection = new RENRORIXSystemEventCollection();
                    string newLabelFormat;
                    IMCPSystemEvent newLabelformatEvent;
                    _DataHelper.Variables.TryGet(BaseLabelSet.GetNameWithLabelPrefix(_LabelName, "DataFormatType"), out newLabelFormat, out newLabelformatEvent);
                    // Example: last known format "xml" and new value "csv" give true, and
                    // UpdateDataFormat will rebuild the format.
                    returnResult = (_LastKnownLabelFormat!=newLabelFormat);
                    _LastKnownLabelFormat = newLabelFormat;
                    if (newLabelformatEvent!=null)
                    {
                        outCollection.Add(newLabelformatEvent);
                    }
                    _DataHelper.Variables.TryGet(BaseLabelSet.GetNameWithLabelPrefix(_LabelName, "XMLDataFormatXPath"), out newLabelFormat, out newLabelformatEvent);
                    returnResult |=(_LastKnownLabelXPath != newLabelFormat);
                    _LastKnownLabelXPath = newLabelFormat;
                    if (newLabelformatEvent!=null)
                    {
                        outCollection.Add(newLabelformatEvent);
                    }
                    // An empty collection is replaced by null so CreateHandleCollection adds
                    // nothing for it.
                    if (!outCollection.Events.Any())
                    {
                        outCollection = null;
                    }
                }
                else
                {
                    // Reports a change only when label values had been in effect, so collectors
                    // without labels do not rebuild their format on every update.
                    if ((_LastKnownLabelXPath!=string.Empty)||(_LastKnownLabelFormat!=string.Empty))
                    {
                        returnResult = true;
                    }
                    _LastKnownLabelFormat = string.Empty;
                    _LastKnownLabelXPath = string.Empty;
                }
                // OR-ed so that a pending recalculation not yet consumed by UpdateDataFormat is
                // kept.
                _NeedToRecalculateDataFormat |= returnResult;
            }
            return returnResult;
        }

        /// <summary>
        /// Stages an update without staging any data, so UpdateSourceInfo rereads the label values.
        /// </summary>
        private void ForceChangeViaLabelChanges()
        {
            lock (_LabelInformationLock)
            {
                    this.TriggerTempDataChange();
            }
        }

        #endregion //Parse Data Source
		

		/// <summary>
		/// Dispose of resources
		/// </summary>
        public void Dispose()
        {
            // The thread is stopped before the events it waits on are closed, and the joins,
            // ticket, format and parser are released after it.
            _IsNewDataProcessing = false;
            _Shutdown = true;
            DisposeThread();
            DisposeEvents();
            DisposeJoins();
            DisposeDataTicket();
            // Assigning null through the property disposes the current format.
            this.SourceDataFormat = null;
            this.DisposeDataReader();

        }

        /// <summary>
        /// Disposes and forgets the parser; calling it again does nothing.
        /// </summary>
        private void DisposeDataReader()
        {
            if (_DataReader!=null)
            {
                _DataReader.Dispose();
                _DataReader = null;
            }
        }

        /// <summary>
        /// Signals shutdown, waits up to one second for the thread to end and aborts it if it is
        /// still running and its state permits. Exceptions during the wait are swallowed, and the
        /// thread reference is always cleared.
        /// </summary>
        private void DisposeThread()
        {
            Shutdown();
            System.Threading.Thread localThread = _ParsingThread;
            if (localThread != null)
            {
                // Join is only valid on a thread that has been started.
                if (localThread.ThreadState != System.Threading.ThreadState.Unstarted)
                {
                    try
                    {
                        // The timeout keeps Dispose from blocking while the thread is busy
                        // parsing.
                        if (!localThread.Join(1000))
                        {
                            if (MiscUtilityFunctions.CanThreadStateBeAborted(localThread.ThreadState))
                            {
                                localThread.Abort();
                            }
                        }
                    }
                    catch (Exception)
                    {
                        localThread = null;
                    }
                }
            }
            _ParsingThread = null;
        }

        /// <summary>
        /// Shutdown internal thread
        /// </summary>
        public void Shutdown()
        {
            // The thread sees this as index 0 of the wait array and leaves its loop.
            if (_ShutdownEvent != null)
            {
                _ShutdownEvent.Set();
            }
        }

        /// <summary>
        /// Clearing _UpdatedEvents first means no further triggers are scheduled by
        /// SignalEventUpdate.
        /// </summary>
        private void DisposeEvents()
        {
            _UpdatedEvents = null;
            DisposeEvent(ref _ShutdownEvent);
            DisposeEvent(ref _UpdateSourceInformation);
            DisposeEvent(ref _UpdateTempInformation);
            DisposeEvent(ref _ItemResetEvent);
        }

        /// <summary>
        /// Taken by ref so the field itself becomes null; the null checks in Shutdown,
        /// TriggerTempDataChange, ComponentUpdate and SignalItemReset then skip the closed event.
        /// </summary>
        private void DisposeEvent(ref ManualResetEvent ev)
        {
            if (ev != null)
            {
                ev.Close();
                ev = null;
            }
        }

        /// <summary>
        /// Also used by the Joins setter before installing new joins; clearing _JoinHandles means
        /// their handles drop out of the next wait array.
        /// </summary>
        private void DisposeJoins()
        {
            this._JoinHandles = null;
            if (this._DataJoins!=null)
            {
                if (this._DataJoins.Item != null)
                {
                    foreach (var join in this._DataJoins.Item)
                    {
                        if (join != null)
                        {
                            join.Dispose();
                        }
                    }
                    this._DataJoins.Item = null;
                }
            }
        }

        /// <summary>
        /// Stores the XML together with its layout type; UpdateSourceInfo deserializes it on the
        /// parsing thread.
        /// </summary>
        public void SetVisualLayout<TLayoutType>(String xmlData) where TLayoutType : BaseLevel
        {
            // Built before taking the lock so the lock is held only for the assignment.
            var visualLayout = new StorageVisualLayout(xmlData, typeof(TLayoutType));
            lock (this._TempSourceLock)
            {
                _TempVisualLayoutData = visualLayout;
            }
            this.TriggerTempDataChange();
        }

        /// <summary>
        /// Sets the visual layout of the data and checks to see if there are updates.
        /// </summary>
        /// <param name="xmlData">Xml layout</param>
        public bool ParseVisualLayout<TLayoutType>(String xmlData) where TLayoutType : BaseLevel
        {
            // Returns true whenever the XML differs from the last applied XML, even if
            // deserializing then fails, because the XML is recorded before the attempt.
            bool eventCollectionsChanged = false;
            // Null or empty XML never replaces the current layout.
            if ((!string.IsNullOrEmpty(xmlData)) && (!String.Equals(xmlData, _VisualLayoutXml)))
            {
                eventCollectionsChanged = true;
                _VisualLayoutXml = xmlData;
                try
                {
                    // The XML's root element is expected to be named Layout.
                    var layout = CommonShared.ZalvatroXmlAttributeParsingHelper<TLayoutType>.DeserializeXmlToClass("Layout", xmlData, Logging.Logger);
                    var layoutAsFreeForm = layout as FreeFormEventListLayout;
                    // Only free-form layouts carry click behaviors, which are translated once here
                    // so the display gets them ready to use.
                    if (layoutAsFreeForm?.ClickBehaviors != null)
                    {
                        layoutAsFreeForm.TranslatedClickBehaviors = AlvoNo.Behaviors.BehaviorManager.ParseClickBehaviors(layoutAsFreeForm.ClickBehaviors.InnerContent);
                    }

                    VisualLayout = layout;
                }
                catch (Exception e)
                {
                    Logging.Logger.Error("Exception parsing layout.", e);
                }
            }
            else if (VisualLayout != null) //trigger the display anyway, since our containing script is changing.
            {
                // Identical XML does not rebuild the layout but still re-announces it, so the
                // display is refreshed.
                VisualLayoutChangeNotify?.Invoke(VisualLayout);
            }
            return eventCollectionsChanged;
        }

        /// <summary>
        /// The getter reads without the lock; the setter assigns under the lock and notifies
        /// outside it, so the callback can never deadlock on _TempSourceLock.
        /// </summary>
        public BaseLevel VisualLayout
        {
            get
            {
                return _VisualLayout;
            }
            // Only the collector assigns a layout, always through ParseVisualLayout.
            protected set
            {
                lock (_TempSourceLock)
                {
                    _VisualLayout = value;
                }
                VisualLayoutChangeNotify?.Invoke(value);
            }
        }

        /// <summary>
        /// After the first assignment the same helper instance is kept, so the format and joins
        /// that were given it continue to see updated variables and context.
        /// </summary>
        public IExpandingDataHelper DataHelper
        {
            get 
            {
                return _DataHelper;
            }
            set 
            {
                //The initial set of the expanding data helper may or may not be done after the initial creation.  We just need a transfer.  After that point it clones it.
                if (_DataHelper == null)
                {
                    _DataHelper = value;
                }
                else
                {
                    _DataHelper.UpdatingItem(value.Variables, value.Context);
                }
            }
        }

        /// <summary>
        /// Recomputed by CheckSingleUseCollector on every source update.
        /// </summary>
        public bool SingleUse { get; set; }

        /// <summary>
        /// Null until a data helper has been assigned.
        /// </summary>
        public ContentManager.DataModel.IPlayerContext Context
        {
            get
            {
                if (_DataHelper == null)
                {
                    return null;
                }
                return _DataHelper.Context;
            }
        }

        /// <summary>
        /// A null helper is ignored; otherwise the current source format receives the same helper.
        /// </summary>
        public void SetDataHelper(IExpandingDataHelper dataHelper)
        {
            lock (this._TempSourceLock)
            {
                if (dataHelper != null)
                {
                    DataHelper = dataHelper;
                    if (SourceDataFormat != null)
                    {
                        SourceDataFormat.DataHelper = dataHelper;
                    }
                }
            }
        }

        /// <summary>
        /// Write-only; stages the XML filter, and an empty string clears the external filter on the
        /// next update.
        /// </summary>
        public string FilterData
        {
            set
            {
                this.SetWrapperData(value,_ExternalFilter);
            }
        }

        /// <summary>
        /// Returns true when the effective external filter changed. Nothing new gives false. Empty
        /// staged data clears the filter and reports a change only if one existed. New XML or
        /// native data is parsed, combined and migrated into rules. A parse error clears the filter
        /// and reports a change only if one existed.
        /// </summary>
        private bool UpdateFilter()
        {
            bool returnResult = false;
            if ((_ExternalFilter == null)||(_ExternalFilter.NewDataToProcess==false))
            {
                returnResult = false;
            }
            else
            {
                // No XML and no native data means the external filter is being removed, which lets
                // the layout's own filter apply again.
                if ((string.IsNullOrEmpty( _ExternalFilter.TransferXmlData))&&(_ExternalFilter.TransferNativeData==null)&&(_ExternalFilter.TransferNativeData==null))
                {
                    _ExternalFilter.TransferFinalData();
                    returnResult = _ExternalFilter.Item!=null;
                    _ExternalFilter.Item = null;
                }
                else if ((!string.Equals(_ExternalFilter.TransferXmlData, _ExternalFilter.LastProcessedXmlData))||(_ExternalFilter.TransferNativeData!=_ExternalFilter.LastProcessedNativeData))
                {
                    _ExternalFilter.TransferFinalData();
                    try
                    {
                        // Filters are built from the finalized data, not from the transfer slot,
                        // after TransferFinalData has moved it across.
                        var xmlFilters = LiveDataRetriever.FilterFromArgument(_ExternalFilter.LastProcessedXmlData);
                        var nativeFilters = _ExternalFilter.LastProcessedNativeData;
                        var combinedFilters = CombineFilterSets(xmlFilters, nativeFilters);
                        _ExternalFilter.Item = EventListLayout.MigrateFilterRules(combinedFilters);
                        returnResult = true;
                    }
                    catch (Exception e)
                    {
                        // On failure the external filter is dropped instead of keeping a filter
                        // that no longer matches the staged XML.
                        returnResult = (_ExternalFilter.Item != null);
                        _ExternalFilter.Item = null;
                        Logging.Logger.Error("Exception parsing filters.", e);
                    }
                }
            }
            return returnResult;
        }

        /// <summary>
        /// XML rules come first, then native ones; null inputs or empty conversions add nothing,
        /// and the result is never null. Example: two rules from value1 and one from value2 give
        /// three rules, value1's first.
        /// </summary>
        public static List<EventListFilterRule> CombineFilterSets(BooleanValue value1, BooleanValue value2)
        {
            var combinedFilters = new List<EventListFilterRule>();
            List<EventListFilterRule> newFilters = new List<EventListFilterRule>();

            if (value1 != null)
            {
                newFilters = EventListLayout.FiltersAsRules(value1);
                if ((newFilters != null) && (newFilters.Any()))
                {
                    combinedFilters.AddRange(newFilters);
                }
            }
            if (value2 != null)
            {
                newFilters = EventListLayout.FiltersAsRules(value2);
                if ((newFilters != null) && (newFilters.Any()))
                {
                    combinedFilters.AddRange(newFilters);
                }
            }
            return combinedFilters;
        }

        /// <summary>
        /// Write-only; stages the XML sort rules.
        /// </summary>
        public string SortData
        {
            set
            {
                this.SetWrapperData(value,_Sort);
            }
        }

        /// <summary>
        /// Same rules as UpdateFilter: true when the external sort rules were set, replaced or
        /// removed. XML rules come first, followed by native rules.
        /// </summary>
        private bool UpdateSort()
        {
            bool returnResult = false;
            if ((_Sort==null)||(_Sort.NewDataToProcess==false))
            {
                returnResult = false;
            }
            else if ((string.IsNullOrEmpty(_Sort.TransferXmlData))&&(_Sort.TransferNativeData == null))
            {
                _Sort.TransferFinalData();
                returnResult = _Sort.Item!=null;
                _Sort.Item = null;
            }
            else if ((!string.Equals(_Sort.TransferXmlData, _Sort.LastProcessedXmlData))||(_Sort.TransferNativeData!=_Sort.LastProcessedNativeData))
            {
                _Sort.TransferFinalData();
                try
                {
                    var newSortRules = new List<EventListSortRule>();
                    // Example: two XML rules plus one native rule give a list of three with the
                    // XML rules first.
                    var xmlRules = LiveDataRetriever.SortRulesFromArgument(_Sort.LastProcessedXmlData);
                    if ((xmlRules != null) && (xmlRules.Any()))
                    {
                        newSortRules.AddRange(xmlRules);
                    }
                    if ((_Sort.LastProcessedNativeData != null) && (_Sort.LastProcessedNativeData.Any()))
                    {
                        newSortRules.AddRange(_Sort.LastProcessedNativeData);
                    }
                    _Sort.Item = newSortRules;
                    returnResult = true;
                }
                catch (Exception e)
                {
                    // A failed parse removes the external sort, so the layout's sort rules apply
                    // again.
                    returnResult = _Sort.Item != null;
                    _Sort.Item = null;
                    Logging.Logger.Error("Exception parsing sort.", e);
                }
            }
            return returnResult;
        }

        /// <summary>
        /// Write-only; stages the XML list of fields used for distinct filtering.
        /// </summary>
        public string DistinctData
        {
            set
            {
                this.SetWrapperData(value, _Distinct);
            }
        }
        
        /// <summary>
        /// Same pattern as UpdateSort, applied to field names: XML names come first, followed by
        /// native names.
        /// </summary>
        private bool UpdateDistinct()
        {
            bool returnResult = false;
            if ((_Distinct == null) || (_Distinct.NewDataToProcess == false))
            {
                returnResult = false;
            }
            else if ((string.IsNullOrEmpty(_Distinct.TransferXmlData)) && (_Distinct.TransferNativeData == null))
            {
                _Distinct.TransferFinalData();
                returnResult = _Distinct.Item != null;
                _Distinct.Item = null;
            }
            else if ((!string.Equals(_Distinct.TransferXmlData, _Distinct.LastProcessedXmlData)) || (_Distinct.TransferNativeData != _Distinct.LastProcessedNativeData))
            {
                _Distinct.TransferFinalData();
                try
                {
                    var newDistinct = new List<string>();
                    // A null or empty parse result adds nothing, so the list can be empty without
                    // being null.
                    var xmlRules = LiveDataRetriever.DistinctFromArgument(_Distinct.LastProcessedXmlData);
                    if ((xmlRules != null) && (xmlRules.Any()))
                    {
                        newDistinct.AddRange(xmlRules);
                    }
                    if ((_Distinct.LastProcessedNativeData != null) && (_Distinct.LastProcessedNativeData.Any()))
                    {
                        newDistinct.AddRange(_Distinct.LastProcessedNativeData);
                    }
                    _Distinct.Item = newDistinct;
                    returnResult = true;
                }
                catch (Exception e)
                {
                    returnResult = _Distinct.Item != null;
                    _Distinct.Item = null;
                    Logging.Logger.Error("Exception parsing distinct.", e);
                }
            }
            return returnResult;
        }

        /// <summary>
        /// Gets or sets the  Xml formating data on the data the source data assets supply.  This is a data format like XML or CSV.
        /// </summary>
        protected DataFormatWrapper SourceDataFormat
        { 
            // Null when the wrapper is missing or no format has been built.
            get
            {
                if (_DataFormat == null)
                {
                    return null;
                }
                else
                {
                    return _DataFormat.Item;
                }
            }
            // The previous format is disposed before the new one is stored. The new one gets the
            // current context and registers its files, and the data is always marked unparsed,
            // even when no wrapper exists to hold the value.
            set
            {
                if (_DataFormat != null)
                {
                    if (_DataFormat.Item != null)
                    {
                        // DataFormats are cleared.
                        _DataFormat.Item.Dispose();
                    }
                    _DataFormat.Item = value;
                    if (_DataFormat.Item != null)
                    {
                        _DataFormat.Item.Context = this.Context;
                        _DataFormat.Item.RegisterFiles();
                    }
                }
                // Any format change forces ParseData to build a new parser.
                _DataFilesParsed = false;
            }
        }

        /// <summary>
        /// Stages the format XML; the format is built later by UpdateDataFormat on the parsing
        /// thread.
        /// </summary>
        public void SetDataFormat(string xmlData)
        {
            this.SetWrapperData(xmlData, _DataFormat);
        }

        /// <summary>
        /// Rebuilds the source format when the label values changed or the staged XML differs;
        /// empty staged XML removes the format. Any true result also sets clearOldEvents so the
        /// caller drops the old parser and events.
        /// </summary>
        private bool UpdateDataFormat( ref bool clearOldEvents)
        {
            bool calculateFormat;
            lock (this._LabelInformationLock)
            {
                // Taken and cleared under the label lock, so a label change that arrives during
                // the rebuild is not lost but waits for the next update.
                calculateFormat = _NeedToRecalculateDataFormat;
                _NeedToRecalculateDataFormat = false;
            }
            bool returnResult = false;
            if ((_DataFormat == null) || (_DataFormat.NewDataToProcess == false))
            {
                returnResult = false;
            }
            else if ((string.IsNullOrEmpty(_DataFormat.TransferXmlData)))
            {
                // The format is removed, and a change is reported only if one existed.
                _DataFormat.TransferFinalData();
                returnResult = _DataFormat.Item != null;
                SourceDataFormat = null;
            }
            else if ((!string.Equals(_DataFormat.TransferXmlData, _DataFormat.LastProcessedXmlData)))
            {
                _DataFormat.TransferFinalData();
                // New format XML forces a rebuild even without label changes.
                calculateFormat = true;
            }
            //now build it.
            try
            {
                // Runs for label changes as well, since the label can select the format type or
                // XPath independently of the XML.
                if (calculateFormat)
                {
                    CreateProperSourceDataFormat();
                    returnResult = true;
                }
            }
            catch (Exception e)
            {
                // On failure the format is dropped and a change is still reported if a format
                // existed or a rebuild was attempted, so old events are cleared.
                returnResult = (_DataFormat.Item!=null)|calculateFormat;
                SourceDataFormat = null;
                Logging.Logger.Error("Exception parsing DataFormat.", e);
            }
            if (returnResult)
            {
                clearOldEvents = true;
            }
            return returnResult;
        }

        /// <summary>
        /// A label format type of xml, csv, rss or json selects a concrete format combined with the
        /// processed XML; any other value, or no label, builds the format from the XML alone. A
        /// label XPath is applied only when the result is an XmlDataFormat, and the data is always
        /// marked unparsed.
        /// </summary>
        private void CreateProperSourceDataFormat()
        {
            bool haveDataFormat = false;
            lock(this._LabelInformationLock)
            {
                // Without a label name or label format type, the format comes from the XML alone.
                if ((!string.IsNullOrEmpty(this._LabelName))&&(!string.IsNullOrEmpty(this._LastKnownLabelFormat)))
                {
                    DataFormat labelFormat=null;
                    // The switch compares against the format keys declared at the top of the
                    // class.
                    switch (this._LastKnownLabelFormat)
                    {
                        case XmlDataFormat:
                            labelFormat = new XmlDataFormat();
                            break;
                        case CsvDataFormat:
                            labelFormat = new CsvDataFormat();
                            break;
                        case RssDataFormat:
                            labelFormat = new RssDataFormat();
                            break;
                        case JsonDataFormat:
                            labelFormat = new JsonDataFormat();
                            break;
                        default:
                            break;
                    }
                    if (labelFormat!=null)
                    {
                        haveDataFormat = true;
                        SourceDataFormat = new DataFormatWrapper(labelFormat, _DataFormat?.LastProcessedXmlData);
                        SourceDataFormat.DataHelper = DataHelper;
                    }
                }
                // The fallback makes sure a format exists after this method, even when the label's
                // format type is unknown.
                if (!haveDataFormat)
                {
                    SourceDataFormat = new DataFormatWrapper(_DataFormat?.LastProcessedXmlData);
                    SourceDataFormat.DataHelper = DataHelper;
                    haveDataFormat = true;
                }

                if (haveDataFormat)
                {
                    // An empty label XPath leaves whatever XPath the format got from its XML.
                    if ((SourceDataFormat.Format != null) && (!string.IsNullOrEmpty(_LastKnownLabelXPath)) && (SourceDataFormat.Format as XmlDataFormat != null))
                    {

                            var xmlFormat = SourceDataFormat.Format as XmlDataFormat;
                            // You can't set the XPath in an RSS/ATOM.  The XPath is the xml.
                            if (xmlFormat != null)
                            {
                                xmlFormat.XPath = _LastKnownLabelXPath;
                            }
                        
                    }
                }
                // Marked unparsed inside the label lock so the next ParseData builds a parser for
                // the new format.
                _DataFilesParsed = false;
            }
        }
       
        /// <summary>
        /// Sets the Xml data describing the data sets joined to the source data.
        /// </summary>
		/// <param name="xmlData"></param>
        public void SetJoins(string xmlData)
        {
            // Stages the join XML; the joins are built by UpdateJoins on the parsing thread.
            this.SetWrapperData(xmlData, _DataJoins);
        }

        /// <summary>
        /// True when the joins were created, replaced or removed. Unchanged XML gives false, and on
        /// a parse error the joins are removed and a change is reported only if joins existed
        /// before.
        /// </summary>
        private bool UpdateJoins()
        {
            bool returnResult = false;
            if ((_DataJoins == null) || (_DataJoins.NewDataToProcess == false))
            {
                returnResult = false;
            }
            else if ((string.IsNullOrEmpty(_DataJoins.TransferXmlData)))
            {
                _DataJoins.TransferFinalData();
                returnResult =_DataJoins.Item!=null;
                // Going through the Joins setter disposes the current joins and marks the data
                // unparsed.
                Joins = null;
            }
            else if ((!string.Equals(_DataJoins.TransferXmlData, _DataJoins.LastProcessedXmlData)))
            {
                _DataJoins.TransferFinalData();
                try
                {
                    // The XML's root element is expected to be named JoinedDataSets.
                    Joins = CommonShared.ZalvatroXmlAttributeParsingHelper<JoinedDataSet[]>.DeserializeXmlToClass("JoinedDataSets", _DataJoins.LastProcessedXmlData, Logging.Logger);
                    returnResult = true;
                }
                catch (Exception e)
                {
                    returnResult = _DataJoins.Item!=null;
                    Joins = null;
                    Logging.Logger.Error("Exception parsing joins.", e);
                }
            }
            return returnResult;
        }

        /// <summary>
        /// Wraps each joined data set in a LiveDataJoin that shares the given helper, keeping order
        /// and length. Null input gives null; an empty array gives an empty array.
        /// </summary>
        public static LiveDataJoin[] ConvertLiveDataJoinToJoinedDataSet(JoinedDataSet[] value, IExpandingDataHelper DataHelper)
        {
            LiveDataJoin[] ret = null;
            if (value != null)
            {
                int index = 0;
                LiveDataJoin[] tempJoins = new LiveDataJoin[value.Length];
                foreach (JoinedDataSet j in value)
                {
                    tempJoins[index++] = new LiveDataJoin { JoinDataSet = j, DataHelper = DataHelper };
                }
                ret = tempJoins;
            }
            return ret;
        }

        /// <summary>
        /// Write-only. It disposes the current joins first, installs the wrapped new ones and marks
        /// the data unparsed; join handles are registered later by GetJoinHandles.
        /// </summary>
        protected JoinedDataSet[] Joins
        {
            set
            {
                // Disposing first also clears _JoinHandles, so the old joins' handles are not
                // waited on once the wait array is rebuilt.
                DisposeJoins();
                if (value != null)
                {
                    var convertedValues = ConvertLiveDataJoinToJoinedDataSet(value, DataHelper);
                    _DataJoins.Item = convertedValues;
                }
                else
                {
                    _DataJoins.Item = null;
                }
                // Join data feeds ProcessRecords, so the parser must be rebuilt.
                _DataFilesParsed = false;
            }
        }
        
        /// <summary>
        /// Each join takes the main ticket's update interval and registers its file, and the
        /// handles it returns are collected. _JoinHandles stays null when no join returns any
        /// handle.
        /// </summary>
        protected void GetJoinHandles()
        {
            _JoinHandles = null;
            List<WaitHandle> waitHandles = new List<WaitHandle>();
            if (_DataJoins != null)
            {
                if (_DataJoins.Item != null)
                {
                    foreach (LiveDataJoin l in _DataJoins.Item)
                    {
                        // Joins refresh at the same interval as the main data asset.
                        l.SetUpdateInterval(AssetManager.GetInstance().GetUpdateIntervalOfTicket(this.DataAssetTicket));
                        var handleRef = l.RegisterJoinFile();
                        if (handleRef != null)
                        {
                            if (handleRef.Any()) waitHandles.AddRange(handleRef);
                        }
                    }
                    // An empty list leaves _JoinHandles null instead of an empty array, which
                    // CreateHandleCollection treats the same way.
                    if (waitHandles.Count > 0)
                    {
                        _JoinHandles = waitHandles.ToArray();
                    }
                }
            }
        }
        #endregion

        #region UseMeOrRemove?-LiveDataCollector
        /// <summary>
        /// Cleared by the first ticket load in LoadDataFileTicket; until then
        /// ResetExternalParameters does nothing.
        /// </summary>
        private bool _IsFirstLoad = true;

        /// <summary>
        /// Stages empty sort, filter and distinct values, which the Update methods turn into
        /// removal of the external settings, so the layout's own values apply again.
        /// </summary>
        public void ResetExternalParameters()
        {
            if (!_IsFirstLoad)
            {
                SortData = String.Empty;
                FilterData = String.Empty;
                DistinctData = string.Empty;
            }
        }

        /// <summary>
        /// Change the wrapper
        /// </summary>
        private void SetWrapperData<T>(string xmlData, LDCDataWrapper<T> wrapper)
        {
            // Setting the wrapper outside the lock avoids holding _TempSourceLock while the update
            // event is set.
            bool setWrapper = false;
            lock (_TempSourceLock)
            {
                // Only set it when the data is different.  It's ok to test this unthreadsafe because if it changes, it changes back and is changed already.
                if ((!String.Equals(wrapper.TempXmlData, xmlData)) || (!String.Equals(wrapper.TransferXmlData, xmlData)) || (!String.Equals(wrapper.LastProcessedXmlData, xmlData)))
                {
                    // Example: temp "A", transfer "A", last processed "B" and a new value "A"
                    // still stage, because the last processed value differs.
                    wrapper.TempXmlData = xmlData;
                    wrapper.TempDataSet = true;
                    setWrapper = true;
                }
            }
            // A value equal to all three stages changes nothing and raises no update.
            if (setWrapper)
            {
                this.TriggerTempDataChange();
            }
        }

        /// <summary>
        /// Marks processing as busy so IsNewDataProcessing reports pending work until a result is
        /// signaled. It does nothing after the events were disposed.
        /// </summary>
        private void TriggerTempDataChange()
        {
            if (_UpdateTempInformation != null)
            {
                _UpdateTempInformation.Set();
                _IsNewDataProcessing = true;
            }
        }
        /// <summary>
        /// Replaces temporary data into "real" data
        /// </summary>
        public void ComponentUpdate()
        {
            // Both events must still exist; after disposal this call does nothing.
            if ((_UpdateSourceInformation != null) && (_UpdateTempInformation != null))
            {
                // Checked with a zero timeout, so the call never blocks; nothing staged means
                // nothing is promoted.
                if (_UpdateTempInformation.WaitOne(0))
                {
                    // Reset before the source event is set, so a change staged right after this
                    // point raises the temp flag again for the next call.
                    _UpdateTempInformation.Reset();

                    _UpdateSourceInformation.Set();


                }
            }
        }

        /// <summary>
        /// True after a parser has been built at least once since the last format change.
        /// </summary>
        public bool WasDataParsedOnce()
        {
            return _DataFilesParsedOnce;
        }

		/// <summary>
		/// A new event listener.  Much trigger event update.
		/// </summary>
        public void NewListener()
        {
            // Passes false so the processing flag is left alone; only the notification is repeated
            // for the new listener.
            if (_UpdatedEventsOnce)
            {
                SignalEventUpdate(false);
            }

        }
        /// <summary>
        /// For processed data the busy flag is cleared when all files are present or the status is
        /// not Success, so a Success status without files keeps processing reported. The
        /// notification itself is only scheduled here.
        /// </summary>
        private void SignalEventUpdate(bool processedData = true)
        {
            if (processedData)
            {
                if (_HaveAllFiles||(this.StatusCode != (int)StatusCodes.Success))   //Be allowed to be called before on an error.
                {
                    _IsNewDataProcessing = false;
                }
            }
            // Without an update event there is nobody to notify, and _UpdatedEventsOnce stays
            // false.
            if (_UpdatedEvents != null)
            {
                DelayTrigger();
                _UpdatedEventsOnce = true;
            }
        }

        // We have to trigger AFTER the data is retrieved to avoid a race condition.
        protected void DelayTrigger()
        {
            // Only the parsing loop fires the scheduled trigger, so a request made on another
            // thread waits until the end of the next loop pass.
            _DelayTrigger = true;
        }

        /// <summary>
        /// Fires both the system event and the local event once, then clears the request.
        /// </summary>
        protected void HandleDelayedTrigger()
        {
            if (_DelayTrigger)
            {
                _DelayTrigger = false;
                // Runs on the parsing thread after the pass's data has been stored.
                _UpdatedEvents.TriggerEvent();
                _UpdatedEvents.TriggerLocalEvent();
            }
        }

        /// <summary>
        /// Replaced by RecreateTicket and released by DisposeDataTicket; other parts of the
        /// collector read it on the parsing thread.
        /// </summary>
        public IAssetTicket DataAssetTicket { get;protected set; }

        /// <summary>
        /// Last filename that was used to register a file, i.e. "http://www.cnn.com/rss/edition.rss"
        /// </summary>
        protected string      _LastFileName = String.Empty;
        /// <summary>
        /// Staged URL and interval, read by UpdateSourceInfo; _LastFileNameUrl and
        /// _LastUpdateInterval hold the values actually in use.
        /// </summary>
        protected DynamicUrl  _TempLastFileNameUrl = null;
        protected DynamicUrl  _LastFileNameUrl = null;
        /// <summary>
        /// Update interval staged with a URL source and passed on when the ticket is loaded from
        /// that URL.
        /// </summary>
        protected double  _TempUpdateInterval = 0;
        protected double  _LastUpdateInterval = 0;


        /// <summary>
        /// Null means no file name was staged; an empty string means the file name was explicitly
        /// cleared.
        /// </summary>
        protected string _TempLastFileName = null;
        /// <summary>
        /// Set when the ticket's variable events fire. It makes ProcessNewData defer to a staged
        /// update and makes UpdateFileChanged rebuild the ticket even if the name is unchanged.
        /// </summary>
        protected bool _DataAssetVarsChanged = false;
        /// <summary>
        /// Set when join handles fire; it leads UpdateSourceInfo to register join files again and
        /// rebuild the wait array.
        /// </summary>
        protected bool _JoinVarsChanged = false;

        /// <summary>
        /// Sets the source process of the data and checks for updates.
        /// </summary>
        /// <param name="filenameAttr">The filename to load.  Must be supported by the XmlDataFormat.</param>
        public void SetDataFile(string filenameAttr)
        {
            // Staging a file name drops any staged URL, so the name is the source to use.
            lock (this._TempSourceLock)
            {
                // Null and empty both become an empty string, which marks the file name as
                // cleared.
                if (String.IsNullOrEmpty(filenameAttr))
                {
                    _TempLastFileName = String.Empty;
                }
                else
                {
                    _TempLastFileName = filenameAttr;
                }
                _TempLastFileNameUrl = null;
            }
            this.TriggerTempDataChange();
        }

        /// <summary>
        /// Stages a URL source with its update interval; a null URL stages an empty file name
        /// instead.
        /// </summary>
        public void SetDataFile(DynamicUrl dataFile, double updateInterval)
        {
            lock (this._TempSourceLock)
            {
                _TempUpdateInterval = updateInterval;
                // A null URL is treated like clearing the file name.
                if (dataFile == null)
                {
                    _TempLastFileName = String.Empty;
                }
                else
                {
                    _TempLastFileNameUrl = dataFile;
                    _TempLastFileName = null;
                }
            }
            this.TriggerTempDataChange();
        }

        /// <summary>
        /// Rebuilds the ticket only when the format needs files and reports whether the ticket or
        /// its event collection changed.
        /// </summary>
        private bool EventCollectionChanged()
        {
            bool updated = false;
            // Clearing the flag first means a signal that arrives during the rebuild is handled on
            // a later pass.
            if (SourceDataFormatRequiresFiles())
            {
                _DataAssetVarsChanged = false;
                updated = RecreateTicket();
            }
            return updated;
        }

        /// <summary>
        /// Loads a ticket from the current URL, or from the current file name when no URL is set,
        /// collecting the events of the variables used. A ticket that differs in storage or
        /// original URL replaces the old one. An equal ticket is discarded and the old one kept. A
        /// null ticket drops the old one and reports a change.
        /// </summary>
        private bool RecreateTicket()
        {
            bool returnResult = false; 
            IAssetTicket ticket = null;
                
            IMCPSystemEventCollection newEvtCollection = new RENRORIXSystemEventCollection(); ;
            // A URL source takes precedence over a file name.
            if (_LastFileNameUrl != null)
            {
                ticket = LoadInternal(_LastFileNameUrl, this._LastUpdateInterval, newEvtCollection);
            }
            else
            {
                ticket = LoadInternal(this._LastFileName, newEvtCollection);
            }
            if (ticket != null)
            {
                // Any missing storage counts as a difference, so the new ticket is taken.
                if ((DataAssetTicket?.Storage == null) || (ticket.Storage == null) || (!ticket.Storage.EqualStorage(DataAssetTicket.Storage)) || (!String.Equals(DataAssetTicket?.OriginalUrl, ticket?.OriginalUrl)))
                {
                    returnResult = true;
                    _DataFilesParsed = false;
                    DisposeDataTicket();
                    DataAssetTicket = ticket;
                    _DataVarEventCollection = newEvtCollection;
                }
                else
                {
                    // The old ticket and its variable events stay in place when nothing about the
                    // data source changed.
                    ticket.Dispose();
                }
            }
            else
            {
                // The new event collection is still adopted, so a variable change can later
                // produce a valid ticket.
                DisposeDataTicket();
                returnResult = true;
                _DataVarEventCollection = newEvtCollection;
            }
            return returnResult;
        }

        /// <summary>
        /// Acts only when the format needs files, and when either the ticket variables changed or
        /// the staged file name or URL differs from the current one. It returns whether the ticket
        /// was recreated.
        /// </summary>
        private bool UpdateFileChanged(string lastFileName, DynamicUrl lastFileUrl, double lastTime)
        {
            bool eventCollectionsChanged = false;
            if (SourceDataFormatRequiresFiles())
            {
                if ((_DataAssetVarsChanged)||(HasFileChanged(lastFileName,lastFileUrl)))
                {
                    // When only variables changed and nothing was staged, the current name and URL
                    // are kept, so the same source is expanded again with the new variable values.
                    if ((!_DataAssetVarsChanged)||(lastFileName!=null)||(lastFileUrl!=null))
                    {
                        _LastFileName = lastFileName;
                        _LastFileNameUrl = lastFileUrl;
                        _LastUpdateInterval = lastTime;
                    }
                    _DataAssetVarsChanged = false;
                    eventCollectionsChanged  = RecreateTicket();
                }
            }
            return eventCollectionsChanged;
        }


        /// <summary>
        /// Records the name as the source in use, clears the URL, expands the name through the data
        /// helper into a ticket and then applies redirect handling.
        /// </summary>
        protected IAssetTicket LoadInternal(String file, IMCPSystemEventCollection evtCollection)
        {
            _LastFileName = file;
            _LastFileNameUrl = null;

            IAssetTicket dataAssetTicket = null;

            // The helper fills evtCollection with events of the variables the name depends on;
            // these become _DataVarEventCollection.
            DataHelper.ExpandFile(_LastFileName, ref dataAssetTicket, evtCollection, false); 

            return LoadDataFileTicket(dataAssetTicket);

        }

        /// <summary>
        /// Same as the file name overload, but for a URL source with an update interval; it clears
        /// the file name.
        /// </summary>
        protected IAssetTicket LoadInternal(DynamicUrl file, double updateInterval,  IMCPSystemEventCollection evtCollection)
        {
            _LastFileName = null;
            _LastFileNameUrl = file;

            IAssetTicket dataAssetTicket = null;
            DataHelper.ExpandFile(_LastFileNameUrl, updateInterval, ref dataAssetTicket, evtCollection, false);
            
            return LoadDataFileTicket(dataAssetTicket);
        }

        /// <summary>
        /// Marks that a load happened. A redirect ticket is replaced by a CollectorTicket set up
        /// with this collector's Name.
        /// </summary>
        private IAssetTicket LoadDataFileTicket(IAssetTicket dataAssetTicket)
        {
            _IsFirstLoad = false;
            IAssetTicket ticket = dataAssetTicket;
            // Tickets that are not redirects are returned unchanged.
            if (CollectorTicket.IsCollectorRedirectTicket(ticket))
            {
                CollectorTicket collectorTicket = new CollectorTicket(DataHelper, _LocalServiceContainer);
                collectorTicket.SetupTicket(ticket, Name);
                ticket = collectorTicket;
            }

            return ticket;
        }


        /// <summary>
        /// A staged URL is compared with the current URL; otherwise a staged name is compared with
        /// the current name. Both null gives false. Example: staged name "a" with current name "a"
        /// gives false.
        /// </summary>
        private bool HasFileChanged(String lastFileName, DynamicUrl lastFile)
        {
            bool fileChanged = false;
            // A current null URL counts as a change whenever a URL is staged.
            if (lastFile != null)
            {
                fileChanged = (_LastFileNameUrl == null || !_LastFileNameUrl.Equals(lastFile));
            }
            else if (lastFileName != null)
            {
                fileChanged = (_LastFileName == null || !_LastFileName.Equals(lastFileName));
            }
            return fileChanged;
        }



        /// <summary>
        /// Events of the variables that the data file name or URL depends on; their signals make
        /// the thread rebuild the ticket.
        /// </summary>
        private IMCPSystemEventCollection _DataVarEventCollection = null;
        /// <summary>
        /// Events of the label's format type and XPath variables; rebuilt by each UpdateSourceInfo.
        /// </summary>
        private IMCPSystemEventCollection _LabelVarEventCollection = null;

        /// <summary>
        /// Disposes and forgets the ticket; calling it again does nothing.
        /// </summary>
        private void DisposeDataTicket()
        {
            if (DataAssetTicket != null)
            {
                DataAssetTicket.Dispose();
                DataAssetTicket = null;
            }
        }



        /// <summary>
        /// Forwards an item reset to the ticket, the format and every join; any of them may be
        /// absent.
        /// </summary>
        private void ItemReset()
        {
            DataAssetTicket?.ItemReset();
            SourceDataFormat?.SignalItemReset();
            if (_DataJoins?.Item != null)
            {
                foreach (var join in _DataJoins.Item)
                {
                    join.SignalItemReset();
                }
            }
        }

        /// <summary>
        /// Callable from any thread; it only signals handle 3 and does nothing once the event has
        /// been disposed.
        /// </summary>
        public void SignalItemReset()
        {
            _ItemResetEvent?.Set();
        }

    }
#endregion
}
