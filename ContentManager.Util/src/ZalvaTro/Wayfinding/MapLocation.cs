/*
 * A point on a floor plan made of coordinates, a floor index, an optional zone, and named text
 * variables whose names compare case-insensitively under the current culture. Because it
 * implements IGraphKey, floor and zone checks go through GraphKey. Equality adds the exact
 * position and the variables, and hashing uses the same parts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ContentManager.Util;
using ZalvaTro.Base;

namespace ZalvaTro.Wayfinding
{
	public class MapLocation : IGraphKey, ICloneable
	{
		public MapLocation() : this(0, 0) { }

		public MapLocation(double x, double y) : this(x, y, 0) { }

		public MapLocation(double x, double y, int floorIndex) : this(x, y, floorIndex, null) { }

		/// <summary>
		/// Never replaced, because the Variables setter copies into it and so keeps its
		/// case-insensitive comparer. Copying keys "Name" then "name" leaves one entry holding the
		/// later value.
		/// </summary>
		private readonly IDictionary<string, string> _variables = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);

		public MapLocation(double x, double y, int floorIndex, string zone)
		{
			X = x;
			Y = y;
			FloorIndex = floorIndex;
			Zone = zone;
		}

		#region Public properties

		/// <summary>
		/// Each read returns a new PointD, and assigning one copies its X and Y.
		/// </summary>
		public virtual PointD Position { get { return new PointD(X, Y); } set { X = value.X; Y = value.Y; } }
		public virtual double X { get; set; }
		public virtual double Y { get; set; }
		public virtual int FloorIndex { get; set; }
		public virtual string Zone { get; set; }
		public virtual IDictionary<string, string> Variables
		{
			get { return _variables; }
			set
			{
				_variables.Clear();
				// Assigning null clears all variables.
				if (value == null) { return; }
				foreach (var kvp in value) {
					_variables[kvp.Key] = kvp.Value;
				}
			}
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Gets the value of the variable with the specified name.
		/// </summary>
		/// <param name="name">Name.</param>
		public virtual string VariableValue(string name)
		{
			string result;
			// A missing name yields null rather than an exception.
			if (!_variables.TryGetValue(name, out result)) { result = null; }
			return result;
		}

		public virtual bool TryGetVariableValue(string name, out string value)
		{
			return _variables.TryGetValue(name, out value);
		}

		public override bool Equals(object obj)
		{
			var that = obj as MapLocation;
			if (that == null) { return false; }

			return (this == obj) || (IsSamePlace(that) && EqualsHelpers.DictionaryEquals(Variables, that.Variables));
		}

		public bool IsSamePlace(MapLocation that)
		{
			if (that == null) { throw new ArgumentNullException("that"); }

			return Position.Equals(that.Position) && IsSameFloorAndZone(that);
		}

		/// <summary>
		/// The hash depends on mutable position, floor, zone and variables, so a location used as a
		/// dictionary key must not change while it is keyed.
		/// </summary>
		public override int GetHashCode()
		{
			return HashHelper.GetHashCode(GetPlaceHashCode(), HashHelper.GetHashCode(Variables));
		}

		public int GetPlaceHashCode()
		{
			return HashHelper.GetHashCode(Position, FloorIndex, Zone);
		}

		public virtual bool IsSameFloor(MapLocation other)
		{
			return GraphKey.IsSameFloor(this, other);
		}

		public virtual bool IsSameZone(MapLocation other)
		{
			return GraphKey.IsSameZone(this, other);
		}

		public virtual bool IsSameFloorAndZone(MapLocation other)
		{
			return GraphKey.Matches(this, other);
		}

		public virtual bool HasVariables { get { return _variables.Any(); } }

		#endregion

		#region Overrides

		public override string ToString()
		{
			// The floor is shown when it is nonzero or a zone is set; floor 0 with no zone gives
			// just "x,y".
			return ToString(FloorIndex != 0 || !string.IsNullOrEmpty(Zone));
		}

		public virtual string ToString(bool includeFloor)
		{
			// Uses ';' between fields when the culture's currency decimal separator is ',', so a
			// value such as 1,5 is not split. With '.' decimals, (1.5, 2) on floor 3 in zone "A"
			// gives "1.5,2,3,A".
			var separator = CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator == "," ? ';' : ',';
			var s = Position.X + separator.ToString() + Position.Y;
			var hasZone = !string.IsNullOrEmpty(Zone);
			if (includeFloor || hasZone) {
				s += separator + FloorIndex.ToString();
				if (hasZone) {
					s += separator + Zone;
				}
			}

			return s;
		}

		#endregion

		#region ICloneable Members

		/// <summary>
		/// Creates a new MapLocation with the same floor index, zone, position and variables as this one.
		/// </summary>
		public virtual object Clone()
		{
			// The variables are copied into the clone's own dictionary, so adding or removing
			// entries on either object does not affect the other.
			var clone = new MapLocation(X, Y, FloorIndex, Zone)
			            {
				            Variables = Variables
			            };
			return clone;
		}

		#endregion
	}
}
