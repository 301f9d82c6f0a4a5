using System;
using System.Globalization;
using System.Numerics;
using System.Text;

namespace ContentManager.Util
{
    /// <summary>
    /// Writes a double as the exact decimal value of its binary form, without an exponent, e.g.
    /// 1.5E+20 as "150000000000000000000" and 0.1 as
    /// "0.1000000000000000055511151231257827021181583404541015625".
    /// </summary>
    public static class DoubleConverter
    {
        public static string ToExactString(double value)
        {
            if (Double.IsNaN(value) || Double.IsInfinity(value))
            {
                // These have no exact decimal value, so they come back as "NaN", "Infinity" or
                // "-Infinity".
                return value.ToString(CultureInfo.InvariantCulture);
            }

            long bits = BitConverter.DoubleToInt64Bits(value);
            bool negative = bits < 0;
            // These are the 11 biased exponent bits; an exponent of zero marks a subnormal or
            // zero.
            int exponent = (int)((bits >> 52) & 0x7FF);
            long mantissa = bits & 0xFFFFFFFFFFFFFL;
            if (exponent == 0)
            {
                // Subnormal numbers have no implicit leading bit.
                exponent++;
            }
            else
            {
                mantissa |= 1L << 52;
            }
            // value = mantissa * 2^exponent
            exponent -= 1075;
            // Only reached for positive or negative zero; the sign is kept, so -0.0 gives "-0".
            if (mantissa == 0)
            {
                return negative ? "-0" : "0";
            }
            // Dropping trailing zero bits keeps 5^k as small as possible. For 0.5 the mantissa is
            // 2^52 with exponent -53; it becomes 1 with exponent -1, giving digits "5".
            while ((mantissa & 1) == 0)
            {
                mantissa >>= 1;
                exponent++;
            }

            string digits;
            int fractionDigits;
            if (exponent >= 0)
            {
                digits = (new BigInteger(mantissa) << exponent).ToString(CultureInfo.InvariantCulture);
                fractionDigits = 0;
            }
            else
            {
                // m / 2^k equals m * 5^k / 10^k, which has exactly k decimals.
                fractionDigits = -exponent;
                digits = (new BigInteger(mantissa) * BigInteger.Pow(5, fractionDigits)).ToString(CultureInfo.InvariantCulture);
            }

            var result = new StringBuilder();
            if (negative)
            {
                result.Append('-');
            }
            if (fractionDigits == 0)
            {
                result.Append(digits);
            }
            else
            {
                // This ensures at least one digit before the point. "5" with one fraction digit
                // becomes "05" and then "0.5".
                if (digits.Length <= fractionDigits)
                {
                    digits = new string('0', fractionDigits - digits.Length + 1) + digits;
                }
                int point = digits.Length - fractionDigits;
                result.Append(digits, 0, point);
                result.Append('.');
                result.Append(digits.Substring(point).TrimEnd('0'));
            }
            return result.ToString();
        }
    }
}
