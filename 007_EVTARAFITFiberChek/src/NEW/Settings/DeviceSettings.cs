using System;
using System.Xml.Linq;
using XmlObjectMapping;
using XmlObjectMapping.TreeSettings;

namespace EVTARA.FIT.FiberChek.NEW.Settings
{
	/// <summary>
	/// Represents the AutoFocus settings. 
	/// </summary>
	public class AutoFocus : TreeSettingsNode, IAutoFocus
	{
		/// <summary>
		/// Attribute of the AutoFocus settings.
		/// </summary>
		private TreeSettingsLeaf<bool> _runOnInsert;

		/// <summary>
		/// Attribute of the AutoFocus settings.
		/// </summary>
		private TreeSettingsLeaf<bool> _testOnAutoFocus;

		/// <summary>
		/// CONSTRUCTOR
		/// ATTRIBUTE: Construct Autofocus from provided TreeSettingsNode for the parent and provided name.
		/// ASSUMES: Provided XML data tree will not contain a “Name” element for this one element.
		/// </summary>
		/// <param name="parent">The parent of node.</param>
		/// <param name="name">The name of the node.</param>
		public AutoFocus(TreeSettingsNode parent, string name)
			: base(parent, name)
		{
			this._runOnInsert = new TreeSettingsLeaf<bool>("RunOnInsert", this.leaf_PropertyChanged, "False");
			this._properties.Add(this._runOnInsert);
			this._children.Add("RunOnInsert", this._runOnInsert);

			this._testOnAutoFocus = new TreeSettingsLeaf<bool>("TestOnAutoFocus", this.leaf_PropertyChanged, "False");
			this._properties.Add(this._testOnAutoFocus);
			this._children.Add("TestOnAutoFocus", this._testOnAutoFocus);

			this.XSourceName = "AutoFocus";
		}

		/// <summary>
		/// CONSTRUCTOR
		/// ATTRIBUTE: Construct this setting from provided XML and node connectivity data.
		/// </summary>
		/// <param name="xelement">the xml to construct based on.</param>
		/// <param name="parent">The parent of node.</param>
		/// <param name="name">The name of the node.</param>
		public AutoFocus(XElement xelement, TreeSettingsNode parent, string name)
			: this(parent, name)
		{
			this.FromXElement(xelement);
		}

		/// <summary>
		/// RunOnInsert property 
		/// </summary>
		public bool RunOnInsert
		{
			get { return this._runOnInsert.Value; }
			set { this._runOnInsert.Value = value; }
		}

		/// <summary>
		/// TestOnAutoFocus property 
		/// </summary>
		public bool TestOnAutoFocus
		{
			get { return this._testOnAutoFocus.Value; }
			set { this._testOnAutoFocus.Value = value; }
		}

		#region IAutoFocus

		/// <summary>
		/// ATTRIBUTE: Copies the specified other branch.
		/// </summary>
		/// <param name="other">Other branch.</param>
		public void CopyBranchFrom(AutoFocus other)
		{
			((ITreeSettingsNode)this).CopyFrom(other);
		}

		/// <summary>
		/// ATTRIBUTE: Clones this branch.
		/// </summary>
		/// <returns>the cloned settings branch.</returns>
		public AutoFocus CloneBranch()
		{
			return (AutoFocus)((ITreeSettingsNode)this).Clone();
		}

		/// <summary>
		/// Create a new instance from the base class. used for the Cloned function.
		/// </summary>
		/// <param name="parent">The parent of node.</param>
		/// <param name="name">The name of the node.</param>
		/// <returns>A new instance of this class.</returns>
		protected override TreeSettingsNode New(TreeSettingsNode parent, string name)
		{
			return new AutoFocus(parent, name);
		}
		#endregion
	}

