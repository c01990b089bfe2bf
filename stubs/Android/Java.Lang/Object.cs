// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System;

namespace Java.Lang
{
    /// <summary>Base of every Java-side object.</summary>
    public class Object : Android.Runtime.IJavaObject, IDisposable
    {
        public IntPtr Handle { get; protected set; }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
