using System;
using System.Globalization;


namespace ContentManager.Util
{
    /// <summary>
    /// The I18n class wraps all internationalization code in a single place for ease of maintenance. Currently,  it is tuned to 
    /// handing decimal number parsing.
    /// </summary>
    public static class I18n
    {
        /// <summary>
        /// This field represents the invariant culture. Useful for code that parses pre-determined strings and files.
        /// </summary>
        public static readonly CultureInfo InvariantCulture = CultureInfo.InvariantCulture;

        /// <summary>
        /// This field represents the current user's local culture. Useful for code that displays end user UI. This  field
        /// is useful for code that displays UI messages to the end-user.
        /// </summary>
        public static readonly CultureInfo LocalCulture = CultureInfo.CurrentCulture;

        /// <summary>
        /// This field represents a standard US culture. Useful for code that parses US-formatted string representations.
        /// </summary>
        public static readonly CultureInfo UsCulture = CultureInfo.CreateSpecificCulture("en-US");

        /// <summary>
        /// Tries to parse the string as a number and store it into the value variable. First, it tries the user's local
        /// settings, then US settings, then invariant. If it fails in all menthods, the method returns false and the value
        /// parameter will always be set to zero. If it was possible to parse in one of the cultures, the method returns true and
        /// the value variable will contain the number.
        /// </summary>
        /// <param name="text">
        /// The text to parse.
        /// </param>
        /// <param name="value">
        /// The output variable that contains the number, if parsing is successful.
        /// </param>
        /// <returns>
        /// True if the method was successful, otherwise false.
        /// </returns>
        public static bool TryParseDouble(String text, out double value)
        {
            // The order matters because the first culture that succeeds wins. With AllowThousands,
            // "1,234" under the US culture is 1234, but a local culture that uses a comma as its
            // decimal separator would read it first as 1.234. If all three fail, value is left at
            // zero from the last attempt.
            return double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, LocalCulture, out value) ||
                   double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, UsCulture, out value) ||
                   double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, InvariantCulture, out value);
        }

        /// <summary>
        /// Tries to parse the string as a number and store it into the value variable. First, it tries the user's local
        /// settings, then US settings, then invariant. If it fails in all menthods, the method returns false and the value
        /// parameter will always be set to zero. If it was possible to parse in one of the cultures, the method returns true and
        /// the value variable will contain the number.
        /// </summary>
        /// <param name="text">
        /// The text to parse.
        /// </param>
        /// <param name="value">
        /// The output variable that contains the number, if parsing is successful.
        /// </param>
        /// <returns>
        /// True if the method was successful, otherwise false.
        /// </returns>
        public static bool TryParseFloat(String text, out float value)
        {
            // The cultures are tried in the same order and with the same styles as TryParseDouble,
            // so the same text maps the same way, only at float precision.
            return float.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, LocalCulture, out value) ||
                   float.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, UsCulture, out value) ||
                   float.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, InvariantCulture, out value);
        }


        /// <summary>
        /// Parses the string representation of a floating point number. First, it parses the string using the local  culture.
        /// If that fails, it then tries to parse using the US culature. If this also fails, it tries to parse using the standard
        /// invariant culture. If parsing fails with all methods, an exception is thrown.
        /// </summary>
        /// <param name="text">
        /// The text to parse.
        /// </param>
        /// <returns>
        /// The resulting value from the first parser in the list that succeeds.
        /// </returns>
        public static float ParseFloat(String text)
        {
            // Only FormatException moves on to the next culture. Other exceptions, such as
            // ArgumentNullException for null text, pass straight out of the first attempt without
            // trying the others.
            float value = 0;

            try
            {
                value = float.Parse(text, LocalCulture);
            }
            catch (FormatException)
            {
                try
                {
                    value = float.Parse(text, UsCulture);
                }
                catch (FormatException)
                {
                    try
                    {
                        value = float.Parse(text, InvariantCulture);

                    }
                    catch (FormatException)
                    {
                        // The message includes the rejected text and the local culture name, to
                        // help trace input from the user's locale.
                        throw new FormatException("Unable to parse floating point number from text \"" + text + "\" using standard culture plus \"" + LocalCulture + "\".");
                    }
                }
            }

            return value;
        }
        /// <summary>
        /// Tries to parse the string as an integer and store it into the value variable. First, it tries the user's local
        /// settings, then US settings, then invariant. If it fails in all methods, the method returns false and the value
        /// parameter will always be set to zero. If it was possible to parse in one of the cultures, the method returns true and
        /// the value variable will contain the number.
        /// </summary>
        /// <param name="text">
        /// The text to parse.
        /// </param>
        /// <param name="value">
        /// The output variable that contains the number, if parsing is successful.
        /// </param>
        /// <returns>
        /// True if the method was successful, otherwise false.
        /// </returns>
        public static bool TryParseInt(String text, out int value)
        {
            // A null provider selects the local, then US, then invariant fallback.
            return TryParseInt(text, null, out value);
        }

        /// <summary>
        /// Tries to parse the string as an integer and store it into the value variable. First, it tries the user's local
        /// settings, then US settings, then invariant. If it fails in all methods, the method returns false and the value
        /// parameter will always be set to zero. If it was possible to parse in one of the cultures, the method returns true and
        /// the value variable will contain the number.
        /// </summary>
        /// <param name="text">
        /// The text to parse.
        /// </param>
        /// <param name="value">
        /// The output variable that contains the number, if parsing is successful.
        /// </param>
        /// <param name="numberFormat">
        /// The IFormatProvider object that represents the culture to use when parsing.
        /// Pass null to let the parser check using local culture, then US culture, then invariant culture.
        /// </param>
        /// <returns>
        /// True if the method was successful, otherwise false.
        /// </returns>
        public static bool TryParseInt(String text, IFormatProvider numberFormat, out int value)
        {
            if (numberFormat != null)
            {
                // An explicit provider is used alone, with no fallback to the other cultures.
                return int.TryParse(text, NumberStyles.Integer, numberFormat, out value);
            }

            // NumberStyles.Integer allows no thousands separators, so "1,000" fails in all three
            // cultures, unlike the floating-point methods.
            return int.TryParse(text, NumberStyles.Integer, LocalCulture, out value) ||
                   int.TryParse(text, NumberStyles.Integer, UsCulture, out value) ||
                   int.TryParse(text, NumberStyles.Integer, InvariantCulture, out value);
        }

        /// <summary>
        /// Parses the string representation of an integer.
        /// </summary>
        /// <param name="text">
        /// The text to parse.
        /// </param>
        /// <param name="numberFormat">
        /// The IFormatProvider object that represents the culture to use when parsing.
        /// Pass null to let the parser check using local culture, then US culture, then invariant culture.
        /// </param>
        /// <returns>
        /// The parsed value.
        /// </returns>
        public static int ParseInt(String text, IFormatProvider numberFormat)
        {
            if (numberFormat == null)
            {
                // A null provider delegates to the fallback chain rather than to int.Parse with
                // the current culture.
                return ParseInt(text);
            }

            // This uses int.Parse's default integer style, so a group separator is rejected here
            // too.
            return int.Parse(text, numberFormat);
        }

        /// <summary>
        /// Parses the string representation of an integer. First, it parses the string using the local  culture.
        /// If that fails, it then tries to parse using the US culature. If this also fails, it tries to parse using the standard
        /// invariant culture. If parsing fails with all methods, an exception is thrown.
        /// </summary>
        /// <param name="text">
        /// The text to parse.
        /// </param>
        /// <returns>
        /// The resulting value from the first parser in the list that succeeds.
        /// </returns>
        public static int ParseInt(String text)
        {
            int value = 0;

            try
            {
                // Only FormatException triggers the next culture. An out-of-range value such as
                // "3000000000" raises OverflowException, which propagates immediately without
                // trying the other cultures.
                value = int.Parse(text, LocalCulture);
            }
            catch (FormatException)
            {
                try
                {
                    value = int.Parse(text, UsCulture);
                }
                catch (FormatException)
                {
                    try
                    {
                        value = int.Parse(text, InvariantCulture);
                    }
                    catch (FormatException)
                    {
                        throw new FormatException("Unable to parse integer from text \"" + text + "\" using standard culture plus \"" + LocalCulture + "\".");
                    }
                }
            }

            return value;
        }
    }
}
