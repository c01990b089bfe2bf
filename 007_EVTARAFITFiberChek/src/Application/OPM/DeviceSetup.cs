/*
 * Groups the setup pages for one OPM device under a title built from the device's display name,
 * and closes itself when that device leaves the device manager's list of available OPMs. The
 * constructor resolves each child page from the Unity container, overriding the device dependency
 * so every child works on this same device. The collection-changed handler attached in the
 * constructor is detached again in DoDispose.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Diagnostics;
using EVTARA.FIT.Logging;

using Unity;
using Unity.Resolution;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
    /// <summary>
    /// Device Setup
    /// Contains all settings specific to an OPM Device
    /// </summary>
    public class DeviceSetup : SetupGroup, IDeviceSetup, INotifyPropertyChanged, ILoadable
    {
        private IOPMDevice _device;
        private IOPMDeviceManager _deviceMgr;
        private IMessageBoxService _msgBoxSvc;

        public DeviceSetup(
            IOPMDevice device,
            IOPMDeviceManager deviceMgr,
            IMessageBoxService msgBoxSvc,
            IEventScope eventScope,
            ILoggerFactory loggerFactory,
            IUnityContainer container)
            : base(new LocalizedString("{N} Setup", device.DisplayName),
            eventScope,
            loggerFactory,
            EventIDs.Window.DeviceSetupPreviewClosed.FullName(),
            EventIDs.Window.DeviceSetupClosed.FullName())
        {
            _device = device;
            _deviceMgr = deviceMgr;
            _msgBoxSvc = msgBoxSvc;

            ((INotifyCollectionChanged)_deviceMgr.AvailableOPMs).CollectionChanged += availableOPMs_CollectionChanged;

            // Children are added in this order: firmware update, general setup, then the tip
            // setup; the DependencyOverride makes the container inject this instance's device
            // instead of resolving one of its own.
            base.AddChild(container.Resolve<OPMFirmwareUpdate>(new DependencyOverride<IOPMDevice>(device)));
            base.AddChild(container.Resolve<GeneralSetup>(new DependencyOverride<IOPMDevice>(device)));
            if (device is IPowerChekDevice)
            {
                // The override is keyed on IPowerChekDevice because that is the type the tip setup
                // receives; the cast cannot yield null here because the is-check above passed.
                base.AddChild(container.Resolve<PowerChekTipSetup>(new DependencyOverride<IPowerChekDevice>(device as IPowerChekDevice)));
            }
        }

        private void availableOPMs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Remove actions that list this exact device in OldItems react; other actions are
            // ignored, and OldItems is checked for null before Contains is called.
            if (e.Action == NotifyCollectionChangedAction.Remove
                && e.OldItems != null
                && e.OldItems.Contains(_device))
            {
                _msgBoxSvc.Show("ErrorCode.DeviceDisconnected".Localize(
                    FCProAppInfo.AppName), MessageBoxResponse.Okay, MessageBoxType.Error);
                // After the disconnect error is shown, the group closes itself through its own
                // Close command with the argument false.
                base.Close.Execute(false);
            }
        }

        /// <summary>
        /// Device
        /// </summary>
        public IOPMDevice Device
        {
            get
            {
                return _device;
            }
        }

        /// <summary>
        /// Device's name
        /// </summary>
        public string DeviceName
        {
            get
            {
                return _device.DisplayName;
            }
        }

        /// <summary>
        /// Nothing is written at this level, so committing this group has no effect of its own.
        /// </summary>
        public override void CommitChanges()
        {
        }

        /// <summary>
        /// The handler delegate keeps this instance reachable from the manager's collection until
        /// it is removed; nulling _deviceMgr makes a second DoDispose call skip the unsubscribe.
        /// </summary>
        protected override void DoDispose()
        {
            if (_deviceMgr != null)
            {
                ((INotifyCollectionChanged)_deviceMgr.AvailableOPMs).CollectionChanged -= availableOPMs_CollectionChanged;
                _deviceMgr = null;
            }
        }
    }
}
