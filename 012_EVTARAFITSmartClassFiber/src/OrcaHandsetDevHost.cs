/*
 * Exposes a handset device to the rest of the program by wrapping named device properties,
 * functions, commands and one event, each registered with the base host so that replies from the
 * device interface reach it. Most public members follow one pattern: return the cached value when
 * the member is already initialized, otherwise send a request and wait up to a timeout, reporting
 * success through a bool or an out value. The model string the device reports is mapped once to a
 * device type, which then selects firmware resources, the date sync method and which app state
 * members apply. Firmware, language and config uploads, image imports and import deletes set
 * shared flags that the lost-heartbeat handler reads, so the link is not dropped while a long
 * transfer runs.
 */
using System.Globalization;
using System.Linq;
using EVTARA.FIT.Communication;
using System;
using System.Collections.Generic;
using EVTARA.FIT.DotNetCommons;
using System.Text.RegularExpressions;
using EVTARA.FIT.Devices;


namespace EVTARA.FIT.SmartClassFiber
{
/// <summary>
/// The protected constructor does all setup: it creates and registers every member, connects, and
/// queries the device before returning.
/// </summary>
public class OrcaHandsetDevHost : SCFDeviceHostBase, IDiscoverable
{
	/// <summary>
	/// Default wait for simple property reads and writes; most getters and setters below use it.
	/// </summary>
	private const int DEFAULT_ORCA_TIMEOUT = 500;
	private const int DEFAULT_ORCA_GETMODEL_TIMEOUT = 2500;
	/// <summary>
	/// Used for the image store count, the group and directory reads, and as the base of the import
	/// wait, which ImportImage multiplies by ten on one connection type.
	/// </summary>
	private const int DEFAULT_IMPORT_TIMEOUT = 20000;
	/// <summary>
	/// Wait that SaveSupportFile applies after a payload upload, so it bounds every fonts, strings,
	/// bitmaps, boot file and config save.
	/// </summary>
	private const int FILE_UPLOAD_TIMEOUT = 300000;
	/// <summary>
	/// Used for both locking and unlocking the image store.
	/// </summary>
	private const int DEFAULT_UNLOCK_TIMEOUT = 1000;
	private const int IMPORT_PACKAGE_TIMEOUT = 20000;
	/// <summary>
	/// Used for deleting imports and for the WiFi update, and returned by GetTimeoutOffset while
	/// the paired microscope host runs a test.
	/// </summary>
	private const int IMPORT_DELETE_TIMEOUT = 60000;
	/// <summary>
	/// Base wait for the profile map, get, put and delete calls; GetTimeoutOffset is added to it
	/// each time.
	/// </summary>
	private const int PROFILE_LOAD_TIMEOUT = 5000;
	
	protected DeviceProperty<USBAppState> _usbAppState;
	protected DeviceProperty<AppState> _appState;
	protected DeviceProperty<DateTime> _DateTime;
	protected DeviceProperty<OPMType> _OPMType;

	protected ReadOnlyDeviceProperty<String> _Label;
	protected DeviceProperty<System.Globalization.CultureInfo> _Language;
	protected DeviceFunction<bool, string> _CreateDirectory;
	protected DeviceFunction<bool, string> _DeleteFileDir;
	protected DeviceProperty<bool> _UpdateInProgress;
	protected DeviceFunction<List<string>,string> _DirectoryListing;
	protected DeviceFunction<int> _updateWifi;
	protected DeviceCommand _requestStatus;
	
	
	/// <summary>
	/// Holds the last profile map that LoadProfileMap fetched successfully; a failed load leaves
	/// the earlier map in place.
	/// </summary>
	public Dictionary<string, string> DeviceProfileMap {get; private set;}
	
	protected DeviceFunction<Dictionary<string, string>, string> _EchoLoadProfileMapComplete;
	protected DeviceFunction<ImportedImagePackage, string> _EchoLoadImportFileComplete;

	protected DeviceFunction<DateTime,string> _EchoSyncDateTimeComplete;
	
	protected DeviceFunction<TinyInfo, string> _TinyCommand;
	
	protected DeviceFunction<bool, string> _SaveUpload;
	protected DeviceFunction<bool, string> _SaveBitmaps;
	protected DeviceFunction<bool, string> _SaveFonts;
	protected DeviceFunction<bool, string> _SaveStrings;
	protected DeviceFunction<bool, string> _SaveBootBin;
	/// <summary>
	/// Read only from its cached value by NeedsUpdate, so it stays false until the device has
	/// pushed it.
	/// </summary>
	private ReadOnlyDeviceProperty<bool> _needsUpdate;
	private ReadOnlyDeviceProperty<bool> _needsWifiUpdate;
	private DeviceFunction<bool> _CreateLanguageDir;
	private DeviceFunction<bool> _CreateLanguageDirGerman;
	private DeviceFunction<bool> _CreateLanguageDirEnglish;
	private DeviceFunction<bool> _CreateLanguageDirSpanish;
	private DeviceFunction<bool> _CreateLanguageDirFrench;
	private DeviceFunction<bool> _CreateLanguageDirItalian;
	private DeviceFunction<bool> _CreateLanguageDirPortuguese;
	protected DeviceCommand _ProfilesMap;
	protected DeviceFunction<SmartFiberFile, string> _ProfileGet;
	protected DeviceFunction<SmartFiberFileStatus, string> _ProfileDelete;
	protected DeviceFunction<StoreFileStatus, string> _ProfilePut;
	protected ReadOnlyDeviceProperty<int> _ProfileCount;
	protected ReadOnlyDeviceProperty<ImageStoreInfo> _ImportCount;
	protected DeviceFunction<SmartFiberFile> _ImportDirectory;
	protected DeviceFunction<ImportedImagePackage, string> _ImportGet;
	protected DeviceFunction<SmartFiberFileStatus, string> _ImportDelete;
	protected DeviceFunction<SmartFiberFile> _ImportGroupDirectory;
	protected DeviceFunction<bool> _ImportLock;
	protected DeviceFunction<bool> _ImportUnlock;

	/// <summary>
	/// Also returned by GetTimeoutOffset as the extra wait when the microscope host is focusing,
	/// saving or busy.
	/// </summary>
	private const int LoadDataTimeout = 10000;
	private const int DeleteDataTimeout = 5000;
	private DeviceFunction<StoredOPMData, string> _LoadOPMData;
	private DeviceFunction<bool, string> _DeleteOPMData;
	/// <summary>
	/// DateTime.MinValue marks "not parsed yet"; ManufacturingDate fills it from the label and
	/// tries again on every later read until parsing succeeds.
	/// </summary>
	private DateTime _ManufacturingDate;
	private ReadOnlyDeviceProperty<DateTime> _OPMCalExpDate;
	
	/// <summary>
	/// Stays NONE until the DeviceType getter resolves the model; members that test this field
	/// directly instead of the property see NONE until then.
	/// </summary>
	private OrcaDeviceType _deviceType;
	/// <summary>
	/// Read only by DeviceType, which narrows a combined model to a simpler type when this or
	/// _ignorePCM is set.
	/// </summary>
	private bool _ignoreOPM;
	private bool _ignorePCM;
	private DeviceFunction<SmartFiberFile, string> _fileGetCmd;
	private DeviceEvent _saveFinishedEvent;
	
	private ReadOnlyDeviceProperty<int?> _batteryLevelPercent;
	private ReadOnlyDeviceProperty<double?> _batteryLevelVolts;
	private ReadOnlyDeviceProperty<BatteryChargeState?> _batteryChargeState;
	private ReadOnlyDeviceProperty<BatteryHealth?> _batteryHealth;
	private DeviceProperty<AutoOffTime?> _autoOffOnBatteryProp;
	private DeviceProperty<AutoOffTime?> _autoOffOnPowerProp;
	private DeviceProperty<AutoOffTime?> _screensaverOnBatteryProp;
	private DeviceProperty<AutoOffTime?> _screensaverOnPowerProp;
	private ReadOnlyDeviceProperty<bool> _isOPMConnected;
	/// <summary>
	/// Set only after UpdateFirmwarePart2 succeeds; from then on NeedsUpdate reports false for the
	/// life of this host, whatever the device says.
	/// </summary>
	private bool _firmwareUpdatePerformed;
	/// <summary>
	/// While true, the lost-heartbeat handler cancels every lapse without counting it.
	/// </summary>
	private bool _isUpdatingFirmware;
	/// <summary>
	/// True during an import or import delete; lets the lost-heartbeat handler cancel the first
	/// four lapses.
	/// </summary>
	private bool _isImporting;
	
	/// <summary>
	/// While true, every lost-heartbeat event is cancelled; ImportDelete sets and clears it, and
	/// outside callers may set it too.
	/// </summary>
	public bool HostBusy { get; set; }
	/// <summary>
	/// Counts lost-heartbeat events since the last regained heartbeat or the last import start or
	/// end.
	/// </summary>
	private int _lostHeartbeatCount;
	
	/// <summary>
	/// Forwards to the protected constructor so either interface kind can be passed in.
	/// </summary>
	public OrcaHandsetDevHost(SCFDeviceInterfaceBase2 deviceInterface) : this((IDeviceInterface) deviceInterface)
	{
	}

