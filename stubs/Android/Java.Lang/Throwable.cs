// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System;

namespace Java.Lang
{
    /// <summary>A Java exception: carries the managed exception it stands for.</summary>
    public class Throwable : Exception, Android.Runtime.IJavaObject
    {
        public Throwable(string message, Exception innerException) : base(message, innerException)
        {
        }

        public IntPtr Handle { get; protected set; }

        /// <summary>
        /// Releases nothing, unlike Mono.Android, which frees the Java peer.
        /// </summary>
        public void Dispose()
        {
        }

        public static Throwable FromException(Exception e)
        {
            return e as Throwable ?? new Throwable(e.Message, e);
        }
    }
}
