// Stands in for Android.Gms.Common.GoogleApiAvailability and ConnectionResult: whether Google Play services can be
// used. Here the Firebase stand-in plays their part and is always present, so the check succeeds.
using Android.Content;

namespace Android.Gms.Common
{
    public partial class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
    }

    public partial class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public virtual int IsGooglePlayServicesAvailable(Context context)
        {
            return ConnectionResult.Success;
        }

        /// <summary>
        /// No error here can be resolved by the user (there is nothing to install or update).
        /// </summary>
        public virtual bool IsUserResolvableError(int errorCode)
        {
            return false;
        }

        public virtual string GetErrorString(int errorCode)
        {
            return errorCode == ConnectionResult.Success ? "SUCCESS" : "UNKNOWN_ERROR_CODE(" + errorCode + ")";
        }
    }
}
