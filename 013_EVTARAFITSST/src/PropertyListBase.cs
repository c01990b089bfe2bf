using System;
using System.Collections.Generic;
using System.Collections;

namespace EVTARA.FIT.SST
{
	/// <summary>
	/// PropertyList is an IList implementation that can hold anything that is legal in a JSON
	/// array.  The Get/Add/Set/Insert methods are convenient wrappers around the underlying storage.
	/// </summary>
	public abstract class PropertyListBase : IPropertyList
	{
		/// <summary>
		/// See <see cref="AsBoolList()"/>.
		/// </summary>
		protected IList<bool> _boolList;

		/// <summary>
		/// See <see cref="AsIntList()"/>.
		/// </summary>
		protected IList<int> _intList;

		/// <summary>
		/// See <see cref="AsDoubleList()"/>.
		/// </summary>
		protected IList<double> _doubleList;

		/// <summary>
		/// See <see cref="AsLongList()"/>.
		/// </summary>
		protected IList<long> _longList;

		/// <summary>
		/// See <see cref="AsBinaryList()"/>.
		/// </summary>
		protected IList<byte[]> _binaryList;

		/// <summary>
		/// See <see cref="AsStringList()"/>.
		/// </summary>
		protected IList<string> _stringList;

		/// <summary>
		/// Date view over this list.
		/// </summary>
		protected IList<DateTime> _dateList;


		#region IPropertyList Members

		/// <summary>
		/// Get the number of items in this list.
		/// </summary>
		public abstract int Count { get; }

		/// <summary>
		/// Clears this list.
		/// </summary>
		public abstract void Clear();

		/// <summary>
		/// Removes the item at <paramref name="index"/>.
		/// </summary>
		public abstract void RemoveAt(int index);

		/// <summary>
		/// Returns true if the item at <paramref name="index"/> exists but is set
		/// to <c>null</c>.  If no item exists at <paramref name="index"/>, due to a gap and
		/// all missing entries are being filled in as nulls, <c>true</c> will be returned.  If
		/// the index is out of bounds, <see cref="IndexOutOfRangeException"/> is thrown.
		/// </summary>
		public abstract bool IsNull(int index);

		/// <summary>
		/// Sets the value at <paramref name="index"/> to null.
		/// </summary>
		/// <param name="index"></param>
		public abstract void SetNull(int index);

		/// <summary>
		/// Gets the type of the value stored at position <paramref name="index"/>.
		/// </summary>
		public abstract SSTType GetPropertyType(int index);

		/// <summary>
		/// Returns true IF THIS OBJECT IS READ ONLY, false otherwise.
		/// </summary>
		public abstract bool IsReadOnly { get; }

		#region protected abstract methods

		/// <summary>
		/// Gets the property at index out of the underlying data store.  If T is a compound type
		/// such as IPropertyMap or IPropertyList, it is the responsibility of the implementing
		/// class to create wrappers around the underlying implementation such that those types are
		/// produced.
		/// </summary>
		protected abstract T GetProperty<T>(int index);


		/// <summary>
		/// Sets the property in the underlying store as it exists in memory which may or may not
		/// be the same as the value underlying the interface methods.  If the only item stored in
		/// the underlying data store is < 0,<see cref="IPropertyMap"/>,<see cref="string"/>>,
		/// then it is the responsibility of the implementing to do a getproperty <code>is</code>
		/// type check and cast the result/argument to the inner type for storage in the underlying
		/// data store.
		/// </summary>
		/// <remarks>
		/// The value passed here will be one of the types of object returned by <see cref="FromUnderlyingType"/>.  This provides flexibility on the part of the underlying implementation to store
		/// any type that type implementation can support through coercion of the types passed here.
		/// </remarks>
		protected abstract void SetProperty(int index, object value);

