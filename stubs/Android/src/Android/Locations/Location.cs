// Stands in for Android.Locations.Location: one position fix of a provider (degrees, meters, meters per second and
// milliseconds since the epoch). Setting Accuracy or Speed marks the fix as having it, as on Android.
using System;

namespace Android.Locations
{
    public partial class Location : Java.Lang.Object
    {
        private float _Accuracy;
        private float _Speed;

        public Location(string provider)
        {
            Provider = provider;
        }

        public string Provider { get; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Altitude { get; set; }

        public float Bearing { get; set; }

        public long Time { get; set; }

        public float Accuracy
        {
            get { return _Accuracy; }
            set { _Accuracy = value; HasAccuracy = true; }
        }

        public float Speed
        {
            get { return _Speed; }
            set { _Speed = value; HasSpeed = true; }
        }

        public bool HasAccuracy { get; private set; }

        public bool HasSpeed { get; private set; }

        /// <summary>
        /// Great-circle distance in meters between two points given in degrees (mean earth radius).
        /// </summary>
        internal static double DistanceBetween(double lat1, double lon1, double lat2, double lon2)
        {
            const double EarthRadius = 6371008.8;
            double dLat = (lat2 - lat1) * Math.PI / 180.0;
            double dLon = (lon2 - lon1) * Math.PI / 180.0;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(lat1 * Math.PI / 180.0) * Math.Cos(lat2 * Math.PI / 180.0) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * EarthRadius * Math.Asin(Math.Min(1.0, Math.Sqrt(a)));
        }
    }
}
