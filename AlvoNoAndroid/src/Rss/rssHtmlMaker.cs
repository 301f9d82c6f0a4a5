namespace AlvoNo.Rss
{
	public class RssHtmlMaker
	{
        private int maxItems;

        public int MaxItems
        {
            get { return maxItems; }
            set { maxItems = value; }
        }

		/// <summary>
		/// Replaces %Name% tokens case-sensitively, so feed %PubDate% and item %Pubdate% are
		/// different tokens.
		/// </summary>
		public string GetHtmlContents(RssFeed Feed, string Template, string ItemPrefix, string ItemSuffix)
		{
			string ReturnText = Template;
			ReturnText = ReturnText.Replace("%Title%", Feed.Title);
			ReturnText = ReturnText.Replace("%Description%", Feed.Description);
			ReturnText = ReturnText.Replace("%Link%", Feed.Link);
			ReturnText = ReturnText.Replace("%Language%", Feed.Language);
			ReturnText = ReturnText.Replace("%Copyright%", Feed.Copyright);
			ReturnText = ReturnText.Replace("%Webmaster%", Feed.Webmaster);
			ReturnText = ReturnText.Replace("%PubDate%", Feed.PubDate);
			ReturnText = ReturnText.Replace("%LastBuildDate%", Feed.LastBuildDate);
			ReturnText = ReturnText.Replace("%Category%", Feed.Category);
			ReturnText = ReturnText.Replace("%Generator%", Feed.Generator);
			ReturnText = ReturnText.Replace("%Ttl%", Feed.Ttl);
			ReturnText = ReturnText.Replace("%Rating%", Feed.Rating);
			ReturnText = ReturnText.Replace("%Skiphours%", Feed.Skiphours);
			ReturnText = ReturnText.Replace("%Skipdays%", Feed.Skipdays);
			ReturnText = ReturnText.Replace("%ManagingEditor%", Feed.ManagingEditor);

			string PostItemText = "";
			string ItemText = "";

			// Zero means every item, and a value above the item count is clamped: MaxItems 5 with
			// 3 items renders 3. A negative value renders no items.
			int itemCount = maxItems;
			if (itemCount == 0 || itemCount > Feed.Items.Count)
			{
				itemCount = Feed.Items.Count;
			}

			for (int i = 0; i < itemCount; i++)
			{
				//Header
				ItemText = ItemPrefix;
				ItemText = ItemText.Replace("%Title%", Feed.Items[i].Title);
				ItemText = ItemText.Replace("%Description%", Feed.Items[i].Description);
				ItemText = ItemText.Replace("%Link%", Feed.Items[i].Link);
				ItemText = ItemText.Replace("%Author%", Feed.Items[i].Author);
				ItemText = ItemText.Replace("%Comments%", Feed.Items[i].Comments);
				ItemText = ItemText.Replace("%Pubdate%", Feed.Items[i].Pubdate);
				ItemText = ItemText.Replace("%Guid%", Feed.Items[i].Guid);
				// Each item appends its prefix and then its suffix, so the result reads prefix1
				// suffix1 prefix2 suffix2.
				PostItemText = PostItemText + ItemText;

				//Footer
				ItemText = ItemSuffix;
				ItemText = ItemText.Replace("%Title%", Feed.Items[i].Title);
				ItemText = ItemText.Replace("%Description%", Feed.Items[i].Description);
				ItemText = ItemText.Replace("%Link%", Feed.Items[i].Link);
				ItemText = ItemText.Replace("%Author%", Feed.Items[i].Author);
				ItemText = ItemText.Replace("%Comments%", Feed.Items[i].Comments);
				ItemText = ItemText.Replace("%Pubdate%", Feed.Items[i].Pubdate);
				ItemText = ItemText.Replace("%Guid%", Feed.Items[i].Guid);
				PostItemText = PostItemText + ItemText;
			}
			// %Items% is replaced last, so feed-level tokens such as %Title% inside item text are
			// not overwritten with feed values.
			ReturnText = ReturnText.Replace("%Items%", PostItemText);
			return ReturnText;
		}
	}
}
