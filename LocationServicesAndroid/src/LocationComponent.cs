/*
 * Wraps a shared location service for one component. The constructor subscribes to provider status
 * changes. InitializeLocationServices stores a behavior manager and chooses which data sources the
 * service uses. The geofencing methods start and stop updates registered under the inherited
 * ComponentUniqueGuid. A status change triggers all interactivity through the stored manager, and
 * Dispose stops updates and unsubscribes before the base cleanup runs.
 */
using Android.Locations;
using ZalvaTro.Contracts.Players;
using RENRORIX.Contracts;

namespace LocationServices
{
    /// <summary>
    /// A component that has a location coordinate stored
    /// </summary>
    public class LocationComponent : LocationServicesBaseComponent
    {
        private IBehaviorManager _Manager;

        public LocationComponent(IGameScreen parentScreen, IMCPContentMgr contentManager) : base(parentScreen, contentManager)
        {
            //main difference between this class and LocationServicesBaseComponent is getting this on status updated call back
            GPSServices.GPS.ZALVATROLocationService.Instance.AddOnProviderStatusUpdatedListener(OnStatusUpdated);
        }

        ~LocationComponent()
        {
            StopGeofencingService();
        }

        /// <summary>
        /// The ref flag lets status listeners share one event: this listener acts only if no
        /// earlier one set the flag and a manager is stored, then marks it handled. Before
        /// InitializeLocationServices has run, it does nothing.
        /// </summary>
        public void OnStatusUpdated(string provider, Availability status, ref bool handled)
        {
            if (!handled && _Manager != null)
            {
                _Manager.TriggerAllInteractivity();
                handled = true;
            }
        }

        public void InitializeLocationServices(IBehaviorManager manager, bool useWifi, bool useGPS)
        {
            _Manager = manager;

            //Set service params
            GPSServices.GPS.ZALVATROLocationService.Instance.SetServiceDataUsage(useWifi, useGPS);
        }

        public bool StartGeofencingService(int mintimeinterval, int minmeterinterval)
        {
            return GPSServices.GPS.ZALVATROLocationService.Instance.StartListeningForUpdates(
                ComponentUniqueGuid,
                mintimeinterval,
                minmeterinterval,
                false,
                3000,
                8);
        }

        public void StopGeofencingService()
        {
            GPSServices.GPS.ZALVATROLocationService.Instance.StopListeningForUpdates(ComponentUniqueGuid);
        }

        public override void Dispose()
        {
            StopGeofencingService();
            GPSServices.GPS.ZALVATROLocationService.Instance.RemoveOnProviderStatusUpdatedListener(OnStatusUpdated);

            base.Dispose();
        }
    }
}
