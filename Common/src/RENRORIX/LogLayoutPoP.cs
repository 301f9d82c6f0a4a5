/*
 * log4net pattern layout that writes a RENRORIX start element with the local time as its header.
 * The footer is an end element stamped with the time it was written.
 */
using log4net.Layout;

namespace RENRORIX
{
    class LogLayoutPoP : PatternLayout
    {
        public override string Header
        {
            get
            {
                string dateTimeString = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                return string.Format("<RENRORIX AppState=\"Started\" DateTime=\"{0}\" />", dateTimeString);
            }
        }

        public override string Footer
        {
            get
            {
                // The When value is UTC, formatted by DateTime's default ToString for the current
                // culture.
                return string.Format("<RENRORIX AppState=\"{0}\" When=\"{1}\"/>", "End Of Line", System.DateTime.UtcNow);
            }
        }
    }
}
