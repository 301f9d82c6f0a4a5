using System.Linq;
using System;
using System.Threading;
using System.Collections.Generic;
using Android.Content;
using Android.Locations;
using Microsoft.Xna.Framework;
using RENRORIX.Contracts;

namespace GPSServices.GPS
{
    /// <summary>
    /// This is the location service manager class. It's used to keep track of location while the application has requested 
    /// it, for as long as it requires. 
    /// </summary>
    public class ZALVATROLocationService : IFWILocationService
    {
        /// <summary>
        /// One registration per component key, fixed once built. The background values are clamped
        /// only when UpdateInBackground is true, and they are read only in that case.
        /// </summary>
        private class ComponentLocationListenerInfo
        {
            /// <summary>
            /// Gets the key associated with this information
            /// </summary>
            public Guid UniqueKey { get; private set; }

            /// <summary>
            /// Gets the minimum time that must pass before a new location update is set
            /// </summary>
            public int MinTimeIntervalMS { get; private set; }

            /// <summary>
            /// Gets the minimum distance in meters that must pass before a location update is sent.
            /// </summary>
            public int MinMeterInterval { get; private set; }

            /// <summary>
            /// Gets whether this update should call in the background -- there may be requirements that an update requires GPS specifically and should disregard
            ///  the usage of WIFI for location. 
            /// </summary>
            public bool UpdateInBackground { get; private set; }

            /// <summary>
            /// Gets the minimum time that must pass before a new background location update is set
            /// </summary>
            public int BackgroundMinTimeIntervalMS { get; private set; }

            /// <summary>
            /// Gets the minimum distance in meters that must pass before a background location update is sent.
            /// </summary>
            public int BackgroundMinMeterInterval { get; private set; }

            /// <summary>
            /// We create a new information container for extracting the smallest possible intervals. 
            /// </summary>
            public ComponentLocationListenerInfo(Guid key, int mintime, int minMeter, bool updateInBG, int mintimeBG, int minMeterBG)
            {
                UniqueKey = key;
                MinTimeIntervalMS = mintime;
                MinMeterInterval = minMeter;
                UpdateInBackground = updateInBG;
                BackgroundMinMeterInterval = minMeterBG;
                BackgroundMinTimeIntervalMS = mintimeBG;
            }
        }

        /// <summary>
        /// Gets or sets the last latitude reading for this service
        /// </summary>
        private double _LastLatitude = 0.0f;

        /// <summary>
        /// Gets or sets the last longitude reading for this service.
        /// </summary>
        private double _LastLongitude = 0.0f;

        /// <summary>
        /// Gets or sets the last time interval used for this location service.
        /// </summary>
        private int _LastTimeInterval = 0;

        /// <summary>
        /// Gets or sets the last meter interval used for this location service.
        /// </summary>
        private int _LastMeterInterval = 0;

        /// <summary>
        /// Gets or sets the location manager. This manager is used to Set the service and determine the best render position.
        /// </summary>
        private LocationManager _LocationManager = null;
        private ZALVATROLocationListener _LocationListener = null;
        /// <summary>
        /// This is static so Pause and Resume work before the instance exists and after it is
        /// reset. UninitializeService does not clear it.
        /// </summary>
        private static bool _IsServicePaused = false;

        /// <summary>
        /// Gets or sets whether or not the service is currently running
        /// </summary>
        public bool Running { get; private set; }

        /// <summary>
        /// Gets the singleton instance of this class
        /// </summary>
        public static ZALVATROLocationService Instance
        {
            get
            {
                // The first access runs the constructor, which needs Game.Activity to be set and
                // to implement IRenrorixActivity. Otherwise the cast gives null and the listener
                // registration throws.
                if (_Instance == null)
                {
                    _Instance = new ZALVATROLocationService();
                }

                return _Instance;
            }
        }
        private static ZALVATROLocationService _Instance = null;
        private bool _VariablesNeedUpdating = false;
        private Timer _VariableUpdateTimer = null;

