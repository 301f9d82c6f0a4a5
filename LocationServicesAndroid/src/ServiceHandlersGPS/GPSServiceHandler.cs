/*
 * Copies Android location fixes and provider availability into player script variables. A lazily
 * created singleton subscribes to the location service in its constructor. Content items register
 * as GPS dependents, and the first registered item with a non-null Manager supplies the behavior
 * manager that runs the scripts. Each callback builds a Player.SetVariable script and runs it
 * under the shared lock, and does nothing until both the data store and a behavior manager are
 * set.
 */
using ContentManager.DataModel;
using ZalvaTro.Contracts.Players;
using GPSServices.GPS;
using LocationServices.Behaviors;
using RENRORIX.Contracts;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace LocationServices.ServiceHandlersGPS
{
    public class GPSServiceHandler : IDisposable
    {
        private IDataStore _DataStore;
        private IBehaviorManager _BehaviorManager;

        private static GPSServiceHandler _Instance;
        public static GPSServiceHandler Instance
        {
            get
            {
                // Not locked; after Dispose nulls the field, the next access builds a new handler
                // that subscribes to the location service again.
                if (_Instance == null)
                {
                    _Instance = new GPSServiceHandler();
                }
                return _Instance;
            }
        }

        private object _ListenerLock = new object();
        private List<BaseContentItem> _GPSItems = new List<BaseContentItem>();

        private GPSServiceHandler()
        {
            if (GameInterface.Instance() != null
                && GameInterface.Instance().PluginServices != null
                && GameInterface.Instance().PluginServices.GlobalServiceContainer != null)
            {
                // Looked up only once here; if any link in the service chain is null, _DataStore
                // stays null and no variable is ever set by this instance.
                _DataStore = GameInterface.Instance().PluginServices.GlobalServiceContainer.GetService(typeof(IDataStore)) as IDataStore;
            }
            ZALVATROLocationService.Instance.AddOnLocationChangedListener(OnGPSLocationChanged);
            ZALVATROLocationService.Instance.AddOnProviderStatusUpdatedListener(OnGPSProviderChanged);
        }
        public void Dispose()
        {
            ZALVATROLocationService.Instance.RemoveOnLocationChangedListener(OnGPSLocationChanged);
            ZALVATROLocationService.Instance.RemoveOnProviderStatusUpdatedListener(OnGPSProviderChanged);
            _Instance = null;
            // Clearing under the lock means a callback running at the same time either finishes
            // first or sees a null manager and skips.
            lock (_ListenerLock)
            {
                _BehaviorManager = null;
                _GPSItems?.Clear();
            }
        }

        public void AddGPSDependent(BaseContentItem item)
        {
            lock (_ListenerLock)
            {
                // Duplicates are ignored, and the manager is only recalculated when the list
                // actually changes.
                if (!_GPSItems.Contains(item))
                {
                    _GPSItems.Add(item);
                    RecalculateGPSListenerBehaviorManager();
                }
            }
        }

        public void RemoveGPSDependent(BaseContentItem item)
        {
            lock (_ListenerLock)
            {
                _GPSItems.Remove(item);
                // Runs even when the item was not in the list, which leaves the result unchanged.
                RecalculateGPSListenerBehaviorManager();
            }
        }

        private void RecalculateGPSListenerBehaviorManager()
        {
            // The lock is reentrant, so calling this while Add or Remove already holds it does not
            // deadlock.
            lock (_ListenerLock)
            {
                // Reset first so that an empty list, or items whose Manager is all null,
                // suppresses scripts. For example, items A (Manager null) then B (Manager M)
                // select M.
                _BehaviorManager = null;
                if (_GPSItems.Any())
                {
                    foreach (BaseContentItem item in _GPSItems)
                    {
                        if (item.Manager != null)
                        {
                            _BehaviorManager = item.Manager;
                            return;
                        }
                    }
                }
            }
        }

        private void OnGPSProviderChanged(string provider, Android.Locations.Availability availability, ref bool handled)
        {
            switch (provider)
            {
                case Android.Locations.LocationManager.GpsProvider:
                    // Any availability other than Available, including temporary outages, is
                    // written as UNAVAILABLE.
                    SetVariableValue("_LASTGPS_STATUS_GPS", availability == Android.Locations.Availability.Available ? "AVAILABLE" : "UNAVAILABLE");
                    break;
                case Android.Locations.LocationManager.NetworkProvider:
                    SetVariableValue("_LASTGPS_STATUS_WIFI", availability == Android.Locations.Availability.Available ? "AVAILABLE" : "UNAVAILABLE");
                    break;
                default:
                    break;
            }
        }

        private void OnGPSLocationChanged(double lat, double @long)
        {
            // ToString uses the invariant culture so the decimal separator is always a dot.
            SetVariableValue("_LASTGPS_LATITUDE", lat.ToString(CultureInfo.InvariantCulture));
            SetVariableValue("_LASTGPS_LONGITUDE", @long.ToString(CultureInfo.InvariantCulture));
        }

        private void SetVariableValue(string name, string value)
        {
            lock (_ListenerLock)
            {
                if (_DataStore != null && _BehaviorManager != null && !string.IsNullOrEmpty(name))
                {
                    // The manager must also be a BehaviorManager, or the cast yields null and
                    // nothing runs.
                    ExecuteScriptBehavior b = new ExecuteScriptBehavior();
                    // Both name and value go in unquoted; latitude 48.5 gives
                    // Player.SetVariable(_LASTGPS_LATITUDE,48.5).
                    b.Script = string.Format("Player.SetVariable({0},{1})", name, value);
                    (_BehaviorManager as BehaviorManager)?.RunBehavior(b);
                }
            }
        }

    }
}
