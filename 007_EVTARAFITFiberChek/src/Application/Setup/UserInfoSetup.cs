/*
 * Provides setup groups that edit shared user info: Company Info and Job Info. UserInfoSetup loads
 * UserInfo from the store and copies its custom fields into a local list limited to two slots,
 * exposed as CustomUserField1 and CustomUserField2. Adding or removing a field updates the slots
 * and raises named custom-field events. CommitChanges replaces the stored custom fields with the
 * named ones from the list and writes the info back. JobInfoSetup also follows the reporting
 * method to lock or unlock fiber ID auto-increment, and validates the two custom field names.
 */
namespace EVTARA.FIT.FiberChek.Application.Setup
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    using EVTARA.FIT.Applications;
    using EVTARA.FIT.Applications.Events;
    using EVTARA.FIT.Applications.Setup;
    using EVTARA.FIT.Applications.Utils;
    using EVTARA.FIT.DotNetCommons;
    using EVTARA.FIT.FiberChek;
    using EVTARA.FIT.FiberChek.Database;
    using EVTARA.FIT.FiberChek.NEW.Settings;
    using EVTARA.FIT.Logging;

    using XmlObjectMapping.TreeSettings;

    // Handles Job Info and Company Info
    public class UserInfoSetup : SetupGroup
    {
        /// <summary>
        /// Event names used to obtain raisable events from the event scope for custom field
        /// additions and removals.
        /// </summary>
        internal const string EventID_CustomFieldAdded = "EventID_CustomFieldAdded";
        internal const string EventID_CustomFieldRemoved = "EventID_CustomFieldRemoved";

        /// <summary>
        /// Working copy of the custom fields; at most two entries are ever added here, mirrored by
        /// the two slot properties.
        /// </summary>
        protected IList<InfoField> customUserFields;

        protected UserInfo m_userInfo;

        protected IUserInfoStore _userInfoStore;

        protected IRaisableEvent<InfoField> _customFieldAddedEvent;
        protected IRaisableEvent<InfoField> _customFieldRemovedEvent;

        protected IReporting _reportingSettings;
        protected IReporting _currRepSettings;

        //
        // Constructor and initialization
        //

        public UserInfoSetup(
            IEventScope eventSvc,
            ILoggerFactory loggerFactory,
            IUserInfoStore userInfoStore,
            IReporting reportingSettings)
            : base(
                null,
                eventSvc,
                loggerFactory,
                MiscUtils.FullName(EventIDs.Window.SoftwareSetupPreviewClosed),
                MiscUtils.FullName(EventIDs.Window.SoftwareSetupClosed)
            )
        {
            ReferenceCounter.AddReference(this);

            _reportingSettings = reportingSettings;
            _currRepSettings = MiscUtils.Cast<ITreeSettingsNode>(_reportingSettings).Clone() as IReporting;

            _userInfoStore = userInfoStore;
            // Goes through the private setter, which fills the working field list and slots.
            UserInfo = _userInfoStore.GetUserInfo();

            _customFieldAddedEvent = eventSvc.GetRaisableEvent<InfoField>(EventID_CustomFieldAdded);
            _customFieldRemovedEvent = eventSvc.GetRaisableEvent<InfoField>(EventID_CustomFieldRemoved);
        }

        /// <summary>
        /// The base constructor passes a null name, so subclasses or callers set the group title
        /// afterwards.
        /// </summary>
        internal void SetName(LocalizedString name)
        {
            _name = name;
        }

        //
        // Properties
        //

        public UserInfo UserInfo
        {
            get
            {
                return m_userInfo;
            }
            private set
            {
                m_userInfo = value;
                // ToList copies the fields, so adding or removing entries here leaves UserInfo's
                // own list untouched until CommitChanges.
                customUserFields = m_userInfo.CustomFields.ToList();
                // Only the first two stored fields get a slot; any extra ones stay in the list and
                // are re-added on commit if named.
                if (customUserFields.Count >= 1)
                {
                    CustomUserField1 = customUserFields[0];
                    NotifyPropertyChanged("CustomUserField1");
                }
                if (customUserFields.Count >= 2)
                {
                    CustomUserField2 = customUserFields[1];
                    NotifyPropertyChanged("CustomUserField2");
                }

                // Forwards selected UserInfo changes as this group's own notifications.
                m_userInfo.PropertyChanged += userInfo_PropertyChanged;
            }
        }

        private void userInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two property names are re-raised; other UserInfo changes are not
            // forwarded.
            if (e.PropertyName == "CurrentFiberIndex" ||
                e.PropertyName == "FiberIndexStep")
            {
                NotifyPropertyChanged(e.PropertyName);
            }
        }

        public InfoField CustomUserField1 { get; private set; }
        public InfoField CustomUserField2 { get; private set; }

        public void AddCustomUserField()
        {
            // Silently ignored once both slots are filled.
            if (customUserFields.Count >= 2)
                return;

            var newField = new InfoField();
            newField.SortIndex = 100;
            customUserFields.Add(newField);
            // The count after adding decides the slot: an empty list fills slot 1, a list of one
            // fills slot 2.
            if (customUserFields.Count == 1)
            {
                CustomUserField1 = newField;
                NotifyPropertyChanged("CustomUserField1");
                _customFieldAddedEvent.RaiseEvent(newField);
            }
            else if (customUserFields.Count == 2)
            {
                CustomUserField2 = newField;
                NotifyPropertyChanged("CustomUserField2");
                _customFieldAddedEvent.RaiseEvent(newField);
            }
        }

        public void RemoveCustomUserField(int index)
        {
            // Indexes outside 0..1 and indexes with no field present are ignored.
            if (index >= 2 || index < 0)
                return;

            if (index == 1 && customUserFields.Count > 1)
            {
                InfoField removedField = CustomUserField2;
                customUserFields.RemoveAt(1);
                CustomUserField2 = null;
                NotifyPropertyChanged("CustomUserField2");
                _customFieldRemovedEvent.RaiseEvent(removedField);
            }
            else if (index == 0 && customUserFields.Count > 0)
            {
                // Removing the first field shifts the second up: with fields A and B, removing
                // index 0 leaves A gone, slot 1 holding B and slot 2 empty.
                InfoField removedField = CustomUserField1;
                customUserFields.RemoveAt(0);
                CustomUserField1 = CustomUserField2;
                CustomUserField2 = null;
                NotifyPropertyChanged("CustomUserField1");
                NotifyPropertyChanged("CustomUserField2");
                _customFieldRemovedEvent.RaiseEvent(removedField);
            }
        }

        //
        // SetupGroup overrides
        //

        public override void CommitChanges()
        {
            // Clears and rebuilds the stored custom fields, so fields with an empty or null name
            // are dropped at commit.
            m_userInfo.RemoveAllCustomFields();
            foreach (InfoField field in customUserFields)
            {
                if (!string.IsNullOrEmpty(field.Name))
                    m_userInfo.AddCustomField(field);
            }

            _userInfoStore.PutUserInfo(m_userInfo);
        }

    }

    /// <summary>
    /// Same behaviour as UserInfoSetup, titled as company info.
    /// </summary>
    public class CompanyInfoSetup : UserInfoSetup
    {
        public CompanyInfoSetup(IEventScope eventSvc, ILoggerFactory loggerFactory, IUserInfoStore userInfoStore, IReporting reportingSettings)
            : base(eventSvc, loggerFactory, userInfoStore, reportingSettings)
        {
            _name = new LocalizedString("Company Info");
        }
    }

    /// <summary>
    /// Job info group that also validates custom field names before the setup is accepted.
    /// </summary>
    public class JobInfoSetup : UserInfoSetup, IValidateInputs
    {
        // fields
        private IMessageBoxService _msgBoxService;
        /// <summary>
        /// Observable flag that notifies CanChangeAutoIncrement when its value changes.
        /// </summary>
        private ObservableProperty<bool> _canChangeAutoIncrementProp;

        // constructor
        public JobInfoSetup(
            IEventScope eventSvc,
            ILoggerFactory loggerFactory,
            IUserInfoStore userInfoStore,
            IMessageBoxService msgBoxService,
            IReporting reportingSettings)
            : base(eventSvc, loggerFactory, userInfoStore, reportingSettings)
        {
            _name = new LocalizedString("Job Info");
            _msgBoxService = msgBoxService;
            _canChangeAutoIncrementProp = new ObservableProperty<bool>(this, "CanChangeAutoIncrement", NotifyPropertyChanged);
            UpdateAutoIncrementProps();
            // Subscribes to the injected reporting settings; DoFinalClose removes this handler.
            _reportingSettings.PropertyChanged += reportingSettings_PropertyChanged;
        }

        // internal helpers
        private void UpdateAutoIncrementProps()
        {
            // Auto and AutoIfPass reporting lock auto-increment on; every other method lets the
            // user toggle it.
            if (_reportingSettings.Method == ReportingMethod.Auto ||
                _reportingSettings.Method == ReportingMethod.AutoIfPass)
            {
                _canChangeAutoIncrementProp.Value = false;
            }
            else
            {
                _canChangeAutoIncrementProp.Value = true;
            }

            // AutoIncrement's getter depends on the method, so it is re-notified whenever the
            // method is checked.
            NotifyPropertyChanged("AutoIncrement");
        }

        // event handlers
        private void reportingSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Method")
                UpdateAutoIncrementProps();
        }

        public override void DoFinalClose(bool changesCommitted)
        {
            base.DoFinalClose(changesCommitted);
            _reportingSettings.PropertyChanged -= reportingSettings_PropertyChanged;
        }

        // properties
        public bool CanChangeAutoIncrement
        {
            get
            {
                return _canChangeAutoIncrementProp.Value;
            }
        }

        public bool AutoIncrement
        {
            get
            {
                // Reports true under Auto or AutoIfPass regardless of the stored
                // AutoIncrementFiberID value.
                if (_reportingSettings.Method == ReportingMethod.Auto ||
                    _reportingSettings.Method == ReportingMethod.AutoIfPass)
                {
                    return true;
                }
                else
                {
                    return _reportingSettings.AutoIncrementFiberID;
                }
            }
            set
            {
                // Writes straight to the injected reporting settings rather than waiting for
                // CommitChanges.
                _reportingSettings.AutoIncrementFiberID = value;
            }
        }

        public event EventHandler<ValidationFailedEventArgs> ValidationFailed;

        bool IValidateInputs.ValidateInputs()
        {
            bool isValid = true;
            InfoField field1 = CustomUserField1;
            InfoField field2 = CustomUserField2;
            // Field 2 is checked only if field 1 passes, so at most one ValidationFailed is raised
            // per call.
            isValid = ValidateHasName(field1);
            if (isValid)
                isValid = ValidateHasName(field2);
            // Two named fields with the same name fail on the second field; e.g. both named "Site"
            // reports a duplicate on CustomUserField2.Name.
            if (isValid && field1 != null && field2 != null && !string.IsNullOrEmpty(field1.Name) && !string.IsNullOrEmpty(field2.Name) && field1.Name == field2.Name)
            {
                isValid = false;
                if (ValidationFailed != null)
                    ValidationFailed(this, new ValidationFailedEventArgs("CustomUserField2.Name", "DuplicateFieldNameError".Localize()));
            }
            return isValid;
        }

        private bool ValidateHasName(InfoField field)
        {
            bool isValid = true;
            // Fails only when a field has a value but no name; an entirely empty field or a
            // missing slot passes.
            if (field != null && string.IsNullOrEmpty(field.Name) && !string.IsNullOrEmpty(field.Value))
            {
                isValid = false;
                // The error path is chosen by comparing the field reference with slot 1.
                string propName = field == CustomUserField1 ? "CustomUserField1.Name" : "CustomUserField2.Name";
                if (ValidationFailed != null)
                    ValidationFailed(this, new ValidationFailedEventArgs(propName, "EmptyFieldNameError".Localize()));
            }
            return isValid; ;
        }
    }
}
