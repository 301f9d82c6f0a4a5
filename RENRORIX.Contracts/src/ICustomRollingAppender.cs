namespace RENRORIX.Contracts
{
    /// <summary>
    /// A rolling log appender that reports its rolls and removes old log files.
    /// </summary>
    public interface ICustomRollingAppender
    {
        /// Raised after the file rolls because it reached its size limit, or was rolled on request.
        IMCPSystemEvent LogRollOverSizeEvent { get; set; }

        /// Raised after the file rolls because the date changed.
        IMCPSystemEvent LogRollOverTimeEvent { get; set; }

        /// Log files older than this many days are removed when the date rolls.
        int MaxAgeLimitDays { get; set; }

        /// Closes the current file and starts the next one.
        void RollFile();

        /// Removes this appender's log files older than the given number of days.
        void DeleteOldFiles(int daysToKeep);
    }
}
