// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System;

namespace Android.App
{
    /// <summary>Declares the app's Application class.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool AllowBackup { get; set; }

        public bool LargeHeap { get; set; }
    }
}
