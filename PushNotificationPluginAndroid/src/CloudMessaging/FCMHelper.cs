/*
 * Caches whether Google Play services can be used on this device. IsPlayServiceAvailable computes
 * the answer on its first call through RecalculateIsServiceAvailable and afterwards returns the
 * stored value, while RecalculateIsServiceAvailable always queries again and overwrites it. One
 * static lock guards both flags.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Microsoft.Xna.Framework;

using Android.Util;
using Android.Gms.Common;

namespace CloudMessaging
{
	public class FCMHelper
	{
		static readonly string TAG = "CloudMessaging";

		static object _Lock = new object ();
		static bool _WasStatusCalculatedOnce = false;
		static bool _LastAvailableStatus = false;

		public static bool IsPlayServiceAvailable()
		{
			lock (_Lock) {

				if (!_WasStatusCalculatedOnce) {
					// The lock is already held here. C# locks are reentrant on the same thread, so
					// the nested locks inside RecalculateIsServiceAvailable don't deadlock.
					RecalculateIsServiceAvailable ();
				}

				return _LastAvailableStatus;
			}
		}

		public static bool RecalculateIsServiceAvailable()
		{
			bool isAvailable = false;

			lock (_Lock) {
				// The flag is set before the query runs, so a query that throws still counts as
				// computed and leaves the stored status false.
				_WasStatusCalculatedOnce = true;
			}

			// The query is made against the running game activity, so Game.Activity must be set
			// before this runs.
			int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable (Microsoft.Xna.Framework.Game.Activity);

			if (resultCode != ConnectionResult.Success) {

				// Both branches only log. No resolution dialog is shown, even when the user could
				// fix the problem.
				if (GoogleApiAvailability.Instance.IsUserResolvableError (resultCode)) {
					Log.Debug (TAG, GoogleApiAvailability.Instance.GetErrorString (resultCode));
				} else {
					Log.Debug (TAG, "This device is not supported");
				}

			} else {
				isAvailable = true;
				Log.Debug (TAG, "Google Play Services is available.");
			}

			lock (_Lock) {
				_LastAvailableStatus = isAvailable;
			}

			return isAvailable;
		}
	}
}
