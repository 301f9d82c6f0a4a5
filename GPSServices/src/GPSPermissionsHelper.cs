using Android.Content.PM;
using RENRORIX.Contracts;
using System.Collections.Generic;
using System.Linq;
using System;
using Android;
using Microsoft.Xna.Framework;

namespace GPSServices
{
	// helper class to handle permissions for the GPSServices libraries
	public class GPSPermissionsHelper
	{
		/// <summary>
		/// A new list is built on every read, so callers may modify it without affecting later
		/// checks.
		/// </summary>
		static public List<string> RequiredDangerousGPSPermissions
		{
			get
			{
				List<string> ret = new List<string>();
				ret.Add(Manifest.Permission.AccessCoarseLocation);
				ret.Add(Manifest.Permission.AccessFineLocation);
				return ret;
			}
		}

		/// <summary>
		/// Forces at least one real check even though HadAllPermissionsLastCheck starts false.
		/// </summary>
		static private bool _CheckedPermissionsOnce = false;

		static public bool HadAllPermissionsLastCheck
		{
			get;
			private set;
		}

		static private Action<bool> _PendingExternalCallbackForRequest;

		// the assumption is the first time this is called is the first meaningful access to location information
		// and that the callback will be respected, without callback if you passed null, you should respect the bool
		// return value: if all required permissions are found to be granted
		static public bool HasRequiredDangerousLocationPermissions(out bool createdRequestFromUser, Action<bool> onresponseReceivedFromUser)
		{
			// With no IRenrorixActivity available, this stale value is returned and no request is made.
			bool ret = HadAllPermissionsLastCheck;
			createdRequestFromUser = false;
			// skip the check if all permissions were already found granted
			// otherwise do a check for permissions, and store that value
			if (!HadAllPermissionsLastCheck || !_CheckedPermissionsOnce)
			{
				// any request mid-run should go through the existing activity
				var activity = Game.Activity as IRenrorixActivity;
				if (activity != null)
				{
					List<string> unresolvedPermissions = new List<string>();
					// DangerousPermissionsGranted overwrites the list created just above through
					// the out parameter.
					HadAllPermissionsLastCheck = activity.DangerousPermissionsGranted(RequiredDangerousGPSPermissions, out unresolvedPermissions);
					// if the permissions are not all there, attempt to make that come true
					if (!HadAllPermissionsLastCheck)
					{
						// ask for permissions, for the permissions that we didnt have
						activity.RequestDangerousPermissionsMidRun(unresolvedPermissions, OnRequestedPermissionsCallback);
						// Only one pending callback is kept; a second request before the reply
						// replaces the first caller's callback.
						_PendingExternalCallbackForRequest = onresponseReceivedFromUser;
						createdRequestFromUser = true;
					}

					_CheckedPermissionsOnce = true;
					ret = HadAllPermissionsLastCheck;
				}
			}
			return ret;
		}


		/// <summary>
		/// An empty or null grant array, as when a request is interrupted, changes nothing and
		/// leaves the pending callback in place.
		/// </summary>
		static public void OnRequestedPermissionsCallback(string[] requested, Permission[] grantedStates)
		{
			if (grantedStates != null && grantedStates.Any())
			{
				// iterate all, if any arent passing, then the entire user request fails
				bool allValid = true;
				foreach (var grantedState in grantedStates)
				{
					if ( grantedState != Permission.Granted)
					{
						allValid = false;
						break;
					}
				}
				// A single denial marks the whole set as missing, so for example fine granted with
				// coarse denied reports false.
				HadAllPermissionsLastCheck = allValid;
				_PendingExternalCallbackForRequest?.Invoke(HadAllPermissionsLastCheck);
				_PendingExternalCallbackForRequest = null;
			}
		}
	}
}
