// Part of the Android stand-in: typed reads, string sets, Clear/Apply and change listeners of the file-kept
// shared preferences. A string set is kept as the lines of one string.
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.Preferences
{
    internal partial class FileSharedPreferences
    {
        private readonly List<ISharedPreferencesOnSharedPreferenceChangeListener> _Listeners =
            new List<ISharedPreferencesOnSharedPreferenceChangeListener>();

        public IDictionary<string, object> All
        {
            get { lock (_Values) return new Dictionary<string, object>(_Values); }
        }

        public bool Contains(string key)
        {
            lock (_Values) return _Values.ContainsKey(key);
        }

        public bool GetBoolean(string key, bool defValue)
        {
            return Get(key, defValue);
        }

        public float GetFloat(string key, float defValue)
        {
            return Get(key, defValue);
        }

        public int GetInt(string key, int defValue)
        {
            return Get(key, defValue);
        }

        public long GetLong(string key, long defValue)
        {
            return Get(key, defValue);
        }

        public ICollection<string> GetStringSet(string key, ICollection<string> defValues)
        {
            string lines = Get<string>(key, null);
            // An empty set reads back as one empty string, not as an empty set as on Android.
            return lines == null ? defValues : lines.Split('\n').ToList();
        }

        public void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener)
        {
            lock (_Listeners) _Listeners.Add(listener);
        }

        public void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener)
        {
            lock (_Listeners) _Listeners.Remove(listener);
        }

        /// <summary>A value stored under another type reads as the default.</summary>
        private T Get<T>(string key, T defValue)
        {
            lock (_Values)
            {
                object value;
                // Android throws ClassCastException here instead.
                return _Values.TryGetValue(key, out value) && value is T typed ? typed : defValue;
            }
        }

        /// <summary>Empties the store before the editor's removals and puts, then tells the listeners.</summary>
        private bool Commit(bool clear, List<string> removals, Dictionary<string, object> puts)
        {
            List<string> changed = removals.Concat(puts.Keys).Distinct().ToList();
            if (clear)
            {
                lock (_Values)
                {
                    changed = changed.Union(_Values.Keys).ToList();
                    _Values.Clear();
                }
            }
            bool result = Apply(removals, puts);
            ISharedPreferencesOnSharedPreferenceChangeListener[] listeners;
            lock (_Listeners) listeners = _Listeners.ToArray();
            foreach (string key in changed)
                foreach (var listener in listeners)
                    listener.OnSharedPreferenceChanged(this, key);
            return result;
        }

        internal partial class Editor
        {
            private bool _Clear;

            public void Apply()
            {
                // Writes at once, unlike Android, whose Apply writes in the background.
                Commit();
            }

            public ISharedPreferencesEditor Clear()
            {
                _Clear = true;
                return this;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value)
            {
                _Puts[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutFloat(string key, float value)
            {
                _Puts[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutInt(string key, int value)
            {
                _Puts[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutLong(string key, long value)
            {
                _Puts[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values)
            {
                _Puts[key] = string.Join("\n", values);
                return this;
            }
        }
    }
}
