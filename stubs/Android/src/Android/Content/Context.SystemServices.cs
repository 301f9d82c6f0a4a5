// Stands in for Android.Content.Context: permissions, system services, package name and broadcasts.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using Android.App;

namespace Android.Content
{
    public partial class Context
    {
        public const string AlarmService = "alarm";
        public const string WifiService = "wifi";

        private static readonly ConcurrentDictionary<string, Java.Lang.Object> _SystemServices =
            new ConcurrentDictionary<string, Java.Lang.Object>();

        public virtual Context ApplicationContext => Application.Context;

        /// <summary>
        /// The app's package name: the name of the program that was started.
        /// </summary>
        public virtual string PackageName => Assembly.GetEntryAssembly()?.GetName().Name ?? string.Empty;

        /// <summary>
        /// Every permission is granted on this machine, except those named in $DENIED_PERMISSIONS
        /// (full names such as android.permission.ACCESS_FINE_LOCATION, separated by commas).
        /// </summary>
        public virtual Android.Content.PM.Permission CheckCallingOrSelfPermission(string permission)
        {
            string denied = System.Environment.GetEnvironmentVariable("DENIED_PERMISSIONS") ?? string.Empty;
            return denied.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Contains(permission)
                ? Android.Content.PM.Permission.Denied : Android.Content.PM.Permission.Granted;
        }

        /// <summary>
        /// One shared instance per service name, taken from the class marked with that name; null
        /// for an unknown name.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            return _SystemServices.GetOrAdd(name, key =>
            {
                Type type = typeof(Context).Assembly.GetTypes().FirstOrDefault(t =>
                    t.GetCustomAttributes<SystemServiceAttribute>().Any(a => a.Name == key));
                return type == null ? null : (Java.Lang.Object)Activator.CreateInstance(type, true);
            });
        }

        public virtual void SendBroadcast(Intent intent)
        {
            DeliverBroadcast(intent);
        }

        /// <summary>
        /// Receivers are called one after another, in the calling thread.
        /// </summary>
        public virtual void SendOrderedBroadcast(Intent intent, string receiverPermission)
        {
            DeliverBroadcast(intent);
        }

        /// <summary>
        /// A broadcast goes to every receiver class whose IntentFilter lists the intent's action,
        /// a new receiver object each time, as for receivers declared in the app manifest.
        /// </summary>
        private void DeliverBroadcast(Intent intent)
        {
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

                foreach (Type type in types)
                {
                    if (type.IsAbstract || !typeof(BroadcastReceiver).IsAssignableFrom(type))
                    {
                        continue;
                    }

                    if (type.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions != null && f.Actions.Contains(intent.Action)))
                    {
                        Console.WriteLine("[Broadcast] {0} to {1}", intent.Action, type.FullName);
                        var receiver = (BroadcastReceiver)Activator.CreateInstance(type, true);
                        receiver.OnReceive(this, intent);
                    }
                }
            }
        }
    }
}
