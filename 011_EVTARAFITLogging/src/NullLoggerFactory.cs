/*
 * Hands out a new NullLogger on every call, ignoring the type or name, so loggers obtained here
 * produce no output.
 */
namespace EVTARA.FIT.Logging
{
    /// <summary>
    /// STUB
    /// </summary>
    public class NullLoggerFactory : ILoggerFactory
    {
        #region ILoggerFactory Members

        public ILogger CreateLogger(System.Type type)
        {
            return new NullLogger();
        }

        public ILogger CreateLogger(string name)
        {
            return new NullLogger();
        }

        #endregion
    }
}
