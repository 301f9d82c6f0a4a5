// Stands in for Android.Gms.Common.ConnectionResult: why a Play services client failed to connect.
namespace Android.Gms.Common
{
    public partial class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;

        public ConnectionResult(int errorCode)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }

        public override string ToString()
        {
            return "ConnectionResult{statusCode=" + ErrorCode + "}";
        }
    }
}
