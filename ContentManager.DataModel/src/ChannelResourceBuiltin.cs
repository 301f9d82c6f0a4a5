using System;
using ContentManager.Util;

namespace ContentManager.DataModel
{
    /// <summary>
    /// This class is a builtin that is specialized for limiting the string property names that can be applied to the FreeFormItemData class.  Having a specialized builtin class allows us to create
    /// different media providers that function differently and target differently functioning devices.
    /// </summary>
    [Serializable]
    public class ChannelResourceBuiltin : FieldDataBuiltin
    {
        /// <summary>
        /// The resource key defining which resource value to display from the active channel
        /// </summary>
        [ExternalProperty("property_resourceKey")]
        public virtual string Key
        {
            get { return _key; }
            // Null writes are dropped, so Key starts as an empty string and never becomes null.
            set { if (value != null) _key = value; }
        }
        /// <summary>
        /// Holds the value for Key.
        /// </summary>
        private string _key = String.Empty;

        /// <summary>
        /// Constructs a ChannelResourceBuiltin.
        /// </summary>
        public ChannelResourceBuiltin()
        {
        }

        /// <summary>
        /// Constructs a ChannelResourceBuiltin that is for a particular channel resource key.
        /// </summary>
        /// <param name="key">The key to set.</param>
        public ChannelResourceBuiltin(string key)
        {
            // A null key leaves Key empty because the setter ignores null.
            Key = key;
        }

        public override bool Equals(object obj)
        {
            ChannelResourceBuiltin chanRes = obj as ChannelResourceBuiltin;
            if (chanRes == null)
                return false;

            if (this == obj) return true;

            // Equality rests on Key alone, and GetHashCode uses only Key too, so equal instances
            // hash alike.
            return EqualsHelpers.ObjectEquals(Key, chanRes.Key);
        }

        public override int GetHashCode()
        {
            return EqualsHelpers.ObjectGetHashCode(Key);
        }

        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);

                // The cast runs after base.Assign, so a source of another type throws
                // InvalidCastException once the base fields have been copied.
                ChannelResourceBuiltin trueSource = (ChannelResourceBuiltin)source;
                Key = trueSource.Key;
            }
        }

        /// <summary>
        /// This property is a textual description that gives the user some idea of what just text is.
        /// </summary>
        public override string Description
        {
            get
            {
                // For example, Key "title" gives "Resource[title]", and an empty key gives
                // "Resource[]".
                return "Resource[" + Key + "]";
            }
        }
    }
}
