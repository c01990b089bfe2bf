using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Communication;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;

namespace EVTARA.FIT.FiberChek.Application.ORCA
{
    /// <summary>
    /// The handset's firmware page: the device manager uploads the firmware the app carries for its model (configuration,
    /// languages, application); after a good update the handset restarts. It is reached through its microscope's connection.
    /// </summary>
    public class OrcaFirmwareUpdate : CommonFirmwareUpdateModel
    {
        private IOrcaDevice _device;
        private IOrcaDeviceManager _deviceMgr;

        public OrcaFirmwareUpdate(IOrcaDevice device, IOrcaDeviceManager deviceMgr, IEventScope eventScope, IMessageBoxService msgBoxSvc,
            INotificationService noteSvc, ILoggerFactory loggerFactory)
            : base(eventScope, msgBoxSvc, noteSvc, loggerFactory, device.LogicalPCM == null ? ConnectionType.None : device.LogicalPCM.ConnectionType)
        {
            _device = device;
            _deviceMgr = deviceMgr;
            LatestAvailableVersion = device.LatestAvailableVersion;
            _curFirmwareVerProp.Value = device.DeviceFirmwareVersion;
        }

        protected override void UpdateFirmwareImpl()
        {
            RunUpdateInBackground("OrcaFirmwareUpdate.UpdatingFirmware",
                () => _deviceMgr.UpdateFirmware(_device, fraction => Logger.Debug("Firmware update {0:P0} done", fraction)), () =>
            {
                if (UpdateResult is FirmwareResult && (FirmwareResult)UpdateResult == FirmwareResult.Success)
                {
                    Parent.Close.ExecuteNow(false);
                    _deviceMgr.ResetDevice(_device);
                }
            });
        }

        public override void CancelUpdate()
        {
        }
    }
}
