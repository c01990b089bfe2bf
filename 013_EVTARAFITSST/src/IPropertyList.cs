using System;
using System.Collections.Generic;

namespace EVTARA.FIT.SST
{
    /// <summary>
    /// Interface for all property lists.  While there are still homogenous property lists all property lists
    /// should be accessed using this interface for cross language portability.  This allows for the list to be
    /// handled in a dynamically typed way which is necessary in javascript for instance.
    /// </summary>
    public interface IPropertyList : IEnumerable<PropertyListEntry>
    {

        #region list stuff
        /// <summary>
        /// The number of elements in the container.  May change over time.
        /// </summary>
        int Count { get; }
        /// <summary>
        /// Clear all elements in the container.
        /// </summary>
        void Clear();
        /// <summary>
        /// Method to remove the element at the index.
        /// </summary>
        /// <param name="index"></param>
        void RemoveAt(int index);
        #endregion

        #region generic getterSetters

        /// <summary>
        /// Returns true if the element of the list at the index is null.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        bool IsNull(int index);
        /// <summary>
        /// Sets the element of the list at the index to null.
        /// </summary>
        /// <param name="index"></param>
        void SetNull(int index);
        /// <summary>
        /// Gets the runtime type of the value at the index such that it can be known at runtime what one of 
        /// the Has, Can, Get, Set methods need to be called.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        SSTType GetPropertyType(int index);
        /// <summary>
        /// Indicates whether this copy of the collection can be modified.
        /// </summary>
        bool IsReadOnly { get; }


        #endregion

        #region boolean property/structure member access methods
        /// <summary>
        /// Gets the boolean property for the given index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        bool GetBool(int index);
        /// <summary>
        /// Sets the boolean property for the given index.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        void SetBool(int index, bool value);
        /// <summary>
        /// Inserts a new boolean at the index for this property map.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        void InsertBool(int index, bool value);
        /// <summary>
        /// Adds a new boolean at the end of this list with the given value.
        /// </summary>
        /// <param name="value"></param>
        void AddBool(bool value);
        /// <summary>
        /// Returns true if the given property is a boolean.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        bool CanGetBool(int index);
        #endregion
        #region int property/structure member access methods
        /// <summary>
        /// Gets the int property for the given index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        int GetInt(int index);
        /// <summary>
        /// Sets the int property for the given index.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        void SetInt(int index, int value);
        /// <summary>
        /// Inserts a new int at the index for this list.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        void InsertInt(int index, int value);
        /// <summary>
        /// Adds a new int at the end of this list with the given value.
        /// </summary>
        /// <param name="value"></param>
        void AddInt(int value);
        /// <summary>
        /// Returns true if the given property is an int.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        bool CanGetInt(int index);
        #endregion
        #region double property/structure member access methods
        /// <summary>
        /// Gets the double property for the given index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        double GetDouble(int index);
        /// <summary>
        /// Sets the double property for the given index.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        void SetDouble(int index, double value);
        /// <summary>
        /// Inserts a new double at the index for this list.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        void InsertDouble(int index, double value);
        /// <summary>
        /// Adds a new double at the end of this list with the given value.
        /// </summary>
        /// <param name="value"></param>
        void AddDouble(double value);
        /// <summary>
        /// Returns true if the given property is a double.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        bool CanGetDouble(int index);
        #endregion
        #region long property/structure member access methods
        /// <summary>
        /// Gets the long property for the given index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        long GetLong(int index);
        /// <summary>
        /// Sets the long property for the given index.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        void SetLong(int index, long value);
        /// <summary>
        /// Adds a new long after the index for this list.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        void InsertLong(int index, long value);
        /// <summary>
        /// Adds a new long at the end of this list with the given value.
        /// </summary>
        /// <param name="value"></param>
        void AddLong(long value);
        /// <summary>
        /// Returns true if the given property is a long.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        bool CanGetLong(int index);
        #endregion
        #region string property/structure member access methods
        /// <summary>
        /// Gets the string property for the given index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        string GetString(int index);
        /// <summary>
        /// Sets the string property for the given index.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        void SetString(int index, string value);
        /// <summary>
        /// Inserts a new string at the index for this list.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        void InsertString(int index, string value);
        /// <summary>
        /// Adds a new string at the end of this list with the given value.
        /// </summary>
        /// <param name="value"></param>
        void AddString(string value);
        /// <summary>
        /// Returns true if the given property is a string.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        bool CanGetString(int index);
        #endregion
        #region date time property/structure member access methods
        /// <summary>
        /// Gets the date time property for the given index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        DateTimeOffset GetDate(int index);
        /// <summary>
        /// Sets the date time property for the given index.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        void SetDate(int index, DateTimeOffset value);
        /// <summary>
        /// Inserts a new date at the index for this list.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        void InsertDate(int index, DateTimeOffset value);
        /// <summary>
        /// Adds a new date at the end of this list with the given value.
        /// </summary>
        /// <param name="value"></param>
        void AddDate(DateTimeOffset value);
        /// <summary>
        /// Returns true if the given property is a date time.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        bool CanGetDate(int index);
        #endregion
        #region binary property/structure member access methods
        /// <summary>
        /// Gets the binary property for the given index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        byte[] GetBinary(int index);
        /// <summary>
        /// Sets the binary property for the given index.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        void SetBinary(int index, byte[] value);
        /// <summary>
        /// Inserts a new binary at the index for this list.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        void InsertBinary(int index, byte[] value);
        /// <summary>
        /// Adds a new binary at the end of this list with the given value.
        /// </summary>
        /// <param name="value"></param>
        void AddBinary(byte[] value);
        /// <summary>
        /// Returns true if the given property is binary data.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        bool CanGetBinary(int index);
        #endregion
        #region property map property/structure member access methods
        /// <summary>
        /// Gets the property map property for the given index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        IPropertyMap GetPropertyMap(int index);
        /// <summary>
        /// Sets the property map property for the given index.
        /// </summary>
        /// <param name="index"></param>
        IPropertyMap SetNewPropertyMap(int index);
        /// <summary>
        /// Inserts a new empty property map at the index for this list.
        /// </summary>
        /// <param name="index"></param>
        IPropertyMap InsertNewPropertyMap(int index);
        /// <summary>
        /// Adds a new empty property map at the end of this list.
        /// </summary>
        IPropertyMap AddNewPropertyMap();
        /// <summary>
        /// Returns true if the given property is a property map.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        bool CanGetPropertyMap(int index);
        #endregion
        #region property list property/structure member access methods
        /// <summary>
        /// Gets the property list property for the given index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        IPropertyList GetPropertyList(int index);
        /// <summary>
        /// Sets the property list property for the given index.
        /// </summary>
        /// <param name="index"></param>
        IPropertyList SetNewPropertyList(int index);
        /// <summary>
        /// Inserts a new empty property list at the index for this list.
        /// </summary>
        /// <param name="index"></param>
        IPropertyList InsertNewPropertyList(int index);
        /// <summary>
        /// Adds a new empty property list at the end of this list.
        /// </summary>
        IPropertyList AddNewPropertyList();
        /// <summary>
        /// Returns true if the given property is a property list.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        bool CanGetPropertyList(int index);
        #endregion

        #region Homogenous Collections Backed by This

        IList<bool> AsBoolList();
        IList<int> AsIntList();
        IList<double> AsDoubleList();
        IList<long> AsLongList();
        IList<string> AsStringList();
        IList<byte[]> AsBinaryList();

        #endregion
    }
}
