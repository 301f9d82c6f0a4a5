/*
 * Wraps the AltBeacon library's BeaconManager as one shared beacon service that several listeners
 * start and stop, each keyed by a Guid. Each listener's configuration flags are ORed into
 * service-wide properties, so one listener asking for a behaviour turns it on for all listeners.
 * The manager is bound only while a listener exists and the static pause flag is clear. After
 * binding, the library calls OnBeaconServiceConnect, which installs the notifiers and starts
 * monitoring or ranging over the regions. Notifier events become ZALVATRO region and beacon data
 * that is passed to _BeaconDataNotifier, and app lifecycle changes pause, resume or dispose the
 * service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using AltBeaconOrg.BoundBeacon;
using RENRORIX.Contracts;
using Java.Lang;

namespace GPSServices.Beaconing.AltBeacon
{
    /// <summary>
    /// Implements IBeaconConsumer so the BeaconManager can bind through this object, which uses
    /// _Context for the Android service binding and unbinding.
    /// </summary>
    public class AltBeaconService : Java.Lang.Object, IFWIBeaconService, IBeaconConsumer
    {
        /// <summary>
        /// Shared by every instance and read or written under _PauseLock. While it is true,
        /// StartBeaconingServiceInternal does not bind.
        /// </summary>
        private static bool _IsServicePaused = false;
        private static object _PauseLock = new object();
        /// <summary>
        /// The instance returned by GetInstance and reached by the static pause and resume methods.
        /// </summary>
        private static AltBeaconService _Instance;
        private bool _Disposed;

        /// <summary>
        /// Creates a new instance when none exists or the current one was disposed, so a caller
        /// after an app Destroyed event gets a fresh service rather than the disposed one.
        /// </summary>
        public static AltBeaconService GetInstance()
        {
            if (_Instance == null || _Instance._Disposed)
            {
                _Instance = new AltBeaconService();
            }
            return _Instance;
        }

        private BeaconManager _BeaconManager;
        private List<Beacon> _Beacons;
        private List<Region> _Regions;
        private List<string> _Layouts;
        private AltMonitorNotifier _MonitorNotifier;
        private AltRangeNotifier _RangeNotifier;
        /// <summary>
        /// Configuration per listener Guid. Its contents decide whether the manager stays bound,
        /// whether beaconing keeps running in the background, and the values of the aggregated
        /// start/stop flags.
        /// </summary>
        private Dictionary<Guid, BeaconServiceConfigurationData> _BeaconListeners

        = new Dictionary<Guid, BeaconServiceConfigurationData>();

        private Android.Content.Context _Context;
        public ZALVATROBeaconDataNotifier _BeaconDataNotifier;
        /// <summary>
        /// Set in OnBeaconServiceConnect. StartMonitoringInRegion does nothing until it is true.
        /// </summary>
        private bool _IsConnected;
        /// <summary>
        /// This flag and the three below are recomputed by RecalculateStartStopBools whenever a
        /// listener is added or removed.
        /// </summary>
        public bool StartMonitoringOnBeaconServiceConnect { private set; get; }
        public bool StartRangingOnBeaconServiceConnect { private set; get; }
        public bool StartRangingOnEnterRegion { private set; get; }
        public bool StopRangingOnExitRegion { private set; get; }
        Context IBeaconConsumer.ApplicationContext => _Context;

        /// <summary>
        /// Takes the application context from the game activity and wires the notifier events to
        /// this service's handlers before any binding, so callbacks arriving after connect are
        /// routed here.
        /// </summary>
        private AltBeaconService()
        {
            _IsConnected = false;

            _Context = Microsoft.Xna.Framework.Game.Activity.ApplicationContext;
            _Beacons = new List<Beacon>();
            _Regions = new List<Region>();
            _Layouts = new List<string>();

            _MonitorNotifier = new AltMonitorNotifier();
            _RangeNotifier = new AltRangeNotifier();
            _BeaconDataNotifier = new ZALVATROBeaconDataNotifier();

            _RangeNotifier.DidRangeBeaconsInRegionComplete += RangingBeaconsInRegion;
            _MonitorNotifier.EnterRegionComplete += EnteredRegion;
            _MonitorNotifier.ExitRegionComplete += ExitedRegion;
            _MonitorNotifier.DetermineStateForRegionComplete += DeterminedStateForRegionComplete;

            (Microsoft.Xna.Framework.Game.Activity as IRenrorixActivity)?.AddAppStateChangedListener(OnAppActivityStateChanged);
        }

        /// <summary>
        /// Returns true if any registered listener asked to run in the background. With no
        /// listeners it returns false, so a pause or stop then pauses beaconing.
        /// </summary>
        private bool DetermineRunInBackground()
        {
            bool runInBackground = false;
            if (_BeaconListeners.Any())
            {
                runInBackground = _BeaconListeners.Values.Any(a => a.RunInBackground);
            }
            return runInBackground;
        }

        /// <summary>
        /// Destroyed disposes the instance. Paused and Stopped pause the shared service unless some
        /// listener wants background beaconing. Started resumes, which rebinds only if a pause had
        /// taken effect.
        /// </summary>
        private void OnAppActivityStateChanged(AppState state)
        {
            switch (state)
            {
                case AppState.Destroyed:
                    (this as IDisposable).Dispose();

                    break;
                case AppState.Paused:
                case AppState.Stopped:
                    if (!DetermineRunInBackground())
                    {
                        PauseBeaconingService();
                    }
                    break;
                case AppState.Started:
                    ResumeBeaconingService();
                    break;
                default:

                    break;
            }
        }

        /// <summary>
        /// Resets the four properties, then ORs each listener's flags into them. For example, one
        /// listener with StartRangingOnEnterRegion true and another with false give true, and no
        /// listeners leave all four false.
        /// </summary>
        private void RecalculateStartStopBools()
        {
            this.StartMonitoringOnBeaconServiceConnect = false;
            this.StartRangingOnBeaconServiceConnect = false;
            this.StartRangingOnEnterRegion = false;
            this.StopRangingOnExitRegion = false;
            foreach (var data in _BeaconListeners.Values)
            {
                StartMonitoringOnBeaconServiceConnect |= data.StartMonitoringOnBeaconServiceConnect;
                StartRangingOnEnterRegion |= data.StartRangingOnEnterRegion;
                StartRangingOnBeaconServiceConnect |= data.StartRangingOnBeaconServiceConnect;
                StopRangingOnExitRegion |= data.StopRangingOnExitRegion;
            }
        }

        /// <summary>
        /// Layouts reach the BeaconManager only through AddBeaconParsers, which runs when
        /// StartBeaconingService first creates the manager, so a layout must be added before that
        /// call. Null, empty and duplicate layouts are ignored, as are calls after disposal.
        /// </summary>
        public void AddLayout(string layout)
        {
            if (!string.IsNullOrEmpty(layout) && !_Disposed)
            {
                if (_Layouts == null)
                {
                    _Layouts = new List<string>();
                }
                if (!_Layouts.Contains(layout))
                {
                    _Layouts.Add(layout);
                }
            }
        }

        /// <summary>
        /// A blank uniqueId is ignored. Identifiers that are empty or fail to parse become null in
        /// the Region.
        /// </summary>
        public void AddRegion(string uniqueId, string id1, string id2, string id3)
        {
            if (!string.IsNullOrEmpty(uniqueId))
            {
                Identifier i1 = ParseIdentifier(id1),
                           i2 = ParseIdentifier(id2),
                           i3 = ParseIdentifier(id3);

                Region region = new Region(uniqueId, i1, i2, i3);
                // Contains relies on Region equality to skip a region that is already listed.
                if (!_Regions.Contains(region))
                {
                    _Regions.Add(region);
                }
            }
        }

        public void AddRegion(IFWIBeaconRegionData data)
        {
            if (data != null)
            {
                AddRegion(data.UniqueId, data.Id1, data.Id2, data.Id3);
            }
        }

        /// <summary>
        /// FindRegion returns null for an unknown id, and List.Remove then finds nothing to remove.
        /// </summary>
        public void RemoveRegion(string uniqueId)
        {
            if (!string.IsNullOrEmpty(uniqueId))
            {
                Region region = FindRegion(uniqueId);

                _Regions.Remove(region);
            }
        }

        public void RemoveRegion(IFWIBeaconRegionData data)
        {
            if (data != null)
            {
                this.RemoveRegion(data.UniqueId);
            }
        }

        /// <summary>
        /// Only empties the list; monitoring or ranging already started in the manager is not
        /// stopped here.
        /// </summary>
        public void ClearRegions()
        {
            _Regions.Clear();
        }

        /// <summary>
        /// Creates the BeaconManager and registers its parsers once, on the first call. A listener
        /// id that is already registered keeps its first configuration, but the bind is still
        /// attempted. A null configuration, or any call after disposal, does nothing.
        /// </summary>
        public void StartBeaconingService(Guid listnerID, BeaconServiceConfigurationData configurationData)
        {
            if (configurationData != null && !_Disposed)
            {
                if (_BeaconManager == null)
                {
                    _BeaconManager = BeaconManager.GetInstanceForApplication(_Context);

                    AddBeaconParsers();
                }

                if (!_BeaconListeners.ContainsKey(listnerID))
                {
                    _BeaconListeners.Add(listnerID, configurationData);
                    RecalculateStartStopBools();
                }

                StartBeaconingServiceInternal();
            }
        }

        /// <summary>
        /// Binds only when there is a manager, at least one listener and no disposal, and then only
        /// if the static pause flag is clear. Otherwise it unbinds. The flag is read under
        /// _PauseLock, the same lock the pause and resume methods use.
        /// </summary>
        private void StartBeaconingServiceInternal()
        {
            if (_BeaconManager != null && _BeaconListeners.Any() && !_Disposed)
            {
                bool isPaused = false;
                lock (_PauseLock)
                {
                    isPaused = _IsServicePaused;
                }
                if (!isPaused)
                {
                    _BeaconManager.Bind(this);
                }
            }
            else
            {
                StopBeaconingServiceInternal();
            }
        }

        private void StopBeaconingServiceInternal()
        {
            if (_BeaconManager != null && !_Disposed)
            {
                _BeaconManager.Unbind(this);
            }
        }

        /// <summary>
        /// Unbinds only when no listeners remain, so removing an unknown id still unbinds if the
        /// listener table is already empty.
        /// </summary>
        public void StopBeaconingService(Guid listnerID)
        {
            if (!_Disposed)
            {
                if (_BeaconListeners.ContainsKey(listnerID))
                {
                    _BeaconListeners.Remove(listnerID);
                    RecalculateStartStopBools();
                }

                if (!_BeaconListeners.Any())
                {
                    StopBeaconingServiceInternal();
                }
            }
        }

        /// <summary>
        /// Static, so lifecycle code can pause without holding an instance. The flag stays set
        /// until ResumeBeaconingService is called, and StartBeaconingService does not bind in the
        /// meantime.
        /// </summary>
        public static void PauseBeaconingService()
        {
            lock(_PauseLock)
            {
                _IsServicePaused = true;
                _Instance?.StopBeaconingServiceInternal();
            }
        }

        /// <summary>
        /// Acts only if a pause is in effect. StartBeaconingServiceInternal takes _PauseLock again
        /// on the same thread, which C# lock allows, so the nested lock does not block.
        /// </summary>
        public static void ResumeBeaconingService()
        {
            lock(_PauseLock)
            {
                if (_IsServicePaused)
                {
                    _IsServicePaused = false;
                    _Instance?.StartBeaconingServiceInternal();
                }
            }
        }

        /// <summary>
        /// Needs both a connected service and a known region id; unknown ids are ignored.
        /// </summary>
        public void StartMonitoringInRegion(string uniqueId)
        {
            if (_BeaconManager != null)
            {
                Region region = FindRegion(uniqueId);

                if (region != null && _IsConnected)
                {
                    _BeaconManager.StartMonitoringBeaconsInRegion(region);
                }
            }
        }

        /// <summary>
        /// Adds the placeholder region first when none is defined, so monitoring starts on at least
        /// one region.
        /// </summary>
        public void StartMonitoringInAllRegions()
        {
            if (_BeaconManager != null)
            {
                this.AddEmptyRegionIfNoRegionsDefined();

                foreach (var region in _Regions)
                {
                    _BeaconManager.StartMonitoringBeaconsInRegion(region);
                }
            }
        }

        public void StopMonitoringInRegion(string uniqueId)
        {
            if (_BeaconManager != null)
            {
                Region region = FindRegion(uniqueId);

                if (region != null)
                {
                    _BeaconManager.StopMonitoringBeaconsInRegion(region);
                }
            }
        }

        public void StopMonitoringInAllRegions()
        {
            if (_BeaconManager != null)
            {
                foreach (var region in _Regions)
                {
                    _BeaconManager.StopMonitoringBeaconsInRegion(region);
                }
            }
        }

        /// <summary>
        /// Called from EnteredRegion when StartRangingOnEnterRegion is set. Unknown ids are
        /// ignored.
        /// </summary>
        public void StartRangingInRegion(string uniqueId)
        {
            if (_BeaconManager != null)
            {
                Region region = FindRegion(uniqueId);

                if (region != null)
                {
                    _BeaconManager.StartRangingBeaconsInRegion(region);
                }
            }
        }
        public void StartRangingInAllRegions()
        {
            this.AddEmptyRegionIfNoRegionsDefined();
            if (_BeaconManager != null)
            {
                foreach (var region in _Regions)
                {
                    _BeaconManager.StartRangingBeaconsInRegion(region);
                }
            }
        }

        public void StopRangingInRegion(string uniqueId)
        {
            if (_BeaconManager != null)
            {
                Region region = FindRegion(uniqueId);

                if (region != null)
                {
                    _BeaconManager.StopRangingBeaconsInRegion(region);
                }
            }
        }

        public void StopRangingInAllRegions()
        {
            if (_BeaconManager != null)
            {
                foreach (var region in _Regions)
                {
                    _BeaconManager.StopRangingBeaconsInRegion(region);
                }
            }
        }

        /// <summary>
        /// Forwards the entered region to the data notifier. Here e.State is 0, because
        /// AltMonitorNotifier.DidEnterRegion sets only Region.
        /// </summary>
        public void EnteredRegion(object sender, AltMonitorEventArgs e)
        {

            ZALVATRORegionData data = GetRegionData(e.Region);

            if (_BeaconDataNotifier != null)
            {
				_BeaconDataNotifier.BeaconMonitoringDidEnterRegion(data, e.State);
            }
            if (this.StartRangingOnEnterRegion)
            {
                this.StartRangingInRegion(e.Region.UniqueId);
            }
        }

        /// <summary>
        /// Mirrors EnteredRegion, and stops ranging for the exited region when
        /// StopRangingOnExitRegion is set.
        /// </summary>
        public void ExitedRegion(object sender, AltMonitorEventArgs e)
        {

            ZALVATRORegionData data = GetRegionData(e.Region);

            if (_BeaconDataNotifier != null)
            {
				_BeaconDataNotifier.BeaconMonitoringDidExitRegion(data, e.State);
            }
            if (this.StopRangingOnExitRegion)
            {
                this.StopRangingInRegion(e.Region.UniqueId);
            }
        }
        public void DeterminedStateForRegionComplete(object sender, AltMonitorEventArgs e)
        {
            ZALVATRORegionData data = GetRegionData(e.Region);

            ZALVATROBeaconMonitorEventArgs args = new ZALVATROBeaconMonitorEventArgs();

            args.Region = data;
            args.State = e.State;
        }

        /// <summary>
        /// An empty ranging result is only logged to the console and is not passed to the data
        /// notifier.
        /// </summary>
        public void RangingBeaconsInRegion(object sender, AltRangeEventArgs e)
        {
            if (e.Beacons.Count > 0)
            {
                ZALVATRORegionData data = GetRegionData(e.Region);

                ICollection<IFWIBeaconData> beacons = GetBeacons(e.Beacons);
                
                if (_BeaconDataNotifier != null)
                {
                    _BeaconDataNotifier.BeaconRangingDidRangeBeacons(data, beacons);                    
                }
            }
            else
            {
                Console.WriteLine("got ranging data, no beacons found in region: " + e.Region.UniqueId);
            }
        }

        /// <summary>
        /// Adds a built-in layout parser first, then one parser for each layout collected by
        /// AddLayout.
        /// </summary>
        private void AddBeaconParsers()
        {
            if (_BeaconManager != null)
            {
                _BeaconManager.BeaconParsers.Add(new BeaconParser().SetBeaconLayout("m:2-3=beac,i:4-19,i:20-21,i:22-23,p:24-24,d:25-25"));

                if ((_Layouts != null) &&
                    (_Layouts.Count > 0))
                {
                    foreach (var layout in _Layouts)
                    {
                        _BeaconManager.BeaconParsers.Add(new BeaconParser().SetBeaconLayout(layout));
                    }
                }
            }
        }

        /// <summary>
        /// Swallows any parse exception and returns null, the same value it returns for empty
        /// input.
        /// </summary>
        private Identifier ParseIdentifier(string id)
        {
            Identifier identifier = null;
            if (!string.IsNullOrEmpty(id))
            {
                try
                {
                    identifier = Identifier.Parse(id);
                }
                catch { }
            }
            return identifier;
        }

        /// <summary>
        /// Matches by exact UniqueId and returns the first match, or null if there is none.
        /// </summary>
        private Region FindRegion(string uniqueId)
        {
            return _Regions.Find(r => r.UniqueId == uniqueId);
        }

        /// <summary>
        /// Called by the library while binding; it delegates to the application context.
        /// </summary>
        bool IBeaconConsumer.BindService(Intent intent, IServiceConnection serviceConnection, Android.Content.Bind flags)
        {
            return _Context.BindService(intent, serviceConnection, flags);
        }

        /// <summary>
        /// Runs after Bind succeeds. The notifiers are set before any region is started so that the
        /// first enter, exit and range callbacks reach this service.
        /// </summary>
        void IBeaconConsumer.OnBeaconServiceConnect()
        {
            if (_BeaconManager != null)
            {
                _IsConnected = true;

                _BeaconManager.SetMonitorNotifier(_MonitorNotifier);
                _BeaconManager.SetRangeNotifier(_RangeNotifier);

                this.AddEmptyRegionIfNoRegionsDefined();

                if (this.StartMonitoringOnBeaconServiceConnect)
                {
                    this.StartMonitoringInAllRegions();
                }

                if (this.StartRangingOnBeaconServiceConnect)
                {
                    this.StartRangingInAllRegions();
                }
            }
        }

        void IBeaconConsumer.UnbindService(IServiceConnection serviceConnection)
        {
            _Context?.UnbindService(serviceConnection);
        }

        /// <summary>
        /// Marks the instance disposed first, so most public entry points turn into no-ops. It then
        /// unbinds and drops the manager and detaches the lifecycle listener. Finally it disposes
        /// the held beacons, regions and notifiers and clears the references; GetInstance
        /// afterwards returns a new instance.
        /// </summary>
        void IDisposable.Dispose()
        {
            _Disposed = true;
            _BeaconManager?.Unbind(this);
            _BeaconManager = null;

            (Microsoft.Xna.Framework.Game.Activity as IRenrorixActivity)?.RemoveAppStateChangedListener(OnAppActivityStateChanged);

            if (_Beacons != null)
            {
                foreach (var b in _Beacons)
                {
                    b.Dispose();
                }
                _Beacons.Clear();
            }
            if (_Regions != null)
            {
                foreach (var r in _Regions)
                {
                    r.Dispose();
                }
                _Regions.Clear();
            }

            _Layouts.Clear();

            _MonitorNotifier?.Dispose();
            _MonitorNotifier = null;

            _RangeNotifier?.Dispose();
            _RangeNotifier = null;

            _Context = null;

            _BeaconDataNotifier?.Dispose();
            _BeaconDataNotifier = null;

            _MonitorNotifier?.Dispose();
            _MonitorNotifier = null;
        }

        /// <summary>
        /// Adds a region with id "emptyRegion" and all identifiers null. This is used when
        /// monitoring or ranging starts with no regions configured.
        /// </summary>
        private void AddEmptyRegionIfNoRegionsDefined()
        {
            if (_Regions.Count == 0)
            {
                this.AddRegion("emptyRegion", null, null, null);
            }
        }

        /// <summary>
        /// Copies region fields into a ZALVATRORegionData, turning null identifiers into empty
        /// strings. HashCode is taken from the library Region.
        /// </summary>
        private ZALVATRORegionData GetRegionData(Region region)
        {
            return new ZALVATRORegionData()
            {
                BluetoothAddress = region.BluetoothAddress,
                UniqueId = region.UniqueId,
                Id1 = region.Id1 == null ? string.Empty : region.Id1.ToString(),
                Id2 = region.Id2 == null ? string.Empty : region.Id2.ToString(),
                Id3 = region.Id3 == null ? string.Empty : region.Id3.ToString(),
                HashCode = region.GetHashCode()
            };
        }

        /// <summary>
        /// The same conversion for a beacon, with null identifiers stored as empty strings.
        /// </summary>
        private IFWIBeaconData GetBeaconData(Beacon beacon)
        {
            return new ZALVATROBeaconData()
            {
                BeaconTypeCode = beacon.BeaconTypeCode,
                BluetoothAddress = beacon.BluetoothAddress,
                BluetoothName = beacon.BluetoothName,
                Distance = beacon.Distance,
                Id1 = beacon.Id1 == null ? string.Empty : beacon.Id1.ToString(),
                Id2 = beacon.Id2 == null ? string.Empty : beacon.Id2.ToString(),
                Id3 = beacon.Id3 == null ? string.Empty : beacon.Id3.ToString(),
                Manufacturer = beacon.Manufacturer,
                Rssi = beacon.Rssi,
                ServiceUuid = beacon.ServiceUuid,
                TxPower = beacon.TxPower
            };
        }

        /// <summary>
        /// Builds a new list so the notifier receives converted data rather than the library's
        /// Beacon objects.
        /// </summary>
        private ICollection<IFWIBeaconData> GetBeacons(ICollection<Beacon> beacons)
        {
            var results = new List<IFWIBeaconData>();

            foreach (var beacon in beacons)
            {
                results.Add(this.GetBeaconData(beacon));
            }

            return results;
        }

        /// <summary>
        /// Exposes _BeaconDataNotifier through the interface; it becomes null after disposal.
        /// </summary>
        public IFWIBeaconServiceDataNotifier BeaconDataNotifier => _BeaconDataNotifier;
    }
}
