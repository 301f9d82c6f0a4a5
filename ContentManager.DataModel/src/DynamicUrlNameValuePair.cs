using System;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Represents a name/value for the purpose of creating a dynamic url.
    /// </summary>
    [Serializable]
    public class DynamicUrlNameValuePair
    {
        /// <summary>
        /// Parameterless constructor required by XmlSerializer; it leaves Name and Value null.
        /// </summary>
        public DynamicUrlNameValuePair()
        {
        }

        /// <summary>
        /// Creates a new name/value pair.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public DynamicUrlNameValuePair(string name, DynamicUrlValue value)
        {
            Name = name;
            // Value is stored by reference, so changes to that DynamicUrlValue later show up
            // through this pair.
            Value = value;
        }

        private string _name;
        /// <summary>
        /// Gets/Sets the name.
        /// </summary>
        public virtual string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        private DynamicUrlValue _value;
        /// <summary>
        /// Gets/sets the value.
        /// </summary>
        public virtual DynamicUrlValue Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }
    }
}
