/*
 * Presents a Newtonsoft JObject as a property map, reading and writing the wrapped object in place
 * through a NewtonsoftConverter that maps SST values to JTokens and back. Nested objects and
 * arrays come back as JSON-backed map and list wrappers, and containers created through the map
 * are JSON-backed as well. The JObject and the converter are protected, so subclasses can reach
 * them directly.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace EVTARA.FIT.SST
{
    [Obsolete]
    public class JSONPropertyMap : PropertyMapBase
    {
        protected JObject _json;

        public JSONPropertyMap()
            : this(new JObject())
        {
        }

        /// <summary>
        /// Although it is declared after the parameterless constructor, this initializer runs
        /// before either constructor body.
        /// </summary>
        protected NewtonsoftConverter _converter = new NewtonsoftConverter();

        public JSONPropertyMap(JObject json)
        {
            _json = json;
        }

        /// <summary>
        /// A missing name is not null: for {"a": null}, IsNull("a") is true but IsNull("b") is
        /// false.
        /// </summary>
        public override bool IsNull(string name)
        {
            var prop = _json.Property(name);
            if (prop == null)
                return false;

            var item = prop.Value;
            if (item == null)
                return true;

            if (item is JValue && ((JValue)item).Value == null)
                return true;

            return false;
        }

        public override void SetNull(string name)
        {
            _json[name] = new JValue((object)null);
        }

        /// <summary>
        /// Here presence means a non-null value, so {"a": null} gives false for "a". HasProperty
        /// and IsNull are therefore not opposites, and a missing name is false for both.
        /// </summary>
        public override bool HasProperty(string name)
        {
            var prop = _json.Property(name);
            if (prop == null)
                return false;

            var valueJ = prop.Value;
            if (valueJ == null)
                return false;
            
            // Any JObject or JArray counts as present; only a JValue whose value is null is
            // excluded.
            return !(valueJ is JValue) || ((JValue)valueJ).Value != null;
        }

        public override void ClearProperty(string name)
        {
            _json.Remove(name);
        }

        public override IEnumerable<string> PropertyNames
        {
            get { return _json.Properties().Select(p => p.Name); }
        }

        public override int PropertyCount
        {
            get { return _json.Count; }
        }

        public override SSTType GetPropertyType(string name)
        {
            JToken item = null;
            var prop = _json.Property(name);
            if (prop != null)
                item = prop.Value;
            // An absent name is reported as Unknown, the same as an unrecognized token kind.
            if (item == null)
                return SSTType.Unknown;
            else if (item is JValue)
                return SSTUtils.GetSSTType(((JValue)item).Value);
            else if (item is JObject)
                return SSTType.PropertyMap;
            else if (item is JArray)
                return SSTType.PropertyList;
            
            return SSTType.Unknown;
        }

        public override void ClearAll()
        {
            _json.RemoveAll();
        }

        public override bool IsReadOnly
        {
            get { return false; }
        }

        protected override T GetProperty<T>(string name)
        {
            // This key check keeps a missing name from reaching the converter; a missing name and
            // a JSON null both end as default(T).
            if (!((IDictionary<string, JToken>)_json).ContainsKey(name))
                return default(T);
            
            var item = _json[name];
            var result = _converter.FromUnderlyingType(item, typeof (T));

            if (result == null)
                return default(T);
            
            return (T)result;
        }

        protected override void SetProperty<T>(string name, T value)
        {
            // This overwrites or adds the name; a null value is stored as a JSON null token, so
            // the key stays present afterwards.
            _json[name] = (JToken)_converter.ToUnderlyingType(value);
        }

        protected override bool CanGetProperty<T>(string name)
        {
            // A missing name returns false before the converter is consulted.
            if (!((IDictionary<string, JToken>)_json).ContainsKey(name))
                return false;
            
            return _converter.CanGetFromUnderlyingType(_json[name], typeof (T));
        }

        protected override IPropertyMap NewPropertyMap()
        {
            return new JSONPropertyMap();
        }

        protected override IPropertyList NewPropertyList()
        {
            return new JSONPropertyList();
        }

        public override IEnumerator<PropertyMapEntry> GetEnumerator()
        {
            return GetEnumerable().GetEnumerator();
        }

        private IEnumerable<PropertyMapEntry> GetEnumerable()
        {
            // Walks the object's name/token pairs in order, unwrapping scalars and wrapping
            // containers through the converter before computing each entry's type.
            foreach (var item in _json)
            {
                var name = item.Key;
                object value = null;
                var jItem = item.Value;
                if (jItem is JValue)
                    value = ((JValue)jItem).Value;
                else if (jItem is JObject)
                    value = _converter.FromUnderlyingType(jItem, typeof (IPropertyMap));
                else if (jItem is JArray)
                    value = _converter.FromUnderlyingType(jItem, typeof (IPropertyList));
                yield return new PropertyMapEntry(name, value, SSTUtils.GetSSTType(value));
            }
        }

        internal JObject JSON
        {
            get { return _json; }
        }
    }
}
