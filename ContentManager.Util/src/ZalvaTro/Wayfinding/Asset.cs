/*
 * Holds a map location, an egress id and a list of string attributes that the object owns.
 * Equality, hashing, text output and cloning all work over these same three values.
 */
using System.Linq;

namespace ZalvaTro.Wayfinding
{	
	public class Asset : System.ICloneable
	{
		public virtual MapLocation Location { get; set; }

		private readonly System.Collections.Generic.List<string> _attributes = 
			new System.Collections.Generic.List<string>();

		public virtual System.Collections.Generic.IEnumerable<string> Attributes
		{
			get 
			{
				return _attributes;
			}

			// Clears the list and copies the elements in, so the caller's sequence is never kept
			// by reference; null leaves the list empty.
			set
			{
				_attributes.Clear();

				if (value != null)
					_attributes.AddRange(value);
			}
		}
		
		public virtual string AttributeAt (int index)
		{
			return _attributes[index];
		}
		
		public virtual void AddAttribute (string attribute)
		{
			_attributes.Add (attribute);
		}
		
		public virtual void RemoveAttributeAt (int index)
		{
			_attributes.RemoveAt (index);
		}

		public virtual string EgressId { get; set; }

		public override string ToString ()
		{
			// Picks a delimiter that avoids the culture's decimal comma: where the currency
			// decimal separator is ",", fields are joined with ';', otherwise with ','.
			char delim 
				= (System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator == ",")
					? ';'
					: ',';

			string aout 
				= Location == null
					? "(null)"
					: Location.ToString();
			
			if (!string.IsNullOrEmpty (EgressId))
				aout = aout + delim + EgressId;
			
			if (Attributes != null && Attributes.Any())
			{
				aout = aout + delim + string.Join (delim.ToString(), Attributes);
			}
			
			return aout;
		}

		public override bool Equals (object obj)
		{
			Asset other = obj as Asset;
			
			if (other == null)
				return false;
			
			// A reference shortcut, reached only once obj is known to be an Asset.
			if (this == obj)
				return true;
			
			return (
				ZalvaTro.Base.EqualsHelpers.ListEquals(Attributes, other.Attributes) &&
				ZalvaTro.Base.EqualsHelpers.ObjectEquals(Location, other.Location) && 
				ZalvaTro.Base.EqualsHelpers.ObjectEquals(EgressId, other.EgressId)
				);
		}
		
		public override int GetHashCode ()
		{
			// Hashes the same three values that Equals compares, so equal assets hash alike.
			return ContentManager.Util.HashHelper.GetHashCode(
				Location, EgressId, ContentManager.Util.HashHelper.GetHashCode(Attributes)
				);
		}

		public virtual object Clone()
		{
			Asset res = new Asset();
			res.EgressId = EgressId;
			// The location is cloned deeply, so changing the copy's location leaves this asset's
			// location unchanged.
			res.Location = (Location == null) ? null : (MapLocation)Location.Clone();
			// The setter copies the elements into the clone's own list, so later attribute edits
			// on either object do not affect the other.
			res.Attributes = Attributes;
			return res;
		}

	}
}
