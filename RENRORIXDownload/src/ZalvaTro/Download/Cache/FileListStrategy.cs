/*
 * Loads a file-list XML document, keeps it in memory only and never on disk, and reports every
 * update as a new version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace ZalvaTro.Download.Cache
{
	public class FileListStrategy : BaseStrategy
	{
		public FileListStrategy()
		{
			
		}
		
		public override Boolean? WantStoreOnDisk
		{
			get { return false; }
		}

		public override Boolean? NewVersionDetected
		{
			get { return true; }
		}

		public IEnumerable<String> Paths(out Int32 version)
		{
			// Version and paths are read under one lock, so the returned version matches the list.
			lock (_lock)
			{
				version = Version;
				return Paths();
			}
		}

		public IEnumerable<String> Paths()
		{
			var xmlDoc = (XmlDocument)Content;

			// Selects the URL children of Entry elements directly under the root whose Type child
			// is File; an Entry with Type Folder is skipped.
			const String xPath = 
				"Entry" /* element */ + 
				"[Type='File']" /* child element predicate */ + 
				"/URL" /* element */;

			var paths = xmlDoc.DocumentElement.SelectNodes(xPath);
			var result = new List<String>(paths.Count);
			foreach (XmlNode p in paths)
			{
				result.Add(p.InnerText);
			}

			return result;
		}

		public override Object LoadFromStream(Stream stream)
		{
			var result = new XmlDocument();
			result.Load(stream);

			return result;
		}
	}
}
