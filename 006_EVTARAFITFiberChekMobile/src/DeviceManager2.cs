/*
 * Mirrors the device discovery into AvailableDevices and keeps one selection across all devices.
 * It watches every app of every device, including apps added later. When any app's IsSelected
 * turns true, it clears IsSelected on every other app and selects that app's parent device.
 * SetSelectedDevice works the other way round: it selects the device and then marks one of its
 * apps as selected. OpenDeviceSettings sends a device to the setup command of the manager for its
 * kind.
 */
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

namespace EVTARA.FIT.FiberChek.Mobile
{
    /// <summary>
    /// Keeps the devices the device discovery finds (over the microscope, OPM, handset and Wi-Fi adapter managers) and the
    /// selected one: the user's pick of a device selects its microscope (else its first app), and an app selected (by the
    /// user, its manager or its tab) selects its device and ends the selection of the other apps.
    /// Device settings open through the manager of the device.
    /// </summary>
    public class DeviceManager2 : IDeviceManager2
    {
        private IMicroscopeSelector _micSelector;
        private IOPMDeviceManager _opmDeviceMgr;
        private IOrcaDeviceManager _orcaDeviceMgr;
        private IPacuDeviceManager _pacuDeviceMgr;

        public DeviceManager2(IDiscovery<IDevice> discovery, IMicroscopeSelector micSelector, IOPMDeviceManager opmDeviceMgr,
            IOrcaDeviceManager orcaDeviceMgr, IPacuDeviceManager pacuDeviceMgr)
        {
            _micSelector = micSelector;
            _opmDeviceMgr = opmDeviceMgr;
            _orcaDeviceMgr = orcaDeviceMgr;
            _pacuDeviceMgr = pacuDeviceMgr;
            AvailableDevices = new ObservableCollection<IDevice>();

            // Devices already found are replayed through the same handler before subscribing, so
            // they are set up exactly like later arrivals.
            foreach (var device in discovery.GetAvailableItems())
                discovery_ItemArrived(discovery, device);
            discovery.ItemArrived += discovery_ItemArrived;
            discovery.ItemRemoved += discovery_ItemRemoved;
        }

        public ObservableCollection<IDevice> AvailableDevices { get; private set; }

        public IDevice SelectedDevice { get; private set; }

        private void discovery_ItemArrived(object sender, IDevice device)
        {
            foreach (var app in device.DeviceApps)
                app.PropertyChanged += app_PropertyChanged;
            ((INotifyCollectionChanged)device.DeviceApps).CollectionChanged += deviceApps_CollectionChanged;
            AvailableDevices.Add(device);
            var selectedApp = device.DeviceApps.FirstOrDefault(a => a.IsSelected);
            // A device that arrives with an app already selected takes the selection over from the
            // current one.
            if (selectedApp != null)
                OnAppSelected(selectedApp);
        }

        private void discovery_ItemRemoved(object sender, IDevice device)
        {
            foreach (var app in device.DeviceApps)
                app.PropertyChanged -= app_PropertyChanged;
            ((INotifyCollectionChanged)device.DeviceApps).CollectionChanged -= deviceApps_CollectionChanged;
            AvailableDevices.Remove(device);
            if (SelectedDevice == device)
                SelectedDevice = null;
        }

        private void deviceApps_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
                foreach (IDeviceApp app in e.NewItems)
                    app.PropertyChanged += app_PropertyChanged;
            if (e.OldItems != null)
                foreach (IDeviceApp app in e.OldItems)
                    app.PropertyChanged -= app_PropertyChanged;
        }

        private void app_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var app = (IDeviceApp)sender;
            // Only a change to true acts, so the IsSelected = false writes in OnAppSelected do not
            // select anything in turn.
            if (e.PropertyName == "IsSelected" && app.IsSelected)
                OnAppSelected(app);
        }

        private void OnAppSelected(IDeviceApp app)
        {
            // Every app of every device except the given one is cleared, e.g. picking a handset's
            // OPM app clears that handset's microscope app and all other devices' apps.
            foreach (var other in AvailableDevices.SelectMany(d => d.DeviceApps).Where(a => a != app).ToList())
                other.IsSelected = false;
            // An app without a parent device still clears the others but leaves the device
            // selection unchanged.
            if (app.Parent != null)
                SelectDevice(app.Parent);
        }

        public void SetSelectedDevice(IDevice device)
        {
            SelectDevice(device);
            // The device's Microscope app is preferred, else its first app: a device with apps
            // [OPM, Microscope] gets its Microscope app selected. A device with no apps, or null,
            // gets only the device selection.
            var app = device == null ? null : device.DeviceApps.FirstOrDefault(a => a.AppType == DeviceAppType.Microscope) ?? device.DeviceApps.FirstOrDefault();
            if (app != null)
                app.IsSelected = true;
        }

        private void SelectDevice(IDevice device)
        {
            // Sets IsSelected on every listed device, true only for the given one; with null, all
            // devices are deselected.
            SelectedDevice = device;
            foreach (var d in AvailableDevices.ToList())
                d.IsSelected = d == device;
        }

        public void OpenDeviceSettings(IDevice device)
        {
            // Only IActualDevice wrappers lead anywhere; for any other device, or for an actual
            // device of none of the four kinds, nothing opens.
            var actual = device is IActualDevice ? ((IActualDevice)device).ActualDevice : null;
            // The first matching kind wins, so an object that is both a MicroscopeBase and an
            // IOPMDevice opens the microscope setup.
            if (actual is MicroscopeBase)
                _micSelector.SetupMicroscope.Execute((MicroscopeBase)actual);
            else if (actual is IOPMDevice)
                _opmDeviceMgr.SetupDevice.Execute((IOPMDevice)actual);
            else if (actual is IOrcaDevice)
                _orcaDeviceMgr.SetupDevice.Execute((IOrcaDevice)actual);
            else if (actual is IPacuDevice)
                _pacuDeviceMgr.SetupDevice.Execute((IPacuDevice)actual);
        }
    }
}
