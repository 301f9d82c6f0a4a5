/*
 * Converts lists to and from JSON arrays through JsonSerializer<T[]>, serializing a null list as
 * an empty array.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;

namespace ContentManager.Util
{
	/// <summary>
	/// Json list serializer.
	/// </summary>
	public static class JsonListSerializer
	{
		public static string Serialize<T>(IList<T> list)
		{
			// let's make sure we can serialize empty lists
			if(list == null)
			{
				list = new List<T>();
			}

			T[] arrayForm = list.ToArray();

			var listSerializer = new JsonSerializer<T[]>();

			return listSerializer.Serialize(arrayForm);
		}

		public static void Deserialize<T>(string data, IList<T> output)
		{
			// translate array
			var listSerializer = new JsonSerializer<T[]>();
			var changeToArray = listSerializer.Deserialize(data);

			// output is cleared only after Deserialize returns, so a parse exception leaves it
			// untouched, while null data just empties it.
			output.Clear();
			if (changeToArray != null)
			{
				foreach (var val in changeToArray)
				{
					output.Add(val);
				}
			}
		}
	}
}
