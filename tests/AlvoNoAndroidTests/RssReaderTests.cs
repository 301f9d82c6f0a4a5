/*
 * Checks that RssReader turns an XmlDocument into an RssFeed for RSS 2.0, Atom and RDF layouts,
 * and gives an error for any other root. It also checks that RssHtmlMaker fills a page template
 * from such a feed. Each test builds its document from an inline string through Load, so no file
 * or network is involved.
 */
using System.Xml;
using AlvoNo.Rss;
using Xunit;

namespace RENRORIX.Tests.AlvoNoAndroidTests
{
    public class RssReaderTests
    {
        /// <summary>
        /// LoadXml throws on malformed text here, before the reader is reached, so every test input
        /// must be well-formed XML.
        /// </summary>
        private static XmlDocument Load(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }

        [Fact]
        public void RssFeedIsReadIntoItems()
        {
            // As the RSS ticker reads its feed file.
            RssFeed feed = new RssReader().Retrieve(Load(
                "<rss version=\"2.0\"><channel><title>News</title><pubDate>Mon, 01 Jan 2024 08:00:00 GMT</pubDate>" +
                "<item><title>First</title><description>&lt;b&gt;One&lt;/b&gt;</description></item>" +
                "<item><title>Second</title><guid>2</guid></item></channel></rss>"));

            Assert.Null(feed.ErrorMessage);
            Assert.Equal("News", feed.Title);
            Assert.Equal("Mon, 01 Jan 2024 08:00:00 GMT", feed.PubDate);
            Assert.Equal(new[] { "First", "Second" }, feed.Items.ConvertAll(i => i.Title));
            // The source holds escaped &lt;b&gt;, and it arrives as literal markup, so the reader
            // returns decoded inner text rather than the raw XML.
            Assert.Equal("<b>One</b>", feed.Items[0].Description);
            // An item with no description element yields null, not an empty string.
            Assert.Null(feed.Items[1].Description);
        }

        [Fact]
        public void AtomRdfAndOtherDocumentsAreTold()
        {
            RssFeed atom = new RssReader().Retrieve(Load(
                "<feed xmlns=\"http://www.w3.org/2005/Atom\"><title>A</title><updated>2024-01-01T00:00:00Z</updated>" +
                "<entry><title>E1</title><summary>S1</summary><link rel=\"alternate\" href=\"http://x/1\"/></entry></feed>"));
            Assert.Equal("A", atom.Title);
            Assert.Equal("2024-01-01T00:00:00Z", atom.PubDate);
            // Atom's summary maps to Description, and Assert.Single fails unless exactly one entry
            // was read.
            Assert.Equal("S1", Assert.Single(atom.Items).Description);
            Assert.Equal("http://x/1", atom.Items[0].Link);

            // RDF keeps its items beside the channel, not inside it.
            RssFeed rdf = new RssReader().Retrieve(Load(
                "<rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\" xmlns=\"http://purl.org/rss/1.0/\">" +
                "<channel><title>R</title></channel><item><title>I1</title></item><item><title>I2</title></item></rdf:RDF>"));
            Assert.Equal("R", rdf.Title);
            Assert.Equal(2, rdf.Items.Count);

            // A well-formed document whose root matches none of the three formats still returns a
            // feed, with ErrorMessage set and no items, instead of throwing.
            RssFeed other = new RssReader().Retrieve(Load("<html><body/></html>"));
            Assert.NotNull(other.ErrorMessage);
            Assert.Empty(other.Items);
        }

        [Fact]
        public void HtmlPageShowsTheFeedsTextAsText()
        {
            // The reader hands on entity text decoded, as in "Fish &amp; Chips" of a feed.
            RssFeed feed = new RssReader().Retrieve(Load(
                "<rss version=\"2.0\"><channel><title>Fish &amp; Chips</title>" +
                "<item><title>Open 9 &lt; 5</title><link>http://x/?a=1&amp;b=2</link></item></channel></rss>"));

            // The page template takes %Title% and %Items%, and the per-item template takes %Link%
            // and %Title%. The last argument closes each item. The expected string shows every
            // substituted value HTML-encoded again, including the ampersand inside the link's
            // query.
            string page = new RssHtmlMaker().GetHtmlContents(feed, "<h1>%Title%</h1>%Items%", "<a href=\"%Link%\">%Title%", "</a>");

            Assert.Equal("<h1>Fish &amp; Chips</h1><a href=\"http://x/?a=1&amp;b=2\">Open 9 &lt; 5</a>", page);
        }
    }
}
