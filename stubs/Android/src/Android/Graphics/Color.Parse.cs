// Stands in for Android.Graphics.Color: colours parsed from "#RRGGBB" or "#AARRGGBB" and the packed ARGB value.
using System;
using System.Globalization;

namespace Android.Graphics
{
    public partial struct Color
    {
        /// <summary>
        /// Throws ArgumentException for text that is not a colour.
        /// </summary>
        public static Color ParseColor(string colorString)
        {
            uint argb;
            if (colorString == null || !colorString.StartsWith("#") || (colorString.Length != 7 && colorString.Length != 9)
                || !uint.TryParse(colorString.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out argb))
            {
                throw new ArgumentException("Unknown color");
            }
            if (colorString.Length == 7)
            {
                argb |= 0xFF000000;
            }
            return new Color((int)((argb >> 16) & 0xFF), (int)((argb >> 8) & 0xFF), (int)(argb & 0xFF), (int)(argb >> 24));
        }

        public static explicit operator int(Color color)
        {
            return color.ToArgb();
        }
    }
}
