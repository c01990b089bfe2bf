// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }
}
