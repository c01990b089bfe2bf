using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;

namespace XmlObjectMapping.TreeSettings
{
    /// <summary>
    /// A branch of a settings tree: derived classes add their leaves and sub-branches to _properties (XML order)
    /// and _children (look-up by name) and hook their leaves to leaf_PropertyChanged.
    /// A changed leaf raises PropertyChanged on its node, and SettingChanged on its node and every node above it.
    /// </summary>
    public abstract class TreeSettingsNode : TreeSettingsItem, ITreeSettingsNode, INotifyPropertyChanged, INotifySettingChanged
    {
        protected readonly List<TreeSettingsItem> _properties = new List<TreeSettingsItem>();
        protected readonly Dictionary<string, TreeSettingsItem> _children = new Dictionary<string, TreeSettingsItem>();
        private readonly TreeSettingsNode _parent;

        protected TreeSettingsNode(TreeSettingsNode parent, string name)
            : base(name, null)
        {
            _parent = parent;
            XSourceName = name;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event SettingChangedEventHandler SettingChanged;

        /// <summary>
        /// Name of the XML element this node is written to and read from.
        /// </summary>
        public string XSourceName { get; protected set; }

        internal override string XName
        {
            get { return XSourceName; }
        }

        /// <summary>
        /// Creates a node of the derived type holding its defaults (used by Clone).
        /// </summary>
        protected abstract TreeSettingsNode New(TreeSettingsNode parent, string name);

        public ITreeSettingsNode Clone()
        {
            TreeSettingsNode clone = New(null, Name);
            clone.CopyFrom(this);
            return clone;
        }

        public void CopyFrom(ITreeSettingsNode other)
        {
            TreeSettingsNode source = (TreeSettingsNode)other;
            foreach (KeyValuePair<string, TreeSettingsItem> child in _children)
            {
                TreeSettingsItem sourceChild;
                if (source._children.TryGetValue(child.Key, out sourceChild))
                {
                    child.Value.CopyValueFrom(sourceChild);
                }
            }
        }

        internal override void CopyValueFrom(TreeSettingsItem other)
        {
            CopyFrom((TreeSettingsNode)other);
        }

        public override XElement ToXElement()
        {
            return new XElement(XSourceName, _properties.Select(item => item.ToXElement()));
        }

        /// <summary>
        /// Reads the settings found in the element; those it doesn't hold keep their values.
        /// </summary>
        public override void FromXElement(XElement xelement)
        {
            foreach (TreeSettingsItem item in _properties)
            {
                XElement element = xelement.Element(item.XName);
                if (element != null)
                {
                    item.FromXElement(element);
                }
            }
        }

        protected void leaf_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, e);
            }
            OnSettingChanged(e.PropertyName);
        }

        private void OnSettingChanged(string pathToLeaf)
        {
            SettingChangedEventHandler handler = SettingChanged;
            if (handler != null)
            {
                handler(this, pathToLeaf);
            }
            if (_parent != null)
            {
                _parent.OnSettingChanged(Name + "." + pathToLeaf);
            }
        }
    }
}
