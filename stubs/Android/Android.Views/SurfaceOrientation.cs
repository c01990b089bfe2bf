// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Views
{
    public enum SurfaceOrientation
    {
        Rotation0 = 0,
        Rotation90 = 1,
        Rotation180 = 2,
        Rotation270 = 3,
    }
}
