/*
 * Turns beacon ranging into a live position estimate by intersecting distance circles drawn around
 * the map positions of tracked location markers. Markers are registered with
 * TryAddLocationAssetData, which creates the beacon service on first need and adds each marker's
 * region to it. StartService starts beaconing and a 750 ms timer; ranging callbacks record beacon
 * distances per region and raise a dirty flag. The timer then runs CalculateUserPosition, which
 * publishes an EstimateData through LastEstimateData and so raises OnLocationEstimateChanged. The
 * two dictionaries are shared by the beacon callbacks, the timer thread and the public methods, so
 * each is locked on itself, and the estimate is guarded by its own lock object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Common;
using GPSServices.Beaconing;
using CommonShared;
using AlvoNo.Wayfinding.Locations;
using GPSServices;
using System.Threading;

namespace AlvoNo.WayFinding.Markers
{
    /// <summary>
    /// This is the service provider for live triangulation of beacon estimated
    /// positions.
    /// </summary>
    public class BeaconTriangulationService : IDisposable
    {
        /// <summary>
        /// This is the data object for returning the result of a triangulation estimate.
        /// </summary>
        public class EstimateData
        {
            /// <summary>
            /// Position is the mean of the probable points nearest to the mean of all points, and
            /// Accuracy is the distance from that overall mean to the farthest point kept, so a
            /// smaller value means the intersections agree more closely.
            /// </summary>
            public Vector2 Position { get; private set;  }
            public float Accuracy { get; private set;  }
            /// <summary>
            /// These initializers only matter for the private constructor; the public constructor
            /// replaces both lists with copies.
            /// </summary>
            public List<Vector2> ProbablePoints { get; private set;  } = new List<Vector2>( );
            public List<IFWIBeaconRegionData> RegionsUsed { get; private set;  } = new List<IFWIBeaconRegionData>();

            /// <summary>
            /// Being private, this constructor means code outside the class can only build an
            /// estimate through the four-argument constructor.
            /// </summary>
            private EstimateData()
            { }

            /// <summary>
            /// The default constructer.
            /// </summary>
            /// <param name="beaconPosition">This is the position of the averaged probable positions of beacons.</param>
            /// <param name="accuracy">This is the accuracy of the estimate (furthest distance inward).</param>
            /// <param name="probablePoints">This is all probable points the average was taken from.</param>
            /// <param name="regionsUsed">This is all the regions used that were in range.</param>
            public EstimateData(Vector2 beaconPosition, float accuracy, List<Vector2> probablePoints, List<IFWIBeaconRegionData> regionsUsed)
            {
                Position = beaconPosition;
                Accuracy = accuracy;
                // The lists are copied, so later changes to the caller's lists do not reach a
                // published estimate. Region entries are still the same references.
                ProbablePoints = new List<Vector2>(probablePoints);
                RegionsUsed = new List<IFWIBeaconRegionData>(regionsUsed);
            }
        }

        /// <summary>
        /// A delegate for handling a position estimate change.
        /// </summary>
        /// <param name="newEstimate">This is the new estimate data.</param>
        public delegate void OnLocationEstimateChangedDelegate(EstimateData newEstimate);


        #region Properties

        /// <summary>
        /// Created lazily by InitializeBeaconService. If the factory returns null it stays null,
        /// which is why most calls on it use the null-conditional operator.
        /// </summary>
        private IFWIBeaconService _BeaconService = null;

        /// <summary>
        /// Set by OnRangedBeacon and cleared by the timer callback. Without new ranging data the
        /// timer skips recalculation and the previous estimate stays in place.
        /// </summary>
        private bool _HasUpdatedRangedData = false;

        private System.Threading.Timer _UpdatePositionTimer = null;
        /// <summary>
        /// Used both as the first delay and as the period of the timer, in milliseconds.
        /// </summary>
        private const int _POSITION_TIMER_UPDATE_INTERVAL = 750;

        /// <summary>
        /// The three nearest regions are always used. Beyond them, the first region whose distance
        /// exceeds this value ends the list of regions used, along with every region farther out.
        /// </summary>
        private const double _NOISE_TRUNCATION_DISTANCE = 4.0;

        /// <summary>
        /// Identifies this instance to the beacon service when beaconing is started and stopped.
        /// </summary>
        private Guid _UniqueGUID = Guid.NewGuid();

        /// <summary>
        /// This is the beacon region data to the location asset data to use.
        /// </summary>
        private Dictionary<IFWIBeaconRegionData, LocationAssetData> _TrackedRegions = new Dictionary<IFWIBeaconRegionData, LocationAssetData>(new BeaconRegionDataComparer());

        /// <summary>
        /// These are the dictionary of all currently in range beacons that part of the tracked regions.
        /// </summary>
        private Dictionary<IFWIBeaconRegionData, List<IFWIBeaconData>> _InRangeBeaconsOfRegion = new Dictionary<IFWIBeaconRegionData, List<IFWIBeaconData>>(new BeaconRegionDataComparer());

        /// <summary>
        /// These is the data of the last position estimate.
        /// </summary>
        private EstimateData _LastEstimateData = null;
        /// <summary>
        /// Reads and writes happen under _LastEstimateLock. The handler runs inside that lock, on
        /// whichever thread sets the value: the timer thread or a beacon exit callback.
        /// </summary>
        public EstimateData LastEstimateData
        {
            get
            {
                lock (_LastEstimateLock)
                {
                    return _LastEstimateData;
                }
            }
            set
            {
                lock (_LastEstimateLock)
                {
                    // This is a reference comparison. Setting null when the value is already null
                    // raises nothing, while every newly built estimate raises the handler.
                    if ( (_LastEstimateData != value) )
                    {
                        _LastEstimateData = value;
                        if (null != OnLocationEstimateChanged)
                        {
                            OnLocationEstimateChanged(_LastEstimateData);
                        }
                    }
                }
            }
        }
        private object _LastEstimateLock = new object();


        /// <summary>
        /// Starts as true so the first StartService call actually starts beaconing. Together with
        /// the checks in StartService and PauseService, it keeps repeated start or pause calls from
        /// acting twice.
        /// </summary>
        private bool _ServicePaused = true;


        /// <summary>
        /// Used as the key comparer of the SortedLists in CalculateUserPosition, so entries are
        /// read from nearest to farthest.
        /// </summary>
        private AscendingComparer<double> _DistanceComparer = new AscendingComparer<double>();

        #endregion
        #region Events

        /// <summary>
        /// This is a public delegate field rather than an event. Dispose sets it to null so no
        /// further notifications reach the subscribers.
        /// </summary>
        public OnLocationEstimateChangedDelegate OnLocationEstimateChanged = null;

        #endregion
        #region Constructor

        /// <summary>
        /// The default constructor.
        /// </summary>
        public BeaconTriangulationService()
        { }

        #endregion
        #region Service Controls

        /// <summary>
        /// Starts the triangulation service.
        /// </summary>
        public void StartService(bool runInBackground = false)
        {
            InitializeBeaconService();
            // When the service is already running, the call does nothing, so an existing timer is
            // neither restarted nor are its regions added twice.
            if (_ServicePaused)
            {
                _BeaconService?.StartBeaconingService(_UniqueGUID, new BeaconServiceConfigurationData(true, true, true, true, runInBackground));
                _ServicePaused = false;

                // PauseService removes every tracked region from the beacon service but keeps it
                // in _TrackedRegions, so resuming re-adds them all here.
                lock (_TrackedRegions)
                {
                    if (_TrackedRegions.Any())
                    {
                        foreach (IFWIBeaconRegionData regionData in _TrackedRegions.Keys)
                        {
                            _BeaconService.AddRegion(regionData);
                        }
                    }
                }

                // The timer starts only after the regions are registered. Its first recalculation
                // happens one interval later.
                StartTimer();
            }
        }

        /// <summary>
        /// Stops/pauses the triangulation service.
        /// </summary>
        public void PauseService()
        {
            InitializeBeaconService();
            // The timer is destroyed even if the service is already paused, so no recalculation
            // runs after this call.
            DestroyTimer();
            if (!_ServicePaused)
            {
                _ServicePaused = true;
                // _InRangeBeaconsOfRegion is left as it is, so ranged data recorded before the
                // pause stays until exit events or Dispose clear it.
                _BeaconService?.StopBeaconingService(_UniqueGUID);

                lock (_TrackedRegions)
                {
                    if ( _TrackedRegions.Any( ) )
                    {
                        foreach (IFWIBeaconRegionData regionData in _TrackedRegions.Keys)
                        {
                            _BeaconService.RemoveRegion(regionData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This will initialize the service.
        /// </summary>
        private void InitializeBeaconService( )
        {
            if (null == _BeaconService)
            {
                // The exit and ranging handlers are attached only when the service is first
                // created, so they are subscribed once per service.
                _BeaconService = ZALVATROBeaconServiceFactory.CreateBeaconService("ALTBEACON");

                if (null != _BeaconService && null != _BeaconService.BeaconDataNotifier)
                {
                    _BeaconService.BeaconDataNotifier.BeaconMonitoringExitedRegion += OnExitedRegion;
                    _BeaconService.BeaconDataNotifier.BeaconRangingRangedBeacons += OnRangedBeacon;
                }
            }
        }

        #endregion
        #region Logic/Math

        /// <summary>
        /// This function will calculate the user position based on current beacon estimates.
        /// </summary>
        private void CalculateUserPosition()
        {
            // Stays false unless every check below passes. In that case the estimate is cleared at
            // the end rather than left stale.
            bool hasValidData = false;

            // The locks are taken in the order ranged data, then tracked regions. The estimate
            // setter later takes _LastEstimateLock while both are still held.
            lock (_InRangeBeaconsOfRegion)
            {
                lock (_TrackedRegions)
                {
                    if ( null != _InRangeBeaconsOfRegion && _InRangeBeaconsOfRegion.Any() && _InRangeBeaconsOfRegion.Count >= 3 )
                    {
                        // Each region is keyed by the distance of the first beacon in its list,
                        // and regions without a tracked marker are skipped. The check above
                        // counted all ranged regions, while the check below counts only usable
                        // ones.
                        SortedList<double, IFWIBeaconRegionData> inRangeRegionsSortedByDistance = new SortedList<double, IFWIBeaconRegionData>(_DistanceComparer);
                        foreach (IFWIBeaconRegionData regionData in _InRangeBeaconsOfRegion.Keys)
                        {
                            if (null != _InRangeBeaconsOfRegion[regionData] &&
                                _InRangeBeaconsOfRegion[regionData].Any() &&
                                _TrackedRegions.ContainsKey(regionData)
                                && _TrackedRegions[regionData] != null)
                            {
                                inRangeRegionsSortedByDistance.Add(_InRangeBeaconsOfRegion[regionData][0].Distance, regionData);
                            }
                        }

                        int MIN_BEACONS_NEEDED = 3;
                        int MAX_BEACONS_USED = MIN_BEACONS_NEEDED;
                        // MAX_BEACONS_USED starts equal to the minimum of three. It grows only
                        // when more than three usable regions exist.
                        if (inRangeRegionsSortedByDistance.Count >= MIN_BEACONS_NEEDED)
                        {
                            List<Vector2> estimatedProbablePoints = new List<Vector2>();

                            // Worked example: sorted distances 1.0, 2.5, 3.0, 3.8, 5.2, 6.0. At
                            // i=3 the value 3.8 is within 4.0; at i=4 the value 5.2 exceeds it, so
                            // MAX_BEACONS_USED becomes 4. If no distance exceeds the limit, all
                            // regions are used.
                            if (MIN_BEACONS_NEEDED < inRangeRegionsSortedByDistance.Count)
                            {
                                bool foundCutOff = false;
                                for (int i = MIN_BEACONS_NEEDED; i < inRangeRegionsSortedByDistance.Count; i++)
                                {
                                    double regionDistance = inRangeRegionsSortedByDistance.ElementAt(i).Key;
                                    if (regionDistance > _NOISE_TRUNCATION_DISTANCE)
                                    {
                                        MAX_BEACONS_USED = i;
                                        foundCutOff = true;
                                        break;
                                    }
                                }
                                if (!foundCutOff)
                                {
                                    MAX_BEACONS_USED = inRangeRegionsSortedByDistance.Count;
                                }
                            }

                            List<IFWIBeaconRegionData> regionsUsed = new List<IFWIBeaconRegionData>();
                            // Every pair (i, j) with i < j among the regions used is intersected.
                            // With four regions that gives six pairs, each adding zero, one or two
                            // points.
                            for (int i = 0; i < MAX_BEACONS_USED; i++)
                            {
                                regionsUsed.Add(inRangeRegionsSortedByDistance.ElementAt(i).Value);
                                for (int j = i+1; j < MAX_BEACONS_USED; j++)
                                {
                                    // The region's distance key serves as the radius of its circle
                                    // around the marker position.
                                    List<Vector2> probablePoints = GetProbablePointsOfBeacons(_TrackedRegions[inRangeRegionsSortedByDistance.ElementAt(i).Value], inRangeRegionsSortedByDistance.ElementAt(i).Key, _TrackedRegions[inRangeRegionsSortedByDistance.ElementAt(j).Value], inRangeRegionsSortedByDistance.ElementAt(j).Key);
                                    if (null != probablePoints && probablePoints.Any())
                                    {
                                        estimatedProbablePoints.AddRange(probablePoints);
                                    }
                                }
                            }

                            // At least three points are required. Otherwise nothing is published
                            // and the estimate is cleared below.
                            if (estimatedProbablePoints.Count >= MIN_BEACONS_NEEDED)
                            {
                                Vector2 sumOfAll = new Vector2();
                                estimatedProbablePoints.ForEach(a => sumOfAll += a);
                                Vector2 averageProbablePoints = sumOfAll / estimatedProbablePoints.Count;

                                // The points are ordered by their distance to the plain mean, so
                                // the outliers fall at the end of the list.
                                SortedList<Double, Vector2> sortedDistanceToCenter = new SortedList<double, Vector2>(_DistanceComparer);
                                foreach (Vector2 circlePoint in estimatedProbablePoints)
                                {
                                    sortedDistanceToCenter.Add(Vector2.Distance(averageProbablePoints, circlePoint), circlePoint);
                                }

                                sumOfAll = new Vector2();
                                // MAX_BEACONS_USED is reused here as the number of points to keep,
                                // capped at the number of points. Example: four regions give up to
                                // twelve points; the four nearest the mean are kept and averaged.
                                MAX_BEACONS_USED = Math.Min(MAX_BEACONS_USED, sortedDistanceToCenter.Count);
                                for (int i = 0; i < MAX_BEACONS_USED; i++)
                                {
                                    sumOfAll += sortedDistanceToCenter.ElementAt(i).Value;
                                }

                                // The key of the last kept point is its distance to the overall
                                // mean, not to the final center computed below.
                                float accuracy = (float)sortedDistanceToCenter.ElementAt(MAX_BEACONS_USED-1).Key;

                                Vector2 center = sumOfAll / MAX_BEACONS_USED;
                                hasValidData = true;

                                // Every tracked marker gets a distance state. Markers used in the
                                // estimate and markers ranged but not used keep their first
                                // beacon's distance, and markers not ranged get 0 with
                                // OUT_OF_RANGE.
                                foreach (IFWIBeaconRegionData regionData in _TrackedRegions.Keys)
                                {
                                    if (_InRangeBeaconsOfRegion.ContainsKey(regionData))
                                    {
                                        if (regionsUsed.Contains(regionData))
                                        {
                                            _TrackedRegions[regionData].LastKnownDistanceData = new LocationAssetData.BeaconDistanceData((float)_InRangeBeaconsOfRegion[regionData][0].Distance,
                                                LocationAssetData.BeaconDistanceData.TrackingState.IN_RANGE_USED);
                                        }
                                        else
                                        {
                                            _TrackedRegions[regionData].LastKnownDistanceData = new LocationAssetData.BeaconDistanceData((float)_InRangeBeaconsOfRegion[regionData][0].Distance,
                                                LocationAssetData.BeaconDistanceData.TrackingState.IN_RANGE_NOT_USED);
                                        }
                                    }
                                    else
                                    {
                                        _TrackedRegions[regionData].LastKnownDistanceData = new LocationAssetData.BeaconDistanceData(0.0f,
                                                LocationAssetData.BeaconDistanceData.TrackingState.OUT_OF_RANGE);
                                    }
                                }

                                // Publishing goes through the setter, so the handler runs while
                                // both dictionary locks are still held.
                                LastEstimateData = new EstimateData(center, accuracy, estimatedProbablePoints, regionsUsed);
                            }
                        }
                    }
                }
            }

            // Reached when there are too few regions, too few usable regions or too few
            // intersection points.
            if (!hasValidData)
            {
                LastEstimateData = null;
            }
        }

        /// <summary>
        /// This function will take to location markers and the distances to determine where the two circles intercept if so.
        /// </summary>
        /// <param name="location1">This is the marker of the first beacon.</param>
        /// <param name="beaconRadius1">This is the estimated distance from the first beacon.</param>
        /// <param name="location2">This is the marker of the second beacon.</param>
        /// <param name="beaconRadius2">This is the estimated distance from the second beacon.</param>
        /// <returns>This is a list of distances points on the circle that intercept at those points.</returns>
        private List<Vector2> GetProbablePointsOfBeacons(LocationAssetData location1, double beaconRadius1, LocationAssetData location2, double beaconRadius2)
        {
            // The method returns null, not an empty list, when either marker or its location is
            // missing; CalculateUserPosition checks for both cases.
            List<Vector2> intercepts = null;
            if (null != location1 && null != location1.Location &&
                null != location2 && null  != location2.Location)
            {
                intercepts = new List<Vector2>();

                // Despite its name, this is the sum of the two radii, the greatest distance at
                // which the circles still meet.
                double minDist = beaconRadius1 + beaconRadius2;

                Vector2 pos1 = new Vector2((float)location1.Location.X, (float)location1.Location.Y);
                Vector2 pos2 = new Vector2((float)location2.Location.X, (float)location2.Location.Y);

                Vector2 directionNormal = (pos2 - pos1);
                double length = directionNormal.Length();
                // When both markers share a position, length is zero and this division gives NaN
                // components. The branches below use that vector only when both radii are zero.
                Vector2 normalizedDirection = directionNormal / (float)length;

                // This is an exact float comparison, so only exact external tangency lands here.
                // Example: radii 2 and 3 with centers 5 apart give the point 2 units from pos1
                // toward pos2.
                if (minDist == length)
                {   /// Circles are intersecting, but only at one point.
                    Vector2 distanceNormalToCenter = pos1 + normalizedDirection * (float)beaconRadius1;
                    intercepts.Add(distanceNormalToCenter);
                }
                else if (length >= Math.Abs(beaconRadius1 - beaconRadius2)  &&
                    length >= 0 &&!(length == 0 && beaconRadius1 == beaconRadius2))
                {
                    if (length <= minDist)
                    {   /// Circles intercept at two points.
                        // This is the distance from pos1 along the center line to the chord
                        // joining the two intersections. Example: pos1 (0,0), pos2 (4,0), radii 3
                        // and 3 give (9 - 9 + 16) / 8 = 2.
                        double centerOfNewCircleDistanceFromOrigin = (beaconRadius1 * beaconRadius1 - beaconRadius2 * beaconRadius2 + length * length) / (2 * length);
                        Vector2 centerOfNewCircle = pos1 + normalizedDirection * (float)(centerOfNewCircleDistanceFromOrigin);

                        // This is half the chord length. In the example it is sqrt(9 - 4), about
                        // 2.236, so the points are (2, -2.236) and (2, 2.236). At internal
                        // tangency it is zero and both points coincide.
                        float distCenterToCircles = (float)Math.Sqrt(beaconRadius1 * beaconRadius1 - centerOfNewCircleDistanceFromOrigin * centerOfNewCircleDistanceFromOrigin);

                        // Swapping the direction components and negating one gives the
                        // perpendicular to the center line, so the two points sit on either side
                        // of it.
                        Vector2 circleBoundaryPoint1 = new Vector2(centerOfNewCircle.X + distCenterToCircles * normalizedDirection.Y,
                         centerOfNewCircle.Y - distCenterToCircles * normalizedDirection.X);
                        Vector2 circleBoundaryPoint2 = new Vector2(centerOfNewCircle.X - distCenterToCircles * normalizedDirection.Y,
                            centerOfNewCircle.Y + distCenterToCircles * normalizedDirection.X);

                        intercepts.Add(circleBoundaryPoint1);
                        intercepts.Add(circleBoundaryPoint2);
                    }
                    else
                    {   /// Circles are farther apart than their combined radii, so the midpoint between their closest points is used.
                        // Example: pos1 (0,0), pos2 (10,0), radii 3 and 4 give (3,0) and (6,0),
                        // whose midpoint (4.5,0) is the single point added.
                        Vector2 circleFarthestPoint = pos1 + normalizedDirection * (float)beaconRadius1;
                        // This reversed direction points from pos2 back toward pos1.
                        Vector2 circleClosestPoint = new Vector2(normalizedDirection.X * -1, normalizedDirection.Y * -1);
                        Vector2 farthestPointOfCircle2 = pos2 + circleClosestPoint * (float)beaconRadius2;
                        Vector2 averageBetweenFarthestPoints = (circleFarthestPoint + farthestPointOfCircle2) / 2;
                        intercepts.Add(averageBetweenFarthestPoints);
                    }
                }
            }
            return intercepts;
        }

        #endregion
        #region Events

        /// <summary>
        /// Merges a ranging batch into its region's list. A new beacon is appended, and a known
        /// beacon with a changed distance is removed and appended again. Either case marks the data
        /// for recalculation.
        /// </summary>
        private void OnRangedBeacon(object sender, IFWIBeaconRangeEventArgs e)
        {
            if (null != e && null != e.Beacons && e.Beacons.Any())
            {
                lock (_InRangeBeaconsOfRegion)
                {
                    // Each region's list is created the first time it reports beacons. The
                    // dictionary matches keys through BeaconRegionDataComparer.
                    if (!_InRangeBeaconsOfRegion.ContainsKey(e.Region))
                    {
                        _InRangeBeaconsOfRegion.Add(e.Region, new List<IFWIBeaconData>());
                    }

                    List<IFWIBeaconData> inRangeBeacons = _InRangeBeaconsOfRegion[e.Region];

                    foreach (IFWIBeaconData beaconData in e.Beacons)
                    {
                        // Because == on an interface type compares references, a different object
                        // for the same beacon counts as new and is appended.
                        IFWIBeaconData potential = inRangeBeacons.FirstOrDefault(a => a == beaconData);
                        if (null == potential)
                        {
                            inRangeBeacons.Add(beaconData);

                            _HasUpdatedRangedData = true;
                        }
                        else if (potential.Distance != beaconData.Distance)
                        {
                            _HasUpdatedRangedData = true;

                            inRangeBeacons.Remove(potential);
                            inRangeBeacons.Add(beaconData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Exiting a region drops all its ranged beacons at once.
        /// </summary>
        private void OnExitedRegion(object sender, IFWIBeaconMonitorEventArgs e)
        {
            lock (_InRangeBeaconsOfRegion)
            {
                _InRangeBeaconsOfRegion.Remove(e.Region);

                // Once no region is in range, the estimate is cleared right away instead of
                // waiting for the timer.
                if (!(_InRangeBeaconsOfRegion.Any()))
                {
                    LastEstimateData = null;
                }
            }
        }

        #endregion
        #region Data Tracking

        /// <summary>
        /// This will add a location marker to be tracked.
        /// </summary>
        /// <param name="markerData">This location data to be tracked.</param>
        /// <returns>The success state of the operation. if data was added, will return true, else false.</returns>
        public bool TryAddLocationAssetData(LocationAssetData markerData)
        {
            // Also returns true when the region is already tracked. In that case the first marker
            // stays mapped and the new one is ignored.
            bool hasAdded = false;
            if (null != markerData && markerData.HasBeaconID &&
                null != markerData.BeaconRegionData)
            {
                lock (_TrackedRegions)
                {
                    if (_TrackedRegions.ContainsKey(markerData.BeaconRegionData))
                    {
                        hasAdded = true;
                    }
                    else
                    {
                        _TrackedRegions.Add(markerData.BeaconRegionData, markerData);
                        hasAdded = true;

                        // The region is handed to the beacon service even while the service is
                        // paused.
                        InitializeBeaconService();
                        _BeaconService?.AddRegion(markerData.BeaconRegionData);
                    }
                }
            }
            return hasAdded;
        }

        /// <summary>
        /// This will add multiple location markers to be tracked.
        /// </summary>
        /// <param name="markerData">This location data to be tracked.</param>
        /// <returns>The success state of the operation. if data was added, will return true, else false.</returns>
        public bool TryAddLocationAssetData(List<LocationAssetData> markerData)
        {
            // Returns true if any item was added or already tracked. A null or empty list gives
            // false.
            bool hasAdded = false;
            if (null != markerData)
            {
                foreach (LocationAssetData assetData in markerData)
                {
                    hasAdded |= TryAddLocationAssetData(assetData);
                }
            }
            return hasAdded;
        }

        /// <summary>
        /// This will remove a location marker from be tracked.
        /// </summary>
        /// <param name="markerData">This location data to remove from tracked.</param>
        public void RemoveLocationAssetData(LocationAssetData markerData)
        {
            // Ranged data for the region is kept. CalculateUserPosition skips it because the
            // region is no longer in _TrackedRegions.
            if (null != markerData && null != markerData.BeaconRegionData)
            {
                lock (_TrackedRegions)
                {
                    if (_TrackedRegions.ContainsKey(markerData.BeaconRegionData))
                    {
                        InitializeBeaconService();
                        _BeaconService?.RemoveRegion(markerData.BeaconRegionData);

                        _TrackedRegions.Remove(markerData.BeaconRegionData);
                    }
                }
            }
        }

        /// <summary>
        /// This will remove multiple location markers from be tracked.
        /// </summary>
        /// <param name="markerData">This location data to remove from tracked.</param>
        public void RemoveLocationAssetData(List<LocationAssetData> markerData)
        {
            if ( null != markerData )
            {
                foreach (LocationAssetData assetData in markerData)
                {
                    // Null items and items without region data are skipped by the single-item
                    // overload.
                    RemoveLocationAssetData(assetData);
                }
            }
        }

        #endregion
        #region Timer Tracking

        private void StartTimer()
        {
            // Any existing timer is disposed first, so only one timer ever drives recalculation.
            DestroyTimer();
            _UpdatePositionTimer = new System.Threading.Timer(OnPositionTimerElapsed, null, _POSITION_TIMER_UPDATE_INTERVAL, _POSITION_TIMER_UPDATE_INTERVAL);
        }

        private void DestroyTimer()
        {
            _UpdatePositionTimer?.Dispose();
            _UpdatePositionTimer = null;
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the estimate and its handler are produced off the
        /// caller's thread.
        /// </summary>
        private void OnPositionTimerElapsed( object state )
        {
            if (_HasUpdatedRangedData)
            {
                // The flag is cleared before recalculating, so ranging that arrives during the
                // calculation triggers another run on the next tick.
                _HasUpdatedRangedData = false;
                CalculateUserPosition();
            }
        }

        #endregion
        #region IDisposable

        public void Dispose()
        {
            // The timer is stopped first so no recalculation runs while the service and
            // dictionaries are torn down.
            DestroyTimer();
            OnLocationEstimateChanged = null;
            if (null != _BeaconService)
            {
                _BeaconService.StopBeaconingService(_UniqueGUID);
                if ( null != _BeaconService.BeaconDataNotifier )
                {
                    _BeaconService.BeaconDataNotifier.BeaconMonitoringExitedRegion -= OnExitedRegion;
                    _BeaconService.BeaconDataNotifier.BeaconRangingRangedBeacons -= OnRangedBeacon;
                }
                lock (_TrackedRegions)
                {
                    // This cast throws if any tracked region key is not a ZALVATRORegionData.
                    foreach (ZALVATRORegionData markerData in _TrackedRegions.Keys)
                    {
                        _BeaconService.RemoveRegion(markerData);
                    }
                }
            }

            // Both dictionaries are cleared even when no beacon service was ever created.
            lock (_TrackedRegions)
            {
                _TrackedRegions.Clear();
            }
            lock (_InRangeBeaconsOfRegion)
            {
                _InRangeBeaconsOfRegion?.Clear();
            }
        }

        #endregion
    }
}
