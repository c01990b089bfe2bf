// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Graphics.Drawables
{
    /// <summary>Something drawable; drawing does nothing on the host.</summary>
    public class Drawable : Java.Lang.Object
    {
    }
}
