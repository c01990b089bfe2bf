using System;
using System.Threading;

namespace EVTARA.FIT.DotNetCommons.Threading
{
    /// <summary>
    /// Runs short pieces of work on a thread of the thread pool, away from the caller's (often the UI) thread.
    /// </summary>
    public static class ThreadPoolHelper
    {
        public static void Enqueue(Action action)
        {
            ThreadPool.QueueUserWorkItem(state => action());
        }
    }
}
