using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace EVTARA.FIT.DotNetCommons.Threading
{
    /// <summary>
    /// A worker thread that hands queued items, in order, to a processing method.
    /// When the method returns false the item stays at the head of the queue and is processed again
    /// (the method usually pauses the queue first).
    /// </summary>
    public class ThreadProcQueue<T> : ThreadProcQueue
    {
        private readonly Func<T, bool> _proc;
        private readonly LinkedList<T> _queue = new LinkedList<T>();
        private readonly object _lock = new object();
        private Thread _thread;
        private bool _busy;
        private int _lengthLimit = int.MaxValue;

        public ThreadProcQueue(Action<T> proc)
            : this(item => { proc(item); return true; })
        {
        }

        public ThreadProcQueue(Func<T, bool> proc)
        {
            if (proc == null)
                throw new ArgumentNullException("proc");

            _proc = proc;
            State = PauseableThreadState.NotStarted;
        }

        /// <summary>
        /// Occurs when the processing method throws. Unless a handler sets Handled, the exception is rethrown on the queue thread.
        /// </summary>
        public event EventHandler<ExceptionEventArgs> ExceptionThrown;

        public PauseableThreadState State { get; private set; }

        public bool Started
        {
            get { return _thread != null; }
        }

        /// <summary>
        /// Gets or sets the maximum number of waiting items; items enqueued beyond it are dropped.
        /// </summary>
        public int LengthLimit
        {
            get { return _lengthLimit; }
            set { _lengthLimit = value; }
        }

        public int Count
        {
            get { lock (_lock) return _queue.Count; }
        }

        public void Start()
        {
            lock (_lock)
            {
                if (_thread != null)
                    return;

                State = PauseableThreadState.Running;
                _thread = new Thread(() => RunAsCurrent(ThreadProc));
                _thread.IsBackground = true;
                _thread.Name = GetType().Name;
                _thread.Start();
            }
        }

        public void Enqueue(T item)
        {
            lock (_lock)
            {
                if (_queue.Count >= _lengthLimit)
                    return;

                _queue.AddLast(item);
                Monitor.PulseAll(_lock);
            }
        }

        public T[] GetUnprocessedItems()
        {
            lock (_lock)
            {
                return _queue.ToArray();
            }
        }

        public void Pause()
        {
            SetState(PauseableThreadState.Running, PauseableThreadState.Paused);
        }

        public void Resume()
        {
            SetState(PauseableThreadState.Paused, PauseableThreadState.Running);
        }

        /// <summary>
        /// Blocks until no item is waiting or being processed.
        /// </summary>
        /// <param name="timeout">Timeout in milliseconds, or -1 to wait indefinitely.</param>
        /// <returns>True if the queue is empty, false if the wait timed out.</returns>
        public bool WaitForQueueEmpty(int timeout)
        {
            int start = Environment.TickCount;
            lock (_lock)
            {
                while (_queue.Count > 0 || _busy)
                {
                    int wait = timeout;
                    if (timeout >= 0)
                    {
                        wait = timeout - (Environment.TickCount - start);
                        if (wait <= 0)
                            return false;
                    }
                    Monitor.Wait(_lock, wait);
                }
                return true;
            }
        }

        /// <summary>
        /// Stops the queue thread after the item in process; waiting items are not processed.
        /// </summary>
        public void Terminate()
        {
            Thread thread;
            lock (_lock)
            {
                thread = _thread;
                State = thread == null ? PauseableThreadState.Terminated : PauseableThreadState.Terminating;
                Monitor.PulseAll(_lock);
            }

            if (thread != null && thread != Thread.CurrentThread)
            {
                thread.Join();
            }
        }

        protected override void ProcessRemaining()
        {
            T item;
            while (TryDequeue(out item))
            {
                if (!Process(item))
                    break;
            }
        }

        private void ThreadProc()
        {
            while (true)
            {
                T item;
                lock (_lock)
                {
                    _busy = false;
                    Monitor.PulseAll(_lock);

                    while (State == PauseableThreadState.Paused || (State == PauseableThreadState.Running && _queue.Count == 0))
                    {
                        Monitor.Wait(_lock);
                    }

                    if (State != PauseableThreadState.Running)
                    {
                        State = PauseableThreadState.Terminated;
                        return;
                    }

                    item = _queue.First.Value;
                    _queue.RemoveFirst();
                    _busy = true;
                }

                Process(item);
            }
        }

        private bool TryDequeue(out T item)
        {
            lock (_lock)
            {
                item = default(T);
                if (_queue.Count == 0 || State != PauseableThreadState.Running)
                    return false;

                item = _queue.First.Value;
                _queue.RemoveFirst();
                return true;
            }
        }

        // Processes one item; an item the method did not finish goes back to the head of the queue.
        private bool Process(T item)
        {
            bool done = true;
            try
            {
                done = _proc(item);
            }
            catch (Exception ex)
            {
                var args = new ExceptionEventArgs(ex);
                var handler = ExceptionThrown;
                if (handler != null)
                    handler(this, args);
                if (!args.Handled)
                    throw;
            }

            if (!done)
            {
                lock (_lock)
                {
                    _queue.AddFirst(item);
                }
            }
            return done;
        }

        private void SetState(PauseableThreadState from, PauseableThreadState to)
        {
            lock (_lock)
            {
                if (State == from)
                {
                    State = to;
                    Monitor.PulseAll(_lock);
                }
            }
        }
    }
}
