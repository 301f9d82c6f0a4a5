using System.Drawing;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using JSONSharp;
using JSONSharp.Values;

namespace ZalvaTro.Serialization
{
    public static partial class JsonSerializer
    {
        /// <summary>Converts a value to JSON by its run-time type: the model types with their own
        /// JSON form, otherwise the plain JSON value (text, number, boolean, date, enum name or array).</summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>JSONValue representation of the value; a JSON null string for null.</returns>
        public static JSONValue ToJson(object value)
        {
            switch (value)
            {
                case null:
                    return new JSONStringValue(null);
                case TextFormat textFormat:
                    return textFormat.ToJson();
                case DynamicUrl dynamicUrl:
                    return dynamicUrl.ToJson();
                case Point point:
                    return point.ToJson();
                case Size size:
                    return size.ToJson();
                case User user:
                    return user.ToJson();
                case Interruption interruption:
                    return interruption.ToJson();
                case Recurrence recurrence:
                    return recurrence.ToJson();
                case RangePattern rangePattern:
                    return rangePattern.ToJson();
                case PlayerCommandBehavior behavior:
                    return behavior.ToJson();
                default:
                    return JSONUtil.GetJSONValue(value);
            }
        }
    }
}
