/*
 * Keeps Google Play location geofences for several components registered as one merged set,
 * through a single service instance. Each component, keyed by a Guid, hands in its own fence list.
 * Any change removes every registered fence and rebuilds the merged list without duplicate
 * RequestIds. It then adds that list once the GoogleApiClient is connected, or disconnects when
 * nothing is left. Because connecting is asynchronous, OnConnected repeats the rebuild, while app
 * state changes from the activity pause, resume or tear down the instance.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.Gms.Location;
using GPSServices.Geofencing;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;

namespace GPSServices.Geofencing
{
    public class ZALVATROGeofencingService : 
        Service,
        GoogleApiClient.IConnectionCallbacks, 
        GoogleApiClient.IOnConnectionFailedListener
    {
        /// <summary>
        /// True from the moment Connect is requested until StopService or a failed connection; it
        /// stops a second Connect while one is pending or live.
        /// </summary>
        public bool Running { get; private set; }

        /// <summary>
        /// Guards the client, the pending intent and the fence data; C# lock is reentrant, so the
        /// nested locks in StartService, RemoveGeofences and GetGeofencePendingIntent work when
        /// reached from inside SetNewGeofencesList.
        /// </summary>
        private object _LockObject = new object();
        
		private IBinder _Binder;
		private Context _LocalContext;
		/// <summary>
		/// Cached between add requests and cleared on start, stop and failed connection, so the
		/// next add builds it anew.
		/// </summary>
		private PendingIntent _GeofencingPendingIntent;
		GoogleApiClient _GoogleApiClient;

        /// <summary>
        /// Set only by GetInstance and cleared by UninitializeService; the static PauseService and
        /// ResumeService reach the instance only through it.
        /// </summary>
        static ZALVATROGeofencingService _Service;
        public static ZALVATROGeofencingService GetInstance()
        {
            if(_Service == null)
                _Service = new ZALVATROGeofencingService();
            return _Service;
        }
        
        //our data:
        Dictionary<Guid, List<IGeofence>> _ComponentsUsingGeofenceService = new Dictionary<Guid, List<IGeofence>>();
        /// <summary>
        /// The merged fence set built by RestartGeofencingService from all per-component lists,
        /// holding one fence per RequestId.
        /// </summary>
        List<IGeofence> _ListOfAllGeofences = new List<IGeofence>();

        #region Constructors
        /// <summary>
        /// The constructor needs Game.Activity to be set. It registers the state listener without a
        /// null check, so it throws if the activity does not implement IRenrorixActivity.
        /// </summary>
        ZALVATROGeofencingService()
        {
			//locate our context:
			_LocalContext = Game.Activity;
            //build api client;
            BuildApiClient();
            //check renrorix activity:
            var renrorixActivity = Game.Activity as IRenrorixActivity;
            //add state chane listener:
            renrorixActivity.AddAppStateChangedListener(OnAppActivityStateChanged);
        }

        /// <summary>
        /// PAUSE and STOP both pause; any state not listed is ignored.
        /// </summary>
        void OnAppActivityStateChanged(AppState state)
        {
            switch (state)
            {
                case AppState.UNINITIALIZE:
                    UninitializeService();
                    break;
                case AppState.PAUSE:
                case AppState.STOP:
                    PauseService();
                    break;
                case AppState.RESUME:
                    ResumeService();
                    break;
            }
        }
		/// <summary>
		/// Any exception while building or starting is swallowed; if Build did not finish,
		/// _GoogleApiClient stays null and later StartService calls return false.
		/// </summary>
		void BuildApiClient()
		{
            try
            {
                //build google api client:
                var builder = new GoogleApiClient.Builder(_LocalContext);
                builder.AddConnectionCallbacks(this);
                builder.AddOnConnectionFailedListener(this);
                builder.AddApi(LocationServices.API);
                _GoogleApiClient = builder.Build();

                //start the service anyway...
                StartService();
            }
            catch(Exception)
            {
                //empty
            }
		}
		
		#endregion
        
		#region PauseService&ResumeService
        
        private static object _PauseLock = new object();        
        /// <summary>
        /// Static, so a pause issued before any instance exists still blocks the StartService call
        /// made while the first instance is built.
        /// </summary>
        private static bool _IsServicePaused = false;
		#endregion

		#region Start & Stop Service

		//Can only be called on main thread. Will force connect our
		//geofencing service. Connection is required for any interactivity...
		public bool StartService()
		{
            // Returns true only when this call issued Connect; it returns false if already
            // running, paused or without a client.
            bool res = false;
			bool foucPause;
			
			lock(_LockObject)
			{
				// The pause flag is read without taking _PauseLock, so this method never holds
				// both locks at once.
				foucPause = Volatile.Read(ref _IsServicePaused);
				// Running is set as soon as Connect is requested, not when it succeeds. A failed
				// connection clears Running again.
				if(!Running && !foucPause)
				{
					if(_GoogleApiClient != null)
					{
						_GeofencingPendingIntent = null;
						_GoogleApiClient.Connect();
                        res = true;
                        Running = true;
					}
				}
			}
            return res;
		}
		
		//can get called at anytime to force disconnect
		//our geofencing api.
		public void StopService()
		{
			lock(_LockObject)
			{
                // Only a running service disconnects, so a second StopService does nothing.
                if (Running)
                {
                    _GeofencingPendingIntent = null;
                    Running = false;
                    //disconnect api client 
                    _GoogleApiClient?.Disconnect();
                }
			}
		}

        public static void PauseService()
        {
            // Pause and resume take _PauseLock first and then _LockObject inside StopService or
            // StartService.
            lock(_PauseLock)
            {
                _IsServicePaused = true;
                //stop service
                _Service?.StopService();
            }
        }

        public static void ResumeService()
        {
            lock(_PauseLock)
            {
                // Resume acts only after a pause, so repeated RESUME states do not call
                // StartService again.
                if(_IsServicePaused)
                {
                    _IsServicePaused = false;
                    //resume service if already created...
                    _Service?.StartService();
                }
            }
        }
        #endregion

        #region SetNewGeofenceList&CompatibilityChecks
        //public interface on accepting the new list of geofences we can
        //monitor once we have connected:
        public void SetNewGeofencesList(Guid componentGuidToRemove, List<IGeofence> list)
        {
            lock(_LockObject)
            {
                bool change = false;
                
                //check if we are already using 
                //this component:
                if(_ComponentsUsingGeofenceService != null)
                {
                    // Replaces the component's whole list: an existing entry is removed first,
                    // then the new list is added if it has any fences, so a null or empty list
                    // just unregisters the component.
                    if(_ComponentsUsingGeofenceService.ContainsKey(componentGuidToRemove))
                    {
                        _ComponentsUsingGeofenceService.Remove(componentGuidToRemove);
                        change = true;
                    }
                    
                    if(list != null && list.Any())
                    {
                        _ComponentsUsingGeofenceService.Add(componentGuidToRemove, list);
                        change = true;
                    }
                }

                //restart serivce if needed...
                if(change)
                    RestartGeofencingService();
            }
        }
        
        /// <summary>
        /// Runs with _LockObject held. Example: component A with fences x and y and component B
        /// with y and z give the merged list x, y, z, and the kept y comes from whichever list is
        /// enumerated first.
        /// </summary>
        void RestartGeofencingService()
        {
            //remove old geofences... or all of them
            //from this fence component...
            RemoveGeofences(_ListOfAllGeofences);


            // The old fences reached the API only if the client was connected, but the local list
            // is cleared either way before rebuilding.
            _ListOfAllGeofences.Clear();
            //add new geofences which are not removed
            if(_ComponentsUsingGeofenceService != null && _ComponentsUsingGeofenceService.Count > 0)
            {
                foreach(var listOfGeofences in _ComponentsUsingGeofenceService.Values)
                {
                    foreach(var fence in listOfGeofences)
                    {
                        if(!_ListOfAllGeofences.Any(a=>a.RequestId == fence.RequestId))
                            _ListOfAllGeofences.Add(fence);
                    }
                }
            }
            
            //check if we have geofences... then start or stop:
            if(_ListOfAllGeofences != null && _ListOfAllGeofences.Any())
            {
                // If this call starts the connection, the client is not yet connected, so the add
                // is skipped here and made by the rebuild in OnConnected instead.
                StartService();
                
                if(_GoogleApiClient != null 
                   && _GoogleApiClient.IsConnected)
                {
                    LocationServices.GeofencingApi.AddGeofencesAsync(
                        _GoogleApiClient, 
                        GetGeofencingRequest(_ListOfAllGeofences),
                        GetGeofencePendingIntent());
                }
            }
            else
            {
                // No component has fences left, so the client is disconnected.
                StopService();
            }
        }
		
		/// <summary>
		/// Removes by RequestId; with no fences or no connection nothing is sent.
		/// </summary>
		void RemoveGeofences(List<IGeofence> geofences)
		{
		    lock(_LockObject)
		    {
		        if(geofences != null && geofences.Any() 
		           && _GoogleApiClient != null 
		           && _GoogleApiClient.IsConnected)
		        {
                    List<string> listOfId = new List<string>();
                    if (geofences != null && geofences.Count > 0)
                        foreach (var a in geofences)
                            listOfId.Add(a.RequestId);
                    
		            LocationServices.GeofencingApi.RemoveGeofencesAsync(_GoogleApiClient, listOfId);
		        }
		    }
		}

        public void RemoveGeofences(Guid componentGuidToRemove)
        {
            lock(_LockObject)
            {
                // An unknown Guid does nothing and triggers no rebuild.
                if(_ComponentsUsingGeofenceService.ContainsKey(componentGuidToRemove))
                {
                    _ComponentsUsingGeofenceService.Remove(componentGuidToRemove);
                    RestartGeofencingService();
                }
            }
        }
		#endregion

		#region GetGeofencePendingIntent&GetGeofencingRequest
		//check geofence service
		PendingIntent GetGeofencePendingIntent()
		{
			lock(_LockObject)
			{
				// Reusing one PendingIntent keeps every add request pointing at the same
				// transitions service.
				if(_GeofencingPendingIntent != null)
					return _GeofencingPendingIntent;
				
				Intent intent = new Intent(_LocalContext, typeof(ZALVATROGeofenceTransitionsIntentService));
                // Request code 0 with UpdateCurrent makes a repeated GetService for the same
                // intent return the existing PendingIntent with its extras updated.
                _GeofencingPendingIntent = PendingIntent.GetService(_LocalContext, 0, intent, PendingIntentFlags.UpdateCurrent);
                return _GeofencingPendingIntent;
			}
		}
		
        GeofencingRequest GetGeofencingRequest(IList<IGeofence> list)
		{
            GeofencingRequest.Builder builder = new GeofencingRequest.Builder();
            // Enter plus dwell as initial triggers makes fences that the device is already inside
            // fire once they are added.
            builder.SetInitialTrigger(GeofencingRequest.InitialTriggerEnter | GeofencingRequest.InitialTriggerDwell);
			builder.AddGeofences(list);
			return builder.Build();
		}
		#endregion

        #region Android Binding
        public override IBinder OnBind(Android.Content.Intent intent)
        {
            // Each bind makes a new binder wrapping this instance.
            _Binder = new ZALVATROGeofencingBinder(this);
            return _Binder;
        }
        #endregion

        #region Connection Callback&Failure
        public void OnConnected(Bundle connectionHint)
        {
            Console.WriteLine($"Geofencing: Successfully connected. {connectionHint}");
            
            lock(_LockObject)
            {
                // Adds the merged fence list now that the client is connected, covering fences set
                // before the connection finished.
                RestartGeofencingService();
            }
        }
        
        public void OnConnectionFailed(ConnectionResult result)
        {
            Console.WriteLine($"Geofencing: Failed to connected. {result}");
            lock(_LockObject)
            {
                _GeofencingPendingIntent = null;
                // Clearing Running lets the next StartService try to connect again.
                Running = false;
            }
        }
        
        public void OnConnectionSuspended(int cause)
        {
            // Only logged; Running stays true and nothing is added again here.
            Console.WriteLine($"Geofencing: Connection suspended. {cause}");
        }
        #endregion

        #region Uninitialize Service
        public void UninitializeService()
        {
            // Clearing the static reference first stops later pause and resume calls from reaching
            // this instance; the next GetInstance builds a new one with a fresh client.
            _Service = null;
            StopService();

            _ComponentsUsingGeofenceService?.Clear();
            _ListOfAllGeofences?.Clear();

            //remove app listener
            var renrorixActivity = Game.Activity as IRenrorixActivity;
            renrorixActivity?.RemoveAppStateChangedListener(OnAppActivityStateChanged);
        }
        #endregion
    }
}
