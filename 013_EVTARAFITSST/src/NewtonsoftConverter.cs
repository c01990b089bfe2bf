/*
 * Converts between SST values and Newtonsoft JTokens for the JSON-backed map and list. Scalars
 * become JValues and come back as their stored values. JSON-backed maps and lists hand over their
 * underlying JObject or JArray, and the converter records which wrapper belongs to each token so
 * that reading that token later returns the same wrapper instance.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVTARA.FIT.SST
{
    [Obsolete]
    public class NewtonsoftConverter : UnderlyingTypeConverter
    {
        #region implemented abstract members of UnderlyingTypeConverter

        public override object ToUnderlyingType(object value)
        {
            // Null maps to a JSON null token rather than C# null, so every successful result can
            // be cast to JToken.
            if (value == null)
                return new JValue((object)null);

            var sstType = SSTUtils.GetSSTType(value);
            if (sstType == SSTType.Unknown && value != null)
                throw new ArgumentException(string.Format("The type {0} is not supported", value.GetType().FullName));

            switch (sstType)
            {
                case SSTType.PropertyMap:
                    // The value must be a JSONPropertyMap here for the cast to succeed. Recording
                    // it against its JObject lets FromUnderlyingType hand back this same object
                    // for that token.
                    var jsonMap = ((JSONPropertyMap)value).JSON;
                    _cachedWrappers[jsonMap] = value;
                    return jsonMap;
                case SSTType.PropertyList:
                    var jsonList = ((JSONPropertyList)value).JSON;
                    _cachedWrappers[jsonList] = value;
                    return jsonList;
                default:
                    return new JValue(value);
            }
        }

        public override object FromUnderlyingType(object value, Type targetType)
        {
            JToken jValue = value as JToken;
            // Anything that is not a JToken, including null, converts to null.
            if (jValue == null)
                return null;

            var valueType = SSTUtils.GetSSTType(targetType);

            if (valueType == SSTType.Unknown)
                throw new ArgumentException(string.Format("The type {0} is not supported", targetType.FullName));

            switch (valueType)
            {
                case SSTType.PropertyMap:
                    var jMap = jValue as JObject;
                    if (jMap == null)
                        return null;
                    // This reuses a wrapper already recorded for the JObject, or else creates one
                    // and records it, so repeated reads of one nested object share a single
                    // wrapper.
                    var wrapper = TryGetCachedWrapper<IPropertyMap>(jMap);
                    if (wrapper == null)
                    {
                        wrapper = new JSONPropertyMap(jMap);
                        _cachedWrappers[jMap] = wrapper;
                    }
                    return wrapper;
                case SSTType.PropertyList:
                    var jList = jValue as JArray;
                    if (jList == null)
                        return null;
                    var list = TryGetCachedWrapper<IPropertyList>(jList);
                    if (list == null)
                    {
                        list = new JSONPropertyList(jList);
                        _cachedWrappers[jList] = list;
                    }
                    return list;
                default:
                    // Scalar targets get the JValue's stored value as is, without conversion to
                    // targetType; a JObject or JArray reaching this branch gives null.
                    var jVal = jValue as JValue;
                    if (jVal == null)
                        return null;
                    
                    return jVal.Value;
            }
        }

        /// <summary>
        /// Follows the same cases as FromUnderlyingType but checks only the token kind: a JObject
        /// for maps, a JArray for lists, a JValue for any scalar target. Non-tokens and unsupported
        /// targets give false instead of throwing.
        /// </summary>
        public override bool CanGetFromUnderlyingType(object value, Type targetType)
        {
            JToken jValue = value as JToken;
            if (jValue == null)
                return false;

            var valueType = SSTUtils.GetSSTType(targetType);

            if (valueType == SSTType.Unknown)
                return false;

            switch (valueType)
            {
                case SSTType.PropertyMap:
                    return jValue is JObject;
                case SSTType.PropertyList:
                    return jValue is JArray;
                default:
                    return jValue is JValue;
            }
        }

        #endregion
    }
}
