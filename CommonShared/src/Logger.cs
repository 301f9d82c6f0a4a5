/*
 * Holds one log channel's layout, level, root folder, type and upload interval; SetLogger enforces
 * a minimum on the interval.
 */
using System;
using System.Xml.Serialization;

namespace CommonShared
{
    public class Logger
    {
        /// <summary>
        /// LoggerConfig compares these names against uppercased type strings, so they are kept in
        /// uppercase.
        /// </summary>
        public const string DEBUG = "DEBUG";
        public const string PROOF_OF_PLAY = "PROOFOFPLAY";
        public const string AUDIT = "AUDIT";
        public const string REPORTDATA = "REPORTDATA";

        #region Member Variables
        /// <summary>
        /// Five minutes, or 300000 ms; any smaller interval is raised to this value.
        /// </summary>
        [XmlIgnore]
        public static int MIN_LOG_UPLOAD_INTERVAL = (int) new TimeSpan(0, 5, 0).TotalMilliseconds;

        public string Layout;
        public string Level;
        public string LogRoot;
        public string LogType;
        public int LogUploadInterval;
        #endregion

        public Logger()
        {
            Layout = string.Empty;
            Level = string.Empty;
            LogRoot = string.Empty;
            LogType = string.Empty;
            // Defaults to 24 hours, or 86400000 ms.
            LogUploadInterval = (int)new TimeSpan(24, 0, 0).TotalMilliseconds;
        }

        public void SetLogger(string layout, string level, string logRoot, string logType)
        {
            // Reuses the current interval, which the full overload checks again against the
            // minimum.
            SetLogger(layout, level, logRoot, logType, LogUploadInterval);
        }

        public void SetLogger(string layout, string level, string logRoot, string logType, int loguploadinterval)
        {
            // For example, 60000 ms becomes 300000 ms; larger values are kept as given.
            if (loguploadinterval < MIN_LOG_UPLOAD_INTERVAL)
            {
                loguploadinterval = MIN_LOG_UPLOAD_INTERVAL;
            }
            Layout = layout;
            Level = level;
            LogRoot = logRoot;
            LogType = logType;
            LogUploadInterval = loguploadinterval;
        }
    }
}
