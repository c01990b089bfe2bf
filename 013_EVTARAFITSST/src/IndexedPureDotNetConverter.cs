/*
 * Converts between the indexed property map and list wrappers and the plain dictionaries and lists
 * they hold, and converts stored simple values to requested .NET types. ToUnderlyingType unwraps a
 * wrapper and records it in _cachedWrappers, keyed by its inner collection. FromUnderlyingType
 * consults that cache before building a new wrapper and stores any new one there, so unwrapping
 * and rewrapping the same collection can reuse one wrapper object. CanGetFromUnderlyingType
 * reports whether a conversion would succeed by attempting the same conversions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace EVTARA.FIT.SST
{
    public class IndexedPureDotNetConverter : UnderlyingTypeConverter
    {
        #region implemented abstract members of UnderlyingTypeConverter

        public override object ToUnderlyingType(object value)
        {
            if (value == null)
                return null;

            // Only map and list wrappers are unwrapped; every other SST type, simple values
            // included, is returned unchanged.
            var sstType = SSTUtils.GetSSTType(value);
            switch (sstType)
            {
                case SSTType.PropertyMap:
                    var underlyingMap = ((IndexedPropertyMap)value).InternalMap;
                    // Recording the wrapper against its inner map lets a later FromUnderlyingType
                    // call on that map look it up through TryGetCachedWrapper.
                    _cachedWrappers[underlyingMap] = value;
                    return underlyingMap;
                case SSTType.PropertyList:
                    var underlyingList = ((IndexedPropertyList)value).InternalList;
                    _cachedWrappers[underlyingList] = value;
                    return underlyingList;
                default:
                    return value;
            }
        }

        public override object FromUnderlyingType(object value, Type targetType)
        {
            if (value == null)
                return null;

            // The checks run in order: pass-through when the type already fits, then Base64
            // decoding, then wrapping, then general conversion.
            if (targetType.IsInstanceOfType(value) || targetType.IsAssignableFrom(value.GetType()))
                return value;

            // Strings bound for byte[] are decoded as Base64. This call sits outside the try
            // below, so a malformed string throws FormatException rather than yielding null.
            if (value is string && targetType == typeof(byte[]))
                return Convert.FromBase64String((string)value);

            if (targetType == typeof(IPropertyMap))
            {
                // A dictionary that is not an IDictionary<string, object> is not wrapped and falls
                // through to ChangeType, which normally fails there and yields null.
                if (value is IDictionary<string, object>)
                {
                    var wrappedMap = TryGetCachedWrapper<IPropertyMap>(value);
                    if (wrappedMap != null)
                        return wrappedMap;
                            
                    wrappedMap = new IndexedPropertyMap((IDictionary<string, object>)value);
                    _cachedWrappers[value] = wrappedMap;
                            
                    return wrappedMap;
                }
                else if (value is IPropertyMap)
                    return value;
            }
            else if (targetType == typeof(IPropertyList))
            {
                if (value is IList<object>)
                {
                    var wrappedList = TryGetCachedWrapper<IPropertyList>(value);
                    if (wrappedList != null)
                        return wrappedList;

                    wrappedList = new IndexedPropertyList((IList<object>)value);
                    _cachedWrappers[value] = wrappedList;

                    return wrappedList;
                }
                else if (value is IPropertyList)
                    return value;
            }

            try
            {
                // Invariant culture keeps parsing independent of the machine locale: "1.5" to
                // double gives 1.5 even where a comma is the decimal separator. Any exception is
                // swallowed and reported as null.
                return Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
            }
            catch { }

            return null;
        }

        public override bool CanGetFromUnderlyingType(object value, Type targetType)
        {
            if (value == null)
                return false;

            if (targetType.IsInstanceOfType(value) || targetType.IsAssignableFrom(value.GetType()))
                return true;
            
            // For the two wrapper targets, the answer comes from type tests alone and never falls
            // back to ChangeType.
            if (targetType == typeof(IPropertyMap))
                return value is IDictionary<string, object> || value is IPropertyMap;
            else if (targetType == typeof(IPropertyList))
                return value is IList<object> || value is IPropertyList;

            try
            {
                // Here the trial decode is inside the try, so a malformed string yields false.
                if (value is string && targetType == typeof(byte[]))
                {
                    Convert.FromBase64String((string)value);
                    return true;
                }

                // The converted value is discarded; only whether the call throws matters.
                Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);

                return true;
            }
            catch { }

            return false;
        }

        #endregion
    }
}