        public delegate void OnInternalLocationChangedDelegate();
        /// <summary>
        /// The handled flag is reset to false before each call. Every subscriber shares it, so a
        /// later subscriber sees what an earlier one set.
        /// </summary>
        public delegate void OnProviderStatusUpdatedDelegate(string provider, Availability status, ref bool handled);
        public delegate void OnLocationChangedDelegate(double latitude, double longitude);

        private OnProviderStatusUpdatedDelegate _OnProviderStatusUpdated = null;
        private OnLocationChangedDelegate _OnLocationChangedExternalCallback = null;

        public void AddOnProviderStatusUpdatedListener(OnProviderStatusUpdatedDelegate callback)
        {
            if(callback != null)
            {
                // Removing before adding keeps one subscription per delegate, so registering the
                // same callback twice still gives one call per event.
                _OnProviderStatusUpdated -= callback;
                _OnProviderStatusUpdated += callback;
            }
        }
        public void RemoveOnProviderStatusUpdatedListener(OnProviderStatusUpdatedDelegate callback)
        {
            if(callback != null)
            {
                _OnProviderStatusUpdated -= callback;
            }
        }

        public void AddOnLocationChangedListener(OnLocationChangedDelegate callback)
        {
            if (callback != null)
            {
                _OnLocationChangedExternalCallback -= callback;
                _OnLocationChangedExternalCallback += callback;
            }
        }
        public void RemoveOnLocationChangedListener(OnLocationChangedDelegate callback)
        {
            if (callback != null)
            {
                _OnLocationChangedExternalCallback -= callback;
            }
        }

        public const int MIN_TIME_INTERVAL_MINIMUM = 1000;
        public const int MIN_METER_INTERVAL_MINIMUM = 0;

        private bool _UseGPS = true;
        private bool _UseWifi = true;
        /// <summary>
        /// Both providers start as TemporarilyUnavailable. The first report with any other status
        /// is raised as a change, but a first report of TemporarilyUnavailable is not.
        /// </summary>
        private Availability _LastGPSAvailability = Availability.TemporarilyUnavailable;
        private Availability _LastWIFIAvailablity = Availability.TemporarilyUnavailable;

        private ZALVATROLocationService()
        {
            _LocationListener = new ZALVATROLocationListener(OnStatusUpdated, OnLocationChangedTriggered);

            (Game.Activity as IRenrorixActivity).AddAppStateChangedListener(OnAppActivityStateChanged);
        }
        private object _Lock = new object();

        private Dictionary<Guid, ComponentLocationListenerInfo> _ComponentListenerInformations = new Dictionary<Guid, ComponentLocationListenerInfo>();
        private bool _IsAppInForeground = true;

        /// <summary>
        /// Paused and Stopped switch to the background intervals and Resumed to the foreground
        /// ones. States not listed here are ignored.
        /// </summary>
        private void OnAppActivityStateChanged(AppState state)
        {
            switch (state)
            {
                case AppState.Uninitialized:
                    UninitializeService();
                    break;
                case AppState.Paused:
                case AppState.Stopped:
                    _IsAppInForeground = false;
                    RestartService();
                    break;
                case AppState.Resumed:
                    _IsAppInForeground = true;
                    RestartService();
                    break;
            }
        }

        /// <summary>
        /// The provider callback only sets a flag. The timer does the work, so a burst of fixes
        /// within one period gives at most one external callback.
        /// </summary>
        private void OnLocationChangedTriggered()
        {
            lock (_Lock)
            {
                _VariablesNeedUpdating = true;
            }
        }

