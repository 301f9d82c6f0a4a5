// Stands in for Android.Gms.Security.ProviderInstaller (Google Play services): brings the security provider for
// network calls up to date. On the desktop the runtime's own TLS stack is used, which the system keeps current.
namespace Android.Gms.Security
{
    public static partial class ProviderInstaller
    {
        public static void InstallIfNeeded(Android.Content.Context context)
        {
        }
    }
}
