using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Timers;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.SmartClassFiber;
using Timer = System.Timers.Timer;
using EVTARA.FIT.FiberChek;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Inspection.PInvokeSupport;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Calibrations;
using EVTARA.FIT.FiberChek.Diagnostics;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.Communication;
using EVTARA.FIT.FiberChek.Measurement;
using EVTARA.FIT.Devices;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Microscopes
{
    /// <summary>
    /// Many members check whether _deviceHost is a BTMDeviceHost; only that host type gives access
    /// to autofocus, on-device tests, connector results and separate still exposures per
    /// magnification.
    /// </summary>
    public class SCFMicroscope : MicroscopeBase
    {
        /// <summary>
        /// Set only through SuspendAutoCenter. While true, autoCenterTimer_Tick returns at once.
        /// Video stop, calibration modes and leaving live video set it; starting video clears it.
        /// </summary>
        bool m_isAutoCenterSuspended = false;
        /// <summary>
        /// Holds either a plain DolphinDeviceHost or a BTMDeviceHost, depending on the constructor
        /// used. Every device command, property and event passes through this object, and Dispose
        /// disposes it.
        /// </summary>
        DolphinDeviceHost _deviceHost;
        /// <summary>
        /// Set once in the constructors and never replaced. It supplies DeviceAutoCenter,
        /// UsePInvokeHoleFinder, EnhanceUSBContrast and PerformInspectionOnDevice to the rest of
        /// the class.
        /// </summary>
        SCFMicroscopeOptions _micOptions;

        /// <summary>
        /// Chains to the options overload with a fixed default SCFMicroscopeOptions instance.
        /// </summary>
        public SCFMicroscope(SCFDeviceInterfaceBase SmartFiberDevInt)
            : this(SmartFiberDevInt, new SCFMicroscopeOptions(false, ImageContrast.OFF, LiveVideoParameters.STD, false, true))
        { }

        /// <summary>
        /// Builds a plain DolphinDeviceHost and uses the base class's parameterless constructor. It
        /// passes OrcaDeviceType.Unknown to CommonConstruct, so for the hardware group that
        /// switches on device type, the default branch applies and the type becomes FBPi.
        /// </summary>
        public SCFMicroscope(SCFDeviceInterfaceBase SmartFiberDevInt, SCFMicroscopeOptions options)
        {
            _micOptions = options;
            _deviceHost = new DolphinDeviceHost(SmartFiberDevInt);
            CommonConstruct(OrcaDeviceType.Unknown, SmartFiberDevInt.ModelInfo);
        }

        /// <summary>
        /// Chains to the BTM options overload with the same default options used by the other
        /// default constructor.
        /// </summary>
        public SCFMicroscope(OrcaBTMDevInterface SmartFiberDevInt)
            : this(SmartFiberDevInt, new SCFMicroscopeOptions(false, ImageContrast.OFF, LiveVideoParameters.STD, false, true))
        { }

        /// <summary>
        /// Passes options.DeviceAutoCenter to the base constructor. It then builds a BTMDeviceHost,
        /// creates the fiber center tracker and runs CommonConstruct. The BTM-specific autofocus
        /// and test wiring follows, which CommonConstruct does not do.
        /// </summary>
        public SCFMicroscope(OrcaBTMDevInterface SmartFiberDevInt, SCFMicroscopeOptions options)
            : base(options.DeviceAutoCenter)
        {
            _micOptions = options;
            _deviceHost = new BTMDeviceHost(SmartFiberDevInt);
            // ChumZ devices get a tracker with the two frame dimensions swapped, 480 by 640
            // instead of 640 by 480. CommonConstruct can still replace this tracker for the
            // hardware types whose case builds its own.
            if (SmartFiberDevInt.DeviceType == OrcaDeviceType.ChumZ)
            {
                _fiberCenter = new Inspection.PInvokeSupport.FiberCenter(480, 640, 1.0, 480 * 640, _micOptions.UsePInvokeHoleFinder);
            }
            else
            {
                _fiberCenter = new Inspection.PInvokeSupport.FiberCenter(640, 480, 1.0, 640 * 480, _micOptions.UsePInvokeHoleFinder);
            }
            // Must run before the autofocus flags below, because CommonConstruct sets
            // SupportsAutoFocus to false for every device. The next lines then restore it from the
            // device interface.
            CommonConstruct(SmartFiberDevInt.DeviceType, SmartFiberDevInt.ModelInfo);

            BTMDeviceHost btmHost = _deviceHost as BTMDeviceHost;
            SupportsAutoFocusOnInsert = SupportsAutoFocus = SmartFiberDevInt.SupportsAutoFocus;
            TestOnAutoFocus = btmHost.TestOnAutoFocus;
            RunOnInsert = btmHost.AutoFocusOnInsert;
            // Turning this on makes the host raise AutoFocusedOnFiberInserted, which the next line
            // routes to sturgeon_AutoFocsedOnFiberInserted to restart video and report autofocus
            // as finished.
            btmHost.NotifyAFOnInsert = true;
            btmHost.AutoFocusedOnFiberInserted += new EventHandler(sturgeon_AutoFocsedOnFiberInserted);
            // The value is discarded; the read only matters for its GetVersion call on the host.
            var v = CurrentFirmware;

            ((BTMDeviceHost)_deviceHost).TestStarted += deviceHost_TestStarted;
            ((BTMDeviceHost)_deviceHost).AutoFocusStarted += deviceHost_AutoFocusStarted;
            ((BTMDeviceHost)_deviceHost).AutoFocusFinished += deviceHost_AutoFocusFinished;
            // P5000_MX hardware is forced to ribbon fiber in both the calibration and the profile,
            // matching the ribbon default calibration chosen in GetDefaultCalibration.
            if (_deviceHost.HardwareType == DolphinHardwareType.P5000_MX)
            {
                Calibration.FiberType = Profile.FiberType = EVTARA.FIT.FiberChek.FiberType.Ribbon;
            }
        }

        /// <summary>
        /// Auto-reset event signalled by OnNewStillImageReceived in the WaitingForStillImage state;
        /// GrabImage's worker waits on it together with _abortAllWaitHandle.
        /// </summary>
        private AutoResetEvent m_StillImageReceived = new AutoResetEvent(false);
        /// <summary>
        /// Signalled by OnNewStillImageReceived when the second inspection image arrives.
        /// RequestInspectionImages waits on it for up to 15 seconds per attempt.
        /// </summary>
        private AutoResetEvent m_InspectionImagesReceived = new AutoResetEvent(false);
        /// <summary>
        /// Filled from the host's still image event and read and cleared by RequestInspectionImages
        /// and GrabInspectionImages. No lock guards it, so the capture state machine decides who
        /// writes to it.
        /// </summary>
        private List<MicroscopeFrameData> m_InspectionImages = new List<MicroscopeFrameData>();
        /// <summary>
        /// Holds the frame produced by the latest single still capture. GrabImage sets the
        /// reference to null before each capture, so a timeout leaves it null and Capture can
        /// detect the failure.
        /// </summary>
        private class CurrentGrabInfo
        {
            public MicroscopeFrameData Frame { get; set; }
        }
        private CurrentGrabInfo m_CurrentGrabInfo;

        /// <summary>
        /// Selects what OnNewStillImageReceived does with an incoming still. None means the image
        /// is only passed on to StillImageReceived subscribers.
        /// </summary>
        private enum StillImageState { WaitingForInspectionImages, WaitingForStillImage, None };
        private StillImageState m_StillImageState = StillImageState.None;

        /// <summary>
        /// Counts processed live frames. Once the count has passed 100, each later frame calls
        /// RemoveDeviceFromFSList.
        /// </summary>
        private int frameCount = 0;

        /// <summary>
        /// True once LoadCalibrations has received a non-null calibration dictionary from the host.
        /// While false, MaxNumCalibrations and LoadCalibrations ask the device again.
        /// </summary>
        private bool m_CalsLoaded = false;

        /// <summary>
        /// Read from the device in Initialize. AddDeviceToFSList and RemoveDeviceFromFSList only
        /// act when it is USBSpeed.HS.
        /// </summary>
        private USBSpeed _currentUSBSpeed;

        /// <summary>
        /// Static, so it is shared by every instance in the process. It holds ConnectionPathID
        /// strings of devices that have been sent a USB reset with the "FS" parameter.
        /// </summary>
        private static List<string> m_ForceFSDevices = new List<string>();

        /// <summary>
        /// Manual-reset event set by deviceHost_Disposed. This class never resets it, so after
        /// disposal every later wait in GrabImage, RequestInspectionImages and RunInspection
        /// returns at once.
        /// </summary>
        private ManualResetEvent _abortAllWaitHandle = new ManualResetEvent(false);
        /// <summary>
        /// Serializes the auto-center timer tick with OnIsAutoCenterActiveChanged, so fiber
        /// tracking changes from the two paths do not interleave.
        /// </summary>
        private object _autoCenterTimerLock = new object();

        /// <summary>
        /// Set by EnterLightingCalMode so that ExitLightingCalMode only restarts video and tracking
        /// when this class entered the mode.
        /// </summary>
        bool inLightingCalMode = false;
        /// <summary>
        /// Device autofocus settings saved by EnterCalibrationMode and written back by
        /// ExitCalibrationMode. Both start false.
        /// </summary>
        bool _deviceTestOnAutoFocus = false;
        bool _deviceAFOnInsert = false;

        /// <summary>
        /// True until Initialize completes. While true, OnVideoFrameReceived drops every frame.
        /// Reconnect sets it again to force a full re-initialization.
        /// </summary>
        bool NeedsInitialization = true;
        
        /// <summary>
        /// Set by CheckLiveAutoCenter when it drops the device to low magnification after losing
        /// the fiber. It keeps IsAutoCenterActive true at low magnification until the fiber is
        /// found again, the magnification button is pressed, or OnMagnificationChangedImpl runs.
        /// </summary>
        bool m_bKeepAutoCenterOn = false;

        /// <summary>
        /// Counts consecutive auto-center ticks with a bright image but no known fiber center.
        /// After more than 5, CheckLiveAutoCenter switches to low magnification.
        /// UpdateIsAutoCenterActive and a found center reset it.
        /// </summary>
        private int m_LostCenterCount = 0;

        /// <summary>
        /// A threshold of -1 is below any squared distance, so the device center is always pushed
        /// whenever a fiber location is available.
        /// </summary>
        void _UpdateDeviceFiberCenter()
        {
            _UpdateDeviceFiberCenterIfNecessary(-1);
        }
        /// <summary>
        /// False only for the four FV microscope types listed. Their fiber location is used as
        /// returned; every other type, FBPi included, is converted to absolute frame coordinates
        /// first.
        /// </summary>
        bool _RequiresCoordinateTransform
        {
            get
            {
                return (MicroscopeType != MicroscopeType.FVi && MicroscopeType != MicroscopeType.FV80Xi &&
                    MicroscopeType != MicroscopeType.FV400XLi && MicroscopeType != MicroscopeType.FV200Xi);
            }
        }
        /// <summary>
        /// Reads the fiber location from the base class. When needed, it converts the location to
        /// absolute normalized coordinates and scales it by the live frame size to get pixels. It
        /// then sends it to the device only if it moved more than the threshold, compared as a
        /// squared distance. A null location leaves the device center unchanged.
        /// </summary>
        void _UpdateDeviceFiberCenterIfNecessary(double threshold)
        {
           FiberCircle deviceCenter = GetFiberLocation();

            if (_RequiresCoordinateTransform)
            {
                if (deviceCenter != null)
                    deviceCenter = _fiberCenter.GetAbsoluteLocation(deviceCenter);
            }
            if (deviceCenter != null)
            {
                if (_RequiresCoordinateTransform)
                {
                    deviceCenter.XCenter *= liveFrameWidth;
                    deviceCenter.YCenter *= liveFrameHeight;
                }

                // The threshold is compared with the squared distance, so 16 means more than 4
                // pixels. For example, a stored center of (320, 240) and a new one of (323, 243)
                // give 9 + 9 = 18, which exceeds 16 and triggers an update.
                if (Math.Pow(DeviceFiberCenter.XCenter - deviceCenter.XCenter, 2) +
                    Math.Pow(DeviceFiberCenter.YCenter - deviceCenter.YCenter, 2) > threshold)
                {
                    DeviceFiberCenter.XCenter = deviceCenter.XCenter;
                    DeviceFiberCenter.YCenter = deviceCenter.YCenter;
                    // DeviceFiberCenter is changed in place and then assigned to the host, so the
                    // host always receives the same instance with its updated coordinates.
                    _deviceHost.FiberCenter = DeviceFiberCenter;
                }
            }
        }

        /// <summary>
        /// Extends the base notification with two side effects. A FiberCircle change pushes the
        /// fiber center to the device on a thread pool thread. A ConnectionType change reconfigures
        /// frame size and compression after a delay.
        /// </summary>
        protected override void NotifyPropertyChanged(string propertyName)
        {
            base.NotifyPropertyChanged(propertyName);

            if (propertyName.Equals("FiberCircle") && Supports1Dot7Focus)
            {
                // Center updates are skipped for 750 ms after _lastMagnificationChange, and only
                // happen on devices with Supports1Dot7Focus. The 16 passed on is a squared pixel
                // distance, so the device is updated once the center moves more than 4 pixels.
                if ((DateTime.Now - _lastMagnificationChange).TotalMilliseconds > 750)
                {
                    ThreadPool.QueueUserWorkItem((t) => _UpdateDeviceFiberCenterIfNecessary(16));
                }
            }
            // deviceHost_PropertyChanged forwards the host's ConnectionType change through this
            // method, so both host-side and local changes reach OnConnectionTypeChanged.
            if (propertyName == "ConnectionType")
            {
                OnConnectionTypeChanged(true);
            }
        }

        /// <summary>
        /// Loads device calibrations on first use; LoadCalibrations calls Initialize. It returns
        /// the number of slots the device reported, or 10 when the host holds no dictionary.
        /// SaveCalibrations uses this count to mark slots 0 to count-1 inactive.
        /// </summary>
        public override int MaxNumCalibrations
        {
            get
            {
                if (!m_CalsLoaded)
                    LoadCalibrations();

                if (_deviceHost.DeviceCalibrations == null)
                    return 10;

                return _deviceHost.DeviceCalibrations.Keys.Count;
            }
        }

        /// <summary>
        /// Chooses the database default calibration by hardware type. P5000_Z uses a type-specific
        /// entry, and P5000_MX gets the ribbon microns-per-pixel value stored under the
        /// "Sidewinder" key along with ribbon fiber type.
        /// </summary>
        public override Calibration GetDefaultCalibration()
        {
            Logger.Debug("");
            switch (_deviceHost.HardwareType)
            {
                case DolphinHardwareType.P5000_Z:
                    return FCProCore.DB.GetDefaultCalibration(this, DolphinHardwareType.P5000_Z.ToString());

                case DolphinHardwareType.P5000_MX:
                    // get the UMPP from our data table and set the calibration.
                    Calibration cal = FCProCore.DB.GetDefaultCalibration(this);
                    cal.MicronsPerPixel = FCProCore.DB.GetDefaultMicronsPerPixel("Sidewinder", EVTARA.FIT.FiberChek.FiberType.Ribbon);
                    cal.FiberType = EVTARA.FIT.FiberChek.FiberType.Ribbon;

                    return cal;
                default:
                    return FCProCore.DB.GetDefaultCalibration(this);
            }
        }


        /// <summary>
        /// Read by OnProfileChangedImpl. When false, profile changes are not sent to the device.
        /// </summary>
        public bool PerformInspectionOnDevice
        {
            get { return _micOptions.PerformInspectionOnDevice; }
        }

        public bool InspectOutsideZones
        {
            get { return _deviceHost.InspectOutsideZones; }
            set { _deviceHost.InspectOutsideZones = value; }
        }

        #region NTSC Related
        /// <summary>
        /// Asks the device for its version and compares the whole version with
        /// DolphinDeviceHost.MinNTSCVersion. Any exception during the query or comparison is logged
        /// and reported as no support.
        /// </summary>
        public bool SupportsNTSC
        {
            get
            {
                try
                {
                    Version version;
                    _deviceHost.GetVersion(out version);
                    return version >= DolphinDeviceHost.MinNTSCVersion;
                }
                catch (Exception ex)
                {
                    Logger.ErrorFormat("Unable to parse p5000i version", ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Needs two things: the version's MinorRevision must be at least that of
        /// DolphinDeviceHost.MinRSUVersion (only that one component is compared), and the
        /// upper-cased model must contain one of the three listed names. Exceptions are logged and
        /// give false.
        /// </summary>
        public bool SupportsRSU
        {
            get
            {
                try
                {
                    Version version;
                    _deviceHost.GetVersion(out version);
                    string model;
                    _deviceHost.GetModel(out model);
                    return (version.MinorRevision >= DolphinDeviceHost.MinRSUVersion.MinorRevision) &&
                        (model.ToUpperInvariant().Contains("BUFEO")
                            || model.ToUpperInvariant().Contains("P5000I")
                            || model.ToUpperInvariant().Contains("DELPHIN")
                            );
                }
                catch (Exception ex)
                {
                    Logger.ErrorFormat("Unable to parse p5000i version", ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// The NTSC setters below write to the host and raise a change notification only when the
        /// new value differs from what the host reports, so setting the same value again is silent.
        /// </summary>
        public double NTSC_MPP
        {
            get
            {
                return _deviceHost.NTSCMicronsPerPixel;
            }
            set
            {
                if (_deviceHost.NTSCMicronsPerPixel != value)
                {
                    _deviceHost.NTSCMicronsPerPixel = value;
                    NotifyPropertyChanged("NTSC_MPP");
                }
            }
        }

        public string NTSC_FiberKind
        {
            get
            {
                return _deviceHost.NTSCFiberKind;
            }
            set
            {
                if (_deviceHost.NTSCFiberKind != value)
                {
                    _deviceHost.NTSCFiberKind = value;
                    NotifyPropertyChanged("NTSC_FiberKind");
                }
            }
        }

        public double NTSC_CladdingDiameter
        {
            get
            {
                return _deviceHost.NTSCCladdingDiameter;
            }
            set
            {
                if (_deviceHost.NTSCCladdingDiameter != value)
                {
                    _deviceHost.NTSCCladdingDiameter = value;
                    NotifyPropertyChanged("NTSC_CladdingDiameter");
                }
            }
        }
        #endregion
        #region Noanalog buffeo specific
        public bool IsNoAnalogBufeo
        {
            get
            {
                return _deviceHost.IsNoAnalogBufeo;
            }
        }
        #endregion
        /// <summary>
        /// Returns null for a null image; otherwise builds a bitmap from the raw bytes and the
        /// width and height.
        /// </summary>
        public static Graphix.Image CreateBitmap(VideoImage image)
        {
            return image == null ? null : FCProImage.CreateBitmap(image.Image, image.Width, image.Height);
        }


        /// <summary>
        /// Backed by m_liveFrameSize, which OnVideoFrameReceived overwrites with each processed
        /// frame's size. CheckLiveAutoCenter uses it for its centering tolerance.
        /// </summary>
        public override Size LiveFrameSize
        {
            get { return m_liveFrameSize; }
            protected set { m_liveFrameSize = value; }
        }

        /// <summary>
        /// The last fiber center sent to the device, in live frame pixels. It starts at (0, 0),
        /// which makes the first real location differ unless the fiber sits at the origin.
        /// </summary>
        EVTARA.FIT.SmartClassFiber.FiberCenter DeviceFiberCenter = new EVTARA.FIT.SmartClassFiber.FiberCenter(0, 0);

        private Size m_liveFrameSize = new Size(0, 0);

        /// <summary>
        /// Exposure always changes in steps of 0.1 on this microscope.
        /// </summary>
        public override double ExposureStep
        {
            get { return 0.1; }
        }

        /// <summary>
        /// Auto-reset event set by OnVideoFrameReceived whenever the center-tracking throttle
        /// fires. The ribbon branch of GrabInspectionImages waits on it for up to one second after
        /// switching to low magnification.
        /// </summary>
        private AutoResetEvent newFrameReceived = new AutoResetEvent(false);

        /// <summary>
        /// With AllLightingValues, set in CommonConstruct for non-FBPi types, low and high
        /// magnification have separate live exposures. Otherwise a single value is used. The setter
        /// raises "Exposure" even when the magnification matches neither switch case and nothing
        /// was written.
        /// </summary>
        public override double Exposure
        {
            get
            {
                if (LightingCalSupport == LightingCalSupport.AllLightingValues)
                {
                    return (Magnification != FiberChek.MagnificationType.High) ? _deviceHost.Exposure : _deviceHost.HighExposure;
                }
                else
                {   // for fbpi - 
                    return _deviceHost.Exposure;
                }
            }
            set
            {
                if (LightingCalSupport == LightingCalSupport.AllLightingValues)
                {
                    switch (Magnification)
                    {
                        case EVTARA.FIT.FiberChek.MagnificationType.Low:
                            _deviceHost.Exposure = value;
                            break;
                        case EVTARA.FIT.FiberChek.MagnificationType.High:
                            _deviceHost.HighExposure = value;
                            break;
                    }
                }
                else
                {   // for fbpi - 
                    _deviceHost.Exposure = value;
                }

                NotifyPropertyChanged("Exposure");
            }
        }
        /// <summary>
        /// A BTMDeviceHost keeps separate still exposures per magnification. Other hosts have no
        /// separate still exposure, so both get and set use the live Exposure value.
        /// </summary>
        public double ExposureStill
        {
            get
            {
                if (_deviceHost is BTMDeviceHost)
                {
                    return (Magnification != MagnificationType.High) ? _deviceHost.LowExposureStill : _deviceHost.HighExposureStill;
                }

                return _deviceHost.Exposure;
            }
            set
            {
                if (_deviceHost is BTMDeviceHost)
                {
                    switch (Magnification)
                    {
                        case EVTARA.FIT.FiberChek.MagnificationType.Low:
                            _deviceHost.LowExposureStill = value;
                            break;
                        case EVTARA.FIT.FiberChek.MagnificationType.High:
                            _deviceHost.HighExposureStill = value;
                            break;
                    }
                }
                else
                {
                    _deviceHost.Exposure = value;
                }

                NotifyPropertyChanged("ExposureStill");
            }
        }

        /// <summary>
        /// The getter always returns a fixed sensor string, so a value set through the protected
        /// setter reaches the base but is never returned here.
        /// </summary>
        public override string Sensor
        {
            get
            {
                return "UI1543-M-WO";
            }
            protected set
            {
                base.Sensor = value;
            }
        }

        public string Model
        {
            get
            {
                return _deviceHost.Model;
            }
        }
        /// <summary>
        /// Strips a leading "0x" from the host's serial; for example "0x1A2B" becomes "1A2B". A
        /// null serial is returned as null.
        /// </summary>
        public override string SerialNumber
        {
            get
            {
                string serial = _deviceHost.SerialNumber;
                // 0x = from P5000i v1.6.1130.2043
                if (serial != null && serial.StartsWith("0x"))
                {
                    serial = serial.Substring(2);
                }
                return serial;
            }
        }

        public string Label
        {
            get
            {
                return _deviceHost.Label;
            }
        }

        /// <summary>
        /// Builds an ID from the short name with underscores turned into hyphens. Names containing
        /// one of the three family names collapse to that name, and the first match wins; then the
        /// label is appended. For example, "P5000i_Z" with label "L1" becomes "P5000i_L1".
        /// </summary>
        public string UniqueID
        {
            get
            {
                // Simplify because of instrument wizard changes
                var shortnameModel = this.ShortName.Replace('_', '-');
                if (shortnameModel.Contains("P5000i"))
                    shortnameModel = "P5000i";
                else if (shortnameModel.Contains("P1000i"))
                    shortnameModel = "P1000i";
                else if (shortnameModel.Contains("FiberChek"))
                    shortnameModel = "FiberChek";
                return shortnameModel + "_" + this.Label;
            }
        }

        public string HardwareAssembly
        {
            get
            {
                return _deviceHost.GetHardwareAssembly();
            }
        }
        public string HardwareVersion
        {
            get
            {
                return _deviceHost.GetHardwareVersion();
            }
        }
        public Version FirmwareVersion
        {
            get
            {
                return _deviceHost.FirmwareVersion;
            }
        }
        public DateTime ManufacturingDate
        {
            get
            {
                return _deviceHost.ManufacturingDate;
            }
        }

        public override bool ResettingUSB
        {
            get { return _deviceHost.ResettingUSB; }
        }

        public string PortName
        {
            get { return _deviceHost.ComPort; }
        }

        public override bool IsNotResponding
        {
            get { return _deviceHost.IsNotResponding; }
        }

        /// <summary>
        /// Runs on the host's event thread for every still image and routes it by
        /// m_StillImageState. Inspection captures collect images until two have arrived. A single
        /// capture stores the frame for GrabImage and signals it. In every state the frame is then
        /// passed to StillImageReceived subscribers.
        /// </summary>
        public void OnNewStillImageReceived(object sender, VideoImageEventArgs args)
        {
            MicroscopeFrameData frame = null;

            switch (m_StillImageState)
            {
                case StillImageState.WaitingForInspectionImages:

                    frame = new MicroscopeFrameData(args.Image);
                    // High-magnification frames record the current normalized pan, so later
                    // processing knows which part of the sensor the image came from.
                    if (IsImageHighMag(frame, false))
                    {
                        frame.PanX = PanX;
                        frame.PanY = PanY;
                    }
                    m_InspectionImages.Add(frame);
                    // The event is set only when the count reaches exactly 2; a third image in the
                    // same capture is added to the list but does not signal again.
                    if (m_InspectionImages.Count == 2)
                    {
                        m_InspectionImagesReceived.Set();
                    }
                    break;

                case StillImageState.WaitingForStillImage:
                    m_CurrentGrabInfo = new CurrentGrabInfo();
                    frame = new MicroscopeFrameData(args.Image);

                    // When the device found the center during capture but reported a negative
                    // radius, the radius is derived from the profile. For example, a cladding
                    // diameter of 125 µm at 0.5 µm per pixel gives 0.5 × 125 / 0.5 = 125 pixels.
                    if (_micOptions.DeviceAutoCenter && _deviceHost.FindCenterOnCapture && frame != null && frame.Metadata != null && frame.Metadata.FiberCircle != null)
                    {
                        if (frame.Metadata.FiberCircle.Radius < 0)
                        {
                            frame.Metadata.FiberCircle.Radius = 0.5 * Profile.CladdingDiameter / frame.Metadata.MicronsPerPixel;
                        }
                    }
                    if (IsImageHighMag(frame, false))
                    {
                        frame.PanX = PanX;
                        frame.PanY = PanY;
                    }

                    m_CurrentGrabInfo.Frame = frame;
                    LastCapturedImage = frame;
                    // The state returns to None before the event is set, so by the time the
                    // waiting worker wakes, a further still image can no longer overwrite
                    // m_CurrentGrabInfo.
                    m_StillImageState = StillImageState.None;
                    m_StillImageReceived.Set();
                    break;
            }

            if (StillImageReceived != null)
            {
                // In the None state no frame was built above, so a new one is made and tagged with
                // the current magnification before it is passed on.
                if (frame == null)
                {
                    frame = new MicroscopeFrameData(args.Image);
                    frame.Metadata.Magnification = magnification;
                }
                StillImageReceived(this, frame);
            }
        }

        /// <summary>
        /// Handles each live frame from the host. It measures frame rate, drops frames after a
        /// magnification change, and ignores frames until initialization is done and video is on.
        /// It then stores the frame under the lock, drives center tracking, updates focus values
        /// and frame size, and raises the new-frame event.
        /// </summary>
        public void OnVideoFrameReceived(object sender, VideoImageEventArgs args)
        {
            // Frame rate is measured over windows of at least one second and only the highest rate
            // is kept. For example, 28 frames over 1012 ms give 1000 × 28 / 1012 ≈ 27.7. The first
            // frame after LastLiveFrame is null only sets the timestamp.
            if (LastLiveFrame != null)
            {
                ++_framesPerSecondCounter;
                _framesPerSecondAccumulatorMS += (int)(DateTime.Now - _lastLiveFrameTime).TotalMilliseconds;
                if (_framesPerSecondAccumulatorMS >= 1000)
                {
                    double fps = (double)(1000 * _framesPerSecondCounter) / (double)_framesPerSecondAccumulatorMS;
                    if (fps > _framesPerSecond)
                    {
                        _framesPerSecond = fps;
                    }
                    _framesPerSecondCounter = 0;
                    _framesPerSecondAccumulatorMS = 0;
                }

            }
            _lastLiveFrameTime = DateTime.Now;

            // OnMagnificationChangedImpl sets this to 4. Because the counter is decremented before
            // the test, frames arriving at 4, 3 and 2 are dropped and the one that brings it to 0
            // is processed, so three frames are skipped.
            if (IgnoreFrames > 0)
            {
                if (--IgnoreFrames > 0)
                {
                    return;
                }
            }
            
            // The postfix increment makes the test false for the first 101 processed frames; from
            // the 102nd frame on, every frame calls RemoveDeviceFromFSList.
            if (frameCount++ > 100)
            {
                RemoveDeviceFromFSList();
            }

            if (VideoState.IsOn() && !NeedsInitialization)
            {
                MicroscopeFrameData frame = new MicroscopeFrameData(args.Image);
                if(IsImageHighMag(frame,true))
                {
                    frame.PanX = PanX;
                    frame.PanY = PanY;
                }

                SetHistogram(frame);

                // The same lock guards _lastLiveFrame in CheckLiveAutoCenter and
                // OnMagnificationChangedImpl, so a tick never sees a half-updated reference.
                lock (lastLiveFrameLock)
                {
                    _lastLiveFrame = frame;

                }
                // Signals once every _centerTrackingRate + 1 frames. For example, with a rate of 3
                // the counter goes 0, 1, 2, 3 and the fourth frame fires and resets it to 0.
                if (_numFramesSinceLastCenterTrack >= _centerTrackingRate)
                {
                    requestWaiting.Set();
                    newFrameReceived.Set();
                    _numFramesSinceLastCenterTrack = 0;
                }
                else
                {
                    ++_numFramesSinceLastCenterTrack;
                }

                FocusValue newFocus = null;
                // When the device does not send focus values, focus is computed locally, using the
                // last tracked circle when the tracker knows one. Otherwise the device's focus
                // quality and high-water mark from the frame metadata are used, and only the
                // region is derived here.
                if (!_deviceHost.SendFocus)
                {
                    newFocus = CalculateFocus(frame, (_fiberCenter.Known()) ? _fiberCenter.Last(frame) : null);
                }
                else
                {
                    newFocus = new FocusValue();
                    newFocus.Focus = frame.Metadata.FocusQuality;
                    newFocus.FocusHW = frame.Metadata.FocusHighWaterMark;
                    newFocus.Region = GetFocusRegion(newFocus.Focus);
                    frame.Metadata.FocusRegion = newFocus.Region;
                }
                FocusQuality = newFocus.Focus;
                FocusQualityMax = newFocus.FocusHW;
                FocusQualityRegion = newFocus.Region;

                m_liveFrameSize.Height = args.Image.Height;
                m_liveFrameSize.Width = args.Image.Width;

                // ApplyImageEnhancement in this class returns the frame unchanged, so this call
                // only matters when a derived class overrides it.
                if (_deviceHost.EnhanceUSBContrast == ImageContrast.OFF)
                {
                    ApplyImageEnhancement(frame);
                }

                if (IsCheckFiberInsertionEnabled)
                {
                    CheckForFiberInsertion(frame);
                }

                LastLiveFrame = frame;
                RaiseNewVideoFrameEvent(frame, newFocus);
            }
        }

        /// <summary>
        /// Mirrors the host's video flag into VideoState and raises IsLiveVideo so bindings
        /// refresh.
        /// </summary>
        public void OnDeviceLiveVideoChanged()
        {
            VideoState = _deviceHost.VideoState ? FiberChek.Microscopes.VideoState.On : FiberChek.Microscopes.VideoState.Off;
            NotifyPropertyChanged("IsLiveVideo");
        }

        /// <summary>
        /// The button event is raised through the dispatcher, so handlers run on the dispatcher
        /// thread and not on the device event thread.
        /// </summary>
        void OnDeviceCaptureButtonPressed()
        {
            FCProCore.App.ThreadMarshaller.DispatcherBeginInvoke(new EventHandler<ButtonEventArgs>(RaiseButtonPressedEvent), this, new ButtonEventArgs(false, true));
        }

        /// <summary>
        /// Bit 0 of flags becomes the first ButtonEventArgs argument and bit 1 the second. For
        /// example, flags 3 gives (true, true) and flags 2 gives (false, true).
        /// </summary>
        void OnDeviceTestAutoFocusButtonPressed(int flags)
        {
            FCProCore.App.ThreadMarshaller.DispatcherBeginInvoke(new EventHandler<ButtonEventArgs>(RaiseButtonPressedEvent), this, new ButtonEventArgs((flags & 0x1) == 0x1, (flags & 0x2) == 0x2));
        }

        /// <summary>
        /// Clears the keep-on flag before dispatching, so a manual magnification change ends the
        /// low-magnification search started by CheckLiveAutoCenter.
        /// </summary>
        void OnDeviceMagnificationButtonPressed()
        {
            m_bKeepAutoCenterOn = false;

            FCProCore.App.ThreadMarshaller.DispatcherBeginInvoke(new EventHandler<ButtonEventArgs>(RaiseButtonPressedEvent), this, new ButtonEventArgs(false, false, true));
        }

        /// <summary>
        /// Mirrors the device zoom into Magnification; any zoom other than High counts as low.
        /// </summary>
        void OnDeviceMagChanged()
        {
            Magnification = _deviceHost.Magnification == ZoomLevel.High ? FiberChek.MagnificationType.High : FiberChek.MagnificationType.Low;
        }

        /// <summary>
        /// Shared setup for both constructors. It hooks the host's frame, still image, video,
        /// magnification and button events. It chooses microscope type, focus optics, names and
        /// lighting calibration style from the hardware type, then sets the capability flags and
        /// unlocks the device. It finishes by resetting the pan and attaching the property, test
        /// and disposal handlers.
        /// </summary>
        void CommonConstruct(OrcaDeviceType deviceType, string modelInfo)
        {
            DeviceAutoCenter = _micOptions.DeviceAutoCenter;

            _deviceHost.NewVideoFrame += OnVideoFrameReceived;
            _deviceHost.NewStillImage += OnNewStillImageReceived;
            _deviceHost.LiveVideoModeChanged += OnDeviceLiveVideoChanged;
            _deviceHost.MagnificationChanged += OnDeviceMagChanged;

            _deviceHost.CaptureButtonPressed += OnDeviceCaptureButtonPressed;
            _deviceHost.MagnificationButtonPressed += OnDeviceMagnificationButtonPressed;
            
            // Only a BTMDeviceHost has the test/autofocus button event, whose flags are decoded in
            // OnDeviceTestAutoFocusButtonPressed.
            if(_deviceHost is BTMDeviceHost)
                ((BTMDeviceHost)_deviceHost).TestAutoFocusButtonPressed += OnDeviceTestAutoFocusButtonPressed;

            ConnectionPathID = _deviceHost.ConnectionPathID;

            string serial;
            _deviceHost.GetSerialNumber(out serial);

            // Hardware types outside every case leave MicroscopeType, names and focus optics as
            // the base class set them; only the common flags after the switch apply.
            switch (_deviceHost.HardwareType)
            {
                case DolphinHardwareType.Dolphin:
                case DolphinHardwareType.P5000_V:
                case DolphinHardwareType.P5000_M:
                case DolphinHardwareType.P5000_I:
                case DolphinHardwareType.P5000_MX_P:
                    MicroscopeType = MicroscopeType.FBPi;
                    // Replaces any tracker the BTM constructor created, so for these hardware
                    // types the tracker is always 640 by 480.
                    _fiberCenter = new Inspection.PInvokeSupport.FiberCenter(640, 480, 1.0, 640 * 480, _micOptions.UsePInvokeHoleFinder);

                    InitFocus(CLibFocusSupportedOptics.Probe_SCF);

                    FullName = "Digital FBP Model 2000";
                    ShortName = modelInfo;
                    FC2ShortName = "FBPi";

                    SupportsSpatialCalibration = SupportsLightingCalibration = true;
                    break;

                case DolphinHardwareType.P5000_FX:
                    MicroscopeType = MicroscopeType.FBPi;
                    _fiberCenter = new Inspection.PInvokeSupport.FiberCenter(640, 480, 1.0, 640 * 480, _micOptions.UsePInvokeHoleFinder);

                    InitFocus(CLibFocusSupportedOptics.Probe_SCF);

                    ShortName = modelInfo + " (PCM)";
                    FullName = ShortName;
                    FC2ShortName = "ORCAPCM";
                    SupportsSpatialCalibration = SupportsLightingCalibration = true;
                    break;

                case DolphinHardwareType.FiberChek:
                case DolphinHardwareType.Sidewinder:
                case DolphinHardwareType.P5000_T:
                case DolphinHardwareType.P5000_Z:
                case DolphinHardwareType.P5000_MX:
                    // For this hardware group the device type decides the optics. Unknown, which
                    // the DolphinDeviceHost constructor passes, falls through to the FBPi default.
                    switch(deviceType)
                    { 
                        case OrcaDeviceType.Chum:
                        case OrcaDeviceType.ChumZ:
                            MicroscopeType = MicroscopeType.FBPi;
                            InitFocus(CLibFocusSupportedOptics.Probe_SCF);
                            break;

                        case OrcaDeviceType.Bufeo:
                        case OrcaDeviceType.BufeoZ:
                            MicroscopeType = MicroscopeType.FVi;
                            InitFocus(CLibFocusSupportedOptics.Sturgeon_400X);
                            break;

                        case OrcaDeviceType.Delphin:
                        case OrcaDeviceType.DelphinZ:
                            MicroscopeType = MicroscopeType.FV400XLi;
                            InitFocus(CLibFocusSupportedOptics.Sturgeon_400X_LONG);
                            break;

                        case OrcaDeviceType.Boto:
                        case OrcaDeviceType.BotoZ:
                            MicroscopeType = MicroscopeType.FV200Xi;
                            InitFocus(CLibFocusSupportedOptics.Sturgeon_200X);
                            break;

                        case OrcaDeviceType.Dorado:
                        case OrcaDeviceType.DoradoZ:
                            MicroscopeType = MicroscopeType.FV80Xi;
                            InitFocus(CLibFocusSupportedOptics.Sturgeon_80X);
                            break;

                        default:
                          MicroscopeType = MicroscopeType.FBPi;
                          InitFocus(CLibFocusSupportedOptics.Probe_SCF);
                          break;
                    }
                    

                    ShortName = modelInfo;
                    if (MicroscopeType == MicroscopeType.FBPi)
                    {
                        FullName = ShortName;
                        FC2ShortName = "FBPi";
                        LightingCalSupport = LightingCalSupport.SingleLightingValue;
                    }
                    else
                    {
                        // String.Replace changes every "FVA" in the name, not only the leading
                        // one; for example "FVA-400" becomes "FVD-400".
                        FullName = ShortName.StartsWith("FVA") ? ShortName.Replace("FVA", "FVD") : ShortName;   // start with Bufeo,Delphin,Boto,Chum,Dorado
                        LightingCalSupport = LightingCalSupport.AllLightingValues;
                        FC2ShortName = "ORCABTM";
                    }
                    break;
            }

            // These flags are set for every hardware type after the switch, overriding any earlier
            // values. SupportsAutoFocus ends up false here, and only the BTM constructor turns it
            // back on afterwards.
            SupportsInspection = true;
            SupportsAutoCenter = true;
            SupportsAutoFocus = false;
            SupportsMagnificationChange = true;

            SupportsSpatialCalibration = SupportsLightingCalibration = true;


            // Sets the field directly, so OnIsLiveVideoChanged is not triggered during
            // construction.
            isLiveVideo = true;

            UnlockDevice();

            System.Version currentFirmware = CurrentFirmware;   // causes the device to send version info

            // The device pan is reset to zero and sent before the normalized pan is computed, so
            // PanX and PanY start from a known position.
            _deviceHost.PanX = 0;
            _deviceHost.PanY = 0;
            _deviceHost.UpdatePanXY();

            if (_deviceHost.HardwareType == DolphinHardwareType.P5000_MX)
            {
                // Normalized pan is the device offset plus a quarter of the frame, divided by the
                // frame size. P5000_MX frames are 480 wide and 640 high; for example a device PanX
                // of 0 gives (0 + 120) / 480 = 0.25.
                PanX = (_deviceHost.PanX + 120.0) / 480.0;
                PanY = (_deviceHost.PanY + 160.0) / 640.0;

                liveFrameWidth = 480.0;
                liveFrameHeight = 640.0;
            }
            else
            {
                // For 640 by 480 frames a device pan of 0 maps to 160 / 640 = 0.25, and the pan
                // range of −160 to +160 maps to 0 to 0.5.
                PanX = (_deviceHost.PanX + 160.0) / 640.0;
                PanY = (_deviceHost.PanY + 120.0) / 480.0;

                liveFrameWidth = 640.0;
                liveFrameHeight = 480.0;
            }

            // The live video watchdog is only enabled when the device responds and its USB
            // application state is PCM; deviceHost_PropertyChanged updates it when that state
            // changes.
            if (_deviceHost.IsNotResponding || _deviceHost.USBAppState != USBAppState.PCM)
            {
                EnableLiveVideoWatchdogTimer = false;
            }

            // These handlers are attached last, after the pan and firmware queries above, so those
            // setup steps do not raise property handling here.
            _deviceHost.PropertyChanged += deviceHost_PropertyChanged;
            _deviceHost.TestFinished += new EventHandler45<ImportedImagePackage>(deviceHost_TestFinished);
            _deviceHost.Disposed += new EventHandler(deviceHost_Disposed);
        }

        /// <summary>
        /// Keeps local state in step with host property changes. It updates the watchdog and the
        /// normalized pan, restarts video the host turned on, and forwards a fixed set of property
        /// names.
        /// </summary>
        void deviceHost_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "USBAppState":
                    EnableLiveVideoWatchdogTimer = (_deviceHost.USBAppState == USBAppState.PCM);
                    break;

                case "PanX":
                    if (_deviceHost.HardwareType == DolphinHardwareType.P5000_MX)
                    {
                        PanX = (_deviceHost.PanX + 120.0) / 480.0;
                    }
                    else
                    {
                        PanX = (_deviceHost.PanX + 160.0) / 640.0;
                    }
                    break;

                case "PanY":
                    if (_deviceHost.HardwareType == DolphinHardwareType.P5000_MX)
                    {
                        PanY = (_deviceHost.PanY + 160.0) / 640.0;
                    }
                    else
                    {
                        PanY = (_deviceHost.PanY + 120.0) / 480.0;
                    }
                    break;

                case "VideoState":
                    // If the host reports video on but this microscope does not, StartVideo is
                    // queued on the thread pool instead of running on the host's event thread.
                    if (_deviceHost.VideoState && VideoState != FiberChek.Microscopes.VideoState.On)
                    {
                        EVTARA.FIT.DotNetCommons.Threading.ThreadPoolHelper.Enqueue(StartVideo);
                    }
                    break;

                // These names are re-raised under the same name. For ConnectionType, the
                // NotifyPropertyChanged override also starts a delayed OnConnectionTypeChanged.
                case "TestedImageOverlays":
                case "SelectedProfileHandle":
                case "SelectedCalibrationIndex":
                case "ConnectionType":
                case "CaptureButtonMode":
                    NotifyPropertyChanged(e.PropertyName);
                    break;
            }
        }
        void OnConnectionTypeChanged(bool delay)
        {
            if (delay)
            {
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    // dolphin doesn't always update everything in order, so wait a bit before trying to update
                    Thread.Sleep(1000);
                    OnConnectionTypeChanged();
                });
            }
            else
            {
                OnConnectionTypeChanged();
            }

        }
        /// <summary>
        /// Wireless links get frame parameter value 0 and, on P5000_Z and P5000_MX, both
        /// compression settings turned off. Wired links get standard frames, compression on for
        /// P5000_Z, and only feature map compression for P5000_MX when its firmware build is at
        /// least 1422.
        /// </summary>
        void OnConnectionTypeChanged()
        {
            if (ConnectionType.HasFlag(EVTARA.FIT.Communication.ConnectionType.Wireless))
            {
                LiveVideoParameters frameParams = 0;

                _deviceHost.FrameSize = frameParams;

                if (_deviceHost.HardwareType == DolphinHardwareType.P5000_Z || _deviceHost.HardwareType == DolphinHardwareType.P5000_MX)
                {
                    _deviceHost.SendCommand("USECOMPRESSION NONE");
                    _deviceHost.SendCommand("FEATUREMAPCOMPRESSION NONE");
                }
            }
            else
            {
                _deviceHost.FrameSize = LiveVideoParameters.STD;

                if (_deviceHost.HardwareType == DolphinHardwareType.P5000_Z)
                {
                    _deviceHost.SendCommand("USECOMPRESSION FIBLL");
                    _deviceHost.SendCommand("FEATUREMAPCOMPRESSION RLE");
                }
                if (_deviceHost.HardwareType == DolphinHardwareType.P5000_MX && _deviceHost.FirmwareVersion != null && _deviceHost.FirmwareVersion.Build >= 1422)
                {
                    _deviceHost.SendCommand("FEATUREMAPCOMPRESSION RLE");
                }
            }
        }

        /// <summary>
        /// Returns the first active device slot with an exactly matching name. It returns null when
        /// there is no host, no calibration dictionary, no match, or when any exception is thrown
        /// during the lookup.
        /// </summary>
        StoredCalibration FindStoredCalibration(string name)
        {
            try
            {
                if (_deviceHost != null && _deviceHost.DeviceCalibrations != null && _deviceHost.DeviceCalibrations.Count > 0)
                {
                    return _deviceHost.DeviceCalibrations.Values.FirstOrDefault(c => c.Name == name && c.Active);
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Live video is turned off while slots are rewritten and restored in the finally block, so
        /// the earlier state comes back even if a write throws. Every slot is first marked
        /// inactive, then the given calibrations are written in SortIndex order and the database is
        /// saved to disk.
        /// </summary>
        internal override void SaveCalibrations(IList<Calibration> calibrations, bool includeData, bool includeMetadata)
        {
            bool videoState = _deviceHost.VideoState;

            try
            {
                _deviceHost.VideoState = false;


                bool flag;
                // MaxNumCalibrations is read on each iteration; its first read can load
                // calibrations from the device.
                for (int i = 0; i < MaxNumCalibrations; i++)
                {
                    _deviceHost.MarkCalibrationInactive(i, out flag);
                }
                foreach (var c in calibrations.OrderBy(c => c.Metadata.SortIndex).ToList())
                {
                    SaveCalibration(c, includeData, includeMetadata, false);
                }

                FCProCore.DB.SaveToDisk();
            }
            finally
            {
                _deviceHost.VideoState = videoState;
            }
        }

        /// <summary>
        /// Does nothing if the device stays locked after an unlock attempt. An active calibration
        /// is written to a device slot; an inactive one is saved only to the database.
        /// </summary>
        private void SaveCalibration(Calibration calibration, bool includeData, bool includeMetadata, bool saveToDisk)
        {
            if (!_deviceHost.IsUnlocked)
            {
                _deviceHost.TryUnlock();
            }

            if (_deviceHost.IsUnlocked)
            {
                if (calibration.Metadata.IsActive)
                {
                    var updating = false;

                    // Found by OriginalName, the device name recorded when the calibration was
                    // read by GetCalsFromDevice, so a renamed calibration still reaches its old
                    // slot.
                    var sc = FindStoredCalibration(calibration.Metadata.OriginalName);

                    // A calibration not yet on the device, or one whose SortIndex no longer
                    // matches its slot, is sent as an update with the slot taken from SortIndex.
                    if (sc == null || sc.MemorySlot != calibration.Metadata.SortIndex)
                    {
                        if (sc == null)
                        {
                            sc = new StoredCalibration();
                        }

                        sc.MemorySlot = calibration.Metadata.SortIndex;

                        // A SortIndex of Int16.MaxValue means no slot was chosen; the first
                        // inactive device slot is taken as both slot and sort index. If no slot is
                        // inactive, the value stays Int16.MaxValue.
                        if (sc.MemorySlot == Int16.MaxValue)
                        {
                            foreach (var v in _deviceHost.DeviceCalibrations.Values)
                            {
                                if (!v.Active)
                                {
                                    sc.SortIndex = sc.MemorySlot = v.MemorySlot;
                                    break;
                                }
                            }
                        }

                        updating = true;
                    }

                    if (includeData)
                    {
                        sc.Name = calibration.Name;
                        sc.HighMagExpLive = calibration.HighMagExposureLive;
                        sc.HighMagExpStill = calibration.HighMagExposureStill;
                        sc.LowMagExpLive = calibration.LowMagExposureLive;
                        sc.LowMagExpStill = calibration.LowMagExposureStill;
                        // Device slots store twice the microns per pixel; GetCalsFromDevice halves
                        // it when reading. For example, 0.5 is stored as 1.0.
                        sc.UMPP = calibration.MicronsPerPixel * 2;
                        sc.SupportedFibers = (int)Inspection.PInvokeSupport.CLibSupport.ConvertFiberTypeToFiberKind(calibration.FiberType);
                        sc.MinFocus = calibration.MinRawFocus;
                        sc.NominalFocus = calibration.NominalRawFocus;
                        sc.DynamicMPP = calibration.DynamicMPP;
                        sc.AutoFocusOffset = calibration.AutoFocusOffset;
                    }

                    if (includeMetadata)
                    {
                        sc.SortIndex =calibration.Metadata.SortIndex;
                    }

                    sc.Active = true;

                    // Updates always carry the fiber kind, even when includeData is false and the
                    // other data fields were not copied.
                    if (updating)
                    {
                        sc.SupportedFibers = (int)Inspection.PInvokeSupport.CLibSupport.ConvertFiberTypeToFiberKind(calibration.FiberType);
                    }

                    _deviceHost.SendCalibration(sc, updating);

                    if (_deviceHost is BTMDeviceHost)
                    {
                        BTMDeviceHost btmHost = _deviceHost as BTMDeviceHost;

                        // When the rewritten slot is the device's selected calibration, the SEL
                        // command is sent again with that slot number.
                        if (btmHost.SelectedCalibrationIndex == sc.MemorySlot)
                        {
                            btmHost.SendCommand(string.Format("SEL {0}", sc.MemorySlot));
                        }
                    }
                }
                else
                {
                    FCProCore.DB.SaveCalibration(calibration, includeData, includeMetadata, saveToDisk);
                }
            }
        }

        public void SetCaptureButtonMode(CaptureButtonMode buttonMode)
        {
            _deviceHost.CaptureButtonMode = buttonMode;
        }

        /// <summary>
        /// Only calibrations read from the device are returned, filtered by fiber type and sorted
        /// by SortIndex.
        /// </summary>
        public override IList<Calibration> GetActiveCalibrations2(FiberType fiberType)
        {
            var cals = GetCalsFromDevice();
            return cals.Where(c => c.Metadata.FiberType == fiberType).OrderBy(c => c.Metadata.SortIndex).ToList();
        }


        /// <summary>
        /// Device calibrations come first, followed by database calibrations for this microscope's
        /// FullName that Calibration.EqualityComparer does not match to any device entry.
        /// </summary>
        public override IList<Calibration> GetAllCalibrations2()
        {
            List<Calibration> list = new List<Calibration>();
            var cals = GetCalsFromDevice();
            var extraCals = FCProCore.DB.Calibrations.Where(c => c.Metadata.MicroscopeName == FullName).Except(cals, Calibration.EqualityComparer);
            list.AddRange(cals);
            list.AddRange(extraCals);
            return list;
        }

        /// <summary>
        /// Converts each active device slot into a Calibration. Microns per pixel are halved, and
        /// the fiber type is the first one decoded from SupportedFibers, or Simplex if none are.
        /// OriginalName is set to the slot name so that saves and deletes can find the slot again.
        /// </summary>
        private IEnumerable<Calibration> GetCalsFromDevice()
        {
            LoadCalibrations();
            bool hasMinMaxNominal = this.Supports1Dot7Focus;
            var cals = new List<Calibration>();
            if (_deviceHost.DeviceCalibrations != null)
            {
                foreach (var c in _deviceHost.DeviceCalibrations.Values.Where(c => c.Active))
                {
                    var cal = new Calibration();
                    cal.Name = c.Name;
                    cal.HighMagExposureLive = c.HighMagExpLive;
                    cal.HighMagExposureStill = c.HighMagExpStill;
                    cal.LowMagExposureLive = c.LowMagExpLive;
                    cal.LowMagExposureStill = c.LowMagExpStill;
                    cal.MicronsPerPixel = c.UMPP / 2.0;

                    cal.Metadata.MicroscopeName = this.FullName;
                    cal.Metadata.SortIndex = c.SortIndex;
                    cal.MinRawFocus = c.MinFocus;
                    cal.NominalRawFocus = c.NominalFocus;
                    cal.DynamicMPP = c.DynamicMPP;
                    cal.AutoFocusOffset = c.AutoFocusOffset;

                    // Without Supports1Dot7Focus, the device's min and nominal focus values are
                    // replaced by 0.
                    if (!hasMinMaxNominal)
                    {
                        cal.MinRawFocus = cal.NominalRawFocus = 0.0;
                    }

                    var l = EVTARA.FIT.FiberChek.Inspection.PInvokeSupport.CLibSupport.ConvertSupportedFibersToFiberTypes(c.SupportedFibers);
                    if (l.Count > 0)
                        cal.Metadata.FiberType = l[0];
                    else
                        cal.Metadata.FiberType = EVTARA.FIT.FiberChek.FiberType.Simplex;

                    cal.Metadata.IsNewCalibration = false;
                    cal.Metadata.OriginalName = cal.Name;
                    cal.Metadata.IsFromP5000i = true;

                    cals.Add(cal);
                }
            }
            return cals;
        }

        /// <summary>
        /// With an active device slot of the same original name, the slot is marked inactive. The
        /// calibration is then kept in the database as inactive if it was active, or deleted from
        /// it if not. Without a matching slot, only an already inactive calibration is deleted from
        /// the database.
        /// </summary>
        internal override void DeleteCalibration(Calibration calibration)
        {
            var sc = _deviceHost.DeviceCalibrations.Values.Where(c => c.Active && c.Name == calibration.Metadata.OriginalName).FirstOrDefault();
            if (sc != null)
            {
                bool flag;
                _deviceHost.MarkCalibrationInactive(sc.MemorySlot, out flag);

                if (calibration.Metadata.IsActive)
                {
                    calibration.Metadata.IsActive = false;

                    FCProCore.DB.SaveCalibration(calibration, true, true);
                }
                else
                {
                    FCProCore.DB.DeleteCalibration(calibration);
                }
            }
            else
            {
                if (!calibration.Metadata.IsActive)
                    FCProCore.DB.DeleteCalibration(calibration);
            }
        }

        /// <summary>
        /// Like GetAllCalibrations2, but every database calibration for this microscope is first
        /// marked inactive, so only entries read from the device come back as active.
        /// </summary>
        public override IEnumerable<Calibration> GetCalibrations()
        {
            List<Calibration> list = new List<Calibration>();
            var cals = GetCalsFromDevice();
            var dbCals = FCProCore.DB.Calibrations.Where(c => c.Metadata.MicroscopeName == FullName);
            dbCals.ForEach(c => c.Metadata.IsActive = false);
            var extraCals = dbCals.Except(cals, Calibration.EqualityComparer);
            list.AddRange(cals);
            list.AddRange(extraCals);
            return list;
        }

        protected override void CommitSingleImpl(Calibration savedCal)
        {
            SaveCalibration(savedCal, true, true, false);
        }

        /// <summary>
        /// Deletes run before saves, so slots freed by deletions are already inactive when
        /// SaveCalibrations rewrites the list.
        /// </summary>
        protected override void CommitChangesImpl(IEnumerable<Calibration> savedCals, IEnumerable<Calibration> deletedCals)
        {
            foreach (Calibration cal in deletedCals)
            {
                DeleteCalibration(cal);
            }
            SaveCalibrations(savedCals.ToList(), true, true);
        }

        /// <summary>
        /// Uses the host's version when GetVersion succeeds and otherwise falls back to the base
        /// implementation.
        /// </summary>
        public override System.Version CurrentFirmware
        {
            get
            {
                Version version;
                if (_deviceHost != null && _deviceHost.GetVersion(out version))
                    return version;
                return base.CurrentFirmware;
            }
        }
        /// <summary>
        /// Maps the device's model string, trimmed and upper-cased, to a bundled firmware resource.
        /// Unknown models and missing resources give 0.0.0.0.
        /// </summary>
        public override System.Version NewFirmware
        {
            get
            {
                string serialNumber;
                if (_deviceHost.GetModel(out serialNumber) && serialNumber != null)
                {
                    switch (serialNumber.Trim().ToUpperInvariant())
                    {
                        case "P5000I":
                            if (FirmwareResources.Dolphin != null)
                                return FirmwareResources.Dolphin.Version;
                            break;
                        case "P5000I-V":
                            if (FirmwareResources.DolphinVZ != null)
                                return FirmwareResources.DolphinVZ.Version;
                            break;
                        case "BUFEO":
                            if (FirmwareResources.Bufeo != null)
                                return FirmwareResources.Bufeo.Version;
                            break;
                        case "BUFEO-V":
                            if (FirmwareResources.BufeoVZ != null)
                                return FirmwareResources.BufeoVZ.Version;
                            break;
                        case "DELPHIN":
                            if (FirmwareResources.Boto != null)
                                return FirmwareResources.Boto.Version;
                            break;
                        case "DELPHIN-V":
                            if (FirmwareResources.BotoVZ != null)
                                return FirmwareResources.BotoVZ.Version;
                            break;
                        case "CHUM":
                            if (FirmwareResources.Chum != null)
                                return FirmwareResources.Chum.Version;
                            break;

                    }
                }
                return new Version(0, 0, 0, 0);
            }
        }
        public override bool FirmwareUpgradeAvailable
        {
            get
            {
                return (NewFirmware > CurrentFirmware);
            }
        }

        /// <summary>
        /// Static, so a serial remembered before an upgrade still applies to the new instance
        /// created after the device reconnects; Initialize consumes it once.
        /// </summary>
        static string _deviceToUpdate = null;

        /// <summary>
        /// For firmware with major 1, minor below 5 and revision up to 860, the serial is
        /// remembered so the next Initialize of that device runs the upgrade again and resets the
        /// device. The result is true only when the host reports FirmwareResult.Success.
        /// </summary>
        public override bool UpgradeFirmware()
        {
            if (CurrentFirmware.Major == 1 && CurrentFirmware.Minor < 5 && CurrentFirmware.Revision <= 860)
            {
                _deviceToUpdate = this.SerialNumber;
            }
            return _deviceHost.UpdateFirmware(CurrentFirmware) == FirmwareResult.Success;
        }

        /// <summary>
        /// Without a calibration the base value is 0.5. Low magnification doubles the calibration's
        /// value and high magnification uses it as is, and live video at standard frame size
        /// doubles it again. For example, a calibration of 0.25 gives 1.0 for low magnification
        /// live STD and 0.25 for a high magnification still.
        /// </summary>
        public override double GetMicronsPerPixel(FiberChek.MagnificationType mag, bool isLiveVideo)
        {
            double retval = 1.0 / 2.0;
            if (Calibration != null)
            {
                if (mag == FiberChek.MagnificationType.Low)
                    retval = Calibration.MicronsPerPixel * 2.0;
                else
                    retval = Calibration.MicronsPerPixel;
            }
            if (isLiveVideo && _deviceHost.FrameSize == LiveVideoParameters.STD)
            {
                retval *= 2.0;
            }
            return retval;
        }


        #region Upload and Download calibrations

        #region FC Mobile support
        public bool GetFCMobileEnabled(out bool status)
        {
            return _deviceHost.GetFCMobileEnabled(out status);
        }

        public bool IsFCMobileEnabled
        {
            get { return _deviceHost.IsFCMobileEnabled; }
        }

        public bool IsPassFailEnabled
        {
            get { return _deviceHost.IsPassFailEnabled; }
        }

        public bool IsUSBVideoEnabled
        {
            get { return _deviceHost.IsUSBVideoEnabled; }
        }

        #endregion

        #endregion

        /// <summary>
        /// Re-selects the device slot matching the current calibration name once the device is
        /// unlocked.
        /// </summary>
        public void OnDeviceUnlocked()
        {
            UpdateLighting();
        }

        /// <summary>
        /// Runs Initialize first, which is a no-op once it has succeeded. The host is then asked
        /// for calibrations until a non-null dictionary comes back. A failed load puts the device
        /// on the full-speed list, which resets its USB when the current speed is HS.
        /// </summary>
        public void LoadCalibrations()
        {
            Initialize();
            if (!m_CalsLoaded)
            {
                Dictionary<int, StoredCalibration> deviceCals;

                if (!_deviceHost.LoadCalibrations(out deviceCals))
                {
                    AddDeviceToFSList();
                }
                m_CalsLoaded = (deviceCals != null);
            }
        }
        /// <summary>
        /// Holds the serial recorded by Disconnect. Reconnect compares the reconnected device's
        /// serial with it, and it is empty until Disconnect runs.
        /// </summary>
        private string m_SerialNo = string.Empty;
        public void Disconnect()
        {
            _deviceHost.GetSerialNumber(out m_SerialNo);
        }
        /// <summary>
        /// Returns true only when the device connects and reports the same serial as at Disconnect.
        /// Even for a different serial, a connected device is re-initialized, video is turned on
        /// and a calibration change is raised.
        /// </summary>
        public bool Reconnect()
        {
            bool isSuccessful = false;
            _deviceHost.Connect();
            if (_deviceHost.IsConnected)
            {
                string serialNo;
                _deviceHost.GetSerialNumber(out serialNo);
                isSuccessful = (m_SerialNo == serialNo);
                NeedsInitialization = true;
                Initialize();
                _deviceHost.VideoState = true;
                OnCalibrationChanged();
            }
            return isSuccessful;
        }
        /// <summary>
        /// Returns without starting video when disconnected or when Initialize fails. Otherwise it
        /// syncs magnification, resumes auto-centering, turns video on and re-applies the device
        /// zoom if it no longer matches. It then pushes the fiber center and, outside calibration
        /// mode, selects lighting and updates auto-center state.
        /// </summary>
        protected override void OnStartVideoImpl()
        {
            if (!IsConnected)
                return;

            if (!Initialize())
                return;

            if (!_deviceHost.IsUnlocked)
            {
                _deviceHost.TryUnlock();
            }

            Magnification = _deviceHost.Magnification == ZoomLevel.High ? FiberChek.MagnificationType.High : FiberChek.MagnificationType.Low;
            SuspendAutoCenter(false);
            _deviceHost.VideoState = true;
            if ((_deviceHost.Magnification == ZoomLevel.High && Magnification != FiberChek.MagnificationType.High) ||
                (_deviceHost.Magnification == ZoomLevel.Low && Magnification != FiberChek.MagnificationType.Low))
                Magnification = _deviceHost.Magnification == ZoomLevel.High ? FiberChek.MagnificationType.High : FiberChek.MagnificationType.Low;

            if (!_deviceHost.IsUnlocked)
            {
                _deviceHost.TryUnlock();
            }

            _UpdateDeviceFiberCenter();


            if (!IsInCalibrationMode)
            {
                UpdateLighting();
                UpdateIsAutoCenterActive();
            }
        }


        /// <summary>
        /// A failed unlock puts the device on the full-speed list, and a successful one takes it
        /// off again.
        /// </summary>
        bool UnlockDevice()
        {
            bool retval = _deviceHost.TryUnlock();

            if (!retval)
            {
                AddDeviceToFSList();
            }
            else
            {
                RemoveDeviceFromFSList();
            }

            return retval;
        }

        /// <summary>
        /// Acts only at high USB speed and only once per connection path. It records the path,
        /// marks the host as not responding and asks for a USB reset with "FS". Later failures on a
        /// listed path do nothing until RemoveDeviceFromFSList runs.
        /// </summary>
        void AddDeviceToFSList()
        {
            if (!m_ForceFSDevices.Contains(_deviceHost.ConnectionPathID.ToString()))
            {
                if (_currentUSBSpeed == USBSpeed.HS)
                {
                    m_ForceFSDevices.Add(_deviceHost.ConnectionPathID.ToString());
                    _deviceHost.IsNotResponding = true;
                    _deviceHost.ResetUSB("FS");
                }
            }
        }

        void RemoveDeviceFromFSList()
        {
            if (_currentUSBSpeed == USBSpeed.HS)
            {
                if (m_ForceFSDevices.Contains(_deviceHost.ConnectionPathID.ToString()))
                {
                    m_ForceFSDevices.Remove(_deviceHost.ConnectionPathID.ToString());
                }
            }
        }

        /// <summary>
        /// Runs the device setup once while NeedsInitialization is true and returns false only when
        /// the unlock fails, so the next call tries again. The setup covers contrast, USB speed,
        /// capture centering, focus reporting, magnification, capture button mode, any pending
        /// firmware upgrade, the USB enumeration timeout and connection settings.
        /// </summary>
        bool Initialize()
        {
            bool retval = true;
            if (NeedsInitialization)
            {
                if (UnlockDevice())
                {
                    _deviceHost.EnhanceUSBContrast = _micOptions.EnhanceUSBContrast;

                    _deviceHost.GetSpeed(out _currentUSBSpeed);

                    _deviceHost.FindCenterOnCapture = true;
                    _deviceHost.AdvancedFocus = false;
                    // P5000_T devices left in forced full-speed mode are switched back.
                    if (_deviceHost.HardwareType == DolphinHardwareType.P5000_T && _deviceHost.ForceUSBFS)
                    {
                        _deviceHost.ForceUSBFS = false;
                    }
                        
                    string modelInfo;
                    _deviceHost.GetModel(out modelInfo);
                    // An empty model string is treated like a failed unlock and puts the device on
                    // the full-speed list.
                    if (MiscUtils.IsNullOrEmpty(modelInfo))
                    {
                        AddDeviceToFSList();
                    }

                    _deviceHost.SendFocus = true;
                    _deviceHost.Magnification = Magnification == MagnificationType.High ? ZoomLevel.High : ZoomLevel.Low;
                    SetCaptureButtonMode(CaptureButtonMode.CAPTURE);

                    // The pending serial is cleared before upgrading, so the upgrade and reset run
                    // only once even though Reset may lead to another Initialize.
                    if (_deviceToUpdate != null && String.Compare(_deviceToUpdate, SerialNumber, true) == 0)
                    {
                        _deviceToUpdate = null;
                        UpgradeFirmware();
                        Reset();
                    }

                    // The enumeration timeout command is only sent to firmware that supports it,
                    // judged by model and minimum version. A numeric "USBTimeout P5ki" setting
                    // wins, "DisableUSBTimeout" gives 0, and otherwise wired connections get 5000
                    // and wireless gets nothing. For example, a setting of "2000" sends "USBENUM
                    // TIMEOUT 2000".
                    bool is1630Supported = false;
                    if (modelInfo != null && modelInfo.ToLowerInvariant().Contains("p5000i"))
                    {
                        is1630Supported = (CurrentFirmware >= new Version("1.6.1124.2067"));
                    }
                    else if (modelInfo != null && modelInfo.ToLowerInvariant().Contains("bufeo"))
                    {
                        is1630Supported = (CurrentFirmware >= new Version("1.6.168.2067"));
                    }
                    else if (modelInfo != null && modelInfo.ToLowerInvariant().Contains("chum"))
                    {
                        is1630Supported = true;
                    }
                    if (is1630Supported)
                    {
                        int usbTimeout = MiscUtils.TryParseInt(FCProEnvironment.GetString("USBTimeout P5ki"), -1);
                        if (usbTimeout < 0 && FCProEnvironment.GetBool("DisableUSBTimeout"))
                        {
                            usbTimeout = 0;
                        }
                        if (usbTimeout >= 0)
                        {
                            _deviceHost.SendCommand("USBENUM TIMEOUT " + usbTimeout.ToInvariantString());
                        }
                        else if (!ConnectionType.HasFlag(ConnectionType.Wireless))
                        {
                            _deviceHost.SendCommand("USBENUM TIMEOUT 5000");
                        }
                    }
                    // Called without delay here, so frame size and compression are set before
                    // initialization is marked complete.
                    OnConnectionTypeChanged();
                    NeedsInitialization = false;
                }
                else
                {
                    retval = false;
                }
            }
            return retval;
        }

        /// <summary>
        /// Auto-centering is suspended so timer ticks do not pan a stopped device.
        /// </summary>
        protected override void OnStopVideo()
        {
            if (_deviceHost.VideoState)
                _deviceHost.VideoState = false;

            SuspendAutoCenter(true);
        }

        protected override void OnStandby()
        {
            StopVideo();
        }

        /// <summary>
        /// Only the disconnected transition reaches the host; connecting is done elsewhere, for
        /// example by Reconnect.
        /// </summary>
        protected override void OnIsConnectedChanged()
        {
            if (!IsConnected)
            {
                _deviceHost.Disconnect();
            }
        }


        /// <summary>
        /// Turns video on, picks a still capture type for the current magnification and blocks in
        /// GrabImage for up to 15 seconds. On success it adds metadata, enhancing only when USB
        /// contrast is OFF or LIVE, and copies live focus values instead of computing focus. On
        /// failure it resets the capture state and device centering and returns null.
        /// </summary>
        public override MicroscopeFrameData Capture(bool findHole)
        {
            _deviceHost.VideoState = true;
            _deviceHost.StillImageCapture =
                (Magnification == FiberChek.MagnificationType.High) ? StillImageCaptureType.HIGH : StillImageCaptureType.LOW;

            GrabImage();

            MicroscopeFrameData frame = null;
            if (m_CurrentGrabInfo != null && m_CurrentGrabInfo.Frame != null)
            {
                PopulateMetaData(_deviceHost.EnhanceUSBContrast == ImageContrast.OFF || _deviceHost.EnhanceUSBContrast == ImageContrast.LIVE, findHole, false);

                frame = m_CurrentGrabInfo.Frame;
            }
            else
            {
                m_StillImageState = StillImageState.None;
                _deviceHost.FindCenterOnCapture = true;
                _deviceHost.VideoState = true;
            }

            return frame;
        }


        /// <summary>
        /// Always false here.
        /// </summary>
        public override bool CalcFocus
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Used for the two captures in the repeated-capture inspection path. It always runs hole
        /// finding and never enhances the image. It returns null when nothing was captured.
        /// </summary>
        private MicroscopeFrameData CaptureInspectionImage()
        {
            GrabImage();
            m_StillImageState = StillImageState.None;
            if (m_CurrentGrabInfo != null)
            {
                PopulateMetaData(false, true, false);
                return m_CurrentGrabInfo.Frame;
            }
            return null;
        }

        /// <summary>
        /// Fills a captured frame's metadata. It sets the fiber circle, either from the device
        /// result or from the tracker, and the focus values, either computed or copied from live
        /// video, and it stamps magnification, microscope identity, sensor and capture size. It
        /// does nothing when no frame was captured.
        /// </summary>
        private void PopulateMetaData(bool enhanceimage, bool findHole, bool calcFocus)
        {
            if (m_CurrentGrabInfo != null && m_CurrentGrabInfo.Frame != null)
            {
                MicroscopeFrameData frame = m_CurrentGrabInfo.Frame;
                if (findHole)
                {
                    // The device's circle is used only when the device found the center during
                    // capture and the P/Invoke hole finder is off. Its coordinates are divided by
                    // 10 and the radius kept, so (3200, 2400) becomes (320, 240). Otherwise the
                    // tracker finds the circle in the image.
                    frame.Metadata.FiberCircle = (_deviceHost.FindCenterOnCapture && _micOptions.DeviceAutoCenter && !_micOptions.UsePInvokeHoleFinder && frame.Metadata.FiberCircle != null) ?
                        new FiberCircle(frame.Metadata.FiberCircle.XCenter / 10.0, frame.Metadata.FiberCircle.YCenter / 10.0, frame.Metadata.FiberCircle.Radius) :
                                        _fiberCenter.Track(frame, Profile);
                }
                if (calcFocus)
                {
                    UpdateFocusSettings(FiberInfo, calibration, magnification == FiberChek.MagnificationType.High, false);
                    FiberCircle fc = (_fiberCenter.Known()) ? _fiberCenter.Last(frame) : null;
                    CalculateStillFocus(frame, fc);
                }
                else
                {
                    m_CurrentGrabInfo.Frame.Metadata.FocusQuality = FocusQuality;
                    m_CurrentGrabInfo.Frame.Metadata.FocusHighWaterMark = FocusQualityMax;
                    m_CurrentGrabInfo.Frame.Metadata.FocusRegion = FocusQualityRegion;
                }

                if (enhanceimage)
                {
                    ApplyImageEnhancement(frame);
                }
                frame.Metadata.Magnification = magnification;
                frame.Metadata.MicroscopeType = this.MicroscopeType;
                frame.Metadata.MicroscopeFullName = FullName;
                frame.Metadata.MicroscopeSensor = Sensor;
                frame.Metadata.CaptureFrameSize = new Size(frame.Width, frame.Height);
            }
        }

        /// <summary>
        /// Performs one still capture and blocks the calling thread until the image arrives, the
        /// host is disposed, or 15 seconds pass. At high magnification outside calibration mode,
        /// on-device center finding is turned off for the capture and then restored.
        /// m_CurrentGrabInfo stays null on timeout.
        /// </summary>
        private void GrabImage()
        {
            m_StillImageState = StillImageState.WaitingForStillImage;

            bool originalFindCenterValue = _deviceHost.FindCenterOnCapture;

            if (CurrentCalibrationMode == CalibrationMode.None && Magnification == FiberChek.MagnificationType.High)
            {
                _deviceHost.FindCenterOnCapture = false;
            }

            m_CurrentGrabInfo = null;
            PseudoWaitHandle handle = new PseudoWaitHandle();

            // The capture and wait run on a thread pool thread while the caller blocks on the
            // pseudo handle, which is set whether the wait succeeds, times out or throws.
            ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    _deviceHost.Capture();
                    WaitHandle.WaitAny(new WaitHandle[] { m_StillImageReceived, _abortAllWaitHandle }, 15000);
                }
                catch (Exception ex)
                {
                    // Exceptions are rethrown on the dispatcher wrapped in a ThreadException
                    // instead of being lost on the pool thread; the caller still returns with no
                    // frame.
                    _threadMarshaller.DispatcherBeginInvoke(new Action(() =>
                    {
                        throw new ThreadException(ex);
                    }));
                }

                handle.Set();
            });
            handle.WaitOne();

            if (_deviceHost.FindCenterOnCapture != originalFindCenterValue)
            {
                _deviceHost.FindCenterOnCapture = originalFindCenterValue;
            }
        }



        /// <summary>
        /// Runs only for a BTMDeviceHost with autofocus support and logs the result when one is
        /// returned.
        /// </summary>
        public override void CalibrateFocusMotor()
        {
            BTMDeviceHost btmDeviceHost = _deviceHost as BTMDeviceHost;
            if (SupportsAutoFocus && btmDeviceHost != null)
            {
                FocusMotorCalResult result;
                btmDeviceHost.CalibrateFocusMotor(out result);
                if (result != null)
                {
                    Logger.Info(result.ToString());
                }
            }
        }

        /// <summary>
        /// Moves the focus motor by a relative number of steps. P5000_Z and P5000_MX divide moves
        /// of 3 or more steps by 3 with integer truncation, so 7 becomes 2, −5 becomes −1 and 2
        /// stays 2. A ManualFocusStep event with no error is raised every time, even when nothing
        /// moved.
        /// </summary>
        public override void MoveFocusMotor(int steps)
        {
            ErrorCode error = ErrorCode.None;
            try
            {
                BTMDeviceHost btmDeviceHost = _deviceHost as BTMDeviceHost;
                if (SupportsAutoFocus && btmDeviceHost != null && steps != 0)
                {
                    if (Math.Abs(steps) >= 3)
                    {
                        if (_deviceHost.HardwareType == DolphinHardwareType.P5000_Z || _deviceHost.HardwareType == DolphinHardwareType.P5000_MX)
                        {
                            steps /= 3;
                        }
                    }
                    btmDeviceHost.FocusMotorMoveRel(steps);
                }
            }
            finally
            {
                RaiseAutoFocusEvent(AutoFocusEventType.ManualFocusStep, error);
             }
       }

        public override void ShowAdvancedDialog()
        {
            _deviceHost.ShowDiagnostics(true);
        }

        /// <summary>
        /// Produces a low and a high magnification image for inspection. Devices with repeated
        /// capture take two separate stills, centering the view on the low magnification circle
        /// between them. Other devices request both images at once and tell them apart by microns
        /// per pixel. The original magnification is restored in the finally block, and the returned
        /// code reports missing images or a missing hole.
        /// </summary>
        public ErrorCode GrabInspectionImages(ref MicroscopeFrameData lowMagImage, ref MicroscopeFrameData highMagImage, InspectionProfile profile)
        {
            MagnificationType originalMag = Magnification;
            ErrorCode error = ErrorCode.None;
            try
            {
                if (_deviceHost.SupportsRepeatedCapture)
                {
                    MicroscopeFrameData liveFrame = LastLiveFrame; // save the focus off before doinfg expensive exposure change.
                    SetupLowMagInspection();

                    MicroscopeFrameData lowMagFrame = CaptureInspectionImage();
                    if (lowMagFrame != null)
                    {
                        if (liveFrame != null)
                        {
                            lowMagFrame.Metadata.FocusQuality = liveFrame.Metadata.FocusQuality;
                            lowMagFrame.Metadata.FocusHighWaterMark = liveFrame.Metadata.FocusHighWaterMark;
                            lowMagFrame.Metadata.FocusRegion = liveFrame.Metadata.FocusRegion;
                        }
                        var circle = lowMagFrame.Metadata.FiberCircle;

                        // Without a circle, lowMagImage is left as the caller passed it and
                        // Inspection_FindHole is returned; no high magnification image is taken.
                        if (circle != null)
                        {
                            lowMagImage = lowMagFrame;
                            SetViewCenter(circle);
                            SetupHighMagInspection();
                            highMagImage = CaptureInspectionImage();
                            if (highMagImage == null)
                            {
                                error = ErrorCode.Inspection_NoImages;
                            }
                            else if (liveFrame != null)
                            {
                                highMagImage.Metadata.FocusQuality = liveFrame.Metadata.FocusQuality;
                                highMagImage.Metadata.FocusHighWaterMark = liveFrame.Metadata.FocusHighWaterMark;
                                highMagImage.Metadata.FocusRegion = liveFrame.Metadata.FocusRegion;
                            }
                        }
                        else
                        {
                            error = ErrorCode.Inspection_FindHole;
                        }
                        UpdateLighting();
                        Standby();
                    }
                    else
                    {
                        error = ErrorCode.Inspection_NoImages;
                    }
                }
                else
                {
                    bool gotFrame = false;
                    // For ribbon fiber the view is centered from a live low magnification frame
                    // before capture. If the microscope was at high magnification, it switches
                    // down and waits up to one second for a tracked frame. Other fiber types rely
                    // on the device finding the center during capture.
                    if (profile.FiberType == EVTARA.FIT.FiberChek.FiberType.Ribbon)
                    {
                        _deviceHost.FiberTracking = FiberTracking.LIVE;
                        _deviceHost.FindCenterOnCapture = false;

                        if (magnification == FiberChek.MagnificationType.High)
                        {
                            GoLowMag();

                            PseudoWaitHandle handle = new PseudoWaitHandle();
                            ThreadPool.QueueUserWorkItem(o =>
                                                         		{
                                                         			newFrameReceived.Reset();
                                                         			// Resetting the event and the throttle counter makes
                                                         			// the wait cover a full tracking interval after the
                                                         			// switch, so the frame examined comes from the new
                                                         			// magnification.
                                                         			_numFramesSinceLastCenterTrack = 0;
                                                         			gotFrame = newFrameReceived.WaitOne(1000);
                                                         			handle.Set();
                                                         		});
                            handle.WaitOne();
                        }
                        else
                            gotFrame = true;

                        if (gotFrame && LastLiveFrame != null)
                        {
                            FiberCircle circle = _fiberCenter.Find(LastLiveFrame, Profile);
                            if (circle != null)
                            {
                                SetViewCenter(circle);
                            }
                        }
                    }
                    else
                    {
                        _deviceHost.FiberTracking = FiberTracking.OFF;
                        _deviceHost.FindCenterOnCapture = true;
                    }
                    RequestInspectionImages();
                    if (m_InspectionImages.Count == 2)
                    {
                        int lowMagIndex = 0;
                        int highMagIndex = 1;
                        double mag0MicronsPerPixel = m_InspectionImages[0].Metadata.MicronsPerPixel;
                        double mag1MicronsPerPixel = m_InspectionImages[1].Metadata.MicronsPerPixel;
                        // The image with more microns per pixel is low magnification. When both
                        // are equal, index 0 stays low and index 1 high.
                        if (mag0MicronsPerPixel > mag1MicronsPerPixel)
                        {
                            lowMagIndex = 0;
                            highMagIndex = 1;
                        }
                        else if (mag0MicronsPerPixel < mag1MicronsPerPixel)
                        {
                            lowMagIndex = 1;
                            highMagIndex = 0;
                        }
                        lowMagImage = m_InspectionImages[lowMagIndex];
                        highMagImage = m_InspectionImages[highMagIndex];

                        if (lowMagImage != null)
                        {
                            lowMagImage.Metadata.Magnification = FiberChek.MagnificationType.Low;
                            lowMagImage.Metadata.MicroscopeType = this.MicroscopeType;
                            lowMagImage.Metadata.MicroscopeFullName = FullName;
                            lowMagImage.Metadata.MicroscopeSensor = Sensor;
                            lowMagImage.Metadata.CaptureFrameSize = new Size(lowMagImage.Width, lowMagImage.Height);
                            // The fiber circle is recomputed by the tracker on each returned
                            // image, replacing whatever the device reported.
                            lowMagImage.Metadata.FiberCircle = _fiberCenter.Track(lowMagImage, Profile);
                        }
                        if (highMagImage != null)
                        {
                            highMagImage.Metadata.Magnification = FiberChek.MagnificationType.High;
                            highMagImage.Metadata.MicroscopeType = this.MicroscopeType;
                            highMagImage.Metadata.MicroscopeFullName = FullName;
                            highMagImage.Metadata.MicroscopeSensor = Sensor;
                            highMagImage.Metadata.CaptureFrameSize = new Size(highMagImage.Width, highMagImage.Height);
                            highMagImage.Metadata.FiberCircle = _fiberCenter.Track(highMagImage, Profile);
                        }

                        // The list is cleared after the two references are taken, so the returned
                        // frames remain valid.
                        m_InspectionImages.Clear();
                    }
                    else
                    {
                        error = ErrorCode.Inspection_NoImages;
                    }
                    _deviceHost.FiberTracking = FiberTracking.LIVE;
                    Standby();
                }
            }
            finally
            {
                Magnification = originalMag;
            }
        
            return error;
        }

        /// <summary>
        /// Tries up to three times to receive both inspection images, waiting up to 15 seconds per
        /// attempt, so the worst case is about 45 seconds. It stops early when two images with
        /// different microns per pixel arrive, or when none arrived at all. One image, more than
        /// two, or two with equal values cause a retry.
        /// </summary>
        private void RequestInspectionImages()
        {
            int retryCount = 3;
            while (retryCount-- > 0)
            {

                PseudoWaitHandle handle = new PseudoWaitHandle();

                ThreadPool.QueueUserWorkItem(o =>
                {
                    try
                    {
                        _deviceHost.VideoState = true;
                        _deviceHost.StillImageCapture = StillImageCaptureType.BOTH;
                        // The list is cleared and the state set before Capture, so images from
                        // this request land in an empty list under the right state.
                        m_InspectionImages.Clear();
                        m_StillImageState = StillImageState.WaitingForInspectionImages;

                        _deviceHost.Capture();
                        WaitHandle.WaitAny(new WaitHandle[] { m_InspectionImagesReceived, _abortAllWaitHandle }, 15000);

                    }
                    catch (Exception ex)
                    {
                        _threadMarshaller.DispatcherBeginInvoke(new Action(() =>
                        {
                            throw new ThreadException(ex);
                        }));
                    }
                    handle.Set();
                });
                handle.WaitOne();

                if (m_InspectionImages.Count == 2)
                {
                    double mag0MicroPerPixel = m_InspectionImages[0].Metadata.MicronsPerPixel;
                    double mag1MicroPerPixel = m_InspectionImages[1].Metadata.MicronsPerPixel;
                    if (mag0MicroPerPixel != mag1MicroPerPixel)
                    {
                        break;
                    }

                }
                else if (m_InspectionImages.Count == 0)
                {
                    break;
                }

            }
            m_StillImageState = StillImageState.None;

        }

        /// <summary>
        /// Switches to high magnification, high stills and live tracking with on-device centering
        /// off. For a BTMDeviceHost both the live and still high exposures are set to the
        /// calibration's high magnification still exposure.
        /// </summary>
        public override void SetupHighMagInspection()
        {
            Magnification = FiberChek.MagnificationType.High;
            _deviceHost.StillImageCapture = StillImageCaptureType.HIGH;

            _deviceHost.FiberTracking = FiberTracking.LIVE;
            _deviceHost.FindCenterOnCapture = false;

            if (_deviceHost is BTMDeviceHost)
            {
                _deviceHost.HighExposure = Calibration.HighMagExposureStill;
                _deviceHost.HighExposureStill = Calibration.HighMagExposureStill;
            }
        }

        /// <summary>
        /// Mirrors SetupHighMagInspection for low magnification, setting live and still low
        /// exposures to the calibration's low magnification still exposure.
        /// </summary>
        public override void SetupLowMagInspection()
        {
            Magnification = FiberChek.MagnificationType.Low;
            _deviceHost.StillImageCapture = StillImageCaptureType.LOW;

            _deviceHost.FiberTracking = FiberTracking.LIVE;
            _deviceHost.FindCenterOnCapture = false;

            if (_deviceHost is BTMDeviceHost)
            {
                _deviceHost.Exposure = Calibration.LowMagExposureStill;
                _deviceHost.LowExposureStill = Calibration.LowMagExposureStill;
            }
        }



        /// <summary>
        /// The public overload always switches to high magnification after panning.
        /// </summary>
        public override void SetViewCenter(FiberCircle center)
        {
            SetViewCenter(center, true);
        }

        /// <summary>
        /// Converts the circle to absolute normalized coordinates and clamps each to 0.25 through
        /// 0.75, which keeps the pan within a quarter frame of center. It then sends the pixel
        /// offset to the device and updates the normalized pan. For example, x = 0.6 on a 640-wide
        /// frame gives a pan of 64 and PanX = (64 + 160) / 640 = 0.35; x = 0.9 is clamped to 0.75,
        /// giving 160 and PanX = 0.5.
        /// </summary>
        private void SetViewCenter(FiberCircle center, bool changeMagIfNecessary)
        {
            FiberCircle newFiberCenter = _fiberCenter.GetAbsoluteLocation(center);

            newFiberCenter.XCenter = Math.Min(Math.Max(newFiberCenter.XCenter, 0.25), 0.75);
            newFiberCenter.YCenter = Math.Min(Math.Max(newFiberCenter.YCenter, 0.25), 0.75);

            int panX = (int)((newFiberCenter.XCenter - 0.5) * liveFrameWidth);
            int panY = (int)((newFiberCenter.YCenter - 0.5) * liveFrameHeight);

            _deviceHost.PanX = panX;
            _deviceHost.PanY = panY;
            _deviceHost.UpdatePanXY();

            PanX = (panX + liveFrameWidth / 4) / liveFrameWidth;
            PanY = (panY + liveFrameHeight / 4) / liveFrameHeight;

            if (changeMagIfNecessary && Magnification != FiberChek.MagnificationType.High)
            {
                Magnification = FiberChek.MagnificationType.High;
            }

        }

        /// <summary>
        /// Returns the same frame without modifying it.
        /// </summary>
        public override MicroscopeFrameData ApplyImageEnhancement(MicroscopeFrameData image)
        {
            return image;
        }

        /// <summary>
        /// Runs device autofocus and blocks until the host returns. The started event is raised
        /// here except on P5000_Z and P5000_MX, and the finished event only when the result is
        /// Complete. It returns true whenever autofocus was attempted, whatever the result, and
        /// false when the device has no autofocus or is not a BTMDeviceHost.
        /// </summary>
        public override bool RunAutoFocus()
        {
            bool retval = false;
            if (SupportsAutoFocus && _deviceHost is BTMDeviceHost)
            {
                if ((_deviceHost.HardwareType != DolphinHardwareType.P5000_Z) && (_deviceHost.HardwareType != DolphinHardwareType.P5000_MX))
                {
                    RaiseAutoFocusEvent(AutoFocusEventType.AutoFocusStarted, ErrorCode.None);
                }

                AutoFocusResultCode ret = AutoFocusResultCode.Success;
                PseudoWaitHandle.RunAndWait(() =>
                                  {
                                      ret = ((BTMDeviceHost)_deviceHost).AutoFocus();
                                  });
                if (ret == AutoFocusResultCode.Complete)
                {
                    RaiseAutoFocusEvent(AutoFocusEventType.AutoFocusFinished, ErrorCode.None);
                }
                retval = true;
            }

            return retval;
        }
        /// <summary>
        /// Raised by the host after it autofocused on a newly inserted fiber; video is restarted
        /// before the finished event is raised.
        /// </summary>
        void sturgeon_AutoFocsedOnFiberInserted(object sender, EventArgs e)
        {
            StartVideo();
            RaiseAutoFocusEvent(AutoFocusEventType.AutoFocusFinished, ErrorCode.None);
        }

        /// <summary>
        /// Drops the next frames, recomputes auto-center state and sends the new zoom to the device
        /// only if it differs. It clears the last live frame so no stale magnification frame is
        /// used, turns video on for hosts without repeated capture, pushes the fiber center and
        /// ends the keep-on search.
        /// </summary>
        protected override void OnMagnificationChangedImpl()
        {
            IgnoreFrames = 4;
            UpdateIsAutoCenterActive();
            if ((_deviceHost.Magnification == ZoomLevel.Low && magnification != FiberChek.MagnificationType.Low) ||
                (_deviceHost.Magnification == ZoomLevel.High && magnification != FiberChek.MagnificationType.High))
            {
                switch (magnification)
                {
                    case FiberChek.MagnificationType.Low:
                        _deviceHost.Magnification = ZoomLevel.Low;
                        break;
                    case FiberChek.MagnificationType.High:
                        _deviceHost.Magnification = ZoomLevel.High;
                        break;
                }
            }
            lock (lastLiveFrameLock)
            {
                _lastLiveFrame = null;
            }
            if (!_deviceHost.SupportsRepeatedCapture)
            {
                _deviceHost.VideoState = true;
            }

            _UpdateDeviceFiberCenter();
            m_bKeepAutoCenterOn = false;

        }
        /// <summary>
        /// Leaving live video captures one still into LastCapturedImage before stopping, so the
        /// last view stays available as a captured image.
        /// </summary>
        protected override void OnIsLiveVideoChanged()
        {
            if (isLiveVideo)
            {
                SuspendAutoCenter(false);
                StartVideo();
            }
            else
            {
                SuspendAutoCenter(true);
                LastCapturedImage = Capture();
                StopVideo();
            }
        }

        /// <summary>
        /// Auto-centering is suspended for any calibration mode other than None.
        /// </summary>
        protected override void OnCalibrationModeChanged()
        {
            SuspendAutoCenter(calibrationMode != CalibrationMode.None);
        }

        /// <summary>
        /// Fiber tracking is turned off while lighting is calibrated and video is started so the
        /// calibration sees live frames.
        /// </summary>
        public override void EnterLightingCalMode()
        {
            base.EnterLightingCalMode();
            inLightingCalMode = true;

            _deviceHost.FiberTracking = FiberTracking.OFF;

            StartVideo();
        }

        /// <summary>
        /// Only acts if EnterLightingCalMode ran. It restarts video and turns live tracking back
        /// on, except on P5000_MX.
        /// </summary>
        public override void ExitLightingCalMode()
        {
            base.ExitLightingCalMode();
            if (inLightingCalMode)
            {
                StartVideo();
                if (_deviceHost.HardwareType != DolphinHardwareType.P5000_MX)
                {
                    _deviceHost.FiberTracking = FiberTracking.LIVE;
                }
                UpdateIsAutoCenterActive();
                inLightingCalMode = false;
            }
        }

        /// <summary>
        /// On P5000_Z and P5000_MX, USB contrast enhancement is turned off during calibration. On
        /// BTM hosts with autofocus, test-on-autofocus and autofocus-on-insert are saved and
        /// disabled so the device does not start them while calibrating.
        /// </summary>
        public override void EnterCalibrationMode()
        {
            base.EnterCalibrationMode();
            if (_deviceHost.HardwareType == DolphinHardwareType.P5000_Z || _deviceHost.HardwareType == DolphinHardwareType.P5000_MX)
            {
                _deviceHost.EnhanceUSBContrast = ImageContrast.OFF;
            }

            BTMDeviceHost btmDeviceHost = _deviceHost as BTMDeviceHost;
            if (SupportsAutoFocus && btmDeviceHost != null)
            {
                _deviceTestOnAutoFocus = btmDeviceHost.TestOnAutoFocus;
                _deviceAFOnInsert = btmDeviceHost.AutoFocusOnInsert;
                btmDeviceHost.TestOnAutoFocus = false;
                btmDeviceHost.AutoFocusOnInsert = false;
            }
        }

        /// <summary>
        /// Restores the contrast option and the saved autofocus flags. Without a prior
        /// EnterCalibrationMode the saved flags are their initial false values.
        /// </summary>
        public override void ExitCalibrationMode()
        {
            base.ExitCalibrationMode();
            if (_deviceHost.HardwareType == DolphinHardwareType.P5000_Z || _deviceHost.HardwareType == DolphinHardwareType.P5000_MX)
            {
                _deviceHost.EnhanceUSBContrast = _micOptions.EnhanceUSBContrast;
            }
            BTMDeviceHost btmDeviceHost = _deviceHost as BTMDeviceHost;
            if (SupportsAutoFocus && btmDeviceHost != null)
            {
                btmDeviceHost.TestOnAutoFocus = _deviceTestOnAutoFocus;
                btmDeviceHost.AutoFocusOnInsert = _deviceAFOnInsert;
            }
        }

        /// <summary>
        /// With software auto-centering, the timer runs only while auto-centering is active, and
        /// the device returns to live tracking when it stops. With device auto-centering, device
        /// tracking is set to OFF while active and to LIVE otherwise.
        /// </summary>
        protected override void OnIsAutoCenterActiveChanged()
        {
            lock (_autoCenterTimerLock)
            {
                if (!DeviceAutoCenter)
                {
                    m_autoCenterTimer.Enabled = IsAutoCenterActive;
                    if (!IsAutoCenterActive)
                    {
                        _deviceHost.FiberTracking = FiberTracking.LIVE;
                    }
                }
                else
                {
                    _deviceHost.FiberTracking =  IsAutoCenterActive ? FiberTracking.OFF : FiberTracking.LIVE;
                }
            }
            base.OnIsAutoCenterActiveChanged();
        }

        /// <summary>
        /// Ticks do nothing while suspended or when the device does its own auto-centering;
        /// otherwise one centering check runs under the timer lock.
        /// </summary>
        protected override void autoCenterTimer_Tick(object sender, ElapsedEventArgs e)
        {
            if (m_isAutoCenterSuspended)
            {
                return;
            }
            if (!DeviceAutoCenter)
            {
                lock (_autoCenterTimerLock)
                {
                    CheckLiveAutoCenter();
                }
            }
        }

        protected override void OnIsAutoCenterOnChanged()
        {
            UpdateIsAutoCenterActive();
        }

        /// <summary>
        /// Active requires a calibration whose fiber type allows auto-centering, the auto-center
        /// setting on and high magnification. m_bKeepAutoCenterOn overrides the setting and
        /// magnification checks. The lost-center count restarts each time.
        /// </summary>
        private void UpdateIsAutoCenterActive()
        {
            if (calibration != null)
            {
                IsAutoCenterActive = (IsAutoCenterOn && magnification == FiberChek.MagnificationType.High && IsFiberTypeValidForAutoCenter(calibration.FiberType)) || m_bKeepAutoCenterOn;
            }
            else
            {
                IsAutoCenterActive = false;
            }

            m_LostCenterCount = 0;
        }

        /// <summary>
        /// A non-null value also sends cladding diameter, core diameter and the converted fiber
        /// kind string to the device; null only reaches the base.
        /// </summary>
        public override FiberInfo FiberInfo
        {
            get
            {
                return base.FiberInfo;
            }
            set
            {
                base.FiberInfo = value;
                if (value != null)
                {
                    _deviceHost.CladdingDiameter = value.CladdingDiameter;
                    _deviceHost.CoreDiameter = value.CoreDiameter;
                    _deviceHost.FiberKind =  Inspection.PInvokeSupport.CLibSupport.ConvertFiberTypeToFiberKind(value.FiberType).ToString();
                }
            }
        }

        internal void SuspendAutoCenter(bool suspend)
        {
            m_isAutoCenterSuspended = suspend;
        }

        /// <summary>
        /// Runs on each software auto-center tick. If the tracker knows the center, it re-enables
        /// live tracking and pans when the fiber is too far from center. Otherwise it counts bright
        /// ticks and eventually drops to low magnification to find the fiber again.
        /// </summary>
        private void CheckLiveAutoCenter()
        {
            if (_fiberCenter.Known())
            {
                m_LostCenterCount = 0;
                m_bKeepAutoCenterOn = false;
                if (_deviceHost.FiberTracking != FiberTracking.LIVE)
                {
                    _deviceHost.FiberTracking = FiberTracking.LIVE;
                    _deviceHost.UpdatePanXY();
                }
                try
                {
                    FiberCircle fc = null;
                    lock (lastLiveFrameLock)
                    {
                        if (LastLiveFrame != null)
                        {
                            fc = _fiberCenter.Last(LastLiveFrame);
                        }
                    }

                    if (fc != null)
                    {
                        int xCenter = Convert.ToInt32(fc.XCenter + .5);
                        int yCenter = Convert.ToInt32(fc.YCenter + .5);

                        // The tolerance is 5% of the smaller frame side, for example 480 × 5 / 100
                        // = 24 pixels. The view is re-centered when either axis is off by more
                        // than that, and on every tick at low magnification.
                        int maxAllowedDeltaFromCenter = (int)(Math.Min(this.LiveFrameSize.Width, this.LiveFrameSize.Height) * 5.0 / 100.0);

                        if (Math.Abs(xCenter - (LiveFrameSize.Width / 2)) > maxAllowedDeltaFromCenter ||
                            Math.Abs(yCenter - (LiveFrameSize.Height / 2)) > maxAllowedDeltaFromCenter || Magnification == FiberChek.MagnificationType.Low)
                        {
                            SetViewCenter(fc, false);
                        }
                    }
                }
                catch (Exception e)
                {
                    FCProCore.Logger.Error(e.Message, e);
                }
            }
            else
            {
                // The bright count adds histogram bins from index 101 upward for the last live
                // frame, and stays 0 when there is no frame.
                uint BrightCount = 0;
                lock (lastLiveFrameLock)
                {
                    if (LastLiveFrame != null)
                    {
                        uint[] bins = Histogram.GetBins(LastLiveFrame.ImageBytes);
                        for (int i = 101; i < bins.Length; i++)
                        {
                            BrightCount += bins[i];
                        }
                    }
                }
                // Two bright ticks in a row are needed. The first such tick turns tracking off,
                // and later ones, with tracking already off and the device not at low
                // magnification, switch down once the count passes 5. Starting from tracking on,
                // the sixth consecutive bright pair switches to low magnification.
                if (BrightCount > 10000 && m_PrevAutoCenterBrightCount > 10000)
                {
                    m_LostCenterCount++;
                    if (_deviceHost.FiberTracking != FiberTracking.OFF)
                    {
                        _deviceHost.FiberTracking = FiberTracking.OFF;
                    }
                    else if (_deviceHost.Magnification != ZoomLevel.Low && m_LostCenterCount > 5)
                    {
                        _deviceHost.Magnification = ZoomLevel.Low;
                        m_bKeepAutoCenterOn = true;
                    }
                }
                // m_PrevAutoCenterBrightCount is updated only on ticks where no center is known.
                m_PrevAutoCenterBrightCount = BrightCount;
            }

        }

        /// <summary>
        /// Sends the profile only when inspection runs on the device. For the four listed hardware
        /// types, a profile carrying a DEVICEHANDLE is applied on the device by handle. Otherwise,
        /// including for other hardware, the profile is copied into an SCFInspectionProfile and
        /// sent.
        /// </summary>
        protected override void OnProfileChangedImpl()
        {
            if (PerformInspectionOnDevice)
            {
                object deviceProfileID = null;
                switch (_deviceHost.HardwareType)
                {
                    case DolphinHardwareType.P5000_FX:
                    case DolphinHardwareType.P5000_T:
                    case DolphinHardwareType.P5000_Z:
                    case DolphinHardwareType.P5000_MX:
                        deviceProfileID = Profile.GetFromPropertyBag("DEVICEHANDLE");
                        break;
                }
                if (deviceProfileID != null)
                {
                    _deviceHost.SendCommand("PROFILE APPLY " + deviceProfileID.ToString() + " NV");
                }
                else
                {
                    EVTARA.FIT.SmartClassFiber.SCFInspectionProfile p;
                    Profile.CopyTo(out p);
                    _deviceHost.SetProfile(p);
                }
            }
        }

        /// <summary>
        /// Selects the matching device slot, or sends microns per pixel doubled for calibrations
        /// the device does not hold. It then refreshes lighting and auto-center state and turns
        /// device focus reporting back on. A null calibration changes nothing.
        /// </summary>
        protected override void OnCalibrationChangedImpl()
        {
            if (calibration != null)
            {
                var sc = FindStoredCalibration(calibration.Name);
                if (sc != null)
                {
                    _deviceHost.SelectCalibration(sc.MemorySlot);
                }
                else
                {
                    // capture currently uses UMPP so need to force the cal here.
                    _deviceHost.UMPerPixel = calibration.MicronsPerPixel * 2.0;
                }
                UpdateLighting();
                UpdateIsAutoCenterActive();
                _deviceHost.SendFocus = true;
            }
        }

        protected override void OnLastCapturedImageChanged()
        {
        }

        protected override void OnIsCheckFiberInsertiontEnabledChanged()
        {
        }

        /// <summary>
        /// Repeats the slot lookup by calibration name and selects it; calibrations not stored on
        /// the device leave the selection alone.
        /// </summary>
        private void UpdateLighting()
        {
            if (calibration != null)
            {
                var sc = FindStoredCalibration(calibration.Name);
                if (sc != null)
                {
                    _deviceHost.SelectCalibration(sc.MemorySlot);
                }
            }
        }

        public bool LEDNormalize(out EVTARA.FIT.SmartClassFiber.LEDNormalizeResult result)
        {
            return _deviceHost.NormalizeLED(out result);
        }

        public void Reset()
        {
            _deviceHost.Reset();
        }

        public void ResetUSB(string param)
        {
            _deviceHost.ResetUSB(param);
        }

        /// <summary>
        /// The return value is the status read back from the device after sending the code, not the
        /// outcome of the send itself; the two methods below follow the same pattern.
        /// </summary>
        public bool EnableFCMobile(string code)
        {
            _deviceHost.EnableFCMobile(code);
            bool status;
            _deviceHost.GetFCMobileEnabled(out status);
            return status;
        }

        public bool EnablePassFail(string code)
        {
            _deviceHost.EnablePassFail(code);
            bool status;
            _deviceHost.GetPassFailEnabled(out status);
            return status;
        }

        public bool EnableUSBVideo(string code)
        {
            _deviceHost.EnableUSBVideo(code);
            bool status;
            _deviceHost.GetUSBVideoEnabled(out status);
            return status;
        }

        /// <summary>
        /// Returns null when the host reports failure.
        /// </summary>
        public SmartFiberFile GetCurrentCameraBuffer()
        {
            EVTARA.FIT.SmartClassFiber.SmartFiberFile image = null;
            if (!_deviceHost.GetCameraBuffer(ref image))
            {
                return null;
            }

            return image;
        }

        /// <summary>
        /// The focus region comes from the device's own green and yellow thresholds.
        /// </summary>
        protected override FocusRegion GetFocusRegionImpl(double focusValue)
        {
            return _focusBar.GetFocusRegion(focusValue, _deviceHost.GreenThreshold, _deviceHost.YellowThreshold);
        }

        /// <summary>
        /// adapterliveFrame is true only for live video at standard frame size, matching the extra
        /// doubling in GetMicronsPerPixel.
        /// </summary>
        protected override void UpdateFocusSettings(bool isLiveVideo, bool isHighMag)
        {
            bool adapterliveFrame = false;
            if (isLiveVideo)
            {
                adapterliveFrame = _deviceHost.FrameSize == LiveVideoParameters.STD;
            }

            UpdateFocusSettings(FiberInfo, calibration, isHighMag, adapterliveFrame);
        }

        /// <summary>
        /// Stops video, detaches the frame, still, button and magnification handlers and disposes
        /// the host. The host's Disposed event then sets _abortAllWaitHandle through
        /// deviceHost_Disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                StopVideo();
                if (_deviceHost != null)
                {
                    _deviceHost.NewVideoFrame -= OnVideoFrameReceived;
                    _deviceHost.NewStillImage -= OnNewStillImageReceived;
                    _deviceHost.CaptureButtonPressed -= OnDeviceCaptureButtonPressed;
                    _deviceHost.MagnificationChanged -= OnDeviceMagChanged;
                    _deviceHost.MagnificationButtonPressed -= OnDeviceMagnificationButtonPressed;

                    _deviceHost.Dispose();
                }
            }
        }

        public DolphinDeviceHost DolphinDevHost { get { return _deviceHost; } }

        /// <summary>
        /// Models starting with "P5000I" never need it. For the others, normalization is needed
        /// when the high shutter equals the expected value, 500 for the two model prefixes checked
        /// and 400 otherwise.
        /// </summary>
        public bool NeedsLEDNormalization
        {
            get
            {
                bool needled = false;
                string model;
                _deviceHost.GetModel(out model);
                model = model.ToUpper();
                if (model.StartsWith("P5000I"))
                {
                    return false;
                }
                
                int highShutter = _deviceHost.Exp1000Shutter;
                int expectedDelta = ((model.StartsWith("HD4I") || model.StartsWith("OLP-82")) ? 500 : 400);
                needled = (highShutter == expectedDelta);
                Logger.InfoFormat("LED Calibration {0} current values are Low Shutter {1} High Shutter {2}", needled ? "Needed" : "Not Needed", _deviceHost.Exp0Shutter, highShutter);
                return needled;
            }
        }

        /// <summary>
        /// Shutter values are read before normalizing, because normalization changes them. On a
        /// passing result, device calibrations not in the fixed list, or whose low magnification
        /// live exposure differs from the listed value, are scaled by the ratio of old to new
        /// shutter span. Example: old 400 − 100 = 300, new 520 − 120 = 400, factor 0.75.
        /// </summary>
        public bool PatchLEDandCals()
        {
            bool patch = true;
            int lowShutter = _deviceHost.Exp0Shutter;
            int highShutter = _deviceHost.Exp1000Shutter;
            if (NeedsLEDNormalization)
            {
                LEDNormalizeResult result;
                if (_deviceHost.NormalizeLED(out result))
                {
                    if (result.Pass)
                    {
                        Logger.InfoFormat("Normalization Results {0}", result.ToString());
                        // check the calibrations
                        List<Calibration> onboardCals = new List<Calibration>(
                            new Calibration[] {
                            new Calibration(null, "Standard Tips (with BAP1)", 0,0,0,0, 27.5, 0, 0, FiberChek.FiberType.Simplex ),
                            new Calibration(null, "Simplex Long Reach (-L) Tips", 0,0,0,0, 29.6, 0, 0, FiberChek.FiberType.Simplex ),
                            new Calibration(null, "Ribbon Tips", 0,0,0,0, 53.1, 0, 0, FiberChek.FiberType.Ribbon ),
                            new Calibration(null, "Ribbon Tips - Long Reach",0,0,0,0,69.0, 0, 0, FiberChek.FiberType.Ribbon ),
                            new Calibration(null, "Simplex Adapter (FMAE)",0,0,0,0, 27.5, 0, 0, FiberChek.FiberType.Simplex ),
                            new Calibration(null, "Ribbon Adapter (FMAE)",0,0,0,0, 45, 0, 0, FiberChek.FiberType.Simplex )
                        });
                        double factor = (highShutter - lowShutter) / (double)(result.HighShutter - result.LowShutter);
                        var calList = GetCalsFromDevice();
                        bool changed = false;
                        foreach (var cal in calList)
                        {
                            var oc = onboardCals.SingleOrDefault(e => string.Compare(e.Name, cal.Name, true) == 0);
                            if ((oc != null && oc.LowMagExposureLive != cal.LowMagExposureLive ) || oc == null)
                            {
                                Logger.InfoFormat("Changing Calibration {0} exposure from {1} to {2}", cal.Name, cal.LowMagExposureLive, cal.LowMagExposureLive * factor);
                                cal.LowMagExposureLive = cal.LowMagExposureLive * factor;
                                changed = true;
                            }
                        }
                        if (changed)
                        {
                            // All device calibrations are rewritten, not just the scaled ones,
                            // because SaveCalibrations marks every slot inactive first.
                            SaveCalibrations(calList.ToList(), true, true);
                        }
                    }
                    else
                    {
                        patch = false;
                        Logger.ErrorFormat("Unable to perform LED Normalization, result = {0}", result.ToString());
                    }
                }
            }
            else
            {
                Logger.InfoFormat("LED Already Calibrated, values are Low Shutter {0} High Shutter {1}", lowShutter, highShutter);
            }

            // False only when normalization ran but did not pass. It is true when normalization
            // was not needed, succeeded, or the NormalizeLED call itself returned false.
            return patch;
        }
        

        
        /// <summary>
        /// Cached after the first lookup for the listed hardware types. Unlisted types leave it
        /// null, so the switch runs on every read and the property returns false.
        /// </summary>
        private bool? _supports1Dot7Focus;
        public bool Supports1Dot7Focus
        {
            get
            {
                if (_supports1Dot7Focus == default(bool?))
                {
                    switch (_deviceHost.HardwareType)
                    {
                        case DolphinHardwareType.P5000_V:
                            _supports1Dot7Focus = (_deviceHost.FirmwareVersion >= new Version(1, 6, 1133, 2211));
                            break;

                        case DolphinHardwareType.P5000_I:
                            _supports1Dot7Focus = (_deviceHost.FirmwareVersion >= new Version(1, 6, 180, 2211));
                            break;

                        case DolphinHardwareType.P5000_M:
                            _supports1Dot7Focus = (_deviceHost.FirmwareVersion >= new Version(1, 6, 180, 2211));
                            break;

                        case DolphinHardwareType.P5000_MX_P:
                            _supports1Dot7Focus = true;
                            break;

                        case DolphinHardwareType.P5000_FX:
                            _supports1Dot7Focus = (_deviceHost.FirmwareVersion >= new Version(1, 6, 1059, 2211));
                            break;

                        case DolphinHardwareType.P5000_T:
                        case DolphinHardwareType.P5000_Z:
                        case DolphinHardwareType.P5000_MX:
                             _supports1Dot7Focus = true;
                             break;
                   }
                }
                return _supports1Dot7Focus ?? false;
            }

        }

        #region Testing events
        /// <summary>
        /// Raised when the device reports that a test started, whether the host or the device's own
        /// button started it.
        /// </summary>
        public event EventHandler TestStarted;
        public event EventHandler45<CombinedInspectionResult> TestFinshed;

        /// <summary>
        /// The running flag lets deviceHost_Disposed report a disconnection for tests started on
        /// the device.
        /// </summary>
        void deviceHost_TestStarted(object sender, EventArgs e)
        {
            _testRunningOnDevice = true;
            if (TestStarted != null)
            {
                TestStarted(this, e);
            }
        }

        /// <summary>
        /// Created anew by each RunInspection and set by deviceHost_TestFinished. It stays null
        /// until the first RunInspection.
        /// </summary>
        EventWaitHandle _testFinishedWaitEvent = null;
        CombinedInspectionResult _lastInspectionResult;
        /// <summary>
        /// A null package only clears the running flag; no result is built and no event is raised.
        /// </summary>
        void deviceHost_TestFinished(object sender, ImportedImagePackage package)
        {
            _testRunningOnDevice = false;
            if (package != null)
            {
                _lastInspectionResult = BuildInspectionResult(package);
                if (_testFinishedWaitEvent != null)
                    _testFinishedWaitEvent.Set();

                if (TestFinshed != null)
                {
                    TestFinshed(this, _lastInspectionResult);
                }
            }
        }

        /// <summary>
        /// A device-started test has _testRunningOnDevice true with _testRunningHostInitiated
        /// false; only that combination gets a synthetic disconnection result on disposal.
        /// </summary>
        bool _testRunningOnDevice = false;
        bool _testRunningHostInitiated = false;

        /// <summary>
        /// Starts a test and blocks for up to 100 seconds. Success means the finished event fired
        /// first. A disposal or timeout returns false with a new result coded
        /// Inspection_DevDisconnected.
        /// </summary>
        public bool RunInspection(out CombinedInspectionResult inspectioResult)
        {
            _testRunningHostInitiated = true;
            _testFinishedWaitEvent = new ManualResetEvent(false);
            _lastInspectionResult = inspectioResult = null;
            _deviceHost.TestFiber();

            // wait up to 100 seconds for test to finish
            bool retval = WaitHandle.WaitAny(new WaitHandle[] { _testFinishedWaitEvent, _abortAllWaitHandle }, (100 * 1000)) == 0;

            if (retval)
            {
                inspectioResult = _lastInspectionResult;
            }
            else
            {
                inspectioResult = new CombinedInspectionResult();
                inspectioResult.InspectionCode = ErrorCode.Inspection_DevDisconnected;
            }
            _testRunningHostInitiated = false;
            return retval;
        }

        /// <summary>
        /// Focus is the low magnification image's quality divided by 255, or the high magnification
        /// one when there is no low image; 204 gives 0.8. With neither, focus is double.MinValue.
        /// Device error codes map to ErrorCode values, and unlisted or Undefined codes become
        /// Inspection_UnknownError.
        /// </summary>
        private CombinedInspectionResult BuildInspectionResult(ImportedImagePackage package)
        {
            UserInfo info;
            CombinedInspectionResult retval;
            double focus = double.MinValue;
            FocusRegion region = FocusRegion.NONE;
            if (package.LowMagImage != null)
            {
                focus = package.LowMagImage.FocusQuality / 255.0;
            }
            else if (package.HighMagImage != null)
            {
                focus = package.HighMagImage.FocusQuality / 255.0;
            }
            region = _focusBar.GetFocusRegion(focus, _deviceHost.GreenThreshold, _deviceHost.YellowThreshold);

            var ret = EVTARA.FIT.FiberChek.Inspection.SCFInspectionConverter.BuildInspectionResult(package, out info, out retval, DateTime.Now, focus, region, Label, null);
            if (package.TestErrorCode == TestErrorCode.None)
            {
                if (ret && retval != null)
                {
                    retval.AuxInfoPersistent.Set("USERINFO", info);
                    // For the listed hardware types, the result's profile name is replaced by the
                    // current profile's name, preferring the low magnification result.
                    switch (DolphinDevHost.HardwareType)
                    {
                        case DolphinHardwareType.Dolphin:
                        case DolphinHardwareType.P5000_V:
                        case DolphinHardwareType.P5000_M:
                        case DolphinHardwareType.P5000_I:
                        case DolphinHardwareType.P5000_MX_P:
                            if (_profile != null)
                            {
                                if (retval.LowMagResult != null && retval.LowMagResult.Profile != null)
                                {
                                    retval.LowMagResult.Profile.Name = _profile.Name;
                                }
                                else if (retval.HighMagResult != null && retval.HighMagResult.Profile != null)
                                {
                                    retval.HighMagResult.Profile.Name = _profile.Name;
                                }
                            }
                            break;
                    }
                }
                else
                {
                    // A TestErrorCode of None with a failed conversion or null result still yields
                    // a result, coded Inspection_UnknownError.
                    retval = new CombinedInspectionResult();
                    retval.InspectionCode = ErrorCode.Inspection_UnknownError;
                }
            }
            else
            {
                retval = new CombinedInspectionResult();
                switch (package.TestErrorCode)
                {
                    case TestErrorCode.Undefined:
                    default:
                        retval.InspectionCode = ErrorCode.Inspection_UnknownError;
                        break;

                    case TestErrorCode.HighMagFocusTooLow:
                        retval.InspectionCode = ErrorCode.Inspection_HighMagFocusTooLow;
                        break;

                    case TestErrorCode.LowMagCentration:
                        retval.InspectionCode = ErrorCode.Inspection_LowMagCentration;
                        break;

                    case TestErrorCode.PasswordRequired:
                    case TestErrorCode.ProductFailAccessDenied:
                        retval.InspectionCode = ErrorCode.Inspection_AccessDenied;
                        break;

                    case TestErrorCode.HoleNotFound:
                        retval.InspectionCode = ErrorCode.Inspection_FindHole;
                        break;

                    case TestErrorCode.SpectralTimeout:
                        retval.InspectionCode = ErrorCode.Inspection_ImageFail;
                        break;

                    case TestErrorCode.Success:
                        retval.InspectionCode = ErrorCode.None;
                        break;
                }

            }

            return retval;
        }

        /// <summary>
        /// Converts each value of the host's last connector results into a
        /// RibbonConnectorCellState; null for non-BTM hosts.
        /// </summary>
        public RibbonConnectorCellState[] GetLastConnectorFiberStates()
        {
            BTMDeviceHost btmHost = this.DolphinDevHost as BTMDeviceHost;
            if (btmHost != null)
            {
                
                var cfs = btmHost.LastConnectorTestResults;
                List<RibbonConnectorCellState> retval = new List<RibbonConnectorCellState>();
                for (int i = 0; i < cfs.Length; ++i)
                {
                    var cv = (RibbonConnectorCellState)cfs[i];
                    retval.Add(cv);
                }
                return retval.ToArray();
            }
            return null;
        }

        /// <summary>
        /// Returns false with a null result for non-BTM or disconnected hosts, or when the host
        /// fails to fetch the test within the timeout.
        /// </summary>
        public bool GetConnectorFiberTest(int index, out CombinedInspectionResult result, int timeout)
        {
            BTMDeviceHost btmHost = this.DolphinDevHost as BTMDeviceHost;
            result = null;
            if (btmHost != null && btmHost.IsConnected)
            {
                ImportedImagePackage package;
                if (!btmHost.GetConnectorFiberTest(index, out package, timeout))
                {
                    return false;
                }

                result = BuildInspectionResult(package);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Null for non-BTM hosts, whose setter ignores the value.
        /// </summary>
        public OverlayMode? TestedImageOverlays
        {
            get
            {
                BTMDeviceHost btmHost = _deviceHost as BTMDeviceHost;
                if (btmHost != null)
                {
                    return btmHost.TestedImageOverlays;
                }
                return null;
            }
            set
            {
                BTMDeviceHost btmHost = _deviceHost as BTMDeviceHost;
                if (btmHost != null)
                {
                    btmHost.TestedImageOverlays = value;
                }
            }
        }

        void deviceHost_AutoFocusStarted(object sender, EventArgs e)
        {
            RaiseAutoFocusEvent(AutoFocusEventType.AutoFocusStarted, ErrorCode.None);
        }

        /// <summary>
        /// Maps the device's autofocus outcome to an error code. Hardware faults, step failures and
        /// no fiber each get their own code, and any other value, Complete included, reports no
        /// error.
        /// </summary>
        void deviceHost_AutoFocusFinished(object sender, AutoFocusResultCode value)
        {
            ErrorCode error = ErrorCode.None;
            switch (value)
            {
                case AutoFocusResultCode.MotorFail:
                case AutoFocusResultCode.IlluminatorFail:
                case AutoFocusResultCode.LostCamera:
                case AutoFocusResultCode.UpdateQuickLimits:
                case AutoFocusResultCode.AutoExpFail:
                case AutoFocusResultCode.NotConnected:
                    error = ErrorCode.AutoFocus_HardwareError;
                    break;
                case AutoFocusResultCode.NoSteps:
                case AutoFocusResultCode.BacklashError:
                case AutoFocusResultCode.UselessSteps:
                    error = ErrorCode.AutoFocus_UnknownError;
                    break;
                case AutoFocusResultCode.StandardMaximum:
                    error = ErrorCode.AutoFocus_NoFiber;
                    break;

            }
            RaiseAutoFocusEvent(AutoFocusEventType.AutoFocusFinished, error);
        }

        public override EVTARA.FIT.Communication.ConnectionType ConnectionType
        {
            get
            {
                return _deviceHost.ConnectionType;
            }
        }
        /// <summary>
        /// Releases every pending wait in this class through the abort handle. Host-started tests
        /// learn of the disconnection through RunInspection's wait, while device-started tests get
        /// a synthetic Inspection_DevDisconnected result through TestFinshed.
        /// </summary>
        void deviceHost_Disposed(object sender, EventArgs e)
        {
            _abortAllWaitHandle.Set();
            if (_testRunningOnDevice && !_testRunningHostInitiated)
            {
                CombinedInspectionResult result = new CombinedInspectionResult();
                result.InspectionCode = ErrorCode.Inspection_DevDisconnected;
                if (TestFinshed != null)
                {
                    TestFinshed(this, result);
                }
            }
        }

        #endregion

        #region Still Image progress

        /// <summary>
        /// Raised for every still image the host delivers, including inspection captures and stills
        /// nobody requested.
        /// </summary>
        public event EventHandler45<MicroscopeFrameData> StillImageReceived;

        /// <summary>
        /// Subscriptions go straight to the host's event, so handlers receive the host as sender
        /// and stay attached to the host, not to this object.
        /// </summary>
        public event EventHandler<ProgressEventArgs> StillImageProgress
        {
            add
            {
                _deviceHost.StillImageProgress += value;
            }
            remove
            {
                _deviceHost.StillImageProgress -= value;
            }
        }

        public event EventHandler<ProgressEventArgs> FeatureMapProgress
        {
            add { _deviceHost.FeatureMapProgress += value; }
            remove { _deviceHost.FeatureMapProgress -= value; }
        }

        public event EventHandler<ProgressEventArgs> InspectionXmlProgress
        {
            add { _deviceHost.InspectionXmlProgress += value; }
            remove { _deviceHost.InspectionXmlProgress -= value; }
        }
        #endregion
    }
}
