/*
 * Holds its items by weak reference behind a lock on the list, and each enumeration prunes dead
 * references and then hands out a snapshot of the live targets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.Applications
{
    /// <summary>
    /// A collection that holds its items by weak reference; collected items drop out of it.
    /// </summary>
    public class WeakReferenceCollection<T> : IEnumerable<T>
    {
        private readonly List<WeakReference> _items = new List<WeakReference>();

        public void Add(T item)
        {
            lock (_items)
            {
                _items.Add(new WeakReference(item));
            }
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                Add(item);
            }
        }

        public bool Remove(T item)
        {
            lock (_items)
            {
                // Removes every reference whose target equals the item, so duplicates all go, and
                // tells whether any did.
                return _items.RemoveAll(r => Equals(r.Target, item)) > 0;
            }
        }

        public bool Contains(T item)
        {
            // This goes through the enumerator, so it also prunes dead entries and compares only
            // live targets.
            return this.Any(i => Equals(i, item));
        }

        public void Clear()
        {
            lock (_items)
            {
                _items.Clear();
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            lock (_items)
            {
                _items.RemoveAll(r => !r.IsAlive);
                // The list is copied so callers can enumerate outside the lock, and OfType drops
                // targets collected after the prune, because a null target is not a T.
                return _items.Select(r => r.Target).OfType<T>().ToList().GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
