/*
 * Forwards the system's device-admin enabled and disabled callbacks to two static delegates, so
 * other code can react when the app gains or loses admin rights. If a delegate is null, only the
 * base handler runs.
 */
using Android.App;
using Android.App.Admin;
using Android.Content;
using Android.Util;
using Android.Widget;
using Android.OS;

[Android.Content.BroadcastReceiver(Permission = "android.permission.BIND_DEVICE_ADMIN")]
[Android.App.MetaData("android.app.device_admin", Resource = "@xml/admin_rules")]
[IntentFilter(new string[] { "android.app.action.DEVICE_ADMIN_ENABLED", "android.app.action.PROFILE_PROVISIONING_COMPLETE" })]
public class CpAdmin : DeviceAdminReceiver
{
    public delegate void OnEnabledDelegate();
    public delegate void OnDisabledDelegate();

    // Static, so one assignment covers every receiver instance the system creates; it must be set
    // before the event arrives or that event only reaches the base class.
    public static OnEnabledDelegate OnEnabledTriggered = null;
    public static OnDisabledDelegate OnDisabledTriggered = null;
    public override void OnEnabled(Context context, Intent intent)
    {
        base.OnEnabled(context, intent);
        OnEnabledTriggered?.Invoke();
    }

    public override void OnDisabled(Context context, Intent intent)
    {
        base.OnDisabled(context, intent);
        OnDisabledTriggered?.Invoke();
    }

}
