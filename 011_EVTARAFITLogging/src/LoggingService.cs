/*
 * Resolves the logger factory on every GetLogger call. It asks the CommonServiceLocator container
 * for an ILoggerFactory, and falls back to a Log4NetLoggerFactory when no locator is set, the
 * lookup throws, or it yields null. The fallback is created on first need and reused afterwards.
 */
using System;
using CommonServiceLocator;

namespace EVTARA.FIT.Logging
{
    public static class LoggingService
    {
        #region ILoggerFactory Members

        public static ILogger GetLogger(System.Type type)
        {
            return GetFactory().CreateLogger(type);
        }
        public static ILogger GetLogger(string name)
        {
            return GetFactory().CreateLogger(name);
        }

        private static ILoggerFactory GetFactory()
        {
            ILoggerFactory factory = null;

            try
            {
                // Reading Current can itself throw; the outer handlers catch
                // NullReferenceException and InvalidOperationException from it and fall through to
                // the default.
                if (ServiceLocator.Current != null)
                {
                    try
                    {
                        factory = ServiceLocator.Current.GetInstance<ILoggerFactory>();
                    }
                    catch (Exception ex)
                    {
                        // Any failure of the lookup is reported to the console with only the
                        // exception message and then treated like a missing registration.
                        Console.WriteLine("WARN: LoggingService - No IoC implementation of ILoggerFactory: " + ex.Message);
                    }
                }
            }
            catch (NullReferenceException)
            {
                //We're up a creek...
            }
            catch (InvalidOperationException)
            {
                //We're up a creek...
            }

            //Default to log4net
            if (factory == null)
            {
                if (_Log4NetFactory == null)
                    _Log4NetFactory = new Log4NetLoggerFactory();

                factory = _Log4NetFactory;
            }

            return factory;
        }

        private static Log4NetLoggerFactory _Log4NetFactory;
        #endregion
    }
}
