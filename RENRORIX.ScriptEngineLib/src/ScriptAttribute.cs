using System;
using System.Globalization;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;

namespace RENRORIX.ScriptEngineLib
{
    /// <summary>
    /// ScriptAtribute is a data type that represents the attributes associated with resources. This object has a basic "string" value along with a set of
    /// resolved value that is done at the time a TryParse is called. For the value to be updated, the string value has to be new and the attribute type must match the request
    /// attribute equivalent.
    /// </summary>
    public class ScriptAttribute : IScriptAttribute
    {
        #region Data members

        private const string HEX_STARTER = "#";

        /// <summary>
        /// These fields cache the last successful typed parse. Only the one matching
        /// _AttribValueType is meaningful at any time.
        /// </summary>
        private float _FVal;
        private double _DVal;
        private int _LVal;
        private long _LlVal;
        private uint _UlVal;
        private bool _BVal;
        public TimeSpan _TsVal;
        private Color _CrVal;
        private AttribTypes _AttribValueType;

        #endregion private members

        #region Properties

        /// <summary>
        /// Gets or sets the raw value as a string.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public string Value { get; set; }

        /// <summary>
        /// Gets the attribute value as as float
        /// </summary>
        /// <value>
        /// The f value.
        /// </value>
        public float fValue
        {
            // Returns 0 when Value cannot be read as a float. A failed parse cannot be told apart
            // from a real zero, so call TryParse when that difference matters.
            get
            {
                float fValue = 0;
                TryParse(ref fValue);

                return fValue;
            }
            // Storing a typed value switches the cache to that type. A later read of any other
            // type re-parses Value.
            protected set
            {
                _FVal = value;
                _AttribValueType = AttribTypes.aFloat;
            }
        }

        /// <summary>
        /// Gets the attribute value as as double
        /// </summary>
        /// <value>
        /// The d value.
        /// </value>
        public double dValue
        {
            get
            {
                double dValue = 0;
                TryParse(ref dValue);

                return dValue;
            }
            protected set
            {
                _DVal = value;
                _AttribValueType = AttribTypes.aDouble;
            }
        }

        /// <summary>
        /// Gets the attribute value as as int
        /// </summary>
        /// <value>
        /// The l value.
        /// </value>
        public int lValue
        {
            get
            {
                var localValue = 0;
                TryParse(ref localValue);

                return localValue;
            }
            protected set
            {
                _LVal = value;
                _AttribValueType = AttribTypes.aInt;
            }
        }

        /// <summary>
        /// Gets the attribute value as as long
        /// </summary>
        /// <value>
        /// The L value.
        /// </value>
        public long llValue
        {
            get
            {
                var localValue = 0L;
                TryParse(ref localValue);

                return localValue;
            }
            protected set
            {
                _LlVal = value;
                _AttribValueType = AttribTypes.aLong;
            }
        }

        /// <summary>
        /// Gets the attribute value as uint
        /// </summary>
        /// <value>
        /// The gets the attribute value as uint.
        /// </value>
        public uint uValue
        {
            get
            {
                uint localValue = 0;
                TryParse(ref localValue);

                return localValue;
            }
            protected set
            {
                _UlVal = value;
                _AttribValueType = AttribTypes.aUInt;
            }
        }

        /// <summary>
        /// Gets the attribute value as as bool
        /// </summary>
        /// <value>
        /// The bool value representing the attribute.
        /// </value>
        public bool bValue
        {
            get
            {
                var localValue = false;
                TryParse(ref localValue);

                return localValue;
            }
            protected set
            {
                _BVal = value;
                _AttribValueType = AttribTypes.aBool;
            }
        }

        /// <summary>
        /// Gets the attribute value as TimeSpan
        /// </summary>
        /// <value>
        /// The TimeSpan value.
        /// </value>
        public TimeSpan tsValue
        {
            get
            {
                var localValue = TimeSpan.Zero;
                TryParse(ref localValue);

                return localValue;
            }
            protected set
            {
                _TsVal = value;
                _AttribValueType = AttribTypes.aTimeSpan;
            }
        }

        /// <summary>
        /// Gets the attribute value as Color
        /// </summary>
        /// <value>
        /// The Color.
        /// </value>
        public Color ColorValue
        {
            get
            {
                // The fallback for an unparsable value is Transparent, not black.
                var localValue = Color.Transparent;
                TryParse(ref localValue);

                return localValue;
            }
            protected set
            {
                _CrVal = value;
                _AttribValueType = AttribTypes.aColor;
            }
        }

        /// <summary>
        /// Set the value of this attribute.
        /// </summary>
        /// <param name="name">Name of the attribute.</param>
        /// <param name="value">Value of the attribute as a displayed.</param>
        /// <returns></returns>
        public bool SetAttribute(string name, string value)
        {
            // Value is stored even when name is empty. The cache is then left as it was, so a
            // typed read may still return a value cached earlier.
            Value = value;
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            // Marking the attribute raw forces the next typed read of any type to parse the new
            // string.
            _AttribValueType = AttribTypes.aRaw;
            return true;
        }
        #endregion  // Properties

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptAttribute"/> class.
        /// </summary>
        public ScriptAttribute()
        {
            _AttribValueType = AttribTypes.aUnknown;
        }
        #endregion // Constructor

        #region TryParse functions

