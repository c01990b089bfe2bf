using System.Threading;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Communication;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.Logging;
using EVTARA.FIT.USBPowerMeter;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
    /// <summary>
    /// Firmware page of an OPM's device setup: the meter's firmware version, the one the application carries,
    /// and the update of the meter to it (over USB; a PowerChek is reached over Bluetooth).
    /// </summary>
    public class OPMFirmwareUpdate : CommonFirmwareUpdateModel
    {
        public const string Status_Started = "Status_Started";
        public const string Status_Finished = "Status_Finished";

        private IOPMDevice _device;

        public OPMFirmwareUpdate(IOPMDevice device, IEventScope eventScope, IMessageBoxService msgBoxSvc, INotificationService noteSvc, ILoggerFactory loggerFactory)
            : base(eventScope, msgBoxSvc, noteSvc, loggerFactory, device is IPowerChekDevice ? ConnectionType.Bluetooth : ConnectionType.USB)
        {
            _device = device;
            LatestAvailableVersion = device.LatestFirmwareVersion;
            _curFirmwareVerProp.Value = device.CurrentFirmwareVersion;
        }

        protected override bool CanUpdateFirmware()
        {
            return DeviceFirmwareVersion != null && LatestAvailableVersion != null
                && DeviceFirmwareVersion < LatestAvailableVersion;
        }

        protected override void UpdateFirmwareImpl()
        {
            OPMFirmwareUpdater.CancelUpdate = false;
            ThreadPool.QueueUserWorkItem(o =>
            {
                var busy = _noteSvc.PostBusyItem("OPMFirmwareUpdate.UpdatingFirmware");
                RaiseStatusUpdate(Status_Started);
                try
                {
                    UpdateResult = _device.UpdateFirmware();
                    Logger.Debug("Update firmware result: {0}", UpdateResult);
                }
                finally
                {
                    busy.Dismiss();
                    _curFirmwareVerProp.Value = _device.CurrentFirmwareVersion;
                    RaiseStatusUpdate(Status_Finished);
                }
            });
        }

        public override void CancelUpdate()
        {
            OPMFirmwareUpdater.CancelUpdate = true;
        }
    }
}
