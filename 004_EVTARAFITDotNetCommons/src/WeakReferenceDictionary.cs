/*
 * Maps keys to values without keeping the keys alive. Each key is wrapped in a WeakKey whose hash
 * and equality come from object identity, and the wrapped pairs live in an ordinary Dictionary.
 * Lookups wrap the given key in a fresh WeakKey and find the stored one by comparing targets.
 * Writes first sweep out entries whose key was collected, and reads skip them. Keys, Values,
 * Count, CopyTo and enumeration all go through AliveEntries, so they see only live keys, as
 * snapshots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// A dictionary that holds its keys by weak reference, compared by reference. Entries whose key
    /// has been collected disappear from the dictionary.
    /// </summary>
    public class WeakReferenceDictionary<TKey, TValue> : IDictionary<TKey, TValue>
        where TKey : class
    {
        private sealed class WeakKey : WeakReference
        {
            /// <summary>
            /// Taken while the key is alive, so the hash stays the same after the target is
            /// collected and the entry can still be found in its bucket.
            /// </summary>
            public readonly int HashCode;

            public WeakKey(object key)
                : base(key)
            {
                // RuntimeHelpers.GetHashCode ignores any GetHashCode override on the key, which
                // matches the reference comparison in Equals.
                HashCode = RuntimeHelpers.GetHashCode(key);
            }

            public override bool Equals(object obj)
            {
                var other = obj as WeakKey;
                if (other == null)
                    return false;
                // Once a key is collected its Target is null and it equals no other WeakKey; this
                // check is what still lets RemoveCollected remove such an entry by the stored
                // WeakKey itself.
                if (ReferenceEquals(this, other))
                    return true;
                var target = Target;
                return target != null && ReferenceEquals(target, other.Target);
            }

            public override int GetHashCode()
            {
                return HashCode;
            }
        }

        /// <summary>
        /// Values are held strongly here; only the keys are weak.
        /// </summary>
        private readonly Dictionary<WeakKey, TValue> _dict = new Dictionary<WeakKey, TValue>();

        private void RemoveCollected()
        {
            // The dead keys are copied to a list first because a Dictionary cannot be changed
            // while its Keys are being enumerated.
            foreach (var key in _dict.Keys.Where(k => !k.IsAlive).ToList())
                _dict.Remove(key);
        }

        private IEnumerable<KeyValuePair<TKey, TValue>> AliveEntries()
        {
            foreach (var pair in _dict)
            {
                // Reading Target once into a local holds the key strongly while the pair is built,
                // so it cannot be collected between the check and the yield.
                var key = pair.Key.Target as TKey;
                if (key != null)
                    yield return new KeyValuePair<TKey, TValue>(key, pair.Value);
            }
        }

        public TValue this[TKey key]
        {
            get { return _dict[new WeakKey(key)]; }
            set
            {
                RemoveCollected();
                _dict[new WeakKey(key)] = value;
            }
        }

        public void Add(TKey key, TValue value)
        {
            // Only Add and the indexer's setter sweep, so a dictionary that is only read keeps its
            // dead entries in _dict until the next write.
            RemoveCollected();
            _dict.Add(new WeakKey(key), value);
        }

        public bool ContainsKey(TKey key)
        {
            return _dict.ContainsKey(new WeakKey(key));
        }

        public bool Remove(TKey key)
        {
            return _dict.Remove(new WeakKey(key));
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return _dict.TryGetValue(new WeakKey(key), out value);
        }

        public ICollection<TKey> Keys
        {
            get { return AliveEntries().Select(p => p.Key).ToList(); }
        }

        public ICollection<TValue> Values
        {
            get { return AliveEntries().Select(p => p.Value).ToList(); }
        }

        public int Count
        {
            // Counts only live keys by walking every stored entry, so the cost grows with the
            // number of stored entries, and the count can drop between calls without any removal.
            get { return AliveEntries().Count(); }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public void Clear()
        {
            _dict.Clear();
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            TValue value;
            return TryGetValue(item.Key, out value) && EqualityComparer<TValue>.Default.Equals(value, item.Value);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            AliveEntries().ToList().CopyTo(array, arrayIndex);
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            return Contains(item) && Remove(item.Key);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return AliveEntries().ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
