/*
 * Tracks the user's "you are here" position from two sources, GPS fixes from
 * ZALVATROLocationService and beacon estimates from BeaconTriangulationService, and works out
 * which area polygon on the current floor contains it. The event callbacks just raise flags or
 * store the latest beacon estimate. The real work happens when CheckYouAreHereTracking is called:
 * it reads the newest fixes, clamps them into the floor's coordinate bounds, moves the marker and
 * then runs a throttled area check. Turning tracking on or off, or changing GPS intervals, goes
 * through the ProcessYah*TrackingChanges methods, which start or stop the services once location
 * permissions are granted. The best location is picked lazily when read, preferring the source
 * with the smaller accuracy value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

using ContentManager.DataModel.Wayfinding;

using GPSServices.GPS;
using AlvoNo.WayFinding;
using AlvoNo.Wayfinding;
using AlvoNo.WayFinding.Areas;
using AlvoNo.WayFinding.Markers;

using GPSServices;
using AlvoNo.Wayfinding.Locations;

namespace AlvoNo.WayFinding
{
	public class WayfindingGeofenceHandler : IDisposable
	{
		private MapLocation _MostAccurateMapLocation;
		/// <summary>
		/// Recomputes the choice when it is flagged as stale, then returns it under _LocationLock.
		/// It is null while tracking is off or neither source reports an accuracy below 999.
		/// </summary>
		public MapLocation MostAccurateMapLocation
		{
			get
			{
				this.CalculateBestMapLocation();

				lock (this._LocationLock)
				{
					return _MostAccurateMapLocation;
				}
			}
		}

		object _GpsLocationLock = new object();
		private MapLocation _GpsLocation = new MapLocation();
		/// <summary>
		/// int.MaxValue marks "no usable GPS fix", because CalculateBestMapLocation ignores any
		/// source whose accuracy is 999 or more.
		/// </summary>
		private float _LastGpsAccuracy = int.MaxValue;
		private int _MinMeterIntervalGPS = 5;
		public int MinMeterIntervalGPS { get { return this._MinMeterIntervalGPS; } }
		/// <summary>
		/// Negative values become 0. Setting the current value again does nothing, so the service
		/// is not restarted. Passing false for processDataChangesImmediately lets callers batch
		/// several changes and apply them once, as InitializeParameters does.
		/// </summary>
		public void SetMinMeterIntervalGPS(int val, bool processDataChangesImmediately = true)
		{
			if (val < 0)
			{
				val = 0;
			}

			if (this._MinMeterIntervalGPS != val)
			{
                this._MinMeterIntervalGPS = val;

				if (processDataChangesImmediately)
				{
					this.ProcessYahGPSTrackingChanges();
				}
			}
		}

		private int _MinTimeIntervalGPS = 2000;
		public int MinTimeIntervalGPS { get { return this._MinTimeIntervalGPS; } }
		/// <summary>
		/// Values below 1000 ms are raised to 1000, so 500 becomes 1000.
		/// </summary>
		public void SetMinTimeIntervalGPS(int val, bool processDataChangesImmediately = true)
		{
			if (val < 1000)
			{
				val = 1000;
			}

			if (this._MinTimeIntervalGPS != val)
			{
                this._MinTimeIntervalGPS = val;

				if (processDataChangesImmediately)
				{
					this.ProcessYahGPSTrackingChanges();
				}
			}
		}

		private bool _TrackGpsChangesInBackground = false;
		public bool TrackPositionInBackground { get { return this._TrackGpsChangesInBackground; } }
		public void SetTrackGpsChangesInBackground(bool val, bool processDataChangesImmediately = true)
		{
			if (this._TrackGpsChangesInBackground != val)
			{
				this._TrackGpsChangesInBackground = val;

				if (processDataChangesImmediately)
				{
					this.ProcessYahGPSTrackingChanges();
				}
			}
		}

		private int _MinMeterIntervalBackgroundGPS = 8;
		public int MinMeterIntervalBackgroundGPS { get { return this._MinMeterIntervalBackgroundGPS; } }
		/// <summary>
		/// Same clamping and change check as SetMinMeterIntervalGPS, but for the background meter
		/// interval.
		/// </summary>
		public void SetMinMeterIntervalBackgroundGPS(int value, bool processDataChangesImmediately = true)
		{
			if (value < 0)
			{
				value = 0;
			}

			if (this._MinMeterIntervalBackgroundGPS != value)
			{
                this._MinMeterIntervalBackgroundGPS = value;

				if (processDataChangesImmediately)
				{
					this.ProcessYahGPSTrackingChanges();
				}
			}
		}

        private int _MinTimeIntervalBackgroundGPS = 3000;
        public int MinTimeIntervalBackgroundGPS { get { return this._MinTimeIntervalBackgroundGPS; } }
		/// <summary>
		/// Background time interval, floored at 1000 ms in the same way as the foreground one.
		/// </summary>
		public void SetMinTimeIntervalBackgroundGPS(int value, bool processDataChangesImmediately = true)
		{		
			if (value < 1000)
			{
				value = 1000;
			}

			if (this._MinTimeIntervalBackgroundGPS != value)
			{
                this._MinTimeIntervalBackgroundGPS = value;

				if(processDataChangesImmediately)
				{
					this.ProcessYahGPSTrackingChanges();	
				}
			}
		}
			
		/// <summary>
		/// Just records that a fix arrived. The coordinates are read later from the service in
		/// UpdateYouAreHereMarkerGPSData rather than taken from these arguments.
		/// </summary>
		void OnGPSLocationChanged(double lat, double @long)
		{
			this._GpsLocationChanged = true;
		}

		private bool _NeedToCalculateBestMapLocation = false;
        private bool _GpsLocationChanged = false;

		private MapLocation _BeaconLocation = new MapLocation();

		private float _LastBeaconAccuracy = int.MaxValue;

		private object _LastEstimateDataLock = new object();

		private BeaconTriangulationService.EstimateData _LastEstimateData;

		private bool _BeaconLocationChanged = false;

		/// <summary>
		/// The estimate is stored under _LastEstimateDataLock, so UpdateYouAreHereMarkerBeaconData
		/// never reads it half-replaced.
		/// </summary>
		void OnBeaconLocationChanged(BeaconTriangulationService.EstimateData lastEstimateData)
		{
			this._BeaconLocationChanged = true;

			lock (this._LastEstimateDataLock)
			{
				this._LastEstimateData = lastEstimateData;
			}
		}

		/// <summary>
		/// True while a permission prompt awaits an answer. It blocks starting either service and
		/// blocks GPS position reads.
		/// </summary>
		private bool _PendingPermissionsRequest = false;

		private bool _TrackYAHWithGPS = false;
		public bool TrackYAHWithGPS
		{
			get { return this._TrackYAHWithGPS; }
			set
			{
				// On enabling, tracking starts only if permissions are already held. Otherwise the
				// flag stays true and the pending state is recorded, and
				// OnUserRespondedToLocationPermissions later starts or cancels tracking. Disabling
				// stops GPS at once.
				if (this._TrackYAHWithGPS != value)
				{
					this._TrackYAHWithGPS = value;

					if (this._TrackYAHWithGPS)
					{
						bool needToRespond = false;
						if(GPSPermissionsHelper.HasRequiredDangerousLocationPermissions(out needToRespond, this.OnUserRespondedToLocationPermissions))
						{
							this.ProcessYahGPSTrackingChanges();	
						}
						else
						{
							this._PendingPermissionsRequest |= needToRespond;
						}
					}
					else
					{
						this.ProcessYahGPSTrackingChanges();
					}
				}
			}
		}

		private bool _TrackYAHWithBeacons = false;
		public bool TrackYAHWithBeacons
		{
			get { return this._TrackYAHWithBeacons; }
			set
			{
				// Mirrors the GPS setter, but starts or pauses the beacon triangulation service
				// instead.
				if (this._TrackYAHWithBeacons != value)
				{
					this._TrackYAHWithBeacons = value;

					bool needToRespond = false;
					if(this._TrackYAHWithBeacons)
					{
						if(GPSPermissionsHelper.HasRequiredDangerousLocationPermissions(out needToRespond, this.OnUserRespondedToLocationPermissions))
						{
							this.ProcessYahBeaconTrackingChanges();	
						}
						else
						{
							this._PendingPermissionsRequest |= needToRespond;
						}
					}
					else
					{
						this.ProcessYahBeaconTrackingChanges();
					}
				}
			}
		}

		/// <summary>
		/// Writes the backing fields directly, so the setters and their permission prompt are
		/// bypassed. If permission is denied, any enabled tracker is switched off. Both process
		/// methods then run so the services match the final flags.
		/// </summary>
		private void OnUserRespondedToLocationPermissions(bool havePermissions)
		{
			this._PendingPermissionsRequest = false;
			if(this._TrackYAHWithGPS)
			{
				this._TrackYAHWithGPS = havePermissions;	
			}
			if(this._TrackYAHWithBeacons)
			{
				this._TrackYAHWithBeacons = havePermissions;
			}

			this.ProcessYahGPSTrackingChanges();
			this.ProcessYahBeaconTrackingChanges();
		}
			
		/// <summary>
		/// Polls GPS before beacons. Each step also runs the area check, so a fix from either
		/// source can trigger it.
		/// </summary>
		public void CheckYouAreHereTracking()
		{
			this.UpdateYouAreHereMarkerGPSData();
			this.UpdateYouAreHereMarkerBeaconData();			
		}
			
		private object _LocationLock = new object();

		void UpdateYouAreHereMarkerGPSData()
		{
			// When the guard fails, the GPS accuracy is reset so a stale GPS fix cannot win the
			// source comparison.
			if(this._TrackYAHWithGPS && !this._PendingPermissionsRequest && this._WayfindingComponent != null && this._WayfindingComponent.CurrentFloor != null && this._WayfindingComponent.CurrentFloor.CurrentCoordinateSystem != null)
			{
				if (this._GpsLocationChanged)
				{
					// The flag is cleared before reading, so a callback that arrives during the
					// read stays flagged for the next poll.
					this._GpsLocationChanged = false;

					var newLocation = ZALVATROLocationService.Instance.GetLastKnownBestLocationAsVector2();
					lock (this._GpsLocationLock)
					{
						this._LastGpsAccuracy = ZALVATROLocationService.Instance.GetLastKnownBestLocation().Accuracy;

						// Clamps into the floor's actual bounds. For example, with left 0 and
						// right 100, an x of 120 becomes 100 and -5 becomes 0. The marker update
						// below is given the unclamped position.
						this._GpsLocation.X = Math.Min(Math.Max(this._WayfindingComponent.CurrentFloor.CurrentCoordinateSystem.ActualLeft, newLocation.X), this._WayfindingComponent.CurrentFloor.CurrentCoordinateSystem.ActualRight);
						this._GpsLocation.Y = Math.Min(Math.Max(this._WayfindingComponent.CurrentFloor.CurrentCoordinateSystem.ActualTop, newLocation.Y), this._WayfindingComponent.CurrentFloor.CurrentCoordinateSystem.ActualBottom);
						this._GpsLocation.Floor = this._WayfindingComponent.CurrentFloor.FloorIndex;
					}

					// OR-ed in so a change is kept until DetermineNewOccupiedComponent consumes
					// it.
					this._YahPositionChanged |= this._WayfindingComponent.CurrentFloor.UpdateMarkerPositionFromActual(newLocation);

					this._NeedToCalculateBestMapLocation = true;
				}
			}
			else
			{
				lock (this._GpsLocationLock)
				{
					this._LastGpsAccuracy = int.MaxValue; 
				}
			}

			this.UpdateAreaOccupations();
		}

		/// <summary>
		/// Minimum game time in milliseconds between area checks.
		/// </summary>
		private int _OccupationCalculationInterval = 750;

		/// <summary>
		/// Identifies this handler when GPS updates are started and stopped on the shared location
		/// service.
		/// </summary>
		private Guid _UniqueGUID = Guid.NewGuid();

		void UpdateYouAreHereMarkerBeaconData()
		{
			// The whole read holds _LastEstimateDataLock and then _BeaconLocationLock, so
			// OnBeaconLocationChanged waits until it finishes.
			lock (this._LastEstimateDataLock)
			{
				if(this._TrackYAHWithBeacons && this._WayfindingComponent != null && this._WayfindingComponent.CurrentFloor != null && this._WayfindingComponent.CurrentFloor.CurrentCoordinateSystem != null)
				{
					if (this._BeaconLocationChanged)
					{
						// With no estimate, the changed flag stays set and the beacon accuracy is
						// reset, so beacons lose the comparison until an estimate exists.
						if(this._LastEstimateData != null)
						{
							this._BeaconLocationChanged = false;

							var newLocation = this._LastEstimateData.Position;
							lock (this._BeaconLocationLock)
							{
								this._LastBeaconAccuracy = this._LastEstimateData.Accuracy;

								this._BeaconLocation.X = Math.Min(Math.Max(this._WayfindingComponent.CurrentFloor.CurrentCoordinateSystem.ActualLeft, newLocation.X), this._WayfindingComponent.CurrentFloor.CurrentCoordinateSystem.ActualRight);
								this._BeaconLocation.Y = Math.Min(Math.Max(this._WayfindingComponent.CurrentFloor.CurrentCoordinateSystem.ActualTop, newLocation.Y), this._WayfindingComponent.CurrentFloor.CurrentCoordinateSystem.ActualBottom);
								this._BeaconLocation.Floor = this._WayfindingComponent.CurrentFloor.FloorIndex;
							}

							this._YahPositionChanged |= this._WayfindingComponent.CurrentFloor.UpdateMarkerPositionFromActual(newLocation);

							this._NeedToCalculateBestMapLocation = true;
						}
						else
						{	
							lock (this._BeaconLocationLock)
							{
								this._LastBeaconAccuracy = int.MaxValue;
							}
						}
					}
				}
				else
				{
					lock (this._BeaconLocationLock)
					{
						this._LastBeaconAccuracy = int.MaxValue;
					}
				}
			}

			this.UpdateAreaOccupations();
		}

		object _BeaconLocationLock = new object();

		/// <summary>
		/// Does nothing while no area is occupied.
		/// </summary>
		public void UpdateAreaDwellChecks()
		{
			if(this._OccupliedPolygonData != null)
			{
				this._OccupliedPolygonData.UpdateUserDwellCheck();
			}
		}

		private List<LocationAssetData> _MarkerDatasWithBeaconTracking = new List<LocationAssetData>();
		/// <summary>
		/// Called again after each interval change, which is how new intervals reach the running
		/// service. GPS starts only when no prompt is pending, GPS tracking is on and the helper's
		/// last permission check passed. Otherwise updates are stopped and the listener removed.
		/// </summary>
		private void ProcessYahGPSTrackingChanges()
		{
			if(!this._PendingPermissionsRequest && this._TrackYAHWithGPS && GPSPermissionsHelper.HadAllPermissionsLastCheck)
			{
				this._WayfindingComponent.YouAreHereLocationChanged = true;
				ZALVATROLocationService.Instance.StartListeningForUpdates(this._UniqueGUID, this.MinTimeIntervalGPS, this.MinMeterIntervalGPS, this.TrackPositionInBackground, this.MinTimeIntervalBackgroundGPS , this.MinMeterIntervalBackgroundGPS);
				ZALVATROLocationService.Instance.AddOnLocationChangedListener(OnGPSLocationChanged);	
			}
			else
			{
				ZALVATROLocationService.Instance.StopListeningForUpdates(this._UniqueGUID);
				ZALVATROLocationService.Instance.RemoveOnLocationChangedListener(OnGPSLocationChanged);
			}

			this.ProcessYahGeofenceChanges();
		}

		/// <summary>
		/// Registers the current beacon asset list and starts the service, or unregisters it and
		/// pauses the service, under the same conditions as GPS.
		/// </summary>
		private void ProcessYahBeaconTrackingChanges()
		{
			if(!this._PendingPermissionsRequest && this._TrackYAHWithBeacons && GPSPermissionsHelper.HadAllPermissionsLastCheck)
			{
				this._WayfindingComponent.YouAreHereLocationChanged = true;
				this._TriangulationService.TryAddLocationAssetData(this._MarkerDatasWithBeaconTracking);
				this._TriangulationService.StartService(false);
			}
			else
			{
				this._TriangulationService.RemoveLocationAssetData(this._MarkerDatasWithBeaconTracking);
				this._TriangulationService.PauseService();
			}

			this.ProcessYahGeofenceChanges();
		}

		private bool _OccupationCalculationPending = false;
		/// <summary>
		/// Game time of the last completed area check, which the 750 ms throttle measures from.
		/// </summary>
		private TimeSpan _LastGameTimeOccupationCalculated = new TimeSpan(0);
		private PolygonData _OccupliedPolygonData;

		private bool _YahPositionChanged = false;

		AlvoNo.Wayfinding.WayfindingComponent _WayfindingComponent;
		private BeaconTriangulationService _TriangulationService;

		/// <summary>
		/// Only the beacon event is subscribed here. The GPS listener is attached in
		/// ProcessYahGPSTrackingChanges.
		/// </summary>
		public WayfindingGeofenceHandler(AlvoNo.Wayfinding.WayfindingComponent attachedComponent)
		{
			this._TriangulationService = new BeaconTriangulationService();
			this._TriangulationService.OnLocationEstimateChanged += OnBeaconLocationChanged;

			this._WayfindingComponent = attachedComponent;
		}

		/// <summary>
		/// Applies all five settings without restarting, then starts or stops GPS once with the
		/// final values.
		/// </summary>
		public void InitializeParameters(int minMeterInterval, int minTimeInterval, bool activeInBackground, int minBgMeterInterval, int minBgTimeInterval)
		{
			this.SetTrackGpsChangesInBackground(activeInBackground, false);
			this.SetMinMeterIntervalBackgroundGPS(minBgMeterInterval, false);
			this.SetMinTimeIntervalBackgroundGPS(minBgTimeInterval, false);
			this.SetMinMeterIntervalGPS(minMeterInterval, false);
			this.SetMinTimeIntervalGPS(minTimeInterval, false);

			this.ProcessYahGPSTrackingChanges();
		}
			
		/// <summary>
		/// Marks the best location stale. With both trackers off it clears the occupied area, which
		/// fires UserExitedArea on the previous area.
		/// </summary>
		void ProcessYahGeofenceChanges()
		{
			this._NeedToCalculateBestMapLocation = true;

			if (this._TrackYAHWithGPS == false && this._TrackYAHWithBeacons == false)
			{
				this.SetOccupiedAreaComponent(null);
			}
		}

		/// <summary>
		/// Picks a source only if one has accuracy below 999. Beacons win only when strictly more
		/// accurate. GPS 12 and beacon 4 gives beacons; a tie at 12 gives GPS; 2000 and 1500 gives
		/// null. The result is the live _GpsLocation or _BeaconLocation object, which later polls
		/// change in place.
		/// </summary>
		void CalculateBestMapLocation(bool force = false)
		{
			if(this._NeedToCalculateBestMapLocation || force)
			{
				lock (this._LocationLock)
				{
					MapLocation newLoc = null;
					if(this._TrackYAHWithGPS || this._TrackYAHWithBeacons)
					{
						lock (this._GpsLocationLock)
						{
							lock (this._BeaconLocationLock)
							{
								if(this._LastGpsAccuracy < 999 || this._LastBeaconAccuracy < 999)
								{
									if(this._LastBeaconAccuracy < this._LastGpsAccuracy)
									{
										newLoc = this._BeaconLocation;
									}
									else
									{
										newLoc = this._GpsLocation;
									}
								}	
							}
						}
					}

					this._MostAccurateMapLocation = newLoc;
				}
			}
		}
			
		void UpdateAreaOccupations()
		{
			// GPS or beacon tracking drives area checks here. With both trackers off these checks
			// never run, and the occupied area does not change.
			if ((this._TrackYAHWithGPS || this._TrackYAHWithBeacons) && this._WayfindingComponent != null && this._WayfindingComponent.Engine != null)
			{
				// Becomes pending once 750 ms of game time have passed. If the last check was at
				// 10.0 s, a call at 10.5 s waits and one at 10.8 s sets pending. The flag stays
				// set until a check actually runs.
				if(this._OccupationCalculationPending == false)
				{
					if((this._WayfindingComponent.Engine.CurrentGameTime.TotalGameTime - this._LastGameTimeOccupationCalculated).TotalMilliseconds >= this._OccupationCalculationInterval)
					{
						this._OccupationCalculationPending = true;
					}
				}

				if(this._OccupationCalculationPending)
				{
					this.DetermineNewOccupiedComponent();
				}
			}
		}

		/// <summary>
		/// The timestamp and flags are consumed only when a position change and a usable location
		/// and area list all exist; otherwise the check stays pending. The first area whose
		/// original polygon contains the position wins. If none contains it, null is passed, which
		/// exits the previous area.
		/// </summary>
		void DetermineNewOccupiedComponent()
		{
			if(this._TrackYAHWithGPS || this._TrackYAHWithBeacons)
			{
				if (this._YahPositionChanged)
				{
					if (this.MostAccurateMapLocation != null && this._WayfindingComponent != null && this._WayfindingComponent.Engine != null && this._WayfindingComponent.CurrentFloor != null && this._WayfindingComponent.CurrentFloor.AreaComponents != null && this._WayfindingComponent.CurrentFloor.AreaComponents.Any())
					{
						this._LastGameTimeOccupationCalculated = this._WayfindingComponent.Engine.CurrentGameTime.TotalGameTime;
						this._YahPositionChanged = false;
						this._OccupationCalculationPending = false;

						PolygonData newOccupationPolyData = this._WayfindingComponent.CurrentFloor.AreaComponents.FirstOrDefault(a => a.AttachedPolygon.OriginalPolygon.Contains(this.MostAccurateMapLocation.Position))?.AttachedPolygon;


						this.SetOccupiedAreaComponent(newOccupationPolyData);	
					}
				}
			}

		}

		/// <summary>
		/// Assigning the same area again fires nothing. Otherwise the old area gets UserExitedArea
		/// before the new one gets UserEnteredArea, and null is allowed on either side.
		/// </summary>
		void SetOccupiedAreaComponent(PolygonData component)
		{
			if(this._OccupliedPolygonData != component)
			{
				this._OccupliedPolygonData?.UserExitedArea();

				this._OccupliedPolygonData = component;

				this._OccupliedPolygonData?.UserEnteredArea();
			}	
		}

		/// <summary>
		/// The old list is removed from the service before the shared list is refilled in place.
		/// The process call then re-adds the new entries only if beacon tracking is active.
		/// </summary>
		public void SetNewLocationAssetData(List<LocationAssetData> newlocations)
		{
			_TriangulationService.RemoveLocationAssetData(_MarkerDatasWithBeaconTracking);
            this._MarkerDatasWithBeaconTracking.Clear();
			this._MarkerDatasWithBeaconTracking.AddRange(newlocations);
			this.ProcessYahBeaconTrackingChanges();
		}
			
		/// <summary>
		/// The property setters stop GPS updates and pause beacons through the process methods
		/// before the event is unhooked and the service disposed.
		/// </summary>
		public void Dispose()
		{
			this.TrackYAHWithGPS = false;
			this.TrackYAHWithBeacons = false;
			this._TriangulationService.OnLocationEstimateChanged -= OnBeaconLocationChanged;
			this._TriangulationService?.Dispose();
		}
	}
}
