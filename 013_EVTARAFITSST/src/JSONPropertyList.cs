/*
 * Presents a Newtonsoft JArray as a property list, reading and writing the wrapped array in place
 * through a per-instance NewtonsoftConverter that turns SST values into JTokens and back. Nested
 * JObject and JArray elements surface as JSON-backed map and list wrappers, and new children
 * created through this list are JSON-backed too. The JSON property returns the same array
 * reference, so edits through either route affect one array.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVTARA.FIT.SST
{
    [Obsolete]
    public class JSONPropertyList : PropertyListBase
    {
        private JArray _json;
        private NewtonsoftConverter _converter = new NewtonsoftConverter();

        /// <summary>
        /// The given array is wrapped by reference and is not copied.
        /// </summary>
        public JSONPropertyList(JArray json)
        {
            _json = json;
        }

        public JSONPropertyList()
            : this(new JArray())
        {
            
        }

        public override int Count
        {
            get { return _json.Count; }
        }

        public override void Clear()
        {
            _json.Clear();
        }

        public override void RemoveAt(int index)
        {
            _json.RemoveAt(index);
        }

        public override bool IsNull(int index)
        {
            var item = _json[index];
            // Both a C# null token and a JValue holding a JSON null count as null.
            if (item == null)
                return true;

            if (item is JValue && ((JValue)item).Value == null)
                return true;

            return false;
        }

        public override void SetNull(int index)
        {
            _json[index] = new JValue((object)null);
        }

        /// <summary>
        /// Scalars are classified from the JValue's stored .NET value, while a JObject maps
        /// straight to PropertyMap and a JArray to PropertyList.
        /// </summary>
        public override SSTType GetPropertyType(int index)
        {
            var item = _json[index];
            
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

        public override bool IsReadOnly
        {
            get { return false; }
        }

        protected override T GetProperty<T>(int index)
        {
            var item = _json[index];
            var result = _converter.FromUnderlyingType(item, typeof (T));

            // A null conversion, such as a JSON null or a token of the wrong kind, becomes
            // default(T); for T = int that reads as 0.
            if (result == null)
                return default(T);

            return (T)result;
        }

        protected override void SetProperty(int index, object value)
        {
            // The cast holds because ToUnderlyingType returns a JToken for every value it accepts,
            // including JValue(null) for null.
            _json[index] = (JToken)_converter.ToUnderlyingType(value);
        }

        protected override void InsertProperty(int index, object value)
        {
            _json.Insert(index, (JToken)_converter.ToUnderlyingType(value));
        }

        protected override void AddProperty(object value)
        {
            _json.Add((JToken)_converter.ToUnderlyingType(value));
        }

        protected override bool CanGetProperty<T>(int index)
        {
            return _converter.CanGetFromUnderlyingType(_json[index], typeof(T));
        }

        protected override IPropertyList NewPropertyList()
        {
            return new JSONPropertyList();
        }

        protected override IPropertyMap NewPropertyMap()
        {
            return new JSONPropertyMap();
        }

        public override IEnumerator<PropertyListEntry> GetEnumerator()
        {
            return GetEnumerable().GetEnumerator();
        }

        /// <summary>
        /// Scalars are unwrapped to their raw values and containers become converter wrappers, and
        /// each entry's type is computed from that converted value.
        /// </summary>
        private IEnumerable<PropertyListEntry> GetEnumerable()
        {
            foreach (var item in _json)
            {
                object value = null;
                if (item is JValue)
                    value = ((JValue)item).Value;
                else if (item is JObject)
                    value = _converter.FromUnderlyingType(item, typeof (IPropertyMap));
                else if (item is JArray)
                    value = _converter.FromUnderlyingType(item, typeof (IPropertyList));
                yield return new PropertyListEntry(value, SSTUtils.GetSSTType(value));
            }
        }

        internal JArray JSON
        {
            get { return _json; }
        }
    }
}
