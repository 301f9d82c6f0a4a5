/*
 * Adds a text string to free-form items and uses it in ToString, equality, hashing and Assign.
 */
using System;
using System.Xml.Serialization;

using ContentManager.Util;

namespace ContentManager.DataModel
{
    [Serializable]
    [XmlInclude(typeof(FreeFormMarkupData))]
    [XmlInclude(typeof(PaginationData))]
    [XmlInclude(typeof(ProgressiveMeterData))]
    public class FreeFormTextData : FreeFormItemData
    {
        private string _text = String.Empty;

        public FreeFormTextData() {}

        [ExternalProperty("property_text")]
        public virtual string Text
        {
            get { return _text; }
            // Null and empty input both store String.Empty, so Text never returns null.
            set { string t = (String.IsNullOrEmpty(value) ? String.Empty : value); _text = t; }
        }

        public override string ToString()
        {
            // The base prints the location as "(x,y)"; this shows only the text.
            return Text;
        }

        public override bool Equals(object obj)
        {
            var o = obj as FreeFormTextData;
            if (o == null) return false;

            // Equal only when the base fields, width, height and text all match.
            return ((base.Equals(obj)) && (EqualsHelpers.ObjectEquals(Text, o.Text)));
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ EqualsHelpers.ObjectGetHashCode(Text);
        }

        public override void Assign(object source)
        {
            // Self-assignment is skipped. A source that isn't FreeFormTextData throws
            // InvalidCastException at the cast after base.Assign has run.
            if (this == source) return;

            base.Assign(source);

            Text = ((FreeFormTextData)source).Text;
        }
    }
}
