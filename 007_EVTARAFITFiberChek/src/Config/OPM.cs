using System;
using System.Xml.Linq;
using System.Collections.ObjectModel;

using XmlObjectMapping.TreeSettings;

namespace EVTARA.FIT.FiberChek.Config
{
    /// <summary>
    /// Configuration settings related to optical power meter functionality.
    /// </summary>
    public class OPM : TreeSettingsNode, IOPM, System.ComponentModel.INotifyPropertyChanged
    {
       #region Members

        /// <summary>
        /// The auto-log intervals available for selection.
        /// </summary>
        private TreeSettingsReadOnlyCollectionLeaf<TimeSpan> _availableAutoLogIntervals;

        /// <see cref="BriefButtonPressDurMS"/>
        private TreeSettingsLeaf<int> _briefButtonPressDurMS;

        /// <see cref="ButtonHoldDurMS"/>
        private TreeSettingsLeaf<int> _buttonHoldDurMS;

        /// <see cref="RequestReadingIntervalMS"/>
        private TreeSettingsLeaf<int> _requestReadingIntervalMS;

        /// <see cref="PauseReadingDurMS"/>
        private TreeSettingsLeaf<int> _pauseReadingDurMS;

        #endregion    // members   

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent">Parent node</param>
        /// <param name="name">Node loop-up name unique among its siblings</param>
        public OPM(TreeSettingsNode parent, string name) : base(parent, name)
        {
            _availableAutoLogIntervals = new TreeSettingsReadOnlyCollectionLeaf<TimeSpan>("AvailableAutoLogIntervals");

            _availableAutoLogIntervals.AddValueAsXml("<TimeSpan>00:00:05</TimeSpan>");                  // TimeSpan.FromSeconds(5)
            _availableAutoLogIntervals.AddValueAsXml("<TimeSpan>00:00:15</TimeSpan>");                  // TimeSpan.FromSeconds(15)
            _availableAutoLogIntervals.AddValueAsXml("<TimeSpan>00:00:30</TimeSpan>");                  // TimeSpan.FromSeconds(30)
            _availableAutoLogIntervals.AddValueAsXml("<TimeSpan>00:01:00</TimeSpan>");                  // TimeSpan.FromSeconds(60)
            _availableAutoLogIntervals.AddValueAsXml("<TimeSpan>00:05:00</TimeSpan>");                  // TimeSpan.FromMinutes(5)
            _availableAutoLogIntervals.AddValueAsXml("<TimeSpan>00:15:00</TimeSpan>");                  // TimeSpan.FromMinutes(15)
            _availableAutoLogIntervals.AddValueAsXml("<TimeSpan>00:30:00</TimeSpan>");                  // TimeSpan.FromMinutes(30)

            _properties.Add(_availableAutoLogIntervals);
            _children.Add("AvailableAutoLogIntervals", _availableAutoLogIntervals);

            _briefButtonPressDurMS = new TreeSettingsLeaf<int>("BriefButtonPressDurMS", leaf_PropertyChanged, "1000");
            _properties.Add(_briefButtonPressDurMS);
            _children.Add("BriefButtonPressDurMS", _briefButtonPressDurMS);

            _buttonHoldDurMS = new TreeSettingsLeaf<int>("ButtonHoldDurMS", leaf_PropertyChanged, "2000");
            _properties.Add(_buttonHoldDurMS);
            _children.Add("ButtonHoldDurMS", _buttonHoldDurMS);

            _requestReadingIntervalMS = new TreeSettingsLeaf<int>("RequestReadingIntervalMS", leaf_PropertyChanged, "200");
            _properties.Add(_requestReadingIntervalMS);
            _children.Add("RequestReadingIntervalMS", _requestReadingIntervalMS);

            _pauseReadingDurMS = new TreeSettingsLeaf<int>("PauseReadingDurMS", leaf_PropertyChanged, "2000");
            _properties.Add(_pauseReadingDurMS);
            _children.Add("PauseReadingDurMS", _pauseReadingDurMS);

            XSourceName = "OPM";
        }

        /// <summary>
        /// Constructor that initializes the node by parsing the specified 'xelement'.
        /// </summary>
        /// <param name="xelement">XML element to parse</param>
        /// <param name="parent">Parent node</param>
        /// <param name="name">Node loop-up name unique among its siblings</param>
        /// <exception cref="TreeSettingsParsingException"/>
        /// <exception cref="InvalidOperationException"/>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentException"/>
        public OPM(XElement xelement, TreeSettingsNode parent, string name) : this(parent, name)
        {
            FromXElement(xelement);
        }

        #endregion    // constructors

        #region Properties

        /// <see cref="EVTARA.FIT.FiberChek.Config.IOPM.AvailableAutoLogIntervals"/>
        public ReadOnlyCollection<TimeSpan> AvailableAutoLogIntervals
        {
            get { return _availableAutoLogIntervals.Collection; }
        }

        /// <see cref="EVTARA.FIT.FiberChek.Config.IOPM.BriefButtonPressDurMS"/>
        public int BriefButtonPressDurMS
        {
            get { return _briefButtonPressDurMS.Value; }
        }

        /// <see cref="EVTARA.FIT.FiberChek.Config.IOPM.ButtonHoldDurMS"/>
        public int ButtonHoldDurMS
        {
            get { return _buttonHoldDurMS.Value; }
        }

        /// <see cref="EVTARA.FIT.FiberChek.Config.IOPM.RequestReadingIntervalMS"/>
        public int RequestReadingIntervalMS
        {
            get { return _requestReadingIntervalMS.Value; }
        }

        /// <see cref="EVTARA.FIT.FiberChek.Config.IOPM.PauseReadingDurMS"/>
        public int PauseReadingDurMS
        {
            get { return _pauseReadingDurMS.Value; }
        }

        #endregion     // properties

        #region Methods

        /// <summary>
        /// Copies the settings of another OPM branch into 
        /// this one, overwriting whatever existing settings
        /// this one has (if any).
        /// </summary>
        /// <param name="other">Other OPM branch to copy</param>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentException"/>
        public void CopyBranchFrom(OPM other)
        {
            ((ITreeSettingsNode)this).CopyFrom(other);
        }

        /// <summary>
        /// Clones the OPM branch.
        /// </summary>
        /// <returns>The clone's root node</returns>
        public OPM CloneBranch()
        {
            return (OPM)((ITreeSettingsNode)this).Clone();
        }

        /// <see cref="TreeSettingsNode.New"/>
        protected override TreeSettingsNode New(TreeSettingsNode parent, string name)
        {
            return new OPM(parent, name);
        }

        #endregion    // methods
    }
}
