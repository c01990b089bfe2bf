/*
 * Wraps an existing dictionary for read-only use. Lookups, counts and enumeration forward to the
 * wrapped dictionary, while each mutating member is implemented explicitly and throws
 * NotSupportedException. The wrapper keeps the reference rather than a copy, so changes made
 * through the original dictionary stay visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    public class ReadOnlyDictionary<K, V> : IDictionary<K, V>
    {
        private readonly IDictionary<K, V> _dictionary;
        public ReadOnlyDictionary(IDictionary<K, V> dictionary)
        {
            _dictionary = dictionary;
        }

        #region IDictionary<K,V> Members

        /// <summary>
        /// Mutators are explicit interface members, so they don't appear on ReadOnlyDictionary
        /// itself; they can be reached only through an IDictionary or ICollection reference.
        /// </summary>
        void IDictionary<K, V>.Add(K key, V value)
        {
            throw new NotSupportedException("This dictionary is read-only");
        }

        public bool ContainsKey(K key)
        {
            return _dictionary.ContainsKey(key);
        }

        /// <summary>
        /// Returns the wrapped dictionary's own key collection, not a copy.
        /// </summary>
        public ICollection<K> Keys
        {
            get { return _dictionary.Keys; }
        }

        bool IDictionary<K, V>.Remove(K key)
        {
            throw new NotSupportedException("This dictionary is read-only");
        }

        public bool TryGetValue(K key, out V value)
        {
            return _dictionary.TryGetValue(key, out value);
        }

        public ICollection<V> Values
        {
            get { return _dictionary.Values; }
        }

        /// <summary>
        /// The public indexer has only a getter. A missing key behaves as it does in the wrapped
        /// dictionary's indexer, for example KeyNotFoundException for a Dictionary.
        /// </summary>
        public V this[K key]
        {
            get { return _dictionary[key]; }
        }

        /// <summary>
        /// The interface requires a setter: reads forward to the public indexer, and writes throw.
        /// </summary>
        V IDictionary<K, V>.this[K key]
        {
            get { return this[key]; }
            set { throw new NotSupportedException("This dictionary is read-only"); }
        }

        #endregion

        #region ICollection<KeyValuePair<K,V>> Members

        void ICollection<KeyValuePair<K, V>>.Add(KeyValuePair<K, V> item)
        {
            throw new NotSupportedException("This dictionary is read-only");
        }

        void ICollection<KeyValuePair<K, V>>.Clear()
        {
            throw new NotSupportedException("This dictionary is read-only");
        }

        public bool Contains(KeyValuePair<K, V> item)
        {
            return _dictionary.Contains(item);
        }

        public void CopyTo(KeyValuePair<K, V>[] array, int arrayIndex)
        {
            _dictionary.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return _dictionary.Count; }
        }

        /// <summary>
        /// Reports true whatever the wrapped dictionary reports, which matches the throwing
        /// mutators.
        /// </summary>
        public bool IsReadOnly
        {
            get { return true; }
        }

        bool ICollection<KeyValuePair<K, V>>.Remove(KeyValuePair<K, V> item)
        {
            throw new NotSupportedException("This dictionary is read-only");
        }

        #endregion

        #region IEnumerable<KeyValuePair<K,V>> Members

        public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
        {
            return _dictionary.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion
    }
}
