// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        Sensor = 4,
        SensorLandscape = 6,
        ReverseLandscape = 8,
        ReversePortrait = 9,
    }
}
