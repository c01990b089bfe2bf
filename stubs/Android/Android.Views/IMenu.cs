// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Views
{
    public interface IMenu : Android.Runtime.IJavaObject
    {
        IMenuItem FindItem(int id);

        IMenuItem GetItem(int index);

        int Size();

        /// <summary>Selects the item with the id, as a tap on it does.</summary>
        bool PerformIdentifierAction(int id, int flags);
    }
}
