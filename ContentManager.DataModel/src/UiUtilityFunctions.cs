/*
 * Turns text-format and frame settings into plain values for display: font style, weight and
 * stretch names, frame colors with a border thickness, and colors parsed from strings. The frame
 * helper relies on TryParseColor, which reads hex first and falls back to the System.Drawing color
 * converter for names.
 */
using System;
using System.Drawing;
using Color = Microsoft.Xna.Framework.Color;
using System.Globalization;
using System.ComponentModel.Design;
using System.Drawing.Design;
using Microsoft.Xna.Framework;

namespace ContentManager.DataModel
{
    public class UiUtilityFunctions
    {
        /// <summary>
        /// Every output starts empty and stays empty for a null format. The Bold and Italic flags
        /// fill weight and style first, and a WPF value that is set and is not Normal or Regular
        /// then replaces them; for example, Style Bold with WpfWeight "SemiBold" yields weight
        /// "SemiBold".
        /// </summary>
        public static void GetTextFormatStyleAndWeightAndStretch(TextFormat textFormat, out string outStyle, out string outWeight, out string outStretch)
        {
            outStyle = string.Empty;
            outWeight = string.Empty;
            outStretch = string.Empty;
            if (null != textFormat)
            {
                if (textFormat.Style.HasFlag(FontStyle.Bold))
                {
                    outWeight = FontStyle.Bold.ToString();
                }

                if (textFormat.Style.HasFlag(FontStyle.Italic))
                {
                    outStyle = FontStyle.Italic.ToString();
                }

                if (!string.IsNullOrEmpty(textFormat.WpfWeight) && ((textFormat.WpfWeight != "Normal") && (textFormat.WpfWeight != "Regular")))
                {
                    outWeight = textFormat.WpfWeight;
                }

                if (!string.IsNullOrEmpty(textFormat.WpfStyle) && ((textFormat.WpfStyle != "Normal") && (textFormat.WpfStyle != "Regular")))
                {
                    outStyle = textFormat.WpfStyle;
                }

                if (!string.IsNullOrEmpty(textFormat.WpfStretch) && ((textFormat.WpfStretch != "Normal") && (textFormat.WpfStretch != "Regular")))
                {
                    outStretch = textFormat.WpfStretch;
                }
            }
        }


        /// <summary>
        /// Returns true whenever a frame exists, even if neither color parses; with no format or no
        /// frame, all outputs are transparent with zero thickness.
        /// </summary>
        public static bool GetTextFormatFrame(TextFormat textFormat, out Color backColor, out Color borderColor, out float borderThickness)
        {
            bool result = false;
            var frame = textFormat != null ? textFormat.Frame : null;
            if(null != frame)
            {
                result = true;
                Color colorAttempt = Color.Transparent;
                string colorString = frame.BackColorHtml;
                if (!string.IsNullOrEmpty(colorString) && TryParseColor(colorString, ref colorAttempt))
                {
                    backColor = colorAttempt;
                }
                else
                {
                    backColor = Color.Transparent;
                }

                colorString = frame.BorderColorHtml;
                // A border gets thickness 1 only when its color parses; otherwise it is
                // transparent with thickness 0.
                if (!string.IsNullOrEmpty(colorString) && TryParseColor(colorString, ref colorAttempt))
                {
                    borderColor = colorAttempt;
                    borderThickness = 1.0f;
                }
                else
                {
                    borderColor = Color.Transparent;
                    borderThickness = 0.0f;
                }
            }    
            else
            {
                backColor = Color.Transparent;
                borderColor = Color.Transparent;
                borderThickness = 0.0f;
            }    
            return result;
        }


        /// <summary>
        /// On failure it returns false and leaves parsedColor as it was passed in.
        /// </summary>
        public static bool TryParseColor(string strColor, ref Color parsedColor)
        {
            if (string.IsNullOrEmpty(strColor))
            {
                return false;
            }

            // get a purely hex-based string, because we need to handle a "0x" prefix first
            string sanitizedColorString = strColor.Replace("0x", "").TrimStart('#');
            // hex parsing doesn't handle the opacity
            if (sanitizedColorString.Length == 6)
            {
                // Six hex digits get an opaque FF prefix so that they read as AARRGGBB; strings of
                // any other length are parsed as written.
                sanitizedColorString = "FF" + sanitizedColorString;
            }

            uint hexColor;
            if (uint.TryParse(sanitizedColorString, System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture, out hexColor))
            {
                Color adjustedColor = new Color();
                // Reorders ARGB into the XNA packed layout, which holds red in the low byte:
                // "#112233" becomes 0xFF112233, and swapping the low and third bytes gives
                // 0xFF332211, that is R 0x11, G 0x22, B 0x33, A 0xFF.
                adjustedColor.PackedValue = (hexColor & 0xFF00FF00) | ((hexColor & 0x000000FF) << 16) | ((hexColor & 0x00FF0000) >> 16);
                parsedColor = adjustedColor;
                return true;
            }

            try
            {
                // Reached for text that is not hex, such as a color name; any converter exception
                // is swallowed and the method returns false.
                object colorObj = new System.Drawing.ColorConverter().ConvertFrom(strColor);
                if (colorObj != null)
                {
                    parsedColor = new Color(((System.Drawing.Color)colorObj).R,((System.Drawing.Color)colorObj).G,((System.Drawing.Color)colorObj).B,((System.Drawing.Color)colorObj).A);
                    return true;
                }
            }
            catch (Exception)
            {
            }  
            return false;
        }
    }
}
