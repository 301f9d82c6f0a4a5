/*
 * Hosts the game on Android. The main activity runs a runtime-permission handshake during
 * start-up, runs the GameMain instance, and reports lifecycle state to listeners. It also keeps
 * the music stream volume in step with the system config and stores an exit code and a transaction
 * id in default shared preferences. While a permission request is outstanding,
 * OnRequestPermissionsResult takes over the InternalCreate and InternalStart calls from OnCreate
 * and OnStart. Notification clicks come back through OnNewIntent. Three broadcast receivers
 * relaunch the activity while IsCreated is false.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Preferences;
using System.Reflection;
using Microsoft.Xna.Framework;
using System.IO;
using System.Linq;
using Common.MenuCreation;
using static Android.Media.AudioManager;
using static Android.Preferences.PreferenceManager;
using static RENRORIXApp.ActivityNotificationHelper;
using static Microsoft.Xna.Framework.Game;
using static RENRORIX.AppMain;
using Android.Content.PM;
using Android.Support.V4.App;
using Android.Support.V4;
using CloudMessaging;
using RENRORIX;
using RENRORIX.NotificationService;
using CommonShared;
using Android.Gms.Security;
using Manifest = Android.Manifest;

namespace RENRORIXApp
{
    /// <summary>
    /// Static glue between the activity and the push-messaging code; it holds no state.
    /// </summary>
    public class ActivityNotificationHelper
    {
        /// <summary>
        /// Push messages are shown through the activity's notification service; the registration
        /// service is started only where Play Services can deliver them.
        /// </summary>
        public static void ConfigurePushNotifications(MainAppActivity activity)
        {
            CloudMessaging.FCMService.SetNotificationService(activity.LocalNotificationService);
            if (FCMHelper.IsPlayServiceAvailable())
            {
                activity.StartService(new Intent(activity, typeof(CloudMessaging.FCMRegistrationService)));
            }
        }

        /// <summary>
        /// Only intents carrying a non-empty PENDING_CLICK_NOTIFICATION extra raise the click
        /// event. The message is null if the parcelable extra is missing or of another type, and it
        /// is passed on as is.
        /// </summary>
        public static void OnNewIntent(Intent intent)
        {
            if (intent != null && intent.Extras != null)
            {
                string pendingClick = intent.Extras.GetString("PENDING_CLICK_NOTIFICATION");
                if (!string.IsNullOrEmpty(pendingClick))
                {
                    var message = intent.GetParcelableExtra("EXTRA_REMOTE_MESSAGE") as Contracts.Notifications.FCMNotification;
                    CloudMessaging.FCMService.TriggerOnClickEvent(message, RENRORIX.AppMain.GlobalEventSystem, RENRORIX.AppMain.GlobalDataStore);
                }
            }
        }
    }
    /// <summary>
    /// Exposes the inherited SetUpColors as a public static call, used while building GameMain.
    /// </summary>
    public class CustomAppColors : CustomColors
    {
        public static void ConfigureAppColors()
        {
            SetUpColors();
        }
    }

    [Activity(Label = "@string/ApplicationLabel"
        , MainLauncher = true
        , Icon = "@drawable/icon"
        , Theme = "@style/Theme.Splash"
        , AlwaysRetainTaskState = true
        , LaunchMode = Android.Content.PM.LaunchMode.SingleInstance
        , ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize)]


    public partial class MainAppActivity : Microsoft.Xna.Framework.AndroidGameActivity, RENRORIX.Contracts.IRenrorixActivity
    {
        /// <summary>
        /// Created on the first InternalStart; it is started there and stopped in OnStop, in both
        /// cases only when ControlAudio is on.
        /// </summary>
        private AudioStreamVolumeObserver AudioVolumeObserver;
        /// <summary>
        /// Static game instance used by the key handler and the lifecycle methods; it is null
        /// before creation and after OnDestroy.
        /// </summary>
        public static RENRORIX.GameMain RENRORIXInstance = null;
        /// <summary>
        /// The receivers below relaunch the activity only while this is false; OnDestroy resets it.
        /// </summary>
        public static bool IsCreated { get; set; }

        public const string POP_TRANSACTION_ID_CONST = "POP_TRANSACTION_ID";

        private WatchdogService _WatchdogService;

        public CosuService CosuService;

        /// <summary>
        /// Set at the start of OnCreate and cleared in OnDestroy; GetService reads CosuService
        /// through it rather than through the current instance.
        /// </summary>
        public static MainAppActivity ActivityInstance = null;
        /// <summary>
        /// Filled by LoadStateInformation from the stored "Exit_Code".
        /// </summary>
        protected int _LastExitCode = 0;
        /// <summary>
        /// Filled by LoadTransactionId from POP_TRANSACTION_ID.
        /// </summary>
        protected long _LastTransactionId = 0;

        /// <summary>
        /// True while the start-up storage request is outstanding. It stops OnCreate from calling
        /// InternalCreate and OnStart from calling InternalStart until the result arrives.
        /// </summary>
        private bool _WaitingForMainAppPermissions = false;
        /// <summary>
        /// Set by both plugin and mid-run requests; while it is true, OnStart skips InternalStart.
        /// </summary>
        private bool _WaitingForPluginPermissions = false;
        /// <summary>
        /// These request codes route OnRequestPermissionsResult to its three branches.
        /// </summary>
        private const int MAIN_APP_DANGEROUS_PERMISSIONS_CODE = 0x0018;
        private const int PLUGIN_DANGEROUS_PERMISSIONS_CODE = 0x0019;
        private const int MIDRUN_DANGEROUS_PERMISSIONS_CODE = 0x001A;
        /// <summary>
        /// Multicast delegate built by AddAppStateChangedListener, in which each listener appears
        /// at most once.
        /// </summary>
        private RENRORIX.Contracts.OnAppStateChanged _OnAppStateChanged = null;
        private RENRORIX.Contracts.AppState _CurrentAppState = RENRORIX.Contracts.AppState.NotInitialized;
        public RENRORIX.Contracts.AppState LastAppState
        {
            get { return _CurrentAppState; }
            // Listeners fire only on a real change, with the new state. The foreground flag is set
            // to true for Started and Resumed and to false for Paused, Stopped and Shutdown. Any
            // other state, such as NotInitialized, leaves it unchanged.
            private set
            {
                if (_CurrentAppState != value)
                {
                    _CurrentAppState = value;
                    _OnAppStateChanged?.Invoke(_CurrentAppState);
                    switch (_CurrentAppState)
                    {
                        case RENRORIX.Contracts.AppState.Started:
                        case RENRORIX.Contracts.AppState.Resumed:
                            _IsAppInForeground = true;
                            break;
                        case RENRORIX.Contracts.AppState.Paused:
                        case RENRORIX.Contracts.AppState.Stopped:
                        case RENRORIX.Contracts.AppState.Shutdown:
                            _IsAppInForeground = false;
                            break;
                    }
                }
            }
        }
        private bool _IsAppInForeground = false;

        public bool IsAppInForeground 
        { 
            get 
            { 
                return _IsAppInForeground; 
            } 
        }

        public ZALVATRONotificationService LocalNotificationService { get; private set; }

        /// <summary>
        /// Storage permissions requested on first run; the constructor fills the list.
        /// </summary>
        protected List<string> _DangerousPermissisions = null;
        /// <summary>
        /// Holds at most one pending mid-run request; any new request is ignored until the result
        /// clears this.
        /// </summary>
        private Action<string[], Permission[]> _PendingMidRunPermissionsCallback = null;

        protected override void OnCreate(Bundle bundle)
        {
            // Runs before base.OnCreate, so _WaitingForMainAppPermissions is settled by the end of
            // this method. If a request went out, creation finishes later in
            // OnRequestPermissionsResult.
            RequestDangerousPermissionsMainApp();

            ActivityInstance = this;
            base.OnCreate(bundle);

            // The window gets no title, full screen, hardware acceleration, and keeps the screen
            // on and turns it on while shown.
            RequestWindowFeature(WindowFeatures.NoTitle);
            Window.ClearFlags(WindowManagerFlags.ForceNotFullscreen);
            Window.AddFlags(WindowManagerFlags.HardwareAccelerated);
            Window.AddFlags(WindowManagerFlags.Fullscreen);
            Window.AddFlags(WindowManagerFlags.LayoutInScreen);
            Window.AddFlags(WindowManagerFlags.TurnScreenOn
                | WindowManagerFlags.KeepScreenOn);
            Window.SetSoftInputMode(Android.Views.SoftInput.AdjustResize);

            FCMHelper.RecalculateIsServiceAvailable();

            // Updates the security provider through Play Services; a failure is only logged, so
            // start-up goes on.
            try
            {
                ProviderInstaller.InstallIfNeeded(ApplicationContext);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            if(!_WaitingForMainAppPermissions)
            {
                InternalCreate();
            }
        }

        /// <summary>
        /// Only key-down events are passed to the game; every event still reaches the base handler.
        /// </summary>
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            if (e.Action == KeyEventActions.Down)
                MyOnKeyDown(e.KeyCode, e);

            return base.DispatchKeyEvent(e);
        }

        /// <summary>
        /// Keys with no Unicode character (UnicodeChar 0) are dropped. Other keys reach the game's
        /// input manager as a char, e.g. 'a' arrives as 97.
        /// </summary>
        protected void MyOnKeyDown(Keycode keyCode, KeyEvent e)
        {
            char keyChar = (char)e.UnicodeChar;
            if (e.UnicodeChar == 0) return;

            if (RENRORIXInstance != null && RENRORIXInstance.UserInputManager != null)
                RENRORIXInstance.UserInputManager.OnKeyDown(keyChar);
        }

        /// <summary>
        /// Listener for the music stream. It copies an outside volume change into the system config
        /// and saves it. The save is skipped when the value already matches, e.g. when the change
        /// comes from the SetStreamVolume call in InternalStart applying that same value.
        /// </summary>
        private void VolumeChanged(int streamType, int volume)
        {
            Logging.Logger.Debug("Volume Changed");
            if (AppMain.SystemCfgHandler.SystemConfigMain.Volume != volume)
            {
                AppMain.SystemCfgHandler.SystemConfigMain.Volume = volume;
                AppMain.SystemCfgHandler.SaveAndNotifyChanges();
            }
        }

        /// <summary>
        /// Calls the shared assembly helper and the color setup before constructing GameMain; the
        /// out value from the constructor is discarded.
        /// </summary>
        protected GameMain GetNewGameMain()
        {
            CommonShared.MiscUtilityFunctions.GetAssembly();
            CustomAppColors.ConfigureAppColors();
            int x;
            return new GameMain(0, out x);
        }

        /// <summary>
        /// Returns true when every permission is granted to the caller or this app. The ungranted
        /// list holds each missing permission once even if desired repeats it, e.g. {Read, Read,
        /// Write} with none granted gives {Read, Write}.
        /// </summary>
        public bool DangerousPermissionsGranted(List<string> desired, out List<string> ungranted)
        {
            ungranted = new List<string>();
            foreach(var permission in desired)
            {
                if(this.CheckCallingOrSelfPermission(permission) != Permission.Granted && !ungranted.Contains(permission))
                {
                    ungranted.Add(permission);
                }
            }

            return ungranted.Count == 0;
        }

        /// <summary>
        /// Does nothing below Android 6 (M), for null or empty lists, without a callback, while
        /// another mid-run request is pending, or when all permissions are already granted. In each
        /// of those cases the callback is never called.
        /// </summary>
        public void RequestDangerousPermissionsMidRun(List<string> permissions, Action<string[], Permission[]> grantedPermissionsCallback)
        {
            if(Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                if (permissions != null && permissions.Any() && grantedPermissionsCallback != null && _PendingMidRunPermissionsCallback == null)
                {
                    List<string> ungrantedPermissions = new List<string>();
                    if (!DangerousPermissionsGranted(permissions, out ungrantedPermissions))
                    {
                        _PendingMidRunPermissionsCallback = grantedPermissionsCallback;
                        RequestPermissions(ungrantedPermissions.ToArray(), MIDRUN_DANGEROUS_PERMISSIONS_CODE);
                        // Shares the plugin wait flag, so OnStart will not run InternalStart until
                        // the result clears it.
                        _WaitingForPluginPermissions = true;
                    }
                }
            }
        }

        /// <summary>
        /// Asks for the permissions the game's plugin loader reports. The flag is cleared first and
        /// set again only when a request goes out; a null Loader, null list or empty list means
        /// nothing is asked.
        /// </summary>
        private void RequestDangerousPermissionsPlugins()
        {
            _WaitingForPluginPermissions = false;
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                List<string> permissions = RENRORIXInstance.Loader?.GetPluginRequiredPermissions();
                if(permissions != null && permissions.Count > 0)
                {
                    List<string> ungrantedPermissions = new List<string>();
                    if (!DangerousPermissionsGranted(permissions, out ungrantedPermissions))
                    {
                        RequestPermissions(ungrantedPermissions.ToArray(), PLUGIN_DANGEROUS_PERMISSIONS_CODE);
                        _WaitingForPluginPermissions = true;
                    }
                }
            }
        }

        /// <summary>
        /// Asks for the storage permissions only on first run, tracked by the
        /// RequestedBasicPermissions preference, and only on Android 6 or later. The preference is
        /// then marked true whether or not a request went out, so a refusal is not asked again. An
        /// unreadable stored value is logged and removed, and that run counts as the first.
        /// </summary>
        private void RequestDangerousPermissionsMainApp()
        {
            var prefs = GetDefaultSharedPreferences(this);
            bool hasBeenRun = false;
            try
            {
                bool result;
                if (bool.TryParse(prefs?.GetString("RequestedBasicPermissions", bool.FalseString), out result))
                {
                    hasBeenRun = result;
                }
            }
            catch(Exception e)
            {
                Logging.Logger?.Error(e);
                var editor = prefs?.Edit();
                editor?.Remove("RequestedBasicPermissions");
                editor?.Commit();
            }

            if (!hasBeenRun && Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                List<string> ungrantedPermissions = new List<string>();
                if (!DangerousPermissionsGranted(_DangerousPermissisions, out ungrantedPermissions))
                {
                    RequestPermissions(ungrantedPermissions.ToArray(), MAIN_APP_DANGEROUS_PERMISSIONS_CODE);
                    _WaitingForMainAppPermissions = true;
                }

                var editor = prefs?.Edit();
                editor?.PutString("RequestedBasicPermissions", bool.TrueString);
                editor?.Commit();
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // The main-app result continues creation whatever the user chose.
            if (requestCode == MAIN_APP_DANGEROUS_PERMISSIONS_CODE)
            {
                // If storage access is still missing, "Public" is recorded as the last known
                // storage preference.
                if (!CommonShared.MiscUtilityFunctions.ApplicationHasExternalReadWritePermissions())
                {
                    var prefs = GetDefaultSharedPreferences(Microsoft.Xna.Framework.Game.Activity.ApplicationContext);
                    if (prefs != null)
                    {
                        var prefsEditor = prefs.Edit();
                        prefsEditor.PutString("LAST_KNOWN_STORAGE_PREFERENCE", CommonShared.SystemConfig.StoragePreferences.Public.ToString());
                        prefsEditor.Commit();
                    }
                }
                _WaitingForMainAppPermissions = false;
                InternalCreate();
                // If a plugin request is pending by now, InternalStart waits for that result
                // instead.
                if (!_WaitingForPluginPermissions)
                {
                    InternalStart();
                }
            }
            else if(requestCode == PLUGIN_DANGEROUS_PERMISSIONS_CODE)
            {
                // Start goes on whether or not the plugin permissions were granted.
                _WaitingForPluginPermissions = false;
                InternalStart();
            }
            else if(requestCode == MIDRUN_DANGEROUS_PERMISSIONS_CODE)
            {
                _WaitingForPluginPermissions = false;
                // The callback gets the raw arrays; clearing it afterwards lets the next mid-run
                // request through.
                _PendingMidRunPermissionsCallback?.Invoke(permissions, grantResults);
                _PendingMidRunPermissionsCallback = null;
            }
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        private void HideSystemUI()
        {
            // Set the IMMERSIVE flag.
            // Set the content to appear under the system bars so that the content
            // doesn't resize when the system bars hide and show.
            View decorView = Window.DecorView;
            int uiOptions = (int)SystemUiFlags.LayoutStable;
            uiOptions |= (int)SystemUiFlags.LayoutHideNavigation;
            uiOptions |= (int)SystemUiFlags.LowProfile;
            uiOptions |= (int)SystemUiFlags.Fullscreen;
            uiOptions |= (int)SystemUiFlags.HideNavigation;
            uiOptions |= (int)SystemUiFlags.Immersive;

            decorView.SystemUiVisibility = (StatusBarVisibility)uiOptions;
        }


        private void Window_FocusedChanged(object sender, EventArgs e)
        {
        }

        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            switch(newConfig.Orientation)
            {
                case Orientation.Landscape:
                    break;
                case Orientation.Portrait:
                    break;
                case Orientation.Undefined:
                    break;
            }
        }

        /// <summary>
        /// Makes the one-time part of InternalStart, including the game's Run, happen once per
        /// activity instance.
        /// </summary>
        private bool _IsStarted = false;

        /// <summary>
        /// Deferred while either permission request is pending; the result handler then calls
        /// InternalStart.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            if(!_WaitingForMainAppPermissions && !_WaitingForPluginPermissions)
            {
                InternalStart();
            }
        }

        /// <summary>
        /// The first call creates the volume observer, configures push messaging and runs the game.
        /// Every call marks the state Started and, when ControlAudio is on, starts watching the
        /// music volume and applies the configured volume.
        /// </summary>
        private void InternalStart()
        {
            bool run = !_IsStarted;
            if (!_IsStarted)
            {
                AudioVolumeObserver = new AudioStreamVolumeObserver(Android.App.Application.Context);
                ActivityNotificationHelper.ConfigurePushNotifications(this);
                _IsStarted = true;

                var workaroundFilter = new IntentFilter("WatchdogCheckRENRORIXApp");
                workaroundFilter.Priority = 1000;
            }

            LastAppState = RENRORIX.Contracts.AppState.Started;
            // AudioVolumeObserver is always set here, because the block above runs on the first
            // call.
            if (AppMain.SystemCfgHandler != null 
                && AppMain.SystemCfgHandler.SystemConfigMain.ControlAudio)
            {
                AudioVolumeObserver.start((int)Android.Media.Stream.Music, new AudioStreamVolumeContentObserver.OnAudioStreamVolumeChangedListenerDelegate(this.VolumeChanged));
                try
                {
                    var audioManager = (Android.Media.AudioManager)Microsoft.Xna.Framework.Game.Activity.GetSystemService(Context.AudioService);
                    // Applies the configured volume. The observer may report it back, and
                    // VolumeChanged ignores an equal value.
                    audioManager.SetStreamVolume(Android.Media.Stream.Music, AppMain.SystemCfgHandler.SystemConfigMain.Volume, global::Android.Media.VolumeNotificationFlags.AllowRingerModes);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }

            // Run returns at once on Android but only when the window closes on the desktop, so
            // the start-up work above comes first.
            if (run)
            {
                RENRORIXInstance.Run();
            }
        }

        protected override void OnStop()
        {
            // Marks the state Stopped even if start never ran; the cleanup below needs _IsStarted.
            LastAppState = RENRORIX.Contracts.AppState.Stopped;
            if (_IsStarted)
            {
                if (AppMain.SystemCfgHandler != null 
                    && AppMain.SystemCfgHandler.SystemConfigMain.ControlAudio)
                {
                    // The observer is stopped before the volume is restored, so restoring
                    // AppMain.VolumeAtStart does not reach VolumeChanged and overwrite the
                    // configured volume.
                    AudioVolumeObserver.stop();
                    try
                    {
                        var audioManager = (Android.Media.AudioManager)Microsoft.Xna.Framework.Game.Activity.GetSystemService(Context.AudioService);
                        audioManager.SetStreamVolume(Android.Media.Stream.Music, AppMain.VolumeAtStart, global::Android.Media.VolumeNotificationFlags.AllowRingerModes);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                }

                // Records a clean stop as exit code 0, which the next LoadStateInformation reads.
                SaveStateInformation();
            }

            base.OnStop();
        }

        /// <summary>
        /// Tears down the app state, exits and disposes the game, and clears the statics that the
        /// receivers and helpers read.
        /// </summary>
        protected override void OnDestroy()
        {
            RENRORIX.AppMain.Cleanup();

            if (RENRORIXInstance != null)
            {
                RENRORIXInstance.Exit();

                Microsoft.Xna.Framework.Game.Activity.Finish();
                RENRORIXInstance.Dispose();
                RENRORIXInstance = null;
            }

            ActivityInstance = null;
            IsCreated = false;

            base.OnDestroy();
            // Ends the process after the base call, so the next launch starts with every static
            // field reset.
            Java.Lang.JavaSystem.Exit(0);
        }

        protected override void OnResume()
        {
            LastAppState = RENRORIX.Contracts.AppState.Resumed;
            // Play Services availability is checked again on every resume as well as in OnCreate.
            CloudMessaging.FCMHelper.RecalculateIsServiceAvailable();
            RENRORIXInstance?.OnAppResumed();

            // Must call the base class to finalize things
            base.OnResume();
        }

        protected override void OnPause()
        {
            LastAppState = RENRORIX.Contracts.AppState.Paused;
            RENRORIXInstance?.OnAppPaused();

            //Must call the base class to finalise
            base.OnPause();
        }

        /// <summary>
        /// Marks the state Shutdown and writes exit code 0 before finishing.
        /// </summary>
        public override void Finish()
        {
            LastAppState = RENRORIX.Contracts.AppState.Shutdown;
            ClearStateInformation();
            base.Finish();
        }

        /// <summary>
        /// Stores the given id unchanged, as text; nothing is added to it, and LoadTransactionId
        /// reads it back.
        /// </summary>
        public void IncrementTransactionId(long transactionId)
        {
            var prefsEditor = PreferenceManager.GetDefaultSharedPreferences(this).Edit();
            prefsEditor.PutString(POP_TRANSACTION_ID_CONST, transactionId.ToString());
            prefsEditor.Commit();
        }

        /// <summary>
        /// Defaults to 0 when the key is missing. A non-numeric value leaves _LastTransactionId
        /// unchanged, and an exception while reading removes the stored key.
        /// </summary>
        protected void LoadTransactionId()
        {
            var prefs = GetDefaultSharedPreferences(this);
            try
            {
                long result;
                if (long.TryParse(prefs?.GetString(POP_TRANSACTION_ID_CONST, "0"), out result))
                {
                    _LastTransactionId = result;
                }
            }
            catch(Exception e)
            {
                Logging.Logger?.Error(e);
                var editor = prefs?.Edit();
                editor?.Remove(POP_TRANSACTION_ID_CONST);
                editor?.Commit();
            }
        }

        /// <summary>
        /// Uses the application context's default preferences, which are the same per-package file
        /// the other methods reach through this activity.
        /// </summary>
        public void ClearStateInformation()
        {
            var prefsEditor = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).Edit();
            prefsEditor.PutString("Exit_Code", "0");
            prefsEditor.Commit();
        }

        /// <summary>
        /// Reads the exit code and at once stores one less, so a run that never reaches
        /// SaveStateInformation or ClearStateInformation leaves a lower value. For example, 0
        /// becomes -1, and a second such run leaves -2. A clean stop writes 0 again, so a negative
        /// _LastExitCode equals minus the number of loads since the last reset.
        /// </summary>
        protected void LoadStateInformation()
        {
            var prefs = GetDefaultSharedPreferences(this);
            try
            {
                int result;
                if (int.TryParse(prefs?.GetString("Exit_Code", "0"), out result))
                {
                    _LastExitCode = result;
                }
            }
            catch(Exception e)
            {
                Logging.Logger?.Error(e);
                var editor = prefs?.Edit();
                editor?.Remove("Exit_Code");
                editor?.Commit();
            }

            var prefsEditor = prefs?.Edit();
            prefsEditor?.PutString("Exit_Code", (_LastExitCode - 1).ToString());
            prefsEditor?.Commit();
        }

        protected void SaveStateInformation()
        {
            var prefsEditor = PreferenceManager.GetDefaultSharedPreferences(this).Edit();
            prefsEditor.PutString("Exit_Code", "0");
            prefsEditor.Commit();    /* Save these changes */
        }

        /// <summary>
        /// Looks up three names without regard to case; any other name, or an exception, returns
        /// null.
        /// </summary>
        public object GetService(string serviceName)
        {
            try
            {
                if ("Cosu".Equals(serviceName, StringComparison.OrdinalIgnoreCase))
                {
                    return MainAppActivity.ActivityInstance?.CosuService;
                }
                else if ("Prefs".Equals(serviceName, StringComparison.OrdinalIgnoreCase))
                {
                    return PreferenceManager.GetDefaultSharedPreferences(this);
                }
                else if ("PrefsEditor".Equals(serviceName, StringComparison.OrdinalIgnoreCase))
                {
                    // Each call returns a new editor, and nothing is saved until the caller
                    // commits it.
                    return PreferenceManager.GetDefaultSharedPreferences(this).Edit();
                }
            }
            catch (Exception ex) { }

            return null;
        }

        public Dictionary<string, int> GetAppResources()
        {
            Dictionary<string, int> result = new Dictionary<string, int>();
            result.Add("Icon", Resource.Drawable.Icon);
            result.Add("Icon_Small", Resource.Drawable.Icon_Small);
            result.Add("ApplicationLabel", Resource.String.ApplicationLabel);
            return result;
        }

        /// <summary>
        /// The first registration of a type wins. Later calls for the same type, and calls made
        /// before the container exists, are ignored.
        /// </summary>
        public void AddService(Type type, object objectToAdd)
        {
            if (AppMain.GlobalServiceContainer != null && !AppMain.GlobalServiceContainer.ContainsService(type))
                AppMain.GlobalServiceContainer.AddService(type, objectToAdd);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            ActivityNotificationHelper.OnNewIntent(intent);
        }

        /// <summary>
        /// Uses the package version code, and falls back to the RENRORIXRevision resource only if the
        /// package info is null.
        /// </summary>
        public int GetAppVersionNumber()
        {
            PackageInfo info = this.PackageManager.GetPackageInfo(this.PackageName, 0);
            if(info != null)
                return info.VersionCode;

            return this.ApplicationContext.Resources.GetInteger(Resource.Integer.RENRORIXRevision);
        }

        public Context GetApplicationContext()
        {
            return this.ApplicationContext;
        }

        /// <summary>
        /// Matches names by case-insensitive suffix, so "EmbeddedData.zip" also finds
        /// "Some.Namespace.EmbeddedData.zip". Zero or several matches throw, so exactly one
        /// resource stream is returned.
        /// </summary>
        public static Stream GetEmbeddedResourceStream(Assembly assembly, string resourceFileName)
        {
            var resourceNames = assembly.GetManifestResourceNames().Where(x => x.EndsWith(resourceFileName, StringComparison.CurrentCultureIgnoreCase)).ToArray();

            if (!resourceNames.Any())
            {
                throw new Exception(string.Format("Resource ending with {0} not found.", resourceFileName));
            }

            if (resourceNames.Count() > 1)
            {
                throw new Exception(string.Format("Multiple resources ending with {0} found: {1}{2}", resourceFileName, System.Environment.NewLine, string.Join(System.Environment.NewLine, resourceNames)));
            }

            return assembly.GetManifestResourceStream(resourceNames.Single());
        }

        public Stream GetInternalExpansionFile()
        {
            // Looks only in the assembly that holds this code.
            return GetEmbeddedResourceStream(Assembly.GetExecutingAssembly(), "EmbeddedData.zip");
        }

        /* Saves things in preferences and starts the watchdog service */
        public void EnableWatchdog()
        {
            var watchdogIntentService = new Intent(Android.App.Application.Context, typeof(WatchdogService));
            Android.App.Application.Context.StartService(watchdogIntentService);

            // The flag is stored as the text "True" or "False".
            var prefs = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
            var prefsEditor = prefs?.Edit();
            prefsEditor?.PutString("Watchdog Enabled", bool.TrueString);
            prefsEditor?.Commit();
        }

        /* Saves things in preferences and stops the watchdog service */
        public void DisableWatchdog()
        {
            // Acts on the service's static Instance; if that is null, only the preference changes.
            _WatchdogService = WatchdogService.Instance;
            _WatchdogService?.DisableWatchdog();

            var prefs = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
            var prefsEditor = prefs?.Edit();
            prefsEditor?.PutString("Watchdog Enabled", bool.FalseString);
            prefsEditor?.Commit();
        }

        public void AddAppStateChangedListener(RENRORIX.Contracts.OnAppStateChanged callback)
        {
            if(callback != null)
            {
                // Removing before combining keeps a listener from being added twice; removing a
                // listener that is not there changes nothing.
                _OnAppStateChanged = (RENRORIX.Contracts.OnAppStateChanged)Delegate.Remove(_OnAppStateChanged, callback);
                _OnAppStateChanged = (RENRORIX.Contracts.OnAppStateChanged)Delegate.Combine(_OnAppStateChanged, callback);
            }
        }

        public void RemoveAppStateChangedListener(RENRORIX.Contracts.OnAppStateChanged callback)
        {
            if(callback != null)
            {
                _OnAppStateChanged = (RENRORIX.Contracts.OnAppStateChanged)Delegate.Remove(_OnAppStateChanged, callback);
            }
        }

        // Constructor
        public MainAppActivity() : base()
        {
            _DangerousPermissisions = new List<string>() {
                Manifest.Permission.ReadExternalStorage,
                Manifest.Permission.WriteExternalStorage
            };
        }
    }

    [BroadcastReceiver]
    [IntentFilter(new[] { "AndroidContentPlayerRestart" })]
    internal class RestartMessageReceiver : BroadcastReceiver
    {
        // Starts the activity on the restart broadcast only when none is marked created; NewTask
        // is needed because the start comes from a receiver's context, not an activity.
        public override void OnReceive(Context context, Intent intent)
        {
            if (!MainAppActivity.IsCreated)
            {
                var intentService = new Intent(context, typeof(MainAppActivity));
                intentService.AddFlags(ActivityFlags.NewTask);
                context.StartActivity(intentService);
            }
        }
    }

    [BroadcastReceiver]
    [IntentFilter(new[] { 
        Intent.ActionBootCompleted,
        Intent.ActionScreenOn,
        Intent.ActionUserPresent,
        "android.intent.action.QUICKBOOT_POWERON",
        "com.htc.intent.action.QUICKBOOT_POWERON" })]
    internal class BootCompletedBroadcastMessageReceiver : BroadcastReceiver
    {
        // Boot, screen-on, unlock and quick-boot events relaunch the app only when no activity is
        // marked created and either watchdog or kiosk mode is on.
        public override void OnReceive(Context context, Intent intent)
        {
            if(!MainAppActivity.IsCreated)
            {
                if(AppMain.IsWatchdogEnabled() || CommonShared.MiscUtilityFunctions.IsKioskModeEnabled())
                {
                    var intentService = new Intent(context, typeof(MainAppActivity));
                    intentService.AddFlags(ActivityFlags.NewTask);
                    context.StartActivity(intentService);
                }
            }
        }
    }

    [BroadcastReceiver]
    [IntentFilter(new[] { "WatchdogCheckRENRORIXApp" })]
    public class WatchdogNotificationReceiver : BroadcastReceiver
    {
        // The empty public constructor lets the system instantiate the receiver.
        public WatchdogNotificationReceiver()
        { }

        public override void OnReceive(Context context, Intent intent)
        {
            // Same relaunch as the restart receiver, triggered by the watchdog check broadcast.
            if (!MainAppActivity.IsCreated)
            {
                var intentService = new Intent(context, typeof(MainAppActivity));
                intentService.AddFlags(ActivityFlags.NewTask);
                context.StartActivity(intentService);
            }
        }
    }
}
