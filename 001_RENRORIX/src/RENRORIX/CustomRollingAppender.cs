using log4net.Appender;
using RENRORIX.Contracts;

namespace RENRORIX
{
    /// <summary>
    /// Rolling file appender that raises an event after each size roll and each date roll.
    /// </summary>
    public class CustomRollingAppender : RollingFileAppender, ICustomRollingAppender
    {
        #region ICustomRollingAppender Members
        public IMCPSystemEvent LogRollOverSizeEvent { get; set; }
        public IMCPSystemEvent LogRollOverTimeEvent { get; set; }

        public int MaxAgeLimitDays
        {
            get { return MaxDateRollBackups; }
            set { MaxDateRollBackups = value; }
        }

        public CustomRollingAppender()
        {
            // A non-negative CountDirection gives newer backups higher numbers. Composite rolls on
            // both size and date.
            CountDirection = 1;
            RollingStyle = RollingMode.Composite;
            MaxDateRollBackups = 90;
            // The active file name also carries the date and sequence.
            StaticLogFileName = false;
        }

        public void RollFile()
        {
            // Forces a size-style roll, which also raises LogRollOverSizeEvent.
            RollOverSize();
        }
        protected override void RollOverSize()
        {
            base.RollOverSize();
            // Raised after the base roll, so handlers see the new file already in place.
            if (LogRollOverSizeEvent != null)
            {
                LogRollOverSizeEvent.TriggerEvent();
            }
        }

        protected override void RollOverTime(bool fileIsOpen)
        {
            base.RollOverTime(fileIsOpen);
            if (LogRollOverTimeEvent != null)
            {
                LogRollOverTimeEvent.TriggerEvent();
            }
        }
        public void DeleteOldFiles(int daysToKeep)
        {
            DeleteOutdatedFiles(daysToKeep);
        }

        #endregion

    }
}
