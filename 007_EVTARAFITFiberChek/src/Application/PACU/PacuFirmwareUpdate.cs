/*
 * Wraps the Wi-Fi adapter device in the shared firmware-update model. The constructor seeds the
 * latest and the current version from the device. The update runs the device's own UpdateFirmware
 * in the background. Only a result that is a FirmwareResult equal to Success closes the parent
 * page and then resets the device.
 */
namespace EVTARA.FIT.FiberChek.Application.PACU
{
    #region Using Directives
    using Applications;
    using Applications.Events;
    using Logging;
    using Setup;
    using SmartClassFiber;
    #endregion Using Directives

    /// <summary>
    /// The Wi-Fi adapter's firmware page: uploads the firmware the app carries; after a good update the adapter restarts.
    /// </summary>
    public class PacuFirmwareUpdate : CommonFirmwareUpdateModel
    {
        private IPacuDevice _device;

        public PacuFirmwareUpdate(IPacuDevice device, IEventScope eventScope, IMessageBoxService msgBoxSvc, INotificationService noteSvc, ILoggerFactory loggerFactory)
            : base(eventScope, msgBoxSvc, noteSvc, loggerFactory, device.ConnectionType)
        {
            _device = device;
            LatestAvailableVersion = device.LatestFirmwareVersion;
            _curFirmwareVerProp.Value = device.CurrentFirmwareVersion;
        }

        protected override void UpdateFirmwareImpl()
        {
            RunUpdateInBackground("PacuFirmwareUpdate.UpdatingFirmware", () => _device.UpdateFirmware(), () =>
            {
                // The type is tested before the cast, so a result of any other type ends the
                // update with no close and no reset.
                if (UpdateResult is FirmwareResult && (FirmwareResult)UpdateResult == FirmwareResult.Success)
                {
                    Parent.Close.ExecuteNow(false);
                    _device.Reset();
                }
            });
        }

        /// <summary>
        /// No cancelling is offered; the call returns at once.
        /// </summary>
        public override void CancelUpdate()
        {
        }
    }
}
