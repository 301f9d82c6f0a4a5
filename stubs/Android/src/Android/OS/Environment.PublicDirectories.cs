// Stand-in for Android.OS.Environment: the public folders of the shared storage.
namespace Android.OS
{
    public partial class Environment
    {
        public const string DirectoryDownloads = "Download";

        /// <summary>A folder of the given type under the shared storage.</summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            return new Java.IO.File(System.IO.Path.Combine(ExternalStorageDirectory.AbsolutePath, type));
        }
    }
}
