// Stands in for Android.Content.Context: the system service names the app uses, starting and stopping services
// (one running instance per service class, found by class or by the action of its intent filter) and starting
// activities (written to the console; the desktop has no other apps to hand an intent to; a start of the app's own
// activity is kept for the launcher until the activity is created).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;

namespace Android.Content
{
    public partial class Context
    {
        public const string ActivityService = "activity";
        public const string DevicePolicyService = "device_policy";
        public const string NotificationService = "notification";

        private static readonly Dictionary<Type, Service> _RunningServices = new Dictionary<Type, Service>();
        private static int _StartId;

        /// <summary>
        /// Creates the service on its first start and passes it the intent; null when no service
        /// class answers the intent.
        /// </summary>
        public virtual ComponentName StartService(Intent service)
        {
            Type type = FindServiceType(service);
            if (type == null)
            {
                return null;
            }

            Service instance;
            lock (_RunningServices)
            {
                if (!_RunningServices.TryGetValue(type, out instance))
                {
                    instance = (Service)Activator.CreateInstance(type, true);
                    _RunningServices[type] = instance;
                    instance.OnCreate();
                }
            }
            instance.OnStartCommand(service, 0, System.Threading.Interlocked.Increment(ref _StartId));
            return new ComponentName(PackageName, type.FullName);
        }

        /// <summary>
        /// True when a running service was stopped.
        /// </summary>
        public virtual bool StopService(Intent name)
        {
            Type type = FindServiceType(name);
            Service instance = null;
            lock (_RunningServices)
            {
                if (type != null && _RunningServices.TryGetValue(type, out instance))
                {
                    _RunningServices.Remove(type);
                }
            }
            instance?.OnDestroy();
            return instance != null;
        }

        /// <summary>
        /// Set when the app asks for one of its activities, until the activity is created.
        /// </summary>
        internal static bool ActivityStartAsked { get; set; }

        public virtual void StartActivity(Intent intent)
        {
            Console.WriteLine("[Activity] start {0}", intent);
            if (intent.ComponentType != null && typeof(Activity).IsAssignableFrom(intent.ComponentType))
            {
                ActivityStartAsked = true;
            }
        }

        private static Type FindServiceType(Intent intent)
        {
            if (intent.ComponentType != null)
            {
                return intent.ComponentType;
            }

            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }

                Type match = types.FirstOrDefault(t => !t.IsAbstract && typeof(Service).IsAssignableFrom(t)
                    && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions != null && f.Actions.Contains(intent.Action)));
                if (match != null)
                {
                    return match;
                }
            }
            return null;
        }
    }
}
