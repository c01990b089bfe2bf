/*
 * Wraps a dictionary so that every change made through it calls one callback. Nested dictionary
 * values are handed out wrapped with the same callback, so an edit at any depth reports through
 * it. Writes and removals that leave the contents unchanged report nothing. Only the indexer
 * getter and TryGetValue wrap values; Keys, Values, CopyTo and enumeration return the inner
 * dictionary's items as they are.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace XmlObjectMapping.TreeSettings
{
    /// <summary>
    /// The dictionary a TreeSettingsDictionaryLeaf hands out: it reads and writes the leaf's own dictionary and reports
    /// each change of it; a value that is itself a dictionary is handed out the same way, reporting to the same leaf.
    /// </summary>
    public class TreeSettingsDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        private readonly IDictionary<TKey, TValue> _inner;
        private readonly Action _changed;

        public TreeSettingsDictionary(IDictionary<TKey, TValue> inner, Action changed)
        {
            _inner = inner;
            _changed = changed;
        }

        public TValue this[TKey key]
        {
            get { return Wrap(_inner[key]); }
            set
            {
                TValue old;
                // Assigning an equal value to an existing key reports nothing; a new key reports
                // even when its value is default.
                if (_inner.TryGetValue(key, out old) && EqualityComparer<TValue>.Default.Equals(old, value))
                {
                    return;
                }
                _inner[key] = value;
                _changed();
            }
        }

        public ICollection<TKey> Keys
        {
            get { return _inner.Keys; }
        }

        public ICollection<TValue> Values
        {
            get { return _inner.Values; }
        }

        public int Count
        {
            get { return _inner.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(TKey key, TValue value)
        {
            // If the inner Add throws, as Dictionary does on a duplicate key, no change is
            // reported.
            _inner.Add(key, value);
            _changed();
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public bool Remove(TKey key)
        {
            if (!_inner.Remove(key))
            {
                return false;
            }
            _changed();
            return true;
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            // Only an exact key-and-value match removes the entry; the same key with another value
            // returns false and reports nothing.
            return Contains(item) && Remove(item.Key);
        }

        public void Clear()
        {
            // Clearing an empty dictionary reports nothing.
            if (_inner.Count == 0)
            {
                return;
            }
            _inner.Clear();
            _changed();
        }

        public bool ContainsKey(TKey key)
        {
            return _inner.ContainsKey(key);
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return _inner.Contains(item);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            bool found = _inner.TryGetValue(key, out value);
            // On a miss the value is default, which Wrap returns unchanged.
            value = Wrap(value);
            return found;
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            _inner.CopyTo(array, arrayIndex);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _inner.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// A value that is a dictionary (IDictionary&lt;K, V&gt;), handed out so that its changes are reported too.
        /// </summary>
        private TValue Wrap(TValue value)
        {
            Type type = typeof(TValue);
            // Goes by the declared TValue, not the runtime value: only a TValue of exactly
            // IDictionary<K, V> is wrapped. E.g. TValue IDictionary<string, int> gets a
            // TreeSettingsDictionary<string, int> over the same inner dictionary, and each access
            // makes a new wrapper.
            if (value == null || !type.IsGenericType || type.GetGenericTypeDefinition() != typeof(IDictionary<,>))
            {
                return value;
            }
            return (TValue)Activator.CreateInstance(typeof(TreeSettingsDictionary<,>).MakeGenericType(type.GetGenericArguments()), value, _changed);
        }
    }
}
