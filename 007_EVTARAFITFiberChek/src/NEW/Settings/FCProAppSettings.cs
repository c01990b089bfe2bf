/*
 * Defines the root of an application settings tree and its Microscope branch, both built on
 * TreeSettingsNode. Each constructor creates its child nodes and leaves in a fixed order and
 * registers each one twice: in _properties and under its Name in _children. It then sets
 * XSourceName for XML conversion. The parameterless constructors build trees of defaults, and the
 * file-path and XElement constructors build that same tree first and then apply FromXElement to
 * it. Typed properties read and write through the leaves or hand out child nodes through their
 * interfaces. CopyBranchFrom, CloneBranch and New route copying and cloning through the base tree
 * logic.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using XmlObjectMapping.TreeSettings;
using static EVTARA.FIT.FiberChek.Microscopes.MicroscopeBase;

namespace EVTARA.FIT.FiberChek.NEW.Settings
{
  /// <summary>
  /// Root of the tree: the base constructor gets a null parent and the fixed name FCProAppSettings,
  /// which is also used as XSourceName.
  /// </summary>
  public class FCProAppSettings : TreeSettingsNode, IFCProAppSettings
  {
    private Microscope _microscope;
    private OPM _oPM;
    private Selections _selections;
    private Reporting _reporting;
    private TreeSettingsDictionaryLeaf<string, string> _skipFWUpgradeMap;
    private TreeSettingsListLeaf<string> _registredDeviceModules;
    private TreeSettingsLeaf<bool> _autoCheckForSoftwareUpdates;
    private TreeSettingsLeaf<string> _skipNotifySWUpdateVersion;
    private TreeSettingsDictionaryLeaf<string, bool> _skipNotifyNoPassFailMap;
    private TreeSettingsListLeaf<string> _bTUpdatedProbes;
    private TreeSettingsListLeaf<string> _pairedTantorWAPs;
    private StrataSync _strataSync;

    public FCProAppSettings()
      : base(null, "FCProAppSettings")
    {
      // Microscope associated settings
      _microscope = new Microscope(this, "Microscope");
      // Each setting below follows the same three steps: construct it, add it to _properties, and
      // add it to _children keyed by its Name. A new setting should repeat this pattern, and the
      // Name string is the key it is filed under.
      _properties.Add(_microscope);
      _children.Add(_microscope.Name, _microscope);

      // OPM associated settings
      _oPM = new OPM(this, "OPM");
      _properties.Add(_oPM);
      _children.Add(_oPM.Name, _oPM);

      // Selections - default user selction(s)
      _selections = new Selections(this, "Selections");
      _properties.Add(_selections);
      _children.Add(_selections.Name, _selections);

      // Reporting management
      _reporting = new Reporting(this, "Reporting");
      _properties.Add(_reporting);
      _children.Add(_reporting.Name, _reporting);

      // User Notification Management - map of devices to not be asked to (or not) perform a firmware upgrade
      _skipFWUpgradeMap = new TreeSettingsDictionaryLeaf<string, string>("SkipFWUpgradeMap");
      _properties.Add(_skipFWUpgradeMap);
      _children.Add(_skipFWUpgradeMap.Name, _skipFWUpgradeMap);

      // Settings for controlling Device Creation
      _registredDeviceModules = new TreeSettingsListLeaf<string>("RegistredDeviceModules", leaf_PropertyChanged);
      _properties.Add(_registredDeviceModules);
      _children.Add(_registredDeviceModules.Name, _registredDeviceModules);

      // Autmatically check for software updates on startup
      _autoCheckForSoftwareUpdates = new TreeSettingsLeaf<bool>("AutoCheckForSoftwareUpdates", leaf_PropertyChanged, "True");
      _properties.Add(_autoCheckForSoftwareUpdates);
      _children.Add(_autoCheckForSoftwareUpdates.Name, _autoCheckForSoftwareUpdates);

      // Last skipped software update version
      _skipNotifySWUpdateVersion = new TreeSettingsLeaf<string>("SkipNotifySWUpdateVersion", leaf_PropertyChanged);
      _properties.Add(_skipNotifySWUpdateVersion);
      _children.Add(_skipNotifySWUpdateVersion.Name, _skipNotifySWUpdateVersion);

      // User Notification Management - map of devices to skip the no pass/fail notification for
      _skipNotifyNoPassFailMap = new TreeSettingsDictionaryLeaf<string, bool>("SkipNotifyNoPassFailMap");
      _properties.Add(_skipNotifyNoPassFailMap);
      _children.Add(_skipNotifyNoPassFailMap.Name, _skipNotifyNoPassFailMap);

      // Track probes that have been updated for new BT firmware via CAT deivce
      _bTUpdatedProbes = new TreeSettingsListLeaf<string>("BTUpdatedProbes", leaf_PropertyChanged);
      _properties.Add(_bTUpdatedProbes);
      _children.Add(_bTUpdatedProbes.Name, _bTUpdatedProbes);

      // Track Tantor WAPs that are paired to CAT
      _pairedTantorWAPs = new TreeSettingsListLeaf<string>("PairedTantorWAPs", leaf_PropertyChanged);
      _properties.Add(_pairedTantorWAPs);
      _children.Add(_pairedTantorWAPs.Name, _pairedTantorWAPs);

      // StrataSync configurations
      _strataSync = new StrataSync(this, "StrataSync");
      _properties.Add(_strataSync);
      _children.Add(_strataSync.Name, _strataSync);

      // The Source name is an essential element in converting the tree into XML
      XSourceName = "FCProAppSettings";
    }

    public FCProAppSettings(string sourceFilePath)
      : this()
    {
      // XDocument.Load throws if the file cannot be read or is not well-formed XML. By the time it
      // runs, this() has already built the default tree that the loaded root element is applied
      // to.
      FromXElement(XDocument.Load(sourceFilePath).Root);
    }

    public FCProAppSettings(XElement xelement)
      : this()
    {
      // Same order as the file constructor: the defaults are built first, then the given element
      // is applied.
      FromXElement(xelement);
    }

    public IMicroscope Microscope
    {
      get { return _microscope; }
    }

    public IOPM OPM
    {
      get { return _oPM; }
    }

    public ISelections Selections
    {
      get { return _selections; }
    }

    public IReporting Reporting
    {
      get { return _reporting; }
    }

    // Per Device(key), skip(value) FW upgrade checks
    public IDictionary<string, string> SkipFWUpgradeMap
    {
      get { return _skipFWUpgradeMap.Collection; }
    }

    public ObservableCollection<string> RegistredDeviceModules
    {
      // The cast assumes that the list leaf's Collection is an ObservableCollection<string>; any
      // other collection type would raise InvalidCastException here. BTUpdatedProbes and
      // PairedTantorWAPs rely on the same assumption.
      get { return (ObservableCollection<string>)_registredDeviceModules.Collection; }
    }

    public bool AutoCheckForSoftwareUpdates
    {
      get { return _autoCheckForSoftwareUpdates.Value; }
      set { _autoCheckForSoftwareUpdates.Value = value; }
    }

    public string SkipNotifySWUpdateVersion
    {
      get { return _skipNotifySWUpdateVersion.Value; }
      set { _skipNotifySWUpdateVersion.Value = value; }
    }

    public IDictionary<string, bool> SkipNotifyNoPassFailMap
    {
      get { return _skipNotifyNoPassFailMap.Collection; }
    }

    public ObservableCollection<string> BTUpdatedProbes
    {
      get { return (ObservableCollection<string>)_bTUpdatedProbes.Collection; }
    }

    public ObservableCollection<string> PairedTantorWAPs
    {
      get { return (ObservableCollection<string>)_pairedTantorWAPs.Collection; }
    }

    public IStrataSync StrataSync
    {
      get { return _strataSync; }
    }

    public void CopyBranchFrom(FCProAppSettings other)
    {
      ((ITreeSettingsNode)this).CopyFrom(other);
    }

    public FCProAppSettings CloneBranch()
    {
      // Clone comes back as a tree node, and this cast succeeds only when the clone's runtime type
      // is FCProAppSettings.
      return (FCProAppSettings)((ITreeSettingsNode)this).Clone();
    }

    protected override TreeSettingsNode New(TreeSettingsNode parent, string name)
    {
      // The root ignores parent and name and returns a fresh default tree, whereas Microscope.New
      // passes both through to its constructor.
      return new FCProAppSettings();
    }
  }

  // ------------------------------------------------
  #region Microscope
  public class Microscope : TreeSettingsNode, IMicroscope
  {
    private AutoFocus _autoFocus;
    private TreeSettingsLeaf<ButtonBehavior> _captureButtonBehavior;
    private TreeSettingsLeaf<bool> _isAutoCenterOn;
    private P5000i _p5000i;
    private Centration _centration;
    private TreeSettingsLeaf<bool> _enableFocusLimitsEditor;

    public Microscope(TreeSettingsNode parent, string name)
      : base(parent, name)
    {
      // AutoFocus associated settings
      _autoFocus = new AutoFocus(this, "AutoFocus");
      _properties.Add(_autoFocus);
      _children.Add(_autoFocus.Name, _autoFocus);

      // Capture button behavior
      _captureButtonBehavior = new TreeSettingsLeaf<ButtonBehavior>("CaptureButtonBehavior", leaf_PropertyChanged, "Test");
      _properties.Add(_captureButtonBehavior);
      _children.Add(_captureButtonBehavior.Name, _captureButtonBehavior);

      // Autocenter is enabled
      _isAutoCenterOn = new TreeSettingsLeaf<bool>("IsAutoCenterOn", leaf_PropertyChanged, "True");
      _properties.Add(_isAutoCenterOn);
      _children.Add(_isAutoCenterOn.Name, _isAutoCenterOn);

      // P5000i associated settings
      _p5000i = new P5000i(this, "P5000i");
      _properties.Add(_p5000i);
      _children.Add(_p5000i.Name, _p5000i);

      // Centration associated settings
      _centration = new Centration(this, "Centration");
      _properties.Add(_centration);
      _children.Add(_centration.Name, _centration);

      // Field used to enable/disable the "secret" FocusLimits parameters editor dialog
      _enableFocusLimitsEditor = new TreeSettingsLeaf<bool>("EnableFocusLimitsEditor", leaf_PropertyChanged, "False");
      _properties.Add(_enableFocusLimitsEditor);
      _children.Add(_enableFocusLimitsEditor.Name, _enableFocusLimitsEditor);

      // Set after the children, as in the root. The text matches the Name that FCProAppSettings
      // gives this node.
      this.XSourceName = "Microscope";
    }

    public Microscope(XElement xelement, TreeSettingsNode parent, string name)
      : this(parent, name)
    {
      // Builds the default branch under the given parent first, then applies the element's values.
      FromXElement(xelement);
    }

    public IAutoFocus AutoFocus
    {
      get { return _autoFocus; }
    }

    public ButtonBehavior CaptureButtonBehavior
    {
      get { return _captureButtonBehavior.Value; }
      set { _captureButtonBehavior.Value = value; }
    }

    public bool IsAutoCenterOn
    {
      get { return _isAutoCenterOn.Value; }
      set { _isAutoCenterOn.Value = value; }
    }

    public IP5000i P5000i
    {
      get { return _p5000i; }
    }

    public ICentration Centration
    {
      get { return _centration; }
    }

    // Enables/disables the "secret" FocusLimits parameters editor dialog
    public bool EnableFocusLimitsEditor
    {
      get { return _enableFocusLimitsEditor.Value; }
      set { _enableFocusLimitsEditor.Value = value; }
    }

    public void CopyBranchFrom(Microscope other)
    {
      ((ITreeSettingsNode)this).CopyFrom(other);
    }

    public Microscope CloneBranch()
    {
      return (Microscope)((ITreeSettingsNode)this).Clone();
    }

    protected override TreeSettingsNode New(TreeSettingsNode parent, string name)
    {
      // Keeps the caller's parent and name, so a node created here sits at the same place in a
      // tree as the one it stands for.
      return new Microscope(parent, name);
    }
  }
  #endregion Microscope
}
