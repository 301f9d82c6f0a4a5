using System;
using System.IO;
using ContentManager.Util;
using Xunit;

namespace RENRORIX.Tests.ContentManagerUtilTests
{
    public class XmlFileTests
    {
        public class Settings
        {
            public string Name;
            public int Count;
        }

        [Fact]
        public void FailedSaveLeavesTheEarlierFileReadable()
        {
            // A logger is set in each test, since either may run first.
            Logging.SetLogger(log4net.LogManager.GetLogger(typeof(XmlFileTests)));
            string dir = Path.Combine(Path.GetTempPath(), "contentmanagerutiltests-" + Guid.NewGuid().ToString("N"));
            string path = Path.Combine(dir, "settings.xml");
            try
            {
                var serializer = new XmlSerializer<Settings>();
                // The directory was never created, so ToFile creates it.
                serializer.ToFile(new Settings { Name = "lobby", Count = 3 }, path);

                // A control character cannot be written as XML, so this save fails.
                Assert.ThrowsAny<Exception>(() => serializer.ToFile(new Settings { Name = "lob\u0001by", Count = 4 }, path));

                // The first content survives the failed save, so the target is not truncated
                // before a write succeeds.
                Settings read = serializer.FromFile(path);
                Assert.Equal("lobby", read.Name);
                Assert.Equal(3, read.Count);
            }
            finally
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void UnreadableFileIsRestoredFromItsBackup()
        {
            Logging.SetLogger(log4net.LogManager.GetLogger(typeof(XmlFileTests)));
            string dir = Path.Combine(Path.GetTempPath(), "contentmanagerutiltests-" + Guid.NewGuid().ToString("N"));
            string path = Path.Combine(dir, "settings.xml");
            string backup = Path.Combine(dir, "backup", "settings.xml");
            try
            {
                var serializer = new XmlSerializer<Settings>();
                // The backup goes into a subfolder that does not exist yet.
                serializer.ToFile(new Settings { Name = "lobby", Count = 3 }, path, backup);
                // Truncated XML makes the main file unreadable.
                File.WriteAllText(path, "<Settings><Name>lob");

                Settings read = serializer.FromFile(path, backup);

                Assert.Equal("lobby", read.Name);
                Assert.Equal(3, read.Count);
                // Loading from the backup also rewrites the main file with the backup's text.
                Assert.Equal(File.ReadAllText(backup), File.ReadAllText(path));
            }
            finally
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }
    }
}