	/// <summary>
	/// Represents the P5000i settings. 
	/// </summary>
	public class P5000i : TreeSettingsNode, IP5000i
	{
		/// <summary>
		/// Attribute of the P5000i settings. Whether to find defects outside the zone.
		/// </summary>
		private TreeSettingsLeaf<bool> _findDefectsOutsizeZones;

		/// <summary>
		/// CONSTRUCTOR
		/// ATTRIBUTE: Construct P5000i from provided TreeSettingsNode for the parent and provided name.
		/// ASSUMES: Provided XML data tree will not contain a “Name” element for this one element.
		/// </summary>
		/// <param name="parent">The parent of node.</param>
		/// <param name="name">The name of the node.</param>
		public P5000i(TreeSettingsNode parent, string name)
			: base(parent, name)
		{
			this._findDefectsOutsizeZones = new TreeSettingsLeaf<bool>("FindDefectsOutsizeZones", this.leaf_PropertyChanged, "True");
			this._properties.Add(this._findDefectsOutsizeZones);
			this._children.Add("FindDefectsOutsizeZones", this._findDefectsOutsizeZones);

			this.XSourceName = "P5000i";
		}

		/// <summary>
		/// CONSTRUCTOR
		/// ATTRIBUTE: Construct this setting from provided XML and node connectivity data.
		/// </summary>
		/// <param name="xelement">the xml to construct based on.</param>
		/// <param name="parent">The parent of node.</param>
		/// <param name="name">The name of the node.</param>
		public P5000i(XElement xelement, TreeSettingsNode parent, string name)
			: this(parent, name)
		{
			this.FromXElement(xelement);
		}

		/// <summary>
		/// FindDefectsOutsizeZones property 
		/// </summary>
		public bool FindDefectsOutsizeZones
		{
			get { return this._findDefectsOutsizeZones.Value; }
			set { this._findDefectsOutsizeZones.Value = value; }
		}

		#region IP5000i

		/// <summary>
		/// ATTRIBUTE: Copies the specified other branch.
		/// </summary>
		/// <param name="other">Other branch.</param>
		public void CopyBranchFrom(P5000i other)
		{
			((ITreeSettingsNode)this).CopyFrom(other);
		}

		/// <summary>
		/// ATTRIBUTE: Clones this branch.
		/// </summary>
		/// <returns>the cloned settings branch.</returns>
		public P5000i CloneBranch()
		{
			return (P5000i)((ITreeSettingsNode)this).Clone();
		}

		/// <summary>
		/// Create a new instance from the base class. used for the Cloned function.
		/// </summary>
		/// <param name="parent">The parent of node.</param>
		/// <param name="name">The name of the node.</param>
		/// <returns>A new instance of this class.</returns>
		protected override TreeSettingsNode New(TreeSettingsNode parent, string name)
		{
			return new P5000i(parent, name);
		}
		#endregion
	}

	/// <summary>
	/// Represents settings for the 'Items[#].TWS.Centration' sub-tree of settings items.
	/// </summary>
	public class Centration : TreeSettingsNode, ICentration
	{
		/// <summary>
		/// Attribute of the Centration settings. Performs a centration check on all tips, where centration being the relative lateral alignment of the endface core relative to the center of the tip.
		/// </summary>
		private TreeSettingsLeaf<bool> _enableTest;

		/// <summary>
		/// Attribute of the Centration settings. This limit is used to determine whether the test has passed or failed.
		/// If the horizontal distance between the center of the tip and center of the core of the fiber is within the limit, the test has passed.
		/// If the distance is greater than or equal to the limit, the test has failed.
		/// </summary>
		private TreeSettingsLeaf<double> _horizontalLimit;

		/// <summary>
		/// Attribute of the Centration settings. This limit is used to determine whether the test has passed or failed.
		/// If the vertical distance between the center of the tip and center of the core of the fiber is within the limit, the test has passed.
		/// If the distance is greater than or equal to the limit, the test has failed.
		/// </summary>
		private TreeSettingsLeaf<double> _verticalLimit;

