/*
 * Holds display metadata for a class, struct or property: a name key, an order priority, advanced,
 * required and read-only flags, and a group. Every constructor chains down to the six-parameter
 * one, which is the only place these fields are assigned. The values are exposed through virtual
 * get-only properties, so a derived attribute can override what is reported. IgnoreNull is the one
 * setting that no constructor touches.
 */
using System;

namespace ContentManager.DataModel
{
    /// <summary>
    /// AllowMultiple is not set, so at most one instance may be applied per class, struct or property.
    /// On a class only the order priority is read.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property)]
    public class ExternalPropertyAttribute : Attribute
    {
        /// <summary>
        /// The kind of object a property belongs to.
        /// </summary>
        public enum ExternalObjectType
        {
            /// <summary>
            /// Global is the only member, and the value passed as objectType is not kept in any
            /// field.
            /// </summary>
            Global,
        }

        private string _nameKey;
        /// <summary>
        /// The six-parameter constructor always overwrites this initializer, and 100 is what the
        /// chains pass when no priority is given.
        /// </summary>
        private int _orderPriority = 100;
        private bool _advanced;
        private bool _required;
        private bool _readOnly;
        /// <summary>
        /// Chained constructors pass string.Empty when no group is given, so this is null only if a
        /// caller passes null.
        /// </summary>
        private string _group;

        /// <summary>
        /// Example chain: ("Title") goes to ("Title", false), then ("Title", false, 100), then adds
        /// string.Empty as the group, and ends with required and readOnly both false.
        /// </summary>
        public ExternalPropertyAttribute(string nameKey)
            : this(nameKey, false)
        {
        }

        /// <summary>
        /// The name key stays null here, so a class can set only an order priority.
        /// </summary>
        public ExternalPropertyAttribute(int orderPriority) : this(null, false, orderPriority)
        {
        }
        public ExternalPropertyAttribute(string nameKey, bool advanced)
            : this(nameKey, advanced, 100)
        { }

        public ExternalPropertyAttribute(string nameKey, bool advanced, bool required)
            : this(nameKey, advanced, required, 100, string.Empty, false)
        { }
        public ExternalPropertyAttribute(string nameKey, int orderPriority)
            : this(nameKey, false, orderPriority)
        {
        }
        public ExternalPropertyAttribute(string nameKey, bool advanced, int orderPriority)
            : this(nameKey, advanced, orderPriority, string.Empty)
        {
        }
        public ExternalPropertyAttribute(string nameKey, bool advanced, int orderPriority, string group)
            : this(nameKey, advanced, false, orderPriority, group, false)
        { }
        public ExternalPropertyAttribute(string nameKey, bool advanced, bool required, string group)
            : this(nameKey, advanced, required, 100, group, false)
        { }

        /// <summary>
        /// The object type takes the place of the order priority, which stays at 100.
        /// </summary>
        public ExternalPropertyAttribute(string nameKey, bool advanced, bool required, ExternalObjectType objectType, string group, bool readOnly)
            : this(nameKey, advanced, required, 100, group, readOnly)
        { }

        /// <summary>
        /// The panel is kept as the group; the nullable and default value settings are for the editor.
        /// </summary>
        public ExternalPropertyAttribute(string nameKey, string panel, bool isNullable, int defaultValue, bool showNoneWhenNull)
            : this(nameKey, false, false, 100, panel, false)
        { }

        /// <summary>
        /// C# prefers overloads that need no omitted optional arguments, so a single string still
        /// resolves to the one-string constructor, with the same result; named arguments such as
        /// readOnly: true reach this one.
        /// </summary>
        public ExternalPropertyAttribute(string nameKey, bool advanced = false, bool required = false, int orderPriority = 100, string group = "", bool readOnly = false)
        {
            this._nameKey = nameKey;
            this._advanced = advanced;
            this._required = required;
            this._orderPriority = orderPriority;
            this._group = group;
            this._readOnly = readOnly;
        }

        public virtual string NameKey
        {
            get
            {
                return this._nameKey;
            }
        }

        public virtual bool Advanced
        {
            get
            {
                return this._advanced;
            }
        }

        /// <summary>
        /// Not set by any constructor, so it stays false unless given as a named property, as in
        /// IgnoreNull = true.
        /// </summary>
        public virtual bool IgnoreNull
        {
            set;
            get;
        }
        public virtual bool Required
        {
            get
            {
                return this._required;
            }
        }
        public virtual bool ReadOnly
        {
            get
            {
                return this._readOnly;
            }
        }

        public virtual string Group
        {
            get
            {
                return this._group;
            }
        }

        /// <summary>
        /// Equals 100 unless a constructor taking an orderPriority argument received another value.
        /// </summary>
        public virtual int OrderPriority
        {
            get
            {
                return this._orderPriority;
            }
        }
    }
}
