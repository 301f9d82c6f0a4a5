// Stands in for Android.Manifest: the names of the permissions an app asks for.
namespace Android
{
    public partial class Manifest
    {
        public static partial class Permission
        {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}
