// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.OS
{
    public interface IBinder : Android.Runtime.IJavaObject
    {
    }
}
