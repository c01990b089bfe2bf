namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// A set that holds its items by weak reference, compared by reference.
    /// </summary>
    public class WeakReferenceSet<T>
        where T : class
    {
        private readonly WeakReferenceDictionary<T, object> _items = new WeakReferenceDictionary<T, object>();

        /// <summary>
        /// Adds the item; returns false if it was already in the set.
        /// </summary>
        public bool Add(T item)
        {
            if (_items.ContainsKey(item))
                return false;
            _items.Add(item, null);
            return true;
        }

        /// <summary>
        /// Removes the item; returns false if it was not in the set.
        /// </summary>
        public bool Remove(T item)
        {
            return _items.Remove(item);
        }
    }
}
