/*
 * A mutable generic key-value struct whose Key and Value have public setters, as XmlSerializer
 * needs. The static companion builds pairs and converts dictionary entries into this form.
 */
using System.Text;
using System.Collections.Generic;
using System.Linq;
namespace ContentManager.DataModel
{
    // A structure for serializing/deserializing key-value pairs without being derived from BaseLevelX (and thus
    // looking like user-visible models).
    [System.Serializable]
    public struct SerializableKeyValuePair<TKey,TValue>
    {
        TKey _key;
        TValue _value;

        public SerializableKeyValuePair(TKey key, TValue value)
        {
            _key = key;
            _value = value;
        }

        public TKey Key { get { return _key; } set { _key = value; } }
        public TValue Value { get { return _value; } set { _value = value; } }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append('[');
            // Null parts print as nothing. Create(1, "a") gives "[1, a]", and a null key with
            // value "a" gives "[, a]".
            if (Key != null)
                sb.Append(Key.ToString());
            sb.Append(", ");
            if (Value != null)
                sb.Append(Value.ToString());
            sb.Append(']');
            return sb.ToString();
        }
    }

    public static class SerializableKeyValuePair
    {
        public static SerializableKeyValuePair<TKey, TValue> Create<TKey, TValue>(TKey key, TValue value)
        {
            return new SerializableKeyValuePair<TKey, TValue>(key, value);
        }

        public static IEnumerable<SerializableKeyValuePair<TKey, TValue>> FromDict<TKey, TValue>(IEnumerable<KeyValuePair<TKey, TValue>> dict)
        {
            // Select is lazy, so the pairs are rebuilt each time the result is enumerated,
            // reflecting the source at that moment.
            return dict.Select(kv => Create(kv.Key, kv.Value));
        }
    }
}
