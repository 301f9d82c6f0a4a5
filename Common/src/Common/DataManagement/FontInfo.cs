/*
 * Describes one registered font: a family name, an asset URL, and weight, style and stretch values
 * that the constructor normalizes. Equals treats two fonts as the same face when the family and
 * all three normalized attributes agree, and it ignores the URL. GetMatchValue scores how closely
 * another font of the same family fits.
 */
namespace Common.DataManagement
{
    using RENRORIX.Contracts;
    using System.Collections.Generic;
    public class FontInfo : IFontInfo
    {
        private string _FamilyName;
        private string _Weight;
        private string _Style;
        private string _Stretch;
        private IAssetUrl _Url;
        public string FamilyName { get { return _FamilyName; } }

        public string Weight { get { return _Weight; } }

        public string Style { get { return _Style; } }

        public string Stretch { get { return _Stretch; } }

        public IAssetUrl Url { get { return _Url; } }

        /// <summary>
        /// Points added for each matching attribute. Because 50 is more than 25 + 20, a matching
        /// weight alone outranks a matching style and stretch together.
        /// </summary>
        private const int WEIGHT_VALUE = 50;
        private const int STYLE_VALUE = 25;
        private const int STRETCH_VALUE = 20;

        /// <summary>
        /// Both values mean the default face. After upper-casing they are stored as an empty
        /// string, so they compare equal to an attribute that was left out.
        /// </summary>
        private readonly List<string> IGNORE_CASES = new List<string>{
            "NORMAL",
            "REGULAR"
        };

        /// <summary>
        /// The family is kept exactly as passed, but each attribute is upper-cased; for example
        /// weight "Regular" becomes "REGULAR" and then empty, while "bold" becomes "BOLD".
        /// </summary>
        public FontInfo(string family, IAssetUrl url, string weight = null, string style = null, string stretch = null)
        {
            _FamilyName = family;


            if (string.IsNullOrEmpty(weight))
            {
                _Weight = string.Empty;
            }
            else
            {
                weight = weight.ToUpper();
                _Weight = IGNORE_CASES.Contains(weight) ? string.Empty : weight;            
            }

            if (string.IsNullOrEmpty(style))
            {
                _Style = string.Empty;
            }
            else
            {
                style = style.ToUpper();
                _Style = IGNORE_CASES.Contains(style) ? string.Empty : style;            
            }

            if (string.IsNullOrEmpty(stretch))
            {
                _Stretch = string.Empty;
            }
            else
            {
                stretch = stretch.ToUpper();
                _Stretch = IGNORE_CASES.Contains(stretch) ? string.Empty : stretch;
            }

            _Url = url;
        }

        /// <summary>
        /// The URL is not compared, so two registrations of the same face with different URLs count
        /// as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj != null && obj is FontInfo)
            {
                FontInfo rhs = obj as FontInfo;
                return this.FamilyName == rhs.FamilyName &&
                        this.Weight == rhs.Weight &&
                        this.Style == rhs.Style &&
                        this.Stretch == rhs.Stretch;
            }

            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Returns 0 unless otherFont is non-null and has an identical, case-sensitive family.
        /// Otherwise it adds the points for each equal attribute, from 0 up to 95; the same weight
        /// and stretch with a different style gives 50 + 20 = 70.
        /// </summary>
        public int GetMatchValue(IFontInfo otherFont)
        {
            int value = 0;
            if (otherFont != null &&
                otherFont.FamilyName == this.FamilyName)
            {
                if (this.Weight == otherFont.Weight) value += WEIGHT_VALUE;
                if (this.Style == otherFont.Style) value += STYLE_VALUE;
                if (this.Stretch == otherFont.Stretch) value += STRETCH_VALUE;
            }
            return value;
        }
    }
}
