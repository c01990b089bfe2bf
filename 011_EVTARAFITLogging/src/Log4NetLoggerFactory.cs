/*
 * Wraps log4net loggers behind ILogger and hands them out by name. The constructor indexes every
 * logger present in all repositories at that moment: names wrapped in braces become regex
 * patterns, the rest exact names. CreateLogger tries an exact name, then the matching regex
 * logger, then log4net's own logger for that name. The wrapper is cached under the requested name
 * through a weak reference, so it is reused only while something else still holds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using log4net;
using log4net.Core;
using log4net.Repository.Hierarchy;

namespace EVTARA.FIT.Logging
{
    public class Log4NetLoggerFactory : ILoggerFactory
    {
        private Dictionary<string, WeakReference> _loggers;
        private Dictionary<string, Logger> _configLoggers;
        private Dictionary<Regex, Level> _levelMap;
        private Dictionary<Regex, Logger> _regexLoggers;

        public Log4NetLoggerFactory()
        {
            _loggers = new Dictionary<string, WeakReference>();
            _configLoggers = new Dictionary<string, Logger>();
            _levelMap = new Dictionary<Regex, Level>();
            _regexLoggers = new Dictionary<Regex, Logger>();

            // Only names starting with an opening brace and ending with a closing one are treated
            // as patterns.
            Regex isRegex = new Regex("^{.*}$");
            foreach (var logger in LoggerManager.GetAllRepositories().SelectMany(rep => rep.GetCurrentLoggers()).Cast<Logger>())
            {
                if (isRegex.IsMatch(logger.Name))
                {
                    // Strips the two braces, so a logger named "{Net\..*}" yields the pattern
                    // "Net\..*".
                    string pattern = logger.Name.Substring(1, logger.Name.Length - 2);
                    _regexLoggers.Add(new Regex(pattern), logger);
                }
                else
                {
                    _configLoggers.Add(logger.Name, logger);
                }
            }
        }

        #region ILoggerFactory Members

        public ILogger CreateLogger(System.Type type)
        {
            // Type-based requests go through the same name lookup and cache as string requests.
            return CreateLogger(Log4NetLogWrapper.GenericFriendlyName(type));
        }

        public ILogger CreateLogger(string name)
        {
            log4net.Core.ILogger log4netLogger = null;

            //Standard logger configured in log4net.config
            if (_configLoggers.ContainsKey(name))
                log4netLogger = _configLoggers[name];

            //Regex nested child logger configured in log4net.config
            if (log4netLogger == null)
            {
                // When several patterns match, the logger with the lowest effective level (the
                // most verbose) wins.
                log4netLogger = (from kvp in _regexLoggers
                                 where kvp.Key.IsMatch(name)
                                 select kvp.Value).OrderBy(logger => logger.EffectiveLevel.Value).FirstOrDefault();
            }

            //Create new logger
            log4netLogger = log4netLogger ?? LogManager.GetLogger(name).Logger;
            // If a live wrapper is already cached under this name, it is returned and the logger
            // just resolved is ignored.
            return GetOrCreateLogger(name, log4netLogger);
        }

        private Log4NetLogWrapper GetOrCreateLogger(string name, log4net.Core.ILogger log4netLogger)
        {
            Log4NetLogWrapper logWrapper = null;

            //Attempt to get logger from local cache by name
            WeakReference weakRef = null;
            // A collected wrapper leaves a dead reference whose Target is null, which falls
            // through to creating a new one.
            if (_loggers.TryGetValue(name, out weakRef))
                logWrapper = (weakRef.Target as Log4NetLogWrapper);

            //Create new logger if one does not exist
            if (logWrapper == null)
            {
                logWrapper = new Log4NetLogWrapper(log4netLogger);

                //Add to cache
                _loggers[name] = new WeakReference(logWrapper);
            }

            return logWrapper;
        }

        private void TryConfigureLevel(Log4NetLogWrapper wrapper)
        {
            foreach (var rgx in _levelMap.Keys.Where(rgx => rgx.IsMatch(wrapper.Logger.Name)))
                wrapper.SetLevel(_levelMap[rgx]);
        }

        private void TrySetLevel(Log4NetLogWrapper wrapper, Level level)
        {
            string propName = string.Format("Is{0}Enabled", level.Name);
            PropertyInfo pi = typeof(ILogger).GetProperties().FirstOrDefault(p => p.Name.Equals(propName, StringComparison.InvariantCultureIgnoreCase));
            if (pi != null)
            {
                try
                {
                    pi.SetValue(wrapper, true, null);
                }
                catch { }
            }
        }

        #endregion
    }
}
