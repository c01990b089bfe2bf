/*
 * Adds an ElapsedTime property to each logging event passed to DoAppend, measured from process
 * start. It also sets IsFirstLoggingEvent on only the first event handled by any instance. Close
 * does nothing.
 */
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Repository;
using log4net.Repository.Hierarchy;
using log4net.Util;

namespace EVTARA.FIT.Logging
{
    public class CustomPropertiesAppender : IAppender
    {
        /// <summary>
        /// Static, so every instance shares it: once any instance has handled an event, later
        /// events never get the flag.
        /// </summary>
        private static bool _IsFirstLoggingEvent = true;

        public void Close()
        { }

        public void DoAppend(LoggingEvent loggingEvent)
        {
            if (_IsFirstLoggingEvent == true)
            {
                loggingEvent.Properties["IsFirstLoggingEvent"] = true;
                _IsFirstLoggingEvent = false;
            }

            loggingEvent.Properties["ElapsedTime"] = loggingEvent.TimeStamp - SystemInfo.ProcessStartTime;
        }

        public string Name { get; set; }
    }
}
