/*
 * Holds one instrument's identity, firmware, calibration and job details for sync, built from an
 * optical power meter, another device kind, a microscope or the running application, or copied
 * from another device. Setting ImportDirPath or BaseDirPath recomputes SyncDirPath, which ends up
 * equal to the base path. writeToFile stores every field except the two derived paths in a hidden
 * DeviceInfo.json under BaseDirPath\StrataSync. readFromFile restores them and recovers
 * BaseDirPath from where the file sits. addAuxDataFromFile overlays only the sync time, deploy
 * time and the two paths, and fillInUserInfo fills blank job fields from another UserInfo.
 */
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek;
using EVTARA.FIT.FiberChek.Application.ORCA;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Diagnostics;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.SST;
using System;
using System.IO;

namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    /// <summary>
    /// An implementation of IStrataSyncDevice
    /// </summary>
    public class StrataSyncDevice : IStrataSyncDevice
    {
        /// <summary>
        /// The path to the directory in which the Import Directory exists
        /// </summary>
        private string _importDirPath;

        /// <summary>
        /// The base path of the various StrataSync administrative directories
        /// </summary>
        private string _baseDirPath;

        /// <summary>
        /// The instrument model name
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// The instrument serial number
        /// </summary>
        public string SerialNo { get; set; }

        /// <summary>
        /// The unique instrument identifier
        /// </summary>
        public string UniqueID { get; set; }

        /// <summary>
        /// The software license key
        /// </summary>
        public string LicenseKey { get; set; }

        /// <summary>
        /// The MAC address
        /// </summary>
        public string MacAddress { get; set; }

        /// <summary>
        /// The firmware version
        /// </summary>
        public System.Version FirmwareVersion { get; set; }

        /// <summary>
        /// The hardware assembly
        /// </summary>
        public string HardwareAssembly { get; set; }

        /// <summary>
        /// The hardware version
        /// </summary>
        public string HardwareVersion { get; set; }

        /// <summary>
        /// The manufacturing date
        /// </summary>
        public string ManufacturingDate { get; set; }

        /// <summary>
        /// The calibration date
        /// </summary>
        public string CalibrationDate { get; set; }

        /// <summary>
        /// The user information
        /// </summary>
        public UserInfo UserInfo { get; set; }

        /// <summary>
        /// The date/time of the last successful sync
        /// </summary>
        public DateTimeOffset LastSuccessfulSync { get; set; }

        /// <summary>
        /// Deployment time stamp for the latst firmware deployment
        /// </summary>
        public string LatestFirmwareDeployTime { get; set; }

        /// <summary>
        /// The path to the Import Directory on the instrument
        /// </summary>
        public string ImportDirPath
        {
            get
            {
                return _importDirPath;
            }
            set
            {
                // Assigning the same value again does nothing, so SyncDirPath is re-derived only
                // on a real change; the field starts null, so a constructor's first assignment of
                // "" counts as a change.
                if (_importDirPath != value)
                {
                    _importDirPath = value;
                    // Although the import path triggers this, the derived value depends only on
                    // _baseDirPath, so changing ImportDirPath alone leaves SyncDirPath equal to
                    // the base path.
                    DeriveSyncDirPath();
                }
            }
        }

        /// <summary>
        /// Derives a new value for the Sync Directory path from the Base Directory path
        /// </summary>
        private void DeriveSyncDirPath()
        {
            // SyncDirPath is simply the base path; ImportDirPath plays no part in the result.
            SyncDirPath = _baseDirPath;
        }

        /// <summary>
        /// The base path of the various StrataSync administrative directories
        /// </summary>
        public string BaseDirPath
        {
            get
            {
                return _baseDirPath;
            }
            set
            {
                if (_baseDirPath != value)
                {
                    _baseDirPath = value;
                    // Any value assigned straight to SyncDirPath is overwritten here the next time
                    // either path changes.
                    DeriveSyncDirPath();
                }
            }
        }

        /// <summary>
        /// Path to the Sync Directory on the device
        /// </summary>
        public string SyncDirPath
        {
            get;
            set;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other"></param>
        public StrataSyncDevice(IStrataSyncDevice other)
        {
                // Plain field-by-field copy; SyncDirPath is not copied directly but re-derived
                // through the path setters below.
                Model = other.Model;
                SerialNo = other.SerialNo;
                UniqueID = other.UniqueID;
                LicenseKey = other.LicenseKey;
                MacAddress = other.MacAddress;
                FirmwareVersion = other.FirmwareVersion;
                HardwareAssembly = other.HardwareAssembly;
                HardwareVersion = other.HardwareVersion;
                ManufacturingDate = other.ManufacturingDate;
                CalibrationDate = other.CalibrationDate;
                // UserInfo is a class, since its members are assigned through the property, so the
                // copy shares the same instance: fillInUserInfo or readFromFile on either device
                // changes both.
                UserInfo = other.UserInfo;
                LastSuccessfulSync = other.LastSuccessfulSync;
                LatestFirmwareDeployTime = other.LatestFirmwareDeployTime;
                // Import path first, base path last, so SyncDirPath ends equal to
                // other.BaseDirPath.
                ImportDirPath = other.ImportDirPath;
                BaseDirPath = other.BaseDirPath;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="userInfo"></param>
	public StrataSyncDevice(UserInfo userInfo)
        {
            LicenseKey = "";
            // No MAC address is read from any source, so a fixed all-zero address string is
            // stored.
            MacAddress = "00:00:00:00:00:00";
            // The caller's object is kept, not copied, so later fills and reads on this device
            // change it in place.
            UserInfo = userInfo;
            // Both paths go through their setters: the fields start null, so "" is a change,
            // DeriveSyncDirPath runs and SyncDirPath becomes "".
            ImportDirPath = "";
            BaseDirPath = "";
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public StrataSyncDevice()
        {
            LicenseKey = "";
            MacAddress = "00:00:00:00:00:00";
            UserInfo = new UserInfo();
            ImportDirPath = "";
            BaseDirPath = "";
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="opmDevice">The OPM device</param>
	public StrataSyncDevice(IOPMDevice opmDevice)
        {
            // Enum names turn underscores into hyphens, e.g. PC_11A_Rev_C becomes "PC-11A-Rev-C".
            Model = opmDevice.DeviceType.ToString().Replace('_', '-');
            if (opmDevice.DeviceType == USBPowerMeter.DeviceType.PC_11A_Rev_C)
            {
                // The code assumes every device of this type also implements IPowerChekDevice;
                // otherwise the cast yields null and reading Label throws.
                IPowerChekDevice powerChekDevice = opmDevice as IPowerChekDevice;
                SerialNo = powerChekDevice.Label;
                DateTime d = powerChekDevice.ManufacturingDate;
                // Zero-padded year-month-day text: a four-digit year, then a two-digit month and
                // day, so month 3 becomes "03".
                ManufacturingDate = String.Format("{0:D4}-{1:D2}-{2:D2}",d.Year,d.Month,d.Day);
            }
            else
            {
                // Other meter types take the plain serial number string and leave
                // ManufacturingDate null.
                SerialNo = opmDevice.SerialNumberString;
            }
            UniqueID = opmDevice.UniqueID;
            LicenseKey = "";
            MacAddress = "00:00:00:00:00:00";
            FirmwareVersion = opmDevice.CurrentFirmwareVersion;
            UserInfo = new UserInfo();
            ImportDirPath = "";
            BaseDirPath = "";
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="orcaDevice"></param>
	public StrataSyncDevice(IOrcaDevice orcaDevice)
        {
            Model = orcaDevice.DeviceType.ToString().Replace('_', '-');
            SerialNo = orcaDevice.Label;
            UniqueID = orcaDevice.UniqueID;
            // SerialNo holds the device label, while LicenseKey holds the device's serial number.
            LicenseKey = orcaDevice.SerialNumber;
            MacAddress = "00:00:00:00:00:00";
            HardwareAssembly = orcaDevice.DeviceHardwareAssembly;
            HardwareVersion = orcaDevice.DeviceHardwareVersion;
            FirmwareVersion = orcaDevice.DeviceFirmwareVersion;
            DateTime mfd = orcaDevice.ManufacturingDate;
            ManufacturingDate = String.Format("{0:D4}-{1:D2}-{2:D2}", mfd.Year, mfd.Month, mfd.Day);
            DateTime caldate = orcaDevice.OPMCalExpDate;
            // CalibrationDate holds the OPM calibration expiry date, not the date calibration was
            // done.
            CalibrationDate = String.Format("{0:D4}-{1:D2}-{2:D2}", caldate.Year, caldate.Month, caldate.Day);
            UserInfo = new UserInfo();
            ImportDirPath = "";
            BaseDirPath = "";
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="scfDevice"></param>
	public StrataSyncDevice(SCFMicroscope scfDevice)
        {
            // The checks run in order and each may overwrite model, so the P-series checks win:
            // "FiberChek_P5000i" becomes "FiberChek-P5000i", then "P5000i", and no longer starts
            // with "FiberChek".
            string model = scfDevice.ShortName.Replace('_','-');
            if (model.Contains("P5000i"))
            {
                model = "P5000i";
            }
            if(model.Contains("P1000i"))
            {
                model = "P1000i";
            }
            // Any other name starting with "FiberChek" collapses to plain "FiberChek"; names
            // matching no check keep their hyphenated short name.
            if (model.StartsWith("FiberChek"))
            {
                model = "FiberChek";
            }
            Model = model;
            SerialNo = scfDevice.Label;
            UniqueID = scfDevice.UniqueID;
            LicenseKey = scfDevice.SerialNumber;
            MacAddress = "00:00:00:00:00:00";
            HardwareAssembly = scfDevice.HardwareAssembly;
            HardwareVersion = scfDevice.HardwareVersion;
            FirmwareVersion = scfDevice.FirmwareVersion;
            DateTime mfd = scfDevice.ManufacturingDate;
            ManufacturingDate = String.Format("{0:D4}-{1:D2}-{2:D2}", mfd.Year, mfd.Month, mfd.Day);
            UserInfo = new UserInfo();
            ImportDirPath = "";
            BaseDirPath = "";
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="appVersion">The Application version</param>
	public StrataSyncDevice(Version appVersion)
        {
            // Describes the application itself as a device, keyed by machine ID; LicenseKey and
            // MacAddress are not set here and stay null.
            Model = FCProAppInfo.AppName;
            SerialNo = FCProAppInfo.MachineID.ToString();
            // UniqueID is the serial with a fixed prefix, e.g. machine ID 42 gives SerialNo "42"
            // and UniqueID "FCM_42".
            UniqueID = "FCM_" + SerialNo;
            FirmwareVersion = appVersion;
            UserInfo = new UserInfo();
            ImportDirPath = "";
            BaseDirPath = "";
        }

        /// <summary>
        /// Any blank user info fields are filled in
        /// </summary>
        /// <param name="userInfo"></param>
        public void fillInUserInfo(UserInfo userInfo)
        {
            // Only fields that are null, empty or whitespace on this device are replaced;
            // non-blank values stay, and incoming values are copied as they are, even when blank.
            if (String.IsNullOrWhiteSpace(UserInfo.Company))
            {
                UserInfo.Company = userInfo.Company;
            }
            if (String.IsNullOrWhiteSpace(UserInfo.Address))
            {
                UserInfo.Address = userInfo.Address;
            }
            if (String.IsNullOrWhiteSpace(UserInfo.Customer))
            {
                UserInfo.Customer = userInfo.Customer;
            }
            if (String.IsNullOrWhiteSpace(UserInfo.Location))
            {
                UserInfo.Location = userInfo.Location;
            }
            if (String.IsNullOrWhiteSpace(UserInfo.Operator))
            {
                UserInfo.Operator = userInfo.Operator;
            }
            if (String.IsNullOrWhiteSpace(UserInfo.OperatorID))
            {
                UserInfo.OperatorID = userInfo.OperatorID;
            }
            if (String.IsNullOrWhiteSpace(UserInfo.JobID))
            {
                UserInfo.JobID = userInfo.JobID;
            }
            if (String.IsNullOrWhiteSpace(UserInfo.CableID))
            {
                UserInfo.CableID = userInfo.CableID;
            }
            if (String.IsNullOrWhiteSpace(UserInfo.ConnectorID))
            {
                UserInfo.ConnectorID = userInfo.ConnectorID;
            }
            if (String.IsNullOrWhiteSpace(UserInfo.JobComments))
            {
                UserInfo.JobComments = userInfo.JobComments;
            }
        }

        /// <summary>
        /// Writes data to a json file
        /// </summary>
        public void  writeToFile()
        {
            IPropertyMap dimaMap = new PropertyMap();
            // A fixed format version is stored with the data; readFromFile reads this key back.
            dimaMap.SetString("Version", "1.0.0.0");
            dimaMap.SetString("Model", Model);
            dimaMap.SetString("SerialNo", SerialNo);
            dimaMap.SetString("UniqueID", UniqueID);
            dimaMap.SetString("LicenseKey", LicenseKey);
            dimaMap.SetString("MacAddress", MacAddress);
            // A missing firmware version is written as the text "NA" instead of a null string.
            dimaMap.SetString("FirmwareVersion", FirmwareVersion != null ? FirmwareVersion.ToString() : "NA");
            dimaMap.SetString("HardwareAssembly", HardwareAssembly);
            dimaMap.SetString("HardwareVersion", HardwareVersion);
            dimaMap.SetString("ManufacturingDate", ManufacturingDate);
            dimaMap.SetString("CalibrationDate", CalibrationDate);
            dimaMap.SetString("Company", UserInfo.Company);
            dimaMap.SetString("Address", UserInfo.Address);
            dimaMap.SetString("Customer", UserInfo.Customer);
            dimaMap.SetString("Location", UserInfo.Location);
            dimaMap.SetString("Operator", UserInfo.Operator);
            dimaMap.SetString("OperatorID", UserInfo.OperatorID);
            dimaMap.SetString("JobID", UserInfo.JobID);
            dimaMap.SetString("CableID", UserInfo.CableID);
            dimaMap.SetString("ConnectorID", UserInfo.ConnectorID);
            dimaMap.SetString("JobComments", UserInfo.JobComments);
            dimaMap.SetDate("LastSuccessfulSync", LastSuccessfulSync);
            dimaMap.SetString("LatestFirmwareDeployTime", LatestFirmwareDeployTime);
            // BaseDirPath and SyncDirPath are not stored: readFromFile recovers the base from the
            // file's location and SyncDirPath is derived from it.
            dimaMap.SetString("ImportDirPath", ImportDirPath);

            // The file sits under the base directory, e.g. base "E:\" gives
            // "E:\StrataSync\DeviceInfo.json".
            string filePath = Path.Combine(BaseDirPath, "StrataSync", "DeviceInfo.json");
            // Each write marks the file hidden, so the old file is deleted first and the write
            // always creates a fresh file rather than overwriting a hidden one.
            if(File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            // No exception handling here: I/O failures from delete, write or attribute change
            // reach the caller, unlike the two read methods.
            SSTUtils.WriteJSON(dimaMap, filePath);
            FileInfo file = new FileInfo(filePath);
            // OR-ing in Hidden keeps any attributes the new file already has.
            file.Attributes |= FileAttributes.Hidden;
        }

        /// <summary>
        /// Reverses writeToFile: each missing or non-string key sets its field to "" (or another
        /// stated default) instead of keeping the old value.
        /// </summary>
        public void readFromFile(string filePath)
        {
            IPropertyMap propertyMap = new PropertyMap();
            // Fields are assigned in order, so if something throws midway, earlier fields hold new
            // values, later ones keep old ones, and the error is only logged.
            try
            {
                SSTUtils.ReadJSON(filePath, propertyMap);

                string version = 
                    (propertyMap.CanGetString("Version")) ? (propertyMap.GetString("Version")) : "";

                Model = (propertyMap.CanGetString("Model")) ? (propertyMap.GetString("Model")) : "";
                SerialNo =
                    (propertyMap.CanGetString("SerialNo")) ? (propertyMap.GetString("SerialNo")) : "";
                UniqueID =
                    (propertyMap.CanGetString("UniqueID")) ? (propertyMap.GetString("UniqueID")) : "";
                LicenseKey =
                    (propertyMap.CanGetString("LicenseKey")) ? (propertyMap.GetString("LicenseKey")) : "";
                MacAddress =
                    (propertyMap.CanGetString("MacAddress")) ? (propertyMap.GetString("MacAddress")) : "";
                FirmwareVersion =
                    MiscUtils.TryParseVersion((propertyMap.CanGetString("FirmwareVersion")) ? (propertyMap.GetString("FirmwareVersion")) : "");
                HardwareAssembly =
                    (propertyMap.CanGetString("HardwareAssembly")) ? (propertyMap.GetString("HardwareAssembly")) : "";
                HardwareVersion =
                    (propertyMap.CanGetString("HardwareVersion")) ? (propertyMap.GetString("HardwareVersion")) : "";
                ManufacturingDate =
                    (propertyMap.CanGetString("ManufacturingDate")) ? (propertyMap.GetString("ManufacturingDate")) : "";
                CalibrationDate =
                    (propertyMap.CanGetString("CalibrationDate")) ? (propertyMap.GetString("CalibrationDate")) : "";
                // Writes into the existing UserInfo object, so any instance shared with a caller
                // or a copied device changes too.
                UserInfo.Company =
                    (propertyMap.CanGetString("Company")) ? (propertyMap.GetString("Company")) : "";
                UserInfo.Address =
                    (propertyMap.CanGetString("Address")) ? (propertyMap.GetString("Address")) : "";
                UserInfo.Customer =
                    (propertyMap.CanGetString("Customer")) ? (propertyMap.GetString("Customer")) : "";
                UserInfo.Location =
                    (propertyMap.CanGetString("Location")) ? (propertyMap.GetString("Location")) : "";
                UserInfo.Operator =
                    (propertyMap.CanGetString("Operator")) ? (propertyMap.GetString("Operator")) : "";
                UserInfo.OperatorID =
                    (propertyMap.CanGetString("OperatorID")) ? (propertyMap.GetString("OperatorID")) : "";
                UserInfo.JobID =
                    (propertyMap.CanGetString("JobID")) ? (propertyMap.GetString("JobID")) : "";
                UserInfo.CableID =
                    (propertyMap.CanGetString("CableID")) ? (propertyMap.GetString("CableID")) : "";
                UserInfo.ConnectorID =
                    (propertyMap.CanGetString("ConnectorID")) ? (propertyMap.GetString("ConnectorID")) : "";
                UserInfo.JobComments =
                    (propertyMap.CanGetString("JobComments")) ? (propertyMap.GetString("JobComments")) : "";
                // A separate try ensures a bad date only resets this one field to the Unix epoch
                // and does not abort reading the remaining fields.
                try
                {
                    LastSuccessfulSync =
                        (propertyMap.CanGetDate("LastSuccessfulSync")) ? (propertyMap.GetDate("LastSuccessfulSync")) : DateTimeOffset.Parse("1970-01-01T00:00:00Z");
                }
                catch (Exception e)
                {
                    FCProCore.Logger.Error(e.Message.ToString());
                    LastSuccessfulSync = DateTimeOffset.Parse("1970-01-01T00:00:00Z");
                }
                LatestFirmwareDeployTime =
                    (propertyMap.CanGetString("LatestFirmwareDeployTime")) ? (propertyMap.GetString("LatestFirmwareDeployTime")) : "0";
                // Setting ImportDirPath re-derives SyncDirPath from the old base; the BaseDirPath
                // assignment below derives it again from the new one.
                ImportDirPath =
                    (propertyMap.CanGetString("ImportDirPath")) ? (propertyMap.GetString("ImportDirPath")) : "";

                // The base is everything before "StrataSync\DeviceInfo.json", e.g.
                // "E:\StrataSync\DeviceInfo.json" gives index 3 and base "E:\"; feeding that back
                // into writeToFile's Path.Combine yields the same file path.
                int index = filePath.IndexOf(Path.Combine("StrataSync", "DeviceInfo.json"));
                // If the file path does not contain that tail, index is -1 and Remove throws; the
                // outer catch logs it after all other fields are already set, and BaseDirPath is
                // left unchanged.
                BaseDirPath = filePath.Remove(index, filePath.Length - index);
            }
            catch (Exception e)
            {
                FCProCore.Logger.Error(e.Message.ToString());
            }
        }

        /// <summary>
        /// Overlays only the sync time, deploy time and paths onto an otherwise filled device, with
        /// the same defaults as readFromFile for missing keys.
        /// </summary>
        public void addAuxDataFromFile(string filePath)
        {
            IPropertyMap propertyMap = new PropertyMap();
            try
            {
                SSTUtils.ReadJSON(filePath, propertyMap);

                // As in readFromFile, a bad date falls back to the Unix epoch without stopping the
                // path updates below.
                try
                {
                    LastSuccessfulSync =
                        (propertyMap.CanGetDate("LastSuccessfulSync")) ? (propertyMap.GetDate("LastSuccessfulSync")) : DateTimeOffset.Parse("1970-01-01T00:00:00Z");
                }
                catch (Exception e)
                {
                    FCProCore.Logger.Error(e.Message.ToString());
                    LastSuccessfulSync = DateTimeOffset.Parse("1970-01-01T00:00:00Z");
                }
                LatestFirmwareDeployTime =
                    (propertyMap.CanGetString("LatestFirmwareDeployTime")) ? (propertyMap.GetString("LatestFirmwareDeployTime")) : "0";
                ImportDirPath =
                    (propertyMap.CanGetString("ImportDirPath")) ? (propertyMap.GetString("ImportDirPath")) : "";
                // BaseDirPath comes from its own key rather than from the file location, so a file
                // without that key sets it to "" and SyncDirPath becomes "" as well.
                BaseDirPath =
                    (propertyMap.CanGetString("BaseDirPath")) ? (propertyMap.GetString("BaseDirPath")) : "";
            }
            catch (Exception e)
            {
                FCProCore.Logger.Error(e.Message.ToString());
            }
        }
    }
}
