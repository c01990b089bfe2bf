// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Util
{
    /// <summary>Logcat: written to standard error.</summary>
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            System.Console.Error.WriteLine("D/" + tag + ": " + msg);
            return 0;
        }
    }
}
