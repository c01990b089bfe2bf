/*
 * Implements ILogger with methods that discard every message, for callers that need a logger but
 * want no output. The enabled flags are plain stored booleans that start false, and setting one
 * leaves the others unchanged, unlike the cascading flags of the log4net wrapper.
 */
using System;

namespace EVTARA.FIT.Logging
{
    public class NullLogger : ILogger
    {
        #region ILogger Members

        /// <summary>
        /// Because these start false, a caller guarding costly message building with an enabled
        /// check skips that work here.
        /// </summary>
        public bool IsFineTraceEnabled { get; set; }
        public void FineTrace(string message) { }
        public void FineTrace(string format, params object[] args) { }

        public bool IsTraceEnabled { get; set; }
        public void Trace(string message) { }
        public void Trace(string format, params object[] args) { }
        
        public bool IsDebugEnabled { get; set; }
        public void Debug(string message) { }
        public void Debug(string format, params object[] args) { }
        
        public bool IsInfoEnabled { get; set; }
        public void Info(string message) { }
        public void Info(string format, params object[] args) { }
        
        public bool IsWarnEnabled { get; set; }
        public void Warn(string message) { }
        public void Warn(string format, params object[] args) { }
        
        public bool IsErrorEnabled { get; set; }
        public void Error(string message) { }
        public void Error(string format, params object[] args) { }
        
        public bool IsFatalEnabled { get; set; }
        public void Fatal(string message) { }
        public void Fatal(string format, params object[] args) { }

        /// <summary>
        /// The child is a fresh instance, so flags set on this logger are not carried over and all
        /// of its flags start false.
        /// </summary>
        public ILogger CreateChild()
        {
            return new NullLogger();
        }

        public void Warn(string message, Exception e) { }
        public void Error(string message, Exception e) { }
        public void Fatal(string message, Exception e) { }

        #endregion
    }
}
