using Android.App;
using Android.Content;
using Android.Gms.Location;
using System;
using System.Collections.Generic;

namespace GPSServices.Geofencing
{
	// Listener for geofence transition changes.
	//
	// Receives geofence transition events from Location Services in the form of an Intent containing
	// the transition type and geofence id(s) that triggered the transition. Passes entry and exit
	// transitions on to the registered handlers.
	[Service]
	public class ZALVATROGeofenceTransitionsIntentService : IntentService
	{
		protected const string TAG = "geofence-transitions-service";


		// Event delegate declaration
		public delegate void OnNewGeofenceTransitionHandlerDelegate(int transitionType, string commaseparatedgeofencelist);

		// Event delegate instantiation, shared by every instance the system creates for an intent
		public static OnNewGeofenceTransitionHandlerDelegate _OnNewGeofenceTransitionHandler;

		/// <summary>
		/// Instance is set when Android constructs the service, so it stays null until the service
		/// has been created.
		/// </summary>
		public ZALVATROGeofenceTransitionsIntentService() : base(TAG)
		{
			Instance = this;
		}

		public static ZALVATROGeofenceTransitionsIntentService Instance { get; private set; }

		public static void AddGeofenceTransitionHandler(OnNewGeofenceTransitionHandlerDelegate newListener)
		{
			if (newListener != null)
			{
				// remove any existing reference before reassigning the reference, in case we already were referenced
				RemoveGeofenceTransitionHandler(newListener);
				_OnNewGeofenceTransitionHandler += newListener;
			}
		}

		public static void RemoveGeofenceTransitionHandler(OnNewGeofenceTransitionHandlerDelegate listener)
		{
			if (listener != null)
			{
				_OnNewGeofenceTransitionHandler -= listener;
			}
		}

		protected override void OnHandleIntent(Intent intent)
		{
			// Get the geofencing event from the intent.
			var eventfencing = GeofencingEvent.FromIntent(intent);

			// Error events are logged and dropped; handlers are never told about them.
			if (eventfencing.HasError)
			{
				System.Console.WriteLine($"Geofencing encountered an error on a pending intent. Code: {eventfencing.ErrorCode}");
				return;
			}

			// Get the transition type.
			var geofenceTransition = eventfencing.GeofenceTransition;

			// Test that the reported transition was of interest.
			if (geofenceTransition == Geofence.GeofenceTransitionEnter ||
				geofenceTransition == Geofence.GeofenceTransitionExit)
			{
				// Get the geofences that were triggered. A single event can trigger
				// multiple geofences.
				IList<IGeofence> triggeringGeofences = eventfencing.TriggeringGeofences;

				if (triggeringGeofences != null && triggeringGeofences.Count > 0)
				{
					var ids = new List<string>();
					foreach (var geofence in triggeringGeofences)
					{
						ids.Add(geofence.RequestId);
					}
					// Ids are joined without escaping, so an id containing a comma would be seen
					// as two ids by handlers that split the list.
					var commaSeparatedList = String.Join(",", ids);
					
					// Guards against every triggering fence having an empty request id.
					if (!String.IsNullOrEmpty(commaSeparatedList))
					{
						_OnNewGeofenceTransitionHandler?.Invoke(geofenceTransition, commaSeparatedList);
					}
				}
			}
		}
	}
}
