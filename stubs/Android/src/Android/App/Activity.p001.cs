// Stand-in for Android.App.Activity: orientation request, the window and its native views, the UI thread and
// permission requests (every permission is granted here).
using System;
using Android.Content.PM;
using Android.Views;

namespace Android.App
{
    public partial class Activity
    {
        private Window _Window;

        public virtual ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

        public Window Window
        {
            get
            {
                if (_Window == null)
                    _Window = new Window(this);
                return _Window;
            }
        }

        /// <summary>Adds a view over the content (the game view) of the window.</summary>
        public void AddContentView(View view, ViewGroup.LayoutParams layoutParams)
        {
            ((ViewGroup)Window.DecorView).AddView(view, layoutParams);
        }

        /// <summary>The desktop has no separate UI thread: the action runs in the calling thread.</summary>
        public void RunOnUiThread(Action action)
        {
            action();
        }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            var results = new Permission[permissions.Length];
            for (int i = 0; i < results.Length; i++)
                results[i] = CheckCallingOrSelfPermission(permissions[i]);
            OnRequestPermissionsResult(requestCode, permissions, results);
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}
