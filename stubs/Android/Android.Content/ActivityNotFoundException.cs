// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Content
{
    /// <summary>Thrown by StartActivity when no activity answers the Intent.</summary>
    public class ActivityNotFoundException : Java.Lang.Throwable
    {
        public ActivityNotFoundException(string message) : base(message, null)
        {
        }
    }
}
