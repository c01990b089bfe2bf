/*
 * Writes an event's ElapsedTime property into a pattern layout. Adding the TimeSpan to
 * DateTime.MinValue lets DateTime format strings render it. Events without that property write
 * nothing.
 */
using System;
using System.IO;
using System.Linq;

using log4net;
using log4net.Layout.Pattern;
using log4net.Core;
using log4net.Util;
using System.Globalization;

namespace EVTARA.FIT.Logging
{
    public class ElapsedTimeConverter : PatternLayoutConverter
    {
        protected override void Convert(TextWriter writer, LoggingEvent loggingEvent)
        {
            if (loggingEvent.Properties.Contains("ElapsedTime"))
            {
                var ts = (TimeSpan)loggingEvent.Properties["ElapsedTime"];

                // For convenience, since TimeSpan doesn't provide built-in formatted strings
                var myDateTime = DateTime.MinValue + ts;

                // Option is the pattern's converter option. For example, 1h 2m 3s elapsed with
                // option HH:mm:ss prints 01:02:03. With no option, the default invariant date and
                // time form is written.
                if (!string.IsNullOrEmpty(Option))
                    writer.Write(myDateTime.ToString(Option, CultureInfo.InvariantCulture));
                else
                    writer.Write(myDateTime.ToString(CultureInfo.InvariantCulture));
            }
        }
    }
}
