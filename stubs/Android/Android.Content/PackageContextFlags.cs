// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Content
{
    public enum PackageContextFlags
    {
        IgnoreSecurity = 2,
    }
}
