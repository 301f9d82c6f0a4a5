using System;
using System.Globalization;

namespace JSONSharp.Values
{
	/// <summary>
	/// JSONValue derived class for a number value
	/// </summary>
	public class JSONNumberValue : JSONValue
	{
		private readonly double _value;

		public JSONNumberValue(int value)
		{
			_value = value;
		}

		public JSONNumberValue(float value)
		{
			_value = value;
		}

		public JSONNumberValue(double value)
		{
			_value = value;
		}

		public JSONNumberValue(decimal value)
		{
			_value = (double)value;
		}

		public JSONNumberValue(byte value)
		{
			_value = value;
		}

		/// <summary>
		/// Value represented in CLR
		/// </summary>
		public double Value
		{
			get { return _value; }
		}

		/// <summary>
		/// The value is never changed, so clone operations simply return this instance
		/// </summary>
		public override object Clone()
		{
			return this;
		}

		public override bool Equals(object obj)
		{
			var other = obj as JSONNumberValue;
			return other != null && other._value.Equals(_value);
		}

		public override int GetHashCode()
		{
			return 37 ^ _value.GetHashCode();
		}

		/// <summary>
		/// The number in JSON form, written with the invariant culture.
		/// </summary>
		public override string ToString()
		{
			return _value.ToString("R", CultureInfo.InvariantCulture);
		}

		public override string PrettyPrint()
		{
			return ToString();
		}
	}
}