		/// <summary>
		/// CONSTRUCTOR
		/// ATTRIBUTE: Construct Centration from provided TreeSettingsNode for the parent and provided name.
		/// ASSUMES: Provided XML data tree will not contain a “Name” element for this one element.
		/// </summary>
		/// <param name="parent">The parent of node.</param>
		/// <param name="name">The name of the node.</param>
		public Centration(TreeSettingsNode parent, string name)
			: base(parent, name)
		{
			this._enableTest = new TreeSettingsLeaf<bool>("EnableTest", this.leaf_PropertyChanged, "False");
			this._properties.Add(this._enableTest);
			this._children.Add("EnableTest", this._enableTest);

			this._horizontalLimit = new TreeSettingsLeaf<double>("HorizontalLimit", this.leaf_PropertyChanged, "0.0");
			this._properties.Add(this._horizontalLimit);
			this._children.Add("HorizontalLimit", this._horizontalLimit);
            
			this._verticalLimit = new TreeSettingsLeaf<double>("VerticalLimit", this.leaf_PropertyChanged, "0.0");
			this._properties.Add(this._verticalLimit);
			this._children.Add("VerticalLimit", this._verticalLimit);
            
			this.XSourceName = "Centration";
		}

		/// <summary>
		/// CONSTRUCTOR
		/// ATTRIBUTE: Construct this setting from provided XML and node connectivity data.
		/// </summary>
		/// <param name="xelement">the xml to construct based on.</param>
		/// <param name="parent">The parent of node.</param>
		/// <param name="name">The name of the node.</param>
		public Centration(XElement xelement, TreeSettingsNode parent, string name)
			: this(parent, name)
		{
			this.FromXElement(xelement);
		}

		/// <summary>
		/// EnableTest property 
		/// </summary>
		public bool EnableTest
		{
			get { return this._enableTest.Value; }
			set { this._enableTest.Value = value; }
		}

		/// <summary>
		/// HorizontalLimit property 
		/// </summary>
		public double HorizontalLimit
		{
			get { return this._horizontalLimit.Value; }
			set { this._horizontalLimit.Value = value; }
		}

		/// <summary>
		/// VerticalLimit property 
		/// </summary>
		public double VerticalLimit
		{
			get { return this._verticalLimit.Value; }
			set { this._verticalLimit.Value = value; }
		}

		#region ICentration

		/// <summary>
		/// ATTRIBUTE: Copies the specified other branch.
		/// </summary>
		/// <param name="other">Other branch.</param>
		public void CopyBranchFrom(Centration other)
		{
			((ITreeSettingsNode)this).CopyFrom(other);
		}

		/// <summary>
		/// ATTRIBUTE: Clones this branch.
		/// </summary>
		/// <returns>the cloned settings branch.</returns>
		public Centration CloneBranch()
		{
			return (Centration)((ITreeSettingsNode)this).Clone();
		}

		/// <summary>
		/// Create a new instance from the base class. used for the Cloned function.
		/// </summary>
		/// <param name="parent">The parent of node.</param>
		/// <param name="name">The name of the node.</param>
		/// <returns>A new instance of this class.</returns>
		protected override TreeSettingsNode New(TreeSettingsNode parent, string name)
		{
			return new Centration(parent, name);
		}
		#endregion
	}

	/// <summary>
	/// Represents settings for the 'OPM' sub-tree of settings items.
	/// </summary>
	public class OPM : TreeSettingsNode, IOPM
	{
		/// <summary>
		/// Defines the LogFileDir property.
		/// </summary>
		private TreeSettingsLeaf<string> _logFileDir;

		/// <summary>
		/// Defines the LogFileBaseName property.
		/// </summary>
		private TreeSettingsLeaf<string> _logFileBaseName;

		/// <summary>
		/// Defines the ImportFileDir property.
		/// </summary>
		private TreeSettingsLeaf<string> _importFileDir;

