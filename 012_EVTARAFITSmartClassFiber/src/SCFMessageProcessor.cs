/*
 * Converts between the application's InterfaceMessage objects, each a header plus a payload, and a
 * device's binary and text protocol. Outgoing messages are looked up in
 * SCFMessageTypes.DeviceCommandMap and become carriage-return-framed UTF-8 command text; a few
 * become raw bytes or a series of acknowledged profile commands instead. Incoming binary frames
 * are routed by header to decoders for images, feature maps, LCD frames, power-meter data, files,
 * inspection text and progress. Text replies come through a string stream layered on the same
 * binary stream and are parsed by command word. Replies that arrive in pieces (calibrations,
 * wavelengths, profile and connector maps, directory listings, clock fields, test images) are
 * gathered in instance fields and released as one message when a closing echo or status arrives;
 * every result goes out through MessageReceived on the thread that delivered the stream event.
 */
namespace EVTARA.FIT.SmartClassFiber
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using EVTARA.FIT.Communication;
    using EVTARA.FIT.Communication.ObjectProxies;
    using EVTARA.FIT.Devices;
    using EVTARA.FIT.DotNetCommons;
    using EVTARA.FIT.DotNetCommons.Collections;
    using EVTARA.FIT.DotNetCommons.Threading;
    using EVTARA.FIT.Logging;
    using EVTARA.FIT.USBPowerMeter;

    /// <summary>
    /// SCFMessageProcessor.
    /// Implements ISendMessage/IReceiveMessage for InterfaceMessage objects,
    /// which encapsulate data and a header.
    /// </summary>
    public class SCFMessageProcessor : ISendMessage<InterfaceMessage>, IReceiveMessage<InterfaceMessage>, IDetachable
    {
        private static ILogger Logger = LoggingService.GetLogger(typeof(SCFMessageProcessor));
        private static List<string> _ValidCommands = new List<string>(
            new[]
                {
                    "CAL",
                    "OPMWAV",
                    "OPMFUNC",
                    "PROFILE",
                    "IMGSTORE",
                    "TINY",
                    "MFG",
                    "MEM",
                    "EXP0SHUTTER",
                    "EXP1000SHUTTER",
                    "SDC",
                    "CENTER",
                    "USBENUM",
                    "FOCUSMOTOR",
                    "AUTOFOCUS"
                });
        /// <summary>
        /// Carries every outgoing frame and delivers every incoming binary frame. Its DeviceType
        /// and FirmwareVersion also decide how inspection reports end a test and whether zone
        /// colours may be sent in a profile.
        /// </summary>
        private ISCFBinaryMsgStream _binaryMsgStream;
        /// <summary>
        /// Text layer built over _binaryMsgStream in the constructor. Its parsed replies reach
        /// ProcessStringMessage, and SendProfileSet2 and SendCommands send plain command text
        /// through it.
        /// </summary>
        private SCFStringMsgStream _stringMsgStream;
        /// <summary>
        /// Request/response helper built on _stringMsgStream and exposed through
        /// StringMsgSynchronizer. Here it switches video off, waiting up to 1000 ms, before a
        /// profile transfer starts.
        /// </summary>
        private SCFStringMsgSynchronizer _stringMsgSynchronizer;
        /// <summary>
        /// Calibration slots keyed by the index in "CAL &lt;index&gt; &lt;field&gt;" replies.
        /// ParseCalParams creates a slot the first time its index appears and fills one field per
        /// reply; the CALIBRATIONS_LOAD_COMPLETE echo publishes the whole dictionary. Nothing in
        /// this class clears it, so slots from earlier loads remain.
        /// </summary>
        private IDictionary<int, StoredCalibration> _deviceCalibrations = new Dictionary<int, StoredCalibration>();
        /// <summary>
        /// Stored wavelengths keyed by wavelength number. The dictionary is cleared when a
        /// StoredWavelengths command is sent, rebuilt from OPMWAV rows and OPMFUNC ADDWAVE/DELWAVE
        /// replies, and published by the WAVLENGTH_LOAD_COMPLETE echo.
        /// </summary>
        private IDictionary<int, StoredWavelength> _deviceWavelengths = new Dictionary<int, StoredWavelength>();
        /// <summary>
        /// Name-to-value rows from PROFILE replies that carry no known subcommand. The map is
        /// cleared before a ProfilesMap request goes out and published by the
        /// PROFILE_MAP_LOAD_COMPLETE echo.
        /// </summary>
        private IDictionary<string, string> _deviceProfileMap = new Dictionary<string, string>();
        /// <summary>
        /// Works like the profile map but for CONNECTOR replies. It is cleared before a
        /// ConnectorMap request and published by CONNECTOR_MAP_LOAD_COMPLETE.
        /// </summary>
        private IDictionary<string, string> _deviceConnectorMap = new Dictionary<string, string>();
        /// <summary>
        /// Directory lines gathered between the START and END replies of "SDC DIR". While
        /// gettingDir is set, ProcessTextMessage adds each raw text line that begins with "0:".
        /// </summary>
        private IList<string> _currentDirListing = new List<string>();
        /// <summary>
        /// Tokenizer for CONNECTOR and PROFILE replies. Each match is a double-quoted run, a run of
        /// non-space characters, or a lone whitespace character; the first two kinds also take one
        /// trailing space. For A "b c" d the matches are "A ", "\"b c\" " and "d". Two spaces in a
        /// row add an extra single-space match, which shifts every later index.
        /// </summary>
        private const string MATCH_SPACES_WITH_EMBEDDED_QUOTES = "\"([^\"]+?)\"\\s?|([^\\s]+)\\s?|\\s";
        /// <summary>
        /// Package for the test or import in progress. InitImportPackage creates it together with
        /// both lists below; a finishing reply hands it out in a message, and DisposeImportPackage
        /// drops all three. While it is null, stills, feature maps, OPM data and inspection text
        /// are still raised as events but not collected.
        /// </summary>
        private ImportedImagePackage _curImportPackage;
        /// <summary>
        /// Still images received while a package is open, in arrival order.
        /// PopulateImportPackageWithImages later assigns them to the single, low-magnification or
        /// high-magnification slot.
        /// </summary>
        private List<VideoImage> _curImportImageArray;
        /// <summary>
        /// Feature maps received while a package is open. They are paired with stills by matching
        /// NMPerPixel.
        /// </summary>
        private List<VideoImage> _curImportFeatureArray;
        private const string SPACE = " ";
        /// <summary>
        /// When false, ProcessVideoFrame and ProcessLCDMessage drop live frames before decoding.
        /// Stills and feature maps are decoded either way.
        /// </summary>
        private bool _processVideoFrames = true;
        /// <summary>
        /// Set by the START reply to "SDC DIR" and cleared by END. While it is set,
        /// ProcessTextMessage collects listing lines.
        /// </summary>
        private bool gettingDir = false;
        /// <summary>
        /// One instance shared by all autofocus calibration replies. EXP, MINCONTRAST and OFFSET
        /// only fill fields; CALIBRATE sets Result and emits this same object. Fields the device
        /// does not resend keep their values from an earlier calibration.
        /// </summary>
        private FocusMotorCalResult _focusMotorCalResult = new FocusMotorCalResult();
        /// <summary>
        /// Device clock assembled from unsolicited "RTC &lt;field&gt;" text lines, one field at a
        /// time, starting from DateTime.MinValue. The SYNC_DATETIME_COMPLETE echo reports it.
        /// </summary>
        private DateTime syncDateTime = DateTime.MinValue;

        #region Message Header Identifiers for Serial USB messages
        private const Byte ProfileFile = 0x50;      // Serial USB message with Inspection Profile, SmartFiberUpload_Dolphin.pdf
        private const Byte SaveCameraBuffer = 0x43;     // Camera Image
        private const Byte ImageStoreDirectory = 0x44;  // extracting Image store file listing
        private const Byte ImageStoreGroupDirectory = 0x47;    // extracting Grouped Image Store file listing
        private const Byte ImageStoreLowMagImg = 0x61;  // extracting Image Store Result-Low Magnification-Magn
        private const Byte ImageStoreHighMagImg = 0x62; // extracting Image Store Result-High Magnification Focus Map
        private const Byte ImageStoreTestResultsPass = 0x63;    // extracting Image Store Result-XML-pass
        private const Byte ImageStoreTestResultsFail = 0x64;    // extracting Image Store Result-XML-fail
        private const Byte ImageStoreMetaData = 0x65;    // extracting Image Store Result-metadata
        private const Byte ImageStoreLowFeatures = 0x66; // extracting Image Store Result-Low Magnification Features
        private const Byte ImageStoreHighFeatures = 0x67; // extracting Image Store Result-High Magnification Features
        private const Byte ConnectorFile = 0x70;
        #endregion

        #region Message Header Identifiers for SPP2 BT messages

        /// <summary>
        /// Header values of binary frames, compared in binaryMsgStream_MessageReceived.
        /// MSG_POWERMETER and MSG_PROGRESS share 0x50. An exact header of 0x50 is power-meter data;
        /// a 16-bit header whose high byte is 0x50 is a progress report, and its low byte names the
        /// transfer.
        /// </summary>
        private const UInt16 MSG_VIDEOFRAME = 0x56;                  // 'V', Video Frame
        private const UInt16 MSG_STILLIMAGECAPTURE = 0x53;           // 'S', Still Image Capture
        private const UInt16 MSG_POWERMETER = 0x50;                  // 'P', Power meter
        private const UInt16 MSG_LINETOSMART = 0x4C;                 // 'L', Line to Smart (File transfer)
        private const UInt16 MSG_TEXTMESSAGE = 0x54;                 // 'T', Text Message
        private const UInt16 MSG_INSPECTIONDATA = 0x49;              // 'I', Inspection data
        private const UInt16 MSG_PROGRESS = 0x50;                    // 'P', progress (high byte), command ID (low byte)
        private const UInt16 MSG_FEATUREMAP = 0x46;                  // 'F', Feature Map
        private const UInt16 MSG_LCDFRAME = 0x58;                    // 'X', LCD Frame
        #endregion

        // Adds support for the serial port tunnel.
        private IDictionary<string, string> _profileCmds;
        /// <summary>
        /// Guards _profileCmds, which SendCommands replaces and ProcessStringMessage trims as
        /// replies come in.
        /// </summary>
        private object _profileCmdsLock = new object();
        /// <summary>
        /// Reset by SendCommands before it sends and waited on afterwards. ProcessStringMessage
        /// sets it when the last pending profile command has been answered.
        /// </summary>
        private ManualResetEvent _profileCmdsEvent = new ManualResetEvent(false);
        /// <summary>
        /// Retries after the first attempt. With the default value a profile command goes out at
        /// most four times.
        /// </summary>
        private const int MAX_PROFILE_CMD_RETRIES = 3;

        /// <summary>
        /// Construct an SCFMessageProcessor object on top of a binary message stream
        /// </summary>
        /// <param name="binaryMsgStream">Binary message stream to the device</param>
        public SCFMessageProcessor(ISCFBinaryMsgStream binaryMsgStream)
        {
            _binaryMsgStream = binaryMsgStream;
            // Binary frames are handled here. The same binary stream is also handed to the string
            // stream built next, so one stream produces two kinds of incoming events.
            _binaryMsgStream.MessageReceived += binaryMsgStream_MessageReceived;

            // Text replies decoded by this layer come back through stringMsgStream_MessageReceived
            // and are parsed by ProcessStringMessage.
            _stringMsgStream = new SCFStringMsgStream(_binaryMsgStream);
            _stringMsgStream.MessageReceived += stringMsgStream_MessageReceived;

            // The synchronizer sits on the string stream, which sits on the binary stream; Detach
            // tears these layers down from the top.
            _stringMsgSynchronizer = new SCFStringMsgSynchronizer(_stringMsgStream);
        }

        /// <summary>
        /// Detach instance from all other objects; recursively detach any child objects.
        /// </summary>
        public void Detach(bool recursive = true)
        {
            // Both handlers are removed first, so no event reaches this instance while the layers
            // below are detached.
            _binaryMsgStream.MessageReceived -= binaryMsgStream_MessageReceived;
            _stringMsgStream.MessageReceived -= stringMsgStream_MessageReceived;
            // The synchronizer is detached before the string stream it uses. The binary stream
            // goes last and only when recursive, because it is the one object passed in rather
            // than created here.
            _stringMsgSynchronizer.Detach(recursive);
            _stringMsgStream.Detach(recursive);

            if (recursive) _binaryMsgStream.Detach(true);
        }

        /// <summary>
        /// Checked by the live-video and LCD handlers on every frame, so a change takes effect with
        /// the next frame.
        /// </summary>
        public bool ProcessVideoFrames { get { return _processVideoFrames; } set { _processVideoFrames = value; } }

        /// <summary>
        /// Sends the specified msg.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        public void Send(InterfaceMessage msg)
        {
            // ProcessSentMessage returns null when nothing is left to send as text: either the
            // header has no mapped command, or a profile set has already gone out as its own
            // command series.
            SCFBinaryMessage binaryMsg = ProcessSentMessage(msg);
            if (binaryMsg != null) _binaryMsgStream.Send(binaryMsg);
        }

        #region Public static parser methods for testing.

        /// <summary>
        /// Static, so it affects frames decoded by every instance and by direct calls to
        /// CreateVideoFrame. When set, each complete frame gets a four-byte patch whose value
        /// alternates with the sequence id.
        /// </summary>
        public static bool EnableFrameFlicker { get; set; }

        /// <summary>
        /// Builds the wire form of an outgoing message. The header selects a base command from
        /// SCFMessageTypes.DeviceCommandMap, and the payload is appended to it, substituted into it
        /// or replaces it, depending on the header. The result is UTF-8 text framed by a carriage
        /// return on each side. Some headers instead return raw bytes, send a profile directly, or
        /// reset local state before the request goes out.
        /// </summary>
        private SCFBinaryMessage ProcessSentMessage(InterfaceMessage msg)
        {
            string outgoingMessageHeader = msg.Header;
            string command2Send = null;
            if (SCFMessageTypes.DeviceCommandMap.ContainsKey(outgoingMessageHeader))
            {
                command2Send = SCFMessageTypes.DeviceCommandMap[outgoingMessageHeader];
            }
            // A header missing from the map, or mapped to null, yields null, and Send then
            // transmits nothing.
            if (command2Send == null) return null;

            // Some commands require things to happen before they are sent
            if (outgoingMessageHeader == "StoredWavelengths")
            {
                // The map is emptied before the request so the rows that answer it build a fresh
                // set. The later load-complete echo then publishes only what this request
                // returned; the profile and connector maps below follow the same rule.
                _deviceWavelengths.Clear();
            }
            if (outgoingMessageHeader == "ProfilesMap")
            {
                _deviceProfileMap.Clear();
            }
            if (outgoingMessageHeader == "ConnectorMap")
            {
                _deviceConnectorMap.Clear();
            }

            // A null payload skips all formatting and the base command is sent bare. Only the
            // TestFiber check after the switch still runs.
            if (msg.Payload != null)
            {
                switch (outgoingMessageHeader)
                {
                    // Some commands don't require parameters
                    case "SaveBootBin":
                    case "ProfileCount":
                    case "ImportCount":
                    case "SetReference":
                        break; // Do nothing

                    case "EnableUSBVideo":
                    case "EnablePassFail":
                    case "EnableFCMobile":
                        // Adds a "0x" prefix unless the trimmed payload already starts with one;
                        // for example "1" is sent as " 0x1" and "0x1" as " 0x1".
                        string x = msg.Payload.ToString().Trim();
                        string seam = x.StartsWith("0x") ? string.Empty : "0x";
                        command2Send += " " + seam + x;
                        break;

                    case "DeleteFileDir":
                    case "CreateDirectory":
                        {
                            command2Send += " " + msg.Payload.ToString();
                            break;
                        }
                    case "Language":
                        if (msg.Payload is CultureInfo)
                        {
                            CultureInfo cultInfo = msg.Payload as CultureInfo;
                            command2Send += " " + cultInfo.Name;
                        }
                        break;

                    case "DateTime":
                        if (msg.Payload is DateTime)
                        {
                            // The base command is dropped and replaced by six "RTC <field>
                            // <value>" lines, each ending in CR and all wrapped by the final
                            // framing. The order is seconds, minutes, hours, year, month, day,
                            // with invariant digits. A payload that is not a DateTime leaves the
                            // bare base command.
                            DateTime dt = (DateTime)msg.Payload;
                            StringBuilder rtcCmd = new StringBuilder();
                            rtcCmd.AppendFormat(CultureInfo.InvariantCulture, "{0} SEC {1}\r", "RTC", dt.Second);
                            rtcCmd.AppendFormat(CultureInfo.InvariantCulture, "{0} MIN {1}\r", "RTC", dt.Minute);
                            rtcCmd.AppendFormat(CultureInfo.InvariantCulture, "{0} HOUR {1}\r", "RTC", dt.Hour);
                            rtcCmd.AppendFormat(CultureInfo.InvariantCulture, "{0} YEAR {1}\r", "RTC", dt.Year);
                            rtcCmd.AppendFormat(CultureInfo.InvariantCulture, "{0} MONTH {1}\r", "RTC", dt.Month);
                            rtcCmd.AppendFormat(CultureInfo.InvariantCulture, "{0} DAY {1}\r", "RTC", dt.Day);
                            command2Send = rtcCmd.ToString();
                        }
                        break;

                    // These commands are string formats.  One argument is required.
                    case "SaveBitmaps":
                    case "SaveFonts":
                    case "SaveStrings":
                    case "SaveUpload":
                        command2Send = string.Format(command2Send, msg.Payload); // Turns raw integer into a command with the payload embedded in it
                        break;

                    case "InspectOutsideZones":
                    case "NotifyAFOnInsert":
                    case "AutoFocusOnInsert":
                    case "TestOnAutoFocus":
                    case "AdvancedFocus":
                    case "ForceUSBFS":
                    case "FindCenterOnCapture":
                    case "Video":
                    case "SendFocus":
                    case "SetAutoWaveMode":
                    case "ShowCenteringLimit":
                        // The payload must be a bool. It goes out as the BoolOnOff name ON or OFF,
                        // the same words ParseBoolOnOff accepts in replies.
                        command2Send += " " + ((bool)msg.Payload ? BoolOnOff.ON : BoolOnOff.OFF);
                        break;

                    case "USBAppState":
                        command2Send += " " + ((USBAppState)msg.Payload).ToString();
                        break;

                    case "AppState":
                        command2Send += " " + ((AppState)msg.Payload).ToString();
                        break;

                    case "GetConnectorTest":
                    case "ImportGet":
                        // The package and both lists are created before the request leaves, so
                        // stills, feature maps, metadata files and OPM data that arrive in
                        // response are collected as well as raised.
                        InitImportPackage();
                        command2Send += " " + msg.Payload.ToString();
                        break;

                    case "CenterTracking":
                        // CenterTracking is sent as 1 or 0 rather than ON or OFF. Its
                        // CENTERTRACKING reply is likewise read as payload == "1".
                        command2Send += " " + (((bool)msg.Payload) ? "1" : "0");
                        break;

                    // These commands pass authored strings.
                    case "TinyCommand":
                    case "OPMType":
                    case "ImportDelete":
                    case "ImportDirectory":
                    case "ImportGroupDirectory":
                    case "ProfilesMap":
                    case "ProfileGet":
                    case "ProfilePut":
                    case "ProfileDelete":
                    case "AppliedProfile":
                    case "ConnectorGet":
                    case "ConnectorPut":
                    case "ConnectorDelete":
                    case "Speed":
                    case "EnhanceUSBContrast":
                    case "FiberTracking":
                    case "LiveFrameSize":
                    case "Exposure":
                    case "HighExposure":
                    case "HighExposureStill":
                    case "LowExposureStill":
                    case "Magnification":
                    case "UnlockResponse":
                    case "NTSCMicronsPerPixel":
                    case "NTSCFiberKind":
                    case "NTSCCladdingDiameter":
                    case "StillImageCaptureType":
                    case "CaptureButtonMode":
                    case "USBConnectMode":
                    case "PanX":
                    case "PanY":
                    case "UMPerPixel":
                    case "SelectCalibration":
                    case "SelectedCalibrationIndex":
                    case "MarkCalibrationInactive":
                    case "UpdateCalibrationParameter":
                    case "EchoLoadCalibrationsComplete":
                    case "EchoSaveCalibrationComplete":
                    case "EchoLoadWavelengthsComplete":
                    case "EchoLoadProfileMapComplete":
                    case "EchoLoadImportFileComplete":
                    case "EchoRunInspectionComplete":
                    case "EchoSyncDateTimeComplete":
                    case "EchoLoadConnectorMapComplete":
                    case "EchoLoadConnectorTestComplete":
                    case "FiberKind":
                    case "CladdingDiameter":
                    case "CoreDiameter":
                    case "FlashFirmware":
                    case "LoadOPMData":
                    case "DeleteOPMData":
                    case "AdHocCommand":
                    case "ResetUSB":
                    case "FiberCenter":
                    case "Memory":
                    case "FocusMotorMoveRel":
                    case "PhysicalPanX":    // debug interface
                    case "AutoPanX":        // debug interface
                    case "LCDScreenX":
                    case "LCDScreenY":
                    case "LCDCommandType":
                    case "LCDStreamState":
                        // Each of these headers appends one space and the payload rendered by
                        // MiscUtils.ToInvariantString to the base command.
                        command2Send += " " + MiscUtils.ToInvariantString(msg.Payload);
                        break;

                    case "ConnectorHandle":
                        // Same rendering as the group above, followed by the fixed suffix " NV".
                        command2Send += " " + MiscUtils.ToInvariantString(msg.Payload) + " NV";
                        break;

                    case "UpdateInProgress":
                        command2Send += " " + msg.Payload.ToString().ToUpper();
                        break;

                    // These commands are a format with a filename
                    case "DirectoryListing":
                        // The payload must be a string. It fills the {0} placeholder of the base
                        // command.
                        command2Send = string.Format(command2Send, (string)msg.Payload);
                        break;

                    // These commands are in the format:   CAL <LOW/HIGH/VHIGH> DATAPOINT <measured> <actual>
                    case "SendUpperCalCommand":
                        {
                            UpperResistorCalibrationInfo info = msg.Payload as UpperResistorCalibrationInfo;

                            if (info != null)
                            {
                                // A missing or wrongly typed payload leaves the bare command.
                                // Otherwise the reading is appended with four decimals in
                                // invariant culture; for example 12.3 becomes " 12.3000".
                                command2Send += " " + String.Format(CultureInfo.InvariantCulture, "{0:f4}", info.Reading);
                            }
                            break;
                        }
                    case "SendCalCommand":
                        {
                            ResistorCalibrationInfo info = msg.Payload as ResistorCalibrationInfo;
                            if (info != null)
                            {
                                // Appends the resistor and then the value with four decimals in
                                // invariant culture; for example a value of 0.5 is written as
                                // 0.5000.
                                command2Send += " " + String.Format(CultureInfo.InvariantCulture, "{0} {1:f4}", info.Resistor, info.Value);
                            }
                            break;
                        }
                    case "SendWaveCalCommand":
                        {
                            WavelengthCalibrationInfo info = msg.Payload as WavelengthCalibrationInfo;
                            if (info != null)
                            {
                                command2Send += " " + String.Format(CultureInfo.InvariantCulture, "{0} {1:f4}", info.Wavelength, info.Value);
                            }
                            break;
                        }
                    // These commands are in the format:   CAL <someenumorstring> <measured> <actual>
                    case "SendUpperCalComplete":
                    case "SendWaveCalComplete":
                    case "ReadingValues":
                    case "Threshold":
                    case "Wavelength":
                    case "AddStoredWavelength":
                    case "DelStoredWavelength":
                    case "DeviceType":
                    case "StoredWavelengths":
                    case "AutoWavelengthMode":
                    case "EchoUpdateWavelengthComplete":
                    case "UpdateWavelengthParameter":
                    case "Echo":
                        command2Send += " " + msg.Payload.ToString();
                        break;

                    case "UploadRequest":
                        UploadRequestInfo uploadInfo = msg.Payload as UploadRequestInfo;
                        if (uploadInfo != null)
                        {
                            // Appends " <Size> <Offset>" with default formatting; a payload that
                            // is not an UploadRequestInfo leaves the bare command.
                            command2Send += String.Format(" {0} {1}", uploadInfo.Size, uploadInfo.Offset);
                        }
                        break;

                    case "UploadPayload":
                        // Upload bytes go out unchanged as a binary message under the same header,
                        // without CR framing or text conversion.
                        return new SCFBinaryMessage(msg.Header, ((byte[])msg.Payload));

                    case "ProfileSet":
                        // The profile is sent as its own acknowledged command series before this
                        // returns, so Send blocks for the waits inside SendProfileSet2. Returning
                        // null stops Send from transmitting anything more.
                        SendProfileSet2(msg.Payload as SCFInspectionProfile);
                        return null;

                    case "FileGet":
                        // Replaces the base command entirely with "FILE GET " followed by the
                        // payload text.
                        command2Send = "FILE GET " + msg.Payload.ToString();
                        break;

                    case "MinCentrationUM":
                        {
                            string min;
                            // Negative values are sent as N/A, so -1 gives " N/A" and 25 gives "
                            // 25". The MINCENTRATIONUM reply is parsed with -1 as its fallback.
                            if  ((int)msg.Payload < 0)
                                min = "N/A";
                            else
                            	min = MiscUtils.ToInvariantString(msg.Payload);

                            command2Send += " " + min;
                        }
                        break;

                    case "TestedImageOverlays":
                        if (msg.Payload is OverlayMode)
                        {
                            // Overlay modes go out as NONE, RINGS or TABLE. The OVERLAYMODE reply
                            // spells the last one "RINGS+TABLE", and the receive side maps it
                            // back.
                            string str = "NONE";
                            if ((OverlayMode)msg.Payload == OverlayMode.Rings)
                            {
                                str = "RINGS";
                            }
                            else if ((OverlayMode)msg.Payload == OverlayMode.RingsAndTable)
                            {
                                str = "TABLE";
                            }
                            command2Send += " " + str;
                        }
                        break;

                    case "AutoOff_OnBattery":
                    case "AutoOff_OnPower":
                    case "Screensaver_OnBattery":
                    case "Screensaver_OnPower":
                        if (msg.Payload is AutoOffTime)
                        {
                            // Each AutoOffTime value becomes the token the TIMEOUT reply parser
                            // maps back; for example FiveMin appends " 5MIN". Any other value, or
                            // a payload that is not an AutoOffTime, leaves the bare command.
                            switch ((AutoOffTime)msg.Payload)
                            {
                                case AutoOffTime.Never: command2Send += " NEVER"; break;
                                case AutoOffTime.OneMin: command2Send += " 1MIN"; break;
                                case AutoOffTime.FiveMin: command2Send += " 5MIN"; break;
                                case AutoOffTime.TenMin: command2Send += " 10MIN"; break;
                                case AutoOffTime.ThirtyMin: command2Send += " 30MIN"; break;
                            }
                        }
                        break;

                    default:
                        {
                            // A header that is in the command map and carries a payload, but has
                            // no case above, throws. Adding such a map entry therefore also needs
                            // a case here.
                            throw new Exception(string.Format("SmartMessageParser::Convert Unknown message type {0}", outgoingMessageHeader));
                        }
                }
            }

            // TestFiber opens a new package even when its payload is null, so images from the test
            // are collected and later handed out with TestFinished.
            if (outgoingMessageHeader == "TestFiber")
            {
                InitImportPackage();
            }

            // Prepend a "carriage return" to the command
            return new SCFBinaryMessage(msg.Header, Encoding.UTF8.GetBytes("\r" + command2Send + "\r"));
        }
        #endregion

        /// <summary>
        /// Binaries the msg stream_ message received.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="msg">The MSG.</param>
        void binaryMsgStream_MessageReceived(object sender, SCFBinaryMessage msg)
        {
            UInt16 SmartIdentifer = 0;
            // A header that is neither a byte nor a UInt16 leaves the identifier at 0. That
            // matches no case and fails the progress test, so the frame is dropped.
            if (msg.Header is byte) SmartIdentifer = (byte)msg.Header;
            else if (msg.Header is UInt16) SmartIdentifer = (UInt16)msg.Header;

            switch (SmartIdentifer)
            {
                case MSG_VIDEOFRAME:
                    ProcessVideoFrame(msg.Payload);
                    break;

                case MSG_STILLIMAGECAPTURE:
                    ProcessStillImage(msg.Payload);
                    break;

                case MSG_POWERMETER:
                    ProcessPowerMeterData(msg.Payload);
                    break;

                case MSG_LINETOSMART:
                    ProcessFileMessage(msg.Payload);
                    break;

                case MSG_TEXTMESSAGE:
                    ProcessTextMessage(msg.Payload);
                    break;

                case MSG_INSPECTIONDATA:
                    ProcessInspectionReport(msg.Payload);
                    break;

                case MSG_FEATUREMAP:
                    ProcessFeatureMap(msg.Payload);
                    break;

                case MSG_LCDFRAME:
                    ProcessLCDMessage(msg.Payload);
                    break;

                default:
                    // Check for progress messages
                    if ((SmartIdentifer >> 8) == MSG_PROGRESS)
                    {
                        // For example header 0x5053 has high byte 0x50 and low byte 0x53, so it
                        // reports still-image capture progress. The exact value 0x0050 has already
                        // been taken by the power-meter case.
                        ProcessProgressMessage((Byte)SmartIdentifer, msg.Payload);
                    }
                    break;
            }
        }

        /// <summary>
        /// Strings the msg stream_ message received.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="msg">The MSG.</param>
        private void stringMsgStream_MessageReceived(object sender, SCFStringMessage msg)
        {
            // Replies that ProcessStringMessage maps to nothing return null and are dropped here.
            InterfaceMessage interfaceMessge = ProcessStringMessage(msg);

            if (interfaceMessge != null) RaiseInterfaceMessageReceived(interfaceMessge);
        }
        
        private InterfaceMessage ProcessStringMessage(SCFStringMessage msg)
        {
            // Messages without a parsed command produce nothing.
            if (msg.Cmd == null) return null;

            string header = msg.Header;
            string payload = msg.Payload;

            string[] cmdParts = msg.CmdParts;
            string[] responseParts = msg.ResponseParts;

            // Error replies return here, before the profile bookkeeping below, so an errored
            // profile command stays pending and SendCommands resends or logs it. Only two error
            // replies produce a message: one for the centering-limit setting with a null payload,
            // and one for NTSCSUPPORT, reported as IsNoAnalogBufeo false.
            if (msg.CmdError)
            {
                string cmdA = cmdParts[0];
                switch (cmdA)
                {
                    case "SHOWCENTERINGLIMIT":
                        return new InterfaceMessage("ShowCenteringLimit", null, true);
                    case "NTSCSUPPORT":
                        return new InterfaceMessage("IsNoAnalogBufeo", false);
                    default: return null;
                }
            }

            // During a profile transfer, every non-error reply removes the pending key equal to
            // its Header, whatever the command. When none remain, the waiting SendCommands is
            // released. A reply whose header is not pending changes nothing.
            lock (_profileCmdsLock)
            {
                // For tunnel profile sending.
                if (_profileCmds != null && _profileCmds.Count > 0)
                {
                    _profileCmds.Remove(header);
                    if (_profileCmds.Count == 0)
                    {
                        _profileCmdsEvent.Set();
                    }
                }
            }

            string cmd = cmdParts[0];
            switch (cmd)
            {
                case "LCD":
                    // Streaming is reported only when the payload is "1" and the second command
                    // token equals the invariant text of LCDStreamState.SENDFRAMES. Every other
                    // LCD reply reads as STOPPED.
                    return new InterfaceMessage(
                        "LCDStreamState",
                        payload == "1" && cmdParts[1] == MiscUtils.ToInvariantString(LCDStreamState.SENDFRAMES) ? LCDStreamState.SENDFRAMES : LCDStreamState.STOPPED);
                case "RTC":
                    // "RTC EPOCH" carries seconds since MiscUtils.EpochTime; for example 86400
                    // gives one day after it. A payload that is not an integer falls through, and
                    // other RTC replies produce nothing here.
                    if (cmdParts.Length > 1 && cmdParts[1] == "EPOCH")
                    {
                        int time;
                        if (int.TryParse(payload, out time))
                        {
                            TimeSpan ts = TimeSpan.FromSeconds(time);
                            return new InterfaceMessage(
                                "DateTime",
                                MiscUtils.EpochTime.Add(ts));
                        }
                    }

                    break;
                case "GREENTHRESHOLD":
                    // Unparseable thresholds come through as -1.
                    return new InterfaceMessage("GreenThreshold", MiscUtils.TryParseInt(payload, -1));
                case "YELLOWTHRESHOLD":
                    return new InterfaceMessage("YellowThreshold", MiscUtils.TryParseInt(payload, -1));
                case "USBENUM":
                    // Unsolicited message, occurs whenever the micro is reset.
                    // Keeps track of this information.
                    if (cmdParts.Length > 1)
                    {
                        // Only the COUNT and HSFAILURE subcommands produce messages; other USBENUM
                        // replies are dropped.
                        switch (cmdParts[1])
                        {
                            case "COUNT": return new InterfaceMessage("ResetCount", MiscUtils.TryParseInt(payload, -1));
                            case "HSFAILURE": return new InterfaceMessage("HSFailure", MiscUtils.TryParseBool(payload, false));
                        }
                    }
                    break;
                case "FOCUSMOTOR":
                    if (cmdParts.Length > 1)
                    {
                        switch (cmdParts[1])
                        {
                            // The move reply's payload is read as an int, 0 if unparseable. Other
                            // FOCUSMOTOR subcommands produce nothing.
                            case "MOVEREL": return new InterfaceMessage("FocusMotorMoveComplete", MiscUtils.TryParseInt(payload, 0));
                        }
                    }
                    break;
                case "AFONINSERTOCCURED":
                    return new InterfaceMessage("AutoFocusOnInsertComplete", MiscUtils.TryParseInt(payload, 0));
                case "NOTIFYAFONINSERT":
                    // Acknowledgement that this mode is available.
                    return new InterfaceMessage("NotifyAFOnInsert", ParseBoolOnOff(payload));
                case "AUTOFOCUSONINSERT":
                    // Acknowledgement that this mode is available.
                    return new InterfaceMessage("AutoFocusOnInsert", ParseBoolOnOff(payload));
                case "TESTONAUTOFOCUS":
                    return new InterfaceMessage("TestOnAutoFocus", ParseBoolOnOff(payload));
                case "INSPECTOUTSIDEZONES":
                    // Acknowledgement that this mode is available.
                    return new InterfaceMessage("InspectOutsideZones", ParseBoolOnOff(payload));
                // EXAMPLE:   Request "AUTOFOCUS" Response "STARTED"
                // EXAMPLE:   Request "AUTOFOCUS" Response "47"
                case "AUTOFOCUS":
                    if (cmdParts.Length > 1)
                    {
                        // A subcommand marks a calibration or test reply. TST reads its code from
                        // the first response part rather than from the payload.
                        switch (cmdParts[1])
                        { 
                            case "TST": return new InterfaceMessage("AutoFocus", (AutoFocusResultCode)MiscUtils.TryParseInt(responseParts[0], 0));
                            // These three replies only store into _focusMotorCalResult and produce
                            // no message. To be included in the result, they have to arrive before
                            // CALIBRATE.
                            case "EXP": _focusMotorCalResult.Exposure = MiscUtils.TryParseDouble(payload, 0.0); break;
                            case "MINCONTRAST": _focusMotorCalResult.MinContrast = MiscUtils.TryParseDouble(payload, 0.0); break;
                            case "OFFSET": _focusMotorCalResult.Offset = MiscUtils.TryParseDouble(payload, 0.0); break;
                            case "CALIBRATE":
                            {
                                _focusMotorCalResult.Result = MiscUtils.TryParseInt(payload, 0);
                                return new InterfaceMessage("FocusMotorCalibrate", _focusMotorCalResult);
                            }
                        }
                    }
                    else
                    {
                        // With no subcommand, STARTED yields an AutoFocus message with no payload,
                        // and any integer yields that value as the result code. int.MinValue marks
                        // unparseable text, which produces nothing.
                        if (payload == "STARTED") return new InterfaceMessage("AutoFocus");

                        // If we got a result from the AF
                        int afResult = MiscUtils.TryParseInt(payload, int.MinValue);
                        if (afResult != int.MinValue)
                        {
                            return new InterfaceMessage(
                                "AutoFocus",
                                (AutoFocusResultCode)afResult);
                        }
                    }
                    break;
                case "ADVANCEDFOCUS":
                    // Acknowledgement that this mode is available.
                    return new InterfaceMessage("AdvancedFocus", ParseBoolOnOff(payload));
                case "TIM":
                    Console.WriteLine("time = {0}", payload);
                    return new InterfaceMessage("DeviceTime", MiscUtils.TryParseInt(payload, 0));
                case "UPDATEINPROGRESS":
                    return new InterfaceMessage("UpdateInProgress", MiscUtils.TryParseBool(payload, false));
                case "FCMOBILE":
                    // The enum name is matched ignoring case, and only EnabledFlags.Enabled maps
                    // to true. USBVIDEO and PASSFAIL below follow the same rule.
                    EnabledFlags fcmobilestate = (EnabledFlags)Enum.Parse(typeof(EnabledFlags), payload, true);
                    return new InterfaceMessage("FCMobileEnabled", fcmobilestate == EnabledFlags.Enabled);
                case "PASSFAIL":
                    EnabledFlags passfailstate = (EnabledFlags)Enum.Parse(typeof(EnabledFlags), payload, true);
                    return new InterfaceMessage("PassFailEnabled", passfailstate == EnabledFlags.Enabled);
                case "USBVIDEO":
                    EnabledFlags usbvideostate = (EnabledFlags)Enum.Parse(typeof(EnabledFlags), payload, true);
                    return new InterfaceMessage("USBVideoEnabled", usbvideostate == EnabledFlags.Enabled);
                case "CENTER":
                    // Expects "x,y"; for example "320.5,240" gives 320.5 and 240. Each coordinate
                    // is -1.0 if unparseable, and a payload without exactly one comma yields no
                    // message.
                    string[] xycenter = payload.Split(',');
                    if (xycenter.Length != 2)
                    {
                        return null;
                    }
                    else
                    {
                        FiberCenter fc = new FiberCenter();
                        fc.XCenter = MiscUtils.TryParseDouble(xycenter[0], -1.0);
                        fc.YCenter = MiscUtils.TryParseDouble(xycenter[1], -1.0);
                        return new InterfaceMessage("FiberCenter", fc);
                    }
                case "LANGUAGE":
                    CultureInfo ci = null;
                    try
                    {
                        // The payload is upper-cased before lookup. A name that CultureInfo
                        // rejects still produces a Language message, with a null payload.
                        ci = new CultureInfo(payload.ToUpper());
                    }
                    catch (System.FormatException)
                    {
                    }
                    catch (System.ArgumentException)
                    {
                    }
                    return new InterfaceMessage("Language", ci);
                case "RBG":
                    // RBG replies carry only the colour offset and always count as passed.
                    LEDNormalizeResult res = new LEDNormalizeResult();
                    res.ColorOffest = MiscUtils.TryParseDouble(payload, 0);
                    res.Pass = true;
                    return new InterfaceMessage("LEDNormalize", res);
                case "MFG":
                    LEDNormalizeResult res_Old = new LEDNormalizeResult();
                    // Three response parts are low shutter, high shutter and colour offset, and
                    // Pass is set. Any other count keeps only the payload, as low shutter, and
                    // reports Pass false.
                    if (responseParts.Length == 3)
                    {
                        res_Old.LowShutter = MiscUtils.TryParseInt(responseParts[0], 0);
                        res_Old.HighShutter = MiscUtils.TryParseInt(responseParts[1], 0);
                        res_Old.ColorOffest = MiscUtils.TryParseDouble(responseParts[2], 0);
                        res_Old.Pass = true;
                    }
                    else
                    {
                        res_Old.LowShutter = MiscUtils.TryParseInt(payload, 0);
                        res_Old.Pass = false;
                    }
                    return new InterfaceMessage("LEDNormalize", res_Old);
                case "MEM":
                    if (responseParts.Length > 0)
                    {
                       // The last response part goes through Convert.ToByte, so it must be a
                       // decimal from 0 to 255.
                       return new InterfaceMessage("Memory", Convert.ToByte(responseParts[responseParts.Length - 1]));
                    }
                    break;
                case "EXP0SHUTTER":
                    return new InterfaceMessage("Exp0Shutter", Convert.ToInt32(payload));
                case "EXP1000SHUTTER":
                    return new InterfaceMessage("Exp1000Shutter", Convert.ToInt32(payload));
                case "SDC":
                    if (cmdParts.Length > 1)
                    {
                        switch (cmdParts[1])
                        {
                            case "SAVEUPL":
                                if (cmdParts.Length < 3) break;
                                // The third command token, stripped of quotes, selects the result
                                // header by file name; any other file reports SaveUpload. In every
                                // case success means a payload of "SUCCESS", ignoring case.
                                if (cmdParts[2].Replace("\"", String.Empty).Contains("FONTS.DAT"))
                                {
                                    return new InterfaceMessage("SaveFonts", payload.ToUpper() == "SUCCESS");
                                }
                                else if (cmdParts[2].Replace("\"", String.Empty).Contains("STRINGS.TXT"))
                                {
                                    return new InterfaceMessage("SaveStrings", payload.ToUpper() == "SUCCESS");
                                }
                                else if (cmdParts[2].Replace("\"", String.Empty).Contains("BOOT.BIN"))
                                {
                                    return new InterfaceMessage("SaveBootBin", payload.ToUpper() == "SUCCESS");
                                }
                                else
                                {
                                    return new InterfaceMessage("SaveUpload", payload.ToUpper() == "SUCCESS");
                                }
                            case "MKDIR":
                                // MKDIR and DEL succeed only when the payload is 1.
                                return new InterfaceMessage("CreateDirectory", MiscUtils.TryParseInt(payload, 0) == 1 ? true : false);
                            case "DEL":
                                return new InterfaceMessage("DeleteFileDir", MiscUtils.TryParseInt(payload, 0) == 1 ? true : false);
                            case "DIR":
                                // START clears the listing and sets gettingDir; END clears the
                                // flag and publishes _currentDirListing itself. The next START
                                // empties that same list instance.
                                switch (payload)
                                {
                                    case "START":
                                        gettingDir = true;
                                        _currentDirListing.Clear();
                                        break;
                                    case "END":
                                        gettingDir = false;
                                        return new InterfaceMessage("DirectoryListing", _currentDirListing);
                                }
                                break;
                        }
                    }
                    break; // Do not process the disk responses right away - directory lines are collected in ProcessTextMessage

                case "BMP":
                    return new InterfaceMessage("SaveBitmaps", MiscUtils.TryParseInt(payload, 0) == 1 ? true : false);

                case "UPDATE":
                    return new InterfaceMessage("NeedsUpdate", MiscUtils.TryParseInt(payload, 0) == 1 ? true : false);

                case "WIFI":
                    if (cmdParts.Length > 1)
                    {
                        switch (cmdParts[1])
                        {
                            case "UPDATE":
                                return new InterfaceMessage("UpdateWifi", MiscUtils.TryParseInt(payload, 0));
                        }
                    }
                    break;

                case "UPDATE_WIFI":
                    return new InterfaceMessage("NeedsWifiUpdate", MiscUtils.TryParseInt(payload, 0) == 1 ? true : false);

                case "CHG":
                    // An optional 0x prefix is removed and the rest is read as hexadecimal; for
                    // example "0x1A2B" gives 6699.
                    int challenge = int.Parse(payload.Substring(0, 2).Equals("0x") ? payload.Substring(2) : payload, System.Globalization.NumberStyles.HexNumber);
                    return new InterfaceMessage("UnlockChallenge", challenge);
                case "RSP":
                    return new InterfaceMessage("UnlockResponse", MiscUtils.TryParseInt(payload, 0) == 1 ? true : false);
                case "ULK":
                    return new InterfaceMessage("UnlockState", payload.ToUpper() == "UNLOCKED" ? true : false);
                case "SNO":
                    return new InterfaceMessage("SerialNumber", payload);
                case "LABEL":
                    return new InterfaceMessage("Label", payload);
                case "HW_ASM":
                    return new InterfaceMessage("HardwareAssembly", payload);
                case "HW_VER":
                    return new InterfaceMessage("HardwareVersion", payload);
                case "VER":
                    // Exclamation marks are removed first; for example "1.6.222!" parses as
                    // version 1.6.222.
                    Version firmwareVersion = new Version(payload.Replace("!", string.Empty));
                    return new InterfaceMessage("FirmwareVersion", firmwareVersion);
                case "LOWMAGEXPLIVE":
                    // All four exposure replies are rounded to one decimal; for example "12.36"
                    // gives 12.4.
                    return new InterfaceMessage("Exposure", Math.Round(MiscUtils.TryParseDouble(payload, 0.0), 1));
                case "HIGHMAGEXPLIVE":
                    return new InterfaceMessage("HighExposure", Math.Round(MiscUtils.TryParseDouble(payload, 0.0), 1));
                case "LOWMAGEXPSTILL":
                    return new InterfaceMessage("LowExposureStill", Math.Round(MiscUtils.TryParseDouble(payload, 0.0), 1));
                case "HIGHMAGEXPSTILL":
                    return new InterfaceMessage("HighExposureStill", Math.Round(MiscUtils.TryParseDouble(payload, 0.0), 1));
                case "MAG":
                    // Enum names here are matched ignoring case, and text that is not a member
                    // makes Enum.Parse throw.
                    return new InterfaceMessage("Magnification", (ZoomLevel)Enum.Parse(typeof(ZoomLevel), payload, true));
                case "MOD":
                    return new InterfaceMessage("Model", payload);
                case "VID":
                    return new InterfaceMessage("Video", ParseBoolOnOff(payload));
                case "FORCEUSBFS":
                    return new InterfaceMessage("ForceUSBFS", ParseBoolOnOff(payload));
                case "USBVIDEOSIZE":
                    return new InterfaceMessage("LiveFrameSize", (LiveVideoParameters)Enum.Parse(typeof(LiveVideoParameters), payload, true));
                case "CENTERTRACKING":
                    return new InterfaceMessage("CenterTracking", payload == "1");
                case "FIBERTRACKING":
                    return new InterfaceMessage("FiberTracking", (FiberTracking)Enum.Parse(typeof(FiberTracking), payload, true));
                case "ENHANCEUSBCONTRAST":
                    return new InterfaceMessage("EnhanceUSBContrast", (ImageContrast)Enum.Parse(typeof(ImageContrast), payload, true));
                case "NTSCUMPERPIXEL":
                    return new InterfaceMessage("NTSCMicronsPerPixel", MiscUtils.TryParseDouble(payload, 0));
                case "NTSCCLADDINGDIAM":
                    return new InterfaceMessage("NTSCCladdingDiameter", MiscUtils.TryParseDouble(payload, 0));
                case "NTSCFIBERKIND":
                    return new InterfaceMessage("NTSCFiberKind", payload);
                case "NTSCSUPPORT":
                    // The flag is inverted: a true payload reports IsNoAnalogBufeo false.
                    return new InterfaceMessage("IsNoAnalogBufeo", !MiscUtils.TryParseBool(payload, false));
                case "USP":
                    return new InterfaceMessage("Speed", (USBSpeed)Enum.Parse(typeof(USBSpeed), payload, true));
                case "FINDCENTERONCAPTURE":
                    return new InterfaceMessage("FindCenterOnCapture", ParseBoolOnOff(payload));
                case "SUPPORTSREPEATEDCAPTURE":
                    // Any reply to this command counts as support, whatever its payload.
                    return new InterfaceMessage("SupportsRepeatedCapture", true);
                case "SENDFOCUS":
                    return new InterfaceMessage("SendFocus", ParseBoolOnOff(payload));
                case "STILLIMAGEMAG":
                    return new InterfaceMessage("StillImageCaptureType", (StillImageCaptureType)Enum.Parse(typeof(StillImageCaptureType), payload, true));
                case "CAPTUREBUTTONMODE":
                    return new InterfaceMessage("CaptureButtonMode", (CaptureButtonMode)Enum.Parse(typeof(CaptureButtonMode), payload, true));
                case "USBCONNECTMODE":
                    return new InterfaceMessage("USBConnectMode", (USBConnectMode)Enum.Parse(typeof(USBConnectMode), payload, true));

                case "BTN":
                    // Button replies are read from the response parts rather than the payload; see
                    // ParseButtonPress.
                    return ParseButtonPress(responseParts);
                case "PNX":
                    return new InterfaceMessage("PanX", MiscUtils.TryParseInt(payload, 0));
                case "PNY":
                    return new InterfaceMessage("PanY", MiscUtils.TryParseInt(payload, 0));
                case "UMPERPIXEL":
                    return new InterfaceMessage("UMPerPixel", MiscUtils.TryParseDouble(payload, 0));
                case "ECH":
                    return ParseEchoCommand(payload);
                case "CLADDINGDIAM":
                    return new InterfaceMessage("CladdingDiameter", MiscUtils.TryParseDouble(payload, 0));
                case "COREDIAM":
                    return new InterfaceMessage("CoreDiameter", MiscUtils.TryParseDouble(payload, 0));
                case "FIBERKIND":
                    return new InterfaceMessage("FiberKind", payload);
                case "CAL":
                    // Rows with fewer than three command tokens give null and are dropped. Other
                    // rows update the stored slot and echo the whole slot back.
                    StoredCalibration sc = ParseCalParams(cmdParts, payload);
                    if (sc == null) break;
                    else return new InterfaceMessage("UpdateCalibrationParameter", sc);
                case "CONNTST":
                    // Only the bare CONNTST reply is parsed: a comma-separated list of
                    // ConnTestFiberState names, kept in order, so two names give a two-element
                    // array.
                    if (cmdParts.Length == 1) 
                    {
                        List<ConnTestFiberState> state = new List<ConnTestFiberState>();
                        string[] state_temp = payload.Split(',');
                        for (int i = 0; i < state_temp.Length; i++ )
                        {
                            string state_str = state_temp[i];
                            state.Add((ConnTestFiberState)Enum.Parse(typeof(ConnTestFiberState), state_str, true));
                        }
                        return new InterfaceMessage("ConnTestState", state.ToArray()); 
                    }
                    break;
                case "SEL": return new InterfaceMessage("SelectedCalibrationIndex", MiscUtils.TryParseInt(payload, -1));
                case "TINY":
                    if (cmdParts.Length > 1)
                    {
                        // UPDATE passes unless the payload is exactly FAIL; VERSION parses a
                        // Version and passes. Any other subcommand still sends a TinyInfo with
                        // default fields.
                        TinyInfo ti = new TinyInfo();
                        switch (cmdParts[1])
                        {
                            case "UPDATE":
                                {
                                    ti.Pass = payload != "FAIL";
                                    break; 
                                }
                            case "VERSION":
                                {
                                    ti.Pass = true;
                                    ti.Version = new Version(payload);
                                    break;
                                }
                        }
                        return new InterfaceMessage("TinyCommand", ti);
                    }
                    break;
                case "FBI":
                    UploadInfo fbi = new UploadInfo();
                    fbi.FlashStatus = MiscUtils.TryParseInt(payload, 0);
                    return new InterfaceMessage("FlashFirmware", fbi);
                case "UPL":
                    UploadInfo upInfo = new UploadInfo();
                    // The first response part is the status. With more than two parts the reply
                    // answers UploadPayload: part 2 is the size, and when part 1 is ":" and a
                    // fourth part exists, that part is either the word "bytes" (checksum -1) or a
                    // hex checksum. With two or fewer parts it answers UploadRequest.
                    upInfo.UploadStatus = MiscUtils.TryParseInt(responseParts[0], 0);
                    if (responseParts.Length > 2)
                    {
                        upInfo.UploadSize = MiscUtils.TryParseInt(responseParts[2], 0);
                        if (responseParts[1] == ":" && responseParts.Length >= 4)
                        {
                            if (MiscUtils.EqualsIgnoreCase(responseParts[3], "bytes"))
                            {
                                upInfo.UploadChecksum = -1;
                            }
                            else
                            {
                                upInfo.UploadChecksum = MiscUtils.TryParseHexInt(responseParts[3], 0);
                            }
                        }
                        return new InterfaceMessage("UploadPayload", upInfo);
                    }
                    else 
                    {
                        return new InterfaceMessage("UploadRequest", upInfo);
                    }
                case "OPMSTORE":
                    return new InterfaceMessage("DeleteOPMData", ParseBoolOnOff(payload));
                case "USBAPP":
                    // Enum.Parse without ignoreCase, so the payload has to match the enum member
                    // names exactly, including case; AppState below works the same way.
                    USBAppState usbAppState = (USBAppState)Enum.Parse(typeof(USBAppState), payload);
                    return new InterfaceMessage("USBAppState", usbAppState);
                case "APP":
                    AppState appState = (AppState)Enum.Parse(typeof(AppState), payload);
                    return new InterfaceMessage("AppState", appState);

                // OPM messages
                case "OPMREAD":
                    return new InterfaceMessage("ReadingValues", ParseReading(payload));
                case "OPMFUNC":
                    return ParseOPMFunc(cmdParts, payload);
                case "OPMWAV":
                    // Wavelength rows only update _deviceWavelengths. The set is reported later by
                    // the WAVLENGTH_LOAD_COMPLETE echo.
                    ParseOPMWave(cmdParts, payload);
                    break;
                case "OPMCAL":
                    // The date is parsed in invariant culture. If parsing fails, DateTime.MinValue
                    // is still sent as the expiry date.
                    if (cmdParts.Length == 2 && cmdParts[1] == "EXP_DATE")
                    {
                        DateTime expDate;
                        DateTime.TryParse(payload, CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out expDate);
                        return new InterfaceMessage("OPMCalExpDate", expDate);
                    }
                    break;

                case "CONNECTOR": 
                    // Connector and profile replies are tokenized from the full original text with
                    // the quote-aware pattern, not from CmdParts.
                    return ParseConnectorCommands(msg.OriginalString);
                case "PROFILE":
                    return ParseProfleCommands(msg.OriginalString);
                case "IMGSTORE":
                    return ParseImageStoreCommands(cmdParts, payload);
                case "OPMTYPE":
                    return new InterfaceMessage("OPMType", (OPMType)Enum.Parse(typeof(OPMType), payload, true));
                case "TST":
                    // STARTED opens a new package. A later TST reply closes an open package:
                    // collected images are attached first, then the parsed error code. With no
                    // open package, a result reply produces nothing.
                    if (MiscUtils.EqualsIgnoreCase(payload, "STARTED"))
                    {
                        InitImportPackage();
                        return new InterfaceMessage("TestStarted");
                    }
                    else if (_curImportPackage != null)
                    {
                        PopulateImportPackageWithImages();
                        _curImportPackage.TestErrorCode = (TestErrorCode)MiscUtils.TryParseInt(payload, 0);
                        InterfaceMessage retMsg = new InterfaceMessage("TestFinished", _curImportPackage);
                        DisposeImportPackage();
                        return retMsg;
                    }
                    break;
                case "MINCENTRATIONUM":
                    return new InterfaceMessage("MinCentrationUM", MiscUtils.TryParseInt(payload, -1));
                case "OVERLAYMODE":
                    OverlayMode overlay = OverlayMode.None;
                    if (payload == "RINGS")
                    {
                        overlay = OverlayMode.Rings;
                    }
                    else if (payload == "RINGS+TABLE")
                    {
                        overlay = OverlayMode.RingsAndTable;
                    }
                    return new InterfaceMessage("TestedImageOverlays", overlay);
                case "SAVE":
                    switch (payload)
                    {
                        case "STARTED": return new InterfaceMessage("SaveStarted");
                        // Both 0 and 1 end the save, and the value itself is not passed on; CAP
                        // below works the same way.
                        case "0":
                        case "1": return new InterfaceMessage("SaveFinished");
                        case "BUTTONPRESSED": return new InterfaceMessage("SaveButtonPressed");
                    }
                    break;
                case "CAP":
                    switch (payload)
                    {
                        case "STARTED": return new InterfaceMessage("CaptureStarted");
                        case "0":
                        case "1": return new InterfaceMessage("CaptureFinished");
                    }
                    break;
                case "POWER": return new InterfaceMessage("Power");
                case "SHOWCENTERINGLIMIT":
                    return new InterfaceMessage("ShowCenteringLimit", MiscUtils.EqualsIgnoreCase(payload, "ON"));
                case "USBSTATUS":
                    // The array always has two entries. Each stays at its default unless at least
                    // two response parts are present and that part parses.
                    HardwareID[] usbIDs = new HardwareID[2];
                    if (responseParts.Length >= 2)
                    {
                        HardwareID.TryParse(responseParts[0], out usbIDs[0]);
                        HardwareID.TryParse(responseParts[1], out usbIDs[1]);
                    }
                    return new InterfaceMessage("USBStatus", usbIDs);
                case "BATTERY":
                    if (cmdParts.Length > 1)
                    {
                        switch (cmdParts[1])
                        {
                            case "LEVEL":
                                int level;
                                // Level and voltage come from the first response part, with the
                                // voltage read in the current culture. Unparseable values produce
                                // nothing.
                                if (!int.TryParse(responseParts[0], out level)) break;
                                return new InterfaceMessage("BatteryLevel", level);
                            case "VOLTS":
                                double voltage;
                                if (!double.TryParse(responseParts[0], out voltage)) break;
                                return new InterfaceMessage("BatteryLevelVolts", voltage);
                            case "CHARGESTATE":
                                {
                                    BatteryChargeState chargeState;
                                    // Slashes, and for HEALTH also underscores, are removed before
                                    // a case-insensitive enum match; for example "A/B_C" is tried
                                    // as "ABC". No match produces nothing.
                                    if (payload == null || !Enum.TryParse(payload.Replace("/", ""), true, out chargeState)) break;
                                    return new InterfaceMessage("BatteryChargeState", chargeState);
                                }
                            case "HEALTH":
                                {
                                    BatteryHealth state;
                                    if (payload == null || !Enum.TryParse(payload.Replace("/", "").Replace("_", ""), true, out state)) break;
                                    return new InterfaceMessage("BatteryHealth", state);
                                }
                        }
                    }
                    break;
                case "TIMEOUT":
                    if (cmdParts.Length > 2)
                    {
                        // Expects "TIMEOUT <0|1> <AUTOOFF|SCREENSAVER>", where 0 selects the
                        // battery header and 1 the power header, matching the send side. An
                        // unknown payload still sends the message with a null time; an unknown
                        // pair sends nothing.
                        AutoOffTime? time = null;

                        switch (payload)
                        {
                            case "NEVER": time = AutoOffTime.Never; break;
                            case "1MIN": time = AutoOffTime.OneMin; break;
                            case "5MIN": time = AutoOffTime.FiveMin; break;
                            case "10MIN": time = AutoOffTime.TenMin; break;
                            case "30MIN": time = AutoOffTime.ThirtyMin; break;
                        }

                        string timeout;
                        switch (string.Concat(cmdParts[1], " ", cmdParts[2]))
                        {
                            case "0 AUTOOFF": timeout = "AutoOff_OnBattery"; break;
                            case "1 AUTOOFF": timeout = "AutoOff_OnPower"; break;
                            case "0 SCREENSAVER": timeout = "Screensaver_OnBattery"; break;
                            case "1 SCREENSAVER": timeout = "Screensaver_OnPower"; break;

                            default: return null;
                        }

                        return new InterfaceMessage(timeout, time);
                    }
                    break;

                case "OPMCXNSTATUS":
                    return new InterfaceMessage("IsOPMConnected", MiscUtils.TryParseBool(payload, false));
                case "AFCOUNT":
                    return new InterfaceMessage("AutoFocusCount", MiscUtils.TryParseInt(payload, 0));
                case "STEPCOUNT":
                    // The step count is parsed as a long, 0 if unparseable.
                    return new InterfaceMessage("FocusMotorStepCount", MiscUtils.TryParseLong(payload, 0));
            }
            return null;
        }

        private void ProcessVideoFrame(byte[] data)
        {
            // Frames shorter than 16 bytes are dropped before decoding, and so is every live frame
            // while ProcessVideoFrames is false.
            if (data.Length < 16 || !_processVideoFrames) return;

            VideoImage newFrame = CreateVideoFrame(data);

            // Only frames whose pixel tally equals width × height are raised. A null result from a
            // failed decode is dropped.
            if (newFrame != null && newFrame.GoodPixels == newFrame.Width * newFrame.Height)
            {
                InterfaceMessage imsg = new InterfaceMessage("VideoFrame", newFrame);
                RaiseInterfaceMessageReceived(imsg);
            }
        }

        private void ProcessLCDMessage(byte[] data)
        {
            // LCD frames pass the same 16-byte and ProcessVideoFrames checks as live video, but
            // are decoded with CreateLCDFrame's 32-bit header.
            if (data.Length < 16 || !_processVideoFrames) return;

            VideoImage newFrame = CreateLCDFrame(data);

            if (newFrame != null && newFrame.GoodPixels == newFrame.Width * newFrame.Height)
            {
                InterfaceMessage imsg = new InterfaceMessage("LCDFrame", newFrame);
                RaiseInterfaceMessageReceived(imsg);
            }
        }

        private void ProcessStillImage(byte[] data)
        {
            // Stills are decoded like live frames but are never suppressed by ProcessVideoFrames.
            if (data.Length < 16) return;

            VideoImage newFrame = CreateVideoFrame(data);
            if (newFrame == null) return;
            
            // The two focus bytes follow the 14-byte header plus the length of the frame's image
            // buffer and are read little-endian; for example 0x34 then 0x12 gives 0x1234. If the
            // message ends sooner, the field is left unset.
            int focusDataIndex = 14 + newFrame.Image.Length;

            if (focusDataIndex + 1 < data.Length)
            {
                newFrame.StillImageRawFocus = (UInt32)(data[focusDataIndex] + (data[focusDataIndex + 1] << 8));
            }

            if (newFrame != null && newFrame.GoodPixels == newFrame.Width * newFrame.Height)
            {
                // During a test or import the still is also kept for
                // PopulateImportPackageWithImages, and it is raised in either case.
                if (_curImportImageArray != null)
                {
                    _curImportImageArray.Add(newFrame);
                }
                InterfaceMessage imsg = new InterfaceMessage("StillImageCapture", newFrame);
                RaiseInterfaceMessageReceived(imsg);
            }
        }

        private void ProcessPowerMeterData(byte[] data)
        {
            if (data.Length < 16) return;

            // The layout is three little-endian 16-bit words (version, maximum record length,
            // record count) followed by text lines.
            StoredOPMData curOPMData = new StoredOPMData();

            curOPMData.Version = (UInt32)(data[0] + (data[1] << 8));
            curOPMData.MaxRecordLen = (UInt32)(data[2] + (data[3] << 8));
            curOPMData.NumRecords = (UInt32)(data[4] + (data[5] << 8));

            List<string> records = new List<string>();
            using (MemoryStream ms = new MemoryStream(data))
            {
                // Reading starts after the six header bytes. StreamReader splits the rest on line
                // breaks, and each line becomes one record for StoredOPMData.ParseRecords.
                ms.Seek(6, SeekOrigin.Begin);
                StreamReader sr = new StreamReader(ms);

                while (sr.Peek() >= 0)
                {
                    records.Add(sr.ReadLine());
                }
            }
            curOPMData.ParseRecords(records);

            // While a test or import is open, the data is also linked to its package. LoadOPMData
            // is raised either way.
            if (_curImportPackage != null)
            {
                _curImportPackage.LinkedOPMData = curOPMData;
            }

            // Send back our OPM data to the client
            InterfaceMessage msg = new InterfaceMessage("LoadOPMData", curOPMData);
            RaiseInterfaceMessageReceived(msg);
        }

        private void ProcessFileMessage(byte[] data)
        {
            if (data.Length < 16) return;

            // Parse File Message
            SmartFiberFile curFile = new SmartFiberFile();
            // The layout is byte 0 for the file type, bytes 1 to 13 for a name that ends at its
            // first NUL, and bytes 14 onward for the file contents.
            curFile.Status = SmartFiberFileStatus.Success;
            curFile.Type = data[0];
            string Filename = Encoding.UTF8.GetString(data, 1, 13);
            curFile.Name = Filename.Substring(0, Filename.IndexOf('\0'));
            curFile.Data = new byte[(data.Length - 14)];
            // Copies everything after the 14-byte header; for example a 30-byte message gives 16
            // data bytes taken from offsets 14 to 29.
            for (int i = 14, d = 0; d < curFile.Data.Length; i++, d++)
            {
                curFile.Data[d] = data[i];
            }

            InterfaceMessage msg = null;
            // The type byte selects the header. Metadata (0x65) is stored in the current package,
            // which is created if none is open, and raises nothing. Unknown types are dropped.
            switch (data[0])
            {
                case 0x70:
                    msg = new InterfaceMessage("ConnectorGet", curFile);
                    break;
                case 0x50:
                    msg = new InterfaceMessage("ProfileGet", curFile);
                    break;
                case 0x44:
                    msg = new InterfaceMessage("ImportDirectory", curFile);
                    break;
                case 0x47:
                    msg = new InterfaceMessage("ImportGroupDirectory", curFile);
                    break;

                case 0x65:
                    if (_curImportPackage == null) _curImportPackage = new ImportedImagePackage();
                    _curImportPackage.RawMetadata = curFile;
                    break;
                case 0x43:
                    msg = new InterfaceMessage("SaveCameraBuffer", curFile);
                    break;
                case 0x4C:
                    msg = new InterfaceMessage("FileGet", curFile);
                    break;
            }

            if (msg != null) RaiseInterfaceMessageReceived(msg);
        }

        private void ProcessTextMessage(byte[] data)
        {
            string message = Encoding.UTF8.GetString(data);

            // Lines starting "0:" are collected only while a directory listing is in progress.
            if (gettingDir && message.StartsWith("0:")) _currentDirListing.Add(message);

            char[] Seperator = { ' ' };
            // Splits on spaces into at most seven parts, dropping empty entries. The RTC branch
            // reads the field name from part 1 and its value from part 3.
            string[] parts = message.Split(Seperator, 7, StringSplitOptions.RemoveEmptyEntries);

            // Handling of the unsolicited RTC messages - DE7926: Need to synchronize time when we have a device time of 3/16/1995 
            // This requirement may be removed when we have smart command tunneling through the app
            if (message.StartsWith("RTC"))
            {
                string rtcCommand = parts[1];
                switch (rtcCommand)
                {
                    case "SEC":
                        // Each line replaces one component of syncDateTime and keeps the others,
                        // so a full set of lines builds the device time. An unparseable value
                        // becomes 0.
                        syncDateTime = new DateTime(syncDateTime.Year, syncDateTime.Month, syncDateTime.Day, syncDateTime.Hour, syncDateTime.Minute, MiscUtils.TryParseInt(parts[3], 0));
                        break;
                    case "MIN":
                        syncDateTime = new DateTime(syncDateTime.Year, syncDateTime.Month, syncDateTime.Day, syncDateTime.Hour, MiscUtils.TryParseInt(parts[3], 0), syncDateTime.Second);
                        break;
                    case "HOUR":
                        syncDateTime = new DateTime(syncDateTime.Year, syncDateTime.Month, syncDateTime.Day, MiscUtils.TryParseInt(parts[3], 0), syncDateTime.Minute, syncDateTime.Second);
                        break;
                    case "YEAR":
                        {
                            int year = MiscUtils.TryParseInt(parts[3], 0);
                            // The day is clamped to the length of the month in the new year, so a
                            // leap day moved to a non-leap year becomes day 28.
                            syncDateTime = new DateTime(year, syncDateTime.Month, Math.Min(syncDateTime.Day, DateTime.DaysInMonth(year, syncDateTime.Month)), syncDateTime.Hour, syncDateTime.Minute, syncDateTime.Second);
                        }
                        break;
                    case "MONTH":
                        {
                            int month = MiscUtils.TryParseInt(parts[3], 0);
                            // The day is clamped to the new month; for example day 31 with an
                            // incoming month of 4 becomes 30. The day line that follows then sets
                            // the final value.
                            syncDateTime = new DateTime(syncDateTime.Year, month, Math.Min(syncDateTime.Day, DateTime.DaysInMonth(syncDateTime.Year, month)), syncDateTime.Hour, syncDateTime.Minute, syncDateTime.Second);
                        }
                        break;
                    case "DAY":
                        syncDateTime = new DateTime(syncDateTime.Year, syncDateTime.Month, MiscUtils.TryParseInt(parts[3], 0), syncDateTime.Hour, syncDateTime.Minute, syncDateTime.Second);
                        break;
                    case "READ":
                        if (parts[2] == "ERROR")
                        {
                            // A READ ERROR reply is only logged.
                            Logger.Error("Unable to read Real time clock data, this unit might need to be serviced.");
                        }
                        break;
                }
            }
        }

        private void ProcessInspectionReport(byte[] data)
        {
            string insp = Encoding.UTF8.GetString(data);

            // The report text is stored as the package's TestResultXML and raised as
            // InspectionResult before any TestFinished.
            if (_curImportPackage != null)
            {
                _curImportPackage.TestResultXML = insp;
            }
            InterfaceMessage res = new InterfaceMessage("InspectionResult", insp);
            RaiseInterfaceMessageReceived(res);

            SCFDeviceType deviceType = _binaryMsgStream.DeviceType;
            // For these four device types the report itself ends the test: images are attached,
            // the error code is Success, and TestFinished follows. Other devices end the test
            // through a TST reply or an echo.
            if (_curImportPackage != null && (deviceType == SCFDeviceType.Bufeo || deviceType == SCFDeviceType.Boto || deviceType == SCFDeviceType.Chum || deviceType == SCFDeviceType.Humuhumu))
            {
                PopulateImportPackageWithImages();

                _curImportPackage.TestErrorCode = TestErrorCode.Success;
                InterfaceMessage retMsg = new InterfaceMessage("TestFinished", _curImportPackage);
                DisposeImportPackage();
                RaiseInterfaceMessageReceived(retMsg);
            }
        }

        private void ProcessFeatureMap(byte[] data)
        {
            // Feature maps shorter than 16 bytes are dropped. Complete maps are raised, and while
            // a package is open they are also kept for pairing with stills.
            if (data.Length < 16) return;

            VideoImage newFrame = CreateFeatureMap(data);

            if (newFrame != null && newFrame.GoodPixels == newFrame.Width * newFrame.Height)
            {
                if (_curImportFeatureArray != null)
                {
                    _curImportFeatureArray.Add(newFrame);
                }
                InterfaceMessage imsg = new InterfaceMessage("FeatureMap", newFrame);
                RaiseInterfaceMessageReceived(imsg);
          }
        }

        #region Parsing support methods

        public static VideoImage CreateLCDFrame(byte[] message)
    {
      
      if (message.Length < 16) return null;
      // LCD frames have an 8-byte header with 32-bit little-endian width and height, followed by
      // uncompressed 4-byte pixels. Dimensions must be positive and the data must cover width ×
      // height × 4 bytes; for example 2 × 2 needs at least 24 bytes.
      int pixelSize = 4;

      int width = (message[0] + (message[1] << 8) + (message[2] << 16) + (message[3] << 24)); // width/height/frame sequence id
      int height = (message[4] + (message[5] << 8) + (message[6] << 16) + (message[7] << 24)); 

      // the frame dimensions must be positive and the pixel data must be present in the message
      if (width <= 0 || height <= 0 || (long)width * height * pixelSize > message.Length - 8L) return null;

      int totalPixels = width * height;

      VideoImage newFrame = new VideoImage(width, height, pixelSize);

      if (totalPixels == 0) return null;

      // Rows are written with a stride rounded up to a multiple of four pixels; for example width
      // 241 gives a stride of 244 pixels, which is 976 bytes.
      int newWidth = ((width % 4 == 0) ? width : ((width + 4 - (width % 4))));

      for (int i = 0; i < height; i++)
      {
          // Source rows are packed tightly at width × 4 bytes each, starting right after the
          // 8-byte header.
          System.Array.Copy(message, 8 + (i * width * pixelSize), newFrame.Image, i * newWidth * pixelSize, width * pixelSize);
      }

      newFrame.GoodPixels = newFrame.GoodPixels + totalPixels;
      return newFrame;
    }
        #endregion

        #region Parsing support methods

        /// <summary>
        /// A very simple compression algorithm was added to reduce bandwidth in low frame
        /// rate video content.  The basic algorithm works like this:
        /// The first bit of the header indicates if the frame is compressed in some way.
        /// The compression type is the next 7 bits.  At the moment there is one type
        /// of compression which is either no compression or a type of RLE compression.
        /// </summary>
        enum CompressionType
        {
            None = 0x00,
            /// <summary>
            /// Masking with 0x0f keeps the low nibble, which is then used as the bytes per pixel:
            /// 0xC1 and 0x81 give 1 and 0xA2 gives 2. Any byte that is not a listed code is treated
            /// as uncompressed and used directly as the pixel size.
            /// </summary>
            Fib_Lossy = 0xc1,
            Fib_Lossless = 0x81,
            RLE = 0xa2
        }

        /// <summary>
        /// Create and decompress a video frame from the raw message data if necessary
        /// </summary>
        /// <param name="message">message data</param>
        /// <returns>ready to use video frame</returns>
        public static VideoImage CreateVideoFrame(byte[] message)
        {
            try
            {
                // The header is 14 bytes: sequence id, compression byte, 16-bit little-endian
                // width and height, focus quality, focus high-water mark, then 16-bit nm per pixel
                // and fiber-center x and y. Any exception, such as a message too short for its
                // header or pixels, is logged and gives null.
                byte[] msg = message;

                byte videoHeader = msg[0];                  // sizeof(UINT8) packed header

                // Only 0xC1 and 0x81 count as compressed here; every other value, including 0xA2,
                // falls to the uncompressed path.
                byte compress = msg[1];                     // 8 bits: compression bit + type of compression
                byte seqid = videoHeader;                   // sequence id

                int width = msg[2] + (msg[3] << 8);         // sizeof(UINT16) frame width
                int height = msg[4] + (msg[5] << 8);        // sizeof(UINT16) frame height

                int totalPixels = width * height;           // pixel count of the uncompressed image

                CompressionType compression = CompressionType.None;
                if (compress == (Byte)CompressionType.Fib_Lossy)
                    compression = CompressionType.Fib_Lossy;
                else if (compress == (Byte)CompressionType.Fib_Lossless)
                    compression = CompressionType.Fib_Lossless;

                // check for compression attribute in header
                if (compression != CompressionType.None)
                    compress &= 0x0f;

                // block of data write
                if (totalPixels > 0 && width <= 1280 && height <= 1280)
                {
                    // Width and height must each be at most 1280 and their product positive;
                    // otherwise the frame is logged as corrupt and null is returned.
                    byte focusQuality = msg[6];             // sizeof(UINT8) focus quality
                    byte focusHighWaterMark = msg[7];       // sizeof(UINT8) focus high water mark
                    UInt32 nmPerPixel = (UInt32)(msg[8] + (msg[9] << 8));       // how many nm / pixel
                    UInt32 fiberCenterX = (UInt32)(msg[10] + (msg[11] << 8));    // fiber center x in image space
                    UInt32 fiberCenterY = (UInt32)(msg[12] + (msg[13] << 8));   // fiber center y in image space

                    // For uncompressed frames the compression byte doubles as the pixel size, so a
                    // value of n copies n bytes per pixel.
                    VideoImage newFrame = new VideoImage(width, height, compress);

                    newFrame.SequenceID = (byte)seqid;
                    newFrame.FocusQuality = (uint)focusQuality;
                    newFrame.FocusHighWaterMark = (uint)focusHighWaterMark;
                    newFrame.NMPerPixel = (uint)nmPerPixel;
                    newFrame.FiberCenterX = fiberCenterX;
                    newFrame.FiberCenterY = fiberCenterY;
                    newFrame.OriginalMessageLength = message.Length;

                    // uncompressed frame
                    if (compression == CompressionType.None)
                    {
                        // The stride is rounded up to four pixels; for example width 642 gives
                        // 644, so row i is read from 14 + i × 642 × n and written at i × 644 × n.
                        int newWidth = ((width % 4 == 0) ? width : ((width + 4 - (width % 4))));

                        for (int i = 0; i < height; i++)
                        {
                            System.Array.Copy(msg, 14 + (i * width * compress), newFrame.Image, i * newWidth * compress, width * compress);
                        }
                    }
                    else if (compression == CompressionType.Fib_Lossless)
                    {
                        int srcOffset = 14;
                        // Both Fibonacci decoders write one byte per pixel, filling the
                        // destination from the start without row padding.
                        Fibonacci_Decode_Lossless(newFrame.Image, msg, srcOffset, msg.Length, width, height);
                    }
                    else if (compression == CompressionType.Fib_Lossy)
                    {
                        int srcOffset = 14;
                        Fibonacci_Decode(newFrame.Image, msg, srcOffset, msg.Length, width, height);
                    }

                    newFrame.GoodPixels = newFrame.GoodPixels + totalPixels;

                    if (newFrame.GoodPixels == (newFrame.Width * newFrame.Height))
                    {
                        if (EnableFrameFlicker)
                        {
                            // Even sequence ids write 0x00 and odd ones 0xFF; for example seqid 7
                            // sets all four bytes to 0xFF.
                            byte flickerStatus = (byte)(((seqid % 2) == 0) ? 0x00 : 0xFF);
                            newFrame.Image[(width * 4) + 4] = flickerStatus;
                            newFrame.Image[(width * 4) + 5] = flickerStatus;
                            newFrame.Image[(width * 5) + 4] = flickerStatus;
                            newFrame.Image[(width * 5) + 5] = flickerStatus;
                        }

                        return newFrame;
                    }
                }
                else
                {
                    Logger.Debug("Corrupt video frame received, size {0}/{1} {2} ", width, height, compress);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("", ex);
            }

            return null;
        }

        public static VideoImage CreateFeatureMap(byte[] msg)
        {
            const int FRAME_HEADER_SIZE = 14;
            VideoImage newFrame = null;

            Byte videoHeader = msg[0];                                          // sizeof(UINT8) packed header

            Byte compress = msg[1];                                             // 8 bits: compression bit + type of compression
            Byte seqid = videoHeader;                                           // sequence id

            int width = msg[2] + (msg[3] << 8);                                 // sizeof(UINT16) frame width
            int height = msg[4] + (msg[5] << 8);                                // sizeof(UINT16) frame height

            int totalPixels = width * height;                                   // pixel count of the uncompressed image

            byte focusQuality = msg[6];                                         // sizeof(UINT8) focus quality
            byte productCode = msg[7];                                          // sizeof(UINT8) product code
            UInt32 nmPerPixel = (UInt32)(msg[8] + (msg[9] << 8));                 // how many nm / pixel
            UInt32 fiberCenterX = (UInt32)(msg[10] + (msg[11] << 8)); // fiber center x in image space
            UInt32 fiberCenterY = (UInt32)(msg[12] + (msg[13] << 8)); // fiber center y in image space

            CompressionType compression = CompressionType.None;
            if (compress == (Byte)CompressionType.RLE)
                compression = CompressionType.RLE;

            // check for compression attribute in header
            if (compression != CompressionType.None)
                compress &= 0x0f;
            else
            {
                // hack for profiling Feature maps, with FM format 0x00 the code will assume
                // that the messge length is a match for a 640x480 FM image
                const int DEFAULT_FEATUREMAP_WIDTH = 640;
                const int DEFAULT_FEATUREMAP_HEIGHT = 480;

                // For example a 640 × 480 map with exactly 614400 bytes after the header is read
                // at 2 bytes per pixel, whatever byte 1 says.
                if ((width == DEFAULT_FEATUREMAP_WIDTH) &&
                    (height == DEFAULT_FEATUREMAP_HEIGHT) &&
                    ((width * height * 2) == (msg.Length - 14)))
                {
                    compress = 2;
                }
            }
            // Dimensions above 2000 return null before any image buffer is allocated, and a zero
            // area returns null just after.
            if ((width > 2000) || (width < 0) || (height > 2000) || (height < 0))
            {
                return null;
            }

            // create the video frame from the header info
            newFrame = new VideoImage(width, height, compress);
            newFrame.SequenceID = (byte)seqid;
            newFrame.NMPerPixel = (UInt32)nmPerPixel;

            // bail if nothing to do
            if (totalPixels == 0)
            {
                return null;
            }

            // uncompress the data if necessary
            if (compression == CompressionType.RLE)
            {
                int srcOffset = FRAME_HEADER_SIZE;
                Runlength_Decode(newFrame.Image, msg, srcOffset);
            }
            else if (compression == CompressionType.None)
            {
                // the uncompressed pixel data must be present in the message
                if (FRAME_HEADER_SIZE + (long)width * height * compress > msg.Length)
                {
                    return null;
                }

                // must align image to a 32 bit boundary, we have to add some padding for this
                int newWidth = ((width % 4 == 0) ? width : ((width + 4 - (width % 4))));

                for (int i = 0; i < height; i++)
                {
                    // The stride is rounded up to four pixels; for example width 641 at 2 bytes
                    // per pixel reads 1282-byte rows and writes them 1288 bytes apart. The check
                    // just above rejects messages too short for all rows.
                    System.Array.Copy(msg, FRAME_HEADER_SIZE + (i * width * compress), newFrame.Image, i * newWidth * compress, width * compress);
                }
            }

            newFrame.GoodPixels = newFrame.GoodPixels + totalPixels;

            // return if we've got good pixels
            if (newFrame.GoodPixels == (newFrame.Width * newFrame.Height))
            {
                return newFrame;
            }

            return null;
        }



        /// <summary>
        /// Runlength decoder for the video system
        /// </summary>
        /// <param name="dst">destination video buffer</param>
        /// <param name="src">compressed video frame</param>
        /// <param name="srcOffset">offset of the compressed data in the source</param>
        /// <returns>zero on success, non-zero on failure</returns>
        public static int Runlength_Decode(byte[] dst, byte[] src, int srcOffset)
        {
            // Returns -1 for a null buffer and 0 otherwise, whether or not the destination was
            // filled.
            if (src == null || dst == null)
            {
                // incorrect usage
                return -1;
            }

            Byte msb = 0, lsb = 0;
            UInt32 value = 0;
            int srcp = srcOffset;
            int dstp = 0;

            // Each record is four bytes: two pixel bytes, then a 16-bit little-endian repeat
            // count. The loop ends when fewer than four bytes remain.
            while (srcp < src.Length - 3)
            {
                msb = src[srcp++];
                lsb = src[srcp++];
                value = (UInt32)(src[srcp++] & 0x00FF);
                value += (UInt32)((src[srcp++] << 8) & 0xFF00);

                // For example 12 34 03 00 writes 12 34 three times, six bytes in all. Output stops
                // once dst is full, and a count of 0 writes nothing.
                while (value-- > 0 && dstp < dst.Length)
                {
                    dst[dstp++] = msb;
                    dst[dstp++] = lsb;
                }
            }

            return 0;
        }

        #endregion

        public static int Fibonacci_Decode_Lossless(byte[] dst, byte[] src, int srcOffset, int srcLen, int width, int height)
        {
            // Weight of each code-bit position. A codeword may use at most these 14 positions
            // before its terminator.
            UInt32[] fibCoder = { 1, 2, 3, 5, 8, 13, 21, 34, 55, 89, 144, 233, 377, 610 };

            if (dst == null || src == null)
            {
                // incorrect usage
                return -1;
            }
            if (width <= 0 || height <= 0)
            {
                // incorrect usage
                return -2;
            }

            int pixelCount = width * height; // number of pixels to encode (width * height)
            int rowCount = width;            // number of pixels per row

            // Zero means the next pixel is a raw row start; otherwise this counts the coded pixels
            // still left in the row.
            int textStatus = 0;             // indicates zero, run, or text section in image
            int srcp = srcOffset;           // data input position
            int dstp = 0;                   // image output position
            int value = 0;                  // current pixel value
            int dif;                        // current pixel difference
            // Bits are kept left-aligned in buffer, and total_bits says how many of its top bits
            // are valid; consumed bits are shifted out to the left.
            UInt32 buffer = 0;              // bit buffer where source is pulled from
            int total_bits = 0;             // total valid bits in buffer
            
            // for each pixel in the image, the pixel either has a
            // value of zero, belongs to a run section, or is encoded
            // in compressed text

            while (pixelCount > 0)
            {
                // fill the bit buffer if there is room at least 1 byte in buffer
                while (total_bits <= 24 && srcp < srcLen )
                {
                    // Each byte is placed just below the bits already held; for example with 8
                    // bits held the next byte lands in bits 23 to 16. Filling stops at 32 bits or
                    // at the end of the source.
                    UInt32 b = src[srcp++];
                    buffer |= b << (24 - total_bits);
                    total_bits += 8;
                }

                if (textStatus == 0) // zero status, no data to parse, just a zero value
                {
                    // factor out the 8 msb of the bit stream
                    value = (byte)(buffer >> 24);

                    // write out the the data
                    dst[dstp++] = (byte)value;

                    // remove the bits from the bit stream
                    buffer = ((UInt32)buffer << 8);
                    // A row start uses 8 raw bits and sets textStatus to width − 1, so in an image
                    // one pixel wide every pixel is a raw byte.
                    total_bits -= 8;

                    // the next n-pixels are either zero or text
                    textStatus = rowCount - 1;

                    // one less pixel in total to decode
                    pixelCount--;
                }
                else // run, or text status
                {
                    // accumulate bits until terminator is found
                    int numBits = 0;
                    UInt32 accumBits = 0;
                    int accum = 0;
                    while (numBits < total_bits)
                    {
                        // pull out bit
                        numBits++;
                        // Bits are read from the top, one per step, and also kept in accumBits for
                        // the terminator test.
                        UInt32 bit = (UInt32)(buffer & (0x80000000 >> (numBits - 1)));
                        accumBits |= bit;

                        // if new bit is set, check for termination
                        // if second bit set then it's a run
                        if (bit != 0)
                        {
                            // Two consecutive set bits end a codeword. The first bit of the pair
                            // is a weighted bit; the second is only the terminator and adds no
                            // weight.
                            if (numBits > 1 && ((accumBits >> (32 - numBits)) & 0x03) == 0x03)
                            {
                                // run found, map the code back to a signed difference
                                accum--;
                                // accum is decremented and then unfolded: 0→0, 1→−1, 2→+1, 3→−2,
                                // 4→+2. For example "11" sums 1 and gives 0; "011" sums 2 and
                                // gives −1; "1011" sums 1+3=4 and gives −2.
                                dif = (accum % 2 == 1) ? (accum + 1) / -2 : accum / 2;

                                // arithmetic decode the value
                                value += dif;

                                // write out the decoded data
                                dst[dstp++] = (byte)value;

                                // remove the bits from the bit stream
                                buffer = (UInt32)buffer << numBits;
                                // The cast to byte wraps, and the running value carries from pixel
                                // to pixel within the row.
                                pixelCount--;
                                total_bits -= numBits;

                                // is it the end of the run? If not, then prepare for next iteration
                                if ((textStatus = textStatus - 1) == 0)
                                    break;

                                // reset temporary bit code buffer
                                numBits = 0;
                                accumBits = 0;
                                // Another codeword may already sit in the buffered bits, so
                                // decoding continues without refilling until the row ends or the
                                // valid bits run out.
                                accum = 0;
                            }
                            else
                            {
                                // sanity check
                                if (numBits > 14)
                                {
                                    // error
                                    return -3;
                                }

                                // Each set bit that is not the terminator adds its position's
                                // weight. A codeword longer than 14 positions rejects the stream.
                                accum += (int)fibCoder[numBits - 1];
                            }
                        }
                    }

                    // if no bits are left in buffer then a decode error has occured
                    if (total_bits > 24 && textStatus > 0)
                    {
                        // error
                        return -3;
                    }
                }
            }

            // error if no valid codewords have been decoded
            if (buffer != 0)
            {
                // Once every pixel is written, any unread bits left in the buffer must be zero;
                // otherwise the decode fails.
                return -3;
            };

            return 0;
        }

        public static int Fibonacci_Decode(byte[] dst, byte[] src, int srcOffset, int srcLen, int width, int height)
        {
            // Same scheme as the lossless decoder, with at most 12 weighted positions per
            // codeword.
            UInt32[] fibCoder = { 1, 2, 3, 5, 8, 13, 21, 34, 55, 89, 144, 233 };

            if (dst == null || src == null)
            {
                // incorrect usage
                return -1;
            }
            if (width <= 0 || height <= 0)
            {
                // incorrect usage
                return -2;
            }

            int pixelCount = width * height; // number of pixels to encode (width * height)
            int rowCount = width;            // number of pixels per row

            int textStatus = 0;             // indicates zero, run, or text section in image
            int srcp = srcOffset;           // data input position
            int dstp = 0;                   // image output position
            int value = 0;                  // current pixel value
            int dif = 0;                    // current pixel difference
            UInt32 buffer = 0;              // bit buffer where source is pulled from
            int total_bits = 0;             // total valid bits in buffer

            // for each pixel in the image, the pixel either has a
            // value of zero, belongs to a run section, or is encoded
            // in compressed text

            while (pixelCount > 0)
            {
                // fill the bit buffer if there is room at least 1 byte in buffer
                while (total_bits <= 24 && srcp < srcLen)
                {
                    UInt32 b = src[srcp++];
                    buffer |= b << (24 - total_bits);
                    total_bits += 8;
                }

                if (textStatus == 0) // zero status, no data to parse, just a zero value
                {
                    // factor out the 7 msb of the bit stream and pull out the data, left justified
                    // in 8 bit container
                    value = (int)(buffer >> 25 & 0xff) * 2;

                    // write out the the data
                    dst[dstp++] = (byte)value;

                    // remove the bits from the bit stream
                    buffer = ((UInt32)buffer << 7);
                    // The row start takes 7 bits and doubles them, so it is always even; for
                    // example top bits 0110010 (50) give 100.
                    total_bits -= 7;

                    // the next n-pixels are either zero or text
                    textStatus = rowCount - 1;

                    // one less pixel in total to decode
                    pixelCount--;
                }
                else // run, or text status
                {
                    // accumulate bits until terminator is found
                    int numBits = 0;
                    UInt32 accumBits = 0;
                    int accum = 0;
                    while (numBits < total_bits)
                    {
                        // pull out bit
                        numBits++;
                        UInt32 bit = (UInt32)(buffer & (0x80000000 >> (numBits - 1)));
                        accumBits |= bit;

                        // if new bit is set, check for termination
                        // if second bit set then it's a run
                        if (bit != 0)
                        {
                            if (numBits > 1 && ((accumBits >> (32 - numBits)) & 0x03) == 0x03)
                            {
                                // run found
                                dif = (accum & 1) != 0 ? accum - 1 : -accum;

                                // arithmetic decode the value, smoothing the output of small steps
                                int prev = value;
                                // Odd sums give accum − 1 and even sums −accum: "11" (1) → 0,
                                // "011" (2) → −2, "0011" (3) → +2, "1011" (4) → −4, "00011" (5) →
                                // +4. Every step is even, matching the doubled row start.
                                value += dif;
                                int decoded = value;
                                // A step of exactly ±2 writes the midpoint, while the running
                                // value takes the full step. For example previous 100 and step +2
                                // write 101 and leave 102 for the next pixel.
                                if (Math.Abs(dif) == 2) decoded = (decoded + prev) / 2;

                                // write out the decoded data
                                dst[dstp++] = (byte)decoded;

                                // remove the bits from the bit stream
                                buffer = (UInt32)buffer << numBits;
                                pixelCount--;
                                total_bits -= numBits;

                                // is it the end of the run? If not, then prepare for next iteration
                                if ((textStatus = textStatus - 1) == 0)
                                    break;

                                // reset temporary bit code buffer
                                numBits = 0;
                                accumBits = 0;
                                accum = 0;
                            }
                            else
                            {
                                // sanity check
                                if (numBits > 12)
                                {
                                    // error
                                    return -3;
                                }

                                // Weights add as in the lossless decoder; past 12 positions the
                                // stream is rejected.
                                accum += (int)fibCoder[numBits - 1];
                            }
                        }
                    }

                    // if no bits are left in buffer then a decode error has occured
                    if (total_bits > 24 && textStatus > 0)
                    {
                        // error
                        return -3;
                    }
                }
            }

            // error if no valid codewords have been decoded
            if (buffer != 0)
            {
                // As in the lossless decoder, unread bits left after the last pixel must all be
                // zero.
                return -3;
            };

            return 0;
        }

        #region Progress methods
        /// <summary>
        /// The low header byte names the transfer: 0x53 still image, 0x49 inspection, 0x46 feature
        /// map, 0x4C file. Other values are ignored.
        /// </summary>
        private void ProcessProgressMessage(byte msgType, byte[] progressMsg)
        {
            string eventID = null;

            switch (msgType)
            {
                case 0x53: eventID = "StillImageCaptureProgress"; break;
                case 0x49: eventID = "InspectionResultProgress"; break;
                case 0x46: eventID = "FeatureMapProgress"; break;
                case 0x4C: eventID = "FileGetProgress"; break;
                default: break;
            }

            if (eventID != null)
            {
                // The payload holds the received and expected counts as two 32-bit integers, read
                // by BitConverter in the machine's byte order, so at least eight bytes are needed.
                int received = BitConverter.ToInt32(progressMsg, 0);
                int expected = BitConverter.ToInt32(progressMsg, 4);
                
                RaiseInterfaceMessageReceived(new InterfaceMessage(eventID, new Tuple<int, int>(received, expected)));
            }
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Raised for every decoded message, whether it came from a binary frame or a text reply.
        /// </summary>
        public event EventHandler45<InterfaceMessage> MessageReceived;

        /// <summary>
        /// Each handler in the invocation list is called in turn on the calling thread. An
        /// exception from one handler propagates and the later handlers are not called.
        /// </summary>
        private void RaiseInterfaceMessageReceived(InterfaceMessage msg)
        {
            if (MessageReceived != null)
                foreach (EventHandler45<InterfaceMessage> c in MessageReceived.GetInvocationList())
                    c(this, msg);
        }
        #endregion

        /// <summary>
        /// Exposes the request/response helper so callers can send a command and wait for its reply
        /// on the same stream layers this class uses.
        /// </summary>
        public SCFStringMsgSynchronizer StringMsgSynchronizer { get { return _stringMsgSynchronizer; } }

        #region low level send/receive methods

        #region Profile Parsing (taken from the Dolphin 2.0 interface)

        /// <summary>
        /// Sends the profile set.
        /// </summary>
        /// <param name="profile">The profile.</param>
        private void SendProfileSet(SCFInspectionProfile profile)
        {
            List<string> commands = new List<string>();

            if (profile == null) return; // Errored out

            addCmd(commands, "CladdingDiam {0:f2}", profile.CladdingDiameter);
            addCmd(commands, "CoreDiam {0:f3}", profile.CoreDiameter);
            addCmd(commands, "FiberKind {0}", new object[] { profile.FiberType });
            addCmd(commands, "MaxEpoxyRingGap {0:f2}", profile.Criteria.MaxEpoxyRingGap);
            addCmd(commands, "MaxCoreSaturation {0:f2}", profile.Criteria.MaxCoreSaturationPercent);
            addCmd(commands, "CladdingDirtSensitivity {0}", (int)Math.Round((double)(profile.CladdingDirtSensitivity * 10)));
            addCmd(commands, "CladdingChipSensitivity {0}", (int)Math.Round((double)(profile.CladdingChipSensitivity * 10)));
            addCmd(commands, "FerruleDirtSensitivity {0}", (int)Math.Round((double)(profile.FerruleDirtSensitivity * 10)));
            addCmd(commands, "ScratchSensitivity {0}", (int)Math.Round((double)(profile.ScratchSensitivity * 10)));
            addCmd(commands, "FindScratches {0}", new object[] { profile.FindScratches ? "ON" : "OFF" });
            addCmd(commands, "FindDarkScratches {0}", new object[] { profile.FindDarkScratches ? "ON" : "OFF" });
            addCmd(commands, "MaximumScratches {0}", profile.MaximumNumScratches);

            // Add all ZONE commands
            for (int i = 0; i < profile.Criteria.Zones.Count; i++)
            {
                SCFInspectionZone zone = profile.Criteria.Zones[i];

                addCmd(commands, "ZON {0} ACTIVE ON", i);
                addCmd(commands, "ZON {0} NAME \"{1}\"", new object[] { i, zone.Name });
                addCmd(commands, "ZON {0} ID {1:f1}", i, zone.InnerDiameter);
                addCmd(commands, "ZON {0} OD {1:f1}", i, zone.OuterDiameter);
                addCmd(commands, "ZON {0} COLOR 0x{1:X6}", i, zone.OuterDiameterColor & 0xFFFFFF);
                addCmd(commands, "ZON {0} MAXDIRTDIAM {1:f2}", i, zone.MaximumDirtDiameter);
                addCmd(commands, "ZON {0} MAXDIRTAREA {1:f2}", i, zone.MaximumDirtArea);
                addCmd(commands, "ZON {0} MINDIRTDIAM {1:f2}", i, zone.MinimumDirtDiameter);
                addCmd(commands, "ZON {0} MINDIRTAREA {1:f2}", i, zone.MinimumDirtArea);
                addCmd(commands, "ZON {0} MAXSUMDIRTDIAM {1:f2}", i, zone.MaximumDirtDiameterSum);
                addCmd(commands, "ZON {0} MAXSUMDIRTAREA {1:f2}", i, zone.MaximumDirtAreaSum);
                addCmd(commands, "ZON {0} MAXNUMDIRT {1}", i, zone.MaximumNumDirtParticles);
                addCmd(commands, "ZON {0} MAXCHIPEXTENT {1:f2}", i, zone.MaximumChipRadialExtent);
                addCmd(commands, "ZON {0} MAXCHIPDIAM {1:f2}", i, zone.MaximumChipDiameter);
                addCmd(commands, "ZON {0} MAXCHIPAREA {1:f2}", i, zone.MaximumChipArea);
                addCmd(commands, "ZON {0} MINCHIPAREA {1:f2}", i, zone.MinimumChipArea);
                addCmd(commands, "ZON {0} MINCHIPDIAM {1:f2}", i, zone.MinimumChipDiameter);
                addCmd(commands, "ZON {0} MINCHIPEXTENT {1:f2}", i, zone.MinimumChipRadialExtent);
                addCmd(commands, "ZON {0} MAXSUMCHIPEXTENT {1:f2}", i, zone.MaximumChipRadialExtentSum);
                addCmd(commands, "ZON {0} MAXSUMCHIPAREA {1:f2}", i, zone.MaximumChipAreaSum);
                addCmd(commands, "ZON {0} MAXSUMCHIPDIAM {1:f2}", i, zone.MaximumChipDiameterSum);
                addCmd(commands, "ZON {0} MAXNUMCHIP {1}", i, zone.MaximumNumChipParticles);
                addCmd(commands, "ZON {0} MAXDEFECTDIAM {1:f2}", i, zone.MaximumDefectDiameter);
                addCmd(commands, "ZON {0} MINDEFECTDIAM {1:f2}", i, zone.MinimumDefectDiameter);
                addCmd(commands, "ZON {0} MAXSUMDEFECTAREA {1:f2}", i, zone.MaximumDefectAreaSum);
                addCmd(commands, "ZON {0} MAXNUMDEFECT {1}", i, zone.MaximumNumDefectParticles);
                addCmd(commands, "ZON {0} MINSCRATCHWIDTH {1:f2}", i, zone.MinimumScratchWidth);
                addCmd(commands, "ZON {0} MAXNUMSCRATCH {1}", i, zone.MaximumNumScratches);
                addCmd(commands, "ZON {0} MAXSCRATCHWIDTH {1:f2}", i, zone.MaximumScratchWidth);
                addCmd(commands, "ZON {0} HASEXCLUSIONZONE {1}", new object[] { i, zone.HasExclusionZone ? "ON" : "OFF" });
                addCmd(commands, "ZON {0} EXCLUSIONID {1:f2}", i, zone.ExclusionZoneInnerDiameter);
                addCmd(commands, "ZON {0} EXCLUSIONOD {1:f2}", i, zone.ExclusionZoneOuterDiameter);
      
            }


            // Disable any unused zones 
            for (int i = profile.Criteria.Zones.Count; i < 6; i++)
            {
                addCmd(commands, "ZON {0} ACTIVE OFF", i);
            }

            foreach (string cmd in commands)
            {

                SCFBinaryMessage msg = new SCFBinaryMessage(null, Encoding.UTF8.GetBytes("\r" + cmd + "\r"));
                _binaryMsgStream.Send(msg);
            }
        }

        private static void addCmd(List<string> commands, string format, int n)
        {
            commands.Add((String.Format(CultureInfo.InvariantCulture, format, n)));
        }

        private static void addCmd(List<string> commands, String format, int i, int n)
        {
            commands.Add((String.Format(CultureInfo.InvariantCulture, format, i, n)));
        }

        private static void addCmd(List<string> commands, String format, double d)
        {
            commands.Add((String.Format(CultureInfo.InvariantCulture, format, Math.Min(d,999999.0))));

        }

        private static void addCmd(List<string> commands, String format, int i, double d)
        {
            commands.Add((String.Format(CultureInfo.InvariantCulture, format, i, Math.Min(d, 999999.0))));
        }

        private static void addCmd(List<string> commands, String format, int i, string s, double d)
        {
            commands.Add((String.Format(CultureInfo.InvariantCulture, format, i, s, Math.Min(d, 999999.0))));
        }

        private static void addCmd(List<string> commands, String format, int i, string s, int d)
        {
            commands.Add((String.Format(CultureInfo.InvariantCulture, format, i, s, d)));
        }

        /// <summary>
        /// Add <paramref name="format"/> to the collection of <paramref name="args"/> using the <see>CultureInfo.InvariantCulture</see>.
        /// </summary>
        /// <param name="commands"></param>
        /// <param name="format"></param>
        /// <param name="args"></param>
        private static void addCmd(List<string> commands, String format, params Object[] args)
        {
            commands.Add((String.Format(CultureInfo.InvariantCulture, format, args)));
        }

        /// <summary>
        /// Sends the profile set as a set of commands and waits for the device to acknowledge them.
        /// </summary>
        /// <param name="profile">The profile.</param>
        private void SendProfileSet2(SCFInspectionProfile profile)
        {
            // Sends an inspection profile as key/value commands and waits through SendCommands for
            // each reply. Video is switched off first, and "VID ON" is sent at the end without
            // waiting. Keys are upper-cased and must be unique, because Dictionary.Add throws on a
            // repeat.
            IDictionary<string, string> commands = new Dictionary<string, string>();

            if (profile == null) return; // Errored out

            // Proactively set this off the unit wont go into video mode during the transfer
            _stringMsgSynchronizer.SendAndReceive("VID", "OFF", 1000);
            
            addCmd(commands, "CladdingDiam", "{0:f2}", profile.CladdingDiameter);
            addCmd(commands, "CoreDiam", "{0:f3}", profile.CoreDiameter);
            addCmd(commands, "FiberKind", profile.FiberType.ToString());
            addCmd(commands, "MaxEpoxyRingGap", "{0:f2}", profile.Criteria.MaxEpoxyRingGap);
            addCmd(commands, "MaxCoreSaturation", "{0:f2}", profile.Criteria.MaxCoreSaturationPercent);
            // Sensitivities are multiplied by 10 and rounded to an integer; for example 2.5
            // becomes 25.
            addCmd(commands, "CladdingDirtSensitivity", "{0}", (int)Math.Round((double)(profile.CladdingDirtSensitivity * 10)));
            addCmd(commands, "CladdingChipSensitivity", "{0}", (int)Math.Round((double)(profile.CladdingChipSensitivity * 10)));
            addCmd(commands, "FerruleDirtSensitivity", "{0}", (int)Math.Round((double)(profile.FerruleDirtSensitivity * 10)));
            addCmd(commands, "ScratchSensitivity", "{0}", (int)Math.Round((double)(profile.ScratchSensitivity * 10)));
            addCmd(commands, "FindScratches", profile.FindScratches ? BoolOnOff.ON.ToString() : BoolOnOff.OFF.ToString());
            addCmd(commands, "FindDarkScratches", profile.FindDarkScratches ? BoolOnOff.ON.ToString() : BoolOnOff.OFF.ToString());
            addCmd(commands, "MaximumScratches", "{0}", profile.MaximumNumScratches);
            
            // Some zone commands need to emited only for certain devices and firmware versions. Example: ZON <index> COLOR <value>

            
            // Add all ZONE commands
            for (int i = 0; i < profile.Criteria.Zones.Count; i++)
            {
                SCFInspectionZone zone = profile.Criteria.Zones[i];
                // Gives key "ZON 0 ACTIVE" with value ON for zone 0, and so on for each zone.
                addCmd(commands, String.Format("ZON {0} ACTIVE", i), BoolOnOff.ON.ToString());
                // Zone names go out quoted; for example key "ZON 1 NAME" with value "\"Core\"".
                addCmd(commands, "ZON {0} NAME", "\"{0}\"", i, zone.Name);

                addCmd(commands, "ZON {0} ID", "{0:f1}", i, zone.InnerDiameter);
                addCmd(commands, "ZON {0} OD", "{0:f1}", i, zone.OuterDiameter);
                // COLOR is sent only when SupportsZoneColorParam allows it. The top byte is
                // dropped and six hex digits are written; for example 0x12ABCDEF goes out as
                // 0xABCDEF.
                if (SupportsZoneColorParam())
                    addCmd(commands, "ZON {0} COLOR", "0x{0:X6}", i, zone.OuterDiameterColor & 0xFFFFFF);
                addCmd(commands, "ZON {0} MAXDIRTDIAM", "{0:f2}", i, zone.MaximumDirtDiameter);
                addCmd(commands, "ZON {0} MAXDIRTAREA", "{0:f2}", i, zone.MaximumDirtArea);
                addCmd(commands, "ZON {0} MINDIRTDIAM", "{0:f2}", i, zone.MinimumDirtDiameter);
                addCmd(commands, "ZON {0} MINDIRTAREA", "{0:f2}", i, zone.MinimumDirtArea);
                addCmd(commands, "ZON {0} MAXSUMDIRTDIAM", "{0:f2}", i, zone.MaximumDirtDiameterSum);
                addCmd(commands, "ZON {0} MAXSUMDIRTAREA", "{0:f2}", i, zone.MaximumDirtAreaSum);
                addCmd(commands, "ZON {0} MAXNUMDIRT", "{0}", i, zone.MaximumNumDirtParticles);
                addCmd(commands, "ZON {0} MAXCHIPEXTENT", "{0:f2}", i, zone.MaximumChipRadialExtent);
                addCmd(commands, "ZON {0} MAXCHIPDIAM", "{0:f2}", i, zone.MaximumChipDiameter);
                addCmd(commands, "ZON {0} MAXCHIPAREA", "{0:f2}", i, zone.MaximumChipArea);
                addCmd(commands, "ZON {0} MINCHIPAREA", "{0:f2}", i, zone.MinimumChipArea);
                addCmd(commands, "ZON {0} MINCHIPDIAM", "{0:f2}", i, zone.MinimumChipDiameter);
                addCmd(commands, "ZON {0} MINCHIPEXTENT", "{0:f2}", i, zone.MinimumChipRadialExtent);
                addCmd(commands, "ZON {0} MAXSUMCHIPEXTENT", "{0:f2}", i, zone.MaximumChipRadialExtentSum);
                addCmd(commands, "ZON {0} MAXSUMCHIPAREA", "{0:f2}", i, zone.MaximumChipAreaSum);
                addCmd(commands, "ZON {0} MAXSUMCHIPDIAM", "{0:f2}", i, zone.MaximumChipDiameterSum);
                addCmd(commands, "ZON {0} MAXNUMCHIP", "{0}", i, zone.MaximumNumChipParticles);
                addCmd(commands, "ZON {0} MAXDEFECTDIAM", "{0:f2}", i, zone.MaximumDefectDiameter);
                addCmd(commands, "ZON {0} MINDEFECTDIAM", "{0:f2}", i, zone.MinimumDefectDiameter);
                addCmd(commands, "ZON {0} MAXSUMDEFECTAREA", "{0:f2}", i, zone.MaximumDefectAreaSum);
                addCmd(commands, "ZON {0} MAXNUMDEFECT", "{0}", i, zone.MaximumNumDefectParticles);
                addCmd(commands, "ZON {0} MINSCRATCHWIDTH", "{0:f2}", i, zone.MinimumScratchWidth);
                addCmd(commands, "ZON {0} MAXNUMSCRATCH", "{0}", i, zone.MaximumNumScratches);
                addCmd(commands, "ZON {0} MAXSCRATCHWIDTH", "{0:f2}", i, zone.MaximumScratchWidth);
                addCmd(commands, "ZON {0} HASEXCLUSIONZONE", "{0}", i, zone.HasExclusionZone ? BoolOnOff.ON.ToString() : BoolOnOff.OFF.ToString());
                addCmd(commands, "ZON {0} EXCLUSIONID", "{0:f2}", i, zone.ExclusionZoneInnerDiameter);
                addCmd(commands, "ZON {0} EXCLUSIONOD", "{0:f2}", i, zone.ExclusionZoneOuterDiameter);

            }

            // Disable any unused zones 
            for (int i = profile.Criteria.Zones.Count; i < 6; i++)
            {
                // The device has six zone slots. With three zones, slots 3 to 5 are sent ACTIVE
                // OFF.
                addCmd(commands, String.Format(CultureInfo.InvariantCulture, "ZON {0} ACTIVE", i), BoolOnOff.OFF.ToString());
            }

            // Blocks until every command is answered or the retries run out.
            SendCommands(commands);

            // Re-enable the video
            _stringMsgStream.Send("VID ON");
        }

        /// <summary>
        /// Each dictionary overload upper-cases the key, inserting the zone index first where one
        /// is given, and formats the value with invariant culture.
        /// </summary>
        private static void addCmd(IDictionary<string, string> commands, string cmd, string arg, int n)
        {
            commands.Add(cmd.ToUpperInvariant(), String.Format(CultureInfo.InvariantCulture, arg, n));
        }

        private static void addCmd(IDictionary<string, string> commands, string cmd, string arg, int i, int n)
        {
            commands.Add(String.Format(CultureInfo.InvariantCulture, cmd, i).ToUpperInvariant(), String.Format(CultureInfo.InvariantCulture, arg, n));
        }

        private static void addCmd(IDictionary<string, string> commands, string cmd, string arg, double d)
        {
            // Doubles go through FormatDouble first, so the value format receives text. The result
            // always has two decimals or reads "inf"; for example a core diameter of 9 is sent as
            // "9.00".
            commands.Add(cmd.ToUpperInvariant(), String.Format(CultureInfo.InvariantCulture, arg, FormatDouble(d)));
        }

        private static void addCmd(IDictionary<string, string> commands, string cmd, string arg, int i, double d)
        {
            commands.Add(String.Format(CultureInfo.InvariantCulture, cmd, i).ToUpperInvariant(), String.Format(CultureInfo.InvariantCulture, arg, FormatDouble(d)));
        }

        private static void addCmd(IDictionary<string, string> commands, string cmd, string arg)
        {
            commands.Add(cmd.ToUpperInvariant(), arg);
        }

        private static void addCmd(IDictionary<string, string> commands, string cmd, string arg, int i, string s)
        {
            commands.Add(String.Format(CultureInfo.InvariantCulture, cmd, i).ToUpperInvariant(),String.Format(CultureInfo.InvariantCulture, arg, s));
        }

        private static string FormatDouble(double d)
        {
            // NaN and any value of 999999 or more become "inf". Anything else gets two decimals
            // with a period; for example 125.456 gives "125.46".
            if (Double.IsNaN(d) || d >= 999999)
                return "inf";
            else
                return d.ToString("f2", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Decides whether ZON COLOR may be sent. Without a known firmware version the answer is
        /// false. One device type always allows it, the others listed need a minimum firmware
        /// version, and any type not listed never does.
        /// </summary>
        private bool SupportsZoneColorParam()
        {
            if (_binaryMsgStream.FirmwareVersion == null) return false;
            switch (_binaryMsgStream.DeviceType)
            {
                case SCFDeviceType.Dolphin:
                    {
                        // Versions compare component by component, so 1.6.1180.0 passes and
                        // 1.6.1179.2262 does not.
                        return _binaryMsgStream.FirmwareVersion >= new Version(1, 6, 1179, 2263);
                    }
                case SCFDeviceType.Bufeo:
                case SCFDeviceType.Boto:
                    {
                        return _binaryMsgStream.FirmwareVersion >= new Version(1, 6, 222, 2665);
                    }
                case SCFDeviceType.Chum:
                    {
                        return true;
                    }
                default:
                    {
                        return false;
                    }
            }
        }

        /// <summary>
        /// Sends the commands and waits until the device has answered each of them; unanswered commands are sent again, up to <paramref name="retries"/> times.
        /// </summary>
        /// <param name="cmds"></param>
        private void SendCommands(IDictionary<string, string> cmds, int retries = MAX_PROFILE_CMD_RETRIES)
        {
            // Just in case the commands may be iterated twice, due to timeout, lets keep query
            // queue lock open but update cmds in queue
            lock (_profileCmdsLock)
            {
                // _profileCmds is the very dictionary passed in, and ProcessStringMessage trims it
                // as replies arrive. The copy made below is what gets iterated, so those removals
                // cannot disturb the loop; resetting the event inside the lock makes replies that
                // arrive during sending count.
                _profileCmds = cmds;

                // Create the wait handle now, just in case the post responses come before lock is released.
                _profileCmdsEvent.Reset();

                // Make copy of dictionary
                cmds = new Dictionary<string, string>(cmds);
            }

            // By default, we queue messages in the MSG stream to facilitate UI thread communication with the serial port
            // Here we make sure no messages are received on the UI thread on timeout
            if (_binaryMsgStream is SCFBinaryMsgStream)
                ((SCFBinaryMsgStream)_binaryMsgStream).QueueSentMessages = false;

            foreach (var cmd in cmds)
            {
                if (_binaryMsgStream.IsDisposed) return;
                // Each command goes out as "KEY value"; for example "ZON 0 OD 125.00".
                _stringMsgStream.Send(cmd.Key + " " + cmd.Value);
            }

            if (_binaryMsgStream is SCFBinaryMsgStream)
                ((SCFBinaryMsgStream)_binaryMsgStream).QueueSentMessages = true;

            // The wait is two milliseconds per still-pending command with a 750 ms floor; for
            // example 400 pending wait 800 ms and 100 wait 750 ms. Replies received during sending
            // have already lowered the count.
            double TimeOut = Math.Max(750, _profileCmds.Count * 2); // ms/command
            

            bool success = _profileCmdsEvent.WaitOne((int)TimeOut);
            lock (_profileCmdsLock)
            {
                if (!success)
                {
                    StringBuilder profileFailureLog = new StringBuilder();

                    profileFailureLog.AppendFormat("Failed to send {0} profile parameters:", _profileCmds.Count);

                    foreach (var kvp in _profileCmds)
                    {
                        profileFailureLog.Append("\r\n    " + kvp.Key + " " + kvp.Value);
                    }

                    Logger.Warn(profileFailureLog.ToString());
                }
                else
                {
                    // Success clears the pending set so later replies no longer touch it. On
                    // failure it keeps only the unanswered commands, which were just logged.
                    _profileCmds = null; // It is important to clear this here.
                }
            }
            
            if (!success && retries > 0) // Retry
            {
                // A retry resends only the commands still pending, with one retry fewer, so by
                // default a command is sent at most four times.
                SendCommands(_profileCmds, retries - 1);
            }
        }
        #endregion

        #endregion

        #region Parsing Methods

        /// <summary>
        /// Accepts "-NAN" in any case as NaN. Other text is read with NumberStyles.Any in invariant
        /// culture, and a failed parse gives 0.
        /// </summary>
        private static double ParseDouble(string value)
        {
            if (value.ToUpper() == "-NAN") return Double.NaN;

            double d;
            Double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out d);
            return d;
        }

        /// <summary>
        /// True only for the BoolOnOff name ON, ignoring case. Any other text, including null,
        /// gives false.
        /// </summary>
        private static bool ParseBoolOnOff(string value)
        {
            try
            {
                BoolOnOff boolOnOff = (BoolOnOff)Enum.Parse(typeof(BoolOnOff), value, true);
                return boolOnOff == BoolOnOff.ON;
            }
            catch
            {
                return false;
            }
        }

        private static InterfaceMessage ParseButtonPress(string[] responseParts)
        {

            // This is messy, but handling the prospective old way and the new way, also important to note
            // how this function is used in the main micro rx parser.
            if (responseParts.Length == 1)
            {
                // The single response part is hexadecimal. Bit 0x40000 is checked first and
                // reports autofocus with the low two bits; for example "40002" gives 2. Next, bits
                // 0x4, 0x8 or 0x10000 report capture (8), then bits 0x1, 0x2 or 0x20000 report
                // magnification (2).
                int buttonId = Convert.ToInt32(responseParts[0], 16);

                if ((buttonId & 262144) == 262144)
                {
                    // AutoFocus button.
                    return new InterfaceMessage("TestAutoFocusButtonPress", Convert.ToByte(buttonId & 3));
                }
                else if ((buttonId & 0x4) == 0x4 || (buttonId & 0x8) == 0x8 || (buttonId & 65536) == 65536)
                {
                    // Capture button.
                    return new InterfaceMessage("CaptureButtonPress", Convert.ToByte(8));
                }
                else if ((buttonId & 0x1) == 0x1 || (buttonId & 0x2) == 0x2 || (buttonId & 131072) == 131072)
                {
                    // Magnification button.
                    return new InterfaceMessage("MagButtonPress", Convert.ToByte(2));
                }
            }
            // Replies with a different number of response parts, or with none of the known bits,
            // produce nothing.
            return null;
        }

        private InterfaceMessage ParseEchoCommand(string response)
        {
            // ECH replies name a phase that has just finished. Load-complete echoes publish the
            // dictionaries built from earlier rows, test and import echoes hand out the current
            // package, and any other text becomes a plain Echo message.
            InterfaceMessage msg = null;

            switch (response)
            {
                case "CALIBRATIONS_LOAD_COMPLETE":
                    {
                        // Unnamed calibration slots are treated as inactive
                        foreach (StoredCalibration storedCalibration in _deviceCalibrations.Values)
                        {
                            // Slots named "(No Name)" or left empty are marked inactive before the
                            // set is published.
                            if (storedCalibration.Name == "(No Name)" || MiscUtils.IsNullOrEmpty(storedCalibration.Name))
                            {
                                storedCalibration.Active = false;
                            }
                        }

                        msg = new InterfaceMessage("EchoLoadCalibrationsComplete", _deviceCalibrations);
                        break;
                    }
                case "CALIBRATION_SAVE_COMPLETE":
                    {
                        msg = new InterfaceMessage("EchoSaveCalibrationComplete", true);
                        break;
                    }
                case "WAVLENGTH_SAVE_COMPLETE":
                    {
                        msg = new InterfaceMessage("EchoUpdateWavelengthComplete", true);
                        break;
                    }
                case "WAVLENGTH_LOAD_COMPLETE":
                    {
                        msg = new InterfaceMessage("StoredWavelengths", _deviceWavelengths);
                        break;
                    }
                case "PROFILE_MAP_LOAD_COMPLETE":
                    {
                        msg = new InterfaceMessage("EchoLoadProfileMapComplete", _deviceProfileMap);
                        break;
                    }
                case "CONNECTOR_MAP_LOAD_COMPLETE":
                    {
                        msg = new InterfaceMessage("EchoLoadConnectorMapComplete", _deviceConnectorMap);
                        break;
                    }
                case "CONNECTOR_TEST_LOAD_COMPLETE":
                    {
                        // With no open package, the connector-test echo produces nothing.
                        if (_curImportPackage != null)
                        {
                            PopulateImportPackageWithImages();
                            msg = new InterfaceMessage("EchoLoadConnectorTestComplete", _curImportPackage);
                            DisposeImportPackage();
                            return msg;
                        }
                        break;
                    }

                case "RUN_INSPECTION_COMPLETE":
                case "IMPORT_FILE_COMPLETE": // bi-die
                    {
                        if (_curImportPackage != null)
                        {
                            PopulateImportPackageWithImages();

                            // Both echoes attach images and close the open package the same way
                            // and differ only in header. With no package open they produce
                            // nothing.
                            msg = new InterfaceMessage(
                                response == "RUN_INSPECTION_COMPLETE" ? "EchoRunInspectionComplete" : "EchoLoadImportFileComplete",
                                _curImportPackage);
                            DisposeImportPackage();

                            return msg;
                        }
                        break;
                    }
                case "SYNC_DATETIME_COMPLETE":
                    {
                        // Reports the clock assembled so far from RTC text lines.
                        msg = new InterfaceMessage("EchoSyncDateTimeComplete", syncDateTime);
                        break;
                    }
                default:
                    msg = new InterfaceMessage("Echo", response);
                    break;
            }
            return msg;
        }

        private void InitImportPackage()
        {
            // Replaces any open package, so whatever it had collected is discarded.
            _curImportPackage = new ImportedImagePackage();
            _curImportImageArray = new List<VideoImage>();
            _curImportFeatureArray = new List<VideoImage>();
        }

        private void DisposeImportPackage()
        {
            // From now on, stills and feature maps are no longer collected until the next
            // InitImportPackage.
            _curImportPackage = null;
            _curImportImageArray = null;
            _curImportFeatureArray = null;
        }

        // At this point we should have received the inspection report and between
        // one and three images.  If we got all that and there isn't an error we throw away the extra data
        // (feature maps at this point) and assign the remaining images to equipment ids
        private void PopulateImportPackageWithImages()
        {
            // Nothing is assigned when no stills arrived.
            if (_curImportImageArray != null && _curImportImageArray.Count > 0)
            {
                // One still with no map becomes the single image; one still with one map is
                // treated as high magnification.
                if (_curImportImageArray.Count == 1 && _curImportFeatureArray.Count == 0)
                {
                    _curImportPackage.SingleImage = _curImportImageArray[0];
                }
                else if (_curImportImageArray.Count == 1 && _curImportFeatureArray.Count == 1)
                {
                    _curImportPackage.HighMagResult.Image = _curImportImageArray[0];
                    _curImportPackage.HighMagResult.FeatureMap = _curImportFeatureArray.First();
                }
                else if (_curImportImageArray.Count == 2)
                {
                    // More nanometres per pixel means lower magnification; for example 500 against
                    // 200 puts the first still in the low slot.
                    if (_curImportImageArray[0].NMPerPixel > _curImportImageArray[1].NMPerPixel)
                    {
                        _curImportPackage.LowMagResult.Image = _curImportImageArray[0];
                        _curImportPackage.HighMagResult.Image = _curImportImageArray[1];
                    }
                    else
                    {
                        _curImportPackage.LowMagResult.Image = _curImportImageArray[1];
                        _curImportPackage.HighMagResult.Image = _curImportImageArray[0];
                    }

                    if (_curImportFeatureArray != null)
                    {
                        // Each slot takes the first map whose NMPerPixel equals its image's, or
                        // null. Other combinations, such as three stills, leave the package
                        // unchanged.
                        _curImportPackage.LowMagResult.FeatureMap = _curImportFeatureArray.Where(e => e.NMPerPixel == _curImportPackage.LowMagImage.NMPerPixel).FirstOrDefault();
                        _curImportPackage.HighMagResult.FeatureMap = _curImportFeatureArray.Where(e => e.NMPerPixel == _curImportPackage.HighMagImage.NMPerPixel).FirstOrDefault();
                    }
                }

            }
        }

        private StoredCalibration ParseCalParams(string[] cmdParts, string response)
        {
            StoredCalibration cal = null;
            // Expects "CAL <index> <field>". The index is 0 if unparseable, and the slot is
            // created the first time it is used.
            if (cmdParts.Length >= 3)
            {
                int calIndex = MiscUtils.TryParseInt(cmdParts[1], 0);
                if (!_deviceCalibrations.ContainsKey(calIndex))
                {
                    _deviceCalibrations[calIndex] = new StoredCalibration();
                }
                cal = _deviceCalibrations[calIndex];
                cal.MemorySlot = calIndex;
                switch (cmdParts[2])
                {
                    case "ACTIVE":
                        cal.Active = (response == "ON");
                        break;

                    case "UMPERPIXEL":
                        cal.UMPP = MiscUtils.TryParseDouble(response, 0);
                        break;
                    case "LOWMAGEXPLIVE":
                        cal.LowMagExpLive = MiscUtils.TryParseDouble(response, 0);
                        break;
                    case "LOWMAGEXPSTILL":
                        cal.LowMagExpStill = MiscUtils.TryParseDouble(response, 0);
                        break;
                    case "HIGHMAGEXPLIVE":
                        cal.HighMagExpLive = MiscUtils.TryParseDouble(response, 0);
                        break;
                    case "HIGHMAGEXPSTILL":
                        cal.HighMagExpStill = MiscUtils.TryParseDouble(response, 0);
                        break;
                    case "NAME":
                        String calName = response;
                        // Names may arrive as "prefix|name", in which case only the part after the
                        // bar is kept, without quotes; for example "2|\"SM\"" gives SM. A name
                        // with no bar or more than one bar is kept whole, minus quotes.
                        String[] parts = calName.Split(new[] { '|' });
                        if (parts.Length == 2)
                            cal.Name = parts[1].Replace("\"", String.Empty);
                        else
                            cal.Name = calName.Replace("\"", String.Empty);
                        break;
                    case "SORTINDEX":
                        cal.SortIndex = MiscUtils.TryParseInt(response, 0);
                        break;
                    case "FIBERKINDS":
                    case "FIBERKIND": // misspelled. Bufeo includes this for backwards compatibility
                    case "SUPPORTEDFIBERS": // misspelled in official Bufeo firmware docs. Bufeo includes this for backwards compatibility
                        cal.SupportedFibers = MiscUtils.TryParseInt(response, 0);
                        break;
                    case "MINFOCUS":
                        cal.MinFocus = MiscUtils.TryParseDouble(response, 0);
                        break;
                    case "NOMINALFOCUS":
                        cal.NominalFocus = MiscUtils.TryParseDouble(response, 0);
                        break;
                    case "AUTOSIZECAL":
                        cal.DynamicMPP = ParseBoolOnOff(response);
                        break;
                    case "TIPAFOFFSET":
                        cal.AutoFocusOffset = MiscUtils.TryParseInt(response, 0);
                        break;
                }
            }
            // An unknown field still returns the slot, so its current values are echoed back
            // unchanged.
            return cal;
        }

        private static ParsedReadingValues ParseReading(string data)
        {
            ParsedReadingValues rv = null;
            // Null or empty data yields a ReadingValues message with a null payload.
            if (data != null && data.Length > 0)
            {
                rv = new ParsedReadingValues(data);
            }
            return rv;
        }

        private InterfaceMessage ParseOPMFunc(string[] cmdParts, string response)
        {
            // Only the second command token selects the result; a reply without it, or with an
            // unknown subcommand, produces nothing.
            if (cmdParts.Length < 2) return null;

            switch (cmdParts[1])
            {
                case "AUTOWAVE":
                    return new InterfaceMessage("IsAutoWavelength", ParseBoolOnOff(response));
                case "THRESHOLD":
                    return new InterfaceMessage("Threshold", MiscUtils.TryParseDouble(response, 0));
                case "WAVESEL":
                    int w = MiscUtils.TryParseInt(response, 0);
                    return new InterfaceMessage("Wavelength", w);
                case "NUMWAVELENGTHS":
                    return new InterfaceMessage("NumWavelengths", MiscUtils.TryParseInt(response, 0));
                case "SETREF":
                    return new InterfaceMessage("SetReference", MiscUtils.TryParseDouble(response, 0));
                case "ADDWAVE":
                    int newWavelength = MiscUtils.TryParseInt(response, 0);
                    // ADDWAVE adds an entry for the returned wavelength unless one exists, and
                    // reports failure only when the device returns -1.
                    if (!_deviceWavelengths.ContainsKey(newWavelength))
                    {
                        _deviceWavelengths.Add(newWavelength,new StoredWavelength(newWavelength));
                    }
                    return new InterfaceMessage("AddStoredWavelength", !(newWavelength == -1));
                case "DELWAVE":
                    int deletedWavelength = MiscUtils.TryParseInt(response, 0);
                    // DELWAVE removes the entry if present and, like ADDWAVE, reports failure only
                    // for -1.
                    if (_deviceWavelengths.ContainsKey(deletedWavelength))
                    {
                        _deviceWavelengths.Remove(deletedWavelength);
                    }
                    return new InterfaceMessage("DelStoredWavelength", !(deletedWavelength == -1));
                default:
                    return null;
            }
        }

        private void ParseOPMWave(string[] cmdParts, string response)
        {
            // Expects "OPMWAV <wavelength> <field>". The entry is created on first use and its
            // Wavelength set from the index; an unknown field leaves the entry otherwise
            // unchanged.
            if (cmdParts.Length >= 3)
            {
                int calIndex = MiscUtils.TryParseInt(cmdParts[1], 0);
                if (!_deviceWavelengths.ContainsKey(calIndex))
                {
                    _deviceWavelengths[calIndex] = new StoredWavelength();
                }
                StoredWavelength sc = _deviceWavelengths[calIndex];
                sc.Wavelength = calIndex;
                switch (cmdParts[2])
                {
                    case "ENABLE":
                        sc.IsEnabled = ParseBoolOnOff(response);
                        break;

                    case "REFERENCE":
                        sc.Reference = ParseDouble(response);
                        break;

                    case "LOW":
                        sc.LowLimit = ParseDouble(response);
                        break;

                    case "HIGH":
                        sc.HighLimit = ParseDouble(response);
                        break;

                    case "WARNING":
                        sc.WarningLimit = ParseDouble(response);
                        break;
                }
            }
        }

        private InterfaceMessage ParseConnectorCommands(string response)
        {
            // Token 1 is either the subcommand or a quoted name, and token 3 carries the status or
            // value. A GET status of "0" produces nothing.
            MatchCollection matches = Regex.Matches(response, MATCH_SPACES_WITH_EMBEDDED_QUOTES);
            string cmd = matches[1].Value.Trim();
            switch (cmd)
            {
                case "GET":
                    if (matches[3].Value != "0")
                    {
                        SmartFiberFile msg_Session = new SmartFiberFile();
                        msg_Session.Status = ParseFileStatus(matches[3].Value, false);
                        return new InterfaceMessage("ConnectorGet", msg_Session);
                    }
                    break;
                case "SAVEUPL":
                    {
                        StoreFileStatus result = new StoreFileStatus();

                        // Commas are stripped from the status before it is mapped. A handle is
                        // read only on success, with at least seven tokens and token 4 equal to
                        // HANDLE, and is taken from token 6.
                        result.Status = ParseFileStatus(matches[3].Value.Replace(",", String.Empty), true);

                        if (result.Status == SmartFiberFileStatus.Success)
                            if (matches.Count >= 7 &&
                                matches[4].Value.Trim() == "HANDLE") result.Handle = matches[6].Value.Trim();

                        return new InterfaceMessage("ConnectorPut", result);

                    }
                case "DEL":
                    SmartFiberFileStatus status = ParseFileStatus(matches[3].Value, false);
                    return new InterfaceMessage("ConnectorDelete", status);
                case "COUNT":
                    // COUNT needs an integer in token 3; int.Parse throws otherwise.
                    return new InterfaceMessage("ConnectorCount", int.Parse(matches[3].Value, CultureInfo.InvariantCulture));
                case "APPLY":
                    return new InterfaceMessage("ConnectorHandle", matches[3].Value.Trim());
                default:
                    // Any other token 1 is a map row: the name, unquoted and trimmed, becomes the
                    // key and token 3 as received becomes the value. A repeated name overwrites
                    // the earlier value.
                    _deviceConnectorMap[matches[1].Value.Replace("\"", String.Empty).Trim()] = matches[3].Value;
                    break;
            }

            return null;
        }

        private InterfaceMessage ParseProfleCommands(string response)
        {
            // Same token rules as ParseConnectorCommands, feeding the profile headers and
            // _deviceProfileMap.
            MatchCollection matches = Regex.Matches(response, MATCH_SPACES_WITH_EMBEDDED_QUOTES);
            string cmd = matches[1].Value.Trim();
            switch (cmd)
            {
                case "GET":
                    if (matches[3].Value != "0")
                    {
                        SmartFiberFile msg_Session = new SmartFiberFile();
                        msg_Session.Status = ParseFileStatus(matches[3].Value, false);
                        return new InterfaceMessage("ProfileGet", msg_Session);
                    }
                    break;
                case "SAVEUPL":
                    {
                        StoreFileStatus result = new StoreFileStatus();

                        result.Status = ParseFileStatus(matches[3].Value.Replace(",", String.Empty), true);

                        if (result.Status == SmartFiberFileStatus.Success)
                            if (matches.Count >= 7 &&
                                matches[4].Value.Trim() == "HANDLE") result.Handle = matches[6].Value.Trim();

                        return new InterfaceMessage("ProfilePut", result);
                        
                    }
                case "DEL":
                    SmartFiberFileStatus status = ParseFileStatus(matches[3].Value, false);
                    return new InterfaceMessage("ProfileDelete", status);
                case "COUNT":
                    return new InterfaceMessage("ProfileCount", int.Parse(matches[3].Value, CultureInfo.InvariantCulture));
                case "APPLY":
                    return new InterfaceMessage("AppliedProfile", matches[3].Value.Trim());
                default:
                    _deviceProfileMap[matches[1].Value.Replace("\"", String.Empty).Trim()] = matches[3].Value;
                    break;
            }

            return null;
        }

        private SmartFiberFileStatus ParseFileStatus(string result, Boolean isStoreProfile)
        {
            // "-1" is an internal error. "-2" is an invalid profile when storing and
            // file-not-found otherwise. Every other value, including non-numeric text, counts as
            // success.
            switch (result)
            {
                case "-1": return SmartFiberFileStatus.InternalError;
                case "-2": if (isStoreProfile) return SmartFiberFileStatus.InvalidProfile; else return SmartFiberFileStatus.FileNotFound;
                case "1":
                default: return SmartFiberFileStatus.Success;
            }
        }

        private InterfaceMessage ParseImageStoreCommands(string[] cmdParts, string response)
        {
            // The subcommand is the second command token; without one, the reply produces nothing.
            if (cmdParts.Length < 2)
            {
                return null;
            }

            switch (cmdParts[1])
            {
                case "COUNT":
                    if (response == null) break;
                    // COUNT is "total,unread"; for example "12, 3" gives 12 and 3. Any other
                    // number of parts produces nothing.
                    string[] responses = response.Split(',');
                    if (responses.Length != 2) break;
                    int total = int.Parse(responses[0].Trim(), CultureInfo.InvariantCulture);
                    int unread = int.Parse(responses[1].Trim(), CultureInfo.InvariantCulture);
                    return new InterfaceMessage("ImportCount", new ImageStoreInfo(total, unread));
                case "DIR":
                    // Only a DIR reply of "0" is reported here, as an internal error; the listing
                    // itself arrives as a binary file.
                    if (response == "0")
                    {
                        SmartFiberFile status2 = new SmartFiberFile();
                        status2.Status = SmartFiberFileStatus.InternalError;
                        return new InterfaceMessage("ImportDirectory", status2);
                    }
                    break;

                case "GET":
                    // A failed GET only marks the open package, and the error surfaces when that
                    // package is handed out.
                    if (response == "0")
                    {
                        if (_curImportPackage != null)
                        {
                            _curImportPackage.ImportStatus = SmartFiberFileStatus.InternalError;
                        }
                    }
                    break;

                case "DEL":
                    // DEL fails only when the reply is "0".
                    if (response == "0")
                    {
                        return new InterfaceMessage("ImportDelete", SmartFiberFileStatus.InternalError);
                    }
                    else
                    {
                        return new InterfaceMessage("ImportDelete", SmartFiberFileStatus.Success);
                    }
                case "LOCK":
                    // LOCK and UNLOCK succeed only when the reply is "1".
                    return new InterfaceMessage("ImportLock", response == "1");

                case "UNLOCK":
                    return new InterfaceMessage("ImportUnlock", response == "1");
            }

            return null;
        }

        #endregion

        #region Reading Parsing

        /// <summary>
        /// Reading parsed from an OPMREAD payload of pipe-separated fields; ReadingType is always
        /// Abs.
        /// </summary>
        class ParsedReadingValues : IReadingValues
        {
            public ParsedReadingValues(string data)
            {
                string[] m = data.Split('|');
                int i = 0;
                // At least six fields are needed: reading, frequency, resistor value, wavelength,
                // a skipped field, and auto-wavelength ON/OFF. For example
                // "-12.5|270|1000|1310|0|ON" gives -12.5, 270, 1000, 1310 and auto on. With fewer
                // fields, these values keep their defaults.
                if (m.Length >= 6)
                {
                    Reading = ParseDouble(m[i++]);
                    Frequency = ParseInt(m[i++]);
                    ResistorValue = ParseDouble(m[i++]);
                    Wavelength = ParseInt(m[i++]);
                    // The fifth field is skipped, and the threshold flag is always false.
                    IsThresholdExceeded = false;
                    i++;
                    IsAutoWavelength = ParseBoolOnOff(m[i++]);
                }

                ReadingType = ReadingValueType.Abs;
                AuxInfo = new PropertyBag();
                // A seventh field, when present, goes through ParseDouble and is stored in AuxInfo
                // under "Reference".
                if (m.Length >= 7)
                {
                    AuxInfo.Set("Reference", ParseDouble(m[6]));
                }
            }

            private int ParseInt(string Value)
            {
                // Integers are read with NumberStyles.Any in invariant culture, and a failed parse
                // gives 0.
                int ret = 0;
                int.TryParse(Value, NumberStyles.Any, CultureInfo.InvariantCulture, out ret);
                return ret;
            }

            #region IReadingValues Members

            public int Frequency
            {
                get;
                private set;
            }

            public bool IsAutoWavelength
            {
                get;
                private set;
            }

            public bool IsRefMode
            {
                get;
                private set;
            }

            public bool IsWattsMode
            {
                get;
                private set;
            }

            public bool IsThresholdExceeded
            {
                get;
                private set;
            }

            public double Reading
            {
                get;
                private set;
            }

            public ReadingValueType ReadingType
            {
                get;
                private set;
            }

            public double ResistorValue
            {
                get;
                private set;
            }

            public double Temperature
            {
                get;
                private set;
            }

            public int Wavelength
            {
                get;
                private set;
            }

            public IPropertyBag AuxInfo
            {
                get;
                private set;
            }

            #endregion
        }
        #endregion
    }

   
}
