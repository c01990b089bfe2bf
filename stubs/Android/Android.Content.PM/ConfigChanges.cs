// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Content.PM
{
    [System.Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenLayout = 0x100,
        ScreenSize = 0x400,
    }
}
