using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace JSONSharp.Collections
{
	/// <summary>
	/// JSONValue derived class for a JSON array: an ordered list of values.
	/// </summary>
	public class JSONArrayCollection : JSONValue, IEnumerable<JSONValue>
	{
		private readonly List<JSONValue> _collection;

		/// <summary>
		/// Constructor for an empty array
		/// </summary>
		public JSONArrayCollection()
		{
			_collection = new List<JSONValue>();
		}

		/// <summary>
		/// Constructor; the values are copied into the new array.
		/// </summary>
		public JSONArrayCollection(IEnumerable<JSONValue> collection)
		{
			// A null source gives an empty array. The list is new, but its values are the same
			// objects; only Clone copies them.
			_collection = collection == null ? new List<JSONValue>() : new List<JSONValue>(collection);
		}

		public int Count
		{
			get { return _collection.Count; }
		}

		public JSONValue this[int index]
		{
			get { return _collection[index]; }
		}

		public void Add(JSONValue value)
		{
			_collection.Add(value);
		}

		/// <summary>
		/// Returns a copy of the values as a list.
		/// </summary>
		public List<JSONValue> ToList()
		{
			return new List<JSONValue>(_collection);
		}

		public IEnumerator<JSONValue> GetEnumerator()
		{
			return _collection.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public override object Clone()
		{
			// Each value is cloned, so changing the copy leaves this array alone; null entries
			// stay null.
			return new JSONArrayCollection(_collection.Select(value => value == null ? null : (JSONValue)value.Clone()));
		}

		public override bool Equals(object obj)
		{
			var other = obj as JSONArrayCollection;
			// Values are compared pairwise in order with their own Equals, so the same values in
			// another order are not equal.
			return other != null && _collection.SequenceEqual(other._collection);
		}

		public override int GetHashCode()
		{
			// Order-sensitive hash: an empty array gives 29, one null value gives 29 * 31 = 899.
			// Large arrays wrap around silently.
			int hash = 29;
			foreach (JSONValue value in _collection)
			{
				hash = hash * 31 + (value == null ? 0 : value.GetHashCode());
			}
			return hash;
		}

		public override string ToString()
		{
			return "[" + string.Join(",", _collection.Select(value => JSONObjectCollection.ValueText(value, false))) + "]";
		}

		public override string PrettyPrint()
		{
			// An empty array prints on one line and leaves the indent untouched.
			if (_collection.Count == 0)
				return "[]";
			var builder = new StringBuilder();
			builder.Append("[\n");
			// Nested values are printed one tab deeper; the depth is lowered again before the
			// closing bracket, which sits at the outer depth.
			CURRENT_INDENT++;
			string indent = new string('\t', CURRENT_INDENT);
			builder.Append(string.Join(",\n", _collection.Select(value => indent + JSONObjectCollection.ValueText(value, true))));
			CURRENT_INDENT--;
			builder.Append("\n").Append(new string('\t', CURRENT_INDENT)).Append("]");
			return builder.ToString();
		}
	}
}
