/*
 * Runs a multi-floor indoor map. Initialize builds one FloorComponent per floor URL. After that,
 * each Update turns changes in arguments, the you-are-here location and live data into destination
 * markers, computed routes and a selected floor, and pushes them onto the floor on screen.
 * Producers only raise dirty flags such as _ArgumentsChanged, _RouteChanged and
 * _SelectedFloorChanged; Update consumes them in a fixed order, so routing runs after destinations
 * and you-are-here are known, and floor-level data is applied only once a current floor exists. A
 * StatusCodes state machine steps through route legs floor by floor while routes are drawn. Pan,
 * zoom and rotate calls go to the floor once its image is laid out and are queued until then. App
 * lifecycle events start and stop a background geofencing service, which takes over you-are-here
 * tracking while the app is not in front.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalvaTro.Download.Wayfinding;
using ZalvaTro.Wayfinding;
using AlvoNo.Behaviors;
using AlvoNo.LiveData;
using AlvoNo.WayFinding;
using AlvoNo.Wayfinding.Locations;
using AlvoNo.Wayfinding.Markers;
using AlvoNo.Wayfinding.Popups;
using AlvoNo.Wayfinding.Routing;
using MultiplePathDrawBehavior = ContentManager.DataModel.Wayfinding.FloorData.MultiplePathDrawBehavior;
using ContentManager.DataModel.Wayfinding;
using ContentManager.DataModel;
using MapLocation = ContentManager.DataModel.Wayfinding.MapLocation;
using Microsoft.Xna.Framework;
using Common.Component;
using RENRORIX;
using RENRORIX.Component;
using RENRORIX.Contracts;
using RENRORIX.RENRORIXDownload;

namespace AlvoNo.Wayfinding
{
    /// <summary>
    /// MapContent and DataHelper must be set before Initialize. After that, Update drives every
    /// state change, and Dispose releases floors, listeners and the background service.
    /// </summary>
    public class WayfindingComponent : GameScreen
    {
        /// <summary>
        /// Stored in the inherited integer StatusCode. CheckStatus runs each Update and moves
        /// SetupCompleted and DrawingRoutes on to Ready; Created, Ready and DoneTimeout stay until
        /// other code changes them.
        /// </summary>
        public enum StatusCodes
        {
            Unknown = -1,
            Created = 0,
            SetupCompleted = 1,
            Ready = 2,
            DrawingRoutes = 3,
            DoneTimeout = 4
        }

        #region ============================== Fields ======================================

        /// <summary>
        /// Depth given to every floor component; the UI screen holding the zoom and close buttons
        /// gets WayfindingUiScreenDepth instead.
        /// </summary>
        private const float FloorDepth = 1.0f;
        private const float WayfindingUiScreenDepth = 0.0f;
        /// <summary>
        /// Written into the MapObject field of each breadcrumb point in GetFloorRouteLegs, tagging
        /// route points in the event data that behaviors receive.
        /// </summary>
        private const string BreadcrumbMapObject = "Breadcrumb";
        /// <summary>
        /// Floor StatusCode that AreRoutesComplete and AdvanceToNextFloor require before they judge
        /// or step a route. While the current floor reports anything else, a route being drawn
        /// stays in DrawingRoutes.
        /// </summary>
        private const int FloorLoadedStatusCode = 5;

        /// <summary>
        /// Built in Initialize from the map content; turns query arguments into destination
        /// markers. While it is null, UpdateDestinationMarkersAndRoutes returns early, so arguments
        /// processed before Initialize add no markers.
        /// </summary>
        private MapMarkerQueryProcessor _MarkerQueryProcessor;
        /// <summary>
        /// Computes routes, turns live data events into markers and holds the resolved you-are-here
        /// location. While it is null, before Initialize, ComputeRoutes returns an empty list and
        /// no live data markers are made.
        /// </summary>
        private MapDataRetriever _MapDataRetriever;
        /// <summary>
        /// Taken from the map's floor data in Initialize; query arguments can replace it. It is
        /// passed to every route computation.
        /// </summary>
        private MultiplePathDrawBehavior _PathDrawBehavior;

        /// <summary>
        /// Required before Initialize; supplies the context for markers, processors and the live
        /// data collector, and the variables for the variable resolver.
        /// </summary>
        private IExpandingDataHelper _DataHelper;
        private MapContent _MapContent;

        // Destination marker stuff
        private YouAreHereMarkerProperties _YouAreHereMarkerProperties;
        /// <summary>
        /// Styling for destination markers. Like the you-are-here properties, it falls back to a
        /// default object in Initialize when the map content supplies none.
        /// </summary>
        private YouAreHereMarkerProperties _DestinationMarkerProperties;
        /// <summary>
        /// Destinations named by query arguments. SetDestinationMarkersFromArguments clears and
        /// refills this list as a whole.
        /// </summary>
        private readonly List<GeneratedMapMarkerData> _DestinationMarkersFromArguments = new List<GeneratedMapMarkerData>();
        /// <summary>
        /// Destinations derived from the live data component's visible events, rebuilt from scratch
        /// by UpdateDestinationMarkersFromLiveData. GetFloorDestinationMarkers merges this list
        /// with the argument list for each floor.
        /// </summary>
        private readonly List<GeneratedMapMarkerData> _DestinationMarkersFromLiveData = new List<GeneratedMapMarkerData>();
        /// <summary>
        /// Raised when either destination list changes or the floor changes.
        /// SetFloorDestinationMarkers clears it once a current floor exists.
        /// </summary>
        private bool _DestinationMarkersChanged;

        // Live data stuff
        private bool _HasAssociatedLiveData;
        /// <summary>
        /// The live data list this map follows, found by GUID among sibling screens.
        /// CheckLiveDataStatus replaces it once it is disposed or done.
        /// </summary>
        private LiveDataReceiverComponent _LiveDataComponent;
        /// <summary>
        /// Signalled when the collector updates. LiveDataChanged polls it without blocking, and it
        /// is reset before each marker rebuild.
        /// </summary>
        private IMCPSystemEvent _LiveDataCollectorUpdatedEvent;
        private LiveDataCollector _LiveDataCollector;
        /// <summary>
        /// Raised by page changes and by losing or gaining a live data component; cleared at the
        /// start of UpdateDestinationMarkersFromLiveData.
        /// </summary>
        private bool _LiveDataChanged;

        // Route (destination) stuff
        private readonly List<GeneratedMapMarkerData> _RouteDestinations = new List<GeneratedMapMarkerData>();
        /// <summary>
        /// Raised by destination changes, new you-are-here markers and floor changes. While it is
        /// set at the top of Update, RefreshRouting recomputes routes. SetFloorRouteLegs clears it
        /// after pushing legs to the current floor, so with no current floor it stays set and
        /// routing repeats on later Updates.
        /// </summary>
        private bool _RouteChanged;
        /// <summary>
        /// Steps through the computed routes one floor at a time. When it is null there is no
        /// route, and GetFloorRouteLegs returns no legs.
        /// </summary>
        private RouteSequencer _RouteSequencer;
        /// <summary>
        /// Ordering used until Initialize replaces it with one built from the map's optimization
        /// method; query arguments may replace it again after that.
        /// </summary>
        private IComparer<Cost> _CostComparer = new DefaultCostComparer(default(RouteOptimizationMethod));

        /// <summary>
        /// Created first in Initialize and resolved at once, before floors and processors are
        /// built; disposed in Dispose.
        /// </summary>
        private WayfindingVariableResolver _VariableResolver;

        // Route appearance
        private RouteAppearance _RoutePathAppearance;
        /// <summary>
        /// Together with _RoutePathAppearance, styles for normal and egress paths. Both are built
        /// once in Initialize and handed to every RouteLegData.
        /// </summary>
        private RouteAppearance _RouteEgressAppearance;

        // Zoom controls and such
        private WayfindingUIScreen _WayFindingUiScreen;
        /// <summary>
        /// Together with _PathPointPressed, set by the press callbacks and cleared only when
        /// OnValidateClickBehavior accepts a pointer-down click.
        /// </summary>
        private bool _MarkerPressed;
        private bool _PathPointPressed;

        // Floors

        private int _SelectedFloorIndex = FloorComponent.UnknownFloorIndex;
        /// <summary>
        /// Pending floor switch. Update calls ChangeFloor while it is set, and ChangeFloor clears
        /// it on every path.
        /// </summary>
        private bool _SelectedFloorChanged;

        //YouAreHere stuff
        private readonly object _YahLocationSync = new object();
        /// <summary>
        /// Marker built from the you-are-here location. Assigning it through the property also
        /// raises _YouAreHereMarkerChanged and _RouteChanged.
        /// </summary>
        private MarkerData _YouAreHereMarker;
        private bool _YouAreHereMarkerChanged;
        private bool _YouAreHereLocationChanged;
        /// <summary>
        /// Only a fallback: the public getter returns the geofence handler's most accurate location
        /// first and reads this field only when that is null.
        /// </summary>
        private MapLocation _YouAreHereLocation; // The thing _set_ by the YouAreHereLocation property

        //Arguments
        private QueryContainer _Arguments;
        /// <summary>
        /// Set by the Arguments setter even when the same container is assigned again;
        /// ProcessArguments clears it.
        /// </summary>
        private bool _ArgumentsChanged;

        //Zoom controls
        public const float DefaultPanZoomAnimationDuration = 0.6f;
        public const bool DefaultCanGesturePanZoom = true;
        /// <summary>
        /// Duration and gesture settings each have their own lock. Their setters then push the
        /// value to the current floor, and UpdateCurrentFloorZoomAnimation takes this lock again to
        /// read the value.
        /// </summary>
        private readonly object _PanZoomAnimationDurationSync = new object();
        private float _PanZoomAnimationDuration = DefaultPanZoomAnimationDuration;
        private readonly object _CanGesturePanZoomSync = new object();
        private bool _CanGesturePanZoom = DefaultCanGesturePanZoom;
        /// <summary>
        /// View requests made before the current floor's content info is known.
        /// HandleFloorFullyLoaded drains them in arrival order. While it is non-empty,
        /// RefreshRouting moves a route on to the floor already on screen.
        /// </summary>
        private Queue<QueuedZoomCommand> _QueuedZoomCommands = new Queue<QueuedZoomCommand>();

        /// <summary>
        /// Holds one deferred view call exactly as it was received, with its arguments bundled in
        /// Data, so HandleNewCommand can replay it later.
        /// </summary>
        private class QueuedZoomCommand
        {
            public ZoomCommands Command { get; private set; }
            public object Data { get; private set; }
            public ZoomAnimationData AnimationData { get; private set; }

            public QueuedZoomCommand(ZoomCommands command, object data, ZoomAnimationData animationData)
            {
                Command = command;
                Data = data;
                AnimationData = animationData;
            }
        }

        // On Load argument stuff
        private string _LastOnLoadArgumentValue;
        /// <summary>
        /// Raised when a non-empty '_onload' argument arrives. ExecuteArgumentOnLoadStatement
        /// clears it and runs the script once a floor is current.
        /// </summary>
        private bool _OnLoadArgumentsChanged;

        // On load variable stuff
        private bool _NeedToExecuteOnLoadVariableFunction;
        /// <summary>
        /// Script from the on-load variable. The setter arms a run only when the text changes, but
        /// ChangeFloor and OnCurrentFloorZoomReset re-arm it, so the same script runs again on each
        /// floor switch and zoom reset.
        /// </summary>
        private string _LastOnLoadVariableValue;
        public string LastOnLoadVariableValue
        {
            get { return _LastOnLoadVariableValue; }
            set
            {
                if (!string.Equals(_LastOnLoadVariableValue, value))
                {
                    _LastOnLoadVariableValue = value;
                    _NeedToExecuteOnLoadVariableFunction = true;
                }
            }
        }

        // Floor change stuff
        private bool _NeedToHandleFloorFullyLoaded;

        /// <summary>
        /// CreateFloors adds floors in floor URL order, so _Floors[i] is floor i; FloorExists and
        /// GetFloor rely on this. Dispose sets the list to null.
        /// </summary>
        private List<FloorComponent> _Floors = new List<FloorComponent>();

        /// <summary>
        /// Created lazily by the PopupManager property, and only under a TemplateComponent
        /// grandparent.
        /// </summary>
        private PopupManager _PopupManager;

        // Background geofencing
        private bool _BackgroundServiceRunning;
        #endregion ========================== Fields ======================================

        #region ============================== Properties ==================================
        /// <summary>
        /// True when a change was flagged directly or the collector's event is signalled.
        /// WaitOne(0) only polls, so Update does not wait on live data.
        /// </summary>
        private bool LiveDataChanged
        {
            get { return _LiveDataChanged || (_LiveDataCollectorUpdatedEvent != null && _LiveDataCollectorUpdatedEvent.Event.WaitOne(0)); }
        }

        /// <summary>
        /// Only a real change raises _SelectedFloorChanged, so assigning the index already selected
        /// does not trigger ChangeFloor.
        /// </summary>
        private int SelectedFloorIndex
        {
            get { return _SelectedFloorIndex; }
            set
            {
                if (value != _SelectedFloorIndex)
                {
                    _SelectedFloorChanged = true;
                    _SelectedFloorIndex = value;
                }
            }
        }

        /// <summary>
        /// Every assignment, including null or the same marker, flags the marker for the floor and
        /// forces routes to be recomputed from the new position.
        /// </summary>
        private MarkerData YouAreHereMarker
        {
            get { return _YouAreHereMarker; }
            set
            {
                _YouAreHereMarkerChanged = true;
                _RouteChanged = true; // on floor reset
                _YouAreHereMarker = value;
            }
        }

        /// <summary>
        /// Initialize throws while this is unset, and the setter rejects null, so a set value
        /// cannot be cleared.
        /// </summary>
        public IExpandingDataHelper DataHelper
        {
            get { return _DataHelper; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }

                _DataHelper = value;
            }
        }

        public ZalvaTro.Download.ITextResolver ItemTextResolver { get; set; }

        public BehaviorManager BehaviorManager { get; set; }

        /// <summary>
        /// Same rule as DataHelper: null is rejected here, and Initialize throws if this was never
        /// set.
        /// </summary>
        public MapContent MapContent
        {
            get { return _MapContent; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }

                _MapContent = value;
            }
        }

        /// <summary>
        /// The floor currently displayed in this wayfinding context
        /// </summary>
        public FloorComponent CurrentFloor { get; private set; }

        /// <summary>
        /// The setter can only raise the flag, because it ORs the new value in. Only
        /// UpdateYouAreHereMarker lowers it, under the same lock.
        /// </summary>
        public bool YouAreHereLocationChanged
        {
            get
            {
                lock (_YahLocationSync)
                {
                    return _YouAreHereLocationChanged;
                }
            }
            set
            {
                lock (_YahLocationSync)
                {
                    _YouAreHereLocationChanged = _YouAreHereLocationChanged || value;
                }
            }
        }

        /// <summary>
        /// The getter prefers the geofence handler's most accurate location over the stored one.
        /// The setter compares both ways with Equals, so a change to or from null counts: null over
        /// a location flags a change, while null over null does nothing.
        /// </summary>
        public MapLocation YouAreHereLocation
        {
            get
            {
                lock (_YahLocationSync)
                {
                    return GpsLocationHandler.MostAccurateMapLocation ?? _YouAreHereLocation;
                }
            }
            set
            {
                lock (_YahLocationSync)
                {
                    if ((value != null && !value.Equals(_YouAreHereLocation)) || (_YouAreHereLocation != null && !_YouAreHereLocation.Equals(value)))
                    {
                        _YouAreHereLocationChanged = true;
                        _YouAreHereLocation = value;
                    }
                }
            }
        }

        public QueryContainer Arguments
        {
            get { return _Arguments; }
            set
            {
                _ArgumentsChanged = true;
                _Arguments = value;
            }
        }

        /// <summary>
        /// Kept in seconds. UpdateCurrentFloorZoomAnimation hands it to the current floor in
        /// milliseconds, and ChangeFloor applies it again to each newly shown floor.
        /// </summary>
        public float PanZoomAnimationDuration
        {
            get
            {
                lock (_PanZoomAnimationDurationSync)
                {
                    return _PanZoomAnimationDuration;
                }
            }
            set
            {
                lock (_PanZoomAnimationDurationSync)
                {
                    _PanZoomAnimationDuration = value;
                }

                UpdateCurrentFloorZoomAnimation();
            }
        }

        /// <summary>
        /// ChangeFloor reapplies this to each floor it shows, so a value set while no floor is
        /// current takes effect when one appears.
        /// </summary>
        public bool CanGesturePanZoom
        {
            get
            {
                lock (_CanGesturePanZoomSync)
                {
                    return _CanGesturePanZoom;
                }
            }
            set
            {
                lock (_CanGesturePanZoomSync)
                {
                    _CanGesturePanZoom = value;
                }

                UpdateCurrentFloorUserPanZoom();
            }
        }

        /// <summary>
        /// Built on first access, and only when the grandparent is a TemplateComponent; otherwise
        /// it stays null, and every caller uses null-conditional access. The manager starts with
        /// whatever floor is current at that moment, and ChangeFloor updates it later.
        /// </summary>
        public PopupManager PopupManager
        {
            get
            {
                if (_PopupManager == null && Parent.Parent is TemplateComponent template)
                {
                    _PopupManager = new PopupManager(template, CurrentFloor);
                }

                return _PopupManager;
            }
        }

        #endregion ========================== Properties ==================================

        /// <summary>
        /// Tracks you-are-here by GPS and beacons. Update asks it to check tracking each frame
        /// unless the background service is running, and the background service is given this same
        /// handler.
        /// </summary>
        public WayfindingGeofenceHandler GpsLocationHandler { get; private set; }

        /// <summary>
        /// Creates the geofence handler before registering the app-state listener, which Dispose
        /// removes again. Status starts at Created and becomes SetupCompleted only at the end of
        /// Initialize.
        /// </summary>
        public WayfindingComponent(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel) : base(parentScreen, contentManager, "WayfindingComponent", panel, parentScreen.Width, parentScreen.Height)
        {
            GpsLocationHandler = new WayfindingGeofenceHandler(this);

            (Game.Activity as IRenrorixActivity).AddAppStateChangedListener(OnAppActivityStateChanged);
            AddComponent(parentScreen);

            ClipToRegion = true;
            UpdateStatus(StatusCodes.Created);
            _Done = false;
            _Initialized = false;
        }

        /// <summary>
        /// Going to the background or stopping hands tracking to the background service; starting
        /// or resuming stops it, and Update then resumes foreground tracking.
        /// </summary>
        private void OnAppActivityStateChanged(AppState state)
        {
            switch (state)
            {
                case AppState.onStop:
                case AppState.onBackground:
                    StartBackgroundGeofenceService();
                    break;
                case AppState.onStart:
                case AppState.onResume:
                    StopBackgroundGeofenceService();
                    break;
            }
        }

        /// <summary>
        /// Starts the service at most once per run and only when background tracking is enabled
        /// together with GPS or beacon tracking. The handler is given to the service before the
        /// Android service is started.
        /// </summary>
        private void StartBackgroundGeofenceService()
        {
            if (!_BackgroundServiceRunning && GpsLocationHandler.TrackPositionInBackground)
            {
                if ((GpsLocationHandler.TrackYAHWithGPS || GpsLocationHandler.TrackYAHWithBeacons))
                {
                    GeofencingBackgroundService.InitializeService(GpsLocationHandler);

                    var androidActivity = Game.Activity;
                    var backgroundService = new Android.Content.Intent(androidActivity, typeof(GeofencingBackgroundService));
                    androidActivity.StartService(backgroundService);

                    _BackgroundServiceRunning = true;
                }
            }
        }

        private void StopBackgroundGeofenceService()
        {
            // Cancel the background service
            if (_BackgroundServiceRunning)
            {
                // Stop service thats using beacons and location to detect y.a.h.
                var androidActivity = Game.Activity;
                // Only runs when _BackgroundServiceRunning is set, so Dispose or a resume can call
                // this when nothing was started.
                var backgroundService = new Android.Content.Intent(androidActivity, typeof(GeofencingBackgroundService));
                androidActivity.StopService(backgroundService);
                _BackgroundServiceRunning = false;
            }
        }

        /// <summary>
        /// Order matters here. Variables are resolved first, floors must exist before anything
        /// selects one, and the marker processor and data retriever need the map content. Ending
        /// with SetupCompleted lets the first CheckStatus move the component to Ready.
        /// </summary>
        public override void Initialize()
        {
            if (_MapContent == null)
            {
                throw new ApplicationException(string.Format("Property '{0}' must be set to a non-null value.", nameof(MapContent)));
            }

            if (_DataHelper == null)
            {
                throw new ApplicationException(string.Format("Property '{0}' must be set to a non-null value.", nameof(DataHelper)));
            }

            // We might need this beforehand
            _VariableResolver = new WayfindingVariableResolver(this, _DataHelper.Variables, ECHelper);
            _VariableResolver.ResolveVariables();

            // Persistent marker properties
            _YouAreHereMarkerProperties = _MapContent.YouAreHereProperties ?? new YouAreHereMarkerProperties();
            // Both property sets fall back to a new default object, so marker construction
            // receives a non-null set.
            _DestinationMarkerProperties = _MapContent.MarkerProperties ?? new YouAreHereMarkerProperties();

            // Must run before routing or any floor change, since GetFloor and FloorExists read
            // _Floors.
            CreateFloors();

            _MarkerQueryProcessor = new MapMarkerQueryProcessor(_MapContent, _DataHelper.Context);
            _MapDataRetriever     = new MapDataRetriever(_MapContent, _DataHelper.Context);

            _PathDrawBehavior = _MapContent.FloorData.PathDrawBehavior;
            // Replaces the constructor-time comparer with one based on the map's optimization
            // method; later query arguments can still override it.
            _CostComparer     = new DefaultCostComparer(_MapContent.OptimizationMethod);

            // If we are try to track y.a.h with location we need to make sure to set the location
            // since we can use a none wayfinding element that hasn't updated the location yet.
            if (YouAreHereLocation == null)
            {
                // The getter already consults the geofence handler, so the map content's location
                // is used only when neither the handler nor an earlier setter supplied one.
                // Assigning it raises the changed flag, and the first Update then builds the
                // marker.
                YouAreHereLocation = _MapContent.YouAreHereLocation;
            }

            _RoutePathAppearance   = CreateRouteAppearance(false);
            _RouteEgressAppearance = CreateRouteAppearance(true);

            if (_MapContent.CanUserZoom)
            {
                // Both this strip and the close button go through CreateWayfindingUiScreen, so
                // they share one UI screen.
                CreateZoomButtonStrip();
            }

            if (_MapContent.CanUserClose)
            {
                CreateCloseButton();
            }

            // Live data is followed only when the map names an event list. Otherwise Update skips
            // every live data step.
            _HasAssociatedLiveData = !string.IsNullOrEmpty(_MapContent.AssociatedEventListUniqueId);

            if (BehaviorManager != null)
            {
                // Lets marker and breadcrumb presses validate click behaviors; Dispose removes the
                // handler again.
                BehaviorManager.ExternallyValidateClickBehavior += OnValidateClickBehavior;
            }

            UpdateStatus(StatusCodes.SetupCompleted);

            base.Initialize();
        }


        #region ============================== Update ======================================

        /// <summary>
        /// Each branch consumes a dirty flag raised elsewhere, in a fixed order. Floor-level steps
        /// need CurrentFloor, so their flags stay set until a floor exists. For example, with an
        /// empty floor list, ChangeFloor leaves CurrentFloor null, _RouteChanged stays set, and
        /// routing is recomputed on each later Update.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Argument processing may happen before we even get completely initialized, so it's not coupled with
            // the other floor-based stuff as tightly as it is for some of the other properties that are updated
            // in Update()
            if (_ArgumentsChanged)
            {
                // Runs first because arguments can change destinations, the cost comparer and the
                // path draw behavior, which RefreshRouting reads below.
                ProcessArguments();
            }

            if (YouAreHereLocationChanged)
            {
                // Rebuilding the marker also selects its floor and raises _RouteChanged, so
                // routing below starts from the new position.
                UpdateYouAreHereMarker();
            }

            if (!_BackgroundServiceRunning)
            {
                // Skipped while the background service tracks you-are-here, so tracking does not
                // run in both places at once.
                GpsLocationHandler.CheckYouAreHereTracking();
            }

            if (_HasAssociatedLiveData)
            {
                // Finds or replaces the live data component before LiveDataChanged is read,
                // because swapping components raises that flag.
                CheckLiveDataStatus();

                if (LiveDataChanged)
                {
                    UpdateDestinationMarkersFromLiveData();
                }
            }

            // It's important that these happen _after_ we've processed arguments, checked live data, and determined
            // y.a.h.  Those can set destinations and y.a.h., and we need this to come after all that.
            if (_RouteChanged)
            {
                // May select a new floor; the floor change step right below applies it in the same
                // Update.
                RefreshRouting();
            }

            if (_SelectedFloorChanged)
            {
                // ChangeFloor raises the marker, destination, on-load and route flags again, so
                // the checks below repaint the new floor.
                ChangeFloor(SelectedFloorIndex);
            }

            if (CurrentFloor != null)
            {
                if (_YouAreHereMarkerChanged)
                {
                    // This and the next two steps push the current marker, destination and route
                    // state to the floor, and each clears its own flag.
                    SetFloorYouAreHereMarker(CurrentFloor);
                }

                if (_DestinationMarkersChanged)
                {
                    SetFloorDestinationMarkers(CurrentFloor);
                }

                if (_RouteChanged)
                {
                    SetFloorRouteLegs(CurrentFloor);
                }

                if (_NeedToExecuteOnLoadVariableFunction)
                {
                    // Both on-load scripts wait for a current floor, because their flags are
                    // checked only inside this block.
                    ExecuteVariableOnLoadStatement();
                }

                if (_OnLoadArgumentsChanged)
                {
                    ExecuteArgumentOnLoadStatement();
                }

                if (_NeedToHandleFloorFullyLoaded)
                {
                    // Set by the floor's image-loaded event; shows pending popups and replays
                    // queued view commands.
                    HandleFloorFullyLoaded();
                }
            }

            // Runs after the floor work above, so a floor selected while advancing a route is
            // switched to on the next Update.
            CheckStatus();

            CheckDone();

            base.Update(gameTime);
        }

        #endregion ========================== Update ======================================

        #region ============================== Dispose & Reset =============================


        /// <summary>
        /// Releases, in order, the UI screen, the app-state listener, the background service, the
        /// geofence handler, the live data subscription, popups, floors, the variable resolver and
        /// the click validation hook, then calls the base class.
        /// </summary>
        public override void Dispose()
        {
            _WayFindingUiScreen?.Dispose();

            (Game.Activity as IRenrorixActivity).RemoveAppStateChangedListener(OnAppActivityStateChanged);

            StopBackgroundGeofenceService();
            GpsLocationHandler?.Dispose();

            if (_LiveDataComponent != null)
            {
                _LiveDataComponent.OnCurrentPageVisibleDataChanged -= OnLiveDatePageChanged;
                _LiveDataComponent = null;
            }

            _LiveDataCollectorUpdatedEvent = null;
            _LiveDataCollector = null;

            _PopupManager?.Dispose();
            _PopupManager = null;

            _Floors?.ForEach(f => f.Dispose());
            _Floors = null;

            _VariableResolver?.Dispose();
            _VariableResolver = null;

            if (BehaviorManager != null)
            {
                BehaviorManager.ExternallyValidateClickBehavior -= OnValidateClickBehavior;
                BehaviorManager = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// The reset runs before the base class resets its own content.
        /// </summary>
        public override void ResetContent()
        {
            ResetWayfinding();

            base.ResetContent();
        }

        /// <summary>
        /// Clears argument destinations and routes, forces a live data rebuild, picks a floor, and
        /// clears the current floor if it is already the selected one. Unlike ResetWayfinding, it
        /// hides no popups and replays no transition or zoom reset. It always returns true.
        /// </summary>
        public bool ClearRoute()
        {
            // Clear the destination markers from the arguments
            SetDestinationMarkersFromArguments(null);

            // Clear the route destination markers
            SetRouteDestinations(null);
            // Forces live data markers to be rebuilt on the next Update, so destinations from live
            // data return after the clear.
            _LiveDataChanged = true; // don't use property; we just want to reset

            int yahFloorIndex = YouAreHereMarker?.Data.Floor ?? FloorComponent.UnknownFloorIndex;
            // The floor falls back from the you-are-here floor, to the current floor, to 0. For
            // example, with three floors, a marker on floor 5 and current floor 1, floor 1 is
            // selected.
            SelectedFloorIndex = FloorExists(yahFloorIndex) ? yahFloorIndex : CurrentFloor?.FloorIndex ?? 0;

            // If nothing has happened to the wayfinding component, we might have no current floor
            // and the data may still be loading.
            //
            if (CurrentFloor != null && CurrentFloor.FloorIndex == SelectedFloorIndex)
            {
                // Only when no floor switch is pending; otherwise ChangeFloor repaints the new
                // floor from the emptied lists on the next Update.
                CurrentFloor.Clear(false, false);
            }

            // DrawingRoutes (3) and DoneTimeout (4) are the only values above Ready, and both drop
            // back to Ready.
            if (StatusCode > (int) StatusCodes.Ready)
            {
                UpdateStatus(StatusCodes.Ready);
            }

            return true;
        }

        /// <summary>
        /// Measures exact or actual content time, depending on ExactDuration, against
        /// EffectiveDuration. Because _Done is checked first, DoneTimeout is set only once.
        /// </summary>
        protected override void CheckDone()
        {
            if (_Done || !IsValidEffectiveDuration())
            {
                return;
            }

            if (ExactDuration && HasExactContentTimeElapsed(EffectiveDuration) ||
                !ExactDuration && HasActualContentTimeElapsed(EffectiveDuration))
            {
                UpdateStatus(StatusCodes.DoneTimeout);
                _Done = true;
            }
        }
        #endregion ========================== Dispose & Reset =============================

        #region ============================== Creation of components and subcomponents ====

        private void CreateFloors()
        {
            var floorIndex = 0;

            // Attribute names shared by every floor's location assets; null when the map has no
            // floor data.
            var floorNamedData = _MapContent?.FloorData?.AssetAttributeNames?.ToList();

            // One floor per URL. floorIndex counts them, so each floor's assets, topology and
            // coordinate system come from the same index as its position in _Floors.
            foreach (var floorImageUrl in _MapContent.FloorUrls)
            {
                var locationAssets = new List<LocationAssetData>();

                foreach (var asset in _MapContent?.FloorData?.AssetsOnFloor(floorIndex))
                {
                    locationAssets.Add(new LocationAssetData(asset, floorNamedData));
                }

                // The label falls back to the map name when it is blank; GetFloorRouteLegs uses
                // the same fallback for WayfindingLabel.
                var floorData = new FloorData(floorIndex,
                                              floorImageUrl,
                                              _MapContent.InterFloorDuration,
                                              _MapContent?.FloorData?.GetTopology(floorIndex),
                                              _MapContent?.FloorData?.GetCoordinateSystemExpr(floorIndex),
                                              !string.IsNullOrWhiteSpace(_MapContent.Label) ? _MapContent.Label : _MapContent.Name)
                                {
                                    FloorTransitionInData = _MapContent.InTransition
                                };

                var floor = new FloorComponent(this, _ContentManager, Panel, _DataHelper, BehaviorManager, floorData, OnMarkerPressed, locationAssets)
                            {
                                Depth = FloorDepth
                            };
                // Floors start hidden; ChangeFloor shows one at a time and hides the previous one.
                floor.Visible = false;
                // Route events and breadcrumb presses from every floor arrive at the handlers
                // below, not only from the visible floor.
                floor.RouteEventOccurred += OnRouteEventOccurred;
                floor.PathPointPressed += OnPathPointPressed;

                _Floors.Add(floor);

                ++floorIndex;
            }
        }

        private void OnMarkerPressed(MarkerData data)
        {
            // If they pressed a marker, add to the event data
            if (_PathPointPressed)
            {
                // if the marker was on the breadcrumb we don't over ride the gesture event data.
                return;
            }

            // Copies the marker's event data into this component's text resolver so behaviors run
            // for the press can read it; skipped when ItemTextResolver is null.
            ItemTextResolver?.Container.TransferEventData(data?.TextResolver.Container);

            // set the flag t oreturn in valid click behavior callback
            _MarkerPressed = true;
        }

        /// <summary>
        /// Transfers the event data before triggering 'RouteTriggerEvent', so that behavior sees
        /// the route event's values.
        /// </summary>
        private void OnRouteEventOccurred(object sender, RouteEventArgs e)
        {
            ItemTextResolver?.Container.TransferEventData(e?.TextResolver.Container);
            TriggerNewBehavior("RouteTriggerEvent", string.Empty);
        }

        /// <summary>
        /// Transfers the breadcrumb data first; the flag then makes OnMarkerPressed leave that data
        /// in place for the same press.
        /// </summary>
        private void OnPathPointPressed(object sender, WayfindingEventArgs e)
        {
            ItemTextResolver?.Container.TransferEventData(e?.TextResolver.Container);
            _PathPointPressed = true;
        }

        private bool OnValidateClickBehavior(InteractiveClickBehavior behavior)
        {
            var isExternallyValid = false;

            // A press on a marker or on the breadcrumb trail is flagged in the callbacks above; the click
            // is valid once, after which both flags are reset.
            if (_PathPointPressed || _MarkerPressed)
            {
                // Only a pointer-down gesture accepts the click and clears both flags. Other
                // gestures return false and leave the flags set for a later click.
                if (behavior.Gesture == GestureType.POINTER_DOWN)
                {
                    isExternallyValid = true;
                    _PathPointPressed = false;
                    _MarkerPressed = false;
                }
            }

            return isExternallyValid;
        }

        /// <summary>
        /// Egress paths get no path point appearance, so breadcrumb points are styled only on
        /// normal routes. Both kinds use their path color for arrowheads, and both pass null as the
        /// last argument.
        /// </summary>
        private RouteAppearance CreateRouteAppearance(bool isEgress)
        {
            RouteAppearance appearance;

            if (isEgress)
            {
                appearance = new RouteAppearance(new RoutePathAppearance
                                                 {
                                                     Color     = _MapContent.EgressColor,
                                                     LineStyle = _MapContent.EgressStyle,
                                                     Thickness = _MapContent.EgressThickness
                                                 },
                                                 new RouteArrowheadAppearance {Color = _MapContent.EgressColor},
                                                 null,
                                                 null);
            }
            else
            {
                appearance = new RouteAppearance(new RoutePathAppearance
                                                 {
                                                     Color     = _MapContent.PathColor,
                                                     LineStyle = _MapContent.PathStyle,
                                                     Thickness = _MapContent.PathThickness
                                                 },
                                                 new RouteArrowheadAppearance {Color = _MapContent.PathColor},
                                                 new RoutePathPointAppearance(_MapContent.PathPointAppearance),
                                                 null);
            }

            return appearance;
        }

        #endregion ========================== Creation of components and subcomponents

        #region ============================== Wayfinding UX Features ======================

        // Called by ResetContent()
        private void ResetWayfinding()
        {
            // Clear the destination markers from the arguments
            SetDestinationMarkersFromArguments(null);

            // Clear the route destination markers
            SetRouteDestinations(null);
            // As in ClearRoute, forces live data markers to be rebuilt, and the floor is chosen
            // with the same fallback from the you-are-here floor, to the current floor, to 0.
            _LiveDataChanged = true; // don't use property; we just want to reset

            int yahFloorIndex = YouAreHereMarker?.Data.Floor ?? FloorComponent.UnknownFloorIndex;
            SelectedFloorIndex = FloorExists(yahFloorIndex) ? yahFloorIndex : CurrentFloor?.FloorIndex ?? 0;

            // If nothing has happened to the wayfinding component, we might have no current floor
            // and the data may still be loading.
            if (CurrentFloor != null && CurrentFloor.FloorIndex == SelectedFloorIndex)
            {
                // A full reset of the visible floor: popups hidden, floor cleared, its transition
                // replayed, and the on-load variable script re-armed through
                // OnCurrentFloorZoomReset.
                PopupManager?.HideAllPopups();
                CurrentFloor.Clear(false, true);
                CurrentFloor.TransitionIn();
                OnCurrentFloorZoomReset();
            }

            if (StatusCode > (int) StatusCodes.Ready)
            {
                UpdateStatus(StatusCodes.Ready);
            }
        }

        #region WFUX Creation

        private void CreateZoomButtonStrip()
        {
            CreateWayfindingUiScreen();
            _WayFindingUiScreen.CreateZoomButtonStrip(new Vector2(_MapContent.ZoomControlLocation.X, _MapContent.ZoomControlLocation.Y));
        }

        /// <summary>
        /// Created at most once, whichever button needs it first; the screen is marked initialized
        /// and given this component before the buttons are added.
        /// </summary>
        private void CreateWayfindingUiScreen()
        {
            if (_WayFindingUiScreen == null)
            {
                _WayFindingUiScreen = new WayfindingUIScreen(this, _ContentManager, Panel);
                _WayFindingUiScreen.Initialized = true;
                _WayFindingUiScreen.AddComponent(this);
                _WayFindingUiScreen.Depth = WayfindingUiScreenDepth;
            }
        }

        private void CreateCloseButton()
        {
            CreateWayfindingUiScreen();
            _WayFindingUiScreen.CreateCloseButton(new Vector2(_MapContent.CloseControlLocation.X, _MapContent.CloseControlLocation.Y));
            // Pressing close resets the whole view through ResetContent, which clears routes and
            // destinations and returns to the you-are-here floor.
            _WayFindingUiScreen.CloseButtonPressed += (sender, args) => ResetContent();
        }

        #endregion WFUX Creation

        #region Live Data

        /// <summary>
        /// Keeps the current component while it is alive and not done. Otherwise it releases the
        /// collector and subscription and searches again; while nothing matches, that search
        /// repeats on every Update.
        /// </summary>
        private void CheckLiveDataStatus()
        {
            if (_LiveDataComponent != null && !_LiveDataComponent.IsDisposed && !_LiveDataComponent.Done)
            {
                return;
            }

            _LiveDataCollectorUpdatedEvent = null;
            _LiveDataCollector = null;

            if (_LiveDataComponent != null)
            {
                _LiveDataComponent.OnCurrentPageVisibleDataChanged -= OnLiveDatePageChanged;
            }

            var newLiveDataComponent = FindLiveDataComponent(_MapContent.AssociatedEventListUniqueId);

            // Raises a change when a component is lost or gained, so old live data markers are
            // cleared and new ones built; stays false when there was none before and none now.
            _LiveDataChanged = _LiveDataComponent != null || newLiveDataComponent != null;
            _LiveDataComponent = newLiveDataComponent;

            if (_LiveDataComponent == null)
            {
                return;
            }

            // Removing before adding keeps exactly one subscription, even if the same component is
            // found again.
            _LiveDataComponent.OnCurrentPageVisibleDataChanged -= OnLiveDatePageChanged;
            _LiveDataComponent.OnCurrentPageVisibleDataChanged += OnLiveDatePageChanged;

            _LiveDataCollectorUpdatedEvent = SubscribeToCollectorUpdatedEvent(_LiveDataComponent.Name);
            // The collector is captured by the component's name, the same name used to subscribe
            // to its update event.
            _LiveDataCollector             = CollectorFactory.CaptureDataCollector(_LiveDataComponent.Name, RENRORIXGameEngine.RENRORIXLocalServiceProvider, _DataHelper);
        }

        private void OnLiveDatePageChanged(int index)
        {
            _LiveDataChanged = true;
        }

        /// <summary>
        /// Returns null when the id is not a GUID. Otherwise it searches the children of every
        /// GameScreen under the grandparent for a live data receiver that is neither disposed nor
        /// done, and returns the first whose FormatGuid matches.
        /// </summary>
        private LiveDataReceiverComponent FindLiveDataComponent(string contentUniqueId)
        {
            if (!Guid.TryParse(contentUniqueId, out var contentGuid))
            {
                return null;
            }

            return Parent.Parent.Components.Where(c => c is GameScreen)
                         .Cast<GameScreen>()
                         .SelectMany(r => r.Components.Where(c => c is LiveDataReceiverComponent && !c.IsDisposed && !c.Done))
                         .Cast<LiveDataReceiverComponent>().FirstOrDefault(ldc => ldc.FormatGuid.Equals(contentGuid));
        }

        /// <summary>
        /// Looks up the event notifier through the engine's local service provider and subscribes
        /// by collector name. Returns null when any service in that chain is missing, and
        /// LiveDataChanged then relies on _LiveDataChanged alone.
        /// </summary>
        private IMCPSystemEvent SubscribeToCollectorUpdatedEvent(string collectorName)
        {
            var notifyEvent = default(IMCPSystemEvent);

            var service = _Engine.RENRORIXLocalServiceProvider?.GetService(typeof(IServiceProvider)) as IServiceProvider;
            (service?.GetService(typeof(IMCPSystemEventNotify)) as IMCPSystemEventNotify)?.Subscribe(collectorName, out notifyEvent);

            return notifyEvent;
        }

        // On the one hand, we get called whenever the live data component's page index changes, or you go through
        // the data type.  In other cases, the data type that collection is reading may have changed while our
        // component has not.
        private void UpdateDestinationMarkersFromLiveData()
        {
            // Cleared first, so a page change raised while this runs triggers another rebuild.
            _LiveDataChanged = false;

            // Clearing counts as a change, so stale markers are removed even when no new ones are
            // added below.
            if (_DestinationMarkersFromLiveData.Count > 0)
            {
                _DestinationMarkersFromLiveData.Clear();
                _DestinationMarkersChanged = true; // don't use property; we just want to reset
            }

            // We want to block on new data, but we kind of need to be able to tell the collector to stop processing
            // new data, too.
            _LiveDataCollectorUpdatedEvent?.Event.Reset();

            // With no retriever, no collector, a collector status other than Success, or no
            // events, the live data list stays empty after the clear above.
            if (_MapDataRetriever == null ||
                _LiveDataCollector == null ||
                _LiveDataCollector.StatusCode != (int)LiveDataCollector.StatusCodes.Success ||
                !_LiveDataCollector.HasEvents)
            {
                return;
            }

            // If our live data component has finished its query, there's not much work to be done here and our
            // list is automatically empty.
            var visibleEvents = _LiveDataComponent.GetCurrentVisibleEvents();

            // Events the retriever cannot turn into a marker are skipped.
            if (visibleEvents != null)
            {
                foreach (var ev in visibleEvents)
                {
                    var markerData = _MapDataRetriever.MarkerFromEvent(ev);

                    if (markerData != null)
                    {
                        _DestinationMarkersFromLiveData.Add(markerData);
                    }
                }

                // The OR keeps a change already flagged by the clear above, even when no markers
                // were added.
                _DestinationMarkersChanged |= _DestinationMarkersFromLiveData.Count > 0; // don't use property; we just want to notify
            }
        }
        #endregion Live Data

        #region Zoom controls

        /// <summary>
        /// Converts seconds to whole milliseconds; for example, the default 0.6 becomes 600.
        /// </summary>
        private void UpdateCurrentFloorZoomAnimation()
        {
            lock (_PanZoomAnimationDurationSync)
            {
                if (CurrentFloor != null)
                {
                    CurrentFloor.PanelZoomAnimationDuration = (int)(_PanZoomAnimationDuration * 1000);
                }
            }
        }

        /// <summary>
        /// Does nothing without a current floor; ChangeFloor calls this again after showing a
        /// floor.
        /// </summary>
        private void UpdateCurrentFloorUserPanZoom()
        {
            if (CurrentFloor != null)
            {
                lock (_CanGesturePanZoomSync)
                {
                    CurrentFloor.CanUserPinchZoomPan = _CanGesturePanZoom;
                }
            }
        }
        #endregion Zoom controls

        #region On Load Script handling

        /// <summary>
        /// The stored value is reset first, so any non-empty '_onload' value arms a run, even if it
        /// is the same script as before. When the arguments carry no pairs, the stored value stays
        /// null and the flag keeps its previous state.
        /// </summary>
        private void UpdateOnLoadScriptFromArguments(QueryContainer arguments)
        {
            _LastOnLoadArgumentValue = null;

            if (arguments?.Pairs != null)
            {
                arguments.Pairs.TryGetValue("_onload", out var newOnLoadValue);
                _OnLoadArgumentsChanged = !string.IsNullOrEmpty(newOnLoadValue) && !string.Equals(newOnLoadValue, _LastOnLoadArgumentValue);
                _LastOnLoadArgumentValue = newOnLoadValue;
            }
        }

        /// <summary>
        /// The flag is cleared before the script runs, so a new request raised while it runs is
        /// kept for the next Update.
        /// </summary>
        private void ExecuteArgumentOnLoadStatement()
        {
            _OnLoadArgumentsChanged = false;

            if (!string.IsNullOrEmpty(_LastOnLoadArgumentValue))
            {
                ExecuteLocalCommand(_LastOnLoadArgumentValue);
            }
        }

        /// <summary>
        /// Same order as the argument script: the flag is cleared first, and empty text runs
        /// nothing.
        /// </summary>
        private void ExecuteVariableOnLoadStatement()
        {
            _NeedToExecuteOnLoadVariableFunction = false;

            if (!string.IsNullOrEmpty(_LastOnLoadVariableValue))
            {
                ExecuteLocalCommand(_LastOnLoadVariableValue);
            }
        }

        #endregion On Load Script handling

        #region Arguments

        /// <summary>
        /// Route options are read before destinations. Routes themselves are computed later in
        /// Update by RefreshRouting, using the values set here.
        /// </summary>
        private void ProcessArguments()
        {
            UpdateCostComparer(Arguments);
            UpdatePathDrawBehavior(Arguments);
            UpdateDestinationMarkersAndRoutes(Arguments);
            UpdateOnLoadScriptFromArguments(Arguments);

            _ArgumentsChanged = false;
        }

        /// <summary>
        /// Reads a path draw behavior from the arguments; when they carry none, the current
        /// behavior is kept.
        /// </summary>
        private void UpdateCostComparer(QueryContainer arguments)
        {
            var drawBehavior = MapDataRetriever.PathDrawBehaviorFromArguments(arguments);

            if (drawBehavior != null)
            {
                _PathDrawBehavior = drawBehavior.Value;
            }
        }

        /// <summary>
        /// Reads a cost comparer from the arguments; when they carry none, the previous comparer
        /// stays.
        /// </summary>
        private void UpdatePathDrawBehavior(QueryContainer arguments)
        {
            var costComparer = MapDataRetriever.CostComparerFromArguments(arguments);

            if (costComparer != null)
            {
                _CostComparer = costComparer;
            }
        }

        /// <summary>
        /// When the processor is missing or yields no markers, existing destinations and routes are
        /// kept. Otherwise the same markers become both the displayed destinations and the route
        /// targets.
        /// </summary>
        private void UpdateDestinationMarkersAndRoutes(QueryContainer arguments)
        {
            if (_MarkerQueryProcessor == null)
            {
                return;
            }

            if (!_MarkerQueryProcessor.TryGetMarkersFromArguments(arguments, out var destinationMarkers))
            {
                return;
            }

            SetDestinationMarkersFromArguments(destinationMarkers);
            SetRouteDestinations(destinationMarkers);
        }

        /// <summary>
        /// Null clears the list. Clearing a non-empty list or adding items raises the change flag,
        /// so replacing an empty list with nothing changes nothing.
        /// </summary>
        private void SetDestinationMarkersFromArguments(IEnumerable<GeneratedMapMarkerData> destinationMarkers)
        {
            if (_DestinationMarkersFromArguments.Count > 0)
            {
                _DestinationMarkersFromArguments.Clear();
                _DestinationMarkersChanged = true; // don't use property; we just want to reset
            }

            if (destinationMarkers == null)
            {
                return;
            }

            _DestinationMarkersFromArguments.AddRange(destinationMarkers);
            _DestinationMarkersChanged |= _DestinationMarkersFromArguments.Count > 0; // don't use property; we just want to notify
        }

        /// <summary>
        /// Same rules as for argument destinations, applied to the route targets and _RouteChanged.
        /// </summary>
        private void SetRouteDestinations(IEnumerable<GeneratedMapMarkerData> routeDestinations)
        {
            if (_RouteDestinations.Count > 0)
            {
                _RouteDestinations.Clear();
                _RouteChanged = true; // don't use property; we just want to reset
            }

            if (routeDestinations == null)
            {
                return;
            }

            _RouteDestinations.AddRange(routeDestinations);
            _RouteChanged |= _RouteDestinations.Count > 0; // don't use property; we just want to notify
        }

        #endregion Arguments

        #region You Are Here

        /// <summary>
        /// Builds a new marker from the current location, or clears it. It then hands that location
        /// to the retriever as the route start and selects the marker's floor.
        /// </summary>
        private void UpdateYouAreHereMarker()
        {
            var yahLocation = YouAreHereLocation;

            if (yahLocation != null)
            {
                var yahMarkerData = new GeneratedMapMarkerData {Location = yahLocation};

                YouAreHereMarker = new MarkerData(yahMarkerData, _YouAreHereMarkerProperties, _DataHelper.Context, true)
                {
                    YouAreHereImage = _MapContent.YouAreHereMarkerImage
                };
            }
            else
            {
                YouAreHereMarker = null; // Includes _YouAreHereMarkerChanged = true and routing status.
            }

            lock (_YahLocationSync)
            {
                // If the location changed again after it was read above, the flag stays set and
                // the marker is rebuilt on the next Update.
                _YouAreHereLocationChanged = yahLocation != YouAreHereLocation;
            }

            if (_MapDataRetriever != null)
            {
                _MapDataRetriever.ResolvedYouAreHereLocation = yahLocation;
            }

            // With no marker, floor 0 is selected, so losing the location also moves the view to
            // the first floor.
            SelectedFloorIndex = YouAreHereMarker?.Data.Floor ?? 0;
        }
        #endregion You Are Here

        #region Floor changing

        /// <summary>
        /// Called from Update and directly from the floor-taking view calls.
        /// </summary>
        private void ChangeFloor(int newFloorIndex)
        {
            if (!FloorExists(newFloorIndex))
            {
                var invalidFloorIndex = newFloorIndex;

                // An invalid index falls back to the current floor, then the you-are-here floor,
                // then 0. For example, with three floors, index 7 and no current floor, a marker
                // on floor 1 selects floor 1.
                newFloorIndex = CurrentFloor?.FloorIndex ?? YouAreHereMarker?.Data.Floor ?? FloorComponent.UnknownFloorIndex;

                if (!FloorExists(newFloorIndex))
                {
                    newFloorIndex = 0;
                }

                _Log.Warn(string.Format("WayfindingComponent.ChangeFloor: Invalid floor index '{0}' specified.  ", invalidFloorIndex) +
                          string.Format("Changing to floor index {0} instead.", newFloorIndex));
            }

            SelectedFloorIndex = newFloorIndex; // for when we were previously disposed

            if (CurrentFloor != null)
            {
                // No change, so there's nothing to do.
                //
                if (newFloorIndex == CurrentFloor.FloorIndex)
                {
                    // Reselecting the floor on screen only clears the pending flag; none of the
                    // repaint flags are raised.
                    _SelectedFloorChanged = false;
                    return;
                }

                // When our current floor hides, no events need to fire
                //
                CurrentFloor.OnFloorImageLoaded -= OnCurrentFloorFullyLoaded;
            }

            // The old floor's loaded handler was removed above, so hiding it cannot lead to
            // HandleFloorFullyLoaded.
            PopupManager?.HideAllPopups();
            CurrentFloor?.Hide(true);

            // Null when there are no floors; the floor-level steps in Update are then skipped.
            CurrentFloor = GetFloor(newFloorIndex);
            _WayFindingUiScreen?.SetNewActiveFloor(CurrentFloor);

            var wayfindingGPS = GpsLocationHandler;

            if (wayfindingGPS != null)
            {
                // Gives the geofence handler the new floor's location data with nulls removed; it
                // gets null when there is no floor.
                wayfindingGPS.SetNewLocationAssetData(CurrentFloor?.LocationComponents?.Select(a => a?.LocationData).Where(b => b != null).ToList());
            }

            if (PopupManager != null)
            {
                PopupManager.CurrentFloor = CurrentFloor;
            }

            // This will reset the current floor's transform unless what the new floor should be at has been cached.
            CurrentFloor?.Show(true);

            // Carries the component's zoom duration and gesture settings over to the newly shown
            // floor.
            UpdateCurrentFloorZoomAnimation();
            UpdateCurrentFloorUserPanZoom();

            if (CurrentFloor != null)
            {
                // Subscribed after Show, so the new floor's image load leads to
                // HandleFloorFullyLoaded.
                CurrentFloor.OnFloorImageLoaded += OnCurrentFloorFullyLoaded;
            }

            // Everything drawn on a floor is applied again to the new one by the floor-level steps
            // of Update.
            _SelectedFloorChanged = false;
            _YouAreHereMarkerChanged = true;
            _DestinationMarkersChanged = true;
            _NeedToExecuteOnLoadVariableFunction = true;
            _RouteChanged = true;
        }

        /// <summary>
        /// Only non-null render information counts as loaded. The flag is then handled in Update
        /// once a floor is current.
        /// </summary>
        private void OnCurrentFloorFullyLoaded(ImagePanelRenderInformation newInfo)
        {
            if (newInfo != null)
            {
                _NeedToHandleFloorFullyLoaded = true;
            }
        }

        private FloorComponent GetFloor(int floorIndex)
        {
            if (!FloorExists(floorIndex))
            {
                return null;
            }

            return _Floors[floorIndex];
        }

        /// <summary>
        /// True only for 0 through Count-1; with no floors, every index is false.
        /// </summary>
        private bool FloorExists(int index)
        {
            return _Floors.Count > 0 &&
                   index >= 0 && index < _Floors.Count;
        }

        #endregion Floor changing

        #region Routing

        /// <summary>
        /// The old sequencer is dropped first, so an empty result leaves no route and
        /// GetFloorRouteLegs draws nothing; the status then stays unchanged.
        /// </summary>
        private void RefreshRouting()
        {
            _RouteSequencer = null;

            var routes = ComputeRoutes(_RouteDestinations);

            if (!routes.Any())
            {
                return;
            }

            _RouteSequencer = new RouteSequencer(routes);
            _RouteSequencer.Start();

            var firstPoint = _RouteSequencer.CurrentEnumerators.FirstOrDefault();

            // Zoom commands still queued for the floor on screen keep that floor: a route through it
            // is moved on to it, rather than the view sent back to the route's first floor.
            while (_QueuedZoomCommands.Any() && firstPoint != null && firstPoint.HasMorePoints &&
                   firstPoint.RawPoints.Any(p => p.FloorIndex == CurrentFloor?.FloorIndex && p.FloorIndex != firstPoint.StartPoint.FloorIndex))
            {
                _RouteSequencer.TransitionToNextFloor();
            }

            if (firstPoint != null)
            {
                // The view moves to the floor where the first route now starts; the ChangeFloor
                // step later in the same Update picks it up.
                SelectedFloorIndex = firstPoint.StartPoint.FloorIndex;
            }

            // CheckStatus keeps stepping floors in this state until AreRoutesComplete holds.
            UpdateStatus(StatusCodes.DrawingRoutes);
        }

        /// <summary>
        /// Converts each destination's Location with ToImpl and passes the list to the retriever
        /// with the current cost comparer and path draw behavior; the retriever holds the
        /// you-are-here location set in UpdateYouAreHereMarker. An IList result is returned as it
        /// is, and any other sequence is copied.
        /// </summary>
        private IList<Route> ComputeRoutes(List<GeneratedMapMarkerData> routeDestinations)
        {
            if (_MapDataRetriever == null || !routeDestinations.Any())
            {
                return new List<Route>();
            }

            var routes = _MapDataRetriever.Routes(routeDestinations.Select(d => d.Location.ToImpl()).ToList(), _CostComparer, _PathDrawBehavior);

            return routes as IList<Route> ?? routes.ToList();
        }

        /// <summary>
        /// Assigns the marker only when it sits on this floor. A marker on another floor leaves the
        /// floor's you-are-here data untouched, and the flag is cleared either way.
        /// </summary>
        private void SetFloorYouAreHereMarker(FloorComponent floor)
        {
            if (_YouAreHereMarker?.Data.Floor == floor.FloorIndex) // Covers YAH's via both explicit markers and live location
            {
                floor.YouAreHereMarkData = _YouAreHereMarker;
            }

            _YouAreHereMarkerChanged = false;
        }


        private void SetFloorDestinationMarkers(FloorComponent floor)
        {
            var markerData = GetFloorDestinationMarkers(floor.FloorIndex);

            floor.SetDestinationMarkerData(markerData);

            _DestinationMarkersChanged = false;
        }

        private void SetFloorRouteLegs(FloorComponent floor)
        {
            var routeLegData = GetFloorRouteLegs(floor.FloorIndex);

            floor.SetRouteLegData(routeLegData);

            _RouteChanged = false;
        }

        /// <summary>
        /// Merges the argument and live data markers on the floor; Union drops duplicates using the
        /// marker type's equality. A simple image converter, when configured, is attached to every
        /// marker.
        /// </summary>
        private IEnumerable<MarkerData> GetFloorDestinationMarkers(int floorIndex)
        {
            ImageTextConverter imageTextConverter = TextConverter.IsSimpleImageConverter(_MapContent.Converters)
                                                        ? (ImageTextConverter) _MapContent.Converters.First()
                                                        : null;

            // Add any destination markers tied to text from on load arguments
            var argMarkersOnFloor = _DestinationMarkersFromArguments.Where(m => m.Floor == floorIndex);

            var liveDataMarkersOnFloor = _DestinationMarkersFromLiveData.Where(m => m.Floor == floorIndex);

            return argMarkersOnFloor.Union(liveDataMarkersOnFloor).Select(m => new MarkerData(m, _DestinationMarkerProperties, _DataHelper.Context)
                                                                                        {
                                                                                            ImageTextConverter = imageTextConverter
                                                                                        }).ToList();
        }

        /// <summary>
        /// Builds the drawable legs for one floor from every active route enumerator, tagging
        /// breadcrumb points for events.
        /// </summary>
        private IEnumerable<RouteLegData> GetFloorRouteLegs(int floorIndex)
        {
            var routeLegsOnFloor = new List<RouteLegData>();

            if (_RouteSequencer == null)
            {
                return routeLegsOnFloor;
            }

            // The first raw point of the first route marks its you-are-here end, and its last raw
            // point marks the destination end.
            var currentEnumerator = _RouteSequencer.CurrentEnumerators.FirstOrDefault();
            var firstPoint        = currentEnumerator?.RawPoints.FirstOrDefault();
            var lastPoint         = currentEnumerator?.RawPoints.LastOrDefault();

            foreach (var checkEnumerator in _RouteSequencer.CurrentEnumerators)
            {
                // Enumerators that have finished, or have no points on this floor, add no legs.
                // HasMorePoints tells of later floors, so the last floor of a route still draws.
                if (checkEnumerator.IsComplete || !checkEnumerator.CurrentPoints.Any())
                {
                    continue;
                }

                // Clone the enumerator because the GetFeatureSetForCurrentRouteLegs mutates its argument
                var routeEnumerator = (RoutePointEnumerator) checkEnumerator.Clone();
                // The builder gets the clone's own cost calculator and the MapLocationOnRouteOnly
                // behavior. Legs for every floor come back and are filtered to this floor below.
                var builder         = new RouteFeatureSetBuilder(routeEnumerator, routeEnumerator.CostCalculator, _DataHelper.Context){Behavior = RouteFeatureSetBuilderBehavior.MapLocationOnRouteOnly};
                var currentLegFeatureSets = builder.CreateRouteFeatureSet().Legs;

                var filteredLegs = currentLegFeatureSets.Where(leg => leg.Floor == floorIndex).ToList();

                if (filteredLegs.Any())
                {
                    var points = filteredLegs.SelectMany(leg => leg.Points).ToList();

                    for (var i = 0; i < points.Count; i++)
                    {
                        var point = points[i];

                        // for breadcrumb locations to be used in wfux events
                        WayfindingHelper.AddMapLocationToEvent(point.TextResolver.Container.Event, point.Point.Location);
                        // Each point on this floor receives its map location for events and the
                        // breadcrumb tag.
                        point.SetFieldValue("MapObject", BreadcrumbMapObject);

                        // IsYAH is set only when the first drawn point is the route's very first
                        // point, so legs that start mid-route on a later floor carry no such flag;
                        // IsDestination likewise needs the last drawn point to be the route's
                        // last.
                        if (i == 0 && point.Point == firstPoint)
                        {
                            point.SetBreadcrumbValue("IsYAH", bool.TrueString);
                        }

                        if (i == points.Count - 1 && point.Point == lastPoint)
                        {
                            point.SetBreadcrumbValue("IsDestination", bool.TrueString);
                        }
                    }

                    // Only legs from the first enumerator are marked as first; legs of other
                    // routes drawn on the same floor are not.
                    var isFirstEnumerator = checkEnumerator == currentEnumerator;
                    routeLegsOnFloor.Add(new RouteLegData(isFirstEnumerator, floorIndex, filteredLegs, _RoutePathAppearance, _RouteEgressAppearance)
                                         {
                                             // Animation requires knowing when this is the first floor of the route from YA to destination or not.
                                             // This is to keep the animation from starting on a subsequent floor if the user chooses to advance when
                                             // the animation stops at the beginning of the route.
                                             WayfindingLabel          = !string.IsNullOrWhiteSpace(_MapContent.Label) ? _MapContent.Label : _MapContent.Name,
                                             RouteAnimationSettings   = _MapContent.RouteAnimation,
                                             DrawAnnotatedDataOnly    = _MapContent.DrawAnnotatedPathPointsOnly,
                                             IndexOfLastFloorOnRoute  = lastPoint?.FloorIndex ?? 0
                                         });
                }
            }

            return routeLegsOnFloor;
        }

        #endregion Routing

        #region Status

        /// <summary>
        /// Writes through the inherited StatusCode, which the rest of the class reads back as a
        /// StatusCodes value.
        /// </summary>
        private void UpdateStatus(StatusCodes newStatusCode)
        {
            StatusCode = (int) newStatusCode;
        }

        /// <summary>
        /// While routes are drawn, each Update either finishes at Ready or tries to step to the
        /// next floor. An unrecognized value is logged and reset to Ready.
        /// </summary>
        private void CheckStatus()
        {
            switch ((StatusCodes) StatusCode)
            {
                case StatusCodes.SetupCompleted:
                    UpdateStatus(StatusCodes.Ready);
                    break;
                case StatusCodes.DrawingRoutes:
                    if (AreRoutesComplete())
                    {
                        UpdateStatus(StatusCodes.Ready);
                    }
                    else
                    {
                        AdvanceToNextFloor();
                    }

                    break;
                case StatusCodes.Unknown:
                case StatusCodes.Created:
                case StatusCodes.Ready:
                case StatusCodes.DoneTimeout:
                    break;
                default:
                    _Log.Warn(string.Format("WayfindingComponent.CheckStatus: Unrecognized {0} value '{1}'.  ", "StatusCode", StatusCode) +
                              string.Format("Updating {0} to {1}.", "StatusCode", StatusCodes.Ready));

                    UpdateStatus(StatusCodes.Ready);

                    break;
            }
        }

        /// <summary>
        /// Counts as complete when there is no current floor. Otherwise the floor must have
        /// FloorLoadedStatusCode, and the first route must be missing, complete or out of points.
        /// </summary>
        private bool AreRoutesComplete()
        {
            var firstEnumerator = _RouteSequencer?.CurrentEnumerators.FirstOrDefault();
            return (CurrentFloor == null) || (CurrentFloor.StatusCode == FloorLoadedStatusCode && (firstEnumerator == null || firstEnumerator.IsComplete || !firstEnumerator.HasMorePoints));
        }

        /// <summary>
        /// Steps only once the current floor is loaded, then selects the floor where the first
        /// route now starts. ChangeFloor runs on the next Update, and that floor's load status
        /// gates the following step.
        /// </summary>
        private void AdvanceToNextFloor()
        {
            if (CurrentFloor == null || _RouteSequencer == null || CurrentFloor.StatusCode != FloorLoadedStatusCode)
            {
                return;
            }

            _RouteSequencer.TransitionToNextFloor();

            // if there's a new floor index set it as active to resume animation
            var firstEnumerator = _RouteSequencer.CurrentEnumerators.FirstOrDefault();

            if (firstEnumerator != null)
            {
                SelectedFloorIndex = firstEnumerator.StartPoint.FloorIndex;
            }
        }

        #endregion Status

        #region Scripting
        /// <summary>
        /// Adds the 'Content.' prefix when it is missing, checked case-insensitively; for example,
        /// 'Foo' becomes 'Content.Foo'. Does nothing without a behavior manager or with an empty
        /// line.
        /// </summary>
        private void ExecuteLocalCommand(string scriptline)
        {
            if (BehaviorManager != null && !string.IsNullOrEmpty(scriptline))
            {
                if (!scriptline.StartsWith("Content.", StringComparison.InvariantCultureIgnoreCase))
                {
                    scriptline = string.Format("Content.{0}", scriptline);
                }

                var scriptBehavior = new ExecuteScriptBehavior();
                scriptBehavior.Script = scriptline;

                BehaviorManager.RunBehavior(scriptBehavior);
            }
        }
        #endregion Scripting

        #region Zooming, panning, and rotating
        /// <summary>
        /// Only when an on-load variable script exists: stops running zoom transitions on the floor
        /// and re-arms the script for the next Update.
        /// </summary>
        public void OnCurrentFloorZoomReset()
        {
            if (!string.IsNullOrEmpty(_LastOnLoadVariableValue))
            {
                CurrentFloor?.StopAllZoomTransitions(true);
                _NeedToExecuteOnLoadVariableFunction = true;
            }
        }

        /// <summary>
        /// This and the other view calls below act on the floor at once when its content info is
        /// known. Otherwise they queue the call, and HandleFloorFullyLoaded replays it.
        /// </summary>
        public override void ScaleToFit(ZoomAnimationData animationData)
        {
            if (CurrentFloor?.LastKnownContentInfo != null)
            {
                AdjustZoomAnimationDataDuration(animationData);
                CurrentFloor?.ScaleToFit(animationData);
            }
            else
            {
                QueueNewZoomCommand(ZoomCommands.ScaleToFit, null, animationData);
            }
        }

        public override void PanTo(int x, int y, int floor, ZoomAnimationData animationData)
        {
            // With no current floor, ChangeFloor always runs, and it falls back for an invalid
            // index. With a current floor, only a different floor that exists causes a switch.
            if (CurrentFloor == null || (CurrentFloor != null && CurrentFloor.FloorIndex != floor && FloorExists(floor)))
            {
                ChangeFloor(floor);
            }

            if (CurrentFloor?.LastKnownContentInfo != null)
            {
                AdjustZoomAnimationDataDuration(animationData);
                CurrentFloor?.PanTo(x, y, floor, animationData);
            }
            else
            {
                // Position and floor are bundled so the replay can restore all three values.
                QueueNewZoomCommand(ZoomCommands.PanTo, new PositionAndFloorData(x, y, floor), animationData);
            }
        }

        public override void PanToBreadcrumb(int breadcrumbIndex, ZoomAnimationData animationData)
        {
            if (CurrentFloor?.LastKnownContentInfo != null)
            {
                AdjustZoomAnimationDataDuration(animationData);
                CurrentFloor?.PanToBreadcrumb(breadcrumbIndex, animationData);
            }
            else
            {
                // The breadcrumb index is queued as it is and resolved against the route drawn
                // when the floor finishes loading.
                QueueNewZoomCommand(ZoomCommands.PanToBreadcrumb, breadcrumbIndex, animationData);
            }
        }

        public override void ZoomBy(float factor, ZoomAnimationData animationData)
        {
            if (CurrentFloor?.LastKnownContentInfo != null)
            {
                AdjustZoomAnimationDataDuration(animationData);
                CurrentFloor?.ZoomBy(factor, animationData);
            }
            else
            {
                QueueNewZoomCommand(ZoomCommands.ZoomBy, factor, animationData);
            }
        }

        public override void ZoomTo(float scale, ZoomAnimationData animationData)
        {
            if (CurrentFloor?.LastKnownContentInfo != null)
            {
                AdjustZoomAnimationDataDuration(animationData);
                CurrentFloor?.ZoomTo(scale, animationData);
            }
            else
            {
                QueueNewZoomCommand(ZoomCommands.ZoomTo, scale, animationData);
            }
        }

        public override void ZoomToBreadcrumb(float scale, int breadcrumbIndex, ZoomAnimationData animationData)
        {
            if (CurrentFloor?.LastKnownContentInfo != null)
            {
                AdjustZoomAnimationDataDuration(animationData);
                CurrentFloor?.ZoomToBreadcrumb(scale, breadcrumbIndex, animationData);
            }
            else
            {
                QueueNewZoomCommand(ZoomCommands.ZoomToBreadcrumb, new ScaledBreadcrumbData(scale, breadcrumbIndex), animationData);
            }
        }

        public override void ZoomAboutPoint(float scale, int x, int y, int floor, ZoomAnimationData animationData)
        {
            // Same floor rule as PanTo; the switch happens before the content check, so the zoom
            // targets the new floor.
            if (CurrentFloor == null || (CurrentFloor != null && CurrentFloor.FloorIndex != floor && FloorExists(floor)))
            {
                ChangeFloor(floor);
            }

            if (CurrentFloor?.LastKnownContentInfo != null)
            {
                AdjustZoomAnimationDataDuration(animationData);
                CurrentFloor?.ZoomAboutPoint(scale, x, y, floor, animationData);
            }
            else
            {
                QueueNewZoomCommand(ZoomCommands.ZoomAboutPoint, new ScaledPositionAndFloorData(scale, x, y, floor), animationData);
            }
        }

        public override void ZoomToPoint(float scale, int x, int y, int floor, ZoomAnimationData animationData)
        {
            // Same floor rule as PanTo: a missing floor or a different existing floor is switched
            // to first.
            if (CurrentFloor == null || (CurrentFloor != null && CurrentFloor.FloorIndex != floor && FloorExists(floor)))
            {
                ChangeFloor(floor);
            }

            if (CurrentFloor?.LastKnownContentInfo != null)
            {
                AdjustZoomAnimationDataDuration(animationData);
                CurrentFloor?.ZoomToPoint(scale, x, y, floor, animationData);
            }
            else
            {
                QueueNewZoomCommand(ZoomCommands.ZoomToPoint, new ScaledPositionAndFloorData(scale, x, y, floor), animationData);
            }
        }

        public override void ZoomToRect(int x1, int y1, int x2, int y2, int floor, ZoomAnimationData animationData)
        {
            // Same floor rule as PanTo; all four corners and the floor are bundled for a queued
            // replay.
            if (CurrentFloor == null || (CurrentFloor != null && CurrentFloor.FloorIndex != floor && FloorExists(floor)))
            {
                ChangeFloor(floor);
            }

            if (CurrentFloor?.LastKnownContentInfo != null)
            {
                AdjustZoomAnimationDataDuration(animationData);
                CurrentFloor?.ZoomToRect(x1, y1, x2, y2, floor, animationData);
            }
            else
            {
                QueueNewZoomCommand(ZoomCommands.ZoomToRect, new RectangleAndFloorData(x1, y1, x2, y2, floor), animationData);
            }
        }

        public override void RotateTo(float finalAngle, ZoomAnimationData animationData)
        {
            if (CurrentFloor?.LastKnownContentInfo != null)
            {
                AdjustZoomAnimationDataDuration(animationData);
                CurrentFloor?.RotateTo(finalAngle, animationData);
            }
            else
            {
                QueueNewZoomCommand(ZoomCommands.RotateTo, finalAngle, animationData);
            }
        }

        public override void RotateBy(float angle, ZoomAnimationData animationData)
        {
            if (CurrentFloor?.LastKnownContentInfo != null)
            {
                AdjustZoomAnimationDataDuration(animationData);
                CurrentFloor?.RotateBy(angle, animationData);
            }
            else
            {
                QueueNewZoomCommand(ZoomCommands.RotateBy, angle, animationData);
            }
        }

        /// <summary>
        /// Not queued: with no current floor the call has no effect.
        /// </summary>
        public override void SetMaxZoom(int maxZoom)
        {
            CurrentFloor?.SetMaxZoom(maxZoom);
        }

        /// <summary>
        /// An animated call with a zero or negative duration gets the floor's duration in
        /// milliseconds through AdjustDuration. Explicit durations and calls without animation are
        /// left as they are.
        /// </summary>
        private void AdjustZoomAnimationDataDuration(ZoomAnimationData animationData)
        {
            if (CurrentFloor != null && animationData != null && animationData.Animated && animationData.Duration <= 0)
            {
                animationData.AdjustDuration(CurrentFloor.PanelZoomAnimationDuration);
            }
        }

        /// <summary>
        /// Commands are stored in arrival order and replayed first in, first out.
        /// </summary>
        private void QueueNewZoomCommand(ZoomCommands command, object data, ZoomAnimationData animationData)
        {
            _QueuedZoomCommands?.Enqueue(new QueuedZoomCommand(command, data, animationData));
        }

        /// <summary>
        /// Runs once per load signal. Pending popups are shown first, then queued view commands are
        /// replayed in order through HandleNewCommand, skipping null entries.
        /// </summary>
        private void HandleFloorFullyLoaded()
        {
            _NeedToHandleFloorFullyLoaded = false;
            PopupManager?.ShowPendingPopups();

            if (_QueuedZoomCommands != null && _QueuedZoomCommands.Any())
            {
                while (_QueuedZoomCommands.Any())
                {
                    var queuedCommand = _QueuedZoomCommands.Dequeue();

                    if (queuedCommand != null)
                    {
                        HandleNewCommand(queuedCommand.Command, queuedCommand.Data, queuedCommand.AnimationData);
                    }
                }
            }
        }
        #endregion Zooming, panning, and rotating

        #endregion ========================== Wayfinding UX Features ======================
    }
}
