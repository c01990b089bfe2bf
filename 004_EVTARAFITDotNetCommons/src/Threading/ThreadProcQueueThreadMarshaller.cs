namespace EVTARA.FIT.DotNetCommons.Threading
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading;

    /// <summary>
    /// Runs the delegates it is given one after the other on its own named worker thread.
    /// </summary>
    public class ThreadProcQueueThreadMarshaller : IThreadMarshaller
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;

        public ThreadProcQueueThreadMarshaller(string name)
        {
            _thread = new Thread(() =>
            {
                foreach (Action action in _queue.GetConsumingEnumerable())
                {
                    action();
                }
            });
            _thread.Name = name;
            _thread.IsBackground = true;
            _thread.Start();
        }

        public bool IsInvokeRequired()
        {
            return Thread.CurrentThread != _thread;
        }

        public object Invoke(Delegate del, TimeSpan timeOut, params object[] args)
        {
            if (!IsInvokeRequired())
            {
                return del.DynamicInvoke(args);
            }

            object result = null;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                _queue.Add(() =>
                {
                    try { result = del.DynamicInvoke(args); }
                    catch (Exception ex) { error = ex; }
                    finally { done.Set(); }
                });
                if (!done.Wait(timeOut))
                {
                    throw new TimeoutException(_thread.Name + ": the call did not finish in " + timeOut);
                }
            }
            if (error != null)
            {
                throw error;
            }
            return result;
        }

        public object Invoke(Delegate del, params object[] args)
        {
            return Invoke(del, Timeout.InfiniteTimeSpan, args);
        }

        public void InvokeAsync(Delegate del, params object[] args)
        {
            _queue.Add(() => del.DynamicInvoke(args));
        }

        public void DelayInvoke(Action del, TimeSpan delay)
        {
            Timer timer = null;
            timer = new Timer(state => { timer.Dispose(); _queue.Add(del); }, null, delay, Timeout.InfiniteTimeSpan);
        }

        public void DispatcherBeginInvoke(Delegate del, params object[] args)
        {
            InvokeAsync(del, args);
        }
    }
}
