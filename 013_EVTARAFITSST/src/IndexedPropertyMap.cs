/*
 * A PropertyMap that adds a string indexer reading and writing the backing dictionary directly.
 * Nested raw dictionaries and lists are wrapped through IndexedPureDotNetConverter on read, and
 * child containers it creates are indexed variants, so the indexer is available at every nesting
 * level.
 */
using System;

namespace EVTARA.FIT.SST
{
    public class IndexedPropertyMap : PropertyMap
    {
        internal IndexedPropertyMap(System.Collections.Generic.IDictionary<string, object> data) 
            : base(data)
        {
            // This overrides the converter set by the base class, so the base class's reads and
            // the indexer's reads both wrap through the indexed converter.
            _converter = new IndexedPureDotNetConverter();
        }

        public IndexedPropertyMap()
            : base()
        {
            _converter = new IndexedPureDotNetConverter();
        }

        protected override IPropertyMap NewPropertyMap()
        {
            return new IndexedPropertyMap();
        }

        protected override IPropertyList NewPropertyList()
        {
            return new IndexedPropertyList();
        }

        public object this[string propertyName]
        {
            get
            {
                object returnVal = null;
                // A missing key yields null instead of throwing, so a stored null and an absent
                // name look the same to this getter.
                if (_map.ContainsKey(propertyName))
                {
                    returnVal = _map[propertyName];
                    if (returnVal is System.Collections.Generic.IDictionary<string, object>)
                        returnVal = _converter.FromUnderlyingType(returnVal, typeof(IPropertyMap));
                    else if (returnVal is System.Collections.Generic.IList<object>)
                        returnVal = _converter.FromUnderlyingType(returnVal, typeof(IPropertyList));
                }
                return returnVal;
            }
            set
            {
                var type = SSTUtils.GetSSTType(value);
                // The setter accepts only scalar SST types: maps, lists and unrecognized types
                // throw NotSupportedException. Accepted values go into the dictionary unchanged,
                // with no converter step.
                if (type == SSTType.Unknown || type == SSTType.PropertyMap || type == SSTType.PropertyList)
                    throw new NotSupportedException(string.Format("{0} is not a supported type for \"set\" operations.", value.GetType()));
                _map[propertyName] = value;
            }
        }
    }
}
