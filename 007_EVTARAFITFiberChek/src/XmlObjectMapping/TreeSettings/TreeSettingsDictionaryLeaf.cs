using System.Collections.Generic;
using System.Xml.Linq;

namespace XmlObjectMapping.TreeSettings
{
    /// <summary>
    /// A map setting; values may themselves be dictionaries.
    /// </summary>
    public class TreeSettingsDictionaryLeaf<TKey, TValue> : TreeSettingsItem
    {
        private readonly Dictionary<TKey, TValue> _collection = new Dictionary<TKey, TValue>();

        public TreeSettingsDictionaryLeaf(string name)
            : base(name, null)
        {
        }

        public IDictionary<TKey, TValue> Collection
        {
            get { return _collection; }
        }

        public override XElement ToXElement()
        {
            return ValueToXElement(Name, _collection);
        }

        public override void FromXElement(XElement xelement)
        {
            _collection.Clear();
            foreach (KeyValuePair<TKey, TValue> entry in (IDictionary<TKey, TValue>)ValueFromXElement(xelement, typeof(IDictionary<TKey, TValue>)))
            {
                _collection.Add(entry.Key, entry.Value);
            }
        }
    }
}