	public OrcaHandsetDevHost(SCFDeviceInterfaceBase deviceInterface) : this((IDeviceInterface) deviceInterface)
	{
	}

	/// <summary>
	/// Order matters here: members are created and registered before Connect, and the serial
	/// number, unlock, video and status steps after it need the live link.
	/// </summary>
	protected OrcaHandsetDevHost(IDeviceInterface deviceInterface) : base(deviceInterface)
	{
		_Label = new ReadOnlyDeviceProperty<string>("Label", "Label", _deviceInterface, _abortAllWaitingHandle);
		_DirectoryListing = new DeviceFunction<List<string>, string>("DirectoryListing", _deviceInterface);
        _Language = new DeviceProperty<System.Globalization.CultureInfo>("Language", "Language", _deviceInterface, _abortAllWaitingHandle);
		_DateTime = new DeviceProperty<DateTime>("DateTime", "DateTime", _deviceInterface, _abortAllWaitingHandle);
		_needsUpdate = new ReadOnlyDeviceProperty<bool>("NeedsUpdate","NeedsUpdate", _deviceInterface,_abortAllWaitingHandle);
		_needsWifiUpdate = new ReadOnlyDeviceProperty<bool>("NeedsWifiUpdate","NeedsWifiUpdate", _deviceInterface,_abortAllWaitingHandle);
		_CreateDirectory = new DeviceFunction<bool, string>("CreateDirectory", _deviceInterface, _abortAllWaitingHandle);
        _DeleteFileDir = new DeviceFunction<bool, string>("DeleteFileDir", _deviceInterface, _abortAllWaitingHandle);
        _UpdateInProgress = new DeviceProperty<bool>("UpdateInProgress", "UpdateInProgress", _deviceInterface, _abortAllWaitingHandle);
		_updateWifi = new DeviceFunction<int>("UpdateWifi", _deviceInterface, _abortAllWaitingHandle);
		_requestStatus = new DeviceCommand("Status", _deviceInterface);

        RegisterMember(_updateWifi);
		RegisterMember(_DirectoryListing);
		RegisterMember(_UpdateInProgress);
        RegisterMember(_DeleteFileDir);
        RegisterMember(_CreateDirectory);
        RegisterMember(_needsUpdate);
        RegisterMember(_needsWifiUpdate);
		RegisterMember(_DateTime);
		RegisterMember(_Label);
	    RegisterMember(_Language);
        
		_ManufacturingDate = DateTime.MinValue;
		// Created without the abort handle, as are the directory listing, the status command, the
		// date sync echo, the stored OPM data functions and the file get command.
		_OPMCalExpDate = new ReadOnlyDeviceProperty<DateTime>("OPMCalExpDate", "OPMCalExpDate", _deviceInterface);
		RegisterMember(_OPMCalExpDate);
		_TinyCommand = new DeviceFunction<TinyInfo, String>("TinyCommand", _deviceInterface, _abortAllWaitingHandle);
		RegisterMember(_TinyCommand);

	    _usbAppState = new DeviceProperty<USBAppState>("USBAppState", "USBAppState", deviceInterface, _abortAllWaitingHandle);
        RegisterMember(_usbAppState);
	    _appState = new DeviceProperty<AppState>("AppState", "AppState", deviceInterface, _abortAllWaitingHandle);
        RegisterMember(_appState);
        _OPMType = new DeviceProperty<OPMType>("OPMType", "OPMType", deviceInterface, _abortAllWaitingHandle);
        RegisterMember(_OPMType);

	    


		//Profiles	    
	    _ProfilesMap = new DeviceCommand("ProfilesMap", _deviceInterface, _abortAllWaitingHandle);
	    _EchoLoadProfileMapComplete = new DeviceFunction<Dictionary<string, string>, string>("EchoLoadProfileMapComplete", _deviceInterface, _abortAllWaitingHandle);
	    _ProfileGet = new DeviceFunction<SmartFiberFile, string>("ProfileGet", _deviceInterface, _abortAllWaitingHandle);
	    _ProfilePut = new DeviceFunction<StoreFileStatus, string>("ProfilePut", _deviceInterface, _abortAllWaitingHandle);
	    _ProfileDelete = new DeviceFunction<SmartFiberFileStatus, string>("ProfileDelete", _deviceInterface, _abortAllWaitingHandle);

	    _ProfileCount = new ReadOnlyDeviceProperty<int>("ProfileCount", "ProfileCount", _deviceInterface, _abortAllWaitingHandle);

	    RegisterMember(_ProfileCount);
	    RegisterMember(_ProfileDelete);
	    RegisterMember(_ProfilePut);
	    RegisterMember(_ProfileGet);
	    RegisterMember(_EchoLoadProfileMapComplete);
		
		
		
		
		//Imports
		
        _ImportCount = new ReadOnlyDeviceProperty<ImageStoreInfo>("ImportCount", "ImportCount", _deviceInterface, _abortAllWaitingHandle);
        _ImportDirectory = new DeviceFunction<SmartFiberFile>("ImportDirectory", _deviceInterface, _abortAllWaitingHandle);
        _ImportGet = new DeviceFunction<ImportedImagePackage, string>("ImportGet", _deviceInterface, _abortAllWaitingHandle);
        _ImportDelete = new DeviceFunction<SmartFiberFileStatus, string>("ImportDelete", _deviceInterface, _abortAllWaitingHandle);
        _ImportGroupDirectory = new DeviceFunction<SmartFiberFile>("ImportGroupDirectory", _deviceInterface, _abortAllWaitingHandle);
        _ImportLock = new DeviceFunction<bool>("ImportLock", _deviceInterface, _abortAllWaitingHandle);
        _ImportUnlock = new DeviceFunction<bool>("ImportUnlock", _deviceInterface, _abortAllWaitingHandle);

        _EchoLoadImportFileComplete = new DeviceFunction<ImportedImagePackage, string>("EchoLoadImportFileComplete", _deviceInterface, _abortAllWaitingHandle);
		_EchoSyncDateTimeComplete = new DeviceFunction<DateTime, string>("EchoSyncDateTimeComplete", _deviceInterface);

		RegisterMember(_EchoSyncDateTimeComplete);
        RegisterMember(_EchoLoadImportFileComplete);
        RegisterMember(_ImportDirectory);
        RegisterMember(_ImportGet);
        RegisterMember(_ImportDelete);
        RegisterMember(_ImportCount);
        RegisterMember(_ImportGroupDirectory);
        RegisterMember(_ImportLock);
        RegisterMember(_ImportUnlock);
					

		//.Push
		
        _SaveUpload = new DeviceFunction<bool, string>("SaveUpload", _deviceInterface, _abortAllWaitingHandle);
        _SaveBitmaps = new DeviceFunction<bool, string>("SaveBitmaps", _deviceInterface, _abortAllWaitingHandle);
        _SaveFonts = new DeviceFunction<bool, string>("SaveFonts", _deviceInterface, _abortAllWaitingHandle);
        _SaveStrings = new DeviceFunction<bool, string>("SaveStrings", _deviceInterface, _abortAllWaitingHandle);
        _SaveBootBin = new DeviceFunction<bool, string>("SaveBootBin", _deviceInterface, _abortAllWaitingHandle);

        RegisterMember(_SaveBootBin);
        RegisterMember(_SaveStrings);
        RegisterMember(_SaveBitmaps);
        RegisterMember(_SaveFonts);
        RegisterMember(_SaveUpload);

        _LoadOPMData = new DeviceFunction<StoredOPMData, string>("LoadOPMData", _deviceInterface);
        _DeleteOPMData = new DeviceFunction<bool, string>("DeleteOPMData", _deviceInterface);

        RegisterMember(_DeleteOPMData);
        RegisterMember(_LoadOPMData);
		

		_fileGetCmd = new DeviceFunction<SmartFiberFile, string>("FileGet", _deviceInterface);

		RegisterMember(_fileGetCmd);

        // The device's SaveFinished message is relayed to the public ImageSaveFinished event
        // through saveFinishedEvent_MessageReceived.
        _saveFinishedEvent = new DeviceEvent("SaveFinished");
        _saveFinishedEvent.MessageReceived += saveFinishedEvent_MessageReceived;
        RegisterMember(_saveFinishedEvent);
	


		_batteryLevelPercent = new ReadOnlyDeviceProperty<int?>("BatteryLevelPercent", "BatteryLevel", _deviceInterface, _abortAllWaitingHandle);
		_batteryLevelVolts = new ReadOnlyDeviceProperty<double?>("BatteryLevelVolts", "BatteryLevelVolts", _deviceInterface, _abortAllWaitingHandle);
		_batteryChargeState = new ReadOnlyDeviceProperty<BatteryChargeState?>("BatteryChargeState", "BatteryChargeState", _deviceInterface, _abortAllWaitingHandle); 
		_batteryHealth = new ReadOnlyDeviceProperty<BatteryHealth?>("BatteryHealtH", "BatteryHealth", _deviceInterface, _abortAllWaitingHandle);
		_autoOffOnBatteryProp = new DeviceProperty<AutoOffTime?>("AutoOffOnBattery", "AutoOff_OnBattery", _deviceInterface, _abortAllWaitingHandle);
		_autoOffOnPowerProp = new DeviceProperty<AutoOffTime?>("AutoOffOnPower", "AutoOff_OnPower", _deviceInterface, _abortAllWaitingHandle);
		_screensaverOnBatteryProp = new DeviceProperty<AutoOffTime?>("ScreensaverOnBattery", "Screensaver_OnBattery", _deviceInterface, _abortAllWaitingHandle);
		_screensaverOnPowerProp = new DeviceProperty<AutoOffTime?>("ScreensaverOnPower", "Screensaver_OnPower", _deviceInterface, _abortAllWaitingHandle);
		_isOPMConnected = new ReadOnlyDeviceProperty<bool>("IsOPMConnected", "IsOPMConnected", _deviceInterface, _abortAllWaitingHandle);
		
		RegisterMember(_batteryLevelPercent);
		RegisterMember(_batteryLevelVolts);
		RegisterMember(_batteryChargeState);
		RegisterMember(_batteryHealth);
		RegisterMember(_autoOffOnBatteryProp);
		RegisterMember(_autoOffOnPowerProp);
		RegisterMember(_screensaverOnBatteryProp);
		RegisterMember(_screensaverOnPowerProp);
		RegisterMember(_isOPMConnected);
				
		// Connect runs only after every member is registered, so each reply type already has a
		// receiver.
		Connect();
		
		String deviceSerialNumber;

		// The serial number is copied to the interface only for the SCFDeviceInterfaceBase kind,
		// and only if the device answers within 2000.
		if(deviceInterface is SCFDeviceInterfaceBase && _SerialNumber.GetValue(2000, out deviceSerialNumber))
	    {
			((SCFDeviceInterfaceBase) deviceInterface).SerialNumber = deviceSerialNumber;
	    }

		
		TryUnlock();		

		// Video frame processing is switched off for both interface kinds.
		if (deviceInterface is SCFDeviceInterfaceBase)
		{
			((SCFDeviceInterfaceBase) deviceInterface).ProcessVideoFrames = false;
			
		}
		else if (deviceInterface is SCFDeviceInterfaceBase2)
		{
			((SCFDeviceInterfaceBase2) deviceInterface).ProcessVideoFrames = false;
		}

		SCFDeviceInterfaceBase devInt = deviceInterface as SCFDeviceInterfaceBase;
		
		// Heartbeat handlers are attached only for SCFDeviceInterfaceBase, so with a
		// SCFDeviceInterfaceBase2 none of the firmware, import or busy suppression below takes
		// effect.
		if(devInt != null)
		{
			devInt.LostHeartbeat += scfDevInterface_LostHeartbeat;
			devInt.RegainedHeartbeat += scfDevInterface_RegainedHeartbeat;
		}
		
		// Reading DeviceType here resolves and caches _deviceType when the model is already known,
		// so the video command choice below and members that read _deviceType directly see the
		// real type.
		if(_Model.ValueInitialized)
		{
			var devType = DeviceType;
		}

		// FiberChek and Sidewinder get the message filter command; every other type, including one
		// still NONE, gets "VID OFF".
		if(_deviceType == OrcaDeviceType.FiberChek 
			 || _deviceType == OrcaDeviceType.Sidewinder)
			SendCommand("MsgFilter V UW Off");
		else
		SendCommand("VID OFF");

		// Ends by requesting status and then waiting briefly for the STATUS echo; neither result
		// is checked.
		_requestStatus.Execute();
		_echoCommand.Execute("STATUS", DEFAULT_ORCA_TIMEOUT);

	}

