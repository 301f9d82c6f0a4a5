/*
 * Holds string name/value pairs of a query in a concurrent dictionary. Factory methods fill it
 * from a query string, a URI, a NameValueCollection or a dynamic URL evaluated in a player
 * context. The pairs can be formatted back with chosen separators. They are exposed to XML as a
 * key/value array and to the database as a serialized string. Equality and hashing use the pairs
 * only.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    [Serializable]
    public class QueryContainer : BaseLevel
    {
        private IDictionary<string, string> _pairs = new ConcurrentDictionary<string, string>();

        [XmlIgnore]
        public override bool NameSpecified
        {
            get
            {
                // Under the XmlSerializer Specified convention, returning false keeps Name out of
                // the XML output.
                return false;
            }
        }

        public static QueryContainer FromString(string query)
        {
            // Empty or null input returns null, not an empty container.
            if (string.IsNullOrEmpty(query))
                return null;
            if (query[0] == DynamicUrl.QuerySeparator)
                query = query.Substring(1);
            var qc = new QueryContainer();
            string[] pairs = query.Split(new char[] { DynamicUrl.QueryPairSeparator });
            foreach (var pair in pairs)
            {
                var tuple = pair.Split(new char[] { DynamicUrl.NameValueSeparator });
                // Pairs that do not split into exactly two parts are skipped, such as a bare name
                // with no separator or a value that itself contains the separator.
                if (tuple.Length == 2)
                {
                    var key = Uri.UnescapeDataString(tuple[0]);
                    var value = Uri.UnescapeDataString(tuple[1]);
                    // Add throws ArgumentException if the same decoded key appears twice.
                    qc.Pairs.Add(key, value);
                }
            }
            return qc;
        }

        public static QueryContainer FromNameValueCollection(NameValueCollection collection)
        {
            var qc = new QueryContainer();
            foreach (string key in collection.Keys)
            {
                // The indexer overwrites; NameValueCollection returns a key's several values
                // joined by commas.
                qc.Pairs[key] = collection[key];
            }
            return qc;
        }

        public static QueryContainer FromResourceLocation(IPlayerContext context, DynamicUrl location)
        {
            var qc = new QueryContainer();
            if (location != null)
            {
                foreach (var tuple in location.Query)
                {
                    // Each query value is evaluated against the context at this moment; a null
                    // location yields an empty container.
                    qc.Pairs[tuple.Key] = tuple.Value.Value(context);
                }
            }
            return qc;
        }

        public string ToString(string keyValueSeparator, string pairSeparator)
        {
            StringBuilder sb = new StringBuilder();
            if (this.Pairs != null)
            {
                string sep = string.Empty;
                // Keys and values are written without escaping, in the dictionary's enumeration
                // order, which ConcurrentDictionary does not guarantee.
                foreach (var tuple in this.Pairs)
                {
                    sb.Append(sep);
                    sb.Append(tuple.Key);
                    sb.Append(keyValueSeparator);
                    sb.Append(tuple.Value);
                    sep = pairSeparator;
                }
            }
            return sb.ToString();
        }

        public override string ToString()
        {
            return this.ToString("=", ", ");
        }

        public static QueryContainer FromUri(Uri uri)
        {
            // Uri.Query includes the leading '?', which FromString strips only when it equals
            // DynamicUrl.QuerySeparator.
            return FromString(uri.Query);
        }

        #region Properties

        [ExternalProperty("property_pairs")]
        [XmlIgnore]
        public IDictionary<string, string> Pairs
        {
            get { return _pairs; }
            set { this.ProcessDictionaryChange(_pairs, value); }
        }

        [XmlIgnore]
        public virtual string DbSerializablePairs
        {
            get
            {
                return ContentManager.Util.JsonDictionarySerializer.Serialize(_pairs);
            }
            set
            {
                // Deserializes into the existing dictionary instead of replacing the field.
                ContentManager.Util.JsonDictionarySerializer.Deserialize(value, _pairs);
            }
        }

        [XmlArray("Pairs")]
        public SerializableKeyValuePair<string, string>[] SerializedPairs
        {
            get
            {
                // Builds a fresh array of key/value copies for the serializer.
                IDictionary<string, string> thePairs = this.Pairs;
                SerializableKeyValuePair<string, string>[] serializable = new SerializableKeyValuePair<string, string>[thePairs.Count];
                int num = 0;
                foreach (string key in thePairs.Keys)
                {
                    SerializableKeyValuePair<string, string> spair = new SerializableKeyValuePair<string, string>(key, thePairs[key]);
                    serializable[num] = spair;
                    num++;
                }
                return serializable;
            }
            set
            {
                // Adds to whatever pairs are already present rather than replacing them, and a
                // duplicate key throws.
                if (value != null)
                {
                    foreach (var tuple in value)
                        this._pairs.Add(tuple.Key, tuple.Value);
                }
            }
        }

        #endregion

        #region ILevel Members

        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);
                QueryContainer that = (QueryContainer)source;
                this.Pairs = this.Cloning ? this.CloneDictionary(that.Pairs) : that.Pairs;
            }
        }

        #endregion

        #region Equals, GetHashCode

        public override bool Equals(object obj)
        {
            if (!(obj is QueryContainer))
                return false;
            QueryContainer that = (QueryContainer)obj;
            return EqualsHelpers.DictionaryEquals(this.Pairs, that.Pairs);
        }

        public static bool Equals(QueryContainer qc1, QueryContainer qc2)
        {
            // Two nulls are equal; one null and one non-null are not.
            return (qc1 == null && qc2 == null) || qc1 != null && qc2 != null && qc1.Equals(qc2);
        }

        public virtual int Count
        {
            get
            {
                return this._pairs.Count;
            }
        }

        public override int GetHashCode()
        {
            // Equal pairs give equal hashes, consistent with Equals.
            return 0x2B ^ EqualsHelpers.DictionaryGetHashCode(this.Pairs);
        }

        #endregion
    }
}
