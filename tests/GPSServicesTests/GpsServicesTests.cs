/*
 * Writes text lines into the feed files HostActivity exposes and waits for the GPS, geofencing and
 * beacon services to report them. Location lines give a source and coordinates, with optional
 * key=value extras such as accuracy and speed. Beacon lines give identifiers and a distance, with
 * an optional rssi. HostActivity.Wait polls a function until it yields a value, else returns null,
 * so results are checked for null before their values are read. The location and geofencing
 * services come from shared instances, and the collection attribute keeps these tests apart.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Gms.Location;
using GPSServices.Beaconing;
using GPSServices.Geofencing;
using GPSServices.GPS;
using RENRORIX.Contracts;
using Xunit;

namespace RENRORIX.Tests.GPSServicesTests
{
    [Collection("GPSServicesTests")]
    public class GpsServicesTests
    {
        public GpsServicesTests()
        {
            HostActivity.Use();
        }

        /// <summary>
        /// Appends rather than overwrites, and ends each line with a newline, so earlier lines stay
        /// in the feed and each line is complete when written.
        /// </summary>
        private static void Feed(string file, string line)
        {
            File.AppendAllText(file, line + "\n");
        }

        [Fact]
        public void FixFromTheFeedReachesTheLocationListeners()
        {
            var changes = new ConcurrentQueue<Tuple<double, double>>();
            var service = ZALVATROLocationService.Instance;
            service.AddOnLocationChangedListener((lat, lon) => changes.Enqueue(Tuple.Create(lat, lon)));
            var key = Guid.NewGuid();
            // Listening is registered under a fresh GUID, and the same key stops it at the end of
            // the test.
            Assert.True(service.StartListeningForUpdates(key, 1000, 0));

            Feed(HostActivity.Current.LocationFeed, "gps 48.8584 2.2945 accuracy=4 speed=1");
            // Matching on the latitude, rather than taking the first entry, skips any change the
            // service reported before this line was read.
            var change = HostActivity.Wait(() => changes.LastOrDefault(c => c.Item1 == 48.8584));
            Assert.NotNull(change);
            Assert.Equal(2.2945, change.Item2);
            Assert.Equal(4f, service.GetLastKnownBestLocation().Accuracy);

            // a worse fix within 3 s of the last one does not replace it
            Feed(HostActivity.Current.LocationFeed, "gps 48.9 2.3 accuracy=40");
            // The better reading that follows acts as a marker: once it has arrived, the worse
            // line has been processed too, so its absence can be asserted.
            Feed(HostActivity.Current.LocationFeed, "gps 48.8585 2.2946 accuracy=3");
            Assert.NotNull(HostActivity.Wait(() => changes.LastOrDefault(c => c.Item1 == 48.8585)));
            Assert.DoesNotContain(changes, c => c.Item1 == 48.9);
            service.StopListeningForUpdates(key);
        }

        [Fact]
        public void FixTimesKeepEveryMillisecond()
        {
            var earlier = new ZALVATROLocation(4f, 0, 0, 2.2945, 48.8584, 0, 1700000000000);
            var later = new ZALVATROLocation(4f, 0, 0, 2.2945, 48.8584, 0, 1700000001000);
            // Both times are large millisecond counts exactly 1000 apart, and the difference must
            // come back as 1000, so Time loses no millisecond.
            Assert.Equal(1000, (long)(later.Time - earlier.Time));
        }

        [Fact]
        public void GeofenceEnterAndExitReachTheTransitionHandler()
        {
            var transitions = new ConcurrentQueue<string>();
            ZALVATROGeofenceTransitionsIntentService.AddGeofenceTransitionHandler((type, ids) => transitions.Enqueue(type + ":" + ids));
            // The fence is a 100 m circle. The first point written lies about 50 m from its centre
            // and the second about 1 km north, so one is inside and one outside.
            var fence = new GeofenceBuilder().SetRequestId("TOWER").SetCircularRegion(51.5007, -0.1246, 100f)
                .SetExpirationDuration(-1).SetTransitionTypes(Geofence.GeofenceTransitionEnter | Geofence.GeofenceTransitionExit).Build();
            var key = Guid.NewGuid();
            ZALVATROGeofencingService.GetInstance().SetNewGeofencesList(key, new List<IGeofence> { fence });

            Feed(HostActivity.Current.LocationFeed, "gps 51.5010 -0.1240");
            // The handler receives the transition type and the request ids. The expected values 1
            // and 2 match the Android Geofence constants for enter and exit.
            Assert.NotNull(HostActivity.Wait(() => transitions.FirstOrDefault(t => t == "1:TOWER")));
            Feed(HostActivity.Current.LocationFeed, "gps 51.5100 -0.1246");
            Assert.NotNull(HostActivity.Wait(() => transitions.FirstOrDefault(t => t == "2:TOWER")));
            ZALVATROGeofencingService.GetInstance().RemoveGeofences(key);
        }

        [Fact]
        public void BeaconEnteringARegionStartsRangingIt()
        {
            var service = ZALVATROBeaconServiceFactory.CreateBeaconService("altbeacon");
            var entered = new ConcurrentQueue<IFWIBeaconRegionData>();
            var ranged = new ConcurrentQueue<IFWIBeaconRangeEventArgs>();
            service.BeaconDataNotifier.BeaconMonitoringEnteredRegion += (s, e) => entered.Enqueue(e.Region);
            service.BeaconDataNotifier.BeaconRangingRangedBeacons += (s, e) => ranged.Enqueue(e);
            service.AddRegion("LOBBY", "2F234454-CF6D-4A0F-ADF2-F4911BA9FFA6", "1", null);
            var key = Guid.NewGuid();
            service.StartBeaconingService(key, new BeaconServiceConfigurationData(true, false, true, true, false));

            // The region was added with an upper-case UUID while the feed writes it in lower case,
            // so the region can only be entered if matching ignores case.
            Feed(HostActivity.Current.BeaconFeed, "2f234454-cf6d-4a0f-adf2-f4911ba9ffa6 2 7 3.5");
            Feed(HostActivity.Current.BeaconFeed, "2f234454-cf6d-4a0f-adf2-f4911ba9ffa6 1 7 2.5 rssi=-70");
            var region = HostActivity.Wait(() => entered.FirstOrDefault());
            Assert.Equal("LOBBY", region.UniqueId);
            Assert.Equal("1", region.Id2);

            Feed(HostActivity.Current.BeaconFeed, "2f234454-cf6d-4a0f-adf2-f4911ba9ffa6 1 9 1.5 rssi=-60");
            // The first ranging event must hold only the beacon with third id 9, so sightings read
            // before ranging began produce no ranged event.
            var range = HostActivity.Wait(() => ranged.FirstOrDefault());
            var beacon = Assert.Single(range.Beacons);
            Assert.Equal("9", beacon.Id3);
            Assert.Equal(1.5, beacon.Distance);
            service.StopBeaconingService(key);
        }
    }
}
