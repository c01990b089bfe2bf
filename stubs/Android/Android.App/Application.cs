// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.App
{
    /// <summary>The app's process-wide context; the host creates the app's subclass once.</summary>
    public class Application : Android.Content.Context
    {
        public Application()
        {
            Context = this;
        }

        public static Android.Content.Context Context { get; private set; }
    }
}
