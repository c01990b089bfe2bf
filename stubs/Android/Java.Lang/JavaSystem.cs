// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Java.Lang
{
    public static class JavaSystem
    {
        public static void Exit(int status)
        {
            System.Environment.Exit(status);
        }
    }
}
