using System.Diagnostics.CodeAnalysis;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using Android.Content.Res;

namespace RENRORIXApp
{
	/// <summary>
	/// Broadcast receiver for the custom watchdog disable intent. Disables the watchdog
	/// and closes the main activity, e.g. while debugging.
	/// </summary>
	[BroadcastReceiver(Exported = false)]
	[IntentFilter(new string[] {"WatchdogDisableRENRORIXApp"})]
	public class WatchdogDisableReceiver : BroadcastReceiver
	{
		public override void OnReceive(Context context, Android.Content.Intent intent)
		{
			if (MainAppActivity.ActivityInstance != null)
			{
				MainAppActivity.ActivityInstance.DisableWatchdog();
				MainAppActivity.ActivityInstance.Finish();
			}
		}
	}
}