		/// <summary>
		/// Inserts the property in the underlying store as it exists in memory which may or may not
		/// be the same as the value underlying the interface methods.  If the only item stored in
		/// the underlying data store is < 0,<see cref="IPropertyMap"/>,<see cref="string"/>>,
		/// then it is the responsibility of the implementing to do a getproperty <code>is</code>
		/// type check and cast the result/argument to the inner type for storage in the underlying
		/// data store.
		/// </summary>
		/// <remarks>
		/// The value passed here will be one of the types of object returned by <see cref="FromUnderlyingType"/>.  This provides flexibility on the part of the underlying implementation to store
		/// any type that type implementation can support through coercion of the types passed here.
		/// </remarks>
		protected abstract void InsertProperty(int index, object value);

		/// <summary>
		/// Adds the property to the underlying store as it exists in memory which may or may not
		/// be the same as the value underlying the interface methods.  If the only item stored in
		/// the underlying data store is < 0,<see cref="IPropertyMap"/>,<see cref="string"/>>,
		/// then it is the responsibility of the implementing to do a getproperty <code>is</code>
		/// type check and cast the result/argument to the inner type for storage in the underlying
		/// data store.
		/// </summary>
		/// <remarks>
		/// The value passed here will be one of the types of object returned by <see cref="FromUnderlyingType"/>.  This provides flexibility on the part of the underlying implementation to store
		/// any type that type implementation can support through coercion of the types passed here.
		/// </remarks>
		protected abstract void AddProperty(object value);

		/// <summary>
		///  Returns true if the value exists at <paramref name="index"/> and it is possible
		///  to return the value at <paramref name="index"/> as the applicable type in
		/// a get**(int idx) call.
		/// </summary>
		protected abstract bool CanGetProperty<T>(int index);

		/// <summary>
		/// Returns a new, empty PropertyList.
		/// </summary>
		protected abstract IPropertyList NewPropertyList();

		/// <summary>
		/// Returns a new, empty PropertyMap.
		/// </summary>
		protected abstract IPropertyMap NewPropertyMap();


		#endregion

		#region virtual methods

		/// <summary>
		/// Gets the value at the given index, which must be a boolean.
		/// </summary>
		public virtual bool GetBool(int index)
		{
			return GetProperty<bool>(index);
		}

		/// <summary>
		/// Sets the value at the given index to the given value.  If the value at the given 
		/// index currently exists and is of type {foo}List, it is replaced.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="value"></param>
		public virtual void SetBool(int index, bool value)
		{
			SetProperty(index, value);
		}

		/// <summary>
		/// Inserts a value into the list at the given index.  All values present at 
		/// index and beyond get shifted to index+1.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="value"></param>
		public virtual void InsertBool(int index, bool value)
		{
			InsertProperty(index, value);
		}

		/// <summary>
		/// Adds the value to the list.
		/// </summary>
		public virtual void AddBool(bool value)
		{
			AddProperty(value);
		}

		/// <summary>
		/// Returns true if the value exists at the index and it can be returned as a bool
		/// without requiring a series of validations that may invoke Convert.ChangeType.  Implementations
		/// are free to implement various levels of attempt at converting/translating a value and
		/// those implementations that do  may simply always return true (albiet assuming the existence
		/// of the value at index.
		/// </summary>
		public virtual bool CanGetBool(int index)
		{
			return CanGetProperty<bool>(index);
		}

		/// <summary>
		/// Gets the value at the given index, which must be a integer.
		/// </summary>
		public virtual int GetInt(int index)
		{
			return GetProperty<int>(index);
		}

		/// <summary>
		/// Sets the value at the given index to the given value.  If the value at the given 
		/// index currently exists and is of type {foo}List, it is replaced.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="value"></param>
		public virtual void SetInt(int index, int value)
		{
			SetProperty(index, value);
		}

		/// <summary>
		/// Inserts a value into the list at the given index.  All values present at 
		/// index and beyond get shifted to index+1.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="value"></param>
		public virtual void InsertInt(int index, int value)
		{
			InsertProperty(index, value);
		}

		/// <summary>
		/// Adds the value to the list.
		/// </summary>
		public virtual void AddInt(int value)
		{
			AddProperty(value);
		}

		/// <summary>
		/// Returns true if the value exists at the index and it can be returned as a int
		/// without requiring a series of validations that may invoke Convert.ChangeType.  Implementations
		/// are free to implement various levels of attempt at converting/translating a value and
		/// those implementations that do  may simply always return true (albiet assuming the existence
		/// of the value at index.
		/// </summary>
		public virtual bool CanGetInt(int index)
		{
			return CanGetProperty<int>(index);
		}

