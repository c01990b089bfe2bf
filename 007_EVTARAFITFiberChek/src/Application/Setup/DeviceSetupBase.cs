/*
 * Base setup page bound to one device and to the manager's available-device collection. The page
 * title fills "{N}" with the device name. The page watches the collection, and when a Remove
 * change lists its device it shows a localized disconnect error and closes itself. Disposing
 * unhooks that watch. Commit has nothing to write at this level.
 */
using System.Collections.Specialized;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
    /// <summary>
    /// The setup of one device of a device manager (handset, Wi-Fi adapter): named after the device, it tells the user
    /// and closes when the device leaves the manager's available devices.
    /// </summary>
    public abstract class DeviceSetupBase<TDevice> : SetupGroup, IDeviceSetup
    {
        private TDevice _device;
        private INotifyCollectionChanged _availableDevices;
        private IMessageBoxService _msgBoxSvc;

        protected DeviceSetupBase(TDevice device, string deviceName, INotifyCollectionChanged availableDevices, IMessageBoxService msgBoxSvc,
            IEventScope eventScope, ILoggerFactory loggerFactory)
            : base(new LocalizedString("{N} Setup", deviceName), eventScope, loggerFactory,
                MiscUtils.FullName(EventIDs.Window.DeviceSetupPreviewClosed), MiscUtils.FullName(EventIDs.Window.DeviceSetupClosed))
        {
            _device = device;
            DeviceName = deviceName;
            _availableDevices = availableDevices;
            _msgBoxSvc = msgBoxSvc;
            // This handler stays attached until DoDispose removes it.
            _availableDevices.CollectionChanged += availableDevices_CollectionChanged;
        }

        private void availableDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Remove actions whose OldItems include this very device count; other actions and
            // other devices are ignored.
            if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null && e.OldItems.Contains(_device))
            {
                _msgBoxSvc.Show("ErrorCode.DeviceDisconnected".Localize(FCProAppInfo.AppName), MessageBoxResponse.Okay, MessageBoxType.Error);
                // The message box is shown before the close is requested.
                Close.Execute(false);
            }
        }

        public TDevice Device
        {
            get { return _device; }
        }

        public string DeviceName { get; private set; }

        public override void CommitChanges()
        {
        }

        protected override void DoDispose()
        {
            // The null test and the reset make a second dispose a no-op.
            if (_availableDevices != null)
            {
                _availableDevices.CollectionChanged -= availableDevices_CollectionChanged;
                _availableDevices = null;
            }
        }
    }
}
