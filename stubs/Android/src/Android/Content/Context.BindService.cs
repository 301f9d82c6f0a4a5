// Stands in for Android.Content.Context: the location service name and binding to a service of the app (created on
// the first bind when it is not running, connected at once, as the desktop has no separate service process).
using System;
using Android.App;

namespace Android.Content
{
    public partial class Context
    {
        public const string LocationService = "location";

        /// <summary>
        /// False when no service class answers the intent, or it is not running and AutoCreate is not set.
        /// </summary>
        public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags)
        {
            Type type = FindServiceType(service);
            if (type == null)
            {
                return false;
            }

            Service instance;
            lock (_RunningServices)
            {
                if (!_RunningServices.TryGetValue(type, out instance))
                {
                    if ((flags & Bind.AutoCreate) == 0)
                    {
                        return false;
                    }
                    instance = (Service)Activator.CreateInstance(type, true);
                    _RunningServices[type] = instance;
                    instance.OnCreate();
                }
            }
            conn.OnServiceConnected(new ComponentName(PackageName, type.FullName), instance.OnBind(service));
            return true;
        }

        /// <summary>
        /// The connection gets no further calls; the service keeps running, as it may be started or bound
        /// elsewhere.
        /// </summary>
        public virtual void UnbindService(IServiceConnection conn)
        {
        }
    }
}