		/// <summary>
		/// Gets the value at the given index, which must be a double.
		/// </summary>
		public virtual double GetDouble(int index)
		{
			return GetProperty<double>(index);
		}

		/// <summary>
		/// Sets the value at the given index to the given value.  If the value at the given 
		/// index currently exists and is of type {foo}List, it is replaced.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="value"></param>
		public virtual void SetDouble(int index, double value)
		{
			SetProperty(index, value);
		}

		/// <summary>
		/// Inserts a value into the list at the given index.  All values present at 
		/// index and beyond get shifted to index+1.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="value"></param>
		public virtual void InsertDouble(int index, double value)
		{
			InsertProperty(index, value);
		}

		/// <summary>
		/// Adds the value to the list.
		/// </summary>
		public virtual void AddDouble(double value)
		{
			AddProperty(value);
		}

		/// <summary>
		/// Returns true if the value exists at the index and it can be returned as a double
		/// without requiring a series of validations that may invoke Convert.ChangeType.  Implementations
		/// are free to implement various levels of attempt at converting/translating a value and
		/// those implementations that do  may simply always return true (albiet assuming the existence
		/// of the value at index.
		/// </summary>
		public virtual bool CanGetDouble(int index)
		{
			return CanGetProperty<double>(index);
		}

		/// <summary>
		/// Gets the value at the given index, which must be a long.
		/// </summary>
		public virtual long GetLong(int index)
		{
			return GetProperty<long>(index);
		}

		/// <summary>
		/// Sets the value at the given index to the given value.  If the value at the given 
		/// index currently exists and is of type {foo}List, it is replaced.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="value"></param>
		public virtual void SetLong(int index, long value)
		{
			SetProperty(index, value);
		}

		/// <summary>
		/// Inserts a value into the list at the given index.  All values present at 
		/// index and beyond get shifted to index+1.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="value"></param>
		public virtual void InsertLong(int index, long value)
		{
			InsertProperty(index, value);
		}

		/// <summary>
		/// Adds the value to the list.
		/// </summary>
		public virtual void AddLong(long value)
		{
			AddProperty(value);
		}

		/// <summary>
		/// Returns true if the value exists at the index and it can be returned as a long
		/// without requiring a series of validations that may invoke Convert.ChangeType.  Implementations
		/// are free to implement various levels of attempt at converting/translating a value and
		/// those implementations that do  may simply always return true (albiet assuming the existence
		/// of the value at index.
		/// </summary>
		public virtual bool CanGetLong(int index)
		{
			return CanGetProperty<long>(index);
		}

		/// <summary>
		/// Gets the value at the given index, which must be a string.
		/// </summary>
		public virtual string GetString(int index)
		{
			return GetProperty<string>(index);
		}

		/// <summary>
		/// Sets the value at the given index to the given value.  If the value at the given 
		/// index currently exists and is of type {foo}List, it is replaced.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="value"></param>
		public virtual void SetString(int index, string value)
		{
			SetProperty(index, value);
		}

		/// <summary>
		/// Inserts a value into the list at the given index.  All values present at 
		/// index and beyond get shifted to index+1.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="value"></param>
		public virtual void InsertString(int index, string value)
		{
			InsertProperty(index, value);
		}

		/// <summary>
		/// Adds the value to the list.
		/// </summary>
		public virtual void AddString(string value)
		{
			AddProperty(value);
		}

		/// <summary>
		/// Returns true if the value exists at the index and it can be returned as a string
		/// without requiring a series of validations that may invoke Convert.ChangeType.  Implementations
		/// are free to implement various levels of attempt at converting/translating a value and
		/// those implementations that do  may simply always return true (albiet assuming the existence
		/// of the value at index.
		/// </summary>
		public virtual bool CanGetString(int index)
		{
			return CanGetProperty<string>(index);
		}

		/// <summary>
		/// Gets the value at the given index, which must be a DateTimeOffset.
		/// </summary>
		public virtual DateTimeOffset GetDate(int index)
		{
			return GetProperty<DateTimeOffset>(index);
		}

