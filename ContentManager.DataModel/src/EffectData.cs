/*
 * A named effect with a case-insensitive string attribute map. The map is exposed three ways, all
 * over the same _attributes instance: as a live dictionary, as JSON for database storage, and as
 * key/value string pairs for XML. Assign, Equals and GetHashCode cover only Name and the
 * attributes.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel
{
    public class EffectData : BaseLevel
    {
        /// <summary>
        /// Uses Event's comparer, so keys differing only in case are treated as the same attribute.
        /// </summary>
        private IDictionary<string, string> _attributes = new Dictionary<string, string>(Event.Comparer);
        [XmlIgnore]
        [ExternalProperty("property_attributes")]
        public virtual IDictionary<string, string> Attributes
        {
            get { return _attributes; }
            set { this.ProcessDictionaryChange(this._attributes, value, "Attributes"); }
        }

        [XmlIgnore]
        public virtual string DbSerializableAttributes
        {
            get
            {
                return JsonDictionarySerializer.Serialize(_attributes);
            }
            set
            {
                // Fills the existing dictionary rather than replacing it, so the case-insensitive
                // comparer is kept.
                JsonDictionarySerializer.Deserialize(value, _attributes);
            }
        }

        [XmlArray("Attributes")]
        public virtual string[][] SerializedAttributes
        {
            get
            {
                // Each entry becomes a two-element array of key and value, for example
                // {"color":"red"} becomes [["color","red"]].
                var res = new string[_attributes.Keys.Count][];

                int i = 0;
                foreach (var key in _attributes.Keys)
                {
                    string value = _attributes[key];

                    res[i] = new string[2] { key, value};
                    ++i;
                } 

                return res; 
            }

            set
            {

                // Clears first, so a null array leaves no attributes. Each inner array needs at
                // least two elements, and a later duplicate key, even if it differs only in case,
                // overwrites an earlier one.
                _attributes.Clear();

                if (value != null)
                {
                    foreach (var kv in value)
                    {
                        string key = kv[0];
                        string val = kv[1];
                        _attributes[key] = val;
                    }
                }
            }
        }

        public virtual bool TryGetAttributeValue(string name, out string value)
        {
            return this._attributes.TryGetValue(name, out value);
        }

        public virtual void SetAttribute(string key, string value)
        {
            this.Attributes[key] = value;
            // Writes through the Attributes getter into the live map, then reports the key and
            // value to MarkChanged.
            MarkChanged(key, value);
        }

        /// <summary>
        /// Does not call base.Assign; only Name and the attributes are copied. When Cloning, a copy
        /// of the source's dictionary is handed to the Attributes setter; otherwise the source's
        /// own dictionary is handed to it.
        /// </summary>
        public override void Assign(object source)
        {
            if (object.ReferenceEquals(this, source) == false)
            {
                var otherAsEffect = (EffectData)source;

                this.Name = otherAsEffect.Name;

                this.Attributes = this.Cloning ? this.CloneDictionary(otherAsEffect.Attributes) : otherAsEffect.Attributes;
            }
        }

        public override bool Equals(object obj)
        {
            var otherAsEffect = obj as EffectData;
            if (otherAsEffect == null)
            {
                return false;
            }

            if (this == obj)
            {
                return true;
            }

            // Attribute comparison ignores insertion order and requires equal counts, per
            // DictionaryEquals.
            return this.Name.Equals(otherAsEffect.Name) &&
                this.Attributes.DictionaryEquals(otherAsEffect.Attributes);
        }

        public override int GetHashCode()
        {
            // DictionaryGetHashCode uses only the attribute values, so keys do not affect the
            // hash.
            return unchecked(42561 ^ this.Name.GetHashCode() ^ this.Attributes.DictionaryGetHashCode());
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