        /// <summary>
        /// This runs on a System.Threading.Timer thread. Subscribers are called on that thread
        /// while _Lock is held, so they delay every other locked call on the service.
        /// </summary>
        private void VariableUpdateTimerElapsed(object state)
        {
            lock (_Lock)
            {
                if (_VariablesNeedUpdating)
                {
                    _VariablesNeedUpdating = false;
                    Location location = null;

                    if (_LocationListener != null)
                    {
                        location = _LocationListener.LastBestLocation;
                    }

                    //if there is no best location provided by the hooks, we act like a neutral location has changed. 
                    bool hasChanged = false;

                    // A repeated identical fix raises nothing. Only a change in latitude or
                    // longitude is broadcast.
                    if (location != null)
                    {
                        hasChanged = _LastLatitude != location.Latitude || _LastLongitude != location.Longitude;
                        _LastLatitude = location.Latitude;
                        _LastLongitude = location.Longitude;
                    }
                    else
                    {
                        // Losing the fix is reported once as (0, 0). For example, going from
                        // (51.5, -0.1) to no location raises (0, 0), and later ticks with no
                        // location raise nothing.
                        hasChanged = _LastLatitude != 0.0f || _LastLongitude != 0.0f;
                        _LastLongitude = 0.0f;
                        _LastLatitude = 0.0f;
                    }

                    //if our last location != the current location, we broadcast out to our external listener.
                    if (hasChanged)
                    {
                        _OnLocationChangedExternalCallback?.Invoke(_LastLatitude, _LastLongitude);
                    }
                }
            }
        }

        /// <summary>
        /// Sets how wifi or gps service may be used. If either or are already set to be used, this will always 
        /// enable their usage. To disable wifi or gps, use the <see cref="UninitializeService"/> method. It will clear all
        /// previous data, and then you can re-setup the service.
        /// </summary>
        public void SetServiceDataUsage(bool usewifi, bool usegps)
        {
            lock (_Lock)
            {
                // OR keeps any earlier true value, so passing false never clears a flag.
                _UseWifi = _UseWifi || usewifi;
                _UseGPS = _UseGPS || usegps;
            }
        }

        /// <summary>
        /// This method tells the service to start receiving location updates constantly.
        /// Finer tuned permission control defines how the locations are sent out.The
        /// more variables that are sent, the more granular the movement updates will be
        /// for your return calls.
        /// </summary>
        /// <param name="minTimeIntervalMs">
        /// The minimum time in milliseconds that should pass before
        /// another location update is delivered. This is not necessarily the
        /// guaranteed amount of time that will pass, as it may be less depending on the
        /// type of usage happening (WIFI Prefered vs GPS Prefered). The minimum value for this argument is 1000ms.
        /// </param>
        /// <param name="minMeterInterval">
        /// The minimal distance that should be applied to any update. If ensuring you only receive 
        /// location updates that have moved an amount of distance, you are guaranteed to have location updates that are at least taking the user
        /// into consideration.
        /// </param>
        /// <param name="listenInBackground">
        /// Determines whether the listener should receive listen callbacks when the application is running in the background. The service will automatically setup
        /// and kill BEST fitted update situations for WIFI listeners. This means the Update Attributes associated with them are where you define your backgrounding updates.
        /// </param>
        /// <param name="minTimeIntervalMSBackground">
        /// Only overwritem if <paramref name="listenInBackground"/> is true. This is how fast updates should occur on background process
        /// </param>
        /// <param name="minMeterIntervalBackground">
        /// Only used if <paramref name="listenInBackground"/> is true. This is how far a user should move before the background should receive an update.
        /// </param>
        public bool StartListeningForUpdates(Guid componentKey, int minTimeIntervalMs = LocationServicesConsts.DEFAULT_GPS_FOREGROUND_UPDATE_MIN_TIME_INTERVAL, int minMeterInterval = LocationServicesConsts.DEFAULT_GPS_FOREGROUND_UPDATE_MIN_METER_INTERVAL, bool listenInBackground = false, int minTimeIntervalMSBackground = LocationServicesConsts.DEFAULT_GPS_BACKGROUND_UPDATE_MIN_TIME_INTERVAL, int minMeterIntervalBackground = LocationServicesConsts.DEFAULT_GPS_BACKGROUND_UPDATE_MIN_METER_INTERVAL)
        {
            // Values below the minimum are raised to it. For example, 500 ms becomes 1000 ms, and
            // -3 m becomes 0 m.
            if (minTimeIntervalMs < MIN_TIME_INTERVAL_MINIMUM)
            {
                minTimeIntervalMs = MIN_TIME_INTERVAL_MINIMUM;
            }

            if (minMeterInterval < MIN_METER_INTERVAL_MINIMUM)
            {
                minMeterInterval = MIN_METER_INTERVAL_MINIMUM;
            }

            if (listenInBackground)
            {
                if (minTimeIntervalMSBackground < MIN_TIME_INTERVAL_MINIMUM)
                {
                    minTimeIntervalMSBackground = MIN_TIME_INTERVAL_MINIMUM;
                }

                if (minMeterIntervalBackground < MIN_METER_INTERVAL_MINIMUM)
                {
                    minMeterIntervalBackground = MIN_METER_INTERVAL_MINIMUM;
                }
            }

            lock (_Lock)
            {
                if (_ComponentListenerInformations != null)
                {
                    // Registering an existing key replaces its earlier settings rather than adding
                    // a second entry.
                    if (_ComponentListenerInformations.ContainsKey(componentKey))
                    {
                        _ComponentListenerInformations.Remove(componentKey);
                    }

                    _ComponentListenerInformations.Add(componentKey, new ComponentLocationListenerInfo(componentKey, minTimeIntervalMs, minMeterInterval, listenInBackground, minTimeIntervalMSBackground, minMeterIntervalBackground));
                    // This is called under _Lock. DetermineNewUpdateInformation locks it again,
                    // which is allowed because Monitor locks are re-entrant on the same thread.
                    RestartService();
                }
            }

            // This is false while paused, when no provider is enabled, or when the app is in the
            // background and no registrant wants background updates.
            return Running;
        }

