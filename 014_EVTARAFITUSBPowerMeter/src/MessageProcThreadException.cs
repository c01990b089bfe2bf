using System;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// An exception thrown on a device interface's message processing thread, rethrown on the main thread.
    /// </summary>
    public class MessageProcThreadException : Exception
    {
        /// <summary>
        /// innerException must not be null, because its Message is read here. The text repeats it
        /// so it shows without unwrapping.
        /// </summary>
        public MessageProcThreadException(Exception innerException)
            : base("An exception was thrown on a message processing thread: " + innerException.Message, innerException)
        {
        }
    }
}
