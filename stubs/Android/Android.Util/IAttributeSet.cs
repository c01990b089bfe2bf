// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Util
{
    public interface IAttributeSet : Android.Runtime.IJavaObject
    {
        string GetAttributeValue(string namespaceURI, string name);
    }
}
