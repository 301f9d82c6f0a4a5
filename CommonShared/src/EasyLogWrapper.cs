/*
 * Adapts an Easy.Logger.ILogger so it can be passed where a log4net.ILog is expected. Every
 * member, from the Is*Enabled checks to each Debug, Info, Warn, Error and Fatal overload, forwards
 * its arguments unchanged to the wrapped logger and returns its result. The wrapper keeps no state
 * beyond that one reference, so level filtering, formatting and output all happen inside the
 * wrapped logger.
 */
using System;
using Easy.Logger;
using log4net.Core;
using log4net.Appender;
using log4net;


namespace CommonShared
{
    /// <summary>
    /// Allow calls to easy logger to pass to log4net
    /// </summary>
    public class EasyLogWrapper : log4net.ILog, ILoggerWrapper
    {
        /// <summary>
        /// Set once by the constructor and never replaced. Every member below dereferences it, so a
        /// null here shows up as a NullReferenceException on first use rather than at construction.
        /// </summary>
        private Easy.Logger.ILogger _ILogger;
        public EasyLogWrapper(Easy.Logger.ILogger ilogger)
        {
            _ILogger = ilogger;
        }
        #region ILog Members
        /// <summary>
        /// Returns whatever array the wrapped logger gives; no copy is made here.
        /// </summary>
        public log4net.Appender.IAppender[] GetAppenders() { return _ILogger.GetAppenders(); }
        /// <summary>
        /// The Is*Enabled properties report the wrapped logger's level state rather than any
        /// setting held here, so callers can test a level before building a message.
        /// </summary>
        public bool IsDebugEnabled { get { return _ILogger.IsDebugEnabled; } }

        public bool IsErrorEnabled { get { return _ILogger.IsErrorEnabled; } }

        public bool IsFatalEnabled { get { return _ILogger.IsFatalEnabled; } }

        public bool IsInfoEnabled { get { return _ILogger.IsInfoEnabled; } }

        public bool IsWarnEnabled { get { return _ILogger.IsWarnEnabled; } }

        /// <summary>
        /// Hands back the wrapped logger's log4net.Core.ILogger, giving callers access below the
        /// ILog layer.
        /// </summary>
        public log4net.Core.ILogger Logger { get { return _ILogger.Logger; } }

        public void Debug(object message) { _ILogger.Debug(message); }

        /// <summary>
        /// Exception overloads keep the exception as its own argument rather than folding it into
        /// the message; every level has the same pair.
        /// </summary>
        public void Debug(object message, Exception exception) { _ILogger.Debug(message, exception); }

        public void DebugFormat(string format, object arg0) { _ILogger.DebugFormat(format, arg0); }

        /// <summary>
        /// The params overload receives the argument array itself, so passing it straight on keeps
        /// the same count and order for the {0}, {1} placeholders.
        /// </summary>
        public void DebugFormat(string format, params object[] args) { _ILogger.DebugFormat(format, args); }

        /// <summary>
        /// The provider is passed through unchanged, so the caller chooses the culture used to
        /// format the arguments.
        /// </summary>
        public void DebugFormat(IFormatProvider provider, string format, params object[] args) { _ILogger.DebugFormat(provider, format, args); }

        public void DebugFormat(string format, object arg0, object arg1) { _ILogger.DebugFormat(format, arg0, arg1); }

        public void DebugFormat(string format, object arg0, object arg1, object arg2) { _ILogger.DebugFormat(format, arg0, arg1, arg2); }

        public void Error(object message) { _ILogger.Error(message); }

        public void Error(object message, Exception exception) { _ILogger.Error(message, exception); }

        public void ErrorFormat(string format, object arg0) { _ILogger.ErrorFormat(format, arg0); }

        public void ErrorFormat(string format, params object[] args) { _ILogger.ErrorFormat(format, args); }

        public void ErrorFormat(IFormatProvider provider, string format, params object[] args) { _ILogger.ErrorFormat(provider, format, args); }

        public void ErrorFormat(string format, object arg0, object arg1) { _ILogger.ErrorFormat(format, arg0, arg1); }

        public void ErrorFormat(string format, object arg0, object arg1, object arg2) { _ILogger.ErrorFormat(format, arg0, arg1, arg2); }

        public void Fatal(object message) { _ILogger.Fatal(message); }

        public void Fatal(object message, Exception exception) { _ILogger.Fatal(message, exception); }

        public void FatalFormat(string format, object arg0) { _ILogger.FatalFormat(format, arg0); }

        public void FatalFormat(string format, params object[] args) { _ILogger.FatalFormat(format, args); }

        public void FatalFormat(IFormatProvider provider, string format, params object[] args) { _ILogger.FatalFormat(provider, format, args); }

        public void FatalFormat(string format, object arg0, object arg1) { _ILogger.FatalFormat(format, arg0, arg1); }

        public void FatalFormat(string format, object arg0, object arg1, object arg2) { _ILogger.FatalFormat(format, arg0, arg1, arg2); }

        public void Info(object message) { _ILogger.Info(message); }

        public void Info(object message, Exception exception) { _ILogger.Info(message, exception); }

        public void InfoFormat(string format, object arg0) { _ILogger.InfoFormat(format, arg0); }

        public void InfoFormat(string format, params object[] args) { _ILogger.InfoFormat(format, args); }

        public void InfoFormat(IFormatProvider provider, string format, params object[] args) { _ILogger.InfoFormat(provider, format, args); }

        public void InfoFormat(string format, object arg0, object arg1) { _ILogger.InfoFormat(format, arg0, arg1); }

        public void InfoFormat(string format, object arg0, object arg1, object arg2) { _ILogger.InfoFormat(format, arg0, arg1, arg2); }

        public void Warn(object message) { _ILogger.Warn(message); }

        public void Warn(object message, Exception exception) { _ILogger.Warn(message, exception); }

        public void WarnFormat(string format, object arg0) { _ILogger.WarnFormat(format, arg0); }

        public void WarnFormat(string format, params object[] args) { _ILogger.WarnFormat(format, args); }

        public void WarnFormat(IFormatProvider provider, string format, params object[] args) { _ILogger.WarnFormat(provider, format, args); }

        public void WarnFormat(string format, object arg0, object arg1) { _ILogger.WarnFormat(format, arg0, arg1); }

        public void WarnFormat(string format, object arg0, object arg1, object arg2) { _ILogger.WarnFormat(format, arg0, arg1, arg2); }

        #endregion
    }
}
