/*
 * Names the text-protocol message types used with the device, maps each to the command text sent
 * over the wire, and converts between binary frames and parsed string messages. SCFMessageTypes
 * fills DeviceCommandMap once, in its static constructor, by asking GetDeviceCommand about every
 * public string constant and every name in USBPowerMeter.OPMMessageTypes.AllMessageTypes.
 * SCFStringMsgStream sits on a binary message stream. Incoming frames whose header byte is 'N' or
 * 'T' are decoded as UTF-8, split by Parse into command, response and space-separated parts, and
 * raised as SCFStringMessage objects. Outgoing messages are joined into one line and wrapped in
 * carriage returns before being sent as a binary frame.
 */
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Adapters;
using EVTARA.FIT.Devices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace EVTARA.FIT.SmartClassFiber
{
	/// <summary>
	/// Every constant holds its own name as its value, so one string serves both as the
	/// message-type identifier and as the key of DeviceCommandMap. A constant whose value
	/// GetDeviceCommand does not know is left out of that map.
	/// </summary>
	public class SCFMessageTypes
	{
		public const string EchoLoadConnectorMapComplete = "EchoLoadConnectorMapComplete";
		public const string EchoLoadConnectorTestComplete = "EchoLoadConnectorTestComplete";
		public const string EchoLoadProfileMapComplete = "EchoLoadProfileMapComplete";
		public const string EchoLoadCalibrationsComplete = "EchoLoadCalibrationsComplete";
		public const string EchoSaveCalibrationComplete = "EchoSaveCalibrationComplete";
		public const string EchoLoadWavelengthsComplete = "EchoLoadWavelengthsComplete";
		public const string EchoLoadImportFileComplete = "EchoLoadImportFileComplete";
		public const string EchoRunInspectionComplete = "EchoRunInspectionComplete";
		public const string EchoSyncDateTimeComplete = "EchoSyncDateTimeComplete";
		public const string Echo = "Echo";
		public const string LoadOPMData = "LoadOPMData";
		public const string DeleteOPMData = "DeleteOPMData";
		public const string ImportCount = "ImportCount";
		public const string ImportDirectory = "ImportDirectory";
		public const string ImportGet = "ImportGet";
		public const string ImportDelete = "ImportDelete";
		public const string ImportLock = "ImportLock";
		public const string ImportUnlock = "ImportUnlock";
		public const string ImportGroupDirectory = "ImportGroupDirectory";
		public const string ProfilesMap = "ProfilesMap";
		public const string ProfileGet = "ProfileGet";
		public const string ProfileDelete = "ProfileDelete";
		public const string ProfilePut = "ProfilePut";
		public const string ProfileCount = "ProfileCount";
		public const string AppliedProfile = "AppliedProfile";
		public const string ConnectorCount = "ConnectorCount";
		public const string ConnectorMap = "ConnectorMap";
		public const string ConnectorGet = "ConnectorGet";
		public const string ConnectorPut = "ConnectorPut";
		public const string ConnectorDelete = "ConnectorDelete";
		public const string ConnectorHandle = "ConnectorHandle";
		public const string GetConnectorTest = "GetConnectorTest";
		public const string SerialNumber = "SerialNumber";
		public const string Unlock = "Unlock";
		public const string UnlockChallenge = "UnlockChallenge";
		public const string UnlockResponse = "UnlockResponse";
		public const string UnlockState = "UnlockState";
		public const string Calibrations = "Calibrations";
		public const string SelectCalibration = "SelectCalibration";
		public const string MarkCalibrationInactive = "MarkCalibrationInactive";
		public const string UpdateCalibrationParameter = "UpdateCalibrationParameter";
		public const string SelectedCalibrationIndex = "SelectedCalibrationIndex";
		public const string NTSCFiberKind = "NTSCFiberKind";
		public const string NTSCMicronsPerPixel = "NTSCMicronsPerPixel";
		public const string NTSCCladdingDiameter = "NTSCCladdingDiameter";
		public const string IsNoAnalogBufeo = "IsNoAnalogBufeo";
		public const string UploadRequest = "UploadRequest";
		public const string UploadPayload = "UploadPayload";
		public const string FileGet = "FileGet";
		public const string FileGetProgress = "FileGetProgress";
		public const string HardwareAssembly = "HardwareAssembly";
		public const string HardwareVersion = "HardwareVersion";
		public const string FirmwareVersion = "FirmwareVersion";
		public const string Reset = "Reset";
		public const string ResetUSB = "ResetUSB";
		public const string AdHocCommand = "AdHocCommand";
		public const string FlashFirmware = "FlashFirmware";
		public const string TinyCommand = "TinyCommand";
		public const string USBAppState = "USBAppState";
		public const string DateTime = "DateTime";
		public const string SaveBitmaps = "SaveBitmaps";
		public const string SaveUpload = "SaveUpload";
		public const string SaveFonts = "SaveFonts";
		public const string SaveStrings = "SaveStrings";
		public const string SaveBootBin = "SaveBootBin";
		public const string OPMType = "OPMType";
		public const string Label = "Label";
		public const string DirectoryListing = "DirectoryListing";
		public const string DeviceTime = "DeviceTime";
		public const string LEDNormalize = "LEDNormalize";
		public const string Memory = "Memory";
		public const string Exp0Shutter = "Exp0Shutter";
		public const string Exp1000Shutter = "Exp1000Shutter";
		public const string Status = "Status";
		public const string NeedsUpdate = "NeedsUpdate";
		public const string NeedsWifiUpdate = "NeedsWifiUpdate";
		public const string Language = "Language";
		public const string CreateDirectory = "CreateDirectory";
		public const string DeleteFileDir = "DeleteFileDir";
		public const string UpdateWifi = "UpdateWifi";
		public const string PassFailEnabled = "PassFailEnabled";
		public const string USBVideoEnabled = "USBVideoEnabled";
		public const string FCMobileEnabled = "FCMobileEnabled";
		public const string EnablePassFail = "EnablePassFail";
		public const string EnableFCMobile = "EnableFCMobile";
		public const string EnableUSBVideo = "EnableUSBVideo";
		public const string SaveCameraBuffer = "SaveCameraBuffer";
		public const string OPMCalExpDate = "OPMCalExpDate";
		public const string Power = "Power";
		public const string BatteryLevel = "BatteryLevel";
		public const string BatteryLevelVolts = "BatteryLevelVolts";
		public const string AutoOff_OnBattery = "AutoOff_OnBattery";
		public const string AutoOff_OnPower = "AutoOff_OnPower";
		public const string Screensaver_OnBattery = "Screensaver_OnBattery";
		public const string Screensaver_OnPower = "Screensaver_OnPower";
		public const string UserInfoFieldValue = "UserInfoFieldValue";
		public const string AppState = "AppState";
		public const string IsOPMConnected = "IsOPMConnected";
		public const string BatteryChargeState = "BatteryChargeState";
		public const string BatteryHealth = "BatteryHealth";
		public const string HSFailure = "HSFailure";
		public const string ResetCount = "ResetCount";
		public const string FiberCenter = "FiberCenter";
		public const string Capture = "Capture";
		public const string Exposure = "Exposure";
		public const string LowExposureStill = "LowExposureStill";
		public const string HighExposure = "HighExposure";
		public const string HighExposureStill = "HighExposureStill";
		public const string Magnification = "Magnification";
		public const string Model = "Model";
		public const string Video = "Video";
		public const string UpdateInProgress = "UpdateInProgress";
		public const string AdvancedFocus = "AdvancedFocus";
		public const string FiberTracking = "FiberTracking";
		public const string CenterTracking = "CenterTracking";
		public const string LiveFrameSize = "LiveFrameSize";
		public const string ForceUSBFS = "ForceUSBFS";
		public const string VideoFrame = "VideoFrame";
		public const string LCDFrame = "LCDFrame";
		public const string LCDStreamState = "LCDStreamState";
		public const string LCDCommandExecute = "LCDCommandExecute";
		public const string LCDCommandType = "LCDCommandType";
		public const string LCDScreenX = "LCDScreenX";
		public const string LCDScreenY = "LCDScreenY";
		public const string EnhanceUSBContrast = "EnhanceUSBContrast";
		public const string Speed = "Speed";
		public const string FindCenterOnCapture = "FindCenterOnCapture";
		public const string SendFocus = "SendFocus";
		public const string GreenThreshold = "GreenThreshold";
		public const string YellowThreshold = "YellowThreshold";
		public const string StillImageCaptureType = "StillImageCaptureType";
		public const string CaptureButtonMode = "CaptureButtonMode";
		public const string CaptureButtonPress = "CaptureButtonPress";
		public const string MagButtonPress = "MagButtonPress";
		public const string StillImageCapture = "StillImageCapture";
		public const string StillImageCaptureProgress = "StillImageCaptureProgress";
		public const string PanX = "PanX";
		public const string PanY = "PanY";
		public const string UMPerPixel = "UMPerPixel";
		public const string FiberKind = "FiberKind";
		public const string CladdingDiameter = "CladdingDiameter";
		public const string CoreDiameter = "CoreDiameter";
		public const string SupportsRepeatedCapture = "SupportsRepeatedCapture";
		public const string USBConnectMode = "USBConnectMode";
		public const string InspectOutsideZones = "InspectOutsideZones";
		public const string TestAutoFocusButtonPress = "TestAutoFocusButtonPress";
		public const string PhysicalPanX = "PhysicalPanX";
		public const string AutoPanX = "AutoPanX";
		public const string TestFiber = "TestFiber";
		public const string ProfileSet = "ProfileSet";
		public const string FeatureMap = "FeatureMap";
		public const string FeatureMapProgress = "FeatureMapProgress";
		public const string InspectionResult = "InspectionResult";
		public const string InspectionResultProgress = "InspectionResultProgress";
		public const string MinCentrationUM = "MinCentrationUM";
		public const string ConnTestState = "ConnTestState";
		public const string TestStarted = "TestStarted";
		public const string TestFinished = "TestFinished";
		public const string TestedImageOverlays = "TestedImageOverlays";
		public const string SaveStarted = "SaveStarted";
		public const string SaveFinished = "SaveFinished";
		public const string ShowCenteringLimit = "ShowCenteringLimit";
		public const string SaveButtonPressed = "SaveButtonPressed";
		public const string CaptureStarted = "CaptureStarted";
		public const string CaptureFinished = "CaptureFinished";
		public const string AutoFocus = "AutoFocus";
		public const string FocusMotorMoveRel = "FocusMotorMoveRel";
		public const string FocusMotorMoveComplete = "FocusMotorMoveComplete";
		public const string AutoFocusOnInsertComplete = "AutoFocusOnInsertComplete";
		public const string FocusMotorEnable = "FocusMotorEnable";
		public const string FocusMotorDisable = "FocusMotorDisable";
		public const string FocusMotorCalibrate = "FocusMotorCalibrate";
		public const string AutoFocusOnInsert = "AutoFocusOnInsert";
		public const string TestOnAutoFocus = "TestOnAutoFocus";
		public const string NotifyAFOnInsert = "NotifyAFOnInsert";
		public const string AutoFocusCount = "AutoFocusCount";
		public const string FocusMotorStepCount = "FocusMotorStepCount";
		public const string USBStatus = "USBStatus";

		private static Dictionary<MessageType, string> _LegacyNamesMap = new Dictionary<MessageType, string>();
		private static Dictionary<string, MessageType> _ReverseLegacyNamesMap = new Dictionary<string, MessageType>();
		public static IDictionary<MessageType, string> LegacyNamesMap
		{
			get
			{
				return _LegacyNamesMap;
			}
		}
		public static IDictionary<string, MessageType>ReverseLegacyNamesMap
		{
			get
			{
				return _ReverseLegacyNamesMap;
			}
		}

		/// <summary>
		/// Keyed by message-type name. Names for which GetDeviceCommand returns null are absent,
		/// while names mapped to string.Empty (UploadPayload, AdHocCommand, ProfileSet) are present
		/// with an empty command. The property hands out this same instance, so writes through it
		/// change the shared map.
		/// </summary>
		private static Dictionary<string, string> _DeviceCommandMap = new Dictionary<string, string>();
		public static IDictionary<string, string> DeviceCommandMap
		{
			get
			{
				return _DeviceCommandMap;
			}
		}

		/// <summary>
		/// Runs once, before the first use of the class. Const fields are static literal fields, so
		/// GetFields with Static and Public returns them and GetValue(null) reads their values. The
		/// indexer assignment, rather than Add, lets a name seen in both loops be stored again
		/// without an exception; the later loop's value is the one kept.
		/// </summary>
		static SCFMessageTypes()
		{
			foreach (FieldInfo finfo in typeof(SCFMessageTypes).GetFields(BindingFlags.Static | BindingFlags.Public)
				.Where(f => f.FieldType == typeof(string)))
			{
				string messageTypeName = (string)finfo.GetValue(null);
				string deviceCommand = GetDeviceCommand(messageTypeName);
				if (deviceCommand != null)
				{
					_DeviceCommandMap[messageTypeName] = deviceCommand;
				}
			}

			// No constant of this class has the values of the string-literal cases near the end of
			// GetDeviceCommand, such as "Threshold" or "SendCalCommand", so those cases can only
			// be matched by names arriving through this loop.
			foreach (string messageTypeName in USBPowerMeter.OPMMessageTypes.AllMessageTypes)
			{
				string deviceCommand = GetDeviceCommand(messageTypeName);
				if (deviceCommand != null)
				{
					_DeviceCommandMap[messageTypeName] = deviceCommand;
				}
			}
		}

		/// <summary>
		/// Maps a message-type name to the command text the device expects, or returns null when
		/// the name has no command. Several names share one command: EnablePassFail and
		/// PassFailEnabled both give "PASSFAIL", and the Echo names all give "ECH", so the map
		/// cannot be reversed uniquely. Results holding {0}, such as SaveBitmaps, SaveUpload or
		/// DirectoryListing, are composite format templates that need an argument filled in before
		/// use.
		/// </summary>
		private static string GetDeviceCommand(string messageType)
		{
			switch (messageType)
			{
				// Although written first, default is taken only when no case label matches; the
				// order of labels in a C# switch does not affect matching.
				default:
					return null;
				case NotifyAFOnInsert:
					return "NOTIFYAFONINSERT";
				case AutoFocusOnInsert:
					return "AUTOFOCUSONINSERT";
				case TestOnAutoFocus:
					return "TESTONAUTOFOCUS";
				case MinCentrationUM:
					return "MINCENTRATIONUM";
				case InspectOutsideZones:
					return "INSPECTOUTSIDEZONES";
				case HSFailure:
					// Commands may contain spaces; when a reply comes back under such a command,
					// Parse splits it into CmdParts, e.g. "USBENUM COUNT" into ["USBENUM",
					// "COUNT"].
					return "USBENUM HSFAILURE";
				case ResetCount:
					return "USBENUM COUNT";
				case AdvancedFocus:
					return "ADVANCEDFOCUS";
				case UpdateInProgress:
					return "UPDATEINPROGRESS";

				case SaveCameraBuffer:
					return "CAMBUF GET";

				case EnableFCMobile:
				case FCMobileEnabled:
					return "FCMOBILE";
				case EnablePassFail:
				case PassFailEnabled:
					return "PASSFAIL";
				case EnableUSBVideo:
				case USBVideoEnabled:
					return "USBVIDEO";
				case UpdateWifi:
					return "WIFI UPDATE";
				case DeleteFileDir:
					return "SDC DEL";
				case CreateDirectory:
					return "SDC MKDIR";
				case Language:
					return "LANGUAGE";
				case LEDNormalize:
					return "MFG";
				case Memory:
					return "MEM";
				case Exp0Shutter:
					return "EXP0SHUTTER";
				case Exp1000Shutter:
					return "EXP1000SHUTTER";
				case OPMType:
					return "OPMTYPE";
				case DateTime:
					return "RTC EPOCH";
				case SaveBitmaps:
					return "BMP PARSE {0}";
				case SaveFonts:
					return "SDC SAVEUPL LANGUAGE/{0}/FONTS.DAT";
				case SaveStrings:
					return "SDC SAVEUPL LANGUAGE/{0}/STRINGS.TXT";
				case SaveUpload:
					return "SDC SAVEUPL {0}";
				case SaveBootBin:
					return "SDC SAVEUPL BOOT.BIN";
				case CladdingDiameter:
					return "CLADDINGDIAM";
				case CoreDiameter:
					return "COREDIAM";
				case FiberKind:
					return "FIBERKIND";
				case FiberCenter:
					return "CENTER";
				case UnlockState:
				case Unlock:
					return "ULK";
				case UnlockChallenge:
					return "CHG";
				case UnlockResponse:
					return "RSP";
				case DirectoryListing:
					return "SDC DIR {0}";
				case Label:
					return "LABEL";
				case SerialNumber:
					return "SNO";
				case HardwareAssembly:
					return "HW_ASM";
				case HardwareVersion:
					return "HW_VER";
				case FirmwareVersion:
					return "VER";
				case Exposure:
					return "LOWMAGEXPLIVE";
				case HighExposure:
					return "HIGHMAGEXPLIVE";
				case HighExposureStill:
					return "HIGHMAGEXPSTILL";
				case LowExposureStill:
					return "LOWMAGEXPSTILL";
				case Magnification:
					return "MAG";
				case Status:
					return "STA";
				case Model:
					return "MOD";
				case Video:
					return "VID";
				case CenterTracking:
					return "CENTERTRACKING";
				case FiberTracking:
					return "FIBERTRACKING";
				case LiveFrameSize:
					return "USBVIDEOSIZE";
				case ForceUSBFS:
					return "FORCEUSBFS";
				case NTSCCladdingDiameter:
					return "NTSCCLADDINGDIAM";
				case NTSCFiberKind:
					return "NTSCFIBERKIND";
				case NTSCMicronsPerPixel:
					return "NTSCUMPERPIXEL";
				case IsNoAnalogBufeo:
					return "NTSCSUPPORT";
				case EnhanceUSBContrast:
					return "ENHANCEUSBCONTRAST";
				case SupportsRepeatedCapture:
					return "SUPPORTSREPEATEDCAPTURE";
				case Speed:
					return "USP";
				case FindCenterOnCapture:
					return "FINDCENTERONCAPTURE";
				case SendFocus:
					return "SENDFOCUS";
				case StillImageCaptureType:
					return "STILLIMAGEMAG";
				case CaptureButtonMode:
					return "CAPTUREBUTTONMODE";
				case USBConnectMode:
					return "USBCONNECTMODE";
				case DeviceTime:
					return "TIM";
				case ResetUSB:
					return "RSU";
				case Reset:
					return "RST";
				case CaptureButtonPress:
				case MagButtonPress:
					return "BTN";
				case Capture:
					return "CAP";
				case PanX:
					return "PNX";
				case PanY:
					return "PNY";
				case UMPerPixel:
					return "UMPERPIXEL";
				case MarkCalibrationInactive:
				case UpdateCalibrationParameter:
				case Calibrations:
					return "CAL";
				case Echo:
				case EchoLoadCalibrationsComplete:
				case EchoSaveCalibrationComplete:
				case EchoLoadWavelengthsComplete:
				case EchoLoadProfileMapComplete:
				case EchoLoadImportFileComplete:
				case EchoRunInspectionComplete:
				case EchoSyncDateTimeComplete:
				case EchoLoadConnectorMapComplete:
				case EchoLoadConnectorTestComplete:
					return "ECH";
				case SelectCalibration:
				case SelectedCalibrationIndex:
					return "SEL";
				case UploadRequest:
					return "UPL";
				case UploadPayload:
					// string.Empty, unlike null, keeps the name in DeviceCommandMap. If an empty
					// command is used as a message header, SCFStringMsgStream.Send treats the
					// header as blank and sends only the payload.
					return string.Empty;
				case FlashFirmware:
					return "FBI";
				case TinyCommand:
					return "TINY";
				case DeleteOPMData:
				case LoadOPMData:
					return "OPMSTORE";
				case AdHocCommand:
				case ProfileSet:
					return string.Empty;
				case USBAppState:
					return "USBAPP";
				case AppState:
					return "APP";

				case ConnectorCount:
					return "CONNECTOR COUNT";
				case ConnectorMap:
					return "CONNECTOR DIR";
				case ConnectorHandle:
					return "CONNECTOR APPLY";
				case ConnectorGet:
					return "CONNECTOR GET";
				case ConnectorDelete:
					return "CONNECTOR DEL";
				case ConnectorPut:
					return "CONNECTOR SAVEUPL";
				case GetConnectorTest:
					return "CONNTST GET";

				case ProfilesMap:
					return "PROFILE DIR";
				case ProfileGet:
					return "PROFILE GET";
				case ProfilePut:
					return "PROFILE SAVEUPL";
				case ProfileDelete:
					return "PROFILE DEL";
				case ProfileCount:
					return "PROFILE COUNT";
				case AppliedProfile:
					return "PROFILE APPLY";

				case ImportCount:
					return "IMGSTORE COUNT";
				case ImportDirectory:
					return "IMGSTORE DIR";
				case ImportGroupDirectory:
					return "IMGSTORE GROUPDIR";
				case ImportGet:
					return "IMGSTORE GET ALL";
				case ImportDelete:
					return "IMGSTORE DEL";
				case ImportLock:
					return "IMGSTORE LOCK";
				case ImportUnlock:
					return "IMGSTORE UNLOCK";

				case TestFiber:
					return "TST";

				case OPMCalExpDate:
					return "OPMCAL EXP_DATE";


				case AutoFocus:
					return "AUTOFOCUS TST";
				case FocusMotorMoveRel:
					return "FOCUSMOTOR MOVEREL";
				case FocusMotorDisable:
					return "FOCUSMOTOR DISABLE";
				case FocusMotorEnable:
					return "FOCUSMOTOR ENABLE";
				case FocusMotorCalibrate:
					return "AUTOFOCUS CALIBRATE";
				case ShowCenteringLimit:
					return "SHOWCENTERINGLIMIT";

				// Literal labels: no constant in this class has these values, so they match only
				// names supplied by USBPowerMeter.OPMMessageTypes.AllMessageTypes in the static
				// constructor.
				case "SendWaveCalComplete":
					return "OPMCAL WAVELENGTH FINISH";
				case "SendWaveCalCommand":
					return "OPMCAL WAVELENGTH";
				case "SendCalCommand":
					return "OPMCAL RESISTOR";
				case "SendUpperCalCommand":
					return "OPMCAL UPPER";
				case "SendUpperCalComplete":
					return "OPMCAL UPPER FINISH";
				case "ReadingValues":
					return "OPMREAD";

				case "SetAutoWaveMode":
				case "AutoWavelengthMode":
					return "OPMFUNC AUTOWAVE";
				case "Threshold":
					return "OPMFUNC THRESHOLD";
				case "Wavelength":
					return "OPMFUNC WAVESEL";
				case "SetReference":
					return "OPMFUNC SETREF";
				case "AddStoredWavelength":
					return "OPMFUNC ADDWAVE";
				case "DelStoredWavelength":
					return "OPMFUNC DELWAVE";

				case "StoredWavelengths":
					// Two commands in one string, separated by '\r'. Send frames text as '\r' +
					// text + '\r', so this goes out as "\rOPMWAV\rECH WAVLENGTH_LOAD_COMPLETE\r",
					// two lines back to back.
					return "OPMWAV\rECH WAVLENGTH_LOAD_COMPLETE";
				case "DeviceType":
					// Same command as Model, so two names lead to "MOD".
					return "MOD";
				case "UpdateWavelengthParameter":
					return "OPMWAV";
				case "EchoUpdateWavelengthComplete":
					return "ECH";



				case TestedImageOverlays:
					return "OVERLAYMODE";
				case USBStatus:
					return "USBSTATUS";
				case BatteryLevel:
					return "BATTERY LEVEL";
				case BatteryLevelVolts:
					return "BATTERY VOLTS";

				case BatteryChargeState:
					return "BATTERY CHARGESTATE";
				case BatteryHealth:
					return "BATTERY HEALTH";
				case AutoOff_OnBattery:
					return "TIMEOUT 0 AUTOOFF";
				case AutoOff_OnPower:
					return "TIMEOUT 1 AUTOOFF";
				case Screensaver_OnBattery:
					return "TIMEOUT 0 SCREENSAVER";
				case Screensaver_OnPower:
					return "TIMEOUT 1 SCREENSAVER";
				case UserInfoFieldValue:
					return "USERINFO";
				case IsOPMConnected:
					return "OPMCXNSTATUS";
				case AutoFocusCount:
					return "AFCOUNT";
				case FocusMotorStepCount:
					return "STEPCOUNT";

				case PhysicalPanX:
					return "PANMOTOR MOVEREL";
				case AutoPanX:
					return "AUTOPAN FIBER";

				case FileGet:
					return "FILE GET";

				case LCDCommandExecute:
					return "TSC SIM EXE";
				case LCDCommandType:
					return "TSC SIM  TYPE TAP";
				case LCDScreenX:
					return "TSC SIM  TYPE X";
				case LCDScreenY:
					return "TSC SIM  TYPE Y";

				case LCDStreamState:
					return "LCD";
			}
		}
	}

	/// <summary>
	/// A text command or reply. Header carries the command and Payload the argument or response,
	/// with Cmd and Response as aliases. Parse fills the extra properties. A message built only
	/// through the constructor, as for sending, leaves CmdParts, ResponseParts and OriginalString
	/// null and CmdError false.
	/// </summary>
	public class SCFStringMessage : Message<string, string>
	{
		public SCFStringMessage(string header, string payload)
			: base(header, payload)
		{ }

		public string Cmd
		{
			get
			{
				return Header;
			}
			internal set
			{
				Header = value;
			}
		}

		public string Response
		{
			get
			{
				return Payload;
			}
			internal set
			{
				Payload = value;
			}
		}

		/// <summary>
		/// After Parse these are never null: an empty array stands for a missing command or
		/// response.
		/// </summary>
		public string[] CmdParts { get; internal set; }
		public string[] ResponseParts { get;  internal set; }

		/// <summary>
		/// True only when the text had no '=' and matched the ??command?? form.
		/// </summary>
		public bool CmdError { get; internal set; }
		public string OriginalString { get; internal set; }
	}

	/// <summary>
	/// Adapts a binary message stream to string messages in both directions. Only notification text
	/// frames are surfaced, and every send becomes one CR-framed UTF-8 frame with a null header.
	/// </summary>
	public class SCFStringMsgStream : StreamAdapter<SCFStringMessage, SCFBinaryMessage>
	{
		public SCFStringMsgStream(IMessageStream<SCFBinaryMessage> innerStream)
		{
			this.AdaptProtected(innerStream);
		}

		protected override void OnInnerMessageReceived(SCFBinaryMessage msg)
		{
			// Header is tested with 'is byte' because any other type, or null, leaves msgType at
			// 0, and such frames are ignored. The char literals compare against the byte by their
			// numeric codes.
			byte msgType = 0;
			if (msg.Header is byte)
				msgType = (byte)msg.Header;

			// Only 'N' and 'T' frames carry text for this layer; every other frame is dropped
			// without notice.
			if (msgType == 'N' || msgType == 'T')
			{
				string notif = UTF8Encoding.UTF8.GetString(msg.Payload);
				OnNotification(notif);
			}
		}

		private void OnNotification(string msg)
		{
			if (msg == null)
				return;

			SCFStringMessage stringMsg = Parse(msg);
			// Each parsed message goes to listeners of this stream. This includes a message whose
			// Cmd is null because the text had neither '=' nor the error form.
			RaiseOuterMessageReceived(stringMsg);
		}

		/// <summary>
		/// Captures the text between doubled question marks. .+ is greedy, so "??A?? ??B??" yields
		/// "A?? ??B" rather than "A".
		/// </summary>
		static Regex _CmdErrorRegex = new Regex(@"\?\?(?<cmd>.+)\?\?");

		internal static char[] EQUALS_CHAR_ARRAY = new char[] { '=' };
		internal static char[] SPACE_CHAR_ARRAY = new char[] { ' ' };

		/// <summary>
		/// Splits device text into command and response. Example: "sno = 12345 ABC" splits at the
		/// first '=' into "sno " and " 12345 ABC", giving Cmd "SNO", Response "12345 ABC", CmdParts
		/// ["SNO"] and ResponseParts ["12345", "ABC"]. Text with neither '=' nor the ??cmd?? form
		/// still yields a message, with null Cmd and Response and empty part arrays. A null msg
		/// throws at Split.
		/// </summary>
		public static SCFStringMessage Parse(string msg)
		{
			string cmd = null;
			string response = null;
			bool cmdError = false;

			// The limit of 2 splits only at the first '=', so a response may itself contain '=':
			// "A=B=C" gives command "A" and response "B=C".
			string[] split = msg.Split(EQUALS_CHAR_ARRAY, 2);
			if (split.Length == 2)
			{
				// Only this branch uppercases the command, using the current culture's rules; the
				// error branch keeps the case it received.
				cmd = split[0].Trim().ToUpper();
				response = split[1].Trim();
			}
			else
			{
				var match = _CmdErrorRegex.Match(msg);
				if (match.Success && match.Groups.Count > 0)
				{
					// An error reply carries no response, so Response stays null and ResponseParts
					// becomes empty.
					cmd = match.Groups["cmd"].Value.Trim();
					cmdError = true;
				}
			}

			var stringMsg = new SCFStringMessage(cmd, response);
			stringMsg.CmdError = cmdError;
			stringMsg.OriginalString = msg;

			// RemoveEmptyEntries drops tokens from repeated or edge spaces: "USBENUM  COUNT" gives
			// two parts, not three.
			if (cmd != null)
				stringMsg.CmdParts = cmd.Split(SPACE_CHAR_ARRAY, StringSplitOptions.RemoveEmptyEntries);
			else
				stringMsg.CmdParts = new string[0];

			if (response != null)
				stringMsg.ResponseParts = response.Split(SPACE_CHAR_ARRAY, StringSplitOptions.RemoveEmptyEntries);
			else
				stringMsg.ResponseParts = new string[0];

			return stringMsg;
		}

		/// <summary>
		/// Joins Header and Payload with one space, and treats any field that
		/// MiscUtils.IsNullOrWhiteSpace reports blank as missing. Example: Header "SEL" with
		/// Payload "2" sends "SEL 2". Header "" with Payload "X" sends "X". When both are blank,
		/// nothing is sent at all.
		/// </summary>
		public override void Send(SCFStringMessage msg)
		{
			string cmd = null;
			if (!DotNetCommons.MiscUtils.IsNullOrWhiteSpace(msg.Header))
			{
				if (!DotNetCommons.MiscUtils.IsNullOrWhiteSpace(msg.Payload))
					cmd = msg.Header + ' ' + msg.Payload;
				else
					cmd = msg.Header;
			}
			else
			{
				if (!DotNetCommons.MiscUtils.IsNullOrWhiteSpace(msg.Payload))
					cmd = msg.Payload;
			}

			if (cmd != null)
				this.Send(cmd);
		}

		/// <summary>
		/// Sends raw text without the header/payload joining. The text is wrapped as '\r' + msg +
		/// '\r' and UTF-8 encoded into a frame with a null header, so "VER" goes out as the bytes
		/// of "\rVER\r". A null msg concatenates as empty and sends "\r\r".
		/// </summary>
		public void Send(string msg)
		{
			SCFBinaryMessage binaryMsg = new SCFBinaryMessage(null, UTF8Encoding.UTF8.GetBytes('\r' + msg + '\r'));

			InnerStream.Send(binaryMsg);
		}
	}

}
