// Stands in for Firebase.Iid.FirebaseInstanceId and FirebaseInstanceIdService: the registration token of this app
// instance. The token is made once and kept in the file "token" of the app's Firebase folder (a folder per package
// under the user's application data folder). A new token is announced to the app's instance-id service, as Firebase
// does after it registers, and once the app has a token, messages are delivered to it (see FirebaseMessaging).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace Firebase.Iid
{
    public partial class FirebaseInstanceId : Java.Lang.Object
    {
        public const string TokenRefreshAction = "com.google.firebase.INSTANCE_ID_EVENT";

        private static readonly object _Lock = new object();
        private static FirebaseInstanceId _Instance;
        private string _Token;

        public static FirebaseInstanceId Instance
        {
            get
            {
                lock (_Lock)
                {
                    return _Instance ??= new FirebaseInstanceId();
                }
            }
        }

        private static string _Folder;

        /// <summary>
        /// Found once, as an app's files folder stays where it is while the app runs.
        /// </summary>
        internal static string Folder => _Folder ??= Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData, System.Environment.SpecialFolderOption.Create), "firebase",
            Application.Context.PackageName);

        public string Token
        {
            get
            {
                bool created = false;
                lock (_Lock)
                {
                    if (_Token == null)
                    {
                        string path = Path.Combine(Folder, "token");
                        _Token = File.Exists(path) ? File.ReadAllText(path).Trim() : string.Empty;
                        if (_Token.Length == 0)
                        {
                            _Token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
                            Directory.CreateDirectory(Folder);
                            File.WriteAllText(path, _Token);
                            created = true;
                        }
                    }
                }

                Firebase.Messaging.FirebaseMessaging.Instance.StartDelivery();
                if (created)
                {
                    // Announced on another thread, after the caller has its token.
                    Task.Run(() =>
                    {
                        try
                        {
                            Application.Context.StartService(new Intent(TokenRefreshAction));
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("[Firebase] token refresh not delivered: {0}", e.GetBaseException().Message);
                        }
                    });
                }
                return _Token;
            }
        }
    }

    public partial class FirebaseInstanceIdService : Service
    {
        /// <summary>
        /// Firebase starts this service when the token changes.
        /// </summary>
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            OnTokenRefresh();
            return StartCommandResult.NotSticky;
        }

        public virtual void OnTokenRefresh()
        {
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }
    }
}
