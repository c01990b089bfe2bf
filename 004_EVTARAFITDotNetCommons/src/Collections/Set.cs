/*
 * Keeps unique items as the keys of a dictionary whose values are all null, so membership, removal
 * and duplicate detection use the dictionary's key comparer. Enumeration and CopyTo walk those
 * keys.
 */
using System;
using System.Collections.Generic;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    public class Set<T> : ICollection<T>
    {
        /// <summary>
        /// Protected so that derived sets can reach the storage; every value is null and only the
        /// keys matter.
        /// </summary>
        protected IDictionary<T, Object> _dict;
        public Set()
        {
            _dict = new Dictionary<T, Object>();
        }

        public Set(IEqualityComparer<T> equalityComparer)
        {
            // A custom comparer changes what counts as a duplicate; for example,
            // ReferenceEqualityComparer<T>.Instance makes only the same object a duplicate.
            _dict = new Dictionary<T, Object>(equalityComparer);
        }

        #region ISet<T> Members
        /// <summary>
        /// Returns false and leaves the set unchanged when an equal item is already present. A null
        /// item makes the Dictionary throw ArgumentNullException.
        /// </summary>
        public virtual bool Add(T item)
        {
            if (!_dict.ContainsKey(item))            
            {
                _dict.Add(item, null);
                return true;
            }
            return false;           
        }
        /// <summary>
        /// ICollection&lt;T&gt;.Add returns void, so whether the item was added is not reported.
        /// </summary>
        void ICollection<T>.Add(T item)
        {
            Add(item);
        }
        public virtual void Clear()
        {
            _dict.Clear();
        }

        public bool Contains(T item)
        {
            return _dict.ContainsKey(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _dict.Keys.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return _dict.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public virtual bool Remove(T item)
        {
            return _dict.Remove(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _dict.Keys.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _dict.Keys.GetEnumerator();
        }
        #endregion       
    }
}
