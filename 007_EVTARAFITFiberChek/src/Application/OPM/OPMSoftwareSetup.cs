using System;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.Logging;
using XmlObjectMapping.TreeSettings;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
    /// <summary>
    /// The OPM page of the software setup: readings logging (auto logging, interval, log file base name) on a copy of
    /// the OPM settings, and whether OPM readings are linked with the fiber analysis report; both are kept on commit.
    /// </summary>
    public class OPMSoftwareSetup : SetupGroup
    {
        private IOPM _settings;
        private IOPM _currentSettings;
        private IReporting _reporting;
        private bool _linkOPMWithReport;

        public OPMSoftwareSetup(IEventScope eventScope, ILoggerFactory loggerFactory, IOPM settings, IReporting reporting, string[] availableVoices)
            : base(new LocalizedString("OPM"), eventScope, loggerFactory, EventIDs.Window.SoftwareSetupPreviewClosed.FullName(), EventIDs.Window.SoftwareSetupClosed.FullName())
        {
            _settings = settings;
            _currentSettings = MiscUtils.Cast<IOPM>(((ITreeSettingsNode)settings).Clone());
            _currentSettings.SettingChanged += settings_SettingChanged;
            _reporting = reporting;
            _linkOPMWithReport = reporting.LinkOPMWithReport;
            AvailableVoices = availableVoices;
        }

        public IOPM Settings
        {
            get { return _currentSettings; }
        }

        public string[] AvailableVoices { get; private set; }

        public bool LinkOPMWithReport
        {
            get { return _linkOPMWithReport; }
            set
            {
                if (_linkOPMWithReport != value)
                {
                    _linkOPMWithReport = value;
                    NotifyPropertyChanged("LinkOPMWithReport");
                }
            }
        }

        /// <summary>
        /// The name a readings log started today gets, e.g. "OPMLog_20240131.csv".
        /// </summary>
        public string LogFileNamePreview
        {
            get { return _currentSettings.LogFileBaseName + "_" + DateTime.Now.ToString("yyyyMMdd") + ".csv"; }
        }

        private void settings_SettingChanged(ITreeSettingsNode sender, string pathToLeaf)
        {
            if (pathToLeaf == "LogFileBaseName")
            {
                NotifyPropertyChanged("LogFileNamePreview");
            }
        }

        public override void CommitChanges()
        {
            ((ITreeSettingsNode)_settings).CopyFrom((ITreeSettingsNode)_currentSettings);
            _reporting.LinkOPMWithReport = _linkOPMWithReport;
        }

        protected override void DoDispose()
        {
            _currentSettings.SettingChanged -= settings_SettingChanged;
        }
    }
}
