using System;
using System.Collections;
using System.Collections.Generic;
namespace EVTARA.FIT.SST
{
	/// <summary>
	/// Provides an array interface to a <see cref="IPropertyList"/> such that the array contains
	/// ints.  Updates through the interface result in updates to the underlying list, and vice versa.
	/// If an item is fetched by index, if the item exists it is returned if it can be coerced to
	/// the correct type.  If the item does not exist in the underlying list,
	/// a new item is added with a default value to the list such that all existing items have an
	/// lower index (which will eventually all be null or other default values), and the new default
	/// value is returned.
	/// </summary>
	public class IntPropertyList : IList<int>
	{
		private IPropertyList _list;

		public IntPropertyList(IPropertyList innerList)
		{
			_list = innerList;
		}

		public int IndexOf(int item)
		{
			throw new NotSupportedException();
		}

		public void Insert(int index, int item)
		{
			_list.InsertInt(index, item);
		}

		public void RemoveAt(int index)
		{
			_list.RemoveAt(index);
		}

		public int this[int index]
		{
			get
			{
				return _list.GetInt(index);
			}
			set
			{
				_list.SetInt(index, value);
			}
		}

		public void Add(int item)
		{
			_list.AddInt(item);
		}

		public void Clear()
		{
			_list.Clear();
		}

		public bool Contains(int item)
		{
			throw new NotSupportedException();
		}

		public void CopyTo(int[] array, int arrayIndex)
		{
			throw new NotSupportedException();
		}

		public int Count
		{
			get
			{
				return _list.Count;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public bool Remove(int item)
		{
			throw new NotSupportedException();
		}

		public IEnumerator<int> GetEnumerator()
		{
			return new PropertyListEnumerator<int>(_list);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return new PropertyListEnumerator<int>(_list);
		}
	}
}
