using System;
using System.Collections.Generic;

[assembly: CLSCompliant(true)]
namespace EVTARA.FIT.SST
{
    /// <summary>
    /// Interface for all property maps.  Definitely limited at this point to containers for simple values.
    /// Accessor methods should all be named in a similar way so as to allow for dynamic type conversions
    /// from other languages in those systems that support re-entrant classes in the manner of python for
    /// instance.  This has performance penalties as method names would need to be determined and strings
    /// built which can be expensive.  Currently there is very little support for re-entrant or dynamically 
    /// typed systems to call these methods.  This is just a bit of future proofing for us.
    /// </summary>
    public interface IPropertyMap : IEnumerable<PropertyMapEntry>
    {
        #region boolean property/structure member access methods
        /// <summary>
        /// Gets the boolean property for the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        bool GetBool(string name);
        /// <summary>
        /// Sets the boolean property for the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        void SetBool(string name, bool value);
        /// <summary>
        /// Returns true if the property is a boolean.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        bool CanGetBool(string name);
        #endregion
        #region int property/structure member access methods
        /// <summary>
        /// Gets the int property for the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        int GetInt(string name);
        /// <summary>
        /// Sets the int property for the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        void SetInt(string name, int value);
        /// <summary>
        /// Returns true if the property is an int.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        bool CanGetInt(string name);
        #endregion
        #region double property/structure member access methods
        /// <summary>
        /// Gets the double property for the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        double GetDouble(string name);
        /// <summary>
        /// Sets the double property for the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        void SetDouble(string name, double value);
        /// <summary>
        /// Returns true if the property is a double.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        bool CanGetDouble(string name);
        #endregion
        #region long property/structure member access methods
        /// <summary>
        /// Gets the long property for the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        long GetLong(string name);
        /// <summary>
        /// Sets the long property for the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        void SetLong(string name, long value);
        /// <summary>
        /// Returns true if the property is a long.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        bool CanGetLong(string name);
        #endregion
        #region string property/structure member access methods
        /// <summary>
        /// Gets the string property for the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        string GetString(string name);
        /// <summary>
        /// Sets the string property for the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        void SetString(string name, string value);
        /// <summary>
        /// Returns true if the property is a string.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        bool CanGetString(string name);
        #endregion
        #region date time property/structure member access methods
        /// <summary>
        /// Gets the date time property for the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        DateTimeOffset GetDate(string name);
        /// <summary>
        /// Sets the date time property for the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        void SetDate(string name, DateTimeOffset value);
        /// <summary>
        /// Returns true if the property is a date time.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        bool CanGetDate(string name);
        #endregion
        #region binary property/structure member access methods
        /// <summary>
        /// Gets the binary property for the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        byte[] GetBinary(string name);
        /// <summary>
        /// Sets the binary property for the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        void SetBinary(string name, byte[] value);
        /// <summary>
        /// Returns true if the property is binary data.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        bool CanGetBinary(string name);
        #endregion
        #region property map property/structure member access methods
        /// <summary>
        /// Gets the property map property for the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        IPropertyMap GetPropertyMap(string name);
        /// <summary>
        /// Sets the property map property for the given name.
        /// </summary>
        /// <param name="name"></param>
        IPropertyMap SetNewPropertyMap(string name);
        /// <summary>
        /// Returns true if the property is a property map.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        bool CanGetPropertyMap(string name);
        #endregion
        #region property list property/structure member access methods
        /// <summary>
        /// Gets the property list property for the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        IPropertyList GetPropertyList(string name);
        /// <summary>
        /// Sets the property list property for the given name.
        /// </summary>
        /// <param name="name"></param>
        IPropertyList SetNewPropertyList(string name);
        /// <summary>
        /// Returns true if the property is a property list.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        bool CanGetPropertyList(string name);
        #endregion
        #region generic getterSetters

        /// <summary>
        /// Returns true if the given value is null.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        bool IsNull(string name);
        /// <summary>
        /// Sets the value at the key to null.
        /// </summary>
        /// <param name="name"></param>
        void SetNull(string name);
        /// <summary>
        /// Returns true if the bag has the given property.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        bool HasProperty(string name);
        /// <summary>
        /// Clears the property for the given name removing it from the bag.
        /// </summary>
        /// <param name="name"></param>
        void ClearProperty(string name);

        /// <summary>
        /// The names (properties) in this map.
        /// This will change over time as we add/remove stuff.
        /// </summary>
        IEnumerable<string> PropertyNames { get; }
        /// <summary>
        /// The numbers of properties in this map.
        /// </summary>
        int PropertyCount { get; }
        /// <summary>
        /// Gets the runtime type of the property with the given name such that it can be known at runtime
        /// what one of the Has, Can, Get, Set methods need to be called.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        SSTType GetPropertyType(string name);
        /// <summary>
        /// Clears all properties from this map.
        /// </summary>
        void ClearAll();
        /// <summary>
        /// Indicates whether this copy of the collection can be modified.
        /// </summary>
        bool IsReadOnly { get; }

        #endregion

    }
}
