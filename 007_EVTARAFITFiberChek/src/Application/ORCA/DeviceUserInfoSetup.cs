/*
 * Lets the user edit a device's user-info text fields, loading them from the device in the
 * background and writing back only those that changed. The constructor builds one InfoField per
 * UserInfoFieldID value. Each field forwards its own change notifications under its enum name, so
 * the named string properties stay in sync with the map. Load queues DoLoad on the thread pool,
 * which reads every value from the device and keeps a snapshot. CommitChanges compares current
 * values with that snapshot, sends the differing ones to the device and reports their enum numbers
 * to analytics.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Linq;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.Analytics;

namespace EVTARA.FIT.FiberChek.Application.ORCA
{
    public class DeviceUserInfoSetup : SetupGroup
    {
        private IMessageBoxService _msgBoxSvc;
        private IOrcaDevice _device;
        private List<InfoField> _fields;
        private Dictionary<UserInfoFieldID, InfoField> _fieldsMap;
        /// <summary>
        /// Snapshot of the values read by DoLoad, keyed like _fieldsMap. It stays empty until a
        /// load finishes, and CommitChanges compares against it to find edits.
        /// </summary>
        private Dictionary<UserInfoFieldID, string> _initFieldValues;

        public DeviceUserInfoSetup(IOrcaDevice device, IEventScope eventScope, IMessageBoxService msgBoxSvc,
            ILoggerFactory loggerFactory) :
            base((LocalizedString)"User Info", eventScope, loggerFactory, MiscUtils.FullName(EventIDs.Window.DeviceSetupPreviewClosed),
                MiscUtils.FullName(EventIDs.Window.DeviceSetupClosed))
        {
            _msgBoxSvc = msgBoxSvc;
            _device = device;

            _fieldsMap = new Dictionary<UserInfoFieldID, InfoField>();
            _initFieldValues = new Dictionary<UserInfoFieldID, string>();
            // Every enum value gets an entry here, so the lookups in the properties, DoLoad and
            // CommitChanges always find their key.
            foreach (UserInfoFieldID fValue in Enum.GetValues(typeof (UserInfoFieldID)))
            {
                var field = new InfoField();
                // The enum name becomes the field's Name, which field_PropertyChanged relays as
                // the property name. Company, JobID and the other properties therefore notify
                // under their own names.
                field.Name = fValue.ToString();
                field.PropertyChanged += field_PropertyChanged;
                _fieldsMap.Add(fValue, field);
            }

            IsLoaded = false;
            // Fixed at construction from the device type and never recomputed.
            IsSidewinder = _device.DeviceType == OrcaDeviceType.Sidewinder;
        }

        void field_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Runs on whatever thread set Value, which is the thread-pool thread while DoLoad is
            // filling fields.
            NotifyPropertyChanged(((InfoField)sender).Name);
        }

        public override void Load()
        {
            // IsLoaded turns true only at the end of DoLoad, so this skips reloading only after a
            // load has fully finished.
            if (IsLoaded == false)
            {
                IsLoading = true;
                // Device reads run off the calling thread, and IsLoading stays true until DoLoad
                // clears it.
                ThreadPool.QueueUserWorkItem(_ =>
                    {
                        DoLoad();
                    });
            }
        }

        private void DoLoad()
        {
            foreach (UserInfoFieldID fValue in Enum.GetValues(typeof(UserInfoFieldID)))
            {
                var value = _device.GetUserInfoFieldValue(fValue);
                // Setting Value raises a change notification, so bound views see each device value
                // as soon as it is read.
                _fieldsMap[fValue].Value = value;
                // The same value is stored as the baseline, so right after loading CommitChanges
                // finds nothing changed.
                _initFieldValues[fValue] = value;
            }

            IsLoading = false;
            // Set last, after both maps are filled for every field, so CommitChanges never sees a
            // partial snapshot.
            IsLoaded = true;
        }

        public string Company
        {
            get
            {
                return _fieldsMap[UserInfoFieldID.Company].Value;
            }
            set
            {
                _fieldsMap[UserInfoFieldID.Company].Value = value;
            }
        }

        public string Address
        {
            get
            {
                return _fieldsMap[UserInfoFieldID.Address].Value;
            }
            set
            {
                _fieldsMap[UserInfoFieldID.Address].Value = value;
            }
        }

        public string Customer
        {
            get
            {
                return _fieldsMap[UserInfoFieldID.Customer].Value;
            }
            set
            {
                _fieldsMap[UserInfoFieldID.Customer].Value = value;
            }
        }

        public string Location
        {
            get
            {
                return _fieldsMap[UserInfoFieldID.Location].Value;
            }
            set
            {
                _fieldsMap[UserInfoFieldID.Location].Value = value;
            }
        }

        public string JobID
        {
            get
            {
                return _fieldsMap[UserInfoFieldID.JobID].Value;
            }
            set
            {
                _fieldsMap[UserInfoFieldID.JobID].Value = value;
            }
        }

        public string Operator
        {
            get
            {
                return _fieldsMap[UserInfoFieldID.Operator].Value;
            }
            set
            {
                _fieldsMap[UserInfoFieldID.Operator].Value = value;
            }
        }

        public string CableID
        {
            get
            {
                return _fieldsMap[UserInfoFieldID.CableID].Value;
            }
            set
            {
                _fieldsMap[UserInfoFieldID.CableID].Value = value;
            }
        }

        public string Connector
        {
            get
            {
                return _fieldsMap[UserInfoFieldID.Connector].Value;
            }
            set
            {
                _fieldsMap[UserInfoFieldID.Connector].Value = value;
            }
        }

        public string JobComments
        {
            get
            {
                return _fieldsMap[UserInfoFieldID.JobComments].Value;
            }
            set
            {
                _fieldsMap[UserInfoFieldID.JobComments].Value = value;
            }
        }

        public string FiberIDBase
        {
            get
            {
                return _fieldsMap[UserInfoFieldID.FiberIDBase].Value;
            }
            set
            {
                _fieldsMap[UserInfoFieldID.FiberIDBase].Value = value;
            }
        }

        public bool IsSidewinder { get; private set; }

        public override void CommitChanges()
        {
            // Before a load, _initFieldValues has no keys and indexing it below would throw
            // KeyNotFoundException.
            if(IsLoaded == false)
            {
                return;
            }

            List<int> changedFields = new List<int>();

            foreach (UserInfoFieldID fValue in Enum.GetValues(typeof(UserInfoFieldID)))
            {
                // String inequality compares contents, so retyping the same text is not a change,
                // but null versus empty is.
                if (_fieldsMap[fValue].Value != _initFieldValues[fValue])
                {
                    _device.SetUserInfoFieldValue(fValue, _fieldsMap[fValue].Value);
                    // Records the numeric enum value. For example, if two fields with values 2 and
                    // 5 changed, the report below carries "2,5".
                    changedFields.Add((int)fValue);
                }
            }

            if (changedFields.Count > 0)
            {
                Dictionary<string, string> data = new Dictionary<string, string>();
                string model = _device.DisplayName;
                // Every display name starting with this prefix is reported as the same model
                // label.
                if (model.StartsWith("FiberChek"))
                {
                    model = "FiberChek";
                }
                data.Add("dev", model);
                data.Add("changedFields", string.Join(",", changedFields));
                // Sent only when at least one field was written to the device.
                ActivityMonitor.Instance.TrackEvent("Device Setup", "Edit User Info", data, false);
            }
        }
    }
}
