using System;
using System.IO;
using log4net.Layout;
using Xunit;

namespace RENRORIX.Tests.RENRORIXTests
{
    public class LogCleanupTests
    {
        /// <summary>
        /// The size check of GameMain's log cleanup asks each rolling appender to delete its files
        /// older than the age limit.
        /// </summary>
        [Fact]
        public void LogCleanupDeletesOnlyFilesPastTheirAge()
        {
            // A fresh folder per run, so files from other runs never count.
            string folder = Path.Combine(Path.GetTempPath(), "log-cleanup-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // With this pattern, rolled files are named PlayerLog plus the date, .log and an
            // index.
            var appender = new CustomRollingAppender { File = Path.Combine(folder, "PlayerLog"), DatePattern = "yyyyMMdd'.log'", Layout = new PatternLayout("%message") };
            try
            {
                appender.ActivateOptions();
                string old = Path.Combine(folder, "PlayerLog20200101.log.0");
                string recent = Path.Combine(folder, "PlayerLog20200102.log.0");
                string other = Path.Combine(folder, "Plays20200101.log.0");
                foreach (string file in new[] { old, recent, other })
                {
                    File.WriteAllText(file, "x");
                    // The recent file is 2 days old; the other two are 10 days old.
                    File.SetLastWriteTime(file, DateTime.Now.AddDays(file == recent ? -2 : -10));
                }

                // With a 5-day limit only the 10-day-old PlayerLog file is deleted; the Plays file
                // is kept despite its age, and so is the active file.
                appender.DeleteOldFiles(5);

                Assert.False(File.Exists(old));
                Assert.True(File.Exists(recent));
                Assert.True(File.Exists(other));
                Assert.True(File.Exists(appender.File));
            }
            finally
            {
                // Closed first so its open file does not block deleting the folder.
                appender.Close();
                Directory.Delete(folder, true);
            }
        }
    }
}
