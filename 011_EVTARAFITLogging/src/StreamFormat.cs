namespace EVTARA.FIT.Logging
{
    public enum StreamFormat
    {
        PlainText,
        JDSUQTW,        //Q1 plain hex timestamp instead of date string
        Binary          //Binary serialized log4net.Core.LoggingEvent
    }
}