	/// <summary>
	/// Decides whether a heartbeat lapse is ignored by setting Cancel. During a firmware update
	/// every lapse is cancelled and not counted. During an import the check happens before the
	/// count grows, so lapses seen with counts 0, 1, 2 and 3 are cancelled and the fifth, seeing 4,
	/// is not, unless HostBusy is set, which cancels regardless of the count.
	/// </summary>
	private void scfDevInterface_LostHeartbeat(object sender, System.ComponentModel.CancelEventArgs e)
	{
		if (_isUpdatingFirmware)
		{
			e.Cancel = true;
			return;
		}
		if ((_isImporting && _lostHeartbeatCount < 4) || HostBusy)
		{
			e.Cancel = true;
		}
		// Counted even when nothing is importing, so the count keeps growing until a regained
		// heartbeat or an import resets it.
		_lostHeartbeatCount++;
	}
	
	/// <summary>
	/// A regained heartbeat resets the count, so a later import again gets four tolerated lapses.
	/// </summary>
	private void scfDevInterface_RegainedHeartbeat(object sender, EventArgs e)
	{
		_lostHeartbeatCount = 0;
	}

	/// <summary>
	/// Sends "GET" and waits up to LoadDataTimeout; on timeout or a null reply it returns a new
	/// empty StoredOPMData, so callers never receive null.
	/// </summary>
	public StoredOPMData LoadOPMData()
	{
		StoredOPMData val;
		_LoadOPMData.ExecuteAndWait(LoadDataTimeout, out val, "GET");

        if (val == null)
        {
            val = new StoredOPMData();
        }

	    return val;
	}

	/// <summary>
	/// Derives the date from the device label: the first character is a month letter, the next two
	/// the day, the next two the year after 2000.
	/// </summary>
	public DateTime ManufacturingDate
	{
		get
		{
			// A failed parse leaves MinValue, so the label is read and parsed again on the next
			// access.
			if (_ManufacturingDate == DateTime.MinValue)
			{
				string label;

				// Uses the cached label when present; otherwise asks the device, and a failed read
				// can leave label null, which skips parsing.
				if (!_Label.ValueInitialized)
				{
					_Label.GetValue(DEFAULT_ORCA_TIMEOUT, out label);
				}
				else
				{
					label = _Label.Value;
				}

				if (label != null)
				{
					try
					{
					    // Example: label "C1520..." gives year 2000 + 20 = 2020, month 'C' (67) -
					    // 65 + 1 = 3 and day 15, so March 15, 2020. A label shorter than five
					    // characters, or a letter or day that makes no valid date, throws; the
					    // exception is logged and the date stays MinValue.
					    _ManufacturingDate = new DateTime(2000 + label.Substring(3, 2).TryParseInt(), //year
								 label.Substring(0, 1).ToCharArray()[0] - 65 + 1,//month 
							     label.Substring(1, 2).TryParseInt(1)); //day
					}
					catch(Exception e)
					{
					    Logger.Error(e.Message);
					}
				}
			}

            return _ManufacturingDate;
		}
	}
    
	/// <summary>
	/// Returns the cached calibration expiry date when present; otherwise queries the device and
	/// returns whatever value the read produced, without checking whether it succeeded.
	/// </summary>
	public DateTime OPMCalExpDate
	{
		get
		{
			if (!_OPMCalExpDate.ValueInitialized)
			{
				DateTime val;
				_OPMCalExpDate.GetValue(DEFAULT_ORCA_TIMEOUT, out val);

                return val;
			}
            else
			{
                return _OPMCalExpDate.Value;
			}
		}
	}

	/// <summary>
	/// Sends "DEL" and returns the device's answer; the success flag of the wait itself is not
	/// checked.
	/// </summary>
	public bool DeleteOPMData()
	{
		var val = false;
		_DeleteOPMData.ExecuteAndWait(DeleteDataTimeout, out val, "DEL");

        return val;
	}

	/// <summary>
	/// UpdateFirmwarePart2 sets this true at its start and clears it only when the whole update
	/// succeeds.
	/// </summary>
	public bool UpdateInProgress
	{
		get
		{
			if (_UpdateInProgress.ValueInitialized)
			{
				return _UpdateInProgress.Value;
			}
			else
			{
				bool val;
                _UpdateInProgress.GetValue(DEFAULT_ORCA_TIMEOUT, out val);

                return val;
			}
		}
		// Writes to the device; the result of the write is discarded.
		set
		{
            _UpdateInProgress.SetValue(DEFAULT_ORCA_TIMEOUT, value);
		}
	}

