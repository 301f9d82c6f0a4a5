// Stands in for the AltBeacon library's Identifier: one id of a beacon, a UUID, a number 0-65535 or a hex value.
using System;
using System.Globalization;

namespace AltBeaconOrg.BoundBeacon
{
    public partial class Identifier : Java.Lang.Object
    {
        private readonly string _Value;

        private Identifier(string value)
        {
            _Value = value;
        }

        /// <summary>
        /// UUIDs are kept in lower case with dashes, hex values as lower-case "0x..." and numbers in
        /// decimal; anything else throws.
        /// </summary>
        public static Identifier Parse(string stringValue)
        {
            if (stringValue == null)
            {
                throw new ArgumentNullException(nameof(stringValue));
            }

            string text = stringValue.Trim();
            Guid uuid;
            int number;
            if (Guid.TryParseExact(text, "D", out uuid) || Guid.TryParseExact(text, "N", out uuid))
            {
                return new Identifier(uuid.ToString("D"));
            }
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) && text.Length > 2
                && long.TryParse(text.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out _))
            {
                return new Identifier(text.ToLowerInvariant());
            }
            if (int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out number) && number <= 65535)
            {
                return new Identifier(number.ToString(CultureInfo.InvariantCulture));
            }
            throw new ArgumentException("Unable to parse identifier: " + stringValue);
        }

        public override bool Equals(object obj)
        {
            return obj is Identifier other && other._Value == _Value;
        }

        public override int GetHashCode()
        {
            return _Value.GetHashCode();
        }

        public override string ToString()
        {
            return _Value;
        }
    }
}
