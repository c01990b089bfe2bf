namespace EVTARA.FIT.DotNetCommons.Threading
{
    /// <summary>
    /// Hands out the marshaller that the shared objects (device hosts, reports, the container's
    /// auto resolver) use to run work off their callers' threads.
    /// </summary>
    public static class ThreadMarshallerService
    {
        private static readonly IThreadMarshaller _threadMarshaller = new ThreadProcQueueThreadMarshaller("ThreadMarshallerService");

        public static IThreadMarshaller GetThreadMarshaller()
        {
            return _threadMarshaller;
        }
    }
}
