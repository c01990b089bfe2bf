using System.Globalization;
using System.Threading;

namespace EVTARA.FIT.DotNetCommons.Threading
{
    /// <summary>
    /// The application's main (UI) thread, as the application sets it at start.
    /// </summary>
    public static class MainThread
    {
        private static Thread _thread;

        public static void Set(Thread thread)
        {
            _thread = thread;
        }

        /// <summary>
        /// The culture the user interface is shown in: the main thread's (this thread's while none is set).
        /// </summary>
        public static CultureInfo CurrentCulture
        {
            get { return (_thread ?? Thread.CurrentThread).CurrentCulture; }
        }
    }
}
