namespace EVTARA.FIT.DotNetCommons.Threading
{
    using System;

    /// <summary>
    /// Carries an exception caught on a worker thread over to the thread that rethrows it.
    /// </summary>
    public class ThreadException : Exception
    {
        public ThreadException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }
    }
}
