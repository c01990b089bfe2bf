using System;
using System.Threading;

namespace EVTARA.FIT.DotNetCommons.Threading
{
    /// <summary>
    /// A handle a caller waits on while work it queued runs on another thread; the work sets it when done.
    /// </summary>
    public class PseudoWaitHandle
    {
        private readonly ManualResetEvent _done = new ManualResetEvent(false);

        public void Set()
        {
            _done.Set();
        }

        public bool WaitOne()
        {
            return _done.WaitOne();
        }

        public bool WaitOne(int timeoutMS)
        {
            return _done.WaitOne(timeoutMS);
        }

        /// <summary>
        /// Runs the action on a pool thread and waits for it, at most timeoutMS; an exception it throws is thrown here.
        /// Returns false when the time ran out first.
        /// </summary>
        public static bool RunAndWait(Action action, int timeoutMS = Timeout.Infinite)
        {
            var handle = new PseudoWaitHandle();
            Exception error = null;
            ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                handle.Set();
            });
            bool done = handle.WaitOne(timeoutMS);
            if (error != null)
            {
                throw new System.Reflection.TargetInvocationException(error);
            }
            return done;
        }
    }
}
