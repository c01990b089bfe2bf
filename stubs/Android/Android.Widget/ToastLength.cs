// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }
}
