// Stand-in for Android.Content.ISharedPreferences (typed reads, the whole map, change listeners),
// ISharedPreferencesEditor (typed puts, Clear, Apply) and ISharedPreferencesOnSharedPreferenceChangeListener.
using System.Collections.Generic;

namespace Android.Content
{
    public partial interface ISharedPreferences
    {
        IDictionary<string, object> All { get; }
        bool Contains(string key);
        bool GetBoolean(string key, bool defValue);
        float GetFloat(string key, float defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        ICollection<string> GetStringSet(string key, ICollection<string> defValues);
        void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
        void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
    }

    public partial interface ISharedPreferencesEditor
    {
        void Apply();
        ISharedPreferencesEditor Clear();
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values);
    }

    public partial interface ISharedPreferencesOnSharedPreferenceChangeListener
    {
        void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key);
    }
}
