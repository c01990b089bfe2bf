namespace EVTARA.FIT.FiberChek.Application.PACU
{
    #region Using Directives
    using System.Threading;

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
        public const string Status_Started = "Status_Started";
        public const string Status_Finished = "Status_Finished";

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
            ThreadPool.QueueUserWorkItem(o =>
            {
                var busy = _noteSvc.PostBusyItem("PacuFirmwareUpdate.UpdatingFirmware");
                RaiseStatusUpdate(Status_Started);
                try
                {
                    UpdateResult = _device.UpdateFirmware();
                    Logger.Debug("Update firmware result: {0}", UpdateResult);
                }
                finally
                {
                    busy.Dismiss();
                    RaiseStatusUpdate(Status_Finished);
                }
                if (UpdateResult is FirmwareResult && (FirmwareResult)UpdateResult == FirmwareResult.Success)
                {
                    Parent.Close.ExecuteNow(false);
                    _device.Reset();
                }
            });
        }

        public override void CancelUpdate()
        {
        }
    }
}
