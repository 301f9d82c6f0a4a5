using System;
using System.IO;
using System.Linq;
using System.Xml;
using Common.Engine;
using CommonShared;
using log4net;
using log4net.Repository;
using Xunit;

namespace RENRORIX.Tests.CommonTests
{
    // The logging configuration is built from SystemConfig, which keeps its paths in static fields.
    [Collection("SystemConfig")]
    public class LogReaderTests : IDisposable
    {
        private readonly string _Root = Path.Combine(Path.GetTempPath(), "commontests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Each test gets its own log4net repository, named by a new Guid, so its appenders and
        /// open files clash with no other test. Dispose shuts it down before deleting the folder.
        /// </summary>
        private readonly ILoggerRepository _Repository = LogManager.CreateRepository(Guid.NewGuid().ToString("N"));
        private readonly SystemConfig _Config;

        public LogReaderTests()
        {
            Directory.CreateDirectory(_Root);
            SystemConfig created = SystemConfig.Load(_Root, "SystemConfig.xml");
            // 2KB is small enough that 41 debug lines roll the file more than once.
            created.LogMaxSize = "2KB";
            created.Save();
            // Loaded again after saving, so the log directories and the size limit come from the
            // file.
            _Config = SystemConfig.Load(_Root, "SystemConfig.xml");

            // As the player starts its logging: the log4net section of the generated configuration,
            // with the project's appender and layouts named by type.
            var document = new XmlDocument();
            document.LoadXml(SystemConfig.LoggerConfiguration);
            // Referencing the type loads its assembly, so log4net can resolve the appender named
            // by type in the configuration.
            typeof(CustomRollingAppender).ToString();
            // Only the log4net element of the generated configuration is passed.
            log4net.Config.XmlConfigurator.Configure(_Repository, (XmlElement)document.SelectSingleNode("/configuration/log4net"));
        }

        public void Dispose()
        {
            _Repository.Shutdown();
            Directory.Delete(_Root, true);
        }

        [Fact]
        public void PlaysWrittenByTheWriterAreReadBack()
        {
            var writer = new LogWriter_ProofOfPlay(LogManager.GetLogger(_Repository.Name, "ProofOfPlayLogger"), LogManager.GetLogger(_Repository.Name, "DebugLog"));
            Guid content = Guid.NewGuid();
            Assert.True(writer.WriteItemStartLog(content.ToString(), "Menu.png", Guid.NewGuid().ToString(), Guid.NewGuid().ToString()));
            Assert.True(writer.WriteItemEndLog(content.ToString()));
            // Shutting down flushes and closes the appenders, so the reader sees complete files,
            // end markers included.
            _Repository.Shutdown();

            var reader = new LogReader_ProofOfPlay(_Config.FullProofOfPlayLogDirectory, LogManager.GetLogger(typeof(LogReaderTests)));
            // Day index 0 must have exactly one proof-of-play file.
            Assert.True(reader.DoesFileExist("Plays", DateTime.Now, 0, out int count));
            Assert.Equal(1, count);
            reader.LoadFile("Plays", DateTime.Now, 0);

            // The layout's start and end markers frame the two records.
            Assert.Equal(new[] { LogReader_ProofOfPlay.MessageTypes.EVENT_APPSTART, LogReader_ProofOfPlay.MessageTypes.PLAYLOGITEM,
                                 LogReader_ProofOfPlay.MessageTypes.PLAYLOGENDITEM, LogReader_ProofOfPlay.MessageTypes.EVENT_APPEND },
                         reader.Entries.Select(e => (LogReader_ProofOfPlay.MessageTypes)e.MessageType));
            // Index 1, right after the app start marker, is the start record.
            var start = Assert.IsType<LogReader_ProofOfPlay.PlayLogItem>(reader.Entries[1]);
            Assert.Equal(content, start.ContentId);
            Assert.Equal("Menu.png", start.ContentName);
        }

        [Fact]
        public void RolledDebugFilesAreFoundInOrderAndEntriesReloadFromTheirOffsets()
        {
            ILog log = LogManager.GetLogger(_Repository.Name, "DebugLog");
            // The non-ASCII text checks that reloading from stored offsets still decodes whole
            // characters.
            for (int i = 0; i < 40; i++)
            {
                log.Warn("message " + i + " Ünïcode");
            }
            log.Error("last");
            _Repository.Shutdown();

            var reader = new LogReader_Debug(_Config.FullDebugLogDirectory, LogManager.GetLogger(typeof(LogReaderTests)));
            Assert.True(reader.DoesFileExist(DateTime.Now, 0, out int count));
            Assert.True(count > 2, "the 2KB limit rolls the file");

            // The newest file is the last one, whatever order the directory lists them in.
            Assert.True(reader.OpenFile(DateTime.Now, count - 1));
            // LoadSegment reads a part of the file at a time and returns true once the end is
            // reached.
            while (!reader.LoadSegment())
            {
            }
            // Only "last" was logged at ERROR, so the newest file has one error.
            Assert.Equal(1, reader.ErrorCount);
            LogReader_Debug.LogEntry last = reader.Entries.Last(e => e.Level == "ERROR");
            LogReader_Debug.LogEntry before = reader.Entries.Last(e => e.Level == "WARN");
            reader.CloseFile();

            // The file is already closed; LoadEntry fills each entry's Message from its own
            // offset.
            reader.LoadEntry(last);
            reader.LoadEntry(before);
            Assert.Equal("last", last.Message);
            Assert.Equal("message 39 Ünïcode", before.Message);
        }
    }
}
