/*
 * Walks an IPropertyList by index, reading each item through the typed getter picked once for the
 * closed type T. MoveNext only compares the index with the list's current Count, so items added or
 * removed during a walk change what is seen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace EVTARA.FIT.SST
{
	/// <summary>
	/// Enumerates the items of a <see cref="IPropertyList"/> as values of type T, read through the
	/// list's getter for that type.
	/// </summary>
	public class PropertyListEnumerator<T> : IEnumerator<T>
	{
		/// <summary>
		/// A static field initializer runs once for each closed type. For a T with no getter, such
		/// as float, the NotSupportedException surfaces as a TypeInitializationException the first
		/// time the enumerator type is used.
		/// </summary>
		private static readonly Func<IPropertyList, int, object> _getter = GetGetter();

		private IPropertyList _list;
		/// <summary>
		/// Starts before the first item, so the first MoveNext moves to index 0.
		/// </summary>
		private int _index = -1;

		public PropertyListEnumerator(IPropertyList list)
		{
			_list = list;
		}

		private static Func<IPropertyList, int, object> GetGetter()
		{
			if (typeof(T) == typeof(bool)) return (l, i) => l.GetBool(i);
			if (typeof(T) == typeof(int)) return (l, i) => l.GetInt(i);
			if (typeof(T) == typeof(long)) return (l, i) => l.GetLong(i);
			if (typeof(T) == typeof(double)) return (l, i) => l.GetDouble(i);
			if (typeof(T) == typeof(string)) return (l, i) => l.GetString(i);
			if (typeof(T) == typeof(byte[])) return (l, i) => l.GetBinary(i);
			throw new NotSupportedException("No property list getter for " + typeof(T));
		}

		public T Current
		{
			get { return (T)_getter(_list, _index); }
		}

		object IEnumerator.Current
		{
			get { return Current; }
		}

		public bool MoveNext()
		{
			return ++_index < _list.Count;
		}

		public void Reset()
		{
			_index = -1;
		}

		public void Dispose()
		{
		}
	}
}
