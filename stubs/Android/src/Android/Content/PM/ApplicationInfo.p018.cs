// Stands in for Android.Content.PM.ApplicationInfo: the API level the app targets, the level of this device.
namespace Android.Content.PM
{
    public partial class ApplicationInfo
    {
        public int TargetSdkVersion
        {
            get { return (int)Android.OS.Build.VERSION.SdkInt; }
        }
    }
}
