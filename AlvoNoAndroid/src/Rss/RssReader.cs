using System;
using System.Collections.Generic;
using System.Xml;

namespace AlvoNo.Rss
{
	/// <summary>
	/// Reads an RSS 2.0, RDF (RSS 1.0) or Atom document into an RssFeed.
	/// </summary>
	public class RssReader
	{
		private const string AtomNamespace = "http://www.w3.org/2005/Atom";
		private const string RdfNamespace = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";

		/// <summary>
		/// Never throws: a document that cannot be read gives a feed with no items and the failure
		/// text in ErrorMessage.
		/// </summary>
		public RssFeed Retrieve(XmlDocument doc)
		{
			var feed = new RssFeed { Items = new List<RssItem>() };
			try
			{
				var root = doc.DocumentElement;
				if (root == null)
				{
					feed.ErrorMessage = "The feed document is empty.";
				}
				else if (root.LocalName == "feed" && root.NamespaceURI == AtomNamespace)
				{
					ReadAtom(root, ref feed);
				}
				else if (root.LocalName == "RDF" && root.NamespaceURI == RdfNamespace)
				{
					// RDF keeps the channel and its items side by side under the root.
					var channel = Child(root, "channel");
					if (channel != null)
					{
						ReadChannel(channel, ref feed);
					}
					ReadItems(root, ref feed);
				}
				else
				{
					// Accepts either a bare channel root or an rss wrapper; items are then read
					// from inside the channel.
					var channel = root.LocalName == "channel" ? root : Child(root, "channel");
					if (channel == null)
					{
						feed.ErrorMessage = "The document holds no feed channel.";
					}
					else
					{
						ReadChannel(channel, ref feed);
						ReadItems(channel, ref feed);
					}
				}
			}
			catch (Exception ex)
			{
				feed.ErrorMessage = ex.Message;
			}
			return feed;
		}

		private static void ReadChannel(XmlElement channel, ref RssFeed feed)
		{
			feed.Title = Text(channel, "title");
			feed.Description = Text(channel, "description");
			feed.Link = Text(channel, "link");
			feed.Language = Text(channel, "language");
			feed.Copyright = Text(channel, "copyright");
			feed.Webmaster = Text(channel, "webMaster");
			feed.PubDate = Text(channel, "pubDate") ?? Text(channel, "date");
			feed.LastBuildDate = Text(channel, "lastBuildDate");
			feed.Category = Text(channel, "category");
			feed.Generator = Text(channel, "generator");
			feed.Ttl = Text(channel, "ttl");
			feed.Rating = Text(channel, "rating");
			feed.Skiphours = Text(channel, "skipHours");
			feed.Skipdays = Text(channel, "skipDays");
			feed.ManagingEditor = Text(channel, "managingEditor");
		}

		private static void ReadItems(XmlElement parent, ref RssFeed feed)
		{
			foreach (XmlNode node in parent.ChildNodes)
			{
				var item = node as XmlElement;
				if (item == null || item.LocalName != "item")
				{
					continue;
				}
				feed.Items.Add(new RssItem
				{
					Title = Text(item, "title"),
					Description = Text(item, "description"),
					Link = Text(item, "link"),
					Author = Text(item, "author") ?? Text(item, "creator"),
					Comments = Text(item, "comments"),
					Pubdate = Text(item, "pubDate") ?? Text(item, "date"),
					Guid = Text(item, "guid")
				});
			}
		}

		private static void ReadAtom(XmlElement root, ref RssFeed feed)
		{
			feed.Title = Text(root, "title");
			feed.Description = Text(root, "subtitle");
			feed.Link = AtomLink(root);
			feed.Copyright = Text(root, "rights");
			feed.PubDate = Text(root, "updated");
			// Atom has one "updated" stamp, so both feed dates carry it.
			feed.LastBuildDate = feed.PubDate;
			feed.Generator = Text(root, "generator");
			foreach (XmlNode node in root.ChildNodes)
			{
				var entry = node as XmlElement;
				if (entry == null || entry.LocalName != "entry")
				{
					continue;
				}
				var author = Child(entry, "author");
				feed.Items.Add(new RssItem
				{
					Title = Text(entry, "title"),
					Description = Text(entry, "summary") ?? Text(entry, "content"),
					Link = AtomLink(entry),
					Author = author == null ? null : Text(author, "name"),
					Pubdate = Text(entry, "published") ?? Text(entry, "updated"),
					Guid = Text(entry, "id")
				});
			}
		}

		private static string AtomLink(XmlElement parent)
		{
			foreach (XmlNode node in parent.ChildNodes)
			{
				var link = node as XmlElement;
				if (link != null && link.LocalName == "link")
				{
					var rel = link.GetAttribute("rel");
					// GetAttribute returns an empty string for a missing attribute, so a link with
					// no rel counts as the alternate link. The first such link is used.
					if (rel == string.Empty || rel == "alternate")
					{
						return link.GetAttribute("href");
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Only direct children are searched, and the first match wins.
		/// </summary>
		private static XmlElement Child(XmlElement parent, string localName)
		{
			foreach (XmlNode node in parent.ChildNodes)
			{
				var element = node as XmlElement;
				if (element != null && element.LocalName == localName)
				{
					return element;
				}
			}
			return null;
		}

		/// <summary>
		/// Matches on local name alone, so prefixed elements such as dc:date or dc:creator fill the
		/// "date" and "creator" fallbacks. Gives null only when no such child exists; a present but
		/// empty element gives "", which stops a ?? fallback.
		/// </summary>
		private static string Text(XmlElement parent, string localName)
		{
			return Child(parent, localName)?.InnerText.Trim();
		}
	}
}
