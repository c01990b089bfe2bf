/*
 * Presents an IList<object> of stored values as a typed IList<T>, where T must map to a simple SST
 * type. Writes pass items to the inner list as they are. Every read goes through the indexer,
 * which converts elements that are not already T with SSTUtils.ConvertSimpleType. Searching,
 * copying and enumeration all read through that indexer, so they see converted values.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace EVTARA.FIT.SST
{
    public class ObjectListWrapper<T> : IList<T>
    {
        private IList<object> _list;
        private SSTType _myListType;

        public ObjectListWrapper(IList<object> innerList)
        {
            if (innerList == null)
                throw new ArgumentNullException("innerList");
            
            // Rejecting T up front lets the indexer assume _myListType is a simple type whenever
            // it converts.
            _myListType = SSTUtils.GetSSTType(typeof(T));
            if (!SSTUtils.IsSimpleType(_myListType))
                throw new NotSupportedException();
            
            _list = innerList;
        }

        private static bool AreEqual(object obj0, object obj1)
        {
            if (obj0 == null)
                return obj1 == null;

            return obj0.Equals(obj1);
        }

        private int _IndexOf(object item)
        {
            for (int i = 0; i < _list.Count; i++)
            {
                // Compares against the converted element, not the raw stored value, so matching
                // follows what the indexer returns.
                if (AreEqual(item, this[i]))
                    return i;
            }

            return -1;
        }

        public int IndexOf(T item)
        {
            return _IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            _list.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            _list.RemoveAt(index);
        }

        public T this[int index]
        {
            get
            {
                if (_list[index] is T)
                    return (T)_list[index];

                // A conversion that yields null becomes default(T), for example 0 for int, so a
                // read never returns an unconverted object.
                var copyValue = SSTUtils.ConvertSimpleType(_list[index], _myListType);
                if (copyValue != null)
                    return (T)copyValue;
                else
                    return default(T);
            }

            set
            {
                _list[index] = value;
            }
        }

        public void Add(T item)
        {
            _list.Add(item);
        }

        public void Clear()
        {
            _list.Clear();
        }

        public bool Contains(T item)
        {
            return IndexOf(item) != -1;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            // Copying stops at the end of the array instead of throwing: with 5 items, an array of
            // length 4 and arrayIndex 1, only items 0 to 2 are written.
            for (int i = 0; i < _list.Count && i + arrayIndex < array.Length; i++)
                array[i + arrayIndex] = this[i];
        }

        public int Count
        {
            get { return _list.Count; }
        }

        public bool IsReadOnly
        {
            get { return _list.IsReadOnly; }
        }

        public bool Remove(T item)
        {
            var index = IndexOf(item);
            // Only the first match is removed.
            if (index != -1)
                RemoveAt(index);

            return index != -1;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return GetEnumerable().GetEnumerator();
        }

        private IEnumerable<T> GetEnumerable()
        {
            // Count is re-read on every step, so the sequence reflects items added or removed
            // while it is being enumerated.
            for (int i = 0; i < _list.Count; i++)
                yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerable().GetEnumerator();
        }
    }
}
