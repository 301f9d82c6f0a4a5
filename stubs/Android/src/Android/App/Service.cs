// Stands in for Android.App.Service and IntentService: app components that run without a window. Context.StartService
// creates one instance per service class and passes it each start request; an IntentService handles its intents one
// after another on a worker thread of its own.
using System.Collections.Concurrent;
using System.Threading;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1,
        RedeliverIntent = 3,
    }

    [System.Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2,
    }

    public abstract partial class Service : Context
    {
        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy()
        {
        }

        public void StopSelf()
        {
            StopService(new Intent(this, GetType()));
        }
    }

    public abstract partial class IntentService : Service
    {
        private readonly BlockingCollection<Intent> _Intents = new BlockingCollection<Intent>();
        private readonly string _Name;
        private Thread _Worker;

        protected IntentService(string name)
        {
            _Name = name;
        }

        protected IntentService() : this(null)
        {
        }

        protected abstract void OnHandleIntent(Intent intent);

        /// <summary>
        /// Queues the intent for the worker thread, which is started with the first one.
        /// </summary>
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            lock (_Intents)
            {
                if (_Worker == null)
                {
                    _Worker = new Thread(HandleIntents) { IsBackground = true, Name = "IntentService[" + (_Name ?? GetType().Name) + "]" };
                    _Worker.Start();
                }
            }
            _Intents.Add(intent);
            return StartCommandResult.NotSticky;
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override void OnDestroy()
        {
            _Intents.CompleteAdding();
        }

        private void HandleIntents()
        {
            foreach (Intent intent in _Intents.GetConsumingEnumerable())
            {
                OnHandleIntent(intent);
            }
        }
    }
}