        private void StopListeningForUpdatesInternal()
        {
            Running = false;
            // -1 marks "no active request", so the next RestartService always re-requests updates.
            _LastTimeInterval = -1;
            _LastMeterInterval = -1;
            _VariableUpdateTimer?.Dispose();
            _VariableUpdateTimer = null;

            //Firstly stop listening if we were currently listening. We will then 
            //start listening for updates in the same place after evaluating what is in our dictionary.
            if (_LocationManager != null && _LocationListener != null)
            {
                _LocationManager.RemoveUpdates(_LocationListener);
            }
        }

        /// <summary>
        /// Stops the service from receiving updates.
        /// </summary>
        public void StopListeningForUpdates(Guid componentKey)
        {
            if (_ComponentListenerInformations != null)
            {
                if (_ComponentListenerInformations.Count > 0)
                {
                    if (_ComponentListenerInformations.ContainsKey(componentKey))
                    {
                        _ComponentListenerInformations.Remove(componentKey);
                    }
                }

                // RestartService re-requests only when the intervals get tighter. Removing the
                // component with the smallest interval leaves the current request as it is.
                if (_ComponentListenerInformations.Count > 0)
                {
                    //retunring to foreground listening from background listening. 
                    RestartService();
                }
                else //last listener of the gps service. We can remove all updates. 
                {
                    StopListeningForUpdatesInternal();
                }
            }
        }

        public bool ContainsBackgroundGpsRegistrants()
        {
            bool result = false;

            if (_ComponentListenerInformations != null)
            {
                result = _ComponentListenerInformations.Any((a) =>
                {
                    return a.Value.UpdateInBackground;
                });
            }

            return result;
        }

