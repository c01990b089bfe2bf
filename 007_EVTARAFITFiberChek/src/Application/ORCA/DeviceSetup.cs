using System.Collections.Specialized;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.Logging;

using Unity;
using Unity.Resolution;

namespace EVTARA.FIT.FiberChek.Application.ORCA
{
    /// <summary>
    /// The handset's device setup: device information, settings, firmware, and with its microscope the optical
    /// settings and licensing; then the user info it stores. Closes when the handset goes away.
    /// </summary>
    public class DeviceSetup : SetupGroup, IDeviceSetup
    {
        private IOrcaDevice _device;
        private IOrcaDeviceManager _deviceMgr;
        private IMessageBoxService _msgBoxSvc;

        public DeviceSetup(IOrcaDevice device, IOrcaDeviceManager deviceMgr, IMessageBoxService msgBoxSvc, IUnityContainer container,
            IEventScope eventScope, ILoggerFactory loggerFactory)
            : base(new LocalizedString("{N} Setup", device.DisplayName), eventScope, loggerFactory,
                MiscUtils.FullName(EventIDs.Window.DeviceSetupPreviewClosed), MiscUtils.FullName(EventIDs.Window.DeviceSetupClosed))
        {
            _device = device;
            _deviceMgr = deviceMgr;
            _msgBoxSvc = msgBoxSvc;

            ((INotifyCollectionChanged)_deviceMgr.AvailableDevices).CollectionChanged += availableDevices_CollectionChanged;

            AddChild(container.Resolve<DeviceInfoSetup>(new DependencyOverride<object>(device)));
            AddChild(container.Resolve<DeviceSettingsSetup>(new DependencyOverride<IOrcaDevice>(device)));
            AddChild(container.Resolve<OrcaFirmwareUpdate>(new DependencyOverride<IOrcaDevice>(device)));
            var microscope = device.LogicalPCM;
            if (microscope != null)
            {
                AddChild(container.Resolve<CalibrationsSetup>(new DependencyOverride<LocalizedString>(new LocalizedString("Optical Settings")),
                    new DependencyOverride<MicroscopeBase>(microscope)));
                AddChild(container.Resolve<LicensingSetup>(new DependencyOverride<SCFMicroscope>(microscope)));
            }
            AddChild(container.Resolve<DeviceUserInfoSetup>(new DependencyOverride<IOrcaDevice>(device)));
        }

        private void availableDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null && e.OldItems.Contains(_device))
            {
                _msgBoxSvc.Show("ErrorCode.DeviceDisconnected".Localize(FCProAppInfo.AppName), MessageBoxResponse.Okay, MessageBoxType.Error);
                Close.Execute(false);
            }
        }

        public IOrcaDevice Device
        {
            get { return _device; }
        }

        public string DeviceName
        {
            get { return _device.DisplayName; }
        }

        public override void CommitChanges()
        {
        }

        protected override void DoDispose()
        {
            if (_deviceMgr != null)
            {
                ((INotifyCollectionChanged)_deviceMgr.AvailableDevices).CollectionChanged -= availableDevices_CollectionChanged;
                _deviceMgr = null;
            }
        }
    }
}
