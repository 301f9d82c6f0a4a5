// Stands in for Android.Gms.Common.Apis.GoogleApiClient and Api: a client of Play services. The services are part of
// this stand-in, so connecting always succeeds; as on a device, OnConnected comes later on another thread.
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.OS;

namespace Android.Gms.Common.Apis
{
    public partial class Api : Java.Lang.Object
    {
        public Api(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public partial class GoogleApiClient : Java.Lang.Object
    {
        public partial interface IConnectionCallbacks
        {
            void OnConnected(Bundle connectionHint);

            void OnConnectionSuspended(int cause);
        }

        public partial interface IOnConnectionFailedListener
        {
            void OnConnectionFailed(ConnectionResult result);
        }

        public partial class Builder : Java.Lang.Object
        {
            private readonly GoogleApiClient _Client = new GoogleApiClient();

            public Builder(Context context)
            {
            }

            public Builder AddConnectionCallbacks(IConnectionCallbacks listener)
            {
                _Client._ConnectionCallbacks.Add(listener);
                return this;
            }

            public Builder AddOnConnectionFailedListener(IOnConnectionFailedListener listener)
            {
                _Client._FailedListeners.Add(listener);
                return this;
            }

            public Builder AddApi(Api api)
            {
                _Client._Apis.Add(api);
                return this;
            }

            /// <summary>
            /// Unlike Android, which throws when no API was added, this builds with none.
            /// </summary>
            public GoogleApiClient Build()
            {
                return _Client;
            }
        }

        private readonly object _Lock = new object();
        private readonly List<IConnectionCallbacks> _ConnectionCallbacks = new List<IConnectionCallbacks>();
        private readonly List<IOnConnectionFailedListener> _FailedListeners = new List<IOnConnectionFailedListener>();
        private readonly List<Api> _Apis = new List<Api>();
        private bool _Connecting;

        public bool IsConnected { get; private set; }

        /// <summary>
        /// Does nothing while connected or connecting; a Disconnect before the connection completes
        /// cancels it.
        /// </summary>
        public void Connect()
        {
            lock (_Lock)
            {
                if (IsConnected || _Connecting)
                {
                    return;
                }
                _Connecting = true;
            }

            // Callbacks run on a pool thread here; on Android they arrive on the builder's looper,
            // by default the main one.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                lock (_Lock)
                {
                    if (!_Connecting)
                    {
                        return;
                    }
                    _Connecting = false;
                    IsConnected = true;
                }
                foreach (var callback in _ConnectionCallbacks.ToArray())
                {
                    callback.OnConnected(null);
                }
            });
        }

        public void Disconnect()
        {
            lock (_Lock)
            {
                _Connecting = false;
                IsConnected = false;
            }
        }
    }
}
