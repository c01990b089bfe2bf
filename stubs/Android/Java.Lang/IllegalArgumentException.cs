// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Java.Lang
{
    public class IllegalArgumentException : Throwable
    {
        public IllegalArgumentException(string message) : base(message, null)
        {
        }
    }
}
