using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using GPSServices.Geofencing;
using RENRORIX.Contracts;
using LocationServices.Behaviors;
using ZalvaTro.Contracts.Players;
using GPSServices.GPS;
using Android.Gms.Location;
using RENRORIX;

namespace LocationServices
{
    /// <summary>
    /// Keeps the watched geofences by key, registers them under ComponentUniqueGuid with the
    /// location and geofencing services, and turns triggers reported through the local data store
    /// into player variables and interactivity.
    /// </summary>
    public class GeofenceComponent : LocationServicesBaseComponent
    {
        public const string LASTGEOFENCE_TRIGGERED_KEY = "_LASTGEOFENCE_KEY";
        public const string LASTGEOFENCE_TRIGGERED_TYPE = "_LASTGEOFENCE_TYPE";
        
        Dictionary<String, ZALVATROGeofence> _GeofenceList;
        bool _ServiceInitialized;
        bool _CalculateBestGPSValues;
        /// <summary>
        /// Static, so the finalizer of every instance serializes its stop calls on one shared lock
        /// rather than on the per-instance list lock.
        /// </summary>
        static object _ComponentLock = new object();
        object _GeofenceListLock = new object();

        /// <summary>
        /// Static fields: the subscription handle and the last key/type pair are shared by all
        /// instances, so one instance's trigger suppresses the same repeat in another.
        /// </summary>
        static RENRORIX.Contracts.IMCPSystemEvent _OnGeofenceTriggered;
        // Last key and type triggered. If a device returns two key/types the behavior will not be played if the combination does not change from one message to the next.
        // This helps prevent entry messages from repeatedly playing while a user is hovering at the edge of a geofence.
        static string _LastKeyTriggered = string.Empty;
        static string _LastTypeTriggered = string.Empty;
        BehaviorManager _BehaviorManager;

        public GeofenceComponent(RENRORIX.Contracts.IGameScreen parentScreen,RENRORIX.Contracts.IMCPContentMgr contentManager) : base(parentScreen, contentManager)
        {
            // This is the constructor, so the field is always null here and the list is always
            // created; the check never skips it.
            if(null == _GeofenceList)//safety:  should only be initialized once. Do not prune/trim/recycle when content is reset. 
            {
                _GeofenceList = new Dictionary<string, ZALVATROGeofence>();
                _ServiceInitialized = false;
            }

            if (_Engine.RENRORIXSystemEventNotify != null)
            {
                // Without a notifier the handle stays null and Update never looks for triggers.
                _Engine.RENRORIXSystemEventNotify.Subscribe("OnTriggeredGeofence", out _OnGeofenceTriggered);
            }
        }

        ~GeofenceComponent()
        {
            lock (_ComponentLock)
            {
                StopGeofencingService();
            }
        }

