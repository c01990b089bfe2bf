/*
 * Implements the property list over a plain IList<object>; values pass through a converter on the
 * way in and out. Raw IDictionary<string, object> and IList<object> entries are returned as map or
 * list wrappers by that converter. CopyFrom takes a direct path between two PropertyList instances
 * and otherwise defers to SSTUtils.Copy.
 */
using System;
using System.Collections.Generic;

namespace EVTARA.FIT.SST
{
    public class PropertyList : PropertyListBase
    {
        /// <summary>
        /// This is the backing store; it can be shared with other code through the internal
        /// constructor and InternalList.
        /// </summary>
        protected IList<object> _list;
        /// <summary>
        /// Subclasses may replace this converter, as the indexed variants do in their constructors.
        /// </summary>
        protected UnderlyingTypeConverter _converter = new PureDotNetConverter();

        /// <summary>
        /// The given list is wrapped by reference and is not copied.
        /// </summary>
        internal PropertyList(IList<object> list)
        {
            _list = list;
        }

        public PropertyList()
        {
            _list = new List<object>();
        }

        public override int Count
        {
            get { return _list.Count; }
        }

        public override void Clear()
        {
            _list.Clear();
        }

        public override void RemoveAt(int index)
        {
            var item = _list[index];

            _list.RemoveAt(index);
        }

        public override bool IsNull(int index)
        {
            return _list[index] == null;
        }

        public override void SetNull(int index)
        {
            _list[index] = null;
        }

        public override SSTType GetPropertyType(int index)
        {
            return SSTUtils.GetSSTType(_list[index]);
        }

        public override bool IsReadOnly
        {
            get { return false; }
        }

        public override IEnumerator<PropertyListEntry> GetEnumerator()
        {
            return GetEnumerable().GetEnumerator();
        }

        private IEnumerable<PropertyListEntry> GetEnumerable()
        {
            foreach (var value in _list)
            {
                object convVal = value;
                if (convVal is IDictionary<string, object>)
                    convVal = _converter.FromUnderlyingType(convVal, typeof(IPropertyMap));
                else if (convVal is IList<object>)
                    convVal = _converter.FromUnderlyingType(convVal, typeof (IPropertyList));
                yield return new PropertyListEntry(convVal, SSTUtils.GetSSTType(convVal));
            }
        }

        protected override T GetProperty<T>(int index)
        {
            var obj = _list[index];

            // A stored null returns default(T) without consulting the converter, so a null entry
            // read as int gives 0.
            if (obj == null)
                return default(T);
            
            return (T)_converter.FromUnderlyingType(obj, typeof(T));
        }

        protected override void SetProperty(int index, object value)
        {
            _list[index] = _converter.ToUnderlyingType(value);
        }

        protected override void InsertProperty(int index, object value)
        {
            _list.Insert(index, _converter.ToUnderlyingType(value));
        }

        protected override void AddProperty(object value)
        {
            _list.Add(_converter.ToUnderlyingType(value));
        }

        protected override bool CanGetProperty<T>(int index)
        {
            // An out-of-range index gives false rather than reaching the list indexer.
            if (index < 0 || index >= _list.Count)
                return false;

            var obj = _list[index];
            
            return _converter.CanGetFromUnderlyingType(obj, typeof (T));
        }

        protected override IPropertyList NewPropertyList()
        {
            return new PropertyList();
        }

        protected override IPropertyMap NewPropertyMap()
        {
            return new PropertyMap();
        }

        internal IList<object> InternalList
        {
            get
            {
                return _list;
            }
        }

        public void CopyFrom(IPropertyList other)
        {
            // Only another PropertyList takes the direct path; any other IPropertyList is copied
            // through SSTUtils.Copy.
            var otherList = other as PropertyList;
            if (otherList != null)
            {
                // Existing entries are discarded before the source entries are appended.
                _list.Clear();
                foreach (var item in otherList._list)
                {
                    var value = item;
                    // Each nested dictionary or list gets a new top-level container, so adding or
                    // removing its entries leaves the source untouched. Containers nested deeper
                    // are still shared, and scalars are added as the same references.
                    if (value is IDictionary<string, object>)
                        value = new Dictionary<string, object>((IDictionary<string, object>)value);
                    else if (value is IList<object>)
                        value = new List<object>((IList<object>)value);

                    _list.Add(value);
                }
            }
            else
                SSTUtils.Copy(other, this);
        }

        /// <summary>
        /// Each typed wrapper is constructed over this list's own backing store _list.
        /// </summary>
        protected override IList<bool> NewWrapperBoolList(IPropertyList innerList)
        {
            return new ObjectListWrapper<bool>(_list);
        }

        protected override IList<int> NewWrapperIntList(IPropertyList innerList)
        {
            return new ObjectListWrapper<int>(_list);
        }

        protected override IList<double> NewWrapperDoubleList(IPropertyList innerList)
        {
            return new ObjectListWrapper<double>(_list);
        }

        protected override IList<long> NewWrapperLongList(IPropertyList innerList)
        {
            return new ObjectListWrapper<long>(_list);
        }

        protected override IList<string> NewWrapperStringList(IPropertyList innerList)
        {
            return new ObjectListWrapper<string>(_list);
        }

        protected override IList<byte[]> NewWrapperBinaryList(IPropertyList innerList)
        {
            return new ObjectListWrapper<byte[]>(_list);
        }
    }
}
