/*
 * Turns RSS XML that is assigned as ticker text into one flat scrolling line. Setting TickerText
 * parses the feed and joins the channel title, an optional publication date and each item's title
 * and/or description, separated by a separator string. It then signals the change. StatusCode
 * becomes 1 when the result has text, and 0 when it is empty or parsing fails. ReadFile passes a
 * file's contents through the same TickerText setter, so file text and directly assigned text
 * share one formatting path.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using RENRORIX.ContentItem;
using RENRORIX;
using ContentManager.DataModel;
using RENRORIX.Contracts;

namespace AlvoNo.Rss
{
    public class RssTickerComponent : TickerComponent
    {
        /// <summary>
        /// Built from code point 0x25CF with two spaces on each side; it is placed between items,
        /// never after the last one.
        /// </summary>
        protected static readonly String Separator = "  " + Char.ConvertFromUtf32(0x25CF) + "  ";

        private bool _ShowTitleRss = true;
        private bool _ShowDescriptionRss;
        private bool _ShowPublicationDateRss;
        private string _SyndicatedDateFormatRss = string.Empty;

        public bool ShowTitleRss {
            get { return _ShowTitleRss; }
            set { _ShowTitleRss = value; }
        }
        public bool ShowDescriptionRss {
            get { return _ShowDescriptionRss; }
            set { _ShowDescriptionRss = value; }
        }
        public bool ShowPublicationDateRss {
            get { return _ShowPublicationDateRss; }
            set { _ShowPublicationDateRss = value; }
        }

        public string SyndicatedDateFormatRss {
            get { return _SyndicatedDateFormatRss; }
            set { _SyndicatedDateFormatRss = value; }
        }

        public RssTickerComponent(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel, string fontName = "Open_Sans.xnb")
            : base(parentScreen, contentManager, panel, "Open_Sans.xnb") {
        }

        /// <summary>
        /// The setter stores the raw XML first, then FormatRssFromSyndicatedPlayer overwrites
        /// _TickerText with the formatted line.
        /// </summary>
        public override String TickerText {
            get { return _TickerText; }
            set {
                _TickerText = value;
                FormatRssFromSyndicatedPlayer();
            }
        }

        private void FormatRssFromSyndicatedPlayer() {
            try {
                var rssReader = new RssReader();
                var xmlDoc = new XmlDocument();
                // With a null resolver, external resources that the feed references are not
                // fetched while loading.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(_TickerText);
                var rss = rssReader.Retrieve(xmlDoc);
                var text = new StringBuilder();
                text.Append(rss.Title);
                if (ShowPublicationDateRss) {
                    var cxt = new BasicContext();
                    DateTime dateValue;
                    string syndicatedDate;
                    // The date is reformatted only when a format string is set and the date
                    // parses; otherwise the feed's PubDate text is shown unchanged.
                    if (!string.IsNullOrEmpty(SyndicatedDateFormatRss) && DateTextConverter.TryParse(rss.PubDate, false, cxt, out dateValue)) {
                        syndicatedDate = dateValue.ToString(SyndicatedDateFormatRss);
                    }
                    else {
                        syndicatedDate = rss.PubDate;
                    }
                    text.Append(" ");
                    text.Append(syndicatedDate);
                }
                // A channel title "News" with dates off gives "News: " before the items; an empty
                // title and no date give no prefix at all.
                if (text.Length > 0) {
                    text.Append(": ");
                }
                for (var i = 0; i < rss.Items.Count; ++i) {
                    var item = rss.Items[i];
                    if (ShowTitleRss && item.Title != null) {
                        var title = System.Net.WebUtility.HtmlDecode(item.Title);
                        text.Append(title);
                    }
                    if (ShowDescriptionRss && item.Description != null) {
                        // Each tag is replaced by a space, so "<b>x</b>" becomes " x ".
                        var description = _stripHtmlRegex.Replace(item.Description, " ");
                        description = System.Net.WebUtility.HtmlDecode(description);
                        // The " - " joiner depends only on the flag, so an item with no title but
                        // with a description still starts with " - ".
                        if (ShowTitleRss)
                            text.Append(" - ");
                        text.Append(description);
                    }
                    // With three items, separators follow items 0 and 1 only.
                    if (i < rss.Items.Count - 1)
                        text.Append(Separator);
                }
                // Line breaks are removed rather than replaced, so words on either side of a break
                // run together.
                text.Replace("\r", string.Empty);
                text.Replace("\n", string.Empty);
                // A second decode over the whole text also reaches entities in the channel title
                // and date.
                _TickerText = System.Net.WebUtility.HtmlDecode(text.ToString());
                if (string.IsNullOrEmpty(_TickerText)){
                    StatusCode = 0;
                }
                else {
                    StatusCode = 1;
                }
                TextChanged();
            }
            catch (Exception ex) {
                // Any parse or format failure blanks the ticker and sets status 0, and TextChanged
                // is still raised.
                _Log.Error("Unable to format RSS ticker text", ex);
                _TickerText = string.Empty;
                StatusCode = 0;
                TextChanged();
            }
        }

        /// <summary>
        /// Returns 0 after loading an existing file and -1 otherwise. A missing file or a read
        /// error marks the component done. A read error also leaves the error message as
        /// unformatted ticker text.
        /// </summary>
        protected override Int32 ReadFile(String filename){
            Int32 retval = -1;
            try{
                if (System.IO.File.Exists(filename)){
                    TickerText = System.IO.File.ReadAllText(filename);
                    retval = 0;
                }
                else {
                    _Done = true;
                }
            }
            catch (Exception ex){
                var errormessage = String.Format("Unable to read text file: {0}", filename);
                _TickerText = errormessage;
                _Log.Error(errormessage, ex);
                _Done = true;
            }
            return retval;
        }

        /// <summary>
        /// The lazy pattern matches from each "&lt;" to the nearest "&gt;", not to the last one.
        /// </summary>
        private static Regex _stripHtmlRegex = new Regex(@"<.*?>", RegexOptions.Compiled);
    }
}
