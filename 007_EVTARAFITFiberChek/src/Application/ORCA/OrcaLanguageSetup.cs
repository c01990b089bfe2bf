/*
 * Lets the user choose one of an ORCA device's languages and write it to the device. The
 * constructor reads the device's current language, presets the selection to it and keeps the
 * device's language list. The UpdateDevice command is enabled only when that list has more than
 * one entry. Running it sets the language on the device, checks the result by reading the language
 * back, and shows either a success message or a warning.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.Applications.Utils;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Application.ORCA
{
    public class OrcaLanguageSetup : SetupGroup
    {
        public const string Status_Started = "Status_Started";
        public const string Status_Finished = "Status_Finished";
        public const string Status_FinishedWithError = "Status_FinishedWithError";

        private CultureInfo _selectedLang;
        private IEnumerable<CultureInfo> _cultures;
        private IOrcaDevice _device;
        private CATActionCommand _updateDeviceCmd;
        private INotificationService _noteSvc;
        private IMessageBoxService _msgBoxSvc;

        public event Action<string> UpdateStatus;

        public OrcaLanguageSetup(
            IEventScope eventScope,
            ILoggerFactory loggerFactory,
            INotificationService noteSvc,
            IOrcaDevice device,
            IMessageBoxService msgBoxSvc)
            : base((LocalizedString)"Language",
            eventScope,
            loggerFactory,
            EventIDs.Window.SoftwareSetupPreviewClosed.FullName(),
            EventIDs.Window.SoftwareSetupClosed.FullName())
        {
            ReferenceCounter.AddReference(this);
            _noteSvc = noteSvc;
            _device = device;
            _msgBoxSvc = msgBoxSvc;

            CurrentLanguage = _device.CurrentLanguage;
            SelectedLanguage = CurrentLanguage;
            // The returned sequence is stored as is; Count() below enumerates it once and
            // Languages hands out the same object.
            _cultures = _device.GetDeviceLanguages();

            _updateDeviceCmd = new CATActionCommand(this, "UpdateDevice", UpdateDeviceImp, null);
            // With zero or one language there is nothing to switch to, so the command stays
            // disabled.
            _updateDeviceCmd.CanExecuteStrategy.BaseValue = _cultures.Count() > 1;
        }

        public IEnumerable<CultureInfo> Languages
        {
            get
            {
                return _cultures;
            }
        }

        public CultureInfo CurrentLanguage
        {
            get;
            private set;
        }

        public CultureInfo SelectedLanguage
        {
            get
            {
                return _selectedLang;
            }
            set
            {
                // CultureInfo does not overload ==, so this compares references and a different
                // instance of the same culture still raises a change notification.
                if (_selectedLang != value)
                {
                    _selectedLang = value;
                    NotifyPropertyChanged("SelectedLanguage");
                }
            }
        }

        public ICATCommand UpdateDevice
        {
            get
            {
                return _updateDeviceCmd;
            }
        }

        private void UpdateDeviceImp()
        {
            bool success = true;
            // The busy item is posted before the device call and dismissed on both the success and
            // the failure path.
            var busy = _noteSvc.PostBusyItem("OrcaLanguageSetup.UpdateDevice", null);
            try
            {
                success = _device.SetDeviceLanguage(SelectedLanguage);
                var newLang = _device.CurrentLanguage;
                var expectedLang = SelectedLanguage;
                // Success needs both a true result from the device and a matching read-back name;
                // e.g. selecting "fr-FR" while the device reports "fr" counts as failure, and a
                // null on either side fails as well.
                success &= newLang != null && expectedLang != null && newLang.Name == expectedLang.Name;
            }
            catch (Exception e)
            {
                success = false;
                Logger.Error(
                    string.Format(
                        "Caught exception of type {0} while changing device language.",
                        e.GetType().Name),
                    e);
            }

            busy.Dismiss();
            if (success)
            {
                // CurrentLanguage follows the selection only on success; after a failure
                // SelectedLanguage keeps the user's choice and differs from CurrentLanguage.
                CurrentLanguage = SelectedLanguage;
                NotifyPropertyChanged("CurrentLanguage");
                _msgBoxSvc.Show("Language successfully changed.");
            }
            else
            {
                _msgBoxSvc.Show(
                    "Failed to set device language.",
                    MessageBoxResponse.Okay,
                    MessageBoxType.Warning);
            }
        }

        /// <summary>
        /// The language is applied immediately by the UpdateDevice command, so there is nothing to
        /// write on commit.
        /// </summary>
        public override void CommitChanges()
        {
        }
    }
}
