/*
 * Wraps one connected inspection device as a set of named properties, commands, functions and
 * events, all built and registered with the base host in the constructor and then exposed as typed
 * .NET members. The constructor connects, works out the hardware type from the reported model
 * string and sends a few start-up queries. Most getters read a cached value and ask the device
 * only when nothing is cached yet, returning a fixed fallback when that query fails. The stored
 * hardware type and the firmware version then decide which features are queried, sent or simply
 * reported as on. Incoming device messages are turned into .NET events, and calibration work runs
 * as ordered command-and-echo exchanges whose timeouts grow while the device reports being busy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using EVTARA.FIT.Devices;
using EVTARA.FIT.DotNetCommons;


namespace EVTARA.FIT.SmartClassFiber
{
  /// <summary>
  /// Member state lives in the device property objects; the host adds its own small caches: the
  /// hardware type, the last calibration index sent, the last profile sent, the last test error
  /// code and whether repeated capture is supported.
  /// </summary>
  public class DolphinDeviceHost : SCFDeviceHostBase, IDisposable
  {
    /// <summary>
    /// Static, so the one list is shared by every host instance; it starts empty.
    /// </summary>
    public static List<string> ForceUSBFSDevices = new List<string>() {};

    /// <summary>
    /// The minimum version that NTSC is supported on
    /// </summary>
    public static Version MinNTSCVersion = new Version(1, 1, 0, 508);

    /// <summary>
    /// The minimum version that remote sensing is supported on
    /// </summary>
    public static Version MinRSUVersion = new Version(1, 2, 107, 1045);

    /// <summary>
    /// Default calibration load timeout
    /// </summary>
    private const int LoadCalsTimeout = 10000;
    /// <summary>
    /// Asked for only when _supportsRepeatedCapture has no value yet, because the constructor sets
    /// that field directly for some hardware types.
    /// </summary>
    private readonly ReadOnlyDeviceProperty<bool> _SupportsRepeatedCapture;
    protected DeviceProperty<bool> _Video;
    private DeviceProperty<double> _Exposure;
    private DeviceProperty<double> _HighExposure;
    private DeviceProperty<double> _HighExposureStill;
    private DeviceProperty<double> _LowExposureStill;
    private DeviceProperty<ZoomLevel> _Magnification;
    private DeviceProperty<FiberTracking> _FiberTracking;
    private DeviceProperty<bool> _CenterTracking;
    private DeviceProperty<LiveVideoParameters> _LiveFrameSize;
    private DeviceProperty<bool> _ForceUSBFS;
    private DeviceProperty<double> _NTSCCladdingDiameter;
    private DeviceProperty<string> _NTSCFiberKind;
    private DeviceProperty<double> _NTSCMicronsPerPixel;
    private DeviceProperty<bool> _isNoAnalogBufeo;
    private DeviceProperty<ImageContrast> _EnhanceUSBContrast;
    private DeviceProperty<bool> _FindCenterOnCapture;
    private DeviceProperty<bool> _SendFocus;
    private DeviceProperty<bool> _AdvancedFocus;
    private DeviceProperty<StillImageCaptureType> _StillImageCapture;
    private DeviceProperty<CaptureButtonMode> _CaptureButtonMode;
    private DeviceProperty<int> _PanY;
    private DeviceProperty<int> _PanX;
    private DeviceProperty<double> _UMPerPixel;
    private DeviceProperty<double> _CladdingDiameter;
    private DeviceProperty<double> _CoreDiameter;
    private DeviceProperty<string> _FiberKind;
    private DeviceProperty<FiberCenter> _FiberCenter;
    private DeviceProperty<bool> _InspectOutsideZones;
    private readonly ReadOnlyDeviceProperty<bool> _FCMobileEnabled;
    private readonly ReadOnlyDeviceProperty<bool> _PassFailEnabled;
    private readonly ReadOnlyDeviceProperty<bool> _USBVideoEnabled;
    private readonly ReadOnlyDeviceProperty<bool> _HSFailure;
    private readonly ReadOnlyDeviceProperty<int> _ResetCount;
    private readonly ReadOnlyDeviceProperty<int> _GreenThreshold;
    private readonly ReadOnlyDeviceProperty<int> _YellowThreshold;
    private readonly ReadOnlyDeviceProperty<USBAppState> _usbAppState;
    private DeviceProperty<USBConnectMode> _USBConnectMode;
    private DeviceCommand _Reset;
    private DeviceCommand _Capture;
    private DeviceCommand _Calibrations;
    private DeviceCommand<int> _SelectCalibration;
    private DeviceFunction<StoredCalibration, string> _UpdateCalibrationParameter;
    private DeviceCommand<SCFInspectionProfile> _setProfileCmd;
    private DeviceCommand _testFiberCmd;
    private DeviceCommand<string> _EnablePassFail;
    private DeviceCommand<string> _EnableFCMobile;
    private DeviceCommand<string> _EnableUSBVideo;
    private DeviceFunction<Dictionary<int, StoredCalibration>, string> _EchoLoadCalibrationsComplete;
    private DeviceFunction<bool, string> _EchoSaveCalibrationComplete;
    private DeviceFunction<ImportedImagePackage, string> _EchoRunInspectionComplete;
    private DeviceEvent<VideoImage> _VideoFrameReceivedEvent;
    private DeviceEvent<byte> _MagButtonPressedEvent;
    private DeviceEvent<byte> _CaptureButtonPressedEvent;
    private DeviceEvent<VideoImage> _StillImageReceivedEvent;
    private DeviceFunction<LEDNormalizeResult> _LEDNormalize;
    private DeviceFunction<byte, int> _Memory;
    private readonly ReadOnlyDeviceProperty<int> _Exp0Shutter;
    private readonly ReadOnlyDeviceProperty<int> _Exp1000Shutter;
    private readonly DeviceEvent<VideoImage> _featureMapReceivedDeviceEvent;
    private readonly DeviceEvent<string> _inspectionResultReceivedDeviceEvent;
    private readonly DeviceEvent<ImportedImagePackage> _testFinishedDeviceEvent;

    /// <summary>
    /// Dictionary of device calibrations where the key is the memory slot on the device.  Available
    /// through device events or in order to force a reload use LoadCalibrations
    /// </summary>
    public Dictionary<int, StoredCalibration> DeviceCalibrations { get; private set; }
    
    public event EventHandler<VideoImageEventArgs> NewVideoFrame;
    public event EventHandler<VideoImageEventArgs> NewStillImage;
    public event EventHandler<VideoImageEventArgs> FeatureMapReceived;
    public event EventHandler<InspectionReportEventArgs> InspectionResultReceived;
    public event Action MagnificationChanged;
    public event Action CaptureButtonPressed;
    public event Action MagnificationButtonPressed;
    public event Action LiveVideoModeChanged;
    public event EventHandler45<ImportedImagePackage> TestFinished;
    public event EventHandler<ProgressEventArgs> StillImageProgress;
    public event EventHandler<ProgressEventArgs> FeatureMapProgress;
    public event EventHandler<ProgressEventArgs> InspectionXmlProgress;
    private DeviceEvent<Tuple<int,int>> _stillImageProgressEvent;
    private DeviceEvent<Tuple<int, int>> _featureMapProgressEvent;
    private DeviceEvent<Tuple<int, int>> _inspectionXmlProgressEvent;

    public int GreenThreshold
    {
      get { return _GreenThreshold.Value; }
    }

    public int YellowThreshold
    {
      get { return _YellowThreshold.Value; }
    }


    /// <summary>
    /// Casts to IDeviceInterface so both public constructors go through the same protected
    /// constructor.
    /// </summary>
    public DolphinDeviceHost(SCFDeviceInterfaceBase2 deviceInterface)
       : this(deviceInterface as IDeviceInterface)
    {
    }

    public DolphinDeviceHost(SCFDeviceInterfaceBase deviceInterface)
      : this(deviceInterface as IDeviceInterface)
    {
    }

    /// <summary>
    /// -1 stands for "nothing sent yet", so the first SelectCalibration call always goes to the
    /// device; the exposure setters put it back to -1 as well.
    /// </summary>
    private int _lastSentCalIndex = -1;

    /// <summary>
    /// Build and register every member, attach the message handlers, connect, then set the hardware
    /// type from the model before any version-gated query runs. Calls later in this body
    /// (pass/fail, USB video) branch on _hardwareType, so the model check must come first.
    /// </summary>
    protected DolphinDeviceHost(IDeviceInterface deviceInterface)
      : base(deviceInterface)
    {
      _Exp0Shutter = new ReadOnlyDeviceProperty<int>("Exp0Shutter", "Exp0Shutter", _deviceInterface, _abortAllWaitingHandle);
      _Exp1000Shutter = new ReadOnlyDeviceProperty<int>("Exp1000Shutter", "Exp1000Shutter", _deviceInterface, _abortAllWaitingHandle);
      _Video = new DeviceProperty<bool>("VideoState", "Video", _deviceInterface, _abortAllWaitingHandle);
      _Exposure = new DeviceProperty<double>("Exposure", "Exposure", _deviceInterface);
      _HighExposure = new DeviceProperty<double>("HighExposure", "HighExposure", _deviceInterface);
      _LowExposureStill = new DeviceProperty<double>("LowExposureStill", "LowExposureStill", _deviceInterface);
      _HighExposureStill = new DeviceProperty<double>("HighExposureStill", "HighExposureStill", _deviceInterface);
      _Magnification = new DeviceProperty<ZoomLevel>("Magnification", "Magnification", _deviceInterface);
      _FiberTracking = new DeviceProperty<FiberTracking>("FiberTracking", "FiberTracking", _deviceInterface);
      _CenterTracking = new DeviceProperty<bool>("CenterTracking", "CenterTracking", _deviceInterface);
      _ForceUSBFS = new DeviceProperty<bool>("ForceUSBFS", "ForceUSBFS", _deviceInterface);
      _LiveFrameSize = new DeviceProperty<LiveVideoParameters>("LiveFrameSize", "LiveFrameSize", _deviceInterface);
      _NTSCCladdingDiameter = new DeviceProperty<double>("NTSCCladdingDiameter", "NTSCCladdingDiameter", _deviceInterface);
      _NTSCFiberKind = new DeviceProperty<string>("NTSCFiberKind", "NTSCFiberKind", _deviceInterface);
      _NTSCMicronsPerPixel = new DeviceProperty<double>("NTSCMicronsPerPixel", "NTSCMicronsPerPixel", _deviceInterface);
      _isNoAnalogBufeo = new DeviceProperty<bool>("IsNoAnalogBufeo", "IsNoAnalogBufeo", _deviceInterface);
      _EnhanceUSBContrast = new DeviceProperty<ImageContrast>("EnhanceUSBContrast", "EnhanceUSBContrast", _deviceInterface);
      _SupportsRepeatedCapture = new ReadOnlyDeviceProperty<bool>("SupportsRepeatedCapture", "SupportsRepeatedCapture", _deviceInterface);
      _FindCenterOnCapture = new DeviceProperty<bool>("FindCenterOnCapture", "FindCenterOnCapture", _deviceInterface);
      _SendFocus = new DeviceProperty<bool>("SendFocus", "SendFocus", _deviceInterface);
      _AdvancedFocus = new DeviceProperty<bool>("AdvancedFocus", "AdvancedFocus", _deviceInterface);
      _StillImageCapture = new DeviceProperty<StillImageCaptureType>("StillImageCaptureType", "StillImageCaptureType", _deviceInterface);
      _CaptureButtonMode = new DeviceProperty<CaptureButtonMode>("CaptureButtonMode", "CaptureButtonMode", _deviceInterface);
      _PanX = new DeviceProperty<int>("PanX", "PanX", _deviceInterface);
      _PanY = new DeviceProperty<int>("PanY", "PanY", _deviceInterface);
      _UMPerPixel = new DeviceProperty<double>("UMPerPixel", "UMPerPixel", _deviceInterface);
      _CladdingDiameter = new DeviceProperty<double>("CladdingDiameter", "CladdingDiameter", _deviceInterface);
      _CoreDiameter = new DeviceProperty<double>("CoreDiameter", "CoreDiameter", _deviceInterface);
      _FiberKind = new DeviceProperty<string>("FiberKind", "FiberKind", _deviceInterface);
      _FiberCenter = new DeviceProperty<FiberCenter>("FiberCenter", "FiberCenter", _deviceInterface);
      _FCMobileEnabled = new ReadOnlyDeviceProperty<bool>("FCMobileEnabled", "FCMobileEnabled", _deviceInterface, _abortAllWaitingHandle);
      _PassFailEnabled = new ReadOnlyDeviceProperty<bool>("PassFailEnabled", "PassFailEnabled", _deviceInterface, _abortAllWaitingHandle);
      _USBVideoEnabled = new ReadOnlyDeviceProperty<bool>("USBVideoEnabled", "USBVideoEnabled", _deviceInterface, _abortAllWaitingHandle);
      _HSFailure = new ReadOnlyDeviceProperty<bool>("HSFailure", "HSFailure", _deviceInterface, _abortAllWaitingHandle);
      _ResetCount = new ReadOnlyDeviceProperty<int>("ResetCount", "ResetCount", _deviceInterface, _abortAllWaitingHandle);
      _setProfileCmd = new DeviceCommand<SCFInspectionProfile>("ProfileSet", _deviceInterface, _abortAllWaitingHandle);
      _testFiberCmd = new DeviceCommand("TestFiber", _deviceInterface, _abortAllWaitingHandle);
      _USBConnectMode = new DeviceProperty<USBConnectMode>("USBConnectMode", "USBConnectMode", _deviceInterface, _abortAllWaitingHandle);
      _InspectOutsideZones = new DeviceProperty<bool>("InspectOutsideZones", "InspectOutsideZones", _deviceInterface, _abortAllWaitingHandle);

      // Each member is handed to the base host through RegisterMember, and all of this happens
      // before Connect is called further down.
      RegisterMember(_InspectOutsideZones);
      RegisterMember(_USBConnectMode);
      RegisterMember(_ResetCount);
      RegisterMember(_Exp0Shutter);
      RegisterMember(_Exp1000Shutter);
      RegisterMember(_HSFailure);
      RegisterMember(_FCMobileEnabled);
      RegisterMember(_PassFailEnabled);
      RegisterMember(_USBVideoEnabled);
      RegisterMember(_FiberCenter);
      RegisterMember(_FiberKind);
      RegisterMember(_CoreDiameter);
      RegisterMember(_CladdingDiameter);
      RegisterMember(_UMPerPixel);
      RegisterMember(_PanX);
      RegisterMember(_PanY);
      RegisterMember(_CaptureButtonMode);
      RegisterMember(_StillImageCapture);
      RegisterMember(_SendFocus);
      RegisterMember(_AdvancedFocus);
      RegisterMember(_FindCenterOnCapture);
      RegisterMember(_EnhanceUSBContrast);
      RegisterMember(_NTSCCladdingDiameter);
      RegisterMember(_NTSCFiberKind);
      RegisterMember(_NTSCMicronsPerPixel);
      RegisterMember(_isNoAnalogBufeo);
      RegisterMember(_LiveFrameSize);
      RegisterMember(_ForceUSBFS);
      RegisterMember(_FiberTracking);
      RegisterMember(_Magnification);
      RegisterMember(_Exposure);
      RegisterMember(_HighExposure);
      RegisterMember(_HighExposureStill);
      RegisterMember(_LowExposureStill);
      RegisterMember(_SupportsRepeatedCapture);
      RegisterMember(_setProfileCmd);
      RegisterMember(_testFiberCmd);
      RegisterMember(_CenterTracking);
      RegisterMember(_Video);

      // These two have no public setter and their getters never query; they hold whatever the
      // device reports, which the GREENTHRESHOLD and YELLOWTHRESHOLD requests near the end of this
      // constructor ask for.
      _GreenThreshold = new ReadOnlyDeviceProperty<int>("GreenThreshold", "GreenThreshold", _deviceInterface, _abortAllWaitingHandle);
      _YellowThreshold = new ReadOnlyDeviceProperty<int>("YellowThreshold", "YellowThreshold", _deviceInterface, _abortAllWaitingHandle);

      RegisterMember(_GreenThreshold);
      RegisterMember(_YellowThreshold);

      // The device-level change event is passed on as a NotifyPropertyChanged for "USBAppState",
      // so listeners bound to the USBAppState property see updates.
      _usbAppState = new ReadOnlyDeviceProperty<USBAppState>("USBAppState", "USBAppState", deviceInterface, _abortAllWaitingHandle);
      _usbAppState.PropertyChanged += (o, e) =>
        {
          NotifyPropertyChanged("USBAppState");
        };

      RegisterMember(_usbAppState);

      _Reset = new DeviceCommand("Reset", _deviceInterface);
      _Capture = new DeviceCommand("Capture", _deviceInterface);
      _Calibrations = new DeviceCommand("Calibrations", _deviceInterface);
      _SelectCalibration = new DeviceCommand<int>("SelectCalibration", _deviceInterface);
      _LEDNormalize = new DeviceFunction<LEDNormalizeResult>("LEDNormalize", _deviceInterface, _abortAllWaitingHandle);
      _Memory = new DeviceFunction<byte, int>("Memory", _deviceInterface, _abortAllWaitingHandle);
      RegisterMember(_Memory);


      RegisterMember(_LEDNormalize); 
      // These functions send a request and wait for a reply; each call passes a string that ties
      // the reply to it, e.g. "CALIBRATIONS_LOAD_COMPLETE" in LoadCalibrations.
      _EchoLoadCalibrationsComplete = new DeviceFunction<Dictionary<int, StoredCalibration>, string>("EchoLoadCalibrationsComplete", _deviceInterface);
      _EchoSaveCalibrationComplete = new DeviceFunction<bool, string>("EchoSaveCalibrationComplete", _deviceInterface);
      _EchoRunInspectionComplete = new DeviceFunction<ImportedImagePackage, string>("EchoRunInspectionComplete", _deviceInterface);

      _UpdateCalibrationParameter = new DeviceFunction<StoredCalibration, string>("UpdateCalibrationParameter", _deviceInterface);

      _EnablePassFail = new DeviceCommand<string>("EnablePassFail", _deviceInterface);
      _EnableFCMobile = new DeviceCommand<string>("EnableFCMobile", _deviceInterface);
      _EnableUSBVideo = new DeviceCommand<string>("EnableUSBVideo", _deviceInterface);

      RegisterMember(_UpdateCalibrationParameter);
      RegisterMember(_EnableUSBVideo);
      RegisterMember(_EnablePassFail);
      RegisterMember(_EnableFCMobile);
      RegisterMember(_EchoRunInspectionComplete);
      RegisterMember(_EchoLoadCalibrationsComplete);
      RegisterMember(_EchoSaveCalibrationComplete);

      // Each event listens for one named device message; the handlers wired below convert the
      // payload into the public .NET events.
      _VideoFrameReceivedEvent = new DeviceEvent<VideoImage>("VideoFrame");
      _CaptureButtonPressedEvent = new DeviceEvent<byte>("CaptureButtonPress");
      _MagButtonPressedEvent = new DeviceEvent<byte>("MagButtonPress");
      _StillImageReceivedEvent = new DeviceEvent<VideoImage>("StillImageCapture");
      _featureMapReceivedDeviceEvent = new DeviceEvent<VideoImage>("FeatureMap");
      _inspectionResultReceivedDeviceEvent = new DeviceEvent<string>("InspectionResult");
      _testFinishedDeviceEvent = new DeviceEvent<ImportedImagePackage>("TestFinished");
      _stillImageProgressEvent = new DeviceEvent<Tuple<int,int>>("StillImageCaptureProgress");
        _featureMapProgressEvent = new DeviceEvent<Tuple<int,int>>("FeatureMapProgress");
        _inspectionXmlProgressEvent = new DeviceEvent<Tuple<int, int>>("InspectionResultProgress");

      RegisterMember(_CaptureButtonPressedEvent);
      RegisterMember(_MagButtonPressedEvent);
      RegisterMember(_VideoFrameReceivedEvent);
      RegisterMember(_StillImageReceivedEvent);
      RegisterMember(_featureMapReceivedDeviceEvent);
      RegisterMember(_inspectionResultReceivedDeviceEvent);
      RegisterMember(_testFinishedDeviceEvent);
      RegisterMember(_stillImageProgressEvent);
      RegisterMember(_featureMapProgressEvent);
      RegisterMember(_inspectionXmlProgressEvent);

      // Attaching handlers before Connect means messages arriving during start-up already reach
      // the public events.
      _Video.PropertyChanged += Video_PropertyChanged;

      _VideoFrameReceivedEvent.MessageReceived += _VideoFrameReceivedEvent_MessageReceived;
      _CaptureButtonPressedEvent.MessageReceived += _CaptureButtonPressedEvent_MessageReceived;
      _MagButtonPressedEvent.MessageReceived += _MagButtonPressedEvent_MessageReceived;
      _StillImageReceivedEvent.MessageReceived += _StillImageReceivedEvent_MessageReceived;
      _featureMapReceivedDeviceEvent.MessageReceived += featureMapEvent_MessageReceived;
      _inspectionResultReceivedDeviceEvent.MessageReceived += inspectionResultEvent_MessageReceived;
      _testFinishedDeviceEvent.MessageReceived += testFinishedDeviceEvent_MessageReceived;
      _stillImageProgressEvent.MessageReceived += stillImageProgressEvent_MessageReceived;
      _featureMapProgressEvent.MessageReceived += featureMapProgressEvent_MessageReceived;
      _inspectionXmlProgressEvent.MessageReceived += inspectionXmlProgressEvent_MessageReceived;
      _Magnification.PropertyChanged += _Magnification_PropertyChanged;

      // Must run before GetModel, GetVersion and the ad hoc commands below, which all talk to the
      // device.
      Connect();

      // Special processing to identify Dolphin HW on an RR
      string deviceModel;
      // The boolean result is not checked; a null model skips the whole identification block and
      // leaves _hardwareType at its default.
      GetModel(out deviceModel);
      

      string modelInfo = null;

      if (deviceModel != null)
      {
        // Lower-casing makes each Contains check case-insensitive, so a model reported as "Bufeo"
        // or "BUFEO" matches the same branch.
        deviceModel = deviceModel.ToLowerInvariant();

        // The checks run in a fixed order and the first matching substring wins. A model string
        // that contains both "delphin" and "p5000i" therefore counts as Boto, so moving a branch
        // changes how such names are classified.
        if (deviceModel.Contains("delphin"))
        {
          modelInfo = "SC-F (PCM) ";
          _hardwareType = DolphinHardwareType.Boto;
        }
        else if (deviceModel.Contains("bufeo"))
        {
          modelInfo = "FBP-P5000i";
          _hardwareType = DolphinHardwareType.Bufeo;
        }
        else if (deviceModel.Contains("p5000i"))
        {
          modelInfo = "FBP-P5000i";
          _hardwareType = DolphinHardwareType.Dolphin;
        }
        else if (deviceModel.Contains("chum"))
        {
          modelInfo = "FBP-P1000i";
          _hardwareType = DolphinHardwareType.Chum;
        }
        else if (deviceModel.Contains("hd4i"))
        {
          modelInfo = "HD4iP";
          _hardwareType = DolphinHardwareType.OrcaPCM;
        }
        else if (deviceModel.Contains("olp-82"))
        {
          if (modelInfo == null)
            modelInfo = "OLP-82P";
          _hardwareType = DolphinHardwareType.OrcaPCM;
        }
        else if (deviceModel.Contains("fvai") || deviceModel.Contains("fvdi"))
        {
          // For these model substrings, and for the two branches after it, the display text comes
          // from the interface's own ModelInfo rather than a fixed string.
          if (modelInfo == null)
            modelInfo = deviceInterface.ModelInfo;
          _hardwareType = DolphinHardwareType.OrcaBTM;
        }        
        else if (deviceModel.Contains("fiberchek"))
        {
          if (modelInfo == null)
            modelInfo = deviceInterface.ModelInfo;
          _hardwareType = DolphinHardwareType.FiberChek;
        }
        else if (deviceModel.Contains("sidewinder"))
        {
          modelInfo = deviceInterface.ModelInfo;
          _hardwareType = DolphinHardwareType.Sidewinder;
        }


        // Oops, we forgot to flash model name.  Fall back to the hardware ID
        else
        {
          // Fallback when no substring matched: only an SCFDeviceInterfaceBase has a HardwareID to
          // read; any other interface is tested with a default-constructed HardwareID.
          var id = new HardwareID();
          if (deviceInterface is SCFDeviceInterfaceBase)
          {
            id = ((SCFDeviceInterfaceBase)deviceInterface).HardwareID;
          }

          // A match against the Dolphin list sets that type; otherwise model info becomes
          // "Unknown" and _hardwareType keeps its default value.
          if (HardwareIDs.Dolphin.Contains(id))
          {
            modelInfo = "FBP-P5000i";
            _hardwareType = DolphinHardwareType.Dolphin;
          }
          else
            modelInfo = "Unknown";
        }

        // The chosen model text is written back to whichever of the two interface base types is in
        // use; for any other interface type it is not stored.
        if (deviceInterface is SCFDeviceInterfaceBase)
        {
          ((SCFDeviceInterfaceBase)deviceInterface).SetModelInfo(modelInfo);
        }
        else if (deviceInterface is SCFDeviceInterfaceBase2)
        {
          ((SCFDeviceInterfaceBase2)deviceInterface).SetModelInfo(modelInfo);
        }
      }

      // The host disconnects when the device is not responding, but the constructor goes on with
      // the queries below either way.
      if (IsNotResponding)
      {
        Disconnect();
      }

      Version firmware;
      // Queried after the hardware type is known and before the pass/fail and USB video checks,
      // which compare _FirmwareVersion against per-type thresholds.
      GetVersion(out firmware);

      bool isEnabled;
      // Both results go into the same discarded variable; the calls are made so the device values
      // are fetched, and cached where ValueInitialized allows, during construction.
      GetPassFailEnabled(out isEnabled);
      GetUSBVideoEnabled(out isEnabled);

      // Starts every session at low magnification, which matches the ZoomLevel.Low fallback
      // returned by the Magnification getter.
      _AdHocCommand.Execute("MAG LOW");

      // Requests the threshold values that the GreenThreshold and YellowThreshold getters return
      // without querying.
      _AdHocCommand.Execute("GREENTHRESHOLD");
      _AdHocCommand.Execute("YELLOWTHRESHOLD");

      // For these three types repeated capture is treated as supported without asking; every other
      // type leaves the field null, so SupportsRepeatedCapture queries the device on first use.
      switch (_hardwareType)
      {
        case DolphinHardwareType.Boto:// water resistant chum, not Delphine the dolphin
        case DolphinHardwareType.FiberChek:
        case DolphinHardwareType.Sidewinder:
          _supportsRepeatedCapture = true;

          break;
      }
    }

    /// <summary>
    /// Progress messages carry an (Item1, Item2) pair that is passed into ProgressEventArgs in that
    /// order; with no subscribers the message is dropped.
    /// </summary>
    void inspectionXmlProgressEvent_MessageReceived(Tuple<int, int> tuple)
    {
      if (InspectionXmlProgress != null)
        InspectionXmlProgress(this, new ProgressEventArgs(tuple.Item1, tuple.Item2));
    }

    void featureMapProgressEvent_MessageReceived(Tuple<int, int> tuple)
    {
      if (FeatureMapProgress != null)
        FeatureMapProgress(this, new ProgressEventArgs(tuple.Item1, tuple.Item2));
    }


    void stillImageProgressEvent_MessageReceived(Tuple<int, int> tuple)
    {
      if (StillImageProgress != null)
        StillImageProgress(this, new ProgressEventArgs(tuple.Item1, tuple.Item2));
    }

    /// <summary>
    /// The error code is stored before TestFinished is raised, so handlers can already read
    /// TestErrorCode. Derived hosts may override this and change what happens when a test ends.
    /// </summary>
    protected virtual void testFinishedDeviceEvent_MessageReceived(ImportedImagePackage package)
    {
      _testErrorCode = package.TestErrorCode;
 
      if (TestFinished != null) 
        TestFinished(this, package);
    }

    /// <summary>
    /// Forwards a captured still image; nothing is kept, so a frame that arrives with no subscriber
    /// is lost.
    /// </summary>
    void _StillImageReceivedEvent_MessageReceived(VideoImage obj)
    {
        if (NewStillImage != null)
            NewStillImage(this, new VideoImageEventArgs(obj));
    }

    /// <summary>
    /// The byte payload of both button messages is ignored; only the fact that the button was
    /// pressed is passed on.
    /// </summary>
    void _MagButtonPressedEvent_MessageReceived(byte obj)
    {
      if(MagnificationButtonPressed != null)
        MagnificationButtonPressed();
    }

    void _CaptureButtonPressedEvent_MessageReceived(byte obj)
    {
      if(CaptureButtonPressed != null)
        CaptureButtonPressed();
    }

    /// <summary>
    /// Raises MagnificationChanged on every change, and also refreshes the pan values when the new
    /// level is High.
    /// </summary>
    void _Magnification_PropertyChanged(object sender, Devices.PropertyChangedEventArgs<ZoomLevel> args)
    {
      if (MagnificationChanged != null)
      {
        MagnificationChanged();
      }

      // Both reads ignore the cache, so PanX and PanY hold the device's values for the new
      // magnification once this returns.
      if (args.NewValue == ZoomLevel.High)
      {
        // computes pan on device for new mag
        int val;
        _PanX.GetValue(WaitTimeOut.Default, out val);
        _PanY.GetValue(WaitTimeOut.Default, out val);
      }
    }

    void _MagnificationChangedEvent_MessageReceived(ZoomLevel obj)
    {
      if(MagnificationChanged != null)
        MagnificationChanged();
    }

    void inspectionResultEvent_MessageReceived(string xml)
    {
      if (InspectionResultReceived != null)
        InspectionResultReceived(this, new InspectionReportEventArgs(xml));
    }

    void featureMapEvent_MessageReceived(VideoImage featureMap)
    {
      if (FeatureMapReceived != null)
        FeatureMapReceived(this, new VideoImageEventArgs(featureMap));
    }

    /// <summary>
    /// The new video state is not passed on; listeners have to read VideoState themselves.
    /// </summary>
    void Video_PropertyChanged(object sender, Devices.PropertyChangedEventArgs<bool> args)
    {
        if (LiveVideoModeChanged != null)
            LiveVideoModeChanged();
    }

    /// <summary>
    /// Gives an empty string, never null, when the interface has no connection path.
    /// </summary>
    public string ComPort
    {
      get { return _deviceInterface.ConnectionPathID == null ? string.Empty : _deviceInterface.ConnectionPathID.ToString(); }
    }

    /// <summary>
    /// Called once per live frame, so any NewVideoFrame handler runs at the device's frame rate.
    /// </summary>
    void _VideoFrameReceivedEvent_MessageReceived(VideoImage obj)
    {
      if (NewVideoFrame != null)
      {
        NewVideoFrame(this, new VideoImageEventArgs(obj));
      }
    }

    /// <summary>
    /// Waits with the long timeout of 300000 because normalization runs on the device before the
    /// result comes back.
    /// </summary>
    public bool NormalizeLED(out LEDNormalizeResult result)
    {
      bool success = _LEDNormalize.ExecuteAndWait((WaitTimeOut)300000, out result);
      // The shutter caches are cleared whether or not normalization succeeded, so the next
      // Exp0Shutter or Exp1000Shutter read asks the device again instead of returning a value from
      // before normalization.
      _Exp0Shutter.ClearCachedValue();
      _Exp1000Shutter.ClearCachedValue();
      return success;
    }

    /// <summary>
    /// The location is sent as the function argument and a single byte comes back; the return value
    /// is false when no reply arrives in time.
    /// </summary>
    public bool GetMemory(int location, out byte memValue)
    {
      return _Memory.ExecuteAndWait((WaitTimeOut)DEFAULT_TIMEOUT, out memValue, location);
    }

    /// <summary>
    /// Asks the device only when nothing is cached; a timeout just logs a warning, and the property
    /// still returns _Exp0Shutter.Value.
    /// </summary>
    public int Exp0Shutter
    {
      get
      {
        int val;
        if (!_Exp0Shutter.ValueInitialized)
        {
          if (!_Exp0Shutter.GetValue((WaitTimeOut)DEFAULT_UNLOCK_TIMEOUT, out val))
            Logger.Warn("Get Exp0Shutter timed out.");
        }

        return _Exp0Shutter.Value;
      }
    }

    public int Exp1000Shutter
    {
      get
      {
        int val;
        if (!_Exp1000Shutter.ValueInitialized)
        {
          if (!_Exp1000Shutter.GetValue((WaitTimeOut)DEFAULT_UNLOCK_TIMEOUT, out val))
            Logger.Warn("Get Exp1000Shutter timed out.");
        }
        return _Exp1000Shutter.Value;
      }
    }

    /// <summary>
    /// Same lazy pattern as most getters here: ask the device only if nothing is cached, log a
    /// failure, then return a fallback (false for VideoState) when the value is still not set.
    /// </summary>
    public bool VideoState
    {
      get
      {
        bool val;

        if (!_Video.ValueInitialized && !_Video.GetValue((WaitTimeOut)DEFAULT_TIMEOUT, out val))
          Logger.Error("Error retrieving Video from Device");

        // Checked a second time because the query above may have failed and left the property
        // uninitialized.
        if (!_Video.ValueInitialized)
          return false;

        return _Video.Value;
      }
      set
      {
        // On these two hardware types, turning video off sends a message filter command instead of
        // setting the property, and _Video keeps its old cached value; turning video on still goes
        // through _Video.
        if ((_hardwareType == DolphinHardwareType.FiberChek) ||
            (_hardwareType == DolphinHardwareType.Sidewinder))
        {
          if (!value)
          {
            // On C2 pass messages are turned on through remote sensing.  Camera video
            // is always streamed to the host when remote sensing is enabled.
            SendCommand("MsgFilter V UW Off");
            return;
          }
        }

        _Video.SetValue((WaitTimeOut)DEFAULT_TIMEOUT, value);
      }
    }

    /// <summary>
    /// Whatever the first query gives, success or not, is kept in _supportsRepeatedCapture for the
    /// life of this host and never asked for again.
    /// </summary>
    public bool SupportsRepeatedCapture
    {
      get
      {
        if(!_supportsRepeatedCapture.HasValue)
        {
          bool val;
          _SupportsRepeatedCapture.GetValue((WaitTimeOut)DEFAULT_TIMEOUT, out val);
          _supportsRepeatedCapture = val;
        }
        return _supportsRepeatedCapture.Value;
      }
    }

    /// <summary>
    /// Returns int.MinValue when the pan value cannot be obtained, so callers can tell "unknown"
    /// apart from a real offset such as 0.
    /// </summary>
    public int PanX
    {
      get
      {
        int val;

        if (!_PanX.ValueInitialized && !_PanX.GetValue(WaitTimeOut.Default, out val))
          Logger.Error("Error retrieving PanX from Device");

        if (!_PanX.ValueInitialized)
          return int.MinValue;

        return _PanX.Value;
      }

      // The setters use WaitTimeOut.Never, while the getters use WaitTimeOut.Default.
      set
      {
        _PanX.SetValue(WaitTimeOut.Never, value);
      }
    }

    public int PanY
    {
      get
      {
        int val;

        if (!_PanY.ValueInitialized && !_PanY.GetValue(WaitTimeOut.Default, out val))
          Logger.Error("Error retrieving PanY from Device");

        if (!_PanY.ValueInitialized)
          return int.MinValue;

        return _PanY.Value;
      }
      set
      {
        _PanY.SetValue(WaitTimeOut.Never, value);
      }
    }

    // Needed to accelerate this for the Sidewinder because we can only detect the fiber
    // video after we read PanX and PanY
    public void UpdatePanXY()
    {
      int valueX;
      int valueY;
      // Both reads skip the ValueInitialized check, so the device is always asked and the cache
      // refreshed; the out values themselves are discarded.
      _PanX.GetValue(WaitTimeOut.Default, out valueX);
      _PanY.GetValue(WaitTimeOut.Default, out valueY);
    }

    /// <summary>
    /// double.MinValue means the scale could not be read; unlike the pan setters, the setter waits
    /// with WaitTimeOut.Default.
    /// </summary>
    public double UMPerPixel
    {
      get
      {
        double val;

        if (!_UMPerPixel.ValueInitialized && !_UMPerPixel.GetValue(WaitTimeOut.Default, out val))
          Logger.Error("Error retrieving UMPerPixel from Device");

        if (!_UMPerPixel.ValueInitialized)
          return double.MinValue;

        return _UMPerPixel.Value;
      }

      set
      {
        _UMPerPixel.SetValue(WaitTimeOut.Default, value);
      }
    }

    /// <summary>
    /// Falls back to CaptureButtonMode.CAPTURE when the device does not answer.
    /// </summary>
    public CaptureButtonMode CaptureButtonMode
    {
      get
      {
        CaptureButtonMode val;

        if (!_CaptureButtonMode.ValueInitialized && !_CaptureButtonMode.GetValue(WaitTimeOut.Default, out val))
          Logger.Error("Error retrieving CaptureButtonMode from Device");

        if (!_CaptureButtonMode.ValueInitialized)
          return CaptureButtonMode.CAPTURE;

        return _CaptureButtonMode.Value;
      }

      set
      {
        _CaptureButtonMode.SetValue(WaitTimeOut.Default, value);
      }
    }

    /// <summary>
    /// Unlike the property, this lets the caller pick the timeout and shows success or failure
    /// instead of a fallback; a cached value returns true at once without asking the device.
    /// </summary>
    public bool GetCaptureButtonMode(WaitTimeOut timeout, out CaptureButtonMode value)
    {
      if (_CaptureButtonMode.ValueInitialized)
      {
        value = _CaptureButtonMode.Value;
        return true;
      }

      return _CaptureButtonMode.GetValue(timeout, out value);
    }

    /// <summary>
    /// Nullable so that "could not read" comes back as null instead of a made-up mode. Chum
    /// hardware always reports FULL without asking the device.
    /// </summary>
    public USBConnectMode? USBConnectMode
    {
      get
      {
        if (_hardwareType == DolphinHardwareType.Chum) //USB connect mode not supported
          return SmartClassFiber.USBConnectMode.FULL;

        USBConnectMode val;

        // Waits with the longer DEFAULT_UNLOCK_TIMEOUT; a failed query returns null right away
        // rather than falling through to the second check.
        if (!_USBConnectMode.ValueInitialized && !_USBConnectMode.GetValue((WaitTimeOut)DEFAULT_UNLOCK_TIMEOUT, out val))
        {
          Logger.Error("Error retrieving USBConnectMode from Device");
          return null;
        }

        if (!_USBConnectMode.ValueInitialized)
          return null;

        return _USBConnectMode.Value;
      }
    }

    /// <summary>
    /// Silently ignored for Chum hardware, so on that type the USBConnectMode getter keeps
    /// returning FULL.
    /// </summary>
    public void SetUSBConnectMode(USBConnectMode mode)
    {
      if (_hardwareType != DolphinHardwareType.Chum) //USB connect mode not supported
      {
        _USBConnectMode.SetValue(WaitTimeOut.Default, mode);
      }
    }

    /// <summary>
    /// Falls back to StillImageCaptureType.BOTH when the setting cannot be read.
    /// </summary>
    public StillImageCaptureType StillImageCapture
    {
      get
      {
        StillImageCaptureType val;

        if (!_StillImageCapture.ValueInitialized && !_StillImageCapture.GetValue(WaitTimeOut.Default, out val))
          Logger.Error("Error retrieving StillImageCapture from Device");

        if (!_StillImageCapture.ValueInitialized)
          return StillImageCaptureType.BOTH;

        return _StillImageCapture.Value;
      }

      set
      {
        _StillImageCapture.SetValue(WaitTimeOut.Default, value);
      }
    }

    /// <summary>
    /// Video grab contrast enhancement
    /// </summary>
    public ImageContrast EnhanceUSBContrast
    {
      // Falls back to ImageContrast.OFF when the device does not answer.
      get
      {
        ImageContrast val;

        if (!_EnhanceUSBContrast.ValueInitialized && !_EnhanceUSBContrast.GetValue(WaitTimeOut.Default, out val))
          Logger.Error("Error retrieving StillImageCapture from Device");

        if (!_EnhanceUSBContrast.ValueInitialized)
          return ImageContrast.OFF;

        return _EnhanceUSBContrast.Value;
      }

      set
      {
        _EnhanceUSBContrast.SetValue(WaitTimeOut.Default, value);
      }
    }

    /// <summary>
    /// Empty string, not null, when the fiber kind cannot be read.
    /// </summary>
    public string NTSCFiberKind
    {
      get
      {
        string val;

        if (!_NTSCFiberKind.ValueInitialized && !_NTSCFiberKind.GetValue(WaitTimeOut.Default, out val))
          Logger.Error("Error retrieving NTSCFiberKind from Device");

        if (!_NTSCFiberKind.ValueInitialized)
          return String.Empty;

        return _NTSCFiberKind.Value;
      }

      set
      {
        _NTSCFiberKind.SetValue(WaitTimeOut.Default, value);
      }
    }

    /// <summary>
    /// double.MinValue is the "unknown" result, the same sentinel the other double settings use.
    /// </summary>
    public double NTSCMicronsPerPixel
    {
      get
      {
        double val;

        if (!_NTSCMicronsPerPixel.ValueInitialized && !_NTSCMicronsPerPixel.GetValue(WaitTimeOut.Default, out val))
          Logger.Error("Error retrieving NTSCMicronsPerPixel from Device");

        if (!_NTSCMicronsPerPixel.ValueInitialized)
          return double.MinValue;


        return _NTSCMicronsPerPixel.Value;
      }

      set
      {
        _NTSCMicronsPerPixel.SetValue(WaitTimeOut.Default, value);
      }
    }

    public double NTSCCladdingDiameter
    {
      get
      {
        double val;

        if (!_NTSCCladdingDiameter.ValueInitialized && !_NTSCCladdingDiameter.GetValue(WaitTimeOut.Default, out val))
          Logger.Error("Error retrieving NTSCCladdingDiameter from Device");

        if (!_NTSCCladdingDiameter.ValueInitialized)
          return double.MinValue;


        return _NTSCCladdingDiameter.Value;
      }

      set
      {
        _NTSCCladdingDiameter.SetValue(WaitTimeOut.Default, value);
      }
    }

    /// <summary>
    /// Returns the queried value straight away when a first query succeeds; otherwise it returns
    /// whatever _isNoAnalogBufeo.Value holds, with no logging and no explicit fallback.
    /// </summary>
    public bool IsNoAnalogBufeo
    {
      get
      {
        bool val;

        if (!_isNoAnalogBufeo.ValueInitialized && _isNoAnalogBufeo.GetValue(WaitTimeOut.Default, out val))
          return val;
        return _isNoAnalogBufeo.Value;
      }
    }


    /// <summary>
    /// Falls back to FiberTracking.OFF when the setting cannot be read.
    /// </summary>
    public FiberTracking FiberTracking
    {
      get
      {
        FiberTracking val;

        if (!_FiberTracking.ValueInitialized && !_FiberTracking.GetValue(WaitTimeOut.Default, out val))
          Logger.Error("Error retrieving FiberTracking from Device");

        if (!_FiberTracking.ValueInitialized)
          return SmartClassFiber.FiberTracking.OFF;

        return _FiberTracking.Value;
      }

      set
      {
        _FiberTracking.SetValue(WaitTimeOut.Default, value);
      }
    }

    public bool CenterTracking
    {
      get
      {
        bool val;

        if (!_CenterTracking.ValueInitialized && !_CenterTracking.GetValue(WaitTimeOut.Default, out val))
          Logger.Error("Error retrieving FiberTracking from Device");

        if (!_CenterTracking.ValueInitialized)
          return false;

        return _CenterTracking.Value;
      }

      set
      {
        _CenterTracking.SetValue(WaitTimeOut.Default, value);
      }
    }

    /// <summary>
    /// Falls back to LiveVideoParameters.LARGE when the frame size cannot be read.
    /// </summary>
    public LiveVideoParameters FrameSize
    {
      get
      {
        LiveVideoParameters val;

        if (!_LiveFrameSize.ValueInitialized && !_LiveFrameSize.GetValue(WaitTimeOut.Default, out val))
          Logger.Error("Error retrieving LiveFrameSize from Device");

        if (!_LiveFrameSize.ValueInitialized)
          return LiveVideoParameters.LARGE;

        return _LiveFrameSize.Value;
      }

      set
      {
        _LiveFrameSize.SetValue(WaitTimeOut.Default, value);
      }
    }

    public bool SendFocus
    {
      get
      {
        bool val;

        if (!_SendFocus.ValueInitialized && !_SendFocus.GetValue(WaitTimeOut.Default, out val))
          Logger.Error("Error retrieving SendFocus from Device");

        if (!_SendFocus.ValueInitialized)
          return false;

        return _SendFocus.Value;
      }

      set
      {
        _SendFocus.SetValue(WaitTimeOut.Default, value);
      }
    }

    /// <summary>
    /// Write-only: there is no getter, so the host never reads this setting back from the device.
    /// </summary>
    public bool AdvancedFocus
    {
      set
      {
        _AdvancedFocus.SetValue(WaitTimeOut.Default, value);
      }
    }

    /// <summary>
    /// The date of manufacture, read from the label as the handset reads its own: month letter (A = January), day, year.
    /// </summary>
    public DateTime ManufacturingDate
    {
      get
      {
        string label = Label;
        try
        {
          // Parsed from the first five label characters: the month is the letter's distance from
          // 'A' plus one ('C' gives 3), characters 1–2 give the day and characters 3–4 are added
          // to 2000 for the year. A null label gives DateTime.MinValue.
          return label == null ? DateTime.MinValue : new DateTime(2000 + label.Substring(3, 2).TryParseInt(), label[0] - 'A' + 1, label.Substring(1, 2).TryParseInt(1));
        }
        catch (ArgumentException e)
        {
          Logger.Error(e.Message);
          return DateTime.MinValue;
        }
      }
    }

    public bool FindCenterOnCapture
    {
      get
      {
        bool val;

        if (!_FindCenterOnCapture.ValueInitialized && !_FindCenterOnCapture.GetValue(WaitTimeOut.Default, out val))
          Logger.Error("Error retrieving FindCenterOnCapture from Device");

        if (!_FindCenterOnCapture.ValueInitialized)
          return false;

        return _FindCenterOnCapture.Value;
      }

      set
      {
        _FindCenterOnCapture.SetValue(WaitTimeOut.Default, value);
      }
    }

    public bool ForceUSBFS
    {
      get
      {
        bool val;

        if (!_ForceUSBFS.ValueInitialized && !_ForceUSBFS.GetValue(WaitTimeOut.Default, out val))
          Logger.Error("Error retrieving ForceUSBFS from Device");

        if (!_ForceUSBFS.ValueInitialized)
          return false;

        return _ForceUSBFS.Value;
      }

      set
      {
        _ForceUSBFS.SetValue(WaitTimeOut.Default, value);
      }
    }

    /// <summary>
    /// Falls back to ZoomLevel.Low, the same level the constructor sets with "MAG LOW".
    /// </summary>
    public ZoomLevel Magnification
    {
      get
      {
        ZoomLevel val;

        if (!_Magnification.ValueInitialized && !_Magnification.GetValue(WaitTimeOut.Default, out val))
          Logger.Error("Error retrieving Magnification from Device");

        if (!_Magnification.ValueInitialized)
          return ZoomLevel.Low;

        return _Magnification.Value;
      }

      set
      {
        _Magnification.SetValue(WaitTimeOut.Default, value);
      }
    }

    /// <summary>
    /// double.MinValue marks an unreadable exposure; the setter waits with the longer
    /// DEFAULT_UNLOCK_TIMEOUT.
    /// </summary>
    public double Exposure
    {
      get
      {
        if (!this._Exposure.ValueInitialized)
        {
          double value = 0;
          if (!_Exposure.GetValue(WaitTimeOut.Default, out value))
            Logger.Error("Error retrieving Exposure from Device");
        }
        if (!_Exposure.ValueInitialized)
          return double.MinValue;

        return _Exposure.Value;
      }
      set { _Exposure.SetValue((WaitTimeOut)DEFAULT_UNLOCK_TIMEOUT, value); }
    }

    /// <summary>
    /// Virtual, so derived hosts can change how the high exposure is read or written.
    /// </summary>
    public virtual double HighExposure
    {
      get
      {
        if (!this._HighExposure.ValueInitialized)
        {
          double value = 0;
          if (!_HighExposure.GetValue(WaitTimeOut.Default, out value))
            Logger.Error("Error retrieving Exposure from Device");
        }
        if (!_HighExposure.ValueInitialized)
          return double.MinValue;

        return _HighExposure.Value;
      }
      set
      {
        // Clearing the index means the next SelectCalibration is sent even for the same slot, so
        // the device receives the calibration again after an exposure was written directly. The
        // two still-exposure setters below do the same.
        _lastSentCalIndex = -1;
        _HighExposure.SetValue((WaitTimeOut)DEFAULT_UNLOCK_TIMEOUT, value);
      }
    }

    public virtual double HighExposureStill
    {
      get
      {
        if (!this._HighExposureStill.ValueInitialized)
        {
          double value = 0;
          if (!_HighExposureStill.GetValue(WaitTimeOut.Default, out value))
            Logger.Error("Error retrieving Exposure from Device");
        }
        if (!_HighExposureStill.ValueInitialized)
          return double.MinValue;

        return _HighExposureStill.Value;
      }
      set
      {
        _lastSentCalIndex = -1;
        _HighExposureStill.SetValue((WaitTimeOut)DEFAULT_UNLOCK_TIMEOUT, value);
      }
    }
    public virtual double LowExposureStill
    {
      get
      {
        if (!this._LowExposureStill.ValueInitialized)
        {
          double value = 0;
          if (!_LowExposureStill.GetValue(WaitTimeOut.Default, out value))
            Logger.Error("Error retrieving Exposure from Device");
        }
        if (!_LowExposureStill.ValueInitialized)
          return double.MinValue;

        return _LowExposureStill.Value;
      }
      set
      {
        _lastSentCalIndex = -1;
        _LowExposureStill.SetValue((WaitTimeOut)DEFAULT_UNLOCK_TIMEOUT, value);
      }
    }

    /// <summary>
    /// double.MinValue stands for an unknown diameter; CoreDiameter below uses the same sentinel.
    /// </summary>
    public double CladdingDiameter
    {
      get
      {
        double val;

        if (!_CladdingDiameter.ValueInitialized && !_CladdingDiameter.GetValue(WaitTimeOut.Default, out val))
          Logger.Error("Error retrieving CladdingDiameter from Device");

        if (!_CladdingDiameter.ValueInitialized)
          return double.MinValue;


        return _CladdingDiameter.Value;
      }

      set
      {
        _CladdingDiameter.SetValue(WaitTimeOut.Default, value);
      }
    }

    public double CoreDiameter
    {
      get
      {
        double val;

        if (!_CoreDiameter.ValueInitialized && !_CoreDiameter.GetValue(WaitTimeOut.Default, out val))
          Logger.Error("Error retrieving CoreDiameter from Device");

        if (!_CoreDiameter.ValueInitialized)
          return double.MinValue;

        return _CoreDiameter.Value;
      }

      set
      {
        _CoreDiameter.SetValue(WaitTimeOut.Default, value);
      }
    }

    /// <summary>
    /// Empty string when unknown, matching NTSCFiberKind.
    /// </summary>
    public string FiberKind
    {
      get
      {
        string val;

        if (!_FiberKind.ValueInitialized && !_FiberKind.GetValue(WaitTimeOut.Default, out val))
          Logger.Error("Error retrieving _FiberKind from Device");

        if (!_FiberKind.ValueInitialized)
          return string.Empty;


        return _FiberKind.Value;
      }

      set
      {
        _FiberKind.SetValue(WaitTimeOut.Default, value);
      }
    }

    /// <summary>
    /// An unreadable centre comes back as a new FiberCenter(-1, -1) rather than null.
    /// </summary>
    public FiberCenter FiberCenter
    {
      get
      {
        if (!this._FiberCenter.ValueInitialized)
        {
          FiberCenter value = null;
          if (!_FiberCenter.GetValue(WaitTimeOut.Default, out value))
            Logger.Error("Error retrieving _FiberCenter from Device");
        }
        if (!_FiberCenter.ValueInitialized)
          return new FiberCenter(-1, -1);

        return _FiberCenter.Value;
      }

      set
      {
        _FiberCenter.SetValue(WaitTimeOut.Default, value);
      }
    }

    /// <summary>
    /// Gated by hardware type and firmware. Version compares component by component, so for Dolphin
    /// 1.6.1128.2147 and anything newer gives true, while 1.6.1127.9999 gives false. Types not
    /// listed, including an unidentified device, give false.
    /// </summary>
    public bool IsUSBConnectModeSupported
    {
      get
      {
        switch(_hardwareType)
        {
          case DolphinHardwareType.Dolphin:
            return _FirmwareVersion.Value >= new Version(1, 6, 1128, 2147);
          case DolphinHardwareType.Bufeo:
            return _FirmwareVersion.Value >= new Version(1, 6, 175, 2147);
          case DolphinHardwareType.Chum:
            return true;
          case DolphinHardwareType.OrcaPCM:
            return false; //Not supported
          case DolphinHardwareType.FiberChek:
          case DolphinHardwareType.Sidewinder:
            return true;
          default:
            return false;
        }
      }
    }

    /// <summary>
    /// Firmware older than the per-type threshold always counts as enabled without asking; newer
    /// Dolphin and Bufeo firmware jump to the Chum branch and read the device flag. OrcaPCM and
    /// every other type report true.
    /// </summary>
    public bool IsUSBVideoEnabled
    {
      get
      {
        switch (_hardwareType)
        {
          case DolphinHardwareType.Dolphin:
            if (_FirmwareVersion.Value < new Version(1, 3, 0, 1077))
              return true;
            goto case DolphinHardwareType.Chum;
          case DolphinHardwareType.Bufeo:
            if (_FirmwareVersion.Value < new Version(1, 3, 134, 1076))
              return true;
            goto case DolphinHardwareType.Chum;
          case DolphinHardwareType.Chum:
            if (!this._USBVideoEnabled.ValueInitialized)
            {
              bool value;
              // On a failed query this returns whatever the out value holds, and nothing is
              // cached.
              _USBVideoEnabled.GetValue(WaitTimeOut.Default, out value);
              return value;
            }
            return _USBVideoEnabled.Value;
          case DolphinHardwareType.OrcaPCM:
          default:
            return true; //Not supported
        }
      }
    }

    /// <summary>
    /// Same rules as IsUSBVideoEnabled, but only the Chum path (and the Dolphin or Bufeo
    /// newer-firmware path that jumps to it) actually asks the device; every other path reports
    /// true and succeeds at once.
    /// </summary>
    public bool GetUSBVideoEnabled(out bool status)
    {
      switch (_hardwareType)
      {
        case DolphinHardwareType.Dolphin:
          if (_FirmwareVersion.Value < new Version(1, 3, 0, 1077))
          {
            status = true;
            return true;
          }
          goto case DolphinHardwareType.Chum;
        case DolphinHardwareType.Bufeo:
          if (_FirmwareVersion.Value < new Version(1, 3, 134, 1076))
          {
            status = true;
            return true;
          }
          goto case DolphinHardwareType.Chum;
        case DolphinHardwareType.Chum:
          return _USBVideoEnabled.GetValue(WaitTimeOut.Default, out status);
        case DolphinHardwareType.OrcaPCM:
        default:
          status = true;
          return true; //Not supported
      }
    }

    /// <summary>
    /// The code is sent only where the device has a USB video flag: Chum, or Dolphin and Bufeo at
    /// or above their firmware thresholds. All other cases do nothing.
    /// </summary>
    public void EnableUSBVideo(string code)
    {
      switch (_hardwareType)
      {
        case DolphinHardwareType.Dolphin:
          if (_FirmwareVersion.Value < new Version(1, 3, 0, 1077))
            break;
          goto case DolphinHardwareType.Chum;
        case DolphinHardwareType.Bufeo:
          if (_FirmwareVersion.Value < new Version(1, 3, 134, 1076))
            break;
          goto case DolphinHardwareType.Chum;
        case DolphinHardwareType.Chum:
          _EnableUSBVideo.Execute(code);
          break;
      }
    }

    /// <summary>
    /// Older Dolphin and Bufeo firmware counts as enabled without asking. Types not named in the
    /// switch report true.
    /// </summary>
    public bool IsPassFailEnabled
    {
      get
      {
        bool result = false;

        switch (_hardwareType)
        {
          case DolphinHardwareType.Dolphin:
            if (_FirmwareVersion.Value < new Version(1, 3, 0, 1077))
              return true;
            goto case DolphinHardwareType.Chum;
          case DolphinHardwareType.Bufeo:
            if (_FirmwareVersion.Value < new Version(1, 3, 134, 1076))
              return true;
            goto case DolphinHardwareType.Chum;
          case DolphinHardwareType.FiberChek:
          case DolphinHardwareType.Sidewinder:
            // Presetting result to true makes a failed query report true for these two types,
            // while Chum, OrcaBTM and newer Dolphin or Bufeo firmware report false on failure.
            result = true;
            goto case DolphinHardwareType.Chum;
          case DolphinHardwareType.Chum:
          case DolphinHardwareType.OrcaBTM:
            if (!_PassFailEnabled.ValueInitialized)
            {
              bool value;
              if (!_PassFailEnabled.GetValue(WaitTimeOut.Default, out value))
              {
                return result;
              }
              return value;
            }
            return _PassFailEnabled.Value;
          default:
            return true; //Not supported
        }
      }
    }

    /// <summary>
    /// Unlike the property, these two types query the device directly here; a failed query leaves
    /// the outcome to whatever GetValue put into status.
    /// </summary>
    public bool GetPassFailEnabled(out bool status)
    {
      switch (_hardwareType)
      {
        case DolphinHardwareType.Dolphin:
          if (_FirmwareVersion.Value < new Version(1, 3, 0, 1077))
          {
            status = true;
            return true;
          }
          goto case DolphinHardwareType.Chum;
        case DolphinHardwareType.Bufeo:
          if (_FirmwareVersion.Value < new Version(1, 3, 134, 1076))
          {
            status = true;
            return true;
          }
          goto case DolphinHardwareType.Chum;
        case DolphinHardwareType.Chum:
        case DolphinHardwareType.OrcaBTM:
        case DolphinHardwareType.FiberChek:
        case DolphinHardwareType.Sidewinder:
          return _PassFailEnabled.GetValue(WaitTimeOut.Default, out status);
        default:
          status = true;
          return true; //Not supported
      }
    }

    /// <summary>
    /// The code is sent only to Chum, OrcaBTM, or Dolphin and Bufeo at or above their thresholds.
    /// Any other type, including the two that IsPassFailEnabled assumes are on, gets no command.
    /// </summary>
    public void EnablePassFail(string code)
    {
      switch (_hardwareType)
      {
        case DolphinHardwareType.Dolphin:
          if (_FirmwareVersion.Value < new Version(1, 3, 0, 1077))
            break;
          goto case DolphinHardwareType.Chum;
        case DolphinHardwareType.Bufeo:
          if (_FirmwareVersion.Value < new Version(1, 3, 134, 1076))
            break;
          goto case DolphinHardwareType.Chum;
        case DolphinHardwareType.Chum:
        case DolphinHardwareType.OrcaBTM:
          _EnablePassFail.Execute(code);
          break;
      }
    }

    /// <summary>
    /// A first read that fails returns the out value without caching it, so the next read asks the
    /// device again.
    /// </summary>
    public bool InspectOutsideZones
    {
      get
      {
        if (!this._InspectOutsideZones.ValueInitialized)
        {
          bool value;

          _InspectOutsideZones.GetValue(WaitTimeOut.Default, out value);

          return value;
        }
        return _InspectOutsideZones.Value;
      }
      set
      {
        _InspectOutsideZones.SetValue(WaitTimeOut.Default, value);
      }
    }

    public bool IsFCMobileEnabled
    {
      get
      {
        if (!this._FCMobileEnabled.ValueInitialized)
        {
          bool value;

          _FCMobileEnabled.GetValue(WaitTimeOut.Default, out value);

          return value;
        }
        return _FCMobileEnabled.Value;
      }
    }

    /// <summary>
    /// Only a cached true short-circuits; a cached false is queried again, so a device that has
    /// just been enabled is seen. A null timeout means WaitTimeOut.Default.
    /// </summary>
    public bool GetFCMobileEnabled(out bool status, int? timeout = null)
    {
      if (this._FCMobileEnabled.ValueInitialized && this._FCMobileEnabled.Value)
      {
        status = true;
        return true;
      }

      return _FCMobileEnabled.GetValue( timeout == null ? WaitTimeOut.Default: (WaitTimeOut)timeout.Value, out status);
    }

    /// <summary>
    /// Sent to every hardware type, unlike EnablePassFail and EnableUSBVideo, which check type and
    /// firmware first.
    /// </summary>
    public void EnableFCMobile(string code)
    {
      _EnableFCMobile.Execute(code);
    }

    public bool GetHighSpeedFailure(out bool status)
    {
      // Status \in {true - high speed failure, false - working fine}
      return _HSFailure.GetValue(WaitTimeOut.Default, out status);
    }

    /// <summary>
    /// Always asks the device; the cached count is never used here.
    /// </summary>
    public bool GetResetCount(out int count)
    {
      return _ResetCount.GetValue(WaitTimeOut.Default, out count);
    }

    public bool LoadCalibrations(out Dictionary<int, StoredCalibration> calibrations)
    {
      Dictionary<int, StoredCalibration> val = null;

      // The load command is sent first; the echo below waits until the device has sent back the
      // calibration set.
      _Calibrations.Execute();

      // The wait grows with GetTimeoutOffset: an idle device waits 10000 + 0, one running a test
      // waits 10000 + 60000 = 70000.
      bool result = _EchoLoadCalibrationsComplete.ExecuteAndWait((WaitTimeOut)(LoadCalsTimeout + GetTimeoutOffset()), out val, "CALIBRATIONS_LOAD_COMPLETE");

      // Overwritten even when the wait fails, so DeviceCalibrations can become null after an
      // unsuccessful load.
      DeviceCalibrations = val;
      calibrations = val;
      return result;
    }

    /// <summary>
    /// Marks the calibration in the given slot as inactive on the device
    /// </summary>
    public bool MarkCalibrationInactive(int calIndex, out bool status)
    {
      StoredCalibration val = null;
      status = false;

      // Succeeds only when the device answers within 400 and the echoed calibration says it is
      // inactive; a reply that is still active leaves status false.
      if (_UpdateCalibrationParameter.ExecuteAndWait((WaitTimeOut)400, out val, string.Format("{0} {1} {2}", calIndex, "ACTIVE", "OFF")) && !val.Active)
      {
        // DeviceCalibrations must already hold this index, normally from an earlier
        // LoadCalibrations, for the local copy to be updated.
        DeviceCalibrations[calIndex].Active = false;
        status = true;
      }

      return status;
    }

   
    /// <summary>
    /// Sends calibration to the device.  This method caches the last index sent for performance
    /// purposes.  If a subsequent call to <see cref="SelectCalibration"/> is made with the same index
    /// the calibration change will not be processed by the device.
    /// </summary>
    public virtual void SelectCalibration(int calIndex)
    {
      // A repeat of the same index is skipped; the exposure setters reset _lastSentCalIndex so the
      // next call sends again.
      if (_lastSentCalIndex != calIndex)
      {
        _lastSentCalIndex = calIndex;
        _SelectCalibration.Execute(calIndex);
      }
    }
    
    /// <summary>
    /// One parameter per transaction: the command string is sent up to four times, each attempt
    /// waiting SaveCalsTimeout for the echo, and the method returns true on the first attempt that
    /// gets one.
    /// </summary>
    private bool SendCalibrationParameter(StoredCalibration calibration, string commandString)
    {
      StoredCalibration val;
      // Four tries at 2000 each means one parameter can block for up to 8000 before giving up.
      for (int i = 0; i < 4; i++)
      {
        if (_UpdateCalibrationParameter.ExecuteAndWait((WaitTimeOut)SaveCalsTimeout, out val, commandString))
          return true;
      }

      return false;
    }

    /// <summary>
    /// Per-attempt wait used by SendCalibrationParameter; it is not scaled by GetTimeoutOffset the
    /// way the load timeout is.
    /// </summary>
    const int SaveCalsTimeout = 2000;

    /// <summary>
    /// Sends an entire SlotCalibration object to the device.  Each value gets sent in its own transaction
    /// and then the calibration object is returned echoed back from the device.
    /// </summary>
    /// <param name="calibration">Calibration to save</param>
    /// <returns>True on success</returns>
    public bool SendCalibration(StoredCalibration calibration, bool isNewCal)
    {
      //Send active state of cal
      if (!SendCalibrationParameter(calibration, string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}",
          calibration.MemorySlot, "ACTIVE", BoolOnOff.ON)))
          return false;
      //Send umpp
      if (!SendCalibrationParameter(calibration, string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}",
          calibration.MemorySlot, "UMPERPIXEL", calibration.UMPP)))
          return false;
      
      //Send name
      if (!SendCalibrationParameter(calibration, string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}",
          calibration.MemorySlot, "NAME", "\"" + calibration.Name + "\"")))
          return false;
      
      //Send LowMagExposureLive
      if (!SendCalibrationParameter(calibration, string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}",
          calibration.MemorySlot, "LOWMAGEXPLIVE", calibration.LowMagExpLive)))
          return false;

      // Parameters go in a fixed order and the method stops at the first one that fails after its
      // retries, so a failure part-way leaves the earlier parameters already written to the device
      // slot. BTM hosts also send the high-live and both still exposures.
      if (this is BTMDeviceHost)
      {
          if (!SendCalibrationParameter(calibration, string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}",
              calibration.MemorySlot, "HIGHMAGEXPLIVE", calibration.HighMagExpLive)))
              return false;

          if (!SendCalibrationParameter(calibration, string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}",
              calibration.MemorySlot, "LOWMAGEXPSTILL", calibration.LowMagExpStill)))
              return false;

          if (!SendCalibrationParameter(calibration, string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}",
              calibration.MemorySlot, "HIGHMAGEXPSTILL", calibration.HighMagExpStill)))
              return false;
      }

      //Send SupportedFibers
      if (!SendCalibrationParameter(calibration, string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}",
          calibration.MemorySlot, "SUPPORTEDFIBERS", calibration.SupportedFibers)))
          return false;

      //Send Sort Index
      if (!SendCalibrationParameter(calibration, string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}",
          calibration.MemorySlot, "SORTINDEX", calibration.SortIndex)))
          return false;

      //Send MinFocus
      if (!SendCalibrationParameter(calibration, string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}",
          calibration.MemorySlot, "MINFOCUS", calibration.MinFocus)))
          return false;

      //Send NominalFocus
      if (!SendCalibrationParameter(calibration, string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}",
          calibration.MemorySlot, "NOMINALFOCUS", calibration.NominalFocus)))
          return false;

      //Send DynamicMicronsPerPixel
      if ((HardwareType == DolphinHardwareType.FiberChek) || (HardwareType == DolphinHardwareType.Sidewinder))
      {
        // The flag is inverted on the wire: DynamicMPP true sends OFF and false sends ON. Every
        // value is formatted with InvariantCulture, so a UMPP such as 0.25 is sent with a dot
        // whatever the local culture.
        if (!SendCalibrationParameter(calibration, string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}",
            calibration.MemorySlot, "AUTOSIZECAL", calibration.DynamicMPP ? BoolOnOff.OFF : BoolOnOff.ON)))
            return false;
      }

      // send auto focus offset
      if ((HardwareType == DolphinHardwareType.Sidewinder))
      {

      // Only the Sidewinder type also stores an autofocus offset; this is the last parameter sent.
      if (!SendCalibrationParameter(calibration, string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}",
          calibration.MemorySlot, "TIPAFOFFSET", calibration.AutoFocusOffset)))
          return false;
        }
      
      // True only when every parameter that applies to this hardware type was echoed back.
      return true;
    }

    /// <summary>
    /// Fire-and-forget: neither Reset nor Capture waits for the device to confirm.
    /// </summary>
    public void Reset()
    {
      _Reset.Execute();
    }

    public void Capture()
    {
      _Capture.Execute();
    }

    /// <summary>
    /// Does the magic to update firmware on the device
    /// </summary>
    /// <param name="currentFirmwareVersion">Current device firmware version</param>
    /// <returns>FirmwareResult.Unknown when no firmware matches the model</returns>
    public FirmwareResult UpdateFirmware(Version currentFirmwareVersion)
    {
      // Stays Unknown when the model cannot be read or does not match any case below.
      FirmwareResult result = FirmwareResult.Unknown;
      
      string model;
      if (GetModel(out model))
      {
        FirmwareData fd=null;
        // Model names are trimmed and upper-cased before matching, so surrounding spaces and
        // letter case do not matter; the "-V" variants choose their own resources.
        switch (model.Trim().ToUpperInvariant())
        {
          case "P5000I":
            if ((currentFirmwareVersion.Major == 1) && (currentFirmwareVersion.Minor < 5) && (currentFirmwareVersion.Revision <= 860))
              fd = FirmwareResources.Dolphin141;
            else
              fd = FirmwareResources.Dolphin;
            break;
          case "P5000I-V":
            if ((currentFirmwareVersion.Major == 1) && (currentFirmwareVersion.Minor < 5) && (currentFirmwareVersion.Revision <= 860))
              fd = FirmwareResources.Dolphin141;
            else
              fd = FirmwareResources.DolphinVZ;
            break;
          case "BUFEO":
            fd = FirmwareResources.Bufeo;
            break;
          case "BUFEO-V":
            fd = FirmwareResources.BufeoVZ;
            break;
          case "DELPHIN":
            fd = FirmwareResources.Boto;
            break;
          case "DELPHIN-V":
            fd = FirmwareResources.BotoVZ;
            break;
          case "CHUM":
            fd = FirmwareResources.Chum;
            break;
        }

        // Hands the chosen image bytes to the base-class overload, which does the actual update
        // and returns the result.
        if (fd != null)
          result = UpdateFirmware(fd.Data);
      }

      return result;
    }

    /// <summary>
    /// Only calls the base Dispose; the event subscriptions made in the constructor are not removed
    /// here.
    /// </summary>
    public void Dispose()
    {
      base.Dispose();
    }

    public void SetProfile(SCFInspectionProfile profile)
    {
      // Passing the profile already stored (by ==) sends nothing, which avoids resending a profile
      // the device already has.
      if (_profile == profile)
        return;

      // Stored before the null check, so passing null forgets the last profile without telling the
      // device, and the next non-null profile is always sent.
      _profile = profile;

      if (_profile != null)
      {
        _setProfileCmd.Execute(_profile);
        // The echo request follows the profile command so a reply marks the end of the profile
        // transfer.
        _echoCommand.Execute("SET_PROFILE_COMPLETE");
      }
    }

    /// <summary>
    /// The profile last sent to the device
    /// </summary>
    SCFInspectionProfile _profile;
    public SCFInspectionProfile Profile
    {
      get { return _profile; }
    }

    /// <summary>
    /// Only starts the test; the outcome arrives later through the TestFinished message, which also
    /// sets TestErrorCode.
    /// </summary>
    public void TestFiber()
    {
      _testFiberCmd.Execute();  
    }

    /// <summary>
    /// Holds the code from the most recent TestFinished message; until one arrives it keeps the
    /// enum's default value.
    /// </summary>
    TestErrorCode _testErrorCode;
    public TestErrorCode TestErrorCode
    {
      get { return _testErrorCode; }
    }

    /// <summary>
    /// Set once in the constructor from the model string or hardware ID; the version-gated members
    /// and several command paths branch on it.
    /// </summary>
    DolphinHardwareType _hardwareType;
    public DolphinHardwareType HardwareType
    {
      get { return _hardwareType; }
    }

    /// <summary>
    /// A failed first query returns whatever GetValue put into result and leaves nothing cached.
    /// </summary>
    public USBAppState USBAppState
    {
      get
      {
        USBAppState result;

        if (_usbAppState.ValueInitialized)
        {
          result = _usbAppState.Value;
        }
        else
        {
          _usbAppState.GetValue(WaitTimeOut.Default, out result);
        }
        return result;
      }
    }
    /// <summary>
    /// True when the model ends in "-v" in any letter case; a null Model gives false.
    /// </summary>
    public bool IsDalradexEdition
    {
      get { return ((Model != null) && Model.ToLower().EndsWith("-v")); }
    }

    /// <summary>
    /// Normally false, indicates that the device is busy performing a functions such as focus, calibration and test
    /// but not loading settings and cals.
    /// </summary>
    public virtual bool IsDeviceBusy { get; protected set; }

    /// <summary>
    /// Normally false, set to true if the device is in the process of running autofocus
    /// </summary>
    public virtual bool IsRunningAutofocus { get; protected set; }

    /// <summary>
    /// Normally false, set to true if the device is in the process of running a test
    /// </summary>
    public virtual bool IsRunningTest { get; protected set; }

    /// <summary>
    /// Normally false, set to true if the device is writing a cal or settings
    /// </summary>
    public virtual bool IsSaving { get; protected set; }

    /// <summary>
    /// Null means "not known yet"; set in the constructor for some hardware types or on the first
    /// SupportsRepeatedCapture read.
    /// </summary>
    private bool? _supportsRepeatedCapture;

    /// <summary>
    /// Extra wait added to the calibration load timeout. The first matching state wins in the order
    /// shown: autofocus, test, saving, busy. Only a running test adds 60000; the others add another
    /// LoadCalsTimeout, and an idle device adds nothing.
    /// </summary>
    protected virtual int GetTimeoutOffset()
    {
      if(IsRunningAutofocus)
        return LoadCalsTimeout;
      if(IsRunningTest)
        return 60000;
      if(IsSaving)
        return LoadCalsTimeout;
      if (IsDeviceBusy)
        return LoadCalsTimeout;
      
      return 0;
    }
  }
}
