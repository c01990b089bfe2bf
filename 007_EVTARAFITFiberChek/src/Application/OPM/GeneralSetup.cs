/*
 * Backs the "General" setup page of an IOPMDevice. The constructor copies the device's stored
 * wavelengths and threshold into editable state. ValidateInputs checks the wavelength count, and
 * CommitChanges writes only the differences back to the device. The screen calibration and reset
 * commands are marked supported only for IPowerChekDevice devices, which also get their own
 * allowable wavelength range. Committed edits, calibration and resets are all reported to
 * ActivityMonitor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Logging;

using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.USBPowerMeter;
using EVTARA.FIT.Analytics;

namespace EVTARA.FIT.FiberChek.Application.OPM
{ 
    public class GeneralSetup : SetupGroup, IValidateInputs
    {
        private IOPMDevice _device;
        private ObservableProperty<double> _thresholdProp;
        private IMessageBoxService _msgBoxSvc;
        /// <summary>
        /// Snapshot of the threshold taken at construction. CommitChanges compares against it, so
        /// an edit that returns to the starting value is not tracked.
        /// </summary>
        private double _originalThreshold = 0.0;

        private CATActionCommand _startScreenCalCmd;
        private CATActionCommand _resetDeviceCmd;

        public GeneralSetup(IOPMDevice device, IEventScope eventScope, IMessageBoxService msgBoxSvc, ILoggerFactory loggerFactory)
            : base ("General", eventScope, loggerFactory, MiscUtils.FullName(EventIDs.Window.DeviceSetupPreviewClosed), MiscUtils.FullName(EventIDs.Window.DeviceSetupClosed))
        {
            _device = device;
            DefaultWavelengths = OPMDeviceHost.DefaultWavelengths;

            // A separate copy, so user edits stay off the device until CommitChanges diffs this
            // collection against the device's list.
            StoredWavelengths = new ObservableCollection<int>(_device.StoredWavelengths);

            _thresholdProp = new ObservableProperty<double>(this, "Threshold", NotifyPropertyChanged);
            _thresholdProp.Value = _device.Threshold;
            _originalThreshold = _thresholdProp.Value;

            _msgBoxSvc = msgBoxSvc;

			// PowerChek devices get 750 to 1700, and every other device gets 780 to 1800.
			if (_device is IPowerChekDevice)
            {
                MinAllowableWavelength = 750;
				MaxAllowableWavelength = 1700;
            }
            else
            {
                MinAllowableWavelength = 780;
                MaxAllowableWavelength = 1800;
            }

            _startScreenCalCmd = new CATActionCommand (this, "StartScreenCalibration", StartScreenCalImpl);
            // Both commands report supported only for an IPowerChekDevice, and their handlers
            // recheck the type and do nothing otherwise.
            _startScreenCalCmd.IsSupportedStrategy.BaseValue = (_device is IPowerChekDevice);
            _resetDeviceCmd = new CATActionCommand (this, "ResetDevice", ResetDeviceImpl);
            _resetDeviceCmd.IsSupportedStrategy.BaseValue = (_device is IPowerChekDevice);
        }

        public int MinAllowableWavelength { get; private set; }
        public int MaxAllowableWavelength { get; private set; }
        
        public ObservableCollection<int> StoredWavelengths { get; private set; }
        public ReadOnlyCollection<int> DefaultWavelengths { get; private set; }

        public bool ShowThresholdEditor
        {
            // The editor is hidden only for the NETAA device type, yet CommitChanges still sends
            // Threshold to the device.
            get { return _device.DeviceType != DeviceType.NETAA; }
        }

        public double Threshold
        {
            get { return _thresholdProp.Value; }
            set { _thresholdProp.Value = value; }
        }

        public ICATCommand StartScreenCalibration
        {
            get { return _startScreenCalCmd; }
        }
        private void StartScreenCalImpl()
        {
            IPowerChekDevice pckDevice = _device as IPowerChekDevice;
            if (pckDevice != null)
            {
                pckDevice.StartScreenCalibration.ExecuteNow();
                _msgBoxSvc.Show("ScreenCalMessage".Localize());
                ActivityMonitor.Instance.TrackEvent("Device Setup", "PowerChek Start Screen Calibration", "");
            }
        }

        public ICATCommand ResetDevice
        {
            get { return _resetDeviceCmd; }
        }
        private void ResetDeviceImpl()
        {
            IPowerChekDevice pckDevice = _device as IPowerChekDevice;
            if (pckDevice == null)
            {
                return;
            }

            // Only an OK answer proceeds; any other response leaves the device and the setup
            // window untouched.
            MessageBoxResponse response =_msgBoxSvc.Show("ConfirmRestartDevice".Localize(), MessageBoxResponse.OK | MessageBoxResponse.Cancel, MessageBoxType.Question);
            if (response == MessageBoxResponse.OK)
            {
                if (Parent != null)
                {
                    Parent.Close.Execute(false);
                }
                else
                {
                    Close.Execute(false); // give the SetupGroup manager a chance to save changes made to other SetupGroups before rebooting the device
                }

                // The reset is handed to the thread marshaller after the close request is issued,
                // so it runs asynchronously rather than inside this handler.
                ThreadMarshallerService.GetThreadMarshaller().InvokeAsync((Action)(() =>
                {
                    pckDevice.Reset();
                    ActivityMonitor.Instance.TrackEvent("Device Setup", "PowerChek Reset Device", "");
                }));
            }
        }
        public override void CommitChanges()
        {
            // Except is a set difference that also drops duplicates. For example, device {850,
            // 1300} and edited {1300, 1550} give added [1550] and removed [850].
            int[] addedWave = StoredWavelengths.Except(_device.StoredWavelengths).ToArray();
            int[] remWave = _device.StoredWavelengths.Except(StoredWavelengths).ToArray();
            Logger.Debug("User added: " + string.Join(", ", addedWave.Select(i => i.ToString()).ToArray()));
            Logger.Debug("User removed: " + string.Join(", ", remWave.Select(i => i.ToString()).ToArray()));

            // Removals are sent before additions, and the threshold is sent on every commit even
            // when it is unchanged.
            _device.RemoveStoredWavelengths.Execute(remWave);
            _device.AddStoredWavelengths.Execute(addedWave);
            _device.SetThreshold.Execute(Threshold);

            // Wavelength edits are tracked as counts only; the example above logs "add"="1" and
            // "rem"="1".
            if (addedWave.Length != 0 || remWave.Length != 0)
            {
                var addDict = new Dictionary<string, string>();
                addDict.Add("opm", _device.DisplayName);
                addDict.Add("add", addedWave.Length.ToInvariantString());
                addDict.Add("rem", remWave.Length.ToInvariantString());
                ActivityMonitor.Instance.TrackEvent("Device Setup", "OPM Edit Wavelength", addDict);
            }

            if (_originalThreshold != Threshold)
            {
                var addDict = new Dictionary<string, string>();
                addDict.Add("opm", _device.DisplayName);
                // Invariant culture with two decimals, so -45.5 is always logged as "-45.50"
                // whatever the UI locale.
                addDict.Add("val0", String.Format (System.Globalization.CultureInfo.InvariantCulture, "{0:f2}", _originalThreshold));
                addDict.Add("val1", String.Format (System.Globalization.CultureInfo.InvariantCulture, "{0:f2}", Threshold));
                ActivityMonitor.Instance.TrackEvent("Device Setup", "OPM Change Threshold", addDict);
            }
        }

        #region IValidateInputs

        public event EventHandler<ValidationFailedEventArgs> ValidationFailed;

        public bool ValidateInputs()
        {
            bool passed = true;

            // make sure there is at least one stored wavelength.
            if (this.StoredWavelengths.Count == 0)
            {
                string msg = "ZeroStoredWavelengthsError".Localize();
                passed = false;
                // The event is raised only when a handler is attached, but passed is false either
                // way, so the return value alone decides the outcome.
                if (ValidationFailed != null)
                {
                    ValidationFailed(this, new ValidationFailedEventArgs("StoredWavelengths.Count", msg));
                }
            }
            else if (StoredWavelengths.Count > _device.MaxAllowableStoredWavelengths)
            {
                passed = false;
                if (ValidationFailed != null)
                {
                    ValidationFailed(this, new ValidationFailedEventArgs("StoredWavelengths.Count", 
                        MiscUtils.FormatAux("MaxStoredWavelengthError".Localize(), _device.MaxAllowableStoredWavelengths)));
                }
            }

            return passed;
        }
        #endregion
    }
}
