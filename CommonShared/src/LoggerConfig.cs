/*
 * Groups four Logger settings, one per channel type, and routes lookups and updates to the right
 * one by comparing the uppercased type name with the Logger constants. The constructor fills every
 * channel with defaults. XmlSerializer also runs that constructor, so values missing from the XML
 * keep these defaults.
 */
using System;
using System.Xml.Serialization;

namespace CommonShared
{
    [XmlRoot("LoggerConfig")]
    public class  LoggerConfig
    {
        #region Member Variables
        /// <summary>
        /// Only this field is renamed, so it serializes as a Logger element while the other three
        /// use their field names.
        /// </summary>
        [System.Xml.Serialization.XmlElement("Logger")]
        public Logger LoggerDebug;
        public Logger LoggerProofOfPlay;
        public Logger LoggerAudit;
        public Logger LoggerReportData;
        #endregion

        #region Convenience Methods
        /// <summary>
        /// logType must not be null, since ToUpper is called on it. "ProofOfPlay" uppercases to
        /// PROOFOFPLAY and matches. An unknown name returns false with a fresh default Logger that
        /// is not stored in this config.
        /// </summary>
        public bool GetLogger( string logType, out Logger log )
        {
            var retVal = false;
            if (String.Equals(logType.ToUpper(), Logger.DEBUG))
            {
                log = LoggerDebug;
                retVal = true;
            }
            else if (String.Equals(logType.ToUpper(), Logger.PROOF_OF_PLAY))
            {
                log = LoggerProofOfPlay;
                retVal = true;
            }
            else if (String.Equals(logType.ToUpper(), Logger.AUDIT))
            {
                log = LoggerAudit;
                retVal = true;
            }
            else if (String.Equals(logType.ToUpper(), Logger.REPORTDATA))
            {
                log = LoggerReportData;
                retVal = true;
            }
            else
            {
                log = new Logger();
                Console.WriteLine("Unknown Logger Type");
                retVal = false;
            }
            return retVal;
        }
        #endregion

        #region Constructors

        public LoggerConfig()
        {
            LoggerDebug = new Logger();
            // Each type string passed here uppercases to one of the Logger constants, so GetLogger
            // and SetLogger find these entries by the same names.
            LoggerDebug.SetLogger("RENRORIX.LogLayoutDebug", "Warn", "Logs", "Debug");
            LoggerProofOfPlay = new Logger();
            LoggerProofOfPlay.SetLogger("RENRORIX.LogLayoutPoP", "ALL", "Logs", "ProofOfPlay");
            LoggerAudit = new Logger();
            LoggerAudit.SetLogger("RENRORIX.LogLayoutAudit", "ALL", "Logs", "Audit");
            LoggerReportData = new Logger();
            LoggerReportData.SetLogger("RENRORIX.LogLayoutReportData", "ALL", "Logs", "ReportData");
        }
        #endregion

        #region Managment Methods

        /// <summary>
        /// Uses the four-argument Logger.SetLogger, so the channel's upload interval stays as it
        /// was. An unknown type changes nothing and only writes a message to the console.
        /// </summary>
        public void SetLogger(string layout, string level, string logRoot, string logType)
        {
            if (String.Equals(logType.ToUpper(), Logger.DEBUG))
            {
                LoggerDebug.SetLogger(layout, level, logRoot, logType);
            }
            else if (String.Equals(logType.ToUpper(), Logger.PROOF_OF_PLAY))
            {
                LoggerProofOfPlay.SetLogger(layout, level, logRoot, logType);
            }
            else if (String.Equals(logType.ToUpper(), Logger.AUDIT))
            {
                LoggerAudit.SetLogger(layout, level, logRoot, logType);
            }
            else if (String.Equals(logType.ToUpper(), Logger.REPORTDATA))
            {
                LoggerReportData.SetLogger(layout, level, logRoot, logType);
            }
            else
            {
                Console.WriteLine("Unknown Logger Type");
            }
        }

        #endregion
    }
}