		/// <summary>
		/// Sets the value at the given index to the given value.  If the value at the given 
		/// index currently exists and is of type {foo}List, it is replaced.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="value"></param>
		public virtual void SetDate(int index, DateTimeOffset value)
		{
			SetProperty(index, value);
		}

		/// <summary>
		/// Inserts a value into the list at the given index.  All values present at 
		/// index and beyond get shifted to index+1.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="value"></param>
		public virtual void InsertDate(int index, DateTimeOffset value)
		{
			InsertProperty(index, value);
		}

		/// <summary>
		/// Adds the value to the list.
		/// </summary>
		public virtual void AddDate(DateTimeOffset value)
		{
			AddProperty(value);
		}

		/// <summary>
		/// Returns true if the value exists at the index and it can be returned as a string
		/// representation of a date.
		/// </summary>
		public virtual bool CanGetDate(int index)
		{
			return CanGetProperty<string>(index);
		}

		/// <summary>
		/// Gets the value at the given index, which must be a byte[].
		/// </summary>
		public virtual byte[] GetBinary(int index)
		{
			return GetProperty<byte[]>(index);
		}

		/// <summary>
		/// Sets the value at the given index to the given value.  If the value at the given 
		/// index currently exists and is of type {foo}List, it is replaced.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="value"></param>
		public virtual void SetBinary(int index, byte[] value)
		{
			SetProperty(index, value);
		}

		/// <summary>
		/// Inserts a value into the list at the given index.  All values present at 
		/// index and beyond get shifted to index+1.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="value"></param>
		public virtual void InsertBinary(int index, byte[] value)
		{
			InsertProperty(index, value);
		}

		/// <summary>
		/// Adds the value to the list.
		/// </summary>
		public virtual void AddBinary(byte[] value)
		{
			AddProperty(value);
		}

		/// <summary>
		/// Returns true if the value exists at the index and it can be returned as a byte[]
		/// without requiring a series of validations that may invoke Convert.ChangeType.  Implementations
		/// are free to implement various levels of attempt at converting/translating a value and
		/// those implementations that do  may simply always return true (albiet assuming the existence
		/// of the value at index.
		/// </summary>
		/// <param name="index"></param>
		public virtual bool CanGetBinary(int index)
		{
			return CanGetProperty<byte[]>(index);
		}

		/// <summary>
		/// Gets the value at the given index, which must be a <see cref="IPropertyMap"/>.
		/// </summary>
		public virtual IPropertyMap GetPropertyMap(int index)
		{
			return GetProperty<IPropertyMap>(index);
		}

		/// <summary>
		/// Replaces (or creates) the <see cref="IPropertyMap"/> at the given index with a new
		/// map and returns it.
		/// </summary>
		public virtual IPropertyMap SetNewPropertyMap(int index)
		{
			IPropertyMap val = NewPropertyMap();
			SetProperty(index, val);
			return val;
		}

		/// <summary>
		/// Inserts a new <see cref="IPropertyMap"/> at the given position.
		/// </summary>
		public virtual IPropertyMap InsertNewPropertyMap(int index)
		{
			IPropertyMap val = NewPropertyMap();
			InsertProperty(index, val);
			return val;
		}

		/// <summary>
		/// Adds a new <see cref="IPropertyMap"/> to the end of this list.
		/// </summary>
		public virtual IPropertyMap AddNewPropertyMap()
		{
			IPropertyMap val = NewPropertyMap();
			AddProperty(val);
			return val;
		}

		/// <summary>
		/// Returns true if the object at this index can be returned as an <see cref="IPropertyMap"/>.
		/// </summary>
		public virtual bool CanGetPropertyMap(int index)
		{
			return CanGetProperty<IPropertyMap>(index);
		}

		/// <summary>
		/// Gets the value at the given index, which must be a <see cref="IPropertyList"/>.
		/// </summary>
		public virtual IPropertyList GetPropertyList(int index)
		{
			return GetProperty<IPropertyList>(index);
		}

