/*
 * Runs the download parsers and the text resolver against feed files copied next to the test
 * assembly, and against rows built in code. CSV, XML and RSS feeds go through a parser that the
 * factory picks from a data format. Each test then checks the resulting rows by field name. The
 * resolver tests wrap rows, a hand-set clock, or nothing at all in a live data container. They
 * check how markup, expressions and builtins are filled in, including when there is no current
 * row, no player context or no container.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ContentManager.DataModel;
using Xunit;
using ZalvaTro.Download.Parsers;

namespace RENRORIX.Tests.RENRORIXDownloadTests
{
    public class ParserTests
    {
        /// <summary>
        /// Sets a logger for the class only when none is set yet, so parser code that logs has
        /// somewhere to write.
        /// </summary>
        static ParserTests()
        {
            if (Logging.Logger == null)
                Logging.SetLogger(log4net.LogManager.GetLogger(typeof(ParserTests)));
        }

        /// <summary>
        /// Opens the named file under the output folder's RENRORIXDownloadTests/Data/Feeds
        /// directory and returns the rows that the factory's parser reads from it; the using block
        /// closes the stream once parsing returns.
        /// </summary>
        private static List<Event> Parse(DataFormat format, string file)
        {
            using (Stream stream = File.OpenRead(Path.Combine(AppContext.BaseDirectory, "RENRORIXDownloadTests", "Data", "Feeds", file)))
                return DataParserFactory.New(format, new BasicContext()).ParsedDataFromStream(stream);
        }

        [Fact]
        public void CsvRowsAreNamedByHeaderWithQuotesAndEmptyRowsHandled()
        {
            // The quote serves as both qualifier and escape, so a doubled quote inside a quoted
            // field reads as one quote, which the Note check below relies on.
            var rows = Parse(new CsvDataFormat { HasHeaderRow = true, Separator = ',', UseQualifier = true, Qualifier = '"', UseEscape = true, Escape = '"' }, "flights.csv");

            Assert.Equal(2, rows.Count);
            // The comma inside the quotes stays part of the field instead of splitting it.
            Assert.Equal("Paris, CDG", rows[0].Value("Destination"));
            Assert.Equal("Gate \"B\" closed", rows[0].Value("Note"));
            // A short record gets empty fields.
            Assert.Equal("Oslo", rows[1].Value("Destination"));
            Assert.Equal(string.Empty, rows[1].Value("Note"));
        }

        [Fact]
        public void CsvLineWithoutHeaderSplitsFields()
        {
            // Gives three fields: the quoted "b,c" keeps its comma, and the trailing separator
            // adds a final empty field.
            Assert.Equal(new[] { "a", "b,c", "" }, CsvDataParser.ParseCsvLine("a,\"b,c\","));
        }

        [Fact]
        public void XmlNodesBecomeRowsWithChildAndAttributeFields()
        {
            // Each node the path matches becomes one row, and its child elements and attributes
            // both become fields of that row.
            var rows = Parse(new XmlDataFormat("/rooms/room") { UseChildNodes = true, UseAttributes = true }, "rooms.xml");

            Assert.Equal(2, rows.Count);
            Assert.Equal("Gym", rows[1].Value("name"));
            Assert.Equal("3", rows[1].Value("floor"));
        }

        [Fact]
        public void MarkupExpressionRunsAppFunctionsOnTheCurrentRow()
        {
            var row = new Event();
            row.SetValue("qty", "4");
            var resolver = new RENRORIX.RENRORIXDownload.RENRORIXTextResolver(
                new ZalvaTro.Download.LiveDataContainer(new BasicContext()) { Event = row });

            // With qty set to 4, len('ab') is 2 and qty * 2 is 8, so the expression yields 10.
            // This shows that field names inside an expression are read from the container's
            // current row.
            Assert.Equal("Total 10", resolver.MarkupValue("Total {&exp:len('ab') + qty * 2}"));
        }

        [Fact]
        public void MarkupRowOffsetInAnExpressionAndATagAfterAUrlAreResolved()
        {
            var first = new Event();
            var second = new Event();
            second.SetValue("name", "Gym");
            var resolver = new RENRORIX.RENRORIXDownload.RENRORIXTextResolver(
                new ZalvaTro.Download.LiveDataContainer(new BasicContext()) { EventList = new List<Event> { first, second }, Event = second });

            Assert.Equal("Row 4", resolver.MarkupValue("Row {&exp:row(2)}"));
            // The url tag adds nothing to the output, yet the {name} tag after it still resolves
            // to the current row's "Gym", leaving only the space between them.
            Assert.Equal(" Gym", resolver.MarkupValue("{&url:http://127.0.0.1/map} {name}"));
        }

        [Fact]
        public void MapMarkerFieldWithoutACurrentRowIsEmpty()
        {
            var resolver = new RENRORIX.RENRORIXDownload.RENRORIXTextResolver(
                new ZalvaTro.Download.LiveDataContainer(new BasicContext()));

            // The container has no Event set, so the marker's field has no row to read and comes
            // back as an empty string.
            Assert.Equal(string.Empty, ZalvaTro.Download.LiveDataEvaluator.FieldDataValue(
                new ContentManager.DataModel.Wayfinding.MapMarkerData { FieldName = "name" }, resolver));
        }

        [Fact]
        public void RssItemsKeepTheirHtmlAndAStrippedDescription()
        {
            var rows = Parse(new RssDataFormat(), "news.rss");

            Assert.Equal(2, rows.Count);
            Assert.Equal("First", rows[0].Value("title"));
            // Trimmed because only the text is compared; the stripped description drops the bold
            // tag but keeps the word inside it.
            Assert.Equal("Opening today", rows[0].Value("description").Trim());
            // The description-html field keeps the original markup that the plain description
            // loses.
            Assert.Contains("<b>today</b>", rows[0].Value("description-html"));
        }

        [Fact]
        public void RssDescriptionWithEmojiEntitiesIsStillStripped()
        {
            var rows = Parse(new RssDataFormat(), "emoji.rss");

            Assert.Equal("Caf\u00e9 open", Assert.Single(rows).Value("description").Trim());
        }

        [Fact]
        public void MarkupDateFollowsThePlayersClock()
        {
            // A fixed clock handed to the context as its third argument; the test moves it forward
            // by one day below.
            var clock = new Clock { At = new DateTime(2024, 6, 3, 9, 0, 0) };
            var resolver = new RENRORIX.RENRORIXDownload.RENRORIXTextResolver(
                new ZalvaTro.Download.LiveDataContainer(new BasicContext(null, null, clock)));

            long monday = long.Parse(resolver.MarkupValue("{&exp:ToUnixTime('today')}"));
            clock.At = clock.At.AddDays(1);
            // Moving the context clock by one day must move 'today' by exactly 86400 seconds. That
            // shows the expression reads the player's clock rather than the machine's.
            Assert.Equal(monday + 86400, long.Parse(resolver.MarkupValue("{&exp:ToUnixTime('today')}")));
        }

        [Fact]
        public void DateBuiltinWithoutAPlayerContextFollowsTheMachinesClock()
        {
            var resolver = new RENRORIX.RENRORIXDownload.RENRORIXTextResolver(new ZalvaTro.Download.LiveDataContainer());

            DateTime tomorrow = DateTime.Now.AddDays(1);
            // The container has no context, so the builtin uses machine time. The check allows one
            // minute either side of now plus one day, to absorb the time between the two reads.
            Assert.InRange(DateTime.Parse(resolver.ResolveText(new DateBuiltin { Offset = TimeSpan.FromDays(1) })),
                tomorrow.AddMinutes(-1), tomorrow.AddMinutes(1));
        }

        [Fact]
        public void TotalRowsBuiltinWithoutALiveDataContainerIsZero()
        {
            var resolver = new RENRORIX.RENRORIXDownload.RENRORIXTextResolver(null);

            // A null container yields "0" rather than an exception.
            Assert.Equal("0", resolver.ResolveText(new TotalRowsBuiltin()));
        }

        /// <summary>
        /// A time source whose Now returns whatever At holds, so a test can set the time and move
        /// it by hand.
        /// </summary>
        private class Clock : ContentManager.Util.TimeSource
        {
            public DateTime At;

            public override DateTime Now
            {
                get { return At; }
            }
        }
    }
}
