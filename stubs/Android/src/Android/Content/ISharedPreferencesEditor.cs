// Stands in for Android.Content.ISharedPreferencesEditor: a batch of changes applied by Commit.
namespace Android.Content
{
    public partial interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor Remove(string key);

        bool Commit();
    }
}
