/*
 * Exposes a log4net Level through ILevel by passing its Value and Name straight through, so
 * ordering by Value matches log4net's.
 */
namespace EVTARA.FIT.Logging
{
    public class LevelWrapper : ILevel
    {
        private log4net.Core.Level _log4NetLevel;

        public LevelWrapper(log4net.Core.Level log4NetLevel)
        {
            _log4NetLevel = log4NetLevel;
        }

        public int Value
        {
            get { return _log4NetLevel.Value; }
        }

        public string Name
        {
            get { return _log4NetLevel.Name; }
        }
    }
}
