/*
 * Gives every SCF device host the members all SCF devices share and the requests built on them.
 * Device members are created in fields, each with a string message type equal to its name, and are
 * then registered by reflection. From then on, each arriving message of that type updates the
 * member, and a property's change is raised again by the host under the same name. Every member
 * that waits for a reply shares _abortAllWaitingHandle. Connect clears that handle, while
 * Disconnect and Dispose set it, so pending waits end when the link goes away. Unlock, upload and
 * firmware update chain several waited round trips and check each reply before taking the next
 * step.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Logging;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// Base of the SCF device hosts: the members every SCF device has (model, serial number, label, versions, USB speed),
    /// the unlock, ad hoc commands and echoes, uploads and the firmware update, and the handle that aborts every wait.
    /// </summary>
    public abstract class SCFDeviceHostBase : DeviceHostBase
    {
        public static readonly ILogger Logger = LoggingService.GetLogger(typeof(SCFDeviceHostBase));

        /// <summary>
        /// The wait passed to most single-reply queries; the unlock, camera-buffer and
        /// upload-request waits use DEFAULT_UNLOCK_TIMEOUT instead.
        /// </summary>
        protected const int DEFAULT_TIMEOUT = 2000;
        protected const int DEFAULT_UNLOCK_TIMEOUT = 5000;
        /// <summary>
        /// The wait for the upload payload reply and for the flash reply, which take much longer
        /// than a query.
        /// </summary>
        private const int FLASH_TIMEOUT = 120000;

        /// <summary>
        /// Set when the host disconnects or is disposed: every device member waiting for a reply gives up.
        /// </summary>
        protected readonly ManualResetEvent _abortAllWaitingHandle = new ManualResetEvent(false);

        protected readonly ReadOnlyDeviceProperty<string> _Model;
        protected readonly ReadOnlyDeviceProperty<string> _SerialNumber;
        protected readonly ReadOnlyDeviceProperty<Version> _FirmwareVersion;
        /// <summary>
        /// Has no cancel handle because it is only sent, never waited on; the same holds for
        /// _resetUSB and _reset.
        /// </summary>
        protected readonly DeviceCommand<string> _AdHocCommand;
        protected readonly EchoCommand _echoCommand;
        protected readonly SCFStringMsgSynchronizer _stringMsgSynchronizer;

        private readonly ReadOnlyDeviceProperty<string> _label;
        private readonly ReadOnlyDeviceProperty<string> _hardwareAssembly;
        private readonly ReadOnlyDeviceProperty<string> _hardwareVersion;
        private readonly ReadOnlyDeviceProperty<USBSpeed> _speed;
        private readonly ReadOnlyDeviceProperty<bool> _unlockState;
        private readonly DeviceFunction<int> _unlockChallenge;
        private readonly DeviceFunction<bool, uint> _unlockResponse;
        private readonly DeviceCommand<string> _resetUSB;
        private readonly DeviceCommand _reset;
        private readonly DeviceFunction<UploadInfo, UploadRequestInfo> _uploadRequest;
        private readonly DeviceFunction<UploadInfo, byte[]> _uploadPayload;
        private readonly DeviceFunction<UploadInfo> _flashFirmware;
        private readonly DeviceFunction<SmartFiberFile> _cameraBuffer;

        protected SCFDeviceHostBase(IDeviceInterface deviceInterface) : base(deviceInterface)
        {
            // The first argument is the name the host raises PropertyChanged under; the second is
            // the message type used for routing.
            _Model = new ReadOnlyDeviceProperty<string>("Model", "Model", _deviceInterface, _abortAllWaitingHandle);
            _SerialNumber = new ReadOnlyDeviceProperty<string>("SerialNumber", "SerialNumber", _deviceInterface, _abortAllWaitingHandle);
            _FirmwareVersion = new ReadOnlyDeviceProperty<Version>("FirmwareVersion", "FirmwareVersion", _deviceInterface, _abortAllWaitingHandle);
            _label = new ReadOnlyDeviceProperty<string>("Label", "Label", _deviceInterface, _abortAllWaitingHandle);
            _hardwareAssembly = new ReadOnlyDeviceProperty<string>("HardwareAssembly", "HardwareAssembly", _deviceInterface, _abortAllWaitingHandle);
            _hardwareVersion = new ReadOnlyDeviceProperty<string>("HardwareVersion", "HardwareVersion", _deviceInterface, _abortAllWaitingHandle);
            _speed = new ReadOnlyDeviceProperty<USBSpeed>("Speed", "Speed", _deviceInterface, _abortAllWaitingHandle);
            _unlockState = new ReadOnlyDeviceProperty<bool>("UnlockState", "UnlockState", _deviceInterface, _abortAllWaitingHandle);
            _unlockChallenge = new DeviceFunction<int>("UnlockChallenge", _deviceInterface, _abortAllWaitingHandle);
            _unlockResponse = new DeviceFunction<bool, uint>("UnlockResponse", _deviceInterface, _abortAllWaitingHandle);
            _AdHocCommand = new DeviceCommand<string>("AdHocCommand", _deviceInterface);
            _echoCommand = new EchoCommand(_deviceInterface, _abortAllWaitingHandle);
            _resetUSB = new DeviceCommand<string>("ResetUSB", _deviceInterface);
            _reset = new DeviceCommand("Reset", _deviceInterface);
            _uploadRequest = new DeviceFunction<UploadInfo, UploadRequestInfo>("UploadRequest", _deviceInterface, _abortAllWaitingHandle);
            _uploadPayload = new DeviceFunction<UploadInfo, byte[]>("UploadPayload", _deviceInterface, _abortAllWaitingHandle);
            _flashFirmware = new DeviceFunction<UploadInfo>("FlashFirmware", _deviceInterface, _abortAllWaitingHandle);
            _cameraBuffer = new DeviceFunction<SmartFiberFile>("SaveCameraBuffer", _deviceInterface, _abortAllWaitingHandle);

            // Runs after every member field is assigned, because a field still null is skipped and
            // would never receive messages. DeclaredOnly means a derived host must call this again
            // with its own type.
            RegisterAllMembers(typeof(SCFDeviceHostBase));

            // Without an SCF interface, _stringMsgSynchronizer stays null.
            var sdi = deviceInterface as SCFDeviceInterfaceBase;
            if (sdi != null)
            {
                _stringMsgSynchronizer = sdi.StringMsgSynchronizer;
            }
        }

        public event EventHandler Disposed;

        public bool IsConnected
        {
            get { return _deviceInterface.IsConnected; }
        }

        public object ConnectionPathID
        {
            get { return _deviceInterface.ConnectionPathID; }
        }

        public ConnectionType ConnectionType
        {
            get
            {
                var sdi = _deviceInterface as SCFDeviceInterfaceBase;
                // Any interface that is not an SCF interface reports ConnectionType.None.
                return sdi == null ? ConnectionType.None : sdi.ConnectionType;
            }
        }

        /// <summary>
        /// True when the device did not answer while its stream was set up (or is being reset).
        /// </summary>
        public bool IsNotResponding
        {
            get
            {
                var bms = MsgStream;
                // Without a binary message stream, this reads false and the setter does nothing.
                return bms != null && bms.IsNotResponding;
            }
            set
            {
                var bms = MsgStream;
                if (bms != null)
                    bms.IsNotResponding = value;
            }
        }

        public bool IsUnlocked { get; private set; }

        public bool ResettingUSB { get; private set; }

        public string Model
        {
            // Like Label and FirmwareVersion, this returns the cached value once one has arrived,
            // and otherwise asks the device; see GetOrNull.
            get { return GetOrNull(_Model); }
        }

        public string SerialNumber
        {
            get { return GetOrNull(_SerialNumber); }
        }

        public string Label
        {
            get { return GetOrNull(_label); }
        }

        public Version FirmwareVersion
        {
            get { return GetOrNull(_FirmwareVersion); }
        }

        public void Connect()
        {
            // The handle is manual-reset and stays set after a Disconnect, so it must be cleared
            // first, or waits started after reconnecting would end at once.
            _abortAllWaitingHandle.Reset();
            _deviceInterface.Connect();
        }

        public void Disconnect()
        {
            // Set before the interface is torn down, so members blocked in SendAndWait are
            // released instead of running out their time.
            _abortAllWaitingHandle.Set();
            _deviceInterface.Disconnect();
        }

        public bool GetModel(out string model)
        {
            return _Model.GetValue(DEFAULT_TIMEOUT, out model);
        }

        public bool GetSerialNumber(out string serialNumber)
        {
            return _SerialNumber.GetValue(DEFAULT_TIMEOUT, out serialNumber);
        }

        public bool GetVersion(out Version version)
        {
            return _FirmwareVersion.GetValue(DEFAULT_TIMEOUT, out version);
        }

        public bool GetLabel(out string label, int timeout)
        {
            return _label.GetValue(timeout, out label);
        }

        public bool GetSpeed(out USBSpeed speed)
        {
            return _speed.GetValue(DEFAULT_TIMEOUT, out speed);
        }

        public string GetHardwareAssembly()
        {
            return GetOrNull(_hardwareAssembly);
        }

        public string GetHardwareVersion()
        {
            return GetOrNull(_hardwareVersion);
        }

        public bool GetCameraBuffer(ref SmartFiberFile image)
        {
            return _cameraBuffer.ExecuteAndWait(DEFAULT_UNLOCK_TIMEOUT, out image);
        }

        /// <summary>
        /// Sends a command line to the device as it is.
        /// </summary>
        public void SendCommand(string command)
        {
            _AdHocCommand.Execute(command);
        }

        /// <summary>
        /// Restarts the device's USB at the given speed (FS or HS); the device drops off the bus meanwhile.
        /// </summary>
        public void ResetUSB(string speed)
        {
            // Set before the command goes out, so that observers already see it while the device
            // drops off the bus.
            ResettingUSB = true;
            _resetUSB.Execute(speed);
        }

        public virtual void Reset()
        {
            _reset.Execute();
        }

        public void ShowDiagnostics(bool show)
        {
            var bms = MsgStream;
            if (bms != null)
            {
                bms.ShowDiagWindow(show);
            }
        }

        /// <summary>
        /// Unlocks the device's commands: asks its lock state and, while locked, answers its challenge
        /// as <see cref="SCFGenericDevice2"/> computes the response from the challenge and the serial number.
        /// </summary>
        public bool TryUnlock()
        {
            bool unlocked;
            // A failed or timed-out state query counts as locked.
            if (!_unlockState.GetValue(DEFAULT_UNLOCK_TIMEOUT, out unlocked))
            {
                unlocked = false;
            }

            int challenge;
            string serialNumber;
            // The condition runs in order, and each step only when the previous one succeeded. A
            // challenge of 0 sends no response, so unlocked stays false. The serial number is
            // fetched only when a challenge is actually to be answered.
            if (!unlocked && _unlockChallenge.ExecuteAndWait(DEFAULT_UNLOCK_TIMEOUT, out challenge) && challenge != 0 && GetSerialNumber(out serialNumber))
            {
                uint response = SCFGenericDevice2.ComputeChallengeResponse(challenge, serialNumber.TryParseHexInt());
                // The boolean result of this call is ignored. unlocked becomes the function's last
                // returned value, which stays false if no reply ever arrived.
                _unlockResponse.ExecuteAndWait(DEFAULT_UNLOCK_TIMEOUT, out unlocked, response);
            }

            IsUnlocked = unlocked;
            // Raised on every call, even when the state did not change.
            NotifyPropertyChanged("IsUnlocked");
            return unlocked;
        }

        /// <summary>
        /// Uploads the file's data: the upload request ("UPL size offset"), then the bytes; done when the device
        /// accepts both and reports the whole size received with the bytes' sum (or no sum). Tried again up to the given count.
        /// </summary>
        public bool UploadPayload(SmartFiberFile file, uint retries)
        {
            // The checksum is the plain sum of the bytes, e.g. {1, 2, 3} gives 6. Enumerable.Sum
            // over ints throws OverflowException if the total passes int.MaxValue.
            int checksum = file.Data.Sum(b => b);
            // With retries 0 nothing is sent and false is returned. With 3, attempts 0 to 2 run
            // and are logged as "1 of 3" to "3 of 3".
            for (uint attempt = 0; attempt < retries; attempt++)
            {
                UploadInfo info;
                // The request always announces the whole size at offset 0, so each retry starts
                // the upload over. The payload is sent only after the request is accepted.
                if (_uploadRequest.ExecuteAndWait(DEFAULT_UNLOCK_TIMEOUT, out info, new UploadRequestInfo(file.Data.Length, 0))
                    && info.UploadStatus == (int)SmartFiberFileStatus.Success
                    && _uploadPayload.ExecuteAndWait(FLASH_TIMEOUT, out info, file.Data)
                    && info.UploadStatus == (int)SmartFiberFileStatus.Success
                    && info.UploadSize == file.Data.Length
                    && (info.UploadChecksum == -1 || info.UploadChecksum == checksum))
                {
                    return true;
                }
                Logger.Warn("Upload of {0} failed, attempt {1} of {2}", file.Name, attempt + 1, retries);
            }
            return false;
        }

        /// <summary>
        /// Uploads the firmware image and has the device flash it ("FBI = 1" when done).
        /// </summary>
        public FirmwareResult UpdateFirmware(byte[] firmware)
        {
            // Three upload attempts are made before giving up.
            if (!UploadPayload(new SmartFiberFile("FIRMWARE", firmware), 3))
            {
                // A failure while still connected is reported as a failed upload; a failure after
                // the link dropped is reported as a lost connection.
                return IsConnected ? FirmwareResult.UploadFailed : FirmwareResult.ConnectionLost;
            }

            UploadInfo info;
            if (!_flashFirmware.ExecuteAndWait(FLASH_TIMEOUT, out info))
            {
                // If the flash reply never came but the link is still up, the flash is treated as
                // corrupt.
                return IsConnected ? FirmwareResult.CorruptFlash : FirmwareResult.ConnectionLost;
            }
            // Only a FlashStatus of exactly 1 counts as success.
            return info.FlashStatus == 1 ? FirmwareResult.FirmwareSuccess : FirmwareResult.CorruptFlash;
        }

        public virtual void Dispose()
        {
            // Pending waits are released before the interface is disposed; subscribers to Disposed
            // are told last.
            _abortAllWaitingHandle.Set();
            _deviceInterface.Dispose();

            var handler = Disposed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Registers every device member held in a field that the given type declares.
        /// </summary>
        protected void RegisterAllMembers(Type type)
        {
            // Fields whose value does not implement IInputMessageHandler are skipped, and so are
            // null fields.
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                var member = field.GetValue(this) as IInputMessageHandler;
                if (member != null)
                {
                    RegisterMember(member);
                }
            }
        }

        private SCFBinaryMsgStream MsgStream
        {
            get
            {
                var sdi = _deviceInterface as SCFDeviceInterfaceBase;
                // Null when the interface is not an SCF interface or its stream is not a binary
                // message stream.
                return sdi == null ? null : sdi.MsgStream as SCFBinaryMsgStream;
            }
        }

        private static T GetOrNull<T>(ReadOnlyDeviceProperty<T> property) where T : class
        {
            T value;
            // A value that has arrived, including one from an unrequested message, is returned
            // without a query. ClearCachedValue on the property forces a fresh query.
            if (property.ValueInitialized)
            {
                return property.Value;
            }
            // A timed-out or cancelled query yields null rather than the property's stale value.
            return property.GetValue(DEFAULT_TIMEOUT, out value) ? value : null;
        }
    }
}
