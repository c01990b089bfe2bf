// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System.Diagnostics;

namespace Java.Lang
{
    /// <summary>The memory of the managed heap the program runs in; at most the machine's (MemTotal, /proc/meminfo).</summary>
    public class Runtime : Object
    {
        private static readonly Runtime _runtime = new Runtime();

        public static Runtime GetRuntime()
        {
            return _runtime;
        }

        public long TotalMemory()
        {
            return Process.GetCurrentProcess().WorkingSet64;
        }

        public long FreeMemory()
        {
            return TotalMemory() - System.GC.GetTotalMemory(false);
        }

        public long MaxMemory()
        {
            var memTotal = System.IO.File.ReadAllLines("/proc/meminfo")[0].Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
            return long.Parse(memTotal[1]) * 1024;
        }
    }
}
