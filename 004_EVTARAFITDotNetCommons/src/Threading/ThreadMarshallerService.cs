namespace EVTARA.FIT.DotNetCommons.Threading
{
    /// <summary>
    /// Hands out the marshaller that the shared objects (device hosts, reports, the container's
    /// auto resolver) use to run work off their callers' threads; an app hands it its UI thread's marshaller.
    /// </summary>
    public static class ThreadMarshallerService
    {
        private static IThreadMarshaller _threadMarshaller = new ThreadProcQueueThreadMarshaller("ThreadMarshallerService");

        public static IThreadMarshaller GetThreadMarshaller()
        {
            return _threadMarshaller;
        }

        public static void SetThreadMarshaller(IThreadMarshaller threadMarshaller)
        {
            _threadMarshaller = threadMarshaller;
        }
    }
}
