// Stands in for Android.Gms.Common.GoogleApiAvailability and ConnectionResult (Google Play services): whether
// the services are on the device. This machine has no Google Play services, so they are reported missing.
namespace Android.Gms.Common
{
    public partial class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
    }

    public partial class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Android.Content.Context context)
        {
            return ConnectionResult.ServiceMissing;
        }

        /// <summary>
        /// Missing services can be installed by the user.
        /// </summary>
        public bool IsUserResolvableError(int errorCode)
        {
            return errorCode == ConnectionResult.ServiceMissing;
        }

        public string GetErrorString(int errorCode)
        {
            return errorCode == ConnectionResult.Success ? "SUCCESS" : errorCode == ConnectionResult.ServiceMissing ? "SERVICE_MISSING" : "UNKNOWN_ERROR_CODE(" + errorCode + ")";
        }
    }
}
