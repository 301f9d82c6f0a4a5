// Stand-in for Easy.Logger's logger interface: the log4net ILog surface plus the logger's appenders.
using log4net;
using log4net.Appender;

namespace Easy.Logger
{
    public interface ILogger : ILog
    {
        /// <summary>
        /// Every appender of the logger's repository, including those behind forwarding appenders.
        /// </summary>
        IAppender[] GetAppenders();
    }
}
