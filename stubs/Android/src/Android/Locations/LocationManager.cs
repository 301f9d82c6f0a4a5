// Stands in for Android.Locations.LocationManager: the device's location providers, "gps" and "network". What they
// report comes from a text file on this machine, $LOCATION_FEED or location_feed.txt in the user's application data
// folder, read while a listener is registered. One report per line:
//   <provider> <latitude> <longitude> [accuracy=<m>] [speed=<m/s>] [altitude=<m>] [bearing=<degrees>]
//   <provider> enabled|disabled
// A fix goes to a listener of that provider when it lies at least the listener's minimum distance from the last fix
// the listener got. A new listener first gets the provider's last fix, or OnProviderDisabled when it is disabled.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Android.Content;

namespace Android.Locations
{
    [SystemService(Context.LocationService)]
    public partial class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        private const int PollIntervalMs = 200;

        private sealed class Registration
        {
            public string Provider;
            public float MinDistance;
            public ILocationListener Listener;
            public Location LastSent;
            public bool Started;
        }

        private readonly object _Lock = new object();
        private readonly object _PollLock = new object();
        private readonly List<Registration> _Registrations = new List<Registration>();
        private readonly Dictionary<string, Location> _LastFix = new Dictionary<string, Location>();
        private readonly HashSet<string> _Disabled = new HashSet<string>();
        private readonly FeedFile _Feed = new FeedFile("LOCATION_FEED", "location_feed.txt");
        private Timer _Timer;

        /// <summary>
        /// Any provider name is accepted; Android throws for a provider that does not exist.
        /// </summary>
        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            lock (_Lock)
            {
                _Registrations.RemoveAll(r => r.Listener == listener && r.Provider == provider);
                // minTime is ignored; fixes are paced only by the feed poll and minDistance.
                _Registrations.Add(new Registration { Provider = provider, MinDistance = minDistance, Listener = listener });
                if (_Timer == null)
                {
                    _Timer = new Timer(Poll, null, 0, PollIntervalMs);
                }
            }
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (_Lock)
            {
                _Registrations.RemoveAll(r => r.Listener == listener);
                if (_Registrations.Count == 0)
                {
                    _Timer?.Dispose();
                    _Timer = null;
                }
            }
        }

        /// <summary>
        /// Reads the feed and reports to the listeners, outside the lock so that a listener may
        /// register or remove itself.
        /// </summary>
        private void Poll(object state)
        {
            if (!Monitor.TryEnter(_PollLock))
            {
                return;
            }
            try
            {
                var calls = new List<Action>();
                lock (_Lock)
                {
                    foreach (var registration in _Registrations)
                    {
                        if (!registration.Started)
                        {
                            registration.Started = true;
                            Location last;
                            if (_Disabled.Contains(registration.Provider))
                            {
                                calls.Add(() => registration.Listener.OnProviderDisabled(registration.Provider));
                            }
                            else if (_LastFix.TryGetValue(registration.Provider, out last))
                            {
                                registration.LastSent = last;
                                calls.Add(() => registration.Listener.OnLocationChanged(last));
                            }
                        }
                    }

                    foreach (string line in _Feed.ReadNewLines())
                    {
                        Report(line, calls);
                    }
                }
                // Listeners are called on the timer's thread, not on the looper of the thread that
                // registered them as on Android.
                foreach (var call in calls)
                {
                    call();
                }
            }
            finally
            {
                Monitor.Exit(_PollLock);
            }
        }

        private void Report(string line, List<Action> calls)
        {
            string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            string provider = parts[0];
            if (parts.Length == 2 && (parts[1] == "enabled" || parts[1] == "disabled"))
            {
                bool enabled = parts[1] == "enabled";
                if (enabled ? _Disabled.Remove(provider) : _Disabled.Add(provider))
                {
                    foreach (var registration in _Registrations.FindAll(r => r.Provider == provider && r.Started))
                    {
                        if (enabled)
                            calls.Add(() => registration.Listener.OnProviderEnabled(provider));
                        else
                            calls.Add(() => registration.Listener.OnProviderDisabled(provider));
                    }
                }
                return;
            }

            double latitude, longitude;
            if (parts.Length < 3
                || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out latitude)
                || !double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out longitude))
            {
                Console.WriteLine("[LocationManager] skipped feed line: {0}", line);
                return;
            }

            var location = new Location(provider)
            {
                Latitude = latitude,
                Longitude = longitude,
                Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            };
            for (int i = 3; i < parts.Length; i++)
            {
                string[] pair = parts[i].Split('=');
                double value;
                if (pair.Length != 2 || !double.TryParse(pair[1], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                    continue;
                switch (pair[0])
                {
                    case "accuracy": location.Accuracy = (float)value; break;
                    case "speed": location.Speed = (float)value; break;
                    case "altitude": location.Altitude = value; break;
                    case "bearing": location.Bearing = (float)value; break;
                }
            }

            if (_Disabled.Contains(provider))
            {
                return;
            }
            _LastFix[provider] = location;
            foreach (var registration in _Registrations.FindAll(r => r.Provider == provider && r.Started))
            {
                if (registration.LastSent == null || Location.DistanceBetween(registration.LastSent.Latitude, registration.LastSent.Longitude,
                        latitude, longitude) >= registration.MinDistance)
                {
                    registration.LastSent = location;
                    calls.Add(() => registration.Listener.OnLocationChanged(location));
                }
            }
        }
    }
}
