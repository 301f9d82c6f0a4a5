/*
 * Converts hue, saturation and value to an XNA Color using the sextant form of HSV. Here h runs
 * from 0 to 6 in steps of 60 degrees, and s and v are fractions from 0 to 1.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SystemConfig.Credits
{
    public static class ColorUtil
    {
        /// <summary>
        /// chroma is the colour span, x is the middle component and m is the offset added to all
        /// three channels; the branches pick the sextant. Example: h 1.5, s 0.5, v 1 gives chroma
        /// 0.5, x 0.25, m 0.5 and colour (0.75, 1, 0.5). A hue of 6 or more falls through to the
        /// last case.
        /// </summary>
        public static Color HSVToColor(float h, float s, float v)
        {
            // Algorith taken from http://en.wikipedia.org/wiki/HSL_and_HSV
            if (h == 0 && s == 0)
            {
                // Shortcut taken only when h and s are both exactly zero. Any other zero
                // saturation reaches the same grey, because chroma and x are then 0 and m equals
                // v.
                return new Color(v, v, v);
            }

            float chroma = s * v;
            float hP = h % 2;
            float x = chroma * (1 - Math.Abs(hP - 1));
            float m = v - chroma;

            if (h < 1)
                return new Color(chroma + m, x + m, m);
            if (h < 2)
                return new Color(x + m, chroma + m, m);
            if (h < 3)
                return new Color(m, chroma + m, x + m);
            if (h < 4)
                return new Color(m, x + m, chroma + m);
            if (h < 5)
                return new Color(x + m, m, chroma + m);

            return new Color(chroma + m, m, x + m);
        }
    }
}
