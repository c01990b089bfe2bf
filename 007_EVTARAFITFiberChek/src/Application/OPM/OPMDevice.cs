/*
 * Adapts an OPMDeviceHost to IOPMDevice. Each interface command is a CATActionCommand that calls
 * the host and then refreshes whatever that call affects; most properties read straight from the
 * host. Host events become this object's own: property names are forwarded or renamed, readings
 * update CurrentReadingValues and CurrentFormattedReading and raise ReadingRecieved, and a
 * press-release pair becomes ButtonPressed or ButtonHeld depending on how long the button was
 * down. While readings are started, a timer asks the host for readings every ReadingInterval, and
 * StartReadings and StopReadings swap which one can execute. Initialize reads serial number,
 * firmware, type, threshold and stored wavelengths before IsInitialized turns true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Timers;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Devices;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Logging;
using EVTARA.FIT.USBPowerMeter;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
    /// <summary>
    /// The application's power meter over a USB power meter device host: its readings (polled every
    /// <see cref="ReadingInterval"/> milliseconds while started), units, wavelengths, threshold and stored values.
    /// </summary>
    public class OPMDevice : IOPMDevice
    {
        protected OPMDeviceHost _device;
        protected IEventScope _eventScope;
        protected INotificationService _noteSvc;

        /// <summary>
        /// Each ObservableProperty raises PropertyChanged through NotifyPropertyChanged under the
        /// name given at construction.
        /// </summary>
        protected ObservableProperty<PowerUnits> _units;
        protected ObservableProperty<string> _displayName;
        private ObservableProperty<bool> _isInitialized;
        private ObservableProperty<bool> _areReadingsFrozen;
        private ObservableProperty<IReadingValues> _currentReading;
        private ObservableProperty<FormattedReadingValue> _currentFormattedReading;

        protected Timer _readingsTimer;
        protected CATActionCommand _startReadings;
        protected CATActionCommand _stopReadings;
        private CATActionCommand _initialize;
        private CATActionCommand _tryUnlock;
        private CATActionCommand<PowerUnits> _setUnits;
        private CATActionCommand _setReference;
        private CATActionCommand<int> _setWavelength;
        private CATActionCommand<bool> _setIsAutoWavelengthMode;
        private CATActionCommand<IEnumerable<StoredWavelength>> _updateWavelengthInfo;
        private CATActionCommand<IEnumerable<int>> _addStoredWavelengths;
        private CATActionCommand<IEnumerable<int>> _removeStoredWavelengths;
        private CATActionCommand _clearStoredReadings;
        private CATActionCommand<double> _setThreshold;
        private CATActionCommand<bool> _setPermPowerMode;

        /// <summary>
        /// LoadStoredWavelengths fills both collections together in wavelength order, so the same
        /// index refers to the same stored wavelength in each.
        /// </summary>
        private ObservableCollection<StoredWavelength> _storedWavelengthInfo = new ObservableCollection<StoredWavelength>();
        private ObservableCollection<int> _storedWavelengths = new ObservableCollection<int>();
        /// <summary>
        /// Time of the last host press, compared against the release time to choose between
        /// ButtonPressed and ButtonHeld.
        /// </summary>
        private DateTime _buttonPressedAt;

        protected ILogger Logger;
        protected ILogger CommandLogger;

        public OPMDevice(OPMDeviceHost device, ILoggerFactory loggerFactory, IEventScope eventScope, INotificationService noteSvc)
        {
            _device = device;
            _eventScope = eventScope;
            _noteSvc = noteSvc;
            Logger = loggerFactory.CreateLogger(GetType().Name);
            CommandLogger = loggerFactory.CreateLogger(GetType().Name + ".Command");

            // Starting units follow the host's mode: dB in reference mode, else dBm.
            _units = new ObservableProperty<PowerUnits>(this, "Units", NotifyPropertyChanged, Logger, device.IsInRefMode ? PowerUnits.dB : PowerUnits.dBm);
            _displayName = new ObservableProperty<string>(this, "DisplayName", NotifyPropertyChanged, Logger);
            _isInitialized = new ObservableProperty<bool>(this, "IsInitialized", NotifyPropertyChanged, Logger);
            // Readings start frozen because the timer does not run until StartReadings executes.
            _areReadingsFrozen = new ObservableProperty<bool>(this, "AreReadingsFrozen", NotifyPropertyChanged, Logger, true);
            _currentReading = new ObservableProperty<IReadingValues>(this, "CurrentReadingValues", NotifyPropertyChanged, Logger, new ReadingValues());
            _currentFormattedReading = new ObservableProperty<FormattedReadingValue>(this, "CurrentFormattedReading", NotifyPropertyChanged, Logger, new FormattedReadingValue());
            StoredWavelengthInfo = new ReadOnlyObservableCollection<StoredWavelength>(_storedWavelengthInfo);
            StoredWavelengths = new ReadOnlyObservableCollection<int>(_storedWavelengths);
            ButtonHoldDuration = TimeSpan.FromSeconds(2);

            // The interval is in milliseconds. System.Timers.Timer raises Elapsed on a thread-pool
            // thread, and the handler only asks for readings; values arrive through
            // ReadingReceived.
            _readingsTimer = new Timer(500);
            _readingsTimer.Elapsed += (s, e) => _device.RequestReadingValues();

            _initialize = new CATActionCommand(this, "Initialize", InitializeImpl, CommandLogger);
            _tryUnlock = new CATActionCommand(this, "TryUnlock", () => _device.TryUnlock(), CommandLogger);
            _startReadings = new CATActionCommand(this, "StartReadings", StartReadingsImpl, CommandLogger);
            _stopReadings = new CATActionCommand(this, "StopReadings", StopReadingsImpl, CommandLogger);
            // Stop starts disabled to match the stopped timer.
            _stopReadings.CanExecuteStrategy.BaseValue = false;
            // The mode is switched before _units is assigned. If the host reports IsInRefMode
            // during that switch, device_PropertyChanged would turn dB into dBm, so this later
            // assignment is what makes a requested mW stick.
            _setUnits = new CATActionCommand<PowerUnits>(this, "SetUnits", units =>
            {
                SetUnitsImpl(units);
                _units.Value = units;
            }, CommandLogger);
            _setReference = new CATActionCommand(this, "SetReference", () => _device.SetReference(), CommandLogger);
            _setWavelength = new CATActionCommand<int>(this, "SetWavelength", wavelength => _device.Wavelength = wavelength, CommandLogger);
            _setIsAutoWavelengthMode = new CATActionCommand<bool>(this, "SetIsAutoWavelengthMode", on => _device.AutoWavelengthMode = on, CommandLogger);
            // Each info is sent on its own; the list is then reread so the collections show what
            // the device holds.
            _updateWavelengthInfo = new CATActionCommand<IEnumerable<StoredWavelength>>(this, "UpdateWavelengthInfo", infos =>
            {
                foreach (var info in infos)
                {
                    _device.UpdateWavelengthInfo(info);
                }
                LoadStoredWavelengths();
            }, CommandLogger);
            _addStoredWavelengths = new CATActionCommand<IEnumerable<int>>(this, "AddStoredWavelengths", waves =>
            {
                foreach (int wave in waves)
                {
                    _device.AddStoredWavelength(wave);
                }
                LoadStoredWavelengths();
            }, CommandLogger);
            _removeStoredWavelengths = new CATActionCommand<IEnumerable<int>>(this, "RemoveStoredWavelengths", waves =>
            {
                foreach (int wave in waves)
                {
                    _device.DelStoredWavelength(wave);
                }
                LoadStoredWavelengths();
            }, CommandLogger);
            // ValueDeleted fires only when the host reports that the clear succeeded.
            _clearStoredReadings = new CATActionCommand(this, "ClearStoredReadings", () =>
            {
                if (_device.ClearStoredValues())
                {
                    RaiseValueDeleted();
                }
            }, CommandLogger);
            // Threshold is read from the host, so its change is announced here by hand.
            _setThreshold = new CATActionCommand<double>(this, "SetThreshold", value =>
            {
                _device.SetThreshold(value);
                NotifyPropertyChanged("Threshold");
            }, CommandLogger);
            _setPermPowerMode = new CATActionCommand<bool>(this, "SetPermPowerMode", on => _device.PermPowerMode = on, CommandLogger);

            _device.PropertyChanged += OnDevicePropertyChanged;
            _device.ReadingReceived += device_ReadingReceived;
            _device.ButtonPressed += device_ButtonPressed;
            _device.ButtonReleased += device_ButtonReleased;
        }

        /// <summary>
        /// How long the button must be held down for <see cref="ButtonHeld"/> rather than <see cref="ButtonPressed"/>.
        /// </summary>
        public TimeSpan ButtonHoldDuration { get; set; }

        #region Device host events

        private void OnDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // AutoWavelengthMode and PermPowerMode are renamed to this interface's Is* names.
            // Other names are not forwarded, but every name still reaches device_PropertyChanged.
            switch (e.PropertyName)
            {
                case "Wavelength":
                case "IsUnlocked":
                case "IsConnected":
                    NotifyPropertyChanged(e.PropertyName);
                    break;
                case "AutoWavelengthMode":
                    NotifyPropertyChanged("IsAutoWavelengthMode");
                    break;
                case "PermPowerMode":
                    NotifyPropertyChanged("IsPermPowerMode");
                    break;
            }
            device_PropertyChanged(sender, e);
        }

        protected virtual void device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsInRefMode")
            {
                // Entering reference mode forces dB. Leaving it turns dB into dBm and keeps dBm or
                // mW as they are. For example, mW becomes dB when reference mode turns on, then
                // dBm when it turns off.
                _units.Value = _device.IsInRefMode ? PowerUnits.dB : (_units.Value == PowerUnits.dB ? PowerUnits.dBm : _units.Value);
            }
        }

        private void device_ReadingReceived(IReadingValues reading)
        {
            _currentReading.Value = reading;
            // The reading is formatted with the units current at that moment; a later units change
            // shows only from the next reading.
            _currentFormattedReading.Value = new FormattedReadingValue(reading, Units);
            if (ReadingRecieved != null)
            {
                ReadingRecieved(reading);
            }
        }

        private void device_ButtonPressed(object sender, EventArgs e)
        {
            _buttonPressedAt = DateTime.Now;
        }

        private void device_ButtonReleased(object sender, EventArgs e)
        {
            // With the default 2 s, a 2.5 s hold raises ButtonHeld and 0.4 s raises ButtonPressed.
            // A release with no recorded press measures from DateTime.MinValue and so raises
            // ButtonHeld.
            var handler = DateTime.Now - _buttonPressedAt >= ButtonHoldDuration ? ButtonHeld : ButtonPressed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Implementation hooks

        private void InitializeImpl()
        {
            byte[] serialNumber;
            // The out values are not used; the properties announced below read the host's own
            // SerialNumber, FirmwareVersion, DeviceType and Threshold.
            _device.GetSerialNumber(out serialNumber);
            Version version;
            _device.GetFirmwareVersion(WaitTimeOut.Default, out version);
            DeviceType deviceType;
            _device.GetDeviceType(WaitTimeOut.Default, out deviceType);
            double threshold;
            _device.GetThreshold(out threshold);
            LoadStoredWavelengths();
            NotifyPropertyChanged("SerialNumberString");
            NotifyPropertyChanged("CurrentFirmwareVersion");
            NotifyPropertyChanged("DeviceType");
            NotifyPropertyChanged("Threshold");
            NotifyPropertyChanged("DisplayName");
            // Set last, so IsInitialized turns true only after every value above has been read and
            // announced.
            _isInitialized.Value = true;
        }

        private void LoadStoredWavelengths()
        {
            IList<StoredWavelength> infos;
            // When the read fails, the collections keep their previous contents.
            if (_device.GetStoredWavelengths(WaitTimeOut.Default, out infos))
            {
                _storedWavelengthInfo.Clear();
                _storedWavelengths.Clear();
                foreach (var info in infos.OrderBy(w => w.Wavelength))
                {
                    _storedWavelengthInfo.Add(info);
                    _storedWavelengths.Add(info.Wavelength);
                }
            }
        }

        /// <summary>
        /// Virtual so overriders can change how readings start, but they must keep the command
        /// enablement and AreReadingsFrozen in step with the timer.
        /// </summary>
        protected virtual void StartReadingsImpl()
        {
            _readingsTimer.Start();
            _startReadings.CanExecuteStrategy.BaseValue = false;
            _stopReadings.CanExecuteStrategy.BaseValue = true;
            AreReadingsFrozen = false;
        }

        protected virtual void StopReadingsImpl()
        {
            _readingsTimer.Stop();
            _startReadings.CanExecuteStrategy.BaseValue = true;
            _stopReadings.CanExecuteStrategy.BaseValue = false;
            AreReadingsFrozen = true;
        }

        /// <summary>
        /// Puts the device in the mode of the units: relative (dB) is the reference mode; mW is shown from dBm readings.
        /// </summary>
        protected virtual void SetUnitsImpl(PowerUnits units)
        {
            // dBm and mW both use non-reference mode, so switching between them sends nothing to
            // the device.
            if ((units == PowerUnits.dB) != _device.IsInRefMode)
            {
                _device.SetRefMode(units == PowerUnits.dB);
            }
        }

        protected void RaiseValueDeleted()
        {
            if (ValueDeleted != null)
            {
                ValueDeleted(this, EventArgs.Empty);
            }
        }

        #endregion

        #region IOPMDevice Members

        public ICATCommand Initialize
        {
            get { return _initialize; }
        }

        public bool IsInitialized
        {
            get { return _isInitialized.Value; }
        }

        public bool IsUnlocked
        {
            get { return _device.IsUnlocked; }
        }

        public ICATCommand TryUnlock
        {
            get { return _tryUnlock; }
        }

        public DeviceType DeviceType
        {
            get { return _device.DeviceType; }
        }

        public byte[] SerialNumber
        {
            get { return _device.SerialNumber; }
        }

        public string SerialNumberString
        {
            get
            {
                var serialNumber = _device.SerialNumber;
                // BitConverter gives dash-separated hex pairs; removing the dashes turns {0x01,
                // 0xAB} into "01AB". A null serial gives an empty string.
                return serialNumber == null ? string.Empty : BitConverter.ToString(serialNumber).Replace("-", string.Empty);
            }
        }

        public string UniqueID
        {
            // With an empty serial number the result ends in "_".
            get { return _device.DeviceType + "_" + SerialNumberString; }
        }

        public Version CurrentFirmwareVersion
        {
            get { return _device.FirmwareVersion; }
        }

        public Version LatestFirmwareVersion
        {
            get { return _device.LatestFirmwareVersion; }
        }

        public IDeviceInfo GetDeviceInfo()
        {
            return new DeviceInfo
            {
                Model = _device.ModelInfo,
                SerialNumber = SerialNumberString,
                FirmwareVersion = _device.FirmwareVersion
            };
        }

        public double ReadingInterval
        {
            get { return _readingsTimer.Interval; }
            // Takes effect on the running timer as well.
            set { _readingsTimer.Interval = value; }
        }

        public event Action<IReadingValues> ReadingRecieved;

        public FormattedReadingValue CurrentFormattedReading
        {
            get { return _currentFormattedReading.Value; }
        }

        public IReadingValues CurrentReadingValues
        {
            get { return _currentReading.Value; }
        }

        public ICATCommand StartReadings
        {
            get { return _startReadings; }
        }

        public ICATCommand StopReadings
        {
            get { return _stopReadings; }
        }

        public PowerUnits Units
        {
            get { return _units.Value; }
        }

        public ICATCommand<PowerUnits> SetUnits
        {
            get { return _setUnits; }
        }

        public ICATCommand SetReference
        {
            get { return _setReference; }
        }

        public int Wavelength
        {
            get { return _device.Wavelength; }
        }

        public ICATCommand<int> SetWavelength
        {
            get { return _setWavelength; }
        }

        public ICATCommand<bool> SetIsAutoWavelengthMode
        {
            get { return _setIsAutoWavelengthMode; }
        }

        public bool IsAutoWavelengthMode
        {
            get { return _device.AutoWavelengthMode; }
        }

        public ReadOnlyObservableCollection<StoredWavelength> StoredWavelengthInfo { get; private set; }

        public ICATCommand<IEnumerable<StoredWavelength>> UpdateWavelengthInfo
        {
            get { return _updateWavelengthInfo; }
        }

        public ReadOnlyObservableCollection<int> StoredWavelengths { get; private set; }

        public ICATCommand<IEnumerable<int>> AddStoredWavelengths
        {
            get { return _addStoredWavelengths; }
        }

        public ICATCommand<IEnumerable<int>> RemoveStoredWavelengths
        {
            get { return _removeStoredWavelengths; }
        }

        public int GetStoredReadingCount()
        {
            int count;
            // Returns 0 when the host reports failure.
            return _device.GetStoredValueCount(out count) ? count : 0;
        }

        public IEnumerable<IReadingValues> GetStoredReadings()
        {
            IList<IReadingValues> values;
            // The success flag is ignored; the result is whatever the host left in the out
            // parameter.
            _device.GetStoredValues(out values);
            return values;
        }

        public ICATCommand ClearStoredReadings
        {
            get { return _clearStoredReadings; }
        }

        public virtual event EventHandler<EventArgs<IReadingValues>> ValueStored;

        public virtual event EventHandler ValueDeleted;

        public event EventHandler ButtonPressed;

        public event EventHandler ButtonHeld;

        public double Threshold
        {
            get { return _device.Threshold; }
        }

        public ICATCommand<double> SetThreshold
        {
            get { return _setThreshold; }
        }

        public bool IsPermPowerMode
        {
            get { return _device.PermPowerMode; }
        }

        public ICATCommand<bool> SetPermPowerMode
        {
            get { return _setPermPowerMode; }
        }

        public object ConnectionPathID
        {
            get { return _device.ConnectionPathID; }
        }

        public bool IsConnected
        {
            get { return _device.IsConnected; }
        }

        public virtual string DisplayName
        {
            get
            {
                // The first read while the name is empty fills it from the host's model info
                // without notifying, so reading this property never raises PropertyChanged.
                if (MiscUtils.IsNullOrEmpty(_displayName.Value))
                {
                    _displayName.SetValueWithoutNotify(_device.ModelInfo);
                }
                return _displayName.Value;
            }
        }

        public OPMFirmwareResult UpdateFirmware()
        {
            return OPMFirmwareUpdater.UpdateFirmware(_device);
        }

        public int MaxAllowableStoredWavelengths
        {
            get { return _device.MaxAllowableStoredWavelengths; }
        }

        public bool AreReadingsFrozen
        {
            get { return _areReadingsFrozen.Value; }
            // Only StartReadingsImpl and StopReadingsImpl set this here, keeping it opposite to
            // the timer's running state.
            protected set { _areReadingsFrozen.Value = value; }
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so a subscriber removed concurrently cannot
            // leave it null between the check and the call.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
