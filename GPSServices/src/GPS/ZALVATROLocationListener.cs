using Android.Locations;
using Android.OS;
using Android.Runtime;
using Java.Lang;
using System;

namespace GPSServices.GPS
{
	public class ZALVATROLocationListener : Java.Lang.Object, ILocationListener
	{
		/// <summary>
		/// Read under the same lock that OnLocationChanged writes under, so readers never see a
		/// half-updated choice.
		/// </summary>
		public Location LastBestLocation
		{
			get { lock (_LocationLock) { return _LastBestLocation; } }
		}

		private Location _LastBestLocation;

		public ZALVATROLocationListener( ZALVATROLocationService.OnProviderStatusUpdatedDelegate statusUpdateCallBack, ZALVATROLocationService.OnInternalLocationChangedDelegate locationChangedCallback)
		{
			_StatusUpdateCallback = statusUpdateCallBack;
			_OnLocationChangedCallback = locationChangedCallback;
		}

		private object _LocationLock = new object();

		/// <summary>
		/// Callbacks run inside the lock, so a callback that reads LastBestLocation re-enters the
		/// lock on the same thread without blocking.
		/// </summary>
		public void OnLocationChanged(Location location)
		{
			// based on google public geofence example
			if (location != null)
			{
				lock (_LocationLock)
				{
					bool isBetter = false;
					var pending = _LastBestLocation;

					//If the new location is better than our previous guess, store the new location.
					if (location != null)
					{
						// Any moving fix above 0.5 m/s wins outright, so the position tracks
						// motion even when accuracy gets worse.
						if (location.HasSpeed && location.Speed > 0.5f)
						{
							isBetter = true;
						}
						else if (_LastBestLocation != null)
						{
							if (_LastBestLocation.HasAccuracy)
							{
								// Lower Accuracy is a smaller error radius; a fix without accuracy
								// never replaces one that has it, except on the timeout below.
								if (location.HasAccuracy && location.Accuracy < _LastBestLocation.Accuracy)
								{
									isBetter = true;
								}
							}
							else
							{
								// A stored fix without accuracy is replaced by any new fix.
								isBetter = true;
							}
						}
						else
						{
							isBetter = true;
						}

						// run a timer check on update time
						// even if the location is worse, lets still update the value through periodically
						DateTime currTime = DateTime.UtcNow;
						// With _MaxTimeWithoutUpdate at 3000 ms, a worse fix is still taken once 3
						// s have passed since the last accepted one.
						if (isBetter || (currTime-_LastUpdateTime).TotalMilliseconds > _MaxTimeWithoutUpdate)
						{
							pending = location;
							_LastBestLocation = pending;
							_OnLocationChangedCallback?.Invoke();
							_LastUpdateTime = DateTime.UtcNow;
						}
					}
				}
			}
		}

		public void OnProviderDisabled(string provider)
		{
			bool ret = false;
			// The ref result is discarded, so handlers cannot affect anything here.
			_StatusUpdateCallback?.Invoke(provider, Availability.OutOfService, ref ret);
		}
		public void OnProviderEnabled(string provider)
		{
			bool ret = false;
			_StatusUpdateCallback?.Invoke(provider, Availability.Available, ref ret);
		}

		public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
		{
			bool ret = false;
			_StatusUpdateCallback?.Invoke(provider,status, ref ret);
		}

		protected override void Dispose(bool disposing)
		{
			lock (_LocationLock)
			{
				// The stored Location is disposed with the listener, so references taken from
				// LastBestLocation become invalid afterwards.
				_LastBestLocation?.Dispose();
				_LastBestLocation = null;
			}
			base.Dispose(disposing);
		}
		ZALVATROLocationService.OnProviderStatusUpdatedDelegate _StatusUpdateCallback;
		ZALVATROLocationService.OnInternalLocationChangedDelegate _OnLocationChangedCallback;
		DateTime _LastUpdateTime;
		/// <summary>
		/// 30 * 100 gives 3000 ms.
		/// </summary>
		const int _MaxTimeWithoutUpdate = (((30)) * 100); // less than 3 seconds without an update we run the statusupdate anyway, issue occurs when GPS doesnt ping a better location complete with a callback
	}
}
