// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Webkit
{
    public interface IWebResourceRequest : Android.Runtime.IJavaObject
    {
        Android.Net.Uri Url { get; }
    }
}
