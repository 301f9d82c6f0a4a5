// Stand-in for Easy.Logger's Log4NetService: hands out loggers of log4net's default repository.
using System;
using System.Reflection;
using log4net;
using log4net.Appender;
using log4net.Core;

namespace Easy.Logger
{
    public sealed class Log4NetService
    {
        private static readonly Assembly RepositoryAssembly = typeof(Log4NetService).Assembly;

        public static Log4NetService Instance { get; } = new Log4NetService();

        private Log4NetService() { }

        /// <summary>
        /// Returns the named logger, or null when the repository has no logger of that name.
        /// </summary>
        public ILogger GetLogger(string name)
        {
            ILog log = LogManager.Exists(RepositoryAssembly, name);
            return log == null ? null : new Log4NetLogger(log.Logger);
        }

        public ILogger GetLogger(Type type)
        {
            return new Log4NetLogger(LogManager.GetLogger(RepositoryAssembly, type).Logger);
        }

        private sealed class Log4NetLogger : LogImpl, ILogger
        {
            public Log4NetLogger(log4net.Core.ILogger logger) : base(logger) { }

            public IAppender[] GetAppenders()
            {
                return Logger.Repository.GetAppenders();
            }
        }
    }
}
