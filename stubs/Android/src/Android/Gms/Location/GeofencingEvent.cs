// Stands in for Android.Gms.Location.GeofencingEvent: the transition that the geofencing service put into the intent
// it sends to the app.
using System.Collections.Generic;
using Android.Content;

namespace Android.Gms.Location
{
    public partial class GeofencingEvent : Java.Lang.Object
    {
        internal const string ExtraTransition = "com.google.android.location.intent.extra.transition";
        internal const string ExtraGeofences = "com.google.android.location.intent.extra.geofence_list";
        internal const string ExtraErrorCode = "gms_error_code";

        private GeofencingEvent()
        {
        }

        public int ErrorCode { get; private set; }

        public bool HasError => ErrorCode != -1;

        /// <summary>
        /// -1 when the intent carries no transition.
        /// </summary>
        public int GeofenceTransition { get; private set; }

        public IList<IGeofence> TriggeringGeofences { get; private set; }

        public static GeofencingEvent FromIntent(Intent intent)
        {
            var extras = intent?.Extras;
            return new GeofencingEvent
            {
                ErrorCode = extras?.Get(ExtraErrorCode) as int? ?? -1,
                GeofenceTransition = extras?.Get(ExtraTransition) as int? ?? -1,
                TriggeringGeofences = extras?.Get(ExtraGeofences) as IList<IGeofence>,
            };
        }
    }
}
