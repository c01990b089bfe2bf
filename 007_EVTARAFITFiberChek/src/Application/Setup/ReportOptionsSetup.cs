/*
 * Backs a setup page for archiving and report options, where the user edits a cloned copy of the
 * reporting settings and picks which user-info fields make up an archive file name. Changes to the
 * clone are forwarded as property-change notifications under the page's own property names. Moving
 * fields in the chooser, editing field values, changing the separator and adding or removing
 * custom fields all rebuild a sample file name. CommitChanges copies the clone into the real
 * settings and saves field order, active flags and separator through the user-info store.
 * DoDispose detaches every handler attached in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.Logging;
using XmlObjectMapping.TreeSettings;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
    public class ReportOptionsSetup : SetupGroup, IReportOptionsSetup
    {
        #region Private Fields

        /// <summary>
        /// Tokens for the event-service handlers added in the constructor; DoDispose calls
        /// RemoveHandler on each one.
        /// </summary>
        private List<IAddHandlerToken> _eventTokens = new List<IAddHandlerToken>();

        /// <summary>
        /// The cloned settings that the page binds to and edits; _settings is only written in
        /// CommitChanges.
        /// </summary>
        private IReporting _currentSettings;
        private IReporting _settings;

        /// <summary>
        /// The left list holds inactive fields and the right list holds active fields; the order of
        /// the right list sets the order of parts in the file name.
        /// </summary>
        private LeftRightChooser<InfoField> _fieldChooser;

        private UserInfo _userInfo;
        private IUserInfoStore _userInfoStore;

        private FieldSeparator _fieldSeparator;

        private Dictionary<string, InfoField> _fieldMap;

        /// <summary>
        /// Custom fields reported by the event service since construction. Reference equality keeps
        /// two distinct InfoField objects apart even if they compare equal. These sets are never
        /// cleared, so each reset re-applies every earlier add and remove.
        /// </summary>
        private Set<InfoField> _addedFields = new Set<InfoField>(new ReferenceEqualityComparer<InfoField>());
        private Set<InfoField> _removedFields = new Set<InfoField>(new ReferenceEqualityComparer<InfoField>());

        #endregion

        #region Constructor
        public ReportOptionsSetup(IEventScope eventSvc, ILoggerFactory loggerFactory, IUserInfoStore userInfoStore, IReporting settings)
            : base(new LocalizedString("Archiving Options"), eventSvc, loggerFactory, EventIDs.Window.SoftwareSetupPreviewClosed.FullName(), EventIDs.Window.SoftwareSetupClosed.FullName())
        {
            _settings = settings;

            // create a modifiable copy - it needs to be for the window (so we can cancel without affecting the real settings)
            _currentSettings = MiscUtils.Cast<IReporting>(((ITreeSettingsNode)settings).Clone());

            // The handler is attached to the clone, so only edits made on this page raise
            // notifications.
            _currentSettings.SettingChanged += settings_SettingChanged;

            _userInfoStore = userInfoStore;
            _userInfo = _userInfoStore.GetUserInfo();
            _userInfo.CustomFieldAdded += userInfo_CustomFieldsChanged;
            _userInfo.CustomFieldRemoved += userInfo_CustomFieldsChanged;

            // get notified when these change so we can re-add to the list if the window is still open
            IAddHandlerToken token = eventSvc.GetEvent<InfoField>("EventID_CustomFieldAdded").AddHandler(OnCustomFieldAdded);
            _eventTokens.Add(token);
            token = eventSvc.GetEvent<InfoField>("EventID_CustomFieldRemoved").AddHandler(OnCustomFieldRemoved);
            _eventTokens.Add(token);

            // Active fields go to the right list and inactive ones to the left; a field that fails
            // IsValidFileNameField appears in neither list.
            var available = from f in _userInfo.Fields where (f.IsActive && f.IsValidFileNameField) orderby f.SortIndex select f;
            var chosen = from f in _userInfo.Fields where (!f.IsActive && f.IsValidFileNameField) orderby f.SortIndex select f;
            _fieldChooser = new LeftRightChooser<InfoField>(chosen, available, loggerFactory);
            ((INotifyCollectionChanged)_fieldChooser.RightItems).CollectionChanged += activeFields_CollectionChanged;

            // we want to know when the values change so we can rebuild our example
            foreach (var f in _userInfo.Fields)
            {
                f.PropertyChanged += infoField_PropertyChanged;
            }

            // don't raise any property changes here, cuz that will confuse the clients of this class
            _fieldSeparator = FieldSeparator.Space;
            // Maps each separator's string value to its enum member. If the stored value matches
            // no key, the separator stays Space.
            Dictionary<string, FieldSeparator> dict = Enum.GetValues(typeof(FieldSeparator)).Cast<FieldSeparator>().ToDictionary(e => e.StringValue());
            if (dict.ContainsKey(_userInfo.FieldSeparatorField.Value))
            {
                _fieldSeparator = dict[_userInfo.FieldSeparatorField.Value];
            }

            // Sets FileNameExample once the chooser and separator are ready, so bindings get a
            // value from the start.
            BuildNameExample();
        }
        #endregion

        #region IReportOptionsSetup Members

        public IReporting Settings
        {
            get { return _currentSettings; }
        }

        public ILeftRightChooser<InfoField> FieldChooser
        {
            get { return _fieldChooser; }
        }

        public FieldSeparator FieldSeparator
        {
            get
            {
                return _fieldSeparator;
            }
            set
            {
                // Notifies only on a real change. The value is raised under two property names and
                // triggers a rebuild, because the separator also appears in the example.
                if (_fieldSeparator != value)
                {
                    _fieldSeparator = value;
                    NotifyPropertyChanged("FieldSeparator");
                    NotifyPropertyChanged("AutoNamingSeparator");
                    BuildNameExample();
                }
            }
        }

        public string FileNameExample
        {
            get;
            private set;
        }

        /// <summary>
        /// Five leaf paths are raised under their own names, while Format and Folder are renamed to
        /// FileFormat and ArchiveDirectory. Any other path raises nothing.
        /// </summary>
        void settings_SettingChanged(ITreeSettingsNode sender, string pathToLeaf)
        {
            switch (pathToLeaf)
            {
                case "Method":
                case "Layout":
                case "SaveSupportFiles":
                case "EnableScratchView":
                case "DisplayAfterArchive":

                    NotifyPropertyChanged(pathToLeaf);
                    break;

                case "Format":

                    NotifyPropertyChanged("FileFormat");
                    break;

                case "Folder":

                    NotifyPropertyChanged("ArchiveDirectory");
                    break;
            }
        }
        private void activeFields_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BuildNameExample();
        }

        private void infoField_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to Value matters, because the example uses field values.
            if (e.PropertyName == "Value")
            {
                BuildNameExample();
            }
        }

        private void OnCustomFieldAdded(CATEventArgs<InfoField> e)
        {
            OnCustomFieldAddOrRemove(e.Arg, true);
        }

        private void OnCustomFieldRemoved(CATEventArgs<InfoField> e)
        {
            OnCustomFieldAddOrRemove(e.Arg, false);
        }

        /// <summary>
        /// ApplyFieldActiveAndSort runs first so IsActive and SortIndex hold the user's unsaved
        /// arrangement before the lists are rebuilt. Each tracked added field is then appended to
        /// the list matching its IsActive flag, and each tracked removed field is taken out of that
        /// list. For example, a removed field with IsActive true is dropped from the right list.
        /// </summary>
        private void OnCustomFieldAddOrRemove(InfoField field, bool added)
        {
            ApplyFieldActiveAndSort();

            List<InfoField> available = (from f in _userInfo.Fields where (f.IsActive && f.IsValidFileNameField) select f).ToList();
            List<InfoField> chosen = (from f in _userInfo.Fields where (!f.IsActive && f.IsValidFileNameField) select f).ToList();

            if (added)
            {
                _addedFields.Add(field);
                _removedFields.Remove(field);
            }
            else
            {
                _addedFields.Remove(field);
                _removedFields.Add(field);
            }

            foreach (InfoField f in _addedFields)
            {
                if (f.IsActive)
                {
                    available.Add(f);
                }
                else
                {
                    chosen.Add(f);
                }
            }

            foreach (InfoField f in _removedFields)
            {
                if (f.IsActive)
                {
                    available.Remove(f);
                }
                else
                {
                    chosen.Remove(f);
                }
            }

            // Both lists are sorted by the SortIndex values just written, so the user's ordering
            // survives the reset.
            _fieldChooser.ResetCollections(chosen.OrderBy(f => f.SortIndex), available.OrderBy(f => f.SortIndex));
            ((INotifyCollectionChanged)_fieldChooser.RightItems).CollectionChanged += activeFields_CollectionChanged;
            BuildNameExample();
        }

        private void userInfo_CustomFieldsChanged(object sender, EventArgs e)
        {
            // Follows the same steps as OnCustomFieldAddOrRemove, but without the tracked add and
            // remove sets.
            ApplyFieldActiveAndSort();

            var available = from f in _userInfo.Fields where (f.IsActive && f.IsValidFileNameField) orderby f.SortIndex select f;
            var chosen = from f in _userInfo.Fields where (!f.IsActive && f.IsValidFileNameField) orderby f.SortIndex select f;
            _fieldChooser.ResetCollections(chosen, available);
            ((INotifyCollectionChanged)_fieldChooser.RightItems).CollectionChanged += activeFields_CollectionChanged;
            BuildNameExample();
        }

        private void BuildNameExample()
        {
            // Guards against a call made before the clone exists.
            if (_currentSettings == null)
            {
                return;
            }

            var choices = new List<string>();
            foreach (InfoField field in _fieldChooser.RightItems)
            {
                // The Fiber ID entry is formatted from _userInfo.FiberID with the separator string
                // rather than taken from the field's value. Other fields with a null or empty
                // value are skipped.
                if (field.Name == "Fiber ID")
                {
                    choices.Add(_userInfo.FiberID.ToString(FieldSeparator.StringValue()));
                }
                else if (!String.IsNullOrEmpty(field.Value))
                {
                    string sub = field.Value;
                    // Each part is capped at 30 characters, so a 40-character value keeps its
                    // first 30.
                    if (sub.Length > 30)
                        sub = sub.Substring(0, 30);
                    choices.Add(sub);
                }
            }
            // With Space as the separator and parts "Site A" and "abc", the joined text is "Site A
            // abc". That text then goes to MakeValidFileName with "_" as its second argument.
            this.FileNameExample = MiscUtils.MakeValidFileName(String.Join(FieldSeparator.StringValue(), choices.ToArray()), "_");
            NotifyPropertyChanged("FileNameExample");
        }

        public override void CommitChanges()
        {
            // These two values are copied from the real settings into the clone before CopyFrom,
            // so committing keeps their real values instead of whatever the clone held.
            _currentSettings.LinkOPMWithReport = _settings.LinkOPMWithReport;
            _currentSettings.AutoIncrementFiberID = _settings.AutoIncrementFiberID;
            ((ITreeSettingsNode)_settings).CopyFrom((ITreeSettingsNode)_currentSettings);

            // Writes the chooser's order and active state into the fields before the user info is
            // saved.
            ApplyFieldActiveAndSort();

            _userInfo.FieldSeparatorField.Value = _fieldSeparator.StringValue();

            _userInfoStore.PutUserInfo(_userInfo);
        }

        /// <summary>
        /// Each field's list position becomes its SortIndex. Right-list fields become active and
        /// left-list fields become inactive. For example, a right list [A, B] and a left list [C]
        /// give A=0 active, B=1 active and C=0 inactive.
        /// </summary>
        private void ApplyFieldActiveAndSort()
        {
            for (int i = 0; i < _fieldChooser.RightItems.Count; i++)
            {
                _fieldChooser.RightItems[i].SortIndex = i;
                _fieldChooser.RightItems[i].IsActive = true;
            }
            for (int i = 0; i < _fieldChooser.LeftItems.Count; i++)
            {
                _fieldChooser.LeftItems[i].SortIndex = i;
                _fieldChooser.LeftItems[i].IsActive = false;
            }
        }

        #endregion

        #region Validation
        public event EventHandler<ValidationFailedEventArgs> ValidationFailed;

        /// <summary>
        /// Checks for an empty folder first, then checks whether the path is valid. On a failure,
        /// it raises ValidationFailed keyed to "Settings.Folder" and returns false. The method
        /// still returns false when no handler is attached.
        /// </summary>
        public bool ValidateInputs()
        {
            string error = null;
            if (String.IsNullOrEmpty(_currentSettings.Folder))
            {
                error = TranslationTables.Lookup("EmptyDirectoryError");
            }
            else if (!MiscUtils.IsValidPath(_currentSettings.Folder))
            {
                error = String.Format(TranslationTables.Lookup("InvalidDirectoryError"), _currentSettings.Folder);
            }

            if (error != null)
            {
                if (ValidationFailed != null)
                {
                    ValidationFailed(this, new ValidationFailedEventArgs("Settings.Folder", error));
                }
                return false;
            }
            return true;
        }
        #endregion



        protected override void DoDispose()
        {
            // disconnect us from field change events
            if (_userInfo != null)
            {
                // Detaches from the fields currently in _userInfo.Fields.
                foreach (var f in _userInfo.Fields)
                {
                    f.PropertyChanged -= infoField_PropertyChanged;
                }

                _userInfo.CustomFieldAdded -= userInfo_CustomFieldsChanged;
                _userInfo.CustomFieldRemoved -= userInfo_CustomFieldsChanged;
            }

            // unregister the events
            foreach (IAddHandlerToken token in _eventTokens)
            {
                // Removes the custom-field handlers added through the event service in the
                // constructor.
                token.RemoveHandler();
            }
        }
    }

    /// <summary>
    /// A setup group that carries only a name and has nothing to save, so CommitChanges does
    /// nothing.
    /// </summary>
    public class NoOpSetupGroup : SetupGroup
    {
        public NoOpSetupGroup(string name, IEventScope eventScope, ILoggerFactory loggerFactory)
            : base((LocalizedString)name, eventScope, loggerFactory, EventIDs.Window.SoftwareSetupPreviewClosed.FullName(), EventIDs.Window.SoftwareSetupClosed.FullName())
        {

        }

        public override void CommitChanges()
        {
            // no-op
        }
    }
}
