/*
 * Model for the software-setup language page. It lists the supported languages as cultures and
 * tracks either a chosen language or use of the PC default. On commit it saves that choice to the
 * UI settings and switches the application language. The constructor snapshots the initial
 * selection and PC-default flag, so CommitChanges can return early when neither has changed.
 * Subclasses do the actual switch in DoSetLanguage, after which a LanguageChanged event is raised
 * and the change is tracked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Logging;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.Analytics;


namespace EVTARA.FIT.FiberChek.Application.Setup
{
    public abstract class LanguageSetupBase : SetupGroup
    {
        public LanguageSetupBase(IEventScope eventScope, ILoggerFactory loggerFactory, IFCProUISettings uiSettings, IRuntimePropertyScope runtimeProperties) :
            base((LocalizedString)"Language", eventScope, loggerFactory, MiscUtils.FullName(EventIDs.Window.SoftwareSetupPreviewClosed),
                 MiscUtils.FullName(EventIDs.Window.SoftwareSetupClosed))
        {
            // Language code strings are sorted as strings and then each is turned into a
            // CultureInfo. A name that CultureInfo does not recognise throws here.
            var langs =
                (from l in TranslationTables.SupportedLanguages
                 orderby l
                 select new CultureInfo(l)).
                    ToList();

            // The match is by culture name. The result is null when the actual language is not in
            // the supported list.
            _selectedLang = (from c in langs where c.Name == TranslationTables.ActualLanguage select c).FirstOrDefault();

            _uiSettings = uiSettings;
            _cultures = langs;
            CurrentLanguage = _selectedLang;
            // An empty or missing Culture setting means the PC default is in use.
            _usePCDefault = String.IsNullOrEmpty(_uiSettings.Culture);

            _runtimeProperties = runtimeProperties;

            // Snapshots used only by CommitChanges' no-change check.
            _initSelectedLang = _selectedLang;
            _initUsePCDefault = _usePCDefault;
        }

        CultureInfo _selectedLang;
        IFCProUISettings _uiSettings;
        IEnumerable<CultureInfo> _cultures;
        bool _usePCDefault;
        private IRuntimePropertyScope _runtimeProperties;
        private CultureInfo _initSelectedLang;
        private bool _initUsePCDefault;

        protected abstract void DoSetLanguage(String langID);


        public IEnumerable<CultureInfo> Languages
        {
            get { return _cultures; }
        }

        public CultureInfo CurrentLanguage { get; private set; }

        public CultureInfo SelectedLanguage
        {
            get { return _selectedLang; }
            set
            {
                // CultureInfo has no == overload, so this is a reference comparison. It works
                // because selections come from the same instances in Languages.
                if(_selectedLang != value)
                {
                    _selectedLang = value;
                    NotifyPropertyChanged("SelectedLanguage");
                }
            }
        }

        public bool UsePCDefault
        {
            get { return _usePCDefault; }
            set 
            {
                if(_usePCDefault != value)
                {
                    _usePCDefault = value;
                    NotifyPropertyChanged("UsePCDefault");
                    // A second notification is raised under the name UsePCsLanguage so that
                    // bindings using that name refresh too.
                    NotifyPropertyChanged("UsePCsLanguage");
                }
            }
        }

        public override void CommitChanges()
        {
            if (_usePCDefault == _initUsePCDefault && _initSelectedLang == _selectedLang)
            {
                // no changes, time to leave
                return;
            }

            CultureInfo selectedLang = null;
            // For the PC default, the language is resolved from the "PCDefaultBestMatch" runtime
            // property, and an empty Culture is stored so the setting follows the PC. Otherwise
            // the chosen culture's name is stored.
            if(_usePCDefault)
            {
                selectedLang = _runtimeProperties.GetProperty<CultureInfo>("PCDefaultBestMatch");
                _uiSettings.Culture = string.Empty;
            }
            else
            {
                selectedLang = _selectedLang;
                _uiSettings.Culture = _selectedLang.Name;
            }

            // Settings are saved even when no switch happens. For example, turning on UsePCDefault
            // with the current language "en-US" and a best match of "en-US" changes Culture to
            // empty but raises no event.
            if(selectedLang.Name != CurrentLanguage.Name)
            {
                var currentLang = CurrentLanguage;
                DoSetLanguage(selectedLang.Name);
                // Raised on the root event scope after DoSetLanguage, carrying the new culture.
                _eventScope.Root.GetRaisableEvent<CultureInfo>(EventIDs.Application.LanguageChanged).RaiseEvent(selectedLang); //notify subscribe

                var kvp = new Dictionary<string, string>();

                // The sysLang entry is added only when the "PCDefault" property exists. It holds
                // an English display name, while oldLang and newLang hold culture names.
                var sysLang = _runtimeProperties.GetProperty<CultureInfo>("PCDefault");
                if (sysLang != null)
                {
                    kvp.Add("sysLang", sysLang.EnglishName);
                }

                kvp.Add("oldLang", currentLang.Name);
                kvp.Add("newLang", selectedLang.Name);

                ActivityMonitor.Instance.TrackEvent("Software Setup",
                    "Change Language",
                    kvp,
                    false);
            }
        }
    }
}
