extern alias SystemConfigAndroid;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Common.Engine;
using CommonShared;
using log4net;
using log4net.Repository;
using Xunit;
using LogFileLoader = SystemConfigAndroid::SystemConfig.Logs.LogFileLoader;

namespace RENRORIX.Tests.SystemConfigAndroidTests
{
    // The logging configuration is built from SystemConfig, which keeps its paths in static fields.
    [Collection("SystemConfig")]
    public class LogFileLoaderTests : IDisposable
    {
        /// <summary>
        /// A fresh folder per test instance, so the log files of one test never show up in another.
        /// </summary>
        private readonly string _Root = Path.Combine(Path.GetTempPath(), "systemconfigandroidtests-" + Guid.NewGuid().ToString("N"));
        private readonly SystemConfig _Config;

        public LogFileLoaderTests()
        {
            Directory.CreateDirectory(_Root);
            // The player log's header (an INFO event) names the device, which needs the game's activity;
            // in the player it always exists, so the test makes it too rather than depend on test order.
            if (Microsoft.Xna.Framework.Game.Activity == null)
            {
                new Microsoft.Xna.Framework.AndroidGameActivity();
            }
            _Config = SystemConfig.Load(_Root, "SystemConfig.xml");
            // A new repository per instance, so the appenders built from LoggerConfiguration write
            // this test's files without sharing state with the default repository.
            ILoggerRepository repository = LogManager.CreateRepository(Guid.NewGuid().ToString("N"));
            var document = new XmlDocument();
            document.LoadXml(SystemConfig.LoggerConfiguration);
            log4net.Config.XmlConfigurator.Configure(repository, (XmlElement)document.SelectSingleNode("/configuration/log4net"));
            ILog log = LogManager.GetLogger(repository.Name, "DebugLog");
            // One FATAL, two ERROR and one WARN event. The counts asserted below depend on exactly
            // these.
            log.Fatal("stopped");
            log.Error("first failure");
            log.Warn("low space");
            log.Error("second failure");
            // Shutdown closes the appenders so the file is complete before the loader reads it.
            repository.Shutdown();
        }

        public void Dispose()
        {
            Directory.Delete(_Root, true);
        }

        private static List<LogReader_Debug.LogEntry> Load(LogFileLoader loader, DateTime date, FilterTypes filter)
        {
            var done = new ManualResetEventSlim();
            loader.OnLoadLogFileComplete = done.Set;
            loader.LoadLogEntries(date, filter);
            // The load completes asynchronously and reports through the callback. The wait bounds
            // a load that never ends.
            Assert.True(done.Wait(10000));
            return loader.GetFilteredEntries<LogReader_Debug.LogEntry>();
        }

        [Fact]
        public void TheDaysPlayerLogIsCountedAndFilteredByLevel()
        {
            var loader = new LogFileLoader(LogManager.GetLogger(typeof(LogFileLoaderTests)), _Config.FullDebugLogDirectory);

            // The Error filter keeps the two ERROR events but not the FATAL one.
            List<LogReader_Debug.LogEntry> errors = Load(loader, DateTime.Now, FilterTypes.Error);
            Assert.Equal(2, errors.Count);
            Assert.All(errors, e => Assert.Equal("ERROR", e.Level));
            // The header and the four messages.
            Assert.Equal(5, loader.GetAllEntriesCount());
            Assert.Equal(1, loader.GetWarningCount());
        }

        [Fact]
        public void ADayWithoutALogGivesNoEntries()
        {
            var loader = new LogFileLoader(LogManager.GetLogger(typeof(LogFileLoaderTests)), _Config.FullDebugLogDirectory);

            // The only log was written today, so a day three days back has no file.
            Assert.Empty(Load(loader, DateTime.Now.AddDays(-3), FilterTypes.All));
        }

        [Fact]
        public void APlayerLogCutOffInsideItsLastEventStillEndsTheLoad()
        {
            // The player stopped while it wrote the last event.
            string file = Directory.GetFiles(_Config.FullDebugLogDirectory, "PlayerLog*").Single();
            // An event cut off inside an attribute value. The test passes only if the completion
            // callback still fires within the wait.
            File.AppendAllText(file, "<log4j:event logger=\"DebugLog\" timestamp=\"1\" level=\"ERR");
            var loader = new LogFileLoader(LogManager.GetLogger(typeof(LogFileLoaderTests)), _Config.FullDebugLogDirectory);

            Load(loader, DateTime.Now, FilterTypes.All);
        }
    }
}
