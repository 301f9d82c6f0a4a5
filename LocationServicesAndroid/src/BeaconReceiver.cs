using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using RENRORIX;
using RENRORIX.RENRORIXDownload;
using RENRORIX.Engine;
using RENRORIX.Contracts;

using GPSServices;
using GPSServices.Beaconing;

using ContentManager.DataModel;

using ZalvaTro.Contracts.Players;

using Android.App;
using Android.Content;
using Android.Bluetooth;

namespace LocationServices
{
    public class BeaconReceiverComponent : LocationServicesBaseComponent
    {
        /// <summary>
        /// variable set when ranging
        /// </summary>
        public const string VAR_PREFIX_RANGING                          = "_LASTBEACONING_RANGE";
        public const string VAR_LASTBEACONUPDATETYPE                    = "_LASTBEACONING_UPDATETYPE";
        private IFWIBeaconRegionData _LastVariabalizedRegion             = null;
        public const string VAR_BEACONING_UUID                          = "_LASTBEACONING_REGION_UUID";
        public const string VAR_BEACONING_MAJOR                         = "_LASTBEACONING_REGION_MAJOR";
        public const string VAR_BEACONING_MINOR                         = "_LASTBEACONING_REGION_MINOR";
        public const string VAR_BEACONING_UNIQUEID                      = "_LASTBEACONING_REGION_UNIQUEID";
        public const string VAR_BEACONING_HASH                          = "_LASTBEACONING_REGION_HASH";
        public const string VAR_BEACONING_TYPE                          = "_LASTBEACONING_REGION_TYPE";
        private IFWIBeaconData _LastVariabalizedBeacon               = null;
        public const string VAR_BEACONING_RANGE_UUID                    = "_LASTBEACONING_RANGE_UUID";
        public const string VAR_BEACONING_RANGE_MAJOR                   = "_LASTBEACONING_RANGE_MAJOR";
        public const string VAR_BEACONING_RANGE_MINOR                   = "_LASTBEACONING_RANGE_MINOR";
        public const string VAR_BEACONING_RANGE_UNIQUEID                = "_LASTBEACONING_RANGE_UNIQUEID";
        public const string VAR_BEACONING_RANGE_URL                     = "_LASTBEACONING_RANGE_URL";
        public const string VAR_BEACONING_RANGE_HASH                    = "_LASTBEACONING_RANGE_HASH";

        /// <summary>
        /// sdk to use for beaconing
        /// </summary>
        private string  _BeaconingSdk                           = String.Empty;
        public string BeaconingSdk
        {
            get { return _BeaconingSdk; }
            set { _BeaconingSdk = value; }
        }

        /// <summary>
        /// list of beacon regions added by behaviors and used when the beaconing service starts up
        /// </summary>
        private List<ZALVATRORegionData> _BeaconRegions          = new List<ZALVATRORegionData>();
        public List<ZALVATRORegionData> BeaconRegions
        {
            get { return _BeaconRegions; }
            set { _BeaconRegions = value; }
        }

        /// <summary>
        /// used to arrange bytes of beacon advertisements into data to parse
        /// </summary>
        private List<string> _BeaconLayouts                 = new List<string>();
        public List<string> BeaconLayouts
        {
            get { return _BeaconLayouts; }
            set { _BeaconLayouts = value; }
        }

        /// <summary>
        /// determines if the monitoring functionality of the beacon service should be started on connect
        /// </summary>
        private bool _StartMonitoringOnBeaconServiceConnect = false;
        public bool StartMonitoringOnBeaconServiceConnect
        {
            get { return _StartMonitoringOnBeaconServiceConnect; }
            set { _StartMonitoringOnBeaconServiceConnect = value; }
        }
        
        /// <summary>
        /// determines if the ranging functionality of beacon service should be started on connect
        /// </summary>
        private bool _StartRangingOnBeaconServiceConnect    = false;
        public bool StartRangingOnBeaconServiceConnect
        {
            get { return _StartRangingOnBeaconServiceConnect; }
            set { _StartRangingOnBeaconServiceConnect = value; }
        }
        
        /// <summary>
        /// determines if the ranging functionality of beacon service should start on enter beacon region
        /// </summary>
        private bool _StartRangingOnEnterRegion             = false;
        public bool StartRangingOnEnterRegion
        {
            get { return _StartRangingOnEnterRegion; }
            set { _StartRangingOnEnterRegion = value; }
        }
        