		/// <summary>
		/// Defines the ImportFileBaseName property.
		/// </summary>
		private TreeSettingsLeaf<string> _importFileBaseName;

		/// <summary>
		/// Defines the IsAutoLoggingEnabled property.
		/// </summary>
		private TreeSettingsLeaf<bool> _isAutoLoggingEnabled;

		/// <summary>
		/// Defines the AutoLoggingInterval property.
		/// </summary>
		private TreeSettingsLeaf<TimeSpan> _autoLoggingInterval;

		/// <summary>
		/// Defines the IsSpeechEnabled property.
		/// </summary>
		private TreeSettingsLeaf<bool> _isSpeechEnabled;

		/// <summary>
		/// Defines the SelectedVoice property.
		/// </summary>
		private TreeSettingsLeaf<string> _selectedVoice;

		/// <summary>
		/// Defines the AvailableAutoLogIntervals property.
		/// </summary>
		private TreeSettingsListLeaf<TimeSpan> _availableAutoLogIntervals;

		/// <summary>
		/// Defines the BriefButtonPressDurMS property.
		/// </summary>
		private TreeSettingsLeaf<int> _briefButtonPressDurMS;

		/// <summary>
		/// Defines the ButtonHoldDurMS property.
		/// </summary>
		private TreeSettingsLeaf<int> _buttonHoldDurMS;

		/// <summary>
		/// Defines the RequestReadingIntervalMS property.
		/// </summary>
		private TreeSettingsLeaf<int> _requestReadingIntervalMS;

		/// <summary>
		/// Defines the PauseReadingDurMS property.
		/// </summary>
		private TreeSettingsLeaf<int> _pauseReadingDurMS;

