/*
 * Converts System.Drawing.Color to and from a JSON string for Newtonsoft.Json, writing alpha-first
 * hex and reading it back through a shared parser.
 */
using System;
using System.Drawing;
using Newtonsoft.Json;
using CommonShared;

namespace RENRORIX.RENRORIXDownload
{
    public class JsonColorConverter : JsonConverter
    {
        public override bool CanConvert(Type objecType)
        {
            return objecType == typeof(Color);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var color = (Color)value;
            // Each channel becomes two uppercase hex digits in A, R, G, B order, so opaque red is
            // written as "#FFFF0000".
            writer.WriteValue($"#{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}");
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A failed parse returns Color.Empty, and a token that is not a string reaches the
            // parser as null.
            return MiscUtilityFunctions.TryParseColor(reader.Value as string, out Color color) ? color : Color.Empty;
        }
    }

}
