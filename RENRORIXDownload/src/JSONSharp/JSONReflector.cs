using JSONSharp.Collections;
using JSONSharp.Values;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace JSONSharp
{
    /// <summary>
    /// A JSON Tree built from reflecting on a .Net object
    /// </summary>
    public class JSONReflector : JSONValue
    {
        #region Instance Fields
        /// <summary>
        /// The underlying JSON Object Collection
        /// </summary>
        private JSONObjectCollection _jsonObjectCollection;
        #endregion

        #region Instance Methods
        /// <summary>
        /// Resolve the object into a JSONValue
        /// </summary>
        /// <param name="objValue"></param>
        /// <returns></returns>
        private JSONValue GetJSONValue(object objValue)
        {
            // A null value yields null. The constructor uses that to leave the property out of the
            // object.
            if (objValue == null)
                return null;

            Type objType = objValue.GetType();
            JSONValue jsonValue = null;

            // Types are matched exactly. Types not listed here, such as long, short, DateTime or
            // nested classes, also map to null and are left out. Inside arrays they become null
            // entries instead.
            if (objType == typeof(int))
                jsonValue = new JSONNumberValue(Convert.ToInt32(objValue));
            else if (objType == typeof(float))
                jsonValue = new JSONNumberValue(Convert.ToSingle(objValue));
            else if (objType == typeof(double))
                jsonValue = new JSONNumberValue(Convert.ToDouble(objValue));
            else if (objType == typeof(decimal))
                jsonValue = new JSONNumberValue(Convert.ToDecimal(objValue));
            else if (objType == typeof(byte))
                jsonValue = new JSONNumberValue(Convert.ToByte(objValue));
            else if (objType == typeof(string))
                jsonValue = new JSONStringValue(Convert.ToString(objValue));
            else if (objType == typeof(bool))
                jsonValue = new JSONBoolValue(Convert.ToBoolean(objValue));
            else if (objType.BaseType == typeof(Enum))
                jsonValue = new JSONStringValue(Enum.GetName(objType, objValue));
            else if (objType.IsArray)
            {
                List<JSONValue> values = new List<JSONValue>();
                Array arrayValue = (Array)objValue;

                // Arrays are converted element by element and recursively, so jagged arrays become
                // nested JSON arrays. Element order is kept.
                for (int ndx = 0; ndx < arrayValue.Length; ndx++)
                {
                    JSONValue parsedValue = GetJSONValue(arrayValue.GetValue(ndx));
                    values.Add(parsedValue);
                }
                jsonValue = new JSONArrayCollection(values);
            }
            return jsonValue;
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Build a new JSON Reflector from an object
        /// </summary>
        /// <param name="objValue"></param>
        public JSONReflector(object objValue)
        {
            // Get Properties
            Dictionary<JSONStringValue, JSONValue> jsonProperties = new Dictionary<JSONStringValue, JSONValue>();

            // Only public instance properties are read, in the order reflection returns them. A
            // null objValue throws at GetType.
            foreach (PropertyInfo pi in objValue.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                JSONStringValue propName = new JSONStringValue(pi.Name);
                JSONValue propValue = GetJSONValue(pi.GetValue(objValue, null));

                // Properties whose value is null or of an unsupported type are left out, not
                // written as JSON null.
                if (propValue != null)
                    jsonProperties.Add(propName, propValue);
            }

            _jsonObjectCollection = new JSONObjectCollection(jsonProperties);
        }
        #endregion

        #region Base Class JSONValue Methods
        /// <summary>
        /// Makes a copy of the object
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            JSONReflector copy = (JSONReflector)MemberwiseClone();
            copy._jsonObjectCollection = (JSONObjectCollection)_jsonObjectCollection.Clone();
            return copy;
        }

        /// <summary>
        /// Check for equality between this JSONReflector and another object (must be JSONReflector)
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Equality depends only on the built property collection, never on the source object.
            if (!(obj is JSONReflector))
                return false;

            JSONReflector jsonObj = (JSONReflector)obj;
            return _jsonObjectCollection.Equals(jsonObj._jsonObjectCollection);
        }

        /// <summary>
        /// Gets the hash code for this instance
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // The seed 71 is XORed with the collection's hash. This keeps objects that are equal
            // under Equals hashing the same.
            int hashCode = 71;
            hashCode ^= _jsonObjectCollection.GetHashCode();

            return hashCode;
        }

        /// <summary>
        /// Returns this object as a JSON string
        /// </summary>
        public override string ToString()
        {
            return _jsonObjectCollection.ToString();
        }

        /// <summary>
        /// Generates and a formatted (pretty) string of this JSON.
        /// </summary>
        /// <returns></returns>
        public override string PrettyPrint()
        {
            return _jsonObjectCollection.PrettyPrint();
        }
        #endregion
    }
}