		/// <summary>
		/// Initializes a new instance of the <see cref="OPM"/> class.
		/// ATTRIBUTE Constructs OPM object from provided TreeSettingsNode parent and 
		/// given name.  ASSUMES provided XML data tree will not contain a “Name” element for this one element.
		/// </summary>
		/// <param name="parent">The parent tree settings node</param>
		/// <param name="name">The name of this settings</param>
		public OPM(TreeSettingsNode parent, string name)
			: base(parent, name)
		{
			this._logFileDir = new TreeSettingsLeaf<string>("LogFileDir", this.leaf_PropertyChanged);
			this._properties.Add(this._logFileDir);
			this._children.Add("LogFileDir", this._logFileDir);

			this._logFileBaseName = new TreeSettingsLeaf<string>("LogFileBaseName", this.leaf_PropertyChanged, "OPMLog");
			this._properties.Add(this._logFileBaseName);
			this._children.Add("LogFileBaseName", this._logFileBaseName);

			this._importFileDir = new TreeSettingsLeaf<string>("ImportFileDir", this.leaf_PropertyChanged);
			this._properties.Add(this._importFileDir);
			this._children.Add("ImportFileDir", this._importFileDir);

			this._importFileBaseName = new TreeSettingsLeaf<string>("ImportFileBaseName", this.leaf_PropertyChanged, "OPMImport");
			this._properties.Add(this._importFileBaseName);
			this._children.Add("ImportFileBaseName", this._importFileBaseName);

			this._isAutoLoggingEnabled = new TreeSettingsLeaf<bool>("IsAutoLoggingEnabled", this.leaf_PropertyChanged, "False");
			this._properties.Add(this._isAutoLoggingEnabled);
			this._children.Add("IsAutoLoggingEnabled", this._isAutoLoggingEnabled);

			this._autoLoggingInterval = new TreeSettingsLeaf<TimeSpan>("AutoLoggingInterval", this.leaf_PropertyChanged, "00:00:05");
			this._properties.Add(this._autoLoggingInterval);
			this._children.Add("AutoLoggingInterval", this._autoLoggingInterval);

			this._isSpeechEnabled = new TreeSettingsLeaf<bool>("IsSpeechEnabled", this.leaf_PropertyChanged, "False");
			this._properties.Add(this._isSpeechEnabled);
			this._children.Add("IsSpeechEnabled", this._isSpeechEnabled);

			this._selectedVoice = new TreeSettingsLeaf<string>("SelectedVoice", this.leaf_PropertyChanged);
			this._properties.Add(this._selectedVoice);
			this._children.Add("SelectedVoice", this._selectedVoice);

			this._availableAutoLogIntervals = new TreeSettingsListLeaf<TimeSpan>("AvailableAutoLogIntervals", this.leaf_PropertyChanged);
			this._availableAutoLogIntervals.AddValueAsXml("<TimeSpan>00:00:05</TimeSpan>");
			this._availableAutoLogIntervals.AddValueAsXml("<TimeSpan>00:00:15</TimeSpan>");
			this._availableAutoLogIntervals.AddValueAsXml("<TimeSpan>00:00:30</TimeSpan>");
			this._availableAutoLogIntervals.AddValueAsXml("<TimeSpan>00:01:00</TimeSpan>");
			this._availableAutoLogIntervals.AddValueAsXml("<TimeSpan>00:05:00</TimeSpan>");
			this._availableAutoLogIntervals.AddValueAsXml("<TimeSpan>00:15:00</TimeSpan>");
			this._availableAutoLogIntervals.AddValueAsXml("<TimeSpan>00:30:00</TimeSpan>");

			this._properties.Add(this._availableAutoLogIntervals);
			this._children.Add("AvailableAutoLogIntervals", this._availableAutoLogIntervals);

			this._briefButtonPressDurMS = new TreeSettingsLeaf<int>("BriefButtonPressDurMS", this.leaf_PropertyChanged, "1000");
			this._properties.Add(this._briefButtonPressDurMS);
			this._children.Add("BriefButtonPressDurMS", _briefButtonPressDurMS);

			this._buttonHoldDurMS = new TreeSettingsLeaf<int>("ButtonHoldDurMS", this.leaf_PropertyChanged, "2000");
			this._properties.Add(this._buttonHoldDurMS);
			this._children.Add("ButtonHoldDurMS", _buttonHoldDurMS);

			this._requestReadingIntervalMS = new TreeSettingsLeaf<int>("RequestReadingIntervalMS", this.leaf_PropertyChanged, "200");
			this._properties.Add(this._requestReadingIntervalMS);
			this._children.Add("RequestReadingIntervalMS", _requestReadingIntervalMS);

			this._pauseReadingDurMS = new TreeSettingsLeaf<int>("PauseReadingDurMS", this.leaf_PropertyChanged, "2000");
			this._properties.Add(this._pauseReadingDurMS);
			this._children.Add("PauseReadingDurMS", _pauseReadingDurMS);

			this.XSourceName = "OPM";
		}

		/// <summary>
		/// CONSTRUCTOR
		/// ATTRIBUTE: Construct this setting from provided XML and node connectivity data.
		/// </summary>
		/// <param name="xelement">the xml to construct based on.</param>
		/// <param name="parent">The parent of node.</param>
		/// <param name="name">The name of the node.</param>
		public OPM(XElement xelement, TreeSettingsNode parent, string name)
			: this(parent, name)
		{
			this.FromXElement(xelement);
		}

		/// <summary>
		/// Gets or sets the LogFileDir.
		/// </summary>
		public string LogFileDir
		{
			get 
			{ 
				return this._logFileDir.Value; 
			}

			set 
			{ 
				this._logFileDir.Value = value; 
			}
		}

		/// <summary>
		/// Gets or sets the LogFileBaseName.
		/// </summary>
		public string LogFileBaseName
		{
			get 
			{ 
				return this._logFileBaseName.Value; 
			}

			set 
			{ 
				this._logFileBaseName.Value = value; 
			}
		}

