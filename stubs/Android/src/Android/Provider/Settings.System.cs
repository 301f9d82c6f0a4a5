// Stands in for Android.Provider.Settings.System: the URI of the system settings (sound volumes among them).
namespace Android.Provider
{
    public partial class Settings
    {
        public partial class System : Java.Lang.Object
        {
            public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://settings/system");
        }
    }
}
