// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
namespace Android.Widget
{
    /// <summary>An adapter of managed items, given by this[position].</summary>
    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }

        public override Java.Lang.Object GetItem(int position)
        {
            return this[position] as Java.Lang.Object;
        }
    }
}
