/*
 * Adapts a log4net logger to the ILogger contract and adds a FineTrace level mapped onto log4net's
 * Finest. Each logging method first checks the matching enabled flag. That flag is either an
 * override stored on this object or, when unset, log4net's own threshold for the level resolved by
 * ReloadLevels. Format overloads expand collection arguments to bracketed text, then hand a lazily
 * formatted message to the wrapped logger. The setters keep the overrides cascading: enabling a
 * level enables every more severe one, and disabling it disables every less severe one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using log4net.Core;
using log4net.Util;
using Level = log4net.Core.Level;
using LogImpl = log4net.Core.LogImpl;

namespace EVTARA.FIT.Logging
{
    public class Log4NetLogWrapper : LogImpl, ILogger
    {
        /// <summary>
        /// Passed to log4net as the stack boundary type, so location information names the code
        /// that called this wrapper rather than the wrapper's own methods.
        /// </summary>
        private static readonly Type ThisDeclaringType = typeof(Log4NetLogWrapper);

        public Log4NetLogWrapper(log4net.Core.ILogger logger)
            : base(logger)
        {
        }

        /// <summary>
        /// Levels resolved from the repository by name in ReloadLevels; the logging methods and
        /// SetLevel use these instead of the static log4net levels, so a level redefined in the
        /// repository is used.
        /// </summary>
        private Level m_levelFineTrace;
        private Level m_levelTrace;
        private Level m_levelDebug;
        private Level m_levelInfo;
        private Level m_levelWarn;
        private Level m_levelError;
        private Level m_levelFatal;

        /// <summary>
        /// log4net's LogImpl calls this from its constructor and again when the repository
        /// configuration changes, so these fields are filled before any logging call.
        /// LookupWithDefault returns the repository's level of that name, adding the built-in one
        /// when none is registered.
        /// </summary>
        protected override void ReloadLevels(log4net.Repository.ILoggerRepository repository)
        {
            base.ReloadLevels(repository);
            var map = repository.LevelMap;
            m_levelFineTrace = map.LookupWithDefault(Level.Finest);
            m_levelTrace = map.LookupWithDefault(Level.Trace);
            m_levelDebug = map.LookupWithDefault(Level.Debug);
            m_levelInfo = map.LookupWithDefault(Level.Info);
            m_levelWarn = map.LookupWithDefault(Level.Warn);
            m_levelError = map.LookupWithDefault(Level.Error);
            m_levelFatal = map.LookupWithDefault(Level.Fatal);
        }

        public void FineTrace(string message)
        {
            // The check goes through the interface property, so a stored override takes precedence
            // over log4net's configured threshold.
            if (((ILogger)this).IsFineTraceEnabled)
            {
                base.Logger.Log(ThisDeclaringType, m_levelFineTrace, message, null);
            }
        }
        public void FineTrace(string format, params object[] args)
        {
            if (((ILogger) this).IsFineTraceEnabled)
            {
                // SystemStringFormat keeps the format and arguments and runs string.Format with
                // the invariant culture only when log4net renders the message, so output does not
                // vary with device locale; RenderEnumerables, by contrast, runs immediately.
                base.Logger.Log(ThisDeclaringType, m_levelFineTrace, new SystemStringFormat(CultureInfo.InvariantCulture, format, RenderEnumerables(args)), null);
            }
        }

        public void Trace(string message)
        {
            if (((ILogger)this).IsTraceEnabled)
            {
                // Unlike the other plain-message methods, this builds the LoggingEvent itself from
                // the wrapped logger's repository and name, with the same stack boundary type so
                // location is resolved the same way.
                base.Logger.Log(new LoggingEvent(ThisDeclaringType, base.Logger.Repository, base.Logger.Name, m_levelTrace, message, null));
            }
        }
        public void Trace(string format, params object[] args)
        {
            if (((ILogger)this).IsTraceEnabled)
            {
                base.Logger.Log(ThisDeclaringType, m_levelTrace, new SystemStringFormat(CultureInfo.InvariantCulture, format, RenderEnumerables(args)), null);
            }
        }

        public void Debug(string message)
        {
            // For Debug, Info, Warn, Error and Fatal the cast matters: without it the name would
            // bind to LogImpl's own properties of the same name, which ignore the overrides stored
            // here.
            if (((ILogger)this).IsDebugEnabled)
            {
                base.Logger.Log(ThisDeclaringType, m_levelDebug, message, null);
            }
        }
        public void Debug(string format, params object[] args)
        {
            if (((ILogger)this).IsDebugEnabled)
            {
                base.Logger.Log(ThisDeclaringType, m_levelDebug, new SystemStringFormat(CultureInfo.InvariantCulture, format, RenderEnumerables(args)), null);
            }
        }

        public void Info(string message)
        {
            if (((ILogger)this).IsInfoEnabled)
            {
                base.Logger.Log(ThisDeclaringType, m_levelInfo, message, null);
            }
        }
        public void Info(string format, params object[] args)
        {
            if (((ILogger)this).IsInfoEnabled)
            {
                base.Logger.Log(ThisDeclaringType, m_levelInfo, new SystemStringFormat(CultureInfo.InvariantCulture, format, RenderEnumerables(args)), null);
            }
        }

        public void Warn(string message)
        {
            if (((ILogger)this).IsWarnEnabled)
            {
                base.Logger.Log(ThisDeclaringType, m_levelWarn, message, null);
            }
        }
        public void Warn(string format, params object[] args)
        {
            if (((ILogger)this).IsWarnEnabled)
            {
                base.Logger.Log(ThisDeclaringType, m_levelWarn, new SystemStringFormat(CultureInfo.InvariantCulture, format, RenderEnumerables(args)), null);
            }
        }
        public void Warn(string message, Exception e)
        {
            if (((ILogger)this).IsWarnEnabled)
            {
                base.Logger.Log(ThisDeclaringType, m_levelWarn, message, e);
            }
        }

        public void Error(string message)
        {
            if (((ILogger)this).IsErrorEnabled)
            {
                base.Logger.Log(ThisDeclaringType, m_levelError, message, null);
            }
        }
        public void Error(string format, params object[] args)
        {
            if (((ILogger)this).IsErrorEnabled)
            {
                base.Logger.Log(ThisDeclaringType, m_levelError, new SystemStringFormat(CultureInfo.InvariantCulture, format, RenderEnumerables(args)), null);
            }
        }
        public void Error(string message, Exception e)
        {
            if (((ILogger)this).IsErrorEnabled)
            {
                base.Logger.Log(ThisDeclaringType, m_levelError, message, e);
            }
        }

        public void Fatal(string message)
        {
            if (((ILogger)this).IsFatalEnabled)
            {
                base.Logger.Log(ThisDeclaringType, m_levelFatal, message, null);
            }
        }
        public void Fatal(string format, params object[] args)
        {
            if (((ILogger)this).IsFatalEnabled)
            {
                base.Logger.Log(ThisDeclaringType, m_levelFatal, new SystemStringFormat(CultureInfo.InvariantCulture, format, RenderEnumerables(args)), null);
            }
        }
        public void Fatal(string message, Exception e)
        {
            if (((ILogger)this).IsFatalEnabled)
            {
                base.Logger.Log(ThisDeclaringType, m_levelFatal, message, e);
            }
        }

        #region ILogger Members

        /// <summary>
        /// Per-level overrides: null defers to log4net's threshold for the mapped level, while true
        /// or false forces the answer. The wrapped log4net logger still checks its own threshold
        /// inside Log, so an override of true does not pass an event that threshold rejects.
        /// </summary>
        private bool? _isFineTraceEnabled;
        private bool? _isTraceEnabled;
        private bool? _isDebugEnabled;
        private bool? _isInfoEnabled;
        private bool? _isWarnEnabled;
        private bool? _isErrorEnabled;
        private bool? _isFatalEnabled;
        

        bool ILogger.IsFineTraceEnabled
        {
            // Example: with nothing set and log4net configured at Info, this returns false;
            // setting IsTraceEnabled = true leaves this field null, so it still falls back.
            get { return _isFineTraceEnabled ?? base.Logger.IsEnabledFor(m_levelFineTrace); }
            set
            {
                // Enabling sets this level and every more severe one, so the overrides never show
                // a level on while a higher one is off; disabling touches this level and those
                // below it, which for FineTrace is itself alone.
                if (value)
                {
                    _isFineTraceEnabled =
                    _isTraceEnabled =
                    _isDebugEnabled =
                    _isInfoEnabled =
                    _isWarnEnabled =
                    _isErrorEnabled =
                    _isFatalEnabled = true;
                }
                else
                {
                    _isFineTraceEnabled = false;
                }
            }
        }

        bool ILogger.IsTraceEnabled
        {
            get { return _isTraceEnabled ?? base.Logger.IsEnabledFor(m_levelTrace); }
            set
            {
                if (value)
                {
                    _isTraceEnabled =
                    _isDebugEnabled =
                    _isInfoEnabled =
                    _isWarnEnabled =
                    _isErrorEnabled =
                    _isFatalEnabled = true;
                }
                else
                {
                    _isFineTraceEnabled = false;
                    _isTraceEnabled = false;
                }
            }
        }

        bool ILogger.IsDebugEnabled
        {
            get { return _isDebugEnabled ?? base.Logger.IsEnabledFor(m_levelDebug); }
            set
            {
                if (value)
                {
                    _isDebugEnabled =
                    _isInfoEnabled =
                    _isWarnEnabled =
                    _isErrorEnabled =
                    _isFatalEnabled = true;
                }
                else
                {
                    _isFineTraceEnabled =
                    _isTraceEnabled = 
                    _isDebugEnabled = false;
                }
            }
        }

        bool ILogger.IsInfoEnabled
        {
            get { return _isInfoEnabled ?? base.Logger.IsEnabledFor(m_levelInfo); }
            set
            {
                if (value)
                {
                    _isInfoEnabled =
                    _isWarnEnabled =
                    _isErrorEnabled =
                    _isFatalEnabled = true;
                }
                else
                {
                    _isFineTraceEnabled =
                    _isTraceEnabled =
                    _isDebugEnabled =
                    _isInfoEnabled = false;
                }
            }
        }

        bool ILogger.IsWarnEnabled
        {
            get { return _isWarnEnabled ?? base.Logger.IsEnabledFor(m_levelWarn); }
            set
            {
                if (value)
                {
                    _isWarnEnabled =
                    _isErrorEnabled =
                    _isFatalEnabled = true;
                }
                else
                {
                    _isFineTraceEnabled =
                    _isTraceEnabled =
                    _isDebugEnabled =
                    _isInfoEnabled =
                    _isWarnEnabled = false;
                }
            }
        }

        bool ILogger.IsErrorEnabled
        {
            get { return _isErrorEnabled ?? base.Logger.IsEnabledFor(m_levelError); }
            set
            {
                if (value)
                {
                    _isErrorEnabled =
                    _isFatalEnabled = true;
                }
                else
                {
                    _isFineTraceEnabled =
                    _isTraceEnabled =
                    _isDebugEnabled =
                    _isInfoEnabled =
                    _isWarnEnabled =
                    _isErrorEnabled = false;
                }
            }
        }

        bool ILogger.IsFatalEnabled
        {
            get { return _isFatalEnabled ?? base.Logger.IsEnabledFor(m_levelFatal); }
            set
            {
                if (value)
                {
                    _isFatalEnabled = true;
                }
                else
                {
                    _isFineTraceEnabled =
                    _isTraceEnabled =
                    _isDebugEnabled =
                    _isInfoEnabled =
                    _isWarnEnabled =
                    _isErrorEnabled =
                    _isFatalEnabled = false;
                }
            }
        }

        /// <summary>
        /// The child wraps the same log4net logger but gets its own copies of the resolved levels
        /// and overrides. The object initializer runs after the base constructor, so these copies
        /// replace whatever the child's own ReloadLevels produced. Because bool? is a value type,
        /// later flag changes on either logger leave the other unchanged.
        /// </summary>
        public ILogger CreateChild()
        {
            return new Log4NetLogWrapper(base.Logger)
            {
                m_levelFineTrace = m_levelFineTrace,
                m_levelTrace = m_levelTrace,
                m_levelDebug = m_levelDebug,
                m_levelInfo = m_levelInfo,
                m_levelWarn = m_levelWarn,
                m_levelError = m_levelError,
                m_levelFatal = m_levelFatal,

                _isFineTraceEnabled = _isFineTraceEnabled,
                _isTraceEnabled = _isTraceEnabled,
                _isDebugEnabled = _isDebugEnabled,
                _isInfoEnabled = _isInfoEnabled,
                _isWarnEnabled = _isWarnEnabled,
                _isErrorEnabled = _isErrorEnabled,
                _isFatalEnabled = _isFatalEnabled
            };
        }

        #endregion

        /// <summary>
        /// Replaces every override with an explicit answer: all are cleared to false, then each
        /// level whose mapped Level is at least as severe as the given one is switched back on,
        /// using log4net's ordering by numeric value. Example: SetLevel(Level.Info) leaves
        /// FineTrace, Trace and Debug false and turns Info, Warn, Error and Fatal true.
        /// </summary>
        internal void SetLevel(Level level)
        {
            _isFineTraceEnabled =
            _isTraceEnabled =
            _isDebugEnabled =
            _isInfoEnabled =
            _isWarnEnabled =
            _isErrorEnabled =
            _isFatalEnabled = false;

            if (level <= m_levelFineTrace)
            {
                _isFineTraceEnabled = true;
            }
            if (level <= m_levelTrace)
            {
                _isTraceEnabled = true;
            }
            if (level <= m_levelDebug)
            {
                _isDebugEnabled = true;
            }
            if (level <= m_levelInfo)
            {
                _isInfoEnabled = true;
            }
            if (level <= m_levelWarn)
            {
                _isWarnEnabled = true;
            }
            if (level <= m_levelError)
            {
                _isErrorEnabled = true;
            }
            if (level <= m_levelFatal)
            {
                _isFatalEnabled = true;
            }
        }

        /// <summary>
        /// Rewrites the caller's own array in place, replacing each non-string collection argument
        /// with its bracketed text, and returns that same array. Example: { 3, new[] { 1, 2 }, "ab"
        /// } becomes { 3, "[1, 2]", "ab" }. Null elements fail the is check and pass through
        /// unchanged; args itself must not be null.
        /// </summary>
        private static object[] RenderEnumerables(object[] args)
        {
            for (int i = 0; i < args.Length; ++i)
            {
                // Strings are IEnumerable of char, so they are excluded to keep them from being
                // rendered as a list of characters.
                if (args[i] is IEnumerable && args[i].GetType() != typeof(string))
                {
                    args[i] = RenderEnumerable((IEnumerable)args[i]);
                }
            }
            return args;
        }

        /// <summary>
        /// Renders a collection as comma-separated items in brackets. Nested non-string collections
        /// recurse, Type items go through GenericFriendlyName, null items become &lt;null&gt;, and
        /// other items use ToString. Example: { 1, null, typeof(List&lt;int&gt;) } gives "[1,
        /// &lt;null&gt;, List&lt;Int32&gt;]", and an empty collection gives "[&lt;empty&gt;]".
        /// </summary>
        private static string RenderEnumerable(IEnumerable enumerable)
        {
            List<string> items = new List<string>();
            foreach (var item in enumerable)
            {
                string renderedItem = "<null>";
                if (item != null)
                {
                    if (item is IEnumerable && !(item is string))
                    {
                        renderedItem = RenderEnumerable((IEnumerable)item);
                    }
                    else if (item is Type)
                    {
                        renderedItem = GenericFriendlyName((Type)item);
                    }
                    else
                    {
                        renderedItem = item.ToString();
                    }
                }
                items.Add(renderedItem);
            }
            return (items.Count > 0)
                ? "[" + string.Join(", ", items.ToArray()) + "]"
                : "[<empty>]";
        }

        /// <summary>
        /// Converts a runtime type name into C#-like generic notation by dropping the backtick
        /// arity suffix and appending recursively rendered type arguments, without namespaces.
        /// Example: Dictionary&lt;string, List&lt;int&gt;&gt; has Name "Dictionary`2" and gives
        /// "Dictionary&lt;String, List&lt;Int32&gt;&gt;".
        /// </summary>
        internal static string GenericFriendlyName(Type t)
        {
            string friendlyName = t.Name;
            int iBacktick = friendlyName.LastIndexOf('`');
            // A name with no backtick gives index -1 and is kept whole.
            if (iBacktick > 0)
            {
                friendlyName = friendlyName.Substring(0, iBacktick);
            }
            Type[] typeParameters = t.GetGenericArguments();
            List<string> parameters = new List<string>();
            foreach (var typeParam in typeParameters)
            {
                parameters.Add(GenericFriendlyName(typeParam));
            }
            if (parameters.Count > 0)
            {
                friendlyName += "<" + string.Join(", ", parameters.ToArray()) + ">";
            }
            return friendlyName;
        }
    }
}
