using System.Collections.ObjectModel;

namespace XmlObjectMapping.TreeSettings
{
    /// <summary>
    /// A list setting that its users only read: its items come from the defaults or from the XML.
    /// </summary>
    public class TreeSettingsReadOnlyCollectionLeaf<T> : TreeSettingsListLeaf<T>
    {
        private readonly ReadOnlyCollection<T> _readOnly;

        public TreeSettingsReadOnlyCollectionLeaf(string name)
            : base(name, null)
        {
            _readOnly = new ReadOnlyCollection<T>(base.Collection);
        }

        public new ReadOnlyCollection<T> Collection
        {
            get { return _readOnly; }
        }
    }
}
