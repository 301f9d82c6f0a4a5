using System.Text.RegularExpressions;

namespace AlvoNo.Wayfinding.Markers
{
    public static class StringExtensions
    {
        /// <summary>
        /// The text with every line break written as a full carriage return and line feed pair.
        /// </summary>
        public static string EnsureFullNewLine(this string text)
        {
            return text == null ? null : Regex.Replace(text, "\r\n|\r|\n", "\r\n");
        }
    }
}