		/// <summary>
		/// Replaces (or creates) the <see cref="IPropertyList"/> at the given index with a new
		/// list and returns it.
		/// </summary>
		public virtual IPropertyList SetNewPropertyList(int index)
		{
			IPropertyList val = NewPropertyList();
			SetProperty(index, val);
			return val;
		}

		/// <summary>
		/// Inserts a new <see cref="IPropertyList"/> at the given position.
		/// </summary>
		public virtual IPropertyList InsertNewPropertyList(int index)
		{
			IPropertyList val = NewPropertyList();
			InsertProperty(index, val);
			return val;
		}

		/// <summary>
		/// Adds a new <see cref="IPropertyList"/> to the end of this list.
		/// </summary>
		public virtual IPropertyList AddNewPropertyList()
		{
			IPropertyList val = NewPropertyList();
			AddProperty(val);
			return val;
		}

		/// <summary>
		/// Returns true if the object at this index can be returned as an <see cref="IPropertyList"/>.
		/// </summary>
		public virtual bool CanGetPropertyList(int index)
		{
			return CanGetProperty<IPropertyList>(index);
		}

		/// <summary>
		/// Returns a view over this list.  Attempts by client code to get or set values that do not
		/// match the expected index type will result in undefined behavior.
		/// </summary>
		public virtual IList<bool> AsBoolList()
		{
			if (_boolList == null)
			{
				_boolList = NewWrapperBoolList(this);
			}
			return _boolList;
		}

		/// <summary>
		/// Returns a view over this list.  Attempts by client code to get or set values that do not
		/// match the expected index type will result in undefined behavior.
		/// </summary>
		public virtual IList<int> AsIntList()
		{
			if(_intList == null)
			{
				_intList = NewWrapperIntList(this);
			}
			return _intList;
		}
		
		/// <summary>
		/// Returns a view over this list.  Attempts by client code to get or set values that do not
		/// match the expected index type will result in undefined behavior.
		/// </summary>
		public virtual IList<double> AsDoubleList()
		{
			if(_doubleList == null)
			{
				_doubleList = NewWrapperDoubleList(this);
			}
			return _doubleList;
		}

		/// <summary>
		/// Returns a view over this list.  Attempts by client code to get or set values that do not
		/// match the expected index type will result in undefined behavior.
		/// </summary>
		public virtual IList<long> AsLongList()
		{
			if(_longList == null)
			{
				_longList = NewWrapperLongList(this);
			}
			return _longList;
		}

		/// <summary>
		/// Returns a view over this list.  Attempts by client code to get or set values that do not
		/// match the expected index type will result in undefined behavior.
		/// </summary>
		public virtual IList<string> AsStringList()
		{
			if (_stringList == null)
			{
				return NewWrapperStringList(this);
			}
			return _stringList;
		}

		/// <summary>
		/// Returns a view over this list.  Attempts by client code to get or set values that do not
		/// match the expected index type will result in undefined behavior.
		/// </summary>
		public virtual IList<byte[]> AsBinaryList()
		{
			if(_binaryList == null)
			{
				return NewWrapperBinaryList(this);
			}
			return _binaryList;
		}

		#region list wrappers

		protected virtual IList<bool> NewWrapperBoolList(IPropertyList innerList)
		{
			return new BoolPropertyList(innerList);
		}

		protected virtual IList<int> NewWrapperIntList(IPropertyList innerList)
		{
			return new IntPropertyList(innerList);
		}

		protected virtual IList<double> NewWrapperDoubleList(IPropertyList innerList)
		{
			return new DoublePropertyList(innerList);
		}

		protected virtual IList<long> NewWrapperLongList(IPropertyList innerList)
		{
			return new LongPropertyList(innerList);
		}

		protected virtual IList<byte[]> NewWrapperBinaryList(IPropertyList innerList)
		{
			return new BinaryPropertyList(innerList);
		}

		protected virtual IList<string> NewWrapperStringList(IPropertyList innerList)
		{
			return new StringPropertyList(innerList);
		}


		#endregion


		#endregion

		#endregion

		#region IList<object> Members
		
		/// <summary>
		/// Returns an enumerator suitable for enumerating this list.
		/// </summary>
		public abstract IEnumerator<PropertyListEntry> GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
	}
}
