// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Graphics
{
    public class Typeface : Java.Lang.Object
    {
        internal static readonly Typeface Default = new Typeface();
    }
}
