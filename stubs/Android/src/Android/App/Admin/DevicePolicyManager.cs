// Stands in for Android.App.Admin.DevicePolicyManager and DeviceAdminReceiver: device owner policies. No app is
// the device owner of this machine, so the policies are kept but never take effect.
using System.Collections.Generic;
using Android.Content;

namespace Android.App.Admin
{
    [SystemService(Context.DevicePolicyService)]
    public partial class DevicePolicyManager : Java.Lang.Object
    {
        private readonly HashSet<string> _Restrictions = new HashSet<string>();

        public string[] LockTaskPackages { get; private set; } = new string[0];

        public bool IsDeviceOwnerApp(string packageName)
        {
            return false;
        }

        public void ClearDeviceOwnerApp(string packageName)
        {
        }

        /// <summary>
        /// The packages are kept without any check. Android throws SecurityException when the admin
        /// is not the device owner.
        /// </summary>
        public void SetLockTaskPackages(ComponentName admin, string[] packages)
        {
            LockTaskPackages = packages;
        }

        public bool SetKeyguardDisabled(ComponentName admin, bool disabled)
        {
            return false;
        }

        public bool SetStatusBarDisabled(ComponentName admin, bool disabled)
        {
            return false;
        }

        public void AddPersistentPreferredActivity(ComponentName admin, IntentFilter filter, ComponentName activity)
        {
        }

        public void ClearPackagePersistentPreferredActivities(ComponentName admin, string packageName)
        {
        }

        public void AddUserRestriction(ComponentName admin, string key)
        {
            _Restrictions.Add(key);
        }

        public void ClearUserRestriction(ComponentName admin, string key)
        {
            _Restrictions.Remove(key);
        }
    }

    public partial class DeviceAdminReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action == "android.app.action.DEVICE_ADMIN_ENABLED")
            {
                OnEnabled(context, intent);
            }
            else if (intent.Action == "android.app.action.DEVICE_ADMIN_DISABLED")
            {
                OnDisabled(context, intent);
            }
        }

        public virtual void OnEnabled(Context context, Intent intent)
        {
        }

        public virtual void OnDisabled(Context context, Intent intent)
        {
        }
    }
}
