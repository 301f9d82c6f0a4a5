using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

namespace Common.MonitorShared
{
    /// <summary>
    /// The sign monitor configuration file
    /// </summary>
    public interface ISignMonitorConfig
    {
    }
}

namespace SignMonitor
{
    public interface IMonitorConnectionPreset
    {
        string ServerAddress { get; }
    }

    /// <summary>
    /// A named server address and port the monitor can connect to
    /// </summary>
    public class MonitorConnectionPreset : IMonitorConnectionPreset
    {
        public string FriendlyName { get; set; } = string.Empty;
        public string ServerAddress { get; set; } = string.Empty;
        /// <summary>
        /// A preset read from the file without a port element keeps the default port.
        /// </summary>
        public string ServerPort { get; set; } = MonitorConfiguration.DefaultServerPort;
    }

    /// <summary>
    /// Settings of SignMonitorConfig.xml (root element SignMonitor)
    /// </summary>
    public class MonitorConfiguration
    {
        public const string DefaultServerAddress = "monitor01.defaultserver.example";
        public const string DefaultServerPort = "51645";
        // upload times are kept in the file as yyyyMMddHHmmss
        private const string TimeFormat = "yyyyMMddHHmmss";
        /// <summary>
        /// Both upload times keep this value until a readable time is read from the file.
        /// </summary>
        private static readonly DateTime NeverUploaded = new DateTime(1997, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public bool MonitoringEnabled { get; set; } = false;
        public string ServerAddress { get; set; } = DefaultServerAddress;
        public string ServerPort { get; set; } = DefaultServerPort;
        public string ClientSourcePort { get; set; } = "0";

        /// <summary>
        /// Left out of the file; the upload times reach the XML only through their text properties
        /// below.
        /// </summary>
        [XmlIgnore]
        public string PlatformType { get; set; }

        [XmlIgnore]
        public DateTime LastLogUploadTime { get; set; } = NeverUploaded;

        [XmlIgnore]
        public DateTime LastStatusUploadTime { get; set; } = NeverUploaded;

        /// <summary>
        /// The serializer reads and writes only these text forms, so every time loaded from the
        /// file goes through ParseTime.
        /// </summary>
        [XmlElement("LastLogUploadTime")]
        public string LastLogUploadTimeText
        {
            get { return LastLogUploadTime.ToString(TimeFormat, CultureInfo.InvariantCulture); }
            set { SetLLogUploadTime(value); }
        }

        [XmlElement("LastStatusUploadTime")]
        public string LastStatusUploadTimeText
        {
            get { return LastStatusUploadTime.ToString(TimeFormat, CultureInfo.InvariantCulture); }
            set { SetLastStatusTime(value); }
        }

        [XmlElement("MonitorConnectionPresets")]
        public List<MonitorConnectionPreset> ConnectionPresets { get; set; } = new List<MonitorConnectionPreset>();

        public void SetLLogUploadTime(string time)
        {
            LastLogUploadTime = ParseTime(time, LastLogUploadTime);
        }

        public void SetLastStatusTime(string time)
        {
            LastStatusUploadTime = ParseTime(time, LastStatusUploadTime);
        }

        /// <summary>
        /// The text is trimmed, taken as UTC and returned with Kind Utc. Null, blank or badly
        /// formed text returns current unchanged, so a bad value in the file never throws while the
        /// file is read.
        /// </summary>
        private static DateTime ParseTime(string time, DateTime current)
        {
            DateTime parsed;
            if (DateTime.TryParseExact(time?.Trim(), TimeFormat, CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out parsed))
            {
                return parsed;
            }
            return current;
        }
    }
}
