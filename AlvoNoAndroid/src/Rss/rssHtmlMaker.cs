/*
 * Fills an HTML template from a parsed RSS feed by replacing percent-delimited tokens with
 * HTML-encoded feed values. Each item contributes a filled prefix followed by a filled suffix, and
 * the joined item text replaces %Items% in the template. MaxItems caps how many items, taken from
 * the start of the list, are rendered.
 */
using System.Net;

namespace AlvoNo.Rss
{
	public class RssHtmlMaker
	{
        /// <summary>
        /// Zero means no limit, and a value above the item count is clamped to that count. A
        /// negative value gives the item loop no passes, so %Items% becomes empty.
        /// </summary>
        private int maxItems;

        public int MaxItems
        {
            get { return maxItems; }
            set { maxItems = value; }
        }

		public string GetHtmlContents(RssFeed Feed, string Template, string ItemPrefix, string ItemSuffix)
		{
			// Feed tokens are replaced before %Items% is filled in, so token-like text inside item
			// values is never swapped for feed values.
			string ReturnText = Template;
			ReturnText = ReturnText.Replace("%Title%", WebUtility.HtmlEncode(Feed.Title));
			ReturnText = ReturnText.Replace("%Description%", WebUtility.HtmlEncode(Feed.Description));
			ReturnText = ReturnText.Replace("%Link%", WebUtility.HtmlEncode(Feed.Link));
			ReturnText = ReturnText.Replace("%Language%", WebUtility.HtmlEncode(Feed.Language));
			ReturnText = ReturnText.Replace("%Copyright%", WebUtility.HtmlEncode(Feed.Copyright));
			ReturnText = ReturnText.Replace("%Webmaster%", WebUtility.HtmlEncode(Feed.Webmaster));
			ReturnText = ReturnText.Replace("%PubDate%", WebUtility.HtmlEncode(Feed.PubDate));
			ReturnText = ReturnText.Replace("%LastBuildDate%", WebUtility.HtmlEncode(Feed.LastBuildDate));
			ReturnText = ReturnText.Replace("%Category%", WebUtility.HtmlEncode(Feed.Category));
			ReturnText = ReturnText.Replace("%Generator%", WebUtility.HtmlEncode(Feed.Generator));
			ReturnText = ReturnText.Replace("%Ttl%", WebUtility.HtmlEncode(Feed.Ttl));
			ReturnText = ReturnText.Replace("%Rating%", WebUtility.HtmlEncode(Feed.Rating));
			ReturnText = ReturnText.Replace("%Skiphours%", WebUtility.HtmlEncode(Feed.Skiphours));
			ReturnText = ReturnText.Replace("%Skipdays%", WebUtility.HtmlEncode(Feed.Skipdays));
			ReturnText = ReturnText.Replace("%ManagingEditor%", WebUtility.HtmlEncode(Feed.ManagingEditor));

			string PostItemText = "";
			string ItemText = "";

			// For example, with MaxItems 5 and 3 items, itemCount becomes 3; with MaxItems 2 it
			// stays 2.
			int itemCount = maxItems;
			if (itemCount == 0 || itemCount > Feed.Items.Count)
			{
				itemCount = Feed.Items.Count;
			}

			for (int i = 0; i < itemCount; i++)
			{
				//Header
				ItemText = ItemPrefix;
				ItemText = ItemText.Replace("%Title%", WebUtility.HtmlEncode(Feed.Items[i].Title));
				ItemText = ItemText.Replace("%Description%", WebUtility.HtmlEncode(Feed.Items[i].Description));
				ItemText = ItemText.Replace("%Link%", WebUtility.HtmlEncode(Feed.Items[i].Link));
				ItemText = ItemText.Replace("%Author%", WebUtility.HtmlEncode(Feed.Items[i].Author));
				ItemText = ItemText.Replace("%Comments%", WebUtility.HtmlEncode(Feed.Items[i].Comments));
				// Item dates use the token %Pubdate%, while the feed uses %PubDate%; Replace
				// matches case, so each spelling fills only its own level.
				ItemText = ItemText.Replace("%Pubdate%", WebUtility.HtmlEncode(Feed.Items[i].Pubdate));
				ItemText = ItemText.Replace("%Guid%", WebUtility.HtmlEncode(Feed.Items[i].Guid));
				PostItemText = PostItemText + ItemText;

				//Footer
				ItemText = ItemSuffix;
				ItemText = ItemText.Replace("%Title%", WebUtility.HtmlEncode(Feed.Items[i].Title));
				ItemText = ItemText.Replace("%Description%", WebUtility.HtmlEncode(Feed.Items[i].Description));
				ItemText = ItemText.Replace("%Link%", WebUtility.HtmlEncode(Feed.Items[i].Link));
				ItemText = ItemText.Replace("%Author%", WebUtility.HtmlEncode(Feed.Items[i].Author));
				ItemText = ItemText.Replace("%Comments%", WebUtility.HtmlEncode(Feed.Items[i].Comments));
				ItemText = ItemText.Replace("%Pubdate%", WebUtility.HtmlEncode(Feed.Items[i].Pubdate));
				ItemText = ItemText.Replace("%Guid%", WebUtility.HtmlEncode(Feed.Items[i].Guid));
				PostItemText = PostItemText + ItemText;
			}
			// The joined item text is inserted without further encoding, since its field values
			// were already encoded; prefix and suffix markup stays raw.
			ReturnText = ReturnText.Replace("%Items%", PostItemText);
			return ReturnText;
		}
	}
}
