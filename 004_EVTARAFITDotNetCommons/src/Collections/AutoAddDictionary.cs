/*
 * Extends Dictionary so that reading a missing key through this indexer creates a value with the
 * factory, stores it under that key and returns it. A reference typed as the base Dictionary uses
 * its own indexer, which throws on a missing key.
 */
using System;
using System.Collections.Generic;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// A dictionary that adds a new value when a missing key is read.
    /// </summary>
    public class AutoAddDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IDictionary<TKey, TValue>
    {
        private readonly Func<TValue> _createValue;

        /// <summary>
        /// With no factory, a missing key gets Activator.CreateInstance&lt;TValue&gt;(), e.g. 0 for
        /// int; a reference type without a public parameterless constructor throws when read.
        /// </summary>
        public AutoAddDictionary()
            : this(Activator.CreateInstance<TValue>)
        {
        }

        public AutoAddDictionary(Func<TValue> createValue)
        {
            _createValue = createValue;
        }

        public new TValue this[TKey key]
        {
            get
            {
                TValue value;
                if (!TryGetValue(key, out value))
                {
                    value = _createValue();
                    base[key] = value;
                }
                return value;
            }
            set
            {
                base[key] = value;
            }
        }
    }
}
