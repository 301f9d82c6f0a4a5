// Stands in for Android.OS.Bundle: named values carried by an intent.
using System.Collections.Generic;

namespace Android.OS
{
    public partial class Bundle
    {
        private readonly Dictionary<string, object> _Values = new Dictionary<string, object>();

        public void Put(string key, object value)
        {
            _Values[key] = value;
        }

        public object Get(string key)
        {
            object value;
            return _Values.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>
        /// Null when the key is missing or holds no string.
        /// </summary>
        public string GetString(string key)
        {
            return Get(key) as string;
        }

        public IEnumerable<string> KeySet()
        {
            return _Values.Keys;
        }
    }
}
