using System;
using System.Reflection;
using System.Threading;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Lets a thread wait for work it handed to another thread: the worker calls Set when done, the waiter WaitOne.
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

        /// <summary>
        /// Runs the action on a thread of the thread pool and waits until it has finished; an exception it throws is
        /// thrown again on the waiting thread.
        /// </summary>
        public static void RunAndWait(Action action)
        {
            PseudoWaitHandle handle = new PseudoWaitHandle();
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
            handle.WaitOne();
            if (error != null)
                throw new TargetInvocationException(error);
        }
    }
}
