/*
 * Parses downloaded content into an XmlDocument; the versioned accessor reads Version and the
 * document under one lock, so both describe the same update.
 */
using System;
using System.IO;
using System.Xml;

namespace ZalvaTro.Download.Cache
{
	public class XmlStrategy : BaseStrategy
	{
		public XmlStrategy()
		{
		}

		public override Object LoadFromStream(Stream stream)
		{
			var result = new XmlDocument();
			result.Load(stream);

			return result;
		}

		public XmlDocument XmlDocument(out Int32 version)
		{
			lock (_lock)
			{
				version = Version;
				return XmlDocument();
			}
		}

		public XmlDocument XmlDocument()
		{
			return (XmlDocument)Content;
		}
	}
}
