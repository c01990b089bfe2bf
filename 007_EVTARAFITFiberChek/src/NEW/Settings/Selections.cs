/*
 * Holds the current selections as a settings branch. It covers the chosen microscope, two lookup
 * maps, preferred live and inspected magnifications, and whether scratch view and overlays are
 * shown. Scalar leaves follow the usual pattern of a name, the shared change handler and a text
 * default, registered in both _properties and _children. The two maps are
 * TreeSettingsDictionaryLeaf instances exposed only through getters that return their Collection.
 * Callers therefore change a map by adding, removing or replacing entries, not by assigning a new
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using EVTARA.FIT.FiberChek.Microscopes;
using XmlObjectMapping.TreeSettings;
using System.Collections;

namespace EVTARA.FIT.FiberChek.NEW.Settings
{
    public class Selections : TreeSettingsNode, ISelections
    {
        private TreeSettingsLeaf<string> _microscope;
        private TreeSettingsDictionaryLeaf<MicroscopeType, string> _micTypeToProfNameMap;
        private TreeSettingsDictionaryLeaf<string, IDictionary<FiberType, string>> _micNameToCalsMap;
        private TreeSettingsLeaf<MagnificationType> _preferredLiveMag;
        private TreeSettingsLeaf<MagnificationType> _preferredInspectedMag;
        private TreeSettingsLeaf<bool> _showScratchView;
        private TreeSettingsLeaf<bool> _showOverlays;

        public Selections(TreeSettingsNode parent, string name)
            : base(parent, name)
        {
            // Microscope has no default argument, so its initial value is whatever the leaf
            // supplies on its own.
            _microscope = new TreeSettingsLeaf<string>("Microscope", leaf_PropertyChanged);
            _properties.Add(_microscope);
            _children.Add("Microscope", _microscope);

            // Keyed by MicroscopeType with one string per type; like the other map, it is created
            // without a default argument.
            _micTypeToProfNameMap = new TreeSettingsDictionaryLeaf<MicroscopeType, string>("MicTypeToProfNameMap", leaf_PropertyChanged);
            _properties.Add(_micTypeToProfNameMap);
            _children.Add("MicTypeToProfNameMap", _micTypeToProfNameMap);

            // A nested map in which each string key holds its own IDictionary keyed by FiberType,
            // so one key can carry a separate string for each fiber type.
            _micNameToCalsMap = new TreeSettingsDictionaryLeaf<string, IDictionary<FiberType, string>>("MicNameToCalsMap", leaf_PropertyChanged);
            _properties.Add(_micNameToCalsMap);
            _children.Add("MicNameToCalsMap", _micNameToCalsMap);

            // Both magnification preferences default to High.
            _preferredLiveMag = new TreeSettingsLeaf<MagnificationType>("PreferredLiveMag", leaf_PropertyChanged, "High");
            _properties.Add(_preferredLiveMag);
            _children.Add("PreferredLiveMag", _preferredLiveMag);
            _preferredInspectedMag = new TreeSettingsLeaf<MagnificationType>("PreferredInspectedMag", leaf_PropertyChanged, "High");
            _properties.Add(_preferredInspectedMag);
            _children.Add("PreferredInspectedMag", _preferredInspectedMag);
            _showScratchView = new TreeSettingsLeaf<bool>("ShowScratchView", leaf_PropertyChanged, "False");
            _properties.Add(_showScratchView);
            _children.Add("ShowScratchView", _showScratchView);
            _showOverlays = new TreeSettingsLeaf<bool>("ShowOverlays", leaf_PropertyChanged, "True");
            _properties.Add(_showOverlays);
            _children.Add("ShowOverlays", _showOverlays);
            XSourceName = "Selections";
        }

        public Selections(XElement xelement, TreeSettingsNode parent, string name)
            : this(parent, name)
        {
            FromXElement(xelement);
        }

        public String Microscope
        {
            get { return _microscope.Value; }
            set 
            {
                _microscope.Value = value; 
            }
        }

        /// <summary>
        /// There is no setter, so callers work through the returned dictionary.
        /// </summary>
        public IDictionary<MicroscopeType, string> MicTypeToProfNameMap
        {
            get { return _micTypeToProfNameMap.Collection; }
        }

        public IDictionary<string, IDictionary<FiberType, string>> MicNameToCalsMap
        {
            get { return _micNameToCalsMap.Collection; }
        }

        public MagnificationType PreferredLiveMag
        {
            get { return _preferredLiveMag.Value; }
            set 
            {
                _preferredLiveMag.Value = value; 
            }
        }

        public MagnificationType PreferredInspectedMag
        {
            get { return _preferredInspectedMag.Value; }
            set 
            {
                _preferredInspectedMag.Value = value;
            }
        }

        public bool ShowScratchView
        {
            get { return _showScratchView.Value; }
            set
            {
                _showScratchView.Value = value; 
            }
        }

        public bool ShowOverlays
        {
            get { return _showOverlays.Value; }
            set
            {
                _showOverlays.Value = value;
            }
        }

        public void CopyBranchFrom(Selections other)
        {
            CopyFrom(other);
        }

        /// <summary>
        /// The cast throws InvalidCastException if Clone returns anything other than a Selections.
        /// </summary>
        public new Selections CloneBranch()
        {
            return (Selections)Clone();
        }

        /// <summary>
        /// Keeps the given parent and name, because the branch constructors require both.
        /// </summary>
        protected override TreeSettingsNode New(TreeSettingsNode parent, string name)
        {
            return new Selections(parent, name);
        }
    }
}
