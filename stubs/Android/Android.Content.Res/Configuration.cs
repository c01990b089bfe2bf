// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Content.Res
{
    /// <summary>The host's screen configuration: the 1080 x 1920 display held upright.</summary>
    public class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get { return Orientation.Portrait; } }
    }
}
