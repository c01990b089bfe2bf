/*
 * Holds the StrataSync connection settings as a branch of the settings tree. It has a server type
 * leaf defaulting to Default and a base address leaf with a fixed default address. Both leaves are
 * built with the shared leaf_PropertyChanged handler and registered in _properties and _children
 * under their own names. The second constructor loads an XElement over these defaults.
 */
using System;
using System.Xml.Linq;
using EVTARA.FIT.FiberChek.Microscopes;
using XmlObjectMapping.TreeSettings;

namespace EVTARA.FIT.FiberChek.NEW.Settings
{
    public class StrataSync : TreeSettingsNode, IStrataSync
    {
        private TreeSettingsLeaf<StrataSyncServerType> _serverType;
        private TreeSettingsLeaf<string> _baseUrl;

        public StrataSync(TreeSettingsNode parent, string name)
            : base(parent, name)
        {
            _serverType = new TreeSettingsLeaf<StrataSyncServerType>("ServerType", leaf_PropertyChanged, "Default");
            _properties.Add(_serverType);
            _children.Add("ServerType", _serverType);
            _baseUrl = new TreeSettingsLeaf<string>("BaseUrl", leaf_PropertyChanged, "https://stratasync.example");
            _properties.Add(_baseUrl);
            _children.Add("BaseUrl", _baseUrl);            
            XSourceName = "StrataSync";
        }

        public StrataSync(XElement xelement, TreeSettingsNode parent, string name)
            : this(parent, name)
        {
            FromXElement(xelement);
        }

        #region IStrataSync Members

        public StrataSyncServerType ServerType
        {
            get { return _serverType.Value; }
            set { _serverType.Value = value; }
        }

        public String BaseUrl
        {
            get { return _baseUrl.Value; }
            set { _baseUrl.Value = value; }
        }

        #endregion

        public void CopyBranchFrom(StrataSync other)
        {
            CopyFrom(other);
        }

        /// <summary>
        /// Hides the base CloneBranch to return a typed StrataSync; the cast throws if Clone
        /// produces any other type.
        /// </summary>
        public new StrataSync CloneBranch()
        {
            return (StrataSync)Clone();
        }

        /// <summary>
        /// Passes parent and name through, so the new node matches how this branch's constructor
        /// builds it.
        /// </summary>
        protected override TreeSettingsNode New(TreeSettingsNode parent, string name)
        {
            return new StrataSync(parent, name);
        }
    }
}