        /// <summary>
        /// Attempt to retrieve this attribute as a float.
        /// </summary>
        /// <returns></returns>
        public bool TryParse(ref float attributeValue)
        {
            var retValue = false;
            // Cache hit: the stored value is returned without looking at Value.
            if (_AttribValueType == AttribTypes.aFloat)
            {
                attributeValue = _FVal;
                retValue = true;
            }
            else
            {

                
                float fValue2;
                // Parsing uses the invariant culture, so "1.5" reads the same whatever the
                // device's decimal separator is.
                if (float.TryParse(Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fValue2))
                {
                    // Caches the result through the setter. Asking for the same type again skips
                    // parsing until Value is replaced through SetAttribute.
                    fValue = fValue2;
                    attributeValue = fValue2;
                    retValue = true;
                }
            }
            return retValue;
        }

        /// <summary>
        /// Attempt to retrieve this attribute as an int.
        /// </summary>
        /// <returns></returns>
        public bool TryParse(ref int attributeValue)
        {
            var retValue = false;
            if (_AttribValueType == AttribTypes.aInt)
            {
                attributeValue = _LVal;
                retValue = true;
            }
            else
            {
                int lValue2;

                // Rejects values with a fraction or outside the int range. For example, "2.0" and
                // "3000000000" both fail here and leave attributeValue unchanged.
                if (int.TryParse(Value, out lValue2))
                {
                    lValue = lValue2;
                    attributeValue = lValue2;
                    retValue = true;
                }
            }
            return retValue;
        }

        /// <summary>
        /// Attempt to retrieve this attribute as a long.
        /// </summary>
        /// <returns></returns>
        public bool TryParse(ref long attributeValue)
        {
            var retValue = false;
            if (_AttribValueType == AttribTypes.aLong)
            {
                attributeValue = _LlVal;
                retValue = true;
            }
            else
            {
                long llValue2;

                if (long.TryParse(Value, out llValue2))
                {
                    llValue = llValue2;
                    attributeValue = llValue2;
                    retValue = true;
                }
            }
            return retValue;
        }

        /// <summary>
        /// Attempt to retrieve this attribute as a uint.
        /// </summary>
        /// <returns></returns>
        public bool TryParse(ref uint attributeValue)
        {
            var retValue = false;
            if (_AttribValueType == AttribTypes.aUInt)
            {
                attributeValue = _UlVal;
                retValue = true;
            }
            else if (uint.TryParse(Value, out attributeValue))
            {
                // Caching switches the type to aUInt. An int read afterwards parses Value again.
                uValue = attributeValue;
                retValue = true;
            }
            return retValue;
        }

        /// <summary>
        /// Attempt to retrieve this attribute as a bool.
        /// </summary>
        /// <returns></returns>
        public bool TryParse(ref bool attributeValue)
        {
            var retValue = false;
            if (_AttribValueType == AttribTypes.aBool)
            {
                attributeValue = _BVal;
                retValue = true;
            }
            else
            {
                bool bValue2;

                // Only "true" and "false" are accepted, in any letter case and with surrounding
                // spaces allowed. "1", "yes" and "on" fail.
                if (bool.TryParse(Value, out bValue2))
                {
                    bValue = bValue2;
                    attributeValue = bValue2;
                    retValue = true;
                }
            }
            return retValue;
        }

        /// <summary>
        /// Attempt to retrieve this attribute as a TimeSpan.
        /// </summary>
        /// <returns></returns>
        public bool TryParse(ref TimeSpan attributeValue)
        {
            var retValue = false;
            if (_AttribValueType == AttribTypes.aTimeSpan)
            {
                attributeValue = _TsVal;
                retValue = true;
            }
            else
            {
                TimeSpan tsValue2;

                // Uses standard TimeSpan text. For example, "00:00:05" is five seconds and
                // "1.02:00:00" is one day and two hours. A bare "5" reads as five days.
                if (TimeSpan.TryParse(Value, out tsValue2))
                {
                    tsValue = tsValue2;
                    attributeValue = tsValue2;
                    retValue = true;
                }
            }
            return retValue;
        }

        /// <summary>
        /// Attempt to retrieve this attribute as a double.
        /// </summary>
        /// <returns></returns>
        public bool TryParse(ref double attributeValue)
        {
            var retValue = false;
            if (_AttribValueType == AttribTypes.aDouble)
            {
                attributeValue = _DVal;
                retValue = true;
            }
            else
            {
                double dValue2;

                if (double.TryParse(Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dValue2))
                {
                    dValue = dValue2;
                    attributeValue = dValue2;
                    retValue = true;
                }
            }
            return retValue;
        }

        /// <summary>
        /// Attempt to retrieve this attribute as a Color.
        /// </summary>
        /// <returns></returns>
        public bool TryParse(ref Color attributeValue)
        {
            var retValue = false;
            if (_AttribValueType == AttribTypes.aColor)
            {
                attributeValue = _CrVal;
                retValue = true;
            }
            else
            {
                var colorValue = Value;
                // One leading '#' is optional. The null check keeps StartsWith from being called
                // on a null Value.
                if (!string.IsNullOrEmpty(colorValue) && colorValue.StartsWith(HEX_STARTER))
                {
                    colorValue = colorValue.Remove(0, 1);
                }

                uint cValue;
                // The text is read as a packed hex value in MonoGame's ABGR order. For example,
                // "#FF0000FF" gives alpha 255, blue 0, green 0 and red 255, which is opaque red. A
                // "0x" prefix is not accepted.
                if (uint.TryParse(colorValue, NumberStyles.HexNumber, null, out cValue))
                {
                    var cValue2 = new Color() { PackedValue = cValue };
                    ColorValue = cValue2;
                    attributeValue = cValue2;
                    retValue = true;
                }
            }
            return retValue;
        }
        #endregion // TryParse functions
    }
}
