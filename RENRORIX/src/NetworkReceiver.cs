/*
 * Passes each connectivity-change broadcast on to AppMain.HandleConnectionStatusChange without
 * looking at the broadcast itself.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace RENRORIX
{
  [BroadcastReceiver]
  [IntentFilter(new[] { "android.net.conn.CONNECTIVITY_CHANGE" })]
  public class NetworkReceiver : BroadcastReceiver {

    public override void OnReceive(Context context, Intent intent) {
      // Neither context nor intent is passed on, so the handler learns nothing about which change
      // occurred.
      AppMain.HandleConnectionStatusChange();
    }
  }
}
