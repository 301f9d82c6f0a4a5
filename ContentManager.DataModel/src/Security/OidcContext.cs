/*
 * Holds the signed-in OIDC user and hands out the current context, either from a process-wide
 * instance or from a retriever callback. Create(user) builds the shared instance once, using
 * double-checked locking, and returns that same instance on later calls whatever user is passed.
 * Create(retriever, user) builds a new unshared context and installs the retriever only if none is
 * set yet. Instance prefers the retriever whenever one is installed.
 */
using System;
using ContentManager.Util;

namespace ContentManager.DataModel.Security
{
    public sealed class OidcContext
    {
        private OidcContext(OidcUser user)
        {
            User = user;
        }

        public static OidcContext Create(Func<OidcContext> instanceRetriever, OidcUser user)
        {
            OidcContext instance = new OidcContext(user);
            SetInstanceRetriever(instanceRetriever, false);
            return instance;
        }

        public static OidcContext Create(OidcUser user)
        {
            if (_instance == null)
            {
                lock (_syncRoot)
                {
                    if (_instance == null)
                    {
                        _instance = new OidcContext(user);
                    }
                }
            }
            // Later calls return the first instance even when given a different user, until
            // Destroy clears it.
            return _instance;
        }

        public static void Destroy()
        {
            if (_instance != null)
            {
                lock (_syncRoot)
                {
                    // Only the shared instance is cleared; an installed retriever stays and still
                    // takes precedence in Instance.
                    _instance = null;
                }
            }
        }

        public static OidcContext Instance
        {
            get
            {
                var instance = _instance;
                if (InstanceRetriever != null)
                {
                    instance = InstanceRetriever();
                }
                return instance;
            }
        }

        public string AccessToken
        {
            get {
                var user = User;
                if (user != null)
                {
                    // Handlers run before the token is read, so a token changed on the user during
                    // the event is the one returned; the event is raised with a null sender.
                    OnAccessTokenCheckRequested(new FieldEventArgs<OidcUser>(user));
                }
                return user?.AccessToken;
            }
        }

        public OidcUser User { get; }

        public event EventHandler<FieldEventArgs<OidcUser>> AccessTokenCheckRequested;

        private void OnAccessTokenCheckRequested(FieldEventArgs<OidcUser> args)
        {
            AccessTokenCheckRequested?.Invoke(null, args);
        }

        private static Func<OidcContext> InstanceRetriever { get; set; }

        private static void SetInstanceRetriever(Func<OidcContext> instanceRetriever, bool overwrite)
        {
            // Create passes overwrite as false, so the first retriever installed stays for the
            // life of the process.
            if (overwrite || InstanceRetriever == null)
            {
                lock (_syncRoot)
                {
                    InstanceRetriever = instanceRetriever;
                }
            }
        }

        private static object _syncRoot = new Object();
        private static volatile OidcContext _instance;
    }
}