	/// <summary>
	/// Resolves the type lazily in two steps: map the first word of the model string to a type,
	/// then narrow combined types by the ignore flags. The result is cached, so the whole block
	/// runs only while the field is NONE.
	/// </summary>
	public OrcaDeviceType DeviceType
	{
		get
		{
			if (_deviceType == OrcaDeviceType.NONE)
			{
				string orcaModel = null;
				if (GetModel(out orcaModel))
				{
					if(orcaModel != null)
						orcaModel = orcaModel.Split(new char[]{' '}, StringSplitOptions.RemoveEmptyEntries).First().Trim();

					// Several models accept two spellings. A model that matches no case, or a
					// failed GetModel, leaves NONE, so the next read asks the device again.
					switch (orcaModel)
					{
						case "HD4i":
							_deviceType = OrcaDeviceType.HD4i;
							break;
						case "HD4iP":
							_deviceType = OrcaDeviceType.HD4iP;
							break;
						case "OLP-82":
							_deviceType = OrcaDeviceType.OLP_82;
							break;
						case "OLP-82P":
							_deviceType = OrcaDeviceType.OLP_82P;
							break;
							
						case "FVA-2400i":
						case "FVAi-2400":
							_deviceType = OrcaDeviceType.FVAi_2400;
							break;
						case "FVD-2400i":
						case "FVDi-2400":
							_deviceType = OrcaDeviceType.FVDi_2400;
							break;
							
						case "FVAi-2200":
							_deviceType = OrcaDeviceType.FVAi_2200;
							break;
						case "FVDi-2200":
							_deviceType = OrcaDeviceType.FVDi_2200;
							break;
						case "FVAi-2080":
							_deviceType = OrcaDeviceType.FVAi_2080;
							break;
						case "FVDi-2080":
							_deviceType = OrcaDeviceType.FVDi_2080;
							break;
						
						case "FVAi-2400L":
						case "FVAi-2400-L":
							_deviceType = OrcaDeviceType.FVAi_2400_L;
							break;		
						case "FVDi-2400L":
						case "FVDi-2400-L":
							_deviceType = OrcaDeviceType.FVDi_2400_L;
							break;
							
						case "FiberChek":
							_deviceType = OrcaDeviceType.FiberChek;
							break;
						case "Sidewinder":
							_deviceType = OrcaDeviceType.Sidewinder;
							break;
							
							
							
							
					}
				}

				
				
				
				// Examples: OLP-82P with only _ignoreOPM becomes HD4iP, with only _ignorePCM
				// becomes OLP-82, and with both becomes HD4i. Because the result is cached, flag
				// changes after the first successful resolution are not applied.
				OrcaDeviceType _devType = _deviceType;
				switch (_deviceType)
				{
							case OrcaDeviceType.HD4iP:
								if (_ignorePCM)
									_devType = OrcaDeviceType.HD4i;
							break;
							case OrcaDeviceType.OLP_82:
								if (_ignoreOPM)
									_devType = OrcaDeviceType.HD4i;
							break;
							case OrcaDeviceType.OLP_82P:
								if (_ignoreOPM && !_ignorePCM)
									_devType = OrcaDeviceType.HD4iP;
								if (_ignorePCM && !_ignoreOPM)
									_devType = OrcaDeviceType.OLP_82; 
								if (_ignoreOPM && _ignorePCM)
									_devType = OrcaDeviceType.HD4i;
							break;
				}
				_deviceType = _devType;
			}

			return _deviceType;
		}
	}

	/// <summary>
	/// Reads only the cached value, so it reports false until the device has sent the flag.
	/// </summary>
	public bool NeedsWifiUpdate
	{
		get
		{
			return _needsWifiUpdate.ValueInitialized && _needsWifiUpdate.Value;
		}
	}
	public bool NeedsUpdate
	{
		get
		{
            // Once this host has finished a firmware update, the device's flag is ignored.
            if (_firmwareUpdatePerformed)
            {
                return false;
            }

            return _needsUpdate.ValueInitialized && _needsUpdate.Value;
		}
	}

	/// <summary>
	/// Sends "VERSION" to the tiny command; the result is true only if a reply arrives and carries
	/// a non-null Version.
	/// </summary>
	public bool GetTinyVersion(out Version version)
	{
		version = null;

		TinyInfo info;
        if (_TinyCommand.ExecuteAndWait(DEFAULT_ORCA_TIMEOUT, out info, "VERSION"))
		{
			version = info.Version;
		}

		return version != null;
	}

	/// <summary>
	/// Thin wrapper: the return value is whether the reply arrived, and result carries the device's
	/// own answer.
	/// </summary>
	public bool CreateDirectory(out bool result, string folder)
	{
        return _CreateDirectory.ExecuteAndWait(DEFAULT_ORCA_TIMEOUT, out result, folder);
	}

    public bool DeleteFileorDirectory(out bool result, string path)
	{
        return _DeleteFileDir.ExecuteAndWait(DEFAULT_ORCA_TIMEOUT, out result, path);
	}

	/// <summary>
	/// Uses the long delete timeout because the WiFi update can take well beyond a normal reply.
	/// </summary>
	public bool UpdateWifi(out int result)
	{
		return _updateWifi.ExecuteAndWait(IMPORT_DELETE_TIMEOUT, out result);
	}

	
	/// <summary>
	/// Waits up to 5000 and returns whatever file the wait produced; success is not checked.
	/// </summary>
	public SmartFiberFile GetFile(string path)
	{
		SmartFiberFile file;

		_fileGetCmd.ExecuteAndWait(5000, out file, path);

		return file;
	}
	
	
	public IList<string> GetDirectoryListing(string path)
	{
		List<string> listing;
		_DirectoryListing.ExecuteAndWait(5000, out listing, path);
		if (listing != null)
		{
			for (int i = 0; i < listing.Count; i++)
			{
                // Strips whitespace followed by trailing digits, so "HPF 1034" becomes "HPF" and
                // "DIR 1" becomes "DIR".
                listing[i] = Regex.Replace(listing[i], @"\s[0-9]+$", "");
				//remove trailing numbers 
				//"DIR 1"
				//"HPF 1034"
			}
		}
		// Never returns null: a failed listing yields an empty list.
		return listing ?? new List<string>();
	}
	
	
	/// <summary>
	/// Uses the cached label when present and then always reports success; otherwise the success of
	/// the device read decides.
	/// </summary>
	public bool GetLabel(out string label)
	{
		if (_Label.ValueInitialized)
		{
			label = _Label.Value;
			return true;
		}
		return _Label.GetValue(DEFAULT_ORCA_TIMEOUT, out label);
	}
	

	/// <summary>
	/// Lists the "LANGUAGE" directory and reads the culture name from the second '/' segment of
	/// each entry, for example "LANGUAGE/de-DE" gives de-DE. Entries with no '/' are skipped,
	/// unknown culture names are logged and skipped, and the return value reflects only the listing
	/// call.
	/// </summary>
	public bool GetSupporedLanguages(out List<CultureInfo> languages)
	{
		languages = new List<CultureInfo>();
		List<String> dirList;
		bool val = _DirectoryListing.ExecuteAndWait(5000, out dirList, "LANGUAGE");
		
		if(val)
		{
			foreach(String element in dirList)
			{
				String[] segments = element.Split(new char[]{'/'});
				if(segments.Length > 1)
				{
					try
					{
						languages.Add(new CultureInfo(segments[1]));
					}
					catch (CultureNotFoundException e)
					{
						SCFDeviceHostBase.Logger.Warn(string.Format("Invalid culture id on device: {0}", segments[1]), e);
					}
				}
			}
		}
		return val;
	}
	

	public bool GetLanguage(out CultureInfo language)
	{
		return _Language.GetValue(DEFAULT_ORCA_TIMEOUT, out language);
	}

	/// <summary>
	/// Uses a 5000 wait rather than the default, unlike GetLanguage.
	/// </summary>
	public bool SetLanguage(CultureInfo locale)
	{
		return _Language.SetValue(5000, locale);
	}

	/// <summary>
	/// FiberChek and Sidewinder always report NONE and ignore writes. The check reads the cached
	/// _deviceType field, so a type not yet resolved is treated as any other type.
	/// </summary>
	public USBAppState USBAppState
    {
        get
        {
            var result = USBAppState.NONE;
            if(_deviceType == OrcaDeviceType.FiberChek
               || _deviceType == OrcaDeviceType.Sidewinder)
                return result;

		    if (_usbAppState.ValueInitialized)
		    {
		        result = _usbAppState.Value;
		    }
		    else
		    {
		        // On a failed query this returns whatever GetUSBAppState wrote to result.
		        GetUSBAppState(out result);
		    }
	        return result;
		}
		set
		{        
			if(_deviceType != OrcaDeviceType.FiberChek && _deviceType != OrcaDeviceType.Sidewinder) 
                _usbAppState.SetValue(DEFAULT_ORCA_TIMEOUT, value);
		}
	}
	
	public bool GetUSBAppState(out USBAppState val)
	{
		return _usbAppState.GetValue(DEFAULT_ORCA_TIMEOUT, out val);
	}

    /// <summary>
    /// Only FiberChek and Sidewinder go past the first check; all other types get NONE. Firmware at
    /// or below 1.3.556.2723 reports PCM without asking the device. Writes are sent for Sidewinder
    /// always, and for FiberChek only above that firmware version.
    /// </summary>
    public AppState AppState
    {
        get
        {
            var result = AppState.NONE;
            if (_deviceType != OrcaDeviceType.FiberChek && _deviceType != OrcaDeviceType.Sidewinder)
                return result;

		    if (FirmwareVersion <= new Version(1, 3, 556, 2723))
            {
                // indicates FiberChek instead of Interceptor
                return AppState.PCM;
            }else if (_appState.ValueInitialized)
		    {
		        result = _appState.Value;
		    }
		    else
		    {
		        _appState.GetValue(DEFAULT_ORCA_TIMEOUT, out result);
		    }
	        return result;
		}
		set
		{        
			if(_deviceType == OrcaDeviceType.Sidewinder || (_deviceType == OrcaDeviceType.FiberChek && FirmwareVersion > new Version(1, 3, 556, 2723)))
				_appState.SetValue(DEFAULT_ORCA_TIMEOUT, value);
		}
    }

