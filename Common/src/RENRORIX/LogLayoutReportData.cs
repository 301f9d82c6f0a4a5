/*
 * log4net pattern layout with an empty header and footer, so files hold only formatted events.
 */
using log4net.Layout;

namespace RENRORIX
{
    class LogLayoutReportData : PatternLayout
    {
        public override string Header
        {
            get
            {
                return string.Empty;
            }
        }

        public override string Footer
        {
            get
            {
                return string.Empty;
            }
        }
    }
}
