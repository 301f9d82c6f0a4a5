// Stands in for Firebase.Iid (Firebase instance ids): the registration token of the app. Without a Firebase
// server there is no token.
namespace Firebase.Iid
{
    public partial class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        public string Token => null;
    }

    public abstract partial class FirebaseInstanceIdService : Android.App.Service
    {
        public virtual void OnTokenRefresh()
        {
        }

        public override Android.OS.IBinder OnBind(Android.Content.Intent intent)
        {
            return null;
        }
    }
}
