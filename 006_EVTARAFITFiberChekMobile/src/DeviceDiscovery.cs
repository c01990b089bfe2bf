/*
 * Wraps the devices reported by four separate sources (PACU, microscope, OPM and Orca managers) as
 * IDevice objects, keeps them in one list and raises ItemArrived and ItemRemoved as that list
 * changes. The constructor wraps each source's current devices and then subscribes to each
 * source's CollectionChanged, so later adds, removes and resets flow through OnDeviceArrived and
 * OnDeviceRemoved. Selection is kept in step both ways. When an IDeviceApp becomes selected, the
 * matching manager's selection and the current tab are updated. When a manager's selection or the
 * tab changes, the matching app is marked selected. Orca devices are wrapped as TantorDeviceImpl,
 * whose microscope and OPM apps are added as the device's logical parts appear.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Application.ORCA;
using EVTARA.FIT.FiberChek.Application.PACU;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.Applications;
using EVTARA.FIT.USBPowerMeter;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Mobile
{
    /// <summary>
    /// Implementation of the IDiscovery interface for FiberChek to handle connections/disconnections to
    /// various FiberChek devices, such as PACU, Microscopes, and OPMs.
    /// </summary>
    public class DeviceDiscovery : IDiscovery<IDevice>
    {
        /// <summary>
        /// Wrapped devices currently offered to listeners. It also serves as the lock object for
        /// the collection and property-change handlers, and it only holds each wrapper once because
        /// AddDevice checks Contains.
        /// </summary>
        private IList<IDevice> _availableDevices;
        /// <summary>
        /// Source of microscopes and of the current microscope selection, which OnDeviceAppSelected
        /// writes back through its SetSelectedMicroscope command.
        /// </summary>
        private IMicroscopeSelector _micSelector;
        private IPacuDeviceManager _pacuDeviceMgr;
        private IOPMDeviceManager _opmDeviceMgr;
        private IOrcaDeviceManager _orcaDeviceMgr;
        private IMessageBoxService _msgBoxSvc;
        /// <summary>
        /// Tab selection is both read, to resync app selection, and written when an app is
        /// selected.
        /// </summary>
        private ITabsViewModel _tabsViewModel;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pacuDeviceMgr">PACU device manager</param>
        /// <param name="micSelector">Microscope selector</param>
        /// <param name="msgBoxSvc">Message box service</param>
        public DeviceDiscovery(IPacuDeviceManager pacuDeviceMgr,
            IMicroscopeSelector micSelector,
            IOPMDeviceManager opmDeviceMgr,
            IOrcaDeviceManager orcaDeviceMgr,
            IMessageBoxService msgBoxSvc,
            ITabsViewModel tabsViewModel)
        {
            // Created before any OnDeviceArrived call below, because AddDevice adds to it.
            _availableDevices = new List<IDevice>();
            _msgBoxSvc = msgBoxSvc;
            _tabsViewModel = tabsViewModel;
            // Subscribed first. A tab change then re-runs the microscope or OPM selection sync for
            // the tab that is now shown.
            _tabsViewModel.PropertyChanged += tabsViewModel_PropertyChanged;
            
            //Hook into PACU manager list
            _pacuDeviceMgr = pacuDeviceMgr;
            // Devices already in the manager's list get no Add notification, so they are wrapped
            // here before subscribing. Subscribing first could deliver an Add for a device that
            // this loop then wraps again.
            foreach (var p in _pacuDeviceMgr.AvailableDevices)
                OnDeviceArrived(p);
            ((INotifyCollectionChanged)_pacuDeviceMgr.AvailableDevices).CollectionChanged += availableDevices_CollectionChanged;

            //Now hook into microscope manager list
            _micSelector = micSelector;
            // Same replay-then-subscribe pattern as the PACU list. The PropertyChanged hook below
            // mirrors the selector's SelectedMicroscope onto the matching app.
            foreach (var microscope in _micSelector.AvailableMicroscopes)
                OnDeviceArrived(microscope);
            ((INotifyCollectionChanged)_micSelector.AvailableMicroscopes).CollectionChanged += availableDevices_CollectionChanged;
            ((INotifyPropertyChanged)_micSelector).PropertyChanged += micMgr_PropertyChanged;

            //OPMs
            _opmDeviceMgr = opmDeviceMgr;
            // OPMs follow the same pattern. OnDeviceArrived skips the CarolinaRefOPM type, so
            // those never get a wrapper.
            foreach (var opm in _opmDeviceMgr.AvailableOPMs)
                OnDeviceArrived(opm);
            ((INotifyCollectionChanged)_opmDeviceMgr.AvailableOPMs).CollectionChanged += availableDevices_CollectionChanged;
            ((INotifyPropertyChanged)_opmDeviceMgr).PropertyChanged += opmDeviceMgr_PropertyChanged;

            //Tantor
            _orcaDeviceMgr = orcaDeviceMgr;
            // Orca devices only get a wrapper once one of their logical parts exists. Until then
            // OnDeviceArrived only hooks their PropertyChanged.
            foreach (var orca in _orcaDeviceMgr.AvailableDevices)
                OnDeviceArrived(orca);
            ((INotifyCollectionChanged)_orcaDeviceMgr.AvailableDevices).CollectionChanged += availableDevices_CollectionChanged;
        }

        /// <summary>
        /// When the selector's SelectedMicroscope changes, this finds the first device app in any
        /// wrapper whose ActualDevice is that microscope and marks it selected. That covers both a
        /// DolphinDeviceImpl's app and a TantorDeviceImpl's MicApp wrapping the same microscope
        /// object. tabsViewModel_PropertyChanged also calls it directly to resync.
        /// </summary>
        private void micMgr_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedMicroscope")
            {
                IActualDevice d;
                // Only device apps are searched, not top-level devices, so a PACU wrapper, which
                // has no apps, can never match.
                lock (_availableDevices)
                    d = _availableDevices
                    .SelectMany(d1 => d1.DeviceApps)
                    .OfType<IActualDevice>()
                    .FirstOrDefault(d1 => d1.ActualDevice == _micSelector.SelectedMicroscope);
                if (d != null)
                {
                    // The app's IsSelected setter only raises a change when the value differs.
                    // When the selection came from the app itself, this is a no-op, which stops
                    // the app-to-manager-to-app loop.
                    d.Cast<IDeviceApp>().IsSelected = true;
                }
            }
        }

        /// <summary>
        /// OPM counterpart of micMgr_PropertyChanged. It matches an OPMAppImpl, either standalone
        /// or inside a TantorDeviceImpl, whose ActualDevice is SelectedOPM.
        /// </summary>
        private void opmDeviceMgr_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedOPM")
            {
                IActualDevice d;
                lock (_availableDevices)
                    d = _availableDevices
                    .SelectMany(d1 => d1.DeviceApps)
                    .OfType<IActualDevice>()
                    .FirstOrDefault(d1 => d1.ActualDevice == _opmDeviceMgr.SelectedOPM);
                if (d != null)
                {
                    d.Cast<IDeviceApp>().IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Switching to the Inspection or OPM tab re-marks the app for that tab's current
        /// selection. Other tabs and other property names are ignored.
        /// </summary>
        private void tabsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "SelectedTab")
                return;
            if (_tabsViewModel.SelectedTab == TabView.Inspection)
                micMgr_PropertyChanged(this, new PropertyChangedEventArgs("SelectedMicroscope"));
            else if (_tabsViewModel.SelectedTab == TabView.OPM)
                opmDeviceMgr_PropertyChanged(this, new PropertyChangedEventArgs("SelectedOPM"));
        }

        /// <summary>
        /// Shared handler for all four source lists. Add and Remove act only on the changed items.
        /// Replace and Move are not handled.
        /// </summary>
        private void availableDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            //Send notification to interested parties when items are added/deleted
            lock (_availableDevices)
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        if (e.NewItems != null)
                        {
                            foreach (var d in e.NewItems)
                                OnDeviceArrived(d);
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        if (e.OldItems != null)
                        {
                            foreach (var d in e.OldItems)
                                OnDeviceRemoved(d);
                        }
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        // A Reset carries no item list. Each top-level wrapper whose underlying
                        // device is no longer in any source list is removed. Example: if the
                        // microscope list resets to empty, microscope wrappers go while PACU
                        // wrappers stay because their devices are still in the PACU list. ToList
                        // takes a snapshot first, because OnDeviceRemoved changes
                        // _availableDevices.
                        foreach (var d in _availableDevices.OfType<IActualDevice>().Select(a => a.ActualDevice).Where(a => !IsSourceDevice(a)).ToList())
                            OnDeviceRemoved(d);
                        break;
                }
            }
        }

        /// <summary>
        /// True when the object is still in any one of the four manager lists. Comparison is by
        /// Contains on each list.
        /// </summary>
        private bool IsSourceDevice(object device)
        {
            return _pacuDeviceMgr.AvailableDevices.Cast<object>().Contains(device)
                || _micSelector.AvailableMicroscopes.Cast<object>().Contains(device)
                || _opmDeviceMgr.AvailableOPMs.Cast<object>().Contains(device)
                || _orcaDeviceMgr.AvailableDevices.Cast<object>().Contains(device);
        }

        /// <summary>
        /// Builds a wrapper for each kind of device the object matches and adds it. The checks are
        /// independent ifs, not else-ifs, so an object matching more than one interface gets one
        /// wrapper per match. Orca devices are hooked for later property changes and handed to
        /// ProcessOrcaDevice.
        /// </summary>
        private void OnDeviceArrived(object device)
        {
            var pacu = device as IPacuDevice;
            if (pacu != null)
            {
                PacuDeviceImpl impl = new PacuDeviceImpl(pacu);
                AddDevice(impl);
            }

            var dolphin = device as SCFMicroscope;
            if (dolphin != null)
            {
                // Only these four hardware types get a wrapper. A microscope of any other hardware
                // type is not offered at all.
                switch (dolphin.DolphinDevHost.HardwareType)
                {
                    case DolphinHardwareType.Dolphin:
                    case DolphinHardwareType.Dolphin2008:
                    case DolphinHardwareType.Dolphin7K:
                    case DolphinHardwareType.Dolphin475:
                        {
                            var impl = new DolphinDeviceImpl(dolphin);
                            bool fcmEnabled = false;
                            // Non-USB connections skip the query and are treated as enabled.
                            if(!dolphin.ConnectionType.HasFlag(Communication.ConnectionType.USB))
                            {
                                fcmEnabled = true;
                            }
                            else
                            {
                                // Over USB, the enabled state is queried up to three times, each
                                // with a 1000 timeout, stopping at the first success. If all three
                                // fail, fcmEnabled keeps whatever the last call wrote to it.
                                for (int i = 0; i < 3; i++)
                                {
                                    if (dolphin.DolphinDevHost.GetFCMobileEnabled(out fcmEnabled, 1000))
                                        break;
                                }
                            }
                            
                            impl.IsFCMEnabled = fcmEnabled;
                            // The app is preselected only when this microscope is already the
                            // selector's choice and the device is enabled. Selecting it before
                            // AddDevice means no app_PropertyChanged is triggered by this.
                            if (_micSelector.SelectedMicroscope == dolphin && fcmEnabled)
                            {
                                impl.DeviceApps[0].IsSelected = true;
                            }
                            AddDevice(impl);
                        }
                        
                        break;
                }
            }

            var opm = device as IOPMDevice;
            // Every other OPM type gets one wrapper with a single OPM app, preselected if the
            // manager already has it selected.
            if (opm != null && opm.DeviceType != DeviceType.CarolinaRefOPM)
            {
                var impl = new OPMDeviceImpl(opm);
                if (_opmDeviceMgr.SelectedOPM == opm)
                {
                    impl.DeviceApps[0].IsSelected = true;
                }
                AddDevice(impl);
            }

            var tantor = device as IOrcaDevice;
            if (tantor != null)
            {
                // Hooked before processing so that a later LogicalPCM or LogicalOPM change can
                // create the wrapper or add its apps. OnDeviceRemoved unhooks it.
                tantor.PropertyChanged += orca_PropertyChanged;
                ProcessOrcaDevice(tantor);
            }
        }

        /// <summary>
        /// Reacts only to LogicalPCM or LogicalOPM changes, re-running ProcessOrcaDevice under the
        /// list lock so apps can be added to an existing wrapper.
        /// </summary>
        private void orca_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName != "LogicalPCM" && e.PropertyName != "LogicalOPM")
                return;
            var tantor = sender as IOrcaDevice;
            if(tantor == null)
                return;
            lock (_availableDevices)
            {
                ProcessOrcaDevice(tantor);
            }
        }

        /// <summary>
        /// Creates or updates the TantorDeviceImpl for an Orca device. Nothing happens until at
        /// least one logical part exists. The two listed types also need LogicalPCM, because their
        /// enabled check queries it. Example: an SCDV with only LogicalOPM set returns here, and
        /// after LogicalPCM appears a later call creates the wrapper with both apps.
        /// </summary>
        private void ProcessOrcaDevice(IOrcaDevice orca)
        {
            if (orca.LogicalOPM == null && orca.LogicalPCM == null)
                return;
            if(orca.DeviceType == OrcaDeviceType.TYPE_TANTOR_OPM_BOSTON || orca.DeviceType == OrcaDeviceType.TYPE_TANTOR_SCDV)
            {
                if(orca.LogicalPCM == null)
                    return;
            }
            // Looks for an existing wrapper, so repeated calls from property changes update that
            // wrapper instead of adding a second one.
            TantorDeviceImpl dev = _availableDevices.OfType<TantorDeviceImpl>().FirstOrDefault(d => d.ActualDevice == orca);
            bool newDev = false;
            if(dev == null)
            {
                // Types other than the two listed are treated as enabled without a query.
                bool fcmEnabled = true;
                if(orca.DeviceType == OrcaDeviceType.TYPE_TANTOR_OPM_BOSTON || orca.DeviceType == OrcaDeviceType.TYPE_TANTOR_SCDV)
                {
                    fcmEnabled = false;
                    bool result = false;
                    for (int i = 0; i < 3; i++)
                    {
                        result = orca.LogicalPCM.DolphinDevHost.GetFCMobileEnabled(out fcmEnabled, 1000);
                        if (result)
                            break;
                    }
                    // Unlike the Dolphin path, a query that fails all three times leaves these
                    // devices enabled.
                    if (!result)
                        fcmEnabled = true;
                }
                dev = new TantorDeviceImpl(orca, _tabsViewModel);
                dev.IsFCMEnabled = fcmEnabled;
                newDev = true;
            }
            // A microscope app is added only when the device is enabled. A disabled device may
            // still get an OPM app below.
            if (dev.IsFCMEnabled && orca.LogicalPCM != null && dev.MicApp == null)
                dev.MicApp = new SCFMicroscopeApp(orca.LogicalPCM);
            if (orca.LogicalOPM != null && dev.OPMApp == null)
                dev.OPMApp = new OPMAppImpl(orca.LogicalOPM);
            // AddDevice runs after the apps are set, so its loop hooks them, and it subscribes to
            // DeviceApps only afterwards. Apps added on later calls reach app_PropertyChanged
            // through deviceApps_CollectionChanged instead.
            if (newDev)
                AddDevice(dev);
        }

        /// <summary>
        /// Removes the top-level wrapper whose ActualDevice is the departed object. It then looks
        /// for an app elsewhere that wraps the same object and, for an OPM app, detaches it from
        /// its parent. Finally it unhooks Orca property changes.
        /// </summary>
        private void OnDeviceRemoved(object device)
        {
            var dev = _availableDevices.OfType<IActualDevice>().FirstOrDefault(d => d.ActualDevice == device);
            if (dev != null)
                RemoveDevice((IDevice)dev);
            // This runs after the top-level removal, so an OPM that had its own OPMDeviceImpl is
            // no longer found here. A match can only be an app inside a wrapper still in the list.
            var app = _availableDevices.SelectMany(d => d.DeviceApps).OfType<IActualDevice>().FirstOrDefault(a => a.ActualDevice == device);
            if (app != null)
            {
                // Clearing OPMApp makes TantorDeviceImpl remove the app from its DeviceApps and
                // unhook its own handler.
                if (app is OPMAppImpl)
                {
                    ((TantorDeviceImpl) ((OPMAppImpl) app).Parent).OPMApp = null;
                }
            }
            var orca = device as IOrcaDevice;
            if (orca != null)
            {
                // Undoes the hook added in OnDeviceArrived. Without it, later LogicalPCM or
                // LogicalOPM changes could rebuild a wrapper for a removed device.
                orca.PropertyChanged -= orca_PropertyChanged;
            }
        }

        /// <summary>
        /// Null and already-listed devices are ignored. Otherwise the current apps and the
        /// DeviceApps collection are hooked, the device is listed, and ItemArrived is raised last,
        /// so listeners see it already listed.
        /// </summary>
        private void AddDevice(IDevice device)
        {
            if (device != null)
            {
                if (!_availableDevices.Contains(device))
                {
                    // Apps present now are hooked directly. Apps added later are hooked by
                    // deviceApps_CollectionChanged.
                    foreach (var app in device.DeviceApps)
                    {
                        app.PropertyChanged += app_PropertyChanged;
                    }
                    ((INotifyCollectionChanged)device.DeviceApps).CollectionChanged += deviceApps_CollectionChanged;
                    _availableDevices.Add(device);
                    if (ItemArrived != null)
                        ItemArrived(this, device);
                }
            }
        }

        /// <summary>
        /// The device is removed from the list and ItemRemoved is raised before its apps are
        /// unhooked and it is disposed, so listeners still get a live object. A device not in the
        /// list is ignored.
        /// </summary>
        private void RemoveDevice(IDevice device)
        {
            if (device != null)
            {
                int index = _availableDevices.IndexOf(device);
                if (index >= 0)
                {
                    _availableDevices.RemoveAt(index);
                    if (ItemRemoved != null)
                        ItemRemoved(this, device);
                    foreach (var app in device.DeviceApps)
                    {
                        app.PropertyChanged -= app_PropertyChanged;
                    }
                    if (device is IDisposable)
                        ((IDisposable)device).Dispose();
                }
            }
        }

        /// <summary>
        /// Keeps app_PropertyChanged subscriptions in step with a device's app list as apps are
        /// added or removed after AddDevice.
        /// </summary>
        private void deviceApps_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            //Add event handlers for item added
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                foreach (var app in e.NewItems.OfType<IDeviceApp>())
                {
                    app.PropertyChanged += app_PropertyChanged;
                    // An app that arrives already selected would raise no IsSelected change, so
                    // its selection is applied here.
                    if (app.IsSelected)
                        OnDeviceAppSelected(app);
                }
            }
            //Remove event handlers for item removed
            if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
            {
                foreach (var app in e.OldItems.OfType<IDeviceApp>())
                {
                    app.PropertyChanged -= app_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Only a change to IsSelected that leaves it true drives selection. Deselection is
        /// ignored.
        /// </summary>
        private void app_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var app = sender as IDeviceApp;
            if (app == null)
                return;
            switch (e.PropertyName)
            {
                case "IsSelected":
                    if (app.IsSelected)
                        OnDeviceAppSelected(app);
                    break;
            }

        }

        /// <summary>
        /// Pushes an app's selection to its manager and switches to its tab. The command runs only
        /// when the selection differs, and the resulting manager notification then finds the app
        /// already selected.
        /// </summary>
        private void OnDeviceAppSelected(IDeviceApp app)
        {
            switch (app.AppType)
            {
                case DeviceAppType.Microscope:
                    // Microscope apps wrap a MicroscopeBase, and OPM apps wrap an IOPMDevice. Both
                    // are reached through IActualDevice.
                    var mic = (MicroscopeBase)((IActualDevice)app).ActualDevice;
                    if (_micSelector.SelectedMicroscope != mic)
                        _micSelector.SetSelectedMicroscope.Execute(mic);
                    _tabsViewModel.SelectedTab = TabView.Inspection;
                    break;
                case DeviceAppType.OPM:
                    var opm = (IOPMDevice)((IActualDevice)app).ActualDevice;
                    if (_opmDeviceMgr.SelectedOPM != opm)
                        _opmDeviceMgr.SetSelectedOPM.Execute(opm);
                    _tabsViewModel.SelectedTab = TabView.OPM;
                    break;
                // Import apps change neither manager nor tab.
                case DeviceAppType.Import:
                    //Special case
                    break;
            }
        }

        #region IDiscovery implementation
        /// <summary>
        /// Raised by AddDevice after a wrapper is listed.
        /// </summary>
        public event EventHandler45<IDevice> ItemArrived;

        public event EventHandler45<IDevice> ItemRemoved;

        /// <summary>
        /// Returns a copy, so callers can enumerate while arrivals and removals change the list.
        /// </summary>
        public IEnumerable<IDevice> GetAvailableItems()
        {
            return _availableDevices.ToList();
        }
        #endregion

        /// <summary>
        /// PACU wrapper with an empty, fixed app list and IsSelectable false. It only forwards
        /// DisplayName changes.
        /// </summary>
        private class PacuDeviceImpl : IDevice, IActualDevice
        {
            private IPacuDevice _pacuDevice;

            #region INotifyPropertyChanged
            public event PropertyChangedEventHandler PropertyChanged;

            private void NotifyPropertyChanged(String propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            #endregion

            public PacuDeviceImpl(IPacuDevice pacuDevice)
            {
                _pacuDevice = pacuDevice;
                _pacuDevice.PropertyChanged += pacuDevice_PropertyChanged;
                // No apps are ever added. Nothing can select through this device, and the
                // selection sync searches find nothing in it.
                DeviceApps = new ReadOnlyObservableCollection<IDeviceApp>(new ObservableCollection<IDeviceApp>());
            }

            private void pacuDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "DisplayName")
                    NotifyPropertyChanged("DisplayName");
            }

            #region IDevice implementation

            public string DisplayName
            {
                get { return _pacuDevice.DisplayName; }
            }

            public bool IsSelectable
            {
                get { return false; }
            }

            /// <summary>
            /// Plain auto-property. Unlike the other wrappers, setting it raises no
            /// PropertyChanged.
            /// </summary>
            public bool IsSelected { get; set; }

            public bool SupportsDeviceSettings
            {
                get { return true; }
            }
            #endregion

            #region IActualDevice implementation
            public object ActualDevice
            {
                get { return _pacuDevice; }
            }
            #endregion

            public ReadOnlyObservableCollection<IDeviceApp> DeviceApps { get; private set; }
        
            public void Dispose()
            {
                _pacuDevice.PropertyChanged -= pacuDevice_PropertyChanged;
            }
        }

        /// <summary>
        /// Microscope wrapper holding exactly one SCFMicroscopeApp, created with Parent set to this
        /// wrapper. IsFCMEnabled, set by OnDeviceArrived, drives both IsSelectable and the
        /// IFCMLicensable answer.
        /// </summary>
        private class DolphinDeviceImpl : IDevice, IActualDevice, IFCMLicensable
        {
            #region SupportsDeviceSettings constants
            private const bool _SupportsDeviceSettings = true;
            #endregion

            #region INotifyPropertyChanged
            public event PropertyChangedEventHandler PropertyChanged;

            private void NotifyPropertyChanged(String propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            #endregion
            private SCFMicroscope _scfMic;
            private bool _isSelected;
            public DolphinDeviceImpl(SCFMicroscope dolphin)
            {
                _scfMic = dolphin;
                _scfMic.PropertyChanged += scfMic_PropertyChanged;
                var app = new SCFMicroscopeApp(_scfMic);
                app.Parent = this;
                // The list is built from a one-item array and exposed read-only, so this device's
                // app set stays fixed.
                DeviceApps = new ReadOnlyObservableCollection<IDeviceApp>(new ObservableCollection<IDeviceApp>(new IDeviceApp[]{app}));
            }

            public bool IsFCMEnabled { get; set; }

            #region IFCMLicensable implementation
            bool IFCMLicensable.IsLicensed
            {
                get { return IsFCMEnabled; }
            }

            #endregion
            #region IDevice implementation

            public string DisplayName
            {
                get { return _scfMic.DisplayName; }
            }

            public bool IsSelectable
            {
                // A device whose enabled check came back false is listed but not selectable.
                get { return IsFCMEnabled; }
            }

            public bool SupportsDeviceSettings
            {
                get { return _SupportsDeviceSettings; }
            }

            #endregion

            public ReadOnlyObservableCollection<IDeviceApp> DeviceApps { get; private set; }

            public bool IsSelected
            {
                get { return _isSelected; }
                set
                {
                    if (_isSelected != value)
                    {
                        _isSelected = value;
                        NotifyPropertyChanged("IsSelected");
                    }
                }
            }

            #region IActualDevice implementation
            public object ActualDevice
            {
                get { return _scfMic; }
            }
            #endregion

            private void scfMic_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "DisplayName")
                    NotifyPropertyChanged("DisplayName");
            }

            public void Dispose()
            {
                _scfMic.PropertyChanged -= scfMic_PropertyChanged;
                // Disposes the wrapped app too, which removes that app's handler from the
                // microscope.
                foreach (var app in DeviceApps.OfType<IDisposable>())
                    app.Dispose();
            }
        }

        /// <summary>
        /// App for one microscope, used alone inside DolphinDeviceImpl or as TantorDeviceImpl's
        /// MicApp. Its ActualDevice is the microscope, which the selection sync compares against
        /// SelectedMicroscope.
        /// </summary>
        private class SCFMicroscopeApp : IDeviceApp, IActualDevice
        {
            #region INotifyPropertyChanged
            public event PropertyChangedEventHandler PropertyChanged;

            private void NotifyPropertyChanged(String propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            #endregion
            private SCFMicroscope _scfMic;
            private bool _isSelected;
            public SCFMicroscopeApp(SCFMicroscope scfMic)
            {
                _scfMic = scfMic;
                _scfMic.PropertyChanged += scfMic_PropertyChanged;
            }

            #region IDeviceApp implementation

            public string DisplayName
            {
                get { return _scfMic.DisplayName; }
            }

            /// <summary>
            /// Set by the owning device: in DolphinDeviceImpl's constructor, or by
            /// TantorDeviceImpl's MicApp setter.
            /// </summary>
            public IDevice Parent { get; set; }

            public DeviceAppType AppType
            {
                get { return DeviceAppType.Microscope; }
            }

            public bool IsSelected
            {
                get { return _isSelected; }
                set
                {
                    if (_isSelected != value)
                    {
                        _isSelected = value;
                        NotifyPropertyChanged("IsSelected");
                    }
                }
            }
            #endregion

            public void Dispose()
            {
                _scfMic.PropertyChanged -= scfMic_PropertyChanged;
            }

            #region IActualDevice implementation
            public object ActualDevice
            {
                get { return _scfMic; }
            }
            #endregion
            private void scfMic_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "DisplayName")
                    NotifyPropertyChanged("DisplayName");
            }
        }

        /// <summary>
        /// OPM wrapper with a single OPMAppImpl whose Parent is this wrapper. It is selectable
        /// without any enabled check.
        /// </summary>
        private class OPMDeviceImpl : IDevice, IActualDevice
        {
            #region SupportsDeviceSettings constants
            private const bool _SupportsDeviceSettings = true;
            #endregion

            #region INotifyPropertyChanged
            public event PropertyChangedEventHandler PropertyChanged;

            private void NotifyPropertyChanged(String propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            #endregion
            private IOPMDevice _opm;
            private bool _isSelected;
            public OPMDeviceImpl(IOPMDevice opm)
            {
                _opm = opm;
                _opm.PropertyChanged += opm_PropertyChanged;
                var app = new OPMAppImpl(opm);
                app.Parent = this;
                DeviceApps = new ReadOnlyObservableCollection<IDeviceApp>(new ObservableCollection<IDeviceApp>(new IDeviceApp[] { app }));
            }

            public string DisplayName
            {
                get { return _opm.DisplayName; }
            }

            public bool IsSelectable
            {
                get { return true; }
            }

            public bool SupportsDeviceSettings
            {
                get { return _SupportsDeviceSettings; }
            }

            public ReadOnlyObservableCollection<IDeviceApp> DeviceApps
            { get; private set; }

            public bool IsSelected
            {
                get { return _isSelected; }
                set
                {
                    if (_isSelected != value)
                    {
                        _isSelected = value;
                        NotifyPropertyChanged("IsSelected");
                    }
                }
            }

            #region IActualDevice implementation
            public object ActualDevice
            {
                get { return _opm; }
            }
            #endregion

            private void opm_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "DisplayName")
                    NotifyPropertyChanged("DisplayName");
            }

            public void Dispose()
            {
                _opm.PropertyChanged -= opm_PropertyChanged;
                foreach (var app in DeviceApps.OfType<IDisposable>())
                    app.Dispose();
            }
        }

        /// <summary>
        /// App for one OPM, either inside OPMDeviceImpl or as TantorDeviceImpl's OPMApp.
        /// OnDeviceRemoved reads its Parent to detach it.
        /// </summary>
        private class OPMAppImpl : IDeviceApp, IActualDevice
        {
            #region INotifyPropertyChanged
            public event PropertyChangedEventHandler PropertyChanged;

            private void NotifyPropertyChanged(String propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            #endregion
            private IOPMDevice _opm;
            private bool _isSelected;
            public OPMAppImpl(IOPMDevice opm)
            {
                _opm = opm;
                _opm.PropertyChanged += opm_PropertyChanged;
            }

            #region IDeviceApp implementation

            public string DisplayName
            {
                get { return _opm.DisplayName; }
            }

            public IDevice Parent { get; set; }

            public DeviceAppType AppType
            {
                get { return DeviceAppType.OPM; }
            }

            public bool IsSelected
            {
                get { return _isSelected; }
                set
                {
                    if (_isSelected != value)
                    {
                        _isSelected = value;
                        NotifyPropertyChanged("IsSelected");
                    }
                }
            }
            #endregion

            #region IDisposable implementation
            public void Dispose()
            {
                _opm.PropertyChanged -= opm_PropertyChanged;
            }

            #endregion

            #region IActualDevice implementation
            public object ActualDevice
            {
                get { return _opm; }
            }
            #endregion

            private void opm_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "DisplayName")
                    NotifyPropertyChanged("DisplayName");
            }
        }

        /// <summary>
        /// Orca wrapper whose apps are added and removed through MicApp and OPMApp. It keeps the
        /// Orca's LogicalDeviceMode and its apps' selection in step, so that selecting an app
        /// switches the mode and a mode change selects the matching app.
        /// </summary>
        private class TantorDeviceImpl : IDevice, IActualDevice, IFCMLicensable
        {
            #region SupportsDeviceSettings constants
            private const bool _SupportsDeviceSettings = true;
            #endregion

            #region INotifyPropertyChanged
            public event PropertyChangedEventHandler PropertyChanged;

            private void NotifyPropertyChanged(String propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            #endregion
            private IOrcaDevice _orca;
            private bool _isSelected;
            private ObservableCollection<IDeviceApp> _deviceApps;
            private SCFMicroscopeApp _micApp;
            private OPMAppImpl _opmApp;
            private ITabsViewModel _tabsViewModel;
            public TantorDeviceImpl(IOrcaDevice orca, ITabsViewModel tabsViewModel)
            {
                _orca = orca;
                _orca.PropertyChanged += orca_PropertyChanged;
                _deviceApps = new ObservableCollection<IDeviceApp>();
                // Listeners get the read-only view, and only the MicApp and OPMApp setters change
                // the inner list.
                DeviceApps = new ReadOnlyObservableCollection<IDeviceApp>(_deviceApps);
                // The mode is taken from the device at construction, replacing the field's PCM
                // default.
                _deviceMode = _orca.LogicalDeviceMode;
                _tabsViewModel = tabsViewModel;
            }

            public bool IsFCMEnabled { get; set; }

            #region IFCMLicensable implementation
            bool IFCMLicensable.IsLicensed
            {
                get { return IsFCMEnabled; }
            }

            #endregion
            #region IDevice implementation

            public string DisplayName
            {
                get { return _orca.DisplayName; }
            }

            /// <summary>
            /// Example: a wrapper holding only an OPM app is selectable only while IsFCMEnabled is
            /// true.
            /// </summary>
            public bool IsSelectable
            {
                //Selectable if at least 1 child device app
                get { return _deviceApps.Count > 0 && IsFCMEnabled; }
            }

            public bool SupportsDeviceSettings
            {
                get { return _SupportsDeviceSettings; }
            }

            public ReadOnlyObservableCollection<IDeviceApp> DeviceApps
            { get; private set; }

            public bool IsSelected
            {
                get { return _isSelected; }
                set
                {
                    if (_isSelected != value)
                    {
                        _isSelected = value;
                        NotifyPropertyChanged("IsSelected");
                    }
                }
            }

            #region IActualDevice implementation
            public object ActualDevice
            {
                get { return _orca; }
            }
            #endregion

            /// <summary>
            /// Replacing the app removes and unhooks the old one, then parents, adds and hooks the
            /// new one. The DeviceApps change is what lets DeviceDiscovery hook or unhook its own
            /// handler. Assigning the same value does nothing.
            /// </summary>
            public SCFMicroscopeApp MicApp
            {
                get { return _micApp; }
                set
                {
                    if (_micApp != value)
                    {
                        if (_micApp != null)
                        {
                            _micApp.PropertyChanged -= app_PropertyChanged;
                            _deviceApps.Remove(_micApp);
                        }
                        _micApp = value;
                        if (_micApp != null)
                        {
                            _micApp.Parent = this;
                            _deviceApps.Add(_micApp);
                            _micApp.PropertyChanged += app_PropertyChanged;
                        }
                    }
                }
            }

            /// <summary>
            /// Same replacement steps as MicApp. Setting null, as OnDeviceRemoved does, removes the
            /// app from DeviceApps.
            /// </summary>
            public OPMAppImpl OPMApp
            {
                get { return _opmApp; }
                set
                {
                    if (_opmApp != value)
                    {
                        if (_opmApp != null)
                        {
                            _deviceApps.Remove(_opmApp);
                            _opmApp.PropertyChanged -= app_PropertyChanged;
                        }
                        _opmApp = value;
                        if (_opmApp != null)
                        {
                            _opmApp.Parent = this;
                            _deviceApps.Add(_opmApp);
                            _opmApp.PropertyChanged += app_PropertyChanged;
                        }
                    }
                }
            }
            #endregion

            private void orca_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                switch (e.PropertyName)
                {
                    case "DisplayName":
                        NotifyPropertyChanged("DisplayName");
                        break;
                    // A mode change on the device selects the matching app, which then flows
                    // through DeviceDiscovery to the manager and the tab. The app's setter ignores
                    // a value it already has.
                    case "LogicalDeviceMode":
                        _deviceMode = _orca.LogicalDeviceMode;
                        if (_deviceMode == OrcaLogicalDevice.OPM && _opmApp != null)
                            _opmApp.IsSelected = true;
                        if (_deviceMode == OrcaLogicalDevice.PCM && _micApp != null)
                            _micApp.IsSelected = true;
                        break;
                }
            }

            private void app_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                switch (e.PropertyName)
                {
                    case "IsSelected":
                        // Only the mode field and the device are updated here. The IsSelected
                        // check skips the write when the mode already matches, so a selection
                        // caused by a mode change does not write back.
                        if (_micApp != null && _micApp.IsSelected && _deviceMode != OrcaLogicalDevice.PCM)
                            DeviceMode = OrcaLogicalDevice.PCM;
                        if (_opmApp != null && _opmApp.IsSelected && _deviceMode != OrcaLogicalDevice.OPM)
                            DeviceMode = OrcaLogicalDevice.OPM;
                        break;
                }
            }

            /// <summary>
            /// Local copy of the Orca's LogicalDeviceMode. It is compared before writing so that
            /// unchanged modes are not pushed to the device.
            /// </summary>
            private OrcaLogicalDevice _deviceMode = OrcaLogicalDevice.PCM;

            private OrcaLogicalDevice DeviceMode
            {
                get { return _deviceMode; }
                set
                {
                    if (_deviceMode != value)
                    {
                        _deviceMode = value;
                        // The field is updated before the device, so any LogicalDeviceMode
                        // notification the write causes sees no difference to act on beyond
                        // selecting the already-selected app.
                        _orca.LogicalDeviceMode = _deviceMode;
                    }
                }
            }

            /// <summary>
            /// Unhooks from the Orca and disposes the current apps, whose Dispose unhooks them from
            /// their logical microscope or OPM.
            /// </summary>
            public void Dispose()
            {
                _orca.PropertyChanged -= orca_PropertyChanged;
                foreach (var app in DeviceApps.OfType<IDisposable>())
                    app.Dispose();
            }
        }
    }
}
