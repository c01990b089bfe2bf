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

        public override void FromXElement(XElement xelement)
        {
            _collection.Clear();
            foreach (XElement item in xelement.Elements())
            {
                _collection.Add((T)ValueFromXElement(item, typeof(T)));
            }
        }
    }
}
