// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Java.Text
{
    public abstract class NumberFormat : Java.Lang.Object
    {
    }
}
