/*
 * Converts data-model objects to and from JSONSharp value trees, mostly by reflecting over
 * properties marked with ExternalPropertyAttribute. On the way out, ToJson(Type, object) turns
 * lists into arrays; other objects go through SerializeProperties, which calls ToJson(Type,
 * object) again for each marked property and tags objects with a "type" name. TextFormat,
 * FormatTemplateRegionBorder, dictionaries, DataFormat, recurrences, points and users get their
 * own shapes. On the way in, the object FromJson extension builds an instance from a "type" key
 * when given null, then sets each marked property from the key its attribute names. The static
 * constructor builds a shared DataFormat template that every DataFormat serialization starts from,
 * and text formats and dynamic URLs also have standalone JSON string forms with their own parse
 * and TryParse methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Drawing;
using System.Security;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.DataModel.Wayfinding;
using ContentManager.Util;
using JSONSharp;
using JSONSharp.Collections;
using JSONSharp.Values;

namespace ZalvaTro.Serialization
{
    /// <summary>JSON ser__lizer converts objects to JSON and back to objects again.</summary>
    public static partial class JsonSerializer
    {
        /// <summary>
        /// Merged marked properties of every DataFormat subtype, plus a "types" array of their
        /// simple names. It is written only in the static constructor and afterwards only read, as
        /// the base of each DataFormat.ToJson result.
        /// </summary>
        private static readonly JSONObjectCollection _jsonDataFormatTemplate;

        /// <summary>Static JSON serializer constructor. Builds up JSON response template for DataFormat serializations.</summary>
        static JsonSerializer()
        {
            // The runtime runs this once, before any member of the class is used, so the template
            // is complete before the first DataFormat.ToJson call.
            _jsonDataFormatTemplate = new JSONObjectCollection();

            // bind all dataformat property types first
            IList<Type> orderedDataType = DataFormat.GetTypesInPriorityOrder();
            JSONArrayCollection allowedDataFormatTypesValues = new JSONArrayCollection();
            Assembly assem = typeof(DataFormat).Assembly;
            // Types are visited in priority order and assigned by indexer, so when two formats
            // expose the same key, the type visited later wins. For example, if the first and
            // third types both declare a key, the template holds the third type's default value.
            foreach (Type t in orderedDataType)
            {
                allowedDataFormatTypesValues.Add(new JSONStringValue(t.Name));
                // Each DataFormat subtype needs a public parameterless constructor; the values of
                // that fresh instance become the template's default values.
                JSONObjectCollection properties = SerializeProperties((DataFormat)Activator.CreateInstance(t));
                foreach (KeyValuePair<JSONStringValue, JSONValue> property in properties.Collection)
                    _jsonDataFormatTemplate.Collection[property.Key] = property.Value;
            }
            _jsonDataFormatTemplate.Add(new JSONStringValue("types"), allowedDataFormatTypesValues);
        }

        /// <summary>Converts a value to JSON.</summary>
        /// <param name="value">Value to convert.</param>
        /// <param name="propInfo">Propertyinfo used to convert the value.</param>
        /// <param name="dataHelper">The DataHelper.</param>
        /// <returns>JSONValue representation of the value.</returns>
        public static JSONValue ToJson(object value, PropertyInfo propInfo, IDataLookupHelper dataHelper)
        {
            JSONValue jsonValue;
            // These types must keep their declared-type handling, so they are routed to
            // ToJson(Type, object) with the property's declared type. Recurrence, TextFormat and
            // FormatTemplateRegionBorder are matched by declared type, so a null value still gets
            // its type-specific shape. propInfo is only dereferenced when the value is none of the
            // first five kinds, so it must be non-null in that case.
            if (value is DynamicUrl || value is IDictionary || value is SftpConnectionProperties || 
                value is RouteAnimation || value is Point || propInfo.PropertyType == typeof(ContentManager.DataModel.Recurrence) || 
                propInfo.PropertyType == typeof(TextFormat) || propInfo.PropertyType == typeof(FormatTemplateRegionBorder))
            {
                jsonValue = ToJson(propInfo.PropertyType, value);
            }
            else if (value is DataFormat)
            {
                // DataFormat values need the lookup helper to list the available maps, so they use
                // the template-based overload.
                jsonValue = ((DataFormat) value).ToJson(dataHelper);
            }
            else
            {
                // Null is written as a JSON string holding null. The object FromJson reader treats
                // that as null for nullable properties and does not reject it as unsupported.
                jsonValue = value == null ? new JSONStringValue(null) : ToJson(value);
            }
            return jsonValue;
        }

        /// <summary>Converts a JSONValue back to an object.</summary>
        /// <typeparam name="T">The type to be returned. A new instance of this type is created. Note: T must have a default ctor.</typeparam>
        /// <param name="jsonValue">The JSONValue to convert back from.</param>
        /// <returns>An T instance with its properties filled from the specified JSONValue.</returns>
        /// <exception cref="System.NotSupportedException">Thrown if the specified type is not supported for JSON conversion.</exception>
        public static T FromJson<T>(JSONValue jsonValue) where T : new()
        {
            // T is created before the type check, so its constructor runs even when the type turns
            // out to be unsupported. Only DynamicUrl (including subclasses) and
            // IDictionary<string, string> are filled; anything else throws NotSupportedException.
            T obj = new T();
            if (obj is DynamicUrl)
                FillProperties(obj as DynamicUrl, jsonValue);
            else if (obj is IDictionary<string, string>)
                FillProperties(obj as IDictionary<string, string>, jsonValue);
            else
                throw new NotSupportedException("The type is not supported for JSON conversion.");
            
            return obj;
        }

        #region To/From JSON

        /// <summary>Serializes a TextFormat object to the ZalvaTro.Serialization.JsonString representation.</summary>
        /// <param name="textFormat">TextFormat to serialize to JSON.</param>
        /// <returns>The ZalvaTro.Serialization.JsonString JSON string representation or null if input is null.</returns>
        public static JSONObjectCollection ToJson(this TextFormat textFormat)
        {
            // A null TextFormat gives a null result, not a JSON value.
            if (textFormat == null)
                return null;
 
            // These key names must match ParseJsonString. That parser requires fontFamily,
            // fontSize, fontColor and textAlignment, and treats the other style keys, frame and
            // effect as optional.
            JSONObjectCollection json = new JSONObjectCollection();
            json.Add(new JSONStringValue("fontFamily"), new JSONStringValue(textFormat.FamilyName));
            json.Add(new JSONStringValue("fontSize"), new JSONNumberValue(textFormat.SizeInPoints));
            json.Add(new JSONStringValue("fontStretch"), new JSONStringValue(textFormat.WpfStretch));
            json.Add(new JSONStringValue("fontStyle"), new JSONStringValue(textFormat.WpfStyle));
            json.Add(new JSONStringValue("fontWeight"), new JSONStringValue(textFormat.WpfWeight));
            json.Add(new JSONStringValue("textDecoration"), new JSONStringValue(textFormat.WpfDecorations));
            json.Add(new JSONStringValue("fontColor"), new JSONStringValue(textFormat.ForeColorHtml));
            // The enum name is written, and the parser reads it back with a case-sensitive
            // Enum.Parse, so the names round-trip exactly.
            json.Add(new JSONStringValue("textAlignment"), new JSONStringValue(textFormat.Alignment.ToString()));
            json.Add(new JSONStringValue("textAutoSize"), new JSONBoolValue(textFormat.AutoSize));
            // The variable key is written only for a non-blank name; whitespace-only names are
            // omitted.
            if (!string.IsNullOrWhiteSpace(textFormat.VariableName))
                json.Add(new JSONStringValue("variable"), new JSONStringValue(textFormat.VariableName));

            if (textFormat.Frame != null)
            {
                // The frame class name must contain "LabelFrame". Cutting it there gives the short
                // name the parser switches on; for example, CircleLabelFrame is written as
                // "Circle".
                string type = textFormat.Frame.GetType().Name;
                type = type.Substring(0, type.IndexOf("LabelFrame"));
                JSONObjectCollection frame = new JSONObjectCollection();
                frame.Add(new JSONStringValue("type"), new JSONStringValue(type));
                frame.Add(new JSONStringValue("backgroundColor"), new JSONStringValue(textFormat.Frame.BackColorHtml));
                frame.Add(new JSONStringValue("borderColor"), new JSONStringValue(textFormat.Frame.BorderColorHtml));

                json.Add(new JSONStringValue("frame"), frame);
            }

            if (textFormat.Effect != null)
            {
                JSONObjectCollection effect = new JSONObjectCollection();
                effect.Add(new JSONStringValue("name"), new JSONStringValue(textFormat.Effect.Name));
                // The attributes object is written only when there is at least one attribute, and
                // the parser accepts its absence.
                if (textFormat.Effect.Attributes != null && textFormat.Effect.Attributes.Any())
                {
                    JSONObjectCollection attributes = new JSONObjectCollection();
                    foreach (var attribute in textFormat.Effect.Attributes)
                        attributes.Add(new JSONStringValue(attribute.Key), new JSONStringValue(attribute.Value));

                    effect.Add(new JSONStringValue("attributes"), attributes);
                }

                json.Add(new JSONStringValue("effect"), effect);
            }
            return json;
        }

        /// <summary>Serializes a DynamicUrl object to the ZalvaTro.Serialization.JsonString representation.</summary>
        /// <param name="dynamicUrl">DynamicUrl to serialize to JSON.</param>
        /// <returns>The ZalvaTro.Serialization.JsonString JSON string representation or null if input is null.</returns>
        public static JSONObjectCollection ToJson(this DynamicUrl dynamicUrl)
        {
            // A null DynamicUrl gives a null result, not a JSON value.
            if (dynamicUrl == null)
                return null;

            JSONObjectCollection json = new JSONObjectCollection();
            // This is the standalone string form read by ParseJsonStringAsDynamicUrl. It uses
            // plain keys, unlike the property-style keys that FillProperties also accepts.
            json.Add(new JSONStringValue("cacheData"), new JSONBoolValue(dynamicUrl.CacheData));
            json.Add(new JSONStringValue("path"), new JSONStringValue(dynamicUrl.Path));
            json.Add(new JSONStringValue("useUploadData"), new JSONBoolValue(dynamicUrl.UseUploadData));
            json.Add(new JSONStringValue("method"), new JSONStringValue(dynamicUrl.Method.ToString()));
            json.Add(new JSONStringValue("deploymentBehavior"), new JSONStringValue(dynamicUrl.DeploymentBehavior.ToString()));
            if (dynamicUrl.DeploymentBehaviorVariableName != null)
                json.Add(new JSONStringValue("deploymentBehaviorVariableName"), new JSONStringValue(dynamicUrl.DeploymentBehaviorVariableName));

            // The plain values are tested for null, but their encrypted forms are what gets
            // written. The connection string and command text therefore leave this method only in
            // encrypted form.
            if (dynamicUrl.ConnectionString != null)
                json.Add(new JSONStringValue("connectionString"), new JSONStringValue(dynamicUrl.EncryptedConnectionString));
            if (dynamicUrl.CommandText != null)
                json.Add(new JSONStringValue("commandText"), new JSONStringValue(dynamicUrl.EncryptedCommandText));

            if (dynamicUrl.UploadData != null)
                json.Add(new JSONStringValue("uploadData"), new JSONStringValue(dynamicUrl.UploadData));
            if (dynamicUrl.Username != null)
                json.Add(new JSONStringValue("username"), new JSONStringValue(dynamicUrl.Username));
            // The password is stored under the "extendedProperties" key, and
            // ParseJsonStringAsDynamicUrl reads it back from that same key.
            if (dynamicUrl.Password != null)
                json.Add(new JSONStringValue("extendedProperties"), new JSONStringValue(dynamicUrl.Password));
            if (dynamicUrl.Domain != null)
                json.Add(new JSONStringValue("domain"), new JSONStringValue(dynamicUrl.Domain));
            // Headers and Query are used without null checks, so both must be non-null; each is
            // written only when it has entries.
            if (dynamicUrl.Headers.Any())
            {
                JSONObjectCollection headers = new JSONObjectCollection();
                foreach (var header in dynamicUrl.Headers)
                    headers.Add(new JSONStringValue(header.Key), new JSONStringValue(header.Value));
                json.Add(new JSONStringValue("headers"), headers);
            }
            if (dynamicUrl.Query.Any())
            {
                JSONObjectCollection query = new JSONObjectCollection();
                // Query values are taken from QueryCollection rather than from the Query entries
                // themselves, and each is written as a plain string. When parsed back, every query
                // entry becomes a DynamicUrlLiteral holding that text.
                var queryParameters = dynamicUrl.QueryCollection(null);
                foreach (string key in queryParameters.Keys)
                    query.Add(new JSONStringValue(key), new JSONStringValue(queryParameters[key]));
                json.Add(new JSONStringValue("query"), query);
            }

            return json;
        }

        /// <summary>
        /// Returns null only for null or empty input. On any parse or cast failure it logs a
        /// warning and still returns the partly filled TextFormat: fields read before the failing
        /// key keep their values, and later ones keep their defaults. For example, if fontColor is
        /// missing, Get returns null, the .Value access throws, and the result keeps the family and
        /// size but no colour or alignment.
        /// </summary>
        private static TextFormat ParseJsonString(string json)
        {
            if (string.IsNullOrEmpty(json))
                return null;

            TextFormat tf = new TextFormat();

            try
            {
                // If the top-level JSON is not an object, this cast throws, and the catch below
                // handles it.
                JSONObjectCollection jsonObject = (JSONObjectCollection)JSONUtil.Parse(json);
                tf.FamilyName = ((JSONStringValue)jsonObject.Get("fontFamily")).Value;
                // The JSON number is read as a double and narrowed to float, so very precise sizes
                // lose digits.
                tf.SizeInPoints = (float)((JSONNumberValue)jsonObject.Get("fontSize")).Value;
                if (jsonObject.Get("fontStretch") != null)
                    tf.WpfStretch = ((JSONStringValue)jsonObject.Get("fontStretch")).Value;
                if (jsonObject.Get("fontStyle") != null)
                    tf.WpfStyle = ((JSONStringValue)jsonObject.Get("fontStyle")).Value;
                if (jsonObject.Get("fontWeight") != null)
                    tf.WpfWeight = ((JSONStringValue)jsonObject.Get("fontWeight")).Value;
                if (jsonObject.Get("textDecoration") != null)
                    tf.WpfDecorations = ((JSONStringValue)jsonObject.Get("textDecoration")).Value;
                tf.ForeColorHtml = ((JSONStringValue)jsonObject.Get("fontColor")).Value;
                // This parse is case-sensitive and requires textAlignment. The value must be an
                // exact ContentAlignment name such as "MiddleCenter".
                tf.Alignment = (ContentAlignment)Enum.Parse(typeof(ContentAlignment), ((JSONStringValue)jsonObject.Get("textAlignment")).Value);
                if (jsonObject.Get("textAutoSize") != null)
                    tf.AutoSize = ((JSONBoolValue)jsonObject.Get("textAutoSize")).Value;
 
                if (jsonObject.Get("frame") != null)
                {
                    var frame = (JSONObjectCollection)jsonObject.Get("frame");
                    EventListLabelFrame labelFrame = null;
                    // Only the three short names written by ToJson(TextFormat) are accepted. Any
                    // other name throws ArgumentException, which the catch logs, leaving Frame
                    // unset while the fields parsed earlier remain.
                    switch (((JSONStringValue)frame.Get("type")).Value)
                    {
                        case "Circle":
                            labelFrame = new CircleLabelFrame();
                            break;
                        case "Rectangle":
                            labelFrame = new RectangleLabelFrame();
                            break;
                        case "Square":
                            labelFrame = new SquareLabelFrame();
                            break;
                        default:
                            throw new ArgumentException(string.Format("Invalid frame type \"{0}\" supplied in JSON text format object.", ((JSONStringValue)frame.Get("type")).Value));
 
                    }
                    // backgroundColor and borderColor are both required once a frame is present;
                    // if either is missing, the catch below leaves the frame unset.
                    labelFrame.BackColorHtml = ((JSONStringValue)frame.Get("backgroundColor")).Value;
                    labelFrame.BorderColorHtml = ((JSONStringValue)frame.Get("borderColor")).Value;
                    tf.Frame = labelFrame;
                }
                if (jsonObject.Get("effect") != null)
                {
                    var effect = (JSONObjectCollection)jsonObject.Get("effect");
                    var effectData = new EffectData();
                    effectData.Name = ((JSONStringValue)effect.Get("name")).Value;
                    if (effect.Get("attributes") != null)
                    {
                        foreach (KeyValuePair<JSONStringValue, JSONValue> attribute in ((JSONObjectCollection)effect.Get("attributes")).Collection)
                        {
                            // Each attribute value must be a JSON string. Writing through the
                            // indexer replaces any entry with the same name already in Attributes.
                            effectData.Attributes[attribute.Key.Value] = ((JSONStringValue)attribute.Value).Value;
                        }
                    }
                    tf.Effect = effectData;
                }
            }
            catch (Exception e)
            {
                // Failures are logged here and not rethrown, which is why the TryParse wrapper
                // rarely sees an exception from this method.
                Logging.Logger.Warn(string.Format("Unable to parse string \"{0}\" as a text format object.", json), e);
            }

            return tf;
        }
 
        /// <summary>
        /// Every key is optional here: missing booleans become false, a missing path becomes null,
        /// and missing enums and strings keep the DynamicUrl defaults. Like ParseJsonString, a
        /// failure is logged and the partly filled object is returned.
        /// </summary>
        private static DynamicUrl ParseJsonStringAsDynamicUrl(string json)
        {
            if (string.IsNullOrEmpty(json))
                return null;

            DynamicUrl url = new DynamicUrl();

            try
            {
                JSONObjectCollection jsonObject = (JSONObjectCollection)JSONUtil.Parse(json);
                // If parsing yields no object, the DynamicUrl is returned with its default values.
                if (jsonObject != null)
                {
                    url.CacheData = jsonObject.Get("cacheData") != null ? ((JSONBoolValue)jsonObject.Get("cacheData")).Value : false;
                    url.Path = jsonObject.Get("path") != null ? ((JSONStringValue)jsonObject.Get("path")).Value : null;
                    url.UseUploadData = jsonObject.Get("useUploadData") != null ? ((JSONBoolValue)jsonObject.Get("useUploadData")).Value : false;
                    if (jsonObject.Get("method") != null)
                        url.Method = (DynamicUrl.RequestMethod)Enum.Parse(typeof(DynamicUrl.RequestMethod), ((JSONStringValue)jsonObject.Get("method")).Value);
                    if (jsonObject.Get("deploymentBehavior") != null)
                        url.DeploymentBehavior = (DeploymentBehavior)Enum.Parse(typeof(DeploymentBehavior), ((JSONStringValue)jsonObject.Get("deploymentBehavior")).Value);
                    if (jsonObject.Get("deploymentBehaviorVariableName") != null)
                        url.DeploymentBehaviorVariableName = ((JSONStringValue)jsonObject.Get("deploymentBehaviorVariableName")).Value;
                    if (jsonObject.Get("connectionString") != null)
                        url.EncryptedConnectionString = ((JSONStringValue)jsonObject.Get("connectionString")).Value;
                    if (jsonObject.Get("commandText") != null)
                        url.EncryptedCommandText = ((JSONStringValue)jsonObject.Get("commandText")).Value;
                    if (jsonObject.Get("uploadData") != null)
                        url.UploadData = ((JSONStringValue)jsonObject.Get("uploadData")).Value;
                    if (jsonObject.Get("username") != null)
                        url.Username = ((JSONStringValue)jsonObject.Get("username")).Value;
                    if (jsonObject.Get("extendedProperties") != null)
                        url.Password = ((JSONStringValue)jsonObject.Get("extendedProperties")).Value;
                    if (jsonObject.Get("domain") != null)
                        url.Domain = ((JSONStringValue)jsonObject.Get("domain")).Value;
                    if (jsonObject.Get("headers") != null)
                    {
                        var headers = (JSONObjectCollection)jsonObject.Get("headers");
                        foreach (KeyValuePair<JSONStringValue, JSONValue> jsonHeader in headers.Collection)
                            url.Headers[jsonHeader.Key.Value] = ((JSONStringValue)jsonHeader.Value).Value;
                    }
                    if (jsonObject.Get("query") != null)
                    {
                        var query = (JSONObjectCollection)jsonObject.Get("query");
                        foreach (KeyValuePair<JSONStringValue, JSONValue> jsonQuery in query.Collection)
                            url.Query[jsonQuery.Key.Value] = new DynamicUrlLiteral(((JSONStringValue)jsonQuery.Value).Value);
                    }
                }
            }
            catch (Exception e)
            {
                Logging.Logger.Warn(string.Format("Unable to parse string \"{0}\" as a dynamic url object.", json), e);
            }

            return url;
        }

        #endregion To/From JSON

        #region TryParse and Fill

        /// <summary>Tries to parse the specified JSON string into a text format. If it fails, it tries to
        /// load it as an external property.</summary>
        /// <param name="json">JSON text containing TextFormat data.</param>
        /// <param name="textFormat">The TextFormat built/loaded or null if unsuccessful.</param>
        /// <returns>True if the TextFormat could be built/loaded. Otherwise False.</returns>
        public static bool TryParseJsonString(string json, out TextFormat textFormat)
        {
            // The out value starts as null so that callers get null whenever the result is false.
            bool result = false;
            textFormat = null;

            try
            {
                // specified json is in JSON format
                if (json != null && json.StartsWith("{"))
                {
                    textFormat = ParseJsonString(json);
                    // ParseJsonString returns a TextFormat for any non-empty input, even when its
                    // failure was only logged, so this is true for every string that starts with
                    // '{'.
                    result = textFormat != null;
                }
                    // otherwise assume external property
                else
                    result = TextFormat.TryParsePropertyString(json, out textFormat);
            }
            catch(Exception e)
            {
                // Exceptions raised on the property-string path are logged here, and the method
                // returns false.
                Logging.Logger.WarnFormat("Exception when parsing TextFormat string {0}, exception={1}", json, e);
            }

            return result;
        }

        /// <summary>Tries to deserialize a DynamicUrl JSON string into a DynamicUrl object.</summary>
        /// <param name="json">JSON text containing DynamicUrl data.</param>
        /// <param name="dynamicUrl">The DynamicUrl build or null if unsuccessful.</param>
        /// <returns>True if the DynamicUrl could be built, otherwise False.</returns>
        public static bool TryParseJsonString(string json, out DynamicUrl dynamicUrl)
        {
            // ParseJsonStringAsDynamicUrl returns null only for null or empty input, so this
            // returns true for any other string, even when that parse logged a failure.
            bool result = false;
            dynamicUrl = null;
            try
            {
                dynamicUrl = ParseJsonStringAsDynamicUrl(json);
                result = dynamicUrl != null;
            }
            catch (Exception e)
            {
                Logging.Logger.WarnFormat("Exception when parsing DynamicUrl string {0}, exception={1}", json, e);
            }

            return result;
        }

        /// <summary>Fills a DynamicUrl object with the properties of the specified JSONValue.</summary>
        /// <param name="location">The DynamicUrl to fill.</param>
        /// <param name="jsonValue">The JSONValue representing the DynamicUrl.</param>
        private static void FillProperties(DynamicUrl location, JSONValue jsonValue)
        {
            // Reads both editor-style "property_" keys, some wrapped as {"value": ...}, and plain
            // keys, preferring the "property_" form when both exist. A non-object jsonValue makes
            // this cast throw. Keys of the wrong JSON kind are read with "as" and so count as
            // absent; for example, "cacheData":"true" is ignored because it is a string, not a
            // bool.
            JSONObjectCollection jsonLocation = (JSONObjectCollection)jsonValue;

            string jsonMethod = null;
            // The method may come as a plain string or as an object whose "value" holds the
            // string; other kinds leave the method unchanged.
            var jsonMethodValue = jsonLocation.Get("property_method");
            if (jsonMethodValue is JSONObjectCollection)
                jsonMethod = ((JSONStringValue)((JSONObjectCollection)jsonMethodValue).Get("value")).Value;
            else if (jsonMethodValue is JSONStringValue)
                jsonMethod = ((JSONStringValue)jsonMethodValue).Value;

            if(jsonMethod != null)
                location.SerializableMethod = jsonMethod;

            var jsonPath = jsonLocation.Get("property_path") as JSONStringValue;
            if (jsonPath == null)
                jsonPath = jsonLocation.Get("path") as JSONStringValue;
            if (jsonPath != null)
                location.Path = jsonPath.Value;

            var jsonConnectionString = jsonLocation.Get("connectionString") as JSONStringValue;
            // An empty connection string is skipped. A non-empty one must pass
            // DynamicUrl.IsEncrypted, otherwise SecurityException ends the fill, and the method
            // and path already set stay on the object.
            if (jsonConnectionString != null && !string.IsNullOrEmpty(jsonConnectionString.Value))
            {
                if (!DynamicUrl.IsEncrypted(jsonConnectionString.Value))
                {
                    throw new System.Security.SecurityException("Database connection string must be encrypted.");
                }
                location.SerializableConnectionString = jsonConnectionString.Value;
            }

            var jsonCommandText = jsonLocation.Get("commandText") as JSONStringValue;
            // The same encryption rule applies to the command text, so a plain SQL command ends
            // the fill with SecurityException.
            if (jsonCommandText != null && !string.IsNullOrEmpty(jsonCommandText.Value))
            {
                if (!DynamicUrl.IsEncrypted(jsonCommandText.Value))
                {
                    throw new System.Security.SecurityException("SQL command must be encrypted.");
                }
                location.SerializableCommandText = jsonCommandText.Value;
            }

            var jsonCacheData = jsonLocation.Get("cacheData") as JSONBoolValue;
            if (jsonCacheData != null)
                location.CacheData = jsonCacheData.Value;

            JSONStringValue jsonDeploymentBehavior = null;
            // This is a direct cast, not "as", so a property_deploymentBehavior that is present
            // but not an object throws InvalidCastException.
            var deploymentBehaviorJsonObj = ((JSONObjectCollection)jsonLocation.Get("property_deploymentBehavior"));
            if (deploymentBehaviorJsonObj != null)
                jsonDeploymentBehavior = deploymentBehaviorJsonObj.Get("value") as JSONStringValue;
            if (jsonDeploymentBehavior == null)
                jsonDeploymentBehavior = jsonLocation.Get("deploymentBehavior") as JSONStringValue;
            if (jsonDeploymentBehavior != null)
                location.DeploymentBehavior = (DeploymentBehavior)Enum.Parse(typeof(DeploymentBehavior), jsonDeploymentBehavior.Value, true);
            var jsonDomain = jsonLocation.Get("property_domain") as JSONStringValue;
            if (jsonDomain == null)
                jsonDomain = jsonLocation.Get("domain") as JSONStringValue;
            if (jsonDomain != null)
                location.Domain = jsonDomain.Value;
            var jsonPassword = jsonLocation.Get("property_password") as JSONStringValue;
            if (jsonPassword == null)
                jsonPassword = jsonLocation.Get("password") as JSONStringValue;
            if (jsonPassword != null)
                location.Password = jsonPassword.Value;
            var jsonUserName = jsonLocation.Get("property_userName") as JSONStringValue;
            if (jsonUserName == null)
                jsonUserName = jsonLocation.Get("userName") as JSONStringValue;
            if (jsonUserName != null)
                location.Username = jsonUserName.Value;
            var jsonUploadData = jsonLocation.Get("uploadData") as JSONStringValue;
            if (jsonUploadData != null)
                location.UploadData = jsonUploadData.Value;
            var jsonUseUploadData = jsonLocation.Get("useUploadData") as JSONBoolValue;
            if (jsonUseUploadData != null)
                location.UseUploadData = jsonUseUploadData.Value;
            // Query entries are read only when the target has no query entries yet; a target that
            // already has some keeps them and ignores the JSON query.
            if (location.Query.Count == 0)
            {
                var jsonQuery = jsonLocation.Get("query") as JSONObjectCollection;
                if (jsonQuery != null)
                {
                    foreach (KeyValuePair<JSONStringValue, JSONValue> item in jsonQuery.Collection)
                    {
                        var key = item.Key;
                        // Query values that are not objects are skipped without error.
                        var value = item.Value as JSONObjectCollection;
                        if (value != null)
                        {
                            var type = ((JSONStringValue)value.Get("type")).Value;
                            // The "type" text must be a full type name found in the assembly that
                            // defines DynamicUrlValue. Unknown names, and types not derived from
                            // DynamicUrlValue, leave urlValue null and reach the
                            // InvalidOperationException below.
                            var t = Assembly.GetAssembly(typeof(DynamicUrlValue)).GetType(type);
                            DynamicUrlValue urlValue = null;
                            if (t != null && typeof(DynamicUrlValue).IsAssignableFrom(t))
                                urlValue = (DynamicUrlValue)Activator.CreateInstance(t);
                            
                            if (urlValue is DynamicUrlMachineAttribute)
                                ((DynamicUrlMachineAttribute)urlValue).Name = ((JSONStringValue)value.Get("name")).Value;
                            else if (urlValue is DynamicUrlDateTime)
                            {
                                DynamicUrlDateTime valueAsDateTime = (DynamicUrlDateTime)urlValue;
                                // The offset uses TimeSpan text; for example, "01:30:00" shifts
                                // the value by 90 minutes.
                                valueAsDateTime.Offset = TimeSpan.Parse(((JSONStringValue)value.Get("offset")).Value);
                                valueAsDateTime.Format = ((JSONStringValue)value.Get("format")).Value;
                            }
                            else if (urlValue is DynamicUrlLiteral)
                                ((DynamicUrlLiteral)urlValue).Text = ((JSONStringValue)value.Get("text")).Value;
                            else
                                throw new InvalidOperationException("Invalid query value type: \"" + type + "\".");

                            // Removing before adding replaces an existing entry with the same key
                            // instead of letting Add throw.
                            if (location.Query.ContainsKey(key.Value))
                                location.Query.Remove(key.Value);
                            location.Query.Add(key.Value, urlValue);
                        }
                    }
                }
            }
        }

        /// <summary>Fills a dictionary with the content of the dictionary JSONObject.</summary>
        /// <param name="dictionary">The input dictionary.</param>
        /// <param name="jsonValue">The JSONValue object representing the dictionary.</param>
        private static void FillProperties(IDictionary<string, string> dictionary, JSONValue jsonValue)
        {
            // Every value must be a JSON string. A non-string value makes stringValue null, so
            // reading its Value throws, and a key already in the dictionary makes Add throw.
            foreach(KeyValuePair<JSONStringValue, JSONValue> item in ((JSONObjectCollection)jsonValue).Collection)
            {
                JSONStringValue stringValue = item.Value as JSONStringValue;
                dictionary.Add(item.Key.Value, stringValue.Value);
            }
        }

        /// <summary>Reads a ResourceDataSource object from the specified JSONObjectCollection.</summary>
        /// <param name="dataSource">The destination ZalvaTro.Serialization.DataSource object.</param>
        /// <param name="jsonObject">The source JSONObjectCollection containing JSON to convert from.</param>
        /// <returns>The filled ResourceDataSource.</returns> 
        public static ResourceDataSource FromJson(this ResourceDataSource dataSource, JSONObjectCollection jsonObject)
        {
            // These direct casts throw if a key holds the wrong JSON kind, and absent keys leave
            // the matching property unchanged.
            var jsonUpdateInterval = (JSONStringValue)jsonObject.Get("property_updateInterval");
            if (jsonUpdateInterval != null)
                // Use Regional setting
                dataSource.UpdateInterval = TimeSpan.Parse(jsonUpdateInterval.Value);

            var jsonDataFormat = (JSONObjectCollection)jsonObject.Get("property_dataFormat");
            if (jsonDataFormat != null)
                dataSource.ResourcesDataFormat = (DataFormat)dataSource.ResourcesDataFormat.FromJson(jsonDataFormat);

            var jsonUrl = (JSONObjectCollection)jsonObject.Get("property_location");
            if (jsonUrl != null)
                dataSource.ResourcesUrl = FromJson<DynamicUrl>(jsonUrl);

            return dataSource;
        }

        /// <summary>
        /// Fills list of ResourceDataSource objects from the JSONObjectCollection.
        /// </summary>
        public static IEnumerable<ResourceDataSource> FromJson(this IList<ResourceDataSource> dataSources, JSONObjectCollection jsonObject)
        {
            // Each element of explicitResources must be a JSON object. Every element becomes a new
            // ResourceDataSource appended to the list passed in; existing items stay, and that
            // same list is returned.
            var jsonSource = (JSONArrayCollection)jsonObject.Get("explicitResources");
            if (jsonSource != null)
            {
                for (int j = 0; j < jsonSource.Count; j++)
                {
                    ResourceDataSource explicitSource = new ResourceDataSource();
                    dataSources.Add(explicitSource.FromJson((JSONObjectCollection)jsonSource[j]));
                }
            }
            return dataSources;
        }

        /// <summary>Converts a ResourceDataSource to JSON representation.</summary>
        /// <param name="resource">The ResourceDataSource to serialize.</param>
        /// <param name="dataHelper">The DataHelper.</param>
        /// <returns>The JSON string representation of the ResourceDataSource.</returns>
        public static JSONObjectCollection ToJson(this ResourceDataSource resource, IDataLookupHelper dataHelper)
        {
            JSONObjectCollection json = new JSONObjectCollection();
            // The type is written as a full name, and the three properties are always present.
            json.Add(new JSONStringValue("type"), new JSONStringValue(resource.GetType().FullName));
            json.Add(new JSONStringValue("property_updateInterval"), ToJson(resource.UpdateInterval));
            // A missing URL or data format is replaced with a fresh DynamicUrl or XmlDataFormat,
            // so the JSON always has the complete shape.
            var dynamicUrl = resource.ResourcesUrl == null ? new DynamicUrl() : resource.ResourcesUrl;
            // The location is serialized through the declared-type path with DynamicUrl as the
            // type, not through the standalone ToJson(DynamicUrl) string form.
            json.Add(new JSONStringValue("property_location"), ToJson(typeof(DynamicUrl), dynamicUrl));
            var dataFormat = resource.ResourcesDataFormat == null ? new XmlDataFormat() : resource.ResourcesDataFormat;
            json.Add(new JSONStringValue("property_dataFormat"), dataFormat.ToJson(dataHelper));
            
            return json;
        }

        /// <summary>Converts a DataFormat to JSON representation.</summary>
        /// <param name="dataFormat">The DataFormat to serialize.</param>
        /// <param name="dataHelper">The DataHelper.</param>
        /// <returns>The JSON string representation of the DataFormat.</returns>
        public static JSONObjectCollection ToJson(this DataFormat dataFormat, IDataLookupHelper dataHelper)
        {
            // The result starts from the template's entries, so it carries the keys of every
            // DataFormat type. The properties declared by this concrete format then override the
            // defaults for their keys; keys of other formats keep their template defaults.
            JSONObjectCollection result = new JSONObjectCollection(_jsonDataFormatTemplate.Collection);
            foreach (KeyValuePair<JSONStringValue, JSONValue> property in SerializeProperties(dataFormat).Collection)
                result.Collection[property.Key] = property.Value;
            
            // "type" holds the simple class name, the same form used in the template's "types"
            // list.
            result.Add(new JSONStringValue("type"), new JSONStringValue(dataFormat.GetType().Name));

            //Add in the maps
            JSONArrayCollection mapPossibleValues = new JSONArrayCollection();
            JSONArrayCollection mapDisplayValues = new JSONArrayCollection();
            // The two arrays are parallel: position i in each refers to the same map, with its
            // unique id as text and its display name. Contents that are not MapContent are
            // skipped. For example, two maps and one other content give two entries in each array.
            foreach (Guid id in dataHelper.FindContents())
            {
                var map = dataHelper.FindContent(id) as MapContent;

                if (map != null)
                {
                    mapPossibleValues.Add(new JSONStringValue(map.UniqueId.ToString()));
                    mapDisplayValues.Add(new JSONStringValue(map.Name));
                }
            }

            result.Add(new JSONStringValue("mapPossibleValues"), mapPossibleValues);
            result.Add(new JSONStringValue("mapDisplayValues"), mapDisplayValues);
            
            return result;
        }

        /// <summary>
        /// Converts a JSON value to a Point object.
        /// </summary>
        /// <param name="point">A Point object to be filled.</param>
        /// <param name="jsonObject">The JSON value from which the Point object will be filled.</param>
        /// <returns>The Point object filled with required values from JSON value.</returns>
        public static Point FromJson(this Point point, JSONObjectCollection jsonObject)
        {
            // Coordinates may be JSON numbers or strings. Strings that do not parse, and absent
            // keys, give 0, and numbers are truncated by the int cast, so 3.7 becomes 3. The
            // incoming point is not read; a new Point is returned.
            var jsonX = jsonObject.Get("x");
            int valueX = 0;
            if (jsonX is JSONStringValue)
                int.TryParse(((JSONStringValue)jsonX).Value, out valueX);
            else if (jsonX is JSONNumberValue)
                valueX = (int)((JSONNumberValue)jsonX).Value;

            var jsonY = jsonObject.Get("y");
            int valueY = 0;
            if (jsonY is JSONStringValue)
                int.TryParse(((JSONStringValue)jsonY).Value, out valueY);
            else if (jsonY is JSONNumberValue)
                valueY = (int)((JSONNumberValue)jsonY).Value;

            return new Point(valueX, valueY);
        }

        /// <summary>
        /// Converts a JSON value to a specified object.
        /// </summary>
        public static object FromJson(this object obj, JSONObjectCollection jsonObject)
        {
            // Editor values may be wrapped as {"value": {...}}, and reading continues with the
            // inner object. If "value" exists but is not an object, such as a string, the method
            // returns null.
            if (jsonObject.Get("value") != null)
            {
                jsonObject = jsonObject.Get("value") as JSONObjectCollection;
                if (jsonObject == null)
                    return null;
            }

            // check if the object is one of the simple types that cannot include an explicit type (eg Point, Recurrence and IList<ResourceDataSource>)
            if (obj is Point)
                return ((Point)obj).FromJson(jsonObject);
            else if (obj is Recurrence)
                return ((Recurrence)obj).FromJson(jsonObject);
            else if (obj is IList<ResourceDataSource>)
                return ((IList<ResourceDataSource>)obj).FromJson(jsonObject);

            // With no instance to fill, the type is read from the JSON. A name without a dot gets
            // the data-model namespace prefix; for example, "Content" becomes
            // "ContentManager.DataModel.Content". Names are resolved in Content's assembly, except
            // System.Drawing names, which are resolved in the assembly of Point.
            if (obj == null)
            {
                // locate the .NET type in the json object
                JSONStringValue type = jsonObject.Get("type") as JSONStringValue;
                if (type != null)
                {
                    Type t = null;
                    string typeName = type.Value;
                    // append namespace if needed
                    if (typeName.IndexOf('.') < 0)
                        typeName = "ContentManager.DataModel." + typeName;

                    if (string.IsNullOrEmpty(typeName))
                        throw new InvalidOperationException("Missing type specifier for advanced property value.");

                    Assembly assem = Assembly.GetAssembly(typeof (Content));

                    if (typeName.StartsWith("System.Drawing."))
                        assem = Assembly.GetAssembly(typeof (Point));

                    t = assem.GetType(typeName);
                    
                    // Generic list names carry their item type between the first '[' and the first
                    // ']'. For example, "System.Collections.Generic.List`1[Content]" gives the
                    // item "Content", which becomes ContentManager.DataModel.Content, and the list
                    // is built as List of that type.
                    if (typeName.StartsWith("System.Collections.Generic.List`1"))
                    {
                        var start = typeName.IndexOf("[") + 1;
                        var value = typeName.Substring(start, typeName.IndexOf("]") - start);
                        if (value.IndexOf('.') < 0)
                            value = "ContentManager.DataModel." + value;

                        if (string.IsNullOrEmpty(value))
                            throw new InvalidOperationException("Missing type specifier for advanced property value.");

                        t = typeof (List<>);
                        t = t.MakeGenericType(new Type[] { assem.GetType(value) });   
                    }

                    // The resolved type needs a public parameterless constructor; a name that does
                    // not resolve leaves t null, and this call fails.
                    obj = Activator.CreateInstance(t);
                }
                else
                    throw new InvalidOperationException("No property type specified.");
            }

            // cycle through each property of the object - deserializing properties from the jsonObject
            foreach (PropertyInfo pi in obj.GetType().GetProperties())
            {
                object[] resourceAttribs = pi.GetCustomAttributes(typeof (ExternalPropertyAttribute), true);
                if (resourceAttribs.Length == 0) continue;
                
                ExternalPropertyAttribute resource = (ExternalPropertyAttribute)resourceAttribs[0];

                JSONValue value = jsonObject.Get(resource.NameKey);
                if (value != null)
                {
                    var t = pi.PropertyType;
                    // Nullable properties are converted as their underlying type, and a JSON
                    // string holding null sets them to null.
                    var isNullable = t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>);
                    if (isNullable)
                        t = t.GetGenericArguments()[0];

                    object val = null;
                    if (isNullable && value is JSONStringValue && ((JSONStringValue)value).Value == null)
                    {
                        val = null;
                    }
                    else if (t == typeof(bool))
                        val = value is JSONBoolValue ? ((JSONBoolValue)value).Value : bool.Parse(((JSONStringValue)value).Value);
                    else if (t == typeof(string) || t == typeof(object))
                    {
                        // String and object properties accept either a plain string or an object
                        // wrapping it under "value"; other JSON kinds make the cast throw.
                        if (value is JSONObjectCollection)
                            val = ((JSONStringValue)((JSONObjectCollection)value).Get("value")).Value;
                        else
                            val = ((JSONStringValue) value).Value;
                    }
                    else if (t == typeof(char))
                    {
                        if(value is JSONStringValue)
                        {
                            string jsonValue = ((JSONStringValue) value).Value;
                            // The first character of the string is used, and an empty string
                            // yields a double-quote character. A number is taken as a character
                            // code, so 65 becomes 'A'.
                            val = jsonValue.Length > 0 ? jsonValue[0] : '"';
                        }
                        else
                            val = (char)(ushort)((JSONNumberValue)value).Value;
                    }
                    else if (t == typeof(int))
                        val = value is JSONNumberValue ? (int)((JSONNumberValue)value).Value : int.Parse(((JSONStringValue)value).Value, I18n.InvariantCulture);
                    else if (t == typeof(float))
                        val = (float) ParseDouble(value);
                    else if (t == typeof(double))
                        val = ParseDouble(value);
                    else if (t == typeof(Guid))
                    {
                        Guid guid;
                        // An invalid GUID string gives Guid.Empty rather than an exception.
                        Guid.TryParse(((JSONStringValue)value).Value, out guid);
                        val = guid;
                    }
                    else if (t == typeof(DateTime))
                        val = DateTime.Parse(((JSONStringValue)value).Value);
                    else if (t == typeof(TimeSpan))
                        val = TimeSpan.Parse(((JSONStringValue)value).Value);
                    else if (t == typeof(DynamicUrl))
                        val = FromJson<DynamicUrl>(value);
                    else if (t.Name.StartsWith("IDictionary") && value is JSONObjectCollection)
                    {
                        JSONObjectCollection collection = (JSONObjectCollection)value;
                        
                        JSONObjectCollection valueContainer = collection.Get("value") as JSONObjectCollection;
                        // Two options using explicit value. Either ExplicitVariables or simpler value.
                        if (valueContainer == null)
                        {
                            valueContainer = collection.Get("explicitVariables") as JSONObjectCollection;
                            if (valueContainer == null)
                                valueContainer = collection;
                        }
                        val = FromJson<Dictionary<string, string>>(valueContainer);
                    }
                    else if (t.BaseType == typeof(Enum))
                    {
                        // An enum may be wrapped under "value". An array is treated as a set of
                        // flags OR-ed together, so names whose values are 1 and 4 give 5. A single
                        // name is parsed case-insensitively.
                        if (value is JSONObjectCollection)
                            value = ((JSONObjectCollection)value).Get("value");
                        if (value is JSONArrayCollection)
                        {
                            int result = 0;
                            foreach (JSONStringValue option in (JSONArrayCollection) value)
                                result |= (int) Enum.Parse(t, option.Value, true);

                            val = result;
                        }
                        else
                            val = Enum.Parse(t, ((JSONStringValue) value).Value, true);
                    }
                    else if (value is JSONObjectCollection && ((JSONObjectCollection)value).Get("type") != null)
                    {
                        // If the property in not a simple type, it can be used as a container
                        // for several simpler properies that together 'form' the 
                        // container's complex property.
                        JSONStringValue type = (JSONStringValue)((JSONObjectCollection)value).Get("type");
                        Type valueType = Assembly.GetAssembly(typeof(Content)).GetType(type.Value);
                        if (valueType == null || !t.IsAssignableFrom(valueType))
                            throw new InvalidOperationException("Unsupported type \"" + type.Value + "\" for property \"" + resource.NameKey + "\".");
                        val = Activator.CreateInstance(valueType);
                        val = val.FromJson((JSONObjectCollection)value);
                    }
                    else if (t.FullName.StartsWith("System.Collections.Generic.IEnumerable`1") && value is JSONArrayCollection)
                    {
                        // The item type is taken from the property's full name, between the last
                        // '[' and the first ']', which is an assembly-qualified name that
                        // Type.GetType can resolve. For example, an IEnumerable of string yields
                        // "System.String, mscorlib, ..." and a List of string is built.
                        var fullName = pi.PropertyType.FullName;
                        var start = fullName.LastIndexOf("[") + 1;
                        var listItemTypeName = fullName.Substring(start, fullName.IndexOf("]") - start);
                        if (listItemTypeName.IndexOf('.') < 0)
                            fullName = "ContentManager.DataModel." + fullName;

                        if (string.IsNullOrEmpty(listItemTypeName))
                            throw new InvalidOperationException("Missing type specifier for advanced property value.");

                        Type listType = typeof(List<>);
                        Assembly assem = Assembly.GetAssembly(typeof(Content));
                        Type itemType = Type.GetType(listItemTypeName);
                        val = Activator.CreateInstance(listType.MakeGenericType(new Type[] { itemType }));

                        foreach (JSONValue item in (JSONArrayCollection)value)
                        {
                            // String items are added as they are. Object items are built from
                            // their own "type" key by calling this method with a null instance.
                            if (item is JSONStringValue)
                                ((System.Collections.IList)val).Add(((JSONStringValue)item).Value);
                            else
                            {
                                object itemObj = null;
                                ((System.Collections.IList)val).Add(itemObj.FromJson((JSONObjectCollection)item));
                            }
                        }
                    }
                    else if (!(value is JSONStringValue) || ((JSONStringValue)value).Value != null)
                        throw new InvalidOperationException("Unsupported property \"" + resource.NameKey + "\" of type \"" + pi.PropertyType + "\".");

                    // The property must have a public setter.
                    pi.GetSetMethod().Invoke(obj, new object[] { val });
                }
            }
            return obj;
        }

        /// <summary>
        /// Accepts JSON numbers or strings. "Infinity", "-Infinity" and "NaN" map to the matching
        /// special values, and a null string maps to positive infinity. Other strings use the
        /// invariant culture, so "1.5" is 1.5 in every locale.
        /// </summary>
        private static double ParseDouble(JSONValue jsonValue)
        {
            double value;
            if (jsonValue is JSONStringValue)
            {
                switch (((JSONStringValue)jsonValue).Value)
                {
                    case "-Infinity":
                        value = double.NegativeInfinity;
                        break;
                    case "Infinity":
                    case null:
                        value = double.PositiveInfinity;
                        break;
                    case "NaN":
                        value = double.NaN;
                        break;
                    default:
                        value = double.Parse(((JSONStringValue) jsonValue).Value, I18n.InvariantCulture);
                        break;
                }
            }
            else
                value = ((JSONNumberValue)jsonValue).Value;
            return value;
        }

        /// <summary>Converts an object to a JSON representation of the object.</summary>
        /// <returns>JSON representation of the object.</returns>
        /// <param name="type">Type of the object.</param>
        /// <param name="value">Object to convert.</param>
        public static JSONValue ToJson(Type type, object value)
        {
            // return an array if the value is an array
            if (value is IList)
            {
                // Lists become arrays by calling the single-argument ToJson on each element, so
                // the elements do not get declared-type handling.
                JSONArrayCollection array = new JSONArrayCollection();
                foreach (object x in (IList)value)
                    array.Add(ToJson(x));
                return array;
            }

            // A null value gives an empty object here.
            JSONObjectCollection jsonProp = SerializeProperties(value);

            // special exception for recur which has a default base (which will pick up DayOfWeek)
            if (value == null && type == typeof(Recurrence))
                return jsonProp;

            // "type" holds the declared type's full name, which the object reader resolves in the
            // data-model assembly.
            jsonProp.Add(new JSONStringValue("type"), new JSONStringValue(type.FullName));
            if(type == typeof(TextFormat))
            {
                //Editor needs value to be null (deleted)
                jsonProp.Add(new JSONStringValue("defaultValue"), SerializeProperties(type.Assembly.CreateInstance(type.FullName)));
                return jsonProp;
            }
            else if (type == typeof(FormatTemplateRegionBorder))
            { 
                //Special case. GUI requires that backwards referencing element object will be double wrapped in "value".
                JSONObjectCollection newJson = new JSONObjectCollection();
                // The result is shaped as {"value": {...properties}, "defaultValue": {...},
                // "type": full name}. A null border has no properties, so "value" is left out and
                // only the default and type remain.
                JSONStringValue border = new JSONStringValue("type");
                var nonWrappedBorderType = jsonProp.Get("type");
                jsonProp.Collection.Remove(border);
                if (jsonProp.Collection.Count > 0)
                    newJson.Add(new JSONStringValue("value"), jsonProp);
                newJson.Add(new JSONStringValue("defaultValue"), SerializeProperties(type.Assembly.CreateInstance(type.FullName)));
                newJson.Add(new JSONStringValue("type"), nonWrappedBorderType);
                return newJson;
            }
            else if (value is IDictionary)
            {
                // Keys are written with ToString, and values are converted by
                // JSONUtil.GetJSONValue. They sit under "value", the first shape the dictionary
                // branch of the reader accepts.
                JSONObjectCollection variables = new JSONObjectCollection();
                IDictionary dictionary = (IDictionary)value;
                foreach (var key in dictionary.Keys)
                    variables.Add(new JSONStringValue(key.ToString()), JSONUtil.GetJSONValue(dictionary[key]));
                jsonProp.Add(new JSONStringValue("value"), variables);
                return jsonProp;
            }
            
            // All other types go to the single-argument ToJson overload.
            return ToJson(value);
        }

        /// <summary>Converts a Point to a JSON object.</summary>
        /// <param name="point">The Point object to convert.</param>
        /// <returns>The JSONValue representing the specified Point object.</returns>
        public static JSONValue ToJson(this Point point)
        {
            JSONObjectCollection json = new JSONObjectCollection();
            // The "type" key written below is resolved by the object reader in the assembly that
            // defines Point, because its name starts with "System.Drawing.".
            json.Add(new JSONStringValue("x"), new JSONNumberValue(point.X));
            json.Add(new JSONStringValue("y"), new JSONNumberValue(point.Y));
            json.Add(new JSONStringValue("type"), new JSONStringValue(point.GetType().FullName));

            return json;
        }

        /// <summary>Converts a User business object to json.</summary>
        private static JSONValue ToJson(this User user)
        {
            JSONObjectCollection json = new JSONObjectCollection();
            // The user's Description is published under the key "fullName".
            json.Add(new JSONStringValue("userName"), new JSONStringValue(user.Name));
            json.Add(new JSONStringValue("emailAddress"), new JSONStringValue(user.EmailAddress));
            json.Add(new JSONStringValue("fullName"), new JSONStringValue(user.Description));

            return json;
        }

        /// <summary>Converts a Size business object to json.</summary>
        private static JSONStringValue ToJson(this Size size)
        {
            // The invariant culture keeps the size text the same in every locale.
            return new JSONStringValue(Forms.SizeToText(size, I18n.InvariantCulture));
        }

        private static JSONObjectCollection ToJson(this RangePattern rangePattern)
        {
            JSONObjectCollection json = new JSONObjectCollection();
            // ToString on a Type gives its namespace-qualified name. FromJson(RangePattern)
            // resolves these names in the assembly of RecurrenceRange, so the range and pattern
            // types must live there.
            json.Add(new JSONStringValue("type"), new JSONStringValue(rangePattern.GetType().ToString()));
            json.Add(new JSONStringValue("patternType"), new JSONStringValue(rangePattern.Pattern.GetType().ToString()));
            if (rangePattern.Pattern is WeeklyRecurrencePattern)
            {
                JSONArrayCollection daysOfWeek = new JSONArrayCollection();
                // Weekly days are written as numbers; the reader turns each number back into a
                // DayOfWeek name by position.
                json.Add(new JSONStringValue("daysOfWeek"), daysOfWeek);
                foreach (var weekday in ((WeeklyRecurrencePattern)rangePattern.Pattern).Days)
                    daysOfWeek.Add(new JSONNumberValue((int)weekday));
            }
            else if (rangePattern.Pattern is MonthlyRecurrencePattern)
            {
                MonthlyRecurrencePattern monthly = (MonthlyRecurrencePattern)rangePattern.Pattern;
                // A monthly pattern stores either a specific day of the month, or a weekday
                // together with a week of the month, depending on IsSpecificDay.
                json.Add(new JSONStringValue("isSpecificDay"), new JSONBoolValue(monthly.IsSpecificDay));
                if (monthly.IsSpecificDay)
                    json.Add(new JSONStringValue("dayOfMonth"), new JSONNumberValue(monthly.SpecificDay));
                else
                {
                    json.Add(new JSONStringValue("dayOfWeek"), new JSONNumberValue((int)monthly.Day));
                    json.Add(new JSONStringValue("weekOfMonth"), new JSONNumberValue((int)monthly.Week));
                }
            }

            // The start date is written as a date-time value; the reader keeps only the part
            // before 'T'.
            json.Add(new JSONStringValue("startDate"), new JSONDateTimeValue(rangePattern.Range.StartDate));
            json.Add(new JSONStringValue("rangeType"), new JSONStringValue(rangePattern.Range.GetType().ToString()));
            if (rangePattern.Range is OccurrenceCountRange)
            {
                OccurrenceCountRange range = ((OccurrenceCountRange)rangePattern.Range);
                json.Add(new JSONStringValue("count"), new JSONNumberValue(range.Count));
            }
            else if (rangePattern.Range is EndDateRange)
            {
                EndDateRange range = ((EndDateRange)rangePattern.Range);
                json.Add(new JSONStringValue("endDate"), new JSONDateTimeValue(range.EndDate));
            }

            return json;
        }

        private static JSONObjectCollection ToJson(this Interruption interrupt)
        {
            // The cast selects the RangePattern overload, so this method does not call itself; the
            // interruption fields are added after the shared range and pattern keys.
            JSONObjectCollection recur = ToJson((RangePattern)interrupt);
            recur.Add(new JSONStringValue("timeOfDay"), new JSONStringValue(interrupt.TimeOfDay.ToString()));
            recur.Add(new JSONStringValue("priority"), new JSONNumberValue(interrupt.Priority));
            return recur;
        }

        private static JSONValue ToJson(this Recurrence recur)
        {
            // The cast calls the RangePattern overload, not this one. Both endTime and duration
            // are written, and the reader uses endTime when it is present.
            JSONObjectCollection recurrence = ToJson((RangePattern)recur);
            recurrence.Add(new JSONStringValue("startTime"), new JSONStringValue(recur.StartTime.ToString()));
            recurrence.Add(new JSONStringValue("endTime"), new JSONStringValue(recur.EndTime.ToString()));
            recurrence.Add(new JSONStringValue("duration"), new JSONStringValue(recur.Duration.ToString()));
            recurrence.Add(new JSONStringValue("isAllDay"), new JSONBoolValue(recur.IsAllDay));
            return recurrence;
        }

        /// <summary>Converts a PlayerCommandBehavior to JSON.</summary>
        /// <param name="behavior">The PlayerCommandBehavior to serialize.</param>
        /// <returns>The ZalvaTro.Serialization.JsonString JSON string representation.</returns>
        private static JSONValue ToJson(this PlayerCommandBehavior behavior)
        {
            JSONObjectCollection result = SerializeProperties(behavior);

            // The plain class-name entry is replaced by a wrapper object holding the current value
            // under "value" and an empty "possibleValues" array.
            result.Collection.Remove(new JSONStringValue("property_commandClassName"));

            JSONObjectCollection defaultPropertyValues = new JSONObjectCollection();
            JSONArrayCollection possibleValues = new JSONArrayCollection();

            defaultPropertyValues.Add(new JSONStringValue("value"), ToJson(behavior.CommandClassName));
            defaultPropertyValues.Add(new JSONStringValue("possibleValues"), possibleValues);

            result.Add(new JSONStringValue("property_commandClassName"), defaultPropertyValues);
            result.Add(new JSONStringValue("type"), new JSONStringValue(behavior.GetType().FullName));

            return result;
        }

        /// <summary>
        /// Parse the string representing a date and time into only the date,
        /// ignoring the given time information.
        /// </summary>
        private static DateTime ParseDateOnly(string dateText)
        {
            // Keeps the text before the first 'T', in either letter case, and parses it with the
            // current culture. When 'T' is absent, or appears at the very start, the whole string
            // is parsed.
            int tIndex = dateText.IndexOf("T", StringComparison.InvariantCultureIgnoreCase);
            int stringLength = tIndex > 0 ? tIndex : dateText.Length;
            return DateTime.Parse(dateText.Substring(0, stringLength));
        }

        /// <summary>
        /// Fills the given instance in place: the range first, then the pattern. Both type names
        /// must be full names of subclasses in the assembly of RecurrenceRange; otherwise
        /// InvalidOperationException is thrown. endDate and startDate are required strings.
        /// </summary>
        private static RangePattern FromJson(this RangePattern rangePattern, JSONObjectCollection jsonObject)
        {
            // rebuild the range and pattern objects
            RecurrenceRange range = null;
            Assembly contentAssem = Assembly.GetAssembly(typeof(RecurrenceRange));
            string rangeTypeName = ((JSONStringValue)jsonObject.Get("rangeType")).Value;
            Type rangeType = contentAssem.GetType(rangeTypeName);
            if (rangeType == null || !typeof(RecurrenceRange).IsAssignableFrom(rangeType))
                throw new InvalidOperationException("Invalid range type: \"" + rangeTypeName + "\".");
            range = (RecurrenceRange)Activator.CreateInstance(rangeType);
            if (range is EndDateRange)
                ((EndDateRange)range).EndDate = ParseDateOnly(((JSONStringValue)jsonObject.Get("endDate")).Value);
            else if (range is OccurrenceCountRange)
                ((OccurrenceCountRange)range).Count = (jsonObject.Get("count") is JSONNumberValue) ? (int)((JSONNumberValue)jsonObject.Get("count")).Value : Int32.Parse(((JSONStringValue)jsonObject.Get("count")).Value);

            range.StartDate = ParseDateOnly(((JSONStringValue)jsonObject.Get("startDate")).Value);
            rangePattern.Range = range;

            RecurrencePattern pattern = null;
            string patternTypeName = ((JSONStringValue)jsonObject.Get("patternType")).Value;
            Type patternType = contentAssem.GetType(patternTypeName);
            if (patternType == null || !typeof(RecurrencePattern).IsAssignableFrom(patternType))
                throw new InvalidOperationException("Invalid pattern type: \"" + patternTypeName + "\".");
            pattern = (RecurrencePattern)Activator.CreateInstance(patternType);
            if (pattern is WeeklyRecurrencePattern)
            {
                WeeklyRecurrencePattern weekly = (WeeklyRecurrencePattern)pattern;
                // Enum.GetNames lists DayOfWeek names by value, so the index equals the numeric
                // day: 0 is "Sunday" and 1 is "Monday". A number outside 0 to 6 throws.
                string[] dayOfWeekNames = Enum.GetNames(typeof(DayOfWeek));
                JSONArrayCollection daysNumDaysJson = (JSONArrayCollection)jsonObject.Get("daysOfWeek");
                var daysData = new List<string>(daysNumDaysJson.Count);
                foreach (var jsonValue in daysNumDaysJson.ToList())
                {
                    int value = jsonValue is JSONNumberValue ? (int)((JSONNumberValue)jsonValue).Value : int.Parse(((JSONStringValue)jsonValue).Value);
                    daysData.Add(dayOfWeekNames[value]);
                }
                weekly.HumanReadableDays = daysData;
            }
            else if (pattern is MonthlyRecurrencePattern)
            {
                MonthlyRecurrencePattern monthly = (MonthlyRecurrencePattern)pattern;
                // Every monthly key is optional. SetWeekAndDay is called only when weekOfMonth is
                // present, and the weekday defaults to Monday when dayOfWeek is missing.
                if (jsonObject.Get("isSpecificDay") != null)
                {
                    JSONValue num = jsonObject.Get("isSpecificDay");
                    monthly.IsSpecificDay = num is JSONBoolValue ? ((JSONBoolValue)num).Value : Boolean.Parse(((JSONStringValue)num).Value);
                }
                if (jsonObject.Get("dayOfMonth") != null)
                {
                    JSONValue num = jsonObject.Get("dayOfMonth");
                    monthly.SpecificDay = num is JSONNumberValue ? (int)((JSONNumberValue)num).Value : Int32.Parse(((JSONStringValue)num).Value);
                }
                if (jsonObject.Get("weekOfMonth") != null)
                {
                    JSONValue num = jsonObject.Get("weekOfMonth");
                    WeekOfMonth w = (WeekOfMonth)(num is JSONNumberValue ? (int)((JSONNumberValue)num).Value : Int32.Parse(((JSONStringValue)num).Value));
                    DayOfWeek wd = DayOfWeek.Monday;
                    if (jsonObject.Get("dayOfWeek") != null)
                    {
                        JSONValue num2 = jsonObject.Get("dayOfWeek");
                        wd = (DayOfWeek)(num2 is JSONNumberValue ? (int)((JSONNumberValue)num2).Value : Int32.Parse(((JSONStringValue)num2).Value));
                    }
                    monthly.SetWeekAndDay(w, wd);
                }
            }

            rangePattern.Pattern = pattern;

            return rangePattern;
        }
        private static Recurrence FromJson(this Recurrence recurrence, JSONObjectCollection jsonObject)
        {
            // Without "startTime" the recurrence is treated as absent and null is returned, which
            // is how the empty object written for a null Recurrence reads back.
            if (jsonObject.Get("startTime") == null)
                return null;

            // The shared range and pattern fields are filled first; the time fields are added
            // after.
            recurrence = (Recurrence)((RangePattern)recurrence).FromJson(jsonObject);
            TimeSpan startTime = TimeSpan.Parse(((JSONStringValue)jsonObject.Get("startTime")).Value);
            // When neither endTime nor duration holds text, the duration stays at this three-hour
            // default.
            TimeSpan duration = new TimeSpan(3, 0, 0); // three hour default duration

            // new prefers endtime to be present - duration is legacy property
            if (jsonObject.Get("endTime") != null && !string.IsNullOrEmpty(((JSONStringValue)jsonObject.Get("endTime")).Value))
            {
                TimeSpan endTime = TimeSpan.Parse(((JSONStringValue)jsonObject.Get("endTime")).Value);
                // An end before the start is taken to be on the next day. For example, start 22:00
                // and end 02:00 give -20 hours, plus one day, which is 4 hours.
                duration = endTime.Subtract(startTime);
                // account for events ending on the next day
                if (endTime < startTime)
                    duration += TimeSpan.FromDays(1);

                // default invalid durations to zero
                if (duration < TimeSpan.Zero)
                {
                    Logging.Logger.Warn("Invalid recurrence setting received. Duration set to 0. Start time: " + startTime.ToString() + ". End time: " + endTime.ToString());
                    duration = TimeSpan.Zero;
                }
            }
            else if (jsonObject.Get("duration") != null && !string.IsNullOrEmpty(((JSONStringValue)jsonObject.Get("duration")).Value))
                duration = TimeSpan.Parse(((JSONStringValue)jsonObject.Get("duration")).Value);

            recurrence.SetStartTimeAndDuration(startTime, duration);
            // isAllDay is required, as a JSON bool or a string that Boolean.Parse accepts.
            recurrence.IsAllDay = jsonObject.Get("isAllDay") is JSONBoolValue ? ((JSONBoolValue)jsonObject.Get("isAllDay")).Value : Boolean.Parse(((JSONStringValue)jsonObject.Get("isAllDay")).Value);
            return recurrence;
        }

        /// <summary>
        /// Collects every property that has ExternalPropertyAttribute and writes each one under its
        /// NameKey, converting it with ToJson(Type, object) using the declared type, which recurses
        /// into nested objects. A null item gives an empty object.
        /// </summary>
        private static JSONObjectCollection SerializeProperties(object item)
        {
            JSONObjectCollection json = new JSONObjectCollection();
            if (item == null)
                return json;

            // Collect all properties and their ExternalPropertyAttribute attribute
            // All other properties must be ignored in the serialization.
            IDictionary<ExternalPropertyAttribute, PropertyInfo> properties = new Dictionary<ExternalPropertyAttribute, PropertyInfo>();
            foreach (PropertyInfo pi in item.GetType().GetProperties())
            {
                object[] resourceAttribs = pi.GetCustomAttributes(typeof(ExternalPropertyAttribute), true);
                // Only the first ExternalPropertyAttribute on a property is used.
                if (resourceAttribs.Length != 0)
                {
                    ExternalPropertyAttribute resource = (ExternalPropertyAttribute)resourceAttribs[0];
                    // The dictionary is keyed by attribute instance, and attribute equality
                    // compares field values. Two properties with equal attributes would therefore
                    // make Add throw.
                    properties.Add(resource, pi);
                }
            }

            // serialize all the properties 
            foreach (KeyValuePair<ExternalPropertyAttribute, PropertyInfo> kvp in properties)
            {
                // extract the property information and its value
                PropertyInfo propInfo = kvp.Value;
                // Each serialized property must have a public getter.
                object propValue = propInfo.GetGetMethod().Invoke(item, null);
                
                // Ignore null value properties when serializing json only if property require it.
                if (propValue == null && kvp.Key.IgnoreNull)
                    continue;

                // convert the value into a JSONValue
                JSONValue value = ToJson(propInfo.PropertyType, propValue);

                // append the name+JSONValue into the container
                json.Add(new JSONStringValue(kvp.Key.NameKey), value);
            }
            return json;
        }

        #endregion To/From JSON
    }
}
