using ContentManager.DataModel;

namespace ZalvaTro.Serialization
{
    /// <summary>
    /// Turns the values that scripts and variables hold into the data model objects they stand for.
    /// </summary>
    public static partial class ConverterHelper
    {
        /// <summary>
        /// A text format from its JSON form or its external property string; null (and false) when
        /// the value is neither.
        /// </summary>
        public static bool ConvertTextFormatValueToTextFormatInstance(string value, out TextFormat textFormat)
        {
            return JsonSerializer.TryParseJsonString(value, out textFormat);
        }
    }
}
