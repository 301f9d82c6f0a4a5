// Stand-in for Android.OS.Build.VERSION.Sdk: the API level as text.
namespace Android.OS
{
    public partial class Build
    {
        public partial class VERSION
        {
            public static string Sdk
            {
                get { return ((int)SdkInt).ToString(); }
            }
        }
    }
}
