/*
 * Contract for a string-keyed bag of untyped values: names and a count to inspect it, Get, Set,
 * Remove and Clear to read and change entries, and typed getters that hand back a value as bool,
 * int, double, byte, string or DateTime. How names match and what a missing name returns are left
 * to implementations.
 */
#region Using

using System;
using System.Collections.Generic;

#endregion

namespace EVTARA.FIT.DotNetCommons.Collections
{
    public interface IPropertyBag
    {
        IEnumerable<string> PropertyNames { get; }
        int PropertyCount { get; }

        // Read
        bool HasProperty(string propertyName);
        object Get(string propertyName);

        // Write
        void Set(string propertyName, object value);

        // Deletion
        void Remove(string propertyName);
        void Clear();

        // Strongly-typed data accessors
        bool GetBool(string propertyName);
        int GetInt32(string propertyName);
        double GetDouble(string propertyName);
        byte GetByte(string propertyName);
        string GetString(string propertyName);
        DateTime GetDateTime(string propertyName);
    }

    
}
