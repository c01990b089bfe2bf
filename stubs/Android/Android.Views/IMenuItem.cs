// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Views
{
    public interface IMenuItem : Android.Runtime.IJavaObject
    {
        int ItemId { get; }

        string Title { get; }

        IMenuItem SetTitle(string title);
    }
}
