namespace EVTARA.FIT.FiberChek.Application.PACU
{
    #region Using Directives
    using System.Collections.Specialized;

    using Applications;
    using Applications.Events;
    using Applications.Setup;
    using DotNetCommons;
    using Logging;
    using Setup;
    using Unity;
    using Unity.Resolution;
    #endregion Using Directives

    /// <summary>
    /// The Wi-Fi adapter's device setup: device information, power settings and firmware.
    /// Closes when the adapter goes away.
    /// </summary>
    public class DeviceSetup : SetupGroup, IDeviceSetup
    {
        private IPacuDevice _device;
        private IPacuDeviceManager _deviceMgr;
        private IMessageBoxService _msgBoxSvc;

        public DeviceSetup(IPacuDevice device, IPacuDeviceManager deviceMgr, IMessageBoxService msgBoxSvc, IUnityContainer container,
            IEventScope eventScope, ILoggerFactory loggerFactory)
            : base(new LocalizedString("{N} Setup", device.DisplayName), eventScope, loggerFactory,
                MiscUtils.FullName(EventIDs.Window.DeviceSetupPreviewClosed), MiscUtils.FullName(EventIDs.Window.DeviceSetupClosed))
        {
            _device = device;
            _deviceMgr = deviceMgr;
            _msgBoxSvc = msgBoxSvc;

            ((INotifyCollectionChanged)_deviceMgr.AvailableDevices).CollectionChanged += availableDevices_CollectionChanged;

            AddChild(container.Resolve<ORCA.DeviceInfoSetup>(new DependencyOverride<object>(device)));
            AddChild(container.Resolve<PowerSettingsSetup>(new DependencyOverride<IPacuDevice>(device)));
            AddChild(container.Resolve<PacuFirmwareUpdate>(new DependencyOverride<IPacuDevice>(device)));
        }

        private void availableDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null && e.OldItems.Contains(_device))
            {
                _msgBoxSvc.Show("ErrorCode.DeviceDisconnected".Localize(FCProAppInfo.AppName), MessageBoxResponse.Okay, MessageBoxType.Error);
                Close.Execute(false);
            }
        }

        public IPacuDevice Device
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
