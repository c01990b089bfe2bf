/*
 * Keeps three dependent selections for the chosen microscope: an inspection profile, a calibration
 * and a connector. Once the base selector has picked a microscope, OnSetSelectedMicroscopeComplete
 * rebinds to the microscope's BTM device host, reloads calibrations, profiles and device
 * connectors, then auto-selects a profile. Setting a profile cascades: calibrations and connectors
 * are refiltered by the profile's fiber type and each is auto-selected again. Each auto-select
 * tries, in order, the current choice, the value the device reports, the name saved in the
 * selection settings, and finally the first candidate. Device property changes, store commits and
 * setup-window close events all feed back into this path, and commits re-run it on a thread-pool
 * thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using CommonServiceLocator;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Application.ORCA;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Calibrations;
using EVTARA.FIT.FiberChek.Connectors;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.Applications.Events;
using Unity;

namespace EVTARA.FIT.FiberChek.Application
{
    /// <summary>
    /// Each of the three selections lives in a plain field and is mirrored into an
    /// ObservableProperty so bindings see changes. A selection changes only through its private Set
    /// method, which is reached either from its SelectionCommand or from the auto-select logic.
    /// </summary>
    public class MPCSelector : MicroscopeSelector, IMPCSelector
    {
        #region Fields
        /// <summary>
        /// The authoritative current profile, compared by reference in SetProfile;
        /// _selectedProfileProperty mirrors it and is also what RefreshProfiles hands to
        /// TransformCollection when it rebuilds the list.
        /// </summary>
        private EVTARA.FIT.FiberChek.Profiles.InspectionProfile _selectedProfile;
        private EVTARA.FIT.Applications.ObservableProperty<EVTARA.FIT.FiberChek.Profiles.InspectionProfile> _selectedProfileProperty;
        private System.Collections.ObjectModel.ObservableCollection<EVTARA.FIT.FiberChek.Profiles.InspectionProfile> _availableProfiles;
        private EVTARA.FIT.Applications.Commanding.SelectionCommand<EVTARA.FIT.FiberChek.Profiles.InspectionProfile> _setProfileCmd;
        /// <summary>
        /// Supplies the profile store for a microscope in RefreshProfiles; it is assigned only by
        /// the public constructor.
        /// </summary>
        private EVTARA.FIT.FiberChek.Profiles.IProfileStoreMap _profileStoreMap;

        private EVTARA.FIT.FiberChek.Calibrations.Calibration _selectedCalibration;
        private EVTARA.FIT.Applications.ObservableProperty<EVTARA.FIT.FiberChek.Calibrations.Calibration> _selectedCalProperty;
        private System.Collections.ObjectModel.ObservableCollection<EVTARA.FIT.FiberChek.Calibrations.Calibration> _availableCalibrations;
        /// <summary>
        /// Every active calibration of the current microscope regardless of fiber type;
        /// RefilterCalibrations narrows it into _availableCalibrations, and RefreshCalibrations
        /// replaces the list instance rather than editing it.
        /// </summary>
        private System.Collections.Generic.IList<EVTARA.FIT.FiberChek.Calibrations.Calibration> _allActiveCalibrations;
        private EVTARA.FIT.Applications.Commanding.SelectionCommand<EVTARA.FIT.FiberChek.Calibrations.Calibration> _setCalibrationCmd;

        private IConnectorDefinition _selectedConnector;
        private EVTARA.FIT.Applications.ObservableProperty<IConnectorDefinition> _selectedConnDefProp;
        private System.Collections.ObjectModel.ObservableCollection<IConnectorDefinition> _availableConnectors;
        private EVTARA.FIT.Applications.Commanding.SelectionCommand<IConnectorDefinition> _setConnectorCmd;

        /// <summary>
        /// Non-null only when the selected microscope is an SCFMicroscope whose host is a
        /// BTMDeviceHost; the PropertyChanged subscription follows whichever host this field holds.
        /// </summary>
        private BTMDeviceHost _curBTMDevHost;
        /// <summary>
        /// Connectors read from a FITETSFX device and sorted by name; it stays empty for any other
        /// hardware, so no connectors are offered then.
        /// </summary>
        private System.Collections.Generic.IList<ConnectorDefinition> _deviceConnectors;
        /// <summary>
        /// AND-chained into the can-execute of both pan-X commands; SetConnector sets its BaseValue
        /// true only while the selected connector's fiber type is Ribbon, so those commands are
        /// blocked for any other or no connector.
        /// </summary>
        private CanExecuteStrategy _isRibbonConnectorStgy;
        #endregion

        #region Constructors
        /// <summary>
        /// Builds the collections, their read-only wrappers, the observable properties, the
        /// commands with their strategies and the event subscriptions; discovery and the profile
        /// store map are left to the public constructor.
        /// </summary>
        protected MPCSelector(IUnityContainer container, EVTARA.FIT.Applications.INotificationService noteSvc, EVTARA.FIT.Applications.IMessageBoxService msgBoxSvc, EVTARA.FIT.Applications.Events.IEventScope eventScope, EVTARA.FIT.Logging.ILoggerFactory loggerFactory, EVTARA.FIT.FiberChek.NEW.Settings.ISelections selectionSettings, EVTARA.FIT.FiberChek.NEW.Settings.IMicroscope microscopeSettings, EVTARA.FIT.FiberChek.Application.Inspection.IMicroscopeOwnerMap micOwnerMap)
			: base (container, noteSvc, msgBoxSvc, eventScope, loggerFactory, selectionSettings, microscopeSettings, micOwnerMap)
        {
            // The calibration and connector properties also log through profLogger.
            var profLogger = loggerFactory.CreateLogger("MPCSelector.ObservableProperty");
            var cmdLogger = loggerFactory.CreateLogger("MPCSelector.Command");

			_availableProfiles = new System.Collections.ObjectModel.ObservableCollection<EVTARA.FIT.FiberChek.Profiles.InspectionProfile>();
            // Consumers get a read-only view that still raises change notifications; every edit
            // goes through the private collection behind it.
            AvailableProfiles = new System.Collections.ObjectModel.ReadOnlyObservableCollection<EVTARA.FIT.FiberChek.Profiles.InspectionProfile>(
                _availableProfiles);
			_availableCalibrations = new System.Collections.ObjectModel.ObservableCollection<EVTARA.FIT.FiberChek.Calibrations.Calibration>();
            AvailableCalibrations = new System.Collections.ObjectModel.ReadOnlyObservableCollection<EVTARA.FIT.FiberChek.Calibrations.Calibration>(
                _availableCalibrations);
			_allActiveCalibrations = new System.Collections.Generic.List<EVTARA.FIT.FiberChek.Calibrations.Calibration>();

			_availableConnectors = new System.Collections.ObjectModel.ObservableCollection<IConnectorDefinition>();

			AvailableConnectors = new System.Collections.ObjectModel.ReadOnlyObservableCollection<IConnectorDefinition>(
                _availableConnectors);

			_deviceConnectors = new System.Collections.Generic.List<ConnectorDefinition>();

            // The reference-equality comparer means a reloaded profile object counts as a change
            // even when it describes the same profile, so listeners are notified of the new
            // instance.
            _selectedProfileProperty =
                new EVTARA.FIT.Applications.ObservableProperty<EVTARA.FIT.FiberChek.Profiles.InspectionProfile>(this,
                                                                                                             "SelectedProfile",
                                                                                                             NotifyPropertyChanged,
                                                                                                             new EVTARA.FIT.DotNetCommons.Collections.ReferenceEqualityComparer
                                                                                                                 <EVTARA
                                                                                                                 .FIT
                                                                                                                 .FiberChek
                                                                                                                 .Profiles
                                                                                                                 .InspectionProfile
                                                                                                                 >
                                                                                                                 (),
                                                                                                             profLogger);

            _selectedCalProperty =
                new EVTARA.FIT.Applications.ObservableProperty<EVTARA.FIT.FiberChek.Calibrations.Calibration>(this,
                                                                                                           "SelectedCalibration",
                                                                                                           NotifyPropertyChanged,
                                                                                                           new EVTARA.FIT.DotNetCommons.Collections.ReferenceEqualityComparer
                                                                                                               <EVTARA
                                                                                                               .FIT
                                                                                                               .FiberChek
                                                                                                               .Calibrations
                                                                                                               .Calibration
                                                                                                               >
                                                                                                               (),
                                                                                                           profLogger);

            // No comparer is passed here, unlike the profile and calibration properties.
            _selectedConnDefProp = new EVTARA.FIT.Applications.ObservableProperty<IConnectorDefinition>(this,
                                                                                                           "SelectedConnector",
                                                                                                           NotifyPropertyChanged,
                                                                                                           profLogger);

            // Each SelectionCommand forwards its argument to the matching private Set method;
            // SetProfile is the entry point for user-driven profile changes.
            _setProfileCmd =
                new EVTARA.FIT.Applications.Commanding.SelectionCommand<EVTARA.FIT.FiberChek.Profiles.InspectionProfile>(
                    this, "SetSelectedProfile", SetProfile, cmdLogger);

            _setCalibrationCmd =
                new EVTARA.FIT.Applications.Commanding.SelectionCommand<EVTARA.FIT.FiberChek.Calibrations.Calibration>(this,
                                                                                                                   "SetSelectedCalibration",
                                                                                                                   SetCalibration,
                                                                                                                   cmdLogger);

            _setConnectorCmd = new SelectionCommand<IConnectorDefinition>(this, "SetSelectedConnector", SetConnector, cmdLogger);


            // Each command can execute only while its list is non-empty; the ".Count" trigger path
            // makes the evaluator re-run as items are added or removed.
            var evaluator = new EVTARA.FIT.Applications.PropertyEvaluator<bool>();
            evaluator.EvaluateFunction = () => _availableProfiles.Count > 0;
            evaluator.AddPropertyTrigger(this, "AvailableProfiles.Count");
            _setProfileCmd.ConfigureCanExecuteStrategy(evaluator);

            evaluator = new EVTARA.FIT.Applications.PropertyEvaluator<bool>();
            evaluator.EvaluateFunction = () => _availableCalibrations.Count > 0;
            evaluator.AddPropertyTrigger(this, "AvailableCalibrations.Count");
            _setCalibrationCmd.ConfigureCanExecuteStrategy(evaluator);

            evaluator = new EVTARA.FIT.Applications.PropertyEvaluator<bool>();
            evaluator.EvaluateFunction = () => _availableConnectors.Count > 0;
            evaluator.AddPropertyTrigger(this, "AvailableConnectors.Count");
            _setConnectorCmd.ConfigureCanExecuteStrategy(evaluator);

            // The connector command is supported only for an SCFMicroscope whose BTM host reports
            // FITETSFX hardware; a FITETS host, or any other microscope, yields false. The
            // evaluator is re-run whenever SelectedMicroscope changes.
            evaluator = new EVTARA.FIT.Applications.PropertyEvaluator<bool>();
            evaluator.EvaluateFunction = () =>
            {
                if (_selectedMicroscope is SCFMicroscope)
                {
                    var scfMic = (SCFMicroscope) _selectedMicroscope;
                    if (scfMic.DolphinDevHost is BTMDeviceHost)
                    {
                        var btmHost = (BTMDeviceHost) scfMic.DolphinDevHost;
                        if (btmHost.HardwareType == DolphinHardwareType.FITETSFX)
                            return true;
                    }
                }
                return false;
            };
            evaluator.AddPropertyTrigger(this, "SelectedMicroscope");
            _setConnectorCmd.ConfigureIsSupportedStrategy(evaluator);

            // Starts with no BaseValue assigned here; SetConnector sets it on every connector
            // change.
            _isRibbonConnectorStgy = new CanExecuteStrategy(ChainingFunctions.AND);
            _physicalPanXCmd.AddCanExecuteStrategy(_isRibbonConnectorStgy);
            _autoPanXCmd.AddCanExecuteStrategy(_isRibbonConnectorStgy);

            // The open handlers raise the flags that suppress store-commit refreshes while a setup
            // window is open. The close handlers clear those flags and trigger the deferred
            // reload.
            eventScope.GetEvent<ISetupGroup>(EventIDs.Window.SoftwareSetupOpened).AddHandler(OnSoftwareSetupOpened);
            eventScope.GetEvent<SetupCloseEventArgs>(EventIDs.Window.SoftwareSetupClosed)
                .AddHandler(OnSoftwareSetupClosed, EVTARA.FIT.Applications.Events.SubscriptionPrecedence.AfterMicroscopeSelector);
            eventScope.GetEvent<IDeviceSetup>(EventIDs.Window.DeviceSetupOpened).AddHandler(OnDeviceSetupOpened);
            eventScope.GetEvent<SetupCloseEventArgs>(EventIDs.Window.DeviceSetupClosed)
                .AddHandler(OnDeviceSetupClosed, EVTARA.FIT.Applications.Events.SubscriptionPrecedence.AfterMicroscopeSelector);
        }

        /// <summary>
        /// Chains to the protected constructor, then seeds _availableMicroscopes from what
        /// discovery already knows and subscribes to later arrivals and removals; no microscope is
        /// selected here.
        /// </summary>
        public MPCSelector(IMicroscopeDeviceDiscovery microscopeDiscovery, IProfileStoreMap profileStoreMap,
				IUnityContainer container, EVTARA.FIT.Applications.INotificationService noteSvc, EVTARA.FIT.Applications.IMessageBoxService msgBoxSvc, EVTARA.FIT.Applications.Events.IEventScope eventScope, EVTARA.FIT.Logging.ILoggerFactory loggerFactory, EVTARA.FIT.FiberChek.NEW.Settings.ISelections selectionSettings, EVTARA.FIT.FiberChek.NEW.Settings.IMicroscope microscopeSettings, EVTARA.FIT.FiberChek.Application.Inspection.IMicroscopeOwnerMap micOwnerMap)
			: this(container, noteSvc, msgBoxSvc, eventScope, loggerFactory, selectionSettings, microscopeSettings, micOwnerMap)
        {
            // Must be set before any microscope is selected, because RefreshProfiles asks it for
            // the store.
            _profileStoreMap = profileStoreMap;

			// start off with list of available scopes
			_micDeviceDiscovery = microscopeDiscovery;

            foreach (var scope in _micDeviceDiscovery.GetAvailableItems())
            {
                _availableMicroscopes.Add(scope);
            }
            this.SetDisplayNames();

            _micDeviceDiscovery.ItemArrived += discovery_ItemArrived;
            _micDeviceDiscovery.ItemRemoved += discovery_ItemRemoved;
        }
        #endregion

        #region MPCSelector overrides
        /// <summary>
        /// Also used as a full resynchronisation when a store commits or profile setup closes,
        /// which is why it can run on a thread-pool thread. It detaches from the previous host
        /// first so that host's property changes stop reaching this selector.
        /// </summary>
        protected override void OnSetSelectedMicroscopeComplete()
        {
            if (_curBTMDevHost != null)
                _curBTMDevHost.PropertyChanged -= curBTMDevHost_PropertyChanged;

            // The as-cast leaves _curBTMDevHost null when an SCFMicroscope has some other host
            // type.
            if (_selectedMicroscope is SCFMicroscope)
            {
                var scfMic = (SCFMicroscope)_selectedMicroscope;
                _curBTMDevHost = scfMic.DolphinDevHost as BTMDeviceHost;
            }
            else
                _curBTMDevHost = null;

            if (_curBTMDevHost != null)
                _curBTMDevHost.PropertyChanged += curBTMDevHost_PropertyChanged;

            // Captured so the code below can tell whether AutoSelectProfile actually changed the
            // profile.
            InspectionProfile profBefore = _selectedProfile;

            // Order of these is important, connector RefreshList depends on profiles and
            // calibrations being set first.

            RefreshCalibrations();
            // When the microscope is missing or lacks inspection support, this also clears
            // _availableCalibrations, so both lists end up empty.
            RefreshProfiles();
            RefreshConnectors();

            // The selection strategy for profile and cal is not the same:
            // If the current selections are valid, use them, otherwise try to
            // use last ones, but avoid disturbing the current selections.

            AutoSelectProfile();

            // A changed profile has already cascaded through SetProfile. When the reference is the
            // same, including null staying null, SetProfile returned early, so calibrations and
            // connectors must be refiltered and reselected here against the freshly loaded lists.
            if (_selectedProfile == profBefore)
            {
                // Same profile, so need to do something about cal or connector
                RefilterCalibrations();
                AutoSelectCalibration();

                RefilterConnectors();
                AutoSelectConnector();
            }
        }

        /// <summary>
        /// Forwards each device-host property change to the override below, which maps device-side
        /// handle or index changes onto the selections.
        /// </summary>
        private void curBTMDevHost_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnMicroscopePropertyChanged(e.PropertyName);
        }
        #endregion

        #region IMPCSelector implementation
        public EVTARA.FIT.FiberChek.Profiles.InspectionProfile SelectedProfile
        {
            get { return _selectedProfile; }
        }

        /// <summary>
        /// Does nothing when the profile is unchanged. Otherwise it stores and announces the new
        /// profile, pushes it to the microscope, then cascades in dependency order: calibrations,
        /// the remembered name, then connectors. A null value clears the selection but leaves the
        /// microscope's previous fiber info and profile in place.
        /// </summary>
        private void SetProfile(EVTARA.FIT.FiberChek.Profiles.InspectionProfile value)
        {
            if (_selectedProfile != value)
            {
                _selectedProfile = value;
                _selectedProfileProperty.Value = value;

                if (SelectedMicroscope != null && _selectedProfile != null)
                {
                    // The microscope receives the profile before the calibration cascade, so a
                    // calibration chosen next is applied on top of the new profile's fiber info
                    // and focus settings.
                    SelectedMicroscope.FiberInfo = _selectedProfile.GetFiberInfo();
                    SelectedMicroscope.Profile = _selectedProfile;
                    SelectedMicroscope.UpdateFocusSettings();
                }

                // Calibrations are filtered by the new profile's fiber type and must be refiltered
                // before auto-selecting; otherwise the old fiber type's list would be searched.
                RefilterCalibrations();
                AutoSelectCalibration();

                if (_selectedProfile != null && _selectedMicroscope != null)
                {
                    // Saves the profile name per microscope type; AutoSelectProfile reads it back
                    // as its saved-name fallback.
                    _selectionSettings.MicTypeToProfNameMap.Put(SelectedMicroscope.MicroscopeType, _selectedProfile.Name);
                }

                RefilterConnectors();
                AutoSelectConnector();
            }
        }

        public EVTARA.FIT.Applications.Commanding.ICATCommand<EVTARA.FIT.FiberChek.Profiles.InspectionProfile> SetSelectedProfile
        {
            get { return _setProfileCmd; }
        }

        public System.Collections.ObjectModel.ReadOnlyObservableCollection<EVTARA.FIT.FiberChek.Profiles.InspectionProfile> AvailableProfiles
        {
            get; private set;
        }

        public EVTARA.FIT.FiberChek.Calibrations.Calibration SelectedCalibration
        {
            get { return _selectedCalibration; }
        }

        /// <summary>
        /// The property value is set silently, the microscope is updated, and only then is the
        /// change announced. Listeners reacting to SelectedCalibration therefore see the microscope
        /// already holding it. A null calibration is announced but never pushed to the microscope.
        /// </summary>
        private void SetCalibration(EVTARA.FIT.FiberChek.Calibrations.Calibration value)
        {
            if (_selectedCalibration != value)
            {
                _selectedCalibration = value;

                _selectedCalProperty.SetValueWithoutNotify(value);
                if (SelectedMicroscope != null && SelectedCalibration != null)
                {
                    SelectedMicroscope.Calibration = SelectedCalibration;
                }

                _selectedCalProperty.NotifyChange();

                // Saves the calibration name under the microscope's full name and the profile's
                // fiber type, Unknown when there is no profile. For example, choosing calibration
                // "C" with a Ribbon profile on microscope "M" stores M → {Ribbon: "C"}. The inner
                // dictionary is created on first use.
                if (_selectedCalibration != null && _selectedMicroscope != null)
                {
                    var fiberType = FiberType.Unknown;
                    if (SelectedProfile != null)
                        fiberType = _selectedProfile.FiberType;
                    
                    IDictionary<FiberType, string> calsMap = _selectionSettings.MicNameToCalsMap.Get(_selectedMicroscope.FullName);
                    if (calsMap == null)
                    {
                        calsMap = new Dictionary<FiberType, string>();
                        _selectionSettings.MicNameToCalsMap.Put(_selectedMicroscope.FullName, calsMap);
                    }

                    calsMap.Put(fiberType, _selectedCalibration.Name);
                }
            }
        }

        public EVTARA.FIT.Applications.Commanding.ICATCommand<EVTARA.FIT.FiberChek.Calibrations.Calibration> SetSelectedCalibration
        {
            get { return _setCalibrationCmd; }
        }

        public System.Collections.ObjectModel.ReadOnlyObservableCollection<EVTARA.FIT.FiberChek.Calibrations.Calibration> AvailableCalibrations
        {
            get; private set;
        }

        public IConnectorDefinition SelectedConnector
        {
            get { return _selectedConnector; }
        }

        /// <summary>
        /// User-driven changes always write the new connector back to the device.
        /// </summary>
        void SetConnector(IConnectorDefinition connector)
        {
            SetConnector(connector, true);
        }

        /// <summary>
        /// updateDevice is false when the change came from the device itself or matched the
        /// device's current handle, so the value just read is not written back.
        /// </summary>
        void SetConnector(IConnectorDefinition connector, bool updateDevice)
        {
            if (_selectedConnector != connector)
            {
                _selectedConnector = connector;
                _selectedConnDefProp.Value = connector;

                // Only a ConnectorDefinition built from a device connector carries an SCFHandle;
                // other connector types, or a null handle, change the selection without touching
                // the device.
                if (updateDevice && _curBTMDevHost != null && connector is ConnectorDefinition)
                {
                    var handle = ((ConnectorDefinition)connector).SCFHandle;

                    if (handle != null)
                    {
                        _curBTMDevHost.SelectedConnectorHandle = handle;
                    }
                }

                if (_selectedConnector != null)
                {
                    _isRibbonConnectorStgy.BaseValue = (_selectedConnector.FiberType == FiberType.Ribbon);
                }
                else
                {
                    _isRibbonConnectorStgy.BaseValue = false;
                }
            }
        }

        public EVTARA.FIT.Applications.Commanding.ICATCommand<IConnectorDefinition> SetSelectedConnector
        {
            get { return _setConnectorCmd; }
        }

        public System.Collections.ObjectModel.ReadOnlyObservableCollection<IConnectorDefinition> AvailableConnectors
        {
            get;
            private set;
        }
        #endregion

        #region Profiles
        /// <summary>
        /// Keeps only profiles associated with and active for this microscope type, ordered by that
        /// type's SortIndex and then by name. For example, A(sort 2), C(sort 1) and B(sort 1)
        /// become B, C, A.
        /// </summary>
        void RefreshProfiles()
        {
            if (_selectedMicroscope != null && _selectedMicroscope.SupportsInspection)
            {
                var micType = _selectedMicroscope.MicroscopeType;
                Logger.Debug("Retrieving profiles for microscope \"{0}\"...", _selectedMicroscope.FullName);

                // Assigning through the property moves the ChangesCommitted subscription to the
                // new store.
                CurrentProfileStore = _profileStoreMap.GetStore(_selectedMicroscope);

                IEnumerable<InspectionProfile> allMicProfiles = CurrentProfileStore.GetProfiles();
                var associated = allMicProfiles.Where(p => p.Metadata.IsAssociated[micType]);
                var actives = associated.Where(p => p.Metadata.IsActive[micType]);
                var sorteds = actives.OrderBy(p => p.Metadata.SortIndex[micType]).ThenBy(p => p.Name);

                // Materialised once for the collection update; the Count() calls below
                // re-enumerate the lazy queries only for logging.
                List<InspectionProfile> listSorteds = sorteds.ToList();
                Logger.Debug("All profile count: {0}", allMicProfiles.Count());
                Logger.Debug("Associated profile count: {0}", associated.Count());
                Logger.Debug("Active profile count: {0}", actives.Count());

                // Updates the existing collection in place instead of replacing it, so the
                // read-only wrapper and its bindings stay attached. The currently selected profile
                // is passed along.
                _availableProfiles.TransformCollection(listSorteds, true, _selectedProfileProperty.Value);
            }
            else
            {
                // With both lists empty, the profile and calibration commands can no longer
                // execute.
                _availableProfiles.Clear();
                _availableCalibrations.Clear();
            }
        }

        private EVTARA.FIT.FiberChek.Profiles.IProfileStore _curProfStore;
        /// <summary>
        /// Changing the store detaches from the old store's ChangesCommitted before attaching to
        /// the new one, so only the current store can trigger a resync.
        /// </summary>
        private EVTARA.FIT.FiberChek.Profiles.IProfileStore CurrentProfileStore
        {
            get { return _curProfStore; }
            set
            {
                if (_curProfStore != value)
                {
                    if (_curProfStore != null)
                        _curProfStore.ChangesCommitted -= profileStore_ChangesCommitted;
                    _curProfStore = value;
                    if (_curProfStore != null)
                        _curProfStore.ChangesCommitted += profileStore_ChangesCommitted;
                }
            }
        }

        /// <summary>
        /// Prefers, in order: a profile with the current profile's name, the profile the device
        /// reports, the name saved for this microscope type, and the first suitable profile.
        /// Matching is by name because a reload produces new profile instances.
        /// </summary>
        void AutoSelectProfile()
        {
            Logger.Trace("");
            EVTARA.FIT.FiberChek.Profiles.InspectionProfile selection = null;

            if (_selectedProfile != null)
            {
                selection = _availableProfiles.Where(p => p.Name == _selectedProfile.Name).FirstOrDefault();
            }

            // Only FITETS and FITETSFX hosts report a profile. The cached handle is tried first,
            // then one explicit request to the device. The reply is matched against each profile's
            // "DEVICEHANDLE" property-bag entry.
            if (selection == null && _selectedMicroscope != null)
            {
                bool isFxDevice = false;
                if (_selectedMicroscope is SCFMicroscope)
                {
                    var scfMic = (SCFMicroscope)_selectedMicroscope;
                    if (scfMic.DolphinDevHost is BTMDeviceHost)
                    {
                        var btmHost = (BTMDeviceHost)scfMic.DolphinDevHost;
                        if (btmHost.HardwareType == DolphinHardwareType.FITETS ||
                            btmHost.HardwareType == DolphinHardwareType.FITETSFX)
                        {
                            // Remembered for the last-resort step, which picks differently on FX
                            // hardware.
                            isFxDevice = btmHost.HardwareType == DolphinHardwareType.FITETSFX;
                            string profHandle = btmHost.SelectedProfileHandle;
                            if (profHandle == null)
                            {
                                Logger.Warn("Failed to get selected profile handle. Retrying...");
                                btmHost.GetSelectedProfileHandle(out profHandle, 1500);
                                if (profHandle == null)
                                    Logger.Warn("Failed to get selected profile handle on second try.");
                            }
                            if (profHandle != null)
                            {
                                selection = _availableProfiles.FirstOrDefault(p => p.GetFromPropertyBag("DEVICEHANDLE").TryToString() == profHandle);
                            }
                        }
                    }
                }

                // Uses the name SetProfile saved for this microscope type.
                if (selection == null)
                {
                    string profileName = _selectionSettings.MicTypeToProfNameMap.Get(SelectedMicroscope.MicroscopeType);
                    if (profileName != null)
                    {
                        selection = _availableProfiles.Where(p => p.Name == profileName)
                            .FirstOrDefault();
                    }
                }

                if (selection == null)
                {
                    // When all else fails, use the first suitable one on the list.
                    if (isFxDevice)
                        selection = _availableProfiles.FirstOrDefault(p => p.FiberType == FiberType.Ribbon);
                    else
                        selection = _availableProfiles.FirstOrDefault();
                }
            }

            // An empty list forces null; a non-empty list can still yield null, for example on FX
            // hardware with no Ribbon profile.
            if (_availableProfiles.Count > 0)
                SetProfile(selection);
            else
                SetProfile(null);
        }
        #endregion

        #region Calibrations
        /// <summary>
        /// The selected microscope serves as its own calibration store. Active calibrations are
        /// sorted by SortIndex and then by name. Fiber-type filtering and the visible list are left
        /// to RefilterCalibrations.
        /// </summary>
        void RefreshCalibrations()
        {
            if (SelectedMicroscope != null)
            {
                Logger.Debug("Retrieving calibrations for microscope \"{0}\"...", _selectedMicroscope.FullName);

                CurrentCalibrationStore = SelectedMicroscope;

				// Enumerated twice, once to build the list and once by Count() for logging.
				IEnumerable<EVTARA.FIT.FiberChek.Calibrations.Calibration> allMicCals = CurrentCalibrationStore.GetCalibrations();
				var actives = allMicCals.Where(c => c.Metadata.IsActive);
				var sorteds = actives.OrderBy(c => c.Metadata.SortIndex).ThenBy(c => c.Name);

				List<EVTARA.FIT.FiberChek.Calibrations.Calibration> listSorteds = sorteds.ToList();

                Logger.Debug("All calibrations count: {0}", allMicCals.Count());
                Logger.Debug("Active calibrations count: {0}", listSorteds.Count);

				_allActiveCalibrations = listSorteds;
            }
            else
            {
                // Clearing the list and the store detaches calStore_ChangesCommitted until a
                // microscope is selected again.
                _allActiveCalibrations.Clear();
                CurrentCalibrationStore = null;
            }
        }

		private EVTARA.FIT.FiberChek.Calibrations.ICalibrationStore _curCalStore;
        EVTARA.FIT.FiberChek.Calibrations.ICalibrationStore CurrentCalibrationStore
        {
            get { return _curCalStore; }
            set
            {
                if (_curCalStore != value)
                {
                    if (_curCalStore != null)
                        _curCalStore.ChangesCommitted -= calStore_ChangesCommitted;
                    _curCalStore = value;
                    if (_curCalStore != null)
                        _curCalStore.ChangesCommitted += calStore_ChangesCommitted;
                }
            }
        }

        /// <summary>
        /// Keeps only calibrations whose fiber type equals the profile's; with no profile, only
        /// those marked Unknown are kept. For example, a Ribbon profile shows only Ribbon
        /// calibrations, in their sorted order.
        /// </summary>
        void RefilterCalibrations()
        {
            FiberType fiberType = FiberType.Unknown;
            if (SelectedProfile != null)
                fiberType = SelectedProfile.FiberType;

			IEnumerable<EVTARA.FIT.FiberChek.Calibrations.Calibration> filtereds = _allActiveCalibrations.Where(
					c => c.Metadata.FiberType == fiberType);

            Logger.Debug("All active cal count: {0}. Filtered to fiber type {1}: {2}", 
                _allActiveCalibrations.Count, fiberType, filtereds.Count());
			// In-place update, so bindings to AvailableCalibrations keep working.
			_availableCalibrations.TransformCollection(filtereds);
        }

        /// <summary>
        /// Same fallback chain as profiles, except the current calibration is kept only if the same
        /// object, compared with ==, is still in the filtered list, not one matched by name.
        /// </summary>
        void AutoSelectCalibration()
        {
            Logger.Trace("");
			EVTARA.FIT.FiberChek.Calibrations.Calibration selection = null;

            if (_selectedCalibration != null)
            {
				selection = _availableCalibrations.Where(c => c == _selectedCalibration).FirstOrDefault();
            }

            if (selection == null && _selectedMicroscope != null)
            {
                if (_selectedMicroscope is SCFMicroscope)
                {
                    var scfMic = (SCFMicroscope)_selectedMicroscope;
                    if (scfMic.DolphinDevHost is BTMDeviceHost)
                    {
                        var btmHost = (BTMDeviceHost)scfMic.DolphinDevHost;
                        if (btmHost.HardwareType == DolphinHardwareType.FITETS ||
                            btmHost.HardwareType == DolphinHardwareType.FITETSFX)
                        {
                            // The device reports a calibration as an index, which is matched
                            // against SortIndex among active calibrations. For example, index 2
                            // selects the filtered calibration whose SortIndex is 2. A negative
                            // index means no answer, so one explicit request is made.
                            int index = btmHost.SelectedCalibrationIndex;
                            if (index < 0)
                            {
                                Logger.Warn("Failed to get selected calibration index. Retrying...");
                                btmHost.GetSelectedCalibrationIndex(out index, 1500);
                                if (index < 0)
                                    Logger.Warn("Failed to get selected calibration index on second try.");
                            }
                            if (index >= 0)
                            {
                                selection = _availableCalibrations.Where(c => c.Metadata.IsActive &&
                                    c.Metadata.SortIndex == index).FirstOrDefault();
                            }
                        }
                    }
                }

                // Looks up the name saved by SetCalibration for this microscope and the profile's
                // fiber type. When no map exists yet, an empty one is created and saved, and
                // calName stays null.
                if (selection == null)
                {
                    string calName = null;
                    IDictionary<FiberType, string> calsMap = _selectionSettings.MicNameToCalsMap.Get(_selectedMicroscope.FullName);
                    if (calsMap == null)
                    {
                        calsMap = new Dictionary<FiberType, string>();
                        _selectionSettings.MicNameToCalsMap.Put(_selectedMicroscope.FullName, calsMap);
                    }
                    else
                    {
                        calName = calsMap.Get(_selectedProfile != null ?
                            _selectedProfile.FiberType : FiberType.Unknown);
                    }

                    if (calName != null)
                    {
                        selection = _availableCalibrations.Where(c => c.Name == calName)
                            .FirstOrDefault();
                    }
                }

                if (selection == null)
                {
                    // When all else fails, just use first one on the list.
                    selection = _availableCalibrations.FirstOrDefault();
                }
            }

            // An empty filtered list forces a null calibration; SetCalibration then announces the
            // change but leaves the microscope's calibration untouched.
            if (_availableCalibrations.Count > 0)
                SetCalibration(selection);
            else
                SetCalibration(null);
        }
        #endregion

        #region Connectors
        /// <summary>
        /// Always clears first, so non-FX microscopes end with no connectors. On FITETSFX hardware
        /// each handle in the device's connector map is resolved to a device connector and wrapped.
        /// Unresolvable handles are skipped, and the rest are sorted by name.
        /// </summary>
        void RefreshConnectors()
        {
            _deviceConnectors.Clear();
            if (_curBTMDevHost != null && _curBTMDevHost.HardwareType == DolphinHardwareType.FITETSFX)
            {
                var map = _curBTMDevHost.LoadConnectorMap();
                if (map != null)
                {
                    List<ConnectorDefinition> connsList = new List<ConnectorDefinition>();
                    foreach (var scfHandle in map.Values)
                    {
                        // Checked again for every handle, inside the loop.
                        if (_curBTMDevHost != null)
                        {
                            var scfConn = _curBTMDevHost.GetConnector(scfHandle);
                            if (scfConn != null)
                                connsList.Add(new ConnectorDefinition(scfConn));
                        }
                    }
                    foreach (var conn in connsList.OrderBy(c => c.Name))
                        _deviceConnectors.Add(conn);
                }
            }
        }

        /// <summary>
        /// Same fiber-type rule as calibrations: only connectors matching the profile's type, or
        /// Unknown when there is no profile.
        /// </summary>
        void RefilterConnectors()
        {
            FiberType fiberType = FiberType.Unknown;
            if (SelectedProfile != null)
                fiberType = SelectedProfile.FiberType;

            IEnumerable<IConnectorDefinition> connectors = _deviceConnectors.Where(
                    c => c.FiberType == fiberType);
            _availableConnectors.TransformCollection(connectors);
        }

        /// <summary>
        /// On FITETSFX hardware the connector is first matched by the device's current handle and
        /// is not written back. The first-in-list fallback is written to the device so the device
        /// matches the UI. With an empty list the selection becomes null and nothing is sent.
        /// </summary>
        void AutoSelectConnector()
        {
            IConnectorDefinition selection = null;
            bool notifyDeviceOfChange = false;
            if (_curBTMDevHost != null && _curBTMDevHost.HardwareType == DolphinHardwareType.FITETSFX)
            {
                var handle = _curBTMDevHost.SelectedConnectorHandle;
                if (handle == null)
                {
                    Logger.Warn("Failed to get selected connector handle. Retrying...");
                    _curBTMDevHost.GetSelectedConnectorHandle(out handle, 1500);
                    if (handle == null)
                        Logger.Warn("Failed to get selected connector handle on second try.");
                }

                // Only ConnectorDefinition items carry an SCFHandle, so other connector types are
                // skipped in the match.
                if (handle != null)
                    selection = _availableConnectors.OfType<ConnectorDefinition>().Where(c => c.SCFHandle ==
                        handle).FirstOrDefault();
            }

            if (selection == null)
            {
                // When all else fails, just use first one on the list.
                selection = _availableConnectors.FirstOrDefault();
                notifyDeviceOfChange = selection != null;
            }

            SetConnector(selection, notifyDeviceOfChange);
        }
        #endregion

        #region ISelector implementation
        /// <summary>
        /// The class implements ISelector for both calibrations and profiles, so these members are
        /// explicit. Each returns the same field, command or collection as its named counterpart.
        /// </summary>
        EVTARA.FIT.FiberChek.Calibrations.Calibration ISelector<EVTARA.FIT.FiberChek.Calibrations.Calibration>.SelectedItem
        {
            get { return _selectedCalibration; }
        }

        Applications.Commanding.ICATCommand<EVTARA.FIT.FiberChek.Calibrations.Calibration> ISelector<EVTARA.FIT.FiberChek.Calibrations.Calibration>.SetSelectedItem
        {
            get { return _setCalibrationCmd; }
        }

        ReadOnlyObservableCollection<EVTARA.FIT.FiberChek.Calibrations.Calibration> ISelector<EVTARA.FIT.FiberChek.Calibrations.Calibration>.AvailableItems
        {
            get { return AvailableCalibrations; }
        }

        EVTARA.FIT.FiberChek.Profiles.InspectionProfile ISelector<EVTARA.FIT.FiberChek.Profiles.InspectionProfile>.SelectedItem
        {
            get { return _selectedProfile; }
        }

        Applications.Commanding.ICATCommand<EVTARA.FIT.FiberChek.Profiles.InspectionProfile> ISelector<EVTARA.FIT.FiberChek.Profiles.InspectionProfile>.SetSelectedItem
        {
            get { return _setProfileCmd; }
        }

        ReadOnlyObservableCollection<EVTARA.FIT.FiberChek.Profiles.InspectionProfile> ISelector<EVTARA.FIT.FiberChek.Profiles.InspectionProfile>.AvailableItems
        {
            get { return AvailableProfiles; }
        }
        #endregion

        #region UI Events
        /// <summary>
        /// While software setup is open, profile commits are ignored here; OnSoftwareSetupClosed
        /// queues the resync once the window closes.
        /// </summary>
        void profileStore_ChangesCommitted(object sender, EventArgs e)
        {
            if (!_inSoftwareSetup)
            {
                // Launch in new thread to avoid deadlock with SQLite
                EVTARA.FIT.DotNetCommons.Threading.ThreadPoolHelper.Enqueue(OnSetSelectedMicroscopeComplete);
            }
        }
        /// <summary>
        /// Calibration commits made while device setup is open are ignored here;
        /// OnDeviceSetupClosed refreshes calibrations itself.
        /// </summary>
        void calStore_ChangesCommitted(object sender, EventArgs e)
        {
            if (!_isDeviceSetupOpen)
            {
                // Launch in new thread to avoid deadlock with SQLite
                EVTARA.FIT.DotNetCommons.Threading.ThreadPoolHelper.Enqueue(OnSetSelectedMicroscopeComplete);
            }
        }

        void OnSoftwareSetupOpened(Applications.Events.CATEventArgs<Applications.Setup.ISetupGroup> e)
        {
            _inSoftwareSetup = true;
        }

        /// <summary>
        /// Resyncs only when the closing setup is a profiles setup and it either committed or has
        /// an edited profile. Any other setup source just clears the flag.
        /// </summary>
        void OnSoftwareSetupClosed(Applications.Events.CATEventArgs<Applications.Setup.SetupCloseEventArgs> e)
        {
            _inSoftwareSetup = false;
            var evtArgs = e.Arg;
            var profSetupBase = evtArgs.Source as IProfilesSetupBase;
            if (profSetupBase != null)
            {
                if (evtArgs.CommitChanges || profSetupBase.HasEditedProfile)
                {
                    // Launch in new thread to avoid deadlock with SQLite
                    EVTARA.FIT.DotNetCommons.Threading.ThreadPoolHelper.Enqueue(OnSetSelectedMicroscopeComplete);
                }
            }
        }

        /// <summary>
        /// Set and cleared by the software-setup events and read by profileStore_ChangesCommitted.
        /// </summary>
        bool _inSoftwareSetup = false;

        /// <summary>
        /// Both flags stay set for as long as the device setup window is open.
        /// </summary>
        void OnDeviceSetupOpened(Applications.Events.CATEventArgs<IDeviceSetup> e)
        {
            _isDeviceSetupOpen = true;
            _ignoreAutoFocusEvents = true;
        }

        /// <summary>
        /// Unlike the profile path, this refreshes only calibrations and does so synchronously.
        /// Profiles and connectors are left as they are.
        /// </summary>
        void OnDeviceSetupClosed(EVTARA.FIT.Applications.Events.CATEventArgs<SetupCloseEventArgs> e)
        {
            _isDeviceSetupOpen = false;
            _ignoreAutoFocusEvents = false;

            if (e.Arg.Source is ICalibrationsSetup)
            {
                if (e.Arg.CommitChanges || ((ICalibrationsSetup)e.Arg.Source).MadeCalibrationEdits)
                {
                    RefreshCalibrations();
                    RefilterCalibrations();
                    AutoSelectCalibration();
                }
            }
        }

        /// <summary>
        /// Maps device-side selection changes onto this selector after the base class has handled
        /// the property. Profile and calibration changes are honoured only for FITETS and FITETSFX
        /// BTM hosts. A handle or index with no matching item is ignored rather than clearing the
        /// selection.
        /// </summary>
        protected override void OnMicroscopePropertyChanged(string propertyName)
        {
            base.OnMicroscopePropertyChanged(propertyName);

            if (propertyName == "SelectedProfileHandle" ||
                propertyName == "SelectedCalibrationIndex")
            {
                if (_selectedMicroscope is SCFMicroscope)
                {
                    var scfMic = (SCFMicroscope)_selectedMicroscope;
                    if (scfMic.DolphinDevHost is BTMDeviceHost)
                    {
                        var btmHost = (BTMDeviceHost)scfMic.DolphinDevHost;
                        if (btmHost.HardwareType == DolphinHardwareType.FITETS ||
                            btmHost.HardwareType == DolphinHardwareType.FITETSFX)
                        {
                            if (propertyName == "SelectedProfileHandle")
                            {
                                string profHandle = btmHost.SelectedProfileHandle;
                                if (profHandle == null)
                                    return;
                                // Same "DEVICEHANDLE" matching as AutoSelectProfile; going through
                                // SetProfile also refilters and reselects calibrations and
                                // connectors.
                                var prof = _availableProfiles.FirstOrDefault(p => p.GetFromPropertyBag("DEVICEHANDLE").TryToString() ==
                                    profHandle);

                                if (prof == null)
                                    return;

                                SetProfile(prof);
                            }
                            else
                            {
                                // Device calibration-index changes are not mirrored while the
                                // microscope is in calibration mode.
                                if (scfMic.IsInCalibrationMode)
                                    return; // Don't do this in cal mode

                                int index = btmHost.SelectedCalibrationIndex;
                                if (index < 0)
                                    return;

                                var cal = _availableCalibrations.FirstOrDefault(c => c.Metadata.IsActive &&
                                    c.Metadata.SortIndex == index);

                                if (cal == null)
                                    return;

                                SetCalibration(cal);
                            }
                        }
                    }
                }
            }
            else if (propertyName == "SelectedConnectorHandle")
            {
                // Connector changes use _curBTMDevHost directly, with no hardware-type check. The
                // match is applied with updateDevice false so the handle just reported is not sent
                // back.
                if (_curBTMDevHost != null)
                {
                    var handle = _curBTMDevHost.SelectedConnectorHandle;
                    if (handle != null)
                    {
                        var conn = _availableConnectors.OfType<ConnectorDefinition>().FirstOrDefault(c => c.SCFHandle ==
                            handle);
                        if (conn != null)
                            SetConnector(conn, false);
                    }
                }
            }
        }
        #endregion

	}
}
