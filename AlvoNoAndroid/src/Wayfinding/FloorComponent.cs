/*
 * Shows one floor of a wayfinding map: it loads the floor image and layers a you-are-here marker,
 * destination markers, route legs, area polygons and beacon locations over it. Positions given in
 * "actual" floor coordinates are mapped to pixels through one shared CurrentCoordinateSystem.
 * Setters and RefreshCoordinateSystem only store data and raise dirty flags. Update waits until
 * the floor image has render information, runs Setup once, and then rebuilds whichever layer is
 * flagged. CheckStatus then moves the StatusCodes state machine forward, for example holding
 * DrawingRouteLegs until every leg is done and then waiting out the floor's duration.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common.DataManagement;
using Common.Engine;
using ContentManager.DataModel;
using CommonItem.Calculators;
using ZalvaTro.Base;
using ZalvaTro.Download;
using ZalvaTro.Download.Wayfinding;
using ZalvaTro.Wayfinding;
using AlvoNo.Behaviors;
using AlvoNo.WayFinding.Areas;
using AlvoNo.Wayfinding.Locations;
using AlvoNo.Wayfinding.Markers;
using AlvoNo.Wayfinding.Routing;
using Location = ContentManager.DataModel.Location;
using RENRORIX;
using RENRORIX.Component;
using RENRORIX.Contracts;
using RENRORIX.RENRORIXDownload;
using Microsoft.Xna.Framework;


namespace AlvoNo.Wayfinding
{
    public class FloorComponent : GameScreen
    {
        FloorVariableResolver _VariableResolver;

        public const int UnknownFloorIndex = -1;

        /// <summary>
        /// Layer depths are kept distinct and descend from the floor image (1.0) through
        /// destination markers, the you-are-here marker and route legs to popups (0.96), so each
        /// layer has its own fixed depth.
        /// </summary>
        public const float PopupDepth = 0.96f;
        const float FloorImageDepth = 1.0f;
        const float DestinationMarkerDepth = 0.99f;
        const float YouAreHereMarkerDepth = 0.98f;
        const float RouteLegDepth = 0.97f;
        const string FloorImageUrlChangedEvent = "FloorImageUrlChanged";
        /// <summary>
        /// Subtracted from the floor's depth, so polygons end up slightly above it; for example a
        /// base depth of 1.0 gives 1.001.
        /// </summary>
        const float AreaPolygonDepthOffset = -0.001f;

        private ImageComponent _FloorImage;
        private PanelScaler _YouAreHereMarkerPanel;
        private GroupPanel _DestinationMarkerPanel;
        private GroupPanel _RouteLegPanel;
        private MarkerComponentFactory _MarkerFactory;
        /// <summary>
        /// Dirty flags: set by the setters and RefreshCoordinateSystem, and cleared by the matching
        /// Update* method once the layer has been rebuilt.
        /// </summary>
        private bool _DestinationMarkerDataChanged;
        private bool _RouteLegDataChanged;
        private bool _YouAreHereMarkerDataChanged;
        private MarkerComponent _YouAreHereMarker;
        /// <summary>
        /// Game time at which route legs were last created; WaitingFloorDuration measures
        /// FloorData.FloorDuration from this point.
        /// </summary>
        private TimeSpan _FloorDurationStartTime;
        private readonly CmpTransitionCalculator _TransitionInCalculator;
        private MarkerComponent.OnMarkerPressedDelegate _OnChildMarkerPressedCallback;
        private MarkerData _YouAreHereMarkerData;
        /// <summary>
        /// This event will be raised when a route event is triggered by one of the route legs on this floor.
        /// </summary>
        public event EventHandler<RouteEventArgs> RouteEventOccurred;

        public EventHandler<WayfindingEventArgs> PathPointPressed;
        public ImagePanelRenderInformation.OnLastKnownRenderInformationChanged OnFloorImageLoaded;

        public IExpandingDataHelper DataHelper { get; }
        public FloorData FloorData { get; }
        public List<AreaPolygonComponent> AreaComponents { get; private set; }
        public CoordinateSystem CurrentCoordinateSystem { get; }

        public int FloorIndex => this.FloorData.FloorIndex;
        public List<BeaconLocationComponent> LocationComponents { get; } = new List<BeaconLocationComponent>();
        public MarkerData YouAreHereMarkData
        {
            get { return _YouAreHereMarkerData;}
            set
            {
                // Setting the value, even to the same value or null, makes the next scaled Update
                // rebuild the marker.
                _YouAreHereMarkerDataChanged = true;
                _YouAreHereMarkerData = value;
            }
        }
        private readonly List<MarkerData> _DestinationMarkerDataCollection = new List<MarkerData>();
        private readonly List<RouteLegData> _RouteLegDataCollection = new List<RouteLegData>();
        /// <summary>
        /// Starts false, so the constructor's first RefreshCoordinateSystem(null) counts as a
        /// change and flags every layer.
        /// </summary>
        private bool _LastUsedCoordinateSystemNative;

        /// <summary>
        /// True once the image has reported render information through OnNewRenderPanelSetUp; until
        /// then Update skips Setup and all layer rebuilds.
        /// </summary>
        bool FloorImageScaled => this._FloorImage?.LastKnownRenderInformation != null;

        public FloorComponent(
            IGameScreen parentScreen,
            IMCPContentMgr contentManager,
            PanelScaler panel,
            IExpandingDataHelper dataHelper,
            BehaviorManager behaviorManager,
            FloorData floorData,
            MarkerComponent.OnMarkerPressedDelegate markerPressedCallback,
            List<LocationAssetData> locationAssets
        )
            : base(
                parentScreen,
                contentManager,
                "FloorComponent",
                panel,
                parentScreen.Width,
                parentScreen.Height
            )
        {
            if (dataHelper == null)
                throw new ArgumentNullException(nameof(dataHelper));
            if (floorData == null)
                throw new ArgumentNullException(nameof(floorData));
            this.DataHelper = dataHelper;
            this.FloorData = floorData;

            this.ClipToRegion = true;
            // Origin and Position are both the centre, e.g. (960, 540) for a 1920x1080 parent, so
            // the component sits at the centre with no net offset.
            this.Origin = new Vector2(this.Width / 2.0f, this.Height / 2.0f);
            this.Position = this.Origin; 

            // Set up the basic objects in proper sequence
            this._TransitionInCalculator =
                CmpTransitionCalculatorFactory.CreateCalculator(this, this.FloorData.FloorTransitionInData, true);

            this.AddComponent(this.Parent);
            this.CreateFloorImage();
            // The watcher is registered only here; the change callback reloads with addWatcher
            // false, so the same event is never registered twice.
            this.LoadFloorImage(addWatcher: true);
            this.UpdateStatus(StatusCodes.Created);

            if (this.Panel != null)
            {
                this.Panel.SupportsZoomableControls = true;
                this.Panel.SetMaxZoom(6);
            }

            this.CurrentCoordinateSystem = new CoordinateSystem();
            // Must come after the coordinate system exists and before the area polygons and beacon
            // locations, which are all handed this same instance.
            this.RefreshCoordinateSystem(null);

            this._VariableResolver = new FloorVariableResolver(this, this.DataHelper.Variables, this.ECHelper);
            this._VariableResolver.ResolveVariables();


            this._OnChildMarkerPressedCallback = markerPressedCallback;
            // At this point LastKnownContentInfo may not be set yet; OnMapImageRenderDataChanged
            // adjusts the polygons again once the image reports its render size.
            this.InitializeAreaPolygons(behaviorManager);

            if (locationAssets != null && locationAssets.Any())
            {
                foreach (LocationAssetData lad in locationAssets)
                {
                    // Each location shares CurrentCoordinateSystem and is re-adjusted whenever the
                    // floor image's render information changes.
                    this.LocationComponents.Add(new BeaconLocationComponent(this, this._ContentManager, this, lad, this.CurrentCoordinateSystem));
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Setup has to run before the marker updates because it creates the panels and
            // _MarkerFactory they use. CheckStatus runs last, so a status set in this frame
            // (SetupCompleted, DrawingRouteLegs) is checked in the same frame.
            if (this.FloorImageScaled)
            {
                // Set up once the floor image is scaled and ready to go
                if (base.StatusCode == (int)StatusCodes.Created)
                    this.Setup();
                if (this._YouAreHereMarkerDataChanged)
                    this.UpdateYouAreHereMarker();
                if (this._DestinationMarkerDataChanged)
                    this.UpdateDestinationMarkers();
                if (this._RouteLegDataChanged)
                    this.UpdateRouteLegs(gameTime);
            }
            this.CheckStatus(gameTime);
            base.Update(gameTime);
        }

        /// <summary>
        /// Clears the component for another floor view.  Useful for cycling from one
        /// floor to another without having to dispose and rebuild.
        /// </summary>
        /// <param name="clearYahMarker">If true, the you-are-here associated with this
        /// floor will be cleared.</param>
        /// <param name="resetZoom">If true, the 'target' zoom value for this floor's content panel will
        /// be reset to the 'normal' level.</param>
        public void Clear(bool clearYahMarker = false, bool resetZoom = true)
        {
            // Goes through the property so the dirty flag is raised and the existing marker is
            // disposed on the next update.
            if (clearYahMarker)
                this.YouAreHereMarkData = null;
            this.SetDestinationMarkerData(null);
            this.SetRouteLegData(null);
            if (resetZoom)
                this.ZoomPanelOnVisibleCenter(1f, this.PanelZoomAnimationDuration);
            // Relies on the enum order: only DrawingRouteLegs, WaitingFloorDuration and Done drop
            // back to Ready, while Created and SetupCompleted are left alone so Setup is not
            // skipped.
            if (base.StatusCode > (int)FloorComponent.StatusCodes.Ready)
                this.UpdateStatus(FloorComponent.StatusCodes.Ready);
        }

        public void Show(bool transitionIn)
        {
            this.Visible = true;
            // The zoom is reset to 1 on every show, whether or not a transition is requested.
            this.ZoomPanelOnVisibleCenter(1f, this.PanelZoomAnimationDuration);
            if (transitionIn)
                this.TransitionIn();
        }

        public void TransitionIn()
        {
            this._TransitionInCalculator.Transition(this, this._Engine.CurrentGameTime);
        }

        /// <summary>
        /// Hides the component and, optionally, clears the floor display.
        /// </summary>
        /// <param name="clearFloor"></param>
        public void Hide(bool clearFloor)
        {
            this.Visible = false;
            // Clear(true) also removes the you-are-here marker and resets the zoom.
            if (clearFloor)
                this.Clear(true);
        }

        public void SetDestinationMarkerData(IEnumerable<MarkerData> destinationMarkerDataCollection)
        {
            // The flag is raised only on a real change: clearing a non-empty list or adding at
            // least one item. An empty list followed by an empty input causes no rebuild.
            if (this._DestinationMarkerDataCollection.Count > 0)
            {
                this._DestinationMarkerDataCollection.Clear();
                this._DestinationMarkerDataChanged = true;
            }

            if (destinationMarkerDataCollection == null)
                return; // Removing markers and...

            this._DestinationMarkerDataCollection.AddRange(destinationMarkerDataCollection);
            // The |= keeps a true set by the clearing step above when the new input is empty.
            this._DestinationMarkerDataChanged |= this._DestinationMarkerDataCollection.Count > 0;
        }

        public void SetRouteLegData(IEnumerable<RouteLegData> routeLegDataCollection)
        {
            // Same change-only flagging as SetDestinationMarkerData, applied to the route leg
            // list.
            if (this._RouteLegDataCollection.Count > 0)
            {
                this._RouteLegDataCollection.Clear();
                this._RouteLegDataChanged = true;
            }

            if (routeLegDataCollection == null)
                return; // Removing route and...

            this._RouteLegDataCollection.AddRange(routeLegDataCollection);
            this._RouteLegDataChanged |= this._RouteLegDataCollection.Count > 0;
        }

        public override void Dispose()
        {
            // Children are disposed and the event delegates are dropped before base.Dispose so no
            // callbacks reach a disposed floor.
            this.LocationComponents?.ForEach(a => a.Dispose());
            this.LocationComponents?.Clear();
            this.OnFloorImageLoaded = null;
            this.DisposeAreaComponents();
            this._YouAreHereMarker?.Dispose();
            this._YouAreHereMarker = null;
            this._YouAreHereMarkerPanel?.Dispose();
            this._YouAreHereMarkerPanel = null;
            this._DestinationMarkerPanel?.Dispose();
            this._DestinationMarkerPanel = null;
            this._RouteLegPanel?.Dispose();
            this._RouteLegPanel = null;
            this._FloorImage?.Dispose();
            this._FloorImage = null;
            this._VariableResolver?.Dispose();
            this._VariableResolver = null;
            this._OnChildMarkerPressedCallback = null;
            this.RouteEventOccurred = null;
            this.PathPointPressed = null;
            base.Dispose();
        }

        public RoutePointFeatureSet GetBreadcrumb(int breadcrumbIndex)
        {
            // Returns null before Setup has created the route leg panel, or when no leg is the
            // master route; only the first master leg is asked.
            return this._RouteLegPanel?
                    .GroupMembers
                    .OfType<RouteLegComponent>()
                    .FirstOrDefault(r => r.IsMasterRoute)?
                    .GetBreadcrumb(breadcrumbIndex);
        }

        /// <summary>
        /// Given a position on the floor image (i.e. a 'Pixel' position with respect to the floor image at its
        /// current size), return the correct location when the floor image is drawn.  This is important for
        /// 'glued' components on the floor, or on the entire floor as a group.
        /// </summary>
        /// <param name="actualPosition">The actual device-relateive location to be converted.</param>
        /// <returns>The location relative to the floor image a it is currently rendered.</returns>
        public PointD ConvertToRenderPosition(PointD actualPosition)
        {
            // A floor image must always be present
            var ri = this._FloorImage.LastKnownRenderInformation;
            // Example: with RenderScale 0.5 and RenderPosition (100, 40), the point (200, 300)
            // becomes (200*0.5+100, 300*0.5+40) = (200, 190).
            if (ri == null)
            {   // May be too early in the cycle, return the argument as is.
                return actualPosition;
            }
            return new PointD(actualPosition.X * ri.RenderScale + ri.RenderPosition.X,
                              actualPosition.Y * ri.RenderScale + ri.RenderPosition.Y);
        }

        #region ZoomableControls

        public override void PanTo(int x, int y, int floor, ZoomAnimationData animationData)
        {
            // Change 'actual' coordinate to physical device position
            double px, py;
            // Pixel results are cast to int, so any fractional part is truncated before the base
            // pan.
            this.CurrentCoordinateSystem.ActualToPixels(x, y, out px, out py);
            base.PanTo((int)px, (int)py, floor, animationData);
        }

        public override void PanToBreadcrumb(int breadcrumbIndex, ZoomAnimationData animationData)
        {
            var breadcrumb = this.GetBreadcrumb(breadcrumbIndex);
            if (breadcrumb == null)
                return;
            MapLocation l = breadcrumb.Point.Location;
            // Passes actual coordinates to this class's PanTo, which does the single conversion to
            // pixels; converting here as well would apply it twice.
            this.PanTo((int)l.X, (int)l.Y, this.FloorIndex, animationData);
        }

        public override void ZoomToBreadcrumb(float scale, int breadcrumbIndex, ZoomAnimationData animationData)
        {
            var breadcrumb = this.GetBreadcrumb(breadcrumbIndex);
            if (breadcrumb == null)
                return;
            MapLocation l = breadcrumb.Point.Location;
            // The coordinates go to this class's ZoomToPoint override, which converts them to
            // pixels.
            this.ZoomToPoint(scale, (int)l.X, (int)l.Y, this.FloorIndex, animationData);
        }

        public override void ZoomAboutPoint(float scale, int x, int y, int floor, ZoomAnimationData animationData)
        {
            // Change 'actual' coordinate to physical device position
            double px, py;
            this.CurrentCoordinateSystem.ActualToPixels(x, y, out px, out py);
            base.ZoomAboutPoint(scale, (int)px, (int)py, floor, animationData);
        }

        public override void ZoomToPoint(float scale, int x, int y, int floor, ZoomAnimationData animationData)
        {
            // Change 'actual' coordinate to physical device position
            double px, py;
            this.CurrentCoordinateSystem.ActualToPixels(x, y, out px, out py);
            base.ZoomToPoint(scale, (int)px, (int)py, floor, animationData);
        }

        public override void ZoomToRect(int x1, int y1, int x2, int y2, int floor, ZoomAnimationData animationData)
        {
            // Change 'actual' coordinate to physical device position
            double px1, py1, px2, py2;
            // Each corner is converted on its own, so the rectangle keeps the corner order the
            // caller gave.
            this.CurrentCoordinateSystem.ActualToPixels(x1, y1, out px1, out py1);
            this.CurrentCoordinateSystem.ActualToPixels(x2, y2, out px2, out py2);
            base.ZoomToRect((int)px1, (int)py1, (int)px2, (int)py2, floor, animationData);
        }
        #endregion ZoomableControls

        public bool PauseRoute()
        {
            var lps = this._RouteLegPanel?.GroupMembers.OfType<RouteLegComponent>();
            // False when the panel does not exist yet; with a panel but no legs the result is true
            // because no leg failed.
            if (lps == null)
                return false;

            bool pausedAll = true;
            foreach (var lp in lps)
                pausedAll &= lp.PauseRoute();
            return pausedAll;
        }

        public bool ResumeRoute()
        {
            var lps = this._RouteLegPanel?.GroupMembers.OfType<RouteLegComponent>();
            if (lps == null)
                return false;

            bool resumedAll = true;
            foreach (var lp in lps)
                resumedAll &= lp.ResumeRoute();
            return resumedAll;
        }

        #region PrivateMethods

        private void Setup()
        {
            // The floor image is 'reset' in various places, and the Size property may get changed
            // to match the screen.  If so, we have to keep the actual image size (CommonItem texture)
            // and the screen size separate.
            int imageWidth = this._FloorImage.ImageSize.X;
            int imageHeight = this._FloorImage.ImageSize.Y;
            // Each panel is given the image's native size as content dimensions but is sized and
            // placed to match the rendered image, so content laid out in image pixels lines up
            // with the drawn floor.
            int renderWidth = this._FloorImage.LastKnownRenderInformation?.RenderWidth ?? this._FloorImage.Width;
            int renderHeight = this._FloorImage.LastKnownRenderInformation?.RenderHeight ?? this._FloorImage.Height;
            Vector2 renderPosition = this._FloorImage.LastKnownRenderInformation?.RenderPosition ?? this._FloorImage.Position;

            this._YouAreHereMarkerPanel = new PanelScaler(this, this._ContentManager, this.Panel, "YouAreHereMarkerPanel", imageWidth, imageHeight)
            {
                Width = renderWidth,
                Height = renderHeight,
                Position = renderPosition,
                Depth = YouAreHereMarkerDepth
            };

            // Creates uniformly-scaled panel.  Using any contaniner attributes except "height=scale"
            // would invalidate the correct scaling, and change the normalized coordinates for the
            // markers.
            this._DestinationMarkerPanel = new GroupPanel(this, this._ContentManager, this.Panel, "MarkerPanel", imageWidth, imageHeight)
            {
                Width = renderWidth,
                Height = renderHeight,
                Position = renderPosition,
                Depth = DestinationMarkerDepth
            };
            // Creates uniformly-scaled panel.  Using any contaniner attributes except "height=scale"
            // would invalidate the correct scaling, and change the normalized coordinates for the
            // markers.
            this._RouteLegPanel = new GroupPanel(this, this._ContentManager, this.Panel, "RouteLegPanel", imageWidth, imageHeight)
            {
                Width = renderWidth,
                Height = renderHeight,
                Position = renderPosition,
                Depth = RouteLegDepth
            };

            // The factory is created only here, which is why marker updates must wait until Setup
            // has run.
            this._MarkerFactory = new MarkerComponentFactory(this, this._ContentManager, this.DataHelper);
            this.UpdateStatus(StatusCodes.SetupCompleted);
        }

        private void CreateFloorImage()
        {
            // Guard so a repeated call never creates a second image or a second render-info
            // subscription.
            if (this._FloorImage != null)
                return;
            this._FloorImage = new ImageComponent(this, this._ContentManager, this.Panel)
            {
                Width = this.Width,
                Height = this.Height,
                ScaleMode = ImageScaleMode.MaintainAspectRatio.ToString(),
                Depth = FloorImageDepth
            };
            // This subscription is what eventually makes FloorImageScaled true and lets Setup run.
            this._FloorImage.OnNewRenderPanelSetUp += this.OnMapImageRenderDataChanged;
        }

        private void LoadFloorImage(bool addWatcher)
        {
            IAssetTicket assetTicket = null;
            IMCPSystemEventCollection systemEventCollection = new RENRORIXSystemEventCollection();
            this.DataHelper.AllowExpandToContent = true;
            // The system events collected during expansion are what the watcher below registers
            // for image URL changes.
            this.DataHelper.ExpandFile(this.FloorData.FloorImageUrl, 30000d, ref assetTicket, systemEventCollection, false);
            if (assetTicket != null)
            {
                // A file-backed ticket is read directly; any other storage is fetched again
                // through the content manager.
                if (assetTicket.Storage.Medium == AssetStorageMedium.File)
                {
                    this._FloorImage.Read(assetTicket);
                }
                else
                {   // remote, we need to 'detour' via the content-manager because we can't properly
                    // initialize a CT with time-out from property widgets.
                    var imageContent = WayfindingHelper.GetImageContentFromTicket(assetTicket);
                    //Not using image controls(Freetype/browser) and passing in actual image content
                    if (imageContent != null)
                    {
                        // The update interval is written in milliseconds with invariant culture so
                        // the string does not depend on the device locale.
                        var contentUrl = new AssetUrl()
                        {
                            UpdateIntervalString = imageContent.UpdateInterval.TotalMilliseconds.ToString(
                                CultureInfo.InvariantCulture)
                        };
                        contentUrl.UpdatedUrl(imageContent.DynamicUrl.GetResolved(null));
                        // The first ticket is disposed and cleared before the second expansion
                        // writes into the same reference.
                        assetTicket.Dispose();
                        assetTicket = null;
                        this.DataHelper.ExpandFile(contentUrl, ref assetTicket, systemEventCollection);
                        if (assetTicket != null)
                        {
                            this._FloorImage.Read(assetTicket);
                        }
                    }
                }
            }

            if (addWatcher)
                if (systemEventCollection.Events.Any())
                    this.ECHelper.Add(FloorImageUrlChangedEvent, systemEventCollection, this.FloorImageUrlChangedCallback);
        }

        private void FloorImageUrlChangedCallback(IMCPSystemEventCollection eventCollection)
        {
            this.LoadFloorImage(addWatcher: false);
        }

        private void UpdateYouAreHereMarker()
        {
            this._YouAreHereMarker?.Dispose();
            this._YouAreHereMarker = null;
            if (this.YouAreHereMarkData != null)
            {
                this._YouAreHereMarker = this._MarkerFactory.Create(this._YouAreHereMarkerPanel, this.YouAreHereMarkData);
                this._YouAreHereMarker.Depth = FloorComponent.YouAreHereMarkerDepth;
                // The position set by the factory is treated as an actual coordinate and converted
                // to pixels here.
                this.UpdateMarkerPositionFromActual(this._YouAreHereMarker.Position);
            }
            // Cleared even when there is no marker data, so a null value just leaves the marker
            // removed.
            this._YouAreHereMarkerDataChanged = false;
        }

        private void UpdateDestinationMarkers()
        {
            this._DestinationMarkerPanel.DisposeGroupMembers();
            foreach (MarkerData markerData in this._DestinationMarkerDataCollection
                        .Where(md => md.MarkerProperties.IsAnimated || !string.IsNullOrWhiteSpace(md.MarkerText)))
            {
                MarkerComponent component = this._MarkerFactory.Create(this._DestinationMarkerPanel, markerData);
                component.Depth = FloorComponent.DestinationMarkerDepth;
                component.OnMarkerPressed = this._OnChildMarkerPressedCallback;
                // GetAreaPolygonComponentForMarker may return null when no polygon matches.
                component.SetAssociatedPolygons(this.GetAreaPolygonComponentForMarker(markerData));
                // The factory position is taken as actual floor coordinates and turned into
                // pixels.
                component.Position = this.CurrentCoordinateSystem.ActualToPixelsVector(component.Position);
            }
            this._DestinationMarkerDataChanged = false;
        }

        private void UpdateRouteLegs(GameTime gameTime)
        {

            // Old legs are always disposed, so an empty collection simply removes the route.
            this._RouteLegPanel.DisposeGroupMembers();

            // There 'could' be multiple legs per floor, documention doesn't state whether or not that
            // is correct, but all ticket & floor processing is based on that assumption.  Iterate
            // thru the legs one at a time although we can probably collapse the code once we know how to
            // properly handle multiple legs.

            if (this._RouteLegDataCollection.Any())
            {
                int imageWidth = this._FloorImage.ImageSize.X;
                int imageHeight = this._FloorImage.ImageSize.Y;
                // The leg's Position and Origin are both the image centre, e.g. (1000, 500) for a
                // 2000x1000 image, so the leg covers the image with no offset.
                Vector2 panelPosition = new Vector2(imageWidth / 2.0f, imageHeight / 2.0f);
                Vector2 panelOrigin = panelPosition;

                foreach (RouteLegData rld in this._RouteLegDataCollection)
                {
                    RouteLegComponent routeLegComponent = new RouteLegComponent(this, this._ContentManager, this._RouteLegPanel, this.DataHelper, rld, this.CurrentCoordinateSystem)
                    {
                        Width = imageWidth,
                        Height = imageHeight,
                        Position = panelPosition,
                        Origin = panelOrigin,
                        Depth = RouteLegDepth,
                        Initialized = true
                    };
                    // Events are re-raised with this floor as the sender, so listeners never need
                    // the individual leg.
                    routeLegComponent.RouteEventOccurred += (sender, e) => this.RouteEventOccurred?.Invoke(this, e);
                    routeLegComponent.PathPointPressed += (sender, e) => this.PathPointPressed?.Invoke(this, e);
                }

                // Since the content may not have been fully loaded, we can't advance until all the route legs are
                // in the proper status.
                this.UpdateStatus(StatusCodes.DrawingRouteLegs);
                // The status moves to DrawingRouteLegs only when legs exist; with none it is left
                // as it was.
                this._FloorDurationStartTime = gameTime.TotalGameTime;
            }
            this._RouteLegDataChanged = false;
        }

        private void OnMapImageRenderDataChanged(ImagePanelRenderInformation newInformation)
        {
            this.LastKnownContentInfo = newInformation;
            // Area polygons and beacon locations are re-fitted on every change to the rendered
            // image size or position, not just the first load.
            this.AreaComponents?.ForEach(a => a.AdjustAreaPolygonForFloorImage(this.LastKnownContentInfo));
            this.LocationComponents?.ForEach(a => a.AdjustBeaconCoordinatesForLoadedFloorImage(this.LastKnownContentInfo));
            this.OnFloorImageLoaded?.Invoke(newInformation);
        }

        private void UpdateStatus(StatusCodes newStatusCode)
        {
            base.StatusCode = (int)newStatusCode;
        }

        private void CheckStatus(GameTime gameTime)
        {
            switch ((StatusCodes)base.StatusCode)
            {
                case StatusCodes.SetupCompleted:
                    this.UpdateStatus(StatusCodes.Ready);
                    break;
                case StatusCodes.DrawingRouteLegs:
                    // With no legs there is nothing to wait for, so the status goes straight to
                    // Done, skipping the floor duration.
                    if (this._RouteLegPanel.GroupMembers.Any())
                    {   // Don't advance until all route legs are 'completed'.
                        if (!this._RouteLegPanel.GroupMembers.All(
                            s => s.StatusCode == (int) RouteLegComponent.StatusCodes.Done))
                            break;
                        this.UpdateStatus(StatusCodes.WaitingFloorDuration);
                    }
                    else
                    {   // No route legs, nothing to wait for
                        this.UpdateStatus(StatusCodes.Done);
                    }
                    break;
                case StatusCodes.WaitingFloorDuration:
                    // Example: legs finish with the start time at 10 s and FloorDuration at 5 s;
                    // at 14 s dt is 4 s and the status stays; at 15 s dt equals 5 s and the status
                    // becomes Done.
                    TimeSpan dt = gameTime.TotalGameTime - this._FloorDurationStartTime;
                    if (dt < this.FloorData.FloorDuration)
                        break;
                    this.UpdateStatus(StatusCodes.Done);
                    break;
                case StatusCodes.Unknown:
                case StatusCodes.Created:
                case StatusCodes.Ready:
                case StatusCodes.Done:
                    // Do nothing
                    break;
                default:
                    // An unrecognised value is logged and replaced with Ready instead of being
                    // left in place.
                    _Log.Warn($"{nameof(FloorComponent)}.{nameof(CheckStatus)}: Unrecognized {nameof(this.StatusCode)} value '{this.StatusCode}'.  " +
                              $"Updating {nameof(this.StatusCode)} to {nameof(StatusCodes.Ready)}.");
                    this.UpdateStatus(StatusCodes.Ready);
                    break;
            }
        }

        #region Coordinate System
        public void RefreshCoordinateSystem(CoordinateSystemDefinition variableCoorDefinition)
        {
            // NOTE: Coordinate system is updated each time new ticket is expanded.
            bool coordinateSystemModified = false;
            // A variable definition always counts as a change. The native definition counts only
            // when switching away from a variable one, or on the first call, so two null calls in
            // a row flag the layers only once.
            if (variableCoorDefinition != null)
            {   // Variable-coordinate transform
                this.CurrentCoordinateSystem.Configure(variableCoorDefinition);
                coordinateSystemModified = true;
                this._LastUsedCoordinateSystemNative = false;
            }
            else
            {   // Native coordinate system from JSON data.
                this.CurrentCoordinateSystem.Configure(this.FloorData.NativeCoordinateDefinition);
                coordinateSystemModified = !this._LastUsedCoordinateSystemNative;
                this._LastUsedCoordinateSystemNative = true;
            }

            // If the coordinate system has now been modified, all the markers have to be updated.
            if (coordinateSystemModified)
            {
                // The flags make the next scaled Update rebuild every layer in the new
                // coordinates.
                this._YouAreHereMarkerDataChanged = true;
                this._DestinationMarkerDataChanged = true;
                this._RouteLegDataChanged = true;
            }
        }
        #endregion Coordinate System
        /// <summary>
        /// Returns true only when the converted pixel position differs from the old one; with no
        /// marker it returns false.
        /// </summary>
        public bool UpdateMarkerPositionFromActual(Vector2 position)
        {
            bool updatedPosition = false;
            if (this._YouAreHereMarker != null)
            {
                Vector2 oldPosition = this._YouAreHereMarker.Position;
                this._YouAreHereMarker.Position = this.CurrentCoordinateSystem.ActualToPixelsVector(position);
                updatedPosition = (this._YouAreHereMarker.Position != oldPosition);
            }
            return updatedPosition;
        }

        private void InitializeAreaPolygons(BehaviorManager behaviorManager)
        {
            // Existing polygons are disposed first, so calling this again does not leave the old
            // components behind.
            this.DisposeAreaComponents();
            this.AreaComponents = new List<AreaPolygonComponent>();

            if (this.FloorData != null && this.FloorData.FloorAreaPolygons != null &&
                this.FloorData.FloorAreaPolygons.Any())
            {
                this.FloorData.FloorAreaPolygons.ForEach(a =>
                {
                    AreaPolygonComponent apc = new AreaPolygonComponent(this, this._ContentManager,
                        base.Panel, a, this.FloorData.FloorTopology?.AreaAttributeNames, this.DataHelper?.Variables,
                        behaviorManager, this.CurrentCoordinateSystem);
                    // Subtracting the negative offset adds 0.001 to the floor's depth.
                    apc.Depth = base.Depth - AreaPolygonDepthOffset;
                    apc.Scale = base.Scale;
                    // LastKnownContentInfo may still be unset here; the polygons are adjusted
                    // again in OnMapImageRenderDataChanged.
                    apc.AdjustAreaPolygonForFloorImage(this.LastKnownContentInfo);
                    this.AreaComponents.Add(apc);
                });
            }
        }

        private void DisposeAreaComponents()
        {
            if (this.AreaComponents != null)
            {
                this.AreaComponents.ForEach(a => a.Dispose());
                this.AreaComponents.Clear();
            }
        }

        private List<AreaPolygonComponent> GetAreaPolygonComponentForMarker(MarkerData markerData)
        {
            // Returns null, not an empty list, when the marker, the floor data or the matches are
            // missing.
            List<AreaPolygonComponent> retval = null;
            if (markerData != null && this.FloorData != null)
            {
                // NOTE: Apparently AreaAttributeValues is '*always* populated (an empty string) and not null.
                List<Polygon> matchedPolygons = this.FloorData.GetMatchingAreaPolygonsFromMarker(markerData);
                if (matchedPolygons != null && matchedPolygons.Any() &&
                    this.AreaComponents != null && this.AreaComponents.Any())
                {
                    retval = new List<AreaPolygonComponent>();
                    foreach (Polygon polygon in matchedPolygons)
                    {
                        this.AreaComponents.ForEach(
                            a => { if (a.AttachedPolygon.OriginalPolygon == polygon && !retval.Contains(a))
                                        retval.Add(a); });
                    }
                }
            }

            return retval;
        }

        #endregion PrivateMethods
        #region Status Codes

        public enum StatusCodes
        {
            /// <summary>
            /// Clear compares against Ready numerically, so these members must keep their order:
            /// Created 0 through Done 5.
            /// </summary>
            Unknown = -1,
            Created,
            SetupCompleted,
            Ready,
            DrawingRouteLegs,
            WaitingFloorDuration,
            Done
        }

        #endregion Status Codes
    }
}
