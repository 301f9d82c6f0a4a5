/*
 * Puts the app into and out of Android kiosk (lock task) mode and applies the matching
 * device-owner policies. The constructor resolves the policy manager and the admin component, then
 * subscribes to the admin enable and disable events, which switch kiosk mode on and off through
 * SetLockTaskMode. SetLockTaskMode reads the current lock state and, when the app is device owner,
 * whitelists its own package. It then starts or stops lock task, records the choice in shared
 * preferences, and finally calls SetCosuPolicies to set or clear user restrictions, the keyguard,
 * the status bar and the home activity.
 */
using System;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Database;
using Android.OS;
using Android.Util;

using Android.App.Admin;

using RENRORIX.Contracts;

using CommonShared;
using log4net;
using Android.Preferences;

namespace RENRORIXApp
{
	public class CosuService : ICosuService
	{
		private readonly DevicePolicyManager _DevicePolicyManager;
		/// <summary>
		/// Admin component passed to every DevicePolicyManager call; null when the service was
		/// built without an activity.
		/// </summary>
		private readonly ComponentName _AdminName;
		public ComponentName AdminName { get { return _AdminName; } }

		/// <summary>
		/// When the constructor gets null, all fields stay null, so status queries return false and
		/// most actions do nothing.
		/// </summary>
		private readonly Activity _MainActivity;

		public string GetAdminClassName()
		{
			string className = string.Empty;
			if (_AdminName != null)
			{
				className = _AdminName.ClassName;
			}

			return className;
		}

		public CosuService(Activity mainActivity)
		{
			if (mainActivity != null)
			{
				_MainActivity = mainActivity;
				_DevicePolicyManager = (DevicePolicyManager)mainActivity.GetSystemService(Context.DevicePolicyService);
				// Built from the CpAdmin type, so the admin calls below act through that receiver.
				_AdminName = new ComponentName(mainActivity, Java.Lang.Class.FromType(typeof(CpAdmin)));

				CpAdmin.OnEnabledTriggered += this.OnAdminEnabled;
				CpAdmin.OnDisabledTriggered += this.OnAdminDisabled;

				// Restores kiosk mode at start-up when it is already flagged as enabled.
				if (CommonShared.MiscUtilityFunctions.IsKioskModeEnabled())
				{
					SetLockTaskMode(true);
				}
			}
		}

		private void OnAdminEnabled()
		{
			SetLockTaskMode(true);
		}

		private void OnAdminDisabled()
		{
			SetLockTaskMode(false);
		}

		/// <summary>
		/// Returns true when the activity is in lock task mode, false otherwise; exceptions are
		/// logged and read as false.
		/// </summary>
		public bool Enabled()
		{
			bool active = false;

			try
			{
				if (_MainActivity != null)
				{
					ActivityManager activityManager =
						(ActivityManager)_MainActivity.GetSystemService(Context.ActivityService);

					if ((int)Build.VERSION.SdkInt >= 23)
					{
						// On API 23 and later, both Active (device-owner lock) and Pinned (user
						// screen pinning) count as locked.
						active = ((activityManager != null) && (activityManager.LockTaskModeState == LockTaskMode.Active)) ||
									((activityManager != null) && (activityManager.LockTaskModeState == LockTaskMode.Pinned));
					}
					else if (((int)Build.VERSION.SdkInt < 23) && ((int)Build.VERSION.SdkInt >= 21))
					{
						if (activityManager != null)
						{
							active = activityManager.IsInLockTaskMode;
						}
					}
				}
			}
			catch (Exception ex)
			{
				var logger = MiscUtilityFunctions.GetLogger("DebugLog");
				logger?.Debug(ex);
			}

			return active;
		}

		/// <summary>
		/// Steps run in this order so lock task is stopped and the whitelist is emptied while the
		/// app still holds device-owner rights; ClearDeviceOwnerApp gives those rights up.
		/// </summary>
		public void RemoveAppDeviceOwner()
		{
			try
			{
				if (_DevicePolicyManager != null && _AdminName != null && _MainActivity != null)
				{
					//disable lock task mode
					SetLockTaskMode(false);
					//remove device managers
					_DevicePolicyManager.SetLockTaskPackages(_AdminName, new string[] { });
					_DevicePolicyManager.ClearDeviceOwnerApp(_MainActivity.PackageName);
				}
			}
			catch (Exception ex)
			{
				var logger = MiscUtilityFunctions.GetLogger("DebugLog");
				logger?.Debug(ex);
			}
		}

		public bool IsAppDeviceOwner()
		{
			bool returnValue = false;

			try
			{
				if (_DevicePolicyManager != null && _MainActivity != null)
					returnValue = _DevicePolicyManager.IsDeviceOwnerApp(_MainActivity.PackageName);
			}
			catch (Exception ex)
			{
				var logger = MiscUtilityFunctions.GetLogger("DebugLog");
				logger?.Debug(ex);
			}

			return returnValue;
		}

