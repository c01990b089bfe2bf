/*
 * Builds one OrcaDevice for each handset host the discovery reports, keeps them in a selector with
 * a current selection, and links each one to the microscope and OPM on the same connection. Hosts
 * already known are added in the constructor before the arrival and removal events are hooked.
 * After that, any change in the lists of microscopes or OPMs relinks every handset. Additions and
 * removals in the selector take _lock. The selection falls to the first device when none is
 * selected or when the selected one leaves. The manager also opens a handset's setup page and runs
 * its firmware update, and both operations cast the IOrcaDevice to OrcaDevice.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;

using Unity;
using Unity.Resolution;

namespace EVTARA.FIT.FiberChek.Application.ORCA
{
    /// <summary>
    /// Keeps an <see cref="IOrcaDevice"/> for each handset host the discovery finds, and the selected one. The microscope
    /// and the OPM that arrive on a handset's connection become its LogicalPCM and LogicalOPM.
    /// </summary>
    public class OrcaDeviceManager : IOrcaDeviceManager
    {
        private readonly object _lock = new object();
        private IMicroscopeSelector _micSelector;
        private IOPMDeviceManager _opmDeviceMgr;
        private IUnityContainer _container;
        private ILoggerFactory _loggerFactory;
        private SelectorHelper<IOrcaDevice> _selector;
        private CATActionCommand<IOrcaDevice> _setupDeviceCmd;
        private IRaisableEvent<ISetupGroup> _editingDeviceSetupEvent;

        public OrcaDeviceManager(IDiscovery<OrcaHandsetDevHost> discovery, IMicroscopeSelector micSelector, IOPMDeviceManager opmDeviceMgr,
            IUnityContainer container, IEventScope eventScope, ILoggerFactory loggerFactory)
        {
            _micSelector = micSelector;
            _opmDeviceMgr = opmDeviceMgr;
            _container = container;
            _loggerFactory = loggerFactory;

            _selector = new SelectorHelper<IOrcaDevice>(loggerFactory);
            _setupDeviceCmd = new CATActionCommand<IOrcaDevice>(this, "SetupDevice", SetupDeviceImpl, loggerFactory.CreateLogger("OrcaDeviceManager.Command"));
            _editingDeviceSetupEvent = eventScope.GetRaisableEvent<ISetupGroup>(EventIDs.Window.EditingDeviceSetup);

            ((INotifyCollectionChanged)_micSelector.AvailableMicroscopes).CollectionChanged += logicalDevices_CollectionChanged;
            ((INotifyCollectionChanged)_opmDeviceMgr.AvailableOPMs).CollectionChanged += logicalDevices_CollectionChanged;

            foreach (var host in discovery.GetAvailableItems())
            {
                discovery_ItemArrived(discovery, host);
            }
            discovery.ItemArrived += discovery_ItemArrived;
            discovery.ItemRemoved += discovery_ItemRemoved;
        }

        private void discovery_ItemArrived(object sender, OrcaHandsetDevHost host)
        {
            var device = new OrcaDevice(host, _loggerFactory);
            LinkLogicalDevices(device);
            lock (_lock)
            {
                _selector.AddItem(device);
            }
            // The first handset to arrive becomes selected; later arrivals leave the selection as
            // it is.
            if (SelectedDevice == null)
            {
                _selector.SetSelectedItem.ExecuteNow(device);
            }
        }

        private void discovery_ItemRemoved(object sender, OrcaHandsetDevHost host)
        {
            OrcaDevice device;
            lock (_lock)
            {
                // The device is found by its host; a host with no device here is ignored.
                device = AvailableDevices.OfType<OrcaDevice>().FirstOrDefault(d => d.DeviceHost == host);
                if (device == null)
                {
                    return;
                }
                _selector.RemoveItem(device);
            }
            // Clearing the logical devices also detaches the microscope's host from the handset
            // host.
            device.LogicalPCM = null;
            device.LogicalOPM = null;
            if (SelectedDevice == device)
            {
                // The first remaining handset takes over, or the selection becomes null if none is
                // left.
                _selector.SetSelectedItem.ExecuteNow(AvailableDevices.FirstOrDefault());
            }
        }

        private void logicalDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // ToArray takes a snapshot, so devices added or removed while relinking do not break
            // the loop.
            foreach (var device in AvailableDevices.OfType<OrcaDevice>().ToArray())
            {
                LinkLogicalDevices(device);
            }
        }

        private void LinkLogicalDevices(OrcaDevice device)
        {
            // Matched on ConnectionPathID using static Equals, which compares by value and
            // tolerates nulls. The first match wins, and no match sets null.
            device.LogicalPCM = _micSelector.AvailableMicroscopes.OfType<SCFMicroscope>().FirstOrDefault(m => Equals(m.ConnectionPathID, device.ConnectionPathID));
            device.LogicalOPM = _opmDeviceMgr.AvailableOPMs.FirstOrDefault(o => Equals(o.ConnectionPathID, device.ConnectionPathID));
        }

        private void SetupDeviceImpl(IOrcaDevice device)
        {
            // The container builds the setup page with this device injected, and the page is then
            // announced as the setup being edited.
            var setup = _container.Resolve<DeviceSetup>(new DependencyOverride<IOrcaDevice>(device));
            _editingDeviceSetupEvent.RaiseEvent(new CATEventArgs<ISetupGroup>(this, setup));
        }

        public IOrcaDevice SelectedDevice
        {
            get { return _selector.SelectedItem; }
        }

        public ICATCommand<IOrcaDevice> SetSelectedDevice
        {
            get { return _selector.SetSelectedItem; }
        }

        public ReadOnlyObservableCollection<IOrcaDevice> AvailableDevices
        {
            get { return _selector.AvailableItems; }
        }

        public ICATCommand<IOrcaDevice> SetupDevice
        {
            get { return _setupDeviceCmd; }
        }

        /// <summary>
        /// The handset's full update (configuration, language files, then the application, unless Part2 uploaded it, as it
        /// does for an old OLP-82); the callback gets the fraction done after each language and before the application.
        /// </summary>
        public FirmwareResult UpdateFirmware(IOrcaDevice device, Action<double> fractionCompleteCallback)
        {
            // Throws InvalidCastException for an IOrcaDevice that is not an OrcaDevice. The
            // version is read once and passed to both update stages.
            var host = ((OrcaDevice)device).DeviceHost;
            var version = host.FirmwareVersion;
            // One step for each language file the app carries for this model, plus one for the
            // application. For example, 4 languages give 5 steps: each count Part2 reports is
            // divided by 5, and 0.8 is reported just before the application upload.
            var steps = FirmwareResources.GetAvailableOrcaLanguages(host.DeviceType).Length + 1.0;
            var hexUploaded = false;
            var result = host.UpdateFirmwarePart2(done => fractionCompleteCallback(done / steps), () => hexUploaded = true, version);
            // Stops on a Part2 failure, or when Part2 has already uploaded the application.
            if (result != FirmwareResult.FirmwareSuccess || hexUploaded)
            {
                return result;
            }
            fractionCompleteCallback((steps - 1) / steps);
            return host.UpdateFirmware(version);
        }

        public void ResetDevice(IOrcaDevice device)
        {
            ((OrcaDevice)device).DeviceHost.Reset();
        }
    }
}
