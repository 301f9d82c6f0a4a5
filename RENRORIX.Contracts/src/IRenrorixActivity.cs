using Android.Content;
using Android.Content.PM;
using System;
using System.Collections.Generic;
using System.IO;

namespace RENRORIX.Contracts
{
    /// <summary>
    /// Services of the host Android activity that the engine and plugins need: context,
    /// permissions, expansion file and app state.
    /// </summary>
    public interface IRenrorixActivity
    {
        /// <summary>
        /// Returns the installed app's version number.
        /// </summary>
        int GetAppVersionNumber();

        Context GetApplicationContext();

        Stream GetInternalExpansionFile();

        object GetService(string serviceName);

        void DisableWatchdog();

        void EnableWatchdog();

        Dictionary<string,int> GetAppResources();

        void AddService(Type type, Object obj);

        /// <summary>
        /// Asks for dangerous permissions while running; the callback gets the permissions and the
        /// grant results in matching order.
        /// </summary>
        void RequestDangerousPermissionsMidRun(List<String> permissions, Action<String[], Permission[]> grantedPermissionsCallback);

        /// <summary>
        /// Returns true only when every desired permission is granted; the rest are listed in
        /// ungranted.
        /// </summary>
        bool DangerousPermissionsGranted(List<String> desired, out List<String> ungranted);

        /// Register a callback to be notified when the app is put in/out of the background
        void AddAppStateChangedListener(OnAppStateChanged callback);

        /// Unregister a callback that was added with AddAppStateChangedListener
        void RemoveAppStateChangedListener(OnAppStateChanged callback);

        /// This is the app state from the last time that the main activity's
        /// onPause or onResume was called.
        AppState LastAppState { get; }

        /// Whether or not the app is in the foreground based on the last updated app state.
        bool IsAppInForeground { get; }
    }
    /// <summary>
    /// Called with the new state whenever the app moves to the foreground or background.
    /// </summary>
    public delegate void OnAppStateChanged(AppState newState);
}