    /// <summary>
    /// Reports false for every type except FiberChek and Sidewinder; for those it uses the cached
    /// flag or asks the device.
    /// </summary>
    public bool IsOPMConnected
    {
        get
        {
            if (_deviceType != OrcaDeviceType.FiberChek && _deviceType != OrcaDeviceType.Sidewinder)
                return false;

            bool val;
            if (!_isOPMConnected.ValueInitialized)
            {
                _isOPMConnected.GetValue(DEFAULT_ORCA_TIMEOUT, out val);
            }
            else
            {
                val = _isOPMConnected.Value;
            }
            return val;
        }
    }
    

	/// <summary>
	/// The setter discards the write result; SetOPMType does the same write and returns it.
	/// </summary>
	public OPMType OPMType
	{
		get
		{
			var result = OPMType.NONE;
		    if (_OPMType.ValueInitialized)
		    {
		        result = _OPMType.Value;
		    }
		    else
		    {
		        GetOPMType(out result);
		    }
	        return result;
		}
		set
		{
			var setting = value;
            _OPMType.SetValue(DEFAULT_ORCA_TIMEOUT, setting);
		}
	}
    
	public bool SetOPMType(OPMType val)
	{
        return _OPMType.SetValue(DEFAULT_ORCA_TIMEOUT, val);
	}
	
	public bool GetOPMType(out OPMType val)
	{
		return _OPMType.GetValue(DEFAULT_ORCA_TIMEOUT, out val);
	}

	/// <summary>
	/// Logs when the read fails and returns whatever value the read produced.
	/// </summary>
	public DateTime GetCurrentDateTime()
	{
        DateTime result = DateTime.MinValue;
        if (!_DateTime.GetValue(DEFAULT_ORCA_TIMEOUT, out result))
        {
            SCFDeviceHostBase.Logger.Error("Error retrieving DateTime from device");
        }
        return result;
	}
	
	/// <summary>
	/// Two paths: for Sturgeon, Tantor and Sidewinder types the clock is set field by field with ad
	/// hoc RTC commands, and for every other type one date-time property write is requested. Both
	/// paths then wait up to 20000 for the SYNC_DATETIME_COMPLETE echo and only log a warning if it
	/// does not come.
	/// </summary>
	public void SyncDateTime()
	{
		DateTime result = DateTime.MinValue;
		
		if(IsSturgeon(this.DeviceType) || IsTantor(this.DeviceType) || DeviceType == OrcaDeviceType.Sidewinder){
			// The 1200 pause follows each of the six RTC commands, so this branch takes at least
			// 7.2 seconds before the echo wait starts.
			int delay = 1200;//some commands need longer than others
			
			// Each field is read from DateTime.Now when its own command is built, seconds first
			// and day last; each command ends with a carriage return and is not awaited.
			_AdHocCommand.Execute(String.Format("{0} SEC {1}\r",  "RTC", DateTime.Now.Second));
			System.Threading.Thread.Sleep(delay);
            _AdHocCommand.Execute(String.Format("{0} MIN {1}\r", "RTC", DateTime.Now.Minute));
			System.Threading.Thread.Sleep(delay);
            _AdHocCommand.Execute(String.Format("{0} HOUR {1}\r", "RTC", DateTime.Now.Hour));
			System.Threading.Thread.Sleep(delay);
            _AdHocCommand.Execute(String.Format("{0} YEAR {1}\r", "RTC", DateTime.Now.Year));
			System.Threading.Thread.Sleep(delay);
            _AdHocCommand.Execute(String.Format("{0} MONTH {1}\r", "RTC", DateTime.Now.Month));
			System.Threading.Thread.Sleep(delay);
            _AdHocCommand.Execute(String.Format("{0} DAY {1}\r", "RTC", DateTime.Now.Day));
			System.Threading.Thread.Sleep(delay);
			if(!_EchoSyncDateTimeComplete.ExecuteAndWait(20000, out result, "SYNC_DATETIME_COMPLETE"))
			{
				SCFDeviceHostBase.Logger.Warn("Failed to sync dateTime with device device");
			}
		}
		else
		{
			
        	// A request, not a waiting write; completion is judged only by the echo below.
        	_DateTime.RequestSetValue(DateTime.Now);
		
			if(!_EchoSyncDateTimeComplete.ExecuteAndWait(20000, out result, "SYNC_DATETIME_COMPLETE"))
			{
				SCFDeviceHostBase.Logger.Warn("Failed to sync dateTime with device device");
			}
		}
	}
	
	/// <summary>
	/// Maps a type to its firmware bundle: all eight FVAi and FVDi models share one bundle,
	/// FiberChek and Sidewinder have their own, and everything else, including NONE and the four
	/// Orca models, gets the default.
	/// </summary>
	public static FirmwareData GetFirmwareData(OrcaDeviceType deviceType)
	{
		switch(deviceType)
		{
			case OrcaDeviceType.FVAi_2400:
			case OrcaDeviceType.FVAi_2400_L:
			case OrcaDeviceType.FVAi_2200:
			case OrcaDeviceType.FVAi_2080:
			case OrcaDeviceType.FVDi_2400:
			case OrcaDeviceType.FVDi_2400_L:
			case OrcaDeviceType.FVDi_2200:
			case OrcaDeviceType.FVDi_2080:
				return FirmwareResources.Sturgeon;
				
			case OrcaDeviceType.FiberChek:
				return FirmwareResources.Tantor;
		
			case OrcaDeviceType.Sidewinder:
				return FirmwareResources.Sidewinder;

			default:
				return FirmwareResources.Orca;
		}
	}
	
	/// <summary>
	/// Uploads the application firmware, plus a boot file first for old software versions. The
	/// firmware flag holds off heartbeat drops until the end.
	/// </summary>
	public FirmwareResult UpdateFirmware(Version currentSoftwareVersion)
	{
		_isUpdatingFirmware = true;
        // On Orca models the BACKUP folder is deleted and created again; failures are only logged
        // and do not stop the update.
        if (OrcaHandsetDevHost.IsOrca(DeviceType))
        {
            //If this is an ORCA, delete and recreate the BACKUP files and folder 
            bool retVal;
            if (!DeleteFileorDirectory(out retVal, "BACKUP"))
            {
                OrcaHandsetDevHost.Logger.Warn("Unable to delete Backup folder on OLP-82");
            }
            if (!CreateDirectory(out retVal, "BACKUP"))
            {
                OrcaHandsetDevHost.Logger.Warn("Unable to create Backup folder on OLP-82");
            }
	        if(!CreateDirectory(out retVal, "BACKUP/"))
            {
                OrcaHandsetDevHost.Logger.Warn("Unable to create Backup folder on OLP-82");
            }
        }

        FirmwareResult result = FirmwareResult.FirmwareNotFound;

        FirmwareData firmwareData = GetFirmwareData(DeviceType);
		
		//There could be old .hex files on a device. If there are then a .Bin file needs to be copied onto the device to get the apps to load
		if((currentSoftwareVersion.Build < 870 && OrcaHandsetDevHost.IsOrca(DeviceType)) ||
			(currentSoftwareVersion <= new Version(1, 3, 1132, 2932) && OrcaHandsetDevHost.IsSturgeon(DeviceType)))
        {
            var file = new SmartFiberFile("BOOT.BIN", FirmwareResources.GetBootBinData(DeviceType));
            if (!SaveBootBin(file))
            {
                result = FirmwareResult.BootFileFailure;
            }
        }
		
		// A boot file failure is kept even when the firmware upload succeeds. With no firmware
		// data and no boot failure the result stays FirmwareNotFound.
		if(firmwareData != null && firmwareData.Data != null) 
		{
			FirmwareResult uploadResult = UpdateFirmware(firmwareData.Data);
			if (result != FirmwareResult.BootFileFailure)
			{
				result = uploadResult;
			}
		}

	    _isUpdatingFirmware = false;
		return result;
	}
	

    /// <summary>
    /// Uploads the EVTARA or ATT configuration as CONFIG.TXT; any other configuration value returns
    /// SaveFileFailure without sending anything.
    /// </summary>
    public FirmwareResult SetConfig(OrcaConfiguration config)
    {
		SmartFiberFile file = null;
		
		switch(config)
		{
		case OrcaConfiguration.EVTARA:
				file = new SmartFiberFile("EVTARAConfig", FirmwareResources.GetOrcaEVTARAConfigFile(DeviceType));
				break;
		case OrcaConfiguration.ATT:
				file = new SmartFiberFile("ATTConfig", FirmwareResources.GetOrcaATTConfigFile(DeviceType));
				break;
		}

		if (file != null)
		{
			if (!SaveUpload(file, "CONFIG.TXT"))
			{
				return FirmwareResult.SaveFileFailure;
			}
			
			return FirmwareResult.FirmwareSuccess;
		}

		return FirmwareResult.SaveFileFailure;
    }
			
	/// <summary>
	/// Sends the same ATT config file as SetConfig does for ATT, under a different file label.
	/// </summary>
	public FirmwareResult ConfigATT()
	{
		SmartFiberFile attConfigFile = new SmartFiberFile("EVTARAParams", FirmwareResources.GetOrcaATTConfigFile(DeviceType));
		if (!SaveUpload(attConfigFile, "CONFIG.TXT"))
		{
			return FirmwareResult.SaveFileFailure;
		}
		
		return FirmwareResult.FirmwareSuccess;
	}
	
