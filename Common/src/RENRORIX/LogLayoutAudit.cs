/*
 * log4net pattern layout that brackets each log file with a RENRORIX start element, holding the
 * local time, and an end marker.
 */
using log4net.Layout;

namespace RENRORIX
{
    class LogLayoutAudit : PatternLayout
    {
        public override string Header
        {
            get
            {
                // Read when the header is written, so the time is when the file gets its header.
                string dateTimeString = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                return string.Format("<RENRORIX AppState=\"Started\" DateTime=\"{0}\" />", dateTimeString);
            }
        }

        public override string Footer
        {
            get
            {
                return string.Format("<RENRORIX AppState=\"{0}\"/>", "End Of Line");
            }
        }
    }
}
