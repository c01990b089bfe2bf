// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.OS
{
    /// <summary>A set of extras passed along with a call; the project only passes it on.</summary>
    public class Bundle : Java.Lang.Object
    {
    }
}
