/*
 * Abstract base model for a firmware setup group. It holds the device's firmware version and an
 * update-available flag as observable properties, and exposes an update command that is enabled
 * only while that flag is set. A property evaluator recomputes the flag through CanUpdateFirmware
 * whenever DeviceFirmwareVersion changes. Subclasses supply LatestAvailableVersion, the update
 * itself and cancelling. Status strings go out through UpdateStatus: started and finished around a
 * background update, and "Closed" when the group finally closes.
 */
using System;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Communication;
using CommonServiceLocator;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
    public abstract class CommonFirmwareUpdateModel : SetupGroup
    {
        public event Action<string> UpdateStatus;

        protected CommonFirmwareUpdateModel(IEventScope eventScope, IMessageBoxService msgBoxSvc,
            INotificationService noteSvc, ILoggerFactory loggerFactory, ConnectionType communicationType) 
            : base((LocalizedString)"Firmware", eventScope, loggerFactory, MiscUtils.FullName(EventIDs.Window.DeviceSetupPreviewClosed), MiscUtils.FullName(EventIDs.Window.DeviceSetupClosed))
        {
            _curFirmwareVerProp = new ObservableProperty<Version>(this, "DeviceFirmwareVersion", NotifyPropertyChanged);
            _updateAvailableProp = new ObservableProperty<bool>(this, "IsUpdateAvailable", NotifyPropertyChanged, null, true);
            _updateFirmwareCmd = new CATActionCommand(this, "UpdateFirmware", UpdateFirmwareImpl,
                                                      loggerFactory.CreateLogger("FirmwareUpdate.Command"));
            _communicationType = communicationType;

            // The evaluator writes CanUpdateFirmware's result into the flag's Value. Its only
            // trigger is DeviceFirmwareVersion, so setting LatestAvailableVersion on its own does
            // not re-evaluate the flag.
            _canUpdateFirmwarePropEval = new PropertyEvaluator<bool>(_updateAvailableProp, "Value")
                                            {EvaluateFunction = CanUpdateFirmware};
            _canUpdateFirmwarePropEval.AddPropertyTrigger(this, "DeviceFirmwareVersion");
                                        

            // A second evaluator ties the command's can-execute to IsUpdateAvailable, so the
            // command enables and disables as the flag flips.
            var cesPropEval = new PropertyEvaluator<bool> { EvaluateFunction = () => IsUpdateAvailable };
            cesPropEval.AddPropertyTrigger(this, "IsUpdateAvailable");
            _updateFirmwareCmd.ConfigureCanExecuteStrategy(cesPropEval);

            _msgBoxSvc = msgBoxSvc;
            _noteSvc = noteSvc;
        }

        protected ObservableProperty<Version> _curFirmwareVerProp;
        protected ObservableProperty<bool> _updateAvailableProp;
        /// <summary>
        /// The constructor always overwrites this SST default with its argument.
        /// </summary>
        protected ConnectionType _communicationType = ConnectionType.SST;

        protected CATActionCommand _updateFirmwareCmd;

        protected IMessageBoxService _msgBoxSvc;
        protected INotificationService _noteSvc;
        private PropertyEvaluator<bool> _canUpdateFirmwarePropEval;

        /// <summary>
        /// Local event that is intended to be called 
        /// when the device firmware version has changed.
        /// </summary>
        protected virtual bool CanUpdateFirmware()
        {
            // When both versions are known on an SST-flagged connection, an update is allowed
            // unless the device is newer. Equal versions pass. For example, device 2.1 against
            // latest 2.3 gives true and 2.4 gives false. With IsATTEdition set, any device version
            // passes.
            if (DeviceFirmwareVersion != null
                && LatestAvailableVersion != null
                && ConnectionType.HasFlag(ConnectionType.SST))
            {
                return FCProEnvironment.IsATTEdition ||
                       DeviceFirmwareVersion <= LatestAvailableVersion;
            }

            // An unread device version still allows the update when a latest version exists over
            // SST. Without a latest version or the SST flag, the result is false.
            if (LatestAvailableVersion != null && ConnectionType.HasFlag(ConnectionType.SST))
            {
                return true;
            }

            return false;
        }

        public Version DeviceFirmwareVersion
        {
            get { return _curFirmwareVerProp.Value; }
        }

        public Version LatestAvailableVersion { get; protected set; }

        public ConnectionType ConnectionType
        {
            get { return _communicationType; }
        }

        public bool IsUpdateAvailable
        {
            get { return _updateAvailableProp.Value; }
        }

        /// <summary>
        /// Firmware changes are applied through the update command, so committing the group has
        /// nothing to write.
        /// </summary>
        public override void CommitChanges()
        {
        }

        public ICATCommand UpdateFirmware
        {
            get { return _updateFirmwareCmd; }
        }

        protected abstract void UpdateFirmwareImpl();
        public abstract void CancelUpdate();

        /// <summary>
        /// Set on the pool thread from the update delegate's return value. It keeps its previous
        /// value when the update throws.
        /// </summary>
        public object UpdateResult { get; protected set; }

        /// <summary>
        /// Runs the update on a pool thread under a busy message, between the "Status_Started" and "Status_Finished"
        /// status updates; afterUpdate runs after "Status_Finished" (its status dialog waits there for the user's OK), as
        /// MicFirmwareUpdate closes the setup and resets the device. An update that throws is logged and shows as failed; its
        /// pool thread goes on, as an exception left to it would end the app.
        /// </summary>
        protected void RunUpdateInBackground(string busyCode, Func<object> update, Action afterUpdate)
        {
            // Everything below, including UpdateStatus handlers and afterUpdate, runs on the pool
            // thread rather than the caller's thread.
            System.Threading.ThreadPool.QueueUserWorkItem(o =>
            {
                var busy = _noteSvc.PostBusyItem(busyCode);
                RaiseStatusUpdate("Status_Started");
                try
                {
                    UpdateResult = update();
                    Logger.Debug("Update firmware result: {0}", UpdateResult);
                }
                catch (Exception e)
                {
                    Logger.Error("Update firmware failed", e);
                }
                finally
                {
                    // The finally block keeps this order even on failure: the busy message is
                    // dismissed, then "Status_Finished" is raised, then afterUpdate runs.
                    busy.Dismiss();
                    RaiseStatusUpdate("Status_Finished");
                    afterUpdate();
                }
            });
        }

        protected void RaiseStatusUpdate(string value)
        {
            // With no subscribers this is a no-op.
            if (UpdateStatus != null)
                UpdateStatus(value);
        }

        public override void DoFinalClose(bool changesCommitted)
        {
            base.DoFinalClose(changesCommitted);
            // "Closed" is raised only after the base close has completed.
            if (UpdateStatus != null)
                UpdateStatus("Closed");
        }
    }
}
