/*
 * Tracks one device object for each power meter host that discovery reports, and keeps one of them
 * selected; the selected device is the one this manager starts readings on. Hosts already known
 * are wrapped in the constructor. Later arrivals and removals go through one dedicated queue
 * thread, so they are handled one at a time and in order. Each new device takes its reading
 * interval and button hold time from the OPM settings and is initialized before it joins the list.
 * Changing the selection stops the old device's readings, starts the new one's, and notifies both
 * selection properties. The setup command builds a device setup page for a given device and
 * publishes it as an event.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.Logging;
using EVTARA.FIT.USBPowerMeter;

using Unity;
using Unity.Resolution;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
    /// <summary>
    /// Keeps an <see cref="IOPMDevice"/> for each power meter host the discovery finds, and the selected one,
    /// whose readings run while it is selected.
    /// </summary>
    public class OPMDeviceManager : IOPMDeviceManager
    {
        private IOPMDevHostDiscovery _discovery;
        private IOPM _settings;
        private IUnityContainer _container;
        private IEventScope _eventScope;
        private INotificationService _noteSvc;
        private ILoggerFactory _loggerFactory;
        /// <summary>
        /// Holds both the device list and the selection; its SelectedItemChanged event is what
        /// starts and stops readings.
        /// </summary>
        private SelectorHelper<IOPMDevice> _selector;
        private CATActionCommand<IOPMDevice> _setupDeviceCmd;
        private IRaisableEvent<ISetupGroup> _editingDeviceSetupEvent;

        public OPMDeviceManager(IOPMDevHostDiscovery discovery, IOPM settings, IUnityContainer container,
            IEventScope eventScope, INotificationService noteSvc, ILoggerFactory loggerFactory)
        {
            _discovery = discovery;
            _settings = settings;
            _container = container;
            _eventScope = eventScope;
            _noteSvc = noteSvc;
            _loggerFactory = loggerFactory;

            _selector = new SelectorHelper<IOPMDevice>(loggerFactory);
            // Subscribed before any host is added, so the automatic first selection in
            // discovery_ItemArrived already starts that device's readings.
            _selector.SelectedItemChanged += selector_SelectedItemChanged;
            _setupDeviceCmd = new CATActionCommand<IOPMDevice>(this, "SetupDevice", SetupDeviceImpl, loggerFactory.CreateLogger("OPMDeviceManager.Command"));
            _editingDeviceSetupEvent = eventScope.GetRaisableEvent<ISetupGroup>(EventIDs.Window.EditingDeviceSetup);

            // Hosts present at construction are wrapped synchronously on the constructor's thread,
            // not through the queue below.
            foreach (var host in _discovery.GetAvailableItems())
            {
                discovery_ItemArrived(_discovery, host);
            }
            // A meter comes and goes in order on a thread of its own: a handset's meter is found on the handset's
            // message thread, which must be free to take the handset's replies while the meter is set up.
            var arrivals = new ThreadProcQueueThreadMarshaller("OPMDeviceManager");
            _discovery.ItemArrived += (sender, host) => arrivals.InvokeAsync((Action)(() => discovery_ItemArrived(sender, host)));
            _discovery.ItemRemoved += (sender, host) => arrivals.InvokeAsync((Action)(() => discovery_ItemRemoved(sender, host)));
        }

        private void discovery_ItemArrived(object sender, OPMDeviceHost host)
        {
            // A PowerChek host gets the PowerChek-specific device; any other host gets the generic
            // OPMDevice.
            var powerChekHost = host as PowerChekDeviceHost;
            var device = powerChekHost != null
                ? new PowerChekDevice(powerChekHost, _loggerFactory, _eventScope, _noteSvc, ThreadMarshallerService.GetThreadMarshaller())
                : new OPMDevice(host, _loggerFactory, _eventScope, _noteSvc);
            // The settings are read only here, when the device is created, so later changes to
            // them don't reach devices that already exist.
            device.ReadingInterval = _settings.RequestReadingIntervalMS;
            device.ButtonHoldDuration = TimeSpan.FromMilliseconds(_settings.ButtonHoldDurMS);
            device.Initialize.ExecuteNow();

            _selector.AddItem(device);
            // Only a device arriving while nothing is selected is selected automatically; later
            // arrivals leave the current choice alone.
            if (SelectedOPM == null)
            {
                _selector.SetSelectedItem.ExecuteNow(device);
            }
        }

        private void discovery_ItemRemoved(object sender, OPMDeviceHost host)
        {
            // A device is matched to its host by ConnectionPathID; a host with no matching device
            // is ignored.
            var device = AvailableOPMs.FirstOrDefault(d => d.ConnectionPathID.Equals(host.ConnectionPathID));
            if (device == null)
            {
                return;
            }
            // The device is removed before a new one is chosen, so FirstOrDefault can't pick the
            // departing device. For example, with A, B and C listed and B selected, removing B
            // selects A; removing the last device selects null.
            _selector.RemoveItem(device);
            if (SelectedOPM == device)
            {
                _selector.SetSelectedItem.ExecuteNow(AvailableOPMs.FirstOrDefault());
            }
        }

        /// <summary>
        /// The old device is stopped before the new one starts, so this manager never leaves two
        /// meters reading because of a selection change.
        /// </summary>
        private void selector_SelectedItemChanged(IOPMDevice oldDevice, IOPMDevice newDevice)
        {
            if (oldDevice != null)
            {
                oldDevice.StopReadings.Execute();
            }
            if (newDevice != null)
            {
                newDevice.StartReadings.Execute();
            }
            // SelectedOPM and SelectedItem return the same selector value under two interfaces, so
            // both names are raised.
            NotifyPropertyChanged("SelectedOPM");
            NotifyPropertyChanged("SelectedItem");
        }

        private void SetupDeviceImpl(IOPMDevice device)
        {
            // The override makes the container pass this device as the IOPMDevice argument of
            // DeviceSetup instead of resolving one.
            var setup = _container.Resolve<DeviceSetup>(new DependencyOverride<IOPMDevice>(device));
            _editingDeviceSetupEvent.RaiseEvent(new CATEventArgs<ISetupGroup>(this, setup));
        }

        #region IOPMDeviceManager Members

        public IOPMDevice SelectedOPM
        {
            get { return _selector.SelectedItem; }
        }

        public ICATCommand<IOPMDevice> SetSelectedOPM
        {
            get { return _selector.SetSelectedItem; }
        }

        public ReadOnlyObservableCollection<IOPMDevice> AvailableOPMs
        {
            get { return _selector.AvailableItems; }
        }

        /// <summary>
        /// Assigned by the ReadingsLogger constructor; nothing in this class reads it.
        /// </summary>
        public IReadingsLogger ReadingsLogger { get; set; }

        public ICATCommand<IOPMDevice> SetupDevice
        {
            get { return _setupDeviceCmd; }
        }

        #endregion

        #region ISelector<IOPMDevice> Members

        /// <summary>
        /// The ISelector members expose the same selector as SelectedOPM, SetSelectedOPM and
        /// AvailableOPMs.
        /// </summary>
        public IOPMDevice SelectedItem
        {
            get { return _selector.SelectedItem; }
        }

        public ICATCommand<IOPMDevice> SetSelectedItem
        {
            get { return _selector.SetSelectedItem; }
        }

        public ReadOnlyObservableCollection<IOPMDevice> AvailableItems
        {
            get { return _selector.AvailableItems; }
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local means that a handler removed between the null check
            // and the call can't make the call throw.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
