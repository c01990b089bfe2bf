using System;

namespace EVTARA.FIT.DotNetCommons.Threading
{
    /// <summary>
    /// Common base of the <see cref="ThreadProcQueue{T}"/> queues; knows the queue whose thread is running.
    /// </summary>
    public abstract class ThreadProcQueue
    {
        [ThreadStatic]
        private static ThreadProcQueue _Current;

        /// <summary>
        /// Called from a queue's processing thread: processes, right now, the items queued behind the current one.
        /// Does nothing on any other thread.
        /// </summary>
        public static void ProcessRemainingItems()
        {
            var current = _Current;
            if (current != null)
            {
                current.ProcessRemaining();
            }
        }

        protected abstract void ProcessRemaining();

        protected void RunAsCurrent(Action threadProc)
        {
            _Current = this;
            try
            {
                threadProc();
            }
            finally
            {
                _Current = null;
            }
        }
    }
}
