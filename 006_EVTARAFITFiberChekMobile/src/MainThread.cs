using System.Threading;

namespace EVTARA.FIT.FiberChek.Mobile
{
    /// <summary>
    /// The app's main (UI) thread, set once when the app is created.
    /// </summary>
    public static class MainThread
    {
        static Thread _thread;

        public static void Set(Thread thread)
        {
            _thread = thread;
        }

        public static bool IsCurrent
        {
            get { return Thread.CurrentThread == _thread; }
        }
    }
}
