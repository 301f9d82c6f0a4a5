using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ContentManager.Util;
using static Logging;

namespace ZalvaTro.WebServicesShared
{
	public static class StatusUtils
	{
		/// <summary>
		/// Maps each child element name to its inner XML, sorted by key. For a repeated name only
		/// the first value is kept, but flattening still runs for every occurrence.
		/// </summary>
		public static IDictionary<string, string> XmlElementToKvs(XmlElement element, Boolean flattenValues = true)
		{
			System.Collections.Generic.SortedDictionary<string, string> values = new System.Collections.Generic.SortedDictionary<string, string>();

			foreach (XmlNode node in element)
			{
				var kv = new KeyValuePair<string, string>(node.Name, node.InnerXml);

				if (!values.ContainsKey(kv.Key))
				{
					values.Add(kv.Key, kv.Value);
				}
				else
				{
					// Later duplicates are dropped after this warning rather than overwriting the
					// first value.
					Logger.WarnFormat("Duplicate entry found for {0}", kv.Key);
				}

				if (flattenValues)
				{
					FlattenStatusValues(kv, values);
				}
			}

			return values;
		}

		public static XmlElement KvsToXmlElement(string rootNodeName, XmlDocument doc, IEnumerable<KeyValuePair<string, string>> kvs)
		{
			if (kvs == null)
			{
				return null;
			}

			XmlElement root = doc.CreateElement(rootNodeName);

			foreach (var kv in kvs)
			{
				XmlElement newElement = doc.CreateElement(kv.Key);
				newElement.InnerText = kv.Value;
				root.AppendChild(newElement);
			}

			return root;
		}

		/// <summary>
		/// Handles flattening values that are serialized as xml. For each listed status key whose value is an xml fragment,
		/// an additional entry is added per child value, keyed by the status key followed by the child name.
		/// For the downloaded remote deployment content files, a comma separated list of the file names is added.
		/// </summary>
		private static void FlattenStatusValues(KeyValuePair<string, string> kv, IDictionary<string, string> values)
		{
			// Only these status keys hold XML fragments that are expanded into separate entries.
			var flattenElementList = new List<string> {
				"LastContentPlayed",
				"ZalvatroServicesConnectionProperties",
				"SoftwareUpdateConnectionProperties",
				"ChannelOverride",
				"ConnectionProperties",
				"ProxyConnectionProperties"	
			};
			FlattenValues(flattenElementList, kv, values);

			// Adds one entry listing the element values joined by ", ". Parse errors or an
			// existing key leave the status without it.
			if ("RemoteDeploymentDownloadedContentFiles".Equals(kv.Key, StringComparison.InvariantCulture))
			{
				try
				{
					IEnumerable<string> fileNames = Xml.ReadXmlDocumentFragment(kv.Value).Select(elmt => elmt.Value);

					var fileNamesString = string.Join(", ", fileNames.ToArray());
					values.Add("RemoteDeploymentDownloadedFileNames", fileNamesString);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Adds one entry per fragment child, keyed by the status key plus the child name. For
		/// example "ConnectionProperties" with child "Host" gives "ConnectionPropertiesHost". Any
		/// failure is swallowed, and entries already added stay.
		/// </summary>
		private static void FlattenValues(IList<string> flattenKeyNames, KeyValuePair<string, string> kv, IDictionary<string, string> values)
		{
			if (flattenKeyNames.Contains(kv.Key))
			{
				try
				{
					var listItems = new Dictionary<string, string>();

					Xml.ReadFragment(kv.Value, listItems);

					foreach (var listItem in listItems)
					{
						values.Add(kv.Key + listItem.Key, listItem.Value);
					}
				}
				catch
				{
				}
			}
		}
	}
}
