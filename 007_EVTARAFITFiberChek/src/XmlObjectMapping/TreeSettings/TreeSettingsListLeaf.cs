using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;

namespace XmlObjectMapping.TreeSettings
{
    /// <summary>
    /// A list setting (an ObservableCollection); any change to the list is reported as a change of the setting.
    /// </summary>
    public class TreeSettingsListLeaf<T> : TreeSettingsItem
    {
        private readonly ObservableCollection<T> _collection = new ObservableCollection<T>();

        public TreeSettingsListLeaf(string name, PropertyChangedEventHandler changed)
            : base(name, changed)
        {
            _collection.CollectionChanged += (sender, e) => OnChanged();
        }

        public IList<T> Collection
        {
            get { return _collection; }
        }

        /// <summary>
        /// Adds an item given as XML, e.g. "&lt;TimeSpan&gt;00:00:05&lt;/TimeSpan&gt;".
        /// </summary>
        public void AddValueAsXml(string xml)
        {
            _collection.Add((T)ValueFromXElement(XElement.Parse(xml), typeof(T)));
        }

        public override XElement ToXElement()
        {
            return new XElement(Name, _collection.Select(item => ValueToXElement(typeof(T).Name, item)));
        }

        /// <summary>
        /// Replaces the items with those of the element (no change is reported when they are the same).
        /// </summary>
        public override void FromXElement(XElement xelement)
        {
            List<T> items = xelement.Elements().Select(item => (T)ValueFromXElement(item, typeof(T))).ToList();
            if (items.SequenceEqual(_collection))
            {
                return;
            }
            _collection.Clear();
            foreach (T item in items)
            {
                _collection.Add(item);
            }
        }
    }
}
