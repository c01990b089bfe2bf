/*
 * Presents the handset's power and clock settings for editing. ReadFromDevice copies the auto-off
 * and screensaver times from the device into the editable properties and into a loaded snapshot.
 * WriteToDevice sends back only the values that are set and differ from that snapshot. The
 * auto-off properties and their snapshot fields come from the PowerSettingsSetup base, which
 * decides when the two are called; the screensaver pair is kept here. The clock is never cached:
 * CurrentDateTime reads the device each time, and the sync command and each load raise a change
 * notice so views fetch it again.
 */
using System;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.FiberChek.Application.PACU;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;

namespace EVTARA.FIT.FiberChek.Application.ORCA
{
    /// <summary>
    /// The handset's device settings page: its clock (shown, and set from this phone's), auto-off and screen dimming,
    /// on battery and plugged in. Read from the device on load; what changed is written back on commit.
    /// </summary>
    public class DeviceSettingsSetup : PowerSettingsSetup
    {
        private IOrcaDevice _device;
        /// <summary>
        /// Editable screensaver times; each is given its property name and NotifyPropertyChanged so
        /// that setting it can notify bound views.
        /// </summary>
        private ObservableProperty<AutoOffTime?> _screensaverOnBattery, _screensaverOnPower;
        /// <summary>
        /// Screensaver values as last read from the device; WriteToDevice compares against them so
        /// that unchanged settings are not rewritten.
        /// </summary>
        private AutoOffTime? _loadedScreensaverOnBattery, _loadedScreensaverOnPower;
        private CATActionCommand _syncDateTimeCmd;

        public DeviceSettingsSetup(IOrcaDevice device, IEventScope eventScope, ILoggerFactory loggerFactory)
            : base(eventScope, loggerFactory)
        {
            _device = device;
            _screensaverOnBattery = new ObservableProperty<AutoOffTime?>(this, "ScreensaverOnBattery", NotifyPropertyChanged);
            _screensaverOnPower = new ObservableProperty<AutoOffTime?>(this, "ScreensaverOnPower", NotifyPropertyChanged);
            // Runs the device's own sync command at once. The notice then makes bound views read
            // the clock again, since CurrentDateTime holds no copy.
            _syncDateTimeCmd = new CATActionCommand(this, "SyncDateTime", () =>
            {
                _device.SyncDateTime.ExecuteNow();
                NotifyPropertyChanged("CurrentDateTime");
            }, loggerFactory.CreateLogger("DeviceSettingsSetup.Command"));
        }

        public override bool SupportsDateTime
        {
            get { return true; }
        }

        public override bool SupportsScreensaver
        {
            get { return true; }
        }

        public DateTime CurrentDateTime
        {
            get { return _device.CurrentDateTime; }
        }

        public ICATCommand SyncDateTime
        {
            get { return _syncDateTimeCmd; }
        }

        public AutoOffTime? ScreensaverOnBattery
        {
            get { return _screensaverOnBattery.Value; }
            set { _screensaverOnBattery.Value = value; }
        }

        public AutoOffTime? ScreensaverOnPower
        {
            get { return _screensaverOnPower.Value; }
            set { _screensaverOnPower.Value = value; }
        }

        protected override void ReadFromDevice()
        {
            // Each line fills the snapshot and the editable value from one device read, so right
            // after loading nothing counts as changed.
            AutoOffOnBattery = _loadedAutoOffOnBattery = _device.AutoOffOnBattery;
            AutoOffOnPower = _loadedAutoOffOnPower = _device.AutoOffOnPower;
            ScreensaverOnBattery = _loadedScreensaverOnBattery = _device.ScreensaverOnBattery;
            ScreensaverOnPower = _loadedScreensaverOnPower = _device.ScreensaverOnPower;
            NotifyPropertyChanged("CurrentDateTime");
        }

        protected override void WriteToDevice()
        {
            // A value is written only if it is set and differs from the snapshot. For example,
            // with X loaded for battery: editing it to Y writes Y, while clearing it to null
            // writes nothing and leaves the device as it was.
            if (AutoOffOnBattery.HasValue && AutoOffOnBattery != _loadedAutoOffOnBattery)
                _device.AutoOffOnBattery = AutoOffOnBattery;
            if (AutoOffOnPower.HasValue && AutoOffOnPower != _loadedAutoOffOnPower)
                _device.AutoOffOnPower = AutoOffOnPower;
            if (ScreensaverOnBattery.HasValue && ScreensaverOnBattery != _loadedScreensaverOnBattery)
                _device.ScreensaverOnBattery = ScreensaverOnBattery;
            if (ScreensaverOnPower.HasValue && ScreensaverOnPower != _loadedScreensaverOnPower)
                _device.ScreensaverOnPower = ScreensaverOnPower;
        }
    }
}
