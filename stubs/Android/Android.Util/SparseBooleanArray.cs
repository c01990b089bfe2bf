// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System.Collections.Generic;
using System.Linq;

namespace Android.Util
{
    /// <summary>Booleans by int key, in key order.</summary>
    public class SparseBooleanArray : Java.Lang.Object
    {
        private readonly SortedDictionary<int, bool> _values = new SortedDictionary<int, bool>();

        public int Size()
        {
            return _values.Count;
        }

        /// <summary>
        /// Walks the sorted keys on each call, so it costs O(n) where Android indexes directly.
        /// </summary>
        public int KeyAt(int index)
        {
            return _values.Keys.ElementAt(index);
        }

        public bool ValueAt(int index)
        {
            return _values.Values.ElementAt(index);
        }

        public bool Get(int key)
        {
            bool value;
            return _values.TryGetValue(key, out value) && value;
        }

        public void Put(int key, bool value)
        {
            _values[key] = value;
        }

        public void Delete(int key)
        {
            _values.Remove(key);
        }

        public void Clear()
        {
            _values.Clear();
        }
    }
}
