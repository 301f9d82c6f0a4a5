using System;
using System.IO;
using log4net.Appender;
using RENRORIX.Contracts;

namespace RENRORIX
{
    /// <summary>
    /// Rolling file appender that raises an event after each size roll and each date roll.
    /// </summary>
    public class CustomRollingAppender : RollingFileAppender, ICustomRollingAppender
    {
        // The file name configured, before the date and sequence are added to it.
        private string _BaseFileName;
        private int _MaxAgeLimitDays = 90;

        #region ICustomRollingAppender Members
        public IMCPSystemEvent LogRollOverSizeEvent { get; set; }
        public IMCPSystemEvent LogRollOverTimeEvent { get; set; }

        public int MaxAgeLimitDays
        {
            get { return _MaxAgeLimitDays; }
            set { _MaxAgeLimitDays = value; }
        }

        public CustomRollingAppender()
        {
            // A non-negative CountDirection gives newer backups higher numbers. Composite rolls on
            // both size and date.
            CountDirection = 1;
            RollingStyle = RollingMode.Composite;
            // The active file name also carries the date and sequence.
            StaticLogFileName = false;
        }

        public override void ActivateOptions()
        {
            _BaseFileName = File;
            base.ActivateOptions();
        }

        public void RollFile()
        {
            // Forces a size-style roll, which also raises LogRollOverSizeEvent.
            lock (LockObj)
            {
                RollOverSize();
            }
            if (LogRollOverSizeEvent != null)
            {
                LogRollOverSizeEvent.TriggerEvent();
            }
        }

        /// <summary>
        /// The base class rolls here when the size or the date calls for it. A size roll moves the
        /// sequence number on, a date roll starts it again, which tells the two apart. Events are
        /// raised after the base roll, so handlers see the new file already in place.
        /// </summary>
        protected override void AdjustFileBeforeAppend()
        {
            string fileBefore = File;
            int backupsBefore = CurrentSizeRollBackups;
            base.AdjustFileBeforeAppend();
            if (string.Equals(fileBefore, File, StringComparison.Ordinal))
            {
                return;
            }

            if (CurrentSizeRollBackups > backupsBefore)
            {
                if (LogRollOverSizeEvent != null)
                {
                    LogRollOverSizeEvent.TriggerEvent();
                }
            }
            else
            {
                DeleteOldFiles(_MaxAgeLimitDays);
                if (LogRollOverTimeEvent != null)
                {
                    LogRollOverTimeEvent.TriggerEvent();
                }
            }
        }

        /// <summary>
        /// Deletes this appender's files (the configured name followed by date and sequence) last
        /// written more than daysToKeep days ago. The open file is kept.
        /// </summary>
        public void DeleteOldFiles(int daysToKeep)
        {
            string baseFileName = string.IsNullOrEmpty(_BaseFileName) ? File : _BaseFileName;
            if (string.IsNullOrEmpty(baseFileName) || daysToKeep < 0)
            {
                return;
            }

            string folder = Path.GetDirectoryName(Path.GetFullPath(baseFileName));
            if (!Directory.Exists(folder))
            {
                return;
            }

            DateTime oldest = DateTime.Now.AddDays(-daysToKeep);
            foreach (string fileName in Directory.GetFiles(folder, Path.GetFileName(baseFileName) + "*"))
            {
                if (string.Equals(Path.GetFullPath(fileName), Path.GetFullPath(File), StringComparison.Ordinal))
                {
                    continue;
                }
                if (System.IO.File.GetLastWriteTime(fileName) < oldest)
                {
                    DeleteFile(fileName);
                }
            }
        }

        #endregion

    }
}
