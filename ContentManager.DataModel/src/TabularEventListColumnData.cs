/*
 * Describes one column of a tabular event list: a caption with its own text format, plus a field
 * name whose value format and converters are the inherited Format and Converters under
 * column-specific names. Setters go through ProcessChange, converters are exposed only as copied
 * lists, and variable resolution, equality, hashing, Assign and the dependent item list each
 * extend the base with the caption fields.
 */
using System;
using System.Collections.Generic;

namespace ContentManager.DataModel
{
    /// <summary>
    /// An instance of an item in the tabular event list contains the column layout.  There
    /// are two text format items: one for the field header and one for the field value.  Based
    /// on these values, layout for the Flex table can be constructed.
    /// </summary>
    public class TabularEventListColumnData : FreeFormItemData
    {
        /// <summary>
        /// Caption and field name start as empty strings, not null, and their setters use change
        /// tracking.
        /// </summary>
        private string _caption = string.Empty;
        private TextFormat _captionFormat = new TextFormat();
        private string _fieldName = string.Empty;

        public TabularEventListColumnData()
        {
        }

        [ExternalProperty("property_tableCaption")]
        public virtual string Caption
        {
            get { return _caption; }
            set
            {
                ProcessChange(ref _caption, value);
            }
        }

        [ExternalProperty("property_fieldName")]
        public virtual string FieldName
        {
            get { return _fieldName; }
            set
            {
                ProcessChange(ref _fieldName, value);
            }
        }

        [ExternalProperty("property_tableCaptionTextFormat")]
        public virtual TextFormat CaptionFormat
        {
            get { return _captionFormat; }
            set
            {
                // A null format is ignored, so the caption format keeps its last value, which
                // starts as a new TextFormat.
                if (value != null)
                {
                    ProcessChange(ref _captionFormat, value);
                }
            }
        }

        /// <summary>
        /// Alias of the inherited Format; this class's Equals does not compare it directly.
        /// </summary>
        public virtual TextFormat FieldFormat 
        {
            get { return Format; }
            set { Format = value; }
        }

        #region ITextConverter Members

        // FreeFormItemData.Converters is serialized by XmlBaseLevelSerializer so make it hidden from
        // the standard serialization process.
        [System.Xml.Serialization.XmlIgnore]
        public virtual IEnumerable<TextConverter> FieldConverters
        {
            get
            {
                // Returns a copy, so adding to or removing from the result does not change the
                // item; assign a new sequence to change the converters.
                return new List<TextConverter>(Converters);                
            }
            set
            {
                Converters = value;
            }
        }

        /// <summary>
        /// The list the XML serializer sees under FieldConverters: the getter copies Converters and
        /// the setter hands the deserialized list back to Converters.
        /// </summary>
        [System.Xml.Serialization.XmlArray("FieldConverters")]
        public virtual List<TextConverter> SerializableFieldConverters
        {
            get
            {
                return new List<TextConverter>(Converters);
            }
            set
            {
                Converters = value;
            }
        }
        #endregion

        protected internal override void ResolveFromVariables(IPlayerContext context)
        {
            // Base resolution runs first, then the caption format and the field format, each
            // skipped when null.
            base.ResolveFromVariables(context);
            if (CaptionFormat != null)
            {
                CaptionFormat.ResolveFromVariables(context);
            }

            if (FieldFormat != null)
            {
                FieldFormat.ResolveFromVariables(context);
            }
        }

        public override bool Equals(object obj)
        {   
            var other = obj as TabularEventListColumnData;
            if (other == null)
            {
                return false;
            }

            // Equal only when the base matches and field name, caption and caption format all
            // match; GetHashCode XORs the same values, so equal columns get equal hashes.
            return
                base.Equals(obj) &&
                EqualsHelpers.ObjectEquals(FieldName, other.FieldName) &&
                EqualsHelpers.ObjectEquals(Caption, other.Caption) &&
                EqualsHelpers.ObjectEquals(CaptionFormat, other.CaptionFormat);
        }

        public override int GetHashCode()
        {
            return
                base.GetHashCode() ^
                EqualsHelpers.ObjectGetHashCode(FieldName) ^
                EqualsHelpers.ObjectGetHashCode(Caption) ^
                EqualsHelpers.ObjectGetHashCode(CaptionFormat);
        }

        public override void Assign(Object source)
        {
            if (!ReferenceEquals(this, source))
            {
                base.Assign(source);
                var other = (TabularEventListColumnData)source;
                Caption = other.Caption;
                FieldName = other.FieldName;
                // Under Cloning the caption format is deep copied; otherwise both columns share
                // one TextFormat instance.
                CaptionFormat = Cloning ? Clone(other.CaptionFormat) : other.CaptionFormat;
            }
        }

        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                // Adds the caption format after the base items so it is listed with the column's
                // dependent items.
                var ci = new List<ILevel>(base.DependentPersistentItems);
                if (CaptionFormat != null)
                {
                    ci.Add(CaptionFormat);
                }
                return ci;
            }
        }
    }
}
