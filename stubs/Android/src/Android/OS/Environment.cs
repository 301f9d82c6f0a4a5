// Stands in for Android.OS.Environment: where the shared (external) storage is.
namespace Android.OS
{
    public partial class Environment
    {
        /// <summary>
        /// The folder named by EXTERNAL_STORAGE (the variable Android sets), else the user's home
        /// folder.
        /// </summary>
        public static Java.IO.File ExternalStorageDirectory =>
            new Java.IO.File(System.Environment.GetEnvironmentVariable("EXTERNAL_STORAGE")
                             ?? System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile));
    }
}
