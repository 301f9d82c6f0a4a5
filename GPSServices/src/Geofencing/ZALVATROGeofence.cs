/*
 * Holds one circular geofence definition (a key, a center point, a radius, a dwell delay,
 * responsiveness and entry/exit flags) whose setters clamp out-of-range values to fixed bounds
 * instead of rejecting them.
 */
using Android.Gms.Location;

namespace GPSServices.Geofencing
{
	public class ZALVATROGeofence : IFWIGeofence
	{
		public string Key { get; set; }
		public float Longitude
		{
			get { return _Longitude; }
			// Out-of-range longitudes are clamped to [-180, 180], so 200 is stored as 180.
			set
			{
				_Longitude = value;
				// clamp longitude
				if (_Longitude > 180.0f)
				{
					_Longitude = 180.0f;
				}
				if (_Longitude < -180.0f)
				{
					_Longitude = -180.0f;
				}
			}
		}
		public float Latitude
		{
			get { return _Latitude; }
			set
			{
				_Latitude = value;
				// clamp latitude
				if (_Latitude > 90.0f)
				{
					_Latitude = 90.0f;
				}
				if (_Latitude < -90.0f)
				{
					_Latitude = -90.0f;
				}
			}
		}

		public int MeterRadius
		{
			get { return _MeterRadius; }
			// Anything below 5, including 0 or negatives, is stored as 5.
			set	{	_MeterRadius = value;	if (_MeterRadius < METER_RADIUS_MIN) { _MeterRadius = METER_RADIUS_MIN;	} }
		}

		public int DwellDelayMS
		{
			get { return _DwellDelayMS; }
			set { _DwellDelayMS = value; if (_DwellDelayMS < 0) { _DwellDelayMS = 0; } }
		}

		public int ResponsivenessMS
		{
			get { return _ResponsivnessMS; }
			// Anything below 1000 is stored as 1000, so setting 200 yields 1000.
			set { _ResponsivnessMS = value; if (_ResponsivnessMS < RESPONSIVENESS_MIN) { _ResponsivnessMS = RESPONSIVENESS_MIN; } }
		}

		public bool ListenForEntry { get; set; }
		public bool ListenForExit { get; set; }

		/// <summary>
		/// These fields start at the minimums, so an unset fence already meets the setter floors.
		/// </summary>
		private int _MeterRadius = METER_RADIUS_MIN;
		private int _ResponsivnessMS = RESPONSIVENESS_MIN;
		private float _Longitude;
		private float _Latitude;
		private int _DwellDelayMS;
		const int METER_RADIUS_MIN = 5;
		const int RESPONSIVENESS_MIN = 1000;
	}
}
