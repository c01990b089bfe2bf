/*
 * Wraps one handset host behind IOrcaDevice. Most members forward to the host, turning its
 * out-parameter and status-code calls into plain return values, nulls or -1. The host's property
 * changes are relayed under this object's own names, and its image-saved event is raised again as
 * ImageSavedOnDevice. The device manager sets LogicalOPM and LogicalPCM, and setting the
 * microscope also hands its device host to the handset host. Profiles go through a map from
 * profile UID to file handle; GetProfiles rebuilds it and CommitChanges uses it, both under a lock
 * on that map, so a commit relies on an earlier GetProfiles to know which files to replace or
 * delete.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;

using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;

namespace EVTARA.FIT.FiberChek.Application.ORCA
{
    /// <summary>
    /// A handset (ORCA, Sturgeon, FiberChek, Sidewinder) over its SCF device host: identity, firmware, battery, power and
    /// clock settings, languages, user info, the profiles and the images/OPM data stored on it, and its logical OPM and
    /// microscope (set by the device manager as they arrive on the same connection).
    /// </summary>
    public class OrcaDevice : IOrcaDevice
    {
        /// <summary>
        /// Directory on the handset whose files ImportLogs and DeleteLogs list; each file path is
        /// built as this name, a slash, then the file name.
        /// </summary>
        private const string LogDirectory = "LOG";

        private OrcaHandsetDevHost _host;
        private IOPMDevice _logicalOPM;
        private SCFMicroscope _logicalPCM;
        private CATActionCommand _syncDateTimeCmd;
        /// <summary>
        /// Profile UID to handset file handle, filled by GetProfiles. It is also the lock object
        /// for both profile methods.
        /// </summary>
        private Dictionary<long, string> _profileHandles = new Dictionary<long, string>();

        public OrcaDevice(OrcaHandsetDevHost host, ILoggerFactory loggerFactory)
        {
            _host = host;
            _host.PropertyChanged += host_PropertyChanged;
            _host.ImageSaveFinished += host_ImageSaveFinished;
            // The host's SyncDateTime method is passed as the command's action, so executing the
            // command calls it directly.
            _syncDateTimeCmd = new CATActionCommand(this, "SyncDateTime", _host.SyncDateTime, loggerFactory.CreateLogger("OrcaDevice.Command"));
        }

        public OrcaHandsetDevHost DeviceHost
        {
            get { return _host; }
        }

        private void host_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Both app-state properties feed LogicalDeviceMode, so a change to either refreshes
            // it. Battery and connection changes pass through under the same name, and no other
            // host property is relayed.
            switch (e.PropertyName)
            {
                case "AppState":
                case "USBAppState":
                    NotifyPropertyChanged("LogicalDeviceMode");
                    break;
                case "BatteryLevelPercent":
                case "BatteryLevelVolts":
                case "IsConnected":
                    NotifyPropertyChanged(e.PropertyName);
                    break;
            }
        }

        private void host_ImageSaveFinished(object sender, EventArgs e)
        {
            var handler = ImageSavedOnDevice;
            if (handler != null)
            {
                // Re-raised with the host's event args but with this device as sender.
                handler(this, e);
            }
        }

        public object ConnectionPathID
        {
            get { return _host.ConnectionPathID; }
        }

        public bool IsConnected
        {
            get { return _host.IsConnected; }
        }

        public string DisplayName
        {
            // The enum name with underscores turned into hyphens; for example, a value named A_B
            // shows as A-B.
            get { return DeviceType.ToString().Replace('_', '-'); }
        }

        public OrcaDeviceType DeviceType
        {
            get { return _host.DeviceType; }
        }

        public IOPMDevice LogicalOPM
        {
            get { return _logicalOPM; }
            set
            {
                // Notifies only on a real change, so setting the same OPM again raises nothing.
                if (_logicalOPM != value)
                {
                    _logicalOPM = value;
                    NotifyPropertyChanged("LogicalOPM");
                }
            }
        }

        public SCFMicroscope LogicalPCM
        {
            get { return _logicalPCM; }
            set
            {
                if (_logicalPCM != value)
                {
                    _logicalPCM = value;
                    // Keeps the handset host pointing at the microscope's device host, and clears
                    // it when the microscope is set to null.
                    _host.MicDeviceHost = value == null ? null : value.DolphinDevHost;
                    NotifyPropertyChanged("LogicalPCM");
                }
            }
        }

        /// <summary>
        /// The application running on the handset: the FiberChek and Sidewinder report it as AppState, the others
        /// as USBAppState (each host property answers NONE for the other kind).
        /// </summary>
        public OrcaLogicalDevice LogicalDeviceMode
        {
            get
            {
                var appState = _host.AppState;
                var name = appState != AppState.NONE ? appState.ToString() : _host.USBAppState.ToString();
                // Enum.Parse throws an ArgumentException if OrcaLogicalDevice has no member of
                // that name, so the state enums and OrcaLogicalDevice must share member names.
                return (OrcaLogicalDevice)Enum.Parse(typeof(OrcaLogicalDevice), name);
            }
            set
            {
                // Parsed one at a time. If USBAppState lacks the name, AppState has already been
                // set when the exception is thrown.
                _host.AppState = (AppState)Enum.Parse(typeof(AppState), value.ToString());
                _host.USBAppState = (USBAppState)Enum.Parse(typeof(USBAppState), value.ToString());
                NotifyPropertyChanged("LogicalDeviceMode");
            }
        }

        public bool SetDeviceLanguage(CultureInfo locale)
        {
            return _host.SetLanguage(locale);
        }

        public CultureInfo CurrentLanguage
        {
            get
            {
                CultureInfo language;
                // Null when the host reports failure.
                return _host.GetLanguage(out language) ? language : null;
            }
        }

        public IList<CultureInfo> GetDeviceLanguages()
        {
            List<CultureInfo> languages;
            // The host's success flag is not checked; the result is whatever the out parameter
            // holds. GetStoredImageInfos and GetStoredGroupInfos work the same way.
            _host.GetSupporedLanguages(out languages);
            return languages;
        }

        public string DeviceHardwareAssembly
        {
            get { return _host.GetHardwareAssembly(); }
        }

        public string DeviceHardwareVersion
        {
            get { return _host.GetHardwareVersion(); }
        }

        public Version DeviceFirmwareVersion
        {
            get { return _host.FirmwareVersion; }
        }

        public Version LatestAvailableVersion
        {
            // The version of the firmware the app carries for this model, not the handset's own
            // version, which DeviceFirmwareVersion gives.
            get { return OrcaHandsetDevHost.GetFirmwareData(DeviceType).Version; }
        }

        public DateTime CurrentDateTime
        {
            get { return _host.GetCurrentDateTime(); }
        }

        public ICATCommand SyncDateTime
        {
            get { return _syncDateTimeCmd; }
        }

        #region Stored data

        public IList<StoredImageInfo> GetStoredImageInfos()
        {
            List<StoredImageInfo> infos;
            _host.GetStoredImageInfos(out infos);
            return infos;
        }

        public IDictionary<string, StoredGroupInfo> GetStoredGroupInfos()
        {
            Dictionary<string, StoredGroupInfo> infos;
            _host.GetStoredGroupInfos(out infos);
            return infos;
        }

        public bool ImportConnectorMetaData(string handle, out StorageMetadata metadata)
        {
            ImportedImagePackage package;
            var result = _host.ImportImage(handle, out package);
            // True only if the import succeeded and the package carries metadata; the images in
            // the package are not converted.
            metadata = result && package != null ? package.Metadata : null;
            return metadata != null;
        }

        public bool ImportImage(string handle, out FCProImage lowMag, out FCProImage highMag, out FCProImage singleImage)
        {
            ImportedImagePackage package;
            lowMag = highMag = singleImage = null;
            // All three outputs stay null on a failed import or an empty package.
            if (!_host.ImportImage(handle, out package) || package == null)
            {
                return false;
            }
            lowMag = ToImage(package.LowMagImage, MagnificationType.Low);
            highMag = ToImage(package.HighMagImage, MagnificationType.High);
            // A single image is tagged as high magnification.
            singleImage = ToImage(package.SingleImage, MagnificationType.High);
            // True if at least one of the three images came back.
            return lowMag != null || highMag != null || singleImage != null;
        }

        private static FCProImage ToImage(VideoImage image, MagnificationType magnification)
        {
            return image == null ? null : new FCProImage(image, magnification);
        }

        public bool ImportInspection(StoredImageInfo info, out CombinedInspectionResult inspectionResult, out UserInfo userInfo)
        {
            ImportedImagePackage package;
            inspectionResult = null;
            userInfo = null;
            // Short-circuits, so the converter runs only on a successful import with a package; it
            // also receives the stored timestamp from info.
            return _host.ImportImage(info.Handle, out package) && package != null
                && SCFInspectionConverter.BuildInspectionResult(package, out userInfo, out inspectionResult, info.TimeStamp);
        }

        public bool LockImageStore()
        {
            bool locked;
            // True only when the call went through and the host confirms the store is locked;
            // UnlockImageStore follows the same rule.
            return _host.LockImageStore(out locked) && locked;
        }

        public bool UnlockImageStore()
        {
            bool unlocked;
            return _host.UnlockImageStore(out unlocked) && unlocked;
        }

        public StoredOPMData GetOPMData()
        {
            return _host.LoadOPMData();
        }

        public bool DeleteOPMData()
        {
            return _host.DeleteOPMData();
        }

        public bool DeleteAllStoredData()
        {
            // Only the Success status counts; any other status gives false.
            return _host.ImportDeleteAll() == SmartFiberFileStatus.Success;
        }

        public bool DeleteStoredImage(StoredImageInfo info)
        {
            return _host.ImportDelete(info.Handle) == SmartFiberFileStatus.Success;
        }

        /// <summary>
        /// The handset deletes all its stored images with one command ("ALL").
        /// </summary>
        public bool SupportsFastDeleteAll
        {
            get { return true; }
        }

        /// <summary>
        /// Copies the files of the handset's log directory into destDir; the number copied.
        /// </summary>
        public int ImportLogs(string destDir)
        {
            // Does nothing if the folder already exists.
            Directory.CreateDirectory(destDir);
            var count = 0;
            foreach (var name in _host.GetDirectoryListing(LogDirectory))
            {
                // Only the file name is kept, so a listing entry that carries a path is still read
                // as LOG/name.
                var fileName = Path.GetFileName(name);
                var file = _host.GetFile(LogDirectory + "/" + fileName);
                // Entries whose read returns nothing or no data are skipped and not counted; for
                // example, three listed with one unreadable returns 2. Files of the same name
                // already in destDir are overwritten.
                if (file != null && file.Data != null)
                {
                    File.WriteAllBytes(Path.Combine(destDir, fileName), file.Data);
                    count++;
                }
            }
            return count;
        }

        public void DeleteLogs()
        {
            bool result;
            foreach (var name in _host.GetDirectoryListing(LogDirectory))
            {
                // Each delete's result is ignored, so one failed delete does not stop the rest.
                _host.DeleteFileorDirectory(out result, LogDirectory + "/" + Path.GetFileName(name));
            }
        }

        #endregion

        public bool UpdateInProgress
        {
            get { return _host.UpdateInProgress; }
            set { _host.UpdateInProgress = value; }
        }

        public string SerialNumber
        {
            get { return _host.SerialNumber; }
        }

        public string Label
        {
            get
            {
                string label;
                return _host.GetLabel(out label) ? label : null;
            }
        }

        public string UniqueID
        {
            // A null Label concatenates as empty, leaving the display name followed by a bare
            // underscore.
            get { return DisplayName + "_" + Label; }
        }

        public DateTime ManufacturingDate
        {
            get { return _host.ManufacturingDate; }
        }

        public DateTime OPMCalExpDate
        {
            get { return _host.OPMCalExpDate; }
        }

        public void ShowAdvancedDialog()
        {
            _host.ShowDiagnostics(true);
        }

        public bool NeedsUpdate
        {
            get { return _host.NeedsUpdate; }
        }

        public bool NeedsWifiUpdate
        {
            get { return _host.NeedsWifiUpdate; }
        }

        /// <summary>
        /// The handset's error code of its Wi-Fi update, or -1 when it did not answer.
        /// </summary>
        public int UpdateWifi()
        {
            int result;
            return _host.UpdateWifi(out result) ? result : -1;
        }

        public bool HostBusy
        {
            get { return _host.HostBusy; }
            set { _host.HostBusy = value; }
        }

        public event EventHandler ImageSavedOnDevice;

        #region Battery and power

        public int? BatteryLevelPercent
        {
            get { return _host.BatteryLevelPercent; }
        }

        public double? BatteryLevelVolts
        {
            get { return _host.BatteryLevelVolts; }
        }

        public BatteryStatus? BatteryStatus
        {
            // Combines charge state and health into one status through the shared converter, as
            // PacuDevice also does.
            get { return BatteryStatusConverter.FromDevice(_host.BatteryChargeState, _host.BatteryHealth); }
        }

        public AutoOffTime? AutoOffOnBattery
        {
            get { return _host.AutoOffOnBattery; }
            set { _host.AutoOffOnBattery = value; }
        }

        public AutoOffTime? AutoOffOnPower
        {
            get { return _host.AutoOffOnPower; }
            set { _host.AutoOffOnPower = value; }
        }

        public AutoOffTime? ScreensaverOnBattery
        {
            get { return _host.ScreensaverOnBattery; }
            set { _host.ScreensaverOnBattery = value; }
        }

        public AutoOffTime? ScreensaverOnPower
        {
            get { return _host.ScreensaverOnPower; }
            set { _host.ScreensaverOnPower = value; }
        }

        #endregion

        public string GetUserInfoFieldValue(UserInfoFieldID fieldID)
        {
            return _host.GetUserInfoFieldValue(fieldID);
        }

        public void SetUserInfoFieldValue(UserInfoFieldID fieldID, string value)
        {
            _host.SetUserInfoFieldValue(fieldID, value);
        }

        #region IProfileStore

        /// <summary>
        /// The profiles stored on the handset (read through its profile map of names to file handles, each file SCF
        /// profile text), for its microscope.
        /// </summary>
        public IEnumerable<InspectionProfile> GetProfiles()
        {
            var profiles = new List<InspectionProfile>();
            lock (_profileHandles)
            {
                // Rebuilt from scratch on each load, so handles of profiles no longer on the
                // handset do not linger.
                _profileHandles.Clear();
                // no map when the handset is gone while its profiles load
                foreach (var handle in (_host.LoadProfileMap() ?? new Dictionary<string, string>()).Values)
                {
                    var file = _host.LoadProfile(handle);
                    if (file != null && file.Data != null)
                    {
                        // The file handle is stored with the profile and in the map under the
                        // profile's UID.
                        var profile = new InspectionProfile(SmartFiberFile.ParseProfileData(file.Data), handle);
                        // LogicalPCM must be set before this runs: its microscope type is the key
                        // for both flags, and a null microscope throws here.
                        profile.Metadata.IsAssociated[LogicalPCM.MicroscopeType] = profile.Metadata.IsActive[LogicalPCM.MicroscopeType] = true;
                        _profileHandles[profile.UID] = handle;
                        profiles.Add(profile);
                    }
                }
            }
            return profiles;
        }

        public event EventHandler ChangesCommitted;

        public void CommitChanges(IEnumerable<InspectionProfile> savedProfiles, IEnumerable<InspectionProfile> deletedProfiles)
        {
            lock (_profileHandles)
            {
                string handle;
                foreach (var profile in deletedProfiles)
                {
                    // Deletes come first. A profile not loaded from this handset has no handle and
                    // is skipped.
                    if (_profileHandles.TryGetValue(profile.UID, out handle))
                    {
                        _host.DeleteProfile(handle);
                        _profileHandles.Remove(profile.UID);
                    }
                }
                foreach (var profile in savedProfiles)
                {
                    var data = new MemoryStream();
                    profile.WriteTo(data);
                    // For a profile not in the map, handle is left null, so it is saved without an
                    // existing handle.
                    _profileHandles.TryGetValue(profile.UID, out handle);
                    _host.SaveProfile(new SmartFiberFile(profile.Name, data.ToArray()), handle);
                }
            }
            // Raised after the lock is released.
            var handler = ChangesCommitted;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion

        #region IDataStorageDevice

        /// <summary>
        /// The key under which this storage device is looked up is the interface, not the class.
        /// </summary>
        public Type SpecificDeviceTypeKey
        {
            get { return typeof(IOrcaDevice); }
        }

        public object ActualDevice
        {
            get { return this; }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            // Copying the handler to a local first means an unsubscribe between the check and the
            // call cannot leave it null.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
