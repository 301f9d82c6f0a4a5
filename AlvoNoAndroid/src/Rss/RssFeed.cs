/*
 * Serializable value types for a parsed feed: its format, channel fields kept as raw strings, and
 * a list of items.
 */
using System;
using System.Collections.Generic;
namespace AlvoNo.Rss
{
	[Serializable]
	public enum FeedType
	{
		Rss,
		Rdf,
		Atom
	}
	[Serializable]
	public struct RssItem
	{
		public string Title;
		public string Description;
		public string Link;
		public string Author;
		public string Comments;
		public string Pubdate;
		public string Guid;
	}
	[Serializable]
	public struct RssFeed
	{
		public string Title;
		public string Description;
		public string Link;
		public string Language;
		public string Copyright;
		public string Webmaster;
		public string PubDate;
		public string LastBuildDate;
		public string Category;
		public string Generator;
		public string Ttl;
		public string Rating;
		public string Skiphours;
		public string Skipdays;
		public string ManagingEditor;
		/// <summary>
		/// `List&lt;RssItem&gt;` is a reference type, so copies of this struct share the same list,
		/// and a default instance leaves it null.
		/// </summary>
		public List<RssItem> Items;
		public string ErrorMessage;
	}
}
