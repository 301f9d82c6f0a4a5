using System;
using System.IO;
using System.Linq;
using AlvoNo;
using AlvoNo.LiveData;
using ContentManager.DataModel;
using RENRORIX.Contracts;
using RENRORIX.RENRORIXDownload;
using Xunit;
using ZalvaTro.Download;

namespace RENRORIX.Tests.AlvoNoAndroidTests
{
    /// <summary>
    /// Each test gets its own temp directory, deleted with its contents on Dispose.
    /// </summary>
    public class LiveDataTests : IDisposable
    {
        private readonly string _Root = Path.Combine(Path.GetTempPath(), "alvonoandroidtests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Runs once for the type and sets a logger only when none is set, so one set elsewhere is
        /// kept.
        /// </summary>
        static LiveDataTests()
        {
            if (Logging.Logger == null)
            {
                Logging.SetLogger(log4net.LogManager.GetLogger(typeof(LiveDataTests)));
            }
        }

        public LiveDataTests()
        {
            Directory.CreateDirectory(_Root);
        }

        public void Dispose()
        {
            Directory.Delete(_Root, true);
        }

        // As the collector builds its parser: a resolver over a fresh container, the data file's ticket,
        // the format and the layout.
        private static LiveDataParser Parser(string path, EventListLayout layout, DataFormat format = null)
        {
            // File storage with no update event.
            var ticket = new BaseAssetTicket(new AssetStorage(AssetStorageMedium.File) { Path = path }, null, path, false);
            var resolver = new RENRORIXTextResolver(new LiveDataContainer(new BasicContext()));
            // Without a format, the CSV's first line gives the field names.
            return new LiveDataParser(resolver, ticket, format ?? new CsvDataFormat { HasHeaderRow = true }, layout);
        }

        /// <summary>
        /// Writes the text, parses it with the given filter and sort, and returns one field of each
        /// row joined by commas.
        /// </summary>
        private string Rows(string name, string text, DataFormat format, string field, string filter = null, string sort = null)
        {
            string file = Path.Combine(_Root, name);
            File.WriteAllText(file, text);
            LiveDataParser parser = Parser(file, new TabularEventListLayout(), format);
            // As the collector passes a script's FILTER and SORT arguments to its reader.
            parser.SetFilter(LiveDataRetriever.FilterFromArgument(filter));
            parser.SetSort(LiveDataRetriever.SortRulesFromArgument(sort));
            parser.ProcessRecords(null, true);
            return string.Join(",", parser.EventList.Select(e => e.Value(field)));
        }

        [Fact]
        public void EachFormatsRowsComeInFileOrderAndFilterAndSortChangeThem()
        {
            // The rows are B/k2, A/k1, C/k2. "G=k2" keeps B and C in file order; "N-" sorts N
            // descending and "N" ascending.
            const string xml = "<F><R><N>B</N><G>k2</G></R><R><N>A</N><G>k1</G></R><R><N>C</N><G>k2</G></R></F>";
            var xmlFormat = new XmlDataFormat("//R");
            Assert.Equal("B,A,C", Rows("f.xml", xml, xmlFormat, "N"));
            Assert.Equal("B,C", Rows("f.xml", xml, xmlFormat, "N", filter: "G=k2"));
            Assert.Equal("C,B,A", Rows("f.xml", xml, xmlFormat, "N", sort: "N-"));
            Assert.Equal("A,B,C", Rows("f.xml", xml, xmlFormat, "N", sort: "N"));

            Assert.Equal("One,Two", Rows("f.rss", "<rss><channel><title>T</title><item><title>One</title></item>" +
                "<item><title>Two</title></item></channel></rss>", new RssDataFormat(), "title"));
            // SelectToken "rows" picks the array, and each object in it becomes a row.
            Assert.Equal("y,x", Rows("f.json", "{\"rows\":[{\"k\":\"y\"},{\"k\":\"x\"}]}",
                new JsonDataFormat { QueryType = JsonDataFormatQueryType.SelectToken, Query = "rows" }, "k"));
            Assert.Equal("q,p", Rows("f.csv", "k\nq\np\n", null, "k"));
        }

        [Fact]
        public void SortByLeadingNumberHoldsWhenOnlyOneValueEndsInANumber()
        {
            // "5 Room 3" ends in a number and "10 apples" does not, so their leading numbers decide.
            Assert.Equal("5 Room 3,10 apples", Rows("n.csv", "k\n5 Room 3\n10 apples\n", null, "k", sort: "k"));
            // The same rows in reverse file order give the same result, so the order comes from
            // the sort.
            Assert.Equal("5 Room 3,10 apples", Rows("n.csv", "k\n10 apples\n5 Room 3\n", null, "k", sort: "k"));
        }

        [Fact]
        public void CsvFileBecomesSortedDistinctRows()
        {
            string file = Path.Combine(_Root, "flights.csv");
            // Name B appears twice. With distinct names only B2 remains, not B7, and the
            // descending sort gives C3, B2, A1.
            File.WriteAllText(file, "Name,Gate\nB,2\nA,1\nB,7\nC,3\n");
            var layout = new TabularEventListLayout
            {
                SortRules = new[] { new EventListSortRule(EventListSortOrder.Descending, "Name") },
                DistinctFields = new[] { "Name" }
            };

            LiveDataParser parser = Parser(file, layout);
            Assert.True(parser.ProcessRecords(null, true));

            Assert.Equal(LiveDataParser.DataSuccess, parser.StatusCode);
            Assert.Equal(new[] { "C3", "B2", "A1" }, parser.EventList.Select(e => e.Value("Name") + e.Value("Gate")));
            // The same data again is no change.
            Assert.False(parser.ProcessRecords(null, true));
        }

        [Fact]
        public void MissingFileIsTheCollectorsEmptyStatus()
        {
            // A null layout is accepted when the file does not exist.
            LiveDataParser parser = Parser(Path.Combine(_Root, "none.csv"), null);
            parser.ProcessRecords(null, true);

            Assert.Empty(parser.EventList);
            Assert.Equal((int)LiveDataCollector.StatusCodes.Empty, parser.StatusCode);
        }

        [Fact]
        public void MalformedFeedLeavesTheLastGoodRows()
        {
            // As the collector replaces its reader when the file changes: the new reader gets the old rows.
            string file = Path.Combine(_Root, "f.xml");
            var format = new XmlDataFormat("//R");
            File.WriteAllText(file, "<F><R><N>A</N></R><R><N>B</N></R></F>");
            LiveDataParser good = Parser(file, new TabularEventListLayout(), format);
            good.ProcessRecords(null, true);

            // Cut off mid-tag, so the XML cannot be parsed.
            File.WriteAllText(file, "<F><R><N>C</N></R");
            LiveDataParser bad = Parser(file, new TabularEventListLayout(), format);
            // The old rows are handed over before processing, which is what survives the read
            // error.
            bad.SaveOldEventList(good.EventList);
            bad.ProcessRecords(null, true);

            Assert.Equal(LiveDataParser.DataReadError, bad.StatusCode);
            Assert.Equal("A,B", string.Join(",", bad.EventList.Select(e => e.Value("N"))));
        }

        [Fact]
        public void CursorHandsOutWindowsAndWraps()
        {
            // Five events, A to E, each with field N.
            var events = "ABCDE".Select(c => { var e = new Event(); e.SetValue("N", c.ToString()); return e; }).ToList();
            string Fetch(LiveDataCursor c) => string.Concat(c.Fetch().Select(e => e.Value("N")));

            // With FetchCount 2 the windows are AB, CD, then the short E. Eod is set only after
            // that last window.
            var cursor = new LiveDataCursor(new CursorProperties { FetchCount = 2 });
            cursor.SetData(events, 1);
            cursor.Reset();
            Assert.Equal("AB", Fetch(cursor));
            Assert.Equal("CD", Fetch(cursor));
            Assert.False(cursor.Eod);
            Assert.Equal("E", Fetch(cursor));
            Assert.True(cursor.Eod);

            // With wrapping and FetchCount 3, the second window takes D and E and continues with A
            // from the start.
            var wrapping = new LiveDataCursor(new CursorProperties { FetchCount = 3, CanWrap = true });
            wrapping.SetData(events, 1);
            wrapping.Reset();
            Assert.Equal("ABC", Fetch(wrapping));
            Assert.Equal("DEA", Fetch(wrapping));
            Assert.True(wrapping.Eod);

            // A negative count reads from the end: DE, then BC, then A. Each window keeps forward
            // order.
            var backwards = new LiveDataCursor(new CursorProperties { FetchCount = -2 });
            backwards.SetData(events, 1);
            backwards.Reset();
            Assert.Equal("DE", Fetch(backwards));
            Assert.Equal("BC", Fetch(backwards));
            Assert.Equal("A", Fetch(backwards));
            Assert.True(backwards.Eod);
        }
    }
}
