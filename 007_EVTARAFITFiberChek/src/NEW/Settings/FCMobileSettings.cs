/*
 * Extends the FCProAppSettings tree with three mobile UI leaves and exposes them through
 * IFCMobileUISettings: culture, preferred screen orientation, and whether to follow the system
 * orientation. The parameterless constructor runs the base constructor first. It then registers
 * each leaf in both _properties and _children under its own name. As a result, the path
 * constructor's FromXElement call sees the full tree with every default already in place.
 */
using EVTARA.FIT.FiberChek.NEW.Settings;

using System.Xml.Serialization;
using System.Xml.Linq;
using XmlObjectMapping;
using XmlObjectMapping.TreeSettings;
using XMOTSObjByVal = XmlObjectMapping.TreeSettings;

namespace EVTARA.FIT.FiberChek.NEW.Settings
{
    public class FCMobileSettings : FCProAppSettings, IFCMobileUISettings
    {
        private TreeSettingsLeaf<string> _culture;
        private TreeSettingsLeaf<ScreenOrientation> _preferredOrientation;
        private TreeSettingsLeaf<bool> _useSystemOrientation;
        
        public FCMobileSettings() 
        {
            // Defaults are given as text: an empty culture, orientation Auto, and system
            // orientation true.
            _culture = new TreeSettingsLeaf<string>("Culture", leaf_PropertyChanged, "");
            _properties.Add(_culture);
            _children.Add("Culture", _culture);
            _preferredOrientation = new TreeSettingsLeaf<ScreenOrientation>("PreferredOrientation", leaf_PropertyChanged, "Auto");
            _properties.Add(_preferredOrientation);
            _children.Add("PreferredOrientation", _preferredOrientation);
            _useSystemOrientation = new TreeSettingsLeaf<bool>("UseSystemOrientation", leaf_PropertyChanged, "true");
            _properties.Add(_useSystemOrientation);
            _children.Add("UseSystemOrientation", _useSystemOrientation);
        }

        /// <summary>
        /// Throws if the file cannot be loaded as XML, because there is no fallback in this
        /// constructor.
        /// </summary>
        public FCMobileSettings(string sourceFilePath) : this()
        {
            FromXElement(XDocument.Load(sourceFilePath).Root);
        }

		#region IFCMobileUISettings Members
		public string Culture 
		{ 
			get
			{return _culture.Value;}
			set
			{_culture.Value = value;}		
		}
        public ScreenOrientation PreferredOrientation 
        { 
            get 
            { 
                return _preferredOrientation.Value; 
            }
            set 
            { 
                _preferredOrientation.Value = value; 
            }
        }
        public bool UseSystemOrientation 
        { 
            get 
            { 
                return _useSystemOrientation.Value; 
            }
            set 
            { 
                _useSystemOrientation.Value = value; 
            }
        }
        #endregion

        #region TreeSettingsNode overrides

        /// <summary>
        /// Returns a default FCMobileSettings; parent and name are not passed on because this type
        /// has no constructor that takes them.
        /// </summary>
        protected override TreeSettingsNode New(TreeSettingsNode parent, string name)
        {
            return new FCMobileSettings();
        }

        #endregion

    }
}
