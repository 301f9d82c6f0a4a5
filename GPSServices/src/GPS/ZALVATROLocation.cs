/*
 * Copies a fix's accuracy, altitude, bearing, position, speed and time into fields that are fixed
 * once built, taken either from separate values or from an Android Location, so the snapshot no
 * longer depends on that object.
 */
using Android.Locations;
using GPSServices.GPS;
namespace GPSServices.GPS
{
	/// <summary>
	/// Plain value snapshot of a fix, detached from the Android Location object.
	/// </summary>
	public class ZALVATROLocation : IFWILocation
	{
		/// <summary>
		/// Getters only, so every value stays as a constructor set it.
		/// </summary>
		public float Accuracy { get { return _Accuracy; } }
		public double Altitude { get { return _Altitude; } }
		public float Bearing { get { return _Bearing; } }
		public double Longitude { get { return _Longitude; } }
		public double Latitude { get { return _Latitude; } }
		public float Speed { get { return _Speed; } }
		public long Time { get { return _Time; } }

		private float _Accuracy;
		private double _Altitude;
		private float _Bearing;
		private double _Longitude;
		private double _Latitude;
		private float _Speed;
		private long _Time;


		/// <summary>
		/// Arguments are stored as given, with no range checks; note that longitude comes before
		/// latitude in this order.
		/// </summary>
		public ZALVATROLocation(float accuracy, double altitude, float bearing, double longitude, double latitude, float speed, long time)
		{
			_Accuracy = accuracy;
			_Altitude = altitude;
			_Bearing = bearing;
			_Longitude = longitude;
			_Latitude = latitude;
			_Speed = speed;
			_Time = time;
		}

		/// <summary>
		/// A null location leaves every field at zero instead of throwing.
		/// </summary>
		public ZALVATROLocation(Location loc)
		{
			if (loc != null)
			{
				_Accuracy = loc.Accuracy;
				_Altitude = loc.Altitude;
				_Bearing = loc.Bearing;
				_Longitude = loc.Longitude;
				_Latitude = loc.Latitude;
				_Speed = loc.Speed;
				// Location.Time is UTC milliseconds since the epoch.
				_Time = loc.Time;
			}
		}

		/// <summary>
		/// Nothing is released here, since the snapshot holds only value fields.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
