/*
 * Runs delegates one at a time on one background thread that drains a blocking queue, or through a
 * derived class's Post. Invoke runs the delegate at once when already on that thread; otherwise it
 * posts a wrapper and blocks until the wrapper finishes or the timeout passes, then rethrows what
 * it caught. InvokeAsync, DelayInvoke and DispatcherBeginInvoke only post.
 */
namespace EVTARA.FIT.DotNetCommons.Threading
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading;

    /// <summary>
    /// Runs the delegates it is given one after the other on its own named worker thread
    /// (or, in a derived class, on the thread its Post hands them to).
    /// </summary>
    public class ThreadProcQueueThreadMarshaller : IThreadMarshaller
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;
        private readonly string _name;

        /// <summary>
        /// Starts no thread, so _thread stays null and nothing drains _queue; work reaches whatever
        /// a derived class's Post hands it to.
        /// </summary>
        protected ThreadProcQueueThreadMarshaller()
        {
            _name = GetType().Name;
        }

        public ThreadProcQueueThreadMarshaller(string name)
        {
            _name = name;
            _thread = new Thread(() =>
            {
                // Blocks while the queue is empty and yields actions in the order added; the catch
                // keeps one throwing action from ending the loop.
                foreach (Action action in _queue.GetConsumingEnumerable())
                {
                    try { action(); }
                    catch (Exception) { }
                }
            });
            _thread.Name = name;
            _thread.IsBackground = true;
            _thread.Start();
        }

        public virtual bool IsInvokeRequired()
        {
            return Thread.CurrentThread != _thread;
        }

        public object Invoke(Delegate del, TimeSpan timeOut, params object[] args)
        {
            if (!IsInvokeRequired())
            {
                // Runs inline here, because posting from the worker thread and then waiting would
                // block that thread on an action queued behind its own.
                return del.DynamicInvoke(args);
            }

            object result = null;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { result = del.DynamicInvoke(args); }
                    catch (Exception ex) { error = ex; }
                    finally { done.Set(); }
                });
                // On timeout the posted action stays queued and may still run later.
                if (!done.Wait(timeOut))
                {
                    throw new TimeoutException(_name + ": the call did not finish in " + timeOut);
                }
            }
            if (error != null)
            {
                // DynamicInvoke wraps the delegate's own exception in a TargetInvocationException,
                // and that wrapper is what gets rethrown.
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
            Post(() => del.DynamicInvoke(args));
        }

        public void DelayInvoke(Action del, TimeSpan delay)
        {
            Timer timer = null;
            // The timer is created stopped so that timer is assigned before the callback reads it;
            // Change then fires it once.
            timer = new Timer(state => { timer.Dispose(); Post(del); }, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            timer.Change(delay, Timeout.InfiniteTimeSpan);
        }

        protected virtual void Post(Action action)
        {
            _queue.Add(action);
        }

        public void DispatcherBeginInvoke(Delegate del, params object[] args)
        {
            InvokeAsync(del, args);
        }
    }
}
