using System;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel
{
    public class PaginationData : FreeFormTextData
    {
        PaginationKind _kind;

        public PaginationData()
        {
            // Runs before any Kind is set, so the text is always the name of the enum's default
            // value.
            Text = _kind.ToString();
        }

        [ExternalProperty("property_paginationKind")]
        public virtual PaginationKind Kind
        {
            get
            {
                return _kind;
            }
            set
            {
                _kind = value;
            }
        }

        [XmlIgnore]
        public virtual string SerializableKind
        {
            get { return Kind.ToString(); }
            // Enum.Parse throws on null or on a name not defined in PaginationKind.
            set { Kind = (PaginationKind)Enum.Parse(typeof(PaginationKind), value); }
        }

        public override bool Equals(Object obj)
        {
            var pdSource = obj as PaginationData;
            if (pdSource == null)
            {
                return false;
            }

            // The base comparison runs first and Kind must also match.
            return base.Equals(obj) && Kind == pdSource.Kind;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ Kind.GetHashCode();
        }

        /*
        * Copy a ancient version of fields from given object to this object, but only if they are not equal.
        * Triggers Change if deemed necessary.
        * This is only meant to be used by the datamodel implementations, for purposes of "copy constructor", the clone() and equals() methods.
        * The client SHOULD be using setProperties() instead.
        */

        public override void Assign(Object source)
        {
            if (this == source)
            {
                return;
            }
            base.Assign(source);
            PaginationData paginationSource = (PaginationData)source;
            Kind = paginationSource.Kind;
        }
    }
}
