using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Java.Util;

namespace RENRORIXApp
{
    [Service(Exported = true)]
    [IntentFilter(new String[] { "ContentPlayer.WatchdogService" }, Priority = 1000)]
    // used to restart service in the event our service is killed
    public class WatchdogService : IntentService
    {
        IBinder binder;
        public const string WatchdogCheckAction = "WatchdogCheckRENRORIXApp";
        public const string WatchdogDisableAction = "WatchdogDisableRENRORIXApp";


        static WatchdogService _Instance;
        public static WatchdogService Instance
        {
            get
            {
                return _Instance;
            }
        }

        public bool WatchdogEnabled
        {
            get
            {
                return WatchdogEnable;
            }
        }

        private readonly object _WatchdogLock = new Object();

        private Intent _WatchdogServiceIntent = new Intent("ContentPlayer.WatchdogService");

        public WatchdogService()
        {
            CommonShared.MiscUtilityFunctions.WatchdogDisableActionString = WatchdogDisableAction;
            CommonShared.MiscUtilityFunctions.WatchdogExists = true;

        }

        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            base.OnStartCommand(intent, flags, startId);
            // Instance stays null until the first start command arrives, so callers must check it
            // before use.
            _Instance = this;

            // Sticky asks the system to recreate the service after it is killed, which is what
            // keeps the watchdog alive.
            return StartCommandResult.Sticky;
        }

        // IntentService runs this on a worker thread, one intent at a time.
        protected override void OnHandleIntent(Intent intent)
        {
            Intent Checkintent = new Intent(WatchdogCheckAction);

            // When disabled, nothing is broadcast and no alarm is re-armed, so the periodic cycle
            // stops here.
            if (WatchdogEnable)
            {
                // Ordered delivery hands the check to receivers one at a time, in priority order.
                this.SendOrderedBroadcast(Checkintent, null);

                ScheduleWatchdogUpdates();
            }
        }

        public void EnableWatchdog()
        {
            try
            {
                lock (_WatchdogLock)
                {
                    if (!WatchdogEnabled)
                    {
                        ScheduleWatchdogUpdates();
                    }
                    WatchdogEnable = true;
                }
            }
            catch (Exception)
            {
            }


        }

        public bool IsAlarmSet()
        {
            // NoCreate only looks up an existing matching PendingIntent and returns null instead
            // of creating one.
            return PendingIntent.GetBroadcast(this, 0, _WatchdogServiceIntent, PendingIntentFlags.NoCreate) != null;

        }


        public void ScheduleWatchdogUpdates()
        {

            if (!IsAlarmSet())
            {


                AlarmManager Am = (AlarmManager)GetSystemService(Context.AlarmService);

                // CancelCurrent cancels any existing matching PendingIntent before creating the
                // new one.
                PendingIntent Pi = PendingIntent.GetService(this, 0, _WatchdogServiceIntent, PendingIntentFlags.CancelCurrent);

                PendingIntent Pi2 = PendingIntent.GetService(this, 0, _WatchdogServiceIntent, PendingIntentFlags.CancelCurrent);

                Am.Set(AlarmType.Rtc, System.DateTime.Now.Millisecond + 2000, Pi);

                Calendar C1 = Calendar.Instance;

                // Rtc uses wall-clock time and does not wake the device; this fires two seconds
                // from now.
                Am.Set(AlarmType.Rtc, C1.TimeInMillis + 2000, Pi2);



                WatchdogEnable = true;

            }
            else
            {
                Console.WriteLine("Watchdog alarm already set");
            }


        }

        public void DisableWatchdog()
        {
            try
            {
                lock (_WatchdogLock)
                {
                    if (WatchdogEnabled)
                    {
                        WatchdogEnable = false;

                        AlarmManager AM = (AlarmManager)GetSystemService(Context.AlarmService);

                        if (AM != null)
                        {
                            // Request code 0 and the same intent are needed so this matches the
                            // PendingIntent the alarm was set with.
                            PendingIntent P = PendingIntent.GetService(this, 0, _WatchdogServiceIntent, PendingIntentFlags.CancelCurrent);

                            if (P != null)
                            {
                                AM.Cancel(P);
                            }
                        }
                    }

                }
            }
            catch (Exception)
            {
            }


        }

        public override IBinder OnBind(Intent intent)
        {
            // Bound clients get a direct reference to this instance so they can call
            // EnableWatchdog and DisableWatchdog.
            binder = new WatchdogServiceBinder(this);
            return binder;
        }

        // Static, so it is shared by every instance, and it starts true, so the watchdog runs from
        // the first intent.
        public static Boolean WatchdogEnable = true;

    }

    public class WatchdogServiceBinder : Binder
    {
        WatchdogService service;

        public WatchdogServiceBinder(WatchdogService service)
        {
            this.service = service;
        }

        public WatchdogService GetWatchdogService()
        {
            return service;
        }
    }
}
