/*
 * Drives a PowerChek device by wrapping each device setting, request, command and notification in
 * typed properties and methods that send a request and wait a bounded time for the reply.
 * PowerChekDeviceHost creates and registers every member in its constructor, then keeps
 * frozen-reading state in one property that is fetched lazily on a thread-pool thread and merged
 * into the live readings it passes on. PowerChekDeviceInterface adapts a raw byte message stream
 * for the host, keeps that stream to report the connection type, and raises ModeChanged, which the
 * host turns into a ConnectionMode notification. PowerChekEchoCommand backs a heartbeat: it sends
 * random bytes and waits for a reply carrying the same bytes, matched by their Base64 text.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Logging;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using System.Text;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// Most public getters here follow one pattern: return the cached device value if it was
    /// already fetched, otherwise request it with a timeout and fall back to a sentinel (null,
    /// "Unknown" or DateTime.MinValue) on failure. The Get... methods with out parameters always
    /// send a fresh request.
    /// </summary>
    public class PowerChekDeviceHost : OPMDeviceHost
    {
        /// <summary>
        /// Raised from the PowerChekScreenCalComplete device event and carries that event's bool
        /// payload, so StartPowerChekScreenCal only starts the calibration and its outcome arrives
        /// here later.
        /// </summary>
        public event EventHandler<EventArgs<bool>> ScreenCalibrationComplete;

        #region Private Members
        private ILogger TraceLogger = LoggingService.GetLogger("PowerChekDeviceHost.Trace");

        #region Device Properties
        private DeviceProperty<BluetoothEnableMode> _bluetoothEnableModule;
        private ReadOnlyDeviceProperty<string> _powerChekBTName;
        private ReadOnlyDeviceProperty<PowerChekBluetoothStatus> _bluetoothStatusProp;
        private DeviceProperty<IList<StoredTip>> _storedTipsProp;
        private DeviceProperty<PowerChekBTModuleInfo> _blueToothModuleInfoProp;
        private ReadOnlyDeviceProperty<DateTime> _manufacturingDate;
        private ReadOnlyDeviceProperty<PowerChekProductInfo> _powerChekProductInfo;
        private DeviceFunction<bool> _deleteTips;
        /// <summary>
        /// AddTip sends the same StoredTip through these three functions in order, so a tip is only
        /// stored once all three steps succeed.
        /// </summary>
        private DeviceFunction<bool, StoredTip> _addTip1;
        private DeviceFunction<bool, StoredTip> _addTip2;
        private DeviceFunction<bool, StoredTip> _addTip3;
        private DeviceFunction<bool, WavelengthProperties> _setLowLimit;
        private DeviceFunction<double, int> _getLowLimit;
        private DeviceFunction<bool, WavelengthProperties> _setWaveRef;
        private DeviceFunction<double, int> _getWaveRef;
        private DeviceEvent<bool> _powerChekScreenCalComplete;
        private DeviceFunction<bool> _powerChekScreenCal;
        private PowerChekEchoCommand _echoCommand;
        private DeviceCommand<int> _setPowerUnits;
        private DeviceCommand _reset;
        private DeviceCommand _freezeReadingsCmd;
        private DeviceCommand _unfreezeReadingsCmd;
        private ReadOnlyDeviceProperty<IReadingValues> _frozenReadingsProp;
        /// <summary>
        /// Set only while FrozenReadings performs its first fetch, so the null-to-value change
        /// caused by that fetch does not raise ReadingsFrozen.
        /// </summary>
        private bool _suppressFrozenEvent;
        private DeviceEvent<IReadingValues> _valueStoredEvent;
        private DeviceEvent _valueDeletedEvent;
        private DeviceProperty<int> _selectedTip;
        #endregion

        private Random _random;
        /// <summary>
        /// Fires every 1500 ms while running; pulseTimer_Elapsed stops it and restarts it only
        /// after an echo reply, so at most one heartbeat echo is outstanding.
        /// </summary>
        private System.Timers.Timer _pulseTimer;
        private string _label;
        private string _fullName;
        /// <summary>
        /// Backing field for IsInWattsMode; it is updated from both live readings and
        /// frozen-reading updates.
        /// </summary>
        private bool _isInWattsMode;
        #endregion

        /// <summary>
        /// Each member is bound to _deviceInterface and registered with the base host; the
        /// frozen-readings and screen-calibration members also get handlers here. _setPowerUnits
        /// and _reset are created without RegisterMember.
        /// </summary>
        public PowerChekDeviceHost(IOPMDeviceInterface deviceInterface)
            : base(deviceInterface)
        {
            _bluetoothEnableModule = new DeviceProperty<BluetoothEnableMode>("BluetoothEnableModule", "BluetoothEnableModule", _deviceInterface);
            RegisterMember(_bluetoothEnableModule);

            _bluetoothStatusProp = new ReadOnlyDeviceProperty<PowerChekBluetoothStatus>("BluetoothStatus", "BluetoothStatus", _deviceInterface);
            RegisterMember(_bluetoothStatusProp);

            // ProductInfo
            _powerChekProductInfo = new ReadOnlyDeviceProperty<PowerChekProductInfo>("ProductInfo", "ProductInfo", _deviceInterface);
            RegisterMember(_powerChekProductInfo);

            // ManufacturingDate
            _manufacturingDate = new ReadOnlyDeviceProperty<DateTime>("ManufacturingDate", "ManufacturingDate", _deviceInterface);
            RegisterMember(_manufacturingDate);

            // Display Name
            _powerChekBTName = new ReadOnlyDeviceProperty<string>("BluetoothName", "BluetoothName", _deviceInterface);
            RegisterMember(_powerChekBTName);

            _storedTipsProp = new DeviceProperty<IList<StoredTip>>("StoredTips", "StoredTips", _deviceInterface);
            RegisterMember(_storedTipsProp);

            _blueToothModuleInfoProp = new DeviceProperty<PowerChekBTModuleInfo>("BTModuleInfo", "BTModuleInfo", _deviceInterface);
            RegisterMember(_blueToothModuleInfoProp);

            _addTip1 = new DeviceFunction<bool, StoredTip>("AddTip1", _deviceInterface);
            RegisterMember(_addTip1);

            _addTip2 = new DeviceFunction<bool, StoredTip>("AddTip2", _deviceInterface);
            RegisterMember(_addTip2);

            _addTip3 = new DeviceFunction<bool, StoredTip>("AddTip3", _deviceInterface);
            RegisterMember(_addTip3);

            // DeleteTips
            _deleteTips = new DeviceFunction<bool>("DeleteTips", _deviceInterface);
            RegisterMember(_deleteTips);

            // SetLowLimit
            _setLowLimit = new DeviceFunction<bool, WavelengthProperties>("SetLowLimit", _deviceInterface);
            RegisterMember(_setLowLimit);

            // GetLowLimit
            _getLowLimit = new DeviceFunction<double, int>("GetLowLimit", _deviceInterface);
            RegisterMember(_getLowLimit);

            // SetWaveRef
            _setWaveRef = new DeviceFunction<bool, WavelengthProperties>("SetWaveRef", _deviceInterface);
            RegisterMember(_setWaveRef);

            // GetWaveRef
            _getWaveRef = new DeviceFunction<double, int>("GetWaveRef", _deviceInterface);
            RegisterMember(_getWaveRef);

            // ScreenCal
            _powerChekScreenCal = new DeviceFunction<bool>("PowerChekScreenCal", _deviceInterface);
            RegisterMember(_powerChekScreenCal);

            // Echo
            _echoCommand = new PowerChekEchoCommand(_deviceInterface);
            RegisterMember(_echoCommand);

            // SetPowerUnits
            _setPowerUnits = new DeviceCommand<int>("SetPowerUnits", _deviceInterface);

            // ResetDevice
            _reset = new DeviceCommand("Reset", _deviceInterface);

            _freezeReadingsCmd = new DeviceCommand("FreezeReadings", _deviceInterface);
            RegisterMember(_freezeReadingsCmd);

            _unfreezeReadingsCmd = new DeviceCommand("UnfreezeReadings", _deviceInterface);
            RegisterMember(_unfreezeReadingsCmd);

            // Built from the base _deviceTypeProp; its PropertyChanged handler turns value
            // transitions into the frozen, unfrozen and reading events.
            _frozenReadingsProp = new FrozenReadingsProperty(_deviceTypeProp, _deviceInterface);
            RegisterMember(_frozenReadingsProp);
            _frozenReadingsProp.PropertyChanged += frozenReadingsProp_PropertyChanged;

            _valueStoredEvent = new ValueStoredEvent(_deviceTypeProp);
            RegisterMember(_valueStoredEvent);

            _valueDeletedEvent = new DeviceEvent("ValueDeleted");
            RegisterMember(_valueDeletedEvent);

            _powerChekScreenCalComplete = new DeviceEvent<bool>("PowerChekScreenCalComplete");
            RegisterMember(_powerChekScreenCalComplete);
            _powerChekScreenCalComplete.MessageReceived += powerChekScreenCalComplete_MessageReceived;

            _selectedTip = new SelectedTipProperty(_deviceInterface);
            RegisterMember(_selectedTip);

            string name;
            // Blocks the constructor for up to 2000 ms; the name itself is discarded, but a
            // successful fetch lets BluetoothName read the stored Value instead of asking again.
            GetBluetoothName(out name);

            _pulseTimer = new System.Timers.Timer(1500);
            _pulseTimer.Elapsed += pulseTimer_Elapsed;
            _random = new Random();

            // ModeChanged exists only on PowerChekDeviceInterface, so other interfaces get no mode
            // notifications and ConnectionMode stays USB for them.
            var pckDevInt = _deviceInterface as PowerChekDeviceInterface;
            if(pckDevInt != null)
                pckDevInt.ModeChanged += pckDevInt_ModeChanged;
        }

        /// <summary>
        /// A change in the stream's connection type clears the base _isUnlocked flag and tells
        /// listeners that ConnectionMode now reads a different value.
        /// </summary>
        void pckDevInt_ModeChanged (object sender, EventArgs e)
        {
            _isUnlocked = false;
            NotifyPropertyChanged("ConnectionMode");
        }

        #region Public Properties
        /// <summary>
        /// Built once from Label and cached, so any "?" placeholders in Label stay in the full name
        /// as well.
        /// </summary>
        public string FullName
        {
            get
            {
                if (_fullName == null)
                    _fullName = "PowerChek-" + Label;
                return _fullName;
            }
        }
        /// <summary>
        /// Cached after the first build, even when it contains placeholders, so a timed-out first
        /// read is not retried. Example: a manufacturing date of 7 March 2015 gives month letter
        /// 'C' (3 - 1 + 65 = 67) plus "0715", and ProductCode 12 with ProductNumber 345 adds
        /// "-0012-0345", giving "C0715-0012-0345".
        /// </summary>
        public string Label
        {
            get
            {
                if (_label == null)
                {
                    StringBuilder label = new StringBuilder();

                    // Manufacturing date
                    DateTime mfgDate = ManufacturingDate;
                    if (mfgDate != DateTime.MinValue)
                        label.AppendFormat("{0}{1}", Convert.ToChar(mfgDate.Month - 1 + 65), mfgDate.ToString("ddyy"));
                    else
                        label.Append("?????");

                    // Product numbers
                    PowerChekProductInfo info = ProductInfo;
                    if (info != null)
                        label.AppendFormat("-{0:d4}-{1:d4}", info.ProductCode, info.ProductNumber);
                    else
                        label.Append("-????-????");
                    _label = label.ToString();
                }
                return _label;
            }
        }
        /// <summary>
        /// A null value means the readings are not frozen. The first read fetches the state with a
        /// 200 ms timeout under _suppressFrozenEvent and returns Value whether or not that fetch
        /// succeeded.
        /// </summary>
        public IReadingValues FrozenReadings
        {
            get
            {
                if (!_frozenReadingsProp.ValueInitialized)
                {
                    _suppressFrozenEvent = true;
                    IReadingValues frozenVals;
                    _frozenReadingsProp.GetValue(200, out frozenVals);
                    _suppressFrozenEvent = false;
                }

                return _frozenReadingsProp.Value;
            }
        }
        #endregion

        /// <summary>
        /// Always sends a fresh request and waits up to 2000 ms; the return value reports only
        /// whether a reply arrived.
        /// </summary>
        public bool GetBluetoothStatus(out PowerChekBluetoothStatus status)
        {
            return _bluetoothStatusProp.GetValue(2000, out status);
        }

        /// <summary>
        /// The getter returns null when the mode was never fetched and the fetch times out; the
        /// setter waits up to 2000 ms and ignores whether the device accepted the value.
        /// </summary>
        public BluetoothEnableMode BluetoothModuleState
        {
            get
            {
                BluetoothEnableMode mode;
                if (!_bluetoothEnableModule.ValueInitialized
                    && !_bluetoothEnableModule.GetValue(2000, out mode))
                    return null;
                return _bluetoothEnableModule.Value;
            }

            set
            {
                _bluetoothEnableModule.SetValue(2000, value);
            }
        }

        /// <summary>
        /// Returns DateTime.MinValue when the date cannot be fetched, which Label checks to print
        /// "?????" instead of the date code.
        /// </summary>
        public DateTime ManufacturingDate
        {
            get
            {
                DateTime value;
                if (!_manufacturingDate.ValueInitialized
                    && !_manufacturingDate.GetValue(2000, out value))
                    return DateTime.MinValue;
                return _manufacturingDate.Value;
            }
        }

        /// <summary>
        /// Unlike ManufacturingDate, this always sends a request, and it waits 1000 ms rather than
        /// 2000 ms.
        /// </summary>
        public bool GetManufacturingDate(out DateTime date)
        {
            return _manufacturingDate.GetValue(1000, out date);
        }

        /// <summary>
        /// Requests indices from count - 1 down to 0 with 500 ms each and stops after three
        /// timeouts. Example: with count 5, if index 4 fails, 3 succeeds and 2 and 1 fail, index 0
        /// is never requested and the method returns false with one value. storedValues is never
        /// null, even on failure.
        /// </summary>
        public override bool GetStoredValues(out IList<IReadingValues> storedValues)
        {
            Logger.Debug("Getting stored values from device...");
            bool success = false;
            storedValues = new List<IReadingValues>();

            int count = 0;
            if (_storedValueCount.GetValue(1000, out count))
            {
                Logger.Debug("Stored value count: {0}", count);
                int errors = 0;
                for (int i = count - 1; i >= 0 && errors < 3; --i)
                {
                    IReadingValues value;
                    if (_requestStoredValue.ExecuteAndWait(500, out value, (byte)i))
                        storedValues.Add(value);
                    else
                    {
                        ++errors;
                        Logger.Warn("GetStoredValue timed out on index " + i);
                    }
                }

                success = storedValues.Count == count;
            }
            else
                Logger.Warn("GetStoredValueCount timed out!");
            return success;
        }

        /// <summary>
        /// Returns "Unknown" when the name was never fetched and the fetch times out.
        /// </summary>
        public string BluetoothName
        {
            get
            {
                string btName;
                if (!_powerChekBTName.ValueInitialized
                    && !_powerChekBTName.GetValue(2000, out btName))
                    return "Unknown";
                return _powerChekBTName.Value;
            }
        }

        public bool GetBluetoothName(out string btname)
        {
            return _powerChekBTName.GetValue(2000, out btname);
        }

        /// <summary>
        /// Returns null when product info cannot be fetched; Label relies on that null to print
        /// "-????-????".
        /// </summary>
        public PowerChekProductInfo ProductInfo
        {
            get
            {
                PowerChekProductInfo info;
                if (!_powerChekProductInfo.ValueInitialized
                    && !_powerChekProductInfo.GetValue(2000, out info))
                    return null;
                return _powerChekProductInfo.Value;
            }
        }

        public bool GetProductInfo(out PowerChekProductInfo info)
        {
            return _powerChekProductInfo.GetValue(2000, out info);
        }

        public bool GetBTModuleInfo(out PowerChekBTModuleInfo moduleInfo)
        {
            return _blueToothModuleInfoProp.GetValue(2000, out moduleInfo);
        }

        /// <summary>
        /// While the frozen state is still unknown, this only starts a background fetch of
        /// FrozenReadings and requests nothing this time. Once it is known, frozen readings are
        /// refreshed through their property and live ones through the base request.
        /// </summary>
        public override void RequestReadingValues()
        {
            if (!_frozenReadingsProp.ValueInitialized)
            {
                System.Threading.ThreadPool.QueueUserWorkItem((o) =>
                {
                    IReadingValues val = FrozenReadings;
                });
                return;
            }
            if (_frozenReadingsProp.Value != null)
                _frozenReadingsProp.RequestValue();
            else
                base.RequestReadingValues();
        }

        /// <summary>
        /// Maps transitions of the frozen value: null to a value raises ReadingsFrozen, a value to
        /// null raises ReadingsUnfrozen, and one value to another updates the mode flags and
        /// reports the frozen value as a normal reading. Null to null does nothing.
        /// </summary>
        private void frozenReadingsProp_PropertyChanged(object sender, Devices.PropertyChangedEventArgs<IReadingValues> args)
        {
            if (args.OldValue == null
                && args.NewValue != null)
            {
                if (ReadingsFrozen != null
                    && !_suppressFrozenEvent)
                    ReadingsFrozen(_frozenReadingsProp.Value);
            }
            else if (args.OldValue != null
                && args.NewValue == null)
            {
                if (ReadingsUnfrozen != null)
                    ReadingsUnfrozen();
            }
            else if (args.OldValue != null
                && args.NewValue != null)
            {
                IsInWattsMode = args.NewValue.IsWattsMode;
                IsInRefMode = args.NewValue.IsRefMode;
                RaiseReadingReceivedEvent(args.NewValue);
            }
        }

        /// <summary>
        /// Stops the heartbeat so no further echo requests are sent.
        /// </summary>
        private void devInterface_Disconnected(object sender, EventArgs e)
        {
            _pulseTimer.Stop();
        }

        /// <summary>
        /// The timer is stopped first because the echo may wait up to 4000 ms, which is longer than
        /// the 1500 ms interval. Seven random bytes give each echo a reply key that an earlier echo
        /// is unlikely to share. On a timeout the timer stays stopped, so LostHeartBeat is raised
        /// once until the timer is started again.
        /// </summary>
        private void pulseTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _pulseTimer.Stop();

            byte[] testBytes = new byte[7];
            _random.NextBytes(testBytes);

            if (!_echoCommand.Execute(testBytes, 4000))
            {
                Logger.Warn("Device Pulse: Echo command timed out.");
                // Invoke some event to notify the app that we might have lost connection
                if (LostHeartBeat != null)
                    LostHeartBeat(this, EventArgs.Empty);
            }
            else
                _pulseTimer.Start();
        }

        /// <summary>
        /// Forwards the device's bool result to ScreenCalibrationComplete subscribers.
        /// </summary>
        void powerChekScreenCalComplete_MessageReceived(bool obj)
        {
            Logger.Debug("Screen Calibration complete");
            if (ScreenCalibrationComplete != null)
                ScreenCalibrationComplete(this, new EventArgs<bool>(obj));
        }

        /// <summary>
        /// The left operand runs first and writes the device's answer into retval, and the right
        /// operand then reads it. The method is true only if a reply arrives within 2000 ms and the
        /// device answered true. A timeout short-circuits to false.
        /// </summary>
        public bool SetLowLimit(WavelengthProperties data)
        {
            bool retval = true;

            retval = _setLowLimit.ExecuteAndWait(2000, out retval, data) && retval;

            return retval;
        }

        /// <summary>
        /// The return value reports only whether a reply arrived; val holds the device's low limit
        /// for the given wavelength.
        /// </summary>
        public bool GetLowLimit(int wave, out double val)
        {
            bool retval = true;

            retval = _getLowLimit.ExecuteAndWait(2000, out val, wave);

            return retval;
        }

        /// <summary>
        /// Uses the same two-part check as SetLowLimit: a reply within 2000 ms and a true answer
        /// from the device.
        /// </summary>
        public bool SetWaveRef(WavelengthProperties data)
        {
            bool retval = true;

            retval = _setWaveRef.ExecuteAndWait(2000, out retval, data) && retval;

            return retval;
        }

        public bool GetWaveRef(int wave, out double val)
        {
            bool retval = true;

            retval = _getWaveRef.ExecuteAndWait(2000, out val, wave);

            return retval;
        }

        /// <summary>
        /// Sends the base host's _SendWaveCalComplete function and returns the device's text reply
        /// in result.
        /// </summary>
        public bool CompleteWavelengthCalibration(out string result)
		{
			return _SendWaveCalComplete.ExecuteAndWait(2000, out result);
		}

        /// <summary>
        /// Only starts the calibration; the outcome comes later through ScreenCalibrationComplete.
        /// </summary>
        public bool StartPowerChekScreenCal(out bool retval)
        {
            return _powerChekScreenCal.ExecuteAndWait(1000, out retval);
        }

        /// <summary>
        /// Uses a 10000 ms timeout, far longer than the other requests here.
        /// </summary>
        public bool GetStoredTips(out IList<StoredTip> tips)
        {
            return _storedTipsProp.GetValue(10000, out tips);
        }

        /// <summary>
        /// Stops at the first timeout or false answer. The return value reports only timeouts, so
        /// callers must check result as well. Example: if AddTip2 answers false, AddTip3 is not
        /// sent and the method returns true with result false.
        /// </summary>
        public bool AddTip(StoredTip tipInfo, out bool result)
        {
            bool retval = _addTip1.ExecuteAndWait(3000, out result, tipInfo);
            if (retval && result)
                retval = _addTip2.ExecuteAndWait(3000, out result, tipInfo);
            if (retval && result)
                retval = _addTip3.ExecuteAndWait(3000, out result, tipInfo);
            return retval;
        }

        public bool DeleteTips(out bool result)
        {
            return _deleteTips.ExecuteAndWait(3000, out result);
        }

        /// <summary>
        /// The getter fetches once with a 2000 ms timeout and then returns the property's Value
        /// even if that fetch timed out.
        /// </summary>
        public int SelectedTipIndex
        {
            get
            {
                if (!_selectedTip.ValueInitialized)
                {
                    int value;
                    _selectedTip.GetValue(2000, out value);
                }
                return _selectedTip.Value;
            }

            set
            {
                _selectedTip.SetValue(2000, value);
            }
        }

        /// <summary>
        /// Sets the low limit first and the reference only if that succeeds. The local
        /// _storedWavelengths entry is replaced only when both succeed and the wavelength is
        /// already a key, so new wavelengths are never added here.
        /// </summary>
        public override bool UpdateWavelengthInfo(StoredWavelength waveInfo)
        {
            bool success = false;

            WavelengthProperties switchProps = new WavelengthProperties(waveInfo.Wavelength, waveInfo.LowLimit, waveInfo.Reference);

            success = SetLowLimit(switchProps);
            if (success)
                success = SetWaveRef(switchProps);
            if (success && _storedWavelengths.ContainsKey(waveInfo.Wavelength))
                _storedWavelengths[waveInfo.Wavelength] = waveInfo;

            return success;
        }

        /// <summary>
        /// Sends the unit code without checking the device's answer, sets IsInRefMode at once and
        /// always returns true.
        /// </summary>
        public override bool SetRefMode(bool on)
        {
            if (on)
                SetPowerUnits(0); //<-- 0 = dBmRef
            else
                SetPowerUnits(1); //<-- 1 = dBm
            IsInRefMode = on;
            return true;
        }

        /// <summary>
        /// Raises a change notification only when the value actually differs.
        /// </summary>
        public bool IsInWattsMode
        {
            get { return _isInWattsMode; }
            private set
            {
                if (_isInWattsMode != value)
                {
                    _isInWattsMode = value;
                    NotifyPropertyChanged("IsInWattsMode");
                }
            }
        }

        public void SetPowerUnits(int units)
        {
            _setPowerUnits.Execute(units);
        }

        /// <summary>
        /// While the frozen state is unknown, this starts a background fetch and returns false for
        /// this reading. Otherwise a frozen value replaces the live reading, converted to the live
        /// absolute or reference mode using its "Reference" aux value. Example: frozen absolute
        /// -10.0 with Reference -3.0 becomes -7.0 when the live reading is in ref mode, and -7.0
        /// converts back to -10.0.
        /// </summary>
        protected override bool OnReadingValuesReceived(ref IReadingValues liveReadings)
        {
            if (!_frozenReadingsProp.ValueInitialized)
            {
                System.Threading.ThreadPool.QueueUserWorkItem((o) =>
                {
                    IReadingValues val = FrozenReadings;
                });
                return false;
            }
            IsInWattsMode = liveReadings.IsWattsMode;
            if (_frozenReadingsProp.Value != null)
            {
                IReadingValues newVal = _frozenReadingsProp.Value;
                if (liveReadings.IsRefMode && !newVal.IsRefMode)
                {   // Change from Abs to Ref
                    double newReading = newVal.Reading - newVal.AuxInfo.GetDouble("Reference");
                    newVal = new ReadingValues(newVal, newReading, liveReadings.IsRefMode, liveReadings.IsWattsMode);
                }
                else if (!liveReadings.IsRefMode && newVal.IsRefMode)
                {   // Change from Ref to Abs
                    double newReading = newVal.Reading + newVal.AuxInfo.GetDouble("Reference");
                    newVal = new ReadingValues(newVal, newReading, liveReadings.IsRefMode, liveReadings.IsWattsMode);
                }
                liveReadings = newVal;
            }
            return true;
        }

        /// <summary>
        /// Only sends the command; the frozen state arrives through the frozen-readings property
        /// and its ReadingsFrozen event.
        /// </summary>
        public void FreezeReadings()
        {
            _freezeReadingsCmd.Execute();
        }

        public void UnfreezeReadings()
        {
            _unfreezeReadingsCmd.Execute();
        }

        /// <summary>
        /// Subscriptions go straight to the device event, so handlers run with the stored reading
        /// it delivers.
        /// </summary>
        public event Action<IReadingValues> ValueStored
        {
            add
            {
                _valueStoredEvent.MessageReceived += value;
            }
            remove
            {
                _valueStoredEvent.MessageReceived -= value;
            }
        }

        public event Action ValueDeleted
        {
            add
            {
                _valueDeletedEvent.MessageReceived += value;
            }
            remove
            {
                _valueDeletedEvent.MessageReceived -= value;
            }
        }

        /// <summary>
        /// Raised by frozenReadingsProp_PropertyChanged when the frozen value goes from null to a
        /// value, except during the first fetch in FrozenReadings.
        /// </summary>
        public event Action<IReadingValues> ReadingsFrozen;
        public event Action ReadingsUnfrozen;

        /// <summary>
        /// Raised by the heartbeat when an echo gets no reply within 4000 ms.
        /// </summary>
        public event EventHandler LostHeartBeat;

        /// <summary>
        /// No threshold is supported: Threshold is always 0, GetThreshold reports failure and
        /// SetThreshold ignores its value.
        /// </summary>
        public override double Threshold
        {
            get
            {
                return 0;
            }
        }

        public override bool GetThreshold(out double value)
        {
            value = 0;
            return false;
        }

        public override void SetThreshold(double value)
        {
            return;
        }

        /// <summary>
        /// Interfaces other than PowerChekDeviceInterface are always reported as USB.
        /// </summary>
        public ConnectionType ConnectionMode
        {
            get 
            {
                if (_deviceInterface is PowerChekDeviceInterface)
                    return (_deviceInterface as PowerChekDeviceInterface).Mode;
                
                return ConnectionType.USB;
            }
        }

        public void Reset()
        {
            _reset.Execute();
        }
    }

    /// <summary>
    /// Wraps the byte stream in an OPMByteStreamAdapter with a PowerChek message processor for the
    /// base class, and keeps the raw stream for Mode and Disconnect.
    /// </summary>
    class PowerChekDeviceInterface : DefaultDeviceInterface, IOPMDeviceInterface
    {
        public event EventHandler ModeChanged;
        private IMessageStream<byte[]> _byteStream;

        internal PowerChekDeviceInterface(IMessageStream<byte[]> byteStream, object discoverer)
            : base(new OPMByteStreamAdapter(byteStream), new InputStreamAdapter(), new PowerChekMessageProcessor())
        {
            _byteStream = byteStream;
            _discoverer = discoverer;

            // Only streams that implement INotifyPropertyChanged can raise ModeChanged, and only
            // their "ConnectionType" changes do so.
            var notify = byteStream as System.ComponentModel.INotifyPropertyChanged;
            if (notify != null)
            {
                notify.PropertyChanged += delegate(object o, System.ComponentModel.PropertyChangedEventArgs e)
                {
                    if (e.PropertyName == "ConnectionType")
                        if (ModeChanged != null)
                            ModeChanged(this, EventArgs.Empty);
                };
            }
            _modelInfo = "BT/USB-PowerChek";
        }

        /// <summary>
        /// After the base reconnect, the raw stream is taken from the new adapter so Mode and
        /// Disconnect use it. Streams that are not MessageStreamAdapter leave the old stream in
        /// place.
        /// </summary>
        protected override void OnReconnected(IDeviceIOStream disconnectedStream, IDeviceIOStream connectedStream)
        {
            base.OnReconnected(disconnectedStream, connectedStream);
            MessageStreamAdapter adapter = connectedStream as MessageStreamAdapter;
            if (adapter != null)
                _byteStream = adapter.InnerStream;
        }

        #region IOPMDeviceInterface Implementation
        /// <summary>
        /// USB wins whenever its flag is set. For example, a connection type with both the USB flag
        /// and another flag reports USB, and any type without that flag is returned unchanged.
        /// </summary>
        public ConnectionType Mode
        {
            get
            {
                return _byteStream.ConnectionType.HasFlag(ConnectionType.USB) ? ConnectionType.USB : _byteStream.ConnectionType;
            }
        }

        /// <summary>
        /// These capability answers are fixed for this interface.
        /// </summary>
        public bool PerformUnlock
        {
            get { return true; }
        }

        public bool IsORCA
        {
            get { return false; }
        }

        public string SerialNumber { get; set; }

        public bool IsOLP87
        {
            get { return false; }
        }

        /// <summary>
        /// The explicit interface events and Reconnect forward to the matching members inherited
        /// from DefaultDeviceInterface.
        /// </summary>
        event EventHandler IOPMDeviceInterface.Reconnected
        {
            add
            {
                this.Reconnected += value;
            }
            remove
            {
                this.Reconnected -= value;
            }
        }

        event EventHandler<ExceptionEventArgs> IOPMDeviceInterface.InputProcException
        {
            add
            {
                this.InputProcException += value;
            }
            remove
            {
                this.InputProcException -= value;
            }
        }

        event EventHandler<ExceptionEventArgs> IOPMDeviceInterface.OutputProcException
        {
            add
            {
                this.OutputProcException += value;
            }
            remove
            {
                this.OutputProcException -= value;
            }
        }

        void IOPMDeviceInterface.Reconnect(IDeviceIOStream ioStream)
        {
            this.Reconnect(ioStream);
        }
        #endregion

        /// <summary>
        /// Closes the base I/O stream before the base class disposes its own state.
        /// </summary>
        public override void Dispose()
        {
            _ioStream.Close();
            base.Dispose();
        }

        /// <summary>
        /// Disposes the raw byte stream only after the base disconnect has finished.
        /// </summary>
        public override void Disconnect()
        {
            base.Disconnect();
            if (_byteStream != null)
                _byteStream.Dispose();
        }
    }

    /// <summary>
    /// Concurrent echoes with identical bytes share one wait handle, so a single reply releases all
    /// of them.
    /// </summary>
    public class PowerChekEchoCommand : DeviceCommand<byte[]>, IInputMessageHandler
    {
        private IDictionary<string, EventWaitHandle> _waitHandles = new Dictionary<string, EventWaitHandle>();
        private object _lock = new object();

        public PowerChekEchoCommand(ISendInterfaceMessage msgSender)
            : base("Echo", msgSender)
        {
        }

        public PowerChekEchoCommand(ISendInterfaceMessage msgSender, EventWaitHandle cancelWaitHandle)
            : base("Echo", msgSender, cancelWaitHandle)
        {
        }

        /// <summary>
        /// A timeout of -1 makes WaitOne wait without limit, and the result is not returned.
        /// </summary>
        public void Execute(byte[] echo)
        {
            Execute(echo, -1);
        }

        /// <summary>
        /// The wait handle is registered before sending, so a reply that arrives before WaitOne
        /// starts is not lost. The result is true only if the matching reply arrived within
        /// timeoutMS.
        /// </summary>
        public bool Execute(byte[] echo, int timeoutMS)
        {
            EventWaitHandle waitHandle = null;
            lock (_lock)
            {
                string key = Convert.ToBase64String(echo);
                waitHandle = _waitHandles.Get(key);
                if (waitHandle == null)
                {
                    waitHandle = new ManualResetEvent(false);
                    _waitHandles[key] = waitHandle;
                }
            }

            base.Execute(echo);
            return waitHandle.WaitOne(timeoutMS);
        }

        /// <summary>
        /// Messages whose Data is not a byte array are ignored, as are replies with no waiting
        /// handle. The entry is removed under the lock, and the handle is set outside it.
        /// </summary>
        protected override void LastChanceHandler(ref InterfaceMessage msg)
        {
            if (msg == null || msg.Data == null || !(msg.Data is byte[]))
                return;
            string key = Convert.ToBase64String((byte[])(msg.Data));
            EventWaitHandle waitHandle = null;
            lock (_lock)
            {
                waitHandle = _waitHandles.Get(key);
                _waitHandles.Remove(key);
            }

            if (waitHandle != null)
                waitHandle.Set();
        }
    }
}
