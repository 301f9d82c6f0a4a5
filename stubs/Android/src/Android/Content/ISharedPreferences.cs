// Stands in for Android.Content.ISharedPreferences: the app's persistent key/value settings.
namespace Android.Content
{
    public partial interface ISharedPreferences
    {
        string GetString(string key, string defValue);

        ISharedPreferencesEditor Edit();
    }
}
