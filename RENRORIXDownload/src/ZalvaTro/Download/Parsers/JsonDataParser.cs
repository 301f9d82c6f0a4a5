/*
 * Turns JSON text into a list of Event records. The text comes from a stream or is passed
 * directly. The optional query is first resolved as markup. With an XPath query type, the JSON is
 * converted to an XmlDocument and handed to XmlDataParser. Otherwise it is parsed with
 * Newtonsoft.Json and narrowed with SelectToken. Each resulting JSON object becomes one Event
 * whose field names are the object's property names.
 */
using System.Collections.Generic;
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Runtime.Serialization.Json;
using System.Xml;
using System.Xml.Serialization;
using ZalvaTro.Download.Markup;
using ZalvaTro.Download.Cache;
using ContentManager.DataModel;

namespace ZalvaTro.Download.Parsers
{
	public class JsonDataParser : DataParser
	{
		protected JsonDataFormat _format;

		private readonly IPlayerContext _context;
		/// <summary>
		/// Resolves the format's query markup and, through Markup, any other markup; its container
		/// carries the player context.
		/// </summary>
		private readonly ITextResolver _textResolver;

		public JsonDataParser(JsonDataFormat format, ITextResolver resolver)
		{
			_format = format;

			// A resolver without a container cannot supply a context, so a new resolver is built
			// around a LiveDataContainer instead and the context stays null.
			if (resolver != null && resolver.Container != null)
			{
				_textResolver = resolver;
				_context = resolver.Container.Context;
			}
			else
			{
				_context = null;
				_textResolver = new TextResolver(new LiveDataContainer(_context));
			}
		}

		public JsonDataParser(JsonDataFormat format, IPlayerContext context)
		{
			_format = format;
			_context = context;
			_textResolver = new TextResolver(new LiveDataContainer(context));
		}

		protected string Markup(string markup)
		{
			if (markup == null)
			{
				return null;
			}
			else
			{
				return _textResolver.MarkupParser.Value(markup, _textResolver, false);
			}
		}

		/// <summary>
		/// Each property becomes a field holding the value's JSON text from JToken.ToString, so a
		/// nested object or array is stored as its serialized text. A non-object token adds no
		/// fields, but the caller still adds the empty Event, so [1,2] yields two empty events.
		/// </summary>
		private static void PopulateEventFromJToken(JToken token, Event ev)
		{
			// We expect JObject tokens for each data item. If we don't get feed a JObject we will log and ignore the token.
			if (token is JObject)
			{
				foreach (KeyValuePair<String, JToken> pair in (JObject)token)
				{
					string jsonData = null;
					if (pair.Value != null)
					{
						jsonData = pair.Value.ToString();
					}
					ev.SetValue(pair.Key, jsonData);
				}
			}
			else
			{
				Logging.Logger.Warn("JsonDataParser: Can't populate Live Data item from token of type " + token.GetType().Name + ". Ignoring.");
			}
		}

		public virtual List<Event> ParsedData(string json)
		{
			return ParsedData(json, _format.Query, _format.QueryType, _context, _textResolver);
		}

		public override List<Event> ParsedDataFromStream(Stream urlStream)
		{
			// Get text from stream.
			string json;
			// Disposing the StreamReader also closes urlStream, so callers can't read the stream
			// afterwards.
			using (StreamReader streamReader = new StreamReader(urlStream))
			{
				json = streamReader.ReadToEnd();
			}

			return ParsedData(json);
		}

		public static List<Event> ParsedData(string json , string query ,JsonDataFormatQueryType queryType ,IPlayerContext context ,ITextResolver resolver)
		{
			List<Event> events;

			// The query may hold markup, so it is resolved first; an empty query leaves
			// selectToken null and the whole document is used.
			string selectToken = string.IsNullOrEmpty(query) ? null : resolver.MarkupParser.Value(query, resolver, false);

			if (!string.IsNullOrEmpty(selectToken) && queryType == JsonDataFormatQueryType.XPath)
			{
				XmlDocument doc;
				try
				{
					// DataContractJsonSerializer reads the JSON into the XmlDocument with "root"
					// as its root name. If that throws, the text is wrapped under an "object"
					// property and read once more, and a second failure propagates.
					doc = JsonDataParser.DeserializeJsonData<XmlDocument>(json, "root");
				}
				catch (Exception)
				{
					// Some services do not wrap data around the root element {"root":{ }},
					// so wrap it here and try again.
					doc = JsonDataParser.DeserializeJsonData<XmlDocument>("{\"object\":" + json + "}", "root");
				}

				events = new List<Event>();
				events = XmlDataParser.ParsedData(doc, null, selectToken, true, true, context, resolver, null, null);
			}
			else
			{
				events = new List<Event>();

				JToken jarray = JToken.Parse(json);

				if (!string.IsNullOrEmpty(selectToken))
				{
					// SelectToken takes a JSONPath expression; for example "$.items" on
					// {"items":[{"a":1},{"a":2}]} yields the array, giving two events with field a
					// set to "1" and "2".
					jarray = jarray.SelectToken(selectToken);
					if (jarray == null)
					{
						Logging.Logger.Warn("JsonDataParser: SelectToken path \"" + selectToken + "\" yielded no token. Ignoring.");
					}
				}

				// When the path matched nothing, only the warning above is logged and the list
				// comes back empty.
				if (jarray != null)
				{
					// Expect either a root JArray, meaning a collection of events, or a root JObject, meaning a single event.
					// Yield each record to caller as LiveDataItems.
					if (jarray is JArray)
					{
						foreach (JToken item in (JArray)jarray)
						{
							
							Event it = new Event();
							JsonDataParser.PopulateEventFromJToken(item ,it);
							events.Add(it);
						}
					}
					else
					{
						// Any non-array token is treated as one record, so a root object yields a
						// single-element list.
						Event it = new Event();
						JsonDataParser.PopulateEventFromJToken(jarray , it);
						events.Add(it);
					}
				}
			}
			return(events);
		}
	
	

		internal static T DeserializeJsonData<T>(string json, string rootName)
		{
			using (MemoryStream responseStream = new MemoryStream())
			{
				// StreamWriter buffers, so Flush is needed before rewinding, and Position is reset
				// to zero so the serializer reads from the start.
				StreamWriter streamWriter = new StreamWriter(responseStream);
				streamWriter.Write(json);
				streamWriter.Flush();
				responseStream.Position = 0;

				// And finally, deserialise
				return JsonDataParser.DeserializeJsonData<T>(responseStream, rootName);
			}
		}

		/// <summary>
		/// Support RSS link with Json
		/// </summary>
		internal static T DeserializeJsonData<T>(Stream responseStream, string rootName)
		{
			var deserializer = new DataContractJsonSerializer(typeof(T), rootName);
			return (T)deserializer.ReadObject(responseStream);
		}
	}
}
