using System;
using System.Collections;
using System.Collections.Generic;

namespace EVTARA.FIT.SST
{
	/// <summary>
	/// Skeletal partial implementation base class for <see cref="IPropertyMap"/>.  Makes it easier
	/// to implement a new type of property map, especially when the concrete type can not be
	/// predicted ahead of time (entirely different underlying data store class, different assembly).
	/// </summary>
	public abstract class PropertyMapBase : IPropertyMap
	{
		#region IPropertyMap Members

		/// <summary>
		/// Returns true if the value at <paramref name="name"/> exists and is null.
		/// </summary>
		public abstract bool IsNull(string name);

		/// <summary>
		/// Sets the value at <paramref name="name"/> to the equivalent of <c>null</c> in the underlying
		/// storage.
		/// </summary>
		public abstract void SetNull(string name);

		/// <summary>
		/// Returns true if the item exists in the map, irrespective of its value.
		/// </summary>
		public abstract bool HasProperty(string name);

		/// <summary>
		/// Removes the property from the map.
		/// </summary>
		public abstract void ClearProperty(string name);

		/// <summary>
		/// Gets an enumerable over the property names for the values contained in this map.
		/// </summary>
		/// <remarks>If the underlying data store is modified while an enumerator over
		/// this enumerable is active, undefined behavior will result.</remarks>
		public abstract IEnumerable<string> PropertyNames { get; }

		/// <summary>
		/// Gets the number of properties in this map.
		/// </summary>
		public abstract int PropertyCount { get; }
		
		/// <summary>
		/// Gets the type of the value stored at <paramref name="name"/>
		/// </summary>
		public abstract SSTType GetPropertyType(string name);

		/// <summary>
		/// Clears all properties from this map.
		/// </summary>
		public abstract	void ClearAll();

		/// <summary>
		/// Returns true if this instance is read only, false otherwise.
		/// </summary>
		public abstract bool IsReadOnly { get; }
		#endregion

		#region abstract methods

		/// <summary>
		/// Gets the property out of the underlying data store.  If the property is missing or the
		/// value cannot be returned as <code>T</code>, whatever value is returned from
		/// <code>default(T)</code> is returned.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		protected abstract T GetProperty<T>(string name);

		/// <summary>
		///  Sets the property named <paramref name="name"/> to the value of <paramref name="value"/> in the
		///  underlying data store.  Overwrites any existing value.  The value is not checked for 
		///  <code>null</code>.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		protected abstract void SetProperty<T>(string name, T value);

		/// <summary>
		/// Returns true if the value exists at <paramref name="name"/> and it is possible to return
		/// the value as an object of type <code>T</code>.
		/// </summary>
		protected abstract bool CanGetProperty<T>(string name);
		
		/// <summary>
		/// Returns a new, empty PropertyMap.
		/// </summary>
		protected abstract IPropertyMap NewPropertyMap();

		/// <summary>
		/// Returns a new, empty PropertyList.
		/// </summary>
		protected abstract IPropertyList NewPropertyList();


		#endregion

		#region virtual methods

		/// <summary>
		/// Gets the value at <paramref name="name"/> as a <see cref="bool"/>.
		/// </summary>
		public virtual bool GetBool(string name)
		{
			return GetProperty<bool>(name);
		}

		/// <summary>
		/// Sets the value at <paramref name="name"/> to <paramref name="value"/>.
		/// </summary>
		public virtual void SetBool(string name, bool value)
		{
			SetProperty(name, value);
		}

		/// <summary>
		/// Returns true if the value exists at <paramref name="name"/> and it is possible
		/// to return the value at <paramref name="name"/> as the applicable type in
		/// a get**(String name) call.
		/// </summary>
		public virtual bool CanGetBool(string name)
		{
			return CanGetProperty<bool>(name);
		}

		/// <summary>
		/// Gets the value at <paramref name="name"/> as an <see cref="int"/>.
		/// </summary>
		public virtual int GetInt(string name)
		{
			return GetProperty<int>(name);
		}

		/// <summary>
		/// Sets the value at <paramref name="name"/> to <paramref name="value"/>.
		/// </summary>
		public virtual void SetInt(string name, int value)
		{
			SetProperty(name, value);
		}

		/// <summary>
		/// Returns true if the value exists at <paramref name="name"/> and it is possible
		/// to return the value at <paramref name="name"/> as the applicable type in
		/// a get**(String name) call.
		/// </summary>
		public virtual bool CanGetInt(string name)
		{
			return CanGetProperty<int>(name);
		}

		/// <summary>
		/// Gets the value at <paramref name="name"/> as a <see cref="double"/>.
		/// </summary>
		public virtual double GetDouble(string name)
		{
			return GetProperty<double>(name);
		}

		/// <summary>
		/// Sets the value at <paramref name="name"/> to <paramref name="value"/>.
		/// </summary>
		public virtual void SetDouble(string name, double value)
		{
			SetProperty(name, value);
		}

		/// <summary>
		/// Returns true if the value exists at <paramref name="name"/> and it is possible
		/// to return the value at <paramref name="name"/> as the applicable type in
		/// a get**(String name) call.
		/// </summary>
		public virtual bool CanGetDouble(string name)
		{
			return CanGetProperty<double>(name);
		}

