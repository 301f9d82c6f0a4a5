// Stands in for Android.Preferences.PreferenceManager: gives the app's default shared preferences.
using Android.Content;

namespace Android.Preferences
{
    public partial class PreferenceManager
    {
        /// <summary>
        /// The default preferences of the package, one shared object per package.
        /// </summary>
        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            return FileSharedPreferences.Get(context.PackageName + "_preferences");
        }
    }
}
