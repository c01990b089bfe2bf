/*
 * Application settings the user can change, grouped into microscope, OPM, selections, reporting
 * and sync sections. Each section reports changes through both INotifyPropertyChanged and
 * INotifySettingChanged. The root also holds lists of registered modules and paired devices, and
 * maps that record which firmware and software notices to skip.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using EVTARA.FIT.FiberChek.Microscopes;
using XmlObjectMapping.TreeSettings;

namespace EVTARA.FIT.FiberChek.NEW.Settings
{
    /// <summary>
    /// Where a report is shown after archiving. Modal and Always are aliases equal to FCPro, and
    /// Never equals None.
    /// </summary>
    public enum ReportDisplay
    {
        FCPro,
        IE,
        DefaultBrowser,
        None,
        BackToLive,
        Modal = FCPro,
        Always = FCPro,
        Never = None
    }

    /// <summary>
    /// How reports are produced. SOR is an alias with the same value as Manual.
    /// </summary>
    public enum ReportingMethod
    {
        Manual,
        QuickSave,
        Auto,
        AutoIfPass,
        None,
        SOR = Manual
    }

    /// <summary>
    /// Which sync server to use. BaseUrl in the sync settings holds a URL as a separate value.
    /// </summary>
    public enum StrataSyncServerType
    {
        Default,
        Europe,
        Custom
    }


    /// <summary>
    /// FiberChekPro's user credentials.  Contains all user selectable/changeable information
    /// that is application specific. (Not OS specific).
    /// </summary>
    public interface IFCProAppSettings : INotifyPropertyChanged, INotifySettingChanged
    {
        IMicroscope Microscope { get; }
        IOPM OPM { get; }
        ISelections Selections { get; }
        IReporting Reporting { get; }
        /// <summary>
        /// Maps a string key to a string, recording firmware upgrades to skip.
        /// </summary>
        IDictionary<string, string> SkipFWUpgradeMap { get; }
        ObservableCollection<string> RegistredDeviceModules { get; }
        bool AutoCheckForSoftwareUpdates { get; set; }
        string SkipNotifySWUpdateVersion { get; set; }
        /// <summary>
        /// Maps a string key to a boolean for notices about results with no pass or fail.
        /// </summary>
        IDictionary<string, bool> SkipNotifyNoPassFailMap { get; }

        /// <summary>
        /// Observable, so bound views can follow added or removed probe entries.
        /// </summary>
        ObservableCollection<string> BTUpdatedProbes { get; }
        ObservableCollection<string> PairedTantorWAPs { get; }

        IStrataSync StrataSync { get; }
    }


    public interface IReporting : INotifyPropertyChanged, INotifySettingChanged
    {
        ReportLayout Layout { get; set; }
        ReportFormat Format { get; set; }
        ReportDisplay DisplayAfterArchive { get; set; }
        ReportingMethod Method { get; set; }
        string Folder { get; set; }
        bool SaveSupportFiles { get; set; }
        bool EnableScratchView { get; set; }
        bool LinkOPMWithReport { get; set; }
        bool PasswordProtectPDF { get; set; }
        bool AutoIncrementFiberID { get; set; }
        bool GenerateDetailedReports{ get; set; }
        bool MergeDetailsToOneDoc { get; set; }

    }

    public interface ISelections : INotifyPropertyChanged, INotifySettingChanged
    {
        string Microscope { get; set; }

        IDictionary<MicroscopeType, string> MicTypeToProfNameMap { get; }
        /// <summary>
        /// A two-level lookup: first by microscope name, then by FiberType, to a string.
        /// </summary>
        IDictionary<string, IDictionary<FiberType, string>> MicNameToCalsMap { get; }

        /// <summary>
        /// Live and inspected magnifications are chosen separately.
        /// </summary>
        MagnificationType PreferredLiveMag { get; set; }
        MagnificationType PreferredInspectedMag { get; set; }
        bool ShowScratchView { get; set; }
        bool ShowOverlays { get; set; }
    }

    public interface IMicroscope : INotifyPropertyChanged, INotifySettingChanged
    {
        IAutoFocus AutoFocus { get; }
        /// <summary>
        /// Uses a ButtonBehavior type nested in MicroscopeBase.
        /// </summary>
        MicroscopeBase.ButtonBehavior CaptureButtonBehavior { get; set; }
        bool IsAutoCenterOn { get; set; }
        IP5000i P5000i { get; }
        ICentration Centration { get; }
        bool EnableFocusLimitsEditor { get; set; }
    }

    /// <summary>
    /// OPM settings for this namespace. It adds log and import file locations, auto-logging, and
    /// speech to the read-only timing values.
    /// </summary>
    public interface IOPM : INotifyPropertyChanged, INotifySettingChanged
    {
        string LogFileDir { get; set; }
        string LogFileBaseName { get; set; }
        string ImportFileDir { get; set; }
        string ImportFileBaseName { get; set; }
        /// <summary>
        /// An observable collection here, so the available intervals can change at runtime.
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<System.TimeSpan> AvailableAutoLogIntervals { get; }
        bool IsAutoLoggingEnabled { get; set; }
        /// <summary>
        /// Set separately from IsAutoLoggingEnabled above.
        /// </summary>
        System.TimeSpan AutoLoggingInterval { get; set; }
        /// <summary>
        /// These four timing values can only be read and are given in milliseconds, as their names
        /// state.
        /// </summary>
        int BriefButtonPressDurMS { get; }
        int ButtonHoldDurMS { get; }
        int RequestReadingIntervalMS { get; }
        int PauseReadingDurMS { get; }
        bool IsSpeechEnabled { get; set; }
        string SelectedVoice { get; set; }
    }

    public interface IP5000i : INotifyPropertyChanged, INotifySettingChanged
    {
        /// <summary>
        /// A single flag for the P5000i about finding defects outside the zones.
        /// </summary>
        bool FindDefectsOutsizeZones { get; set; }
    }

    /// <summary>
    /// Sync server settings: the server type and a base URL, both settable, with nothing here
    /// linking one to the other.
    /// </summary>
    public interface IStrataSync : INotifyPropertyChanged, INotifySettingChanged
    {
        StrataSyncServerType ServerType { get; set; }
        string BaseUrl { get; set; }
    }
}