    /// <summary>
    /// Returns DeleteFileFailure only when the delete reply does not arrive; the device's own
    /// answer in result is not examined.
    /// </summary>
    public FirmwareResult SetDefaultConfig()
    {
		bool result = true;
	
		if (!DeleteFileorDirectory(out result, "CONFIG.TXT"))
		{
			return FirmwareResult.DeleteFileFailure;
		}
		
		return FirmwareResult.FirmwareSuccess;
    }

    /// <summary>
    /// Updates every language the firmware resources list for this device type.
    /// </summary>
    public FirmwareResult UpdateFirmwarePart2(Action<int> updatingLangsCallback, Action updatingHexCallback, Version currentSoftwareVersion)
    {
        return UpdateFirmwarePart2(updatingLangsCallback, updatingHexCallback, currentSoftwareVersion, new List<CultureInfo>(FirmwareResources.GetAvailableOrcaLanguages(DeviceType)));
	}
	
	/// <summary>
	/// Second update stage: config parameter files, language folders, language packs, then for old
	/// Orca builds a cleanup and a fresh firmware upload. Any failed upload returns early, and the
	/// finally block clears the in-progress state only when the final result is success.
	/// </summary>
	public FirmwareResult UpdateFirmwarePart2(Action<int> updatingLangsCallback, Action updatingHexCallback, Version currentSoftwareVersion, List<CultureInfo> languagesToUpdate)
	{
		_isUpdatingFirmware = true;

	    FirmwareResult result = FirmwareResult.FirmwareSuccess;
		
	    try
	    {
			UpdateInProgress = true;
			bool retVal = true;

			// Only the four Orca models get the CONFIG folder and ATT.TXT.
			if(DeviceType == OrcaDeviceType.HD4i || DeviceType == OrcaDeviceType.HD4iP || DeviceType == OrcaDeviceType.OLP_82 || DeviceType == OrcaDeviceType.OLP_82P)
			{
				CreateDirectory(out retVal, "CONFIG/");
				var attConfigFile = new SmartFiberFile("ATTParams", FirmwareResources.GetOrcaATTParamsFile(DeviceType));
				if (!SaveUpload(attConfigFile, "CONFIG/ATT.TXT"))
				{
				    result = FirmwareResult.SaveFileFailure;
				    SCFDeviceHostBase.Logger.Error("Unable to send ATT.TXT file to the device");
				    return result;
				}
			}

			// Every type except Sidewinder gets EVTARA.TXT.
			if(DeviceType != OrcaDeviceType.Sidewinder)
			{
				var evtaraConfigFile = new SmartFiberFile("EVTARAParams", FirmwareResources.GetOrcaEVTARAParamsFile(DeviceType));
				if(! SaveUpload(evtaraConfigFile, "CONFIG/EVTARA.TXT"))
				{
					result = FirmwareResult.SaveFileFailure;
                    SCFDeviceHostBase.Logger.Error("Unable to send EVTARA.TXT file to the device");
				    return result;
				}
			}
			
			// Folders are created for every available language even when languagesToUpdate is a
			// subset; creation results are ignored.
			CreateDirectory(out retVal, "LANGUAGE/");
			foreach (CultureInfo language in FirmwareResources.GetAvailableOrcaLanguages(DeviceType))
		    {
		        CreateDirectory(out retVal, string.Format("LANGUAGE/{0}/", language.Name));
		    }

			
			SCFDeviceHostBase.Logger.Debug("Uploading languages...");

			// Progress is reported 1-based, so the callback receives 3 after the third language
			// has finished.
			int langProgress = 1;
			OrcaLanguagePack langPack = null;
			// Device logging is switched off for the language uploads and switched on again after
			// the loop completes.
			SendCommand("LOG ACTIVE OFF");
			foreach (CultureInfo lc in languagesToUpdate)
			{
				SCFDeviceHostBase.Logger.Debug("Uploading language {0}...", lc.Name);

				langPack = FirmwareResources.GetOrcaLanguagePack(lc, DeviceType);
				result = CommitLocalizationFiles(langPack);
				if (result != FirmwareResult.FirmwareSuccess)
				{
					_isUpdatingFirmware = false;
					return result;
				}
				
				System.Threading.Thread.Sleep(200);
				
				SCFDeviceHostBase.Logger.Debug("Finished uploading language {0}", lc.Name);
				if (updatingLangsCallback != null)
				{
					updatingLangsCallback(langProgress);
				}
				langProgress++;

				langPack = null;

				// Forcing a collection and pumping the Windows message queue after each pack
				// releases the pack's data and keeps the UI responsive between long uploads.
				GC.Collect();
				System.Windows.Forms.Application.DoEvents();
			}
			SendCommand("LOG ACTIVE ON");

			SCFDeviceHostBase.Logger.Debug("Setting the language to en-US...");
			//Cassini does not have this problem, ORCA firmware needs this
			SetLanguage(new CultureInfo("en-US"));
			 
			// Only old Orca builds, below 870, take this path: the shared strings, fonts and
			// bitmaps files are deleted and the firmware is uploaded again.
			if(currentSoftwareVersion.Build < 870 && OrcaHandsetDevHost.IsOrca(DeviceType))
			{
				SCFDeviceHostBase.Logger.Debug("Deleting bitmaps.dat, fonts.dat, and strings.txt...");
				//If prior to 3.0, ORCA needs to delete the strings, fonts, and bitmaps
				DeleteFileorDirectory(out retVal, "bitmaps.dat");
	            DeleteFileorDirectory(out retVal, "fonts.dat");
	            DeleteFileorDirectory(out retVal, "strings.txt");
	            
				SCFDeviceHostBase.Logger.Debug("Re-uploading hex file...");
				
		    	if (updatingHexCallback != null)
			    {
			        updatingHexCallback();
			    }
				
				if(result == FirmwareResult.FirmwareSuccess)
				{
					// last step of the process -- update the app
					result = UpdateFirmware(currentSoftwareVersion);

					// Sturgeon models are excluded here; every other type gets BOOT.BIN after a
					// successful re-upload.
					if(result == FirmwareResult.FirmwareSuccess)
					{
						//If Not Cassini or Sturgeon
						if(!OrcaHandsetDevHost.IsSturgeon(DeviceType))
						{
							//Upload the .BIN file that tells the device that there is a .Bin file and should move on to the next step.
				        	var bootBinFile = new SmartFiberFile("BOOT.BIN", FirmwareResources.GetBootBinData(DeviceType));
							if (!SaveBootBin(bootBinFile))
							{
								result = FirmwareResult.BootFileFailure;
							}
						}
					}
				}
			}
		}
	    finally
	    {
	        // On failure UpdateInProgress stays true on the device and NeedsUpdate keeps following
	        // the device flag.
	        if (result == FirmwareResult.FirmwareSuccess)
	        {
	            UpdateInProgress = false;
	            _firmwareUpdatePerformed = true;
	        }
			_isUpdatingFirmware = false;
	    }

	    return result;
	}

	//UploadLanguage
	private FirmwareResult CommitLocalizationFiles(OrcaLanguagePack langPack)
	{
		FirmwareResult retVal = FirmwareResult.FirmwareSuccess;
		bool bitmapsSaved = true;
		bool fontsSaved = true;
			
		if(langPack.FontsData != null)
		{
			var fontsFile = new SmartFiberFile("fonts.Dat", langPack.FontsData);

            fontsSaved = SaveFonts(fontsFile, langPack.Language.Name);
            if (!IsConnected)
    			retVal = FirmwareResult.ConnectionLost;
            else if (!fontsSaved)
    			retVal = FirmwareResult.FontFailure;
		}

		if (langPack.StringsData != null && retVal == FirmwareResult.FirmwareSuccess)
		{
			var stringsFile = new SmartFiberFile("Strings.Txt", langPack.StringsData);
		    if (!SaveStrings(stringsFile, langPack.Language.Name))
            {
                retVal = !IsConnected ? FirmwareResult.ConnectionLost : FirmwareResult.StringFailure;
            }
		}

		if (langPack.BitmapsData != null && retVal == FirmwareResult.FirmwareSuccess)
		{
			var bitmapsFile = new SmartFiberFile("Bitmaps.Dat", langPack.BitmapsData);

            bitmapsSaved = SaveBitmaps(bitmapsFile, langPack.Language.Name);
            if (!IsConnected)
    			retVal = FirmwareResult.ConnectionLost;
            else if (!bitmapsSaved)
			    retVal = FirmwareResult.BitmapFailure;
		}

        
		return retVal;
	}

	/// <summary>
	/// Always reports FirmwareNotFound; no device traffic is sent.
	/// </summary>
	public FirmwareResult UpdateTiny()
	{
		return FirmwareResult.FirmwareNotFound;
	}
	
	/// <summary>
	/// Waits up to DEFAULT_IMPORT_TIMEOUT and logs the count on success or a warning on failure.
	/// </summary>
	public bool GetImageStoreInfo(out ImageStoreInfo count)
	{
		var retVal = _ImportCount.GetValue(DEFAULT_IMPORT_TIMEOUT, out count);
        if (retVal)
        {
            SCFDeviceHostBase.Logger.Trace("Import Count {0}", count);
        }
        else
        {
            Logger.Warn("Failed to get import count from device");
        }

		return retVal;
	}
	