        /// <summary>
        /// determines if the ranging functionality of beacon service should stop on exit beacon region
        /// </summary>
        private bool _StopRangingOnExitRegion               = false;
        public bool StopRangingOnExitRegion
        {
            get { return _StopRangingOnExitRegion; }
            set { _StopRangingOnExitRegion = value; }
        }

        /// <summary>
        /// list of beacon objects available
        /// </summary>
        private static object _BeaconListLock = new object();
        private static Queue<QueuedRegionNotificationSet> _QueuedEnterExitBeaconSets = new Queue<QueuedRegionNotificationSet>();
        private static List<QueuedRegionNotificationSet> _RangeBeaconData = new List<QueuedRegionNotificationSet>();

        /// <summary>
        /// beaconing service informational
        /// </summary>
        private IFWIBeaconService _BeaconService                = null;

        /// <summary>
        /// behavior component
        /// </summary>
        private ZalvaTro.Contracts.Players.IBehaviorManager _BehaviorManager  = null;

        private static DateTime _LastUTCDequeueTime = DateTime.MinValue;
        private const int _DequeueInterval = 1000; // 1 second

        /// <summary>
        /// ctor.
        /// </summary>
        /// <param name="parentScreen">parent screen</param>
        /// <param name="contentManager">content manager</param>
        public BeaconReceiverComponent(
            IGameScreen parentScreen,
            IMCPContentMgr contentManager)
            : base(parentScreen, contentManager)
        {

        }

        /// <summary>
        /// 1st step in 2-step process
        /// </summary>
        public void Initialize(
                ZalvaTro.Contracts.Players.IBehaviorManager manager)
        {
            _BehaviorManager = manager;
        }

        /// <summary>
        /// Update - used by RENRORIX...called each 'frame'
        /// </summary>
        /// <param name="gameTime">game time (long)</param>
        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {            
            // get the current time in universal time
            DateTime timeNow = DateTime.UtcNow;
            if ((timeNow - _LastUTCDequeueTime).TotalMilliseconds > _DequeueInterval)
            {
                // store the time
                _LastUTCDequeueTime = timeNow;

                lock (_BeaconListLock)
                {
                    bool gotValue = false;

                    // get the oldest info object since the last update period
                    if (null != _QueuedEnterExitBeaconSets &&
                        _QueuedEnterExitBeaconSets.Count > 0)
                    {
                        QueuedRegionNotificationSet queuedSet = _QueuedEnterExitBeaconSets.Dequeue();
                        if (null != queuedSet && null != queuedSet.Region)
                        {
                            ConfigureLastRegionTriggered(queuedSet.Region, queuedSet.SetType);
                            ConfigureLastBeaconRanged(String.Empty, null);

                            _BehaviorManager?.TriggerAllInteractivity();

                            gotValue = true;
                        }
                    }

                    if (!gotValue && null != _RangeBeaconData && _RangeBeaconData.Count > 0)
                    {
                        QueuedRegionNotificationSet queuedSet = _RangeBeaconData[0];
                        _RangeBeaconData.RemoveAt(0);

                        if (null != queuedSet.Beacon && null != queuedSet.Region)
                        {
                            if (!String.IsNullOrEmpty(queuedSet.Region?.UniqueId))
                            {
                                ConfigureLastRegionTriggered(queuedSet.Region, QueuedRegionNotificationSet.SetTypes.RANGE);
                                ConfigureLastBeaconRanged(queuedSet.Region.UniqueId, queuedSet.Beacon);
                                
                                _BehaviorManager?.TriggerAllInteractivity();
                            }
                        }
                    }
                }
            }

            // base update - no expectation is made that any children exist in the derived implementation, but don't yank this out
            base.Update(gameTime);
        }

