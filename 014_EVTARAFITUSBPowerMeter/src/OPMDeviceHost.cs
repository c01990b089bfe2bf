/*
 * Wraps an OPM device interface as a host whose typed properties, functions, commands and events
 * each bind a message name to that interface. The constructor creates and registers these members,
 * connects, reads the serial number and, if that succeeds, tries the challenge-response unlock.
 * Live readings arrive through the readings property's MessageReceived handler, which may subtract
 * a per-wavelength reference and tag pass or fail against a stored low limit before raising
 * ReadingReceived. The _storedWavelengths dictionary is shared state: GetStoredWavelengths loads
 * it from the device, and the add, delete, reference and update methods edit it so that later
 * readings use it. Most getters block on the interface with a timeout (milliseconds or
 * WaitTimeOut.Default) and report success as a bool.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Devices;
using DateTime = System.DateTime;
using EventArgs = System.EventArgs;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// _bootDevice and _AdHocCommand are the only members the constructor builds without a
    /// RegisterMember or RegisterInputHandler call; they are used only through Execute.
    /// </summary>
    public class OPMDeviceHost : DeviceHostBase, IDiscoverable
    {

        /// <summary>
        /// Internal, and passed into the readings property and the stored-reading function at
        /// construction, so those members receive the same device type instance.
        /// </summary>
        internal DeviceTypeProperty _deviceTypeProp;
        private ReadOnlyDeviceProperty<System.Version> _firmwareVersionProp;
        private ReadOnlyDeviceProperty<byte[]> _serialNumberProp;
        /// <summary>
        /// Unlock pair: this function fetches a challenge and _unlockFunc sends the computed
        /// response. Both are registered with RegisterInputHandler rather than RegisterMember.
        /// </summary>
        private DeviceFunction<byte[]> _unlockChallengeFunc;
        private DeviceFunction<bool, byte[]> _unlockFunc;
        private DeviceProperty<int> _wavelengthProp;
        private DeviceProperty<double> _thresholdValueProp;
        private ReadingValuesProperty _readingValueProp;
        private DeviceProperty<bool> _autoWavelengthMode;
        private DeviceProperty<bool> _permPowerMode;
        /// <summary>
        /// Backing property for the _storedWavelengths cache; each read through it replaces the
        /// whole cached dictionary.
        /// </summary>
        private DeviceProperty<IDictionary<int, StoredWavelength>> _storedWavelengthsProp;
        private DeviceFunction<bool, int> _addStoredWavelength;
        private DeviceFunction<bool, int> _delStoredWavelength;
        private DeviceEvent<bool> _buttonPress;
        private DeviceEvent<bool> _buttonRelease;
        private DeviceEvent<byte[]> _calMessageReceived;

        /// <summary>
        /// Protected, together with _requestStoredValue, so subclasses can reach the stored-value
        /// count and the per-index fetch directly.
        /// </summary>
        protected DeviceProperty<int> _storedValueCount;
        private DeviceFunction<bool> _clearStoredValues;
        protected DeviceFunction<IReadingValues, byte> _requestStoredValue;

        private DeviceProperty<bool> _isRefModeProp;
        private DeviceFunction<bool> _setReference;
        private DeviceCommand<string> _updateWavelengthParameter;

        /// <summary>
        /// Backing field for IsUnlocked. Set by TryUnlock and reset to false on reconnect.
        /// </summary>
        protected bool _isUnlocked;

        private DeviceCommand _bootDevice;
        /// <summary>
        /// Local cache keyed by wavelength. It stays null until GetStoredWavelengths,
        /// AddStoredWavelength or DelStoredWavelength loads it. While it is null, readings get no
        /// reference subtraction or limit tags, and SetRefMode and SetReference leave it untouched.
        /// </summary>
        protected IDictionary<int, StoredWavelength> _storedWavelengths = null;

        private DeviceFunction<bool, string> _EchoUpdateWavelengthComplete;

        private DeviceCommand<string> _AdHocCommand;
        private DeviceFunction<ResistorCalibrationInfo, ResistorCalibrationInfo> _CalibrateResistor;
        private DeviceFunction<UpperResistorCalibrationInfo, UpperResistorCalibrationInfo> _CalibrateUpperResistor;
        private DeviceFunction<WavelengthCalibrationInfo,WavelengthCalibrationInfo> _CalibrateWavelength;
        private ReadOnlyDeviceProperty<CalibrationValues> _CalibrationValues;
        protected DeviceFunction<string> _SendWaveCalComplete;
        protected DeviceFunction<string> _SendUpperCalComplete;
        private DeviceProperty<int> _DevicePowerLevel;

        /// <summary>
        /// Taken from the interface after Connect. A value of "HID" is replaced lazily by the
        /// ModelInfo getter.
        /// </summary>
        private string _modelInfo;
        /// <summary>
        /// Used only to rethrow message-processing exceptions on the marshaller's thread.
        /// </summary>
        private IThreadMarshaller _threadMarshaller;

        /// <summary>
        /// Backing field for IsInRefMode; it decides whether live readings are offset by the stored
        /// reference.
        /// </summary>
        private bool _isInRefMode = false;

        protected static readonly ILogger Logger = LoggingService.GetLogger("OPMDeviceHost");

        /// <summary>
        /// Order matters here. GetSerialNumber runs before TryUnlock because, for non-ORCA/OLP87
        /// interfaces, it seeds ChallengeResponse with the serial that BuildResponse later uses to
        /// answer the unlock challenge.
        /// </summary>
        public OPMDeviceHost(IOPMDeviceInterface deviceInterface)
            : base(deviceInterface)
        {
            // Obtained before the exception handlers are attached, because those handlers need it
            // to rethrow.
            _threadMarshaller = ThreadMarshallerService.GetThreadMarshaller();
            deviceInterface.InputProcException += deviceInterface_MessageProcException;
            deviceInterface.OutputProcException += deviceInterface_MessageProcException;

            // Initialize the object
            // ---------------------

            // DeviceType
            _deviceTypeProp = new DeviceTypeProperty(deviceInterface.IsORCA ? DeviceType.ORCA : DeviceType.MP_60, _deviceInterface);
            // The initial type comes only from the interface's IsORCA flag: ORCA, otherwise MP_60.
            // For non-ORCA devices RequestDeviceType or GetDeviceType can later fetch the real
            // type.
            RegisterMember(_deviceTypeProp);

            // FirmwareVersion
            _firmwareVersionProp = new ReadOnlyDeviceProperty<Version>("FirmwareVersion", "FirmwareVersion", _deviceInterface);
            RegisterMember(_firmwareVersionProp);

            //SerialNumber
            _serialNumberProp = new ReadOnlyDeviceProperty<byte[]>("SerialNumber", "SerialNumber", _deviceInterface);
            RegisterMember(_serialNumberProp);

            // Unlock
            _unlockChallengeFunc = new DeviceFunction<byte[]>("UnlockChallenge", _deviceInterface);
            RegisterInputHandler(_unlockChallengeFunc);
            _unlockFunc = new DeviceFunction<bool, byte[]>("Unlock", _deviceInterface);
            RegisterInputHandler(_unlockFunc);

            // Device Control
            _readingValueProp = new ReadingValuesProperty(_deviceTypeProp, _deviceInterface);
            _readingValueProp.MessageReceived += readingValueProp_MessageReceived;
            RegisterMember(_readingValueProp);

            // The wavelength, auto-wavelength and ref-mode properties are built over the readings
            // property rather than from a message name alone.
            _wavelengthProp = new WavelengthProperty(_readingValueProp, _deviceInterface);
            RegisterMember(_wavelengthProp);

            _autoWavelengthMode = new AutoWavelengthModeProperty(_readingValueProp, _deviceInterface);
            RegisterMember(_autoWavelengthMode);

            _thresholdValueProp = new DeviceProperty<double>("Threshold", "Threshold", _deviceInterface);
            RegisterMember(_thresholdValueProp);

            _permPowerMode = new DeviceProperty<bool>("PermPowerMode", "SetPermMode", _deviceInterface);
            RegisterMember(_permPowerMode);

            _storedWavelengthsProp = new DeviceProperty<IDictionary<int, StoredWavelength>>("StoredWavelengths", "StoredWavelengths", _deviceInterface);
            RegisterMember(_storedWavelengthsProp);

            _addStoredWavelength = new DeviceFunction<bool, int>("AddStoredWavelength", _deviceInterface);
            RegisterMember(_addStoredWavelength);

            _delStoredWavelength = new DeviceFunction<bool, int>("DelStoredWavelength", _deviceInterface);
            RegisterMember(_delStoredWavelength);

            _storedValueCount = new DeviceProperty<int>("StoredValueCount", "StoredValueCount", _deviceInterface);
            RegisterMember(_storedValueCount);

            _clearStoredValues = new DeviceFunction<bool>("ClearStoredValues", _deviceInterface);
            RegisterMember(_clearStoredValues);

            _requestStoredValue = new StoredReadingFunction(_deviceTypeProp, _deviceInterface);
            RegisterMember(_requestStoredValue);

            _isRefModeProp = new RefModeProperty(_readingValueProp, _deviceInterface);
            RegisterMember(_isRefModeProp);
            // Keeps IsInRefMode in step with the device's ref-mode property whenever its value
            // changes.
            _isRefModeProp.PropertyChanged += isRefMode_PropertyChanged;

            _setReference = new DeviceFunction<bool>("SetReference", _deviceInterface);
            RegisterMember(_setReference);

            _updateWavelengthParameter = new DeviceCommand<string>("UpdateWavelengthParameter", _deviceInterface);
            RegisterMember(_updateWavelengthParameter);

            _EchoUpdateWavelengthComplete = new DeviceFunction<bool, string>("EchoUpdateWavelengthComplete", _deviceInterface);
            RegisterMember(_EchoUpdateWavelengthComplete);

            // The message names differ from the field names. For example, _CalibrateResistor is
            // bound to "SendCalCommand" and _CalibrateWavelength to "SendWaveCalCommand".
            _CalibrateResistor = new DeviceFunction<ResistorCalibrationInfo, ResistorCalibrationInfo>("SendCalCommand", _deviceInterface);
            RegisterMember(_CalibrateResistor);

            _CalibrateUpperResistor = new DeviceFunction<UpperResistorCalibrationInfo, UpperResistorCalibrationInfo>("SendUpperCalCommand", _deviceInterface);
            RegisterMember(_CalibrateUpperResistor);

            _CalibrateWavelength = new DeviceFunction<WavelengthCalibrationInfo, WavelengthCalibrationInfo>("SendWaveCalCommand", _deviceInterface);
            RegisterMember(_CalibrateWavelength);

            _SendWaveCalComplete = new DeviceFunction<string>("SendWaveCalComplete", _deviceInterface);
            RegisterMember(_SendWaveCalComplete);

            _SendUpperCalComplete = new DeviceFunction<string>("SendUpperCalComplete", _deviceInterface);
            RegisterMember(_SendUpperCalComplete);

            _CalibrationValues = new ReadOnlyDeviceProperty<CalibrationValues>("CalibrationValues", "CalibrationValues", _deviceInterface);
            RegisterMember(_CalibrationValues);

            _DevicePowerLevel = new DeviceProperty<int>("DevicePowerLevel", "DevicePowerLevel", _deviceInterface);
            RegisterMember(_DevicePowerLevel);

            // Created for sending only; it is never registered.
            _bootDevice = new DeviceCommand("BootDevice", _deviceInterface);
            _AdHocCommand = new DeviceCommand<string>("AdHocCommand", _deviceInterface);

            // Device event
            _buttonPress = new DeviceEvent<bool>("ButtonPress");
            _buttonRelease = new DeviceEvent<bool>("ButtonRelease");

            // Raw calibration bytes from the device are forwarded unchanged to
            // CalibrationReceived.
            _calMessageReceived = new DeviceEvent<byte[]>("CalMessageReceived");
            RegisterMember(_calMessageReceived);

            RegisterMember(_buttonPress);
            RegisterMember(_buttonRelease);

            // Each event is translated into the host's public events. The bool payload of the
            // button events is not passed on.
            _buttonRelease.MessageReceived += buttonRelease_MessageReceived;
            _buttonPress.MessageReceived += buttonPress_MessageReceived;
            _calMessageReceived.MessageReceived += calMessageReceived_MessageReceived;

            // Connect
            // -------
            _deviceInterface.Connect();

            // Read after Connect, since the interface may only know its model once connected.
            _modelInfo = deviceInterface.ModelInfo;
            // A reconnect re-requests firmware and marks the host locked again.
            deviceInterface.Reconnected += new System.EventHandler(deviceInterface_Reconnected);

            byte[] sn;
            // If the serial read fails, no unlock is tried and IsUnlocked stays false.
            if (GetSerialNumber(out sn))
            {
                TryUnlock();
            }
        }

        /// <summary>
        /// Drops "SerialNumber" and "UnlockChallenge" messages whose Data is not a byte array, such
        /// as a null or string payload, so the byte[]-typed members never see them. Every other
        /// message goes to the base routing.
        /// </summary>
        protected override void OnInputMessage(InterfaceMessage msg)
        {
            if (msg.MessageType is string && ((string)msg.MessageType == "SerialNumber" || (string)msg.MessageType == "UnlockChallenge") && !(msg.Data is byte[]))
                return;

            base.OnInputMessage(msg);
        }

        /// <summary>
        /// Acts only on an exception no other handler has claimed. It sets Handled, then queues a
        /// closure that throws MessageProcThreadException wrapping the original. The failure
        /// therefore surfaces on the marshaller's thread instead of the interface's processing
        /// thread.
        /// </summary>
        private void deviceInterface_MessageProcException(object sender, ExceptionEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;
                _threadMarshaller.InvokeAsync(new Action(() =>
                                                  {
                                                      throw new MessageProcThreadException(e.Exception);
                                                  }));
            }
        }

        /// <summary>
        /// On reconnect the firmware version is requested with a 1000 ms wait, and its result is
        /// ignored. IsUnlocked is cleared and the firmware updater is notified. TryUnlock is not
        /// called here.
        /// </summary>
        private void deviceInterface_Reconnected(object sender, System.EventArgs e)
        {
            Logger.Debug("Device interface reconnected.");
            Version version;
            _firmwareVersionProp.GetValue(1000, out version);  // Will request FW version to make it available immediately (needed on Android).
            IsUnlocked = false;
            OPMFirmwareUpdater.OnDevIntReconnected();
        }

        /// <summary>
        /// Mirrors the device-reported ref-mode into IsInRefMode, which raises a change
        /// notification only when the value differs.
        /// </summary>
        void isRefMode_PropertyChanged(object sender, Devices.PropertyChangedEventArgs<bool> args)
        {
            IsInRefMode = args.NewValue;
        }

        /// <summary>
        /// Null-checked raise so a host with no subscribers just logs.
        /// </summary>
        void calMessageReceived_MessageReceived(byte[] obj)
        {
            Logger.Debug("Calibration Message Received");
            if (CalibrationReceived != null)
                CalibrationReceived(this, new DotNetCommons.EventArgs<byte[]>(obj));
        }

        void buttonPress_MessageReceived(bool obj)
        {
            Logger.Debug("Button Pressed");
            if (ButtonPressed != null)
                ButtonPressed(this, new System.EventArgs());
        }

        void buttonRelease_MessageReceived(bool obj)
        {
            Logger.Debug("Button Released");
            if (ButtonReleased != null)
                ButtonReleased(this, new System.EventArgs());
        }

        /// <summary>
        /// Pipeline for each live reading: the subclass hook may replace or veto it. For MP_60,
        /// MP_80 and ORCA in ref mode, the reading is rebuilt with the reference subtracted. Other
        /// device types instead adopt the reading's own IsRefMode flag. Then cached limit data is
        /// attached and ReadingReceived fires.
        /// </summary>
        void readingValueProp_MessageReceived(IReadingValues reading)
        {
            // A false return from the hook drops the reading, so no event is raised.
            if (!OnReadingValuesReceived(ref reading))
                return;

            // Any other type, for example OLP87, takes the else branch and has no host-side
            // offset.
            if ((DeviceType == DeviceType.MP_60) || (DeviceType == DeviceType.MP_80) || (DeviceType == DeviceType.ORCA))
            {
                // modify the reading value when we are in reference mode
                if (IsInRefMode)
                {
                    // Narrowed to short, then widened back to int for the int-keyed dictionary
                    // lookup.
                    short wavelength = (short)(reading.Wavelength);

                    if (_storedWavelengths != null && _storedWavelengths.ContainsKey(wavelength))
                    {
                        // create a new ReadingValues
                        var modifiedValue = new ReadingValues();
                        // Defaults to the cached reference, but a "Reference" value carried in the
                        // reading's AuxInfo wins. Example: a reading of -12.5 with a cached
                        // reference of -3.0 becomes -9.5.
                        double refVal = _storedWavelengths[wavelength].Reference;

                        if (reading.AuxInfo.HasProperty("Reference"))
                        {
                            refVal = reading.AuxInfo.GetDouble("Reference");
                        }

                        modifiedValue.Reading = reading.Reading - refVal;
                        modifiedValue.IsAutoWavelength = reading.IsAutoWavelength;
                        modifiedValue.Frequency = reading.Frequency;
                        modifiedValue.IsRefMode = IsInRefMode;
                        modifiedValue.IsThresholdExceeded = reading.IsThresholdExceeded;
                        modifiedValue.ReadingType = reading.ReadingType;
                        modifiedValue.ResistorValue = reading.ResistorValue;
                        modifiedValue.Temperature = reading.Temperature;
                        modifiedValue.Wavelength = reading.Wavelength;

                        // copy values AuxInfo - this is needed because AuxInfo contains the ResistorXXX value:
                        if (modifiedValue.AuxInfo is PropertyBag)
                            ((PropertyBag)(modifiedValue.AuxInfo)).CopyFrom(reading.AuxInfo);

                        // use the new offset-adjusted reading value
                        reading = modifiedValue;
                    }

                }
            }
            else
            {
                // in single power mode, there could be a discrepancy with what OPM State Machine reports and what the 
                // reading values actually are......  This code sets OPM State Machine in it's correct state
                IsInRefMode = reading.IsRefMode;
            }

            // Limit tagging applies to every device type, but only when the cache holds the
            // reading's wavelength.
            if (_storedWavelengths != null && _storedWavelengths.ContainsKey(reading.Wavelength))
            {
                var storedWave = _storedWavelengths[reading.Wavelength];

                // A NaN low limit means "no limit": no "Passes" entry is written, but LowLimit and
                // Reference are still attached.
                if (!Double.IsNaN(storedWave.LowLimit))
                {
                    bool passes;

                    if (IsInRefMode)
                    {
                        // In ref mode the reading is relative, so the reference is added back
                        // before comparing with the absolute limit. Example: -9.5 + (-3.0) = -12.5
                        // against a LowLimit of -20 gives passes = true.
                        passes = (reading.Reading + storedWave.Reference) >= storedWave.LowLimit;
                    }
                    else
                    {
                        passes = reading.Reading >= storedWave.LowLimit;
                    }

                    reading.AuxInfo.Set("Passes", passes);
                }
                reading.AuxInfo.Set("LowLimit", storedWave.LowLimit);
                // The cached reference is written only if the reading carries none, so a
                // device-supplied value is kept.
                if (!reading.AuxInfo.HasProperty("Reference"))
                    reading.AuxInfo.Set("Reference", storedWave.Reference);
            }

            RaiseReadingReceivedEvent(reading);
        }

        /// <summary>
        /// Protected so subclasses that build readings themselves can raise the same event.
        /// </summary>
        protected void RaiseReadingReceivedEvent(IReadingValues reading)
        {
            if (ReadingReceived != null)
                ReadingReceived(reading);
        }

        /// <summary>
        /// Subclass hook. It may replace the reading through the ref parameter, or return false to
        /// suppress it. The default accepts every reading unchanged.
        /// </summary>
        protected virtual bool OnReadingValuesReceived(ref IReadingValues readings)
        {
            return true;
        }

        #region IDiscoverable

        /// <summary>
        /// Identifies the physical connection for discovery, taken straight from the interface.
        /// </summary>
        public object ConnectionPathID
        {
            get { return _deviceInterface.ConnectionPathID; }
        }

        #endregion

        #region DeviceHostBase

        #region Connect

        public bool IsConnected
        {
            get { return _deviceInterface.IsConnected; }
        }

        #endregion

        #region DeviceType

        public DeviceType DeviceType
        {
            get { return _deviceTypeProp.Value; }
        }

        #region ModelInfo

        /// <summary>
        /// "HID" is a placeholder. Once GetDeviceType succeeds, the model becomes the enum name
        /// with underscores turned into hyphens, for example MP_60 becomes "MP-60", and is cached.
        /// On failure the getter returns "HID" and tries again next time.
        /// </summary>
        public string ModelInfo
        {
            get
            {
                if ((_modelInfo == "HID") && (GetDeviceType(WaitTimeOut.Default, out DeviceType deviceType)))
                {
                    _modelInfo = deviceType.ToString().Replace("_", "-");
                }
                return _modelInfo;
            }
        }

        #endregion

        /// <summary>
        /// For ORCA interfaces nothing is sent, because the constructor already set the type from
        /// IsORCA.
        /// </summary>
        public void RequestDeviceType()
        {
            // If ORCA, we already have device type
            if (!((IOPMDeviceInterface)_deviceInterface).IsORCA)
            {
                _deviceTypeProp.RequestValue();
            }
        }

        /// <summary>
        /// ORCA and OLP87 are answered from interface flags without talking to the device and
        /// always report true. Other devices block on the property for up to timeOut.
        /// </summary>
        public bool GetDeviceType(WaitTimeOut timeOut, out DeviceType dt)
        {
            // Ideally ORCA should supply it's DeviceType to OPM_Shared, then this override would not be needed.
            if (((IOPMDeviceInterface)_deviceInterface).IsORCA)
            {
                dt = DeviceType.ORCA;
                return true;    // We may need to return false if communication to device fails.
            }
            // Ideally OLP87 should supply it's DeviceType to OPM_Shared, then this override would not be needed.
            if (((IOPMDeviceInterface)_deviceInterface).IsOLP87)
            {
                dt = DeviceType.OLP87;
                return true;    // We may need to return false if communication to device fails.
            }
            return _deviceTypeProp.GetValue(timeOut, out dt);
        }

        #endregion

        #region FirmwareVersion

        /// <summary>
        /// Returns the last received value without waiting. RequestFirmwareVersion only sends the
        /// request, and GetFirmwareVersion sends it and waits.
        /// </summary>
        public System.Version FirmwareVersion
        {
            get { return _firmwareVersionProp.Value; }
        }

        public void RequestFirmwareVersion()
        {
            _firmwareVersionProp.RequestValue();
        }

        public bool GetFirmwareVersion(WaitTimeOut timeOut, out System.Version value)
        {
            return _firmwareVersionProp.GetValue(timeOut, out value);
        }

        #endregion

        #region SerialNumber

        /// <summary>
        /// For ORCA this returns the UTF-8 bytes of the serial string, which differs from
        /// GetSerialNumber, which parses that string as hex for ORCA.
        /// </summary>
        public byte[] SerialNumber
        {
            get
            {
                if (((IOPMDeviceInterface)_deviceInterface).IsORCA)
                {
                    return System.Text.Encoding.UTF8.GetBytes(((IOPMDeviceInterface)_deviceInterface).SerialNumber);
                }
                return _serialNumberProp.Value;
            }
        }

        /// <summary>
        /// ORCA and OLP87 take their serial from the interface string with any "0x" removed. ORCA
        /// parses it as a hex UInt32 and returns its four bytes in machine byte order, so "0x1A"
        /// gives {0x1A,0,0,0} on little-endian. OLP87 returns the ASCII bytes of the hex digits. A
        /// null string yields null bytes but still returns true, and ChallengeResponse is not
        /// seeded on this path.
        /// </summary>
        public bool GetSerialNumber(out byte[] bytes)
        {
            var oInterface = _deviceInterface as IOPMDeviceInterface;
            if (oInterface!=null)
            {
                if ((oInterface.IsORCA)||(oInterface.IsOLP87))
                {
                    if (oInterface.SerialNumber != null)
                    {
                        string hexDigits = oInterface.SerialNumber.Replace("0x", "");
                        if (oInterface.IsORCA)
                        {
                            UInt32 sn = UInt32.Parse(hexDigits, System.Globalization.NumberStyles.HexNumber);
                            bytes = BitConverter.GetBytes(sn);
                        }
                        else
                        {
                            bytes = System.Text.Encoding.ASCII.GetBytes(hexDigits);
                        }
                    }
                    else
                    {
                        bytes = null;
                    }
                    return true;
                }
            }

            // Other interfaces read the serial with a 1000 ms wait, and the result always seeds
            // ChallengeResponse. A 5-byte serial is copied into a 7-byte array whose last two
            // bytes are zero. Serials of 7 or more bytes are passed as they are, and a failed read
            // seeds a new 7-byte array and returns false.
            var b = _serialNumberProp.GetValue(1000, out bytes);
            if (b)
            {
                // setup the bytes to prevent issues when serial numbers provided
                // are < 7 bytes...
                if (bytes.Length < 7)
                {
                    var myBytes = new byte[7];
                    Array.Clear(myBytes, 0, myBytes.Length);
                    Array.Copy(bytes, myBytes, bytes.Length);
                    ChallengeResponse.SetSerialNo(myBytes);
                }
                else
                {
                    ChallengeResponse.SetSerialNo(bytes);
                }
            }
            else
            {
                ChallengeResponse.SetSerialNo(new byte[7]);
            }

            return b;
        }

        #endregion

        #region IsUnlocked

        /// <summary>
        /// Raises "IsUnlocked" only when the value actually changes.
        /// </summary>
        public bool IsUnlocked
        {
            get { return _isUnlocked; }
            set
            {
                if (_isUnlocked != value)
                {
                    _isUnlocked = value;
                    NotifyPropertyChanged("IsUnlocked");
                }
            }
        }

        /// <summary>
        /// Only Minnow and PowerChek interfaces go through challenge-response; every other
        /// interface reports true and leaves IsUnlocked unchanged. The challenge and the unlock
        /// each wait up to 1000 ms. A timeout at either step leaves unlocked false, which is then
        /// stored in IsUnlocked.
        /// </summary>
        public bool TryUnlock()
        {
            if ((_deviceInterface as MinnowDeviceInterface != null) || 
                (_deviceInterface as PowerChekDeviceInterface != null))
            {
                byte[] challenge = null;
                bool unlocked = false;

                if (_unlockChallengeFunc.ExecuteAndWait(1000, out challenge))
                {
                    challenge = ChallengeResponse.BuildResponse(challenge);
                    _unlockFunc.ExecuteAndWait(1000, out unlocked, challenge);
                }

                IsUnlocked = unlocked;
                return IsUnlocked;
            }
            
            return true;
        }

        #endregion

        #endregion

        #region OPMDeviceHost

        #region Wavelength

        /// <summary>
        /// The getter returns the last known value. The setter only sends a request, so reading
        /// Wavelength straight after setting it may still give the old value.
        /// </summary>
        public int Wavelength
        {
            get { return _wavelengthProp.Value; }
            set { _wavelengthProp.RequestSetValue(value); }
        }

        public bool GetWavelength(out int value)
        {
            return _wavelengthProp.GetValue(WaitTimeOut.Default, out value);
        }

        public bool AutoWavelengthMode
        {
            get { return _autoWavelengthMode.Value; }
            set 
            {
                _autoWavelengthMode.RequestSetValue(value);
            }
        }

        public bool GetAutoWavelengthMode (out bool val)
        {
            return _autoWavelengthMode.GetValue(WaitTimeOut.Default, out val);
        }

        /// <summary>
        /// Both overloads reload the cache from the device. The out value from GetValue replaces
        /// _storedWavelengths even when it reports failure, and on failure the returned list is
        /// empty rather than null.
        /// </summary>
        public bool GetStoredWavelengths(WaitTimeOut timeOut, out IList<int> wavelengths)
        {
            bool b = _storedWavelengthsProp.GetValue(timeOut, out _storedWavelengths);
            wavelengths = new List<int>();
            if (b)
            {
                foreach (var w in _storedWavelengths.Values)
                    wavelengths.Add(w.Wavelength);
            }
            return b;
        }

        public bool GetStoredWavelengths(WaitTimeOut timeOut, out IList<StoredWavelength> wavelengths)
        {
            bool b = _storedWavelengthsProp.GetValue(timeOut, out _storedWavelengths);
            wavelengths = new List<StoredWavelength>();
            if (b)
            {
                wavelengths.AddRange(_storedWavelengths.Values);
            }
            return b;
        }

        /// <summary>
        /// Loads the cache with a 2000 ms wait if it is empty. Success needs both the 2000 ms add
        /// call to complete and the device's returned flag to be true, because the out value is
        /// assigned before the right side of &amp;&amp; is read. A new default entry then
        /// overwrites any cached one for that wavelength.
        /// </summary>
        public bool AddStoredWavelength(int wavelength)
        {
            // We need to know which is the current (active) wavelength at the device, to ensure we leave that as active.
            bool b = true;
            if (_storedWavelengths == null)
            {
                b = _storedWavelengthsProp.GetValue(2000, out _storedWavelengths);
            }
            if (b && _storedWavelengths != null)
            {
                int currentWave = Wavelength;
                b = _addStoredWavelength.ExecuteAndWait(2000, out b, wavelength) && b;
                if (b && _storedWavelengths != null)
                {
                    Wavelength = currentWave;   // Put the device back to the active wavelength. 
                    _storedWavelengths[wavelength] = new StoredWavelength(wavelength);
                }
            }
            return b;
        }

        /// <summary>
        /// The local cache is edited whatever the device call returns. Example with keys 850, 1300,
        /// 1550 and active 1300: deleting 1300 selects the first key above it, 1550. Deleting 1550
        /// instead finds none (FirstOrDefault gives 0) and falls back to the first key, 850. Both
        /// lookups follow the dictionary's enumeration order. If no keys remain, Wavelength is not
        /// set.
        /// </summary>
        public bool DelStoredWavelength(int wavelength)
        {
            bool b = true;

            if (_storedWavelengths == null)
            {
                b = _storedWavelengthsProp.GetValue(2000, out _storedWavelengths);
            }

            if (b && _storedWavelengths != null)
            {
                int currentWave = Wavelength;
                _delStoredWavelength.ExecuteAndWait(2000, out b, wavelength);
                if (currentWave == wavelength)
                {
                    // The active wavelength was removed. Remove from list and select some other wavelength
                    // To be consistent with the OPM firmware and Android handling, pick the next/first wavelength that hasn't been removed.
                    int oldSelectedWave = currentWave; // from the previous context
                    _storedWavelengths.Remove(wavelength);
                    int newSelectedWave = _storedWavelengths.Keys.FirstOrDefault(e => e > oldSelectedWave);
                    if (newSelectedWave == 0 && _storedWavelengths.Count > 0)
                        newSelectedWave = _storedWavelengths.Keys.First();
                    if (_storedWavelengths.Count > 0)
                       Wavelength = _storedWavelengths[newSelectedWave].Wavelength;
                }
                else
                {
                    // The removed wavelength is not the active one.
                    // Restore the stored wavelength to the previously active wave
                    Wavelength = currentWave;
                    _storedWavelengths.Remove(wavelength);
                }
            }
            return b;
        }
        
        #endregion

        #region Threshold

        /// <summary>
        /// Fetches the threshold once if it has never been received. A failed fetch is ignored, and
        /// the property's current Value is returned either way.
        /// </summary>
        public virtual double Threshold
        {
            get
            {
                if (!_thresholdValueProp.ValueInitialized)
                {
                    double i;
                    _thresholdValueProp.GetValue(WaitTimeOut.Default, out i);
                }

                return _thresholdValueProp.Value;
            }
        }

        public virtual bool GetThreshold(out double value)
        {
            return _thresholdValueProp.GetValue(WaitTimeOut.Default, out value);
        }

        /// <summary>
        /// The success result of SetValue is discarded.
        /// </summary>
        public virtual void SetThreshold(double value)
        {
            _thresholdValueProp.SetValue(WaitTimeOut.Default, value);
        }

        #endregion

        #region Stored Values

        public virtual bool GetStoredValueCount(out int count)
        {
            return _storedValueCount.GetValue(1000, out count);
        }

        /// <summary>
        /// Fetches indices 0 to count-1 one at a time, waiting up to 500 ms each. The loop stops
        /// after three failures. It succeeds only if every index was returned, so a count of 5 with
        /// one timeout gives four values and false. Partial results stay in storedValues either
        /// way.
        /// </summary>
        public virtual bool GetStoredValues(out IList<IReadingValues> storedValues)
        {
            Logger.Debug("Getting stored values from device...");
            bool success = false;
            storedValues = new List<IReadingValues>();

            int count = 0;
            if (_storedValueCount.GetValue(1000, out count))
            {
                Logger.Debug("Stored value count: {0}", count);
                int failCount = 0;
                for (byte i = 0; i < count && failCount < 3; i++)
                {
                    IReadingValues value;
                    if (_requestStoredValue.ExecuteAndWait(500, out value, i))
                    {
                        storedValues.Add(value);
                    }
                    else
                    {
                        failCount++;
                        Logger.Warn("GetStoredValue timed out on index " + i);
                    }
                }
                success = storedValues.Count == count;
            }
            else
            {
                Logger.Warn("GetStoredValueCount timed out!");
            }
            return success;
        }

        /// <summary>
        /// The device's reply becomes the result. It is false if the call times out without
        /// assigning it.
        /// </summary>
        public bool ClearStoredValues()
        {
            bool success;
            _clearStoredValues.ExecuteAndWait(WaitTimeOut.Default, out success);
            return success;
        }
        #endregion

        #region Readings

        public IReadingValues ReadingValues
        {
            get { return _readingValueProp.Value; }
        }

        public virtual void RequestReadingValues()
        {
            _readingValueProp.RequestValue();
        }

        #endregion

        #region RefMode

        /// <summary>
        /// Written from three places: ref-mode property changes, the reading's own flag for
        /// non-MP/ORCA types, and SetRefMode. The setter is protected, so outside callers must go
        /// through SetRefMode.
        /// </summary>
        public bool IsInRefMode
        {
            get { return _isInRefMode; }
            protected set
            {
                if (_isInRefMode != value)
                {
                    _isInRefMode = value;
                    NotifyPropertyChanged("IsInRefMode");
                }
            }
        }

        /// <summary>
        /// For MP_60, MP_80, ORCA and OLP87 the mode changes only locally. If the cache lacks the
        /// current wavelength, an entry is created whose reference is the current reading, while an
        /// existing entry's reference is left alone. The result is true only when a reading and the
        /// cache are present. Other types send the mode to the device and return false.
        /// </summary>
        public virtual bool SetRefMode(bool on)
        {
            bool ok = false;
            switch (DeviceType)
            {
                case DeviceType.MP_60:
                case DeviceType.MP_80:
                case DeviceType.ORCA:
                case DeviceType.OLP87:
                    IsInRefMode = on;
                    if (_readingValueProp != null && _readingValueProp.Value != null && _storedWavelengths != null)
                    {
                        short waveLength = (short) (_readingValueProp.Value.Wavelength);
                        if (!_storedWavelengths.ContainsKey(waveLength))
                        {
                            _storedWavelengths[waveLength] = new StoredWavelength(waveLength);
                            _storedWavelengths[waveLength].Reference = _readingValueProp.Value.Reading;
                        }

                        ok = true;
                    }
                    break;

                default:
                    IsInRefMode = on;
                    _isRefModeProp.SetValue(WaitTimeOut.Default, on);
                    break;
            }
            return ok;
        }

        /// <summary>
        /// Only ORCA sends anything. It sends five "wavelength NAME value" lines formatted with two
        /// decimals, for example "1310 REFERENCE -3.20", then waits up to 1000 ms for the
        /// "WAVLENGTH_SAVE_COMPLETE" echo. Other types return false. The cache entry is replaced
        /// only if the wavelength is already cached; new wavelengths are not added.
        /// </summary>
        public virtual bool UpdateWavelengthInfo(StoredWavelength waveInfo)
        {
            bool ok = false;
            if (DeviceType == DeviceType.ORCA)
            {
                _updateWavelengthParameter.Execute(string.Format("{0} {1} {2:f2}", waveInfo.Wavelength, "REFERENCE", waveInfo.Reference));
                _updateWavelengthParameter.Execute(string.Format("{0} {1} {2:f2}", waveInfo.Wavelength, "LOW", waveInfo.LowLimit));
                _updateWavelengthParameter.Execute(string.Format("{0} {1} {2:f2}", waveInfo.Wavelength, "LOW_UNIT", waveInfo.LowLimitUnit));
                _updateWavelengthParameter.Execute(string.Format("{0} {1} {2:f2}", waveInfo.Wavelength, "HIGH", waveInfo.HighLimit));
                _updateWavelengthParameter.Execute(string.Format("{0} {1} {2:f2}", waveInfo.Wavelength, "WARNING", waveInfo.WarningLimit));
                _EchoUpdateWavelengthComplete.ExecuteAndWait(1000, out ok, "WAVLENGTH_SAVE_COMPLETE");
            }

            if (ok && _storedWavelengths.ContainsKey(waveInfo.Wavelength))
            {
                _storedWavelengths[waveInfo.Wavelength] = waveInfo;
            }

            return ok;
        }

        /// <summary>
        /// MP_60 and MP_80 set the cached reference to the current reading, overwriting any earlier
        /// one, and return whether a reading and the cache were present. ORCA does the same
        /// locally, also runs the device's SetReference, and always returns true. Every other type,
        /// including OLP87 (unlike in SetRefMode), only runs the device function and returns true.
        /// </summary>
        public bool SetReference()
        {
            bool b = false;
            switch (DeviceType)
            {
                case DeviceType.MP_60:
                case DeviceType.MP_80:
                case DeviceType.ORCA:
                    // Using reading offset method to set the reference:
                    if (_readingValueProp != null && _readingValueProp.Value != null && _storedWavelengths != null)
                    {
                        short waveLength = (short)_readingValueProp.Value.Wavelength;
                        if (!_storedWavelengths.ContainsKey(waveLength))
                            _storedWavelengths[waveLength] = new StoredWavelength(waveLength);
                        _storedWavelengths[waveLength].Reference = _readingValueProp.Value.Reading;
                        b = true;
                    }
                    
                    if(DeviceType != DeviceType.ORCA)   // For MP-60/80 we do not provide anything
                        break;
                    
                    // Note: For ORCA, we want it to set the reference offset internally (in the device)
                    //       so that reports of stored wavelengths also return the correct information!

                    // Set the reference value using the OPM Protocol function instead:
                    _setReference.Execute();
                    b = true;
                    break;
                default:
                    _setReference.Execute();
                    b = true;
                    break;
            }
            return b;
        }

        #endregion

        #region PermPowerMode

        /// <summary>
        /// Unlike Wavelength, the setter blocks until the device confirms or WaitTimeOut.Default
        /// elapses, and its result is discarded.
        /// </summary>
        public bool PermPowerMode
        {
            get { return _permPowerMode.Value; }
            set { _permPowerMode.SetValue(WaitTimeOut.Default, value); }
        }

        #endregion

        #region Calibration

        /// <summary>
        /// The resistor index must be 0 to 7. Otherwise the method returns false without sending,
        /// and calValue stays null.
        /// </summary>
        public bool SendCalibrationCommand(int resistor, double reading, out ResistorCalibrationInfo calValue)
        {
            bool cs = false;
            calValue = null;

            if (resistor >= 0 && resistor < 8)
            {
                var calInfo = new ResistorCalibrationInfo(resistor, reading);
                cs = _CalibrateResistor.ExecuteAndWait(2000, out calValue, calInfo);
            }

            return cs;
        }

        public bool SendCalibrationCommand(double reading, out UpperResistorCalibrationInfo calValue)
        {
            calValue = null;
            var calInfo = new UpperResistorCalibrationInfo(reading);
            return _CalibrateUpperResistor.ExecuteAndWait(2000, out calValue, calInfo);
        }

        /// <summary>
        /// This call gets a longer wait (4000 ms) than the resistor calibration calls (2000 ms).
        /// </summary>
        public bool SendCalibrationCommand(int wavelength, double reading, out WavelengthCalibrationInfo calValue)
        {
            calValue = null;
            var calInfo = new WavelengthCalibrationInfo(wavelength, reading);
            return _CalibrateWavelength.ExecuteAndWait(4000, out calValue, calInfo);
        }

        public bool CompleteWavelengthCalibration(out string result)
        {
            return _SendWaveCalComplete.ExecuteAndWait(2000, out result);
        }

        public bool CompleteUpperCalibration(out string result)
        {
            return _SendUpperCalComplete.ExecuteAndWait(2000, out result);
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Disposes only the underlying interface.
        /// </summary>
        public void Dispose()
        {
            _deviceInterface.Dispose();
        }

        public bool PerformUnlock
        {
            get { return ((IOPMDeviceInterface)_deviceInterface).PerformUnlock; }
        }

        /// <summary>
        /// The limit depends only on DeviceType: 100 for ORCA, 10 for every other type.
        /// </summary>
        public int MaxAllowableStoredWavelengths
        {
            get { return DeviceType == DeviceType.ORCA ? 100 : 10; }
        }

        public void BootDevice()
        {
            _bootDevice.Execute();
        }

        public void SendCommand(string command)
        {
            _AdHocCommand.Execute(command);
        }

        public bool GetCalibrationValues(out CalibrationValues values)
        {
            return _CalibrationValues.GetValue(5000, out values);
        }

        public bool GetDevicePowerLevel(out int level)
        {
            return _DevicePowerLevel.GetValue(WaitTimeOut.Default, out level);
        }

        public bool SetDevicePowerLevel(int level)
        {
            return _DevicePowerLevel.SetValue(WaitTimeOut.Default, level);
        }

        /// <summary>
        /// Reads byte 1 as a year offset from 2000, byte 2 as the month and byte 3 as the day. An
        /// out-of-range month such as 13, a day of 0, or a null or too-short array throws; that
        /// exception is caught and logged, and DateTime.MinValue is returned.
        /// </summary>
        public static DateTime GetDateTimeFromSerialNumber(byte[] serialNumber)
        {
            try
            {
                return new DateTime(serialNumber[1] + 2000, serialNumber[2], serialNumber[3]);
            }
            catch (Exception e)
            {
                Logger.Error("Unable to convert serial number to datetime", e);
                return DateTime.MinValue;
            }
        }

        #endregion

        /// <summary>
        /// Always returns version 0.0.0.0.
        /// </summary>
        public System.Version LatestFirmwareVersion
        {
            get { return new Version(0, 0, 0, 0); }
        }

        /// <summary>
        /// IDeviceInterface
        /// </summary>
        internal IDeviceInterface DeviceInterface
        {
            get { return _deviceInterface; }
        }

        #endregion

        /// <summary>
        /// Fixed list of ten wavelengths, wrapped in a ReadOnlyCollection so callers cannot change
        /// the shared static instance.
        /// </summary>
        public static readonly ReadOnlyCollection<int> DefaultWavelengths = new ReadOnlyCollection<int>(
            new List<int>(
                new int[] {780, 820, 850, 980, 1300, 1310, 1480, 1490, 1550, 1625} 
                )
        );

        /// <summary>
        /// Raised from readingValueProp_MessageReceived, or by subclasses through
        /// RaiseReadingReceivedEvent, after any reference offset and limit tags have been applied.
        /// </summary>
        public event Action<IReadingValues> ReadingReceived;

        public event EventHandler ButtonPressed;

        public event System.EventHandler ButtonReleased;

        /// <summary>
        /// Carries the raw calibration message bytes exactly as the device event delivered them.
        /// </summary>
        public event EventHandler<DotNetCommons.EventArgs<byte[]>> CalibrationReceived;
    }
}
