using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using CloudMessaging;
using Contracts.Notifications;
using Firebase.Iid;
using Firebase.Messaging;
using RENRORIX.Contracts;
using RENRORIX.Contracts.Notifications;
using RENRORIX.Tests.RENRORIXScriptEngineLibTests;
using Xunit;

namespace RENRORIX.Tests.PushNotificationPluginAndroidTests
{
    // The host activity as far as the registration service uses it: the services it is given.
    public class PushActivity : Microsoft.Xna.Framework.AndroidGameActivity, IRenrorixActivity
    {
        /// <summary>
        /// The registration service puts itself in this dictionary, and the tests poll it to find
        /// the service.
        /// </summary>
        public readonly Dictionary<Type, object> Services = new Dictionary<Type, object>();

        /// <summary>
        /// Assigning by type replaces any earlier entry, so a service that registers again becomes
        /// the one the tests read.
        /// </summary>
        public void AddService(Type type, object obj) => Services[type] = obj;
        public object GetService(string serviceName) => null;
        public int GetAppVersionNumber() => 1;
        public Context GetApplicationContext() => ApplicationContext;
        public Stream GetInternalExpansionFile() => null;
        public void DisableWatchdog() { }
        public void EnableWatchdog() { }
        public Dictionary<string, int> GetAppResources() => new Dictionary<string, int>();
        public void RequestDangerousPermissionsMidRun(List<string> permissions, Action<string[], Permission[]> callback) { }
        /// <summary>
        /// Reports every permission as granted and leaves nothing ungranted.
        /// </summary>
        public bool DangerousPermissionsGranted(List<string> desired, out List<string> ungranted)
        {
            ungranted = new List<string>();
            return true;
        }
        public void AddAppStateChangedListener(OnAppStateChanged callback) { }
        public void RemoveAppStateChangedListener(OnAppStateChanged callback) { }
        public AppState LastAppState => AppState.Resumed;
        public bool IsAppInForeground => true;
    }

    // With the other tests that set the game's activity, as the registration service finds its host there.
    [Collection("Graphics")]
    public class PushNotificationTests
    {
        /// <summary>
        /// Starts the service through the application context and waits up to 5 seconds each for it
        /// to register and to report IsRunning. A timeout fails the test here, so the method never
        /// returns a service that is not running.
        /// </summary>
        private static IPNRegistrationService StartRegistration(PushActivity activity)
        {
            Application.Context.StartService(new Intent(activity, typeof(FCMRegistrationService)));
            // A service already running registers itself again once it handles the intent.
            Assert.True(SpinWait.SpinUntil(() => activity.Services.ContainsKey(typeof(IPNRegistrationService)), 5000));
            var service = (IPNRegistrationService)activity.Services[typeof(IPNRegistrationService)];
            Assert.True(SpinWait.SpinUntil(() => service.IsRunning, 5000));
            return service;
        }

        [Fact]
        public void RegistrationTakesTheTokenAndSubscribesEachTopicOnce()
        {
            var activity = new PushActivity();
            IPNRegistrationService service = StartRegistration(activity);
            // The service must hold the token Firebase gives this installation.
            Assert.Equal(FirebaseInstanceId.Instance.Token, service.LastRegistrationToken);

            // Topics are lower-cased and lose their "topics/" prefix before they are compared.
            service.Subscribe(new List<string> { "/topics/News", "news", "topics/Sport" });
            // "/topics/News" and "news" become one topic, so the list holds each topic once, in
            // the order of first appearance.
            Assert.Equal(new[] { "news", "sport" }, service.Subscriptions);
            // "weather" was never subscribed, and unsubscribing it must leave the other topics as
            // they are.
            service.UnSubscribe(new List<string> { "NEWS", "weather" });
            Assert.Equal(new[] { "sport" }, service.Subscriptions);

            // A stopped service forgets its topics; a restart registers a running one again.
            service.PNStopService();
            Assert.False(service.IsRunning);
            Assert.Empty(service.Subscriptions);
            service.PNRestartService();
            // The service is looked up again because the restart may register a different object.
            var restarted = (IPNRegistrationService)activity.Services[typeof(IPNRegistrationService)];
            Assert.True(SpinWait.SpinUntil(() => restarted.IsRunning, 5000));
        }

        [Fact]
        public void OnlyMessagesToASubscribedTopicAreShown()
        {
            var shown = new List<string>();
            // The fake records each notification's title and reports it as shown. The list is
            // locked because the callback and the polling below may run on different threads.
            FCMService.SetNotificationService(Fake.Of<IFWINotificationService>((m, a) =>
            {
                lock (shown) shown.Add(((FCMNotification)a[0]).Title);
                return true;
            }));
            IPNRegistrationService service = null;
            try
            {
                service = StartRegistration(new PushActivity());
                service.Subscribe(new List<string> { "/topics/Offers" });
                // Messages are picked up as JSON files from the inbox under the application data
                // folder, in a subfolder named after the package.
                string inbox = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData,
                    System.Environment.SpecialFolderOption.Create), "firebase", Application.Context.PackageName, "inbox");
                Directory.CreateDirectory(inbox);
                // Read in name order, so the dropped message is handled before the shown one.
                File.WriteAllText(Path.Combine(inbox, "1.json"), "{\"to\": \"/topics/traffic\", \"notification\": {\"title\": \"Jam\"}}");
                File.WriteAllText(Path.Combine(inbox, "2.json"), "{\"to\": \"/topics/offers\", \"notification\": {\"title\": \"Sale\"}}");
                // Only the first shown message is waited for. Since 1.json is handled first, a
                // shown "Jam" would already be in the list when "Sale" arrives.
                Assert.True(SpinWait.SpinUntil(() => { lock (shown) return shown.Count > 0; }, 5000));
                Assert.Equal(new[] { "Sale" }, shown);
            }
            finally
            {
                // The registration service keeps running for the other tests, which expect no topic of this one.
                service?.UnSubscribe(new List<string> { "/topics/Offers" });
                // Clears the fake so that later tests do not report through it.
                FCMService.SetNotificationService(null);
            }
        }

        [Fact]
        public void ReceivedMessageIsShownThroughTheNotificationService()
        {
            FCMNotification shown = null;
            // The fake keeps the last notification and reports it as shown once one arrives.
            FCMService.SetNotificationService(Fake.Of<IFWINotificationService>((m, a) => (shown = (FCMNotification)a[0]) != null));
            var extras = new Bundle();
            // Keys under "gcm.notification." become the title and body; any other key, such as
            // "offer", ends up in Data.
            extras.Put("from", "/topics/news");
            extras.Put("gcm.notification.title", "Sale");
            extras.Put("gcm.notification.body", "Half price");
            extras.Put("offer", "42");
            try
            {
                // The handler is called directly, with no running service.
                new FCMService().OnMessageReceived(new RemoteMessage(extras));
            }
            finally
            {
                FCMService.SetNotificationService(null);
            }

            // The checks follow the finally block, so the notification service is reset even when
            // the handler throws.
            Assert.Equal("/topics/news", shown.From);
            Assert.Equal("Sale", shown.Title);
            Assert.Equal("Half price", shown.Body);
            Assert.Equal("42", shown.Data["offer"]);
        }
    }
}
