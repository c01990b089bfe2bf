/*
 * Declares the contracts and shared vocabulary used to talk to the devices, with no logic of its
 * own. The interfaces cover a binary message stream with diagnostic, heartbeat and connection
 * events, device info, message logging, handset discovery and command replies. Enums name hardware
 * kinds, results and settings, and static classes hold the string tokens that callers assemble
 * into command text. Some tokens are composite format strings that need string.Format before use.
 * Several enums reuse the same device names under different numbers, so casting a value from one
 * enum to another changes its meaning.
 */
using System;
using System.ComponentModel;
using System.Threading;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Devices;

namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// Combines a typed message stream of SCFBinaryMessage with detaching and device info, so one
    /// object both carries traffic and reports what it is connected to, including DeviceType
    /// through ISCFDeviceInfo.
    /// </summary>
    public interface ISCFBinaryMsgStream : EVTARA.FIT.Communication.IMessageStream<SCFBinaryMessage>,
        EVTARA.FIT.Communication.IDetachable, ISCFDeviceInfo
    {
        /// <summary>
        /// Input and output failures arrive on separate events, so a handler subscribed to only one
        /// of them misses failures from the other side.
        /// </summary>
        event EventHandler<ExceptionEventArgs> InputProcException;
        event EventHandler<ExceptionEventArgs> OutputProcException;
        void ShowDiagWindow(bool show);
        /// <summary>
        /// CancelEventHandler passes a CancelEventArgs whose Cancel flag the raiser can read after
        /// handlers run. RegainedHeartbeat carries no data.
        /// </summary>
        event CancelEventHandler LostHeartbeat;
        event EventHandler RegainedHeartbeat;
        /// <summary>
        /// Plain EventHandler with no details, so handlers must query the stream itself for the new
        /// connection state.
        /// </summary>
        event EventHandler ConnectionTypeChanged;
        HardwareID HardwareID { get;  }
    }


    /// <summary>
    /// Adds only the device type to IDeviceInfo.
    /// </summary>
    public interface ISCFDeviceInfo : IDeviceInfo
    {
        SCFDeviceType DeviceType { get; }
    }

    public interface ISCFMessageLogger
    {
        /// <summary>
        /// The type code is an object here but a byte on the received side, so sent messages may
        /// carry any code representation while received ones are always a single byte.
        /// </summary>
        void LogSentMessage(string cxnString, string renderedMsg, Object typeCode, byte[] msgData);

        void LogReceivedMessage(string cxnString, string renderedMsg, byte typeCode, byte[] msgData);
    }

    public interface IOrcaHandsetDevHostDiscovery : IDiscovery<OrcaHandsetDevHost>
    {
        /// <summary>
        /// Looks up the handset for one given device interface, unlike the general discovery
        /// inherited from IDiscovery.
        /// </summary>
        OrcaHandsetDevHost TryFindHandset(IDeviceInterface devInt);
    }

    /// <summary>
    /// CmdError and TimedOut are independent flags, so a caller checking for failure has to test
    /// both.
    /// </summary>
    public interface ICmdResponse
    {
        string Cmd { get; }
        string Response { get; }
        bool CmdError { get; }
        bool TimedOut { get; }
    }

    /// <summary>
    /// Values after Unknown are implicit and count up by one: Dolphin is 1, FiberChek is 7 and
    /// VortexRm is 25. Inserting a member in the middle renumbers every later one, which changes
    /// the meaning of any number already stored or exchanged.
    /// </summary>
    public enum DolphinHardwareType
    {
        Unknown = 0,
        Dolphin,
        Bufeo,
        Boto,
        Chum,
        OrcaPCM,
        OrcaBTM,
        FiberChek,
        Sidewinder,
        Dolphin2,
        Dolphin2008,
        Dolphin7K,
        Dolphin475,
        P5000_I,
        P5000_M,
        P5000_MX,
        P5000_MX_P,
        P5000_FX,
        P5000_T,
        P5000_V,
        P5000_Z,
        FITETS,
        FITETSFX,
        VTM2,
        Vortex2,
        VortexRm
    }

    public enum OrcaConfiguration
    {
        EVTARA = 0,
        ATT
    }

    /// <summary>
    /// Numbering is independent of the other device enums. HD4i is 1 here but 5 in SCFDeviceType,
    /// and FiberChek is 13 here, 7 in DolphinHardwareType and 17 in SCFDeviceType. Map between them
    /// by name, not by cast.
    /// </summary>
    public enum OrcaDeviceType
    {
        Unknown = 0,
        HD4i,
        HD4iP,
        OLP_82,
        OLP_82P,
        FVAi_2400,
        FVAi_2400_L,
        FVAi_2200,
        FVAi_2080,
        FVDi_2400,
        FVDi_2400_L,
        FVDi_2200,
        FVDi_2080,
        FiberChek,
        Sidewinder,
        Bufeo,
        BufeoZ,
        Boto,
        BotoZ,
        Chum,
        ChumZ,
        Delphin,
        DelphinZ,
        Dorado,
        DoradoZ,
        FiberBTM,
        FiberBTM2,
        TYPE_TANTOR_OPM_BOSTON,
        TYPE_TANTOR_SCDV,
        /// <summary>
        /// An alias of Unknown, so both names are 0. It takes no new number, and Enum.ToString on 0
        /// may return either name.
        /// </summary>
        NONE = Unknown
    }

    /// <summary>
    /// Command tokens as sent in command text. Tokens containing a space, such as "BATTERY LEVEL",
    /// are a main token followed by a sub-keyword, so they begin with another token's text.
    /// </summary>
    public static class SCFDeviceCommands
    {
        public const string GreenThreshold = "GREENTHRESHOLD";
        public const string YellowThreshold = "YELLOWTHRESHOLD";
        public const string DeviceTime = "TIM";
        public const string FiberCenter = "CENTER";
        public const string Active = "ACTIVE";
        public const string On = "ON";
        public const string Off = "OFF";
        public const string ButtonPress = "BTN";
        public const string Capture = "CAP";
        public const string Exposure = "EXP";
        public const string Mag = "MAG";
        public const string Model = "MOD";
        /// <summary>
        /// Shares the value "RSP" with Response below. The two names cannot both appear as case
        /// labels in one switch, because C# rejects duplicate constant labels.
        /// </summary>
        public const string ChallengeResponse = "RSP";
        public const string SerialNo = "SNO";
        public const string Label = "LABEL";

        public const string Status = "STA";
        public const string Test = "TST";
        public const string ConnectorTestStatus = "CONNTST";
        public const string Unlock = "ULK";
        public const string HardwareAssembly = "HW_ASM";
        public const string HardwareVersion = "HW_VER";
        public const string Version = "VER";
        public const string Video = "VID";
        public const string Zone = "ZON";
        public const string Challenge = "CHG";
        public const string Error = "ERR";
        public const string Shutter = "SHU";
		public const string Calibrations = "CAL";
        public const string StillImageMag = "STILLIMAGEMAG";
        public const string FiberTracking = "FIBERTRACKING";
        public const string CenterTracking = "CENTERTRACKING";
        public const string Echo = "ECH";
        public const string Response = "RSP";
        public const string LiveFrameSize = "USBVIDEOSIZE";
        public const string ForceUsbFS = "FORCEUSBFS";
        public const string USP = "USP";
        public const string PanX = "PNX";
        public const string PanY = "PNY";
        public const string SendFocus = "SENDFOCUS";
        public const string Upload = "UPL";
        public const string Flash = "FBI";
        public const string Tiny = "TINY";
        public const string EnhanceUSBContrast = "ENHANCEUSBCONTRAST";
        public const string FiberKind = "FIBERKIND";
        public const string Log = "LOG";
        public const string Reset = "RST";
        public const string ResetUSB = "RSU";
        public const string FindCenterOnCapture = "FINDCENTERONCAPTURE";
        public const string SelectCalibration = "SEL";
        public const string PowerMeterData = "OPMSTORE";
        public const string Connector = "CONNECTOR";

        public const string Profiles = "PROFILE"; //command for updating profiles

        /// <summary>
        /// Composite format strings: fill {0} with string.Format before sending. For example,
        /// string.Format(DirectoryListing, "IMAGES") gives "SDC DIR IMAGES". Sending them
        /// unformatted leaves the literal braces in the command.
        /// </summary>
        public const string SaveBitmaps = "BMP PARSE {0}";
        public const string SaveFonts = "SDC SAVEUPL LANGUAGE/{0}/FONTS.DAT";
        public const string SaveStrings = "SDC SAVEUPL LANGUAGE/{0}/STRINGS.TXT";
        public const string SaveBootBin = "SDC SAVEUPL BOOT.BIN";
        public const string SaveUpload = "SDC SAVEUPL {0}";

        public const string DirectoryListing = "SDC DIR {0}";

        /// <summary>
        /// The same "SDC" token that starts the SaveUpload and DirectoryListing strings above.
        /// </summary>
        public const string SDCARD = "SDC";
        public const string MKDIR = "MKDIR";
        public const string DEL = "DEL";
        public const string USBAppState = "USBAPP";
        public const string App = "APP";
        public const string RTC = "RTC";
        public const string EPOCH = "EPOCH";
        public const string ImageStore = "IMGSTORE";
        public const string OPMType = "OPMTYPE";
        /// <summary>
        /// The member name and the token differ, so searches by token must use "MFG".
        /// </summary>
        public const string LEDNormalize = "MFG";
        public const string Memory = "MEM";

        public const string Exp0Shutter = "EXP0SHUTTER";
        public const string Exp1000Shutter = "EXP1000SHUTTER";
        
        public const string Language = "LANGUAGE";

        public const string SupportsRepeatedCapture = "SUPPORTSREPEATEDCAPTURE";
        public const string FCMobile = "FCMOBILE";
        public const string PassFail = "PASSFAIL";
        public const string USBVideo = "USBVIDEO";

        public const string WifiUpdate = "WIFI UPDATE";
        public const string CamBuffer = "CAMBUF";
        public const string UpdateInProgress = "UPDATEINPROGRESS";

        public const string AdvancedFocus = "ADVANCEDFOCUS";
        /// <summary>
        /// Both of these begin with the USBEnum token below, followed by a sub-keyword.
        /// CalibrateFocusMotor likewise extends AutoFocus.
        /// </summary>
        public const string HSFailure = "USBENUM HSFAILURE";
        public const string ResetCount = "USBENUM COUNT";
        public const string USBEnum = "USBENUM";
        public const string AutoFocus = "AUTOFOCUS";
        public const string FocusMotor = "FOCUSMOTOR";
        public const string CalibrateFocusMotor = "AUTOFOCUS CALIBRATE";
        public const string USBConnectMode = "USBCONNECTMODE";
        public const string AutoFocusOnInsert = "AUTOFOCUSONINSERT";
        public const string TestOnAutoFocus = "TESTONAUTOFOCUS";
        public const string MinCentrationUM = "MINCENTRATIONUM";
        public const string AutoFocusOnInsertOccurred = "AFONINSERTOCCURED";
        public const string NotifyAFOnInsert = "NOTIFYAFONINSERT";
        public const string InspectOutsideZones = "INSPECTOUTSIDEZONES";
        public const string OverlayMode = "OVERLAYMODE";
        public const string Save = "SAVE";
        public const string Power = "POWER";
        public const string ShowCenteringLimit = "SHOWCENTERINGLIMIT";
        public const string USBStatus = "USBSTATUS";
        /// <summary>
        /// BFG and BATTERY entries are each one token plus a sub-keyword, so each pair shares a
        /// leading token.
        /// </summary>
        public const string BFGCharge = "BFG CHARGE";
        public const string BFGVolts = "BFG VOLTS";
        public const string Timeout = "TIMEOUT";
    	public const string UserInfo = "USERINFO";
        public const string OPMCxnStatus = "OPMCXNSTATUS";
        public const string BatteryLevel = "BATTERY LEVEL";
        public const string BatteryVolts = "BATTERY VOLTS";
        public const string BatteryChargeState = "BATTERY CHARGESTATE";
        public const string BatteryHealth = "BATTERY HEALTH";
        public const string AutoFocusCount = "AFCOUNT";
        public const string FocusMotorStepCount = "STEPCOUNT";
        public const string PanMotor = "PANMOTOR";
        public const string AutoPan = "AUTOPAN";
        public const string FileGet = "FILE GET";
        public const string TouchScreenCommand = "TSC SIM";
        public const string LCDStreamState = "LCD";
    }

    /// <summary>
    /// Every token here begins with "NTSC".
    /// </summary>
    public static class NTSCCommands
    {
        public const string NTSC_FiberKind = "NTSCFIBERKIND";
        public const string NTSC_CladdingDiameter = "NTSCCLADDINGDIAM";
        public const string NTSC_UMPerPixel = "NTSCUMPERPIXEL";
        public const string NTSC_NMPerPixel = "NTSCNMPERPIXEL";
        public const string NTSC_Support = "NTSCSUPPORT";
    }


    public static class SmartFiberOPMCalCommands
    {
        /// <summary>
        /// "OPMCAL UPPER" is a prefix of this token, and the same holds for the wavelength pair. If
        /// replies are matched by prefix, test the longer token first, or the shorter one matches
        /// both.
        /// </summary>
        public const string OPMCalUpperComplete = "OPMCAL UPPER FINISH";
        public const string OPMCalUpper = "OPMCAL UPPER";
        public const string OPMCalResistor = "OPMCAL RESISTOR";
        public const string OPMCalWavelength = "OPMCAL WAVELENGTH";
        public const string OPMCalWavlengthComplete = "OPMCAL WAVELENGTH FINISH";
        public const string OPMCalExpDate = "OPMCAL EXP_DATE";
    }

    public static class SmartFiberDeviceOPMCommands
    {
        /// <summary>
        /// "OPM" is a prefix of OPMREAD, OPMFUNC and OPMWAV, so matching by prefix on this token
        /// also hits those.
        /// </summary>
        public const string OPMState = "OPM";
        public const string OPMRead = "OPMREAD";
        public const string OPMFunc = "OPMFUNC";
        public const string AutoWave = "AUTOWAVE";
        public const string Threshold = "THRESHOLD";
        public const string WaveSel = "WAVESEL";
        public const string NumWavelengths = "NUMWAVELENGTHS";
        public const string SetRef = "SETREF";
        public const string AddWave = "ADDWAVE";
        public const string DelWave = "DELWAVE";
        public const string OPMWave = "OPMWAV";
        /// <summary>
        /// These are sub-keywords that follow OPMWAV rather than standalone commands.
        /// </summary>
        public const string OPMWaveValue = "VALUE";
        public const string OPMWaveEnable = "ENABLE";
        public const string OPMWaveRef = "REFERENCE";
        public const string OPMWaveLowLimit = "LOW";
        public const string OPMWaveHighLimit = "HIGH";
        public const string OPMWaveWarnLimit = "WARNING";
    }

    public enum UploadType
    {
        None = 0,
        Flash,
        BMPImage
    }

    /// <summary>
    /// Values are explicit from 0 to 14, so any integer in that range casts to a named member.
    /// </summary>
    public enum FirmwareResult
    {
        FirmwareSuccess = 0,
        UploadFailed = 1,
        CorruptFlash = 2,
        InvalidFirmware = 3,
        FirmwareNotFound = 4,
        FontFailure = 5,
        BitmapFailure = 6,
        StringsFailure = 7,
        None = 8,
        BootFileFailure = 9,
        ConnectionLost = 10,
        SaveFileFailure = 11,
        DeleteFileFailure = 12,
        Unknown = 13,
        /// <summary>
        /// These four are aliases and take no new numbers. Success equals FirmwareSuccess (0) and
        /// OperationFailed equals Unknown (13), so comparisons by either name agree.
        /// </summary>
        Success = FirmwareSuccess,
        StringFailure = StringsFailure,
        WriteConnectionLost = ConnectionLost,
        OperationFailed = Unknown,
        /// <summary>
        /// Explicitly 14. An implicit member after OperationFailed would also get 13 + 1 = 14.
        /// </summary>
        NoUpgrade = 14
    }

    public enum FiberTracking
    {
        LIVE = 0,
        CAPTURE,
        OFF
    }

    public enum StillImageCaptureType
    {
        LOW = 0,
        HIGH,
        BOTH,
        Quick
    }

    public enum LiveVideoParameters
    {
        STD = 0,
        LARGE
    }

    public enum USBSpeed
    {
        FS = 0, HS
    }

    public enum USBAppState
    {
        OPM = 0,
        PCM,
        NONE
    }

    public enum OPMType
    {
        NONE = 0, 
        STD, 
        HIGHPOWER 
    }

    /// <summary>
    /// ACTIVE and NAME also appear in SCFDeviceCommands and CalParams, so one string can belong to
    /// several groups.
    /// </summary>
    public static class ZoneParams
    {
        public const string Active = "ACTIVE";
        public const string Name = "NAME";
        public const string ID = "ID";
        public const string MaxDirtDiam = "MAXDIRTDIAM";
        public const string MaxDirtArea = "MAXDIRTAREA";
        public const string MaxSumDirtDiam = "MAXSUMDIRTDIAM";
        public const string MaxSumDirtArea = "MAXSUMDIRTAREA";
        public const string MaxNumDirt = "MAXNUMDIRT";
        public const string MinDirtDiam = "MINDIRTDIAM";
        public const string MinDirtArea = "MINDIRTAREA";
        public const string MaxChipExtent = "MAXCHIPEXTENT";
        public const string MaxChipDiam = "MAXCHIPDIAM";
        public const string MaxChipArea = "MAXCHIPAREA";
        public const string MaxSumChipExtent = "MAXSUMCHIPEXTENT";
        public const string MaxSumChipArea = "MAXSUMCHIPAREA";
        public const string MaxSumChipDiam = "MAXSUMCHIPDIAM";
        public const string MaxNumChip = "MAXNUMCHIP";
        public const string MinChipExtent = "MINCHIPEXTENT";
        public const string MinChipArea = "MINCHIPAREA";
        public const string MinChipDiam = "MINCHIPDIAM";
        public const string MaxNumScratch = "MAXNUMSCRATCH";
        public const string MaxScratchWidth = "MAXSCRATCHWIDTH";
        public const string MinScratchWidth = "MINSCRATCHWIDTH";
    }

    /// <summary>
    /// AutoFocusOffset sends "TIPAFOFFSET", which differs from its member name.
    /// </summary>
    public static class CalParams
    {
        public const string CaptureButtonMode = "CAPTUREBUTTONMODE";
        public const string UMPerPixel = "UMPERPIXEL";
        public const string LowMagExpLive = "LOWMAGEXPLIVE";
        public const string LowMagExpStill = "LOWMAGEXPSTILL";
        public const string HighMagExpLive = "HIGHMAGEXPLIVE";
        public const string HighMagExpStill = "HIGHMAGEXPSTILL";
        public const string CladdingDiam = "CLADDINGDIAM";
        public const string CoreDiam = "COREDIAM";
        public const string FiberKinds = "FIBERKINDS";
        public const string SupportedFibers = "SUPPORTEDFIBERS";
        public const string CladdingDirtSensitivity = "CLADDINGDIRTSENSITIVITY";
        public const string CladdingChipSnesitivity = "CLADDINGCHIPSENSITIVITY";
        public const string FerruleDirtSensitivity = "FERRULEDIRTSENSITIVITY";
        public const string Name = "NAME";
        public const string SortIndex = "SORTINDEX";
		public const string ScratchSensitivity = "SCRATCHSENSITIVITY";
        public const string FindScratches = "FINDSCRATCHES";
        public const string FindDarkScratches = "FINDDARKSCRATCHES";
        public const string MaximumScratches = "MAXIMUMSCRATCHES";
        public const string MinFocus = "MINFOCUS";
        public const string NominalFocus = "NOMINALFOCUS";
        public const string AutoSizeCal = "AUTOSIZECAL";
        public const string AutoFocusOffset = "TIPAFOFFSET";
    }

    public enum LCDCommandType
    {
        TAP = 0,
        HOLD
    }

    public enum ZoomLevel
    {
        Low = 0,
        High
    }

    public enum ConnTestFiberState
    {
        Unknown = 0,
        Pass,
        Fail,
        Error,
        Captured,
        NotFound,
        Ignored
    }

    /// <summary>
    /// Image and Still are both bit 0, and Inspection is Pass | Fail = 6. HasFlag(Inspection) is
    /// true only when both bits are set, so a value of Pass (2) returns false. Use (value &amp;
    /// Inspection) != 0 to test for either bit. Still | Conn is 9.
    /// </summary>
    [Flags]
    public enum StoredImageType
    {
        Image = 1 << 0,
        Still = 1 << 0, //consolidate lingo
        Pass = 1 << 1,
        Fail = 1 << 2,
        Inspection = Pass | Fail,
        Conn = 1 << 3
    }

    public enum StoredInspectionFormat
    {
        HTML = 0,
        PDF = 1,
    }

    public enum OverlayMode
    {
        None = 0,
        Rings,
        RingsAndTable
    }

    public enum CaptureButtonMode
    {
        CAPTURE = 0,
        TEST = 1,
        NOOP = 2,
        SaveButton
    }

    public enum USBConnectMode
    {
        FULL = 0,
        HIGH = 1,
        AUTO = 2
    }

    /// <summary>
    /// Enabled is 0 and Disabled is 1, the reverse of a 0/1 boolean, so a raw 1 means disabled.
    /// </summary>
    public enum EnabledFlags
    {
        Enabled = 0,
        Disabled = 1
    }

    /// <summary>
    /// Not marked [Flags], although BOTH (3) equals LIVE | STILL numerically.
    /// </summary>
    public enum ImageContrast
    {
        OFF = 0,
        LIVE,
        STILL,
        BOTH
    }

    /// <summary>
    /// No member has the value 8, so Enum.IsDefined returns false for 8 and ToString prints the
    /// number.
    /// </summary>
    public enum UserInfoFieldID
    {
        Company = 0,
        Address,
        Customer,
        Location,
        JobID,
        Operator,
        CableID,
        Connector,
        JobComments = 9,
        FiberIDBase = 10
    }

    /// <summary>
    /// Every member other than Success and its alias None is negative, so a value below zero marks
    /// a failure code.
    /// </summary>
    public enum TestErrorCode
    {
        Success = 0,
        Image_Fail = -1,
        Fiber_Not_Found = -2,
        Pass_Fail_Disabled = -3,
        USB_Video_Disabled = -4,
        Centration_Exceeded = -5,
        Focus_Too_Low = -6,
        AutoFocus_Failed = -7,
        AF_Cal_Failed = -8,
        Motor_Pwr_Err = -9,
        Panning_Err = -10,
        /// <summary>
        /// Aliases share their targets' values: HoleNotFound is -2 and HighMagFocusTooLow is -6.
        /// The members after them are explicit, so the aliases shift no numbers.
        /// </summary>
        None = Success,
        HoleNotFound = Fiber_Not_Found,
        LowMagCentration = Centration_Exceeded,
        HighMagFocusTooLow = Focus_Too_Low,
        Undefined = -11,
        PasswordRequired = -12,
        ProductFailAccessDenied = -13,
        SpectralTimeout = -14
    }

    /// <summary>
    /// Success is 3 rather than 0, so default(SmartFiberFileStatus) and any unassigned field read
    /// as InternalError.
    /// </summary>
    public enum SmartFiberFileStatus
    {
        InternalError = 0,
        FileNotFound = 1,
        InvalidProfile = 2,
        Success = 3
    }

    /// <summary>
    /// Shares member names with OrcaDeviceType and DolphinHardwareType but not their numbers. HD4i
    /// is 5 here against 1 in OrcaDeviceType.
    /// </summary>
    public enum SCFDeviceType
    {
        Unknown = 0,
        Dolphin,
        Bufeo,
        Boto,
        Chum,
        HD4i,
        HD4iP,
        OLP_82,
        OLP_82P,
        FVAi_2400,
        FVAi_2400_L,
        FVAi_2200,
        FVAi_2080,   
        FVDi_2400,
        FVDi_2400_L,
        FVDi_2200,
        FVDi_2080,
        FiberChek,
        Pacu,
        Sidewinder,
        Humuhumu,
        AGM,
        OrcaOpmPcm
    }

    public enum LCDStreamState
    {
        SENDFRAMES = 0,
        STOPFRAMES = 1,
        /// <summary>
        /// An alias of STOPFRAMES, so both are 1 and compare equal.
        /// </summary>
        STOPPED = STOPFRAMES
    }
}