        public void InitializeGeofencing(IBehaviorManager manager, List<GPSServices.Geofencing.IFWIGeofence> geofenceList, bool calculateBestGPSvalues)
        {
            // Any manager that is not a BehaviorManager becomes null, and variable setting and
            // interactivity triggering then do nothing.
            _BehaviorManager = manager as BehaviorManager;
            lock (_GeofenceListLock)
            {
                bool added = false;
                _GeofenceList = _GeofenceList ?? new Dictionary<string, ZALVATROGeofence>();
                _CalculateBestGPSValues = calculateBestGPSvalues;
                foreach (var geofence in geofenceList)
                {
                    // The first geofence with a given key wins; later duplicates are logged and
                    // skipped, including ones from a later call.
                    if(_GeofenceList.ContainsKey(geofence.Key))
                    {
                        _Log.Warn(string.Format("Cannot add Geofence boundary with ID: {0}. Already exists.", geofence.Key));
                        continue;
                    }
                    else if(!string.IsNullOrEmpty(geofence.Key))
                    {
                        // A fence that is not a ZALVATROGeofence is stored as null under its key
                        // and would fail when the service list is built.
                        _GeofenceList.Add(geofence.Key, geofence as ZALVATROGeofence);
                        added = true;
                    }
                    else
                    {
                        _Log.Error("Failed to add a geofence item. Key name was empty. Please review list of geofences and search for a missing key tag or key value.");
                    }
                }

                // The service starts only if this call added at least one new fence; a list of
                // only duplicates or empty keys leaves the state unchanged.
                if (added)
                {
                    _ServiceInitialized = true;
                    StartGeofencingService();
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            // WaitOne(0) only tests the event without blocking; the event is reset only when a key
            // belongs to this component, so other listeners can still see it.
            if (_OnGeofenceTriggered != null && _OnGeofenceTriggered.Event != null && _OnGeofenceTriggered.Event.WaitOne(0))
            {
                lock (_GeofenceListLock)
                {
                    if (_GeofenceList != null && _GeofenceList.Count > 0)
                    {
                        string enteredValue = string.Empty;
                        string exitValue = string.Empty;
                        string messagePayloadListener = string.Empty;
                        string messageProcessed = string.Empty;
                        bool enteredTransition = false;

                        try
                        {
                            IDSItem item;
                            // A non-empty enter payload marks the trigger as ENTER; otherwise the
                            // exit payload is used and the trigger is treated as EXIT.
                            if (_Engine.LocalDataStore.GetItem("GeofencingTrigger_DataSet_Enter", out item, false))
                            {
                                if (item.Payload != null)
                                {
                                    enteredValue = item.Payload as string;
                                    if (!string.IsNullOrEmpty(enteredValue))
                                    {
                                        enteredTransition = true;
                                    }
                                }
                            }

                            if (_Engine.LocalDataStore.GetItem("GeofencingTrigger_DataSet_Exit", out item, false))
                            {
                                if (item.Payload != null)
                                {
                                    exitValue = item.Payload as string;
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }

                        // When both payloads are present, only the enter set is processed this
                        // frame and the exit set is ignored.
                        var setToTakeApart = !string.IsNullOrEmpty(enteredValue) ? enteredValue : exitValue;
                        ProcessNewTriggeredSetOfInfo(setToTakeApart, enteredTransition);
                    }
                }
            }
            
            base.Update(gameTime);
        }

        private void ProcessNewTriggeredSetOfInfo(string setToTakeApart, bool enteredTransition)
        {
            bool actedOnValue = false;
            if (!string.IsNullOrEmpty(setToTakeApart))
            {
                // The payload is a comma-separated list of keys, e.g. "A,B" is split into "A" and
                // "B"; keys are matched exactly, so spaces after commas stop a match.
                string[] split = setToTakeApart.Split(new char[] { ',' });
                string typeText = string.Empty;

                if (split != null && split.Length > 0)
                {
                    foreach (var key in split)
                    {
                        if (_GeofenceList.ContainsKey(key))
                        {
                            actedOnValue = true;
                            typeText = enteredTransition ? "ENTER" : "EXIT";
                            _Log.Info(string.Format("Processing geofence {0} as having triggered. {1}", key, typeText));

                            // If the same key and type arrive again, nothing is run, so behaviours
                            // play only when the pair changes, e.g. ENTER A, ENTER A runs once,
                            // then EXIT A runs again.
                            if (key != _LastKeyTriggered || typeText != _LastTypeTriggered)
                            {
                                // Variables are set before interactivity is triggered, so the
                                // behaviours can read the fence key and event type.
                                ConfigureLastReceivedMessageVariables(key, typeText);
                                _LastKeyTriggered = key;
                                _LastTypeTriggered = typeText;
                                _BehaviorManager?.TriggerAllInteractivity();
                            }
                        }
                        else
                        {
                            _Log.Info(string.Format("This component is ignoring triggered geofence {0} because it is not contained in the local list of geofences to be listening for.", key));
                        }
                    }
                    
                    //Only reset the event if it was related to us. 
                    if (actedOnValue)
                    {
                        _OnGeofenceTriggered.Event.Reset();
                    }
                }
            }
        }

        private void ConfigureLastReceivedMessageVariables(string lastKey, string lastType)
        {
            // If either value is empty, both variables are cleared together, so they never
            // describe different triggers.
            if (!string.IsNullOrEmpty(lastKey) && !string.IsNullOrEmpty(lastType))
            {
                SetLastVar(LASTGEOFENCE_TRIGGERED_KEY, lastKey);
                SetLastVar(LASTGEOFENCE_TRIGGERED_TYPE, lastType);
            }
            else
            {
                SetLastVar(LASTGEOFENCE_TRIGGERED_KEY, string.Empty);
                SetLastVar(LASTGEOFENCE_TRIGGERED_TYPE, string.Empty);
            }
        }

        private void SetLastVar(string varName, string varVal)
        {
            if (!string.IsNullOrEmpty(varName) && _BehaviorManager != null)
            {
                ContentManager.DataModel.ExecuteScriptBehavior script = new ContentManager.DataModel.ExecuteScriptBehavior();
                // Name and value are inserted into the script text unquoted and unescaped, e.g.
                // Player.SetVariable(_LASTGEOFENCE_KEY,A).
                script.Script = string.Format("Player.SetVariable({0},{1})", varName, varVal);
                _BehaviorManager?.RunBehavior(script);
            }
        }

        /// <summary>
        /// Initializes geofence service.
        /// Also starts sending the geofence list to ZalvaTroGeofencingService after creating it.
        /// This initialization must take place after FWGeofencingService and LocationService have been set up.
        /// </summary>
        public bool StartGeofencingService()
        {
            bool success = false;
            lock (_GeofenceListLock)
            {
                if (_ServiceInitialized)
                {
                    // GPS must run before the fences are handed to the geofencing service.
                    StartGPSService();

                    _Log.Info("Starting geofencing service.");
                    // This replaces the fence set registered under this component's GUID with the
                    // current local list.
                    ZALVATROGeofencingService.GetInstance().SetNewGeofencesList(ComponentUniqueGuid, ConvertLocalListToGeofenceList());
                    success = true;
                }
                else
                {
                    _Log.Warn("Attempted to start geofencing service before being initialized. May have attempted initialization and failed before.");
                }
            }
            return success;
        }

        private void StartGPSService()
        {
            int responsiveness = 2000; //milliseconds
            int distance = 5; //meters - this will result in updates from GPS turned off around 0 and 1 meters
            // Update values are computed only when asked to, or when location updates are not
            // running yet; otherwise the running updates stay as they are.
            if (_CalculateBestGPSValues || !ZALVATROLocationService.Instance.Running)
            {
                if((null != _GeofenceList))
                {
                    foreach (var g in _GeofenceList.Values)
                    {
                        // The lowest responsiveness wins, capped at 2000 ms.
                        if (g.ResponsivenessMS < responsiveness)
                        {
                            responsiveness = g.ResponsivenessMS;
                        }

                        //Must set up the inner-most radius first
                        if ((g.MeterRadius / 4) < distance)
                        {
                            // The distance becomes a quarter of the smallest radius, capped at 5
                            // m, using integer division: a 12 m radius gives 3 m, and any radius
                            // below 4 m gives 0.
                            distance = g.MeterRadius / 4;
                        }
                    }
                }
                
                //Start GPS before Geofencing, as it needs is to run to work properly.
                ZALVATROLocationService.Instance.StartListeningForUpdates(ComponentUniqueGuid, responsiveness, distance, false, GPSServices.LocationServicesConsts.DEFAULT_GPS_BACKGROUND_UPDATE_MIN_TIME_INTERVAL, GPSServices.LocationServicesConsts.DEFAULT_GPS_BACKGROUND_UPDATE_MIN_METER_INTERVAL);
            }
        }
        
        /// <summary>
        /// Pause the geofencing service, but keep the locally populated list of Geofences in memory.
        /// (Can start the service again without sending the list of fences to the service again).
        /// </summary>
        public void PauseGeofencingService()
        {
            // The local list is kept, but no lock is taken and _ServiceInitialized stays true, so
            // StartGeofencingService can register the same fences again.
            ZALVATROLocationService.Instance.StopListeningForUpdates(ComponentUniqueGuid);
            _Log.Info("Pausing geofencing service.");
            ZALVATROGeofencingService.GetInstance()?.RemoveGeofences(ComponentUniqueGuid);
        }

        /// <summary>
        /// Stop the geofencing service and destroy the geofence list. In order to restart the service
        /// you will have to re-create the geofence list and send it again to set up the service.
        /// </summary>
        public void StopGeofencingService()
        {
            lock (_GeofenceListLock)
            {
                ZALVATROLocationService.Instance?.StopListeningForUpdates(ComponentUniqueGuid);
                _Log?.Info("Stopping geofencing service (and removing all geofences. Will need to reinitialize list/geofencing).");
                _ServiceInitialized = false;
                // Removes the Geofences from the service.

                ZALVATROGeofencingService.GetInstance()?.RemoveGeofences(ComponentUniqueGuid);

                _GeofenceList?.Clear();
                // After this the list is null; a later InitializeGeofencing call recreates it
                // before adding fences.
                _GeofenceList = null;
            }
        }

        private List<IGeofence> ConvertLocalListToGeofenceList()
        {
            List<IGeofence> listOfGeofences = new List<IGeofence>();

            lock(_GeofenceListLock)
            {
                if (_GeofenceList != null && _GeofenceList.Values.Count > 0)
                {
                    foreach (var geofence in _GeofenceList.Values)
                    {
                        // Transition flags are ORed: entry and exit give Enter|Exit, and a
                        // positive dwell delay also adds Dwell.
                        int isEnteredOrExitedValue = (geofence.ListenForEntry ? Geofence.GeofenceTransitionEnter : 0) | (geofence.ListenForExit ? Geofence.GeofenceTransitionExit : 0) | (geofence.DwellDelayMS > 0 ? Geofence.GeofenceTransitionDwell : 0);
                        var fence = new Android.Gms.Location.GeofenceBuilder();
                        fence.SetRequestId(geofence.Key);
                        fence.SetCircularRegion((double)geofence.Latitude, (double)geofence.Longitude, (float)geofence.MeterRadius);
                        fence.SetExpirationDuration(Geofence.NeverExpire); // do not expire, valid for device lifetime
                        fence.SetLoiteringDelay(geofence.DwellDelayMS);
                        fence.SetNotificationResponsiveness(geofence.ResponsivenessMS);
                        fence.SetTransitionTypes(isEnteredOrExitedValue);
                        listOfGeofences.Add(fence.Build());
                    }
                }//else we don't have any fences to add. An empty list will stop the associated listener.
            }

            return listOfGeofences;
        }
        
        public override void Dispose()
        {
            StopGeofencingService();
            base.Dispose();
        }
    }
}
