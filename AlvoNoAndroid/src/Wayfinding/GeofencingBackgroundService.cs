using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;

using ZalvaTro.Wayfinding;

using AlvoNo.Wayfinding.Locations;

namespace AlvoNo.WayFinding
{
    /// <summary>
    /// A started Android service that polls the static handler every second, so tracking keeps
    /// running while the game is in the background.
    /// </summary>
    [Service]
    [IntentFilter(new String[] { "com.google.GeofencingBackgroundService" })]
    public class GeofencingBackgroundService : Service
    {
        #region Member Variables

        GeofencingBackgroundServiceBinder _Binder;

        System.Threading.Timer _UpdateGpsLocationTimer;
        const int _GPS_LOCATION_TIMER_UPDATE = 1000;

        // Static, so the handler is shared with InitializeService, which may be called before the
        // service instance exists.
        static object _HandlerLock = new object();
        static WayfindingGeofenceHandler _Handler;

        bool _IsRunning = false;

        #endregion

        public override IBinder OnBind(Intent intent)
        {
            _Binder = new GeofencingBackgroundServiceBinder(this);
            return _Binder;
        }

        // Has to run before the service starts; if the handler is null at start, no timer is
        // created.
        public static void InitializeService(WayfindingGeofenceHandler handlerForComponent)
        {
            lock (_HandlerLock)
            {
                _Handler = handlerForComponent;
            }
        }

        // Runs on a thread pool thread, and the handler is called inside the lock so StopInternal
        // cannot clear it while a check is running.
        private void OnTimerElapsed(Object state)
        {
            lock (_HandlerLock)
            {
                // We used to have a IAndroidServiceComponent Update() method which was called from the GameActivity/Game1.cs/Update() function.
                // Since we don't want to have to depend on the game to update (in the scenario that the game had gone into the background), we created this 
                // background service to run that update in this case.  This function (OnTimerElapsed) is the equivalent of the component 
                // update method that is in place to handle checking for user location up against map voxel/area location for triggering Map Markers, 
                // and updated the coordinate position for the directions drawn over our Map.
                _Handler?.CheckYouAreHereTracking();
                _Handler?.UpdateAreaDwellChecks();
            }
        }

        [return: GeneratedEnum]
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            InternalStart();

            return base.OnStartCommand(intent, flags, startId);
        }

        void InternalStart()
        {
            // The _IsRunning check means repeated start commands do not create a second timer.
            if (!_IsRunning)
            {
                lock (_HandlerLock)
                {
                    if (_Handler != null)
                    {
                        _IsRunning = true;
                        // The first tick comes after 1000 ms, then one every 1000 ms.
                        _UpdateGpsLocationTimer = new System.Threading.Timer(
                            new System.Threading.TimerCallback(OnTimerElapsed),
                            null, _GPS_LOCATION_TIMER_UPDATE, _GPS_LOCATION_TIMER_UPDATE);
                    }
                }
            }
        }


        void StopInternal()
        {
            if (_IsRunning)
            {
                lock (_HandlerLock)
                {
                    // Clears the shared handler, so it must be set again through InitializeService
                    // before a later start.
                    _Handler = null;
                }
                DisposeTimer();

                _IsRunning = false;
            }
            // Called even when the service was not running; OnDestroy and Dispose both come here,
            // and _IsRunning keeps the cleanup from running twice.
            base.StopSelf();
        }

        void DisposeTimer()
        {
            _UpdateGpsLocationTimer?.Dispose();
            _UpdateGpsLocationTimer = null;
        }

        public override void OnDestroy()
        {
            StopInternal();

            base.OnDestroy();
        }


        protected override void Dispose(bool disposing)
        {
            StopInternal();

            base.Dispose(disposing);
        }
    }
    /// <summary>
    /// Lets bound clients get the service instance directly, which only works within the same
    /// process.
    /// </summary>
    public class GeofencingBackgroundServiceBinder : Binder
    {
        #region Properties

        GeofencingBackgroundService _Serivce;

        #endregion

        public GeofencingBackgroundServiceBinder(GeofencingBackgroundService service)
        {
            _Serivce = service;
        }

        public GeofencingBackgroundService GetGeofencingService()
        {
            return _Serivce;
        }
    }
}