        /// <summary>
        /// Restarts the service using new information 
        /// </summary>
        private void RestartService()
        {
            // These starting values are always overwritten by the out parameters.
            int minTimeMS = LocationServicesConsts.DEFAULT_GPS_FOREGROUND_UPDATE_MIN_TIME_INTERVAL;
            int minMeterInterval = LocationServicesConsts.DEFAULT_GPS_FOREGROUND_UPDATE_MIN_METER_INTERVAL;

            // While paused, registrations are still stored. They take effect on
            // ResumeListeningForUpdates.
            if (!_IsServicePaused)
            {
                // This is false when there are no registrants, or when the app is in the
                // background and none asked for background updates. In both cases every request is
                // stopped.
                if (DetermineNewUpdateInformation(out minTimeMS, out minMeterInterval))
                {
                    // Only a stricter time or distance, or a stopped service, causes a re-request.
                    // With 2000 ms/5 m active, 1000 ms/5 m restarts, but 3000 ms/8 m, as when
                    // moving to the background, keeps the current request and timer.
                    if (Running == false
                        || minTimeMS < _LastTimeInterval
                        || _LastTimeInterval == -1
                        || minMeterInterval < _LastMeterInterval
                        || _LastMeterInterval == -1)
                    { //Allow a restart for a lot smaller possible time intervals in the case a component has shrunk it's needed interval
                      //If we aren't running at all then we definitely want to restart our service.

                        StopListeningForUpdatesInternal();
                        if (_LocationManager == null)
                        {
                            // The manager is fetched once and reused across restarts until
                            // UninitializeService.
                            _LocationManager = Game.Activity.GetSystemService(Context.LocationService) as LocationManager;
                        }

                        //Listen for the action specified by the blueprint
                        bool subscribingToAUpdater = false;

                        if (_UseWifi)
                        {
                            // Both providers deliver to the same listener, which supplies
                            // LastBestLocation.
                            _LocationManager.RequestLocationUpdates(LocationManager.NetworkProvider, minTimeMS, minMeterInterval, _LocationListener);
                            subscribingToAUpdater = true;
                        }

                        if (_UseGPS)
                        {
                            _LocationManager.RequestLocationUpdates(LocationManager.GpsProvider, minTimeMS, minMeterInterval, _LocationListener);
                            subscribingToAUpdater = true;
                        }

                        Running = subscribingToAUpdater;

                        if (Running)
                        {
                            _LastMeterInterval = minMeterInterval;
                            _LastTimeInterval = minTimeMS;
                            _VariableUpdateTimer?.Dispose();
                            _VariableUpdateTimer = null;
                            // The timer first fires after one interval and then every interval.
                            // For example, 2000 ms gives a check every 2 s for a changed location.
                            _VariableUpdateTimer = new Timer(VariableUpdateTimerElapsed, null, minTimeMS, minTimeMS);
                        }
                    }
                }
                else
                {
                    StopListeningForUpdatesInternal();
                }
            }
        }
        /// <summary>
        /// Pauses the service manually. <see cref="ResumeListeningForUpdates"/> resumes
        /// the listener. Provided as a static method so that components may have
        /// access to pausing and resuming without having to acquire the singleton
        /// location.
        /// </summary>
        public static void PauseListeningForUpdates()
        {
            _IsServicePaused = true;
            // With no instance yet, only the flag is set, and it applies to the first
            // RestartService.
            _Instance?.StopListeningForUpdatesInternal();
        }


        /// <summary>
        /// Resumes the service after being paused manually via the 
        /// <see cref="PauseListeningForUpdates"/>. <see cref="ResumeListeningForUpdates"/> resumes
        /// the listener. Provided as a static method so that components may have
        /// access to pausing and resuming without having to acquire the singleton
        /// location.
        /// </summary>
        public static void ResumeListeningForUpdates()
        {
            _IsServicePaused = false;
            // This does not create the instance. If none exists, only the flag is cleared.
            _Instance?.RestartService();
        }

        /// <summary>
        /// Gets the last known best location as a Vector2. This is the most accurate location as calculated from all providers, filtered
        /// to ensure the most recent updates are taken into account.
        /// 
        /// X being longitude and Y being latitude. 
        /// </summary>
        public Vector2 GetLastKnownBestLocationAsVector2()
        {
            // With no fix this returns (0, 0), which callers cannot tell apart from a real reading
            // at 0, 0.
            var result = Vector2.Zero;

            if (_LocationListener != null && _LocationListener.LastBestLocation != null)
            {
                // The double-to-float cast keeps about 7 significant digits of each coordinate.
                result = new Vector2((float)_LocationListener.LastBestLocation.Longitude, (float)_LocationListener.LastBestLocation.Latitude);
            }

            return result;
        }
        /// <summary>
        /// Gets the last known location as an ZALVATROLocation. 
        /// </summary>
        public IFWILocation GetLastKnownBestLocation()
        {
            // This returns null when no fix has been received.
            ZALVATROLocation result = null;

            if (_LocationListener != null && _LocationListener.LastBestLocation != null)
            {
                result = new ZALVATROLocation(_LocationListener.LastBestLocation);
            }

            return result;
        }

