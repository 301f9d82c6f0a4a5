// Stands in for Android.Gms.Location.GeofencingRequest: the fences to add and which transitions fire for a fence the
// device is already in when it is added.
using System.Collections.Generic;

namespace Android.Gms.Location
{
    public partial class GeofencingRequest : Java.Lang.Object
    {
        public const int InitialTriggerEnter = 1;
        public const int InitialTriggerExit = 2;
        public const int InitialTriggerDwell = 4;

        private GeofencingRequest()
        {
        }

        public IList<IGeofence> Geofences { get; private set; }

        public int InitialTrigger { get; private set; }

        public partial class Builder : Java.Lang.Object
        {
            private readonly List<IGeofence> _Geofences = new List<IGeofence>();
            private int _InitialTrigger = InitialTriggerEnter | InitialTriggerDwell;

            public Builder SetInitialTrigger(int initialTrigger)
            {
                _InitialTrigger = initialTrigger;
                return this;
            }

            public Builder AddGeofences(IList<IGeofence> geofences)
            {
                _Geofences.AddRange(geofences);
                return this;
            }

            public GeofencingRequest Build()
            {
                // An empty fence list is accepted here; Android throws for one.
                return new GeofencingRequest { Geofences = _Geofences.ToArray(), InitialTrigger = _InitialTrigger };
            }
        }
    }
}
