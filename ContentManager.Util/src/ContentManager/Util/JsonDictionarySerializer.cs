using System.Collections.Generic;

namespace ContentManager.Util
{
	/// <summary>
	/// Json dictionary serializer.
	/// </summary>
	public static class JsonDictionarySerializer
	{
		public static string Serialize<TKey, TValue>(IDictionary<TKey, TValue> dictionary)
		{
			// let's make sure we can serialize empty dictionaries
			if(dictionary == null)
			{
				dictionary = new Dictionary<TKey, TValue>();
			}

			// 1. translate dictionary as a collection of KVP pair objects
			// 2. serialize it with the object serializer
			var ensureSerializability = new List<object[]>();
			foreach (var key in dictionary.Keys)
			{
				var value = dictionary[key];
				ensureSerializability.Add(
					new object[] { key, value }
				);
			}

			var kvpSerializer = new JsonSerializer<object[][]>();

			return kvpSerializer.Serialize(ensureSerializability.ToArray());
		}

		public static void Deserialize<TKey, TValue>(string data, IDictionary<TKey, TValue> output)
		{
			// The output is cleared first even when data is null, which leaves it empty.
			output.Clear();

			// translate kvp array
			var kvpSerializer = new JsonSerializer<object[][]>();
			var changeToArray = kvpSerializer.Deserialize(data);
			if (changeToArray != null)
			{
				foreach (var kvp in changeToArray)
				{
					// The casts assume the deserialized objects already have the key and value
					// types and throw otherwise.
					var key = (TKey)kvp[0];
					var value = (TValue)kvp[1];

					output[key] = value;
				}
			}
		}
	}
}