		/// <summary>
		/// Gets the value at <paramref name="name"/> as a <see cref="long"/>.
		/// </summary>
		public virtual long GetLong(string name)
		{
			return GetProperty<long>(name);
		}

		/// <summary>
		/// Sets the value at <paramref name="name"/> to <paramref name="value"/>.
		/// </summary>
		public virtual void SetLong(string name, long value)
		{
			SetProperty(name, value);
		}

		/// <summary>
		/// Returns true if the value exists at <paramref name="name"/> and it is possible
		/// to return the value at <paramref name="name"/> as the applicable type in
		/// a get**(String name) call.
		/// </summary>
		public virtual bool CanGetLong(string name)
		{
			return CanGetProperty<long>(name);
		}

		/// <summary>
		/// Gets the value at <paramref name="name"/> as a <see cref="string"/>.
		/// </summary>
		public virtual string GetString(string name)
		{
			return GetProperty<string>(name);
		}

		/// <summary>
		/// Sets the value at <paramref name="name"/> to <paramref name="value"/>.
		/// </summary>
		public virtual void SetString(string name, string value)
		{
			SetProperty(name, value);
		}

		/// <summary>
		/// Returns true if the value exists at <paramref name="name"/> and it is possible
		/// to return the value at <paramref name="name"/> as the applicable type in
		/// a get**(String name) call.
		/// </summary>
		public virtual bool CanGetString(string name)
		{
			return CanGetProperty<string>(name);
		}

		/// <summary>
		/// Gets the value at <paramref name="name"/> as a <see cref="DateTimeOffset"/>.
		/// </summary>
		public virtual DateTimeOffset GetDate(string name)
		{
			return GetProperty<DateTimeOffset>(name);
		}

		/// <summary>
		/// Sets the value at <paramref name="name"/> to <paramref name="value"/>.
		/// </summary>
		public virtual void SetDate(string name, DateTimeOffset value)
		{
			SetProperty(name, value);
		}

		/// <summary>
		/// Returns true if the value exists at <paramref name="name"/> and it is possible
		/// to return the value at <paramref name="name"/> as the applicable type in
		/// a get**(String name) call.
		/// </summary>
		public virtual bool CanGetDate(string name)
		{
			return CanGetProperty<DateTimeOffset>(name);
		}

		/// <summary>
		/// Gets the value at <paramref name="name"/> as a byte array.
		/// </summary>
		public virtual byte[] GetBinary(string name)
		{
			return GetProperty<byte[]>(name);
		}

		/// <summary>
		/// Sets the value at <paramref name="name"/> to <paramref name="value"/>.
		/// </summary>
		public virtual void SetBinary(string name, byte[] value)
		{
			SetProperty(name, value);
		}

		

		/// <summary>
		/// Returns true if the value exists at <paramref name="name"/> and it is possible
		/// to return the value at <paramref name="name"/> as the applicable type in
		/// a get**(String name) call.
		/// </summary>
		public virtual bool CanGetBinary(string name)
		{
			return CanGetProperty<byte[]>(name);
		}

		/// <summary>
		/// Gets the value at <paramref name="name"/> as an <see cref="IPropertyMap"/>.
		/// </summary>
		public virtual IPropertyMap GetPropertyMap(string name)
		{
			return GetProperty<IPropertyMap>(name);
		}

		/// <summary>
		/// Creates a new, empty <see cref="IPropertyMap"/>, binds it to <paramref name="name"/>
		/// and returns it.
		/// </summary>
		public virtual IPropertyMap SetNewPropertyMap(string name)
		{
			IPropertyMap val = NewPropertyMap();
			SetProperty(name, val);
			return val;
		}


		/// <summary>
		/// Returns true if the value exists at <paramref name="name"/> and it is possible
		/// to return the value at <paramref name="name"/> as the applicable type in
		/// a get**(String name) call.
		/// </summary>
		public virtual bool CanGetPropertyMap(string name)
		{
			return CanGetProperty<IPropertyMap>(name);
		}

		/// <summary>
		/// Gets the value at <paramref name="name"/> as an <see cref="IPropertyList"/>.
		/// </summary>
		public virtual IPropertyList GetPropertyList(string name)
		{
			return GetProperty<IPropertyList>(name);
		}

		/// <summary>
		/// Creates a new, empty <see cref="IPropertyList"/>, binds it to <paramref name="name"/>
		/// and returns it.
		/// </summary>
		public virtual IPropertyList SetNewPropertyList(string name)
		{
			IPropertyList val = NewPropertyList();
			SetProperty(name, val);
			return val;
		}

		/// <summary>
		/// Returns true if the value exists at <paramref name="name"/> and it is possible
		/// to return the value at <paramref name="name"/> as the applicable type in
		/// a get**(String name) call.
		/// </summary>
		public virtual bool CanGetPropertyList(string name)
		{
			return CanGetProperty<IPropertyList>(name);
		}

		#endregion

		#region IPropertyMap Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public abstract IEnumerator<PropertyMapEntry> GetEnumerator();
		#endregion
	}
}