		/// <summary>
		/// The lock state is read once at the start and drives every decision. For example,
		/// pinn=true with active=false whitelists the package, stores "True" and calls
		/// StartLockTask, while pinn=true with active=true only reapplies policies. The result is a
		/// fresh Enabled() check.
		/// </summary>
		public bool SetLockTaskMode(bool pinn)
		{
			 var logger = MiscUtilityFunctions.GetLogger("DebugLog");
			try
			{
				bool active = Enabled();
				if (IsCosuServiceSupported() && IsAppDeviceOwner())
				{
					try
					{
						if (!active)
						{
							// A package whitelisted by the device owner enters full lock task mode
							// on StartLockTask rather than user-confirmed screen pinning.
							_DevicePolicyManager.SetLockTaskPackages(_AdminName, new[] { _MainActivity?.PackageName });
						}
					}
					catch (Exception ex)
					{
						if (logger != null)
						{
							logger.Debug("COSU - Cannot lock task packages of Content Player. Feature not supported. ",
									ex);
						}
					}
				}

				if (logger != null)
				{
					logger.Debug($"Checking LockTask Status - (locked or pinned) returned {active}");
				}

				if (pinn && !active)
				{
					if (logger != null)
					{
						logger.Debug("Calling StartLockTask()");
					}

					// The preference is written before StartLockTask, so it is saved even if that
					// call throws.
					EnableKioskMode();
					_MainActivity?.StartLockTask();
				}
				else if (!pinn && active)
				{
					if (logger != null)
					{
						logger.Debug("Calling StopLockTask()");
					}

					DisableKioskMode();
					_MainActivity?.StopLockTask();
				}
			}
			catch (Exception ex)
			{
				if (logger != null)
				{
					logger.Debug(ex);
				}
			}

			// Placed outside the try, so policies follow the requested state even when the toggle
			// failed.
			SetCosuPolicies(pinn);

			return Enabled();
		}

		/// <summary>
		/// Stores the literal "True" or "False" under "Kiosk Mode"; Commit writes synchronously.
		/// </summary>
		private void EnableKioskMode()
		{
			var editor = PreferenceManager.GetDefaultSharedPreferences(Application.Context)?.Edit();
			editor?.PutString("Kiosk Mode", $"{bool.TrueString}");
			editor?.Commit();
		}
		private void DisableKioskMode()
		{
			var editor = PreferenceManager.GetDefaultSharedPreferences(Application.Context)?.Edit();
			editor?.PutString("Kiosk Mode", $"{bool.FalseString}");
			editor?.Commit();
		}

		/// <summary>
		/// Does anything only when the app is device owner on API 21 or later. The result becomes
		/// true at that point, because each restriction catches its own failure.
		/// </summary>
		private bool SetCosuPolicies(bool active)
		{
			bool returnValue = false; // assume fail
			var logger = MiscUtilityFunctions.GetLogger("DebugLog");
			bool isCosuOs = IsCosuServiceSupported();
			bool isAppDeviceOwner = IsAppDeviceOwner();
			
			if (logger != null)
			{
				logger.Debug("SetCosuPolicies: set policies: " + active + ", owner: " + isAppDeviceOwner + ", cosu supported: " + isCosuOs);
			}

			if (isAppDeviceOwner && isCosuOs)
			{
				//cosp or above means success (for now...)
				returnValue = true;

				// Disable external usb through user restriction;
				SetUserRestriction(UserManager.DisallowUsbFileTransfer, active);
				SetUserRestriction(UserManager.DisallowRemoveUser, active);
				SetUserRestriction(UserManager.DisallowAddUser, active);
				SetUserRestriction(UserManager.DisallowNetworkReset, active);
				SetUserRestriction(UserManager.DisallowSafeBoot, active); // Safe mode bypasses restriction to black out display.
				SetUserRestriction(UserManager.DisallowMountPhysicalMedia, active); // Can't set front SD card but prevents external one. 
				
				try
				{
					returnValue |= _DevicePolicyManager.SetKeyguardDisabled(_AdminName, active);
					returnValue |= _DevicePolicyManager.SetStatusBarDisabled(_AdminName, active);
				}
				catch (Exception ex)
				{
					if (logger != null)
						logger.Debug(ex);
				}

				try
				{
					// Matches the launcher's home intent, so the persistent preferred activity
					// makes the main activity the home screen until this package's preferences are
					// cleared.
					var intentFilter = new IntentFilter(Intent.ActionMain);
					intentFilter.AddCategory(Intent.CategoryHome);
					intentFilter.AddCategory(Intent.CategoryDefault);

					if (active)
					{
						_DevicePolicyManager.AddPersistentPreferredActivity(_AdminName, intentFilter,
							new ComponentName(_MainActivity?.PackageName, _MainActivity?.Class?.Name));
					}
					else
					{
						_DevicePolicyManager.ClearPackagePersistentPreferredActivities(_AdminName,
							_MainActivity?.PackageName);
					}
				}
				catch (Exception ex)
				{
					if (logger != null)
						logger.Debug(ex);
				}
			}
			else if (logger != null)
			{
				logger.Debug("COSU - Could not set advanced priviledges.Application was not detected as device owner.");
			}

			return returnValue;
		}

		/// <summary>
		/// Failures are logged and printed instead of thrown, so one unsupported restriction does
		/// not stop the ones after it.
		/// </summary>
		public void SetUserRestriction(string restriction, bool disallow)
		{
			try
			{
				if (disallow)
				{
					_DevicePolicyManager.AddUserRestriction(_AdminName, restriction);
				}
				else
				{
					_DevicePolicyManager.ClearUserRestriction(_AdminName, restriction);
				}
			}
			catch (Exception ex)
			{
				var logger = MiscUtilityFunctions.GetLogger("DebugLog");
				logger?.Debug(ex);
				
				Console.WriteLine("COSU - Cannot enable/disable specific restriction: " + restriction + ". " +
									 ex.Message);
			}
		}

		/// <summary>
		/// Checks only the API level and that an activity exists. Device ownership is checked
		/// separately by IsAppDeviceOwner.
		/// </summary>
		public bool IsCosuServiceSupported()
		{
			bool returnValue = false;

			// Android API 21 or higher is supported by COSU.
			if (_MainActivity != null && (int)Build.VERSION.SdkInt >= 21)
			{
				returnValue = true;
			}

			return returnValue;
		}
	}
}
