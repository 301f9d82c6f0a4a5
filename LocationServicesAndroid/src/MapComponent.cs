/*
 * Shows a map image with a tracker image over it; both use a pinch-zoom panel as their scaler, and
 * this component forwards its size, position, origin and scale to that panel. The owner first
 * calls SetNewMapData and SetNewTrackerData, which create the two images and store the geographic
 * bounds and tracker origin. It then loads images through SetMapImage and SetTrackerImage, which
 * do nothing until those images exist. Location callbacks only raise a locked flag; the next
 * Update clears it and slides the tracker to the last known best location, mapped from longitude
 * and latitude to map pixels.
 */
using GPSServices.GPS;
using RENRORIX;
using RENRORIX.Component;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using System;

namespace LocationServices
{
    public class MapComponent : ScreenComponent
    {
        private ImageComponent _MapImageComponent = null;

        private ImageComponent _TrackerComponent = null;
        private PanelScaler _PinchZoomRotatePanel;

        /// <summary>
        /// Geographic bounds, with X holding longitude and Y holding latitude, as
        /// GetVectorPositionByGPS reads them.
        /// </summary>
        public DoubleVector2 TopLeft { get; private set; }

        public DoubleVector2 BotRight { get; private set; }

        /// <summary>
        /// Extent of the bounds. It stays (0, 0) until SetNewMapData receives corners that differ,
        /// and while either part is zero GetVectorPositionByGPS returns Vector2.Zero.
        /// </summary>
        public DoubleVector2 Size { get; private set; } = new DoubleVector2(0, 0);

        /// <summary>
        /// Tracker origin as fractions of the tracker's own size, so (0.5, 0.5) puts the point that
        /// follows the location at the image centre.
        /// </summary>
        public Vector2 TrackerPercentOrigin { get; private set; } = Vector2.Zero;

        public int MinTimeIntervalMSGPS { get; private set; }

        public int MinMeterIntervalMSGPS { get; private set; } = 0;

        public override int Width
        {
            // Size comes from the zoom panel, so resizing this component resizes the panel that
            // both images use.
            get { return _PinchZoomRotatePanel.Width; }
            set { _PinchZoomRotatePanel.Width = value; }
        }

        public override int Height
        {
            get { return _PinchZoomRotatePanel.Height; }
            set { _PinchZoomRotatePanel.Height = value; }
        }

        /// <summary>
        /// Overriden to forward to the pinch zoomer
        /// </summary>
        public override Vector2 Position
        {
            get { return _PinchZoomRotatePanel.Position; }
            set { _PinchZoomRotatePanel.Position = value; }
        }

        /// <summary>
        /// Overriden to forward to the pinch zoomer
        /// </summary>
        public override Vector2 Origin
        {
            get { return _PinchZoomRotatePanel.Origin; }
            set { _PinchZoomRotatePanel.Origin = value; }
        }
        /// <summary>
        /// Overriden to forward to the pinch zoomer
        /// </summary>
        public override Vector2 RelativeOrigin
        {
            get { return _PinchZoomRotatePanel.RelativeOrigin; }
            set { _PinchZoomRotatePanel.RelativeOrigin = value; }
        }
        /// <summary>
        /// Overriden to forward to the pinch zoomer
        /// </summary>
        public override Vector2 Scale
        {
            get { return _PinchZoomRotatePanel.Scale; }
            // The panel is assigned in the constructor body, after the base constructor has run,
            // so a Scale set during base construction finds it null and is skipped.
            set { if (_PinchZoomRotatePanel != null) { _PinchZoomRotatePanel.Scale = value; } }
        }
        public override float Depth
        {
            get { return base.Depth; }
            // Keeps the tracker 0.001 below the map's depth, the same offset
            // CreateTrackerImageComponent applies. For example, a value of 0.5 gives the map 0.5
            // and the tracker 0.499.
            set
            {
                base.Depth = value;
                _PinchZoomRotatePanel.Depth = value;

                if (_MapImageComponent != null)
                {
                    //map should be in the MapComponent depth spot
                    _MapImageComponent.Depth = value;
                }

                if (_TrackerComponent != null)
                {
                    _TrackerComponent.Depth = value - 0.001f;
                }
            }
        }