	/// <summary>
	/// groupInfos starts as an empty dictionary and is replaced by the parsed group file only when
	/// the directory read succeeds.
	/// </summary>
	public bool GetStoredGroupInfos(out Dictionary<string, StoredGroupInfo> groupInfos)
	{
		groupInfos = new Dictionary<string, StoredGroupInfo>();
		
		Dictionary<string, StoredGroupInfo> storedGroupInfos = null;

		SmartFiberFile groupFile;

		var retVal = _ImportGroupDirectory.ExecuteAndWait(DEFAULT_IMPORT_TIMEOUT, out groupFile);
		
		if(retVal)
		{
		    storedGroupInfos = StoredGroupInfo.ParseFile(groupFile.Data);
		}
		else
		{
            Logger.Warn("Failed to load stored image infos from device");
		}
		
		if (retVal)
        {
			groupInfos = storedGroupInfos;
        }

        return retVal;
	}
	
	/// <summary>
	/// Both image store lock calls use the short unlock timeout and return whether the reply
	/// arrived.
	/// </summary>
	public bool LockImageStore(out bool locked)
	{
		return _ImportLock.ExecuteAndWait(DEFAULT_UNLOCK_TIMEOUT, out locked);
	}

    public bool UnlockImageStore(out bool unlocked)
	{
		return _ImportUnlock.ExecuteAndWait(DEFAULT_UNLOCK_TIMEOUT, out unlocked);
	}
	

	/// <summary>
	/// Chains three reads, each assigning retVal inside its if: store info, then groups, then the
	/// image directory parsed against those groups. An empty store returns true with an empty list.
	/// Any failure returns false, and imageInfos stays empty.
	/// </summary>
	public bool GetStoredImageInfos(out List<StoredImageInfo> imageInfos)
	{
		bool retVal = true;
		imageInfos = new List<StoredImageInfo>();
		ImageStoreInfo count = null;
		
		if (retVal = GetImageStoreInfo(out count))
		{
			if(count.FileCount > 0)
			{
                if (retVal = GetStoredGroupInfos(out Dictionary<string, StoredGroupInfo> groupInfos))
				{
					List<StoredImageInfo> localImageInfos = null;

					SmartFiberFile file;
					if(retVal = _ImportDirectory.ExecuteAndWait(DEFAULT_IMPORT_TIMEOUT, out file))
					{

						localImageInfos = StoredImageInfo.ParseFile(file.Data, groupInfos);
					}
					else
					{
                        Logger.Warn("Failed to load stored image infos from device");
					}
					
					if (retVal) imageInfos = localImageInfos;
				}
			}
			else
			{
				SCFDeviceHostBase.Logger.Trace("No files to import");
			}
		}		
		return retVal;
	}
    /// <summary>
    /// Sends the get request without waiting, then waits for the IMPORT_FILE_COMPLETE echo carrying
    /// the package. The import flag and the reset count give the heartbeat handler its four-lapse
    /// tolerance, and the finally block clears both even on exceptions.
    /// </summary>
    public bool ImportImage(string handle, out ImportedImagePackage package)
    {
        try
        {
			_lostHeartbeatCount = 0;
			_isImporting = true;
			
			_ImportGet.Execute(handle);

		    int timeout = DEFAULT_IMPORT_TIMEOUT;

		    // An exact comparison with the combined flags, so only a connection that is both USB
		    // and NecoSocket gets 20000 * 10 = 200000.
		    if (ConnectionType == (ConnectionType.USB | ConnectionType.NecoSocket))
		    {
		        timeout = DEFAULT_IMPORT_TIMEOUT*10;
		    }

            bool result = _EchoLoadImportFileComplete.ExecuteAndWait(timeout, out package, "IMPORT_FILE_COMPLETE");

		    if (!result)
            {
                Logger.Warn("Failed to load ImportedImagePackage with handle \"{0}\" from device", handle);
            }

            return result;
	    }
        finally
        {
			_lostHeartbeatCount = 0;
			_isImporting = false;
        }
    }
    
	/// <summary>
	/// HostBusy makes the heartbeat handler cancel every lapse for the whole delete, which may take
	/// up to IMPORT_DELETE_TIMEOUT. The result stays InternalError if no reply arrives.
	/// </summary>
	public SmartFiberFileStatus ImportDelete(String item)
	{
		SmartFiberFileStatus result = SmartFiberFileStatus.InternalError;
		try
		{
			HostBusy = true;
			_isImporting = true;
			
			if(!_ImportDelete.ExecuteAndWait(IMPORT_DELETE_TIMEOUT, out result, item))//ImportedImagePackage.deviceFileName
			{
                Logger.Warn("Failed to delete item named \"{0}\" from device", item);
			}
		}
		finally
		{
			HostBusy = false;
			_lostHeartbeatCount = 0;
			_isImporting = false;
		}
		return result;
	}
	

	/// <summary>
	/// Passes "ALL" as the item, so the same delete path and timeout apply.
	/// </summary>
	public SmartFiberFileStatus ImportDeleteAll()
	{
		return ImportDelete("ALL");
	}
	
    
	/// <summary>
	/// A cached count is returned as success without asking the device; otherwise the device is
	/// queried with the given timeout.
	/// </summary>
	public bool GetProfileCount(out int count, int timeout = 500) //Number of files on the device
	{
		//Profile Count Contains the # as of the last heartbeat
		if (_ProfileCount.ValueInitialized)
		{
			count = _ProfileCount.Value;
			return true;
		}
		
		var retVal = _ProfileCount.GetValue(timeout, out count);
		
		if (retVal)
        {
            SCFDeviceHostBase.Logger.Trace("Profile Count {0}", count);
        }
        else
        {
            Logger.Warn("Failed to get profile count from device");
        }

	    return retVal;
	}
		
	/// <summary>
	/// Unlocks, reads the profile count with two tries, and fetches the map only if profiles exist.
	/// </summary>
	public Dictionary<string, string> LoadProfileMap()
	{
        TryUnlock();

		Dictionary<string, string> map = new Dictionary<string, string>(); 
		int numProfiles = 0;

		// Example: while the microscope host is autofocusing the offset is 10000, so the tries
		// wait 10500 and then 11000.
		var retVal = GetProfileCount(out numProfiles, 500 + GetTimeoutOffset());
        if (!retVal)
        {
            retVal = GetProfileCount(out numProfiles, 1000 + GetTimeoutOffset());
        }

		// A count of zero skips the map request entirely, and DeviceProfileMap is not updated.
		if (retVal && numProfiles > 0)
		{
		    
			_ProfilesMap.Execute();
			
			// Executing the map command starts the transfer; the map itself arrives with the
			// PROFILE_MAP_LOAD_COMPLETE echo.
			retVal = _EchoLoadProfileMapComplete.ExecuteAndWait(PROFILE_LOAD_TIMEOUT + GetTimeoutOffset(), out map, "PROFILE_MAP_LOAD_COMPLETE") ;
		    if (retVal)
		    {
                DeviceProfileMap = map;
            }
            else
		    {
                Logger.Warn("Failed to get profile map from device");
            }
			
		}
        
		return map;
	}
	
	/// <summary>
	/// Returns whatever file the wait produced; success is not checked.
	/// </summary>
	public SmartFiberFile LoadProfile(string handle)
	{
		SmartFiberFile file;
		
		_ProfileGet.ExecuteAndWait(PROFILE_LOAD_TIMEOUT + GetTimeoutOffset(), out file, handle);
		
		return file;
	}
	
	/// <summary>
	/// Stays InternalError if no reply arrives.
	/// </summary>
	public SmartFiberFileStatus DeleteProfile(string handle)
	{
		SmartFiberFileStatus retVal = SmartFiberFileStatus.InternalError;
		_ProfileDelete.ExecuteAndWait(PROFILE_LOAD_TIMEOUT + GetTimeoutOffset(), out retVal, handle);
		return retVal;
	}

    /// <summary>
    /// Passes a null handle to the full overload.
    /// </summary>
    public StoreFileStatus SaveProfile(SmartFiberFile file)
    {
        return SaveProfile(file, null);
    }

	/// <summary>
	/// Returns null when the payload upload fails or no put reply arrives; the put is sent only
	/// after the payload upload succeeds.
	/// </summary>
	public StoreFileStatus SaveProfile(SmartFiberFile file, string fileHandle)
	{
		StoreFileStatus retVal = null;

		if (UploadPayload(file, 3u))
		{
			_ProfilePut.ExecuteAndWait(PROFILE_LOAD_TIMEOUT + GetTimeoutOffset(), out retVal, fileHandle);
		}
        else
	    {
            Logger.Warn("Upload Profile Failed");
	    }

		return retVal;
	}
	
	
	/// <summary>
	/// Shared by every support file save: upload the payload, then run the given save function with
	/// param and wait up to FILE_UPLOAD_TIMEOUT. The result is false on upload failure, and on
	/// timeout it is whatever the wait wrote.
	/// </summary>
	private bool SaveSupportFile(SmartFiberFile file, DeviceFunction<bool, string> fileFunction, string param)
	{
		bool saveResult = false;
		
		if (UploadPayload(file, 10u))
		{
			if (!fileFunction.ExecuteAndWait(FILE_UPLOAD_TIMEOUT, out saveResult, param))
			{
				SCFDeviceHostBase.Logger.Warn("fileFunction timed out {0}.", fileFunction.MessageType.ToString());
			}
		}
        else
	    {
            Logger.Warn("Upload payload failed");
	    }

		return saveResult;
	}
        