        /// <summary>
        /// Determines if the bluetooth connection is proper and accessible
        /// </summary>
        /// <returns>flag indicating bluetooth is on and present</returns>
        public bool VerifyBluetooth()
        {
            bool blueToothPresent = false;

            try
            {
                // get the service
                BluetoothManager manager = (BluetoothManager)Microsoft.Xna.Framework.Game.Activity.ApplicationContext.GetSystemService(Context.BluetoothService);

                // get the adapter and validate
                BluetoothAdapter blueToothAdapter = manager.Adapter;
                if ((null != blueToothAdapter) && 
                    (blueToothAdapter.IsEnabled)) 
                {
                    blueToothPresent = true;
                }
                else
                {
                    _Log.Error("BEACONING: Failed to find blue tooth adapter on device. Will not be able to use beaconing.");
                }
            }

            catch (Exception)
            {
                _Log.Error("BEACONING: Failed to verify blue tooth connection/ability for Beacon Low-energy blue tooth funtionality. Will not be able to access beacons.");
                blueToothPresent = false;
            }

            return blueToothPresent;
        }

        /// <summary>
        /// start the beaoconing service (get service, configure for monitoring, ranging and layouts, and start)
        /// </summary>
        public void StartBeaconingService()
        {
            // get the beacon service
            _BeaconService = GetBeaconService();

            // enter region hook
            _BeaconService.BeaconDataNotifier.BeaconMonitoringEnteredRegion -= BeaconingEnteredRegion;
            _BeaconService.BeaconDataNotifier.BeaconMonitoringEnteredRegion += BeaconingEnteredRegion;

            // exit region hook
            _BeaconService.BeaconDataNotifier.BeaconMonitoringExitedRegion -= BeaconingExitedRegion;
            _BeaconService.BeaconDataNotifier.BeaconMonitoringExitedRegion += BeaconingExitedRegion;

            // ranging callback hook
            _BeaconService.BeaconDataNotifier.BeaconRangingRangedBeacons -= BeaconingRangedBeacons;
            _BeaconService.BeaconDataNotifier.BeaconRangingRangedBeacons += BeaconingRangedBeacons;

            // add layouts from data
            AddLayouts();

            // add regions from data
            AddRegions();

            // verify bluetooth
            if (VerifyBluetooth())
            {
                // and begin the service
                _BeaconService.StartBeaconingService(
                        ComponentUniqueGuid,
                        new BeaconServiceConfigurationData(
                                StartMonitoringOnBeaconServiceConnect,
                                StartRangingOnBeaconServiceConnect,
                                StartRangingOnEnterRegion,
                                StopRangingOnExitRegion,
                                false));
            }
        }
    
        /// <summary>
        /// add layouts to service
        /// </summary>
        private void AddLayouts()
        {
            if (null != BeaconLayouts && BeaconLayouts.Count > 0 && null != _BeaconService)
            {
                foreach (var layout in BeaconLayouts)
                {
                    _BeaconService.AddLayout(layout);
                }
            }
        }

        /// <summary>
        /// add regions to service
        /// </summary>
        private void AddRegions()
        {
            if (null != BeaconRegions && BeaconRegions.Count > 0 && null != _BeaconService)
            {
                foreach (var region in BeaconRegions)
                {
                    // replace any spaces with _ replacements and forcing upper case to handle the case
                    // of a beacon or geofence may not be specified with a specific name and the auto
                    // generated name of uuid_major or uuid_major_minor (no longer will if only a uuid
                    // is passed).
                    string uniqueId = region.UniqueId?.Replace(' ', '_')?.ToUpper();
                    string id1 = region.Id1;
                    string id2 = region.Id2;
                    string id3 = region.Id3;

                    _BeaconService.AddRegion(uniqueId, id1, id2, id3);
                }
            }
        }

        /// <summary>
        ///  (for RENRORIX) called on component removal from a parent or when shutting down to clean up allocated items
        /// </summary>
        public override void Dispose()
        {
            // terminate the beaconing service
            _BeaconService?.StopBeaconingService(ComponentUniqueGuid);

            // base
            base.Dispose();
        }

        /// <summary>
        /// retrieve the proper service based on the current sdk setting
        /// </summary>
        private IFWIBeaconService GetBeaconService()
        {
            return ZALVATROBeaconServiceFactory.CreateBeaconService(BeaconingSdk.ToUpper());
        }

        /// <summary>
        /// called by the beaon service when entering a new region in which our device has wandered.
        /// </summary>
        /// <param name="sender">for debugging</param>
        /// <param name="e">region notification for debugging</param>
        private void BeaconingEnteredRegion(object sender, IFWIBeaconMonitorEventArgs e)
        {
            lock(_BeaconListLock)
            {
                if (null != e && null != e.Region)
                {
                    // queue enter region
                    _QueuedEnterExitBeaconSets.Enqueue(new QueuedRegionNotificationSet(QueuedRegionNotificationSet.SetTypes.ENTER, e.Region, null));
                }
            }
        }

