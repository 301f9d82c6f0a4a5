/*
 * Wraps Android shared preferences so that reads and edits find a key whatever its casing. A map
 * from each upper-cased key to its stored key is built when the wrapper is constructed and rebuilt
 * by PreferenceChangeWatcher on every change notification. Each getter translates the caller's key
 * through this map and returns defValue without touching the store when no stored key matches.
 * Edit hands back a PreferencesEditorWrapper that translates keys the same way on writes, so an
 * existing key is overwritten under its stored casing instead of gaining a second entry cased
 * differently. Listener registration and All pass straight through to the wrapped preferences.
 */
using Android.Content;
using Java.Lang;
using System;
using System.Collections.Generic;

namespace Common.DataManagement
{
    /// <summary>
    /// Makes preference keys case-insensitive by mapping the upper-cased key to the stored key.
    /// </summary>
    public class SharedPreferencesWrapper : Java.Lang.Object, ISharedPreferences
    {
        /// <summary>
        /// The wrapped store; every read and write reaches it under the stored casing of the key.
        /// </summary>
        ISharedPreferences _Preferences;
        /// <summary>
        /// Maps each upper-cased key to its stored key. A rebuild builds a new dictionary and swaps
        /// it in, so a lookup already running keeps using the previous complete map.
        /// </summary>
        IDictionary<string, string> _LookupDictionary;
        /// <summary>
        /// Registered in the constructor and unregistered in Dispose; nulling it makes any later
        /// Dispose skip unregistering.
        /// </summary>
        PreferenceChangeWatcher _Watcher;

        public SharedPreferencesWrapper(ISharedPreferences p)
        {
            _Preferences = p;
            _Watcher = new PreferenceChangeWatcher();
            _Watcher.SetSysVarPrefs(this);
            // The map must exist before any listener fires, so it is built before registering.
            ResetLookupDictionary();
            _Preferences.RegisterOnSharedPreferenceChangeListener(_Watcher);
        }

        /// <summary>
        /// The finalizer unregisters the listener; the watcher holds only a weak reference, so it
        /// does not keep this wrapper alive.
        /// </summary>
        ~SharedPreferencesWrapper()
        {
            this.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (_Watcher != null)
            {
                _Preferences?.UnregisterOnSharedPreferenceChangeListener(_Watcher);
                _Watcher = null;
            }
            _Preferences = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Contains only sees keys present at the last map rebuild.
        /// </summary>
        public bool Contains(string key)
        {
            // Example: with a stored key "Volume", both Contains("VOLUME") and Contains("volume")
            // map to "Volume" and return true.
            return !string.IsNullOrEmpty(GetLookupString(key));
        }
        public ISharedPreferencesEditor Edit()
        {
            // The raw editor writes to the same store; wrapping it makes Put and Remove use the
            // stored casing of existing keys.
            return new PreferencesEditorWrapper(this, _Preferences.Edit());
        }
        public bool GetBoolean(string key, bool defValue)
        {
            bool returnValue = defValue;
            // Every getter follows this pattern: translate the key, then read only when a stored
            // key was found, otherwise keep defValue.
            string lookupString = GetLookupString(key);
            if (!string.IsNullOrEmpty(lookupString))
            {
                returnValue = _Preferences.GetBoolean(lookupString, defValue);
            }
            return returnValue;
        }
        public float GetFloat(string key, float defValue)
        {
            float returnValue = defValue;
            string lookupString = GetLookupString(key);
            if (!string.IsNullOrEmpty(lookupString))
            {
                returnValue = _Preferences.GetFloat(lookupString, defValue);
            }
            return returnValue;
        }
        public int GetInt(string key, int defValue)
        {
            int returnValue = defValue;
            string lookupString = GetLookupString(key);
            if (!string.IsNullOrEmpty(lookupString))
            {
                returnValue = _Preferences.GetInt(lookupString, defValue);
            }
            return returnValue;
        }
        public long GetLong(string key, long defValue)
        {
            long returnValue = defValue;
            string lookupString = GetLookupString(key);
            if (!string.IsNullOrEmpty(lookupString))
            {
                returnValue = _Preferences.GetLong(lookupString, defValue);
            }
            return returnValue;
        }
        /// <summary>
        /// Any exception from the underlying read, such as a type mismatch, yields defValue.
        /// </summary>
        public string GetString(string key, string defValue)
        {
            string returnValue = defValue;
            string lookupString = GetLookupString(key);
            if (!string.IsNullOrEmpty(lookupString))
            {
                try
                {
                    returnValue = _Preferences.GetString(lookupString, defValue);
                }
                catch (System.Exception)
                {
                }
            }
            return returnValue;
        }
        public System.Collections.Generic.ICollection<string> GetStringSet(string key, System.Collections.Generic.ICollection<string> defValues)
        {
            System.Collections.Generic.ICollection<string> returnValue = defValues;
            string lookupString = GetLookupString(key);
            if (!string.IsNullOrEmpty(lookupString))
            {
                returnValue = _Preferences.GetStringSet(lookupString, defValues);
            }
            return returnValue;
        }
        public void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener)
        {
            _Preferences.RegisterOnSharedPreferenceChangeListener(listener);
        }
        public void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener)
        {
            _Preferences.UnregisterOnSharedPreferenceChangeListener(listener);
        }
        public IDictionary<string, object> All
        {
            // Keys come back in their stored casing, not in the upper-cased lookup form.
            get { return _Preferences.All; }
        }
        public void ResetLookupDictionary()
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            foreach (var item in _Preferences.All)
            {
                // Keys differing only by case collapse, and the last one enumerated wins.
                dictionary[item.Key.ToUpper()] = item.Key;
            }

