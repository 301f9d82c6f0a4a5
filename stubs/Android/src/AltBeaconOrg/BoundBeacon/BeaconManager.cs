// Stands in for the AltBeacon library's BeaconManager: binds consumers to the beacon service and monitors and ranges
// regions. The beacons come from a text file on this machine, $BEACON_FEED or beacon_feed.txt in the user's
// application data folder, read once a scan cycle (1.1 s) while a consumer is bound. One sighting per line:
//   <id1> <id2> <id3> <distance in m> [rssi=<dBm>] [txpower=<dBm>] [type=<hex type code>] [address=<mac>] [name=<name>]
// A sighting counts when a parser's layout has its type code (beac when not given). Each cycle every ranged region
// gets the beacons of that cycle that match it (none is also reported); a monitored region is entered with the first
// matching sighting and exited when none has come for 10 s.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;

namespace AltBeaconOrg.BoundBeacon
{
    public partial class BeaconManager : Java.Lang.Object
    {
        private const int ScanPeriodMs = 1100;
        private static readonly TimeSpan RegionExitPeriod = TimeSpan.FromSeconds(10);

        private static BeaconManager _Instance;
        private static readonly object _InstanceLock = new object();

        private sealed class MonitorState
        {
            public Region Region;
            public DateTime? LastSeen;
            public bool Inside;
        }

        /// <summary>
        /// Connects a consumer when the beacon service is bound for it.
        /// </summary>
        private sealed class ConsumerConnection : Java.Lang.Object, IServiceConnection
        {
            private readonly BeaconManager _Manager;
            private readonly IBeaconConsumer _Consumer;

            public ConsumerConnection(BeaconManager manager, IBeaconConsumer consumer)
            {
                _Manager = manager;
                _Consumer = consumer;
            }

            public void OnServiceConnected(ComponentName name, IBinder service)
            {
                _Manager.StartScanning();
                _Consumer.OnBeaconServiceConnect();
            }

            public void OnServiceDisconnected(ComponentName name)
            {
            }
        }

        private readonly object _Lock = new object();
        private readonly object _ScanLock = new object();
        private readonly Dictionary<IBeaconConsumer, ConsumerConnection> _Consumers = new Dictionary<IBeaconConsumer, ConsumerConnection>();
        private readonly Dictionary<string, MonitorState> _Monitored = new Dictionary<string, MonitorState>();
        private readonly Dictionary<string, Region> _Ranged = new Dictionary<string, Region>();
        private readonly FeedFile _Feed = new FeedFile("BEACON_FEED", "beacon_feed.txt");
        private IMonitorNotifier _MonitorNotifier;
        private IRangeNotifier _RangeNotifier;
        private Timer _Timer;

        private BeaconManager()
        {
        }

        public static BeaconManager GetInstanceForApplication(Context context)
        {
            lock (_InstanceLock)
            {
                return _Instance ?? (_Instance = new BeaconManager());
            }
        }

        /// <summary>
        /// The list starts empty here, so no sighting counts until a parser is added. The library
        /// starts it with its AltBeacon parser.
        /// </summary>
        public IList<BeaconParser> BeaconParsers { get; } = new List<BeaconParser>();

        /// <summary>
        /// A consumer that is bound already stays as it is.
        /// </summary>
        public void Bind(IBeaconConsumer consumer)
        {
            ConsumerConnection connection;
            lock (_Lock)
            {
                if (_Consumers.ContainsKey(consumer))
                {
                    return;
                }
                connection = new ConsumerConnection(this, consumer);
                _Consumers[consumer] = connection;
            }
            consumer.BindService(new Intent(consumer.ApplicationContext, typeof(BeaconService)), connection, Android.Content.Bind.AutoCreate);
        }

        /// <summary>
        /// Scanning stops with the last consumer.
        /// </summary>
        public void Unbind(IBeaconConsumer consumer)
        {
            ConsumerConnection connection;
            lock (_Lock)
            {
                if (!_Consumers.TryGetValue(consumer, out connection))
                {
                    return;
                }
                _Consumers.Remove(consumer);
                if (_Consumers.Count == 0)
                {
                    _Timer?.Dispose();
                    _Timer = null;
                }
            }
            consumer.UnbindService(connection);
        }

        public void SetMonitorNotifier(IMonitorNotifier notifier)
        {
            _MonitorNotifier = notifier;
        }

        public void SetRangeNotifier(IRangeNotifier notifier)
        {
            _RangeNotifier = notifier;
        }

        public void StartMonitoringBeaconsInRegion(Region region)
        {
            lock (_Lock)
            {
                if (!_Monitored.ContainsKey(region.UniqueId))
                {
                    _Monitored[region.UniqueId] = new MonitorState { Region = region };
                }
            }
        }

