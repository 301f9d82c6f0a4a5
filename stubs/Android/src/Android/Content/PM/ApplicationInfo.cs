// Stand-in for Android.Content.PM.ApplicationInfo.TargetSdkVersion: the app targets the level the desktop stands in for.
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
