// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Views
{
    [System.Flags]
    public enum GravityFlags
    {
        Left = 3,
        Right = 5,
        Bottom = 80,
    }
}
