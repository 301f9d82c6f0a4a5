using System.Collections.Generic;
using System.Linq;
using System.Text;
using JSONSharp.Values;

namespace JSONSharp.Collections
{
	/// <summary>
	/// JSONValue derived class for a JSON object: named values in insertion order.
	/// </summary>
	public class JSONObjectCollection : JSONValue
	{
		private readonly Dictionary<JSONStringValue, JSONValue> _collection;

		/// <summary>
		/// Constructor for an empty object
		/// </summary>
		public JSONObjectCollection()
		{
			_collection = new Dictionary<JSONStringValue, JSONValue>();
		}

		/// <summary>
		/// Constructor; the pairs are copied, so the new object does not change the given one.
		/// </summary>
		public JSONObjectCollection(Dictionary<JSONStringValue, JSONValue> collection)
		{
			_collection = collection == null
				? new Dictionary<JSONStringValue, JSONValue>()
				: new Dictionary<JSONStringValue, JSONValue>(collection);
		}

		/// <summary>
		/// The named values of this object.
		/// </summary>
		public Dictionary<JSONStringValue, JSONValue> Collection
		{
			get { return _collection; }
		}

		/// <summary>
		/// Adds a named value; a name already present gets the new value.
		/// </summary>
		public void Add(JSONStringValue key, JSONValue value)
		{
			_collection[key] = value;
		}

		/// <summary>
		/// Returns the value of the given name, or null when the object has no such name.
		/// </summary>
		public JSONValue Get(string key)
		{
			JSONValue value;
			return _collection.TryGetValue(new JSONStringValue(key), out value) ? value : null;
		}

		public override object Clone()
		{
			var clone = new JSONObjectCollection();
			foreach (KeyValuePair<JSONStringValue, JSONValue> pair in _collection)
			{
				clone._collection[pair.Key] = pair.Value == null ? null : (JSONValue)pair.Value.Clone();
			}
			return clone;
		}

		public override bool Equals(object obj)
		{
			var other = obj as JSONObjectCollection;
			if (other == null || other._collection.Count != _collection.Count)
				return false;
			foreach (KeyValuePair<JSONStringValue, JSONValue> pair in _collection)
			{
				JSONValue otherValue;
				if (!other._collection.TryGetValue(pair.Key, out otherValue) || !Equals(pair.Value, otherValue))
					return false;
			}
			return true;
		}

		public override int GetHashCode()
		{
			int hash = 23;
			foreach (KeyValuePair<JSONStringValue, JSONValue> pair in _collection)
			{
				hash ^= pair.Key.GetHashCode();
			}
			return hash;
		}

		public override string ToString()
		{
			return "{" + string.Join(",", _collection.Select(pair => pair.Key + ":" + ValueText(pair.Value, false))) + "}";
		}

		public override string PrettyPrint()
		{
			if (_collection.Count == 0)
				return "{}";
			var builder = new StringBuilder();
			builder.Append("{\n");
			CURRENT_INDENT++;
			bool first = true;
			foreach (KeyValuePair<JSONStringValue, JSONValue> pair in _collection)
			{
				if (!first)
					builder.Append(",\n");
				first = false;
				builder.Append(Indent()).Append(pair.Key).Append(": ").Append(ValueText(pair.Value, true));
			}
			CURRENT_INDENT--;
			builder.Append("\n").Append(Indent()).Append("}");
			return builder.ToString();
		}

		internal static string ValueText(JSONValue value, bool pretty)
		{
			if (value == null)
				return "null";
			return pretty ? value.PrettyPrint() : value.ToString();
		}

		internal string Indent()
		{
			var builder = new StringBuilder();
			for (int i = 0; i < CURRENT_INDENT; i++)
			{
				builder.Append(HORIZONTAL_TAB);
			}
			return builder.ToString();
		}
	}
}