	/// <summary>
	/// The boot file is saved with an empty parameter; the other save methods pass a locale or a
	/// target path.
	/// </summary>
	public bool SaveBootBin(SmartFiberFile file)
	{
		SCFDeviceHostBase.Logger.Debug(string.Empty);
		return SaveSupportFile(file, _SaveBootBin, string.Empty);
	}

	public bool SaveStrings(SmartFiberFile file, string locale)
	{
		SCFDeviceHostBase.Logger.Debug("");
		return SaveSupportFile(file, _SaveStrings, locale);
	}

	public bool SaveBitmaps(SmartFiberFile file, string locale)
	{
		SCFDeviceHostBase.Logger.Debug("");
		return SaveSupportFile(file, _SaveBitmaps, locale);
	}

	public bool SaveFonts(SmartFiberFile file, string locale)
	{
		SCFDeviceHostBase.Logger.Debug("");
		return SaveSupportFile(file, _SaveFonts, locale);
	}
    
	public bool SaveUpload(SmartFiberFile file, string path)
	{
        SCFDeviceHostBase.Logger.Debug("");
		return SaveSupportFile(file, _SaveUpload, path);
	}

	/// <summary>
	/// Sidewinder and Tantor checks each match exactly one type.
	/// </summary>
	public static bool IsSidewinder(OrcaDeviceType devType)
	{
		return devType == OrcaDeviceType.Sidewinder;
	}
		
	public static bool IsTantor(OrcaDeviceType devType)
	{
		return devType == OrcaDeviceType.FiberChek;
	}
	
	/// <summary>
	/// True for the eight FVAi and FVDi models, the same set that gets the Sturgeon firmware
	/// bundle.
	/// </summary>
	public static bool IsSturgeon(OrcaDeviceType devType)
	{
		return (devType == OrcaDeviceType.FVAi_2400 ||
		   devType == OrcaDeviceType.FVAi_2400_L ||
		   devType == OrcaDeviceType.FVAi_2200 ||
		   devType == OrcaDeviceType.FVAi_2080 ||
		   devType == OrcaDeviceType.FVDi_2400 ||
		   devType == OrcaDeviceType.FVDi_2400_L ||
		   devType == OrcaDeviceType.FVDi_2200 ||
		   devType == OrcaDeviceType.FVDi_2080);
	}
	
	/// <summary>
	/// True for HD4i, HD4iP, OLP-82 and OLP-82P.
	/// </summary>
	public static bool IsOrca(OrcaDeviceType devType)
	{
		return (devType == OrcaDeviceType.HD4i ||
				devType == OrcaDeviceType.HD4iP ||
				devType == OrcaDeviceType.OLP_82 ||
				devType == OrcaDeviceType.OLP_82P);
	}
	
	
	
    /// <summary>
    /// Raised once for each SaveFinished message the device sends.
    /// </summary>
    public event EventHandler ImageSaveFinished;
    
	private void saveFinishedEvent_MessageReceived()
    {
        if (ImageSaveFinished != null)
        {
            ImageSaveFinished(this, EventArgs.Empty);
        }
    }

	/// <summary>
	/// Battery members never use a cached value: each read queries the device and returns null when
	/// the query fails.
	/// </summary>
	public int? BatteryLevelPercent 
	{ 
		get
		{
			int? value;
			if (_batteryLevelPercent.GetValue(DEFAULT_ORCA_TIMEOUT, out value))
			{
				return value;
			}
			return null;
		}
	}
	
	public double? BatteryLevelVolts
	{
		get
		{			
			double? value;
			if (_batteryLevelVolts.GetValue(DEFAULT_ORCA_TIMEOUT, out value))
			{
				return value;
			}
			return null;
		}
	}
	
	public BatteryChargeState? BatteryChargeState
	{ 
		get
		{
			BatteryChargeState? value;
			if (_batteryChargeState.GetValue(DEFAULT_ORCA_TIMEOUT, out value))
			{
				return value;
			}
			return null;
		}
	}
	

	public BatteryHealth? BatteryHealth
	{ 
		get
		{
			BatteryHealth? value;
			if (_batteryHealth.GetValue(DEFAULT_ORCA_TIMEOUT, out value))
			{
				return value;
			}
			return null;
		}
	}

	/// <summary>
	/// Queries the device only when no value is cached, then returns the cached Value whether or
	/// not that query succeeded. The setter rejects null and discards the write result.
	/// </summary>
	public AutoOffTime? AutoOffOnBattery 
	{ 
		get
		{
			if (!_autoOffOnBatteryProp.ValueInitialized)
			{
				AutoOffTime? value;
				_autoOffOnBatteryProp.GetValue(DEFAULT_ORCA_TIMEOUT, out value);
			}
			return _autoOffOnBatteryProp.Value;
		}
		set
		{
			if (!value.HasValue)
				throw new ArgumentNullException("value");
			
			_autoOffOnBatteryProp.SetValue(DEFAULT_ORCA_TIMEOUT, value.Value);
		}
	}
	
	public AutoOffTime? AutoOffOnPower 
	{ 
		get
		{
			if (!_autoOffOnPowerProp.ValueInitialized)
			{
				AutoOffTime? value;
				_autoOffOnPowerProp.GetValue(DEFAULT_ORCA_TIMEOUT, out value);
			}
			return _autoOffOnPowerProp.Value;
		}
		set
		{
			if (!value.HasValue)
				throw new ArgumentNullException("value");
			
			_autoOffOnPowerProp.SetValue(DEFAULT_ORCA_TIMEOUT, value.Value);
		}
	}
	
	public AutoOffTime? ScreensaverOnBattery 
	{ 
		get
		{
			if (!_screensaverOnBatteryProp.ValueInitialized)
			{
				AutoOffTime? value;
				_screensaverOnBatteryProp.GetValue(DEFAULT_ORCA_TIMEOUT, out value);
			}
			return _screensaverOnBatteryProp.Value;
		}
		set
		{
			if (!value.HasValue)
				throw new ArgumentNullException("value");
			
			_screensaverOnBatteryProp.SetValue(DEFAULT_ORCA_TIMEOUT, value.Value);
		}
	}
	
	public AutoOffTime? ScreensaverOnPower 
	{ 
		get
		{
			if (!_screensaverOnPowerProp.ValueInitialized)
			{
				AutoOffTime? value;
				_screensaverOnPowerProp.GetValue(DEFAULT_ORCA_TIMEOUT, out value);
			}
			return _screensaverOnPowerProp.Value;
		}
		set
		{
			if (!value.HasValue)
				throw new ArgumentNullException("value");
			
			_screensaverOnPowerProp.SetValue(DEFAULT_ORCA_TIMEOUT, value.Value);
		}
	}
	
	
	/// <summary>
	/// Sends a USERINFO query with the numeric field ID and returns the reply text, waiting up to
	/// 2000.
	/// </summary>
	public String GetUserInfoFieldValue(UserInfoFieldID fieldID)
	{
		SCFCmdResponse message = _stringMsgSynchronizer.SendAndReceive(String.Format("USERINFO {0} VALUE", (int)fieldID), 2000);
		return message.Response;
	}
	
	/// <summary>
	/// An empty or null value is replaced by a single space before quoting, so a blank field is
	/// still sent; a zero timeout is passed and the reply is not used.
	/// </summary>
	public void SetUserInfoFieldValue(UserInfoFieldID fieldID, String value)
	{
		if(value.IsNullOrEmpty()) value = " ";
		_stringMsgSynchronizer.SendAndReceive(String.Format("USERINFO {0} VALUE \"{1}\"", (int)fieldID, value), 0);
	}

	/// <summary>
	/// When set, GetTimeoutOffset lengthens handset waits while this microscope host is busy.
	/// </summary>
	public DolphinDeviceHost MicDeviceHost { get; set; }
	/// <summary>
	/// Checks the microscope host's states in a fixed order and returns the first match: autofocus
	/// gives LoadDataTimeout, a running test gives IMPORT_DELETE_TIMEOUT, saving or busy gives
	/// LoadDataTimeout, and no host or an idle host gives 0. Example: during a test a profile load
	/// waits 5000 + 60000 = 65000.
	/// </summary>
	private int GetTimeoutOffset()
	{
		DolphinDeviceHost devHost = this.MicDeviceHost;
		if (devHost == null) return 0;
		
		//If Mic is potentially busy give the handset a little more time to respond. The other watcher will handle aborting due to timeouts. If we abort too soon we could get out of sync
		if (devHost.IsRunningAutofocus) return LoadDataTimeout;
		if(devHost.IsRunningTest)return IMPORT_DELETE_TIMEOUT;
		if(devHost.IsSaving)return LoadDataTimeout;
		if(devHost.IsDeviceBusy) return LoadDataTimeout;
		return 0;
	}

}
}
