// Stand-in for Android.Content.Context: the members the engine library calls (service names, resources, the
// content resolver and the application info).
namespace Android.Content
{
    public partial class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string DownloadService = "download";

        private static readonly Android.Content.Res.Resources _Resources = new Android.Content.Res.Resources();
        private static readonly ContentResolver _ContentResolver = new ContentResolver();

        public virtual Android.Content.Res.Resources Resources
        {
            get { return _Resources; }
        }

        public virtual ContentResolver ContentResolver
        {
            get { return _ContentResolver; }
        }

        /// <summary>
        /// Each read gives a new ApplicationInfo in this stub, whereas Android returns the
        /// package's own ApplicationInfo object.
        /// </summary>
        public virtual Android.Content.PM.ApplicationInfo ApplicationInfo
        {
            get { return new Android.Content.PM.ApplicationInfo(); }
        }
    }

    public partial class ContentResolver : Java.Lang.Object
    {
    }
}
