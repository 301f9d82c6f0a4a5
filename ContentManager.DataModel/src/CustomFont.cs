/*
 * Describes a font by a location DynamicUrl and string family, stretch, style and weight values,
 * with value equality over those five and copying through Assign; the inherited Name is left out
 * of XML by returning false from NameSpecified.
 */
using System;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel
{
    public class CustomFont : BaseLevel
    {
        #region Properties

        [ExternalProperty("property_location")]
        public virtual DynamicUrl FontUrl { get; set; }

        [ExternalProperty("property_fontFamily")]
        public virtual string Family { get; set; }

        [ExternalProperty("property_wpfFontStretch")]
        public virtual string Stretch { get; set; }

        [ExternalProperty("property_wpfFontStyle")]
        public virtual string Style { get; set; }

        [ExternalProperty("property_wpfFontWeight")]
        public virtual string Weight { get; set; }

        #endregion

        #region Conditional XML Serialization

        #region Name

        public override bool NameSpecified
        {
            get { return false; }
        }

        #endregion

        #endregion

        #region Constructor

        public CustomFont()
        {
        }

        #endregion

        #region Object

        /// <summary>
        /// Equality needs the exact same runtime type, so a subclass instance never equals a plain
        /// CustomFont; strings compare ordinally and case-sensitively, so "Bold" and "bold" differ.
        /// </summary>
        public override bool Equals(object that)
        {
            // if pointers are equal we are definitely the same.  No further checking necessary.
            if (ReferenceEquals(this, that))
                return true;

            bool areEqual = false;
            CustomFont cf2 = that as CustomFont;

            if (cf2 != null && cf2.GetType() == this.GetType())
            {
                areEqual = ( ZalvaTro.Base.EqualsHelpers.ObjectEquals(FontUrl, cf2.FontUrl)
                    && cf2.Weight == this.Weight
                    && cf2.Style == this.Style
                    && cf2.Stretch == this.Stretch
                    && cf2.Family == this.Family );
            }

            return areEqual;
        }

        public override int GetHashCode()
        {
            // Built from the same five values Equals compares, so equal fonts hash alike.
            return HashHelper.GetHashCode(FontUrl, Family, Stretch, Style, Weight);
        }

        #endregion

        public override void Assign(object source)
        {
            if (!ReferenceEquals(this, source))
            {
                base.Assign(source);

                CustomFont csource = (CustomFont)source;

                // With the inherited Cloning flag set, FontUrl goes through Clone; otherwise both
                // fonts refer to the same DynamicUrl object. The strings need no copy, as they are
                // immutable.
                FontUrl = Cloning ? Clone(csource.FontUrl) : csource.FontUrl;
                Family = csource.Family;
                Stretch = csource.Stretch;
                Style = csource.Style;
                Weight = csource.Weight;

            }
        }

    }
}
