// Stand-in for Android.Content.PM.ScreenOrientation and ApplicationInfo.
namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        Sensor = 4,
        ReverseLandscape = 8,
        ReversePortrait = 9,
    }

    public partial class ApplicationInfo : Java.Lang.Object
    {
        /// <summary>The file the app was started from.</summary>
        public string SourceDir
        {
            get
            {
                // SourceDir gives the entry assembly's path here, not an APK's.
                System.Reflection.Assembly entry = System.Reflection.Assembly.GetEntryAssembly();
                return entry != null ? entry.Location : System.AppContext.BaseDirectory;
            }
        }
    }
}