        /// <summary>
        /// Set by OnLocationChanged and cleared by Update, both under _UpdateLock, so any number of
        /// location callbacks between two updates produce one tracker move.
        /// </summary>
        private bool _NeedToUpdateLocation = false;
        private object _UpdateLock = new object();

        /// <summary>
        /// Key under which this component registers with the location service.
        /// ConfigureTrackingIntervals starts updates with it, and Dispose and the finalizer stop
        /// them with it.
        /// </summary>
        public readonly Guid ComponentUniqueGuid = Guid.NewGuid();

        /// <summary>
        ///     components must have references to the parent screen, content manager, scaler and 
        ///     file path at construction
        /// </summary>
        public MapComponent(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
            : base(parentScreen, contentManager, panel)
        {
            // The zoom panel is built on the passed panel with its name, width and height, and
            // both images later take it as their scaler, so pinch gestures act on map and tracker
            // together.
            _PinchZoomRotatePanel = new PanelScaler(parentScreen, contentManager, panel, panel.Name + "-ZoomPanel", panel.Width, panel.Height);
            // Registered for the component's lifetime and removed again in Dispose.
            GPSServices.GPS.ZALVATROLocationService.Instance.AddOnLocationChangedListener(OnLocationChanged);

            // call this after any components are created and added to the compnent list so we know 
            // the component is set up and has data to work on
            Initialized = true;
        }

        ~MapComponent()
        {
            GPSServices.GPS.ZALVATROLocationService.Instance.StopListeningForUpdates(ComponentUniqueGuid);
        }

        /// <summary>
        /// The given coordinates are not used; UpdateTrackerImagePosition reads the last known best
        /// location itself when Update handles the flag.
        /// </summary>
        private void OnLocationChanged(double lat, double lon)
        {
            lock (_UpdateLock)
            {
                _NeedToUpdateLocation = true;
            }
        }

        public override bool AddComponent()
        {
            // Each child image that exists is added along with this component. Either may still be
            // null if SetNewMapData or SetNewTrackerData has not run.
            if (_MapImageComponent != null)
            {
                _MapImageComponent.AddComponent();
            }
            if (_TrackerComponent != null)
            {
                _TrackerComponent.AddComponent();
            }

            return base.AddComponent();
        }

        public override bool AddComponent(GameScreen parent)
        {
            if (_MapImageComponent != null)
            {
                _MapImageComponent.AddComponent(parent);
            }
            if (_TrackerComponent != null)
            {
                _TrackerComponent.AddComponent(parent);
            }

            return base.AddComponent(parent);
        }

        /// <summary>
        /// Removes the child images that exist, then this component, mirroring AddComponent.
        /// </summary>
        public override void RemoveComponent()
        {
            if (_MapImageComponent != null)
            {
                _MapImageComponent.RemoveComponent();
            }
            if (_TrackerComponent != null)
            {
                _TrackerComponent.RemoveComponent();
            }

            base.RemoveComponent();
        }

        public override void Update(GameTime gameTime)
        {
            lock (_UpdateLock)
            {
                if (_NeedToUpdateLocation)
                {
                    _NeedToUpdateLocation = false;
                    // This runs inside the lock, so a callback arriving meanwhile waits, and its
                    // flag is handled on the next Update.
                    UpdateTrackerImagePosition();
                }
            }
            
            base.Update(gameTime);
        }

        private void UpdateTrackerImagePosition()
        {
            if (_TrackerComponent != null)
            {
                IFWILocation loc = GPSServices.GPS.ZALVATROLocationService.Instance.GetLastKnownBestLocation();
                // A null location or zero-sized bounds gives Vector2.Zero, so the tracker slides
                // to position zero.
                Vector2 position = GetVectorPositionByGPS(loc);

                // Slide the tracker to the mapped location. Ignoring minTime, minDistance completely for now
                _TrackerComponent.TransHelper.SlideWindow(_Engine.CurrentGameTime,
                    position,
                    _TrackerComponent.Width,
                    _TrackerComponent.Height,
                    SLIDE_DURATION,
                    false,
                    AnimationTypes.Linear);
            }
        }

        public const int SLIDE_DURATION = 1000;

        /// <summary>
        /// Maps a location to map-image pixels. Example: TopLeft (-122.5, 37.8) and BotRight
        /// (-122.3, 37.7) give Size (0.2, 0.1); longitude -122.4 gives X 0.5, latitude 37.75 gives
        /// Y 0.5, and an 800 by 600 map yields (400, 300).
        /// </summary>
        private Vector2 GetVectorPositionByGPS(IFWILocation location)
        {
            Vector2 position = Vector2.Zero;

            if (location != null && Size.X != 0 && Size.Y != 0 && _MapImageComponent != null)
            {
                // Longitude grows to the right and latitude falls downward, so TopLeft has to be
                // west and north of BotRight. Otherwise points inside the bounds give negative
                // fractions and clamp to 0.
                position.X = (float)((location.Longitude - TopLeft.X) / Size.X);
                position.Y = (float)((TopLeft.Y - location.Latitude) / Size.Y);

                // Locations outside the bounds stick to the nearest edge: a longitude 0.1 west of
                // TopLeft with Size.X 0.2 gives -0.5, which is clamped to 0.
                if (position.X > 1.0f)
                {
                    position.X = 1.0f;
                }
                else if (position.X < 0.0f)
                {
                    position.X = 0.0f;
                }

                if (position.Y > 1.0f)
                {
                    position.Y = 1.0f;
                }
                else if (position.Y < 0.0f)
                {
                    position.Y = 0.0f;
                }

                // Fractions are scaled by the map image's own width and height, which
                // CreateMapImageComponent set to the zoom panel's starting size.
                position.X *= _MapImageComponent.Width;
                position.Y *= _MapImageComponent.Height;
            }

            return position;
        }

        /// <summary>
        /// Creates the map image first so that later SetMapImage calls have a target. The bounds
        /// and Size are replaced only when either corner differs, and Size takes absolute
        /// differences, so (-122.5, 37.8) and (-122.3, 37.7) give about (0.2, 0.1).
        /// </summary>
        public void SetNewMapData(DoubleVector2 topLeft, DoubleVector2 botRight)
        {
            CreateMapImageComponent();

            if (!TopLeft.Equals(topLeft) || !BotRight.Equals(botRight))
            {
                TopLeft = topLeft;
                BotRight = botRight;
                Size = new DoubleVector2(Math.Abs(BotRight.X - TopLeft.X), Math.Abs(BotRight.Y - TopLeft.Y));
            }
        }

        /// <summary>
        /// The origin is converted to pixels now, so (0.5, 0.5) on a 64 by 48 tracker gives (32,
        /// 24). OnTrackerImageStateChanged applies it again when it sees a new image size.
        /// </summary>
        public void SetNewTrackerData(Vector2 originPercent)
        {
            CreateTrackerImageComponent();

            TrackerPercentOrigin = originPercent;

            if (_TrackerComponent != null)
            {
                _TrackerComponent.Origin = new Vector2(_TrackerComponent.Width * TrackerPercentOrigin.X,
                    _TrackerComponent.Height * TrackerPercentOrigin.Y);
            }
        }

        public void SetUpPinchAndZoom(bool allowPinchZoom, bool allowPinchZoomRotation)
        {
            if (_PinchZoomRotatePanel != null)
            {
                _PinchZoomRotatePanel.CanUserPinchZoomPan = allowPinchZoom;
                _PinchZoomRotatePanel.CanUserPinchRotate = allowPinchZoomRotation;
            }
        }

        /// <summary>
        /// Each call starts listening under the same ComponentUniqueGuid with the given intervals.
        /// The last two arguments are the service's default background interval constants.
        /// </summary>
        public void ConfigureTrackingIntervals(int minTimeIntervalMS, int minMeterIntervalMS)
        {
            GPSServices.GPS.ZALVATROLocationService.Instance.StartListeningForUpdates(ComponentUniqueGuid, minTimeIntervalMS, minMeterIntervalMS, false, GPSServices.LocationServicesConsts.DEFAULT_GPS_BACKGROUND_UPDATE_MIN_TIME_INTERVAL, GPSServices.LocationServicesConsts.DEFAULT_GPS_BACKGROUND_UPDATE_MIN_METER_INTERVAL);
        }

        /// <summary>
        /// The map image is created only once, so repeated SetNewMapData calls keep it and whatever
        /// it has loaded.
        /// </summary>
        private void CreateMapImageComponent()
        {
            if (_MapImageComponent == null)
            {
                _MapImageComponent = new ImageComponent(Parent, _ContentManager, _PinchZoomRotatePanel);
                _MapImageComponent.ScaleMode = Common.Component.ScaleModeEnum.FillNonProportionate.ToString();
                // The zoom panel scales its starting size to the map's size, so the map image
                // takes the starting size to fill the map area.
                _MapImageComponent.Width = _PinchZoomRotatePanel.StartingWidth;
                _MapImageComponent.Height = _PinchZoomRotatePanel.StartingHeight;
                _MapImageComponent.Depth = Depth;
            }
        }

        /// <summary>
        /// The tracker is created only once. Its StatusUpdate handler sizes and places it when its
        /// status changes, and Dispose detaches that handler.
        /// </summary>
        private void CreateTrackerImageComponent()
        {
            if (_TrackerComponent == null)
            {
                _TrackerComponent = new ImageComponent(Parent, _ContentManager, _PinchZoomRotatePanel);
                _TrackerComponent.StatusUpdate += OnTrackerImageStateChanged;
                _TrackerComponent.Position = Vector2.Zero;
                _TrackerComponent.Origin = Vector2.Zero;
                //make the map the zero depth position so use .001f closer to eliminate z-fighting
                _TrackerComponent.Depth = Depth - 0.001f;
            }
        }

        /// <summary>
        /// Both overloads do nothing until CreateMapImageComponent has run, which SetNewMapData
        /// does.
        /// </summary>
        public void SetMapImage(string fileName)
        {
            if (_MapImageComponent != null)
            {
                _MapImageComponent.Read(fileName);
            }
        }
        public void SetMapImage(IAssetTicket newMapTicket)
        {
            if (_MapImageComponent != null)
            {
                _MapImageComponent.Read(newMapTicket);
            }
        }

        /// <summary>
        /// Both overloads do nothing until SetNewTrackerData has created the tracker.
        /// </summary>
        public void SetTrackerImage(string fileName)
        {
            if (_TrackerComponent != null)
            {
                _TrackerComponent.Read(fileName);
            }
        }
        public void SetTrackerImage(IAssetTicket newtrackerTicket)
        {
            if (_TrackerComponent != null)
            {
                _TrackerComponent.Read(newtrackerTicket);
            }
        }

        /// <summary>
        /// Acts on the tracker's StatusCode. Code 0 with a changed image size resizes the tracker
        /// to the image, recomputes its pixel origin and moves it to the current location. Code 1
        /// collapses it to zero size, and other codes are ignored.
        /// </summary>
        private void OnTrackerImageStateChanged(RENRORIX.GameComponent comp)
        {
            if (_TrackerComponent != null)
            {
                switch (_TrackerComponent.StatusCode)
                {
                    case 0:
                        // Only a new image size re-places the tracker, so a slide under way is not
                        // restarted by a report of the same image.
                        if (_TrackerComponent.Width == _TrackerComponent.ImageSize.X && _TrackerComponent.Height == _TrackerComponent.ImageSize.Y)
                            break;
                        _TrackerComponent.Width = _TrackerComponent.ImageSize.X;
                        _TrackerComponent.Height = _TrackerComponent.ImageSize.Y;
                        _TrackerComponent.Origin = new Vector2(_TrackerComponent.Width * TrackerPercentOrigin.X,
                            _TrackerComponent.Height * TrackerPercentOrigin.Y);

                        UpdateTrackerImagePosition();
                        break;
                    case 1:
                        _TrackerComponent.Width = 0;
                        _TrackerComponent.Height = 0;
                        break;
                }
            }
        }

        /// <summary>
        /// The tracker handler is detached before the tracker is disposed, so a status report
        /// during disposal no longer reaches this component. The location listener is removed and
        /// updates are stopped before the base cleanup.
        /// </summary>
        public override void Dispose()
        {
            if (_TrackerComponent != null)
            {
                _TrackerComponent.StatusUpdate -= OnTrackerImageStateChanged;
            }

            _MapImageComponent?.Dispose();
            _TrackerComponent?.Dispose();
            _PinchZoomRotatePanel?.Dispose();
            GPSServices.GPS.ZALVATROLocationService.Instance.RemoveOnLocationChangedListener(OnLocationChanged);
            GPSServices.GPS.ZALVATROLocationService.Instance.StopListeningForUpdates(ComponentUniqueGuid);

            base.Dispose();
        }

        /// <summary>
        /// Inherited from IMCPGameComponent. Trivially implemented here.
        /// </summary>
        public override void SignalTicketOfItemReset() { }
    }
}
