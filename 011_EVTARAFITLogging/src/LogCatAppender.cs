using System;
using System.Text;
using Android.Util;
using log4net.Appender;
using log4net.Core;

namespace EVTARA.FIT.Logging
{
    public class LogCatAppender : AppenderSkeleton
    {
        private static bool _IsFirstLoggingEvent = true;

        public static bool IsEnabled
        {
            get { return LogCatAppender._IsEnabled; }
            set { LogCatAppender._IsEnabled = value; }
        }
        private static bool _IsEnabled = true;

        protected override void Append(LoggingEvent loggingEvent)
        {
            if (IsEnabled)
            {
                Log.Debug(this.Tag ?? "no-tag", this._RenderLoggingEvent(loggingEvent));
            }

            _IsFirstLoggingEvent = false;
        }

        public string Tag { get; set; }
        public bool UsePlainTextFormat { get; set; }

        private string _RenderLoggingEvent(LoggingEvent e)
        {
            if (UsePlainTextFormat)
            {
                return this.RenderLoggingEvent(e);
            }
            else
            {
                StringBuilder sb = new StringBuilder();

                // Qtrac Format
                //
                //   Q1  Timestamp         as DateTime.ToBinary() in hex
                //   Q2  Category          as faked by .Level
                //   Q3  Message           as .Message
                //
                // and the optional ones:
                //
                //   Q4  Why class         as .Location.ClassName
                //   Q5  Why function      as .Location.MethodName
                //   Q6  Why file          as .Location.FileName
                //   Q7  Why line          as .Location.LineNumber
                //   Q8  Exception         as .Exception
                //   Q9  App name          as .Logger
                //   Q10 Worker            as .Thread
                //
                sb.AppendFormat("0x{0:X}|", e.TimeStamp.ToBinary());
                sb.Append(e.Level.Name + "|");
                sb.Append("\"" + e.MessageObject + "\"|");

                if (e.LocationInformation != null)
                {
                    sb.Append("\"" + e.LocationInformation.ClassName + "\"|");
                    sb.Append(e.LocationInformation.MethodName + "|");
                    sb.Append(e.LocationInformation.FileName + "|");
                    sb.Append(e.LocationInformation.LineNumber + "|");
                }
                else
                {
                    sb.Append("||||");
                }

                if (e.ExceptionObject != null)
                {
                    sb.Append("\"" + e.ExceptionObject.ToString() + "\"|");
                }
                else
                {
                    sb.Append("|");
                }

                sb.Append(e.LoggerName + "|");
                sb.Append(e.ThreadName);

                //Indicate the first row of a log file...
                if (_IsFirstLoggingEvent)
                {
                    sb.Append("|IsFirstLoggingEvent");
                }

                //Remove line endings...
                return sb.ToString().Replace(Environment.NewLine, "\\u000D");
            }
        }
    }
}