        public void StopMonitoringBeaconsInRegion(Region region)
        {
            lock (_Lock)
            {
                _Monitored.Remove(region.UniqueId);
            }
        }

        public void StartRangingBeaconsInRegion(Region region)
        {
            lock (_Lock)
            {
                _Ranged[region.UniqueId] = region;
            }
        }

        public void StopRangingBeaconsInRegion(Region region)
        {
            lock (_Lock)
            {
                _Ranged.Remove(region.UniqueId);
            }
        }

        private void StartScanning()
        {
            lock (_Lock)
            {
                if (_Timer == null && _Consumers.Count > 0)
                {
                    _Timer = new Timer(Scan, null, 0, ScanPeriodMs);
                }
            }
        }

        /// <summary>
        /// One scan cycle; the notifiers are called outside the lock.
        /// </summary>
        private void Scan(object state)
        {
            if (!Monitor.TryEnter(_ScanLock))
            {
                return;
            }
            try
            {
                BeaconParser[] parsers = BeaconParsers.ToArray();
                var seen = new List<Beacon>();
                foreach (string line in _Feed.ReadNewLines())
                {
                    Beacon beacon = ParseSighting(line);
                    if (beacon != null && parsers.Any(p => p.MatchingBeaconTypeCode == beacon.BeaconTypeCode))
                    {
                        seen.Add(beacon);
                    }
                }

                var calls = new List<Action>();
                lock (_Lock)
                {
                    IRangeNotifier rangeNotifier = _RangeNotifier;
                    IMonitorNotifier monitorNotifier = _MonitorNotifier;
                    DateTime now = DateTime.UtcNow;
                    foreach (Region region in _Ranged.Values)
                    {
                        List<Beacon> beacons = seen.Where(region.Matches).ToList();
                        if (rangeNotifier != null)
                            calls.Add(() => rangeNotifier.DidRangeBeaconsInRegion(beacons, region));
                    }
                    foreach (MonitorState monitored in _Monitored.Values)
                    {
                        if (seen.Any(monitored.Region.Matches))
                        {
                            monitored.LastSeen = now;
                        }
                        bool inside = monitored.LastSeen.HasValue && now - monitored.LastSeen.Value < RegionExitPeriod;
                        if (inside != monitored.Inside && monitorNotifier != null)
                        {
                            Region region = monitored.Region;
                            if (inside)
                                calls.Add(() => monitorNotifier.DidEnterRegion(region));
                            else
                                calls.Add(() => monitorNotifier.DidExitRegion(region));
                            calls.Add(() => monitorNotifier.DidDetermineStateForRegion(inside ? 1 : 0, region));
                        }
                        monitored.Inside = inside;
                    }
                }
                foreach (Action call in calls)
                {
                    call();
                }
            }
            finally
            {
                Monitor.Exit(_ScanLock);
            }
        }

        /// <summary>
        /// Null for a line that is not a sighting.
        /// </summary>
        private static Beacon ParseSighting(string line)
        {
            string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            double distance;
            if (parts.Length < 4 || !double.TryParse(parts[3], NumberStyles.Float, CultureInfo.InvariantCulture, out distance))
            {
                Console.WriteLine("[BeaconManager] skipped feed line: {0}", line);
                return null;
            }

            try
            {
                var beacon = new Beacon
                {
                    Id1 = Identifier.Parse(parts[0]),
                    Id2 = Identifier.Parse(parts[1]),
                    Id3 = Identifier.Parse(parts[2]),
                    Distance = distance,
                    BeaconTypeCode = 0xbeac,
                };
                for (int i = 4; i < parts.Length; i++)
                {
                    int equals = parts[i].IndexOf('=');
                    if (equals < 0)
                        continue;
                    string value = parts[i].Substring(equals + 1);
                    switch (parts[i].Substring(0, equals))
                    {
                        case "rssi": beacon.Rssi = int.Parse(value, CultureInfo.InvariantCulture); break;
                        case "txpower": beacon.TxPower = int.Parse(value, CultureInfo.InvariantCulture); break;
                        case "type": beacon.BeaconTypeCode = int.Parse(value, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture); break;
                        case "address": beacon.BluetoothAddress = value; break;
                        case "name": beacon.BluetoothName = value; break;
                    }
                }
                return beacon;
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is OverflowException)
            {
                Console.WriteLine("[BeaconManager] skipped feed line: {0}", line);
                return null;
            }
        }
    }

    /// <summary>
    /// The service the consumers bind to; scanning itself is done by the BeaconManager.
    /// </summary>
    internal sealed class BeaconService : Service
    {
        public override IBinder OnBind(Intent intent)
        {
            return new Binder();
        }
    }
}
