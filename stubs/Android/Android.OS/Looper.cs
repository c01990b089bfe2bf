// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    /// <summary>
    /// A thread's message loop. The host calls PrepareMainLooper() on its main thread, then Loop() until Quit().
    /// Messages are the actions Handler posts, run in the order of their due time.
    /// </summary>
    public sealed class Looper : Java.Lang.Object
    {
        [ThreadStatic]
        private static Looper _myLooper;

        private readonly List<KeyValuePair<DateTime, Action>> _queue = new List<KeyValuePair<DateTime, Action>>();
        private bool _quit;

        private Looper()
        {
            Thread = Java.Lang.Thread.CurrentThread();
        }

        public static Looper MainLooper { get; private set; }

        public Java.Lang.Thread Thread { get; private set; }

        public static void PrepareMainLooper()
        {
            MainLooper = _myLooper = new Looper();
        }

        public static Looper MyLooper()
        {
            return _myLooper;
        }

        /// <summary>Runs the messages of the calling thread's looper until Quit() is called.</summary>
        public static void Loop()
        {
            var looper = _myLooper;
            while (true)
            {
                Action action;
                lock (looper._queue)
                {
                    while (true)
                    {
                        if (looper._quit)
                            return;
                        var wait = looper._queue.Count == 0 ? Timeout.InfiniteTimeSpan : looper._queue[0].Key - DateTime.Now;
                        if (looper._queue.Count > 0 && wait <= TimeSpan.Zero)
                            break;
                        Monitor.Wait(looper._queue, wait);
                    }
                    action = looper._queue[0].Value;
                    looper._queue.RemoveAt(0);
                }
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    var handler = Java.Lang.Thread.DefaultUncaughtExceptionHandler;
                    if (handler == null)
                        throw;
                    handler.UncaughtException(looper.Thread, Java.Lang.Throwable.FromException(e));
                }
            }
        }

        public void Quit()
        {
            lock (_queue)
            {
                _quit = true;
                Monitor.PulseAll(_queue);
            }
        }

        internal void Enqueue(Action action, long delayMillis)
        {
            var due = DateTime.Now.AddMilliseconds(delayMillis);
            lock (_queue)
            {
                int i = _queue.FindIndex(m => m.Key > due);
                _queue.Insert(i < 0 ? _queue.Count : i, new KeyValuePair<DateTime, Action>(due, action));
                Monitor.PulseAll(_queue);
            }
        }
    }
}
