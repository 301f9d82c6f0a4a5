// Stands in for Android.Gms.Location.LocationServices and IGeofencingApi: Play services' geofencing. The fences are
// watched against the newest fix of this machine's location providers (see Android.Locations.LocationManager): a fix
// inside a fence's circle after one outside it is an enter, the other way round an exit, and staying inside for the
// fence's loitering delay a dwell. A fence the first fix finds the device in fires the request's initial triggers.
// Each transition the fence asked for is sent through the pending intent of the request, with the fences it concerns.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Common.Apis;
using Android.Locations;
using Android.OS;

namespace Android.Gms.Location
{
    public static partial class LocationServices
    {
        public static readonly Api API = new Api("LocationServices.API");

        public static IGeofencingApi GeofencingApi { get; } = new GeofenceMonitor();
    }

    public partial interface IGeofencingApi
    {
        Task AddGeofencesAsync(GoogleApiClient client, GeofencingRequest geofencingRequest, PendingIntent pendingIntent);

        Task RemoveGeofencesAsync(GoogleApiClient client, IList<string> geofenceRequestIds);
    }

    internal sealed class GeofenceMonitor : Java.Lang.Object, IGeofencingApi, ILocationListener
    {
        private sealed class Watched
        {
            public CircularGeofence Fence;
            public PendingIntent PendingIntent;
            public int InitialTrigger;
            public bool? Inside;
            public DateTime EnteredAt;
            public bool DwellSent;
        }

        private readonly object _Lock = new object();
        private readonly Dictionary<string, Watched> _Fences = new Dictionary<string, Watched>();
        private Android.Locations.Location _Last;
        private bool _Listening;

        /// <summary>
        /// A fence with the request id of a watched one replaces it.
        /// </summary>
        public Task AddGeofencesAsync(GoogleApiClient client, GeofencingRequest geofencingRequest, PendingIntent pendingIntent)
        {
            if (!client.IsConnected)
            {
                return Task.FromException(new InvalidOperationException("GoogleApiClient is not connected yet."));
            }

            Android.Locations.Location last;
            lock (_Lock)
            {
                foreach (CircularGeofence fence in geofencingRequest.Geofences)
                {
                    _Fences[fence.RequestId] = new Watched { Fence = fence, PendingIntent = pendingIntent, InitialTrigger = geofencingRequest.InitialTrigger };
                }
                Listen(true);
                last = _Last;
            }
            if (last != null)
            {
                OnLocationChanged(last);
            }
            return Task.CompletedTask;
        }

        public Task RemoveGeofencesAsync(GoogleApiClient client, IList<string> geofenceRequestIds)
        {
            if (!client.IsConnected)
            {
                return Task.FromException(new InvalidOperationException("GoogleApiClient is not connected yet."));
            }

            lock (_Lock)
            {
                foreach (string id in geofenceRequestIds)
                {
                    _Fences.Remove(id);
                }
                Listen(_Fences.Count > 0);
            }
            return Task.CompletedTask;
        }

        private void Listen(bool listen)
        {
            if (listen == _Listening)
            {
                return;
            }
            _Listening = listen;
            var manager = (LocationManager)Application.Context.GetSystemService(Context.LocationService);
            if (listen)
            {
                manager.RequestLocationUpdates(LocationManager.GpsProvider, 0, 0, this);
                manager.RequestLocationUpdates(LocationManager.NetworkProvider, 0, 0, this);
            }
            else
            {
                manager.RemoveUpdates(this);
            }
        }

        public void OnLocationChanged(Android.Locations.Location location)
        {
            var sends = new List<Tuple<PendingIntent, int, List<IGeofence>>>();
            lock (_Lock)
            {
                // the providers' fixes are taken together, so a fix older than the last one (such as a
                // provider's last fix handed to a new listener) is stale and skipped
                if (_Last != null && location.Time < _Last.Time)
                {
                    return;
                }
                _Last = location;
                DateTime now = DateTime.UtcNow;
                foreach (var watched in _Fences.Values.Where(w => w.Fence.ExpiresAt <= now).ToList())
                {
                    _Fences.Remove(watched.Fence.RequestId);
                }

                foreach (var watched in _Fences.Values)
                {
                    bool inside = watched.Fence.Contains(location);
                    int transition = 0;
                    if (watched.Inside == null)
                    {
                        if (inside && (watched.InitialTrigger & GeofencingRequest.InitialTriggerEnter) != 0)
                            transition = Geofence.GeofenceTransitionEnter;
                        else if (!inside && (watched.InitialTrigger & GeofencingRequest.InitialTriggerExit) != 0)
                            transition = Geofence.GeofenceTransitionExit;
                    }
                    else if (inside != watched.Inside.Value)
                    {
                        transition = inside ? Geofence.GeofenceTransitionEnter : Geofence.GeofenceTransitionExit;
                    }
                    if (inside && watched.Inside != true)
                    {
                        watched.EnteredAt = now;
                        watched.DwellSent = false;
                    }
                    watched.Inside = inside;
                    Add(sends, watched, transition);

                    if (inside && !watched.DwellSent && (now - watched.EnteredAt).TotalMilliseconds >= watched.Fence.LoiteringDelay)
                    {
                        watched.DwellSent = true;
                        Add(sends, watched, Geofence.GeofenceTransitionDwell);
                    }
                }
            }

            foreach (var send in sends)
            {
                var fillIn = new Intent();
                fillIn.PutExtra(GeofencingEvent.ExtraTransition, send.Item2);
                fillIn.Extras.Put(GeofencingEvent.ExtraGeofences, send.Item3);
                send.Item1.Send(Application.Context, 0, fillIn);
            }
        }

        /// <summary>
        /// Adds the fence to the send of its pending intent and transition, when the fence asked for that
        /// transition.
        /// </summary>
        private static void Add(List<Tuple<PendingIntent, int, List<IGeofence>>> sends, Watched watched, int transition)
        {
            if ((watched.Fence.TransitionTypes & transition) == 0)
            {
                return;
            }
            var send = sends.FirstOrDefault(s => s.Item1 == watched.PendingIntent && s.Item2 == transition);
            if (send == null)
            {
                send = Tuple.Create(watched.PendingIntent, transition, new List<IGeofence>());
                sends.Add(send);
            }
            send.Item3.Add(watched.Fence);
        }

        public void OnProviderDisabled(string provider)
        {
        }

        public void OnProviderEnabled(string provider)
        {
        }

        public void OnStatusChanged(string provider, Availability status, Bundle extras)
        {
        }
    }
}
