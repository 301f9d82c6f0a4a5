using System;
using System.Drawing;
using System.Globalization;

namespace ContentManager.Util
{
    /// <summary>
    /// Text forms of colours, sizes and rectangles as they are stored in XML and JSON.
    /// </summary>
    public static class Forms
    {
        private const string DefaultSeparator = ",";

        /// <summary>
        /// "#RRGGBB" for an opaque colour, "#AARRGGBB" otherwise; an empty colour gives "".
        /// </summary>
        public static string ColorToText(Color color)
        {
            // Only Color.Empty gives "". A transparent black still gives "#00000000".
            if (color.IsEmpty)
            {
                return String.Empty;
            }
            // In the eight-digit form, alpha comes first, as ColorFromText expects. For example,
            // red at alpha 128 gives "#80FF0000".
            return color.A == 255
                ? String.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B)
                : String.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// Reads "#RRGGBB", "#AARRGGBB" (also with a "0x" prefix) or a colour name such as "White".
        /// Empty or unreadable text gives Color.Empty.
        /// </summary>
        public static Color ColorFromText(string text)
        {
            if (String.IsNullOrWhiteSpace(text))
            {
                return Color.Empty;
            }
            text = text.Trim();
            string hex = null;
            if (text.StartsWith("#"))
            {
                hex = text.Substring(1);
            }
            else if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                hex = text.Substring(2);
            }

            uint value;
            if (hex != null)
            {
                // Only six or eight digits are read, so a short form such as "#FFF" gives
                // Color.Empty.
                if ((hex.Length == 6 || hex.Length == 8) && UInt32.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
                {
                    if (hex.Length == 6)
                    {
                        // Six digits mean opaque: "#FF0000" becomes 0xFFFF0000.
                        value |= 0xFF000000;
                    }
                    // unchecked because any alpha of 128 or more sets the sign bit of the int; the
                    // bits are kept as they are.
                    return Color.FromArgb(unchecked((int)value));
                }
                return Color.Empty;
            }

            Color named = Color.FromName(text);
            // FromName returns a colour even for an unknown name, so only known names are let
            // through.
            return named.IsKnownColor ? named : Color.Empty;
        }

        public static string RectangleToText(this Rectangle rectangle)
        {
            return RectangleToText(rectangle, null, DefaultSeparator);
        }

        public static string RectangleToText(this Rectangle rectangle, IFormatProvider provider)
        {
            return RectangleToText(rectangle, provider, DefaultSeparator);
        }

        public static string RectangleToText(this Rectangle rectangle, string separator)
        {
            return RectangleToText(rectangle, null, separator);
        }

        /// <summary>
        /// "X,Y,Width,Height" with the given separator (a comma when null).
        /// </summary>
        public static string RectangleToText(this Rectangle rectangle, IFormatProvider provider, string separator)
        {
            return JoinNumbers(provider, separator, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
        }

        public static Rectangle RectangleFromText(string text, IFormatProvider provider)
        {
            return RectangleFromText(text, provider, DefaultSeparator);
        }

        /// <summary>
        /// Reads the form written by RectangleToText; throws FormatException when it does not fit.
        /// </summary>
        public static Rectangle RectangleFromText(string text, IFormatProvider provider, string separator)
        {
            Rectangle result;
            if (!TryRectangleFromText(text, provider, separator, out result))
            {
                throw new FormatException("Not a rectangle: \"" + text + "\".");
            }
            return result;
        }

        public static bool TryRectangleFromText(this string text, string separator, out Rectangle rectangle)
        {
            return TryRectangleFromText(text, null, separator, out rectangle);
        }

        public static bool TryRectangleFromText(string text, IFormatProvider provider, string separator, out Rectangle rectangle)
        {
            int[] numbers;
            if (TrySplitNumbers(text, provider, separator, 4, out numbers))
            {
                rectangle = new Rectangle(numbers[0], numbers[1], numbers[2], numbers[3]);
                return true;
            }
            // Rectangle.Empty is also what "0,0,0,0" parses to, so callers must check the return
            // value.
            rectangle = Rectangle.Empty;
            return false;
        }

        /// <summary>
        /// "Width,Height".
        /// </summary>
        public static string SizeToText(Size size, IFormatProvider provider = null)
        {
            return JoinNumbers(provider, DefaultSeparator, size.Width, size.Height);
        }

        public static bool TrySizeFromText(string text, IFormatProvider provider, out Size size)
        {
            int[] numbers;
            if (TrySplitNumbers(text, provider, DefaultSeparator, 2, out numbers))
            {
                size = new Size(numbers[0], numbers[1]);
                return true;
            }
            size = Size.Empty;
            return false;
        }

        /// <summary>
        /// True for null, empty or white-space text and for the all-zero Guid in any Guid format.
        /// </summary>
        public static bool IsNullOrEmptyGuid(string guidText)
        {
            if (String.IsNullOrWhiteSpace(guidText))
            {
                return true;
            }
            Guid guid;
            // Non-empty text that is not a Guid gives false.
            return Guid.TryParse(guidText, out guid) && guid == Guid.Empty;
        }

        private static string JoinNumbers(IFormatProvider provider, string separator, params int[] numbers)
        {
            // Writing and reading both fall back to the current culture. Use the same provider on
            // both sides, or negative numbers may not read back.
            provider = provider ?? CultureInfo.CurrentCulture;
            var texts = new string[numbers.Length];
            for (int i = 0; i < numbers.Length; i++)
            {
                texts[i] = numbers[i].ToString(provider);
            }
            return String.Join(separator ?? DefaultSeparator, texts);
        }

        private static bool TrySplitNumbers(string text, IFormatProvider provider, string separator, int count, out int[] numbers)
        {
            // numbers stays null on every false return.
            numbers = null;
            if (String.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            // Empty fields are kept, so "1,,2,3" gives four fields and then fails to parse instead
            // of shrinking to three.
            string[] fields = text.Split(new[] { separator ?? DefaultSeparator }, StringSplitOptions.None);
            // The count must match exactly; "1,2,3,4,5" is not a rectangle.
            if (fields.Length != count)
            {
                return false;
            }
            var result = new int[count];
            for (int i = 0; i < count; i++)
            {
                // NumberStyles.Integer allows a sign and surrounding spaces but no thousands
                // separators or decimals.
                if (!Int32.TryParse(fields[i].Trim(), NumberStyles.Integer, provider ?? CultureInfo.CurrentCulture, out result[i]))
                {
                    return false;
                }
            }
            numbers = result;
            return true;
        }
    }
}
