/*
 * Shuffle settings that hold a single weight markup text. NameSpecified returns false, which tells
 * XmlSerializer to leave Name out. The setter ignores null, so the text is never null. Equality,
 * hashing and ToString all rest on that text alone.
 */
using System;
namespace ContentManager.DataModel
{
	using System.Security.Cryptography.X509Certificates;
	using System.Security.Authentication;
	using System.Xml.Serialization;

    [Serializable()]
    public class ShuffleProperties : BaseLevel
    {
        string _weightMarkupText = string.Empty;

        public ShuffleProperties()
        {
        }

        [XmlIgnore()]
        public override bool NameSpecified
        {
            get
            {
                // XmlSerializer checks a property named NameSpecified, and false suppresses the
                // Name element.
                return false;
            }
        }

        [ExternalPropertyAttribute("property_weightMarkupText")]
        public virtual string WeightMarkupText
        {
            get { return _weightMarkupText; }
            set
            {
                // Null is ignored, keeping the text non-null, which GetHashCode relies on.
                if (null != value)
                {
                    _weightMarkupText = value;
                }
            }
        }

        public override void Assign(object source)
        {
            if (! object.ReferenceEquals(this, source))
            {
                base.Assign(source);
                ShuffleProperties that = (ShuffleProperties) source;
                this.WeightMarkupText = that.WeightMarkupText;
            }
        }

        public override bool Equals(object obj)
        {
            ShuffleProperties that = obj as ShuffleProperties;

            if (that == null)
            {
                return false;
            }

            if (this == obj)
            {
                return true;
            }

            // base.Equals is not consulted, so two instances with different names but the same
            // text compare equal.
            return EqualsHelpers.ObjectEquals(this.WeightMarkupText, that.WeightMarkupText);
        }

        public override int GetHashCode()
        {
            return WeightMarkupText.GetHashCode();
        }

        public override string ToString ()
        {
            string result = "Shuffle";
            // An empty or whitespace text gives "Shuffle", and a text of "x" gives "Shuffle
            // weighted on x".
            if (!string.IsNullOrWhiteSpace(WeightMarkupText))
            {
                result += " weighted on " + WeightMarkupText;
            }
            return result;
        }
    }
}
