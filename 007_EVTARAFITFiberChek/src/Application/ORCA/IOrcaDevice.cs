/*
 * Describes a physical ORCA device as the application sees it. The members cover connection and
 * identity, the logical OPM and microscope it can act as, firmware, language and clock, and stored
 * images, inspections and OPM data. They also cover logs, battery and power timeouts, and user
 * info fields. The device also acts as a profile store and as a data storage device. Retrieval
 * methods return a bool for success and hand data back through out parameters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.FiberChek.Application.Import;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.SmartClassFiber;

namespace EVTARA.FIT.FiberChek.Application.ORCA
{
    /// <summary>
    /// Interface for a physical ORCA device.
    /// </summary>
    public interface IOrcaDevice
        : IProfileStore,
          IDataStorageDevice,
          INotifyPropertyChanged
    {
        object ConnectionPathID { get; }
        bool IsConnected { get; }
        string DisplayName { get; }
        OrcaDeviceType DeviceType { get; }

        EVTARA.FIT.FiberChek.Application.OPM.IOPMDevice LogicalOPM { get; }
        EVTARA.FIT.FiberChek.Microscopes.SCFMicroscope LogicalPCM { get; }
        /// <summary>
        /// Settable, taking one of NONE, OPM or PCM.
        /// </summary>
        OrcaLogicalDevice LogicalDeviceMode { get; set; }

        bool SetDeviceLanguage(CultureInfo locale);

        string DeviceHardwareAssembly { get; }
        string DeviceHardwareVersion { get; }
        Version DeviceFirmwareVersion { get; }
        Version LatestAvailableVersion { get; }

        DateTime CurrentDateTime { get; }
        ICATCommand SyncDateTime { get; }

        IList<StoredImageInfo> GetStoredImageInfos();
        IDictionary<string, StoredGroupInfo> GetStoredGroupInfos();
        bool ImportConnectorMetaData(string handle, out StorageMetadata metadata);
        /// <summary>
        /// One handle yields three images through out parameters: low magnification, high
        /// magnification and a single image.
        /// </summary>
        bool ImportImage(string handle,
            out EVTARA.FIT.FiberChek.Graphix.FCProImage lowMag,
            out EVTARA.FIT.FiberChek.Graphix.FCProImage highMag,
            out EVTARA.FIT.FiberChek.Graphix.FCProImage singleImage);
        bool ImportInspection(StoredImageInfo info,
            out EVTARA.FIT.FiberChek.Inspection.CombinedInspectionResult inspectionResult,
            out EVTARA.FIT.FiberChek.Database.UserInfo userInfo);
        /// <summary>
        /// Locking and unlocking the stored image set each report success as a bool.
        /// </summary>
        bool LockImageStore();
        bool UnlockImageStore();

        StoredOPMData GetOPMData();
        bool DeleteOPMData();
        bool DeleteAllStoredData();
        bool DeleteStoredImage(StoredImageInfo info);

        bool UpdateInProgress { get; set; }

        string SerialNumber { get; }
        string Label { get; }
        string UniqueID { get; }
        DateTime ManufacturingDate { get; }

        CultureInfo CurrentLanguage { get; }
        IList<CultureInfo> GetDeviceLanguages();

        void ShowAdvancedDialog();

        DateTime OPMCalExpDate { get; }

        int ImportLogs(string destDir);
        void DeleteLogs();

        bool NeedsUpdate { get; }
        bool NeedsWifiUpdate { get; }
        int UpdateWifi();

        bool HostBusy { get; set; }

        event EventHandler ImageSavedOnDevice;

        /// <summary>
        /// Battery values are nullable, so null can mean no reading is available.
        /// </summary>
        int? BatteryLevelPercent { get; }
        double? BatteryLevelVolts { get; }
        BatteryStatus? BatteryStatus { get; }

        /// <summary>
        /// Auto-off and screensaver times are held separately for battery and external power, and
        /// each is nullable.
        /// </summary>
        AutoOffTime? AutoOffOnBattery { get; set; }
        AutoOffTime? AutoOffOnPower { get; set; }
        AutoOffTime? ScreensaverOnBattery { get; set; }
        AutoOffTime? ScreensaverOnPower { get; set; }

        string GetUserInfoFieldValue(UserInfoFieldID fieldID);
        void SetUserInfoFieldValue(UserInfoFieldID fieldID, string value);

        bool SupportsFastDeleteAll { get; }
    }
}