        /// <summary>
        /// Disposes of the location listener, removing the Location service. 
        /// </summary>
        public void UninitializeService()
        {
            // Registrations are cleared before the stop, so nothing can restart the requests
            // during teardown.
            _ComponentListenerInformations.Clear();
            StopListeningForUpdatesInternal();
            if (_LocationManager != null)
            {
                _LocationManager.Dispose();
            }
            // The next Instance access builds a fresh service with a new listener and no
            // registrations.
            _Instance = null;
            _VariableUpdateTimer?.Dispose();
            _VariableUpdateTimer = null;

            _OnProviderStatusUpdated = null;
            _OnLocationChangedExternalCallback = null;

            (Game.Activity as IRenrorixActivity)?.RemoveAppStateChangedListener(OnAppActivityStateChanged);
        }

        /// <summary>
        /// This method gets called from our Location Listener, any time a status change has occurred (Wifi turned on/off , and other such things.) 
        /// </summary>
        private void OnStatusUpdated(string provider, Availability status, ref bool handled)
        {
            // handled stays false when the status did not change or there are no subscribers.
            handled = false;
            bool changed = false;

            /*NOTE  Availability.OutOfService = gps turned off
                            Availbility.Available = GPS turned on
            */
            switch (provider)
            {
                case LocationManager.GpsProvider:
                    if (_LastGPSAvailability != status)
                    {
                        _LastGPSAvailability = status;
                        changed = true;
                    }
                    break;
                case LocationManager.NetworkProvider:
                    if (_LastWIFIAvailablity != status)
                    {
                        _LastWIFIAvailablity = status;
                        changed = true;
                    }
                    break;
            }
            if (changed)
            {
                _OnProviderStatusUpdated?.Invoke(provider, status, ref handled);
            }
        }

        /// <summary>
        /// This picks the tightest time and distance among the registrants that count. In the
        /// foreground that is all of them; in the background it is only those flagged
        /// UpdateInBackground. For example, A at 2000 ms/5 m and B at 1500 ms/10 m give 1500 ms/5
        /// m. The defaults above remain only when it returns false.
        /// </summary>
        private bool DetermineNewUpdateInformation(out int minTimeMS, out int minMeter)
        {
            bool couldBeDetermined = false;

            if (_IsAppInForeground)
            {
                minTimeMS = LocationServicesConsts.DEFAULT_GPS_FOREGROUND_UPDATE_MIN_TIME_INTERVAL;
                minMeter = LocationServicesConsts.DEFAULT_GPS_FOREGROUND_UPDATE_MIN_METER_INTERVAL;
            }
            else
            {
                minTimeMS = LocationServicesConsts.DEFAULT_GPS_BACKGROUND_UPDATE_MIN_TIME_INTERVAL;
                minMeter = LocationServicesConsts.DEFAULT_GPS_BACKGROUND_UPDATE_MIN_METER_INTERVAL;
            }

            lock (_Lock)
            {
                // This turns true once a counted registrant is found, so it also serves as the
                // return value.
                bool firstIteration = false;
                if (_ComponentListenerInformations != null && _ComponentListenerInformations.Count > 0)
                {
                    foreach (var info in _ComponentListenerInformations.Values)
                    {
                        if (_IsAppInForeground)
                        {
                            if (!firstIteration)
                            {
                                firstIteration = true;
                                minMeter = info.MinMeterInterval;
                                minTimeMS = info.MinTimeIntervalMS;
                            }
                            else
                            {
                                minMeter = Math.Min(minMeter, info.MinMeterInterval);
                                minTimeMS = Math.Min(minTimeMS, info.MinTimeIntervalMS);
                            }
                        }
                        else if (info.UpdateInBackground) //foreground listener in the background
                        {
                            if (!firstIteration)
                            {
                                firstIteration = true;
                                minMeter = info.BackgroundMinMeterInterval;
                                minTimeMS = info.BackgroundMinTimeIntervalMS;
                            }
                            else
                            {
                                minMeter = Math.Min(minMeter, info.BackgroundMinMeterInterval);
                                minTimeMS = Math.Min(minTimeMS, info.BackgroundMinTimeIntervalMS);
                            }
                        }
                    }
                }

                couldBeDetermined = firstIteration;
            }

            return couldBeDetermined;
        }
    }
}
