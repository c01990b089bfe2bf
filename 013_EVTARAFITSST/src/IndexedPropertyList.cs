/*
 * A PropertyList whose integer indexer reads and writes the backing list directly. It uses
 * IndexedPureDotNetConverter to wrap nested raw dictionaries and lists on read, and the child
 * containers it creates are also indexed variants.
 */
namespace EVTARA.FIT.SST
{
    public class IndexedPropertyList : PropertyList
    {
        internal IndexedPropertyList(System.Collections.Generic.IList<object> list) 
            : base(list)
        {
            // This replaces the PureDotNetConverter assigned by the base field initializer, which
            // has already run by this point.
            _converter = new IndexedPureDotNetConverter();
        }

        public IndexedPropertyList()
        {
            _converter = new IndexedPureDotNetConverter();
        }

        protected override IPropertyList NewPropertyList()
        {
            return new IndexedPropertyList();
        }

        protected override IPropertyMap NewPropertyMap()
        {
            return new IndexedPropertyMap();
        }

        public object this[int index]
        {
            get
            {
                // Raw IDictionary<string, object> and IList<object> entries come back wrapped as
                // IPropertyMap or IPropertyList; any other value is returned as stored.
                var item = _list[index];
                if (item is System.Collections.Generic.IDictionary<string, object>)
                    item = _converter.FromUnderlyingType(item, typeof (IPropertyMap));
                else if (item is System.Collections.Generic.IList<object>)
                    item = _converter.FromUnderlyingType(item, typeof (IPropertyList));
                return item;
            }
            set
            {
                var type = SSTUtils.GetSSTType(value);
                // Only scalar SST types may be set here; maps, lists and unrecognized types throw
                // NotSupportedException, and accepted values are stored without passing through
                // the converter.
                if (type == SSTType.Unknown || type == SSTType.PropertyMap || type == SSTType.PropertyList)
                    throw new System.NotSupportedException(string.Format("{0} is not a supported type for \"set\" operations.", value.GetType()));
                _list[index] = value;
            }
        }
    }
}
