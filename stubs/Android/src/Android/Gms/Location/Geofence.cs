// Stands in for Android.Gms.Location.Geofence, IGeofence and GeofenceBuilder: a circular area watched for the
// device entering, leaving or staying in it.
using System;

namespace Android.Gms.Location
{
    public partial class Geofence
    {
        public const int GeofenceTransitionEnter = 1;
        public const int GeofenceTransitionExit = 2;
        public const int GeofenceTransitionDwell = 4;
        public const long NeverExpire = -1;
    }

    public partial interface IGeofence
    {
        string RequestId { get; }
    }

    public partial class GeofenceBuilder : Java.Lang.Object
    {
        private string _RequestId;
        private double _Latitude;
        private double _Longitude;
        private float _Radius;
        private long _ExpirationDuration = Geofence.NeverExpire;
        private int _TransitionTypes;
        private int _LoiteringDelay;

        public GeofenceBuilder SetRequestId(string requestId)
        {
            _RequestId = requestId;
            return this;
        }

        public GeofenceBuilder SetCircularRegion(double latitude, double longitude, float radius)
        {
            _Latitude = latitude;
            _Longitude = longitude;
            _Radius = radius;
            return this;
        }

        /// <summary>
        /// Milliseconds from now; NeverExpire (negative) keeps the fence until it is removed.
        /// </summary>
        public GeofenceBuilder SetExpirationDuration(long durationMillis)
        {
            _ExpirationDuration = durationMillis;
            return this;
        }

        public GeofenceBuilder SetLoiteringDelay(int loiteringDelayMs)
        {
            _LoiteringDelay = loiteringDelayMs;
            return this;
        }

        public GeofenceBuilder SetNotificationResponsiveness(int notificationResponsivenessMs)
        {
            // The responsiveness is ignored here.
            return this;
        }

        public GeofenceBuilder SetTransitionTypes(int transitionTypes)
        {
            _TransitionTypes = transitionTypes;
            return this;
        }

        public IGeofence Build()
        {
            // Only the request ID is checked; Android's builder also throws when the region or
            // transition types are unset.
            if (_RequestId == null)
            {
                throw new ArgumentException("Request ID not set.");
            }
            return new CircularGeofence
            {
                RequestId = _RequestId,
                Latitude = _Latitude,
                Longitude = _Longitude,
                Radius = _Radius,
                TransitionTypes = _TransitionTypes,
                LoiteringDelay = _LoiteringDelay,
                ExpiresAt = _ExpirationDuration < 0 ? DateTime.MaxValue : DateTime.UtcNow.AddMilliseconds(_ExpirationDuration),
            };
        }
    }

    internal sealed class CircularGeofence : Java.Lang.Object, IGeofence
    {
        public string RequestId { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public float Radius { get; set; }
        public int TransitionTypes { get; set; }
        public int LoiteringDelay { get; set; }
        public DateTime ExpiresAt { get; set; }

        public bool Contains(Android.Locations.Location location)
        {
            return Android.Locations.Location.DistanceBetween(Latitude, Longitude, location.Latitude, location.Longitude) <= Radius;
        }
    }
}
