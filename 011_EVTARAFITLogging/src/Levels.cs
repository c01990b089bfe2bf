/*
 * Holds shared ILevel instances, each wrapping a log4net level. FineTrace wraps log4net's Finest
 * level rather than a level of the same name.
 */
namespace EVTARA.FIT.Logging
{
    public static class Levels
    {
        /// <summary>
        /// These are created once, when the class is initialized, so each field always returns the
        /// same instance.
        /// </summary>
        public static readonly ILevel FineTrace = new LevelWrapper(log4net.Core.Level.Finest);
        public static readonly ILevel Trace = new LevelWrapper(log4net.Core.Level.Trace);
        public static readonly ILevel Debug = new LevelWrapper(log4net.Core.Level.Debug);
        public static readonly ILevel Info = new LevelWrapper(log4net.Core.Level.Info);
        public static readonly ILevel Warn = new LevelWrapper(log4net.Core.Level.Warn);
        public static readonly ILevel Error = new LevelWrapper(log4net.Core.Level.Error);
        public static readonly ILevel Fatal = new LevelWrapper(log4net.Core.Level.Fatal);
    }
}
