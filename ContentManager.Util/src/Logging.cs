using System;
using ContentManager.Util;
using log4net;

public static class Logging
{
    /// <summary>
    /// Stays true until a logger is set, so debug checks pass even when no logger exists.
    /// </summary>
    public static bool IsDebugEnabled = true;

    /// <summary>
    /// Internal logger.
    /// </summary>
    public static ILog Logger { get; private set; }
    public static void SetLogger(ILog log)
    {
        Logger = log;
        // A null logger is accepted but leaves IsDebugEnabled at its last value rather than
        // resetting it.
        if(Logger != null)
        {
            IsDebugEnabled = log.IsDebugEnabled;
        }
    }

    /// <summary>
    /// Used for optional/separate logging of user interaction summary information.
    /// </summary>
    public static ILog ReportDataLogger { get; private set; }

    /// <summary>
    /// Used for optional/separate logging of user interaction summary information.
    /// </summary>
    public static void SetReportDataLogger(ILog log)
    {
        ReportDataLogger = log;
    }

    /// <summary>
    /// Admin messages go out at Info level. Unlike Warn, this needs SetLogger to have been called
    /// with a non-null logger first.
    /// </summary>
    public static void LogAdmin(string message, Exception ex)
    {
        Logger.Info(message, ex);
    }

    public static void LogAdmin(string message)
    {
        LogAdmin(message, null);
    }

    public static void Warn(string message)
    {
        Logger?.Warn(message);
    }
}
