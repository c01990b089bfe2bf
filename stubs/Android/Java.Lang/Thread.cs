// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System;

namespace Java.Lang
{
    /// <summary>A Java thread: one per managed thread, so that the same thread gives the same object.</summary>
    public class Thread : Object
    {
        [ThreadStatic]
        private static Thread _current;

        private readonly System.Threading.Thread _thread;

        private Thread(System.Threading.Thread thread)
        {
            _thread = thread;
        }

        public static Thread CurrentThread()
        {
            return _current ?? (_current = new Thread(System.Threading.Thread.CurrentThread));
        }

        /// <summary>Called with the exceptions the host's main looper does not handle.</summary>
        public static IUncaughtExceptionHandler DefaultUncaughtExceptionHandler { get; set; }

        public interface IUncaughtExceptionHandler : Android.Runtime.IJavaObject
        {
            void UncaughtException(Thread thread, Throwable ex);
        }
    }
}
