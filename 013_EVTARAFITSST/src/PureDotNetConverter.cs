/*
 * Converts values between the PropertyMap and PropertyList wrappers and the raw dictionaries and
 * lists they hold. ToUnderlyingType unwraps a wrapper to its inner store and records the pair in
 * _cachedWrappers. FromUnderlyingType goes the other way: it reuses a cached wrapper when one
 * exists, and otherwise builds a new one. CanGetFromUnderlyingType runs the same checks in the
 * same order but only reports whether the conversion would succeed.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;

namespace EVTARA.FIT.SST
{
	/// <summary>
	/// An <see cref="UnderlyingTypeConverter"/>
	/// that stores PropertyMaps as IDictionary&lt;string,object&gt; and PropertyLists as
	/// IList&lt;object&gt;.
	/// </summary>
	public class PureDotNetConverter : UnderlyingTypeConverter
	{
		public override object ToUnderlyingType(object value)
		{
			if(value == null)
			{
				return null;
			}
			SSTType type = SSTUtils.GetSSTType(value);
			object rawVal;
			switch(type)
			{
				case SSTType.PropertyMap:
					rawVal =((PropertyMap)value).InternalMap;
					// Recording the wrapper lets a later FromUnderlyingType call on this raw map
					// return the same object instead of a second wrapper.
					_cachedWrappers[rawVal] = value;
					return rawVal;
				case SSTType.PropertyList:
					rawVal =((PropertyList)value).InternalList;
					_cachedWrappers[rawVal] = value;
					return rawVal;
				default:
					return value;
			}
		}

		public override object FromUnderlyingType(object value, Type targetType)
		{

			if (value == null)
			{
				return null;
			}
			if (targetType.IsInstanceOfType(value) || targetType.IsAssignableFrom(value.GetType()))
			{
				return value;
			}
			// Strings become byte[] by Base64 decoding, and this call sits outside the try below,
			// so a string that is not valid Base64 makes it throw.
			if(value is string && targetType == typeof(byte[]))
			{
				return Convert.FromBase64String((string) value);
			}
			if(targetType == typeof(IPropertyMap))
			{
				if (value is IDictionary<string, object>)
				{
					IPropertyMap val = TryGetCachedWrapper<IPropertyMap>(value);
					if(val != null)
					{
						return val;
					}
					val =
						new PropertyMap((IDictionary<string, object>)value);
					_cachedWrappers[value] = val;
					return val;
				}
				else if (value is IPropertyMap)
				{
					return value;
				}
			}
			if(targetType == typeof(IPropertyList))
			{
				if (value is IList<object>)
				{
					IPropertyList val = TryGetCachedWrapper<IPropertyList>(value);
					if (val != null)
					{
						return val;
					}
					val =
						new PropertyList((IList<object>)value);
					_cachedWrappers[value] = val;
					return val;
				}
				else if (value is IPropertyList)
				{
					return value;
				}
			}
			// This is the scalar fallback: for example, a stored long 5 requested as int gives 5.
			// Any failure returns null, which PropertyMap.GetProperty turns into default(T).
			try
			{
				return Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
			}
			catch
			{
				//no luck.
			}
			return null;
		}

		public override bool CanGetFromUnderlyingType(object value, Type targetType)
		{
			if (value == null)
			{
				return false;
			}
			if (targetType.IsInstanceOfType(value) || targetType.IsAssignableFrom(value.GetType()))
			{
				return true;
			}
			if (targetType == typeof(IPropertyMap))
			{
				return (value is IDictionary<string, object> || value is IPropertyMap);
			}
			if (targetType == typeof(IPropertyList))
			{
				return (value is IList<object> || value is IPropertyList);
			}
			try
			{
				if (value is string && targetType == typeof(byte[]))
				{
					// The decode is done only to test that the string is valid Base64, and its
					// result is discarded.
					Convert.FromBase64String((string) value);
					return true;
				}
				Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
				return true;
			}
			catch
			{
				//no luck.
			}
			return false;
		}
	}
}
