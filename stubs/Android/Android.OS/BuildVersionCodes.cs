// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        P = 28,
    }
}
