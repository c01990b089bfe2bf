using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;

namespace XmlObjectMapping.TreeSettings
{
    /// <summary>
    /// A map setting; values may themselves be dictionaries. Any change made through Collection (to the map or to a
    /// dictionary it holds) is reported as a change of the setting.
    /// </summary>
    public class TreeSettingsDictionaryLeaf<TKey, TValue> : TreeSettingsItem
    {
        private readonly Dictionary<TKey, TValue> _collection = new Dictionary<TKey, TValue>();
        private readonly TreeSettingsDictionary<TKey, TValue> _reporting;

        public TreeSettingsDictionaryLeaf(string name, PropertyChangedEventHandler changed = null)
            : base(name, changed)
        {
            // The wrapper writes to _collection and reports each change through OnChanged;
            // Collection hands out only the wrapper.
            _reporting = new TreeSettingsDictionary<TKey, TValue>(_collection, OnChanged);
        }

        public IDictionary<TKey, TValue> Collection
        {
            get { return _reporting; }
        }

        public override XElement ToXElement()
        {
            return ValueToXElement(Name, _collection);
        }

        public override void FromXElement(XElement xelement)
        {
            // Clear and Add go through the wrapper, so a load is reported like an edit. If reading
            // the element throws, the map has already been cleared and stays empty.
            _reporting.Clear();
            foreach (KeyValuePair<TKey, TValue> entry in (IDictionary<TKey, TValue>)ValueFromXElement(xelement, typeof(IDictionary<TKey, TValue>)))
            {
                _reporting.Add(entry.Key, entry.Value);
            }
        }
    }
}