		/// <summary>
		/// Gets or sets the ImportFileDir.
		/// </summary>
		public string ImportFileDir
		{
			get 
			{ 
				return this._importFileDir.Value; 
			}

			set 
			{ 
				this._importFileDir.Value = value; 
			}
		}

		/// <summary>
		/// Gets or sets the ImportFileBaseName.
		/// </summary>
		public string ImportFileBaseName
		{
			get 
			{ 
				return this._importFileBaseName.Value; 
			}

			set 
			{ 
				this._importFileBaseName.Value = value; 
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether IsAutoLoggingEnabled
		/// </summary>
		public bool IsAutoLoggingEnabled
		{
			get
			{
				return this._isAutoLoggingEnabled.Value;
			}

			set
			{
				this._isAutoLoggingEnabled.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the AutoLoggingInterval
		/// </summary>
		public TimeSpan AutoLoggingInterval
		{
			get
			{
				return this._autoLoggingInterval.Value;
			}

			set 
			{ 
				this._autoLoggingInterval.Value = value; 
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether IsSpeechEnabled.
		/// </summary>
		public bool IsSpeechEnabled
		{
			get
			{
				return this._isSpeechEnabled.Value;
			}

			set 
			{ 
				this._isSpeechEnabled.Value = value; 
			}
		}
        
		/// <summary>
		/// Gets or sets the SelectedVoice.
		/// </summary>
		public string SelectedVoice
		{
			get 
			{ 
				return this._selectedVoice.Value; 
			}

			set 
			{ 
				this._selectedVoice.Value = value; 
			}
		}
        
		/// <summary>
		/// Gets AvailableAutoLogIntervals.
		/// </summary>
		public System.Collections.ObjectModel.ObservableCollection<TimeSpan> AvailableAutoLogIntervals
		{
			get 
			{
				return (System.Collections.ObjectModel.ObservableCollection<TimeSpan>)(object)this._availableAutoLogIntervals.Collection;
			}
		}

		/// <summary>
		/// Gets the BriefButtonPressDurMS.
		/// </summary>
		public int BriefButtonPressDurMS
		{
			get { return this._briefButtonPressDurMS.Value; }
		}

		/// <summary>
		/// Gets ButtonHoldDurMS.
		/// </summary>
		public int ButtonHoldDurMS
		{
			get { return this._buttonHoldDurMS.Value; }
		}

		/// <summary>
		/// Gets RequestReadingIntervalMS.
		/// </summary>
		public int RequestReadingIntervalMS
		{
			get { return this._requestReadingIntervalMS.Value; }
		}

		/// <summary>
		/// Gets the PauseReadingDurMS.
		/// </summary>
		public int PauseReadingDurMS
		{
			get { return this._pauseReadingDurMS.Value; }
		}

		#region IOPM
		/// <summary>
		/// ATTRIBUTE Copies the specified IXOM branch.
		/// ASSUMES that other is a compatible object of this type to perform the copy - throws InvalidCastException 
		/// if this is not the case.
		/// </summary>
		/// <param name="other">other settings branch.</param>
		public void CopyBranchFrom(OPM other)
		{
			((ITreeSettingsNode)this).CopyFrom(other);
		}

		/// <summary>
		/// ATTRIBUTE Provides a full deep-copy clone of this record.
		/// </summary>
		/// <returns>A copy of this record.</returns>
		public OPM CloneBranch()
		{
			return (OPM)((ITreeSettingsNode)this).Clone();
		}

		/// <summary>
		/// ATTRIBUTE Required by base class to create a copy of this branch.
		/// </summary>
		/// <param name="parent">Branch parent.</param>
		/// <param name="name">Name of new branch.</param>
		/// <returns>New branch object that has been initialized.</returns>
		protected override TreeSettingsNode New(TreeSettingsNode parent, string name)
		{
			return new OPM(parent, name);
		}

		#endregion
	}
}
