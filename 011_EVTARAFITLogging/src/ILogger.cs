/*
 * Declares the logging contract: seven severity levels from FineTrace up to Fatal, each with a
 * settable enabled flag, a plain-message method and a format-with-arguments method, plus exception
 * overloads for Warn, Error and Fatal; CreateChild returns a further ILogger.
 */
using System;

namespace EVTARA.FIT.Logging
{
    public interface ILogger
    {
        /// <summary>
        /// Implementations may tie the flags together: the log4net wrapper cascades them by
        /// severity, while NullLogger keeps each one independent.
        /// </summary>
        bool IsFineTraceEnabled { get; set; }
        void FineTrace(string message);
        void FineTrace(string format, params object[] args);

        bool IsTraceEnabled { get; set; }
        void Trace(string message);
        void Trace(string format, params object[] args);

        bool IsDebugEnabled { get; set; }
        void Debug(string message);
        void Debug(string format, params object[] args);

        bool IsInfoEnabled { get; set; }
        void Info(string message);
        void Info(string format, params object[] args);

        bool IsWarnEnabled { get; set; }
        void Warn(string message);
        void Warn(string format, params object[] args);
        void Warn(string message, Exception e);

        bool IsErrorEnabled { get; set; }
        void Error(string message);
        void Error(string format, params object[] args);
        void Error(string message, Exception e);

        bool IsFatalEnabled { get; set; }
        void Fatal(string message);
        void Fatal(string format, params object[] args);
        void Fatal(string message, Exception e);

        ILogger CreateChild();
    }
}
