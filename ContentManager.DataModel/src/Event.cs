using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    [Serializable]
    public class Event : ICloneable
    {
        /// <summary>
        /// Holds the first value of each field; repeated values go to _allValues, whose first entry
        /// mirrors this one.
        /// </summary>
        private Dictionary<string, string> _values;

        /// <summary> For keys with multiple values, maps to all the values </summary>
        private Dictionary<string, AllValueData> _allValues;

        /// <summary> Comparer used by this class to compare field names. </summary>
        public static readonly IEqualityComparer<string> Comparer = StringComparer.CurrentCultureIgnoreCase;
        /// <summary>
        /// Must stay consistent with Comparer, used for string comparisons outside dictionaries.
        /// </summary>
        public static readonly StringComparison Comparison       = StringComparison.CurrentCultureIgnoreCase; 

        public Event()
            : this(Comparer)
        {
        }

        /// <summary>
        /// Minus one indicates no group has been assigned.
        /// </summary>
        public int GroupId { get; set; } = -1;

        public Event(System.Collections.Generic.IEqualityComparer<string> valuesComparer)
        {
            // A null comparer falls back to the class default, case-insensitive one.
            IEqualityComparer<string> comparer = valuesComparer ?? Comparer;
            _values = new Dictionary<string, string>(comparer);
        }

        public string Value(string fieldName)
        {
            int index = -1;
            return Value(fieldName, ref index);
        }

        /// <summary>
        /// Index zero or below reads the single value; a positive index reads the repeated value
        /// and is reset to 0 when out of range or absent so callers restart from the first value.
        /// </summary>
        public string Value(string fieldName, ref int index)
        {
            if (string.IsNullOrEmpty(fieldName))
            { // avoid key not found exception on null dictionary keys
                return null;
            }
            string result;
            if (index > 0)
            { // If there is an index it means it's an event containing repeated values. And we want them all
                AllValueData allValue;
                if (_allValues != null && _allValues.TryGetValue(fieldName, out allValue))
                {
                    // An empty array is treated as a lock: the result is null and the index is
                    // reset.
                    if (allValue._Strings.Length == 0)
                    {// Means a lock
                        index = 0; 
                        result = null;
                    }
                    else
                    {
                        if (index >= allValue._Strings.Length)
                        { // So 'bad' values are never retrieved.
                            index = 0;
                        }
                        result = allValue._Strings[index];
                    }
                }
                else
                {
                    index = 0;
                    _values.TryGetValue(fieldName, out result);
                }
            }
            else
            {
                _values.TryGetValue(fieldName, out result);
            }
            return result;
        }

        public bool TryGetValue(string fieldName, out string value)
        {
            int index = -1;
            return TryGetValue(fieldName, out value, ref index);
        }

        public bool TryGetValue(string fieldName, out string value, ref int index)
        {
            if (string.IsNullOrEmpty(fieldName))
            { // avoid key not found exception on null dictionary keys
                value = null;
                return false;
            }
            if (index > 0)
            { // If there is an index it means it's an event containing repeated values. And we want them all
                AllValueData allValue;
                // Unlike Value, an out-of-range index fails here without resetting the index.
                if (_allValues != null && _allValues.TryGetValue(fieldName, out allValue) && index < allValue._Strings.Length)
                {
                    value = allValue._Strings[index];
                    return true;
                }
                else
                {
                    value = null;
                    return false;
                }
            }
            else
            {
                return _values.TryGetValue(fieldName, out value);
            }
        }

        public string ValueI18n(string fieldName, IPlayerContext context)
        {
            int index = -1;
            return ValueI18n(fieldName, context, ref index);
        }

        /// <summary>
        /// Tries "name_language" first, for example "title_fr", and falls back to the plain field
        /// when that translation is missing or no language is set.
        /// </summary>
        public string ValueI18n(string fieldName, IPlayerContext context, ref int index)
        {
            string language;
            // Context must not be null; it is dereferenced without a check.
            if (context.TryGetRuntimeVariableValue(Channel.SystemVariableNameLanguage, out language) && 
                !string.IsNullOrEmpty(language))
            {
                string value;
                string i18nFieldName = fieldName + "_" + language;
                if (TryGetValue(i18nFieldName, out value, ref index))
                {
                    return value;
                }
            }
            return Value(fieldName, ref index);
        }

        public void SetValue(string fieldName, string value)
        {
            if (!string.IsNullOrEmpty(fieldName))
            {
                _values[fieldName] = value;
            }
        }

        public override bool Equals(object obj)
        {
            if ((!(obj is Event)))
            {
                return false;
            }

            Event eventParameter = (Event)obj;

            // Only the first-value map is compared; repeated values in _allValues are ignored.
            if (_values.Count != eventParameter._values.Count)
            {
                return false;
            }

            foreach (KeyValuePair<string, string> myKV in _values)
            {
                // Values are compared ordinally and case-sensitively even though keys are matched
                // case-insensitively.
                if (!eventParameter._values.TryGetValue(myKV.Key, out var otherValue) || !string.Equals(myKV.Value, otherValue))
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            int result = 0;
            int multiplier = 63689;
            foreach (KeyValuePair<string, string> kv in _values)
            {
                string key = kv.Key;
                // Keys are lowercased before hashing so keys differing only in case still hash
                // alike; pair hashes are summed so iteration order does not matter.
                int pairHash = (key == null ? 0 : key.ToLower().GetHashCode()) * multiplier;

                string value = kv.Value;
                pairHash += (value == null ? 0 : value.GetHashCode());
                result += pairHash;
            }
            return result;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            bool first = true;
            foreach (KeyValuePair<string, string> kv in _values)
            {
                if (first)
                    first = false;
                else
                    sb.Append(", ");
                sb.Append("[" + kv.Key + "] = \"" + kv.Value + "\"");
            }

            return sb.ToString();
        }

        /// <summary> Returns all the appearances of an event's field. Useful to get all words in a text for example,
        /// if there is not any field with that name returns an iterator with only one item (null).
        /// If the field doesn't have multiple values, it returns the same single value. </summary>
        public IEnumerable<string> AllValues(string fieldName)
        {
            AllValueData values;
            if (_allValues == null || !_allValues.TryGetValue(fieldName, out values))
                return Enumerable.Repeat(Value(fieldName), 1);
            return values._Strings;
        }

        public void AddValue(string fieldName, string value)
        {
            AddValue(fieldName, value, false);
        }

        public void AddDistinctValue(string fieldName, string value)
        {
            AddValue(fieldName, value, true);
        }

        /// <summary>
        /// Field names must not be null here; ContainsKey throws on a null key.
        /// </summary>
        private void AddValue(string fieldName, string value, bool requireDistinct)
        {
            if (_values.ContainsKey(fieldName))
            {
                // A value equal to the current first value is never added again, even in
                // non-distinct mode.
                if (_values[fieldName] != value)
                {
                    if (_allValues == null)
                    {
                        _allValues = new Dictionary<string, AllValueData>(Comparer);
                        // Seeds the repeated list with the existing first value, so the new value
                        // lands at index 1.
                        _allValues.Add(fieldName, new AllValueData(_values[fieldName]));
                    }

                    AllValueData allValue;
                    if (_allValues.TryGetValue(fieldName, out allValue))
                    {
                        if (!requireDistinct || !Array.Exists(allValue._Strings, testValue => testValue == value))
                        {
                            allValue.Add(value);
                        }
                    }
                    else
                    {
                        // Reached when the map exists but this field has no entry yet.
                        _allValues[fieldName] = new AllValueData(new[] { _values[fieldName], value });
                    }
                }
            }
            else
            {
                SetValue(fieldName, value);
            }
        }

        public bool HasFieldName(string fieldName)
        {
            return _values.ContainsKey(fieldName);
        }

        /// <summary> Gets all field names. </summary>
        public System.Collections.Generic.ICollection<string> FieldNames
        {
            get { return _values.Keys; }
        }

        public static IEnumerable<string> UniqueFieldNames(IEnumerable<Event> events)
        {
            if (events != null)
            {
                return events.SelectMany(ev => ev.FieldNames).Distinct(Comparer);
            }

            return Enumerable.Empty<string>();
        }

        public static List<string> UniqueValues(IEnumerable<Event> events, string fieldName)
        {
            List<string> result = new List<string>();
            if (events != null && !string.IsNullOrEmpty(fieldName))
            {
                foreach (Event ev in events)
                {
                    string value = ev.Value(fieldName);
                    if (!string.IsNullOrEmpty(value) && !result.Contains(value))
                    {
                        result.Add(value);
                    }
                }
            }
            return result;
        }

        [XmlArray("Values")]
        public virtual SerializableKeyValuePair<string, string>[] SerializableValues
        {
            get
            {
                var res = new SerializableKeyValuePair<string, string>[_values.Count];
                int i = 0;
                foreach (KeyValuePair<string, string> kv in _values)
                {
                    res[i++] = new SerializableKeyValuePair<string, string>(kv.Key, kv.Value);
                }
                return res;
            }
            set
            {
                // Deserialization restores only first values; repeated values are not serialized.
                _values.Clear();
                if (value != null)
                {
                    foreach (var kv in value)
                    {
                        _values[kv.Key] = kv.Value;
                    }
                }
            }
        }

        protected virtual void Assign(Event source)
        {
            if (this != source)
            {
                _values.Clear();
                foreach (KeyValuePair<string, string> kv in source._values)
                {
                    _values.Add(kv.Key, kv.Value);
                }

                if (source._allValues == null)
                {
                    _allValues = null;
                }
                else
                {
                    // The map and each AllValueData are copied, so the clone and source grow
                    // separate arrays.
                    _allValues = new Dictionary<string, AllValueData>(source._allValues.Comparer);
                    foreach (KeyValuePair<string, AllValueData> kv in source._allValues)
                    {
                        _allValues.Add(kv.Key, new AllValueData(kv.Value._Strings == null ? null : (string[])kv.Value._Strings.Clone()) { _ValidAddIndex = kv.Value._ValidAddIndex });
                    }
                }
            }
        }

        public object Clone()
        {
            Event clone = new Event(_values.Comparer);
            clone.Assign(this);
            return clone;
        }

        /// <summary>
        /// Resets each repeated list so new additions overwrite from index 1, keeping the first
        /// value, before EndEvaluation trims the rest.
        /// </summary>
        public void StartEvaluation()
        {
            if (_allValues != null && _allValues.Any())
            {
                foreach (KeyValuePair<string, AllValueData> kv in _allValues)
                {
                    kv.Value.StartEvaluation();
                }
            }
        }

        public void EndEvaluation()
        {
            if (_allValues != null && _allValues.Any())
            {
                foreach (KeyValuePair<string, AllValueData> kv in _allValues)
                {
                    kv.Value.EndEvaluation();
                }
            }
        }

        /// <summary> Special class to hold an array of strings.
        /// The array grows by one for each added value beyond its current bounds. </summary>
        private class AllValueData
        {
            public AllValueData(string startData)
                : this(new[] { startData })
            {

            }

            public string[] _Strings;
            /// <summary>  -1 to indicate not evaluating, index in to the array to insert new data </summary>
            public int _ValidAddIndex = -1;
            public AllValueData(string[] startData)
            {
                _Strings = startData;
                if (_Strings == null)
                    _ValidAddIndex = -1;
                else
                    _ValidAddIndex = _Strings.Length;
            }

            public void Add(string data)
            {
                if (_Strings == null)
                {
                    _Strings = new string[] { data, }; // If there is just one value, this is usefull to use it as a value right away
                    _ValidAddIndex = _Strings.Length;
                }
                else if (_ValidAddIndex >= _Strings.Length)
                {
                    Array.Resize(ref _Strings, _Strings.Length + 1);
                    _Strings[_Strings.Length - 1] = data;
                    _ValidAddIndex = _Strings.Length;
                }
                else
                {
                    // During evaluation, slots are reused in place instead of growing the array.
                    _Strings[_ValidAddIndex++] = data;
                }
            }

            public void StartEvaluation()
            {
                if (_Strings == null)
                    _ValidAddIndex = -1;
                else// To indicate there is no data yet
                    _ValidAddIndex = _Strings.Length == 0 ? 0 : 1;
            }

            /// <summary> Sets the bounds of the array back again to the amount of data evaluated </summary>
            public void EndEvaluation()
            {
                // Trims entries not rewritten in this pass; for example, five values then two adds
                // leave three.
                if (_Strings != null && _ValidAddIndex < _Strings.Length)
                {
                    Array.Resize(ref _Strings, _ValidAddIndex);
                }
            }
        }

        /// <summary> Since coming from DB the continuityId and continuityIdname are different objects, they aren't casted from the same filter so they haven't 
        /// the same comparer. Here the comparer can be changed on the fly to use the new one. </summary>
        public void ChangeValuesComparer(IEqualityComparer<string> newComparer)
        {
            // Comparers are matched by equality, so instances with the same comparison rules are
            // treated as the same.
            if (newComparer == null || newComparer.Equals(_values.Comparer))
            {
                return;
            }
            
            Dictionary<string, string> newValues = new Dictionary<string, string>(_values, newComparer);

            _values = newValues;
        }
    }
}
