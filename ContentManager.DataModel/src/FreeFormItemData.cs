/*
 * Holds the position, size and layout-constraint list of a free-form item, built on the X and Y
 * coordinates that FieldData supplies. Width and Height are stored here. Location, Size and Bounds
 * read and write X, Y, Width and Height together. The constraint list reaches XML through
 * SerializableConstraints and the database through a JSON string. Assign copies the bounds and
 * constraints after the base fields.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;

using ContentManager.Util;

namespace ContentManager.DataModel
{
    [Serializable]
    [XmlInclude(typeof(FreeFormBuiltinData))]
    [XmlInclude(typeof(FreeFormFieldData))]
    [XmlInclude(typeof(FreeFormTextData))]
    [XmlInclude(typeof(ClockFieldData))]
    public abstract class FreeFormItemData : FieldData
    {
        /// <summary>
        /// A new item is 75 by 25 until it is resized or assigned.
        /// </summary>
        protected int _width = 75;
        protected int _height = 25;

        /// <summary>
        /// This field is never reassigned. Changes go through ProcessListChange, and the JSON
        /// setter fills this same list object in place.
        /// </summary>
        private IList<string> _constraints = new List<string>();

        protected FreeFormItemData() {}

        [ExternalProperty("property_width")]
        public virtual int Width
        {
            get { return _width; }
            set { _width = value; }
        }

        [ExternalProperty("property_height")]
        public virtual int Height
        {
            get { return _height; }
            set { _height = value; }
        }

        [ExternalProperty("property_layoutConstraints")]
        [XmlIgnore]
        public virtual IEnumerable<string> Constraints
        {
            get { return _constraints; }
            set { this.ProcessListChange(_constraints, value, "Constraints"); }
        }

        /// <summary>
        /// Constraints-specific serialization code.
        /// </summary>
        [XmlIgnore]
        public virtual string DbSerializableConstraints
        {
            // Both directions use a JSON string through JsonListSerializer, and the setter passes
            // _constraints itself as the list to fill.
            get { return JsonListSerializer.Serialize(_constraints); }
            set { JsonListSerializer.Deserialize(value, _constraints); }
        }

        /// <summary>
        /// Constraints-specific serialization code.
        /// </summary>
        [XmlArray("Constraints")]
        public virtual string[] SerializableConstraints
        {
            // The XML writer gets an array built from the list, or an empty array if the list is
            // null.
            get { return (_constraints != null ? _constraints.ToArray() : null) ?? new string[0]; }
            // Reading XML goes through the Constraints setter, so ProcessListChange handles the
            // change, and a null array makes the List constructor throw ArgumentNullException.
            set { Constraints = new List<string>(value); }
        }

        [XmlIgnore]
        public virtual Point Location
        {
            get { return new Point((int)X, (int)Y); }
            set { X = value.X; Y = value.Y; }
        }

        [XmlIgnore]
        public virtual Size Size
        {
            get { return new Size(Width, Height); }
            set { Width = value.Width; Height = value.Height; }
        }

        [XmlIgnore]
        public virtual Rectangle Bounds
        {
            get { return new Rectangle((int)X, (int)Y, Width, Height); }
            set { X = value.X; Y = value.Y; Width = value.Width; Height = value.Height; }
        }

        /// <summary>
        /// Constraints take no part in equality. Two items with equal base fields and the same
        /// width and height are equal even when their constraint lists differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            var o = obj as FreeFormItemData;
            if (o == null) return false;

            var eq = base.Equals(obj);
            if (eq) {
                eq &= Width.Equals(o.Width);
                eq &= Height.Equals(o.Height);
            }
            return eq;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ Width.GetHashCode() ^ Height.GetHashCode();
        }

        public override void Assign(object source)
        {
            base.Assign(source);

            if (source != null && source is FreeFormItemData)
            {
                FreeFormItemData o = (FreeFormItemData)source;
                Bounds = o.Bounds;
                // When Cloning is set, the constraints come from CloneEnumerable instead of the
                // source's own enumerable.
                Constraints = (Cloning ? this.CloneEnumerable(o.Constraints) : o.Constraints);
            }
        }

        protected static string OrderedPair(Point p)
        {
            // Point (10,20) gives "(10,20)", with no spaces.
            return string.Format("({0},{1})", p.X, p.Y);
        }

        public override string ToString()
        {
            return OrderedPair(Location);
        }

        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                // The base list is copied into a new list, so appending Converters leaves the base
                // result unchanged.
                var childLevels = new List<ILevel>(base.DependentPersistentItems);

                childLevels.AddRange(Converters);

                return childLevels;
            }
        }
    }
}
