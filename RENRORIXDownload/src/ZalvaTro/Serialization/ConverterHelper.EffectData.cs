using System;
using System.Collections.Generic;
using ContentManager.DataModel;
using JSONSharp;
using JSONSharp.Collections;
using JSONSharp.Values;

namespace ZalvaTro.Serialization
{
    public static partial class ConverterHelper
    {
        /// <summary>
        /// An effect from its JSON form, {"name": ..., "attributes": {...}} as in a text format's
        /// "effect"; null when the text is empty or cannot be read.
        /// </summary>
        public static EffectData GetEffectDataFromJson(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            try
            {
                // A root that is not an object, a missing or non-string name, or a non-string
                // attribute value throws here or below and lands in the catch, so the caller gets
                // null, never a partly filled effect.
                var effect = (JSONObjectCollection)JSONUtil.Parse(json);
                var effectData = new EffectData();
                effectData.Name = ((JSONStringValue)effect.Get("name")).Value;
                // Attributes are optional; without them the effect carries only its name.
                if (effect.Get("attributes") != null)
                {
                    foreach (KeyValuePair<JSONStringValue, JSONValue> attribute in ((JSONObjectCollection)effect.Get("attributes")).Collection)
                    {
                        effectData.Attributes[attribute.Key.Value] = ((JSONStringValue)attribute.Value).Value;
                    }
                }
                return effectData;
            }
            catch (Exception e)
            {
                Logging.Logger?.Warn(string.Format("Unable to parse string \"{0}\" as an effect.", json), e);
                return null;
            }
        }
    }
}
