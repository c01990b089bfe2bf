using System;
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    public class ReadOnlyArray<T> : IReadOnlyArray<T>
    {
        private IList<T> _list;
        private T[] _array;
        private bool _isFixedLength;

        public ReadOnlyArray(IEnumerable<T> items, bool isFixedLength)
        {
            /* We can't be guaranteed that the list won't ever change, even if a fixed
             length array is desired- for example another thread may mutate a list after
             it returns from the creation of this ReadOnlyArray. However, the majority of the
             time array/list enumerations are used immediately and locally in a single thread,
             so creating an actual memory array is both memory and speed inefficient. For
             situations where a fixed length array is highly desirable, it is on the caller
             to ensure the array is never mutated.
             */
            if (isFixedLength == false)
            {
                _list = items as IList<T>;
                if (_list == null)
                {
                    _array = items as T[];
                    if (_array == null)
                        isFixedLength = true;
                }
            }

            //if NOT temporary check list and array a second time are null
            //use alternative method
            if (isFixedLength == true)
            {
                _array = items.ToArray();
            }

            _isFixedLength = isFixedLength;
        }

        public int Length
        {
            get
            {
                return _list != null ? _list.Count : _array.Length;
            }
        }

        public T this[int index]
        {
            get
            {
                if (index < 0 || index > Length - 1)
                    throw new ArgumentOutOfRangeException("index");
                return _list != null ? _list[index] : _array[index];
            }
        }

        public bool IsFixedLength
        {
            get { return _isFixedLength; }
        }

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            return _list != null ? _list.GetEnumerator() : ((IEnumerable<T>)_array).GetEnumerator();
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