            // Assigned only after the loop has finished, so a lookup never sees a half-filled map.
            _LookupDictionary = dictionary;
        }
        /// <summary>
        /// Returns null for unknown keys; a null argument throws.
        /// </summary>
        public string GetLookupString(string original)
        {
            string lookupString;
            // Both the map keys and this probe are upper-cased with ToUpper, so they match.
            // Example: "volume" becomes "VOLUME", which finds "Volume"; a miss leaves lookupString
            // null.
            _LookupDictionary.TryGetValue(original.ToUpper(), out lookupString);
            return lookupString;
        }
    }

    /// <summary>
    /// Change listener that tells the wrapper it was given to rebuild its key map.
    /// </summary>
    public class PreferenceChangeWatcher : Java.Lang.Object, ISharedPreferencesOnSharedPreferenceChangeListener
    {
        /// <summary>
        /// Null until SetSysVarPrefs runs; notifications that arrive before then are ignored.
        /// </summary>
        System.WeakReference<SharedPreferencesWrapper> _SystemVarPreference;
        public void SetSysVarPrefs(SharedPreferencesWrapper sp)
        {
            _SystemVarPreference = new WeakReference<SharedPreferencesWrapper>(sp);
        }

        /// <summary>
        /// Any change to any key rebuilds the whole map, so newly added keys become visible.
        /// </summary>
        public void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key)
        {
            SharedPreferencesWrapper sp;
            // The wrapper may already have been collected, in which case the notification is
            // dropped.
            if (_SystemVarPreference != null && _SystemVarPreference.TryGetTarget(out sp))
            {
                sp.ResetLookupDictionary();
            }
        }
    }

    public class PreferencesEditorWrapper : Java.Lang.Object, ISharedPreferencesEditor
    {
        readonly SharedPreferencesWrapper _PreferencesWrapper;
        readonly ISharedPreferencesEditor _Editor;

        /// <summary>
        /// Edit passes the wrapper itself as sp, so keys are translated through its current map.
        /// </summary>
        public PreferencesEditorWrapper(ISharedPreferences sp, ISharedPreferencesEditor editor)
        {
            // Null when the preferences are not a wrapper; keys are then written unchanged.
            _PreferencesWrapper = sp as SharedPreferencesWrapper;
            _Editor = editor;
        }

        public void Apply()
        {
            // With a null editor, Apply does nothing and Commit returns false.
            _Editor?.Apply(); return;
        }

        public ISharedPreferencesEditor Clear()
        {
            _Editor?.Clear(); return this;
        }

        public bool Commit()
        {
            return _Editor?.Commit() ?? false;
        }

        /// <summary>
        /// Each Put returns this wrapper, so chained calls keep the key mapping.
        /// </summary>
        public ISharedPreferencesEditor PutBoolean(string key, bool value)
        {
            _Editor?.PutBoolean(Lookup(key), value); return this;
        }

        public ISharedPreferencesEditor PutFloat(string key, float value)
        {
            _Editor?.PutFloat(Lookup(key), value); return this;
        }

        public ISharedPreferencesEditor PutInt(string key, int value)
        {
            _Editor?.PutInt(Lookup(key), value); return this;
        }

        public ISharedPreferencesEditor PutLong(string key, long value)
        {
            _Editor?.PutLong(Lookup(key), value); return this;
        }

        public ISharedPreferencesEditor PutString(string key, string value)
        {
            _Editor?.PutString(Lookup(key), value); return this;
        }

        public ISharedPreferencesEditor PutStringSet(string key, System.Collections.Generic.ICollection<string> values)
        {
            _Editor?.PutStringSet(Lookup(key), values); return this;
        }

        public ISharedPreferencesEditor Remove(string key)
        {
            // Removing a key that is not in the map passes the caller's key through unchanged.
            _Editor?.Remove(Lookup(key)); return this;
        }

        /// <summary>
        /// Existing keys are written under their stored casing; new keys keep the caller's casing.
        /// </summary>
        private string Lookup(string key)
        {
            // Example: with a stored key "Volume", PutInt("VOLUME", 5) writes to "Volume", while
            // PutInt("NewKey", 1) finds no mapping and writes to "NewKey".
            return _PreferencesWrapper?.GetLookupString(key) ?? key;
        }
    }
}