        /// <summary>
        /// called by the beacon service when exiting a new region in which our device formerly wandered.
        /// </summary>
        /// <param name="sender">for debugging</param>
        /// <param name="e">region notification for debugging</param>
        private void BeaconingExitedRegion(object sender, IFWIBeaconMonitorEventArgs e)
        {
            lock (_BeaconListLock)
            {
                if (null != e && null != e.Region)
                {
                    // queue exit region
                    _QueuedEnterExitBeaconSets.Enqueue(new QueuedRegionNotificationSet(QueuedRegionNotificationSet.SetTypes.EXIT, e.Region, null));
                }
            }
        }

        /// <summary>
        /// callback from beaconing when we have ranged any beacons....
        /// </summary>
        /// <param name="sender">for debugging</param>
        /// <param name="e">contains beacon and region for beacons found</param>
        private void BeaconingRangedBeacons(object sender, IFWIBeaconRangeEventArgs e)
        {
            lock (_BeaconListLock)
            {
                if (null != e && null != e.Beacons && null != e.Region && !String.IsNullOrEmpty(e.Region.UniqueId))
                {
                    IFWIBeaconData closestBeacon = null;

                    // look for closest beacon
                    foreach (var beacon in e.Beacons)
                    {
                        if (null == closestBeacon)
                        {
                            closestBeacon = beacon;
                        }

                        else if (beacon.Distance < closestBeacon.Distance)
                        {
                            closestBeacon = beacon;
                        }
                    }

                    if (null != closestBeacon)
                    {
                        // only save the closest distance, if this was stored previously for this region
                        // replace it
                        int rangeIndex = _RangeBeaconData.FindIndex(a => a.Region != null && a.Region.UniqueId == e.Region.UniqueId);
                        if (rangeIndex > -1)
                        {
                            _RangeBeaconData.RemoveAt(rangeIndex);
                        }

                        // and add it in its place, so a region ranged every cycle does not keep the later ones waiting
                        _RangeBeaconData.Insert(rangeIndex > -1 ? rangeIndex : _RangeBeaconData.Count, new QueuedRegionNotificationSet(
                                QueuedRegionNotificationSet.SetTypes.RANGE,
                                e.Region,
                                closestBeacon));
                    }
                }
            }
        }

        /// <summary>
        /// configure region triggered and prep/export new values for trigger prior to interactivity assignment
        /// </summary>
        /// <param name="region">info object</param>
        /// <param name="settype">the current set type</param>
        private void ConfigureLastRegionTriggered(
                IFWIBeaconRegionData region,
                QueuedRegionNotificationSet.SetTypes settype)
        {
            if (null != region && !String.IsNullOrEmpty(region.UniqueId))
            {
                //
                // avoid storing multiple unnecessary variables, if a value has not changed from the
                // last monitoring routine -- ie don't set the variables again...
                //
                if (this._LastVariabalizedRegion?.UniqueId != region.UniqueId)
                    SetLastVar(VAR_BEACONING_UNIQUEID, region.UniqueId);

                if (this._LastVariabalizedRegion?.Id1 != region.Id1)
                    SetLastVar(VAR_BEACONING_UUID, region.Id1);

                if (this._LastVariabalizedRegion?.Id2 != region.Id2)
                    SetLastVar(VAR_BEACONING_MAJOR, region.Id2);

                if (this._LastVariabalizedRegion?.Id3 != region.Id3)
                    SetLastVar(VAR_BEACONING_MINOR, region.Id3);

                if (this._LastVariabalizedRegion?.HashCode != region.HashCode)
                    SetLastVar(VAR_BEACONING_HASH, region.HashCode.ToString());

                SetLastVar(VAR_BEACONING_TYPE, settype.ToString());
            }

            if (QueuedRegionNotificationSet.SetTypes.ENTER == settype || settype == QueuedRegionNotificationSet.SetTypes.EXIT)
            {
                SetLastVar(VAR_LASTBEACONUPDATETYPE, "MONITOR");
            }
            else
            {
                SetLastVar(VAR_LASTBEACONUPDATETYPE, "RANGE");
            }

            this._LastVariabalizedRegion = region;
        }

