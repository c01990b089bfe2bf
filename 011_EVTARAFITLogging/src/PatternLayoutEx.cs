/*
 * Defines a log4net pattern layout that registers an extra etime converter, leaves exception text
 * for the appender to write, and defaults to one message per line.
 */
using log4net.Layout;

namespace EVTARA.FIT.Logging
{
    public class PatternLayoutEx : PatternLayout
    {
        public PatternLayoutEx(string pattern)
        {
            //Custom converters
            this.AddConverter("etime", typeof(ElapsedTimeConverter));

            //IgnoresException
            this.IgnoresException = true;

            //ConversionPattern
            if (pattern == null)
            {
                pattern = "%message%newline";
            }
            this.ConversionPattern = pattern;
            // Must follow setting ConversionPattern, since log4net parses the pattern here.
            this.ActivateOptions();
        }

        public PatternLayoutEx() : this("%message%newline")
        {
        }
    }
}
