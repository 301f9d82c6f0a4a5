using System;
using ContentManager;
using ContentManager.Util;
using ContentManager.DataModel;

namespace ContentManager.DataModel
{
    /// <summary>
    /// RowNumberBuiltin class.
    /// </summary>
    public class RowNumberBuiltin : FieldDataBuiltin
    {
        private int _offset;
        /// <summary>
        /// Gets/sets the offset.
        /// </summary>
        [ExternalProperty("property_rowOffset")]
        public virtual int Offset {
            get {
                return _offset;
            }
            set {
                _offset = value;
            }
        }

        /// <summary>
        /// Excluded from XML, so after deserialization this is false and the field describes itself
        /// as a row number.
        /// </summary>
        private bool _isRelativeToCurrentIndex;
        /// <summary>
        /// True if relative to current index.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public virtual bool IsRelativeToCurrentIndex
        {
            get {
                return _isRelativeToCurrentIndex;
            }
            set {
                _isRelativeToCurrentIndex = value;
            }
        }

        /// <summary>
        /// Description of this object.
        /// </summary>
        public override string Description
        {
            get
            {
                return (IsRelativeToCurrentIndex == false ? "[Row number]" : "[Band number]");
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
	    public RowNumberBuiltin() {
        }

        /// <summary>
        /// Checks for equality.
        /// </summary>
        /// <param name="obj">Object to check.</param>
        /// <returns>True if equal, otherwise false.</returns>
        public override bool Equals(object obj)
        {
            RowNumberBuiltin rhs = obj as RowNumberBuiltin;

            // Cannot be null.
            if (rhs == null)
            {
                return false;
            }

            if (this == obj)
            {
                return true;
            }

            // Base-level fields are not compared; only the offset and the relative flag decide
            // equality.
            return (Offset == rhs.Offset && IsRelativeToCurrentIndex == rhs.IsRelativeToCurrentIndex);
        }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <returns>Hashcode.</returns>
        public override int GetHashCode()
        {
            return HashHelper.GetHashCode(Offset, IsRelativeToCurrentIndex);
        }

        /// <summary>
        /// Assigns from the source object.
        /// </summary>
        /// <param name="source">Object to assign from.</param>
        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);
                RowNumberBuiltin typedObject = (RowNumberBuiltin)source;
                Offset = typedObject.Offset;
                IsRelativeToCurrentIndex = typedObject.IsRelativeToCurrentIndex;
            }
        }
    }
}
