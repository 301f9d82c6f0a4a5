// Stand-in for Android.App.Activity: the life cycle the launcher drives (Perform* call the callbacks as the
// platform does), the window features and content view, lock task mode, the window manager, the package manager
// and the activity's class.
using System;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public partial class Activity
    {
        private IWindowManager _WindowManager;

        public bool IsInLockTask { get; private set; }

        public View ContentView { get; private set; }

        public virtual IWindowManager WindowManager
        {
            get
            {
                if (_WindowManager == null)
                    _WindowManager = new WindowManagerImpl();
                return _WindowManager;
            }
        }

        public virtual PackageManager PackageManager => PackageManager.Instance;

        public Java.Lang.Class Class => Java.Lang.Class.FromType(GetType());

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Android.Content.Intent intent)
        {
        }

        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
        }

        /// <summary>
        /// A key goes to the content view; true when it took it.
        /// </summary>
        public virtual bool DispatchKeyEvent(KeyEvent e)
        {
            // While the on-screen keyboard is shown, the keys go to the view it types into.
            View served = (GetSystemService(Android.Content.Context.InputMethodService) as Android.Views.InputMethods.InputMethodManager)?.ServedView;
            if (served != null)
                return served.DispatchKeyEvent(e);
            return ContentView != null && ContentView.DispatchKeyEvent(e);
        }

        public bool RequestWindowFeature(WindowFeatures featureId)
        {
            return true;
        }

        /// <summary>
        /// The view becomes the window's content; a null view leaves the window empty.
        /// </summary>
        public void SetContentView(View view)
        {
            ContentView = view;
            ContentViewChanged?.Invoke();
        }

        /// <summary>
        /// Raised when the activity sets its content, for the host that shows it.
        /// </summary>
        public event Action ContentViewChanged;

        public void StartLockTask()
        {
            IsInLockTask = true;
        }

        public void StopLockTask()
        {
            IsInLockTask = false;
        }

        public void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
            AnswerPermissionRequests();
            // A start asked for before is done with.
            ActivityStartAsked = false;
        }

        public void PerformStart()
        {
            OnStart();
            AnswerPermissionRequests();
        }

        public void PerformResume() => OnResume();
        public void PerformPause() => OnPause();
        public void PerformStop() => OnStop();
        public void PerformDestroy() => OnDestroy();
        public void PerformNewIntent(Android.Content.Intent intent) => OnNewIntent(intent);
    }
}
