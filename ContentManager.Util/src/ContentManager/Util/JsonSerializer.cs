/*
 * Wraps DataContractJsonSerializer to turn a T into a JSON string and back. Both directions
 * convert between text and bytes with Encoding.Default, so each method reads what the other
 * writes.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace ContentManager.Util
{
	public class JsonSerializer<T>
	{
		public string Serialize(T input)
        {
			// SEE http://msdn.microsoft.com/en-us/library/bb412179.aspx
			var serializer = new DataContractJsonSerializer(typeof(T)); 
            string output = string.Empty;
            using (var ms = new MemoryStream())
            {
                serializer.WriteObject(ms, input);
                output = Encoding.Default.GetString(ms.ToArray());
            }
            return output;
        }

        public T Deserialize(string input)
        {
            // Null input returns default(T) without calling the serializer; malformed JSON throws
            // from ReadObject.
            T t = default(T);

			if(input != null)
			{
	            using (var ms = new MemoryStream(Encoding.Default.GetBytes(input)))
	            {
	                var serializer = new DataContractJsonSerializer(typeof(T));
	                t = (T)serializer.ReadObject(ms);
	            }
			}
            return t;
        }
	}
}
