// Stands in for Android.App.ActivityManager: whether the app's activity is locked in its task (kiosk mode).
using Android.Content;

namespace Android.App
{
    public enum LockTaskMode
    {
        None = 0,
        Locked = 1,
        Pinned = 2,
        Active = Locked,
    }

    [SystemService(Context.ActivityService)]
    public partial class ActivityManager : Java.Lang.Object
    {
        /// <summary>
        /// Locked while the current activity is in lock task mode.
        /// </summary>
        public LockTaskMode LockTaskModeState
        {
            get { return (Microsoft.Xna.Framework.Game.Activity?.IsInLockTask ?? false) ? LockTaskMode.Locked : LockTaskMode.None; }
        }

        public bool IsInLockTaskMode => LockTaskModeState != LockTaskMode.None;
    }
}
