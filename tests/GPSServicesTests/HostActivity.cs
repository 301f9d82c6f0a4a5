using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Microsoft.Xna.Framework;
using RENRORIX.Contracts;

namespace RENRORIX.Tests.GPSServicesTests
{
    /// <summary>
    /// The activity the GPS services find as Game.Activity, with the location and beacon feeds in a
    /// folder of their own.
    /// </summary>
    public sealed class HostActivity : AndroidGameActivity, IRenrorixActivity
    {
        /// <summary>
        /// The static initializer builds the single instance, so the feed folder and both
        /// environment variables exist once per process, from the first touch of Current.
        /// </summary>
        public static readonly HostActivity Current = new HostActivity();

        public readonly string LocationFeed;
        public readonly string BeaconFeed;

        private HostActivity()
        {
            // A fresh GUID-named folder keeps lines appended by another run out of this run's
            // feeds.
            string folder = Path.Combine(Path.GetTempPath(), "gpsservicestests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            LocationFeed = Path.Combine(folder, "location.txt");
            BeaconFeed = Path.Combine(folder, "beacons.txt");
            // The feed paths go out through LOCATION_FEED and BEACON_FEED; set here, they are in
            // place before Use hands the activity out.
            Environment.SetEnvironmentVariable("LOCATION_FEED", LocationFeed);
            Environment.SetEnvironmentVariable("BEACON_FEED", BeaconFeed);
        }

        public static void Use()
        {
            Game.Activity = Current;
        }

        /// <summary>
        /// Polls every 50 ms until poll returns non-null, and returns null once the time is up; 10
        /// s allows about 200 polls. With seconds at zero or below, poll never runs.
        /// </summary>
        public static T Wait<T>(Func<T> poll, int seconds = 10) where T : class
        {
            for (var end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; Thread.Sleep(50))
            {
                T value = poll();
                if (value != null)
                    return value;
            }
            return null;
        }

        public int GetAppVersionNumber() => 1;
        public Context GetApplicationContext() => ApplicationContext;
        public Stream GetInternalExpansionFile() => null;
        public object GetService(string serviceName) => GetSystemService(serviceName);
        public void DisableWatchdog() { }
        public void EnableWatchdog() { }
        public Dictionary<string, int> GetAppResources() => new Dictionary<string, int>();
        public void AddService(Type type, object obj) { }
        public void RequestDangerousPermissionsMidRun(List<string> permissions, Action<string[], Permission[]> callback) { }
        /// <summary>
        /// Every permission counts as granted, and ungranted is always empty.
        /// </summary>
        public bool DangerousPermissionsGranted(List<string> desired, out List<string> ungranted)
        {
            ungranted = new List<string>();
            return true;
        }
        public void AddAppStateChangedListener(OnAppStateChanged callback) { }
        public void RemoveAppStateChangedListener(OnAppStateChanged callback) { }
        public AppState LastAppState => AppState.Resumed;
        public bool IsAppInForeground => true;
    }
}