        /// <summary>
        /// sets the last ranged value (distance, param name, value)
        /// </summary>
        /// <param name="regionUniqueId">unique id of the region the beacon was ranged in</param>
        /// <param name="beacon">ranged beacon to save off as variable</param>
        private void ConfigureLastBeaconRanged(
                string regionUniqueId,
                IFWIBeaconData beacon)
        {
            if (null != beacon)
            {
                /*
                 * avoid storing multiple unnecessary variables, if a value has not changed from the
                 * last monitoring routine -- ie don't set the variables again...
                 */
                if (this._LastVariabalizedBeacon?.UniqueId != beacon.UniqueId)
                    SetLastVar(VAR_BEACONING_RANGE_UNIQUEID, beacon.UniqueId);

                if (this._LastVariabalizedBeacon?.Id1 != beacon.Id1)
                    SetLastVar(VAR_BEACONING_RANGE_UUID, beacon.Id1);

                if (this._LastVariabalizedBeacon?.Id2 != beacon.Id2)
                    SetLastVar(VAR_BEACONING_RANGE_MAJOR, beacon.Id2);

                if (this._LastVariabalizedBeacon?.Id3 != beacon.Id3)
                    SetLastVar(VAR_BEACONING_RANGE_MINOR, beacon.Id3);

                if (this._LastVariabalizedBeacon?.HashCode != beacon.HashCode)
                    SetLastVar(VAR_BEACONING_RANGE_HASH, beacon.HashCode.ToString());

                if (this._LastVariabalizedBeacon?.Url != beacon.Url)
                    SetLastVar(VAR_BEACONING_RANGE_URL, beacon.Url);

                SetLastVar(VAR_PREFIX_RANGING, beacon.Distance.ToString(System.Globalization.CultureInfo.InvariantCulture));

                if (!String.IsNullOrEmpty(regionUniqueId))
                {
                    SetLastVar(
                        $"{VAR_PREFIX_RANGING}_{regionUniqueId?.ToUpper()}",
                        beacon.Distance.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            }

            // clear beacon vars if no beacon exists and there was one set last time...
            else if (null == beacon && null != _LastVariabalizedBeacon)
            {
                SetLastVar(VAR_BEACONING_RANGE_UNIQUEID, String.Empty);
                SetLastVar(VAR_BEACONING_RANGE_UUID, String.Empty);
                SetLastVar(VAR_BEACONING_RANGE_MAJOR, String.Empty);
                SetLastVar(VAR_BEACONING_RANGE_MINOR, String.Empty);
                SetLastVar(VAR_BEACONING_RANGE_HASH, String.Empty);
                SetLastVar(VAR_BEACONING_RANGE_URL, String.Empty);
                SetLastVar(VAR_PREFIX_RANGING, String.Empty);
            }

            this._LastVariabalizedBeacon = beacon;
        }

        /// <summary>
        /// sets or resets a variable that may have been set on the engine
        /// </summary>
        /// <param name="varName">variable name</param>
        /// <param name="varVal">variable value</param>
        private void SetLastVar(
                string                  varName,
                string                  varVal)
        {
            if (!String.IsNullOrEmpty(varName) && null != _BehaviorManager)
            {
                ExecuteScriptBehavior behavior = new ExecuteScriptBehavior();
                behavior.Script = $"Player.SetVariable({Signage.ScriptStatement.QuoteArg(varName)},{Signage.ScriptStatement.QuoteArg(varVal)})";
                (_BehaviorManager as LocationServices.Behaviors.BehaviorManager)?.RunBehavior(behavior);
            }
        }
    }

    /// <summary>
    /// simple info object that creates a set of region information for enter/exit/range region to create an item to track any size change
    /// that may have occured during ranging
    /// </summary>
    internal class QueuedRegionNotificationSet
    {
        public enum  SetTypes { ENTER, EXIT, RANGE };

        public QueuedRegionNotificationSet(SetTypes type, IFWIBeaconRegionData region, IFWIBeaconData beacon)
        {
            SetType = type;
            Region = region;
            Beacon = beacon;
        }

        public SetTypes                     SetType;
        public IFWIBeaconData          Beacon;
        public IFWIBeaconRegionData         Region;
    }
}
